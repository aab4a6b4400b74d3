using System;

[Serializable]
public class Msg_27_Projtakedmg : NetMsg {
  public byte msgtype { get { return 27; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int hittype;
  public int idofhit;
  public int type;
  public int compindex;
  public int comptype;
  public int faction;
  public int projid;
  public int playerid;
  public bool friendlyfire;
  public Vec3 globalpos;
  public Vec3 normal;
  public float multy1;
  public float multy2;
}//End of class msg.
