using System;

[Serializable]
public class Msg_49_SyncCompState : NetMsg {
  public byte msgtype { get { return 49; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int shipid;
  public int blockid;
  public int state;
  public int state2;
}//End of class msg.
