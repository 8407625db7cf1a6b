/*
 * Starts a Facebook invite through the ZalreVexAndriodMgr singleton and listens for its result
 * only while the invite is pending: the handlers are attached just before the request, and each of
 * the three outcome handlers detaches all three.
 */
using UnityEngine;

public class AddFBFriendButton : MonoBehaviour 
{
	public void FBInviteButton()
	{
		// Subscribing before the call ensures a result that comes back at once is still caught.
		AddEvent();
		ZalreVexAndriodMgr.Instance.FacebookInvite();
	}
	void FbInviteSucceed(string str)
	{
		DelEvent();
	}
	void FbInviteCancel(string str)
	{
		DelEvent();
	}
	void FbInviteFail(string str)
	{
		DelEvent();
	}
	void AddEvent()
	{
		ZalreVexAndriodMgr.Instance.OnFacebookInviteSucceed += FbInviteSucceed;
		ZalreVexAndriodMgr.Instance.OnFacebookInviteCancel += FbInviteCancel	;
		ZalreVexAndriodMgr.Instance.OnFacebookInviteFail += FbInviteFail	;
	}
	void DelEvent()
	{
		ZalreVexAndriodMgr.Instance.OnFacebookInviteSucceed -= FbInviteSucceed;
		ZalreVexAndriodMgr.Instance.OnFacebookInviteCancel -= FbInviteCancel	;
		ZalreVexAndriodMgr.Instance.OnFacebookInviteFail -= FbInviteFail	;
	}
}
