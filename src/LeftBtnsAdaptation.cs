/*
 * Scales and shifts two background RectTransforms and sets the left padding of a vertical layout,
 * all according to the rate read from RateAdaptation.Instance. Awake computes the scale and offset
 * for that rate before calling InitLeftPanel2 and InitRimback, which apply them.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix]
[ReflectionUse]
public class LeftBtnsAdaptation : MonoBehaviour
{
    [SerializeField]
    RectTransform rimBackGo;
    [SerializeField]
    RectTransform centerGo;
    [SerializeField]
    VerticalLayoutGroup leftPanel2;

    /// <summary>
    /// Awake computes only the pair that matches Rate. The other pair keeps its default of zero.
    /// </summary>
    float long_Scale;
    float wide_Scale;
    float long_OffsetY;
    float wide_OffsetX;
    int Rate;
    void Awake()
    {
        Rate = RateAdaptation.Instance.Rate;
        if (Rate == 1)
        {
            // Example: GameWidth 2160 gives a scale of 1.125 and an offset of 240 * 0.119 = 28.56,
            // which InitRimback applies downward.
            long_Scale = RateAdaptation.Instance.GameWidth / 1920f;
            long_OffsetY = (RateAdaptation.Instance.GameWidth - 1920) * 0.119f;
        }
        else if (Rate == -1)
        {
            wide_Scale = RateAdaptation.Instance.GameHeight / 1080f;
            wide_OffsetX = (RateAdaptation.Instance.GameHeight - 1080) * 0.527f;
        }
        InitLeftPanel2();
        InitRimback();
    }

    #region 适应 左侧第二部分 按钮（高分 大分辨率屏幕 / 宽的设备 时使用）
    void InitLeftPanel2()
    {
        // Rate 1 gets the larger padding. Rates 0 and -1 both take 65.
        if (Rate == 1)
        {
            leftPanel2.padding.left = 85;
        }
        else
        {
            leftPanel2.padding.left = 65;
        }
    }
    #endregion

    void InitRimback()
    {
        // 设计分辨率下
        if (Rate == 0)
        {
            rimBackGo.localScale = new Vector3(1f, 1f, 1f);
            centerGo.localScale = new Vector3(1f, 1f, 1f);

            rimBackGo.localPosition = new Vector3(0f, 0f, 0f);
            centerGo.localPosition = new Vector3(0f, 0f, 0f);
        }
        else if (Rate == 1)
        {
            rimBackGo.localScale = new Vector3(long_Scale, long_Scale, 1f);
            centerGo.localScale = new Vector3(long_Scale, long_Scale, 1f);

            rimBackGo.localPosition = new Vector3(0f, -long_OffsetY, 0f);
            centerGo.localPosition = new Vector3(0f, -long_OffsetY, 0f);
        }
        else
        {
            // Any Rate other than 0 or 1 comes here and uses the wide values, which Awake sets
            // only for -1. The shift is leftward along x.
            rimBackGo.localScale = new Vector3(wide_Scale, wide_Scale, 1f);
            centerGo.localScale = new Vector3(wide_Scale, wide_Scale, 1f);

            rimBackGo.localPosition = new Vector3(-wide_OffsetX, 0f, 0f);
            centerGo.localPosition = new Vector3(-wide_OffsetX, 0f, 0f);
        }
    }
}
