using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[Collection("engine")]
public class WorksFlowersTests
{
    static void Meta(World w, string name, string text)
    {
        string dir = Path.Combine(w.Persistent, "UpdateAssets", "Meta");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, name), text);
    }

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

        Object.FindObjectOfType<FirstUIMgr>().OpenDesign();
        GameLevelMgr wall = null;
        Assert.True(w.Until(() => (wall = Object.FindObjectOfType<GameLevelMgr>()) != null && wall.gameLevelSlider.txtPage.text == "3"));
        Assert.Contains("\"value\":1,\"msg\":\"1001:0:0\"", w.Sent("info_feed")[0]);
        // 12 designs: the page of slots 13-18 (empty, to fill next) shows first.
        Assert.Equal("3", wall.gameLevelSlider.txtPageMax.text);

        wall.OnClickLeft();
        Assert.True(w.Until(() => wall.gameLevelSlider.txtPage.text == "2"));
        var slots = wall.GetComponentsInChildren<WorksCell>().Where(c => c.Num >= 7 && c.Num <= 12).ToList();
        Assert.Equal(6, slots.Count);
        Assert.All(slots, c => Assert.False(c.transform.Find("emptyGo").gameObject.activeSelf));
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
        // The main screen's carousel, as the program builds it again after a design room.
        ScrewImageCtrl.instance.AddScrewImage();
        w.Frames(2);

        Object.FindObjectOfType<ScrewImageMgr>().ToTaskList();
        MissionItem[] items = null;
        Assert.True(w.Until(() => (items = Object.FindObjectsOfType<MissionItem>()).Length == 3));
        Assert.Equal(new[] { 20001, 20002, 20003 }, items.Select(i => i.MissionId).OrderBy(x => x).ToArray());
        Assert.Equal("+100", items[0].transform.Find("gold/txtGold").GetComponent<Text>().text);
    }

    // Flower 900001 is the only one on show; the others of the catalogue's 170 are not active.
    static void Flowers(World w)
    {
        string row(int i) => $"a\t{900001 + i}\tn\tf\t1|1|1\t0\t0\t0\t0\t0\t0\t0\t0\t0\t1\t0\t0\t0\t{(i == 0 ? 1 : 0)}\t2020-1-1-0-0-0\t0|0|0\t{i}\t10\t20\t30\t40\t50\t1\t0";
        Meta(w, "FurnitureFlower.txt", string.Join("\n", Enumerable.Range(0, 170).Select(row)) + "\n");
        Meta(w, "TextFlower.txt", "a\t900001\tNone\tA rose.\tDesign rooms\n");
        Meta(w, "FurnitureName.txt", "a\t900001\tRose\n");
    }

    [Fact]
    public void Flowers_open_wait_on_the_piece_timer_and_upgrade()
    {
        using var w = new World();
        Flowers(w);
        w.Answer("flower_list", "{\"wait\":0,\"flowers\":[{\"id\":900001,\"star\":1,\"piece\":12,\"redpoint\":1,\"pieceneed\":10}]}");
        w.Main(World.Login());

        // The main screen's flowers entry puts the panel on the full-page root.
        var panel = Object.Instantiate(Resources.Load<GameObject>("Prefab/Flowers/FlowersPanel"), MainUI.Instance.fullPanelRoot).GetComponent<FlowersPanel>();
        panel.gameObject.SetActive(true);
        panel.init(() => { });
        Text progress = (Text)typeof(FlowersPanel).GetField("unlockProgress", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(panel);
        Assert.True(w.Until(() => progress.text == "1 / 1"));
        var item = panel.GetComponentInChildren<FlowerPanelItem>();

        // The timer answers that the pieces are still growing (state 1): the button waits the server's time.
        w.Answer("flower_countdown", "{\"state\":1,\"wait\":3600}");
        panel.clickTimeButton();
        Button timeButton = (Button)typeof(FlowersPanel).GetField("timeButton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(panel);
        Assert.True(w.Until(() => !timeButton.interactable));
        Assert.Single(w.Sent("flower_countdown"));

        // 12 pieces of 10: the detail upgrades the flower to two stars.
        w.Answer("flower_upgrade", "{\"state\":0,\"flower\":{\"id\":900001,\"star\":2,\"piece\":2,\"redpoint\":0,\"pieceneed\":20},\"reward\":{\"stocks\":[]}}");
        item.OnClick();
        FlowerDetail detail = null;
        Assert.True(w.Until(() => (detail = panel.GetComponentInChildren<FlowerDetail>()) != null));
        w.Frames(3);
        detail.upgrade();
        Assert.True(w.Until(() => item.transform.Find("proTxt").GetComponent<Text>().text == "2 / 20"));
        Assert.Contains("\"value\":900001", w.Sent("flower_upgrade")[0]);
    }
}
