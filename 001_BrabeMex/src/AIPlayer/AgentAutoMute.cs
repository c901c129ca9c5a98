/*
 * Keeps a microphone on/off flag tied to a UI button. Start takes the Button and Image components
 * from micObj and hooks the button's click to ToggleMic. ToggleMic flips micOn and tints the image
 * green when the flag is on and blue when it is off.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Rendering;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace AIPlayer
{
    public class AgentAutoMute : MonoBehaviour
    {
        public AgentManager agentManager;
        ExperienceAgent agent; //Current Agent
        public AgentInterface agentInterface;
        public GameObject noSpeakingIcon;
        public GameObject micObj;
        public GameObject skipButton;

        Button micOnButton;
        Image micImage;
        private Color greenColor = new Color(0.38f, 1f, 0.66f);
        private Color blueColor = new Color(0.38f, 0.497f, 1f);

        /// <summary>
        /// Starts false, so the first click turns it on and shows green.
        /// </summary>
        bool micOn;

        void Start()
        {
            micOnButton = micObj.GetComponent<Button>();
            micImage = micObj.GetComponent<Image>();
            // micImage is set here, and SetMicButtonColor relies on it, so clicks only work after
            // Start has run.
            micOnButton.onClick.AddListener(() => { ToggleMic(); });
        }

        void SetMicButtonColor(Color color)
        {
            micImage.color = color;
        }

        void GetReferences()
        {
            Debug.Log("Agent Assigned");
        }

        void ToggleMic()
        {
            if (micOn)
            {
                micOn = false;
                SetMicButtonColor(blueColor);
            }
            else
            {
                micOn = true;
                SetMicButtonColor(greenColor);
            }
        }
    }

}
