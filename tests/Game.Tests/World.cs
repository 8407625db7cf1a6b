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
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA", Persistent);
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        server.Start(0, Data);
        Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:" + server.Port);
        NetWork.Instance.serverInfo = "http://127.0.0.1:" + server.Port;
    }

    public string Url => "http://127.0.0.1:" + server.Port;

    public void Answer(string action, string backJson) => File.WriteAllText(Path.Combine(Data, action + ".json"), backJson);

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

    public bool Until(Func<bool> cond, int maxFrames = 600)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (cond()) return true;
            Engine.Step();
            System.Threading.Thread.Sleep(1);
        }
        return cond();
    }

    /// <summary>Signs in with the login answer and builds the main scene as the host does.</summary>
    public void Main(LoginInfoBack login)
    {
        PlayerData.Instance.Init(login);
        Engine.Build(Scenes.BuildMain);
        Frames(5);
    }

    public static LoginInfoBack Login()
    {
        return JsonUtility.FromJson<LoginInfoBack>(
            "{\"account\":{\"userId\":1001,\"fbId\":\"0\",\"name\":\"tester\",\"exp\":150,\"score\":3},"
            + "\"user\":{\"diamond\":120,\"gold\":5000,\"power\":8,\"session\":\"s1\"},"
            + "\"daily\":{},\"stocks\":[],\"friends\":[],\"fbFriends\":[],\"recs\":[],\"items\":[],"
            + "\"acts\":\"\",\"ctrls\":\"\",\"spes\":\"\",\"lims\":\"\",\"rooms\":\"\"}");
    }

    public void Dispose()
    {
        Engine.Reset();
        server.Stop();
    }
}
