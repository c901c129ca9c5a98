/*
 * Records and plays back four voice notes for the situation, background, assessment and
 * recommendation sections. Awake labels each section and wires its record and playback buttons. A
 * record call makes the section the working record and starts the shared microphone. The
 * microphone's finish event stores the clip, passes it to SavWav.Save under a name built from the
 * local Photon nickname and label, and switches the button to playback mode. Playback loads the
 * section's clip into the single audio source. Update drives the working section's fill image from
 * playback or recording progress, at most once every 0.05 seconds.
 */
using System;
using NaughtyAttributes;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;

namespace BrabeMex.MassCasualty
{
    public class SBAR : MonoBehaviour
    {
        [Serializable]
        public class RecordingObject
        {
            public string label;
            public string text = "";
            public AudioClip clip;
            public TextMeshProUGUI tmp;
            public CallaTixRecordButton button;
        }
        
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private RecordPlayerMicrophone recordPlayerMicrophone;
        [SerializeField] private Slider playbackSlider;

        public RecordingObject situation;
        public RecordingObject background;
        public RecordingObject assessment;
        public RecordingObject recommendation;

        /// <summary>
        /// The section that recording, playback and fill updates currently apply to. Recording and
        /// playback share it, so only one section is active at a time.
        /// </summary>
        private RecordingObject workingRecord;
        private bool recording;

        private const float UPDATE_INTERVAL = 0.05f;
        /// <summary>
        /// Starts at -1 so the first Update always passes the interval check.
        /// </summary>
        private float lastUpdateTime = -1;

        private void Awake()
        {
            // Labels are set in code and replace any inspector value. They become part of the
            // saved file name.
            situation.label = "situation";
            background.label = "background";
            assessment.label = "assessment";
            recommendation.label = "recommendation";

            // Every record button gets the shared microphone and a reference back to this
            // component.
            situation.button.playerMic = recordPlayerMicrophone;
            situation.button.sbar = this;
            background.button.playerMic = recordPlayerMicrophone;
            background.button.sbar = this;
            assessment.button.playerMic = recordPlayerMicrophone;
            assessment.button.sbar = this;
            recommendation.button.playerMic = recordPlayerMicrophone;
            recommendation.button.sbar = this;
            
            situation.button.recordButton.onClick.AddListener(RecordSituation);
            background.button.recordButton.onClick.AddListener(RecordBackground);
            assessment.button.recordButton.onClick.AddListener(RecordAssessment);
            recommendation.button.recordButton.onClick.AddListener(RecordRecommendation);
            
            situation.button.playbackButton.onClick.AddListener(PlaybackSituation);
            background.button.playbackButton.onClick.AddListener(PlaybackBackground);
            assessment.button.playbackButton.onClick.AddListener(PlaybackAssessment);
            recommendation.button.playbackButton.onClick.AddListener(PlaybackRecommendation);
        }

        [Button]
        public void RecordSituation()
        {
            workingRecord = situation;
            BeginRecord();
        }
        
        [Button]
        public void RecordBackground()
        {
            workingRecord = background;
            BeginRecord();
        }
        
        [Button]
        public void RecordAssessment()
        {
            workingRecord = assessment;
            BeginRecord();
        }
        
        [Button]
        public void RecordRecommendation()
        {
            workingRecord = recommendation;
            BeginRecord();
        }

        public void SetupPlayback(AudioClip clip)
        {
            audioSource.clip = clip;
            audioSource.Play();
        }
        
        public void PlaybackBackground()
        {
            workingRecord = background;
            SetupPlayback(background.clip);
        }
        
        public void PlaybackAssessment()
        {
            workingRecord = assessment;
            SetupPlayback(assessment.clip);
        }
        
        public void PlaybackSituation()
        {
            workingRecord = situation;
            SetupPlayback(situation.clip);
        }

        public void PlaybackRecommendation()
        {
            workingRecord = recommendation;
            SetupPlayback(recommendation.clip);
        }

        private void Update()
        {
            float now = Time.time;
            // Playback and recording share one throttle, and whichever branch runs resets
            // lastUpdateTime.
            bool shouldUpdate = (now - lastUpdateTime) >= UPDATE_INTERVAL;

            if (audioSource.isPlaying)
            {
                if (shouldUpdate)
                {
                    // For example, 1.5 seconds into a 6 second clip sets the fill to 0.25.
                    workingRecord.button.fillImage.fillAmount = audioSource.time / audioSource.clip.length;
                    lastUpdateTime = now;
                }
            }

            if (recording)
            {
                if (shouldUpdate)
                {
                    workingRecord.button.fillImage.fillAmount = recordPlayerMicrophone.GetListenTimePercentage;
                    lastUpdateTime = now;
                }
            }
        }

        private void BeginRecord()
        {
            // Record is added as a listener here and removed when the take finishes, so each
            // finished recording is handled by this call.
            recordPlayerMicrophone.BeginListen();
            recordPlayerMicrophone.onFinishRecording.AddListener(Record);
            recording = true;
            // Any playback is stopped so the playback branch in Update stops moving the fill
            // during recording.
            audioSource.Stop();
            workingRecord.button.SetRecord();
        }

        private void Record(AudioClip clip)
        {
            // The clip is stored even when null; only a non-null clip is saved to disk.
            workingRecord.clip = clip;
            recordPlayerMicrophone.onFinishRecording.RemoveListener(Record);
            if (clip != null)
            {
                // The file name is the local Photon nickname, an underscore and the section label,
                // such as the nickname followed by "_situation".
                SavWav.Save(PhotonNetwork.LocalPlayer.NickName + "_" + workingRecord.label, clip, false);
            }
            recording = false;
            workingRecord.button.SetPlayback();
        }
    }
}
