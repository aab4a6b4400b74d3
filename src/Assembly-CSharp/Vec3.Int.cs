using UnityEngine;

// Vec3 to a rounded integer vector.
public partial struct Vec3 {
  public Vector3Int getVector3Int() { return new Vector3Int((int)System.Math.Round(x), (int)System.Math.Round(y), (int)System.Math.Round(z)); }
}
