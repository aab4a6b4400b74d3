using System;

[Serializable]
public class Msg_5_FixDesync : NetMsg {
  public byte msgtype { get { return 5; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int[] values;
}//End of class msg.
