using System;

[Serializable]
public class Msg_46_LoseRep : NetMsg {
  public byte msgtype { get { return 46; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int amount;
  public int faction1;
  public int faction2;
}//End of class msg.
