using UnityEngine;
using XLua;

/// <summary>
/// Main-scene keeper of the mission carousel (ScrewImageMgr) and of the works-page telemetry.
/// The carousel is destroyed while a design room is loaded (its pictures freed) and built again
/// from its template when the room closes. EnterWorksPage records where the works wall was
/// entered from (0 = left it); both it and SendTaskPoint report the entry through NetWork.SendMsg.
/// </summary>
[Hotfix]
[ReflectionUse]
public class ScrewImageCtrl : MonoBehaviour
{
    //作品页入口
    public const int FROM_DESKTOP = 1;
    public const int FROM_DAILY_QUEST = 2;
    public const int FROM_FLOWER = 3;
    public const int FROM_SUBMIT_WORK = 4;
    public const int FROM_TASKLIST = 5;
    //任务列表入口
    public const int FROM_SCREW = 6;
    public const int FROM_CORE_DESIGN = 7;

    public static ScrewImageCtrl instance;

    //轮播图模板和父节点
    public GameObject screwPrefab;
    public Transform screwParent;

    public int WorksFrom { get; private set; }

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Builds the carousel again when none is alive.
    /// </summary>
    public void AddScrewImage()
    {
        if (FindObjectOfType<ScrewImageMgr>() != null || screwPrefab == null || screwPrefab.GetComponent<ScrewImageMgr>() == null)
        {
            return;
        }
        GameObject go = Instantiate(screwPrefab, screwParent);
        go.SetActive(true);
    }

    public void DestroyScrewImage()
    {
        ScrewImageMgr mgr = FindObjectOfType<ScrewImageMgr>();
        if (mgr != null)
        {
            Destroy(mgr.gameObject);
        }
    }

    public void EnterWorksPage(int from)
    {
        WorksFrom = from;
        if (from != 0)
        {
            NetWork.Instance.SendMsg("works", from);
        }
    }

    public void SendTaskPoint(int from)
    {
        NetWork.Instance.SendMsg("task", from);
    }
}
