using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Designing a room, buying furniture, the shop, the diamond exchange and voting (JOBS C3-C5, D1, G1-G3, G5, G6).
[Collection("engine")]
public class DesignShopVoteTests
{
    static void Meta(World w, string name, string text)
    {
        string dir = Path.Combine(w.Persistent, "UpdateAssets", "Meta");
        Directory.CreateDirectory(dir);
        File.AppendAllText(Path.Combine(dir, name + ".txt"), text);
    }

    // Today's mission list, keyed as the program keys it (the local date of the server time), and its mission rows.
    static void Today(World w, params int[] missions)
    {
        string today = DateTime.Now.ToString("yyyyMMdd");
        Meta(w, "MissionIndex", "a\t" + today + "\t" + string.Join("|", missions) + "\n");
        foreach (int id in missions.Concat(Enumerable.Range(1, 3).Select(i => missions.Max() + i)))
            Meta(w, "Mission", "a\t" + id + "\t" + (id >= 30000 ? id : 1) + "\t1\t0\tback" + id + "\t0\t0\t20240101\t0\t315360000\t20240101\t0\t315360000\t"
                + "1\t0\t0\t0\t0\t0\t0\t0\t" + string.Join("\t", Enumerable.Repeat("0\t0\t0\t0", 3)) + "\t0\n");
    }

    [Fact]
    public void Diamonds_exchange_for_hearts()
    {
        using var w = new World();
        Meta(w, "ShopConvert", "a\t21\t2\t5\t20\t1\n");
        Meta(w, "ShopRecharge", "a\t1\t0.99\t100\t0\tx\t0\tcom.t.d1\tx\tx\t1\n");
        Today(w, 20001);
        w.Main(World.Login());
        // The boot scene's phone SDK object, which the main scene alone does not build.
        new GameObject("ZalreVexAndriodMgr").AddComponent<ZalreVexAndriodMgr>();
        w.Answer("buy_normal", "{\"add\":{\"power\":5,\"stocks\":[]},\"del\":{\"diamond\":20,\"stocks\":[]}}");
        int power = PlayerData.Instance.Heart, diamond = PlayerData.Instance.Diamond;

        Object.FindObjectOfType<FirstUIMgr>().OpenRecharge();
        var r = Object.FindObjectOfType<RechargeMgr>();
        r.OnClickPower(true);
        var cell = r.powerUI.GetComponentInChildren<PowerCell>();
        Assert.Equal(20.ToString("N0"), cell.txtValue1.text);
        cell.OnClick();
        Object.FindObjectOfType<CommonPopupUI>().OnClickConfirm();
        Assert.True(w.Until(() => PlayerData.Instance.Heart == power + 5));
        Assert.Equal(diamond - 20, PlayerData.Instance.Diamond);
        Assert.Equal("{\"value\":1,\"ids\":[\"21\"]}", w.Sent("buy_normal").Single());
    }

    // A work of another player, as vote_works answers it.
    static string Work(long worksId, long userId, int mission) =>
        "{\"works\":{\"worksId\":" + worksId + ",\"userId\":" + userId + ",\"missionId\":" + mission + ",\"score\":80,\"text\":\"\"},"
        + "\"user\":{\"userId\":" + userId + ",\"name\":\"P" + userId + "\",\"head\":\"0\"},\"type\":0}";

    [Fact]
    public void Voting_likes_one_work_then_dislikes_the_next()
    {
        using var w = new World();
        Today(w, 20001);
        // The main screen fetches the first work to vote on as it starts.
        w.Answer("vote_works", Work(501, 2001, 20001));
        w.Main(World.Login());
        Assert.True(w.Until(() => FirstUIMgr.Instance.voteWorks != null));

        Object.FindObjectOfType<FirstUIMgr>().OpenComment();
        var vote = Object.FindObjectOfType<VoteMgr>();
        Assert.NotNull(vote);
        Assert.Single(w.Sent("vote_works"));
        // The answer to a vote is the next work.
        w.Answer("vote_works", Work(502, 2002, 20001));
        vote.OnClickLike();
        Assert.True(w.Until(() => w.Sent("vote_works").Count == 2));
        Assert.Equal("{\"value\":0,\"msg\":\"501:2001:0:20001\",\"missionId\":\"\"}", w.Sent("vote_works")[1]);
        Assert.True(w.Until(() => vote.txtName.text == "P2001"));
        // After the stars and the slide the next work is shown and voted on.
        w.Frames(120);
        w.Answer("vote_works", Work(503, 2003, 20001));
        vote.OnClickUnlike();
        Assert.True(w.Until(() => w.Sent("vote_works").Count == 3));
        Assert.Equal("{\"value\":1,\"msg\":\"502:2002:0:20001\",\"missionId\":\"\"}", w.Sent("vote_works")[2]);
        Assert.True(vote.gameObject.activeInHierarchy);
    }

    // A furniture row: shown in the shop since yesterday, priced in diamonds or coins, with a limit index (0 plain, <101 a condition).
    static void Furniture(World w, int id, int diamond, int gold, int limited = 0, int type = 601)
    {
        string date = DateTime.Now.AddDays(-1).ToString("yyyy-M-d-0-0-0");
        Meta(w, "Furniture", "a\t" + id + "\t" + id + "\tm-" + id + "\t1|1|1\t1\t" + type + "\t1\t1\t1\t1\t1\t" + gold + "\t" + diamond
            + "\t1\t" + gold + "\t" + diamond + "\t" + limited + "\t1\t" + date + "\t0|0|0\t1\n");
        Meta(w, "FurnitureName", "a\t" + id + "\tSofa" + id + "\n");
    }

    static void ShopMeta(World w)
    {
        Meta(w, "FurnitureType", "a\t601\t1\t1\t1\t1\n");
        // Condition 1: player level 1 or above.
        Meta(w, "LimitedCondition", "a\t1\t4\t1\t0\n");
        Furniture(w, 60101, 30, 0);
        Furniture(w, 60102, 0, 0, 1);
    }

    [Fact]
    public void Shop_lists_new_arrivals_and_buys_one()
    {
        using var w = new World();
        ShopMeta(w);
        Today(w, 20001);
        w.Main(World.Login());
        Object.FindObjectOfType<FirstUIMgr>().OpenShop();
        Assert.True(w.Until(() => NewArrivalsView.isInitFinish));
        var item = Object.FindObjectsOfType<ItemScr>().Single(i => i.GetComponentInChildren<Text>().text == "Sofa60101");
        // The list's shown band comes from its top and bottom marks (ShopView.prefab "t", "b").
        Assert.Equal(300, ShopUILoopPlus<System.Collections.Generic.List<FurnitureMeta>>.topImgShowPos - (int)Object.FindObjectOfType<NewArrivalsView>().transform.Find("t").position.y);
        w.Answer("buy_normal", "{\"add\":{\"stocks\":[{\"id\":60101,\"count\":1}]},\"del\":{\"diamond\":30,\"stocks\":[]}}");
        int diamond = PlayerData.Instance.Diamond;
        item.ButtonFunc();
        // The popup's buy panel (the shop panel holds one more of its own).
        var buy = Object.FindObjectsOfType<BuyItemPanelMgr>().Single(b => b.GetComponentInParent<ShopPanelMgr>() == null);
        buy.BuyButton();
        Assert.True(w.Until(() => PlayerData.Instance.GetStock(60101) != null));
        Assert.Equal("{\"value\":0,\"ids\":[\"60101\"]}", w.Sent("buy_normal").Single());
        Assert.Equal(diamond - 30, PlayerData.Instance.Diamond);
    }

    [Fact]
    public void Shop_claims_an_item_whose_condition_is_met()
    {
        using var w = new World();
        ShopMeta(w);
        Today(w, 20001);
        w.Main(World.Login());
        Object.FindObjectOfType<FirstUIMgr>().OpenShop();
        Assert.True(w.Until(() => NewArrivalsView.isInitFinish));
        var item = Object.FindObjectsOfType<ItemScr>().Single(i => i.GetComponentInChildren<Text>().text == "Sofa60102");
        w.Answer("other_reward", "{\"reward\":{\"stocks\":[{\"id\":60102,\"count\":1}]}}");
        item.ButtonFunc();
        Assert.True(w.Until(() => PlayerData.Instance.IsUnlock("60102")));
        Assert.Equal("{\"value\":6,\"msg\":\"60102\",\"missionId\":\"\"}", w.Sent("other_reward").Single());
        Assert.Equal(1, PlayerData.Instance.GetStock(60102).count);
        Assert.Empty(w.Sent("buy_normal"));
    }

    // Mission 20001 asks for one sofa (condition 601) in room r01-0001, whose two slots take sofas or chairs;
    // the sofa 60101 costs 30 diamonds, the chair 60201 5,000 coins. Room and models are bundles on the test server.
    static void Room(World w)
    {
        Meta(w, "MissionIndex", "a\t" + DateTime.Now.ToString("yyyyMMdd") + "\t20001\n");
        // The day's mission and the three bonus missions after it.
        foreach (int id in Enumerable.Range(20001, 4))
            Meta(w, "Mission", "a\t" + id + "\t1\t1\t0\tback" + id + "\t0\t0\t20240101\t0\t315360000\t20240101\t0\t315360000\t1\t1\t1\t0\t0\t1\t0\t0\t"
                + (id == 20001 ? "1\t601\t0|0\t101:102" : "0\t0\t0\t0") + "\t0\t0\t0\t0\t0\t0\t0\t0\t0\n");
        Meta(w, "Prize", "a\t1\t0\t100\t0\t0\t0\t0\t0\t0\t0\t0\t0\n");
        Meta(w, "TypeIcon", "a 1 r01-0001 1 1 101 0 601|602 0 102 0 601|602 0\n");
        Meta(w, "FurnitureType", "a\t601\t1\t1\t1\t1\na\t602\t1\t1\t1\t2\n");
        Furniture(w, 60101, 30, 0);
        Furniture(w, 60201, 0, 5000, 0, 602);
        Bundle(w, "House/r01-0001");
        Bundle(w, "Furniture/m-3d-60101");
        Bundle(w, "Furniture/m-3d-60201");
    }

    // A bundle file: the names of the assets it holds.
    static void Bundle(World w, string path)
    {
        string file = Path.Combine(w.Data, "files", path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, Path.GetFileName(path) + "\n");
    }

    // Picks today's mission from the main screen's carousel and enters its room.
    static ShopViewCore Design(World w, bool fromCarousel = true)
    {
        if (fromCarousel)
        {
            ScrewImageCtrl.instance.AddScrewImage();
            w.Frames(2);
            Object.FindObjectOfType<ScrewImageMgr>().ToTaskList();
        }
        MissionItem item = null;
        Assert.True(w.Until(() => (item = Object.FindObjectOfType<MissionItem>()) != null));
        item.OnClickDesign();
        ShopViewCore view = null;
        Assert.True(w.Until(() => (view = Object.FindObjectOfType<ShopViewMgr>()) != null && view.slotDic != null && view.slotDic[102].bubble != null
            && view.transform.localScale == Vector3.one));
        return view;
    }

    static ModelGrid Cell(int id) => Object.FindObjectsOfType<ModelGrid>().Single(g => g.meta.FurnitureId == id);

    static void Place(World w, ShopViewCore view, int slot, int id)
    {
        // A tap on the slot's bubble selects it; then a tap on the furniture's cell places it.
        if (view.CurrentSlot != slot) view.slotDic[slot].bubble.OnButtonClick();
        Cell(id).OnPlace();
        Assert.True(w.Until(() => view.slotDic[slot].furnitureMeta?.FurnitureId == id && view.slotDic[slot].furnitureGo != null && !view.shopViewModel.IsLoading()));
        w.Frames(2);
    }

    [Fact(Skip = "Needs: the engine stand-in to give serialized [Serializable] class fields an instance as Unity does (ModelGrid.meta of pooled cells, ModelList.cs:284); FeaturedActControl in the main scene (ShopViewCore.cs:949); reopening after BackScene stops in MainUI.MoveFullPanelHide (MainUI.cs:792) on a destroyed page")]
    public void Design_places_moves_removes_filters_and_keeps_a_draft()
    {
        using var w = new World();
        Room(w);
        var login = World.Login();
        login.stocks = new[] { new StockBean { id = 60101, count = 1 } };
        w.Main(login);
        var view = Design(w);
        Assert.EndsWith("(0/2)", view.txtFinish.text);

        // A chair does not meet the sofa need; the sofa in its place does.
        Place(w, view, 101, 60201);
        Assert.EndsWith("(1/2)", view.txtFinish.text);
        Place(w, view, 101, 60101);
        Assert.EndsWith("(2/2)", view.txtFinish.text);
        Assert.Same(view.btnFinish, view.imgFinish.sprite);
        // Moved to the other slot, then removed.
        Place(w, view, 102, 60101);
        view.SelectSlot(101);
        Cell(60101).OnRemove();
        w.Frames(2);
        Assert.Null(view.slotDic[101].furnitureMeta);
        Assert.EndsWith("(2/2)", view.txtFinish.text);
        // The need's button filters the list to its furniture type.
        view.OnClickNeed1();
        w.Frames(2);
        // (a blank cell, id 0, pads the owned row)
        Assert.Equal(new[] { 60101, 0 }, Object.FindObjectsOfType<ModelGrid>().Where(g => g.gameObject.activeInHierarchy).Select(g => g.meta.FurnitureId).ToArray());

        // Leaving keeps the draft, and the room comes back with it.
        view.OnBack();
        Assert.True(w.Until(() => Object.FindObjectOfType<ShopViewMgr>() == null));
        Assert.Contains("{\"index\":102,\"modelId\":60101}", File.ReadAllText(Path.Combine(w.Persistent, "DesignStateSave")));
        // Back on the mission list, the same mission is entered again.
        view = Design(w, false);
        Assert.True(w.Until(() => view.slotDic[102].furnitureGo != null));
        Assert.Null(view.slotDic[101].furnitureGo);
    }
}
