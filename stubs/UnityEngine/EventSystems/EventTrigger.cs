// Stand-in for UnityEngine.EventSystems.EventTrigger: its entries are called when a pointer event is sent to it.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4 }

    public class EventTrigger : MonoBehaviour
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers { get; set; } = new List<Entry>();

        void execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry e in triggers.ToArray())
                if (e.eventID == id) e.callback?.Invoke(eventData);
        }
        public virtual void OnPointerEnter(PointerEventData eventData) => execute(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => execute(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => execute(EventTriggerType.PointerClick, eventData);
        // a copy keeps its entries but not their listeners (added at run time)
        internal override Object clone(Dictionary<object, object> map)
        {
            var c = (EventTrigger)base.clone(map);
            c.triggers = triggers.ConvertAll(e => new Entry { eventID = e.eventID });
            return c;
        }
    }
}
