/*
 * Emits one particle from the attached system on each left mouse press. On mobile platforms it
 * shows a notice instead and never emits.
 */
using UnityEngine;
using UnityEngine.UI;


namespace ValriFen.Participle.Examples
{
    public class PaintBallLauncher : MonoBehaviour
    {
        public Text uiMessageTextA;
        public Text uiMessageTextB;

        /// <summary>
        /// Cleared in Start on mobile; Update checks it before reading the mouse.
        /// </summary>
        private bool isCompatible = true;

        private ParticleSystem launchSystem;

        public void Start()
        {
            launchSystem = GetComponent<ParticleSystem>();

            if (Application.isMobilePlatform == true)
            {
                isCompatible = false;
                uiMessageTextA.text = "THIS SCENE NOT COMPATIBLE WITH MOBILE PLATFORMS";
                uiMessageTextB.text = "";
            }
        }

        public void Update()
        {
            // If the left-button is pressed, EMIT 
            if (isCompatible == true && Input.GetMouseButtonDown(0) == true)
            {
                launchSystem.Emit(1);
            }
        }

    }
}
