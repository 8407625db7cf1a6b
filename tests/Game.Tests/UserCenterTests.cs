using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("engine")]
public class UserCenterTests
{
    /// <summary>
    /// Returns null when no instance exists, so tests poll it inside Until.
    /// </summary>
    static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

    /// <summary>
    /// Throws if the named child or its Text is missing.
    /// </summary>
    static string TextOf(Component c, string field) => c.transform.Find(field).GetComponent<Text>().text;

    // The main screen for the sample player (120 exp: level 2 of the shipped levels at 0/100/300 exp) and an empty works list.
    static void Start(World w)
    {
        // An empty answer lets the centre open without any works or accounts to show.
        w.Answer("info_feed", "{\"index\":0,\"feeds\":[],\"accounts\":[]}");
        w.Main(World.Login());
    }

    static UserInfoUI OpenMine(World w)
    {
        World.Press(Find<FirstUIMgr>(), "RightPanel/UserCenter");
        // The wait is on the request going out, not on the UI.
        Assert.True(w.Until(() => w.Sent("info_feed").Count > 0));
        return Find<UserInfoUI>();
    }

    [Fact]
    public void My_centre_opens_from_the_main_screen_with_my_info()
    {
        using var w = new World();
        Start(w);
        var info = OpenMine(w);
        Assert.Equal("Tester", TextOf(info, "txtName"));
        Assert.Equal("2", TextOf(info, "txtLv"));
        Assert.Null(Find<OtherUserInfoUI>());
        // Opening my own centre asks for list type 1, and msg carries my id.
        Assert.Contains("\"value\":1,\"msg\":\"1001:0:0\"", w.Sent("info_feed")[0]);

        // The mission works tab asks for list type 3.
        World.Press(Find<UserCenterMgr>(), "typeGo/mission");
        Assert.True(w.Until(() => w.Sent("info_feed").Count == 2));
        Assert.Contains("\"value\":3,", w.Sent("info_feed")[1]);
        // The tab's type field is 2 while the request sends list type 3; the two numberings
        // differ.
        Assert.Equal(2, Find<UserCenterMgr>().type);
    }

    [Fact]
    public void Another_players_centre_opens_from_a_likes_list_and_follows_them()
    {
        using var w = new World();
        Start(w);
        // A work of anna's in the feed (info "worksId:userId:time:missionId:worth:text:type:score"), liked by her alone.
        long now = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        string anna = "{\"userId\":2002,\"name\":\"anna\",\"head\":\"0\",\"exp\":120,\"works\":3,\"fans\":4}";
        // The text field of info is Base64 of the UTF-8 text.
        w.Answer("info_feed", $"{{\"index\":1,\"feeds\":[{{\"worksId\":501,\"like\":1,\"liked\":0,\"info\":\"501:2002:{now - 60000}:20001:10:{System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("room"))}:1:80\"}}],\"recs\":[],\"accounts\":[{anna}]}}");
        w.Answer("info_ids", $"{{\"index\":0,\"accounts\":[{anna}]}}");
        World.Press(Find<FirstUIMgr>(), "RightPanel/News");
        Assert.True(w.Until(() => Find<NewsCell>() != null));
        World.Press(Find<NewsCell>(), "infoPanel/like");
        Assert.True(w.Until(() => Find<LikeCell>() != null));
        World.Press(Find<LikeCell>(), "OnClickCenter");
        Assert.True(w.Until(() => Find<OtherUserInfoUI>() != null));
        var other = Find<OtherUserInfoUI>();
        Assert.Equal("anna", TextOf(other, "txtName"));
        // The follower count comes from her fans, which is 4.
        Assert.StartsWith("4 ", TextOf(other, "txtFollower"));

        World.Press(other, "followGo");
        Assert.True(w.Until(() => PlayerData.Instance.IsFriend(2002)));
        // friend_edit with value 0 follows, and value 1 unfollows.
        Assert.Contains("\"value\":0,\"msg\":\"2002\"", w.Sent("friend_edit")[0]);
        Assert.StartsWith("5 ", TextOf(other, "txtFollower"));
        Assert.True(other.followedGo.activeSelf);
    }

    [Fact]
    public void Rename_sends_the_new_name()
    {
        using var w = new World();
        Start(w);
        var info = OpenMine(w);
        World.Press(info, "OnClickName");
        var popup = Find<PopupRenameMgr>();
        popup.input.text = "newname";
        World.Press(popup, "OnClickSure");
        Assert.True(w.Until(() => PlayerData.Instance.UserName == "newname"));
        Assert.Contains("\"msg\":\"newname\"", w.Sent("edit_face")[0]);
        Assert.Equal("newname", TextOf(info, "txtName"));
    }

    [Fact]
    public void Photo_from_the_picker_is_uploaded_and_set()
    {
        using var w = new World();
        Start(w);
        // A picture file: a PNG header of 64x64.
        string photo = Path.Combine(w.Persistent, "picked.png");
        File.WriteAllBytes(photo, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 64, 0, 0, 0, 64, 8, 2, 0, 0, 0 });
        PhoneSdk.PhotoPicker.File = photo;
        try
        {
            var info = OpenMine(w);
            World.Press(info, "OnClickPhoto");
            Assert.True(w.Until(() => PlayerData.Instance.UserPhoto == "1001_1"));
            Assert.Contains("\"value\":1,\"msg\":\"1001_1\"", w.Sent("edit_face")[0]);
            Assert.Equal(64, info.rimPhoto.texture.width);
        }
        finally
        {
            // The picker file is static, so it is cleared to keep later tests from picking this
            // photo.
            PhoneSdk.PhotoPicker.File = null;
        }
    }

    [Fact]
    public void Facebook_player_without_a_photo_gets_the_facebook_picture_uploaded()
    {
        using var w = new World();
        // The player's Facebook picture where FBPhotoUrl points: a JPEG header of 64x64.
        Directory.CreateDirectory(Path.Combine(w.Data, "files", "FBPhoto"));
        File.WriteAllBytes(Path.Combine(w.Data, "files", "FBPhoto", "fb777.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xC0, 0, 11, 8, 0, 64, 0, 64, 1, 1, 0x11, 0, 0xFF, 0xD9 });
        var login = World.Login();
        login.account.fbId = "fb777";
        w.Main(login);
        Assert.True(w.Until(() => PlayerData.Instance.UserPhoto == "1001_1"));
        // requests.log holds one tab-separated line per request, starting with its name. The
        // upload is named after the photo id, with .jpg.
        Assert.Contains("filename=\"1001_1.jpg\"", File.ReadAllLines(Path.Combine(w.Data, "requests.log")).Single(l => l.StartsWith("upload_photo\t")));
        Assert.Contains("\"value\":1,\"msg\":\"1001_1\"", w.Sent("edit_face").Single());
        Assert.Equal(64, Find<FirstUIMgr>().rimUserPhoto.texture.width);
    }

    [Fact]
    public void Followers_list_shows_who_follows_me()
    {
        using var w = new World();
        Start(w);
        w.Answer("info_ids", "{\"index\":0,\"accounts\":[{\"userId\":3003,\"name\":\"bob\",\"works\":1},{\"userId\":3004,\"name\":\"cid\",\"works\":2}]}");
        World.Press(OpenMine(w), "OnClickFollowCount");
        Assert.True(w.Until(() => Object.FindObjectsOfType<FollowerCell>().Count(c => c.txtName.text == "bob" || c.txtName.text == "cid") == 2));
        Assert.Contains("\"value\":3,\"msg\":\"1001:0\"", w.Sent("info_ids")[0]);

        var bob = Object.FindObjectsOfType<FollowerCell>().Single(c => c.txtName.text == "bob");
        World.Press(bob, "followGo");
        Assert.True(w.Until(() => PlayerData.Instance.IsFriend(3003)));
        Assert.Contains("\"value\":0,\"msg\":\"3003\"", w.Sent("friend_edit")[0]);
        Assert.True(bob.followedGo.activeSelf);
    }

    [Fact]
    public void Another_players_centre_opens_from_the_friends_list_follows_then_unfollows()
    {
        using var w = new World();
        Start(w);
        w.Answer("info_ids", "{\"ids\":[],\"accounts\":[{\"userId\":2002,\"fbId\":\"0\",\"name\":\"anna\",\"head\":\"0\",\"exp\":120,\"fans\":4}]}");
        World.Press(Find<FirstUIMgr>(), "RightPanel/Friends");
        Assert.True(w.Until(() => Find<PersonLabel>() != null));
        World.Press(Find<PersonLabel>(), "ToCenter");
        Assert.True(w.Until(() => Find<OtherUserInfoUI>() != null));
        var other = Find<OtherUserInfoUI>();
        Assert.Equal("anna", TextOf(other, "txtName"));
        // Her centre asks for her works with msg "2002:0:0".
        Assert.True(w.Until(() => w.Sent("info_feed").Any(s => s.Contains("\"msg\":\"2002:0:0\""))));

        World.Press(other, "followGo");
        Assert.True(w.Until(() => PlayerData.Instance.IsFriend(2002)));
        Assert.StartsWith("5 ", TextOf(other, "txtFollower"));
        World.Press(other, "followedGo");
        // Unfollowing needs a confirmation first.
        World.Dialog("btnConfirm");
        Assert.True(w.Until(() => !PlayerData.Instance.IsFriend(2002)));
        Assert.Contains("\"value\":1,\"msg\":\"2002\"", w.Sent("friend_edit")[1]);
        Assert.StartsWith("4 ", TextOf(other, "txtFollower"));
        Assert.True(other.followGo.activeSelf);
    }

    [Fact]
    public void Level_rewards_show_and_the_reached_one_is_claimed()
    {
        using var w = new World();
        // The shipped levels, level 3 rewarding the sofa.
        World.Meta(w, "LevelPrize.txt", File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "Meta", "LevelPrize.txt")).Replace("3\t3\t3\t300\t\t", "3\t3\t3\t300\t1001\t"));
        Start(w);
        w.Answer("other_reward", "{\"state\":1,\"reward\":{\"diamond\":5,\"stocks\":[]}}");
        int diamond = PlayerData.Instance.Diamond;
        World.Press(OpenMine(w), "OnClickExp");
        Assert.True(w.Until(() => Object.FindObjectsOfType<LevelPrizeRectScr>().Any(r => TextOf(r, "txtLv") == "3")));
        // Rows with an empty txtLv are left out. ToDictionary throws on a repeated level.
        var rows = Object.FindObjectsOfType<LevelPrizeRectScr>().Where(r => TextOf(r, "txtLv") != "").ToDictionary(r => TextOf(r, "txtLv"));
        Assert.True(rows["3"].transform.Find("lockGo").gameObject.activeSelf);
        // At 120 exp the player is level 2, so level 2 can be claimed and level 3 (300 exp) is
        // locked.
        Assert.True(rows["2"].transform.Find("getGo").gameObject.activeSelf);
        // A row shows only its rewards' tiles.
        Assert.Equal(new[] { "Sofa" }, rows["3"].GetComponentsInChildren<PrizeRectScr>().Select(p => TextOf(p, "text")));
        Assert.Empty(rows["2"].GetComponentsInChildren<PrizeRectScr>());

        World.Press(rows["2"], "getGo");
        // levelPrizePro keeps one character per level. Index 0 is level 2 here; '1' means claimed.
        Assert.True(w.Until(() => PlayerData.Instance.levelPrizePro[0] == '1'));
        // The claim sends value 4 with the level as msg.
        Assert.Contains("\"value\":4,\"msg\":\"2\"", w.Sent("other_reward")[0]);
        Assert.Equal(diamond + 5, PlayerData.Instance.Diamond);
        Assert.True(rows["2"].transform.Find("gotGo").gameObject.activeSelf);
    }

    [Fact]
    public void A_refused_level_reward_is_told_under_the_level_rewards_title()
    {
        using var w = new World();
        Start(w);
        w.Answer("other_reward", "{\"state\":-1}");
        World.Press(OpenMine(w), "OnClickExp");
        LevelPrizeRectScr row = null;
        // The row is assigned inside the predicate so it can be pressed once found.
        Assert.True(w.Until(() => (row = Object.FindObjectsOfType<LevelPrizeRectScr>().FirstOrDefault(r => TextOf(r, "txtLv") == "2")) != null));
        World.Press(row, "getGo");
        CommonPopupUI dialog = null;
        Assert.True(w.Until(() => (dialog = Object.FindObjectOfType<CommonPopupUI>()) != null));
        Assert.Equal("Level rewards", dialog.txtTitle.text);
        // A refused claim leaves the flag at '0'.
        Assert.Equal('0', PlayerData.Instance.levelPrizePro[0]);
    }
}
