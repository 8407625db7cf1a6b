/*
 * On Awake, resizes its RectTransform from RateAdaptation's scale and game size when Rate is -1 or
 * 1; other Rate values leave it unchanged.
 */
using UnityEngine;

public class VoteBackAdaptation : MonoBehaviour
{
	private void Awake()
	{
		if (RateAdaptation.Instance.Rate == -1)
		{
			(base.transform as RectTransform).sizeDelta = new Vector2(1920f * RateAdaptation.Instance.scaleXY.y, RateAdaptation.Instance.GameHeight);
		}
		else if (RateAdaptation.Instance.Rate == 1)
		{
			(base.transform as RectTransform).sizeDelta = new Vector2(RateAdaptation.Instance.GameWidth, 1080f * RateAdaptation.Instance.scaleXY.x);
		}
	}
}
