using System;
using UnityEngine;
using XLua;

/// <summary>
/// Loads the meta tables from Meta/ under StreamingAssets, or from their downloaded copies under
/// persistentDataPath/UpdateAssets.
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class MetaManager
{
    static MetaManager instance;

    public static MetaManager Instance
    {
        get
        {
            if (instance == null)
                instance = new MetaManager();
            return instance;
        }
    }

    /// <summary>
    /// Loads the text tables in the language that SetLanguage_ holds (English reads the files
    /// without a suffix). With all, every other table is loaded too: the boot passes false, as its
    /// screens read only texts and the update may still replace the other files; the end of the
    /// update and a language switch pass true.
    /// </summary>
    public void Init(bool all)
    {
        string language = PlayerPrefs.GetString("SetLanguage_");
        string suffix = language == string.Empty || language == "English" ? string.Empty : "_" + language;
        Load("TextContent" + suffix, TextContentMeta.Reload);
        Load("TextScene" + suffix, TextSceneMeta.Reload);
        Load("TextFaq" + suffix, TextFaqMeta.Reload);
        Load("TextFlower" + suffix, TextFlowerMeta.Reload);
        Load("TextPlot", TextPlot.Reload);
        if (!all)
            return;
        Load("Config", ConfigMeta.Reload);
        Load("Achievement", AchievementMeta.Reload);
        Load("Activity", ActivityMeta.Reload);
        Load("ActivityBuyItem", GiftBagMeta.Reload);
        Load("ActivityMission", ActivityMissionMeta.Reload);
        Load("ActivityPass", ActivityPassMeta.Reload);
        Load("ActivitySpecial", ActivitySpecialMeta.Reload);
        Load("Carrer", CareerMeta.Reload);
        Load("DailyTask", DailyTaskMeta.Reload);
        Load("DailyTaskActivity", DailyTaskActivityMeta.Reload);
        Load("DefualtFurniture", DefualtFurnitureMeta.Reload);
        Load("Furniture", FurnitureMeta.Reload);
        Load("FurnitureCareer", FurnitureCareerMeta.Reload);
        Load("FurnitureClass", FurnitureClassMeta.Reload);
        Load("FurnitureFlower", FurnitureFlowerMeta.Reload);
        Load("FurnitureGuide", FurnitureGuide.Reload);
        Load("FurnitureHotIndex", FurnitureHotIndexMeta.Reload);
        Load("FurnitureName", FurnitureNameMeta.Reload);
        Load("FurnitureType", FurnitureTypeMeta.Reload);
        Load("LevelPrize", LevelPrizeMeta.Reload);
        Load("LimitedCondition", LimitedConditionMeta.Reload);
        Load("Mission", MissionMeta.Reload);
        Load("MissionIndex", MissionIndexMeta.Reload);
        Load("MissionSeries", MissionSeriesMeta.Reload);
        Load("NoticeSign", NoticeSignMeta.Reload);
        Load("NoticeSignDouble", NoticeSignDoubleMeta.Reload);
        Load("PassBuy", PassBuyMeta.Reload);
        Load("PassLevel", PassLevelMeta.Reload);
        Load("PassMission", PassMissionMeta.Reload);
        Load("PassMissionType", PassMissionTypeMeta.Reload);
        Load("PassRank", PassRankMeta.Reload);
        Load("PassShop", PassShopMeta.Reload);
        Load("PlotChapter", PlotChapterMeta.Reload);
        Load("PlotCharacter", PlotCharacter.Reload);
        Load("PlotDialog", PlotDialogMeta.Reload);
        Load("PlotTask", PlotTaskMeta.Reload);
        Load("PortraitFrame", PortraitFrameMeta.Reload);
        Load("Prize", PrizeMeta.Reload);
        Load("SceneIndex", SceneIndexMeta.Reload);
        Load("ShopConvert", ShopConvertMeta.Reload);
        Load("ShopRecharge", ShopRechargeMeta.Reload);
        Load("TypeIcon", TypeIconMeta.Reload);
        Load("Weekly", WeeklyMeta.Reload);
    }

    /// <summary>
    /// A file with a bad row is logged and leaves that table as it was, so the others still load.
    /// </summary>
    void Load(string name, Action<string> reload)
    {
        try
        {
            reload("Meta/" + name + ".txt");
        }
        catch (Exception e)
        {
            Debug.LogError("MetaManager Meta/" + name + ".txt: " + e);
        }
    }
}
