/*
 * Runs the purchase popup for one furniture item. Init works out a CanBuy state from IsActivate,
 * the activation time compared with server time, and theme-activity membership. It then picks the
 * buy button, the unavailable button or a level lock text, loads the picture, and fills in the
 * name, price, owned count and labels. BuyButton acts on CanBuy: a state of 0 or 4 shows a hint, a
 * shortfall opens a top-up popup that calls BuyButton again, and otherwise a buy_normal request is
 * sent. BuyEventCallBack applies the reply and passes the new count to callBack. CloseButton
 * clears the state and stops the fade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class BuyItemPanelMgr : MonoBehaviour
{
    [SerializeField] List<Button> buttonList;
    [SerializeField] Image buyButtonImg;

    [SerializeField] RawImage furnitureImg;
    [SerializeField] RawImage passImg;
    [SerializeField] Text nameText;
    [SerializeField] Text priceText;
    [SerializeField] Text lockText;
    [SerializeField] Image valueImg;

    [SerializeField] Sprite coin;
    [SerializeField] Sprite diamond;

    [SerializeField] GameObject OwenedObj;
    [SerializeField] Text OwnedValueText;
    [SerializeField] Image buttonImg;
    [SerializeField] Button buyButton;
    [SerializeField] GameObject loadingObj;
    [SerializeField] GameObject newLabel;
    [SerializeField] GameObject hotLabel;
    [SerializeField] GameObject limitedLabel;
    [SerializeField] GameObject prizeLabel;
    [SerializeField] GameObject passLabel;
    [SerializeField] GameObject timeLabel;
    [SerializeField] Text timeTxt;

    FurnitureMeta meta;
    Action<int> callBack;
    /// <summary>
    /// States as used here: -1 at start or after a diamond shortfall, 0 and 4 are not buyable, 2 is
    /// set on an activity match or once a purchase starts, and 3 together with a nonzero lv shows
    /// the lock text. Any other value comes from the caller's canBuy.
    /// </summary>
    int CanBuy = -1;

    public void Init(FurnitureMeta meta, int canBuy, int lv = 0, Action<int> callBack = null)
    {
        this.meta = meta;
        if (meta.IsActivate == 0)                                      //IsActivate == 0 下架
        {
            CanBuy = 4;
        }
        else
        {
            // ShowItemData needs six fields (year-month-day-hour-minute-second) and is true once
            // server time has reached that moment.
            if (ShowItemData(meta.ActivateDate))
            {
                CanBuy = canBuy;
            }
            else
            {
                CanBuy = 4;
            }

        }
        timeLabel.SetActive(false);
        // This runs after the date check, so for these items it overwrites CanBuy: 2 on an
        // activity match, otherwise 4.
        if (meta.LimitedIndex == Constants.CAN_NOT_OBTAIN)
        {
            ThemeActivityFurID(meta.FurnitureId);
        }

        if (CanBuy == 4 || CanBuy == 0)
        {
            buttonList[0].gameObject.SetActive(false);
            buttonList[1].gameObject.SetActive(true);
            lockText.gameObject.SetActive(false);
        }
        else if (CanBuy == 3 && lv != 0)
        {
            buttonList[0].gameObject.SetActive(false);
            buttonList[1].gameObject.SetActive(false);
            lockText.gameObject.SetActive(true);
            lockText.text = TextContentMeta.GetText(11275).Replace("{0}", lv.ToString());
        }
        else
        {
            buttonList[0].gameObject.SetActive(true);
            buttonList[1].gameObject.SetActive(false);
            lockText.gameObject.SetActive(false);
        }

        this.callBack = callBack;
        // The spinner stays until the texture callback fires. OnDisable cancels the task, which is
        // keyed by furnitureImg.gameObject.
        loadingObj.SetActive(true);
        RemoteTextureManager.Instance.AddFuniturePicTask(meta.FurnitureFileName, furnitureImg.gameObject, (tex) =>
        {
            loadingObj.SetActive(false);
            furnitureImg.texture = tex;
        });
        nameText.text = FurnitureNameMeta.Get(meta.FurnitureId).FurnitureName;
        // The diamond price wins when it is positive. N0 adds group separators, so 12500 becomes
        // "12,500" in the invariant culture.
        priceText.text = (meta.PriceDiamond1 > 0 ? meta.PriceDiamond1 : meta.PriceDollar1).ToString("N0");
        RefreshPirce();

        StockBean tempBean = PlayerData.Instance.GetStock(meta.FurnitureId);
        if (tempBean != null)
        {
            // The owned badge shows only for a count above zero.
            OwenedObj.SetActive(tempBean.count > 0);
            OwnedValueText.text = tempBean.count.ToString();
        }
        else
        {
            OwenedObj.SetActive(false);
        }
        InitLabel(meta);
    }

    bool ShowItemData(string dataString)
    {
        int[] dataInt = dataString.Split(('-')).Select(x => int.Parse(x)).ToArray();
        DateTime startTime = new DateTime(dataInt[0], dataInt[1], dataInt[2], dataInt[3], dataInt[4], dataInt[5]);

        return DateTime.Compare(NetWork.Instance.SystemTime, startTime) >= 0;
    }

    void ThemeActivityFurID(int FurID)
    {
        List<ActivitySpecialMeta> limitFurReal = new List<ActivitySpecialMeta>(ActivitySpecialMeta.GetAll().Where(Current => Current.Type == (int)ActivityType.LimitFurniture && Current.IsFurnitureShelf() && Current.IsFurnitureObtained()));
        if (limitFurReal.Count != 0)
        {
            foreach (var item in limitFurReal)
            {
                // The first activity that lists the id wins and the loop breaks. Earlier misses
                // set 4, but a later match still overrides that.
                if (item.LImitFurnitureID.Contains(FurID))        //在的话是活动家具  
                {         
                    CanBuy = 2;
                    timeLabel.SetActive(true);
                    //处理时间
                    int year = item.EndDate / 10000;
                    int month = (item.EndDate % 10000) / 100;
                    int day = (item.EndDate % 10000) % 100;
                    DateTime time = new DateTime(year, month, day, 0, 0, 0);          //活动产品上架结束时间
                    // EndTime is added as seconds after that midnight. The remaining milliseconds
                    // until then are formatted for timeTxt.
                    time = time.AddSeconds(item.EndTime);
                    TimeSpan tts = time - NetWork.Instance.SystemTime;
                    long t = (long)tts.TotalMilliseconds;
                    timeTxt.text = GlobalTools.InitTime(t);
                    break;
                }
                else
                {
                    CanBuy = 4;
                }
            }
        }
        else
        {
            CanBuy = 4;
        }
    }

    public void BuyButton()
    {
        MusicTool.Instance.PlaySound();

        // Each branch picks a hint by why the item cannot be bought, and then returns without
        // buying.
        if (CanBuy == 0 || CanBuy == 4)
        {
            // 下架
            if (meta.IsActivate == 0)
            {
                if (meta.LimitedIndex > 200)
                {
                    GuideMgr.Instance.LightHint(14053);
                }
                else
                {
                    GuideMgr.Instance.LightHint(14018);
                }
            }
            else if(meta.LimitedIndex == 101)                   // 限免
            {
                // 86,400,000 ms is one day. At one day or more the hint gets whole days, otherwise
                // whole hours (see InitTime).
                if (meta.GetFurnitureTimeRemaining() >= 24 * 60 * 60 * 1000)
                {
                    GuideMgr.Instance.LightHint(TextContentMeta.GetText(14021).Replace("{0}", InitTime(meta.GetFurnitureTimeRemaining()).ToString()));
                }
                else
                {
                    GuideMgr.Instance.LightHint(TextContentMeta.GetText(14020).Replace("{0}", InitTime(meta.GetFurnitureTimeRemaining()).ToString()));
                }
            }
            else if(meta.FurnitureId >= 900000)                 // 商城已下架
            {
                GuideMgr.Instance.LightHint(14031);
            }
            else
            {
                GuideMgr.Instance.LightHint(14019);
            }
            return;
        }
        // Diamonds are checked before gold. Both popups retry through BuyButton once closed, and
        // only the diamond case resets CanBuy to -1.
        if (meta.PriceDiamond1 > PlayerData.Instance.Diamond)
        {
            CanBuy = -1;
            MainUI.Instance.ShowPopup<EnoughDiamondsPopup>().Init(meta.PriceDiamond1 - PlayerData.Instance.Diamond, () =>
            {
                BuyButton();
            });
        }
        else if (meta.PriceDollar1 > PlayerData.Instance.Gold)
        {
            MainUI.Instance.ShowPopup<EnoughPopup>().Init(meta.PriceDollar1 - PlayerData.Instance.Gold, 0, 0,
                () => { BuyButton(); }, null);
        }
        else
        {
            // CanBuy is set before the request is sent. The fade coroutine disables the button
            // while it plays.
            CanBuy = 2;
            StartCoroutine(ChangButtonToOwend());
            NetWork.Instance.NetWortRequest("buy_normal", JsonUtility.ToJson(new NormalListSend()
            {
                value = 0,
                ids = new List<string>() { meta.FurnitureId.ToString() }
            }), BuyEventCallBack);
        }

    }


    void RefreshPirce()
    {
        if (meta.PriceDiamond1 > 0)
        {
            valueImg.sprite = diamond;
        }
        else
        {
            valueImg.sprite = coin;
        }
    }

    IEnumerator ChangButtonToOwend()
    {
        buyButton.enabled = false;
        buttonImg.gameObject.SetActive(true);
        // Alpha rises by 0.02 per fixed step, about 50 steps from 0 to 1. It then holds for 0.5 s
        // and falls back the same way.
        while (buttonImg.color.a < 1)
        {
            buttonImg.color += new Color(0, 0, 0, 0.02f);
            yield return new WaitForFixedUpdate();
        }

        // Snapping to exact values drops any float overshoot from the steps.
        buttonImg.color = new Color(1, 1, 1, 1);
        yield return new WaitForSeconds(.5f);
        while (buttonImg.color.a > 0)
        {
            buttonImg.color -= new Color(0, 0, 0, 0.02f);
            yield return new WaitForFixedUpdate();
        }

        buttonImg.color = new Color(1, 1, 1, 0);
        buttonImg.gameObject.SetActive(false);
        buyButton.enabled = true;
    }

    void BuyEventCallBack(BackBean giveBean)
    {
        BuyInfoBack data = JsonUtility.FromJson<BuyInfoBack>(giveBean.back);
        PlayerData.Instance.ReceiveRewardBackdata(data.add, data.del);
        // The reply must have at least one added stock, and its first entry gives the count that
        // is shown and passed to callBack.
        StockBean tempBean = PlayerData.Instance.GetStock(data.add.stocks[0].id);
        OwnedValueText.text = tempBean.count.ToString();
        OwenedObj.SetActive(true);
        RefreshPirce();
        if (callBack != null)
        {
            callBack(tempBean.count);
        }
    }

    public void CloseButton()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePopup(gameObject);
        furnitureImg.texture = null;
        nameText.text = string.Empty;
        priceText.text = string.Empty;
        meta = null;
        callBack = null;
        // Stopping the coroutines can cut the fade short, so the overlay and button are reset by
        // hand afterwards.
        StopAllCoroutines();
        buttonImg.color = new Color(1, 1, 1, 0);
        buttonImg.gameObject.SetActive(false);
        buyButton.enabled = true;
    }

    void InitLabel(FurnitureMeta itemMeta)
    {
        // Labels appear only when the second character of guideDate1 is '2'; otherwise all of them
        // are hidden.
        if (PlayerData.Instance.guideDate1[1] == '2')
        {
            if (itemMeta.LimitedIndex > 200)
            {

                limitedLabel.SetActive(false);
                newLabel.SetActive(false);
                hotLabel.SetActive(false);
                prizeLabel.SetActive(false);
                passLabel.SetActive(true);
                // The pass picture comes from LimitedIndex % 200, so 203 uses pass 3.
                passImg.texture = GlobalTools.LoadImg("PassPic/" + ActivityPassMeta.Get(itemMeta.LimitedIndex % 200).TierPointPicRank, ".png");
            }
            else
            {
                passLabel.SetActive(false);
                // Priority is limited, then new, then hot, then prize. Each check reads the
                // activeSelf of the labels before it, so these lines must stay in this order.
                limitedLabel.SetActive(itemMeta.LimitedIndex == 102 || itemMeta.LimitedIndex == Constants.CAN_NOT_OBTAIN);
                newLabel.SetActive(!limitedLabel.activeSelf && ShowLabelDate(itemMeta.ActivateDate));
                // FindLast picks the last hot entry whose list contains this id.
                FurnitureHotIndexMeta tempIndex = new List<FurnitureHotIndexMeta>(FurnitureHotIndexMeta.GetAll()).FindLast(x => x.FurnitureID.Contains(itemMeta.FurnitureId));
                hotLabel.SetActive(!limitedLabel.activeSelf && !newLabel.activeSelf && tempIndex != null && ShowLabelDate(tempIndex.HoteDateString));
                prizeLabel.SetActive(!limitedLabel.activeSelf && !newLabel.activeSelf && !hotLabel.activeSelf && itemMeta.LimitedIndex == 101);
            }
        }
        else
        {
            passLabel.SetActive(false);
            limitedLabel.SetActive(false);
            newLabel.SetActive(false);
            hotLabel.SetActive(false);
            prizeLabel.SetActive(false);
        }

    }

    bool ShowLabelDate(string dataString)
    {
        // Only year-month-day are read. The result is true while server time is within the seven
        // days that start at that midnight.
        int[] dataInt = dataString.Split(('-')).Select(x => int.Parse(x)).ToArray();
        DateTime startTime = new DateTime(dataInt[0], dataInt[1], dataInt[2]);
        DateTime endTime = startTime.AddSeconds(7 * 24 * 60 * 60);
        return DateTime.Compare(endTime, NetWork.Instance.SystemTime) > 0 && DateTime.Compare(startTime, NetWork.Instance.SystemTime) <= 0;
    }

    /// <summary>
    /// Returns whole days for one day or more, whole hours below that, and 0 for negative input:
    /// 90,000,000 ms gives 1, and 7,200,000 ms gives 2.
    /// </summary>
    long InitTime(long timestamp)
    {
        long days = 0;

        if (timestamp >= 24 * 60 * 60 * 1000)
        {
            days = (timestamp / (24 * 60 * 60 * 1000));
        }
        else if (timestamp >= 0 && timestamp < 24 * 60 * 60 * 1000)
        {
            days = timestamp / (60 * 60 * 1000);
        }

        return days;
    }
    private void OnDisable()
    {
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(furnitureImg.gameObject);
        }
    }


}
