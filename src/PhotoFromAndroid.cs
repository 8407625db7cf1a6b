using System;
using System.Collections;
using UnityEngine;
using XLua;

/// <summary>
/// Asks the phone's photo picker for a picture. The picker answers through UnitySendMessage to
/// this object with the path of the picked (and cropped) file, or an empty path when cancelled.
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class PhotoFromAndroid : MonoBehaviour
{
    const string PickerClass = "com.photo.PhotoPicker";

    static PhotoFromAndroid instance;
    public static PhotoFromAndroid Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("PhotoFromAndroid");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<PhotoFromAndroid>();
            }
            return instance;
        }
    }

    private AndroidJavaObject picker;
    private Action startCallback;
    private Action endCallback;
    private Action<Texture2D> callback;

    /// <summary>
    /// Opens the picker; size is the longest side of the picture asked for, isCrop asks for a
    /// square crop. startCallback runs when loading the picked file begins, endCallback when it
    /// ends, then callback gets the texture (null when the file could not be read).
    /// </summary>
    public void AndroidRequire(Action startCallback, Action endCallback, Action<Texture2D> callback, int size, bool isCrop)
    {
        this.startCallback = startCallback;
        this.endCallback = endCallback;
        this.callback = callback;
        if (picker == null)
        {
            picker = new AndroidJavaObject(PickerClass);
        }
        picker.Call("OpenPhoto", gameObject.name, "OnPhotoPicked", size, isCrop);
    }

    /// <summary>
    /// Called by the picker.
    /// </summary>
    void OnPhotoPicked(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return;
        }
        startCallback?.Invoke();
        StartCoroutine(LoadPhoto(path));
    }

    IEnumerator LoadPhoto(string path)
    {
        WWW www = new WWW("file://" + path);
        yield return www;
        endCallback?.Invoke();
        callback?.Invoke(string.IsNullOrEmpty(www.error) && www.bytes.Length > 0 ? www.texture : null);
        www.Dispose();
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
