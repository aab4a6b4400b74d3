using System;

[Serializable]
public class Msg_59_Updatehullhp : NetMsg {
  public byte msgtype { get { return 59; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int shipid;
}//End of class msg.
