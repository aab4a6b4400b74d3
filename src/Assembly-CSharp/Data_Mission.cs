using System;

// A mission of the content (0Missions.json); actions and objectives are ';' separated commands.
[Serializable]
public class Data_Mission {
  public string identifier;
  public string title;
  public string description;
  public bool getviacomms;
  public string[] startactions;
  public string[] objectives;
  public string[] endactions;
  public string[] highlightedgos; // path/to/object^text
}

[Serializable]
public class Data_Missions {
  public Data_Mission[] missions = new Data_Mission[0];
}
