// Stand-in for UnityEngine.UI's controls: they keep their values and events; a test clicks by invoking them.
// Setting a value through its setter raises onValueChanged as Unity does; the WithoutNotify forms do not.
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

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData eventData) { if (clickable(eventData)) onClick.Invoke(); }
        internal override Object clone(Dictionary<object, object> map) { var c = (Button)base.clone(map); c.onClick = new ButtonClickedEvent(); return c; }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        bool _on;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public bool isOn { get => _on; set => set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => set(value, false);
        void set(bool value, bool notify)
        {
            if (_on == value) return;
            _on = value;
            if (notify) onValueChanged.Invoke(value);
        }
        public virtual void OnPointerClick(PointerEventData eventData) { if (clickable(eventData)) isOn = !isOn; }
        internal override Object clone(Dictionary<object, object> map) { var c = (Toggle)base.clone(map); c.onValueChanged = new ToggleEvent(); return c; }
    }

    // the range comes from scene content, which the stand-in does not have: until a range is set
    // (maxValue above minValue) the value is kept as set
    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float _value, _min, _max;
        bool _whole;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get => _min; set { _min = value; set(_value, true); } }
        public float maxValue { get => _max; set { _max = value; set(_value, true); } }
        public bool wholeNumbers { get => _whole; set { _whole = value; set(_value, true); } }
        public virtual float value { get => _value; set => set(value, true); }
        public virtual void SetValueWithoutNotify(float input) => set(input, false);
        void set(float input, bool notify)
        {
            float v = _max > _min ? Mathf.Clamp(input, _min, _max) : input;
            if (_whole) v = Mathf.Round(v);
            if (_value == v) return;
            _value = v;
            if (notify) onValueChanged.Invoke(v);
        }
        internal override Object clone(Dictionary<object, object> map) { var c = (Slider)base.clone(map); c.onValueChanged = new SliderEvent(); return c; }
    }

    public class Scrollbar : Selectable
    {
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        float _value;
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public float value { get => _value; set => set(value, true); }
        public virtual void SetValueWithoutNotify(float input) => set(input, false);
        void set(float input, bool notify)
        {
            float v = Mathf.Clamp01(input);
            if (_value == v) return;
            _value = v;
            if (notify) onValueChanged.Invoke(v);
        }
        internal override Object clone(Dictionary<object, object> map) { var c = (Scrollbar)base.clone(map); c.onValueChanged = new ScrollEvent(); return c; }
    }
}
