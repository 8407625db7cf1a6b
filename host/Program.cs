// The start: Unity's part only. Registers the scenes, loads "Boot", runs frames, then reads commands (call / frames / show / press / type) from stdin or a file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    const int IdleFrames = 150;      // frames without output that count as "waiting for input"
    const int MaxFrames = 20000;

    static readonly CountingWriter s_Out = new CountingWriter(Console.Out);

    public static int Main(string[] args)
    {
        Console.SetOut(s_Out);
        PhoneSdk.SdkBridge.Install();
        Scenes.RegisterAll();
        SceneManager.LoadScene("Boot");
        RunUntilIdle();
        Console.WriteLine("[host] ready, scene " + SceneManager.GetActiveScene().name);

        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            try { Run(line); }
            catch (Exception e) { Console.WriteLine("[host] " + (e.InnerException ?? e).GetType().Name + ": " + (e.InnerException ?? e).Message); }
        }
        return 0;
    }

    static void Run(string line)
    {
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        switch (words[0])
        {
            case "frames":
                if (words.Length > 1) Frames(int.Parse(words[1]));
                else RunUntilIdle();
                break;
            case "call":
                Call(words[1], words.Skip(2).ToArray());
                break;
            case "show":
                Show(words.Length > 1 ? words[1] : null);
                break;
            case "press":
                Press(line.Substring(words[0].Length).Trim());
                break;
            case "type":
                string[] parts = line.Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
                TypeInto(parts[1], parts.Length > 2 ? parts[2] : "");
                break;
            default:
                Console.WriteLine("[host] commands: call Class[N].Method [args] | frames [N] | show [Class[N]] | press path | type path|keyboard text | # comment");
                break;
        }
    }

    // One frame at a time, giving the network's background work a moment.
    static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            Engine.Step();
            Thread.Sleep(1);
        }
    }

    // Runs until the main screen is up or nothing has been printed for a while (the game waits for the user).
    static void RunUntilIdle()
    {
        long last = s_Out.Count;
        int quiet = 0;
        for (int i = 0; i < MaxFrames && quiet < IdleFrames; i++)
        {
            Frames(1);
            if (s_Out.Count != last) { last = s_Out.Count; quiet = 0; }
            else quiet++;
        }
    }

    static void Call(string target, string[] args)
    {
        int dot = target.LastIndexOf('.');
        (string className, int n) = Segment(target.Substring(0, dot));
        Type type = FindType(className);
        string name = target.Substring(dot + 1);
        if (type == null) { Console.WriteLine("[host] no class " + className); return; }
        Component obj = Nth(type, n);
        MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(m => m.Name == name && !m.IsGenericMethodDefinition)
            .FirstOrDefault(m => args.Length <= m.GetParameters().Length && args.Length >= m.GetParameters().Count(p => !p.IsOptional));
        if (method == null) { Console.WriteLine("[host] no method " + target + " taking " + args.Length + " argument(s)"); return; }
        if (obj == null && !method.IsStatic) { Console.WriteLine("[host] no active " + type.Name + "[" + n + "]"); return; }
        ParameterInfo[] ps = method.GetParameters();
        object[] values = ps.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
        object result = method.Invoke(method.IsStatic ? null : obj, values);
        if (method.ReturnType != typeof(void)) Console.WriteLine("[host] " + target + " returned " + (result ?? "null"));
    }

    static object Convert(string arg, Type t)
    {
        if (t == typeof(string)) return arg;
        if (t.IsEnum) return Enum.Parse(t, arg, true);
        return System.Convert.ChangeType(arg, t, CultureInfo.InvariantCulture);
    }

    static Type FindType(string name)
    {
        foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
        {
            Type[] types;
            try { types = asm.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
            Type t = types.FirstOrDefault(x => (x.Name == name || x.FullName == name) && typeof(Component).IsAssignableFrom(x));
            if (t != null) return t;
        }
        return null;
    }

    // A finger on the object at that place: its click handlers (Button, Toggle...), or its nearest parent's, as Unity's event system does.
    static void Press(string path)
    {
        Transform t = Find(path);
        while (t != null && t.GetComponents<IPointerClickHandler>().Length == 0) t = t.parent;
        if (t == null) { Console.WriteLine("[host] nothing to press at " + path); return; }
        if (t.GetComponent<Selectable>() is Selectable s && !(s.IsActive() && s.IsInteractable())) { Console.WriteLine("[host] " + path + " is not interactable"); return; }
        foreach (IPointerClickHandler h in t.GetComponents<IPointerClickHandler>()) h.OnPointerClick(new PointerEventData(EventSystem.current));
    }

    // Typing into the InputField at that place sets its text (its onValueChanged fires); "keyboard" types into the phone keyboard the game opened.
    static void TypeInto(string path, string text)
    {
        if (path == "keyboard")
        {
            if (!PhoneSdk.UnityPlayer.currentActivity.Type(text)) Console.WriteLine("[host] no phone keyboard open");
            return;
        }
        InputField field = Find(path)?.GetComponent<InputField>();
        if (field == null) Console.WriteLine("[host] no input field at " + path);
        else if (!(field.IsActive() && field.IsInteractable())) Console.WriteLine("[host] " + path + " is not interactable");
        else field.text = text;
    }

    // "Name[N]": the N-th (from 0) of that name; "Name" is Name[0].
    static (string, int) Segment(string s)
    {
        int open = s.LastIndexOf('[');
        if (open > 0 && s.EndsWith("]") && int.TryParse(s.Substring(open + 1, s.Length - open - 2), out int n)) return (s.Substring(0, open), n);
        return (s, 0);
    }

    // The N-th active component of the class, in the order `show` prints the hierarchy.
    static Component Nth(Type type, int n) => Walk(Roots()).SelectMany(t => t.GetComponents(type)).ElementAtOrDefault(n);

    static IEnumerable<Transform> Roots() => UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null);

    static IEnumerable<Transform> Active(IEnumerable<Transform> level) => level.Where(t => t.gameObject.activeInHierarchy);

    static IEnumerable<Transform> Walk(IEnumerable<Transform> level) => Active(level).SelectMany(t => new[] { t }.Concat(Walk(t.Cast<Transform>())));

    // The active object at a place as `show` prints it: "Root/Child/Name[N]".
    static Transform Find(string path)
    {
        Transform found = null;
        IEnumerable<Transform> level = Roots();
        foreach (string segment in path.Split('/'))
        {
            (string name, int n) = Segment(segment);
            found = Active(level).Where(t => t.name == name).ElementAtOrDefault(n);
            if (found == null) return null;
            level = found.Cast<Transform>();
        }
        return found;
    }

    // The name as `show` prints it: "Name[N]" where active siblings share it.
    static string Label(Transform t)
    {
        var same = Active(t.parent == null ? Roots() : t.parent.Cast<Transform>()).Where(o => o.name == t.name).ToList();
        return same.Count > 1 ? t.name + "[" + same.IndexOf(t) + "]" : t.name;
    }

    static string PathOf(Transform t) => t.parent == null ? Label(t) : PathOf(t.parent) + "/" + Label(t);

    // The stand-in of the screen: the active hierarchy with the values a player would see (under a class, from its object's full path).
    static void Show(string className)
    {
        if (className == null)
        {
            foreach (Transform root in Roots())
                Print(root, 0, Label(root));
            return;
        }
        (string name, int n) = Segment(className);
        Type type = FindType(name);
        Component c = type != null ? Nth(type, n) : null;
        if (c == null) Console.WriteLine("[host] no active " + className);
        else Print(c.transform, 0, PathOf(c.transform));
    }

    static void Print(Transform t, int depth, string label)
    {
        if (!t.gameObject.activeInHierarchy) return;
        var sb = new StringBuilder(new string(' ', depth * 2)).Append(label);
        foreach (Component c in t.GetComponents<Component>())
        {
            switch (c)
            {
                case Text x: sb.Append(" \"").Append(x.text).Append('"'); break;
                case Toggle x: sb.Append(" [toggle ").Append(x.isOn ? "on" : "off").Append(']'); break;
                case InputField x: sb.Append(" [input \"").Append(x.text).Append("\"]"); break;
                case Image x when x.sprite != null: sb.Append(" [sprite ").Append(x.sprite.name).Append(']'); break;
                case RawImage x when x.texture != null: sb.Append(" [texture ").Append(x.texture.name).Append(']'); break;
            }
        }
        Console.WriteLine(sb.ToString());
        foreach (Transform child in t) Print(child, depth + 1, Label(child));
    }

    // Counts what is written, so that a quiet stretch can be told apart from work in progress.
    sealed class CountingWriter : TextWriter
    {
        readonly TextWriter m_Inner;
        public long Count;
        public CountingWriter(TextWriter inner) { m_Inner = inner; }
        public override Encoding Encoding => m_Inner.Encoding;
        public override void Write(char value) { Count++; m_Inner.Write(value); }
        public override void Write(string value) { Count++; m_Inner.Write(value); }
        public override void WriteLine(string value) { Count++; m_Inner.WriteLine(value); }
        public override void Flush() => m_Inner.Flush();
    }
}
