// Stand-in for UnityEngine.UI's drawn elements (Graphic, Text, Image): they keep their values and draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        // UI objects always carry a RectTransform
        public RectTransform rectTransform => gameObject.AddComponent<RectTransform>();
    }
    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        string _text = "";
        public virtual string text { get => _text; set => _text = value ?? ""; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get => _fill; set => _fill = Mathf.Clamp01(value); }
        float _fill = 1f;
    }
}
