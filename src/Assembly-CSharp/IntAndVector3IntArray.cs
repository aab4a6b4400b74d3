using UnityEngine;

// Adjacent-upgrade rule: block type index1 becomes index2 when blocks sit at the offsets in array.
public class IntAndVector3IntArray {
  public int index1;
  public int index2;
  public Vector3Int[] array;
}
