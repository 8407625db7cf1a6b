/*
 * Flattens Comment1Bean threads into one list of AllReplyDate rows, held by a single shared
 * instance. Each thread gives one level-2 row for its reply, followed by level-3 rows for its sub
 * replies. SplitDate or Init must fill replyDateList before Add3Date, lastTime, findData,
 * InitSubCount or SetCurSubCount run, and Clean drops it again. The Add3Date overloads merge new
 * rows, re-sort them by time2 then time3 so that sub replies stay grouped under their parent's
 * time, and store in replyIndex where the new rows landed.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using XLua;

[Serializable]
public class AllReplyDate
{
    public int levelReply;//回复的等级
    public Comment1Bean comment1Bean;
    public ReplyBean replyBean;
    /// <summary>
    /// time2 is the owning level-2 reply's time. time3 is the row's own time for level-3 rows and 0
    /// for level-2 rows, so sorting by time2 then time3 puts a level-2 row before its later-timed
    /// sub replies.
    /// </summary>
    public long time2;
    public long time3;
    /// <summary>
    /// curSubCount on a level-2 row starts at its number of sub replies; level-3 rows start at 0.
    /// </summary>
    public int curSubCount { get; set; }
}

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
[Serializable]
public class AllCommentDate
{
    private static AllCommentDate instance;
    /// <summary>
    /// Created lazily on first access, with no locking.
    /// </summary>
    public static AllCommentDate Instance
    {
        get
        {
            if (instance == null)
                instance = new AllCommentDate();
            return instance;
        }
    }
    List<AllReplyDate> replyDateList;
    public int replyIndex;

    /// <summary>
    /// Appends rows for each comment to the shared list and returns that same list object. When
    /// isAdd is true the list is cleared first, so the result holds only this call's rows; when
    /// false, rows build up across calls. A comment with two sub replies yields three rows: its
    /// reply, then sub[1], then sub[0].
    /// </summary>
    public List<AllReplyDate> SplitDate(List<Comment1Bean> replyList, bool isAdd = false)
    {
        if (replyDateList == null)
        {
            replyDateList = new List<AllReplyDate>();
        }
        if (isAdd)
            replyDateList.Clear();
        for (int i = 0; i < replyList.Count; i++)
        {
            AllReplyDate item1 = new AllReplyDate
            {
                levelReply = 2,
                time2 = replyList[i].reply.time,
                time3 = 0L,
                comment1Bean = replyList[i],
                replyBean = replyList[i].reply,
                curSubCount = replyList[i].sub.Length,
            };
            replyDateList.Add(item1);
            // Walks sub backwards, so the last element is added first.
            for (int j = replyList[i].sub.Length - 1; j >= 0; j--)
            {
                AllReplyDate item2 = new AllReplyDate
                {
                    levelReply = 3,
                    time2 = replyList[i].reply.time,
                    time3 = replyList[i].sub[j].time,
                    replyBean = replyList[i].sub[j],
                    comment1Bean = replyList[i],
                    curSubCount = 0
                };
                replyDateList.Add(item2);
            }
        }
        return replyDateList;
    }
    public List<AllReplyDate> Add3Date(AllReplyDate date)
    {
        // replyDateList must already be non-null.
        replyDateList.Add(date);
        // OrderBy and ThenBy are stable, so rows with equal times keep their insertion order;
        // ToList builds a new list object.
        replyDateList = replyDateList.OrderBy(x => x.time2).ThenBy(x => x.time3).ToList();
        // Matched by reference, so replyIndex is the new position of the exact object passed in.
        replyIndex = replyDateList.FindIndex(x => x == date);
        return replyDateList;
    }
    /// <summary>
    /// 添加二级回复
    /// </summary>
    public List<AllReplyDate> Add3Date(List<AllReplyDate> dateList)
    {
        // Union drops rows already present; AllReplyDate has no equality override, so duplicates
        // are matched by reference.
        replyDateList = replyDateList.Union(dateList).ToList();
        replyDateList = replyDateList.OrderBy(x => x.time2).ThenBy(x => x.time3).ToList();

        //重新赋值
        for (int i = 0; i < replyDateList.Count; i++)
        {
            // dateList must hold at least one row. replyIndex points at the first row whose own
            // reply id equals the first new row's comment id, and it keeps its old value if
            // nothing matches.
            if (replyDateList[i].replyBean.replyId == dateList[0].comment1Bean.replyId)
            {
                replyIndex = i;
                break;
            }
        }
        return replyDateList;
    }

    /// <summary>
    /// 二级评论回复分割
    /// </summary>
    public List<AllReplyDate> Split3Date(List<Comment1Bean> dateList, Comment1Bean comment)
    {
        List<AllReplyDate> list = new List<AllReplyDate>();
        for (int i = 0; i < dateList.Count; i++)
        {
            AllReplyDate item = new AllReplyDate()
            {
                levelReply = 3,
                replyBean = dateList[i].reply,
                comment1Bean = dateList[i],
                time2 = comment.reply.time,
                time3 = dateList[i].reply.time,
                curSubCount = 0
            };
            // Copies the like state from the comment onto its reply object, so that ReplyBean
            // itself changes too.
            item.replyBean.like = item.comment1Bean.like;
            item.replyBean.liked = item.comment1Bean.liked;
            list.Add(item);
        }

        list = list.OrderBy(x => x.time2).ThenBy(x => x.time3).ToList();
        return list;
    }

    /// <summary>
    /// Returns the replyBean time of the first row, in list order, whose comment's reply or own
    /// reply has a parentId equal to replyId; returns 0 when no row matches.
    /// </summary>
    public long lastTime(long replyId)
    {
        long lastTime = 0;
        for (int i = 0; i < replyDateList.Count; i++)
        {
            //把parentId为replyId的评论，或者是是parentId为replyId的回复,这两者的时间设置为平级
            if (replyDateList[i].comment1Bean.reply.parentId == replyId || replyDateList[i].replyBean.parentId == replyId)
            {
                lastTime = replyDateList[i].replyBean.time;
                break;
            }
        }
        return lastTime;
    }
    /// <summary>
    /// Returns null when no row's comment has this replyId.
    /// </summary>
    public AllReplyDate findData(long id)
    {
        return replyDateList.Find(x => x.comment1Bean.replyId == id);
    }
    /// <summary>
    /// 初始化数量
    /// </summary>
    public int InitSubCount(long repltId, long parentId, List<AllReplyDate> dateList)
    {
        //二级评论下回复的总数量=二级评论和大于replyId的二级评论小于三级评论
        int count = 0;
        int index2 = 0;
        // index is the first row matching repltId by comment or reply id; index2 is the last row
        // whose reply has this parentId. For example, index 4 and index2 7 give 3, while no match
        // or index2 equal to index gives 1.
        int index = replyDateList.FindIndex(x => x.comment1Bean.replyId == repltId || x.replyBean.replyId == repltId);
        index2 = replyDateList.FindLastIndex(x => x.replyBean != null && x.replyBean.parentId == parentId);
        if (index2 == -1 || index2 == index)
        {
            count = 1;
        }
        else
        {
            count = index2 - index;
        }
        return count;
    }
    /// <summary>
    /// 获取当前的子回复数量
    /// </summary>
    public int GetCurSubCount(long replyID)
    {
        return GetCount(replyID);
    }

    public void SetCurSubCount(long replyID, int count)
    {
        SetCount(replyID, count);
    }

    /// <summary>
    /// Returns 0 both before the list is filled and when no row matches.
    /// </summary>
    int GetCount(long replyID)
    {
        if(replyDateList == null)
        {
            return 0;
        }
        AllReplyDate date = replyDateList.Find(x => x.comment1Bean.replyId == replyID);
        if (date == null)
        {
            return 0;
        }
        return date.curSubCount;
    }

    void SetCount(long replyID, int count)
    {
        AllReplyDate date = replyDateList.Find(x => x.comment1Bean.replyId == replyID);
        // Adds count to the stored value rather than replacing it, so passing -1 decrements it;
        // throws if no row has this id.
        date.curSubCount += count;
    }


    public void Init(List<AllReplyDate> list)
    {
        if (replyDateList == null)
        {
            replyDateList = new List<AllReplyDate>();
        }
        // Keeps the caller's list object itself, so changes from SplitDate or SetCurSubCount show
        // in that list until Add3Date replaces it with a sorted copy.
        replyDateList = list;

    }
    public void Clean()
    {
        // After this, GetCurSubCount returns 0, and the other lookups need SplitDate or Init to
        // run again.
        replyDateList = null;
    }
}
