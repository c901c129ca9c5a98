/*
 * StartTime records the current game time and logs a start line. EndTime turns the elapsed time
 * into minutes with two decimals, shows it through a translation key and logs it.
 */
using TMPro;
using UnityEngine;

namespace VXRL.GreatGatsby {
    public class GreatGatsbyTimeScore : MonoBehaviour
    {
        [SerializeField] private TextMeshPro timeScoreText;
        /// <summary>
        /// Stays 0 until StartTime runs, so calling EndTime first measures from the start of the
        /// game.
        /// </summary>
        private float startTime = default;        

        public void StartTime()
        {
            startTime = Time.time;
            LabReport.Instance.AddWithTimeStamp("Great Gatsby experience started.");
        }

        public void EndTime()
        {
            float elapsedTime = Time.time - startTime; // In seconds
            // Starting at 30 s and ending at 195 s gives 165 s, which is 2.75 minutes and the
            // string "2.75".
            elapsedTime = elapsedTime / 60f; // minutes
            string minutes = elapsedTime.ToString("F2");
            VXRLTranslationHandler.TranslateImmediate(timeScoreText, "gatsby_completed_2", minutes);

            LabReport.Instance.AddWithTimeStamp($"Great Gatsby experience ended. Student completed experience in {minutes} minutes.");
        }
    }
}
