/*
 * Converts diamonds into coins (numID 0) or stamina (numID 1) to cover a missing amount. Init
 * computes the diamond cost and picks the texts and sprite by numID. BuyBtn sends the buy_normal
 * request, or, when diamonds are short, opens EnoughDiamondsPopup with a callback that calls
 * BuyBtn again after a recharge. BuyNormalBack applies the server's added and removed amounts,
 * then shows the award popup with enterCallback. ClickToDaily instead leaves for the daily task
 * list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using XLua;

/// <summary>
/// 钻石兑换金币/体力界面
/// </summary>
[ReflectionUse]
[Hotfix(HotfixFlag.Stateless)]
public class EnoughPopup : MonoBehaviour
{

    public Text title;       // 标题文本
    public Text sourceText;  // 兑换文本
    public Text missText;    // 缺少文本
    public Text remainigText;  // 剩余文本
    public Text diamondText; // 消耗数量
    public Image imgItem;    // 图片实例
    public List<Sprite> imgList; // 图片列表
    public GameObject dailyBtn;  // 每日挑战按钮

    private int diamondsCount; // 当前钻石数量
    private int coinsCount;    // 当前金币数量
    private int powerCount;    // 当前体力数量
    /// <summary>
    /// Also indexes imgList, so imgList needs at least two sprites.
    /// </summary>
    private int numID;         // 数值类型   0 金币 1 体力
    private ShopConvertMeta shopConvert; // 金币体力转化文本
    private int coinProportion;    // 金币兑换钻石比例 
    private int powerProportion;   // 体力兑换钻石比例 
    private System.Action enterCallback; // 奖励弹框回调
    private System.Action<int> dailyCallback; // 每日挑战回调

    /// <summary>
    /// 构造
    /// </summary>
    public EnoughPopup()
    {
        // One diamond per missing coin and five per missing stamina point; Init uses these to
        // compute the cost.
        coinProportion = 1;
        powerProportion = 5;
    }
    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="coinsCount">金币数量</param>
    /// <param name="powerCount">体力数量</param>
    /// <param name="numID">兑换数值ID</param>
    /// <param name="enterCallback">奖励弹框回调</param>
    /// <param name="dailyCallback">每日挑战回调</param>
    public void Init(int coinsCount, int powerCount, int numID, Action enterCallback = null, Action<int> dailyCallback = null)
    {
        this.coinsCount = coinsCount;
        this.powerCount = powerCount;
        this.numID = numID;
        this.enterCallback = enterCallback;
        this.dailyCallback = dailyCallback;
        // The daily-challenge shortcut is offered only for stamina.
        dailyBtn.SetActive(numID == 1);
        imgItem.sprite = imgList[numID];
        // Example: numID 1 with powerCount 4 costs 4 * 5 = 20 diamonds; numID 0 with 30 coins
        // costs 30.
        diamondsCount = numID == 0 ? coinsCount * coinProportion : powerCount * powerProportion;
        title.text = numID == 0 ? TextContentMeta.GetText(11238) : TextContentMeta.GetText(11239);
        sourceText.text = numID == 0 ? TextContentMeta.GetText(11243) : TextContentMeta.GetText(11244);
        remainigText.text = numID == 0 ? TextContentMeta.GetText(11241) : TextContentMeta.GetText(11242);
        missText.text = numID == 0 ? string.Format("{0} {1}", coinsCount, TextContentMeta.GetText(11052)) : string.Format("{0} {1}", powerCount, TextContentMeta.GetText(11053));
        diamondText.text = diamondsCount.ToString();
    }

    /// <summary>
    /// 购买按钮
    /// </summary>
    public void BuyBtn()
    {
        MusicTool.Instance.PlaySound();
        NetWork.Instance.SendMsg("power", 3);
        // Example: cost 20 with 15 diamonds opens the recharge popup with a shortfall of 5, and
        // its callback re-runs BuyBtn, which checks the balance again.
        if (diamondsCount > PlayerData.Instance.Diamond)
            MainUI.Instance.ShowPopup<EnoughDiamondsPopup>().Init(diamondsCount - PlayerData.Instance.Diamond, () => { BuyBtn(); });
        else if (numID == 0)
            BuyNormalSend(2);
        else
            BuyNormalSend(3);
    }

    /// <summary>
    /// 购买请求
    /// </summary>
    /// <param name="valueID">兑换类型</param>
    private void BuyNormalSend(int valueID)
    {
        // The request carries the diamond cost as a single string, and value 2 for coins or 3 for
        // stamina, as chosen in BuyBtn.
        List<string> missCoin_s = new List<string>();
        missCoin_s.Add(diamondsCount.ToString());

        NormalListSend info = new NormalListSend
        {
            value = valueID,
            ids = missCoin_s
        };
        string json = JsonUtility.ToJson(info);
        NetWork.Instance.NetWortRequest("buy_normal", json, BuyNormalBack);
    }

    /// <summary>
    /// 购买返回
    /// </summary>
    /// <param name="back">返回信息</param>
    private void BuyNormalBack(BackBean back)
    {
        BuyInfoBack data = JsonUtility.FromJson<BuyInfoBack>(back.back);
        // 修改当前货币
        PlayerData.Instance.ReceiveRewardBackdata(data.add, data.del);
        // 结算弹框回调
        MainUI.Instance.HidePopup(gameObject,
            () => { MainUI.Instance.ShowPopup<AwardsPopupMgr>().Init(data.add, enterCallback, false); });
    }

    /// <summary>
    /// 关闭按钮
    /// </summary>
    public void CloseBtn()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePopup(gameObject);
    }

    /// <summary>
    /// 点击去每日挑战
    /// </summary>
    public void ClickToDaily()
    {
        NetWork.Instance.SendMsg("power", 2);
        MusicTool.Instance.PlaySound();
        // The popup hides first and then opens DailyTaskMgr, passing dailyCallback through.
        MainUI.Instance.HidePopup(gameObject,
            () => { MainUI.Instance.ShowPopup<DailyTaskMgr>().Init(false, dailyCallback); });
    }
}
