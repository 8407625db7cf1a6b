using System.Collections.Generic;
using UnityEngine;
using XLua;

/// <summary>
/// The pass's level list on the recycling scroll list: one PassLevelCell a level.
/// </summary>
[Hotfix]
[ReflectionUse]
public class PassLevelLoop : UILoopPass<PassLevelMeta>
{
    [SerializeField]
    private PassLevelCell cell;

    private PassInfoBack info;
    private int level;

    public PassLevelLoop()
    {
        // Inspector defaults: one row, ten cells pooled.
        RowNum = 1;
        ColumnNum = 10;
    }

    public void Init(List<PassLevelMeta> levels, PassInfoBack info, int level)
    {
        this.info = info;
        this.level = level;
        cell.gameObject.SetActive(false);
        CleanCell();
        InitUILoop(levels);
    }

    protected override RectTransform CreateCellFunc(PassLevelMeta data, RectTransform parentRt, RectTransform lowCellRt)
    {
        PassLevelCell item = lowCellRt != null ? lowCellRt.GetComponent<PassLevelCell>() : Instantiate(cell, parentRt);
        item.gameObject.SetActive(true);
        item.Init(data, info, level);
        return item.transform as RectTransform;
    }

    protected override void CleanCellFunc(RectTransform parentRt)
    {
        foreach (PassLevelCell item in parentRt.GetComponentsInChildren<PassLevelCell>(true))
        {
            Destroy(item.gameObject);
        }
    }

    // Every level is given at once, so there is nothing more to add.
    protected override void AddCellFunc(List<PassLevelMeta> cellList)
    {
    }

    private void Update()
    {
        BaseUpdate();
    }
}
