// Stand-in for the Unity engine: PlayerPrefs kept as a JSON object in the file named by env PREFS_FILE (default prefs.json).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static string FilePath
        {
            get
            {
                string f = Environment.GetEnvironmentVariable("PREFS_FILE");
                return string.IsNullOrEmpty(f) ? "prefs.json" : f;
            }
        }

        // Loaded on first use; numbers with a point or exponent are floats, the others ints.
        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return values;
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(FilePath)))
                    foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                    {
                        if (p.Value.ValueKind == JsonValueKind.String) values[p.Name] = p.Value.GetString();
                        else if (p.Value.ValueKind != JsonValueKind.Number) continue;
                        else if (p.Value.GetRawText().IndexOfAny(new[] { '.', 'e', 'E' }) >= 0 || !p.Value.TryGetInt32(out int i)) values[p.Name] = p.Value.GetSingle();
                        else values[p.Name] = i;
                    }
                return values;
            }
        }

        internal static void Unload() { values = null; }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

        /// <summary>
        /// Every SetInt, SetString and DeleteAll call writes the file at once in this stub, whereas
        /// Unity keeps changes in memory until Save is called or the application quits.
        /// </summary>
        public static void SetInt(string key, int value) { Values[key] = value; Save(); }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }

        // Written whole to a side file, then moved over the old one, so a killed program leaves a readable file.
        public static void Save()
        {
            MemoryStream ms = new MemoryStream();
            using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                w.WriteStartObject();
                foreach (KeyValuePair<string, object> p in Values)
                {
                    if (p.Value is string s) w.WriteString(p.Key, s);
                    else if (p.Value is int i) w.WriteNumber(p.Key, i);
                    else
                    {
                        float f = (float)p.Value;
                        string text = float.IsFinite(f) ? f.ToString("R", CultureInfo.InvariantCulture) : "0";
                        if (text.IndexOfAny(new[] { '.', 'E' }) < 0) text += ".0";
                        w.WritePropertyName(p.Key);
                        w.WriteRawValue(text);
                    }
                }
                w.WriteEndObject();
            }
            string path = Path.GetFullPath(FilePath);
            File.WriteAllBytes(path + ".tmp", ms.ToArray());
            File.Move(path + ".tmp", path, true);
        }
    }
}
