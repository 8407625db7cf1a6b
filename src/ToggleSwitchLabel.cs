/*
 * Shows OnGo when this object's Toggle is on and OffGo when off; Start applies the initial state.
 */
using UnityEngine;
using XLua;

/// <summary>
/// 切换开关动画
/// </summary>
[Hotfix]
[ReflectionUse]
public class ToggleSwitchLabel : MonoBehaviour
{
    public GameObject OnGo;

    public GameObject OffGo;

    void Start()
    {
        bool isOn = gameObject.GetComponent<UnityEngine.UI.Toggle>().isOn;
        OnClickToggle(isOn);
    }

    public void OnClickToggle(bool isOn)
    {
        OnGo.SetActive(isOn);
        OffGo.SetActive(!isOn);
    }
}
