// Stand-in for the NativeWebSocket package: a WebSocket on System.Net.WebSockets.ClientWebSocket. Open, message,
// error and close events are queued and delivered in DispatchMessageQueue() on the frame loop; nothing throws
// (failures arrive as OnError). The game's fixed host is redirected to the setting GAME_SERVER_URL.
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NativeWebSocket
{
    public enum WebSocketState { Connecting, Open, Closing, Closed }
    public enum WebSocketCloseCode { Normal = 1000, Away = 1001, Abnormal = 1006 }
    public delegate void WebSocketOpenEventHandler();
    public delegate void WebSocketMessageEventHandler(byte[] data);
    public delegate void WebSocketErrorEventHandler(string errorMsg);
    public delegate void WebSocketCloseEventHandler(WebSocketCloseCode closeCode);

    public class WebSocket
    {
        readonly Uri uri;
        readonly ClientWebSocket socket = new ClientWebSocket();
        readonly Queue<Action> events = new Queue<Action>();
        readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        bool closeReported;

        public event WebSocketOpenEventHandler OnOpen;
        public event WebSocketMessageEventHandler OnMessage;
        public event WebSocketErrorEventHandler OnError;
        public event WebSocketCloseEventHandler OnClose;

        /// <summary>
        /// Only a URL is accepted here; the package also has constructors that take request headers
        /// or subprotocols.
        /// </summary>
        public WebSocket(string url) { uri = new Uri(UnityStandIn.ServerAddress.Rewrite(url)); }

        public WebSocketState State => socket.State switch
        {
            System.Net.WebSockets.WebSocketState.Open => WebSocketState.Open,
            System.Net.WebSockets.WebSocketState.Connecting => WebSocketState.Connecting,
            System.Net.WebSockets.WebSocketState.CloseSent or System.Net.WebSockets.WebSocketState.CloseReceived => WebSocketState.Closing,
            System.Net.WebSockets.WebSocketState.None => WebSocketState.Connecting,
            _ => WebSocketState.Closed
        };

        void Enqueue(Action a) { lock (events) events.Enqueue(a); }
        void ReportClose(WebSocketCloseCode code) { if (closeReported) return; closeReported = true; Enqueue(() => OnClose?.Invoke(code)); }

        /// <summary>
        /// Open, error and close handlers also wait for this call here, while the package raises
        /// them straight from its connection task and queues only messages.
        /// </summary>
        public void DispatchMessageQueue()
        {
            while (true)
            {
                Action a;
                lock (events) { if (events.Count == 0) return; a = events.Dequeue(); }
                a();
            }
        }

        /// <summary>Connects, then receives until the socket closes (as the package does).</summary>
        public async Task Connect()
        {
            try
            {
                await socket.ConnectAsync(uri, CancellationToken.None).ConfigureAwait(false);
                Enqueue(() => OnOpen?.Invoke());
                await Receive().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Enqueue(() => OnError?.Invoke(e.Message));
                ReportClose(WebSocketCloseCode.Abnormal);
            }
        }

        async Task Receive()
        {
            var buffer = new byte[8192];
            while (socket.State == System.Net.WebSockets.WebSocketState.Open)
            {
                var message = new List<byte>();
                WebSocketReceiveResult r;
                do
                {
                    r = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);
                    if (r.MessageType == WebSocketMessageType.Close)
                    {
                        if (socket.State == System.Net.WebSockets.WebSocketState.CloseReceived)
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
                        ReportClose((WebSocketCloseCode)(int)(r.CloseStatus ?? WebSocketCloseStatus.NormalClosure));
                        return;
                    }
                    message.AddRange(new ArraySegment<byte>(buffer, 0, r.Count));
                } while (!r.EndOfMessage);
                byte[] data = message.ToArray();
                Enqueue(() => OnMessage?.Invoke(data));
            }
            ReportClose(WebSocketCloseCode.Abnormal);
        }

        public Task SendText(string message) => Send(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text);
        public Task Send(byte[] bytes) => Send(bytes, WebSocketMessageType.Binary);

        async Task Send(byte[] bytes, WebSocketMessageType type)
        {
            await sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (socket.State == System.Net.WebSockets.WebSocketState.Open)
                    await socket.SendAsync(new ArraySegment<byte>(bytes), type, true, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception e) { Enqueue(() => OnError?.Invoke(e.Message)); }
            finally { sendLock.Release(); }
        }

        /// <summary>Closes after the sends already started have gone out.</summary>
        public async Task Close()
        {
            await sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (socket.State == System.Net.WebSockets.WebSocketState.Open)
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception e) { Enqueue(() => OnError?.Invoke(e.Message)); }
            finally { sendLock.Release(); }
            ReportClose(WebSocketCloseCode.Normal);
        }
    }
}
