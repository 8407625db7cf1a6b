/*
 * Shows one daily task row: type icon and text, reward amounts, progress count and which of the
 * go, claim or done markers is visible. Init stores the task, popup, shade and callbacks, then
 * fills type, rewards and progress; Refresh redoes only progress. Claiming checks the task date,
 * then sends a reward request. A successful reply plays an animation, shows the shade for half a
 * second, then records the reward, marks the task finished, adds to the activity total and runs
 * the callback. The go button sends the player to a screen chosen by task type, then hides the
 * popup.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[ReflectionUse]
[Hotfix]
public class DailyTaskCell : MonoBehaviour
{
    public Image imgType;
    public Text txtType;
    public Text txtAct;
    public Text txtPower;
    public Text txtCash;
    public Text txtDiam;
    public Text txtProgress;

    public Sprite[] sprTypes;

    public GameObject gotoGo;
    public GameObject getGo;
    public GameObject finishGo;

    public GameObject powerGo;
    public GameObject cashGo;
    public GameObject diamGo;

    public Animation anim;

    /// <summary>
    /// True when progress has reached the goal and the reward is not yet claimed; set only by
    /// InitProgress.
    /// </summary>
    bool isGet;
    public bool IsGet { get { return isGet; } private set { isGet = value; } }

    DailyTaskMeta task;
    GameObject popupGo, shadeGo;
    Action callback;
    /// <summary>
    /// Optional; when set it replaces the built-in navigation in OnClickGoto.
    /// </summary>
    Action<int> dailyCallback;

    public void Init(DailyTaskMeta task, GameObject popupGo, GameObject shadeGo, Action callback, Action<int> dailyCallback = null)
    {
        this.task = task;
        this.popupGo = popupGo;
        this.shadeGo = shadeGo;
        this.callback = callback;
        this.dailyCallback = dailyCallback;
        InitType();
        InitRewards();
        InitProgress();
    }

    public void Refresh()
    {
        InitProgress();
    }

    void InitType()
    {
        // Types start at 1, so type 1 uses the first sprite; Type must lie between 1 and the array
        // length.
        imgType.sprite = sprTypes[task.Type - 1];
        // The brief text is a format string whose {0} receives the goal count.
        txtType.text = string.Format(TextContentMeta.GetText(task.Brief), task.Num);
    }

    void InitRewards()
    {
        PrizeMeta prize = PrizeMeta.Get(task.Reward);
        // The "N0" format drops decimals and adds group separators, so 1500 shows as "1,500" under
        // an English culture.
        txtAct.text = task.Activity.ToString("N0");
        txtPower.text = prize.Power.ToString("N0");
        txtCash.text = prize.Coin.ToString("N0");
        txtDiam.text = prize.Diamond.ToString("N0");
        // Each reward line shows only for a positive amount, so a prize with no diamonds hides the
        // diamond group.
        powerGo.SetActive(prize.Power > 0);
        cashGo.SetActive(prize.Coin > 0);
        diamGo.SetActive(prize.Diamond > 0);
    }

    void InitProgress()
    {
        int num = PlayerData.Instance.GetTaskNum(task.TaskId);
        bool isFinish = PlayerData.Instance.GetTaskFinish(task.TaskId);
        txtProgress.text = string.Format("({0}/{1})", num, task.Num);
        // Unfinished progress uses the darker blue; reaching the goal switches to the lighter one.
        txtProgress.color = num < task.Num ? new Color(0.27058824f, 0.5019608f, 0.78431374f)
                                           : new Color(0.50980395f, 0.6392157f, 1);

        // Exactly one of the three markers is active: go while short of the goal, claim once
        // reached, done once claimed.
        gotoGo.SetActive(num < task.Num && !isFinish);
        getGo.SetActive(num >= task.Num && !isFinish);
        finishGo.SetActive(isFinish);
        IsGet = num >= task.Num && !isFinish;

        // Claimed rows move to the bottom and claimable rows to the top; rows still in progress
        // keep their place.
        if (isFinish)
        {
            (transform as RectTransform).SetAsLastSibling();
        }
        else if (IsGet)
        {
            (transform as RectTransform).SetAsFirstSibling();
        }
    }

    void GetRewardSend()
    {
        NormalInfoSend send = new NormalInfoSend();
        send.value = 2;
        send.msg = task.TaskId.ToString();
        string strInfo = JsonUtility.ToJson(send);
        NetWork.Instance.NetWortRequest("other_reward", strInfo, GetRewardBack);
    }

    void GetRewardBack(BackBean back)
    {
        NormalInfoBack data = JsonUtility.FromJson<NormalInfoBack>(back.back);
        MainUI.Instance.PassUpgrade = data.showView;

        // Here any non-negative state with a non-empty reward counts as success, and that same
        // state is added to the activity total below.
        if (data.state >= 0 && IsRewardNoNull(data.reward))
        {
            anim.Play("GetPrize");
            shadeGo.SetActive(true);
            // The real-time wait ignores Time.timeScale and lets the claim animation play under
            // the shade before the awards popup appears.
            StartCoroutine(Wait(0.5f, () =>
            {
                shadeGo.SetActive(false);
                PlayerData.Instance.ReceiveRewardBackdata(data.reward);
                MainUI.Instance.ShowPopup<AwardsPopupMgr>().Init(data.reward);

                // Marking the task finished before Refresh makes InitProgress show the done marker
                // and move the row to the bottom.
                PlayerData.Instance.TaskFinish(task.TaskId);
                PlayerData.Instance.ActivityAddNum((int)data.state);
                Refresh();
                callback();
            }));
        }
        else
        {
            CommonPopupMgr.Instance.ShowPopup(13070, 13073, 12001, () =>
            {
                callback();
            });
        }
    }

    bool IsRewardNoNull(RewardBean reward)
    {
        bool result = false;
        if (reward != null)
        {
            result = reward.badage > 0
            || reward.diamond > 0
            || reward.gold > 0
            || reward.power > 0
            || (reward.stocks != null && reward.stocks.Length > 0);
        }
        return result;
    }

    IEnumerator Wait(float second, Action callback)
    {
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    public void OnClickGoto()
    {
        MusicTool.Instance.PlaySound();
        // A supplied dailyCallback receives the task type and takes precedence over the switch.
        if (dailyCallback != null)
        {
            dailyCallback(task.Type);
        }
        else
        {
            // Types 1 and 2 open the level screen, types 3, 5 and 6 open news, type 4 opens
            // voting, and other types navigate nowhere.
            switch (task.Type)
            {
                case 1:
                    MainUI.Instance.ShowFullPanel<GameLevelMgr>().Init();
                    ScrewImageCtrl.instance.EnterWorksPage(ScrewImageCtrl.FROM_DAILY_QUEST);
                    break;
                case 2:
                    MainUI.Instance.ShowFullPanel<GameLevelMgr>().Init();
                    ScrewImageCtrl.instance.EnterWorksPage(ScrewImageCtrl.FROM_DAILY_QUEST);
                    break;
                case 3:
                    FirstUIMgr.Instance.OpenNews();
                    break;
                case 4:
                    MainUI.Instance.ShowFullPanel<VoteMgr>().Init();
                    break;
                case 5:
                    FirstUIMgr.Instance.OpenNews();
                    break;
                case 6:
                    FirstUIMgr.Instance.OpenNews();
                    break;
                default:
                    break;
            }
        }
        // The popup is hidden on every path, including unknown types.
        MainUI.Instance.HidePopup(popupGo);
    }

    public void OnClickGet()
    {
        MusicTool.Instance.PlaySound();
        // A stored task day that no longer matches the network day shows a popup and runs the
        // callback instead of claiming.
        if (PlayerData.Instance.TaskDate != NetWork.Instance.USATime.Day)
        {
            CommonPopupMgr.Instance.ShowPopup(13070, 13073, 12001, () =>
            {
                callback();
            });
        }
        else
        {
            GetRewardSend();
        }
    }
}
