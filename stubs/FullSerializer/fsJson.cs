// Stand-in for FullSerializer's fsJsonParser and fsJsonPrinter (not the library): JSON text read and written by System.Text.Json.
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace FullSerializer
{
    public static class fsJsonParser
    {
        static readonly JsonDocumentOptions Options = new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip,
            MaxDepth = 1000
        };

        public static fsResult Parse(string input, out fsData data)
        {
            try
            {
                using (JsonDocument document = JsonDocument.Parse(input ?? "", Options))
                {
                    data = FromElement(document.RootElement);
                }
                return fsResult.Success;
            }
            catch (JsonException e)
            {
                data = null;
                // A key that is not a string (as in {"a": 2,500.0}) is a failure when parsing a string.
                string where = e.Message.Contains("property name") ? "Expected a key when parsing a string: " : "Could not parse JSON: ";
                return fsResult.Fail(where + e.Message);
            }
        }

        /// <summary>Throws when the text is not JSON.</summary>
        public static fsData Parse(string input)
        {
            Parse(input, out fsData data).AssertSuccess();
            return data;
        }

        static fsData FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, fsData>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        dict[property.Name] = FromElement(property.Value);
                    }
                    return new fsData(dict);
                case JsonValueKind.Array:
                    var list = new List<fsData>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(FromElement(item));
                    }
                    return new fsData(list);
                case JsonValueKind.String:
                    return new fsData(element.GetString());
                case JsonValueKind.Number:
                    // A number written without fraction or exponent is a whole number, as the printer writes them.
                    bool whole = element.GetRawText().IndexOfAny(new[] { '.', 'e', 'E' }) < 0;
                    return whole && element.TryGetInt64(out long l) ? new fsData(l) : new fsData(element.GetDouble());
                case JsonValueKind.True:
                    return fsData.True;
                case JsonValueKind.False:
                    return fsData.False;
                default:
                    return fsData.Null;
            }
        }
    }

    public static class fsJsonPrinter
    {
        public static string CompressedJson(fsData data) => Print(data, false);

        public static string PrettyJson(fsData data) => Print(data, true);

        static string Print(fsData data, bool indented)
        {
            var buffer = new ArrayBufferWriter<byte>();
            var options = new JsonWriterOptions { Indented = indented, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var writer = new Utf8JsonWriter(buffer, options))
            {
                Write(writer, data ?? fsData.Null);
            }
            return Encoding.UTF8.GetString(buffer.WrittenSpan);
        }

        static void Write(Utf8JsonWriter writer, fsData data)
        {
            switch (data.Type)
            {
                case fsDataType.Object:
                    writer.WriteStartObject();
                    foreach (KeyValuePair<string, fsData> entry in data.AsDictionary)
                    {
                        writer.WritePropertyName(entry.Key);
                        Write(writer, entry.Value ?? fsData.Null);
                    }
                    writer.WriteEndObject();
                    break;
                case fsDataType.Array:
                    writer.WriteStartArray();
                    foreach (fsData item in data.AsList)
                    {
                        Write(writer, item ?? fsData.Null);
                    }
                    writer.WriteEndArray();
                    break;
                case fsDataType.Double:
                    WriteDouble(writer, data.AsDouble);
                    break;
                case fsDataType.Int64:
                    writer.WriteNumberValue(data.AsInt64);
                    break;
                case fsDataType.Boolean:
                    writer.WriteBooleanValue(data.AsBool);
                    break;
                case fsDataType.String:
                    writer.WriteStringValue(data.AsString);
                    break;
                default:
                    writer.WriteNullValue();
                    break;
            }
        }

        /// <summary>A whole double keeps a ".0" so it reads back as a double; NaN and infinities, which JSON lacks, become strings.</summary>
        static void WriteDouble(Utf8JsonWriter writer, double value)
        {
            if (!double.IsFinite(value))
            {
                // NaN and infinities are written as quoted strings here, so they parse back as
                // String data; FullSerializer's printer writes them as bare tokens, and its parser
                // reads those back as doubles.
                writer.WriteStringValue(value.ToString(CultureInfo.InvariantCulture));
                return;
            }
            string text = value.ToString("R", CultureInfo.InvariantCulture);
            if (text.IndexOfAny(new[] { '.', 'E', 'e' }) < 0)
            {
                // A decimal keeps its written scale, so "2.0" prints as 2.0.
                writer.WriteNumberValue(decimal.Parse(text + ".0", CultureInfo.InvariantCulture));
            }
            else
            {
                writer.WriteNumberValue(value);
            }
        }
    }
}
