// Stand-in for Unity's immediate-mode GUI (OnGUI): styles keep their values; labels and textures draw nothing.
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
        public static void Label(Rect position, string text, GUIStyle style = null) { }
        public static void DrawTexture(Rect position, Texture image) { }
    }
}
