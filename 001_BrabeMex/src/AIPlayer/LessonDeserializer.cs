/*
 * Turns a lesson JSON object into a playable lesson scene. LoadData stores the id and JSON, then
 * starts LessonSetup. LessonSetup runs SetLessonNodes and LoadEnvironment side by side.
 * SetLessonNodes turns each entry of "nodes" into a LessonNode with an inactive scene object,
 * waiting on audio, video and object downloads one node at a time. LoadEnvironment downloads an
 * environment bundle, with one fallback, and loads its scene additively. Meanwhile LessonSetup
 * waits for the anchor manager, spawns the sit trigger and polls lessonNodesComplete; then it lays
 * out the dialogue timeline from speech clip lengths, starts the avatar download, and hands off to
 * ExperienceDeserializer.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using valvivel.web.ai;
using UnityEngine.Events;
using ICSharpCode.SharpZipLib;
using System.Diagnostics;
using UnityEngine.SceneManagement;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using SELSABEX.Subtitles;
using System.Collections.Concurrent;

namespace AIPlayer
{
    /// <summary>
    /// Deserializes lesson data into lesson nodes and scene objects.
    /// </summary>
    public class LessonDeserializer : MonoBehaviour
    {
        /// <summary>
        /// Prefab copied once at the start of every LessonSetup call; the copy is kept only in a
        /// local variable.
        /// </summary>
        [HeaderAttribute("LABS ONLY References")]
        public GameObject lessonManagerRig;
        /// <summary>
        /// Spawned by SetSitTrigger under the player anchor; its VXRLSitTrigger component is kept
        /// in sitTrigger and passed to FinishLabsExperienceSetup at the end of LessonSetup.
        /// </summary>
        public GameObject sitTriggerLessonFollowPrefab;
        VXRLSitTrigger sitTrigger;

        [HeaderAttribute("Primary References")]
        public LessonManager lessonManager;
        [HeaderAttribute("Lesson Prefabs")]
        public Transform lessonObjectStarterParent;
        public GameObject imagePrefab;
        public GameObject videoPrefab;
        public GameObject questionPrefab;
        public GameObject whiteboardPrefab;
        public GameObject objectPrefab;
        public GameObject interactivePointPrefab;
        public GameObject pausePrefab;

        [HeaderAttribute("Lesson Data")]
        JObject lessonData;
        /// <summary>
        /// Sent with every audio and video request so the downloader can find the files for this
        /// lesson.
        /// </summary>
        string lessonID;

        [HeaderAttribute("Lesson Configuration")]
        private float totalAudioLength;
        /// <summary>
        /// Set by LoadEnvironment from the requested environment name, before the download, so it
        /// keeps that value even if the fallback environment is loaded.
        /// </summary>
        public bool darkMode;
        /// <summary>
        /// Reset to false before SetLessonNodes starts and set true after its last node;
        /// LessonSetup polls it every frame.
        /// </summary>
        private bool lessonNodesComplete;
        /// <summary>
        /// Set once any object node has an interactive point and never reset in this class, so a
        /// later object node without points does not hide the buttons.
        /// </summary>
        private bool hasInteractivePoints;

        public UnityEvent eventsOnDoneLoading;
        
        /// <summary>
        /// Makes LoadPlayerRig run only on the first LessonSetup of this component, even if
        /// LoadData is called again.
        /// </summary>
        bool playerRigLoaded;
        /// <summary>
        /// Filled by SetLessonNodes from the "title" field, with "Untitled Lesson" when it is
        /// absent.
        /// </summary>
        public string lessonTitle { get; private set; } = "";
        /// <summary>
        /// Seconds LessonSetup waits on node loading before showing the longer loading message.
        /// </summary>
        float lessonNodesCompleteWaitTime = 3f;

        [HeaderAttribute("Error Handling")]
        public List<AudioClip> errorAudioClips = new List<AudioClip>();
        /// <summary>
        /// Shown on image and video events whose file field is missing according to
        /// IsMissingFileField.
        /// </summary>
        const string ErrorNoFilenameFound = "No filename found";
        const string ErrorDownloadingVideoFile = "Error downloading video file";



        [HeaderAttribute("Debugging")]
        public bool createTimelineBreaks;

        /// <summary>
        /// Makes only the first environment scene loaded by this component become the active scene.
        /// </summary>
        bool firstEnvironmentLoaded;
        /// <summary>
        /// Hand-off slot between LoadPrefabFromBundle, which writes it through SetCurrentObject,
        /// and AddObjectLessonNode, which reads it after loading an object bundle.
        /// </summary>
        GameObject current3DObject;

        /// <summary>
        /// Single instance registered in Awake.
        /// </summary>
        public static LessonDeserializer Instance { get; private set; }

        /// <summary>
        /// A second instance destroys only this component, not its GameObject, and leaves Instance
        /// pointing at the first.
        /// </summary>
        void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(this);
            }
            else
            {
                Instance = this;
            }
        }

        /// <summary>
        /// Entry point: id and data are stored before the coroutine starts because every loading
        /// step reads them.
        /// </summary>
        public void LoadData(string id, JObject data)
        {
            lessonID = id;
            lessonData = data;
            StartCoroutine(LessonSetup());
        }

        /// <summary>
        /// Runs the whole load in order: node parsing and environment loading in parallel, then
        /// anchors and player rig, then waiting for nodes, timeline, avatar, title, and finally the
        /// experience hand-off.
        /// </summary>
        IEnumerator LessonSetup()
        {
            // Rig copied every time a lesson is set up.
            GameObject lessonManagerTemp = Instantiate(lessonManagerRig);

            lessonNodesComplete = false;
            // Started without waiting; completion is signalled only through lessonNodesComplete.
            StartCoroutine(SetLessonNodes());

            LoadingScreenManager.Instance.ShowLoadingMessage("Assembling your virtual environment.. Hang tight!");
            // Also not awaited; it keeps downloading while the steps below run.
            StartCoroutine(LoadEnvironment());

            // The sit trigger and avatar setup both read anchors from
            // LessonAnchorManager.Instance, so nothing below may run until it exists.
            yield return new WaitUntil(() => LessonAnchorManager.Instance != null);

            // The scenario anchors are turned off while a lesson is active.
            ScenarioAnchorManager.Instance.gameObject.SetActive(false);

            // On the first lesson the sit trigger is created under the player anchor; later
            // LoadData calls reuse the stored sitTrigger.
            if (!playerRigLoaded)
            {
                yield return StartCoroutine(LoadPlayerRig());
                playerRigLoaded = true;
            }

            LoadingScreenManager.Instance.ShowLoadingMessage("Crafting immersive features... Almost there!");

            float waitStartTime = Time.time;
            bool bigLessonMessageShown = false;

            // Polls each frame; with the 3 second wait time, the longer message appears once,
            // after about 3 seconds, and is not repeated.
            while (!lessonNodesComplete)
            {
                if (!bigLessonMessageShown && (Time.time - waitStartTime) > lessonNodesCompleteWaitTime)
                {
                    LoadingScreenManager.Instance.ShowLoadingMessage("This lesson's got some serious content! Just a few more seconds...");
                    bigLessonMessageShown = true;
                }
                yield return null;
            }

            LoadingScreenManager.Instance.ShowLoadingMessage("Finishing touches...");

            // Must run after the node loop, because it needs every dialogue node and its speech
            // clip to compute start positions.
            yield return StartCoroutine(ConfigureTimeline());
            // LoadAvatar returns after one frame, so the avatar may still be downloading when the
            // loading screen closes.
            yield return StartCoroutine(LoadAvatar());

            SetLessonTitle();

            LoadingScreenManager.Instance.DeactivateLoadingScreen();

            // Final hand-off, passing the sit trigger and the player anchor point.
            yield return StartCoroutine(ExperienceDeserializer.Instance.FinishLabsExperienceSetup(true, sitTrigger, LessonAnchorManager.Instance.playerAnchor.point));
        }

        /// <summary>
        /// Loads only the first scene in the bundle, additively. Path.ChangeExtension with null
        /// strips the extension, so a path such as "Assets/Env/Hall.unity" is loaded as
        /// "Assets/Env/Hall". A bundle with no scenes logs an error and shows an error message.
        /// </summary>
        IEnumerator LoadSceneFromBundle(AssetBundle bundle)
        {
            string[] sceneNames = bundle.GetAllScenePaths();
            if (sceneNames.Length > 0)
            {
                string scenePath = sceneNames[0];
                string sceneName = Path.ChangeExtension(scenePath, null);
                yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

                // Only the first environment scene becomes active, so later environment loads do
                // not take over the active scene.
                if (!firstEnvironmentLoaded)
                {
                    Scene loadedScene = SceneManager.GetSceneByPath(scenePath);
                    SceneManager.SetActiveScene(loadedScene);
                    firstEnvironmentLoaded = true;
                }
            }
            else
            {
                Debug.LogError("No scenes found in the environment bundle.");
                LoadingScreenManager.Instance.ShowErrorMessage("Error: failed loading environment", "");
            }
        }

        /// <summary>
        /// The asset name is the bundle name with its type prefix removed by RemoveTypeFromID.
        /// "Avatars" sends the instance to AvatarSetup, and "Objects" stores it in current3DObject
        /// for AddObjectLessonNode. Any other type only instantiates the prefab.
        /// </summary>
        private void LoadPrefabFromBundle(AssetBundle bundle, string bundleName, string bundleType)
        {
            GameObject prefab = bundle.LoadAsset<GameObject>(RemoveTypeFromID(bundleName));
            if (prefab != null)
            {
                // Instantiate the prefab
                GameObject newEvent = Instantiate(prefab);
                switch (bundleType)
                {
                    case "Avatars":
                        AvatarSetup(newEvent);
                        break;
                    case "Objects":
                        SetCurrentObject(newEvent);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                Debug.LogError("Prefab not found in the avatar or object bundle.");
                LoadingScreenManager.Instance.ShowErrorMessage("Error: failed loading avatar or object prefab", "");
            }
        }

        /// <summary>
        /// Drops everything up to and including the first underscore: "env_main_hall" becomes
        /// "main_hall", "abc_" becomes an empty string, and a name without an underscore comes back
        /// unchanged.
        /// </summary>
        public string RemoveTypeFromID(string input)
        {
            int underscoreIndex = input.IndexOf('_');

            if (underscoreIndex != -1)
            {
                return input.Substring(underscoreIndex + 1);
            }
            // If no underscore is found, return the original string
            return input;
        }

        /// <summary>
        /// Reads the "environment" name and downloads that bundle. If that fails, it tries
        /// "environment_lecturehall" once, and shows an error only if both attempts return no
        /// bundle.
        /// </summary>
        IEnumerator LoadEnvironment()
        {
            string environment = lessonData["environment"].ToString();

            AssetBundle environmentBundle = null;

            darkMode = (environment.Contains("environment_conferencehall"));
            yield return StartCoroutine(ExperienceAssetDownloader.Instance.DownloadSingleBundle(environment, "Environments",
            (bundle) =>
            {
                environmentBundle = bundle;
            }));

            if (environmentBundle == null)
            {
                LoadingScreenManager.Instance.ShowErrorMessage("Error: failed retrieving environment bundle. Trying fallback environment...", "");
                yield return StartCoroutine(ExperienceAssetDownloader.Instance.DownloadSingleBundle("environment_lecturehall", "Environments",
                (bundle) =>
                {
                    environmentBundle = bundle;
                }));
            }

            if (environmentBundle != null)
            {
                // The scene load is started but not awaited, so this coroutine ends before the
                // scene is ready.
                StartCoroutine(LoadSceneFromBundle(environmentBundle));
            }
            else
            {
                LoadingScreenManager.Instance.ShowErrorMessage("Error: failed retrieving environment bundle...", "");
            }
        }

        #region Timeline Configuration

        /// <summary>
        /// Sums the speech clip lengths of all dialogue nodes and stores each node's start as a
        /// fraction of that total. With clips of 4, 6 and 10 seconds the total is 20 and the start
        /// values are 0, 0.2 and 0.5. A node without a clip adds nothing, so it shares its start
        /// value with the next node. When the total is 0, every start value is 0.
        /// </summary>
        IEnumerator ConfigureTimeline()
        {
            // Calculate the total duration of audio clips
            float totalAudioLength = 0f;
            List<LessonNode> dialogueNodes = lessonManager.GetDialogueNodes();
            foreach (LessonNode node in dialogueNodes)
            {
                if (node.speechClip != null)
                {
                    totalAudioLength += node.speechClip.length;
                }
            }

            lessonManager.totalAudioLength = totalAudioLength;
            // The slider is told the total length in seconds, while node start values are
            // fractions from 0 to 1.
            LessonManagerLink.Instance.timelineSlider.SetTotalDuration(totalAudioLength);

            // Set the start value for each node
            for (int i = 0; i < dialogueNodes.Count; i++)
            {
                dialogueNodes[i].startValue = ((totalAudioLength > 0) ? (AddDialogueBlockClipLengths(i) / totalAudioLength) : 0);
            }

            // The manager gets the same slider instance the link object holds.
            LessonManager.Instance.timelineSlider = LessonManagerLink.Instance.timelineSlider;

            if (createTimelineBreaks)
            {
                // Index 0 always starts at 0, so it gets no break.
                for (int i = 0; i < dialogueNodes.Count; i++)
                {
                    if (i > 0)
                    {
                        LessonManagerLink.Instance.AddTimelineBreak(dialogueNodes[i].startValue);
                    }
                }
            }

            yield break;
        }

        /// <summary>
        /// Returns the summed clip length of the dialogue nodes before index; for index 2 with
        /// clips of 4 and 6 seconds that is 10. Index 0 returns 0.
        /// </summary>
        float AddDialogueBlockClipLengths(int index)
        {
            float totalLength = 0f;
            List<LessonNode> dialogueNodes = lessonManager.GetDialogueNodes();

            for (int i = 0; i < index; i++)
            {
                if (dialogueNodes[i].speechClip != null)
                {
                    totalLength += dialogueNodes[i].speechClip.length;
                }
            }

            return totalLength;
        }
        #endregion

        /// <summary>
        /// Flat holder for every field any node type may use; each node type reads only the fields
        /// it needs.
        /// </summary>
        private struct NodeData
        {
            public string Type;
            public int Offset;
            public int Dialogue;
            public float Duration;
            public string File;
            public bool PositionRight;
            public int Answer;
            public string Question;
            public JToken Answers;          // Array
            public string Title;
            public string Body;
            public string Id;
            public string Text;
            public JToken Points;           // Array
        }

        /// <summary>
        /// Reads each field with a default when the key is absent. Position counts as right only
        /// for the exact string "right". A missing question becomes "Empty Question", a missing
        /// answers array becomes four placeholder strings, and a missing points array leaves Points
        /// null.
        /// </summary>
        private NodeData ParseNodeData(JObject nodeObj)
        {
            NodeData data = new NodeData();

            data.Type = nodeObj["type"]?.Value<string>() ?? "";
            data.Offset = nodeObj["offset"]?.Value<int>() ?? 0;
            data.Dialogue = nodeObj["dialogue"]?.Value<int>() ?? 0;
            data.Duration = nodeObj["duration"]?.Value<float>() ?? 0.0f;
            data.File = nodeObj["file"]?.Value<string>() ?? "";
            data.PositionRight = (nodeObj["position"]?.Value<string>() ?? "") == "right";
            data.Answer = nodeObj["answer"]?.Value<int>() ?? 0;
            data.Question = nodeObj["question"]?.Value<string>() ?? "Empty Question";
            data.Title = nodeObj["title"]?.Value<string>() ?? "";
            data.Body = nodeObj["body"]?.Value<string>() ?? "";
            data.Id = nodeObj["id"]?.Value<string>() ?? "";
            data.Text = nodeObj["text"]?.Value<string>() ?? "";
            data.Points = nodeObj["points"]?.Value<JToken>();

            // Handle missing answers
            data.Answers = nodeObj["answers"]?.Value<JToken>() ?? JToken.FromObject(new string[] { "answer1", "answer2", "answer3", "answer4" });

            return data;
        }

        /// Creates LessonNode class instances and LessonNode objects to store lesson information.
        IEnumerator SetLessonNodes()
        {
            int node_index = 0;

            // Missing title falls back to "Untitled Lesson".
            lessonTitle = lessonData["title"] != null ? lessonData["title"].Value<string>() : "Untitled Lesson";

            foreach (JObject node in lessonData["nodes"])
            {
                // Every entry is logged to the debug list, including ones with an unrecognised
                // type.
                lessonManager.AddDebugNodeToList(node);

                // Initialize local variables with default values
                NodeData nodeData = ParseNodeData(node);

                // An unrecognised type creates no node, but node_index still advances, so indices
                // always match the entry's position in the JSON array.
                switch (nodeData.Type)
                {
                    case "text":
                        yield return StartCoroutine(
                            AddTextLessonNode(
                                node_index,
                                nodeData.PositionRight,
                                nodeData.Offset,
                                nodeData.Text,
                                nodeData.File
                            )
                        );
                        break;
                    case "image":
                        AddImageLessonNode(node_index, nodeData.PositionRight, nodeData.Offset, nodeData.File);
                        break;
                    case "video":
                        yield return StartCoroutine(
                            AddVideoLessonNode(
                                node_index,
                                nodeData.PositionRight,
                                nodeData.Offset,
                                nodeData.File
                            )
                        );
                        break;
                    case "question-mc":
                        AddQuestionMCLessonNode(
                            node_index,
                            nodeData.PositionRight,
                            nodeData.Offset,
                            nodeData.Answer,
                            nodeData.Answers,
                            nodeData.Question
                        );
                        break;
                    case "question-tf":
                        AddQuestionTFLessonNode(
                            node_index,
                            nodeData.PositionRight,
                            nodeData.Offset,
                            nodeData.Answer,
                            nodeData.Question
                        );
                        break;
                    case "whiteboard":
                        AddWhiteboardLessonNode(
                            node_index,
                            nodeData.PositionRight,
                            nodeData.Offset,
                            nodeData.Title,
                            nodeData.Body
                        );
                        break;
                    // Clearing reuses the whiteboard node with an empty title and body.
                    case "clear-whiteboard":
                        AddWhiteboardLessonNode(
                            node_index,
                            nodeData.PositionRight,
                            nodeData.Offset,
                        "",
                        ""
                        );
                        break;
                    case "pause":
                        AddPauseLessonNode(node_index, nodeData.PositionRight, nodeData.Offset);
                        break;
                    case "object":
                        yield return StartCoroutine(
                            AddObjectLessonNode(
                                node_index,
                                nodeData.PositionRight,
                                nodeData.Offset,
                                nodeData.Id,
                                nodeData.Points
                            )
                        );
                        break;
                }
                node_index++;
            }

            // Set only after the last node, including awaited downloads, has been added.
            lessonNodesComplete = true;
        }

        /// <summary>
        /// Reads the title again from the JSON with the same fallback and shows it on the start
        /// page.
        /// </summary>
        void SetLessonTitle()
        {
            string lessonTitle = lessonData["title"]?.Value<string>() ?? "Untitled Lesson";
            LessonManagerLink.Instance.SetStartPageLessonTitle(lessonTitle);
        }

        /// <summary>
        /// A file counts as missing when it is null, empty, all whitespace, or the word "null" in
        /// any case and with any surrounding spaces, such as " NULL ".
        /// </summary>
        private bool IsMissingFileField(string file)
        {
            return string.IsNullOrWhiteSpace(file) || string.Equals(file.Trim(), "null", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Every lesson event object starts at the origin with no rotation under
        /// lessonObjectStarterParent.
        /// </summary>
        private GameObject InstantiateLessonEventObject(GameObject prefab)
        {
            return Instantiate(prefab, Vector3.zero, Quaternion.identity, lessonObjectStarterParent);
        }

        private GameObject InstantiateLessonEventObjectInactive(GameObject prefab)
        {
            GameObject lessonEventObject = InstantiateLessonEventObject(prefab);
            lessonEventObject.SetActive(false);
            return lessonEventObject;
        }

        /// <summary>
        /// Builds a node with no text and registers it; every non-dialogue node builder goes
        /// through this or DeactivateAndAddLessonNodeToManager.
        /// </summary>
        private void AddLessonNodeToManager(int nodeIndex, LessonNode.LessonNodeType type, GameObject lessonObject, bool pauseLesson, bool positionRight, int offset)
        {
            LessonNode lessonNode = new LessonNode(nodeIndex, type, lessonObject, pauseLesson, positionRight, offset, null);
            lessonManager.AddNodeToLesson(lessonNode, false);
        }

        /// <summary>
        /// Used for objects that are configured while active; they are hidden just before the node
        /// is registered. A null object is still registered.
        /// </summary>
        private void DeactivateAndAddLessonNodeToManager(int nodeIndex, LessonNode.LessonNodeType type, GameObject lessonObject, bool pauseLesson, bool positionRight, int offset)
        {
            if (lessonObject != null)
            {
                lessonObject.SetActive(false);
            }

            AddLessonNodeToManager(nodeIndex, type, lessonObject, pauseLesson, positionRight, offset);
        }

        #region Node Adding

        /// <summary>
        /// The image id is set even when the file is missing, and the error text is added on top.
        /// The tablet gets its own image entry under the same index.
        /// </summary>
        void AddImageLessonNode(int nodeIndex, bool positionRight, int offset, string file)
        {
            GameObject newImageLessonEvent = InstantiateLessonEventObjectInactive(imagePrefab);
            LessonImage newImageLessonEventImage = newImageLessonEvent.GetComponent<LessonImage>();
            if (newImageLessonEventImage != null)
            {
                newImageLessonEventImage.SetImageId(file);
                if (IsMissingFileField(file))
                {
                    newImageLessonEventImage.SetErrorText(ErrorNoFilenameFound);
                }
            }

            AddLessonNodeToManager(nodeIndex, LessonNode.LessonNodeType.Image, newImageLessonEvent, false, positionRight, offset);
            LessonTabletManager.Instance.CreateNewImageObject(nodeIndex, file);
        }

        /// <summary>
        /// Multiple-choice questions are configured while active, then hidden; the node pauses the
        /// lesson.
        /// </summary>
        void AddQuestionMCLessonNode(int nodeIndex, bool positionRight, int offset, int answer, JToken answers, string question)
        {
            GameObject newMultipleChoiceQuestionLessonEvent = InstantiateLessonEventObject(questionPrefab);
            LessonQuestion newMultipleChoiceQuestionLessonEventQuestion = newMultipleChoiceQuestionLessonEvent.GetComponent<LessonQuestion>();
            if (newMultipleChoiceQuestionLessonEventQuestion != null)
            {
                newMultipleChoiceQuestionLessonEventQuestion.SetMultipleChoiceQuestion(answer, answers, question, nodeIndex);
            }
            DeactivateAndAddLessonNodeToManager(nodeIndex, LessonNode.LessonNodeType.Question, newMultipleChoiceQuestionLessonEvent, true, positionRight, offset);
        }

        /// <summary>
        /// Same flow as the multiple-choice node, but without an answers list.
        /// </summary>
        void AddQuestionTFLessonNode(int nodeIndex, bool positionRight, int offset, int answer, string question)
        {
            GameObject newTrueFalseQuestionLessonEvent = InstantiateLessonEventObject(questionPrefab);
            LessonQuestion newTrueFalseQuestionLessonEventQuestion = newTrueFalseQuestionLessonEvent.GetComponent<LessonQuestion>();
            if (newTrueFalseQuestionLessonEventQuestion != null)
            {
                newTrueFalseQuestionLessonEventQuestion.SetTrueFalseQuestion(answer, question, nodeIndex);
            }
            DeactivateAndAddLessonNodeToManager(nodeIndex, LessonNode.LessonNodeType.Question, newTrueFalseQuestionLessonEvent, true, positionRight, offset);
        }

        /// <summary>
        /// Whiteboard nodes do not pause the lesson.
        /// </summary>
        void AddWhiteboardLessonNode(int nodeIndex, bool positionRight, int offset, string title, string body)
        {
            GameObject newWhiteboardLessonEvent = InstantiateLessonEventObject(whiteboardPrefab);
            LessonWhiteboard newWhiteboardLessonEventWhiteboard = newWhiteboardLessonEvent.GetComponent<LessonWhiteboard>();
            if (newWhiteboardLessonEventWhiteboard != null)
            {
                newWhiteboardLessonEventWhiteboard.SetWhiteboardText(title, body);
            }
            DeactivateAndAddLessonNodeToManager(nodeIndex, LessonNode.LessonNodeType.Whiteboard, newWhiteboardLessonEvent, false, positionRight, offset);
        }

        /// <summary>
        /// Pause nodes carry no content beyond the prefab and always pause the lesson.
        /// </summary>
        void AddPauseLessonNode(int nodeIndex, bool positionRight, int offset)
        {
            GameObject newPauseLessonEvent = InstantiateLessonEventObjectInactive(pausePrefab);
            AddLessonNodeToManager(nodeIndex, LessonNode.LessonNodeType.Pause, newPauseLessonEvent, true, positionRight, offset);
        }

        #endregion

        #region Asynchronous File Downloading and Processing

        /// Creates AudioClip object for the Dialogue node
        IEnumerator AddTextLessonNode(int nodeIndex, bool positionRight, int offset, string text, string file)
        {
            AudioClip clip = null;
            LessonNode newTextLessonEvent = new LessonNode(nodeIndex, LessonNode.LessonNodeType.Dialogue, null, false, positionRight, offset, text);

            // Only null or empty counts as no file here; the string "null" goes on to the download
            // request.
            if (string.IsNullOrEmpty(file))
            {
                // no audio file exists; use error clip
                if (errorAudioClips != null && errorAudioClips.Count > 1)
                {
                    clip = errorAudioClips[1];
                    if (clip != null)
                    {
                        // clip refers to the shared list entry, so this renames that asset, and a
                        // later node using the same fallback overwrites the name.
                        clip.name = "Lesson Audio Error (No Source File) " + nodeIndex;
                    }
                }

                newTextLessonEvent.SetSpeechClip(clip);
                lessonManager.AddNodeToLesson(newTextLessonEvent, false);
                if (clip != null)
                {
                    totalAudioLength += clip.length;
                }
                yield break;
            }

            bool audioDone = false;
            bool audioDownloadFailed = false;

            // Kick off the audio retrieval
            ExperienceAssetDownloader.Instance.RequestAudioClip(
                file,           // the audio file name
                lessonID,       // the lesson ID
                (loadedClip, failed) =>
                {
                    audioDownloadFailed = failed;
                    clip = loadedClip;
                    if (clip != null)
                    {
                        clip.name = "Lesson Audio " + nodeIndex;
                    }
                    audioDone = true;
                }
            );

            // Wait here until the callback sets audioDone = true
            yield return new WaitUntil(() => audioDone);

            // If the audio wasn't valid, use error clip if flagged
            if (clip == null && audioDownloadFailed)
            {
                if (errorAudioClips != null && errorAudioClips.Count > 0)
                {
                    clip = errorAudioClips[0];
                    if (clip != null)
                    {
                        clip.name = "Lesson Audio Error (Not Finished) " + nodeIndex;
                    }
                }
            }

            // Finalize
            newTextLessonEvent.SetSpeechClip(clip);
            // Registered only after the clip is settled, so the node already carries its clip when
            // the manager gets it.
            lessonManager.AddNodeToLesson(newTextLessonEvent, false);

            if (clip != null)
            {
                totalAudioLength += clip.length;
            }
        }

        /// <summary>
        /// Missing files produce an error video node without any request. Otherwise the coroutine
        /// waits for the URL callback, and a null or empty URL marks the video as errored. Either
        /// way the node pauses the lesson, and the tablet gets a matching video object.
        /// </summary>
        IEnumerator AddVideoLessonNode(int nodeIndex, bool positionRight, int offset, string file)
        {
            if (IsMissingFileField(file))
            {
                GameObject newVideoLessonEventMissingFile = InstantiateLessonEventObject(videoPrefab);
                LessonVideo newVideoLessonEventVideoMissingFile = newVideoLessonEventMissingFile.GetComponent<LessonVideo>();
                if (newVideoLessonEventVideoMissingFile != null)
                {
                    newVideoLessonEventVideoMissingFile.SetVideo(null, true, nodeIndex);
                    newVideoLessonEventVideoMissingFile.SetErrorText(ErrorNoFilenameFound);
                }
                DeactivateAndAddLessonNodeToManager(nodeIndex, LessonNode.LessonNodeType.Video, newVideoLessonEventMissingFile, true, positionRight, offset);
                LessonTabletManager.Instance.CreateNewVideoObject(newVideoLessonEventMissingFile, nodeIndex);
                yield break;
            }

            string videoURL = null;
            bool videoDone = false;

            // Ask the unified system for the video URL
            ExperienceAssetDownloader.Instance.RequestVideoURL(file, lessonID, (loadedUrl) =>
            {
                videoURL = loadedUrl;
                videoDone = true;
            });

            // Wait until callback sets videoDone = true
            yield return new WaitUntil(() => videoDone);

            // If videoURL is empty or null, flag an error
            bool videoError = string.IsNullOrEmpty(videoURL);

            GameObject newEventObject = InstantiateLessonEventObject(videoPrefab);
            LessonVideo newVideoEvent = newEventObject.GetComponent<LessonVideo>();
            if (newVideoEvent != null)
            {
                newVideoEvent.SetVideo(videoURL, videoError, nodeIndex);
                if (videoError)
                {
                    newVideoEvent.SetErrorText(ErrorDownloadingVideoFile);
                }
            }

            DeactivateAndAddLessonNodeToManager(nodeIndex, LessonNode.LessonNodeType.Video, newEventObject, true, positionRight, offset);
            // The tablet receives the same event object that the node holds.
            LessonTabletManager.Instance.CreateNewVideoObject(newEventObject, nodeIndex);
        }

        /// <summary>
        /// Creates the wrapper object and downloads the 3D model bundle. It places the model inside
        /// the wrapper, registers the node, then adds interactive points under the model. When the
        /// bundle or prefab is missing, the node is still added but marked errored and gets no
        /// points.
        /// </summary>
        IEnumerator AddObjectLessonNode(int nodeIndex, bool positionRight, int offset, string id, JToken points)
        {
            // Sets the 3D object to the scene
            GameObject newObjectEvent = Instantiate(objectPrefab, Vector3.zero, Quaternion.identity, lessonObjectStarterParent);

            LessonObject newObjectEventObject = newObjectEvent.GetComponent<LessonObject>();
            if (newObjectEventObject != null)
            {
                newObjectEventObject.nodeIndex = nodeIndex;
            }

            //  NOTE: objects in the asset bundle trigger current3DObject to be set via the prefab download.
            current3DObject = null;
            AssetBundle objectBundle = null;
            // The download runs as a nested coroutine, so objectBundle is set by the time
            // execution continues.
            yield return ExperienceAssetDownloader.Instance.DownloadSingleBundle(id, "Objects", (bundle) =>
            {
                objectBundle = bundle;
            });
            if (objectBundle != null)
            {
                // With type "Objects", a found prefab is stored in current3DObject before this
                // call returns.
                LoadPrefabFromBundle(objectBundle, id, "Objects");
                // If the prefab is missing from the bundle, LoadPrefabFromBundle only logs the
                // error and current3DObject stays null, so the node is marked as errored instead
                // of waiting.
                if (current3DObject == null)
                {
                    if (newObjectEventObject != null)
                    {
                        newObjectEventObject.SetErrored(true);
                    }
                }
                else
                {
                    yield return new WaitUntil(() => current3DObject != null);
                }
            }
            else
            {
                if (newObjectEventObject != null)
                {
                    newObjectEventObject.SetErrored(true);
                }
                Debug.LogError("Failed to load object bundle: " + id); // Handle the case where the bundle could not be loaded
            }

            // Kept in a local because current3DObject is overwritten by the next object node.
            GameObject loaded3DObject = current3DObject;            // Assign the current 3D object and set its parent
            if (loaded3DObject != null)
            {
                // The model is placed at the wrapper's origin with no extra rotation.
                loaded3DObject.transform.parent = newObjectEvent.transform;
                loaded3DObject.transform.localPosition = Vector3.zero;
                loaded3DObject.transform.localRotation = Quaternion.identity;
            }

            // Re-parented and hidden until the lesson reaches this node.
            newObjectEvent.transform.parent = lessonObjectStarterParent;        // Object: parent this object directly to the lessonObjectHolder
            newObjectEvent.SetActive(false);        // Object: turn it off until it is ready for user interaction

            // The node is added even for a failed load, so it still holds its index in the lesson.
            LessonNode newObjectLessonEvent = new LessonNode(nodeIndex, LessonNode.LessonNodeType.Object, newObjectEvent, true, positionRight, offset, null);
            lessonManager.AddNodeToLesson(newObjectLessonEvent, false);

            if (loaded3DObject == null)
            {
                yield break; // If the object is not loaded, stop further execution
            }

            // Interaction Points
            if (points != null)
            {
                // Each point takes label, prompt and x, y, z from the JSON, defaulting to
                // placeholder text and 0. The position is local to the model, and the scale is
                // reset to 1.
                foreach (JToken response in points)
                {
                    hasInteractivePoints = true;

                    string label = response["label"]?.Value<string>() ?? "Empty";
                    string prompt = response["prompt"]?.Value<string>() ?? "State this: This interaction point is empty";
                    float posX = response["x"]?.Value<float>() ?? 0.0f;
                    float posY = response["y"]?.Value<float>() ?? 0.0f;
                    float posZ = response["z"]?.Value<float>() ?? 0.0f;

                    GameObject interactivePoint = Instantiate(interactivePointPrefab, Vector3.zero, Quaternion.identity, loaded3DObject.transform);
                    interactivePoint.transform.localPosition = new Vector3(posX, posY, posZ);
                    interactivePoint.transform.localScale = new Vector3(1, 1, 1);

                    // The script is looked up in the point's children as well as the point itself.
                    InteractivePoint interactivePointScript = interactivePoint.GetComponentInChildren<InteractivePoint>();
                    interactivePointScript.SetInteractivePoint(label, prompt);
                    if (newObjectEventObject != null)
                    {
                        newObjectEventObject.AddInteractivePoint(interactivePointScript);
                    }
                }
            }

            // Checks the class-wide flag, so the buttons are hidden only if no object node so far
            // has had a point.
            if (!hasInteractivePoints && ObjectInteractionManager.Instance != null)
            {
                ObjectInteractionManager.Instance.HideInteractivePointsButtons();
            }

            // Hands the placed model to the wrapper's LessonObject after all points are attached.
            newObjectEventObject.SetupLessonObject(loaded3DObject);
        }

        /// <summary>
        /// Called from LoadPrefabFromBundle for object bundles; this is how AddObjectLessonNode
        /// receives the model.
        /// </summary>
        void SetCurrentObject(GameObject objectReference)
        {
            current3DObject = objectReference;
        }
        #endregion

        #region ai
        /// <summary>
        /// Reads the avatar variant, defaulting to "avatar_clayton", and converts old names. It
        /// starts the download without waiting for it, so the coroutine ends after one frame and
        /// the avatar is set up in the callback whenever the bundle arrives.
        /// </summary>
        IEnumerator LoadAvatar()
        {
            string avatarVariant = lessonData["avatar"]["variant"]?.Value<string>() ?? "avatar_clayton";
            avatarVariant = ExperiencePlayerVersionConverter.ConvertOldAvatarNameToNewAvatarName(avatarVariant);
            StartCoroutine(ExperienceAssetDownloader.Instance.DownloadSingleBundle(avatarVariant, "Avatars",
            (bundle) =>
            {
                if (bundle != null)
                {
                    // Only the first prefab in the bundle is used.
                    GameObject[] avatarPrefabs = bundle.LoadAllAssets<GameObject>();
                    if (avatarPrefabs != null && avatarPrefabs.Length > 0)
                    {
                        // Only the first prefab in the bundle is used.
                        GameObject avatarPrefab = Instantiate(avatarPrefabs[0]);
                        AvatarSetup(avatarPrefab);
                    }
                    else
                    {
                        Debug.LogError("Prefab not found in the avatar bundle.");
                        LoadingScreenManager.Instance.ShowErrorMessage("Error: failed loading avatar prefab", "");
                    }
                }
                else
                {
                    Debug.LogError("Failed to load avatar bundle: " + avatarVariant); // Handle the case where the bundle could not be loaded
                }
            }));

            yield return null;
        }

        /// <summary>
        /// Strips the NPC and agent components from the avatar and seats it at the avatar anchor.
        /// It adds the talking animation and builds an agent from the avatar and prompt fields in
        /// the lesson JSON. Finally it routes the avatar's AudioSource to the audio controller.
        /// </summary>
        void AvatarSetup(GameObject avatarObject)
        {
            // Destroy the scripts used by NPCs
            Destroy(avatarObject.GetComponent<DorsaVel.NPC>());
            Destroy(avatarObject.GetComponent<valvivel.web.ai.Agent>());

            // Set parent for Avatar after removing the components that are not needed
            GameObject gameObject = avatarObject;
            gameObject.transform.parent = LessonAnchorManager.Instance.avatarAnchor.point;
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.transform.localRotation = Quaternion.identity;

            gameObject.AddComponent<AgentTalkingAnimation>();
            // Requires an Animator on the avatar or one of its children.
            gameObject.GetComponentInChildren<Animator>().SetBool("sitting", false);

            // ** get avatar data from LessonData
            string avatarName = lessonData["avatar"]["name"] != null ? lessonData["avatar"]["name"].Value<string>() : "Clayton";
            string avatarVoice;

            // The converter is tried first, and its result is used when it differs from the input.
            // Otherwise an integer voice is mapped by GetVoiceOption (for example 3 becomes
            // "onyx"), any other value is used as text, and a missing voice becomes "alloy".
            var avatarDynamic = lessonData["avatar"]?["voice"];
            string voiceID = avatarDynamic?.ToString(); // Get the ID if it's a string
            string avatarVoiceRemapped = ExperiencePlayerVersionConverter.ConvertElevenLabsToOAIVoice(voiceID);
            // Check if the ID has been successfully converted
            if (avatarVoiceRemapped != voiceID)
                avatarVoice = avatarVoiceRemapped;
            else
                avatarVoice = (avatarDynamic != null && avatarDynamic.Type == JTokenType.Integer)
                            ? GetVoiceOption(avatarDynamic.Value<int>())       // Old value was for an OAI enum
                            : avatarDynamic?.ToString() ?? GetVoiceOption(0); // New value (string ID)

            // Empty when the lesson has no voice instructions.
            string avatarVoiceInstructions = "";
            if (lessonData["avatar"]["voice_instructions"] != null)
            {
                avatarVoiceInstructions = lessonData["avatar"]["voice_instructions"].Value<string>();
            }

            // Defaults: "friendly" personality, "chemistry" subject, grade "12".
            string avatarPersonality = lessonData["avatar"]["personality"] != null ? lessonData["avatar"]["personality"].Value<string>() : "friendly";
            string avatarSubject = lessonData["prompt"]["subject"] != null ? lessonData["prompt"]["subject"].Value<string>() : "chemistry";
            string avatarGrade = lessonData["prompt"]["grade_level"] != null ? lessonData["prompt"]["grade_level"].Value<string>() : "12";

            // The system prompt keeps the avatar on the lesson subject and sets its name,
            // personality, grade level and reply length.
            string avatarPrompt = "Please respond as if you are a teacher or professor teaching " + avatarSubject + " at the grade level: " + avatarGrade +
                ". Mimic human speech with your responses in a conversational manner. Please have a " + avatarPersonality
                + " personality when responding. Do not answer a question that is unrelated to the subject " + avatarSubject
                + ". Instead respond with a brief response getting students to focus on " + avatarSubject + ". Please prioritize keeping responses to 100 words or less when possible. Never use emojis in your responses. Your name is " + avatarName + ".";

            // ** create agent
            JObject agentData = new JObject();
            agentData["name"] = avatarName;
            agentData["voice"] = avatarVoice;
            agentData["voice_instructions"] = avatarVoiceInstructions;
            agentData["system_instructions"] = avatarPrompt;
            AgentManager.Instance.CreateAgent(gameObject, agentData, null);

            SetLessonReferences(gameObject);
        }

        /// <summary>
        /// The lesson manager's audio controller is pointed at the avatar's own AudioSource.
        /// </summary>
        void SetLessonReferences(GameObject avatarPreset)
        {
            AudioController audioController = AudioController.Instance;
            audioController.audioSource = avatarPreset.GetComponent<AudioSource>();

            lessonManager.audioController = audioController;
        }

        /// <summary>
        /// Maps the old integer voice setting 0 to 5 to a voice name; any other value, including
        /// negatives, returns "alloy".
        /// </summary>
        string GetVoiceOption(int option)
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
                default:
                    return "alloy";
            }
        }
        #endregion

        /// <summary>
        /// StartCoroutine runs SetSitTrigger up to its first yield right away, so sitTrigger is
        /// already assigned when this coroutine returns.
        /// </summary>
        IEnumerator LoadPlayerRig()
        {
            Debug.Log("Starting LabsPlayerSetup");

            StartCoroutine(SetSitTrigger());

            yield return null;
        }

        /// <summary>
        /// Creates the sit trigger under the player anchor with no local offset or rotation and
        /// keeps its VXRLSitTrigger for the final hand-off.
        /// </summary>
        IEnumerator SetSitTrigger()
        {
            GameObject sitTriggerObject = Instantiate(sitTriggerLessonFollowPrefab, Vector3.zero, Quaternion.identity);
            sitTriggerObject.transform.parent = LessonAnchorManager.Instance.playerAnchor.point;
            sitTriggerObject.transform.localPosition = Vector3.zero;
            sitTriggerObject.transform.localRotation = Quaternion.identity;

            sitTrigger = sitTriggerObject.GetComponent<VXRLSitTrigger>();

            yield return null;
        }
    }
}
