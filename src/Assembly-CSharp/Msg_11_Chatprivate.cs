using Steamworks;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

[Serializable]
public class Msg_11_Chatprivate : NetMsg {
  public byte msgtype { get { return 11; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public string sender;
  public string recipient = "";
  public string text;
}//End of class msg.
