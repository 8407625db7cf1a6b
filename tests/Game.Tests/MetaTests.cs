/*
 * Writes tab-separated table files into a test world, reloads the meta tables through MetaManager,
 * and checks the lookups built from them. Each table file must be written before Init, because
 * Init is what reads the files. The level table checks how experience maps to levels at each
 * threshold. The text table checks the escape handling and how the saved language picks which file
 * is read.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static World;

[Collection("engine")]
public class MetaTests
{
    [Fact]
    public void Tables_load_rows_from_UpdateAssets_and_GetLv_follows_the_boundaries()
    {
        using var w = new World();
        // The fourth column of LevelPrize holds each level's experience threshold (0, 100, 300).
        // GetLv returns the highest level whose threshold has been reached, so 99 gives 1, 100 and
        // 299 give 2, and 300 gives 3. The fifth column "5|6" is split on '|' into the FurnitureId
        // list.
        Meta(w, "LevelPrize.txt", "l1\t1\t1\t0\t\tp1\t0\nl2\t2\t2\t100\t5|6\tp2\t0\nl3\t3\t3\t300\t\tp3\t9\n");
        Meta(w, "DefualtFurniture.txt", "d\t1001\t7\tSofa\t1,2,3\n");
        MetaManager.Instance.Init(true);
        Assert.Equal("Sofa", DefualtFurnitureMeta.Get(7).DefualtFurnitureName);
        Assert.Equal(3, LevelPrizeMeta.GetAll().Count());
        Assert.Equal(new[] { 5, 6 }, LevelPrizeMeta.Get(2).FurnitureId.ToArray());
        Assert.Equal(1, LevelPrizeMeta.GetLv(99));
        Assert.Equal(2, LevelPrizeMeta.GetLv(100));
        Assert.Equal(2, LevelPrizeMeta.GetLv(299));
        Assert.Equal(3, LevelPrizeMeta.GetLv(300));
        Assert.Equal(300, LevelPrizeMeta.GetMeta(3).Exp);
    }

    [Fact]
    public void Texts_follow_the_saved_language_and_turn_backslash_n_into_newlines()
    {
        using var w = new World();
        Meta(w, "TextContent.txt", "a\t11001\tOne\\nTwo\n");
        Meta(w, "TextContent_French.txt", "a\t11001\tUn\n");
        MetaManager.Instance.Init(false);
        Assert.Equal("One\nTwo", TextContentMeta.GetText(11001));
        // An id with no row gives an empty string rather than null or an exception.
        Assert.Equal("", TextContentMeta.GetText(424242));
        PlayerPrefs.SetString("SetLanguage_", "French");
        // Init runs again after the language is saved, and from then on the French file's row
        // answers the same id.
        MetaManager.Instance.Init(true);
        Assert.Equal("Un", TextContentMeta.GetText(11001));
    }
}
