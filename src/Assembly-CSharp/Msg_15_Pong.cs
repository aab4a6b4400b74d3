using Steamworks;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

[Serializable]
public class Msg_15_Pong : NetMsg {
  public byte msgtype { get { return 15; } }
  public static bool reliable = false;
  public bool isreliable { get { return reliable; } }

  public bool disconnect;
  public long stamp;
}//End of class msg.
