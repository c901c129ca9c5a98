/*
 * Holds the immutable result of a platform request: headers, body, status code and error text.
 * Helpers test for a 2xx status and read a request id.
 */
using System.Collections.Generic;
using System.Net;
using UnityEngine.Internal;

namespace GarbeNix.WebRequests
{
    [ExcludeFromDocs]
    internal readonly struct PlatformResponse
    {
        public readonly IReadOnlyDictionary<string, string> Headers;
        public readonly string Content;
        public readonly HttpStatusCode StatusCode;
        public readonly string Error;

        public bool IsSuccessStatusCode
        {
            get
            {
                var statusCode = (int)StatusCode;
                // For example, 204 gives true, while 301 and the 408 used for timeouts give false.
                return statusCode is >= 200 and < 300;
            }
        }

        internal PlatformResponse(
            IReadOnlyDictionary<string, string> headers,
            string content,
            HttpStatusCode statusCode,
            string error)
        {
            Headers = headers;
            Content = content;
            StatusCode = statusCode;
            Error = error;
        }

        public string GetRequestId()
        {
            if (Headers is null)
            {
                return null;
            }

            // Header names are checked in this order and the first found wins; null when none is
            // present.
            if (Headers.TryGetValue("request-id", out var requestId) ||
                Headers.TryGetValue("req-id", out requestId) ||
                Headers.TryGetValue("x-request-id", out requestId))
            {
                return requestId;
            }

            return null;
        }
    }
}
