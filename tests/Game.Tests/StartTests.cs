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
        World.Press(Object.FindObjectOfType<UserAgreementMgr>(), "OnClickAgree");
        Assert.Equal(1, PlayerPrefs.GetInt("UserAgreement"));

        // The start-up notice shows; closing it signs in through the SDK and sends the login.
        Assert.True(w.Until(() => Object.FindObjectOfType<NoticeMgr>() != null));
        World.Press(Object.FindObjectOfType<NoticeMgr>(), "CloseButtonFunc");
        Assert.True(w.Until(() => Object.FindObjectOfType<FirstUIMgr>() != null, 3000));
        Assert.Contains("local-test-1001", w.Sent("login")[0]);

        FirstUIMgr first = Object.FindObjectOfType<FirstUIMgr>();
        Assert.Equal(2500.ToString("N0"), first.txtGoldCount.text);
        Assert.Equal(180.ToString("N0"), first.txtDiamondCount.text);
        Assert.Equal(LevelPrizeMeta.GetLv(120).ToString(), first.txtLv.text);
    }

    [Fact]
    public void Debug_panel_signs_in_by_id_on_the_server_it_was_set_to()
    {
        using var w = new World();
        w.SampleStart();
        // A test build (the debugMall pref) that has shown the agreement: the panel opens after the start-up notice.
        PlayerPrefs.SetString("debugMall", "1");
        PlayerPrefs.SetInt("UserAgreement", 1);
        Scenes.RegisterAll();
        SceneManager.LoadScene("Login");
        Assert.True(w.Until(() => Object.FindObjectOfType<NoticeMgr>() != null));
        World.Press(Object.FindObjectOfType<NoticeMgr>(), "CloseButtonFunc");
        var tool = Object.FindObjectOfType<DebugTool>();
        Assert.True(w.Until(() => tool.debugPanel.activeSelf));
        // Test server 3, encryption on, user 2002.
        World.Press(tool, "DebugPanel/Server3");
        World.Press(tool, "DebugPanel/Encry");
        tool.input.text = "2002";
        World.Press(tool, "DebugPanel/submitID");
        Assert.True(w.Until(() => w.Sent("login").Count > 0));
        Assert.Contains("\"otherId\":\"2002\"", w.Sent("login")[0]);
        Assert.Equal("3:1", PlayerPrefs.GetString("DebugInfo"));
        Assert.False(tool.servers[0].isOn);
    }
}
