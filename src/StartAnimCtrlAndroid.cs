/*
 * Waits for the Android side to report its start image done, then shows startGo. After half a
 * second of real time it calls the current activity's HidImage every 0.1 s until it returns true;
 * Jo fetches that activity from UnityPlayer once and caches it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections;
using UnityEngine.SceneManagement;

public class StartAnimCtrlAndroid : MonoBehaviour
{
    [SerializeField]GameObject startGo;
    private AndroidJavaObject jo;
    AndroidJavaObject Jo
    {
        get
        {
            if(jo == null)
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            }
            return jo;
        }
    }

    // Use this for initialization
    void Start()
    {
        StartCoroutine(CheckAnimEnd());
    }

    IEnumerator CheckAnimEnd()
    {
        yield return new WaitForSecondsRealtime(0.5f);
        while (!Jo.Call<bool>("HidImage"))
        {
            yield return new WaitForSecondsRealtime(0.1f);
        }
        startGo.SetActive(true);
    }

}
