/*
 * Builds the driving-course end screen. It writes the total score taken from TractorScoringUI,
 * records that total in the lab report, and replaces the row list with one row per logged
 * translation and its count. Only then does it show the canvas. The canvas is hidden on each
 * enable, so it stays invisible until ShowData runs.
 */
using UnityEngine;
using TMPro;
using VXRL;
namespace ElleNix.PelraTec
{
    public class TractorScoringEndScreen : MonoBehaviour
    {
        [SerializeField] private TractorScoringUI tractorScoringUI;
        [SerializeField] private TractorScoringEndScreenItem itemPrefab;
        [SerializeField] private Transform body;
        [SerializeField] private TextMeshProUGUI totalText;
        [SerializeField] private TMP_InputField studentIdField;
        [Header("Debug")]
        [SerializeField] private TextMeshProUGUI debugText;
        
        private Canvas _canvas;

        
        public bool IsActive => _canvas.enabled;
        private void OnEnable()
        {
            if (!_canvas) _canvas = GetComponent<Canvas>();
            _canvas.enabled = false;
        }
        
        public void ShowData()
        {
            totalText.text = tractorScoringUI.Score.ToString();
           // Pluralises the suffix: a score of 1 gives "1 deduction", while any other value, such
           // as 0 or 3, gives "deductions".
           LabReport.Instance.AddWithTimeStamp("Driving Course - Completed Course with " + totalText.text + " deduction" + ((tractorScoringUI.Score == 1) ? "" : "s"));
           var data = tractorScoringUI.GetItems();
           
           // Old rows are destroyed first, so repeated ShowData calls do not stack duplicate rows.
           foreach (Transform t in body)
               Destroy(t.gameObject);
           
           foreach (var translation in data.Keys)
           {
               var count = data[translation];
               
               var item = Instantiate(itemPrefab, body);
               // The score column is passed 0, which the item renders as blank, so only names and
               // counts appear.
               item.UpdateValues(translation, count, 0);
           }
           
           _canvas.enabled = true;
           
        }
    }
}
