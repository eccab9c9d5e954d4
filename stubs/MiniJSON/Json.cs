// Stands in for MiniJSON (Calvin Rien's MiniJSON.cs, namespace MiniJSON): hands on to System.Text.Json and gives
// MiniJSON's shapes: Dictionary<string,object>, List<object>, long, double, string, bool, null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        // Parses JSON text; returns null for null or malformed text, as MiniJSON does.
        public static object Deserialize(string json)
        {
            if (json == null)
                return null;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json))
                    return ToObject(doc.RootElement);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject())
                        dict[p.Name] = ToObject(p.Value);
                    return dict;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray())
                        list.Add(ToObject(item));
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    long l;
                    string raw = e.GetRawText();
                    if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out l))
                        return l;
                    return e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        // Writes dictionaries, lists, strings, numbers, bools and null; any other value as its ToString() text.
        public static string Serialize(object obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                    Write(w, obj);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        static void Write(Utf8JsonWriter w, object value)
        {
            if (value == null) { w.WriteNullValue(); return; }
            if (value is string) { w.WriteStringValue((string)value); return; }
            if (value is bool) { w.WriteBooleanValue((bool)value); return; }
            if (value is char) { w.WriteStringValue(value.ToString()); return; }
            if (value is IDictionary)
            {
                w.WriteStartObject();
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    w.WritePropertyName(entry.Key.ToString());
                    Write(w, entry.Value);
                }
                w.WriteEndObject();
                return;
            }
            if (value is IList)
            {
                w.WriteStartArray();
                foreach (object item in (IList)value)
                    Write(w, item);
                w.WriteEndArray();
                return;
            }
            if (value is float) { w.WriteNumberValue((float)value); return; }
            // NaN or infinity makes Utf8JsonWriter throw here, while MiniJSON writes the number's
            // text as it is.
            if (value is double) { w.WriteNumberValue((double)value); return; }
            if (value is decimal) { w.WriteNumberValue((decimal)value); return; }
            if (value is ulong) { w.WriteNumberValue((ulong)value); return; }
            if (value is int || value is uint || value is long || value is sbyte || value is byte || value is short || value is ushort)
            {
                w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                return;
            }
            w.WriteStringValue(value.ToString());
        }
    }
}
