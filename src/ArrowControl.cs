/*
 * Each frame, shows or hides the up and down arrows from the content's vertical anchored position.
 */
using UnityEngine;

/// <summary>
/// 设置滑动组件滑动到顶部底部是否显示箭头
/// </summary>
public class ArrowControl : MonoBehaviour
{
    [SerializeField]
    private GameObject upArrow;			//上箭头
    [SerializeField]
    private GameObject downArrow;       //下箭头
    [SerializeField]
    private RectTransform content;      //滑动组件

    void Update()
    {
        if (content.anchoredPosition.y < .5f)
        {
            upArrow.SetActive(false);
        }
        else
        {
            upArrow.SetActive(true);
        }
        // Past this fixed offset the down arrow is hidden.
        if (content.anchoredPosition.y > 4120)
        {
            downArrow.SetActive(false);
        }
        else
        {
            downArrow.SetActive(true);
        }
    }
}
