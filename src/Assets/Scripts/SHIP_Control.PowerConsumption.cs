using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class SHIP_Control : MonoBehaviour
{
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
		Grid[] grids = this.gridid;
		for (int j = 0; j < grids.Length; j++)
		{
			Grid grid1 = grids[j];
			grid1.stored = grid1.stored + (grid1.gen - grid1.cons - grid1.tempconsume);
			if (grid1.stored > grid1.maxstore)
			{
				grid1.stored = grid1.maxstore;
			}
			if (grid1.stored < (long)0)
			{
				grid1.stored = (long)0;
			}
			grid1.tempconsume = (long)0;
			if (grid1.gen == grid1.cons)
			{
				grid1.filltime = 0;
			}
			else
			{
				grid1.filltime = (grid1.gen <= grid1.cons ? grid1.stored : grid1.maxstore - grid1.stored) / (grid1.gen - grid1.cons);
			}
			long balance = grid1.stored + grid1.gen - grid1.cons;
			grid1.on = (balance > (long)0 || balance == (long)0 && grid1.gen > (long)0 ? true : false);
			if (!grid1.on)
			{
				grid1.stored = (long)0;
			}
		}
		if (this.systemstats[6, 54] == 1)
		{
			bool shieldcharged = false;
			bool shieldwasempty = false;
			int item = this.groups["shields"] * 2;
			if (item > 12)
			{
				item = item * 2;
			}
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
		ShStatsSerialized shStatsSerializeds1 = this.powerchages(prevvals, true);
		shStatsSerializeds = shStatsSerializeds1;
		return shStatsSerializeds;
	}

	private void consumepowerupdater(string types)
	{
		string[] strArrays = types.Split('|', StringSplitOptions.None);
		bool powerstringdone = false;
		for (int i = 0; i < strArrays.Length; i = i + 2)
		{
			string str1 = strArrays[i];
			string str2 = strArrays[i + 1];
			if (str1 == "aux")
			{
				Grid item = this.gridid[0];
				if (str2 == "3")
				{
					item.triggerToggle();
				}
				if (str2 == "1")
				{
					item.triggerGenCons();
				}
				if (str2 == "2")
				{
					item.triggerStored();
				}
				if (str2 == "2")
				{
					item.triggerChangedProc();
				}
				if (str2 == "4")
				{
					item.triggerFill();
				}
				if (str2 == "1")
				{
					this.cockpitupdate("upddispstatpow");
					if (!powerstringdone)
					{
						this.calculatepowerstring();
						powerstringdone = true;
					}
				}
				else if (str2 != "2" && str2 == "3")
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
			else if (str1 == "main")
			{
				Grid grid = this.gridid[1];
				if (str2 == "1")
				{
					grid.triggerGenCons();
				}
				if (str2 == "2")
				{
					grid.triggerStored();
				}
				if (str2 == "2")
				{
					grid.triggerChangedProc();
				}
				if (str2 == "3")
				{
					grid.triggerToggle();
				}
				if (str2 == "4")
				{
					grid.triggerFill();
				}
				if (str2 == "1")
				{
					this.cockpitupdate("upddispstatpow");
					if (!powerstringdone)
					{
						this.calculatepowerstring();
						powerstringdone = true;
					}
				}
				else if (str2 == "3")
				{
					this.engiupdate("check3");
					this.engiupdate("check4");
					this.weapupdate("check3");
					this.weapupdate("check4");
					this.c_ctrl_fusion();
					this.c_tact_shield();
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
			else if (str1 == "pl")
			{
				Grid item1 = this.gridid[2];
				if (str2 == "1")
				{
					item1.triggerGenCons();
				}
				if (str2 == "2")
				{
					item1.triggerStored();
				}
				if (str2 == "2")
				{
					item1.triggerChangedProc();
				}
				if (str2 == "4")
				{
					item1.triggerFill();
				}
				if (str2 == "1")
				{
					this.cockpitupdate("upddispstatpow");
					if (!powerstringdone)
					{
						this.calculatepowerstring();
						powerstringdone = true;
					}
				}
				else if (str2 == "2")
				{
					this.cockpitupdate("upddispweap");
				}
				else if (str2 == "3")
				{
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
			else if (str1 == "nfuel")
			{
				if (str2 == "3")
				{
					bool reactoron = this.systemstats[1, 53] == 1;
					this.c_ele_reactor();
					if (reactoron)
					{
						this.calculateupkeep();
					}
				}
				Grid item2 = this.gridid[7];
				if (str2 == "1")
				{
					item2.triggerGenCons();
				}
				if (str2 == "2")
				{
					item2.triggerStored();
				}
				if (str2 == "2")
				{
					item2.triggerChangedProc();
				}
				if (str2 == "3")
				{
					item2.triggerToggle();
				}
				if (str2 == "4")
				{
					item2.triggerFill();
				}
			}
			else if (str1 == "ammo33")
			{
				Grid grid1 = this.gridid[8];
				if (str2 == "2")
				{
					this.cockpitupdate("upddispweap");
					this.gridid[8].triggerStored();
				}
				if (str2 == "2")
				{
					grid1.triggerChangedProc();
				}
			}
			else if (str1 == "ammorocket")
			{
				Grid item3 = this.gridid[9];
				if (str2 == "2")
				{
					this.cockpitupdate("upddispweap");
					this.gridid[9].triggerStored();
				}
				if (str2 == "2")
				{
					item3.triggerChangedProc();
				}
			}
			else if (str1 == "ammocone")
			{
				Grid item4 = this.gridid[10];
				if (str2 == "2")
				{
					this.cockpitupdate("upddispweap");
					this.gridid[10].triggerStored();
				}
				if (str2 == "2")
				{
					item4.triggerChangedProc();
				}
			}
			else if (str1 == "h2")
			{
				Grid grid2 = this.gridid[5];
				if (str2 == "1")
				{
					grid2.triggerGenCons();
				}
				if (str2 == "4")
				{
					grid2.triggerFill();
				}
				if (str2 == "2")
				{
					this.cockpitupdate("upddispstatpow");
					grid2.triggerStored();
					grid2.triggerChangedProc();
				}
				if (str2 == "3")
				{
					bool boostersengaged = this.sys_get(317);
					bool generatorson = this.sys_get(465);
					bool fuelcellson = this.sys_get(415);
					this.c_engi_bst();
					this.c_ele_generators();
					this.c_ele_fuelcells();
					grid2.triggerToggle();
					if (boostersengaged != this.sys_get(317) || generatorson != this.sys_get(465) || fuelcellson != this.sys_get(415))
					{
						this.calculateupkeep();
					}
				}
			}
			else if (str1 == "o2")
			{
				Grid grid3 = this.gridid[4];
				if (str2 == "1")
				{
					grid3.triggerGenCons();
				}
				if (str2 == "4")
				{
					grid3.triggerFill();
				}
				if (str2 == "2")
				{
					this.cockpitupdate("upddispstatpow");
					grid3.triggerStored();
					grid3.triggerChangedProc();
				}
				if (str2 == "3")
				{
					bool boostersengaged = this.sys_get(317);
					bool generatorson = this.sys_get(465);
					bool fuelcellson = this.sys_get(415);
					this.c_engi_bst();
					this.c_ele_generators();
					this.c_ele_fuelcells();
					grid3.triggerToggle();
					if (boostersengaged != this.sys_get(317) || generatorson != this.sys_get(465) || fuelcellson != this.sys_get(415))
					{
						this.calculateupkeep();
					}
				}
			}
			else if (str1 == "n2")
			{
				Grid grid4 = this.gridid[6];
				if (str2 == "1")
				{
					grid4.triggerGenCons();
				}
				if (str2 == "3")
				{
					grid4.triggerToggle();
				}
				if (str2 == "4")
				{
					grid4.triggerFill();
				}
				if (str2 == "2")
				{
					this.cockpitupdate("upddispstatpow");
					grid4.triggerStored();
					grid4.triggerChangedProc();
				}
			}
			else if (str1 == "xe")
			{
				Grid item5 = this.gridid[11];
				if (str2 == "1")
				{
					item5.triggerGenCons();
				}
				if (str2 == "3")
				{
					item5.triggerToggle();
				}
				if (str2 == "4")
				{
					item5.triggerFill();
				}
				if (str2 == "2")
				{
					item5.triggerStored();
					item5.triggerChangedProc();
				}
			}
			else if (str1 == "water")
			{
				Grid grid5 = this.gridid[3];
				if (str2 == "1")
				{
					grid5.triggerGenCons();
				}
				if (str2 == "4")
				{
					grid5.triggerFill();
				}
				if (str2 == "2")
				{
					this.cockpitupdate("upddispstatpow");
					grid5.triggerStored();
					grid5.triggerChangedProc();
				}
				if (str2 == "3")
				{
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
					grid5.triggerToggle();
				}
			}
			else if (!this.datactrl.griddata.ContainsKey(str1))
			{
				continue;
			}
			else
			{
				Grid grid6 = this.gridid[this.datactrl.griddata[str1].id];
				if (str2 == "1")
				{
					grid6.triggerGenCons();
				}
				if (str2 == "2")
				{
					grid6.triggerStored();
				}
				if (str2 == "2")
				{
					grid6.triggerChangedProc();
				}
				if (str2 == "3")
				{
					grid6.triggerToggle();
				}
				if (str2 == "4")
				{
					grid6.triggerFill();
				}
			}
		}
	}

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
		if (mes.toupdate.Length > 0)
		{
			this.consumepowerupdater(mes.toupdate);
		}
	}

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
				item.stored = item.maxstore;
			}
			item.filltime = (long)0;
		}
		this.sensorrange = 0;
		foreach (Data_Grid grididdatum1 in this.datactrl.grididdata)
		{
			Grid grid1 = this.gridid[grididdatum1.id];
			foreach (Vector2Int vector2Int1 in this.datactrl.blockgen[grididdatum1.id])
			{
				if (this.blockcount[vector2Int1.x] <= 0)
				{
					continue;
				}
				grid1.gen = grid1.gen + (vector2Int1.y * this.blockcount[vector2Int1.x]);
			}
			foreach (Vector2Int vector2Int2 in this.datactrl.blockcons[grididdatum1.id])
			{
				if (this.blockcount[vector2Int2.x] <= 0)
				{
					continue;
				}
				grid1.cons = grid1.cons + (vector2Int2.y * this.blockcount[vector2Int2.x]);
			}
			foreach (Vector3Int vector3Int in this.datactrl.blockgenstate[grididdatum1.id])
			{
				int blockstategen = 0;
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
				grid1.gen = grid1.gen + blockstategen;
			}
			foreach (Vector3Int vector3Int1 in this.datactrl.blockconsstate[grididdatum1.id])
			{
				int blockstatecons = 0;
				foreach (IComp component in this.scripts[vector3Int1.x].Values)
				{
					if ((this.cubes[component.BLOCKID].state >> vector3Int1.z & 1) != 1)
					{
						continue;
					}
					blockstatecons = blockstatecons + vector3Int1.y;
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
				grid1.gen = grid1.gen + shipstategen;
			}
			foreach (Vector4Int vector4Int1 in this.datactrl.blockconsshipstate[grididdatum1.id])
			{
				if (this.blockcount[vector4Int1.x] <= 0 || this.systemstats[vector4Int1.z, vector4Int1.w] != 1)
				{
					continue;
				}
				int shipstatecons = vector4Int1.y * this.blockcount[vector4Int1.x];
				grid1.cons = grid1.cons + shipstatecons;
			}
			foreach (Consume4Info consume4Info in this.datactrl.blockgenshipstategroup[grididdatum1.id])
			{
				if (this.blockcount[consume4Info.blockid] <= 0 || this.systemstats[consume4Info.state / 100, consume4Info.state % 100] != 1)
				{
					continue;
				}
				int groupgen = consume4Info.amount * this.blockcount[consume4Info.blockid];
				grid1.gen = grid1.gen + Convert.ToInt64(groupgen * this.groupmulty[consume4Info.groupid]);
			}
			foreach (Consume4Info consume4Info1 in this.datactrl.blockconsshipstategroup[grididdatum1.id])
			{
				if (this.blockcount[consume4Info1.blockid] <= 0 || this.systemstats[consume4Info1.state / 100, consume4Info1.state % 100] != 1)
				{
					continue;
				}
				int groupcons = consume4Info1.amount * this.blockcount[consume4Info1.blockid];
				grid1.cons = grid1.cons + Convert.ToInt64(groupcons * this.groupmulty[consume4Info1.groupid]);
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
		if (this.airtight)
		{
			this.gridid[4].cons = this.gridid[4].cons + this.cacheplayercountconso2;
		}
		if (this.blockcount[154] > 0)
		{
			Grid grid2 = this.gridid[0];
			if (grid2.gen > grid2.cons)
			{
				grid2.gen = grid2.cons;
			}
		}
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
		foreach (Data_Grid data_Grid in this.datactrl.grididdata)
		{
			Grid item1 = this.gridid[data_Grid.id];
			long balance = item1.stored + item1.gen - item1.cons;
			item1.on = (balance > (long)0 || balance == (long)0 && item1.gen > (long)0 ? true : false);
			if (!item1.on)
			{
				item1.stored = (long)0;
			}
			if (item1.gen == item1.cons)
			{
				continue;
			}
			item1.filltime = (item1.gen <= item1.cons ? item1.stored : item1.maxstore - item1.stored) / (item1.gen - item1.cons);
		}
		ShStatsSerialized shStatsSerializeds = this.powerchages(prevvals, this.netctrl.cansend);
		if (shStatsSerializeds != null && this.netctrl.cansend)
		{
			this.netctrl.sendtoclients(new Msg_23_Updshipstats()
			{
				change = new ShStatsSerialized[] { shStatsSerializeds }
			}, true);
		}
	}

	private void calculatepowerstring()
	{
		if (!this.shipwasloaded2)
		{
			return;
		}
		int[] numArray = new int[] { 0, 1, 2, 3, 4, 5 };
		List<Vector3Int>[] vector3IntList = new List<Vector3Int>[numArray.Length];
		List<Vector3Int>[] vector3IntList1 = new List<Vector3Int>[numArray.Length];
		for (int i = 0; i < numArray.Length; i++)
		{
			vector3IntList[i] = new List<Vector3Int>();
			vector3IntList1[i] = new List<Vector3Int>();
			Data_Grid item = this.datactrl.grididdata[numArray[i]];
			foreach (Vector2Int vector2Int in this.datactrl.blockgen[item.id])
			{
				if (this.blockcount[vector2Int.x] <= 0)
				{
					continue;
				}
				vector3IntList[i].Add(new Vector3Int(vector2Int.y * this.blockcount[vector2Int.x], vector2Int.x, this.blockcount[vector2Int.x]));
			}
			foreach (Vector2Int vector2Int1 in this.datactrl.blockcons[item.id])
			{
				if (this.blockcount[vector2Int1.x] <= 0)
				{
					continue;
				}
				vector3IntList1[i].Add(new Vector3Int(vector2Int1.y * this.blockcount[vector2Int1.x], vector2Int1.x, this.blockcount[vector2Int1.x]));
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
				if (x <= 0)
				{
					continue;
				}
				vector3IntList[i].Add(new Vector3Int(x, vector3Int.x, statecount));
			}
			foreach (Vector3Int vector3Int1 in this.datactrl.blockconsstate[item.id])
			{
				int statecons = 0;
				int statecount = 0;
				foreach (IComp component in this.scripts[vector3Int1.x].Values)
				{
					if ((this.cubes[component.BLOCKID].state >> vector3Int1.z & 1) != 1)
					{
						continue;
					}
					statecons = statecons + vector3Int1.y;
					statecount++;
				}
				if (statecons <= 0)
				{
					continue;
				}
				vector3IntList1[i].Add(new Vector3Int(statecons, vector3Int1.x, statecount));
			}
			foreach (Vector4Int vector4Int in this.datactrl.blockgenshipstate[item.id])
			{
				if (this.blockcount[vector4Int.x] <= 0 || this.systemstats[vector4Int.z, vector4Int.w] != 1)
				{
					continue;
				}
				vector3IntList[i].Add(new Vector3Int(vector4Int.y * this.blockcount[vector4Int.x], vector4Int.x, this.blockcount[vector4Int.x]));
			}
			foreach (Vector4Int vector4Int1 in this.datactrl.blockconsshipstate[item.id])
			{
				if (this.blockcount[vector4Int1.x] <= 0 || this.systemstats[vector4Int1.z, vector4Int1.w] != 1)
				{
					continue;
				}
				vector3IntList1[i].Add(new Vector3Int(vector4Int1.y * this.blockcount[vector4Int1.x], vector4Int1.x, this.blockcount[vector4Int1.x]));
			}
			foreach (Consume4Info consume4Info in this.datactrl.blockgenshipstategroup[item.id])
			{
				if (this.blockcount[consume4Info.blockid] <= 0 || this.systemstats[consume4Info.state / 100, consume4Info.state % 100] != 1)
				{
					continue;
				}
				vector3IntList[i].Add(new Vector3Int(Convert.ToInt32((consume4Info.amount * this.blockcount[consume4Info.blockid]) * this.groupmulty[consume4Info.groupid]), consume4Info.blockid, this.blockcount[consume4Info.blockid]));
			}
			foreach (Consume4Info consume4Info1 in this.datactrl.blockconsshipstategroup[item.id])
			{
				if (this.blockcount[consume4Info1.blockid] <= 0 || this.systemstats[consume4Info1.state / 100, consume4Info1.state % 100] != 1)
				{
					continue;
				}
				vector3IntList1[i].Add(new Vector3Int(Convert.ToInt32((consume4Info1.amount * this.blockcount[consume4Info1.blockid]) * this.groupmulty[consume4Info1.groupid]), consume4Info1.blockid, this.blockcount[consume4Info1.blockid]));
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
					vector3IntList1[boostinfo.gridid].Add(new Vector3Int(boostinfo.amount * activeboosters, blockboost.Key, activeboosters));
				}
			}
		}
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
			for (int n = 0; n < vector3IntList1[m].Count; n++)
			{
				for (int o = 0; o < vector3IntList1[m].Count - 1; o++)
				{
					if (vector3IntList1[m][n].x <= vector3IntList1[m][o].x)
					{
						continue;
					}
					Vector3Int vector3Int1 = vector3IntList1[m][n];
					vector3IntList1[m][n] = vector3IntList1[m][o];
					vector3IntList1[m][o] = vector3Int1;
				}
			}
		}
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
			if (this.powerstringscons[p].Count != vector3IntList1[p].Count)
			{
				this.powerstringscons[p] = vector3IntList1[p];
				this.powerstringversion++;
			}
			else
			{
				for (int r = 0; r < vector3IntList1[p].Count; r++)
				{
					if (vector3IntList1[p][r].x == this.powerstringscons[p][r].x && vector3IntList1[p][r].y == this.powerstringscons[p][r].y && vector3IntList1[p][r].z == this.powerstringscons[p][r].z)
					{
						continue;
					}
					this.powerstringscons[p] = vector3IntList1[p];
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
			str = str.Substring(0, str.Length - 1);
		}
		if (str.Length > 0)
		{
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
		long[] numArray = new long[this.datactrl.grididdata.Count * 5 + 1];
		for (int j = 0; j < this.datactrl.grididdata.Count; j++)
		{
			Grid item1 = this.gridid[this.datactrl.grididdata[j].id];
			numArray[j * 5] = item1.gen;
			numArray[j * 5 + 1] = item1.cons;
			numArray[j * 5 + 2] = item1.stored;
			numArray[j * 5 + 3] = item1.maxstore;
			numArray[j * 5 + 4] = item1.filltime;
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
