using System;

[Serializable]
public class Msg_45_Destroyship : NetMsg {
  public byte msgtype { get { return 45; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int index;
  public bool explosion;
}//End of class msg.
