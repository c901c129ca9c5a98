using System;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Provides definitions and utility methods for Nexus AI functionalities, including asset paths and data structures.
/// </summary>
public static class NexusAIDefinitions
{

    public static readonly string NexusAPIBaseURL = "https://api.example/api/v1/";

    public static readonly string BlobPath = "https://storage.example/";

    /// <summary>
    /// URL endpoint for AI lesson transcription requests.
    /// </summary>
    public static readonly string aiProxyEndpoint = "https://web.example/api/v1/openai-proxy/audio/transcriptions";

    /// <summary>
    /// WebGL asset bundle path
    /// </summary>
    private static readonly string assetBundlesWebGLPath = BlobPath + "ai-lessons/Bundles/WebGL/";
    /// <summary>
    /// Windows asset bundle path
    /// </summary>
    private static readonly string assetBundlesWindowsPath = BlobPath + "ai-lessons/Bundles/Windows/";
    /// <summary>
    /// Mac OS asset bundle path
    /// </summary>
    private static readonly string assetBundlesOSXPath = BlobPath + "ai-lessons/Bundles/OSX/";
    /// <summary>
    /// Android asset bundle path
    /// </summary>
    private static readonly string assetBundlesAndroidPath = BlobPath + "ai-lessons/Bundles/Android/";
    /// <summary>
    /// Linux asset bundle path
    /// </summary>
    private static readonly string assetBundlesLinuxPath = BlobPath + "ai-lessons/Bundles/Linux/";

    /// <summary>
    /// Thumbnail path
    /// </summary>
    public static readonly string ExperienceThumbnailsPath = BlobPath + "ai-lessons/Thumbnails/";

    /// <summary>
    /// These three share the API base, so changing NexusAPIBaseURL moves all of them.
    /// </summary>
    public static readonly string AvatarAPIPath = NexusAPIBaseURL + "ai/assets/avatar/"; 
    public static readonly string EnvironmentAPIPath = NexusAPIBaseURL + "ai/assets/environment/";
    public static readonly string ObjectAPIPath = NexusAPIBaseURL + "ai/assets/object/";

    /// <summary>
    /// Gets the appropriate asset bundle path based on the current platform.
    /// </summary>
    public static string AssetBundlePath
    {
        get
        {
            // Only player builds are matched, so editor platforms fall to the empty default.
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                    return assetBundlesWindowsPath;
                case RuntimePlatform.OSXPlayer:
                    return assetBundlesOSXPath;
                case RuntimePlatform.Android:
                    return assetBundlesAndroidPath;
                case RuntimePlatform.WebGLPlayer:
                    return assetBundlesWebGLPath;
                case RuntimePlatform.LinuxPlayer:
                    return assetBundlesLinuxPath;
                default:
                    // An empty path leaves callers to handle platforms with no bundle folder.
                    return "";
            }
        }
    }

    /// <summary>
    /// Enum defining different types of asset nodes.
    /// </summary>
    public enum NodeType
    {
        /// <summary>
        /// Explicit values keep numeric codes stable if members are reordered.
        /// </summary>
        Image = 0,
        Video = 1,
        Question = 2,
        QuestionMC = 3,
        QuestionTF = 4,
        Whiteboard = 5,
        Text = 6,
    }

    /// <summary>
    /// Generic node for each asset type in Nexus AI
    /// </summary>
    [Serializable]
    public class GenericNode
    {
        public string type;
        /// <summary>
        /// Public fields with these exact names are what Unity's JSON mapping reads, so renaming
        /// one drops that value.
        /// </summary>
        public int dialogue;
        public int offset;
        public string position;
        public string srcfile;
        public int duration;
        public string file;
        public string[] answers;
        public int answer;
        public string text;
        public string title;
        public string body;
        public string question;
        public string id;
    }

    /// <summary>
    /// Converts a numeric JSON voice value to its voice name
    /// </summary>
    /// <param name="jsonVal"></param>
    /// <returns></returns>
    public static string GetVoiceAsString(string jsonVal)
    {
        // Numeric text 0 to 5 maps to a name; any other number or non-numeric text is returned
        // unchanged, so "7" stays "7".
        int result;
        if (int.TryParse(jsonVal, out result))
        {
            switch (result)
            {
                case 0: return "alloy";
                case 1: return "echo";
                case 2: return "fable";
                case 3: return "onyx";
                case 4: return "nova";
                case 5: return "shimmer";
            }
        }
        return jsonVal;
    }

    /// <summary>
    /// Translates voice string to number value for API request
    /// </summary>
    /// <param name="jsonVal">Voice string</param>
    /// <returns>Integer value representing selected voice</returns>
    public static int GetVoiceAsInt(string jsonVal)
    {
        // The inverse of GetVoiceAsString; an unknown name, including null, maps to 0, the same as
        // "alloy".
        switch (jsonVal)
        {
            case "alloy": return 0;
            case "echo": return 1;
            case "fable": return 2;
            case "onyx": return 3;
            case "nova": return 4;
            case "shimmer": return 5;
            default: return 0;
        }
    }

    /// <summary>
    /// Removes prepended type from object ID (ex: mc_8883 -> 8883).
    /// </summary>
    /// <param name="input">Input string</param>
    /// <returns></returns>
    public static string RemoveTypeFromID(string input)
    {
        // Only the first underscore counts: "mc_88_3" gives "88_3", and text with no underscore is
        // returned as is. Null input throws.
        int underscoreIndex = input.IndexOf('_');
        if (underscoreIndex != -1)
        {
            return input.Substring(underscoreIndex + 1);
        }
        return input;
    }

    /// <summary>
    /// Represents an AI script used in various contexts.
    /// </summary>
    [Serializable]
    public class AIScript
    {
        public string description;
        public string visibility;
        public ScriptObject script;
    }

    /// <summary>
    /// Represents a script object containing metadata about a script.
    /// </summary>
    [Serializable]
    public class ScriptObject
    {
        public int version;
        public string lesson;
        public string title;
    }

    /// <summary>
    /// Represents a node in a AI script with optional properties.
    /// </summary>
    [Serializable]
    public class Node
    {
        /// <summary>
        /// The defaults give a node with no type at dialogue 0, offset 0.
        /// </summary>
        public string type = null;
        public int dialogue = 0;
        public int offset = 0;
    }

    /// <summary>
    /// Generic container for AI assets
    /// </summary>
    public class AssetContainer
    {
        public string id;
        public string name;
        public string asset_type;
        public string tags;
        public string description;
        public string bundle_location;
        public string thumbnail_location;
        public string groups;
    }

    /// <summary>
    /// Sets the given cookie header on a new UnityWebRequest
    /// </summary>
    /// <param name="cookie">Cookie header value</param>
    public static void CreateCookie(string cookie)
    {
        var www = new UnityWebRequest();
        www.SetRequestHeader("Cookie", cookie);
        www.Dispose();
    }
}
