using System;

[Serializable]
public class Msg_30_Shipcmd : NetMsg {
  public byte msgtype { get { return 30; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int shipid;
  public string cmd;
  public long value;
  public string design;
}//End of class msg.
