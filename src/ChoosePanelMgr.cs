/*
 * Builds and drives a mission-picking panel. Init resets the list position, then takes up to six
 * of today's open missions plus the three ids after the last of them, and orders them by their
 * finish value. It then chooses a hint mission and fills or reuses cells under parentRt, selecting
 * one cell. RefreshPanel stores curMission and finishId, which OnClickScene1 and OnClickScene2
 * read, so it must run before those handlers; it also shows one or two scene previews and fills
 * the reward texts. Remote textures are queued under this GameObject and cancelled on each refresh
 * and in OnDisable, while Update keeps missionHandGo over the hint cell.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using XLua;

/// <summary>
/// 选择建造面板逻辑
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class ChoosePanelMgr : MonoBehaviour
{
    public RawImage rawScene1;                          // 场景1图片
    public RawImage rawScene2;                          // 场景2图片
    public Image imgScene1;                             // 场景1装修类型图标
    public Image imgScene2;                             // 场景2装修类型图标
    public Text txtScene1;                              // 场景1装修类型文本
    public Text txtScene2;                              // 场景2装修类型文本
    public Text txtTitle;                               // 攻略标题
    public Text txtInfo;                                // 攻略内容
    public Text txtHeart;                               // 心数奖励文本
    public Text txtGold;                                // 金币奖励文本
    public Text txtDiamond;                             // 钻石奖励文本
    public RawImage[] rawStarPhoto;                     // 星级奖励家具图片
    public Image[] imgStarIcon;                         // 星级奖励图标
    public Text[] txtStarName;                          // 星级奖励名字
    public Text[] txtStarPirce;                         // 星级奖励价格
    public Sprite[] sprType;                            // 装修类型图片
    public Texture texDiam;                             // 钻石加载成功图
    public Texture texCash;                             // 金币加载成功图
    public Sprite sprDiam;                              // 钻石提示图
    public Sprite sprCash;                              // 金币提示图
    public GameObject loadingGo1;                       // 加载提示
    public GameObject loadingGo2;                       // 加载提示
    public GameObject lableGo1;                         // 已装饰标识
    public GameObject lableGo2;                         // 已装饰标识
    public GameObject btn1Go;                           // 场景1按钮
    public GameObject btnFinish1Go;                     // 场景1已完成按钮
    public GameObject btn2Go;                           // 场景2按钮
    public GameObject btnFinish2Go;                     // 场景2已完成按钮
    public GameObject sceneGo1;                         // 场景1预设
    public GameObject sceneGo2;                         // 场景2预设
    public GameObject sceneInfoGo;                      // 攻略预设
    public GameObject infoGo;                           // 攻略 T3.1
    public GameObject cellGo;                           // 选择cell
    public GameObject diamPrizeGo;                      // 钻石奖励
    public GameObject cashPrizeGo;                      // 金币奖励
    public RectTransform parentRt;                      // cell父节点
    public ToggleGroup togGroup;                        // toggle组件
    public GameObject hand1Go;                          // 手指1
    public GameObject hand2Go;                          // 手指2
    public GameObject missionHandGo;                    // 选中新开活动后手指3.5.0

    private List<MissionMeta> missionList;              // 关卡列表
    /// <summary>
    /// Assigned during the cell build; Update reads it each frame to place missionHandGo.
    /// </summary>
    private MissionCell hintCell;                       // 关卡提示1
    private MissionMeta curMission;                     // 当前关卡
    /// <summary>
    /// Set by RefreshList and read once by InitMissionCell to choose which cell to select;
    /// InitMissionCell then sets it back to null.
    /// </summary>
    private MissionMeta refMission;                     // 需细化关卡
    private TypeIconMeta curType1;                      // 当前类型
    private TypeIconMeta curType2;                      // 当前类型
    /// <summary>
    /// The MissionFinish value of curMission; 0 enables the scene buttons, and any other value
    /// blocks entry and is compared with each scene's MissionId.
    /// </summary>
    private int finishId;                               // 当前关卡完成ID

    /// <summary>
    /// 关卡提示
    /// </summary>
    public int HintId { get; private set; }

    /// <summary>
    /// 初始化
    /// </summary>
    public void Init()
    {
        // Keeps x and sets the cell container's vertical anchored position to 0, so each Init
        // starts the list from the same position.
        parentRt.anchoredPosition = new Vector2(parentRt.anchoredPosition.x, 0);
        InitMissionList();
    }

    /// <summary>
    /// 初始化关卡列表
    /// </summary>
    private void InitMissionList()
    {
        // The NetWork system time is formatted as an eight-digit year-month-day integer, which is
        // the key for the day's mission index.
        int dt = int.Parse(NetWork.Instance.SystemTime.ToString("yyyyMMdd"));
        // Keeps the design ids whose mission is open now, sorts them ascending, maps them to
        // MissionMeta and keeps the first six; the next line reads the last element, so at least
        // one mission must be open.
        missionList = MissionIndexMeta.Get(dt).Design.Where(x => MissionMeta.Get(x).IsMissionNow()).OrderBy(x => x).Select(MissionMeta.Get).Take(6).ToList();
        // Uses the last open mission found for today, which is the sixth when at least six are
        // open.
        int maxId = missionList[missionList.Count - 1].MissionId;
        for(int i = 1; i <= 3; i++)
        {
            // Appends the three ids right after the last listed mission, e.g. a last id of 2045
            // adds 2046, 2047 and 2048, whether or not they are open today.
            missionList.Add(MissionMeta.Get(maxId + i));
        }
        // OrderBy is stable, so missions with equal MissionFinish values keep their id order;
        // those with 0 come before those with larger values.
        missionList = missionList.OrderBy(x => PlayerData.Instance.MissionFinish(x.MissionId)).ToList();
        // Must run before InitMissionCell, which compares each mission with HintId.
        FindHintMission();
        InitMissionCell();
    }

    /// <summary>
    /// 初始化cell
    /// </summary>
    private void InitMissionCell()
    {
        // current is the first open mission. common is the first open, unfinished two-scene
        // mission whose Prize is not 10000, and hint is the same but with Prize 10000. extra is
        // the cell of refMission, and the priority is extra, then common, then hint, then current.
        MissionCell current = null, common = null, hint = null, extra = null;
        int childCount = parentRt.childCount;
        GameObject cellObj = null;
        for(int i = 0; i < missionList.Count; i++)
        {
            // Existing children are reused by index and new cells are instantiated only past
            // childCount; children beyond missionList.Count are not touched.
            if(i < childCount)
            {
                cellObj = parentRt.GetChild(i).gameObject;
            }
            else
            {
                cellObj = Instantiate(cellGo, parentRt);
            }
            MissionCell cell = cellObj.GetComponent<MissionCell>();
            // Passing togGroup makes the cells exclusive toggles, and passing this gives each cell
            // a reference to the panel.
            cell.Init(missionList[i], togGroup, this);            
            if(missionList[i].MissionId == HintId)
            {
                hintCell = cell;
            }
            if(current == null && missionList[i].IsMissionNow())
            {
                current = cell;
            }
            if(common == null && missionList[i].IsMissionNow() && PlayerData.Instance.MissionFinish(missionList[i].MissionId) == 0 && missionList[i].Scene.Length > 1 && missionList[i].Prize != 10000)
            {
                common = cell;
            }
            if(hint == null && missionList[i].IsMissionNow() && PlayerData.Instance.MissionFinish(missionList[i].MissionId) == 0 && missionList[i].Scene.Length > 1 && missionList[i].Prize == 10000)
            {
                hint = cell;
            }
            if(extra == null && refMission != null && refMission.MissionId == missionList[i].MissionId)
            {
                extra = cell;
            }
        }
        // Cleared here so a later Init without RefreshList falls back to the usual priority.
        refMission = null;
        if(extra != null)
        {
            current = extra;
        }
        else if(common != null)
        {
            current = common;
        }
        else if(hint != null)
        {
            current = hint;
        }
        // The first six entries passed IsMissionNow when the list was built, so current is
        // normally set here.
        current.OnClickToggle(true);
    }

    /// <summary>
    /// 查找需要显示提示的关卡
    /// </summary>
    private void FindHintMission()
    {
        HintId = 0;
        // Hints are sought only when the works count is from 2 to 11 inclusive.
        if (PlayerData.Instance.GetWorksCount() >= 12 || PlayerData.Instance.GetWorksCount() < 2) return;
        // Only open, unfinished missions qualify, kept in missionList order.
        List<MissionMeta> missions = missionList.Where(x => x.IsMissionNow() && PlayerData.Instance.MissionFinish(x.MissionId) == 0).ToList();
        // Each type appears twice. Even i requires two scenes and odd i requires one, so i = 0
        // looks for a two-scene "r11" mission and i = 3 for a one-scene "r12" mission; the first
        // match wins.
        string[] types = new string[] { "r11", "r11", "r12", "r12", "r02", "r02", "r03", "r03" };
        MissionMeta mission = null;
        for(int i = 0; i < types.Length; i++)
        {
            mission = missions.Find(x => x.Scene.Length == (2 - i % 2) && IsHint(x, types[i]));
            if(mission != null)
            {
                HintId = mission.MissionId;
                break;
            }
        }
    }

    /// <summary>
    /// 是否提示过
    /// </summary>
    /// <param name="meta"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    private bool IsHint(MissionMeta meta, string type)
    {
        bool isHint = false;
        foreach(int t in meta.Scene)
        {
            // Compares the first three characters of the scene's MissionScene, which must be at
            // least three long, and counts a scene only if GuideMgr reports that type id as not
            // done yet.
            if(TypeIconMeta.Get(t).MissionScene.Substring(0, 3) == type && !GuideMgr.Instance.IsDidType(t))
            {
                isHint = true;
                break;
            }
        }
        return isHint;
    }

    /// <summary>
    /// 刷新cell
    /// </summary>
    /// <param name="mission"></param>
    public void RefreshList(MissionMeta mission)
    {
        // The mission is remembered so that the rebuilt list selects its cell again.
        refMission = mission;
        InitMissionList();
    }

    /// <summary>
    /// 刷新面板
    /// </summary>
    /// <param name="mission"></param>
    public void RefreshPanel(MissionMeta mission)
    {
        curMission = mission;
        finishId = PlayerData.Instance.MissionFinish(mission.MissionId);
        // Drops texture tasks still queued under this GameObject before the new mission queues its
        // own.
        RemoteTextureManager.Instance.CancelTask(this.gameObject);
        // There are three layouts: one scene alone, one scene with guide text from info, or two
        // scenes. The two-scene layout reads Scene[1] and shows infoGo only while the mission is
        // unfinished.
        if (mission.Scene.Length == 1 && mission.info == 0)
        {
            infoGo.SetActive(false);
            sceneGo1.SetActive(true);
            sceneGo2.SetActive(false);
            sceneInfoGo.SetActive(false);
            RefreshScene1(mission.Scene[0]);
        }
        else if (mission.Scene.Length == 1 && mission.info != 0)
        {
            infoGo.SetActive(false);
            sceneGo1.SetActive(true);
            sceneGo2.SetActive(false);
            sceneInfoGo.SetActive(true);
            RefreshScene1(mission.Scene[0]);
            RefreshSceneInfo(mission.info);
        }
        else
        {
            infoGo.SetActive(finishId == 0);
            sceneGo1.SetActive(true);
            sceneGo2.SetActive(true);
            sceneInfoGo.SetActive(false);
            RefreshScene1(mission.Scene[0]);
            RefreshScene2(mission.Scene[1]);
        }
        RefreshHand(mission);
        RefreshPieze();
        // Star slot 0 uses Prize1 and Prize2[0], and slot 1 uses Prize3 and Prize4[0]; Prize2 and
        // Prize4 need an element even when the prize id is used.
        RefreshStarPrize(mission.Prize1, mission.Prize2[0], 0);
        RefreshStarPrize(mission.Prize3, mission.Prize4[0], 1);
    }

    /// <summary>
    /// 刷新手指
    /// </summary>
    /// <param name="mission"></param>
    private void RefreshHand(MissionMeta mission)
    {
        missionHandGo.SetActive(false);
        // When a hint mission exists but another one is shown, this pointer is enabled, and Update
        // moves it onto the hint cell.
        if (HintId > 0 && mission.MissionId != HintId)
        {
            missionHandGo.SetActive(true);
        }
        hand1Go.SetActive(false);
        hand2Go.SetActive(false);
        if (mission.MissionId == HintId)
        {
            if (mission.Scene.Length == 1)
            {
                hand1Go.SetActive(true);
            }
            else
            {
                // An index later in this array means an earlier entry in FindHintMission's type
                // order, and FindIndex gives -1 for unlisted types. For Scene[0] "r11" (3) and
                // Scene[1] "r02" (1), only hand1 shows; equal indexes show neither hand.
                string[] hints = new string[] { "r03", "r02", "r12", "r11" };
                int idx1 = System.Array.FindIndex(hints, x => x == TypeIconMeta.Get(mission.Scene[0]).MissionScene.Substring(0, 3));
                int idx2 = System.Array.FindIndex(hints, x => x == TypeIconMeta.Get(mission.Scene[1]).MissionScene.Substring(0, 3));
                hand1Go.SetActive(idx1 > idx2);
                hand2Go.SetActive(idx1 < idx2);
            }
        }
    }

    /// <summary>
    /// 刷新场景1
    /// </summary>
    /// <param name="sceneId"></param>
    private void RefreshScene1(int sceneId)
    {
        curType1 = TypeIconMeta.Get(sceneId);
        loadingGo1.SetActive(true);
        // Clearing the texture keeps the previous mission's image from showing while the new one
        // loads; the callback hides the loading marker.
        rawScene1.texture = null;
        RemoteTextureManager.Instance.AddScenePicTask(curType1.MissionScene, this.gameObject, (tex) =>
        {
            loadingGo1.SetActive(false);
            rawScene1.texture = tex;
        });
        RefreshTypeLabel(curType1.MissionScene.Substring(0, 3), imgScene1, txtScene1);
        // The "decorated" label shows only on the scene whose type MissionId equals the recorded
        // finish value.
        lableGo1.SetActive(finishId == curType1.MissionId);
        btn1Go.SetActive(finishId == 0);
        btnFinish1Go.SetActive(finishId != 0);
    }

    /// <summary>
    /// 刷新场景2
    /// </summary>
    /// <param name="sceneId"></param>
    private void RefreshScene2(int sceneId)
    {
        // Same steps as RefreshScene1, using the second set of widgets and curType2.
        curType2 = TypeIconMeta.Get(sceneId);
        loadingGo2.SetActive(true);
        rawScene2.texture = null;
        RemoteTextureManager.Instance.AddScenePicTask(curType2.MissionScene, this.gameObject, (tex) =>
        {
            loadingGo2.SetActive(false);
            rawScene2.texture = tex;
        });
        RefreshTypeLabel(curType2.MissionScene.Substring(0, 3), imgScene2, txtScene2);
        lableGo2.SetActive(finishId == curType2.MissionId);
        btn2Go.SetActive(finishId == 0);
        btnFinish2Go.SetActive(finishId != 0);
    }

    /// <summary>
    /// 刷新攻略
    /// </summary>
    /// <param name="infoId"></param>
    private void RefreshSceneInfo(int infoId)
    {
        TextSceneMeta meta = TextSceneMeta.Get(infoId);
        txtTitle.text = meta.Title;
        txtInfo.text = meta.Content;
    }

    /// <summary>
    /// 刷新装修类型描述
    /// </summary>
    /// <param name="type"></param>
    /// <param name="imgScene"></param>
    /// <param name="txtScene"></param>
    private void RefreshTypeLabel(string type, Image imgScene, Text txtScene)
    {
        // Unlisted prefixes leave the previous sprite and text unchanged. sprType needs at least
        // eight entries.
        switch (type)
        {
            case "r01":
                imgScene.sprite = sprType[0];
                txtScene.text = TextContentMeta.GetText(11212);
                break;
            case "r02":
                imgScene.sprite = sprType[1];
                txtScene.text = TextContentMeta.GetText(11211);
                break;
            case "r03":
                imgScene.sprite = sprType[2];
                txtScene.text = TextContentMeta.GetText(11213);
                break;
            case "r10":
                imgScene.sprite = sprType[3];
                txtScene.text = TextContentMeta.GetText(11049);
                break;
            case "r11":
                imgScene.sprite = sprType[4];
                txtScene.text = TextContentMeta.GetText(11050);
                break;
            case "r12":
                imgScene.sprite = sprType[5];
                txtScene.text = TextContentMeta.GetText(11214);
                break;
            case "r13":
                imgScene.sprite = sprType[6];
                txtScene.text = TextContentMeta.GetText(11297);
                break;
            case "r05":
                imgScene.sprite = sprType[7];
                txtScene.text = TextContentMeta.GetText(11298);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// 刷新奖励文本
    /// </summary>
    private void RefreshPieze()
    {
        // N0 adds group separators under the current culture, so a Power of 1500 shows as "-1,500"
        // in English formats.
        txtHeart.text = string.Format("-{0:N0}", curMission.Power);
        PrizeMeta prize = PrizeMeta.Get(curMission.Prize);
        txtGold.text = string.Format("+{0:N0}", prize.Coin);
        txtDiamond.text = string.Format("+{0:N0}", prize.Diamond);
        // Each reward row is hidden by its parent object when that amount is zero.
        txtGold.transform.parent.gameObject.SetActive(prize.Coin > 0);
        txtDiamond.transform.parent.gameObject.SetActive(prize.Diamond > 0);
        // The diamond marker is tied to prize 10000, and the cash marker shows only for two-scene
        // missions with any other prize.
        diamPrizeGo.SetActive(curMission.Prize == 10000);
        cashPrizeGo.SetActive(curMission.Scene.Length == 2 && curMission.Prize != 10000);
    }

    /// <summary>
    /// 刷新星级奖励
    /// </summary>
    /// <param name="prizeId"></param>
    /// <param name="furnitureId"></param>
    /// <param name="star"></param>
    private void RefreshStarPrize(int prizeId, int furnitureId, int star)
    {
        // A positive prize id shows a currency reward, and diamonds take precedence over coins;
        // otherwise the slot shows the furniture item.
        if (prizeId > 0)
        {
            PrizeMeta prize = PrizeMeta.Get(prizeId);
            rawStarPhoto[star].texture = prize.Diamond > 0 ? texDiam : texCash;
            imgStarIcon[star].sprite = prize.Diamond > 0 ? sprDiam : sprCash;
            txtStarName[star].text = prize.Diamond > 0 ? TextContentMeta.GetText(11051) : TextContentMeta.GetText(11052);
            txtStarPirce[star].text = prize.Diamond > 0 ? prize.Diamond.ToString("N0") : prize.Coin.ToString("N0");
        }
        else
        {
            FurnitureMeta furniture = FurnitureMeta.Get(furnitureId);
            RemoteTextureManager.Instance.AddFunitureSmallPicTask(furniture.FurnitureFileName, this.gameObject, (tex) =>
            {
                rawStarPhoto[star].texture = tex;
            });
            imgStarIcon[star].sprite = furniture.PriceDiamond1 > 0 ? sprDiam : sprCash;
            string str = FurnitureNameMeta.GetName(furniture.FurnitureNameId);
            // Names of 16 or more characters are cut to 14 plus "...", so a 20-character name
            // becomes 17 characters, while a 15-character name stays whole.
            txtStarName[star].text = str.Length < 16 ? str : string.Format("{0}...", str.Substring(0, 14));
            txtStarPirce[star].text = furniture.PriceDiamond1 > 0 ? furniture.PriceDiamond1.ToString("N0") : furniture.PriceDollar1.ToString("N0");
        }
    }
        

    /// <summary>
    /// 进入下一个场景
    /// </summary>
    private void EnterNextScene()
    {
        // Opens the shop for mission 10000 with type 10371, and on an unfinished result offers a
        // popup whose action goes to OnClickScene1.
        MissionMeta mission = MissionMeta.Get(10000);
        MainUI.Instance.LoadingStart();
        MainUI.Instance.ShowFullPanel<ShopViewMgr>(false).Init(mission, TypeIconMeta.Get(10371), (finish) =>
        {
            MainUI.Instance.LoadingEnd();
            if (!finish)
            {
                CommonPopupMgr.Instance.ShowPopup(13036, 13037, 12011, 12002, () =>
                {
                    OnClickScene1();
                });
            }
        });
    }

    /// <summary>
    /// 进入场景1
    /// </summary>
    public void OnClickScene1()
    {
        MusicTool.Instance.PlaySound();
        // Finished missions get hint 14014 and expired ones get 14013; both return before the
        // loading screen starts.
        if(finishId != 0)
        {
            GuideMgr.Instance.LightHint(14014);
            return;
        }
        if (curMission.GetMissionTimeRemaining() <= 0)
        {
            GuideMgr.Instance.LightHint(14013);
            return;
        }
        MainUI.Instance.LoadingStart();
        // LoadingEnd runs in the callback, so the loading screen stays up until the shop reports
        // back.
        MainUI.Instance.ShowFullPanel<ShopViewMgr>(false).Init(curMission, curType1, (finish) =>
        {
            MainUI.Instance.LoadingEnd();
            if (!finish)
            {
                CommonPopupMgr.Instance.ShowPopup(13036, 13037, 12011, 12002, () =>
                {
                    // Retrying goes back through this method, so the finished and time checks run
                    // again.
                    OnClickScene1();
                });
            }
        });

    }

    /// <summary>
    /// 进入场景2
    /// </summary>
    public void OnClickScene2()
    {
        MusicTool.Instance.PlaySound();
        if(finishId != 0)
        {
            GuideMgr.Instance.LightHint(14014);
            return;
        }
        if (curMission.GetMissionTimeRemaining() <= 0)
        {
            GuideMgr.Instance.LightHint(14013);
            return;
        }
        MainUI.Instance.LoadingStart();
        // Mirrors OnClickScene1 with curType2, and its popup retries OnClickScene2.
        MainUI.Instance.ShowFullPanel<ShopViewMgr>(false).Init(curMission, curType2, (finish) =>
        {
            MainUI.Instance.LoadingEnd();
            if (!finish)
            {
                CommonPopupMgr.Instance.ShowPopup(13036, 13037, 12011, 12002, () =>
                {
                    OnClickScene2();
                });
            }
        });
    }

    /// <summary>
    /// 关闭面板
    /// </summary>
    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        // With exactly one work, the game level panel is opened before this panel is hidden.
        if(PlayerData.Instance.GetWorksCount() == 1)
        {
            MainUI.Instance.ShowFullPanel<GameLevelMgr>(false).Init(null);
        }
        MainUI.Instance.HideFullPanel(this.gameObject, this.GetType());
    }

    /// <summary>
    /// 更新提示
    /// </summary>
    private void Update()
    {
        if (missionHandGo.activeSelf && hintCell != null)
        {
            // Runs every frame so the pointer follows the hint cell while the list moves.
            missionHandGo.transform.position = hintCell.transform.position;
        }
    }

    /// <summary>
    /// 关闭触发
    /// </summary>
    private void OnDisable()
    {
        // Cancelling is skipped when RemoteTextureManager.Instance is null.
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(this.gameObject);
        }
    }
}
