// Stand-in for UnityEngine.UI's controls: they keep their values and events; a test clicks by invoking them.
// Setting a value through its setter raises onValueChanged as Unity does.
// Listeners are added at run time, which Instantiate does not copy: a copy starts with empty events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public virtual bool IsInteractable() => interactable;
        // a click counts on an active, interactable control, with the left button
        internal bool clickable(PointerEventData eventData) => (eventData == null || eventData.button == PointerEventData.InputButton.Left) && isActiveAndEnabled && IsInteractable();
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        internal override Object clone(Dictionary<object, object> map) { var c = (Button)base.clone(map); c.onClick = new ButtonClickedEvent(); return c; }
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        bool _on;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public bool isOn { get => _on; set => set(value); }
        void set(bool value)
        {
            if (_on == value) return;
            _on = value;
            onValueChanged.Invoke(value);
        }
        internal override Object clone(Dictionary<object, object> map) { var c = (Toggle)base.clone(map); c.onValueChanged = new ToggleEvent(); return c; }
    }

    // the range comes from scene content, which the stand-in does not have: the value is kept as set
    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float _value;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public virtual float value { get => _value; set => set(value); }
        void set(float v)
        {
            if (_value == v) return;
            _value = v;
            onValueChanged.Invoke(v);
        }
        internal override Object clone(Dictionary<object, object> map) { var c = (Slider)base.clone(map); c.onValueChanged = new SliderEvent(); return c; }
    }
}
