/*
 * Builds and drives the scrolling furniture list of the shop view. The list has an owned section
 * followed by a shop section, and it can be narrowed by color, material, style and sub-type
 * filters. Init fixes the owned and shop id lists for the current mission. FiltrateModel then
 * builds the list for a slot, and FiltrateCallback narrows it when filters are set. SetOwnedCount
 * pads the owned section so shop cells start on a fresh row. The CoreUILoop overrides place each
 * cell under the owned or shop container, and the scroll methods turn row counts and label heights
 * into content offsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// A CoreUILoop over FurnitureMeta whose cells are split between two containers; mission ids 10001
/// and 19998 each switch the data sources and hide parts of the UI.
/// </summary>
[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[ReflectionUse]
public class ModelList : CoreUILoop<FurnitureMeta> {
    public Image imgNextPage;
    public GameObject grid0;
    public RectTransform ownedRt;
    public RectTransform shopRt;
    public RectTransform noOwnedLabelRt;
    public RectTransform noNeedTypeLabelRt;
    public RectTransform shopLabelRt;
    public RectTransform contentRt;
    public GameObject needPanel;
    public GameObject searchGo;
    public GameObject noSearchGo;
    public GameObject noCellGo;

    private ShopViewCore view;
    private TypeIconMeta.TypeIconSlot slot;
    /// <summary>
    /// Ids of owned furniture with the most recent first; AddOwned puts new purchases at the front.
    /// </summary>
    private List<int> ownedList;
    private List<int> shopList;
    private List<FurnitureMeta> cellList;
    private List<FurnitureMeta> resultList;
    /// <summary>
    /// Ids bought during this session; their cells stay in the shop container with a shown flag
    /// instead of moving into the owned section.
    /// </summary>
    private List<int> ownedLabelList;

    private float cellHeight;
    private float noOwnedLabelHeight;
    private float noNeedTypeLabelHeight;
    private float shopLabelHeight;

    /// <summary>
    /// Number of owned cells at the head of the current list, not counting the padding placeholder;
    /// the scroll math depends on it.
    /// </summary>
    private int typeOwnedCount;
    /// <summary>
    /// True while a list is being rebuilt, so that no cell is initialised as the currently selected
    /// model.
    /// </summary>
    private bool isChange;

    public FiltrateNeed needs;
    public int typeNeed;

    private float oldContentPos;
    private float timer;
    private float offsetTime = 0.1f;

    /// <summary>
    /// Furniture types in this array pass every attribute filter, and a slot made only of these
    /// types shows the no-need label when filters are active.
    /// </summary>
    private int[] noNeedType = new int[] { 611, 614, 617, 629, 645 };

    public FiltrateMgr filtrateMgr;
    public ScrollSwitchLabel switchLabel;

    public void Init(ShopViewCore view) {
        searchGo.SetActive(false);
        // The search button and guide mode are tied to mission 10001, and mission 19998 uses
        // collection data with no shop.
        noSearchGo.SetActive(view.missionMeta.MissionId != 10001);
        filtrateMgr = MainUI.Instance.GetPopup<FiltrateMgr>();
        filtrateMgr.InitUI();
        filtrateMgr.Reset();

        this.view = view;
        needs = null;
        typeNeed = 0;
        if (view.missionMeta.MissionId != 19998)
        {
            // Stock entries are ordered by descending time, so the newest acquisitions come first.
            ownedList = PlayerData.Instance.GetStockAll().OrderBy(stock => -stock.time).Select(stock => stock.id).ToList();
        }
        else
        {
            ownedList = CollectionMgr.unlocked;
        }
        // Packs the server time into one decimal number, in the same layout that ActivateDate
        // produces, so the two compare in time order.
        long nowDate = NetWork.Instance.SystemTime.Year * 10000000000
                + NetWork.Instance.SystemTime.Month * 100000000
                + NetWork.Instance.SystemTime.Day * 1000000
                + NetWork.Instance.SystemTime.Hour * 10000
                + NetWork.Instance.SystemTime.Minute * 100
                + NetWork.Instance.SystemTime.Second;
        if (view.missionMeta.MissionId != 19998)
        {
            // The shop holds activated, obtainable and not-yet-owned furniture whose activation
            // time has passed, ordered newest activation first and then by higher id.
            shopList = FurnitureMeta.GetAll().Where(meta => !ownedList.Exists(id => id == meta.FurnitureId)
                                                         && meta.IsActivate == Constants.ACTIVATE
                                                         && meta.LimitedIndex != Constants.CAN_NOT_OBTAIN
                                                         && ActivateDate(meta.ActivateDate) <= nowDate)
                                              .OrderBy(meta => -ActivateDate(meta.ActivateDate))
                                              .ThenBy(meta => -meta.FurnitureId)
                                              .Select(meta => meta.FurnitureId)
                                              .ToList();

            List<ActivitySpecialMeta> list = new List<ActivitySpecialMeta>(ActivitySpecialMeta.GetAll().Where(Current => Current.Type == Constants.ACTIVITY_TYPE_FURNITURE && Current.IsFurnitureShelf() && Current.IsFurnitureObtained()));
            if (list != null)
            {
                foreach (ActivitySpecialMeta item in list)
                {
                    foreach (int id in item.LImitFurnitureID)
                    {
                        // Activity-limited furniture is put at the very front of the shop unless
                        // it is already listed or owned.
                        if (!shopList.Contains(id) && !ownedList.Exists((int ID) => { return ID == id; }))
                        {
                            shopList.Insert(0, id);
                        }
                    }
                }
            }
        }
        else
        {
            shopList = new List<int>();
        }

        // Row and label heights must be read before any scroll method runs.
        InitSize();
        CleanCell();
        needPanel.SetActive(true);
        ownedLabelList = new List<int>();

        switchLabel.IsGuide = view.missionMeta.MissionId == 10001 ? true : false;

        // OnDisable removes these handlers again.
        PlayerData.Instance.OnGoldChange+= refresh;
        PlayerData.Instance.OnDiamondChange += refresh;
    }
    private void refresh()
    {

    }
    /// <summary>
    /// Returns true when the PlayerPrefs flag keyed by the furniture's name id is not 1; the
    /// CAN_SEE_CANNOT_UNLOCK and 101 limit kinds are never locked.
    /// </summary>
    private bool IsLock(FurnitureMeta meta) {
        bool enabled = false;
        if (meta.LimitedIndex != Constants.CAN_SEE_CANNOT_UNLOCK && meta.LimitedIndex != 101)
            enabled = PlayerPrefs.GetInt(meta.FurnitureNameId.ToString(), 0) != 1;
        return enabled;
    }

    /// <summary>
    /// Expects six dash-separated integers for year, month, day, hour, minute and second, each
    /// scaled into its own decimal digits; for example a month of 3 adds 300000000.
    /// </summary>
    private long ActivateDate(string date) {
        int[] dateSlice = date.Split('-').Select(int.Parse).ToArray();
        long dateTime = dateSlice[0] * 10000000000 + dateSlice[1] * 100000000 + dateSlice[2] * 1000000
                        + dateSlice[3] * 10000 + dateSlice[4] * 100 + dateSlice[5];
        return dateTime;
    }

    private void InitSize() {
        // Preferred heights from the layout elements are the units that ToShop, ScrollToModel and
        // NextPage count in.
        cellHeight = grid0.GetComponent<LayoutElement>().preferredHeight;
        noOwnedLabelHeight = noOwnedLabelRt.GetComponent<LayoutElement>().preferredHeight;
        noNeedTypeLabelHeight = noNeedTypeLabelRt.GetComponent<LayoutElement>().preferredHeight;
        shopLabelHeight = shopLabelRt.GetComponent<LayoutElement>().preferredHeight;
    }

    /// <summary>
    /// 根据槽位筛选模型
    /// </summary>
    /// <param name="slot"></param>
    public void FiltrateModel(TypeIconMeta.TypeIconSlot slot) {
        this.slot = slot;

        // A null slot only brings back the need panel and leaves the current list as it is.
        if (slot == null) {
            needPanel.SetActive(true);
            return;
        }

        needPanel.SetActive(false);
        ownedLabelList.Clear();

        if (view.missionMeta.MissionId == 19998)
        {
            // Owned items whose type belongs to the slot, grouped in the order of the slot's
            // TypesId; mission 19998 resolves them through FurnitureCareerMeta.
            cellList = ownedList.Where(id => Array.IndexOf(slot.TypesId, FurnitureCareerMeta.Get(id).FurnitureTypeId) >= 0)
                            .OrderBy(id => Array.IndexOf(slot.TypesId, FurnitureCareerMeta.Get(id).FurnitureTypeId))
                            .Select(FurnitureCareerMeta.Get)
                            .ToList();
        }
        else if (view.missionMeta.MissionId != 10001)
        {
            cellList = ownedList.Where(id => Array.IndexOf(slot.TypesId, FurnitureMeta.Get(id).FurnitureTypeId) >= 0)
                            .OrderBy(id => Array.IndexOf(slot.TypesId, FurnitureMeta.Get(id).FurnitureTypeId))
                            .Select(FurnitureMeta.Get)
                            .ToList();
        }
        else
        {
            cellList = new List<FurnitureMeta>();
        }

        // A one-time guide step: character 9 of the guide string is set to '2' and saved under the
        // key "Guide" plus the user id, so the step does not run again.
        if (view.missionMeta.MissionId != 10001 && view.missionMeta.MissionId != 19998 && PlayerData.Instance.guideDate1[9] != '2' && cellList.Count != 0) {
            string newSt = PlayerData.Instance.guideDate1.Remove(9, 1).Insert(9, "2");
            PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(newSt, 1);
            PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId,PlayerData.Instance.guideDate.ToString());

            // Sizes the guide highlight from the owned row count. With 5 cells, line is 2, height
            // is 814−292=522 and is raised to 530, and the width is 292+584=876 and is lowered to
            // 860.
            int line = (cellList.Count - 1) / 2;
            float height = 814 - 146 * line;
            float weight = 292 + 292 * line;
            GuideMgr.Instance.OwnedModel(new Vector2(1602, height > 530 ? height : 530), new Vector2(614, weight < 860 ? weight : 860));
        }

        if (view.missionMeta.MissionId != 10001 && view.missionMeta.MissionId != 19998)
        {
            // Shop items are appended after the owned ones, and only those that the shop view
            // model allows in this slot type.
            cellList.AddRange(shopList.Where(id => Array.IndexOf(slot.TypesId, FurnitureMeta.Get(id).FurnitureTypeId) >= 0 && view.shopViewModel.CanModelPlaceIn(slot.TypeIconId, FurnitureMeta.Get(id)))
                                 .OrderBy(id => Array.IndexOf(slot.TypesId, FurnitureMeta.Get(id).FurnitureTypeId))
                                 .Select(FurnitureMeta.Get)
                                 .ToList());
        }
        else if(view.missionMeta.MissionId != 19998)
        {
            foreach (var item in FurnitureGuide.GetAll())
            {
                if(slot.TypesId.Contains(FurnitureMeta.Get(item.FurnitureId).FurnitureTypeId))
                    cellList.Add(FurnitureMeta.Get(item.FurnitureId));
            }
        }

        // When filters are already set, FiltrateCallback rebuilds the list from cellList and does
        // the cell setup itself, so this method returns early.
        if (needs == null) {
            noNeedTypeLabelRt.gameObject.SetActive(false);
        } else {
            FiltrateCallback(needs);
            return;
        }
        CleanCell();
        isChange = true;

        SetOwnedCount(cellList);

        noCellGo.SetActive(cellList.Count <= 0);
        if (view.missionMeta.MissionId == 19998)
        {
            noCellGo.transform.Find("Text").GetComponent<Text>().text = TextContentMeta.GetText(11014);
        }
        else
        {
            noCellGo.transform.Find("Text").GetComponent<Text>().text = TextContentMeta.GetText(11323);
        }
        InitUILoop(cellList);
        isChange = false;
        typeNeed = 0;
    }

    /// <summary>
    /// Drops old placeholders (id 0) and counts leading cells that are owned and not bought this
    /// session. If that count is odd, a placeholder is inserted so the shop part starts on a new
    /// row: with 3 owned, the placeholder goes to index 3 and the first shop item moves to index 4.
    /// </summary>
    private void SetOwnedCount(List<FurnitureMeta> currentList) {
        currentList.RemoveAll(x => x.FurnitureId == 0);
        int index = currentList.Count;
        for (int i = 0; i < currentList.Count; i++) {
            if (!ownedList.Exists(x => x == currentList[i].FurnitureId) || ownedLabelList.Exists(x => x == currentList[i].FurnitureId)) {
                index = i;
                break;
            }
        }
        typeOwnedCount = index;
        noOwnedLabelRt.gameObject.SetActive(view.missionMeta.MissionId != 10001 && view.missionMeta.MissionId != 19998 && typeOwnedCount <= 0);
        if (index % 2 == 1) {
            FurnitureMeta meta = new FurnitureMeta();
            meta.FurnitureId = 0;
            currentList.Insert(index, meta);
        }
    }

    /// <summary>
    /// 刷新模型
    /// </summary>
    /// <param name="modelId"></param>
    public void RefreshModel(int modelId) {
        // Every cell in both containers is refreshed, and only cells whose id matches are passed
        // true.
        foreach (RectTransform rt in ownedRt) {
            ModelGrid grid = rt.GetComponent<ModelGrid>();
            grid.Refresh(grid.meta.FurnitureId == modelId);
        }

        foreach (RectTransform rt in shopRt) {
            ModelGrid grid = rt.GetComponent<ModelGrid>();
            grid.Refresh(grid.meta.FurnitureId == modelId);
        }
    }

    /// <summary>
    /// 添加新入库的模型
    /// </summary>
    /// <param name="id"></param>
    public void AddOwned(int id) {
        // The id is moved from the shop list to the front of the owned list and marked as bought
        // this session.
        ownedLabelList.Add(id);
        if (!ownedList.Exists(x => x == id))
            ownedList.Insert(0, id);
        shopList.RemoveAll(x => x == id);

        Slot slot = null;
        view.slotDic.TryGetValue(view.CurrentSlot, out slot);
        // The current slot is cleared first, so it is not among the slots collected below.
        if (slot != null && slot.furnitureMeta != null && slot.furnitureMeta.FurnitureId == id && slot.needPurchase)
            slot.needPurchase = false;

        //移除其他已打开slot的气泡
        List<Slot> slotPopulation = new List<Slot>();
        foreach (var item in view.slotDic.Values) {
            if (item.furnitureMeta != null && item.furnitureMeta.FurnitureId == id && item.needPurchase)
                slotPopulation.Add(item);
        }

        // When the model count is negative, that many of the collected slots, in enumeration
        // order, keep their purchase bubble; the rest are cleared.
        int modelCont = view.shopViewModel.GetModelCount(id);
        if (modelCont < 0) {
            slotPopulation.RemoveRange(0, -modelCont);
        }
        foreach (var item in slotPopulation) {
            item.needPurchase = false;
        }

        view.UpdateBuddleImage();
    }

    /// <summary>
    /// 判断model是否已拥有
    /// </summary>
    /// <param name="id">model的ID</param>
    /// <returns></returns>
    public bool IsOwend(int id) {
        return ownedList.Exists(x => x == id);
    }

    /// <summary>
    /// 滚动到模型位置
    /// </summary>
    /// <param name="modelId"></param>
    public void ScrollToModel(int modelId, Action callback = null) {
        List<FurnitureMeta> cellList;
        if(needs == null)
        {
            // Placeholders are removed, so indices here count real items only and differ from the
            // padded grid.
            cellList = this.cellList.Where(x => x.FurnitureId != 0).ToList();
        }
        else
        {
            cellList = resultList.Where(x => x.FurnitureId != 0).ToList();
        }
        
        int index = cellList.FindIndex(x => x.FurnitureId == modelId);

        //打开模块页面，无该类型时报错
        if (index >= 0) {
            float upHeight = 0f;
            bool haveOwned = ownedList.Exists(x => x == modelId);

            // Target rows in the shop part also skip the shop label, and when nothing is owned the
            // no-owned label lies above as well.
            if (typeOwnedCount > 0) {
                if (!haveOwned) {
                    upHeight = shopLabelHeight;
                }
            } else {
                upHeight = noOwnedLabelHeight + shopLabelHeight;
            }

            if (noNeedTypeLabelRt.gameObject.activeSelf) {
                upHeight += noNeedTypeLabelHeight;
            }

            int maxLine = Mathf.CeilToInt(cellList.Count / 2f);

            int line;
            if (typeOwnedCount > index) {
                line = Mathf.FloorToInt(index / 2f);
            } else {
                // After an odd owned count the placeholder shifts shop items down one slot.
                // Rounding up covers it: with 3 owned, index 3 maps to row 2.
                line = typeOwnedCount % 2 == 0 ? Mathf.FloorToInt(index / 2f) : Mathf.CeilToInt(index / 2f);
            }

            // Steps back one row when fewer than three rows remain from the target, and never goes
            // below row 0.
            line = maxLine - line >= 3 ? line : line - 1;
            line = line > 0 ? line : 0;

            float value = line * cellHeight + upHeight;
            SpeedinessStart(value, callback);
        }
    }

    /// <summary>
    /// 滚动到拥有的模型处
    /// </summary>
    public void ToOwned() {
        SpeedinessStart(0f, null);
    }

    /// <summary>
    /// 滚动到模型商店
    /// </summary>
    public void ToShop() {
        float toHeight;
        if (typeOwnedCount > 0) {
            // Rows of two: 3 owned cells take ceil(1.5)=2 rows, so the shop starts 2×cellHeight
            // down, plus 5.
            toHeight = Mathf.CeilToInt(typeOwnedCount / 2f) * cellHeight + 5f;
        } else {
            toHeight = noOwnedLabelHeight + 5f;
        }

        if (noNeedTypeLabelRt.gameObject.activeSelf) {
            toHeight += noNeedTypeLabelHeight;
        }

        SpeedinessStart(toHeight, null);
    }

    /// <summary>
    /// 搜索模型
    /// </summary>
    public void Search() {
        // Placeholders are stripped before the filter popup opens; the popup reports its choice
        // back through FiltrateCallback.
        cellList.RemoveAll(x => x.FurnitureId == 0);
        MainUI.Instance.ShowPopup<FiltrateMgr>(true).Init(FiltrateCallback, view);
    }

    /// <summary>
    /// 根据需求筛选回调
    /// </summary>
    /// <param name="needs"></param>
    private void FiltrateCallback(FiltrateNeed needs) {
        this.needs = needs;
        bool haveNeeds = needs.colorNeeds.Count > 0 || needs.materalNeeds.Count > 0 || needs.styleNeeds.Count > 0;
        searchGo.SetActive(haveNeeds && view.missionMeta.MissionId != 10001);
        noSearchGo.SetActive(!haveNeeds && view.missionMeta.MissionId != 10001);
        
        bool iscontains = false;
        // iscontains becomes true as soon as any slot type is outside noNeedType, so the label
        // shows only when every type is in it and a filter is set.
        foreach (var stype in slot.TypesId)
        {
            iscontains = iscontains || !noNeedType.Contains(stype);
        }
        noNeedTypeLabelRt.gameObject.SetActive(haveNeeds && !iscontains);
        resultList = new List<FurnitureMeta>();
        // The filter starts from the unpadded cellList, and SetOwnedCount then pads the result.
        cellList.RemoveAll(x => x.FurnitureId == 0);
        resultList = FiltrateFurniture(cellList);
        CleanCell();
        isChange = true;
        SetOwnedCount(resultList);
        noCellGo.SetActive(resultList.Count <= 0);
        noCellGo.transform.Find("Text").GetComponent<Text>().text = TextContentMeta.GetText(11323);
        InitUILoop(resultList);
        isChange = false;
        typeNeed = 0;
    }

    /// <summary>
    /// 筛选模型
    /// </summary>
    /// <param name="furnitureMeta"></param>
    /// <returns></returns>
    private List<FurnitureMeta> FiltrateFurniture(List<FurnitureMeta> furnitureList) {
        //根据颜色筛选模型
        List<FurnitureMeta> resultList = furnitureList;
        // The filters are applied one after another, so an item must pass every category that has
        // entries.
        if (needs.colorNeeds.Count > 0) {
            resultList = resultList.Where(x => IsTypeNeed(needs.colorNeeds, x.FurnitureColorId.ToList(), x)).ToList();
        }

        //根据材质筛选模型
        if (needs.materalNeeds.Count > 0) {
            resultList = resultList.Where(x => IsTypeNeed(needs.materalNeeds, x.FurnitureMaterialId.ToList(), x)).ToList();
        }

        //根据风格筛选模型
        if (needs.styleNeeds.Count > 0) {
            resultList = resultList.Where(x => IsTypeNeed(needs.styleNeeds, x.FurnitureStyleId.ToList(), x)).ToList();
        }

        //根据二级ID筛选模型
        if (typeNeed >= 600) {
            resultList = resultList.Where(x => x.FurnitureTypeId == typeNeed).ToList();
        }

        return resultList;
    }

    private bool IsTypeNeed(List<int> needs, List<int> attributes, FurnitureMeta furniture) {
        // Furniture of the types in noNeedType passes regardless of its attributes.
        if (noNeedType.Contains(furniture.FurnitureTypeId))
            return true;
        return IsNeed(needs, attributes);
    }

    /// <summary>
    /// AND match: every needed id must appear in attributes. An empty needs list yields true.
    /// </summary>
    private bool IsNeed(List<int> needs, List<int> attributes) {
        bool bNeed = true;
        for (int i = 0; i < needs.Count; i++) {
            bNeed = bNeed && attributes.Contains(needs[i]);
            if (!bNeed) {
                break;
            }
        }
        return bNeed;
    }

    /// <summary>
    /// 切换下一页箭头的透明度
    /// </summary>
    private void NextPageAlpha() {
        // Samples the content position every offsetTime (0.1 s). A still list fades the arrow to
        // full alpha over 0.7 s, and a moving one fades it to 0.5.
        if (timer < offsetTime) {
            timer += Time.deltaTime;
            return;
        }

        if (oldContentPos == ContentRtAnchoredPos) {
            if (imgNextPage.color.a != 1f) {
                DG.Tweening.DOTween.ToAlpha(() => imgNextPage.color, c => imgNextPage.color = c, 1f, 0.7f);
            }
        } else {
            if (imgNextPage.color.a == 1f) {
                DG.Tweening.DOTween.ToAlpha(() => imgNextPage.color, c => imgNextPage.color = c, 0.5f, 0.7f);
            }
        }

        oldContentPos = ContentRtAnchoredPos;
        timer = 0f;
    }

    /// <summary>
    /// “拥有”页签开关回调
    /// </summary>
    /// <param name="isOn"></param>
    public void OnOwned(bool isOn) {
        MusicTool.Instance.PlaySound();
        if (isOn) {
            ToOwned();
        }
    }

    /// <summary>
    /// “购买”页签开关回调
    /// </summary>
    /// <param name="isOn"></param>
    public void OnShop(bool isOn) {
        MusicTool.Instance.PlaySound();
        if (isOn) {
            ToShop();
        }
    }

    public void OnSearch() {
        MusicTool.Instance.PlaySound();
        Search();
    }

    public void OnReset() {
        MusicTool.Instance.PlaySound();
        filtrateMgr.Reset();
        // Reapplies the stored needs object after the filter manager has been reset.
        FiltrateCallback(needs);
        GuideMgr.Instance.LightHint(14023);

    }

    /// <summary>
    /// 页面滚动到下一页
    /// </summary>
    public void NextPage() {
        int viewHeight = 860;
        // Distance from the grid top, with the visible labels subtracted, to the view bottom,
        // taken modulo the row height; this is how much of the cut-off row is visible.
        int noEnoughHeight = (int)(ContentRtAnchoredPos + viewHeight - shopLabelHeight - (noOwnedLabelRt.gameObject.activeSelf ? noOwnedLabelHeight : 0f)
            - (noNeedTypeLabelRt.gameObject.activeSelf ? noNeedTypeLabelHeight : 0f)) % (int)cellHeight;
        float toPos;
        // If more than half of the cut row shows, the page moves so the next row is at the top;
        // otherwise the cut row becomes the top row. With a cellHeight of 300 and 200 visible,
        // toPos is 860+300−200=960.
        if (noEnoughHeight > cellHeight / 2f) {
            toPos = viewHeight + cellHeight - noEnoughHeight;
        } else {
            toPos = viewHeight - noEnoughHeight;
        }

        // The move is limited to the content that remains below the view, and nothing happens when
        // none remains.
        if (contentRt.sizeDelta.y - ContentRtAnchoredPos - viewHeight > toPos) {
            SpeedinessStart(ContentRtAnchoredPos + toPos, null);
        } else if (contentRt.sizeDelta.y - ContentRtAnchoredPos - viewHeight > 0f) {
            SpeedinessStart(ContentRtAnchoredPos + (contentRt.sizeDelta.y - ContentRtAnchoredPos - viewHeight), null);
        }
    }

    #region "CoreUILoop"

    protected override RectTransform InitGrid() {
        return Instantiate(grid0, ownedRt).GetComponent<RectTransform>();
    }

    protected override RectTransform CreateCellFunc(FurnitureMeta cellData, RectTransform parentRt, RectTransform lowCellRt) {
        RectTransform rect;
        // Placeholders count as owned so they fill the gap at the end of the owned container.
        bool bOwned = ownedList.Exists(id => id == cellData.FurnitureId) || cellData.FurnitureId == 0;
        bool bShow = ownedLabelList.Exists(id => id == cellData.FurnitureId);
        if (lowCellRt == null) {
            // A recycled rect is reparented instead of instantiating a new one, because its data
            // may now belong to the other section.
            rect = Instantiate(grid0, bOwned && !bShow ? ownedRt : shopRt).GetComponent<RectTransform>();
        } else {
            rect = lowCellRt;
            rect.SetParent(bOwned && !bShow ? ownedRt : shopRt);
        }
        bool bPlace = view.shopViewModel.CanModelPlaceIn(view.CurrentSlot, cellData);
        rect.GetComponent<ModelGrid>().Init(view, this, cellData, bOwned, bShow, cellData.FurnitureId == view.CurrentModel && !isChange, bPlace);
        return rect;
    }

    protected override void RefreshCellFunc(FurnitureMeta cellData, RectTransform rect) {
        bool bOwned = ownedList.Exists(id => id == cellData.FurnitureId) || cellData.FurnitureId == 0;
        bool bShow = ownedLabelList.Exists(id => id == cellData.FurnitureId);
        rect.SetParent(bOwned && !bShow ? ownedRt : shopRt);
        bool bPlace = view.shopViewModel.CanModelPlaceIn(view.CurrentSlot, cellData);
        rect.GetComponent<ModelGrid>().Init(view, this, cellData, bOwned, bShow, cellData.FurnitureId == view.CurrentModel && !isChange, bPlace);
    }

    /// <summary>
    /// Children of both containers are collected first and then destroyed. Destroy completes only
    /// at the end of the frame, so deactivating them hides them at once.
    /// </summary>
    protected override void CleanCellFunc(RectTransform parentRt) {
        List<GameObject> list = new List<GameObject>();
        foreach (RectTransform rt in ownedRt) {
            list.Add(rt.gameObject);
        }
        foreach (RectTransform rt in shopRt) {
            list.Add(rt.gameObject);
        }

        for (int i = 0; i < list.Count; i++) {
            list[i].SetActive(false);
            Destroy(list[i]);
        }
    }

    protected override void AddCellFunc(List<FurnitureMeta> cellList) {

    }
    #endregion

    void Update() {
        // BaseUpdate drives the base loop each frame, before the arrow alpha is sampled.
        BaseUpdate();
        NextPageAlpha();
    }
    private void OnDisable()
    {
        PlayerData.Instance.OnGoldChange -= refresh;
        PlayerData.Instance.OnDiamondChange -= refresh;
    }
}
