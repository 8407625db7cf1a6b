/*
 * Popup with two ways to close: OnReminderClose sets the first character of guide record 4 to "1",
 * saves the combined guide data to PlayerPrefs under "Guide" plus the user id, hides the popup and
 * runs the Init callback, while OnClose only hides it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;
[Hotfix]
[ReflectionUse]
public class DesignReminderPopup : MonoBehaviour
{
    Action callback;
    public void Init(Action callback)
    {
        this.callback = callback;
    }

    public void OnReminderClose()
    {
        MusicTool.Instance.PlaySound();
        // guideDate4 must not be empty, since Remove(0, 1) throws on an empty string.
        string guide4 = PlayerData.Instance.guideDate4.Remove(0, 1).Insert(0, "1");
        PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(guide4, 4);
        PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());

        MainUI.Instance.HidePopup(this.gameObject);
        if (callback != null)
        {
            callback();
        }
    }

    public void OnClose()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePopup(this.gameObject);
    }
}
