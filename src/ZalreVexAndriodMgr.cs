/*
 * Bridges Unity C# code to one Android Java object. Each request method forwards a call by method
 * name through Jo.Call, and results come back through public one-string methods that raise the
 * matching C# event when it has subscribers. Requests carrying several values are joined by
 * ConnectStr into one hyphen-separated string, and every request without data sends a single empty
 * string. Awake and OnDestroy keep the component as one persistent instance, and Start gives its
 * GameObject a fixed name. When SDKInitializeState is called, it immediately starts login, which
 * chains initialization into the login flow.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using XLua;

/// <summary>
/// The XLua attributes mark the class for Lua hotfix patching and reflection use. They do not
/// change the runtime behaviour shown here.
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class ZalreVexAndriodMgr : MonoBehaviour
{
    /// <summary>
    /// Every callback event in the class uses this signature, so each native result reaches C#
    /// listeners as one opaque string.
    /// </summary>
    public delegate void FinishCallbackStr(string str);

    /// <summary>
    /// Awake sets this to the first instance that wakes, and OnDestroy clears it. Other code should
    /// read it only after that first Awake has run.
    /// </summary>
    public static ZalreVexAndriodMgr Instance { get; private set; }
    /// <summary>
    /// The Java object is created lazily on first access and then reused, so every request reaches
    /// the same native instance. It is constructed with no arguments, which needs the Android Java
    /// runtime to be present.
    /// </summary>
    private AndroidJavaObject Jo
    {
        get
        {
            if (this.jo == null)
            {
                this.jo = new AndroidJavaObject("com.aldazo.myshoppingmall.ZalreVexMgr", new object[0]);
            }
            return this.jo;
        }
    }

    public void SDKInitialize()
    {
        // The empty string is passed because the call is made with one string argument. Java
        // resolves the method by argument types, so the native method must take a single String.
        this.Jo.Call("SDKInitialize", new object[]
        {
            string.Empty
        });
    }

    /// <summary>
    /// The state argument is ignored, so login starts whatever state is reported.
    /// </summary>
    public void SDKInitializeState(string state)
    {
        this.StartNutsLogin();
    }

    public void UpdateLang(string lang)
    {
        this.Jo.Call("UpdateLang", new object[]
        {
            lang
        });
    }

    //--------------------------登录-----------------start
    public void StartNutsLogin()
    {
        this.Jo.Call("StartNutsLogin", new object[]
        {
            string.Empty
        });
    }

    //登录逻辑执行成功后的回调
    public event ZalreVexAndriodMgr.FinishCallbackStr OnStartNutsLoginSucceed;
    //登录成功后的玩家信息
    public void StartNutsLoginSucceed(string logSuccedStr)
    {
        // The null check is needed because an event with no subscribers is null, and invoking it
        // would throw a NullReferenceException. Every callback method below uses the same guard.
        if (this.OnStartNutsLoginSucceed != null)
        {
            this.OnStartNutsLoginSucceed(logSuccedStr);
        }
    }
    public event ZalreVexAndriodMgr.FinishCallbackStr OnStartNutsLoginCancel;
    public void StartNutsLoginCancel(string logCancelStr)
    {
        if (this.OnStartNutsLoginCancel != null)
        {
            this.OnStartNutsLoginCancel(logCancelStr);
        }
    }
    public event ZalreVexAndriodMgr.FinishCallbackStr OnStartNutsLoginFail;
    public void StartNutsLoginFail(string logFailStr)
    {
        if (this.OnStartNutsLoginFail != null)
        {
            this.OnStartNutsLoginFail(logFailStr);
        }
    }
    //--------------------------登录-----------------end


    //--------------------------用户中心-----------------start
    public void ShowUserCenter()
    {
        this.Jo.Call("ShowUserCenter", new object[]
        {
            string.Empty
        });
    }

    public event ZalreVexAndriodMgr.FinishCallbackStr OnShowUserCenterSucceed;
    public void ShowUserCenterSucceed(string succedStr)
    {
        if (this.OnShowUserCenterSucceed != null)
        {
            this.OnShowUserCenterSucceed(succedStr);
        }
    }

    public event ZalreVexAndriodMgr.FinishCallbackStr OnShowUserCenterCancel;
    public void ShowUserCenterCancel(string cancelStr)
    {
        if (this.OnShowUserCenterCancel != null)
        {
            this.OnShowUserCenterCancel(cancelStr);
        }
    }

    public event ZalreVexAndriodMgr.FinishCallbackStr OnShowUserCenterFail;
    public void ShowUserCenterFail(string failStr)
    {
        if (this.OnShowUserCenterFail != null)
        {
            this.OnShowUserCenterFail(failStr);
        }
    }
    //--------------------------用户中心-----------------end


    //--------------------------切换账号-----------------start
    public void SwitchAccount()
    {
        this.Jo.Call("SwitchAccount", new object[]
        {
            string.Empty
        });
    }

    public event ZalreVexAndriodMgr.FinishCallbackStr OnSwitchAccountSucceed;
    public void SwitchAccountSucceed(string succeedStr)
    {
        if (this.OnSwitchAccountSucceed != null)
        {
            this.OnSwitchAccountSucceed(succeedStr);
        }
    }

    public event ZalreVexAndriodMgr.FinishCallbackStr OnSwitchAccountCancel;
    public void SwitchAccountCancel(string cancelStr)
    {
        if (this.OnSwitchAccountCancel != null)
        {
            this.OnSwitchAccountCancel(cancelStr);
        }
    }

    public event ZalreVexAndriodMgr.FinishCallbackStr OnSwitchAccountFail;
    public void SwitchAccountFail(string failStr)
    {
        if (this.OnSwitchAccountFail != null)
        {
            this.OnSwitchAccountFail(failStr);
        }
    }

    //--------------------------切换账号-----------------end

    //--------------------------退出登录-----------------start
    public event ZalreVexAndriodMgr.FinishCallbackStr OnNutsLogoutSucceed;

    public void NutsLogout()
    {
        this.Jo.Call("NutsLogout", new object[]
        {
            string.Empty
        });
    }

    /// <summary>
    /// Logout raises only a success event; there are no cancel or fail callbacks for it.
    /// </summary>
    public void NutsLogoutSucceed(string logoutSucceed)
    {
        if (this.OnNutsLogoutSucceed != null)
        {
            this.OnNutsLogoutSucceed(logoutSucceed);
        }
    }
    //--------------------------退出登录-----------------end


    //--------------------------角色信息上传-----------------start
    public void CreateRoleTracking(string serverId, string roleId, string roleName)
    {
        // The three values are joined in order. For example, "s1", "r9" and "Ann" become
        // "s1-r9-Ann". A hyphen inside a value looks the same as a separator in the joined string.
        string value = this.ConnectStr(new string[]
        {
            serverId,
            roleId,
            roleName
        });
        this.Jo.Call("CreateRoleTracking", new object[]
        {
            value
        });
    }
    //--------------------------角色信息上传-----------------end


    //--------------------------事件数统计-----------------start
    /// <summary>
    /// 事件数统计
    /// </summary>
    /// <param name="eventStr">String eventID,String eventValue</param>
    public void EventTracking(string eventStr)
    {
        // The string is forwarded unchanged. Any packing of the event id and value into it is left
        // to the caller.
        this.Jo.Call("EventTracking", new object[]
        {
            eventStr
        });
    }
    //--------------------------事件数统计-----------------end

    //--------------------------内部支付-----------------start

    public void StartNutsPay(string serverId, string referenceId, string payType,string gameExt)
    {
        // The four values are joined in this fixed order. For example, "1", "ord7", "2" and "x"
        // become "1-ord7-2-x". The native side receives them as one argument.
        string value = this.ConnectStr(new string[]
        {
            serverId,
            referenceId,
            payType,
            gameExt
        });
        this.Jo.Call("StartNutsPay", new object[]
        {
            value
        });
    }

    public event ZalreVexAndriodMgr.FinishCallbackStr OnStartNutsPaySucceed;
    public void StartNutsPaySucceed(string succeedStr)
    {
        if (this.OnStartNutsPaySucceed != null)
        {
            this.OnStartNutsPaySucceed(succeedStr);
        }
    }

    public event ZalreVexAndriodMgr.FinishCallbackStr OnStartNutsPayCancel;
    public void StartNutsPayCancel(string cancelStr)
    {
        if (this.OnStartNutsPayCancel != null)
        {
            this.OnStartNutsPayCancel(cancelStr);
        }
    }

    public event ZalreVexAndriodMgr.FinishCallbackStr OnStartNutsPayFail;
    public void StartNutsPayFail(string failStr)
    {
        if (this.OnStartNutsPayFail != null)
        {
            this.OnStartNutsPayFail(failStr);
        }
    }
    //--------------------------内部支付-----------------end

    //--------------------------查询价格-----------------start

    public void QuerySkuLocalPrice(string prizeID)
    {
        // The id is passed without joining. The price query has success and fail callbacks but no
        // cancel callback.
        this.Jo.Call("QuerySkuLocalPrice", new object[]
        {
            prizeID
        });
    }
    public event ZalreVexAndriodMgr.FinishCallbackStr OnQuerySkuLocalPriceSucceed;
    public void QuerySkuLocalPriceSucceed(string succeedStr)
    {
        if (this.OnQuerySkuLocalPriceSucceed != null)
        {
            this.OnQuerySkuLocalPriceSucceed(succeedStr);
        }
    }

    public event ZalreVexAndriodMgr.FinishCallbackStr OnQuerySkuLocalPriceFail;
    public void QuerySkuLocalPriceFail(string failStr)
    {
        if (this.OnQuerySkuLocalPriceFail != null)
        {
            this.OnQuerySkuLocalPriceFail(failStr);
        }
    }
    //--------------------------查询价格-----------------end


    //--------------------------facebook功能-----------------start

    //---------facebook分享功能--------start
    public void FacebookShare()
    {
        this.Jo.Call("FacebookShare", new object[]
        {
            string.Empty
        });
    }
    public event ZalreVexAndriodMgr.FinishCallbackStr OnFacebookShareSucceed;
    public void FacebookShareSucceed(string succeedStr)
    {
        if (this.OnFacebookShareSucceed != null)
        {
            this.OnFacebookShareSucceed(succeedStr);
        }
    }

    public event ZalreVexAndriodMgr.FinishCallbackStr OnFacebookShareCancel;
    public void FacebookShareCancel(string cancelStr)
    {
        if (this.OnFacebookShareCancel != null)
        {
            this.OnFacebookShareCancel(cancelStr);
        }
    }

    public event ZalreVexAndriodMgr.FinishCallbackStr OnFacebookShareFail;
    public void FacebookShareFail(string failStr)
    {
        if (this.OnFacebookShareFail != null)
        {
            this.OnFacebookShareFail(failStr);
        }
    }
    //------------------facebook分享功能-----------end




    //---------------------facebook邀请功能-----------start
    public void FacebookInvite()
    {
        this.Jo.Call("FacebookInvite", new object[]
        {
            string.Empty
        });
    }
    public event ZalreVexAndriodMgr.FinishCallbackStr OnFacebookInviteSucceed;
    public void FacebookInviteSucceed(string succeedStr)
    {
        if (this.OnFacebookInviteSucceed != null)
        {
            this.OnFacebookInviteSucceed(succeedStr);
        }
    }

    public event ZalreVexAndriodMgr.FinishCallbackStr OnFacebookInviteCancel;
    public void FacebookInviteCancel(string cancelStr)
    {
        if (this.OnFacebookInviteCancel != null)
        {
            this.OnFacebookInviteCancel(cancelStr);
        }
    }

    public event ZalreVexAndriodMgr.FinishCallbackStr OnFacebookInviteFail;
    public void FacebookInviteFail(string failStr)
    {
        if (this.OnFacebookInviteFail != null)
        {
            this.OnFacebookInviteFail(failStr);
        }
    }

    //--------------------facebook邀请功能-----------end



    //--------------------facebook绑定功能------------start
    public void Facebookbind()
    {
        this.Jo.Call("Facebookbind", new object[]
        {
            string.Empty
        });
    }
    public event ZalreVexAndriodMgr.FinishCallbackStr OnFacebookbindSucceed;
    public void FacebookbindSucceed(string succeedStr)
    {
        if (this.OnFacebookbindSucceed != null)
        {
            this.OnFacebookbindSucceed(succeedStr);
        }
    }

    public event ZalreVexAndriodMgr.FinishCallbackStr OnFacebookbindCancel;
    public void FacebookbindCancel(string cancelStr)
    {
        if (this.OnFacebookbindCancel != null)
        {
            this.OnFacebookbindCancel(cancelStr);
        }
    }

    public event ZalreVexAndriodMgr.FinishCallbackStr OnFacebookbindFail;
    public void FacebookbindFail(string failStr)
    {
        if (this.OnFacebookbindFail != null)
        {
            this.OnFacebookbindFail(failStr);
        }
    }
    //------------------facebook绑定功能---------end


    //--------------------------facebook功能-----------------end


    //----------------工具类------开始

    //----------连接字符串 该方法为私有方法,不用处理-----开始
    private string ConnectStr(string[] strArray)
    {
        // The array must have at least one element, because an empty array makes this index throw
        // IndexOutOfRangeException. A null element concatenates as an empty string, so { "a", null
        // } yields "a-".
        string text = strArray[0];
        for (int i = 1; i < strArray.Length; i++)
        {
            text = text + "-" + strArray[i];
        }
        return text;
    }
    //----------连接字符串 该方法为私有方法,不用处理-----结束

    private System.Collections.IEnumerator Wait(float second, Action callback)
    {
        // WaitForSecondsRealtime counts unscaled time, so the delay still runs when Time.timeScale
        // is zero. The coroutine must be started with StartCoroutine, and a null callback throws
        // when the delay ends.
        yield return new WaitForSecondsRealtime(second);
        callback();
    }
    // Unity周期函数,不用处理
    private void Start()
    {
        // The fixed name lets code that looks up objects by name, such as Unity's
        // native-to-managed messaging, find this GameObject. Renaming it changes that target.
        base.gameObject.name = "ZalreVexGo";
    }
    private void Awake()
    {
        // A second copy, for example from reloading a scene that contains this object, destroys
        // itself. The return keeps it from overwriting Instance.
        if (Instance != null)
        {
            UnityEngine.Object.Destroy(this.gameObject);
            return;
        }
        Instance = this;
        // Keeping the object across scene loads means callbacks still have a live receiver after
        // the scene changes.
        DontDestroyOnLoad(this.gameObject);
    }

    private void OnDestroy()
    {
        // The guard is needed because a duplicate destroyed in Awake also gets OnDestroy. Without
        // it, that duplicate would clear the reference to the surviving instance.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    //----------------工具类------结束

    private AndroidJavaObject jo;
}
