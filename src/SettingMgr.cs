/*
 * Drives the settings panel: it shows the player id, the account-link state, the local image-cache
 * size and the music and sound switches, and it routes the panel buttons to account binding,
 * account switching, logout, cache clearing, contact and language sub-panels. Awake fixes the
 * cache folder list and the panel width, and Init fills the view from PlayerData and PlayerPrefs.
 * Each platform action subscribes to the events of ZalreVexAndriodMgr just before calling it. Its
 * handlers unsubscribe all three events again, so repeated clicks never stack handlers.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XLua;

/// <summary>
/// Marks the class for xLua hotfix injection; the Stateless flag means patched Lua methods receive
/// no per-instance Lua state.
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class SettingMgr : MonoBehaviour, IPanelUIBase
{
    #region 基础属性     
    public Button btnClose;
    public Button btnBack;

    [SerializeField]
    private Text idText;
    [SerializeField]
    private List<Texture2D> fbImgList;
    [SerializeField]
    private RawImage FBobj;

    [SerializeField]
    private Text FBIDText;
    [SerializeField]
    private Text linkText;
    [SerializeField]
    private GameObject redPint;
    [SerializeField]
    private GameObject linkRedPoint;

    [SerializeField]
    private ReportMgr report;
    [SerializeField]
    private LanguageMgr language;
    [SerializeField]
    private Text worldTimeText;

    [SerializeField]
    private RectTransform panelRect;

    private int Rate;

    private bool CanClickFBForiOS = true;
    #endregion
    [SerializeField]
    private GameObject musicOffGroup;
    [SerializeField]
    private GameObject musicOnGroup;

    [SerializeField]
    private GameObject soundOffGroup;
    [SerializeField]
    private GameObject soundOnGroup;

    [SerializeField]
    private Text cacheText;
    /// <summary>
    /// Folder names under Application.persistentDataPath that count as cache. Init sums their sizes
    /// and DeletCache removes them, so both always act on the same set.
    /// </summary>
    private List<string> pathList;

    #region 生命周期
    void Awake()
    {
        pathList = new List<string>()
        {
            ResourceURL.Instance.FurniturePictureCache,
            ResourceURL.Instance.FurnitureSmallCache,
            ResourceURL.Instance.HousePicCache,
            ResourceURL.Instance.HouseBackCache,
            ResourceURL.Instance.WorksPictureCache,
            ResourceURL.Instance.ArticlesPicCache,
            ResourceURL.Instance.PhotoPicCache,
            ResourceURL.Instance.SystemPicCache,
            ResourceURL.Instance.TemporaryCache,
            ResourceURL.Instance.ModelCacheCache,
            ResourceURL.Instance.SubmitCache,
            ResourceURL.Instance.CollectionBookCache,
            ResourceURL.Instance.FlowerDetailCache
        };
        // Rate must be read before InitAdaptation, which branches on it.
        Rate = RateAdaptation.Instance.Rate;
        InitAdaptation();
    }
    private void InitAdaptation()
    {
        // sizeDelta y of 0 leaves the height equal to the anchor span; only the width changes,
        // 1532 when Rate is 1 and 1438 otherwise.
        if (Rate == 1)
        {
            panelRect.sizeDelta = new Vector2(1532, 0);
        }
        else
        {
            panelRect.sizeDelta = new Vector2(1438, 0);
        }
    }
    public void Init()
    {
        // The id label is the text for id 11015 followed by the numeric UserId.
        idText.text = TextContentMeta.GetText(11015) + PlayerData.Instance.UserId;

        FBIDText.transform.parent.gameObject.SetActive(true);
        linkText.transform.parent.gameObject.SetActive(true);
        // All three rows are first turned on, so each branch below only has to switch off what it
        // hides.
        redPint.SetActive(true);

        // FbId is a string, and "0" means no Facebook link; a linked account takes the first image
        // and hides the link row.
        if (PlayerData.Instance.FbId != "0")
        {
            FBobj.texture = fbImgList[0];
            linkRedPoint.SetActive(true);
            FBIDText.text = PlayerData.Instance.UserName;
            linkText.text = TextContentMeta.GetText(12041);
            linkText.transform.parent.gameObject.SetActive(false);
        }
        else if (PlayerData.Instance.NutsId != 0)
        {
            // When there is no Facebook link but NutsId is non-zero, the second image is used and
            // the red point is hidden instead of the link row.
            FBobj.texture = fbImgList[1];
            linkRedPoint.SetActive(true);
            FBIDText.text = PlayerData.Instance.UserName;
            linkText.text = TextContentMeta.GetText(12023);
            redPint.SetActive(false);
        }
        else
        {
            // With neither id set, the link red point is off and the name label shows text 11075
            // in place of a user name.
            FBobj.texture = fbImgList[1];
            linkRedPoint.SetActive(false);
            FBIDText.text = TextContentMeta.GetText(11075);
            linkText.text = TextContentMeta.GetText(12020);
        }

        float picturSize = 0;
        // For example, folders holding 2,097,152 and 1,048,576 bytes give 3,145,728 bytes, and
        // divided by 1024 twice that shows "3.00MB".
        foreach (var path in pathList)
        {
            picturSize += GetPictrueSize(Application.persistentDataPath + "/" + path);
        }
        cacheText.text = (picturSize / 1024 / 1024).ToString("f2") + "MB";


        // Keys join UserId with "music" or "sound", so a UserId of 42 reads "42music"; the default
        // of 1 means a new user starts with both switched on.
        int music = PlayerPrefs.GetInt(PlayerData.Instance.UserId + "music", 1);
        musicOffGroup.SetActive(music == 0);
        musicOnGroup.SetActive(music == 1);

        int sound = PlayerPrefs.GetInt(PlayerData.Instance.UserId + "sound", 1);
        soundOffGroup.SetActive(sound == 0);
        soundOnGroup.SetActive(sound == 1);
    }
    private float GetPictrueSize(string path)
    {
        float fileSize = 0;
        // A missing folder adds 0, and only files directly inside the folder are counted, not
        // those in subfolders.
        if (System.IO.Directory.Exists(path))
        {
            System.IO.DirectoryInfo folderInfo = new System.IO.DirectoryInfo(path);
            foreach (System.IO.FileInfo fileInfo in folderInfo.GetFiles())
            {
                fileSize += fileInfo.Length;
            }
        }
        return fileSize;
    }

    void FixedUpdate()
    {
        // Rebuilt on every fixed step, so the label follows NetWork.Instance.SystemTime while the
        // panel is active.
        worldTimeText.text = string.Format("{0}{1}", TextContentMeta.GetText(11501), NetWork.Instance.SystemTime.ToString("yyyy-MM-dd HH:mm:ss"));
    }
    #endregion 生命周期



    #region 脑袋按钮
    public void LinkButton()
    {
        if (CanClickFBForiOS == true)
        {
            MusicTool.Instance.PlaySound();
            // An account already bound to Facebook only gets an information popup; otherwise the
            // bind events are subscribed before Facebookbind starts, so its callbacks are caught.
            if (PlayerData.Instance.FbId != "0")
            {
                CommonPopupMgr.Instance.ShowPopup(13020, 13054, 12001, () => { return; });
            }
            else
            {
                AddBindEventEvent();
                ZalreVexAndriodMgr.Instance.Facebookbind();
            }
        }
    }
    IEnumerator Wait(float time)
    {
        yield return new WaitForSecondsRealtime(time);
        CanClickFBForiOS = true;
    }
    void ShowBindSucceed(string str)
    {
        // Unsubscribes first, so the popup and the scene load run with no bind handlers left
        // attached.
        DelBindEventEvent();
        CommonPopupMgr.Instance.ShowPopup(13080, 13081, 12001, delegate ()
        {
            NetWork.Instance.startErrorId = 109;
            UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Login");
        });
    }
    void ShowBindCancel(string str)
    {
        DelBindEventEvent();
    }
    void ShowBindFail(string str)
    {
        // A failed bind reports error 931 to the server before the failure popup is shown.
        NetWork.Instance.SendError(931, "", 1);
        DelBindEventEvent();
        CommonPopupMgr.Instance.ShowPopup(13020, 13021, 12001);
    }
    void AddBindEventEvent()
    {
        // Each of the three handlers calls DelBindEventEvent, so whichever outcome arrives removes
        // all three subscriptions.
        ZalreVexAndriodMgr.Instance.OnFacebookbindSucceed += ShowBindSucceed;
        ZalreVexAndriodMgr.Instance.OnFacebookbindCancel += ShowBindCancel;
        ZalreVexAndriodMgr.Instance.OnFacebookbindFail += ShowBindFail;
    }
    void DelBindEventEvent()
    {
        ZalreVexAndriodMgr.Instance.OnFacebookbindSucceed -= ShowBindSucceed;
        ZalreVexAndriodMgr.Instance.OnFacebookbindCancel -= ShowBindCancel;
        ZalreVexAndriodMgr.Instance.OnFacebookbindFail -= ShowBindFail;
    }



    public void ChangeCountButton()
    {
        MusicTool.Instance.PlaySound();
        // The same subscribe-then-call pattern as binding; each result handler removes all three
        // switch-account subscriptions.
        AddSwitchAccountEvent();
        ZalreVexAndriodMgr.Instance.SwitchAccount();

    }
    void SwitchAccountSucceed(string str)
    {
        DelSwitchAccountEvent();
        // The string from the success callback is stored as "Ticket" and saved at once, so it is
        // on disk before the Login scene loads.
        PlayerPrefs.SetString("Ticket", str);
        PlayerPrefs.Save();
        NetWork.Instance.startErrorId = 110;
        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Login");
    }
    void SwitchAccountCancel(string str)
    {
        DelSwitchAccountEvent();
    }
    void SwitchAccountFail(string str)
    {
        DelSwitchAccountEvent();
        CommonPopupMgr.Instance.ShowPopup(11111, 11111, 11111);
    }
    void AddSwitchAccountEvent()
    {
        ZalreVexAndriodMgr.Instance.OnSwitchAccountSucceed += SwitchAccountSucceed;
        ZalreVexAndriodMgr.Instance.OnSwitchAccountCancel += SwitchAccountCancel;
        ZalreVexAndriodMgr.Instance.OnSwitchAccountFail += SwitchAccountFail;
    }
    void DelSwitchAccountEvent()
    {
        ZalreVexAndriodMgr.Instance.OnSwitchAccountSucceed -= SwitchAccountSucceed;
        ZalreVexAndriodMgr.Instance.OnSwitchAccountCancel -= SwitchAccountCancel;
        ZalreVexAndriodMgr.Instance.OnSwitchAccountFail -= SwitchAccountFail;
    }
    #endregion


    #region 控制音乐开关
    public void MusicButton()
    {
        int music = PlayerPrefs.GetInt(PlayerData.Instance.UserId + "music", 1);
        // Flips the stored value, so 1 becomes 0 and 0 becomes 1, then shows the matching group.
        music = music == 1 ? 0 : 1;
        musicOffGroup.SetActive(music == 0);
        musicOnGroup.SetActive(music == 1);

        // The click sound plays only when music is being turned on.
        if (musicOnGroup.activeSelf)
        {
            MusicTool.Instance.PlaySound();
        }
        PlayerPrefs.SetInt(PlayerData.Instance.UserId + "music", music);
        MusicTool.Instance.audioPlaying = music == 1 ? true : false;
    }
    #endregion
    #region 控制音效开关
    public void SoundButton()
    {
        int sound = PlayerPrefs.GetInt(PlayerData.Instance.UserId + "sound", 1);
        sound = sound == 1 ? 0 : 1;
        // Here the flag on MusicTool is updated before the click sound, unlike MusicButton, which
        // saves the value only after playing it.
        PlayerPrefs.SetInt(PlayerData.Instance.UserId + "sound", sound);
        MusicTool.Instance.sound = sound == 1 ? true : false;
        soundOffGroup.SetActive(sound == 0);
        soundOnGroup.SetActive(sound == 1);

        if (soundOnGroup.activeSelf)
        {
            MusicTool.Instance.PlaySound();
        }
    }
    #endregion
    #region 缓存
    /// <summary>
    /// 清除缓存
    /// </summary>
    public void CacheButton()
    {
        MusicTool.Instance.PlaySound();
        // DeletCache runs only as the confirm callback of this popup.
        CommonPopupMgr.Instance.ShowPopup(13040, 13041, 12018, 12002, DeletCache);
    }
    private void DeletCache()
    {
        foreach (var path in pathList)
        {
            string strPath = Application.persistentDataPath + "/" + path;
            if (System.IO.Directory.Exists(strPath))
            {
                System.IO.DirectoryInfo folderInfo = new System.IO.DirectoryInfo(strPath);
                // Delete(true) removes each folder together with everything inside it, including
                // subfolders.
                folderInfo.Delete(true);
            }
        }
        // Set directly instead of being recomputed, because every counted folder has just been
        // removed.
        cacheText.text = "0MB";
    }
    #endregion
    #region 联系我们
    public void ContactUsButton()
    {
        MusicTool.Instance.PlaySound();
        // Init runs before the report panel is shown here, but the language panel below is
        // activated before its Init.
        report.Init();
        report.gameObject.SetActive(true);
    }
    #endregion
    #region 语言
    public void LanguageButton()
    {
        MusicTool.Instance.PlaySound();
        language.gameObject.SetActive(true);
        language.Init();
    }
    #endregion
    #region 登出
    public void LogButton()
    {
        MusicTool.Instance.PlaySound();
        CommonPopupMgr.Instance.ShowPopup(13077, 13078, 12061, 12002, () =>
        {
            // The logout handler is added only after the player confirms, and GameLogout removes
            // it again.
            ZalreVexAndriodMgr.Instance.OnNutsLogoutSucceed += GameLogout;
            ZalreVexAndriodMgr.Instance.NutsLogout();
        });
    }
    private void GameLogout(string str)
    {
        ZalreVexAndriodMgr.Instance.OnNutsLogoutSucceed -= GameLogout;
        // Stores 111 on NetWork.Instance before the Login scene loads, as the bind (109) and
        // switch-account (110) paths do with theirs.
        NetWork.Instance.startErrorId = 111;
        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Login");
    }
    #endregion
    #region 界面关闭
    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePanel();
    }
    #endregion


    public void OnClickHelp()
    {
        MainUI.Instance.ShowFaq(11201);
    }
    #region 继承自界面UI接口 - IPanelUIBase
    /// <summary>
    /// 界面显示接口
    /// </summary>
    public void SkipShow(bool isBack)
    {
        // When isBack is true, the back button replaces the close button; exactly one of the two
        // is visible.
        btnClose.gameObject.SetActive(!isBack);
        btnBack.gameObject.SetActive(isBack);
    }



    /// <summary>
    /// 界面隐藏接口
    /// </summary>
    public void SkipHide()
    {

    }



    /// <summary>
    /// 界面显示接口
    /// </summary>
    public void BackShow(bool isBack)
    {
        // Same toggle as SkipShow, so returning to the panel restores the button that matches
        // isBack.
        btnClose.gameObject.SetActive(!isBack);
        btnBack.gameObject.SetActive(isBack);
    }



    /// <summary>
    /// 界面隐藏接口
    /// </summary>
    public void BackHide()
    {

    }
    #endregion
}
