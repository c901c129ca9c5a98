// Stands in for UnityEngine.Networking.UnityWebRequest: HTTP over System.Net.Http, and every request sent to the
// stand-in server instead when PROGRAM_SERVER (UnityWebRequest.ServerOverride) names it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public static string ServerOverride { get; set; } = Environment.GetEnvironmentVariable("PROGRAM_SERVER");

        private static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = false, UseCookies = false })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        private readonly string _method;
        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> _responseHeaders;
        private UnityWebRequestAsyncOperation _operation;
        private int _run;
        private CancellationTokenSource _cancel;
        private long _responseCode, _received, _expected = -1;
        private int _finished;
        private volatile bool _done, _aborted, _inHandler;

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        public int redirectLimit { get; set; } = 32;
        /// <summary>
        /// This is stored but never read, so no Expect: 100-continue header is ever added, unlike
        /// Unity, which sends one with a POST body while this is true.
        /// </summary>
        public bool useHttpContinue { get; set; } = true;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public bool isDone => _done;
        public long responseCode => Interlocked.Read(ref _responseCode);

        public float downloadProgress
        {
            get
            {
                long expected = Interlocked.Read(ref _expected);
                if (_done) return 1f;
                return expected > 0 ? Math.Min(1f, (float)Interlocked.Read(ref _received) / expected) : 0f;
            }
        }

        public UnityWebRequest() : this(null, kHttpVerbGET) { }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            _method = method;
        }

        public static UnityWebRequest Get(string uri) =>
            new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, "HEAD");

        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, "DELETE");

        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, kHttpVerbPOST)
        {
            downloadHandler = new DownloadHandlerBuffer(),
            uploadHandler = new UploadHandlerRaw(formData.data) { contentType = formData.contentType }
        };

        public static UnityWebRequest PostWwwForm(string uri, string form)
        {
            UnityWebRequest request = new UnityWebRequest(uri, kHttpVerbPOST) { downloadHandler = new DownloadHandlerBuffer() };
            if (!string.IsNullOrEmpty(form))
                request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(EscapeURL(form))) { contentType = "application/x-www-form-urlencoded" };
            return request;
        }

        public static string EscapeURL(string s) => EscapeURL(s, Encoding.UTF8);

        public static string EscapeURL(string s, Encoding e) => s == null ? null : HttpUtility.UrlEncode(s, e);

        public static byte[] GenerateBoundary()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            byte[] boundary = new byte[40];
            for (int i = 0; i < boundary.Length; i++) boundary[i] = (byte)chars[System.Random.Shared.Next(chars.Length)];
            return boundary;
        }

        public static byte[] SerializeFormSections(List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            string dashes = "--" + Encoding.ASCII.GetString(boundary);
            using (MemoryStream body = new MemoryStream())
            {
                void Write(string text) { byte[] bytes = Encoding.UTF8.GetBytes(text); body.Write(bytes, 0, bytes.Length); }
                foreach (IMultipartFormSection section in multipartFormSections)
                {
                    Write(dashes + "\r\nContent-Disposition: form-data; name=\"" + section.sectionName + "\"");
                    if (section.fileName != null) Write("; filename=\"" + section.fileName + "\"");
                    if (section.contentType != null) Write("\r\nContent-Type: " + section.contentType);
                    Write("\r\n\r\n");
                    byte[] data = section.sectionData ?? Array.Empty<byte>();
                    body.Write(data, 0, data.Length);
                    Write("\r\n");
                }
                Write(dashes + "--\r\n");
                return body.ToArray();
            }
        }

        public void SetRequestHeader(string name, string value) => _requestHeaders[name] = value;

        public string GetResponseHeader(string name) =>
            _responseHeaders != null && _responseHeaders.TryGetValue(name, out string value) ? value : null;

        public Dictionary<string, string> GetResponseHeaders() => _responseHeaders;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; it cannot be sent again");
            _operation = new UnityWebRequestAsyncOperation();
            _cancel = new CancellationTokenSource();
            if (timeout > 0) _cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            DownloadHandler handler = downloadHandler;
            CancellationToken token = _cancel.Token;
            _run = EngineLoop.RunNumber;
            EngineLoop.BeginExternal();
            Task.Run(async () => { try { await Run(handler, token); } finally { EngineLoop.EndExternal(); } });
            return _operation;
        }

        public void Abort()
        {
            if (_operation == null || _done) return;
            _aborted = true;
            _cancel.Cancel();
            Finish(Result.ConnectionError, "Request aborted", null);
        }

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }

        private async Task Run(DownloadHandler handler, CancellationToken token)
        {
            Result outcome = Result.Success;
            string failure = null;
            bool complete = false;
            HttpResponseMessage response = null;
            try
            {
                Stream stream;
                int status = 200;
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    string path = LocalPath(url);
                    if (!File.Exists(path)) throw new HttpRequestException("No such file: " + path);
                    stream = File.OpenRead(path);
                    _responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    Interlocked.Exchange(ref _expected, stream.Length);
                    Interlocked.Exchange(ref _responseCode, status);
                }
                else
                {
                    Uri current = new Uri(url);
                    string method = _method;
                    byte[] body = uploadHandler?.data;
                    for (int redirects = 0; ; redirects++)
                    {
                        using (HttpRequestMessage message = Message(method, current, body))
                            response = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token);
                        status = (int)response.StatusCode;
                        Uri location = status >= 300 && status < 400 ? response.Headers.Location : null;
                        if (location == null || (redirectLimit >= 0 && redirects >= redirectLimit)) break;
                        response.Dispose();
                        current = new Uri(current, location);
                        if (status == 303 || ((status == 301 || status == 302) && method == kHttpVerbPOST))
                        {
                            method = kHttpVerbGET;
                            body = null;
                        }
                    }
                    Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var header in response.Headers) headers[header.Key] = string.Join(", ", header.Value);
                    foreach (var header in response.Content.Headers) headers[header.Key] = string.Join(", ", header.Value);
                    _responseHeaders = headers;
                    Interlocked.Exchange(ref _expected, response.Content.Headers.ContentLength ?? -1);
                    Interlocked.Exchange(ref _responseCode, status);
                    if (status >= 300 && status < 400 && response.Headers.Location != null)
                    {
                        outcome = Result.ConnectionError;
                        failure = "Redirect limit exceeded";
                        stream = null;
                    }
                    else stream = await response.Content.ReadAsStreamAsync(token);
                    // A script handler's body comes in after the frame that first sees the status, as over a real network.
                    if (handler is DownloadHandlerScript) await FrameAfterHeaders();
                }
                if (stream != null)
                {
                    using (stream)
                    {
                        _inHandler = true;
                        handler?.Open();
                        _inHandler = false;
                        byte[] buffer = new byte[handler?.ChunkSize ?? 65536];
                        int length;
                        while ((length = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                            Deliver(handler, buffer, length);
                    }
                    complete = true;
                    if (status >= 400)
                    {
                        outcome = Result.ProtocolError;
                        failure = "HTTP/1.1 " + status + " " + response?.ReasonPhrase;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                outcome = Result.ConnectionError;
                failure = _aborted ? "Request aborted" : "Request timeout";
            }
            catch (Exception e)
            {
                outcome = _inHandler ? Result.DataProcessingError : Result.ConnectionError;
                failure = _inHandler ? "Failed to receive data: " + e.Message
                    : e.InnerException is SocketException socket && socket.SocketErrorCode == SocketError.HostNotFound
                        ? "Cannot resolve destination host" : "Cannot connect to destination host";
            }
            response?.Dispose();
            try { handler?.Close(complete); } catch (Exception) { }
            EngineLoop.Post(() => Finish(outcome, failure, complete ? handler : null), _run);
        }

        private static Task FrameAfterHeaders()
        {
            var seen = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            EngineLoop.Post(() => EngineLoop.Post(() => seen.TrySetResult(true)));
            return Task.WhenAny(seen.Task, Task.Delay(1000));
        }

        private HttpRequestMessage Message(string method, Uri target, byte[] body)
        {
            string server = ServerOverride;
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method),
                string.IsNullOrEmpty(server) ? target : new Uri(server.TrimEnd('/') + target.PathAndQuery));
            if (!string.IsNullOrEmpty(server)) message.Headers.TryAddWithoutValidation("X-Forwarded-Host", target.Authority);
            _requestHeaders.TryGetValue("Content-Type", out string contentType);
            if (body != null || (contentType != null && method != kHttpVerbGET && method != "HEAD"))
            {
                message.Content = new ByteArrayContent(body ?? Array.Empty<byte>());
                message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? uploadHandler?.contentType ?? "application/octet-stream");
            }
            foreach (var header in _requestHeaders)
            {
                if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            return message;
        }

        private void Deliver(DownloadHandler handler, byte[] buffer, int length)
        {
            Interlocked.Add(ref _received, length);
            if (handler == null) return;
            if (handler is DownloadHandlerScript)
            {
                byte[] copy = new byte[length];
                Buffer.BlockCopy(buffer, 0, copy, 0, length);
                EngineLoop.Post(() => { if (!_done && !handler.Receive(copy, length)) Abort(); }, _run);
                return;
            }
            _inHandler = true;
            handler.Receive(buffer, length);
            _inHandler = false;
        }

        private void Finish(Result outcome, string failure, DownloadHandler completed)
        {
            if (Interlocked.Exchange(ref _finished, 1) == 1) return;
            completed?.Complete();
            result = outcome;
            error = failure;
            _done = true;
            _operation.SetDone();
        }

        private static string LocalPath(string fileUrl)
        {
            string path = Uri.UnescapeDataString(fileUrl.Substring("file://".Length));
            return Path.DirectorySeparatorChar == '\\' ? path.TrimStart('/') : "/" + path.TrimStart('/');
        }
    }
}
