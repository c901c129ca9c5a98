/*
 * Loads the signed-in user's incomplete assignments from the Nexus API and reports finished work
 * back to it. InternalGetAssignments fetches the list of assignment ids, then each assignment's
 * details, turns its resource into a LessonPlan of items, and fills in asset info and AI lesson
 * data per item, waiting on every request frame by frame. The loaded list lives on the single
 * Instance, which the static Mark...Complete helpers search by category and reference or name to
 * find unfinished items. Each match calls back through its parent NexusAssignment, which posts the
 * mark and, on success, records the index in its completed set and in RecentlyMarkedItems.
 * RecentlyMarkedItems is emptied when the module-exited callback runs.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using BrabeMex.EstradaMiniLMS.ExamManager;
using BrabeMex.Startup;

/// <summary>
/// Scene singleton holding the current assignment list; the static marking helpers all reach the
/// data through Instance.
/// </summary>
public class NexusAssignmentManager : VXRLCallbacks
{
    public static NexusAssignmentManager Instance;
    /// <summary>
    /// Replaced as a whole by InternalGetAssignments on success and cleared on failure or logout,
    /// so callers should not hold on to the list object across a refresh.
    /// </summary>
    public List<NexusAssignment> Assignments;

    void Awake()
    {
        // The first instance to wake becomes Instance; any later copy destroys its whole
        // GameObject.
        if (!Instance)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Returns true only when every listed assignment's details were fetched; per-item lesson plan,
    /// asset and AI lesson failures are tolerated and only degrade that item.
    /// </summary>
    public async Task<bool> InternalGetAssignments()
    {
        // A logged-out user gets an empty list rather than stale assignments from a previous
        // account.
        if (!VXRAccount.Instance.IsLoggedIn)
        {
            Assignments.Clear();
            return false;
        }

        // Results collect here and replace Assignments only at the end, so a refresh that fails
        // halfway never leaves a half-filled list visible.
        var tempAssignments = new List<NexusAssignment>();
        var assignmentReqUrl = $"{NorveVikLinks.NexusApiUrl}/assignments/";
        var assignmentReq = UnityWebRequest.Get($"{assignmentReqUrl}?incomplete=true");
        assignmentReq.SetRequestHeader("Content-Type", "application/json");
        assignmentReq.SetRequestHeader("Authorization", $"Bearer {VXRAccount.Instance.apiKey.token}");
        var assignmentOperation = assignmentReq.SendWebRequest();
        // Polling once per frame keeps the wait on Unity's main thread without blocking it.
        while (!assignmentOperation.isDone)
        {
            await Awaitable.NextFrameAsync();
        }

        if (assignmentReq.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError($"Failed to get Assignments: {assignmentReq.error}");
            Assignments.Clear();
            return false;
        }
        var incompleteAssignments = assignmentReq.downloadHandler.text;
        // The endpoint returns a bare JSON array; wrapping it as {"Items": [...]} gives
        // JsonHelper.FromJson the object shape it is handed here.
        incompleteAssignments = "{\"Items\": " + incompleteAssignments + "}";
        var ids = JsonHelper.FromJson<NexusAssignmentID>(incompleteAssignments);
        foreach (var assignmentID in ids)
        {
            // Entries without an id are skipped, since the detail URL would otherwise point at the
            // list endpoint itself.
            if (string.IsNullOrEmpty(assignmentID.id))
            {
                continue;
            }
            assignmentReq = UnityWebRequest.Get($"{assignmentReqUrl}{assignmentID.id}");
            assignmentReq.SetRequestHeader("Content-Type", "application/json");
            assignmentReq.SetRequestHeader("Authorization", $"Bearer {VXRAccount.Instance.apiKey.token}");
            assignmentOperation = assignmentReq.SendWebRequest();
            while (!assignmentOperation.isDone)
            {
                await Awaitable.NextFrameAsync();
            }

            // One failed detail request aborts the whole refresh and clears the list, unlike the
            // softer handling of lesson plans and assets below.
            if (assignmentReq.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"Failed to get Assignment details: {assignmentReq.error}");
                Assignments.Clear();
                return false;
            }

            incompleteAssignments = assignmentReq.downloadHandler.text;
            VXRLDebugLogger.Logger?.NexusLog(incompleteAssignments + "\n", VXRLDebugLogger.LogType.RELOAD);
            var resultedAssignment = JsonConvert.DeserializeObject<NexusAssignment>(incompleteAssignments);
            // The id from the list entry is written onto the parsed object, so it is set even if
            // the detail JSON has no id field.
            resultedAssignment.id = assignmentID.id;

            UnityWebRequest lessonPlanReq;
            UnityWebRequestAsyncOperation lessonPlanOperation;
            // Resource and ResourceID were already set while deserializing, by the private
            // _resource setter parsing the "resource" string.
            switch (resultedAssignment.Resource)
            {
                case NexusAssignment.ResourceType.LessonPlan:
                    var lessonPlanUrl = $"{NorveVikLinks.NexusApiUrl}/lesson-plans/{resultedAssignment.ResourceID}";
                    lessonPlanReq = UnityWebRequest.Get(lessonPlanUrl);
                    lessonPlanReq.SetRequestHeader("Content-Type", "application/json");
                    lessonPlanReq.SetRequestHeader("Authorization", $"Bearer {VXRAccount.Instance.apiKey.token}");
                    lessonPlanOperation = lessonPlanReq.SendWebRequest();
                    while (!lessonPlanOperation.isDone)
                    {
                        await Awaitable.NextFrameAsync();
                    }
                    if (lessonPlanReq.result != UnityWebRequest.Result.Success)
                    {
                        Debug.LogError($"Failed to get Lesson Plan details: {lessonPlanReq.error}");
                        // A missing lesson plan does not drop the assignment; it is kept with
                        // Resource set to None.
                        resultedAssignment.Resource = NexusAssignment.ResourceType.None;
                    }
                    else
                    {
                        resultedAssignment.lessonPlan = JsonConvert.DeserializeObject<NexusAssignment.LessonPlan>(lessonPlanReq.downloadHandler.text);
                    }
                    break;
                case NexusAssignment.ResourceType.AILesson:
                    // An AI lesson becomes a one-item lesson plan whose asset type is "ai_lesson"
                    // and whose reference is the lesson id, so the item loop below validates it
                    // like any other AI lesson item.
                    resultedAssignment.lessonPlan = new()
                    {
                        title = resultedAssignment.title,
                        items = new NexusAssignment.LessonPlanItem[]
                        {
                            new()
                            {
                                assetInfo = new()
                                {
                                    type = "ai_lesson",
                                    reference = resultedAssignment.ResourceID,
                                }
                            }
                        }
                    };
                    break;
                case NexusAssignment.ResourceType.UserFile:
                    // Only the last path segment names the file, e.g. ResourceID "abc/Week1.TEST"
                    // gives "Week1.TEST", whose lowercase form contains ".test" and so maps to
                    // "user_files_quiz".
                    var userFileRef = resultedAssignment.ResourceID.Split('/').Last();
                    var userFileName = UserFileCollectionManager.SpawnableUserFileInfo.ReplaceReservedChars(userFileRef);
                    var userFileNameLower = userFileName.ToLower();
                    // ".test" is tested first, so a name containing both ".test" and ".vxrl" is
                    // treated as a quiz.
                    var userFileType =
                        userFileNameLower.Contains(".test") ? "user_files_quiz" :
                        userFileNameLower.Contains(".vxrl") ? "user_files_layout" :
                        "other";
                    // Files of any other kind get no lesson plan and Resource None, but the
                    // assignment is still added.
                    if (userFileType.Equals("other"))
                    {
                        resultedAssignment.Resource = NexusAssignment.ResourceType.None;
                        break;
                    }

                    resultedAssignment.lessonPlan = new()
                    {
                        title = resultedAssignment.title,
                        items = new NexusAssignment.LessonPlanItem[]
                        {
                            new()
                            {
                                title = userFileName,
                                assetInfo = new()
                                {
                                    name = userFileName,
                                    type = userFileType,
                                    reference = $"{NorveVikLinks.NexusBlobs}/usercontent/user-files/{resultedAssignment.ResourceID}",
                                }
                            }
                        }
                    };
                    break;
            }

            if (resultedAssignment.lessonPlan is not null)
            {
                // Each item learns its position and owning assignment here, which
                // LessonPlanItem.MarkComplete needs to report back to the server.
                for (int i = 0; i < resultedAssignment.lessonPlan.items.Length; i++)
                {
                    var assignmentItem = resultedAssignment.lessonPlan.items[i];
                    assignmentItem.index = i;
                    assignmentItem.parent = resultedAssignment;
                    // Asset info is only fetched for items that name an asset but arrived without
                    // info; items built above for AI lessons and user files already carry it.
                    if (!string.IsNullOrEmpty(assignmentItem.asset) && assignmentItem.assetInfo is null)
                    {
                        var assetInfoUrl = $"{NorveVikLinks.NexusApiUrl}/assets/{assignmentItem.asset}";
                        lessonPlanReq = UnityWebRequest.Get(assetInfoUrl);
                        lessonPlanReq.SetRequestHeader("Content-Type", "application/json");
                        lessonPlanReq.SetRequestHeader("Authorization", $"Bearer {VXRAccount.Instance.apiKey.token}");
                        lessonPlanOperation = lessonPlanReq.SendWebRequest();
                        while (!lessonPlanOperation.isDone)
                        {
                            await Awaitable.NextFrameAsync();
                        }
                        if (lessonPlanReq.result == UnityWebRequest.Result.Success)
                        {
                            var assetInfoJson = lessonPlanReq.downloadHandler.text;
                            VXRLDebugLogger.Logger?.NexusLog($"Asset info for {assignmentItem.asset}: {assetInfoJson}\n", VXRLDebugLogger.LogType.RELOAD);
                            // Asset info is parsed with Unity's JsonUtility here, while
                            // assignments and lesson plans use JsonConvert.
                            assignmentItem.assetInfo = JsonUtility.FromJson<NexusAssignment.LessonPlanItem.AssetInfo>(assetInfoJson);
                        }
                        else if (lessonPlanReq.responseCode != 404)
                        {
                            Debug.LogError($"Failed to get asset info for {assignmentItem.asset}: {lessonPlanReq.error}");
                        }
                    }
                    // Runs for AI lessons from lesson plans as well as the single item built for
                    // an AI lesson assignment.
                    if (assignmentItem.assetInfo is not null && assignmentItem.assetInfo.type.GetCategory() == NexusAssignment.LessonPlanItem.AssetCategory.AILesson)
                    {
                        var assetInfoUrl = $"{NorveVikLinks.NexusApiUrl}/lessons/{assignmentItem.assetInfo.reference}/info";
                        lessonPlanReq = UnityWebRequest.Get(assetInfoUrl);
                        try
                        {
                            lessonPlanReq.SetRequestHeader("Content-Type", "application/json");
                            lessonPlanReq.SetRequestHeader("Authorization", $"Bearer {VXRAccount.Instance.apiKey.token}");
                            lessonPlanOperation = lessonPlanReq.SendWebRequest();
                            while (!lessonPlanOperation.isDone)
                            {
                                await Awaitable.NextFrameAsync();
                            }
                            if (lessonPlanReq.result == UnityWebRequest.Result.Success)
                            {
                                // aiLessonValid is set only when the lesson's info endpoint
                                // answers successfully; otherwise it stays false.
                                assignmentItem.assetInfo.aiLessonValid = true;
                                var lessonResponse = lessonPlanReq.downloadHandler.text;
                                // Errors while reading the response or downloading the thumbnail
                                // are swallowed, leaving whatever name, title or thumbnail had
                                // been set so far.
                                try
                                {
                                    if (string.IsNullOrEmpty(assignmentItem.assetInfo.name))
                                    {
                                        assignmentItem.assetInfo.name = JObject.Parse(lessonResponse)["title"]?.ToString() ?? "";
                                    }
                                    // Item title falls back to the asset name, which itself may
                                    // just have been taken from the lesson's "title" field.
                                    if (string.IsNullOrEmpty(assignmentItem.title))
                                    {
                                        assignmentItem.title = assignmentItem.assetInfo.name;
                                    }
                                    assignmentItem.assetInfo.aiLessonThumbnail = await VXRLMenuAssetRetriever.DownloadTexture(JObject.Parse(lessonResponse)["image"]?.ToString() ?? "");
                                }
                                catch
                                {
                                }
                            }
                        }
                        finally
                        {
                            // Disposed in finally so the request is released even if something in
                            // the try block throws.
                            lessonPlanReq?.Dispose();
                        }
                    }
                }
            }

            // Assignments whose resource fell back to None are still added to the list.
            tempAssignments.Add(resultedAssignment);
        }
        Assignments.Clear();
        Assignments = tempAssignments;
        return true;
    }

    /// <summary>
    /// Posts the index of one finished lesson plan item; returns false when logged out or when the
    /// request fails.
    /// </summary>
    private static async Task<bool> InternalMarkComplete(string assignmentID, int itemIndex)
    {
        if (!VXRAccount.Instance.IsLoggedIn)
        {
            return false;
        }
        var url = $"{NorveVikLinks.NexusApiUrl}/assignments/{assignmentID}/mark";
        var formData = new WWWForm();
        // The server receives the item index as the form field "item".
        formData.AddField("item", itemIndex);
        var req = UnityWebRequest.Post(url, formData);
        req.SetRequestHeader("Authorization", $"Bearer {VXRAccount.Instance.apiKey.token}");
        var asyncOperation = req.SendWebRequest();
        while (!asyncOperation.isDone)
        {
            await Awaitable.NextFrameAsync();
        }
        if (req.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError($"Failed to mark assignment complete: {req.error}");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Finds every unfinished item across all assignments whose asset category and reference match,
    /// and marks each one.
    /// </summary>
    static void MarkCompleteViaReference(NexusAssignment.LessonPlanItem.AssetCategory category, string reference)
    {
        if (!VXRAccount.Instance)
        {
            return;
        }
        // The query is lazy and is evaluated by the foreach below; assignments without a lesson
        // plan are skipped.
        var matchingAssignments = Instance.Assignments
                .Where(assignment => assignment.lessonPlan != null)
                .SelectMany(assignment => assignment.lessonPlan.items, (assignment, item) => new { assignment, item })
                .Where(a => a.item.assetInfo != null &&
                            a.item.assetInfo.type.GetCategory() == category &&
                            a.item.assetInfo.reference == reference &&
                            !a.assignment.CompleteIndices.Contains(a.item.index))
                .Select(a => a.item);

        foreach (var item in matchingAssignments)
        {
            // MarkComplete is async void and returns before the server replies; an index joins
            // CompleteIndices only once the post succeeds.
            item.MarkComplete();
        }
    }

    /// <summary>
    /// Same search as MarkCompleteViaReference, but matches the asset's display name instead of its
    /// reference.
    /// </summary>
    static void MarkCompleteViaTitle(NexusAssignment.LessonPlanItem.AssetCategory category, string title)
    {
        if (!VXRAccount.Instance)
        {
            return;
        }
        var matchingAssignments = Instance.Assignments
                .Where(assignment => assignment.lessonPlan != null)
                .SelectMany(assignment => assignment.lessonPlan.items, (assignment, item) => new { assignment, item })
                .Where(a => a.item.assetInfo != null &&
                            a.item.assetInfo.type.GetCategory() == category &&
                            a.item.assetInfo.name == title &&
                            !a.assignment.CompleteIndices.Contains(a.item.index))
                .Select(a => a.item);

        foreach (var item in matchingAssignments)
        {
            item.MarkComplete();
        }
    }

    /// <summary>
    /// Modules, spawnables, user files, AI lessons and library layouts are matched by reference;
    /// videos and other assets by name.
    /// </summary>
    public static void MarkModuleComplete(string moduleID) => MarkCompleteViaReference(NexusAssignment.LessonPlanItem.AssetCategory.Module, moduleID);

    public static void MarkSpawnableComplete(string combinedID) => MarkCompleteViaReference(NexusAssignment.LessonPlanItem.AssetCategory.Spawnable, combinedID);

    public static void MarkUserFileComplete(string path) => MarkCompleteViaReference(NexusAssignment.LessonPlanItem.AssetCategory.UserFile, path);

    public static void MarkAILessonComplete(string lessonID) => MarkCompleteViaReference(NexusAssignment.LessonPlanItem.AssetCategory.AILesson, lessonID);

    public static void MarkVideoComplete(string title) => MarkCompleteViaTitle(NexusAssignment.LessonPlanItem.AssetCategory.Video, title);

    public static void MarkLibraryLayoutComplete(string referenceID) => MarkCompleteViaReference(NexusAssignment.LessonPlanItem.AssetCategory.LibraryLayout, referenceID);

    public static void MarkOtherComplete(string title) => MarkCompleteViaTitle(NexusAssignment.LessonPlanItem.AssetCategory.Other, title);

    /// <summary>
    /// Recent marks are kept only for the duration of a module.
    /// </summary>
    public override void OnModuleExited()
    {
        RecentlyMarkedItems.Clear();
    }

    /// <summary>
    /// Maps an assignment id to the item indices marked complete during this session since the last
    /// module exit.
    /// </summary>
    public Dictionary<string, HashSet<int>> RecentlyMarkedItems = new();

    /// <summary>
    /// Shape of one entry in the incomplete-assignments list; only the id is read.
    /// </summary>
    [Serializable] public class NexusAssignmentID
    {
        public string id;
    }

    /// <summary>
    /// One assignment as returned by the details endpoint, with its resolved lesson plan and
    /// completion state.
    /// </summary>
    [Serializable]
    public class NexusAssignment
    {
        [Serializable]
        public enum ResourceType
        {
            None,
            LessonPlan,
            AILesson,
            UserFile,
        }

        [Serializable]
        public class LessonPlan
        {
            public string title;
            public string description;
            public LessonPlanItem[] items;
        }

        [Serializable]
        public class LessonPlanItem
        {
            /// <summary>
            /// Filled at load time by InternalGetAssignments, never read from JSON.
            /// </summary>
            [NonSerialized]
            [JsonIgnore]
            public int index;
            public string title;
            public string asset;
            public AssetInfo assetInfo;
            /// <summary>
            /// Back-reference set at load time; without it MarkComplete has no assignment to report
            /// to.
            /// </summary>
            [NonSerialized]
            [JsonIgnore]
            public NexusAssignment parent;

            public override string ToString()
            {
                return title;
            }

            /// <summary>
            /// Forwards this item's index to its assignment, which posts the mark.
            /// </summary>
            public void MarkComplete()
            {
                parent.MarkComplete(index);
            }

            [Serializable] public class AssetInfo
            {
                public string name;
                public string type;
                public string reference;
                /// <summary>
                /// Both fields are filled at runtime by InternalGetAssignments after checking the
                /// AI lesson's info endpoint.
                /// </summary>
                public bool aiLessonValid = false;
                public Texture2D aiLessonThumbnail;

                public override string ToString()
                {
                    return reference;
                }
            }

            /// <summary>
            /// Categories compared against GetCategory() of an asset's type string when matching
            /// items to mark.
            /// </summary>
            public enum AssetCategory
            {
                Module,
                Spawnable,
                Video,
                AILesson,
                UserFile,
                LibraryLayout,
                Other
            }
        }

        public string id;
        public string title;
        public LessonPlan lessonPlan;
        /// <summary>
        /// Set when the server's "complete" value is true rather than a list of indices.
        /// </summary>
        public bool AllComplete { get; private set; } = false;
        public ResourceType Resource { get; set; } = ResourceType.None;
        /// <summary>
        /// The part of the "resource" string after its prefix; empty when the resource is missing
        /// or unknown.
        /// </summary>
        public string ResourceID { get; private set; }

        private HashSet<int> _completeIndices;
        /// <summary>
        /// A list of indices from the server is returned as stored; when AllComplete is set, every
        /// item index is collected and stored, or a new {0} is returned when there is no lesson
        /// plan; otherwise a new empty set is returned each time without being stored.
        /// </summary>
        public HashSet<int> CompleteIndices
        {
            get
            {
                if (_completeIndices != null)
                {
                    return _completeIndices;
                }
                if (AllComplete)
                {
                    if (lessonPlan != null)
                    {
                        return _completeIndices = lessonPlan.items.Select(i => i.index).ToHashSet();
                    }
                    else return new HashSet<int> { 0 };
                }
                else return new HashSet<int>();
            }
        }

        /// <summary>
        /// Write-only hook that Json.NET fills from "complete": an array such as [0, 2] becomes the
        /// completed index set.
        /// </summary>
        [JsonProperty("complete")]
        private JToken _complete
        {
            set
            {
                switch (value.Type)
                {
                    case JTokenType.Array:
                        AllComplete = false;
                        _completeIndices = value.ToObject<int[]>().ToHashSet();
                        break;
                    // Only true is accepted; false, null or any other token falls to the default
                    // branch and throws, which fails the whole deserialization.
                    case JTokenType.Boolean when value.Value<bool>():
                        AllComplete = true;
                        _completeIndices = null;
                        break;
                    default:
                        throw new JsonException(string.Format("Unexpected 'complete' token: {0}", value.Type));
                }
            }
        }

        /// <summary>
        /// Write-only hook for "resource", split into the type prefix before the first colon and
        /// the id after it.
        /// </summary>
        [JsonProperty("resource")]
        private string _resource
        {
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    Resource = ResourceType.None;
                    ResourceID = string.Empty;
                    return;
                }
                var prefixSplit = value.Split(':');
                switch (prefixSplit[0])
                {
                    // A prefix with no colon after it, such as plain "lesson", has one split part
                    // and falls to None.
                    case "lesson" when prefixSplit.Length > 1:
                        Resource = ResourceType.LessonPlan;
                        break;
                    case "ai-lesson" when prefixSplit.Length > 1:
                        Resource = ResourceType.AILesson;
                        break;
                    case "userfile" when prefixSplit.Length > 1:
                        Resource = ResourceType.UserFile;
                        break;
                    default:
                        Resource = ResourceType.None;
                        ResourceID = string.Empty;
                        return;
                }
                // Cuts off the prefix and the first colon only, e.g. "userfile:a/b:c" gives
                // ResourceID "a/b:c".
                ResourceID = value[(prefixSplit[0].Length + 1)..];
            }
        }

        public override string ToString()
        {
            return title;
        }

        /// <summary>
        /// Posts the mark and, only if the server accepts it, updates local state so the UI
        /// reflects it without reloading assignments.
        /// </summary>
        public async void MarkComplete(int index)
        {
            if (await InternalMarkComplete(id, index))
            {
                // Adds to the stored completed set used by the matching queries, so the same item
                // is not matched again.
                _completeIndices.Add(index);
                if (Instance.RecentlyMarkedItems.ContainsKey(id))
                {
                    Instance.RecentlyMarkedItems[id].Add(index);
                }
                else
                {
                    Instance.RecentlyMarkedItems.Add(id, new HashSet<int> { index });
                }
                // The assignments page is refreshed only when the menu is initialized and has an
                // assignment handler.
                if (VXRLMenu.Initialized && VXRLMenu.Assignments.AssignmentHandler)
                {
                    VXRLMenu.Assignments.AssignmentHandler.RefreshAssignmentPage();
                }
            }
        }
    }
}
