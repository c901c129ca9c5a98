using NaughtyAttributes;
using Photon.Pun;
using Photon.Realtime;
using Photon.Voice.PUN;
using Photon.Voice.Unity;
using UnityEngine;

namespace BrabeMex.NewAI
{
    /// <summary>
    /// Sends a clip of speech out on Photon Voice for others to hear.
    ///
    /// The recorder is switched on only for a transmission and shut off again when it
    /// stops. The voice view stays disabled until the room and the voice client have
    /// joined and the view has an id.
    /// </summary>
    public class AiVoiceBroadcast : MonoBehaviour
    {
        [SerializeField] private bool showReferences;

        [ShowIf("showReferences")]
        [SerializeField] private AiPhotonSession session;

        [ShowIf("showReferences")]
        [SerializeField] private PhotonVoiceView voiceView;

        [ShowIf("showReferences")]
        [SerializeField] private Recorder recorder;

        private bool voiceReady;
        private bool recorderBound;
        private AudioClip streamClip;

        private void OnEnable()
        {
            if (!voiceReady && voiceView != null)
            {
                voiceView.enabled = false;
            }
        }

        private void OnDisable()
        {
            Stop();
        }

        private void Update()
        {
            TryOpenVoice();
        }

        public void Transmit(AudioClip clip)
        {
            if (recorder == null || clip == null)
            {
                return;
            }

            TryOpenVoice();

            if (!EnsurePublisher())
            {
                return;
            }

            ReleaseStreamClip();
            streamClip = AiWav.ForPhotonVoice(clip);

            if (streamClip == null)
            {
                return;
            }

            // The recorder plays the converted clip once, without looping.
            recorder.SourceType = Recorder.InputSourceType.AudioClip;
            recorder.LoopAudioClip = false;
            recorder.AudioClip = streamClip;
            recorder.RecordingEnabled = true;
            recorder.TransmitEnabled = true;
        }

        public void Stop()
        {
            if (recorder != null)
            {
                recorder.TransmitEnabled = false;
                recorder.RecordingEnabled = false;
                recorder.AudioClip = null;
            }

            ReleaseStreamClip();
        }

        private void ReleaseStreamClip()
        {
            if (streamClip == null)
            {
                return;
            }

            Destroy(streamClip);
            streamClip = null;
        }

        /// <summary>
        /// Tags the recorder with the voice view's id and registers it with the voice
        /// client once, unless the voice view already uses it.
        /// </summary>
        private bool EnsurePublisher()
        {
            if (recorder == null)
            {
                return false;
            }

            PhotonView view = VoicePhotonView;
            PunVoiceClient pvc = PunVoiceClient.Instance;

            if (view == null || view.ViewID == 0 || pvc == null)
            {
                return false;
            }

            // Set on every call, so the recorder always carries the current view id.
            recorder.UserData = view.ViewID;

            if (recorderBound)
            {
                return true;
            }

            // A recorder already owned by the voice view is not added a second time.
            if (voiceView != null && voiceView.RecorderInUse == recorder)
            {
                recorderBound = true;
                return true;
            }

            recorderBound = true;
            pvc.AddRecorder(recorder);
            return true;
        }

        private void TryOpenVoice()
        {
            if (voiceReady || voiceView == null)
            {
                return;
            }

            if (!RoomReady())
            {
                // Kept disabled until the room, the voice client and the view id are all ready;
                // once opened, this is never checked again.
                voiceView.enabled = false;
                return;
            }

            if (recorder != null)
            {
                recorder.gameObject.SetActive(true);
                recorder.enabled = true;
            }

            voiceReady = true;
            voiceView.enabled = true;
        }

        /// <summary>
        /// Photon Voice needs a joined room, a joined voice client and a view with an id.
        /// </summary>
        private bool RoomReady()
        {
            if (!PhotonNetwork.InRoom)
            {
                return false;
            }

            PunVoiceClient pvc = PunVoiceClient.Instance;

            if (pvc == null || pvc.ClientState != ClientState.Joined)
            {
                return false;
            }

            PhotonView view = VoicePhotonView;
            return view != null && view.ViewID != 0;
        }

        private PhotonView VoicePhotonView
        {
            get
            {
                if (voiceView != null)
                {
                    return voiceView.GetComponent<PhotonView>();
                }

                return session != null ? session.photonView : null;
            }
        }
    }
}
