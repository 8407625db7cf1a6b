using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static World;

[Collection("engine")]
public class MainDailyEventsTests
{
    // Prize 1: 5 diamonds and 100 coins. Task 1 (design once, claimable), task 4 (vote 5 times);
    // chests at 20 and 100 activity. The player has designed once and holds 20 activity.
    static LoginInfoBack Daily(World w)
    {
        Meta(w, "Prize.txt", "a\t1\t5\t100\t0\t0\t0\t0\t0\t0\t0\t0\t0\n");
        Meta(w, "DailyTask.txt", "a\t1\tp\t0\t1\t1\t20\t1\t1\na\t4\tp\t0\t4\t5\t10\t1\t2\n");
        Meta(w, "DailyTaskActivity.txt", "a\t1\t20\t1\t1\na\t2\t100\t1\t2\n");
        var login = World.Login();
        // Four colon-separated groups of flags (34, 30, 6 and 7). This is the same player past the
        // guide as in the event challenge test.
        login.user.guide = new string('2', 34) + ":" + new string('1', 30) + ":222222:2222222";
        login.daily.design = 1;
        login.daily.jump = 20;
        // Every day of the month checked in: no check-in popup on the way back to the main screen.
        login.user.sign = int.MaxValue;
        return login;
    }

    // The phone SDK's object, as the boot scene leaves it.
    static void Sdk() => new GameObject("ZalreVexAndriodMgr").AddComponent<ZalreVexAndriodMgr>();

    static DailyTaskMgr OpenDaily(World w)
    {
        w.Main(Daily(w));
        World.Press(Object.FindObjectOfType<FirstUIMgr>(), "LeftPanel/BtnMission/Button");
        // Two frames let the daily screen build before it is looked up.
        w.Frames(2);
        return Object.FindObjectOfType<DailyTaskMgr>();
    }

    [Fact]
    public void Main_screen_shows_currencies_level_and_red_dots()
    {
        using var w = new World();
        w.Main(Daily(w));
        var first = Object.FindObjectOfType<FirstUIMgr>();
        // Gold is shown with a thousands separator.
        Assert.Equal("2,500", first.txtGoldCount.text);
        Assert.Equal("180", first.txtDiamondCount.text);
        // 120 exp: level 2, a tenth of the way from 100 to 300.
        Assert.Equal("2", first.txtLv.text);
        // Compared to three decimal places: (120 - 100) / (300 - 100) = 0.1 is not exact as a
        // float.
        Assert.Equal(0.1f, first.imgExp.fillAmount, 3);
        // Task 1 and the 20-activity chest are claimable.
        Assert.True(first.imgMisRed.gameObject.activeSelf);
        Assert.False(first.imgActRed.gameObject.activeSelf);
    }

    [Fact]
    public void Main_screen_currency_buttons_open_their_screens()
    {
        using var w = new World();
        w.Main(Daily(w));
        var first = Object.FindObjectOfType<FirstUIMgr>();
        // Stars: what they are; hearts and coins: the shop on their tab; check-in: the month's calendar.
        Press(first, "txtStarCount");
        Assert.Equal(TextContentMeta.GetText(13099), Object.FindObjectOfType<CommonPopupUI>().txtInfo.text);
        // Closes the stars popup before the next press.
        Dialog("btnEnter");
        Press(first, "txtHeart2Count");
        Assert.True(Object.FindObjectOfType<RechargeMgr>().transform.Find("Tabs/Power").GetComponent<Toggle>().isOn);
        Press(first, "txtGoldCount");
        Assert.True(Object.FindObjectOfType<RechargeMgr>().transform.Find("Tabs/Cash").GetComponent<Toggle>().isOn);
        Press(first, "OpenCheckin");
        Assert.NotNull(Object.FindObjectOfType<CheckInList>());
        // Medals: confirmed, the player's designs by level.
        Press(first, "txtMedalCount");
        // Medals ask for confirmation first. The level screen opens only after btnConfirm.
        Dialog("btnConfirm");
        Assert.True(w.Until(() => Object.FindObjectOfType<GameLevelMgr>() != null));
        Assert.StartsWith("{\"value\":1,\"msg\":\"1001:", w.Sent("info_feed").Last());
    }

    [Fact]
    public void Main_screen_red_dots_follow_the_answer_envelope()
    {
        using var w = new World();
        // honor is a string of flags. "100" lights the collection dot, and "000" below turns it
        // out again.
        w.Envelope("mail_list", "{\"mail\":2,\"flower\":1,\"honor\":\"100\"}");
        w.Main(Daily(w));
        var first = Object.FindObjectOfType<FirstUIMgr>();
        // The envelope is only read from an answer to mail_list, so before the mailbox opens the
        // count is not 2 yet.
        Assert.NotEqual("2", first.txtMailCount.text);

        // Any answer carries the red-dot state: here the mailbox's list.
        Press(first, "LeftPanel/BtnMail/Button");
        Assert.True(w.Until(() => first.txtMailCount.text == "2"));
        Assert.True(first.imgMailRed.gameObject.activeSelf);
        Assert.True(first.flowerRed.activeSelf);
        Assert.True(first.collectionRed.activeSelf);

        // The next answer says all is read: the dots go out.
        w.Envelope("mail_list", "{\"mail\":0,\"flower\":0,\"honor\":\"000\"}");
        Press(first, "LeftPanel/BtnMail/Button");
        Assert.True(w.Until(() => first.txtMailCount.text == "0"));
        Assert.False(first.imgMailRed.gameObject.activeSelf || first.flowerRed.activeSelf || first.collectionRed.activeSelf);
    }

    [Fact]
    public void Daily_task_claims_one_and_shows_the_reward()
    {
        using var w = new World();
        var daily = OpenDaily(w);
        // Set up after the screen opens. Only the claim's request needs it.
        w.Answer("other_reward", "{\"state\":20,\"reward\":{\"diamond\":5,\"gold\":100,\"stocks\":[]}}");
        int gold = PlayerData.Instance.Gold;
        var cell = Object.FindObjectsOfType<DailyTaskCell>().Single(c => c.getGo.activeSelf);
        World.Press(cell, "getGo");
        // The reward is applied when the answer arrives, a frame or more later, so the test waits
        // for the gold.
        Assert.True(w.Until(() => PlayerData.Instance.Gold == gold + 100));
        // 2,500 + 100 = 2,600. The main screen's text follows the claim without being reopened.
        Assert.Equal("2,600", MainUI.Instance.firstUIMgr.txtGoldCount.text);
        // value 2 is a task claim, and msg is the claimed task's id, 1.
        Assert.StartsWith("{\"value\":2,\"msg\":\"1\"", w.Sent("other_reward").Single());
        Assert.True(cell.finishGo.activeSelf);
        // The 20 activity held plus task 1's 20 makes 40.
        Assert.Equal(40, PlayerData.Instance.GetActivityNum());
        // The reward popup: one cell a currency, diamonds first.
        var cells = Object.FindObjectOfType<AwardsPopupMgr>().GetComponentsInChildren<AwardsPopupCell>();
        Assert.Equal(2, cells.Length);
        Assert.StartsWith("5 ", cells[0].txtName.text);
    }

    [Fact]
    public void Daily_tasks_claim_all_then_the_activity_chest()
    {
        using var w = new World();
        var daily = OpenDaily(w);
        w.Answer("other_reward", "{\"state\":20,\"reward\":{\"gold\":100,\"stocks\":[]}}");
        int gold = PlayerData.Instance.Gold;
        Assert.True(daily.getAllGo.activeSelf);
        World.Press(daily, "getAllGo");
        Assert.True(w.Until(() => PlayerData.Instance.Gold == gold + 100));
        // Claim all sends -1 where a single claim sends the task id. Only the first other_reward
        // request is checked here.
        Assert.StartsWith("{\"value\":2,\"msg\":\"-1\"", w.Sent("other_reward")[0]);
        // Task 1 and the 20 chest are claimed; 40 activity now, the 100 chest is still out of reach.
        Assert.True(PlayerData.Instance.GetTaskFinish(1));
        Assert.True(PlayerData.Instance.GetActivityFinish(1));
        Assert.Equal(40, PlayerData.Instance.GetActivityNum());
        // No claimable task is left.
        Assert.Equal(0, PlayerData.Instance.TaskCount);
        // Nothing left: its button says why; then the screen closes.
        World.Press(daily, "getNullGo");
        World.Dialog("btnEnter");
        World.Press(daily, "OnClickClose");
        // Unity's == reports a destroyed object as null.
        Assert.True(w.Until(() => daily == null));
    }

    [Fact]
    public void Daily_activity_chest_claims_its_prize()
    {
        using var w = new World();
        OpenDaily(w);
        w.Answer("other_reward", "{\"state\":9527,\"reward\":{\"diamond\":5,\"stocks\":[]}}");
        int diamond = PlayerData.Instance.Diamond;
        // With 20 activity only the 20 chest is reachable. The 100 chest is not.
        var chest = Object.FindObjectsOfType<DailyActivityCell>().Single(c => c.IsGet);
        World.Press(chest, "OnClick");
        Assert.True(w.Until(() => PlayerData.Instance.Diamond == diamond + 5));
        // value 3 is a chest claim, and msg is chest 1, the one at 20 activity.
        Assert.StartsWith("{\"value\":3,\"msg\":\"1\"", w.Sent("other_reward").Single());
        Assert.False(chest.redGo.activeSelf);
        Assert.True(PlayerData.Instance.GetActivityFinish(1));
    }

    [Fact]
    public void Daily_task_goes_to_its_screen_and_closes()
    {
        using var w = new World();
        var daily = OpenDaily(w);
        var vote = Object.FindObjectsOfType<DailyTaskCell>().Single(c => c.gotoGo.activeSelf);
        // Task 4 asks for five votes and none have been cast.
        Assert.Equal("(0/5)", vote.txtProgress.text);
        World.Press(vote, "gotoGo");
        // The screen may be destroyed or only deactivated on the way out. Either passes.
        w.Frames(30);
        Assert.True(daily == null || !daily.gameObject.activeInHierarchy);
        Assert.NotNull(Object.FindObjectOfType<VoteMgr>());
    }

    [Fact]
    public void Notice_board_lists_posts_and_opens_one()
    {
        using var w = new World();
        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // Post 1 started two hours ago, post 2 one hour ago.
        w.Answer("system_post", "{\"posts\":[" +
            $"{{\"postId\":1,\"start\":{now - 7200000},\"title\":\"Sale\",\"text\":\"Half price\"}}," +
            $"{{\"postId\":2,\"start\":{now - 3600000},\"title\":\"Event\",\"text\":\"New rooms\"}}]}}");
        // The sign-in answer's envelope named a post: the board's button shows.
        PlayerData.Instance.noticeTempTime = now;
        w.Main(Daily(w));
        Press(Object.FindObjectOfType<FirstUIMgr>(), "LeftPanel/BtnNotice/Button");
        var notice = Object.FindObjectOfType<NoticeMgr>();
        Assert.True(w.Until(() => notice.GetComponentsInChildren<NoticRect>().Length == 2));
        Assert.StartsWith("{\"value\":1,\"msg\":\"0\"", w.Sent("system_post").Last());
        var slots = notice.GetComponentsInChildren<NoticRect>();
        // The first post opens by itself; the second is unread.
        Assert.True(slots[1].redPointOn);
        Assert.True(MainUI.Instance.firstUIMgr.noticeRed.gameObject.activeSelf);
        // Post1 is the second slot: the names count from 0. Its text, "New rooms", is post 2's.
        Press(notice, "Post1");
        Assert.False(slots[1].redPointOn);
        Assert.False(MainUI.Instance.firstUIMgr.noticeRed.gameObject.activeSelf);
        Assert.Equal("New rooms", notice.transform.Find("content").GetComponent<Text>().text);
        Press(notice, "CloseButtonFunc");
        Assert.True(w.Until(() => Object.FindObjectOfType<NoticeMgr>() == null));
    }

    [Fact]
    public void Help_opens_the_faq_on_its_topic()
    {
        using var w = new World();
        // Two topics with their questions.
        Meta(w, "TextFaq.txt", "a\t10600\t0\tShop\tAbout the shop\t1\na\t10701\t0\tTasks\tAbout tasks\t2\na\t20003\t10600\tPrices\tIn coins\t1\n"
            + "a\t20001\t10701\tDaily\tDo them daily\\nfor chests\t1\na\t20002\t10701\tChests\tOpen at 20\t2\n");
        var daily = OpenDaily(w);
        World.Press(daily, "OnClickHelp");
        var faq = Object.FindObjectOfType<FaqPopupMgr>();
        Assert.NotNull(faq);
        Assert.Equal("Daily", faq.txtTitle.text);
        Assert.Equal("Do them daily\nfor chests", faq.txtInfo.text);
        // The topic's second question, then the other topic (its first question).
        var topics = faq.GetComponentsInChildren<FaqBigTitleCell>();
        // topics[1] is Tasks (10701). Its second question is 20002, "Chests".
        World.Press(topics[1].GetComponentsInChildren<FaqTitleCell>()[1].toggle);
        Assert.Equal("Open at 20", faq.txtInfo.text);
        World.Press(topics[0].toggle);
        Assert.Equal("Prices", faq.txtTitle.text);
        World.Press(faq, "OnClickBack");
        // Back hides the popup; it is not destroyed.
        Assert.False(faq.gameObject.activeSelf);
    }

    // Events running until 2099 in ActivitySpecial.txt: id, type, price "cents|sku", pic.
    static string Special(int id, int type, string para) => $"a\t{id}\t{type}\t0\t{para}\t1\t20200101\t0\t2000000000\tp\t20991231\t0\t900\t"
        + string.Join("\t", Enumerable.Repeat("0", 16)) + "\tbg\tbtn\n";
    [Fact]
    public void Main_screen_return_shows_the_check_in_then_the_theme_event()
    {
        // The first world is disposed before the second starts, so nothing of its main screen is
        // left behind.
        using (var c = new World())
        {
            var unsigned = Daily(c);
            unsigned.user.sign = 0;
            c.Main(unsigned);
            Assert.True(c.Until(() => Object.FindObjectOfType<CheckInList>() != null));
        }
        // Checked in today: the running theme event (two packs) shows once instead.
        using var w = new World();
        Meta(w, "ActivitySpecial.txt", Special(701, 1003, "499|t.theme1") + Special(702, 1003, "999|t.theme2"));
        var login = Daily(w);
        login.actViewIsOpen = 1;
        // Only the guide string's last flag is set to 0 for this run.
        login.user.guide = login.user.guide.Substring(0, login.user.guide.Length - 1) + "0";
        Sdk();
        w.Main(login);
        Assert.True(w.Until(() => Object.FindObjectOfType<ActivityThemeMgr>() != null));
        // The theme event's showing is reported through send_msg as value 4.
        Assert.Contains(w.Sent("send_msg"), m => m.Contains("\"value\":4") && m.Contains("activity"));
        Assert.True(MainUI.Instance.firstUIMgr.isActViewOpen);
    }

    [Fact]
    public void Main_screen_recovers_a_paid_order()
    {
        using var w = new World();
        // The main screen's first answer (the work to vote on) carries a paid order not yet claimed ("type:goodsId:orderId").
        w.Envelope("vote_works", "{\"order\":\"0:7:ord-1\"}");
        w.Answer("recharge_reward", "{\"state\":9527,\"reward\":{\"diamond\":100,\"stocks\":[]}}");
        int diamond = World.Login().user.diamond;
        w.Main(Daily(w));
        Assert.True(w.Until(() => PlayerData.Instance.Diamond == diamond + 100));
        // value is the goodsId, 7, and msg is the orderId, from "0:7:ord-1".
        Assert.StartsWith("{\"value\":7,\"msg\":\"ord-1\"", w.Sent("recharge_reward").Single());
        // One report naming the order is sent once it is claimed. A second follows when the reward
        // popup closes.
        Assert.True(w.Until(() => w.Sent("send_error").Any(m => m.Contains("\"id\":803") && m.Contains("ord-1"))));
        Press(Object.FindObjectOfType<AwardsPopupMgr>(), "btnRt");
        Assert.True(w.Until(() => w.Sent("send_error").Any(m => m.Contains("\"id\":804"))));
        // Closing the popup does not claim the order a second time.
        Assert.Single(w.Sent("recharge_reward"));
    }

    [Fact]
    public void Event_pack_claims_the_cumulative_reward()
    {
        using var w = new World();
        // Event 801 of type 102: tiers at $5 and $10; the player has put in $5.
        Meta(w, "Activity.txt", "1\t801\t102\t500|1000\t1\t20200101\t0\t2000000000\tp1|p2\n");
        var login = Daily(w);
        login.acts = "102:0|500";
        Sdk();
        w.Main(login);
        w.Answer("total_reward", "{\"state\":9527,\"reward\":{\"gold\":300,\"stocks\":[]}}");
        int gold = PlayerData.Instance.Gold;
        var first = Object.FindObjectOfType<FirstUIMgr>();
        // The main screen opens the running event's entrance.
        Assert.True(first.isActivityOpen);
        World.Press(first, "LeftPanel/BtnActTheme/Button");
        var pack = Object.FindObjectOfType<ActivityMgr>();
        Assert.Equal("$5/5.00", pack.transform.Find("coinNum").GetComponent<Text>().text);
        World.Press(pack, "PanelTwo/ReceiveButton");
        Assert.True(w.Until(() => PlayerData.Instance.Gold == gold + 300));
        // value 0 with the event's id as msg.
        Assert.StartsWith("{\"value\":0,\"msg\":\"801\"", w.Sent("total_reward").Single());
        // One tier claimed, and the accrued amount drops back to 0.
        Assert.Equal(1, PlayerData.Instance.GetActivitySum);
        Assert.Equal(0, PlayerData.Instance.GetAccruingCoin);
        // The next tier ($10) is not reached: its button goes to the diamonds.
        World.Press(pack, "PanelTwo/PurchaseButton");
        Assert.True(w.Until(() => Object.FindObjectOfType<RechargeMgr>() != null));
        World.Press(pack, "OnClickClose");
        Assert.True(w.Until(() => Object.FindObjectOfType<ActivityMgr>() == null));
    }

    [Fact]
    public void Daily_gift_unpaid_claims_nothing()
    {
        using var w = new World();
        Meta(w, "ActivitySpecial.txt", Special(901, 1001, "199|t.gift"));
        var login = Daily(w);
        login.spes = DateTimeOffset.UtcNow.AddHours(-1).ToUnixTimeMilliseconds() + ":0";
        Sdk();
        w.Main(login);
        World.Press(FirstUIMgr.Instance, "LeftPanel/BtnGift/Button");
        var gift = Object.FindObjectOfType<ActivitySpecialMgr>();
        // The price "199" is in cents and is shown as US$1.99.
        Assert.Equal("US$1.99", gift.transform.Find("enterText").GetComponent<Text>().text);
        World.Press(gift, "OnClickBuy");
        Assert.True(w.Until(() => w.Sent("send_error").Any(m => m.Contains("\"id\":929"))));
        // A failed payment lifts the shade that blocked the screen.
        Assert.False(gift.transform.Find("shadeGo").gameObject.activeSelf);
        // The failure notice has no callback of its own: its button still closes it.
        var notice = Object.FindObjectOfType<CommonPopupUI>();
        World.Dialog("btnEnter");
        Assert.False(notice.gameObject.activeSelf);
        // Enough frames for a claim, if any were coming, to have been sent.
        w.Frames(200);
        Assert.Empty(w.Sent("special_reward"));
        Assert.Equal(0, PlayerData.Instance.SpecReceiveNum);
        World.Press(gift, "CloseBtn");
        Assert.True(w.Until(() => Object.FindObjectOfType<ActivitySpecialMgr>() == null));
    }

    [Fact]
    public void Limited_offer_paid_redeems_its_reward()
    {
        using var w = new World();
        Meta(w, "ActivitySpecial.txt", Special(951, 1002, "499|t.limit"));
        var login = Daily(w);
        login.lims = "1:" + DateTimeOffset.UtcNow.AddHours(-1).ToUnixTimeMilliseconds() + ":0";
        Sdk();
        w.Main(login);
        w.Answer("special_reward", "{\"state\":9527,\"reward\":{\"diamond\":60,\"stocks\":[]}}");
        int diamond = PlayerData.Instance.Diamond;
        World.Press(FirstUIMgr.Instance, "LeftPanel/BtnLimit/Button");
        var offer = Object.FindObjectOfType<ActivityLimitMgr>();
        // Set before the press, so the purchase that press starts comes back paid as ord951.
        PhoneSdk.SdkBridge.PayNextAsPaid("ord951");
        World.Press(offer, "enterBtnImg");
        // A longer wait than the default, for the payment round trip.
        Assert.True(w.Until(() => PlayerData.Instance.Diamond == diamond + 60, 400));
        // value is the offer's id, 951, and msg is the order id.
        Assert.StartsWith("{\"value\":951,\"msg\":\"ord951\"", w.Sent("special_reward").Single());
        Assert.Equal(1, PlayerData.Instance.LimitReceiveNum);
        Assert.True(w.Until(() => Object.FindObjectOfType<AwardsPopupMgr>() != null));
    }

    [Fact]
    public void Event_challenge_levels_open_show_a_level_and_claim_their_prize()
    {
        using var w = new World();
        // The shipped event 601 (its three levels are missions 20101-20103), for a player past its guide who has checked in today.
        var login = World.Login();
        login.user.guide = new string('2', 34) + ":" + new string('1', 30) + ":222222:2222222";
        login.user.sign = int.MaxValue;
        w.Main(login);
        w.Answer("other_reward", "{\"state\":9527,\"reward\":{\"power\":5,\"stocks\":[]}}");
        int heart = PlayerData.Instance.Heart;
        World.Press(FirstUIMgr.Instance, "LeftPanel/BtnActMission/Button");
        var levels = Object.FindObjectOfType<RoomActivityPopupMgr>().GetComponentsInChildren<RoomActivityItem>();
        Assert.Equal(3, levels.Length);
        // Opening the levels claims the event's prize without a press.
        Assert.True(w.Until(() => PlayerData.Instance.Heart == heart + 5));
        Assert.StartsWith("{\"value\":8,", w.Sent("other_reward").Single());
        Assert.True(w.Until(() => Object.FindObjectOfType<AwardsPopupMgr>() != null));
        // The first level's details: mission 20101 pays 500 coins, a lamp at four stars.
        World.Press(levels[0], "OnClickInfo");
        var info = Object.FindObjectOfType<RoomInfoPopupMgr>();
        Assert.Equal("+500", info.transform.Find("txtGold").GetComponent<Text>().text);
        Assert.Equal("Lamp", info.transform.Find("prize4/name").GetComponent<Text>().text);
        // The level's play opens its room.
        World.Press(levels[0], "designBtnGo");
        Assert.True(w.Until(() => Object.FindObjectOfType<ShopViewCore>() != null));
    }
}
