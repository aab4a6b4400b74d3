using Steamworks;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

[Serializable]
public class Msg_10_Chat : NetMsg {
  public byte msgtype { get { return 10; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public string sender;
  public string text;
  public bool title;
  public bool popup;
  public int onlyifinship = -1;
}//End of class msg.
