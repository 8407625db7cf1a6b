using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Designing a room, buying furniture, the shop, the diamond exchange and voting.
[Collection("engine")]
public class DesignShopVoteTests
{
    static void Meta(World w, string name, string text) => World.Append(w, name + ".txt", text);

    // Today's mission list, keyed as the program keys it (the local date of the server time), and its mission rows.
    static void Today(World w, params int[] missions)
    {
        string today = DateTime.Now.ToString("yyyyMMdd");
        Meta(w, "MissionIndex", "a\t" + today + "\t" + string.Join("|", missions) + "\n");
        // No event missions: the shipped ones name shipped missions, which these rows replace.
        Meta(w, "ActivityMission", "");
        foreach (int id in missions.Concat(Enumerable.Range(1, 3).Select(i => missions.Max() + i)))
            Meta(w, "Mission", "a\t" + id + "\t" + (id >= 30000 ? id : 1) + "\t1\t0\tback" + id + "\t0\t0\t20240101\t0\t315360000\t20240101\t0\t315360000\t"
                + "1\t0\t0\t0\t0\t0\t0\t0\t" + string.Join("\t", Enumerable.Repeat("0\t0\t0\t0", 3)) + "\t0\n");
    }

    // A button of the main screen's right column.
    static void Press(string name) => GameObject.Find("MainCanvas/MainPanel/FirstUI/RightPanel/" + name).GetComponent<Button>().OnPointerClick(null);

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

        Press("Recharge");
        var r = Object.FindObjectOfType<RechargeMgr>();
        r.togPower.OnPointerClick(null);
        var cell = r.powerUI.GetComponentInChildren<PowerCell>();
        Assert.Equal(20.ToString("N0"), cell.txtValue1.text);
        World.Press(cell, "OnClick");
        World.Dialog("btnConfirm");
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

        Press("Vote");
        var vote = Object.FindObjectOfType<VoteMgr>();
        Assert.NotNull(vote);
        Assert.Single(w.Sent("vote_works"));
        // The answer to a vote is the next work.
        w.Answer("vote_works", Work(502, 2002, 20001));
        World.Press(vote, "showBtn/canBtn/OnClickLike");
        Assert.True(w.Until(() => w.Sent("vote_works").Count == 2));
        Assert.Equal("{\"value\":0,\"msg\":\"501:2001:0:20001\",\"missionId\":\"\"}", w.Sent("vote_works")[1]);
        Assert.True(w.Until(() => vote.txtName.text == "P2001"));
        // After the stars and the slide the next work is shown and voted on.
        w.Frames(120);
        w.Answer("vote_works", Work(503, 2003, 20001));
        World.Press(vote, "showBtn/canBtn/OnClickUnlike");
        Assert.True(w.Until(() => w.Sent("vote_works").Count == 3));
        Assert.Equal("{\"value\":1,\"msg\":\"502:2002:0:20001\",\"missionId\":\"\"}", w.Sent("vote_works")[2]);
        Assert.True(vote.gameObject.activeInHierarchy);
    }

    // A furniture row: shown in the shop since yesterday, priced in diamonds or coins, with a limit index (0 plain, <101 a condition).
    static void Furniture(World w, int id, int diamond, int gold, int limited = 0, int type = 601, int color = 1)
    {
        string date = DateTime.Now.AddDays(-1).ToString("yyyy-M-d-0-0-0");
        Meta(w, "Furniture", "a\t" + id + "\t" + id + "\tm-" + id + "\t1|1|1\t1\t" + type + "\t" + color + "\t1\t1\t1\t1\t" + gold + "\t" + diamond
            + "\t1\t" + gold + "\t" + diamond + "\t" + limited + "\t1\t" + date + "\t0|0|0\t1\n");
        Meta(w, "FurnitureName", "a\t" + id + "\tSofa" + id + "\n");
    }

    static void ShopMeta(World w)
    {
        Meta(w, "FurnitureType", "a\t601\t1\t1\t1\t1\n");
        // Condition 1: player level 1 or above.
        Meta(w, "LimitedCondition", "a\t1\t4\t1\t0\n");
        // No hot items nor theme events: the shipped ones name shipped furniture, which these rows replace.
        Meta(w, "FurnitureHotIndex", "");
        Meta(w, "ActivitySpecial", "");
        Furniture(w, 60101, 30, 0);
        Furniture(w, 60102, 0, 0, 1);
    }

    [Fact]
    public void Shop_lists_new_arrivals_and_buys_one()
    {
        using var w = new World();
        ShopMeta(w);
        Today(w, 20001);
        // The first-run pack's thumbnail is no picture; the server's is a 64x64 JPEG, downloaded in its place.
        Directory.CreateDirectory(Path.Combine(w.Persistent, "AssetsPack", "FurnitureSmall"));
        File.WriteAllText(Path.Combine(w.Persistent, "AssetsPack", "FurnitureSmall", "m-2d-60101.jpg"), "broken");
        Directory.CreateDirectory(Path.Combine(w.Data, "files", "FurnitureSmall"));
        File.WriteAllBytes(Path.Combine(w.Data, "files", "FurnitureSmall", "m-2d-60101.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xC0, 0, 11, 8, 0, 64, 0, 64, 1, 1, 0x11, 0, 0xFF, 0xD9 });
        w.Main(World.Login());
        Press("Shop");
        Assert.True(w.Until(() => NewArrivalsView.isInitFinish));
        var item = Object.FindObjectsOfType<ItemScr>().Single(i => i.GetComponentInChildren<Text>().text == "Sofa60101");
        Assert.True(w.Until(() => item.transform.Find("furnitureTexture").GetComponent<RawImage>().texture?.width == 64));
        Assert.True(File.Exists(Path.Combine(w.Persistent, "FurnitureSmall", "m-2d-60101.jpg")));
        // The list's shown band comes from its top and bottom marks (ShopView.prefab "t", "b").
        Assert.Equal(300, ShopUILoopPlus<System.Collections.Generic.List<FurnitureMeta>>.topImgShowPos - (int)Object.FindObjectOfType<NewArrivalsView>().transform.Find("t").position.y);
        w.Answer("buy_normal", "{\"add\":{\"stocks\":[{\"id\":60101,\"count\":1}]},\"del\":{\"diamond\":30,\"stocks\":[]}}");
        int diamond = PlayerData.Instance.Diamond;
        World.Press(item, "ButtonFunc");
        // The buy popup (the shop's own buy panel stays hidden).
        var buy = Object.FindObjectOfType<BuyItemPanelMgr>();
        World.Press(buy, "Buttons/Buy");
        Assert.True(w.Until(() => PlayerData.Instance.GetStock(60101) != null));
        Assert.Equal("{\"value\":0,\"ids\":[\"60101\"]}", w.Sent("buy_normal").Single());
        Assert.Equal(diamond - 30, PlayerData.Instance.Diamond);
        World.Press(buy, "CloseButton");
        Assert.True(w.Until(() => Object.FindObjectOfType<BuyItemPanelMgr>() == null));
    }

    [Fact]
    public void Shop_by_type_lists_the_furniture_of_the_picked_type()
    {
        using var w = new World();
        ShopMeta(w);
        Meta(w, "FurnitureType", "a\t602\t1\t1\t1\t2\n");
        Furniture(w, 60201, 0, 5000, 0, 602);
        Today(w, 20001);
        w.Main(World.Login());
        Press("Shop");
        var shop = Object.FindObjectOfType<ShopPanelMgr>();
        World.Press(shop, "topBtnType");
        var view = Object.FindObjectOfType<TypeView>();
        string[] Names() => view.GetComponentsInChildren<ItemScr>().Select(i => i.GetComponentInChildren<Text>().text).ToArray();
        Assert.True(w.Until(() => view.GetComponentsInChildren<TypeListButtonScr>().Length == 2 && Names().Length > 0));
        Assert.DoesNotContain("Sofa60201", Names());
        // The second type's tab.
        view.GetComponentsInChildren<TypeListButtonScr>()[1].transform.Find("button").GetComponent<Button>().OnPointerClick(null);
        Assert.Equal(new[] { "Sofa60201" }, Names());
        Assert.Equal(new[] { "type_off", "type_on" }, view.GetComponentsInChildren<TypeListButtonScr>().Select(b => b.transform.Find("typeImg").GetComponent<RawImage>().texture.name));
        // The tab already shown leaves the shade off.
        World.Press(shop, "topBtnType");
        Assert.False(shop.transform.Find("shadeGo").gameObject.activeSelf);
        // The filter, the help, then the shop closed.
        World.Press(view, "searchButton");
        Assert.NotNull(Object.FindObjectOfType<FiltrateMgr>());
        World.Press(shop, "OnClickHelp");
        Assert.NotNull(Object.FindObjectOfType<FaqPopupMgr>());
        World.Press(shop, "OnClickClose");
        Assert.True(w.Until(() => Object.FindObjectOfType<ShopPanelMgr>() == null));
    }

    [Fact]
    public void Shop_claims_an_item_whose_condition_is_met()
    {
        using var w = new World();
        ShopMeta(w);
        Today(w, 20001);
        w.Main(World.Login());
        Press("Shop");
        Assert.True(w.Until(() => NewArrivalsView.isInitFinish));
        var item = Object.FindObjectsOfType<ItemScr>().Single(i => i.GetComponentInChildren<Text>().text == "Sofa60102");
        w.Answer("other_reward", "{\"reward\":{\"stocks\":[{\"id\":60102,\"count\":1}]}}");
        World.Press(item, "ButtonFunc");
        Assert.True(w.Until(() => PlayerData.Instance.IsUnlock("60102")));
        Assert.Equal("{\"value\":6,\"msg\":\"60102\",\"missionId\":\"\"}", w.Sent("other_reward").Single());
        Assert.Equal(1, PlayerData.Instance.GetStock(60102).count);
        Assert.Empty(w.Sent("buy_normal"));
    }

    [Fact]
    public void Not_enough_hearts_to_send_a_design_offers_diamonds_and_the_daily_tasks()
    {
        using var w = new World();
        Room(w);
        var login = World.Login();
        login.user.power = 0;
        login.user.diamond = 0;
        login.stocks = new[] { new StockBean { id = 60101, count = 1 } };
        w.Main(login);
        // The boot scene's phone SDK object, which the main scene alone does not build.
        new GameObject("ZalreVexAndriodMgr").AddComponent<ZalreVexAndriodMgr>();
        var view = Design(w);
        Place(w, view, 101, 60101);
        World.Press(view, "Finish");
        var share = Object.FindObjectOfType<PopupShareMgr>();
        World.Press(share, "OnClickEnter");
        // The mission takes a heart: 5 diamonds, and none held.
        var enough = Object.FindObjectOfType<EnoughPopup>();
        World.Press(enough, "BuyBtn");
        var diamonds = Object.FindObjectOfType<EnoughDiamondsPopup>();
        Assert.Equal("5", diamonds.missTxt.text);
        World.Press(diamonds, "CloseBtn");
        World.Press(enough, "CloseBtn");
        Assert.True(w.Until(() => Object.FindObjectOfType<EnoughDiamondsPopup>() == null && Object.FindObjectOfType<EnoughPopup>() == null));
        World.Press(share, "OnClickEnter");
        World.Press(Object.FindObjectOfType<EnoughPopup>(), "dailyBtn");
        Assert.True(w.Until(() => Object.FindObjectOfType<DailyTaskMgr>() != null));
        Assert.Contains(w.Sent("send_msg"), m => m.Contains("\"value\":2,") && m.Contains("\"power\""));
        Assert.Empty(w.Sent("works_send"));
    }

    // Mission 20001 asks for one sofa of colour 201 (conditions 601, 201) in room r01-0001, whose two slots take sofas or chairs;
    // the sofa 60101 (colour 201) costs 30 diamonds, the sofa 60103 (another colour) 10, the chair 60201 5,000 coins.
    // Room and models are bundles on the test server.
    static void Room(World w)
    {
        Meta(w, "FurnitureClass", "a\t201\t0\t0\t1\tx\n");
        // No theme events nor event missions: the shipped ones name shipped furniture and missions, which these rows replace.
        Meta(w, "ActivitySpecial", "");
        Meta(w, "ActivityMission", "");
        // The first preset description of a submitted design.
        Meta(w, "TextContent", "a\t11153\tMy room\n");
        Meta(w, "MissionIndex", "a\t" + DateTime.Now.ToString("yyyyMMdd") + "\t20001\n");
        // The day's mission and the three bonus missions after it.
        foreach (int id in Enumerable.Range(20001, 4))
            Meta(w, "Mission", "a\t" + id + "\t1\t1\t0\tback" + id + "\t0\t0\t20240101\t0\t315360000\t20240101\t0\t315360000\t1\t1\t1\t0\t0\t1\t0\t0\t"
                + (id == 20001 ? "1\t601|201\t0|0\t101:102" : "0\t0\t0\t0") + "\t0\t0\t0\t0\t0\t0\t0\t0\t0\n");
        Meta(w, "Prize", "a\t1\t0\t100\t0\t0\t0\t0\t0\t0\t0\t0\t0\n");
        Meta(w, "TypeIcon", "a 1 r01-0001 1 1 101 0 601|602 0 102 0 601|602 0\n");
        Meta(w, "FurnitureType", "a\t601\t1\t1\t1\t1\na\t602\t1\t1\t1\t2\n");
        Furniture(w, 60101, 30, 0, 0, 601, 201);
        Furniture(w, 60103, 10, 0);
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

    // Signs in owning these pieces and enters the day's room.
    static ShopViewCore Enter(World w, params int[] owned)
    {
        Room(w);
        var login = World.Login();
        login.stocks = owned.Select(id => new StockBean { id = id, count = 1 }).ToArray();
        w.Main(login);
        return Design(w);
    }

    // Picks today's mission from the main screen's carousel and enters its room, ready for taps once its shade lifts.
    static ShopViewCore Design(World w, bool fromCarousel = true)
    {
        if (fromCarousel)
        {
            World.Press(Object.FindObjectOfType<ScrewImageMgr>(), "mask");
            // The list slides in for 0.53 s under a shade that takes the taps.
            w.Frames(20);
        }
        MissionItem item = null;
        Assert.True(w.Until(() => (item = Object.FindObjectOfType<MissionItem>()) != null));
        World.Press(item, "designBtnGo");
        ShopViewCore view = null;
        Assert.True(w.Until(() => (view = Object.FindObjectOfType<ShopViewMgr>()) != null && view.slotDic != null && view.slotDic[102].bubble != null
            && view.transform.localScale == Vector3.one && !view.shade.activeSelf));
        return view;
    }

    static ModelGrid Cell(int id) => Object.FindObjectsOfType<ModelGrid>().Single(g => g.meta.FurnitureId == id);

    static void Place(World w, ShopViewCore view, int slot, int id)
    {
        // A tap on the slot's bubble selects it; then a tap on the furniture's cell places it.
        if (view.CurrentSlot != slot) World.Press(view.slotDic[slot].bubble, "bubbleTf");
        World.Press(Cell(id), "OnPlace");
        Assert.True(w.Until(() => view.slotDic[slot].furnitureMeta?.FurnitureId == id && view.slotDic[slot].furnitureGo != null && !view.shopViewModel.IsLoading()));
        w.Frames(2);
    }

    [Fact]
    public void Design_places_moves_removes_filters_and_keeps_a_draft()
    {
        using var w = new World();
        var view = Enter(w, 60101);
        Assert.EndsWith("(0/2)", view.txtFinish.text);
        // Finishing with the needs unmet lists them as the design screen does: the sofa need and the furniture count.
        World.Press(view, "Finish");
        var needs = Object.FindObjectOfType<PopupDesignNeedMgr>();
        Assert.Equal(new[] { true, false, true }, new[] { "Need1", "Need2", "Need3" }.Select(n => needs.transform.Find("Needs/" + n).gameObject.activeSelf).ToArray());
        World.Press(needs, "closeBtnGo");
        w.Frames(20);

        // A chair does not meet the sofa need; the sofa in its place does.
        Place(w, view, 101, 60201);
        Assert.EndsWith("(1/2)", view.txtFinish.text);
        Place(w, view, 101, 60101);
        Assert.EndsWith("(2/2)", view.txtFinish.text);
        Assert.Same(view.btnFinish, view.imgFinish.sprite);
        // Placed in the other slot too, then taken out of it by a tap on the selected piece.
        Place(w, view, 102, 60101);
        World.Press(Cell(60101), "selectGo");
        w.Frames(2);
        Assert.Null(view.slotDic[102].furnitureMeta);
        Assert.EndsWith("(2/2)", view.txtFinish.text);
        // The need's button filters the list to its furniture type and, through the filter popup's swatch, its colour:
        // the other sofa is left out (a blank cell, id 0, pads the owned row).
        World.Press(view, "Needs/Need1");
        w.Frames(2);
        Assert.Equal(new[] { 201 }, view.modelList.needs.colorNeeds);
        int[] Cells() => Object.FindObjectsOfType<ModelGrid>().Where(g => g.gameObject.activeInHierarchy).Select(g => g.meta.FurnitureId).ToArray();
        Assert.Equal(new[] { 60101, 0 }, Cells());
        // The filter popup, closed as it is, keeps the colour; the list's reset takes it off: the other sofa is back.
        World.Press(view, "Models/Search/searchGo");
        World.Press(Object.FindObjectOfType<FiltrateMgr>(), "OnClickClose");
        w.Frames(20);
        Assert.Equal(new[] { 60101, 0 }, Cells());
        World.Press(view, "Models/Search/searchGo/OnReset");
        Assert.Contains(60103, Cells());

        // Leaving keeps the draft, and the room comes back with it.
        World.Press(view, "backButton");
        Assert.True(w.Until(() => Object.FindObjectOfType<ShopViewMgr>() == null));
        Assert.Contains("{\"index\":101,\"modelId\":60101}", File.ReadAllText(Path.Combine(w.Persistent, "DesignStateSave")));
        // Back on the mission list, the same mission is entered again.
        view = Design(w, false);
        Assert.True(w.Until(() => view.slotDic[101].furnitureGo != null));
        Assert.Null(view.slotDic[102].furnitureGo);
    }

    [Fact]
    public void Design_is_submitted_after_its_photo_is_uploaded()
    {
        using var w = new World();
        World.Append(w, "TextContent.txt", "a\t13166\tAbout exp\n");
        var view = Enter(w, 60101);
        new GameObject("ZalreVexAndriodMgr").AddComponent<ZalreVexAndriodMgr>();
        Place(w, view, 101, 60101);
        // The photo upload answers plain "true"; the works answer brings exp 350 (level 2 to 3) and the prize.
        File.WriteAllText(Path.Combine(w.Data, "upload_design.txt"), "true");
        w.Answer("works_send", "{\"worksId\":777,\"time\":1,\"exp\":350,\"add\":{\"gold\":100,\"stocks\":[]},\"del\":{\"stocks\":[{\"id\":60101,\"count\":1}]},\"level\":{\"stocks\":[]},\"showView\":\"\"}");
        int gold = PlayerData.Instance.Gold;

        World.Press(view, "Finish");
        var share = Object.FindObjectOfType<PopupShareMgr>();
        // Shared first: the SDK stand-in answers the share done, and the share is reported.
        World.Press(share, "OnClickShare");
        Assert.True(w.Until(() => w.Sent("reply_edit").Count == 1));
        Assert.Contains("\"type\":4,\"text\":\"0\"", w.Sent("reply_edit")[0]);
        World.Press(share, "OnClickEnter");
        Assert.True(w.Until(() => w.Sent("works_send").Count == 1));
        // The room's photo went first, as the upload form names it.
        Assert.Contains("filename=\"1001_20001.jpg\"", File.ReadAllLines(Path.Combine(w.Data, "requests.log")).Single(l => l.StartsWith("upload_design\t")));
        // The sofa's worth is the exp the design earns; the preset text goes as base64; the empty slot is reported too.
        Assert.Equal("{\"id\":20001,\"like\":0,\"dislike\":0,\"score\":100,\"diamond\":30,\"gold\":0,\"type\":3,\"scene\":\"1\",\"text\":\"TXkgcm9vbQ==\","
            + "\"stocks\":[{\"id\":60101,\"count\":1,\"time\":0}],\"bubbles\":[{\"id\":101,\"typeList\":[601,602],\"furnitureId\":60101},{\"id\":102,\"typeList\":[601,602],\"furnitureId\":0}],\"num\":2}", w.Sent("works_send")[0]);
        GainExpAnim gain = null;
        Assert.True(w.Until(() => (gain = Object.FindObjectOfType<GainExpAnim>()) != null));
        Assert.Equal(350, PlayerData.Instance.Exp);
        Assert.Equal(gold + 100, PlayerData.Instance.Gold);
        // The exp gained (350 - 120) is shown; closing it shows the level-up.
        Assert.StartsWith("230 ", gain.GetComponentsInChildren<Text>(true).Single(t => t.name == "txtExp").text);
        // Its help button explains the exp.
        World.Press(gain, "OnClickInfo");
        var help = CommonPopupMgr.Instance.GetComponentInChildren<HelpPopupUI>();
        Assert.Equal("About exp", help.transform.Find("txtTitle").GetComponent<Text>().text);
        World.Press(help, "OnClickClose");
        World.Press(gain, "OnClickHide");
        UpLvAnim up = null;
        Assert.True(w.Until(() => (up = Object.FindObjectOfType<UpLvAnim>()) != null));
        // The new level in digit pictures, and its reward first.
        Assert.True(w.Until(() => up.transform.Find("imgTwo").GetComponent<Image>().sprite.name == "num3"));
        Assert.Equal("num3", up.GetComponentInChildren<UpLvRect>().transform.Find("twoImg").GetComponent<Image>().sprite.name);
        // Its list button shows the level rewards; continue closes it.
        World.Press(up, "btn1Go");
        Assert.NotNull(Object.FindObjectOfType<LevelPrizePanelMgr>());
        World.Press(up, "btn2Go");
        Assert.True(w.Until(() => Object.FindObjectOfType<UpLvAnim>() == null));
    }

    [Fact]
    public void Placed_furniture_not_owned_is_bought_until_coins_run_short()
    {
        using var w = new World();
        var view = Enter(w);
        // Nothing owned: the sofa (30 diamonds of 180) and the chair (5,000 coins of 2,500) are to be bought.
        Place(w, view, 101, 60101);
        Place(w, view, 102, 60201);
        w.Answer("buy_normal", "{\"state\":1,\"add\":{\"stocks\":[{\"id\":60101,\"count\":1}]},\"del\":{\"diamond\":30,\"stocks\":[]}}");

        World.Press(view, "Finish");
        var popup = Object.FindObjectOfType<PopupUnpurchasedMgr>();
        Assert.Equal("Sofa60101", popup.itemName.text);
        Assert.Equal("30", popup.priceText.text);
        World.Press(popup, "OnClickBuy");
        Assert.True(w.Until(() => PlayerData.Instance.GetStock(60101) != null));
        Assert.Equal("{\"value\":0,\"ids\":[\"60101\"]}", w.Sent("buy_normal").Single());
        Assert.Equal(150, PlayerData.Instance.Diamond);
        Assert.False(view.slotDic[101].needPurchase);
        // The popup comes back for the chair, which the coins do not cover: the exchange popup asks for the 2,500 missing.
        Assert.True(w.Until(() => (popup = Object.FindObjectOfType<PopupUnpurchasedMgr>()) != null && popup.itemName.text == "Sofa60201"));
        Assert.Same(popup.sprGold, popup.priceImage.sprite);
        // The same popup ignores a tap within 1 s of the last.
        w.Frames(30);
        World.Press(popup, "OnClickBuy");
        EnoughPopup enough = null;
        Assert.True(w.Until(() => (enough = Object.FindObjectOfType<EnoughPopup>()) != null));
        Assert.StartsWith("2500 ", enough.missText.text);
        Assert.Equal("2500", enough.diamondText.text);
        Assert.Single(w.Sent("buy_normal"));
    }
}
