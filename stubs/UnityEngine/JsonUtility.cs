// Stand-in for Unity's engine (UnityEngine.JsonUtility): JSON of an object's serialized fields
// (public or [SerializeField], not static, readonly or [NonSerialized]; no properties), as Unity
// writes it, handed on to Newtonsoft.Json. A reference to an engine object inside is written as
// its instance id and left as it is when read.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static partial class JsonUtility
    {
        static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            Converters = { new EngineObjectConverter() },
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_settings);
        }

        public static T FromJson<T>(string json)
        {
            return string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json, s_settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (!string.IsNullOrEmpty(json))
            {
                JsonConvert.PopulateObject(json, objectToOverwrite, s_settings);
            }
        }

        class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var fields = new List<MemberInfo>();
                for (Type type = objectType; type != null && type != typeof(object) && type != typeof(Object); type = type.BaseType)
                {
                    var declared = new List<MemberInfo>();
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Any field type passes this test, so dictionaries and classes without
                        // [Serializable] are written too. Unity leaves such fields out.
                        if (!field.IsInitOnly && field.GetCustomAttribute<NonSerializedAttribute>() == null
                            && (field.IsPublic || field.GetCustomAttribute<SerializeField>() != null)
                            && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                        {
                            declared.Add(field);
                        }
                    }
                    fields.InsertRange(0, declared);
                }
                return fields;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }
        }

        class EngineObjectConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return typeof(Object).IsAssignableFrom(objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                if (writer.Path == "")
                {
                    // The object asked for itself (a MonoBehaviour or ScriptableObject): its fields.
                    var contract = (JsonObjectContract)serializer.ContractResolver.ResolveContract(value.GetType());
                    foreach (JsonProperty property in contract.Properties)
                    {
                        writer.WritePropertyName(property.PropertyName);
                        serializer.Serialize(writer, property.ValueProvider.GetValue(value));
                    }
                    writer.WriteEndObject();
                    return;
                }
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o != null ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // At the top level (for example FromJson<T> with a MonoBehaviour type) there is no
                // existing value, so this stub gives null where Unity throws.
                reader.Skip();
                return existingValue;
            }
        }
    }
}
