// Stand-in for UnityEngine.UI.Dropdown: its options and chosen index; setting value raises onValueChanged.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    // without options (scene content the stand-in does not have) the value is kept as set
    public class Dropdown : Selectable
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
        public int value { get => _value; set => set(value); }
        void set(int input)
        {
            int v = options.Count > 0 ? Mathf.Clamp(input, 0, options.Count - 1) : input;
            if (_value == v) return;
            _value = v;
            onValueChanged.Invoke(v);
        }
        // a copy keeps the options but not the listeners (added at run time)
        internal override Object clone(Dictionary<object, object> map)
        {
            var c = (Dropdown)base.clone(map);
            c.options = options.ConvertAll(o => new OptionData(o.text));
            c.onValueChanged = new DropdownEvent();
            return c;
        }
    }
}
