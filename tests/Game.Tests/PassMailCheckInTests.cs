/*
 * Drives the main screen's pass, mailbox and check-in features end to end. Tests write meta
 * tables, set server answers and then press UI elements by path. After each step they wait frames
 * for the result, then check the visible texts, the request bodies the server received and the
 * changes to the player's data. Static helpers build mail and player JSON and open the pass panel
 * or the mailbox. A new World per test keeps the answers and tables from leaking between tests.
 * Scene objects such as the SDK object are added by hand where the flow needs them.
 */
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
    /// <summary>
    /// Looks up a child by its path under the component and reads its Text. A wrong path makes Find
    /// return null, and the next call then throws.
    /// </summary>
    static string TextOf(Component c, string field) => c.transform.Find(field).GetComponent<Text>().text;

    // Opens the pass from the main screen on a season of three levels, 150 points, level 1's free reward claimed.
    static PassPanelMgr OpenPass(World w)
    {
        // Season 1: started, open until 2099, level cap 3, passes 1 (ordinary) and 2 (advanced).
        Meta(w, "ActivityPass.txt", "a\t1\t3\t20200101\t0\t2000000000\t20991231\t0\t20991231\t0\t1\t2\t1\t0\t0\t1\t1\t0"
            + string.Concat(Enumerable.Repeat("\tp", 16)) + string.Concat(Enumerable.Repeat("\t0", 10)) + "\tenter\n");
        // PassLevel thresholds are 0, 100 and 200 points. The 150 points in the answer therefore
        // reach level 2, and the next threshold, 200, becomes the point display's denominator.
        Meta(w, "PassLevel.txt", "a\t1001\t0\t0\t0\t0\t0\t0\na\t1002\t100\t0\t0\t0\t0\t0\na\t1003\t200\t0\t0\t0\t0\t0\n");
        Meta(w, "PassBuy.txt", "a\t1\t0\tapp.pass1\tgoogle.pass1\t0\na\t2\t1\tapp.pass2\tgoogle.pass2\t0\n");
        w.Answer("pass_info", "{\"clover\":7,\"point\":150,\"unlock\":false,\"state1\":[1,0,0],\"state2\":[0,0,0]}");
        // The pass_info answer is set before the main screen opens, because opening the pass
        // fetches it.
        w.Main(World.Login());

        World.Press(FirstUIMgr.Instance, "LeftPanel/BtnPass/Button");
        // The panel appears only after later frames, so the test waits for it instead of finding
        // it right away.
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
        // levelContent has one cell per PassLevel row, in level order.
        var cells = panel.transform.Find("levelContent").Cast<Transform>().ToArray();
        Assert.Equal(new[] { "1", "2", "3" }, cells.Select(c => TextOf(c, "txtLevel")).ToArray());
        // state1's first entry is 1, so level 1 shows its free reward as done.
        Assert.True(cells[0].Find("freeDoneGo").gameObject.activeSelf);
        // Level 3 needs 200 points and the player has 150, so its cell stays locked.
        Assert.True(cells[2].Find("lockGo").gameObject.activeSelf);
        World.Press(panel, "OnClickClose");
        Assert.True(w.Until(() => UnityEngine.Object.FindObjectOfType<PassPanelMgr>() == null));
    }

    [Fact]
    public void Pass_purchase_unpaid_shows_the_failure_popup()
    {
        using var w = new World();
        var panel = OpenPass(w);
        // The boot scene's phone SDK object, which the main scene alone does not build.
        new GameObject("ZalreVexAndriodMgr").AddComponent<ZalreVexAndriodMgr>();
        w.Frames(1); // its Start gives it the name the SDK answers to
        World.Press(panel, "buyGo/Advanced");
        // The test waits until an error report with id 929 is sent. The checks that follow assume
        // the failure has already been handled.
        Assert.True(w.Until(() => w.Sent("send_error").Any(s => s.Contains("\"id\":929"))));
        Assert.False(panel.transform.Find("shadeGo").gameObject.activeSelf);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<CommonPopupUI>());
        Assert.Empty(w.Sent("pass_reward"));
        // The 801 report ends with pass 2, the advanced one, and the current pass level, 2.
        Assert.Contains(w.Sent("send_error"), s => s.Contains("\"id\":801") && s.EndsWith(":2\",\"level\":2}"));
    }

    [Fact]
    public void Pass_upgrade_popup_after_a_reward_goes_to_the_pass()
    {
        using var w = new World();
        // A claim of the room event (501, its first tier reached) whose answer says the pass went from level 2 to 3.
        Meta(w, "Activity.txt", "");
        Meta(w, "ActivitySpecial.txt", "a\t501\t1004\t0\t1|3\t1|2\t20200101\t0\t2000000000\tp\t20991231\t0\t0\t"
            + string.Join("\t", Enumerable.Repeat("0", 16)) + "\tbg\tbtn\n");
        // The claim answer also carries the pass change that the upgrade popup later reads.
        w.Answer("total_reward", "{\"state\":9527,\"showView\":\"2:3\",\"reward\":{\"diamond\":5,\"stocks\":[]}}");
        // This test uses the login from ShopEventsTests instead of World.Login, with its rooms
        // field set before the main scene opens.
        var login = ShopEventsTests.Login();
        login.rooms = "2:0000";
        w.Main(login);
        World.Press(FirstUIMgr.Instance, "LeftPanel/BtnActTheme/Button");
        World.Press(UnityEngine.Object.FindObjectOfType<ActivityCumulativeMgr>(), "Tier0/get");
        AwardsPopupMgr awards = null;
        Assert.True(w.Until(() => (awards = UnityEngine.Object.FindObjectOfType<AwardsPopupMgr>()) != null));
        // The upgrade popup appears only after the awards popup is closed with btnRt.
        World.Press(awards, "btnRt");
        PassUpgradePopup up = null;
        Assert.True(w.Until(() => (up = UnityEngine.Object.FindObjectOfType<PassUpgradePopup>()) != null));
        // The popup shows the new level, the second number in showView.
        Assert.Equal("3", TextOf(up, "txtLevel"));
        World.Press(up, "OnClickGo");
        Assert.True(w.Until(() => w.Sent("send_msg").Any(m => m.Contains("\"value\":2,\"msg\":\"pass\""))));
        // Only one pass_info request goes out across the whole flow.
        Assert.Single(w.Sent("pass_info"));
    }

    // A mail of the mailbox, an hour old (state 1: unread); text is the mail's text (JSON of its own for a questionnaire).
    static string Mail(int id, int type, string title, string value, string text, int state = 1, string reward = "0") =>
        $"{{\"mailId\":{id},\"time\":{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 3600000},\"type\":{type},\"state\":{state},\"reward\":{System.Text.Json.JsonSerializer.Serialize(reward)}," +
        $"\"title\":\"{title}\",\"value\":\"{value}\",\"path\":\"0\",\"text\":{System.Text.Json.JsonSerializer.Serialize(text)}}}";

    static string Player(long id, string name) => $"{{\"userId\":{id},\"name\":\"{name}\",\"head\":\"0\",\"exp\":120,\"value\":240}}";

    // The main screen, then its mail button: the mailbox listing these mails.
    static MailSystemMgr OpenMailbox(World w, params string[] mails)
    {
        // The list answer is set before the mail button is pressed, because the press sends
        // mail_list.
        w.Answer("mail_list", "{\"mails\":[" + string.Join(",", mails) + "]}");
        // Enters the main screen only if no test step has done so already, so tests that log in
        // first keep their own state.
        if (MainUI.Instance == null) w.Main(World.Login());
        World.Press(UnityEngine.Object.FindObjectOfType<FirstUIMgr>(), "LeftPanel/BtnMail/Button");
        // The wait ends once a row exists for every given mail, so the helper must be given the
        // full list the answer holds.
        Assert.True(w.Until(() => UnityEngine.Object.FindObjectsOfType<MailButtonScr>().Length == mails.Length));
        return MailSystemMgr.Instance;
    }

    // The mailbox holding this one mail: its row, pressed.
    static MailButtonScr OpenMail(World w, string mail)
    {
        OpenMailbox(w, mail);
        var row = UnityEngine.Object.FindObjectOfType<MailButtonScr>();
        World.Press(row, "Button");
        return row;
    }

    [Fact]
    public void Mailbox_deletes_read_mails_once_confirmed_and_closes()
    {
        using var w = new World();
        // Mail 11 is already read (state 0) and mail 12 is unread. Only the read one should be
        // removed.
        var box = OpenMailbox(w, Mail(11, 0, "Old", "0", "Read", state: 0), Mail(12, 0, "New", "0", "Unread"));
        World.Press(box, "CloseBtn/DeleteBtn");
        World.Dialog("btnConfirm");
        // The test waits until mail 12 is the only row left.
        Assert.True(w.Until(() => UnityEngine.Object.FindObjectsOfType<MailButtonScr>().Select(r => r.saveBean.mailId).SequenceEqual(new[] { 12 })));
        // The delete goes out as a single mail_edit with value 1 and msg "0".
        Assert.Contains("\"value\":1,\"msg\":\"0\"", w.Sent("mail_edit").Single());
        World.Press(box, "CloseButton");
        Assert.True(w.Until(() => MailSystemMgr.Instance == null));
    }

    [Fact]
    public void System_mail_claims_its_reward_and_shows_its_furniture()
    {
        using var w = new World();
        const string reward = "{\"gold\":50,\"stocks\":[{\"id\":1001,\"count\":2}]}";
        // The same reward JSON is used in the mail and in the claim answer, so the gold checked
        // below comes from the answer.
        w.Answer("mail_edit", "{\"state\":9527,\"reward\":" + reward + "}");
        w.Main(World.Login());
        // Gold is read after login, so only the claim's 50 counts.
        int gold = PlayerData.Instance.Gold;
        var row = OpenMail(w, Mail(11, 0, "Gift", "0", "Thanks", reward: reward));
        Assert.True(w.Until(() => PlayerData.Instance.Gold == gold + 50));
        // The claim names the mail by its id, 11, in msg.
        Assert.Contains("\"msg\":\"11\"", w.Sent("mail_edit").Single());
        // After the claim, the row's mail state is 0.
        Assert.Equal(0, row.saveBean.state);
        var mail = UnityEngine.Object.FindObjectOfType<SystemMail>();
        Assert.Contains(mail.GetComponentsInChildren<Text>(), t => t.text == "Thanks");
        // The furniture's cell, pressed, opens its purchase popup.
        var furniture = mail.GetComponentInChildren<MailModelItem>();
        Assert.Equal("Sofa", TextOf(furniture, "m_text"));
        World.Press(furniture, "Btn");
        Assert.Equal("Sofa", TextOf(UnityEngine.Object.FindObjectOfType<BuyItemPanelMgr>(), "nameText"));
        World.Press(mail, "CloseBtn");
        Assert.True(w.Until(() => UnityEngine.Object.FindObjectOfType<SystemMail>() == null));
    }

    [Fact]
    public void Questionnaire_mail_sends_the_picked_option()
    {
        using var w = new World();
        w.Answer("answer_question", "{\"resultCode\":1}");
        // Type 6 is the questionnaire. The middle option is empty.
        var row = OpenMail(w, Mail(21, 6, "Survey", "0",
            "{\"questionId\":\"q7\",\"type\":1,\"text\":\"Tell us\",\"question\":\"Which room?\",\"options\":[\"Bedroom\",\"\",\"Kitchen\"]}"));
        var mail = UnityEngine.Object.FindObjectOfType<QuestionMail>();
        var options = mail.GetComponentsInChildren<QuestionItem>();
        // Only the two non-empty options get an item.
        Assert.Equal(new[] { "Bedroom", "Kitchen" }, options.Select(o => o.Option));
        World.Press(options[1].GetComponentInChildren<Toggle>());
        World.Press(mail, "sendGo");
        Assert.True(w.Until(() => UnityEngine.Object.FindObjectOfType<CommonPopupUI>() != null));
        // The second listed option: empty options take no place.
        Assert.Contains("\"questionId\":\"q7\",\"type\":1,\"answerText\":\"\",\"answerList\":[\"2\"]", w.Sent("answer_question")[0]);
        World.Dialog("btnEnter");
        // After the answer is sent and the popup confirmed, the row's value is "1".
        Assert.Equal("1", row.saveBean.value);
        Assert.True(w.Until(() => UnityEngine.Object.FindObjectOfType<QuestionMail>() == null));
    }

    [Fact]
    public void Ticket_mail_reply_uploads_its_photo_and_is_sent()
    {
        using var w = new World();
        File.WriteAllText(Path.Combine(w.Data, "upload_report.txt"), "true");
        w.Answer("trace_send", "{\"state\":0}");
        // A picture file: a PNG header of 64x64.
        string photo = Path.Combine(w.Persistent, "picked.png");
        File.WriteAllBytes(photo, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 64, 0, 0, 0, 64, 8, 2, 0, 0, 0 });
        // The phone SDK's picker returns this file. The finally block clears it so later tests do
        // not pick it.
        PhoneSdk.PhotoPicker.File = photo;
        try
        {
            OpenMail(w, Mail(22, 7, "Your report", "77", "We looked into it"));
            var mail = UnityEngine.Object.FindObjectOfType<TrackingMail>();
            World.Press(mail, "inpReportGo");
            // The assertion needs the typed text to be accepted. That text then appears as info in
            // the report.
            Assert.True(PhoneSdk.UnityPlayer.currentActivity.Type("It happened again"));
            var first = mail.transform.Find("photosGo/photo0").GetComponent<SubmitPhotoItem>();
            Assert.False(mail.transform.Find("photosGo/photo1").gameObject.activeSelf);
            w.Frames(10); // a slot takes no tap in the game's first ten frames
            World.Press(first, "addPhotoGo");
            // A filled slot shows the next one.
            Assert.True(w.Until(() => mail.transform.Find("photosGo/photo1").gameObject.activeSelf));
            // The name is read after the upload, because the report and the upload log both use
            // it.
            string name = first.PhotoName;
            World.Press(mail, "sumbitBtnGo");
            Assert.True(w.Until(() => w.Sent("trace_send").Count == 1));
            // reportId 77 comes from the mail's value. imagefiles holds the uploaded photo's name.
            Assert.Contains($"\"reportId\":77,\"reportBean\":{{\"type\":0,\"device\":\"{SystemInfo.deviceModel}\",\"name\":\"Tester\",\"info\":\"It happened again\",\"imagefiles\":[\"{name}\"]}}", w.Sent("trace_send")[0]);
            // The logged multipart upload uses the photo name with a .jpg extension.
            Assert.Contains($"filename=\"{name}.jpg\"", File.ReadAllText(Path.Combine(w.Data, "requests.log")));
            // The key joins 1001 and the mail id 22, and its value turns 1 once sending finishes.
            Assert.True(w.Until(() => PlayerPrefs.GetInt("1001_22") == 1));
        }
        finally
        {
            PhoneSdk.PhotoPicker.File = null;
        }
    }

    // The vote result of my design on this mission: 70 points (three and a half stars), one top design by anna.
    static string VoteResult(int mission)
    {
        // The works time is one day back (86400000 ms) and the feed one minute back (60000 ms).
        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        string room = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("my room"));
        // The feed's info string repeats the works id 901, author 2002 and the mission, matching
        // the feeds and accounts entries.
        return $"{{\"state\":9527,\"works\":{{\"worksId\":900,\"userId\":1001,\"time\":{now - 86400000},\"missionId\":{mission},\"score\":70}}," +
            $"\"feeds\":[{{\"worksId\":901,\"like\":3,\"liked\":0,\"info\":\"901:2002:{now - 60000}:{mission}:10:{room}:1:80\"}}],\"accounts\":[{Player(2002, "anna")}]}}";
    }

    [Fact]
    public void Vote_result_mail_buys_the_prize_likes_and_opens_a_top_design()
    {
        using var w = new World();
        // Mission 20001: its prize is furniture 1002.
        w.Answer("mail_edit", VoteResult(20001));
        // The purchase answer takes 160 gold away, which the gold check below expects.
        w.Answer("buy_normal", "{\"state\":1,\"add\":{\"stocks\":[]},\"del\":{\"gold\":160}}");
        w.Answer("reply_edit", "{\"state\":1}");
        w.Answer("info_stocks", "{\"stocks\":[{\"id\":1001,\"count\":1}]}");
        // Type 4 is the vote result. Its claim answer is the VoteResult JSON.
        var row = OpenMail(w, Mail(23, 4, "Vote result", "0:0:0", "0"));
        // The screen shows once the room's picture is in (here: none).
        Assert.True(w.Until(() => MailListScr.isPopup == 0));
        var score = UnityEngine.Object.FindObjectOfType<MailScore>();
        Assert.Equal("3.50", TextOf(score, "starsum"));
        // The mailbox row shows the same score as the score screen.
        Assert.Equal("3.50", TextOf(row, "txtScore"));

        int gold = PlayerData.Instance.Gold;
        World.Press(score, "furniture_three/game_Btn");
        // After the purchase, the change button shows in place of the buy button.
        Assert.True(w.Until(() => score.transform.Find("furniture_three/game_BtnChange").gameObject.activeSelf));
        // The purchase names the mail id 23 with value 4.
        Assert.Contains("\"value\":4,\"ids\":[\"23\"]", w.Sent("buy_normal")[0]);
        // The 160 comes from the del part of the buy_normal answer.
        Assert.Equal(gold - 160, PlayerData.Instance.Gold);

        World.Press(score, "TOPDesignsPrefab/design0/like");
        // The like is confirmed through the cached works 901, whose liked turns 1.
        Assert.True(w.Until(() => DataCache.Instance.GetWorks(901).liked == 1));
        // A like is sent as reply_edit type 7, naming works 901 and its author 2002.
        Assert.Contains("\"worksId\":901,\"replyId\":0,\"authorId\":2002,\"subId\":0,\"subAuthorId\":0,\"type\":7", w.Sent("reply_edit")[0]);

        // The top design's picture opens it with its furniture; it is shared.
        World.Press(score, "TOPDesignsPrefab/design0");
        Assert.True(w.Until(() => UnityEngine.Object.FindObjectOfType<ModelXiangqing>() != null));
        // Opening the design asks for the furniture of works 901.
        Assert.Contains("\"msg\":\"901\"", w.Sent("info_stocks")[0]);
        var design = UnityEngine.Object.FindObjectOfType<MailDesign>();
        Assert.Equal("anna", TextOf(design, "text_name"));
        // As in the pass purchase test, the SDK object must exist before Share is pressed.
        new GameObject("ZalreVexAndriodMgr").AddComponent<ZalreVexAndriodMgr>();
        w.Frames(1); // its Start gives it the name the SDK answers to
        World.Press(design, "Share");
        Assert.True(w.Until(() => w.Sent("reply_edit").Count == 2));
        // Sharing sends a second reply_edit, the same as the like but with type 4.
        Assert.Contains("\"worksId\":901,\"replyId\":0,\"authorId\":2002,\"subId\":0,\"subAuthorId\":0,\"type\":4", w.Sent("reply_edit")[1]);
        // Its furniture opens the purchase popup.
        World.Press(design.GetComponentInChildren<ModelXiangqing>(), "OnClickInfo");
        // The furniture comes from the info_stocks answer, stock 1001.
        Assert.Equal("Sofa", TextOf(UnityEngine.Object.FindObjectOfType<BuyItemPanelMgr>(), "nameText"));
    }

    [Fact]
    public void Vote_result_mail_of_a_full_screen_room_shows_its_score_and_opens_a_top_design()
    {
        using var w = new World();
        // Mission 20010's room is scene 30001: the full-screen score and design screens.
        w.Answer("mail_edit", VoteResult(20010));
        w.Answer("info_stocks", "{\"stocks\":[{\"id\":1001,\"count\":1}]}");
        OpenMail(w, Mail(24, 4, "Vote result", "0:0:0", "0"));
        // The same VoteResult is used with mission 20010, so the full-screen classes replace
        // MailScore and MailDesign.
        Assert.True(w.Until(() => MailListScr.isPopup == 0));
        var score = UnityEngine.Object.FindObjectOfType<MailScoreFull>();
        Assert.Equal("3.50", TextOf(score, "starsum"));
        World.Press(score, "TOPDesignsPrefab/design0");
        Assert.True(w.Until(() => UnityEngine.Object.FindObjectOfType<ModelXiangqing>() != null));
        var design = UnityEngine.Object.FindObjectOfType<MailDesignFull>();
        Assert.Equal("anna", TextOf(design, "text_name"));
        // The design screen is closed before the prize button is pressed.
        World.Press(design, "CloseBtn");
        // The prize (furniture 1001) shows its details; the score screen closes.
        World.Press(score, "furniture_three/SeeBtn");
        Assert.Equal("Sofa", TextOf(UnityEngine.Object.FindObjectOfType<BuyItemPanelMgr>(), "nameText"));
        World.Press(score, "BackBtn");
        // Back closes both the score screen and any design screen.
        Assert.True(w.Until(() => UnityEngine.Object.FindObjectOfType<MailScoreFull>() == null && UnityEngine.Object.FindObjectOfType<MailDesignFull>() == null));
    }

    [Fact]
    public void Weekly_end_mail_lists_the_leaderboard_and_gives_its_reward()
    {
        using var w = new World();
        // Contests 3 and 4 (the end mail names the next one).
        Meta(w, "Weekly.txt", "w\t3\t20200101\t0\t604800" + string.Concat(Enumerable.Repeat("\t1\t0\t0", 5)) + "\n"
            + "w\t4\t20200108\t0\t604800" + string.Concat(Enumerable.Repeat("\t1\t0\t0", 5)) + "\n");
        // Three players are given, so there are two rows, one of them half full.
        w.Answer("mail_edit", $"{{\"state\":9527,\"reward\":{{\"gold\":50,\"stocks\":[]}},\"accounts\":[{Player(2002, "anna")},{Player(2003, "bob")},{Player(2004, "cid")}],\"stars\":[]}}");
        w.Main(World.Login());
        int gold = PlayerData.Instance.Gold;
        // Type 13 is the weekly end mail, and its value "3:2" names contest 3.
        OpenMail(w, Mail(25, 13, "Weekly end", "3:2", "0"));
        Assert.True(w.Until(() => UnityEngine.Object.FindObjectOfType<WeekLeaderboard>() != null));
        // Two players a row: the last row's second place is hidden.
        var places = UnityEngine.Object.FindObjectOfType<WeekLeaderboard>().GetComponentsInChildren<WeekItemPrefab>();
        // Places are listed in the order of the accounts array.
        Assert.Equal(new[] { "anna", "bob", "cid" }, places.Select(p => TextOf(p, "nameText")));
        // A divider only between two rows.
        Assert.Equal(new[] { "WeekLeaderboardRow(Clone)", "WeekLeaderboardLine(Clone)", "WeekLeaderboardRow(Clone)" },
            UnityEngine.Object.FindObjectOfType<WeekLeaderboard>().transform.Cast<Transform>().Select(t => t.name));
        // The reward is applied as the mail opens, with no claim press, and the awards popup
        // shows.
        Assert.Equal(gold + 50, PlayerData.Instance.Gold);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<AwardsPopupMgr>());
        World.Press(UnityEngine.Object.FindObjectOfType<MailOfWeekly>(), "closeBtn");
        Assert.True(w.Until(() => UnityEngine.Object.FindObjectOfType<MailOfWeekly>() == null));
    }

    [Fact]
    public void Weekly_reward_mail_shows_the_picture_of_its_rank()
    {
        using var w = new World();
        // The answer has no reward and no accounts, so only the rank picture is checked.
        w.Answer("mail_edit", "{\"state\":0,\"accounts\":[],\"stars\":[]}");
        w.Main(World.Login());
        // Value "50:5" carries place 5, whose picture is checked below.
        OpenMail(w, Mail(24, 12, "Weekly reward", "50:5", "0"));
        WeekJiangli reward = null;
        Assert.True(w.Until(() => (reward = UnityEngine.Object.FindObjectOfType<WeekJiangli>()) != null));
        // Place 5 has the second tier's picture, its loading mark gone once it has loaded; no other mark shows.
        Assert.True(w.Until(() => reward.GetComponentsInChildren<Transform>().Select(t => t.name).SequenceEqual(new[] { "WeekJiangli(Clone)", "two" })));
    }

    [Fact]
    public void Checkin_shows_itself_claims_today_and_closes()
    {
        using var w = new World();
        // One row for each day 1 to 31, each worth 10.
        string rows = string.Concat(Enumerable.Range(1, 31).Select(d => $"a\t{d}\t10\t0\n"));
        Meta(w, "NoticeSign.txt", rows);
        Meta(w, "NoticeSignDouble.txt", rows);
        // Init runs again after the two sign tables are written so they are loaded.
        MetaManager.Instance.Init(true);
        w.Answer("other_reward", "{\"state\":9527,\"reward\":{\"diamond\":10,\"stocks\":[]}}");
        w.Main(World.Login());
        int diamond = PlayerData.Instance.Diamond;

        // Today unclaimed: the main screen shows the check-in by itself.
        Assert.True(w.Until(() => UnityEngine.Object.FindObjectsOfType<CheckInRect>().Length > 27));
        // Today is taken from the server time, the same clock the check-in uses.
        int today = NetWork.Instance.SystemTime.Day;
        World.Press(UnityEngine.Object.FindObjectsOfType<CheckInRect>().First(r => TextOf(r, "txtDay") == today.ToString()), "getGo");
        // The claim is recorded under today's day number.
        Assert.True(w.Until(() => PlayerData.Instance.GetCheckInGet(today)));
        Assert.Equal(diamond + 10, PlayerData.Instance.Diamond);
        // The claim sends value 1 with today's day as msg.
        Assert.Contains($"\"value\":1,\"msg\":\"{today}\"", w.Sent("other_reward")[0]);
        // CloseButtong is the button's name as it stands.
        World.Press(CheckInList.Instance, "CloseButtong");
        Assert.True(w.Until(() => CheckInList.Instance == null));
    }
}
