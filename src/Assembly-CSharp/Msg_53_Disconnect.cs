using System;

[Serializable]
public class Msg_53_Disconnect : NetMsg {
  public byte msgtype { get { return 53; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public string message;
}//End of class msg.
