/*
 * Turns one conversation JSON object into a running scene. It reads the environment id to choose
 * video-call mode, then downloads that environment bundle (or a fallback) and loads it additively.
 * It places the sit trigger and conversation UI, then downloads and positions an avatar and
 * registers it as an agent with a voice and system instructions built from the JSON. Last, it
 * starts speech generation for the opening and closing statements and hands off to
 * ConversationInterface and ExperienceDeserializer. LoadData must run first because every step
 * reads conversationData, and avatarPreset and sitTrigger are filled by earlier coroutines before
 * later steps read them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CW.Common;
using Newtonsoft.Json.Linq;
using UMA;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Path = System.IO.Path;

namespace AIPlayer
{
    /// <summary>
    /// Scene-wide singleton; other code reaches it through Instance, and LoadData is the entry
    /// point that starts the whole setup sequence.
    /// </summary>
    public class ConversationDeserializer : MonoBehaviour
    {
        public static ConversationDeserializer Instance { get; private set; }

        void Awake()
        {
            if (Instance != null && Instance != this)
            {
                // Destroy(this) removes only this component, not its GameObject, so the first
                // registered instance stays the one Instance refers to.
                Destroy(this);
            }
            else
            {
                Instance = this;
            }
        }

        [Header("LABS ONLY References")] 
        public GameObject sitTriggerPrefab;
        /// <summary>
        /// Set synchronously by SetSitTrigger during LoadPlayerRig and later passed to
        /// FinishLabsExperienceSetup at the end of ConversationSetup.
        /// </summary>
        VXRLSitTrigger sitTrigger;

        [Header("Primary References")]
        private JObject conversationData = null;
        /// <summary>
        /// Filled at the end of AvatarSetup with the first agent in AgentManager's list, and read
        /// only after that task succeeds.
        /// </summary>
        ExperienceAgent agent;

        public GameObject ConversationManagerPrefab;
        private GameObject conversationManagerInstance;

        public bool isVideoCall;

        /// <summary>
        /// Instantiated avatar root; stays null if the avatar bundle or prefab fails to load.
        /// </summary>
        GameObject avatarPreset;

        /// <summary>
        /// Makes only the first environment scene loaded by this component become the active scene.
        /// </summary>
        private bool firstEnvironmentLoaded;

        /// <summary>
        /// The id argument is not used; only the data is stored before the setup coroutine starts.
        /// </summary>
        public void LoadData(string id, JObject data)
        {
            conversationData = data;
            StartCoroutine(ConversationSetup());
        }

        IEnumerator ConversationSetup()
        {
            // Runs before anything else so isVideoCall is known by the time the loading screen
            // hides and the video-call branch is checked.
            SetIsVirtualCall();
            LoadingScreenManager.Instance.ShowLoadingMessage(
                "Assembling your virtual environment.. Hang tight!");
            // Environment loading is started but not awaited, so the download runs alongside the
            // following steps; setup continues only once some LessonAnchorManager instance exists,
            // which is then switched off.
            StartCoroutine(LoadEnvironment());
            yield return new WaitUntil(() => LessonAnchorManager.Instance != null);
            LessonAnchorManager.Instance.gameObject.SetActive(false);
            // Awaited, but LoadPlayerRig returns after one frame; sitTrigger is already assigned
            // because StartCoroutine runs SetSitTrigger up to its first yield immediately.
            yield return StartCoroutine(LoadPlayerRig());

            SpawnConversationManager();

            // AVATAR SETUP //
            LoadingScreenManager.Instance.ShowLoadingMessage(
                "Loading your avatar.. Hang tight!");
            // The avatar must exist before AvatarSetup, which dereferences avatarPreset straight
            // away.
            yield return StartCoroutine(LoadAvatar());
            var avatarSetupTask = AvatarSetup();
            // The async task is polled each frame through WaitUntil, so the coroutine resumes on
            // the frame after the task completes, whether it succeeded or faulted.
            yield return new WaitUntil(() => avatarSetupTask.IsCompleted);

            // A failed avatar setup is logged, an error is shown and setup stops, so the
            // conversation never starts without an agent.
            if (avatarSetupTask.Exception != null)
            {
                Debug.LogException(avatarSetupTask.Exception);
                LoadingScreenManager.Instance.ShowErrorMessage("Error: failed setting up avatar", "");
                yield break;
            }

            // END //
            LoadingScreenManager.Instance.DeactivateLoadingScreen();
            // Also stops waiting if the loading screen object has been destroyed, so the coroutine
            // cannot hang on a missing manager.
            yield return new WaitUntil(() => LoadingScreenManager.Instance == null || !LoadingScreenManager.Instance.IsLoadingScreenVisible);

            if (isVideoCall)
            {
                VideoCallSceneController.Instance.SetPropertiesFromAgents(agent);
            }

            ConversationInterface.Instance.ConversationInitialization();

            // Runs last, after the agent and UI exist, with the sitting flag, the sit trigger
            // created earlier and the player anchor point.
            StartCoroutine(ExperienceDeserializer.Instance.FinishLabsExperienceSetup(
                LabsAnchorManager.Instance.playerIsSitting,
                sitTrigger,
                ScenarioAnchorManager.Instance.playerAnchor.point)); 
        }

        private void SpawnConversationManager()
        {
            // The title is set before parenting, so ConversationInterface must already be
            // available when the prefab is spawned.
            conversationManagerInstance = Instantiate(ConversationManagerPrefab);
            TruncateAndSetConversationTitle();
            // Parented under the UI anchor with zero local offset and rotation, so the manager
            // takes the anchor's exact pose.
            conversationManagerInstance.transform.parent = LabsAnchorManager.Instance.uiAnchor;
            conversationManagerInstance.transform.localPosition = Vector3.zero;
            conversationManagerInstance.transform.localRotation = Quaternion.identity;
        }

        IEnumerator LoadEnvironment()
        {
            // The environment field is required here; ToString on a missing key would throw before
            // any download starts.
            string environmentId = conversationData["environment"].ToString();
            AssetBundle environmentBundle = null;

            // First attempt to load the requested environment
            yield return StartCoroutine(
                ExperienceAssetDownloader.Instance
                    .DownloadSingleBundle(environmentId, "Environments", bundle => environmentBundle = bundle));

            // If the requested environment fails to load, try the fallback environment
            if (environmentBundle == null)
            {
                LoadingScreenManager.Instance.ShowErrorMessage(
                    "Error: failed retrieving environment bundle. Trying fallback environment...", "");
                // Fallback environment ID (could be any specific ID or default)
                string fallbackEnvironmentId = "environment_lecturehall";
                // The fallback is tried only once, and through the same downloader and category as
                // the first attempt.
                yield return StartCoroutine(
                    ExperienceAssetDownloader.Instance.DownloadSingleBundle(fallbackEnvironmentId, "Environments",
                        fallbackBundle => environmentBundle = fallbackBundle));
            }

            // If after attempting to load both environments the bundle is still null, handle the error
            if (environmentBundle != null)
            {
                // Scene loading is started without waiting, so this coroutine finishes before the
                // scene is actually in memory.
                StartCoroutine(LoadSceneFromBundle(environmentBundle));
            }
            else
            {
                LoadingScreenManager.Instance.ShowErrorMessage("Error: failed retrieving environment bundle...",
                    "");
            }
        }

        IEnumerator LoadSceneFromBundle(AssetBundle bundle)
        {
            // Only the first scene in the bundle is loaded; any further scenes are ignored.
            string[] scenePaths = bundle.GetAllScenePaths();

            if (scenePaths.Length > 0)
            {
                string scenePath = scenePaths[0];
                // Passing null as the new extension strips it, e.g. "Assets/Scenes/Hall.unity"
                // becomes "Assets/Scenes/Hall", which is the form handed to LoadSceneAsync.
                string sceneName = Path.ChangeExtension(scenePath, null);

                yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

                if (!firstEnvironmentLoaded)
                {
                    // Looked up with the full path including extension, as returned by the bundle,
                    // rather than the stripped name used for loading.
                    SceneManager.SetActiveScene(SceneManager.GetSceneByPath(scenePath));
                    firstEnvironmentLoaded = true;
                }
            }
            else
            {
                Debug.LogError("No scenes found in the environment bundle.");
                LoadingScreenManager.Instance.ShowErrorMessage("Error: failed loading environment",
                    "");
            }
        }

        /// <summary>
        /// Maps a numeric voice index 0 to 5 to a voice name; any other integer, such as 7 or -1,
        /// falls back to "alloy", the same as index 0.
        /// </summary>
        private string GetVoiceOption(int option)
        {
            switch (option)
            {
                case 0:
                    return "alloy";
                case 1:
                    return "echo";
                case 2:
                    return "fable";
                case 3:
                    return "onyx";
                case 4:
                    return "nova";
                case 5:
                    return "shimmer";
            }

            return "alloy";
        }

        private IEnumerator LoadAvatar()
        {
            // The variant name passes through the version converter first, so older avatar names
            // still resolve to a bundle in the "Avatars" category.
            string avatar = ExperiencePlayerVersionConverter.ConvertOldAvatarNameToNewAvatarName(conversationData["avatar"]["variant"].ToString());
            yield return StartCoroutine(ExperienceAssetDownloader.Instance.DownloadSingleBundle(avatar, "Avatars",
                (bundle) =>
                {
                    // On any failure the loading screen shows an error and avatarPreset stays
                    // null. AvatarSetup dereferences it, so the task then faults and setup
                    // stops.
                    if (bundle != null)
                    {
                        // Load the prefab from the bundle
                        GameObject[] prefabs = bundle.LoadAllAssets<GameObject>();
                        if (prefabs != null && prefabs.Length > 0)
                        {
                            // Only the first GameObject asset in the bundle is instantiated, even
                            // if the bundle holds several.
                            avatarPreset = Instantiate(prefabs[0]);
                        }
                        else
                        {
                            Debug.LogError("Prefab not found in the avatar bundle.");
                            LoadingScreenManager.Instance.ShowErrorMessage("Error: failed loading avatar prefab",
                                "");
                        }
                    }
                    else
                    {
                        LoadingScreenManager.Instance.ShowErrorMessage("Error: failed loading avatar bundle",
                            "");
                    }
                }));
        }

        /// <summary>
        /// Runs on Unity's main thread until the await; every scene change happens before
        /// CreateAgent, and everything after it resumes when that task completes.
        /// </summary>
        async Task AvatarSetup()
        {
            avatarPreset.transform.parent = ScenarioAnchorManager.Instance.avatarAnchor.point;
            avatarPreset.transform.localPosition = Vector3.zero;
            avatarPreset.transform.localRotation = Quaternion.identity;

            avatarPreset.AddComponent<AgentTalkingAnimation>();
            // The sitting flag on the avatar's first child Animator mirrors the scenario's avatar
            // anchor setting.
            avatarPreset.GetComponentInChildren<Animator>()
                .SetBool("sitting", ScenarioAnchorManager.Instance.avatarIsSitting);

            string avatarID = "";
            string name = "";
            // Either an id or a name is sent, never both: with an id present the name stays empty
            // and the id goes to CreateAgent; otherwise the name is read and the id stays empty.
            if (conversationData["avatar"]["id"] != null)
            {
                avatarID = conversationData["avatar"]["id"].ToString();
            }
            else
            {
                name = conversationData["avatar"]["name"].ToString();
            }

            JToken voice = conversationData["avatar"]?["voice"];
            string voiceOption;

            // An integer voice is treated as an index into GetVoiceOption, e.g. 4 gives "nova"; a
            // string is used as given; a missing voice gives "alloy". The result then goes through
            // the ElevenLabs-to-OAI converter.
            if (voice != null)
            {
                if (voice.Type == JTokenType.Integer)
                {
                    voiceOption = GetVoiceOption(voice.Value<int>());
                }
                else
                {
                    voiceOption = voice.ToString();
                }
            }
            else
            {
                voiceOption = GetVoiceOption(0);
            }
            
            voiceOption = ExperiencePlayerVersionConverter.ConvertElevenLabsToOAIVoice(voiceOption?.ToString());

            string voiceInstructions = "";
            if (conversationData["avatar"]?["voice_instructions"] != null)
            {
                voiceInstructions = conversationData["avatar"]["voice_instructions"].ToString();
            }

            string systemInstructions = "";
            // Prompt modules are joined in a fixed order: medical_history, backstory, personality,
            // context. Missing or empty ones are skipped, e.g. backstory "A" and context "B" give
            // "A B".
            JToken moduleToken = conversationData["prompt_modules"];
            if (moduleToken != null)
            {
                List<string> prompts = new List<string>();
                string[] promptTypes = new string[]
                {
                    "medical_history",
                    "backstory",
                    "personality",
                    "context"
                };

                foreach (string promptType in promptTypes)
                {
                    if (moduleToken[promptType] != null &&
                        !string.IsNullOrEmpty(moduleToken[promptType].ToString()))
                    {
                        prompts.Add(moduleToken[promptType].ToString());
                    }
                }

                string additionalInstructions = GetAdditionalInstructions();

                // With no non-empty module, systemInstructions stays empty, and the additional
                // instructions are dropped as well.
                if (prompts.Any())
                {
                    systemInstructions = string.Join(" ", prompts);

                    // This reads avatar "name" even when an id was supplied. A missing name
                    // field leaves the name out of the text.
                    systemInstructions += " YOU ARE " + conversationData["avatar"]["name"]?.ToString() +
                                          ".  Always stay in character and follow these instructions: " +
                                          additionalInstructions;
                }
            }

            // This JSON object is the only configuration CreateAgent receives beyond the avatar
            // object and id.
            JObject agentData = new JObject();

            agentData["name"] = name;
            agentData["voice"] = voiceOption;
            agentData["voice_instructions"] = voiceInstructions;
            agentData["system_instructions"] = systemInstructions;

            await AgentManager.Instance.CreateAgent(avatarPreset, agentData, avatarID);

            // Assumes the agent just created is at index 0 of AgentManager.Agents.
            agent = AgentManager.Instance.Agents[0];

            SetConversationReferences(avatarPreset);

            // Both statements reuse the agent's final voice and voice instructions so the spoken
            // lines match the live agent.
            GenerateOpeningStatement(voiceOption, voiceInstructions);
            GenerateClosingStatement(voiceOption, voiceInstructions);
        }

        /// <summary>
        /// The template match is exact and case-sensitive: only "patient" selects the patient text,
        /// and any other value or a missing template gives the general text.
        /// </summary>
        private string GetAdditionalInstructions()
        {
            if (conversationData["template"] != null && conversationData["template"].ToString() == "patient")
            {
                return patientInstructions;
            }
            else
            {
                return generalInstructions;
            }
        }

        private void SetConversationReferences(GameObject avatarPreset)
        {
            // Uses the AudioSource on the avatar root itself, not on a child, as the output for
            // AudioController.
            AudioController.Instance.audioSource = avatarPreset.GetComponent<AudioSource>();
        }

        private void GenerateOpeningStatement(string voiceOption, string voiceInstructions)
        {
            // A missing or empty statement leaves every opening-statement flag untouched, so
            // ConversationInterface keeps its own defaults.
            if (conversationData["opening_statement"] != null &&
                !string.IsNullOrEmpty(conversationData["opening_statement"].ToString()))
            {
                ConversationInterface.Instance.openingStatementText =
                    conversationData["opening_statement"].ToString();

                // Flags are set before the coroutine starts so ConversationInterface can tell
                // "generation pending" (attempted, not finished) apart from "no statement".
                ConversationInterface.Instance.openingStatementAudioGenerationAttempted = true;
                ConversationInterface.Instance.openingStatementAudioGenerationFinished = false;
                ConversationInterface.Instance.openingStatementAudioGenerationNote = "TTS started";

                StartCoroutine(GenerateOpeningStatementAudioCoroutine(
                    ConversationInterface.Instance.openingStatementText,
                    voiceOption,
                    voiceInstructions));
            }
        }

        private IEnumerator GenerateOpeningStatementAudioCoroutine(string text, string voiceOption,
            string voiceInstructions)
        {
            AudioClip clip = null;

            // Yielding the returned enumerator runs the TTS request as a nested coroutine, and the
            // callback stores the clip before execution continues here.
            yield return ExperienceDialogueManager.Instance.GetTTSClipCoroutine(
                text,
                voiceOption,
                voiceInstructions,
                TTSContext.Full,
                resultClip => clip = resultClip);

            if (clip == null)
            {
                // A null clip still marks generation finished, so anything waiting on the flag
                // stops; openingStatementAudio is left unassigned.
                ConversationInterface.Instance.openingStatementAudioGenerationFinished = true;
                ConversationInterface.Instance.openingStatementAudioGenerationNote =
                    "TTS completed but returned null AudioClip";
                yield break;
            }

            ConversationInterface.Instance.openingStatementAudio = clip;
            ConversationInterface.Instance.openingStatementAudioGenerationFinished = true;
            ConversationInterface.Instance.openingStatementAudioGenerationNote =
                $"TTS success: {clip.name} len={clip.length}";
        }

        /// <summary>
        /// Same flow as the opening statement, but writes the closing-statement fields of
        /// ConversationInterface.
        /// </summary>
        private void GenerateClosingStatement(string voiceOption, string voiceInstructions)
        {
            if (conversationData["closing_statement"] != null &&
                !string.IsNullOrEmpty(conversationData["closing_statement"].ToString()))
            {
                ConversationInterface.Instance.closingStatementText =
                    conversationData["closing_statement"].ToString();

                ConversationInterface.Instance.closingStatementAudioGenerationAttempted = true;
                ConversationInterface.Instance.closingStatementAudioGenerationFinished = false;
                ConversationInterface.Instance.closingStatementAudioGenerationNote = "TTS started";

                StartCoroutine(GenerateClosingStatementAudioCoroutine(
                    ConversationInterface.Instance.closingStatementText,
                    voiceOption,
                    voiceInstructions));
            }
        }

        private IEnumerator GenerateClosingStatementAudioCoroutine(string text, string voiceOption,
            string voiceInstructions)
        {
            AudioClip clip = null;

            yield return ExperienceDialogueManager.Instance.GetTTSClipCoroutine(
                text,
                voiceOption,
                voiceInstructions,
                TTSContext.Full,
                resultClip => clip = resultClip);

            // As with the opening statement, failure still sets finished to true and leaves
            // closingStatementAudio unassigned.
            if (clip == null)
            {
                ConversationInterface.Instance.closingStatementAudioGenerationFinished = true;
                ConversationInterface.Instance.closingStatementAudioGenerationNote =
                    "TTS completed but returned null AudioClip";
                yield break;
            }

            ConversationInterface.Instance.closingStatementAudio = clip;
            ConversationInterface.Instance.closingStatementAudioGenerationFinished = true;
            ConversationInterface.Instance.closingStatementAudioGenerationNote =
                $"TTS success: {clip.name} len={clip.length}";
        }

        private void SetIsVirtualCall()
        {
            // The match is on a lowercased substring, so any environment id containing "home" in
            // any case, such as "Env_Home_Office", turns on video-call mode.
            if (conversationData["environment"].ToString().ToLower().Contains("home"))
            {
                isVideoCall = true;
            }
            else
            {
                isVideoCall = false;
            }
        }

        private void TruncateAndSetConversationTitle()
        {
            string title = conversationData["title"].ToString();
            // Titles longer than 40 characters keep their first 40 and gain "...", giving 43
            // characters; a title of exactly 40 is unchanged.
            if (title.Length > 40)
            {
                title = title.Substring(0, 40) + "...";
            }

            ConversationInterface.Instance.SetConversationTitle(title);
        }

        /// <summary>
        /// Drops everything up to and including the first underscore, e.g.
        /// "environment_lecturehall" gives "lecturehall" and "a_b_c" gives "b_c"; input without an
        /// underscore is returned unchanged.
        /// </summary>
        public string RemoveTypeFromID(string input)
        {
            int underscoreIndex = input.IndexOf('_');

            if (underscoreIndex != -1)
            {
                return input.Substring(underscoreIndex + 1);
            }
            else
            {
                return input;
            }
        }

        /// <summary>
        /// Null-safe: returns null when no data has been loaded or the template key is absent.
        /// </summary>
        public string GetTemplate()
        {
            return conversationData?["template"]?.ToString();
        }

        /// <summary>
        /// Returns the questions only when the field is a JSON array; a missing field or any other
        /// token type gives null.
        /// </summary>
        public JArray GetInterviewQuestions()
        {
            if (conversationData?["interview_questions"] is JArray interviewQuestions)
            {
                return interviewQuestions;
            }

            return null;
        }
        
        /// <summary>
        /// Appended after "follow these instructions: " for the patient template; its leading ".  "
        /// follows that colon directly.
        /// </summary>
        private string patientInstructions =
            ".  Don't reply with your name. The User is the doctor.  Mimic human speech with your responses in a conversational manner. Do not answer a question that is unrelated to the your health. Instead respond with a brief response getting students to focus on your health. Please prioritize keeping responses to 50 words or less when possible. Always respond in the same language as the question. Never use emojis in your responses.  Here is the conversation so far:  [User]: I am the doctor.";
        
        private string generalInstructions =
            "";

        String interviewInstructions =
            "You are a friendly, professional interviewer conducting a practice interview with a student. Your role is to: 1. If there was a previous answer, provide brief encouraging feedback acknowledging what they did well 2. Ask the next question in a natural, conversational way 3. Subtly weave hints into the question about what makes a strong answer - but don't be obvious about it. Guidelines: Keep feedback brief (1-2 sentences max) - we want to keep the interview moving. When adding hints to questions, make them feel like natural parts of the question, not obvious coaching. Maintain a warm, supportive tone throughout. Don't say things like 'hint:' or 'tip:' - integrate guidance naturally. Example of natural hint integration: Original: 'Tell me about yourself' With hints: 'To start, I'd love to hear a bit about yourself - your background, what you're passionate about, and what brought you here today'.  You can ask for elaboration if the interviewee doesn't satisfy the guidance criteria, but only once per question.  If they fail to satisfactorily answer the question a second time, move on to the next question.";

        private Vector3 inPersonConversationManagerPositionOffset =
            new Vector3(0.075f, 1.100f, 0.5f);

        /// <summary>
        /// Yields once so the caller resumes on the next frame; the sit trigger is already in place
        /// by then.
        /// </summary>
        IEnumerator LoadPlayerRig()
        {
            //labs only
            Debug.Log("Starting LabsPlayerSetup");
            StartCoroutine(SetSitTrigger());
            yield return null;
        }

        IEnumerator SetSitTrigger()
        {
            // Created at the world origin and then parented to the player anchor with zero local
            // offset and rotation, so its final pose is the anchor's.
            GameObject sitTriggerobj = Instantiate(sitTriggerPrefab, Vector3.zero, Quaternion.identity);
            sitTriggerobj.transform.parent = ScenarioAnchorManager.Instance.playerAnchor.point;
            sitTriggerobj.transform.localPosition = Vector3.zero;
            sitTriggerobj.transform.localRotation = Quaternion.identity;

            sitTrigger = sitTriggerobj.GetComponent<VXRLSitTrigger>();
            yield return null;
        }
    }
}
