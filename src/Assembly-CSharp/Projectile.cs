using UnityEngine;

// A flying projectile as GAME_Control moves it each fixed step.
public class Projectile {
  public int projid;
  public int type;
  public int faction;
  public int playerid;
  public bool friendlyfire;
  public bool shieldbounce;
  public int passself = -1;
  public int targetplayeridonly = -1;
  public int layermask;
  public float multydmg = 1;
  public float multychancedmg = 1;
  public Transform transf;
  public Transform target;
  public PLANET_Control planetscript;
  public Vector3 inherited;
  public float basespeed;
  public Vector3 staticdirection;
  public float staticspeed;
  public float ttl;
  public bool firsttime = true;
  public bool particles;
  public bool toremove;
}
