using System;

[Serializable]
public class Msg_31_ChangeAsteroid : NetMsg {
  public byte msgtype { get { return 31; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int id;
  public string operation;
  public bool initwithfullhp;
  public int[] changes;
  public Vec3 pos;
}//End of class msg.
