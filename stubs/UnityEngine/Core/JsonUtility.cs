// Stand-in for Unity's UnityEngine.JsonUtility (not the engine): the fields Unity serializes, written by System.Text.Json.
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions compact = Options(false), pretty = Options(true);

        /// <summary>Fields only, by Unity's rules. References to engine objects are left out: Unity writes instance ids, which mean nothing in another run.</summary>
        static JsonSerializerOptions Options(bool indented)
        {
            var resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(info =>
            {
                if (info.Kind != JsonTypeInfoKind.Object) return;
                info.Properties.Clear();
                foreach (FieldInfo field in Cloner.SerializedFields(info.Type))
                {
                    if (Cloner.HoldsEngineObjects(field.FieldType)) continue;
                    JsonPropertyInfo property = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                    property.Get = field.GetValue;
                    property.Set = field.SetValue;
                    info.Properties.Add(property);
                }
            });
            return new JsonSerializerOptions
            {
                TypeInfoResolver = resolver,
                WriteIndented = indented,
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            };
        }

        public static string ToJson(object obj, bool prettyPrint = false) =>
            obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : compact);

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type) =>
            string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize(json, type, compact);

        /// <summary>Sets only the fields the text names; the others keep their values.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using JsonDocument doc = JsonDocument.Parse(json);
            foreach (FieldInfo field in Cloner.SerializedFields(objectToOverwrite.GetType()))
                if (!Cloner.HoldsEngineObjects(field.FieldType) && doc.RootElement.TryGetProperty(field.Name, out JsonElement value))
                    field.SetValue(objectToOverwrite, value.Deserialize(field.FieldType, compact));
        }
    }
}
