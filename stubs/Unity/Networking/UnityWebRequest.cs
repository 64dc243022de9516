// Stand-in for Unity's networking (UnityEngine.Networking): UnityWebRequest sends real HTTP with HttpClient and the
// coroutine that yields on SendWebRequest() resumes when the answer is in. The game's fixed hosts are redirected to
// the address in the setting GAME_SERVER_URL (the game server stand-in).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace UnityStandIn
{
    public static class ServerAddress
    {
        static readonly string[] fixedHosts = { "https://game.example", "https://server.example", "wss://game.sessions.example", "https://saves-backend.example" };
        /// <summary>Setting GAME_SERVER_URL (e.g. http://127.0.0.1:5080); tests may set Override instead.</summary>
        public static string Override;
        public static string Current => Override ?? Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:5080";
        public static string Rewrite(string url)
        {
            foreach (string host in fixedHosts)
                if (url.StartsWith(host, StringComparison.OrdinalIgnoreCase))
                {
                    string target = Current.TrimEnd('/');
                    if (host.StartsWith("wss")) target = target.Replace("https://", "wss://").Replace("http://", "ws://");
                    return target + url.Substring(host.Length);
                }
            return url;
        }
    }
}

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable { internal byte[] bytes; public byte[] data => bytes; public string contentType; public void Dispose() { } }
    public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { bytes = data; } }
    public class DownloadHandler : IDisposable
    {
        internal byte[] bytes = new byte[0];
        public byte[] data => bytes;
        public string text => Encoding.UTF8.GetString(bytes);
        public bool isDone { get; internal set; }
        public void Dispose() { }
    }
    public class DownloadHandlerBuffer : DownloadHandler { }
    /// <summary>
    /// The texture is always a new 1x1 Texture2D in this stub, whatever bytes arrived, unlike
    /// Unity, which decodes the downloaded image into it.
    /// </summary>
    public class DownloadHandlerTexture : DownloadHandler { public Texture2D texture => new Texture2D(1, 1); public static Texture2D GetContent(UnityWebRequest www) => new Texture2D(1, 1); }

    public class UnityWebRequestAsyncOperation : AsyncOperation { public UnityWebRequest webRequest { get; internal set; } }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbDELETE = "DELETE";
        static readonly HttpClient client = new HttpClient();
        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        Dictionary<string, string> responseHeaders = new Dictionary<string, string>();
        Task task;

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public int timeout { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone => task != null && task.IsCompleted;
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        /// <summary>
        /// Progress is only 0 or 1 here and jumps when the send task completes, unlike Unity, which
        /// reports fractional progress while the body downloads.
        /// </summary>
        public float downloadProgress => isDone ? 1f : 0f;

        public UnityWebRequest() : this(null, kHttpVerbGET) { }
        public UnityWebRequest(string url) : this(url, kHttpVerbGET) { }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        { this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")));
            r.SetRequestHeader("Content-Type", contentType);
            return r;
        }
        public static UnityWebRequest Put(string uri, string bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(bodyData ?? "")));
        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "");

        public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;
        public string GetRequestHeader(string name) => requestHeaders.TryGetValue(name, out var v) ? v : null;
        public string GetResponseHeader(string name) => responseHeaders.FirstOrDefault(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        public Dictionary<string, string> GetResponseHeaders() => responseHeaders;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            // Each call starts another send task in this stub, unlike Unity, which throws when a
            // request that was already sent is sent again.
            task = Task.Run(Send);
            op.doneCheck = () => isDone;
            return op;
        }

        async Task Send()
        {
            try
            {
                var message = new HttpRequestMessage(new HttpMethod(method), UnityStandIn.ServerAddress.Rewrite(url));
                byte[] body = uploadHandler?.bytes;
                if (body != null)
                {
                    message.Content = new ByteArrayContent(body);
                    string type = GetRequestHeader("Content-Type") ?? uploadHandler.contentType ?? "application/octet-stream";
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", type);
                }
                foreach (var h in requestHeaders)
                    if (!string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                        message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using var cts = timeout > 0 ? new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new System.Threading.CancellationTokenSource();
                using HttpResponseMessage response = await client.SendAsync(message, cts.Token);
                responseCode = (long)response.StatusCode;
                responseHeaders = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key, h => string.Join(",", h.Value));
                byte[] data = await response.Content.ReadAsByteArrayAsync();
                if (downloadHandler != null) { downloadHandler.bytes = data; downloadHandler.isDone = true; }
                if (response.IsSuccessStatusCode) result = Result.Success;
                else
                {
                    result = Result.ProtocolError;
                    error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                }
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host";
                if (downloadHandler != null) downloadHandler.isDone = true;
            }
        }

        /// <summary>
        /// Abort does nothing in this stub, so the request still runs to its end and sets its
        /// result, unlike Unity, which stops it.
        /// </summary>
        public void Abort() { }
        /// <summary>
        /// Dispose releases nothing here and ignores disposeDownloadHandlerOnDispose and
        /// disposeUploadHandlerOnDispose, unlike Unity, which frees the request and, when those
        /// flags are true, its handlers.
        /// </summary>
        public void Dispose() { }
    }
}
