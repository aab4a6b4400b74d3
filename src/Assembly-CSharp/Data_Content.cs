using System;
using UnityEngine;

// Smaller content types (0Loots, 0Manualentries, 0Dialogs, 0Researches, 0Craftingtabs) and their list files.
[Serializable]
public class Data_Loot {
  public string identifier;
  public int chanceempty;
  public int maxitems;
  public string[] items; // item,min,max,chance[,mindist,maxdist]
}
[Serializable]
public class Data_Loots {
  public Data_Loot[] lootvalues = new Data_Loot[0];
}

[Serializable]
public class Data_Manualentry {
  public string identifier;
  public string title;
  public string text;
}
[Serializable]
public class Data_Manualentries {
  public Data_Manualentry[] entries = new Data_Manualentry[0];
}

[Serializable]
public class Data_Dialog {
  public string identifier;
}
[Serializable]
public class Data_Dialogs {
  public Data_Dialog[] dialogs = new Data_Dialog[0];
}

[Serializable]
public class Data_Research {
  public string identifier;
}
[Serializable]
public class Data_Researches {
  public Data_Research[] researches = new Data_Research[0];
}

[Serializable]
public class Data_Craftingtab {
  public string identifier;
  public string printname;
  public string image;
  public string color = ""; // black, blue, ...
  public int orderindex;

  // set at loading
  [NonSerialized] public int tabindex;
  [NonSerialized] public GameObject tabgo;
}
[Serializable]
public class Data_Craftingtabs {
  public Data_Craftingtab[] tabs = new Data_Craftingtab[0];
}
