using System;

[Serializable]
public class Msg_29_UnivDownload : NetMsg {
  public byte msgtype { get { return 29; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public Universe univ2;
  public int shipid;
  public int shipid2;
  public Vec3 shippos;
}//End of class msg.
