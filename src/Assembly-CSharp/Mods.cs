using System;
using UnityEngine;

// Modinfo.json of a mod folder (and of the vanilla content).
[Serializable]
public class ModInfo {
  public string name;
  public string author;
  public string version;
  public string date;
  public string compatibility; // game version it was made for
  public string description;
  public string icon = "";
  public string script = ""; // .dll with Start_Server/Start_Client
  public string[] ships;
  public string[] meshes;
  public string[] materials;
  public string[] audio;
}

// Data/Loaded.json: which mods are active.
[Serializable]
public class Print_ActiveMods {
  public Print_ActiveMod[] mods;
}
[Serializable]
public class Print_ActiveMod {
  public string mod;
  public bool active;
}

// A mesh of a mod (text mesh file) or of the vanilla content.
[Serializable]
public class Modmesh {
  public string name;
  public string meshdata;
  public string _pathformp = "";
  [NonSerialized] public Mesh mesh;
}

// A material of a mod (texture bytes) or of the vanilla content.
[Serializable]
public class Modmaterial {
  public string name;
  public byte[] bytes;
  public string _pathformp = "";
  [NonSerialized] public Material material;
}

// A mod's script assembly.
[Serializable]
public class Modscript {
  public string name;
  public byte[] bytes;
  public string _pathformp = "";
}
