using System;

[Serializable]
public class Msg_35_Spawnvehicle : NetMsg {
  public byte msgtype { get { return 35; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public Data_Vehicle vehi;
}//End of class msg.
