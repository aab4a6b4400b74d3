using Steamworks;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

[Serializable]
public class Msg_21_Spawnship : NetMsg {
  public byte msgtype { get { return 21; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public Data_Shipclass ship;
  public bool loot;
  public bool ai;
  public bool crew;
  public bool despawnable;
  public Vec3 center;
}//End of class msg.
