/*
 * Represents one selectable color choice. Init stores an id and two callbacks and shows the given
 * sprite. OnClickToggle plays a sound, then passes the id to the add callback when switched on or
 * to the delete callback when switched off. SetToggleOn and Reset let the owner drive the toggle
 * from code.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using XLua;

// favorite color item
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class ColorItem : MonoBehaviour {

    [SerializeField]
    private Toggle toggle;

    [SerializeField]
    private Image imgBack;

    private int need;
    Action<int> addNeedCallback;
    Action<int> delNeedCallback;

    public void Init(int need, Sprite needColor, Action<int> addNeedCallback, Action<int> delNeedCallback)
    {
        this.need = need;
        this.addNeedCallback = addNeedCallback;
        this.delNeedCallback = delNeedCallback;

        imgBack.sprite = needColor;
        // Starts unchecked so a reused item keeps no earlier selection.
        toggle.isOn = false;
    }

    public void Reset()
    {
        if (toggle.isOn == true)
        {
            SetToggle(false);
        }
    }

    // toggle on by id
    public bool SetToggleOn(int need)
    {
        // Returns whether the id matched, so a caller looping over items can tell which one took
        // the selection; items that don't match are left unchanged.
        bool result = (this.need == need);

        if (result == true)
        {
            SetToggle(true);
        }
        return result;
    }

    // toggle auto change
    void SetToggle(bool isOn)
    {
        // Writes isOn only on a real change, so setting the current state again does nothing.
        if (toggle.isOn != isOn)
        {
            toggle.isOn = isOn;
        }
    }

    // call back
    void CallbackFun(bool isOn)
    {
        if (isOn == true)
        {
            if (addNeedCallback != null)
            {
                addNeedCallback(need);
            }
        }
        else
        {
            if (delNeedCallback != null)
            {
                delNeedCallback(need);
            }
        }
    }

    public void OnClickToggle(bool isOn)
    {
        MusicTool.Instance.PlaySound();
        CallbackFun(isOn);
    }
}
