/*
 * Builds the new-arrivals tab of the shop by grouping furniture metadata into one list per
 * activation day and handing those groups to the base UI loop, which creates or reuses one cell
 * per group through CreateCellFunc. Items come from three sources: newly activated furniture,
 * hot-index entries and furniture activities. Hot and activity items only join days the first
 * source already produced. initPanel shows a waiting text panel and disables scrolling, and Update
 * swaps back once the static isInitFinish flag is true.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using System;

public class NewArrivalsView : ShopUILoopPlus<List<FurnitureMeta>>  
{

    [SerializeField]
    private Transform textPanel;
    [SerializeField]
    private RectTransform content;
    [SerializeField]
    private GameObject arrivalGroup;
    /// <summary>
    /// Static, so shared by every instance; the shop manager sets it true on close, and Update
    /// clears it once loading has finished.
    /// </summary>
    public static bool isClose = true;

    private List<List<FurnitureMeta>> useMetaList;

    public static int initDayNum = 0;
    public static int initTotalNum = 0;
    public static bool isInitFinish = false;

    void Update()
    {
        BaseUpdate();
        // The check on the panel being active means the swap back to a scrollable list happens
        // once after each initPanel call.
        if (isInitFinish && textPanel.gameObject.activeSelf)
        {
            textPanel.gameObject.SetActive(false);
            this.GetComponent<ScrollRect>().enabled = true;
            isClose = false;
        }
    }

    public void initPanel()
    {
        isInitFinish = false;
        initDayNum = 0;
        this.GetComponent<ScrollRect>().enabled = false;
        textPanel.gameObject.SetActive(true);
    }

    public void GetInit(bool show)
    {
		// A hidden tab or an already finished load skips the rebuild, so switching tabs does not
		// regroup the data.
		if (show == false) 
		{
			return;
		}
		if (isInitFinish) {
			return;
		}

        Init(show);
    }

    public void Init(bool show)
	{
		Dictionary<string, List<FurnitureMeta>> useDictionary = new Dictionary<string, List<FurnitureMeta>>();
        // Keeps activated, obtainable items whose ActivateDate passes ShowItemData, sorted newest
        // first by DataInt with ties broken by OrderBy.
        List<FurnitureMeta> itemData = new List<FurnitureMeta>(FurnitureMeta.GetAll()
            .Where(Current => 
                Current.IsActivate == Constants.ACTIVATE 
                && Current.LimitedIndex != Constants.CAN_NOT_OBTAIN 
                && ShowItemData(Current.ActivateDate))
            .OrderByDescending(Current => DataInt(Current.ActivateDate))
            .ThenBy(Current => Current.OrderBy));

        foreach (FurnitureMeta useData in itemData)
        {
            string[] useTemp = useData.ActivateDate.Split('-').Select(x => x).ToArray();
            // Only the first three dash-separated parts are used, so an ActivateDate Y-M-D-h-m-s
            // maps to key Y-M-D-00-00-00 and items from the same day share a group.
            string useIndex = string.Format("{0}-{1}-{2}-00-00-00", useTemp[0], useTemp[1], useTemp[2]);
            if (useDictionary.ContainsKey(useIndex))
            {
                useDictionary[useIndex].Add(useData);
            }
            else
            {
                useDictionary.Add(useIndex, new List<FurnitureMeta>() { useData });
            }
        }


        List<FurnitureHotIndexMeta> useList = new List<FurnitureHotIndexMeta>(FurnitureHotIndexMeta.GetAll());
        for (int i = 0; i < useList.Count; i++)
        {
            useList[i].FurnitureID = new List<int>(useList[i].FurnitureID.OrderBy(useTemp => FurnitureTypeMeta.Get(
                FurnitureMeta.Get(useTemp).FurnitureTypeId).OrderBy));
        }

        foreach (FurnitureHotIndexMeta useData in FurnitureHotIndexMeta.GetAll())
        {
            foreach (int useId in useData.FurnitureID)
            {
                string[] useTemp = useData.HoteDateString.Split('-').Select(x => x).ToArray();
                string useIndex = string.Format("{0}-{1}-{2}-00-00-00", useTemp[0], useTemp[1], useTemp[2]);

                // Hot items are only appended to days that already hold a newly activated item;
                // other days get no group.
                if (useDictionary.ContainsKey(useIndex))
                {
                    useDictionary[useIndex].Add(FurnitureMeta.Get(useId));
                }
            }

        }

		List<ActivitySpecialMeta> useFurnitureTemp = new List<ActivitySpecialMeta>(ActivitySpecialMeta.GetAll().Where(Current => Current.Type == Constants.ACTIVITY_TYPE_FURNITURE && Current.IsFurnitureShelf() && Current.IsFurnitureObtained()));
		if (useFurnitureTemp != null) {
			for (int j = 0; j < useFurnitureTemp.Count; j++)
			{
				useFurnitureTemp[j].LImitFurnitureID = new List<int>(useFurnitureTemp[j].LImitFurnitureID.OrderBy(Current => FurnitureTypeMeta.Get(
					FurnitureMeta.Get(Current).FurnitureTypeId).OrderBy));
			}


			foreach (ActivitySpecialMeta activityData in useFurnitureTemp)
			{
				foreach (int id in activityData.LImitFurnitureID)
				{
					// StartDate is a packed integer: 12340506 gives year 1234, month 5 and day 6,
					// and month and day are padded to two digits to match the dictionary keys.
					int year = activityData.StartDate/10000;
					int month = activityData.StartDate%10000/100;
					int month2 = activityData.StartDate%10000%100;
					string useDate = string.Format("{0}-{1}-{2}-00-00-00", year, month.ToString().PadLeft(2, '0'), month2.ToString().PadLeft(2, '0'));
					FurnitureMeta furnitureMeta = FurnitureMeta.Get(id);
					if(useDictionary.ContainsKey(useDate) == false)
					{
						continue;
					}
					// The shared metadata's ActivateDate is overwritten with the activity day, and
					// inserting at index 0 puts activity items ahead of the rest of their group.
					furnitureMeta.ActivateDate = useDate;
					useDictionary[useDate].Insert(0, furnitureMeta);
				}
			}
		}
        
        List<List<FurnitureMeta>> targetList = new List<List<FurnitureMeta>>(useDictionary.Values);

        // Walks backwards so RemoveAt does not shift indices still to be visited; every group was
        // created with one item, so index 0 exists.
        for (int i = targetList.Count - 1; i >= 0; i--)
        {
            string[] activateData = targetList[i][0].ActivateDate.Split('-');
            DateTime tempTime = new DateTime(int.Parse(activateData[0]), int.Parse(activateData[1]), int.Parse(activateData[2]), 0, 0, 0, DateTimeKind.Utc);
            // Groups whose first item falls in this fixed year are dropped.
            if(tempTime.Year == 2017)
            {
                targetList.RemoveAt(i);
            }
        }
        
        InitUILoop(targetList);
    }


    /// <summary>
    /// Packs six dash-separated fields into one sortable number: parts 1234, 5, 6, 7, 8, 9 give
    /// 12340506070809. A string with fewer than six fields throws.
    /// </summary>
    private long DataInt(string dataString)
    {
        string[] dateString = dataString.Split('-');

        return long.Parse(dateString[0]) * 10000000000 + long.Parse(dateString[1]) * 100000000 + long.Parse(dateString[2]) * 1000000 + long.Parse(dateString[3]) * 10000 + long.Parse(dateString[4]) * 100 + long.Parse(dateString[5]);
    }

    /// <summary>
    /// True only when the date is strictly after the fixed start date and strictly before the
    /// server time, so future activations stay hidden.
    /// </summary>
    private bool ShowItemData(string dataString)
    {
        int[] dateInt = dataString.Split('-').Select(x => int.Parse(x)).ToArray();
        DateTime useDateTime = new DateTime(dateInt[0], dateInt[1], dateInt[2], dateInt[3], dateInt[4], dateInt[5]);
        DateTime useTimeStart = new DateTime(2017, 3, 1, 0, 0, 0);
        return System.DateTime.Compare(NetWork.Instance.SystemTime, useDateTime) > 0 && System.DateTime.Compare(useDateTime, useTimeStart) > 0;
    }

    protected override RectTransform CreateCellFunc(List<FurnitureMeta> cellData, RectTransform parentRt, RectTransform lowCellRt)
    {
        RectTransform returnRt = null;
        // A null lowCellRt means there is no cell to reuse. A new group is instantiated under
        // content, its width is overridden when Rate is 1, and the scroll position is reset to
        // normalized (1, 1).
        if(lowCellRt == null)
        {
            returnRt = GameObject.Instantiate(arrivalGroup, content).GetComponent<RectTransform>();
            if (RateAdaptation.Instance.Rate == 1)
            {
                returnRt.GetComponent<LayoutElement>().preferredWidth = 1490f;
            }
            returnRt.GetComponent<ArrivalGroupScr>().InitGroup(cellData, this, true);
            this.GetComponent<ScrollRect>().normalizedPosition = new Vector2(1, 1);
        }
        else
        {
            // Reuses the supplied cell, reinitialising it with false instead of true and moving it
            // under content.
            returnRt = lowCellRt;
            returnRt.GetComponent<ArrivalGroupScr>().InitGroup(cellData, this, false);
            returnRt.SetParent(content);
        }
        return returnRt;
    }

    protected override void CleanCellFunc(RectTransform parentRt)
    {
        
    }

    protected override void AddCellFunc(List<List<FurnitureMeta>> cellList)
    {
    }
}
