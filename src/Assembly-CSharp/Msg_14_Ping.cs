using Steamworks;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

[Serializable]
public class Msg_14_Ping : NetMsg {
  public byte msgtype { get { return 14; } }
  public static bool reliable = false;
  public bool isreliable { get { return reliable; } }

  public int myping;
  public int playtime;
  public int session;
  public long stamp;
  public bool disconnectme;
}//End of class msg.
