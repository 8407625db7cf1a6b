/*
 * Drives a Unity filter popup. It builds material and style choice buttons from FurnitureClassMeta
 * records for the current type group and wraps them into rows by measured text width. A click on a
 * button toggles its type ID in a flat selection list, which is then regrouped by hundreds digit
 * into filterRusult.typeLimitList; the recent-only toggle is a separate flag. After each change,
 * the selection count (flag plus all grouped IDs) goes to ChangeSearchButton and filterRusult goes
 * to CallBack. InitFilterView must run before the click handlers, because RecentlyButtonFunc,
 * FilterButtonFunc and FinishButton invoke those callbacks without null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class FilterViewMgr : MonoBehaviour
{
    /// <summary>
    /// Set by the first object to run Awake and cleared in OnDestroy only by that same object; the
    /// count code reads filterRusult through it.
    /// </summary>
    public static FilterViewMgr Instance { get; private set; }

    /// <summary>
    /// Created once in Awake and never reassigned; its lists are cleared or refilled in place, so
    /// CallBack receives the same object each time.
    /// </summary>
    public FilterRusult filterRusult { get; private set; }

    /// <summary>
    /// 要求list不為空時，判斷是否有存在目標
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public bool limitListContain(int type)
    {
        // Checks the flat selection list, which holds every type ID currently toggled on, from any
        // group.
        return allLimitList.Contains(type);
    }

    [SerializeField]    private int fontSize = 40;
    [SerializeField]    private FilterSelectScr recentlyButton;
    [SerializeField]    private GameObject sexFilterObj;
    [SerializeField]    private GameObject childObj;
    [SerializeField]    private Text recentButtonText;

    [SerializeField]    private RectTransform materialParent;
    [SerializeField]    private RectTransform styleParent;
    [SerializeField]    private GameObject rowObj;
    [SerializeField]    private GameObject buttonObj;
    [SerializeField]    private Text materialText;
    [SerializeField]    private Text styleText;
    [SerializeField]    private Button mateiralMoreButton;
    [SerializeField]    private Button styleMoreButton;
    [SerializeField]    private RectTransform mateiralMoreImg;
    [SerializeField]    private RectTransform styleMoreImg;
    /// <summary>
    /// Roots searched, inactive children included, when ResetButton and ResetButtonStatus refresh
    /// every FilterSelectScr.
    /// </summary>
    [SerializeField]    private List<RectTransform> allRT;

    [SerializeField]    private Text materialSelectText;
    [SerializeField]    private Text styleSelectText;
    /// <summary>
    /// Row objects in creation order; rows from index 2 on are hidden at creation and toggled by
    /// MoreButtonFunc.
    /// </summary>
    private List<RectTransform> materialTransList = new List<RectTransform>();
    private List<RectTransform> styleTransList = new List<RectTransform>();
    /// <summary>
    /// Flat list of selected type IDs; FilterButtonFunc rebuilds filterRusult.typeLimitList from it
    /// after each toggle.
    /// </summary>
    private List<int> allLimitList = new List<int>();


    [SerializeField]    private RectTransform rect;
    private Action<FilterRusult> CallBack;
    private Action<bool , int> ChangeSearchButton;
    /// <summary>
    /// -1 means no group is loaded yet, so the first FreshFilterContent call takes the refresh
    /// branch unless Select is -1.
    /// </summary>
    private int typeGroup = -1;
    /// <summary>
    /// Comma-joined names of the selected materials shown in materialSelectText; styleSelectString
    /// does the same for styles.
    /// </summary>
    private string mateialSelectString = string.Empty;
    private string styleSelectString = string.Empty;
    
    private void Awake()
    {
        if (Instance == null)           Instance = this;

        // The popup starts hidden until opened.
        this.gameObject.SetActive(false);
        filterRusult = new FilterRusult();
    }

    public void InitFilterView(Action<FilterRusult> CallBack , int typeIndex , Action<bool, int> ChangeSearchButton)
    {
        // Resets the panel's vertical position to 0 and keeps x.
        rect.anchoredPosition = new Vector2(rect.anchoredPosition.x , 0);
        this.CallBack = CallBack;
        this.ChangeSearchButton = ChangeSearchButton;
        (transform as RectTransform).SetAsLastSibling();
        childObj.SetActive(true);
        // The callbacks are assigned above first because a group change calls ResetButton, which
        // invokes both; this call also sets typeGroup, which the lines below read.
        FreshFilterContent(typeIndex , true);
        sexFilterObj.SetActive(typeGroup == 2);
        materialText.text = typeGroup == 1 ? TextContentMeta.GetText(11056) : TextContentMeta.GetText(11059);
        styleText.text = typeGroup == 1 ? TextContentMeta.GetText(11057) : TextContentMeta.GetText(11060);
        recentButtonText.text = string.Format(TextContentMeta.GetText(11058) , ConfigMeta.Get(1).Cache3);
        // Materials are classes with typeID 300-399 (typeID / 100 == 3) and styles 500-599, both
        // limited to classes whose typeList contains the current group.
        List<FurnitureClassMeta> materialDataList = FurnitureClassMeta.GetAll().Where(current => current.typeList.Contains(typeGroup) && current.typeID / 100 == 3).ToList();
        List<FurnitureClassMeta> styleDataList = FurnitureClassMeta.GetAll().Where(current => current.typeList.Contains(typeGroup) && current.typeID / 100 == 5).ToList();

        // Old rows are destroyed and the row lists emptied before rebuilding; otherwise the new
        // buttons would be appended after stale rows.
        CleanList(materialParent);
        CleanList(styleParent);
        materialTransList.Clear();
        CreatButtonList(materialParent , materialDataList , true);
        styleTransList.Clear();
        CreatButtonList(styleParent, styleDataList, false);
        int allCount = filterRusult.isSelectedRecently ? 1 : 0;
        Instance.filterRusult.typeLimitList.ForEach(x=> allCount += x.Count);
        // The More button appears only when wrapping produced a third row, which CreatButtonList
        // hid.
        this.mateiralMoreButton.gameObject.SetActive(materialTransList.Count > 2);
        this.styleMoreButton.gameObject.SetActive(styleTransList.Count > 2);
        this.ChangeSearchButton.Invoke(true , allCount);
    }

    private void CleanList(RectTransform temp)
    {
        int childCount = temp.childCount;
        for (int i = 0; i < childCount; i++)
        {
            // DestroyImmediate detaches the child at once, so index 0 is the next child on each
            // pass; a deferred Destroy would return the same child every time.
            DestroyImmediate(temp.GetChild(0).gameObject);
        }
    }

    private void CreatButtonList(RectTransform parent , List<FurnitureClassMeta> useList , bool isMaterial)
    {
        // Each label's width is the sum of its glyph advances at fontSize in recentButtonText's
        // font. A new row starts when the running width plus the label exceeds 1470, and each
        // placed button adds its width plus 80 of padding. Example: labels 300, 400, 300 give 380,
        // then 380+400 fits (running 1260), then 1260+300=1560 exceeds, so the third label starts
        // a new row.
        int maxWidth = 1470;
        int widthIndex = 0;
        CharacterInfo characterInfo = new CharacterInfo();
        // One row always exists even for an empty list, so each row list ends with at least one
        // entry.
        RectTransform nowRT = Instantiate(rowObj, parent).transform as RectTransform;
        if (isMaterial)     materialTransList.Add(nowRT);
        else                styleTransList.Add(nowRT);
        nowRT.SetAsLastSibling();

        for (int i = 0; i < useList.Count; i++)
        {
            string buttonText = TextContentMeta.GetText(useList[i].name);
            // Glyphs must be requested into the font texture before GetCharacterInfo can report
            // their advance.
            recentButtonText.font.RequestCharactersInTexture(buttonText, fontSize, FontStyle.Normal);
            int rowLength = 0;   //一行的長度
            foreach (char c in buttonText)
            {
                recentButtonText.font.GetCharacterInfo(c, out characterInfo, fontSize);
                rowLength += characterInfo.advance;
            }

            if (widthIndex + rowLength > maxWidth)     //需要換行
            {
                widthIndex = 0;
                nowRT = Instantiate(rowObj, parent).transform as RectTransform;
                nowRT.SetAsLastSibling();
                if (isMaterial)
                {
                    materialTransList.Add(nowRT);
                    // Only the first two rows stay visible; later rows wait for MoreButtonFunc.
                    if (materialTransList.Count > 2)    nowRT.gameObject.SetActive(false);
                }
                else
                {
                    styleTransList.Add(nowRT);
                    if (styleTransList.Count > 2)       nowRT.gameObject.SetActive(false);
                }
                
            }
            // buttonRect is declared inside the loop, so each listener below captures its own
            // button and typeID.
            FilterSelectScr buttonRect = Instantiate(buttonObj, nowRT).GetComponent<FilterSelectScr>();
            buttonRect.buttonText.text = buttonText;
            buttonRect.typeID = useList[i].typeID;
            buttonRect.GetComponent<FilterSelectScr>().ChangeStatus();
            buttonRect.GetComponent<Button>().onClick.AddListener(() =>
            {
                FilterButtonFunc(buttonRect.typeID);
                buttonRect.GetComponent<FilterSelectScr>().ChangeStatus();
            });
            // The child at index 1 carries a second Button that toggles the same type ID.
            buttonRect.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() =>
            {
                FilterButtonFunc(buttonRect.typeID);
                buttonRect.GetComponent<FilterSelectScr>().ChangeStatus();
            });
            widthIndex += rowLength + 60 + 20;
        }
    }

    public void RecentlyButtonFunc()
    {
        MusicTool.Instance.PlaySound();
        // The flag counts as one selection in the totals below.
        this.filterRusult.isSelectedRecently = !this.filterRusult.isSelectedRecently;
        this.recentlyButton.ChangeStatus();
        int allCount = filterRusult.isSelectedRecently ? 1 : 0;
        Instance.filterRusult.typeLimitList.ForEach(x => allCount += x.Count);
        ChangeSearchButton.Invoke(true , allCount);
        this.CallBack.Invoke(filterRusult);
    }

    public void FilterButtonFunc(int typeIndex)
    {
        MusicTool.Instance.PlaySound();

        // A second click on the same ID removes it, so these buttons never add a duplicate.
        if (allLimitList.Contains(typeIndex)) //取消選取後區
        {
            allLimitList.Remove(typeIndex);
            // Only material (3xx) and style (5xx) IDs have summary texts; other IDs change only
            // the grouped lists.
            if (typeIndex / 100 == 3)
            {
                ShowSelectText(true, materialSelectText, false, TextContentMeta.GetText(FurnitureClassMeta.Get(typeIndex).name));
            }
            if (typeIndex / 100 == 5)
            {
                ShowSelectText(false, styleSelectText, false, TextContentMeta.GetText(FurnitureClassMeta.Get(typeIndex).name));
            }
        }
        else
        {
            allLimitList.Add(typeIndex);
            if (typeIndex / 100 == 3)
            {
                ShowSelectText(true, materialSelectText, true, TextContentMeta.GetText(FurnitureClassMeta.Get(typeIndex).name));
            }
            if (typeIndex / 100 == 5)
            {
                ShowSelectText(false, styleSelectText, true, TextContentMeta.GetText(FurnitureClassMeta.Get(typeIndex).name));
            }
        }

        // typeLimitList is rebuilt from scratch each time and must hold at least four lists: index
        // 0 takes 2xx IDs, 1 takes 3xx, 2 takes 7xx and 3 takes everything else, style IDs
        // included. Example: [205, 310, 512] becomes [205], [310], [], [512].
        for (int i = 0; i < filterRusult.typeLimitList.Count; i++)
        {
            filterRusult.typeLimitList[i].Clear();
        }

        for (int i = 0; i < allLimitList.Count; i++)
        {
            if (allLimitList[i] / 100 == 2)
            {
                filterRusult.typeLimitList[0].Add(allLimitList[i]);
            }
            else if (allLimitList[i] / 100 == 3)
            {
                filterRusult.typeLimitList[1].Add(allLimitList[i]);
            }
            else if (allLimitList[i] / 100 == 7)
            {
                filterRusult.typeLimitList[2].Add(allLimitList[i]);
            }
            else
            {
                filterRusult.typeLimitList[3].Add(allLimitList[i]);
            }
        }

        // The count sent to the search button is one for the recent flag plus every grouped ID.
        int allCount = filterRusult.isSelectedRecently ? 1 : 0;
        Instance.filterRusult.typeLimitList.ForEach(x => allCount += x.Count);
        ChangeSearchButton.Invoke(true, allCount);
        this.CallBack.Invoke(filterRusult);
    }

    private void ShowSelectText(bool isMaterial, Text useText, bool isAdd, string changeString)
    {
        string firstString = isMaterial ? mateialSelectString : styleSelectString;

        if (isAdd)
        {
            // The first name is added bare and later ones after a comma.
            firstString += firstString.Count() == 0 ? changeString : "," + changeString;
        }
        else
        {
            // Removing ",name" handles a later entry; the second Replace handles the first entry,
            // leaving a leading comma that the check below strips. Example: "A,B" minus "A"
            // becomes ",B", then "B".
            firstString = firstString.Replace("," + changeString, string.Empty);
            firstString = firstString.Replace(changeString, string.Empty);
        }

        if (firstString.Count() > 0 && firstString[0] == ',')
        {
            firstString = firstString.Remove(0, 1);
        }

        if (isMaterial)     mateialSelectString = firstString;
        else                styleSelectString = firstString;

        Font checkFonts = useText.font;
        // Truncates for display only: characters at size 32 are appended until their summed
        // advance passes 1010, then "..." is appended and the loop stops, while the stored string
        // keeps all names. An empty string skips the loop and sets empty text.
        checkFonts.RequestCharactersInTexture(firstString, 32, FontStyle.Normal);
        CharacterInfo characterInfo = new CharacterInfo();
        char[] buttonTextArr = firstString.ToCharArray();

        float checkWidth = 0;
        float maxWidth = 1010;
        StringBuilder sb = new StringBuilder(string.Empty);
        for (int i = 0; i < buttonTextArr.Length; i++)
        {
            char check = buttonTextArr[i];
            checkFonts.GetCharacterInfo(check, out characterInfo, 32);
            checkWidth += characterInfo.advance;
            if (checkWidth > maxWidth)
            {
                useText.text = sb.Append("...").ToString();
                break;
            }
            else
            {
                sb.Append(check);
            }
        }

        // Covers the case where nothing overflowed, so the loop ended without writing the text.
        if (checkWidth <= maxWidth)     useText.text = sb.ToString();
    }

    public void ResetButton()
    {
        MusicTool.Instance.PlaySound();
        // Clears the recent flag and every selection, the 2xx group included.
        filterRusult.isSelectedRecently = false;
        recentlyButton.ChangeStatus();
        for (int i = 0; i < filterRusult.typeLimitList.Count; i++)
        {
            filterRusult.typeLimitList[i].Clear();
        }
        allLimitList.Clear();

        mateialSelectString = string.Empty;
        styleSelectString = string.Empty;
        materialSelectText.text = string.Empty;
        styleSelectText.text = string.Empty;
        int allCount = filterRusult.isSelectedRecently ? 1 : 0;
        Instance.filterRusult.typeLimitList.ForEach(x => allCount += x.Count);

        for (int i = 0; i < allRT.Count; i++)
        {
            // Passing true includes inactive children, so buttons on hidden rows are refreshed
            // too.
            FilterSelectScr[] allChild = allRT[i].GetComponentsInChildren<FilterSelectScr>(true);
            for (int j = 0; j < allChild.Length; j++)
            {
                allChild[j].ChangeStatus();
            }
        }
        // The null checks let this run before InitFilterView has assigned the callbacks.
        if (ChangeSearchButton != null) ChangeSearchButton.Invoke(true , allCount);
        if (CallBack != null)   CallBack.Invoke(filterRusult);
    }

    public void ResetButtonStatus()
    {
        // Refreshes every button's appearance without changing any selection.
        for (int i = 0; i < allRT.Count; i++)
        {
            FilterSelectScr[] allChild = allRT[i].GetComponentsInChildren<FilterSelectScr>(true);
            for (int j = 0; j < allChild.Length; j++)
            {
                allChild[j].ChangeStatus();
            }
        }
    }

    public void FinishButton()
    {
        MusicTool.Instance.PlaySound();
        // Passes false so the search button is told the filter closed, along with the current
        // count.
        childObj.SetActive(false);
        int allCount = filterRusult.isSelectedRecently ? 1 : 0;
        Instance.filterRusult.typeLimitList.ForEach(x => allCount += x.Count);
        ChangeSearchButton.Invoke(false , allCount);

        //reset  more
        mateiralMoreImg.eulerAngles = new Vector3(0, 0, 180f);
        // Both arrows are set to a fixed 180 degrees around z rather than flipped.
        styleMoreImg.eulerAngles = new Vector3(0 , 0, 180f);
        MainUI.Instance.HidePopup(gameObject, null, true, true);
    }

    public void MoreButtonFunc(bool isMaterial)
    {
        MusicTool.Instance.PlaySound();
        if (isMaterial)
        {
            // Each press flips the arrow by 180 degrees and toggles every row from index 2 on;
            // with two or fewer rows the loop does nothing.
            mateiralMoreImg.Rotate(0, 0, 180);
            for (int i = 0; i < materialTransList.Count - 2; i++)
            {
                materialTransList[i + 2].gameObject.SetActive(!materialTransList[i + 2].gameObject.activeSelf);
            }
        }
        else
        {
            styleMoreImg.Rotate(0, 0, 180);
            for (int i = 0; i < styleTransList.Count - 2; i++)
            {
                styleTransList[i + 2].gameObject.SetActive(!styleTransList[i + 2].gameObject.activeSelf);
            }
        }


    }

    private void OnDestroy()
    {
        // Only the registered object clears Instance, so destroying another instance leaves it
        // set.
        if (Instance == this)
        {
            Instance = null;
        }
    }


    /// <summary>
    /// 打開時依據目前所點Button 刷新最適合的過濾介面
    /// 調整回預設值
    /// </summary>
    public void FreshFilterContent(int typeIndex , bool isOpen)
    {
        // Refreshes only when the Select group differs from the loaded one; reopening with the
        // same group keeps earlier selections and texts.
        if (this.typeGroup != FurnitureTypeMeta.Get(typeIndex).Select)      //當與上次group不同時 刷新
        {
            // Starts at index 1, but ResetButton below clears every list, index 0 included.
            for (int i = 1; i < filterRusult.typeLimitList.Count; i++)
            {
                filterRusult.typeLimitList[i].Clear();
            }
            allLimitList.Clear();

            this.typeGroup = FurnitureTypeMeta.Get(typeIndex).Select;

            mateialSelectString = string.Empty;
            styleSelectString = string.Empty;
            materialSelectText.text = string.Empty;
            styleSelectText.text = string.Empty;
            ResetButton();
            int allCount = filterRusult.isSelectedRecently ? 1 : 0;
            filterRusult.typeLimitList.ForEach(x => allCount += x.Count);
            // This call passes isOpen and comes after ResetButton's own call, which always passes
            // true.
            if (ChangeSearchButton != null) ChangeSearchButton.Invoke(isOpen, allCount);

        }
    }

}
