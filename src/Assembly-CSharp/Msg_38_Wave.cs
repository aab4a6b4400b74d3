using System;

[Serializable]
public class Msg_38_Wave : NetMsg {
  public byte msgtype { get { return 38; } }
  public static bool reliable = false;
  public bool isreliable { get { return reliable; } }
}//End of class msg.
