/*
 * Runs a feedback form with a problem type, free text and up to three photos, and keeps an unsent
 * form as a per-user draft. Init restores the draft from PlayerPrefs. Submitting uploads the
 * photos one at a time through a coroutine chain (SubmitReport starts SubmitPhoto, which calls
 * SubmitReport again on success), then sends the report JSON through NetWork. Closing or disabling
 * the panel saves a draft unless isSave is already set. isSave is the shared flag that stops the
 * panel from saving twice, and the slot logic uses the constants 2 and 3, so it expects three
 * photo items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;
using Object = UnityEngine.Object;

/// <summary>
/// 问题反馈管理
/// </summary>
[Hotfix]
[ReflectionUse]
public class ReportMgr : MonoBehaviour {
    [SerializeField]
    private GameObject problemTypeGo;
    [SerializeField]
    private Text txtProblemType;
    [SerializeField]
    private Image imgSubmit;
    [SerializeField]
    private Sprite[] sprSubmits;
    [SerializeField]
    private InputField inpReport;
    [SerializeField]
    private SubmitPhotoItem[] photoItems;

    [SerializeField]
    private Image imgExample;
    [SerializeField]
    private RawImage rawExample;
    [SerializeField]
    private Sprite sprAndroidExample;
    [SerializeField]
    private Sprite sprIosExample;
    [SerializeField]
    private GameObject addTextGo;
    [SerializeField]
    private GameObject loadGo;

    private const string ExampleName = "android_Example_01";
    private const string ReportKey = "REPORT_KEY";

    /// <summary>
    /// Number of photo names restored from the draft when the form was last initialised.
    /// </summary>
    private int saveCount;
    /// <summary>
    /// Number of slots holding a photo. Filled slots are kept contiguous from index 0, so this is
    /// also the index of the first empty slot.
    /// </summary>
    private int curCount;
    /// <summary>
    /// Set once the form has been sent or saved, so the OnDisable that follows does not save it
    /// again. Init clears it.
    /// </summary>
    private bool isSave;
    /// <summary>
    /// Index of the photo slot whose upload is in progress.
    /// </summary>
    private int uploadIndex;
    /// <summary>
    /// Names of photos uploaded so far, sent as imagefiles with the report.
    /// </summary>
    private List<string> photosName;
    /// <summary>
    /// Text id of the chosen problem type; 0 means none has been chosen.
    /// </summary>
    private int reportId;
    private int phoneId;
    private string phoneName;
    /// <summary>
    /// Count of failed uploads. It decides which retry popup appears.
    /// </summary>
    private int errorNum;

    /// <summary>
    /// Hides the type list and clears isSave before restoring the draft, so a panel reopened after
    /// a send or save can save again.
    /// </summary>
    public void Init() {
        this.problemTypeGo.SetActive(false);
        this.isSave = false;
        this.phoneName = SystemInfo.deviceModel;
        this.CheckSave();
    }

    /// <summary>
    /// 检查存储
    /// </summary>
    private void CheckSave() {
        // The key combines the user id with REPORT_KEY, so each user has a separate draft; user id
        // 42 gives "42_REPORT_KEY".
        if (PlayerPrefs.HasKey(string.Format("{0}_{1}", PlayerData.Instance.UserId, ReportMgr.ReportKey))) {
            var tempStr = PlayerPrefs.GetString(string.Format("{0}_{1}", PlayerData.Instance.UserId, ReportMgr.ReportKey));
            var reportBean = JsonUtility.FromJson<ReportBean>(tempStr);
            this.reportId = reportBean.type;
            // A saved type of 0 falls back to the same default label used when no draft exists.
            this.txtProblemType.text = TextContentMeta.GetText(this.reportId == 0 ? 11071 : this.reportId);
            this.inpReport.text = reportBean.info;
            // Sprite index 1 means submit is enabled (CheckSubmit compares against it), so a draft
            // whose text is blank stays disabled.
            this.imgSubmit.sprite = this.IsNull(reportBean.info)
                ? this.sprSubmits[0] : this.sprSubmits[1];
            this.InitPhotos(reportBean.imagefiles);
        } else {
            this.reportId = 0;
            this.txtProblemType.text = TextContentMeta.GetText(11071);
            this.inpReport.text = string.Empty;
            this.imgSubmit.sprite = this.sprSubmits[0];
            this.InitPhotos(new string[0]);
        }
    }

    /// <summary>
    /// Shows the filled slots plus one empty slot after them. With 2 names, items 0 and 1 are
    /// filled and item 2 is shown empty; with 0 names only item 0 is visible. The add hint appears
    /// only when there are no photos.
    /// </summary>
    private void InitPhotos(string[] photosName) {
        this.saveCount = photosName.Length;
        this.curCount = this.saveCount;
        this.addTextGo.SetActive(this.curCount == 0);
        for (int i = 0; i < this.photoItems.Length; i++) {
            this.photoItems[i].Init(i < this.saveCount
                ? photosName[i] : string.Empty, i, this.AddPhotoEvent, this.DelPhotoEvent);
            this.photoItems[i].gameObject.SetActive(i <= this.saveCount);
        }
    }

    /// <summary>
    /// 添加图片事件
    /// </summary>
    /// <param name="num"></param>
    private void AddPhotoEvent(int num) {
        // Reveals the next slot unless the photo went into the last slot, index 2.
        if (num < 2) {
            this.photoItems[num + 1].gameObject.SetActive(true);
        }
        this.curCount++;
        this.addTextGo.SetActive(this.curCount == 0);
    }

    /// <summary>
    /// 删除图片事件
    /// </summary>
    /// <param name="num"></param>
    private void DelPhotoEvent(int num) {
        // Shifts the photos after the deleted one left by one slot to keep the filled slots
        // contiguous. With curCount 3 and num 0, slot 0 takes slot 1's photo and slot 1 takes slot
        // 2's; slot 2 is then cleared further down.
        if (num < 2 && num + 1 < this.curCount) {
            //将左边的图片往前移动
            for (int i = num; i < this.curCount - 1; i++) {
                this.photoItems[i].SetPhoto(this.photoItems[i + 1].PhotoName,
                    this.photoItems[i + 1].PhotoTex);
            }
        }
        // Hides the trailing empty slot, because the last filled slot becomes the new empty one.
        // With curCount 3 no empty slot is visible, so nothing is hidden.
        if (this.curCount < 3 && this.curCount != 0) {
            this.photoItems[this.curCount].gameObject.SetActive(false);
        }
        this.curCount = this.curCount > 0 ? this.curCount - 1 : 0;
        this.addTextGo.SetActive(this.curCount == 0);
        // After the decrement, curCount points at the last filled position, which now holds a
        // duplicate or the deleted photo, so it is cleared and reset.
        this.photoItems[this.curCount].SetPhoto(string.Empty, null);
        this.photoItems[this.curCount].SetState(false);
    }

    /// <summary>
    /// 检查提交
    /// </summary>
    private void CheckSubmit() {
        // The submit sprite doubles as the enabled flag that OnInputValueChanged maintains.
        if (this.imgSubmit.sprite == this.sprSubmits[1]) {//判定能否发送
            // Text longer than 500 characters shows a hint and aborts before any upload.
            if (this.inpReport.text.Length > 500) {
                GuideMgr.Instance.LightHint(14005);
                return;
            }
            // Because the slots are contiguous, an empty slot 0 means no photos at all, so the
            // user confirms before a text-only report is sent.
            if (string.IsNullOrEmpty(this.photoItems[0].PhotoName)) {
                CommonPopupMgr.Instance.ShowPopup(13085, 13108, 12071, 12002, () => {
                    this.uploadIndex = 0;
                    this.photosName = new List<string>();
                    this.loadGo.SetActive(true);
                    this.SubmitReport();
                });
                return;
            }
            this.uploadIndex = 0;
            this.photosName = new List<string>();
            this.loadGo.SetActive(true);
            this.errorNum = 0;
            this.SubmitReport();
        }
    }

    /// <summary>
    /// 提交报告
    /// </summary>
    private void SubmitReport() {
        // Uploads continue while the index is below 3 and the slot holds a photo; the first empty
        // slot ends the chain. With two photos, indexes 0 and 1 are uploaded, and at index 2 the
        // report is sent.
        if (this.uploadIndex < 3 && !string.IsNullOrEmpty(this.photoItems[this.uploadIndex].PhotoName)) {
            this.photosName.Add(this.photoItems[this.uploadIndex].PhotoName);
            this.StartCoroutine(this.SubmitPhoto(this.photoItems[this.uploadIndex].PhotoTex,
                this.photoItems[this.uploadIndex].PhotoName));
        } else {
            this.ReportSend();
            // The loading overlay is hidden as soon as the request is issued, not when ReportBack
            // arrives.
            this.loadGo.SetActive(false);
        }
    }

    /// <summary>
    /// 重新提交
    /// </summary>
    /// <param name="tex"></param>
    /// <param name="name"></param>
    private void RetrySubmit(Texture2D tex,string name) {
        this.loadGo.SetActive(true);
        this.StartCoroutine(this.SubmitPhoto(tex, name));
    }

    /// <summary>
    /// 提交图片
    /// </summary>
    private IEnumerator SubmitPhoto(Texture2D tex, string name) {
        // Re-encodes the texture as JPEG and posts it as a multipart form field named image, with
        // the user id and session.
        byte[] bytes = tex.EncodeToJPG();
        var form = new WWWForm();
        form.AddBinaryData("image", bytes, name + ".jpg", "image/jpeg");
        form.AddField("userId", PlayerData.Instance.UserId.ToString());
        form.AddField("session", NetWork.Instance.session);
        var url = ResourceURL.Instance.ReportUploadUrl;
        var req = new WWW(url, form);
        int overTimes = 0;
        // Polls once per real-time second, so timeScale has no effect. The loop continues while
        // the request is unfinished or reports an error.
        while (!req.isDone || !string.IsNullOrEmpty(req.error)) {
            yield return new WaitForSecondsRealtime(1);
            overTimes++;
            // After 30 polls, about 30 seconds, the request is dropped and error 925 is reported.
            // The first failure shows a plain retry popup; later ones show an error popup that
            // also offers help.
            if (overTimes == 30) {//超时
                req.Dispose();
                this.loadGo.SetActive(false);
                this.errorNum++;//累计错误次数
                NetWork.Instance.SendError(925, string.Empty, 1);
                if (this.errorNum > 1) {
                    CommonPopupMgr.Instance.ShowErrorPopup(13136, 13137, 12011, 12002, 12106, () => {
                        this.RetrySubmit(tex, name);
                    }, null, () => {
                        CommonPopupMgr.Instance.ShowHelp(13140, 13141);
                    });
                } else {
                    CommonPopupMgr.Instance.ShowPopup(13085, 13106, 12011, 12002, () => {
                        this.RetrySubmit(tex, name);
                    });
                }
                break;
            }
        }
        // Reached only when the loop ended before the timeout. Success requires the response body
        // to be exactly "true", after which the next slot is uploaded.
        if (overTimes < 30) {
            var result = System.Text.Encoding.UTF8.GetString(req.bytes,0, req.bytes.Length);
            if (req.isDone && string.IsNullOrEmpty(req.error) && result == "true") {
                req.Dispose();
                this.uploadIndex++;
                this.SubmitReport();
            } else {
                req.Dispose();
                this.loadGo.SetActive(false);
                this.errorNum++;//累计错误次数
                NetWork.Instance.SendError(925, string.Empty, 1);
                if (this.errorNum > 1) {
                    CommonPopupMgr.Instance.ShowErrorPopup(13136, 13137, 12011, 12002, 12106, () => {
                        this.RetrySubmit(tex, name);
                    }, null, () => {
                        CommonPopupMgr.Instance.ShowHelp(13140, 13141);
                    });
                } else {
                    CommonPopupMgr.Instance.ShowPopup(13085, 13106, 12011, 12002, () => {
                        this.RetrySubmit(tex, name);
                    });
                }
            }
        }
    }

    /// <summary>
    /// 提交报告
    /// </summary>
    private void ReportSend() {
        // The device model is added only here; saved drafts leave it out. ReportBack runs when the
        // network request answers.
        var reportBean = new ReportBean {
            type = this.reportId,
            device = this.phoneName,
            name = PlayerData.Instance.UserName,
            info = this.inpReport.text,
            imagefiles = this.photosName.ToArray()
        };
        var tempStr = JsonUtility.ToJson(reportBean);
        NetWork.Instance.NetWortRequest("report_send", tempStr, this.ReportBack);
    }

    /// <summary>
    /// 提交返回
    /// </summary>
    /// <param name="bean"></param>
    private void ReportBack(BackBean bean) {
        // Clears the text, the label, the saved draft and the photo slots. It then sets isSave, so
        // the OnDisable triggered by ClearTexture does not write the sent form back as a draft.
        GuideMgr.Instance.LightHint(14006);
        this.inpReport.text = string.Empty;
        this.txtProblemType.text = TextContentMeta.GetText(11071);
        PlayerPrefs.DeleteKey(string.Format("{0}_{1}", PlayerData.Instance.UserId, ReportMgr.ReportKey));
        for (int i = 0; i < this.photoItems.Length; i++) {
            if (!string.IsNullOrEmpty(this.photoItems[i].PhotoName)) {
                this.photoItems[i].SetPhoto(string.Empty, null);
            }
        }
        this.isSave = true;
        this.ClearTexture();
    }

    /// <summary>
    /// 打开示例
    /// </summary>
    private void OpenExample() {
        this.loadGo.SetActive(true);
        // Loads the example image by name into rawExample. The overlay is hidden when the callback
        // runs, and a null texture or one named "none" leaves the image hidden.
        RemoteTextureManager.Instance.AddSystemPicTask(ReportMgr.ExampleName, this.rawExample.gameObject, tex => {
            this.loadGo.SetActive(false);
            if (tex != null && tex.name != "none") {
                this.rawExample.texture = tex;
                this.rawExample.gameObject.SetActive(true);
            }
        });
    }

    /// <summary>
    /// 界面关闭判定是否储存
    /// </summary>
    private void WhetherSaveClose() {
        // A form counts as blank when no type is chosen, the text is whitespace only and slot 0
        // has no photo.
        var isNull = this.reportId == 0 && this.IsNull(this.inpReport.text)
            && string.IsNullOrEmpty(this.photoItems[0].PhotoName);
        // Forms that are blank or already saved just close. isSave is set before ClearTexture
        // deactivates the panel so OnDisable skips saving.
        if (this.isSave || isNull) {
            this.isSave = true;
            this.ClearTexture();
            return;
        }
        this.isSave = true;
        this.SaveRecord();
        this.ClearTexture();
    }

    /// <summary>
    /// 界面被遮挡判定储存
    /// </summary>
    private void WhetherSaveDisable() {
        // Covers the panel being disabled by other means than the close button.
        if (this.isSave) {//已经储存或者已经上传了不需要本地保存
            return;
        }
        this.SaveRecord();
    }

    /// <summary>
    /// 保存记录
    /// </summary>
    private void SaveRecord() {
        //保存图片并清空texture
        var photosName = new List<string>();
        // Writes each photo to SubmitCache as name.jpg, records its name and empties the slot;
        // CheckSave later passes these names to InitPhotos.
        for (int i = 0; i < this.photoItems.Length; i++) {
            if (!string.IsNullOrEmpty(this.photoItems[i].PhotoName)) {
                var createPath = string.Format("{0}{1}.jpg",
                    ResourceURL.Instance.SubmitCache, this.photoItems[i].PhotoName);
                GlobalTools.SaveCache(createPath, this.photoItems[i].PhotoTex.EncodeToJPG());
                photosName.Add(this.photoItems[i].PhotoName);
                this.photoItems[i].SetPhoto(string.Empty, null);
            }
        }
        var reportBean = new ReportBean {
            type = this.reportId,
            name = PlayerData.Instance.UserName,
            info = this.inpReport.text,
            imagefiles = photosName.ToArray()
        };
        PlayerPrefs.SetString(string.Format("{0}_{1}", PlayerData.Instance.UserId, ReportMgr.ReportKey),
            JsonUtility.ToJson(reportBean));
    }

    /// <summary>
    /// 清理贴图
    /// </summary>
    private void ClearTexture() {
        // Runs after the photo slots were emptied, then deactivates the panel, which fires
        // OnDisable.
        Resources.UnloadUnusedAssets();
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// 是否全是空格
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    private bool IsNull(string str) {
        // Returns true for an empty string or one made only of spaces, tabs, CR and LF; any other
        // character counts as content.
        var isNull = true;
        for (int i = 0; i < str.Length; i++) {
            if (str[i] != ' ' && str[i] != '\n' && str[i] != '\r' && str[i] != '\t') {
                isNull = false;
                break;
            }
        }
        return isNull;
    }

    /// <summary>
    /// 输入框值改变事件
    /// </summary>
    public void OnInputValueChanged(string str) {
        // Filters emoji and writes the result back into the field, then enables submit only if
        // visible content remains.
        var temp = GlobalTools.FilterEmoji(str);
        if (this.IsNull(temp)) {
            this.imgSubmit.sprite = this.sprSubmits[0];
        } else {
            this.imgSubmit.sprite = this.sprSubmits[1];
        }
        this.inpReport.text = temp;
    }

    /// <summary>
    /// 按钮充值事件
    /// </summary>
    public void RechargeButton(Text input) {
        MusicTool.Instance.PlaySound();
        // The type id comes from the SetText component on the chosen button's label, and the label
        // text is copied to the display.
        this.reportId = input.GetComponent<SetText>().TextNumber;
        this.problemTypeGo.SetActive(false);
        this.txtProblemType.text = input.text;
    }

    /// <summary>
    /// 点击问题类型
    /// </summary>
    public void OnClickProblemType() {
        MusicTool.Instance.PlaySound();
        this.problemTypeGo.SetActive(true);
    }

    /// <summary>
    /// 点击问题类型关闭
    /// </summary>
    public void OnClickCloseProblem() {
        MusicTool.Instance.PlaySound();
        this.problemTypeGo.SetActive(false);
    }

    /// <summary>
    /// 点击提交
    /// </summary>
    public void OnClickSubmit() {
        MusicTool.Instance.PlaySound();
        this.CheckSubmit();
    }

    /// <summary>
    /// 提交URL
    /// </summary>
    public void OnClickUrl() {
        MusicTool.Instance.PlaySound();
        var url = string.Format("https://{0}", TextContentMeta.GetText(11074));
        Application.OpenURL(url);
    }

    /// <summary>
    /// 打开示例
    /// </summary>
    public void OnClickOpenExample() {
        MusicTool.Instance.PlaySound();
        this.OpenExample();
    }

    /// <summary>
    /// 关闭示例
    /// </summary>
    public void OnClickCloseExample() {
        MusicTool.Instance.PlaySound();
        this.rawExample.gameObject.SetActive(false);
    }

    /// <summary>
    /// 关闭
    /// </summary>
    public void OnClickClose() {
        MusicTool.Instance.PlaySound();
        this.WhetherSaveClose();
    }

    private void Start() {
        // The example sprite is set to the Android example at start.
        this.imgExample.sprite = this.sprAndroidExample;
    }

    private void OnDisable() {
        this.WhetherSaveDisable();
        // Checks the manager instance for null before cancelling any pending example download
        // bound to rawExample.
        if (RemoteTextureManager.Instance != null) {
            RemoteTextureManager.Instance.CancelTask(this.rawExample.gameObject);
        }
    }
}
