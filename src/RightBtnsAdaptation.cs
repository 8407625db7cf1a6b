/*
 * Sets a button layout's padding and spacing from how far the game height exceeds 1080. It lets
 * the layout arrange once, then disables it so the positions stay fixed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using XLua;
using System.Collections.Generic;

[Hotfix]
[ReflectionUse]
public class RightBtnsAdaptation : MonoBehaviour {

    [SerializeField]
    VerticalLayoutGroup layoutBtns;

    void Awake()
    {
        Init();
    }

    void Init()
    {
        // 设置间距

        // 设计图高度和实际高度差值(偏移高度)。
        layoutBtns.enabled = true;
        float diff = RateAdaptation.Instance.GameHeight - 1080;
        // Example: height 1440 gives diff 360, so top 146, bottom 136 and spacing 72, each
        // truncated to an int.
        layoutBtns.padding.top = (int)(diff * 80 / 360 + 66);
        layoutBtns.padding.bottom = (int)(diff * 80 / 360 + 56);
        layoutBtns.spacing = (int)(diff * 40 / 360 + 32);

        // 关闭布局器
        StartCoroutine(CloseLayout());
    }

    IEnumerator CloseLayout()
    {
        yield return null;
        layoutBtns.enabled = false;
    }
}
