using System;

// A saved vehicle (escape pod, fighter) of a sector.
[Serializable]
public class Data_Vehicle {
  public int id;
  public int vehicletype;
  public int faction;
  public int hp;
  public int ammo;
  public int ele;
  public int atmo;
  public string inventory1 = "";
  public string inventory2 = "";
  public string states = "";
  public Vec3 pos3;
  public Vec3 rot3;
}
