using System;
using UnityEngine;

// A block type of the content (0Blocks.json): parts, stats, recipes, grid properties.
[Serializable]
public class Data_Block {
  public string identifier;
  public string name;
  public int maxhp;
  public string script; // COMP_* class name
  public float[] scriptparams;
  public string group;
  public string subsystem; // shields, weapons, engines
  public string properties; // gen=grid=amount;cons=...;store=...;thrust=...
  public string animations = "";
  public string sounds = "";
  public string crosshair;
  public string rottype;
  public string seatdata;
  public string roomseparator = "";
  public string replenishgrid;
  public string pickupitem;
  public string spawnondestroy;
  public string upgradeadjacent;
  public string equipitemfriendly;
  public string equipitemhostile;
  public string extcollider; // box|sphere;size;x;y;z^...
  public string[] ghostblock = new string[0];
  public Data_Block_Comp1[] components;
  public float lod0dist;
  public float lod1dist;
  public float lod2dist;
  public int inventorysize;
  public bool allowsstoring;
  public bool allowsfetching;
  public int growcount;
  public int replacewith = -1;
  public float rcsthrustscale;
  public float[] rcsthrustpos;
  public int[] insidepos;
  public int[] outsidepos;
  public int[] insideposbox;
  public int[] outsideposbox;
  public bool isnpc;
  public bool isdamage;
  public bool isbreach;
  public bool isapturret;
  public bool indestructible;
  public bool interactvfx;
  public bool persistentalien;
  public bool persistenttext;
  public bool singleinstance;
  public bool singleinstancegroup;
  public bool allowoutsidebuild;
  public bool bypassrecalconupgrade;
  public string disassemblerecipeid;
  public string upgraderecipeid;
  public string scraprecipeid;
  public Data_Recipe dismantlerecipe = new Data_Recipe();
  public Data_Block_Weapdata blockweapondata;

  // set at loading
  [NonSerialized] public int index;
  [NonSerialized] public bool iscrafter;
  [NonSerialized] public bool triggerpowercalc;
  [NonSerialized] public bool triggermaxshieldcalc;
  [NonSerialized] public GameObject instance;
  [NonSerialized] public GameObject ghostinstance;
  [NonSerialized] public Data_Block_Colliderdata[] extcolliders;
  [NonSerialized] public Data_Recipe disassemblerecipe;
  [NonSerialized] public Data_Recipe upgraderecipe;
  [NonSerialized] public string upgradeadjacentprint;
  [NonSerialized] public int[] _equipitemfriendly;
  [NonSerialized] public int[] _equipitemhostile;
  [NonSerialized] public Vector3 _rcsthrustpos;
}

// A turret's weapon values.
[Serializable]
public class Data_Block_Weapdata {
  public string ammogrid;
  public string ammogridsecondary;
  public string ammoitem;
  public int ammopershot = 1;
  public int ammopershotsecondary;
  public float reloadtime = 1;
  public float dmgmulty = 1;
  public float dmgchance = 1;
  public float dmgspeed = 1;
  public float spread;
  public int shipbuttonset;
  public bool firehook;
  public float projectilepositionz = 0.7f;

  // set at loading
  [NonSerialized] public int _ammogrid;
  [NonSerialized] public int _ammogridsecondary;
  [NonSerialized] public Data_Item _ammoitem;
  [NonSerialized] public int maxrange;
}

// An extra collider of a block (Data_Block.extcollider parsed).
public class Data_Block_Colliderdata {
  public bool issphere;
  public float size;
  public bool haspos;
  public Vector3 position;
}

// One part of a block's object tree: a mesh, text, button, particle, light or image, nested up to five levels.
[Serializable]
public class Data_Block_Comp_Template {
  public string name;
  public int childof = -1; // index of an earlier sibling to parent to
  public string pos; // x;y;z
  public string rot;
  public string scale;
  public int layer;
  public string mesh;
  public string material;
  public int lod;
  public int secondlod = -1;
  public string text; // text^size^b|w^align^valign^alignment
  public string btn; // type,x,y,sx,sy[,scale]
  public string btnflat;
  public string particle;
  public string light; // range;angle;intensity;r;g;b
  public string img;
  public string collider;
  public bool disabled;
}
[Serializable] public class Data_Block_Comp1 : Data_Block_Comp_Template { public bool isroot; public Data_Block_Comp2[] children; }
[Serializable] public class Data_Block_Comp2 : Data_Block_Comp_Template { public Data_Block_Comp3[] children; }
[Serializable] public class Data_Block_Comp3 : Data_Block_Comp_Template { public Data_Block_Comp4[] children; }
[Serializable] public class Data_Block_Comp4 : Data_Block_Comp_Template { public Data_Block_Comp5[] children; }
[Serializable] public class Data_Block_Comp5 : Data_Block_Comp_Template { }

[Serializable]
public class Data_Blocks {
  public Data_Block[] blockinfo = new Data_Block[0];
}
