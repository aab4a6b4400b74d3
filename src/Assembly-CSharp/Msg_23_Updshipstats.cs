using Steamworks;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

[Serializable]
public class Msg_23_Updshipstats : NetMsg {
  public byte msgtype { get { return 23; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public ShStatsSerialized[] change;
}//End of class msg.

[Serializable]
public class ShStatsSerialized {
  public int shipid = -1;
  public string toupdate = "";
  public int sensorrange;
  public long[] values;
}//End of class ShStatsSerialized.
