using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Controls 2 systems: how player interects with the world, and player's suit internal state.
/// 
/// It is not aware of the vehicle player may be controling.
/// 
/// Interaction is done by raycasting (physics engine) from the player and up to 4 meters into the world.
/// Anything found is tested for type: terrain, item, structure, or functioning entity (vehicle, monster, altar).
/// 
/// If hit, then the object is acted upon, usually equipped into the player's hand.
/// </summary>
public partial class PLAYER_Control : MonoBehaviour {

	/// <summary>
	/// This is the primary key commands system that is triggered only when key is pressed once.
	/// 
	/// Player has many interactive features when a target is in the raycast.
	/// 
	/// NOTE: a cube is a functional item, and a block is a structure. 
	/// 	NOTE: a block that is not essential to player interactivity is catergorized as an item since that's how it's equipped.
	/// </summary>
	void processkeys1() {
		//This is blocking keys if these states are true.
		if(gamepause || texting || interact.entitytype == 12 || interact.entitytype == 14 || interact.entitytype == 15) {return;}//Dont interact while Planting Dialog.
		if(key.interact && !texting && !gamepause) {//GUI exits the interaction
			if( interact.entitytype == 13 || //magboots on ship
				interact.entitytype == 23 || //button
				interact.entitytype == 15 || //vehicleinc
				interact.entitytype == 12 || //plantingdialog
				interact.entitytype == 25 || //x32x64x32 screen or keypad
				interact.activeinv) { //x64x7x64 inventory
				keyupdate("stopgui");return;
			}
		}
		if(!playerblock) {
			if(key.interactheld && !interact.isinteracting && magboots != 10) {
				if(magboots < 3 || magboots > 6) {//dont replenish while walking on it
					//SHIP CARGO AUTO REPLENISH
					if(interact.entitytype == 1 && interact.type == 1 && inv[1][beltselect].type > 0) {
						if(interact.replenishfhelditemindex > 0 && interact.replenishfhelditemindex != inv[1][beltselect].type) {
							searchitemandequip(interact.replenishfhelditemindex,true,true);
						}
						// replenishgrid sets the marker back to the belt type on success, so a
						// held key keeps refilling with the same item. Clearing it first means a
						// failed refill ends the repetition.
						if(interact.replenishfhelditemindex == inv[1][beltselect].type) {
							interact.replenishfhelditemindex = -1;
							processkeys1_replenishgrid(datactrl.blockiddata[interact.blocktype].replenishgrid);
						}
					return;
					}
				}
			}
		}

		if(key.interact) {
			// A press while interacting closes the GUI, except with magboots 6, where the press is
			// only consumed.
			if(interact.isinteracting) {
				if(magboots != 6) {
					selectlastraw = null;
					keyupdate("stopgui");
				}
				return;
			}
			 
			if(magboots == 10) {//WAS LOOKING DOWN
				setmagboots(22); // EXIT COCKPIT
				return;
			}

			// Subcomponents 101..119 address cargo slots 1..19 through subcompid - 100.
			if(interact.entitytype == 1 && interact.type == 1 && interact.subcompid > 100 && interact.subcompid < 120) {//STORE/TAKE tool from SHIP CARGO
				if(beltselect > 0 && gamectrl.ships.ContainsKey(interact.entityid)) {
					IComp script = gamectrl.ships[interact.entityid].scripts[interact.blocktype][interact.blockid];
					Item[] dat = gamectrl.ships[interact.entityid].storeinv[interact.blockid];
					bool hasitem = dat[interact.subcompid - 100].type > 0;
					bool sent = false;
					// Only belt items of type above 1 are stored, and only into an empty cargo
					// slot.
					if(!hasitem && inv[1][beltselect].type > 1) {//store item in cargo
						Item i = inv[1][beltselect];
						canvctrl.additem(i.type,-i.size);
						itemstack(i, dat[interact.subcompid - 100]);
						script.cmd(CMD.ONINVUPDATE, interact.subcompid - 100, 0, true);
						sent = true;
					} else if(hasitem) {//take item from cargo
						// Searches outward from the selected belt slot, right then left at each
						// distance. With beltselect 3 it checks 3, then 4 and 2, then 5 and 1.
						// Slot 0 is never chosen, and a full belt leaves slot at -1 so nothing is
						// taken.
						int slot = -1;
						for(int j = 0 ; j< inv[1].Length ; j++) {
							if(beltselect+j < inv[1].Length  && inv[1][beltselect+j].type == 0) {slot = beltselect+j;break;}
							if(beltselect-j > 0  && inv[1][beltselect-j].type == 0) {slot = beltselect-j;break;}
						}
						if(slot > 0) {
							Item i = dat[interact.subcompid - 100];
							canvctrl.additem(i.type,i.size);
							itemstack(i, inv[1][slot]);
							script.cmd(CMD.ONINVUPDATE, interact.subcompid - 100, 0, true);
							sent=true;
						}
					}
					// Both counts are refreshed before the inventory is sent, and the whole cargo
					// array is serialized after the change. The server relays to clients; a client
					// sends to the server.
					if(sent) {
						countitems();
						countshipitems();
						networkcomands("updinv");
						canvctrl.updateinventory();
						gamectrl.audiomanager("select");
						updateequippeditem(false,true);
						if(netctrl.cansend) {
							Msg_24_Upshipdinv m = new Msg_24_Upshipdinv{shipid = interact.entityid,blockid = interact.blockid,cargosize = datactrl.blockiddata[interact.blocktype].inventorysize,dodialog = false,doinv = true,domiss = false,inv=serializeitems(dat),miss=null,dialogs=null};
							if(netctrl.isserver) {netctrl.sendtoclients(m, true); } else {netctrl.sendtoserver(m, true);} 
						}
					}
				}
				return;
			}
 
			if(magboots > 4 && magboots < 7) {//LOOKING DOWN
				setmagboots(20);//reset
				return;
			}

			//SHIP TABLET: use active item on a vehicle (all vehicles deducted from itemdata.cs)
			if(interact.entitytype == 1 && interact.type != 1) {
				processkeys1_equiptool();//just pressing use on a ship with a tool equipt
				return;
			}
				
			//INTERACT WITH SHIP BLOCK
			if(interact.entitytype == 1 && interact.type == 1) {
				Data_Block bl = datactrl.blockiddata[interact.blocktype];
				if(interact.subcompid == 100) {//SEAT: Open seat menu.
					if(bl.seatdata!=null && bl.seatdata.Length > 0) {
						//SEAT.
						setmagboots(5);
						return;
					}
				} else if(interact.subcompid >= 120 && interact.subcompid <130) {//SEEDER: Seed- Plant seeds in this block
					int active = inv[1][beltselect].type;
					if(active<1) {		
						if(!processkeys1_equipitem(bl,false)) {popuptext("Not holding any seed");}	
						return;
					}
					//SEED INFO
					string seedinfo = datactrl.itemiddata[active].seeddata;
					if(seedinfo == null || seedinfo.Length < 5) {if(!processkeys1_equipitem(bl,false)) {popuptext("Not holding any seed.");}  return;}
					// Seed data is ';'-separated with at least 5 fields. Field 3 lists required
					// items and field 4 given items, each as name,count pairs such as
					// "water,2,soil,1". A field without a comma means no items.
					string[] s1 = seedinfo.Split(';');//3 requireditems, 4 givenitems
					if(s1.Length < 5) {popuptext("Incorrect seed info.");return;}

					//REMOVING REQIURED ITEMS
					string[] s2 = s1[3].Split(',');
					if(s2.Length > 1) {
						if(s2.Length % 2 == 1) {popuptext("Invalid required items count." );return;}
						List<SimpleItem> tobuild = new List<SimpleItem>();
						for(int i = 0 ; i<s2.Length ; i+=2) {
							if(!datactrl.itemdata.ContainsKey(s2[i])) {
								popuptext("Invalid required item " +s2[i]);return;
							}
							int num2 = 0;
							if(!int.TryParse(s2[i+1], out num2)) { 
								popuptext("Invalid item count format:" + s2[i+1]);
								Debug.LogWarning("Invalid item count format:" + s2[i+1]);return; 
							}
							tobuild.Add(new SimpleItem(){type = datactrl.itemdata[s2[i]].index,size = num2});
						}

						// First pass: a requirement the player lacks but that player plus ship can
						// cover is queued for fetching. A requirement neither can cover stops here
						// with a message.
						List<SimpleItem> missing = new List<SimpleItem>();
						for(int i = 0 ; i<tobuild.Count ; i++) {
							SimpleItem req = tobuild[i];
							if(itemcount[req.type] < req.size) {
								if(shipitemcount[req.type]+itemcount[req.type] >= req.size) {
									// Only the shortfall is fetched: need 5, carrying 2, fetch 3.
									missing.Add(new SimpleItem(){type = req.type,size = req.size - itemcount[req.type]});
								} else {
									popuptext("Need  <color=blue>" + req.size + " " +datactrl.itemiddata[req.type].name +(req.size>1?"(s)":"")+ "</color>, have: " + (shipitemcount[req.type]+itemcount[req.type]) );return;
								}
							}
						}
						if(missing.Count > 0) {
							fetchitems(missing.ToArray(),false,"fetch");
						} 
						// Removal uses personal counts only, so requirements are checked again
						// after fetching. Nothing is removed unless every one is met.
						for(int i = 0 ; i<tobuild.Count ; i++) {
							SimpleItem req = tobuild[i];
							if(itemcount[req.type] < req.size) {
								return;	//not enough items to plant this seed!
							}
						}
						for(int i = 0 ; i<tobuild.Count ; i++) {
							SimpleItem s = tobuild[i];
							removeitem(s.type,s.size,false);//remove from player inv
						}
					}
					//ADD ITEMS IN RETURN OF PLANTING 
					string[] s3 = s1[4].Split(',');
					if(s3.Length > 1) {
						if(s3.Length % 2 == 1) {popuptext("Invalid given items count." );return;}
						int num = 0;
						for(int i = 0 ; i<s3.Length ; i+=2) {
							if(!datactrl.itemdata.ContainsKey(s3[i])) {
								popuptext("Invalid given item " +s3[i]);return;
							}
							if(!int.TryParse(s3[i+1], out num)) { popuptext("Invalid item count format:" + s3[i+1]);return; }
							giveitem(s3[i],num,false,false);
						}
					}
					// subcompid - 120 is the planter slot 0..9. The seed type is sent with it, and
					// one seed is removed afterwards.
					gamectrl.ships[interact.entityid].scripts[interact.blocktype][interact.blockid].cmd(CMD.PLANT,interact.subcompid-120,active,true);//PLANT!
					removeitem(active,1,true);
					countitems();
					canvctrl.updateinventory();
					networkcomands("updinv");
					gamectrl.audiomanager("select");
					updateequippeditem(false,true);
					popuptext("Planting");
				} else if(interact.subcompid >= 130 && interact.subcompid <140) {//GROWER
					popuptext("Growing.... Be patient!");
				} else if(interact.subcompid >= 140 && interact.subcompid <150) {//HARVESTER
					popuptext("Harvest");
					gamectrl.ships[interact.entityid].scripts[interact.blocktype][interact.blockid].cmd(CMD.HARVEST,interact.subcompid-140,datactrl.playerinfo.playerid,true);
				} else if(playerblock) {//SPACTIVITY
				popuptext("*busy*");
				}  else if(interact.subcompid == 160) {//TOILET
					if(suiton) {popuptext("I can't use the toilet while I'm wearing a spacesuit."); return;}
					if(playertoilet > 95) {popuptext("I don't feel like it right now.");return;}
					playertoilet = 100;
					gamectrl.audiomanager("toilet");
					popuptext("<color=#32CD32>That felt good</color>");
					gamectrl.checkmission("access",71,1,"",new Vec3(transf.position));
				} else if(interact.subcompid >= 190 && interact.subcompid <200) {//SUIT STORE/GET
					SHIP_Control ss = gamectrl.ships[interact.entityid];
					if(!suiton) {//store suit
						if(getitemcount("suitmk1")>0) {
							int type = datactrl.itemdata["suitmk1"].index;
							int used2o = 0;
							bool took = false;
							if(inv[1][beltselect].type == type) {
								used2o = inv[1][beltselect].time;
								// The suit's time field carries its oxygen and is read before the
								// stack is changed.
								itemstack(inv[1][beltselect],new Item(),1);
								took = true;
							} 
							if(!took) {
								// Inventories 1 to 3 are searched from index 1. took stops the
								// remaining loops once the first suit is found.
								foreach(int i in new int[]{1,2,3}) {
									for(int j = 1 ; !took && j < inv[i].Length ; j++) {
										if(inv[i][j].type == type) {
											used2o = inv[i][j].time;
											itemstack(inv[i][j],new Item(),1);
											took = true;
											break;
										}
									}
								}
							}
							popuptext("<color=#32CD32>Space Suit</color> assembled");
							gamectrl.audiomanager("build");

							countitems();
							networkcomands("updinv");
							canvctrl.updateinventory();
							updateequippeditem(false,false);
							//Send the o2 of the worn suit
							ss.scripts[interact.blocktype][interact.blockid].cmd(CMD.BUILDSUIT,interact.subcompid-190+10*used2o,datactrl.playerinfo.playerid,true);
							// The suit is already docked at this point; an offline dock only adds
							// a warning.
							if(ss.systemstats[5,43] == 0) {
								popuptext("\n\n\nSuitdocks OFFLINE!!!  Suit not recharging!\nStart from cockpit.");return;
							}
						} else {popuptext("<color=red>Not holding a suit</color>.....",true,7,0);}
						return;
					}
					ss.scripts[interact.blocktype][interact.blockid].cmd(CMD.STORESUIT,interact.subcompid-190+10*Mathf.RoundToInt(playersuitoxygen),datactrl.playerinfo.playerid,true);
					if(ss.systemstats[5,43] == 0) {
						popuptext("Suitdocks OFFLINE!!!  Suit not recharging!\nStart from cockpit.");return;
					}
					popuptext("Recharging spacesuit.");
				} else if(interact.subcompid >= 200 && interact.subcompid < 210) {//suits: take suit
					if(suiton) {popuptext("Already wearing a suit.\nTake apart from inventory.");return;}
					gamectrl.ships[interact.entityid].scripts[interact.blocktype][interact.blockid].cmd(CMD.TAKESUIT,interact.subcompid-200+10*Mathf.RoundToInt(playersuitoxygen),datactrl.playerinfo.playerid,true);
				} else if(interact.subcompid == 180) {//SUIT: INTERACT WITH ALIEN
					if(bl.persistentalien) {
						SHIP_Control ship = gamectrl.ships[interact.entityid];
						// Trading is refused below -200 standing unless debug is shown.
						if(gamectrl.univ.politics[ship.shipfaction,playerfaction]< -200 && !showdebug) {popuptext("-We do not trade with hostile factions.");return;}
						// Cube state 0 means no one else is using it.
						if(ship.cubes[interact.blockid].state == 0) {
							keyupdate("startinteract");
						} else {popuptext("Wait your turn.");}
						return;
					}
				} else if(interact.subcompid == 183) {//SUIT: INTERACT WITH STAYENGER //there should be none since it can be replaced by 180
				} else if(interact.subcompid == 184) {//SUIT: INTERACT WITH ZEPPER //there should be none since it can be replaced by 180
				} else if(interact.subcompid == 188) {//SUIT: INTERACT WITH BART
					if(!gamectrl.ships[interact.entityid].scripts[interact.blocktype][interact.blockid].cmd(CMD.ANY,-1,datactrl.playerinfo.playerid,true)) {popuptext("Busy.");};
				} else if(bl.inventorysize > 0 || bl.iscrafter) {//OPEN INVENTORIES
					if(gamectrl.ships[interact.entityid].cubes[interact.blockid].state == 0) {
						keyupdate("startinteract");
					} else {popuptext("Wait your turn.");}
				} else {//SUIT: EQUIPT ITEM 
					// Fallback order: refill, equip the block's item, antibiotics, then a repair
					// tool only when the block is damaged, breached or below max hp. The first
					// that succeeds ends the chain.
					if(processkeys1_replenishgrid(bl.replenishgrid)) { 
					} else if (processkeys1_equipitem(bl,true)) {
					} else if (processkeys1_equipantibiotics()) {
					} else if(bl.isdamage || bl.isbreach || gamectrl.ships[interact.entityid].cubes[interact.blockid].hp < bl.maxhp) {//anti antibio
						//EQUIPT TOOL (repair/damage)
						if(processkeys1_equiptool()) {return;}
					}
				}
			} else if(interact.entitytype == 2) {//rover
				//hijack vehicle
				if(interact.type != 2) {
					//SHIP TABLET: cannot operate wheels/flaps
					if(interact.blockid == 1) {seatblocktype=1;setmagboots(10);return;}//2 way
					if(interact.blockid == 2) {seatblocktype=2;setmagboots(10);return;}//4way
					if(interact.blockid == 3) {seatblocktype=3;setmagboots(10);return;}//turret
					if(interact.blockid == 4) {seatblocktype=4;setmagboots(10);return;}//engineer
					if(interact.blockid == 5) {keyupdate("startcargovehicle");return;}//cargo
					if(interact.blockid == 6) {keyupdate("startcargovehicle");return;}//container
					if(interact.blockid == 160) {//toilet
						if(suiton) {popuptext("I can't use the toilet while I'm wearing a spacesuit.");return;}
						if(playertoilet > 95) {popuptext("I don't feel like it right now.");return;}
						playertoilet = 99;
						gamectrl.audiomanager("toilet");
						popuptext("<color=#32CD32>That feelt good.</color>");
						gamectrl.checkmission("access",71,1,"",new Vec3(transf.position));
						return;
					}
					//Send new rover state to dock station
					if(interact.blockid == 8 || interact.blockid == 9) {//RECHARGE ROVER
						if(inv[1][beltselect].type > 0) {
							// The held item's grid entries are '|'-separated, as
							// "grid,amount,...,returned item". "aux" applies to blockid 8 and "o2"
							// to 9. Amount defaults to 1; positive fills the rover, negative
							// drains it. int.Parse throws on a bad amount.
							string[] reps = datactrl.itemiddata[inv[1][beltselect].type].replenishgrid.Split('|');
							for(int r = 0 ; r <reps.Length; r++) {
								if(reps.Length > 0) {
									string[] rr = reps[r].Split(',');
									if(rr[0] == "o2" && interact.blockid == 9 || rr[0] == "aux" && interact.blockid == 8) {
										IVehicle vv = select.GetComponent<IVehicle>();
										int amount = 1;
										if(rr.Length > 1) {amount = int.Parse(rr[1]);}
										// Less than 10 of headroom counts as full.
										if(amount > 0 && interact.blockid == 8 && vv.maxele - vv.ele < 10) {popuptext("Already at full capacity.");}
										else if(amount > 0 && interact.blockid == 9 && vv.maxatmo - vv.atmo < 10) {popuptext("Oxygen tank already full.");}
										else if(amount < 0 && interact.blockid == 8 && -amount > vv.ele) {popuptext("Batteries already depleated.");}
										else if(amount < 0 && interact.blockid == 9 && -amount > vv.atmo) {popuptext("Atmo tank is empty.");}
										else {
											popuptext("<color=#32CD32>" + (amount>0?"Rover":datactrl.itemiddata[inv[1][beltselect].type].name) + " replenished.</color>");
											removeitem(inv[1][beltselect].type,1,true);
											// The fourth field names an item handed back for the
											// one consumed.
											if(rr.Length > 3) {giveitem(rr[3],1,true,false);}
											gamectrl.audiomanager("build");
											countitems();
											canvctrl.updateinventory();
											networkcomands("updinv");
											vv.componentsend(interact.blockid,0,0,amount,true);
											updateequippeditem(false,true);
										}
									}
								}
							}
							// Holding any item ends the press here, whether or not an entry
							// matched.
							return;
						}
					} else if(interact.blockid == 10) {//SUIT: equipt marker1
						if(!suiton) {
							setsuit(true,false);
							IVehicle v = select.GetComponent<IVehicle>();
							playersuitoxygen = v.getsuito2(1);
							v.componentsend(interact.blockid,0,0,0,true);
							return;
						} else {popuptext("Already have a suit.");return;}
					} else if(interact.blockid == 11) {//SUIT: equipt marker2
						if(!suiton) {
							setsuit(true,false);
							IVehicle v = select.GetComponent<IVehicle>();
							playersuitoxygen = v.getsuito2(2);
							v.componentsend(interact.blockid,0,0,0,true);
							return;
						} else {popuptext("Already have a suit.");return;}
					} else if(interact.blockid == 12) {//SUIT: store my suit
						if(suiton) {
							setsuit(false,false);
							IVehicle v = select.GetComponent<IVehicle>();
							// Oxygen is floored when handed to the rover.
							v.componentsend(interact.blockid,0,0,Mathf.FloorToInt(playersuitoxygen),true);
							playersuitoxygen = 0;
							return;
						} else {popuptext("No suit to store.");return;}
					} else if(interact.blockid == 13) {//SUIT: replace my suit
						if(suiton) {
							setsuit(false,false);
							IVehicle v = select.GetComponent<IVehicle>();
							v.componentsend(interact.blockid,0,0,Mathf.FloorToInt(playersuitoxygen),true);
							playersuitoxygen = 0;
							return;
						} else {popuptext("No suit to store.");return;}
					}
				} 
			} else if(interact.entitytype == 4) {//ACTIVE ITEM TO PICK-UP
				// Pickup is ignored while magboots is 6 or 11.
				if(magboots!=6 && magboots!=11) {
					Active_Items a = gamectrl.items[interact.entityid];
					Item item = new Item{type = a.p1,size = a.p2,other = a.p3,param = a.p4,time = a.p5};
					gamectrl.audiomanager("select");	
					if(cangiveitem(item.type,item.size)) {
						// cangiveitem is checked first, so the world item is removed only when it
						// fits.
						gamectrl.removeitem(interact.entityid,true);
						popuptext("<color=#32CD32>Picked up</color>: " + item.size + " " + datactrl.itemiddata[item.type].name + (item.size>1?"(s)":"") + ".");
						giveitem(item,false,true);
						gamectrl.audiomanager("select");
						countitems();
						networkcomands("updinv");
						canvctrl.updateinventory();
						refs.pl.anim.SetTrigger("L-pick");
					} else {popuptext("No space in inventory!!!!");}
				}
			} else {
				processkeys1_equipantibiotics();
			}
		}
	}

	// TRYS TO EQUIPT ITEM tool to the targeted objective, from current belt, returns true on success
	bool processkeys1_equipitem(Data_Block blockdata,bool fullstack) {
		// Refreshes the ship counts read below.
		countshipitems();
		// Faction decides which list applies: the player's own faction uses the friendly list.
		int[] interactableitems = gamectrl.ships[interact.entityid].shipfaction == playerfaction ? blockdata._equipitemfriendly : blockdata._equipitemhostile;
		if(interactableitems != null && interactableitems.Length > 0) {
			// Already holding any listed item returns false, so the caller's chain moves on
			// instead of re-equipping.
			for(int i = 0 ; i< interactableitems.Length ; i++) {//Dont stack items on itself
				if(inv[1][beltselect].type == interactableitems[i]) {return false;}
			}
			// Items are tried in list order and the first one equipped wins. Ship stock counts
			// only with accesstoshipinventory.
			for(int i = 0 ; i< interactableitems.Length ; i++) {//Stack 100% item
				if(itemcount[interactableitems[i]]+(accesstoshipinventory?shipitemcount[interactableitems[i]]:0) > 0) {
					if(searchitemandequip(interactableitems[i],false,fullstack)) {return true;}//returns true upon successful deployment!
				}
			}
		}
		return false;
	}

	//Finds antibiotics and equips it on the player if has them
	bool processkeys1_equipantibiotics() {
		// Antibiotics are offered only at health 60 or below.
		if(playerhealth > 60) {return false;}
		int antibio = datactrl.itemdata["antibiotics"].index;
		if(inv[1][beltselect].type == antibio) {return false;}
		if(itemcount[antibio]+(accesstoshipinventory?shipitemcount[antibio]:0) <= 0) {return false;}
		return searchitemandequip(antibio,false,false);
	}

	//Finds tool that corresponds to damage or breach
	bool processkeys1_equiptool() {
		// Better tools come first so they are equipped in preference.
		int[] tools = new int[]{
		datactrl.itemdata["plasmawelder"].index,//better welder
		datactrl.itemdata["welder"].index,
		datactrl.itemdata["drilltool"].index,//better screwdriver
		datactrl.itemdata["screwdriver"].index};
		foreach(int t in tools) {
			if(inv[1][beltselect].type == t) {return false;}
		}
		foreach(int t in tools) {
			if(searchitemandequip(t,false,false)) {return true;}
		}
		return false;
	}

	//REPCLENISH SCRIPT
	bool processkeys1_replenishgrid(string blockr) {
		if(inv[1][beltselect].type == 0) {return false;}
		string replenishgrid = datactrl.itemiddata[inv[1][beltselect].type].replenishgrid;
		if(replenishgrid.Length < 1 || blockr == null || blockr.Length < 1) {return false;}
		string[] reps = replenishgrid.Split('|');
		for(int r = 0 ; r < reps.Length ; r++) {
			string[] rr = reps[r].Split(',');
			// When the block's grid list holds commas, its entries are keyed by subcomponent, so
			// with subcompid 5 and grid "o2" the text searched is "5,o2". Without commas, the grid
			// name alone is searched. Matching is by substring.
			if(blockr.Contains((blockr.Contains(",")?interact.subcompid.ToString()+",":"") + rr[0])) {
				int beltitemcount = 1;
				int actspact = 1;
				Data_Grid data;
				if(!datactrl.griddata.TryGetValue(rr[0],out data)) {popuptext("Invalid grid:" + rr[0]);continue;}
				int beltitem = inv[1][beltselect].type;
				bool consumebeltitem = true;
				bool consumeblockfirst = true;
				string fillin = "one";
				string actspear = "";
				// Replenish entry fields: 0 grid name, 1 amount per item (default 1; below 0 gives
				// the "Empty" message), 2 fill mode, 3 item handed back, 4 how many are handed
				// back per item, 5 "no" keeps the belt item, 6 "no" limits use to the ship's own
				// faction. int.Parse throws on a non-numeric count.
				if(rr.Length > 3) {actspear = rr[3];}
				if(rr.Length > 2) {fillin = rr[2];} 
				if(rr.Length > 1) {beltitemcount = int.Parse(rr[1]);}
				if(rr.Length > 4) {actspact = int.Parse(rr[4]);}
				if(rr.Length > 5) {consumebeltitem = rr[5] != "no";} 
				if(rr.Length > 6) {consumeblockfirst = rr[6] != "no";}

				if(!consumeblockfirst && playerfaction != gamectrl.ships[interact.entityid].shipfaction) {popuptext("Locked");continue;}
				// Items offered: "one" is 1, "stack" is the belt stack, "all" is the whole
				// personal count, and any other mode offers 0.
				int addfull = 	fillin == "one"?1:
								fillin == "stack"?
								inv[1][beltselect].size:
								fillin == "all"?
								itemcount[beltitem]:0;
				// Converts between items and grid units: refill receives the per-item amount times
				// the items offered, and its result is divided back and rounded up to whole items.
				// Example: 25 per item with a stack of 4 offers 100; if 60 are taken, 60/25 = 2.4
				// becomes 3 items consumed.
				int affected = Mathf.CeilToInt(gamectrl.ships[interact.entityid].refill("add",data.id,beltitemcount*addfull,beltitemcount!=1)*(1.0f)/beltitemcount);
				if(affected != 0) {
					if(fillin == "one" || fillin == "stack") {
						if(consumebeltitem) {
							canvctrl.additem(inv[1][beltselect].type,-affected);
							// A fully used stack is emptied with itemstack rather than left at
							// size 0.
							if(affected == inv[1][beltselect].size) {
								itemstack(inv[1][beltselect],new Item{type=0,size=0});
							} else {
								inv[1][beltselect].size -= affected;
							}
						}
						if(actspear.Length > 0) {
							if(!datactrl.itemdata.ContainsKey(actspear)) {Debug.LogWarning("missing item " + actspear);}
							else if(inv[1][beltselect].size > 0) {
								giveitem(actspear,affected*actspact,true,false);
							} else {
								int iteminde = datactrl.itemdata[actspear].index;
								itemstack(new Item{type = iteminde,size=affected*actspact},inv[1][beltselect],fillin=="one"?"one":"");
								canvctrl.additem(iteminde,affected*actspact);
							}
						}
					} else if(fillin == "all") {
						if(consumebeltitem) {
							removeitem(inv[1][beltselect].type,affected,true);
						}
						if(actspear.Length > 0) {
							giveitem(actspear,affected*actspact,true,false);
						}
					}
					gamectrl.checkmission("replenish",beltitem,affected,"",new Vec3(transf.position));
					if(beltitemcount > 0) {
						popuptext("<color=#32CD32>Replenished</color> the " + data.printname + " with " + affected +" "+ datactrl.itemiddata[beltitem].name+"(s).");
					} else {
						popuptext("<color=#32CD32>Replenished</color> " + affected +" "+ datactrl.itemiddata[beltitem].name+"(s) from " + data.printname + ".");
					}
					// playerblock gates the held-key path at the top of processkeys1, so this
					// short block spaces out held-key refills.
					StartCoroutine(blockplayer(0.3f,true));
					countitems();
					networkcomands("updinv");
					updateequippeditem(false,true);
					canvctrl.updateinventory();
					gamectrl.audiomanager("reload");
					interact.replenishfhelditemindex = beltitem;//replenish
				} else {popuptext("<color=yellow>" + (beltitemcount<0?"Empty":"Already at full.") + "</color>");key.interactheldtime = 1e10f;};//dont try again,wait for key button to be released
				return true;
			}
		}
		return false;
	}
}
