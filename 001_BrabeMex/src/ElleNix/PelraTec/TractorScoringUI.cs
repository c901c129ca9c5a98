/*
 * Keeps the driving-course score and a log of entries. Setting Score redraws the label. AddLog
 * adds a row, counts repeats of the same translation and writes a lab-report line. The counts
 * dictionary is rebuilt on every enable using VXRLTranslation.ContentComparer, so translations
 * with equal content share one count. GetItems returns that same live dictionary.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using VXRL;

namespace ElleNix.PelraTec
{
    public class TractorScoringUI : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI ScoreText;
        [SerializeField] private GameObject Log;
        [SerializeField] private TractorScoringLogItem LogItemPrefab;

        private Dictionary<VXRLTranslation, int> LogCounts;

        private int _score;

        public int Score
        {
            get => _score;
            set
            {
                _score = value;
                UpdateScore();
            }
        }

        private void OnEnable()
        {
            LogCounts = new Dictionary<VXRLTranslation, int>(VXRLTranslation.ContentComparer);
            UpdateScore();
        }

        private void UpdateScore() => ScoreText.SetText(Score.ToString());

         public void AddLog(VXRLTranslation translation)
         {
             var log = Instantiate(LogItemPrefab, Log.transform);
             log.UpdateText(translation);

             // A null translation still gets a log row but is neither counted nor reported.
             if (translation == null)
                 return;

             if (LogCounts.ContainsKey(translation))
                 LogCounts[translation]++;
             else
                 LogCounts[translation] = 1;
             
             // If there is no text for the selected language, this falls back to the raw key and
             // then to an empty string. The line carries the running count, so the second
             // identical entry ends in "(2)".
             string translated = VXRLTranslationRuntimeData.Resolve(translation, VXRLTranslationHandler.SelectedLanguage);
             if (string.IsNullOrEmpty(translated))
                 translated = translation.Key ?? string.Empty;
             LabReport.Instance.AddWithTimeStamp("Driving Course - " + translated + " (" + LogCounts[translation] + ")");
         }

         /// <summary>
         /// Goes through the Score setter so the label refreshes as well; log counts are left as
         /// they are.
         /// </summary>
         public void Reset() => Score = 0;

         public Dictionary<VXRLTranslation, int> GetItems() => LogCounts;
    }
}
