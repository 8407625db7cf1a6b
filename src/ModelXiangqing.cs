/*
 * Shows one furniture item: a remotely loaded thumbnail, a name clipped to fit, and its price in
 * diamonds or gold. OnClickInfo works out whether the item is still tied to a future level reward
 * and opens the buy panel in the matching mode.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ModelXiangqing : MonoBehaviour
{
    [SerializeField]
    private RawImage jiaju;

    [SerializeField]
    private Text jiajuname;

    [SerializeField]
    private GameObject Gold;

    [SerializeField]
    private GameObject Diamo;

    [SerializeField]
    private Text count;

    [SerializeField]
    private GameObject loadingGo;

    private FurnitureMeta meta;

    public void Init(FurnitureMeta meta)
    {
        this.meta = meta;
        // The loading indicator stays up and the old texture stays cleared until the thumbnail
        // callback arrives.
        loadingGo.SetActive(true);
        jiaju.texture = null;
        RemoteTextureManager.Instance.AddFunitureSmallPicTask(meta.FurnitureFileName, jiaju.gameObject, (Texture2D tex) =>
        {
            loadingGo.SetActive(false);
            jiaju.texture = tex;
        });
        FormatNameTxt();
        // Diamond price takes precedence; if both prices are 0, neither icon nor the count is
        // changed.
        if (meta.PriceDiamond > 0)
        {
            Gold.SetActive(false);
            Diamo.SetActive(true);
            count.text = meta.PriceDiamond.ToString();
            return;
        }
        if (meta.PriceDollar > 0)
        {
            Gold.SetActive(true);
            Diamo.SetActive(false);
            count.text = meta.PriceDollar.ToString();
        }
    }

    /// <summary>
    /// Adds up glyph advances at the label's font size and cuts the name at the first character
    /// whose advance brings the total to 275. For example, if the tenth character (i = 9) reaches
    /// it, the label becomes the first nine characters plus "...". If the first character alone
    /// reaches it, index stays 0 and the name is left whole.
    /// </summary>
    private void FormatNameTxt()
    {
        string txt = FurnitureNameMeta.GetName(meta.FurnitureNameId);
        jiajuname.text = txt;

        float width = 0;
        int index = 0;
        CharacterInfo info;
        var font = jiajuname.font;
        // Glyphs must be in the font texture before GetCharacterInfo can report their advance.
        font.RequestCharactersInTexture(jiajuname.text, jiajuname.fontSize, FontStyle.Normal);
        for (int i = 0; i < jiajuname.text.Length; i++)
        {
            font.GetCharacterInfo(jiajuname.text[i], out info, jiajuname.fontSize);
            width += info.advance;
            if (width >= 275)
            {
                index = i;
                break;
            }
        }
        if (index > 0)
        {
            jiajuname.text = string.Format("{0}...", txt.Substring(0, index));
        }
    }

    public void OnClickInfo()
    {
        MusicTool.Instance.PlaySound();
        int lv = LevelPrizeMeta.GetLv(PlayerData.Instance.Exp);
        int lvMax = ConfigMeta.Get(1).LevelLimit;
        // Prize levels up to the configured cap, in ascending order.
        List<LevelPrizeMeta> lv_prizes = new List<LevelPrizeMeta>(LevelPrizeMeta.GetAll().Where(Current => Current.Levels <= lvMax).OrderBy(Current => Current.Levels));
        List<int> furitures = new List<int>();
        foreach (var item in lv_prizes)
        {
            // Collects furniture unlocked only at levels above the player's; the first level at
            // which this item joins the set is passed to the buy panel with mode 3.
            if (item.Levels > lv)
            {
                foreach (var i in item.FurnitureId)
                {
                    if (!furitures.Contains(i))
                    {
                        furitures.Add(i);
                    }
                }
            }

            if (furitures.Contains(meta.FurnitureId))
            {
                MainUI.Instance.ShowPopup<BuyItemPanelMgr>(true).Init(meta, 3, item.LevelId);
                break;
            }
        }

        // Not found among future-level rewards, so the buy panel opens in mode 1.
        if (!furitures.Contains(meta.FurnitureId))
        {
            MainUI.Instance.ShowPopup<BuyItemPanelMgr>(true).Init(meta, 1, 0);
        }
    }

    /// <summary>
    /// Cancels the thumbnail request registered under the image object when the view is disabled.
    /// </summary>
    private void OnDisable()
    {
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(jiaju.gameObject);
        }
    }
}
