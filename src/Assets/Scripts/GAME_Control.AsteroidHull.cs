/*
 * Manages vehicles and voxel asteroids for the game controller, and most entry points share one
 * network pattern. A client called with request=true forwards a message and stops, while the
 * server or a local call does the work and broadcasts the result. Vehicles sit in the vehicles
 * dictionary by id. Asteroids sit in asteroids by id, each holding three byte grids (current hp,
 * full hp, ore type) with a one-cell empty border. spawnasteroid builds the grids and a LOD child,
 * then calls editasteroid with the received changes. updateasteroidhull turns the hp grid into one
 * mesh and a resource summary and, on the server, a broadcast change list, at most once per 0.3 s
 * per asteroid, with one delayed coroutine catching early calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;








public partial class GAME_Control : MonoBehaviour {
    // 27-jun-21: refactored this -> i am tired, urgh



    public int loadvehicle(int id, Data_Vehicle c, bool request) {
        // A client asking to spawn only forwards the vehicle data to the server and returns -1,
        // since no local vehicle exists yet.
        if (request && !netctrl.isserver) {
            netctrl.sendtoserver(new Msg_35_Spawnvehicle() { vehi = c}, true);
            return -1;
        }

        // vehicletype indexes refs.prefab.vehicles directly, so null data or a type outside
        // 0..Count-1 is rejected before any object is created.
        if (c == null || c.vehicletype < 0 || c.vehicletype >= refs.prefab.vehicles.Count()) {
            Debug.LogWarning("Failed to load vehicle with unknown type");
            return -1;
        }
        
        // A non-positive id means allocate one: the lowest free id counting up from 1, e.g. with
        // ids 1, 2 and 4 in use this picks 3.
        if (id < 1) {
            id = 1;
            while (vehicles.ContainsKey(id)) id++;
        }

        // The chosen id is written back into the data so the data and the vehicles key match.
        c.id = id;
        GameObject vobj = Instantiate(refs.prefab.vehicles[c.vehicletype]);
        // gamelists[7] is the parent of every vehicle spawned here, and the name encodes id and
        // type, e.g. VEH-3-2.
        vobj.transform.parent = gamelists[7].transform;
        vobj.name = "VEH-" + id + "-" + c.vehicletype;

        // Only types 3 and 2 get a component added at runtime; every other type must already carry
        // an IVehicle component on its prefab, or GetComponent below returns null.
        if (c.vehicletype == 3) {
            vobj.AddComponent<VEHI_Escapepod>();
        } else if (c.vehicletype == 2) {
            vobj.AddComponent<VEHI_Fighter>();
        }

        var v = vobj.GetComponent<IVehicle>();
        // init runs before the vehicle is registered, and the broadcast below reads state back
        // through savevehicle, so it carries whatever init set up.
        v.init(netctrl, this, c, datactrl, plctrl, gamelists);
        vehicles.Add(c.id, v);
        
        // Only a call made with request=true re-broadcasts; a vehicle loaded with request=false
        // stays local to this instance.
        if (request && netctrl.cansend) {
            Msg_35_Spawnvehicle msg = new Msg_35_Spawnvehicle();
            msg.vehi = v.savevehicle(); // original c is useless
            netctrl.sendtoclients(msg, true);
        }

        return c.id;
    }


    /// <summary>
    /// Builds a fresh vehicle with fixed starting values (10 ammo, ele and atmo at 1000000, 1000
    /// hp, empty inventories, 13 zero state characters) and lets loadvehicle pick the id via -1.
    /// </summary>
    public int spawnvehicle(int type, int faction, Vec3 pos, Vec3 rot, bool request) {
        Data_Vehicle data = new Data_Vehicle();

        data.ammo = 10;
        data.ele = 1000000;
        data.atmo = 1000000;
        data.inventory1 = "";
        data.inventory2 = "";
        data.states = "0000000000000";

        data.vehicletype = type;
        data.faction = faction;
        data.hp = 1000;

        // pos arrives absolute and is stored relative to getunivcoord(), e.g. pos (105,0,0) with
        // getunivcoord() at (100,0,0) stores (5,0,0).
        data.pos3 = pos - getunivcoord();
        data.rot3 = rot;
        
        return loadvehicle(-1, data, request);
    }


    /// <summary>
    /// Unknown ids are ignored, which also makes a repeated removal of the same id do nothing.
    /// </summary>
    public void removevehicle(int index) {
        if (!vehicles.ContainsKey(index)) {
            return;
        }
        IVehicle v = vehicles[index];
        // Removing the entry before destroyvehicle matters: when that call comes back into
        // removevehicle, ContainsKey fails and it returns at once instead of recursing.
        vehicles.Remove(index);//destroyvehicle calls back here
        v.destroyvehicle(false);

        // Only the server announces the removal to the other instances.
        if (netctrl.isserver) {
            netctrl.sendtorest(new Msg_62_RemoveVehicle() { id = index });
        }
    }





    // 09-jun-21: moved this here from plctrl.
    public void pickupvehicle(int id, bool request) {

        // The checks run in order: missing vehicle, cargo in inventory slots 0 or 5, then the
        // local player docked in it; each failure shows a popup and stops.
        if (!vehicles.ContainsKey(id)) {
            plctrl.popuptext("Can't find vehicle " + id);
            return;
        }

        var vehicle = vehicles[id];

        var inv0 = vehicle.getinventory(0);
        // Any item with size > 0 blocks pickup, while a null inventory counts as empty.
        if (inv0 != null) {
            foreach (var it in inv0) if (it.size > 0) { plctrl.popuptext("Can't pick up vehicle with cargo inside."); return; }
        }
			
        var inv5 = vehicle.getinventory(5);
        if (inv5 != null) {
            foreach (var it in inv5) if (it.size > 0) { plctrl.popuptext("Can't pick up vehicle with cargo inside "); return; }
        }
			
        if (plctrl.dockedidvehicle == id) {
            plctrl.popuptext("Can't pick up vehicle from inside.");
            return;
        }

        // A client that passes the local checks forwards the request, so the occupancy check
        // against players1 runs only on the server or for a local call.
        if (request && !netctrl.isserver) {
            netctrl.sendtorest(new Msg_61_PickupVehicle() { id = id } );
            return;
        }
			
        foreach (var p in players1) {
            // Entries with connid -1 are skipped, so only connected players docked in this vehicle
            // block the pickup.
            if (p.connid > -1 && p.dockveh == id) {
                plctrl.popuptext("Can't pick up vehicle with someone inside.");
                return;
            }
        }
			
        // ok now safe to pick up
        var destroypos = vehicle.gameobject.transform.localPosition;
        // The vehicle turns back into one roverblock item dropped at its local position, passing
        // the vehicle's dockedid, before the vehicle itself is removed.
        spawnitem(-1, new Item() { type = datactrl.itemdata["roverblock"].index, size = 1 }, new Vec3(destroypos), false, vehicle.dockedid, true);
					
        removevehicle(id);
    }




    

    public void spawnstaticasteroid(int id, int hp, Vec3 pos, Vec3 rot, int scale, int resource, bool dirty, GameObject parent) {
        Debug.LogWarning("Legacy asteroids have been removed");
        return;
    }

    public void staticasteroidtakedmg(int id, int dmg) {
        Debug.LogWarning("Legacy asteroid code, should not have been called.");
    }




	// 27-jun-21: rewrite for the asteroid shitshow
    public string getsectorores(float dist) {
        // Collects every ore type whose mindist is at most dist, in oretypes order, joined by
        // commas; e.g. mindists 0, 50 and 200 at dist 100 give the first two names.
        List<string> options = new List<string>();
	    
	    foreach (OreType ch in oretypes) {
		    if (ch.mindist > dist) continue;
		    // else
		    options.Add(ch.printname);
	    }

        return string.Join(",", options);
    }

	
	
	// 20-jun-21: use pos as input instead of vector3, to allow streaming
	public void spawnasteroid(int id, Vec3 pos, bool initwithfullhp, int[] changes, bool request = true) {
		
		
		// The position is rounded before it is sent or used, so the relayed copy and the local
		// copy start from the same rounded value.
		pos.RoundSelf();

		// if this is on client, routing through server
		if (request && !netctrl.isserver) {
			// Clients only forward the spawn; the server then allocates the id and sends its own
			// spawn message to everyone else.
			Msg_31_ChangeAsteroid msg1 = new Msg_31_ChangeAsteroid {
								id = id,
								operation = "spawn",
								initwithfullhp = initwithfullhp,
								changes = changes,
								pos = pos - getunivcoord() // relative to sector start
							};
			netctrl.sendtorest(msg1);					
			return;
		}

		// duplicate detection :(
		if (netctrl.isserver && id < 0) {
			// With a negative id the server searches upward from maxasteroidid+1 for a free key;
			// since maxasteroidid tracks the largest id seen, the first candidate is normally
			// free.
			id = maxasteroidid + 1;
			for (int i = maxasteroidid + 1; i < 1000000 + maxasteroidid; i++) {
				if (asteroids.ContainsKey(id) == false) break;
				id = i;
			}
		}



		// A taken id, or a negative id that reaches a client, aborts without creating anything.
		if (asteroids.ContainsKey(id)) {
			Debug.LogWarning("Failed to create duplicate asteroid with id " + id);
			return;
		}
		
		if (id < 0) {
			Debug.LogWarning("Failed to find id for spawned asteroid....");
			return;
		}

		// maxasteroidid only grows, keeping later server allocations above every id used so far,
		// including ids that came from messages.
		maxasteroidid = Mathf.Max(id, maxasteroidid);


		// send to the world
		if (netctrl.isserver && netctrl.cansend) {
			// The server broadcasts the spawn with the final id before building locally, sending
			// the same flag, changes and relative position it received.
			Msg_31_ChangeAsteroid msg = new Msg_31_ChangeAsteroid {
								id = id,
								operation = "spawn",
								initwithfullhp = initwithfullhp,
								changes = changes,
								pos = pos - getunivcoord() // make relative
							};
			netctrl.sendtorest(msg);
		}
		
		

		// changes starts empty with capacity for the incoming array; on the server
		// updateasteroidhull refills it.
		var a = new Active_Asteroid() { id = id, changes = new List<int>(changes == null ? 0 : changes.Length) };

		// last, create the thing...
		a.obj = new GameObject();
		a.obj.layer = 17; // picking layer
		a.obj.name = "ASTEROID-" + id;
		
		a.transf = a.obj.transform;
		a.transf.position = pos.getVector3();
		a.transf.rotation = Quaternion.identity; // let the parent do rotation trick
		
		
		// write these to the active list 
		asteroids.Add(id, a);


		// gamelists[3] is the parent of every asteroid root.
		a.obj.transform.parent = gamelists[3].transform;
		




		// let's make byte[,,] for world and then render....

		// the real deal
		// Inner size is asteroidchunksize * [11...19] (odd)
		Random.InitState(id + univ.currentsector * 4900);

		// Seeding with id plus sector*4900 makes every instance draw the same sizes for the same
		// asteroid. Random.Range(11, 19) on ints gives 11..18, and (r/2)*2+1 forces an odd 11..19;
		// e.g. 12 gives 13 and 18 gives 19. InitState reseeds Unity's shared generator.
		int s1 = (Random.Range(11, 19) / 2)*2 + 1;
		int s2 = (Random.Range(11, 19) / 2)*2 + 1;
		int s3 = (Random.Range(11, 19) / 2)*2 + 1;
		
		// + 2 for walls around, empty at start. Used in raycast gun into asteroid. Since they are observable to all instances, asteroids are not dynamically sized-up
		byte[,,] maxblockmap = new byte[s1 + 2, s2 + 2, s3 + 2];
		// All three grids are s+2 per axis and start zeroed, so the outer layer stays empty and
		// lookups one step out from interior cells 1..s stay inside the array.
		byte[,,] blockmap = new byte[s1 + 2, s2 + 2, s3 + 2];
		byte[,,] oremap = new byte[s1 + 2, s2 + 2, s3 + 2];
		
		// hp holds current voxel health, maxhp the base crust that differences are measured
		// against, and ores the ore type index per voxel.
		a.hp = blockmap;
		a.maxhp = maxblockmap;
		a.ores = oremap;
		
		
		// create the lod geom
		GameObject lgo = new GameObject {name = "Asteroid-LOD", layer = 17};
		Transform lgt = lgo.transform;

		lgt.parent = a.transf;
		lgt.localPosition = new Vector3();
		lgt.localRotation = Quaternion.identity;
		// The LOD child is one shared mesh scaled to the full extent, e.g. 13x15x11 cells times
		// asteroidchunksize. As the root's first child, it is the object updateasteroidhull
		// fetches with GetChild(0) for the LODGroup.
		lgt.localScale = new Vector3(s1, s2, s3) * asteroidchunksize;

		MeshRenderer lrenderer = lgo.AddComponent<MeshRenderer>();
		MeshFilter lmf = lgo.AddComponent<MeshFilter>();
		lrenderer.sharedMaterial = datactrl.materialdata["asteroidmatlod"];
		lmf.sharedMesh = datactrl.meshdata["a_asteroid_lod"];
		
		// run the operation
		editasteroid(a.id, initwithfullhp, changes);
	}

	

	
	/// <summary>
	/// The flag stays true while waiting. It is one field for all asteroids, so while any delayed
	/// redraw is pending, throttled calls start no further coroutine. After the wait the redraw is
	/// dropped if gamestage is below 4, the sector changed, or the asteroid is gone.
	/// </summary>
	IEnumerator delayupdateasteroidhull(int id, int sectorid, float time) {
		// let's wait...
		_asteredrawcoroutingrunning = true;
		yield return new WaitForSecondsRealtime(time);
		_asteredrawcoroutingrunning = false;

		if (netctrl.gamestage < 4) yield break;
		if (univ.currentsector != sectorid) yield break;
		if (asteroids.ContainsKey(id) == false) yield break;

		// else
		updateasteroidhull(asteroids[id]);
	}

	
	
	// can call once per 0.3s
	private void updateasteroidhull(Active_Asteroid c) {
		// A call within 0.3 s of the last rebuild schedules one retry just past the window and
		// returns, e.g. dt = 0.1 waits 0.2 + 0.05 = 0.25 s. The stamp is only updated when a
		// rebuild actually runs.
		var time = Time.realtimeSinceStartup;
		float dt = time - c.lastrenderstamp;
		if (dt < 0.3f) {
			// then we need to add to the "to be" list, so we don't miss it
			if (_asteredrawcoroutingrunning == false) {
				StartCoroutine(delayupdateasteroidhull(c.id, univ.currentsector, 0.3f-dt + 0.05f));
			}
			return;
		}
		c.lastrenderstamp = time;
		
		
		
		// tmps collects triangle indices, tmpv vertices, tmpu and tmpu2 two UV sets and tmpc
		// vertex colours. tmpi is the running vertex index that the _add helpers advance through
		// ref.
		List<int> tmps = new List<int>(); 
		List<Vector3> tmpv = new List<Vector3>();
		List<Vector2> tmpu = new List<Vector2>();
		List<Vector2> tmpu2 = new List<Vector2>();
		List<Color> tmpc = new List<Color>();
		
		// number of ore voxels
		int tmpobs = 0;
		

		Mesh tmpm = new Mesh();

		

		int tmpi = 0;
			

		byte[,,] arr = c.hp;
		byte[,,] maxarr = c.maxhp;
		byte[,,] orearr = c.ores;


		// can never reach border polygons -> no need to check index out of arr bounds
		int max0 = arr.GetLength(0) - 2;
		int max1 = arr.GetLength(1) - 2;
		int max2 = arr.GetLength(2) - 2;


		// LOD SCALING FACTOR. HP UV
		int sortsize = Mathf.Max(max0, max1, max2);
		// sortsize is the largest interior dimension and dhp its reciprocal, e.g. 19 gives about
		// 0.0526; both go to every geometry helper.
		float dhp = 1f / sortsize;

			
		
		// for annoucing what asteroids the new node has
		int[] tmporetypecounter = new int[22];
		
		// hp total changes
		int changeswteammates = 0;
		// tmporetypecounter counts solid voxels per ore index and has 22 slots, so ore values must
		// stay below 22. Of the crust voxels, changeswteammates counts those still at full hp and
		// changeswithouteammates those fully removed; partly damaged ones count in neither.
		int changeswithouteammates = 0;
		
		
		for (int i = 1; i < max0 + 1; i++) {
			for (int j = 1; j < max1 + 1; j++) {
				for (int k = 1; k < max2 + 1; k++) {
					// this is the first and last index EXCLUDING the outer wall

					// the code below is for "what is structurally different from base crust"
					// base crust includes empty space

					int chp = arr[i, j, k];
					int mhp = maxarr[i, j, k];

					// Only crust cells (mhp > 0) feed the two counters; e.g. with mhp 5, chp 5
					// counts as intact and chp 0 as removed, while chp 3 counts in neither.
					if (mhp > 0) {
						if (mhp == chp) changeswteammates++;
						else if (chp == 0) changeswithouteammates++;
					}

					// tmpobs counts every ore cell, mined or not, and is the denominator of the
					// vein percentage.
					if (orearr[i, j, k] > 0) {
						tmpobs++;
					}


					// skip to next chunk if empty
					if (chp == 0) continue;

					// Only remaining solid voxels enter the ore histogram; index 0 collects solid
					// voxels with no ore and is skipped when reporting.
					tmporetypecounter[orearr[i, j, k]]++;
					
						
					// count non-air neighbours, ignoring outer border when counting (detects fully enclosed voxels)
					int neighz = 
						(arr[i - 1, j, k] > 0 ? 1 : 0) + 
						(arr[i + 1, j, k] > 0 ? 1 : 0) + 
						(arr[i, j - 1, k] > 0 ? 1 : 0) + 
						(arr[i, j + 1, k] > 0 ? 1 : 0) + 
						(arr[i, j, k - 1] > 0 ? 1 : 0) + 
						(arr[i, j, k + 1] > 0 ? 1 : 0) + 
						(arr[i - 1, j - 1, k - 1] > 0 ? 1 : 0) + 
						(arr[i + 1, j + 1, k + 1] > 0 ? 1 : 0) + 
						(arr[i + 1, j + 1, k - 1] > 0 ? 1 : 0) + 
						(arr[i + 1, j - 1, k + 1] > 0 ? 1 : 0) + 
						(arr[i - 1, j + 1, k + 1] > 0 ? 1 : 0) + 
						(arr[i + 1, j - 1, k - 1] > 0 ? 1 : 0) + 
						(arr[i - 1, j + 1, k - 1] > 0 ? 1 : 0) + 
						(arr[i - 1, j - 1, k + 1] > 0 ? 1 : 0) + 
						(arr[i, j - 1, k - 1] > 0 ? 1 : 0) + 
						(arr[i, j - 1, k + 1] > 0 ? 1 : 0) + 
						(arr[i, j + 1, k - 1] > 0 ? 1 : 0) + 
						(arr[i, j + 1, k + 1] > 0 ? 1 : 0) + 
						(arr[i - 1, j, k - 1] > 0 ? 1 : 0) + 
						(arr[i - 1, j, k + 1] > 0 ? 1 : 0) + 
						(arr[i + 1, j, k - 1] > 0 ? 1 : 0) + 
						(arr[i + 1, j, k + 1] > 0 ? 1 : 0) + 
						(arr[i - 1, j - 1, k] > 0 ? 1 : 0) + 
						(arr[i + 1, j - 1, k] > 0 ? 1 : 0) + 
						(arr[i - 1, j + 1, k] > 0 ? 1 : 0) + 
						(arr[i + 1, j + 1, k] > 0 ? 1 : 0); // should overall be         ^26 without edge protection

					// A voxel with all 26 neighbours solid (faces, edges and corners) emits no
					// geometry.
					if (neighz == 26) continue; // blocked from all directions :D
						
					// midpos centres the grid on the root: with max0 = 13, i = 1..13 maps to -6..6
					// cells, times asteroidchunksize.
					Vector3 midpos = new Vector3(i - 1 - max0 / 2, j - 1 - max1 / 2, k - 1 - max2 / 2) * asteroidchunksize;


					byte oretype = orearr[i, j, k];
					// oretype indexes oretypes directly, so index 0, used for voxels without ore,
					// must exist there too.
					Color matcol = oretypes[oretype].color;
					

					int hp = 0;

					// ok so 2^6 possible combinations indicate something :-)
					int hp1 = arr[i + 1, j, k] > 0 ? 1 << 1 : 0;
					int hp2 = arr[i - 1, j, k] > 0 ? 1 << 2 : 0;
					
					int hp3 = arr[i, j + 1, k] > 0 ? 1 << 3 : 0;
					int hp4 = arr[i, j - 1, k] > 0 ? 1 << 4 : 0;

					int hp5 = arr[i, j, k + 1] > 0 ? 1 << 5 : 0;
					int hp6 = arr[i, j, k - 1] > 0 ? 1 << 6 : 0;

					// Each solid face neighbour sets one bit: +x 2, -x 4, +y 8, -y 16, +z 32, -z
					// 64, with bit 0 unused. The eight corner tests below match exactly one solid
					// neighbour per axis and nothing else; e.g. +x, +y and +z solid give 2+8+32 =
					// 42.
					hp = hp1 + hp2 + hp3 + hp4 + hp5 + hp6;
					

					// NICE THANK YOU MY FRIEND ALGORITHM FROM DECEMBER
					if (hp == (1 << 1) + (1 << 3) + (1 << 5)) {
						// make a corner with 3 faces only
						_addcorner(2,
							Corner.luf, Corner.rub, Corner.rdf, Corner.ruf, oretype, i, j, k, sortsize, dhp,
							ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
						continue;
					}

					if (hp == (1 << 1) + (1 << 3) + (1 << 6)) {
						// make a corner with 3 faces only
						_addcorner(0,
							Corner.ruf, Corner.lub, Corner.rdb, Corner.rub, oretype, i, j, k, sortsize, dhp,
							ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
						continue;
					}



					if (hp == (1 << 1) + (1 << 4) + (1 << 5)) {
						// make a corner with 3 faces only
						_addcorner(2,
							Corner.rdb, Corner.ldf, Corner.ruf, Corner.rdf, oretype, i, j, k, sortsize, dhp,
							ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
						continue;
					}

					if (hp == (1 << 1) + (1 << 4) + (1 << 6)) {
						// make a corner with 3 faces only
						_addcorner(0,
							Corner.ldb, Corner.rdf, Corner.rub, Corner.rdb, oretype, i, j, k, sortsize, dhp,
							ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
						continue;
					}



					if (hp == (1 << 2) + (1 << 3) + (1 << 5)) {
						// make a corner with 3 faces only
						_addcorner(2,
							Corner.lub, Corner.ruf, Corner.ldf, Corner.luf, oretype, i, j, k, sortsize, dhp,
							ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
						continue;
					}

					if (hp == (1 << 2) + (1 << 3) + (1 << 6)) {
						// make a corner with 3 faces only
						_addcorner(0,
							Corner.luf, Corner.ldb, Corner.rub, Corner.lub, oretype, i, j, k, sortsize, dhp,
							ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
						continue;
					}

					if (hp == (1 << 2) + (1 << 4) + (1 << 5)) {
						// make a corner with 3 faces only
						_addcorner(2,
							Corner.rdf, Corner.ldb, Corner.luf, Corner.ldf, oretype, i, j, k, sortsize, dhp,
							ref tmpi, midpos, matcol,tmps, tmpv, tmpu, tmpu2, tmpc, arr);
						continue;
					}

					if (hp == (1 << 2) + (1 << 4) + (1 << 6)) {
						// make a corner with 3 faces only
						_addcorner(0,
							Corner.lub, Corner.ldf, Corner.rdb, Corner.ldb, oretype, i, j, k, sortsize, dhp,
							ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
						continue;
					}
					
					
					// remaining: pyramids
					if (arr[i, j, k-1] > 0 && 
					    arr[i, j - 1, k] > 0 && 
					    arr[i, j + 1, k] == 0 && 
					    arr[i, j, k+1] == 0) {
						// If no corner matched, a voxel with solid neighbours on two perpendicular
						// axes and air opposite both gets a sloped face. The twelve tests cover
						// each axis pair and sign combination in order, so the first match wins.
						_addslant(Corner.rdf, Corner.rub, Corner.lub, Corner.ldf, Corner.rdb, Corner.ldb, 
							oretype, i, j, k, sortsize, dhp,
							ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
						continue;
					}
					
					if (arr[i-1, j, k] > 0 && 
					    arr[i, j - 1, k] > 0 && 
					    arr[i, j + 1, k] == 0 && 
					    arr[i + 1, j, k] == 0) {
						_addslant(Corner.rdb, Corner.lub, Corner.luf, Corner.rdf, Corner.ldb, Corner.ldf, 
							oretype, i, j, k, sortsize, dhp,
							ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
						continue;
					}
					
					
					if (arr[i, j, k+1] > 0 && 
					    arr[i, j - 1, k] > 0 && 
					    arr[i, j + 1, k] == 0 && 
					    arr[i, j, k-1] == 0) {
						_addslant(Corner.ldb, Corner.luf, Corner.ruf, Corner.rdb, Corner.ldf, Corner.rdf, 
							oretype, i, j, k, sortsize, dhp,
							ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);

						continue;
					}
					
					if (arr[i + 1, j, k] > 0 && 
					    arr[i, j - 1, k] > 0 && 
					    arr[i, j + 1, k] == 0 && 
					    arr[i - 1, j, k] == 0) {
						_addslant(Corner.ldf, Corner.ruf, Corner.rub, Corner.ldb, Corner.rdf, Corner.rdb, 
							oretype, i, j, k, sortsize, dhp,
							ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
						continue;
					}
					
					
					if (arr[i, j, k-1] > 0 && 
					    arr[i, j + 1, k] > 0 && 
					    arr[i, j - 1, k] == 0 && 
					    arr[i, j, k+1] == 0) {
						_addslant(Corner.rdb, Corner.ruf, Corner.luf, Corner.ldb, Corner.rub, Corner.lub, 
							oretype, i, j, k, sortsize, dhp,
							ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
						continue;
					}
					
					if (arr[i-1, j, k] > 0 && 
					    arr[i, j + 1, k] > 0 && 
					    arr[i, j - 1, k] == 0 && 
					    arr[i + 1, j, k] == 0) {
						_addslant(Corner.ldb, Corner.rub, Corner.ruf, Corner.ldf, Corner.lub, Corner.luf, 
							oretype, i, j, k, sortsize, dhp,
							ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
						continue;
					}
					
					
					if (arr[i, j, k+1] > 0 && 
					    arr[i, j + 1, k] > 0 && 
					    arr[i, j - 1, k] == 0 && 
					    arr[i, j, k-1] == 0) {
						_addslant(Corner.ldf, Corner.lub, Corner.rub, Corner.rdf, Corner.luf, Corner.ruf, 
							oretype, i, j, k, sortsize, dhp,
							ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
						continue;
					}
					
					if (arr[i + 1, j, k] > 0 && 
					    arr[i, j + 1, k] > 0 && 
					    arr[i, j - 1, k] == 0 && 
					    arr[i - 1, j, k] == 0) {
						_addslant(Corner.rdf, Corner.luf, Corner.lub, Corner.rdb, Corner.ruf, Corner.rub, 
							oretype, i, j, k, sortsize, dhp,
							ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
						continue;
					}
					
					
					if (arr[i, j, k+1] > 0 && 
					    arr[i - 1, j, k] > 0 && 
					    arr[i, j, k-1] == 0 && 
					    arr[i + 1, j, k] == 0) {
						_addslant(Corner.rdf, Corner.ldb, Corner.lub, Corner.ruf, Corner.ldf, Corner.luf, 
							oretype, i, j, k, sortsize, dhp,
							ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
						continue;
					}
					
					if (arr[i, j, k+1] > 0 && 
					    arr[i + 1, j, k] > 0 && 
					    arr[i, j, k-1] == 0 && 
					    arr[i - 1, j, k] == 0) {
						_addslant(Corner.luf, Corner.rub, Corner.rdb, Corner.ldf, Corner.ruf, Corner.rdf, 
							oretype, i, j, k, sortsize, dhp,
							ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
						continue;
					}
					
					if (arr[i, j, k-1] > 0 && 
					    arr[i - 1, j, k] > 0 && 
					    arr[i, j, k+1] == 0 && 
					    arr[i + 1, j, k] == 0) {
						_addslant(Corner.rub, Corner.luf, Corner.ldf, Corner.rdb, Corner.lub, Corner.ldb, 
							oretype, i, j, k, sortsize, dhp,
							ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
						continue;
					}
					
					if (arr[i, j, k-1] > 0 && 
					    arr[i + 1, j, k] > 0 && 
					    arr[i, j, k+1] == 0 && 
					    arr[i - 1, j, k] == 0) {
						_addslant(Corner.ldb, Corner.rdf, Corner.ruf, Corner.lub, Corner.rdb, Corner.rub, 
							oretype, i, j, k, sortsize, dhp,
							ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
						continue;
					}



			
					// for the remaining, do a face-by-face check
					for (int n = 0; n < 6; n++) {
						// Every voxel that matched neither a corner nor a slant passes each of the
						// six face indices to _addface in turn.
						_addface(true,
							n, oretype, i, j, k, sortsize, dhp,
							ref tmpi, midpos, matcol,tmps, tmpv, tmpu, tmpu2, tmpc, arr);
					}
				}
			}
		}
		
		
		// report ore types
		int oresum = 0;
		// oresum totals the remaining solid voxels that carry any ore, from index 1 upward.
		for (int i = 1; i < tmporetypecounter.Length; i++) {
			oresum += tmporetypecounter[i];
		}
		
		// in-place sorting
		var hist = new List<string>();
		c.mainresource = "";
		// Each of up to 15 passes picks the largest remaining count, appends name:count and zeroes
		// that count so the next pass finds the runner-up. Ties keep the lowest index, since only
		// a strictly larger count replaces top. A newline follows each fourth entry: the 4th is
		// added when hist.Count is 3 and (3+1)%4 == 0. The first pick becomes mainresource.
		for (int i = 1; i < 16; i++) {
			int top = 0;
			int topindex = -1;
			for (int j = 1; j < tmporetypecounter.Length; j++) {
				if (tmporetypecounter[j] == 0) continue;
				if (tmporetypecounter[j] > top) {
					top = tmporetypecounter[j];
					topindex = j;
				}
			}
			if (topindex <= -1) break;

			hist.Add(oretypes[topindex].printname + ":" + tmporetypecounter[topindex] + ((hist.Count + 1) % 4 == 0 ? "\n" : ""));
			if (hist.Count == 1) c.mainresource = oretypes[topindex].printname;
			
			tmporetypecounter[topindex] = 0;
		}
		
		// The summary ends with the vein count and its share of all ore cells, e.g. 30 remaining
		// of 60 gives 50%.
		hist.Add("Veins:" + oresum + ((hist.Count + 1) % 4 == 0 ? "\n" : " ") + Mathf.Round(oresum * 100f / tmpobs) + "%");

		c.resname = string.Join(" ", hist);
		
		
		
		// mark whether to init w/ full hp
		bool test = changeswteammates > changeswithouteammates;

		// The counts pick the encoding. If more crust voxels are intact than removed, the state is
		// sent as differences from full hp; otherwise it is sent as a list of every solid voxel.
		c.preferinitwithfull = test;
		
		if (netctrl.isserver) {
			var changes = c.changes;
			// changes is a flat list of quadruples (i, j, k, hp) in interior coordinates, e.g. a
			// voxel at 3,4,5 reduced to hp 2 adds 3,4,5,2. Only the server rebuilds it.
			changes.Clear();

			// the ones that differ from base
			if (test) {
				for (int i = 1; i < max0 + 1; i++) {
					for (int j = 1; j < max1 + 1; j++) {
						for (int k = 1; k < max2 + 1; k++) {
							var a = arr[i, j, k];
							if (maxarr[i, j, k] != a) {
								changes.Add(i); changes.Add(j); changes.Add(k); changes.Add(a);
							}
						}
					}
				}
			} else {
				// the ones that are non-zero
				for (int i = 1; i < max0 + 1; i++) {
					for (int j = 1; j < max1 + 1; j++) {
						for (int k = 1; k < max2 + 1; k++) {
							var a = arr[i, j, k];
							if (a > 0) {
								changes.Add(i); changes.Add(j); changes.Add(k); changes.Add(a);
							}
						}
					}
				}
			}
		}
		
		
		// before any notification going out	(only for server to notify clients)
		if (netctrl.isserver && c.changes != null && netctrl.cansend) {
			// The server sends its rebuilt state as an edit carrying the chosen mode and the full
			// change list.
			Msg_31_ChangeAsteroid msg1 = new Msg_31_ChangeAsteroid {
								id = c.id,
								operation = "edit",
								initwithfullhp = c.preferinitwithfull,
								changes = c.changes.ToArray(),
							};
			
			
			netctrl.sendtorest(msg1);
		}
		
		
		// recalc into node
		Node n1 = new Node(c.obj);
		
		// uv, uv2 and colors must each hold one entry per vertex in tmpv for the assignments to be
		// accepted.
		tmpm.vertices = tmpv.ToArray();
		tmpm.triangles = tmps.ToArray();
		tmpm.uv = tmpu.ToArray();
		tmpm.uv2 = tmpu2.ToArray();
		tmpm.colors = tmpc.ToArray();
		
		// last recalc of normals. LOD stuff should have been done long before
		tmpm.RecalculateNormals();



		MeshRenderer renderer = n1.go.GetComponent<MeshRenderer>();
		// The renderer and LODGroup are created only on the first rebuild. LOD 0 shows the
		// detailed mesh above 2% of screen height and the LOD child down to 0.2%; below that Unity
		// culls the asteroid.
		if (renderer == null) {
			renderer = n1.go.AddComponent<MeshRenderer>();
			renderer.sharedMaterial = datactrl.materialdata["asteroidmat"];
	        
			// managing the LOD
			var lodgroup = c.obj.AddComponent<LODGroup>();
			lodgroup.SetLODs(new LOD[]{
				new LOD(0.02f, new Renderer[]{renderer}),
				new LOD(0.002f, new Renderer[]{c.transf.GetChild(0).gameObject.GetComponent<Renderer>()})
			});
		}
		
		MeshFilter mf = n1.go.GetComponent<MeshFilter>();
		if (mf == null) {
			mf = n1.go.AddComponent<MeshFilter>();
		} 
		// Each rebuild makes a new mesh, so the previous one is destroyed before being replaced.
		// The collider then takes the same new mesh, keeping hits in line with what is drawn.
		if (mf.sharedMesh != null) {
			Destroy(mf.sharedMesh); // prevent memory leak
		}
		mf.sharedMesh = tmpm;
		
		
		MeshCollider mc = n1.go.GetComponent<MeshCollider>();
		if (mc == null) mc = n1.go.AddComponent<MeshCollider>();
		mc.sharedMesh = tmpm;





		// An asteroid with no triangles left has no solid surface; only the server destroys it.
		if (netctrl.isserver && tmps.Count == 0) {
			// if it has been completely deleted...
			destroyasteroid(c.id, true);
		}
	}


	// just for the vizualization. 
	bool _checkfaceshouldbevisible(byte[,,] arr, int i, int j, int k, Vector3Int newpos) {
		// Maps a unit step to the face index of the overload below: +x 1, -x 3, +y 4, -y 5, +z 0,
		// -z 2. The x, y and z tests run in that order, and a zero vector counts as visible.
		if (newpos.x == 1) return _checkfaceshouldbevisible(arr, i, j, k, 1);
		if (newpos.x == -1) return _checkfaceshouldbevisible(arr, i, j, k, 3);
		if (newpos.y == 1) return _checkfaceshouldbevisible(arr, i, j, k, 4);
		if (newpos.y == -1) return _checkfaceshouldbevisible(arr, i, j, k, 5);
		if (newpos.z == 1) return _checkfaceshouldbevisible(arr, i, j, k, 0);
		if (newpos.z == -1) return _checkfaceshouldbevisible(arr, i, j, k, 2);
		return true;
	}
	
	// RECALCULATES CULL UPON REMOVAL, COULD BE IMPROVED  // careful about border alot
	bool _checkfaceshouldbevisible(byte[,,] arr, int i, int j, int k, int faceindex) {
		// Steps to the neighbour across the face, and an empty neighbour makes the face visible.
		// Otherwise that neighbour's four in-plane neighbours are counted: 0 or 4 hides the face,
		// and 1 to 3 shows it, except that 3 with the next cell further out also solid hides it.
		// For example, face 1 at i=4 examines i=5, and with three solid side neighbours and i=6
		// solid it returns false.
		if (faceindex == 0) {
			k += 1;
			if (arr[i, j, k] == 0) return true;
			int numneigh0 = (arr[i, j-1, k] > 0 ? 1 : 0) + (arr[i, j+1, k] > 0 ? 1 : 0) + (arr[i-1, j, k] > 0 ? 1 : 0) + (arr[i+1, j, k] > 0 ? 1 : 0);
			// know: center  not air, but did not see front cube
			if (numneigh0 == 3 && k + 1 < arr.GetLength(2) && arr[i, j, k+1] > 0) return false;
			// otherwise the normal approach to check front cure
			if (numneigh0 > 0 && numneigh0 < 4) return true;

		} else if (faceindex == 1) {
			i += 1;
			if (arr[i, j, k] == 0) return true;
			int numneigh1 = (arr[i, j-1, k] > 0 ? 1 : 0) + (arr[i, j+1, k] > 0 ? 1 : 0) + (arr[i, j, k-1] > 0 ? 1 : 0) + (arr[i, j, k+1] > 0 ? 1 : 0);
			// The bound test guards the second step outward, which for cells beside the border
			// would leave the array.
			if (numneigh1 == 3 && i + 1 < arr.GetLength(0) && arr[i + 1, j, k] > 0) return false;
			if (numneigh1 > 0 && numneigh1 < 4) return true;
			
		} else if (faceindex == 2) {
			k -= 1;
			if (arr[i, j, k] == 0) return true;
			int numneigh2 = (arr[i, j-1, k] > 0 ? 1 : 0) + (arr[i, j+1, k] > 0 ? 1 : 0) + (arr[i-1, j, k] > 0 ? 1 : 0) + (arr[i+1, j, k] > 0 ? 1 : 0);
			if (numneigh2 == 3 && k > 0 && arr[i, j, k-1] > 0) return false;
			if (numneigh2 > 0 && numneigh2 < 4) return true;
			
		} else if (faceindex == 3) {
			i -= 1;
			if (arr[i, j, k] == 0) return true;
			int numneigh3 = (arr[i, j-1, k] > 0 ? 1 : 0) + (arr[i, j+1, k] > 0 ? 1 : 0) + (arr[i, j, k-1] > 0 ? 1 : 0) + (arr[i, j, k+1] > 0 ? 1 : 0);
			if (numneigh3 == 3 && i > 0 && arr[i - 1, j, k] > 0) return false;
			if (numneigh3 > 0 && numneigh3 < 4) return true;
			
		} else if (faceindex == 4) {
			j += 1;
			if (arr[i, j, k] == 0) return true;
			int numneigh4 = (arr[i-1, j, k] > 0 ? 1 : 0) + (arr[i+1, j, k] > 0 ? 1 : 0) + (arr[i, j, k-1] > 0 ? 1 : 0) + (arr[i, j, k+1] > 0 ? 1 : 0);
			if (numneigh4 == 3 && j + 1 < arr.GetLength(1) && arr[i, j + 1, k] > 0) return false;
			if (numneigh4 > 0 && numneigh4 < 4) return true;
			
		} else if (faceindex == 5) {
			j -= 1;
			if (arr[i, j, k] == 0) return true;
			int numneigh5 = (arr[i-1, j, k] > 0 ? 1 : 0) + (arr[i+1, j, k] > 0 ? 1 : 0) + (arr[i, j, k-1] > 0 ? 1 : 0) + (arr[i, j, k+1] > 0 ? 1 : 0);
			if (numneigh5 == 3 && j > 0 && arr[i, j-1, k] > 0) return false;
			if (numneigh5 > 0 && numneigh5 < 4) return true;
		}

		// Reached when the neighbour is solid and none or all four of its in-plane neighbours are
		// solid.
		return false;
	}


	
}
