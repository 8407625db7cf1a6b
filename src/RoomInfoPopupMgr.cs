/*
 * Fills a room-info popup for one mission: scene type icon and label, a countdown while the
 * mission is active, heart cost and coin reward, and two star-rating prizes. Each star prize is
 * either a currency prize from PrizeMeta or, when its prize ID is not positive, a furniture item
 * whose thumbnail arrives asynchronously from RemoteTextureManager; OnDisable cancels those
 * pending tasks.
 */
using UnityEngine;
using UnityEngine.UI;

[XLua.ReflectionUse]
[XLua.Hotfix]
public class RoomInfoPopupMgr : MonoBehaviour
{
    [SerializeField]
    private Image imgType;
    [SerializeField]
    private Text txtType;
    [SerializeField]
    private Text txtTime;
    [SerializeField]
    private Text txtHeart;
    [SerializeField]
    private Text txtGold;
    [SerializeField]
    private RawImage[] rawPrizes;
    [SerializeField]
    private GameObject[] prizesLoadGo;
    [SerializeField]
    private Text[] txtNames;
    [SerializeField]
    private Text[] txtPrices;
    [SerializeField]
    private Text[] txtStar;
    [SerializeField]
    private GameObject[] goldGo;
    [SerializeField]
    private GameObject[] diamGo;
    [SerializeField]
    private Sprite[] sprType;
    [SerializeField]
    private Texture texDiam;
    [SerializeField]
    private Texture texCash;

    private MissionMeta mission;
    private TypeIconMeta typeIcon;

    public void Init(MissionMeta mission)
    {
        this.mission = mission;
        typeIcon = TypeIconMeta.Get(mission.Scene[0]);
        InitSceneType();
        InitTime();
        InitPieze();
        // Slot 0 is the 4.0-star prize (Prize1, else the first of Prize2) and slot 1 the 5.0-star
        // prize (Prize3, else the first of Prize4).
        InitStarPrize(mission.Prize1, mission.Prize2[0], 0);
        InitStarPrize(mission.Prize3, mission.Prize4[0], 1);
    }

    void InitSceneType()
    {
        // Only the first three characters decide; "r07" and "r08" set icon and label, and any
        // other prefix leaves the prefab defaults. MissionScene must have at least three
        // characters.
        switch (typeIcon.MissionScene.Substring(0, 3))
        {
            case "r07":
                imgType.sprite = sprType[0];
                txtType.text = TextContentMeta.GetText(11478);
                break;
            case "r08":
                imgType.sprite = sprType[1];
                txtType.text = TextContentMeta.GetText(11491);
                break;
        }
    }

    void InitTime()
    {
        if (mission.IsMissionNow())
        {
            long seconds = mission.GetMissionTimeRemaining();
            txtTime.text = GlobalTools.CountDown(seconds);
            // Toggles the parent container, so the label and its background appear or hide
            // together.
            txtTime.transform.parent.gameObject.SetActive(true);
        }
        else txtTime.transform.parent.gameObject.SetActive(false);
    }

    void InitPieze()
    {
        // N0 adds group separators, e.g. a Power of 1500 shows "-1,500" under an English culture.
        txtHeart.text = string.Format("-{0:N0}", mission.Power);
        PrizeMeta prize = PrizeMeta.Get(mission.Prize);
        txtGold.text = string.Format("+{0:N0}", prize.Coin);
    }

    void InitStarPrize(int prizeId, int furnitureId, int star)
    {
        // The loading indicator starts hidden and is shown only in the furniture branch until its
        // texture arrives.
        prizesLoadGo[star].SetActive(false);
        if (prizeId > 0)
        {
            PrizeMeta prize = PrizeMeta.Get(prizeId);
            // Any positive Diamond makes it a diamond prize; otherwise it is shown as cash with
            // the Coin amount.
            rawPrizes[star].texture = prize.Diamond > 0 ? texDiam : texCash;
            txtNames[star].text = prize.Diamond > 0 ? TextContentMeta.GetText(11051) : TextContentMeta.GetText(11052);
            txtPrices[star].text = prize.Diamond > 0 ? prize.Diamond.ToString("N0") : prize.Coin.ToString("N0");
            goldGo[star].SetActive(prize.Diamond <= 0);
            diamGo[star].SetActive(prize.Diamond > 0);
        }
        else
        {
            FurnitureMeta furniture = FurnitureMeta.Get(furnitureId);
            rawPrizes[star].texture = null;
            prizesLoadGo[star].SetActive(true);
            RemoteTextureManager.Instance.AddFunitureSmallPicTask(furniture.FurnitureFileName, rawPrizes[star].gameObject, (tex) =>
            {
                prizesLoadGo[star].SetActive(false);
                rawPrizes[star].texture = tex;
            });
            string name = FurnitureNameMeta.GetName(furniture.FurnitureNameId);
            // Names of 16 or more characters are cut to 14 plus "...", e.g. a 20-character name
            // shows as 17 characters.
            txtNames[star].text = name.Length < 16 ? name : string.Format("{0}...", name.Substring(0, 14));
            txtPrices[star].text = furniture.PriceDiamond1 > 0 ? furniture.PriceDiamond1.ToString("N0") : furniture.PriceDollar1.ToString("N0");
            goldGo[star].SetActive(furniture.PriceDiamond1 <= 0);
            diamGo[star].SetActive(furniture.PriceDiamond1 > 0);
        }
        txtStar[star].text = string.Format("{0} {1}", star == 0 ? "4.0" : "5.0", TextContentMeta.GetText(11117));
    }

    public void OnClickClose()
    {
        MainUI.Instance.HidePopup2(gameObject, null, () =>
        {
            Destroy(gameObject);
        }, true);
    }

    void OnDisable()
    {
        // Cancels any outstanding thumbnail task keyed by each RawImage's GameObject; skipped when
        // the manager no longer exists.
        if (RemoteTextureManager.Instance != null)
        {
            foreach (RawImage rawPrize in rawPrizes)
            {
                if (rawPrize != null)
                    RemoteTextureManager.Instance.CancelTask(rawPrize.gameObject);
            }
        }
    }
}
