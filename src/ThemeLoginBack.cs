/*
 * Sets the login background when the component wakes: scales the rect to the screen adaptation
 * mode, shows either a stored theme image or the next image of a rotating set, then reloads meta
 * data if a language has been saved.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix]
[ReflectionUse]
public class ThemeLoginBack : MonoBehaviour
{
    [SerializeField]
    private RawImage LoginBackImg;
    [SerializeField]
    private RectTransform loginBackRect;
    private string PicName = null;

    private void Awake()
    {
        InitRate();
        PicName = PlayerPrefs.GetString("LoginBackImg", "l0");
        // The theme image is used only when the key exists and its value does not start with "l".
        if (PlayerPrefs.HasKey("ThemeBackImg") && PlayerPrefs.GetString("ThemeBackImg").Substring(0, 1) != "l")
        {
            LoginBackImg.texture = LoadImg("LoginBack/" + PlayerPrefs.GetString("ThemeBackImg"));
        }
        else
        {
            LoginBackImg.texture = LoadImg("LoginBack/" + PicName);
            // PicName is "l" followed by an index; the shown image is the stored one, and the next
            // launch gets l0 → l1 → l2 → l0.
            int i = int.Parse(PicName.Remove(0, 1));
            if (i < 2)
            {
                i++;
            }
            else
            {
                i = 0;
            }
            PicName = string.Format("l{0}", i);
            PlayerPrefs.SetString("LoginBackImg", PicName);
        }
        ChangeLanguage();
    }

    void InitRate()
    {
        // Rate 1 scales by width over 1920 (e.g. width 1440 gives 0.75), Rate 0 keeps scale 1, and
        // any other value scales by height over 1080.
        if (RateAdaptation.Instance.Rate == 1)
        {
            loginBackRect.localScale = new Vector3((float)RateAdaptation.Instance.GameWidth / 1920, (float)RateAdaptation.Instance.GameWidth / 1920, 1);
        }
        else if (RateAdaptation.Instance.Rate == 0)
        {
            loginBackRect.localScale = new Vector3(1, 1, 1);
        }
        else
        {
            loginBackRect.localScale = new Vector3((float)RateAdaptation.Instance.GameHeight / 1080, (float)RateAdaptation.Instance.GameHeight / 1080, 1);
        }
    }

    Texture2D LoadImg(string imgName)
    {
        imgName = imgName + ".jpg";
        WWW www = GlobalTools.GetLocalAsset(imgName);
        while (!www.isDone) ;
        return www.texture;
    }

    private void ChangeLanguage()
    {
        // GetString returns an empty string for a missing key, so the meta reload runs only when a
        // non-empty language has been saved.
        if (PlayerPrefs.GetString("SetLanguage_") == string.Empty)
        {
            return;
        }
        MetaManager.Instance.Init(true);
    }
}
