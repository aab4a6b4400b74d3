using System;

[Serializable]
public class Msg_6_SyncPlStats : NetMsg {
  public byte msgtype { get { return 6; } }
  public static bool reliable = false;
  public bool isreliable { get { return reliable; } }

  public int[] values;
}//End of class msg.
