using System;

// The game's settings (Data/GameSettings.json): graphics g*, display d*, audio a*, preferences p*.
[Serializable]
public class AppSettings {
  public int g1, g2, g3, g4, g5, g6, g7, g8, g9 = 1, g10 = 1, g11 = 1, g12 = 2;
  public int d1 = 3, d2, d3 = 1, d4, d5 = 6, d6 = 100, d7 = 100;
  public int a1 = 50, a2 = 50, a3 = 50;
  public int p1 = 2, p2 = 20, p3, p4, p5, p6, p7 = 2;
  public int graphics_bloom = 1, graphics_ambientalocclusion = 1, graphics_starlight = 1, preferences_shiftrun;
}

// The local player's scores (Data/PlayerScores).
[Serializable]
public class PlayerScores {
  public int Sscore;
  public int Ssystems;
  public int Ssdist;
  public int Ssdisa;
  public int Squests;
}
