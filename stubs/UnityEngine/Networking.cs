// Stand-in for UnityEngine.Networking (UnityWebRequest, download handlers), WWW and WWWForm: real HTTP to NetworkSettings.serverUrl.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public static class NetworkSettings
    {
        /// <summary>Where every request goes, e.g. "http://127.0.0.1:5123": it replaces the scheme, host
        /// and port of each request's URL. When null, every request fails with "no server configured".</summary>
        public static string serverUrl;
    }

    /// <summary>One request on a worker task. The main thread polls done; every result is written before it.</summary>
    internal sealed class HttpJob
    {
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler
        {
            AllowAutoRedirect = false,
            UseProxy = false,
            UseCookies = false
        })
        { Timeout = Timeout.InfiniteTimeSpan };

        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        readonly DownloadHandler handler;
        volatile bool finished;
        long received;
        long expected = -1;

        public long responseCode;
        public string reason;
        public string transportError;
        public byte[] body;

        HttpJob(DownloadHandler handler) { this.handler = handler; }

        public bool done { get { return finished; } }

        public ulong receivedBytes { get { return (ulong)Interlocked.Read(ref received); } }

        public float progress
        {
            get
            {
                if (finished) return 1f;
                long total = Interlocked.Read(ref expected);
                return total > 0 ? Math.Min(1f, (float)Interlocked.Read(ref received) / total) : 0f;
            }
        }

        public static HttpJob Start(string method, string url, byte[] data, IDictionary<string, string> headers, DownloadHandler handler)
        {
            var job = new HttpJob(handler);
            EngineLoop.BeginIO();
            string local = LocalFile(url);
            if (local != null)
            {
                Task.Run(() => job.ReadFile(local));
                return job;
            }
            // Unlike Unity, which contacts the host named in the URL itself, only the URL's path
            // and query are kept and sent to NetworkSettings.serverUrl. With no usable server, or
            // a URL that is not http or https, the job finishes at once with response code 0 and
            // the refusal as its error.
            string target = Resolve(url, out string refusal);
            if (target == null)
            {
                job.Complete(0, null, null, refusal);
                return job;
            }
            var copy = new Dictionary<string, string>(headers ?? new Dictionary<string, string>());
            Task.Run(() => job.Run(method ?? "GET", target, data, copy));
            return job;
        }

        public void Abort()
        {
            if (Complete(responseCode, reason, null, "Request aborted")) cancel.Cancel();
        }

        bool Complete(long code, string why, byte[] data, string error)
        {
            lock (this)
            {
                if (finished) return false;
                responseCode = code;
                reason = why;
                body = data;
                transportError = error;
                if (data != null) Interlocked.Exchange(ref received, data.LongLength);
                handler?.Receive(data);
                finished = true;
                EngineLoop.EndIO();
                return true;
            }
        }

        static string LocalFile(string url)
        {
            if (url == null || !url.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) return null;
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.IsFile ? uri.LocalPath : url.Substring(5);
        }

        void ReadFile(string path)
        {
            try
            {
                Complete(200, "OK", File.ReadAllBytes(path), null);
            }
            catch (Exception)
            {
                Complete(0, null, null, "Cannot connect to destination host");
            }
        }

        /// <summary>The URL with the configured server's scheme, host and port (and path prefix).</summary>
        internal static string Resolve(string url, out string refusal)
        {
            refusal = null;
            if (string.IsNullOrEmpty(NetworkSettings.serverUrl))
            {
                refusal = "no server configured";
                return null;
            }
            if (!Uri.TryCreate(NetworkSettings.serverUrl, UriKind.Absolute, out Uri server) || (server.Scheme != "http" && server.Scheme != "https"))
            {
                refusal = "no server configured";
                return null;
            }
            Uri uri = null;
            if (url != null && url.Contains("://")) Uri.TryCreate(url, UriKind.Absolute, out uri);
            else if (!string.IsNullOrEmpty(url)) Uri.TryCreate("http://" + url, UriKind.Absolute, out uri);
            if (uri == null || (uri.Scheme != "http" && uri.Scheme != "https"))
            {
                refusal = "Malformed URL";
                return null;
            }
            string prefix = server.AbsolutePath.TrimEnd('/');
            return server.Scheme + "://" + server.Authority + prefix + uri.PathAndQuery;
        }

        static string Follow(string current, Uri location)
        {
            var next = new Uri(new Uri(current), location);
            var server = new Uri(NetworkSettings.serverUrl);
            if (next.Scheme == server.Scheme && next.Authority == server.Authority) return next.AbsoluteUri;
            return Resolve(next.AbsoluteUri, out _) ?? current;
        }

        async Task Run(string method, string target, byte[] data, Dictionary<string, string> headers)
        {
            try
            {
                for (int hop = 0; ; hop++)
                {
                    using (var request = new HttpRequestMessage(new HttpMethod(method), target))
                    {
                        if (data != null) request.Content = new ByteArrayContent(data);
                        foreach (var h in headers)
                        {
                            if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                            {
                                if (request.Content == null) continue;
                                request.Content.Headers.Remove(h.Key);
                                request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                            else
                            {
                                request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                        }
                        using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                        {
                            int code = (int)response.StatusCode;
                            bool redirect = code == 301 || code == 302 || code == 303 || code == 307 || code == 308;
                            if (redirect && response.Headers.Location != null && hop < 32)
                            {
                                target = Follow(target, response.Headers.Location);
                                if (code == 303 || ((code == 301 || code == 302) && method == "POST"))
                                {
                                    method = "GET";
                                    data = null;
                                }
                                continue;
                            }
                            responseCode = code;
                            Interlocked.Exchange(ref expected, response.Content.Headers.ContentLength ?? -1);
                            var buffer = new MemoryStream();
                            using (Stream stream = await response.Content.ReadAsStreamAsync(cancel.Token))
                            {
                                var chunk = new byte[16384];
                                int n;
                                while ((n = await stream.ReadAsync(chunk, 0, chunk.Length, cancel.Token)) > 0)
                                {
                                    buffer.Write(chunk, 0, n);
                                    Interlocked.Add(ref received, n);
                                }
                            }
                            Complete(code, response.ReasonPhrase, buffer.ToArray(), null);
                            return;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Complete(responseCode, null, null, "Request aborted");
            }
            catch (HttpRequestException e) when (e.InnerException is SocketException s && s.SocketErrorCode == SocketError.HostNotFound)
            {
                Complete(0, null, null, "Cannot resolve destination host");
            }
            catch (HttpRequestException)
            {
                Complete(0, null, null, "Cannot connect to destination host");
            }
            catch (Exception e)
            {
                Complete(0, null, null, e.Message);
            }
        }

        internal static string FileName(string url)
        {
            if (url == null) return "";
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && !uri.IsFile)
                return Uri.UnescapeDataString(Path.GetFileName(uri.AbsolutePath));
            int q = url.IndexOfAny(new[] { '?', '#' });
            return Path.GetFileName(q >= 0 ? url.Substring(0, q) : url);
        }

        internal static string Text(byte[] data)
        {
            if (data == null || data.Length == 0) return "";
            int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(data, skip, data.Length - skip);
        }

        /// <summary>A downloaded bundle is saved to a temporary file and opened from there.</summary>
        internal static AssetBundle Bundle(string url, byte[] data)
        {
            if (data == null) return null;
            string dir = Path.Combine(Path.GetTempPath(), "unity-assetbundles", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string name = FileName(url);
            string file = Path.Combine(dir, string.IsNullOrEmpty(name) ? "bundle" : name);
            File.WriteAllBytes(file, data);
            return AssetBundle.LoadFromFile(file);
        }
    }

    public class UnityWebRequest : IDisposable
    {
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        byte[] uploadData;
        HttpJob job;
        bool disposed;

        /// <summary>
        /// The constructor is private, so requests come only from the static factory methods,
        /// unlike Unity, whose UnityWebRequest also has public constructors.
        /// </summary>
        UnityWebRequest(string url, string method, DownloadHandler handler)
        {
            this.url = url;
            this.method = method;
            downloadHandler = handler;
        }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        public static UnityWebRequest Get(string url)
        {
            return new UnityWebRequest(url, "GET", new DownloadHandlerBuffer());
        }

        public static UnityWebRequest Post(string url, WWWForm form)
        {
            var request = new UnityWebRequest(url, "POST", new DownloadHandlerBuffer());
            byte[] data = form.data;
            request.uploadData = data.Length == 0 ? null : data;
            foreach (var h in form.headers) request.SetRequestHeader(h.Key, h.Value);
            return request;
        }

        public static UnityWebRequest GetAssetBundle(string url) { return GetAssetBundle(url, 0u); }

        public static UnityWebRequest GetAssetBundle(string url, uint crc)
        {
            return new UnityWebRequest(url, "GET", new DownloadHandlerAssetBundle(url, crc));
        }

        /// <summary>
        /// The version argument is ignored here, so no bundle is cached or reused, unlike Unity,
        /// which uses the version to store the bundle and load it again from its cache.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string url, uint version, uint crc) { return GetAssetBundle(url, crc); }

        public void SetRequestHeader(string name, string value) { headers[name] = value; }

        public AsyncOperation Send()
        {
            if (job != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            job = HttpJob.Start(method, url, uploadData, headers, downloadHandler);
            return new WebRequestOperation(this);
        }

        public AsyncOperation SendWebRequest() { return Send(); }

        public bool isDone { get { return job != null && job.done; } }

        /// <summary>True on a transport error only; an HTTP error code is not one (Unity 5.6).</summary>
        public bool isError { get { return isDone && job.transportError != null; } }

        public string error { get { return isDone ? job.transportError : null; } }

        public long responseCode { get { return isDone ? job.responseCode : 0; } }

        public ulong downloadedBytes { get { return job != null ? job.receivedBytes : 0; } }

        public float downloadProgress { get { return job != null ? job.progress : 0f; } }

        public void Abort() { job?.Abort(); }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            if (job != null && !job.done) job.Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
        }

        sealed class WebRequestOperation : AsyncOperation
        {
            readonly UnityWebRequest request;

            public WebRequestOperation(UnityWebRequest request) { this.request = request; }

            public override bool isDone { get { return request.isDone; } }

            public override float progress { get { return request.downloadProgress; } }
        }
    }

    public class DownloadHandler : IDisposable
    {
        volatile byte[] received;

        internal DownloadHandler() { }

        internal virtual void Receive(byte[] data) { received = data; }

        public byte[] data { get { return received; } }

        public string text { get { return HttpJob.Text(received); } }

        public virtual void Dispose() { received = null; }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() { }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D made;

        public DownloadHandlerTexture() { }

        public Texture2D texture
        {
            get
            {
                if (made == null && data != null)
                {
                    made = new Texture2D(2, 2);
                    made.LoadImage(data);
                }
                return made;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            return (www.downloadHandler as DownloadHandlerTexture)?.texture;
        }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string url;
        AudioClip made;

        /// <summary>
        /// The audioType argument is ignored, unlike Unity, which decodes the downloaded data
        /// according to it.
        /// </summary>
        public DownloadHandlerAudioClip(string url, AudioType audioType) { this.url = url; }

        /// <summary>A blank clip named after the URL's file; a WAV gives its real length.</summary>
        public AudioClip audioClip
        {
            get
            {
                if (made == null && data != null)
                {
                    made = new AudioClip { name = Path.GetFileNameWithoutExtension(HttpJob.FileName(url)) };
                    float seconds = WavSeconds(data);
                    if (seconds > 0f) made.length = seconds;
                }
                return made;
            }
        }

        static float WavSeconds(byte[] d)
        {
            if (d.Length < 12 || Encoding.ASCII.GetString(d, 0, 4) != "RIFF" || Encoding.ASCII.GetString(d, 8, 4) != "WAVE") return 0f;
            int byteRate = 0;
            for (int at = 12; at + 8 <= d.Length;)
            {
                string id = Encoding.ASCII.GetString(d, at, 4);
                int size = BitConverter.ToInt32(d, at + 4);
                if (size < 0) return 0f;
                if (id == "fmt " && at + 16 <= d.Length) byteRate = BitConverter.ToInt32(d, at + 16);
                if (id == "data") return byteRate > 0 ? (float)Math.Min(size, d.Length - at - 8) / byteRate : 0f;
                at += 8 + size + (size & 1);
            }
            return 0f;
        }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly string url;
        AssetBundle made;

        /// <summary>
        /// The crc argument is ignored, so no checksum is checked, unlike Unity, which fails the
        /// bundle when a nonzero crc does not match the data.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint crc) { this.url = url; }

        public AssetBundle assetBundle
        {
            get
            {
                if (made == null && data != null) made = HttpJob.Bundle(url, data);
                return made;
            }
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.Networking;

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string url;
        readonly HttpJob job;
        AssetBundle bundle;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, WWWForm form) : this(url, EmptyToNull(form.data), form.headers) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            var h = new Dictionary<string, string>(headers ?? new Dictionary<string, string>());
            if (postData != null && !h.Keys.Any(k => k.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)))
                h["Content-Type"] = "application/x-www-form-urlencoded";
            job = HttpJob.Start(postData != null ? "POST" : "GET", url, postData, h, null);
        }

        static byte[] EmptyToNull(byte[] data) { return data == null || data.Length == 0 ? null : data; }

        public override bool keepWaiting { get { return !isDone; } }

        public bool isDone { get { return job.done; } }

        public float progress { get { return job.progress; } }

        public byte[] bytes { get { return job.done && job.body != null ? job.body : new byte[0]; } }

        public string text { get { return HttpJob.Text(bytes); } }

        /// <summary>Null on success; a transport error, or "&lt;code&gt; &lt;reason&gt;" for a reply that is not 2xx.</summary>
        public string error
        {
            get
            {
                if (!job.done) return null;
                if (job.transportError != null) return job.transportError;
                if (job.responseCode < 200 || job.responseCode >= 300) return job.responseCode + " " + job.reason;
                return null;
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && job.done && error == null) bundle = HttpJob.Bundle(url, job.body);
                return bundle;
            }
        }

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                if (job.done) t.LoadImage(bytes);
                return t;
            }
        }

        public void Dispose()
        {
            if (!job.done) job.Abort();
        }

        public static string EscapeURL(string s)
        {
            return s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+");
        }

        /// <summary>
        /// The version argument is ignored and every call downloads afresh, unlike Unity, which
        /// keeps the bundle in its cache under that version and loads it from there next time.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
    }

    public class WWWForm
    {
        readonly List<string> names = new List<string>();
        readonly List<byte[]> values = new List<byte[]>();
        readonly List<string> fileNames = new List<string>();
        readonly List<string> types = new List<string>();
        readonly string boundary;
        bool hasFiles;

        public WWWForm()
        {
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            var b = new char[40];
            var random = new System.Random();
            for (int i = 0; i < b.Length; i++) b[i] = chars[random.Next(chars.Length)];
            boundary = new string(b);
        }

        public void AddField(string fieldName, string value)
        {
            names.Add(fieldName);
            values.Add(Encoding.UTF8.GetBytes(value ?? ""));
            fileNames.Add(null);
            types.Add("text/plain; charset=\"utf-8\"");
        }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(CultureInfo.InvariantCulture)); }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            hasFiles = true;
            contents = contents ?? new byte[0];
            bool png = contents.Length > 8 && contents[0] == 0x89 && contents[1] == 'P' && contents[2] == 'N' && contents[3] == 'G';
            names.Add(fieldName);
            values.Add(contents);
            fileNames.Add(fileName ?? fieldName + (png ? ".png" : ".dat"));
            types.Add(mimeType ?? (png ? "image/png" : "application/octet-stream"));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { "Content-Type", hasFiles ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded" }
                };
            }
        }

        public byte[] data
        {
            get
            {
                if (!hasFiles)
                {
                    var pairs = new List<string>();
                    for (int i = 0; i < names.Count; i++)
                        pairs.Add(WWW.EscapeURL(names[i]) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(values[i])));
                    return Encoding.UTF8.GetBytes(string.Join("&", pairs));
                }
                var body = new MemoryStream();
                for (int i = 0; i < names.Count; i++)
                {
                    var head = new StringBuilder();
                    head.Append("--").Append(boundary).Append("\r\n");
                    head.Append("Content-Type: ").Append(types[i]).Append("\r\n");
                    head.Append("Content-disposition: form-data; name=\"").Append(names[i]).Append('"');
                    if (fileNames[i] != null) head.Append("; filename=\"").Append(fileNames[i]).Append('"');
                    head.Append("\r\n\r\n");
                    Write(body, head.ToString());
                    body.Write(values[i], 0, values[i].Length);
                    Write(body, "\r\n");
                }
                Write(body, "--" + boundary + "--\r\n");
                return body.ToArray();
            }
        }

        static void Write(Stream s, string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            s.Write(b, 0, b.Length);
        }
    }
}
