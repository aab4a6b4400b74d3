using System;

[Serializable]
public class Msg_52_Bring : NetMsg {
  public byte msgtype { get { return 52; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public string name = "";
}//End of class msg.
