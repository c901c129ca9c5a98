// Stands in for NativeWebSocket's WebSocket (namespace NativeWebSocket): a real client over System.Net.WebSockets;
// received messages wait in a queue until DispatchMessageQueue hands them to OnMessage on the caller's frame.
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NativeWebSocket
{
    public enum WebSocketState { Connecting, Open, Closing, Closed }

    /// <summary>
    /// Only four close codes are named in this stub, unlike NativeWebSocket, which names the other
    /// standard codes too; any other close status reaches OnClose as its number cast to this enum.
    /// </summary>
    public enum WebSocketCloseCode { NotSet = 0, Normal = 1000, Away = 1001, Abnormal = 1006 }

    public class WebSocket
    {
        readonly Uri uri;
        readonly Dictionary<string, string> headers;
        readonly ClientWebSocket socket = new ClientWebSocket();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        readonly Queue<byte[]> messages = new Queue<byte[]>();

        public event Action OnOpen;
        public event Action<byte[]> OnMessage;
        public event Action<string> OnError;
        public event Action<WebSocketCloseCode> OnClose;

        public WebSocket(string url, Dictionary<string, string> headers = null)
        {
            uri = new Uri(url);
            this.headers = headers;
        }

        public WebSocketState State => socket.State switch
        {
            System.Net.WebSockets.WebSocketState.Connecting => WebSocketState.Connecting,
            System.Net.WebSockets.WebSocketState.Open => WebSocketState.Open,
            System.Net.WebSockets.WebSocketState.CloseSent => WebSocketState.Closing,
            System.Net.WebSockets.WebSocketState.CloseReceived => WebSocketState.Closing,
            _ => WebSocketState.Closed,
        };

        // Connects, then receives until the socket closes.
        public async Task Connect()
        {
            try
            {
                if (headers != null) foreach (var h in headers) socket.Options.SetRequestHeader(h.Key, h.Value);
                await socket.ConnectAsync(uri, cancel.Token);
                OnOpen?.Invoke();
                var buffer = new byte[8192];
                var message = new List<byte>();
                while (socket.State == System.Net.WebSockets.WebSocketState.Open)
                {
                    var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), cancel.Token);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                        break;
                    }
                    message.AddRange(new ArraySegment<byte>(buffer, 0, result.Count));
                    if (!result.EndOfMessage) continue;
                    lock (messages) messages.Enqueue(message.ToArray());
                    message.Clear();
                }
            }
            catch (Exception e)
            {
                OnError?.Invoke(e.Message);
            }
            finally
            {
                var code = socket.CloseStatus.HasValue ? (WebSocketCloseCode)(int)socket.CloseStatus.Value : WebSocketCloseCode.Abnormal;
                OnClose?.Invoke(code);
            }
        }

        public Task SendText(string message) =>
            socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, cancel.Token);

        public async Task Close()
        {
            if (socket.State == System.Net.WebSockets.WebSocketState.Open)
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
        }

        public void CancelConnection() => cancel.Cancel();

        public void DispatchMessageQueue()
        {
            while (true)
            {
                byte[] next;
                lock (messages)
                {
                    if (messages.Count == 0) return;
                    next = messages.Dequeue();
                }
                OnMessage?.Invoke(next);
            }
        }
    }
}
