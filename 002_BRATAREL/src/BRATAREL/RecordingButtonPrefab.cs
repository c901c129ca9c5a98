using UnityEngine;
using UnityEngine.UI;

namespace BRATAREL
{
    /// <summary>
    /// Simple script to ensure proper setup of the recording button prefab
    /// </summary>
    public class RecordingButtonPrefab : MonoBehaviour
    {
        /// <summary>
        /// Adds a missing Button or child Text at run time so the prefab still works when either is
        /// absent.
        /// </summary>
        private void Awake()
        {
            // Make sure we have a Button component
            if (GetComponent<Button>() == null)
            {
                gameObject.AddComponent<Button>();
            }
            
            // Make sure we have a Text component as a child if needed
            if (GetComponentInChildren<Text>() == null)
            {
                GameObject textObj = new GameObject("Text");
                textObj.transform.SetParent(transform);
                textObj.AddComponent<Text>();
                textObj.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
                // Uses Unity's built-in legacy runtime font so the new text has a font.
                textObj.GetComponent<Text>().font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            }
        }
    }
}
