/*
 * Drives a three-state recording panel: empty with only the record button, recording with only
 * stop, and recorded with playback and clear. Each state method shows one set of buttons and tints
 * the background. Stop is the only handler that touches the microphone, ending its capture before
 * moving to the playback state. Clear returns to the empty state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrabeMex.MassCasualty
{
    public class CallaTixRecordButton : MonoBehaviour
    {
        public SBAR sbar;
        public RecordPlayerMicrophone playerMic;
        public Button playbackButton;
        public Button clearButton;
        public Button recordButton;
        public Button stopButton;
        public Image fillImage;
        public Image backgroundImage;

        private void Start()
        {
            stopButton.onClick.AddListener(Stop);
            playbackButton.onClick.AddListener(SetPlayback);
            recordButton.onClick.AddListener(SetRecord);
            clearButton.onClick.AddListener(SetNull);
            
            // Start forces the empty state so the panel opens the same way whatever the scene left
            // active.
            SetNull();
        }

        public void SetNull()
        {
            playbackButton.gameObject.SetActive(false);
            stopButton.gameObject.SetActive(false);
            recordButton.gameObject.SetActive(true);
            clearButton.gameObject.SetActive(false);
            // Darkens pure blue by 0.125 per channel, giving a blue channel of 0.875.
            backgroundImage.color = Color.blue + new Color(-0.125f, -0.125f, -0.125f);
            
            Debug.Log("null");
        }
        
        /// <summary>
        /// Changes only visibility and tint. Nothing here starts the microphone.
        /// </summary>
        public void SetRecord()
        {
            playbackButton.gameObject.SetActive(false);
            stopButton.gameObject.SetActive(true);
            recordButton.gameObject.SetActive(false);
            clearButton.gameObject.SetActive(false);
            // The red is darker than the other tints, with 0.35 taken off, leaving a red channel
            // of 0.65.
            backgroundImage.color = Color.red + new Color(-0.35f, -0.35f, -0.35f);
            Debug.Log("record");
        }

        public void SetPlayback()
        {
            playbackButton.gameObject.SetActive(true);
            stopButton.gameObject.SetActive(false);
            recordButton.gameObject.SetActive(false);
            clearButton.gameObject.SetActive(true);
            backgroundImage.color = Color.green + new Color(-0.125f, -0.125f, -0.125f);
            Debug.Log("playback");
        }

        public void Stop()
        {
            // Ends capture before switching to playback, so the playback state is shown only after
            // listening has stopped.
            playerMic.EndListen();
            SetPlayback();
            Debug.Log("stop");
        }
    }
}
