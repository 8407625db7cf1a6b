/*
 * A toggle button for one filter entry. Init sets its label, typeID and callbacks, and sizes the
 * button from the label's glyph widths; a toggle then reports the typeID to the add or remove
 * callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class TextItem : MonoBehaviour
{
    [SerializeField]
    Toggle toggle = null;
    [SerializeField]
    LayoutElement layout = null;
    [SerializeField]
    Text txtOn = null;
    [SerializeField]
    Text txtOff = null;

    int need;
    Action<int> addNeedCallback;
    Action<int> delNeedCallback;

    public float BtnLength { get; private set; }

    public void Init(int need, string needStr, Action<int> addNeedCallback, Action<int> delNeedCallback)
    {
        this.need = need;
        this.addNeedCallback = addNeedCallback;
        this.delNeedCallback = delNeedCallback;

        txtOn.text = needStr;
        txtOff.text = needStr;
        toggle.isOn = false;
        InitBtnLength(needStr);
    }

    void InitBtnLength(string needStr)
    {
        // Width is 20 of padding plus each glyph's advance at size 36, so three glyphs with
        // advance 30 give 110.
        var length = 20f;
        //提前请求字符
        txtOff.font.RequestCharactersInTexture(needStr, 36, FontStyle.Normal);
        foreach (var str in needStr)
        {
            CharacterInfo ch;
            //获取字符的宽度
            txtOff.font.GetCharacterInfo(str, out ch, 36);
            length += ch.advance;
        }
        BtnLength = length;
        // FiltrateMgr reads BtnLength for row wrapping, and preferredWidth sizes the button in its
        // layout group.
        layout.preferredWidth = length;
    }

    public void CloseLayout()
    {
        layout.enabled = false;
    }

    public void Reset()
    {
        // Only a toggle that is on is changed.
        if (toggle.isOn)
        {
            SetToggle(false);
        }
    }

    public bool SetToggleOn(int need)
    {
        // Returns whether this item matched, so the caller can stop searching; an item that
        // doesn't match is left as it is.
        var isOn = this.need == need;
        if (isOn)
        {
            SetToggle(true);
        }
        return isOn;
    }

    void SetToggle(bool isOn)
    {
        // Assigns only when the state actually changes.
        if (toggle.isOn != isOn)
        {
            toggle.isOn = isOn;
        }
    }

    void CallbackFun(bool isOn)
    {
        // The null-conditional calls let an item run without callbacks.
        if (isOn)
        {
            addNeedCallback?.Invoke(need);
        }
        else
        {
            delNeedCallback?.Invoke(need);
        }
    }

    public void OnClickToggle(bool isOn)
    {
        // Plays the click sound, then reports the new state to the callbacks.
        MusicTool.Instance.PlaySound();
        CallbackFun(isOn);
    }
}
