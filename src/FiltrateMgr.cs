/*
 * Builds a filter popup where the player toggles furniture class entries, grouped by typeID / 100:
 * group 2 fills the color items, group 3 the materal items and group 5 the style items. The chosen
 * entries are collected in one FiltrateNeed. Init stores the close callback and the optional shop
 * view, sets up the mission condition buttons and, once per instance, creates the items. Items
 * report each toggle back through AddNeed and DelNeed, the only shown code that edits
 * filtrateNeed. SetNeed preselects entries from code, and OnClickClose passes filtrateNeed to the
 * callback and shows a summary hint.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class FiltrateMgr : MonoBehaviour
{
    [SerializeField]
    Text txtNeed1 = null;
    [SerializeField]
    Text txtNeed2 = null;

    [SerializeField]
    GameObject need1Go = null;
    [SerializeField]
    GameObject need2Go = null;
    [SerializeField]
    GameObject finishGo = null;

    [SerializeField]
    RectTransform colorParent = null;
    [SerializeField]
    RectTransform[] materalParents = null;
    [SerializeField]
    RectTransform[] styleParents = null;

    [SerializeField]
    GameObject colorGo = null;
    [SerializeField]
    GameObject textGo = null;
    
    [SerializeField]
    Sprite[] sprColors = null;

    List<ColorItem> colorItems = new List<ColorItem>();
    List<TextItem> materalItems = new List<TextItem>();
    List<TextItem> styleItems = new List<TextItem>();

    /// <summary>
    /// Only assigned here and never replaced, so the callback receiver and SetNeed's caller hold
    /// this same object and see later toggle changes.
    /// </summary>
    FiltrateNeed filtrateNeed = new FiltrateNeed();

    Action<FiltrateNeed> callback = null;
    bool isInit;

    ShopViewCore view;
    MissionMeta mission;

    /// <summary>
    /// True when any need was selected at the end of Init; NeedHint uses it to tell that an earlier
    /// selection was cleared before closing.
    /// </summary>
    bool isNeed;

    public void Init(Action<FiltrateNeed> callback, ShopViewCore view = null)
    {
        this.callback = callback;
        this.view = view;

        // The guide step needs the char at index 2 of thirdGuide to be '0', and the step then
        // writes '2' there, so this branch can fire only once.
        if (view != null && view.missionMeta.MissionId == 19999)
        {
            if (PlayerData.Instance.thirdGuide[2].Equals('0') && PlayerData.Instance.thirdGuide[1].Equals('2') && PlayerData.Instance.guideDate1[11].Equals('0'))
            {
                GuideMgr.Instance.InitSpace(15);
                PlayerData.Instance.thirdGuide = PlayerData.Instance.thirdGuide.Remove(2, 1).Insert(2, "2");
                GuideMgr.Instance.SendPoint(27);
            }
        }

        // InitNeedBtn runs here as well as in InitUI, because InitUI skips its body after the
        // first call and the buttons must still follow the current view.
        InitNeedBtn();

        InitUI();

        // This is computed after InitUI, so it reflects the selection as it stands when the popup
        // opens.
        isNeed = filtrateNeed.colorNeeds.Count > 0 || filtrateNeed.materalNeeds.Count > 0 || filtrateNeed.styleNeeds.Count > 0;
    }

    public void InitUI()
    {
        if (!isInit)
        {
            var isActive = gameObject.activeSelf;
            // A hidden popup is moved offscreen to x 4000 and activated while its items are built
            // and laid out, then hidden again in the coroutine below.
            if (!isActive)
            {
                (transform as RectTransform).anchoredPosition = new Vector2(4000, 0);
                gameObject.SetActive(true);
            }

            // typeID / 100 picks the group, so 214 gives 2 and falls here; orderBy fixes the
            // display order and also which sprColors entry each color item gets.
            var colorMeta = FurnitureClassMeta.GetAll().Where(x => x.typeID / 100 == 2).OrderBy(x => x.orderBy).ToList();
            CreateColorItems(colorMeta);

            var materalMeta = FurnitureClassMeta.GetAll().Where(x => x.typeID / 100 == 3).OrderBy(x => x.orderBy).ToList();
            CreateTextItems(materalMeta, materalParents, textGo, materalItems);

            var styleMeta = FurnitureClassMeta.GetAll().Where(x => x.typeID / 100 == 5).OrderBy(x => x.orderBy).ToList();
            CreateTextItems(styleMeta, styleParents, textGo, styleItems);

            InitNeedBtn();

            isInit = true;

            // After the frame ends, CloseLayout freezes the computed layout. A popup that started
            // hidden is then turned off again with its position set to 0,0.
            StartCoroutine(WaitFrame(() =>
            {
                CloseLayout();
                if (!isActive)
                {
                    gameObject.SetActive(false);
                    (transform as RectTransform).anchoredPosition = new Vector2(0, 0);
                }
            }));
        }
    }

    void InitNeedBtn()
    {
        if (view != null)
        {
            // The buttons are rebuilt only when the view's mission differs from the cached one.
            if (mission == null || mission.MissionId != view.missionMeta.MissionId)
            {
                mission = view.missionMeta;

                // Each condition button shows only when its condition count is above zero, and
                // finishGo always starts hidden.
                need1Go.SetActive(mission.ConditionNum1 > 0);
                need2Go.SetActive(mission.ConditionNum2 > 0);
                finishGo.SetActive(false);

                SetBtnText(txtNeed1, mission.ConditionId1);
                SetBtnText(txtNeed2, mission.ConditionId2);
            }
        }
        else
        {
            mission = null;
            need1Go.SetActive(false);
            need2Go.SetActive(false);
            finishGo.SetActive(false);
        }
    }

    void SetBtnText(Text text, int[] conditionId)
    {
        text.text = string.Empty;
        var index = 0;
        foreach (var condition in conditionId)
        {
            // Zero entries and entries in hundreds group 6 add no text; the names of the rest are
            // joined with single spaces.
            if (condition / 100 != 6 && condition != 0)
            {
                text.text += (index > 0 ? " " : string.Empty) + TextContentMeta.GetText(FurnitureClassMeta.Get(condition).name);
            }
            index++;
        }
    }

    public FiltrateNeed SetNeed(int[] needs, ShopViewCore view)
    {
        // Passing a null callback means a close after SetNeed reports to no one.
        Init(null, view);

        // Clears earlier toggles before the given needs are applied.
        Reset();

        foreach (var need in needs)
        {
            // Each need turns on the first item with the same typeID; values outside groups 2, 3
            // and 5, or with no matching item, are ignored.
            switch (need / 100)
            {
                case 2:
                    foreach (var colorItem in colorItems)
                    {
                        if (colorItem.SetToggleOn(need))
                        {
                            break;
                        }
                    }
                    break;
                case 3:
                    foreach (var item in materalItems)
                    {
                        if (item.SetToggleOn(need))
                        {
                            break;
                        }
                    }
                    break;
                case 5:
                    foreach (var item in styleItems)
                    {
                        if (item.SetToggleOn(need))
                        {
                            break;
                        }
                    }
                    break;
            }
        }

        return filtrateNeed;
    }

    void CreateColorItems(List<FurnitureClassMeta> colorMeta)
    {
        // sprColors is read with the same index, so it must hold at least as many sprites as there
        // are color entries.
        for (var index = 0; index < colorMeta.Count; index++)
        {
            var item = Instantiate(colorGo, colorParent).GetComponent<ColorItem>();
            item.Init(colorMeta[index].typeID, sprColors[index], AddNeed, DelNeed);
            colorItems.Add(item);
        }
    }

    void CreateTextItems(List<FurnitureClassMeta> textMeta, RectTransform[] parents, GameObject itemGo, List<TextItem> itemList)
    {
        var length = 0f;
        var index = 0;
        for (var i = 0; i < textMeta.Count; i++)
        {
            var textItem = Instantiate(this.textGo, parents[index]).GetComponent<RectTransform>();
            var textGo = textItem.GetComponent<TextItem>();
            var str = TextContentMeta.GetText(textMeta[i].name);
            textGo.Init(textMeta[i].typeID, str, AddNeed, DelNeed);
            itemList.Add(textGo);
            var btnLength = textGo.BtnLength;
            // An item that would bring the row to 1660 or more moves to the next parent row, so
            // parents must have enough rows for all items. With widths of 500 each, length goes 0,
            // 520, 1040, 1560; the fourth item sees 2060 and starts row 1 with length 500.
            if (length + btnLength >= 1660)
            {
                index++;
                textItem.parent = parents[index];
                length = btnLength;
            }
            else
            {
                // The 20 counts the gap after each item within a row.
                length += btnLength + 20;
            }
        }
    }

    void CloseLayout()
    {
        // Each group is rebuilt once at its computed size and then disabled, so its children keep
        // the positions just computed; the items' LayoutElements are disabled as well.
        LayoutRebuilder.ForceRebuildLayoutImmediate(colorParent);
        colorParent.GetComponent<GridLayoutGroup>().enabled = false;

        for (var i = 0; i < materalParents.Length; i++)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(materalParents[i]);
            materalParents[i].GetComponent<HorizontalLayoutGroup>().enabled = false;
        }

        for (var i = 0; i < styleParents.Length; i++)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(styleParents[i]);
            styleParents[i].GetComponent<HorizontalLayoutGroup>().enabled = false;
        }

        for (var i = 0; i < materalItems.Count; i++)
        {
            materalItems[i].CloseLayout();
        }

        for (var i = 0; i < styleItems.Count; i++)
        {
            styleItems[i].CloseLayout();
        }
    }

    IEnumerator WaitFrame(Action callback)
    {
        // Waits until the end of the current frame, after this frame's UI layout has run.
        yield return new WaitForEndOfFrame();
        callback();
    }

    void AddNeed(int need)
    {
        // Routes the need by hundreds group. List.Add keeps duplicates, and values from other
        // groups are dropped.
        switch (need / 100)
        {
            case 2:
                filtrateNeed.colorNeeds.Add(need);
                break;
            case 3:
                filtrateNeed.materalNeeds.Add(need);
                break;
            case 5:
                filtrateNeed.styleNeeds.Add(need);
                break;
        }
    }

    void DelNeed(int need)
    {
        // Remove deletes only the first matching value and does nothing when the value is absent.
        switch (need / 100)
        {
            case 2:
                filtrateNeed.colorNeeds.Remove(need);
                break;
            case 3:
                filtrateNeed.materalNeeds.Remove(need);
                break;
            case 5:
                filtrateNeed.styleNeeds.Remove(need);
                break;
        }
    }

    public void Reset()
    {
        // Turns off the item toggles; filtrateNeed itself changes only through the item callbacks,
        // not here.
        foreach (var color in colorItems)
        {
            color.Reset();
        }

        foreach (var material in materalItems)
        {
            material.Reset();
        }

        foreach (var style in styleItems)
        {
            style.Reset();
        }
    }

    public void OnClickNeed1()
    {
        // Hides this popup before handing over to the view, which must be non-null here.
        MainUI.Instance.HidePopup(gameObject, null, true, false);
        view.OnClickNeed1();
    }

    public void OnClickNeed2()
    {
        MainUI.Instance.HidePopup(gameObject, null, true, false);
        view.OnClickNeed2();
    }

    public void OnClickReset()
    {
        MusicTool.Instance.PlaySound();
        Reset();
    }

    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePopup(gameObject, null, true, false);
        // callback is null after SetNeed, so only a popup opened through Init with a callback
        // reports back.
        if (callback != null)
        {
            callback(filtrateNeed);
        }
        NeedHint();
    }

    void NeedHint()
    {
        var isHint = filtrateNeed.colorNeeds.Count > 0 || filtrateNeed.materalNeeds.Count > 0 || filtrateNeed.styleNeeds.Count > 0;
        if (isHint)
        {
            var strHint = string.Empty;
            var length = 0;

            var allNeed = new List<int>();
            allNeed.AddRange(filtrateNeed.colorNeeds);
            allNeed.AddRange(filtrateNeed.materalNeeds);
            allNeed.AddRange(filtrateNeed.styleNeeds);

            // Lists at most three names joined by commas and appends "..." when there are more.
            // With needs A,B,C,D,E the loop stops at length 4 with "A,B,C...".
            while (length < 4 && length < allNeed.Count)
            {
                if (length < 3)
                {
                    strHint += (length > 0 ? "," : string.Empty) + TextContentMeta.GetText(FurnitureClassMeta.Get(allNeed[length]).name);
                }
                else
                {
                    strHint += "...";
                }
                length++;
            }
            // The joined names are passed as the format argument of text 14022.
            strHint = string.Format(TextContentMeta.GetText(14022), strHint);
            GuideMgr.Instance.LightHint(strHint);
        }
        else if (isNeed)
        {
            // Reached when needs existed as Init ran but all were cleared before closing.
            GuideMgr.Instance.LightHint(14023);
        }
    }
}
