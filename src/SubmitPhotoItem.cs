/*
 * One slot in a photo-submission list. Init either loads an existing named photo remotely or shows
 * the empty "add" state. Add and change clicks request an image through PhotoFromAndroid;
 * StartLoadTex and EndLoadTex toggle the shade and spinner while it loads. SetPhotoCallBack sizes
 * the image, creates a new photo name and, for adds only, reports the slot number. Clicks within
 * 10 frames of the previous click are ignored.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class SubmitPhotoItem : MonoBehaviour
{
    [SerializeField]
    private RawImage rimPhoto;
    [SerializeField]
    private GameObject addPhotoGo;
    [SerializeField]
    private GameObject delPhotoGo;
    [SerializeField]
    private GameObject loadGo;
    [SerializeField]
    private GameObject shade;
    [SerializeField]
    private int photoSize = 180;

    private string photoName;
    private int number;
    private Action<int> addCallback;
    private Action<int> delCallback;
    public Texture2D PhotoTex
    {
        get
        {
            // Null when no texture is set or the texture is not a Texture2D.
            return rimPhoto.texture as Texture2D;
        }
    }
    public string PhotoName
    {
        get
        {
            return photoName;
        }
    }


    public void Init(string photoName, int number, Action<int> addCallback, Action<int> delCallback)
    {
        this.photoName = photoName;
        this.number = number;
        this.addCallback = addCallback;
        this.delCallback = delCallback;

        shade.SetActive(false);

        if (!string.IsNullOrEmpty(photoName))
        {
            loadGo.SetActive(true);
            rimPhoto.texture = null;
            RemoteTextureManager.Instance.AddSubmitPicTask(photoName, rimPhoto.gameObject, (tex) =>
             {
                 rimPhoto.texture = tex;
                 loadGo.SetActive(false);
             });
            addPhotoGo.SetActive(false);
            delPhotoGo.SetActive(true);
        }
        else
        {
            rimPhoto.texture = null;
            addPhotoGo.SetActive(true);
            delPhotoGo.SetActive(false);
            loadGo.SetActive(false);
        }
    }

    /// <summary>
    /// Does not switch the add/delete buttons; SetState does that.
    /// </summary>
    public void SetPhoto(string photoName, Texture2D photoTex = null)
    {
        this.photoName = photoName;
        rimPhoto.texture = photoTex;
    }

    public void SetState(bool isShowPhoto)
    {
        addPhotoGo.SetActive(!isShowPhoto);
        delPhotoGo.SetActive(isShowPhoto);
    }


    /// <summary>
    /// Remembers whether the pending pick was an add or a change, because the result arrives later
    /// in SetPhotoCallBack.
    /// </summary>
    private bool isAdd;
    private void AddPhoto(bool isAdd)
    {
        this.isAdd = isAdd;
        PhotoFromAndroid.Instance.AndroidRequire(StartLoadTex, EndLoadTex, SetPhotoCallBack, 960, true);
    }

    private void StartLoadTex()
    {
        shade.SetActive(true);
        loadGo.SetActive(true);
    }
    private void EndLoadTex()
    {
        shade.SetActive(false);
    }
    private void SetPhotoCallBack(Texture2D tex)
    {
        if (tex != null)
        {
            int wide;
            int height;
            // The short side becomes photoSize and the long side keeps the ratio; e.g. 360×240
            // with photoSize 180 gives 270×180.
            if (tex.width > tex.height)
            {
                height = photoSize;
                wide = Mathf.RoundToInt(photoSize * ((float)tex.width / tex.height));
            }
            else
            {
                wide = photoSize;
                height = Mathf.RoundToInt(photoSize * ((float)tex.height / tex.width));
            }
            (rimPhoto.transform as RectTransform).sizeDelta = new Vector2(wide, height);

            rimPhoto.texture = tex;
            addPhotoGo.SetActive(false);
            delPhotoGo.SetActive(true);

            // New name is "<UserId>_" plus server time as yyMMddHHmmssff, down to hundredths of a
            // second.
            photoName = string.Format("{0}_{1:yyMMddHHmmssff}", PlayerData.Instance.UserId, NetWork.Instance.SystemTime);

            // A change keeps the slot's number and does not notify; only an add calls addCallback.
            if (isAdd)
            {
                addCallback(number);
            }
        }

        // The spinner is hidden even when no texture came back.
        loadGo.SetActive(false);
    }

    private void DelPhoto()
    {
        delCallback(number);
    }


    /// <summary>
    /// Shared by all three buttons, so any click blocks the others for 10 frames.
    /// </summary>
    int lastFrame = 0;
    public void OnClickAddPhoto()
    {
        if (Time.frameCount - lastFrame<10)
        {
            return;
        }
        lastFrame = Time.frameCount;
        MusicTool.Instance.PlaySound();
        AddPhoto(true);
    }

    public void OnClickDelPhoto()
    {
        if (Time.frameCount - lastFrame < 10)
        {
            return;
        }
        lastFrame = Time.frameCount;
        MusicTool.Instance.PlaySound();
        DelPhoto();
    }

    public void OnClickChangePhoto()
    {
        if (Time.frameCount - lastFrame < 10)
        {
            return;
        }
        lastFrame = Time.frameCount;
        MusicTool.Instance.PlaySound();
        AddPhoto(false);
    }



    /// <summary>
    /// Cancels a pending remote load so its callback does not touch a disabled slot.
    /// </summary>
    void OnDisable()
    {
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(rimPhoto.gameObject);
        }
    }

}
