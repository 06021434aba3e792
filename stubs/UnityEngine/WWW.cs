// Stand-in for Unity's engine (UnityEngine.WWW, WWWForm): real requests, handed on to .NET's
// HttpClient (a GET, or a POST when there is data), or read from disk for a file:// URL or a
// path. This machine reaches no host but itself: a request to another host fails as unreachable,
// unsent. A WWW is waited on until the response has come; then it has the body as bytes and text,
// the response headers (with the status line under "STATUS") and, for a failure, an error.
// The body is kept as sent: a gzip body is not unpacked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public partial class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_client = new HttpClient(new HttpClientHandler { AutomaticDecompression = System.Net.DecompressionMethods.None });

        readonly string m_url;
        readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        volatile bool m_isDone;
        byte[] m_bytes = new byte[0];
        string m_error;
        Dictionary<string, string> m_responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Texture2D m_texture;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_url = url;
            Task.Run(() => Send(postData, headers == null ? null : new Dictionary<string, string>(headers)));
        }

        async Task Send(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                if (IsFile(m_url, out string path))
                {
                    m_bytes = await File.ReadAllBytesAsync(path, m_cancel.Token);
                    return;
                }
                if (!new Uri(m_url).IsLoopback)
                {
                    m_error = "Cannot resolve destination host";
                    return;
                }
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, m_url);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                }
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                        {
                            request.Content.Headers.Remove(header.Key);
                            request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                }
                using (HttpResponseMessage response = await s_client.SendAsync(request, m_cancel.Token))
                {
                    var received = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    received["STATUS"] = "HTTP/" + response.Version.ToString(2) + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (var header in response.Headers)
                    {
                        received[header.Key] = string.Join(", ", header.Value);
                    }
                    foreach (var header in response.Content.Headers)
                    {
                        received[header.Key] = string.Join(", ", header.Value);
                    }
                    m_bytes = await response.Content.ReadAsByteArrayAsync(m_cancel.Token);
                    m_responseHeaders = received;
                    if (!response.IsSuccessStatusCode)
                    {
                        m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                m_error = e is OperationCanceledException ? "Request aborted" : e.GetBaseException().Message;
            }
            finally
            {
                m_isDone = true;
            }
        }

        static bool IsFile(string url, out string path)
        {
            path = null;
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.IsFile)
            {
                path = uri.LocalPath;
            }
            else if (Path.IsPathRooted(url))
            {
                path = url;
            }
            return path != null;
        }

        public override bool keepWaiting
        {
            get { return !m_isDone; }
        }

        public bool isDone
        {
            get { return m_isDone; }
        }

        public string url
        {
            get { return m_url; }
        }

        public string error
        {
            get { return m_isDone ? m_error : null; }
        }

        public byte[] bytes
        {
            // Before the response has come, this stub quietly gives an empty array here and an
            // empty string from text, while Unity logs an error and, for a local file, waits for
            // the read to finish.
            get { return m_isDone ? m_bytes : new byte[0]; }
        }

        public string text
        {
            get { return m_isDone ? Encoding.UTF8.GetString(m_bytes) : ""; }
        }

        public Dictionary<string, string> responseHeaders
        {
            get { return m_isDone ? m_responseHeaders : new Dictionary<string, string>(); }
        }

        /// <summary>
        /// The body as a texture (its size read from the image; see ImageConversion); null until
        /// the response has come.
        /// </summary>
        public Texture2D texture
        {
            get
            {
                if (m_texture == null && m_isDone)
                {
                    m_texture = new Texture2D(2, 2);
                    m_texture.LoadImage(bytes);
                }
                return m_texture;
            }
        }

        public void Dispose()
        {
            if (!m_isDone)
            {
                m_cancel.Cancel();
            }
        }
    }

    /// <summary>
    /// Fields for a POST: URL-encoded, or multipart when it holds binary data.
    /// </summary>
    public partial class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();
        readonly List<(string name, byte[] contents, string fileName, string mimeType)> m_files = new List<(string, byte[], string, string)>();
        readonly string m_boundary = Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value)
        {
            m_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            m_files.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        HttpContent Content()
        {
            if (m_files.Count == 0)
            {
                return new FormUrlEncodedContent(m_fields);
            }
            var content = new MultipartFormDataContent(m_boundary);
            foreach (KeyValuePair<string, string> field in m_fields)
            {
                content.Add(new StringContent(field.Value, Encoding.UTF8), field.Key);
            }
            foreach (var file in m_files)
            {
                var part = new ByteArrayContent(file.contents);
                part.Headers.ContentType = new MediaTypeHeaderValue(file.mimeType);
                content.Add(part, file.name, file.fileName);
            }
            return content;
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string> { { "Content-Type", Content().Headers.ContentType.ToString() } };
            }
        }

        public byte[] data
        {
            get { return Content().ReadAsByteArrayAsync().GetAwaiter().GetResult(); }
        }
    }
}
