using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static World;

[Collection("engine")]
public class ShopEventsTests
{
    // A player past every guide.
    internal static LoginInfoBack Login()
    {
        var login = World.Login();
        login.user.guide = new string('2', 34) + ":" + new string('1', 30) + ":000000:1111111";
        login.user.level = "0";
        return login;
    }

    // Diamonds pack 1 (100 for 0.99) and the monthly card (goods 7), or the packs given, and one exchange of 10 diamonds for 1000 coins.
    static RechargeMgr Recharge(World w, string packs = "a\t1\t0.99\t100\t0\tx\t0\tcom.t.d1\tx\tx\t1\na\t7\t4.99\t0\t0\tx\t0\tcom.t.card\tx\tx\t9\n")
    {
        Meta(w, "ShopRecharge.txt", packs);
        Meta(w, "ShopConvert.txt", "a\t11\t1\t1000\t10\t1\n");
        w.Main(Login());
        // The boot scene's phone SDK object, which the main scene alone does not build; its Start names it for the phone's answers.
        new GameObject("ZalreVexAndriodMgr").AddComponent<ZalreVexAndriodMgr>();
        w.Frames(2);
        // The main screen's recharge button.
        GameObject.Find("MainCanvas/MainPanel/FirstUI/RightPanel/Recharge").GetComponent<Button>().OnPointerClick(null);
        w.Frames(3);
        return Object.FindObjectOfType<RechargeMgr>();
    }

    [Fact]
    public void Recharge_opens_on_diamonds_and_switches_tabs()
    {
        using var w = new World();
        var r = Recharge(w);
        Assert.True(r.diamondGo.activeSelf);
        Assert.False(r.cardGo.activeSelf);
        Assert.Single(r.diamondUI.GetComponentsInChildren<DiamondCell>());

        // The tab toggles, one on at a time.
        r.togCard.OnPointerClick(null);
        Assert.True(r.cardGo.activeSelf);
        Assert.False(r.diamondGo.activeSelf);
        Assert.False(r.togDiam.isOn);
        Assert.Equal("US$4.99", r.cardUI.txtPrize.text);

        r.togCash.OnPointerClick(null);
        Assert.True(r.cashGo.activeSelf);
        Assert.False(r.togCard.isOn);
        Assert.Equal("1,000 " + TextContentMeta.GetText(11052), r.cashUI.GetComponentInChildren<CashCell>().txtName.text);
        World.Press(r, "OnClickHelp");
        Assert.NotNull(Object.FindObjectOfType<FaqPopupMgr>());
        World.Press(r, "OnClickClose");
        Assert.True(w.Until(() => Object.FindObjectOfType<RechargeMgr>() == null));
    }

    [Fact]
    public void Recharge_shows_the_stores_local_prices_from_its_next_opening()
    {
        using var w = new World();
        Environment.SetEnvironmentVariable("GAME_STORE_PRICES", "com.t.d1=0,99 €;com.t.d3=9,99 €");
        try
        {
            var r = Recharge(w, "a\t1\t0.99\t100\t0\tx\t0\tcom.t.d1\tx\tx\t1\na\t2\t4.99\t500\t0\tx\t0\tcom.t.d2\tx\tx\t2\na\t3\t9.99\t1000\t0\tx\t0\tcom.t.d3\tx\tx\t3\n");
            // The store answers after the list is built: its prices are kept and shown from the next opening.
            Press(r, "OnClickClose");
            Assert.True(w.Until(() => Object.FindObjectOfType<RechargeMgr>() == null));
            Press(Object.FindObjectOfType<FirstUIMgr>(), "RightPanel/Recharge");
            w.Frames(3);
            Assert.Equal(new[] { "0,99 €", "US$4.99", "9,99 €" },
                Object.FindObjectOfType<RechargeMgr>().diamondUI.GetComponentsInChildren<DiamondCell>().Select(c => c.txtValue.text));
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_STORE_PRICES", null);
        }
    }

    [Fact]
    public void Buying_diamonds_unpaid_shows_the_failure_popup()
    {
        using var w = new World();
        var r = Recharge(w);
        World.Press(r.diamondUI.GetComponentInChildren<DiamondCell>(), "OnClick");
        Assert.True(w.Until(() => w.Sent("send_error").Any(s => s.Contains("\"id\":929"))));
        Assert.False(r.diamondUI.shadeGo.activeSelf);
        Assert.NotNull(Object.FindObjectOfType<CommonPopupUI>());
        Assert.Empty(w.Sent("recharge_reward"));
    }

    [Fact]
    public void Buying_diamonds_paid_redeems_the_order()
    {
        using var w = new World();
        var r = Recharge(w);
        w.Answer("recharge_reward", "{\"state\":9527,\"reward\":{\"diamond\":100,\"stocks\":[]}}");
        int diamond = PlayerData.Instance.Diamond;
        PhoneSdk.SdkBridge.PayNextAsPaid("GPA.3301");
        World.Press(r.diamondUI.GetComponentInChildren<DiamondCell>(), "OnClick");
        Assert.True(w.Until(() => PlayerData.Instance.Diamond == diamond + 100));
        Assert.Contains("\"value\":1,\"msg\":\"GPA.3301\"", Assert.Single(w.Sent("recharge_reward")));
        Assert.NotNull(Object.FindObjectOfType<AwardsPopupMgr>());
    }

    [Fact]
    public void Monthly_card_unpaid_buys_nothing()
    {
        using var w = new World();
        var r = Recharge(w);
        r.togCard.OnPointerClick(null);
        World.Press(r.cardUI, "buyGo");
        Assert.True(w.Until(() => w.Sent("send_error").Any(s => s.Contains("\"id\":929"))));
        Assert.False(r.cardUI.shadeGo.activeSelf);
        Assert.Empty(w.Sent("recharge_reward"));
    }

    [Fact]
    public void Diamonds_exchange_for_coins()
    {
        using var w = new World();
        var r = Recharge(w);
        w.Answer("buy_normal", "{\"add\":{\"gold\":1000,\"stocks\":[]},\"del\":{\"diamond\":10,\"stocks\":[]}}");
        int gold = PlayerData.Instance.Gold;
        r.togCash.OnPointerClick(null);
        World.Press(r.cashUI.GetComponentInChildren<CashCell>(), "OnClick");
        World.Dialog("btnConfirm");
        Assert.True(w.Until(() => PlayerData.Instance.Gold == gold + 1000));
        Assert.Contains("\"value\":1", w.Sent("buy_normal")[0]);
        Assert.Contains("\"11\"", w.Sent("buy_normal")[0]);
    }

    [Fact]
    public void Room_event_opens_and_claims_a_reached_tier()
    {
        using var w = new World();
        // Event 501 of type 1004, running until 2099, tiers at 1 and 3 designs.
        Meta(w, "ActivitySpecial.txt", "a\t501\t1004\t0\t1|3\t1|2\t20200101\t0\t2000000000\tp\t20991231\t0\t0\t"
            + string.Join("\t", Enumerable.Repeat("0", 16)) + "\tbg\tbtn\n");
        // No event pack runs (the main screen would open it first).
        Meta(w, "Activity.txt", "");
        var login = Login();
        login.rooms = "2:0000";
        w.Main(login);
        w.Answer("total_reward", "{\"state\":9527,\"reward\":{\"diamond\":5,\"stocks\":[]}}");
        int diamond = PlayerData.Instance.Diamond;

        // The main screen opens the entrance of the running 1004 event, keeping the server's count.
        var first = Object.FindObjectOfType<FirstUIMgr>();
        Assert.True(first.isRoomOpen);
        Assert.Equal(2, PlayerData.Instance.GetRoomCount);
        World.Press(first, "LeftPanel/BtnActTheme/Button");
        var ev = Object.FindObjectOfType<ActivityCumulativeMgr>();
        Assert.NotNull(ev);
        // Only the reached tier's claim button shows.
        Assert.False(ev.transform.Find("Tier1/get").gameObject.activeSelf);
        ev.transform.Find("Tier0/get").GetComponent<Button>().OnPointerClick(null);
        Assert.True(w.Until(() => PlayerData.Instance.GetRoomRecNum(0)));
        Assert.Equal(diamond + 5, PlayerData.Instance.Diamond);
        Assert.Contains("\"value\":0,\"msg\":\"501\"", Assert.Single(w.Sent("total_reward")));
        World.Press(ev, "OnClickClose");
        Assert.True(w.Until(() => Object.FindObjectOfType<ActivityCumulativeMgr>() == null));
    }

    static string B64(string s) => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s));

    static string Chat(long id, string text) =>
        $"{{\"chatId\":{id},\"communityId\":77,\"userId\":2002,\"time\":{1700000000000 + id},\"text\":\"{B64(text)}\",\"fbid\":\"0\",\"name\":\"anna\",\"head\":\"0\",\"frameId\":0}}";

    [Fact]
    public void Community_board_posts_and_shows_the_answers_messages()
    {
        using var w = new World();
        var login = Login();
        login.communityIsOpen = 1;
        w.Main(login);
        // A member (job 2) of club 77 with one message on the board.
        w.Answer("community_info", "{\"job\":2,\"communityBean\":{\"communityId\":77,\"name\":\"" + B64("Club") + "\",\"affiche\":\"" + B64("Hi") + "\",\"tarNum\":20,\"curNum\":3,"
            + "\"proprieter\":{\"userId\":2002,\"name\":\"anna\"}},\"chats\":[" + Chat(1, "hello") + "]}");
        w.Answer("community_chat", "{\"state\":0,\"newChats\":true,\"chats\":[" + Chat(1, "hello") + "," + Chat(2, "welcome") + "]}");

        World.Press(Object.FindObjectOfType<FirstUIMgr>(), "RightPanel/communityIcon");
        CommunityPanelMgr mgr = null;
        Assert.True(w.Until(() => (mgr = Object.FindObjectOfType<CommunityPanelMgr>()) != null));
        // A member opens on the "my club" tab.
        var chat = mgr.GetComponentInChildren<ChatUI>();
        Assert.Equal(new[] { "hello" }, chat.GetComponentsInChildren<ChatCell>().Select(c => c.txtChat.text).ToArray());

        World.Press(chat, "inpPost/OnClickInput");
        chat.transform.Find("inpPost").GetComponent<InputField>().text = " hi all ";
        World.Press(chat, "OnClickPost");
        Assert.True(w.Until(() => chat.GetComponentsInChildren<ChatCell>().Length == 2));
        Assert.Equal(new[] { "hello", "welcome" }, chat.GetComponentsInChildren<ChatCell>().Select(c => c.txtChat.text).OrderBy(t => t).ToArray());
        string post = w.Sent("community_chat").First(s => s.Contains("\"type\":0"));
        Assert.Contains("\"communityId\":77", post);
        Assert.Contains("\"text\":\"" + B64("hi all") + "\"", post);
    }
}
