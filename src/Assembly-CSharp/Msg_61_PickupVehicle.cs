using System;

[Serializable]
public class Msg_61_PickupVehicle : NetMsg {
  public byte msgtype { get { return 61; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int id;
}//End of class msg.
