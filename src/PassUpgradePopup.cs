using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// Shown when the pass level rose: MainUI.CheckPassUpgrade passes the new and the old level.
/// </summary>
[Hotfix]
[ReflectionUse]
public class PassUpgradePopup : MonoBehaviour
{
    [SerializeField]
    private Text txtLevel;
    [SerializeField]
    private Text txtOldLevel;

    public void Init(int level, int oldLevel)
    {
        txtLevel.text = level.ToString();
        txtOldLevel.text = oldLevel.ToString();
        gameObject.SetActive(true);
    }

    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HideAnimPanel(gameObject);
    }

    public void OnClickGo()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HideAnimPanel(gameObject);
        MainUI.Instance.ShowPassPanel(2);
    }
}
