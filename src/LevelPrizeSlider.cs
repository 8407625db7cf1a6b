/*
 * Shows LevelPrizeMeta rows in a UILoopPlus scroll list and starts a scroll toward the row for
 * level Lv. Init resets content to the top and takes the row height from the prefab's
 * LayoutElement before handing the list to InitUILoop. The base class calls CreateCellFunc to
 * build or reuse rows and CleanCellFunc to clear them, and BaseUpdate runs each frame.
 */
using System.Collections.Generic;
using UnityEngine;
using XLua;
using UnityEngine.UI;

[Hotfix]
[ReflectionUse]
public class LevelPrizeSlider : UILoopPlus<LevelPrizeMeta>
{
    [SerializeField]
    private GameObject prizeRectPrefab;
    [SerializeField]
    private RectTransform content;
    private float cellHeight;

    private List<LevelPrizeMeta> saveList;

    private int Lv;
    public void Init(List<LevelPrizeMeta> saveList,int Lv = 0)
    {
        this.saveList = saveList;
        this.Lv = Lv;
        content.anchoredPosition = new Vector2(content.anchoredPosition.x, 0);
        cellHeight = prizeRectPrefab.GetComponent<LayoutElement>().preferredHeight;

        InitUILoop(saveList);

        SlidePosition();
    }

    private void SlidePosition()
    {
        RollTime = 0.7f;

        if (Lv > 1)
        {
            // Lv 3 with cellHeight 100 gives 200, two rows down; Lv 0 or 1 does not scroll.
            float position = (Lv - 1) * cellHeight;
            SpeedinessStart(position);
        }
    }

    // Update is called once per frame
    void Update()
    {
        BaseUpdate();
    }
    protected override RectTransform CreateCellFunc(LevelPrizeMeta CellData, RectTransform ParentRt, RectTransform LowCellRt)
    {
        RectTransform rect2;


        // A row handed back in LowCellRt is reparented and refilled instead of a new prefab copy
        // being made.
        if (LowCellRt == null)
            rect2 = Object.Instantiate(prizeRectPrefab, content).GetComponent<RectTransform>();
        else
        {
            rect2 = LowCellRt;
            rect2.SetParent(content);
        }

        rect2.GetComponent<LevelPrizeRectScr>().Init(CellData);
        return rect2;
    }

    /// <summary>
    /// Destroys every child of content; ParentRt is not used.
    /// </summary>
    protected override void CleanCellFunc(RectTransform ParentRt)
    {
        List<GameObject> list = new List<GameObject>();

        foreach (RectTransform t in content)
        {
            list.Add(t.gameObject);
        }

        for (int i = 0; i < list.Count; i++)
        {
            Destroy(list[i]);
        }
    }

    protected override void AddCellFunc(List<LevelPrizeMeta> CellList)
    {
    }
    public void Clean()
    {
        saveList = null;
        CleanCell();
    }
}
