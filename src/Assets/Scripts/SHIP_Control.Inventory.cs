/*
 * Handles per-block edits and inventory access for a ship. editcube applies upgrades, repairs,
 * damage, dismantling, moves and rotations: it forwards requests over the network first, carries
 * each block's stored data across an upgrade, and after any edit recalculates subsystems and
 * refreshes stats. combinemeshes rebuilds pooled external and room colliders on the ship body from
 * block counts and room bounds. The fetch and store queries scan storeinv entries whose block type
 * allows fetching or storing and whose lock key is absent. fetchitems runs only on the server; it
 * removes items and broadcasts the changed inventories to clients.
 */
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

public partial class SHIP_Control : MonoBehaviour {

//------------------------------BLOCK CONTROL------------------------------

	public void editcube(int foundindex, string type, int x, int y, int z, bool request, int faction){
		// Only requests are forwarded. A server broadcasts the edit to clients and then applies it
		// itself, while a client only sends it to the server and returns without touching local
		// state.
		if (request && netctrl.ismultiplayer) {
			Msg_37_Editcube msg = new Msg_37_Editcube ();
			msg.foundindex = foundindex;
			msg.type = type;
			msg.x = x;
			msg.y = y;
			msg.z = z;
			msg.shipid = shipid;
			msg.faction = faction;
			if (netctrl.isserver) {
				netctrl.sendtoclients (msg);
			} else {
				netctrl.sendtoserver (msg);
				return;
			}
		}
		// A null entry, or a block without a GameObject, is logged and ignored before any
		// reputation or state change.
		Run_Comp foundrun = cubes [foundindex];
		if (foundrun == null) {
			Debug.LogWarning("Invalid block1 id:" + foundindex);
			return;
		}
		if (foundrun.cube == null) {
			Debug.LogWarning("Invalid block2 id:" + foundindex);
			return;
		}

		GameObject foundcube = foundrun.cube;
		if (type == "upgrade") { //Actual upgrading.
			Run_Comp actrun = cubes [foundindex];
			Data_Block actdata = datactrl.blockiddata [actrun.type];

            if (actdata.upgraderecipe == null) {
                Debug.LogWarning("This block isn't upgradable!!!");
                return;
            }

            // The reputation loss is twice the block's max hp, so a 50 hp block costs 100. It is
            // passed with the acting faction and the ship's faction.
            gamectrl.reputationloss(2 * datactrl.blockiddata [foundrun.type].maxhp, faction, shipfaction);

			Data_Block targetdata = datactrl.blockdata[actdata.upgraderecipe.output];
			// The old block's position and packed rotation are captured so the replacement loads
			// in the same place and orientation; getrot describes the rotation code.
			Vector3Int pos = foundcube.transform.localPosition.RoundToInt ();
            int rot = getrot(foundcube);
            int st = cubes [foundindex].state;

			//Inventory check.
			string inventorydata = "";
			if (actdata.inventorysize > 0) {
				if (storeinvloot.ContainsKey (foundindex)) {
					inventorydata = storeinvloot [foundindex];
				} else {
					Item[] inventory_Items;
					storeinv.TryGetValue(foundindex, out inventory_Items);
					inventorydata = PLAYER_Control.serializeitems (inventory_Items);
				}
			}

			//Grow check
			List<GrowData> grow1 = null;
			if (actdata.growcount > 0) {
				storegrow1.TryGetValue(foundindex,out grow1);
			}

			//Alien check
			List<string> dialog = null;
			List<string> miss = null;
			bool service = false;
			if (actdata.persistentalien) {
				storedialog.TryGetValue (foundindex, out dialog);
				storemiss.TryGetValue (foundindex, out miss);
				storeservice.TryGetValue (foundindex, out service);
			}

			//String data
			string customstring = null;
			if (actdata.persistenttext) {
				storestring.TryGetValue (foundindex, out customstring);
			}

			Destroy(Instantiate(refs.vfx.upgrade,foundcube.transform.position,transf.rotation,transf),1.5f);

            destroycube(foundindex, false, true, false, false, true, actdata.bypassrecalconupgrade);
			// The load string is "index,typeindex|x,y,z,rot", for example "12,7|3,0,-2,28". The
			// old state travels as the second element of the array and is set again right after
			// the load.
			loadcube(foundindex + "," + targetdata.index + "|" + pos.x + "," + pos.y + "," + pos.z + "," + rot, new string[]{"",st+"","","","","","",""}, true, true, true, false, true);
            cubes[foundindex].state = st;

			//Inventory load
			if (targetdata.inventorysize > 0) {
				// A non-empty value without commas is the loot identifier copied from
				// storeinvloot, so it goes back there as unrolled loot and the slots load empty.
				// Any other value is deserialized into the new inventory.
				if (inventorydata.Length > 0 && !inventorydata.Contains(",")) {
					storeinvloot.Add (foundindex, inventorydata);
					inventorydata = "";
				}
				// The slot count is read from the storeinv entry that loadcube created for the new
				// block, so that entry must exist; the length minus one is passed.
				storeinv [foundindex] = PLAYER_Control.deserializeitems (inventorydata,storeinv[foundindex].Length-1);
			}

			//Grow load
			if (targetdata.growcount > 0) {
				storegrow1 [foundindex] = grow1;
			}

			//Alien load
			if (targetdata.persistentalien) {
				storedialog [foundindex] = dialog;
				storemiss [foundindex] = miss;
				storeservice [foundindex] = service;
			}

			//String load
			if (targetdata.persistenttext) {
				storestring [foundindex] = customstring;
			}

			// Each handled branch clears templatecomps after its change.
			templatecomps = "";
		} else if (type == "repair") { //Actual repairing.
			// Repair adds x hp, capped at the max: 40 hp plus 30 with a max of 50 gives 50. The
			// damage flag is then recomputed from the new hp.
			cubes[foundindex].hp = Mathf.Min(cubes[foundindex].hp+x,datactrl.blockiddata[cubes[foundindex].type].maxhp);
			calculatecubedamageflag (cubes [foundindex], datactrl.blockiddata [cubes [foundindex].type]);
			Destroy(Instantiate(refs.vfx.repair,foundcube.transform.position,transf.rotation,transf),1.5f);
			templatecomps = "";
		} else if (type == "damage") { //Actual damaging.
			gamectrl.reputationloss (datactrl.blockiddata [foundrun.type].maxhp*2, faction, shipfaction);
			Destroy(Instantiate(refs.vfx.damage,foundcube.transform.position,transf.rotation,transf),1.5f);
			// Damage subtracts x, and the block is destroyed once hp falls below 1. For example, a
			// 5 hp block hit for 5 drops to 0 and is removed.
			cubes [foundindex].hp -= x;
			calculatecubedamageflag (cubes [foundindex], datactrl.blockiddata [cubes [foundindex].type]);
			if (cubes[foundindex].hp < 1) {
				destroycube (foundindex, true, true, true, false, true, false);
			}
			templatecomps = "";
		} else if (type == "dismantle") { //Actual dismanteling.
			gamectrl.reputationloss (datactrl.blockiddata [foundrun.type].maxhp*2, faction, shipfaction);
			Destroy(Instantiate(refs.vfx.pickup,foundcube.transform.position,transf.rotation,transf),1.5f);
			destroycube (foundindex, true, true, false, false, true, false);
			templatecomps = "";
		} else if (type == "move") { //Actual moving.
			gamectrl.reputationloss (datactrl.blockiddata [foundrun.type].maxhp*2, faction, shipfaction);
			// A move shifts the block by (x,y,z) in local units. Block types with room separator
			// data make spawnhull rebuild the hull from the saved design values.
			foundcube.transform.localPosition = foundcube.transform.localPosition + new Vector3(x,y,z);
			Destroy(Instantiate(refs.vfx.pickup,foundcube.transform.position,transf.rotation,transf),1.5f);
			if(datactrl.blockiddata[foundrun.type].roomseparator.Length > 0){
				spawnhull(designtosave,wallstosave,floorstosave,"", "", thicknesstosave, deckheighttosave);
			}
			templatecomps = "";
		} else if (type == "rotate") { //Actual rotating.
			gamectrl.reputationloss (datactrl.blockiddata [foundrun.type].maxhp*2, faction, shipfaction);
			// Rotation is applied in world space, with x, y and z as degrees about each axis.
			foundcube.transform.Rotate(x,y,z,Space.World);
			Destroy(Instantiate(refs.vfx.pickup,foundcube.transform.position,transf.rotation,transf),1.5f);
			if(datactrl.blockiddata[foundrun.type].roomseparator.Length > 0){
				spawnhull(designtosave,wallstosave,floorstosave,"", "", thicknesstosave, deckheighttosave);
			}
			templatecomps = "";
		}
		// These refresh steps run after every type string, including one that matches no branch
		// and so changes nothing else.
		calculatesubsyst (true);
		gamectrl.updatetargetstats (true, shipid);
		cockpitupdate ("upddispstatstats");
	}

//Generates an item array from a given loot identifier.
	public Item[] generateinvfromloot(string lootidentifier,int len){
		// All len slots are built empty first, so an unknown identifier still yields a usable
		// empty inventory. Filling starts at slot 1, and slot 0 stays empty.
		Item[] newinv = new Item[len];
		for (int i = 0; i < len; i++) {
			newinv[i] = new Item ();
		}
		if (!datactrl.lootdata.ContainsKey(lootidentifier)) {
			Debug.LogWarning ("Missing loot value: " + lootidentifier);
			return newinv;
		}
        // The current sector's distance is scaled by 100 and rounded, so 0.374 becomes 37. An
        // entry can only drop when this value lies inside its inclusive min/max distance.
        int normsectornum = Mathf.RoundToInt(gamectrl.galaxymap.sectors[gamectrl.univ.currentsector].dist * 100f);

        Data_Loot ld = datactrl.lootdata[lootidentifier];
        // Because filling starts at 1, at most maxitems minus one entries are placed, and never
        // past slot len minus one. For example, maxitems 4 fills slots 1 to 3 at most.
        int currentslot = 1;

		// Random.Range(0,100) on ints yields 0 to 99. With chanceempty 30 the inventory fills on
		// 70 of 100 rolls, and with 0 it always fills.
		if (Random.Range (0, 100) >= ld.chanceempty) {
			for (int i = 0; i < ld.items.Length; i++) {
				if (currentslot >= ld.maxitems) {
					break;
				}

                int mins = 1, maxs = 1;
                int chance = 100;

                int mind = 0, maxd = 100;
				// Fields missing from an entry keep their defaults: size 1, chance 100 and
				// distance 0 to 100. Distance limits need all six fields and sizes need at least
				// three; int.Parse throws on non-numeric fields.
				string[] preitem = ld.items [i].Split (',');
                if (preitem.Length > 3)
                {
                    chance = int.Parse(preitem[3]);
                }
                // The roll is 0 to 100 inclusive, so chance 100 always passes and chance 0 passes
                // only on a roll of 0.
                if (Random.Range(0, 101) <= chance)
                {
                    if (preitem.Length > 5)
                    {
                        mind = int.Parse(preitem[4]);
                        maxd = int.Parse(preitem[5]);
                    }
                    if(mind <= normsectornum && maxd >= normsectornum)
                    {
                        if (preitem.Length > 2)
                        {
                            mins = int.Parse(preitem[1]);
                            maxs = int.Parse(preitem[2]);
                        }
                        // The size range is inclusive because of the +1. A size below 1, possible
                        // only with a non-positive minimum, skips the entry without using a slot.
                        int size = Random.Range(mins, maxs + 1);

                        if (size >= 1)
                        {
                            //item,minsize,maxsize,chance,mindist,maxdist
                            if (!datactrl.itemdata.ContainsKey(preitem[0]))
                            {
                                Debug.LogWarning("Invalid item " + preitem[0] + " in loottable " + ld.identifier);
                                continue;
                            }
                            if (currentslot >= len)
                            {
                                break;
                            }
                            newinv[currentslot].type = datactrl.itemdata[preitem[0]].index;
                            newinv[currentslot].size = size;
                            currentslot++;
                        }
                    }
                }
            }
		}
		return newinv;
	}
	
//------------------------------BLOCK CONTROL END------------------------------





//------------------------------MISC HELPER FUNCS------------------------------

	int getrot(GameObject obj){
		// Each Euler angle is rounded to a quarter turn and packed in base 4 as x + 4y + 16z,
		// giving 0 to 63. Adding 100, a multiple of 4, keeps the % result non-negative for
		// negative angles, and 360 rounds to 4, which wraps to 0. For example, (0, 270, 90) gives
		// 0 + 3*4 + 1*16 = 28.
		Vector3 rotvec = obj.transform.localEulerAngles;
		int rot1 = (Mathf.RoundToInt (rotvec.x / 90f)+100)%4;
		int rot2 = (Mathf.RoundToInt (rotvec.y / 90f)+100)%4;
		int rot3 = (Mathf.RoundToInt (rotvec.z / 90f)+100)%4;
		return rot1+rot2*4+rot3*16;
	}

	void combinemeshes(bool dohull, bool doexte){
		if (!doexte && !dohull) {
			return;
		}
		//vars
		Vector3 oldvel = rb.linearVelocity;
		Vector3 oldavel = rb.angularVelocity;
		bool setkinematic = rb.isKinematic;
		if (!setkinematic) {
			rb.isKinematic = true;
		}
		transf.position = rb.position;
		transf.rotation = rb.rotation;

        //external colliders
        if (doexte) {
			// The first pass counts the sphere and box colliders needed: each block of a type adds
			// one per collider entry of that type, so 3 blocks with two sphere entries need 6
			// spheres. It must skip exactly the blocks the assignment pass skips, or that pass
			// indexes past the pools.
			int numsphere = 0;
			int numbox = 0;
			//count
			for (int d = 0; d < datactrl.blockswithextcol.Count; d++) {
				int i = datactrl.blockswithextcol[d];
				int bcount = blockcount[i];
				
				if(i == 145 && systemstats[4,58] == 0){continue;} //don't generate collider if tractor beam isn't powered
				if(i == 147 && systemstats[5,64] == 0){continue;} //don't generate collider if shield generator isn't powered
				
				if (bcount > 0) {
                    foreach (Data_Block_Colliderdata colld in datactrl.blockiddata[i].extcolliders)
                    {
                        if (colld.issphere)
                        {
							numsphere += bcount;
                        }
						else{
							numbox += bcount;
						}
                    }
				}
			}
			//spheres
			GameObject myobj = shiprb.gameObject;
            // Colliders are pooled. Missing ones are added to the ship body with the friction
            // material, and surplus ones are disabled rather than destroyed, so the pools only
            // grow.
            for (int x = 0, len = numsphere - extcolsphere.Count; x < len; x++) {
                SphereCollider tempcol = myobj.AddComponent<SphereCollider>();
				tempcol.material = refs.mat.frictionmat;
				extcolsphere.Add(tempcol);
            }
            for (int x = numsphere; x < extcolsphere.Count; x++) {
				extcolsphere[x].enabled = false;
            }
			//boxes
			for (int x = 0, len = numbox - extcolbox.Count; x < len; x++) {
                BoxCollider tempcol = myobj.AddComponent<BoxCollider>();
				tempcol.material = refs.mat.frictionmat;
				extcolbox.Add(tempcol);
            }
            for (int x = numbox; x < extcolbox.Count; x++) {
				extcolbox[x].enabled = false;
            }

			//process data
			numsphere = 0;
			numbox = 0;
			for (int l = 0; l < datactrl.blockswithextcol.Count; l++) {
				int i = datactrl.blockswithextcol[l];
				if (blockcount [i] > 0) {
					
					if(i == 145 && systemstats[4,58] == 0){continue;} //don't generate collider if tractor beam isn't powered
					if(i == 147 && systemstats[5,64] == 0){continue;} //don't generate collider if shield generator isn't powered
					
					Data_Block_Colliderdata[] colld = datactrl.blockiddata [i].extcolliders;
					foreach (int cubenum in scripts[i].Keys) { //cubeid
						for(int j = 0; j < colld.Length; j++){
							Transform act = cubes [cubenum].cube.transform;
							Vector3 position = act.localPosition;
							if(colld[j].haspos){
								position = shiprb.InverseTransformPoint(act.TransformPoint(colld[j].position));
							}
							if(colld[j].issphere){
								extcolsphere[numsphere].enabled = true;
                                extcolsphere[numsphere].radius = colld[j].size*0.5f;
                                extcolsphere[numsphere].center = position;
								numsphere += 1;
							}else{
								extcolbox[numbox].enabled = true;
                                extcolbox[numbox].size = Vector3.one*colld[j].size;
                                extcolbox[numbox].center = position;
								numbox += 1;
							}
						}
					}
				}
			}
        }

        //hull
        if (dohull) {
            GameObject myobj = shiprb.gameObject;
			Vector3 offset;
			// Rooms get one box each, pooled the same way. isinsidecenter is used as the room's
			// minimum corner, so the center is the corner plus half the size. Each axis grows by
			// twice the thickness, so a thickness of 0.5 adds 1.
			for (int x = 0, len = isinsidecenter.Length-extcolroom.Count; x < len; x++) {
                BoxCollider tempcol = myobj.AddComponent<BoxCollider>();
				tempcol.material = refs.mat.frictionmat;
				extcolroom.Add(tempcol);
            }
            for (int x = isinsidecenter.Length; x < extcolroom.Count; x++) {
				extcolroom[x].enabled = false;
            }
			offset = new Vector3(thicknesstosave,thicknesstosave,thicknesstosave)*2;
            for (int x = 0; x < isinsidecenter.Length; x++) {
				extcolroom[x].enabled = true;
                extcolroom[x].center = isinsidecenter[x] + isinsidesize[x] * 0.5f;
                extcolroom[x].size = isinsidesize[x] + offset;
            }
        }
		
		//back
		if (!setkinematic) {
			rb.isKinematic = false;
		}
		// Velocities are written back only when the body ends up non-kinematic.
		if (!rb.isKinematic) {
			rb.linearVelocity = oldvel;
			rb.angularVelocity = oldavel;
		}
	}

	public void triggerinteractvfx(int blockid, bool start, bool request = true){
		Data_Block blockdata = datactrl.blockiddata [cubes [blockid].type];
		// Blocks without interact effects return before any message is sent.
		if (!blockdata.interactvfx) {
			return;
		}
		// Unlike editcube, both server and client apply the effect locally after sending.
		if (request && netctrl.cansend) {
			Msg_47_TriggerInteractVfx msg = new Msg_47_TriggerInteractVfx ();
			msg.blockid = blockid;
			msg.shipid = shipid;
			msg.start = start;
			if (netctrl.isserver) {
				netctrl.sendtoclients(msg);
			} else {
				netctrl.sendtoserver(msg);
			}
		}
		GameObject aObj = cubes [blockid].cube;
		if (start) {
			// Animations and sounds are comma lists: the first entry plays on start and the second
			// on stop, and empty entries are skipped. Split always returns at least one element,
			// so index 0 needs no length check.
			string[] anis = blockdata.animations.Split (',');
			if (anis [0].Length > 0) {
				gamectrl.addanimation (anis [0], aObj, true);
			}
			string[] snds = blockdata.sounds.Split (',');
			if (snds [0].Length > 0) {
				gamectrl.audiomanager3d (snds [0], 4, aObj.transform, Vector3.zero, 3);
			}
		}
		else{
			string[] anis = blockdata.animations.Split (',');
			if (anis.Length > 1 && anis[1].Length > 0) {
				gamectrl.addanimation (anis [1], aObj, true);
			}
			string[] snds = blockdata.sounds.Split (',');
			if (snds.Length > 1 && snds[1].Length > 0) {
				gamectrl.audiomanager3d (snds [1], 4, aObj.transform, Vector3.zero, 3);
			}
		}
	}

//------------------------------MISC HELPER FUNCS END------------------------------




//------------------------------INTERFACE IMPLEMENTATIONS----------------------------

	public GAME_Control getGamectrl(){
		return gamectrl;
	}
	public NETWORK_Control getNetctrl(){
		return netctrl;
	}
	public DATA_Control getDatactrl(){
		return datactrl;
	}
	public PLAYER_Control getPlctrl(){
		return plctrl;
	}
	public REFERENCES_Control getRefs(){
		return refs;
	}
	public PDA_Control getPdactrl(){
		return pdactrl;
	}
	public CANVAS_Control getCanvctrl(){
		return canvctrl;
	}

	/// <summary>
	/// These wrappers expose Unity's Destroy and Instantiate through this component.
	/// </summary>
	public void DestroyWrapper(GameObject go){
		Destroy (go);
	}
	public GameObject InstantiateWrapper(GameObject template){
		return Instantiate (template);
	}

//------------------------------INTERFACE IMPLEMENTATIONS END----------------------------





//------------------------------ITEM/FETCH FUNCTIONS START------------------------------

	public void updatenpc(int blockid){ //Update visual icons above head of npc
		if (!datactrl.blockiddata[cubes [blockid].type].isnpc) {
			return;
		}
		Transform headmodel = cubes [blockid].cube.transform;
		// The icons are children 0 to 3 of the block object, so models with fewer children are
		// left alone.
		if (headmodel.childCount < 4) {
			return;
		}

		// Child 1 shows pending missions, child 2 dialog and child 3 the service flag. storemiss,
		// storedialog and storeservice must each hold an entry for this block, since the indexers
		// throw otherwise.
		headmodel.GetChild (1).gameObject.SetActive (storemiss [blockid].Count > 0);
		headmodel.GetChild (2).gameObject.SetActive (storedialog [blockid].Count > 0);
		headmodel.GetChild (3).gameObject.SetActive (storeservice [blockid]);
		Item[] npcinv = storeinv [blockid];
		bool hasitems = false;
		// Unrolled loot counts as having items; otherwise any non-empty slot from 1 up does.
		if (storeinvloot.ContainsKey (blockid)) {
			hasitems = true;
		} else {
			for (int i = 1; i < npcinv.Length; i++) {
				if (npcinv [i].type > 0) {
					hasitems = true;
					break;
				}
			}
		}
		headmodel.GetChild (0).gameObject.SetActive (hasitems);
    }

	public int[] canfetchitems(SimpleItem[] items, bool allowpartialfetch){
		if (items == null) {
			Debug.LogWarning("Null items for item fetching.");
			return null;
		}
		// Each item type is totalled across inventories whose block type allows fetching and whose
		// "1-ship-block" lock key is absent, so 30 ore in one crate and 15 in another give 45.
		// This loop reads every slot, including slot 0.
		Dictionary<int,int> countallinv = new Dictionary<int,int>();
		foreach(KeyValuePair<int, Item[]> kv in storeinv){
            if (!datactrl.blockiddata[cubes[kv.Key].type].allowsfetching) { continue; }
			if (gamectrl.lockedblocks.ContainsKey ("1-" + shipid + "-" + kv.Key)) {
				continue;
			}
			Item[] invslots = kv.Value;
			foreach(Item slot in invslots){
				if (slot.type > 0) { // if slot contains an item, increase counter
					if(countallinv.ContainsKey(slot.type)){
						countallinv [slot.type] += slot.size;
					} else {
						countallinv [slot.type] = slot.size;
					}
				}
			}
		}
		// Each request gets min(total, requested), so 50 ore requested against 45 gives 45. Types
		// that were not found stay 0.
		int[] foundsizes = new int[items.Length];
		for (int i = 0; i < items.Length; i++) {
			SimpleItem slot = items [i];
			if (countallinv.ContainsKey (slot.type)) {
				int foundnumber = Mathf.Min(countallinv [slot.type], slot.size);
				if (foundnumber > 0) {
					foundsizes[i] += foundnumber;
				}
			}
		}
		// Without partial fetch, any shortfall returns null instead of the sizes.
		if (!allowpartialfetch) {
			for (int i = 0; i < items.Length; i++) {
				if (items [i].size > foundsizes [i]) {
					return null;
				}
			}
		}
		return foundsizes;
	}

	public Item[] fetchitems(SimpleItem[] items, bool allowpartialfetch){
		// Only the server changes inventories; clients get null.
		if (!netctrl.isserver) {
			Debug.LogWarning("Client can't acces ship inventory on client side.");
			return null;
		}
        if (items == null)
        {
            Debug.LogWarning("Null items for item fetching.");
            return null;
        }
		bool somethingleft = true;
		// A dry run walks the same inventories and slots as the real pass, consuming a copy of the
		// requested sizes without changing anything. It returns null if any request is unmet, so a
		// refused fetch leaves every inventory untouched. somethingleft turns false once all
		// requests reach zero, which ends the scan early.
		if (!allowpartialfetch) {
			int[] neededitemssizes = new int[items.Length];
			for(int i = 0; i < neededitemssizes.Length; i++){
				neededitemssizes[i] = items[i].size;
			}
			foreach(KeyValuePair<int, Item[]> kv in storeinv){
				if (!datactrl.blockiddata[cubes[kv.Key].type].allowsfetching)
                {
                    continue;
                }
				if (gamectrl.lockedblocks.ContainsKey ("1-" + shipid + "-" + kv.Key)) {
					continue;
				}
				Item[] invslots = kv.Value;
				for(int s = 1; s < invslots.Length && somethingleft; s++){
					Item slot = invslots[s];
					if(slot.type > 0){ // if slot contains an item
						int slottemp = slot.size;
						for (int i = 0; i < items.Length; i++) {
							if (slot.type == items [i].type && neededitemssizes[i] > 0) {
								int suppressed = Mathf.Min(slottemp,neededitemssizes[i]);
								neededitemssizes[i] -= suppressed;
								slottemp -= suppressed;
								if (neededitemssizes[i] == 0) {
									somethingleft = false;
									for(int y = 0; y < neededitemssizes.Length; y++){
										if(neededitemssizes[y] > 0){
											somethingleft = true;
											break;
										}
									}
								}
								if (!somethingleft) {
									break;
								}
							}
						}
					}
				}
				if (!somethingleft) {
					break;
				}
			}
			for (int i = 0; i < neededitemssizes.Length; i++) {
				if (neededitemssizes [i] > 0) {
					return null;
				}
			}
		}

		// In the real pass, requests are consumed in place, so each items[i].size ends at the
		// amount not found. Each take moves min(slot.size, remaining) from the slot into a new
		// Item through plctrl.itemstack, repeating until either reaches zero, up to 1000 times.
		List<Item> fetcheditems = new List<Item>();
		Dictionary<int,int> modifiedblocks = new Dictionary<int, int>();

		somethingleft = true;
		foreach(KeyValuePair<int, Item[]> kv in storeinv){
			if (!datactrl.blockiddata[cubes[kv.Key].type].allowsfetching)
            {
                continue;
            }
			if (gamectrl.lockedblocks.ContainsKey ("1-" + shipid + "-" + kv.Key)) {
				continue;
			}
			Item[] invslots = kv.Value;
			for(int s = 1; s < invslots.Length && somethingleft; s++){
				Item slot = invslots[s];
				if(slot.type > 0){ // if slot contains an item
					for (int i = 0; i < items.Length; i++) {
						if (slot.type == items [i].type && items [i].size > 0) {
							for(int r = 0; r < 1000; r++){
								Item fetched = new Item ();
								int foundnumber = Mathf.Min(slot.size,items[i].size);
								if (foundnumber <= 0) {
									break;
								}
								items[i].size-=foundnumber;
								plctrl.itemstack (slot, fetched, foundnumber);
								fetcheditems.Add (fetched);
								if (items[i].size <= 0) {
									break;
								}
							}
							// modifiedblocks acts as a set of changed inventory indices; its
							// values are never read.
							modifiedblocks.AddOrOverwrite (kv.Key, 0);
							if (items[i].size <= 0) {
								somethingleft = false;
								for(int y = 0; y < items.Length; y++){
									if(items[y].size > 0){
										somethingleft = true;
										break;
									}
								}
							}
							if (!somethingleft) {
								break;
							}
						}
					}
				}
			}
			if (!somethingleft) {
				break;
			}
		}


		// Each changed inventory is sent whole to clients, with the mission and dialog parts
		// switched off.
		if (netctrl.cansend) {
			foreach(KeyValuePair<int, int> kv in modifiedblocks){
				Msg_24_Upshipdinv upmsg = new Msg_24_Upshipdinv();
				upmsg.shipid = shipid;
				upmsg.blockid = kv.Key;
				upmsg.cargosize = datactrl.blockiddata[cubes[kv.Key].type].inventorysize;
				upmsg.inv = PLAYER_Control.serializeitems (storeinv[kv.Key]);
				upmsg.miss = null;
				upmsg.domiss = false;
				upmsg.doinv = true;
				upmsg.dodialog = false;
				upmsg.dialogs = null;
				netctrl.sendtoclients(upmsg);
			}
		}
		// If the local player is docked at this ship, the item counts and the inventory UI are
		// refreshed.
		if (plctrl.dockedidship == shipid) {
			plctrl.countshipitems();
			canvctrl.updateinventory();
		}
		// One stack is returned per take, so a type can appear several times.
		return fetcheditems.ToArray ();
	}
	
	public int canstoreitems(int itemtype, int size, bool stackonly, bool presentonly){
		// A null or empty result reports 0 placeable.
		int[] emptytoremove = canstoreitems(new SimpleItem[]{new SimpleItem(){type = itemtype,size=size}}, stackonly, presentonly);
		if(emptytoremove == null || emptytoremove.Length < 1){
			return 0;
		}
		return emptytoremove [0];
	}
	public int[] canstoreitems(SimpleItem[] itemstostore, bool stackonly, bool presentonly){ //returns how many can end up in the ship. Doesn't actual store.
		if (itemstostore == null) {
			Debug.LogWarning("Null item array at canstoreitems.");
			return null;
		}
		int[] foundsizes = new int[itemstostore.Length];
		if (itemstostore.Length == 0) {
			return foundsizes;
		}
		// For each eligible inventory, key 0 counts the empty slots from 1 up, and each item key
		// holds the free room left in that type's stacks. A stack limit of 100 with stacks of 30
		// and 80 gives 70 + 20 = 90. These dictionaries are scratch copies, so nothing stored
		// changes.
		List<Dictionary<int,int>> invdicts = new List<Dictionary<int,int>>(); //{itemid: remainingstack}
		foreach(KeyValuePair<int, Item[]> kv in storeinv){
			if (!datactrl.blockiddata[cubes[kv.Key].type].allowsstoring)
            {
                continue;
            }
			if (gamectrl.lockedblocks.ContainsKey ("1-" + shipid + "-" + kv.Key)) {
				continue;
			}
			Dictionary<int, int> dict = new Dictionary<int, int>(){{0,0}};
			invdicts.Add(dict);
			Item[] invslots = kv.Value;
			for(int s = 1; s < invslots.Length; s++){
				int itemtype = invslots[s].type;
				if (itemtype < 1) {
					dict [0]++;
				} else if(dict.ContainsKey(itemtype)){
					dict [itemtype] += (datactrl.itemiddata[itemtype].stack - invslots[s].size);
				} else {
					dict.Add(itemtype,datactrl.itemiddata[itemtype].stack - invslots[s].size);
				}
			}
		}

		//stack
		foreach (SimpleItem task in itemstostore) {
			if(task.temp >= task.size){continue;}
			foreach(Dictionary<int,int> kv in invdicts){
				if(kv.ContainsKey(task.type)){
					int topush = Mathf.Min(task.size-task.temp,kv[task.type]);
					if (topush > 0) {
						kv [task.type] -= topush;
						task.temp += topush;
					}
					if(task.temp == task.size){
						break;
					}
				}
			}
		}
		// stackonly stops after filling existing stacks.
		if (stackonly) {
			for (int i = 0; i < itemstostore.Length; i++) {
				foundsizes [i] = itemstostore [i].temp;
			}
			return foundsizes;
		}

		//set up target stacksizes
        for (int i = 0; i < itemstostore.Length; i++)
        {
            if (itemstostore[i].type <= 0)
            {
                continue;
            }
			itemstostore[i].tempstack = datactrl.itemiddata[itemstostore[i].type].stack;
        }

        //stack to multiples.
        for (int i = 0; i < itemstostore.Length; i++)
        {
			SimpleItem task = itemstostore [i];
			if(task.type <= 0 || task.temp >= task.size){continue;}
            foreach (Dictionary<int, int> kv in invdicts)
            {
                if (kv.ContainsKey(task.type) && kv.ContainsKey(0))
                {
                    // This phase opens empty slots only in inventories already holding the type.
                    // It takes ceil(size/stack) slots for the full size, capped at the empty slots
                    // available, and the 0.99999 factor keeps an exact multiple from rounding up:
                    // 200 with stack 100 takes 2 slots, 250 takes 3. Key 0 is removed when no
                    // empty slots remain, so later phases skip that inventory.
                    int complete = Mathf.CeilToInt(task.size * 0.99999f / task.tempstack);
					complete = Mathf.Min(complete,kv[0]);
					kv[0] -= complete;
					if(kv[0] < 1){
						kv.Remove(0);
					}
					kv[task.type] += complete*task.tempstack;
					int topush = Mathf.Min(task.size-task.temp,kv[task.type]);
					if (topush > 0) {
						kv [task.type] -= topush;
						task.temp += topush;
					}
					if(task.temp == task.size){
						break;
					}
                }
            }
        }
		// presentonly stops here, never opening slots in inventories that lack the type.
		if (presentonly) {
			for (int i = 0; i < itemstostore.Length; i++) {
				foundsizes [i] = itemstostore [i].temp;
			}
			return foundsizes;
		}

        //buffer
        for (int i = 0; i < itemstostore.Length; i++) {
			SimpleItem task = itemstostore [i];
			if(task.type <= 0 || task.temp >= task.size){continue;}
			foreach(Dictionary<int,int> kv in invdicts){
				if(kv.ContainsKey(0)){
					int complete = Mathf.CeilToInt(task.size*0.99999f/task.tempstack);
					complete = Mathf.Min(complete,kv[0]);
					kv[0] -= complete;
					if(kv[0] < 1){
						kv.Remove(0);
					}
					if(!kv.ContainsKey(task.type)){
						kv.Add(task.type,0);
					}
					kv[task.type] += complete*task.tempstack;
					int topush = Mathf.Min(task.size-task.temp,kv[task.type]);
					if (topush > 0) {
						kv [task.type] -= topush;
						task.temp += topush;
					}
					if(task.temp == task.size){
						break;
					}
				}
			}
		}

		// Each result is the total amount placeable. For example, 250 ore with 90 free stack room
		// and 3 empty slots of stack 100 fills 90 in the first phase and 160 in the second,
		// reporting 250.
		for (int i = 0; i < itemstostore.Length; i++) {
			foundsizes [i] = itemstostore [i].temp;
		}
		return foundsizes;
	}
	
	/// <summary>
	/// Both overloads forward with stackonly and presentonly set to false.
	/// </summary>
	public Item[][] storeitems(Item itemtostore){
		return storeitems (new Item[]{ itemtostore }, false, false);
	}
	public Item[][] storeitems(Item[] itemstostore){
		return storeitems (itemstostore, false, false);
	}
}
