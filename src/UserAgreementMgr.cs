using System;
using UnityEngine;
using XLua;

/// <summary>
/// The user agreement page of the Login scene. UpdateUICtrl shows it on first launch (and stores
/// that it was shown); the login screen's link shows it to read again.
/// </summary>
[Hotfix(HotfixFlag.Stateless), ReflectionUse]
public class UserAgreementMgr : MonoBehaviour
{
    private Action acceptCallback;

    //只显示协议
    public void Init()
    {
        // A pending accept callback is kept, so reopening the page does not lose the login step.
        gameObject.SetActive(true);
    }

    //显示协议,同意后继续
    public void Init(Action callback)
    {
        acceptCallback = callback;
        gameObject.SetActive(true);
    }

    //同意按钮
    public void OnClickAgree()
    {
        MusicTool.Instance.PlaySound();
        gameObject.SetActive(false);
        Action callback = acceptCallback;
        acceptCallback = null;
        if (callback != null)
        {
            callback();
        }
    }
}
