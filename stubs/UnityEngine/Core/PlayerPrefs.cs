// Stand-in for UnityEngine.PlayerPrefs: kept in persistentDataPath/PlayerPrefs.json, written on every change.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static Store s_Store;
        static string s_File;
        static readonly object s_Lock = new object();

        static Store Data
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_Store == null || file != s_File)
                {
                    s_File = file;
                    s_Store = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file)) ?? new Store() : new Store();
                }
                return s_Store;
            }
        }

        internal static void Reload() { lock (s_Lock) s_Store = null; }

        static void Set<T>(Dictionary<string, T> target, string key, T value)
        {
            lock (s_Lock)
            {
                Store d = Data;
                d.Ints.Remove(key); d.Floats.Remove(key); d.Strings.Remove(key);
                target[key] = value;
                // Every set and delete rewrites the whole file at once, while Unity keeps changes
                // in memory until Save is called or the application quits.
                Save();
            }
        }

        public static void SetInt(string key, int value) { lock (s_Lock) Set(Data.Ints, key, value); }
        public static void SetFloat(string key, float value) { lock (s_Lock) Set(Data.Floats, key, value); }
        public static void SetString(string key, string value) { lock (s_Lock) Set(Data.Strings, key, value ?? ""); }

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) { lock (s_Lock) return Data.Ints.TryGetValue(key, out int v) ? v : defaultValue; }
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) { lock (s_Lock) return Data.Floats.TryGetValue(key, out float v) ? v : defaultValue; }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) { lock (s_Lock) return Data.Strings.TryGetValue(key, out string v) ? v : defaultValue; }

        public static bool HasKey(string key)
        {
            lock (s_Lock) { Store d = Data; return d.Ints.ContainsKey(key) || d.Floats.ContainsKey(key) || d.Strings.ContainsKey(key); }
        }

        public static void DeleteKey(string key)
        {
            lock (s_Lock) { Store d = Data; d.Ints.Remove(key); d.Floats.Remove(key); d.Strings.Remove(key); Save(); }
        }

        public static void DeleteAll()
        {
            lock (s_Lock) { s_Store = new Store(); s_File = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); Save(); }
        }

        public static void Save()
        {
            lock (s_Lock)
            {
                Store d = Data;
                File.WriteAllText(s_File, JsonSerializer.Serialize(d, new JsonSerializerOptions { WriteIndented = true }));
            }
        }
    }
}
