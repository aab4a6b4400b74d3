using Steamworks;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

[Serializable]
public class Msg_17_Sendpress : NetMsg {
  public byte msgtype { get { return 17; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int shipid;
  public int blockid;
  public int buttonid;
  public int buttontype;
  public int state;
}//End of class msg.
