using Steamworks;
using UnityEngine;
using UnityEngine.UI;

// The game's hold on Steam: starts the Steam API on first use (isConnected), runs its callbacks each frame (Update,
// from GAME_Control) and shows on the menu's Steam icon whether it runs.
public static class Steam {
  static bool initialised;
  static bool connected;

  public static bool isConnected { get { init(); return connected; } }

  static void init() {
    if (initialised) return;
    initialised = true;
    try {
      connected = SteamAPI.Init();
    } catch (System.Exception ex) {
      Debug.LogWarning("Steam: " + ex.Message);
      connected = false;
    }
    Debug.Log(connected ? "Steam connected as " + SteamUser.GetSteamID() : "Steam not running.");
  }

  public static void setimageintegration(Image image) {
    if (image != null) image.color = isConnected ? Color.green : Color.red;
  }

  public static void Update() {
    if (connected) SteamAPI.RunCallbacks();
  }
}
