using System;

// A player of a game as the host keeps it: who, where, admin rights and the survival stats.
[Serializable]
public class Player {
  public PlayerInfo details;
  public Player_Stats stats = new Player_Stats();
  public bool isadmin;
  public Vec3 pos;
  public Vec3 rot;
  public int docksh = -1;
  public int dockveh = -1;
  [NonSerialized] public int connid = -1; // connection while online
}

// The local player's identity (Data/PlayerSettings.json), sent when joining.
[Serializable]
public class PlayerInfo {
  public int playerid;
  public string name = "";
  public int color;
  public int headtype;
}

// Survival stats and inventories (serialized items) of a player.
[Serializable]
public class Player_Stats {
  public int faction = 1;
  public float health = 100;
  public float food = 2600;
  public float water = 100;
  public float sleep = 100;
  public float toilet = 100;
  public float morale = 100;
  public float oxygen;
  public bool suiton;
  public bool light;
  public int mags = 2;
  public string invbelt = "";
  public string invback = "";
  public string invsuit = "";
}
