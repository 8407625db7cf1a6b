/*
 * Binds one MissionMeta to a list cell: Init stores the mission and manager, then InitState fills
 * either the unfinished or the finished half of the cell. Which half is used depends on the finish
 * id from PlayerData. InitTime builds the countdown text that both halves use. The click handlers
 * read the stored mission and chooseMgr, so Init must run before any click. OnClickToggle passes a
 * new selection to ChoosePanelMgr and mirrors the toggle state.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class MissionCell : MonoBehaviour
{
    public Toggle togUnfinish;
    public Toggle togFinish;
    public Image imgIcon1;
    public Image imgIcon2;
    public Image imgIcon3;
    public Image imgIcon4;
    public Text txtInfo1;
    public Text txtInfo2;
    public Text txtInfo3;
    public Text txtInfo4;
    public Text txtTime1;
    public Text txtTime2;
    public Text txtTime3;
    public Text txtTime4;
    public Text txtLabel1;
    public Text txtLabel2;
    public Text txtLabel3;
    public Text txtLabel4;
    public Sprite sprDesign;
    public Sprite sprGift;
    public Sprite sprDiam;
    public Sprite sprFriend;
    public Sprite sprDesignFinish;
    public Sprite sprGiftFinish;
    public Sprite sprDiamFinish;
    public Sprite sprFriendFinish;
    public Sprite sprDesignCheck;
    public Sprite sprGiftCheck;
    public Sprite sprDiamCheck;
    public Sprite sprFriendCheck;
    public Image sprLabel1;
    public Image sprLabel2;
    public Image sprLabel3;
    public Image sprLabel4;
    public Image sprTime1;
    public Image sprTime2;
    public Image sprTime3;
    public Image sprTime4;
    public GameObject bonusGo1;
    public GameObject bonusGo2;
    public GameObject bonusGo3;
    public GameObject bonusGo4;
    public GameObject unfinishGo;
    public GameObject finishGo;
    public GameObject notOpenGo;
    public Sprite[] imgLabel;
    public Sprite[] imgTime;
    private MissionMeta mission;
    private ChoosePanelMgr chooseMgr;
    /// <summary>
    /// Cached by InitState; zero means unfinished, and OnClickToggle uses it to pick which toggle
    /// to mirror.
    /// </summary>
    private int finishId;
    /// <summary>
    /// Holds the last toggle value so that only an off-to-on change plays the sound and refreshes
    /// the panel.
    /// </summary>
    private bool oldIsOn;
    private bool isGift;
    private bool isDiam;
    private bool isFriend;

    /// <summary>
    /// Clears both toggles and oldIsOn, so the next on event counts as a new selection.
    /// </summary>
    public void Init(MissionMeta mission, ToggleGroup togGroup, ChoosePanelMgr chooseMgr)
    {
        this.mission = mission;
        this.chooseMgr = chooseMgr;
        this.togFinish.isOn = false;
        this.togUnfinish.isOn = false;
        this.togFinish.group = togGroup;
        this.togUnfinish.group = togGroup;
        this.oldIsOn = false;
        this.notOpenGo.SetActive(!mission.IsMissionNow());
        this.InitState();
    }

    private void InitState()
    {
        // isGift needs exactly two Scene entries, isDiam a Prize of exactly 10000, and isFriend
        // any nonzero info.
        this.isGift = this.mission.Scene.Length == 2;
        this.isDiam = this.mission.Prize == 10000;
        this.isFriend = this.mission.info != 0;
        this.finishId = PlayerData.Instance.MissionFinish(this.mission.MissionId);
        // A zero finish id fills widgets 1 and 2 and shows unfinishGo; otherwise widgets 3 and 4
        // are filled and finishGo is shown. Both widgets of a pair get the same content.
        if (this.finishId == 0)
        {
            // Icon 1 gets the Check variant and icon 2 the plain sprite.
            this.imgIcon1.sprite = this.isFriend ? this.sprFriendCheck : this.sprDesignCheck;
            this.imgIcon2.sprite = this.isFriend ? this.sprFriend : this.sprDesign;
            this.txtInfo1.text = TextContentMeta.GetText(this.mission.Place);
            this.txtInfo2.text = TextContentMeta.GetText(this.mission.Place);
            string content = this.InitTime();
            this.txtTime1.text = content;
            this.txtTime2.text = content;
            this.txtLabel1.text = this.isDiam ? TextContentMeta.GetText(11051) : TextContentMeta.GetText(11139);
            this.txtLabel2.text = this.isDiam ? TextContentMeta.GetText(11051) : TextContentMeta.GetText(11139);
            // imgLabel needs at least two entries: index 0 when isDiam, index 1 otherwise.
            this.sprLabel1.sprite = this.isDiam ? this.imgLabel[0] : this.imgLabel[1];
            this.sprLabel2.sprite = this.isDiam ? this.imgLabel[0] : this.imgLabel[1];
            // The bonus object shows when either isGift or isDiam holds.
            this.bonusGo1.SetActive(this.isGift || this.isDiam);
            this.bonusGo2.SetActive(this.isGift || this.isDiam);
            this.unfinishGo.SetActive(true);
            this.finishGo.SetActive(false);
        }
        else
        {
            this.imgIcon3.sprite = this.isFriend ? this.sprFriendFinish : this.sprDesignFinish;
            this.imgIcon4.sprite = this.isFriend ? this.sprFriendFinish : this.sprDesignFinish;
            this.txtInfo3.text = TextContentMeta.GetText(this.mission.Place);
            this.txtInfo4.text = TextContentMeta.GetText(this.mission.Place);
            string content = this.InitTime();
            this.txtTime3.text = content;
            this.txtTime4.text = content;
            this.txtLabel3.text = this.isDiam ? TextContentMeta.GetText(11051) : TextContentMeta.GetText(11139);
            this.txtLabel4.text = this.isDiam ? TextContentMeta.GetText(11051) : TextContentMeta.GetText(11139);
            this.sprLabel3.sprite = this.isDiam ? this.imgLabel[0] : this.imgLabel[1];
            this.sprLabel4.sprite = this.isDiam ? this.imgLabel[0] : this.imgLabel[1];
            this.bonusGo3.SetActive(this.isGift || this.isDiam);
            this.bonusGo4.SetActive(this.isGift || this.isDiam);
            this.unfinishGo.SetActive(false);
            this.finishGo.SetActive(true);
        }
    }

    /// <summary>
    /// Uses time remaining while the mission is running, or time until it starts; the not-started
    /// case formats the count through text 11215.
    /// </summary>
    private string InitTime()
    {
        bool isMissionNow = this.mission.IsMissionNow();
        long num = isMissionNow ? this.mission.GetMissionTimeRemaining() : this.mission.GetStartTimeRemaining();
        string str;
        // Bands are in milliseconds and use integer division. For example, 150000 gives 2 with
        // text 11082, and 5400000 falls in the under-7200000 band, so it shows 1 with text 11083.
        // Zero or negative values also show 1.
        if (num <= 60000L)
            str = isMissionNow ? string.Format("1{0}", (object) TextContentMeta.GetText(11081)) : string.Format(TextContentMeta.GetText(11215), (object) 1) + TextContentMeta.GetText(11081);
        else if (num < 3600000L)
            str = isMissionNow ? string.Format("{0}{1}", (object) (num / 60000L), (object) TextContentMeta.GetText(11082)) : string.Format(TextContentMeta.GetText(11215), (object) (num / 60000L)) + TextContentMeta.GetText(11082);
        else if (num < 7200000L)
            str = isMissionNow ? string.Format("1{0}", (object) TextContentMeta.GetText(11083)) : string.Format(TextContentMeta.GetText(11215), (object) 1) + TextContentMeta.GetText(11083);
        else if (num < 86400000L)
            str = isMissionNow ? string.Format("{0}{1}", (object) (num / 3600000L), (object) TextContentMeta.GetText(11084)) : string.Format(TextContentMeta.GetText(11215), (object) (num / 3600000L)) + TextContentMeta.GetText(11084);
        else if (num < 172800000L)
            str = isMissionNow ? string.Format("1{0}", (object) TextContentMeta.GetText(11085)) : string.Format(TextContentMeta.GetText(11215), (object) 1) + TextContentMeta.GetText(11085);
        else
            str = isMissionNow ? string.Format("{0}{1}", (object) (num / 86400000L), (object) TextContentMeta.GetText(11086)) : string.Format(TextContentMeta.GetText(11215), (object) (num / 86400000L)) + TextContentMeta.GetText(11086);
        return str;
    }

    /// <summary>
    /// Checks IsMissionNow again at click time, because notOpenGo visibility was set only in Init.
    /// If the mission has since started, the list refreshes around it; otherwise the handler plays
    /// a sound and shows hint 14017.
    /// </summary>
    public void OnClickNotOpen()
    {
        if (this.mission.IsMissionNow())
        {
            this.chooseMgr.RefreshList(this.mission);
        }
        else
        {
            MusicTool.Instance.PlaySound();
            GuideMgr.Instance.LightHint(14017);
        }
    }

    public void OnClickToggle(bool isOn)
    {
        // Passing on true twice in a row triggers RefreshPanel only once.
        if (!this.oldIsOn && isOn)
        {
            MusicTool.Instance.PlaySound();
            this.chooseMgr.RefreshPanel(this.mission);
        }
        this.oldIsOn = isOn;
        // Copies the state onto the toggle of the half that InitState made visible.
        if (this.finishId != 0)
            this.togFinish.isOn = isOn;
        else
            this.togUnfinish.isOn = isOn;
    }
}
