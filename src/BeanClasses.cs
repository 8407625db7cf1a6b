/*
 * Holds the data shapes the client sends to its server and reads back. By the naming used here,
 * types ending in Send carry requests, types ending in Back carry responses, and Bean types are
 * records nested in both. Nearly every class is public fields only, which field-based serializers
 * read and write by name, so renaming a field changes the data shape. There are two kinds of
 * logic. The Feed1Bean and Comment1Bean constructors split a colon-separated info string into a
 * WorksBean or a ReplyBean, decoding one text part from Base64 and falling back to the raw part.
 * CommunityBean and ChatBean expose properties that decode Base64 text fields into readable
 * strings.
 */
using System.Collections.Generic;
using System;
using System.Text;

/// <summary>
/// Request envelope: identity and session fields travel with a string in send that sets the request
/// kind, while face and weekly are spare string slots.
/// </summary>
[Serializable]
public class SendBean
{
    public int plat;         //平台类型0:Android 1:IOS
    public long userId;      //账号
    public string send;      //类型
    public string face;      //动作
    public string device;    //设备
    public string session;
    public string sessionId;
    public string version;   //版本
    public string weekly;    //预留
}

/// <summary>
/// Common response envelope. Its state codes decide whether the client keeps talking to the server,
/// and pieces carries id and count pairs of the same shape that RewardBean.flowers uses.
/// </summary>
[Serializable]
public class BackBean
{
    public string back;
    public int state;    //-2:封号 -1:card 0 or 1正常-1为踢线，弹出对话窗中断通讯，2为服务器没跑
    public long time;
    public long post;
    public long notice;
    public long feed;
    public int mail;
    public string apk;
    public string msg;   //服务器的一些通知
    public int type;     //msg type 0-服务器公告, 1-游戏内公告, 2-游戏外公告
    public string weekly;
    public int score;
    public string honor;     //风格展示
    public int flower;
    public List<FlowerPieceBean> pieces;
    public string community;
    public string order;
    public string pass;
}

/// <summary>
/// Id and count pair, shared by BackBean.pieces and RewardBean.flowers.
/// </summary>
[Serializable]
public class FlowerPieceBean
{
    public int id;
    public int count;
}

/// <summary>
/// One entry of FlowerListBack.flowers, and the flower that FlowerUpgradeBack returns.
/// </summary>
[Serializable]
public class FlowerBean
{
    public int id;
    public int star;
    public int piece;
    public int redpoint;
    public int pieceneed;
}

/// <summary>
/// Profile record reused across rankings, messages, members, votes and settlements. Any field a
/// given response leaves out keeps its default of 0 or null.
/// </summary>
[Serializable]
public class AccountBean
{
    public long userId;          //账号
    public long nutsId;          //加好友配对码
    public string fbId;          //facebookID
    public int exp;              //等级
    public int hot;              //人气
    public int rec;              //推荐
    public int works;            //上架日数
    public int stock;            //库存种类数
    public int score;            //评分
    public string head;          //头像字符串
    public string name;          //玩家名
    public int value;            //各种值
    public int fans;             //粉丝
    public int honor;            //风格
    public int following;        //关注人数
    public int frameId;         //头像框
}

/// <summary>
/// Per-player state returned as LoginInfoBack.user. Several long fields hold times or countdowns,
/// and only the comments say how each one is measured.
/// </summary>
[Serializable]
public class UserBean
{
    public long update;      //玩家领奖时，会携带这个时间及扣除玩家体力无需与服务器同步，服务器的参照时间设计为12小时之前，有优先扣除体力的判定
    public int exp;          //等级
    public int gold;
    public int diamond;
    public int power;
    public int badage;       //评价值
    public long card;        //代表VIP的时间
    public long sign;
    public string guide;     //新手引导相关，用来记录新手行为
    public string works;     //保存五天信息
    public long rech;        //充值提示 倒计时
    public long daily;       //每日礼物倒计时
    public long daily2;      //每日登录领奖时间戳，用于高点击率领取奖励
    public long story;       //按几秒算出下一次的剧情
    public string level;     //玩家关卡进度，一旦可领取其他活动奖励则不再处理这个字段
    public string dailyLog;  //每日礼物记录，用于case3078或其他跳过
    public int numC;         //轮换挑战赛领取记录
    public int numL;         //轮换牢梁领取记录
    public string session;
    public string order;
    public int action01;     //行动次数
    public string series;    //玩家是否有领取连续登录奖励
}

/// <summary>
/// Item id with a count, used as an array in WorksInfoSend, RewardBean, LoginInfoBack and
/// StockListBack.
/// </summary>
[Serializable]
public class StockBean
{
    public int id;           //商品ID
    public int count;
    public long time;        //入库时间 (毫米数)
}

/// <summary>
/// One submitted work. When Feed1Bean builds one from a colon string, it leaves stocks, stockList
/// and userScore at their defaults.
/// </summary>
[Serializable]
public class WorksBean
{
    public long worksId;     //针对单件作品的唯一ID
    public long userId;      //账号
    public long time;        //作品提交时间
    public int missionId;    //切片ID SlicingBean
    public int worth;        //该切片基础评分
    public int score;        //切片加成评分 与库存像素值
    public int type;         //用户状态 1-上架中 2-下架中 3-已上架 4-已删除
    public string text;      //心得
    public string stocks;    //用了哪些库存 格式形如“id:备注,id:备注”,开始的适用于作品suit里code的客户端转换
    public int badge;        //评级值 星奖 设计师评分 7-5三色星
    public StockBean[] stockList;
    public int userScore;
}

/// <summary>
/// Shared bundle of currencies and items. Responses hold it in add, del, level or reward fields, so
/// the field it sits in gives its role, gain or cost, rather than the numbers themselves.
/// </summary>
[Serializable]
public class RewardBean
{
    public int gold;
    public int diamond;
    public int power;
    public int badage;   //评价值
    public StockBean[] stocks;
    public int[] frame;      //头像框
    public FlowerPieceBean[] flowers;
    public int point;
    public int clover;
}

[Serializable]
public class MailWeeklyBack
{
    public long state;      //玩家当前领取阶段，0未生成1待机2可领取3已领取4已归档
    public List<AccountBean> accounts;
    public List<int> stars;
    public RewardBean reward;
}

/// <summary>
/// Raw feed entry as received. Its counters are copied as they are, and info is parsed only when a
/// Feed1Bean is built from it.
/// </summary>
[Serializable]
public class FeedBean
{
    public long worksId;     //已方便Josn解析
    public int like;         //赞的玩家数
    public int reply;        //评论数
    public int share;
    public int all;
    public int liked;        //已赞数
    public int good;
    public int bad;
    public string info;      //作品信息 形如 "worksId:uderId:time:taskId:worth:text:type:score:5:36515,324:有一个问题..."
}

/// <summary>
/// Client-side form of FeedBean, with info turned into a WorksBean and two status flags added.
/// </summary>
[Serializable]
public class Feed1Bean
{
    public long worksId;
    public int like;
    public int reply;
    public int share;
    public int all;
    public int liked;
    public int good;
    public int bad;
    public bool isSystem;       //是否系统观察
    public bool isClearing;     //是否进入结算状态
    public WorksBean works;

    /// <summary>
    /// Leaves works null and both flags false, for code that fills the fields itself.
    /// </summary>
    public Feed1Bean() { }

    /// <summary>
    /// Needs at least 8 colon-separated parts in info, because indexes 0 to 7 are read directly;
    /// fewer parts throw IndexOutOfRangeException. A null info throws NullReferenceException, and a
    /// non-numeric part at 0 to 4, 6 or 7 makes Parse throw FormatException. None of these are
    /// caught.
    /// </summary>
    public Feed1Bean(FeedBean bean)
    {
        string[] mInfos = bean.info.Split(':');
        string temp = "";
        // Part 5 is tried as Base64 holding UTF-8 text. FromBase64String throws on anything that
        // isn't valid Base64, and the catch then keeps the part as it stands. Plain text that
        // happens to be valid Base64 is decoded anyway.
        try
        {
            byte[] bytes = Convert.FromBase64String(mInfos[5]);
            temp = Encoding.UTF8.GetString(bytes);
        }
        catch
        {
            temp = mInfos[5];
        }
        // Index order is worksId, userId, time, missionId, worth, text, type, score, then an
        // optional badge.
        WorksBean fBean = new WorksBean
        {
            worksId = long.Parse(mInfos[0]),
            userId = long.Parse(mInfos[1]),
            time = long.Parse(mInfos[2]),
            missionId = int.Parse(mInfos[3]),
            worth = int.Parse(mInfos[4]),
            text = temp,
            type = int.Parse(mInfos[6]),
            score = int.Parse(mInfos[7]),
            badge = mInfos.Length >= 9 ? int.Parse(mInfos[8]) : 0
        };

        // Counters are copied one to one from the raw bean, and worksId comes from the bean rather
        // than from info part 0.
        worksId = bean.worksId;
        this.like = bean.like;
        this.reply = bean.reply;
        this.share = bean.share;
        this.all = bean.all;
        this.liked = bean.liked;
        this.good = bean.good;
        this.bad = bean.bad;
        works = fBean;

        // isClearing is not assigned, so it keeps its default of false.
        isSystem = false;
    }
}

/// <summary>
/// A single comment or reply. It appears both as the sub items of CommentBean and as the reply that
/// Comment1Bean builds from CommentBean.info.
/// </summary>
[Serializable]
public class ReplyBean
{
    public long replyId;
    public long worksId;
    public long parentId;
    public long userId;
    public long time;
    public string text;
    public string fbid;
    public string name;
    public string head;
    public int set;
    public int like;
    public int liked;
    public int frameId;
}

/// <summary>
/// Raw top-level comment: info packs the main reply's fields, and the text of each sub reply may
/// still be Base64.
/// </summary>
[Serializable]
public class CommentBean
{
    public long replyId;
    public int subs;
    public string info;
    public int like;
    public int liked;
    public ReplyBean[] sub;
    public int frameId;
}

/// <summary>
/// Parsed form of CommentBean, with the main reply split out and the sub reply texts decoded.
/// </summary>
[Serializable]
public class Comment1Bean
{
    public long replyId;
    public int subs;
    public int like;
    public int liked;
    public ReplyBean reply;
    public ReplyBean[] sub;

    public Comment1Bean() { }

    /// <summary>
    /// Needs at least 9 colon parts in info, since indexes 0 to 8 are read; parts 0 to 4 must parse
    /// as numbers. Parts 6 to 8 are taken as plain strings, and frameId comes from the bean rather
    /// than from info. On the built ReplyBean, set, like and liked stay 0, because like and liked
    /// are kept on Comment1Bean itself.
    /// </summary>
    public Comment1Bean(CommentBean bean)
    {
        string[] mInfos = bean.info.Split(':');
        string temp = "";
        try
        {
            byte[] bytes = Convert.FromBase64String(mInfos[5]);
            temp = Encoding.UTF8.GetString(bytes);
        }
        catch
        {
            temp = mInfos[5];
        }
        ReplyBean rBean = new ReplyBean
        {
            replyId = long.Parse(mInfos[0]),
            worksId = long.Parse(mInfos[1]),
            parentId = long.Parse(mInfos[2]),
            userId = long.Parse(mInfos[3]),
            time = long.Parse(mInfos[4]),
            text = temp,
            fbid = mInfos[6],
            name = mInfos[7],
            head = mInfos[8],
            frameId = bean.frameId
        };

        replyId = bean.replyId;
        subs = bean.subs;
        reply = rBean;
        like = bean.like;
        liked = bean.liked;

        // Each sub reply's text is decoded in place, so the CommentBean passed in is changed as
        // well. Building a second Comment1Bean from the same bean decodes again any text that
        // still parses as Base64.
        List<ReplyBean> list = new List<ReplyBean>();

        // A null sub array throws NullReferenceException, and an empty one yields an empty sub
        // array.
        for (int i = 0; i < bean.sub.Length; i++)
        {
            try
            {
                byte[] bytes = Convert.FromBase64String(bean.sub[i].text);
                bean.sub[i].text = Encoding.UTF8.GetString(bytes);
            }
            catch
            {
                //do nothing
            }
            // The same ReplyBean objects are added, so this sub and bean.sub share their items.
            list.Add(bean.sub[i]);
        }

        sub = list.ToArray();
    }
}

/// <summary>
/// Generic message record. Its comment says the meaning of the first four fields depends on type.
/// </summary>
[Serializable]
public class MsgBean
{
    public long valueId;      //下面4个看type
    public long time;
    public int count;
    public int type;
    public AccountBean user;
    public string[] ids;
    public string msg;
}

/// <summary>
/// One notice entry of NoticeListBack.msgs.
/// </summary>
[Serializable]
public class MsgNewBean
{
    public string sign;          //消息唯一ID
    public long time;            //消息产生时间
    public int type;             //消息类型0-新增玩家 1-点赞心得 2-留言作品 3-留言评论 4-回复留言
    public int state;            //阅读标记
    public int count;            //相关个数
    public string head;          //对话人物头像
    public string[] ids;         //相关玩家ID
    public string authorName;    //返信作者名字
    public int frameId;         //头像框
}

/// <summary>
/// Daily task counters with two claim markers, returned as LoginInfoBack.daily.
/// </summary>
[Serializable]
public class DailyBean
{
    public int jump;     //新手跳转
    public int design;   //设计作品
    public int used;     //作品被使用
    public int share;    //分享作品
    public int vote;     //为他人服务
    public int like;     //赞他人作品
    public int reply;    //作品留言
    public int state;    //领取标记
    public int state2;   //领取标记
}

/// <summary>
/// Login request carrying device info and account-link tokens.
/// </summary>
[Serializable]
public class LoginInfoSend
{
    public bool isFirst;             //是否自动
    public string otherId;           //账户唯一兑换码
    public string token;             //兑换码的原本
    public string ticket;            //Fb 的Token
    public string info;              //设备信息
    public string[] fbs;             //FBAppid
    public string fire;              //firebase push token
}

/// <summary>
/// Everything the client gets at login. The IsOpen and Flag fields are ints, not bools, so any
/// value the server sends passes through as it is.
/// </summary>
[Serializable]
public class LoginInfoBack
{
    public AccountBean account;
    public UserBean user;
    public DailyBean daily;
    public StockBean[] stocks;
    public long[] friends;           //I follow
    public long[] fbFriends;         //I following
    public string[] recs;            //哪些作品已被推荐
    public string[] items;           //商城物品上下架情况
    public string acts;              //活动开渠情况
    public string ctrls;             //游戏设置项开渠情况
    public string spes;              //特殊功能开渠情况
    public string lims;              //体验的权限情况
    public string rooms;             //摄影棚背景情况
    public int honorIsOpen;
    public int flowerIsOpen;
    public int communityIsOpen;
    public int actViewIsOpen;
    public int featuredActivityFlag;   //是否显示巡路活动首页图标，1：显示 0：不显示
    public long banEndTime;
    public string showView;     //用户显示活动
}

/// <summary>
/// Work submission: chosen stocks, bubbles and scores go up together in one request.
/// </summary>
[Serializable]
public class WorksInfoSend
{
    public int id;
    public int like;
    public int dislike;
    public int score;
    public int diamond;
    public int gold;
    public int type;       //0-副业 1-主业
    public string scene;
    public string text;
    public StockBean[] stocks;
    public BubbleBean[] bubbles;
    public int num;
}

/// <summary>
/// Result of a submission. add, del and level are separate RewardBeans, so the client applies each
/// one on its own.
/// </summary>
[Serializable]
public class WorksInfoBack
{
    public long worksId;     //返回算是对服务器的同步
    public long time;
    public int state;        //v2.8 作为提示使用 1-收费功能提示 2-履歴提示；
    public int exp;          //经验值涨幅
    public RewardBean add;   //计算出来的奖励
    public RewardBean del;   //扣除的奖励
    public RewardBean level;
    public string showView;     //用户显示活动
}

/// <summary>
/// Element of WorksInfoSend.bubbles, pairing an id with a type list and a furniture id.
/// </summary>
[Serializable]
public class BubbleBean
{
    public int id;
    public int[] typeList;
    public int furnitureId;
}

/// <summary>
/// Works and uses delivered as strings, for the client to parse itself.
/// </summary>
[Serializable]
public class WorksListBack
{
    public string[] works;
    public string[] useds;
}

/// <summary>
/// Generic request with one int and two strings, for requests that need no type of their own.
/// </summary>
[Serializable]
public class NormalInfoSend
{
    public int value;    //这个字段用于客户新添代码时不必修改这两个类
    public string msg;
    public string missionId;
}

/// <summary>
/// current and target are separate lists; nothing here ties their lengths together.
/// </summary>
[Serializable]
public class HonorDataBack
{
    public int honorId;
    public List<int> current;
    public List<int> target;
    public string exhibit;
    public string showView;     //用户显示活动
}

/// <summary>
/// Flower list with a wait value the client shows.
/// </summary>
[Serializable]
public class FlowerListBack
{
    public int wait;         //每周一更新
    public List<FlowerBean> flowers;
}

[Serializable]
public class FlowerCountdownBack
{
    public int state;        //0-不可进化 1-进化中
    public int wait;         //倒计时时长
}

[Serializable]
public class FlowerUpgradeBack
{
    public int state;        //0-已到达最高星 1-成功
    public FlowerBean flower;
    public RewardBean reward;
}

/// <summary>
/// Paged id list; index is sent back to fetch the next page.
/// </summary>
[Serializable]
public class IDListBack
{
    public string[] ids;     //可以都是6-12位
    public long index;       //下一页的下边
    public AccountBean[] accounts;
}

/// <summary>
/// Version check request; the comment shows the version string's format.
/// </summary>
[Serializable]
public class CheckInfoSend
{
    public string clientVes;     //版本 "5.6.8.8"
}

/// <summary>
/// Version check answer: update flags, download paths and toggles, plus the server state in type.
/// </summary>
[Serializable]
public class CheckInfoBack
{
    public bool bigUpdate;    //是否大版本有更新
    public bool mustUpdate;   //是否大版本强制更新
    public bool smallUpdate;  //是否有小版本更新
    public bool newPath;
    public string path;
    public string newVersion;
    public string apk;
    public int type;          //服务器状态（0正常、1项目结束、2维护、3限定版本）
    public bool enCDN;
    public bool enZIP;
    public bool enCHK;
}

/// <summary>
/// Purchase result; add and del report gain and cost separately.
/// </summary>
[Serializable]
public class BuyInfoBack
{
    public int state;        //0不足 1成功
    public RewardBean add;
    public RewardBean del;
}

/// <summary>
/// Generic result used by many requests, with a long state, a reward and a free extra string.
/// </summary>
[Serializable]
public class NormalInfoBack
{
    public long state;       //未开始、终了返回为-1、成功返回为1
    public RewardBean reward;
    public string extra;
    public string showView;     //用户显示活动
}

/// <summary>
/// A work offered for voting, with its author and the vote counts.
/// </summary>
[Serializable]
public class VoteWorksBack
{
    public WorksBean works;  //如果作品确认画出来
    public AccountBean user;
    public int type;         //转换用code 0-作品审查 1-人气排行
    public int like;
    public int dislike;
}

/// <summary>
/// feeds and recs hold raw FeedBean entries, and each needs the Feed1Bean constructor to parse its
/// info.
/// </summary>
[Serializable]
public class FeedListBack
{
    public int index;
    public FeedBean[] feeds;
    public AccountBean[] accounts;
    public FeedBean[] recs;      //推荐
}

/// <summary>
/// One mail. reward is a string here rather than a RewardBean.
/// </summary>
[Serializable]
public class MailBean
{
    public int mailId;       //public mail code list是查询用的,看[ForArchiveSearch]
    public long time;
    public int type;         //-1-未知信 0-邮件 1-解约魔法师 2-改名
    public int state;        //邮件未读或已领取 0 未读 1已读未领 2已读已领 3已归档
    public int offset;       //周活动时代表用户领取的排名
    public string reward;
    public string title;     //活动开始的title是_[Title,仅展示活动类信件
    public string value;     //活动开始的value是_[Reward 仅展示活动类信件
    public string path;      //活动开始的path是活动图标
    public string text;      //可以写文字 提示活动内容;
}

/// <summary>
/// Mailbox listing.
/// </summary>
[Serializable]
public class MailListBack
{
    public MailBean[] mails;
}

/// <summary>
/// Reply request: type picks which id fields apply, from a comment on a work to a reply within a
/// thread.
/// </summary>
[Serializable]
public class ReplyInfoSend
{
    public long worksId;
    public long replyId;
    public long authorId;    //回复-留言作者
    public long subId;       //回复-回复留言
    public long subAuthorId; //回复-楼中楼
    public int type;         //0-评论 1-回复  2-楼中楼
    public string text;
    public AccountBean user;
}

/// <summary>
/// Weekly settlement with its reward, the related work, the feeds and the accounts.
/// </summary>
[Serializable]
public class MailSettleBack
{
    public long state;       //玩家当前领取阶段，0未生成1待机2可领取3已领取4已归档
    public RewardBean reward;
    public WorksBean works;
    public List<FeedBean> feeds;
    public List<AccountBean> accounts;
}

/// <summary>
/// Every ranking list in one response, each an array of AccountBean.
/// </summary>
[Serializable]
public class RankListBack
{
    public AccountBean[] month;      //Month Star 本月星数
    public AccountBean[] hot;       //Hot
    public AccountBean[] exp;       //Exp
    public AccountBean[] score;     //Score
    public AccountBean[] weeklyStar;    //周星数
    public AccountBean[] fiveStar;      //五星作品
    public AccountBean[] friends;       //好友星数
    public AccountBean[] weeklyExp;     //周经验
}

/// <summary>
/// Page of comments with the feed it belongs to; comment is the single one the request was aimed
/// at.
/// </summary>
[Serializable]
public class ReplyListBack
{
    public int index;
    public FeedBean feed;    //如果没有说明作品已出系统
    public CommentBean comment;
    public CommentBean[] comments;
}

[Serializable]
public class StockListBack
{
    public StockBean[] stocks;
}

/// <summary>
/// Generic list request: one int with a list of string ids.
/// </summary>
[Serializable]
public class NormalListSend
{
    public int value;
    public List<string> ids;
}

[Serializable]
public class AccountListBack
{
    public List<AccountBean> users;
}

/// <summary>
/// last is the time mark the client keeps for its next notice request.
/// </summary>
[Serializable]
public class NoticeListBack
{
    public long last;        //上一次消息返回的时间戳
    public MsgNewBean[] msgs;
}

/// <summary>
/// Result of acting on a notice, carrying the related feed, account and comments.
/// </summary>
[Serializable]
public class NoticeEditBack
{
    public long replyId;//0若是点赞或观察
    public int num;
    public FeedBean feed;//观察时变成作品发现或关闭
    public AccountBean account;
    public CommentBean comment;
    public CommentBean[] comments;
}

/// <summary>
/// One announcement; type picks how it is shown.
/// </summary>
[Serializable]
public class PostBean
{
    public int postId;       //返回公告ID
    public int type;         //返回公告类型 0-公告 1-横幅 2-跑马灯
    public long start;       //返回开放时间 精确到秒
    public long offset;      //返回消失时间 精确到秒
    public string title;     //返回公告标题
    public string text;      //返回内容
}

/// <summary>
/// Announcement list; last starts at -1 when the object is made with new, and a response that sets
/// it replaces that value.
/// </summary>
[Serializable]
public class PostListBack
{
	public PostBean post;      //最新的公告，若无，传空
	public List<PostBean> posts;
	public long last = -1;     //新公告返回最大的时间戳,未传进时的初始值为0,传了没有更新时间戳
}

/// <summary>
/// Bug or feedback report with image file names.
/// </summary>
[Serializable]
public class ReportBean
{
    public int type;		//1.Bugs and problems  2.Suggestions and feedback
    public string device;	//设备信息
    public string name;		//署名
    public string info;		//描述
    public string[] imagefiles;
}

/// <summary>
/// Wraps a report with its id for sending.
/// </summary>
[Serializable]
public class ReportMailSend
{
    public int reportId;
    public ReportBean reportBean;
}

/// <summary>
/// Total count inside FbFriends. The underscore field names here and in FbInfo must match the
/// incoming keys exactly.
/// </summary>
[Serializable]
public class FbSummary
{
    public int total_count;
}

[Serializable]
public class FbData
{
    public string name;
    public string id;
}

/// <summary>
/// Friends block: a data array of name and id pairs plus a summary.
/// </summary>
[Serializable]
public class FbFriends
{
    public FbData[] data;

    public FbSummary summary;
}

/// <summary>
/// Profile answer with nested friends; first_name and last_name keep underscore names for the same
/// key matching.
/// </summary>
[Serializable]
public class FbInfo
{
    public string id;
    public string name;
    public FbFriends friends;
    public string first_name;
    public string last_name;
}

/// <summary>
/// Article post with title, content and image file names; the answer returns the new article id.
/// </summary>
[Serializable]
public class ArticleInfoSend
{
    public string title;
    public string content;
    public string[] imagefiles;
}

[Serializable]
public class ArticleInfoBack
{
    public long articleId;
}

/// <summary>
/// One question: options applies only to the types named in the comment.
/// </summary>
[Serializable]
public class QuestionBean
{
    public string questionId;//问题编号
    public int type;//0:问答题,1:判断题,2:选择题,3:多选题
    public string text;//问题描述
    public string question;//访问地址
    public string[] options;//当type等于2或3的时候有值
}

/// <summary>
/// Answer request: answerText or answerList is used, depending on type.
/// </summary>
[Serializable]
public class AnswerQuestionSend
{
    public string questionId;//问题编号
    public int type;//0:问答题,1:判断题,2:选择题,3:多选题
    public string answerText;//问答题的回答内容
    public string[] answerList;//选择题或多选题时的回答列表
}

/// <summary>
/// Answer result with a code and an error text.
/// </summary>
[Serializable]
public class AnswerQuestionBack
{
    public long resultCode;//返回码 问题不存在为-1  答题失败为0  答题成功为1
    public string resultMsg;//返回错误时的具体原因
}

/// <summary>
/// Group record. name and affiche arrive Base64-encoded, and the two properties below decode them
/// for display.
/// </summary>
[Serializable]
public class CommunityBean
{
    public long communityId; // 帮会ID
    public string name; // 帮会名称
    public string affiche; // 帮会公告
    public int tarNum; // 目标人数
    public int curNum; // 当前人数
    public int applyLevel; // 帮会入驻等级
    public int auditState;//入会审核状态
    public int applyState;//帮会申请状态
    public AccountBean proprieter; // 帮会会长
    private string communityName; //帮会名称
    private string communityAffiche; //帮会公告

    public string CommunityName
    {
        // Decodes name on the first read and caches it. Because the cache check is IsNullOrEmpty,
        // a name that decodes to an empty string is decoded again on every read. A null name or
        // non-Base64 text throws, and unlike the parsing constructors nothing catches it. Changing
        // name after the first read leaves the old cached text in place.
        get
        {
            if (string.IsNullOrEmpty(communityName))
            {
                byte[] bytes = Convert.FromBase64String(name);
                communityName = Encoding.UTF8.GetString(bytes);
            }
            return communityName;
        }
        // A non-empty value set here is returned from then on without decoding name, while setting
        // null or empty makes the next read decode name again.
        set
        {
            communityName = value;
        }
    }

    public string CommunityAffiche
    {
        // Works like CommunityName, but for affiche.
        get
        {
            if (string.IsNullOrEmpty(communityAffiche))
            {
                byte[] bytes = Convert.FromBase64String(affiche);
                communityAffiche = Encoding.UTF8.GetString(bytes);
            }
            return communityAffiche;
        }
        set
        {
            communityAffiche = value;
        }
    }
}

/// <summary>
/// One chat line; text arrives Base64-encoded and ChatText gives the decoded form.
/// </summary>
[Serializable]
public class ChatBean
{
    public long chatId;//聊天ID
    public long communityId;//帮会ID
    public long userId; //玩家ID
    public long time;//时间戳
    public string text;//聊天内容
    private string chatText;//聊天内容文本
    public string fbid;                     //FbId
    public string name;                     //玩家名
    public string head;                     //头像字符串
    public int frameId;                    //头像框
    public string ChatText
    {
        // Decodes text again on every read, with no cache check, and stores the result in
        // chatText. A null or non-Base64 text throws.
        get
        {
            byte[] bytes = Convert.FromBase64String(text);
            chatText = Encoding.UTF8.GetString(bytes);
            return chatText;
        }
        set
        {
            chatText = value;
        }
    }
}//end of class

/// <summary>
/// One member in a list, with a job code and a last-speaker marker.
/// </summary>
[Serializable]
public class MemberBean
{
    public AccountBean account;//账号信息类，只用到里面的玩家ID和玩家名，玩家心情暂时没有用到 玩家等级等没有值
    public long last;//是否最后发言成员，由服务器取出最后发言的玩家序号
    public int job;//担任职务 0成员 1帮主 2小主
}//end of class

/// <summary>
/// List of group records; read their text through CommunityName and CommunityAffiche.
/// </summary>
[Serializable]
public class CommunityListBack
{
    public CommunityBean[] communitys;
}

/// <summary>
/// Create request; name and affiche are sent as given here.
/// </summary>
[Serializable]
public class CommunityInfoSend
{
    public string name; // 帮会名称
    public string affiche; // 帮会公告
    public int applyLevel; //帮会入驻等级
    public int auditState;//入会审核状态
}

/// <summary>
/// Create result; del is what creating the group cost.
/// </summary>
[Serializable]
public class CommunityCreateBack
{
    public int state;//0是没有战勋 1是申请中 2创建成功 3创建失败
    public CommunityBean communityBean;
    public RewardBean del;
}

/// <summary>
/// Group page: the player's job, the group and its recent chats.
/// </summary>
[Serializable]
public class CommunityInfoBack
{
    public int job; //玩家的职务
    public CommunityBean communityBean;
    public ChatBean[] chats;
}

/// <summary>
/// Chat request: type picks between reading the board and posting, and last is the newest chat id
/// already held.
/// </summary>
[Serializable]
public class ChatInfoSend
{
    public int type;        //0帮会讨论板 1发言
    public long communityId;    //帮会Id（去取帮会讨论板）
    public long last;           //最后一个聊天ID
    public string text;         //聊天内容
    public AccountBean user;    //账号信息
}

/// <summary>
/// Chat answer; newChats tells whether chats holds anything new.
/// </summary>
[Serializable]
public class ChatInfoBack
{
    public int state;   //点击状态 0失败 1成功
    public bool newChats; //true 有新消息 false 无新信息
    public ChatBean[] chats;
    public string showView;     //用户显示活动
}

/// <summary>
/// Page of members with the total member count.
/// </summary>
[Serializable]
public class MemberListBack
{
    public MemberBean[] members; //成员列表
    public int count;//成员总数
}//end of class

/// <summary>
/// Join result with the time the player last left a group.
/// </summary>
public class CommunityJoinBack
{
    public long state;//状态
    public long lastExit;//脱离帮会 时间戳
}//end of class

/// <summary>
/// Profile history totals, with the most used stocks and most liked works as strings.
/// </summary>
[Serializable]
public class ResumeBean
{
    public long registerTime;   //注册时间
    public long lifeTime;   //身份持续时间
    public int totalWorkCount;  //總投稿数
    public int star5WorkCount;  //留下5星的投稿数
    public int star4WorkCount;  //留下4星的投稿数
    public int star5WorkBlock;  //累積5星的投稿数（五色星）
    public int topWorkCount;    //被流行的投稿数（排行100位以内）
    public int usedStockCount;  //被使用的库存数
    public List<string> mostUsedStocks; //最受欢迎库存
    public int fansCount;   //ファン数
    public int totalLiked;  //収到的总赞数
    public int totalReply;  //収到的评论数
    public List<string> mostLikedWorks; //最受欢迎投稿
}

/// <summary>
/// Pass progress; state1 and state2 hold claim states for the free and paid tiers.
/// </summary>
[Serializable]
public class PassInfoBack
{
    public int clover;
    public int point;
    public bool unlock;
    public List<int> state1;//免费档位领取状态
    public List<int> state2;//进阶档位领取状态
}

/// <summary>
/// Task progress; missionPro holds strings while seasonPro holds ints.
/// </summary>
[Serializable]
public class PassTaskBack
{
    public List<string> missionPro; //连续登录天数，任务完成次数 ×5,设计作品数，主线剧情完成数,巅峰挑战成功次数
    public List<int> seasonPro; //周任务
}

/// <summary>
/// Progress values, in the order the comment lists them.
/// </summary>
[Serializable]
public class PassCashBack
{
    public List<int> cashPro; // 任务 竞技场 每周星数 排行榜的进度
}

/// <summary>
/// Pass ranking accounts with the player's own point.
/// </summary>
[Serializable]
public class PassRankBack
{
    public List<AccountBean> accounts;
    public int point;
}
