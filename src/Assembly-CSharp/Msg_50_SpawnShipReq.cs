using System;

[Serializable]
public class Msg_50_SpawnShipReq : NetMsg {
  public byte msgtype { get { return 50; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public string shipclass;
  public int faction;
  public bool ai;
  public bool crew;
  public bool loot;
  public bool despawnable;
  public string name;
  public Vec3 pos;
  public Vec3 rot;
  public Vec3 center;
}//End of class msg.
