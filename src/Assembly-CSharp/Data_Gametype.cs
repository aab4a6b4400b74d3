using System;

// A game type of the content (0Gametypes.json): starting ship and items, sector contents, waves.
[Serializable]
public class Data_Gametype {
  public string identifier;
  public string name;
  public bool hidden;
  public string initialoverlay = "";
  public string playership = "";
  public int playershipfaction = 1;
  public string startingmission;
  public string[] startingitems;
  public int[] startingitemcount;
  public bool clientgetsameinvashost;
  public string[] clientitems;
  public int beltsize;
  public int backpacksize;
  public int suitsize;
  public bool spawnwithsuit;
  public bool spawnshipforeachclient;
  public bool spawnnearhost;
  public bool spawnnearstation;
  public bool spawnnearplanetwitho2;
  public bool spawnnearplanetwithouto2;
  public bool spawnnearplanetorbitwitho2;
  public bool spawnnearplanetorbitwithouto2;
  public bool shownamesonproximityonly;
  public bool preventmfmjumps;
  public string stationclasses = ""; // ship classes, comma separated
  public string planetbaseclasses;
  public string wreckageclasses;
  public int stationcountmin;
  public int stationcountmax;
  public int planetcountmin;
  public int planetcountmax;
  public int basesperplanet;
  public bool allowwaterplanet;
  public bool allowlavaplanet;
  public bool allownoatmoplanet;
  public int spawnasteroidsatstartmin;
  public int spawnasteroidsatstartmax;
  public float spawnasteroiddistancemin;
  public float spawnasteroiddistancemax;
  public string wavescores; // sector wave scores from the rim to the centre, comma separated
  public string waveshipscores; // shipclass:score;...
  public int force_wave_interval_minutes = -1;

  // set at loading
  [NonSerialized] public IntString[] _shipscores;
  [NonSerialized] public int[] _sectorscores;
}

[Serializable]
public class Data_Gametypes {
  public Data_Gametype[] gametypes = new Data_Gametype[0];
}
