// Stand-in for FullSerializer (fsSerializer, fsJsonParser, fsData, fsResult, fsAotVersionInfo): a
// small working replacement of what ZalnoviaSaveManager calls to read a save written as JSON. The
// parsing and the mapping onto .NET objects are handed on to Newtonsoft.Json. Values stored as
// object come back as Dictionary<string, object>, List<object>, string, long, double, bool or null;
// a value written with its type ({"$type": name, "$content": value}, or the type's members beside
// "$type") comes back as that type. fsIAotConverter and fsMemberSerialization stay in
// Game/FullSerializer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FullSerializer
{
    public struct fsAotVersionInfo
    {
    }

    public sealed class fsData
    {
        internal fsData(JToken token)
        {
            Token = token;
        }

        internal JToken Token { get; private set; }
    }

    public struct fsResult
    {
        private readonly string m_error;

        internal fsResult(string error)
        {
            m_error = error;
        }

        /// <summary>
        /// Throws when the operation failed.
        /// </summary>
        public fsResult AssertSuccessWithoutWarnings()
        {
            if (m_error != null)
            {
                throw new Exception(m_error);
            }
            return this;
        }
    }

    public static class fsJsonParser
    {
        /// <summary>
        /// Throws when the text is not JSON.
        /// </summary>
        public static fsData Parse(string input)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(input)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                return new fsData(JToken.ReadFrom(reader));
            }
        }
    }

    public class fsSerializer
    {
        public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
        {
            try
            {
                result = Deserialize(data.Token, storageType);
                return new fsResult(null);
            }
            catch (Exception e)
            {
                return new fsResult(e.Message);
            }
        }

        private static object Deserialize(JToken token, Type storageType)
        {
            JObject obj = token as JObject;
            if (obj != null && obj["$type"] != null)
            {
                Type type = FindType((string)obj["$type"]);
                JToken content = obj["$content"];
                if (content == null)
                {
                    JObject members = new JObject(obj);
                    members.Remove("$type");
                    content = members;
                }
                return Deserialize(content, type);
            }

            if (storageType == typeof(object) || storageType == typeof(Dictionary<string, object>) || storageType == typeof(List<object>))
            {
                switch (token.Type)
                {
                    case JTokenType.Object:
                        Dictionary<string, object> dict = new Dictionary<string, object>();
                        foreach (KeyValuePair<string, JToken> pair in obj)
                        {
                            dict[pair.Key] = Deserialize(pair.Value, typeof(object));
                        }
                        return dict;
                    case JTokenType.Array:
                        List<object> list = new List<object>();
                        foreach (JToken item in token)
                        {
                            list.Add(Deserialize(item, typeof(object)));
                        }
                        return list;
                    default:
                        return ((JValue)token).Value;
                }
            }

            return token.ToObject(storageType);
        }

        private static Type FindType(string name)
        {
            Type type = Type.GetType(name);
            if (type != null)
            {
                return type;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(name);
                if (type != null)
                {
                    return type;
                }
            }
            throw new Exception("FullSerializer: unknown type " + name);
        }
    }
}
