/*
 * Shows one furniture stock entry: Init stores the bean, starts a remote thumbnail load with a
 * loading indicator, and writes a width-truncated name, while Btn opens the buy popup for the same
 * furniture. The thumbnail task is keyed by image_model's GameObject, which OnDisable uses to
 * cancel it.
 */
using XLua;
using UnityEngine;
using UnityEngine.UI;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class MailModelItem : MonoBehaviour
{
    [SerializeField]
    private RawImage image_model;
    [SerializeField]
    private Text m_text;
    [SerializeField]
    private GameObject loadingGo;
    private StockBean bean;

    public void Init(StockBean bean)
    {
        this.bean = bean;
        loadingGo.SetActive(true);
        RemoteTextureManager.Instance.AddFunitureSmallPicTask(FurnitureMeta.Get(bean.id).FurnitureFileName, image_model.gameObject, delegate (Texture2D tex)
        {
            loadingGo.SetActive(false);
            image_model.texture = tex;
        });
        FormatNameTxt();
    }

    public void Btn()
    {
        MainUI.Instance.ShowPopup<BuyItemPanelMgr>().Init(FurnitureMeta.Get(bean.id), 1);
    }

    private void FormatNameTxt()
    {
        string text = FurnitureNameMeta.GetName(FurnitureMeta.Get(bean.id).FurnitureNameId);
        m_text.text = text;
        float num = 0f;
        int num2 = 0;
        Font font = m_text.font;
        // Glyphs must be in the font texture before GetCharacterInfo can report their advances.
        font.RequestCharactersInTexture(m_text.text, m_text.fontSize, FontStyle.Normal);
        // Sums advances until reaching 275; with 30-unit glyphs, i=9 hits 300, so nine characters
        // are kept plus "...".
        for (int i = 0; i < m_text.text.Length; i++)
        {
            font.GetCharacterInfo(m_text.text[i], out CharacterInfo characterInfo, m_text.fontSize);
            num += characterInfo.advance;
            if (num >= 275f)
            {
                num2 = i;
                break;
            }
        }
        // Zero means the name fits, or its first glyph alone reached the limit; either way it
        // stays whole.
        if (num2 > 0)
        {
            m_text.text = $"{text.Substring(0, num2)}...";
        }
    }

    private void OnDisable()
    {
        // Cancellation is skipped when no manager instance exists.
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(image_model.gameObject);
        }
    }
}
