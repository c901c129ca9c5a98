/*
 * Shows a failure canvas with a translated message and logs it with a timestamp to LabReport.
 * Until TriggerFailure runs, the canvas and the restart button stay disabled.
 */
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using BrabeMex.Misc;

namespace ElleNix.PelraTec
{
    public class AutoFail : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI textField;
        [SerializeField] Button restartButton;
        Canvas _canvas;


        public void TriggerFailure(string key)
        {
            Debug.Log("Triggering Auto Failure");
            textField.TranslateImmediate(key);
            // Reads textField.text after TranslateImmediate, so the entry holds whatever text that
            // call left in the field.
            LabReport.Instance.AddWithTimeStamp("Driving Course - AUTO FAIL (" + textField.text + ")");
            SetVisibility(true);
        }

        void SetVisibility(bool b)
        {
            restartButton.interactable = b;
            _canvas.enabled = b;
        }

        void OnEnable()
        {
            // TriggerFailure relies on _canvas, and _canvas is set only here, so the component
            // must have been enabled first.
            _canvas = GetComponent<Canvas>();
            SetVisibility(false);
        }
    }
}
