/*
 * Drives the works page screen: Init sizes the layout, clears the slider and builds pages from the
 * given beans or from a cached load, then sets scrolling and a guide step. Beans are spread over
 * pages of six from the highest page down, and beans that cannot fill a page go to the slider for
 * later batches. SetHideWorks and SetAnim store state that PlayAnim hands to a SubmitAnim by
 * passing it this manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;
using XLua;

[Hotfix]
[ReflectionUse]
public class GameLevelMgr : MonoBehaviour
{
    public ScrollRect scrollRect;
    public GameLevelSlider gameLevelSlider;

    [SerializeField]
    LayoutElement topCube, bottomCube;

    [HideInInspector] public GameObject hideGo;
    [HideInInspector] public Vector2 pos;
    [HideInInspector]public float scale;
    [HideInInspector] public int missionId = 0;
    [HideInInspector] public Action<Action> callback;

    public void Init(IEnumerable<Feed1Bean> beans = null)
    {
        // InitUI may finish later when the data loads, so the scroll and guide checks below use
        // the works count, not the built pages.
        InitUI(beans);
        //只有一个作品时 无法滚动
        if (PlayerData.Instance.GetWorksCount() == 1) { scrollRect.horizontal = false; }
        else scrollRect.horizontal = true;

        //新手引导  提示出来作品时点击
        if (PlayerData.Instance.GetWorksCount() == 2 && PlayerData.Instance.guideDate1[8] != '2')
        {
            // Marks character 8 of the guide string done, then stores and persists it per user
            // before showing the guide, so the guide fires once.
            var str = PlayerData.Instance.guideDate1.Remove(8, 1).Insert(8, "2");
            PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(str, 1);
            PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
            GuideMgr.Instance.InitFullScreenType(0, false, new List<int> { 20153 });
        }
    }

    public void SetHideWorks(GameObject hideGo)
    {
        this.hideGo = hideGo; 
    }

    public void SetAnim(Vector2 pos, float scale)
    {
        this.pos = pos;
        this.scale = scale;
    }

    public void PlayAnim(int missionId, Action<Action> callback)
    {
        this.missionId = missionId;
        this.callback = callback;
        MainUI.Instance.ShowAnimTop<SubmitAnim>().Init(this);
    }


    public void InitUI(IEnumerable<Feed1Bean> beans)
    {
        topCube.preferredHeight = RateAdaptation.Instance.GameHeight;
        bottomCube.preferredHeight = RateAdaptation.Instance.GameHeight;
        // The slider moves by one screen width.
        gameLevelSlider.sliderDistance = RateAdaptation.Instance.GameWidth;

        gameLevelSlider.Clean();
        if (beans != null)
            InitData(beans);
        else
            DataCache.Instance.LoadWorkList(PlayerData.Instance.UserId, InitData,worksType:1);
    }
    void InitData(IEnumerable<Feed1Bean> beans)
    {
        int count = PlayerData.Instance.GetWorksCount();
        // The page count always adds one page, e.g. 13 works give 3 pages and 12 works also give
        // 3, the last one empty.
        int num = count/6+1;
        var list = MissionMeta.GetAll()
            .OrderBy((meta) => meta.By)
            .Take(num*6)
            .ToList();
        var ieBeans = beans.ToList();
        List<GameLevelData> dataList = new List<GameLevelData>();
        for (int i = num - 1; i >= 0; i--)
        {
            // With more than one page, a page is built only while at least six loaded beans
            // remain; the rest wait in the slider for the next batch.
            if (num != 1 && ieBeans.Count < 6) break;
            GameLevelData gameLevelData = new GameLevelData();
            gameLevelData.num = i;
            for (int j = 5; j >= 0; j--)
            {
                // Fills slots from 5 down to 0 and skips positions past the works count, e.g. with
                // 13 works page 2 gets only slot 0.
                if (i*6+j+1<=count && ieBeans.Count >0)
                {
                    gameLevelData.beans[j] = ieBeans[0];
                    ieBeans.RemoveAt(0);
                }
            }
            dataList.Add(gameLevelData);
        }
        // Leftover beans are kept so AddCellFunc can complete their page with the next batch.
        gameLevelSlider.SetRemainingFeeds(ieBeans);
        gameLevelSlider.InitSlider(dataList, num);
    }

    public void OnClickBack()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HideFullPanel(this.gameObject, this.GetType(), true);

        // Runs before character 4 is set below, so it reacts to the guide state from before this
        // click.
        if (PlayerData.Instance.GetWorksCount()>=5 && PlayerData.Instance.guideDate1[5] != '2' && PlayerData.Instance.guideDate1[4] == '2')
        {
            GuideMgr.Instance.InitSpace(10);
        }

        if (PlayerData.Instance.guideDate1[4] != '2' && PlayerData.Instance.GetWorksCount() >= 3)
        {
            var str = PlayerData.Instance.guideDate1.Remove(4, 1).Insert(4, "2");
            PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(str, 1);
            PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
            GuideMgr.Instance.SendMessage();
            GuideMgr.Instance.DailyModel();
            // Reports the updated guide string; the reply is ignored.
            NetWork.Instance.NetWortRequest("info_guide",
                JsonUtility.ToJson(new NormalInfoSend {value = 98, msg = PlayerData.Instance.guideDate.ToString()}),
                (x) => { });
        }

        MainUI.Instance.firstUIMgr.FreshGuideHand(false);
    }
    public void OnClickHelp()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowFaq(FAQMeta.PageType.WORK_COMMIT);
    }

    public void OnClickLeft()
    {
        MusicTool.Instance.PlaySound();
        gameLevelSlider.MoveNext(0.4f);
    }
    public void OnClickRight()
    {
        MusicTool.Instance.PlaySound();
        gameLevelSlider.MovePrevious(0.4f);
    }

    private void OnDisable()
    {
        // Cancels texture downloads tied to this object and is skipped when no manager exists.
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(this.gameObject);
        }
    }
}
