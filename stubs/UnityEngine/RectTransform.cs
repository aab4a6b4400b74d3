// Stand-in for UnityEngine.RectTransform: a Transform with the UI layout values kept as set.
// Anchors count as one point, so the rect is sizeDelta placed around the pivot.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        internal RectTransform() { }
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector2 sizeDelta { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
}
