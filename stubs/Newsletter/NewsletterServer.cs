// Stand-in for the newsletter sign-up service the opt-in popup posts to (the service itself is not
// here): an HttpListener on 127.0.0.1 (LoopbackServer) that takes a sign-up form as JSON, records
// its fields and answers 200, or 400 for a body that is not a JSON object or has no email address
// ("EmailAddress"). The game's address for it stays as written; the host points requests for it
// here (UnityWebRequest.StandInRedirect).
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using GameServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Newsletter
{
    public class NewsletterServer : LoopbackServer
    {
        private readonly List<JObject> m_signUps = new List<JObject>();

        /// <summary>The sign-ups taken so far, each the form's fields as sent.</summary>
        public JObject[] SignUps
        {
            get { lock (m_signUps) { return m_signUps.ToArray(); } }
        }

        protected override void Handle(HttpListenerContext context)
        {
            int status = 200;
            string message = "Signed up";
            try
            {
                string text;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    text = reader.ReadToEnd();
                }
                var form = JToken.Parse(text) as JObject;
                JToken email = form != null ? form["EmailAddress"] : null;
                if (context.Request.HttpMethod != "POST" || email == null || email.Type != JTokenType.String || string.IsNullOrEmpty((string)email))
                {
                    status = 400;
                    message = "No email address";
                }
                else
                {
                    lock (m_signUps)
                    {
                        m_signUps.Add(form);
                    }
                }
            }
            catch (JsonException)
            {
                status = 400;
                message = "Not a JSON form";
            }
            Answer(context, status, new JObject { ["message"] = message });
        }
    }
}
