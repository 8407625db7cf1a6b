/*
 * Turns a reply ID into a scroll offset or row index in a comment list. It finds the reply, then
 * sums the per-row heights from the list start through that row using GetDistance. Instance
 * creates one shared object lazily.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;
using DG.Tweening;
[Hotfix]
[XLua.ReflectionUse]
public class CommentTool 
{
    private static CommentTool instance = null;

    public static CommentTool Instance
    {
        get
        {
            //单例使用new创建，使代码与HotFix方式兼容
            if (instance == null)
            {
                instance = new CommentTool();
            }
            return instance;
        }
    }

    public float Find2Position(long replyID, float topHeight, List<AllReplyDate> replyList, List<float> heightList)
    {
        float sumHeight = 0;
        int index = replyList.FindIndex(x => x.levelReply == 2 && x.comment1Bean.replyId == replyID);
        var replyCell = replyList.Find(x => x.levelReply == 2 && x.comment1Bean.replyId == replyID);
        if (index != -1)
        {
            // Moves the index on by the number of sub-replies, so the sum ends that many rows
            // further down; e.g. index 4 with 3 subs sums rows 0 through 7.
            index += replyCell.comment1Bean.sub.Length;
            sumHeight = GetDistance(index, heightList) + topHeight-840;
        }
        else
        {
            sumHeight =0;
        }
        return sumHeight;
    }

    public float Find3Position(long replyID, float topHeight, List<Comment1Bean> replyList, List<float> heightList)
    {
        var index = replyList.FindIndex(x => x.reply.replyId == replyID);
        var replyCell = replyList.Find(x => x.reply.replyId == replyID);
        // A missing ID gives index -1 and a zero sum, so the result is topHeight-840, clamped at
        // 0; e.g. heights 100 and 200, index 1, topHeight 1000 gives 300+1000-840 = 460.
        float sumHeight = GetDistance(index, heightList)+topHeight-840;
        if(sumHeight < 0)
        {
            return 0;
        }
        return sumHeight;
    }

    public int Target2Index(long replyID, List<AllReplyDate> replyList)
    {
        var index = replyList.FindIndex(x => x.levelReply == 2 && x.comment1Bean.replyId == replyID);
        if (index == -1)
        {
            // A miss maps to row 0, so callers cannot tell it from a match on the first row.
            return 0;
        }
        return index;
    }

    public int Target3Index(long replyID, List<Comment1Bean> replyList)
    {
        var index = replyList.FindIndex(x => x.reply.replyId == replyID);
        if (index == -1)
        {
            return 0;
        }
        return index;
    }

    //计算回复距离
    private float GetDistance(int index, List<float> heightList)
    {
        float tempHeight = 0;
        // Sums rows 0 through index inclusive; an index past the end stops at the last height, and
        // a negative index sums nothing.
        for (int i = 0; i <= index && i < heightList.Count; i++)
        {
            tempHeight += heightList[i];
        }
        return tempHeight;
    }
}
