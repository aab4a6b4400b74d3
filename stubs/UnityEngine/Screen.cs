// Stand-in for UnityEngine.Screen (owned by unity-core; written here because Camera needs the screen size).
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }
}
