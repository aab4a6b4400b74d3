using System;

[Serializable]
public class Msg_39_LockEntity : NetMsg {
  public byte msgtype { get { return 39; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public string lockstring;
  public string lockvalue;
  public bool islock;
}//End of class msg.
