/*
 * Shows a help dialog whose title and body are looked up in TextContentMeta by id, and destroys
 * itself when closed.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

[ReflectionUse]
[Hotfix (HotfixFlag.Stateless)]
public class HelpPopupUI : MonoBehaviour
{
    [SerializeField]
    private Text txtTitle;

    [SerializeField]
    private Text txtInfo;

    public void Init (int titleId, int infoId)
    {
        txtTitle.text = TextContentMeta.GetText (titleId);
        txtInfo.text = TextContentMeta.GetText (infoId);
    }

    /// <summary>
    /// 关闭帮助弹窗
    /// </summary>
    public void OnClickClose ()
    {
        MusicTool.Instance.PlaySound ();
        // Deactivating first hides it this frame, because Destroy only takes effect at the end of
        // the frame.
        gameObject.SetActive (false);
        Destroy (gameObject);
    }
}
