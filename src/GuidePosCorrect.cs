/*
 * Moves this UI object next to a guide target that it finds by a fixed hierarchy path, with id
 * choosing both the path and the offset rule. Start records the starting position and places the
 * object once; if isUpdate is set, Update repeats the placement every frame. setTarget searches
 * only while targetTran is null, so the first transform found (or one assigned in the inspector)
 * stays cached. Offsets come from getTargetDis or getTwoObjDis, and each zeroes any axis whose
 * CorrectX or CorrectY flag is off. Case 2 defers its first placement to the end of the frame
 * through a coroutine and stays idle until that has run.
 */
using UnityEngine;
using System.Collections;
using XLua;
using System;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class GuidePosCorrect : MonoBehaviour
{
    /// <summary>
    /// Chooses the case in setPosition; an id with no case leaves the position untouched.
    /// </summary>
    public int id;
    public bool isUpdate;
    /// <summary>
    /// Cached target; when set in the inspector, setTarget never replaces it, and case 3 relies on
    /// it alone because that case never looks one up.
    /// </summary>
    public Transform targetTran;

    /// <summary>
    /// When a flag is false, that axis of the computed offset is zeroed, so the object lines up
    /// with the target's position on that axis.
    /// </summary>
    public bool CorrectX, CorrectY;
    [HideInInspector] public Vector3 oriPosition;

    /// <summary>
    /// Lets case 2 start its delayed coroutine only once, even when Update calls setPosition every
    /// frame.
    /// </summary>
    private bool firstFrame = true;

    /// <summary>
    /// Stays false until the delayed placement has run, so case 2 does nothing from Update before
    /// then.
    /// </summary>
    private bool updateFinish;
    void Start()
    {
        oriPosition = transform.position;
        firstFrame = true;
        updateFinish = false;
        setPosition();
    }

    IEnumerator waitOneFrame(Action action)
    {
        // Runs action at the end of the current frame, then sets updateFinish so that later
        // per-frame calls for case 2 place the object directly.
        yield return new WaitForEndOfFrame();
        action();
        updateFinish = true;
    }

    void guideDesign()
    {
        setTarget("MainCanvas/MainPanel/FirstUI/RightPanel/Design");
        if (targetTran != null)
        {
            Vector3 tmpDis = getTargetDis();
            transform.position = targetTran.position - tmpDis;
        }
    }

    void setPosition()
    {
        switch (id)
        {
            // Offsets by half the size difference. With target (200,100), own size (100,50),
            // scaleXY.y 1 and both flags on, the offset is (50,25) and the object sits at target
            // minus (50,25).
            case 0:
                setTarget("MainCanvas/MainPanel/PopupRoot/SharePopup(Clone)/PanelBack/Panel/Introduc/InputField");
                if (targetTran != null)
                {
                    Vector3 tmpDis = getTwoObjDis();
                    transform.position = targetTran.position - tmpDis;
                }
                break;
            case 1:
                //mainpage에서 news UI를 탭
                setTarget("MainCanvas/MainPanel/FirstUI/RightPanel/News");
                if (targetTran != null)
                {
                    Vector3 tmpDis = getTargetDis();
                    transform.position = targetTran.position - tmpDis;
                }
                break;
            case 2:
                //mainpage에서 design UI를 탭
                if (firstFrame)
                {
                    firstFrame = false;
                    StartCoroutine(waitOneFrame(guideDesign));
                }
                else if (updateFinish)
                {
                    guideDesign();
                }
                break;
            case 3:
                // No lookup here, so nothing moves unless targetTran was assigned beforehand.
                if (targetTran != null)
                {
                    Vector3 tmpDis = getTargetDis();
                    transform.position = targetTran.position - tmpDis;
                }
                break;
            case 4:
                setTarget("MainCanvas/MainPanel/FullPanelRoot/GameLevel/Scroll View/Viewport/Content/ParentRt/GameLevelCell01(Clone)/Works (1)/photo");
                if (targetTran != null)
                {
                    // Snaps exactly onto the target and ignores both Correct flags.
                    transform.position = targetTran.position;
                }
                break;
            case 5:
                setTarget("MainCanvas/MainPanel/FullPanelRoot/MissionPanel/Scroll View/Viewport/Content/ParentRt/MissionItem(Clone)/Panel/MissionInfo/Button/Scroll View/Viewport/Content/Button/Image");
                if (targetTran != null)
                {
                    Vector3 tmpDis = getTargetDis();
                    transform.position = targetTran.position - tmpDis;
                }
                break;
            case 50:
                //미션의 설명가이드
                setTarget("MainCanvas/MainPanel/FullPanelRoot/MissionPanel/Scroll View/Viewport/Content/ParentRt/MissionItem(Clone)/Panel/MissionInfo/Button/Scroll View/Viewport/Content/Button/Image");
                if (targetTran != null)
                {
                    Vector3 tmpDis = getTargetDis();
                    // Only y changes: x and z keep their current values, and y is target y minus
                    // half the target height plus 65.
                    transform.position = new Vector3(transform.position.x, targetTran.position.y - tmpDis.y + 65, transform.position.z);
                }
                break;
            case 6:
                setTarget("MainCanvas/MainPanel/FullPanelRoot/CoreDesign(Clone)/Panel/ModelList/NeedPanel/Need/Need1");
                if (targetTran != null)
                {
                    Vector3 tmpDis = getTargetDis();
                    transform.position = targetTran.position - tmpDis;
                }
                break;
            case 7:
                setTarget("MainCanvas/MainPanel/FullPanelRoot/CoreDesign(Clone)/Panel/ModelList/TopLabel/Search");
                if (targetTran != null)
                {
                    Vector3 tmpDis = getTargetDis();
                    // Negating y moves the object above the target instead of below it. With
                    // offset (40,20), the position becomes target + (-40, +20).
                    tmpDis.y *= -1;
                    transform.position = targetTran.position - tmpDis;
                }
                break;
            case 8:
                setTarget("MainCanvas/MainPanel/FullPanelRoot/CoreDesign(Clone)/Panel/ModelList/TopLabel/Search/SearchBtn1/Icon");
                if (targetTran != null)
                {
                    Vector3 tmpDis = getTargetDis();
                    transform.position = targetTran.position - tmpDis;
                }
                break;
            case 9:
                setTarget("MainCanvas/MainPanel/PopupRoot/FiltratePopup(Clone)/PanelBack/Bottom/NeedBtns/Btn1/Button");
                if (targetTran != null)
                {
                    Vector3 tmpDis = getTargetDis();
                    // The final y ends up 3 units higher than the plain offset gives, and this
                    // holds even when CorrectY zeroes the offset.
                    tmpDis.y -= 3;
                    transform.position = targetTran.position - tmpDis;
                }
                break;
            case 10:
                setTarget("MainCanvas/MainPanel/FullPanelRoot/CoreDesign(Clone)/Panel/ModelList/TopLabel/Search/SearchBtn2/Button (1)");
                if (targetTran != null)
                {
                    Vector3 tmpDis = getTargetDis();
                    transform.position = targetTran.position - tmpDis;
                }
                break;
            case 11:
                setTarget("MainCanvas/MainPanel/FullPanelRoot/CoreDesign(Clone)/Panel/ModelList/Scroll View/Viewport/Content/Owned");
                if (targetTran != null)
                {
                    Vector3 tmpDis = getTargetDis();
                    transform.position = targetTran.position - tmpDis;
                }
                break;
            case 12:
                setTarget("MainCanvas/MainPanel/FullPanelRoot/FlowersPanel(Clone)/timeBtn");
                if (targetTran != null)
                {
                    Vector3 tmpDis = getTargetDis();
                    transform.position = targetTran.position - tmpDis;
                }
                break;
            case 13:
                setTarget("MainCanvas/MainPanel/FullPanelRoot/FlowersPanel(Clone)/Scroll View/Viewport/Content/flower(Clone)");
                if (targetTran != null)
                {
                    Vector3 tmpDis = getTargetDis();
                    transform.position = targetTran.position - tmpDis;
                }
                break;
            case 14:
                setTarget("MainCanvas/MainPanel/FullPanelRoot/FlowersPanel(Clone)/Scroll View/Viewport/Content/flower(Clone)");
                if (targetTran != null)
                {
                    Vector3 tmpDis = getTargetDis();
                    // Adds the offset instead of subtracting it, which puts the object on the
                    // opposite side of the target from most other cases.
                    transform.position = targetTran.position + tmpDis;
                }
                break;
            case 15:
                setTarget("MainCanvas/MainPanel/FullPanelRoot/FlowersPanel(Clone)/FlowerDetail(Clone)/upgrade");
                if (targetTran != null)
                {
                    Vector3 tmpDis = getTargetDis();

                    transform.position = targetTran.position + tmpDis;
                }
                break;
            case 16:
                setTarget("MainCanvas/MainPanel/FullPanelRoot/CollectionPanel(Clone)/titleImg");
                if (targetTran != null)
                {
                    Vector3 tmpDis = getTargetDis();
                    tmpDis.y *= -1;
                    transform.position = targetTran.position - tmpDis + new Vector3(-10, -10, 0);
                }
                break;
            case 17:
                setTarget("MainCanvas/MainPanel/FullPanelRoot/CollectionPanel(Clone)/Scroll View/Viewport/Content/0/2");
                if (targetTran != null)
                {
                    Vector3 tmpDis = getTargetDis();

                    transform.position = targetTran.position + tmpDis + new Vector3(0, 40, 0);
                }
                break;
            case 18:
                setTarget("MainCanvas/MainPanel/FullPanelRoot/CollectionPanel(Clone)/Popup_progress_finish(Clone)/bg/condition");
                if (targetTran != null)
                {
                    Vector3 tmpDis = getTargetDis();

                    transform.position = targetTran.position + tmpDis + new Vector3(0, -41, 0);
                }
                break;
            case 19:
                //수집품의 가이드
                setTarget("MainCanvas/MainPanel/FullPanelRoot/CollectionPanel(Clone)/room");
                if (targetTran != null)
                {
                    // The difference works out to half of this object's own size. With target
                    // (200,100), own (100,50) and scale 1, it is (100,50) - (50,25) = (50,25),
                    // which is then added to the target position.
                    Vector3 tmpDis = getTargetDis() - getTwoObjDis();
                    transform.position = targetTran.position + tmpDis;
                }
                break;
            case 20:
                setTarget("MainCanvas/MainPanel/FullPanelRoot/CollectionPanel(Clone)/Scroll View/Viewport/Content/0/1");
                if (targetTran != null)
                {
                    Vector3 tmpDis = getTargetDis();

                    // A fixed upward shift of 60 follows the usual subtracted offset.
                    transform.position = targetTran.position - tmpDis + new Vector3(0, 60, 0);
                }
                break;
            case 21:
                setTarget("MainCanvas/MainPanel/FullPanelRoot/CollectionPanel(Clone)/titleImg");
                if (targetTran != null)
                {
                    Vector3 tmpDis = getTargetDis();
                    tmpDis.y *= -1;
                    // As in case 16, y is flipped, and a fixed (25,30) is then subtracted.
                    transform.position = targetTran.position - tmpDis - new Vector3(25, 30, 0);
                }
                break;
            case 30:
                //스토리 플레이버튼 설명
                setTarget("MainCanvas/MainPanel/PanelRoot/StoryView(Clone)/Panel/MainPanel/StoryPanel/BottomList/StoryItem(Clone)/ItemBackImg/Button/Button1");
                if (targetTran != null)
                {
                    Vector3 tmpDis = getTargetDis();

                    transform.position = targetTran.position - tmpDis + new Vector3(0, 4, 0);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Both objects need a RectTransform. The Vector2 result widens to a Vector3 with z 0. Both
    /// axes are divided by scaleXY.y only.
    /// </summary>
    Vector3 getTwoObjDis()
    {
        Vector2 tarSz = targetTran.GetComponent<RectTransform>().sizeDelta;
        Vector2 thsSz = transform.GetComponent<RectTransform>().sizeDelta;

        Vector3 disVt = (tarSz - thsSz) / (RateAdaptation.Instance.scaleXY.y * 2);
        if (!CorrectX)
        {
            disVt.x = 0;
        }
        if (!CorrectY)
        {
            disVt.y = 0;
        }
        return disVt;
    }

    /// <summary>
    /// Half the target's sizeDelta, scaled by scaleXY.y. A target of (300,80) with scale 2 gives
    /// (75,20) before the Correct flags apply.
    /// </summary>
    Vector3 getTargetDis()
    {
        Vector2 tarSz = targetTran.GetComponent<RectTransform>().sizeDelta;

        Vector3 disVt = (tarSz) / (RateAdaptation.Instance.scaleXY.y * 2);
        if (!CorrectX)
        {
            disVt.x = 0;
        }
        if (!CorrectY)
        {
            disVt.y = 0;
        }
        return disVt;
    }

    void setTarget(string path)
    {
        // If GameObject.Find fails, the field stays null and the search is tried again on the next
        // call, which only happens when isUpdate is set.
        if (targetTran == null)
        {
            // GameObject.Find sees only active objects, so a target that is hidden at this moment
            // is not found.
            GameObject tmp = GameObject.Find(path);
            if (tmp != null)
            {
                targetTran = tmp.transform;
            }
        }
    }

    void Update()
    {
        if (isUpdate)
        {
            setPosition();
        }
    }
}
