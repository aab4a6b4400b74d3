using System;

[Serializable]
public class Msg_0_Plpos : NetMsg {
  public byte msgtype { get { return 0; } }
  public static bool reliable = false;
  public bool isreliable { get { return reliable; } }

  public int[] p;
}//End of class msg.
