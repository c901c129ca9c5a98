/*
 * Writes time-stamped lines to the shared lab report when StartExperience and EndExperience are
 * called.
 */
using UnityEngine;

namespace VXRL.GreatGatsby {
    public class GreatGatsbyLabReport : MonoBehaviour
    {
        [SerializeField] private GreatGatsbyTimeScore greatGatsbyTimeScore;

        public void StartExperience()
        {
            LabReport.Instance.AddWithTimeStamp("Great Gatsby experience started.");
        }
        public void EndExperience()
        {
            LabReport.Instance.AddWithTimeStamp("Great Gatsby experience ended.");
         
        }
    }
}
