// Stand-in servers' transport (the servers themselves are not here): an HttpListener on 127.0.0.1
// whose requests are each handled on the thread pool and answered with a JSON body. The REST
// server stand-in and the newsletter service stand-in are built on it.
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public abstract class LoopbackServer
    {
        private HttpListener m_listener;
        private Thread m_acceptThread;

        public int Port { get; private set; }

        /// <summary>Host string for the client: ends with '/'.</summary>
        public string BaseUrl
        {
            get { return string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", Port); }
        }

        /// <summary>Starts listening; port 0 picks a free port (see Port and BaseUrl).</summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            m_listener = new HttpListener();
            m_listener.Prefixes.Add(BaseUrl);
            m_listener.Start();
            m_acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = GetType().FullName };
            m_acceptThread.Start();
        }

        public virtual void Stop()
        {
            if (m_listener == null)
            {
                return;
            }
            m_listener.Close();
            m_acceptThread.Join();
            m_listener = null;
            m_acceptThread = null;
        }

        protected abstract void Handle(HttpListenerContext context);

        /// <summary>Answers the request with the status (and reason phrase, where given) and the JSON reply.</summary>
        protected static void Answer(HttpListenerContext context, int status, JObject reply, string reason = null)
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
                context.Response.StatusCode = status;
                if (reason != null)
                {
                    context.Response.StatusDescription = reason;
                }
                else if (string.IsNullOrEmpty(context.Response.StatusDescription))
                {
                    context.Response.StatusDescription = "Status";
                }
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return; // listener closed
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }
    }
}
