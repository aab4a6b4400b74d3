using System;

// A projectile to spawn (Msg_26): ammo item type, who fired it, where to, damage multipliers.
[Serializable]
public class ProjData {
  public int type; // Data_Item.index of the ammo
  public int faction;
  public int playerid = -1;
  public bool spawnedbyplayer;
  public bool friendlyfire;
  public bool bounceshields;
  public int passself = -1; // ship id the shot passes through
  public int planetid = -1;
  public int targettype = -1;
  public int targetid = -1;
  public int targetplayeridonly = -1;
  public float multy1 = 1; // damage
  public float multy2 = 1; // chance damage
  public float multy3 = 1;
  public Vec3 pos;
  public Vec3 rot;
  public Vec3 initvelo;
}
