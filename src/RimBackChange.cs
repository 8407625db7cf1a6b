/*
 * Stacks three background images for day, dusk and night, and shows one by moving it to the last
 * sibling and fading its alpha. Start loads and shows the day texture. RefreshTime then polls the
 * clock every 55 real-time seconds and cross-fades at the configured hours through ShowBackImage
 * and HideBackImage.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using XLua;
using System.Collections.Generic;
using System.Collections;

[Hotfix]
[ReflectionUse]
public class RimBackChange : MonoBehaviour {
    [SerializeField]
    RawImage ImgDay;
    [SerializeField]
    RawImage ImgDusk;
    [SerializeField]
    RawImage ImgNight;
    /// <summary>
    /// These hours of the day are compared with DateTime.Now.Hour to decide which image takes over.
    /// </summary>
    [SerializeField]
    int DayTime;
    [SerializeField]
    int DuskTime;
    [SerializeField]
    int NightTime;



    AssetBundle assetb;
    Tweener showAnim;
    int TimeHour;

    // Use this for initialization
    void Start()
    {
        ImgDay.texture = LoadImg("RimBack/Room1_001");
        ImgDay.transform.SetAsLastSibling();
        ImgDay.color = new Color(1, 1, 1, 1);
    }

    Texture2D LoadImg(string path)
    {
        Texture2D tex;
        string fullPath = path + ".jpg";
        WWW www = GlobalTools.LoadFromCacheOrDownload(string.Empty, fullPath, true);
        // Loops until the request reports done, so the texture is read before the WWW is disposed.
        while (!www.isDone) { }
        tex = www.textureNonReadable;
        www.Dispose();
        return tex;
    }

    #region 动态定时切换背景
    void Init()
    {
        TimeHour = System.DateTime.Now.Hour;
        // Example with DayTime 6, DuskTime 17 and NightTime 19: hours 17 and 18 show dusk, 19
        // through 5 show night, and 6 through 16 show day.
        if (TimeHour >= DuskTime && TimeHour < NightTime)
        {
            ImgDusk.transform.SetAsLastSibling();
            ImgDusk.color = new Color(1, 1, 1, 1);
        }
        else if (TimeHour >= NightTime || TimeHour < DayTime)
        {
            ImgNight.transform.SetAsLastSibling();
            ImgNight.color = new Color(1, 1, 1, 1);
        }
        else
        {
            ImgDay.transform.SetAsLastSibling();
            ImgDay.color = new Color(1, 1, 1, 1);
        }
    }

    public void RefreshTime()
    {
        TimeHour = DateTime.Now.Hour;
        int mt = DateTime.Now.Minute;
        // Switches only in minute zero of a boundary hour. The 55-second wait keeps polls under a
        // minute apart, so that window is not skipped.
        if (TimeHour == DuskTime && mt == 0)
        {
            ShowBackImage(ImgDusk);
            HideBackImage(ImgDay);

        }
        else if (TimeHour == NightTime && mt == 0)
        {

            ShowBackImage(ImgNight);
            HideBackImage(ImgDusk);
        }
        else if (TimeHour == DayTime && mt == 0)
        {
            ShowBackImage(ImgDay);
            HideBackImage(ImgNight);
        }
        StartCoroutine(Wait());
    }

    //显示背景图，并添加渐变动画
    public void ShowBackImage(RawImage showImg)
    {
        showImg.transform.SetAsLastSibling();
        showImg.color = new Color(1, 1, 1, 0);
        // Fades alpha from 0 to 1 over 5 seconds. showAnim holds only the latest tween, because
        // HideBackImage overwrites it too.
        showAnim = DOTween.ToAlpha(() => showImg.color, C => showImg.color = C, 1, 5);
    }
    //隐藏背景图，并添加渐隐动画
    public void HideBackImage(RawImage hideImg)
    {
        hideImg.color = new Color(1, 1, 1, 1);
        showAnim = DOTween.ToAlpha(() => hideImg.color, C => hideImg.color = C, 0, 5);
    }

    IEnumerator Wait()
    {
        yield return new WaitForSecondsRealtime(55);
        RefreshTime();
    }
    #endregion
}
