using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static World;

[Collection("engine")]
public class WorksFlowersTests
{
    static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    // A design of the player as info_feed packs it: "worksId:userId:time:missionId:worth:text:type:score".
    static string Feed(long worksId) =>
        $"{{\"worksId\":{worksId},\"like\":0,\"reply\":0,\"share\":0,\"all\":0,\"liked\":0,\"good\":0,\"bad\":0,\"info\":\"{worksId}:1001:{Now - worksId}:20001:10:cm9vbQ==:1:80\"}}";

    [Fact]
    public void Works_wall_opens_on_my_designs_and_pages_back()
    {
        using var w = new World();
        var login = World.Login();
        login.account.works = 12;
        // Newest first, as the server lists them: design 12 down to design 1.
        w.Answer("info_feed", "{\"index\":1,\"feeds\":[" + string.Join(",", Enumerable.Range(1, 12).Reverse().Select(i => Feed(700 + i))) + "],\"accounts\":[]}");
        w.Main(login);

        Press(Object.FindObjectOfType<FirstUIMgr>(), "RightPanel/Design");
        GameLevelMgr wall = null;
        Assert.True(w.Until(() => (wall = Object.FindObjectOfType<GameLevelMgr>()) != null && wall.gameLevelSlider.txtPage.text == "3"));
        Assert.Contains("\"value\":1,\"msg\":\"1001:0:0\"", w.Sent("info_feed")[0]);
        // 12 designs: the page of slots 13-18 (empty, to fill next) shows first.
        Assert.Equal("3", wall.gameLevelSlider.txtPageMax.text);

        Press(wall, "gameLevelSlider/btnLeft");
        Assert.True(w.Until(() => wall.gameLevelSlider.txtPage.text == "2"));
        var slots = wall.GetComponentsInChildren<WorksCell>().Where(c => c.Num >= 7 && c.Num <= 12).ToList();
        Assert.Equal(6, slots.Count);
        Assert.All(slots, c => Assert.False(c.transform.Find("emptyGo").gameObject.activeSelf));
        // A tap on a design opens its card.
        Press(slots.Single(c => c.Num == 12), "photo");
        Assert.NotNull(Object.FindObjectOfType<WorksInfoMgr>());
    }

    // Today's designs 20001 and 20002 (rows for the date of now, as MissionPanelMgr keys them) and the three bonus ones after them;
    // each pays 100 coins and has its room type r01 (type icon 1).
    static void Today(World w)
    {
        Meta(w, "MissionIndex.txt", "a\t" + DateTime.Now.ToString("yyyyMMdd") + "\t20001|20002\n");
        Meta(w, "Mission.txt", string.Concat(Enumerable.Range(20001, 5).Select(id => "a\t" + id + "\t1\t0\t0\tback\t0\t0\t20240101\t0\t315360000\t20240101\t0\t315360000\t"
            + "1\t1\t1\t0\t0\t1\t0\t0\t" + string.Join("\t", Enumerable.Repeat("0\t0\t0\t0", 3)) + "\t0\n")));
        Meta(w, "Prize.txt", "a\t1\t0\t100\t0\t0\t0\t0\t0\t0\t0\t0\t0\n");
        Meta(w, "TypeIcon.txt", "a 1 r01-0001 1 0\n");
    }

    [Fact]
    public void Todays_missions_open_from_the_carousel()
    {
        using var w = new World();
        Today(w);
        w.Main(World.Login());

        Press(Object.FindObjectOfType<ScrewImageMgr>(), "mask");
        MissionItem[] items = null;
        Assert.True(w.Until(() => (items = Object.FindObjectsOfType<MissionItem>()).Length == 3));
        Assert.Equal(new[] { 20001, 20002, 20003 }, items.Select(i => i.MissionId).OrderBy(x => x).ToArray());
        Assert.Equal("+100", items[0].transform.Find("gold/txtGold").GetComponent<Text>().text);
    }

    [Fact]
    public void With_no_mission_running_today_the_carousel_opens_an_empty_list()
    {
        using var w = new World();
        // Today's list names only mission 20001, whose one day ran in 2024.
        Meta(w, "MissionIndex.txt", "a\t" + DateTime.Now.ToString("yyyyMMdd") + "\t20001\n");
        Meta(w, "Mission.txt", "a\t20001\t1\t0\t0\tback\t0\t0\t20240101\t0\t86400\t20240101\t0\t86400\t"
            + "1\t1\t1\t0\t0\t1\t0\t0\t" + string.Join("\t", Enumerable.Repeat("0\t0\t0\t0", 3)) + "\t0\n");
        // No event missions: the shipped ones name shipped missions, which this row replaces.
        Meta(w, "ActivityMission.txt", "");
        w.Main(World.Login());
        // The main screen's manager finished its start and registered itself.
        Assert.NotNull(FirstUIMgr.Instance);

        Press(Object.FindObjectOfType<ScrewImageMgr>(), "mask");
        Assert.True(w.Until(() => Object.FindObjectOfType<MissionPanelMgr>() != null));
        w.Frames(20);
        Assert.Empty(Object.FindObjectsOfType<MissionItem>());
    }

    [Fact]
    public void A_weekly_mission_card_shows_its_series_prizes_and_steps()
    {
        using var w = new World();
        // Today's list holds the shipped weekly mission 20101 (series 101: 1,000 coins, 20 diamonds, then the bed); the bonus
        // missions after it are 20102, 20103 and one more.
        Meta(w, "MissionIndex.txt", "a\t" + DateTime.Now.ToString("yyyyMMdd") + "\t20101\n");
        Meta(w, "Mission.txt", File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "Meta", "Mission.txt")));
        Append(w, "Mission.txt", "m\t20104\t1\t0\t1\tr01-0001\t10\t15041\t20240101\t0\t315360000\t20240101\t0\t315360000\t1\t2\t0\t1002\t1\t7\t0\t1\t0\t0\t0|0\t0:0\t0\t0\t0|0\t0:0\t0\t0\t0|0\t0:0\t0\n");
        w.Main(World.Login());

        Press(Object.FindObjectOfType<ScrewImageMgr>(), "mask");
        MissionItem card = null;
        Assert.True(w.Until(() => (card = Object.FindObjectsOfType<MissionItem>().FirstOrDefault(i => i.MissionId == 20101)) != null));
        Assert.Equal(new[] { "Coins", "Diamonds", "Bed" }, Enumerable.Range(0, 3).Select(i => card.transform.Find("Weekly/Prize" + i + "/txtName").GetComponent<Text>().text).ToArray());
        Assert.Equal("1", card.transform.Find("Weekly/Step0/txtNum").GetComponent<Text>().text);
    }

    // Flower 900001 is the only one on show; the others of the catalogue's 170 are not active.
    static void Flowers(World w)
    {
        string row(int i) => $"a\t{900001 + i}\tn\tf\t1|1|1\t0\t0\t0\t0\t0\t0\t0\t0\t0\t1\t0\t0\t0\t{(i == 0 ? 1 : 0)}\t2020-1-1-0-0-0\t0|0|0\t{i}\t10\t20\t30\t40\t50\t1\t0";
        Meta(w, "FurnitureFlower.txt", string.Join("\n", Enumerable.Range(0, 170).Select(row)) + "\n");
        Meta(w, "TextFlower.txt", "a\t900001\tNone\tA rose.\tDesign rooms\n");
        Meta(w, "FurnitureName.txt", "a\t900001\tRose\n");
    }

    static T Field<T>(FlowersPanel panel, string name) =>
        (T)typeof(FlowersPanel).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(panel);

    [Fact]
    public void Flowers_open_collect_pieces_sort_upgrade_and_close()
    {
        using var w = new World();
        Flowers(w);
        w.Answer("flower_list", "{\"wait\":0,\"flowers\":[{\"id\":900001,\"star\":1,\"piece\":12,\"redpoint\":1,\"pieceneed\":10}]}");
        w.Main(World.Login());
        // The main screen's flowers button puts the panel on the full-page root; it opens once its list is laid out.
        Press(Object.FindObjectOfType<FirstUIMgr>(), "RightPanel/Flowers");
        FlowersPanel panel = null;
        Assert.True(w.Until(() => (panel = Object.FindObjectOfType<FlowersPanel>()) != null && Field<Text>(panel, "unlockProgress").text == "1 / 1"));

        // The pieces are ready (state 0): the answer's envelope carries two pieces of the rose, and the timer starts again.
        w.Answer("flower_countdown", "{\"state\":0,\"wait\":3600}");
        w.Envelope("flower_countdown", "{\"pieces\":[{\"id\":900001,\"count\":2}]}");
        Press(panel, "timeBtn");
        FlowerFragment notice = null;
        Assert.True(w.Until(() => (notice = Object.FindObjectOfType<FlowerFragment>()) != null));
        Assert.Equal("+2", notice.transform.Find("txtCount").GetComponent<Text>().text);
        Assert.Equal("Rose", notice.transform.Find("txtName").GetComponent<Text>().text);
        var item = panel.GetComponentInChildren<FlowerPanelItem>();
        Assert.Equal("14 / 10", item.transform.Find("proTxt").GetComponent<Text>().text);
        Assert.False(Field<Button>(panel, "timeButton").interactable);

        // Star order.
        Press(panel, "orderBtn");
        Assert.Equal("order_star", Field<Image>(panel, "orderBtn").sprite.name);

        // 14 pieces of 10: the cell's detail upgrades the flower to two stars.
        w.Answer("flower_upgrade", "{\"state\":0,\"flower\":{\"id\":900001,\"star\":2,\"piece\":4,\"redpoint\":0,\"pieceneed\":20},\"reward\":{\"stocks\":[]}}");
        Press(item, "OnClick");
        FlowerDetail detail = null;
        Assert.True(w.Until(() => (detail = panel.GetComponentInChildren<FlowerDetail>()) != null));
        w.Frames(3);
        Press(detail, "upgrade");
        Assert.True(w.Until(() => item.transform.Find("proTxt").GetComponent<Text>().text == "4 / 20"));
        Assert.Contains("\"value\":900001", w.Sent("flower_upgrade")[0]);
        Press(detail, "close");
        Assert.True(w.Until(() => detail == null));

        // Closing keeps the star order for next time.
        Press(panel, "closePanel");
        Assert.True(w.Until(() => panel == null));
        Assert.Equal(1, PlayerPrefs.GetInt("FlowerSort"));
    }

    // Careers 1-6 (Carrer.txt): each titled "Career n" (text 3000n), six furniture pieces; career 4 points at its second piece first.
    static void Careers(World w)
    {
        Meta(w, "Carrer.txt", string.Concat(Enumerable.Range(1, 6).Select(id => $"a\t{id}\t{3000 + id}\tcareer{id}\tbrief{id}\t"
            + string.Join("|", Enumerable.Range(0, 6).Select(j => 100000 + id * 10 + j)) + "\t1|1|1|1|1|1\t3|3|3|3|3|3\t1|1|1|1|1|1\t"
            + (id == 4 ? "2|1|3|4|5|6" : "1|2|3|4|5|6") + "\n")));
        Meta(w, "TextContent.txt", "a\t11347\tNext: \n" + string.Concat(Enumerable.Range(1, 6).Select(id => $"a\t{3000 + id}\tCareer {id}\n")));
    }

    [Fact]
    public void Collection_book_plays_the_earned_items_and_unlocks_the_next_title()
    {
        using var w = new World();
        Careers(w);
        // Chapter 2 with all five items earned; the answer's envelope holds the honor flags.
        w.Answer("info_honor", "{\"honorId\":2,\"current\":[3,3,3,3,3],\"target\":[3,3,3,3,3],\"showView\":\"\"}");
        w.Envelope("info_honor", "{\"honor\":\"101\"}");
        w.Main(World.Login());

        // The main screen's collection button puts the book on the full-page root; it asks for its state in Start.
        Press(MainUI.Instance.firstUIMgr, "RightPanel/Collection");
        var book = Object.FindObjectOfType<CollectionMgr>();
        Assert.True(w.Until(() => w.Sent("info_honor").Count == 1 && book.transform.localScale == Vector3.one && !MainUI.Instance.shadeGo.activeSelf));
        Assert.Contains("\"value\":0", w.Sent("info_honor")[0]);
        Assert.True(MainUI.Instance.firstUIMgr.collectionRed.activeSelf);

        // Each earned item plays its unlock; then the book asks for the next chapter (3: nothing earned yet).
        w.Answer("info_honor", "{\"honorId\":3,\"current\":[0,0,0,0,0,0],\"target\":[3,3,3,3,3,3],\"showView\":\"\"}");
        Assert.True(w.Until(() => PlayerData.Instance.honorLv == 3));
        Assert.Contains("\"value\":1", w.Sent("info_honor")[1]);
        Assert.Equal("000000", PlayerPrefs.GetString("Collection_1001"));
        Assert.Equal("Next: Career 4", book.transform.Find("NextLevel/titleText").GetComponent<Text>().text);

        // The level-up clip ends (its event calls upgradeFinish): the book turns to chapter 3 and the hand points at its first piece to earn.
        book.upgradeFinish();
        Transform page = book.transform.Find("Scroll View/Viewport/Content/1"), hand = page.Find("hand");
        Assert.True(w.Until(() => hand.gameObject.activeSelf));
        Assert.Equal(page.Find("1").localPosition, hand.localPosition);

        // That piece's progress popup; Go closes it.
        Press(page, "1/Button");
        Transform popup = null;
        Assert.True(w.Until(() => (popup = book.transform.Find("Popup_progress(Clone)")) != null && popup.localScale == Vector3.one));
        Assert.Equal("(0/3)", popup.Find("bg/progress/text").GetComponent<Text>().text);
        Assert.False(hand.gameObject.activeSelf);
        Press(popup, "bg/GOTO");
        Assert.True(w.Until(() => popup == null));
        // The title's note, then the manual (its red dot is cleared on the server) and its close.
        Press(book, "titleImg");
        Assert.True(w.Until(() => Object.FindObjectOfType<CommonPopupUI>() != null));
        Dialog("btnEnter");
        Press(book, "bookObj");
        Assert.True(w.Until(() => (popup = book.transform.Find("Popup_book(Clone)")) != null && w.Sent("info_honor").Count == 3));
        Assert.Contains("\"value\":2", w.Sent("info_honor")[2]);
        w.Frames(40);
        Press(popup, "closePopup");
        Assert.True(w.Until(() => popup == null));
        Press(book, "closePanel");
        Assert.True(w.Until(() => book == null));
    }
}
