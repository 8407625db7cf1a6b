/*
 * Enlarges the photo rect to 1912 by 1072 on Awake whenever RateAdaptation reports a nonzero Rate.
 */
using UnityEngine;

namespace XLua {
    [ReflectionUse]
    [Hotfix]
    public class VotePhotoFullAdaptation : MonoBehaviour {
        [SerializeField]
        RectTransform photoRt;

        void Awake() {
            if (RateAdaptation.Instance.Rate != 0)
                photoRt.sizeDelta = new Vector2(1912f, 1072f);
        }
    }
}
