/*
 * Swaps two pairs of labels by how far a target rect has risen above a scroll rect, checked every
 * LateUpdate. The switch distance is scaled by screen aspect ratio. Setting IsGuide pauses the
 * switching and toggles the bottom objects at the end of the frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using XLua;

/// <summary>
/// fix label when position changed
/// </summary>
[Hotfix]
[ReflectionUse]
public class ScrollSwitchLabel : MonoBehaviour
{

    public RectTransform targetRt;
    public RectTransform scrollRt;
    public RectTransform label0Rt;
    public GameObject[] showLabel;
    public GameObject[] hideLabel;
    public float interval = 100f;
    public GameObject[] bottomObj;

    private bool isGuide;
    public bool IsGuide
    {
        set
        {
            isGuide = value;
            // GuideFunc sets every bottom object to the opposite of value, then forces
            // bottomObj[0] back on.
            StartCoroutine(GuideFunc(value));
        }
    }
    IEnumerator GuideFunc(bool value)//引导中若改变素材居中状态，会由于WQ滑动组件的原因导致显示错位，引导结束收到回调后改回，等待一帧排除现象
    {
        yield return new WaitForEndOfFrame();
        var objs = bottomObj;
        for(int i=0;i<objs.Length;++i)
        {
            var o = objs[i];
            o.SetActive(!value);
        }
        //boy居中在空界面
        bottomObj[0].SetActive(true);
    }

    void Awake()
    {
        float f = (float)Screen.width / (float)Screen.height;
        if (f < 2f)
        {
            // Below ratio 2, interval shifts by 300 per unit of difference from 16:9: 16:9 keeps
            // 100, 4:3 gives about 233, 1.9 gives about 63.
            interval = interval - ((f - 1.7777778f) * 10f) * 30;
        }
    }

    void LateUpdate()
    {
        if (isGuide)
        {
            return;
        }
        // Shows label 0 only when label0Rt has children and the target sits more than interval
        // above the scroll rect in world y.
        if (targetRt.position.y - scrollRt.position.y > interval && label0Rt.childCount > 0)
        {
            // The activeSelf checks skip SetActive calls when the labels are already in the wanted
            // state.
            if (showLabel[1].activeSelf || hideLabel[0].activeSelf)
            {
                showLabel[0].SetActive(true);
                hideLabel[0].SetActive(false);

                showLabel[1].SetActive(false);
                hideLabel[1].SetActive(true);
            }


        }
        else
        {
            if (showLabel[0].activeSelf || hideLabel[1].activeSelf)
            {
                showLabel[0].SetActive(false);
                hideLabel[0].SetActive(true);

                showLabel[1].SetActive(true);
                hideLabel[1].SetActive(false);
            }
        }
    }
}
