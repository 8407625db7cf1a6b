/*
 * Marks the guide as done by saving SKIP_GUIDE as "1" in PlayerPrefs.
 */
using UnityEngine;

public class GuideOver : MonoBehaviour
{

    public void OverGuide()
    {
        PlayerPrefs.SetString("SKIP_GUIDE", "1");
    }
}
