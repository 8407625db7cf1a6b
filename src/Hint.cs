/*
 * A short message popup. Init activates it, sets the text from a text id or a plain string, and
 * restarts the animation. AnimationEnd deactivates it again.
 */
using UnityEngine;
using UnityEngine.UI;

public class Hint : MonoBehaviour
{
    [SerializeField]
    private Animation ani;
    [SerializeField]
    private Text text;

    public bool isPlaying { get { return ani.isPlaying; } }

    void OnEnable()
    {
    }

    public void Init(int index)
    {
        gameObject.SetActive(true);
        text.text = TextContentMeta.GetText(index);
        // Stops any playback in progress so that a repeated Init restarts the clip rather than
        // letting it run on.
        if (ani.isPlaying)
        {
            ani.Stop();
        }
        ani.Play();
    }

    public void Init(string str)
    {
        gameObject.SetActive(true);
        text.text = str;
        if (ani.isPlaying)
        {
            ani.Stop();
        }
        ani.Play();
    }

    public void AnimationEnd()
    {
        gameObject.SetActive(false);
    }
}
