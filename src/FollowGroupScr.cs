/*
 * Shows an account row for each ID in PlayerData's social-network and friend lists, drawn by the
 * UILoopPlus base. Init fetches accounts from the server with info_user on its first call and from
 * DataCache afterwards, then hands allInfoList to InitUILoop. The base calls CreateCellFunc for
 * each row and is driven every frame by Update.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class FollowGroupScr:UILoopPlus<AccountBean>{
	[SerializeField] GameObject noFriendIcon;
	[SerializeField] RectTransform content;
	[SerializeField] GameObject prefab;
	[SerializeField] GameObject addFBButton;
	[SerializeField] GameObject loadingGo;
	/// <summary>
	/// Set after the first Init, even when there were no IDs, so any later Init reads only
	/// DataCache and skips IDs it has not cached.
	/// </summary>
	bool haveInit=false;
	List<AccountBean> allInfoList=new List<AccountBean>();
	public void Init(){
		loadingGo.SetActive(true);
		noFriendIcon.SetActive(false);
		addFBButton.SetActive(false);
		// The count is taken up front because DestroyImmediate removes each child at once, so
		// index 0 is always the next one.
		int cc=content.childCount;
		for(int i=0;i<cc;i++){
			GameObject.DestroyImmediate(content.GetChild(0).gameObject);
		}
		if(PlayerData.Instance.fbIDList.Count==0&&PlayerData.Instance.friendsIDList.Count==0){//无人可以加
			haveInit=true;
			loadingGo.SetActive(false);
			noFriendIcon.SetActive(true);
		}
		else if(!haveInit){//刚打开的
			haveInit=true;
			noFriendIcon.SetActive(false);
			List<long> ids=new List<long>();
			ids.AddRange(PlayerData.Instance.fbIDList);
			ids.AddRange(PlayerData.Instance.friendsIDList);
			List<string> idStrList=new List<string>();
			for(int i=0;i<ids.Count;i++){
				idStrList.Add(ids[i].ToString());
			}
			NormalListSend send=new NormalListSend(){
				value=0,
				ids=idStrList
			};
			NetWork.Instance.NetWortRequest("info_user",JsonUtility.ToJson(send),(BackBean x)=>{
				AccountListBack back=JsonUtility.FromJson<AccountListBack>(x.back);
				for(int j=0;j<back.users.Count;j++){
					allInfoList.Add(back.users[j]);
					DataCache.Instance.SetPlayerList(back.users[j]);
					PlayerData.Instance.AddFriends(back.users[j].userId);
				}
				InitUILoop(allInfoList);
				loadingGo.SetActive(false);
			});
		}
		else{
			// Social-network accounts are listed before friends.
			allInfoList.Clear();
			for(int i=0;i<PlayerData.Instance.fbIDList.Count;i++){
				AccountBean temp=DataCache.Instance.GetplayerInfo(PlayerData.Instance.fbIDList[i]);
				if(temp!=null){
					allInfoList.Add(temp);
				}
			}
			for(int i=0;i<PlayerData.Instance.friendsIDList.Count;i++){
				AccountBean temp=DataCache.Instance.GetplayerInfo(PlayerData.Instance.friendsIDList[i]);
				if(temp!=null){
					allInfoList.Add(temp);
				}
			}
			InitUILoop(allInfoList);
			loadingGo.SetActive(false);
		}
	}

	//lowCellRt为页面低端发现的数据,重用data
	protected override RectTransform CreateCellFunc(AccountBean cellData,RectTransform parentRt,RectTransform lowCellRt){
		RectTransform rt;
		// A null lowCellRt means there is no cell to reuse, so a new one is made; otherwise the
		// given cell is moved under content and refilled with this row's data.
		if(lowCellRt==null){
			rt=GameObject.Instantiate(prefab,content).GetComponent<RectTransform>();
			// Mode 4 marks a social-network friend, 1 anyone else.
			rt.GetComponent<PersonLabel>().Init(cellData,PlayerData.Instance.fbIDList.Contains(cellData.userId)?4:1,false);
		}
		else{
			rt=lowCellRt;
			rt.SetParent(content);
			rt.GetComponent<PersonLabel>().Init(cellData,PlayerData.Instance.fbIDList.Contains(cellData.userId)?4:1,false);
		}
		return rt;
	}
	protected override void CleanCellFunc(RectTransform parentRt){
	}
	protected override void AddCellFunc(List<AccountBean> cellList){
	}
	void Update(){
		BaseUpdate();
	}
}
