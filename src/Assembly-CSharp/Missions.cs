using System;
using UnityEngine;

// A running mission; objectives are indexed by kind (craft, disable, reach, ...), null when the mission has none of it.
public class MissionActive {
  public int id;
  public string identifier;
  public int faction;
  public bool isfinished;
  public bool isselected;
  public int storeparam1;
  public int storeparam2;
  public int storeparam3;
  public string[] highlightedgos;
  public MissionObjective[] objectives = new MissionObjective[31];
}

// One objective: item or entity ids with counts (x type, y needed, z done) and names.
public class MissionObjective {
  public Vector3Int[] data1;
  public string[] data2;
  public bool finished;
}

// A mission as saved: data holds each objective as "index;ints;strings;fin|not;..." .
[Serializable]
public class MissionStore {
  public int id;
  public string identifier;
  public int faction;
  public bool isfinished;
  public bool isselected;
  public int p1;
  public int p2;
  public int p3;
  public string[] highlightedgos;
  public string[] data = new string[0];
}
