using System;

[Serializable]
public class Msg_48_AimTurret : NetMsg {
  public byte msgtype { get { return 48; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int shipid;
  public Vec3 direction;
  public bool[] active;
  public bool isreset;
}//End of class msg.
