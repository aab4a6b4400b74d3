using Steamworks;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

[Serializable]
public class Msg_16_Updspos : NetMsg {
  public byte msgtype { get { return 16; } }
  public static bool reliable = false;
  public bool isreliable { get { return reliable; } }

  public int shipid;
  public int rcs1;
  public int rcs2;
  public Vec3 pos;
  public Vec3 rot;
  public UnityEngine.Vector3 velo;
  public UnityEngine.Vector3 angvelo;
  public bool moved;
}//End of class msg.
