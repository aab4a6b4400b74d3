// Stand-in for UnityEngine.UI.InputField: its text, focus and events; setting text raises onValueChanged,
// leaving the field raises onEndEdit.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        string _text = "";
        bool focused;
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public string text { get => _text; set => set(value); }
        void set(string input)
        {
            input ??= "";
            if (_text == input) return;
            _text = input;
            onValueChanged.Invoke(input);
        }
        public bool isFocused => focused;
        public void ActivateInputField() { if (isActiveAndEnabled && IsInteractable()) focused = true; }
        public void DeactivateInputField()
        {
            if (!focused) return;
            focused = false;
            onEndEdit.Invoke(_text);
        }
        public virtual void OnPointerClick(PointerEventData eventData) { if (clickable(eventData)) ActivateInputField(); }
        // a copy starts unfocused and without the listeners (added at run time)
        internal override Object clone(Dictionary<object, object> map)
        {
            var c = (InputField)base.clone(map);
            c.focused = false;
            c.onValueChanged = new OnChangeEvent(); c.onEndEdit = new SubmitEvent(); c.onSubmit = new SubmitEvent();
            return c;
        }
    }
}
