using System;

[Serializable]
public class Msg_38_Wave : NetMsg {
  public byte msgtype { get { return 38; } }
  // unreliable: an empty message is "{}", where a reliable index would overwrite the sender's connection id
  public static bool reliable = false;
  public bool isreliable { get { return reliable; } }
}//End of class msg.
