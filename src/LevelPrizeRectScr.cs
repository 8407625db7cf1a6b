using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// One row of the level rewards list: the level, its picture, the furniture it unlocks, and its
/// reward, which can be claimed once the level is reached.
/// </summary>
[Hotfix]
[ReflectionUse]
public class LevelPrizeRectScr : MonoBehaviour
{
    /// <summary>
    /// other_reward value of a level reward; msg is the level.
    /// </summary>
    const int LevelPrizeValue = 4;

    [SerializeField] private Text txtLv;
    [SerializeField] private Text txtExp;
    [SerializeField] private RawImage rimPic;
    [SerializeField] private PrizeRectScr prizePrefab;
    [SerializeField] private RectTransform prizeParent;
    [SerializeField] private GameObject lockGo;   // level not reached
    [SerializeField] private GameObject getGo;    // claim button
    [SerializeField] private GameObject gotGo;    // already claimed

    private LevelPrizeMeta meta;

    public void Init(LevelPrizeMeta meta)
    {
        this.meta = meta;
        txtLv.text = meta.Levels.ToString();
        txtExp.text = meta.Exp.ToString("N0");
        rimPic.texture = null;
        RemoteTextureManager.Instance.AddSystemPicTask(meta.Pic, rimPic.gameObject, tex => rimPic.texture = tex);
        // A reused row drops the tiles of its previous level first.
        List<GameObject> dies = new List<GameObject>();
        foreach (Transform item in prizeParent)
        {
            dies.Add(item.gameObject);
        }
        dies.ForEach(Destroy);
        foreach (int id in meta.FurnitureId)
        {
            FurnitureMeta furniture = FurnitureMeta.Get(id);
            Instantiate(prizePrefab, prizeParent).Init(0, 1, FurnitureNameMeta.GetName(furniture.FurnitureNameId), furniture.FurnitureFileName);
        }
        InitState();
    }

    /// <summary>
    /// levelPrizePro holds one char per level from level 2 on, '0' while unclaimed; level 1 has no
    /// reward.
    /// </summary>
    void InitState()
    {
        int index = meta.Levels - 2;
        bool reached = meta.Levels <= LevelPrizeMeta.GetLv(PlayerData.Instance.Exp);
        bool claimed = index < 0 || index >= PlayerData.Instance.levelPrizePro.Length || PlayerData.Instance.levelPrizePro[index] != '0';
        lockGo.SetActive(!reached);
        getGo.SetActive(reached && !claimed);
        gotGo.SetActive(reached && claimed);
    }

    public void OnClickGet()
    {
        MusicTool.Instance.PlaySound();
        NormalInfoSend send = new NormalInfoSend() { value = LevelPrizeValue, msg = meta.Levels.ToString() };
        NetWork.Instance.NetWortRequest("other_reward", JsonUtility.ToJson(send), GetRewardBack);
    }

    void GetRewardBack(BackBean back)
    {
        NormalInfoBack data = JsonUtility.FromJson<NormalInfoBack>(back.back);
        MainUI.Instance.PassUpgrade = data.showView;
        if (data.state < 0)
        {
            CommonPopupMgr.Instance.ShowPopup(11273, 13073, 12001);
            return;
        }
        int index = meta.Levels - 2;
        PlayerData.Instance.levelPrizePro = PlayerData.Instance.levelPrizePro.Remove(index, 1).Insert(index, "1");
        RewardBean reward = data.reward;
        if (reward != null && (reward.badage > 0 || reward.diamond > 0 || reward.gold > 0 || reward.power > 0 || (reward.stocks != null && reward.stocks.Length > 0)))
        {
            PlayerData.Instance.ReceiveRewardBackdata(reward);
            MainUI.Instance.ShowPopup<AwardsPopupMgr>(true).Init(reward);
        }
        InitState();
    }

    private void OnDisable()
    {
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(rimPic.gameObject);
        }
    }
}
