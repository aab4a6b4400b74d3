using System;

[Serializable]
public class Msg_26_Spawnproj : NetMsg {
  public byte msgtype { get { return 26; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int id;
  public ProjData proj;
  public Vec3 center;
}//End of class msg.
