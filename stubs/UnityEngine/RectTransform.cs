// Stand-in for UnityEngine.RectTransform: a Transform with the UI layout values kept as set.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        internal RectTransform() { }
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector2 sizeDelta { get; set; }
    }
}
