// Stand-in for Unity's cameras, lights and quality settings: they keep their values and draw nothing.
// A camera's projection is computed for real (perspective, vertical field of view, the screen's size).
namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point, Rectangle, Disc }
    public enum LightShadows { None, Hard, Soft }
    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }
    public enum ShadowQuality { Disable, HardOnly, All }
    public enum ShadowResolution { Low, Medium, High, VeryHigh }
    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

        // the first enabled camera tagged MainCamera
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = local.z != 0f ? local.z : 1e-6f;
            float nx = local.x / (z * t * aspect), ny = local.y / (z * t);
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, local.z);
        }
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float nx = Screen.width > 0 ? pos.x / Screen.width * 2f - 1f : 0f, ny = Screen.height > 0 ? pos.y / Screen.height * 2f - 1f : 0f;
            Vector3 dir = transform.rotation * new Vector3(nx * t * aspect, ny * t, 1f);
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float bounceIntensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; }
        public LightRenderMode renderMode { get; set; }
        public int cullingMask { get; set; } = -1;
    }

    public class LensFlare : Behaviour
    {
        public float brightness { get; set; } = 1f;
    }

    public static class QualitySettings
    {
        public static int globalTextureMipmapLimit { get; set; }
        public static int antiAliasing { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
        public static float shadowDistance { get; set; } = 150f;
        public static bool softParticles { get; set; }
        public static float lodBias { get; set; } = 1f;
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static int pixelLightCount { get; set; } = 4;
        public static int vSyncCount { get; set; } = 1;
        public static int maxQueuedFrames { get; set; } = 2;
        public static int maximumLODLevel { get; set; }
    }

    public static class RenderSettings
    {
        public static float ambientIntensity { get; set; } = 1f;
    }

    public static class ScreenCapture
    {
        // nothing is drawn, so no picture is taken
        public static void CaptureScreenshot(string filename, int superSize = 1) { }
    }
}
