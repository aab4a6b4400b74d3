using System;

[Serializable]
public class Msg_47_TriggerInteractVfx : NetMsg {
  public byte msgtype { get { return 47; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int shipid;
  public int blockid;
  public bool start;
}//End of class msg.
