using System;
using UnityEngine;

// Double precision position or rotation, as the universe and the network keep them.
// A value type: callers pass default(Vec3) for a zero vector.
[Serializable]
public partial struct Vec3 {
  public double x;
  public double y;
  public double z;

  public Vec3(double _x, double _y, double _z) { x = _x; y = _y; z = _z; }
  public Vec3(Vec3 v) { x = v.x; y = v.y; z = v.z; }
  public Vec3(Vector3 v) { x = v.x; y = v.y; z = v.z; }
  // optimized: rounded for sending
  public Vec3(Vector3 v, bool optimized) : this(v) { if (optimized) RoundSelf(); }

  public Vector3 getVector3() { return new Vector3((float)x, (float)y, (float)z); }
  public Vec3 GetOptimized() { return new Vec3(this).RoundSelf(); }
  public Vec3 RoundSelf() { x = Math.Round(x, 3); y = Math.Round(y, 3); z = Math.Round(z, 3); return this; }
  public static bool isDifferent(Vec3 a, Vec3 b, double tolerance) {
    return Math.Abs(a.x - b.x) > tolerance || Math.Abs(a.y - b.y) > tolerance || Math.Abs(a.z - b.z) > tolerance;
  }

  public static Vec3 operator +(Vec3 a, Vec3 b) { return new Vec3(a.x + b.x, a.y + b.y, a.z + b.z); }
  public static Vec3 operator -(Vec3 a, Vec3 b) { return new Vec3(a.x - b.x, a.y - b.y, a.z - b.z); }
  public static Vec3 operator -(Vec3 a) { return new Vec3(-a.x, -a.y, -a.z); }
  public static Vec3 operator *(Vec3 a, double d) { return new Vec3(a.x * d, a.y * d, a.z * d); }
  public static Vec3 operator *(double d, Vec3 a) { return new Vec3(a.x * d, a.y * d, a.z * d); }
  public static Vec3 operator /(Vec3 a, double d) { return new Vec3(a.x / d, a.y / d, a.z / d); }
  public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
}
