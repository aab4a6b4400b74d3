// Stand-in for UnityEngine.EventSystems pointer events.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public InputButton button { get; set; }
        public Vector2 delta { get; set; }
    }
    public abstract class UIBehaviour : MonoBehaviour { }
}
