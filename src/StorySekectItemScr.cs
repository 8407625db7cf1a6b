/*
 * A story-selection card that shows one plot task's character portraits, description, badge cost,
 * and either a go button or a completed marker. Init fills the card and wires the button. A click
 * with enough medals sends an "other_reward" request; its reply registers this card with
 * StorySelectMgr, applies rewards and starts ClickButtonAnimation, which hands the task's dialog
 * lines to StoryMainMgr. Init must run before any click, because the handler and the reply read
 * rectMeta and callBack. SlideOutAnimation ends by destroying the card.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class StorySekectItemScr : MonoBehaviour
{
    [SerializeField] private RawImage[] characterImage;
    [SerializeField] private List<Texture2D> consumeTexture;
    [SerializeField] private Text characterName;
    [SerializeField] private Text charactorPro;
    [SerializeField] private Button button;
    [SerializeField] private Image haveDoneImg;
    [SerializeField] private RawImage consumeImage;
    [SerializeField] private Text buttonText;
    [SerializeField] private ParticleSystem buttonParticle;
    [SerializeField] private RectTransform panelTrans;
    [SerializeField] private Image buttonImg;
    [SerializeField] private List<Sprite> buttonTexList;

    private PlotTaskMeta rectMeta;
    private System.Action<bool> callBack;
    /// <summary>
    /// Holds the last TaskID sent, so repeated clicks on the same card send only once; starting at
    /// -1 lets any TaskID of zero or above pass the first time.
    /// </summary>
    private int senIndex = -1;

    public bool setGoButtonActive
    {
        set
        {
            button.gameObject.SetActive(value);
        }
    }

    public bool setCompleteImgActive
    {
        set
        {
            haveDoneImg.gameObject.SetActive(value);
        }
    }

    public float completeImgAlpha
    {
        get
        {
            return haveDoneImg.color.a;
        }
        set
        {
            haveDoneImg.color = new Color(1,1,1,value);
        }
    }

    public bool setParticleActive
    {
        set
        {
            buttonParticle.Play();
        }
    }

    public void Init(PlotTaskMeta meta, bool isDone,System.Action<bool> callBack)
    {
        this.rectMeta = meta;
        // Uses sprite 1 when the badge cost exceeds the player's medals and sprite 0 otherwise;
        // for example, cost 3 with 2 medals picks 1.
        this.buttonImg.sprite = this.buttonTexList[meta.ConsumeBadge>PlayerData.Instance.Medal?1:0];
        this.callBack = callBack;
        // Hides every portrait first so only as many as the meta lists are shown;
        // CharactorImgIndex must not be longer than characterImage.
        for (int i = 0; i < characterImage.Length; i++)
        {
            characterImage[i].gameObject.SetActive(false);
        }
        meta.haveDone = isDone;
        //角色图1
        for (int i = 0; i < meta.CharactorImgIndex.Length; i++)
        {
            characterImage[i].gameObject.SetActive(true);
            characterImage[i].texture = LoadImg(meta.CharactorImgIndex[i].ToString());
        }
        // With three portraits, the outer two sit at (200,300) and the middle one is placed
        // slightly lower-left at (180,270).
        if (meta.CharactorImgIndex.Length==3)
        {
            characterImage[0].transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(200, 300);
            characterImage[2].transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(200, 300);
            characterImage[1].transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(180, 270);
        }
        else
        {
            for (int i = 0; i < meta.CharactorImgIndex.Length; i++)
            {
                characterImage[0].transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(200, 300);
            }
        }
        //角色名字
        characterName.text = TextContentMeta.GetText(11126) + " " + meta.StoryInitTeamID;
        //角色介绍
        charactorPro.text = TextPlot.Get(meta.BriefID).TextContent.Replace("\\n", "\n");
        //按钮
        if (isDone)
        {
            button.gameObject.SetActive(false);
            haveDoneImg.gameObject.SetActive(true);
        }
        else
        {
            button.gameObject.SetActive(true);
            haveDoneImg.gameObject.SetActive(false);
            buttonText.text = TextContentMeta.GetText(12021);
            // ConsumeBadge is a 1-based cost, so a cost of 1 shows texture 0; it must be at least
            // 1.
            consumeImage.texture = consumeTexture[meta.ConsumeBadge - 1];
            button.onClick.AddListener(() =>
            {
                MusicTool.Instance.PlaySound();
                if (PlayerData.Instance.Medal >= meta.ConsumeBadge && senIndex < meta.TaskID)
                {
                    this.senIndex = meta.TaskID;
                    // The message is "TaskID:progress", where progress is the bar value plus the
                    // task's reward and becomes "00" once it reaches 100; task 7 with bar 90 and
                    // reward 15 gives "7:00", and with bar 40 it gives "7:55".
                    NormalInfoSend sendBean = new NormalInfoSend
                    {
                        value = 5,
                        msg = meta.TaskID + ":" +
                            (StorySelectMgr.Instance.ProBarValue + meta.RewardProValue >= 100 ? "00" : (StorySelectMgr.Instance.ProBarValue + meta.RewardProValue).ToString())
                    };
                    NetWork.Instance.NetWortRequest("other_reward", JsonUtility.ToJson(sendBean), RequestCallBack);
                }
                else if (PlayerData.Instance.Medal <= meta.ConsumeBadge)
                {
                    // When medals fall short, the popup's confirm action closes story selection
                    // and opens the level panel with the player's loaded work list.
                    CommonPopupMgr.Instance.ShowPopup(13052, 13053, 12040, 12002, () =>
                    {
                        StorySelectMgr.Instance.CloseButton();
                        DataCache.Instance.LoadWorkList(PlayerData.Instance.UserId, (beans) =>
                        {
                            MainUI.Instance.ShowFullPanel<GameLevelMgr>(false, true).Init(beans);
                        }, 1);

                    }, null);
                }
            });
        }
    }
    private void RequestCallBack(BackBean getBean)
    {
        // Blocks further clicks and records this card and its meta in StorySelectMgr before the
        // reward and story flow begins.
        StorySelectMgr.Instance.canClick = false;
        StorySelectMgr.Instance.currentTaskMeta = rectMeta;
        StorySelectMgr.Instance.currentItemScr = this;
        NormalInfoBack backBean = JsonUtility.FromJson<NormalInfoBack>(getBean.back);
        MainUI.Instance.PassUpgrade = backBean.showView;
        PlayerData.Instance.ReceiveRewardBackdata(backBean.reward);
        StartCoroutine(ClickButtonAnimation(callBack, backBean.state));
    }
    /// <summary>
    /// bage is the reply's state; a positive value plays group animation bage-1 and removes that
    /// many medals, so state 2 plays animation 1 and costs 2 medals.
    /// </summary>
    private IEnumerator ClickButtonAnimation(System.Action<bool> callBack, long bage)
    {
        if (bage > 0)
        {
            StorySelectMgr.Instance.GroupAnimation((int)bage-1);
            PlayerData.Instance.Medal -= (int)bage;
            yield return new WaitForSeconds(1.5f);
            StorySelectMgr.Instance.CloseAni();
        }
        yield return new WaitForEndOfFrame();
        // Gathers every dialog line whose Team matches this task, keeping the order GetAll
        // returns.
        var allStoryMeta = new List<PlotDialogMeta>(PlotDialogMeta.GetAll()).FindAll(x => x.Team == rectMeta.TaskID);
        if (this.rectMeta.Music == "myShoppingMall_story1")
        {
            MusicTool.Instance.PlayBackMusic(1);
        }
        else if (this.rectMeta.Music == "myShoppingMall_story2")
        {
            MusicTool.Instance.PlayBackMusic(2);
        }
        // Disables the three selection buttons so no other story can start while this one plays.
        StorySelectMgr.Instance.botton1.interactable = false;
        StorySelectMgr.Instance.botton2.interactable = false;
        StorySelectMgr.Instance.botton3.interactable = false;
        StoryMainMgr.Instance.Init(allStoryMeta, callBack, rectMeta.TaskID);
    }
    public void SlideInAnimation()
    {
        StartCoroutine(SildeAnimation(true));
    }
    public void SlideOutAnimation()
    {
        // Runs before sliding, so any PassUpgrade value stored by RequestCallBack is checked as
        // the card leaves.
        MainUI.Instance.CheckPassUpgrade();
        StartCoroutine(SildeAnimation(false));
    }
    /// <summary>
    /// Slide-in starts at x=1700 and moves right 12 per fixed update, passing 1720 at 1724. It then
    /// moves left 52 per step until x is at most 50 and snaps to 0. Slide-out first nudges right to
    /// 80, then moves left until x is at most -1950, then destroys the card.
    /// </summary>
    private IEnumerator SildeAnimation(bool isSlideIn)
    {
        float rightBound = 0;
        float leftBound = 0;
        if (isSlideIn)
        {
            panelTrans.anchoredPosition = new Vector2(1700, 0);
            rightBound = panelTrans.anchoredPosition.x + 20;
            leftBound = 0;
        }
        else
        {
            rightBound = 80;
            leftBound = -2000;
        }
        while (panelTrans.anchoredPosition.x < rightBound)
        {
            panelTrans.anchoredPosition += new Vector2(12f, 0f);
            yield return new WaitForFixedUpdate();
        }
        while (panelTrans.anchoredPosition.x > leftBound + 50)
        {
            panelTrans.anchoredPosition -= new Vector2(52f, 0f);
            yield return new WaitForFixedUpdate();
        }
        if (!isSlideIn)
        {
            Destroy(gameObject);
        }
        else
        {
            panelTrans.anchoredPosition = new Vector2(0, 0);
        }
    }

    /// <summary>
    /// Builds "Character/&lt;index&gt;.png" and waits in a loop until the request finishes, so the
    /// call holds the frame. It returns the non-readable texture and disposes the request.
    /// </summary>
    private Texture2D LoadImg(string path)
    {
        Texture2D texture;
        string url = "Character/" + path + ".png";
        WWW www = GlobalTools.LoadFromCacheOrDownload(string.Empty, url, true);
        while (!www.isDone)
        {
        }
        texture = www.textureNonReadable;
        www.Dispose();
        return texture;
    }
}
