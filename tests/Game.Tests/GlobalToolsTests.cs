using System.Globalization;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

[Collection("engine")]
public class GlobalToolsTests
{
    // Unit texts 11081..11086: minute, minutes, hour, hours, day, days.
    static void Units(World w, string extra = "")
    {
        World.Meta(w, "TextContent.txt",
            "a\t11081\tmin\na\t11082\tmins\na\t11083\thour\na\t11084\thours\na\t11085\tday\na\t11086\tdays\n" + extra);
        MetaManager.Instance.Init(true);
    }

    [Theory]
    [InlineData(-5L, "1min")]
    [InlineData(119999L, "1min")]
    [InlineData(120000L, "2mins")]
    [InlineData(3599999L, "59mins")]
    [InlineData(3600000L, "1hour")]
    [InlineData(7199999L, "1hour")]
    [InlineData(7200000L, "2hours")]
    [InlineData(86399999L, "23hours")]
    [InlineData(86400000L, "1day")]
    [InlineData(172799999L, "1day")]
    [InlineData(172800000L, "2days")]
    [InlineData(259200000L, "3days")]
    public void CountDown_picks_the_unit_by_its_boundaries(long left, string shown)
    {
        using var w = new World();
        Units(w);
        Assert.Equal(shown, GlobalTools.CountDown(left));
    }

    [Theory]
    [InlineData(-1L, "<1m")]
    [InlineData(59999L, "<1m")]
    [InlineData(60000L, "1m")]
    [InlineData(3599999L, "59m")]
    [InlineData(3600000L, "1h")]
    [InlineData(86399999L, "23h")]
    [InlineData(86400000L, "1d")]
    [InlineData(90000000L, "1d")]
    public void InitTime_shows_the_largest_whole_unit(long left, string shown)
    {
        Assert.Equal(shown, GlobalTools.InitTime(left));
    }

    [Theory]
    [InlineData(60000L, "1min")]
    [InlineData(60001L, "1mins")]
    [InlineData(3599999L, "59mins")]
    [InlineData(3600000L, "1hour")]
    [InlineData(7199999L, "1hour")]
    [InlineData(7200000L, "2hours")]
    [InlineData(86399999L, "23hours")]
    [InlineData(86400000L, "Jan 02 at 10:17")]
    public void InitTime2_counts_up_to_a_day_then_shows_the_work_date(long ago, string shown)
    {
        using var w = new World();
        Units(w);
        CultureInfo was = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            // 1970-01-02 10:17:36 UTC
            Assert.Equal(shown, GlobalTools.InitTime2(123456789L, ago));
        }
        finally
        {
            CultureInfo.CurrentCulture = was;
        }
    }

    [Fact]
    public void FilterEmoji_drops_characters_outside_the_basic_plane()
    {
        Assert.Equal("Nice room! é中", GlobalTools.FilterEmoji("Nice 😀room! é\U0001F3E0中"));
    }

    [Fact]
    public void LoadFromCacheOrDownload_looks_in_persistent_then_AssetsPack_then_streaming_then_the_url()
    {
        using var w = new World();
        // The bundled file list is read once; this world has no downloaded copy of it.
        typeof(GlobalTools).GetField("proJson", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        string Load(string url, string path)
        {
            WWW www = GlobalTools.LoadFromCacheOrDownload(url, path);
            Assert.True(w.Until(() => www.isDone));
            Assert.Null(www.error);
            return www.text;
        }
        string listed = "Meta/Config.txt";
        string root = Path.Combine(w.Persistent, listed), pack = Path.Combine(w.Persistent, "AssetsPack", listed);
        Directory.CreateDirectory(Path.GetDirectoryName(root));
        Directory.CreateDirectory(Path.GetDirectoryName(pack));
        Directory.CreateDirectory(Path.Combine(w.Data, "files"));
        File.WriteAllText(Path.Combine(w.Data, "files", "remote.txt"), "remote");
        string remote = w.Url + "/files/remote.txt";
        File.WriteAllText(root, "root");
        File.WriteAllText(pack, "pack");

        Assert.Equal("root", Load(remote, listed));
        File.Delete(root);
        Assert.Equal("pack", Load(remote, listed));
        File.Delete(pack);
        Assert.Equal(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, listed)), Load(remote, listed));
        // Not listed in Project.manifest: the url, or none.png when there is none.
        Assert.Equal("remote", Load(remote, "Meta/Unlisted.txt"));
        Assert.Equal(File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "none.png")),
            GlobalTools.LoadFromCacheOrDownload(null, "Meta/Unlisted.txt").bytes);
    }

    [Fact]
    public void IsBanned_compares_the_ban_end_with_the_server_clock_and_tells_the_time_left()
    {
        using var w = new World();
        Units(w, "a\t13154\tBanned\na\t13155\t{0}d {1}h {2}m {3}s\n");
        LoginInfoBack login = World.Login();
        login.banEndTime = 10_000_000_000_000L;
        w.Main(login);
        // Pins NetWork's clock through a server answer time.
        void ServerTime(long t)
        {
            File.WriteAllText(Path.Combine(w.Data, "ping.time"), t.ToString());
            bool back = false;
            NetWork.Instance.NetWortRequest("ping", "{}", b => back = true);
            Assert.True(w.Until(() => back));
        }
        ServerTime(login.banEndTime);
        Assert.False(GlobalTools.IsBanned());
        Assert.Null(Object.FindObjectOfType<CommonPopupUI>());

        ServerTime(login.banEndTime - 90_061_500L);
        Assert.True(GlobalTools.IsBanned());
        var popup = Object.FindObjectOfType<CommonPopupUI>();
        Assert.Equal("Banned", popup.txtTitle.text);
        Assert.Equal("1d 1h 1m 1s", popup.txtInfo.text);
    }
}
