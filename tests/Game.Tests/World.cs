using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Xunit;

[CollectionDefinition("engine", DisableParallelization = true)]
public class EngineCollection { }

/// <summary>
/// One test's world: a reset engine, fresh persistent data and PlayerPrefs, and a GameServer
/// stand-in on a free loopback port that NetWork talks to.
/// </summary>
public sealed class World : IDisposable
{
    public readonly string Data;
    public readonly string Persistent;
    readonly GameServer.Server server = new GameServer.Server();

    public World()
    {
        string root = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
        Data = Path.Combine(root, "server");
        Persistent = Path.Combine(root, "persistent");
        Directory.CreateDirectory(Data);
        Directory.CreateDirectory(Persistent);
        Settle();
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA", Persistent);
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        server.Start(0, Data);
        Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:" + server.Port);
        NetWork.Instance.serverInfo = "http://127.0.0.1:" + server.Port;
        PhoneSdk.SdkBridge.Install();
        // The shipped url file with this test's server in place of the default port; ResourceURL reads it once.
        Directory.CreateDirectory(Path.Combine(Persistent, "UpdateAssets"));
        File.WriteAllText(Path.Combine(Persistent, "UpdateAssets", "url-android.json"),
            File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "url-android.json")).Replace("http://127.0.0.1:5080", Url));
        typeof(ResourceURL).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
    }

    /// <summary>A file of the host's sample data folder (host/data).</summary>
    public static string Sample(string name)
    {
        var d = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(d.FullName, "Game.sln"))) d = d.Parent;
        return Path.Combine(d.FullName, "host", "data", name);
    }

    public string Url => "http://127.0.0.1:" + server.Port;

    /// <summary>Writes the rows of a Meta table where a downloaded update would put them (read at the next MetaManager.Init).</summary>
    public static void Meta(World w, string name, string text)
    {
        string dir = Path.Combine(w.Persistent, "UpdateAssets", "Meta");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, name), text);
    }

    /// <summary>Adds rows to a Meta table written by Meta.</summary>
    public static void Append(World w, string name, string text)
    {
        string dir = Path.Combine(w.Persistent, "UpdateAssets", "Meta");
        Directory.CreateDirectory(dir);
        File.AppendAllText(Path.Combine(dir, name), text);
    }

    /// <summary>The sample server's start answers (host/data): no update, the start-up notice, the login.</summary>
    public void SampleStart()
    {
        foreach (string action in new[] { "check_update", "system_post", "login" }) Answer(action, File.ReadAllText(Sample(action + ".json")));
    }

    /// <summary>A finger on a button or a tab (its listeners run only if it is active and interactable).</summary>
    public static void Press(object s) => ((UnityEngine.EventSystems.IPointerClickHandler)s).OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));

    /// <summary>A finger on the object at that path under c, as the host's press: its button or toggle, or its nearest parent's.</summary>
    public static void Press(Component c, string path)
    {
        Transform t = c.transform.Find(path);
        Assert.True(t != null && t.gameObject.activeInHierarchy, "nothing shown at " + path);
        while (t.GetComponents<UnityEngine.EventSystems.IPointerClickHandler>().Length == 0) t = t.parent;
        foreach (var h in t.GetComponents<UnityEngine.EventSystems.IPointerClickHandler>()) Press(h);
    }

    /// <summary>A finger on the shared dialog's button: "btnEnter" (OK), "btnConfirm" or "btnCancel".</summary>
    public static void Dialog(string button)
    {
        var ui = UnityEngine.Object.FindObjectOfType<CommonPopupUI>();
        Assert.NotNull(ui);
        Press(typeof(CommonPopupUI).GetField(button).GetValue(ui));
    }

    public void Answer(string action, string backJson) => File.WriteAllText(Path.Combine(Data, action + ".json"), backJson);

    /// <summary>Fields the server adds to the envelope beside back (mail, flower, honor, pieces...).</summary>
    public void Envelope(string action, string json) => File.WriteAllText(Path.Combine(Data, action + ".envelope.json"), json);

    public void State(string action, int state) => File.WriteAllText(Path.Combine(Data, action + ".state"), state.ToString());

    /// <summary>The send JSON of every request NetWork posted for this action, in order.</summary>
    public List<string> Sent(string action)
    {
        string log = Path.Combine(Data, "requests.log");
        if (!File.Exists(log)) return new List<string>();
        return File.ReadAllLines(log).Select(l => l.Split('\t', 2)).Where(p => p[0] == action)
            .Select(p => JsonDocument.Parse(p[1]).RootElement.GetProperty("send").GetString()).ToList();
    }

    public void Frames(int n) => Engine.Run(n);

    /// <summary>Runs frames until cond holds: at least maxFrames, and on a slow machine until 10 s have passed.</summary>
    public bool Until(Func<bool> cond, int maxFrames = 600)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        for (int i = 0; i < maxFrames || clock.ElapsedMilliseconds < 10000; i++)
        {
            if (cond()) return true;
            Engine.Step();
            System.Threading.Thread.Sleep(1);
        }
        return cond();
    }

    /// <summary>Signs in with the login answer and loads the main scene, as LoginMgr does after the Login scene.</summary>
    public void Main(LoginInfoBack login)
    {
        MetaManager.Instance.Init(true);
        Scenes.RegisterAll();
        Engine.Build(() => Scenes.Music());
        PlayerData.Instance.Init(login);
        UnityEngine.SceneManagement.SceneManager.LoadScene("Main");
        Frames(5);
    }

    /// <summary>The sample login answer of host/data.</summary>
    public static LoginInfoBack Login() => JsonUtility.FromJson<LoginInfoBack>(File.ReadAllText(Sample("login.json")));

    // Picture downloads run on worker threads and call back into RemoteTextureManager: let them end
    // before the engine is reset (a test that failed early may have left some running).
    static void Settle()
    {
        var count = typeof(RemoteTextureManager).GetField("threadCount", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (RemoteTextureManager.Instance != null && (int)count.GetValue(RemoteTextureManager.Instance) > 0 && clock.ElapsedMilliseconds < 20000)
        {
            Engine.Step();
            System.Threading.Thread.Sleep(5);
        }
    }

    public void Dispose()
    {
        Settle();
        Engine.Reset();
        server.Stop();
    }
}
