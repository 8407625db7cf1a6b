/*
 * Holds a Type, a Vector2 and one data object per panel in a single lazily created shared
 * instance; the nested classes are plain field holders with no behavior of their own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using XLua;

[Hotfix]
[Serializable]
[ReflectionUse]
public class SocialData
{
    static SocialData instance;
    public static SocialData Instance
    {
        get
        {
            // Created on first access and reused after; nothing here clears it, so values persist
            // until overwritten.
            if (instance == null)
            {
                instance = new SocialData();
            }
            return instance;
        }
    }

    public Type panelType;
    public Vector2 leavePosition;

    /// <summary>
    /// Each panel field starts null and must be assigned before its members are read.
    /// </summary>
    public BlogPanelDate blogDate;
    public BlogWorksDate blogWorkDate;
    public CommentPanelDate commentDate;
    public Comment2PanelDate comment2Date;
    public LikePanelDate likeDate;
    public SharePanelDate shareDate;
    public FollowerPanelDate followerDate;
}

[Serializable]
public class BlogPanelDate
{
    public List<Feed1Bean> feedList;
    public AccountBean account;
    public ResumeBean resumeBean;
    public int worksType;
    public bool isResumeOpen;
}

[SerializeField]
public class BlogWorksDate
{
    public AccountBean account;
}

[Serializable]
public class CommentPanelDate
{
    public bool init;
    public long point;
    public bool isArticle;
    public Feed1Bean feed;
    public AccountBean account;
    public Comment1Bean reply;
    public List<AllReplyDate> replyList;
}


[Serializable]
public class Comment2PanelDate
{
    public bool init;
    public long worksID;
    public string txt;
    public Feed1Bean feed;
    public Comment1Bean comment;
    public Action<List<Comment1Bean>> callback;
    public List<Comment1Bean> replyList;
}


[Serializable]
public class LikePanelDate
{
    public int count;
    public long worksID;
    public long index;
    public List<AccountBean> AccountList;
}

[Serializable]
public class SharePanelDate
{
    public int count;
    public long worksID;
    public long index;
    public List<AccountBean> AccountList;
}

[Serializable]
public class FollowerPanelDate
{
    public long index;
    public int fansCount;
    public List<AccountBean> AccountList;
}
