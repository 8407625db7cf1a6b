using System;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// The rename popup of the user centre: the same checks and request as the guide's rename step.
/// </summary>
[ReflectionUse]
[Hotfix(HotfixFlag.Stateless)]
public class PopupRenameMgr : MonoBehaviour
{
    public InputField input;
    private Action<string> callback;

    /// <summary>
    /// The callback gets the new name once the server took it.
    /// </summary>
    public void Init(Action<string> callback)
    {
        this.callback = callback;
        input.text = PlayerData.Instance.UserName;
    }

    public void OnClickSure()
    {
        MusicTool.Instance.PlaySound();
        // Checked in order: empty, ':' (the server's separator), longer than 20.
        if (input.text.Length == 0)
        {
            GuideMgr.Instance.LightHint(14002);
        }
        else if (input.text.Contains(":"))
        {
            GuideMgr.Instance.LightHint(14015);
        }
        else if (input.text.Length > 20)
        {
            GuideMgr.Instance.LightHint(14009);
        }
        else if (input.text == PlayerData.Instance.UserName)
        {
            MainUI.Instance.HidePopup(gameObject);
        }
        else
        {
            NormalInfoSend send = new NormalInfoSend() { value = (int)ChangeNameType.GUIDE, msg = input.text };
            NetWork.Instance.NetWortRequest("edit_face", JsonUtility.ToJson(send), RenameBack);
        }
    }

    void RenameBack(BackBean back)
    {
        callback?.Invoke(input.text);
        MainUI.Instance.HidePopup(gameObject);
    }

    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePopup(gameObject);
    }
}
