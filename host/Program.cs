// The start: Unity's part only. Registers the scenes, loads "Boot", runs frames, then reads commands (call / frames / show) from stdin or a file.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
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
            default:
                Console.WriteLine("[host] commands: call Class.Method [args] | frames [N] | show [Class] | # comment");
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
        Type type = FindType(target.Substring(0, dot));
        string name = target.Substring(dot + 1);
        if (type == null) { Console.WriteLine("[host] no class " + target.Substring(0, dot)); return; }
        UnityEngine.Object obj = UnityEngine.Object.FindObjectOfType(type);
        MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(m => m.Name == name && !m.IsGenericMethodDefinition)
            .FirstOrDefault(m => args.Length <= m.GetParameters().Length && args.Length >= m.GetParameters().Count(p => !p.IsOptional));
        if (method == null) { Console.WriteLine("[host] no method " + target + " taking " + args.Length + " argument(s)"); return; }
        if (obj == null && !method.IsStatic) { Console.WriteLine("[host] no active " + type.Name); return; }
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

    // The stand-in of the screen: the active hierarchy with the values a player would see.
    static void Show(string className)
    {
        if (className == null)
        {
            foreach (GameObject root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject))
                Print(root.transform, 0);
            return;
        }
        Type type = FindType(className);
        var c = type != null ? UnityEngine.Object.FindObjectOfType(type) as Component : null;
        if (c == null) Console.WriteLine("[host] no active " + className);
        else Print(c.transform, 0);
    }

    static void Print(Transform t, int depth)
    {
        if (!t.gameObject.activeInHierarchy) return;
        var sb = new StringBuilder(new string(' ', depth * 2)).Append(t.name);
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
        foreach (Transform child in t) Print(child, depth + 1);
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
