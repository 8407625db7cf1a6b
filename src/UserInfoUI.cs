/*
 * Fills a player profile panel from PlayerData.Instance and handles its buttons. Init stores an
 * optional callback and sets the default avatar while RemoteTextureManager fetches the real one.
 * It then derives the level and experience-bar fill, shows the counts and follower text, and loads
 * the career frame and title through InitTitle. Changing the avatar runs OnClickPhoto,
 * SetPhotoCallBack, the UploadUserPhoto coroutine and ChangePhotoSend in turn, ending with
 * PlayerData and the texture cache updated. The photo fetch is keyed on rimPhoto's GameObject,
 * which OnDisable uses to cancel it. Each method first hands off to its XLua hotfix bridge when
 * one is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[XLua.Hotfix(XLua.HotfixFlag.Stateless), XLua.ReflectionUse]
public class UserInfoUI : MonoBehaviour
{
	public RawImage rimPhoto;

	public RawImage rimPhotoFrame;

	public RawImage rimFrame;

	public RawImage rimTitle;

	public Image imgExp;

	public Text txtLv;

	public Text txtName;

	public Text txtExp;

	public Text txtStar;

	public Text txtWorks;

	public Text txtHot;

	public Text txtTop;

	public Text txtFollower;

	public Texture texPhoto;

	public Texture texPhotoFrame;

	[SerializeField]
	private GameObject levelRed;

	[SerializeField]
	private Image imgHot;

	[SerializeField]
	private Image imgTop;

	[SerializeField]
	private List<Sprite> imgList;

	/// <summary>
	/// Set by Init and invoked by OnClickFollowCount right after the follower panel opens.
	/// </summary>
	private Action callback;

	private static XLua.DelegateBridge _c__Hotfix0_ctor;

	private static XLua.DelegateBridge __Hotfix0_Init;

	private static XLua.DelegateBridge __Hotfix0_InitTitle;

	private static XLua.DelegateBridge __Hotfix0_OnClickPhoto;

	private static XLua.DelegateBridge __Hotfix0_SetPhotoCallBack;

	private static XLua.DelegateBridge __Hotfix0_UploadUserPhoto;

	private static XLua.DelegateBridge __Hotfix0_ChangePhotoSend;

	private static XLua.DelegateBridge __Hotfix0_OnClickName;

	private static XLua.DelegateBridge __Hotfix0_RenameFinish;

	private static XLua.DelegateBridge __Hotfix0_LevelPrizeRed;

	private static XLua.DelegateBridge __Hotfix0_LoadImg;

	private static XLua.DelegateBridge __Hotfix0_OnClickExp;

	private static XLua.DelegateBridge __Hotfix0_OnClickSetting;

	private static XLua.DelegateBridge __Hotfix0_OnClickIcon1;

	private static XLua.DelegateBridge __Hotfix0_OnClickIcon2;

	private static XLua.DelegateBridge __Hotfix0_OnClickIcon3;

	private static XLua.DelegateBridge __Hotfix0_OnClickStar;

	private static XLua.DelegateBridge __Hotfix0_OnClickFollowCount;

	private static XLua.DelegateBridge __Hotfix0_OnDisable;

	public UserInfoUI()
	{
		XLua.DelegateBridge delegateBridge = _c__Hotfix0_ctor;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp16(this);
		}
	}

	public void Init(Action callback = null)
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_Init;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp17(this, callback);
			return;
		}
		this.callback = callback;
		rimPhoto.texture = texPhoto;
		// A texture that is null or named "none" is ignored, so the default texPhoto stays.
		RemoteTextureManager.Instance.AddPhotoPicTask(PlayerData.Instance.UserPhoto.ToString(), this.rimPhoto.gameObject, delegate(Texture2D tex)
		{
			if (tex != null && tex.name != "none")
			{
				this.rimPhoto.texture = tex;
			}
		});
		this.rimFrame.gameObject.SetActive(PlayerData.Instance.UserFrame > 0);
		if (PlayerData.Instance.UserFrame > 0)
		{
			this.rimFrame.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(PlayerData.Instance.UserFrame).FramePic, ".png");
		}
		// The bar fill is progress from GetMeta(lv).Exp to GetMeta(lv + 1).Exp, with level 1
		// starting at 0. Example: exp 1500 between thresholds 1000 and 2000 gives 0.5.
		int exp = PlayerData.Instance.Exp;
		int lv = LevelPrizeMeta.GetLv(exp);
		int exp2 = ((lv != 1) ? LevelPrizeMeta.GetMeta(lv).Exp : 0);
		int exp3 = LevelPrizeMeta.GetMeta(lv + 1).Exp;
		txtLv.text = lv.ToString();
		imgExp.fillAmount = (float)(exp - exp2) / (float)(exp3 - exp2);
		txtExp.text = $"{TextContentMeta.GetText(11199)} {exp:N0}";
		txtName.text = PlayerData.Instance.UserName;
		txtWorks.text = PlayerData.Instance.GetWorksCount().ToString();
		// Sprite 0 or 1 is used for a nonzero or zero hot count, and sprite 2 or 3 below for a
		// nonzero or zero rec count. Zero counts also get grey text.
		imgHot.sprite = imgList[(PlayerData.Instance.HotCount == 0) ? 1 : 0];
		txtHot.text = PlayerData.Instance.HotCount.ToString();
		if (PlayerData.Instance.HotCount == 0)
		{
			txtHot.color = new Color(0.7921569f, 0.7921569f, 0.7921569f);
		}
		else
		{
			txtHot.color = new Color(0.007843138f, 0.74509805f, 0.76862746f);
		}
		imgTop.sprite = imgList[(PlayerData.Instance.RecCount != 0) ? 2 : 3];
		txtTop.text = PlayerData.Instance.RecCount.ToString();
		if (PlayerData.Instance.RecCount == 0)
		{
			txtTop.color = new Color(0.7921569f, 0.7921569f, 0.7921569f);
		}
		else
		{
			txtTop.color = new Color(0.007843138f, 0.74509805f, 0.76862746f);
		}
		// Text 11354 follows a count of 1 or less, and 11355 a larger one.
		txtFollower.text = $"{PlayerData.Instance.Fans:N0} {((PlayerData.Instance.Fans <= 1) ? TextContentMeta.GetText(11354) : TextContentMeta.GetText(11355))}";
		levelRed.SetActive(false);
		InitTitle();
	}

	private void InitTitle()
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_InitTitle;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp16(this);
			return;
		}
		// When honorLv has no career entry, the default frame is shown and the title is cleared.
		CareerMeta careerMeta = CareerMeta.Get(PlayerData.Instance.honorLv);
		if (careerMeta != null)
		{
			rimPhotoFrame.texture = LoadImg(string.Format("avatar_{0}", careerMeta.CareerNamePic));
			// The language comes from the SetLanguage_ pref, defaulting to English. Other
			// languages add a suffix, so pic "x" under French loads "x_French".
			string @string = PlayerPrefs.GetString("SetLanguage_", SystemLanguage.English.ToString());
			string careerNamePic = careerMeta.CareerNamePic;
			if (@string != SystemLanguage.English.ToString())
			{
				careerNamePic = $"{careerNamePic}_{@string}";
			}
			rimTitle.texture = LoadImg(careerNamePic);
		}
		else
		{
			rimPhotoFrame.texture = texPhotoFrame;
			rimTitle.texture = null;
		}
	}

	public void OnClickPhoto()
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_OnClickPhoto;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp16(this);
		}
		else
		{
			MusicTool.Instance.PlaySound();
			PhotoFromAndroid.Instance.AndroidRequire(null, null, SetPhotoCallBack, 400, true);
		}
	}

	private void SetPhotoCallBack(Texture2D tex)
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_SetPhotoCallBack;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp17(this, tex);
		}
		else if (tex != null)
		{
			StartCoroutine(UploadUserPhoto(tex));
		}
		else
		{
			// A null texture shows popup 13033 instead of uploading.
			CommonPopupMgr.Instance.ShowPopup(13033, 13005, 12001, null);
		}
	}

	private IEnumerator UploadUserPhoto(Texture2D userTex)
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_UploadUserPhoto;
		if (delegateBridge != null)
		{
			return delegateBridge.__Gen_Delegate_Imp30(this, userTex) as IEnumerator;
		}
		return UploadUserPhotoRoutine(userTex);
	}

	private IEnumerator UploadUserPhotoRoutine(Texture2D userTex)
	{
		// LoadingEnd follows once the request returns, whether or not it succeeded.
		MainUI.Instance.LoadingStart();
		byte[] bytes = userTex.EncodeToJPG();
		WWWForm form = new WWWForm();
		string photoName;
		// The new name is the user id plus a counter: "0" gives "{id}_1", and "{id}_4" gives
		// "{id}_5". Any other stored value needs an integer after its first underscore for
		// int.Parse.
		if (PlayerData.Instance.UserPhoto == "0")
		{
			photoName = string.Format("{0}_1", PlayerData.Instance.UserId);
		}
		else
		{
			int index = int.Parse(PlayerData.Instance.UserPhoto.Split('_')[1]) + 1;
			photoName = string.Format("{0}_{1}", PlayerData.Instance.UserId, index);
		}
		form.AddBinaryData("image", bytes, photoName + ".jpg", "image/jpeg");
		WWW www = new WWW(ResourceURL.Instance.PhotoUploadUrl, form);
		yield return www;
		MainUI.Instance.LoadingEnd();
		// After a failed upload nothing else happens, so PlayerData and the shown photo keep their
		// old values.
		if (www.isDone && string.IsNullOrEmpty(www.error))
		{
			ChangePhotoSend(photoName, userTex);
		}
	}

	private void ChangePhotoSend(string name, Texture2D tex)
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_ChangePhotoSend;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp23(this, name, tex);
			return;
		}
		// Sends value 1 and the photo name as JSON to "edit_face". Its callback stores the name,
		// replaces the cached texture under the photo URL and shows the texture, without reading
		// `back`.
		NormalInfoSend normalInfoSend = new NormalInfoSend
		{
			value = 1,
			msg = name
		};
		string normalInfoSend2 = JsonUtility.ToJson(normalInfoSend);
		NetWork.Instance.NetWortRequest("edit_face", normalInfoSend2, delegate(BackBean back)
		{
			PlayerData.Instance.UserPhoto = name;
			RemoteTextureManager.Instance.UpdateTextureDic(ResourceURL.Instance.PhotoPicUrl + name + ".jpg", tex);
			rimPhoto.texture = tex;
		});
	}

	public void OnClickName()
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_OnClickName;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp16(this);
		}
		else
		{
			MusicTool.Instance.PlaySound();
			// The rename popup calls RenameFinish with the new name, which updates the label and
			// PlayerData.
			MainUI.Instance.ShowPopup<PopupRenameMgr>(true).Init(RenameFinish);
		}
	}

	public void RenameFinish(string name)
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_RenameFinish;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp17(this, name);
			return;
		}
		txtName.text = name;
		PlayerData.Instance.UserName = name;
	}

	private void LevelPrizeRed()
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_LevelPrizeRed;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp16(this);
			return;
		}
		// Checks the prize flags of every level below the current one. At level 4 that is
		// characters 0–2 of levelPrizePro, and any '0' shows the marker.
		for (int i = 0; i < LevelPrizeMeta.GetLv(PlayerData.Instance.Exp) - 1; i++)
		{
			if (PlayerData.Instance.levelPrizePro[i] == '0')
			{
				levelRed.gameObject.SetActive(true);
				return;
			}
		}
		levelRed.gameObject.SetActive(false);
	}

	private Texture2D LoadImg(string path)
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_LoadImg;
		if (delegateBridge != null)
		{
			return (Texture2D)delegateBridge.__Gen_Delegate_Imp21(this, path);
		}
		// Blocks the calling frame until the download finishes, then disposes the WWW after taking
		// its texture.
		string path2 = "Collection/" + path + ".png";
		WWW wWW = GlobalTools.LoadFromCacheOrDownload(string.Empty, path2, true);
		while (!wWW.isDone)
		{
		}
		Texture2D textureNonReadable = wWW.textureNonReadable;
		wWW.Dispose();
		return textureNonReadable;
	}

	public void OnClickExp()
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_OnClickExp;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp16(this);
		}
		else
		{
			MusicTool.Instance.PlaySound();
			MainUI.Instance.ShowPopup<LevelPrizePanelMgr>(true).Init(0);
		}
	}

	public void OnClickSetting()
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_OnClickSetting;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp16(this);
		}
		else
		{
			MusicTool.Instance.PlaySound();
			MainUI.Instance.ShowPanel<SettingMgr>().Init();
		}
	}

	public void OnClickIcon1()
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_OnClickIcon1;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp16(this);
		}
		else
		{
			MusicTool.Instance.PlaySound();
			// The hints 11095–11097 format the counts as currently displayed, not fresh PlayerData
			// values.
			GuideMgr.Instance.LightHint(string.Format(TextContentMeta.GetText(11095), txtWorks.text));
		}
	}

	public void OnClickIcon2()
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_OnClickIcon2;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp16(this);
		}
		else
		{
			MusicTool.Instance.PlaySound();
			GuideMgr.Instance.LightHint(string.Format(TextContentMeta.GetText(11096), txtHot.text));
		}
	}

	public void OnClickIcon3()
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_OnClickIcon3;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp16(this);
		}
		else
		{
			MusicTool.Instance.PlaySound();
			GuideMgr.Instance.LightHint(string.Format(TextContentMeta.GetText(11097), txtTop.text));
		}
	}

	public void OnClickStar()
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_OnClickStar;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp16(this);
		}
		else
		{
			MusicTool.Instance.PlaySound();
			// The popup uses id 12001 for all three texts, and its callback only plays the sound.
			CommonPopupMgr.Instance.ShowPopup(12001, 12001, 12001, delegate
			{
				MusicTool.Instance.PlaySound();
			});
		}
	}

	public void OnClickFollowCount()
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_OnClickFollowCount;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp16(this);
		}
		else
		{
			MusicTool.Instance.PlaySound();
			MainUI.Instance.ShowPanel<FollowerPanelMgr>().Init(null, delegate(int count)
			{
				// Above 600 fans, the stored Fans value is kept and shown again. Otherwise the
				// panel's count is shown and written back to PlayerData; for example, a count of 1
				// uses text 11354.
				if (PlayerData.Instance.Fans > 600)
				{
					txtFollower.text = $"{PlayerData.Instance.Fans:N0} {((PlayerData.Instance.Fans <= 1) ? TextContentMeta.GetText(11354) : TextContentMeta.GetText(11355))}";
				}
				else
				{
					txtFollower.text = $"{count:N0} {((count > 1) ? TextContentMeta.GetText(11355) : TextContentMeta.GetText(11354))}";
					PlayerData.Instance.Fans = count;
				}
			});
			// Runs as soon as the panel opens, not when it closes.
			if (callback != null)
			{
				callback();
			}
		}
	}

	private void OnDisable()
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_OnDisable;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp16(this);
		}
		else if (RemoteTextureManager.Instance != null)
		{
			// Releases the pending avatar fetch registered in Init, keyed on the same GameObject.
			RemoteTextureManager.Instance.CancelTask(this.rimPhoto.gameObject);
		}
	}
}
