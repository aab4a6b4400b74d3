/*
 * Runs a ship's resource grids (power and fluids) on the server and mirrors them on clients. Each
 * grid holds generation, consumption, stored amount, capacity and fill time. calculateupkeep
 * rebuilds rates and capacity from installed blocks and system states, and consumepower advances
 * storage by one step and recharges shields. Both first snapshot every grid into a flat array of
 * five longs per grid. powerchages then diffs the grids against that snapshot, turns the
 * differences into an "identifier|code" string, replays it locally through consumepowerupdater and
 * packs it for clients. Clients apply the package in consumepowerreceivedclient, and
 * calculatepowerstring builds the sorted per-block breakdown lists shown in the UI.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class SHIP_Control : MonoBehaviour
{
	/// <summary>
	/// Returns null on a client, before shipwasloaded1 is set, or when no grid changed during the
	/// step; otherwise it returns the packed grid state for the caller to distribute.
	/// </summary>
	public ShStatsSerialized consumepower()
	{
		ShStatsSerialized shStatsSerializeds;
		if (!this.netctrl.isserver)
		{
			return null;
		}
		if (!this.shipwasloaded1)
		{
			return null;
		}
		// The snapshot holds five longs per grididdata entry, in the order gen, cons, stored,
		// maxstore, filltime, at index i*5+k. powerchages and consumepowerreceivedclient read this
		// same layout, so the order must stay identical everywhere.
		long[] prevvals = new long[this.datactrl.grididdata.Count * 5];
		for (int i = 0; i < this.datactrl.grididdata.Count; i++)
		{
			Grid grid = this.gridid[this.datactrl.grididdata[i].id];
			prevvals[i * 5] = grid.gen;
			prevvals[i * 5 + 1] = grid.cons;
			prevvals[i * 5 + 2] = grid.stored;
			prevvals[i * 5 + 3] = grid.maxstore;
			prevvals[i * 5 + 4] = grid.filltime;
		}
		// This loop walks the whole gridid array, not only the entries listed in grididdata.
		Grid[] grids = this.gridid;
		for (int j = 0; j < grids.Length; j++)
		{
			Grid currentgrid = grids[j];
			// Net change per step is gen - cons - tempconsume, clamped to [0, maxstore]. Example:
			// stored 100, gen 10, cons 30, tempconsume 5 gives 75.
			currentgrid.stored = currentgrid.stored + (currentgrid.gen - currentgrid.cons - currentgrid.tempconsume);
			if (currentgrid.stored > currentgrid.maxstore)
			{
				currentgrid.stored = currentgrid.maxstore;
			}
			if (currentgrid.stored < (long)0)
			{
				currentgrid.stored = (long)0;
			}
			// tempconsume is a one-step extra drain; it is cleared after being applied so it is
			// charged only once.
			currentgrid.tempconsume = (long)0;
			if (currentgrid.gen == currentgrid.cons)
			{
				currentgrid.filltime = 0;
			}
			else
			{
				// With a surplus this gives the steps until full, (maxstore - stored)/(gen -
				// cons); with a deficit it gives stored/(gen - cons), which is negative, so the
				// sign shows draining. Example: stored 60, max 100, gen 15, cons 5 gives 40/10 =
				// 4; with gen 5, cons 15 it gives 60/-10 = -6. Integer division truncates.
				currentgrid.filltime = (currentgrid.gen <= currentgrid.cons ? currentgrid.stored : currentgrid.maxstore - currentgrid.stored) / (currentgrid.gen - currentgrid.cons);
			}
			long balance = currentgrid.stored + currentgrid.gen - currentgrid.cons;
			// A grid is on when stored + gen - cons is positive, or exactly zero while gen is
			// positive. So a grid with gen 0, cons 0 and stored 0 counts as off, and an off grid
			// loses all its storage.
			currentgrid.on = (balance > (long)0 || balance == (long)0 && currentgrid.gen > (long)0 ? true : false);
			if (!currentgrid.on)
			{
				currentgrid.stored = (long)0;
			}
		}
		// Shield recharge runs only while systemstats[6,54] is 1. The charge is twice the
		// "shields" group count, doubled again above 12. Example: 5 gives 10; 7 gives 14 and then
		// 28.
		if (this.systemstats[6, 54] == 1)
		{
			bool shieldcharged = false;
			bool shieldwasempty = false;
			int item = this.groups["shields"] * 2;
			if (item > 12)
			{
				item = item * 2;
			}
			// Picks the lowest of slots 1..6 that is still below maxshipshields1, keeping the
			// first slot on ties. If no slot is below the maximum, minshieldid stays 1 and the
			// check below fails, so nothing is charged.
			int minshield = 2147483647;
			int minshieldid = 1;
			for (int k = 1; k <= 6; k++)
			{
				if (this.shipshields[k] < this.maxshipshields1 && this.shipshields[k] < minshield)
				{
					minshield = this.shipshields[k];
					minshieldid = k;
				}
			}
			// Only the single weakest slot gains charge this step, and it is clamped to the
			// maximum.
			if (this.shipshields[minshieldid] < this.maxshipshields1)
			{
				if (this.shipshields[minshieldid] == 0)
				{
					shieldwasempty = true;
				}
				int[] numArray = this.shipshields;
				int shieldindex = minshieldid;
				numArray[shieldindex] = numArray[shieldindex] + item;
				if (this.shipshields[minshieldid] > this.maxshipshields1)
				{
					this.shipshields[minshieldid] = this.maxshipshields1;
				}
				shieldcharged = true;
			}
			// A slot that was at 0 before charging goes through c_tact_shield; otherwise listeners
			// are notified and shields are synced.
			if (shieldwasempty)
			{
				this.c_tact_shield();
			}
			else if (shieldcharged)
			{
				SHIP_Control.voidDelegate voidDelegate = this.onShieldsChanged;
				if (voidDelegate != null)
				{
					voidDelegate();
				}
				this.syncshieldsmp();
			}
		}
		// returnchanges is true, so a package is built whenever any grid differs from the
		// snapshot.
		ShStatsSerialized statchanges = this.powerchages(prevvals, true);
		shStatsSerializeds = statchanges;
		return shStatsSerializeds;
	}

	/// <summary>
	/// Reads the string as pairs of fields: grid identifier, then change code. As produced by
	/// powerchages, 1 means gen/cons changed, 2 stored/maxstore, 3 the positive-balance flag
	/// flipped, and 4 filltime. The method runs on both server and client, so every UI refresh and
	/// system re-check hangs off these codes.
	/// </summary>
	private void consumepowerupdater(string types)
	{
		string[] strArrays = types.Split('|', StringSplitOptions.None);
		// Several grids can report code 1 in one string; this flag limits calculatepowerstring to
		// one run per call.
		bool powerstringdone = false;
		for (int i = 0; i < strArrays.Length; i = i + 2)
		{
			string gridkey = strArrays[i];
			string changecode = strArrays[i + 1];
			// Fixed identifiers map to fixed gridid slots: aux 0, main 1, pl 2, water 3, o2 4, h2
			// 5, n2 6, nfuel 7, ammo33 8, ammorocket 9, ammocone 10, xe 11. Any other identifier
			// is looked up through datactrl.griddata.
			if (gridkey == "aux")
			{
				Grid item = this.gridid[0];
				if (changecode == "3")
				{
					item.triggerToggle();
				}
				if (changecode == "1")
				{
					item.triggerGenCons();
				}
				if (changecode == "2")
				{
					item.triggerStored();
				}
				if (changecode == "2")
				{
					item.triggerChangedProc();
				}
				if (changecode == "4")
				{
					item.triggerFill();
				}
				if (changecode == "1")
				{
					this.cockpitupdate("upddispstatpow");
					if (!powerstringdone)
					{
						this.calculatepowerstring();
						powerstringdone = true;
					}
				}
				else if (changecode != "2" && changecode == "3")
				{
					SHIP_Control sHIPControl = this;
					sHIPControl.c_engi_bst();
					sHIPControl.c_engi_rcs();
					sHIPControl.weapupdate("check1");
					sHIPControl.weapupdate("check2");
					sHIPControl.weapupdate("check3");
					sHIPControl.weapupdate("check4");
					sHIPControl.weapupdate("check5");
					sHIPControl.c_ele_bat();
					sHIPControl.c_ele_solar();
					sHIPControl.c_ele_generators();
					sHIPControl.c_ele_electrolyzer();
					sHIPControl.c_ele_fuelcells();
					sHIPControl.c_ele_transformers();
					sHIPControl.c_ele_reactor();
					sHIPControl.c_ele_turbine();
					sHIPControl.c_ctrl_singularity();
					sHIPControl.c_ctrl_fusion();
					sHIPControl.c_ctrl_mframe();
					if (!this.gridid[0].on)
					{
						for (int j = 50; j < 90; j++)
						{
							this.systemstats[7, j] = 0;
						}
						SHIP_Control.intDelegate intDelegate = this.onButtonsChangedCommand;
						if (intDelegate != null)
						{
							intDelegate(7);
						}
						// Each code is page*100 + index, so 540 reads systemstats[5,40] and passes
						// 40 to consolectrlpanel.
						int[] numArray = new int[] { 540, 543, 558, 545, 547, 549 };
						for (int k = 0; k < numArray.Length; k++)
						{
							int sysid = numArray[k];
							if (this.systemstats[sysid / 100, sysid % 100] == 1)
							{
								this.consolectrlpanel(sysid % 100);
							}
						}
					}
				}
			}
			else if (gridkey == "main")
			{
				Grid grid = this.gridid[1];
				if (changecode == "1")
				{
					grid.triggerGenCons();
				}
				if (changecode == "2")
				{
					grid.triggerStored();
				}
				if (changecode == "2")
				{
					grid.triggerChangedProc();
				}
				if (changecode == "3")
				{
					grid.triggerToggle();
				}
				if (changecode == "4")
				{
					grid.triggerFill();
				}
				if (changecode == "1")
				{
					this.cockpitupdate("upddispstatpow");
					if (!powerstringdone)
					{
						this.calculatepowerstring();
						powerstringdone = true;
					}
				}
				else if (changecode == "3")
				{
					this.engiupdate("check3");
					this.engiupdate("check4");
					this.weapupdate("check3");
					this.weapupdate("check4");
					this.c_ctrl_fusion();
					this.c_tact_shield();
					// The state of systemstats[4,89] is captured before the transformer checks
					// run, and upkeep is recalculated only if it was set at that moment.
					bool sys = this.systemstats[4, 89] == 1;
					this.c_ele_transformers();
					this.c_ele_transformers();
					if (sys)
					{
						this.calculateupkeep();
					}
					this.calculatethrust();
				}
			}
			else if (gridkey == "pl")
			{
				Grid plasmagrid = this.gridid[2];
				if (changecode == "1")
				{
					plasmagrid.triggerGenCons();
				}
				if (changecode == "2")
				{
					plasmagrid.triggerStored();
				}
				if (changecode == "2")
				{
					plasmagrid.triggerChangedProc();
				}
				if (changecode == "4")
				{
					plasmagrid.triggerFill();
				}
				if (changecode == "1")
				{
					this.cockpitupdate("upddispstatpow");
					if (!powerstringdone)
					{
						this.calculatepowerstring();
						powerstringdone = true;
					}
				}
				else if (changecode == "2")
				{
					this.cockpitupdate("upddispweap");
				}
				else if (changecode == "3")
				{
					// The plasma-consumer states are read before c_engi_bst and c_ele_turbine run;
					// upkeep is recalculated only if one of them was set before the re-check.
					bool plconsumeron = (this.systemstats[1, 75] == 1 || this.systemstats[3, 54] == 1);
					this.c_engi_bst();
					this.c_ele_turbine();
					if (plconsumeron)
					{
						this.calculateupkeep();
					}
					this.weapupdate("check4");
					this.c_tact_shield();
				}
			}
			else if (gridkey == "nfuel")
			{
				// For nfuel, the reactor re-check and optional upkeep run before the grid's own
				// triggers fire.
				if (changecode == "3")
				{
					bool reactoron = this.systemstats[1, 53] == 1;
					this.c_ele_reactor();
					if (reactoron)
					{
						this.calculateupkeep();
					}
				}
				Grid nfuelgrid = this.gridid[7];
				if (changecode == "1")
				{
					nfuelgrid.triggerGenCons();
				}
				if (changecode == "2")
				{
					nfuelgrid.triggerStored();
				}
				if (changecode == "2")
				{
					nfuelgrid.triggerChangedProc();
				}
				if (changecode == "3")
				{
					nfuelgrid.triggerToggle();
				}
				if (changecode == "4")
				{
					nfuelgrid.triggerFill();
				}
			}
			else if (gridkey == "ammo33")
			{
				Grid ammo33grid = this.gridid[8];
				if (changecode == "2")
				{
					this.cockpitupdate("upddispweap");
					this.gridid[8].triggerStored();
				}
				if (changecode == "2")
				{
					ammo33grid.triggerChangedProc();
				}
			}
			else if (gridkey == "ammorocket")
			{
				Grid rocketgrid = this.gridid[9];
				if (changecode == "2")
				{
					this.cockpitupdate("upddispweap");
					this.gridid[9].triggerStored();
				}
				if (changecode == "2")
				{
					rocketgrid.triggerChangedProc();
				}
			}
			else if (gridkey == "ammocone")
			{
				Grid conegrid = this.gridid[10];
				if (changecode == "2")
				{
					this.cockpitupdate("upddispweap");
					this.gridid[10].triggerStored();
				}
				if (changecode == "2")
				{
					conegrid.triggerChangedProc();
				}
			}
			else if (gridkey == "h2")
			{
				Grid h2grid = this.gridid[5];
				if (changecode == "1")
				{
					h2grid.triggerGenCons();
				}
				if (changecode == "4")
				{
					h2grid.triggerFill();
				}
				if (changecode == "2")
				{
					this.cockpitupdate("upddispstatpow");
					h2grid.triggerStored();
					h2grid.triggerChangedProc();
				}
				if (changecode == "3")
				{
					// The three system states are captured before the re-checks and compared
					// afterwards, so upkeep is recalculated only when at least one of them
					// flipped.
					bool boostersengaged = this.sys_get(317);
					bool generatorson = this.sys_get(465);
					bool fuelcellson = this.sys_get(415);
					this.c_engi_bst();
					this.c_ele_generators();
					this.c_ele_fuelcells();
					h2grid.triggerToggle();
					if (boostersengaged != this.sys_get(317) || generatorson != this.sys_get(465) || fuelcellson != this.sys_get(415))
					{
						this.calculateupkeep();
					}
				}
			}
			else if (gridkey == "o2")
			{
				Grid o2grid = this.gridid[4];
				if (changecode == "1")
				{
					o2grid.triggerGenCons();
				}
				if (changecode == "4")
				{
					o2grid.triggerFill();
				}
				if (changecode == "2")
				{
					this.cockpitupdate("upddispstatpow");
					o2grid.triggerStored();
					o2grid.triggerChangedProc();
				}
				if (changecode == "3")
				{
					// Same before/after comparison as for h2: upkeep is recalculated only if
					// boosters, generators or fuel cells changed state.
					bool boostersengaged = this.sys_get(317);
					bool generatorson = this.sys_get(465);
					bool fuelcellson = this.sys_get(415);
					this.c_engi_bst();
					this.c_ele_generators();
					this.c_ele_fuelcells();
					o2grid.triggerToggle();
					if (boostersengaged != this.sys_get(317) || generatorson != this.sys_get(465) || fuelcellson != this.sys_get(415))
					{
						this.calculateupkeep();
					}
				}
			}
			else if (gridkey == "n2")
			{
				Grid n2grid = this.gridid[6];
				if (changecode == "1")
				{
					n2grid.triggerGenCons();
				}
				if (changecode == "3")
				{
					n2grid.triggerToggle();
				}
				if (changecode == "4")
				{
					n2grid.triggerFill();
				}
				if (changecode == "2")
				{
					this.cockpitupdate("upddispstatpow");
					n2grid.triggerStored();
					n2grid.triggerChangedProc();
				}
			}
			else if (gridkey == "xe")
			{
				Grid xegrid = this.gridid[11];
				if (changecode == "1")
				{
					xegrid.triggerGenCons();
				}
				if (changecode == "3")
				{
					xegrid.triggerToggle();
				}
				if (changecode == "4")
				{
					xegrid.triggerFill();
				}
				if (changecode == "2")
				{
					xegrid.triggerStored();
					xegrid.triggerChangedProc();
				}
			}
			else if (gridkey == "water")
			{
				Grid watergrid = this.gridid[3];
				if (changecode == "1")
				{
					watergrid.triggerGenCons();
				}
				if (changecode == "4")
				{
					watergrid.triggerFill();
				}
				if (changecode == "2")
				{
					this.cockpitupdate("upddispstatpow");
					watergrid.triggerStored();
					watergrid.triggerChangedProc();
				}
				if (changecode == "3")
				{
					// Upkeep is recalculated when any of the three water-using systems was set
					// before the re-checks; the grid's toggle trigger fires last.
					bool waterconsumeron = (this.systemstats[1, 53] == 1 || this.systemstats[1, 75] == 1);
					if (!waterconsumeron)
					{
						waterconsumeron = this.systemstats[4, 35] == 1;
					}
					this.c_ele_reactor();
					this.c_ele_turbine();
					this.c_ctrl_singularity();
					this.c_ctrl_fusion();
					this.c_ele_electrolyzer();
					this.c_engi_rcs();
					this.calculatethrust();
					if (waterconsumeron)
					{
						this.calculateupkeep();
					}
					watergrid.triggerToggle();
				}
			}
			else if (!this.datactrl.griddata.ContainsKey(gridkey))
			{
				continue;
			}
			else
			{
				Grid othergrid = this.gridid[this.datactrl.griddata[gridkey].id];
				if (changecode == "1")
				{
					othergrid.triggerGenCons();
				}
				if (changecode == "2")
				{
					othergrid.triggerStored();
				}
				if (changecode == "2")
				{
					othergrid.triggerChangedProc();
				}
				if (changecode == "3")
				{
					othergrid.triggerToggle();
				}
				if (changecode == "4")
				{
					othergrid.triggerFill();
				}
			}
		}
	}

	/// <summary>
	/// Client side. It overwrites each grid from the received values in grididdata order, which
	/// must match the server's order. The on flag is recomputed with the same rule, but stored is
	/// not zeroed here; the server has already sent that value. The change string is then replayed
	/// so the client runs the same triggers and refreshes.
	/// </summary>
	public void consumepowerreceivedclient(ShStatsSerialized mes)
	{
		for (int i = 0; i < this.datactrl.grididdata.Count; i++)
		{
			Grid item = this.gridid[this.datactrl.grididdata[i].id];
			item.gen = mes.values[i * 5];
			item.cons = mes.values[i * 5 + 1];
			item.stored = mes.values[i * 5 + 2];
			item.maxstore = mes.values[i * 5 + 3];
			item.filltime = mes.values[i * 5 + 4];
			long balance = item.stored + item.gen - item.cons;
			item.on = (balance > (long)0 || balance == (long)0 && item.gen > (long)0 ? true : false);
		}
		this.sensorrange = mes.sensorrange;
		// An empty change string means only values were refreshed, so no triggers or re-checks
		// run.
		if (mes.toupdate.Length > 0)
		{
			this.consumepowerupdater(mes.toupdate);
		}
	}

	/// <summary>
	/// Server only, after shipwasloaded2 is set. It recomputes gen, cons, maxstore and sensorrange
	/// from scratch. stored is kept and only clamped into the new range.
	/// </summary>
	public void calculateupkeep()
	{
		if (!this.shipwasloaded2)
		{
			return;
		}
		if (!this.netctrl.isserver)
		{
			return;
		}
		long[] prevvals = new long[this.datactrl.grididdata.Count * 5];
		for (int i = 0; i < this.datactrl.grididdata.Count; i++)
		{
			Grid grid = this.gridid[this.datactrl.grididdata[i].id];
			prevvals[i * 5] = grid.gen;
			prevvals[i * 5 + 1] = grid.cons;
			prevvals[i * 5 + 2] = grid.stored;
			prevvals[i * 5 + 3] = grid.maxstore;
			prevvals[i * 5 + 4] = grid.filltime;
		}
		foreach (Data_Grid grididdatum in this.datactrl.grididdata)
		{
			Grid item = this.gridid[grididdatum.id];
			item.gen = (long)0;
			item.cons = (long)0;
			item.maxstore = (long)0;
			// Each blockstore entry pairs a block type (x) with its capacity per block (y). Types
			// with no placed blocks are skipped. Example: 3 blocks of capacity 50 add 150.
			foreach (Vector2Int vector2Int in this.datactrl.blockstore[grididdatum.id])
			{
				if (this.blockcount[vector2Int.x] <= 0)
				{
					continue;
				}
				item.maxstore += (vector2Int.y * this.blockcount[vector2Int.x]);
			}
			if (item.stored < (long)0)
			{
				item.stored = (long)0;
			}
			else if (item.stored > item.maxstore)
			{
				if (this.netctrl.isserver && this.shipfaction == this.plctrl.playerfaction && item.gridinfo._associateditem != null)
				{
					int itemtype = item.gridinfo._associateditem.index;
					Item mAX = new Item()
					{
						type = itemtype,
						size = (int)(item.stored - item.maxstore)
					};
					Item[][] itemArray = this.storeitems(mAX);
					if (itemArray == null)
					{
						UnityEngine.Debug.LogWarning("Failed to store dropped ammo!!");
					}
					else if (itemArray[1].Length != 0)
					{
						int stacksize = item.gridinfo._associateditem.stack;
						int todrop = itemArray[1][0].size;
						this.plctrl.popuptext(string.Concat("Dropped ", itemArray[1][0].size.ToString(), " ", item.gridinfo._associateditem.name));
						for (int j = 0; j < 500; j++)
						{
							int dropsize = (todrop > stacksize ? stacksize : todrop);
							this.gamectrl.spawnitem(-1, new Item()
							{
								type = itemtype,
								size = dropsize
							}, new Vec3((double)UnityEngine.Random.Range(-0.1f, 0.1f), (double)UnityEngine.Random.Range(0.9f, 1.1f), (double)UnityEngine.Random.Range(-0.1f, 0.1f)), false, this.shipid, true);
							todrop = todrop - dropsize;
							if (todrop <= 0)
							{
								break;
							}
						}
					}
				}
				// Storage is clamped to the new capacity whether or not the excess was turned into
				// items.
				item.stored = item.maxstore;
			}
			// filltime is reset here and recomputed at the end only for grids whose gen differs
			// from cons, so balanced grids keep 0.
			item.filltime = (long)0;
		}
		this.sensorrange = 0;
		// Adds seven kinds of contribution per grid. Static ones scale with block count. State-bit
		// ones add y for each placed block whose state has bit z set. Ship-state ones scale with
		// count while systemstats[z,w] is 1. Group ones are gated on a page*100+index state and
		// multiplied by groupmulty.
		foreach (Data_Grid grididdatum1 in this.datactrl.grididdata)
		{
			Grid sumgrid = this.gridid[grididdatum1.id];
			foreach (Vector2Int genblock in this.datactrl.blockgen[grididdatum1.id])
			{
				if (this.blockcount[genblock.x] <= 0)
				{
					continue;
				}
				sumgrid.gen = sumgrid.gen + (genblock.y * this.blockcount[genblock.x]);
			}
			foreach (Vector2Int consblock in this.datactrl.blockcons[grididdatum1.id])
			{
				if (this.blockcount[consblock.x] <= 0)
				{
					continue;
				}
				sumgrid.cons = sumgrid.cons + (consblock.y * this.blockcount[consblock.x]);
			}
			foreach (Vector3Int vector3Int in this.datactrl.blockgenstate[grididdatum1.id])
			{
				int blockstategen = 0;
				// scripts[x] holds the component instances of block type x. Each instance's cube
				// state is tested for bit z; for example, z = 2 with state 5 (binary 101) has the
				// bit set and adds y.
				foreach (IComp value in this.scripts[vector3Int.x].Values)
				{
					if ((this.cubes[value.BLOCKID].state >> vector3Int.z & 1) != 1)
					{
						continue;
					}
					blockstategen = blockstategen + vector3Int.y;
				}
				if (blockstategen <= 0)
				{
					continue;
				}
				sumgrid.gen = sumgrid.gen + blockstategen;
			}
			foreach (Vector3Int consstate in this.datactrl.blockconsstate[grididdatum1.id])
			{
				int blockstatecons = 0;
				foreach (IComp component in this.scripts[consstate.x].Values)
				{
					if ((this.cubes[component.BLOCKID].state >> consstate.z & 1) != 1)
					{
						continue;
					}
					blockstatecons = blockstatecons + consstate.y;
				}
				if (blockstatecons <= 0)
				{
					continue;
				}
				this.gridid[grididdatum1.id].cons = this.gridid[grididdatum1.id].cons + blockstatecons;
			}
			foreach (Vector4Int vector4Int in this.datactrl.blockgenshipstate[grididdatum1.id])
			{
				if (this.blockcount[vector4Int.x] <= 0 || this.systemstats[vector4Int.z, vector4Int.w] != 1)
				{
					continue;
				}
				int shipstategen = vector4Int.y * this.blockcount[vector4Int.x];
				sumgrid.gen = sumgrid.gen + shipstategen;
			}
			foreach (Vector4Int consshipstate in this.datactrl.blockconsshipstate[grididdatum1.id])
			{
				if (this.blockcount[consshipstate.x] <= 0 || this.systemstats[consshipstate.z, consshipstate.w] != 1)
				{
					continue;
				}
				int shipstatecons = consshipstate.y * this.blockcount[consshipstate.x];
				sumgrid.cons = sumgrid.cons + shipstatecons;
			}
			foreach (Consume4Info consume4Info in this.datactrl.blockgenshipstategroup[grididdatum1.id])
			{
				if (this.blockcount[consume4Info.blockid] <= 0 || this.systemstats[consume4Info.state / 100, consume4Info.state % 100] != 1)
				{
					continue;
				}
				int groupgen = consume4Info.amount * this.blockcount[consume4Info.blockid];
				// Convert.ToInt64 rounds a fractional product to the nearest whole number, not
				// down.
				sumgrid.gen = sumgrid.gen + Convert.ToInt64(groupgen * this.groupmulty[consume4Info.groupid]);
			}
			foreach (Consume4Info consgroup in this.datactrl.blockconsshipstategroup[grididdatum1.id])
			{
				if (this.blockcount[consgroup.blockid] <= 0 || this.systemstats[consgroup.state / 100, consgroup.state % 100] != 1)
				{
					continue;
				}
				int groupcons = consgroup.amount * this.blockcount[consgroup.blockid];
				sumgrid.cons = sumgrid.cons + Convert.ToInt64(groupcons * this.groupmulty[consgroup.groupid]);
			}
		}
		// Booster draw applies only while systemstats[3,10] is 1. With a vertical mode set, every
		// block of the type counts. Otherwise only blocks whose forward-facing answer matches
		// systemstats[3,13] count. Example: amount 4, 3 active, factor 0.5 gives RoundToInt(6) = 6
		// on the entry's own grid.
		if (this.systemstats[3, 10] == 1)
		{
			bool boostersvertical = (this.systemstats[3, 15] == 1 || this.systemstats[3, 16] == 1);
			bool boostersforward = this.systemstats[3, 13] == 1;
			foreach (KeyValuePair<int, List<Consume5Info>> blockboost in this.datactrl.blockboost)
			{
				if (this.blockcount[blockboost.Key] <= 0)
				{
					continue;
				}
				int activeboosters = 0;
				if (boostersvertical)
				{
					activeboosters = this.blockcount[blockboost.Key];
				}
				else
				{
					foreach (IComp booster in this.scripts[blockboost.Key].Values)
					{
						if (booster == null || boostersforward != booster.cmd(CMD.GETISFACINGFORWARD, 0, 0, false))
						{
							continue;
						}
						activeboosters++;
					}
				}
				foreach (Consume5Info boostinfo in blockboost.Value)
				{
					if (!this.sys_get(boostinfo.state1) || !this.sys_get(boostinfo.state2))
					{
						continue;
					}
					this.gridid[boostinfo.gridid].cons = this.gridid[boostinfo.gridid].cons + Mathf.RoundToInt(boostinfo.amount * activeboosters * this.spdboostlimitprocentage);
				}
			}
		}
		// When airtight, the cached per-player oxygen draw is added to grid 4.
		if (this.airtight)
		{
			this.gridid[4].cons = this.gridid[4].cons + this.cacheplayercountconso2;
		}
		// While any block of type 154 exists, aux generation is capped at its consumption, so aux
		// never runs a surplus and its storage cannot grow from it.
		if (this.blockcount[154] > 0)
		{
			Grid auxgrid = this.gridid[0];
			if (auxgrid.gen > auxgrid.cons)
			{
				auxgrid.gen = auxgrid.cons;
			}
		}
		// sensorrange was reset to 0 above, so it ends as the largest range among blocks present
		// (and state-gated ones whose system is on), or 0 if none.
		foreach (KeyValuePair<int, int> sensorblock in this.datactrl.blocksensorrange)
		{
			if (this.blockcount[sensorblock.Key] <= 0)
			{
				continue;
			}
			this.sensorrange = Mathf.Max(this.sensorrange, sensorblock.Value);
		}
		foreach (KeyValuePair<int, Vector3Int> sensorblockstate in this.datactrl.blocksensorrangeshipstate)
		{
			if (this.blockcount[sensorblockstate.Key] <= 0 || this.systemstats[sensorblockstate.Value.y, sensorblockstate.Value.z] != 1)
			{
				continue;
			}
			this.sensorrange = Mathf.Max(this.sensorrange, sensorblockstate.Value.x);
		}
		// Same on/off rule as consumepower: an off grid loses its storage before filltime is
		// computed.
		foreach (Data_Grid data_Grid in this.datactrl.grididdata)
		{
			Grid statusgrid = this.gridid[data_Grid.id];
			long balance = statusgrid.stored + statusgrid.gen - statusgrid.cons;
			statusgrid.on = (balance > (long)0 || balance == (long)0 && statusgrid.gen > (long)0 ? true : false);
			if (!statusgrid.on)
			{
				statusgrid.stored = (long)0;
			}
			if (statusgrid.gen == statusgrid.cons)
			{
				continue;
			}
			statusgrid.filltime = (statusgrid.gen <= statusgrid.cons ? statusgrid.stored : statusgrid.maxstore - statusgrid.stored) / (statusgrid.gen - statusgrid.cons);
		}
		// A package is built only when the server can send. Local change triggers still run
		// through powerchages either way.
		ShStatsSerialized shStatsSerializeds = this.powerchages(prevvals, this.netctrl.cansend);
		if (shStatsSerializeds != null && this.netctrl.cansend)
		{
			this.netctrl.sendtoclients(new Msg_23_Updshipstats()
			{
				change = new ShStatsSerialized[] { shStatsSerializeds }
			}, true);
		}
	}

	/// <summary>
	/// For the first six grididdata entries, builds (amount, block type, block count) lists of
	/// generators and consumers, using the same sources as calculateupkeep. The airtight draw, the
	/// type-154 cap and the booster percentage are not included here.
	/// </summary>
	private void calculatepowerstring()
	{
		if (!this.shipwasloaded2)
		{
			return;
		}
		int[] numArray = new int[] { 0, 1, 2, 3, 4, 5 };
		List<Vector3Int>[] vector3IntList = new List<Vector3Int>[numArray.Length];
		List<Vector3Int>[] consumerlists = new List<Vector3Int>[numArray.Length];
		for (int i = 0; i < numArray.Length; i++)
		{
			vector3IntList[i] = new List<Vector3Int>();
			consumerlists[i] = new List<Vector3Int>();
			Data_Grid item = this.datactrl.grididdata[numArray[i]];
			foreach (Vector2Int vector2Int in this.datactrl.blockgen[item.id])
			{
				if (this.blockcount[vector2Int.x] <= 0)
				{
					continue;
				}
				vector3IntList[i].Add(new Vector3Int(vector2Int.y * this.blockcount[vector2Int.x], vector2Int.x, this.blockcount[vector2Int.x]));
			}
			foreach (Vector2Int consblock in this.datactrl.blockcons[item.id])
			{
				if (this.blockcount[consblock.x] <= 0)
				{
					continue;
				}
				consumerlists[i].Add(new Vector3Int(consblock.y * this.blockcount[consblock.x], consblock.x, this.blockcount[consblock.x]));
			}
			foreach (Vector3Int vector3Int in this.datactrl.blockgenstate[item.id])
			{
				int x = 0;
				int statecount = 0;
				foreach (IComp value in this.scripts[vector3Int.x].Values)
				{
					if ((this.cubes[value.BLOCKID].state >> vector3Int.z & 1) != 1)
					{
						continue;
					}
					x = x + vector3Int.y;
					statecount++;
				}
				// State-gated entries whose summed amount is zero or less are left out of the
				// list.
				if (x <= 0)
				{
					continue;
				}
				vector3IntList[i].Add(new Vector3Int(x, vector3Int.x, statecount));
			}
			foreach (Vector3Int consstate in this.datactrl.blockconsstate[item.id])
			{
				int statecons = 0;
				int statecount = 0;
				foreach (IComp component in this.scripts[consstate.x].Values)
				{
					if ((this.cubes[component.BLOCKID].state >> consstate.z & 1) != 1)
					{
						continue;
					}
					statecons = statecons + consstate.y;
					statecount++;
				}
				if (statecons <= 0)
				{
					continue;
				}
				consumerlists[i].Add(new Vector3Int(statecons, consstate.x, statecount));
			}
			foreach (Vector4Int vector4Int in this.datactrl.blockgenshipstate[item.id])
			{
				if (this.blockcount[vector4Int.x] <= 0 || this.systemstats[vector4Int.z, vector4Int.w] != 1)
				{
					continue;
				}
				vector3IntList[i].Add(new Vector3Int(vector4Int.y * this.blockcount[vector4Int.x], vector4Int.x, this.blockcount[vector4Int.x]));
			}
			foreach (Vector4Int consshipstate in this.datactrl.blockconsshipstate[item.id])
			{
				if (this.blockcount[consshipstate.x] <= 0 || this.systemstats[consshipstate.z, consshipstate.w] != 1)
				{
					continue;
				}
				consumerlists[i].Add(new Vector3Int(consshipstate.y * this.blockcount[consshipstate.x], consshipstate.x, this.blockcount[consshipstate.x]));
			}
			foreach (Consume4Info consume4Info in this.datactrl.blockgenshipstategroup[item.id])
			{
				if (this.blockcount[consume4Info.blockid] <= 0 || this.systemstats[consume4Info.state / 100, consume4Info.state % 100] != 1)
				{
					continue;
				}
				vector3IntList[i].Add(new Vector3Int(Convert.ToInt32((consume4Info.amount * this.blockcount[consume4Info.blockid]) * this.groupmulty[consume4Info.groupid]), consume4Info.blockid, this.blockcount[consume4Info.blockid]));
			}
			foreach (Consume4Info consgroup in this.datactrl.blockconsshipstategroup[item.id])
			{
				if (this.blockcount[consgroup.blockid] <= 0 || this.systemstats[consgroup.state / 100, consgroup.state % 100] != 1)
				{
					continue;
				}
				consumerlists[i].Add(new Vector3Int(Convert.ToInt32((consgroup.amount * this.blockcount[consgroup.blockid]) * this.groupmulty[consgroup.groupid]), consgroup.blockid, this.blockcount[consgroup.blockid]));
			}
		}
		if (this.systemstats[3, 10] == 1)
		{
			bool boostersvertical = (this.systemstats[3, 15] == 1 || this.systemstats[3, 16] == 1);
			bool boostersforward = this.systemstats[3, 13] == 1;
			foreach (KeyValuePair<int, List<Consume5Info>> blockboost in this.datactrl.blockboost)
			{
				if (this.blockcount[blockboost.Key] <= 0)
				{
					continue;
				}
				int activeboosters = 0;
				if (boostersvertical)
				{
					activeboosters = this.blockcount[blockboost.Key];
				}
				else
				{
					foreach (IComp value in this.scripts[blockboost.Key].Values)
					{
						if (value == null || boostersforward != value.cmd(CMD.GETISFACINGFORWARD, 0, 0, false))
						{
							continue;
						}
						activeboosters++;
					}
				}
				foreach (Consume5Info boostinfo in blockboost.Value)
				{
					if (!this.sys_get(boostinfo.state1) || !this.sys_get(boostinfo.state2))
					{
						continue;
					}
					// Booster entries are placed by grid id directly, not by grididdata position.
					// Their amount is amount*active without the speed percentage.
					consumerlists[boostinfo.gridid].Add(new Vector3Int(boostinfo.amount * activeboosters, blockboost.Key, activeboosters));
				}
			}
		}
		// Exchange passes swap whenever entry k has a larger x than entry l, moving larger amounts
		// toward the front. Example: [1,3] becomes [3,1].
		for (int j = 0; j < numArray.Length; j++)
		{
			for (int k = 0; k < vector3IntList[j].Count; k++)
			{
				for (int l = 0; l < vector3IntList[j].Count - 1; l++)
				{
					if (vector3IntList[j][k].x <= vector3IntList[j][l].x)
					{
						continue;
					}
					Vector3Int item = vector3IntList[j][k];
					vector3IntList[j][k] = vector3IntList[j][l];
					vector3IntList[j][l] = item;
				}
			}
		}
		for (int m = 0; m < numArray.Length; m++)
		{
			for (int n = 0; n < consumerlists[m].Count; n++)
			{
				for (int o = 0; o < consumerlists[m].Count - 1; o++)
				{
					if (consumerlists[m][n].x <= consumerlists[m][o].x)
					{
						continue;
					}
					Vector3Int swap = consumerlists[m][n];
					consumerlists[m][n] = consumerlists[m][o];
					consumerlists[m][o] = swap;
				}
			}
		}
		// A stored list is replaced and the version bumped when its length or any triple differs.
		// The version can therefore rise by up to 12 per call, but listeners are notified once.
		int oldversion = this.powerstringversion;
		for (int p = 0; p < numArray.Length; p++)
		{
			if (this.powerstringsgen[p].Count != vector3IntList[p].Count)
			{
				this.powerstringsgen[p] = vector3IntList[p];
				this.powerstringversion++;
			}
			else
			{
				for (int q = 0; q < vector3IntList[p].Count; q++)
				{
					if (vector3IntList[p][q].x == this.powerstringsgen[p][q].x && vector3IntList[p][q].y == this.powerstringsgen[p][q].y && vector3IntList[p][q].z == this.powerstringsgen[p][q].z)
					{
						continue;
					}
					this.powerstringsgen[p] = vector3IntList[p];
					this.powerstringversion++;
					break;
				}
			}
			if (this.powerstringscons[p].Count != consumerlists[p].Count)
			{
				this.powerstringscons[p] = consumerlists[p];
				this.powerstringversion++;
			}
			else
			{
				for (int r = 0; r < consumerlists[p].Count; r++)
				{
					if (consumerlists[p][r].x == this.powerstringscons[p][r].x && consumerlists[p][r].y == this.powerstringscons[p][r].y && consumerlists[p][r].z == this.powerstringscons[p][r].z)
					{
						continue;
					}
					this.powerstringscons[p] = consumerlists[p];
					this.powerstringversion++;
					break;
				}
			}
		}
		if (oldversion != this.powerstringversion)
		{
			SHIP_Control.voidDelegate voidDelegate = this.onTextChangedCommand;
			if (voidDelegate != null)
			{
				voidDelegate();
			}
		}
	}

	/// <summary>
	/// Diffs each grid against the snapshot and appends "identifier|code|" for each kind of change.
	/// Code 3 compares a strict stored + gen - cons &gt; 0 test before and after, not the on flag,
	/// so a grid at exactly zero balance with generation does not count as positive here. Storage
	/// is also clamped to [0, maxstore] per grid.
	/// </summary>
	private ShStatsSerialized powerchages(long[] vals, bool returnchanges)
	{
		string str = "";
		for (int i = 0; i < this.datactrl.grididdata.Count; i++)
		{
			Data_Grid item = this.datactrl.grididdata[i];
			Grid grid = this.gridid[item.id];
			if (vals[i * 5] != grid.gen | vals[i * 5 + 1] != grid.cons)
			{
				str = string.Concat(str, item.identifier, "|1|");
			}
			if (vals[i * 5 + 2] != grid.stored || vals[i * 5 + 3] != grid.maxstore)
			{
				str = string.Concat(str, item.identifier, "|2|");
			}
			if (grid.gen - grid.cons + grid.stored > (long)0 != vals[i * 5] - vals[i * 5 + 1] + vals[i * 5 + 2] > (long)0)
			{
				str = string.Concat(str, item.identifier, "|3|");
			}
			if (vals[i * 5 + 4] != grid.filltime)
			{
				str = string.Concat(str, item.identifier, "|4|");
			}
			grid.stored = (grid.stored < (long)0 ? (long)0 : (grid.stored > grid.maxstore ? grid.maxstore : grid.stored));
		}
		if (str.Length > 0)
		{
			// Drops the trailing separator so the string splits into clean pairs. Example:
			// "main|1|main|3|" becomes "main|1|main|3".
			str = str.Substring(0, str.Length - 1);
		}
		if (str.Length > 0)
		{
			// The updater runs locally before the package is built. For code 3 on several grids it
			// can call calculateupkeep again, which re-enters this method with a fresh snapshot.
			this.consumepowerupdater(str);
		}
		else
		{
			return null;
		}
		if (!returnchanges)
		{
			return null;
		}
		// The array is one slot longer than five per grid; that last slot stays 0, and
		// consumepowerreceivedclient reads only the first Count*5 values.
		long[] numArray = new long[this.datactrl.grididdata.Count * 5 + 1];
		for (int j = 0; j < this.datactrl.grididdata.Count; j++)
		{
			Grid packedgrid = this.gridid[this.datactrl.grididdata[j].id];
			numArray[j * 5] = packedgrid.gen;
			numArray[j * 5 + 1] = packedgrid.cons;
			numArray[j * 5 + 2] = packedgrid.stored;
			numArray[j * 5 + 3] = packedgrid.maxstore;
			numArray[j * 5 + 4] = packedgrid.filltime;
		}
		return new ShStatsSerialized()
		{
			shipid = this.shipid,
			toupdate = str,
			values = numArray,
			sensorrange = this.sensorrange
		};
	}
}
