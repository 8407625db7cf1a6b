using UnityEngine;
using XLua;

/// <summary>
/// Screen-ratio helper. The UI is laid out for 1920x1080 and the canvas keeps the screen's short
/// side at that size: a screen wider than 16:9 gets GameWidth above 1920 (Rate 1), a taller one
/// GameHeight above 1080 (Rate -1), 16:9 itself gives 1920x1080 (Rate 0).
/// </summary>
[Hotfix(HotfixFlag.Stateless), ReflectionUse]
public class RateAdaptation : MonoBehaviour
{
    // Rate values; MailScore compares Rate with these without a cast, so they are ints.
    public static class WHRate
    {
        public const int Rate16_9 = 0;
        public const int Rate19_9 = 1;
    }

    private static RateAdaptation instance;

    /// <summary>
    /// The Login scene reads it before the main scene places one, so the first read makes one.
    /// </summary>
    public static RateAdaptation Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("RateAdaptation");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<RateAdaptation>();
            }
            return instance;
        }
    }

    public int GameWidth { get; private set; }
    public int GameHeight { get; private set; }
    public int Rate { get; private set; }
    /// <summary>Canvas size over the design size, e.g. (1.22, 1) for 2340x1080.</summary>
    public Vector2 scaleXY { get; private set; }

    void Awake()
    {
        instance = this;
        // A screen of no size counts as the design size.
        int w = Screen.width > 0 ? Screen.width : 1920;
        int h = Screen.height > 0 ? Screen.height : 1080;
        Rate = w * 9 > h * 16 ? 1 : w * 9 < h * 16 ? -1 : 0;
        GameWidth = Rate == 1 ? Mathf.RoundToInt(1080f * w / h) : 1920;
        GameHeight = Rate == -1 ? Mathf.RoundToInt(1920f * h / w) : 1080;
        scaleXY = new Vector2(GameWidth / 1920f, GameHeight / 1080f);
    }
}
