using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VXRL.LuxorLabReport {
    // A fix for the LabReport lacking audio logging capabilities
    // (because audio is played only by UnityUI functions and not directly by the LabReport)
    public class LuxorLabReport : MonoBehaviour
    {
        private void Start()
        {
            // Returns quietly when the Button is missing, so the component can sit on any object
            // without error.
            if (!TryGetComponent<Button>(out var button)) {
                // Must only be added to gameobjects with UI Button components to log the name of the audio on the button label
                return;
            }
            
            // Find returns null if there is no child named Title, and TryGetComponent on null then
            // throws.
            if (!button.transform.Find("Title").TryGetComponent<TextMeshPro>(out var buttonLabel)) {
                // Must also have a child gameobject called "Title" with the desired log text to the displayed
                return;
            }

            button.onClick.AddListener(() => {
                // The label is read at click time, so later changes to its text are what gets
                // logged.
                LabReport.Instance.AddWithTimeStamp($"Playing audio \"{buttonLabel.text}\"");
            });
        }
    }
}
