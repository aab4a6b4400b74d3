/*
 * Adds blocks to a ship and removes them. loadcube reads a record shaped
 * "index,type[,hp]|x,y,z[,rot]" and eight parameter strings. It may forward the block over the
 * network, then places it in a free slot of the cubes array (growing the array if needed), fills
 * the per-block stores, creates the prefab and behaviour script, and registers the block in
 * blockcount, groups, scripts and blocksbytype. destroycube undoes each of those registrations,
 * clears the slot and may build a replacement block through loadcube. Both methods rerun
 * subsystem, hull and group recalculations only once shipwasloaded2 is set, so bulk loading skips
 * them. checkadjacentupgrade runs after a build and merges a complete pattern of matching blocks
 * into one upgraded block.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Steamworks;
using ExitGames.Client.Photon;
using System.Linq;
using System;

public partial class SHIP_Control : MonoBehaviour {
	//CORE FUNCTIONALITY//
	public void loadcube(string comp,string[] parameters,bool allowloot,bool allowai,bool allowcrew,bool request,bool spawnparticles) {
		// The part before '|' holds the slot index, the block type and an optional hp. The part
		// after it holds the local grid position and an optional packed rotation.
		string[] compdata=comp.Split('|');

		string[] compdata1=compdata[0].Split(',');
		// An index of -1 asks for the lowest free slot further down.
		int index=int.Parse(compdata1[0]);
		int type=int.Parse(compdata1[1]);

		if(type==173) {return;} //Wires should be never saved
		if(type==175) {return;}

		Data_Block blockdata;

		// A restraint is never stored as a block. It spawns a separate vehicle of kind 1 for this
		// ship's faction and returns.
		if(type==174) { //restraint
			string[] compdata2=compdata[1].Split(',');
			int restraintrot=compdata2.Length==4?int.Parse(compdata2[3]):0;
			// A temporary child transform supplies the rotated up, right and forward axes used for
			// the offset. It is destroyed once the vehicle has been spawned.
			GameObject tmp=new GameObject();
			tmp.transform.parent=this.transf;
			tmp.transform.localPosition=new Vector3(int.Parse(compdata2[0]),int.Parse(compdata2[1]),int.Parse(compdata2[2]));
			// The packed rotation gives quarter turns per axis: x from rot%4, y from (rot%16)/4
			// and z from rot/16. For example, rot=22 gives (2,1,1), which is 180°, 90° and 90°.
			tmp.transform.localEulerAngles=90*new Vector3(restraintrot%4,restraintrot%16/4,restraintrot/16);
			Vector3 prpos=tmp.transform.localPosition-((tmp.transform.up*0.31f)+(tmp.transform.right*0.5f))+(tmp.transform.forward*0.03f);
			gamectrl.spawnvehicle(1,this.shipfaction,new Vec3(transf.TransformPoint(prpos)),new Vec3(tmp.transform.eulerAngles),true);
			GameObject.Destroy(tmp);
			return;
		}

		blockdata=datactrl.blockiddata[type];
		// The replacement is applied one step only. The replacing type's own replacewith is not
		// followed.
		if(blockdata.replacewith>-1) {
			Debug.Log("Replace "+shipname+" index:"+compdata1[0]+" type:"+type+" -> "+blockdata.replacewith);
			type=blockdata.replacewith;
			blockdata=datactrl.blockiddata[type];
		}
		// Single-instance types, and types whose group is marked single-instance, are dropped when
		// one already exists.
		if(blockdata.singleinstance) {if(blockcount[type]>0) {return;}}
		if(blockdata.singleinstancegroup) {if(blockdata.group!=null && blockdata.group.Length>0) {if(this.groups[blockdata.group]>0) {return;}}}
		if(type==62) {if(!allowcrew) {return;}}
		if(type==154) {if(!allowai) {return;}}
		// Without loot, a non-empty inventory string with no comma is cleared. Such a string is
		// stored as a loot reference further down rather than as items.
		if(!allowloot) {if(parameters[2].Length>0 && !parameters[2].Contains(",")) {parameters[2]="";}}
		// The parameter slots are: 1 state, 2 inventory, 3 grow data, 4 dialog list, 5 mission
		// list, 6 text, 7 service flag. A missing or short array becomes eight empty strings.
		if(parameters==null) {parameters=new string[]{ "","","","","","","","" };}
		if(parameters.Length<8) {parameters=new string[]{ "","","","","","","","" };}

		// The server broadcasts the block and goes on to build it. A client only sends the request
		// to the server and builds nothing here.
		if(request && netctrl.cansend) {
			Msg_12_Spawnblock msg=new Msg_12_Spawnblock() {comp=comp,parameters=parameters,shipid=this.shipid};
			if(netctrl.isserver) {netctrl.sendtoclients(msg,true);}
			else {netctrl.sendtoserver(msg,true); return;}
		}

		// The scan stops at the first unused slot at or after mincubeindex. If every slot is in
		// use, the index equals cubes.Length and the array growth below makes room.
		if(index==-1) {
			for(int i=this.mincubeindex;i<this.cubes.Length;++i) {
				if(!cubes[i].inuse) {break;}
				this.mincubeindex++;
			}
			comp=this.mincubeindex+","+compdata1[1]+(compdata1.Length>2?compdata1[2]:"")+"|"+compdata[1];
			index=this.mincubeindex;
			compdata1[0]=""+index;
		}

		if(index<this.mincubeindex) {
			Debug.LogWarning("Ugly error:spawned block with index< minimum index. index:"+index+" mincubeindex:"+mincubeindex);
		}
		// mincubeindex is kept as the lowest slot that may be free, so it moves past a slot it has
		// just handed out.
		if(this.mincubeindex==index) {this.mincubeindex+=1;}

		// The array doubles until the index fits, at most 20 times. For example, length 64 with
		// index 200 grows to 128 and then 256. New slots are filled with unused Run_Comp entries.
		if(index>=cubes.Length) {
			int i=0;
			while(index>=cubes.Length && i<20) {
				Run_Comp[] newcubes=new Run_Comp[cubes.Length*2];
				for(int j=0;j<cubes.Length;j++) {
					newcubes[j]=cubes[j];
				}
				for(int j=cubes.Length;j<newcubes.Length;j++) {
					newcubes[j]=new Run_Comp();
					newcubes[j].inuse=false;
				}
				cubes=newcubes;
				i+=1;
			}
		}

		while(mincubeindex<cubes.Length && cubes[mincubeindex].inuse) {mincubeindex++;}

		// A duplicate index is logged and dropped before any counters or stores change.
		if(cubes[index].inuse) {
			Debug.LogWarning("ERROR:SLOT ALREADY FILLED, index:"+index+"  type:"+type);
			return;
		}

		blockcount[type]+=1;

		if(blockdata.inventorysize>0) {
			// A comma-free string is a loot reference kept in storeinvloot. The inventory itself
			// then starts from an empty item string.
			if(!parameters[2].Contains(",") && parameters[2].Length>0) {
				storeinvloot.Add(index,parameters[2]);
				parameters[2]="";
			}
			storeinv.Add(index,PLAYER_Control.deserializeitems(parameters[2],blockdata.inventorysize," for block:"+index+" from ship:"+shipclass));
		}

		if(blockdata.growcount>0) {
			// Grow data is read as time,itemtype pairs, and a trailing unpaired value is ignored.
			// For example, "10,3,20,5" gives two entries, and "10,3," gives one.
			string[] split=parameters[3].Split(',');
			List<GrowData> tmp2=new List<GrowData>();
			for(int i=0;i<split.Length-1;i+=2) {
				tmp2.Add(new GrowData() {
					time=int.Parse(split[i]),
					itemtype=int.Parse(split[i+1])
				});
			}
			storegrow1.Add(index,tmp2);
		}

		// Blocks marked persistentalien keep a dialog list (slot 4), a mission list (slot 5) and a
		// service flag (slot 7, true only for "1").
		if(blockdata.persistentalien) {
			List<string> tmp3=new List<string>();
			if(parameters[4].Length>0) {
				foreach(string _s in parameters[4].Split(',')) {
					tmp3.Add(_s);
				}
			}
			storedialog.Add(index,tmp3);
		}

		if(blockdata.persistentalien) {
			List<string> tmp4=new List<string>();
			if(parameters[5].Length>0) {
				foreach(string _s in parameters[5].Split(',')) {
					tmp4.Add(_s);
				}
			}
			storemiss.Add(index,tmp4);
		}

		if(blockdata.persistenttext) {
			storestring.Add(index,parameters[6]);
		}

		if(blockdata.persistentalien) {
			storeservice.Add(index,parameters[7]=="1"?true:false);
		}

		// The prefab is created at the origin. It is parented and placed further down.
		GameObject cube=GameObject.Instantiate(blockdata.instance,new Vector3(0,0,0),Quaternion.identity);

		IComp script=null;

		// A known script name creates that component class. An unknown name is logged, leaving
		// script null so the slot falls back to an IComp found on the prefab.
		if(blockdata.script!=null && blockdata.script.Length>0) {
			if(blockdata.script=="COMP_Door") {
				script=new COMP_Door();
			} else if(blockdata.script=="COMP_Light") {
				script=new COMP_Light();
			} else if(blockdata.script=="COMP_Battery") {
				script=new COMP_Battery();
			} else if(blockdata.script=="COMP_Tank") {
				script=new COMP_Tank();
			} else if(blockdata.script=="COMP_APTurret") {
				script=new COMP_APTurret();
			} else if(blockdata.script=="COMP_Turret") {
				script=new COMP_Turret();
			} else if(blockdata.script=="COMP_Booster") {
				script=new COMP_Booster();
			} else if(blockdata.script=="COMP_ConsEnergy") {
				script=new COMP_ConsEnergy();
			} else if(blockdata.script=="COMP_ConsElectronics") {
				script=new COMP_ConsElectronics();
			} else if(blockdata.script=="COMP_Screen") {
				script=new COMP_Screen();
			} else if(blockdata.script=="COMP_Hydrop") {
				script=new COMP_Hydrop();
			} else if(blockdata.script=="COMP_Airlock") {
				script=new COMP_Airlock();
			} else if(blockdata.script=="COMP_AnimAlt") {
				script=new COMP_AnimAlt();
			} else if(blockdata.script=="COMP_Cockpit") {
				script=new COMP_Cockpit();
			} else if(blockdata.script=="COMP_Cockpit_Legacy") {
				script=new COMP_Cockpit_Legacy();
			} else if(blockdata.script=="COMP_Suitdock") {
				script=new COMP_Suitdock();
			} else if(blockdata.script=="COMP_AnimInteract") {
				script=new COMP_AnimInteract();
			} else if(blockdata.script=="COMP_ImageList") {
				script=new COMP_ImageList();
			} else if(blockdata.script=="COMP_Buttons") {
				script=new COMP_Buttons();
			} else if(blockdata.script=="COMP_Elevator") {
				script=new COMP_Elevator();
			} else if(blockdata.script=="COMP_Cargodoor") {
				script=new COMP_Cargodoor();
			} else if(blockdata.script=="COMP_Holder") {
				script=new COMP_Holder();
			} else if(blockdata.script=="COMP_Bath") {
				script=new COMP_Bath();
			} else if(blockdata.script=="COMP_Reactor") {
				script=new COMP_Reactor();
			} else if(blockdata.script=="COMP_Holiday") {
				script=new COMP_Holiday();
			} else if(blockdata.script=="COMP_CraftingArea") {
				script=new COMP_CraftingArea();
			} else if(blockdata.script=="COMP_Heal") {
				script=new COMP_Heal();
			} else if(blockdata.script=="COMP_BattleBridge") {
				script=new COMP_BattleBridge();
			} else if(blockdata.script=="COMP_Anim") {
				script=new COMP_Anim();
			} else if(blockdata.script=="COMP_Lift") {
				script=new COMP_Lift();
			} else if(blockdata.script=="COMP_EditText") {
				script=new COMP_EditText();
			} else if(blockdata.script=="COMP_Automaton") {
				script=new COMP_Automaton();
			} else if(blockdata.script=="COMP_Teleporter") {
				script=new COMP_Teleporter();
			} else {
				Debug.LogWarning("Missing script for block "+blockdata.name+":"+blockdata.script);
			}
		}

		cubes[index].type=type;
		cubes[index].index=index;
		// hp comes from the optional third field of the first part, or defaults to the block's
		// maxhp.
		cubes[index].hp=compdata1.Length==3?int.Parse(compdata1[2]):blockdata.maxhp;
		calculatecubedamageflag(cubes[index],blockdata);
		cubes[index].cube=cube;
		cubes[index].cubetr=cube.transform;
		if(script!=null) {cubes[index].cubectrl=script;}
		else {cubes[index].cubectrl=cube.GetComponent<IComp>();}
		cubes[index].inuse=true;
		cubes[index].state=parameters[1].Length>0?int.Parse(parameters[1]):0;
		cubes[index].group=blockdata.group==null?0:(datactrl.groupnames.ContainsKey(blockdata.group)?datactrl.groupnames[blockdata.group].id:0);
		// Parenting comes before the local rotation and position are set, so both are expressed in
		// ship space.
		cubes[index].cube.transform.parent=transf; //!IMPORTANT
		// compdata1 is reused here for the position part.
		compdata1=compdata[1].Split(',');
		int rot=compdata1.Length==4?int.Parse(compdata1[3]):0;
		cubes[index].cube.transform.localEulerAngles=90*new Vector3(rot%4,rot%16/4,rot/16);
		cubes[index].direction=DIRECTION.rottodir[rot];
		cubes[index].cube.transform.localPosition=new Vector3(int.Parse(compdata1[0]),int.Parse(compdata1[1]),int.Parse(compdata1[2]));
		cubes[index].cube.name="COMP-"+index+"-"+type;

		// Both tables are keyed by slot index. Dictionary.Add throws on a repeated key, which the
		// filled-slot check above prevents.
		scripts[type].Add(index,cubes[index].cubectrl);
		blocksbytype[type].Add(index,index);

		// Blocks with extra colliders make the ship's combined meshes rebuild.
		if(blockdata.extcolliders!=null && blockdata.extcolliders.Length>0) {
			combinemeshes(false,true);
		}

		string group=blockdata.group;
		int group_id=cubes[index].group;
		if(group!=null && group.Length>0) {
			// Group ids 22 to 26 put the new script into firing lists 1 to 5.
			this.groups[group]+=1;
			if(script!=null) {
				if(group_id==22) {firingdaemon.weaponlist[1].Add(script);}
				else if(group_id==23) {firingdaemon.weaponlist[2].Add(script);}
				else if(group_id==24) {firingdaemon.weaponlist[3].Add(script);}
				else if(group_id==25) {firingdaemon.weaponlist[4].Add(script);}
				else if(group_id==26) {firingdaemon.weaponlist[5].Add(script);}
			}
			// Only the first block of a group, added after the ship has loaded, reruns that
			// group's check.
			if(shipwasloaded2 && this.groups[group]==1) {
				if(group=="reactors") {this.c_ele_reactor();}
				else if(group=="turbines") {this.c_ele_turbine();}
				else if(group=="shields") {this.c_tact_shield();}
				else if(group=="batteries") {
					// Before the battery check, tempconsume is raised so that stored minus
					// tempconsume is at least 60. For example, stored 100 and tempconsume 70 gives
					// a gap of 30, so tempconsume becomes 40.
					if(gridid[0].stored-gridid[0].tempconsume<60) {gridid[0].tempconsume=-60+gridid[0].stored;}
					this.c_ele_bat();
				}
				else if(group=="solarpanels") {this.c_ele_solar();}
				else if(group=="generators") {this.c_ele_generators();}
				else if(group=="electrolyzers") {this.c_ele_electrolyzer();}
				else if(group=="fuelcells") {this.c_ele_fuelcells();}
				else if(group=="transformers") {this.c_ele_transformers();}
				else if(group=="cpns" || group=="antennas" || group=="aicore") {this.c_ctrl_mframe();}
				else if(group=="gatlings") {this.weapupdate("check1");}
				else if(group=="rocketlaunchers") {this.weapupdate("check2");}
				else if(group=="railguns") {this.weapupdate("check3");}
				else if(group=="plasmaguns") {this.weapupdate("check4");}
				else if(group=="hookguns") {this.weapupdate("check5");}
				else if(group=="singularity") {this.c_ctrl_singularity();}
				else if(group=="fusion") {this.c_ctrl_fusion();}
				else if(group=="mfms") {this.engiupdate("check3");}
			}
		}

		if(shipwasloaded2) {
			// && binds tighter than ||, so this matches type 56 or types 89 to 91.
			if(type==56 || type>88 && type<92) {calculatevolume();}
		}

		//COMPONENTS//
		if(cubes[index].cubectrl!=null) {
			// init runs after the block is registered, parented and placed, so the script sees the
			// block already in the ship's tables.
			cubes[index].cubectrl.init(cubes[index].cube,this,index,type);
		}

		//Triggers Calculate Functions
		if(this.shipwasloaded2 && blockdata.triggerpowercalc) {calculateupkeep();}
		if(this.shipwasloaded2 && blockdata.triggermaxshieldcalc) {recalculatemaxshields(); c_tact_shield();}
		if(this.shipwasloaded2 && blockdata.subsystem!=null) {this.calculatesubsyst(true); gensubsystblockarray(); gamectrl.updatetargetstats(true,shipid); this.cockpitupdate("upddispstatstats");}
		if(this.shipwasloaded2 && blockdata.subsystem=="engines") {this.engiupdate("checkall");}

		//HULL SEPARATOR
		if(blockdata.roomseparator.Length>0) {
			this.separatordata.Add(index,type);
			if(this.shipwasloaded2) {
				string ret3=this.spawnhull(this.designtosave,this.wallstosave,this.floorstosave,"","",this.thicknesstosave,this.deckheighttosave);
				if(ret3!="ok") {Debug.LogWarning("Failed to update the hull after block creation:"+ret3);}
			}
		}

		if(this.shipwasloaded2 && group=="rcs") {this.calcrcspositions();}
		if(this.shipwasloaded2 && (type==165 || type==166 || type==167 || type==169 || type==84)) {this.checkairtight(true);}
		if(this.shipwasloaded2 && group=="lifts") {this.onLiftUpdated?.Invoke();}
		// Alien NPC data is refreshed even while the ship is still loading.
		if(blockdata.persistentalien) {this.updatenpc(index);}

		// The particle holder stays inactive while the "build" particle is attached, is then
		// switched on, and is removed after 2 seconds.
		if(spawnparticles) {
			GameObject particleobj=new GameObject();
			particleobj.transform.parent=transf;
			particleobj.transform.localPosition=cubes[index].cube.transform.localPosition-(new Vector3(0,0.3f,0));
			particleobj.transform.localRotation=Quaternion.identity;
			particleobj.SetActive(false);
			datactrl.addparticletoobj(particleobj,"build");
			particleobj.SetActive(true);
			UnityEngine.Object.Destroy(particleobj,2f);
		}

		// Pattern merging and the onBlockBuilt event apply only to blocks added after load.
		if(shipwasloaded2) {
			IntAndVector3IntArray upgdata;
			if(datactrl.upgradeadjacentdata.TryGetValue(type,out upgdata)) {
				checkadjacentupgrade(type,upgdata.index2,upgdata.array);
			}
			this.onBlockBuilt?.Invoke(type);
		}
	}

	/// <summary>
	/// Blocks of the original type are keyed by rounded local position plus a rotation code w = rx
	/// + ry*100 + rz*10000 in whole degrees. For example, (90,180,0) gives 18090. Each pattern
	/// offset is turned into ship space through the candidate's transform, and its block must exist
	/// with the same w. The first candidate with every offset filled is replaced by one
	/// upgradeblock, and the method then returns, so each call merges at most one set.
	/// </summary>
	private void checkadjacentupgrade(int originaltype,int upgradeblock,Vector3Int[] posarray) {
		// A pattern needs at least two blocks of the type.
		if(this.blockcount[originaltype]<2) {return;}

		Dictionary<Vector4Int,Run_Comp> dictmap=new Dictionary<Vector4Int,Run_Comp>();
		foreach(int indexkey in this.scripts[originaltype].Keys) {
			Run_Comp comp=this.cubes[indexkey];
			Transform tr=comp.cube.transform;
			Vector3Int pos=tr.localPosition.RoundToInt();
			Vector3 rot=tr.localEulerAngles;
			dictmap.Add(new Vector4Int(pos.x,pos.y,pos.z,Mathf.RoundToInt(rot.x) + Mathf.RoundToInt(rot.y*100.0f) + Mathf.RoundToInt(rot.z*10000.0f)),comp);
		}

		int[] foundarray=new int[posarray.Length];
		foreach(KeyValuePair<Vector4Int,Run_Comp> keyval in dictmap) {
			if(keyval.Value.inuse && keyval.Value.type==originaltype) {
				Vector4Int key=keyval.Key;
				bool broken=false;
				// The scan for a candidate stops at the first offset with no matching block.
				for(int i=0;!broken && i<posarray.Length;++i) {
					Vector3 worldpos=keyval.Value.cubetr.TransformPoint(posarray[i]);
					Vector3 shippos=this.transf.InverseTransformPoint(worldpos);
					Vector4Int checkkey=new Vector4Int(Mathf.RoundToInt(shippos.x),Mathf.RoundToInt(shippos.y),Mathf.RoundToInt(shippos.z),key.w);
					if(dictmap.ContainsKey(checkkey)) {foundarray[i]=dictmap[checkkey].index;}
					else {broken=true; break;}
				}
				if(!broken) {
					Vector3 rot=keyval.Value.cubetr.localEulerAngles;
					// Removal passes the bypass flag, so per-group recalculations are skipped
					// while the set is swapped out.
					this.destroycube(keyval.Value.index,false,false,false,false,true,true);
					foreach(int i in foundarray) {
						this.destroycube(i,false,false,false,false,true,true);
					}
					this.spawncube(upgradeblock,-1,key.x,key.y,key.z,Mathf.RoundToInt(rot.x),Mathf.RoundToInt(rot.y),Mathf.RoundToInt(rot.z),false);
					return;
				}
			}
		}
	}

	/// <summary>
	/// Red marks damage or breach block types. Yellow means hp is below a third of maxhp: with
	/// maxhp 300, hp 99 gives 297&lt;300 and is yellow, but hp 100 is not.
	/// </summary>
	private void calculatecubedamageflag(Run_Comp comp,Data_Block blockdata) {
		if(comp.hp<blockdata.maxhp || blockdata.isdamage || blockdata.isbreach) {
			comp.isdamaged=(comp.hp<blockdata.maxhp);
			comp.isdamagedred=(blockdata.isdamage || blockdata.isbreach);
			comp.isdamageyellow=(comp.hp*3<blockdata.maxhp);
		} else {
			comp.isdamaged=false;
			comp.isdamagedred=false;
			comp.isdamageyellow=false;
		}
	}

	public void destroycube(int foundindex,bool spawnitems,bool checkmiss,bool spawnblock,bool explosion,bool regeneratehull,bool bypasscalcfromupgrade) {
		GameObject cubeobj=this.cubes[foundindex].cube;

		// A slot with no GameObject is only logged.
		if(cubeobj==null) {
			Debug.Log("Can't destroy block of id:"+foundindex+" because it doesn't exist");
			return;
		}

		if(foundindex==dockport) {
			if(sys_get(565)) {consolectrlpanel(65);}
			else if(sys_get(566)) {consolectrlpanel(66);}
		}
		// Lowering mincubeindex to the freed slot lets the next allocation reuse it.
		if(foundindex<=mincubeindex) {mincubeindex=foundindex;}
		int type=this.cubes[foundindex].type;
		Data_Block blockdata=datactrl.blockiddata[type];

		if(blockdata.seatdata!=null && blockdata.seatdata.Length>0) {
			if(plctrl.seatshipid==this.shipid && plctrl.seatblockid==foundindex) {
				plctrl.setmagboots(20); //must do it before the block's destructor;
			}
		}

		// A player interacting with this block has that GUI closed before the block disappears.
		if(plctrl.interact.isinteracting && plctrl.interact.entitytype==1 && plctrl.interact.entityid==this.shipid && plctrl.interact.blockid==foundindex) {
			plctrl.keyupdate("stopgui");
		}

		this.blockcount[type]-=1;

		// When the last type-154 block goes, a non-kinematic body has its velocities zeroed, and
		// the body is put to sleep in either case.
		if(type==154 && this.blockcount[154]==0) {
			if(!rb.isKinematic) {
				rb.linearVelocity=new Vector3(0,0,0);
				rb.angularVelocity=new Vector3(0,0,0);
			}
			rb.Sleep();
		}

		Dictionary<int,IComp> allscripts=this.scripts[type];
		IComp script=null;

		// onDestroy runs while the block is still registered and its stores are still present.
		if(allscripts.ContainsKey(foundindex)) {
			script=allscripts[foundindex];
			if(script!=null) {
				script.onDestroy(spawnitems);
			}
		}
		allscripts.Remove(foundindex);
		this.blocksbytype[type].Remove(foundindex);

		if(blockdata.inventorysize>0) {
			// Items are dropped only on the server and when spawnitems is set. A loot reference is
			// expanded into items first. Slot 0 is skipped, and every item shares one small random
			// offset of up to ±0.05 from the block's position.
			if(spawnitems && netctrl.isserver) {
				Item[] items=this.storeinv[foundindex];
				if(this.storeinvloot.ContainsKey(foundindex)) {
					items=this.generateinvfromloot(this.storeinvloot[foundindex],items.Length);
				}
				Vec3 pospar=new Vec3(UnityEngine.Random.Range(-0.05f,0.05f),UnityEngine.Random.Range(-0.05f,0.05f),UnityEngine.Random.Range(-0.05f,0.05f));
				for(int i=1;i<items.Length;i++) {
					if(items[i].type>0) {
						gamectrl.spawnitem(-1,items[i],new Vec3(cubeobj.transform.localPosition)+pospar,false,this.shipid,true);
					}
				}
			}
			// Store entries are removed whether or not items were dropped.
			this.storeinv.Remove(foundindex);
			if(this.storeinvloot.ContainsKey(foundindex)) {this.storeinvloot.Remove(foundindex);}
		}

		if(blockdata.growcount>0) {
			this.storegrow1.Remove(foundindex);
		}

		if(blockdata.persistentalien) {
			this.storedialog.Remove(foundindex);
			this.storemiss.Remove(foundindex);
			this.storeservice.Remove(foundindex);
		}

		if(blockdata.persistenttext) {
			this.storestring.Remove(foundindex);
		}

		string group=blockdata.group;
		if(group!=null && group.Length>0) {
			// Weapon scripts leave their firing list according to the group name.
			this.groups[group]-=1;
			if(script!=null) {
				if(group=="gatlings") {this.firingdaemon.weaponlist[1].Remove(script);}
				else if(group=="rocketlaunchers") {this.firingdaemon.weaponlist[2].Remove(script);}
				else if(group=="railguns") {this.firingdaemon.weaponlist[3].Remove(script);}
				else if(group=="plasmaguns") {this.firingdaemon.weaponlist[4].Remove(script);}
				else if(group=="hookguns") {this.firingdaemon.weaponlist[5].Remove(script);}
			}

			// Removing the last block of a group reruns its check unless the removal is part of an
			// upgrade. Any weapon group reruns all five weapon checks plus the reload time.
			if(shipwasloaded2 && this.groups[group]==0 && !bypasscalcfromupgrade) {
				if(group=="reactors") {this.c_ele_reactor();}
				else if(group=="turbines") {this.c_ele_turbine();}
				else if(group=="batteries") {this.c_ele_bat();}
				else if(group=="solarpanels") {this.c_ele_solar();}
				else if(group=="electrolyzers") {this.c_ele_electrolyzer();}
				else if(group=="fuelcells") {this.c_ele_fuelcells();}
				else if(group=="generators") {this.c_ele_generators();}
				else if(group=="transformers") {this.c_ele_transformers();}
				else if(group=="shields") {this.c_tact_shield();}
				else if(group=="cpns" || group=="antennas" || group=="aicore") {this.c_ctrl_mframe();}
				else if(group=="gatlings" || group=="rocketlaunchers" || group=="railguns" || group=="plasmaguns" || group=="hookguns") {this.weapupdate("check1"); this.weapupdate("check2"); this.weapupdate("check3"); this.weapupdate("check4"); this.weapupdate("check5"); calculatereloadtime();}
				else if(group=="singularity") {this.c_ctrl_singularity();}
				else if(group=="fusion") {this.c_ctrl_fusion();}
				else if(group=="mfms") {this.engiupdate("check3");}
			}
		}
		//Triggers Calculate Functions
		if(this.shipwasloaded2 && blockdata.triggerpowercalc && !bypasscalcfromupgrade) {this.calculateupkeep();}
		// In an upgrade removal, both the max-shield and shield recalculations are skipped.
		if(this.shipwasloaded2 && blockdata.triggermaxshieldcalc) {if(!bypasscalcfromupgrade) {this.recalculatemaxshields();} if(!bypasscalcfromupgrade) {this.c_tact_shield();}}

		if(shipwasloaded2) {
			if(type==56 || type>88 && type<92) {calculatevolume();}
		}

		if(blockdata.extcolliders!=null && blockdata.extcolliders.Length>0) {
			this.combinemeshes(false,true);
		}

		// The slot is reset here, but cubeobj still refers to the GameObject for the explosion and
		// the spawn-on-destroy position until it is destroyed below.
		cubes[foundindex].cube=null;
		cubes[foundindex].cubetr=null;
		cubes[foundindex].cubectrl=null;
		cubes[foundindex].hp=0;
		cubes[foundindex].index=0;
		cubes[foundindex].inuse=false;
		cubes[foundindex].state=0;
		cubes[foundindex].type=0;
		cubes[foundindex].group=0;

		if(blockdata.roomseparator.Length>0) {
			this.separatordata.Remove(foundindex);
		}

		if(explosion) {
			// The explosion is placed at the block and parented to the ship, with its volume
			// scaled from the 0–100 setting a1, and is removed after 1.5 seconds.
			GameObject expl=GameObject.Instantiate(refs.vfx.blockexplosion,cubeobj.transform.position,transf.rotation,transf);
			expl.GetComponent<AudioSource>().volume=datactrl.appsettings.a1/100.0f;
			GameObject.Destroy(expl,1.5f);
		}

		// spawnondestroy is "name;x;y;z", and the offset is used only when all four parts exist.
		// The offset is carried through the block's transform, and the position is truncated to
		// whole units. With index -1 and request false, loadcube builds locally into the lowest
		// free slot, which is at most the slot just freed.
		if(spawnblock && blockdata.spawnondestroy!=null && blockdata.spawnondestroy.Length>0) {
			string[] sp=blockdata.spawnondestroy.Split(';');
			Vector3 tval=sp.Length>3?datactrl.parsevector3(sp[1],sp[2],sp[3]):new Vector3();
			Vector3 pos=cubeobj.transform.localPosition+cubeobj.transform.TransformVector(tval);
			string compstr=("-1,"+datactrl.blockdata[sp[0]].index+"|"+((int)(pos.x))+","+((int)(pos.y))+","+((int)(pos.z))+","+(getrot(cubeobj)));
			loadcube(compstr,null,true,true,true,false,true);
			templatecomps="";
		}

		GameObject.Destroy(cubeobj);

		if(this.shipwasloaded2 && blockdata.subsystem!=null) {this.calculatesubsyst(true); gensubsystblockarray(); gamectrl.updatetargetstats(true,shipid); this.cockpitupdate("upddispstatstats");}
		if(this.shipwasloaded2 && blockdata.subsystem=="engines" && !bypasscalcfromupgrade) {this.engiupdate("checkall");}

		// The hull is rebuilt for separators only when the caller asks for it.
		if(blockdata.roomseparator.Length>0) {
			if(regeneratehull) {
				string ret3=this.spawnhull(this.designtosave,this.wallstosave,this.floorstosave,"","",this.thicknesstosave,this.deckheighttosave);
				if(ret3!="ok") {Debug.LogWarning("Failed to update the hull after block destruction:"+ret3);}
			}
		}

		// Losing the last block of a sensor-range type refreshes targeting only for a player
		// docked on this ship with magboots mode 6.
		if(blockcount[type]<1 && datactrl.blocksensorrangeshipstate.ContainsKey(type)) {
			if(plctrl.dockedidship==shipid && plctrl.magboots==6) {canvctrl.targettingset("check");}
		}

		// These updates and the onBlockDestroyed event apply only after the ship has loaded.
		if(this.shipwasloaded2) {
			if(group=="rcs") {this.calcrcspositions();}
			if(type==165 || type==166 || type==167 || type==169 || type==84) {this.checkairtight(true);}
			if(group=="lifts") {this.onLiftUpdated?.Invoke();}
			this.onBlockDestroyed?.Invoke(type);
		}
	}
}
