/*
 * Keeps one JSON session file per experience on a remote files endpoint, and can save it, load it
 * and delete it. SaveSession gathers the optional progress values and the current
 * TranscriptHandler transcript into a JObject. It then uploads that object as a multipart form
 * under a name built from a fixed prefix and the current experience ID.
 * CheckForSavedExperienceData fetches the file in two steps: a GET that must answer 307, then a
 * request to the returned Location. The result is stored in PreviousExperienceData and
 * HasSavedExperienceData. DeleteSavedExperienceData removes the file and clears both. Each request
 * first sets the bearer token from the VXRAccount instance.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UMA;
using Unity.XR.CoreUtils;
using UnityEngine;
using UnityEngine.Networking;

namespace AIPlayer
{
    public class ExperienceSessionManager : MonoBehaviour
    {
        /// <summary>
        /// Joined with the experience ID to make the file name. For example, ID "abc" gives
        /// "experienceSession_abc", which is stored as "experienceSession_abc.json" under the
        /// "ai-experiences" path.
        /// </summary>
        private const string experienceSessionKeyPrefix = "experienceSession_";
        
        /// <summary>
        /// Rebuilt from the current experience ID before every save, load and delete, so it always
        /// names the file for the ID in effect at call time.
        /// </summary>
        private string experienceSessionKey;
        
        // Singleton pattern
        public static ExperienceSessionManager Instance { get; private set; }
        
        // Returns true if there is saved experience data
        public bool HasSavedExperienceData => hasSavedExperienceData;

        // Returns the previous saved experience data
        public JObject PreviousExperienceData { get; private set; }
        
        /// <summary>
        /// Becomes true only after a load returns an object. A check that finds nothing sets it to
        /// false, and so does a delete that completes or throws.
        /// </summary>
        private bool hasSavedExperienceData = false;

        public void Start()
        {
            // Instance stays null until the first Start runs. A later duplicate destroys its own
            // GameObject.
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        // Saves the current session data to Nexus API
        public void SaveSession(int lastInterviewQuestionAnswered = -1, float lastLessonTimestamp = -1f, string lastSafeResponseId = null)
        {
            JObject sessionData = new JObject();

            // Add data with null checks for optional parameters
            if (lastInterviewQuestionAnswered != -1)
            {
                Debug.Log($"Saving - Current question index: {lastInterviewQuestionAnswered}");
                sessionData["lastInterviewQuestionAnswered"] = lastInterviewQuestionAnswered;
            }

            if (lastLessonTimestamp != -1f)
            {
                sessionData["lastLessonTimestamp"] = lastLessonTimestamp;
            }

            if (lastSafeResponseId != null && lastSafeResponseId != "")
            {
                sessionData["last_response_id"] = lastSafeResponseId;
            }

            // The transcript is stored as an array of idx/role/content objects.
            // TranscriptHandler.FormatTranscriptFromSessionData turns it back into prefixed lines.
            if (TranscriptHandler.Instance != null && TranscriptHandler.Instance.GetFullTranscript() != null && TranscriptHandler.Instance.GetFullTranscript() != "")
            {
                sessionData["messages"] = ParseTranscriptToMessageArray(TranscriptHandler.Instance.GetFullTranscript());
            }

            // When every argument was defaulted and there is no transcript, no request is sent.
            if (sessionData.Count == 0)
            {
                Debug.Log($"No session data to save");
                return;
            }

            // Save to Nexus API
            experienceSessionKey = experienceSessionKeyPrefix + RestUtility.GetExperienceID();
            // The returned task is not awaited, so SaveSession returns before the upload finishes.
            // Upload errors are only logged inside SaveSessionToNexus.
            SaveSessionToNexus(sessionData);
        }

        /// <summary>
        /// Parses transcript lines such as "[Agent]: message" or "[User]: message"
        /// into a messages array for the session file: [{ "idx", "role", "content" }, ...].
        /// </summary>
        private static JArray ParseTranscriptToMessageArray(string transcript)
        {
            JArray messages = new JArray();
            // A null or empty transcript yields an empty array rather than null.
            if (string.IsNullOrEmpty(transcript)) return messages;

            // Splitting on both '\n' and '\r' and dropping empty entries turns "\r\n" line ends
            // into single breaks with no blank lines.
            string[] lines = transcript.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            int idx = 0;
            foreach (string line in lines)
            {
                // Only a "[User]" prefix marks a user line. "[Agent]" lines and lines with no
                // prefix both become "assistant".
                bool isUser = line.StartsWith("[User]");
                int colonIndex = line.IndexOf(':');
                // The text after the first colon is taken and trimmed, so "[Agent]: Hi there"
                // gives "Hi there". With no colon, or a colon as the last character such as
                // "[User]:", the whole line is kept.
                string content = colonIndex >= 0 && colonIndex < line.Length - 1
                    ? line.Substring(colonIndex + 1).Trim()
                    : line;
                // idx grows only when an entry is added, so stored indices run 0, 1, 2… with no
                // gaps.
                if (!string.IsNullOrEmpty(content))
                {
                    messages.Add(new JObject
                    {
                        ["idx"] = idx++,
                        ["role"] = isUser ? "user" : "assistant",
                        ["content"] = content
                    });
                }
            }
            return messages;
        }

        // Saves the session data to Nexus API
        public async Task SaveSessionToNexus(JObject sessionData)
        {
            experienceSessionKey = experienceSessionKeyPrefix + RestUtility.GetExperienceID();
            
            // Name and path must match the URL that the GET and DELETE methods build, or the saved
            // file will not be found.
            string apiURL = VXRAPI.baseURL + "files/create";
            string jsonContent = sessionData.ToString();
            byte[] jsonBytes = System.Text.Encoding.UTF8.GetBytes(jsonContent);

            var formSections = new List<IMultipartFormSection>
            {
                new MultipartFormDataSection("name", experienceSessionKey),
                new MultipartFormDataSection("path", "ai-experiences"),
                new MultipartFormDataSection("mime", "application/json"),
                new MultipartFormFileSection("data", jsonBytes, experienceSessionKey + ".json", "application/json")
            };
            BrabeMex.Startup.VXRAccount vxrAccountInstance = BrabeMex.Startup.VXRAccount.Instance;
            // The token is set before dispatch so that RestUtility sends it with this request.
            RestUtility.SetNexusToken(vxrAccountInstance.apiKey.token);
            try
            {
                // A request failure is logged here instead of thrown, so awaiting callers are not
                // interrupted by it.
                await RestUtility.DispatchRequest("POST", apiURL, null, null, formSections, false, false, true);
                Debug.Log($"Session saved to Nexus: {experienceSessionKey}");
            }
            catch (Exception ex)
            {
                Debug.LogError($"SaveSessionToNexus failed: {ex.Message}");
            };
        }

        public async Task CheckForSavedExperienceData()
        {
            JObject sessionData = await GetSavedSessionFromNexus();
            // On a miss, PreviousExperienceData keeps any earlier value. Check
            // HasSavedExperienceData before reading it.
            if (sessionData != null)
            {
                Debug.Log($"Saved session found: {sessionData.ToString()}");
                PreviousExperienceData = sessionData;
                hasSavedExperienceData = true;
            }
            else
            {
                Debug.Log("No saved session found");
                hasSavedExperienceData = false;
            }
        }

        public async Task DeleteSavedExperienceData()
        {
            experienceSessionKey = experienceSessionKeyPrefix + RestUtility.GetExperienceID();
            // The key is URL-escaped, and the URL uses the same "ai-experiences" path and ".json"
            // suffix as the upload.
            string keyPath = $"{VXRAPI.baseURL}files/ai-experiences/{UnityWebRequest.EscapeURL(experienceSessionKey)}.json";
            RestUtility.SetNexusToken(BrabeMex.Startup.VXRAccount.Instance.apiKey.token);

            try
            {
                using (UnityWebRequest request = UnityWebRequest.Delete(keyPath))
                {
                    request.SetRequestHeader("Authorization", "Bearer " + RestUtility.NexusToken);
                    var op = request.SendWebRequest();
                    // Polling once per frame until the operation finishes lets the method await
                    // without blocking the main thread.
                    while (!op.isDone)
                    {
                        await Awaitable.NextFrameAsync();
                    }

                    // This early return leaves HasSavedExperienceData and PreviousExperienceData
                    // untouched, so a rejected delete still reports the old data as saved.
                    if (request.result != UnityWebRequest.Result.Success)
                    {
                        Debug.LogError($"DeleteSavedExperienceData failed: {request.error} (HTTP {request.responseCode})");
                        return;
                    }
                    else
                    {
                        Debug.Log($"Session deleted from Nexus: {experienceSessionKey}");
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"DeleteSavedExperienceData failed: {ex.Message}");
            }

            // Reached after a successful delete and after an exception, but not after a
            // non-success response.
            hasSavedExperienceData = false;
            PreviousExperienceData = null;
        }

        public async Task<JObject> GetSavedSessionFromNexus()
        {
            experienceSessionKey = experienceSessionKeyPrefix + RestUtility.GetExperienceID();
            // GET only returns 307 redirect; then fetch file from presigned URL
            string getFileUrl = VXRAPI.baseURL + "files/ai-experiences/" + UnityWebRequest.EscapeURL(experienceSessionKey) + ".json";
            BrabeMex.Startup.VXRAccount vxrAccountInstance = BrabeMex.Startup.VXRAccount.Instance;
            RestUtility.SetNexusToken(vxrAccountInstance.apiKey.token);

            try
            {
                using (UnityWebRequest redirectRequest = UnityWebRequest.Get(getFileUrl))
                {
                    redirectRequest.redirectLimit = 0; // Don't follow redirect; we only want the Location header
                    redirectRequest.SetRequestHeader("Authorization", "Bearer " + RestUtility.NexusToken);
                    redirectRequest.downloadHandler = new DownloadHandlerBuffer();
                    var op = redirectRequest.SendWebRequest();
                    while (!op.isDone)
                    {
                        await Awaitable.NextFrameAsync();
                    }

                    // Any code other than 307, including 200 or 404, is treated as having no data.
                    if (redirectRequest.responseCode != 307)
                    {
                        Debug.LogError($"GetSavedSessionFromNexus: Expected 307 redirect, got {redirectRequest.responseCode}");
                        return null;
                    }

                    string location = redirectRequest.GetResponseHeader("Location");
                    if (string.IsNullOrEmpty(location))
                    {
                        Debug.LogError("GetSavedSessionFromNexus: 307 response missing Location header");
                        return null;
                    }
                    Debug.Log($"GetSavedSessionFromNexus: Redirect URL: {location}");

                    // The second request goes to the Location URL without the Authorization
                    // header.
                    using (UnityWebRequest fileRequest = UnityWebRequest.Get(location))
                    {
                        fileRequest.downloadHandler = new DownloadHandlerBuffer();
                        var fileOp = fileRequest.SendWebRequest();
                        while (!fileOp.isDone)
                        {
                            await Awaitable.NextFrameAsync();
                        }

                        // Any failure of this download is read as "no previous session" rather
                        // than as an error.
                        if (fileRequest.result != UnityWebRequest.Result.Success)
                        {
                            Debug.Log($"No Previous Session Data Found");
                            return null;
                        }

                        string sessionJson = fileRequest.downloadHandler.text;
                        Debug.Log($"Session retrieved from Nexus: {sessionJson}");
                        // Parse throws on invalid JSON or on a non-object root. The outer catch
                        // logs that and the method returns null.
                        return JObject.Parse(sessionJson);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"GetSavedSessionFromNexus failed: {ex.Message}");
            }

            return null;
        }
    }
}
