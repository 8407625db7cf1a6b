/*
 * Slides the vote photo panel horizontally with chained DOTween steps, entering from one game
 * width to the right and leaving one game width to the left.
 */
using UnityEngine;
using DG.Tweening;

namespace XLua {
    [ReflectionUse]
    [Hotfix]
    public class VotePhotoMoveAnim : MonoBehaviour {
        [SerializeField]
        RectTransform panelRt;


        public void ShowAnim() {
            float moveX = RateAdaptation.Instance.GameWidth;
            panelRt.anchoredPosition = new Vector2(moveX, panelRt.anchoredPosition.y);
            // Each step starts in the previous OnComplete, so the panel overshoots to -24 before
            // settling at 0, over 0.78 seconds in all.
            panelRt.DOLocalMoveX(moveX, 0.14f).OnComplete(() => {
                panelRt.DOLocalMoveX(-24, 0.44f).OnComplete(() => {
                    panelRt.DOLocalMoveX(0, 0.2f);
                });
            });
        }

        public void HideAnim() {
            float moveX = RateAdaptation.Instance.GameWidth;
            panelRt.anchoredPosition = new Vector2(0, panelRt.anchoredPosition.y);
            // The panel first nudges right by 24, then slides out over 0.4 seconds.
            panelRt.DOLocalMoveX(24, 0.14f).OnComplete(() => {
                panelRt.DOLocalMoveX(-moveX, 0.4f);
            });
        }
    }
}
