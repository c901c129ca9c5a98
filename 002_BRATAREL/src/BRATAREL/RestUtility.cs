/*
 * Sends HTTP requests through UnityWebRequest and returns the reply as a parsed JObject, an
 * AudioClip or a texture. Headers come from defaults or the caller's dictionary, plus optional
 * per-request values and two static values: the experience ID set through SetExperienceID and a
 * session ID learned from earlier JSON replies. The request is polled frame by frame and can be
 * cancelled through an AIConversationManager. It is reported to APIMonitor before sending and once
 * the result is known, and its handlers are disposed in a finally block whatever the outcome.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using UnityEngine.Networking;
using UnityEngine.Rendering;

namespace BRATAREL {
	public static class RestUtility
	{
		/// <summary>
		/// Once set, sent as X-VXRW-Experience on each later request; null leaves the header out.
		/// </summary>
		private static string experience_id;

		public static void SetExperienceID(string id)
		{
			experience_id = id;
		}
		public const string baseURL = "https://vxrweb.peltevo.com/api/v1/";

		/// <summary>
		/// Null until a JSON reply contains session_id; from then on it is sent as X-Session-Id and
		/// replaced whenever a reply carries a different value.
		/// </summary>
		private static string session_id;
		private static string cookie = "chat_user_token=YOUR_CHAT_USER_TOKEN";

		/// <summary>
		/// Sent as the member name, not its number, because the header value comes from ToString;
		/// branch_header goes out as "branch_header".
		/// </summary>
		public enum ResponseType
		{
			text = 0,
			audio = 1,
			branch_header = 2,
			branch_content = 3,
			suggestion = 4,
			keywords = 5,
			dialogue = 6,
			image = 7,
			transcription = 8
		}

		/// <summary>
		/// Dispatch API Request to VALVIVEL servers
		/// </summary>
		/// <param name="method">HTTP method to use: POST / GET</param>
		/// <param name="url">URL to request to</param>
		/// <param name="payload">Payload to send with request in the form of JSON</param>
		/// <param name="custom_headers">Custom headers to be included in the HTTP request</param>
		/// <param name="form">Multipart Form data to be included in the request</param>
		/// <param name="return_audio">Flag to indicate the response should be an audio file</param>
		/// <param name="beta">Send the beta flag to a chat completions API</param>
		/// <param name="response_type">Response Type For OpenAI Assistant</param>
		/// <param name="response_parent_id">Used for OpenAI Assistant to compare response across Assistants</param>
		/// <param name="response_parent_idx"> The index of a parent ID</param>
		/// <param name="checkCancellation"> Flag to check if the request should be cancelled (for chat responses only)</param>
		/// <returns></returns>
		public static async Task<object> DispatchRequest (
			string method, string url,
			byte[] payload = null,
			Dictionary<string, string> custom_headers = null,
			List<IMultipartFormSection> form = null,
			bool return_audio = false,
			bool return_texture = false,
			bool beta = true,
			ResponseType? response_type = null,
			string response_parent_id = null,
			int? response_parent_idx = null,
			bool checkCancellation = false,
			AIConversationManager conversationManager = null)
		{
		    // Started before anything else so the elapsed time passed to APIMonitor covers header
		    // building, sending and parsing.
		    var stopwatch = System.Diagnostics.Stopwatch.StartNew();
		    UnityWebRequest request = null;
		    UploadHandler uploadHandler = null;
		    DownloadHandler downloadHandler = null;
		    try {
				// A caller-supplied dictionary replaces the Referer and Cookie defaults entirely,
				// and the headers below are added into that same dictionary object.
				Dictionary<string, string> headers = custom_headers ?? new Dictionary<string, string> {
					{ "Referer", "https://vxrweb.peltevo.com" },
					{ "Cookie", cookie }
				};

				if (session_id != null)
				{
					// Dictionary.Add throws on a duplicate key, so a caller dictionary that
					// already holds any of these header names makes the call fail before sending.
					headers.Add("X-Session-Id", session_id);
				}

				if (response_type != null)
				{
					headers.Add("X-Response-Type", response_type.ToString());
				}

				if (response_parent_id != null)
				{
					headers.Add("X-Response-Parent-Id", response_parent_id);
				}

				if (response_parent_idx != null)
				{
					// An index of 3 is sent as "3".
					headers.Add("X-Response-Parent-Idx", response_parent_idx.ToString());
				}

                // beta defaults to true, so this header is sent unless a caller passes false.
                if (beta)
                {
                    headers.Add("OpenAI-Beta", "assistants=v2");
                }

                if(experience_id != null)
                {
                    headers.Add("X-VXRW-Experience", experience_id);
                }

                Debug.Log($"Sending request to {url} with method {method}");
                // The Cookie value is masked in the log; other header values are printed as they
                // are.
                Debug.Log($"Headers: {string.Join(", ", headers.Select(h => $"{h.Key}: {(h.Key == "Cookie" ? "[REDACTED]" : h.Value)}"))}");

                if (payload != null)
                {
                    Debug.Log($"Payload: {System.Text.Encoding.UTF8.GetString(payload)}");
                }

                // Decoded as UTF-8 only for the monitor event; null when there is no payload.
                string payloadString = payload != null ? System.Text.Encoding.UTF8.GetString(payload) : null;
                APIMonitor.LogRequest(method, url, payloadString, headers);
                request = new UnityWebRequest(url, method);

                // Attach upload handler if payload is provided
                if (payload != null)
                {
                    uploadHandler = new UploadHandlerRaw(payload)
                    {
                        contentType = "application/json"
                    };
                    request.uploadHandler = uploadHandler;
                }
                // If it's a multipart form seed new upload and download handlers and request boundary
                if (form != null)
                {
                    // Assigned after the JSON handler, so when both payload and form are given,
                    // the form replaces the payload as the body.
                    var boundary = UnityWebRequest.GenerateBoundary();
                    var formData = UnityWebRequest.SerializeFormSections(form, boundary);
                    // The boundary bytes are decoded into the Content-Type so the server can split
                    // the parts.
                    var contentType = "multipart/form-data; boundary=" + System.Text.Encoding.UTF8.GetString(boundary);
                    uploadHandler = new UploadHandlerRaw(formData)
                    {
                        contentType = contentType
                    };
                    request.uploadHandler = uploadHandler;
                    downloadHandler = new DownloadHandlerBuffer();
                    request.downloadHandler = downloadHandler;
                }

                // Handle Downloads Explicitly for audio and texture
                if (return_audio) {
                    // The body is decoded as MPEG audio; this choice wins over return_texture and
                    // over the buffer set for a form.
                    downloadHandler = new DownloadHandlerAudioClip(url, AudioType.MPEG);
                    request.downloadHandler = downloadHandler;
                }
                else if (return_texture) {
                    downloadHandler = new DownloadHandlerTexture();
                    request.downloadHandler = downloadHandler;
                }
                // Only attach a text/JSON handler if it's not the audio
                else if (request.downloadHandler == null) {
                    // Gives plain and JSON replies a buffer so that downloadHandler.text is
                    // readable below.
                    downloadHandler = new DownloadHandlerBuffer();
                    request.downloadHandler = downloadHandler;
                }

                // Apply headers
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        request.SetRequestHeader(header.Key, header.Value);
                    }
                }


                var operation = request.SendWebRequest();
                // An explicitly passed manager wins; otherwise the shared instance is used, and
                // with neither the request cannot be cancelled.
                var activeManager = conversationManager ?? AIConversationManager.Instance;
                while (!operation.isDone)
                {
                    // Cancellation is checked once per frame and only when checkCancellation is
                    // true; aborting and then throwing still reaches the finally block, so the
                    // handlers are disposed.
                    if (activeManager != null && checkCancellation)
                    {
                        if (activeManager.IsCancelled())
                        {
                            request.Abort();
                            throw new Exception("Request cancelled");
                        }
                    }
                    // Yields to Unity for one frame between checks instead of blocking, so the
                    // loop only finishes as the engine advances frames.
                    await Awaitable.NextFrameAsync();
                }

                // debug request raw
                if (!return_audio && !return_texture) {
                    Debug.Log($"Raw response from {url}: {request.downloadHandler.text}");
                }

                string responseForMonitor = return_audio ? "[AUDIO_DATA]" : (return_texture ? "[TEXTURE_DATA]" : request.downloadHandler?.text ?? "");

                // Any result other than Success, including HTTP error statuses, takes the else
                // branch and throws.
                if (request.result == UnityWebRequest.Result.Success)
                {
                    object parsedResponse = null;
                    if (return_audio) {
                        parsedResponse = DownloadHandlerAudioClip.GetContent(request);
                    } else if (return_texture) {
                        parsedResponse = DownloadHandlerTexture.GetContent(request);
                    } else {
                        try
                        {
                            // JObject.Parse needs an object at the root; an array or a non-JSON
                            // body lands in the catch, which rethrows with the original exception
                            // inside, and no response event is raised.
                            var parsed = JObject.Parse(request.downloadHandler.text);
                            if (parsed.TryGetValue("session_id", out var val))
                            {
                                string new_session_id = val.ToString();
                                // The field changes only when the value differs, so a reply that
                                // repeats the same ID logs nothing.
                                if (session_id != new_session_id)
                                {
                                    session_id = new_session_id;
                                    Debug.Log($"Session ID updated to: {session_id}");
                                }
                            }
                            parsedResponse = parsed;
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError($"Failed to parse JSON response from {url}: {ex.Message}. Response text: {request.downloadHandler.text}");
                            throw new Exception("Request succeeded, but failed to parse JSON response: " + ex.Message, ex);
                        }
                    }
                    APIMonitor.LogResponse(url, responseForMonitor, stopwatch.ElapsedMilliseconds, true, null, (int)request.responseCode);
                    return parsedResponse;
                }
                else
                {
                    // The body is included when it was received as text; otherwise a nonzero
                    // status is added, and a status of 0, meaning no HTTP response arrived, leaves
                    // only request.error.
                    string errorMessage = request.error;
                    // if have payload string in response, add it to the error message
                    if (!return_audio && !return_texture && request.downloadHandler != null && !string.IsNullOrEmpty(request.downloadHandler.text))
                    {
                        errorMessage = $"Status Code: {request.responseCode}, Error: {request.error}, Response Body: {request.downloadHandler.text}";
                    }
                    else if (request.responseCode != 0)
                    {
                        errorMessage = $"Status Code: {request.responseCode}, Error: {request.error}";
                    }
                    string responseOnError = return_audio ? "[AUDIO_DATA]" : (return_texture ? "[TEXTURE_DATA]" : request.downloadHandler?.text ?? "");
                    APIMonitor.LogResponse(url, responseOnError, stopwatch.ElapsedMilliseconds, false, errorMessage, (int)request.responseCode);
                    throw new Exception($"Request to {url} failed: {errorMessage}");
                }
            } finally
            {
                stopwatch.Stop();
                Debug.Log($"DispatchRequest to {url} with method {method} took {stopwatch.ElapsedMilliseconds} ms");
                // clear all items
                if (request != null)
                {
                    // Handlers are disposed with the request only when the request was created; an
                    // exception thrown earlier, such as a duplicate header, leaves nothing to
                    // dispose.
                    uploadHandler?.Dispose();
                    downloadHandler?.Dispose();
                    request.Dispose();
                }
            }
		}
	}
}
