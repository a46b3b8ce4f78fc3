// Stand-in for Unity's UnityEngine.PlayerPrefs (not the engine): keys kept in PlayerPrefs.json under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            WriteIndented = true,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
        };
        static Store store;
        static string storePath;

        /// <summary>Read on first use, and again when persistentDataPath has moved.</summary>
        static Store Load()
        {
            string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            if (store != null && path == storePath) return store;
            storePath = path;
            store = new Store();
            if (File.Exists(path))
            {
                try { store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path), options) ?? store; }
                catch (JsonException e) { Debug.LogWarning("PlayerPrefs file " + path + " is unreadable, starting empty: " + e.Message); }
            }
            return store;
        }

        static void Write() => File.WriteAllText(storePath, JsonSerializer.Serialize(store, options));

        internal static void ClearCache() => store = null;

        static Store Clear(string key)
        {
            Store s = Load();
            s.ints.Remove(key);
            s.floats.Remove(key);
            s.strings.Remove(key);
            return s;
        }

        public static int GetInt(string key, int defaultValue = 0) => Load().ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Load().floats.TryGetValue(key, out float v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Load().strings.TryGetValue(key, out string v) ? v : defaultValue;

        /// <summary>
        /// Unity keeps Set changes in memory and writes them on Save or on a normal quit; here each
        /// Set rewrites the whole file at once.
        /// </summary>
        public static void SetInt(string key, int value) { Clear(key).ints[key] = value; Write(); }
        public static void SetFloat(string key, float value) { Clear(key).floats[key] = value; Write(); }
        public static void SetString(string key, string value) { Clear(key).strings[key] = value; Write(); }

        public static bool HasKey(string key)
        {
            Store s = Load();
            return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Clear(key);
            Write();
        }

        /// <summary>Every change is already written when made; this writes the store once more.</summary>
        public static void Save()
        {
            Load();
            Write();
        }

        public static void DeleteAll()
        {
            store = new Store();
            storePath = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            Write();
        }
    }
}
