/*
 * Shows a tracking mail and lets the player attach photos and a text report, then submits them.
 * Init checks a per-user, per-mail PlayerPrefs flag: if the report was already sent it shows a
 * read-only view, otherwise it restores a draft through CheckSave and InitPhotos. Submitting runs
 * CheckSubmit, then SubmitTracking, which uploads photos one at a time through the SubmitPhoto
 * coroutine, advancing uploadIndex after each success and finally sending the report with
 * TrackingSend. TrackingBack marks the mail as submitted. Unsent drafts are saved when the panel
 * is closed or disabled, and isSave keeps that from happening twice.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class TrackingMail : MonoBehaviour
{
    [SerializeField]
    private Text titleTxt;
    [SerializeField]
    private Text timeTxt;
    [SerializeField]
    private Text detailTxt;
    [SerializeField]
    private Text infoTxt;
    [SerializeField]
    private RectTransform infoRt;
    [SerializeField]
    private SubmitPhotoItem[] photoItems;
    [SerializeField]
    private GameObject photosGo;
    [SerializeField]
    private GameObject inpReportGo;
    [SerializeField]
    private GameObject fixedComntentGo;
    [SerializeField]
    private GameObject addTextGo;
    [SerializeField]
    private GameObject sumbitBtnGo;
    [SerializeField]
    private GameObject loadGo;
    [SerializeField]
    private GameObject nullInfoText;
    [SerializeField]
    private RectTransform contentRt;
    [SerializeField]
    private RectTransform topImg;
    [SerializeField]
    private RectTransform bottomImg;
    [SerializeField]
    private LayoutElement infoLe;
    [SerializeField]
    private LayoutElement replyLe;
    [SerializeField]
    private LayoutElement photosLe;
    [SerializeField]
    private LayoutElement sendLe;
    [SerializeField]
    private LayoutElement fixedLe;

    /// <summary>
    /// Suffix of the draft key "{userId}_{mailId}_TRACKING_KEY"; the submitted flag uses
    /// "{userId}_{mailId}" without it.
    /// </summary>
    private const string TrackingKey = "TRACKING_KEY";

    /// <summary>
    /// Number of photos restored from the saved draft.
    /// </summary>
    private int saveCount;
    /// <summary>
    /// Number of photo slots currently filled, kept in step by AddPhotoEvent and DelPhotoEvent.
    /// </summary>
    private int curCount;
    private string inpInfo;
    /// <summary>
    /// Set once the draft has been handled (submitted or saved on close), so OnDisable does not
    /// save it a second time.
    /// </summary>
    private bool isSave;

    /// <summary>
    /// Next photo slot to upload; SubmitPhoto increments it after each successful upload.
    /// </summary>
    private int uploadIndex;
    /// <summary>
    /// Names of photos already queued for upload, in slot order; becomes imagefiles in the report.
    /// </summary>
    private List<string> photosName;

    private MailBean mail;
    /// <summary>
    /// Failed upload count; from the second failure on, the error popup with a help option is shown
    /// instead of the plain retry popup.
    /// </summary>
    private int errorNum;

    #region MonoBehavior

    public void Init(MailBean mail, MailButtonScr mailBtn)
    {
        InitUI();
        this.mail = mail;
        // Scrolls the content back to the top each time the panel opens.
        contentRt.anchoredPosition = new Vector2(contentRt.anchoredPosition.x, 0);
        RecordRead();
        MailSystemMgr.Instance.ChangeMailState(mailBtn);

        titleTxt.text = mail.title;
        timeTxt.text = DataString(mail.time);
        detailTxt.text = mail.text;
        loadGo.SetActive(false);

        // A stored value of 1 means the report for this user and mail was already submitted;
        // TrackingBack writes it.
        if (PlayerPrefs.HasKey(string.Format("{0}_{1}", PlayerData.Instance.UserId, mail.mailId)) && PlayerPrefs.GetInt(string.Format("{0}_{1}", PlayerData.Instance.UserId, mail.mailId)) == 1)
        {
            sumbitBtnGo.SetActive(false);
            photosGo.SetActive(false);
            inpReportGo.SetActive(false);
            fixedComntentGo.SetActive(true);
        }
        else
        {
            infoRt.anchoredPosition = Vector2.zero;

            sumbitBtnGo.SetActive(true);
            photosGo.SetActive(true);
            inpReportGo.SetActive(true);
            fixedComntentGo.SetActive(false);
            CheckSave();

            // Writes 0 so the key exists but still reads as not submitted.
            PlayerPrefs.SetInt(string.Format("{0}_{1}", PlayerData.Instance.UserId, mail.mailId), 0);
        }
    }

	private void InitUI()
	{
		// Rate 1 sizes the top and bottom bars at width*43/480 (a width of 1920 gives a height of
		// 172) and fixes the section widths at 1550. Rate -1 stretches the content to the game
		// height. Any other value leaves the layout unchanged.
		if (RateAdaptation.Instance.Rate == 1)
		{
			topImg.sizeDelta = new Vector2(RateAdaptation.Instance.GameWidth, RateAdaptation.Instance.GameWidth * 43f / 480f);
			bottomImg.sizeDelta = new Vector2(RateAdaptation.Instance.GameWidth, RateAdaptation.Instance.GameWidth * 43f / 480f);
			infoLe.preferredWidth = 1550;
            replyLe.preferredWidth = 1550;
            photosLe.preferredWidth = 1550;
            sendLe.preferredWidth = 1550;
            fixedLe.preferredWidth = 1550;
		}
		else if (RateAdaptation.Instance.Rate == -1)
		{
			contentRt.gameObject.GetComponent<LayoutElement>().minHeight = RateAdaptation.Instance.GameHeight;
		}
	}

    //标记为已读
    private void RecordRead()
    {
        // Only a mail in state 1 sends mail_edit with value 0 and the mail id; the response is
        // ignored.
        if (mail.state == 1)
        {
            var send = new NormalInfoSend { value = 0, msg = mail.mailId.ToString() };
            var str = JsonUtility.ToJson(send);
            NetWork.Instance.NetWortRequest("mail_edit", str, x => { });
        }
    }

    private string DataString(long dataTimeSpan)
    {
        // mail.time is read as milliseconds since the Unix epoch in UTC. It is then shifted by the
        // gap between the server time and the local clock.
        var preTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(dataTimeSpan);
        var antTime = NetWork.Instance.SystemTime - DateTime.Now;

        // Compares only the day of the month: "MMM dd" when it differs from today's, otherwise
        // "H:mm".
        if ((preTime - antTime).Day != DateTime.Now.Day)
        {
            return (preTime - antTime).ToString("MMM dd");
        }
        return (preTime - antTime).ToString("H:mm");
    }

    #endregion

    #region 已保存信息显示

    private void CheckSave()
    {
        // Restores the draft text and photo names from JSON. The photo-hint visibility set here is
        // then overwritten by InitPhotos.
        if (PlayerPrefs.HasKey(string.Format("{0}_{1}_{2}", PlayerData.Instance.UserId, mail.mailId, TrackingKey)))
        {
            var str = PlayerPrefs.GetString(string.Format("{0}_{1}_{2}", PlayerData.Instance.UserId, mail.mailId, TrackingKey));
            var saveInfo = JsonUtility.FromJson<ReportBean>(str);

            infoTxt.text = saveInfo.info;
            inpInfo = saveInfo.info;
            nullInfoText.SetActive(string.IsNullOrEmpty(inpInfo));

            addTextGo.SetActive(saveInfo.imagefiles.Length > 0);

            InitPhotos(saveInfo.imagefiles);
        }
        else
        {
            infoTxt.text = string.Empty;
            inpInfo = string.Empty;
            addTextGo.SetActive(true);
            nullInfoText.SetActive(true);
            InitPhotos(new string[0]);
        }
    }

    /// <summary>
    /// Slots below saveCount get a saved name and the rest get empty. Slots up to and including
    /// index saveCount are shown, leaving one empty slot for adding. For example, with 2 saved
    /// photos, slots 0 and 1 are filled, slot 2 is shown empty and later slots are hidden.
    /// </summary>
    private void InitPhotos(string[] photosName)
    {
        saveCount = photosName.Length;
        curCount = saveCount;

        addTextGo.SetActive(curCount == 0);
        for (int i = 0; i < photoItems.Length; i++)
        {
            photoItems[i].Init(i < saveCount ? photosName[i] : string.Empty, i, AddPhotoEvent, DelPhotoEvent);
            photoItems[i].gameObject.SetActive(i <= saveCount);
        }
    }

    #endregion

    #region 提交投诉

    private void CheckSubmit()
    {
        // Checks run in order: empty text, more than 4000 bytes under Encoding.Default, then no
        // photo in slot 0 (asks for confirmation). Photos fill from slot 0, so an empty slot 0
        // means no photos at all.
        if (string.IsNullOrEmpty(inpInfo))
        {
            //信息不能为空
            GuideMgr.Instance.LightHint(14049);
        }
        else if (Encoding.Default.GetByteCount(inpInfo) > 4000)
        {
            //信息最大长度超过
            GuideMgr.Instance.LightHint(14005);
        }
        else if (string.IsNullOrEmpty(photoItems[0].PhotoName))
        {
            //是否提交不完整投诉
            CommonPopupMgr.Instance.ShowPopup(13085, 13108, 12071, 12002,
                () =>
                {
                    // With slot 0 empty, SubmitTracking skips uploading and goes straight to
                    // TrackingSend.
                    uploadIndex = 0;
                    photosName = new List<string>();
                    loadGo.SetActive(true);
                    SubmitTracking();
                });
        }
        else
        {
            //提交内容
            uploadIndex = 0;
            photosName = new List<string>();
            loadGo.SetActive(true);
            errorNum = 0;
            SubmitTracking();
        }
    }

    private void SubmitTracking()
    {
        // Uploads stop at the first empty slot or after index 2. The name is recorded before the
        // upload, and RetrySubmit re-runs only the coroutine, so a retry does not add the name
        // twice.
        if (uploadIndex < 3 && !string.IsNullOrEmpty(photoItems[uploadIndex].PhotoName))
        {
            photosName.Add(photoItems[uploadIndex].PhotoName);
            StartCoroutine(
                SubmitPhoto(
                    photoItems[uploadIndex].PhotoTex,
                    photoItems[uploadIndex].PhotoName));
        }
        else
        {
            // The loading indicator is hidden right after the request is sent, without waiting for
            // the reply.
            TrackingSend();
			loadGo.SetActive(false);
        }
    }

    private void TrackingSend()
    {
        var device = SystemInfo.deviceModel;
        var trackingBean = new ReportBean
        {
            device = device,
            name = PlayerData.Instance.UserName,
            info = inpInfo,
            imagefiles = photosName.ToArray()
        };

        // reportId is parsed from mail.value; int.Parse throws if that is not an integer string.
        var trackingSend = new ReportMailSend
        {
            reportId = int.Parse(mail.value),
            reportBean = trackingBean
        };

        var str = JsonUtility.ToJson(trackingSend);
        NetWork.Instance.NetWortRequest("trace_send", str, TrackingBack);
    }

    private void TrackingBack(BackBean bean)
    {
        // State 0 is the only handled result; any other state leaves the panel as it is.
        var backInfo = JsonUtility.FromJson<NormalInfoBack>(bean.back);
        if (backInfo.state == 0)
        {
            //已提交记录是否需要保存
            PlayerPrefs.SetInt(string.Format("{0}_{1}", PlayerData.Instance.UserId, mail.mailId), 1);
            PlayerPrefs.DeleteKey(string.Format("{0}_{1}_{2}", PlayerData.Instance.UserId, mail.mailId, TrackingKey));

            for (int i = 0; i < photoItems.Length; i++)
            {
                if (!string.IsNullOrEmpty(photoItems[i].PhotoName))
                {
                    photoItems[i].SetPhoto(string.Empty);
                }
            }

            // isSave is set before ClearTexture deactivates the object, so the resulting OnDisable
            // does not save a draft.
            isSave = true;
            ClearTexture();

            sumbitBtnGo.SetActive(false);
            photosGo.SetActive(false);
            inpReportGo.SetActive(false);
            fixedComntentGo.SetActive(true);
            CommonPopupMgr.Instance.ShowPopup(13085, 14006, 12001, () => { MainUI.Instance.HidePopup(gameObject); });
        }
    }

    private void RetrySubmit(Texture2D tex, string name)
    {
        loadGo.SetActive(true);
        StartCoroutine(SubmitPhoto(tex, name));
    }

    /// <summary>
    /// Encodes the texture as JPG and posts it with the user id and session. It then polls once per
    /// real-time second, up to 30 times. The loop breaks only when the request is done without an
    /// error, so a request that fails keeps polling until the limit.
    /// </summary>
    IEnumerator SubmitPhoto(Texture2D tex, string name)
    {
		var bytes = tex.EncodeToJPG();
        var wf = new WWWForm();
        wf.AddBinaryData("image", bytes, string.Format("{0}.jpg",name), "image/jpeg");
        wf.AddField("userId", PlayerData.Instance.UserId.ToString());
		wf.AddField ("session", NetWork.Instance.session);
        var www = new WWW(ResourceURL.Instance.ReportUploadUrl, wf);
        int i;
        for (i = 0; i < 30; i++)
        {
            if (www.isDone && string.IsNullOrEmpty(www.error))
            {
                break;
            }
            yield return new WaitForSecondsRealtime(1);
        }

        // i reaching 30 covers both a timeout and a request error. It counts a failure, reports
        // error 925 and offers a retry of this same photo.
        if (i == 30)
        {
            www.Dispose();

            loadGo.SetActive(false);
            errorNum++;
            NetWork.Instance.SendError(925, string.Empty, 1);
            if (errorNum > 1)
            {
                CommonPopupMgr.Instance.ShowErrorPopup(13136, 13137, 12011, 12002, 12106, () => RetrySubmit(tex, name), null, () =>
                    {
                        CommonPopupMgr.Instance.ShowHelp(13140, 13141);
                    });
            }
            else
            {
                CommonPopupMgr.Instance.ShowPopup(13085, 13106, 12011, 12002, () => RetrySubmit(tex, name));
            }
        }


        if (i < 30)
        {
            // Success requires the response body to be exactly "true".
            var data = Encoding.UTF8.GetString(www.bytes, 0, www.bytes.Length);
            if (www.isDone && string.IsNullOrEmpty(www.error) && data == "true")
            {
                www.Dispose();

                // Moves to the next slot; SubmitTracking either uploads it or sends the report.
                uploadIndex++;
                SubmitTracking();
            }
            else
            {
                www.Dispose();

                loadGo.SetActive(false);
                errorNum++;
                NetWork.Instance.SendError(925, string.Empty, 1);
                if (errorNum > 1)
                {
                    CommonPopupMgr.Instance.ShowErrorPopup(13136, 13137, 12011, 12002, 12106, () => RetrySubmit(tex, name), null, () =>
                    {
                        CommonPopupMgr.Instance.ShowHelp(13140, 13141);
                    });
                }
                else
                {
                    CommonPopupMgr.Instance.ShowPopup(13085, 13106, 12011, 12002, () => RetrySubmit(tex, name));
                }
            }
        }
    }

    #endregion

    #region 添加图片事件

    /// <summary>
    /// Filling slot num reveals the next slot only for num 0 or 1, so at most three slots are
    /// shown.
    /// </summary>
    private void AddPhotoEvent(int num)
    {
        if (num < 2)
        {
            photoItems[num + 1].gameObject.SetActive(true);
        }

        curCount++;
        addTextGo.SetActive(curCount == 0);
    }

    /// <summary>
    /// Shifts later photos down over the deleted one, hides the trailing slot and clears the last
    /// filled one. For example, with curCount 2 and slot 0 deleted, slot 0 takes slot 1's photo,
    /// slot 2 is hidden, curCount becomes 1 and slot 1 is cleared as the add slot. With curCount 3,
    /// no slot is hidden.
    /// </summary>
    private void DelPhotoEvent(int num)
    {
        if (num < 2 && num + 1 < curCount)
        {
            for (int i = num; i < curCount - 1; i++)
            {
                photoItems[i].SetPhoto(photoItems[i + 1].PhotoName, photoItems[i + 1].PhotoTex);
            }
        }

        if (curCount < 3 && curCount != 0)
        {
            photoItems[curCount].gameObject.SetActive(false);
        }
        curCount = curCount > 0 ? curCount - 1 : 0;

        addTextGo.SetActive(curCount == 0);
        photoItems[curCount].SetPhoto(string.Empty);
        photoItems[curCount].SetState(false);
    }

    #endregion

    #region 保存记录

    private void WhetherSaveClose()
    {
        // No text and no photo in slot 0 means there is nothing to keep.
        var isEmpty = string.IsNullOrEmpty(inpInfo) && string.IsNullOrEmpty(photoItems[0].PhotoName);
        if (isSave || isEmpty)
        {
            isSave = true;
            ClearTexture();
        }
        else
        {
            // isSave is set before ClearTexture deactivates the object, so OnDisable does not save
            // again.
            isSave = true;
            SaveRecord();
            ClearTexture();
        }
    }

    /// <summary>
    /// Runs from OnDisable, so a draft is also saved when the panel is disabled without the back
    /// button.
    /// </summary>
    private void WhetherSaveDisable()
    {
        if (isSave)
        {
            return;
        }

        SaveRecord();
    }

    /// <summary>
    /// Writes each photo's JPG to the SubmitCache path under its name and clears the slot. It then
    /// stores the text and photo names as JSON under the draft key; device is left unset.
    /// </summary>
    private void SaveRecord()
    {
        var photosName = new List<string>();
        for (int i = 0; i < photoItems.Length; i++)
        {
            if (!string.IsNullOrEmpty(photoItems[i].PhotoName))
            {
                var txtPath = string.Format("{0}{1}.jpg", ResourceURL.Instance.SubmitCache, photoItems[i].PhotoName);
                GlobalTools.SaveCache(txtPath, photoItems[i].PhotoTex.EncodeToJPG());

                photosName.Add(photoItems[i].PhotoName);
                photoItems[i].SetPhoto(string.Empty);
            }
        }

        var saveInfo = new ReportBean
        {
            name = PlayerData.Instance.UserName,
            info = inpInfo,
            imagefiles = photosName.ToArray()
        };

        PlayerPrefs.SetString(string.Format("{0}_{1}_{2}", PlayerData.Instance.UserId, mail.mailId, TrackingKey), JsonUtility.ToJson(saveInfo));
    }

    //释放内存方法
    private void ClearTexture()
    {
        // Deactivating the object triggers OnDisable and therefore WhetherSaveDisable.
        Resources.UnloadUnusedAssets();
        gameObject.SetActive(false);
    }

    #endregion

    #region 按钮事件

    public void OnClickSubmit()
    {
        MusicTool.Instance.PlaySound();

        CheckSubmit();
    }

    public void OnClickInfo()
    {
        MusicTool.Instance.PlaySound();

        InputInfo();
    }

    private void InputInfo()
    {
        // Opens the keyboard prefilled with the current text and a 2000 limit argument. The result
        // has emoji filtered out and is trimmed before being stored and displayed.
        KeyboardPlugin.Instance.OpenKeyboard((txt) =>
        {
            inpInfo = GlobalTools.FilterEmoji(txt);
            inpInfo = inpInfo.Trim();
            infoTxt.text = inpInfo;
            nullInfoText.SetActive(string.IsNullOrEmpty(inpInfo));
        }, inpInfo, true, 2000);
    }

    public void OnClickBack()
    {
        MusicTool.Instance.PlaySound();

        WhetherSaveClose();
        // The draft is handled before the popup is hidden.
        MainUI.Instance.HidePopup(gameObject);
    }

    private void OnDisable()
    {
        WhetherSaveDisable();
    }

    #endregion
}
