// Stand-in for Unity (UnityEngine): player preferences, kept in a JSON file under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Key/value preferences; written on Save and at quit.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                {
                    // Loaded from the JSON file once, on first use; Unity keeps preferences in
                    // platform storage, such as the Windows registry, not in a file under
                    // persistentDataPath.
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        internal static void Reload() => values = null;

        public static void SetInt(string key, int value) => Values[key] = JsonSerializer.SerializeToElement(value);
        public static void SetString(string key, string value) => Values[key] = JsonSerializer.SerializeToElement(value);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;

        public static void Save()
        {
            if (values != null) File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }
    }
}
