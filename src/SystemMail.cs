/*
 * Builds the body of one opened system mail as a vertical stack of prefab rows under parent and
 * marks the mail as read on the server. Init sizes the layout and parses the reward JSON. It then
 * picks a builder by the mail's type code; the builder adds description, picture and reward rows
 * and records each top-level row in m_list. AddJiangli is the reward renderer several builders end
 * with; it lays currency and stock items out three to a row, and the sum field counts items across
 * rows. After the builder, Init sends a mail_edit request whose callback grants any returned
 * reward and calls OpenPanl, while Clear, CloseBtn, CancelLoad and OnDisable tear rows down and
 * cancel remote texture loads keyed by each RawImage's object.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[XLua.ReflectionUse]
public class SystemMail : MonoBehaviour
{
    [SerializeField]
    Text mailName;
    [SerializeField]
    Text mailTime;
    [SerializeField]
    GameObject RenwuPrefab;
    [SerializeField]
    GameObject topimagePrefab;
    [SerializeField]
    GameObject shuomingPrefab;
    [SerializeField]
    GameObject PriceImagePrefab;
    [SerializeField]
    GameObject JiangliPrefab;
    [SerializeField]
    GameObject HuobiItem;
    [SerializeField]
    GameObject JiajuItem;
    [SerializeField]
    GameObject worksImg;
    [SerializeField]
    GameObject worksFullImg;
    [SerializeField]
    GameObject EndPrefab;
    [SerializeField]
    Texture Gold;
    [SerializeField]
    Texture heart;
    [SerializeField]
    Texture diamo;
    [SerializeField]
    RectTransform content;
    [SerializeField]
    RectTransform parent;
    [SerializeField]
    RectTransform topImg;
    [SerializeField]
    RectTransform bottomImg;

    /// <summary>
    /// Each top-level row instantiated under parent is added here so Clear can destroy it; the same
    /// row can appear more than once.
    /// </summary>
    private List<GameObject> m_list = new List<GameObject>();
    private MailBean m_mailBean;
    private RewardBean m_rewardBean;
    /// <summary>
    /// Level prize entry looked up by LevelLock from the last ':'-separated part of the mail's
    /// value.
    /// </summary>
    private LevelPrizeMeta lvp;
    /// <summary>
    /// List button handed back to MailSystemMgr.ChangeMailState when the mail is marked read.
    /// </summary>
    private MailButtonScr mailBtn;
    /// <summary>
    /// Row width in UI units: 1302 when RateAdaptation.Rate is not 1, otherwise 1550; set in Init
    /// and applied to every row.
    /// </summary>
    private int prefabWidth;
    /// <summary>
    /// Count of reward items placed so far. A new reward row starts whenever it reaches a positive
    /// multiple of 3. AddJiangli resets it, LevelLock continues from its current value, and Clear
    /// sets it back to 0.
    /// </summary>
    private int sum = 0;


    /// <summary>
    /// Builds all rows for one mail, then requests the read-state change. Rows are appended in call
    /// order, so the EndPrefab row added last sits below whatever the type builder produced.
    /// </summary>
    public void Init(MailBean mailBean, MailButtonScr mailBtn)
    {
        this.mailBtn = mailBtn;
        // Top and bottom strips keep a 480:43 ratio to the game width; e.g. GameWidth 1080 gives a
        // height of 1080*43/480 = 96.75.
        topImg.sizeDelta = new Vector2(RateAdaptation.Instance.GameWidth, RateAdaptation.Instance.GameWidth * 43f / 480f);
        bottomImg.sizeDelta = new Vector2(RateAdaptation.Instance.GameWidth, RateAdaptation.Instance.GameWidth * 43f / 480f);
        prefabWidth = RateAdaptation.Instance.Rate != 1 ? 1302 : 1550;
        // Resets the scroll to the top and makes the content at least one screen tall even when
        // there are few rows.
        content.anchoredPosition = new Vector2(content.anchoredPosition.x, 0);
        content.gameObject.GetComponent<LayoutElement>().minHeight = RateAdaptation.Instance.GameHeight;
        parent.gameObject.GetComponent<LayoutElement>().preferredWidth = prefabWidth;
        m_mailBean = mailBean;
        mailName.text = m_mailBean.title;
        // A reward string of "0" or empty means no reward; otherwise it is JSON for RewardBean.
        // The builders below may overwrite m_rewardBean.
        if (!m_mailBean.reward.Equals("0") && !string.IsNullOrEmpty(m_mailBean.reward))
        {
            m_rewardBean = JsonUtility.FromJson<RewardBean>(m_mailBean.reward);
        }
        mailTime.text = DataString(mailBean.time);
        // The type code selects the body builder. Codes 2, 3 and 15 share the compensation layout,
        // and any unlisted code falls back to AddItem, which shows the mail's own title, text,
        // picture and reward.
        switch (m_mailBean.type)
        {
            // Type 5 uses fixed texts and parses the reward again without the "0" or empty check.
            case 5:
                mailName.text = TextContentMeta.GetText(11303);
                GameObject go = Instantiate(shuomingPrefab, parent);
                (go.transform as RectTransform).sizeDelta = new Vector2(prefabWidth, (go.transform as RectTransform).sizeDelta.y);
                go.GetComponent<Text>().text = TextContentMeta.GetText(11304);
                m_list.Add(go);
                m_rewardBean = JsonUtility.FromJson<RewardBean>(mailBean.reward);
                AddJiangli();
                break;
            case 8:
                mailName.text = TextContentMeta.GetText(11277);
                XiLieRenwu();
                break;
            case 9:
                DiamondAdd();
                break;
            case 14:
                LevelLock();
                break;
            case 2:
            case 3:
            case 15:
                BuChang();
                break;
            case 16:
                TopDesign();
                break;
            case 17:
                NewsHot();
                break;
            case 100:
                Level();
                break;
            default:
                AddItem();
                break;
        }
        // Marks the mail on the server. The callback sets isPopup to 1 and calls OpenPanl; the
        // reward from the reply then replaces m_rewardBean. When the reply state is 9527, that
        // reward is credited through PlayerData and, except for type 100, shown in the awards
        // popup.
        NetWork.Instance.NetWortRequest("mail_edit", JsonUtility.ToJson(new NormalInfoSend() { value = 0, msg = mailBean.mailId.ToString() }), (x) =>
        {
            MailListScr.isPopup = 1;
            OpenPanl();
            NormalInfoBack backData = JsonUtility.FromJson<NormalInfoBack>(x.back);
            m_rewardBean = backData.reward;
            if (backData.state == 9527)
            {
                PlayerData.Instance.ReceiveRewardBackdata(m_rewardBean, null);
                if (m_mailBean.type != 100)
                    MainUI.Instance.ShowPopup<AwardsPopupMgr>(true).Init(m_rewardBean, null, false);
            }
        });
        // Closing row, appended after the request call so it ends the stack built so far.
        GameObject goEnd = Instantiate(EndPrefab, parent);
        (goEnd.transform as RectTransform).sizeDelta = new Vector2(prefabWidth, (goEnd.transform as RectTransform).sizeDelta.y);
        m_list.Add(goEnd);
    }

    /// <summary>
    /// Acts only when isPopup is 1 and clears it first. It calls
    /// ShowPopup&lt;SystemMail&gt;(false), lowers lastMailCount by one and updates the list
    /// button's state.
    /// </summary>
    public void OpenPanl()
    {
        if (MailListScr.isPopup == 1)
        {
            MailListScr.isPopup = 0;
            MainUI.Instance.ShowPopup<SystemMail>(false);
            MailSystemMgr.Instance.lastMailCount--;
            MailSystemMgr.Instance.ChangeMailState(mailBtn);
        }
    }

    /// <summary>
    /// Turns a Unix time in milliseconds into a header label, shifted by the gap between
    /// NetWork.SystemTime and DateTime.Now. It prints "MMM dd" when the day of month differs from
    /// today's, else "H:mm". E.g. if SystemTime is two hours ahead of DateTime.Now, a stamp at
    /// 12:00 becomes 10:00 and prints "10:00" when its day matches today's.
    /// </summary>
    private string DataString(long dataTimeSpan)
    {
        DateTime serverTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(dataTimeSpan);
        TimeSpan timeSpan = NetWork.Instance.SystemTime - serverTime;
        TimeSpan timeDifference = NetWork.Instance.SystemTime - DateTime.Now;
        DateTime convertedTime = serverTime - timeDifference;
        if (convertedTime.Day != DateTime.Now.Day)
        {
            DateTime convertedDate = serverTime - timeDifference;
            return convertedDate.ToString("MMM dd");
        }
        else
        {
            DateTime convertedTime2 = serverTime - timeDifference;
            return convertedTime2.ToString("H:mm");
        }
    }

    /// <summary>
    /// Series mission mail: value is a MissionSeriesMeta id. Builds a fresh RewardBean from its
    /// Prize entry (coins, diamonds, power, furniture) plus the Prize1 ids, gives each stock id a
    /// count of 5, then renders it with AddJiangli. A Prize of 0 skips the currency part, leaving
    /// only the Prize1 stocks.
    /// </summary>
    private void XiLieRenwu()
    {
        MissionSeriesMeta meta = MissionSeriesMeta.Get(int.Parse(m_mailBean.value));
        m_rewardBean = new RewardBean();
        List<StockBean> useStock = new List<StockBean>();
        if (meta.Prize > 0)
        {
            PrizeMeta prize = PrizeMeta.Get(meta.Prize);
            m_rewardBean.gold = prize.Coin;
            m_rewardBean.diamond = prize.Diamond;
            m_rewardBean.power = prize.Power;
            int[] furniture = prize.Furniture;
            for (int i = 0; i < furniture.Length; i++)
            {
                StockBean stockInfo = new StockBean();
                stockInfo.id = furniture[i];
                stockInfo.count = 5;
                useStock.Add(stockInfo);
            }
        }
        int[] prize1 = meta.Prize1;
        for (int i = 0; i < prize1.Length; i++)
        {
            StockBean stockInfo = new StockBean();
            stockInfo.id = prize1[i];
            stockInfo.count = 5;
            useStock.Add(stockInfo);
        }
        m_rewardBean.stocks = useStock.ToArray();
        GameObject go = Instantiate(shuomingPrefab, parent);
        (go.transform as RectTransform).sizeDelta = new Vector2(prefabWidth, (go.transform as RectTransform).sizeDelta.y);
        m_list.Add(go);
        go.GetComponent<Text>().text = TextContentMeta.GetText(11278);
        AddJiangli();
    }

    /// <summary>
    /// Level unlock mail: the last ':'-separated part of value is a LevelPrizeMeta id whose Emails
    /// field picks the text ids. 90000 sets only the title and description. Any other positive
    /// value uses texts at offsets 89943 and 89944 and adds a price header plus the stock rewards
    /// from the mail's own reward JSON. A value of 0 or less adds only an empty description row.
    /// </summary>
    private void LevelLock()
    {
        string[] value = m_mailBean.value.Split(':');
        int loc = int.Parse(value[value.Length - 1]);
        lvp = LevelPrizeMeta.Get(loc);
        int emails = lvp.Emails == 90000 ? 90000 : lvp.Emails;
        GameObject go = Instantiate(shuomingPrefab, parent);
        (go.transform as RectTransform).sizeDelta = new Vector2(prefabWidth, (go.transform as RectTransform).sizeDelta.y);
        m_list.Add(go);
        if (emails == 90000)
        {
            mailName.text = TextContentMeta.GetText(emails + 1);
            go.GetComponent<Text>().text = TextContentMeta.GetText(emails + 2);
        }
        else if (emails > 0)
        {

            mailName.text = TextContentMeta.GetText(emails + 89943);
            go.GetComponent<Text>().text = TextContentMeta.GetText(emails + 89944);

            GameObject priceGo = Instantiate(PriceImagePrefab, parent);
            (priceGo.transform as RectTransform).sizeDelta = new Vector2(prefabWidth, (priceGo.transform as RectTransform).sizeDelta.y);
            m_list.Add(priceGo);

            GameObject jiangliGo = Instantiate(JiangliPrefab, parent);
            (jiangliGo.transform as RectTransform).sizeDelta = new Vector2(prefabWidth, (jiangliGo.transform as RectTransform).sizeDelta.y);
            m_list.Add(jiangliGo);
            // Parsed into a local, so the field keeps the value Init set.
            RewardBean m_rewardBean = JsonUtility.FromJson<RewardBean>(m_mailBean.reward);

            // Three items per row: a new JiangliPrefab row starts when sum is 3, 6, 9 and so on,
            // counting on from sum's current value. E.g. with sum at 0 and 5 stocks, items 1–3 go
            // in the first row and items 4–5 in a second.
            for (int i = 0; i < m_rewardBean.stocks.Length; i++) {

                if (sum % 3 == 0 && sum > 1) {
                    jiangliGo = Instantiate(JiangliPrefab, parent);
                    (jiangliGo.transform as RectTransform).sizeDelta = new Vector2(prefabWidth, (jiangliGo.transform as RectTransform).sizeDelta.y);
                    m_list.Add(jiangliGo);

                }
        
                GameObject goItem = Instantiate(JiajuItem, jiangliGo.GetComponentInChildren<HorizontalLayoutGroup>().transform);
                goItem.GetComponent<MailModelItem>().Init(m_rewardBean.stocks[i]);
                sum += 1;
            }
        }
    }

    /// <summary>
    /// Diamond top-up mail: fixed title and description; the reward is parsed without the "0" or
    /// empty check and rendered by AddJiangli.
    /// </summary>
    private void DiamondAdd()
    {
        mailName.text = TextContentMeta.GetText(11280);
        GameObject go = Instantiate(shuomingPrefab, parent);
        (go.transform as RectTransform).sizeDelta = new Vector2(prefabWidth, (go.transform as RectTransform).sizeDelta.y);
        m_list.Add(go);
        go.GetComponent<Text>().text = TextContentMeta.GetText(11281);
        m_rewardBean = JsonUtility.FromJson<RewardBean>(m_mailBean.reward);
        AddJiangli();
    }

    /// <summary>
    /// Level-up mail: the description shows the player's current level from Exp. Then one row is
    /// added per LevelPrizeMeta from level 2 up to the level in the last ':'-separated part of
    /// value, each with its text and a remotely loaded picture. Levels without a meta are skipped.
    /// E.g. value "x:5" gives loc 5 and checks i = 2, 3, 4, 5; a loc of 2 or less still checks i =
    /// 2 once.
    /// </summary>
    private void Level()
    {
        mailName.text = TextContentMeta.GetText(11273);
        GameObject go = Instantiate(shuomingPrefab, parent);
        (go.transform as RectTransform).sizeDelta = new Vector2(prefabWidth, (go.transform as RectTransform).sizeDelta.y);
        m_list.Add(go);
        go.GetComponent<Text>().text = string.Format(TextContentMeta.GetText(11274), LevelPrizeMeta.GetLv(PlayerData.Instance.Exp));

        int i = 2;
        string[] value = m_mailBean.value.Split(':');
        int loc = int.Parse(value[value.Length - 1]);
        while (true)
        {
            LevelPrizeMeta lvMeta = LevelPrizeMeta.GetMeta(i);
            if (lvMeta != null)
            {
                GameObject jiangliGo = Instantiate(RenwuPrefab, parent);
                (jiangliGo.transform as RectTransform).sizeDelta = new Vector2(prefabWidth, (jiangliGo.transform as RectTransform).sizeDelta.y);
                m_list.Add(jiangliGo);
                jiangliGo.GetComponentInChildren<Text>().text = TextContentMeta.GetText(11328).Replace("{0}", lvMeta.Levels.ToString());
                // jiangliGo is declared inside the loop, so each callback captures its own row and
                // its picture lands there.
                RemoteTextureManager.Instance.AddSystemPicTask(lvMeta.Pic, jiangliGo.GetComponentInChildren<RawImage>().gameObject, (tex) =>
                {
                    jiangliGo.GetComponentInChildren<RawImage>().texture = tex;
                });
            }
            if (loc <= i)
            {
                break;
            }
            i++;
        }
    }

    /// <summary>
    /// Compensation mail (types 2, 3, 15): an optional banner from path, a fixed description when
    /// text is set, and the reward when present. Each part is skipped when its field is empty or
    /// "0". Unlike AddItem, the mail's text itself is not shown, only text id 11125.
    /// </summary>
    private void BuChang()
    {
        mailName.text = TextContentMeta.GetText(11113);
        if (!string.IsNullOrEmpty(m_mailBean.path) && !m_mailBean.path.Equals("0"))
        {
            GameObject go = Instantiate(topimagePrefab, parent);
            (go.transform as RectTransform).sizeDelta = RateAdaptation.Instance.Rate != 1 ? new Vector2(1248, 400) : new Vector2(1372, 440);
            // The LoadingGo child stays visible and the texture stays empty until the remote
            // picture arrives.
            var loadingGo = go.transform.Find("LoadingGo");
            loadingGo.gameObject.SetActive(true);
            go.GetComponent<RawImage>().texture = null;
            m_list.Add(go);
            RemoteTextureManager.Instance.AddSystemPicTask(m_mailBean.path, go.GetComponent<RawImage>().gameObject, (tex) =>
            {
                go.GetComponent<RawImage>().texture = tex;
                loadingGo.gameObject.SetActive(false);
            });
        }

        if (!string.IsNullOrEmpty(m_mailBean.text) && !m_mailBean.text.Equals("0"))
        {
            GameObject go = Instantiate(shuomingPrefab, parent);
            (go.transform as RectTransform).sizeDelta = new Vector2(prefabWidth, (go.transform as RectTransform).sizeDelta.y);
            m_list.Add(go);
            go.GetComponent<Text>().text = TextContentMeta.GetText(11125);
        }

        if (!string.IsNullOrEmpty(m_mailBean.reward) && !m_mailBean.reward.Equals("0"))
        {
            m_rewardBean = JsonUtility.FromJson<RewardBean>(m_mailBean.reward);
            AddJiangli();
        }
    }

    /// <summary>
    /// Top design mail: value is a MissionMeta id. Shows the player's works picture and a
    /// description naming the mission's scene title.
    /// </summary>
    private void TopDesign()
    {
        mailName.text = TextContentMeta.GetText(11333);
        MissionMeta mission = MissionMeta.Get(int.Parse(m_mailBean.value));

        LoadWorksTexture(mission);

        GameObject go = Instantiate(shuomingPrefab, parent);
        (go.transform as RectTransform).sizeDelta = new Vector2(prefabWidth, (go.transform as RectTransform).sizeDelta.y);
        m_list.Add(go);
        go.GetComponent<Text>().text = string.Format(TextContentMeta.GetText(11334), TextSceneMeta.Get(mission.info).Title);
    }

    /// <summary>
    /// Hot news mail: like TopDesign, but the description also carries the mail time formatted by
    /// FormatTime.
    /// </summary>
    private void NewsHot()
    {
        mailName.text = TextContentMeta.GetText(11331);
        MissionMeta mission = MissionMeta.Get(int.Parse(m_mailBean.value));

        LoadWorksTexture(mission);

        GameObject go = Instantiate(shuomingPrefab, parent);
        (go.transform as RectTransform).sizeDelta = new Vector2(prefabWidth, (go.transform as RectTransform).sizeDelta.y);
        m_list.Add(go);
        go.GetComponent<Text>().text = string.Format(TextContentMeta.GetText(11332), FormatTime(m_mailBean.time), TextSceneMeta.Get(mission.info).Title);
    }

    /// <summary>
    /// Adds a picture row for the player's works in a mission, choosing the full-size prefab when
    /// the first scene id is 30000 or more. Both prefabs need the loading indicator as child 1. It
    /// is hidden once the texture for key "&lt;UserId&gt;_&lt;MissionId&gt;", e.g. "123_456",
    /// arrives.
    /// </summary>
    private void LoadWorksTexture(MissionMeta mission)
    {
        if (mission.Scene[0] >= 30000)
        {
            GameObject go = Instantiate(worksFullImg, parent);
            (go.transform as RectTransform).sizeDelta = new Vector2(prefabWidth, (go.transform as RectTransform).sizeDelta.y);
            m_list.Add(go);
            var rawWorks = go.GetComponentInChildren<RawImage>();
            var loadGo = go.transform.GetChild(1).gameObject;
            rawWorks.texture = null;
            loadGo.SetActive(true);
            RemoteTextureManager.Instance.AddWorksPicTask($"{PlayerData.Instance.UserId}_{mission.MissionId}", rawWorks.gameObject, (tex) =>
            {
                loadGo.SetActive(false);
                rawWorks.texture = tex;
            });
        }
        else
        {
            GameObject go = Instantiate(worksImg, parent);
            (go.transform as RectTransform).sizeDelta = new Vector2(prefabWidth, (go.transform as RectTransform).sizeDelta.y);
            m_list.Add(go);
            var rawWorks = go.GetComponentInChildren<RawImage>();
            var loadGo = go.transform.GetChild(1).gameObject;
            rawWorks.texture = null;
            loadGo.SetActive(true);
            RemoteTextureManager.Instance.AddWorksPicTask($"{PlayerData.Instance.UserId}_{mission.MissionId}", rawWorks.gameObject, (tex) =>
            {
                loadGo.SetActive(false);
                rawWorks.texture = tex;
            });
        }
    }

    /// <summary>
    /// Formats a millisecond Unix time as "MMM d,h:mm tt" with lowercase am/pm, after subtracting
    /// 28,800,000 ms (eight hours). E.g. in an English culture a stamp of 28,800,000 prints "Jan
    /// 1,12:00 am".
    /// </summary>
    private string FormatTime(long timestamp)
    {
        DateTime serverTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(timestamp - 28800000);
        string dateTime = string.Format("{0},{1}", serverTime.ToString("MMM d"), serverTime.ToString("h:mm tt"));
        dateTime = dateTime.Replace("AM", "am").Replace("PM", "pm");
        return dateTime;
    }

    /// <summary>
    /// Default layout for unlisted types: the mail's own title, its banner from path, its text
    /// verbatim and its reward. Each part is shown only when its field is non-empty and not "0".
    /// </summary>
    private void AddItem()
    {
        mailName.text = m_mailBean.title;
        if (!string.IsNullOrEmpty(m_mailBean.path) && !m_mailBean.path.Equals("0"))
        {
            GameObject go = Instantiate(topimagePrefab, parent);
            (go.transform as RectTransform).sizeDelta = RateAdaptation.Instance.Rate != 1 ? new Vector2(1248, 400) : new Vector2(1372, 440);
            var loadingGo = go.transform.Find("LoadingGo");
            loadingGo.gameObject.SetActive(true);
            go.GetComponent<RawImage>().texture = null;
            m_list.Add(go);
            RemoteTextureManager.Instance.AddSystemPicTask(m_mailBean.path, go.GetComponent<RawImage>().gameObject, (tex) =>
            {
                go.GetComponent<RawImage>().texture = tex;
                loadingGo.gameObject.SetActive(false);
            });
        }

        if (!string.IsNullOrEmpty(m_mailBean.text) && !m_mailBean.text.Equals("0"))
        {
            GameObject go = Instantiate(shuomingPrefab, parent);
            (go.transform as RectTransform).sizeDelta = new Vector2(prefabWidth, (go.transform as RectTransform).sizeDelta.y);
            m_list.Add(go);
            go.GetComponent<Text>().text = m_mailBean.text;
        }

        if (!string.IsNullOrEmpty(m_mailBean.reward) && !m_mailBean.reward.Equals("0"))
        {
            m_rewardBean = JsonUtility.FromJson<RewardBean>(m_mailBean.reward);
            AddJiangli();
        }
    }

    /// <summary>
    /// Renders m_rewardBean as a price header row plus a reward row. The row gets gold, diamond and
    /// power entries, each only when above 0, followed by every stock item through MailModelItem.
    /// sum is reset to 0 so the three-per-row wrap starts fresh.
    /// </summary>
    private void AddJiangli()
    {
        GameObject priceGo = Instantiate(PriceImagePrefab, parent);
        (priceGo.transform as RectTransform).sizeDelta = new Vector2(prefabWidth, (priceGo.transform as RectTransform).sizeDelta.y);
        m_list.Add(priceGo);

        GameObject goItem = Instantiate(JiangliPrefab, parent);
        (goItem.transform as RectTransform).sizeDelta = new Vector2(prefabWidth, (goItem.transform as RectTransform).sizeDelta.y);
        m_list.Add(goItem);

        // Items are parented to the HorizontalLayoutGroup; GetComponentInChildren still finds it
        // after jiangliGo is replaced by a whole new row.
        GameObject jiangliGo = goItem.GetComponentInChildren<HorizontalLayoutGroup>().gameObject;

  

        sum = 0;
        if (m_rewardBean.gold > 0)
        {
            sum += 1;
            GameObject goCoin = Instantiate(HuobiItem, jiangliGo.GetComponentInChildren<HorizontalLayoutGroup>().transform);
            goCoin.GetComponentInChildren<RawImage>().texture = Gold;
            goCoin.GetComponentInChildren<Text>().text = string.Format("{0} {1}", m_rewardBean.gold, TextContentMeta.GetText(11052));
        }
        if (m_rewardBean.diamond > 0)
        {
            sum += 1;
            GameObject goDiamonds = Instantiate(HuobiItem, jiangliGo.GetComponentInChildren<HorizontalLayoutGroup>().transform);
            goDiamonds.GetComponentInChildren<RawImage>().texture = diamo;
            goDiamonds.GetComponentInChildren<Text>().text = string.Format("{0} {1}", m_rewardBean.diamond, TextContentMeta.GetText(11051));
        }
        if (m_rewardBean.power > 0)
        {
            sum += 1;
            GameObject goHeart = Instantiate(HuobiItem, jiangliGo.GetComponentInChildren<HorizontalLayoutGroup>().transform);
            goHeart.GetComponentInChildren<RawImage>().texture = heart;
            goHeart.GetComponentInChildren<Text>().text = string.Format("{0} {1}", m_rewardBean.power, TextContentMeta.GetText(11053));
        }

        // A new row starts before an item whenever sum is a positive multiple of 3. E.g. gold and
        // diamond (sum 2) plus 4 stocks: stock 1 fills the first row, and stocks 2–4 go into a
        // second.
        if (m_rewardBean.stocks.Length>0)
        {
            for (int i = 0; i < m_rewardBean.stocks.Length; i++)
            {
                if (sum % 3 == 0 && sum > 0)
                {
                    jiangliGo = Instantiate(JiangliPrefab, parent);
                    (jiangliGo.transform as RectTransform).sizeDelta = new Vector2(prefabWidth, (jiangliGo.transform as RectTransform).sizeDelta.y);
                    m_list.Add(jiangliGo);

                }
                GameObject goItem1 = Instantiate(JiajuItem, jiangliGo.GetComponentInChildren<HorizontalLayoutGroup>().transform);
                // The current row is added to m_list once per item placed in it.
                m_list.Add(jiangliGo);
                goItem1.GetComponent<MailModelItem>().Init(m_rewardBean.stocks[i]);
                sum += 1;
            }
        }


    }

    /// <summary>
    /// Destroys every tracked row and resets the item counter, leaving the panel empty for the next
    /// Init.
    /// </summary>
    private void Clear()
    {
        sum = 0;
        for (int i = 0; i < m_list.Count; i++)
        {
            Destroy(m_list[i]);
        }
        m_list.Clear();
    }
    /// <summary>
    /// 关闭面板点击事件 关闭所有图片加载任务
    /// </summary>
    public void CloseBtn()
    {
        // Rows are cleared before the popup is hidden.
        Clear();
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePopup(gameObject, null, false, true);
    }

    /// <summary>
    /// When the panel is disabled, asks RemoteTextureManager to cancel the load task of each
    /// RawImage under parent; does nothing if the manager instance is null.
    /// </summary>
    private void OnDisable()
    {
        if (RemoteTextureManager.Instance != null)
        {
            foreach (RawImage rawImage in parent.GetComponentsInChildren<RawImage>())
            {
                RemoteTextureManager.Instance.CancelTask(rawImage.gameObject);
            }
        }
    }

    /// <summary>
    /// Clears the rows, then cancels their loads. Unity's Destroy takes effect at the end of the
    /// frame, so the rows are still found under parent here.
    /// </summary>
    public void CancelLoad()
    {
        Clear();
        if (RemoteTextureManager.Instance != null)
        {
            foreach (RawImage rawImage in parent.GetComponentsInChildren<RawImage>())
            {
                RemoteTextureManager.Instance.CancelTask(rawImage.gameObject);
            }
        }
    }
}
