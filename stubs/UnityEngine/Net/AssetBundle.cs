// Stand-in for UnityEngine.AssetBundle: a bundle file here is a text file naming its assets, one a line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        readonly List<string> m_Names;
        readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        AssetBundle(List<string> names) { m_Names = names; }

        // Null when the data is not such a list (binary data, empty file), as Unity gives null for data that is no bundle.
        internal static AssetBundle FromBytes(byte[] data)
        {
            if (data == null || data.Length == 0 || Array.IndexOf(data, (byte)0) >= 0) return null;
            string text;
            try { text = new UTF8Encoding(false, true).GetString(data); }
            catch (ArgumentException) { return null; }
            List<string> names = text.Split('\n').Select(l => l.Trim().TrimStart('\uFEFF')).Where(l => l.Length > 0).ToList();
            return names.Count == 0 ? null : new AssetBundle(names);
        }

        // An asset is found by its listed path or by its file name with or without extension, ignoring case.
        string Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            return m_Names.FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(System.IO.Path.GetFileName(n), name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(System.IO.Path.GetFileNameWithoutExtension(n), name, StringComparison.OrdinalIgnoreCase));
        }

        // A listed GameObject is an inactive-in-scene template (as a prefab asset is); the same asset comes back each time.
        public T LoadAsset<T>(string name) where T : Object
        {
            string listed = Find(name);
            if (listed == null || m_Destroyed) return null;
            string key = typeof(T).FullName + "|" + listed;
            if (m_Loaded.TryGetValue(key, out Object o) && o != null) return o as T;
            string shortName = System.IO.Path.GetFileNameWithoutExtension(listed);
            // A room or model whose content a description gives (Resources/Prefab/Bundle/<name>.prefab) is built from it; others are blank.
            if (typeof(T) == typeof(GameObject)) o = Resources.Load<GameObject>("Prefab/Bundle/" + shortName) ?? new GameObject(shortName) { m_IsAsset = true };
            else if (typeof(T) == typeof(Texture2D) || typeof(T) == typeof(Texture)) o = new Texture2D(2, 2) { name = shortName };
            else return null;
            m_Loaded[key] = o;
            return (T)o;
        }

        // unloadAllLoadedObjects destroys the assets taken from the bundle too.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object o in m_Loaded.Values) if (o != null) Engine.DestroyNow(o);
            m_Loaded.Clear();
            m_Destroyed = true;
        }
    }
}
