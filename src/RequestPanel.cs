/*
 * Thin wrapper that forwards Init and Clean to its RequestUI list; ToTop does nothing.
 */
using UnityEngine;
using XLua;

[Hotfix]
[ReflectionUse]
public class RequestPanel : MonoBehaviour
{
    [SerializeField]
    private RequestUI requestUI;

    /// <summary>
    /// 初始化
    /// </summary>
    public void Init(CommunityPanelMgr mgr)
    {
        requestUI.Init(mgr);
    }

    public void ToTop()
    {
    }

    /// <summary>
    /// 离开面板时清理
    /// </summary>
    public void Clean()
    {
        requestUI.Clean();
    }
}
