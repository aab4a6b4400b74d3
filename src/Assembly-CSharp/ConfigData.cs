using System;

// All content of the vanilla data or of the active mods, merged by DATA_Control.loadresourcess.
[Serializable]
public class ConfigData {
  public string modnames = ""; // [mod] [mod] ...
  public Data_Item[] items = new Data_Item[0];
  public Data_Recipe[] recipes = new Data_Recipe[0];
  public Data_Block[] blocks = new Data_Block[0];
  public Data_Mission[] missions = new Data_Mission[0];
  public Data_Research[] researches = new Data_Research[0];
  public Data_Loot[] loots = new Data_Loot[0];
  public Data_Dialog[] dialogs = new Data_Dialog[0];
  public Data_Gametype[] gametypes = new Data_Gametype[0];
  public Data_Manualentry[] manualentries = new Data_Manualentry[0];
  public Data_Planet[] planets = new Data_Planet[0];
  public Data_Shipclass[] designdata = new Data_Shipclass[0];
  public Modscript[] scripts = new Modscript[0];
  public Modmesh[] meshes = new Modmesh[0];
  public Modmaterial[] materials = new Modmaterial[0];
  public Data_Audio[] audios = new Data_Audio[0];
  public Data_Animation[] animations = new Data_Animation[0];
  public Data_Image[] images = new Data_Image[0];
  public Data_Grid[] grids = new Data_Grid[0];
  public Data_Craftingtab[] craftingtabs = new Data_Craftingtab[0];
}
