// Stand-in for Unity's engine API: UnityEngine.PlayerPrefs, small typed settings kept in a JSON
// file (PlayerPrefs.json) in Application.persistentDataPath. Every change is written at once.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        private static Store _store;
        private static string _file;

        private static Store Data
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (_store == null || file != _file)
                {
                    _file = file;
                    _store = null;
                    if (File.Exists(file))
                    {
                        try
                        {
                            _store = JsonSerializer.Deserialize<Store>(File.ReadAllText(file));
                        }
                        catch (JsonException e)
                        {
                            Debug.LogWarning("PlayerPrefs: " + file + " is not readable, starting empty (" + e.Message + ")");
                        }
                    }
                    if (_store == null) _store = new Store();
                }
                return _store;
            }
        }

        public static int GetInt(string key) { return GetInt(key, 0); }

        public static int GetInt(string key, int defaultValue)
        {
            int v;
            return Data.ints.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }

        public static float GetFloat(string key, float defaultValue)
        {
            float v;
            return Data.floats.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static string GetString(string key) { return GetString(key, string.Empty); }

        public static string GetString(string key, string defaultValue)
        {
            string v;
            return Data.strings.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Remove(key);
            Data.ints[key] = value;
            // This stub writes the file on every Set and Delete. Unity keeps changes in memory
            // until Save is called or the application quits.
            Save();
        }

        public static void SetFloat(string key, float value)
        {
            Remove(key);
            Data.floats[key] = value;
            Save();
        }

        public static void SetString(string key, string value)
        {
            Remove(key);
            Data.strings[key] = value ?? string.Empty;
            Save();
        }

        public static bool HasKey(string key)
        {
            Store d = Data;
            return d.ints.ContainsKey(key) || d.floats.ContainsKey(key) || d.strings.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            Store d = Data;
            d.ints.Clear();
            d.floats.Clear();
            d.strings.Clear();
            Save();
        }

        public static void Save()
        {
            Store d = Data;
            File.WriteAllText(_file, JsonSerializer.Serialize(d, new JsonSerializerOptions { WriteIndented = true }));
        }

        private static void Remove(string key)
        {
            Store d = Data;
            d.ints.Remove(key);
            d.floats.Remove(key);
            d.strings.Remove(key);
        }

        /// <summary>Forgets what is in memory; the next call reads the file again (a new app start).</summary>
        internal static void Unload()
        {
            _store = null;
            _file = null;
        }
    }
}
