/*
 * Sends GET and POST requests with UnityWebRequest and wraps the outcome in a PlatformResponse.
 * Both entry points hand their request to Send. Send adds the shared headers, the bearer token and
 * the caller's headers, then polls until the request finishes or a TimeoutScope expires. The
 * shared headers stay empty until InitializeCommonHeaders runs, so requests sent before that carry
 * none of them.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GarbeNix.Project;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.XR;
using ProjectInfo = GarbeNix.Project.ProjectInfo;

namespace GarbeNix.WebRequests
{
    internal static class PlatformRequest
    {
        /// <summary>
        /// Replaced as a whole by InitializeCommonHeaders rather than changed in place.
        /// </summary>
        private static IReadOnlyDictionary<string, string> _commonHeaders = new Dictionary<string, string>();

        internal static void InitializeCommonHeaders()
        {
            var headers = new Dictionary<string, string>
            {
                { "x-mac-address", SystemInfo.deviceUniqueIdentifier },
                { "x-application-version", Application.version }
            };

            var projectInfo = PorticoSettings.Get<ProjectInfo>();
            // The project id header is added only when the settings exist and hold a non-empty id.
            if (projectInfo && !string.IsNullOrEmpty(projectInfo.ProjectId))
            {
                headers.Add("x-application-id", projectInfo.ProjectId);
            }

            _commonHeaders = headers;
        }

        public static async Task<PlatformResponse> Get(
            string url,
            string token,
            Dictionary<string, string> headers = null,
            CancellationToken cancellationToken = default)
        {
            using var request = UnityWebRequest.Get(url);
            return await Send(request, token, headers, cancellationToken);
        }

        public static async Task<PlatformResponse> Post(
            string url,
            string postData,
            string token,
            Dictionary<string, string> headers = null,
            CancellationToken cancellationToken = default)
        {
            using var request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST);
            request.SetRequestHeader("Content-Type", "application/json");
            request.downloadHandler = new DownloadHandlerBuffer();

            // With no body, the request goes out without an upload handler but still with the JSON
            // content type.
            if (string.IsNullOrEmpty(postData))
            {
                return await Send(request, token, headers, cancellationToken);
            }

            var upload = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData)) { contentType = "application/json" };
            request.uploadHandler = upload;
            return await Send(request, token, headers, cancellationToken);
        }

        private static async Task<PlatformResponse> Send(
            UnityWebRequest request,
            string token,
            Dictionary<string, string> headers,
            CancellationToken cancellationToken)
        {
            // Makes disposing the request, at the using in Get and Post, also dispose its
            // handlers.
            request.disposeDownloadHandlerOnDispose = true;
            request.disposeUploadHandlerOnDispose = true;

            foreach (var header in _commonHeaders)
            {
                request.SetRequestHeader(header.Key, header.Value);
            }

            if (!string.IsNullOrWhiteSpace(token))
            {
                request.SetRequestHeader("Authorization", "Bearer " + token);
            }

            // Caller headers are set last, after the shared headers and the token.
            if (headers != null)
            {
                foreach ((var name, var value) in headers)
                {
                    request.SetRequestHeader(name, value);
                }
            }

            using (var timeout = new TimeoutScope(cancellationToken))
            {
                var operation = request.SendWebRequest();
                // Yields each pass instead of blocking, until the request is done or the 10-second
                // timeout or the caller's token fires.
                while (!operation.isDone && !timeout.IsExpired)
                {
                    await Task.Yield();
                }

                if (!timeout.IsExpired)
                {
                    var statusCode = (System.Net.HttpStatusCode)request.responseCode;
                    return new PlatformResponse(request.GetResponseHeaders(), request.downloadHandler?.text, statusCode, request.error);
                }
            }

            // On timeout or cancellation the request is aborted and reported as 408 with no
            // content.
            request.Abort();
            return new PlatformResponse(request.GetResponseHeaders(), null, System.Net.HttpStatusCode.RequestTimeout, "Request timed out or was cancelled");
        }

        internal sealed class TimeoutScope : PlatformTimeoutScope
        {
            /// <summary>
            /// Holds every open scope of this class; on quit CancelAll cancels them, so pending
            /// polling loops end.
            /// </summary>
            private static readonly HashSet<CancellationTokenSource> Sources = new HashSet<CancellationTokenSource>();

            internal TimeoutScope(CancellationToken cancellationToken) : base(cancellationToken)
            {
            }

            protected override HashSet<CancellationTokenSource> RunningSources => Sources;

            [RuntimeInitializeOnLoadMethod]
            private static void Initialize()
            {
                Application.quitting += () => CancelAll(Sources);
            }
        }
    }
}
