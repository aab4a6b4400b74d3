// Stand-in for UnityEngine.Color32 (owned by unity-core; written here because Mesh.colors32 and Gradient need it).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public static implicit operator Color32(Color c) => new Color32(b255(c.r), b255(c.g), b255(c.b), b255(c.a));
        static byte b255(float f) => (byte)Mathf.Round(Mathf.Clamp01(f) * 255f);
    }
}
