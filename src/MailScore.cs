using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
#if USE_UNI_LUA
using LuaAPI = UniLua.Lua;
using RealStatePtr = UniLua.ILuaState;
using LuaCSFunction = UniLua.CSharpFunctionDelegate;
#else
using LuaAPI = XLua.LuaDLL.Lua;
using RealStatePtr = System.IntPtr;
using LuaCSFunction = XLua.LuaDLL.lua_CSFunction;
#endif
using XLua;

[Hotfix]
[ReflectionUse]
public class MailScore : MonoBehaviour {
    [SerializeField] private GameObject laoshuju;
    [SerializeField] private GameObject StartCont;
    [SerializeField] private GameObject Texiao;
    [SerializeField] private RawImage roomShow;
    [SerializeField] private GameObject stars;
    [SerializeField] private Text starsum;
    [SerializeField] private GameObject starFive;
    [SerializeField] private List<Image> star_list;
    [SerializeField] private GameObject star_3xing;
    [SerializeField] private GameObject star_4xing;
    [SerializeField] private GameObject furniture_three;
    [SerializeField] private GameObject furniture_four;
    [SerializeField] private GameObject furniture_five;
    [SerializeField] private Text starCount_text;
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
    [SerializeField] private List<Animation> ani_List;
    private Text[] ani_text;
    [SerializeField] private Image priceImage_three;
    [SerializeField] private Image priceImage_three2;
    [SerializeField] private Image priceImage_four;
    [SerializeField] private Image priceimage_five;
    [SerializeField] private Sprite s_gold;
    [SerializeField] private Sprite s_diamond;
    [SerializeField] private GameObject content;
    [SerializeField] private List<GameObject> loadingGo;
    private MailSettleBack m_rewaed;
    public float starNumber = 0;
    private FurnitureMeta furniture;
    private MissionMeta m_mission;
    private MailBean userbean;
    private System.Action<float> callback;
    private MailButtonScr mailBtn;
    private int designWorksNum;
    private Feed1Bean topUserFeedBean;


    [SerializeField] private List<Image> listImglist;
    [SerializeField] private List<GameObject> likeBtnGo;
    [SerializeField] private Sprite LikeIcon;
    [SerializeField] private Sprite LikePreIcon;
    
    [SerializeField] private RectTransform topImg;
    [SerializeField] private RectTransform bottomImg;
    [SerializeField] private RectTransform worksRt;
    [SerializeField] private RectTransform scoreRt;
    [SerializeField] private RectTransform animRt;
    public void Init(MailSettleBack bean, MailBean userbean,MailButtonScr mailBtn, System.Action<float> callback1, System.Action<float> callback) {
        InitUI();
        this.mailBtn = mailBtn;
        roomShow.texture = null;
        laoshuju.SetActive(false);
        this.callback = callback;
        isStart = false;
        isMan = false;
        var contentAniPos = content.GetComponent<RectTransform>();
        var prePos = content.GetComponent<RectTransform>().anchoredPosition;
        contentAniPos.anchoredPosition = new Vector2(prePos.x, 0);
        this.userbean = userbean;
        ani_text = stars.GetComponentsInChildren<Text>(true);
        ani_text[1].text = string.Empty;
        m_rewaed = bean;
        starNumber = (float)System.Math.Round(m_rewaed.works.score > 100 ? m_rewaed.works.score * 0.01f : m_rewaed.works.score * 0.05f,2);
        starsum.text = (starNumber).ToString("0.00");
        callback1(m_rewaed.works.score);
        m_mission = MissionMeta.Get(m_rewaed.works.missionId);
        if (bean.works.missionId == 10000 ||
            bean.works.missionId == 10001  ||
            bean.works.missionId == 19999) {
            for (int i = 0; i < likeBtnGo.Count; i++) {
                likeBtnGo[i].SetActive(false);
            }
        }
        else {
            for (int i = 0; i < likeBtnGo.Count; i++) {
                likeBtnGo[i].SetActive(true);
            }
        }

        #region 项目组邮件奖励显示 
        if (bean.state == 9527 && starNumber >= 4) {
            PlayerData.Instance.ReceiveRewardBackdata(m_rewaed.reward);
        }

        #endregion


        if (userbean.type == 1) {
            StartCont.SetActive(false);
            TOPDesignsPrefab.SetActive(false);
        }
        else {
            StartCont.SetActive(true);
            if (m_rewaed.works.userScore > 0) {
                starCount_text.text = (m_rewaed.works.userScore * 0.01f).ToString("0.00");
                
            }
            else if (m_rewaed.works.missionId == 10000 ||
                    m_rewaed.works.missionId == 10001 ||m_rewaed.works.missionId == 19999) {
                starCount_text.text = "2.00"; 
            }
            else {
                starCount_text.text = (PlayerData.Instance.Star * 0.01f).ToString("0.00");
            }
            if (m_rewaed.feeds.Count < 1) {
                TOPDesignsPrefab.SetActive(false);
            }
            else {
                DataCache.Instance.SetPlayerList(m_rewaed.accounts);
                foreach (FeedBean item in m_rewaed.feeds) {
                    DataCache.Instance.AddWorks(new Feed1Bean(item));
                }

                TOPDesignsPrefab.SetActive(true);
                for (int i = 0; i < designs_list.Count; i++) {
                    if (i < m_rewaed.feeds.Count) {
                        designs_list[i].gameObject.SetActive(true);
                        loadingGo[i+4].SetActive(true);
                        designs_list[i].texture = null;
                        var _s = i;
                        listImglist[i].sprite = m_rewaed.feeds[_s].liked != 0 ? LikePreIcon : LikeIcon;
                        var userId = DataCache.Instance.GetWorks(m_rewaed.feeds[_s].worksId).works.userId;
                        var missionId = DataCache.Instance.GetWorks(m_rewaed.feeds[_s].worksId).works.missionId;
                        RemoteTextureManager.Instance.AddWorksPicSmallTask(string.Format("{0}_{1}", userId, missionId), designs_list[_s].gameObject, (tex) => {
                            loadingGo[_s + 4].SetActive(false);
                            designs_list[_s].texture = tex;
                        });
                        var but = designs_list[i].gameObject.GetComponent<Button>();
                        but.onClick.RemoveAllListeners();
                        but.onClick.AddListener(() => {
                            MusicTool.Instance.PlaySound();
                            NetWork.Instance.NetWortRequest("info_stocks", JsonUtility.ToJson(new NormalInfoSend() { value = 0, msg = m_rewaed.feeds[_s].worksId.ToString() }), (x) => {
                                StockListBack back = JsonUtility.FromJson<StockListBack>(x.back);
                                var id = MissionMeta.Get(m_rewaed.works.missionId).Scene[0];
                                if (id / 10000 >= 3) {
                                    MainUI.Instance.ShowPopup<MailDesignFull>(false).Init(m_rewaed.feeds[_s], back.stocks, designs_list[_s]);
                                } else {
                                    MainUI.Instance.ShowPopup<MailDesign>(false).Init(m_rewaed.feeds[_s], back.stocks, designs_list[_s]);
                                }
                            });

                        });
                    } else {
                        designs_list[i].gameObject.SetActive(false);
                    }
                }
            }

        }




        fiveani.gameObject.SetActive(false);
        loadingGo[0].SetActive(true);
        RemoteTextureManager.Instance.AddWorksPicTask(string.Format("{0}_{1}", m_rewaed.works.userId, m_rewaed.works.missionId), roomShow.gameObject, (tex) => {
            loadingGo[0].SetActive(false);
            roomShow.texture = tex;
            if (MailListScr.isPopup == -1) {
                MailListScr.isPopup = 1;
                OpenPanlMailScore();
            }
        });

    }

    private void InitUI() {
        topImg.sizeDelta = new Vector2(RateAdaptation.Instance.GameWidth, (RateAdaptation.Instance.GameWidth * 43f / 480f));
        bottomImg.sizeDelta = new Vector2(RateAdaptation.Instance.GameWidth, (RateAdaptation.Instance.GameWidth * 43f / 480f));
        if (RateAdaptation.Instance.Rate == RateAdaptation.WHRate.Rate16_9) {
            worksRt.sizeDelta = new Vector2(1276, 1063);
            worksRt.anchoredPosition = new Vector2(20, worksRt.anchoredPosition.y);
        } else if (RateAdaptation.Instance.Rate == RateAdaptation.WHRate.Rate19_9) {
            var x = (RateAdaptation.Instance.GameWidth -1920) * 17f / 42f;
            worksRt.anchoredPosition = new Vector2(x, worksRt.anchoredPosition.y);
            scoreRt.anchoredPosition = new Vector2(-x, scoreRt.anchoredPosition.y);
            animRt.anchoredPosition = new Vector2(-x, animRt.anchoredPosition.y);
        }
    }

    public void OpenPanlMailScore() {
        if (MailListScr.isPopup == 1) {
            MailListScr.isPopup = 0;
                MainUI.Instance.ShowPopup<MailScore>(false);
                --MailSystemMgr.Instance.lastMailCount;

                if (starNumber < 4) {
                    Chushihua();
                    if (userbean.type == 1) {
                        laoshuju.SetActive(true);
                    }
                    else {
                        ThreeStar();
                    }
                    StartCoroutine(ChangeStars());
                }
                else if (starNumber < 5) {
                    FourStar();
                    StartCoroutine(ChangeStars());
                }
                else {
                    FiveStar();
                    StartCoroutine(ChangeFiveStar());
                }


                MailSystemMgr.Instance.ChangeMailState(mailBtn);


        }

    }

    private void DesignBtn() {
    }

    private void ThreeStar() {
        if (userbean.state == 0) {
            Animation[] ani = stars.GetComponentsInChildren<Animation>();
            for (int i = 0; i < ani.Length; i++) {
                ani[i].gameObject.SetActive(false);
            }
        }

        stars.SetActive(true);
        starFive.SetActive(false);
        star_3xing.SetActive(true);
        star_4xing.SetActive(false);
        furniture_three.SetActive(true);
        furniture_four.SetActive(false);
        furniture_five.SetActive(false);
        trhee_texttop.text = TextContentMeta.GetText(11305);
        trhee_text.text = TextContentMeta.GetText(11306);

        furniture = FurnitureMeta.Get(m_mission.Prize2[0]);
        image_three.texture = null;
        loadingGo[1].SetActive(true);
        RemoteTextureManager.Instance.AddFunitureSmallPicTask(furniture.FurnitureFileName, image_three.gameObject, (tex) => {
            loadingGo[1].SetActive(false);
            image_three.texture = tex;
        });
        name_three.text = FurnitureNameMeta.GetName(furniture.FurnitureNameId);
        price_three.text = furniture.PriceDiamond > 0 ? furniture.PriceDiamond.ToString() : furniture.PriceDollar.ToString();
        discount.text = ((int)((furniture.PriceDiamond1>0 ? furniture.PriceDiamond1 : furniture.PriceDollar1) * 0.8f) + "");
        if (furniture.PriceDiamond > 0) {
            priceImage_three.sprite = s_diamond;
            priceImage_three2.sprite = s_diamond;
        } else if (furniture.PriceDollar > 0) {
            priceImage_three.sprite = s_gold;
            priceImage_three2.sprite = s_gold;
        }

        var getFurniture = userbean.value.Split(':');
        if (m_rewaed.state != 9527 && getFurniture.Length>2 && !getFurniture[2].Equals("0")) {
            ChangeMetar();
        }

    }

    private void FourStar() {
        if (userbean.state == 0) {
            Animation[] ani = stars.GetComponentsInChildren<Animation>();
            for (int i = 0; i < ani.Length; i++) {
                ani[i].gameObject.SetActive(false);
            }
        }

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
        RemoteTextureManager.Instance.AddFunitureSmallPicTask(furniture.FurnitureFileName, image_four.gameObject, (tex) => {
            loadingGo[2].SetActive(false);
            image_four.texture = tex;
        });
        name_four.text = FurnitureNameMeta.GetName(furniture.FurnitureNameId);
        price_four.text = furniture.PriceDiamond > 0 ? furniture.PriceDiamond.ToString() : furniture.PriceDollar.ToString();
        if (furniture.PriceDiamond > 0) {
            priceImage_four.sprite = s_diamond;
        } else if (furniture.PriceDollar > 0) {
            priceImage_four.sprite = s_gold;
        }

    }

    private void FiveStar() {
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
        RemoteTextureManager.Instance.AddFunitureSmallPicTask(furniture.FurnitureFileName, image_five.gameObject, (tex) => {
            loadingGo[3].SetActive(false);
            image_five.texture = tex;
        });
        name_five.text = FurnitureNameMeta.GetName(furniture.FurnitureNameId);
        price_five.text = furniture.PriceDiamond > 0 ? furniture.PriceDiamond.ToString() : furniture.PriceDollar.ToString();
        price_give.text = PrizeMeta.Get(m_mission.Prize3).Diamond.ToString();
        if (furniture.PriceDiamond > 0) {
            priceimage_five.sprite = s_diamond;
        } else if (furniture.PriceDollar > 0) {
            priceimage_five.sprite = s_gold;
        }

    }

    IEnumerator ChangeStars() {
        if (m_rewaed.state == 9527) {
            KuaiStarnum = Mathf.CeilToInt(starNumber - 1);
            ManStarNum = starNumber - KuaiStarnum;
            sum = KuaiStarnum / 150f;
            num = 0f;
            foreach (var item in star_list) {
                item.fillAmount = 0;
            }
            yield return new WaitForSecondsRealtime(.5f);
            isStart = true;
            isMan = false;
        } else {
            int starIndex = (int)starNumber;
            for (int i = 0; i < star_list.Count; i++) {
                if (i < starIndex) {
                    star_list[i].fillAmount = 1;
                } else if (i == starIndex) {
                    star_list[starIndex].fillAmount = starNumber - (int)starNumber;
                } else {
                    star_list[i].fillAmount = 0;
                }
            }
        }
        yield return null;
    }

    public IEnumerator ShowTexiao() {
        isMan = false;
        isStart = false;
        ani_text[1].GetComponent<Animation>().Play();
        yield return new WaitForSecondsRealtime(0.6f);
        if (starNumber >= 4) {
            MainUI.Instance.ShowPopup<AwardsPopupMgr>(true).Init(m_rewaed.reward);
        }
    }

    private void Update() {
        if (isStart) {
            num += Time.deltaTime * KuaiStarnum / 1.5f;
            if (num > KuaiStarnum) {
                num = KuaiStarnum;
                ChangeFillAmount(num);
                ChangeMan();
            }
            ani_text[1].text = num.ToString("0.00");
            ani_text[2].text = num.ToString("0.00");
            ChangeFillAmount(num);
        }
        if (isMan) {
            num += Time.deltaTime * (starNumber - KuaiStarnum) / 1f;
            if (num > starNumber) {
                num = starNumber;
                ChangeFillAmount(num);
                StartCoroutine(ShowTexiao());

            }
            ani_text[1].text = num.ToString("0.00");
            ani_text[2].text = num.ToString("0.00");
            ChangeFillAmount(num);
        }

    }

    void ChangeMan() {
        sum = ManStarNum / 100;
        num = KuaiStarnum;
        isStart = false;
        isMan = true;
    }
    int starindex = 0;
    int index;

    private void ChangeFillAmount(float number) {

        if (index != (int)number) {
            ani_List[index].Play();
        }
        index = (int)number;

        for (int i = 0; i < star_list.Count; i++) {
            if (i < index) {
                star_list[i].fillAmount = 1;
            } else if (i == index) {
                star_list[i].fillAmount = number - index;
            } else {
                star_list[i].fillAmount = 0;
            }
        }
    }

    float num, sum;
    bool isStart = false, isMan = false;
    int KuaiStarnum;
    float ManStarNum, sum_man;

    IEnumerator ChangeFiveStar() {
        fiveani.gameObject.SetActive(true);
        if (m_rewaed.state == 9527) {
            fiveani.Play("an_5star_start");
            while (fiveani.isPlaying) {
                yield return new WaitForSecondsRealtime(0.1f);
            }
            Jiangli();
        } else {
            Texiao.SetActive(false);
            StartCoroutine(AniLoop());
        }
        fiveani.gameObject.SetActive(false);
    }

    void Jiangli() {
        MainUI.Instance.ShowPopup<AwardsPopupMgr>(true).Init(m_rewaed.reward);
        StartCoroutine(AniLoop());
    }

    IEnumerator AniLoop() {
        while (true) {
            fiveani.Play("an_5star_loop");
            yield return new WaitForSecondsRealtime(2);
        }
    }

    public void SeeBtn() {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowPopup<BuyItemPanelMgr>(true).Init(FurnitureMeta.Get(m_mission.Prize2[0]), 1);
    }

    public void BuyBtn() {
        MusicTool.Instance.PlaySound();
        if ((int)(furniture.PriceDiamond1 * 0.8f) > PlayerData.Instance.Diamond) {
            MainUI.Instance.ShowPopup<EnoughDiamondsPopup>(true).Init((int)(furniture.PriceDiamond1 * 0.8f) - PlayerData.Instance.Diamond, () => BuyBtn());
        } else if ((int)(furniture.PriceDollar1 * 0.8f) > PlayerData.Instance.Gold) {
            MainUI.Instance.ShowPopup<EnoughPopup>(true).Init((int)(furniture.PriceDollar1 * 0.8f) - PlayerData.Instance.Gold, 0, 0, () => BuyBtn());
        } else {
            List<string> idList = new List<string>();
            idList.Add(userbean.mailId.ToString());
            NormalListSend normalListSend = new NormalListSend() { value = (int)SHOP_DOT.AWARD, ids = idList };
            string content = JsonUtility.ToJson(normalListSend);
            NetWork.Instance.NetWortRequest("buy_normal", content, BuyButton);
        }
    }

    private void BuyButton(BackBean bean) {
        var info = JsonUtility.FromJson<BuyInfoBack>(bean.back);
        var rewardBean = info.del;
        rewardBean.gold = info.del.gold;
        rewardBean.diamond = info.del.diamond;
        PlayerData.Instance.ReceiveRewardBackdata(info.add, rewardBean);
        ChangeMetar();
        callback(m_rewaed.works.score);
    }

    private void ChangeMetar() {
        trhee_texttop.text = TextContentMeta.GetText(11308);
        trhee_text.text = TextContentMeta.GetText(11309);
        zhekouGame.SetActive(false);
        game_Btn.SetActive(false);
        game_BtnChange.SetActive(true);
    }

    private void Chushihua() {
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

    public void BackBtn() {
        isStart = false;
        isMan = false;
        Animation[] ani = stars.GetComponentsInChildren<Animation>();
        for (int i = 0; i < ani.Length; i++) {
            ani[i].gameObject.SetActive(true);
        }
        MusicTool.Instance.PlaySound();
		MainUI.Instance.HidePopup (this.gameObject);
	}

    public void OnClickLike(int num)
    {
        MusicTool.Instance.PlaySound();
        designWorksNum = num;
        topUserFeedBean = DataCache.Instance.GetWorks(m_rewaed.feeds[num].worksId);
        if (NetWork.Instance.Timestamp - topUserFeedBean.works.time < 2592000000)
            LikeSend();
        else
            CommonPopupMgr.Instance.ShowPopup(13092,13093,(int) POP.CANCEL,null);
    }

    private void LikeSend()
    {
        var send = new ReplyInfoSend() { worksId = topUserFeedBean.worksId, authorId = topUserFeedBean.works.userId, type = 7, text = topUserFeedBean.works.time.ToString() };
        var mailStr = JsonUtility.ToJson(send);
        NetWork.Instance.NetWortRequest("reply_edit", mailStr, LikeBack);
    }

    private void LikeBack(BackBean back)
    {
        var info = JsonUtility.FromJson<NormalInfoBack>(back.back);
        if (info.state != 0)
        {
            if (topUserFeedBean.liked != 0)
            {
                topUserFeedBean.liked = 0;
                topUserFeedBean.like--;
                listImglist[designWorksNum].sprite = LikeIcon;
            }
            else
            {
                topUserFeedBean.liked = 1;
                topUserFeedBean.like++;
                listImglist[designWorksNum].sprite = LikePreIcon;
                PlayerData.Instance.TaskAddNum((int)TaskDotEvent.MailLike);
            }
        }
    }

    private void OnDisable() {
        if (RemoteTextureManager.Instance != null) {
            foreach (var item in designs_list) {
                if (item!=null) {
                    RemoteTextureManager.Instance.CancelTask(item.gameObject);
                }
            }
            RemoteTextureManager.Instance.CancelTask(roomShow.gameObject);
            RemoteTextureManager.Instance.CancelTask(image_three.gameObject);
            RemoteTextureManager.Instance.CancelTask(image_four.gameObject);
            RemoteTextureManager.Instance.CancelTask(image_five.gameObject);
        }
    }
    public void CancelLoad() {
        if (RemoteTextureManager.Instance != null) {
            foreach (var item in designs_list) {
                if (item != null) {
                    RemoteTextureManager.Instance.CancelTask(item.gameObject);
                }
            }
            RemoteTextureManager.Instance.CancelTask(roomShow.gameObject);
            RemoteTextureManager.Instance.CancelTask(image_three.gameObject);
            RemoteTextureManager.Instance.CancelTask(image_four.gameObject);
            RemoteTextureManager.Instance.CancelTask(image_five.gameObject);
        }
    }
}
