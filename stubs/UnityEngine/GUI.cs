// Stand-in for Unity's immediate-mode GUI (OnGUI): styles keep their values; labels and textures draw nothing,
// the texts of the labels of the frame's OnGUI are kept (labels) for a test to read.
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }
    public class GUIStyle
    {
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }
    public static class GUI
    {
        public static readonly System.Collections.Generic.List<string> labels = new System.Collections.Generic.List<string>();
        public static void Label(Rect position, string text, GUIStyle style = null) { labels.Add(text); }
        public static void DrawTexture(Rect position, Texture image) { }
    }
}
