using System;
using UnityEngine;

// A planet type of the content (0Planettypes.json); a copy gets the generated values per planet.
[Serializable]
public class Data_Planet {
  public string identifier;
  public int spawnchance;
  public string formula = "0"; // terrain height, FormulaSolver syntax
  public float terrainheight = 1;
  public int sizevariance;
  public string material;
  public int atmochance;
  public float atmoheight;
  public string atmomaterial;
  public int waterchance;
  public float waterheight;
  public string watermaterial;
  public int lavachance;
  public float lavaheight;
  public string lavamaterial;
  public int ringchance;
  public float minbaseheight1;
  public float maxbaseheight1;
  public HeightColor[] heightcolors = new HeightColor[0];
  public HeightOperation[] heightoperations = new HeightOperation[0];

  // generated per planet
  public int generateddiameter;
  public bool hasoxygen;
  public bool haswater;
  public bool haslava;
  public bool hasrings;
  [NonSerialized] public FormulaSolver.LoadedFormula _formula;
}

// Terrain colour between two heights; a red of 1..9 in the content picks a generated colour.
[Serializable]
public class HeightColor {
  public float min;
  public float max;
  public Color32 col;
}

[Serializable]
public class HeightOperation {
  public OperationType type;
  public float val1;
}

[Serializable]
public class Data_Planets {
  public Data_Planet[] planettypes = new Data_Planet[0];
}
