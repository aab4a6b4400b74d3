using System;

// A crafting recipe of the content (0Recipes.json).
[Serializable]
public class Data_Recipe {
  public string identifier;
  public string output;
  public int outputcount = 1;
  public string[] ingredients;
  public int[] ingredientcount;
  public string[] additionaloutput; // item;min;max;chance
  public string[] craftlocations; // handcraft or block identifiers
  public string tab;

  // set at loading
  [NonSerialized] public int outp;
  [NonSerialized] public int tabindex;
  [NonSerialized] public Ingredient[] ingred;
  [NonSerialized] public Additionalingred[] _additionaloutput;
}

// A needed item type (Data_Item.index) and count.
[Serializable]
public class Ingredient {
  public int type;
  public int count;
}

// An extra output: item type, min..max count, chance in percent.
[Serializable]
public struct Additionalingred {
  public int type;
  public int min;
  public int max;
  public int chance;
}

[Serializable]
public class Data_Recipes {
  public Data_Recipe[] recipes = new Data_Recipe[0];
}
