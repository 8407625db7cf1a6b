using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// The followers list of a player (null account: the player's own), paged through info_ids.
/// </summary>
[Hotfix(HotfixFlag.Stateless), ReflectionUse]
public class FollowerUI : UILoopPlus<AccountBean>
{
    /// <summary>
    /// info_ids value of a player's followers; msg is "userId:index".
    /// </summary>
    const int FollowerListValue = 3;

    public RectTransform parentRt;
    public FollowerCell cellGo;
    public Text txtTitle;

    private long userId, index;
    private int fansCount, lastNum;
    private List<AccountBean> AccountList;
    private Action<int> callback;
    private Vector2 position;

    /// <summary>
    /// The callback gets the number of followers loaded so far after each page.
    /// </summary>
    public void Init(AccountBean account, Action<int> callback)
    {
        userId = account != null ? account.userId : PlayerData.Instance.UserId;
        fansCount = account != null ? account.fans : PlayerData.Instance.Fans;
        this.callback = callback;
        index = 0;
        AccountList = null;
        lastNum = fansCount;
        InitTitle();
        FollowerListSend();
    }

    /// <summary>
    /// Restores a list saved by SavePanelDate, one frame later so the layout exists first.
    /// </summary>
    public void Init(Vector2 position, long index, int fansCount, List<AccountBean> AccountList)
    {
        this.position = position;
        this.index = index;
        this.fansCount = fansCount;
        this.AccountList = AccountList;
        lastNum = fansCount - AccountList.Count;
        InitTitle();
        StartCoroutine(updateOneFrame());
    }

    IEnumerator updateOneFrame()
    {
        yield return new WaitForEndOfFrame();
        InitUILoop(AccountList);
        ContentRt.anchoredPosition = position;
        MainUI.loadFlag = true;
    }

    void InitTitle()
    {
        txtTitle.text = $"{fansCount:N0} {((fansCount <= 1) ? TextContentMeta.GetText(11354) : TextContentMeta.GetText(11355))}";
    }

    public void Clean()
    {
        CleanCell();
    }

    private void FollowerListSend()
    {
        NormalInfoSend send = new NormalInfoSend() { value = FollowerListValue, msg = string.Format("{0}:{1}", userId, index) };
        NetWork.Instance.NetWortRequest("info_ids", JsonUtility.ToJson(send), FollowerListBack);
    }

    void FollowerListBack(BackBean bean)
    {
        IDListBack back = JsonUtility.FromJson<IDListBack>(bean.back);
        // The server's index is the cursor of the next page.
        index = back.index;
        if (AccountList == null)
        {
            AccountList = back.accounts.ToList();
            InitUILoop(AccountList);
        }
        else
        {
            AccountList.AddRange(back.accounts);
        }
        callback?.Invoke(AccountList.Count);
        lastNum -= back.accounts.Length;
        DataCache.Instance.SetPlayerList(back.accounts.ToList());
    }

    void SavePanelDate()
    {
        FollowerPanelDate date = new FollowerPanelDate();
        date.index = index;
        date.fansCount = fansCount;
        date.AccountList = GlobalTools.DeepCopy(AccountList);
        MainUI.Instance.RecordPanelDate(GetType(), ContentRt.anchoredPosition, date);
        Clean();
    }

    protected override RectTransform CreateCellFunc(AccountBean cellData, RectTransform parentRt, RectTransform lowCellRt)
    {
        RectTransform rect;
        if (lowCellRt == null)
        {
            rect = Instantiate(cellGo, this.parentRt).GetComponent<RectTransform>();
        }
        else
        {
            rect = lowCellRt;
            rect.SetParent(this.parentRt);
        }
        rect.GetComponent<FollowerCell>().Init(cellData, SavePanelDate);
        return rect;
    }

    protected override void CleanCellFunc(RectTransform parentRt)
    {
        List<GameObject> goList = new List<GameObject>();
        foreach (RectTransform item in this.parentRt)
        {
            goList.Add(item.gameObject);
        }
        for (int i = 0; i < goList.Count; i++)
        {
            Destroy(goList[i]);
        }
    }

    /// <summary>
    /// More pages are asked for only while the server gives a cursor and followers remain.
    /// </summary>
    protected override void AddCellFunc(List<AccountBean> cellList)
    {
        if (index > 0 && lastNum > 0)
        {
            AccountList = cellList;
            FollowerListSend();
        }
    }

    private void Update()
    {
        BaseUpdate();
    }
}
