/*
 * Draws one requirement row: its text, a finished or unfinished icon, and colours that swap once
 * the count reaches the target. Init stores the text and target, then draws the row for a count of
 * zero. Refresh redraws the row for a new count and returns whether the target is met. It can also
 * advance a guide step kept in PlayerData strings. CopyNeed copies another row's current look and
 * values, which the popups below use to mirror the view's rows.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// 需求控制器
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class NeedCtrl : MonoBehaviour
{
    /// <summary>
    /// 状态图
    /// </summary>
    [SerializeField]
    private Image imgState;

    /// <summary>
    /// 信息图
    /// </summary>
    [SerializeField]
    private Image imgInfo;

    /// <summary>
    /// 信息文本
    /// </summary>
    [SerializeField]
    private Text txtInfo;

    /// <summary>
    /// 完成的精灵
    /// </summary>
    [SerializeField]
    private Sprite sprFinish;

    /// <summary>
    /// 未完成的精灵
    /// </summary>
    [SerializeField]
    private Sprite sprUnfinish;

    /// <summary>
    /// 信息的精灵图
    /// </summary>
    [SerializeField]
    private Sprite sprInfo;

    /// <summary>
    /// 需求信息
    /// </summary>
    private string needInfo;

    /// <summary>
    /// 需求数量
    /// </summary>
    private int needCount;

    /// <summary>
    /// 初始化
    /// </summary>
    public void Init(string needInfo, int needCount)
    {
        this.needInfo = needInfo;
        this.needCount = needCount;
        // Drawing with zero means a target of zero or less shows as finished straight away.
        Refresh(0);
    }

    /// <summary>
    /// 刷新
    /// </summary>
    public bool Refresh(int count)
    {
        var finish = count >= needCount;

        if (finish)
        {
            // The guide step runs only when the guide strings hold particular characters at
            // indexes 2, 3 and 11 and the target is exactly one. It writes '2' at index 3 of
            // thirdGuide, so the same state does not trigger it again.
            if (PlayerData.Instance.guideDate1[2].Equals('2') && PlayerData.Instance.thirdGuide[3].Equals('0') && needCount == 1 && PlayerData.Instance.guideDate1[11].Equals('0'))
            {
                // Makes the row's grandparent object visible before the guide space is set up.
                transform.parent.parent.gameObject.SetActive(true);
                GuideMgr.Instance.InitSpace(16);
                // Strings cannot be edited in place, so index 3 is replaced by removing one
                // character and inserting "2", and the new string is stored back.
                PlayerData.Instance.thirdGuide = PlayerData.Instance.thirdGuide.Remove(3,1).Insert(3,"2");
                GuideMgr.Instance.SendPoint(28);
            }
        }

        imgState.sprite = finish ? sprFinish : sprUnfinish;

        imgInfo.sprite = finish ? null : sprInfo;
        // The same accent colour swaps places. Finished rows get an accent-tinted icon with no
        // sprite and white text; unfinished rows get the info sprite in white and accent-coloured
        // text.
        imgInfo.color = finish ? new Color(2.0f / 255, 190.0f / 255, 196.0f / 255, 1) : Color.white;

        txtInfo.color = finish ? Color.white : new Color(2.0f / 255, 190.0f / 255, 196.0f / 255, 1);
        // A count like "(2/3)" is added only when the target is above one and the count has not
        // passed it. With target 3, count 2 shows "info (2/3)" and count 4 shows just "info". A
        // target of 1 always shows the plain text.
        if(count <= needCount && needCount > 1)
        {
            txtInfo.text = string.Format("{0} ({1}/{2})", needInfo, count, needCount);
        }
        else
        {
            txtInfo.text = needInfo;
        }
        return finish;
    }

    /// <summary>
    /// 拷贝
    /// </summary>
    public void CopyNeed(NeedCtrl need)
    {
        // CopyNeed copies what is already drawn rather than calling Refresh, so the copy matches
        // the source exactly and never runs the guide step.
        imgState.sprite = need.imgState.sprite;

        imgInfo.sprite = need.imgInfo.sprite;
        imgInfo.color = need.imgInfo.color;

        txtInfo.text = need.txtInfo.text;
        txtInfo.color = need.txtInfo.color;

        needInfo = need.needInfo;
        needCount = need.needCount;
    }
}
