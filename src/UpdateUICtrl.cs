/*
 * Drives the startup update screen: it asks updateMgr to check for updates, reacts to the status,
 * progress and speed events updateMgr raises, and then moves on to download display, store
 * redirect, error retry or login. While the check runs, a DOTween tween fills the progress bar to
 * a fixed width. Status handlers kill that tween, and its kill callback moves to download or login
 * according to the isUpdate and isFinish flags. If no tween is running, the handler moves on
 * directly. The shown progress percentage is recomputed every frame from the bar's width.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System;
using XLua;

[Hotfix(HotfixFlag.Stateless), ReflectionUse]
public class UpdateUICtrl : MonoBehaviour
{
    //true:读取MD5文件开始检测
    public bool CheckMD5;

    /// <summary>
    /// Awake subscribes to this manager's events, so it must be assigned in the scene before Awake
    /// runs.
    /// </summary>
    public UpdateMgr updateMgr;
    public LoginMgr loginMgr;
    public UserAgreementMgr userAgreementMgr;

    public Text txtVer;
    public Text txtCheck;
    public Text txtNewVer;
    public Text txtDownPace;
    public Text txtDownSpeed;
    public Text txtDown;
    public Text txtPercent;

    public RectTransform rtfPace;
    public GameObject debugGo;

    //进度动画
    private Tweener paceAnim;

    //检查结果
    private bool isUpdate;
    private bool isFinish;
    //报错次数
    private int errorNum;

    void Start()
    {
        // Start is also called again to retry, from RestartByError and the error popups, so every
        // step here reruns on each retry and device info is sent again each time.
        NetWork.Instance.SendDeviceInfo();
        //测试服务器显示
        debugGo.SetActive(PlayerPrefs.HasKey("debugMall"));

        txtVer.gameObject.SetActive(false);
        txtCheck.gameObject.SetActive(false);
        txtNewVer.gameObject.SetActive(false);
        txtDownPace.gameObject.SetActive(false);
        txtDownSpeed.gameObject.SetActive(false);
        txtDown.gameObject.SetActive(false);

        txtVer.text = string.Empty;
        txtNewVer.text = string.Empty;
        txtDownPace.text = string.Empty;
        txtDownSpeed.text = string.Empty;
        txtPercent.text = "0.00%";

        rtfPace.sizeDelta = new Vector2(0, 48);

        // Network state is cleared here but errorNum is not, so the error count carries across
        // retries.
        NetWork.Instance.Clean();
        NetWork.Instance.session = string.Empty;
        NetWork.Instance.sessionId = 0;
        StartCheck();
    }

    void Update()
    {
        Vector2 sizeDelta = rtfPace.sizeDelta;

        // The label follows the bar width rather than a separate value, so any tween or direct
        // resize updates it. For example, 630 / 690 shows 91.30%, and the final 700 gives about
        // 1.014, which is capped to show 100.00%.
        float percent = sizeDelta.x / 690;
        txtPercent.text = string.Format("{0:P2}", percent > 1 ? 1 : percent);
    }

    //开始检测
    private void StartCheck()
    {
        txtCheck.gameObject.SetActive(true);
        // This tween only shows the check as busy: it moves the bar to width 630 over 5 seconds,
        // whatever the real progress is.
        paceAnim = DOTween.To(() => { return rtfPace.sizeDelta; }, (x) => { rtfPace.sizeDelta = x; }, new Vector2(630, 48), 5);
        paceAnim.OnKill(() =>
        {
            // This nested tween replaces paceAnim, so handlers that arrive during the last 0.5 s
            // kill this one instead, and its OnKill still acts on the result.
            Tweener finishAnim = DOTween.To(() => { return rtfPace.sizeDelta; }, (x) => { rtfPace.sizeDelta = x; }, new Vector2(700, 48), 0.5f);
            paceAnim = finishAnim;
            paceAnim.OnKill(() =>
            {
                // A tween killed after it has been replaced must not act, so only the tween still
                // stored in paceAnim goes on to download or login.
                if (paceAnim != finishAnim)
                {
                    return;
                }
                if (isUpdate)
                {
                    StartDown();
                }
                else if (isFinish)
                {
                    StartLogin();
                }
                else
                {
                    // This branch runs when neither flag is set, for example after an error killed
                    // the tween. The bar and checking text are then hidden instead of starting a
                    // flow.
                    txtCheck.gameObject.SetActive(false);
                    rtfPace.parent.gameObject.SetActive(false);
                }
                paceAnim = null;
            });
        });
        // This is attached to the first 5-second tween, so it clears paceAnim when that tween
        // finishes on its own.
        paceAnim.OnComplete(() => { paceAnim = null; });

        // The check starts after the tween is created, so status events that come back quickly
        // already find a tween to kill.
        updateMgr.StartUpdate(CheckMD5);
    }

    //开始更新
    private void StartDown()
    {
        txtCheck.gameObject.SetActive(false);
        txtVer.gameObject.SetActive(false);
        txtNewVer.gameObject.SetActive(true);
        txtDownPace.gameObject.SetActive(true);
        txtDownSpeed.gameObject.SetActive(true);
        txtDown.gameObject.SetActive(true);
        txtPercent.text = "0.00%";
        rtfPace.sizeDelta = new Vector2(0, 48);
    }

    //开始登录
    private void StartLogin()
    {
        txtCheck.gameObject.SetActive(false);
        txtDownPace.gameObject.SetActive(false);
        txtDownSpeed.gameObject.SetActive(false);
        txtDown.gameObject.SetActive(false);
        txtNewVer.gameObject.SetActive(false);
        rtfPace.parent.gameObject.SetActive(false);
        txtVer.gameObject.SetActive(true);

        // On the first run the UserAgreement key is 0, so it is set to 1 and saved before the
        // agreement is shown; the notice only loads after the agreement panel's callback. Later
        // runs skip straight to the notice, unless the panel is already active.
        if (PlayerPrefs.GetInt("UserAgreement", 0) == 0)
        {
            PlayerPrefs.SetInt("UserAgreement", 1);
            PlayerPrefs.Save();
            userAgreementMgr.Init(() => { loginMgr.GetNotice(); });
        }
        else if (userAgreementMgr.gameObject.activeSelf)
        {
            userAgreementMgr.Init(() => { loginMgr.GetNotice(); });
        }
        else
        {
            loginMgr.GetNotice();
        }
    }

    //状态回调
    void UpdateStatusResponse(UpdateStatus status, string info)
    {

        switch (status)
        {
            case UpdateStatus.NONE:
                UpdateFinish(info);
                break;
            case UpdateStatus.MUST:
                MustUpdate(info);
                break;
            case UpdateStatus.BIG:
                BigUpdate(info);
                break;
            case UpdateStatus.SMALL:
                SmallUpdate(info);
                break;
            case UpdateStatus.INFO:
                ShowVer(info);
                break;
            case UpdateStatus.ERROR:
                UpdateError(info);
                break;
            case UpdateStatus.UNZIP:
                UpdateUnzipTip();
                break;
            case UpdateStatus.RESTART:
                RestartByError();
                break;
            case UpdateStatus.MD5_DOWNLOAD_TIP:
                MD5CheckTip();
                break;
            default:
                UpdateError("default");
                break;
        }
    }

    //最新版本
    void UpdateFinish(string ver)
    {
        // The flags are set before Kill because killing the stored tween runs its kill callback,
        // which reads them to choose between login and download.
        isFinish = true;
        isUpdate = false;
        if (paceAnim != null)
        {
            paceAnim.Kill(false);
        }
        else
        {
            StartLogin();
        }
        txtVer.text = string.Format("V{0}", ver);
        NetWork.Instance.version = ver;
    }

    //强制更新
    void MustUpdate(string ver)
    {
    }

    //大版本更新
    void BigUpdate(string path)
    {
        if (paceAnim != null)
        {
            paceAnim.Kill(false);
        }
        // path is expected as "type-target" split on '-': the part before the first dash is parsed
        // as the type, and the part after it is the store id or URL passed on.
        CommonPopupMgr.Instance.ShowUpdatePopup(13022, 13024, 12107, 12106, delegate () { BigUpdate(int.Parse(path.Split('-')[0]), path.Split('-')[1]); }, delegate()
        {
            CommonPopupMgr.Instance.ShowHelp(13140, 13142);
        });
    }

    void BigUpdate(int type, string apk)
    {
        if (type == 0)
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaClass jc_Intent = new AndroidJavaClass("android.content.Intent");
            AndroidJavaClass jc_Uri = new AndroidJavaClass("android.net.Uri");

            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject jo_Uri = jc_Uri.CallStatic<AndroidJavaObject>("parse", "market://details?id=" + apk);
            AndroidJavaObject jo_Intent = new AndroidJavaObject("android.content.Intent");
            jo_Intent.Call<AndroidJavaObject>("setAction", jc_Intent.GetStatic<string>("ACTION_VIEW"));
            jo_Intent.Call<AndroidJavaObject>("setData", jo_Uri);
            jo_Intent.Call<AndroidJavaObject>("setPackage", "com.android.vending");
            jo.Call("startActivity", jo_Intent);
        }
        else
        {
            Application.OpenURL(apk);
        }
    }

    //小版本更新
    void SmallUpdate(string ver)
    {
        // With paceAnim still running, the kill path reaches StartDown through the finish tween.
        // Otherwise the download view is shown at once.
        isUpdate = true;
        if (paceAnim != null)
        {
            paceAnim.Kill(false);
        }
        else
        {
            StartDown();
        }
        txtNewVer.text = string.Format("V{0}", ver);
        NetWork.Instance.version = ver;
    }

    //版本信息
    void ShowVer(string ver)
    {
        txtVer.gameObject.SetActive(true);
        txtVer.text = string.Format("V{0}", ver);
        NetWork.Instance.version = ver;
    }

    //解压提示
    void UpdateUnzipTip()
    {
        txtDownSpeed.text = string.Empty;
        txtNewVer.text = string.Empty;
        // The bar is only forced full when no tween is running, so it does not fight an active
        // tween over sizeDelta.
        if (paceAnim == null)
        {
            rtfPace.sizeDelta = new Vector2(700, 48);
        }
        txtPercent.text = "100%";
        txtDownPace.text = TextContentMeta.GetText(11495);
    }

    //更新出错重启更新
    void RestartByError()
    {
        if (paceAnim != null)
        {
            paceAnim.Kill(false);
        }
        Start();
    }
    //错误信息
    void UpdateError(string errorInfo)
    {
        GlobalTools.DebugLog(errorInfo, 1);
        if (paceAnim != null)
        {
            paceAnim.Kill(false);
        }
        // The error code sent depends on the count: the first and second errors send
        // NET_ERROR_UPDATE_FIRST and later ones send NET_ERROR_UPDATE. From the second error on,
        // the popup also offers help.
        errorNum++;
        if (errorNum > 1)
        {
            NetWork.Instance.SendError(errorNum == 2 ? (int)ErrorCode.NET_ERROR_UPDATE_FIRST : (int)ErrorCode.NET_ERROR_UPDATE, string.Empty, 1);
            CommonPopupMgr.Instance.ShowErrorPopup(13130, 13131, 12011, 12106, delegate ()
              {
                  Start();
              }, delegate ()
              {
                   CommonPopupMgr.Instance.ShowHelp(13140, 13141);
              });
        }
        else
        {
            NetWork.Instance.SendError((int)ErrorCode.NET_ERROR_UPDATE_FIRST, string.Empty, 1);
            CommonPopupMgr.Instance.ShowPopup(13068, 13069, 12011, delegate ()
            {
                Start();
            });
        }
    }

    //md5校验提示
    void MD5CheckTip()
    {
        // If the killed tween was the first one, its kill callback starts a finish tween. Clearing
        // paceAnim right after makes that tween's guard return without moving to download or
        // login.
        if (paceAnim != null)
        {
            paceAnim.Kill(false);
            paceAnim = null;
            rtfPace.sizeDelta = new Vector2(700, 48);
            txtDownPace.text = "100%";
        }
        NetWork.Instance.SendError(errorNum == 2 ? (int)ErrorCode.NET_ERROR_UPDATE_FIRST : (int)ErrorCode.NET_ERROR_UPDATE, string.Empty, 1);
        CommonPopupMgr.Instance.ShowPopup(13154, 13158, 12001, delegate()
        {
            // The MD5 file download only starts when the player accepts the popup, and the
            // progress UI is reset to empty at the same moment.
            updateMgr.StartMD5FileDownload();
            txtDown.gameObject.SetActive(true);
            txtDownSpeed.gameObject.SetActive(true);
            txtDownPace.gameObject.SetActive(true);
            rtfPace.parent.gameObject.SetActive(true);
            txtDownSpeed.text = string.Empty;
            txtDownPace.text = string.Empty;
            rtfPace.sizeDelta = new Vector2(0, 48);
            txtDown.text = TextContentMeta.GetText(11524);
        });
    }

    //更新下载进度
    void UpdateDataPace(float downSize, float allDownSize)
    {
        // downSize is divided by 1024 to match allDownSize, then capped at it so the bar never
        // passes full. For example, 524288 and 2048 give 512, a bar width of 175 out of 700, and
        // the text "0.50MB/2.00MB".
        downSize /= 1024;
        downSize = downSize < allDownSize ? downSize : allDownSize;
        if (paceAnim == null)
        {
            rtfPace.sizeDelta = new Vector2(700 * (downSize / allDownSize), 48);
        }
        // Totals above 1024 are shown in MB with two decimals, and smaller totals in whole KB.
        if (allDownSize > 1024)
        {
            txtDownPace.text = string.Format("{0:F2}MB/{1:F2}MB", downSize / 1024, allDownSize / 1024);
        }
        else
        {
            txtDownPace.text = string.Format("{0:F0}KB/{1:F0}KB", downSize, allDownSize);
        }
    }
    //更新下载速度
    void UpdateDataSpeed(float downSpeed)
    {
        // For example, 2097152 becomes 2048 and shows "2.00MB/S". A value of 1 or less after
        // dividing leaves the previous text unchanged.
        downSpeed /= 1024;
        if (downSpeed > 1024)
        {
            txtDownSpeed.text = string.Format("{0:F2}MB/S", downSpeed / 1024);
        }
        else if (downSpeed > 1)
        {
            txtDownSpeed.text = string.Format("{0:F0}KB/S", downSpeed);
        }
    }

    //用户协议
    public void OnClickUserAgreement()
    {
        MusicTool.Instance.PlaySound();
        // This opens the agreement with no callback. If StartLogin later finds this panel active,
        // it reinitialises it with the notice callback.
        userAgreementMgr.Init();
    }

    void Awake()
    {
        //注册回调
        updateMgr.UpdateStatusEvent += UpdateStatusResponse;
        // Handlers are attached in Awake, which Unity runs before Start, so events raised after
        // StartUpdate are not missed.
        updateMgr.UpdateDataPaceEvent += UpdateDataPace;
        updateMgr.UpdateDataSpeedEvent += UpdateDataSpeed;
    }
    void OnDestroy()
    {
        //清空回调
        updateMgr.UpdateStatusEvent -= UpdateStatusResponse;
        // Handlers are removed here so updateMgr stops calling into this destroyed component.
        updateMgr.UpdateDataPaceEvent -= UpdateDataPace;
        updateMgr.UpdateDataSpeedEvent -= UpdateDataSpeed;
    }
}
