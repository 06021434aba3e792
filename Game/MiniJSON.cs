/*
 * Decodes by reading JSON into a Newtonsoft JToken tree and converting it recursively in ToPlain.
 * Encodes by handing any object to JsonConvert. Strings and other scalar tokens fall through to
 * their text.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// JSON to and from plain objects: an object decodes to a Dictionary&lt;string, object&gt;, an
/// array to a List&lt;object&gt;, whole numbers to long, other numbers to double.
/// </summary>
public static class MiniJSON
{
    public static object Decode(string json)
    {
        // Null or empty input returns null, and so does malformed JSON, so a null result does not
        // distinguish a JSON null from a failure.
        if (string.IsNullOrEmpty(json))
        {
            return null;
        }
        try
        {
            // Date-like strings stay strings.
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return ToPlain(JToken.ReadFrom(reader));
            }
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public static string Encode(object value)
    {
        return JsonConvert.SerializeObject(value);
    }

    private static object ToPlain(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.Object:
                var dictionary = new Dictionary<string, object>();
                foreach (JProperty property in ((JObject)token).Properties())
                {
                    // Nested objects and arrays are converted depth-first, so no JToken remains in
                    // the result.
                    dictionary[property.Name] = ToPlain(property.Value);
                }
                return dictionary;
            case JTokenType.Array:
                return token.Select(ToPlain).ToList();
            case JTokenType.Integer:
                return token.Value<long>();
            case JTokenType.Float:
                return token.Value<double>();
            case JTokenType.Boolean:
                return token.Value<bool>();
            case JTokenType.Null:
            case JTokenType.Undefined:
                return null;
            default:
                // Covers strings and every other token type not listed above, returning the
                // token's text.
                return token.ToString();
        }
    }
}
