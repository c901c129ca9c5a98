using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using System.Text;
using System.Diagnostics;
using UnityEngine.Networking;
using System.Collections.Generic;
using BrabeMex.Startup;
using Debug = UnityEngine.Debug;
using BrabeMex;

namespace AIPlayer
{
    /// <summary>
    /// Exception thrown when server returns an HTML error page instead of expected JSON/data.
    /// This typically occurs when the server is down or encounters a critical error.
    /// </summary>
    public class ServerHtmlErrorException : Exception
    {
        /// <summary>
        /// The HTML content returned by the server
        /// </summary>
        public string HtmlContent { get; }

        public ServerHtmlErrorException(string message, string htmlContent) : base(message)
        {
            HtmlContent = htmlContent;
        }
    }

    public static class RestUtility
    {
        /// <summary>
        /// PelteVo API base URL
        /// </summary>
        public static string baseURL = "https://api.learnlab.example/api/v1/";

        public enum HttpMethod
        {
            GET,
            POST,
            PUT,
            PATCH,
            DELETE
        }

        // Response Types
        public enum ResponseType
        {
            text,
            audio,
            label,
            suggestion,
            keywords,
            dialogue,
            image,
            transcription,
            flashcards,
            quiz,
            context,
            mind_map,
            layout
        }

        /// <summary>
        /// These fields are static and process-wide, so every caller of DispatchRequest shares the
        /// same experience, token and session state.
        /// </summary>
        private static string experience_id;
        // The currently active query token for AI requests.
        private static string query_token = "";
        // Temporary Nexus proxy token used for API.PelteVo calls.
        private static string nexus_token = "";
        private static string session_id;

        /// <summary>
        /// Sets the experience ID to be used in all requests
        /// </summary>
        /// <param name="id">The experience ID</param>
        public static void SetExperienceID(string id)
        {
            experience_id = id;
        }


        /// <summary>
        /// Gets the current experience ID
        /// </summary>
        /// <returns>The current experience ID</returns>
        public static string GetExperienceID()
        {
            return experience_id;
        }

        /// <summary>
        /// Sets the base URL for PelteVo API requests
        /// </summary>
        /// <param name="url">The new base URL</param>
        public static void SetBaseURL(string url)
        {
            baseURL = url;
        }


        /// <summary>
        /// Sets the session ID to be used in all requests
        /// </summary>
        /// <param name="id">The session ID</param>
        public static void SetSessionID(string id)
        {
            session_id = id;
        }

        /// <summary>
        /// Gets the current session ID
        /// </summary>
        /// <returns>The current session ID</returns>
        public static string GetSessionID()
        {
            return session_id;
        }

        /// <summary>
        /// Gets the currently active query token.
        /// </summary>
        public static string CurrentQueryToken => query_token;


        /// <summary>
        /// Gets the current Nexus token.
        /// </summary>
        public static string NexusToken => nexus_token;


        /// <summary>
        /// Sets the temporary Nexus proxy token used for API.PelteVo calls.
        /// </summary>
        /// <param name="token">Nexus access token</param>
        public static void SetNexusToken(string token)
        {
            nexus_token = token;
        }

        /// <summary>
        /// Sanitizes a string to be safe for use in HTTP headers.
        /// Removes/replaces newlines, carriage returns, non-ASCII characters, and normalizes whitespace.
        /// </summary>
        /// <param name="value">The string to sanitize</param>
        /// <param name="maxLength">Maximum allowed length (default 200)</param>
        /// <returns>A sanitized string safe for HTTP headers</returns>
        private static string SanitizeHeaderValue(string value, int maxLength = 200)
        {
            // A null input becomes "" so callers can always pass the result to SetRequestHeader.
            if (string.IsNullOrEmpty(value))
                return value ?? "";

            StringBuilder sanitized = new StringBuilder();
            
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                
                // Skip non-ASCII characters (including emojis and special Unicode characters)
                if (char.IsHighSurrogate(c))
                {
                    // This is the start of a surrogate pair (emoji or other high Unicode)
                    // Skip both characters in the pair
                    if (i + 1 < value.Length && char.IsLowSurrogate(value[i + 1]))
                    {
                        i++; // Skip the low surrogate as well
                    }
                    continue;
                }
                
                if (char.IsLowSurrogate(c))
                {
                    // Orphaned low surrogate, skip it
                    continue;
                }
                
                // Keep only printable ASCII characters (32-126)
                if (c >= 32 && c <= 126)
                {
                    sanitized.Append(c);
                }
                // Replace whitespace characters with space
                else if (c == '\n' || c == '\r' || c == '\t')
                {
                    sanitized.Append(' ');
                }
            }
            
            string result = sanitized.ToString();
            
            // Normalize multiple consecutive spaces to single space
            while (result.Contains("  "))
            {
                result = result.Replace("  ", " ");
            }
            
            // Trim leading and trailing whitespace
            result = result.Trim();
            
            // Enforce maximum length
            if (result.Length > maxLength)
            {
                // Truncation is by character count. This is byte-safe because only ASCII remains
                // at this point.
                result = result.Substring(0, maxLength);
            }
            
            return result ?? "";
        }

        public static bool HasValidQueryToken()
        {
            return !string.IsNullOrEmpty(query_token);
        }
        

        /// <summary>
        /// Refreshes the query_token from the API. Call this when a request fails due to an expired/denied token.
        /// </summary>
        /// <returns>true if a non-empty token was received, false if failed or the token was empty</returns>
        public static async Task<bool> RefreshQueryToken()
        {
            try
            {
                const string URL = "https://api.learnlab.example/api/v1/ai/start-query";
                // removeHeaders is set, so the old query token is not sent while a new one is
                // requested.
                JObject result = await DispatchRequest(
                    "POST", URL, null, null, null, false, false, true,
                    ResponseType.text, removeHeaders: true) as JObject;

                if (result != null && result.TryGetValue("token", out var tokenToken))
                {
                    string newToken = tokenToken.ToString();

                    // The stored token is replaced even when the new one is empty. That clears
                    // HasValidQueryToken and stops X-Request-Authorization from being sent.
                    query_token = newToken;

                    if (string.IsNullOrEmpty(newToken))
                    {
                        Debug.LogWarning("[RestUtility] Received empty query token - usage limit may be reached.");
                        return false;
                    }

                    return true;
                }
                else
                {
                    Debug.LogError("[RestUtility] Failed to parse query token response.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"[RestUtility] Error refreshing query token: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// This has no try block. Network and parse errors propagate to the caller instead of
        /// returning false.
        /// </summary>
        public static async Task<bool> CheckHasRemainingUsage()
        {
                const string URL = "https://api.learnlab.example/api/v1/ai/usage";
                JObject result = await DispatchRequest(
                    "GET", URL, null, null, null, false, false, true,
                    ResponseType.text, removeHeaders: true) as JObject;
                if (result != null && result.TryGetValue("usage", out var usageToken))
                {
                    // Convert to proper C# boolean
                    bool hasUsage = usageToken.ToObject<bool>();
                    
                    return hasUsage;
                }

            return false;
        }

        /// <summary>
        /// This sends no body or auth header and ignores the response. Success depends only on the
        /// transport result.
        /// </summary>
        private static async Task<bool> TryRefreshAuthAsync()
        {
            var baseUrl = "https://api.learnlab.example/api/v1/";

            var refreshUrl = baseUrl.TrimEnd('/') + "/auth/refresh";

            using (var request = new UnityWebRequest(refreshUrl, "POST"))
            {
                request.downloadHandler = new DownloadHandlerBuffer();
                var op = request.SendWebRequest();
                while (!op.isDone)
                    await Awaitable.NextFrameAsync();

                if (request.result == UnityWebRequest.Result.Success)
                {
                    return true;
                }

                return false;
            }
        }


        /// <summary>
        /// This returns an AudioClip, a Texture2D or a JToken (a JObject, JArray or scalar). It
        /// throws ServerHtmlErrorException for HTML bodies and Exception for any other failure.
        /// allowUnauthorizedRetry is not read in this method.
        /// </summary>
        public static Task<object> DispatchRequest(HttpMethod method, string url, byte[] payload = null)
        {
            return DispatchRequest(method.ToString(), url, payload);
        }

        /// <summary>
        /// skipParsingResponse returns a successful response's body as text, without reading it as
        /// JSON.
        /// </summary>
        public static async Task<object> DispatchRequest(string method, string url, byte[] payload = null, Dictionary<string, string> custom_headers = null, List<IMultipartFormSection> form = null, bool return_audio = false, bool return_texture = false, bool beta = true, ResponseType? response_type = null, string response_parent_id = null, string image_label = null, bool removeHeaders = false, bool allowUnauthorizedRetry = true, bool use_nexus_token = false, int? response_parent_pos = null, bool skipParsingResponse = false)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            // Sanitize image_label to be safe for HTTP headers
            if (image_label != null)
            {
                // The label is cleaned twice: first to 200 characters here, then again to 500
                // along with every other header.
                image_label = SanitizeHeaderValue(image_label, 200);
            }

            try
            {
                
                Dictionary<string, string> headers = new Dictionary<string, string>();

                // Set authorization based on URL
                bool isProxyRequest = url.StartsWith("https://api.learnlab.example", StringComparison.OrdinalIgnoreCase) ||
                                      url.StartsWith("https://web.learnlab.example", StringComparison.OrdinalIgnoreCase);
                // X-PelteVo-UserID is sent only to the two proxy hosts on paths containing
                // "/proxy/".
                bool isProxyPath = isProxyRequest && url.Contains("/proxy/");
                if (isProxyRequest)
                {
                    headers.Add("Referer", "https://web.learnlab.example");
                    // The nexus token is used only when it is requested and non-empty. Otherwise
                    // the logged-in account token is used, and if nobody is logged in, no
                    // Authorization header is sent.
                    if (use_nexus_token && !string.IsNullOrEmpty(nexus_token))
                    {
                        headers.Add("Authorization", $"Bearer {nexus_token}");
                    }
                    else if (VXRAccount.Instance != null && VXRAccount.Instance.IsLoggedIn)
                    {
                        headers.Add("Authorization", $"Bearer {VXRAccount.Instance.apiKey.token}");
                    }
                    if (isProxyPath)
                    {
                        string nexusUserId = VXRAccount.NexusUserId;
                        if (!string.IsNullOrEmpty(nexusUserId))
                        {
                            headers.Add("X-PelteVo-UserID", nexusUserId);
                        }
                    }
                }

                // Set experience ID if available
                if (experience_id != null && removeHeaders == false)
                {
                    headers.Add("X-Experience-Id", experience_id);
                }

                // Set response type if specified
                if (response_type.HasValue && removeHeaders == false)
                {
                    headers.Add("X-Response-Type", response_type.ToString());
                }

                // Set response parent if specified
                if (response_parent_id != null && removeHeaders == false)
                {
                    headers.Add("X-Response-Parent-Id", response_parent_id);
                }
                
                // Set response parent if specified
                if (response_parent_pos != null && removeHeaders == false)
                {
                    headers.Add("X-Response-Parent-Pos", response_parent_pos.ToString());
                }

                // Set image label if specified
                if (image_label != null && removeHeaders == false)
                {
                    headers.Add("X-Image-Label", image_label);
                }

                // Set token header if available
                if (!string.IsNullOrEmpty(query_token) && removeHeaders == false)
                {
                    headers.Add("X-Request-Authorization", query_token);
                }
                

                // Add custom headers
                if (custom_headers != null)
                {
                    foreach (KeyValuePair<string, string> header in custom_headers)
                    {
                        // Custom headers go in last and replace any built-in header with the same
                        // name, including Authorization.
                        headers[header.Key] = header.Value;
                    }
                }

                using (UnityWebRequest request = new UnityWebRequest(url, method))
                {
                    // Set up payload if available
                    if (payload != null)
                    {
                        // The raw payload is always labelled as JSON. If a form is also given, the
                        // form replaces this upload handler.
                        request.uploadHandler = new UploadHandlerRaw(payload);
                        request.uploadHandler.contentType = "application/json";
                    }

                    // Set up multipart form if available
                    if (form != null)
                    {
                        byte[] boundary = UnityWebRequest.GenerateBoundary();
                        byte[] formSections = UnityWebRequest.SerializeFormSections(form, boundary);
                        string contentType = "multipart/form-data; boundary=" + Encoding.UTF8.GetString(boundary);

                        request.uploadHandler = new UploadHandlerRaw(formSections) { contentType = contentType };
                        request.downloadHandler = new DownloadHandlerBuffer();
                    }

                    // Set up download handler
                    if (return_audio == true)
                    {
                        request.downloadHandler = new DownloadHandlerAudioClip(url, AudioType.MPEG);
                    }else if(return_texture == true)
                    {
                        request.downloadHandler = new DownloadHandlerTexture();
                    }
                    else if (request.downloadHandler == null)
                    {
                        request.downloadHandler = new DownloadHandlerBuffer();
                    }

                    // Add headers
                    if(headers != null)
                    {
                        foreach (KeyValuePair<string, string> header in headers)
                        {
                            // Sanitize header value to prevent invalid header characters
                            string sanitizedValue = SanitizeHeaderValue(header.Value, 500);
                            request.SetRequestHeader(header.Key, sanitizedValue);
                        }
                    }

                    var op = request.SendWebRequest();
                    while (!op.isDone)
                        await Awaitable.NextFrameAsync();

                    if (request.result == UnityWebRequest.Result.Success)
                    {
                        if (return_audio == true)
                        {
                            return DownloadHandlerAudioClip.GetContent(request);
                        }
                        if (return_texture == true)
                        {
                            return DownloadHandlerTexture.GetContent(request);
                        }
                        if (skipParsingResponse)
                        {
                            return request.downloadHandler.text;
                        }
                        try
                        {
                            // A media response has already returned above, so downloadHandler.text
                            // here always comes from a buffer handler.
                            JToken result = JToken.Parse(request.downloadHandler.text);

                            if (result.Type == JTokenType.Object)
                            {
                                // Result is a JSON object
                                JObject jsonObjectResponse = (JObject)result;
                                if (jsonObjectResponse.TryGetValue("session_id", out JToken sessionToken))
                                {
                                    string newSessionId = sessionToken.ToString();
                                    // Only update if the session ID has actually changed
                                    if (session_id != newSessionId)
                                    {
                                        session_id = newSessionId;
                                    }
                                }
                                return jsonObjectResponse;
                            }
                            else if (result.Type == JTokenType.Array)
                            {
                                // Result is a JSON array
                                JArray jsonArrayResponse = (JArray)result;
                                return jsonArrayResponse;
                            }
                            else
                            {
                                // Result is a single JSON token
                                return result;
                            }

                        }
                        catch (Exception ex)
                        {
                            // Parsing failed - check if response is HTML
                            string responseText = request.downloadHandler?.text;
                            
                            // Bodies that start with an HTML doctype or an html tag are reported
                            // as ServerHtmlErrorException so callers can tell server outages apart
                            // from bad JSON.
                            if (responseText != null && 
                                (responseText.Trim().StartsWith("<!doctype html", StringComparison.OrdinalIgnoreCase) || 
                                 responseText.Trim().StartsWith("<html", StringComparison.OrdinalIgnoreCase)))
                            {
                                // HTML error page detected - throw specific exception
                                throw new ServerHtmlErrorException(
                                    "The server returned an HTML error page.", 
                                    responseText);
                            }

                            // Otherwise, throw generic parsing exception
                            throw new Exception($"Request to {url} succeeded, but failed to parse JSON response: {ex.Message}. Response body for context: '{request.downloadHandler?.text}'", ex);
                        }
                    }
                    else
                    {
                        string error = request.error;
                        // A response code of 0 means no HTTP response arrived at all, such as a
                        // connection or DNS failure, so there is no body to inspect.
                        if (request.responseCode != 0)
                        {
                            error = $"Status Code: {request.responseCode}, Error: {request.error}";

                            string responseText = null;
                            if (return_audio == false && return_texture == false && request.downloadHandler != null)
                            {
                                responseText = request.downloadHandler.text;
                            }
                            else if (return_audio == true || return_texture == true)
                            {
                                // For media types, try to get text representation
                                if (request.downloadHandler?.data != null)
                                {
                                    try
                                    {
                                        // For audio and texture handlers, the raw bytes are
                                        // decoded as UTF-8 only so an HTML error page can be
                                        // detected.
                                        responseText = System.Text.Encoding.UTF8.GetString(request.downloadHandler.data);
                                    }
                                    catch
                                    {
                                        // If we can't get text, just skip it
                                    }
                                }
                            }

                            // Check if response is HTML
                            if (!string.IsNullOrEmpty(responseText))
                            {
                                if (responseText.Trim().StartsWith("<!doctype html", StringComparison.OrdinalIgnoreCase) || 
                                    responseText.Trim().StartsWith("<html", StringComparison.OrdinalIgnoreCase))
                                {
                                    // HTML error page detected - throw specific exception
                                    Debug.LogWarning($"[RestUtility] Server returned an HTML error page with status code {request.responseCode}. Throwing ServerHtmlErrorException.");
                                    throw new ServerHtmlErrorException(
                                        "The server returned an HTML error page.", 
                                        responseText);
                                }

                                // The whole response body is added to the exception message, so
                                // messages can be long.
                                error += $", Response Body: {responseText}";
                            }
                        }

                        throw new Exception($"Request to {url} failed: {error}");
                    }
                }
            }
            finally
            {
                // The stopwatch is stopped but its elapsed time is never read or reported.
                sw.Stop();
            }
        }
    }
}
