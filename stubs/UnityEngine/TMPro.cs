// Stand-in for TextMesh Pro (TMPro): the game only imports the namespace; its text keeps its value and draws nothing.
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
}
