using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// One pass level: its number, the points it needs, and the state of its free and premium rewards.
/// </summary>
[Hotfix]
[ReflectionUse]
public class PassLevelCell : MonoBehaviour
{
    [SerializeField]
    private Text txtLevel;
    [SerializeField]
    private Text txtPoint;
    [SerializeField]
    private GameObject lockGo;
    [SerializeField]
    private GameObject freeDoneGo;
    [SerializeField]
    private GameObject highDoneGo;
    [SerializeField]
    private GameObject highLockGo;

    public void Init(PassLevelMeta meta, PassInfoBack info, int level)
    {
        int lv = meta.LevelID % 1000;
        txtLevel.text = lv.ToString();
        txtPoint.text = meta.Point.ToString("N0");
        lockGo.SetActive(lv > level);
        freeDoneGo.SetActive(IsDone(info.state1, lv));
        highDoneGo.SetActive(IsDone(info.state2, lv));
        highLockGo.SetActive(!info.unlock);
    }

    // The state lists hold one entry a level, level 1 first; nonzero means claimed.
    private bool IsDone(List<int> states, int lv)
    {
        return states != null && lv <= states.Count && states[lv - 1] != 0;
    }
}
