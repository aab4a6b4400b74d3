using Steamworks;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

[Serializable]
public class Msg_12_Spawnblock : NetMsg {
  public byte msgtype { get { return 12; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public string comp;
  public int shipid;
  public string[] parameters;
}//End of class msg.
