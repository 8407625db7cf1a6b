/*
 * Fills reward labels once with localized captions and amounts from prize entry 1. It replays the
 * animation every time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuideRewardAnimation : MonoBehaviour
{
    public Animation ani;
    [SerializeField]
    private Text badage;
    [SerializeField]
    private Text lives;
    [SerializeField]
    private Text diamonds;
    [SerializeField]
    private Text coins;

    [SerializeField]
    private Text badstr;
    [SerializeField]
    private Text livstr;
    [SerializeField]
    private Text diastr;
    [SerializeField]
    private Text coistr;

    /// <summary>
    /// Plays again on every activation, so reopening the reward shows the animation from the start.
    /// </summary>
    void OnEnable()
    {
        ani.Play();
    }

    /// <summary>
    /// Runs once per object, so the labels keep the table values read at first activation. Each
    /// label is optional and null fields are skipped. Amount labels read caption + "+" + amount;
    /// for example, the medal label uses text 11123 followed by PrizeMeta 1's Medal.
    /// </summary>
    void Awake()
    {
        if (badage != null)
        {
            badage.text = TextContentMeta.Get(11123).TextContent + "+" + PrizeMeta.Get(1).Medal;
        }
        if (lives != null)
        {
            lives.text = TextContentMeta.Get(11053).TextContent + "+" + PrizeMeta.Get(1).Power;
        }
        if (diamonds != null)
        {
            diamonds.text = TextContentMeta.Get(11051).TextContent + "+" + PrizeMeta.Get(1).Diamond;
        }
        if (coins != null)
        {
            coins.text = TextContentMeta.Get(11052).TextContent + "+" + PrizeMeta.Get(1).Coin;
        }
        if (badstr != null)
        {
            badstr.text = TextContentMeta.Get(20042).TextContent;
        }
        if (livstr != null)
        {
            livstr.text = TextContentMeta.Get(20045).TextContent;
        }
        if (diastr != null)
        {
            diastr.text = TextContentMeta.Get(20044).TextContent;
        }
        if (coistr != null)
        {
            coistr.text = TextContentMeta.Get(20043).TextContent;
        }
    }
}
