using Steamworks;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

[Serializable]
public class Msg_20_Requestfire : NetMsg {
  public byte msgtype { get { return 20; } }
  public static bool reliable = false;
  public bool isreliable { get { return reliable; } }

  public int shipid;
  public int playerid;
  public int w1;
  public int w2;
  public int w3;
  public int w4;
  public int w5;
}//End of class msg.
