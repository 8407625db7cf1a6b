/*
 * Displays one furniture shop tile. Init fills in the name, price, labels, lock state and owned
 * count from a FurnitureMeta. Update requests the small picture only while the tile sits inside
 * the visible band of the scrolling shop list. A click in ButtonFunc opens the level-reward popup
 * for level-locked items, sends a claim request for limited items whose condition is met, and
 * otherwise opens the buy popup. The claim reply in GetRewardBack applies the reward and calls
 * Init again, so Init resets every visual that earlier calls may have changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class ItemScr : MonoBehaviour
{
    [SerializeField]
    private RawImage furnitureTexture;
    [SerializeField]
    private GameObject limitLabel;
    [SerializeField]
    private GameObject hotLabel;
    [SerializeField]
    private GameObject newLabel;
    [SerializeField]
    private GameObject priceLabel;
    [SerializeField]
    private Text furnitureNametext;
    [SerializeField]
    private Text priceText;
    [SerializeField]
    private Image priceIcon;
    [SerializeField]
    private Sprite lockBarImg;
    [SerializeField]
    private Sprite canUnlockImg;
    [SerializeField]
    private GameObject AmountObj;
    [SerializeField]
    private Text countText;
    [SerializeField]
    private GameObject loadingObj;
    [SerializeField]
    private Text txtLockLv;
    [SerializeField]
    private GameObject LockObj;
    [SerializeField]
    private List<Sprite> icoImg;
    [SerializeField]
    private Material grayMaterial;
    [SerializeField]
    private GameObject timeLabel;
    [SerializeField]
    private Text timeTxt;
    /// <summary>
    /// Item shown by this tile; set by Init and read by every later method.
    /// </summary>
    private FurnitureMeta saveMeta;
    private StockBean temp;
    /// <summary>
    /// Passed unchanged to the buy popup; nothing here changes it from 2.
    /// </summary>
    private int canBuy = 2;
    /// <summary>
    /// Selects the label logic: 1 and 3 show the limit, new, hot and price labels, while 2 sets
    /// none. It also picks the name width limit and is -1 until Init.
    /// </summary>
    private int listIndex = -1;
    private string hotDataTime;
    private Action callBack;
    /// <summary>
    /// Set by LevelUnlock; when true, a click opens the level reward popup instead of buying.
    /// </summary>
    private bool isLevelLock;
    /// <summary>
    /// 是否加载
    /// </summary>
    private bool loadStatus = false;
    private LevelPrizeMeta levelMeta;
    /// <summary>
    /// LevelId of the first unreached level that grants this item; it is passed to the reward
    /// popup.
    /// </summary>
    private int prizeFurniLv;

    /// <summary>
    /// True only while the tile's world y lies strictly between the list's static bottom and top
    /// bounds.
    /// </summary>
    private bool isShoudShow()
    {
        if (transform.position.y > ShopUILoopPlus<List< FurnitureMeta>>.bottomImgShowPos && transform.position.y < ShopUILoopPlus<List<FurnitureMeta>>.topImgShowPos)
        {
            return true;
        }
        return false;
    }

    private void Update()
    {
        // Skips all loading work while the shop view is closed.
        if (NewArrivalsView.isClose)
            return;
        if (isShoudShow())
        {
            // loadStatus makes the request fire once per entry into the visible band; leaving the
            // band clears it, so scrolling back in requests the picture again.
            if (!loadStatus)
            {
                loadStatus = true;
                furnitureTexture.texture = null;
                loadingObj.SetActive(true);
                // The task is keyed by the texture's GameObject, which is how Init and OnDisable
                // cancel it.
                RemoteTextureManager.Instance.AddFunitureSmallPicTask(saveMeta.FurnitureFileName, furnitureTexture.gameObject, tex =>
                {
                    loadingObj.SetActive(false);
                    furnitureTexture.texture = tex;
                });
            }
        }
        else if (loadStatus)
        {
            loadStatus = false;
        }
    }

    public void cleardata()
    {
        furnitureTexture.texture = null;
    }

    #region Init
    public void Init(FurnitureMeta itemMeta, int listIndex, string hotDataTime = null, Action callBack = null)
    {
        saveMeta = itemMeta;
        this.listIndex = listIndex;
        this.hotDataTime = hotDataTime;
        this.callBack = callBack;

        // Tiles are reused with different items, so loading state, colours, material and icons are
        // reset before the new item is applied.
        loadStatus = false;
        furnitureTexture.texture = null;
        loadingObj.SetActive(true);
        // Cancels any picture still loading for the previous item so it cannot land on this one.
        RemoteTextureManager.Instance.CancelTask(furnitureTexture.gameObject);
        furnitureNametext.color = new Color(74 / 255f, 74 / 255f, 74 / 255f);
        priceText.color = new Color(74 / 255f, 74 / 255f, 74 / 255f);
        furnitureTexture.material = null;
        furnitureTexture.color = new Color(1, 1, 1, 1);
        priceIcon.color = new Color(74 / 255f, 74 / 255f, 74 / 255f);

        // icoImg holds normal icons at 0 and 2 and locked variants at 1 and 3, diamond first, so
        // it needs four entries.
        if (saveMeta.PriceDiamond1 > 0)
        {
            priceIcon.sprite = icoImg[0];
        }
        else
        {
            priceIcon.sprite = icoImg[2];
        }
        AmountObj.SetActive(true);
        LockObj.SetActive(false);
        timeLabel.SetActive(false);
        // A tile whose item is not on the shelf is hidden but still filled in.
        gameObject.SetActive(saveMeta.IsFurnitureShelf());
        if (saveMeta.LimitedIndex == Constants.CAN_NOT_OBTAIN)
        {
            LimitCountDown();
        }
        switch (listIndex)
        {
            case 1:
                // Label priority is limit, then new, then hot; each lower label shows only when
                // those above are off, and the price label needs limit and hot off plus
                // LimitedIndex 101.
                limitLabel.SetActive(saveMeta.LimitedIndex == 102 || saveMeta.LimitedIndex == Constants.CAN_NOT_OBTAIN);
                newLabel.SetActive(!limitLabel.activeSelf && ShowLabelDate(saveMeta.ActivateDate));
                if (hotDataTime != null)
                {
                    // In list 1 the hot entry must match the given hot date and contain this
                    // furniture.
                    var hotIndex = new List<FurnitureHotIndexMeta>(FurnitureHotIndexMeta.GetAll()).Find(x => x.HoteDateString == hotDataTime && x.FurnitureID.Contains(saveMeta.FurnitureId));
                    hotLabel.SetActive(!limitLabel.activeSelf && !newLabel.activeSelf && hotIndex != null && ShowLabelDate(hotIndex.HoteDateString));
                }
                priceLabel.SetActive(!limitLabel.activeSelf && !hotLabel.activeSelf && saveMeta.LimitedIndex == 101);
                break;
            case 2:
                break;
            case 3:
                limitLabel.SetActive(saveMeta.LimitedIndex == 102 || saveMeta.LimitedIndex == Constants.CAN_NOT_OBTAIN);
                newLabel.SetActive(!limitLabel.activeSelf && ShowLabelDate(saveMeta.ActivateDate));
                // List 3 ignores the hot date and uses the last hot entry containing the
                // furniture.
                var hotIndex2 = new List<FurnitureHotIndexMeta>(FurnitureHotIndexMeta.GetAll()).FindLast(x => x.FurnitureID.Contains(itemMeta.FurnitureId));
                hotLabel.SetActive(!limitLabel.activeSelf && !newLabel.activeSelf && hotIndex2 != null && ShowLabelDate(hotIndex2.HoteDateString));
                priceLabel.SetActive(!limitLabel.activeSelf && !hotLabel.activeSelf && saveMeta.LimitedIndex == 101);
                break;
            default:
                break;
        }
        FormatNameTxt();
        // The diamond price wins when positive, else the dollar price; N0 adds group separators,
        // so 12500 shows as 12,500 in an English culture.
        priceText.text = (itemMeta.PriceDiamond1 > 0 ? itemMeta.PriceDiamond1 : itemMeta.PriceDollar1).ToString("N0");
        // LevelUnlock runs after the reset above so its grey styling is not overwritten.
        LevelUnlock();
        // The stock check comes last, so owning the item shows the count even on a level-locked
        // tile whose count LevelUnlock hid.
        temp = PlayerData.Instance.GetStock(itemMeta.FurnitureId);
        if (temp != null)
        {
            AmountObj.SetActive(true);
            countText.text = temp.count.ToString();
        }
        else
        {
            AmountObj.SetActive(false);
        }
    }

    /// <summary>
    /// Cuts the name once the summed glyph advances reach a width limit that depends on the list (1
    /// or other) and on whether the rate is exactly 1. Example: with limit 284 and 30-unit glyphs
    /// the width reaches 300 at i = 9, so the first nine characters plus "..." are shown.
    /// </summary>
    private void FormatNameTxt()
    {
        string name = FurnitureNameMeta.Get(saveMeta.FurnitureId).FurnitureName;
        furnitureNametext.text = name;
        float width = 0;
        var index = 0;
        var font = furnitureNametext.font;
        // Glyphs must be requested into the font texture first so GetCharacterInfo returns valid
        // advances.
        font.RequestCharactersInTexture(furnitureNametext.text, furnitureNametext.fontSize);
        for (int i = 0; i < furnitureNametext.text.Length; i++)
        {
            CharacterInfo info;
            font.GetCharacterInfo(furnitureNametext.text[i], out info, furnitureNametext.fontSize);
            width += info.advance;

            if (listIndex == 1)
            {
                float width_limit= RateAdaptation.Instance.Rate == 1 ? 315f : 285f;
                if (width >= width_limit)
                {
                    index = i;
                    break;
                }
            }
            else
            {
                float width_limit = RateAdaptation.Instance.Rate == 1 ? 284f : 255f;
                if (width >= width_limit)
                {
                    index = i;
                    break;
                }
            }
        }
        // index stays 0 when the limit is never reached or is reached on the first character, and
        // the name is then left whole.
        if (index > 0)
            furnitureNametext.text = string.Format("{0}...", name.Substring(0, index));
    }


    #region 底部标志判断
    /// <summary>
    /// 时间范围判断
    /// </summary>
    /// <returns>The date.</returns>
    /// <param name="dataString">Date string.</param>
    private bool ShowLabelDate(string dataString)
    {
        // Expects "year-month-day" with numeric parts; other input makes Parse or the indexing
        // throw. The window starts at that day's midnight and lasts seven days against server
        // time, including the start and excluding the end.
        var tempTime = dataString.Split('-').Select(int.Parse).ToArray();
        DateTime start = new DateTime(tempTime[0], tempTime[1], tempTime[2]);
        DateTime end = start.AddSeconds(7 * 24 * 3600);
        return DateTime.Compare(end, NetWork.Instance.SystemTime) > 0 && DateTime.Compare(start, NetWork.Instance.SystemTime) <= 0;
    }

    /// <summary>
    /// For items that can no longer be obtained, shows the time left of the first furniture
    /// activity that is on shelf, is obtained, and lists this item.
    /// </summary>
    private void LimitCountDown()
    {
        var temp = new List<ActivitySpecialMeta>(ActivitySpecialMeta.GetAll().Where(Current => Current.Type == Constants.ACTIVITY_TYPE_FURNITURE && Current.IsFurnitureShelf() && Current.IsFurnitureObtained()));
        if (temp.Count != 0)
        {
            foreach (ActivitySpecialMeta itme in temp)
            {
                if (itme.LImitFurnitureID.Contains(saveMeta.FurnitureId))
                {
                    timeLabel.SetActive(true);
                    timeTxt.text = InitTime(itme.EndDate, itme.EndTime);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// endDate packs year*10000 + month*100 + day, and continueTime is seconds added to that
    /// midnight. The remaining time picks one unit and truncates: 90,000,000 ms gives 1d, 7,200,000
    /// ms gives 2h, and 1,800,000 ms gives 30m.
    /// </summary>
    private string InitTime(int endDate, int continueTime)
    {
        string timeString = null;
        int year = endDate / 10000;
        int month = endDate % 10000 / 100;
        int day = endDate % 10000 % 100;
        var date = new DateTime(year, month, day, 0, 0, 0);
        date = date.AddSeconds(continueTime);
        var tempSub = date - NetWork.Instance.SystemTime;
        long tempTime = (long)(tempSub).TotalMilliseconds;

        if (tempTime >= 24 * 3600 * 1000)
        {
            timeString = string.Format("{0}d", tempTime / (24 * 3600 * 1000));
        }
        else if (tempTime >= 1 * 3600 * 1000 && tempTime < 24 * 3600 * 1000)
        {
            timeString = string.Format("{0}h", tempTime / (1 * 3600 * 1000));
        }
        else if (tempTime < 1 * 3600 * 1000)
        {
            timeString = string.Format("{0}m", tempTime / (1 * 60 * 1000));
        }
        return timeString;

    }
    #endregion
    /// <summary>
    /// 解锁判断
    /// </summary>
    private void LevelUnlock()
    {
        // Walks levels up to the configured cap in ascending order, skipping reached ones and
        // collecting the furniture ids that unreached ones grant; the first level whose collected
        // set holds this item locks it. Example: at level 5, with level 6 granting {10, 11} and
        // level 7 granting {12}, item 12 locks at level 7.
        int currentLv = LevelPrizeMeta.GetLv(PlayerData.Instance.Exp);
        int lvMax = ConfigMeta.Get(1).LevelLimit;
        List<LevelPrizeMeta> charges = new List<LevelPrizeMeta>(LevelPrizeMeta.GetAll().Where(Current => Current.Levels <= lvMax).OrderBy((Current) => Current.Levels));
        List<int> tempFurniIds = new List<int>();
        isLevelLock = false;
        foreach (LevelPrizeMeta item in charges)
        {
            if (item.Levels <= currentLv)
            {
                // isLevelLock is reset before the loop, so a reused tile starts unlocked.
                isLevelLock = false;
                continue;
            }
            foreach (int itemId in item.FurnitureId)
            {
                if (!tempFurniIds.Contains(itemId))
                {
                    tempFurniIds.Add(itemId);
                }
            }
            if (tempFurniIds.Contains(saveMeta.FurnitureId))
            {
                prizeFurniLv = item.LevelId;
                furnitureNametext.color = new Color32(124, 124, 124, 255);
                priceText.color = new Color32(124, 124, 124, 255);
                furnitureTexture.material = grayMaterial;
                furnitureTexture.color = new Color(1, 1, 1, 128 / 255f);
                priceIcon.color = new Color(1, 1, 1, 1);
                if (saveMeta.PriceDiamond1 > 0)
                {
                    priceIcon.sprite = icoImg[1];
                }
                else
                {
                    priceIcon.sprite = icoImg[3];
                }
                AmountObj.SetActive(false);
                txtLockLv.text = string.Format(TextContentMeta.GetText(MenuDisplayEnum.LevelPrizeTips), item.Levels);
                LockObj.SetActive(true);
                isLevelLock = true;
                break;
            }
        }
    }

    /// <summary>
    /// 返回指定解锁类型当前数值
    /// </summary>
    /// <returns>The pro value.</returns>
    /// <param name="itemMeta">Item meta.</param>
    private int CurrentProValue(FurnitureMeta itemMeta)
    {
        // Only indexes below 101 are condition entries; each LimitedType maps to a player counter,
        // and anything else returns -1.
        if (itemMeta.LimitedIndex < 101)
        {
            switch (LimitedConditionMeta.Get(itemMeta.LimitedIndex).LimitedType)
            {
                case 1:
                    return PlayerData.Instance.buyCardTimes;
                case 2:
                    // Type 2 tests bit LimitedNum - 1 of the recharge flags and returns 100 or 0.
                    // With LimitedNum 3, a set bit 2 gives 100, which passes the >= 3 check in
                    // CanUnlock.
                    if (((PlayerData.Instance.rech >> (LimitedConditionMeta.Get(itemMeta.LimitedIndex).LimitedNum - 1)) & 0x1) == 0)
                    {
                        return 0;
                    }
                    return 100;
                case 3:
                    return PlayerData.Instance.GetWorksCount();
                case 4:
                    return LevelPrizeMeta.GetLv(PlayerData.Instance.Exp);  //  玩家等级
                case 5:
                    return PlayerData.Instance.loginDatTimes;
                case 6:
                    return PlayerData.Instance.favourableWorks;
                default:
                    break;
            }
        }
        return -1;
    }

    private bool CanUnlock(FurnitureMeta itemMeta)
    {
        var currentValue = CurrentProValue(itemMeta);
        // For indexes 101 and above the threshold stays 0 while CurrentProValue returns -1, so
        // those items never count as unlockable.
        var criticalValue = 0;
        if (itemMeta.LimitedIndex < 101)
            criticalValue = LimitedConditionMeta.Get(itemMeta.LimitedIndex).LimitedNum;
        if (currentValue >= criticalValue)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 按钮点击事件 解锁判断
    /// </summary>
    public void ButtonFunc()
    {
        MusicTool.Instance.PlaySound();

        // The level lock takes precedence over every other click path.
        if (isLevelLock)
        {
            MainUI.Instance.ShowPopup<LevelPrizePanelMgr>().Init(prizeFurniLv);
            return;
        }

        // See-only items, list 3 tiles and items already unlocked locally skip claiming and fall
        // through to the buy popup.
        if (saveMeta.LimitedIndex != Constants.CAN_SEE_CANNOT_UNLOCK && listIndex != 3)
        {
            if (CanUnlock(saveMeta) && !PlayerData.Instance.IsUnlock(saveMeta.FurnitureId.ToString()))
            {    //领取
                GetRewardSend();
                return;
            }
        }

        MainUI.Instance.ShowPopup<BuyItemPanelMgr>().Init(saveMeta, canBuy, 0, ButtonCallBack);
    }

    private void GetRewardSend()
    {
        // value 6 marks a limited-furniture claim and msg carries the furniture id; GetRewardBack
        // handles the reply.
        NormalInfoSend tempBak = new NormalInfoSend()
        {
            value = 6,   //家具限定
            msg = saveMeta.FurnitureId.ToString()
        };
        string sendbak = JsonUtility.ToJson(tempBak);
        NetWork.Instance.NetWortRequest("other_reward", sendbak, GetRewardBack);
    }

    private void GetRewardBack(BackBean back)
    {
        NormalInfoBack serverBack = JsonUtility.FromJson<NormalInfoBack>(back.back);
        MainUI.Instance.PassUpgrade = serverBack.showView;
        // Nothing is applied unless the reply carries a non-empty reward.
        if (IsRewardNoNull(serverBack.reward))
        {
            PlayerData.Instance.ReceiveRewardBackdata(serverBack.reward);
            // Recording the unlock locally sends later clicks to the buy popup.
            PlayerData.Instance.AddUnlock(saveMeta.FurnitureId.ToString());
            MainUI.Instance.ShowPopup<AwardsPopupMgr>().Init(serverBack.reward, null, false);
            // Init is rerun with only the item and list, which clears the stored hot date and
            // callback. The price label is hidden afterwards because Init may turn it back on.
            Init(saveMeta, listIndex);
            priceLabel.SetActive(false);
        }
    }

    private bool IsRewardNoNull(RewardBean reward)
    {
        bool result = false;
        if (reward != null)
        {
            // Non-empty means any positive currency field, or a non-null stocks array with at
            // least one element.
            result = reward.badage > 0 || reward.diamond > 0 || reward.gold > 0 || reward.power > 0 || (reward.stocks != null && reward.stocks.Length > 0);
        }
        return result;
    }

    /// <summary>
    /// Receives the new owned count from the buy popup.
    /// </summary>
    private void ButtonCallBack(int count)
    {
        AmountObj.SetActive(true);
        countText.text = count.ToString();
    }
    #endregion

    private void OnEnable()
    {

    }

    private void OnDisable()
    {
        // Does nothing when no texture manager instance exists; otherwise it stops a picture load
        // that would arrive after the tile is disabled.
        if (RemoteTextureManager.Instance != null)
            RemoteTextureManager.Instance.CancelTask(furnitureTexture.gameObject);
    }
}
