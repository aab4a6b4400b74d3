using System;
using System.Collections.Generic;
using UnityEngine;

// Objects of the loaded sector as GAME_Control keeps them.

// A voxel asteroid: hp, full hp and ore per voxel; changes lists edited voxels as x,y,z,hp quadruples.
public class Active_Asteroid {
  public int id;
  public GameObject obj;
  public Transform transf;
  public byte[,,] hp;
  public byte[,,] maxhp;
  public byte[,,] ores;
  public List<int> changes;
  public bool preferinitwithfull;
  public string resname;
  public string mainresource;
  public float lastrenderstamp;
}

// An asteroid of an asteroid field.
public class Active_StaticAsteroid {
  public int index;
  public GameObject asteroid;
}

// An item lying in space or in a ship (parent ship id or -1); p1..p5 are the Item's type, size, other, param, time.
public class Active_Items {
  public int id;
  public GameObject obj;
  public bool isore;
  public int p1;
  public int p2;
  public int p3;
  public int p4;
  public int p5;
  public int parent = -1;
}

// A map marker (beacon): image, actions (^ separated), visible distance, object it follows. Sent in Msg_43.
[Serializable]
public class Active_Marker {
  public int id;
  public string name;
  public string image;
  public string action;
  public long dist;
  public int followid = -1;
  public string followname;
  public bool alwaysshow;
  public Vec3 posformpsync;
  [NonSerialized] public Transform transf;
  [NonSerialized] public Transform tofollow;
}
