/*
 * Switches the friends screen between the follow tab and the hot tab, and wires the close and help
 * buttons. OnClick updates stored guide data when the seventh character of guideDate1 is not '2',
 * shows the chosen tab and, half a second later, loads it. The hot tab's lists are cleared
 * whenever the follow tab opens or the panel closes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class FriendSystemMgr : MonoBehaviour,IPanelUIBase
{
	public static FriendSystemMgr Instance { get; private set; }
	[SerializeField] FollowGroupScr followGroupScr;
	[SerializeField] HotGroupScr hotGroupScr;
	[SerializeField] GameObject followMark;
	[SerializeField] GameObject hotMark;

	[SerializeField] GameObject hotLoadingGo;
	int helpIndex=-1;
	void Awake() {
		// The first instance keeps Instance; OnDestroy clears it only if it is still this one.
		if (Instance == null) {
			Instance= this;
		}
	}
	void OnDestroy()	{
		if (Instance == this)	{
			Instance = null;
		}
	}
	//顶部菜单切换
	public void OnClick(int index){
		MusicTool.Instance.PlaySound();
		if(PlayerData.Instance.guideDate1[6]!='2'){
			string tempDate=PlayerData.Instance.guideDate1.Remove(6,1).Insert(6,"2");
			PlayerData.Instance.guideDate=PlayerData.Instance.ConnetGuideData(tempDate,1);
			PlayerPrefs.SetString(("Guide"+PlayerData.Instance.UserId),PlayerData.Instance.guideDate.ToString());
			GuideMgr.Instance.SendMessage();
			GuideMgr.Instance.InitFullScreenType(1,false,new List<int>(){20142});
		}
		helpIndex=10501;
		// Index 1 shows the follow tab and 2 the hot tab; any other value hides both, yet the
		// delayed call still runs hot Init.
		followMark.SetActive(index==1);
		followGroupScr.gameObject.SetActive(index==1);
		hotMark.SetActive(index==2);
		hotGroupScr.gameObject.SetActive(index==2);
		hotLoadingGo.SetActive(index==2);
		StartCoroutine(Wait(0.5f,()=>{
			if(index==1){
				hotGroupScr.Clean();
				followGroupScr.Init();
			}
			else{
				hotGroupScr.Init();
			}
		}));
	}
	public void FreshFollowGroup(){
		followGroupScr.Init();
	}

	public void FreshHistoryGroup(){
		hotGroupScr.InitHistory();
	}
	// 向左点击按钮
	public void OnClickClose(){
		MusicTool.Instance.PlaySound();
		MainUI.Instance.HidePanel();
		hotGroupScr.Clean();
	}


	public void OnClickHelp(){
		MainUI.Instance.ShowFaq(helpIndex);
	}
	IEnumerator Wait(float second,System.Action callback){
		// Realtime wait, so it still ends while time scale is zero.
		yield return new WaitForSecondsRealtime(second);
		callback();
	}

	public void SkipShow(bool isBack){
	}
	public void SkipHide(){
	}
	public void BackShow(bool isBack){
	}
	public void BackHide(){
	}
}
