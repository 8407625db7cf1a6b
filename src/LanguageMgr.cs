/*
 * Lets the player pick a language from a toggle group and apply it after confirmation. Init turns
 * on the toggle whose GameObject name matches the saved value, ChangeLanguage only holds the
 * choice in memory, and ConfirmButton saves it and reloads the Login scene once the popup is
 * accepted.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[XLua.ReflectionUse]
[XLua.Hotfix]
public class LanguageMgr : MonoBehaviour
{
    private string language;
    [SerializeField]
    private List<Toggle> toggleList;

    public void Init()
    {
        language = PlayerPrefs.GetString("SetLanguage_");
        for (int i = 0; i < toggleList.Count; i++)
        {
            if (language == toggleList[i].name)
            {
                toggleList[i].isOn = true;
                break;
            }
        }
    }

    public void ChangeLanguage(string language)
    {
        MusicTool.Instance.PlaySound();
        this.language = language;
    }

    public void CancelButtn()
    {
        MusicTool.Instance.PlaySound();
        gameObject.SetActive(false);
    }

    public void ConfirmButton()
    {
        MusicTool.Instance.PlaySound();
        gameObject.SetActive(false);
        CommonPopupMgr.Instance.ShowPopup(13085, 13039, 12001, 12002, () =>
        {
            MusicTool.Instance.PlaySound();
            // The choice is written only here, so cancelling the panel or declining the popup
            // leaves the stored language unchanged.
            PlayerPrefs.SetString("SetLanguage_", language);
            NetWork.Instance.startErrorId = 108;
            UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Login");
        }, null, null);
    }
}
