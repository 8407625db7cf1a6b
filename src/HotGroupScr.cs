/*
 * Drives the hot tab: a recommended list, search results shown in the same container, and a
 * history list read from PlayerPrefs. Init pages through the IDs held in allIds. When fewer than
 * ten remain it fetches a fresh ID list with info_ids; otherwise it loads the next ten accounts
 * with info_user. OnClickSearch replaces the recommended rows with search results and sets
 * isSearch, which keeps InitHistory from refilling history until Init clears it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;

public class HotGroupScr:MonoBehaviour{
	[SerializeField] GameObject preObj;

	[SerializeField] RectTransform recContent;
	[SerializeField] RectTransform historyContent;
	[SerializeField] GameObject HistoryTitle;
	[SerializeField] GameObject loadingGo;
	[SerializeField] InputField inputField;
	[SerializeField] GameObject noSearchIcon;
	[SerializeField] GameObject noHotIcon;
	[SerializeField] GameObject hotLoadingGo;

	bool isSearch;

	/// <summary>
	/// Queue of IDs not yet shown; each page takes from the front. Example: 25 IDs with 5 accounts
	/// returned leaves 20; the next two Inits take 10 each, leaving 0, so the one after that
	/// fetches again.
	/// </summary>
	List<long> allIds=new List<long>();
	public void Init(){
		inputField.text=null;
		loadingGo.SetActive(true);
		noSearchIcon.SetActive(false);
		noHotIcon.SetActive(false);
		isSearch=false;
		if(allIds.Count<10){
			NormalInfoSend sendInfo=new NormalInfoSend(){
				value=2
			};
			NetWork.Instance.NetWortRequest("info_ids",JsonUtility.ToJson(sendInfo),(BackBean x)=>{
				// Counted inside the callback, so rows added since the request are also removed.
				int childCount=recContent.childCount;
				IDListBack back=JsonUtility.FromJson<IDListBack>(x.back);
				allIds=new List<long>(back.ids.Select(y=>long.Parse(y)));
				for(int i=0;i<childCount;i++){
					GameObject.DestroyImmediate(recContent.GetChild(0).gameObject);
				}
				loadingGo.SetActive(false);
				if(back.accounts.Length>0){
					for(int i=0;i<back.accounts.Length;i++){
						GameObject.Instantiate(preObj,recContent).GetComponent<PersonLabel>().Init(back.accounts[i],2,true);
					}
					// Drops as many leading IDs as accounts came back with the ID list.
					allIds.RemoveRange(0,back.accounts.Length);
				}
				else{
					noHotIcon.SetActive(true);
				}
				InitHistory();
				hotLoadingGo.SetActive(false);
			});
		}
		else{
			// Counted when the request is sent; the callback removes that many rows from the
			// front.
			int childCount=recContent.childCount;
			long[] ids=allIds.GetRange(0,10).ToArray();
			allIds.RemoveRange(0,10);
			List<string> ss=new List<string>();
			for(int i=0;i<ids.Length;i++){
				ss.Add(ids[i].ToString());
			}
			NormalListSend send=new NormalListSend(){
				value=0,
				ids=ss
			};
			NetWork.Instance.NetWortRequest("info_user",JsonUtility.ToJson(send),(x)=>{
				loadingGo.SetActive(false);
				for(int i=0;i<childCount;i++){
					GameObject.DestroyImmediate(recContent.GetChild(0).gameObject);
				}
				AccountListBack back=JsonUtility.FromJson<AccountListBack>(x.back);
				for(int i=0;i<back.users.Count;i++){
					GameObject.Instantiate(preObj,recContent).GetComponent<PersonLabel>().Init(back.users[i],2,true);
				}
				InitHistory();
				hotLoadingGo.SetActive(false);
			});
		}
	}

	public void InitHistory(){
		if(isSearch){
			return;
		}
		int hisCount=historyContent.childCount;
		for(int i=0;i<hisCount;i++){
			GameObject.DestroyImmediate(historyContent.GetChild(0).gameObject);
		}
		string inputHistory=PlayerPrefs.GetString("historyInfo_"+PlayerData.Instance.UserId,string.Empty);
		HistoryDataClass hisData=JsonUtility.FromJson<HistoryDataClass>(inputHistory);
		// A missing or empty history hides the title and leaves the list empty.
		if(hisData==null||hisData.accountBeanList.Length==0){
			HistoryTitle.SetActive(false);
			return;
		}
		HistoryTitle.SetActive(true);
		// Stored order is reversed, so the last saved entry shows first.
		hisData.accountBeanList=hisData.accountBeanList.Reverse().ToArray();
		for(int i=0;i<hisData.accountBeanList.Length;i++){
			// Mode 3 when the user is in either friend list, else 2; search results check only
			// friendsIDList.
			bool inFriend=PlayerData.Instance.friendsIDList.Contains(hisData.accountBeanList[i].userId)||PlayerData.Instance.fbIDList.Contains(hisData.accountBeanList[i].userId);
			GameObject.Instantiate(preObj,historyContent).GetComponent<PersonLabel>().Init(hisData.accountBeanList[i],inFriend?3:2,false);	
		}
	}

	public void Clean(){
		int childCount=historyContent.childCount;
		for(int i=0;i<childCount;i++){
			GameObject.DestroyImmediate(historyContent.GetChild(0).gameObject);
		}
		childCount=recContent.childCount;
		for(int i=0;i<childCount;i++){
			GameObject.DestroyImmediate(recContent.GetChild(0).gameObject);
		}
	}

	public void OnClickSearch(){
		MusicTool.Instance.PlaySound();
		// An empty box sends nothing and shows a hint instead.
		if(inputField.text!=string.Empty){
			isSearch=true;
			loadingGo.SetActive(true);
			noHotIcon.SetActive(false);
			noSearchIcon.SetActive(false);
			int childCount=recContent.childCount;
			NormalInfoSend send=new NormalInfoSend(){
				value=9,
				msg=inputField.text.ToString()
			};
			NetWork.Instance.NetWortRequest("info_ids",JsonUtility.ToJson(send),(BackBean x)=>{
				IDListBack back=JsonUtility.FromJson<IDListBack>(x.back);
				if(back.accounts.Length!=0){
					loadingGo.SetActive(false);
					for(int i=0;i<childCount;i++){
						GameObject.DestroyImmediate(recContent.GetChild(0).gameObject);
					}
					for(int i=0;i<back.accounts.Length;i++){
						bool inFriend=PlayerData.Instance.friendsIDList.Contains(back.accounts[i].userId);
						GameObject.Instantiate(preObj,recContent).GetComponent<PersonLabel>().Init(back.accounts[i],inFriend?3:2,isSearch);
					}
				}
				else{
					for(int i=0;i<childCount;i++){
						GameObject.DestroyImmediate(recContent.GetChild(0).gameObject);
					}
					loadingGo.SetActive(false);
					// With no matches, the old rows are still removed before the empty-search icon
					// shows.
					noSearchIcon.SetActive(true);
				}
			});
			// History is hidden right after the request is sent, before any reply.
			hideHistory();
		}
		else{
			GuideMgr.Instance.LightHint(TextContentMeta.GetText(14024));
		}
	}

	void hideHistory(){
		HistoryTitle.SetActive(false);
		int hisCount=historyContent.childCount;
		for(int i=0;i<hisCount;i++){
			GameObject.DestroyImmediate(historyContent.GetChild(0).gameObject);
		}
	}
}
