/*
 * Runs a daily task panel. It builds one activity cell per DailyTaskActivityMeta row under
 * parent1Rt and one task cell per DailyTaskMeta row under parent2Rt, then keeps those cells, the
 * progress bar and the claim-all buttons in step with PlayerData. Init builds the cells on the
 * first open and only redraws them on later opens. RefreshTime runs a one-second loop that shows a
 * countdown and rebuilds everything when the clock reads 08:00:00. The claim-all path sends a
 * request, plays a staggered animation with shadeGo shown, and only then applies the returned
 * reward.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[XLua.ReflectionUse]
public class DailyTaskMgr : MonoBehaviour
{
    public Text txtTime;
    public RectTransform progressRt;
    public RectTransform parent1Rt;
    public RectTransform parent2Rt;
    public GameObject getAllGo;
    public GameObject getNullGo;
    public GameObject taskCell;
    public GameObject actCell;
    public GameObject shadeGo;

    /// <summary>
    /// Null until the first build; Init uses this to tell a first open from a reopen.
    /// </summary>
    List<DailyTaskCell> taskList;
    List<DailyActivityCell> actList;
    /// <summary>
    /// Largest Activity value among the activity rows, set in InitActivity; it scales the progress
    /// bar and chooses the OnClickGetNull message.
    /// </summary>
    int maxAct;

    /// <summary>
    /// Must be assigned before InitTask runs, because InitTask hands this field's current value to
    /// every task cell it creates.
    /// </summary>
    System.Action<int> dailyCallback;

    /// <summary>
    /// 初始化
    /// </summary>
    public void Init(bool isNormal = true, System.Action<int> dailyCallback = null)
    {
        this.dailyCallback = dailyCallback;
        PlayerData.Instance.CheckDailyTask();

        //每次打开先请求一遍最新的数据
        NetWork.Instance.SendMsg("daily", 0); //普通任务

        shadeGo.SetActive(false);
        RefreshTime();
        // On the first open the cells are created before the progress bar and buttons, because
        // those read actList, taskList and maxAct.
        if (taskList==null && actList==null)
        {
            InitActivity();
            InitTask();
            InitProgress();
            InitGetAllBtn();
            RefreshCell();
        }
        else
        {
            // On a reopen the existing cells are reused: the task list scrolls back to the top and
            // everything is redrawn from current PlayerData.
            parent2Rt.anchoredPosition = Vector2.zero;
            RefreshCell();
            InitProgress();
            InitGetAllBtn();
        }
    }

    /// <summary>
    /// 刷新时间
    /// </summary>
    void RefreshTime()
    {
        // This is 32 hours in milliseconds. Subtracting the time of day gives the time until the
        // next 08:00:00, and the % 86400000 below folds anything over one day back into one day.
        // Example: at 10:00:00 remainTime is 22 h, shown as 22:00:00; at 02:00:00 it is 30 h,
        // shown as 06:00:00.
        int targetTime = 1000 * 3600 * 32;
        long remainTime = targetTime - (NetWork.Instance.SystemTime.Hour * 3600000 + NetWork.Instance.SystemTime.Minute * 60000 + NetWork.Instance.SystemTime.Second * 1000);

        // Time of day is under 24 hours, so remainTime is at least about 8 hours and this branch,
        // with its reschedule, runs on every tick.
        if(remainTime>=0)
        {
            long h= remainTime % 86400000 / 3600000;
            long m = remainTime % 3600000 / 60000;
            long s = remainTime % 60000 / 1000;
            txtTime.text = string.Format("{0} {1}:{2}:{3}", TextContentMeta.GetText(11486), h.ToString().PadLeft(2,'0'), m.ToString().PadLeft(2, '0'), s.ToString().PadLeft(2, '0'));
            
            // Exactly 24 h left means the clock reads 08:00:00, so the daily data is rechecked and
            // all cells are rebuilt for the new day.
            if (remainTime==86400000)
            {
                PlayerData.Instance.CheckDailyTask();
                // This builds a fresh set of cells under parent1Rt and parent2Rt and replaces
                // actList and taskList. The earlier cell objects are destroyed first.
                if (actList != null)
                {
                    foreach (var ele in actList)
                    {
                        Destroy(ele.gameObject);
                    }
                }
                if (taskList != null)
                {
                    foreach (var ele in taskList)
                    {
                        Destroy(ele.gameObject);
                    }
                }
                InitActivity();
                InitTask();
                InitProgress();
                InitGetAllBtn();
            }
            // Schedules the next tick one realtime second later, so the countdown keeps running
            // while Time.timeScale is zero.
            StartCoroutine(Wait(1, () => { RefreshTime(); }));
        }

    }

    /// <summary>
    /// 初始化活跃度
    /// </summary>
    void InitActivity()
    {
        List<DailyTaskActivityMeta> actMeta = DailyTaskActivityMeta.GetAll().OrderBy(x => x.Activity).ToList();
        actList = new List<DailyActivityCell>();
        // Rows are sorted in ascending order, so the last row holds the highest Activity. The
        // table needs at least one row, or this index throws.
        maxAct = actMeta[actMeta.Count - 1].Activity;
        foreach (DailyTaskActivityMeta ele in actMeta)
        {
            GameObject go = Instantiate(actCell, parent1Rt);
            DailyActivityCell cell = go.GetComponent<DailyActivityCell>();
            cell.Init(ele, maxAct, () =>
            {
                // A stored task day that differs from today's USATime day means the data is stale,
                // so it is reset and every cell is redrawn before the button and bar update.
                if (PlayerData.Instance.TaskDate != NetWork.Instance.USATime.Day)
                {
                    PlayerData.Instance.CheckDailyTask();
                    RefreshCell();
                }
                //刷新按钮状态
                InitGetAllBtn();
                //刷新进度条
                InitProgress();
                //检查金卡浮标
                MainUI.Instance.CheckPassUpgrade();
            });
            actList.Add(cell);
        }
    }

    /// <summary>
    /// 初始化任务
    /// </summary>
    void InitTask()
    {
        List<DailyTaskMeta> taskMeta = DailyTaskMeta.GetAll().OrderBy(x => x.By).ToList();
        taskList = new List<DailyTaskCell>();
        foreach (var item in taskMeta)
        {
            GameObject go = Instantiate(taskCell, parent2Rt);
            DailyTaskCell cell = go.GetComponent<DailyTaskCell>();
            cell.Init(item, gameObject, shadeGo, () =>
            {
                // A day change redraws all cells; otherwise only the activity cells are redrawn
                // after a task claim.
                if(PlayerData.Instance.TaskDate != NetWork.Instance.USATime.Day)
                {
                    PlayerData.Instance.CheckDailyTask();
                    RefreshCell();
                }
                else
                {
                    RefreshAct();
                }
                //刷新按钮状态
                InitGetAllBtn();
                //刷新进度条
                InitProgress();
            }, 
            dailyCallback);

            taskList.Add(cell);
        }
    }


    /// <summary>
    /// 初始化进度条
    /// </summary>
    void InitProgress()
    {
        int actNum = PlayerData.Instance.GetActivityNum();
        // Width is 985 units times the share of maxAct reached, computed in float. Example: maxAct
        // 100 and actNum 40 give 985 / 100 * 40 = 394.
        progressRt.sizeDelta = new Vector2(985f / maxAct * actNum, 16);
    }

    /// <summary>
    /// 初始化领取全部按钮
    /// </summary>
    void InitGetAllBtn()
    {
        bool isCan = false;
        // Both loops stop at the first claimable cell; exactly one of getAllGo and getNullGo ends
        // up visible.
        for (int i = 0; i < actList.Count && !isCan; i++)
        {
            isCan = isCan || actList[i].IsGet;
        }
        for (int i = 0; i < taskList.Count && !isCan; i++)
        {
            isCan = isCan || taskList[i].IsGet;
        }
        getAllGo.SetActive(isCan);
        getNullGo.SetActive(!isCan);
    }

    /// <summary>
    /// 刷新全部格子
    /// </summary>
    void RefreshCell()
    {
        RefreshAct();
        RefreshTask();
    }

    /// <summary>
    /// 刷新活跃度
    /// </summary>
    void RefreshAct()
    {
        foreach (var ele in actList)
        {
            ele.Refresh();
        }
    }

    /// <summary>
    /// 刷新任务
    /// </summary>
    void RefreshTask()
    {
        foreach (var ele in taskList)
        {
            ele.Refresh();
        }
    }

    /// <summary>
    /// 发送领取奖励请求
    /// </summary>
    void GetRewardSend()
    {
        NormalInfoSend msgBack = new NormalInfoSend()
        {
            value = 2,
            msg = "-1"
        };
        // The request is serialized with JsonUtility, and the reply is handled by GetRewardBack.
        string back = JsonUtility.ToJson(msgBack);
        NetWork.Instance.NetWortRequest("other_reward", back, GetRewardBack);
    }

    /// <summary>
    /// 收到领取奖励返回
    /// </summary>
    /// <param name="back"></param>
    void GetRewardBack(BackBean back)
    {
        NormalInfoBack data = JsonUtility.FromJson<NormalInfoBack>(back.back);
        // Set before the branch, so it applies whether or not a reward is granted.
        MainUI.Instance.PassUpgrade = data.showView;
        // A non-negative state together with a non-empty reward counts as success. Anything else
        // shows the same popup as a stale-day claim and clears the daily tasks when confirmed.
        if (data.state >= 0 && IsRewardNoNull(data.reward))
        {
            // shadeGo stays on for the whole animation and is turned off only in the callback, so
            // reward data is applied after the last cell has animated.
            shadeGo.SetActive(true);
            StartCoroutine(PlayAnim(() =>
            {
                shadeGo.SetActive(false);
                PlayerData.Instance.ReceiveRewardBackdata(data.reward);
                MainUI.Instance.ShowPopup<AwardsPopupMgr>(true).Init(data.reward);
                PlayerData.Instance.TaskAllFinish();
                // The reply's state value is added to the activity total after the tasks are
                // marked finished.
                PlayerData.Instance.ActivityAddNum((int)data.state);
                RefreshCell();
                InitGetAllBtn();
                InitProgress();
            }));
        }
        else
        {
            CommonPopupMgr.Instance.ShowPopup(13070, 13073, 12001, () =>
            {
                PlayerData.Instance.CleanDailyTask();
                RefreshCell();
                InitProgress();
                InitGetAllBtn();
            });
        }
    }

    /// <summary>
    /// 检测奖励是否为空
    /// </summary>
    bool IsRewardNoNull(RewardBean reward)
    {
        bool isHave = false;
        if (reward != null)
        {
            // A null reward counts as empty; otherwise one positive currency field or a non-empty
            // stocks array is enough.
            isHave = reward.badage > 0 || reward.diamond > 0 || reward.gold > 0 || reward.power > 0 || ( reward.stocks != null && reward.stocks.Length > 0 );
        }
        return isHave;
    }

    /// <summary>
    /// 领取动画
    /// </summary>
    IEnumerator PlayAnim(System.Action callback)
    {
        for (int i = 0; i < taskList.Count; i++)
        {
            // Only cells whose getGo is active animate, each followed by a 0.16 s realtime pause,
            // with a final 0.34 s pause. Example: three claimable cells take 3 * 0.16 + 0.34 =
            // 0.82 s before callback runs.
            if (taskList[i].getGo.activeSelf)
            {
                taskList[i].anim.Play("GetPrize");
                yield return new WaitForSecondsRealtime(0.16f);
            }
        }
        yield return new WaitForSecondsRealtime(0.34f);
        callback();
    }

    /// <summary>
    /// 领取全部按钮回调
    /// </summary>
    public void OnClickGetAll()
    {
        MusicTool.Instance.PlaySound();

        // A stale day is handled locally: the popup's confirm resets the daily data instead of
        // sending a request.
        if (PlayerData.Instance.TaskDate!=NetWork.Instance.USATime.Day)
        {
            CommonPopupMgr.Instance.ShowPopup(13070, 13073, 12001, () =>
            {
                PlayerData.Instance.CleanDailyTask();
                RefreshCell();
                InitProgress();
                InitGetAllBtn();
            });
        }
        else
        {
            GetRewardSend();
        }
    }

    /// <summary>
    /// 未领取奖励按钮回调
    /// </summary>
    public void OnClickGetNull()
    {
        MusicTool.Instance.PlaySound();

        int actNum = PlayerData.Instance.GetActivityNum();
        // Message 13071 is chosen while activity is below maxAct, and 13072 once it equals maxAct.
        CommonPopupMgr.Instance.ShowPopup(13070, actNum != maxAct ? 13071 : 13072, 12001);
    }

    /// <summary>
    /// 关闭界面
    /// </summary>
    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();

        MainUI.Instance.HidePopup(gameObject);
    }

    /// <summary>
    /// 问号按钮回调
    /// </summary>
    public void OnClickHelp()
    {
        MainUI.Instance.ShowFaq(10701);
    }

    /// <summary>
    /// 等待函数
    /// </summary>
    IEnumerator Wait(float second,System.Action callback)
    {
        // Waits in unscaled time and then runs callback once; RefreshTime chains these calls to
        // tick every second.
        yield return new WaitForSecondsRealtime(second);
        callback();
    }
}
