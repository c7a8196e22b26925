// Stand-in of the engine's UnityWebRequest: real HTTP with System.Net.Http, completion handed back to the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        UnityWebRequestAsyncOperation operation;

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequest()
        {
        }

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri) { method = "PUT", uploadHandler = new UploadHandlerRaw(bodyData), downloadHandler = new DownloadHandlerBuffer() };
        }

        public void SetRequestHeader(string name, string value)
        {
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent");
            }
            operation = new UnityWebRequestAsyncOperation();
            EngineLoop.Background(Run);
            return operation;
        }

        async Task Run()
        {
            long code = 0;
            byte[] body = null;
            string fail = null;
            try
            {
                using var cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
                string path = LocalPath(url);
                if (path != null)
                {
                    body = await File.ReadAllBytesAsync(path, cts.Token);
                    code = 200;
                }
                else
                {
                    using var request = new HttpRequestMessage(new HttpMethod(method), url);
                    if (uploadHandler?.data != null)
                    {
                        request.Content = new ByteArrayContent(uploadHandler.data);
                    }
                    foreach (var h in headers)
                    {
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value))
                        {
                            request.Content ??= new ByteArrayContent(Array.Empty<byte>());
                            request.Content.Headers.Remove(h.Key);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                    using var response = await Client.SendAsync(request, cts.Token);
                    code = (long)response.StatusCode;
                    body = await response.Content.ReadAsByteArrayAsync(cts.Token);
                    if (code >= 400)
                    {
                        fail = "HTTP/1.1 " + code + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                fail = "Request timeout";
            }
            catch (Exception e)
            {
                fail = e is FileNotFoundException || e is DirectoryNotFoundException ? "Cannot connect to destination host" : e.Message;
            }
            EngineLoop.Post(() => Finish(code, body, fail));
        }

        static string LocalPath(string url)
        {
            if (url == null)
            {
                return null;
            }
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                return Uri.UnescapeDataString(url.Substring(7));
            }
            return url.Contains("://") ? null : url;
        }

        void Finish(long code, byte[] body, string fail)
        {
            responseCode = code;
            isNetworkError = code == 0;
            error = fail;
            if (code != 0 && body != null)
            {
                downloadHandler?.Receive(body);
            }
            if (uploadHandler != null)
            {
                uploadHandler.progress = 1f;
            }
            isDone = true;
            operation.Finish();
        }

        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal void Finish()
        {
            Complete();
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerTexture(true) };
        }
    }

    public class DownloadHandler
    {
        public byte[] data { get; private set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
        internal virtual void Receive(byte[] bytes)
        {
            data = bytes;
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D decoded;

        public DownloadHandlerTexture()
        {
        }

        public DownloadHandlerTexture(bool readable)
        {
        }

        public Texture2D texture
        {
            get
            {
                if (decoded == null && data != null)
                {
                    decoded = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    decoded.LoadImage(data);
                }
                return decoded;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (www.isNetworkError || www.isHttpError || !(www.downloadHandler is DownloadHandlerTexture handler))
            {
                throw new InvalidOperationException("Cannot get content from an unsuccessful or non-texture request: " + www.error);
            }
            return handler.texture;
        }
    }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }
        public float progress { get; internal set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }
}
