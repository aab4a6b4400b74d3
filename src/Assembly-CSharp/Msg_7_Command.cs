using System;

[Serializable]
public class Msg_7_Command : NetMsg {
  public byte msgtype { get { return 7; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public string command;
  public string comment;
}//End of class msg.
