// Stand-in for UnityEngine.Resources: prefabs are text files of component class names; other assets are files read as they are.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();
        static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();

        static string Root => Environment.GetEnvironmentVariable("GAME_RESOURCES") ?? Path.Combine(Application.RepoRoot, "Resources");

        internal static void ClearCache() { s_Cache.Clear(); s_Prefabs.Clear(); }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path)) return null;
            Type type = systemTypeInstance ?? typeof(Object);
            if (s_Cache.TryGetValue((path, type), out Object cached) && Object.IsAlive(cached)) return cached;
            Object found = LoadFile(path, type);
            if (found != null) s_Cache[(path, type)] = found;
            return found;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta"))
                .Select(f => Load<T>(Path.Combine(path, Path.GetFileNameWithoutExtension(f)))).Where(o => o != null).Distinct().ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Finish();
            return op;
        }

        public static void UnloadAsset(Object assetToUnload) { }

        static Object LoadFile(string path, Type type)
        {
            string full = Path.Combine(Root, path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string prefab = full + ".prefab";
            if (File.Exists(prefab) && (type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type)))
            {
                if (!s_Prefabs.TryGetValue(prefab, out GameObject go) || !Object.IsAlive(go)) s_Prefabs[prefab] = go = LoadPrefab(prefab);
                return type.IsInstanceOfType(go) ? go : go.GetComponent(type);
            }
            string file = Directory.GetFiles(dir, Path.GetFileName(full) + ".*").FirstOrDefault(f => !f.EndsWith(".meta") && !f.EndsWith(".prefab"));
            if (file == null) return null;
            Object asset = MakeAsset(file, type);
            return asset != null && type.IsInstanceOfType(asset) ? asset : null;
        }

        // A template: an asset object (never awake) holding the listed components, its serialized fields given placeholders.
        // Lines: "Class" adds a component to the root; "child/path: Class, Class" adds a child object (and its parents)
        // holding those components; "[child/path.]field = VALUE" sets a serialized field (see Value; a comma list fills
        // an array or list);
        // "[child/path.]active = false" saves that object (or the root) inactive;
        // "field.onClick -> Method" is a button's (toggle's…) persistent listener on the component holding field;
        // "child/path.onClick -> Method" one on that child's button, calling the component above it (or the root's) that has Method;
        // "-> Method(VALUE)" passes the inspector's one fixed argument (a child path: that object).
        static GameObject LoadPrefab(string file)
        {
            var go = new GameObject(Path.GetFileNameWithoutExtension(file), typeof(RectTransform));
            go.m_IsAsset = true;
            var added = new List<Component>();
            var links = new List<string[]>();
            var calls = new List<string[]>();
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.Contains("->")) { calls.Add(line.Split("->", 2).Select(x => x.Trim()).ToArray()); continue; }
                if (line.Contains("=")) { links.Add(line.Split('=', 2).Select(x => x.Trim()).ToArray()); continue; }
                GameObject owner = go;
                string names = line;
                if (line.Contains(":"))
                {
                    owner = Child(go, line.Substring(0, line.IndexOf(':')).Trim());
                    names = line.Substring(line.IndexOf(':') + 1);
                }
                foreach (string name in names.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0))
                {
                    Type t = FindComponentType(name);
                    if (t == null) { Debug.LogError($"Resources: no component class '{name}' for {file}"); continue; }
                    added.Add(owner.GetComponent(t) ?? owner.AddComponent(t));
                }
            }
            foreach (string[] link in links)
            {
                int dot = link[0].LastIndexOf('.');
                GameObject owner = dot < 0 ? go : Child(go, link[0].Substring(0, dot));
                string field = link[0].Substring(dot + 1);
                if (field == "active") { owner.m_ActiveSelf = bool.Parse(link[1]); continue; }
                foreach (Component c in owner.m_Components)
                {
                    System.Reflection.FieldInfo f = FindField(c.GetType(), field);
                    if (f == null) continue;
                    Type ft = f.FieldType;
                    Type et = ft.IsArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
                    if (et != null)
                    {
                        var items = link[1].Split(',').Select(x => Value(go, x.Trim(), et, file)).ToList();
                        if (ft.IsArray) { Array a = Array.CreateInstance(et, items.Count); for (int i = 0; i < a.Length; i++) a.SetValue(items[i], i); f.SetValue(c, a); }
                        else { var l = (System.Collections.IList)Activator.CreateInstance(ft); foreach (object o in items) l.Add(o); f.SetValue(c, l); }
                    }
                    else f.SetValue(c, Value(go, link[1], ft, file));
                    break;
                }
            }
            foreach (Component c in added) Engine.FillSerializedFields(c);
            // "[child/path.]field.event -> Method": a persistent listener calling Method on the component holding field.
            foreach (string[] call in calls)
            {
                int dot = call[0].LastIndexOf('.');
                string fieldPath = call[0].Substring(0, dot), eventName = call[0].Substring(dot + 1);
                int dot2 = fieldPath.LastIndexOf('.');
                GameObject owner = dot2 < 0 ? go : Child(go, fieldPath.Substring(0, dot2));
                string field = fieldPath.Substring(dot2 + 1);
                string argument = null;
                if (call[1].EndsWith(")")) { argument = call[1].Substring(call[1].IndexOf('(') + 1).TrimEnd(')').Trim(); call[1] = call[1].Substring(0, call[1].IndexOf('(')).Trim(); }
                GameObject objectArgument = argument != null && argument.Length > 0 ? go.transform.Find(argument)?.gameObject : null;
                bool done = false;
                foreach (Component c in owner.m_Components)
                {
                    System.Reflection.FieldInfo f = FindField(c.GetType(), field);
                    if (f == null || !(f.GetValue(c) is Object ui) || ui == null) continue;
                    if (EventOf(ui, eventName) is UnityEngine.Events.UnityEventBase e) { e.AddPersistentListener(c, call[1], argument, objectArgument); done = true; break; }
                }
                // "child/path.onClick -> Method": the event of a component on that child, calling Method on the nearest component
                // above it (up to the root) that has it.
                if (!done && go.transform.Find(fieldPath) is Transform button)
                {
                    Component target = null;
                    for (Transform up = button.parent; target == null && up != null; up = up == go.transform ? null : up.parent)
                        target = up.gameObject.m_Components.FirstOrDefault(c => c.GetType().GetMethod(call[1], System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) != null);
                    foreach (Component c in button.gameObject.m_Components)
                    {
                        if (target == null || done) break;
                        if (EventOf(c, eventName) is UnityEngine.Events.UnityEventBase e) { e.AddPersistentListener(target, call[1], argument, objectArgument); done = true; }
                    }
                }
                if (!done) Debug.LogError($"Resources: no event '{call[0]}' for {file}");
            }
            return go;
        }

        // A value of a description line: a child of the template, another template or art under Prefab/, or a plain value.
        static object Value(GameObject root, string v, Type t, string file)
        {
            Transform child = v.StartsWith("Prefab/") ? null : root.transform.Find(v);
            // A child path that the description has not declared is made, as the prefab would hold it.
            if (child == null && !v.StartsWith("Prefab/") && (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)))
                child = Child(root, v).transform;
            if (child != null) return t == typeof(GameObject) ? child.gameObject : typeof(Transform).IsAssignableFrom(t) ? child : (object)(child.GetComponent(t) ?? child.gameObject.AddComponent(t));
            if (v.StartsWith("Prefab/"))
            {
                if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
                {
                    GameObject target = Load<GameObject>(v);
                    if (target == null) { Debug.LogError($"Resources: no prefab '{v}' for {file}"); return null; }
                    return t == typeof(GameObject) ? target : typeof(Transform).IsAssignableFrom(t) ? target.transform : (object)target.GetComponent(t);
                }
                return Load(v, t);
            }
            if (t.IsEnum) return Enum.Parse(t, v);
            return Convert.ChangeType(v, t, System.Globalization.CultureInfo.InvariantCulture);
        }

        // A field declared on type or one of its base classes, private ones included.
        static System.Reflection.FieldInfo FindField(Type type, string name)
        {
            System.Reflection.FieldInfo f = null;
            for (Type b = type; f == null && b != null; b = b.BaseType)
                f = b.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            return f;
        }

        // The UnityEvent member (property or field) of that name on o, if any.
        static object EventOf(object o, string name) => o.GetType().GetProperty(name)?.GetValue(o) ?? o.GetType().GetField(name)?.GetValue(o);

        // The child at a slash path under root, made (with its parents) when missing.
        static GameObject Child(GameObject root, string path)
        {
            Transform t = root.transform;
            foreach (string part in path.Split('/'))
            {
                Transform next = t.Find(part);
                if (next == null)
                {
                    next = new GameObject(part, typeof(RectTransform)).transform;
                    next.SetParent(t, false);
                }
                t = next;
            }
            return t.gameObject;
        }

        static Type FindComponentType(string name)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t;
                try { t = asm.GetType(name) ?? asm.GetTypes().FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x)); }
                catch (System.Reflection.ReflectionTypeLoadException) { continue; }
                if (t != null && typeof(Component).IsAssignableFrom(t)) return t;
            }
            return null;
        }

        // Builds the asset a file stands for: a picture gives a Texture2D or Sprite, a sound an AudioClip, text a TextAsset.
        static Object MakeAsset(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            string name = Path.GetFileNameWithoutExtension(file);
            byte[] bytes = File.ReadAllBytes(file);
            bool picture = ext == ".png" || ext == ".jpg" || ext == ".jpeg";
            if (picture && (type == typeof(Sprite)))
            {
                Texture2D tex = MakeTexture(name, bytes);
                Sprite s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                s.name = name;
                return s;
            }
            if (picture) return MakeTexture(name, bytes);
            if (ext == ".wav" || ext == ".mp3" || ext == ".ogg") return new AudioClip { name = name };
            if (ext == ".ttf" || ext == ".otf") return new Font { name = name };
            if (ext == ".mat") return new Material { name = name };
            return new TextAsset(bytes) { name = name };
        }

        static Texture2D MakeTexture(string name, byte[] bytes)
        {
            var tex = new Texture2D(2, 2) { name = name };
            tex.LoadImage(bytes);
            return tex;
        }
    }

    // Stand-in for UnityEngine.TextAsset: a file's bytes and text.
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public byte[] bytes => m_Bytes;
        public string text => System.Text.Encoding.UTF8.GetString(m_Bytes);
        public override string ToString() => text;
    }
}
