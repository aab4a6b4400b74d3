using System;

[Serializable]
public class Msg_60_SyncBlockText : NetMsg {
  public byte msgtype { get { return 60; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int shipid;
  public int blockid;
  public string text;
}//End of class msg.
