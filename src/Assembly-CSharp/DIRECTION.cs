using UnityEngine;

// Block facings: a block's rotation index (x%4, y%4/4, z/16 quarter turns) to the axis its up side faces in the ship
// (0 forward, 1 back, 2 right, 3 left, 4 up, 5 down), and the rotations that turn an effect's forward to an axis.
public static class DIRECTION {
  public static readonly Quaternion FORWARDrot = Quaternion.Euler(0f, 0f, 0f);
  public static readonly Quaternion BACKrot = Quaternion.Euler(0f, 180f, 0f);
  public static readonly Quaternion RIGHTrot = Quaternion.Euler(0f, 90f, 0f);
  public static readonly Quaternion LEFTrot = Quaternion.Euler(0f, -90f, 0f);
  public static readonly Quaternion UProt = Quaternion.Euler(-90f, 0f, 0f);
  public static readonly Quaternion DOWNrot = Quaternion.Euler(90f, 0f, 0f);

  public static readonly int[] rottodir = makerottodir();

  static int[] makerottodir() {
    int[] dirs = new int[64];
    for (int rot = 0; rot < dirs.Length; rot++) {
      Vector3 up = Quaternion.Euler(90 * new Vector3(rot % 4, rot % 16 / 4, rot / 16)) * Vector3.up;
      float ax = Mathf.Abs(up.x), ay = Mathf.Abs(up.y), az = Mathf.Abs(up.z);
      if (az >= ax && az >= ay) dirs[rot] = up.z > 0 ? 0 : 1;
      else if (ax >= ay) dirs[rot] = up.x > 0 ? 2 : 3;
      else dirs[rot] = up.y > 0 ? 4 : 5;
    }
    return dirs;
  }
}
