// Stand-in for UnityEngine.EventSystems.EventSystem: the current selection; no pointer is ever over the UI.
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
        public GameObject currentSelectedGameObject => selected;
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer = null) { this.selected = selected; }
        public bool IsPointerOverGameObject() => false;
    }
}
