// Stand-in for Unity's rendering objects: meshes, materials and renderers keep the values set on them and draw nothing.
// Mesh bounds and normals are computed for real (physics uses mesh bounds). As in Unity, the mesh's
// arrays are copied in and out, so changing an array got from a mesh does not change the mesh.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MotionVectorGenerationMode { Camera, Object, ForceNoMotion }

    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
        Vector2[] _uv = new Vector2[0], _uv2 = new Vector2[0];
        Color[] _colors = new Color[0];
        int[] _triangles = new int[0];
        static T[] copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        public Vector3[] vertices { get => copy(_vertices); set => _vertices = copy(value); }
        // as in Unity, assigning triangles recalculates the bounds
        public int[] triangles { get => copy(_triangles); set { _triangles = copy(value); RecalculateBounds(); } }
        public Vector3[] normals { get => copy(_normals); set => _normals = copy(value); }
        public Vector2[] uv { get => copy(_uv); set => _uv = copy(value); }
        public Vector2[] uv2 { get => copy(_uv2); set => _uv2 = copy(value); }
        public Color[] colors { get => copy(_colors); set => _colors = copy(value); }
        public Color32[] colors32
        {
            get { var c = new Color32[_colors.Length]; for (int i = 0; i < c.Length; i++) c[i] = _colors[i]; return c; }
            set { var c = new Color[value?.Length ?? 0]; for (int i = 0; i < c.Length; i++) c[i] = value[i]; _colors = c; }
        }
        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            Vector3[] v = _vertices;
            if (v.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = v[0], max = v[0];
            foreach (Vector3 p in v) { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // each vertex gets the normalized sum of the (area weighted) normals of its triangles
        public void RecalculateNormals()
        {
            Vector3[] v = _vertices;
            var n = new Vector3[v.Length];
            int[] t = _triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                int a = t[i], b = t[i + 1], c = t[i + 2];
                if (a >= v.Length || b >= v.Length || c >= v.Length) continue;
                Vector3 f = Vector3.Cross(v[b] - v[a], v[c] - v[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }

        // the unit shapes of GameObject.CreatePrimitive, as bounds
        internal static Mesh primitive(PrimitiveType type)
        {
            Vector3 size = type == PrimitiveType.Plane ? new Vector3(10f, 0f, 10f) : type == PrimitiveType.Quad ? new Vector3(1f, 1f, 0f) : type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? new Vector3(1f, 2f, 1f) : Vector3.one;
            return new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
        }
    }

    public class Material : Object
    {
        public Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; } = Rendering.ReflectionProbeUsage.BlendProbes;
        public Rendering.LightProbeUsage lightProbeUsage { get; set; } = Rendering.LightProbeUsage.BlendProbes;
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; } = MotionVectorGenerationMode.Object;
        public int sortingOrder { get; set; }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }
    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
    public class SpriteMask : Renderer { }

    public class TextMesh : Component
    {
        string _text = "";
        public string text { get => _text; set => _text = value ?? ""; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
        public float lineSpacing { get; set; } = 1f;
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers) { this.screenRelativeTransitionHeight = screenRelativeTransitionHeight; this.renderers = renderers; }
    }
    public class LODGroup : Component
    {
        LOD[] lods = new LOD[0];
        public bool enabled { get; set; } = true;
        public void SetLODs(LOD[] lods) { this.lods = (LOD[])(lods ?? new LOD[0]).Clone(); }
        public void RecalculateBounds() { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
}
