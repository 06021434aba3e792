// Stand-in for Unity's engine (UnityEngine.Networking: UnityWebRequest, UnityWebRequestTexture,
// the download and upload handlers): real HTTP through .NET's HttpClient. The request runs on a
// background task; a hidden behaviour completes it on the main thread in the frame loop (Update)
// once the response has arrived, so a coroutine that yields SendWebRequest() resumes in a later
// frame. A status of 400 or more is an HTTP error whose body is still downloaded; a failure to
// get any response is a network error. This machine reaches no host but itself: a request to
// another host fails at once, unsent, unless a setting (StandInRedirect, set by the host) points
// its address at a stand-in on this machine.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        static readonly HttpClient s_client = new HttpClient();
        static readonly Dictionary<string, string> s_redirects = new Dictionary<string, string>();

        readonly Dictionary<string, string> m_headers = new Dictionary<string, string>();
        UnityWebRequestAsyncOperation m_operation;
        Task<Response> m_task;

        class Response
        {
            public long Code;
            public string Reason;
            public byte[] Body;
            public string Error;
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }

        public bool isHttpError
        {
            get { return responseCode >= 400; }
        }

        public bool isDone
        {
            get { return m_operation != null && m_operation.isDone; }
        }

        /// <summary>
        /// Stand-in only: requests whose URL starts with address go to the same path under to
        /// (e.g. "https://service.example/" to "http://127.0.0.1:5000/").
        /// </summary>
        public static void StandInRedirect(string address, string to)
        {
            lock (s_redirects)
            {
                s_redirects[address] = to;
            }
        }

        public void SetRequestHeader(string name, string value)
        {
            m_headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; it cannot be sent again.");
            }
            m_operation = new UnityWebRequestAsyncOperation();
            var headers = new Dictionary<string, string>(m_headers);
            byte[] body = uploadHandler != null ? uploadHandler.data : null;
            string requestMethod = method;
            string requestUrl = url;
            lock (s_redirects)
            {
                foreach (KeyValuePair<string, string> redirect in s_redirects)
                {
                    if (requestUrl.StartsWith(redirect.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        requestUrl = redirect.Value + requestUrl.Substring(redirect.Key.Length);
                        break;
                    }
                }
            }
            m_task = Task.Run(() => Send(requestMethod, requestUrl, headers, body));
            WebRequestRunner.Add(this);
            return m_operation;
        }

        static async Task<Response> Send(string method, string url, Dictionary<string, string> headers, byte[] body)
        {
            var response = new Response();
            try
            {
                if (!new Uri(url).IsLoopback)
                {
                    response.Error = "Cannot resolve destination host";
                    return response;
                }
                using (var request = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    if (body != null)
                    {
                        request.Content = new ByteArrayContent(body);
                    }
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        {
                            if (request.Content == null)
                            {
                                request.Content = new ByteArrayContent(new byte[0]);
                            }
                            request.Content.Headers.Remove(header.Key);
                            request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                    using (HttpResponseMessage message = await s_client.SendAsync(request).ConfigureAwait(false))
                    {
                        response.Code = (long)message.StatusCode;
                        response.Reason = message.ReasonPhrase;
                        response.Body = await message.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    }
                }
            }
            catch (Exception e)
            {
                response.Error = e.GetBaseException().Message;
            }
            return response;
        }

        internal bool HasResponse
        {
            get { return m_task.IsCompleted; }
        }

        /// <summary>
        /// On the main thread: takes the response in and marks the operation done.
        /// </summary>
        internal void Complete()
        {
            Response response = m_task.Result;
            if (response.Error != null)
            {
                isNetworkError = true;
                error = response.Error;
            }
            else
            {
                responseCode = response.Code;
                if (response.Code >= 400)
                {
                    error = "HTTP/1.1 " + response.Code + " " + response.Reason;
                }
                if (downloadHandler != null)
                {
                    downloadHandler.m_data = response.Body;
                }
            }
            m_operation.Complete();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
        }
    }

    public abstract class DownloadHandler
    {
        internal byte[] m_data;

        public byte[] data
        {
            get { return m_data; }
        }

        public string text
        {
            get { return m_data == null ? null : Encoding.UTF8.GetString(m_data); }
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    /// <summary>
    /// Decodes the downloaded image into a texture when first asked.
    /// </summary>
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_texture;

        public Texture2D texture
        {
            get
            {
                if (m_texture == null && m_data != null)
                {
                    m_texture = new Texture2D(2, 2);
                    m_texture.LoadImage(m_data);
                }
                return m_texture;
            }
        }
    }

    public abstract class UploadHandler
    {
        internal byte[] m_data;

        public byte[] data
        {
            get { return m_data; }
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            m_data = data;
        }
    }

    /// <summary>
    /// The hidden behaviour that completes sent requests in the frame loop.
    /// </summary>
    sealed class WebRequestRunner : MonoBehaviour
    {
        static WebRequestRunner s_runner;
        static readonly List<UnityWebRequest> s_pending = new List<UnityWebRequest>();

        internal static void Add(UnityWebRequest request)
        {
            if (s_runner == null)
            {
                var go = new GameObject("UnityWebRequest runner");
                go.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(go);
                s_runner = go.AddComponent<WebRequestRunner>();
            }
            s_pending.Add(request);
        }

        void Update()
        {
            foreach (UnityWebRequest request in s_pending.ToArray())
            {
                if (request.HasResponse)
                {
                    s_pending.Remove(request);
                    request.Complete();
                }
            }
        }

        void OnDestroy()
        {
            s_pending.Clear();
        }
    }
}
