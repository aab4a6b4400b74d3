using Steamworks;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

[Serializable]
public class Msg_22_Removeship : NetMsg {
  public byte msgtype { get { return 22; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }
}//End of class msg.
