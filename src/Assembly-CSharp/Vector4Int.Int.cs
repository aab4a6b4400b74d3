using UnityEngine;

// A value and an integer position (breach keys: direction, x, y, z).
public partial struct Vector4Int {
  public Vector4Int(int _x, Vector3Int v) { x = _x; y = v.x; z = v.y; w = v.z; }
}
