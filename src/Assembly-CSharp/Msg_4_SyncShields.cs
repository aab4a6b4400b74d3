using System;

[Serializable]
public class Msg_4_SyncShields : NetMsg {
  public byte msgtype { get { return 4; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int shipid;
  public int[] values;
}//End of class msg.
