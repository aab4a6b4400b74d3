// Stand-in for UnityEngine.EventSystems.EventSystem: the current selection.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static EventSystem _current;
        GameObject selected;

        // the scene's event system; one is made when the game asks and there is none
        public static EventSystem current
        {
            get
            {
                if (_current == null) _current = new GameObject("EventSystem").AddComponent<EventSystem>();
                return _current;
            }
        }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer = null) { this.selected = selected; }
    }
}
