// Stand-in for UnityEngine.PlayerPrefs (Unity engine core): typed key/value pairs kept in a JSON file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keeps integer preferences in a JSON file under the persistent data path, each value tagged
    /// with its kind and read lazily on first access. Unity keeps them in platform storage and
    /// writes them out on quit or Save, but here every set rewrites the whole file at once.
    /// </summary>
    public class PlayerPrefsException : Exception
    {
        public PlayerPrefsException(string error) : base(error) { }
    }

    public sealed class PlayerPrefs
    {
        // each value is stored with its kind: "i" int, "f" float, "s" string
        static Dictionary<string, (string kind, string value)> s_Values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        internal static void Reload() { s_Values = null; }

        static Dictionary<string, (string, string)> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, (string, string)>();
                try
                {
                    if (File.Exists(FilePath))
                    {
                        var raw = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath));
                        if (raw != null)
                            foreach (var kv in raw)
                                if (kv.Value != null && kv.Value.Length == 2) s_Values[kv.Key] = (kv.Value[0], kv.Value[1]);
                    }
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message); }
                return s_Values;
            }
        }

        static void Set(string key, string kind, string value) { Values[key] = (kind, value); Save(); }

        public static void SetInt(string key, int value) => Set(key, "i", value.ToString(CultureInfo.InvariantCulture));

        public static int GetInt(string key, int defaultValue) =>
            Values.TryGetValue(key, out var v) && v.Item1 == "i" && int.TryParse(v.Item2, NumberStyles.Integer, CultureInfo.InvariantCulture, out var r) ? r : defaultValue;

        public static void Save()
        {
            if (s_Values == null) return;
            try
            {
                var raw = new Dictionary<string, string[]>();
                foreach (var kv in s_Values) raw[kv.Key] = new[] { kv.Value.kind, kv.Value.value };
                File.WriteAllText(FilePath, JsonSerializer.Serialize(raw, new JsonSerializerOptions { WriteIndented = true }));
            }
            catch (Exception e) { throw new PlayerPrefsException("Could not save preferences: " + e.Message); }
        }
    }
}
