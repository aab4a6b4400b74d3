using System;

[Serializable]
public class Msg_3_ConfirmReceived : NetMsg {
  public byte msgtype { get { return 3; } }
  // confirms a reliable message to its sender's reliable layer, so it is not reliable itself
  public static bool reliable = false;
  public bool isreliable { get { return reliable; } }

  public byte msgindex;
}//End of class msg.
