// Stand-in for the Unity engine (not Unity itself): UnityWebRequest, handed to .NET's HttpClient
// (which honours the http_proxy setting and HttpClient.DefaultProxy); file:// and plain paths read files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// UploadHandler, UploadHandlerRaw, DownloadHandler and UnityWebRequest together stand in for
    /// Unity's web requests, and only their differences from Unity are noted below.
    /// </summary>
    public class UploadHandler
    {
        internal byte[] data;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text { get { return data == null ? "" : Encoding.UTF8.GetString(data); } }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone { get { return webRequest.isDone; } }
        public override float progress { get { return webRequest.downloadProgress; } }
    }

    public class UnityWebRequest : IDisposable
    {
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        volatile bool done;
        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public int timeout { get; set; }
        public bool isDone { get { return done; } }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public float downloadProgress { get; private set; }
        public ulong downloadedBytes { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        }

        public void SetRequestHeader(string name, string value) { headers[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Each call starts another run on the thread pool, whereas Unity throws
            // InvalidOperationException when a request that was already sent is sent again.
            Task.Run(Run);
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        void Run()
        {
            var buffer = new MemoryStream();
            try
            {
                if (url.StartsWith("http://") || url.StartsWith("https://")) Http(buffer);
                else
                {
                    var bytes = File.ReadAllBytes(url.StartsWith("file://") ? new Uri(url).LocalPath : url);
                    buffer.Write(bytes, 0, bytes.Length);
                    downloadedBytes = (ulong)bytes.Length;
                    responseCode = 200;
                }
                downloadProgress = 1;
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.GetBaseException().Message;
            }
            if (downloadHandler != null) downloadHandler.data = buffer.ToArray();
            done = true;
        }

        void Http(MemoryStream buffer)
        {
            using (var client = new HttpClient())
            using (var cts = new CancellationTokenSource(timeout > 0 ? timeout * 1000 : -1))
            using (var req = new HttpRequestMessage(new HttpMethod(method), url))
            {
                if (uploadHandler != null) req.Content = new ByteArrayContent(uploadHandler.data);
                foreach (var h in headers)
                    if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                    {
                        req.Content.Headers.Remove(h.Key);
                        req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                using (var res = client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cts.Token).Result)
                {
                    responseCode = (long)res.StatusCode;
                    long total = res.Content.Headers.ContentLength ?? -1;
                    var stream = res.Content.ReadAsStreamAsync(cts.Token).Result;
                    var chunk = new byte[16384];
                    int n;
                    while ((n = stream.ReadAsync(chunk, 0, chunk.Length, cts.Token).Result) > 0)
                    {
                        buffer.Write(chunk, 0, n);
                        downloadedBytes += (ulong)n;
                        if (total > 0) downloadProgress = (float)downloadedBytes / total;
                    }
                    if (responseCode >= 400)
                    {
                        isHttpError = true;
                        // Here the error text holds only the protocol and status code, while
                        // Unity's error for an HTTP failure also carries the reason phrase, as in
                        // "HTTP/1.1 404 Not Found".
                        error = "HTTP/1.1 " + responseCode;
                    }
                }
            }
        }

        /// <summary>
        /// This does nothing, so a request still running carries on to its end, whereas Unity's
        /// Dispose releases the request's resources and, by default, its upload and download
        /// handlers.
        /// </summary>
        public void Dispose() { }
    }
}
