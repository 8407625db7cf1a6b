// Stand-in for UnityEngine.UI.Selectable, Button, Toggle, ToggleGroup and InputField: values are held and events invoke their listeners.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour
    {
        Image m_Image;

        public bool interactable { get; set; } = true;

        // The graphic the selectable tints; the Image on the same object unless one is set.
        public Image image
        {
            get { return m_Image != null ? m_Image : GetComponent<Image>(); }
            set { m_Image = value; }
        }

        // False as well when a CanvasGroup above turns interaction off.
        public virtual bool IsInteractable()
        {
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.interactable) return false;
            return interactable;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        // A click on an active, interactable button invokes onClick.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        bool m_IsOn;
        ToggleGroup m_Group;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null) m_Group.Unregister(this);
                m_Group = value;
                if (m_Group != null)
                {
                    m_Group.Register(this);
                    if (m_IsOn && IsActive()) m_Group.TurnOthersOff(this);
                }
            }
        }

        // Setting a new value invokes onValueChanged; within an active group, turning one on turns
        // the others off, and the last one on stays on unless the group allows all off (and, as in
        // Unity, still sends its event, true: a click on the selected tab selects it again).
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                bool grouped = m_Group != null && m_Group.isActiveAndEnabled && IsActive();
                if (!value && grouped && !m_Group.allowSwitchOff && !m_Group.AnyOtherOn(this)) { onValueChanged.Invoke(true); return; }
                m_IsOn = value;
                if (value && grouped) m_Group.TurnOthersOff(this);
                onValueChanged.Invoke(m_IsOn);
            }
        }

        // A click flips the toggle when it is active and interactable.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }

        // Only enabled toggles belong to their group.
        protected virtual void OnEnable() { if (m_Group != null) m_Group.Register(this); }
        protected virtual void OnDisable() { if (m_Group != null) m_Group.Unregister(this); }
    }

    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        internal void Register(Toggle t) { if (!m_Toggles.Contains(t)) m_Toggles.Add(t); }
        internal void Unregister(Toggle t) { m_Toggles.Remove(t); }
        internal bool AnyOtherOn(Toggle t) { return m_Toggles.Exists(o => o != t && o != null && o.isOn); }

        internal void TurnOthersOff(Toggle on)
        {
            foreach (Toggle t in m_Toggles.ToArray())
                if (t != on && t != null && t.isOn) t.isOn = false;
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }

        string m_Text = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        // A new text invokes onValueChanged.
        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(m_Text);
            }
        }

        // Gives the field the keyboard focus; the stand-in has no keyboard, so nothing follows.
        public void ActivateInputField() { }
    }
}
