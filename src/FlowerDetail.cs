/*
 * Shows one flower's detail view: picture, star row, name, intro, route text, fragment progress
 * bar and upgrade button, and plays the unlock or upgrade effects. The owner calls setID before
 * Start runs, because Start reads flowerBean and imgID. Start fills the texts, sizes the button
 * label and builds one clickable underline object for each rendered line of the route text. A
 * coroutine then waits a frame to open guide popups and request a remote image. upgrade sends a
 * network request; its reply writes new values into flowerBean, refreshes the view through init,
 * notifies FlowersPanel and chains timed coroutines that end in a reward popup and the extra star.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System;
using XLua;


//花详情2
[Hotfix]
[ReflectionUse]
public class FlowerDetail : MonoBehaviour {

    /*界面组件*/
    [SerializeField] private Text title;
    [SerializeField] private Text fname;
    [SerializeField] private Text intro;
    [SerializeField] private Text way;
    [SerializeField] private Text proTxt;
    [SerializeField] private Text upgradeTxt;  //装饰和升级按钮文字
    [SerializeField] private Button upgradeBtn;  //升级按钮
    [SerializeField] private GameObject[] stars;  //星级星星
    [SerializeField] private GameObject lineObj;  //途径多行
    [SerializeField] private GameObject shadowUnLock;  //解锁时的遮罩
    [SerializeField] private GameObject shadowUpGrade;  //升级时的遮罩
    [SerializeField] private GameObject ringUpGrade;  //升级时的光圈
    [SerializeField] private GameObject starUpGrade;  //升级时的星星
    [SerializeField] private RawImage img;
    [SerializeField] private Image kuangImg;
    [SerializeField] private GameObject gayCover;
    [SerializeField] private Image frame;
    [SerializeField] private RectTransform proRect;
    [SerializeField] private Material gray;
    [SerializeField] private Transform wayArrow;

    /*UI动画*/
    [SerializeField] private Animation animations;

    /*特效*/
    [SerializeField] private ParticleSystem par_Progress;  //进度条上的特效
    [SerializeField] private ParticleSystem par_Star1;  //首次点亮时第一颗星星上的特效
    [SerializeField] private ParticleSystem par_Frame;  //火焰边框特效
    [SerializeField] private ParticleSystem par_UpStar;  //升级时的星星特效
    [SerializeField] private ParticleSystem par_Star2;  //升级之后的星星颜色变深特效

    /*新手引导相关*/
    [SerializeField] private GameObject guide5Obj;
    [SerializeField] private GameObject guide8Obj;
    [SerializeField] private Transform starsParent;
    [SerializeField] private RectTransform shade1;
    [SerializeField] private RectTransform shadeUpgrade;

    /// <summary>
    /// Cached in Start; used for guide-step checks, closing the detail, refreshing the list and
    /// sorting, and its GameObject is destroyed when Goto leaves for another screen.
    /// </summary>
    private FlowersPanel flowersPanel;
    /// <summary>
    /// Copy of flowerBean.id set in setID, used as the key for the local and remote image and for
    /// the meta lookups in Start.
    /// </summary>
    private int imgID;
    /// <summary>
    /// upgradeBack overwrites its piece, pieceneed, redpoint and star before passing it to
    /// flowersPanel.updateFlower.
    /// </summary>
    private FlowerBean flowerBean;
    private bool canUpgradeClick; //升级按钮防止重复点击的标记
    private bool isGuide5;  //第一次详情升级引导
    private bool isGuide8;  //进入鲜花详情引导
    /// <summary>
    /// Holds the guide popup created in updateForGuide so that close and upgradeBack can destroy
    /// it.
    /// </summary>
    private GameObject guidePopup;
    /// <summary>
    /// Widest route-text line in font advance units, filled by the loop in Start and used to place
    /// the guide hand.
    /// </summary>
    private float maxGotoWidth;
    private int starCount;  //激活的星星数

    static UnityAction callbackAction;


    /// <summary>
    /// Needs setID to have run first; with no flowerBean the star loop fails at once.
    /// </summary>
    private void Start() {
        flowersPanel = FlowersPanel.instance;
        canUpgradeClick = true;
        StopAni();
        // The local jpg is shown first; updateForGuide later asks for a remote texture that
        // replaces it through flowerDetailImageBack.
        img.texture = FlowersPanel.LoadImg(imgID + string.Empty, "jpg");  //图
        // stars needs at least five entries; with star 3, stars 0 to 2 are shown and 3 to 4
        // hidden.
        for (int i = 0; i < 5; i++) {  //星级
            if (i < flowerBean.star) {
                stars[i].SetActive(true);
                starCount++;
            }
            else {
                stars[i].SetActive(false);
            }
        }
        init();  //解锁&升级按钮状态
        title.text = FurnitureNameMeta.Get(imgID).FurnitureName;  //名字
        TextFlowerMeta meta = TextFlowerMeta.Get(imgID);
        fname.text = meta.Message.Equals("None") ? string.Empty : meta.Message;
        intro.text = meta.Brief;  //介绍
        way.text = meta.Goto;  //途径
        //装饰&升级按钮文本适配
        upgradeTxt.text = TextContentMeta.GetText(12087);
        shade1.sizeDelta = new Vector2(RateAdaptation.Instance.GameWidth, RateAdaptation.Instance.GameHeight);
        shadeUpgrade.sizeDelta = new Vector2(RateAdaptation.Instance.GameWidth, RateAdaptation.Instance.GameHeight);
        // Forcing the canvas update fills way.cachedTextGenerator for the current text, and
        // requesting the characters makes GetCharacterInfo return real advances in getTextWidth;
        // the line loop below depends on both.
        Canvas.ForceUpdateCanvases();
        way.font.RequestCharactersInTexture(way.text, way.fontSize, FontStyle.Normal);  //获取字符长度为了设置途径分行的间距

        //鲜花详情UI元素紧贴适配
        float ratio = ( 1f * Screen.height) / Screen.width;
        // For a 1920x1080 screen the ratio is 0.5625, so coefficient is 1920/1920 = 1; for
        // 2400x1080 the ratio is 0.45 and it uses 1080/1080 = 1; for 1280x720 it is 1920/1280 =
        // 1.5.
        float coefficient = ratio >= 0.5625f ?  1920f / Screen.width : 1080f / Screen.height;

        float width = 0;
        for (int i = 0; i < upgradeTxt.text.Length; i++) {
            CharacterInfo info;
            upgradeTxt.font.GetCharacterInfo(upgradeTxt.text[i],out info,upgradeTxt.fontSize);
            width = width + info.advance;
        }
        // The label is capped at 168 wide: a summed advance of 200 gives 168, one of 120 keeps
        // 120.
        if (width > 168)
        {
            upgradeTxt.GetComponent<RectTransform>().sizeDelta = new Vector2(168, 30);
        }
        else
        {
            upgradeTxt.GetComponent<RectTransform>().sizeDelta = new Vector2(width, 30);
        }

        // Each line spans from its first character to the next line's first character, or to the
        // text end on the last line. The clone is placed at that character's cursor, scaled by
        // coefficient and lowered by one font size, then moved to x 0 and widened by the line
        // width.
        for (int i = 0; i < way.cachedTextGenerator.lines.Count; i++) {
            UILineInfo line = way.cachedTextGenerator.lines[i];
            int start = line.startCharIdx;
            int end = (i == way.cachedTextGenerator.lines.Count - 1) ? way.text.Length : way.cachedTextGenerator.lines[i + 1].startCharIdx;

            float w = getTextWidth(start, end);
            if (w > maxGotoWidth) {
                maxGotoWidth = w;
            }
            RectTransform obj = Instantiate(lineObj, way.transform).GetComponent<RectTransform>();
            obj.localPosition = way.cachedTextGenerator.characters[start].cursorPos * coefficient - new Vector2(0 , way.fontSize);
            obj.anchoredPosition = new Vector2(0, obj.anchoredPosition.y);
            obj.sizeDelta += new Vector2(w, 0);
            if (i == way.cachedTextGenerator.lineCount - 1) {  //最后一行
                // The last line gets 30 extra width and the arrow is set at its end; other lines
                // are shortened by 15.
                obj.sizeDelta += new Vector2(30, 0);
                (wayArrow as RectTransform).anchoredPosition = new Vector2(w, obj.anchoredPosition.y + 20);
            } else {
                obj.sizeDelta += new Vector2(-15, 0);
            }
            // Every underline clone needs a child named "button"; each one calls Goto.
            obj.Find("button").GetComponent<Button>().onClick.AddListener(Goto);
        }
        StartCoroutine(updateForGuide());
    }

    private IEnumerator updateForGuide()
    {
        // Yields one frame, so the guide checks and popups come after Start's layout work.
        yield return null;
        // Guide 5 shows when step 3 is passed but not 5, and is only marked done in upgradeBack;
        // guide 8 is marked done as soon as it is shown.
        if (flowersPanel.isPassGuideStep(3) && !flowersPanel.isPassGuideStep(5))
        {
            isGuide5 = true;
            guidePopup = Instantiate(guide5Obj, transform.parent);
        }
        if (flowersPanel.isPassGuideStep(7) && !flowersPanel.isPassGuideStep(8)) {
            isGuide8 = true;
            guidePopup = Instantiate(guide8Obj, transform.parent);
            Vector2 txtSize = way.transform.GetComponent<RectTransform>().sizeDelta;
            // The hand goes to the middle of the widest line, half the text height down.
            guidePopup.GetComponent<FlowerPopup>().setHandPosition(maxGotoWidth / 2, -txtSize.y / 2);
            FlowersPanel.updateGuideFlag(8);
        }
        RemoteTextureManager.Instance.AddFlowerDetailTask(imgID + string.Empty , gameObject ,flowerDetailImageBack);
    }

    private void flowerDetailImageBack(Texture2D texture)
    {
        img.texture = texture;
    }

    /// <summary>
    /// Rebuilds the lock look, progress and button state from flowerBean's current fields; Start,
    /// updateFragment and upgradeBack all call it.
    /// </summary>
    private void init() {
        if (flowerBean.star == 0)
        {  //未解锁
            kuangImg.material = gray;  //花框和图标灰化
            img.material = gray;
            gayCover.SetActive(true);
        } else {
            kuangImg.material = null;
            img.material = null;
            gayCover.SetActive(false);
        }

        if (flowerBean.star == 5) {
            proTxt.text = flowerBean.piece + " / --";
            // At five stars the bar is full at 292 and no target is shown.
            proRect.sizeDelta = new Vector2(292, proRect.sizeDelta.y);
        } else {
            proTxt.text = flowerBean.piece + " / " + flowerBean.pieceneed;
            // Bar width scales to 292: 3 of 10 pieces gives 3*292/10, about 87; more pieces than
            // needed clamps to full.
            proRect.sizeDelta = new Vector2(flowerBean.piece > flowerBean.pieceneed ? 292 : flowerBean.piece * 292 / (flowerBean.pieceneed), proRect.sizeDelta.y);
        }

        // The button is enabled only when star is below 5 and piece reaches pieceneed, which
        // includes star 0, where the upgrade is the unlock.
        if (flowerBean.star == 5 || flowerBean.piece < flowerBean.pieceneed)  //不可升级
        {
            upgradeBtn.interactable = false;
            upgradeBtn.GetComponent<Image>().material = gray;
            upgradeTxt.color = new Color32(124, 124, 124, 255);
        }
        else  //可以升级
        {
            upgradeBtn.interactable = true;
            upgradeBtn.GetComponent<Image>().material = null;
        }
    }

    /// <summary>
    /// Refreshes the view from flowerBean's current fields through init.
    /// </summary>
    public void updateFragment(int count) {
        init();
    }

    /// <summary>
    /// Sums advances of way.text characters in [start, end), relying on the characters requested in
    /// Start.
    /// </summary>
    private float getTextWidth(int start,int end) {
        float width = 0;
        for (int i = start; i < end; i++) {
            CharacterInfo info;
            way.font.GetCharacterInfo(way.text[i],out info,way.fontSize);
            width = width + info.advance;
        }
        return width;
    }

    public void setID(FlowerBean flowerBean) {
        imgID = flowerBean.id;
        this.flowerBean = flowerBean;
    }

    public int getID() {
        return flowerBean.id;
    }

    //点击途径跳转
    public void Goto() {
        // While the first-upgrade guide is active the route links do nothing.
        if(isGuide5)return;
        // Values 1 to 5 open a screen and destroy the flower panel, 6 only closes the detail, 7
        // depends on the season, and any other value only reaches RecordingSort.
        switch (FurnitureFlowerMeta.Get(flowerBean.id).GoTo) {
            case 1:  //设计界面
                FirstUIMgr.Instance.OpenDesign();  //打开设计界面
                ScrewImageCtrl.instance.EnterWorksPage(ScrewImageCtrl.FROM_FLOWER);  //进入DIY不打开商店
                Destroy(flowersPanel.gameObject);  //一定要删除鲜花
                break;
            case 2:  //关注界面
                FirstUIMgr.Instance.OpenComment();  //打开关注界面
                Destroy(flowersPanel.gameObject);  //一定要删除鲜花
                break;
            case 3:  //新闻界面
                FirstUIMgr.Instance.OpenNews();  //打开新闻界面
                Destroy(flowersPanel.gameObject);  //一定要删除鲜花
                break;
            case 4:  //任务界面
                FirstUIMgr.Instance.OpenMission();  //打开任务界面
                MainUI.Instance.showRightButton();  //右边的邮件栏和武器栏显示
                Destroy(flowersPanel.gameObject);  //一定要删除鲜花
                break;
            case 5:  //商店界面
                FirstUIMgr.Instance.OpenShop();  //打开商店界面
                Destroy(flowersPanel.gameObject);  //一定要删除鲜花
                break;
            case 6:  //关闭界面
                close();  //不打开其他界面
                break;
            case 7:  //通行证界面
                // With no season, or a season whose pass cannot be exchanged, only a popup is
                // shown and the flower panel stays.
                if (FirstUIMgr.Instance.SeasonId == 0 || !ActivityPassMeta.Get(FirstUIMgr.Instance.SeasonId).IsPassExchange())
                {
                    CommonPopupMgr.Instance.ShowPopup(13166, 13173, 12001, () => { MusicTool.Instance.PlaySound(); });
                }
                else {
                    // Here the panel is hidden and destroyed only when the pass panel's callback
                    // runs.
                    MainUI.Instance.ShowPassPanel(3, () => {
                                                      flowersPanel.gameObject.SetActive(false);
                                                      Destroy(flowersPanel.gameObject);});  
                }
                break;
        }
        // Runs after every branch; Unity's Destroy takes effect at the end of the frame, so
        // flowersPanel can still be called here.
        flowersPanel.RecordingSort();
    }

    public void close() {
        // Closing is also blocked during guide 5; the guide 8 popup is removed before the detail
        // closes.
        if(isGuide5)return;
        if (isGuide8) {
            Destroy(guidePopup);
        }
        flowersPanel.closeDetail();
    }

    //升级点击
    public void upgrade() {
        // Blocks repeat clicks until upgradeBack sets the flag again.
        if (canUpgradeClick) {
            canUpgradeClick = false;
            NetWork.Instance.NetWortRequest("flower_upgrade",JsonUtility.ToJson(new NormalInfoSend() { value = flowerBean.id, msg = "0" }),upgradeBack);
        }
    }

    //升级回调
    private void upgradeBack(BackBean backBean) {
        // Any non-zero state only re-enables the button and changes nothing else.
        canUpgradeClick = true;
        FlowerUpgradeBack flowerUpgradeBack = JsonUtility.FromJson<FlowerUpgradeBack>(backBean.back);
        if (flowerUpgradeBack.state == 0) {
            flowerBean.piece = flowerUpgradeBack.flower.piece;
            flowerBean.pieceneed = flowerUpgradeBack.flower.pieceneed;
            flowerBean.redpoint = flowerUpgradeBack.flower.redpoint;
            flowerBean.star = flowerUpgradeBack.flower.star;

            // The reward is applied to player data before the animation, which only shows it.
            PlayerData.Instance.ReceiveRewardBackdata(flowerUpgradeBack.reward, null);

            init();
            // After the update, star 1 means the first unlock and any higher star means an
            // upgrade.
            if(flowerBean.star > 1) {
                PlayAni_UpGrade(flowerUpgradeBack.reward);
            } else {
                PlayAni_UnLock(flowerUpgradeBack.reward);
            }
            flowersPanel.updateFlower(flowerBean);
            if (isGuide5) {  //第一次详情点击升级
                isGuide5 = false;
                Destroy(guidePopup);
                FlowersPanel.updateGuideFlag(4);
                FlowersPanel.updateGuideFlag(5);
            }
        }
    }

    /// <summary>
    /// Called in Start so every shadow, clip and particle effect begins stopped.
    /// </summary>
    private void StopAni() {
        shadowUnLock.SetActive(false);
        shadowUpGrade.SetActive(false);

        animations.Stop("An_Unlock");
        par_Progress.Stop();
        par_Star1.Stop();
        par_Frame.Stop();

        par_UpStar.Stop();
        par_Star2.Stop();
    }

    /// <summary>
    /// Using real-time waits: the frame material clears at 0.5 s, the first star's particles start
    /// at 1.1 s, the first star shows at 1.46 s, and popupReward starts at 2.4 s.
    /// </summary>
    private void PlayAni_UnLock(RewardBean reward) {
        shadowUnLock.SetActive(true);
        animations.Play("An_Unlock");
        par_Progress.Play();
        par_Frame.Play();
        StartCoroutine(Wait(0.5f, () =>
        {
            frame.material = null;
            StartCoroutine(Wait(0.6f, () =>
            {
                par_Star1.Play();
                StartCoroutine(Wait(0.36f, () =>
                {
                    stars[0].SetActive(true);
                    StartCoroutine(Wait(0.94f, () =>
                    {
                        StartCoroutine(popupReward(reward));
                    }));
                }));
            }));
        }));
    }

    private IEnumerator popupReward(RewardBean reward)
    {
        // The one-second and half-second waits use scaled time, unlike Wait; the shadows drop and
        // the reward popup opens together.
        yield return new WaitForSeconds(1f);
        shadowUnLock.SetActive(false);
        shadowUpGrade.SetActive(false);
        MainUI.Instance.ShowPopup<AwardsPopupMgr>(true).Init(reward, null, false);
        yield return new WaitForSeconds(0.5f);
        upgradeAnimationFinish();
    }

    /// <summary>
    /// The star particles start at 1.3 s and popupReward starts at 2.0 s, so the popup appears near
    /// 3.0 s and the new star near 3.5 s.
    /// </summary>
    private void PlayAni_UpGrade(RewardBean reward) {
        shadowUpGrade.SetActive(true);
        ringUpGrade.SetActive(true);
        starUpGrade.SetActive(true);
        par_UpStar.Play();
        par_Progress.Play();
        StartCoroutine(Wait(1.3f, () =>
        {
            par_Star2.Play();
            StartCoroutine(Wait(0.7f, () =>
            {
                StartCoroutine(popupReward(reward));
            }));
        }));
        // The clip index is the new star minus one: upgrading to 3 stars plays An_Upgrade_2.
        animations.Play(string.Format("An_Upgrade_{0}", flowerBean.star - 1));
    }

    /// <summary>
    /// WaitForSecondsRealtime ignores Time.timeScale, so these steps keep running while the game is
    /// paused.
    /// </summary>
    private IEnumerator Wait(float second, Action callback) {
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    //升级动画播放完成
    private void upgradeAnimationFinish() {
        // For an upgrade to 4 stars the row moves 36 to the right and stars[3] is shown; after an
        // unlock, stars[0] was already shown by PlayAni_UnLock.
        if (flowerBean.star > 1) {
            starsParent.localPosition = starsParent.localPosition + new Vector3(36, 0, 0);
            stars[flowerBean.star - 1].SetActive(true);
        }
    }

}
