/*
 * Draws one milestone marker on a daily activity bar and lets the player claim its reward. Init
 * stores the milestone, places it along the bar in proportion to its activity value, then
 * InitState picks sprites and the red dot from the player's activity total and the milestone's
 * claimed flag. A click on a reached, unclaimed milestone sends a reward request unless the stored
 * task date differs from the network day. The reply handler records the claim, redraws the cell
 * and runs the callback given to Init. A click on an unreached milestone previews its prize.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[ReflectionUse]
[Hotfix]
public class DailyActivityCell : MonoBehaviour
{
    public Image imgBack;
    public Image imgIcon;
    public Text txtAct;

    public Sprite sprBack1;
    public Sprite sprBack1Full;
    public Sprite sprBack2;
    public Sprite sprBack2Full;
    public Sprite sprGift1;
    public Sprite sprGift2;
    public Sprite sprGift3;
    public Sprite sprGift4;

    public GameObject redGo;
    public RectTransform cellRt;

    bool isGet;
    public bool IsGet { get { return isGet; } private set { isGet = value; } }

    DailyTaskActivityMeta act;
    int maxAct;
    Action callback;

    public void Init(DailyTaskActivityMeta act, int maxAct, Action callback)
    {
        this.act = act;
        this.maxAct = maxAct;
        this.callback = callback;

        txtAct.text = act.Activity.ToString();
        // The bar is 910 units wide, so x is the milestone's share of maxAct times 910, shifted
        // left by 20; for example maxAct 100 and Activity 50 give 455 - 20 = 435.
        cellRt.anchoredPosition = new Vector2((910f / maxAct) * (act.Activity) - 20, -32);

        InitState();
    }

    void InitState()
    {
        bool isFinish = PlayerData.Instance.GetActivityFinish(act.ActivityId);
        int activity = PlayerData.Instance.GetActivityNum();
        // The top milestone keeps the fourth gift icon in every state, while the others show the
        // first gift until reached, then the second until claimed, then the third.
        if (act.Activity == maxAct)
        {
            imgBack.sprite = activity >= act.Activity ? sprBack2Full : sprBack2;
            imgIcon.sprite = sprGift4;
        }
        else
        {
            imgBack.sprite = activity >= act.Activity ? sprBack1Full : sprBack1;
            imgIcon.sprite = activity >= act.Activity ? (isFinish ? sprGift3 : sprGift2) : sprGift1;
        }
        // The red dot and IsGet share one condition: reached but not yet claimed.
        redGo.SetActive(activity >= act.Activity && !isFinish);
        IsGet = activity >= act.Activity && !isFinish;
    }

    public void Refresh()
    {
        InitState();
    }

    void GetRewardSend()
    {
        NormalInfoSend send = new NormalInfoSend();
        send.value = 3;
        send.msg = act.ActivityId.ToString();
        string strInfo = JsonUtility.ToJson(send);
        NetWork.Instance.NetWortRequest("other_reward", strInfo, GetRewardBack);
    }

    void GetRewardBack(BackBean back)
    {
        NormalInfoBack data = JsonUtility.FromJson<NormalInfoBack>(back.back);
        MainUI.Instance.PassUpgrade = data.showView;

        // On success the claim is written to PlayerData before Refresh, so InitState reads it as
        // finished and clears the red dot; the callback runs after the redraw.
        if (data.state == 9527 && IsRewardNoNull(data.reward))
        {
            PlayerData.Instance.ReceiveRewardBackdata(data.reward);
            MainUI.Instance.ShowPopup<AwardsPopupMgr>().Init(data.reward);

            PlayerData.Instance.ActivityFinish(act.ActivityId);
            Refresh();
            callback();
        }
        else
        {
            CommonPopupMgr.Instance.ShowPopup(13070, 13073, 12001, () => 
            {
                callback();
            });
        }
    }

    /// <summary>
    /// True only for a non-null reward with at least one positive currency or a non-empty stocks
    /// array.
    /// </summary>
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

    public void OnClick()
    {
        MusicTool.Instance.PlaySound();
        int activity = PlayerData.Instance.GetActivityNum();
        bool isFinish = PlayerData.Instance.GetActivityFinish(act.ActivityId);
        // A reached milestone that is already claimed falls through both branches and does nothing
        // beyond the sound.
        if (activity >= act.Activity && !isFinish)
        {
            // A stored task day that no longer matches the network day shows a popup and skips the
            // request.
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
        else if (activity < act.Activity)
        {
            MainUI.Instance.ShowPopup<AwardsPopupMgr>().Init(PrizeMeta.Get(act.Prize));
        }
    }
}
