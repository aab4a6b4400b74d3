using System;

[Serializable]
public class Msg_54_UpdatePlannedDesign : NetMsg {
  public byte msgtype { get { return 54; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int shipid;
  public string planneddesign;
}//End of class msg.
