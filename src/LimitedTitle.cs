/*
 * Header for one group of limited furniture, showing its title and an "(unlocked/total)" counter.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 家具限定主题类
/// </summary>
public class LimitedTitle : MonoBehaviour
{
    [SerializeField]
    private Text unlockCountText;
    [SerializeField]
    private Text title;
    /// <summary>
    /// Must be set before UnlockCount, whose setter formats with it.
    /// </summary>
    public int totleCount;
    private int unlockCount;

    public int UnlockCount
    {
        get
        {
            return unlockCount;
        }
        set
        {
            unlockCount = value;
            unlockCountText.text = string.Format("({0}/{1})", unlockCount, totleCount);
            // The text turns green once the counts match; nothing here sets it back.
            if (unlockCount == totleCount)
            {
                unlockCountText.color = Color.green;
            }
        }
    }

    public void InitTitleName(string temp)
    {
        title.text = temp;
    }

}
