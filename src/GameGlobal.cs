/*
 * Keeps one persistent component that sets up the game once at startup. The first instance to wake
 * registers itself and survives scene loads. It then stores a default language preference,
 * initializes MetaManager and fixes quality, frame-rate and touch settings. Any later copy
 * destroys its own GameObject before doing any of that setup.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;


[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class GameGlobal : MonoBehaviour
{
    private static GameGlobal instance;
    public static GameGlobal Instance
    {
        get
        {
            return instance;
        }

        private set
        {
            instance = value;
        }
    }
    void Awake()
    {
        // A duplicate removes its whole GameObject and returns at once, so the language, metadata
        // and quality setup only ever run for the registered instance.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        // The language preference is written before MetaManager.Init runs, so it already exists
        // during that initialization.
        ChangeLanguage();
        MetaManager.Instance.Init(false); //初始化策划数据
        QualitySettings.antiAliasing = 0;
        QualitySettings.vSyncCount = 0;
        QualitySettings.shadowResolution = ShadowResolution.Medium;  //设置质量
        QualitySettings.shadowProjection = ShadowProjection.StableFit;
        Application.targetFrameRate = 30;
        Input.multiTouchEnabled = false;
    }

    private void ChangeLanguage()
    {
        // Only runs when nothing is stored yet, so a saved choice is never overwritten. A system
        // language outside the listed eleven falls back to "English"; for example, a Chinese
        // system stores "English".
        if (PlayerPrefs.GetString("SetLanguage_") != string.Empty)
            return;
        if(Application.systemLanguage ==SystemLanguage.English ||
            Application.systemLanguage==SystemLanguage.German ||
            Application.systemLanguage==SystemLanguage.French ||
            Application.systemLanguage==SystemLanguage.Italian ||
            Application.systemLanguage==SystemLanguage.Spanish ||
            Application.systemLanguage==SystemLanguage.Portuguese ||
            Application.systemLanguage==SystemLanguage.Russian ||
            Application.systemLanguage==SystemLanguage.Japanese ||
            Application.systemLanguage == SystemLanguage.Korean ||
            Application.systemLanguage == SystemLanguage.Thai ||
            Application.systemLanguage == SystemLanguage.Indonesian
         )
            PlayerPrefs.SetString("SetLanguage_", Application.systemLanguage.ToString());
        else
            PlayerPrefs.SetString("SetLanguage_", "English");
    }
    void OnDestroy()
    {
        // Only the registered instance clears the static reference, so destroying a duplicate
        // leaves Instance pointing at the surviving object.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
