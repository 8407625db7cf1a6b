using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static World;

[Collection("engine")]
public class EventsMoreTests
{
    // Events running until 2099 in ActivitySpecial.txt: id, type, price "cents|sku", pic.
    static string Special(int id, int type, string para) => $"a\t{id}\t{type}\t0\t{para}\t1\t20200101\t0\t2000000000\tp\t20991231\t0\t900\t"
        + string.Join("\t", Enumerable.Repeat("0", 16)) + "\tbg\tbtn\n";

    // A player past the guides who has checked in every day (no popups on the main screen).
    static LoginInfoBack Player()
    {
        var login = World.Login();
        login.user.guide = new string('2', 34) + ":" + new string('1', 30) + ":222222:2222222";
        login.user.sign = int.MaxValue;
        return login;
    }

    static bool Msg(World w, string msg, int value) => w.Sent("send_msg").Any(m => m.Contains("\"value\":" + value + ",") && m.Contains("\"" + msg + "\""));

    // The main screen with the phone SDK's object, as the boot scene leaves it.
    static void Start(World w, LoginInfoBack login)
    {
        new GameObject("ZalreVexAndriodMgr").AddComponent<ZalreVexAndriodMgr>();
        w.Main(login);
    }

    // The featured event's button on the main screen, shown again on the way back from a design: today's mission 29001 (room r01-0001),
    // entered from the carousel's mission list and left.
    static ActivityFeaturedMgr OpenFeatured(World w)
    {
        Meta(w, "ActivitySpecial.txt", Special(971, 1005, "999|t.featured"));
        Meta(w, "MissionIndex.txt", "a\t" + DateTime.Now.ToString("yyyyMMdd") + "\t29001\n");
        Meta(w, "Mission.txt", File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "Meta", "Mission.txt")));
        Append(w, "Mission.txt", string.Concat(Enumerable.Range(29001, 4).Select(id => "a\t" + id + "\t1\t0\t0\tback\t0\t0\t20240101\t0\t315360000\t20240101\t0\t315360000\t"
            + "1\t1\t1\t0\t0\t1\t0\t0\t" + string.Join("\t", Enumerable.Repeat("0\t0\t0\t0", 3)) + "\t0\n")));
        Meta(w, "Prize.txt", "a\t1\t0\t100\t0\t0\t0\t0\t0\t0\t0\t0\t0\n");
        Meta(w, "TypeIcon.txt", "a 1 r01-0001 1 0\n");
        Bundle(w, "House/r01-0001");
        Start(w, Player());
        // Hidden until the way back from a room finds the event.
        Assert.False(FeaturedActControl.Instance.transform.Find("buttonGo").gameObject.activeSelf);
        Press(Object.FindObjectOfType<ScrewImageMgr>(), "mask");
        MissionItem item = null;
        Assert.True(w.Until(() => (item = Object.FindObjectOfType<MissionItem>()) != null));
        Press(item, "designBtnGo");
        ShopViewCore view = null;
        Assert.True(w.Until(() => (view = Object.FindObjectOfType<ShopViewMgr>()) != null && view.transform.localScale == Vector3.one));
        Press(view, "backButton");
        var control = FeaturedActControl.Instance;
        Assert.True(control.transform.Find("buttonGo").gameObject.activeSelf);
        Assert.EndsWith("d", control.transform.Find("timeTxt").GetComponent<Text>().text);
        Press(control, "buttonGo");
        var featured = Object.FindObjectOfType<ActivityFeaturedMgr>();
        Assert.True(w.Until(() => Msg(w, "featuredAct", 2)));
        Assert.Equal("US$9.99", featured.transform.Find("enterText").GetComponent<Text>().text);
        return featured;
    }

    [Fact]
    public void Featured_event_opens_and_unpaid_buy_claims_nothing()
    {
        using var w = new World();
        var featured = OpenFeatured(w);
        World.Press(featured, "rawButton");
        Assert.True(w.Until(() => w.Sent("send_error").Any(m => m.Contains("\"id\":929"))));
        Assert.True(Msg(w, "featuredAct", 3));
        Assert.False(featured.transform.Find("shadeGo").gameObject.activeSelf);
        Assert.NotNull(Object.FindObjectOfType<CommonPopupUI>());
        w.Frames(200);
        Assert.Empty(w.Sent("special_reward"));
        Assert.True(FeaturedActControl.Instance.transform.Find("buttonGo").gameObject.activeSelf);
        World.Press(featured, "OnClickClose");
        Assert.True(w.Until(() => Object.FindObjectOfType<ActivityFeaturedMgr>() == null));
    }

    [Fact]
    public void Featured_event_paid_redeems_and_hides_the_button()
    {
        using var w = new World();
        var featured = OpenFeatured(w);
        w.Answer("special_reward", "{\"state\":9527,\"extra\":\"1005:971\",\"reward\":{\"diamond\":80,\"stocks\":[]}}");
        int diamond = PlayerData.Instance.Diamond;
        PhoneSdk.SdkBridge.PayNextAsPaid("ord971");
        World.Press(featured, "rawButton");
        Assert.True(w.Until(() => PlayerData.Instance.Diamond == diamond + 80, 400));
        Assert.StartsWith("{\"value\":971,\"msg\":\"ord971\"", w.Sent("special_reward").Single());
        Assert.True(w.Until(() => Msg(w, "featuredAct", 4)));
        Assert.Equal(1, PlayerData.Instance.actFeaturedOpen);
        Assert.False(FeaturedActControl.Instance.transform.Find("buttonGo").gameObject.activeSelf);
        Assert.True(w.Until(() => Object.FindObjectOfType<AwardsPopupMgr>() != null));
    }

    [Fact]
    public void Theme_pack_unpaid_buy_shows_the_failure()
    {
        using var w = new World();
        Meta(w, "ActivitySpecial.txt", Special(701, 1003, "499|t.theme1") + Special(702, 1003, "999|t.theme2"));
        // No event pack runs (the main screen would open it first).
        Meta(w, "Activity.txt", "");
        // The main screen shows the event by itself, with its "don't show again" toggle (guide flag 4:6).
        var login = Player();
        login.actViewIsOpen = 1;
        login.user.guide = login.user.guide.Substring(0, login.user.guide.Length - 1) + "0";
        Start(w, login);
        ActivityThemeMgr theme = null;
        Assert.True(w.Until(() => (theme = Object.FindObjectOfType<ActivityThemeMgr>()) != null && Msg(w, "activity", 4)));
        Assert.Equal("US$9.99", theme.transform.Find("enterText2").GetComponent<Text>().text);
        World.Press(theme, "checkLabel/checkTog");
        Assert.Equal('1', PlayerData.Instance.guideDate4[6]);
        World.Press(theme, "enterBtnImg2");
        Assert.True(w.Until(() => w.Sent("send_error").Any(m => m.Contains("\"id\":929"))));
        Assert.True(Msg(w, "activity", 6));
        Assert.Contains(w.Sent("send_error"), m => m.Contains("\"id\":801") && m.Contains(":theme2"));
        Assert.False(theme.transform.Find("shadeGo").gameObject.activeSelf);
        Assert.NotNull(Object.FindObjectOfType<CommonPopupUI>());
        w.Frames(200);
        Assert.Empty(w.Sent("special_reward"));
        // Closed for good: the toggle's flag is reported.
        World.Press(theme, "CloseBtn");
        Assert.True(w.Until(() => Msg(w, "activity", 7)));
    }

    // A collection piece (FurnitureCareer.txt, the Furniture.txt columns; type 601) and its model bundle on the test server.
    static void Furniture(World w, int id)
    {
        string date = DateTime.Now.AddDays(-1).ToString("yyyy-M-d-0-0-0");
        Append(w, "FurnitureCareer.txt", "a\t" + id + "\t" + id + "\tm-" + id + "\t1|1|1\t1\t601\t1\t1\t1\t1\t1\t0\t0\t1\t0\t0\t0\t1\t" + date + "\t0|0|0\t1\n");
        Append(w, "FurnitureName.txt", "a\t" + id + "\tSofa" + id + "\n");
        Bundle(w, "Furniture/m-3d-" + id);
    }

    static void Bundle(World w, string path)
    {
        string file = Path.Combine(w.Data, "files", path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, Path.GetFileName(path) + "\n");
    }

    [Fact]
    public void Collection_showroom_loads_its_exhibit_and_saves_it()
    {
        using var w = new World();
        // Chapter 2's pieces are 60101-60106 (Carrer.txt row 2); the player has earned the first.
        Meta(w, "Carrer.txt", string.Concat(Enumerable.Range(1, 6).Select(id => $"a\t{id}\t{3000 + id}\tcareer{id}\tbrief{id}\t"
            + string.Join("|", Enumerable.Range(1, 6).Select(j => 60000 + id * 50 + j)) + "\t1|1|1|1|1|1\t3|3|3|3|3|3\t1|1|1|1|1|1\t1|2|3|4|5|6\n")));
        // The showroom is mission 19998 in room r01-0001 (two slots for type 601).
        Meta(w, "Mission.txt", File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "Meta", "Mission.txt")));
        Append(w, "Mission.txt", "a\t19998\t1\t1\t0\tback\t0\t0\t20240101\t0\t315360000\t20240101\t0\t315360000\t"
            + "1\t0\t0\t0\t0\t0\t0\t0\t" + string.Join("\t", Enumerable.Repeat("0\t0\t0\t0", 3)) + "\t0\n");
        Meta(w, "TypeIcon.txt", "a 1 r01-0001 1 1 101 0 601 0 102 0 601 0\n");
        Meta(w, "FurnitureType.txt", "a\t601\t1\t1\t1\t1\n");
        Furniture(w, 60101);
        Bundle(w, "House/r01-0001");
        w.Answer("info_honor", "{\"honorId\":1,\"current\":[3,0,0,0,0,0],\"target\":[3,3,3,3,3,3],\"showView\":\"\"}");
        w.Envelope("info_honor", "{\"honor\":\"000\"}");
        w.Main(Player());
        // The first piece's unlock has played before.
        PlayerPrefs.SetString("Collection_1001", "100000");
        // The main screen's collection button; the book has slid in when the shade is gone.
        Press(MainUI.Instance.firstUIMgr, "RightPanel/Collection");
        var book = Object.FindObjectOfType<CollectionMgr>();
        Assert.True(w.Until(() => w.Sent("info_honor").Count == 1 && book.transform.localScale == Vector3.one && !MainUI.Instance.shadeGo.activeSelf));
        Assert.Equal(new[] { 60101 }, CollectionMgr.unlocked);

        // The exhibit saved on the server has the sofa in slot 102.
        string exhibit = "{\"target\":[{\"missionAndUserId\":\"19998_r01-0001_1001\",\"saveSlotArray\":[{\"index\":102,\"modelId\":60101}]}]}";
        w.Answer("info_honor", "{\"exhibit\":" + System.Text.Json.JsonSerializer.Serialize(exhibit) + "}");
        // The room button.
        Press(book, "room");
        ShopViewCore view = null;
        Assert.True(w.Until(() => (view = Object.FindObjectOfType<ShopViewFullMgr>()) != null && view.slotDic != null
            && view.slotDic[102].furnitureGo != null && view.transform.localScale == Vector3.one && !view.shade.activeSelf));
        Assert.Contains("\"value\":4", w.Sent("info_honor").Last());
        Assert.Equal(new[] { 60101, 0, 102 }, CollectionMgr.inRoomStock[0]);

        // The list's filter is the popup's own (no second FiltrateMgr on the page).
        Assert.Null(view.transform.Find("Models/filtrateMgr"));
        // The piece moves to slot 101 (each piece stands once); saving sends the showroom's draft.
        Press(view.slotDic[101].bubble, "bubbleTf");
        var piece = Object.FindObjectsOfType<ModelGrid>().Single(g => g.meta?.FurnitureId == 60101);
        Press(piece, "OnPlace");
        Assert.True(w.Until(() => view.slotDic[101].furnitureGo != null && !view.shopViewModel.IsLoading()));
        Assert.Null(view.slotDic[102].furnitureMeta);
        // The piece's details: the book's popup shows it large; its close.
        Press(piece, "detailsBtn");
        Transform detail = null;
        Assert.True(w.Until(() => (detail = MainUI.Instance.fullPanelRoot.Find("FurnitureDetail(Clone)")) != null));
        Assert.Equal("Sofa60101", detail.Find("BackImg/NameText").GetComponent<Text>().text);
        w.Frames(40);
        Press(detail, "closePopup");
        Assert.True(w.Until(() => detail == null));
        Press(view, "Finish");
        Assert.True(w.Until(() => w.Sent("info_honor").Last().Contains("\"value\":3")));
        Assert.Contains("\\\"missionAndUserId\\\":\\\"19998_r01-0001_1001\\\",\\\"saveSlotArray\\\":[{\\\"index\\\":101,\\\"modelId\\\":60101}]", w.Sent("info_honor").Last());
        Assert.True(w.Until(() => Object.FindObjectOfType<ShopViewFullMgr>() == null));
    }
}
