using System;

[Serializable]
public class Msg_57_EditBreach : NetMsg {
  public byte msgtype { get { return 57; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int shipid;
  public int breachid;
  public int amount;
}//End of class msg.
