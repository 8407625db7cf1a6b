/*
 * Runs a panel for writing and submitting an essay with a title, a body and photo slots, and keeps
 * an unsent draft per user in PlayerPrefs. Init resets the view and calls CheckSave, which
 * restores the draft into the text fields and slots. Slot callbacks shift photos so filled slots
 * stay contiguous and reveal the next empty slot. Submitting checks a stored date and the text,
 * then uploads photos one by one through SubmitEssay and the SubmitPhoto coroutine before sending
 * the article. Closing or disabling the panel saves the draft unless isSave marks it as already
 * handled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using XLua;

//文章投稿系统
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class SubmitEssayMgr : MonoBehaviour
{
    [SerializeField] private Text txtTitle;
    [SerializeField] private Text txtInfo;
    [SerializeField] private SubmitPhotoItem[] photoItems;
    [SerializeField] private RectTransform infoRt;
    [SerializeField] private RectTransform contentRt;
    [SerializeField] private GameObject loadGo;

    //记录保存的key
    const string RecordKey = "RECORD_KEY";
    const string DateKey = "DATE_KEY";

    /// <summary>
    /// saveCount is the number of photos restored from the draft; curCount counts the filled slots
    /// and is raised by AddPhotoEvent and lowered by DelPhotoEvent.
    /// </summary>
    private int saveCount;
    private int curCount;
    /// <summary>
    /// Also set after a successful submission, so OnDisable does not write the sent content back as
    /// a draft.
    /// </summary>
    private bool isSave;    //标记是否关闭保存过
    /// <summary>
    /// Today's date as yyMMdd, set in CheckSubmit and stored by ArticleBack only after the server
    /// replies.
    /// </summary>
    private string nowData;

    /// <summary>
    /// Index of the slot being uploaded; it advances only when an upload succeeds.
    /// </summary>
    private int uploadIndex;
    /// <summary>
    /// Names of the photos uploaded so far, in slot order, which become the article's image list.
    /// </summary>
    private List<string> photosName;
    /// <summary>
    /// Failed uploads since CheckSubmit last ran; the second and later failures get the popup with
    /// a help option.
    /// </summary>
    private int errorNum;

    public void Init()
    {
        NetWork.Instance.SendMsg("sendarticle", 0);

        (infoRt.anchoredPosition, contentRt.anchoredPosition) = (Vector2.zero, Vector2.zero);

        loadGo.SetActive(false);

        // Reset on each opening so this session can save a draft again when it closes.
        isSave = false;

        CheckSave();
    }

    //判断是否存在缓存
    private void CheckSave()
    {
        // Keys carry the user id as a prefix, so user 42 reads "42_RECORD_KEY" and drafts never
        // cross accounts.
        if (PlayerPrefs.HasKey(string.Format("{0}_{1}", PlayerData.Instance.UserId, RecordKey)))
        {
            string str = PlayerPrefs.GetString(string.Format("{0}_{1}", PlayerData.Instance.UserId, RecordKey));
            ArticleInfoSend info = JsonUtility.FromJson<ArticleInfoSend>(str);
            txtTitle.text = info.title;
            txtInfo.text = info.content;
            InitPhotos(info.imagefiles);
        }
        else
        {
            txtTitle.text = string.Empty;
            txtInfo.text = string.Empty;
            InitPhotos(new string[0]);
        }
    }

    //初始化预览组件
    private void InitPhotos(string[] photosName)
    {
        // With two saved names, slots 0 and 1 get the photos, slot 2 is shown empty as the add
        // slot, and later slots are hidden.
        saveCount = photosName.Length;
        curCount = saveCount;

        for (int i = 0; i < photoItems.Length; i++)
        {
            photoItems[i].Init(i < saveCount ? photosName[i] : string.Empty, i, AddPhotoEvent, DelPhotoEvent);
            photoItems[i].gameObject.SetActive(i <= saveCount);
        }
    }


    #region 子组件委托
    //增加组件
    private void AddPhotoEvent(int num)
    {
        // The slot after num becomes the next add target; num 5 is the last slot, so nothing
        // further is revealed.
        if (num < 5)
        {
            photoItems[num + 1].gameObject.SetActive(true);
        }
        curCount++;
    }

    //删除组件
    private void DelPhotoEvent(int num)
    {
        // With curCount 4, deleting slot 1 copies slots 2 and 3 down into 1 and 2; slot 4 is then
        // hidden and slot 3 is cleared and becomes the add slot.
        if (num < 5 && num + 1 < curCount)
        {
            for (int i = num; i < curCount - 1; i++)
            {
                photoItems[i].SetPhoto(photoItems[i + 1].PhotoName, photoItems[i + 1].PhotoTex);
            }
        }

        // At curCount 6 every slot is filled and no trailing add slot is shown, so nothing is
        // hidden.
        if (curCount < 6 && curCount != 0)
        {
            photoItems[curCount].gameObject.SetActive(false);
        }

        curCount = curCount > 0 ? curCount - 1 : 0;
        photoItems[curCount].SetPhoto(string.Empty, null);
        photoItems[curCount].SetState(false);
    }
    #endregion


    #region 提交内容
    private void CheckSubmit()
    {
        string date = string.Empty;
        // ArticleBack stores the submission date, which allows one submission per yyMMdd day,
        // taken from NetWork's USATime.
        if (PlayerPrefs.HasKey(string.Format("{0}_{1}", PlayerData.Instance.UserId, DateKey)))
        {
            date = PlayerPrefs.GetString(string.Format("{0}_{1}", PlayerData.Instance.UserId, DateKey));
        }

        nowData = NetWork.Instance.USATime.ToString("yyMMdd");

        if (date == nowData)
        {
            CommonPopupMgr.Instance.ShowPopup(13085, 13105, 12001);
            return;
        }

        // IsNull treats text made only of spaces, tabs, CR and LF as empty.
        if (IsNull(txtTitle.text))
        {
            GuideMgr.Instance.LightHint(14026);
            return;
        }

        if (IsNull(txtInfo.text))
        {
            GuideMgr.Instance.LightHint(14027);
            return;
        }

        // The body is limited by its byte count under Encoding.Default, not by its character
        // count.
        if (Encoding.Default.GetByteCount(txtInfo.text) > 4000)
        {
            GuideMgr.Instance.LightHint(14005);
            return;
        }

        // Resets the upload chain before its first step.
        uploadIndex = 0;
        photosName = new List<string>();

        loadGo.SetActive(true);

        errorNum = 0;

        SubmitEssay();
    }

    //是否为全空格、回车、换行字符串
    private bool IsNull(string str)
    {
        // An empty string skips the loop and counts as empty.
        bool state = true;

        for (int i = 0; i < str.Length; i++)
        {
            if (str[i] != ' ' && str[i] != '\n' && str[i] != '\r' && str[i] != '\t')
            {
                state = false;
                break;
            }
        }

        return state;
    }

    //上传内容
    private void SubmitEssay()
    {
        // Stops at the first slot with no photo name, relying on the delete logic to keep filled
        // slots contiguous; after six slots or a gap, the article is sent.
        if (uploadIndex < 6 && !string.IsNullOrEmpty(photoItems[uploadIndex].PhotoName))
        {
            photosName.Add(photoItems[uploadIndex].PhotoName);
            StartCoroutine(SubmitPhoto(photoItems[uploadIndex].PhotoTex, photoItems[uploadIndex].PhotoName));
        }
        else
        {
            ArticleSend();
            loadGo.SetActive(false);
        }
    }

    //失败后重新上传
    private void RetrySubmit(Texture2D tex, string name)
    {
        // Re-uploads the same photo without moving uploadIndex, so a success resumes the chain
        // from that slot.
        loadGo.SetActive(true);
        StartCoroutine(SubmitPhoto(tex, name));
    }

    //上传图片
    IEnumerator SubmitPhoto(Texture2D tex, string name)
    {
        // Each photo is re-encoded as JPG and posted as name + ".jpg" along with the user id and
        // session.
        byte[] b = tex.EncodeToJPG();
        WWWForm form = new WWWForm();
        form.AddBinaryData("image", b, name + ".jpg", "image/jpeg");
        form.AddField("userId", PlayerData.Instance.UserId.ToString());
        form.AddField("session", NetWork.Instance.session);

        WWW www = new WWW(ResourceURL.Instance.ArticleUploadUrl, form);

        int i = 0;
        // Waits in one-second real-time steps, so a paused timeScale does not stall it, and keeps
        // waiting while the request is unfinished or reports an error.
        while (!www.isDone || !string.IsNullOrEmpty(www.error))
        {
            yield return new WaitForSecondsRealtime(1f);
            i++;
            // After 30 steps the request is dropped and a retry popup is shown: the plain one on
            // the first failure, the one with help after that.
            if (i == 30)   //超时
            {
                www.Dispose();
                loadGo.SetActive(false);
                errorNum++;
                NetWork.Instance.SendError(925, string.Empty, 1);

                if (errorNum > 1)
                {
                    CommonPopupMgr.Instance.ShowErrorPopup(13136, 13137, 12011, 12002,
                        12106, () => RetrySubmit(tex, name), null, () => CommonPopupMgr.Instance.ShowHelp(13140, 13141));
                }
                else
                {
                    CommonPopupMgr.Instance.ShowPopup(13085, 13106, 12011, 12002, () => RetrySubmit(tex, name));
                }
                break;
            }
        }

        // Reached only without a timeout; success needs a finished request, no error, and a body
        // of exactly "true".
        if (i < 30)
        {
            string str = Encoding.UTF8.GetString(www.bytes, 0, www.bytes.Length);
            if (www.isDone && string.IsNullOrEmpty(www.error) && str == "true")   //请求成功
            {
                www.Dispose();
                // Moves to the next slot and re-enters SubmitEssay, which either uploads again or
                // sends the article.
                uploadIndex++;
                SubmitEssay();
            }
            else
            {
                www.Dispose();
                loadGo.SetActive(false);
                errorNum++;
                NetWork.Instance.SendError(925, string.Empty, 1);

                if (errorNum > 1)
                {
                    CommonPopupMgr.Instance.ShowErrorPopup(13136, 13137, 12011, 12002,
                        12106, () => RetrySubmit(tex, name), null, () => CommonPopupMgr.Instance.ShowHelp(13140, 13141));
                }
                else
                {
                    CommonPopupMgr.Instance.ShowPopup(13085, 13106, 12011, 12002, () => RetrySubmit(tex, name));
                }
            }
        }
    }

    //发布连载
    private void ArticleSend()
    {
        // imagefiles holds only the photos whose upload succeeded in this chain.
        ArticleInfoSend info = new ArticleInfoSend()
        {
            title = txtTitle.text,
            content = txtInfo.text,
            imagefiles = photosName.ToArray()
        };

        string json = JsonUtility.ToJson(info);
        NetWork.Instance.NetWortRequest("article_send", json, ArticleBack);
    }

    //发布连载请求返回
    private void ArticleBack(BackBean bean)
    {
        // On reply it stores today's date, drops the draft, empties the slots, sets isSave and
        // hides the panel.
        CommonPopupMgr.Instance.ShowPopup(13154, 14028, 12001);

        PlayerPrefs.SetString(string.Format("{0}_{1}", PlayerData.Instance.UserId, DateKey), nowData);
        //记录提交日期

        //如存储中有记录，将其删除
        PlayerPrefs.DeleteKey(string.Format("{0}_{1}", PlayerData.Instance.UserId, RecordKey));
        for (int i = 0; i < photoItems.Length; i++)
        {
            if (!string.IsNullOrEmpty(photoItems[i].PhotoName))
            {
                photoItems[i].SetPhoto(string.Empty, null);
            }
        }
        isSave = true;
        ClearTexture();
    }

    #endregion


    #region 保存机制
    /// <summary>
    /// 关闭是否保存
    /// </summary>
    private void WhetherSaveClose()
    {
        // b is true when title, body and slot 0 are all empty; since filled slots are contiguous,
        // an empty slot 0 means there are no photos.
        bool b = string.IsNullOrEmpty(txtTitle.text) && string.IsNullOrEmpty(txtInfo.text) && string.IsNullOrEmpty(photoItems[0].PhotoName);

        if (isSave || b)
        {
            ClearTexture();
            return;
        }

        isSave = true;

        //首次关闭时更新引导记录
        if (PlayerData.Instance.guideDate4[4] == '0')
        {
            string str = PlayerData.Instance.guideDate4.Remove(4, 1).Insert(4, "1");
            PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(str, 4);

            PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
            NetWork.Instance.NetWortRequest("info_guide",
                JsonUtility.ToJson(new NormalInfoSend() { value = 98, msg = PlayerData.Instance.guideDate.ToString() }), x => { });

            CommonPopupMgr.Instance.ShowPopup(13085, 13104, 12001, () =>
            {
                SaveRecord();
                ClearTexture();
            });
        }
        else
        {
            SaveRecord();
            ClearTexture();
        }
    }

    /// <summary>
    /// 界面返回时保存
    /// </summary>
    private void WhetherSaveDisable()
    {
        // Saves the draft when the panel is disabled by any route other than a handled close.
        if (isSave) return;
        SaveRecord();
    }

    /// <summary>
    /// 保存记录
    /// </summary>
    private void SaveRecord()
    {
        // Writes each photo to the cache as SubmitCache + name + ".jpg" and keeps only the names
        // in the JSON; CheckSave later hands those names to the slots.
        List<string> list = new List<string>();
        for (int i = 0; i < photoItems.Length; i++)
        {
            if (!string.IsNullOrEmpty(photoItems[i].PhotoName))
            {
                string path = string.Format("{0}{1}.jpg", ResourceURL.Instance.SubmitCache, photoItems[i].PhotoName);
                GlobalTools.SaveCache(path, photoItems[i].PhotoTex.EncodeToJPG());

                list.Add(photoItems[i].PhotoName);

                photoItems[i].SetPhoto(string.Empty, null);
            }
        }

        ArticleInfoSend info = new ArticleInfoSend()
        {

            title = txtTitle.text,
            content = txtInfo.text,
            imagefiles = list.ToArray()
        };

        PlayerPrefs.SetString(string.Format("{0}_{1}", PlayerData.Instance.UserId, RecordKey), JsonUtility.ToJson(info));
    }

    IEnumerator ClearTextureCo()
    {
        // Puts off the unload and hide until the end of the current frame.
        yield return new WaitForEndOfFrame();
        Resources.UnloadUnusedAssets();
        MainUI.Instance.HidePopup(gameObject, null, false, true);
    }

    private void ClearTexture()
    {
        // Slots were cleared first, so their textures can be freed here before the panel hides.
        Resources.UnloadUnusedAssets();
        MainUI.Instance.HidePopup(gameObject, null, false, true);
    }
    #endregion

    #region 控件事件
    //编辑标题
    private void InputTitle()
    {
        // Banned users get no keyboard.
        if (GlobalTools.IsBanned()) return;

        // Emoji are removed from the keyboard result before it reaches the title; 50 is passed to
        // OpenKeyboard.
        KeyboardPlugin.Instance.OpenKeyboard(txt => txtTitle.text = GlobalTools.FilterEmoji(txt),
            txtTitle.text, false, 50);
        //禁言锁住输入
    }

    //编辑正文
    private void InputInfo()
    {
        if (GlobalTools.IsBanned()) return;

        // The 4000 passed here matches the body's byte check in CheckSubmit.
        KeyboardPlugin.Instance.OpenKeyboard(txt => txtInfo.text = GlobalTools.FilterEmoji(txt),
            txtInfo.text, true, 4000);
        //禁言锁住输入
    }

    //按钮，提交按钮
    public void OnClickSubmit()
    {
        MusicTool.Instance.PlaySound();

        CheckSubmit();
    }

    //按钮，标题按钮
    public void OnClickTitle()
    {
        MusicTool.Instance.PlaySound();

        InputTitle();
    }

    //按钮，编辑输入框
    public void OnClickInfo()
    {
        MusicTool.Instance.PlaySound();

        InputInfo();
    }

    //按钮，返回主菜单
    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();

        WhetherSaveClose();
    }
    #endregion

    /// <summary>
    /// Also runs when ClearTexture hides the panel, so the isSave check in WhetherSaveDisable
    /// decides whether a draft is written then.
    /// </summary>
    void OnDisable()
    {
        WhetherSaveDisable();
    }
}
