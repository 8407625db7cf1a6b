/*
 * On Awake, when the stored "xinshou" preference equals "1", replaces PlayerData's guide data with
 * ConnetGuideData's result.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using XLua;

public class TiaoguoYindao : MonoBehaviour
{
    private void Awake()
    {
        if (!PlayerPrefs.GetString("xinshou").Equals("1"))
            return;
        string str = "2222222222222";
        PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(str, 1);
    }
}
