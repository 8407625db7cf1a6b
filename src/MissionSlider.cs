/*
 * Fills the mission pager with MissionItem cells and page markers, and fades the visible cards
 * while a touch is held outside their info area. The base control calls CreateCellFunc,
 * CleanCellFunc, ChangePage and ChangeRatio. This class reuses recycled cells, builds markers once
 * per list, widens markers by scroll ratio, and drives setAlpha from ChangeRatio. CleanBack and
 * ReLoadBack work as a pair: CleanBack collects the shown items, and ReLoadBack waits for each of
 * them to report back before firing its callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class MissionSlider : MissionSliderControl<MissionMeta>
{
    [SerializeField]
    private GameObject pagePrefab;
    [SerializeField]
    private RectTransform pageParent;
    [SerializeField]
    private GameObject itemPrefab;
    [SerializeField]
    private ScrollRect rect;
    [SerializeField]
    private float pageMinLength;
    [SerializeField]
    private float pageChangeLength;

    /// <summary>
    /// Null until ChangePage first builds the markers; Clean sets it back to null so the next list
    /// rebuilds them.
    /// </summary>
    private List<LayoutElement> pageList;
    private List<MissionItem> itemList;
    private Action ReLoadCallback;
    /// <summary>
    /// Counts the items that have finished reloading since the last ReLoadBack.
    /// </summary>
    private int callbackNum = 0;

    public MissionSlider()
    {
        // touchTime is only read while touchStatus is -1, and every path that sets -1 updates
        // touchTime first.
        touchTime = -1f;
    }

    public void Clean()
    {
        if (pageList != null)
        {
            pageList.Clear();
            pageList = null;
        }
        // Children of both the cell parent and the marker parent are destroyed, and itemList
        // becomes an empty list.
        CleanCellFunc(parentRt);
        CleanCellFunc(pageParent);
        itemList = new List<MissionItem>();
    }

    public void CleanBack()
    {
        // itemList is rebuilt from the cells currently shown, so it must already exist (Clean
        // creates it), and every shown cell needs a MissionItem.
        itemList.Clear();
        for (int rep = 0; rep < showCellRt.Length; rep++)
        {
            itemList.Add(showCellRt[rep].GetComponent<MissionItem>());
        }
        for (int rep = 0; rep < itemList.Count; rep++)
        {
            itemList[rep].CleanBack();
        }
    }

    public void ReLoadBack(Action callback)
    {
        // The counter and callback reset on each call. With no items nothing reports back, so the
        // callback is not reached from here.
        callbackNum = 0;
        ReLoadCallback = callback;
        for (int rep = 0; rep < itemList.Count; rep++)
        {
            itemList[rep].ReLoadBack(ReLoadFinish);
        }
    }

    private void ReLoadFinish()
    {
        callbackNum += 1;
        if (callbackNum >= itemList.Count)
        {
            ReLoadCallback();
            FirstUIMgr.Instance.LoadMissionBack();
        }
    }

    protected override RectTransform CreateCellFunc(MissionMeta cellData, RectTransform parentRt, RectTransform lowCellRt, int all, int idx)
    {
        RectTransform obj;
        // A recycled cell from the base control is reparented and reused; only new cells are sized
        // to the game's width and height through their LayoutElement.
        if (lowCellRt != null)
        {
            obj = lowCellRt;
            obj.SetParent(parentRt);
        }
        else
        {
            obj = UnityEngine.Object.Instantiate(itemPrefab, parentRt).GetComponent<RectTransform>();
            var LayoutElement = obj.GetComponent<LayoutElement>();
            LayoutElement.preferredWidth = RateAdaptation.Instance.GameWidth;
            LayoutElement.preferredHeight = RateAdaptation.Instance.GameHeight;
        }
        var item = obj.GetComponent<MissionItem>();
        // Both paths re-initialise the item with the new data, the scroll rect, this slider and
        // its index.
        item.Init(cellData, rect, this,idx);
        return obj;
    }

    protected override void CleanCellFunc(RectTransform parentRt)
    {
        // Children are gathered first and destroyed afterwards, so the transform being enumerated
        // is not changed mid-loop. Object.Destroy removes them at the end of the frame.
        List<GameObject> list = new List<GameObject>();
        foreach (RectTransform rt in parentRt)
        {
            list.Add(rt.gameObject);
        }

        for (int rep = 0; rep < list.Count; rep++)
        {
            UnityEngine.Object.Destroy(list[rep]);
        }
    }

    protected override void AddCellFunc(List<MissionMeta> cellList)
    {

    }

    protected override void ChangePage(int page, int pageMax)
    {
        // Markers are created only on the first call, one per page up to pageMax. Later calls
        // leave them as they are until Clean resets pageList.
        if (pageList == null)
        {
            pageList = new List<LayoutElement>();
            for (int rep = 0; rep < pageMax; rep++)
            {
                pageList.Add(UnityEngine.Object.Instantiate(pagePrefab, pageParent).GetComponent<LayoutElement>());
            }
        }
    }

    protected override void ChangeRatio(int pageSmall, int pageBig, float ratioSmall, float ratioBig)
    {
        if (pageList != null)
        {
            // Page indexes beyond the marker count are skipped.
            if (pageSmall < pageList.Count)
            {
                // Width grows linearly with the ratio: with pageMinLength 20 and pageChangeLength
                // 40, ratio 0.5 gives 40 and ratio 1 gives 60.
                pageList[pageSmall].preferredWidth = pageMinLength + pageChangeLength * ratioSmall;
            }

            if (pageBig < pageList.Count)
            {
                pageList[pageBig].preferredWidth = pageMinLength + pageChangeLength * ratioBig;
            }

            MissionItem small = null;
            MissionItem big = null;
            // Shown cells are matched to the two pages by MissionId; a cell that matches the small
            // page is not also tested against the big one.
            foreach (var rt in showCellRt)
            {
                var item = rt.GetComponent<MissionItem>();
                if (pageSmall < dataList.Count && item.MissionId == dataList[pageSmall].MissionId)
                {
                    small = item;
                }
                else if (pageBig < dataList.Count && item.MissionId == dataList[pageBig].MissionId)
                {
                    big = item;
                }
            }
            // The card fade only advances when the base control calls ChangeRatio, and only while
            // markers exist.
            setAlpha(small, big);
        }

    }



    private float touchTime;
    /// <summary>
    /// 1 while a press outside the info area and buttons is held, -1 during the fade-in after
    /// release or refocus, 0 when idle at full alpha.
    /// </summary>
    private int touchStatus;
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            // Regaining focus starts the same fade-in as a release, so cards return to full alpha
            // after half a second.
            touchStatus = -1;
            touchTime = Time.time;
        }
    }
    private bool clickContain(MissionItem item)
    {
        if (item == null)
        {
            return false;
        }
        // The paths are fixed: the item needs Panel/MissionInfo with a Button child, and this
        // slider's parent needs BackBtn and FeaturesBtn.
        RectTransform MissionInfo = item.transform.Find("Panel/MissionInfo") as RectTransform;
        RectTransform MissionInfoShare = item.transform.Find("Panel/MissionInfo/Button")as RectTransform;
        RectTransform BackBtn = transform.parent.Find("BackBtn") as RectTransform;
        RectTransform FeaturesBtn = transform.parent.Find("FeaturesBtn") as RectTransform;

        Rect InfoRect = new Rect();
        InfoRect.width = MissionInfo.rect.width;
        InfoRect.height = MissionInfo.rect.height;
        // Each rect is centred on the object's screen position, then shifted by half its size. The
        // info rect lies below that point, the share rect above it, and the two buttons' rects to
        // the right and below.
        InfoRect.center = Camera.main.WorldToScreenPoint(MissionInfo.transform.position);
        InfoRect.center -= new Vector2(0, InfoRect.height / 2) ;

        Rect ShareRect = new Rect();
        // The share rect uses the info panel's size, not the button's.
        ShareRect.width = MissionInfo.rect.width;
        ShareRect.height = MissionInfo.rect.height;
        ShareRect.center = Camera.main.WorldToScreenPoint(MissionInfoShare.transform.position);
        ShareRect.center += new Vector2(0, ShareRect.height / 2);

        Rect backRect = new Rect();
        backRect.width = BackBtn.rect.width;
        backRect.height = BackBtn.rect.height;
        backRect.center = Camera.main.WorldToScreenPoint(BackBtn.transform.position);
        backRect.center += new Vector2(backRect.width / 2, -backRect.height / 2);

        Rect featureRect = new Rect();
        featureRect.width = FeaturesBtn.rect.width;
        featureRect.height = FeaturesBtn.rect.height;
        featureRect.center = Camera.main.WorldToScreenPoint(FeaturesBtn.transform.position);
        featureRect.center += new Vector2(featureRect.width / 2, -featureRect.height / 2);

        // Returns true when the pointer is inside any of the four rects, which stops a press there
        // from starting the fade.
        if (! InfoRect.Contains(Input.mousePosition) &&
            ! ShareRect.Contains(Input.mousePosition) &&
            ! backRect.Contains(Input.mousePosition) &&
            ! featureRect.Contains(Input.mousePosition))
        {
            return false;
        }
        return true;
    }
    private void setAlpha(MissionItem small, MissionItem big)//透明
    {
        // Nothing to fade when neither page has a shown cell.
        if (small == null && big==null)
        {
            return;
        }
        var ss = PlayerData.Instance.guideDate1[2];
        // When index 2 of guideDate1 is '0' or '1' the cards never fade.
        if (ss.Equals('0') || ss.Equals('1'))
            return;
        // A fade starts only on the frame the button goes down, with no popup shadow showing and
        // the pointer outside both cards' info area and buttons.
        if (Input.GetMouseButtonDown(0) && 
            !MainUI.Instance.popUpShadow.gameObject.activeSelf &&
            !clickContain(small) &&
            !clickContain(big))
        {
            touchTime = Time.time;
            touchStatus = 1;
        }
        if (Input.GetMouseButton(0) && !MainUI.Instance.popUpShadow.gameObject.activeSelf)
        {
            if (touchStatus == 1)
            {
                if (small != null)
                {
                    // At 7 per second of frame time a card goes from 1 to 0 in about 0.14 s,
                    // roughly nine frames at 60 fps.
                    small.PanelAlpha -= Time.deltaTime * 7;
                }
                if (big != null)
                {
                    big.PanelAlpha -= Time.deltaTime * 7;
                }
            }
        }
        if (Input.GetMouseButtonUp(0))
        {
            touchStatus = -1;
            touchTime = Time.time;
        }
        if (touchStatus == -1)
        {
            // For 0.5 s after release, alpha rises at the same rate. After that touchStatus
            // becomes 0 and alpha is set to exactly 1, so a fade-in cut short still ends fully
            // opaque.
            if (Time.time - touchTime < 0.5f)
            {

                if (small != null)
                {
                    small.PanelAlpha += Time.deltaTime * 7;
                }
                if (big != null)
                {
                    big.PanelAlpha += Time.deltaTime * 7;
                }
            }
            else
            {
                touchStatus = 0;
                if (small != null)
                {
                    small.PanelAlpha = 1;
                }
                if (big != null)
                {
                    big.PanelAlpha = 1;
                }
            }
        }


    }

}
