// Stand-in for TextMesh Pro (TMPro): its text, input field and dropdown keep their values and events
// like their UnityEngine.UI counterparts and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        string _text = "";
        public virtual string text { get => _text; set => _text = value ?? ""; }
        public float fontSize { get; set; } = 36f;
    }
    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        string _text = "";
        bool focused;
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public string text { get => _text; set => set(value, true); }
        public void SetTextWithoutNotify(string input) => set(input, false);
        void set(string input, bool notify)
        {
            input ??= "";
            if (_text == input) return;
            _text = input;
            if (notify) onValueChanged.Invoke(input);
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
        internal override UnityEngine.Object clone(Dictionary<object, object> map)
        {
            var c = (TMP_InputField)base.clone(map);
            c.focused = false;
            c.onValueChanged = new OnChangeEvent(); c.onEndEdit = new SubmitEvent(); c.onSubmit = new SubmitEvent();
            return c;
        }
    }

    // without options (scene content the stand-in does not have) the value is kept as set
    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        int _value;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public int value { get => _value; set => set(value, true); }
        public void SetValueWithoutNotify(int input) => set(input, false);
        void set(int input, bool notify)
        {
            int v = options.Count > 0 ? Mathf.Clamp(input, 0, options.Count - 1) : input;
            if (_value == v) return;
            _value = v;
            if (notify) onValueChanged.Invoke(v);
        }
        public void AddOptions(List<string> options) { foreach (string o in options) this.options.Add(new OptionData(o)); }
        public void AddOptions(List<OptionData> options) => this.options.AddRange(options);
        public void ClearOptions() { options.Clear(); _value = 0; }
        public void RefreshShownValue() { }
        internal override UnityEngine.Object clone(Dictionary<object, object> map)
        {
            var c = (TMP_Dropdown)base.clone(map);
            c.options = options.ConvertAll(o => new OptionData(o.text));
            c.onValueChanged = new DropdownEvent();
            return c;
        }
    }
}
