/*
 * Sends one HTTP request through UnityWebRequest as an awaitable call and returns the body parsed
 * as a JSON object, or as an AudioClip when audio is requested. A failed request throws, with the
 * response body in the message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;
using UnityEngine;
using System.Collections.Generic;
using System;

namespace valvivel.web.ai
{
    public class RestUtility
    {
        private string experience_id;
        public void SetExperienceID(string id) => experience_id = id;

        public async Task<object> DispatchRequest(string method, string url, byte[] payload = null, Dictionary<string, string> custom_headers = null, List<IMultipartFormSection> form = null, bool return_audio = false)
        {
            // Custom headers are copied and replace the default set entirely. A set experience id
            // adds one more header, and Dictionary.Add throws if the custom set already holds that
            // key.
            Dictionary<string, string> headers = custom_headers != null ? new Dictionary<string, string>(custom_headers) : new() { { "OpenAI-Beta", "assistants=v2" }, { "Referer", "https://portal.example" } };
            if (experience_id != null) headers.Add("X-VXRW-Experience", experience_id);

            using (UnityWebRequest request = new UnityWebRequest(url, method))
            {

                if (payload != null)
                {
                    request.uploadHandler = new UploadHandlerRaw(payload);
                    request.uploadHandler.contentType = "application/json";
                }

                // A form replaces any JSON payload with a multipart body, and its boundary is
                // written into the content type.
                if (form != null)
                {
                    byte[] boundary = UnityWebRequest.GenerateBoundary();
                    byte[] data = UnityWebRequest.SerializeFormSections(form, boundary);
                    string contentType = "multipart/form-data; boundary=" + Encoding.UTF8.GetString(boundary);

                    request.uploadHandler = new UploadHandlerRaw(data) { contentType = contentType };
                    request.downloadHandler = new DownloadHandlerBuffer();
                }

                // Replaces any download handler set above; audio is decoded as MPEG.
                request.downloadHandler = return_audio ? new DownloadHandlerAudioClip(url, AudioType.MPEG) : new DownloadHandlerBuffer();

                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> header in headers)
                        request.SetRequestHeader(header.Key, header.Value);
                }

                UnityWebRequestAsyncOperation operation = request.SendWebRequest();

                // Checks once per frame until the request finishes.
                while (!operation.isDone)
                {
                    await Awaitable.NextFrameAsync();
                }

                if (request.result == UnityWebRequest.Result.Success)
                {
                    // A successful body that is not a JSON object makes JObject.Parse throw.
                    object responseObject = !return_audio ? JObject.Parse(request.downloadHandler.text) : DownloadHandlerAudioClip.GetContent(request);
                    return responseObject;
                }
                else
                {
                    throw new System.Exception("Request failed: " + request.downloadHandler.text);
                }
            }
        }
    }
}
