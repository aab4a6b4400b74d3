using Steamworks;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

[Serializable]
public class Msg_19_Spawnitem : NetMsg {
  public byte msgtype { get { return 19; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public bool create;
  public int id;
  public int p1;
  public int p2;
  public int p3;
  public int p4;
  public int p5;
  public int parent = -1;
  public bool isore;
  public Vec3 pos;
}//End of class msg.
