/*
 * Shows a mail's rating result: it turns a works score into a 0–5 star value, fills star images,
 * shows a furniture offer for the star tier, and lists other designers' works with like buttons.
 * Init stores the settle data and starts loading the large room picture. When that picture arrives
 * and MailListScr.isPopup is -1, the popup opens through OpenPanlMailScoreFull, which picks the
 * three-, four- or five-star layout and starts its animation. With state 9527 the three- and
 * four-star fill is animated by Update using the shared fields num, KuaiStarnum, isStart and
 * isMan; otherwise stars are set at once. Buy and like buttons send network requests whose
 * handlers update player data and this view.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 跳转打分界面
/// </summary>
[XLua.ReflectionUse]
[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
public class MailScoreFull : MonoBehaviour
{
    [SerializeField] private GameObject laoshuju;
    [SerializeField] private GameObject StartCont;
    [SerializeField] private GameObject Texiao;
    [SerializeField] private RawImage roomShow;
    [SerializeField] private GameObject stars;
    [SerializeField] private RectTransform starsRect;
    [SerializeField] private Text starsum;
    [SerializeField] private GameObject starFive;
    /// <summary>
    /// Star images whose fillAmount shows starNumber: whole stars full, the next one partly filled,
    /// the rest empty.
    /// </summary>
    [SerializeField] private List<Image> star_list;
    [SerializeField] private GameObject star_3xing;
    [SerializeField] private GameObject star_4xing;
    [SerializeField] private GameObject furniture_three;
    [SerializeField] private GameObject furniture_four;
    [SerializeField] private GameObject furniture_five;
    [SerializeField] private Text starCount_text;
    /// <summary>
    /// Designer thumbnails, matched by index with m_rewaed.feeds, likeImglist and loadingGo entries
    /// from index 4 on.
    /// </summary>
    [SerializeField] private List<RawImage> designs_list;
    [SerializeField] private GameObject TOPDesignsPrefab;
    [SerializeField] private RawImage image_three;
    [SerializeField] private Text name_three;
    [SerializeField] private Text price_three;
    [SerializeField] private Text discount;
    [SerializeField] private Text trhee_texttop;
    [SerializeField] private Text trhee_text;
    [SerializeField] private RawImage image_four;
    [SerializeField] private Text name_four;
    [SerializeField] private Text price_four;
    [SerializeField] private RawImage image_five;
    [SerializeField] private Text name_five;
    [SerializeField] private Text price_five;
    [SerializeField] private Text price_give;
    [SerializeField] private Material shader;
    [SerializeField] private GameObject zhekouGame;
    [SerializeField] private GameObject game_Btn;
    [SerializeField] private GameObject game_BtnChange;
    [SerializeField] private Animation fiveani;
    [SerializeField] private Animation fiveani2;
    /// <summary>
    /// Played by index when the animated fill passes a whole star.
    /// </summary>
    [SerializeField] private List<Animation> ani_List;
    private Text[] ani_text;
    [SerializeField] private Image priceImage_three;
    [SerializeField] private Image priceImage_three2;
    [SerializeField] private Image priceImage_four;
    [SerializeField] private Image priceimage_five;
    [SerializeField] private Sprite s_gold;
    [SerializeField] private Sprite s_diamond;
    [SerializeField] private GameObject content;
    [SerializeField] private ScrollRect scrollView;
    /// <summary>
    /// Loading indicators: 0 is the room picture, 1 to 3 are the three-, four- and five-star
    /// furniture images, and 4 on are the designer thumbnails.
    /// </summary>
    [SerializeField] private List<GameObject> loadingGo;

    /// <summary>
    /// Star value from 0 to 5 with two decimals, set in Init and used to choose the tier and the
    /// animation target.
    /// </summary>
    public float starNumber;

    /// <summary>
    /// 优先家具
    /// </summary>
    private FurnitureMeta furniture;
    /// <summary>
    /// 关卡内容
    /// </summary>
    private MissionMeta m_mission;

    /// <summary>
    /// Settle data from Init; the source of score, mission, rewards, feeds and state.
    /// </summary>
    private MailSettleBack m_rewaed;
    /// <summary>
    /// 邮件用户参数
    /// </summary>
    private MailBean userbean;

    /// <summary>
    /// Called with the raw works score after a successful purchase.
    /// </summary>
    private System.Action<float> callback;

    /// <summary>
    /// Passed to MailSystemMgr.ChangeMailState when the popup opens.
    /// </summary>
    private MailButtonScr mailBtn;
    /// <summary>
    /// 当前所点击的设计师数量
    /// </summary>
    private int designWorksNum;

    /// <summary>
    /// Works record for the last like click; LikeBack updates its liked flag and like count.
    /// </summary>
    private Feed1Bean topUserFeedBean;

    /// <summary>
    /// 点赞图片
    /// </summary>
    [SerializeField]
    private List<Image> likeImglist;

    /// <summary>
    /// Like buttons; Init hides them all for missions 10000, 10001 and 19999.
    /// </summary>
    [SerializeField] private List<GameObject> likeBtnGo;

    /// <summary>
    /// 点赞
    /// </summary>
    [SerializeField]
    private Sprite LikeIcon;

    /// <summary>
    /// 点赞
    /// </summary>
    [SerializeField]
    private Sprite LikePreIcon;

    [SerializeField] private RectTransform bottomImg;

    #region 动画参数

    /// <summary>
    /// Whole stars covered by the fast phase of the fill animation.
    /// </summary>
    private int KuaiStarnum;

    /// <summary>
    /// Rest of starNumber after KuaiStarnum, covered by the slow phase.
    /// </summary>
    private float ManStarNum;

    private float sum_man;

    private int starindex;

    /// <summary>
    /// Integer part of the last value given to ChangeFillAmount, used to detect a newly filled
    /// star.
    /// </summary>
    private int index;

    /// <summary>
    /// Current animated star value shown in ani_text[1] and ani_text[2].
    /// </summary>
    private float num;

    private float sum;

    /// <summary>
    /// True during the fast fill phase; Update advances num while it is set.
    /// </summary>
    private bool isStart;

    /// <summary>
    /// True during the slow fill phase that follows the fast one.
    /// </summary>
    private bool isMan;

    #endregion

    #region 初始化调用

    /// <summary>
    /// 初始化调用
    /// </summary>
    /// <param name="bean">关卡奖励详细信息</param>
    /// <param name="userbean">存储邮件详细信息</param>
    /// <param name="callback">按钮状态改变回调接口</param>
    /// <param name="callback">星星数量回调接口</param>
    public void Init(MailSettleBack bean, MailBean userbean, MailButtonScr mailBtn, System.Action<float> callback1, System.Action<float> callback)
    {
        // Bottom image spans the game width and keeps a 480:43 ratio; a width of 1080 gives a
        // height of 96.75.
        bottomImg.sizeDelta = new Vector2(RateAdaptation.Instance.GameWidth, RateAdaptation.Instance.GameWidth * 43f / 480f);

        this.mailBtn = mailBtn;
        roomShow.texture = null;
        laoshuju.SetActive(false);
        // callback1 is used at once below; this one is kept for BuyButton.
        this.callback = callback;
        //背景滚动设置
        content.GetComponent<RectTransform>().anchoredPosition = new Vector2(content.GetComponent<RectTransform>().anchoredPosition.x, 0);

        isStart = false;
        isMan = false;

        this.userbean = userbean;

        // Child texts including inactive ones; indexes 1 and 2 show the animated value.
        ani_text = stars.GetComponentsInChildren<Text>(true);

        ani_text[1].text = string.Empty;
        m_rewaed = bean;
        // Scores above 100 are scaled by 0.01 and others by 0.05: 450 gives 4.50, 80 gives 4.00
        // and 100 gives 5.00.
        starNumber = (float)System.Math.Round(
            m_rewaed.works.score > 100 ? (m_rewaed.works.score * 0.01f) : (m_rewaed.works.score * 0.05f), 2);
        starsum.text = starNumber.ToString("0.00");
        callback1.Invoke(m_rewaed.works.score);


        if(bean.works.missionId==10000|| bean.works.missionId == 10001
            || bean.works.missionId == 19999)
        {
            // For these three missions the list is clamped and liking is turned off; all other
            // missions get elastic scrolling and like buttons.
            scrollView.movementType=ScrollRect.MovementType.Clamped;
            for (int i = 0; i < likeBtnGo.Count; i++)
            {
                likeBtnGo[i].SetActive(false);
            }
        }
        else
        {
            scrollView.movementType = ScrollRect.MovementType.Elastic;
            for (int i= 0; i < likeBtnGo.Count; i++)
            {
                likeBtnGo[i].SetActive(true);
            }
        }

        m_mission = MissionMeta.Get(m_rewaed.works.missionId);
        // With state 9527 and at least four stars, the reward goes into player data here;
        // ShowTexiao or Jiangli later only shows the popup.
        if (bean.state == 9527 && starNumber >= (float)4)
        {
            PlayerData.Instance.ReceiveRewardBackdata(m_rewaed.reward);
        }

        //0 代表网上的关卡，1代表监测的关卡,3模拟邮件
        if (userbean.type == 1)
        {
            StartCont.SetActive(false);
            TOPDesignsPrefab.SetActive(false);
        }
        else
        {
            StartCont.SetActive(true);
            //是否判断是首次邮件
            if (m_rewaed.works.userScore > 0)
            {
                // A stored user score is scaled by 0.01, so 350 shows "3.50"; without one, the
                // three special missions show "2.00" and others the player's Star value scaled the
                // same way.
                starCount_text.text = (m_rewaed.works.userScore * 0.01f).ToString("0.00");
            }
            else if (m_rewaed.works.missionId == 10000 || m_rewaed.works.missionId == 10001
            || m_rewaed.works.missionId == 19999)
            {
                starCount_text.text = "2.00";
            }
            else
            {
                starCount_text.text = (PlayerData.Instance.Star * 0.01f).ToString("0.00");
            }

#region 设计师

            if (m_rewaed.feeds.Count < 1)
            {
                TOPDesignsPrefab.SetActive(false);
            }
            else
            {
                // Players and works go into DataCache first, because the loop below reads each
                // feed's works back through GetWorks.
                DataCache.Instance.SetPlayerList(m_rewaed.accounts);
                foreach (FeedBean item in m_rewaed.feeds)
                {
                    DataCache.Instance.AddWorks(new Feed1Bean(item));
                }
                TOPDesignsPrefab.SetActive(true);
                for (int i = 0; i < designs_list.Count; i++)
                {
                    if (i < m_rewaed.feeds.Count)
                    {
                        designs_list[i].gameObject.SetActive(true);

                        // Thumbnail spinners sit past the four entries used for the room and tier
                        // images, hence the offset of 4.
                        loadingGo[i + 4].SetActive(true);
                        designs_list[i].texture = null;
                        likeImglist[i].sprite = m_rewaed.feeds[i].liked == 0 ? LikeIcon : LikePreIcon;
                        long userId= DataCache.Instance.GetWorks(m_rewaed.feeds[i].worksId).works.userId;
                        int missionId = DataCache.Instance.GetWorks(m_rewaed.feeds[i].worksId).works.missionId;
                        // Copy of i so each callback and click handler keeps its own slot instead
                        // of sharing the loop variable.
                        int index = i;
                        RemoteTextureManager.Instance.AddWorksPicSmallTask($"{userId}_{missionId}", designs_list[index].gameObject,
                            (tex) =>
                            {
                                loadingGo[index + 4].SetActive(false);
                                designs_list[index].texture = tex;
                            });

                        Button btn = designs_list[i].gameObject.GetComponent<Button>();
                        // Init can run again on the same popup, so old handlers are removed to
                        // stop clicks from stacking requests.
                        btn.onClick.RemoveAllListeners();
                        btn.onClick.AddListener(() =>
                        {
                            MusicTool.Instance.PlaySound();
                            // Asks for the stock list of the clicked works, then opens a design
                            // popup with it.
                            NetWork.Instance.NetWortRequest("info_stocks",
                                JsonUtility.ToJson(new NormalInfoSend() { value = 0, msg = m_rewaed.feeds[index].worksId.ToString() }),
                                (x) =>
                                {
                                    StockListBack stockListBack = JsonUtility.FromJson<StockListBack>(x.back);
                                    var scene = MissionMeta.Get(m_rewaed.works.missionId).Scene[0];
                                    // The first scene id divided by 10000 picks the popup: 30012
                                    // gives 3 and opens MailDesignFull, 20012 gives 2 and opens
                                    // MailDesign.
                                    if (scene / 10000 >= 3)
                                    {
                                        MainUI.Instance.ShowPopup<MailDesignFull>(false).Init( m_rewaed.feeds[index],
                                            stockListBack.stocks, designs_list[index]);
                                    }
                                    else
                                    {
                                        MainUI.Instance.ShowPopup<MailDesign>(false).Init( m_rewaed.feeds[index],
                                            stockListBack.stocks, designs_list[index]);
                                    }
                                }
                                );
                        });
                    }
                    else
                    {
                        // Thumbnail slots beyond the number of feeds are hidden.
                        designs_list[i].gameObject.SetActive(false);
                    }
                }
            }
#endregion
        }

        //大图
        fiveani.gameObject.SetActive(false);

        loadingGo[0].SetActive(true);
        // The room picture's arrival is what opens the popup when it is the first mail shown.
        RemoteTextureManager.Instance.AddWorksPicTask(
            $"{m_rewaed.works.userId}_{m_rewaed.works.missionId}", roomShow.gameObject, (tex) =>
                 {
                     loadingGo[0].SetActive(false);
                     roomShow.texture = tex;
                     //第一次邮件弹出
                     if (MailListScr.isPopup == -1)
                     {
                         //弹出的时候为绿1
                         MailListScr.isPopup = 1;
                         // isPopup is now 1, so the call below passes its check and resets it to
                         // 0, which makes this path open the popup once.
                         OpenPanlMailScoreFull();
                     }
                 }
            );
    }
#endregion

    #region 设计按钮

    /// <summary>
    /// Opens the popup only when isPopup is 1 and clears it to 0 first, so a repeat call does
    /// nothing; the tier is chosen from starNumber, below 4, below 5, or 5 and above, and each tier
    /// starts its own coroutine.
    /// </summary>
    public void OpenPanlMailScoreFull()
    {
        //绿灯为弹出的时候
        if (MailListScr.isPopup == 1)
        {
            MailListScr.isPopup = 0;
            MainUI.Instance.ShowPopup<MailScoreFull>(false);
            MailSystemMgr.Instance.lastMailCount--;
            if (starNumber < (float)4)
            {
                // Resets the panels and texts before the three-star layout is built, because a
                // bought state may have changed them earlier.
                Chushihua();
                if (userbean.type == 1)
                {
                    laoshuju.SetActive(true);
                }
                else
                {
                    ThreeStar();
                }

                StartCoroutine(ChangeStars());
            }
            else if (starNumber < (float)5)
            {
                FourStar();
                StartCoroutine(ChangeStars());
            }
            else
            {
                FiveStar();
                StartCoroutine(ChangeFiveStar());
            }
            MailSystemMgr.Instance.ChangeMailState(mailBtn);
        }
    }

    /// <summary>
    /// 设计按钮
    /// </summary>
    private void DesignBtn()
    {
    }
    #endregion

    #region 三个星

    /// <summary>
    /// Builds the three-star layout: the furniture from the mission's first Prize2 entry, its price
    /// with a currency icon, and a 20% discount price.
    /// </summary>
    private void ThreeStar()
    {
        // With mail state 0 the star child animations are hidden; BackBtn turns them on again.
        if (userbean.state == 0)
        {
            Animation[] aniArray = stars.GetComponentsInChildren<Animation>();
            for (int i = 0; i < aniArray.Length; i++)
            {
                aniArray[i].gameObject.SetActive(false);
            }
        }
        starsRect.sizeDelta = new Vector2(624f, 252);
        stars.SetActive(true);

        starFive.SetActive(false);
        star_3xing.SetActive(true);
        star_4xing.SetActive(false);

        furniture_three.SetActive(true);
        furniture_four.SetActive(false);
        furniture_five.SetActive(false);

        trhee_texttop.text = TextContentMeta.GetText(11305);
        trhee_text.text = TextContentMeta.GetText(11306);

        // The same Prize2[0] furniture is used in every tier and is kept for BuyBtn.
        furniture = FurnitureMeta.Get(m_mission.Prize2[0]);
        image_three.texture = null;

        loadingGo[1].SetActive(true);
        RemoteTextureManager.Instance.AddFunitureSmallPicTask(furniture.FurnitureFileName, image_three.gameObject, tex =>
            {
                loadingGo[1].SetActive(false);
                image_three.texture = tex;
            });
        name_three.text = FurnitureNameMeta.GetName(furniture.FurnitureNameId);
        // Shows the diamond price when it is positive, otherwise the dollar price.
        price_three.text = furniture.PriceDiamond > 0 ? furniture.PriceDiamond.ToString() : furniture.PriceDollar.ToString();
        // Discount is 80% of the second price pair, truncated: 125 gives 100.
        discount.text = (int)((furniture.PriceDiamond1 > 0 ? furniture.PriceDiamond1 : furniture.PriceDollar1) * 0.8f) + "";
        if (furniture.PriceDiamond > 0)
        {
            priceImage_three.sprite = s_diamond;
            priceImage_three2.sprite = s_diamond;
        }
        else if (furniture.PriceDollar > 0)
        {
            priceImage_three.sprite = s_gold;
            priceImage_three2.sprite = s_gold;
        }

        //value为0时，判断为未购买

        var values = userbean.value.Split(':');
        // A value such as "a:b:1" has more than two parts and does not end in "0", so with a state
        // other than 9527 the offer shows as already bought.
        if (!values[values.Length - 1].Equals("0") && m_rewaed.state != 9527 && values.Length > 2)
        {
            ChangeMetar();
        }
    }

    #endregion

    #region 四个星

    /// <summary>
    /// Same as ThreeStar but with the taller four-star frame, no discount and no purchase-state
    /// check.
    /// </summary>
    private void FourStar()
    {
        if (userbean.state == 0)
        {
            Animation[] aniArray = stars.GetComponentsInChildren<Animation>();
            for (int i = 0; i < aniArray.Length; i++)
            {
                aniArray[i].gameObject.SetActive(false);
            }
        }
        starsRect.sizeDelta = new Vector2(624f, 292);
        stars.SetActive(true);
        starFive.SetActive(false);
        star_3xing.SetActive(false);
        star_4xing.SetActive(true);
        furniture_three.SetActive(false);
        furniture_four.SetActive(true);
        furniture_five.SetActive(false);

        furniture = FurnitureMeta.Get(m_mission.Prize2[0]);
        image_four.texture = null;
        loadingGo[2].SetActive(true);
        RemoteTextureManager.Instance.AddFunitureSmallPicTask(furniture.FurnitureFileName, image_four.gameObject, tex =>
            {
                loadingGo[2].SetActive(false);
                image_four.texture = tex;
            });
        name_four.text = FurnitureNameMeta.GetName(furniture.FurnitureNameId);
        price_four.text = furniture.PriceDiamond > 0
            ? furniture.PriceDiamond.ToString()
            : furniture.PriceDollar.ToString();
        if (furniture.PriceDiamond > 0)
        {
            priceImage_four.sprite = s_diamond;
        }
        else if (furniture.PriceDollar > 0)
        {
            priceImage_four.sprite = s_gold;
        }
    }

    #endregion

    #region 五个星

    /// <summary>
    /// Hides the star bar, shows the five-star panel and adds the diamond amount of the mission's
    /// Prize3.
    /// </summary>
    private void FiveStar()
    {
        stars.SetActive(false);
        starFive.SetActive(true);
        star_3xing.SetActive(false);
        star_4xing.SetActive(true);
        furniture_three.SetActive(false);
        furniture_four.SetActive(false);
        furniture_five.SetActive(true);

        furniture = FurnitureMeta.Get(m_mission.Prize2[0]);
        image_five.texture = null;
        loadingGo[3].SetActive(true);
        RemoteTextureManager.Instance.AddFunitureSmallPicTask(furniture.FurnitureFileName, image_five.gameObject, tex =>
        {
            loadingGo[3].SetActive(false);
            image_five.texture = tex;
        });
        name_five.text = FurnitureNameMeta.GetName(furniture.FurnitureNameId);
        price_five.text = furniture.PriceDiamond > 0
            ? furniture.PriceDiamond.ToString()
            : furniture.PriceDollar.ToString();
        price_give.text = PrizeMeta.Get(m_mission.Prize3).Diamond.ToString();
        if (furniture.PriceDiamond > 0)
        {
            priceimage_five.sprite = s_diamond;
        }
        else if (furniture.PriceDollar > 0)
        {
            priceimage_five.sprite = s_gold;
        }
    }

    #endregion

    #region 三四星动效

    /// <summary>
    /// 过渡动画
    /// </summary>
    /// <returns></returns>
    private IEnumerator ChangeStars()
    {
        // State 9527 animates the fill from zero; any other state sets the final fill at once.
        if (m_rewaed.state == 9527)
        {
            // Fast phase covers ceil(starNumber − 1) stars: 3.40 gives 3 fast and 0.40 slow, and
            // 3.00 gives 2 fast and 1.00 slow.
            KuaiStarnum = Mathf.Max(0, Mathf.CeilToInt(starNumber - 1));
            ManStarNum = starNumber - KuaiStarnum;
            sum = KuaiStarnum / 150f;
            num = 0;
            foreach (var item in star_list)
            {
                item.fillAmount = 0;
            }
            // Short real-time pause with empty stars before Update begins the fast phase.
            yield return new WaitForSecondsRealtime(0.5f);

            isStart = true;
            isMan = false;
        }
        else
        {
            // Static fill: 3.40 fills stars 0 to 2, sets star 3 to 0.40 and leaves the rest empty.
            int zhengshu = (int)starNumber;
            for (int i = 0; i < star_list.Count; i++)
            {
                if (i < zhengshu)
                {
                    star_list[i].fillAmount = 1f;
                }
                else if (i == zhengshu)
                {
                    star_list[zhengshu].fillAmount = starNumber - (int)starNumber;
                }
                else
                {
                    star_list[i].fillAmount = 0f;
                }
            }
        }
        yield return null;
    }

    /// <summary>
    /// 0-1动画
    /// </summary>
    /// <returns></returns>
    public IEnumerator ShowTexiao()
    {
        // Flags are cleared before the first yield; StartCoroutine runs up to that point at once,
        // so Update stops starting this coroutine again.
        isMan = false;
        isStart = false;
        ani_text[1].GetComponent<Animation>().Play();
        yield return new WaitForSecondsRealtime(0.6f);
        // After the value animation, the awards popup appears only for four stars or more.
        if (starNumber >= (float)4)
        {
            MainUI.Instance.ShowPopup<AwardsPopupMgr>().Init(m_rewaed.reward);
        }
    }

    /// <summary>
    /// Drives the two-phase fill: the fast phase reaches KuaiStarnum in 1.5 seconds, then the slow
    /// phase adds the remainder at a rate that takes one second.
    /// </summary>
    private void Update()
    {
        if (isStart)
        {
            // Rate of KuaiStarnum/1.5 per second, so 3 stars take 1.5 seconds.
            num += Time.deltaTime * KuaiStarnum / 1.5f;
            if (num >= KuaiStarnum)
            {
                num = KuaiStarnum;
                ChangeFillAmount(num);
                // Switches to the slow phase; isMan is set, so the block below also runs in this
                // same frame.
                ChangeMan();
            }
            ani_text[1].text = num.ToString("0.00");
            ani_text[2].text = num.ToString("0.00");
            ChangeFillAmount(num);
        }
        if (isMan)
        {
            // Rate equals the remainder, so 0.40 takes one second; with a remainder of 0, num
            // already equals starNumber and the check below ends at once.
            num += Time.deltaTime * (starNumber - KuaiStarnum);
            if (num >= starNumber)
            {
                num = starNumber;
                ChangeFillAmount(num);
                // Ends the animation; ShowTexiao clears isMan before the next frame.
                StartCoroutine(ShowTexiao());
            }
            ani_text[1].text = num.ToString("0.00");
            ani_text[2].text = num.ToString("0.00");
            ChangeFillAmount(num);
        }
    }

    //变速动画
    private void ChangeMan()
    {
        // Switches phases by resetting num to the whole-star count and moving the flag from
        // isStart to isMan.
        sum = ManStarNum / 100f;
        num = KuaiStarnum;
        isStart = false;
        isMan = true;
    }

    //衔接动画
    private void ChangeFillAmount(float number)
    {
        // When the integer part moves on, the effect for the star just filled plays.
        if (index != (int)number)
        {
            ani_List[index].Play();
        }
        index = (int)number;
        for (int i = 0; i < star_list.Count; i++)
        {
            if (i < index)
            {
                star_list[i].fillAmount = 1f;
            }
            else if (i == index)
            {
                star_list[i].fillAmount=(number - index);
            }
            else
            {
                star_list[i].fillAmount = 0f;
            }
        }
    }
    #endregion

    #region 五星动画

    private IEnumerator ChangeFiveStar()
    {
        fiveani.gameObject.SetActive(true);
        if (m_rewaed.state == 9527)
        {
            // Polls every 0.1 real-time seconds until the start clip stops, then shows the reward
            // and starts the loop.
            fiveani.Play("an_5star_start");
            while (true)
            {
                if (!fiveani.isPlaying)
                {
                    Jiangli();
                    break;
                }
                yield return new WaitForSecondsRealtime(0.1f);
            }
        }
        else
        {
            // Without state 9527 there is no start clip or effect; the loop runs alone.
            Texiao.SetActive(false);
            StartCoroutine(AniLoop());
        }
    }

    private void Jiangli()
    {
        MainUI.Instance.ShowPopup<AwardsPopupMgr>().Init(m_rewaed.reward);
        StartCoroutine(AniLoop());
    }

    //闪烁动画
    private IEnumerator AniLoop()
    {
        while (true)
        {
            // Replays the loop clip every two real-time seconds for as long as the coroutine runs.
            fiveani.Play("an_5star_loop");
            yield return new WaitForSecondsRealtime(2);
        }
    }

    #endregion

    #region 四五星购买按钮

    /// <summary>
    /// 查看按钮
    /// </summary>
    public void SeeBtn()
    {
        MusicTool.Instance.PlaySound();
        // Opens the item panel for the mission's Prize2[0] furniture.
        MainUI.Instance.ShowPopup<BuyItemPanelMgr>().Init(FurnitureMeta.Get(m_mission.Prize2[0]), 1);
    }

    public void BuyBtn()
    {
        MusicTool.Instance.PlaySound();

        // Checks 80% of the diamond price, then 80% of the gold price; a shortfall opens a top-up
        // popup with the missing amount and BuyBtn as the retry action.
        if ((int)(furniture.PriceDiamond1 * .8f) > PlayerData.Instance.Diamond)
        {
            MainUI.Instance.ShowPopup<EnoughDiamondsPopup>().Init((int)(furniture.PriceDiamond1 * .8f) - PlayerData.Instance.Diamond, () => { BuyBtn(); });
        }
        else if ((int)(furniture.PriceDollar1 * .8f) > PlayerData.Instance.Gold)
        {
            MainUI.Instance.ShowPopup<EnoughPopup>().Init((int)(furniture.PriceDollar1 * .8f) - PlayerData.Instance.Gold, 0, 0, () => { BuyBtn(); });
        }
        else
        {
            // Funds are enough: the purchase is sent with this mail's id and value 4.
            List<string> str = new List<string>();
            str.Add(userbean.mailId + "");
            NormalListSend normalListSend = new NormalListSend() { value = 4, ids = str };
            string json = JsonUtility.ToJson(normalListSend);
            NetWork.Instance.NetWortRequest("buy_normal", json, BuyButton);
        }
    }

    private void BuyButton(BackBean bean)
    {
        // Applies the added items and the spent amounts from the response, shows the bought state
        // and reports the raw score.
        BuyInfoBack buyInfoBack = JsonUtility.FromJson<BuyInfoBack>(bean.back);
        RewardBean rewardBean = buyInfoBack.del;
        rewardBean.gold = buyInfoBack.del.gold;
        rewardBean.diamond = buyInfoBack.del.diamond;
        PlayerData.Instance.ReceiveRewardBackdata(buyInfoBack.add, rewardBean);
        ChangeMetar();
        callback(m_rewaed.works.score);
    }

    /// <summary>
    /// Bought state: other texts, discount hidden and the buy button swapped for its changed
    /// version.
    /// </summary>
    private void ChangeMetar()
    {
        trhee_texttop.text = TextContentMeta.GetText(11308);
        trhee_text.text = TextContentMeta.GetText(11309);
        zhekouGame.SetActive(false);
        game_Btn.SetActive(false);
        game_BtnChange.SetActive(true);
    }
    /// <summary>
    /// 初始化
    /// </summary>
    private void Chushihua()
    {
        // Default three-star state: star bar on, tier panels off, purchase texts and buy button
        // restored.
        stars.SetActive(true);
        starFive.SetActive(false);
        star_3xing.SetActive(false);
        star_4xing.SetActive(false);
        furniture_three.SetActive(false);
        furniture_four.SetActive(false);
        furniture_five.SetActive(false);
        trhee_texttop.text = TextContentMeta.GetText(11305);
        trhee_text.text = TextContentMeta.GetText(11306);
        zhekouGame.SetActive(true);
        game_Btn.SetActive(true);
        game_BtnChange.SetActive(false);
    }

    #endregion

    /// <summary>
    /// 返回按钮
    /// </summary>
    public void BackBtn()
    {
        // Stops the fill animation and reactivates the star child animations before the popup is
        // hidden.
        isStart = false;
        isMan = false;
        Animation[] aniArray = stars.GetComponentsInChildren<Animation>();
        for (int i = 0; i < aniArray.Length; i++)
        {
            aniArray[i].gameObject.SetActive(true);
        }
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePopup(gameObject);
    }

    #region 点赞

    /// <summary>
    /// 点赞
    /// </summary>
    /// <param name="num"></param>
    public void OnClickLike(int num)
    {
        MusicTool.Instance.PlaySound();
        designWorksNum = num;
        // num is a feed index and must be below the feed count; the works record comes from the
        // cache Init filled.
        topUserFeedBean = DataCache.Instance.GetWorks(m_rewaed.feeds[num].worksId);
        // The like request is sent only while the works' time is less than 2592000000 behind the
        // network timestamp; otherwise a common popup appears.
        if (NetWork.Instance.Timestamp - topUserFeedBean.works.time < 2592000000L)
        {
            LikeSend();
        }
        else
        {
            CommonPopupMgr.Instance.ShowPopup(13092, 13093, 12001);
        }
    }

    private void LikeSend()
    {
        // Type 7 request with the works' time as its text.
        ReplyInfoSend back = new ReplyInfoSend
        {
            worksId = topUserFeedBean.worksId,
            authorId = topUserFeedBean.works.userId,
            //7收藏
            type = 7,
            text = topUserFeedBean.works.time.ToString()
        };
        string json = JsonUtility.ToJson(back);
        NetWork.Instance.NetWortRequest("reply_edit", json, LikeBack);
    }

    private void LikeBack(BackBean back)
    {
        NormalInfoBack normalInfo = JsonUtility.FromJson<NormalInfoBack>(back.back);
        // A nonzero state toggles the local like: liked and count change together and the icon
        // follows, and a new like also adds to task 6.
        if (normalInfo.state != 0)
        {
            if (topUserFeedBean.liked != 0)
            {
                topUserFeedBean.liked = 0;
                topUserFeedBean.like--;
                likeImglist[designWorksNum].sprite = LikeIcon;
            }
            else
            {
                topUserFeedBean.liked = 1;
                topUserFeedBean.like++;
                likeImglist[designWorksNum].sprite = LikePreIcon;
                PlayerData.Instance.TaskAddNum(6, 1);
            }
        }
    }

    #endregion

    #region 释放图片
    /// <summary>
    /// Cancels the texture loads registered against this popup's images when it is disabled.
    /// </summary>
    private void OnDisable()
    {
        if (RemoteTextureManager.Instance != null)
        {
            foreach (var item in designs_list)
            {
                if (item != null)
                {
                    RemoteTextureManager.Instance.CancelTask(item.gameObject);
                }
            }
            RemoteTextureManager.Instance.CancelTask(roomShow.gameObject);

            RemoteTextureManager.Instance.CancelTask(image_three.gameObject);
            RemoteTextureManager.Instance.CancelTask(image_four.gameObject);
            RemoteTextureManager.Instance.CancelTask(image_five.gameObject);
        }
    }
    /// <summary>
    /// Same cancellation as OnDisable, for callers outside this class.
    /// </summary>
    public void CancelLoad()
    {
        if (RemoteTextureManager.Instance != null)
        {
            foreach (var item in designs_list)
            {
                if (item != null)
                {
                    RemoteTextureManager.Instance.CancelTask(item.gameObject);
                }
            }
            RemoteTextureManager.Instance.CancelTask(roomShow.gameObject);

            RemoteTextureManager.Instance.CancelTask(image_three.gameObject);
            RemoteTextureManager.Instance.CancelTask(image_four.gameObject);
            RemoteTextureManager.Instance.CancelTask(image_five.gameObject);
        }
    }
    #endregion
}
