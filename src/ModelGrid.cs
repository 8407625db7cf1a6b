/*
 * Drives one furniture cell of a shop grid. Init stores the shop view, list and item data, starts
 * an asynchronous thumbnail load, then fills name, price, labels and the level lock before calling
 * Refresh, which sets the count and the buy/owned/select/big states. Init must run before Refresh
 * or any button handler, since they all read the view and meta fields it sets. The button handlers
 * OnPlace, OnRemove, OnBuy and OnDetailes route to selection, top-up or detail popups, hints or
 * the buy request. BuyOne and BuyOneCallback update the same owned flags and count texts that
 * Refresh sets, and OnDisable cancels the thumbnail task started in Init.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

[XLua.ReflectionUse]
[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
public class ModelGrid : MonoBehaviour
{
    public RawImage rawPhoto;
    public RawImage passImg;
    public Button detailsBtn;
    public Text txtName;
    public Text txtPrice;
    public Text txtCount;
    public GameObject countGo;
    public Image lockImg;
    public Text txtLockLv;
    public GameObject buyGo;
    public GameObject ownedGo;
    public GameObject selectGo;
    public GameObject bigGo;
    public GameObject passLabel;
    public GameObject hotLabel;
    public GameObject limitLabel;
    public GameObject newLabel;
    public GameObject prizeLabel;
    public GameObject goldGo;
    public GameObject diamondGo;
    public GameObject loadingGo;
    public GameObject nullGo;
    [SerializeField]
    private GameObject timeLabel;
    [SerializeField]
    private Text timeTxt;

    public Material grayMaterial;
    public Sprite[] imgIcon; //0 = gray diamond,1 = gray gold,2 = diamond,3 = gold

    public FurnitureMeta meta;

    private ShopViewCore view;
    private ModelList modelList;
    /// <summary>
    /// Ownership passed in by the caller; it decides whether a level-locked item is grayed out and
    /// what OnPlace and OnDetailes open.
    /// </summary>
    private bool isOwned;
    /// <summary>
    /// Controls the owned badge and count visibility; set to true locally after a successful buy so
    /// the cell switches to the owned state without a full Init.
    /// </summary>
    private bool isOwnedLabel;
    private bool isSelect;
    private bool isPlaceIn;
    /// <summary>
    /// Set by LevelUnlock on each Init; OnPlace and OnDetailes branch on it to show level-prize
    /// popups instead of selecting or buying.
    /// </summary>
    private bool isLevelLock;
    /// <summary>
    /// Level id of the prize that unlocks this furniture, written by LevelUnlock and passed to the
    /// level prize and detail popups.
    /// </summary>
    private int prizeFurniLv;

    /// <summary>
    /// 设置模型信息
    /// </summary>
    public void Init(ShopViewCore view, ModelList modelList, FurnitureMeta meta, bool isOwned, bool isOwnedLabel, bool isSelect, bool isPlaceIn)
    {
        this.view = view;
        this.modelList = modelList;
        this.meta = meta;
        this.isOwned = isOwned;
        this.isOwnedLabel = isOwnedLabel;
        this.isSelect = isSelect;
        this.isPlaceIn = isPlaceIn;

        // A FurnitureId of 0 marks an empty slot: only the placeholder object is toggled and every
        // other visual is left as it was.
        if (meta.FurnitureId == 0)
        {
            nullGo.SetActive(true);
        }
        else
        {
            nullGo.SetActive(false);

            // The spinner stays visible and the texture stays empty until the thumbnail task calls
            // back; the task is keyed by the photo's game object so OnDisable can cancel it.
            loadingGo.SetActive(true);
            rawPhoto.texture = null;

            RemoteTextureManager.Instance.AddFunitureSmallPicTask(meta.FurnitureFileName, rawPhoto.gameObject, (tex) =>
            {
                loadingGo.SetActive(false);
                rawPhoto.texture = tex;
            });

            FormatNameTxt();
            // Diamond price wins over gold: exactly one currency icon is shown, chosen by whether
            // PriceDiamond1 is positive, and both are hidden for mission 10001.
            goldGo.SetActive(view.missionMeta.MissionId != 10001 && !(meta.PriceDiamond1 > 0));
            diamondGo.SetActive(view.missionMeta.MissionId != 10001 && meta.PriceDiamond1 > 0);
            // N0 formats with group separators and no decimals, e.g. 12500 becomes "12,500" under
            // a culture that uses commas.
            txtPrice.text = meta.PriceDiamond1 > 0 ? meta.PriceDiamond1.ToString("N0") : meta.PriceDollar1.ToString("N0");
            txtPrice.gameObject.SetActive(!(view.missionMeta.MissionId == 10001));
            detailsBtn.gameObject.SetActive(!(view.missionMeta.MissionId == 10001));

            // Resets colours, material, icons and lock state to the unlocked look; LevelUnlock
            // runs afterwards and is the only step that grays them, so moving these lines after it
            // would undo the lock styling.
            txtName.color = new Color(74.0f / 255.0f, 74.0f / 255.0f, 74.0f / 255.0f);
            txtPrice.color = new Color(74.0f / 255.0f, 74.0f / 255.0f, 74.0f / 255.0f);
            rawPhoto.material = null;
            rawPhoto.color = new Color(1, 1, 1, 1);
            goldGo.GetComponent<Image>().color = new Color32(74, 74, 74, 255);
            goldGo.GetComponent<Image>().sprite = imgIcon[3];
            diamondGo.GetComponent<Image>().color = new Color32(74, 74, 74, 255);
            diamondGo.GetComponent<Image>().sprite = imgIcon[2];
            countGo.SetActive(true);
            lockImg.gameObject.SetActive(false);
            timeLabel.SetActive(false);


            // Order matters: labels, then lock styling, then Refresh, which overrides countGo
            // visibility that the reset and LevelUnlock set.
            InitLabel(meta);
            LevelUnlock(meta);
            Refresh(isSelect);
            if (meta.LimitedIndex == Constants.CAN_NOT_OBTAIN)
            {
                LimitCountDown();
            }
            if (view.missionMeta.MissionId == 19998)
            {
                // Relies on a child at the path "Panel/Price" existing under this object.
                transform.Find("Panel/Price").gameObject.SetActive(false);
            }
            else
            {
                transform.Find("Panel/Price").gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Truncates the displayed name to fit about 275 units of glyph advance. Example: with every
    /// glyph advancing 30, the width is 270 after index 8 and 300 at index 9, so the first 9
    /// characters are kept followed by "...".
    /// </summary>
    private void FormatNameTxt()
    {
        var name = FurnitureNameMeta.GetName(meta.FurnitureNameId);
        txtName.text = name;

        float width = 0f;
        int substringLength = 0;
        Font myFont = txtName.font;
        // Glyphs must be requested into the font texture first, otherwise GetCharacterInfo may not
        // find them at this size.
        myFont.RequestCharactersInTexture(txtName.text, txtName.fontSize, FontStyle.Normal);
        for (int i = 0; i < txtName.text.Length; i++)
        {
            CharacterInfo characterInfo;
            myFont.GetCharacterInfo(txtName.text[i], out characterInfo, txtName.fontSize);
            width += characterInfo.advance;
            if (width >= 275)
            {
                substringLength = i;
                break;
            }
        }

        if (substringLength > 0)
        {
            txtName.text = string.Format("{0}...", name.Substring(0, substringLength));
        }
    }

    public void ChangeTxtPriceColor()
    {

    }

    /// <summary>
    /// 通过等级解锁家具
    /// </summary>
    private void LevelUnlock(FurnitureMeta meta)
    {
        isLevelLock = false;
        // The lock only applies when the second character of guideDate1 is '2'; otherwise
        // isLevelLock stays false.
        if (PlayerData.Instance.guideDate1[1] == '2')
        {
            int lv = LevelPrizeMeta.GetLv(PlayerData.Instance.Exp);//玩家当前等级
            int lvMax = ConfigMeta.Get(1).LevelLimit;//等级奖励等级上限
            List<LevelPrizeMeta> levelPrizeMetas = new List<LevelPrizeMeta>(LevelPrizeMeta.GetAll().Where(Current => Current.Levels <= lvMax).OrderBy(Current => Current.Levels));//等级小于等于上限的等级奖励
            List<int> FurIndex = new List<int>();
            foreach (var item in levelPrizeMetas)
            {
                if (item.Levels <= lv)
                {
                    isLevelLock = false;
                }
                else
                {
                    foreach (var furnitureId in item.FurnitureId)
                    {
                        if (!FurIndex.Contains(furnitureId))
                        {
                            FurIndex.Add(furnitureId);
                        }
                    }
                    if (FurIndex.Contains(meta.FurnitureId))
                    {
                        // Owned furniture keeps its normal look but is still marked as
                        // level-locked below, which OnPlace uses to select it directly.
                        if (!isOwned)
                        {
                            txtName.color = new Color32(124, 124, 124, 255);//灰色
                            txtPrice.color = new Color32(124, 124, 124, 255);//灰色
                            rawPhoto.material = grayMaterial;
                            rawPhoto.color = new Color(1, 1, 1, 0.5019608f);
                            goldGo.GetComponent<Image>().sprite = imgIcon[1];
                            goldGo.GetComponent<Image>().color = new Color32(255, 255, 255, 255);
                            diamondGo.GetComponent<Image>().sprite = imgIcon[0];
                            diamondGo.GetComponent<Image>().color = new Color32(255, 255, 255, 255);
                            countGo.SetActive(false);

                            txtLockLv.text = string.Format(TextContentMeta.GetText(11359), item.Levels);
                            lockImg.gameObject.SetActive(true);
                        }
                        prizeFurniLv = item.LevelId;
                        isLevelLock = true;
                        break;
                    }

                }
            }
        }
    }

    /// <summary>
    /// 初始化标签
    /// </summary>
    private void InitLabel(FurnitureMeta itemMeta)
    {
        // Labels appear only when the second character of guideDate1 is '2'; otherwise all five
        // are hidden.
        if (PlayerData.Instance.guideDate1[1] == '2')
        {
            // A hundreds digit of 2 marks a pass item; the remainder picks the pass entry, e.g.
            // LimitedIndex 205 loads the picture for pass entry 5.
            if (itemMeta.LimitedIndex / 100 == 2)
            {
                limitLabel.SetActive(false);
                newLabel.SetActive(false);
                hotLabel.SetActive(false);
                prizeLabel.SetActive(false);
                passLabel.SetActive(true);
                passImg.texture = GlobalTools.LoadImg("PassPic/" + ActivityPassMeta.Get(itemMeta.LimitedIndex % 200).TierPointPicRank, ".png");
            }
            else
            {
                passLabel.SetActive(false);

                // The remaining labels are mutually exclusive with priority limit, new, hot,
                // prize: each is shown only if every earlier one is inactive, which is why
                // activeSelf of the earlier labels is read.
                limitLabel.SetActive(itemMeta.LimitedIndex == 102 || itemMeta.LimitedIndex == Constants.CAN_NOT_OBTAIN);
                newLabel.SetActive(!limitLabel.activeSelf && ShowLabelDate(itemMeta.ActivateDate));
                // FindLast takes the last hot-index entry listing this furniture, so a later entry
                // overrides an earlier one.
                var hotIndex = new List<FurnitureHotIndexMeta>(FurnitureHotIndexMeta.GetAll())
                     .FindLast(x => x.FurnitureID.Contains(itemMeta.FurnitureId));
                hotLabel.SetActive(!limitLabel.activeSelf && !newLabel.activeSelf && hotIndex != null && ShowLabelDate(hotIndex.HoteDateString));
                prizeLabel.SetActive(!limitLabel.activeSelf && !newLabel.activeSelf && !hotLabel.activeSelf && itemMeta.LimitedIndex == 101);
            }
        }
        else
        {
            limitLabel.SetActive(false);
            newLabel.SetActive(false);
            hotLabel.SetActive(false);
            prizeLabel.SetActive(false);
            passLabel.SetActive(false);
        }
    }

    /// <summary>
    /// Returns true when server time falls within seven days (604800 seconds) starting at midnight
    /// of the given day. The string is split on '-' into year, month and day; a part that is not an
    /// integer makes int.Parse throw.
    /// </summary>
    private bool ShowLabelDate(string dataString)
    {
        var temp = dataString.Split('-').Select(int.Parse).ToArray();
        var time = new DateTime(temp[0], temp[1], temp[2]);
        var endTime = time.AddSeconds(604800);

        // The start is inclusive and the end exclusive: exactly at start time the label shows,
        // exactly at start plus seven days it does not.
        return (DateTime.Compare(endTime, NetWork.Instance.SystemTime) > 0 
            && !(DateTime.Compare(time, NetWork.Instance.SystemTime) > 0));
    }

    /// <summary>
    /// Recomputes count and action state from the shop model; Init calls it, and it can be called
    /// again with a new selection flag.
    /// </summary>
    public void Refresh(bool isSelect)
    {
        this.isSelect = isSelect;

        if (meta.FurnitureId == 0)
        {
            nullGo.SetActive(true);
        }
        else
        {
            nullGo.SetActive(false);
            var count = view.shopViewModel.GetModelCount(meta.FurnitureId);
            if (view.missionMeta.MissionId == 19998)
            {
                // Mission 19998 takes the count from the collection stock instead of the shop
                // model.
                count = getCollectionCount();
            }
            txtCount.text = count > 0 ? count.ToString() : "0";
            // The count is shown only for owned items or ones with the owned badge, regardless of
            // the value.
            countGo.SetActive(isOwned || isOwnedLabel);

            // When the cell is not in placing mode only the big object is shown and the buy, owned
            // and select objects are hidden.
            if (!isPlaceIn)
            {
                buyGo.SetActive(false);
                ownedGo.SetActive(false);
                selectGo.SetActive(false);
                bigGo.SetActive(true);
            }
            else
            {
                bigGo.SetActive(false);
                // The buy object appears only for a negative count and outside missions 10001 and
                // 19998; the owned badge needs the buy object hidden.
                buyGo.SetActive(view.missionMeta.MissionId != 10001 && view.missionMeta.MissionId != 19998 && count < 0);
                ownedGo.SetActive(!buyGo.activeSelf && isOwnedLabel);
                selectGo.SetActive(isSelect);
            }
        }

    }

    /// <summary>
    /// Scans inRoomStock rows as pairs of furniture id and count, returning the count from the
    /// first row whose id matches, or 0 when none does.
    /// </summary>
    private int getCollectionCount()
    {
        int num = CollectionMgr.inRoomStock.Length;
        int result = 0;
        for (int i = 0; i < num; i++)
        {
            if (CollectionMgr.inRoomStock[i][0] == meta.FurnitureId)
            {
                result = CollectionMgr.inRoomStock[i][1];
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Checks diamonds before gold. If short, a top-up popup is given the shortfall, e.g. price 50
    /// with 30 diamonds passes 20, and its callback re-runs BuyOne so both checks repeat before
    /// anything is sent.
    /// </summary>
    private void BuyOne()
    {
        if (meta.PriceDiamond1 > PlayerData.Instance.Diamond)
        {
            MainUI.Instance.ShowPopup<EnoughDiamondsPopup>(true).Init(meta.PriceDiamond1 - PlayerData.Instance.Diamond, () =>
            {
                BuyOne();
            });
            return;
        }

        if (meta.PriceDollar1 > PlayerData.Instance.Gold)
        {
            MainUI.Instance.ShowPopup<EnoughPopup>(true).Init(meta.PriceDollar1 - PlayerData.Instance.Gold, 0, 0, () =>
            {
                BuyOne();
            });
            return;
        }

        var ids = new List<string> { meta.FurnitureId.ToString() };
        // The request carries the id as a one-element list of strings with value 0, serialised
        // with JsonUtility.
        var send = new NormalListSend { value = 0, ids = ids };
        var sendJson = JsonUtility.ToJson(send);

        NetWork.Instance.NetWortRequest("buy_normal", sendJson, BuyOneCallback);
    }

    /// <summary>
    /// Applies the server's added and removed rewards to the player data, records the item as owned
    /// in the shop list, then switches this cell to the owned state and refreshes its count.
    /// </summary>
    private void BuyOneCallback(BackBean bean)
    {
        var back = JsonUtility.FromJson<BuyInfoBack>(bean.back);
        PlayerData.Instance.ReceiveRewardBackdata(back.add, back.del);

        view.modelList.AddOwned(meta.FurnitureId);

        buyGo.SetActive(false);
        ownedGo.SetActive(true);
        isOwnedLabel = true;

        var count = view.shopViewModel.GetModelCount(meta.FurnitureId);
        txtCount.text = count > 0 ? count.ToString() : "0";
        countGo.SetActive(true);
    }

    private void NoActivate()
    {
        // Pass items, whose hundreds digit is 2, show a different hint from other inactive items.
        if (meta.LimitedIndex / 100 == 2)
        {
            GuideMgr.Instance.LightHint(14053);
        }
        else
        {
            GuideMgr.Instance.LightHint(14018);
        }
    }

    /// <summary>
    /// Only limit types 101, 102 and 103 are handled; any other non-zero value does nothing on buy.
    /// </summary>
    private void CheckLimited()
    {
        switch (meta.LimitedIndex)
        {
            case 101:
                CheckLimited101();
                break;
            case 102:
                CheckLimited102();
                break;
            case 103:
                CheckLimited103();
                break;
        }
    }

    private void CheckLimited101()
    {
        // Remaining time is in milliseconds and truncated by integer division, e.g. 5,400,000 ms
        // (1.5 hours) is shown as 1 hour; 24 hours or more are shown as whole days.
        var timeRemaing = meta.GetFurnitureTimeRemaining();
        if (timeRemaing > 0)
        {
            if (timeRemaing < 1000 * 60 * 60 * 24)
            {
                GuideMgr.Instance.LightHint(string.Format(TextContentMeta.GetText(14020), timeRemaing / (1000 * 60 * 60)));
            }
            else
            {
                GuideMgr.Instance.LightHint(string.Format(TextContentMeta.GetText(14021), timeRemaing / (1000 * 60 * 60 * 24)));
            }
        }
        else
        {
            // Once no time remains, the item becomes buyable through the normal purchase path.
            BuyOne();
        }
    }

    /// <summary>
    /// Never buys; it only chooses between two hints based on whether the id is at least 900000.
    /// </summary>
    private void CheckLimited102()
    {
        if (meta.FurnitureId >= 900000)
        {
            GuideMgr.Instance.LightHint(14031);
        }
        else
        {
            GuideMgr.Instance.LightHint(14019);
        }
    }

    /// <summary>
    /// Buying is allowed only when some range activity that is shelved and obtained lists this
    /// furniture in LImitFurnitureID; otherwise the same hint is shown in both failure cases.
    /// </summary>
    private void CheckLimited103()
    {
        var obtainedSpecialAct = new List<ActivitySpecialMeta>(ActivitySpecialMeta.GetAll().Where(x =>
        {
            return x.Type == (int)ActivitySpecialMeta.EnumActivitySpecialType.RangeActivity
                && x.IsFurnitureShelf()
                && x.IsFurnitureObtained();
        }));

        if (obtainedSpecialAct.Count == 0)
        {
            GuideMgr.Instance.LightHint(14019);
        }
        else
        {
            var furIndex = new List<int>();
            for (int i = 0; i < obtainedSpecialAct.Count; i++)
            {
                furIndex.AddRange(obtainedSpecialAct[i].LImitFurnitureID);
            }
            if (!furIndex.Contains(meta.FurnitureId))
            {
                GuideMgr.Instance.LightHint(14019);
            }
            else
            {
                BuyOne();
            }
        }
    }

    /// <summary>
    /// A level-locked unowned item opens the level prize popup for prizeFurniLv, and an owned one
    /// is selected. Otherwise the model is always selected, and first, on the furniture guide step,
    /// the guide is advanced.
    /// </summary>
    public void OnPlace()
    {
        MusicTool.Instance.PlaySound();
        if (isLevelLock && PlayerData.Instance.guideDate1[1] == '2')
        {
            if (!isOwned)
            {
                MainUI.Instance.ShowPopup<LevelPrizePanelMgr>(true).Init(prizeFurniLv);
            }
            else
            {
                view.SelectModel(meta.FurnitureId, true);
            }
        }
        else
        {
            // The guide step runs once: its trigger is the fourth character of guideDate1 not
            // being '2', and the block writes '2' there.
            if (view.missionMeta.MissionId != 10001 && view.missionMeta.MissionId != 19998 && PlayerData.Instance.guideDate1[3] != '2' && !isOwned)
            {
                var img = selectGo.GetComponent<Image>();
                // Makes the selection image transparent before handing it to the guide.
                img.color = Color.clear;

                // Remove then Insert replaces the character at index 3 with '2'; the merged guide
                // data is then stored under a key built from "Guide" plus the user id.
                var connetData = PlayerData.Instance.guideDate1.Remove(3, 1).Insert(3, "2");
                PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(connetData, GuideMgr.GuideType.Furniture);
                PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
                modelList.ScrollToModel(meta.FurnitureId, null);
                GuideMgr.Instance.ShopModel();
                // The guide position is read 0.2 seconds later in unscaled time, after
                // ScrollToModel has had time to move this cell.
                StartCoroutine(Wait(0.2f, () =>
                {
                    GuideMgr.Instance.ShopModelPos(transform.position, img);

                }));
            }
            view.SelectModel(meta.FurnitureId, true);
        }
    }

    public void OnRemove()
    {
        MusicTool.Instance.PlaySound();
        // Selecting id 0, the same id Init treats as an empty slot, in place of this model.
        view.SelectModel(0, true);
    }

    public void OnBuy()
    {
        MusicTool.Instance.PlaySound();

        // Inactive items only show a hint, limited items go through CheckLimited, and only the
        // rest buy directly.
        if (meta.IsActivate == 0)
        {
            NoActivate();
        }
        else if (meta.LimitedIndex != 0)
        {
            CheckLimited();
        }
        else
        {
            BuyOne();
        }
    }

    public void OnDetailes()
    {
        MusicTool.Instance.PlaySound();

        // Mission 19998 opens the collection detail view instead of any purchase popup.
        if (view.missionMeta.MissionId == 19998)
        {
            CollectionMgr.instance.openFurnitureDetail(meta.FurnitureFileName, FurnitureNameMeta.Get(meta.FurnitureId).FurnitureName);
        }
        else if (!isLevelLock)
        {
            if (meta.IsActivate == 0 && isOwned)
            {
                // Inactive but owned items open the popup in mode 4 and only refresh the count
                // when it closes.
                MainUI.Instance.ShowPopup<BuyItemPanelMgr>(true).Init(meta, 4, prizeFurniLv, (count) =>
                {
                    var cou = view.shopViewModel.GetModelCount(meta.FurnitureId);
                    txtCount.text = cou > 0 ? cou.ToString() : "0";
                    countGo.SetActive(true);
                });
            }
            else
            {
                MainUI.Instance.ShowPopup<BuyItemPanelMgr>(true).Init(meta, 1, 0, (count) =>
                {
                    // After the popup's callback, an item already owned only refreshes its count;
                    // a newly bought one is marked owned and switched to the owned state, as in
                    // BuyOneCallback.
                    if (view.modelList.IsOwend(meta.FurnitureId))
                    {
                        var cou = view.shopViewModel.GetModelCount(meta.FurnitureId);
                        txtCount.text = cou > 0 ? cou.ToString() : "0";
                        countGo.SetActive(true);
                    }
                    else
                    {
                        view.modelList.AddOwned(meta.FurnitureId);

                        buyGo.SetActive(false);
                        ownedGo.SetActive(true);
                        isOwnedLabel = true;

                        var cou = view.shopViewModel.GetModelCount(meta.FurnitureId);
                        txtCount.text = cou > 0 ? cou.ToString() : "0";
                        countGo.SetActive(true);
                    }
                });
            }
        }
        else
        {
            // Level-locked items open the popup in mode 3 with the unlock level and no callback.
            MainUI.Instance.ShowPopup<BuyItemPanelMgr>(true).Init(meta, 3, prizeFurniLv, null);
        }
    }

    /// <summary>
    /// WaitForSecondsRealtime ignores Time.timeScale, so the delay still elapses when the game is
    /// paused.
    /// </summary>
    private IEnumerator Wait(float second, Action callback)
    {
        yield return new WaitForSecondsRealtime(second);

        callback();
    }

    /// <summary>
    /// Shows a countdown from the first shelved, obtained range activity that lists this furniture;
    /// if none matches, the time label stays hidden as Init left it.
    /// </summary>
    private void LimitCountDown()
    {
        var obtainedSpecialAct = new List<ActivitySpecialMeta>(ActivitySpecialMeta.GetAll().Where(Current =>
        {
            return Current.Type == (int)ActivitySpecialMeta.EnumActivitySpecialType.RangeActivity
                && Current.IsFurnitureShelf() && Current.IsFurnitureObtained();
        }));

        if (obtainedSpecialAct.Count != 0)
        {
            foreach (var item in obtainedSpecialAct)
            {
                if (item.LImitFurnitureID.Contains(meta.FurnitureId))
                {
                    timeLabel.SetActive(true);
                    timeTxt.text = InitTime(item.EndDate, item.EndTime);
                    break;
                }
            }

        }
    }

    /// <summary>
    /// endDate is read as a yyyymmdd integer: year from the digits above 10000, month from the
    /// middle two digits, day from the last two. continueTime seconds are added to midnight of that
    /// day, and the time left until then is formatted in one unit, truncated: 1 day or more as
    /// "Nd", 1 hour or more as "Nh", else "Nm".
    /// </summary>
    private string InitTime(int endDate, int continueTime)
    {
        string ran = null;
        var year = endDate / 10000;
        var month = endDate % 10000 / 100;
        var day = endDate % 10000 % 100;
        // A month or day outside the valid range makes the DateTime constructor throw.
        DateTime closeTime = new DateTime(year, month, day, 0, 0, 0);

        closeTime = closeTime.AddSeconds(continueTime);

        //添加时分秒的关闭时刻为： closeTime
        TimeSpan CloseRemainingTime = closeTime - NetWork.Instance.SystemTime;

        long millisecond = (long)CloseRemainingTime.TotalMilliseconds;

        if (millisecond >= 24 * 3600 * 1000)
        {
            ran = string.Format("{0}d", millisecond / (24 * 3600 * 1000));
        }
        else if (millisecond >= 3600 * 1000 && millisecond < 24 * 3600 * 1000)
        {
            ran = string.Format("{0}h", millisecond / (3600 * 1000));
        }
        else if (millisecond < 3600 * 1000)
        {
            // A close time already in the past also lands in this branch, giving zero or a
            // negative number of minutes.
            ran = string.Format("{0}m", millisecond / (60 * 1000));
        }

        return ran;
    }

    private void OnDisable()
    {
        // Cancels the thumbnail task that Init registered under the same game object.
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(rawPhoto.gameObject);
        }
    }

}
