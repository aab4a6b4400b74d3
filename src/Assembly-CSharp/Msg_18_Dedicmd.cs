using Steamworks;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

[Serializable]
public class Msg_18_Dedicmd : NetMsg {
  public byte msgtype { get { return 18; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public string text;
}//End of class msg.
