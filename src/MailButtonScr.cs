using System;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// One row of the mail list. A click opens the screen for the mail's type.
/// </summary>
[Hotfix]
[ReflectionUse]
public class MailButtonScr : MonoBehaviour
{
    [SerializeField]
    private Text txtTitle;
    [SerializeField]
    private Text txtTime;
    [SerializeField]
    private Text txtScore;
    [SerializeField]
    private GameObject unreadGo;
    [SerializeField]
    private GameObject rewardGo;

    public MailBean saveBean;

    public void Init(MailBean bean)
    {
        saveBean = bean;
        txtTitle.text = bean.title;
        txtTime.text = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(bean.time).ToLocalTime().ToString("MMM d");
        txtScore.text = string.Empty;
        rewardGo.SetActive(!string.IsNullOrEmpty(bean.reward) && bean.reward != "0");
        ChangeStatus(bean.state);
    }

    /// <summary>
    /// State 1 is unread; -1 means the mail has just been read (the unread count comes with the answer).
    /// </summary>
    public void ChangeStatus(int state)
    {
        unreadGo.SetActive(state == 1);
    }

    public void OnClick()
    {
        if (!MailSystemMgr.canClick) return;
        MusicTool.Instance.PlaySound();
        NormalInfoSend send = new NormalInfoSend { value = 0, msg = saveBean.mailId.ToString() };
        // Types 10-13 weekly ranking, 1 and 4 vote result, 6 questionnaire, 7 support ticket; the
        // rest are system mails.
        switch (saveBean.type)
        {
            case 10:
            case 11:
            case 12:
            case 13:
                NetWork.Instance.NetWortRequest("mail_edit", JsonUtility.ToJson(send), back =>
                {
                    MailWeeklyBack weekly = JsonUtility.FromJson<MailWeeklyBack>(back.back);
                    MainUI.Instance.GetPopup<MailOfWeekly>().MailOfWeeklyInit(weekly, saveBean, saveBean.value, this);
                });
                break;
            case 1:
            case 4:
                // The score screens show themselves once the design's picture has loaded.
                MailListScr.isPopup = -1;
                NetWork.Instance.NetWortRequest("mail_edit", JsonUtility.ToJson(send), back =>
                {
                    MailSettleBack settle = JsonUtility.FromJson<MailSettleBack>(back.back);
                    if (MissionMeta.Get(settle.works.missionId).Scene[0] >= 30000)
                        MainUI.Instance.GetPopup<MailScoreFull>().Init(settle, saveBean, this, ShowScore, ShowScore);
                    else
                        MainUI.Instance.GetPopup<MailScore>().Init(settle, saveBean, this, ShowScore, ShowScore);
                });
                break;
            case 6:
                MainUI.Instance.ShowPopup<QuestionMail>().Init(saveBean, this);
                break;
            case 7:
                MainUI.Instance.ShowPopup<TrackingMail>().Init(saveBean, this);
                break;
            default:
                // SystemMail shows itself when its mail_edit answer comes back.
                MainUI.Instance.GetPopup<SystemMail>().Init(saveBean, this);
                break;
        }
    }

    private void ShowScore(float score)
    {
        txtScore.text = (score > 100 ? score * 0.01f : score * 0.05f).ToString("0.00");
    }
}
