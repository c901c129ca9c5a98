/*
 * When a pH-paper object enters this trigger, completes objective 3 and colors the paper for the
 * configured pH and translation key.
 */
using UnityEngine;
using BrabeMex.Misc;

namespace BrabeMex.Experiments
{
    public class SetPhPaperValue : MonoBehaviour
    {
        [SerializeField]    private float   ph;
        [SerializeField]    private string  translationKey;

        private void OnTriggerEnter(Collider other)
        {
            // Both the tag and a PhPaper component are needed.
            if (!other.gameObject.IsTaggedAs("ph_paper")) 
                return;
            if (other.TryGetComponent<PhPaper>(out var paper))
            {
                VXRLModuleCompletion.CompleteObjective(3);
                paper.SetPaperColor(ph, new VXRLTranslation(translationKey));
            }
        }
    }
}
