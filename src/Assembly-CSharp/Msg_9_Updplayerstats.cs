using Steamworks;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

[Serializable]
public class Msg_9_Updplayerstats : NetMsg {
  public byte msgtype { get { return 9; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public bool suit;
  public int mags = -1;
  public bool light;
  public int trigger = -1;
  public int helditemid = -1;
}//End of class msg.
