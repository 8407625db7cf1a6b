/*
 * Shows one player's works in a recycling scroll list. Init clears the cells and asks DataCache
 * for the first page of works of the given type for UserId, and AddCellFunc appends later pages
 * when the loop asks for more. Both paths sort newest first. A cell is reused when the loop hands
 * one back, otherwise cloned from cellGo. Each cell gets SavePanelDate so MainUI can later restore
 * the account and scroll position.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XLua;

/// <summary>
/// A works list of one player (null account: the player's own), the plainer sibling of
/// DesignBlogUI; MainUI refills it when the player comes back to it.
/// </summary>
[ReflectionUse]
[Hotfix(HotfixFlag.Stateless)]
public class DesignWorkUI : UILoopPlus<Feed1Bean>
{
    public GameObject cellGo;
    public RectTransform parentRt;
    AccountBean account;
    int worksType;

    /// <summary>
    /// A null account falls back to the signed-in player's id.
    /// </summary>
    long UserId
    {
        get { return account != null ? account.userId : PlayerData.Instance.UserId; }
    }

    public void Init(AccountBean account, int worksType)
    {
        this.account = account;
        this.worksType = worksType;
        CleanCell();
        DataCache.Instance.LoadWorkList(UserId, InitFeedList, worksType, false);
    }

    void InitFeedList(IEnumerable<Feed1Bean> beans)
    {
        // Newest works first.
        InitUILoop(beans.OrderBy(bean => -bean.works.time).ToList());
        MainUI.loadFlag = true;
    }

    /// <summary>
    /// Recorded when a cell leaves for another panel, so going back refills this list.
    /// </summary>
    void SavePanelDate()
    {
        BlogWorksDate date = new BlogWorksDate();
        // A null account stays null, so restoring shows the player's own works again.
        date.account = account != null ? GlobalTools.DeepCopy(account) : null;
        MainUI.Instance.RecordPanelDate(GetType(), ContentRt.anchoredPosition, date);
    }

    protected override RectTransform CreateCellFunc(Feed1Bean cellData, RectTransform parentRt, RectTransform lowCellRt)
    {
        RectTransform rt;
        if (lowCellRt == null)
        {
            rt = Instantiate(cellGo, this.parentRt).GetComponent<RectTransform>();
        }
        else
        {
            // A reused cell is moved under parentRt before it is filled with the new data.
            rt = lowCellRt;
            rt.SetParent(this.parentRt);
        }
        rt.GetComponent<NewsCell>().Init(cellData, account, false, SavePanelDate);
        return rt;
    }

    protected override void CleanCellFunc(RectTransform parentRt)
    {
        // Children are gathered into a list first, so the transform is not walked while it is
        // being changed.
        List<GameObject> dies = new List<GameObject>();
        foreach (RectTransform item in this.parentRt)
        {
            dies.Add(item.gameObject);
        }
        for (int i = 0; i < dies.Count; i++)
        {
            Destroy(dies[i]);
        }
    }

    protected override void AddCellFunc(List<Feed1Bean> cellList)
    {
        // A page is appended straight into the loop's cellList; a null reply adds nothing.
        DataCache.Instance.NextWorkList(UserId, beans =>
        {
            if (beans != null)
            {
                cellList.AddRange(beans.OrderBy(bean => -bean.works.time));
            }
        }, worksType);
    }

    private void Update()
    {
        BaseUpdate();
    }
}
