/*
 * Shows the reward popup after a level ends: Init sizes the top and bottom bars to the screen,
 * fills the level-progress text and vote button, and builds a list of prize rows with a positive
 * amount. PlayAnim then plays the main animation and starts each prize row's animation in turn.
 * The close and vote handlers play the end animation, wait for it, hide the panel through MainUI
 * and then run the stored callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using XLua;

[Hotfix]
[ReflectionUse]
public class GainExpAnim : MonoBehaviour
{
    [SerializeField]
    private Text txtInfo, txtExp, txtDaim, txtGold, txtBadge, txtHeart;
    [SerializeField]
    private CanvasGroup canMain, canExp, canDiam, canGold, canBadge, canHeart;
    [SerializeField]
    private Animation animMain, animExp, animDiam, animGold, animBadge, animHeart;
    [SerializeField]
    private GameObject toVoteGo, shadeGo,loadingGo;

    [SerializeField]
    private RectTransform top, bottom, img2, prizeRt;
    [SerializeField]
    private UGUISpriteAnimation frameAnim;

    /// <summary>
    /// Prize rows with a positive amount, in exp, diamond, gold, badge, heart order; rebuilt on
    /// each Init and read by PlayAnim and PlayAnimPrize.
    /// </summary>
    private List<Animation> animList;
    private int missionId;

    private System.Action callback;

    public void Init(int exp, RewardBean reward, bool isUpLv, int missionId, System.Action callback = null)
    {
        loadingGo.SetActive(false);
        // Bars are resized only when the adaptation rate is -1, and only if the offset is
        // positive.
        if (RateAdaptation.Instance.Rate == -1)
        {
            float height = 1920f * RateAdaptation.Instance.GameHeight / RateAdaptation.Instance.GameWidth;
            // Equals (height - 1080) / 2, truncated to int; for example a 3:4 height/width ratio
            // gives height 1440 and offsetY 180, while 9:16 gives 1080 and no change.
            int offsetY = (int)((height - 1080) * 180 / 360);
            if (offsetY > 0)
            {
                top.sizeDelta = new Vector2(top.sizeDelta.x, offsetY);
                bottom.sizeDelta = new Vector2(bottom.sizeDelta.x, offsetY);
                img2.anchoredPosition = new Vector2(img2.anchoredPosition.x, offsetY);
            }
        }

        this.missionId = missionId;
        this.callback = callback;

        if (!isUpLv)
        {
            int upLvExp = LevelPrizeMeta.GetMeta(ConfigMeta.Get(1).LevelLimit + 1).Exp - 1;
            if (PlayerData.Instance.Exp < upLvExp)
            {
                int lv = LevelPrizeMeta.GetLv(PlayerData.Instance.Exp);
                LevelPrizeMeta nextMeta = LevelPrizeMeta.GetMeta(lv + 1);
                // Example: level 5 with 420 exp when level 6 needs 500 fills the format with 6 and
                // 80.
                txtInfo.text = string.Format(TextContentMeta.GetText(11231), lv + 1, nextMeta.Exp - PlayerData.Instance.Exp);
            }
            else
            {
                txtInfo.text = TextContentMeta.GetText(11474);
            }
            txtInfo.gameObject.SetActive(true);

            // Vote button needs at least four works and a missionId other than 19999.
            toVoteGo.SetActive(PlayerData.Instance.GetWorksCount() >= 4 && missionId != 19999);
        }
        else
        {
            txtInfo.gameObject.SetActive(false);
            toVoteGo.SetActive(false);
        }

        animList = new List<Animation>();
        InitPrize(animExp, canExp, txtExp, exp, TextContentMeta.GetText(11104));
        InitPrize(animDiam, canDiam, txtDaim, reward.diamond, TextContentMeta.GetText(11051));
        InitPrize(animGold, canGold, txtGold, reward.gold, TextContentMeta.GetText(11052));
        // A badge count of exactly 1 uses a different label text.
        InitPrize(animBadge, canBadge, txtBadge, reward.badage, reward.badage == 1 ? TextContentMeta.GetText(11210) : TextContentMeta.GetText(11123));
        InitPrize(animHeart, canHeart, txtHeart, reward.power, TextContentMeta.GetText(11053));

        PlayAnim();
    }

    private void InitPrize(Animation anim, CanvasGroup can, Text txt, int count, string type)
    {
        // A count of zero or less hides the row and leaves it out of animList, so it is not
        // animated.
        if (count > 0)
        {
            can.alpha = 0;
            txt.text = string.Format("{0} {1}", count, type);
            anim.gameObject.SetActive(true);
            animList.Add(anim);
        }
        else
        {
            anim.gameObject.SetActive(false);
        }
    }

    private void PlayAnim()
    {
        // With more than three visible rows the prize container is offset 130 on x.
        prizeRt.anchoredPosition = animList.Count > 3 ? new Vector2(130, 0) : Vector2.zero;
        canMain.alpha = 1;
        frameAnim.Start();
        gameObject.SetActive(true);
        shadeGo.SetActive(true);
        animMain.Play("GainExp");
        StartCoroutine(PlayAnimPrize());
    }

    /// <summary>
    /// Each row starts 0.15 s after the previous in real time, so five rows start over 0.6 s
    /// regardless of Time.timeScale.
    /// </summary>
    private IEnumerator PlayAnimPrize()
    {
        foreach (Animation anim in animList)
        {
            anim.Play("GainExp_Prize");
            yield return new WaitForSecondsRealtime(0.15f);
        }
    }

    /// <summary>
    /// Delay matches the end animation before MainUI hides the panel; the callback runs only after
    /// hiding and only if not null.
    /// </summary>
    private IEnumerator Wait(float second, System.Action callback)
    {
        yield return new WaitForSecondsRealtime(second);
        MainUI.Instance.HideAnimPanel(gameObject, () =>
        {
            if (callback != null) callback();
        });
    }

    public void OnClickToVote()
    {
        MusicTool.Instance.PlaySound();
        loadingGo.SetActive(true);
        shadeGo.SetActive(true);
        // The end sequence runs from VoteMgr's completion callback, so the loading overlay stays
        // up until the vote panel reports back.
        MainUI.Instance.ShowFullPanel<VoteMgr>(false).Init(missionId, () =>
        {
            loadingGo.SetActive(false);
            animMain.Play("GainExp_end");
            StartCoroutine(Wait(0.67f, () => MainUI.Instance.HideGameLvPanel(false)));
        });
    }
    public void OnClickInfo()
    {
        MusicTool.Instance.PlaySound();
        CommonPopupMgr.Instance.ShowHelp(13166, 13167);
    }

    public void OnClickHide()
    {
        MusicTool.Instance.PlaySound();
        shadeGo.SetActive(true);
        animMain.Play("GainExp_end");
        // With no callback, CheckPassUpgrade runs at once rather than after the panel hides.
        StartCoroutine(Wait(0.67f, callback));

        if(callback == null)
        {
            MainUI.Instance.CheckPassUpgrade();
        }
    }
}
