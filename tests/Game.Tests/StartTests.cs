using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[Collection("engine")]
public class StartTests
{

    [Fact]
    public void BootGoesThroughLoginToTheMainScreen()
    {
        using var w = new World();
        Directory.CreateDirectory(Path.Combine(w.Data, "files"));
        File.Copy(World.Sample("files/AssetsPack.tar.gz"), Path.Combine(w.Data, "files", "AssetsPack.tar.gz"));
        w.SampleStart();

        Scenes.RegisterAll();
        SceneManager.LoadScene("Boot");
        // First launch: the pack is fetched and unpacked, then the update check leads to the agreement.
        Assert.True(w.Until(() => Object.FindObjectOfType<UserAgreementMgr>() != null, 3000));
        Assert.True(File.Exists(Path.Combine(w.Persistent, "AssetsPack", "RimBack", "Room1_001.jpg")));
        Assert.Single(w.Sent("check_update"));
        Object.FindObjectOfType<UserAgreementMgr>().OnClickAgree();
        Assert.Equal(1, PlayerPrefs.GetInt("UserAgreement"));

        // The start-up notice shows; closing it signs in through the SDK and sends the login.
        Assert.True(w.Until(() => Object.FindObjectOfType<NoticeMgr>() != null));
        Object.FindObjectOfType<NoticeMgr>().CloseButtonFunc();
        Assert.True(w.Until(() => Object.FindObjectOfType<FirstUIMgr>() != null, 3000));
        Assert.Contains("local-test-1001", w.Sent("login")[0]);

        FirstUIMgr first = Object.FindObjectOfType<FirstUIMgr>();
        Assert.Equal(2500.ToString("N0"), first.txtGoldCount.text);
        Assert.Equal(180.ToString("N0"), first.txtDiamondCount.text);
        Assert.Equal(LevelPrizeMeta.GetLv(120).ToString(), first.txtLv.text);
    }

    [Fact]
    public void Debug_tool_keeps_the_server_and_encryption_it_was_set_to()
    {
        using var w = new World();
        Scenes.RegisterAll();
        SceneManager.LoadScene("Login");
        w.Frames(2);
        // The debug panel: test server 3, encryption on.
        var tool = Object.FindObjectOfType<DebugTool>();
        tool.openDebug();
        tool.servers[3].OnPointerClick(null);
        tool.encry.OnPointerClick(null);
        Assert.Equal("3:1", PlayerPrefs.GetString("DebugInfo"));

        // The next launch shows them as saved.
        SceneManager.LoadScene("Login");
        w.Frames(2);
        tool = Object.FindObjectOfType<DebugTool>();
        Assert.Equal("3:1", PlayerPrefs.GetString("DebugInfo"));
        Assert.True(tool.servers[3].isOn && tool.encry.isOn);
    }
}
