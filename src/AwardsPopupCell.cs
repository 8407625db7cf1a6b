/*
 * Fills one award cell in a popup. It first clears the icon and text, then switches on bean.id:
 * ids 1–7 get a fixed icon and label, and any other id is shown as a flower fragment or as a
 * furniture item. Furniture pictures load asynchronously through RemoteTextureManager, keyed by
 * rawPhoto's GameObject, and OnDisable cancels that pending task. The count passed to Init, not
 * bean.count, sets how wide a furniture name may be before it is cut.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class AwardsPopupCell : MonoBehaviour
{
    public RawImage rawPhoto;
    public Text txtName;
    public Text txtCount;
    public GameObject loadingGo;
    public GameObject countGo;
    public Texture diamondIcon;
    public Texture goldIcon;
    public Texture medalIcon;
    public Texture powerIcon;
    public Texture cloverIcon;
    public Texture pointIcon;
    public List<Texture> flowerPic;
    public LayoutElement layoutTxt;
    int count;

    public void Init(AwardsPopupBean bean, int count)
    {
        // Kept from the Init argument and used only for furniture name width; it is separate from
        // bean.count.
        this.count = count;

        // Clears everything first so a reused cell does not keep the previous award's icon, text
        // or count; branches that set nothing leave these cleared values.
        rawPhoto.texture = null;
        txtName.text = " ";
        loadingGo.SetActive(false);
        countGo.SetActive(false);
        switch (bean.id)
        {
            case 1:
                rawPhoto.texture = diamondIcon;
                txtName.text = string.Format("{0} {1}",bean .count, TextContentMeta.GetText(11051));
                break;
            case 2:
                rawPhoto.texture = goldIcon;
                txtName.text = string.Format("{0} {1}",bean .count, TextContentMeta.GetText(11052));
                break;
            case 3:
                rawPhoto.texture = medalIcon;
                MedalChange(bean.count);
                break;
            case 4:
                rawPhoto.texture = powerIcon;
                txtName.text = string.Format("{0} {1}", bean.count, TextContentMeta.GetText(11053));
                break;
            case 5:
                // Season points are shown only while a season is active; otherwise the icon stays
                // null and the name stays blank.
                if (FirstUIMgr.Instance.SeasonId > 0)
                {
                    ActivityPassMeta passMeta = ActivityPassMeta.Get(FirstUIMgr.Instance.SeasonId);
                    rawPhoto.texture = pointIcon;
                    txtName.text = string.Format("{0} {1}",bean.count, TextContentMeta.GetText(passMeta.Points));
                }
                else
                {
                    txtName.text = " ";
                }
                break;
            case 6:
                rawPhoto.texture = cloverIcon;
                txtName.text = string.Format("{0} {1}", bean.count, TextContentMeta.GetText(11583));
                break;
            case 7:
                // For id 7, bean.count holds a frame id rather than an amount; the image is loaded
                // from "PassPic/<FramePic>_part.png".
                PortraitFrameMeta meta = PortraitFrameMeta.Get(bean.count);
                rawPhoto.texture = GlobalTools.LoadImg("PassPic/" + meta.FramePic + "_part", ".png");
                txtName.text = " ";
                break;
            default:
                if (bean.isFlowerFragme)
                {
                    // Looks for a texture named "<id>_f"; the loop does not break, so the last
                    // match wins, and with no match the icon stays null.
                    for (int i = 0; i < flowerPic.Count; i++)
                    {
                        if (flowerPic[i].name == bean.id + "_f")
                        {
                            rawPhoto.texture = flowerPic[i];
                        }
                    }
                    txtName.text = string.Format("{0} {1}",bean .count, TextContentMeta.GetText(11552)); 
                }
                else
                {
                    FurnitureMeta furMeta = FurnitureMeta.Get(bean.id);
                    // The loading indicator stays on until the remote callback hands over the
                    // texture.
                    loadingGo.SetActive(true);
                    RemoteTextureManager.Instance.AddFunitureSmallPicTask(furMeta.FurnitureFileName, rawPhoto.gameObject, (tex)=>
                    {
                        loadingGo.SetActive(false);
                        rawPhoto.texture = tex;
                    });
                    string name = FurnitureNameMeta.GetName(furMeta.FurnitureNameId);
                    txtName.text = name;
                    // With more than one cell, glyph advances are summed until they reach 283
                    // (count above 3) or 319 (count 2 or 3), and the name is cut at that
                    // character. E.g. 30-unit glyphs with count 2 reach 330 at j = 10, so the
                    // first 10 characters plus "..." are shown. A single cell gets width 1352 and
                    // is never cut.
                    if (count>1)
                    {
                        float widest = 0f;
                        int  lastIndex= 0;
                        Font font = txtName.font;
                        // Glyphs must be requested at this size before GetCharacterInfo can report
                        // their advances.
                        font.RequestCharactersInTexture(txtName.text, txtName.fontSize, FontStyle.Normal);
                        for (int j = 0; j < txtName.text.Length; j++)
                        {
                            CharacterInfo info;
                            font.GetCharacterInfo(txtName.text[j], out info, txtName.fontSize);
                            widest += info.advance;
                            if (count>3)
                            {
                                if (widest>=283)
                                {
                                    lastIndex = j;
                                    break;
                                }
                            }else
                            if (widest>=319)
                            {
                                lastIndex = j;
                                break;
                            }
                        }

                        layoutTxt.preferredWidth = count>3? 316 :352;
                        // A lastIndex of 0 means the limit was never reached, so the full name is
                        // kept.
                        if (lastIndex>0)
                        {
                            txtName.text = string.Format("{0}...", name.Substring(0, lastIndex));
                        }
                    }else
                    {
                        layoutTxt.preferredWidth = 1352;
                    }
                    txtCount.text = bean.count.ToString();
                    countGo.SetActive(true);
                }
            
            
            break;
        }
    }
    void MedalChange(int count)
    {
        // Exactly 1 uses text 11210; any other value uses 11123.
        if (count == 1)
        {
            txtName.text = string.Format("{0} {1}",count, TextContentMeta.GetText(11210));
        }
        else
        {
            txtName.text = string.Format("{0} {1}", count, TextContentMeta.GetText(11123));
        }
    }

    /// <summary>
    /// Cancels the pending download so a late callback does not write into a disabled cell.
    /// </summary>
    void OnDisable()
    {
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(rawPhoto.gameObject);
        }
    }
}
