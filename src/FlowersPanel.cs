/*
 * Builds a scrollable grid of collectible flowers, tracks each flower's fragment and star
 * progress, and runs a server-timed countdown button and a chain of tutorial prompts. Start picks
 * the activated flower metadata, seeds zero-progress FlowerBean entries, orders them by OrderBy
 * and then requests the player's flower list. The reply overwrites those entries and starts
 * initUI, which spawns the grid over several frames and plays the open animation. Resorting,
 * fragment updates and the detail popup all share the flowers dictionary, keyed by furniture id,
 * and allImages, indexed by creation slot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class FlowersPanel : MonoBehaviour
{

    [SerializeField]
    GameObject flowerObj;

    [SerializeField]
    RectTransform content;

    [SerializeField]
    GameObject flowerDetail;

    [SerializeField]
    Image shade;

    [SerializeField]
    GameObject loadingObj;
    
    [SerializeField]
    GameObject coverObj;

    [SerializeField]
    Sprite[] orderTexture;

    [SerializeField]
    Image orderBtn;

    [SerializeField]
    Sprite[] timeTexture;

    [SerializeField]
    Image timeBtn;

    [SerializeField]
    Text timeText;

    [SerializeField]
    Button timeButton;

    [SerializeField]
    GameObject timeRedDot;

    [SerializeField]
    Text unlockProgress;

    [SerializeField]
    GameObject flowerFragmentObj;

    [SerializeField]
    GameObject[] guidesObj;

    /// <summary>
    /// These are grid margins in local units. Start recomputes offsetX when Rate is 1 so that the
    /// six columns and their gaps sit centred on GameWidth.
    /// </summary>
    int offsetX = 44;
    int offsetY = 120;
   
    /// <summary>
    /// itemDis is the extra gap between columns and stays zero unless the Rate branch in Start
    /// widens it. lineCount is the column count. Start replaces imageCount with the number of
    /// activated flowers.
    /// </summary>
    int itemDis = 0;
    int lineCount = 6;
    int imageCount = 64;
    Vector2 flowerSize;

    public static FlowersPanel instance;
    /// <summary>
    /// This is true while the grid shows nameOrder order. reSort flips it after each layout, so the
    /// saved FlowerSort value is 0 for list order and 1 for star order.
    /// </summary>
    bool orderByList = false;
    bool canResort = true;
    GameObject popup;

    /// <summary>
    /// The slot index here is the creation index, not the current screen position. nameOrder[slot]
    /// holds that flower's offset from 900001.
    /// </summary>
    Transform[] allImages;
    int[] nameOrder;
    /// <summary>
    /// leftTime holds the countdown seconds, which Update decrements. curTime is the same value
    /// truncated to whole seconds.
    /// </summary>
    float leftTime = 0;
    float startTime = 0;
    int curTime = 0;
    string timeString;
    /// <summary>
    /// The open-animation completion invokes this directly, so init has to run before the animation
    /// finishes.
    /// </summary>
    System.Action callback;

    Dictionary<int, FlowerBean> flowers = new Dictionary<int, FlowerBean>();
    int unlockCount = 0;

    /// <summary>
    /// This stays false until init runs, and it is false again while a countdown request is waiting
    /// for its reply.
    /// </summary>
    bool canClickTimeBtn = false;

    void Start()
    {
        instance = this;
        // The panel stays hidden at scale zero until initUI has built the grid and restores the
        // scale to one.
        transform.localScale = Vector3.zero;
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        if (RateAdaptation.Instance.Rate == 1)
        {
            // allHeight is the height that 1080 would need at the game's aspect ratio. The column
            // gap grows linearly with how far allHeight exceeds 1920, and offsetX then centres six
            // 305-wide cells plus five gaps. Example: with a GameWidth of 2340 and a GameHeight of
            // 1080, allHeight is 2340, itemDis is 420*49/420 = 49, and offsetX is
            // (2340-1830-245)/2 = 132.
            float allHeight = 1080 * RateAdaptation.Instance.GameWidth / RateAdaptation.Instance.GameHeight;
            itemDis = (int)((allHeight - 1920) * (566 - 517) / (986 - 566));
            offsetX = (RateAdaptation.Instance.GameWidth - 305 * 6 - itemDis * 5) / 2;
        }
        imageCount = 0;
        List<int> temp = new List<int>();
        List<int> tempName = new List<int>();
        // The loop scans 170 consecutive metadata ids starting at 900001 and keeps only those with
        // IsActivate == 1. Each kept flower gets a bean with no pieces or stars, and its pieceneed
        // is taken from Stars[1].
        for (int i = 0; i < 170; i++)
        {
            if (FurnitureFlowerMeta.Get(900001 + i).IsActivate == 1)
            {
                imageCount ++;
                FurnitureFlowerMeta mm = FurnitureFlowerMeta.Get(900001 + i);
                FlowerBean fb = new FlowerBean();
                fb.id = (int)mm.FurnitureId;
                fb.piece = 0;
                fb.pieceneed = (int)mm.Stars[1];
                fb.redpoint = 0;
                fb.star = 0;
                // Dictionary.Add throws if two activated entries share a FurnitureId.
                flowers.Add((int)mm.FurnitureId, fb);
                temp.Add(FurnitureFlowerMeta.Get(900001 + i).OrderBy);
                // The stored offset is used later as 900001 + offset to look up the dictionary, so
                // those lookups rely on FurnitureId matching the metadata id.
                tempName.Add(i);
            }
        }

        nameOrder = new int[imageCount];
        int tmp = 0, result = 0, index = 0;
        // This is a selection sort. Each pass takes the smallest remaining OrderBy, with the
        // strict comparison keeping the earlier entry on ties, and then removes it. Example:
        // OrderBy values 30, 10 and 20 for offsets 0, 1 and 2 give a nameOrder of 1, 2, 0.
        for (int i = 0; i < imageCount; i ++)
        {
            tmp = 999999;
            for (int j = 0; j < temp.Count; j ++)
            {
                if (tmp > temp[j])
                {
                    tmp = temp[j];
                    result = tempName[j];
                    index = j;
                }
            }
            nameOrder[i] = result;
            temp.RemoveAt(index);
            tempName.RemoveAt(index);
        }

        NetWork.Instance.NetWortRequest("flower_list", JsonUtility.ToJson(new NormalInfoSend { value = 0, msg = "0" }), FlowerListRecieve);
    }

    void FlowerListRecieve(BackBean backBeans)
    {
        // Server entries replace the defaults by id, so any flower missing from the reply keeps
        // zero progress. The wait value seeds the countdown.
        FlowerListBack backBean = JsonUtility.FromJson<FlowerListBack>(backBeans.back);
        leftTime = backBean.wait;
        for (int i = 0; i < backBean.flowers.Count; i++)
        {
            flowers[backBean.flowers[i].id] = backBean.flowers[i];
        }

        StartCoroutine(initUI());
    }

    private bool IsShelf(int Year, int Month, int Day)
    {
        DateTime shelfTime = new DateTime(Year, Month, Day, 0, 0, 0);
        if (DateTime.Compare(shelfTime, NetWork.Instance.SystemTime) > 0)//上架时间晚于当前时间
        {
            return false;
        }
        else//上架时间早于或等于当前时间
        {
            return true;
        }
    }

    public void init(System.Action action)
    {
        callback = action;
        canClickTimeBtn = true;
    }

    IEnumerator initUI()
    {
        flowerSize = flowerObj.GetComponent<RectTransform>().sizeDelta;
        allImages = new Transform[imageCount];
        // Rows round up, so 64 flowers across 6 columns need 11 rows. The height is added to the
        // content's existing size, with margins above and below.
        int rows = imageCount % lineCount == 0 ? imageCount / lineCount : imageCount / lineCount + 1;
        content.GetComponent<RectTransform>().sizeDelta += new Vector2(0, rows * flowerSize.y + offsetY * 2);
        for (int i = 0; i < imageCount; i++)
        {
            GameObject temp = Instantiate(flowerObj, content);
            temp.transform.localPosition = getPosition(i);
            string name = "" + (i + 1);
            allImages[i] = temp.transform;
            FlowerPanelItem itemUI = temp.GetComponent<FlowerPanelItem>();
            itemUI.init(flowers[900001 + nameOrder[i]]);
            if (flowers[900001 + nameOrder[i]].star > 0)
            {
                unlockCount++;
            }
            // The coroutine yields after slots 0, 5, 10 and so on, which spreads the instantiation
            // across frames.
            if (i % 5 == 0)
                yield return new WaitForEndOfFrame();
        }
        // At this point the grid shows nameOrder order. A saved preference of 1 switches it to
        // star order through reSort, and when no key is saved yet, 0 is stored.
        orderByList = true;
        if (PlayerPrefs.HasKey("FlowerSort"))
        {
            if (PlayerPrefs.GetInt("FlowerSort") == 1)
            {
                canResort = true;
                reSort();
            }
        }
        else
            PlayerPrefs.SetInt("FlowerSort", orderByList ? 0 : 1);


        unlockProgress.text = unlockCount + " / " + imageCount;
        // While a countdown is still running, the button is disabled and shows the waiting sprite.
        // Otherwise it shows the ready state and text 12054.
        if (leftTime > 0)
        {
            timeButton.interactable = false;
            timeRedDot.SetActive(false);
            timeBtn.sprite = timeTexture[1];
        }
        else
        {
            timeButton.interactable = true;
            timeRedDot.SetActive(true);
            timeBtn.sprite = timeTexture[0];
            timeText.text = TextContentMeta.GetText(12054);
        }

        // This stops any scroll inertia and returns to the top after the content was resized.
        content.parent.parent.GetComponent<ScrollRect>().velocity = Vector2.zero;
        content.anchoredPosition = Vector2.zero;

        transform.localScale = Vector3.one;
        // After the callback runs, the first unpassed step among 2, 3 and 4 is opened. Step 6
        // opens only once step 5 has passed, and step 7 only once step 6 has passed. Step 5 is
        // never opened from here.
        MainUI.Instance.ShowFullPanelAnim(gameObject, ()=>
        {
            callback();
            
            clearGuideData();

            if (!isPassGuideStep(2))
            {
                openGuideStep(2);
            }
            else if (!isPassGuideStep(3))
            {
                openGuideStep(3);
            }
            else if (!isPassGuideStep(4))
            {
                openGuideStep(4);
            }
            else if (isPassGuideStep(5) && !isPassGuideStep(6))
            {
                openGuideStep(6);
            }
            else if(isPassGuideStep(6) && !isPassGuideStep(7))
            {
                openGuideStep(7);
            }
            startTime = Time.time;
        });
    }

    Vector3 getPosition(int idx)
    {
        // The column is idx % lineCount and the row is idx / lineCount. Rows go downward, with a
        // spacing of the cell height plus 3. Example: idx 7 with 300x300 cells, itemDis 0, offsetX
        // 44 and offsetY 120 lands at (344, -726).
        return new Vector3((idx % lineCount * flowerSize.x) + offsetX + itemDis * (idx % lineCount), (-idx / lineCount - 1) * (flowerSize.y +3) - offsetY, 0);
    }

    public static Texture2D LoadImg(string imgName, string format)
    {
        // The path is "Flowers/<name>.<format>". The method returns only after the load reports
        // done.
        string url = "Flowers/" + imgName + "." + format;
        var www = GlobalTools.LoadFromCacheOrDownload(string.Empty, url);

        while (!www.isDone)
        { } 
        return www.textureNonReadable;
    }


    void Update()
    {
        // Example: a curTime of 3725 formats as 01:02:05. Each field is zero-padded to two digits,
        // and hours above 99 simply print more digits.
        if (leftTime > 0)
        {
            leftTime -= Time.deltaTime;
            curTime = (int)leftTime;
            if (curTime <= 0)
            {
                leftTime = 0;
                curTime = 0;
            }
            timeString = ((curTime / 3600) > 9 ? "" + (curTime / 3600) : "0" + (curTime / 3600)) + ":";
            timeString += ((curTime % 3600 / 60) > 9 ? "" + (curTime % 3600 / 60) : "0" + (curTime % 3600 / 60)) + ":";
            timeString += ((curTime % 60) > 9 ? "" + (curTime % 60) : "0" + (curTime % 60));
            timeText.text = timeString;

            // leftTime is set to 0 here, so this ready-state reset runs only once per countdown.
            if (curTime == 0)
            {
                leftTime = 0;
                timeButton.interactable = true;
                timeRedDot.SetActive(true);
                timeBtn.sprite = timeTexture[0];
                timeText.text = TextContentMeta.GetText(12054);
            }
        }
    }

    public void clickTimeButton()
    {
        // Only one countdown request can be pending at a time. flowerTimeBack re-enables the
        // button.
        if (canClickTimeBtn)
        {
            canClickTimeBtn = false;
            NetWork.Instance.NetWortRequest("flower_countdown", JsonUtility.ToJson(new NormalInfoSend { value = 0, msg = "0" }), flowerTimeBack);
        }
    }

    void flowerTimeBack(BackBean backBeans)
    {
        canClickTimeBtn = true;
        FlowerCountdownBack backBean = JsonUtility.FromJson<FlowerCountdownBack>(backBeans.back);
        // When state is 0, the new wait is applied only if the reply carries pieces. Any other
        // state always applies it. In both cases the button switches to waiting only when the wait
        // is positive.
        if (backBean.state == 0)
        {
            if (backBeans.pieces.Count > 0)
            {
                leftTime = backBean.wait;
                if (leftTime > 0)
                {
                    timeButton.interactable = false;
                    timeRedDot.SetActive(false);
                    timeBtn.sprite = timeTexture[1];
                }
            }
        }
        else
        {
            leftTime = backBean.wait;
            if (leftTime > 0)
            {
                timeButton.interactable = false;
                timeRedDot.SetActive(false);
                timeBtn.sprite = timeTexture[1];
            }
        }
    }

    public void addFramgment(int id, int count)
    {
        // Example: a flower with 8 pieces, 2 stars and a pieceneed of 10 that receives 3 more
        // reaches 11, so its redpoint becomes 1. An unknown id throws KeyNotFoundException.
        flowers[id].piece += count;
        if (flowers[id].star < 5 && flowers[id].piece >= flowers[id].pieceneed)
        {
            flowers[id].redpoint = 1;
        }
        updateFlower(flowers[id]);
        if (popup != null)
        {
            FlowerDetail tmpScript = popup.GetComponent<FlowerDetail>();
            if (tmpScript != null)
            {
                // The open detail popup is updated only if it shows the same flower and the count
                // is positive.
                if (tmpScript.getID() == id && count > 0) {
                    tmpScript.updateFragment(count);
                }
            }
        }
    }

    /// <summary>
    /// This makes fragmentAnimationFinish open the step-4 guide at most once per panel instance.
    /// </summary>
    bool isOpen4 = false;

    public void fragmentAnimationFinish()
    {
        if (!isOpen4)
        {
            if (isPassGuideStep(3) && !isPassGuideStep(4))
            {
                isOpen4 = true;
                openShader(false);
                openGuideStep(4);
            }
        }
    }

    public void openShader(bool open)
    {
        // When opened, the shade starts fully transparent and moves to the last sibling so it
        // draws above the other children. When closed, its alpha is reset to 0.5 before it is
        // hidden.
        if (open)
        {
            shade.color = new Color(shade.color.r, shade.color.g, shade.color.b, 0);
            shade.gameObject.SetActive(true);
            shade.transform.SetAsLastSibling();
            shade.transform.localScale = Vector3.one;
        }
        else
        {
            shade.color = new Color(shade.color.r, shade.color.g, shade.color.b, 0.5f);
            shade.gameObject.SetActive(false);
        }
    }

    public void reSort()
    {
        if (!canResort)
            return;
        canResort = false;
        if (orderByList)
        {
            // Each pass picks the flower with the most stars, then the most pieces, then the
            // lowest slot. result[i] is the allImages slot shown at screen position i. Example:
            // slots 0, 1 and 2 with star/piece values of 1/5, 2/0 and 1/7 give a result of 1, 2,
            // 0.
            int[] result = new int[imageCount];

            List<int> temp = new List<int>();
            List<int> tempPiece = new List<int>();
            List<int> tempName = new List<int>();
            for (int i = 0; i < imageCount; i++)
            {
                temp.Add(flowers[900001 + nameOrder[i]].star);
                tempPiece.Add(flowers[900001 + nameOrder[i]].piece);
                tempName.Add(i);
            }

            int tmp = 0, tmpPiece = 0, tmpName = 0;
            int index = 0;

            for (int i = 0; i < imageCount; i++)
            {
                // The -1 sentinels let the first candidate win each pass, since stars and pieces
                // start at zero.
                index = -1; tmp = -1; tmpPiece = -1; tmpName = -1;
                for (int j = 0; j < temp.Count; j++)
                {
                    if (tmp < temp[j] || (tmp == temp[j] && tmpPiece < tempPiece[j]) || (tmp == temp[j] && tmpPiece == tempPiece[j] && tmpName > tempName[j]))
                    {
                        tmp = temp[j];
                        tmpPiece = tempPiece[j];
                        tmpName = tempName[j];
                        index = j;
                    }
                }
                result[i] = tempName[index];
                temp.RemoveAt(index);
                tempPiece.RemoveAt(index);
                tempName.RemoveAt(index);
            }

            for (int i = 0; i < imageCount; i++)
            {
                allImages[result[i]].localPosition = getPosition(i);
            }

        }
        else
        {
            // The else branch restores the nameOrder layout, where the slot and the screen
            // position match.
            for (int i = 0; i < imageCount; i++)
            {
                allImages[i].localPosition = getPosition(i);
            }
        }

        orderByList = !orderByList;
        orderBtn.sprite = orderTexture[orderByList ? 0 : 1];
        canResort = true;
    }

    public void openShop()
    {
    }

    public void openDetail(int fid)
    {
        // This replaces any earlier popup reference, and closeDetail acts on the latest one.
        popup = Instantiate(flowerDetail, transform);
        popup.GetComponent<FlowerDetail>().setID(flowers[fid]);
        StartCoroutine(updateOneFrameForPopup());
    }

    IEnumerator updateOneFrameForPopup()
    {
        // The popup is kept at scale zero for one frame before ShowPopup2 animates it in.
        popup.transform.localScale = Vector3.zero;
        yield return new WaitForEndOfFrame();
        MainUI.Instance.ShowPopup2(popup, shade, null);
        // Opening the flower that the step-7 guide points at marks step 7 as passed and removes
        // the guide.
        if (guide7 != null)
        {
            if (popup.GetComponent<FlowerDetail>().getID() == guide7.flowerId)
            {
                updateGuideFlag(7);
                Destroy(guide7.gameObject);
            }
        }
    }

    public void updateFlower(FlowerBean flower)
    {
        // The fields are copied into the stored bean instead of replacing the bean, so every
        // holder of that object sees the new values.
        flowers[flower.id].piece = flower.piece;
        flowers[flower.id].pieceneed = flower.pieceneed;
        flowers[flower.id].redpoint = flower.redpoint;
        flowers[flower.id].star = flower.star;
        // idx starts as the raw offset and is replaced by the screen slot whose nameOrder matches
        // the offset.
        int idx = flower.id - 900001;
        for (int i = 0; i < imageCount; i++)
        {
            if (nameOrder[i] == flower.id - 900001)
            {
                idx = i;
                break;
            }
        }
        FlowerPanelItem itemUI = allImages[idx].GetComponent<FlowerPanelItem>();
        itemUI.init(flowers[flower.id]);
        // The unlocked total is recounted from scratch over all flowers.
        int unlockCount = 0;
        for (int i = 0; i < imageCount; i++)
        {
            if (flowers[900001 + nameOrder[i]].star > 0)
            {
                unlockCount++;
            }
        }
        unlockProgress.text = unlockCount + " / " + imageCount;
    }

    public void closePanel()
    {
        // The current order is saved as 0 for list order or 1 for star order before the hide
        // animation plays, and the panel is destroyed afterwards.
        PlayerPrefs.SetInt("FlowerSort", orderByList ? 0 : 1);
        MainUI.Instance.HideFullPanelAnim(gameObject, () =>
        {
            Destroy(gameObject);
        });
    }

    public void closeDetail()
    {
        MainUI.Instance.HidePopup2(popup, shade, () =>
        {
            Destroy(popup);
            // Closing a detail is what opens step 6 once step 5 has passed.
            if (isPassGuideStep(5) && !isPassGuideStep(6))
            {
                openGuideStep(6);
            }
        });
    }

    public void OnHelp()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowFaq(11401);
    }

    public void RecordingSort()
    {
        PlayerPrefs.SetInt("FlowerSort", orderByList ? 0 : 1);
    }

    public void openGuideStep(int step)
    {
        if (!isPassGuideStep(step))
        {
            // guidesObj is indexed directly by the step number, so it needs at least step+1
            // entries.
            FlowerPopup guide = Instantiate(guidesObj[step], transform).GetComponent<FlowerPopup>();
            guide.guideStep = step;

            if (step == 4)
            {
                // The step-4 guide targets flower 900015, whose offset is 900015 % 1000 - 1 = 14.
                // If that offset is not found, the fallback slot is 6. Example: slot 14 is column
                // 2, row 2, so the guide sits at (2*width, -2*(height+3)), without margins.
                int id = 900015;
                guide.flowerId = id;
                int idx = 6;
                for (int i = 0; i < imageCount; i++)
                {
                    if (nameOrder[i] == id % 1000 - 1)
                    {
                        idx = i;
                        break;
                    }
                }

                float px = (idx % lineCount * flowerSize.x);
                float py = (-idx / lineCount) * (flowerSize.y + 3);
                guide.setPosition(px, py);
            }


            if (step == 7)
            {
                // The step-7 guide becomes a child of the cell for offset 56, so it follows that
                // cell when reSort moves it. A zero anchoredPosition places it on the cell's
                // anchors.
                int id = 900057;
                guide.flowerId = id;

                int idx = 6;
                for (int i = 0; i < imageCount; i++)
                {
                    if (nameOrder[i] == id % 1000 - 1)
                    {
                        idx = i;
                        break;
                    }
                }
                for (int i = 0; i < nameOrder.Length; i++)
                {
                    if (nameOrder[i] == id % 1000 - 1)
                    {
                        guide.transform.SetParent(allImages[i]);
                        break;
                    }
                }
                if (PlayerPrefs.GetInt("FlowerSort") == 0)
                {
                    guide.setHandPosition(0, 0);
                }
                else
                {
                    guide.setHandPosition(0, 0);
                }
                guide.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                guide7 = guide;
            }
        }

    }

    /// <summary>
    /// openGuideStep sets this, and updateOneFrameForPopup consumes it.
    /// </summary>
    FlowerPopup guide7;

    public bool isPassGuideStep(int step)
    {
        // Steps map to characters starting at index 22 of guideDate1, so step 2 reads index 23 and
        // step 7 reads index 28. Any character other than '0' counts as passed.
        char res = PlayerData.Instance.guideDate1[22 + (step - 1)];
        if (res.Equals('0'))
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    public static void updateGuideFlag(int currentStep)
    {
        if (PlayerData.Instance.guideDate1[22 + (currentStep - 1)] == '0')
        {
            // This runs only while the flag is still '0'. It writes '1' at the step's position,
            // rebuilds guideDate, stores it locally under "Guide" plus UserId, and sends it to the
            // server with value 98, ignoring the reply.
            string guideTemp = PlayerData.Instance.guideDate1.Remove(22 + (currentStep - 1), 1).Insert(22 + (currentStep - 1), "1");
            PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(guideTemp, 1);
            PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
            NetWork.Instance.NetWortRequest("info_guide",
                JsonUtility.ToJson(new NormalInfoSend { value = 98, msg = PlayerData.Instance.guideDate.ToString() }),
                (BackBean x) =>{}
            );
        }
    }

    void clearGuideData()
    {
    }
}
