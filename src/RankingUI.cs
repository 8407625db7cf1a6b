/*
 * Fills a ranking screen with six top-ten lists from one "rank_page" request and shows the
 * countdown of the current weekly period. Init sends the request on each call until a response has
 * set haveInit. The response sorts the friends and passes each list to InitList with its parent
 * index from 0 to 5. The full friendList is kept so that button 4 can open the full ranking panel
 * with it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class RankingUI : MonoBehaviour
{
	[SerializeField] List<RectTransform> parentList;
	[SerializeField] RectTransform content;
	[SerializeField] Text timeTxt;
	[SerializeField] GameObject loadingGo;

	public bool haveInit;

	List<AccountBean> friendList;

	WeeklyMeta weeklyMeta;

	private void Awake()
	{
		InitRate();
	}

	void InitRate()
	{
		// When the adaptation rate is exactly 1, the parents are enlarged by 7 percent on x and y.
		// Any other rate resets them to unit scale.
		if (RateAdaptation.Instance.Rate == 1)
		{
			for (int i = 0; i < parentList.Count; i++)
			{
				parentList[i].localScale = new Vector3(1.07f, 1.07f, 1f);
			}
		}
		else
		{
			for (int i = 0; i < parentList.Count; i++)
			{
				parentList[i].localScale = new Vector3(1f, 1f, 1f);
			}
		}
	}

	public void Init()
	{
		// The loading object stays visible until the request callback hides it. When haveInit is
		// already true, it is hidden at once below.
		loadingGo.SetActive(true);
		content.anchoredPosition = new Vector2(content.anchoredPosition.x, 0);
		if (!haveInit)
		{
			NetWork.Instance.NetWortRequest("rank_page",
			JsonUtility.ToJson(new NormalInfoSend() { value = (int)RankType.NormalType }),
			(x) =>
			{
				RankListBack rankListBack = JsonUtility.FromJson<RankListBack>(x.back);
				// Friends are ordered by score, then exp, then works, all descending, with the
				// lower userId first on a full tie. A missing friends array gives an empty list.
				friendList = rankListBack.friends != null ? new List<AccountBean>(rankListBack.friends.OrderByDescending(current => current.score)
				.ThenByDescending(current => current.exp)
				.ThenByDescending(current => current.works)
				.ThenBy(current => current.userId)) : new List<AccountBean>();
				InitList(new List<AccountBean>(rankListBack.exp), 0);
				InitList(new List<AccountBean>(rankListBack.score), 1);
				InitList(new List<AccountBean>(rankListBack.weeklyStar), 2);
				InitList(new List<AccountBean>(rankListBack.fiveStar), 3);
				// Only the first ten friends are shown here; with 4 friends, GetRange(0, 4) takes
				// them all.
				InitList(friendList.GetRange(0, Mathf.Min(friendList.Count, 10)), 4);
				InitList(new List<AccountBean>(rankListBack.weeklyExp), 5);
				haveInit = true;
				loadingGo.SetActive(false);
			});
		}
		if (haveInit)
		{
			loadingGo.SetActive(false);
		}		
		List<WeeklyMeta> weeklyMetalist = new List<WeeklyMeta>(WeeklyMeta.GetAll());
		// The first period whose IsWeeklyNow is true supplies the countdown. If none matches, the
		// text keeps its previous value.
		foreach (WeeklyMeta item in weeklyMetalist)
		{
			if (item.IsWeeklyNow())
			{
				timeTxt.text = GlobalTools.CountDown(item.GetMissionTimeRemaining());
				break;
			}
		}		
	}

	/// <summary>
	/// Rows are the children from index 2 onward, and the parent's last child is shown only for ten
	/// or more entries. For 7 entries, the rows at children 9, 10 and 11 are hidden and the first
	/// seven are filled by RankingRect.InitRect.
	/// </summary>
	void InitList(List<AccountBean> useList, int parentIndex)
	{
		if (useList.Count < 10)
		{
			parentList[parentIndex].GetChild(parentList[parentIndex].childCount - 1).gameObject.SetActive(false);
		}
		else
		{
			parentList[parentIndex].GetChild(parentList[parentIndex].childCount - 1).gameObject.SetActive(true);
		}
		for (int i = useList.Count; i < 10; i++)
		{
			parentList[parentIndex].GetChild(i + 2).gameObject.SetActive(false);
		}
		for (int i = 0; i < useList.Count; i++)
		{
			parentList[parentIndex].GetChild(i + 2).GetComponent<RankingRect>().InitRect(useList[i], i, parentIndex);
		}
	}

	public void ShowButtonFunc(int buttonIndex)
	{
		MusicTool.Instance.PlaySound();
		if (buttonIndex == 4)
		{
			MainUI.Instance.ShowPanel<AllRankingPanelScr>().Init(buttonIndex, friendList);
		}
		else
		{
			MainUI.Instance.ShowPanel<AllRankingPanelScr>().Init(buttonIndex, null);
		}
	}

	public void DescriptButton(int buttonIndex)
	{
		MusicTool.Instance.PlaySound();
		// Indexes 1 to 6 each open their own popup pair; any other index only plays the click
		// sound.
		if (buttonIndex == 1)
		{
			CommonPopupMgr.Instance.ShowPopup(11104, 13160);
		}
		else if (buttonIndex == 2)
		{
			CommonPopupMgr.Instance.ShowPopup(11253, 13161);
		}
		else if (buttonIndex == 3)
		{
			CommonPopupMgr.Instance.ShowPopup(11254, 13162);
		}
		else if (buttonIndex == 4)
		{
			CommonPopupMgr.Instance.ShowPopup(11105, 13163);
		}
		else if (buttonIndex == 5)
		{
			CommonPopupMgr.Instance.ShowPopup(11106, 13164);
		}
		else if (buttonIndex == 6)
		{
			CommonPopupMgr.Instance.ShowPopup(11255, 13165);
		}
	}
    /// <summary>
    /// facebook邀请好友
    /// </summary>
	public void FBInviteButton()
    {
		MusicTool.Instance.PlaySound();
		ZalreVexAndriodMgr.Instance.FacebookInvite();
	}
	public void Clean()
	{
	}

	public void ToTop()
	{
	}
}
