using UnityEngine;

// Vector3 helpers, called as extensions and as static calls.
public static class Vector3Extensions {
  public static Vector3 Round(this Vector3 v) { return new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)); }
  public static Vector3Int RoundToInt(this Vector3 v) { return new Vector3Int(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z)); }
  // true when any axis differs by more than the tolerance
  public static bool isDifferent(this Vector3 a, Vector3 b, float tolerance) {
    return Mathf.Abs(a.x - b.x) > tolerance || Mathf.Abs(a.y - b.y) > tolerance || Mathf.Abs(a.z - b.z) > tolerance;
  }
}
