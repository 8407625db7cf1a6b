/*
 * Shows copies of the view's requirement rows in a popup, opened either plainly through Init or as
 * a timed popup through InitAuto. InitAuto plays a show animation and turns the shade on. After
 * 2.2 real-time seconds it plays the hide animation and has MainUI close the popup and run the
 * given callback. The click handlers give control back to the view, hide the popup and pass
 * requirement clicks on, as in the info popup.
 */
using System;
using System.Collections;
using UnityEngine;
using XLua;

/// <summary>
/// 设计需求弹窗管理器
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class PopupDesignNeedMgr : MonoBehaviour
{
    /// <summary>
    /// 关闭按钮
    /// </summary>
    [SerializeField]
    private GameObject closeBtnGo;

    /// <summary>
    /// 信息预制体
    /// </summary>
    [SerializeField]
    private GameObject infoGo;

    /// <summary>
    /// 需求条黑色阴影预制体
    /// </summary>
    [SerializeField]
    private GameObject needsShadeGo;

    /// <summary>
    /// 动画
    /// </summary>
    [SerializeField]
    private Animation anim;

    /// <summary>
    /// 需求条
    /// </summary>
    [SerializeField]
    private NeedCtrl[] needs;

    private ShopViewCore view;

    public void Init(ShopViewCore view)
    {
        this.view = view;
        closeBtnGo.SetActive(true);
        infoGo.SetActive(true);
        // Init keeps the row shade off; only the timed InitAuto turns it on.
        needsShadeGo.SetActive(false);
        InitProgress();
    }

    public void InitAuto(ShopViewCore view,Action callback)
    {
        this.view = view;
        anim.Play("NeedShow");
        closeBtnGo.SetActive(true);
        infoGo.SetActive(true);
        needsShadeGo.SetActive(true);
        InitProgress();
        // WaitForSecondsRealtime ignores Time.timeScale, so the popup still closes while the game
        // is paused. If the object is deactivated before the wait ends, Unity stops the coroutine
        // and the callback never runs.
        StartCoroutine(Wait(2.2f, ()=>
        {
            anim.Play("NeedHide");
            MainUI.Instance.HideNeedPopup(this.gameObject, callback);
        }));
    }

    /// <summary>
    /// 初始化进度
    /// </summary>
    private void InitProgress()
    {
        // Rows match the view's rows by index, as in the info popup, so needs must be at least as
        // long as view.needs.
        for (int i = 0; i < view.needs.Length; i++)
        {
            if (view.needs[i].gameObject.activeSelf)
            {
                needs[i].gameObject.SetActive(true);
                needs[i].CopyNeed(view.needs[i]);
            }
            else
            {
                needs[i].gameObject.SetActive(false);
            }
        }
    }

    private IEnumerator Wait(float second, Action callback)
    {
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    public void OnClickNeed1()
    {
        view.HandShowCtrl();
        MainUI.Instance.HidePopup(gameObject);
        view.OnClickNeed1();
    }

    public void OnClickNeed2()
    {
        view.HandShowCtrl();
        MainUI.Instance.HidePopup(gameObject);
        view.OnClickNeed2();
    }

    public void OnClickNeed3()
    {
        view.HandShowCtrl();
        MainUI.Instance.HidePopup(gameObject);
        view.OnClickNeed3();
    }

    public void OnClickClose()
    {
        // Close plays the click sound and hides the popup without passing any requirement click to
        // the view.
        MusicTool.Instance.PlaySound();
        view.HandShowCtrl();
        MainUI.Instance.HidePopup(gameObject);
    }
}
