/*
 * Drives the full-screen shop view on top of the shared ShopViewCore behaviour. Init resets the
 * model list to its parked x of 920 and lays out the finish and toggle buttons for the mission.
 * SelectSlot slides the list between x = -20 and x = -1278 so it stays on the opposite side from
 * the selected slot's bubble. UpdateProgress counts placed furniture, refreshes the three needs
 * and updates the finish text and sprites. InitSceneCamera renders the scene into a texture shown
 * in the UI, and OnShow toggles the extra widgets.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using XLua;
using UnityEngine.EventSystems;

[XLua.ReflectionUse]
[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
public class ShopViewFullMgr : ShopViewCore
{
    /// <summary>
    /// The code places this list at one of three x positions: 920 (parked, after Init or with no
    /// slot), -20, or -1278.
    /// </summary>
    [SerializeField]
    private RectTransform modelListRt;
    [SerializeField]
    private Animation anShow;
    [SerializeField]
    private Image imgFinish2;
    [SerializeField]
    private Sprite btnUnfinish;
    [SerializeField]
    private Sprite sprFinish2;
    [SerializeField]
    private Sprite sprUnfinish2;

    /// <summary>
    /// Side the list was last moved to: 1 for x = -20, -1 for x = -1278, 0 for none yet. SelectSlot
    /// reads it to restore that side when the bubble is near the centre.
    /// </summary>
    private int lastClickWindowPos = 0;
	
    public override void Init(MissionMeta missionMeta, TypeIconMeta typeIconMeta, Action<bool> finishCallback, Action closeCallback, MissionSlider slider)
    {
        base.Init(missionMeta, typeIconMeta, finishCallback, closeCallback, slider);
        
        // Parks the list at x = 920. SelectSlot matches only -20 and -1278, so the next selection
        // takes its fallback branch.
        modelListRt.anchoredPosition = new Vector2(920f, 0f);

		// Mission 19998 gets the finished sprites and the wider 342 layout here. UpdateProgress
		// never changes its finish sprites afterwards.
		if (missionMeta.MissionId == 19998)
		{
            imgFinish2.sprite = sprFinish2;
			imgFinish.sprite = btnFinish;
			showToggleButton.transform.localPosition = new Vector3(1217f, 524f, 0);
			txtFinishTop.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(342f, 108f);
		}
		else
		{
			showToggleButton.transform.localPosition = new Vector3(1338f, 524f, 0);
            txtFinishTop.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(221f, 108f);
            imgFinish2.sprite = sprUnfinish2;
		}
		lastClickWindowPos = 0;
    }
    
	/// <summary>
	/// Runs the base selection first, then moves the list away from the bubble. If no slot is found
	/// for index, for example index 0, the list is parked.
	/// </summary>
	public override void SelectSlot(int index, bool isUpdateModelList = true)
	{
        base.SelectSlot(index, isUpdateModelList);

        Slot slot = null;
        slotDic.TryGetValue(index, out slot);

        if (slot != null)
		{
			// Exact float comparisons work here because these positions are only ever assigned
			// these literals.
			if (modelListRt.anchoredPosition.x.Equals(-1278f))
			{
				if (slot.bubble.transform.localPosition.x < -200)
				{
					lastClickWindowPos = 1;
					modelListRt.anchoredPosition = new Vector2(-20f, 0f);
					anShow.Play();
				}
			}
			else if (modelListRt.anchoredPosition.x.Equals(-20f))
			{
				if (slot.bubble.transform.localPosition.x > 200)
				{
					lastClickWindowPos = -1;
					modelListRt.anchoredPosition = new Vector2(-1278f, 0f);
					anShow.Play();
				}
			}
			else
			{
				// Example: the list is parked, lastClickWindowPos is 0 and the bubble is at x =
				// 150. This branch is skipped because no side is recorded, so the next branch
				// sends the list to -1278 and records -1.
				if (lastClickWindowPos != 0 && slot.bubble.transform.localPosition.x > -200 && slot.bubble.transform.localPosition.x < 200)
				{
					if (lastClickWindowPos == 1)
					{
						modelListRt.anchoredPosition = new Vector2(-20f, 0f);
                        anShow.Play();
					}
					else if (lastClickWindowPos == -1)
					{
						modelListRt.anchoredPosition = new Vector2(-1278f, 0f);
						anShow.Play();
					}
				}
				else if (slot.bubble.transform.localPosition.x > 0)
				{
					lastClickWindowPos = -1;
					modelListRt.anchoredPosition = new Vector2(-1278f, 0f);
					anShow.Play();
				}
				else
				{
					lastClickWindowPos = 1;
					modelListRt.anchoredPosition = new Vector2(-20f, 0f);
					anShow.Play();
				}
			}
		}
        else
        {
            modelListRt.anchoredPosition = new Vector2(920f, 0f);
        }
	}
    
    protected override void InitSceneCamera(GameObject sceneObject)
    {
        Transform trans = sceneObject.transform;
        sceneCamera = trans.GetComponentInChildren<Camera>();
        AudioListener audioListener = sceneCamera.GetComponent<AudioListener>();
        if (audioListener != null)
        {
            audioListener.enabled = false;
        }
        // The camera is disabled and draws into sceneRt. The texture is created once and reused on
        // later calls, at 1920x1080 with a 24-bit depth buffer and 8x MSAA.
        sceneCamera.enabled = false;
        if (sceneRt == null)
        {
            sceneRt = new RenderTexture(1920, 1080, 24);
            sceneRt.antiAliasing = 8;
        }
        rimgSceneView.texture = sceneRt;
        sceneCamera.targetTexture = sceneRt;

        // Starts InitView only after the camera and texture are wired up.
        StartCoroutine(InitView());
    }

    public override void UpdateProgress()
    {
        // num counts furniture that is actually placed and visible. Linked slots (LinkId > 0) and
        // inactive objects are left out.
        int num = 0;
        int furnitureNum = typeIconMeta.Low;
        List<Slot> slotList = new List<Slot>();
        foreach (Slot slot in slotDic.Values)
        {
            if (slot.slotMeta.LinkId <= 0 && slot.furnitureMeta != null && slot.furnitureGo != null && slot.furnitureGo.activeSelf)
            {
                slotList.Add(slot);
                num++;
            }
        }

        // currentNeedNum counts how many goals are met. Example: with both conditions met, Low = 5
        // and num = 6, it becomes 3.
        int currentNeedNum = 0;
        if (missionMeta.ConditionNum1 > 0)
        {
            int needNum = UpdateProgressNeed(slotList, missionMeta.ConditionId1);
            if (needs[0].Refresh(needNum))
                currentNeedNum++;
        }
        if (missionMeta.ConditionNum2 > 0)
        {
            int needNum = UpdateProgressNeed(slotList, missionMeta.ConditionId2);
            if (needs[1].Refresh(needNum))
                currentNeedNum++;
        }
        if (num >= furnitureNum)
        {
            currentNeedNum++;
        }
        // Refresh's return value is ignored here. The furniture goal is judged by num >= Low
        // above.
        needs[2].Refresh(num);

        if (missionMeta.MissionId != 19998)
        {
            txtFinish.text = string.Format("{0} ({1}/{2})", TextContentMeta.GetText(12016), currentNeedNum, needMaxCount);
        }
		else
		{
			// For mission 19998 the guide finger shows only when guide flag 19 is '0' and some
			// inRoomStock entry has 0 at index 1.
			if (PlayerData.Instance.guideDate1[19].Equals('0'))
			{
                bool isNew = false;
				for (int i = 0; i < CollectionMgr.inRoomStock.Length; i++)
				{
					if (CollectionMgr.inRoomStock[i][1] == 0)
					{
                        isNew = true;
						break;
					}
				}
				fingerGroup.SetActive(isNew);
			}
		}

        if (missionMeta.MissionId != 19998)
        {
            // The finish sprites switch only when every goal is met and the model is not loading.
            // They are never changed here for mission 19998.
            if (currentNeedNum >= needMaxCount && !shopViewModel.IsLoading())
            {
                imgFinish.color = Color.white;
                imgFinish.sprite = btnFinish;
                imgFinish2.sprite = sprFinish2;                
            }
            else
            {
                imgFinish.color = Color.white;
                imgFinish.sprite = btnUnfinish;
                imgFinish2.sprite = sprUnfinish2;
            }
        }

        SendScenePoint(num);
    }
    
    public override void OnShow(bool isShow)
    {
        MusicTool.Instance.PlaySound();
        houseRt.gameObject.SetActive(isShow);
		// Missions 19998, 10000 and 19999 never toggle the back button here, and 19998 also leaves
		// the top button alone.
		if (missionMeta.MissionId != 19998 && missionMeta.MissionId != 10000 && missionMeta.MissionId != 19999)
		{
            backButton.SetActive(isShow);
		}
		if (missionMeta.MissionId != 19998)
		{
            topButton.SetActive(isShow);
		}
        imgFinish2.gameObject.SetActive(isShow);
        modelListRt.gameObject.SetActive(isShow);
    }
}
