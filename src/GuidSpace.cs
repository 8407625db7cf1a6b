/*
 * Turns a rectangle of the screen into the only place where a mouse press completes a guide step.
 * Each frame, Update tests press and release against a rectangle centred on trans, sized by its
 * sizeDelta times the resolution factor set in Start. A press and release both inside, or anywhere
 * when canSkip is set, completes the step. That plays a sound, invokes the button picked by number
 * through GetOnClickBtn, may hide the object and advances GuideMgr. NextGuide then reads progress
 * strings in PlayerData to start follow-on shop steps.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

/// <summary> 引导挖空类 </summary>
public class GuidSpace : MonoBehaviour
{
    /// <summary> 挖空坐标 </summary>
    public RectTransform trans;
    /// <summary>
    /// When true, the `|| canSkip` in both hit tests makes every press and release count as inside
    /// the hole.
    /// </summary>
    public bool canSkip = false;
    /// <summary>
    /// Selects which hierarchy path GetOnClickBtn resolves; values outside 1 to 9 give no button.
    /// </summary>
    public int number;
    public float wait;

    /// <summary> 与index配合，-1为默认，使用还没写好的挖空坐标，>=0的值需要配置挖空参数 </summary>
    public int index = -1;

    private Vector2 clickDown = new Vector2(-1, -1);

    /// <summary>
    /// Height-to-width ratio of 1080 by 1920, used to pick which screen side drives screenScale.
    /// </summary>
    private float NormRatio = 0.5625f;

    private float screenScale;

    private bool test;

    /// <summary> 是否已经按下，需要区分是否在挖空区域内有效点击 </summary>
    private bool click;

    private float enableTime;

    private Button onClickBtn;

    /// <summary> 是否执行完自动关闭object </summary>
    public bool autoHide = true;

    /// <summary>
    /// Caches the lookup, but a null result is looked up again on every access because the getter
    /// only checks for null.
    /// </summary>
    private Button OnClickBtn
    {
        get
        {
            if (onClickBtn == null)
            {
                onClickBtn = GetOnClickBtn();
            }
            return onClickBtn;
        }

        set
        {
            onClickBtn = value;
        }
    }

    void Start()
    {
        float scale = (float) Screen.height/ (float) Screen.width;
        // Example: 3840x2160 gives ratio 0.5625, so scale is 3840/1920 = 2; 2400x1080 gives 0.45,
        // so scale is 1080/1080 = 1.
        screenScale =scale>=NormRatio? Screen.width/1920.0f:  Screen.height / 1080.0f;
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Vector3 worldPositon = Camera.main.WorldToScreenPoint(trans.position);
            // `&&` binds tighter than `||`, so the bounds form one test and canSkip alone also
            // passes; a 200x100 sizeDelta at scale 2 accepts ±200 px horizontally and ±100 px
            // vertically.
            if (Input.mousePosition.x > worldPositon.x - trans.sizeDelta.x / 2 * screenScale &&
                Input.mousePosition.x < worldPositon.x + trans.sizeDelta.x / 2 * screenScale &&
                Input.mousePosition.y > worldPositon.y - trans.sizeDelta.y / 2 * screenScale &&
                Input.mousePosition.y < worldPositon.y + trans.sizeDelta.y / 2 * screenScale
                || canSkip)
            {
            
                click = true;
                // Disabling the target during a valid press stops its normal UI click, so the
                // release code can invoke it exactly once by hand.
                if (OnClickBtn != null) { OnClickBtn.interactable = false; }
            }
            else
            {
                click = false;
                // A press outside the hole clears click, so a later release inside cannot complete
                // the step.
                if (OnClickBtn != null) { OnClickBtn.interactable = true; }
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            Vector3 worldPositon = Camera.main.WorldToScreenPoint(trans.position);
            if (Input.mousePosition.x > worldPositon.x - trans.sizeDelta.x / 2 * screenScale &&
                Input.mousePosition.x < worldPositon.x + trans.sizeDelta.x / 2 * screenScale &&
                Input.mousePosition.y > worldPositon.y - trans.sizeDelta.y / 2 * screenScale &&
                Input.mousePosition.y < worldPositon.y + trans.sizeDelta.y / 2 * screenScale
                || canSkip)
            {
                // Needs both the press and the release inside the hole; a drag in from outside
                // does nothing.
                if (click)
                {
                    GuideMgr.Instance.playLogue = false;
                    MusicTool.Instance.PlaySound();
                    if (OnClickBtn != null)
                    {
                        OnClickBtn.interactable = true;
                        OnClickBtn.onClick.Invoke();
                    }

                    if (autoHide)
                    {
                        gameObject.SetActive(false);
                    }

                    // A non-negative index chains straight into the next hole, passing wait;
                    // otherwise the guide hand is hidden.
                    if (index != -1)
                    {
                        GuideMgr.Instance.InitSpace(index,wait);
                    }
                    else
                    {
                        MainUI.Instance.firstUIMgr.FreshGuideHand(false);
                    }
                    NextGuide();
                    // Returning skips the re-enable below, which was already done before Invoke.
                    return;
                }
            }
            // Any release that did not complete the step restores the button so normal clicks work
            // again.
            if (OnClickBtn != null) { OnClickBtn.interactable = true; }
        }
    }

    void NextGuide()
    {
        // Reads single characters of the progress strings, so thirdGuide needs at least five
        // characters and guideDate1 at least twelve or indexing throws.
        if (PlayerData.Instance.thirdGuide[0].Equals('2'))
        {
            if (PlayerData.Instance.thirdGuide[1].Equals('0'))
            {
                if (PlayerData.Instance.guideDate1[11].Equals('0'))
                {
                    var guide10 = transform.parent.parent.parent;
                    MissionMeta mm = MissionMeta.Get(MissionType.TXT_END);
                    ShopViewMgr smv = guide10.GetComponentInChildren<ShopViewMgr>();
                    smv.SelectSlot(ShopType.SPRITE, true);
                    GuideMgr.Instance.InitSpace(14);
                    // Rewriting character 1 to '2' makes this branch fail on later calls, so it
                    // runs once.
                    PlayerData.Instance.thirdGuide = PlayerData.Instance.thirdGuide.Remove(1, 1).Insert(1, "2");
                    GuideMgr.Instance.SendPoint(26);
                    return;
                }
            }
        }
        // Only checked when the first branch did not return.
        if (PlayerData.Instance.thirdGuide[4].Equals('0'))
        {
            if (PlayerData.Instance.thirdGuide[3].Equals('2'))
            {
                if (PlayerData.Instance.guideDate1[11].Equals('0'))
                {
                    // The ShopViewMgr is found under this object's great-grandparent, so the
                    // hierarchy depth is fixed.
                    var guide14 = transform.parent.parent.parent;
                    MissionMeta mm = MissionMeta.Get(MissionType.TXT_END);
                    ShopViewMgr smv = guide14.GetComponentInChildren<ShopViewMgr>();
                    smv.GuideNeed1();
                }
            }
        }
    }
    /// <summary> 获取point类型引导挖孔后点击按钮 </summary>
    private Button GetOnClickBtn()
    {
        Button needBtn = null;
        // Each case finds a child by a fixed path; if that path is missing, Find returns null and
        // GetComponent throws.
        switch (number)
        {
            case 1:
                needBtn = FirstUIMgr.Instance.transform.Find("RightPanel/Story").GetComponent<Button>();
                break;
            case 2:
                needBtn = FirstUIMgr.Instance.transform.Find("RightPanel/Design").GetComponent<Button>();
                break;
            case 3:
                needBtn = MainUI.Instance.fullPanelRoot.Find("GameLevel/Scroll View/Viewport/Content/ParentRt/GameLevelCell01(Clone)/Works (1)/photo").GetComponent<Button>();
                break;
            case 4:
                needBtn = MainUI.Instance.fullPanelRoot.Find("CoreDesign(Clone)/Panel/ModelList/TopLabel/Search/SearchBtn1").GetComponent<Button>();
                break;
            case 5:
                needBtn = MainUI.Instance.popupRoot.Find("FiltratePopup(Clone)/PanelBack/Bottom/NeedBtns/Btn1/Button").GetComponent<Button>();
                break;
            case 6:
                needBtn = MainUI.Instance.fullPanelRoot.Find("CoreDesign(Clone)/Panel/ModelList/TopLabel/Search/SearchBtn2/Button (1)").GetComponent<Button>();
                break;
            case 7:
                needBtn = FirstUIMgr.Instance.transform.Find("LeftPanel/BtnMission/Button").GetComponent<Button>();
                break;
            case 8:
                needBtn = FirstUIMgr.Instance.transform.Find("RightPanel/News").GetComponent<Button>();
                break;
            case 9:
                needBtn = MainUI.Instance.panelRoot.Find("StoryView(Clone)/Panel/MainPanel/StoryPanel/BottomList/StoryItem(Clone)/ItemBackImg/Button").GetComponent<Button>();
                break;
            default:
                // Unlisted numbers return null, and Update then skips all button handling.
                break;
        }

        return needBtn;
    }
}
