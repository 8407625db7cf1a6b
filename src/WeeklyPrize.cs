/*
 * Fills one weekly reward slot that shows diamonds, gold or a furniture item, with its picture,
 * name and price, and opens the furniture purchase popup when it is clicked. Diamonds take
 * priority over gold, and gold over furniture.
 */
using UnityEngine;
using UnityEngine.UI;

[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[XLua.ReflectionUse]
public class WeeklyPrize : MonoBehaviour
{
    [SerializeField]
    private RawImage rawPrize;
    [SerializeField]
    private Text txtName;
    [SerializeField]
    private Text txtPrice;
    [SerializeField]
    private GameObject diamGo;
    [SerializeField]
    private GameObject goldGo;
    [SerializeField]
    private GameObject prizeLoadGo;
    [SerializeField]
    private Texture texDiam;
    [SerializeField]
    private Texture texGold;

    private int furnitureId;

    public void Init(int furnitureId, int diamCount, int goldCount)
    {
        this.furnitureId = furnitureId;
        // The loading indicator is shown only while a furniture picture is being fetched.
        prizeLoadGo.SetActive(false);
        if (diamCount > 0)
        {
            rawPrize.texture = texDiam;
            txtName.text = TextContentMeta.GetText(11051);
            txtPrice.text = diamCount.ToString("N0");
            goldGo.SetActive(false);
            diamGo.SetActive(true);
        }
        else if (goldCount > 0)
        {
            rawPrize.texture = texGold;
            txtName.text = TextContentMeta.GetText(11052);
            txtPrice.text = goldCount.ToString("N0");
            goldGo.SetActive(true);
            diamGo.SetActive(false);
        }
        else
        {
            // Furniture case: the picture is cleared and loaded remotely, keyed by the RawImage
            // object, and the callback hides the spinner and sets the texture.
            FurnitureMeta furniTureMeta = FurnitureMeta.Get(furnitureId);
            rawPrize.texture = null;
            prizeLoadGo.SetActive(true);
            RemoteTextureManager.Instance.AddFunitureSmallPicTask(furniTureMeta.FurnitureFileName, rawPrize.gameObject, (tex) =>
            {
                prizeLoadGo.SetActive(false);
                rawPrize.texture = tex;
            });

            string name = FurnitureNameMeta.GetName(furniTureMeta.FurnitureNameId);
            // Names of 11 or more characters are cut to 9 characters plus "...". A 12-character
            // name, for example, shows its first 9 characters and then the dots.
            if (name.Length < 11)
            {
                txtName.text = name;
            }
            else
            {
                txtName.text = string.Format("{0}...", name.Substring(0, 9));
            }
            // The diamond price is shown when it is positive; otherwise the dollar price is shown
            // with the gold icon.
            if (furniTureMeta.PriceDiamond1 > 0)
            {
                txtPrice.text = furniTureMeta.PriceDiamond1.ToString("N0");
            }
            else
            {
                txtPrice.text = furniTureMeta.PriceDollar1.ToString("N0");
            }
            goldGo.SetActive(furniTureMeta.PriceDiamond1 <= 0);
            diamGo.SetActive(furniTureMeta.PriceDiamond1 > 0);
        }
    }

    public void OnClick()
    {
        // Clicking depends only on the stored furniture id, not on which reward kind was shown.
        if (furnitureId > 0)
        {
            MusicTool.Instance.PlaySound();
            MainUI.Instance.ShowPopup<BuyItemPanelMgr>(true).Init(FurnitureMeta.Get(furnitureId), 0, 0, null);
        }
    }

    private void OnDisable()
    {
        // A pending picture load for this slot is cancelled when the slot is disabled; the
        // manager's existence is checked first.
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(rawPrize.gameObject);
        }
    }
}
