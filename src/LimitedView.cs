/*
 * Builds the limited-furniture list. Init groups activated items by unlock condition type, adds a
 * LimitedTitle header for each non-empty group, and places an ItemScr tile under each header.
 * Clean destroys everything that was built.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XLua;
public class LimitedView : MonoBehaviour
{
    [SerializeField]
    private Transform content;
    [SerializeField]
    private GameObject itemPrefab;
    [SerializeField]
    private GameObject titleParent;
    /// <summary>
    /// 可以购买的数据
    /// </summary> 
    private FurnitureMeta[] useList;

    public void Init(bool show)
    {
        if (!show)
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);
        // Keeps activated items that can be unlocked, ordered by LimitedIndex so each group lists
        // them in that order.
        useList = new List<FurnitureMeta>(FurnitureMeta.GetAll().Where((Current) => Current.LimitedIndex != Constants.CAN_SEE_CANNOT_UNLOCK && Current.IsActivate == Constants.ACTIVATE).OrderBy(Current => Current.LimitedIndex)).ToArray();

        // Six buckets indexed by LimitedType - 1, so every item's condition type must be 1 to 6.
        var tempArray = new List<List<FurnitureMeta>>() { new List<FurnitureMeta>(), new List<FurnitureMeta>(), new List<FurnitureMeta>(), new List<FurnitureMeta>(), new List<FurnitureMeta>(), new List<FurnitureMeta>() };
        foreach (var temp in useList)
        {
            tempArray[LimitedConditionMeta.Get(temp.LimitedIndex).LimitedType - 1].Add(temp);
        }
        for (int i = 0; i < tempArray.Count; i++)
        {
            if (tempArray[i].Count > 0)
            {
                var useObj = Instantiate(titleParent, content).GetComponent<LimitedTitle>();
                useObj.totleCount = tempArray[i].Count;
                useObj.InitTitleName(TextContentMeta.GetText(LimitedConditionMeta.Get(tempArray[i][0].LimitedIndex).NameID));
                useObj.UnlockCount = 0;

                foreach (var mask in tempArray[i])
                {
                    // Tiles go under the header's fifth child and use list 2, which sets no
                    // labels; the callback raises the header's unlocked count.
                    Instantiate(itemPrefab, useObj.transform.GetChild(4)).GetComponent<ItemScr>().Init(mask, 2, null, () =>
                    {
                        useObj.UnlockCount++;
                    });
                }
            }
        }
    }

    public void Clean()
    {
        // The count is taken first and child 0 is destroyed each time, because DestroyImmediate
        // detaches it at once and the next child moves to index 0.
        int maxIndex = content.childCount;
        for (int i = 0; i < maxIndex; i++)
        {
            DestroyImmediate(content.GetChild(0).gameObject);
        }
    }
}
