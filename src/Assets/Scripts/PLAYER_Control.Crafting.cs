/*
 * Crafting, item counting, belt equipping and item transfer between the player inventory and a
 * docked ship's storage. Crafting checks ingredient counts in `itemcount` (and `shipitemcount`
 * when ship access is on), removes ingredients, gives outputs, then refreshes counts, UI and
 * network state. If the player inventory cannot cover a craft but the ship can, `fetchitems` is
 * called with a `craft;N;recipe` action so crafting finishes after the items arrive. `countitems`
 * and `countshipitems` rebuild the cached per-type totals that every other check here reads, so
 * they must run after any inventory or ship change. Store and fetch requests run directly on the
 * server, or are sent as `Msg_55_InvTask` messages from a client.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class PLAYER_Control : MonoBehaviour {

	/// <summary>
	/// Crafts using the inventory plus `additionalingredients`, such as items fetched from the
	/// ship. Example: a recipe needs 3 iron, `amount` is 5, the extra items hold 10 iron and the
	/// inventory 8. The cap is (10+8)/3 = 6, so `amount` stays 5 and 15 iron is needed. 10 comes
	/// from the extra items and the other 5 is removed from the inventory. Whatever is left in the
	/// extra items is given back at the end.
	/// </summary>
	private void craftrecipe(string recipename, int amount, Item[] additionalingredients) {
		if(datactrl.recipedata == null) { return; }
		if(datactrl.recipedata == null) { return; }
		if(!datactrl.recipedata.ContainsKey(recipename)) { return; }
		Data_Recipe recipe = datactrl.recipedata[recipename];
		foreach(Ingredient ing in recipe.ingred) {
			// Count of this type in the inventory plus all matching extra items, so the cap covers
			// both sources.
			int itemcountadded = itemcount[ing.type];
			foreach(Item i in additionalingredients) { if(i.type == ing.type) { itemcountadded += i.size; } }
			amount = Mathf.Min(itemcountadded/ing.count, amount);
		}
		// Because `amount` only ever shrinks through `Mathf.Min`, a zero here means at least one
		// ingredient cannot fill a single craft.
		if(amount == 0) {
			popuptext("Not enough ingredients!"); return;
		}
		// Total units needed per ingredient for the capped amount. These are reduced as units are
		// drained from the extra items, and what remains comes from the inventory.
		int[] ingamount = new int[recipe.ingred.Length];
		for(int i=0; i < ingamount.Length; i++) {
			ingamount[i] = recipe.ingred[i].count * amount;
		}
		for(int i=0;i<recipe.ingred.Length;i++) {
			Ingredient ing = recipe.ingred[i];
			int removedFromAdditional = 0;
			foreach(Item item in additionalingredients) {
				if(item.type == ing.type) {
					// Repeatedly stacks units out of the extra item into a scratch item that is
					// then discarded, which consumes them. It stops when the need is met, the item
					// is empty, or nothing moved. The 1000 cap bounds the loop if `itemstack`
					// keeps returning small amounts.
					for(int sanitycheckforloop=0;sanitycheckforloop<1000;sanitycheckforloop++) {
						int j = itemstack(item, new Item(), ingamount[i]);
						ingamount[i] -= j;
						removedFromAdditional += j;
						if(ingamount[i]<=0 || item.size < 1 || j == 0) { break; }
					}
					if(ingamount[i]<=0) break;
				}
			}
			amount = Mathf.Min((itemcount[ing.type]+removedFromAdditional)/ing.count, amount);
		}
		// Any need not covered by the extra items is taken from the player inventory.
		for(int i = 0; i < recipe.ingred.Length;i++) {
			if(ingamount[i] > 0) {
				removeitem(recipe.ingred[i].type,ingamount[i],false);
			}
		}
		int resultingcount = recipe.outputcount * amount;
		giveitem(new Item() { type=recipe.outp, size = resultingcount }, false, false);
		if(recipe._additionaloutput != null) {
			foreach(Additionalingred additionaloutp in recipe._additionaloutput) {
				if(additionaloutp.type <= 0) { continue; }
				// The int overload of `Random.Range` returns 0 to 99 here, so a chance of 40
				// succeeds for 40 of the 100 possible values. A chance of 100 skips the roll.
				if(additionaloutp.chance == 100 || UnityEngine.Random.Range(0, 100) < additionaloutp.chance) {
					giveitem(additionaloutp.type, UnityEngine.Random.Range(additionaloutp.min,additionaloutp.max) * amount, false, false);
				}
			}
		}
		// Unused extra ingredients, including partly drained stacks, go back to the player.
		foreach(Item i in additionalingredients) { giveitem(i, false, false); }
		popuptext("<color=#32CD32>+" + resultingcount.ToString() + "</color> " + datactrl.itemiddata[recipe.outp].name + (resultingcount > 1 ? "(s)" : "") + ".");
		// Recounts before the UI and network updates, so both see the new totals.
		countitems();
		networkcomands("updinv");
		canvctrl.updateinventory();
		gamectrl.audiomanager("select");
		gamectrl.checkmission("craft", recipe.outp, resultingcount, "", new Vec3(transf.position));
		updateequippeditem(false, false);
        }
        /// <summary>
        /// Entry point for a recipe button. The mouse button and the `craftalldown` key decide how
        /// many crafts are wanted: left gives 1, or 100000 with craft-all; right gives 5, or 100. A
        /// touch with 12 or more taps asks for 100. If no press is seen this frame, the cap stays 0
        /// and the call ends with the missing-ingredients popup.
        /// </summary>
        public void craftrecipe(string recipename) {
            if(playerblock) { return; }
            if(datactrl.recipedata == null) { return; }
            if(datactrl.recipedata == null) { return; }
            if(!datactrl.recipedata.ContainsKey(recipename)) { return; }
            int maxcraftcountcenter = 0;
            if(Input.GetKeyDown(KeyCode.Mouse0)) {
                maxcraftcountcenter = key.craftalldown ? 100000 : 1;
            }
            if(Input.GetKeyDown(KeyCode.Mouse1)) {
                maxcraftcountcenter = key.craftalldown ? 100 : 5;
            }
            if(Application.platform == RuntimePlatform.Android && Input.touchCount > 0) {
                for(int i = 0; i < Input.touches.Length; i++) {
                    if(Input.touches[i].tapCount >= 12) {
                        maxcraftcountcenter = 100;
                    }
                }
            }
            Data_Recipe recipe = datactrl.recipedata[recipename];

            // Output stack size, used to cap crafts by free space.
            int maxstack = datactrl.itemdata[recipe.output].stack;
            int freeslots = 0;
            // Counts empty slots in inventories 1 to 3, skipping index 0 of each array like the
            // other loops here.
            foreach(int i in new int[] { 1, 2, 3 }) {
                if(inv[i] == null) { continue; }
                for(int j = 1; j < inv[i].Length; j++) {
                    if(inv[i][j].type == 0) {
                        freeslots++;
                    }
                }
            }
            // Crafts that fit in free space. Example: 20 free slots, `inv[2]` of length 17 (16
            // usable), stack 100, output 4 per craft gives min(16,20)*100/4 = 400.
            int maxcraftingfreespace = Mathf.Min(inv[2].Length-1,freeslots) * maxstack / recipe.outputcount;
            maxcraftcountcenter = Mathf.Min(maxcraftcountcenter, maxcraftingfreespace);
            int maxcraftcountinv = maxcraftcountcenter;
            foreach(Ingredient ing in recipe.ingred) {
                maxcraftcountinv = Mathf.Min(itemcount[ing.type]/ing.count, maxcraftcountinv);
            }
            // Crafts possible when ship storage counts too. It is 0 without ship access, so it
            // never wins the comparison below.
            int maxcraftcountinvandship = maxcraftcountcenter;
            if(accesstoshipinventory) {
                foreach(Ingredient ing in recipe.ingred) {
                    maxcraftcountinvandship = Mathf.Min((itemcount[ing.type] + shipitemcount[ing.type])/ing.count, maxcraftcountinvandship);
                }
            }else {
                maxcraftcountinvandship = 0;
            }
            if(maxcraftcountinv == 0 && maxcraftcountinvandship == 0) {
                popuptext("Not enough ingredients!"); return;
            }
            // Crafts locally when the inventory alone meets the requested cap, or when adding the
            // ship gives no more crafts. Otherwise it asks the ship for the shortfall.
            if(maxcraftcountcenter <= maxcraftcountinv || maxcraftcountinv >= maxcraftcountinvandship) {
                foreach(Ingredient ing in recipe.ingred) {
                    removeitem(ing.type, ing.count * maxcraftcountinv, false);
                }
                int resultingcount = recipe.outputcount * maxcraftcountinv;
                // Unlike the private overload, this passes true as the last `giveitem` flag, as
                // the fetch-free path does for the extra outputs.
                giveitem(new Item() { type=recipe.outp, size = resultingcount }, false, true);
                if(recipe._additionaloutput != null) {
                    foreach(Additionalingred additionaloutp in recipe._additionaloutput) {
                        if(additionaloutp.type <= 0) { continue; }
                        if(additionaloutp.chance == 100 || UnityEngine.Random.Range(0, 100) < additionaloutp.chance) {
                            giveitem(additionaloutp.type, UnityEngine.Random.Range(additionaloutp.min,additionaloutp.max) * maxcraftcountinv, false, true);
                        }
                    }
                }
                popuptext("<color=#32CD32>+ " + resultingcount.ToString() + "</color> " + datactrl.itemiddata[recipe.outp].name+ (resultingcount > 1 ? "(s)" : "") + ".");
                countitems();
                networkcomands("updinv");
                canvctrl.updateinventory();
                gamectrl.audiomanager("select");
                gamectrl.checkmission("craft", recipe.outp, resultingcount, "", new Vec3(transf.position));
            }
            else {
                // The ship path needs a docked ship of the player's faction, the same condition
                // `countshipitems` uses to grant access.
                if(dockedidship < 0 || !gamectrl.ships.ContainsKey(dockedidship)) { return; }
                if(gamectrl.ships[dockedidship].shipfaction != playerfaction) { return; }
                List<SimpleItem> items = new List<SimpleItem>();
                foreach(Ingredient i in recipe.ingred) {
                    // Only the part the inventory lacks is requested. Example: 5 crafts needing 3
                    // each with 9 in the inventory asks for max(0, 15-9) = 6.
                    int requestedamount = Mathf.Max(0, maxcraftcountinvandship * i.count - itemcount[i.type]);
                    if(requestedamount > 0) {
                        items.Add(new SimpleItem() { type = i.type, size = requestedamount });
                    }
                }
                if(items.Count <= 0) {
                    popuptext("Error could not gather all ship items for crafting!");
                    return;
                }
                // The action string carries the craft count and recipe name, so the fetch result
                // can finish the craft with the fetched items as extra ingredients.
                this.fetchitems(items.ToArray(), false, "craft;" + maxcraftcountinvandship + ";" + recipename);
                popuptext("Fetching...");
            }
        }	
	
	/// <summary>
	/// Overloads default the craft multiplier to 1 and resolve a recipe name to its data, logging a
	/// warning and returning false when it is unknown.
	/// </summary>
	private bool checkcancraft(String recipename, bool printmissing, bool updateshipitemcount) {
		return checkcancraft(recipename, printmissing, updateshipitemcount, 1);
	}
	private bool checkcancraft(String recipename, bool printmissing, bool updateshipitemcount, int count) {
		if(datactrl.recipedata == null || !datactrl.recipedata.ContainsKey(recipename)) {
			Debug.LogWarning("Missing recipe:" + recipename);
			return false;
		}
		return checkcancraft(datactrl.recipedata[recipename], printmissing, updateshipitemcount, count);
	}
	private bool checkcancraft(Data_Recipe recipe, bool printmissing, bool updateshipitemcount) {
		return checkcancraft(recipe, printmissing, updateshipitemcount, 1);
	}
	/// <summary>
	/// True when every ingredient has at least `ing.count * outputcount` units across the inventory
	/// and, when allowed, ship storage. It stops at the first short ingredient, so only that one is
	/// reported when `printmissing` is set.
	/// </summary>
	private bool checkcancraft(Data_Recipe recipe, bool printmissing, bool updateshipitemcount, int outputcount) {
		if(recipe == null) { Debug.LogWarning("Missing recipe"); return false; }
		// Refreshing first also updates `accesstoshipinventory`, which decides whether ship counts
		// are added below.
		if(updateshipitemcount) {
			countshipitems();
		}
		foreach(Ingredient ing in recipe.ingred) {
			int count = (itemcount[ing.type] + (accesstoshipinventory?shipitemcount[ing.type]:0));
			if(count < ing.count * outputcount) {
				if(printmissing) {
					popuptext("<color=red>Missing</color> ingredient:(<color=red>"+count.ToString()+"/"+(ing.count * outputcount).ToString()+"</color>) " + datactrl.itemiddata[ing.type].name);
				}
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Overloads default the multiplier to 1 and resolve a recipe name, logging a warning when it
	/// is unknown.
	/// </summary>
	private bool tryremoveitems(String recipename) {
		return tryremoveitems(recipename, 1);
	}
	private bool tryremoveitems(String recipename, int count) {
		if(datactrl.recipedata == null || !datactrl.recipedata.ContainsKey(recipename)) {
			Debug.LogWarning("Missing recipe:" + recipename);
			return false;
		}
		return tryremoveitems(datactrl.recipedata[recipename], count);
	}
	private bool tryremoveitems(Data_Recipe recipe) {
		return tryremoveitems(recipe, 1);
	}
	/// <summary>
	/// All or nothing: ingredients are removed only after every one passes the inventory-only
	/// check, so a failure leaves the inventory unchanged. Ship storage is not counted here.
	/// </summary>
	private bool tryremoveitems(Data_Recipe recipe, int count) {
		if(recipe == null) { Debug.LogWarning("Missing recipe"); return false; }
		bool passed = true;
		foreach(Ingredient ing in recipe.ingred) {
			if(itemcount[ing.type] < ing.count*count) { passed = false; break; }
		}
		if(passed) {
			foreach(Ingredient ing in recipe.ingred) {
				removeitem(ing.type,ing.count*count, false);
			}
			return true;
		}
		return false;
	}
	/// <summary>
	/// Resolves a recipe name and hands the data to the overload below, warning and doing nothing
	/// when the name is unknown.
	/// </summary>
	private void giveingredientsforrecipe(String recipename) {
		if(datactrl.recipedata == null || !datactrl.recipedata.ContainsKey(recipename)) {
			Debug.LogWarning("Missing recipe:" + recipename);
			return;
		}
		giveingredientsforrecipe(datactrl.recipedata[recipename]);
	}
	/// <summary>
	/// Gives one craft's worth of each ingredient, the inverse of a single `tryremoveitems` call.
	/// </summary>
	private void giveingredientsforrecipe(Data_Recipe recipe) {
		if(recipe == null) { Debug.LogWarning("Missing recipe"); return; }
		foreach(Ingredient ing in recipe.ingred) {
			giveitem(new Item() { type=ing.type, size=ing.count }, false, true);
		}
	}
	/// <summary>
	/// Rebuilds `itemcount` from scratch. Inventory 3 is included only when it exists, and slot
	/// index 0 of each inventory is skipped.
	/// </summary>
	public void countitems() {
		for(int j = 0; j < itemcount.Length; j++) { itemcount[j] = 0; }
		int amountofinventoryslots = (inv[3]==null?2:3);
			for(int i = 1;i <= amountofinventoryslots;i++) {
				for(int j = 1; j<inv[i].Length; j++) {
					if(inv[i][j].type > 0) {
						itemcount[inv[i][j].type] += inv[i][j].size;
					}
				}
			}
		// Hides the item description panel when no inventory is selected, or when the selected
		// slot in a valid selected inventory (1 to 3, or 4 when it exists) is now empty.
		if(cinvtype == 0) { refs.ui.itemdescriptionpanel.SetActive(false); }
		else if(cinvtype > 0 && cinvtype < 4 || cinvtype == 4 && inv[4] != null) {
			if(inv[cinvtype][cinv].type == 0) {
                refs.ui.itemdescriptionpanel.SetActive(false);
            }
		}
		gamectrl.checkmission("getitem", 0, 0, "", new Vec3(transf.position));
	}
	/// <summary>
	/// Rebuilds `shipitemcount`, sets `accesstoshipinventory` and updates the ship-related UI.
	/// `lastshipcountitems` holds the last shown total, or the negative markers -40 (fetching off),
	/// -10 (no access) and -20 (not docked), so repeated calls can skip redundant text updates.
	/// </summary>
	public void countshipitems() {
		accesstoshipinventory = false;
		if(!refs.ui.itemfetching.isOn) {
			if(lastshipcountitems != -40) { // item fetching toggle is off, show no access
				refs.ui.itemfetchingcount.text = "Fetchable items:\nDisabled";
				refs.ui.itemfetchstore.gameObject.SetActive(false);
				refs.ui.itemfetchstack.gameObject.SetActive(false);
				refs.ui.itemfetchstorezone.SetActive(false);
				refs.ui.itemfetchstoreifpresent.gameObject.SetActive(false);
				if(interact.entitytype == 23) {
					keyupdate("startbackpack");
				}
				refs.ui.subpanel_shipinv.SetActive(false);
				refs.ui.btn_inv_shipinv.SetActive(false);
			}
			lastshipcountitems = -40;
			return;
		}
		int currentshipcountitems = 0;
		int freeslots = 0;
		int fullslots = 0;
		// Cleared before the docking checks, so all ship counts read zero without access.
		for(int j = 0; j < shipitemcount.Length; j++) { shipitemcount[j] = 0; }
		if(dockedidship > -1 && gamectrl.ships.ContainsKey(dockedidship)) { // docked to a ship
			SHIP_Control ship = gamectrl.ships[dockedidship];
			if(ship.shipfaction == playerfaction) { // docked to a ship with access
				accesstoshipinventory = true;
				foreach(KeyValuePair<int, Item[]> i in ship.storeinv) { 
					// Only blocks whose block data allows fetching take part.
					if(!datactrl.blockiddata[ship.cubes[i.Key].type].allowsfetching) { continue; }
					// Locked blocks are looked up by the key "1-<shipid>-<block key>".
					if(gamectrl.lockedblocks.ContainsKey("1-" + ship.shipid.ToString() + "-" + i.Key.ToString())) { continue; } // dont access locked blocks
					Item[] invlist = i.Value;
					for(int j=1;j<invlist.Length;j++) {
						Item item = invlist[j];
						// Empty slots have type 0, so they add to entry 0 while also being counted
						// as free slots below.
						shipitemcount[item.type] += item.size;
						if(item.type != 17) { // dont show air
							currentshipcountitems += item.size;
						}
						if(item.type == 0) {
							freeslots++;
						}else
							fullslots++;
					}
				}
				if(currentshipcountitems != lastshipcountitems) {
					refs.ui.itemfetchingcount.text = "Fetchable items:\n" + currentshipcountitems.ToString();
				}
				refs.ui.itemfetchstore.gameObject.SetActive(true);
				refs.ui.itemfetchstack.gameObject.SetActive(true);
				refs.ui.itemfetchstorezone.SetActive(true);
				refs.ui.itemfetchstoreifpresent.gameObject.SetActive(true);
				refs.ui.btn_inv_shipinv.SetActive(true);
			}else { // docked to a ship with no access
				refs.ui.itemfetchingcount.text = "Cargo\ninaccessible.";
				refs.ui.itemfetchstore.gameObject.SetActive(false);
				refs.ui.itemfetchstack.gameObject.SetActive(false);
				refs.ui.itemfetchstorezone.SetActive(false);
				refs.ui.itemfetchstoreifpresent.gameObject.SetActive(false);
				if(interact.entitytype == 23) {
					keyupdate("startbackpack");
				}
				refs.ui.subpanel_shipinv.SetActive(false);
				refs.ui.btn_inv_shipinv.SetActive(false);
				currentshipcountitems = -10;
			}
		}else{ // not in a ship (disable everything)
			refs.ui.itemfetchingcount.text = "Not in a ship.";
			refs.ui.itemfetchstore.gameObject.SetActive(false);
			refs.ui.itemfetchstack.gameObject.SetActive(false);
			refs.ui.itemfetchstorezone.SetActive(false);
			refs.ui.itemfetchstoreifpresent.gameObject.SetActive(false);
			if(interact.entitytype == 23) {
				keyupdate("startbackpack");
			}
			refs.ui.subpanel_shipinv.SetActive(false);
			refs.ui.btn_inv_shipinv.SetActive(false);
			currentshipcountitems = -20;
		}
		// Stores the marker or total so the next call can tell whether the fetchable-count text
		// needs rewriting.
		lastshipcountitems = currentshipcountitems;

		// Ship item inventory 
		if(refs.ui.subpanel_shipinv.activeSelf) {
			// The slot text and bar are only rewritten when the slot counts change.
			if(shipinvfullslots != fullslots || shipinvemptyslots != freeslots) {
				refs.ui.txt_shipinv_freeslots.text = freeslots.ToString();
				refs.ui.txt_shipinv_fullslots.text = fullslots.ToString();
				// The 0.01 avoids dividing by zero with no slots. Example: 10 full and 30 free
				// gives a width of about 432*10/40.01 ≈ 108.
				refs.ui.img_shipinv_cargopercenteage.sizeDelta = new Vector2(432 * fullslots / (fullslots + freeslots + 0.01f),13);
				shipinvfullslots = fullslots;
				shipinvemptyslots = freeslots;
			}
		}
		GameObject itemimageobj = refs.ui.shipinvtemplate;
		Transform itemcontainerobj = itemimageobj.transform.parent;
		int posx = 0;
		int posy = 0;
		int lasttaborder = -1;
		// Maps a display position to an item type, so icons appear in tab order. `shipinvcache` is
		// indexed by display position, not type.
		int[] invtabtooriginalindex = datactrl.itemsorderedbytabs;
		if(refs.ui.subpanel_shipinv.activeSelf) { 
			for(int i = 0; i < shipitemcount.Length; i++) {
				CachedShipInv cache = shipinvcache[i];
				int count = shipitemcount[invtabtooriginalindex[i]];
				// Types with no units are hidden but their cached icon is kept for reuse.
				if(count == 0) {
					if(cache != null && cache.count > 0) {
						cache.go.SetActive(false);
						cache.count = 0;
					}
					continue;
				}
				// The first time a type appears, its icon is cloned from the template, and hover
				// and click handlers are bound to that item type.
				if(cache == null) {
					cache = new CachedShipInv();
					shipinvcache[i] = cache;
					GameObject item = Instantiate(itemimageobj,itemcontainerobj);
					item.SetActive(true);
					Data_Item dati = datactrl.itemiddata[invtabtooriginalindex[i]];
					Transform itemtr = item.transform;
					item.GetComponent<Image>().color = dati.color;
					Transform itemimagetr = itemtr.GetChild(0);
					itemtr.GetChild(0).GetComponent<Image>().sprite = dati.sprite1;
					Text itemtext = itemtr.GetChild(1).GetComponent<Text>();
					itemtext.text = count.ToString();
					EventTrigger trigger2 = item.AddComponent<EventTrigger>();
					// A per-iteration copy, so each handler captures its own type and not the loop
					// variable.
					int icopy = invtabtooriginalindex[i];
					canvctrl.addevent(trigger2, EventTriggerType.PointerEnter, (data) => { itemimagetr.localScale = new Vector3(1.2f,1.2f,1.2f); canvctrl.onhoverrecipe(icopy, 1); });
					canvctrl.addevent(trigger2, EventTriggerType.PointerExit, (data) => { itemimagetr.localScale = new Vector3(1f,1f,1f); });												
					canvctrl.addevent(trigger2, EventTriggerType.PointerDown, (data) => { onclickedshipinv(icopy); });												
					cache.count = count;
					cache.go = item;
					cache.taborder = dati.taborder;
					cache.tr = item.GetComponent<RectTransform>();
					cache.textcount = itemtext;
				}else{
					if(count != cache.count) {
						if(cache.count == 0) {
							cache.go.SetActive(true);
						}
						cache.textcount.text = count.ToString();
						cache.count = count;
					}
				}
				// A different thousands group in `taborder` starts a new row with a 10-pixel gap.
				// Within the same thousands group, a different hundreds group adds an 8-pixel gap.
				// Example: 1150 then 1203 share 1 but differ as 11 and 12, so 8 pixels are added.
				bool skiprow = (lasttaborder != -1 && cache.taborder/1000 != lasttaborder/1000);
				bool majorskip = !skiprow && lasttaborder != -1 && cache.taborder/100 != lasttaborder/100;
				if(majorskip) {
					posx += 8;
				}
				// Icons are 50 pixels apart, and the row wraps once `posx` passes 380.
				if(posx > 380 || skiprow) {
					posx = 0;
					posy -= 50;
					if(skiprow) { posy -= 10; }
					if(majorskip) { posx += 8; }
				}

				// The anchored position is only set when the cached position changes.
				if(cache.cachedx != posx || cache.cachedy != posy) {
					cache.cachedx = posx;
					cache.cachedy = posy;
					cache.tr.anchoredPosition = new Vector2(posx + 26,posy-26);
				}
				lasttaborder = cache.taborder;
				posx += 50;
			}
		}
		// Sizes the container to the rows used, so the scroll area fits the content.
		refs.ui.shipinvtemplate.transform.parent.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(400,-posy+55);
	}
	/// <summary>
	/// Shows the selected belt item's mesh and material, sets the crouch speed factor, drives the
	/// equip animations and updates the ammo text. Magboots state 6 hides the held item, and states
	/// 6 and 11 both play the unequip animation.
	/// </summary>
	public void updateequippeditem(bool forcereset = false, bool lockplayer = false) {
		// Reset to 1 so an empty belt slot never keeps the last item's factor.
		crouchspeedmulty = 1f;
		if(inv[1][beltselect].type == 0 || magboots == 6) {
			this.lastequipmat = "none";
			this.lastequipmesh = "none";
			lastequipitem = 0;
			refs.pl.equippedbelt.SetActive(false);
		}
		else if (inv[1][beltselect].type > 0) {
			refs.pl.equippedbelt.SetActive(true);
			Data_Item dataitem = datactrl.itemiddata[inv[1][beltselect].type];
			// An empty mesh falls back to "i_default" and an empty material to "colors".
			String mesh = (dataitem.equipmesh == null || dataitem.equipmesh.Length==0 ? "i_default" : dataitem.equipmesh);
			String materialindex = (dataitem.equipmat == null || dataitem.equipmat.Length==0 ? "colors" : dataitem.equipmat);
			crouchspeedmulty = dataitem.crouchspeedmulty;
			lastequipitem = inv[1][beltselect].type ;
			refs.pl.pdaobj.SetActive(mesh == "i_pda");
			if(mesh == "i_pda") {
				pdactrl.updatediplomacy(false);
			}
			// Mesh and material are only reassigned when they differ from the cached
			// `lastequipmesh` and `lastequipmat`.
			if(lastequipmesh != mesh) {
				refs.pl.equippedbelt.GetComponent<MeshFilter>().sharedMesh = datactrl.meshdata[mesh];
			}
			if(lastequipmat != materialindex) {
				refs.pl.equippedbelt.GetComponent<MeshRenderer>().material = datactrl.materialdata[materialindex];
			}
			// Plays the change animation when the slot or the look changed, or when forced, and
			// only while already in the equip state.
			if(forcereset || beltselect != lastequippedslot || lastequipmesh != mesh || lastequipmat != materialindex) {
				if(astateequip) {
					animator("change");
				}
			}
			lastequipmat = materialindex;
			lastequipmesh = mesh;

			lastequippedslot = beltselect;
		}else{
			refs.pl.pdaobj.SetActive(false);
		}
		if(astateequip) {
			if(inv[1][beltselect].type == 0 || magboots == 6 || magboots == 11) {
                animator("unequip");
            }
		}
		if(!astateequip && inv[1][beltselect].type > 0 && magboots != 6 && magboots != 11) {
			animator("equip");
		}	
		networkcomands("updbelt");
		if(inv[1][beltselect].type > 0) {
			Data_Item dataitem = datactrl.itemiddata[inv[1][beltselect].type];
			if(dataitem.type == "weapon") {
				// Ammo-using weapons show the slot's `other` value, and others show the infinity
				// sign.
				refs.pl.ammoindicator.text = (dataitem.weapon.requiresammo ? ((string)(inv[1][beltselect].other.ToString() ?? "")) : ("∞"));
				try{
					// Without a per-weapon text transform, a fixed default string is used. A
					// string that fails to parse only logs a warning.
					Utils.positionobj(refs.pl.ammoindicator.transform, dataitem.weapon.txttransf == null ? "0.18653;-0.03971;0.21474;32;0;0;0.002;0.0025;0.002;" : dataitem.weapon.txttransf);
				}catch(Exception e) {
					Debug.LogWarning("Incorrect format for weapon amom text position. " + e.Message);
				}
			}else {
				refs.pl.ammoindicator.text = "";
				return;
			}
		}else {
			refs.pl.ammoindicator.text = "";
		}
	}
	/// <summary>
	/// Shows a given mesh and material in hand without a belt item. Setting `lastequipitem` and
	/// `lastequippedslot` to -1 ensures the next `updateequippeditem` sees a different slot and
	/// plays the change animation.
	/// </summary>
	private void updateequippeditem_temp(String mesh, String mat) {
		String mesh2 = (mesh == null || mesh.Length==0 ? "i_default" : mesh);
		String materialindex = (mat == null || mat.Length==0 ? "colors" : mat);
		lastequipitem = -1;
		refs.pl.equippedbelt.SetActive(true);
		if(lastequipmesh != mesh2) {
			refs.pl.equippedbelt.GetComponent<MeshFilter>().sharedMesh = datactrl.meshdata[mesh2];
		}
		if(lastequipmat != materialindex) {
			refs.pl.equippedbelt.GetComponent<MeshRenderer>().material = datactrl.materialdata[materialindex];
		}

		lastequipmat = materialindex;
		lastequipmesh = mesh2;	
		if(astatezoom) {
			animator("unzoom");
		}
		if(astatepda) {
			animator("unpda");
		}
		if(astateequip) {
			animator("change");
		}else {
			animator("equip");
		}

		refs.pl.pdaobj.SetActive(mesh2 == "i_pda");
		lastequippedslot = -1;
	}
	public void removecreativeitems() { // remove dev tool items from the inventory
		foreach(String item in new String[] { "devremovetool", "devdisabletool", "devdestroygun", "devrepairgun" }) {
			if(datactrl.itemdata.ContainsKey(item)) {
				// 99999999 is used as the count to remove every unit of that tool type.
				removeitem(datactrl.itemdata[item].index, 99999999, false);
			}else {
				Debug.LogWarning("Unable to find item:" + item);
			}
		}
		countitems();
		networkcomands("updinv");
		canvctrl.updateinventory();
	}
	/// <summary>
	/// Puts an item of type `index` into the selected belt slot and returns whether it found or
	/// requested one. Without `forceswap`, a belt slot already holding the type is selected.
	/// Otherwise it swaps in a stack from inventories 1 to 3, moving the selection to an empty belt
	/// slot first when the current one is occupied.
	/// </summary>
	private bool searchitemandequip(int index, bool forceswap, bool fullstack) {
		int emptyindex = -1;
		if(!forceswap) {
			for(int i =1;i<inv[1].Length;i++) { // check for items in belt
				if(inv[1][i].type == index) {
					beltselect = i;
					if(astatezoom) {
						animator("togglezoom");
					}
					selectlastraw = null;
					canvctrl.updatebeltselect();
					updateequippeditem(false, true);
					interact.replenishfhelditemindex = index;
					return true;
				}
			}
			if(inv[1][beltselect].type != 0) {
				for(int i=1;i<inv[1].Length;i++) { // if the current selected item is not empty then lets find an empty slot
					if(inv[1][i].type == 0) {
						emptyindex = i;
						break;
					}
				}
			}
		}
		Item newbeltitem = null;
		foreach(int i in new int[] { 1,2,3}) { // check from storage (main and storage w/o tools and w/o storage)
			if(inv[i] == null) { continue; }
			// The `newbeltitem == null` condition stops the search after the first match in any
			// inventory.
			for(int j =1 ; newbeltitem == null && j<inv[i].Length;j++) {
				if(inv[i][j].type == index) {
					if(emptyindex > 0) { setbeltselect(emptyindex); } // change equipped item to an empty slot
					swap(inv[i][j], inv[1][beltselect]);
					// Refers to the slot the item was found in, which holds the former belt
					// contents after the swap.
					newbeltitem = inv[i][j];
				}
			}
		}
		// Merges other stacks of the same type into that item until none are left to merge.
		if(newbeltitem != null && newbeltitem.size > 0) { // stacking items
			foreach(int i in new int[]{1,2,3}) {
				if(inv[i] == null) { continue; }
				for(int j = 1; newbeltitem.size > 0 && j < inv[i].Length; j++) {
					if(inv[i][j] != newbeltitem && inv[i][j].type == newbeltitem.type) {
						itemstack(newbeltitem, inv[i][j]);
					}
				}
			}
		}
		// When no local copy exists, it asks the ship for one unit, or a full stack with
		// `fullstack`. The placeholder item only marks the request as made, and the "equip" action
		// handles the arrival.
		if(newbeltitem == null && accesstoshipinventory && shipitemcount[index] > 0) { // fetch item from ship inventory
			fetchitems(index, (fullstack?datactrl.itemiddata[index].stack:1), true, "equip");
			newbeltitem = new Item();
		}

		if(newbeltitem != null) {
			countitems();
			networkcomands("updinv");
			canvctrl.updateinventory();
			updateequippeditem(false, true);
			interact.replenishfhelditemindex = index;
		}
		return newbeltitem != null;
	}	
	/// <summary>
	/// Totals each item type in inventories 2 and 3 (the belt is skipped), then asks the ship how
	/// much of each it can take. `onlystack` and `onlyifpresent` are passed through to the ship's
	/// check.
	/// </summary>
	public void storeitems(bool onlystack, bool onlyifpresent) { // stores items from players inventory to the dock ship
		if(dockedidship < 0 || !gamectrl.ships.ContainsKey(dockedidship)) { return; }
		SHIP_Control ship = gamectrl.ships[dockedidship];
		if(ship.shipfaction != playerfaction) { return; }
		Dictionary<int, int> items = new Dictionary<int, int>();
		for(int i = 2; i < 4; i++) {
			if(inv[i] == null) { continue; }
			for(int j = 1; j < inv[i].Length; j++) {
				Item item = inv[i][j];
				if(item.type > 0) {
					if(items.ContainsKey(item.type)) {
						items[item.type] += item.size;
					}else {
						items.Add(item.type, item.size);
					}
				}
			}
		}
		List<SimpleItem> simpleitems = new List<SimpleItem>(items.Count); 
		foreach(KeyValuePair<int,int> item in items) {
			simpleitems.Add(new SimpleItem() { type = item.Key, size = item.Value });
		}
		// The returned array lines up with `simpleitems` by index, so each value replaces that
		// type's total in `items`.
		int[] itemstostoreremaining = ship.canstoreitems(simpleitems.ToArray(), onlystack, onlyifpresent);
		for(int i =0;i<simpleitems.Count;i++) {
			items[simpleitems[i].type] = itemstostoreremaining[i];
		}

		List<Item> itemsToStore = new List<Item>();
		for(int i = 2; i < 4; i++) {
			if(inv[i] == null) { continue; }
			for(int j = 1; j < inv[i].Length; j++) {
				Item item = inv[i][j];
				if(item.type > 0 && items.ContainsKey(item.type) && items[item.type] > 0) {
					int moved = Mathf.Min(item.size, items[item.type]);
					if(moved > 0) {
						Item newitem = new Item();
						itemsToStore.Add(newitem);
						// Splits up to the allowed amount off this stack into a new item for
						// storing, and reduces that type's remaining allowance by what actually
						// moved.
						int resultingstacked = itemstack(item, newitem, moved);
						items[newitem.type] -= resultingstacked;
					}
				}
			}
		}
		storeitems(itemsToStore.ToArray());
		countitems();
		networkcomands("updinv");
		canvctrl.updateinventory();
		gamectrl.audiomanager("select");
	}
	public void storeitems(Item[] itemstostore) {
		if(dockedidship < 0 || !gamectrl.ships.ContainsKey(dockedidship)) { return; }
		if(itemstostore == null || itemstostore.Length == 0) { return; }
		SHIP_Control ship = gamectrl.ships[dockedidship];
		if(ship.shipfaction != playerfaction) { return; }
		// The server stores directly and handles the result at once. A client sends the items to
		// the server instead.
		if(netctrl.isserver) {
			Item[][] result = ship.storeitems(itemstostore);
			onItemStoredResult(result[0], result[1]);
		}else  {
			Msg_55_InvTask msg = new Msg_55_InvTask {action = "store", inv = serializeitems(itemstostore), invlength = itemstostore.Length, shipid=ship.shipid};
			netctrl.sendtoserver(msg);
		}
	}
	/// <summary>
	/// Wraps a single type and size as a one-element request.
	/// </summary>
	private void fetchitems(int itemtype, int itemsize, bool allowpartial, string action) {
		fetchitems(new SimpleItem[] { new SimpleItem() { type = itemtype, size = itemsize } }, allowpartial, action);
	}
	/// <summary>
	/// Validates docking and faction, asks the ship what it can supply, and drops entries it cannot
	/// supply at all. Each entry's size is overwritten with the amount the ship reports, so callers
	/// should not reuse the array. `action` is carried through to `onItemFetchedResult`, or to the
	/// server message, to say what happens with the items.
	/// </summary>
	private void fetchitems(SimpleItem[] items, bool allowpartial, string action) {
		if(dockedidship < 0 || !gamectrl.ships.ContainsKey(dockedidship)) { return; } // do not fetch items if not docked
		SHIP_Control ship = gamectrl.ships[dockedidship];
		if(ship.shipfaction != playerfaction) { return; } // dont fetch stuff if ship is unfriendly
		if(items == null || items.Length == 0) { popuptext("Null requested items."); return; }
		int[] possibleitems = ship.canfetchitems(items, allowpartial);
		if(possibleitems == null) { popuptext("Not enough items."); return; }
		// A single-item request with nothing available gets its own message before any filtering.
		if(items.Length == 1 && possibleitems[0] == 0) { popuptext("Not enough items.."); return; }
		bool removeitems = false;
		for(int i =0;i<items.Length;i++) {
			items[i].size = possibleitems[i];
			if(possibleitems[i] == 0) { removeitems = true; }
		}
		if(removeitems) {
			List<SimpleItem> items2 = new List<SimpleItem>();
			for(int i =0;i<items.Length;i++) {
				if(items[i].size > 0) {
					items2.Add(items[i]);
				}
			}
			items = items2.ToArray();
			if(items.Length == 0) { popuptext("Not enough items..."); return; }
		}
		if(netctrl.isserver) {
			Item[] fetcheditems = ship.fetchitems(items, allowpartial);
			if(fetcheditems == null || fetcheditems.Length == 0) { Debug.Log("Failed to fetch items, null:" + (fetcheditems == null)); popuptext("Error, failed to get items"); return; }
			onItemFetchedResult(fetcheditems, true, action);
		}else {   
			Msg_55_InvTask msg = new Msg_55_InvTask { action = "fetch", inv = serializeitems(items), shipid = ship.shipid, postfetchaction = action, allowpartial = allowpartial};
			netctrl.sendtoserver(msg);
		}
	}
	/// <summary>
	/// Handles a store result on the server or client. Stored items are reported as one named stack
	/// or as a total. Each stored item is also passed with a negative size to `canvctrl.additem`.
	/// Items the ship could not take are given back, followed by a full inventory refresh.
	/// </summary>
	public void onItemStoredResult(Item[] stored, Item[] remaining) {
		gamectrl.audiomanager("select");
		if(stored != null && stored.Length > 0) {
			if(stored.Length == 1) {
				popuptext("<color=orange>Stored</color> " + stored[0].size.ToString() + " " + datactrl.itemiddata[stored[0].type].name + (stored[0].size > 1 ? "(s)" : "") + ".");
			}else {
				int totalcount = 0;
				foreach(Item i in stored) {
					totalcount += i.size;
				}
				popuptext("<color=orange>Stored</color> " + totalcount.ToString() + " items.");
			}
			foreach(Item i in stored) {
				canvctrl.additem(i.type, -i.size);
			}
		}
		if(remaining != null && remaining.Length > 0) {
			foreach(Item i in remaining) {
				giveitem(i, false, false);
			}
			updateequippeditem(false, false);
			countitems();
			canvctrl.updateinventory();
			networkcomands("updinv");
		}
	}
}
