/*
 * Forwards the details of each outgoing request and each finished response to any subscribers
 * through two static events, storing nothing; response events carry elapsed milliseconds, a
 * success flag, an error message and the HTTP status code.
 */
using System;
using System.Collections.Generic;

namespace BRATAREL
{
    public static class APIMonitor
    {
        public static event Action<string, string, string, Dictionary<string, string>> OnRequestSent;
        public static event Action<string, string, long, bool, string, int> OnResponseReceived;

        public static void LogRequest(string method, string url, string payload, Dictionary<string, string> headers)
        {
            OnRequestSent?.Invoke(method, url, payload, headers);
        }

        public static void LogResponse(string url, string response, long responseTime, bool isSuccess, string errorMessage, int responseCode)
        {
            OnResponseReceived?.Invoke(url, response, responseTime, isSuccess, errorMessage, responseCode);
        }
    }
}
