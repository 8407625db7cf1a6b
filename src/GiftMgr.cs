/*
 * Handles a gift popup's buttons: Goto hides it and opens the RechargeMgr popup from the hide
 * callback, Close only hides it, and Help opens FAQ 10801.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class GiftMgr : MonoBehaviour
{
    public void OnClickGoto()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePopup(gameObject, () =>
        {
            MainUI.Instance.ShowPopup<RechargeMgr>(true).Init();
        });
    }

    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePopup(gameObject);
    }

    public void OnClickHelp()
    {
        MainUI.Instance.ShowFaq(10801);
    }
}
