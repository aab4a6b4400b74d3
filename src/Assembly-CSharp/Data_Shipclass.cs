using System;

// A ship: a design of the content (Ships/*.json) or a saved ship in a sector. The string sections keep blocks,
// states, inventories, plants, dialogs, missions, texts and services as SHIP_Control.saveship writes them;
// comps, design, walls, floors, storemiss and storedialog may instead name another design to take them from.
[Serializable]
public class Data_Shipclass {
  public int id;
  public string shipclass;
  public string shipname;
  public int faction;
  public bool isexplored;
  public bool despawnable;
  public bool spawnaskinematic;
  public long[] transf; // position*1000, euler*100, velocity*1000, angular velocity*100
  public string design = "";
  public string newdesign;
  public string planneddesign = "";
  public string walls = "";
  public string floors = "";
  public float hullthickness;
  public int deckheight;
  public float[] plspawnpos; // where a teleported player stands: position, euler
  public string comps;
  public string storestate;
  public string storeinv;
  public string storegrow;
  public string storedialog;
  public string storemiss;
  public string storestring;
  public string storeservice;
  public string npcnosell;
  public string shipsystemstates;
  public string grids; // identifier:stored|...
  public string mpgrids = ""; // gen|cons|stored|maxstore|filltime| per grid, for clients
  public string breaches; // id|type|damage|x|y|z|direction|...
  public int[] shields;
  public int targettype = -1;
  public int targetid = -1;
  public int dockship = -1;
  public int dockport = -1;
  public bool isdockee;

  // design library
  [NonSerialized] public bool isvanila;
  [NonSerialized] public bool isexternalfile;
  [NonSerialized] public string _filename;
}
