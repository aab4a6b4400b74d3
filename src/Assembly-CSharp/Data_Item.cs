using System;
using UnityEngine;

// An item type of the content (0Items.json). Only the part matching its type stays after loading.
[Serializable]
public class Data_Item {
  public string identifier;
  public string name;
  public string type; // item, pda, build, weapon, melee, tool, projectile, consumable
  public string imageidentifier;
  public int rarity;
  public int taborder;
  public int stack = 1;
  public int pricebuy = -1;
  public int pricesell = -1;
  public string equipmesh;
  public string equipmat;
  public string equipcol;
  public float crouchspeedmulty = 1;
  public string seeddata; // growtime;stagemeshes;output;required;giveback
  public string replenishgrid = ""; // grid,amount|... refilled from this item
  public Data_Item_Build build;
  public Data_Item_Weapon weapon;
  public Data_Item_Tool[] tools;
  public Data_Item_Projectile projectile;
  public Data_Item_Consumable consumable;

  // set at loading
  [NonSerialized] public int index;
  [NonSerialized] public Sprite sprite1;
  [NonSerialized] public Color color;
  [NonSerialized] public SeedInfo _seeddata;
}

[Serializable]
public class Data_Item_Build {
  public string buildblock;
}

[Serializable]
public class Data_Item_Weapon {
  public bool automated;
  public bool requiresammo;
  public string ammo;
  public int magazine;
  public float reloadtime = 1;
  public bool onlyreloadwhenempty;
  public bool onereloadsfullmagazine;
  public string givebackwhenempty;
  public float firerate = 1;
  public float multiplier = 1;
  public float spread;
  public float aimzoom;
  public string aimanim;
  public float backrecoil;
  public float hrecoil;
  public float vrecoil;
  public string sound = "";
  public string animfire;
  public string txttransf;
}

[Serializable]
public class Data_Item_Tool {
  public int slot; // 0 use, 1 aim, 2 action3
  public string action;
  public float amount;
  public float range;
  public string audio = "";
}

[Serializable]
public class Data_Item_Projectile {
  public string mesh;
  public string material;
  public string particles;
  public float speed = 1;
  public int range;
  public bool folowtarget;
  public bool ignoreaimzoom;
  public bool nomeshforplayerspawn;
  public bool spawnexplosion;
  public bool spawnbullethole;
  public int fragments = 1;
  public int shieldbouncechange;
  public int passshieldschance;
  public int additionaldmgchance;
  public bool devdmgcomphull;
  public int dmghull;
  public int dmgcomp;
  public int dmgturr;
  public int dmgalien;
  public int dmgaste;
  public int dmgshileds;
  public int dmgpl;
}

[Serializable]
public class Data_Item_Consumable {
  public string type; // food, water, health, ...
  public int health;
  public int food;
  public int water;
  public int sleep;
  public int toilet;
  public int morale;
  public int oxygen;
  public string[] giveitems;
  public string sound = "";
}

// Parsed Data_Item.seeddata.
public class SeedInfo {
  public int growtime;
  public string[] stagemeshes;
  public SimpleItem[] output;
  public SimpleItem[] required;
  public SimpleItem[] giveback;
}
