using System;

// Component commands (IComp.cmd, Msg_44). The target types keep the numbers SHIP_Control stores in targettype,
// ACT_DOCK is the docking button of set 5, ACTSWI_CUSTOMGRAV the cockpit's custom gravity switch bit.
public enum CMD {
  ACT_TRGNULL = 0, ACT_TRGSETSHIPID = 1, ACT_TRGSETASTEROID = 18, ACT_TRGSETBEACON = 20, ACT_TRGSETPLANET = 21,
  ACTSWI_CUSTOMGRAV = 1, ACT_DOCK = 65,
  ANY = 100, ACTIVATE, DEACTIVATE, OPEN, CLOSE, ANIM, SYNCSTATE, UPDALL, UPDVAL, UPDATE_TXT,
  PLANT, HARVEST, BRING, CHECKDOCK, DOCKED, LIGHTCHECK, ISACTIVE, ISAIRTIGHT,
  BUILDSUIT, STORESUIT, TAKESUIT, ONINVUPDATE, SELECTMISSION, AMIINSIDESETCRAFTERS,
  ENABLESCREEN, DISABLESCREEN, UPDATECOMPTOGGLE, UPDATECUSTOMBUTTONS,
  UPDMAINPANEL, UPDNAVI, UPDDOCK, UPDSTATSINIT, UPDBTNNAVI, UPDBTNSTATS1, UPDBTNSTATS2, UPDBTNWE, UPDSCTRGTINFO, UPDSCTRGTSTATS,
  DRIVE, CANDRIVE, STARTDRIVE, STOPDRIVE, MOBILESEAT, RESETSEAT, ISTHEDRIVINGCOCKPIT, ISCAMERA3RDPERSON, GETISFACINGFORWARD,
  COCKPITAIM, COCKPITNEWTURRET, COCKPITNEWTYPE, ISTURRETMODE, TURRETFIRE, APTURRETFIRE
}

// Animation steps of Data_Animation actions (mov, rot, scale, ...offset, ...to, wait, enable, disable).
public enum ANIMTYPE { MOVEFROMTO, ROTFROMTO, SCALEFROMTO, MOVEOFFSET, ROTOFFSET, SCALEOFFSET, MOVETO, ROTTO, SCALETO, WAIT, ENABLE, DISABLE }

// Entities of a sector map (SectorEntity.type), also indexes of the per-type counts.
public enum SectEntType { center, asteroidbelt, station, planet, unknown }

// Indexes of GAME_Control.gamelists: 2 players, 5 items, 7 vehicles (free in space).
public enum GameObj { entity = 2, items = 5, space = 7 }

// gamelists index of other players' bodies, the player faction, the ship target type.
public enum LISTINDEX { nplayer = 1, ship = 1, enemies = 2 }

// Msg_9 trigger of a remote player's animation.
public enum MPTrigger { ITEMCONSUME = 1, PRESS = 2, WAVE = 3, FIRE = 4 }

// Ship button set of the weapons and a weapon's buttons from its base id.
public enum ShipWeaponControlShid { wpset = 2 }
public enum WeaponControlBtn { open = 0, aimed = 1, locktarget = 2 }

// Planet height operations.
public enum OperationType { PERLIN, PERLINABS }

// NETWORK_Control.gamestage: 0 menu ... 5 game on.
public static class GameStage {
  public const int Menu = 0;
  public const int Sandbox = 5;
}

// Poses of a remote player's body.
public static class POSE {
  public const int STAND = 0;
  public const int SEAT = 1;
  public const int SLEEP = 2;
  public const int FLOAT = 3;
  public const int CROUCH = 4;
}

// Separators of the player lines sent to clients.
public static class SEP {
  public const string PL = "\u00a6";
}
