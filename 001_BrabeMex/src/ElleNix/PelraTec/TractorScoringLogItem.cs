using UnityEngine;
using TMPro;
using VXRL;

namespace ElleNix.PelraTec
{
    /// <summary>
    /// Shows one scoring log entry by translating a VXRLTranslation straight into its text label.
    /// </summary>
    public class TractorScoringLogItem : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI Text;

        public void UpdateText(VXRLTranslation s)
        {
            VXRLTranslationHandler.TranslateImmediate(Text, s);
        }
    }
}
