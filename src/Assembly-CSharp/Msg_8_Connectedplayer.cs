using Steamworks;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

[Serializable]
public class Msg_8_Connectedplayer : NetMsg {
  public byte msgtype { get { return 8; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public bool connected = true;
  public int conid;
  public string data;
  public Vec3 center;
}//End of class msg.
