using System;

// A resource grid of the content (0Grids.json): power, liquids, ammo.
[Serializable]
public class Data_Grid {
  public string identifier;
  public string printname;
  public string printname2;
  public string measurementunit;
  public string associateditem; // item that refills it

  // set at loading
  [NonSerialized] public int id;
  [NonSerialized] public Data_Item _associateditem;
}

[Serializable]
public class Data_Grids {
  public Data_Grid[] grids = new Data_Grid[0];
}
