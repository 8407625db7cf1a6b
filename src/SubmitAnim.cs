/*
 * Plays the submit animation for a finished work: Init picks the framed or full-size layout from
 * the mission's first scene, and StartPlayAnim loads the photo, plays the animation and particles,
 * then after a delay tweens the photo onto the wall's position and scale. Control then passes to
 * the wall's callback with a continuation that restores the slider, may start a guide and destroys
 * this object.
 */
using UnityEngine;
using DG.Tweening;
using XLua;
using System.Collections;
using UnityEngine.UI;

[Hotfix]
[ReflectionUse]
public class SubmitAnim : MonoBehaviour
{
    [SerializeField]
    private Animation anim;
    [SerializeField]
    private ParticleSystem particleL, particleR;
    [SerializeField]
    private RectTransform worksRt, worksFullRt;
    [SerializeField]
    private RawImage rawPhoto, rawPhotoFull;
    [SerializeField]
    private CanvasGroup canPanel;

    private GameLevelMgr wall;
    public void Init(GameLevelMgr wall)
    {
        this.wall = wall;
        gameObject.SetActive(true);
        canPanel.alpha = 1;
        canPanel.blocksRaycasts = true;
        int sceneId = MissionMeta.Get(wall.missionId).Scene[0];
        // Scene ids below 30000 use the framed layout at 1.6 scale; others use the full layout at
        // 2.
        if (sceneId < 30000)
        {
            worksRt.localScale = new Vector3(1.6f, 1.6f, 1.6f);
            StartPlayAnim("An_Finish", worksRt, rawPhoto, wall.missionId, wall.callback);
        }
        else
        {
            worksFullRt.localScale = new Vector3(2f, 2f, 2f);
            StartPlayAnim("An_Finish_full", worksFullRt, rawPhotoFull, wall.missionId, wall.callback);
        }
    }

    private void StartPlayAnim(string animStr, RectTransform frame, RawImage photo, int missionId, System.Action<System.Action> callback)
    {
        // Photo is keyed by "userId_missionId" and assigned when it arrives; OnDisable cancels
        // pending loads for both images.
        RemoteTextureManager.Instance.AddWorksPicTask(string.Format("{0}_{1}", PlayerData.Instance.UserId, missionId), photo.gameObject, tex =>
        {
            photo.texture = tex;
        });
        frame.anchoredPosition = Vector2.zero;

        anim.Play(animStr);
        particleL.Play();
        particleR.Play();

        wall.InitUI(null);
        int worksCount = PlayerData.Instance.GetWorksCount();
        // Slider moves forward one step when the works count is a multiple of 6 (for example 12
        // but not 13), and the continuation moves it back.
        if (worksCount % 6 == 0)
        {
            wall.gameLevelSlider.MoveNext(1);
        }
        wall.hideGo.transform.localScale = Vector3.zero;
        // Timeline: 3 s of real time, a 1 s tween to wall.pos and wall.scale, a fade to alpha 0,
        // then 0.5 s before input is released and the wall callback runs.
        StartCoroutine(Wait(3, () =>
        {
            frame.DOScale(wall.scale, 1);
            DOTween.To(() => { return frame.anchoredPosition; }, x => { frame.anchoredPosition = x; }, wall.pos, 1).OnComplete(() =>
            {
                wall.hideGo.transform.localScale = Vector3.one;
                canPanel.alpha = 0;
                StartCoroutine(Wait(0.5f, () =>
                {
                    canPanel.blocksRaycasts = false;
                    // This object is destroyed only when the wall callback invokes this
                    // continuation.
                    callback(() =>
                    {
                        if (worksCount % 6 == 0)
                        {
                            wall.gameLevelSlider.MovePrevious(1);
                        }
                        if (PlayerData.Instance.GetWorksCount() >= 4)
                        {
                            GuideMgr.Instance.GuideCommendStar();
                        }
                        gameObject.SetActive(false);
                        Destroy(gameObject);
                    });
                }));
            });
        }));
    }

    private IEnumerator Wait(float second, System.Action callback)
    {
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    private void OnDisable()
    {
        // Guards against the texture manager instance being null before cancelling.
        if(RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(rawPhoto.gameObject);
            RemoteTextureManager.Instance.CancelTask(rawPhotoFull.gameObject);
        }
    }

}
