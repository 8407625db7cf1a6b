/*
 * Plays a scripted story sequence on a UI panel. Init sizes the scene for the screen shape and
 * stores a list of PlotDialogMeta entries. A chain of coroutines then fades the panel in and shows
 * each entry in one of five display groups, chosen from its speaker number, typing or fading in
 * its text. Entries link by index: the next entry is the one whose PreDialogIndex contains the
 * current DialogIndex[0], and for a choice entry it is the one whose PreDialogIndex[0] matches the
 * chosen DialogIndex. ClickFunc, ButtonFunc and SkipButtonFunc handle input, and the flags
 * canSkipCurrentDialog, skipCurrentText and canDoNextStory pass control between them and the
 * typing coroutines. When no entry follows or skip is pressed, EndAnimation fades out, reports
 * through the callback and resets state in CleanData.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StoryMainMgr : MonoBehaviour
{
    [SerializeField] private CanvasGroup panelCanvas;
    [SerializeField] private GraphicRaycaster objGR;

    [SerializeField] private GameObject mainPanel;
    [SerializeField] private RawImage scenceImg;
    [SerializeField] private GameObject clickSpace;
    [SerializeField] private GameObject dialogGroup;
    [SerializeField] private RectTransform dialogBackImg;
    [SerializeField] private GameObject asideGroup;
    [SerializeField] private GameObject itemModeGroup;
    [SerializeField] private GameObject buttonGroup;
    [SerializeField] private GameObject blackBackGroup;

    [SerializeField] private Text skipText;
    [SerializeField] private Image skipLine;
    [SerializeField] private Image skipArrow;

    [SerializeField] private RawImage dialogCharacterImg;
    [SerializeField] private Text dialogCharacterName;
    [SerializeField] private Text dialogText;
    [SerializeField] private RectTransform dialogArrow;
    [SerializeField] private Image dialogNameImg;
    [SerializeField] private Image dialogGroupBackImg;
    [SerializeField] private Text dialogTextImg;
    
    [SerializeField] private Text asideText;
    [SerializeField] private RectTransform asideArrow;

    [SerializeField] private Image itemTextImage;
    [SerializeField] private Text itemModeText;
    [SerializeField] private RawImage itemModeImg;
    [SerializeField] private RectTransform itemWarningImg;
    [SerializeField] private RectTransform itemModeArrow;

    [SerializeField] private Text buttonTextUp;
    [SerializeField] private Text buttonTextDown;
    [SerializeField] private Text buttonMainText;

    [SerializeField] private Text blackText;
    [SerializeField] private RectTransform blackArrow;
    [SerializeField] private RectTransform topBlack;
    [SerializeField] private RectTransform bottomBlack;
    [SerializeField] private Button skipButton;
    [SerializeField] private Text tempText;
    [SerializeField] private LayoutElement blackLay;

    /// <summary>
    /// The full entry list passed to Init; ClickFunc and ButtonFunc search it to find the entry
    /// that follows the current one.
    /// </summary>
    private List<PlotDialogMeta> allStoryMeta;
    /// <summary>
    /// Speaker number whose character image is loaded, or -1 when none; RevertData resets it for
    /// every entry.
    /// </summary>
    private int currentCharImgIndex = -1;
    /// <summary>
    /// Index of the visible display group (0 to 4, see GetGroup), or -1 before the first entry so
    /// that ChangeGroup only fades in.
    /// </summary>
    private int currentGroupIndex = -1;
    /// <summary>
    /// Background name now shown, compared with each entry's BackGround so an unchanged scene is
    /// not reloaded.
    /// </summary>
    private string currentScenceImg = string.Empty;

    private PlotDialogMeta currentMeta;
    /// <summary>
    /// The arrow that ArrowMove bobs; null stops the motion.
    /// </summary>
    private RectTransform currentArrow;

    /// <summary>
    /// True while TextApear is typing, so a click asks it to finish at once instead of advancing.
    /// </summary>
    private bool canSkipCurrentDialog = false;
    /// <summary>
    /// Set by ClickFunc and read once per typed character by TextApear, which then shows the whole
    /// string and stops.
    /// </summary>
    private bool skipCurrentText = false;
    /// <summary>
    /// Set only when a text coroutine finishes; ClickFunc needs it to move to the next entry, so a
    /// click during typing only completes the text.
    /// </summary>
    private bool canDoNextStory = false;
    /// <summary>
    /// Base position of the bobbing arrows; RevertData and CleanData put the arrows back at this
    /// same point.
    /// </summary>
    private Vector2 starPos = new Vector2(-127f, 10f);

    private Action<bool> callBack;
    private AssetBundle assetb;
    private Vector2 dialogCharacterImgPos;

    /// <summary>
    /// Lets SkipButtonFunc run once per Init, so repeated presses cannot start several end
    /// animations.
    /// </summary>
    private bool canClick = true;
    /// <summary>
    /// Sent in the skip request; CleanData resets it to -1.
    /// </summary>
    private int teamID = -1;
    /// <summary>
    /// Speaker number of the item image already shown, so the same image is not animated in again.
    /// </summary>
    private int imageIndex = -1;
    /// <summary>
    /// Only the first LoadDialogGroup call after this object is created starts the character image
    /// 100 units to the left.
    /// </summary>
    private bool firstBool=true;

    public static StoryMainMgr Instance
    {
        get; private set;
    }

    private void Awake()
    {
        // Keeps the first instance as the shared one; later copies still run but are not reachable
        // through Instance.
        if (Instance == null)
        {
            Instance = this;
        }
        // The resting position of the character image, used by EndAnimation as the slide-out
        // target and by CleanData to restore it.
        dialogCharacterImgPos = dialogCharacterImg.transform.GetComponent<RectTransform>().anchoredPosition;
    }
    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
    public void Init(List<PlotDialogMeta> storyList, Action<bool> callBack, int teamID)
    {
        // Sized below so the scene image keeps a 1920 by 1080 shape for the screen's fit mode.
        var bccq = scenceImg.GetComponent<RectTransform>();

        if (RateAdaptation.Instance.Rate == -1)
        {
            // Rate -1 fits the image to the screen height: at a height of 1440 the rate is 1.333
            // and the image becomes 2560 by 1440.
            float rate = RateAdaptation.Instance.GameHeight / 1080f;
            bccq.sizeDelta = new Vector2(1920 * rate, RateAdaptation.Instance.GameHeight);
        }
        else if (RateAdaptation.Instance.Rate == 0)
        {
            bccq.sizeDelta = new Vector2(1920f, 1080f);
        }

        // True when width divided by height is at most 4:3. For example, 1024 by 768 gives 3072 /
        // 3072 = 1, while 1920 by 1080 gives 4320 / 5760 = 0.75. Such screens get 180-unit bars,
        // and the dialog rect's vertical offsets are both set to 180.
        if (((float)(RateAdaptation.Instance.GameHeight * 4) / (3 * RateAdaptation.Instance.GameWidth)) >= 1)
        {
            topBlack.sizeDelta = new Vector2(topBlack.sizeDelta.x, 180f);
            bottomBlack.sizeDelta = new Vector2(topBlack.sizeDelta.x, 180f);

            var dialog = dialogGroup.GetComponent<RectTransform>();
            dialog.offsetMax = new Vector2(dialog.offsetMax.x, 180f);
            dialog.offsetMin = new Vector2(dialog.offsetMin.x, 180f);
        }
        else if (RateAdaptation.Instance.Rate == 1)
        {
            float with = RateAdaptation.Instance.GameWidth / 1920f;
            bccq.sizeDelta = new Vector2(RateAdaptation.Instance.GameWidth, 1080 * with);
            dialogBackImg.sizeDelta = new Vector2(RateAdaptation.Instance.GameWidth, dialogBackImg.sizeDelta.y);
        }

        mainPanel.SetActive(true);
        allStoryMeta = storyList;
        // The coroutine runs at once up to its first yield; callBack and teamID are set after it
        // starts, but only later coroutines read them.
        StartCoroutine(StartAnimation(storyList));
        this.callBack = callBack;
        canClick = true;
        this.teamID = teamID;
    }

    private IEnumerator StartAnimation(List<PlotDialogMeta> storyList)
    {
        // Places each bar one bar-height away from rest, so the loop below can slide both back to
        // zero.
        topBlack.anchoredPosition = new Vector2(0f, topBlack.sizeDelta.y);
        bottomBlack.anchoredPosition = new Vector2(0f, -topBlack.sizeDelta.y);
        skipLine.color = new Color(1f, 1f, 1f, 0f);
        skipArrow.color = new Color(1f, 1f, 1f, 0f);
        skipText.color = new Color(1f, 1f, 1f, 0f);

        // The opening entry is the one whose first PreDialogIndex is 0. If no entry has that, Find
        // returns null and reading BackGround throws.
        var firstStoryMeta = storyList.Find(x => x.PreDialogIndex[0] == 0);

        scenceImg.texture = LoadImg("StoryScene/" + firstStoryMeta.BackGround, ".jpg");
        // Yielding a plain object makes Unity resume this coroutine on the next frame.
        yield return scenceImg.texture;

        currentScenceImg = firstStoryMeta.BackGround;

        // Each fixed step moves both bars 2.829 toward rest and raises panel alpha by 0.02. With
        // 180-unit bars the loop stops after 63 steps, when 1.77 remains, and the lines below snap
        // both values.
        while (topBlack.anchoredPosition.y > 2f)
        {
            topBlack.anchoredPosition -= new Vector2(0f, 2.829f);
            bottomBlack.anchoredPosition += new Vector2(0f, 2.829f);
            panelCanvas.alpha += 0.02f;
            yield return new WaitForFixedUpdate();
        }
        panelCanvas.alpha = 1f;
        bottomBlack.anchoredPosition = topBlack.anchoredPosition = new Vector2(0f, 0f);
        scenceImg.color = new Color(1f, 1f, 1f, 1f);

        // These three run side by side: the skip control fades in, the arrow bob loop starts, and
        // the first entry is shown.
        StartCoroutine(SkipAppear());
        StartCoroutine(ArrowMove());
        StartCoroutine(NextStoryCoroutine(firstStoryMeta));
    }

    private IEnumerator SkipAppear()
    {
        // 0.02 per fixed step, so about 50 steps to full opacity before the values are snapped to
        // 1.
        while (skipText.color.a < 1f)
        {
            skipText.color += new Color(0f, 0f, 0f, 0.02f);
            skipLine.color += new Color(0f, 0f, 0f, 0.02f);
            skipArrow.color += new Color(0f, 0f, 0f, 0.02f);
            yield return new WaitForFixedUpdate();
        }
        yield return new WaitForSeconds(0.2f);
        skipText.color = new Color(1f, 1f, 1f, 1f);
        skipLine.color = new Color(1f, 1f, 1f, 1f);
        skipArrow.color = new Color(1f, 1f, 1f, 1f);
        // Input is re-enabled only after the skip control is fully shown.
        StorySelectMgr.Instance.canClick = true;
        objGR.enabled = true;
    }


    /// <summary>
    /// Shows one entry. It clears the previous entry's text and images, swaps the background if it
    /// changed, crossfades to the entry's group, and then starts the text coroutine for that group.
    /// </summary>
    private IEnumerator NextStoryCoroutine(PlotDialogMeta storyMeta)
    {
        // Runs first, so the button texts that InitButtonText fills below are not cleared.
        RevertData();

        currentMeta = storyMeta;

        // Speaker numbers pick the group: 0 is aside, below 200 is dialog, 200 to 299 is item, 300
        // to 399 is buttons, and 400 or more is the black screen. For example, 150 gives 1 and 450
        // gives 4.
        var groupIndex = storyMeta.SpeakerIndex == 0 ? 0 : storyMeta.SpeakerIndex < 200 ? 1 : storyMeta.SpeakerIndex < 300 ? 2 : storyMeta.SpeakerIndex < 400 ? 3 : 4;

        if (currentScenceImg != currentMeta.BackGround)
        {
            scenceImg.texture = LoadImg("StoryScene/" + currentMeta.BackGround, ".jpg");
            currentScenceImg = currentMeta.BackGround;
            yield return scenceImg.texture;
        }

        if (currentGroupIndex != groupIndex)
        {
            if (groupIndex == 3)
            {
                InitButtonText(storyMeta);
            }

            // Not awaited, so the crossfade runs while the text for the new group starts typing.
            StartCoroutine(ChangeGroup(currentGroupIndex, groupIndex));
            // The click area is hidden for the button group, so only the choice buttons, through
            // ButtonFunc, can advance it.
            clickSpace.SetActive(groupIndex != 3);

            currentGroupIndex = groupIndex;
        }

        switch (groupIndex)
        {
            case 0:
                currentArrow = asideArrow;
                currentArrow.localScale = Vector3.zero;
                asideText.text = string.Empty;
                StartCoroutine(TextApear(asideText));
                break;
            case 1:
                currentArrow = dialogArrow;
                currentArrow.localScale = Vector3.zero;
                if (currentMeta.SpeakerIndex != currentCharImgIndex)
                {
                    if (currentCharImgIndex == -1)
                    {
                        // Waited for, so typing starts only after the character image and name
                        // have faded in.
                        yield return StartCoroutine(LoadDialogGroup(currentMeta));
                    }
                    else
                    {
                        yield return StartCoroutine(CharactorChange(currentMeta));
                    }
                }

                StartCoroutine(TextApear(dialogText));
                break;
            case 2:
                currentArrow = itemModeArrow;
                currentArrow.localScale = Vector3.zero;

                // Re-runs the item animation only when the image differs from the one last shown
                // by ItemGroupIn.
                if (currentMeta.SpeakerIndex != imageIndex)
                {
                    itemModeText.text = string.Empty;
                    itemModeImg.texture = null;
                    itemTextImage.color = new Color(1f, 1f, 1f, 0f);
                    itemModeImg.transform.localScale = new Vector3(0f, 0f, 0f);
                    itemWarningImg.sizeDelta = new Vector2(0f, 0f);

                    yield return StartCoroutine(ItemGroupIn(currentMeta.SpeakerIndex));
                }

                itemModeText.text = string.Empty;
                StartCoroutine(TextApear(itemModeText));

                break;
            case 4:
                currentArrow = blackArrow;
                currentArrow.localScale = Vector3.zero;

                // Group 3 has no case; its texts were set by InitButtonText, and it waits for
                // ButtonFunc.
                StartCoroutine(TextAppearBlack());
                break;
            default:
                break;
        }

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Crossfades between two display groups at 0.05 alpha per fixed step, which takes 20 steps.
    /// The raycaster is off meanwhile, so nothing can be clicked mid-fade. With lastGroupID -1,
    /// GetGroup returns null and only the new group fades in.
    /// </summary>
    private IEnumerator ChangeGroup(int lastGroupID, int nowGroupID)
    {
        objGR.enabled = false;
        var lastGroup = GetGroup(lastGroupID);
        var nowGroup = GetGroup(nowGroupID);

        CanvasGroup lastGroupCanvas = new CanvasGroup();
        if (lastGroup != null)
        {
            lastGroupCanvas = GetGroup(lastGroupID).GetComponent<CanvasGroup>();
        }
        var nowGroupCanvas = nowGroup.GetComponent<CanvasGroup>();
        nowGroupCanvas.alpha = 0f;
        nowGroup.SetActive(true);

        while (nowGroupCanvas.alpha < 1f)
        {
            if (lastGroup != null)
            {
                lastGroupCanvas.alpha -= 0.05f;
            }
            nowGroupCanvas.alpha += 0.05f;
            yield return new WaitForFixedUpdate();
        }

        if (lastGroup != null)
        {
            lastGroup.SetActive(false);
        }
        objGR.enabled = true;
    }

    /// <summary>
    /// Maps the group index from NextStoryCoroutine to its panel; any value outside 0 to 4 gives
    /// null.
    /// </summary>
    private GameObject GetGroup(int index)
    {
        switch (index)
        {
            case 0:
                return asideGroup;
            case 1:
                return dialogGroup;
            case 2:
                return itemModeGroup;
            case 3:
                return buttonGroup;
            case 4:
                return blackBackGroup;
            default:
                return null;
        }
    }

    /// <summary>
    /// Swaps the speaker while the dialog group stays visible: it fades the current image, text and
    /// name out at 0.08 per step, loads the new image, sets the name and fades all back in.
    /// </summary>
    private IEnumerator CharactorChange(PlotDialogMeta meta)
    {
        // Ends once the text alpha reaches zero or below; 0.08 per step takes 13 steps from full
        // alpha.
        while (dialogText.color.a > 0f)
        {
            dialogCharacterImg.color -= new Color(0f, 0f, 0f, 0.08f);
            dialogText.color -= new Color(0f, 0f, 0f, 0.08f);
            dialogTextImg.color -= new Color(0f, 0f, 0f, 0.08f);
            dialogNameImg.color -= new Color(0f, 0f, 0f, 0.08f);
            yield return new WaitForFixedUpdate();
        }

        dialogCharacterImg.texture = LoadImg("Character/" + meta.SpeakerIndex.ToString(), ".png");

        // A null texture means LoadImg found no usable image; the character image is then left
        // transparent while the rest fades in.
        if (dialogCharacterImg.texture != null)
        {
            dialogCharacterImg.texture.wrapMode = TextureWrapMode.Clamp;
        }
        yield return dialogCharacterImg.texture;

        if (dialogCharacterImg.texture != null)
        {
            dialogCharacterImg.color = new Color(1f, 1f, 1f, 0f);
        }

        currentCharImgIndex = meta.SpeakerIndex;
        
        dialogTextImg.color = new Color(1f, 1f, 1f, 0f);
        dialogNameImg.color = new Color(1f, 1f, 1f, 0f);
        
        // Speakers 101, 102 and 103 are labelled with the player's own name instead of a looked-up
        // character name.
        if(meta.SpeakerIndex ==101|| meta.SpeakerIndex == 102 || meta.SpeakerIndex == 103)
        {
            dialogCharacterName.text = PlayerData.Instance.UserName;
        }
        else
        {
            dialogCharacterName.text = TextPlot.Get(PlotCharacter.Get(meta.SpeakerIndex).NameIndex).TextContent;
        }
        while (dialogTextImg.color.a < 1f)
        {
            if (dialogCharacterImg.texture != null)
            {
                dialogCharacterImg.color += new Color(0f, 0f, 0f, 0.08f);
            }
            dialogText.color += new Color(0f, 0f, 0f, 0.08f);
            dialogTextImg.color += new Color(0f, 0f, 0f, 0.08f);
            dialogNameImg.color += new Color(0f, 0f, 0f, 0.08f);
            yield return new WaitForFixedUpdate();
        }

        if (dialogCharacterImg.texture != null)
        {
            dialogCharacterImg.color = new Color(1f, 1f, 1f, 1f);
        }

        dialogTextImg.color = new Color(1f, 1f, 1f, 1f);
        dialogNameImg.color = new Color(1f, 1f, 1f, 1f);
    }

    /// <summary>
    /// Brings in the dialog group for a new speaker: it loads the image and name, then fades image,
    /// name, text box, backing and text in at 0.07 per step while sliding the image 7 units right
    /// per step.
    /// </summary>
    private IEnumerator LoadDialogGroup(PlotDialogMeta meta)
    {
        var rectTrans = dialogCharacterImg.transform.GetComponent<RectTransform>();
        var startPos = rectTrans.anchoredPosition;
        // Only the first call offsets the image. On later calls pos already equals startPos, so
        // the slide step below is skipped.
        if (firstBool)
        {
            firstBool = false;
            rectTrans.anchoredPosition -= new Vector2(100, 0); ;
        }

        dialogCharacterImg.texture = LoadImg("Character/" + meta.SpeakerIndex.ToString(), ".png");

        if (dialogCharacterImg.texture != null)
        {
            dialogCharacterImg.texture.wrapMode = TextureWrapMode.Clamp;
        }
        yield return dialogCharacterImg.texture;

        currentCharImgIndex = meta.SpeakerIndex;
        
        if(meta.SpeakerIndex==101 || meta.SpeakerIndex == 102 || meta.SpeakerIndex == 103)
        {
            dialogCharacterName.text = PlayerData.Instance.UserName;
        }
        else
        {
            dialogCharacterName.text = TextPlot.Get(PlotCharacter.Get(meta.SpeakerIndex).NameIndex).TextContent;
        }

        dialogText.text = string.Empty;

        // The name image starts at alpha 0 from RevertData, so this takes 15 steps (0.07 x 15 =
        // 1.05). The image moves 105 units from its -100 offset, and the line after the loop snaps
        // it back to its start.
        while (dialogNameImg.color.a < 1f)
        {
            var pos = rectTrans.anchoredPosition;
            if (pos.x != startPos.x)
            {
                rectTrans.anchoredPosition += new Vector2(7f, 0f);
            }

            if (dialogCharacterImg.texture != null)
            {
                dialogCharacterImg.color += new Color(0f, 0f, 0f, 0.07f);
            }
            dialogNameImg.color += new Color(0f, 0f, 0f, 0.07f);
            dialogTextImg.color += new Color(0f, 0f, 0f, 0.07f);
            dialogGroupBackImg.color += new Color(0f, 0f, 0f, 0.07f);
            dialogText.color += new Color(0f, 0f, 0f, 0.07f);
            yield return new WaitForFixedUpdate();
        }

        rectTrans.anchoredPosition = startPos;

        // The backing keeps its alpha across entries and is only reset by CleanData, so this extra
        // fade usually runs just for the first dialog shown after Init.
        while (dialogGroupBackImg.color.a < 1f)
        {
            dialogGroupBackImg.color += new Color(0f, 0f, 0f, 0.06f);
            yield return new WaitForFixedUpdate();
        }


        dialogGroupBackImg.color = new Color(1f, 1f, 1f, 1f);
        dialogTextImg.color = new Color(1f, 1f, 1f, 1f);
        dialogText.color = new Color(dialogText.color.r, dialogText.color.g, dialogText.color.b, 1f);
    }

    /// <summary>
    /// Types the entry's text one character every 0.05 s. It first inserts its own line breaks,
    /// measuring glyph advances of a font at size 38 against a 920-unit line. It also lifts out one
    /// color span so that a partly typed string never contains an open tag.
    /// </summary>
    private IEnumerator TextApear(Text useText)
    {
        // {0} in the text is filled with the player name. This unwrapped string is also what a
        // skip shows at once.
        string skipText = string.Format(TextPlot.Get(currentMeta.DialogIndex[0]).TextContent, PlayerData.Instance.UserName);
        string dialogText = skipText;
        canSkipCurrentDialog = true;
        float speed = 0.05f;

        int currentLenth = 0;
        int FirstIndex = -99;
        int SecondIndex = -99;
        string tempText = string.Empty;
        string colorString = string.Empty;

        // Index of the last space seen. If a line overflows before any space, the starting value
        // 150 is what gets recorded.
        int SpaceIndex = 150;
        Font font = Resources.Load<Font>("Font/Aganè bold");
        int fontsize = 38; //设置这个字体的字体大小
        font.RequestCharactersInTexture(dialogText, fontsize, FontStyle.Normal);
        CharacterInfo characterInfo = new CharacterInfo();

        float fontWidth = 0f;//该行已放的宽度
        float MaxWidth = 920;//文字框的宽度
        List<int> SpaceArr = new List<int>();//空格的数组

        char[] txtChar = dialogText.ToCharArray();
        for (int i = 0; i < txtChar.Length; i++)
        {


            // Tag characters count toward no line: at an opening bracket the width used so far is
            // taken off the line's remaining room, and at the closing bracket the count restarts.
            if (txtChar[i] == '<')
            {
                MaxWidth = MaxWidth - fontWidth;
                fontWidth = 0;
            }
            else if (txtChar[i] == '>')
            {
                fontWidth = 0;
            }
            // At each space the finished word's width is taken off the room left on the line, so
            // fontWidth holds only the width of the current word.
            if (txtChar[i] == ' ')
            {
                SpaceIndex = i;
                MaxWidth = MaxWidth - fontWidth;
                fontWidth = 0;
            }
            font.GetCharacterInfo(txtChar[i], out characterInfo, fontsize);
            fontWidth = fontWidth + characterInfo.advance;//计算该行已经添加的字符宽度 
            // On overflow the last space becomes a line break, and the word in progress carries
            // over to a fresh 920-unit line. For example, with 30 units left and a next word 40
            // wide, the space before that word is recorded.
            if (fontWidth > MaxWidth)
            {
                MaxWidth = 920;
                SpaceArr.Add(SpaceIndex);
            }
        }
        dialogText = new string(txtChar);
        for (int i = 0; i < dialogText.Length; i++)
        {
            foreach (int item in SpaceArr)
            {
                if (i == item)
                {
                    // Swaps the character at each recorded index for a newline, keeping the
                    // length, so later indices still line up.
                    dialogText = dialogText.Insert(i, "\n");
                    dialogText = dialogText.Remove(i + 1, 1);
                }
            }

            if (dialogText[i] == '<')
            {
                if (FirstIndex < 0)
                {
                    FirstIndex = i;
                }
                else
                {
                    // The second bracket starts the closing tag; subtracting 17 gives its position
                    // after the 17-character opening tag is removed.
                    SecondIndex = i - 17;
                }
            }
        }
        if (FirstIndex >= 0)
        {
            // Saves the 17-character opening color tag, then removes it and the 8-character
            // closing tag, so dialogText holds plain characters only.
            for (int i = FirstIndex; i < FirstIndex + 17; i++)
            {
                colorString += dialogText[i];
            }
            dialogText = dialogText.Remove(FirstIndex, 17);
            dialogText = dialogText.Remove(SecondIndex, 8);
        }

        int textLength = dialogText.Length;

        while (currentLenth < textLength)
        {
            if (skipCurrentText)
            {
                useText.text = skipText;
                break;
            }

            tempText += dialogText[currentLenth];

            if (FirstIndex >= 0)
            {
                // Before the span the plain prefix is shown; inside it the opening tag is
                // re-inserted and a closing tag appended; after it both tags go back at their
                // original places, the closing one first so FirstIndex is not shifted.
                if (currentLenth < FirstIndex)
                {
                    useText.text = tempText;
                }
                else if (currentLenth >= FirstIndex && currentLenth <= SecondIndex)
                {
                    useText.text = (tempText + "</color>").Insert(FirstIndex, colorString);
                }
                else
                {
                    useText.text = tempText.Insert(SecondIndex, "</color>").Insert(FirstIndex, colorString);
                }
            }
            else
            {
                // Without a color span characters are appended directly, which relies on the
                // caller having emptied the Text first.
                useText.text += dialogText[currentLenth];
            }
            currentLenth += 1;
            yield return new WaitForSeconds(speed);
        }
        canSkipCurrentDialog = false;
        skipCurrentText = false;
        canDoNextStory = true;
        Vector3 appearVector3 = new Vector3(1f, 1f, 1f);
        // All arrows and the item image are set to full scale, not only the current group's, and
        // canDoNextStory lets the next click advance.
        itemModeImg.transform.localScale =  dialogArrow.localScale = itemModeArrow.localScale = asideArrow.localScale = appearVector3;
    }

    /// <summary>
    /// Shows black-screen text line by line, fading each line's alpha from 0 to 255 in a color tag,
    /// then pausing 0.7 s. It never sets canSkipCurrentDialog, so clicks cannot cut it short.
    /// </summary>
    private IEnumerator TextAppearBlack()
    {
        string useString = string.Format(TextPlot.Get(currentMeta.DialogIndex[0]).TextContent, PlayerData.Instance.UserName);

        // Filled with the whole text so the layout can size it; after a frame its height becomes
        // the preferred height of the layout element.
        tempText.text = useString.Replace("\\n", "\n");
        yield return new WaitForEndOfFrame();
        blackLay.preferredHeight = (tempText.transform as RectTransform).sizeDelta.y;
        // Splits on real newlines and on the two-character escaped form, then puts a newline back
        // on every piece except the last.
        string[] stringList = useString.Split(new string[] { "\n", "\\n" }, StringSplitOptions.None);
        for (int i = 0; i < stringList.Length - 1; i++)
        {
            stringList[i] += "\n";
        }
        yield return new WaitForEndOfFrame();
        int length = stringList.Length;
        float color = 0f;
        int count = 0;
        string tempString = string.Empty;
        while (count < length)
        {
            // Alpha rises by 200 per second of fixed time. With a 0.02 s fixed step that is 4 per
            // step, so one line takes 64 steps, about 1.3 s.
            color += 200f * Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
            blackText.text = string.Format("{0}<color=#{1}{2}>{3}</color>", tempString, "ffffff", Mathf.Min((int)color, 255).ToString("X2"), stringList[count]);
            if (color >= 255f)
            {
                tempString += stringList[count];
                color = 0f;
                count++;
                // Empty pieces from blank lines are added at once, so they get no fade or pause of
                // their own.
                while (count < length && stringList[count] == "\n")
                {
                    tempString += stringList[count];
                    count++;
                }
                yield return new WaitForSeconds(0.7f);
            }
        }
        canSkipCurrentDialog = false;
        skipCurrentText = false;
        canDoNextStory = true;
        blackArrow.localScale = new Vector3(1f, 1f, 1f);
    }

    /// <summary>
    /// Loads the item image and scales it from 0 to 1 at 0.05 per step. It then grows the warning
    /// marker until its width reaches 106 (10 steps of 11.66) and fades the text backing in at 0.06
    /// per step.
    /// </summary>
    private IEnumerator ItemGroupIn(int imgIndex)
    {
        itemModeImg.texture = LoadImg("Character/" + imgIndex.ToString(), ".png");
        yield return itemModeImg.texture;

        while (itemModeImg.transform.localScale.x < 1f)
        {
            itemModeImg.transform.localScale += new Vector3(0.05f, 0.05f, 0.05f);
            yield return new WaitForFixedUpdate();
        }
        itemModeImg.transform.localScale = new Vector3(1f, 1f, 1f);

        var itemWarImg = itemWarningImg.GetComponent<Image>();
        itemWarImg.color = new Color(1f, 1f, 1f, 0f);

        while (itemWarningImg.sizeDelta.x < 106f)
        {
            itemWarningImg.sizeDelta += new Vector2(11.66f, 12.65f);
            itemWarImg.color += new Color(1f, 1f, 1f, 0.06f);
            yield return new WaitForFixedUpdate();
        }

        while (itemTextImage.color.a < 1f)
        {
            itemTextImage.color += new Color(0f, 0f, 0f, 0.06f);
            yield return new WaitForFixedUpdate();
        }

        itemTextImage.color += new Color(1f, 1f, 1f, 1f);

        // Recorded last, so an interrupted animation is run again for the same image.
        imageIndex = imgIndex;
    }

    /// <summary>
    /// Index 0 of DialogIndex is the main prompt and indices 1 and 2 are the two choice labels;
    /// literal backslash-n sequences become line breaks.
    /// </summary>
    private void InitButtonText(PlotDialogMeta storyMeta)
    {
        buttonMainText.text = TextPlot.Get(storyMeta.DialogIndex[0]).TextContent.Replace("\\n", "\n");
        buttonTextUp.text = TextPlot.Get(storyMeta.DialogIndex[1]).TextContent.Replace("\\n", "\n");
        buttonTextDown.text = TextPlot.Get(storyMeta.DialogIndex[2]).TextContent.Replace("\\n", "\n");
    }

    /// <summary>
    /// Ends the story. It calls the callback with true, slides the dialog character out if that
    /// group is shown, fades the panel, then calls it with false and resets all state.
    /// </summary>
    private IEnumerator EndAnimation()
    {
        callBack(true);
        if (currentGroupIndex == 1)
        {
            dialogText.text = string.Empty;
            RectTransform characterImg = dialogCharacterImg.transform.GetComponent<RectTransform>();
            // Target is 100 left of the Awake position, at 4 per step, so 25 steps from rest. The
            // bars move 4.92 per step, 123 in all, and the images lose 0.04 alpha per step,
            // reaching zero.
            while (characterImg.anchoredPosition.x > dialogCharacterImgPos.x - 100f)
            {
                characterImg.anchoredPosition -= new Vector2(4f, 0f);
                topBlack.anchoredPosition += new Vector2(0f, 4.92f);
                bottomBlack.anchoredPosition -= new Vector2(0f, 4.92f);
                dialogCharacterImg.color -= new Color(0f, 0f, 0f, 0.04f);
                dialogNameImg.color -= new Color(0f, 0f, 0f, 0.04f);
                dialogTextImg.color -= new Color(0f, 0f, 0f, 0.04f);
                yield return new WaitForFixedUpdate();
            }


        }

        // 0.02 per fixed step, so 50 steps from full alpha.
        while (panelCanvas.alpha > 0f)
        {
            panelCanvas.alpha -= 0.02f;
            yield return new WaitForFixedUpdate();
        }


        mainPanel.SetActive(false);
        callBack(false);
        // CleanData calls StopAllCoroutines, but the rest of this coroutine runs on until it ends,
        // since it has no further yield.
        CleanData();

        objGR.enabled = false;
        GuideMgr.Instance.wait = false;
        StorySelectMgr.Instance.botton1.interactable = true;
        StorySelectMgr.Instance.botton2.interactable = true;
        StorySelectMgr.Instance.botton3.interactable = true;

        MusicTool.Instance.PlayBackMusic(0);
    }

    /// <summary>
    /// First click during typing only sets skipCurrentText; canDoNextStory is set when the text
    /// ends, so moving on takes another click.
    /// </summary>
    public void ClickFunc()
    {
        MusicTool.Instance.PlaySound();
        if (canSkipCurrentDialog)
        {
            skipCurrentText = true;
        }

        if (canDoNextStory)
        {
            currentArrow = null;
            canDoNextStory = false;
            // The next entry is any entry listing the current DialogIndex[0] among its
            // PreDialogIndex values; no match ends the story.
            PlotDialogMeta plotDialogMeta = allStoryMeta.Find(x => new List<int>(x.PreDialogIndex).Contains(currentMeta.DialogIndex[0]));

            if (plotDialogMeta == null)
            {
                StorySelectMgr.Instance.canClick = false;
                StartCoroutine(EndAnimation());
            }
            else
            {
                StartCoroutine(NextStoryCoroutine(plotDialogMeta));
            }
        }
    }

    /// <summary>
    /// Called by the choice buttons. Entries with fewer than two dialog indices are ignored. The
    /// branch taken is the entry whose first PreDialogIndex equals DialogIndex[index], and such an
    /// entry must exist, or the started coroutine throws on null.
    /// </summary>
    public void ButtonFunc(int index)
    {
        MusicTool.Instance.PlaySound();
        if (currentMeta.DialogIndex.Length < 2)
        {
            return;
        }

        StartCoroutine(NextStoryCoroutine(allStoryMeta.Find(x => x.PreDialogIndex[0] == currentMeta.DialogIndex[index])));
    }

    public void SkipButtonFunc()
    {
        MusicTool.Instance.PlaySound();

        if (!canClick)
        {
            return;
        }
        // Stops typing, fades and the arrow loop before the end animation starts, so the new
        // coroutine is not stopped with them.
        StopAllCoroutines();
        StorySelectMgr.Instance.canClick = false;
        StartCoroutine(EndAnimation());
        canClick = false;

        // teamID is read here, after EndAnimation has started; that coroutine yields in its fade
        // loops before CleanData clears it. The response is ignored.
        NetWork.Instance.NetWortRequest("info_guide", JsonUtility.ToJson(new NormalInfoSend() { value = teamID, msg = "0" }), (x) => { return; });
    }

    #region Data
    /// <summary>
    /// Clears the previous entry's texts, hides the dialog images and puts the three text arrows
    /// back at scale zero and at starPos, ready for the next entry.
    /// </summary>
    private void RevertData()
    {
        currentCharImgIndex = -1;
        var transColor = new Color(1f, 1f, 1f, 0f);
        var start3 = new Vector3(0f, 0f, 0f);

        asideText.text = string.Empty;
        dialogCharacterName.text = string.Empty;
        dialogText.text = string.Empty;
        buttonTextUp.text = string.Empty;
        buttonTextDown.text = string.Empty;
        buttonMainText.text = string.Empty;

        dialogNameImg.color = transColor;
        dialogCharacterImg.color = transColor;
        dialogTextImg.color = transColor;
        // Only the alpha is reset to 1; the text's own color is kept.
        dialogText.color = new Color(dialogText.color.r, dialogText.color.g, dialogText.color.b, 1f);

        dialogArrow.localScale = itemModeArrow.localScale = asideArrow.localScale = start3;

        dialogArrow.anchoredPosition = itemModeArrow.anchoredPosition = asideArrow.anchoredPosition = new Vector2(-127f, 10f);
    }

    /// <summary>
    /// Puts the panel back to its pre-Init state: groups hidden except the black group, which is
    /// left active at alpha 0. Indices, flags and the callback are cleared and every coroutine on
    /// this object is stopped.
    /// </summary>
    private void CleanData()
    {
        dialogGroupBackImg.color = new Color(1f, 1f, 1f, 0f);
        asideGroup.SetActive(false);
        dialogGroup.SetActive(false);
        itemModeGroup.SetActive(false);
        buttonGroup.SetActive(false);
        clickSpace.SetActive(false);
        blackBackGroup.SetActive(true);
        blackBackGroup.GetComponent<CanvasGroup>().alpha = 0f;

        currentCharImgIndex = -1;
        currentGroupIndex = -1;
        currentScenceImg = string.Empty;

        allStoryMeta = null;
        currentMeta = null;
        scenceImg.texture = null;
        canSkipCurrentDialog = false;
        skipCurrentText = false;
        canDoNextStory = false;
        StopAllCoroutines();
        dialogCharacterImg.transform.GetComponent<RectTransform>().anchoredPosition = dialogCharacterImgPos;

        dialogArrow.anchoredPosition = itemModeArrow.anchoredPosition = asideArrow.anchoredPosition = new Vector2(-127f, 10f);

        itemWarningImg.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
        // Restores the marker's full size and opacity; NextStoryCoroutine shrinks it to zero
        // before each new item animation.
        itemWarningImg.sizeDelta = new Vector2(106f, 115f);
        callBack = null;
        panelCanvas.alpha = 0;
        teamID = -1;
    }
    #endregion

    /// <summary>
    /// Runs until coroutines are stopped, moving the current arrow to x -127 with y bobbing between
    /// 28 and 32. Time advances 0.2 per step only while an arrow is set, so one full cycle takes 40
    /// steps.
    /// </summary>
    private IEnumerator ArrowMove()
    {
        float time = 0f;
        while (true)
        {
            if (currentArrow != null)
            {
                currentArrow.anchoredPosition = starPos + new Vector2(0f, 20f) + new Vector2(0f, Mathf.PingPong(time, 4f) - 2) ;
                time += 0.2f;
            }
            yield return new WaitForFixedUpdate();
        }
    }
    /// <summary>
    /// Builds the path from its two parts and waits in a loop until the request reports done, so
    /// the calling frame is held until then. It reads the texture and disposes the request. A
    /// texture of exactly 312 by 256 is returned as null, which callers treat as no image.
    /// </summary>
    private Texture2D LoadImg(string filePath, string pathEnd)
    {
        string path = filePath + pathEnd;
        Texture2D temp;
        WWW www = GlobalTools.LoadFromCacheOrDownload(string.Empty, path, true);
        while (!www.isDone)
        {
        }
        temp = www.textureNonReadable;
        www.Dispose();
        if (temp.width == 312 && temp.height == 256)
        {
            temp = null;
        }
        return temp;
    }
}
