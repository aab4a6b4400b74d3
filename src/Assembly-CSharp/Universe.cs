using System;

// A game: settings, players, missions, politics and the visited sectors. Saved as Saves/<savename>.asv.
[Serializable]
public class Universe {
  public string savename = "";
  public string saveversion;
  public long timestamp; // DateTime ticks of the save
  public long playtime; // 1/100000 s
  public string gametype;
  public string seed = "";
  public int seedhash;
  public int check;
  public int sectorsize;
  public int planetsize;
  public int wavedifficulty;
  public int maxplayers;
  public string password = "";
  public bool clientcreative;
  public bool canbuildoutside;
  public bool loseshipinvondeath;
  public int[] banned = new int[0]; // player ids
  public string[] bannednames = new string[0];
  public string[] factionnames = new string[0];
  public string storedpolitics = ""; // faction,faction,level|...
  public ConfigData storedmoddata = new ConfigData();
  public Player[] storedplayers = new Player[0];
  public MissionStore[] storedmissions = new MissionStore[0];
  public int[] pltransform = { 0, 0, 0, 0, 0, 0, -1, -1 }; // host player position*100, euler, ship id (-1 none), vehicle id (-1 none)
  public Vec3 center3;
  public int currentgalaxy;
  public int currentsector;
  public Stored_Sector[] sectors = new Stored_Sector[0];

  [NonSerialized] public Stored_Sector currentsectorref;
  [NonSerialized] public int[,] politics; // by faction pair, from storedpolitics
}

// The sectors of a galaxy.
[Serializable]
public class GalaxyMap {
  public SectorPosition[] sectors;
}

// A sector on the galaxy map: position 0..1, distance from the centre, neighbours up/right/down/left (-1 none).
[Serializable]
public class SectorPosition {
  public int index;
  public int printindex;
  public float px;
  public float py;
  public float pz;
  public float dist;
  public bool iscenter;
  public int[] neighbors;
}

// A planet, station, belt or the centre on a sector map (position in sector sizes).
[Serializable]
public class SectorEntity {
  public int type; // SectEntType
  public Vec3 pos;
}

// A visited sector: what was left in it and its wave state.
[Serializable]
public class Stored_Sector {
  public int sectorid;
  public int sectoridtoprint;
  public int galaxyid;
  public bool loaded;
  public bool spawnplayership;
  public Data_Shipclass[] ships = new Data_Shipclass[0];
  public Data_Vehicle[] vehicles = new Data_Vehicle[0];
  public Stored_Item[] items = new Stored_Item[0];
  public string markers = ""; // id;x;y;z;name;image;action;dist;followid;followname;alwaysshow;...
  public string newasteroids = ""; // id,x,y,z,full,changes...|...
  public bool cleared;
  public int wavescore;
  public int wavescleared;
  public int wavesspawned;
  public int dronespawntime;
  public int dronelefttime;
  public int[] waveships;
}

// An item lying in a sector (parent: ship id or -1, then pos3 is relative to the universe centre).
[Serializable]
public class Stored_Item {
  public int id;
  public bool isore;
  public int p1;
  public int p2;
  public int p3;
  public int p4;
  public int p5;
  public int parent = -1;
  public Vec3 pos3;
}
