/*
 * Shows one prize cell in the level-up list. Init shows the level digits and requests the prize
 * picture, placing the same texture in a gray and a colour RawImage with the colour one hidden.
 * ChangeImage runs a fade that raises the colour image while lowering the gray image and the level
 * marks, then hides the level group. OnDisable clears both textures and cancels pending picture
 * requests.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UpLvRect : MonoBehaviour
{
    [SerializeField]
    private RawImage rimPrizeColor;
    [SerializeField]
    private RawImage rimPrizeGray;
    [SerializeField]
    private GameObject LvGo;
    [SerializeField]
    private Image lvImg;
    [SerializeField]
    private Image oneImg;
    [SerializeField]
    private Image twoImg;
    [SerializeField]
    private Sprite[] num;

    private LevelPrizeMeta lvMeta;
    System.Action callback;

    public void Init(LevelPrizeMeta lvMeta)
    {
        this.lvMeta = lvMeta;
        SetLv(lvMeta.Levels);
        rimPrizeColor.gameObject.SetActive(false);
        rimPrizeColor.texture = null;
        rimPrizeGray.texture = null;
        // The request is keyed on the gray image's object, and its callback fills both images with
        // the one texture.
        RemoteTextureManager.Instance.AddSystemPicTask(lvMeta.Pic, rimPrizeGray.gameObject, (tex) => {
            rimPrizeColor.texture = tex;
            rimPrizeGray.texture = tex;
        });
    }

    void SetLv(int lv)
    {
        int one = lv / 10;
        int two = lv % 10;
        oneImg.gameObject.SetActive(one > 0);
        oneImg.sprite = num[one];
        twoImg.sprite = num[two];
    }

    public void ChangeImage(Action callback)
    {
        this.callback = callback;
        StartCoroutine(PlayAnim());
    }

    IEnumerator PlayAnim()
    {
        // The colour image is made fully transparent before it is activated, so it cannot appear
        // for a frame at full strength.
        rimPrizeColor.color = new Color(255, 255, 255, 0);
        rimPrizeColor.gameObject.SetActive(true);
        float changeA = 0f;
        float changeB = 1f;
        // The caller's callback runs as the fade starts, not after it ends.
        callback?.Invoke();
        // Each step changes alpha by 0.07, so the loop runs 15 steps (14*0.07 = 0.98 is still
        // below 1) and waits one fixed update between steps.
        while (changeA < 1)
        {
            changeA += 0.07f;
            changeB -= 0.07f;

            //灰色数字的切换
            oneImg.color = new Color(255, 255, 255, changeB * 255 / 255);
            twoImg.color = new Color(255, 255, 255, changeB * 255 / 255);
            lvImg.color = new Color(255, 255, 255, changeB * 255 / 255);

            rimPrizeColor.color = new Color(255, 255, 255, changeA * 255 / 255);
            rimPrizeGray.color = new Color(255, 255, 255, changeB * 255 / 255);
            yield return new WaitForFixedUpdate();
        }
        LvGo.SetActive(false);
    }

    IEnumerator Wait(float second, Action callback)
    {
        yield return new WaitForSecondsRealtime(second);
        callback?.Invoke();
    }

    private void OnDisable()
    {
        rimPrizeColor.texture = null;
        rimPrizeGray.texture = null;
        // Cancellation is skipped when no manager instance exists. It targets both image objects,
        // covering a request keyed on either one.
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(rimPrizeColor.gameObject);
            RemoteTextureManager.Instance.CancelTask(rimPrizeGray.gameObject);
        }
    }
}
