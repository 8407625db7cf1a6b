/*
 * Runs a paged collection screen whose chapters hold furniture items, and each item unlocks when
 * its server-reported progress reaches its target. Start reads a per-user local unlock string and
 * requests the screen data. CollectionRecieve then stores the progress, queues items reached since
 * the local cache, builds the static unlocked-furniture list and shows the panel. Queued items
 * play their unlock effect one at a time through runLockAnimation, unlockAnimationTime and
 * unlockAnimationFinish; once every target of the chapter is met, a second request moves to the
 * next chapter. A step-by-step tutorial sits on top, read from and written to fixed character
 * positions of PlayerData.guideDate1, and the canClick property blocks the click handlers while
 * animations or requests run.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using XLua;

[ReflectionUse]
[Hotfix(HotfixFlag.Stateless)]
public class CollectionMgr : MonoBehaviour
{
    /// <summary>
    /// Start gives both paths the same folder prefix, and LoadImg receives file names built on it.
    /// </summary>
    string titlePath;
    string itemsPath;
    /// <summary>
    /// Set in Start from PAGE_ITEM_POS.Length, which is 5; several index clamps compare against
    /// total or total + 1.
    /// </summary>
    int total;//一共有几章
    [SerializeField] ScrollRect scrollRect;
    [SerializeField] CollectionSlider collectionSlider;
    /// <summary>
    /// The chapter on screen, overwritten by updateBook and by both server callbacks. Popup text,
    /// Goto and the book read CareerMeta at pageIndex + 1, while the header images in initTitle
    /// read CareerMeta at pageIndex.
    /// </summary>
    int pageIndex;//当前章节
    [SerializeField] GameObject popupBook;//说明书
    [SerializeField] GameObject popupProgress;
    [SerializeField] GameObject popupFinish;
    [SerializeField] GameObject popupFurnitureDetail;
    [SerializeField] Image shade;
    [SerializeField] RawImage headbgImg;
    [SerializeField] RawImage headImg;
    [SerializeField] RawImage frameImg;
    [SerializeField] RawImage titleImg;
    [SerializeField] GameObject bookObj;
    [SerializeField] GameObject bookRedObj;
    [SerializeField] Text nextTitle;
    [SerializeField] GameObject unloadPrefab;
    [SerializeField] GameObject nextLevelObj;
    [SerializeField] GameObject blackMastOBJ;
    [SerializeField] GameObject[] guidePrefabs;
    [SerializeField] Transform[] handPoin;
    /// <summary>
    /// Only one popup reference is held: opening another overwrites it, and closePopup and guide
    /// step 4 destroy whatever it points to at that moment.
    /// </summary>
    GameObject popup; //这个其实是（进度/达成）信息弹窗或者查看家具弹窗
    /// <summary>
    /// Compared index by index with targetProgress: item i counts as reached when
    /// currentProgress[i] &gt;= targetProgress[i].
    /// </summary>
    List<int> currentProgress;//这是服务器传回来的：当前进度
    List<int> targetProgress;//这是服务器传回来的：目标进度
    /// <summary>
    /// A 1-based chapter number, so the content row of that chapter is currentIndex - 1. A value of
    /// PAGE_ITEM_POS.Length + 1, which is 6, is treated as past the last chapter. The same value is
    /// copied into PlayerData.honorLv.
    /// </summary>
    int currentIndex = 0; //服务器返回的解锁到第几章了（可能比服务器返回的更大，当解锁走到一半再次进入档案馆时，服务器返回的是下一章的信息）
    /// <summary>
    /// Set by clickImage from the Goto list of the current chapter, and only for an item that is
    /// not yet reached.
    /// </summary>
    [HideInInspector] public int gotoType = 0;
    bool isBookRed = false;//说明书是否有小红点
    /// <summary>
    /// Backing field for the canClick property; write through the property so the slider stays in
    /// step.
    /// </summary>
    bool canClickBool = false;
    /// <summary>
    /// Furniture ids gathered in CollectionRecieve. Start replaces the list with an empty one
    /// before each fill, so reopening the screen does not repeat entries.
    /// </summary>
    public static List<int> unlocked = new List<int>();
    //装修的房间信息
    public static int[][] inRoomStock;
    public static string loadRoomInfo;

    /// <summary>
    /// Six '0'/'1' characters, one per item of the current chapter, stored under "Collection_" +
    /// UserId. A '1' means the unlock effect has already played and the item shows its full image;
    /// six slots match the largest chapter row count.
    /// </summary>
    char[] lockedCurrent;///本地缓存的 解锁数据这是本地缓存的数据刚打开的开始，解锁完成后缓存数据要更新
    //解锁动画
    List<int> unlockAnimationIndex;//要解锁的列表
    /// <summary>
    /// Plays the next-chapter clip, whose position curves setAnimationFrame rewrites.
    /// </summary>
    Animation animtion;//全屏显示
    public static CollectionMgr instance;

    GameObject guideOBJ = null;
    /// <summary>
    /// Set by Init and invoked once the open animation in CollectionRecieve completes.
    /// </summary>
    Action callback;
    /// <summary>
    /// Counts failed room loads. Guide step 5 resets it, and the second and later failures show the
    /// fuller error popup with help.
    /// </summary>
    int errorNum = 0;

    /// <summary>
    /// offsetY is computed in updateOneFrame; offsetX is set in Start and added to every item x in
    /// setPage.
    /// </summary>
    int offsetY;//异形屏滑动偏移量
    int offsetX;//异形屏x偏移量
    readonly int[][] GUIDE_POS = new int[1][] { new int[] { 1125, 705 } };
    /// <summary>
    /// One block per chapter (5, 5, 6, 6 and 4 items). Each row is x, y (negated when applied),
    /// sibling index, button x offset from the image's left edge, button y offset from its top
    /// edge, button width and button height. For example, chapter 1 item 1 sits at (318 + offsetX,
    /// -702).
    /// </summary>
    readonly int[][][] PAGE_ITEM_POS = new int[][][] { new int[][] { new int[] { 318, 702, 0, 60, 0, 262, 594 },
                                                                    new int[] { 598, 738, 1, 80, 0, 204, 520 },
                                                                    new int[] { 972, 824, 2, 102, 0, 336, 326 },
                                                                    new int[] { 1292, 836, 3, 52, 0, 124, 268 },
                                                                    new int[] { 1373, 634, 0, 66, 0, 766, 266 }},

                                                        new int[][] { new int[] { 310, 659, 0, 54, 0, 498, 360 },
                                                                    new int[] { 663, 745, 1, 90, 0, 466, 350 },
                                                                    new int[] { 980, 811, 2, 4, 0, 318, 342 },
                                                                    new int[] { 1308, 741, 0, 70, 0, 446, 334 },
                                                                    new int[] { 1659, 676, 0, 28, 0, 368, 362 }},

                                                        new int[][] { new int[] { 178, 705, 0, 63, 0, 140, 617 },
                                                                    new int[] { 423, 726, 1, 16, 0, 232, 532 },
                                                                    new int[] { 748, 764, 2, 72, 0, 314, 494 },
                                                                    new int[] { 1123, 767, 3, 48, 0, 271, 492 },
                                                                    new int[] { 1438, 752, 4, 15, 0, 242, 414 },
                                                                    new int[] { 1711, 714, 5, 90, 0, 194, 595 }},

                                                        new int[][] { new int[] { 192, 691, 0, 29, 0, 270, 456 },
                                                                    new int[] { 397, 747, 1, 40, 0, 326, 380 },
                                                                    new int[] { 670, 825, 2, 36, 0, 402, 278 },
                                                                    new int[] { 1110, 792, 3, 28, 0, 386, 316 },
                                                                    new int[] { 1394, 760, 0, 26, 0, 400, 324 },
                                                                    new int[] { 1681, 717, 0, 30, 0, 414, 336 }},

                                                        new int[][] { new int[] { 256, 710, 0, 68, 0, 194, 608 },
                                                                    new int[] { 678, 878, 1, 33, 0, 410, 267 },
                                                                    new int[] { 1214, 851, 2, 0, 0, 402, 322 },
                                                                    new int[] { 1640, 710, 3, 0, 0, 430, 601 }}

                                                        };
    void Start()
    {
        // offsetX is set only when Rate is 1; for example, a width of 2340 gives (2340 - 1920) / 2
        // = 210. Otherwise it stays 0.
        if (RateAdaptation.Instance.Rate == 1)//iPhone X 偏左 4
        {
            offsetX = (RateAdaptation.Instance.GameWidth - 1920) / 2;//x偏移量
        }
        // The panel stays at zero scale until updateOneFrame and CollectionRecieve set it back to
        // one, so it does not show before the data arrives.
        gameObject.transform.localScale = Vector3.zero;
        instance = this;
        canClick = false;
        total = PAGE_ITEM_POS.Length;//这里有几章
        unlocked = new List<int>();
        animtion = GetComponent<Animation>();

        string downLoadPath = "Collection/";
        titlePath = downLoadPath;//本地没有在服务器下载
        itemsPath = downLoadPath;
        currentProgress = new List<int>();
        targetProgress = new List<int>();
        unlockAnimationIndex = new List<int>();
        transform.localScale = Vector3.zero;
        //重设滑动界面的宽度
        for (int i = 0; i < 3; i++)//重新修改图片的实际大小
        {
            RectTransform p = scrollRect.content.GetChild(i).GetComponent<RectTransform>();
            if (p != null)
            {
                p.sizeDelta = new Vector2(RateAdaptation.Instance.GameWidth, p.sizeDelta.y);
            }
        }
        //获取已经解锁的家具数
        if (PlayerPrefs.HasKey("Collection_" + PlayerData.Instance.UserId))
        {
            string str = PlayerPrefs.GetString("Collection_" + PlayerData.Instance.UserId);
            lockedCurrent = str.ToCharArray();
        }
        else
        {
            lockedCurrent = new char[] { '0', '0', '0', '0', '0', '0' };
            saveLocalProgress();
        }
        // Request with value 0; the rest of the setup continues in CollectionRecieve.
        NetWork.Instance.NetWortRequest("info_honor", JsonUtility.ToJson(new NormalInfoSend() { value = 0, msg = "0" }), CollectionRecieve);
    }
    /// <summary>
    /// 初始化标题
    /// </summary>
    private void initTitle()
    {
        // The frame image is shown and loaded only for a positive UserFrame id.
        frameImg.transform.gameObject.SetActive(PlayerData.Instance.UserFrame > 0);
        if (PlayerData.Instance.UserFrame > 0)
        {
            frameImg.texture = GlobalTools.LoadImg(
                      PortraitFrameMeta.Get(PlayerData.Instance.UserFrame).FramePic, ".png");
        }
        //头像显示
        RemoteTextureManager.Instance.AddPhotoPicTask(PlayerData.Instance.UserPhoto.ToString(),
            headImg.gameObject, (tex) =>
            {
                // A null texture or a placeholder named "none" is ignored, so the previous head
                // texture stays.
                if (tex != null && tex.name != "none")
                {
                    headImg.texture = tex;
                }
            });
        // The header avatar uses CareerMeta at pageIndex, one row lower than the popup text uses.
        headbgImg.texture = LoadImg(titlePath + "avatar_" + CareerMeta.Get(pageIndex).CareerNamePic, "png");
        string name = PlayerPrefs.GetString("SetLanguage_", SystemLanguage.English.ToString());
        string str = CareerMeta.Get(pageIndex).CareerNamePic;
        // Non-English settings add a language suffix; for example, CareerNamePic "x" with the
        // setting "French" loads "Collection/x_French.png".
        if (name != SystemLanguage.English.ToString())
        {
            str = string.Format("{0}_{1}", str, name);
        }
        titleImg.texture = LoadImg(titlePath + str, "png");
        // pageIndex + 1 is capped at total - 1 = 4, so pageIndex 2 reads row 3, and pageIndex 4 or
        // 5 both read row 4.
        CareerMeta meta = CareerMeta.Get(pageIndex < (total - 1) ? pageIndex + 1 : total - 1);
        if (meta != null)

        {
            string textIndex = TextContentMeta.GetText(meta.CareerName);
            // A prefix text is joined to the next chapter name; an empty name or a missing row
            // clears the label instead.
            if (!string.IsNullOrEmpty(textIndex))
            {
                nextTitle.text = TextContentMeta.GetText(11347) + textIndex;
            }
            else
            {
                nextTitle.text = string.Empty;
            }
        }
        else
        {
            nextTitle.text = string.Empty;
        }

        // Also resets pageIndex to currentIndex, so the header and the book refer to the reached
        // chapter.
        updateBook(currentIndex);
    }
    /// <summary>
    /// 初始化滑动界面
    /// </summary>
    private void initCondition()
    {
        // One page more than there are chapters; the extra page is the case setPage and setHand
        // handle for contentIdx past the last chapter.
        collectionSlider.init(total + 1, //主界面标题 
                              pageIndex,
                              this);
        // Layout reset and the display scale wait for the end of the frame, after the slider has
        // built its pages.
        StartCoroutine(updateOneFrame());//等到界面刷新一次
    }
    /// <summary>
    /// 初始化回调
    /// </summary>
    /// <param name="action"></param>
    public void Init(Action action)
    {
        // The callback only runs after the first server reply, so Init must be called before that
        // reply is handled for it to be seen.
        callback = action;
    }
    /// <summary>
    /// 打开说明书
    /// </summary>
    /// <param name="curPage"></param>
    public void updateBook(int curPage)
    {
        // Records curPage as pageIndex, so calling it also marks which chapter is on screen. The
        // book shows for any chapter up to currentIndex, and the red dot only on the currentIndex
        // chapter.
        pageIndex = curPage;
        if (curPage <= currentIndex && curPage <= PAGE_ITEM_POS.Length)
        {
            bookObj.SetActive(true);
            bookRedObj.SetActive(curPage == currentIndex ? isBookRed : false);
        }
        else bookObj.SetActive(false);
    }
    /// <summary>
    /// 设置按钮的可交互性
    /// </summary>
    /// <param name="cpage"></param>
    private void setPageButton(int cpage)
    {
        // cpage is used both as the content child index and as the chapter row. Only the first
        // row-count children get their "Button" enabled; the rest are left as they are.
        int chindCount = scrollRect.content.GetChild(cpage).childCount;
        for (int i = 0; i < chindCount; i++)
        {
            Transform child = scrollRect.content.GetChild(cpage).GetChild(i);
            if (i < PAGE_ITEM_POS[cpage].Length)
            {
                Button button = child.Find("Button").GetComponent<Button>();
                button.interactable = true;
            }
        }
    }
    //0章节6章家具 1章节4章家具 2章节6章家具 3章节6章家具 4章节8章家具
    //设置页签
    public void setPage(int prefabIdx, int contentIdx)
    {
        int childCount = scrollRect.content.GetChild(prefabIdx).childCount;// 页面里一有几个子对象
        // Moves children named "6" down to "0" to the front in turn, which leaves them in
        // ascending name order at the start. Every page must have at least eight children or
        // GetChild(j) fails.
        for (int i = 6; i >= 0; i--)
        {
            for (int j = 0; j < 8; j++)
            {
                if (scrollRect.content.GetChild(prefabIdx).GetChild(j).name.Equals(string.Empty + i))
                {
                    scrollRect.content.GetChild(prefabIdx).GetChild(j).SetAsFirstSibling();
                    break;
                }
            }
        }
        // Hides every child except the last; the branches below decide which ones come back.
        for (int i = 0; i < childCount - 1; i++)
        {
            Transform child = scrollRect.content.GetChild(prefabIdx).GetChild(i);
            child.gameObject.SetActive(false);
        }
        // A contentIdx past the last row, such as 5 for the extra slider page, shows only the
        // second-to-last child.
        if ((contentIdx) > (PAGE_ITEM_POS.Length - 1))
        {
            for (int i = 0; i < childCount - 1; i++)
            {
                Transform child = scrollRect.content.GetChild(prefabIdx).GetChild(i);
                child.gameObject.SetActive(false);
            }
            scrollRect.content.GetChild(prefabIdx).GetChild(childCount - 2).gameObject.SetActive(true);
        }
        else
        {
            for (int i = 0; i < childCount; i++)
            {
                Transform child = scrollRect.content.GetChild(prefabIdx).GetChild(i);
                // Only as many children as the chapter has rows are used; for example, row 2 has
                // 6, and any extra children stay hidden.
                if (i < PAGE_ITEM_POS[contentIdx].Length)
                {
                    child.gameObject.SetActive(true);
                    Button button = child.Find("Button").GetComponent<Button>();
                    RectTransform rButton = child.Find("Button").GetComponent<RectTransform>();
                    RawImage raw = child.GetComponent<RawImage>();
                    // A chapter not yet reached: with currentIndex 2 and contentIdx 2, chapter 3
                    // is locked, its buttons are disabled and item 1 loads "career_3_01_null".
                    if ((contentIdx + 1) > currentIndex)
                    {
                        button.interactable = false;
                        raw.texture = LoadImg(itemsPath + "career_" + ((contentIdx + 1)) + "_0" + (i + 1) + "_null", "png");
                    }
                    else
                    {
                        button.interactable = true;
                        // In the reached chapter each item follows lockedCurrent, so an item shows
                        // its full image only after its unlock effect has played.
                        if ((contentIdx + 1) == currentIndex)
                        {//显示其解锁否
                            if (lockedCurrent[i].Equals('1'))
                            {
                                raw.texture = LoadImg(itemsPath + "career_" + (contentIdx + 1) + "_0" + (i + 1), "png");
                            }
                            else
                            {
                                raw.texture = LoadImg(itemsPath + "career_" + (contentIdx + 1) + "_0" + (i + 1) + "_null", "png");
                            }
                        }
                        else
                        {
                            // Earlier chapters are complete, so they always load the full image.
                            raw.texture = LoadImg(itemsPath + "career_" + (contentIdx + 1) + "_0" + (i + 1), "png");
                        }
                    }
                    if (raw.texture != null)
                    {
                        raw.texture.wrapMode = TextureWrapMode.Clamp;
                    }

                    // Native size first, so the button offsets below can use the texture's own
                    // width and height.
                    raw.SetNativeSize();
                    raw.transform.localPosition = new Vector3(PAGE_ITEM_POS[contentIdx][i][0] + offsetX,
                        -PAGE_ITEM_POS[contentIdx][i][1], 0); //原来是多个家具摆在一左右，所以需要偏移offsetX 之一家具确定了后
                                                              //将其设置在中央，PAGE_ITEM_POS[contentIdx][i][0] + offsetX
                    raw.rectTransform.SetSiblingIndex(PAGE_ITEM_POS[contentIdx][i][2]);
                    rButton.sizeDelta = new Vector2(PAGE_ITEM_POS[contentIdx][i][5], PAGE_ITEM_POS[contentIdx][i][6]);
                    // The button is placed relative to the image centre: -width/2 + [3] is
                    // measured from the left edge. For example, a 400-wide texture with [3] = 60
                    // gives x = -140.
                    rButton.localPosition = new Vector3(-raw.texture.width / 2 + PAGE_ITEM_POS[contentIdx][i][3],
                        raw.texture.height / 2 + PAGE_ITEM_POS[contentIdx][i][4], 0);
                }
                else
                {
                    child.gameObject.SetActive(false);
                }
            }
        }
        setHand(prefabIdx, contentIdx);
    }
    private void setHand(int prefabIdx, int contentIdx)
    {
        // The hand is always hidden first and only shown again when every condition below holds.
        handPoin[prefabIdx].gameObject.SetActive(false);
        // No hand on the extra page past the last chapter.
        if (contentIdx == total) return;
        // Needs a chapter other than the first, the reached chapter on screen, and the hint not
        // yet recorded for this chapter by updateGuideIndicator.
        if (currentIndex != 1 && contentIdx > 0 && contentIdx + 1 == currentIndex && isShowIndicator())
        {
            int order = 0;
            Transform handPiont = null;
            for (int i = 0; i < currentProgress.Count; i++)
            {
                // UnlockOrder holds 1-based item numbers for the chapter, read at contentIdx + 2,
                // which here equals currentIndex + 1; subtracting 1 gives the child name to look
                // for.
                order = CareerMeta.Get(contentIdx + 2).UnlockOrder[i] - 1;
                // The first item in unlock order that is still short of its target gets the hand.
                // If no child has that name, the loop goes on to the next item.
                if (currentProgress[order] < targetProgress[order])
                {
                    for (int j = 0; j < scrollRect.content.GetChild(prefabIdx).childCount; j++)
                    {
                        if (scrollRect.content.GetChild(prefabIdx).GetChild(j).name.Equals(string.Empty + order))
                        {
                            handPiont = scrollRect.content.GetChild(prefabIdx).GetChild(j);
                            break;
                        }
                    }
                    if (handPiont != null)
                    {
                        handPoin[prefabIdx].localPosition = handPiont.localPosition;
                        handPoin[prefabIdx].localScale = Vector3.one;
                        handPoin[prefabIdx].gameObject.SetActive(true);
                        break;
                    }
                }
            }
        }
    }
    IEnumerator updateOneFrame()
    {
        // Waiting for the end of the frame lets the scroll content finish its layout before its
        // position is reset.
        yield return new WaitForEndOfFrame();//在这一帧的结束时刻执行语句 
        scrollRect.velocity = Vector2.zero;
        scrollRect.content.anchoredPosition = Vector2.zero;
        if (RateAdaptation.Instance.Rate == -1)//异形屏
        {
            // For Rate -1, a 1920x1440 screen gives height 1440, difY 360 and offsetY 200, so the
            // content ends at y = -200.
            float height = 1920f * RateAdaptation.Instance.GameHeight / RateAdaptation.Instance.GameWidth;
            float difY = height - 1080f;
            offsetY = (int)(difY * 200f / 360f);
            scrollRect.content.anchoredPosition -= new Vector2(0, offsetY);
        }
        this.transform.localScale = Vector3.one;
    }
    /// <summary>
    /// 收到收集界面的协议返回后
    /// </summary>
    private void CollectionRecieve(BackBean backBeans)
    {
        // The reply carries the reached chapter, the progress lists and the honor flag string;
        // both the page on screen and currentIndex start at the reached chapter.
        HonorDataBack result = JsonUtility.FromJson<HonorDataBack>(backBeans.back);
        MainUI.Instance.PassUpgrade = result.showView;
        pageIndex = currentIndex = result.honorId;
        string flag = backBeans.honor;
        // Only the last character of the honor string decides the red dot: "0" means no dot.
        if (flag.Substring(flag.Length - 1).Equals("0")) isBookRed = false;
        else isBookRed = true;
        PlayerData.Instance.honorLv = currentIndex;
        currentProgress = result.current;
        targetProgress = result.target;
        for (int i = 0; i < currentProgress.Count; i++)
        {
            // Queued only if the item is reached, has not played locally and has a non-zero
            // target. The loop indexes lockedCurrent, so the list must not have more than six
            // entries.
            if (currentProgress[i] >= targetProgress[i] && lockedCurrent[i].Equals('0') && targetProgress[i] != 0)//加起来就是需要播放解锁动画的
            {
                unlockAnimationIndex.Add(i);//记下 
            }
        }
        initTitle();
        initCondition();

        // With currentIndex 6, past the last chapter, index becomes 5, and no chapter matches
        // currentIndex - 1 below, so all five chapters count as complete.
        int index = currentIndex == (PAGE_ITEM_POS.Length + 1) ? currentIndex - 1 : currentIndex;

        // For currentIndex 3: row 2 adds only its reached items, from CareerMeta row 4; rows 1 and
        // 0 add all their items, from rows 3 and 2.
        for (int i = index - 1; i >= 0; i--)//比如解锁了第三章，那么去上两章的家具，然后将已经解锁的当前第三章的家具存起来
        {
            if (i == currentIndex - 1)
            {
                for (int j = 0; j < PAGE_ITEM_POS[i].Length; j++)
                {
                    if (currentProgress[j] >= targetProgress[j])
                    {
                        unlocked.Add(CareerMeta.Get(i + 2).Furniture[j]);//加入已经解锁的家具ID集合
                    }
                }
            }
            else
            {
                for (int j = 0; j < PAGE_ITEM_POS[i].Length; j++)
                {
                    unlocked.Add(CareerMeta.Get(i + 2).Furniture[j]);//加入已经解锁的家具ID集合
                }
            }
        }
        gameObject.transform.localScale = Vector3.one;
        // After the open animation: if guide step 2 is unfinished, the first tutorial prefab opens
        // and step 2 is marked. If step 4 is unfinished, a later one opens and the unlock queue
        // waits for guideClick(4). Otherwise effects play at once without guide timing.
        MainUI.Instance.ShowFullPanelAnim(this.gameObject, () =>
        {
            callback?.Invoke();
            if (!isPassGuideStep(2))//第2步结束，第3步开始，即进入档案馆引导
            {
                guideOBJ = Instantiate(guidePrefabs[2], transform);
                updateGuideFlag(2);
                canClick = true;
            }
            else if (!isPassGuideStep(4))//即解锁引导
            {
                guideOBJ = Instantiate(guidePrefabs[3], transform);
                canClick = true;
            }
            else
            {
                runLockAnimation(false);
            }
        });
    }
    //进度解锁动画
    private void runLockAnimation(bool cont)
    {
        if (unlockAnimationIndex.Count > 0)
        {
            // Effects go on content child 0 while currentIndex is 1 and on child 1 otherwise; the
            // item is found by its child name, which equals its index.
            int idx = currentIndex == 1 ? 0 : 1;
            int chindCount = scrollRect.content.GetChild(idx).childCount;
            for (int i = 0; i < chindCount; i++)
            {
                if (scrollRect.content.GetChild(idx).GetChild(i).name.Equals(unlockAnimationIndex[0].ToString()))
                {
                    Instantiate(unloadPrefab, scrollRect.content.GetChild(idx).GetChild(i));
                    break;
                }
            }
            // The coroutine ends in unlockAnimationFinish, which dequeues and calls back here, so
            // queued items play strictly one after another.
            StartCoroutine(unlockAnimationTime(cont, idx));
        }
        else//没有解锁动画，直接进入播等级的动画
        {
            // An empty queue goes straight to the chapter-completion checks.
            unlockAnimationFinish(cont);
        }
    }

    IEnumerator unlockAnimationTime(bool isGuide, int idx)
    {
        //解锁家具亮度变高
        int chindCount = scrollRect.content.GetChild(idx).childCount;
        for (int i = 0; i < chindCount; i++)
        {
            if (scrollRect.content.GetChild(idx).GetChild(i).name.Equals(unlockAnimationIndex[0].ToString()))
            {
                RawImage raw = scrollRect.content.GetChild(idx).GetChild(i).GetComponent<RawImage>();
                // Fades the item to full alpha over 0.45 s while its texture switches to the
                // unlocked image; for currentIndex 2 and item 0 that is
                // "Collection/career_2_01.png".
                DOTween.ToAlpha(() => raw.color, C => raw.color = C, 1f, .45f);
                scrollRect.content.GetChild(idx).GetChild(i).GetComponent<RawImage>().texture =
                LoadImg(itemsPath + "career_" + currentIndex + "_0" + (unlockAnimationIndex[0] + 1), "png");
                // The cache is updated before the waits, so the effect does not play again if the
                // screen closes partway through.
                lockedCurrent[unlockAnimationIndex[0]] = '1';
                saveLocalProgress();
                break;
            }
        }
        // Plain timing is 0.45 s + 0.5 s; guide mode adds 0.2 s and 1.5 s, 2.65 s per item in all.
        yield return new WaitForSeconds(.45f);
        if (isGuide)
        {
            yield return new WaitForSeconds(.2f);
        }
        //此后执行解锁家具的升级ｐｏｐ框动画
        //判断是否将所有家具解锁
        for (int i = 0; i < chindCount; i++)
        {
            if (scrollRect.content.GetChild(idx).GetChild(i).name.Equals(unlockAnimationIndex[0].ToString()))
            {
                RawImage raw = scrollRect.content.GetChild(idx).GetChild(i).GetComponent<RawImage>();
                // The second fade takes the same item down to alpha 0.2 over 0.5 s.
                DOTween.ToAlpha(() => raw.color, C => raw.color = C, .2f, .5f);
                break;
            }
        }
        //这里提前减少了
        yield return new WaitForSeconds(.5f);
        if (isGuide)
        {
            yield return new WaitForSeconds(1.5f);
        }
        unlockAnimationFinish(isGuide);
    }
    /// <summary>
    /// 解锁动画后回调的函数，里面含有unlockAnimationFinish作为回调函数，将动画一个一个的播完
    /// </summary>
    /// <param name="conti"></param>
    private void unlockAnimationFinish(bool conti)
    {
        // Removes the finished head item, then restarts the chain for the next one; only when the
        // queue is empty does control fall through.
        if (unlockAnimationIndex.Count > 0)
        {
            unlockAnimationIndex.RemoveAt(0);
            runLockAnimation(conti);
            return;
        }
        // Clicks are enabled here, though the upgrade branch below disables them again until
        // upgradeFinish.
        canClick = true;
        if (unlockAnimationIndex.Count == 0)//当这一章解锁动画播放完后，进入下一章
        {
            // The guide branches below apply only while currentIndex is 1; each one that opens a
            // prefab returns, so the upgrade check waits.
            if (isPassGuideStep(2) && (!isPassGuideStep(4)) && currentIndex == 1)
            {
                guideOBJ = Instantiate(guidePrefabs[3], transform);
                return;
            }

            if (isPassGuideStep(4) && (!isPassGuideStep(5)) && currentIndex == 1)
            {
                int count = 0;
                for (int i = 0; i < currentProgress.Count; i++)
                {
                    if (currentProgress[i] >= targetProgress[i])
                    {
                        count++;
                    }
                }
                // The step-5 guide opens only when some but not all items are reached; for
                // example, 1 of 4.
                if (count >= 1 && count < targetProgress.Count)
                {
                    guideOBJ = Instantiate(guidePrefabs[5], transform);
                    return;
                }
            }
            if (isPassGuideStep(6) && !isPassGuideStep(7) && currentIndex == 1)
            {
                // Step 7 points at item 1. If that item is already reached, the step is marked
                // done without showing anything.
                if (currentProgress[1] < targetProgress[1])
                {
                    guideOBJ = Instantiate(guidePrefabs[7], transform);
                    return;
                }
                else
                {
                    updateGuideFlag(7);
                }
            }
            bool canUpGrade = true;
            for (int i = 0; i < currentProgress.Count; i++)
            {
                if (currentProgress[i] < targetProgress[i])
                {
                    canUpGrade = false;
                    break;
                }
            }
            // A progress list with a single target never triggers the chapter upgrade.
            if (targetProgress.Count == 1) canUpGrade = false;
            if (canUpGrade)//防止超过最顶那章
            {
                canClick = false;
                nextLevelObj.SetActive(true);
                blackMastOBJ.SetActive(true);
                RemoteTextureManager.Instance.AddPhotoPicTask(PlayerData.Instance.UserPhoto.ToString(),
                    headImg.gameObject, (tex) =>
                    {
                        if (tex != null && tex.name != "none")
                        {
                            headImg.texture = tex;
                        }
                    });

                // The next chapter row is pageIndex + 1, capped at total; with total 5, pageIndex
                // 4 and 5 both read row 5.
                nextLevelObj.transform.Find("head").GetComponent<RawImage>().texture = LoadImg(titlePath + "avatar_" + //下一章的图片
                    CareerMeta.Get((pageIndex + 1) < total + 1 ? pageIndex + 1 : total).CareerNamePic, "png");
                string name = PlayerPrefs.GetString("SetLanguage_", SystemLanguage.English.ToString());
                string str = CareerMeta.Get((pageIndex + 1) < total + 1 ? pageIndex + 1 : total).CareerNamePic;
                if (name != SystemLanguage.English.ToString())
                {
                    str = string.Format("{0}_{1}", str, name);
                }
                nextLevelObj.transform.Find("titleImg").GetComponent<RawImage>().texture = LoadImg(titlePath + str, "png");

                nextLevelObj.transform.Find("head/Mask/HeadImg").GetComponent<RawImage>().texture = headImg.texture;

                // The name row is pageIndex + 2 unless capped; a null row clears the text.
                CareerMeta meta = CareerMeta.Get((pageIndex + 1) < total + 1 ? pageIndex + 2 : total);
                if (meta != null)
                {
                    string textIndex = TextContentMeta.GetText(meta.CareerName);
                    if (!string.IsNullOrEmpty(textIndex))
                    {
                        nextLevelObj.transform.Find("titleText").GetComponent<Text>().text = TextContentMeta.GetText(11347) + textIndex;
                    }
                    else
                    {
                        nextLevelObj.transform.Find("titleText").GetComponent<Text>().text = string.Empty;
                    }
                }
                else
                {
                    nextLevelObj.transform.Find("titleText").GetComponent<Text>().text = string.Empty;
                }
                // The clip plays while the value-1 request is in flight, and unlockNextTitle
                // handles the reply.
                animtion.Play();
                NetWork.Instance.NetWortRequest("info_honor", JsonUtility.ToJson(new NormalInfoSend() { value = 1, msg = string.Empty }), unlockNextTitle);
            }
            else
            {
                // Nothing to upgrade, so control goes back to the main UI check.
                MainUI.Instance.CheckPassUpgrade();
            }
        }
    }

    private bool isShowIndicator()
    {
        // Character 21 is read as a single digit; it holds the last chapter for which the hand
        // hint was dismissed.
        string sIdex = string.Empty + PlayerData.Instance.guideDate1[21];
        int index = int.Parse(sIdex);
        if (index == currentIndex)
        {
            return false;
        }
        return true;
    }
    private void updateGuideIndicator()
    { //把数字插入guideDate1中，index为1为插入
        // Writes currentIndex as text at position 21, rebuilds guideDate, saves it under "Guide" +
        // UserId and sends it with value 98; the reply is ignored.
        string strGuideDate1 = PlayerData.Instance.guideDate1.Remove(21, 1).Insert(21, string.Empty + currentIndex);    //4字节后每个新手引导状态
        //guideDate为引导已进行 4字节
        PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(strGuideDate1, 1);
        PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
        NetWork.Instance.NetWortRequest("info_guide", JsonUtility.ToJson(//服务器返回后  什么都不做
            new NormalInfoSend()
            { value = 98, msg = PlayerData.Instance.guideDate.ToString() }), (BackBean) => { });
    }
    /// <summary>
    /// 是否要进入新手引导之档案馆界面引导
    /// </summary>
    /// <returns></returns>
    private bool isPassGuideStep(int step)
    {
        // Step n maps to character 13 + n - 1, so step 8 is position 20; '0' means not done, and
        // any other character counts as done.
        if (PlayerData.Instance.guideDate1[13 + (step - 1)].Equals('0'))//step为2 对应10位 13+1即14位
        {//上述值依次为 0 1 2
            return false;
        }
        return true;
    }
    /// <summary>
    /// 更改下一次玩家是否进入基础引导的值
    /// </summary>
    private void updateGuideFlag(int currentStep)
    { //将数字插入guideDate1中，数字为1 则插入，这里就是去数字去步骤10 11 12 13等  guideDate1基础引导部分应该就13位
        // Uses the same step-to-position mapping to write '1', then saves locally and sends it to
        // the server like updateGuideIndicator.
        string strGuideDate1 = PlayerData.Instance.guideDate1.Remove(13 + (currentStep - 1), 1).
            Insert(13 + (currentStep - 1), "1");
        PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(strGuideDate1, 1);
        PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
        NetWork.Instance.NetWortRequest("info_guide", JsonUtility.ToJson(
            new NormalInfoSend()
            { value = 98, msg = PlayerData.Instance.guideDate.ToString() }), (x) => { });//服务器返回后  什么都不做
    }
    /// <summary>
    /// 关闭指引
    /// </summary>
    /// <param name="step"></param>
    public void closeGuide(int step)
    {
        // Destroys the current guide object before marking its step done; step 8 also hands
        // control back to the main UI check.
        Destroy(guideOBJ);//流程本身是需要销毁旧的guide
        updateGuideFlag(step);//那么将完成此步更新进服务器

        if (step == 8)
        {
            MainUI.Instance.CheckPassUpgrade();
        }
    }
    //进入下一步引导
    public void guideClick(int step)
    {
        // Tutorial prefabs call this with their step number; steps not listed do nothing.
        switch (step)
        {
            case 2://进入档案馆
                if (!isPassGuideStep(3))
                {
                    guideOBJ = Instantiate(guidePrefabs[3], transform);
                }
                break;
            case 3://进入第一章
                 // Opens the popup for item 2; clickImage returns early if clicks are currently
                 // blocked.
                 clickImage(2);
                break;
            case 4://解锁
                // Step 4 closes the popup and shade, blocks clicks and plays the queued unlock
                // effects with the longer guide timing.
                Destroy(popup);//因为解锁动画是在下一关解锁点给服务器发完消息后执行的，服务器返回后关闭，执行解锁动画，这时解锁动画本身就处于主界面
                                //同时解锁点击物销毁
                shade.gameObject.SetActive(false);
                canClick = false;
                runLockAnimation(true);
                break;
            case 5://解锁房间之进入商场
                if (!isPassGuideStep(5))
                {
                    updateGuideFlag(5);
                }
                errorNum = 0;
                // openRoom also returns early when clicks are blocked.
                openRoom();//
                break;
            case 7://进入解锁点
                clickImage(1);//第一个家具ID，有些则是1，有些则是2，这里点第个是根据ID来进入的
                if (!isPassGuideStep(7))
                {
                    updateGuideFlag(7);
                }
                break;
            case 8:
                // Re-runs the hand placement on page 1 for chapter row 1.
                setHand(1, 1);//动动picture OK
                break;
        }
    }
    /// <summary>
    /// 缓存解锁信息
    /// </summary>
    private void saveLocalProgress()
    {
        // Always writes the whole six-character array.
        PlayerPrefs.SetString("Collection_" + PlayerData.Instance.UserId, new string(lockedCurrent));
    }
    /// <summary>
    /// 解锁下一章节
    /// </summary>
    /// <param name="backBeans"></param>
    private void unlockNextTitle(BackBean backBeans)
    {
        // The reply is for the newly reached chapter, so the progress lists and the red dot are
        // replaced the same way CollectionRecieve does.
        HonorDataBack result = JsonUtility.FromJson<HonorDataBack>(backBeans.back);
        pageIndex = currentIndex = result.honorId;
        string flag = backBeans.honor;
        if (flag.Substring(flag.Length - 1).Equals("0")) isBookRed = false;//是不是被下一章解锁过
        else isBookRed = true;
        PlayerData.Instance.honorLv = currentIndex;
        currentProgress = result.current;
        targetProgress = result.target;
        // The new chapter's items have not played yet, so the cache goes back to six zeros and is
        // saved.
        lockedCurrent = new char[] { '0', '0', '0', '0', '0', '0' };
        saveLocalProgress();
        // Only up to chapter 5; content child pageIndex - 1 is capped at 2, so pageIndex 4 or 5
        // uses child 2.
        if (pageIndex < PAGE_ITEM_POS.Length + 1)
        {
            setPageButton(pageIndex < 3 ? pageIndex - 1 : 2);
            updateBook(pageIndex);
        }
    }
    //收集点击控制
    private bool canClick
    {
        get { return canClickBool; }
        set
        {
            // Each change is forwarded to collectionSlider as well.
            canClickBool = value;
            collectionSlider.canClick(value);
        }
    }
    private Texture2D LoadImg(string imgName, string format)//从AB包加载图片
    {
        // For example, "Collection/career_1_01" with "png" requests "Collection/career_1_01.png".
        string completeImgName = imgName + "." + format;
        WWW www = GlobalTools.LoadFromCacheOrDownload(string.Empty, completeImgName, true);
        // Spins until the request finishes, so each call blocks the frame until the texture is
        // available.
        while (!www.isDone)
        {
        }
        return www.textureNonReadable;

    }

    public void setAnimationFrame()//设置动画的下一帧
    {
        Transform head = transform.Find("head");
        // The end point is the head position shifted by the screen size difference; at 2340x1080
        // the x shift is -576 - 210 = -786 and the y shift is 490.
        Vector2 pos = head.GetComponent<RectTransform>().anchoredPosition + new Vector2(-576 - (RateAdaptation.Instance.GameWidth - 1920f) / 2,
            490 + (RateAdaptation.Instance.GameHeight - 1080f) / 2);
        AnimationClip clip = animtion.GetClip("An_ch_fx2");
        Keyframe[] x = new Keyframe[4];
        Keyframe[] y = new Keyframe[4];
        x[0] = new Keyframe(0, -1630);
        y[0] = new Keyframe(0, -25);
        x[1] = new Keyframe(1f / 3, -50);
        y[1] = new Keyframe(1f / 3, -25);
        x[2] = new Keyframe(2.333333f, 50);
        y[2] = new Keyframe(2.333333f, -25);
        // Four keys: the first three are fixed positions over the first 2.33 s, and the last at
        // 2.6 s lands on the computed head position.
        x[3] = new Keyframe(2.6f, pos.x);
        y[3] = new Keyframe(2.6f, pos.y);
        AnimationCurve Xcurve = new AnimationCurve(x);
        AnimationCurve Ycurve = new AnimationCurve(y);
        // Replaces the anchored-position curves of the "NextLevel" path in the clip, so this must
        // run before the clip reaches those keys.
        clip.SetCurve("NextLevel", typeof(RectTransform), "m_AnchoredPosition.x", Xcurve);
        clip.SetCurve("NextLevel", typeof(RectTransform), "m_AnchoredPosition.y", Ycurve);
    }
    public void upgradeFinish()
    {
        // After the slider reaches the next page, the mask is removed and clicks return; guide
        // step 8 opens once, otherwise control goes to the main UI check.
        collectionSlider.moveToNextPage(() =>
        {
            blackMastOBJ.SetActive(false);
            canClick = true;
            if (!isPassGuideStep(8))//当解锁了下一章，进第三步流程
            {
                guideOBJ = Instantiate(guidePrefabs[8], transform);
                updateGuideFlag(8);
            }
            else
            {
                MainUI.Instance.CheckPassUpgrade();
            }
        });
    }
    //打开家具弹窗
    public void clickImage(int idx)
    {
        if (!canClick) return;
        openPopup();
        bool isFinish = false;
        // Only the reached chapter can show a progress popup; other chapters always open the
        // finished popup, since later chapters have disabled buttons.
        if (pageIndex == currentIndex) //这后面需要添加弹窗动画
        {
            if (currentProgress[idx] < targetProgress[idx])//未达成
            {
                //跳转
                gotoType = CareerMeta.Get(pageIndex + 1).Goto[idx];
                popup = Instantiate(popupProgress, transform);
                setPopupText(popup.transform, idx, false);
                popup.transform.Find("bg/progress/text").GetComponent<Text>().text = "(" + currentProgress[idx] + "/" + targetProgress[idx] + ")";
                // The bar is 800 units wide when full; integer math gives 3/5 progress a width of
                // 3 * 800 / 5 = 480.
                popup.transform.Find("bg/progress/Image").GetComponent<RectTransform>().sizeDelta = new Vector2(currentProgress[idx] * 800 / targetProgress[idx], 36);
                popup.transform.Find("bg/GOTO/Text").GetComponent<Text>().text = TextContentMeta.GetText(12077);
            }
            else
            {
                popup = Instantiate(popupFinish, transform);
                setPopupText(popup.transform, idx, true);
                isFinish = true;
            }

            // The first popup opened in a chapter records the hint and hides all three hands.
            if (isShowIndicator())
            {
                updateGuideIndicator();
                for (int i = 0; i < 3; i++)
                {
                    handPoin[i].gameObject.SetActive(false);
                }
            }
        }
        else //已达成
        {
            popup = Instantiate(popupFinish, transform);
            setPopupText(popup.transform, idx, true);
        }
        // isFinish is true only for a reached item in the current chapter, which lets the popup
        // open guide step 4.
        StartCoroutine(updateOneFrameForPopup(isFinish));
    }
    //设置提示弹窗的文本
    private void setPopupText(Transform popup, int i, bool isFinish)
    {
        popup.Find("bg/title").GetComponent<Text>().text
            = FurnitureNameMeta.GetName(CareerMeta.Get(pageIndex + 1).Furniture[i]);
        popup.Find("bg/conditionTitle").GetComponent<Text>().text = TextContentMeta.GetText(11348);
        popup.Find("bg/Text").GetComponent<Text>().text = TextContentMeta.GetText(11349);
        // The condition text is filled with the meta Num for finished items and with the server
        // target otherwise.
        popup.Find("bg/condition").GetComponent<Text>().text =
            string.Format(TextContentMeta.GetText(CareerMeta.Get(pageIndex + 1).Condition[i]), isFinish ? CareerMeta.Get(pageIndex + 1).Num[i] : targetProgress[i]);
    }

    public void openRoom()
    {
        // Clicks stay blocked until the shop panel reports back through one of its callbacks.
        if (!canClick) return;
        canClick = false;
        openPopup();
        MainUI.Instance.LoadingStart();
        NetWork.Instance.NetWortRequest("info_honor", JsonUtility.ToJson(new NormalInfoSend() { value = 4, msg = string.Empty }), getRoomInfo);
    }

    private void getRoomInfo(BackBean backBean)
    {
        HonorDataBack result = JsonUtility.FromJson<HonorDataBack>(backBean.back);
        // The exhibit string is kept in loadRoomInfo, and each unlocked id becomes a row {id, 1,
        // -1} in either branch.
        loadRoomInfo = result.exhibit;
        inRoomStock = new int[unlocked.Count][];
        if (loadRoomInfo == null)
        {
            for (int i = 0; i < unlocked.Count; i++)
            {
                inRoomStock[i] = new int[3];
                inRoomStock[i][0] = unlocked[i];
                inRoomStock[i][1] = 1;
                inRoomStock[i][2] = -1;
            }
        }
        else
        {
            for (int i = 0; i < unlocked.Count; i++)
            {
                inRoomStock[i] = new int[3];
                inRoomStock[i][0] = unlocked[i];
                inRoomStock[i][1] = 1;
                inRoomStock[i][2] = -1;
            }
        }
        MissionMeta meta = MissionMeta.Get(19998);
        TypeIconMeta typeIcon = TypeIconMeta.Get(meta.Scene[0]);
        // The first callback gets a finish flag, and false means the load failed; the second runs
        // when the shop panel ends and re-enables clicks.
        MainUI.Instance.ShowFullPanel<ShopViewFullMgr>(false, true).Init(meta, typeIcon, (finish) =>
        {
            MainUI.Instance.LoadingEnd();
            if (!finish)
            {
                canClick = true;
                errorNum++;
                NetWork.Instance.SendError(923, string.Empty, 1);
                // The first failure shows a retry popup; the second and later failures show the
                // error popup with a help option. Both retries call openRoom again.
                if (errorNum > 1)
                {//网络网速异常
                    CommonPopupMgr.Instance.ShowErrorPopup(13132, 13133, 12011, 12002, 12106,
                        () => { openRoom(); }, null,
                        () => { CommonPopupMgr.Instance.ShowHelp(13140, 13141); },
                        null);
                }
                else
                {
                    CommonPopupMgr.Instance.ShowPopup(13036, 13037, 12011, 12002, () => { openRoom(); }, null, null);
                }

            }
        }, () =>
        {
            // While in chapter 1, the step-7 guide is shown when the shop closes; step 6 is marked
            // done on any close.
            if (!isPassGuideStep(7) && currentIndex == 1)
            {
                guideOBJ = Instantiate(guidePrefabs[7], transform);
            }
            if (!isPassGuideStep(6))
            {
                updateGuideFlag(6);
            }
            canClick = true;
        },null);
    }

    /// <summary>
    /// 点家具之后点击查看按钮进入看家具
    /// </summary>
    /// <param name="FurnitureFileName"></param>
    public void openFurnitureDetail(string FurnitureFileName, string fName)//打开详情弹窗 target可传home里面的需要展示的店铺家具图片名 FurnitureMeta表的StockFile内容
    {
        // Parented to this object's parent rather than to this panel, so it sits beside the
        // collection screen.
        popup = Instantiate(popupFurnitureDetail, transform.parent);
        popup.transform.Find("BackImg/NameText").GetComponent<Text>().text = fName;
        RemoteTextureManager.Instance.AddFuniturePicTask(FurnitureFileName,
            popup, (tex) =>
            {
                popup.transform.Find("BackImg/LoadingGo").gameObject.SetActive(false);
                popup.transform.Find("BackImg/FurnitureImg").GetComponent<RawImage>().texture = tex;
            });

        // Uses the default false flag, so no guide follows this popup.
        StartCoroutine(updateOneFrameForPopup());//对于popup单独开来一个协程进行一个缩放最终显示，不然动画那里总会先显示１帧后进行一个动画
    }
    //打开说明书
    public void openBook()
    {
        if (!canClick) return;
        openPopup();
        popup = Instantiate(popupBook, transform);
        // The book image comes from the CareerBrief of CareerMeta at pageIndex + 1 and is sized in
        // getCollectionBookCallback.
        RemoteTextureManager.Instance.AddCollectionBookTask(CareerMeta.Get(pageIndex + 1).CareerBrief,
            popup, getCollectionBookCallback);

        StartCoroutine(updateOneFrameForPopupBook());
        // The red dot is cleared on the server only when the reached chapter's book is opened
        // while the dot is shown.
        if (currentIndex == pageIndex && isBookRed)
        {
            NetWork.Instance.NetWortRequest("info_honor", JsonUtility.ToJson(new NormalInfoSend() { value = 2, msg = "0" }), updateBookRed);
        }
    }
    private void getCollectionBookCallback(Texture2D texture)
    {
        RawImage image = popup.transform.Find("Scroll View/Viewport/Content/Image").GetComponent<RawImage>();
        image.texture = texture;
        float width = RateAdaptation.Instance.GameWidth;
        // Scales to the game width while keeping aspect ratio; a 1000x3000 image at width 2340
        // becomes 2340x7020.
        float height = (float)image.texture.height * RateAdaptation.Instance.GameWidth / image.texture.width;
        image.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
        image.transform.localPosition = Vector3.zero;
        // The scroll content is resized to match, so the whole image can be scrolled.
        image.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
        popup.transform.Find("LoadingGo").gameObject.SetActive(false);
    }
    //更新说明书小红点
    private void updateBookRed(BackBean backBean)
    {
        // The reply body is not read; any reply clears the dot and refreshes the book button.
        isBookRed = false;
        updateBook(pageIndex);
    }

    private IEnumerator updateOneFrameForPopupBook()
    {
        yield return new WaitForEndOfFrame();//在这一帧的结束时刻执行语句 
        // Resets the book scroll to the top after layout has run.
        popup.transform.Find("Scroll View").GetComponent<ScrollRect>().velocity = Vector2.zero;
        popup.transform.Find("Scroll View").GetComponent<ScrollRect>().content.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// 对于popup单独开来一个协程进行一个缩放最终显示
    /// </summary>
    /// <returns></returns>
    private IEnumerator updateOneFrameForPopup(bool isGuideFinish=false)
    {
        // Scaled to zero at once so the popup does not show for one frame before ShowPopup2
        // animates it in.
        popup.transform.localScale = Vector3.zero;
        yield return new WaitForEndOfFrame();//在这一帧的结束时刻执行语句
        if (!isGuideFinish)
        {
            MainUI.Instance.ShowPopup2(popup, shade, null);
        }
        else
        {
            // For a finished current-chapter item, guide step 4 opens once the popup has appeared,
            // and the step is marked.
            MainUI.Instance.ShowPopup2(popup, shade, () =>
            {
                if (!isPassGuideStep(4))
                {
                    guideOBJ = Instantiate(guidePrefabs[4], transform); updateGuideFlag(4);
                }
            });
        }
    }

    private void openPopup()
    {
        // Only plays the click sound; each popup opener calls it first.
        MusicTool.Instance.PlaySound();
    }
    public void closePopup()
    {
        // The popup is destroyed only after the hide animation completes.
        MainUI.Instance.HidePopup2(popup, shade, () => { Destroy(popup); }, true);
    }
    public void closePanel()
    {
        // Closing is refused while clicks are blocked, so the panel cannot close mid-animation or
        // during a request.
        if (!canClick) return;
        MainUI.Instance.HideFullPanelAnim(gameObject, () => { Destroy(this.gameObject); });
    }
    //帮助
    public void OnHelp()
    {
        // Plays the click sound, then opens the FAQ entry for this screen.
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowFaq(11501);
    }
    public void OnClickTitle()
    {
        // Plays the click sound, then shows a fixed informational popup.
        MusicTool.Instance.PlaySound();
        CommonPopupMgr.Instance.ShowPopup(13156, 13157, 12003, null);
    }
}
