/*
 * Fills one ranking row from an AccountBean: head photo, optional frame, a name cut to a pixel
 * width, the value and icon for the board type, the level, and the rank badge. Head photos load
 * through RemoteTextureManager keyed by the head image object, with texPhoto as placeholder and
 * fallback. The task is cancelled when head is "0" or the row is disabled. saveBean keeps the
 * bound player for CenterButton.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using XLua;


/// <summary>
/// 排行榜分项
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class RankingRect : MonoBehaviour
{
    #region 成员
    [SerializeField] private List<Texture2D> valueImgList;//价值类型图片集合
    [SerializeField] private RawImage headImg;//头像
    [SerializeField] private RawImage frameImg;//画框
    [SerializeField] private Text nameText;//玩家名称
    [SerializeField] private RawImage valueImg;//价值类型图片
    [SerializeField] private Text valueText;//价值量
    [SerializeField] private Text lvText;//等级
    [SerializeField] private List<GameObject> rankingObjList;//排名框集合
    [SerializeField] private Text rankingText;//排名文字

    [SerializeField] private Texture texPhoto;

    AccountBean saveBean;


    #endregion
    #region 方法

    /// <summary>
    /// 初始化Item
    /// </summary>
    /// <param name="bean">玩家账号数据</param>
    /// <param name="ranking">玩家排名</param>
    /// <param name="showType">排行榜类型[0等级  1总积分 2占星值  3 六星  好友 周职位 ]</param>
    public void InitRect(AccountBean bean, int ranking, int showType, bool showBoard = false)
    {
        saveBean = bean;
        // Any head other than "0" is requested remotely with the placeholder shown first. The
        // callback falls back to texPhoto for a null texture or one named "none".
        if (bean.head != "0")
        {
            headImg.texture = texPhoto;
            RemoteTextureManager.Instance.AddPhotoPicTask(bean.head, headImg.gameObject, tex =>
            {
                if (tex != null && !tex.name.Equals("none"))
                {
                    headImg.texture = tex;
                }
                else
                {
                    headImg.texture = texPhoto;
                }

            });
        }
        else
        {
            // Cancelling by the image object drops any request still queued for this row's earlier
            // bean.
            RemoteTextureManager.Instance.CancelTask(headImg.gameObject);
            headImg.texture = texPhoto;
        }

        // A frameId of 0 or below hides the frame; otherwise the picture named in
        // PortraitFrameMeta is loaded from PassPic as a .png.
        frameImg.gameObject.SetActive(saveBean.frameId > 0);
        if (saveBean.frameId > 0)
        {
            frameImg.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(saveBean.frameId).FramePic, ".png");
        }

        StringBuilder tempBuilder = new StringBuilder(string.Empty);
        Font tempFont = nameText.font;
        // Glyphs are requested at size 32 so that GetCharacterInfo below returns advances at that
        // size.
        tempFont.RequestCharactersInTexture(bean.name, 32, FontStyle.Normal);
        CharacterInfo character = new CharacterInfo();
        char[] arr = bean.name.ToCharArray();
        float width = 0;
        // Advances are summed per character, and once the total passes 465 (board view) or 225,
        // the kept characters plus "..." become the text. For example, with 30-pixel advances and
        // showBoard false, the eighth character reaches 240, so seven characters and "..." show.
        foreach (var item in arr)
        {
            gameObject.SetActive(true);
            tempFont.GetCharacterInfo(item, out character, 32);
            width += character.advance;
            if (width > (showBoard ? 465 : 225))
            {
                nameText.text = tempBuilder.Append("...").ToString();
                break;
            }
            tempBuilder.Append(item);
            nameText.text = tempBuilder.ToString();
        }
        // Takes the first WeeklyMeta entry whose IsWeeklyNow is true, and stays null if none is.
        WeeklyMeta now = null;
        foreach (var item in WeeklyMeta.GetAll())
        {
            if (item.IsWeeklyNow())
            {
                now = item;
                break;
            }
        }
        // Score is divided by 100 with two decimals, so 12345 shows 123.45. Type 2 scales by 0.05
        // while the current WeekID is below 6, and by 0.01 otherwise or when no week matched.
        switch (showType)
        {
            case 0://等级榜
                valueText.text = string.Format("{0:N0}", bean.exp);
                valueImg.texture = valueImgList[0];
                break;
            case 1://历史积分榜
                valueText.text = string.Format("{0:F2}", bean.score * 0.01f);
                valueImg.texture = valueImgList[1];
                break;
            case 2://周占星值
                valueText.text = string.Format("{0:N}", now != null && now.WeekID < 6 ? bean.value * 0.05f : bean.value * 0.01f);
                valueImg.texture = valueImgList[1];
                break;
            case 3://六星
                valueText.text = string.Format("{0:N0}", bean.hot);
                valueImg.texture = valueImgList[2];
                break;
            case 4://好友
                valueText.text = string.Format("{0:F2}", bean.score * 0.01f);
                valueImg.texture = valueImgList[1];
                break;
            case 5://周职位榜
                valueText.text = string.Format("{0:N0}", bean.value);
                valueImg.texture = valueImgList[0];
                break;
            default:
                break;
        }

        // The level always comes from exp, whatever the board type.
        lvText.text = LevelPrizeMeta.GetLv(bean.exp).ToString();

        //判断排名等于0，1 ，2的情况，用图片显示
        rankingObjList[0].SetActive(ranking == 0);
        rankingObjList[1].SetActive(ranking == 1);
        rankingObjList[2].SetActive(ranking == 2);
        // From the fourth row on the rank is text showing ranking + 1, so ranking 3 shows 4.
        rankingText.gameObject.SetActive(ranking >= 3);
        rankingText.text = (ranking + 1).ToString();
    }
    public void CenterButton()
    {
        MusicTool.Instance.PlaySound();
        // The bean is replaced by null when the row belongs to the local player's own account.
        var mgr = MainUI.Instance.ShowPanel<UserCenterMgr>();
        mgr.Init(
         saveBean.userId == PlayerData.Instance.UserId ? null : saveBean
         , null);
    }

    private void OnDisable()
    {
        // The null check skips cancelling when the manager instance is already gone.
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(headImg.gameObject);
        }
    }

    /// <summary>
    /// Applies a texture to the head image with the same fallback rule as the callback in InitRect.
    /// </summary>
    private void chg(Texture2D tex)
    {
        if (tex != null && !tex.name.Equals("none"))
        {
            headImg.texture = tex;
        }
        else
        {
            headImg.texture = texPhoto;
        }
    }
    #endregion
}
