/*
 * Plays the level-up panel. Init measures experience as bar length, using 769 units per level,
 * builds up to four prize cells starting at the new level, and starts the entry sequence.
 * PlayStartAnim chains steps through Wait coroutines that run on unscaled time. After 0.35s a
 * DOTween tween grows the bar from startLength to endLength over 1.3s, and SetBar advances the
 * shown level each time another 769 is passed. After 3.5s the prize list scrolls to its top and
 * PlayParticle fades in the first cell's colour. Update must tick aniMove every frame for that
 * scroll to move.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix]
[ReflectionUse]
public class UpLvAnim : MonoBehaviour
{
    [SerializeField]
    private Text txtInfo;
    [SerializeField]
    private Text txtStartExp;
    [SerializeField]
    private Text txtEndExp;
    [SerializeField]
    private Image imgOne;
    [SerializeField]
    private Image imgTwo;
    [SerializeField]
    private RectTransform rtBar;
    [SerializeField]
    private Animation animMain;
    [SerializeField]
    private Animation animLight1;
    [SerializeField]
    private Animation animLight2;
    [SerializeField]
    private ParticleSystem flashParticle;
    [SerializeField]
    private GameObject btn1Go;
    [SerializeField]
    private GameObject btn2Go;
    [SerializeField]
    private GameObject btn3Go;
    [SerializeField]
    private GameObject shadeGo;
    [SerializeField]
    private GameObject prefab;
    [SerializeField]
    private GameObject flashAniGo;
    [SerializeField]
    private RectTransform content;
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private Sprite[] num;

    private System.Action callback;
    public float RollSpeed = 975f;
    bool isScrollStart = false;
    List<UpLvRect> lvRectList;
    /// <summary>
    /// Bar width that stands for one full level; lengths beyond it count as extra levels gained.
    /// </summary>
    readonly float maxLength = 769f;
    float startLength = 0f;
    float endLength = 0f;
    private int oldLv, newLv;

    private int currentLv;
    int levellimt;

    AnimationMove aniMove;

    Vector2 startV2 = new Vector2(0, 0);
    Vector2 endV2 = new Vector2(0, 0);

    /// <summary>
    /// 打开升级界面
    /// </summary>
    /// <param name="oldLv">老等级</param>
    /// <param name="newLv">新等级</param>
    /// <param name="startExp">出现时等级的经验</param>
    /// <param name="endExp">等级结束时的经验</param>
    /// <param name="callback">回调，设置完全隐藏时再调的函数</param>
    public void Init(int oldLv, int newLv, int startExp, int endExp, System.Action callback)
    {
        lvRectList = new List<UpLvRect>();
        aniMove = new AnimationMove();
        GuideMgr.Instance.SendPoint(22);
        // btn3 shows only when the works count is exactly 1, and btn1 and btn2 show in every other
        // case.
        btn1Go.SetActive(!(PlayerData.Instance.GetWorksCount() == 1));
        btn2Go.SetActive(!(PlayerData.Instance.GetWorksCount() == 1));
        btn3Go.SetActive(PlayerData.Instance.GetWorksCount() == 1);

        this.callback = callback;
        this.oldLv = oldLv;
        this.newLv = newLv;
        currentLv = oldLv;

        LevelPrizeMeta oldLvMeta = LevelPrizeMeta.GetMeta(oldLv);
        LevelPrizeMeta oldLvMetaNext = LevelPrizeMeta.GetMeta(oldLv + 1);
        LevelPrizeMeta newLvMeta = LevelPrizeMeta.GetMeta(newLv);
        LevelPrizeMeta newLvMetaNext = LevelPrizeMeta.GetMeta(newLv + 1);
        // Example: old level Exp 1000, next level 2000, startExp 1500 gives 0.5*769 = 384.5. With
        // newLv = oldLv+2 and endExp halfway through its level, endLength is 384.5 + 2*769 =
        // 1922.5.
        this.startLength = maxLength * ((float)(startExp - oldLvMeta.Exp) / (oldLvMetaNext.Exp - oldLvMeta.Exp));
        this.endLength = maxLength * ((float)(endExp - newLvMeta.Exp) 
            / (newLvMetaNext.Exp - newLvMeta.Exp)) + maxLength * (newLv - oldLv);


        InitCell();
        SetLv(oldLv);
        txtStartExp.text = LevelPrizeMeta.GetMeta(oldLv).Exp.ToString("N0");
        txtEndExp.text = LevelPrizeMeta.GetMeta(oldLv + 1).Exp.ToString("N0");

        txtInfo.text = string.Format(TextContentMeta.GetText(11234), newLv);
        PlayStartAnim();
    }

    /// <summary>
    /// 选择礼物cell初始化
    /// </summary>
    void InitCell()
    {
        levellimt = ConfigMeta.Get(1).LevelLimit;

        // Cells run from newLv up to at most newLv+3 and never past the configured level limit.
        // For example, with a limit of 50 and newLv 49, only the cells for 49 and 50 are made.
        for (int i = 0; i <= levellimt - newLv && i < 4; i++)
        {
            UpLvRect tempCell = Instantiate(prefab, content).GetComponent<UpLvRect>();
            tempCell.Init(LevelPrizeMeta.Get(newLv + i));
            lvRectList.Add(tempCell);
        }
    }

    /// <summary>
    /// 计算偏移位置，播放动画
    /// </summary>
    void PlayStartAnim()
    {
        flashAniGo.SetActive(false);
        flashParticle.gameObject.SetActive(false);
        flashParticle.Stop();

        gameObject.SetActive(true);
        StartCoroutine(updateOneFrame());
        shadeGo.SetActive(true);
        animMain.Play("UpLv-v2");
        // By this time updateOneFrame has stored startV2. A y of 0 or less means there is nothing
        // to scroll, so the particle plays at once. Otherwise the list moves from startV2 to endV2
        // (zero), taking 3s when exactly one level remains below the limit and 2.5s otherwise.
        StartCoroutine(Wait(3.5f, () =>{
            if (startV2.y <= 0)
            {
                PlayParticle();
            }
            else
            {
                aniMove.start(content, true, startV2, endV2, () =>
                {
                    content.anchoredPosition = new Vector2(content.anchoredPosition.x, 0);
                    PlayParticle();
                }, levellimt - newLv == 1 ? 3 : 2.5f);
            }
        }));
        // The bar is set to its starting length right away, so it is visible during the 0.35s
        // before the tween begins.
        rtBar.sizeDelta = new Vector2(startLength, rtBar.sizeDelta.y);
        // 0.35是动画进度条进的时候
        float length = startLength;
        StartCoroutine(Wait(0.35f, () =>
        {
            // The tween drives a captured local copy of the length, and every step is passed to
            // SetBar.
            DG.Tweening.DOTween.To(() => length, (x) =>
            {
                length = x;
                SetBar(length);
            }, endLength, 1.3f);
        }));
    }

    void PlayParticle()
    {
        StartCoroutine(Wait(0.3f, () =>
        {
            flashAniGo.SetActive(true);
            flashParticle.gameObject.SetActive(true);
            flashParticle.Play();

            StartCoroutine(Wait(0.2f, () =>
            {
                // The first cell is the prize for newLv. Its callback fires as the fade begins and
                // starts the light animation alongside it.
                lvRectList[0].ChangeImage(() =>
                {
                    animMain.Play("UpLv_light_3");
                });
                StartCoroutine(Wait(1f, () =>
                {
                    shadeGo.SetActive(false);
                }));
            }));
        }));
    }

    IEnumerator updateOneFrame()
    {
        yield return new WaitForEndOfFrame();
        scrollRect.velocity = Vector2.zero;
        // Cells are treated as 520 units tall. With 4 cells the content starts at y = 1560, and
        // startV2 records that same value as the starting point of the scroll.
        content.localPosition = new Vector2(0, (content.childCount - 1) * 520);
        startV2 = new Vector2(0, (content.childCount - 1) * 520);
    }

    private void Update()
    {
        // aniMove is created in Init, so Update relies on Init having run first.
        aniMove.Update();
    }

    /// <summary>
    /// 进度条更新
    /// </summary>
    /// <param name="length"></param>
    void SetBar(float length)
    {
        // Example: length 1922.5 becomes 1922. The width is 1922 % 769 = 384, so the bar wraps for
        // each level, and next = oldLv + 1922/769 = oldLv + 2.
        rtBar.sizeDelta = new Vector2((int)length % (int)maxLength, rtBar.sizeDelta.y);
        int next = oldLv + (int)length / (int)maxLength;
        // Level digits, lights and experience labels change only when a new level boundary is
        // crossed, not on every tween step.
        if (currentLv < next)
        {
            SetLv(next);
            animLight1.Play();
            animLight2.Play();
            txtStartExp.text = LevelPrizeMeta.GetMeta(next).Exp.ToString("N0");
            txtEndExp.text = LevelPrizeMeta.GetMeta(next + 1).Exp.ToString("N0");

            currentLv = next;
        }
    }

    /// <summary>
    /// 设置等级
    /// </summary>
    /// <param name="lv"></param>
    void SetLv(int lv)
    {
        // The level is split into a tens digit and a units digit. The tens image is hidden when it
        // is 0, so level 7 shows only num[7].
        int one = lv / 10;
        int two = lv % 10;
        imgOne.gameObject.SetActive(one > 0);
        imgOne.sprite = num[one];
        imgTwo.sprite = num[two];
    }

    /// <summary>
    /// 延迟
    /// </summary>
    /// <param name="second"></param>
    /// <param name="callback"></param>
    /// <returns></returns>
    IEnumerator Wait(float second, Action callback)
    {
        // Realtime waiting keeps every timed step independent of Time.timeScale.
        yield return new WaitForSecondsRealtime(second);
        callback?.Invoke();
    }

    public void OnClickLvList()
    {
        MusicTool.Instance.PlaySound();
        LevelPrizePanelMgr levelPrizePanelMgr = MainUI.Instance.ShowPopup<LevelPrizePanelMgr>(true);
        // The prize list opens at the level currently shown, which is the last level the bar has
        // passed.
        levelPrizePanelMgr.Init(currentLv);
    }

    /// <summary>
    /// 播放关闭动画
    /// </summary>
    public void OnClickHide()
    {
        MusicTool.Instance.PlaySound();
        shadeGo.SetActive(true);
        animMain.Play("UpLv-v2-out");
        // The 0.5s delay lets the out animation play before MainUI hides the panel. The stored
        // callback runs after that, or CheckPassUpgrade runs when no callback was given.
        StartCoroutine(Wait(0.5f, () =>
        {
            MainUI.Instance.HideAnimPanel(gameObject, () =>
            {
                if (callback != null)
                {
                    callback();
                }
                else
                {
                    MainUI.Instance.CheckPassUpgrade();
                }
            }, true);
        }));

    }
}
