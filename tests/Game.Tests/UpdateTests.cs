using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[Collection("engine")]
public class UpdateTests
{
    /// <summary>
    /// The hotfix replaces ChangeStarLike.Init and stores its first argument in the Lua global
    /// patched, so the test can read back what Init received. The finally block removes it again,
    /// because the Lua env outlives this test on the persistent object.
    /// </summary>
    const string Patch = "xlua.hotfix('ChangeStarLike', 'Init', function(self, t, like) patched = t end)";

    // A manifest of one Script/ entry with its MD5 and size, as the update build writes it.
    static string Manifest(string version, byte[] script)
    {
        // Lowercase hex, two characters per byte, so a 16-byte MD5 gives 32 characters.
        string md5 = string.Concat(MD5.HashData(script).Select(b => b.ToString("x2")));
        return "{\"Version\":\"" + version + "\",\"Assets\":[{\"FileName\":\"Script/patch.lua\",\"Md5\":\"" + md5 + "\",\"FileSize\":" + script.Length + ",\"FileSize2\":0}]}";
    }

    /// <summary>
    /// Only smallUpdate and newVersion vary between tests; every other flag stays off.
    /// </summary>
    static string Check(bool small, string version) =>
        "{\"bigUpdate\":false,\"mustUpdate\":false,\"smallUpdate\":" + (small ? "true" : "false") + ",\"newPath\":false,\"path\":\"\",\"newVersion\":\"" + version + "\",\"apk\":\"\",\"type\":0,\"enCDN\":false,\"enZIP\":false,\"enCHK\":false}";

    // The Lua env lives on the boot scene's persistent object; then the Login scene starts the check.
    static List<UpdateStatus> OpenLogin()
    {
        Engine.Build(() => Object.DontDestroyOnLoad(new GameObject("GameGlobal").AddComponent<LuaGlobal>().gameObject));
        Scenes.RegisterAll();
        SceneManager.LoadScene("Login");
        var seen = new List<UpdateStatus>();
        // The list keeps statuses in the order they are raised, and the tests compare that order
        // exactly.
        Object.FindObjectOfType<UpdateMgr>().UpdateStatusEvent += (s, info) => seen.Add(s);
        return seen;
    }

    static ChangeStarLike Star()
    {
        ChangeStarLike star = null;
        Engine.Build(() => { star = new GameObject("star").AddComponent<ChangeStarLike>(); Engine.FillSerializedFields(star); });
        return star;
    }

    [Fact]
    public void A_small_update_downloads_the_script_and_runs_it()
    {
        using var w = new World();
        byte[] script = Encoding.UTF8.GetBytes(Patch);
        string dir = Path.Combine(w.Data, "files", "Update1171", "StreamingAssets");
        Directory.CreateDirectory(Path.Combine(dir, "Script"));
        File.WriteAllText(Path.Combine(dir, "Project.manifest"), Manifest("1.17.1", script));
        File.WriteAllBytes(Path.Combine(dir, "Script", "patch.lua"), script);
        w.Answer("check_update", Check(true, "1.17.1"));
        List<UpdateStatus> seen = OpenLogin();
        try
        {
            // This wait is longer than in the no-update test because a download and an unzip run
            // before NONE.
            Assert.True(w.Until(() => seen.Contains(UpdateStatus.NONE), 1200));
            Assert.Equal(new[] { UpdateStatus.INFO, UpdateStatus.SMALL, UpdateStatus.UNZIP, UpdateStatus.NONE }, seen);
            // Before the update the client reports 1.17.0; after it, NetWork.version is 1.17.1.
            Assert.Contains("\"clientVes\":\"1.17.0\"", w.Sent("check_update").Single());
            // The cache went into UpdateAssets: the next launch starts from the new manifest.
            Assert.Equal(script, File.ReadAllBytes(Path.Combine(w.Persistent, "UpdateAssets", "Script", "patch.lua")));
            Assert.Contains("1.17.1", File.ReadAllText(Path.Combine(w.Persistent, "UpdateAssets", "Project.manifest")));
            // The cache folder is gone once its contents have moved into UpdateAssets.
            Assert.False(Directory.Exists(Path.Combine(w.Persistent, "CacheAssets")));
            Assert.Equal("1.17.1", NetWork.Instance.version);

            Star().Init(2.5f, false);
            // 2.5 is exact as a float, so the Lua number compares equal to the double 2.5.
            Assert.Equal(2.5, LuaGlobal.Instance.LuaEnv.DoString("return patched")[0]);
        }
        finally
        {
            // Null-conditional, because the test may fail before LuaGlobal exists.
            LuaGlobal.Instance?.LuaEnv.DoString("xlua.hotfix('ChangeStarLike', 'Init', nil)");
        }
    }

    [Fact]
    public void With_no_update_the_script_kept_from_an_earlier_update_runs_and_login_starts()
    {
        using var w = new World();
        string kept = Path.Combine(w.Persistent, "UpdateAssets");
        Directory.CreateDirectory(Path.Combine(kept, "Script"));
        byte[] script = Encoding.UTF8.GetBytes("patched = 'kept'");
        File.WriteAllBytes(Path.Combine(kept, "Script", "patch.lua"), script);
        File.WriteAllText(Path.Combine(kept, "Project.manifest"), Manifest("1.17.1", script));
        w.Answer("check_update", Check(false, "1.17.1"));
        List<UpdateStatus> seen = OpenLogin();

        Assert.True(w.Until(() => seen.Contains(UpdateStatus.NONE), 600));
        // Without smallUpdate, neither SMALL nor UNZIP is raised.
        Assert.Equal(new[] { UpdateStatus.INFO, UpdateStatus.NONE }, seen);
        // The kept manifest's version, not the built-in one, is what the client reports.
        Assert.Contains("\"clientVes\":\"1.17.1\"", w.Sent("check_update").Single());
        Assert.Equal("kept", LuaGlobal.Instance.LuaEnv.DoString("return patched")[0]);
        // StartLogin: the first launch shows the user agreement.
        Assert.True(w.Until(() => Object.FindObjectOfType<UserAgreementMgr>() != null, 300));
    }
}
