// Stand-in for UnityEngine.UI.ScrollRect: keeps its content and normalized position; drags move it.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        bool dragging;
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        public RectTransform content { get; set; }
        public bool vertical { get; set; } = true;
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
        public Vector2 normalizedPosition { get; set; }
        public float verticalNormalizedPosition { get => normalizedPosition.y; set => normalizedPosition = new Vector2(normalizedPosition.x, value); }

        public virtual void OnBeginDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) dragging = true; }
        public virtual void OnDrag(PointerEventData eventData) { if (dragging && eventData.button == PointerEventData.InputButton.Left && content != null) content.localPosition += (Vector3)eventData.delta; }
        public virtual void OnEndDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) dragging = false; }
    }
}
