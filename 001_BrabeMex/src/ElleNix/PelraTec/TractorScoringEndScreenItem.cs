/*
 * Fills one end-screen row: the translated obstacle name, the count prefixed with "x" (3 becomes
 * "x3"), and the score, left blank when it is zero.
 */
using UnityEngine;
using TMPro;
using VXRL;

namespace ElleNix.PelraTec
{
    public class TractorScoringEndScreenItem : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI obstacleName;
        [SerializeField] private TextMeshProUGUI count;
        [SerializeField] private TextMeshProUGUI score;
        

        public void UpdateValues(VXRLTranslation n, int c, int s)
        {
            VXRLTranslationHandler.TranslateImmediate(obstacleName, n);
            count.text = "x" + c.ToString();
            score.text = s == 0 ? "" : s.ToString();
        }
    }
}
