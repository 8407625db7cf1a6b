using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static World;

[Collection("engine")]
public class PassMailCheckInTests
{
    static string TextOf(Component c, string field) => c.transform.Find(field).GetComponent<Text>().text;

    // Opens the pass from the main screen on a season of three levels, 150 points, level 1's free reward claimed.
    static PassPanelMgr OpenPass(World w)
    {
        // Season 1: started, open until 2099, level cap 3, passes 1 (ordinary) and 2 (advanced).
        Meta(w, "ActivityPass.txt", "a\t1\t3\t20200101\t0\t2000000000\t20991231\t0\t20991231\t0\t1\t2\t1\t0\t0\t1\t1\t0"
            + string.Concat(Enumerable.Repeat("\tp", 16)) + string.Concat(Enumerable.Repeat("\t0", 10)) + "\tenter\n");
        Meta(w, "PassLevel.txt", "a\t1001\t0\t0\t0\t0\t0\t0\na\t1002\t100\t0\t0\t0\t0\t0\na\t1003\t200\t0\t0\t0\t0\t0\n");
        Meta(w, "PassBuy.txt", "a\t1\t0\tapp.pass1\tgoogle.pass1\t0\na\t2\t1\tapp.pass2\tgoogle.pass2\t0\n");
        w.Answer("pass_info", "{\"clover\":7,\"point\":150,\"unlock\":false,\"state1\":[1,0,0],\"state2\":[0,0,0]}");
        w.Main(World.Login());

        UnityEngine.Object.FindObjectOfType<FirstUIMgr>().OnClickOpenPass();
        Assert.True(w.Until(() => UnityEngine.Object.FindObjectOfType<PassPanelMgr>() != null));
        return UnityEngine.Object.FindObjectOfType<PassPanelMgr>();
    }

    [Fact]
    public void Pass_opens_from_the_main_screen_and_lists_its_levels()
    {
        using var w = new World();
        var panel = OpenPass(w);
        Assert.Equal("2", TextOf(panel, "txtLevel"));
        Assert.Equal("150/200", TextOf(panel, "txtPoint"));
        var cells = panel.transform.Find("levelContent").Cast<Transform>().ToArray();
        Assert.Equal(new[] { "1", "2", "3" }, cells.Select(c => TextOf(c, "txtLevel")).ToArray());
        Assert.True(cells[0].Find("freeDoneGo").gameObject.activeSelf);
        Assert.True(cells[2].Find("lockGo").gameObject.activeSelf);
    }

    [Fact]
    public void Pass_purchase_unpaid_shows_the_failure_popup()
    {
        using var w = new World();
        var panel = OpenPass(w);
        // The boot scene's phone SDK object, which the main scene alone does not build.
        new GameObject("ZalreVexAndriodMgr").AddComponent<ZalreVexAndriodMgr>();
        w.Frames(1); // its Start gives it the name the SDK answers to
        panel.OnClickBuy(true);
        Assert.True(w.Until(() => w.Sent("send_error").Any(s => s.Contains("\"id\":929"))));
        Assert.False(panel.transform.Find("shadeGo").gameObject.activeSelf);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<CommonPopupUI>());
        Assert.Empty(w.Sent("pass_reward"));
    }

    [Fact]
    public void Mailbox_lists_mails_claims_a_system_mail_and_deletes_read_ones()
    {
        using var w = new World();
        long sent = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 3600000;
        w.Answer("mail_list", "{\"mails\":[" +
            $"{{\"mailId\":11,\"time\":{sent},\"type\":0,\"state\":1,\"reward\":\"{{\\\"gold\\\":50,\\\"stocks\\\":[]}}\",\"title\":\"Gift\",\"value\":\"0\",\"path\":\"0\",\"text\":\"Thanks\"}}," +
            $"{{\"mailId\":12,\"time\":{sent},\"type\":0,\"state\":1,\"reward\":\"0\",\"title\":\"News\",\"value\":\"0\",\"path\":\"0\",\"text\":\"0\"}}]}}");
        w.Answer("mail_edit", "{\"state\":9527,\"reward\":{\"gold\":50,\"stocks\":[]}}");
        w.Main(World.Login());
        int gold = PlayerData.Instance.Gold;
        // Until the engine stand-in points a serialized RectTransform at the child of its name that the
        // prefab description declares, give the placeholders the LayoutElement that SystemMail.prefab lists.
        foreach (Transform t in MainUI.Instance.GetPopup<SystemMail>().GetComponentsInChildren<Transform>(true))
            if ((t.name == "content" || t.name == "parent") && t.GetComponent<LayoutElement>() == null) t.gameObject.AddComponent<LayoutElement>();
        UnityEngine.Object.FindObjectOfType<FirstUIMgr>().OpenMail();
        Assert.True(w.Until(() => UnityEngine.Object.FindObjectsOfType<MailButtonScr>().Length == 2));
        var first = UnityEngine.Object.FindObjectsOfType<MailButtonScr>().First(b => b.saveBean.mailId == 11);
        Assert.Equal("Gift", TextOf(first, "txtTitle"));

        first.OnClick();
        Assert.True(w.Until(() => PlayerData.Instance.Gold == gold + 50));
        Assert.Contains("\"msg\":\"11\"", w.Sent("mail_edit")[0]);
        Assert.Equal(0, first.saveBean.state);
        Assert.Contains(MainUI.Instance.GetPopup<SystemMail>().GetComponentsInChildren<Text>(true), t => t.text == "Thanks");

        MailSystemMgr.Instance.DeleteBtn();
        UnityEngine.Object.FindObjectOfType<CommonPopupUI>().OnClickConfirm();
        Assert.True(w.Until(() => UnityEngine.Object.FindObjectsOfType<MailButtonScr>().Length == 1));
        Assert.Contains("\"value\":1", w.Sent("mail_edit").Last());
    }

    [Fact]
    public void Checkin_claims_today()
    {
        using var w = new World();
        string rows = string.Concat(Enumerable.Range(1, 31).Select(d => $"a\t{d}\t10\t0\n"));
        Meta(w, "NoticeSign.txt", rows);
        Meta(w, "NoticeSignDouble.txt", rows);
        MetaManager.Instance.Init(true);
        w.Answer("other_reward", "{\"state\":9527,\"reward\":{\"diamond\":10,\"stocks\":[]}}");
        w.Main(World.Login());
        int diamond = PlayerData.Instance.Diamond;

        UnityEngine.Object.FindObjectOfType<FirstUIMgr>().OpenCheckin();
        Assert.True(w.Until(() => UnityEngine.Object.FindObjectsOfType<CheckInRect>().Length > 27));
        int today = NetWork.Instance.SystemTime.Day;
        UnityEngine.Object.FindObjectsOfType<CheckInRect>().First(r => TextOf(r, "txtDay") == today.ToString()).OnClickGet();
        Assert.True(w.Until(() => PlayerData.Instance.GetCheckInGet(today)));
        Assert.Equal(diamond + 10, PlayerData.Instance.Diamond);
        Assert.Contains($"\"value\":1,\"msg\":\"{today}\"", w.Sent("other_reward")[0]);
    }
}
