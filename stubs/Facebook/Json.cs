// Stand-in for the Facebook SDK's JSON reader (Facebook.MiniJSON.Json): parses for real with
// Newtonsoft.Json into Dictionary<string, object>, List<object>, string, long, double, bool and null.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        /// <summary>
        /// Null when the text is not JSON.
        /// </summary>
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    return ToObject(JToken.ReadFrom(reader));
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object ToObject(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    foreach (KeyValuePair<string, JToken> pair in (JObject)token)
                    {
                        dict[pair.Key] = ToObject(pair.Value);
                    }
                    return dict;
                case JTokenType.Array:
                    List<object> list = new List<object>();
                    foreach (JToken item in token)
                    {
                        list.Add(ToObject(item));
                    }
                    return list;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
