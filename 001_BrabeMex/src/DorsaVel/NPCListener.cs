using System;
using System.Collections;
using NaughtyAttributes;
using Photon.Pun;
using Photon.Realtime;
using Photon.Voice.Unity;
using Recognissimo.Components;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;

namespace DorsaVel
{
    /// <summary>
    /// Recognizes voice input and handles the basic functionality for generating responses through OpenAI
    /// </summary>
    [RequireComponent(typeof(NPC), typeof(Recorder))]
    public class NPCListener : MonoBehaviourPun, ILazyTelegram
    {
        /// <summary>
        /// Status of speech recognition
        /// </summary>
        [HideInInspector] public string status;

        /// <summary>
        /// The action invoked after the NPC listens
        /// </summary>
        public event Action OnStartListening;
        /// <summary>
        /// The action invoked after the NPC stops listening
        /// </summary>
        public event Action OnStopListening;

        #region Recognissimo References

        /// <summary>
        /// The speech language model
        /// </summary>
        [SerializeField, Foldout("STT")] 
        private StreamingAssetsLanguageModelProvider provider;

        /// <summary>
        /// The Recognissimo Main Recognizer
        /// </summary>
        [SerializeField, Foldout("STT")] 
        private SpeechRecognizer recognizer;

        /// <summary>
        /// Gets the current my recognizer.
        /// </summary>
        /// <value>
        /// The <see cref="T:Recognissimo.Components.SpeechRecognizer" />.
        /// </value>
        public SpeechRecognizer GetRecognizer => recognizer;
        #endregion

        #region NPC Attention System

        /// <summary>
        /// The attention system that controls the focus of the NPC.
        /// </summary>
        [SerializeField, Foldout("Attention")]
        private NPCAttention attention;
        
        #endregion

        #region Private Variables

        private AudioSource audio_source;
        private PhotonView photon_view;
        private Recorder recorder;
        private Speaker speaker;
        private Result previous_string;
        private NPC npc;
        private bool in_range = false;
        private bool recording = false;
        private bool busy = false;
        private RecognizedText recognized_text = new RecognizedText();
        #endregion

        /// <summary>
        /// When true, a parallel recognizer processes the results and sends the prompt instead of this listener
        /// </summary>
        public bool usesParallelRecognizer;

        #region Setup
        
        /// <summary>
        /// Returns true if the player is muted.
        /// </summary>
        public bool isMuted => LocalPlayerManager.NetworkPlayerRef.NametagManager.IsMuted;


        /// <summary>
        /// Returns true if the player is in range of the NPC
        /// </summary>
        public bool IsInRange => in_range;
        /// <summary>
        /// Register the nessisary Telegrams to be send via the network
        /// </summary>
        public void LazyRegister()
        {
            // Registered under "send_prompt" so a client can pass the master its status text and
            // nickname; SendPromptRequestNetworked sends the same two strings in the same order.
            Telegram.Register("send_prompt", photon_view, new Action<string, string>(ReceivePromptRequestWrapper));
        }
        
        /// <summary>
        /// Returns true if the NPC is busy processing
        /// </summary>
        public bool IsBusy
        {
            get => busy;
            set => busy = value;
        }

        #endregion

        #region Built-In Event Marshaling
        private void OnEnable()
        {
            npc = GetComponent<NPC>();
            audio_source = npc.GetComponent<AudioSource>();
            photon_view = GetComponent<PhotonView>();
            
            recorder = GetComponent<Recorder>();

            recognizer.InitializationFailed.AddListener(OnError);
            recognizer.RuntimeFailed.AddListener(OnError);
            if (!usesParallelRecognizer)
                recognizer.ResultReady.AddListener(OnResult);
            recognizer.PartialResultReady.AddListener(OnPartialResult);
            // Releases the busy lock that ReceivePromptRequest sets, so the master takes new
            // prompts again only once the NPC has finished its reply.
            npc.OnResponseEnd.AddListener(() => { busy = false; });

            // Checked after the listeners are attached, so this exception leaves the recognizer
            // hooked up but never started.
            if (provider.languageModels.Count == 0)
            {
                throw new InvalidOperationException("No language models.");
            }
            
            // StartRecording sets recording to true, and it is reset here so EnterRange, which
            // returns early while recording is true, can still run the first time.
            StartRecording();
            recording = false;
        }
        
        #endregion
        
        #region Speech To Text And Networking

        /// <summary>
        /// Send a prompt request over the network
        /// </summary>
        /// <param name="playerWhoSentPrompt">The player who made the request</param>
        public void SendPromptRequestNetworked(Player playerWhoSentPrompt)
        {
            string masterOrClient = PhotonNetwork.IsMasterClient ? "Master" : "Client";
            Debug.Log($"[Photon] [Client Type]: [{masterOrClient}] Sending prompt request...");

            if (playerWhoSentPrompt != null) 
                attention.UpdateLookTarget(playerWhoSentPrompt);

            string username = PhotonNetwork.NickName;
            
            Debug.LogError("MUTED " + isMuted.ToString());

            // Only the master client gets replies. A client sends its transcribed status to the
            // master, while the master handles its own prompt directly. Nothing is sent while
            // muted or out of range.
            if (!isMuted && in_range && !PhotonNetwork.IsMasterClient)
            {
                photon_view.SendTelegram(
                        "send_prompt", PhotonNetwork.MasterClient,
                        status,
                        username
                    );
                                
            }
            else if (!isMuted && in_range && PhotonNetwork.IsMasterClient)
            {
                ReceivePromptRequestWrapper(status, username);
            }
        }

        private void ReceivePromptRequestWrapper(string prompt, string username)
        {
            StartCoroutine(ReceivePromptRequest(prompt, username));
        }

        /// <summary>
        /// Receive the request over the network, and then send the request when reaching the master client
        /// </summary>
        /// <param name="prompt">The prompt input</param>
        /// <param name="username">The username of the player</param>
        public IEnumerator ReceivePromptRequest(string prompt, string username)
        {
            // Prompts that arrive while busy are dropped, not queued. Prompts that are empty or
            // only whitespace are ignored too, and only the master ever runs this.
            if (!busy && PhotonNetwork.IsMasterClient && prompt.Trim().Length > 0)
            {
                busy = true;
                status = prompt;
                Debug.Log("[Recognissimo] [Sending Prompt] : " + prompt);
                var coroutine = npc.GetResponse(status, username);
                object res = null;
                // Steps through the NPC's response coroutine by hand so its last yielded value can
                // be kept as the reply text.
                while (coroutine.MoveNext())
                {
                    res = coroutine.Current;
                    yield return res;
                }
                
                // res is null if the response coroutine never yields or ends on a null (as
                // NPC.GetResponse does when its run fails); the busy lock is then released.
                if (res == null)
                {
                    busy = false;
                    yield break;
                }
                var res_str = res.ToString();
                
                var audioTask = npc.TextToSpeech(res_str);
                // Waits until the task completes, including when it faults. A failed task releases
                // the busy lock instead of reading Result.
                yield return new WaitUntil(() => audioTask.IsCompleted);
                if (audioTask.IsFaulted || audioTask.IsCanceled)
                {
                    busy = false;
                    yield break;
                }
                var clip = audioTask.Result;
                npc.Speak(clip, true);
                
            }
        }
        #endregion
        
        #region Recognissimo Integration Features

        /// <summary>
        /// Start recording voice
        /// </summary>
        public void StartRecording()
        {
            Debug.LogError("[Recognissimo] [Recording Started]");
            recognizer.StartProcessing();
            recording = true;
        }

        /// <summary>
        /// Stop recording voice
        /// </summary>
        public void StopRecording()
        {
            Debug.LogError("[Recognissimo] [Recording Stopped]");
            recognizer.StopProcessing();
            // Clears the buffered text and status so nothing from before the stop is sent later.
            recognized_text.Clear();
            recording = false;
            status = "";
        }

        private void UpdateStatus(string text)
        {
            status = text;
        }

        
        private void OnPartialResult(PartialResult partial)
        {
        }
        

        private void OnResult(Result result)
        {
            Debug.LogError("WRONG RESULT!!");
            Debug.Log("[Recognissimo] [Result Ready] : " + result.text);
            SendPrompt(result.text);
        }

        /// <summary>
        /// Sends the recognized prompt to the NPC (the actual prompt request part)
        /// </summary>
        /// <param name="textToSend">Data of the result</param>
        public void SendPrompt(string textToSend)
        {
            // Each final result is added with a leading space and the buffer is cleared after
            // sending, so every prompt holds one result, e.g. " hello there".
            recognized_text.Append(textToSend);
            UpdateStatus(recognized_text.current_text);

            // The text is sent only while in range, but the buffer is cleared in every case.
            if (in_range)
                SendPromptRequestNetworked(PhotonNetwork.LocalPlayer);
            recognized_text.Clear();
        }
        #endregion

        #region Range Detection

        /// <summary>
        /// Starts listening and recording voice
        /// </summary>
        public void EnterRange()
        {
            if (in_range || recording) return;
            Debug.Log("[Recognissimo] [Entered Range]");
            
            OnStartListening?.Invoke();
            recording = true;
            in_range = true;
        }

        /// <summary>
        /// Stops speech recognition and recording of voice
        /// </summary>
        public void ExitRange()
        {
            if (!in_range || !recording) return;
            Debug.Log("[Recognissimo] [Exited Range]");
            
            OnStopListening?.Invoke();
            recording = false;
            in_range = false;
        }
        #endregion

        private void OnError(Recognissimo.SpeechProcessorException exception)
        {
            UpdateStatus("<color=red>" + exception.Message + "</color>");
        }
        
        /// <summary>
        /// Holds the final text. Append(Result) adds to stable_text, and Append(PartialResult)
        /// keeps only the latest partial, which current_text never returns.
        /// </summary>
        private class RecognizedText
        {
            private string changing_text;
            private string stable_text;

            public string current_text => stable_text;

            public void Append(string resultText)
            {
                changing_text = "";
                stable_text  += " " + resultText;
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
