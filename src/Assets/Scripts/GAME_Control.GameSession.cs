/*
 * Sets up and tears down a game session for GAME_Control. StartGameServer either builds a fresh
 * universe (through generatestoreduniversedata and generatesector) or restores a saved one. It
 * rebuilds the faction politics matrix, missions and player list, loads the current sector, places
 * the player, then starts networking or single-player mode and runs mod scripts. StartGameClient
 * repeats most of that setup from a universe supplied to it, but leaves players1 empty and does
 * not place the player. Stopgame returns to the menu, stops networking, clears every live object
 * through destroyall and reloads mod resources. All of these share univ, players1, missions,
 * ships, vehicles and lockedblocks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Steamworks;
using Photon.Pun;
using Unity.Profiling;
using Unity.Collections;
using System.Runtime.CompilerServices;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using Quaternion = UnityEngine.Quaternion;
using Random = UnityEngine.Random;
using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;
using Color = UnityEngine.Color;
using static UnityEngine.Analytics.IAnalytic;
using JetBrains.Annotations;
using TMPro;

public partial class GAME_Control : MonoBehaviour {

	/// <summary>
	/// univ is assigned first because every later step reads it. On a new game,
	/// generatestoreduniversedata fills the stored fields (players, politics, missions, player
	/// transform) that the rest of this method then consumes.
	/// </summary>
	public void StartGameServer(bool newgame, Universe save, int port, bool autoportforward, NetProvider netprovider, int _wavedifficulty) {
		univ = save;
		univ.wavedifficulty = _wavedifficulty;

		// Single-player mode later overwrites this stage with GameStage.Sandbox.
		netctrl.gamestage = 4;

		// Only a loaded save reloads mod resources here, when the menu lists mods or the save
		// recorded mod names. A new game gets an empty ConfigData from generatestoreduniversedata.
		if(!newgame) {
			if(refs.menu.modtextpanel.text != "None" || univ.storedmoddata.modnames.Length > 0) {
				datactrl.loadresourcess(datactrl.vanilladata, univ.storedmoddata);
			}
		}

		
		autosavetimer = 0;
		canvctrl.errorcount = 0;
		canvctrl.warncount = 0;

		refs.menu.canvplayer.SetActive(true);
		refs.menu.canvmenu.SetActive(false);
		refs.menu.canvipping.SetActive(true);
		refs.ui.missionpanel.SetActive(false);

		plctrl.init();
		pdactrl.init();
		lockedblocks = new Dictionary<string,string>();

		pltransf.rotation = Quaternion.identity;

		if(newgame) {
			// The galaxy map must exist before generatestoreduniversedata, which picks the
			// starting sector from galaxymap.sectors. After that call, sectors[0] is the only
			// stored sector.
			generategalaxymap(0, univ.seedhash);
			generatestoreduniversedata(save.gametype, save.seedhash);
			univ.currentsector = univ.sectors[0].sectorid;
			if(!save.clientcreative) {
				univ.check = univ.seedhash % 2543 + 7;
			}
		} else {
			generategalaxymap(univ.currentgalaxy, univ.seedhash);
		}



		// Each entry reads "factionA,factionB,level". The matrix starts at 6x6 (indexes 0 to 5).
		string[] splitpolitics = univ.storedpolitics.Split('|');
		int factions = 5;

		univ.politics = new int[factions+1,factions+1];
		for(int i=0; i<splitpolitics.Length; i++) {
			string[] spl2 = splitpolitics[i].Split(',');
			int faction1 = int.Parse(spl2[0]);
			int faction2 = int.Parse(spl2[1]);
			int level = int.Parse(spl2[2]);
			
			// If an entry such as "3,7,50" names a faction past the bound, factions doubles to 10
			// and an 11x11 matrix replaces the old one. Setting i to -1 makes the loop restart at
			// 0, so every earlier entry is parsed again into the larger matrix.
			if(faction1 > factions || faction2 > factions) { //if more factions are needed
				factions = factions*2;
				i=-1;
				univ.politics = new int[factions+1,factions+1];
			} else {
				// Relations are stored symmetrically, so lookups work in either order.
				univ.politics[faction1, faction2] = level;
				univ.politics[faction2, faction1] = level;
			}
		}

		for(int i=0; i<factions; i++) {
			// Each faction's relation to itself is forced to 1000, overriding any stored
			// self-entry.
			univ.politics[i,i] = 1000;
		}
		

		missions = new Dictionary<int,MissionActive>();
		for(int i=0; i<univ.storedmissions.Length; i++) {
			loadmission( deserializemission(univ.storedmissions[i]) );
		}
		pdactrl.updatemission(false);
		
		players1 = new List<Player>();

		// The local player's record is moved to the front so that players1[0], which plctrl.load
		// reads below, is the local player. Its slot is nulled so the second pass does not add it
		// again.
		for(int i=0; i<univ.storedplayers.Length; i++) {
			if(univ.storedplayers[i].details.playerid == datactrl.playerinfo.playerid) {
				players1.Add( univ.storedplayers[i] );
				univ.storedplayers[i] = null;
			}
		}

		// When no stored record matches, a fresh admin player with suit and light on stands in for
		// the local player.
		if(players1.Count == 0) {
			players1.Add(new Player() {
				isadmin = true,
				details = datactrl.playerinfo,
				stats = new Player_Stats() {
					suiton = true,
					light = true
				}
			});

			Debug.LogWarning("Could not find player in save. Did you delete the player data file? You are spawned as a new player.");
		}

		for(int i=0; i<univ.storedplayers.Length; i++) { //Load rest of players afterwards
			if(univ.storedplayers[i] != null) {
				players1.Add( univ.storedplayers[i] );
			}
		}
		
		Data_Gametype gametype;

		if(newgame) {
			gametype = datactrl.gametypedata[univ.gametype];

			if(gametype.initialoverlay.Length > 0) {
				refs.ui.startupoverlay.gameObject.SetActive(true);
				plctrl.mouselockcheck();
				refs.ui.startupoverlay.transform.GetChild(1).gameObject.GetComponent<Text>().text = gametype.name+"\n\n\n"+gametype.initialoverlay;
			}
		}


		

		loadsector(univ.currentsector, univ.currentgalaxy, false, -2, -2);
		plctrl.load(players1[0].stats);
		
		// Position is stored as integers scaled by 100. The new-game value 500000 becomes 5000
		// units, local to any parent set below.
		Vector3 pos = new Vector3(univ.pltransform[0], univ.pltransform[1], univ.pltransform[2])*0.01f;
		Vector3 rot = new Vector3(univ.pltransform[3], univ.pltransform[4], univ.pltransform[5]);

		// Index 6 is a ship id and index 7 a vehicle id, with -1 meaning none. If both are set,
		// the vehicle parent wins because it is assigned last.
		if(univ.pltransform[6] > -1) {
			pltransf.parent = ships[ univ.pltransform[6] ].transf; //is inside ship
		}

		if(univ.pltransform[7] > -1) {
			pltransf.parent = vehicles[ univ.pltransform[7] ].transf; //Is inside vehicle
		}
		
		pltransf.localPosition = pos;
		pltransf.localEulerAngles = rot;

		// Oxygen is filled both before and after setsuit, so the suit starts full whatever setsuit
		// does to it.
		if(newgame && datactrl.gametypedata[univ.gametype].spawnwithsuit) {
			plctrl.playersuitoxygen = plctrl.maxsuito2;
			plctrl.setsuit(true, false);
			plctrl.playersuitoxygen = plctrl.maxsuito2;
		}

		string mission = datactrl.gametypedata[univ.gametype].startingmission;
		if(newgame && mission.Length > 0) {
			// The gametype's starting mission takes id 1.
			int missionid = 1;
			loadmission( generatemission(mission, -1, missionid, 0,0,0, new Vec3()) );
			pdactrl.updatemission(false);
		}
		
		refs.ui.upnpstatus.text = "";

		// Single player marks this instance as the server, so runmodscripts below calls
		// Start_Server.
		if(netctrl.ismultiplayer) {
			netctrl.StartServer(port, autoportforward, netprovider);
		} else {
			netctrl.gamestage = GameStage.Sandbox;
			netctrl.isserver = true;
		}

		grandparentcontrol();

		runmodscripts();
		pdactrl.updatediplomacy(true);
		pdactrl.updateroster(false);
		pdactrl.updatebanlist(false);

		plctrl.playershipoxygen = 1080;
		plctrl.mouselockcheck();

		plctrl.shownamesonproximityonly = datactrl.gametypedata[univ.gametype].shownamesonproximityonly;

		updateuitime();
	}





	/// <summary>
	/// Networking is stopped before destroyall, so live objects are cleared only after the
	/// session's connection is closed.
	/// </summary>
	public void Stopgame() {

		canvctrl.setplayercanvas();
		refs.menu.canvplayer.SetActive(false);
		refs.menu.canvmenu.SetActive(true);
		refs.menu.canvoptions.SetActive(true);
		refs.menu.canvipping.SetActive(false);
		canvctrl.togglecanvas(-1);
		plctrl.keyupdate("resume");
		refs.pl.spacedust.gameObject.SetActive(false);
		refs.pl.velocitydust.gameObject.SetActive(false);
		refs.pl.atmoparticles.gameObject.SetActive(false);

		refs.ui.upnpstatus.text = "";

		// Unlocks and shows the cursor for the menu.
		Cursor.lockState = CursorLockMode.None;
		Cursor.visible = true;

		refs.pl.anim.SetBool("R-Zoomweapon", false);
		refs.pl.anim.SetBool("R-Zoompda", false);
		refs.pl.anim.SetBool("R-Equipitem", false);
		refs.pl.equippedbelt.SetActive(false);

		if(netctrl.ismultiplayer) {
			if(netctrl.isserver) {
				netctrl.StopServer();
			} else {
				netctrl.StopClient();
			}
		} else {
			netctrl.gamestage = GameStage.Menu;
			netctrl.isserver = false;
			pdactrl.updateroster(true);
			pdactrl.updatebanlist(true);
			canvctrl.updateplayerlist(true);
		}
		

		destroyall(false, -1, -1);
		
		refs.pl.head.transform.localRotation = Quaternion.identity;
		pltransf.rotation = Quaternion.identity;
		pltransf.position = new Vector3(0,0,0);

		lighttransf.position = new Vector3(0,0,0);
		lighttransf.rotation = Quaternion.Euler(new Vector3(160.831f, -42.17f, 0));
		globallight.intensity = 2;
		lensflare.brightness = 2;

		plctrl.suiton = false;
		refs.pl.helmet.gameObject.SetActive(false);

		plctrl.dockedidship = -1;
		plctrl.dockedidvehicle = -1;

		// univ may already be null here, hence the extra checks. Mods are re-read from scratch and
		// reloaded over the vanilla data before univ is dropped.
		if(refs.menu.modtextpanel.text != "None" || (univ != null && univ.storedmoddata != null && univ.storedmoddata.modnames.Length > 0)) {
			ConfigData moddata = datactrl.readmods("");
			datactrl.loadresourcess(datactrl.vanilladata, moddata );
		}
		

		univ = null;

		plctrl.playershipoxygen = 1080;
		plctrl.playersuitoxygen = 100;
		plctrl.maxsuito2 = 1080;
		plctrl.suiton = false;

		refs.pl.rb.linearVelocity = Vector3.zero;
		refs.pl.rb.angularVelocity = Vector3.zero;
	}


	/// <summary>
	/// Clears live session objects. With sectoronly false it also clears players and missions and
	/// moves the player under gamelists[2], so the player object is not destroyed along with a
	/// ship. With sectoronly true and a ship id of 0 or more, those one or two ships and the
	/// vehicles docked to them survive.
	/// </summary>
	void destroyall(bool sectoronly, int exceptshipid, int exceptshipid2) {
		if(!sectoronly) {
			plctrl.transf.parent = gamelists[2].transform;

			if(players1 != null) {
				players1.Clear();
			}
			if(missions != null) {
				missions.Clear();
			}
		}

		if(!sectoronly || (exceptshipid < 0 && exceptshipid2 < 0) ) { //Normal
			if(ships != null) {
				// A copy of the values is iterated, so any change destroyship makes to ships
				// cannot break the enumeration. Ships whose ids match the exception ids are
				// skipped but still leave the dictionary through Clear.
				foreach(SHIP_Control pair in new List<SHIP_Control>(ships.Values)) {
					if(pair.shipid != exceptshipid && pair.shipid != exceptshipid2) {
						destroyship(pair.shipid, false, false);
					}
				}
				ships.Clear();
			}
			if(vehicles != null) {
				foreach(IVehicle pair in new List<IVehicle>(vehicles.Values)) {
					pair.destroyvehicle(false);
				}
				vehicles.Clear();
			}
		} else { //Except ship in last sector is not destroyed
			if(ships != null) {
				SHIP_Control ship = ships[exceptshipid];
				// The second kept ship is optional. The first is looked up directly.
				SHIP_Control ship2 = (ships.ContainsKey(exceptshipid2) ? ships[exceptshipid2] : null);

				foreach(SHIP_Control pair in new List<SHIP_Control>(ships.Values)) {
					if(pair.shipid != exceptshipid && pair.shipid != exceptshipid2) {
						destroyship(pair.shipid, false, false);
					}
				}
				// The dictionaries are rebuilt from only the kept entries, so ids stay the same.
				ships.Clear();
				ships.Add(exceptshipid, ship);

				if(ship2 != null) {
					ships.Add(exceptshipid2, ship2);
				}
			}
			if(vehicles != null) {
				List<IVehicle> vehlist = new List<IVehicle>();
				foreach(IVehicle pair in new List<IVehicle>(vehicles.Values)) {
					if(pair.dockedid == exceptshipid || pair.dockedid == exceptshipid2) {
						vehlist.Add(pair);
					} else {
						pair.destroyvehicle(false);
					}
				}
				vehicles.Clear();
				foreach(IVehicle v in vehlist) {
					vehicles.Add(v.vehicleid, v);
				}
			}
		}

		if(staticasteroids != null) {
			foreach(Active_StaticAsteroid asteroid in staticasteroids.Values) {
				Destroy(asteroid.asteroid);
			}
			staticasteroids.Clear();
		}
		if(asteroids != null) {
			foreach(Active_Asteroid asteroid in asteroids.Values) {
				Destroy(asteroid.obj);
			}
			asteroids.Clear();
		}
		if(items != null) {
			List<Active_Items> list = new List<Active_Items>();
			foreach(Active_Items i in items.Values) {
				// With destroyall(true, 4, -1), an item whose parent is 4 is kept and one whose
				// parent is 7 is destroyed. With exceptshipid -1, every item is destroyed.
				if(exceptshipid == -1 || (i.parent != exceptshipid && !(exceptshipid >= 0 && i.parent == exceptshipid2)) ) {
					Destroy(i.obj);
				} else {
					list.Add(i);
				}
			}
			items.Clear();
			foreach(Active_Items i in list) {
				items.Add(i.id, i);
			}
		}
		if(markers != null) {
			markers.Clear();
		}
		if(planets != null) {
			foreach(PLANET_Control planet in planets.Values) {
				planet.deleteplanet();
			}
			planets.Clear();
		}
		if (asteroidlocations != null) {
			foreach (Transform t in asteroidlocations) {
				if (t != null && t.gameObject != null)
					Destroy(t.gameObject);
			}
			asteroidlocations.Clear();
		}
		if (asteroidlocationslod != null) {
			foreach (GameObject o in asteroidlocationslod)
				Destroy(o);
			asteroidlocationslod.Clear();
		}
		if (itemchuncks != null) {
			foreach (Transform t in itemchuncks) {
				if (t != null && t.gameObject != null)
					Destroy(t.gameObject);
			}
			itemchuncks.Clear();
		}
		// Dropping the sector map means the next load must rebuild it.
		sectormap = null;
	}





	
	/// <summary>
	/// _lockedblocks and _lockedblockspl are paired by index, so the second array must be at least
	/// as long as the first. A repeated key in _lockedblocks makes Dictionary.Add throw.
	/// </summary>
	public void StartGameClient(Universe _univ, bool firstload, string[] _lockedblocks, string[] _lockedblockspl) {
		canvctrl.errorcount = 0;
		canvctrl.warncount = 0;


		refs.menu.canvplayer.SetActive(true);
		refs.menu.canvmenu.SetActive(false);
		refs.menu.canvipping.SetActive(true);
		refs.ui.missionpanel.SetActive(false);
		refs.ui.upnpstatus.text = "";

		plctrl.init();
		pdactrl.init();
		lockedblocks = new Dictionary<string,string>();
		pltransf.rotation = Quaternion.identity;

		univ = _univ;
		lockedblocks = new Dictionary<string,string>();

		
		
		for(int i=0; i<_lockedblocks.Length; i++) {
			lockedblocks.Add(_lockedblocks[i], _lockedblockspl[i]);
		}

		// Unlike the server path, mod resources load before the galaxy map on every client start.
		if(refs.menu.modtextpanel.text != "None" || univ.storedmoddata.modnames.Length > 0) {
			datactrl.loadresourcess(datactrl.vanilladata, univ.storedmoddata);
		}

		generategalaxymap(univ.currentgalaxy, univ.seedhash);

		string[] splitpolitics = univ.storedpolitics.Split('|');
		int factions = 5;

		univ.politics = new int[factions+1,factions+1];
		for(int i=0; i<splitpolitics.Length; i++) {
			string[] spl2 = splitpolitics[i].Split(',');
			int faction1 = int.Parse(spl2[0]);
			int faction2 = int.Parse(spl2[1]);
			int level = int.Parse(spl2[2]);
			
			if(faction1 > factions || faction2 > factions) { //if more factions are needed
				factions = factions*2;
				i=-1;
				univ.politics = new int[factions+1,factions+1];
			} else {
				univ.politics[faction1, faction2] = level;
				univ.politics[faction2, faction1] = level;
			}
		}

		for(int i=0; i<factions; i++) {
			univ.politics[i,i] = 1000;
		}

		
		// The player list starts empty here and is not filled from univ.storedplayers.
		players1 = new List<Player>();
		
		missions = new Dictionary<int,MissionActive>();
		for(int i=0; i<univ.storedmissions.Length; i++) {
			loadmission( deserializemission(univ.storedmissions[i]) );
		}
		pdactrl.updatemission(false);

		// firstload gates the gametype's introductory overlay, which the server path shows only
		// for new games.
		if(firstload) { //Show startup overlay on first load
			Data_Gametype gametype = datactrl.gametypedata[univ.gametype];
			if(gametype.initialoverlay.Length > 0) {
				refs.ui.startupoverlay.gameObject.SetActive(true);
				plctrl.mouselockcheck();
				refs.ui.startupoverlay.transform.GetChild(1).gameObject.GetComponent<Text>().text = gametype.name+"\n\n\n"+gametype.initialoverlay;
			}
		}
		
		plctrl.shownamesonproximityonly = datactrl.gametypedata[_univ.gametype].shownamesonproximityonly;
		loadsector(univ.currentsector, univ.currentgalaxy, false, -2, -2);


		runmodscripts();
		pdactrl.updatediplomacy(true);
		updateuitime();
	}






	/// <summary>
	/// Each script's bytes are read from _pathformp when missing or shorter than 10. The bytes are
	/// loaded as an assembly, and the type named "name.name" is looked up. A parameterless
	/// Start_Server or Start_Client, chosen by netctrl.isserver, is then invoked on a new instance.
	/// </summary>
	public void runmodscripts() {
		foreach(Modscript scr in datactrl.modscripts) {
			if(scr.bytes == null || scr.bytes.Length < 10) {
				if(!datactrl.fileexists(scr._pathformp)) {
					Debug.LogWarning("Missing mod script file:"+scr._pathformp);
				} else {
					scr.bytes = datactrl.readfilebytes(scr._pathformp);
				}
			}
			if(scr.bytes != null && scr.bytes.Length > 10) {
				try {
					System.Type type = System.Reflection.Assembly.Load(scr.bytes).GetType( scr.name +"."+ scr.name );
					System.Reflection.MethodInfo method = type.GetMethod( "Start_"+(netctrl.isserver ? "Server" : "Client"), new System.Type[0] );
					
					if(method == null) { //No Start_Client() method in mod script.
						Debug.LogWarning("Mod method  Start_Client/Server() doesn't exist!!");
					} else {
						method.Invoke(Activator.CreateInstance(type), null);
					}
				} catch(Exception e) {
					Debug.LogWarning(e);
				}
				
			}
		}
	}







	/// <summary>
	/// Fills univ for a new game. The politics string uses the same "a,b,level" format parsed in
	/// StartGameServer. Stored faction 1 matches "Player faction" in factionnames.
	/// </summary>
	void generatestoreduniversedata(string gametype, int seedhash) {

		Data_Gametype g = datactrl.gametypedata[gametype];
		int faction = 1;

		univ.storedmissions = new MissionStore[0];
		univ.storedmoddata = new ConfigData();

		univ.storedplayers = new Player[] {
			new Player() {
				isadmin = true,
				details = datactrl.playerinfo,
				stats = new Player_Stats() {
					light = true,
					faction = faction
				}
			}
		};

		// Three scaled position values of 500000 become 5000 units on each axis, with zero
		// rotation. The last two values, -1 and -1, mean not inside a ship or vehicle.
		univ.pltransform = new int[] { 500000, 500000, 500000, 0,0,0, -1,-1 };

		string[] zz = netctrl.generatestarterinventory(false);
		univ.storedplayers[0].stats.invbelt = zz[0];
		univ.storedplayers[0].stats.invback = zz[1];
		univ.storedplayers[0].stats.invsuit = zz[2];

		univ.center3 = new Vec3();
		univ.storedpolitics = "0,1,0|0,2,0|0,3,0|0,4,0|1,2,300|1,3,-1000|1,4,50|1,5,50|2,3,700|2,4,700|2,5,700|3,4,50";
		univ.currentgalaxy = 0;
		univ.factionnames = new string[] {
			"Wreckages", //0
			"Player faction", //1
			"Trading Union", //2
			"Patrol Assembly", //3
			"Soburan Empire", //4
			"Ancient Ruins" //5
		};

		int sectorid = 0;
		float distance = 9999999.0f;
		// Seeds UnityEngine.Random from the save seed, so random draws made after this repeat for
		// the same seed.
		Random.InitState( (seedhash % 1000000)*3 );
		// Among outer sectors (dist above 0.91), this picks the one closest to either centre line
		// of the map. For px 0.52 and py 0.9, the score is min(0.0004, 0.16) = 0.0004.
		foreach(SectorPosition s in galaxymap.sectors) {
			if(s.dist > 0.91) {
				float a = s.px-0.5f;
				float c = s.py-0.5f;
				float minval = Mathf.Min(a*a,c*c);
				if(minval < distance) {
					sectorid = s.index;
					distance = minval;
				}
			}
		}
		// A result of 0 counts as none found, so the search repeats with looser thresholds of 0.9
		// and then 0.85. distance keeps its earlier minimum.
		if(sectorid == 0) { //No sector found
			foreach(SectorPosition s in galaxymap.sectors) {
				if(s.dist > 0.9f) {
					float a = s.px-0.5f;
					float c = s.py-0.5f;
					float minval = Mathf.Min(a*a,c*c);
					if(minval < distance) {
						sectorid = s.index;
						distance = minval;
					}
				}
			}
		}
		if(sectorid == 0) { //No sector found
			foreach(SectorPosition s in galaxymap.sectors) {
				if(s.dist > 0.85f) {
					float a = s.px-0.5f;
					float c = s.py-0.5f;
					float minval = Mathf.Min(a*a,c*c);
					if(minval < distance) {
						sectorid = s.index;
						distance = minval;
					}
				}
			}
		}

		univ.currentsector = sectorid;

		univ.sectors = new Stored_Sector[0];
		// The starting sector is the first one stored and is flagged to spawn the player ship.
		generatesector(sectorid, 0, true);

		univ.currentsectorref = univ.sectors[0];
	}




	//Create a new sector in db. Should be saved at some point.
	void generatesector(int sectorid, int galaxyid, bool spawnplayership = false) {
		// Appends an empty, unloaded sector record to univ.sectors. sectorid must be a valid index
		// into galaxymap.sectors.
		Stored_Sector sector = new Stored_Sector();
		sector.loaded = false;
		sector.galaxyid = galaxyid;
		sector.items = new Stored_Item[0];
		sector.markers = "";
		sector.newasteroids = "";
		sector.sectorid = sectorid;
		sector.sectoridtoprint = galaxymap.sectors[sectorid].printindex;
		sector.ships = new Data_Shipclass[0];
		sector.vehicles = new Data_Vehicle[0];
		sector.spawnplayership = spawnplayership;

		// Array.Resize allocates a copy one element longer, so each call costs a full copy of the
		// sector array.
		Array.Resize(ref univ.sectors, univ.sectors.Length+1);
		univ.sectors[univ.sectors.Length-1] = sector;
	}







	
}
