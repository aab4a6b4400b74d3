using System;

[Serializable]
public class Msg_36_Updvpos : NetMsg {
  public byte msgtype { get { return 36; } }
  public static bool reliable = false;
  public bool isreliable { get { return reliable; } }

  public int id;
  public Vec3 pos;
  public Vec3 rot;
}//End of class msg.
