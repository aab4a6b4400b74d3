/*
 * Manages the player's item slots: adding, removing and dropping items, turning inventories to and
 * from text, and acting on the item in use. Sets 1 to 3 of inv are searched by the add and remove
 * methods, set 1 is the belt with beltselect as the equipped slot, and set 4 is cargo. Each change
 * to slot contents is paired with a canvctrl.additem call that moves a running count by the same
 * amount. useitem dispatches on the item's data type string to firing, building, consuming or
 * action code. Consumption and re-equipping after a build finish in coroutines that recheck game
 * state after a delay.
 */
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class PLAYER_Control : MonoBehaviour
{
	public void removeitem(int itemtype, int itemsize, bool tryhandfirst)
	{
		// The count is lowered by the full request up front, even if fewer units are found in the
		// slots.
		canvctrl.additem(itemtype, -itemsize);
		string ammo = null;
		Data_Item item = datactrl.itemiddata[itemtype];
		if(item.type == "weapon")
		{
			ammo = item.weapon.ammo;
		}
		// The equipped belt slot is drained first. A weapon's loaded rounds are kept in other, so
		// each weapon stack removed hands those rounds back as its ammo item.
		if(inv[1][beltselect].type == itemtype)
		{
			if(ammo != null)
			{
				giveitem(ammo, inv[1][beltselect].other, false, false);
			}
			// Worked case: removing 5 when the belt slot holds 3 clears the slot and leaves
			// itemsize 2 for the search below.
			if(itemsize < inv[1][beltselect].size)
			{
				inv[1][beltselect].size -= itemsize;
				itemsize = 0;
			} else {
				itemsize -= inv[1][beltselect].size;
				clearitem(inv[1][beltselect]);
			}
		}
		int[] sets = new int[]{1,2,3};
		for(int j = 0;j<3;j++)
		{
			// Walks each set from its last slot down and stops before slot 0, so slot 0 of a set
			// is never drained.
			for(int i = inv[sets[j]].Length-1;i>0 && itemsize>0;i--)
			{
				if(inv[sets[j]][i].type == itemtype)
				{
					if(ammo != null)
					{
						giveitem(ammo, inv[sets[j]][i].other, false, false);
					}
					if(itemsize < inv[sets[j]][i].size)
					{
						inv[sets[j]][i].size -= itemsize;
						itemsize = 0;
					} else if(itemsize >= inv[sets[j]][i].size)
					{
						itemsize -= inv[sets[j]][i].size;
						clearitem(inv[sets[j]][i]);
					}
				}
			}
		}
		updateequippeditem(false, false);
	}

	public void giveitem(Item item, bool trybeltfirst, bool updateequipped)
	{
		// The count is raised by the whole stack here. If part of it is dropped, dropitem lowers
		// the count by the dropped remainder, so giving 10 with room for 7 nets +7.
		canvctrl.additem(item.type, item.size);
		if(trybeltfirst)
		{
			// A belt slot of type 0 is empty, so it can receive any item type.
			if(item.type == inv[1][beltselect].type || inv[1][beltselect].type == 0)
			{
				itemstack(item, inv[1][beltselect]);
			}
		}
		// Without trybeltfirst the backpack set 2 is filled before the belt.
		int[] order = new int[]{2,1,3};
		if(trybeltfirst)
		{
			order = new int[]{1,2,3};
		}
		// First pass: merge into stacks of the same type. The loop stops once item.size is 0, so
		// itemstack is expected to lower item.size by what it moves.
		for(int set=0;set<3;set++)
		{
			if(inv[order[set]] != null)
			{
				for(int i = 1; i < inv[order[set]].Length && item.size > 0; i++)
				{
					if(inv[order[set]][i].type == item.type)
					{
						itemstack(item, inv[order[set]][i]);
					}
				}
			}
		}
		// Second pass: only empty slots (type 0) get what is left over.
		for(int set=0;set<3;set++)
		{
			if(inv[order[set]] != null)
			{
				for(int i = 1; i < inv[order[set]].Length && item.size > 0; i++)
				{
					if(inv[order[set]][i].type == 0)
					{
						itemstack(item, inv[order[set]][i]);
					}
				}
			}
		}
		if(item.size > 0)
		{
			dropitem(item);
			popuptext("No space in backpack. Dropped something.");
		}
		if(updateequipped)
		{
			updateequippeditem(false, false);
		}
	}

	/// <summary>
	/// Looks the number up in itemiddata, then stores that entry's index as the item type.
	/// </summary>
	public void giveitem(int id, int itemsize, bool trybeltfirst, bool updateequipped)
	{
		if(!datactrl.itemiddata.ContainsKey(id))
		{
			Debug.LogWarning("Item " + id + " does not exist.");
			return;
		}
		giveitem(new Item{type = datactrl.itemiddata[id].index, size = itemsize}, trybeltfirst, updateequipped);
	}

	/// <summary>
	/// Same as the int overload but looked up by name in itemdata. The defaults refresh the
	/// equipped item and do not try the belt first.
	/// </summary>
	public void giveitem(string id, int itemsize, bool trybeltfirst = false, bool updateequipped = true)
	{
		if(!datactrl.itemdata.ContainsKey(id))
		{
			Debug.LogWarning("Item " + id + " does not exist.");
			return;
		}
		giveitem(new Item{type = datactrl.itemdata[id].index, size = itemsize}, trybeltfirst, updateequipped);
	}

	/// <summary>
	/// Passes quality on through the time field of the new Item.
	/// </summary>
	public void giveitem(string id, int itemsize, int quality, bool trybeltfirst, bool updateequipped)
	{
		if(!datactrl.itemdata.ContainsKey(id))
		{
			Debug.LogWarning("Item " + id + " does not exist.");
			return;
		}
		giveitem(new Item{type = datactrl.itemdata[id].index, size = itemsize, time = quality}, trybeltfirst, updateequipped);
	}

	/// <summary>
	/// Free capacity is summed over sets 1 to 3, skipping slot 0. A stack of the same type adds
	/// stack minus its size, and an empty slot adds a full stack. Example with stack 20: one slot
	/// at 15 plus one empty slot gives 5 + 20 = 25, so asking for 25 returns true.
	/// </summary>
	public bool cangiveitem(int itemtype, int itemsize)
	{
		int stack = datactrl.itemiddata[itemtype].stack;
		for(int set = 1; set < 4; set++)
		{
			for(int i = 1; i < inv[set].Length && itemsize > 0; i++)
			{
				if(inv[set][i].type == itemtype)
				{
					itemsize -= datactrl.itemiddata[inv[set][i].type].stack - inv[set][i].size;
				}
				else if(inv[set][i].type == 0)
				{
					itemsize -= stack;
				}
			}
		}
		if(itemsize <= 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Same capacity sum with no early stop, returning the total room for this type.
	/// </summary>
	public int cangiveitem(int itemtype)
	{
		int stack = datactrl.itemiddata[itemtype].stack;
		int size = 0;
		for(int set = 1; set < 4; set++)
		{
			for(int i = 1; i < inv[set].Length; i++)
			{
				if(inv[set][i].type == itemtype)
				{
					size += datactrl.itemiddata[inv[set][i].type].stack - inv[set][i].size;
				}
				else if(inv[set][i].type == 0)
				{
					size += stack;
				}
			}
		}
		return size;
	}

	public void dropitem(Item item)
	{
		if(item.size > 0)
		{
			// A jitter of up to 0.05 on each axis keeps items dropped in a row from spawning at
			// the same point.
			float offsetx = UnityEngine.Random.Range(-0.05f,0.05f);
			float offsety = UnityEngine.Random.Range(-0.05f,0.05f);
			float offsetz = UnityEngine.Random.Range(-0.05f,0.05f);
			int d = gamectrl.getitemdockedid(dockedidship, dockedidvehicle);
			// The drop point is 0.2 below the body's up axis and 0.2 in front of the head. It is
			// turned into a position local to whatever the player is docked to.
			Vec3 pos = gamectrl.getitemlocalpos(d, new Vec3((refs.pl.head.position - transf.up * 0.2f + refs.pl.head.forward * 0.2f)));
			gamectrl.spawnitem(-1, item, pos + new Vec3(offsetx, offsety, offsetz), false, d, true);
			canvctrl.additem(item.type, -item.size);
			// Empties the passed Item in place, so a dropped inventory slot is left empty.
			clearitem(item);
		}
	}

	private void clearitem(Item item)
	{
		item.type = 0;
		item.size = 0;
		item.other = 0; item.param = 0; item.time = 0;
	}

	/// <summary>
	/// Writes type!size pairs with no slot index, skipping null and empty entries. Types 4 and 7
	/// with sizes 1 and 2 become "4!1!7!2".
	/// </summary>
	public static string serializeitems(SimpleItem[] items)
	{
		if(items == null || items.Length == 0)
		{
			return "";
		}
		List<int> parts = new List<int>(items.Length * 2);
		for(int i = 0; i < items.Length; i++)
		{
			SimpleItem item = items[i];
			if(item != null && item.type != 0)
			{
				parts.Add(item.type);
				parts.Add(item.size);
			}
		}
		return string.Join("!", parts);
	}

	public static SimpleItem[] deserializeitems(string inv, string error)
	{
		string[] split = inv.Split('!');
		// Integer division drops a trailing unpaired value. An empty string splits into one part,
		// which gives an empty array. A field that is not a number makes int.Parse throw.
		SimpleItem[] items = new SimpleItem[split.Length / 2];
		for(int i = 0; i < items.Length; i++)
		{
			items[i] = new SimpleItem { type = int.Parse(split[i * 2]), size = int.Parse(split[i * 2 + 1]) };
		}
		return items;
	}

	/// <summary>
	/// Each filled slot becomes "slot,type,size" plus optional other, param and time fields, joined
	/// by "!". Trailing zero fields are left off, but a later non-zero field forces the earlier
	/// ones to be written. For example, slot 3, type 12, size 1 with only time 5 gives
	/// "3,12,1,0,0,5".
	/// </summary>
	public static string serializeitems(Item[] array)
	{
		if(array == null || array.Length == 0)
		{
			return "";
		}
		List<string> parts = new List<string>();
		for(int i = 0; i < array.Length; i++)
		{
			if(array[i] != null && array[i].type > 0)
			{
				string timeStr = "";
				if(array[i].time != 0)
				{
					timeStr = "," + array[i].other + "," + array[i].param + "," + array[i].time;
				}
				else if(array[i].param != 0)
				{
					timeStr = "," + array[i].other + "," + array[i].param;
				}
				else if(array[i].other != 0)
				{
					timeStr = "," + array[i].other;
				}
				parts.Add(i + "," + array[i].type + "," + array[i].size + timeStr);
			}
		}
		return string.Join("!", parts);
	}

	public static Item[] deserializeitems(string inv, int size, string error = "")
	{
		string[] parts = inv.Split('!');
		// The array has size+1 slots, so valid slot indexes run from 0 to size. Every slot starts
		// as an empty Item, so slots not named in the text stay empty and never null.
		Item[] invset = new Item[size + 1];
		for(int i = 0; i < invset.Length; i++)
		{
			invset[i] = new Item();
		}
		for(int i = 0; i < parts.Length; i++)
		{
			string[] item = parts[i].Split(',');
			// Parts with fewer than 3 fields, such as the single empty part from an empty string,
			// are skipped without a message.
			if(item.Length >= 3)
			{
				int index = int.Parse(item[0]);
				if(index > -1 && index < invset.Length)
				{
					invset[index] = new Item{type = int.Parse(item[1]), size = int.Parse(item[2]), other = item.Length > 3 ? int.Parse(item[3]) : 0, param = item.Length > 4 ? int.Parse(item[4]) : 0, time = item.Length > 5 ? int.Parse(item[5]) : 0};
				} else {
					Debug.LogWarning("Deserializaed item is out of bounds:" + index + "/" + size + ":" + error);
				}
			}
		}
		return invset;
	}

	public void useitem(string type)
	{
		// Any use cancels an active zoom while aim is held, even when the player is blocked.
		if(astatezoom && key.aim)
		{
			animator("togglezoom");
			key.aim = false;
		}
		if(playerblock)
		{
			return;
		}
		if(type == "inv")
		{
			// A type or slot of 0 means no inventory slot is selected.
			if(cinvtype == 0 || cinv == 0)
			{
				return;
			}
			if(cinvtype == 4 && inv[4] == null)
			{
				Debug.LogWarning("Trying to access cargo but reference is null.");
				return;
			}
			int itemtype = inv[cinvtype][cinv].type;
			Data_Item itemdata = datactrl.itemiddata[itemtype];
			if(interact.isinteracting && itemtype > 0)
			{
				if(itemdata.type == "consumable")
				{
					_useitem_consume(itemdata, cinvtype, cinv);
					return;
				}
				if(itemdata.type.StartsWith("action:"))
				{
					if(key.usedown)
					{
						_useitem_action(itemdata, 1, beltselect);
						return;
					}
				} else if(itemdata.type == "tool" || itemdata.type == "pda" || itemdata.type == "weapon" || itemdata.type == "build" || itemdata.type == "item" || itemdata.type == "projectile" || itemdata.type == "melee")
				{
					if(beltselect == 0)
					{
						setbeltselect(1);
					}
					if(astatezoom)
					{
						animator("togglezoom");
					}
					// Items crossing between cargo and the belt are taken off and put on the
					// running count. Swaps among sets 1 to 3 leave it unchanged.
					if(cinvtype == 4)
					{
						if(inv[1][beltselect].type > 0)
						{
							canvctrl.additem(inv[1][beltselect].type, -inv[1][beltselect].size);
						}
						canvctrl.additem(inv[4][cinv].type, inv[4][cinv].size);
					}
					// Equipping is a swap, so whatever was on the belt goes into the selected
					// slot.
					swap(inv[1][beltselect], inv[cinvtype][cinv]);
					updateequippeditem(false, true);
					StartCoroutine(blockplayer(0.5f, true));
					countitems();
					canvctrl.updateinventory();
					networkcomands("updinv");
					return;
				}
			}
		} else if(type == "belt")
		{
			Item item = inv[1][beltselect];
			Data_Item itemdata = datactrl.itemiddata[item.type];
			if(!interact.isinteracting && interact.type != 2 && item.type > 0)
			{
				if(itemdata.type == "consumable")
				{
					if(key.usedown)
					{
						_useitem_consume(itemdata, 1, beltselect);
						return;
					}
				}
				else if(itemdata.type.StartsWith("action:"))
				{
					if(key.usedown)
					{
						_useitem_action(itemdata, 1, beltselect);
						return;
					}
				}
				else if(itemdata.type == "pda")
				{
					if(key.usedown)
					{
						animator("pda");
						keyupdate("startpda");
						gamectrl.checkmission("usetoolweapon", item.type, 1, "", new Vec3(transf.position));
						return;
					}
				} else if(itemdata.type == "weapon" || itemdata.type == "melee")
				{
					Data_Item_Weapon weap = itemdata.weapon;
					if(weap.aimzoom != 0 && !astatezoom && key.aim)
					{
						// A positive aimzoom is used as the FOV directly. A negative one is an
						// offset from 60 + p1*10; for example, aimzoom -20 with p1 2 gives 60.
						targetfov = weap.aimzoom > 0 ? weap.aimzoom : 60 + datactrl.appsettings.p1 * 10 + weap.aimzoom;
						animator(weap.aimanim == null || weap.aimanim.Length == 0 ? "zoom" : weap.aimanim);
					}
					// A non-automatic weapon fires only on the press. An automatic one fires while
					// held, but only when playerblockfire is clear.
					if((key.usedown && !weap.automated) || ((key.usedown || key.use) && (weap.automated && !playerblockfire)))
					{
						// An empty weapon reloads only on a fresh press, so holding the trigger
						// does not trigger reloads over and over.
						if(item.other < 1 && weap.requiresammo)
						{
							if(key.usedown)
							{
								reloadweapon();
								return;
							}
						} else if(item.other > 0 || !weap.requiresammo)
						{
							if(weap.requiresammo)
							{
								item.other--;
								refs.pl.ammoindicator.text = item.other.ToString();
							}
							Data_Item ammodata = datactrl.itemdata[weap.ammo];
							int fragments = ammodata.projectile.fragments;
							bool ignoreaimzoom = ammodata.projectile.ignoreaimzoom;
							// Rolled once per shot and shared by all fragments. Random.Range with
							// int bounds returns 0 to 99, so a value of 30 bounces on rolls 0 to
							// 29, a 30% chance.
							bool bounceshields = ammodata.projectile.shieldbouncechange > UnityEngine.Random.Range(0,100);
							for(int i = 0; i < fragments; i++)
							{
								float rx = UnityEngine.Random.Range(-weap.spread,weap.spread);
								float ry = UnityEngine.Random.Range(-weap.spread,weap.spread);
								// Zoom cuts the spread to 20% unless the ammo ignores aim zoom.
								float aimzoommod = astatezoom && !ignoreaimzoom ? 0.2f : 1f;
								Vec3 bulletrot = new Vec3((refs.pl.head.rotation * Quaternion.Euler(rx*aimzoommod, ry*aimzoommod, 0)).eulerAngles);
								Vec3 bulletpos = new Vec3(refs.pl.head.position + refs.pl.head.forward * 0.05f);
								Vec3 initvelo = new Vec3();
								// Projectiles inherit the velocity of the moving body under the
								// player. A vehicle's docking ship overrides the ship value, and
								// the player's own rigidbody is used only when not in a vehicle.
								if(dockedidship > -1)
								{
									Rigidbody sh = gamectrl.ships[dockedidship].rb;
									if(!sh.IsSleeping())
									{
										initvelo = new Vec3(sh.linearVelocity);
									}
								}
								if(dockedidvehicle > -1)
								{
									int di = gamectrl.vehicles[dockedidvehicle].dockedid;
									if(di > -1)
									{
										Rigidbody sh = gamectrl.ships[di].rb;
										if(!sh.IsSleeping())
										{
											initvelo = new Vec3(sh.linearVelocity);
										}
									}
								} else if(!localrb.IsSleeping())
								{
									initvelo = new Vec3(localrb.linearVelocity);
								}
								ProjData data = new ProjData {
									bounceshields = bounceshields,
									faction = playerfaction,
									initvelo = initvelo,
									spawnedbyplayer = true,
									multy1 = weap.multiplier,
									playerid = datactrl.playerinfo.playerid,
									pos = bulletpos,
									rot = bulletrot,
									type = ammodata.index,
								};
								gamectrl.spawnprojectile(data, -1, true);
							}
							if(itemdata.type == "weapon")
							{
								animator(itemdata.weapon.animfire == null || itemdata.weapon.animfire.Length == 0 ? "fire" : itemdata.weapon.animfire);
							} else if(itemdata.type == "melee")
							{
								animator("dash");
							}
							// Sets the gap between shots; a firerate of 4 gives 0.25 s.
							StartCoroutine(blockplayerfire(1f / weap.firerate));
							if(netctrl.cansend)
							{
								networkcomands("fire");
							}
							gamectrl.checkmission("usetoolweapon", item.type, 1, "", new Vec3(transf.position));
							if(weap.sound.Length > 0)
							{
								gamectrl.audiomanager(weap.sound);
							}
							if(weap.backrecoil > 0.01f || weap.backrecoil < -0.01f)
							{
								localrb.AddForce(-refs.pl.head.forward * weap.backrecoil * 1000);
							}
							// Zooming divides recoil by 5.
							float vrecoil = weap.vrecoil / (astatezoom ? 5 : 1);
							float hrecoil = weap.hrecoil / (astatezoom ? 5 : 1);
							// In magboots states 1, 2 and 8, pitch is applied to the head and yaw
							// to the body. In states 0 and 9, both go to the body. Any other state
							// gets no recoil rotation.
							if(magboots == 1 || magboots == 2 || magboots == 8)
							{
								refs.pl.head.transform.Rotate(-vrecoil,0,0);
								transf.Rotate(0,hrecoil,0);
							} else if(magboots == 0 || magboots == 9)
							{
								transf.Rotate(-vrecoil,hrecoil,0);
							}
							if(!issyncinginv)
							{
								StartCoroutine(delaysaveinventory());
							}
							// Gives the item once, on the shot that empties the magazine.
							if(weap.requiresammo && item.other == 0 && itemdata.weapon.givebackwhenempty != null)
							{
								giveitem(itemdata.weapon.givebackwhenempty, 1, false, true);
							}
						} else if(key.usedown)
						{
							gamectrl.audiomanager("noammo");
							animator("inspect");
						}
					}
				} else if(itemdata.type == "tool")
				{
					Data_Item_Tool[] tools = itemdata.tools;
					usetool(tools);
					return;
				} else if(itemdata.type == "build")
				{
					if(key.usedown && isbuilding && !interact.isinteracting && !(magboots > 4 && magboots < 7) && canplace && buildobject != null)
					{
						// The preview's local position is truncated to whole block coordinates.
						// Rotation steps are multiplied by 90 to get degrees.
						Vector3 bcoords = buildobject.transform.localPosition;
                        int itemtype = inv[1][beltselect].type;
						Data_Block block = datactrl.blockdata[datactrl.itemiddata[itemtype].build.buildblock];
						SHIP_Control ship = gamectrl.ships[buildshipid];
						if(ship == null)
						{
							Debug.LogWarning("UNABLE TO BUILD BLOCK (is ship='" + select.name + "' ??)");
							return;
						}
						string output = ship.spawncube(block.index, 100, (int)bcoords.x, (int)bcoords.y, (int)bcoords.z, cbuildrotx*90, cbuildroty*90, cbuildrotz*90, true);
						if(output == "ok")
						{
							gamectrl.checkmission("build", block.index, 1, "", new Vec3(transf.position));
							// The reputation change scales with the block's max hp, at four times
							// maxhp.
							gamectrl.reputationloss(block.maxhp * 4, playerfaction, ship.shipfaction, true);
							selectlastraw = null;
							interact.blockid = 0;
							select = null;
							gamectrl.audiomanager("build");
							animator("build");
							// In debug mode a placement uses no item.
							if(!showdebug)
							{
								canvctrl.additem(itemdata.index, -1);
								inv[1][beltselect].size -= 1;
								if(inv[1][beltselect].size < 1)
								{
									clearitem(inv[1][beltselect]);
									if(astateequip)
									{
										animator("unequip");
									}
									updateequippeditem(false, true);
								}
								countitems();
								networkcomands("updinv");
								canvctrl.updateinventory();
							}
							// Tries to put another of the same block back on the belt with the
							// same rotation.
							StartCoroutine(_reequipafterbuild(itemtype, cbuildrotx, cbuildroty, cbuildrotz, false));
						} else {
							gamectrl.audiomanager("discard");
							popuptext(output);
						}
					}
				} else if(itemdata.type == "item" || itemdata.type == "projectile")
				{
					if(key.usedown)
					{
						animator("inspect");
					}
				}
			}
		}
	}

	private IEnumerator _reequipafterbuild(int blocktype, int x, int y, int z, bool instant)
	{
		if(!instant)
		{
			yield return new WaitForSeconds(0.05f);
		}
		// Any step can end the coroutine early: the game stage falls below Sandbox, the belt slot
		// has been filled during the wait, or no block of this type is left in own or reachable
		// ship inventory.
		if(netctrl.gamestage < GameStage.Sandbox)
		{
			yield break;
		}
		if(inv[1][beltselect].type > 0)
		{
			yield break;
		}
		if(itemcount[blocktype] + (accesstoshipinventory ? shipitemcount[blocktype] : 0) < 1)
		{
			yield break;
		}
		// A block in the player's own sets is swapped onto the belt, first match in set order.
		// Otherwise the request goes through fetchitems.
		if(itemcount[blocktype] > 0)
		{
			for(int set = 1; set < 4; set++)
			{
				if(inv[set] != null)
				{
					for(int i = 0; i < inv[set].Length; i++)
					{
						Item item = inv[set][i];
						if(item.type == blocktype)
						{
							swap(inv[1][beltselect], item);
							updateequippeditem(true, false);
							countitems();
							networkcomands("updinv");
							canvctrl.updateinventory();
							// The rotation values are written only after this one-frame yield that
							// follows the swap and equip update.
							yield return new WaitForSeconds(0f);
							cbuildrotx = x;
							cbuildroty = y;
							cbuildrotz = z;
							yield break;
						}
					}
				}
			}
		}
		// The tag carries the rotation as "equipbuild;x;y;z" for whatever handles the fetch.
		fetchitems(blocktype, 1, true, "equipbuild;" + x + ";" + y + ";" + z);
	}

	void _useitem_consume(Data_Item itemdata, int inventoryset, int inventoryslot)
	{
		Data_Item_Consumable cons = itemdata.consumable;
		// Food and water are refused while the suit is on. Oxygen is refused while it is off.
		if(cons.type == "food" || cons.type == "water")
		{
			if(suiton)
			{
				popuptext("Remove suit first.");
				return;
			}
		}
		if(cons.type == "health" && playerhealth > 99.5f && cons.health > -0.01f)
		{
			popuptext("Not injured.");
			return;
		}
		// Food uses a scale that tops out at 2599, while the other needs cap at 99.5.
		if(cons.type == "food" && playerfood > 2599f)
		{
			popuptext("Not hungry.");
			return;
		}
		if(cons.type == "water" && playerwater > 99.5f)
		{
			popuptext("Not thirsty.");
			return;
		}
		if(cons.type == "sleep" && playersleep > 99.5f)
		{
			popuptext("Not tyred.");
			return;
		}
		if(cons.type == "toilet" && playertoilet > 99.5f)
		{
			popuptext("No toilet needs.");
			return;
		}
		if(cons.type == "morale" && playermorale > 99.5f)
		{
			popuptext("Morale at max already.");
			return;
		}
		if(cons.type == "oxygen" && !suiton)
		{
			popuptext("Not wearing a suit.");
			return;
		}
		if(cons.type == "oxygen" && playersuitoxygen > (maxsuito2-0.5f))
		{
			popuptext("Oxygen reserves at max already.");
			return;
		}
		// The player is blocked for 2.05 s, just under the 2.1 s wait before the effect lands.
		StartCoroutine(blockplayer(2.05f, true));
		// Consuming from a slot other than the equipped one shows the item's mesh temporarily.
		if(inventoryset != 1 || inventoryslot != beltselect)
		{
			updateequippeditem_temp(itemdata.equipmesh, itemdata.equipmat);
		}
		animator("eat");
		networkcomands("use");
		if(cons.sound.Length > 0)
		{
			gamectrl.audiomanager(cons.sound);
		}
		StartCoroutine(_useitem_consume_result(itemdata, inventoryset, inventoryslot));
	}

	void _useitem_action(Data_Item itemdata, int inventoryset, int inventoryslot)
	{
		// The part after the colon picks the action. Only teleportback is handled; other subtypes
		// do nothing.
		string[] subtype = itemdata.type.Split(':');
		if(subtype[1] == "teleportback")
		{
			if(playerblock)
			{
				return;
			}
			if(localrb.linearVelocity.magnitude > 0.1f)
			{
				popuptext("Can't teleport while moving.");
				return;
			}
			if(gamectrl.ships.ContainsKey(dockedidship))
			{
				if(gamectrl.ships[dockedidship].rb.linearVelocity.magnitude > 0.1f || gamectrl.ships[dockedidship].rb.angularVelocity.magnitude > 0.1f)
				{
					popuptext("Can't teleport from moving ship.");
					return;
				}
			}
			// The first own-faction ship that is stationary, within 350 units and has an entry in
			// scripts[93] is used. pressButton is called on that entry and the search stops.
			foreach(SHIP_Control sh in gamectrl.ships.Values)
			{
				if(sh.shipfaction == playerfaction)
				{
					if(sh.rb.linearVelocity.magnitude <= 0.01f && sh.rb.angularVelocity.magnitude <= 0.01f)
					{
						if((sh.transf.position - transf.position).magnitude <= 350)
						{
							Dictionary<int, IComp> scr = sh.scripts[93];
							if(scr.Count > 0)
							{
								scr.GetFirst().pressButton(30, 0, 0, false, false);
								StartCoroutine(blockplayer(1f, false));
								return;
							}
						}
					}
				}
			}
			popuptext("No stationary owned ships with teleporters in range.");
		}
	}

	IEnumerator _useitem_consume_result(Data_Item itemdata, int inventoryset, int inventoryslot)
	{
		// Save name and seed hash are captured so the effect is skipped if a different universe is
		// loaded during the wait.
		string beforeconsumme = gamectrl.univ.savename + " " + gamectrl.univ.seedhash;
        Data_Item_Consumable cons = itemdata.consumable;
		// The unit is taken out and the count lowered before the wait. A skipped effect therefore
		// does not restore it.
		itemstack(inv[inventoryset][inventoryslot], new Item(), "one");
		canvctrl.additem(itemdata.index, -1);
		gamectrl.checkmission("consume", itemdata.index, 1, "", new Vec3(transf.position));
		yield return new WaitForSeconds(2.1f);
		if(netctrl.gamestage < GameStage.Sandbox || gamectrl.univ.savename + " " + gamectrl.univ.seedhash != beforeconsumme)
		{
			yield break;
		}
		// give back items
		if(cons.giveitems != null)
		{
			for(int i = 0; i < cons.giveitems.Length; i++)
			{
				// Returned items try the belt first only when the consumed item came from the
				// belt.
				giveitem(cons.giveitems[i], 1, inventoryset == 1, false);
			}
		}
		updateequippeditem(true, true);
		countitems();
		canvctrl.updateinventory();
		networkcomands("updinv");
		// Stats are added with no clamping here, so a value can end up above the thresholds
		// checked before use.
		playerhealth += (float)cons.health;
		playerfood += (float)cons.food;
		playerwater += (float)cons.water;
		playersleep += (float)cons.sleep;
		playertoilet += (float)cons.toilet;
		playermorale += (float)cons.morale;
		playersuitoxygen += (float)cons.oxygen;
	}
}
