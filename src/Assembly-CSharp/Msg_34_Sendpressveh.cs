using System;

[Serializable]
public class Msg_34_Sendpressveh : NetMsg {
  public byte msgtype { get { return 34; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int vehid;
  public int buttonid;
  public int type;
  public int state;
  public int o2;
}//End of class msg.
