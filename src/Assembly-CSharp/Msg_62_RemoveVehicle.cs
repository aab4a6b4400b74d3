using System;

[Serializable]
public class Msg_62_RemoveVehicle : NetMsg {
  public byte msgtype { get { return 62; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int id;
}//End of class msg.
