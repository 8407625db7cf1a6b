/*
 * Updates a filter button from FilterViewMgr state. It counts as selected when typeID is in the
 * limit lists, or when it is the recently button and isSelectedRecently is set. The sprite changes
 * only if canChangeTexture is true; the cancel marker always follows.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

public class FilterSelectScr : MonoBehaviour
{
    [SerializeField]
    private Sprite unSelectedTexture;
    [SerializeField]
    private Sprite selectedTexture;
    [SerializeField]
    private Image objImg;
    [SerializeField]
    private GameObject cancelSelectObj;
    [SerializeField]
    bool isRecently;

    public Text buttonText;
    [SerializeField]
    private bool canChangeTexture = true;
    public int typeID = -1;           //type(0-3) 对应 typeLimitList (list)    类型  排序方式 价格 房间种类

    public void ChangeStatus()
    {
        bool contain = FilterViewMgr.Instance.limitListContain(typeID);

        if (canChangeTexture)
        {
            objImg.sprite = (contain || (isRecently && FilterViewMgr.Instance.filterRusult.isSelectedRecently)) ? selectedTexture : unSelectedTexture;
        }
        cancelSelectObj.SetActive(contain || (isRecently && FilterViewMgr.Instance.filterRusult.isSelectedRecently));
    }
}
