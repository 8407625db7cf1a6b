/*
 * Fills a popup about a design mission from the ShopViewCore given to Init. It shows a title
 * chosen from the mission scene, the power cost, the coin, diamond and medal rewards, copies of
 * the view's requirement rows, and two prize cards. Each card shows either a furniture item, whose
 * small picture is loaded remotely behind a loading marker, or a plain coin or diamond reward. The
 * button handlers hand control back to the view, hide the popup through MainUI, and pass
 * requirement clicks on to the view. Disabling the popup cancels any picture loads still pending
 * for both cards.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// 设计信息弹窗管理
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class PopupDesignInfoMgr : MonoBehaviour
{
    /// <summary>
    /// 标题
    /// </summary>
    public Text txtTitle;

    /// <summary>
    /// 扣除体力
    /// </summary>
    public Text txtHeart;

    /// <summary>
    /// 获得金钱
    /// </summary>
    public Text txtGold;

    /// <summary>
    /// 获得钻石
    /// </summary>
    public Text txtDiamond;

    /// <summary>
    /// 获得奖章
    /// </summary>
    public Text txtMedal;

    /// <summary>
    /// 信息图
    /// </summary>
    public Image imgInfo;

    /// <summary>
    /// 信息文本
    /// </summary>
    public Text txtInfo;

    /// <summary>
    /// 原图B
    /// </summary>
    public RawImage rawPrizeA;

    /// <summary>
    /// 名称B
    /// </summary>
    public Text txtNameA;

    /// <summary>
    /// 价格B
    /// </summary>
    public Text txtPriceA;

    /// <summary>
    /// 货币B
    /// </summary>
    public Image imgPriceA;

    /// <summary>
    /// 原图A
    /// </summary>
    public RawImage rawPrizeB;

    /// <summary>
    /// 名称A
    /// </summary>
    public Text txtNameB;

    /// <summary>
    /// 价格A
    /// </summary>
    public Text txtPriceB;

    /// <summary>
    /// 货币A
    /// </summary>
    public Image imgPriceB;

    /// <summary>
    /// 载入中B
    /// </summary>
    public GameObject loadingGoA;

    /// <summary>
    /// 载入中A
    /// </summary>
    public GameObject loadingGoB;

    /// <summary>
    /// 金币精灵图
    /// </summary>
    public Sprite sprCoin;

    /// <summary>
    /// 钻石精灵图
    /// </summary>
    public Sprite sprDiam;

    /// <summary>
    /// 金币图
    /// </summary>
    public Texture texCoin;

    /// <summary>
    /// 钻石图
    /// </summary>
    public Texture texDaim;

    /// <summary>
    /// 需求条
    /// </summary>
    public NeedCtrl[] needs;

    /// <summary>
    /// Set by Init and read by the title, the progress copy and every click handler, so Init must
    /// run first.
    /// </summary>
    private ShopViewCore view;

    private static Dictionary<string, int> countByKey = new Dictionary<string, int>();

    public void Init(ShopViewCore view)
    {
        this.view = view;

        txtTitle.text = InitTitle();
        // Power is shown with a leading minus and rewards with a plus.
        txtHeart.text = string.Format("-{0}", view.missionMeta.Power);
        var prize = PrizeMeta.Get(view.missionMeta.Prize);
        txtGold.text = string.Format("+{0}", prize.Coin);
        txtDiamond.text = string.Format("+{0}", prize.Diamond);
        txtMedal.text = string.Format("+{0}", prize.Medal);
        // Each reward line's parent is hidden when its amount is zero or less, so a prize with 0
        // diamonds shows no diamond line.
        txtGold.transform.parent.gameObject.SetActive(prize.Coin > 0);
        txtDiamond.transform.parent.gameObject.SetActive(prize.Diamond > 0);
        txtMedal.transform.parent.gameObject.SetActive(prize.Medal > 0);
        txtHeart.transform.parent.gameObject.SetActive(view.missionMeta.Power > 0);
        txtNameA.text = name.Length < 12 ? name : string.Format("{0}...", name.Substring(0, 10));
        txtNameB.text = name.Length < 12 ? name : string.Format("{0}...", name.Substring(0, 10));

        InitProgress();
        // The B widgets take Prize1 with the first entry of Prize2, and the A widgets take Prize3
        // with the first entry of Prize4. A nonzero second value is a furniture id and takes
        // priority over the prize id.
        InitPrize(view.missionMeta.Prize1, view.missionMeta.Prize2[0], rawPrizeB, imgPriceB, loadingGoB, txtNameB, txtPriceB);
        InitPrize(view.missionMeta.Prize3, view.missionMeta.Prize4[0], rawPrizeA, imgPriceA, loadingGoA, txtNameA, txtPriceA);
    }

    private string InitTitle()
    {
        var infoStr = string.Empty;
        // The title depends only on the first three characters of MissionScene, which must be at
        // least three long or Substring throws. A prefix not listed below leaves the title empty.
        switch (view.typeIconMeta.MissionScene.Substring(0, 3))
        {
            case "r01":
                infoStr = TextContentMeta.GetText(11223);
                break;
            case "r02":
                infoStr = TextContentMeta.GetText(11225);
                break;
            case "r03":
                infoStr = TextContentMeta.GetText(11224);
                break;
            case "r10":
                infoStr = TextContentMeta.GetText(11149);
                break;
            case "r11":
                infoStr = TextContentMeta.GetText(11150);
                break;
            case "r12":
                infoStr = TextContentMeta.GetText(11226);
                break;
            case "r13":
                infoStr = TextContentMeta.GetText(11299);
                break;
            case "r05":
                infoStr = TextContentMeta.GetText(11300);
                break;
            case "r07":
                infoStr = TextContentMeta.GetText(11479);
                break;
        }
        return infoStr;
    }

    /// <summary>
    /// 初始化进度
    /// </summary>
    private void InitProgress()
    {
        // Rows match by index: popup row i mirrors the view's row i when that row is active and is
        // hidden otherwise, so needs must have at least as many entries as view.needs.
        for (int i = 0; i < view.needs.Length; i++)
        {
            if (view.needs[i].gameObject.activeSelf)
            {
                needs[i].gameObject.SetActive(true);
                needs[i].CopyNeed(view.needs[i]);
            }
            else
            {
                needs[i].gameObject.SetActive(false);
            }
        }

        // The info strip is reset to no sprite, a fixed grey tint and a fixed text, whatever the
        // rows show.
        imgInfo.sprite = null;
        imgInfo.color = new Color(220.0f / 255, 220.0f / 255, 220.0f / 255, 1);
        txtInfo.text = TextContentMeta.GetText(11156);
    }

    /// <summary>
    /// 初始化奖励
    /// </summary>
    private void InitPrize(int pirzeId, int modelId, RawImage raw, Image img, GameObject loadingGo, Text txtName, Text txtPrice)
    {
        // A nonzero modelId makes this a furniture card; zero falls back to the prize record.
        if (modelId != 0)
        {
            var meta = FurnitureMeta.Get(modelId);
            loadingGo.SetActive(true);
            
            // The picture loads asynchronously and the callback hides the marker and sets the
            // texture. The task is keyed by the RawImage's game object, which is what OnDisable
            // cancels with.
            RemoteTextureManager.Instance.AddFunitureSmallPicTask(meta.FurnitureFileName, raw.gameObject, delegate (Texture2D tex)
            {
                loadingGo.SetActive(false);
                raw.texture = tex;
            });

            // A positive diamond price wins and shows the diamond icon; otherwise the coin price
            // and icon are used.
            img.sprite = meta.PriceDiamond1 > 0 ? sprDiam : sprCoin;
            var name = FurnitureNameMeta.GetName(meta.FurnitureNameId);
            // Names of 16 or more characters are cut to their first 14 plus "...", so a
            // 20-character name shows 14 characters and then the dots.
            txtName.text = name.Length < 16 ? name : string.Format("{0}...", name.Substring(0, 14));
            // "N0" formats with no decimals and the current culture's group separator, for example
            // 12500 as "12,500" where that culture uses commas.
            txtPrice.text = meta.PriceDiamond1 > 0 ? meta.PriceDiamond1.ToString("N0") : meta.PriceDollar1.ToString("N0");
        }
        else
        {
            var prize = PrizeMeta.Get(pirzeId);
            loadingGo.SetActive(false);
            // Any coin amount above zero makes a coin card; otherwise the card shows diamonds,
            // even when the diamond amount is zero.
            raw.texture = prize.Coin > 0 ? texCoin : texDaim;
            img.sprite = prize.Coin > 0 ? sprCoin : sprDiam;
            txtName.text = prize.Coin > 0 ? TextContentMeta.GetText(11132) : TextContentMeta.GetText(11131);
            txtPrice.text = prize.Coin > 0 ? prize.Coin.ToString("N0") : prize.Diamond.ToString("N0");
        }
    }

    public void OnClickNeed1()
    {
        // The order is fixed: the view takes control back, the popup is hidden, and only then does
        // the view handle the requirement click.
        view.HandShowCtrl();
        MainUI.Instance.HidePopup(gameObject);
        view.OnClickNeed1();
    }

    public void OnClickNeed2()
    {
        view.HandShowCtrl();
        MainUI.Instance.HidePopup(gameObject);
        view.OnClickNeed2();
    }

    public void OnClickNeed3()
    {
        view.HandShowCtrl();
        MainUI.Instance.HidePopup(gameObject);
        view.OnClickNeed3();
    }

    public void OnClickEnter()
    {
    }

    /// <summary>
    /// 返回
    /// </summary>
    public void OnClickBack()
    {
        // Back plays the click sound and hides the popup without passing any requirement click to
        // the view.
        MusicTool.Instance.PlaySound();
        view.HandShowCtrl();
        MainUI.Instance.HidePopup(gameObject);
    }

    private void OnDisable()
    {
        // Cancellation is skipped when no RemoteTextureManager instance exists. Both cards are
        // cancelled even if only one started a load.
        if(RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(rawPrizeA.gameObject);
            RemoteTextureManager.Instance.CancelTask(rawPrizeB.gameObject);
        }
    }
}
