/*
 * Resizes the side and photo rects to fixed sizes on Awake when RateAdaptation reports a Rate of
 * -1; other rates keep the sizes set in the scene.
 */
#pragma warning disable 1591
using UnityEngine;
using XLua;

[ReflectionUse]
[Hotfix(HotfixFlag.Stateless)]
public class VotePhotoAdaptation : MonoBehaviour
{
    [SerializeField] private RectTransform sideRt;
    [SerializeField] private RectTransform photoRt;

    private void Awake()
    {
        if (RateAdaptation.Instance.Rate == -1)
        {
            sideRt.sizeDelta = new Vector2(1433, 1126);
            photoRt.sizeDelta = new Vector2(1425, 1188);
        }
    }
}
