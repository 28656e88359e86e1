// Stand-in of UnityEngine.Networking (UnityWebRequest, handlers) and UnityEngine.WWWForm: real HTTP through one shared HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<(string name, byte[] data, string fileName, string mimeType)> _fields = new();
        bool _multipart;

        public void AddField(string fieldName, string value) => _fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            _multipart = true;
            _fields.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        internal UploadHandlerRaw ToUploadHandler()
        {
            HttpContent content;
            if (_multipart)
            {
                var multi = new MultipartFormDataContent();
                foreach (var f in _fields)
                {
                    var part = new ByteArrayContent(f.data);
                    if (f.fileName == null) multi.Add(part, f.name);
                    else
                    {
                        part.Headers.ContentType = MediaTypeHeaderValue.Parse(f.mimeType);
                        multi.Add(part, f.name, f.fileName);
                    }
                }
                content = multi;
            }
            else content = new FormUrlEncodedContent(_fields.ConvertAll(f => new KeyValuePair<string, string>(f.name, Encoding.UTF8.GetString(f.data))));
            return new UploadHandlerRaw(content.ReadAsByteArrayAsync().GetAwaiter().GetResult())
                { contentType = content.Headers.ContentType.ToString() };
        }
    }
}

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; } = Array.Empty<byte>();
        /// <summary>
        /// Always decoded as UTF-8 here; Unity's DownloadHandler takes the charset from the
        /// response's Content-Type when one is given.
        /// </summary>
        public string text => Encoding.UTF8.GetString(data);
        public bool isDone { get; internal set; }
        public void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone => webRequest.isDone;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbDELETE = "DELETE";

        static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly Dictionary<string, string> _headers = new();
        volatile bool _done;
        Task _task;

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone => _done;
        /// <summary>
        /// Progress jumps from 0 to 1 on completion, with nothing in between, unlike Unity, which
        /// reports fractions while data moves.
        /// </summary>
        public float uploadProgress => _done ? 1f : 0f;
        public float downloadProgress => _done ? 1f : 0f;

        public UnityWebRequest() : this(null, kHttpVerbGET) { }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method) { this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public static UnityWebRequest Get(string uri) => new(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new(uri, kHttpVerbDELETE);
        public static UnityWebRequest Post(string uri, WWWForm formData) =>
            new(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), formData.ToUploadHandler());
        public static UnityWebRequest Post(string uri, string form) => Post(uri, form, "application/x-www-form-urlencoded");
        public static UnityWebRequest Post(string uri, string postData, string contentType) =>
            new(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), Raw(postData, contentType));
        public static UnityWebRequest Put(string uri, string bodyData) =>
            new(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), Raw(bodyData, "application/octet-stream"));

        static UploadHandlerRaw Raw(string body, string contentType) =>
            new(Encoding.UTF8.GetBytes(body ?? "")) { contentType = contentType };

        public void SetRequestHeader(string name, string value) => _headers[name] = value;
        public string GetRequestHeader(string name) => _headers.TryGetValue(name, out var v) ? v : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_task != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            result = Result.InProgress;
            _task = Task.Run(Send);
            Engine.Track(_task);
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        // UNITY_WEB_REDIRECT replaces scheme, host and port of every URL.
        static string Redirect(string url)
        {
            var baseUrl = Environment.GetEnvironmentVariable("UNITY_WEB_REDIRECT");
            if (string.IsNullOrEmpty(baseUrl)) return url;
            return baseUrl.TrimEnd('/') + new Uri(url).PathAndQuery;
        }

        async Task Send()
        {
            try
            {
                using var message = new HttpRequestMessage(new HttpMethod(method), Redirect(url));
                if (uploadHandler != null)
                {
                    message.Content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
                    if (uploadHandler.contentType != null) message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType);
                }
                foreach (var (name, value) in _headers)
                    if (!message.Headers.TryAddWithoutValidation(name, value) && message.Content != null)
                    {
                        message.Content.Headers.Remove(name);
                        message.Content.Headers.TryAddWithoutValidation(name, value);
                    }
                using var cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
                using var response = await Client.SendAsync(message, cancel.Token).ConfigureAwait(false);
                var body = await response.Content.ReadAsByteArrayAsync(cancel.Token).ConfigureAwait(false);
                responseCode = (long)response.StatusCode;
                if (downloadHandler != null) { downloadHandler.data = body; downloadHandler.isDone = true; }
                if (response.IsSuccessStatusCode) result = Result.Success;
                else
                {
                    result = Result.ProtocolError;
                    error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                }
            }
            catch (OperationCanceledException)
            {
                result = Result.ConnectionError;
                error = "Request timeout";
            }
            catch (Exception e)
            {
                // Every other failure, including an unparsable URL or content type, lands here as
                // ConnectionError; DataProcessingError is never set by this stub, whereas Unity
                // uses it when a handler fails to process the data.
                result = Result.ConnectionError;
                error = "Cannot connect to destination host (" + e.Message + ")";
            }
            finally
            {
                _done = true;
            }
        }

        public void Dispose()
        {
            uploadHandler?.Dispose();
            downloadHandler?.Dispose();
        }
    }
}
