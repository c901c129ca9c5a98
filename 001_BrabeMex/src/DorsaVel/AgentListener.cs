/*
 * Turns speech recognized on this client into prompts for an AI agent and plays the agent's spoken
 * reply. Final recognizer results are gathered in RecognizedText and copied into status. When the
 * player is in range and not muted, status is forwarded as a prompt: a non-master client sends the
 * "send_prompt" telegram to the master client, and the master handles it directly. On the master,
 * ReceivePromptRequest runs the agent's response routine, turns the reply into audio and speaks
 * it. busy stays set while a reply is produced, so later prompts are dropped, and is cleared by
 * the agent's OnStopSpeaking event or when the reply fails.
 */
using System;
using System.Collections;
using Photon.Pun;
using Photon.Realtime;
using Recognissimo;
using Recognissimo.Components;
using UnityEngine;
using UnityEngine.Networking;
using NaughtyAttributes;
using Newtonsoft.Json.Linq;
using AIPlayer;
using static UnityEngine.UI.GridLayoutGroup;
using TelegramSystem;
using System.Threading.Tasks;


namespace DorsaVel
{
    [RequireComponent(typeof(valvivel.web.ai.Agent),
                      typeof(Photon.Voice.Unity.Recorder))]
    public class AgentListener : MonoBehaviourPun, ILazyTelegram
    {
        /// <summary>
        /// Holds the latest recognized text, which is also the prompt that
        /// SendPromptRequestNetworked sends; OnError and StopRecording overwrite it.
        /// </summary>
        public string status;

        [SerializeField][Foldout("STT")] private StreamingAssetsLanguageModelProvider provider;
        [SerializeField][Foldout("STT")] private SpeechRecognizer recognizer;

        [SerializeField][Foldout("Attention")] private NPCAttention attention;

        private AudioSource audio_source;
        private PhotonView photon_view;
        private Photon.Voice.Unity.Recorder recorder;
        private Photon.Voice.Unity.Speaker speaker;
        private Result previous_string;
        private valvivel.web.ai.Agent agent;

        public event System.Action OnStartListening;
        public event System.Action OnStopListening;

        [SerializeField] private valvivel.web.ai.AgentManager agent_manager;

        /// <summary>
        /// Reads the local player's nametag mute state, not this agent's.
        /// </summary>
        public bool isMuted { get { return LocalPlayerManager.NetworkPlayerRef.NametagManager.IsMuted; } }

        private bool in_range = false;
        private bool recording = false;
        private bool busy = false;

        RecognizedText recognized_text = new();

        public bool usesParallelRecognizer;
       
        public  SpeechRecognizer GetRecognizer { get { return recognizer; } }

        public bool IsInRange => in_range;
        public bool IsBusy { get { return busy; } set { busy = value; } }
       
        public void LazyRegister()
        {
            Telegram.Register("send_prompt", photon_view, ReceivePromptRequestWrapper);
        }

        private void OnEnable()
        {
            agent = GetComponent<valvivel.web.ai.Agent>();

            audio_source = agent.GetComponent<AudioSource>();
            photon_view = GetComponent<PhotonView>();
            recorder = GetComponent<Photon.Voice.Unity.Recorder>();
            recognizer.InitializationFailed.AddListener(OnError);
            recognizer.RuntimeFailed.AddListener(OnError);

            // With a parallel recognizer, final results are not subscribed here, and prompts then
            // arrive only through calls to the public SendPrompt.
            if (!usesParallelRecognizer)
            {
                recognizer.ResultReady.AddListener(OnResult);
            }

            recognizer.PartialResultReady.AddListener(OnPartialResult);

            agent.OnStopSpeaking.AddListener(() =>
            {
                busy = false;
            });

            // Throws after the listeners above are added but before recognition starts, so a
            // provider with no models leaves the recognizer stopped.
            if (provider.languageModels.Count == 0) throw new InvalidOperationException("No language models.");

            StartRecording();

            // Set back to false after starting the recognizer so that EnterRange, which needs
            // recording false, can later mark the player as in range.
            recording = false;
        }

        public void SendPromptRequestNetworked(Player playerWhoSentPrompt)
        {
            string debug_statement = PhotonNetwork.IsMasterClient ? "Master" : "Client";
            Debug.Log($"[Photon] [Client Type]: [" + debug_statement + "] Sending prompt request...");
            if (playerWhoSentPrompt != null)
            {
                attention.UpdateLookTarget(playerWhoSentPrompt);
            }
            string username = PhotonNetwork.NickName;

            Debug.LogError("MUTED " + isMuted.ToString());
            // A muted or out-of-range player sends nothing, though the look target above is still
            // updated.
            if (isMuted == false && in_range && !PhotonNetwork.IsMasterClient)
            {
                photon_view.SendTelegram("send_prompt", PhotonNetwork.MasterClient, status, username);
            }
            else if (isMuted == false && in_range && PhotonNetwork.IsMasterClient)
            {
                ReceivePromptRequestWrapper(status, username);
            }
        }

        void ReceivePromptRequestWrapper(string prompt, string username)
        {
            StartCoroutine(ReceivePromptRequest(prompt, username));
        }

        public IEnumerator ReceivePromptRequest(string prompt, string username)
        {
            // Only the master client answers, one prompt at a time; prompts that are blank or
            // arrive while busy are dropped with no reply.
            if (busy == false && PhotonNetwork.IsMasterClient && prompt.Trim().Length > 0)
            {
                busy = true;
                status = prompt;

                Debug.Log($"[Recognissimo] [Sending Prompt] : " + prompt);

                var coroutine = agent.GetResponseRoutine(status, username);
                object res = null;

                // The agent's routine is stepped by hand so that each value it yields is passed on
                // to Unity, and the last value is kept as the reply text.
                while (coroutine.MoveNext())
                {
                    res = coroutine.Current;
                    yield return res;
                }

                // If the routine yielded nothing, res is still null and the busy lock is released.
                if (res == null)
                {
                    busy = false;
                    yield break;
                }
                string response = res.ToString();
                Task<AudioClip> audioTask = agent.TextToSpeech(response);

                // Waits frame by frame for the speech task; after Speak, busy stays true until the
                // agent's OnStopSpeaking listener clears it.
                yield return new WaitUntil(() => audioTask.IsCompleted);
                // A failed speech request releases the busy lock instead of reading Result.
                if (audioTask.IsFaulted || audioTask.IsCanceled)
                {
                    busy = false;
                    yield break;
                }

                AudioClip audioClip = audioTask.Result;

                agent.Speak(audioClip);
            }
        }

        public void StartRecording()
        {
            Debug.LogError($"[Recognissimo] [Recording Started]");

            recognizer.StartProcessing();

            recording = true;
        }

        public void StopRecording()
        {
            Debug.LogError($"[Recognissimo] [Recording Stopped]");

            recognizer.StopProcessing();

            // Drops any text gathered before the stop, and status is emptied so that a later send
            // carries no stale prompt.
            recognized_text.Clear();
            recording = false;

            status = "";
        }

        void UpdateStatus(string text)
        {
           status = text;
        }

        void OnPartialResult(PartialResult partial)
        {
        }

        void OnResult(Result result)
        {
            if (result.text != "")
            {
                Debug.Log($"[Recognissimo] [Result Ready] : " + result.text);
                SendPrompt(result.text);
            }
        }

        public void SendPrompt(string textToSend)
        {
            // Each append adds a leading space: after a clear, Append("hello") gives " hello",
            // which becomes status; Trim in ReceivePromptRequest affects only the length check.
            recognized_text.Append(textToSend);
            UpdateStatus(recognized_text.current_text);

            Debug.Log("in_range: " + in_range.ToString());
           
            if (in_range)
            {
                SendPromptRequestNetworked(PhotonNetwork.LocalPlayer);
            }

            // Cleared after every call, forwarded or not, so each prompt holds just one final
            // result.
            recognized_text.Clear();
        }
        

        public void EnterRange()
        {
            // Fires only when both flags are false, and ExitRange fires only when both are true,
            // so the two calls alternate.
            if (!in_range && !recording)
            {
               Debug.Log($"[Recognissimo] [Entered Range]");

                OnStartListening?.Invoke();
                recording = true;
                in_range = true;
            }
        }

        public void ExitRange()
        {

            if (in_range && recording)
            {
                Debug.Log($"[Recognissimo] [Exited Range]");

                OnStopListening?.Invoke();
                recording = false;
                in_range = false;
            }
        }

        private void OnError(SpeechProcessorException exception)
        {
            // The message is wrapped in rich-text color tags for display.
            UpdateStatus("<color=red>" + exception.Message + "</color>");
        }

        private class RecognizedText
        {
            string changing_text;
            string stable_text;

            /// <summary>
            /// Returns only finalized text; partial text is kept in changing_text and is not
            /// exposed.
            /// </summary>
            public string current_text { get { return stable_text; } }

            public void Append(string resultText)
            {
                changing_text = "";
                stable_text += " " + resultText;
            }

            public void Append(PartialResult partial_result)
            {
                changing_text = partial_result.partial;
            }

            public void Clear()
            {
                changing_text = "";
                stable_text = "";
            }
        }
    }
}
