/*
 * A level-prize popup. Init builds and caches the prize entries up to the configured level limit,
 * sorted by level, then after a short real-time delay passes them and the given level to the
 * slider. Instance points at the first live panel and is cleared when that panel is destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class LevelPrizePanelMgr : MonoBehaviour
{
    [SerializeField] LevelPrizeSlider levelPrizeSlider;
    public List<LevelPrizeMeta> saveList;
    int Lv;
    public void Init(int lv = 0)
    {
        Lv = lv;
        // Built only once. Later Init calls reuse the cached list even if the level limit has
        // changed.
        if (saveList == null)
        {
            int lvMax = ConfigMeta.Get(1).LevelLimit;
            saveList = LevelPrizeMeta.GetAll().Where(Current => Current.Levels <= lvMax).OrderBy(Current => Current.Levels).ToList();
        }
        // WaitForSecondsRealtime ignores Time.timeScale, so the delay still ends when the game is
        // paused.
        StartCoroutine(Wait(0.05f, InitLoop));
    }

    void InitLoop()
    {
        levelPrizeSlider.Init(saveList, Lv);
    }

    public void CloseButton()
    {
        MusicTool.Instance.PlaySound();
		MainUI.Instance.HidePopup(this.gameObject, null, true, true);
        levelPrizeSlider.Clean();
    }

    static LevelPrizePanelMgr instance;
    public static LevelPrizePanelMgr Instance
    {
        get { return instance; }
        private set { instance = value; }
    }

    void Awake()
    {
        // A second panel never replaces the first as Instance.
        if (Instance == null) { Instance = this; }
    }

    void OnDestroy()
    {
        if (Instance == this) { Instance = null; }
    }

    IEnumerator Wait(float second, Action callback)
    {
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

}
