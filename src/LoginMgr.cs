using UnityEngine;
using UnityEngine.SceneManagement;
using XLua;

/// <summary>
/// Signs in from the Login scene: the start-up notice, then the phone SDK's sign-in, then the
/// "login" request. Its answer fills PlayerData and the main scene is loaded.
/// </summary>
[Hotfix(HotfixFlag.Stateless), ReflectionUse]
public class LoginMgr : MonoBehaviour
{
    public const string MainScene = "Main";

    public NoticeMgr noticeMgr;
    public DebugTool debugTool;

    private bool isLogging;

    //更新检查结束后调用:先显示开服公告
    public void GetNotice()
    {
        noticeMgr.Init(AfterNotice);
    }

    private void AfterNotice()
    {
        // On the test servers the debug panel comes first; it goes on through DebugClose or idLogin.
        if (PlayerPrefs.HasKey("debugMall"))
        {
            debugTool.openDebug();
            return;
        }
        SdkLogin();
    }

    //测试:按用户id登录
    public void idLogin(string id)
    {
        debugTool.debugPanel.SetActive(false);
        Login(new LoginInfoSend
        {
            isFirst = false,
            otherId = id,
            token = string.Empty,
            ticket = string.Empty,
            info = SystemInfo.deviceModel,
            fbs = new string[0],
            fire = string.Empty
        });
    }

    //测试:关闭面板继续正常登录
    public void DebugClose()
    {
        debugTool.debugPanel.SetActive(false);
        SdkLogin();
    }

    private void SdkLogin()
    {
        // SDKInitialize answers SDKInitializeState, on which ZalreVexAndriodMgr starts the sign-in itself.
        RemoveEvents();
        ZalreVexAndriodMgr.Instance.OnStartNutsLoginSucceed += LoginSucceed;
        ZalreVexAndriodMgr.Instance.OnStartNutsLoginCancel += LoginFail;
        ZalreVexAndriodMgr.Instance.OnStartNutsLoginFail += LoginFail;
        ZalreVexAndriodMgr.Instance.SDKInitialize();
    }

    private void RemoveEvents()
    {
        ZalreVexAndriodMgr.Instance.OnStartNutsLoginSucceed -= LoginSucceed;
        ZalreVexAndriodMgr.Instance.OnStartNutsLoginCancel -= LoginFail;
        ZalreVexAndriodMgr.Instance.OnStartNutsLoginFail -= LoginFail;
    }

    private void LoginSucceed(string str)
    {
        RemoveEvents();
        // The SDK answers "<account id>:<token>"; the whole string is the ticket (SettingMgr keeps it as "Ticket").
        string[] parts = str.Split(new[] { ':' }, 2);
        Login(new LoginInfoSend
        {
            isFirst = true,
            otherId = parts[0],
            token = parts.Length > 1 ? parts[1] : string.Empty,
            ticket = str,
            info = SystemInfo.deviceModel,
            fbs = new string[0],
            fire = string.Empty
        });
    }

    private void LoginFail(string str)
    {
        RemoveEvents();
        // Signing in is required: the popup's button tries again.
        CommonPopupMgr.Instance.ShowPopup(13066, 13067, 12001, SdkLogin, str);
    }

    private void Login(LoginInfoSend send)
    {
        if (isLogging)
        {
            return;
        }
        isLogging = true;
        NetWork.Instance.NetWortRequest("login", JsonUtility.ToJson(send), (BackBean back) =>
        {
            isLogging = false;
            PlayerData.Instance.Init(JsonUtility.FromJson<LoginInfoBack>(back.back));
            SceneManager.LoadSceneAsync(MainScene);
        });
    }
}
