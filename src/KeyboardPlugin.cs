/*
 * Bridges to an Android keyboard. OpenKeyboard stores a callback and calls openKeyboard on the
 * current Unity activity with a packed string. The native side returns the text through
 * ReceiveInputAction, which forwards it to the stored callback.
 */
using System;
using UnityEngine;

public class KeyboardPlugin : MonoBehaviour
{

    private Action<string> callback;
    public static KeyboardPlugin Instance { get; private set; }

    private AndroidJavaObject jo;

    private AndroidJavaObject Jo
    {
        get
        {
            if (jo == null)
            {
                var jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            }
            return jo;
        }
    }

    public void OpenKeyboard(Action<string> callback, string txt, bool isMulti, int maxLength = 0)
    {
        this.callback = callback;
        // Packs the flags and text with dashes, e.g. true, 20 and "hi" give "True-20-hi".
        var info = string.Format("{0}-{1}-{2}", isMulti, maxLength, txt);

        Jo.Call("openKeyboard", info);
    }

    // call by native
    private void ReceiveInputAction(string txt)
    {
        if (callback != null)
        callback(txt);
    }

    void Start()
    {
        name = "KeyboardAndroid";
    }
    private void Awake()
    {
        // Keeps the first instance, and later ones don't replace it.
        if (Instance == null)
        {
            Instance = this;
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

}
