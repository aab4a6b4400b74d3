using System;
using UnityEngine;

// An animation of the content (0Animations.json): each action is a ';' list of steps (mov;child;time;x;y;z;x;y;z, wait;time, ...).
[Serializable]
public class Data_Animation {
  public string identifier;
  public string[] actions;
  public bool loop;
  public long applytochild; // child path, two digits per level
}

// One parsed animation step; steps of an action are chained by nextanim.
public class AnimData {
  public ANIMTYPE type;
  public long childid; // child path, two digits per level
  public long applyto;
  public bool loop;
  public float time;
  public Vector3 start;
  public Vector3 end;
  public AnimData nextanim;
}

// A running animation step on an object.
public class AnimAction {
  public ANIMTYPE type;
  public GameObject parent;
  public GameObject go;
  public Transform elem;
  public Vector3 start;
  public Vector3 end;
  public Quaternion startrot;
  public Quaternion endrot;
  public float time;
  public float inversetime;
  public AnimAction nextanim;
}
