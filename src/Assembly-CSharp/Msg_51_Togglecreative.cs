using System;

[Serializable]
public class Msg_51_Togglecreative : NetMsg {
  public byte msgtype { get { return 51; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public bool enable;
}//End of class msg.
