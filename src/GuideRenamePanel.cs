/*
 * A rename panel shown during the guide. It starts with the current user name. On a button press
 * it checks the input and shows a hint when the input is rejected. Otherwise it sends an edit_face
 * request and, on the reply, stores the name and closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuideRenamePanel : MonoBehaviour
{
    public InputField input;
    public Text text;

    void Start()
    {
        input.text = PlayerData.Instance.UserName;
        text.text = PlayerData.Instance.UserName;
    }

    public void ButtonFunc()
    {
        MusicTool.Instance.PlaySound();
        // The checks run in order (empty, contains ":", over 20 characters), and only the first
        // one that fails shows a hint.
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
        else
        {
            NormalInfoSend sendParam = new NormalInfoSend();
            sendParam.value = (int)ChangeNameType.GUIDE;
            sendParam.msg = input.text;
            string jsonstr = JsonUtility.ToJson(sendParam);
            NetWork.Instance.NetWortRequest("edit_face", jsonstr, RenameBack);
        }
    }

    void RenameBack(BackBean back)
    {
        // Uses the input text as it stands when the reply arrives, not when the request was sent.
        PlayerData.Instance.UserName = input.text;
        gameObject.SetActive(false);
    }
}
