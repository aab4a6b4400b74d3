// The player's inputs of this frame, filled from the key bindings by PLAYER_Control.getinputs.
public class Keys {
  // axes
  public float lookhoriz;
  public float lookvert;
  public float pitch;
  public float yaw;
  public float movesensitivity = 1;
  public float beltscroll;
  public float interactheldtime;
  // walking and flying
  public bool movw, movs, mova, movd, movup, movdown, movrotl, movrotr;
  public bool run, crouch, jump, mags, torch, reload, zoom;
  // ship
  public bool smovw, smovs, smova, smovd, smovup, smovdown, rolll, rollr;
  public bool boosters, boostrev, mfmdock, target, getclosest, toggleautobrake, togglecamera, togglefore, toggletransrot;
  public bool shfore, shaft, shport, shstar, shdorsal, shventral;
  public bool weap1, weap2, weap3, weap4, weap5, weap6, weap7, weap8, weap9;
  // using and interacting
  public bool use, usedown, aim, aimhold, action3, action3down, fire, interact, interactheld, invuse;
  // belt
  public bool slot1, slot2, slot3, slot4, slot5, slot6, slot7, slot8, slot9;
  // inventory
  public bool inventory, inve, invq, inv3, inv4, invs6, invs7, invs8, invs9, invd10, invd11, invd12, invd10up, invd11up, invdel13, craftalldown;
  // menus and debug digits
  public bool menu, map, pda, chat;
  public bool d1, d2, d3, d4, d5, d6, d7, d8, d9, d10;
}
