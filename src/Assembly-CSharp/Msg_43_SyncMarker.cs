using System;

[Serializable]
public class Msg_43_SyncMarker : NetMsg {
  public byte msgtype { get { return 43; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public Active_Marker marker;
  public bool create;
}//End of class msg.
