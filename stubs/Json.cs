// Stand-in for MiniJSON's Json: objects as Dictionary<string,object>, arrays as List<object>, whole numbers as long, others as double; via System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

/// <summary>
/// Deserialize gives null for invalid JSON through the catch. Serialize walks values recursively,
/// so dictionaries become objects and other enumerables become arrays.
/// </summary>
public static class Json
{
    public static object Deserialize(string json)
    {
        if (json == null) return null;
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(json)) return Convert(doc.RootElement);
        }
        catch (JsonException) { return null; }
    }

    static object Convert(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                var dict = new Dictionary<string, object>();
                foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = Convert(p.Value);
                return dict;
            case JsonValueKind.Array:
                var list = new List<object>();
                foreach (JsonElement item in e.EnumerateArray()) list.Add(Convert(item));
                return list;
            case JsonValueKind.String: return e.GetString();
            case JsonValueKind.Number:
                long l;
                return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
            case JsonValueKind.True: return true;
            case JsonValueKind.False: return false;
            default: return null;
        }
    }

    public static string Serialize(object obj)
    {
        using (var stream = new MemoryStream())
        {
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                Write(w, obj);
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }

    static void Write(Utf8JsonWriter w, object v)
    {
        if (v == null) w.WriteNullValue();
        else if (v is string s) w.WriteStringValue(s);
        else if (v is bool b) w.WriteBooleanValue(b);
        else if (v is float f) w.WriteNumberValue(f);
        else if (v is double d) w.WriteNumberValue(d);
        else if (v is decimal m) w.WriteNumberValue(m);
        else if (v is Enum || v is char) w.WriteStringValue(v.ToString());
        else if (v is IConvertible c && v.GetType().IsPrimitive) w.WriteNumberValue(c.ToInt64(null));
        else if (v is IDictionary dict)
        {
            w.WriteStartObject();
            foreach (DictionaryEntry entry in dict) { w.WritePropertyName(entry.Key.ToString()); Write(w, entry.Value); }
            w.WriteEndObject();
        }
        else if (v is IEnumerable items)
        {
            w.WriteStartArray();
            foreach (object item in items) Write(w, item);
            w.WriteEndArray();
        }
        else w.WriteStringValue(v.ToString());
    }
}
