/*
 * Runs a two-image banner carousel in which two skewed images take turns sliding from a back slot
 * into the front slot. Each incoming image gets the next picture from a list built from remotely
 * fetched slide textures, ordered by current missions when three arrive. Start records three slot
 * positions and the two corner shapes and loads the first picture into img2. Update checks every
 * frame whether other panels cover the carousel, refreshes the list every 3 seconds while idle,
 * and after 3 uncovered seconds starts a sine-eased slide. AnimationFinish then parks the outgoing
 * image in the back slot with the next picture and swaps the roles of the two images.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix]
[ReflectionUse]
public class ScrewImageMgr : MonoBehaviour
{
    /// <summary>
    /// Front-shape corner markers: setScrew copies them into an image's skew offsets, and a slide
    /// morphs the incoming image's left corners toward leftTop and leftBottom.
    /// </summary>
    public Transform leftTop;
    public Transform leftBottom;
    public Transform rightTop;
    public Transform rightBottom;

    /// <summary>
    /// Back-shape corner markers, applied by setScrew2 to whichever image waits behind.
    /// </summary>
    public Transform leftTop2;
    public Transform leftBottom2;
    public Transform rightTop2;
    public Transform rightBottom2;

    public Texture2D defaultImage;

    public UISkewImage img;
    public UISkewImage img2;
    public UnityEngine.UI.Image mask;
    /// <summary>
    /// Phase speed in radians per second; at 4 a full ease from -π/2 to π/2 takes π/4, about 0.79
    /// seconds.
    /// </summary>
    float xSpeed;
    /// <summary>
    /// Idle seconds counted while the list is present and uncovered; reaching 3 starts a slide.
    /// </summary>
    float showTime;
    /// <summary>
    /// Picture indexes of img and img2; idx starts at -1 because Start loads no list picture into
    /// img.
    /// </summary>
    int idx;
    int idx2;
    /// <summary>
    /// Slot positions: 0 is the exit point beyond the front, 1 the front, 2 the back.
    /// </summary>
    Vector2[] pos;
    bool anim;
    /// <summary>
    /// needChange means img is sliding into the front, needChange2 means img2 is; Start sets them
    /// opposite and AnimationFinish flips both, so exactly one is true.
    /// </summary>
    bool needChange;
    bool needChange2;
    Vector3 target;
    Vector3 target2;

    float revise;

    List<ScrewPackage> imageList = new List<ScrewPackage>();
    bool isSlide;
    bool isSecondLoad;
    Transform fullPanel;
    GameObject popupShade;
    GameObject halfShade;
    GameObject missPanel;
    GameObject votePanel;
    GameObject workPanel;
    /// <summary>
    /// Start positions of both images and the incoming image's starting left corners, captured once
    /// per slide so every frame interpolates from fixed points.
    /// </summary>
    Vector3 tmp;
    Vector3 tmp2;
    Vector3 tmpScrew;
    Vector3 tmpScrew2;

    float dis;
    float curDis;
    /// <summary>
    /// Eased progress from 0 to 1, derived from curDis.
    /// </summary>
    float animRate;
    float updateTime;
    bool isCovered;

    /// <summary>
    /// Keeps Update idle until Start has looked up the scene objects.
    /// </summary>
    bool isInitSuccess;

    public ScrewImageMgr()
    {
        xSpeed = 4f;
        pos = new Vector2[3];
    }
    void Start()
    {
        isInitSuccess = false;
        //计算search使用的坐标
        pos[0] = img.transform.localPosition - (img2.transform.localPosition - img.transform.localPosition);
        pos[1] = img.transform.localPosition;
        pos[2] = img2.transform.localPosition;
        if (mask != null)
        {
            // Raycasts then hit only the mask's pixels whose alpha is above this tiny threshold.
            mask.alphaHitTestMinimumThreshold = 0.00001f;
        }
        // Update reads these objects every frame to decide whether the carousel is covered.
        fullPanel = GameObject.Find("MainCanvas/MainPanel/FullPanelRoot").transform;
        halfShade = GameObject.Find("MainCanvas/MainPanel/PanelRoot/Shadow");
        popupShade = GameObject.Find("MainCanvas/MainPanel/PopupRoot/Shadow");
        missPanel = GameObject.Find("MainCanvas/MainPanel/FullPanelRoot/MissionPanel");
        votePanel = GameObject.Find("MainCanvas/MainPanel/FullPanelRoot/VoteView");
        workPanel = GameObject.Find("MainCanvas/MainPanel/FullPanelRoot/GameLevel");
        anim = false;
        showTime = 0;
        needChange = false;

        needChange2 = true;

        isSlide = false;
        isSecondLoad = false;

        // First slide: img leaves the front toward pos[0] while img2 enters the front from pos[2].
        target = pos[0];
        target2 = pos[1];

        setScrew(img);
        setScrew2(img2);
        idx = -1;
        idx2 = 0;
        updateImage();
        if (imageList.Count == 1)
        {
            isSecondLoad = false;
        }
        else if (imageList.Count > 1)
        {
            loadSprite(img2, idx2);
            isSecondLoad = true;
        }

        isInitSuccess = true;
    }
    void updateImage()
    {
        // A null list clears isSlide, which stops new slides; otherwise imageList is rebuilt from
        // the list on every call.
        var list = RemoteTextureManager.Instance.SlideTexture();
        if (list != null)
        {
            if (list.Count == 3)
            {
                checkSortImage(list);
            }
            else
            {
                // Any count other than three keeps just the first two entries in server order.
                imageList.Clear();
                imageList.Add(list[0]);
                imageList.Add(list[1]);
            }
            isSlide = true;
            if (!isSecondLoad)
            {
                isSecondLoad = true;
                loadSprite(img2, idx2);
            }
        }
        else
        {
            isSlide = false;
        }
    }

    void checkSortImage(List<ScrewPackage> list2)
    {
        var date = NetWork.Instance.SystemTime;
        // Today's date as a yyyyMMdd integer keys the mission index.
        int currTime = int.Parse(date.ToString("yyyyMMdd"));
        // Missions listed for today that are running now, in ascending id order.
        List<MissionMeta> missionMetas = MissionIndexMeta.Get(currTime).Design.Where(x => MissionMeta.Get(x).IsMissionNow()).OrderBy(x => x).Select(MissionMeta.Get).ToList();

        // With no running mission the server order is kept.
        if (missionMetas.Count == 0)
        {
            imageList.Clear();
            imageList.AddRange(list2.Take(3));
            return;
        }
        // Read before re-sorting, so it is the largest running id; the three ids above it are
        // appended below.
        int maxMissionId = missionMetas[missionMetas.Count - 1].MissionId;

        //剩余时间排序
        missionMetas = missionMetas.OrderBy(x => x.GetMissionTimeRemaining()).ToList();

        //任务类型优先级：客服任务（1）> 推荐关卡任务（101以上）> 赚分任务（4）> 其他任务
        missionMetas = missionMetas.OrderBy(
            x => x.Type == 1 ? 0 : x.Type > 100 ? 1 : x.Type == 4 ? 2 : 3)
            .ToList();

        //添加作品页画面
        for (int i = 1; i <= 3; i++)
        {
            // The appended entries come after all running missions but still go through the
            // completion sort and the level filter.
            missionMetas.Add(MissionMeta.Get(maxMissionId + i));
        }

        //完成任务排序
        missionMetas = missionMetas.OrderBy(x => PlayerData.Instance.MissionFinish(x.MissionId)).ToList();

        //去掉无法访问任务数据
        var level = LevelPrizeMeta.GetLv(PlayerData.Instance.Exp);
        // Missions whose first Limit value exceeds the player's level are dropped.
        missionMetas.RemoveAll(x => x.Limit[0] > level);

        //把素材改了
        imageList.Clear();
        // The first three missions choose pictures by name match on Back; fewer than three left
        // after filtering fall back to the server order below.
        for (int i = 0; i < 3 && i < missionMetas.Count; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                // The first of the three server pictures whose name contains the mission's Back
                // string is taken; a mission with no match adds nothing.
                if (list2[j].name.Contains(missionMetas[i].Back))
                {
                    imageList.Add(list2[j]);
                    break;
                }
            }
        }
        // Any unmatched mission leaves fewer than three entries, so all matches are discarded.
        if (imageList.Count < 3)
        {
            imageList.Clear();
            for (int i = 0; i < 3; i++)
            {
                imageList.Add(list2[i]);
            }
        }
    }


    /// <summary>
    /// Gives an image the front shape by copying all four front corner markers.
    /// </summary>
    void setScrew(UISkewImage image)
    {
        image.OffsetLeftTop = leftTop.localPosition;
        image.OffsetLeftButtom = leftBottom.localPosition;
        image.OffsetRightTop = rightTop.localPosition;
        image.OffsetRightButtom = rightBottom.localPosition;
    }

    /// <summary>
    /// Gives an image the back shape; both images get it before entering the front.
    /// </summary>
    void setScrew2(UISkewImage image)
    {
        image.OffsetLeftTop = leftTop2.localPosition;
        image.OffsetLeftButtom = leftBottom2.localPosition;
        image.OffsetRightTop = rightTop2.localPosition;
        image.OffsetRightButtom = rightBottom2.localPosition;
    }
    Vector3 getAnimationPos(Vector3 v1, Vector3 v2)
    {
        // Linear step from v1 to v2 by animRate: 0 returns v1, 1 returns v2, 0.5 the midpoint.
        return v1 - (v1 - v2).normalized * Vector3.Distance(v1, v2) * animRate;
    }
    void updateAnimationProgress()
    {
        // Maps sin from -1..1 onto 0..1; starting the phase at -π/2 makes the rate ease in from 0
        // and reach 1 at π/2.
        curDis += Time.deltaTime * xSpeed;
        animRate = (Mathf.Sin(curDis) + 1.0f) / 2.0f;
    }
    void StartAnimationSet()
    {
        anim = true;
        showTime = 0;
        // Phase -π/2 makes animRate start at 0, so the first frame begins at the captured
        // positions.
        curDis = -Mathf.PI / 2;
        tmp = img.transform.localPosition;
        tmp2 = img2.transform.localPosition;
        if (needChange)
        {
            dis = Vector2.Distance(img.transform.localPosition, target);
            tmpScrew = img.OffsetLeftTop;
            tmpScrew2 = img.OffsetLeftButtom;
        }
        else
        {
            dis = Vector2.Distance(img2.transform.localPosition, target2);
            tmpScrew = img2.OffsetLeftTop;
            tmpScrew2 = img2.OffsetLeftButtom;
        }
    }
    /// <summary>
    /// Only the incoming image's left corners morph toward the front shape; its right corners keep
    /// the back shape's values.
    /// </summary>
    void ChangePositionNShape()
    {
        updateAnimationProgress();
        img.transform.localPosition = getAnimationPos(tmp, target);
        img2.transform.localPosition = getAnimationPos(tmp2, target2);

        if (needChange)
        {
            img.OffsetLeftTop = getAnimationPos(tmpScrew, leftTop.localPosition);
            img.OffsetLeftButtom = getAnimationPos(tmpScrew2, leftBottom.localPosition);
        }
        if (needChange2)
        {
            img2.OffsetLeftTop = getAnimationPos(tmpScrew, leftTop.localPosition);
            img2.OffsetLeftButtom = getAnimationPos(tmpScrew2, leftBottom.localPosition);
        }

    }
    void Update()
    {
        if (!isInitSuccess)
        {
            return;
        }
        // More than three children under the full panel root also counts as covered.
        if (halfShade.activeSelf || popupShade.activeSelf || missPanel.activeSelf || workPanel.activeSelf ||
            votePanel.activeSelf || fullPanel.childCount > 3)
        {
            isCovered = true;
        }
        else
        {
            isCovered = false;
        }
        updateTime += Time.deltaTime;
        // The refresh waits until no slide is running, and its timer resets only when it runs.
        if (updateTime >= 3 && !anim)
        {
            updateTime = 0;
            updateImage();
        }
        // Without a list or while covered, a slide already under way still finishes, but showTime
        // stops advancing and no new slide starts.
        if (!isSlide || isCovered)
        {
            if (!anim)
                return;
        }

        if (!anim)
        {
            showTime += Time.deltaTime;
        }

        if (showTime >= 3)
        {
            StartAnimationSet();
        }
        if (anim)
        {
            ChangePositionNShape();
            // Ends the slide once the incoming image is within 1 unit of the front slot, comparing
            // x and y only.
            if (Vector2.Distance(needChange ? (Vector2)img.transform.localPosition : (Vector2)img2.transform.localPosition, needChange ? (Vector2)target : (Vector2)target2) < 1f)
            {
                AnimationFinish();
            }
        }
    }

    void AnimationFinish()
    {
        anim = false;
        // img2 just reached the front: img jumps to the back slot, moves to last sibling, takes
        // the back shape and the picture after idx2, and becomes the next incoming image.
        if (needChange2)
        {
            img.transform.localPosition = pos[2];
            img.transform.SetAsLastSibling();
            needChange = true;
            needChange2 = false;
            target = pos[1];
            target2 = pos[0];
            idx = idx2 + 1;
            // Wraps the index: with three pictures and idx2 = 2, idx becomes 0.
            if (idx > imageList.Count - 1)
            {
                idx = 0;
            }
            loadSprite(img, idx);
            setScrew2(img);
        }
        else if (needChange)
        {
            // Mirror case: img reached the front, so img2 is parked behind with the picture after
            // idx.
            img2.transform.localPosition = pos[2];
            img2.transform.SetAsLastSibling();
            needChange = false;
            needChange2 = true;
            target = pos[0];
            target2 = pos[1];
            idx2 = idx + 1;
            if (idx2 > imageList.Count - 1)
            {
                idx2 = 0;
            }
            loadSprite(img2, idx2);
            setScrew2(img2);
        }
    }

    void loadSprite(UISkewImage image, int id)
    {
        // Builds a new sprite over the whole texture, centred pivot, each time a picture is
        // loaded.
        image.sprite = Sprite.Create(imageList[id].texture, new Rect(0, 0, imageList[id].texture.width, imageList[id].texture.height), new Vector2(0.5f, 0.5f));
    }


    public void ToTaskList()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowFullPanel<MissionPanelMgr>(true, true).Init();
        // Loads the user's work list with an empty callback before entering the works page.
        DataCache.Instance.LoadWorkList(PlayerData.Instance.UserId, feeds => { }, 1, false);
        ScrewImageCtrl.instance.EnterWorksPage(0);
        ScrewImageCtrl.instance.SendTaskPoint(ScrewImageCtrl.FROM_SCREW);
    }

}

/// <summary>
/// Pairs a slide texture with its name, which checkSortImage matches against mission Back strings.
/// </summary>
class ScrewPackage
{
    public string name;
    public Texture2D texture;
    public ScrewPackage(string name, Texture2D texture)
    {
        this.name = name;
        this.texture = texture;
    }
}
