/*
 * Runs a popup showing a large picture of one work. Init stores the feed, account and callback,
 * reads the scene id from MissionMeta and uses it to set the frames and the image size. It chooses
 * between the given texture and a delayed download based on the texture's height. Sharing
 * subscribes to the ZalreVexAndriodMgr share events and then starts the share. On success it sends
 * a "reply_edit" request and adds the returned state to feed.share. Every outcome unsubscribes all
 * three handlers. OnDisable cancels any pending download for the image.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using XLua;
using UnityEngine.UI;
using System;
using UnityEngine.Events;

[XLua.Hotfix(XLua.HotfixFlag.Stateless), XLua.ReflectionUse]
public class PhotoPanelMgr : MonoBehaviour
{
    [SerializeField]
    Button btnClose = default;

    [SerializeField]
    RawImage PhotoImg = default;

    [SerializeField]
    GameObject loadingGo = default;

    // 相框
    [SerializeField]
    GameObject leftFrame = default;
    [SerializeField]
    GameObject rightFrame = default;
    [SerializeField]
    GameObject topFrame = default;
    [SerializeField]
    GameObject bottomFrame = default;

    private Feed1Bean feed;
    private AccountBean account;

    private Action Callback;

    private int sceneID;

    public void Init(Feed1Bean feed, AccountBean account, Texture worksTex, Action callback = null)
    {
        this.feed = feed;
        this.account = account;
        Callback = callback;

        // The first scene id drives both layout choices through sceneID / 10000. For example,
        // 30001 gives 3, which hides the frames when Rate is 0 and sets the size to 1920x1080,
        // while 20001 gives 2.
        sceneID = MissionMeta.Get(feed.works.missionId).Scene[0];
        InitRate();

        if (worksTex != null)
        {
            // A texture taller than 1000 is used as is, with no download. One shorter than 280 is
            // shown while the full picture downloads. Heights from 280 to 1000, or a null texture,
            // show the loading indicator with no picture. For example, a height of 720 becomes
            // LoadMaxPhoto(null).
            if (worksTex.height > 1000f)
            {
                loadingGo.SetActive(false);
                PhotoImg.texture = worksTex;
            }
            else if (worksTex.height < 280f)
            {
                LoadMaxPhoto(worksTex);
            }
            else
            {
                LoadMaxPhoto(null);
            }
        }
        else
        {
            LoadMaxPhoto(null);
        }

        if (sceneID / 10000 >= 3)
        {
            PhotoImg.rectTransform.sizeDelta = new Vector2(1920, 1080);
        }
        else
        {
            if (RateAdaptation.Instance.Rate == -1)
            {
                PhotoImg.rectTransform.sizeDelta = new Vector2(1425, 1188);
            }
            else
            {
                PhotoImg.rectTransform.sizeDelta = new Vector2(1296, 1080);
            }
        }
    }

    // 16比9
    private void InitRate()
    {
        // The frames are switched only when Rate is 0; at other rates they keep their current
        // state.
        if(RateAdaptation.Instance.Rate == 0)
        {
            leftFrame.SetActive(!(sceneID / 10000 >= 3));
            rightFrame.SetActive(!(sceneID / 10000 >= 3));
            topFrame.SetActive(!(sceneID / 10000 >= 3));
            bottomFrame.SetActive(!(sceneID / 10000 >= 3));
        }
    }

    private void LoadMaxPhoto(Texture worksTex)
    {
        // The loading indicator is shown only when no placeholder texture is given.
        loadingGo.SetActive(worksTex == null);
        PhotoImg.texture = worksTex;
        // The download starts 0.55 seconds of real time later, so time scale does not delay it. It
        // is keyed "userId_missionId" and tied to PhotoImg.gameObject, which lets OnDisable cancel
        // it.
        this.StartCoroutine(Wait(0.55f, () =>
        {
            RemoteTextureManager.Instance.AddWorksPicTask(string.Format("{0}_{1}", feed.works.userId, feed.works.missionId),
            PhotoImg.gameObject,
            (tex) =>
            {
                loadingGo.SetActive(false);
                PhotoImg.texture = tex;
            });
        }));
    }

    IEnumerator Wait(float second, Action callback)
    {
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    public void OnClickShare()
    {
        MusicTool.Instance.PlaySound();
        // Sharing is allowed only while the NetWork timestamp minus the work's time is below this
        // limit; otherwise a popup is shown.
        if (NetWork.Instance.Timestamp - feed.works.time < 2592000000L)
        {
            // The handlers are subscribed before the share starts, so they are in place when the
            // result is reported.
            AddShareEvent();
            ZalreVexAndriodMgr.Instance.FacebookShare();
        }
        else
        {
            CommonPopupMgr.Instance.ShowPopup(13092, 13093, 12001, null, null);
        }
    }

    public void OnClickWorks()
    {
        MusicTool.Instance.PlaySound();

        // The popup is hidden and the callback runs before the works panel opens with the same
        // feed and account.
        MainUI.Instance.HidePopup(gameObject);

        if(Callback != null)
        {
            Callback();
        }

        WorksInfoMgr worksEntrance = MainUI.Instance.ShowPanel<WorksInfoMgr>();

        worksEntrance.Init(feed, account);

    }

    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePopup(gameObject);
    }

    private void ShareSend()
    {
        ReplyInfoSend replyInfo = new ReplyInfoSend()
        {
            worksId = feed.worksId,
            authorId = feed.works.userId,
            type = 4,
            text = feed.works.time.ToString()
        };

        string str = JsonUtility.ToJson(replyInfo);

        NetWork.Instance.NetWortRequest("reply_edit", str, ShareBack);
    }

    private void ShareBack(BackBean back)
    {
        NormalInfoBack neverHaveBack = JsonUtility.FromJson<NormalInfoBack>(back.back);
        // Only the local share count changes, by the returned state cast to int.
        feed.share += (int)neverHaveBack.state;
    }

    // 分享成功
    private void ShareSucceed(string str)
    {
        // Each outcome removes all three handlers, so one share call gets exactly one result; the
        // request is sent only on success.
        DelShareEvent();
        ShareSend();
    }

    // 分享取消
    private void ShareCancel(string str)
    {
        DelShareEvent();
    }

    // 分享失败
    private void ShareFail(string str)
    {
        // facebook分享失败发送错误报告
        NetWork.Instance.SendError(930, string.Empty, 1);

        // 关闭监听
        DelShareEvent();

        // 显示弹窗
        CommonPopupMgr.Instance.ShowPopup(13008, 13009, 12001, null, null);
    }

    // 成功失败的监听
    private void AddShareEvent()
    {
        ZalreVexAndriodMgr.Instance.OnFacebookShareSucceed += ShareSucceed;
        ZalreVexAndriodMgr.Instance.OnFacebookShareCancel += ShareCancel;
        ZalreVexAndriodMgr.Instance.OnFacebookShareFail += ShareFail;
    }

    private void DelShareEvent()
    {
        ZalreVexAndriodMgr.Instance.OnFacebookShareSucceed -= ShareSucceed;
        ZalreVexAndriodMgr.Instance.OnFacebookShareCancel -= ShareCancel;
        ZalreVexAndriodMgr.Instance.OnFacebookShareFail -= ShareFail;
    }

    void OnDisable()
    {
        // Checked because the texture manager instance may be null when this object is disabled.
        if(RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(PhotoImg.gameObject);
        }
    }
}
