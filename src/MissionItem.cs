/*
 * Fills one mission card in a scrolling mission list from a MissionMeta record and handles that
 * card's buttons. Init stores the mission, slider and list index, then runs the setup steps in a
 * fixed order: the type layout (which also picks designInGo and designInFillGo), background and
 * texts, scene icon, countdown, cost and reward, and the two star prizes. A numeric state from
 * GetMissionState decides which buttons and badges show, and RefreshState recomputes it when the
 * design screen calls back. Background and prize textures load asynchronously through
 * RemoteTextureManager, keyed by GameObject, so CleanBack, ReLoadBack and OnDisable cancel or
 * restart those tasks through the same objects.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[ReflectionUse]
[Hotfix(HotfixFlag.Stateless)]
public class MissionItem : MonoBehaviour
{
    /// <summary>
    /// Sized to the full game screen in InitCommon.
    /// </summary>
    [SerializeField] private RectTransform mask;
    [SerializeField] private RawImage rawBack;
    /// <summary>
    /// Its alpha is exposed through PanelAlpha, and its RectTransform is repositioned on every
    /// Init.
    /// </summary>
    [SerializeField] private CanvasGroup canPanel;
    [SerializeField] private Image imgPanel;
    [SerializeField] private Image imgLabel;
    [SerializeField] private Text txtTitle;
    [SerializeField] private Text txtWeeklyTitle;
    /// <summary>
    /// Up to three slots, filled in order by InitWeeklyPirze.
    /// </summary>
    [SerializeField] private WeeklyPrize[] weeklyPrize;
    /// <summary>
    /// One widget per step of a weekly series, paired by index with MissionIds in
    /// InitWeeklyProgress.
    /// </summary>
    [SerializeField] private WeeklyProgress[] weeklyProgress;
    [SerializeField] private Text txtSite;
    [SerializeField] private Image imgType;
    [SerializeField] private Text txtType;
    [SerializeField] private Text txtTime;
    [SerializeField] private Text txtHeart;
    [SerializeField] private Text txtGold;
    [SerializeField] private Text txtDiam;
    [SerializeField] private Text txtInfo;
    [SerializeField] private Text txtWeeklyInfo;
    /// <summary>
    /// rawPrizes through diamGo are parallel arrays indexed by star slot, 0 or 1, as passed to
    /// InitStarPrize.
    /// </summary>
    [SerializeField] private RawImage[] rawPrizes;
    [SerializeField] private GameObject[] prizesLoadGo;
    [SerializeField] private Text[] txtNames;
    [SerializeField] private Text[] txtPrices;
    [SerializeField] private Text[] txtStar;
    [SerializeField] private GameObject[] goldGo;
    [SerializeField] private GameObject[] diamGo;
    [SerializeField] private Text txtNotStart;
    [SerializeField] private GameObject designBtnGo;
    [SerializeField] private GameObject notStartBtnGo;
    [SerializeField] private GameObject topGo;
    [SerializeField] private GameObject topWeeklyGo;
    [SerializeField] private GameObject weeklyInfoGo;
    [SerializeField] private GameObject infoTxtGo;
    [SerializeField] private GameObject weeklyTxtGo;
    /// <summary>
    /// Enabled only when the description runs past five lines; see RefreshTxtInfo.
    /// </summary>
    [SerializeField] private ScrollRect infoTxtcroll;
    /// <summary>
    /// Completion badge; its anchored position depends on whether the mission is weekly.
    /// </summary>
    [SerializeField] private RectTransform completeRt;
    [SerializeField] private Text txtLockLv;
    [SerializeField] private GameObject lockGo;
    [SerializeField] private GameObject backLoadGo;
    /// <summary>
    /// Two design-in pairs: set 1 serves the non-weekly types, set 2 the weekly type.
    /// </summary>
    [SerializeField] private GameObject designIn1Go;
    [SerializeField] private GameObject designInFill1Go;
    [SerializeField] private GameObject designIn2Go;
    [SerializeField] private GameObject designInFill2Go;
    [SerializeField] private GameObject weeklyFillGo;
    [SerializeField] private RectTransform contentRt;
    [SerializeField] private RectTransform InfoRt;
    [SerializeField] private GameObject diamLabelAnim;
    [SerializeField] private GameObject diamIconAnim;
    [SerializeField] private Texture texDiam;
    [SerializeField] private Texture texCash;
    [SerializeField] private Sprite sprPanel;
    [SerializeField] private Sprite sprWeeklyPanel;
    [SerializeField] private Sprite sprBonus;
    [SerializeField] private Sprite sprLv;
    [SerializeField] private Sprite sprDiamond;
    [SerializeField] private Sprite sprWeekly;
    /// <summary>
    /// Indexed 0 to 7 in the order of the scene prefixes matched in InitSceneType.
    /// </summary>
    [SerializeField] private Sprite[] sprType;
    [SerializeField] private MissionScrollCtrl scrollCtrl;
    /// <summary>
    /// Shifted only when the screen rate is 1.
    /// </summary>
    [SerializeField] private RectTransform missionInfoRect;

    /// <summary>
    /// Aliases chosen by the type setup methods; InitMissionState toggles through them, so they
    /// must be assigned before it runs.
    /// </summary>
    private GameObject designInGo;
    private GameObject designInFillGo;
    private MissionMeta mission;
    private TypeIconMeta typeIcon;
    private MissionSlider slider;
    /// <summary>
    /// List position; values below 3 mark the background load as a head task.
    /// </summary>
    private int index;
    /// <summary>
    /// Failed attempts to open the design view since the last tap on the design button.
    /// </summary>
    private int errorNum;

    public int MissionId
    {
        // Returns 0 until Init has supplied a mission.
        get { return mission == null ? 0 : mission.MissionId; }
    }

    public float PanelAlpha
    {
        get { return canPanel.alpha; }
        set { canPanel.alpha = value; }
    }

    public void Init(MissionMeta mission, ScrollRect rect, MissionSlider slider, int idx)
    {
        this.mission = mission;
        this.slider = slider;
        this.index = idx;
        var top = 0f;
        // For rate -1 an extra top offset scales 70 units by screen height over 1440; a height of
        // 1080 gives 52.5.
        if (RateAdaptation.Instance.Rate == -1) top = 70f * (RateAdaptation.Instance.GameHeight / 1440f);
        var panelRt = canPanel.GetComponent<RectTransform>();
        // Places the panel half its own height below the anchor plus the offset; a height of 600
        // with an offset of 52.5 gives y = -352.5.
        panelRt.anchoredPosition = new Vector2(panelRt.anchoredPosition.x, -panelRt.sizeDelta.y / 2f - top);
        // Taken from the first scene entry; InitSceneType and EnterDesign both read it, so it is
        // set before them.
        typeIcon = TypeIconMeta.Get(mission.Scene[0]);
        scrollCtrl.outsideSr = rect;
        scrollCtrl.missionSlider = slider;
        // Both scroll contents return to their start position on every Init.
        contentRt.anchoredPosition = new Vector2(contentRt.anchoredPosition.x, 0);
        InfoRt.anchoredPosition = Vector2.zero;

        // InitType runs first because it picks the design-in aliases that later state handling
        // uses.
        InitType();
        InitCommon(idx);
        InitSceneType();
        InitTime();
        InitPieze();
        // Star slot 0 uses Prize1 or the first Prize2 furniture id; slot 1 uses Prize3 or the
        // first Prize4 id.
        InitStarPrize(mission.Prize1, mission.Prize2[0], 0);
        InitStarPrize(mission.Prize3, mission.Prize4[0], 1);
    }

    private void InitType()
    {
        // Types 0, 1, 2 and 4 and any value above 100 each have a layout; any other value runs
        // none of them.
        if (mission.Type == 0)
        {
            InitCommonMission();
        }
        else if (mission.Type == 1)
        {
            InitBonusMission();
        }
        else if (mission.Type == 2)
        {
            InitLvMission();
        }
        else if (mission.Type == 4)
        {
            InitDiamondMission();
        }
        else if (mission.Type > 100)
        {
            InitWeeklyMission();
        }
    }

    /// <summary>
    /// Plain panel with no label sprite, using design-in set 1.
    /// </summary>
    private void InitCommonMission()
    {
        topGo.SetActive(true);
        infoTxtGo.SetActive(true);
        topWeeklyGo.SetActive(false);
        weeklyInfoGo.SetActive(false);
        lockGo.SetActive(false);
        weeklyTxtGo.SetActive(false);
        designInGo = designIn1Go;
        designInFillGo = designInFill1Go;
        designIn2Go.SetActive(false);
        designInFill2Go.SetActive(true);
        weeklyFillGo.SetActive(false);
        // Non-weekly cards put the badge at y 60; weekly cards use y 405.
        completeRt.anchoredPosition = new Vector2(-110, 60);

        // The state is read here but applied last, through InitMissionState.
        var state = GetMissionState();
        imgPanel.sprite = sprPanel;
        imgLabel.gameObject.SetActive(false);
        diamLabelAnim.SetActive(false);
        diamIconAnim.SetActive(false);

        InitMissionState(state);
    }

    /// <summary>
    /// Same layout as the common type, plus the bonus label.
    /// </summary>
    private void InitBonusMission()
    {
        topGo.SetActive(true);
        infoTxtGo.SetActive(true);
        topWeeklyGo.SetActive(false);
        weeklyInfoGo.SetActive(false);
        lockGo.SetActive(false);
        weeklyTxtGo.SetActive(false);
        designInGo = designIn1Go;
        designInFillGo = designInFill1Go;
        designIn2Go.SetActive(false);
        designInFill2Go.SetActive(true);
        weeklyFillGo.SetActive(false);
        completeRt.anchoredPosition = new Vector2(-110, 60);

        var state = GetMissionState();
        imgPanel.sprite = sprPanel;
        imgLabel.gameObject.SetActive(true);
        imgLabel.sprite = sprBonus;
        // Resizes the label to the sprite's own pixel size.
        imgLabel.SetNativeSize();
        diamLabelAnim.SetActive(false);
        diamIconAnim.SetActive(false);
        InitMissionState(state);
    }

    private void InitLvMission()
    {
        topGo.SetActive(true);
        infoTxtGo.SetActive(true);
        topWeeklyGo.SetActive(false);
        weeklyInfoGo.SetActive(false);
        weeklyTxtGo.SetActive(false);
        // Locked while the level derived from Exp is below Limit[1]; at level 8 with a limit of 10
        // the card is locked.
        var lock1 = LevelPrizeMeta.GetLv(PlayerData.Instance.Exp) < mission.Limit[1];
        lockGo.SetActive(lock1);
        txtLockLv.text = string.Format("{0} {1}", TextContentMeta.GetText(11295), mission.Limit[1]);
        designInGo = designIn1Go;
        designInFillGo = designInFill1Go;
        designIn2Go.SetActive(false);
        designInFill2Go.SetActive(true);
        weeklyFillGo.SetActive(false);
        completeRt.anchoredPosition = new Vector2(-110, 60);

        var state = GetMissionState();
        imgPanel.sprite = sprPanel;
        imgLabel.gameObject.SetActive(true);
        imgLabel.sprite = sprLv;
        imgLabel.SetNativeSize();
        diamLabelAnim.SetActive(false);
        diamIconAnim.SetActive(false);

        InitMissionState(state);
        // Overrides the button that InitMissionState set: it shows only for states 1 and 2 while
        // unlocked, so state 4 hides it for this type.
        designBtnGo.SetActive((state == 1 || state == 2) && !lock1);
    }

    private void InitDiamondMission()
    {
        topGo.SetActive(true);
        infoTxtGo.SetActive(true);
        topWeeklyGo.SetActive(false);
        weeklyInfoGo.SetActive(false);
        lockGo.SetActive(false);
        weeklyTxtGo.SetActive(false);
        designInGo = designIn1Go;
        designInFillGo = designInFill1Go;
        designIn2Go.SetActive(false);
        designInFill2Go.SetActive(true);
        weeklyFillGo.SetActive(false);
        completeRt.anchoredPosition = new Vector2(-110, 60);

        var state = GetMissionState();
        imgPanel.sprite = sprPanel;
        imgLabel.gameObject.SetActive(true);
        imgLabel.sprite = sprDiamond;
        imgLabel.SetNativeSize();
        // Only the diamond type turns on both diamond animations.
        diamLabelAnim.SetActive(true);
        diamIconAnim.SetActive(true);
        InitMissionState(state);
    }

    private void InitWeeklyMission()
    {
        // Weekly cards swap the top and info blocks for their weekly versions and use design-in
        // set 2, hiding set 1.
        topGo.SetActive(false);
        infoTxtGo.SetActive(false);
        topWeeklyGo.SetActive(true);
        weeklyInfoGo.SetActive(true);
        weeklyTxtGo.SetActive(true);
        lockGo.SetActive(false);
        designInGo = designIn2Go;
        designInFillGo = designInFill2Go;
        designIn1Go.SetActive(false);
        designInFill1Go.SetActive(false);
        weeklyFillGo.SetActive(true);
        completeRt.anchoredPosition = new Vector2(-110, 405);

        var state = GetMissionState();
        imgPanel.sprite = sprWeeklyPanel;
        imgLabel.gameObject.SetActive(true);
        imgLabel.sprite = sprWeekly;
        imgLabel.SetNativeSize();
        diamLabelAnim.SetActive(false);
        diamIconAnim.SetActive(false);
        InitMissionState(state);

        // The series is looked up by the mission type value itself.
        var series = MissionSeriesMeta.Get(mission.Type);
        InitWeeklyPirze(series);
        InitWeeklyProgress(series);
    }

    /// <summary>
    /// Fills slots with the coin prize first, then the diamond prize, then furniture ids from
    /// Prize1 until three slots are used or the list ends. With coin and diamond both above 0 and
    /// four ids in Prize1, the slots hold coin, diamond and Prize1[0].
    /// </summary>
    private void InitWeeklyPirze(MissionSeriesMeta series)
    {
        var i = 0;
        if (series.Prize > 0)
        {
            var prize = PrizeMeta.Get(series.Prize);
            if (prize.Coin > 0)
            {
                weeklyPrize[i].Init(0, 0, prize.Coin);
                i++;
            }
            if (prize.Diamond > 0)
            {
                weeklyPrize[i].Init(0, prize.Diamond, 0);
                i++;
            }
        }
        var j = 0;
        // i continues from the number of currency slots already used.
        for (; j < series.Prize1.Length && i < 3; i++, j++)
        {
            weeklyPrize[i].Init(series.Prize1[j], 0, 0);
        }
    }

    private void InitWeeklyProgress(MissionSeriesMeta series)
    {
        // Ends as the index of this mission in the series, keeping the last match, or 0 if it is
        // not found.
        var current = 0;
        for (var j = 0; j < series.MissionIds.Length; j++)
		{
			if (series.MissionIds[j] == mission.MissionId) current = j;
		}

        // Widget k gets its own index, the current step, and whether series.MissionIds[k] is
        // finished.
        for (var k = 0; k < weeklyProgress.Length; k++)
        {
            var finish = PlayerData.Instance.IsSeriesFinish(series.SeriesId, series.MissionIds[k]);
            weeklyProgress[k].Init(k, current, finish);
        }
    }

    private void InitMissionState(int state)
    {
        // State 0 shows the not-started button with a start countdown and no design button.
        if (state == 0)
        {
            designBtnGo.SetActive(false);
            designInGo.SetActive(false);
            designInFillGo.SetActive(true);
            notStartBtnGo.SetActive(true);
            completeRt.gameObject.SetActive(false);
            var time = GlobalTools.CountDown(mission.GetStartTimeRemaining());
            // Text 11215 is used as a format string, with the countdown as {0}.
            txtNotStart.text = string.Format(TextContentMeta.GetText(11215), time);
        }
        else if (state == 1 || state == 4)
        {
            designBtnGo.SetActive(true);
            designInGo.SetActive(false);
            designInFillGo.SetActive(true);
            notStartBtnGo.SetActive(false);
            completeRt.gameObject.SetActive(false);
        }
        else if (state == 2)
        {
            designBtnGo.SetActive(true);
            designInGo.SetActive(true);
            designInFillGo.SetActive(false);
            notStartBtnGo.SetActive(false);
            completeRt.gameObject.SetActive(false);
        }
        else if (state == 3)
        {
            designBtnGo.SetActive(false);
            designInGo.SetActive(false);
            designInFillGo.SetActive(true);
            notStartBtnGo.SetActive(false);
            completeRt.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Checks in order: finished gives 3, whatever the time; not current gives 4 when no time
    /// remains and 0 otherwise; current gives 2 when a saved key exists and 1 otherwise.
    /// </summary>
    private int GetMissionState()
    {
        if (PlayerData.Instance.MissionFinish(mission.MissionId) != 0)
        {
            return 3;
        }
        else if (!mission.IsMissionNow())
        {
            if (mission.GetMissionTimeRemaining() <= 0)
            {
                return 4;
            }
            else
            {
                return 0;
            }
        }
        else
        {
            // The key joins user id and mission id; user 42 with mission 1005 checks "42-1005".
            if (PlayerPrefs.HasKey(string.Format("{0}-{1}", PlayerData.Instance.UserId, mission.MissionId)))
            {
                return 2;
            }
            else
            {
                return 1;
            }
        }
    }

    private void InitCommon(int idx)
    {
        mask.sizeDelta = new Vector2(RateAdaptation.Instance.GameWidth, RateAdaptation.Instance.GameHeight);
        var backRt = rawBack.GetComponent<RectTransform>();
        // The background is laid out at 1920x1080, then scaled evenly below.
        backRt.sizeDelta = new Vector2(1920, 1080);

        var scale = 0f;
        if (RateAdaptation.Instance.Rate == -1)
        {
            // Rate -1 fits the background to the screen height; a height of 1440 gives a scale of
            // about 1.333.
            scale = RateAdaptation.Instance.GameHeight / 1080f;
        }
        else
        {
            // Every other rate fits to the width; a width of 2560 also gives about 1.333.
            scale = RateAdaptation.Instance.GameWidth / 1920f;
            if (RateAdaptation.Instance.Rate == 1)
			{
				missionInfoRect.anchoredPosition = new Vector2(-33, -30);
			}
        }
        backRt.localScale = new Vector3(scale, scale, backRt.localScale.z);

        // The background stays empty and transparent, with the loading indicator shown, until the
        // load callback supplies a texture.
        rawBack.texture = null;
        rawBack.color = Color.clear;
        backLoadGo.SetActive(true);
        var isHead = false;
        // The first three list items are flagged as head tasks for the texture loader.
        if (idx < 3) isHead = true;
        RemoteTextureManager.Instance.AddSceneBackTask(mission.Back, rawBack.gameObject, delegate (Texture2D tex)
        {
            rawBack.texture = tex;
            rawBack.color = Color.white;
            backLoadGo.SetActive(false);
        }, isHead);

        // An info id of 0 means no text, so all four text fields are cleared.
        if (mission.info > 0)
        {
            var textScene = TextSceneMeta.Get(mission.info);
            txtTitle.text = textScene.Title;
            txtWeeklyTitle.text = textScene.Title;
            if (mission.Type > 100)
            {
                // Weekly cards put the content in the weekly text field, which gets no line-count
                // check.
                txtWeeklyInfo.text = textScene.Content;
            }
            else
            {
                txtInfo.text = textScene.Content;
                // Runs as a coroutine because the line count is only known after the text is laid
                // out.
                StartCoroutine(RefreshTxtInfo());
            }
        }
        else
        {
            txtTitle.text = string.Empty;
            txtWeeklyTitle.text = string.Empty;
            txtInfo.text = string.Empty;
            txtWeeklyInfo.text = string.Empty;
        }
        // Place is a text id, resolved like the other labels.
        txtSite.text = TextContentMeta.GetText(mission.Place);
    }

    private void InitSceneType()
    {
        // The first three characters of MissionScene pick the icon and label; an unmatched prefix
        // leaves both as they were.
        switch (typeIcon.MissionScene.Substring(0, 3))
        {
            case "r01":
                imgType.sprite = sprType[0];
                txtType.text = TextContentMeta.GetText(11212);
                break;
            case "r02":
                imgType.sprite = sprType[1];
                txtType.text = TextContentMeta.GetText(11211);
                break;
            case "r03":
                imgType.sprite = sprType[2];
                txtType.text = TextContentMeta.GetText(11213);
                break;
            case "r10":
                imgType.sprite = sprType[3];
                txtType.text = TextContentMeta.GetText(11049);
                break;
            case "r11":
                imgType.sprite = sprType[4];
                txtType.text = TextContentMeta.GetText(11050);
                break;
            case "r12":
                imgType.sprite = sprType[5];
                txtType.text = TextContentMeta.GetText(11214);
                break;
            case "r13":
                imgType.sprite = sprType[6];
                txtType.text = TextContentMeta.GetText(11297);
                break;
            case "r05":
                imgType.sprite = sprType[7];
                txtType.text = TextContentMeta.GetText(11298);
                break;
            default:
                break;
        }
    }

    private void InitTime()
    {
        // The countdown shows only while the mission is current; the parent holds both icon and
        // text.
        if (mission.IsMissionNow())
        {
            var sec = mission.GetMissionTimeRemaining();
            txtTime.text = GlobalTools.CountDown(sec);
            txtTime.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            txtTime.transform.parent.gameObject.SetActive(false);
        }
        // Mission ids 10000 and 19999 always hide the timer, even while current.
        if (mission.MissionId == 10000 || mission.MissionId == 19999)
        {
            txtTime.transform.parent.gameObject.SetActive(false);
        }
    }

    private void InitPieze()
    {
        // N0 adds group separators in the current culture; in en-US a cost of 1500 shows "-1,500".
        txtHeart.text = string.Format("-{0:N0}", mission.Power);

        var prize = PrizeMeta.Get(mission.Prize);
        txtGold.text = string.Format("+{0:N0}", prize.Coin);
        txtDiam.text = string.Format("+{0:N0}", prize.Diamond);
        // Each reward row shows only when its amount is above zero.
        txtGold.transform.parent.gameObject.SetActive(prize.Coin > 0);
        txtDiam.transform.parent.gameObject.SetActive(prize.Diamond > 0);
    }

    /// <summary>
    /// A positive prizeId shows a currency reward; otherwise the slot shows a furniture item loaded
    /// remotely.
    /// </summary>
    private void InitStarPrize(int prizeId, int furnitureId, int star)
    {
        prizesLoadGo[star].SetActive(false);
        if (prizeId > 0)
        {
            var prize = PrizeMeta.Get(prizeId);
            // If a prize has both, diamonds win: texture, name, amount and icon all follow Diamond
            // > 0.
            rawPrizes[star].texture = prize.Diamond > 0 ? texDiam : texCash;
            txtNames[star].text = prize.Diamond > 0 ? TextContentMeta.GetText(11051) : TextContentMeta.GetText(11052);
            txtPrices[star].text = prize.Diamond > 0 ? prize.Diamond.ToString("N0") : prize.Coin.ToString("N0");
            goldGo[star].SetActive(prize.Diamond <= 0);
            diamGo[star].SetActive(prize.Diamond > 0);
        }
        else
        {
            var furniture = FurnitureMeta.Get(furnitureId);
            rawPrizes[star].texture = null;
            // The loading indicator stays on until the callback, which captures star to update the
            // right slot.
            prizesLoadGo[star].SetActive(true);

            RemoteTextureManager.Instance.AddFunitureSmallPicTask(furniture.FurnitureFileName, rawPrizes[star].gameObject, delegate (Texture2D tex)
            {
                prizesLoadGo[star].SetActive(false);
                rawPrizes[star].texture = tex;
            });
            var name = FurnitureNameMeta.GetName(furniture.FurnitureNameId);
            txtNames[star].text = name;
            // Names wider than 292 glyph-advance units are shortened with an ellipsis.
            FormatTxtLength(txtNames[star], name, 292);
            // The price is in diamonds when PriceDiamond1 is positive, otherwise in dollars, with
            // the matching icon shown.
            txtPrices[star].text = furniture.PriceDiamond1 > 0 ? furniture.PriceDiamond1.ToString("N0") : furniture.PriceDollar1.ToString("N0");
            goldGo[star].SetActive(furniture.PriceDiamond1 <= 0);
            diamGo[star].SetActive(furniture.PriceDiamond1 > 0);
        }
        // Slot 0 is labeled "4.0" and slot 1 "5.0", each followed by text 11117.
        txtStar[star].text = string.Format("{0} {1}", star == 0 ? "4.0" : "5.0", TextContentMeta.GetText(11117));
    }

    /// <summary>
    /// Adds up glyph advances at the text's font size and, at the first character where the total
    /// reaches Length, cuts at that index and appends "...". With 30-unit advances and a limit of
    /// 292, the total reaches 300 at index 9, so nine characters are kept. A cut index of 0 leaves
    /// the text unchanged.
    /// </summary>
    private void FormatTxtLength(Text Txt, string info, int Length)
    {
        var length = 0f;
        var cutIndex = 0;
        var font = Txt.font;
        // Requests the glyphs first so that GetCharacterInfo has data for them.
        font.RequestCharactersInTexture(Txt.text, Txt.fontSize);
        for (var i = 0; i < Txt.text.Length; i++)
        {
            CharacterInfo characterInfo;
            font.GetCharacterInfo(Txt.text[i], out characterInfo, Txt.fontSize);
            length += characterInfo.advance;
            if (length >= Length)
            {
                cutIndex = i;
                break;
            }
        }
        if (cutIndex > 0) Txt.text = string.Format("{0}...", info.Substring(0, cutIndex));
    }

    /// <summary>
    /// Waits until the end of the frame so that cachedTextGenerator reflects the new text before
    /// its lines are counted.
    /// </summary>
    private IEnumerator RefreshTxtInfo()
    {
        txtInfo.font.RequestCharactersInTexture(txtInfo.text, txtInfo.fontSize);
        yield return new WaitForEndOfFrame();
        infoTxtcroll.enabled = txtInfo.cachedTextGenerator.lines.Count > 5 ? true : false;
    }

    /// <summary>
    /// Passed to the shop views as a callback, so the buttons update after the design screen.
    /// </summary>
    private void RefreshState()
    {
        var state = GetMissionState();
        InitMissionState(state);
    }

    private void EnterDesign()
    {
        // With no time left, a hint shows and no loading starts.
        if (mission.GetMissionTimeRemaining() <= 0)
        {
            GuideMgr.Instance.LightHint(14013);
            return;
        }
        MainUI.Instance.LoadingStart();
        // typeIcon.MissionId below 30000 opens ShopViewMgr, otherwise ShopViewFullMgr; both get
        // the same completion handling.
        if (typeIcon.MissionId < 30000)
        {
            MainUI.Instance.ShowFullPanel<ShopViewMgr>(false, true).Init(mission, typeIcon, delegate (bool finish)
            {
                MainUI.Instance.LoadingEnd();
                if (!finish)
                {
                    // The first failure shows a retry popup; the second and later show the error
                    // popup with a help action. Retrying calls EnterDesign again without resetting
                    // the count.
                    errorNum++;
                    NetWork.Instance.SendError(923, string.Empty, 1);
                    if (errorNum > 1)
                    {
                        CommonPopupMgr.Instance.ShowErrorPopup(13132, 13133, 12011, 12002, 12106, ()=> {
                            EnterDesign();
                        }, null, ()=> {
                            CommonPopupMgr.Instance.ShowHelp(13140, 13141);
                        });
                    }
                    else
                    {
                        CommonPopupMgr.Instance.ShowPopup(13036, 13037, 12011, 12002, ()=> {
                            EnterDesign();
                        });
                    }
                }
                else
                {
                    // After a successful load, the list backgrounds, texture cache and screw image
                    // are released.
                    slider.CleanBack();
                    RemoteTextureManager.Instance.CleanCache();
                    ScrewImageCtrl.instance.DestroyScrewImage();
               }
            }, RefreshState, slider);
        }
        else
        {
            MainUI.Instance.ShowFullPanel<ShopViewFullMgr>(false, true).Init(mission, typeIcon, delegate (bool finish)
            {
                MainUI.Instance.LoadingEnd();
                if (!finish)
                {
                    errorNum++;
                    NetWork.Instance.SendError(923, string.Empty, 1);
                    if (errorNum > 1)
                    {
                        CommonPopupMgr.Instance.ShowErrorPopup(13132, 13133, 12011, 12002, 12106, ()=> {
                            EnterDesign();
                        }, null, ()=> {
                            CommonPopupMgr.Instance.ShowHelp(13140, 13141);
                        });
                    }
                    else
                    {
                        CommonPopupMgr.Instance.ShowPopup(13036, 13037, 12011, 12002, ()=> {
                            EnterDesign();
                        });
                    }
                }
                else
                {
                    slider.CleanBack();
                    RemoteTextureManager.Instance.CleanCache();
                    ScrewImageCtrl.instance.DestroyScrewImage();
                }
            }, RefreshState, slider);
        }
    }

    public void CleanBack()
    {
        // Cancels any pending background load and drops the texture; ReLoadBack brings it back.
        RemoteTextureManager.Instance.CancelTask(rawBack.gameObject);
        rawBack.texture = null;
    }

    public void ReLoadBack(Action callback)
    {
        rawBack.color = Color.clear;
        backLoadGo.SetActive(true);

        // The image counts as local when a .jpg named after mission.Back is in the house
        // background cache folder under persistentDataPath.
        bool isLocal = System.IO.File.Exists(Application.persistentDataPath + "/" + ResourceURL.Instance.HouseBackCache + "/" + mission.Back + ".jpg");
        // Without a local file the callback fires at once, before loading; with one it fires after
        // the texture is applied.
        if (!isLocal) callback();

        var isHead = false;
        if (index < 3) isHead = true;

        RemoteTextureManager.Instance.AddSceneBackTask(
            mission.Back,
            rawBack.gameObject,
            delegate (Texture2D tex)
            {
                rawBack.texture = tex;
                rawBack.color = Color.white;
                backLoadGo.SetActive(false);
                if (isLocal) callback();
            },
            isHead
            );
    }

    public void OnClickDesign()
    {
        MusicTool.Instance.PlaySound();

        // Reset on each tap, so the popup sequence starts again from the first retry popup.
        errorNum = 0;
        EnterDesign();
    }

    public void OnClickNotDesign()
    {
        MusicTool.Instance.PlaySound();

        // Tapping a card that has not started only shows a hint.
        GuideMgr.Instance.LightHint(14017);
    }

    public void OnClickPrize1()
    {
        // Opens the item popup only when slot 0 has a positive furniture id.
        if (mission.Prize2[0] > 0)
        {
            MusicTool.Instance.PlaySound();

            MainUI.Instance.ShowPopup<BuyItemPanelMgr>(true).Init(FurnitureMeta.Get(mission.Prize2[0]), 0, 0, null);
        }
    }

    public void OnClickPrize2()
    {
        // Same for slot 1, using the first Prize4 id.
        if (mission.Prize4[0] > 0)
        {
            MusicTool.Instance.PlaySound();

            MainUI.Instance.ShowPopup<BuyItemPanelMgr>(true).Init(FurnitureMeta.Get(mission.Prize4[0]), 0, 0, null);
        }
    }

    private void OnDisable()
    {
        // Checks the manager instance before use, then cancels the background task and each
        // non-null prize slot's task.
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(rawBack.gameObject);
            foreach (var item in rawPrizes)
            {
                if (item != null) RemoteTextureManager.Instance.CancelTask(item.gameObject);
            }
        }
    }
}
