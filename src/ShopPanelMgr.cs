/*
 * Runs the shop panel's two tabs, new arrivals (index 1) and type view (index 3). It switches
 * their labels, load requests and draw order, and works out whether the red point should show.
 * wakeShop must run before any tab switch, since it builds the shopUI list that LabelIndex indexes
 * into. OnClickClose resets the views' shared static flags and hides the panel, and Awake keeps
 * the first instance as Instance.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Threading;

public class ShopPanelMgr : MonoBehaviour, IPanelUIBase
{
    [SerializeField]
    NewArrivalsView newArrivalsView;
    [SerializeField]
    TypeView typeView;
    [SerializeField]
    GameObject newLabelOn;
    [SerializeField]
    GameObject newLabelOff;
    [SerializeField]
    GameObject newLabeMark;
    [SerializeField]
    GameObject typeLabelOn;
    [SerializeField]
    GameObject typeLabelOff;
    [SerializeField]
    GameObject typeLabelMark;
    [SerializeField]
    GameObject redPoint;
    [SerializeField]
    BuyItemPanelMgr buyItemPanelMgr;
    [SerializeField]
    GameObject shadeGo;
    [SerializeField]
    RectTransform contentPanel;
    [SerializeField]
    RectTransform topBtnNew;
    [SerializeField]
    RectTransform topBtnType;

    int labelIndex = 1;
    int helpIndex;
    /// <summary>
    /// Holds the arrivals view at 0 and the type view at 1; built once by wakeShop.
    /// </summary>
    private List<RectTransform> shopUI;
    /// <summary>
    /// Static flag cleared by wakeShop and set true by the thread that OnClickClose starts.
    /// </summary>
    public static bool threadStop = false;
    bool wakeup = false;

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="ShopPanelMgr"/> set red point.
    /// </summary>
    /// <value><c>true</c> if set red point; otherwise, <c>false</c>.</value>
    public bool SetRedPoint
    {
        set
        {
            redPoint.SetActive(value);
        }
    }

    public void wakeShop()
    {
        if (shopUI == null)
        {
            shopUI = new List<RectTransform>();
            shopUI.Add(newArrivalsView.GetComponent<RectTransform>());
            shopUI.Add(typeView.GetComponent<RectTransform>());
        }
        // At Rate 1 the content panel and both tab buttons get fixed widths; other rates keep
        // their layout sizes.
        if (RateAdaptation.Instance.Rate == 1)
        {
            contentPanel.sizeDelta = new Vector2(1532f, contentPanel.sizeDelta.y);
            topBtnNew.sizeDelta = new Vector2(769f, topBtnNew.sizeDelta.y);
            topBtnType.sizeDelta = new Vector2(769f, topBtnType.sizeDelta.y);
        }
        threadStop = false;

        wakeup = true;
        // Lights the first tab's labels without going through LabelIndex, so no view is loaded
        // here, while initPanel puts the arrivals view into its waiting state.
        InitLabel(1);
        newArrivalsView.initPanel();
    }

    public void InitData()
    {
        LabelIndex = 1;
    }

    private IEnumerator Wait(float second, Action callback)
    {
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    /// <summary>
    /// Gets or sets the index of the label.
    /// </summary>
    /// <value>The index of the label.</value>
    public int LabelIndex
    {
        get { return labelIndex; }
        set
        {
            // Only the selected view gets show true, so the other view's GetInit returns at once.
            // A value other than 1 or 3 leaves both labels off and the sibling order unchanged.
            InitLabel(value);
            labelIndex = value;
            newArrivalsView.GetInit(value == 1);
            typeView.GetInit(value == 3);

            helpIndex = 10401;

            shadeGo.SetActive(false);

            if (value == 1)
            {
                // As last sibling this view is drawn above the other one.
                shopUI[0].SetAsLastSibling();
            }

            if(value == 3)
            {
                shopUI[1].SetAsLastSibling();
            }
        }
    }

    private void InitLabel(int value)
    {
        newLabelOn.SetActive(value == 1);
        newLabelOff.SetActive(value != 1);
        newLabeMark.SetActive(value == 1);

        typeLabelOn.SetActive(value == 3);
        typeLabelOff.SetActive(value != 3);
        typeLabelMark.SetActive(value == 3);

    }

    public bool CanShowRedPoint()
    {
        // Skips items marked CAN_SEE_CANNOT_UNLOCK and inactive items, and returns true at the
        // first item whose condition is met but which the player has not unlocked.
        List<FurnitureMeta> itemMetaList = FurnitureMeta.GetAll().Where(Current =>
            Current.LimitedIndex != Constants.CAN_SEE_CANNOT_UNLOCK && Current.IsActivate == Constants.ACTIVATE).ToList().
                OrderBy(Current => Current.LimitedIndex).ToList();
        foreach (FurnitureMeta itemData in itemMetaList)
        {
            if(CanUnlock(itemData) && !PlayerData.Instance.IsUnlock(itemData.FurnitureId.ToString()))
            {
                return true;
            }
        }
        return false;
    }

    private bool CanUnlock(FurnitureMeta itemMeta)
    {
        int useProValue = CurrentProValue(itemMeta);
        int limitedValue = 0;
        // Indexes of 101 and above have no condition lookup. limitedValue stays 0 and
        // CurrentProValue returns -1, so -1 >= 0 fails and such items never count as unlockable.
        if (itemMeta.LimitedIndex < 101)
        {
            limitedValue = LimitedConditionMeta.Get(itemMeta.LimitedIndex).LimitedNum;
        }
        if(useProValue >= limitedValue)
        {
            return true;
        }
        return false;
    }

    private int CurrentProValue(FurnitureMeta itemMeta)
    {
        if (itemMeta.LimitedIndex < 101)
        {
            switch (LimitedConditionMeta.Get(itemMeta.LimitedIndex).LimitedType)
            {
                case 1:
                    return PlayerData.Instance.buyCardTimes;
                case 2:
                    // Type 2 tests one bit of rech: a LimitedNum of 3 checks bit 2 and returns 100
                    // when it is set, which meets the limit of 3, or 0 when it is clear, which
                    // does not.
                    if (((PlayerData.Instance.rech >> (LimitedConditionMeta.Get(itemMeta.LimitedIndex).LimitedNum - 1)) & 1) == 0)
                    {
                        return 0;
                    }
                    else
                    {
                        return 100;
                    }
                case 3:
                    return PlayerData.Instance.GetWorksCount();
                case 4:
                    return LevelPrizeMeta.GetLv(PlayerData.Instance.Exp);
                case 5:
					return PlayerData.Instance.loginDatTimes;
                case 6:
                    return PlayerData.Instance.favourableWorks;
                default:
                    break;
            }
        }
        // Unknown condition types also fall through to -1.
        return -1;
    }

    public void OnClickButton(int index)
    {
        // Clicking the current tab does nothing, so no sound plays and neither view reloads.
        if (index == labelIndex)
        {
            return;
        }
        shadeGo.SetActive(true);
        // labelIndex is updated before the LabelIndex setter runs. That setter hides shadeGo
        // again.
        labelIndex = index;

        MusicTool.Instance.PlaySound();
        LabelIndex = index;


    }

    /// <summary>
    /// 轉至購買窗
    /// </summary>
    /// <param name="meta">Meta.</param>
    /// <param name="canBuy">Can buy.</param>
    /// <param name="callBack">Call back.</param>
    public void ShiftBuyPanel(FurnitureMeta meta, int canBuy,  Action<int> callBack)
    {
        MusicTool.Instance.PlaySound();
        buyItemPanelMgr.Init(meta, canBuy, 0, callBack);
    }

    public void OnClickClose()
    {
        // threadStop is set on the new thread, so it may still be false when this method returns.
        Thread t1 = new Thread(GoThread);
        t1.Start();
        NewArrivalsView.isClose = true;
        TypeView.isClose = true;
        wakeup = false;
        MusicTool.Instance.PlaySound();
        // A fresh FiltrateNeed drops the type view's filters before the next opening.
        typeView.needs = new FiltrateNeed();
        MainUI.Instance.HidePanel();
    }

    void GoThread()
    {
        threadStop = true;
    }

    public void OnClickHelp()
    {
        MainUI.Instance.ShowFaq(helpIndex);
    }

    public void SkipShow(bool isBack)
    {
        // isBack is ignored, so the red point is recomputed every time the panel is shown this
        // way.
        SetRedPoint = CanShowRedPoint();
    }

    public void SkipHide()
    {
    }


    public void BackShow(bool isBack)
    {

    }

    public void BackHide()
    {

    }

    public static ShopPanelMgr Instance { get; private set; }

    void Awake()
    {
        // Only the first instance registers; later ones leave Instance unchanged, and OnDestroy
        // clears it only when the registered object is destroyed.
        if (Instance == null)
        {
            Instance = this;
        }
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
