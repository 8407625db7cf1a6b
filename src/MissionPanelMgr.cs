/*
 * Builds the list of missions for the mission panel, hands it to the MissionSlider, and closes the
 * panel. Init takes one of two paths. A player with fewer than three works, who also lacks the
 * guide state checked below, sees two fixed missions. Everyone else gets the day's mission list
 * from the index keyed by the server date, plus up to three follow-on ids, sorted and filtered by
 * level. The slider is cleaned before each new list and after the panel hides.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DG.Tweening;
using System.Linq;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class MissionPanelMgr : MonoBehaviour
{
    [SerializeField]
    private MissionSlider missionSlider;

    public void Init()
    {
        RemoteTextureManager.Instance.CancelVip();

        List<MissionMeta> beansMission = new List<MissionMeta>();

        // The characters at index 2 and 11 of guideDate1 must both be '2'. Otherwise the branch
        // below runs, and it only differs when the player has fewer than three works.
        if (PlayerData.Instance.guideDate1[2].Equals('2') && PlayerData.Instance.guideDate1[11].Equals('2'))
        {
            //今日任务
            DateTime st = NetWork.Instance.SystemTime;
            // The server time, not the device clock, is formatted as an eight-digit year-month-day
            // number and used as the index key.
            int key = int.Parse(st.ToString("yyyyMMdd"));
            // Ids are sorted ascending before lookup, so the last entry holds the highest id of
            // the day. An empty list adds no bonus missions.
            beansMission = MissionIndexMeta.Get(key).Design.Where(x => MissionMeta.Get(x).IsMissionNow())
                .OrderBy(x => x).Select(MissionMeta.Get).ToList();

            //额外任务
            int lastToady = beansMission.Count > 0 ? beansMission[beansMission.Count - 1].MissionId : 0;
            beansMission = beansMission.OrderBy(x => x.GetMissionTimeRemaining()).ToList();
            // LINQ OrderBy is stable, so this sort groups by type category (Type 1, then above
            // 100, then 4, then the rest) and keeps the time-remaining order inside each group.
            // For example, Type 150 sorts before Type 4.
            beansMission = beansMission.OrderBy(x =>
              x.Type == 1 ? 0 :
              x.Type > 100 ? 1 :
              x.Type == 4 ? 2 :
              3).ToList();
            // Extras are the three ids after the day's highest id: a highest id of 5003 adds 5004,
            // 5005 and 5006. With an empty day list lastToady is 0 and nothing is added. Extras go
            // after the sorted missions.
            for (int rep = 1; lastToady > 0 && rep <= 3; rep++)
            {
                beansMission.Add(MissionMeta.Get(lastToady + rep));
            }
            // false sorts before true, so unfinished missions move to the front and each part
            // keeps its previous order.
            beansMission = beansMission.OrderBy(x => PlayerData.Instance.MissionFinish(x.MissionId)).ToList();
            //剔除不符合等级的额外任务
            var playerLv = LevelPrizeMeta.GetLv(PlayerData.Instance.Exp);
            // Any mission whose Limit[0] is above the level derived from the player's experience
            // is dropped, extras included, after all sorting.
            beansMission.RemoveAll(x => x.Limit[0] > playerLv);
        }
        else
        {

            if (PlayerData.Instance.GetWorksCount() < 3)
            {
                // A player with fewer than three works sees only these two fixed missions,
                // unfinished first.
                beansMission.Add(MissionMeta.Get(10000));
                beansMission.Add(MissionMeta.Get(19999));
                beansMission = beansMission.OrderBy(x => PlayerData.Instance.MissionFinish(x.MissionId)).ToList();
            }
            else
            {
                //今日任务
                DateTime st = NetWork.Instance.SystemTime;
                int key = int.Parse(st.ToString("yyyyMMdd"));
                // Same steps as the guided branch above.
                beansMission = MissionIndexMeta.Get(key).Design.Where(x => MissionMeta.Get(x).IsMissionNow())
                    .OrderBy(x => x).Select(MissionMeta.Get).ToList();

                //额外任务
                int lastToady = beansMission.Count > 0 ? beansMission[beansMission.Count - 1].MissionId : 0;//额外任务的开始值
                beansMission = beansMission.OrderBy(x => x.GetMissionTimeRemaining()).ToList();
                beansMission = beansMission.OrderBy(x =>
                  x.Type == 1 ? 0 :
                  x.Type > 100 ? 1 :
                  x.Type == 4 ? 2 :
                  3).ToList();
                for (int rep = 1; lastToady > 0 && rep <= 3; rep++)
                {
                    beansMission.Add(MissionMeta.Get(lastToady + rep));
                }
                beansMission = beansMission.OrderBy(x => PlayerData.Instance.MissionFinish(x.MissionId)).ToList();
                //剔除不符合等级的额外任务
                var playerLv = LevelPrizeMeta.GetLv(PlayerData.Instance.Exp);
                beansMission.RemoveAll(x => x.Limit[0] > playerLv);

            }
        }

        // Clean destroys the previous cells and page markers and drops the page list, so
        // InitSlider starts from an empty slider.
        missionSlider.Clean();
        missionSlider.InitSlider(beansMission, beansMission.Count);
    }

    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        var mgr = MainUI.Instance.GetFullPanel<GameLevelMgr>();
        // The level panel is reloaded and shown only when it exists but is inactive. In that case
        // hiding this panel waits for the work-list callback, so both panels swap together.
        if (mgr != null && !mgr.gameObject.activeSelf)
        {
            DataCache.Instance.LoadWorkList(PlayerData.Instance.UserId, (beans) =>
               {
                   MainUI.Instance.HideFullPanel(gameObject, GetType(), true, () => { missionSlider.Clean(); });
                   var panel = MainUI.Instance.ShowFullPanel<GameLevelMgr>(false, true);
                   panel.Init(beans);
               }, 1, false);
        }
        else
        {
            MainUI.Instance.HideFullPanel(gameObject, GetType(), true, () => { missionSlider.Clean(); });
        }
        // Runs on every close, without waiting for the work-list callback.
        ScrewImageCtrl.instance.EnterWorksPage(ScrewImageCtrl.FROM_TASKLIST);  
    }

    public void Clean()
    {
        missionSlider.Clean();
    }

    private void OnDisable()
    {
        // The null check skips cancelling when no manager instance exists, for example during
        // scene teardown.
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(this.gameObject);
        }
    }
}
