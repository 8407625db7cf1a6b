/*
 * Furniture catalogue panel. On first show it gathers activated, obtainable furniture plus
 * furniture from qualifying furniture activities, builds category tabs from their type IDs, and
 * lists one category at a time through the AllUILoopPlus base. Tab clicks and the filter popup
 * both end in FiltrateCallback, which filters by the selected type, sorts newest first, applies
 * colour, material and style filters and rebuilds the list. Init runs one frame after the first
 * GetInit; later shows only hide the loading text panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TypeView : AllUILoopPlus<FurnitureMeta> {

    [SerializeField] private TypeListScr typeListScr;
    [SerializeField] private RectTransform content;
    [SerializeField] private GameObject itemPrefab;
    [SerializeField] private RawImage searchButton;
    [SerializeField] private Texture2D noSelectSearchImg;
    [SerializeField] private Texture2D selectSearchImg;
    [SerializeField] private Texture2D haveFilterImg;
    [SerializeField] private GameObject noItemGo;
    [SerializeField] private Transform textPanel;

    private List<FurnitureMeta> useList;

    /// <summary>
    /// Set true at the end of Init; GetInit checks it so the data is gathered only once per
    /// instance.
    /// </summary>
    private bool isFirst = false;
    public FiltrateNeed needs = new FiltrateNeed();

    private List<int> typeList = new List<int>();
    /// <summary>
    /// Holds the selected furniture type ID, not a list position; FiltrateCallback filters useList
    /// by it.
    /// </summary>
    private int selectListIndex = -1;

    public static int initDayNum;
    public static int initTotalNum;

    /// <summary>
    /// Static flag set outside this class; once it is true, Update hides the text panel whenever it
    /// is active.
    /// </summary>
    public static bool isInitFinish;
    private void Update() {
        BaseUpdate();
        if(isInitFinish && textPanel.gameObject.activeSelf)
        {
            textPanel.gameObject.SetActive(false);
        }
    }
    public static bool isClose = false;
    public void GetInit(bool show) {
        if (!show) { return; }
        // At Rate 1 the grid gets a fixed cell size and width; other rates keep the prefab's
        // layout.
        if (RateAdaptation.Instance.Rate == 1) {
            content.GetComponent<GridLayoutGroup>().cellSize = new Vector2(337, 341);
            content.GetComponent<LayoutElement>().preferredWidth = 1368;
        }
        ((FiltrateMgr)MainUI.Instance.GetPopup<FiltrateMgr>()).InitUI();
        isClose = false;
        textPanel.gameObject.SetActive(true);
        if (!isFirst) {
            // Init is deferred one frame through WaitInit while the text panel stays visible; Init
            // hides the panel when done.
            StartCoroutine(WaitInit(()=> {
                Init(show);
            }));
        } else {
            textPanel.gameObject.SetActive(false);
            return;
        }
    }

    IEnumerator WaitInit(Action callback) {

        yield return null;
        callback();
    }

    public void Init(bool show) {
        // Keeps furniture that is activated and obtainable, and whose ActivateDate is already past
        // the server time.
        useList = FurnitureMeta.GetAll().Where(Current =>
            Current.IsActivate == Constants.ACTIVATE && Current.LimitedIndex != Constants.CAN_NOT_OBTAIN && InDate(Current)).ToList(); // 物件必為跳轉活動所需要的物件.
        var tempActivitySpecialMetas = new List<ActivitySpecialMeta>(ActivitySpecialMeta.GetAll().Where(Current =>
            Current.Type == Constants.ACTIVITY_TYPE_FURNITURE && Current.IsFurnitureShelf() &&
            Current.IsFurnitureObtained()));
        if (tempActivitySpecialMetas != null) {
            for (int i = 0; i < tempActivitySpecialMetas.Count; i++) {
                // Each activity's ID list is sorted by its furniture type's OrderBy and stored
                // back on the activity meta before its items are appended.
                tempActivitySpecialMetas[i].LImitFurnitureID = tempActivitySpecialMetas[i].LImitFurnitureID.OrderBy(Current => FurnitureTypeMeta.Get(FurnitureMeta.Get(Current).FurnitureTypeId).OrderBy).ToList();
            }
            foreach (var activitySpecial in tempActivitySpecialMetas) {
                foreach (var FurnitureID in activitySpecial.LImitFurnitureID) {
                    FurnitureMeta tempFurnitureMeta = FurnitureMeta.Get(FurnitureID);
                    useList.Add(tempFurnitureMeta);
                }
            }
        }

        // Collects each distinct type ID in first-seen order; TypeListScr sorts them itself.
        foreach (var usData in useList) {
            if (!typeList.Contains(usData.FurnitureTypeId)) {
                typeList.Add(usData.FurnitureTypeId);
            }
        }
        typeListScr.Init(typeList, InitTypeViewItemList);
        InitTypeViewItemList(601);

        // Reflects any filters already held in needs from before this Init.
        ChangeSearchImg(needs.colorNeeds.Count > 0 || needs.materalNeeds.Count > 0 || needs.styleNeeds.Count > 0);

        textPanel.gameObject.SetActive(false);
        isFirst = true;
    }

    /// <summary>
    /// Packs six dash-separated fields into one sortable number, with the first field in the
    /// highest digits; parts 1-2-3-4-5-6 give 10203040506. Fewer than six parts make a[5] throw.
    /// </summary>
    private long DateInt(string dateString) {
        var a = dateString.Split('-').Select(x => x).ToArray();
        long totalMonth = (long.Parse(a[0])) * 10000000000 + (long.Parse(a[1]) ) * 100000000 + (long.Parse(a[2]) ) * 1000000 +
                          (long.Parse(a[3]) ) * 10000 + (long.Parse(a[4]) ) * 100 + (long.Parse(a[5]) );
        return totalMonth;
    }

    /// <summary>
    /// Tab callback: stores the clicked type and reruns filtering with the current needs.
    /// </summary>
    private void InitTypeViewItemList(int selectTypeID) {
        selectListIndex = selectTypeID;
        FiltrateCallback(needs);
    }

    /// <summary>
    /// 查找按鈕.
    /// </summary>
    public void SerchButton() {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowPopup<FiltrateMgr>(true).Init(FiltrateCallback, null);
    }

    /// <summary>
    /// 過濾器選擇設定.
    /// </summary>
    private void FiltrateCallback(FiltrateNeed needs) {
        this.needs = needs;

        var useSearch = needs.colorNeeds.Count > 0 || needs.materalNeeds.Count > 0 || needs.styleNeeds.Count > 0;
        ChangeSearchImg(useSearch);

        List<FurnitureMeta> newList = new List<FurnitureMeta>();

        // Newest ActivateDate first, ties broken by higher FurnitureId, then by higher OrderBy.
        newList = useList.Where(Current =>Current.FurnitureTypeId == selectListIndex)
            .OrderByDescending(Current => DateInt(Current.ActivateDate))
            .ThenByDescending(Current => Current.FurnitureId)
            .ThenByDescending(Current=>Current.OrderBy)
            .ToList();

        newList=FiltrateFurniture(newList);

        // Old cells are destroyed before InitUILoop builds the new list from newList.
        int childCount = content.childCount;
        for (int i = 0; i < childCount; i++) {
            DestroyImmediate(content.GetChild(0).gameObject);
        }
        noItemGo.SetActive(newList.Count <= 0);
        InitUILoop(newList);
    }

    /// <summary>
    /// 過濾選擇出.
    /// </summary>
    private List<FurnitureMeta> FiltrateFurniture(List<FurnitureMeta> furnitureList) {

        // Filters combine with AND: an item must pass every non-empty category, and empty
        // categories are skipped.
        List<FurnitureMeta> resultList = furnitureList;
        //顏色篩選.
        if (needs.colorNeeds.Count > 0) {
            resultList = resultList.Where(x => IsNeed(needs.colorNeeds, x.FurnitureColorId.ToList())).ToList();
        }
        //材質篩選.
        if (needs.materalNeeds.Count > 0) {
            resultList = resultList.Where(x => IsNeed(needs.materalNeeds, x.FurnitureMaterialId.ToList())).ToList();
        }
        //風格篩選.
        if (needs.styleNeeds.Count > 0) {
            resultList = resultList.Where(x => IsNeed(needs.styleNeeds, x.FurnitureStyleId.ToList())).ToList();
        }

        return resultList;
    }

    /// <summary>
    /// 過濾器邏輯判斷.
    /// </summary>
    private bool IsNeed(List<int> needs, List<int> attributes) {
        // True only when attributes contain every ID in needs; e.g. needs {2,5} with attributes
        // {5,7} fails on 2. An empty needs list returns true.
        bool result = true;
        for (int i = 0; i < needs.Count; i++) {
            result = result && attributes.Contains(needs[i]);
            if (!result) { break; }
        }
        return result;
    }

    /// <summary>
    /// 變更過濾器圖案為是否需要篩選中.
    /// </summary>
    private void ChangeSearchImg(bool isOpen) {
        searchButton.texture = isOpen ? haveFilterImg : noSelectSearchImg;
    }

    /// <summary>
    /// 判斷是否可以使用限時家具.
    /// </summary>
    private bool CanUseMeta(FurnitureMeta checkMeta) {
        //沒有限制條件都可以直接使用.
        if (checkMeta.LimitedIndex != 0) {
            var limitedMeta = LimitedConditionMeta.Get(checkMeta.LimitedIndex);
            switch (limitedMeta.LimitedType) {
                case 1:
                    return PlayerData.Instance.buyCardTimes >= limitedMeta.LimitedNum;
                case 2:
                    // Treats rech as a bit mask: LimitedNum 3 tests bit 2, i.e. (rech >> 2) & 1.
                    return (PlayerData.Instance.rech >> (limitedMeta.LimitedNum - 1) & 1) != 0;
                case 3:
                    return PlayerData.Instance.GetWorksCount() >= limitedMeta.LimitedNum;
                case 4:
                    return LevelPrizeMeta.GetLv(PlayerData.Instance.Exp) >= limitedMeta.LimitedNum;
                case 5:
                    return PlayerData.Instance.loginDatTimes >= limitedMeta.LimitedNum;
                case 6:
                    return PlayerData.Instance.favourableWorks >= limitedMeta.LimitedNum;
            }
        }

        return true;
    }
    /// <summary>
    /// 判斷是否在可使用限制時間內.
    /// </summary>
    private bool InDate(FurnitureMeta checkMeta) {
        // Expects six dash-separated integers for year, month, day, hour, minute and second; the
        // furniture counts only when server time is strictly later.
        int[] limitDates = checkMeta.ActivateDate.Split('-').Select(x => int.Parse(x)).ToArray();
        DateTime limitDate = new DateTime(limitDates[0], limitDates[1], limitDates[2], limitDates[3], limitDates[4], limitDates[5]);
        return DateTime.Compare(NetWork.Instance.SystemTime,limitDate) > 0;
    }

    /// <summary>
    /// When LowCellRt is given, that cell is reused: it is re-initialised with the new data and
    /// re-parented under content instead of instantiating the prefab.
    /// </summary>
    protected override RectTransform CreateCellFunc(FurnitureMeta CellData, RectTransform ParentRt, RectTransform LowCellRt) {
        RectTransform ReturnRt;
        if (LowCellRt == null) {
            ReturnRt= Instantiate(itemPrefab, content).GetComponent<RectTransform>();
            ReturnRt.GetComponent<ItemScr>().Init(CellData, 3, null, null);
        } else {
            ReturnRt = LowCellRt;
            ReturnRt.GetComponent<ItemScr>().Init(CellData, 3, null, null);
            ReturnRt.SetParent(content);
        }
        return ReturnRt;

    }

    protected override void CleanCellFunc(RectTransform ParentRt) {
       
    }

    protected override void AddCellFunc(List<FurnitureMeta> CellList) {
        //Do nothing
    }
}
