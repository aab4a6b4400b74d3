// Stand-in for Unity's textures, sprites, shaders and fonts: plain objects that keep their values.
// Texture2D keeps its pixels; LoadImage takes the size from a PNG or JPEG header and decodes no pixels.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum SpriteMeshType { FullRect, Tight }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        Color[] pixels = new Color[0];
        internal Texture2D() { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            resize(width, height);
        }
        public TextureFormat format { get; }
        internal void resize(int w, int h) { width = Math.Max(0, w); height = Math.Max(0, h); pixels = new Color[width * height]; }

        // as Unity: coordinates outside the texture are clamped
        public Color GetPixel(int x, int y)
        {
            if (pixels.Length == 0) return Color.clear;
            return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        }
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, pixels, pixels.Length);
        }
        public void Apply() { }
        internal override Object clone(Dictionary<object, object> map) { var c = (Texture2D)base.clone(map); c.pixels = (Color[])pixels.Clone(); return c; }
    }

    public static class ImageConversion
    {
        // reads the image size from a PNG or JPEG header and resizes the texture to it; pixels are not decoded
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            if (tex == null || data == null) return false;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                tex.resize(be32(data, 16), be32(data, 20));
                return true;
            }
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 9 < data.Length;)
                {
                    if (data[i] != 0xFF) return false;
                    int marker = data[i + 1], len = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        tex.resize((data[i + 7] << 8) | data[i + 8], (data[i + 5] << 8) | data[i + 6]);
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }
        static int be32(byte[] d, int o) => (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];
    }

    public class Sprite : Object
    {
        internal Sprite() { texture = new Texture2D(); }//a blank sprite has a blank texture
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
            => texture == null ? null : new Sprite { texture = texture, rect = rect };
    }

    public class Shader : Object
    {
        internal Shader() { }
        // shaders are not loaded: every name gives a shader of that name
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Font : Object
    {
        public Font() { }
    }
}
