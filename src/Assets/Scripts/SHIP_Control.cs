/*
 * Sets up a ship's runtime object and, on the server, keeps it targeting enemies as other ships
 * appear or are disabled. init copies the controllers, allocates per-ship arrays and dictionaries
 * and places the transform from packed class data. It then calls buildgizmos to create the child
 * objects and a rigidbody on a separate object, loads grids, systems and blocks, spawns the hull,
 * and runs a chain of recalculations before firing the change delegates. Velocities are applied
 * 0.3 seconds later by a coroutine unless the body has been made kinematic. onshipdestroyed
 * removes the server event handlers that init adds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Rendering.PostProcessing;
using TMPro;
using Steamworks;
using System.IO.Compression;

/// Do not change the order of items in arrays

public partial class SHIP_Control : MonoBehaviour
{

	/// >LISTS
	/// -> gamectrl.gamelists[1] .GAMELIST-SHIPS

	GAME_Control gamectrl;
	/// <summary>
	/// These controller references, together with gamectrl, are assigned at the start of init.
	/// </summary>
	NETWORK_Control netctrl;
	CANVAS_Control canvctrl;
	PLAYER_Control plctrl;
	DATA_Control datactrl;
	REFERENCES_Control refs;
	PDA_Control pdactrl;
	[HideInInspector] public bool isdisabled;
	[HideInInspector] public bool isexplored;
	[HideInInspector] public int maxshipshields1;
	[HideInInspector] public int shipfaction;
	[HideInInspector] public int shipvolume;
	[HideInInspector] public int[] shipshields;
	[HideInInspector] public Sprite shipsprite;
	/// <summary>
	/// systemstats is allocated as 10 by 101 in init and read by index pairs such as [5,94].
	/// systemstatspressable is 9 by 101, and init sets which of its entries start as 1.
	/// </summary>
	[HideInInspector] public int[,] systemstats;
	[HideInInspector] public int[] subsyst;
	public int[,] systemstatspressable;
	/// <summary>
	/// Per-block stores keyed by int, each created empty in init.
	/// </summary>
	public Dictionary<int, Item[]> storeinv;
	public Dictionary<int, string> storeinvloot;
	public Dictionary<int, List<GrowData>> storegrow1;
	public Dictionary<int, List<string>> storedialog;
	public Dictionary<int, List<string>> storemiss;
	public Dictionary<int, string> storestring;
	public Dictionary<int, bool> storeservice;
	[HideInInspector] public bool despawnable;
	/// <summary>
	/// Indexed by each grid's id, so ids must lie between 0 and the number of grid entries minus
	/// one.
	/// </summary>
	[HideInInspector] public Grid[] gridid;
	int consthrrotwater;
	int consthrrotele;
	int consthr;
	[HideInInspector] public int sensorrange;
	int spdboost;
	[HideInInspector] public int spdthr;
	[HideInInspector] public int spdthrrotwater;
	[HideInInspector] public int spdthrrotele;
	[HideInInspector] public int[] blockcount;
	/// <summary>
	/// A fixed pool of 50 Run_Comp entries created in init. onshipdestroyed calls onDestroy only on
	/// entries that are in use and hold a controller.
	/// </summary>
	[HideInInspector] public Run_Comp[] cubes;
	[HideInInspector] int mincubeindex;
	[HideInInspector] public bool shipwasloaded1;
	[HideInInspector] public bool shipwasloaded2;
	[HideInInspector] int layertestbuild;
	[HideInInspector] public Transform targettr;
	[HideInInspector] public int targettype;
	[HideInInspector] public bool targethostile;
	/// <summary>
	/// Both arrays have 15 slots; init fills slots 1 to 14 and leaves slot 0 at its default.
	/// </summary>
	[HideInInspector] public bool[] weaponreloaded;
	[HideInInspector] public float[] reloadtime;
	/// <summary>
	/// Slots 1 to 6 hold the shield prefab's first six children, and slot 0 stays null.
	/// </summary>
	[HideInInspector] public GameObject[] shieldcomps;
	[HideInInspector] public int elevatorfloor1;
	[HideInInspector] public int elevatorfloor2;
	/// <summary>
	/// Hull layout strings in which '|' separates decks and each deck lists four-integer groups.
	/// designtosave also carries a leading field before its first '|'.
	/// </summary>
	public string designtosave;
	public string wallstosave;
	public string floorstosave;
	int timer004s;
	int timer01s;
	int timer032s;
	int timer05s;
	int timer1s;
	[HideInInspector] public bool candock;
	[HideInInspector] public bool candockpx;
	[HideInInspector] public bool candockpy;
	[HideInInspector] public bool candockpz;
	[HideInInspector] public bool candockrx;
	[HideInInspector] public bool candockry;
	[HideInInspector] public bool candockrz;
	[HideInInspector] public Vector3 dockpos;
	[HideInInspector] public Vector3 dockrot;
	float lastcollision;
	[HideInInspector] public bool planethaso2;
	[HideInInspector] public Transform planettransform;
	[HideInInspector] public int incomingmissiles;
	[HideInInspector] public float incomingmissilesdist;
	Transform pltransf;
	Vec3 lastpos;
	Vec3 lastrot;
	bool iscontrolledbyself;
	bool iscontrolledbyclient;
	double lastspeed1;
	double lastspeed2;
	double lastspeed3;
	double lastspeed4;
	/// <summary>
	/// rb sits on a separate object parented to the ship's parent rather than to the ship
	/// transform; buildgizmos creates it.
	/// </summary>
	[HideInInspector] public Rigidbody rb;
	[HideInInspector] FixedJoint rbjoint;
	bool isdockee;
	List<SphereCollider> extcolsphere;
	List<BoxCollider> extcolbox;
	List<BoxCollider> extcolroom;
	[HideInInspector] public Transform shiprb;
	/// <summary>
	/// Parents created in buildgizmos for the hull mesh, hull colliders, walls and deck separators.
	/// </summary>
	GameObject hullparentmesh;
	GameObject hullparentcol;
	GameObject wallparent;
	GameObject decksepparatorparent;
	public Transform horizonhelpertr;
	[HideInInspector] public Transform rdpersplace;
	Transform rdperscore;
	[HideInInspector] public Transform itemlist;
	[HideInInspector] public Transform effectlist;
	[HideInInspector] public Transform transf;
	GameObject lodmesh;
	Vector3 ai_checkpoint;
	Vector3 ai_lastpos;
	float ai_speed;
	int ai_layeraicheck;
	int ai_timer1s;
	int ai_timer05s;
	int ai_timer5s;
	int ai_state;
	bool ai_hasbeeninitiated;
	int cacheplayercountconso2;
	/// <summary>
	/// Listener hooks; the calls in init check each one for null before invoking it.
	/// </summary>
	public intDelegate onDoorCommand;
	public intDelegate onAirlockCommand;
	public voidDelegate onTextChangedCommand;
	public intDelegate onButtonsChangedCommand;
	public voidDelegate onShieldsChanged;
	public voidDelegate onSubSysChanged;
	public voidDelegate Timer1s;
	public voidDelegate Timer01s;
	public voidDelegate Timer05s;
	public voidDelegate onShipDesignChanged;
	public voidDelegate OnTargetChanged;
	public voidDelegate onSizeClassNameChanged;
	public voidDelegate onShipNameChanged;
	public voidDelegate onLiftUpdated;
	public voidDelegate onNavAssistChanged;
	public intDelegate onBlockBuilt;
	public intDelegate onBlockDestroyed;
	public voidDelegate onDockUpdate;
	public voidDelegate apTurretTick;
	float _alignfactor;
	float _lastaimturretssync;

	/// ~ Main part

	/** This function initiates the ship */
	public void init(GAME_Control _gamectrl, NETWORK_Control _netctrl, CANVAS_Control _canvctrl, PLAYER_Control _plctrl, DATA_Control _datactrl, REFERENCES_Control _refs, PDA_Control _pdactrl, Data_Shipclass c, bool allowloot, bool allowai, bool allowcrew, bool _despawnable, int sector, Vec3 center, bool spawnaskinematic)
	{
		// Order matters below. Controllers and containers come first, buildgizmos must run before
		// the coroutine and the kinematic switch that use rb, and designtosave is set before the
		// hull is spawned. Thickness and deck height are stored only after spawnhull, which takes
		// them from c directly.
		shipwasloaded1 = false;
		shipwasloaded2 = false;
		shipid = c.id;
		despawnable = _despawnable;
		transf = transform;
		gamectrl = _gamectrl;
		netctrl = _netctrl;
		canvctrl = _canvctrl;
		plctrl = _plctrl;
		datactrl = _datactrl;
		refs = _refs;
		pdactrl = _pdactrl;
		pltransf = refs.pl.transf;
		// Fixed sizes: 400 block counters and 50 pooled Run_Comp entries, all created up front.
		blockcount = new int[400];
		cubes = new Run_Comp[50];
		for(int i = 0; i < cubes.Length; i ++)
		{
			cubes[i] = new Run_Comp();
		}
		// One dictionary for each block index from 0 to maxblockindex + 1, hence the +2.
		scripts = new Dictionary<int, IComp>[datactrl.maxblockindex+2];
		for(int i = 0; i < scripts.Length; i ++)
		{
			scripts[i] = new Dictionary<int, IComp>();
		}
		blocksbytype = new Dictionary<int, int>[datactrl.maxblockindex+2];
		for(int i = 0; i < blocksbytype.Length; i ++)
		{
			blocksbytype[i] = new Dictionary<int, int>();
		}
		// Layer masks for build overlap tests and AI checks are computed once.
		layertestbuild = LayerMask.GetMask(new string[] {"Build","ShipInt","ShipIntNoCol","Vehicle","Asteroid","OtherPlayer"});
		ai_layeraicheck = LayerMask.GetMask(new string[] {"ShipRB","Shield","Asteroid"});
		storeinv = new Dictionary<int, Item[]>();
		storeinvloot = new Dictionary<int, string>();
		storegrow1 = new Dictionary<int, List<GrowData>>();
		storedialog = new Dictionary<int, List<string>>();
		storemiss = new Dictionary<int, List<string>>();
		storestring = new Dictionary<int, string>();
		storeservice = new Dictionary<int, bool>();
		// Each of the six generator and six consumer power slots gets a new list.
		for(int i = 0; i < 6; i ++)
		{
			powerstringsgen[i] = new List<Vector3Int>();
		}
		for(int i = 0; i < 6; i ++)
		{
			powerstringscons[i] = new List<Vector3Int>();
		}
		// Grids are placed by id, not by list order, so an id at or past the number of entries
		// would be out of range.
		gridid = new Grid[datactrl.grididdata.Count];
		foreach(Data_Grid g in datactrl.grididdata)
		{
			Grid newgrid = new Grid(g);
			gridid[g.id] = newgrid;
		}
		// Every group key from groupfeed1 starts at 0.
		for(int i = 0; i < datactrl.groupfeed1.Length; i ++)//just in case
		{
			groups.Add(datactrl.groupfeed1[i],0);
		}
		transf.parent = gamectrl.gamelists[1].transform;
		name = "SHIP-"+c.id+"-"+c.shipclass;
		gameObject.layer = LayerMask.NameToLayer("Default");
		Vector3 newoffset = ((gamectrl.univ.center3 - center)*gamectrl.universescale).getVector3();// universecenter -> sectorcenter -> targetcenter
		// Stored pose values are scaled integers: position and linear velocity in thousandths,
		// angles and angular velocity in hundredths. For example a stored x of 12500 places the
		// ship 12.5 units along x before the sector offset is added.
		transf.position = new Vector3(c.transf[0],c.transf[1],c.transf[2])*0.001f + newoffset;
		transf.eulerAngles = new Vector3(c.transf[3],c.transf[4],c.transf[5])*0.01f;
		buildgizmos();
		// The coroutine runs on gamectrl and uses rb, which buildgizmos has just created.
		gamectrl.StartCoroutine(delaysetinertia(new Vector3(c.transf[6],c.transf[7],c.transf[8])*0.001f,new Vector3(c.transf[9],c.transf[10],c.transf[11])*0.01f));
		shipshields = new int[7];
		subsyst = new int[6];
		systemstats = new int[10,101];
		systemstatspressable = new int[9,101];
		weaponreloaded = new bool[15];
		reloadtime = new float[15];
		// Weapon slots start reloaded with a reload time of 1.
		for(int i = 1; i <= 14; i ++)
		{
			weaponreloaded[i] = true;
			reloadtime[i] = 1f;
		}
		/// buttonsclickable
		systemstatspressable[4,50] = 1;//building
		systemstatspressable[4,51] = 1;//deleting
		systemstatspressable[4,58] = 1;//personal room
		systemstatspressable[5,40] = 1;//core components
		systemstatspressable[5,43] = 1;//core components
		systemstatspressable[5,45] = 1;//core components
		systemstatspressable[5,47] = 1;//core components
		systemstatspressable[5,49] = 1;//core components
		systemstatspressable[5,58] = 1;//core components
		// All group multipliers start at 1.
		for(int i = 0; i < groupmulty.Length; i ++)//just in case
		{
			groupmulty[i] = 1f;
		}
		for(int i = 54; i < 76; i ++)// computer core screen during route
		{
			systemstatspressable[5,i] = 1;
		}
		for(int i = 50; i < 90; i ++)
		{
			systemstatspressable[7,i] = 1;
		}
		for(int i = 50; i < 60; i ++)
		{
			systemstatspressable[8,i] = 1;
		}
		for(int i = 10; i < 20; i ++)// ship widget ships list
		{
			systemstatspressable[2,i] = 1;
		}
		// A null or empty design falls back to a fixed minimal layout with a warning, so a hull
		// can still be spawned.
		if(c.design == null)
		{
			c.design = "";
		}
		if(c.design.Length == 0)
		{
			c.design = "0|-2,-2,1,8,-2,5,4,1";
			Debug.LogWarning("Missing design for "+c.shipclass);
		}
		designtosave = c.design;
		// The planned design and the grids, systems and blocks are loaded before the hull is
		// built.
		setplanneddesign(c.planneddesign);
		loadgridssystemsblocks(c,allowloot,allowai,allowcrew);
		// A failed hull only logs a warning, and init goes on with the rest of the setup.
		string onmsg = spawnhull(c.design,c.walls,c.floors,"","",c.hullthickness,c.deckheight);
		if(onmsg != "ok")
		{
			Debug.LogWarning(shipclass+" could not spawn its hull, reason:"+onmsg);
		}
		thicknesstosave = c.hullthickness;
		deckheighttosave = c.deckheight;
		// combinemeshes gets true, true here, while the hull editing paths pass true, false.
		combinemeshes(true,true);
		calculateupkeep();
		string dat = "";
		// Builds one update string listing every grid identifier with each of the values 1 to 4,
		// separated by '|'; grids A and B give A|1|A|2|A|3|A|4|B|1|...|B|4. The trailing '|' is
		// cut off with Substring, which needs at least one grid, because an empty string would
		// call Substring(0, -1) and throw.
		foreach(Data_Grid g in datactrl.grididdata)// all grids
		{
			for(int j = 1; j < 5; j ++)
			{
				dat = dat+g.identifier+"|"+j+"|";
			}
		}
		consumepowerupdater(dat.Substring(0,dat.Length-1));
		calculatesubsyst(false);
		gensubsystblockarray();
		calculatereloadtime();
		c_ctrl_mframe();
		c_ctrl_doors();
		c_ctrl_lpads();
		c_ctrl_cargodoors();
		c_ctrl_airlocks();
		// Button-change listeners are called with 1, 2, 3, 4, 6 and 7; 5 is not sent here.
		if(onButtonsChangedCommand!=null){onButtonsChangedCommand(1);}
		if(onButtonsChangedCommand!=null){onButtonsChangedCommand(2);}
		if(onButtonsChangedCommand!=null){onButtonsChangedCommand(3);}
		if(onButtonsChangedCommand!=null){onButtonsChangedCommand(4);}
		if(onButtonsChangedCommand!=null){onButtonsChangedCommand(6);}
		if(onButtonsChangedCommand!=null){onButtonsChangedCommand(7);}
		if(onShieldsChanged!=null){onShieldsChanged();}
		// Each grid is triggered once after loading.
		foreach(Grid g in gridid)
		{
			g.triggerAll();
		}
		// NEEDED ON CLIENT TOO:
		cockpitupdate("upddispstatinit");
		calculatepowerstring();
		checkairtight(false);
		calcrcspositions();
		if(onLiftUpdated!=null){onLiftUpdated();}
		// RCS positions are calculated now and again 0.01 seconds later through gamectrl.delayrun.
		gamectrl.delayrun(calcrcspositions,0.01f);
		foreach(IntAndVector3IntArray vec in datactrl.upgradeadjacentdata.Values)
		{
			checkadjacentupgrade(vec.index1,vec.index2,vec.array);
		}
		// A kinematic body also makes delaysetinertia skip the stored velocities when it fires.
		if(spawnaskinematic)
		{
			rb.isKinematic = true;
		}
		// Only the server follows other ships for auto-targeting, and onshipdestroyed removes
		// these handlers under the same check.
		if(netctrl.isserver)
		{
			gamectrl.onShipDisabled += onothershipdisabled;
			gamectrl.onShipSpawned += onothershipspawned;
		}
		// Block listeners are fired with -1 instead of a block index.
		if(onBlockBuilt!=null){onBlockBuilt(-1);}
		if(onBlockDestroyed!=null){onBlockDestroyed(-1);}
		if(systemstats[5,66] == 1 && isdockee)// debug docks
		{
			gamectrl.delayrun(_net_debugdock,0f);
		}
	}

	/** Ship has been destroyed but still lingers around */
	public void onshipdestroyed()
	{
		// Mirrors the server-only subscription made in init.
		if(netctrl.isserver)
		{
			gamectrl.onShipDisabled -= onothershipdisabled;
			gamectrl.onShipSpawned -= onothershipspawned;
		}
		// Only pooled entries that are in use and hold a controller get onDestroy(false).
		foreach(Run_Comp r in cubes)
		{
			if(r.inuse && r.cubectrl != null)
			{
				r.cubectrl.onDestroy(false);
			}
		}
	}

	/** Another ship was disabled */
	void onothershipdisabled(int othershipid)
	{
		// Ids that are no longer in gamectrl.ships are ignored.
		if(!gamectrl.ships.ContainsKey(othershipid)){return;}
		if(targetid == othershipid && targettype == 1)
		{
			SHIP_Control otherscript = gamectrl.ships[targetid];
			// Hostility is recomputed from the politics table read as [other, own]: the target is
			// hostile when it is not disabled and the value is -200 or lower. So -200 counts as
			// hostile here, while the retarget test below needs a value strictly below -200 and
			// reads the table as [own, other].
			targethostile = !otherscript.isdisabled && !(gamectrl.univ.politics[otherscript.shipfaction,shipfaction] > -200);
			if(systemstats[5,94] == 1 && systemstats[5,95] == 1)// nav assist ship is handled remotely, and the local command does not affect other players nav assist state
			{
				SHIP_Control enemyship = gamectrl.ships[othershipid];
				if(gamectrl.univ.politics[shipfaction,enemyship.shipfaction] < -200)// target new nearest ship with hostile relation
				{
					// gamectrl.targetship picks the nearest enemy within sensor range, and the
					// choice is sent as a networked command. The player gets the sound and popup
					// only when docked on this ship.
					networkcommand("settargetship",gamectrl.targetship(shipid,sensorrange,"enemy"),null,true);
					if(plctrl.dockedidship == shipid)
					{
						gamectrl.audiomanager("targetselect");
						plctrl.popuptext("Hostile lock on.");
					}
				}
			}
		}
	}

	/** Another ship was spawned */
	void onothershipspawned(int othershipid)
	{
		// A new spawn starts a search only when the current target is no longer a valid hostile.
		// searchfornew stays true unless the target is a ship still listed, below -200 in politics
		// and not disabled.
		if(systemstats[7,53] == 1 && systemstats[5,94] == 1)// auto pick enemy ships
		{
			// target has become invalid
			bool searchfornew = true;
			if(targettype == 1 && gamectrl.ships.ContainsKey(targetid))
			{
				SHIP_Control otherscript = gamectrl.ships[targetid];
				if(gamectrl.univ.politics[shipfaction,otherscript.shipfaction] < -200 && !otherscript.isdisabled)
				{
					searchfornew = false;
				}
			}
			// The spawned ship only acts as a trigger: the command targets the nearest enemy from
			// targetship, which may be a different ship, and a result of -1 sends nothing.
			if(searchfornew && gamectrl.ships.ContainsKey(othershipid))
			{
				SHIP_Control otherscript = gamectrl.ships[othershipid];
				if(gamectrl.univ.politics[shipfaction,otherscript.shipfaction] < -200 && !otherscript.isdisabled)
				{
					int newtarget = gamectrl.targetship(shipid,sensorrange,"enemy");
					if(newtarget > -1)// target new nearest ship with hostile relation
					{
						networkcommand("settargetship",newtarget,null,true);
						if(plctrl.dockedidship == shipid)
						{
							gamectrl.audiomanager("targetselect");
							plctrl.popuptext("Hostile lock on.");
						}
					}
				}
			}
		}
	}

	/** Handle inertia delay isKinematic */
	System.Collections.IEnumerator delaysetinertia(Vector3 velo,Vector3 angvelo)
	{
		// Waits 0.3 seconds before applying the stored velocities; a body that is kinematic by
		// then gets none.
		yield return new WaitForSeconds(0.3f);
		if(!rb.isKinematic)
		{
			rb.linearVelocity = velo;
			rb.angularVelocity = angvelo;
		}
	}

	/// ~ Part 1

	void buildgizmos()
	{
		// Creates the child objects the ship uses, each parented to the ship transform with zero
		// local offset and rotation unless noted; the rigidbody object is the exception.
		GameObject obj;
		int layerDefault = LayerMask.NameToLayer("Default");
		int layerShipRB = LayerMask.NameToLayer("ShipRB");
		int layerWall;
		int layerHull;
		obj = new GameObject("Horizont helper");
		horizonhelpertr = obj.transform;
		horizonhelpertr.parent = transf;
		horizonhelpertr.localPosition = new Vector3(0,0,0);
		// The physics body is a separate object on layer ShipRB, parented to the ship's own parent
		// and placed at its pose, so it is not a child of the ship transform. Its collisions call
		// OnCollision.
		obj = new GameObject("RB-"+shipid);
		obj.layer = layerShipRB;
		shiprb = obj.transform;
		shiprb.parent = transf.parent;
		shiprb.position = transf.position;
		shiprb.rotation = transf.rotation;
		shiprb.gameObject.AddComponent<OnCollissionEnter>().init(OnCollision);
		rb = obj.AddComponent<Rigidbody>();
		// maxAngularVelocity is in radians per second, so maxshiprotation acts as turns per
		// second: 0.5 gives about 3.14 rad/s. The body has no gravity, no damping and a mass of
		// 50000.
		rb.maxAngularVelocity = 2*(float)Math.PI*datactrl.maxshiprotation;
		rb.useGravity = false;
		rb.angularDamping = 0f;
		rb.linearDamping = 0f;
		rb.mass = 50000f;
		extcolroom = new List<BoxCollider>();
		extcolbox = new List<BoxCollider>();
		extcolsphere = new List<SphereCollider>();
		obj = new GameObject("3rd pers core");
		obj.layer = layerDefault;
		rdperscore = obj.transform;
		rdperscore.parent = transf;
		rdperscore.localPosition = new Vector3(0,0,0);
		rdperscore.localRotation = Quaternion.identity;
		obj = new GameObject("3rd pers place");
		obj.layer = layerDefault;
		rdpersplace = obj.transform;
		rdpersplace.parent = rdperscore;
		// The third-person place sits 4 units up and 28 back from its core in local space.
		rdpersplace.localPosition = new Vector3(0,4,-28f);
		rdpersplace.localRotation = Quaternion.identity;
		obj = new GameObject("ItemList");
		itemlist = obj.transform;
		itemlist.parent = transf;
		itemlist.localPosition = new Vector3(0,0,0);
		itemlist.localRotation = Quaternion.identity;
		obj.layer = layerDefault;
		obj = new GameObject("EffectList");
		effectlist = obj.transform;
		effectlist.parent = transf;
		effectlist.localPosition = new Vector3(0,0,0);
		effectlist.localRotation = Quaternion.identity;
		obj.layer = layerDefault;
		rcspos.init(transf,datactrl);
		rcsrot.init(transf,datactrl);
		// The LOD mesh is created inactive and without shadows, using the shared hull material.
		lodmesh = new GameObject("LodMesh");
		lodmesh.layer = LayerMask.NameToLayer("ShipLOD");
		lodmesh.transform.parent = transf;
		lodmesh.transform.localPosition = new Vector3(0,0,0);
		lodmesh.transform.localRotation = Quaternion.identity;
		lodmesh.AddComponent<MeshFilter>();
		MeshRenderer lodr = lodmesh.AddComponent<MeshRenderer>();
		lodr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		lodr.receiveShadows = false;
		lodr.sharedMaterial = datactrl.materialdata["hulltriplanar"];
		lodmesh.SetActive(false);
		shieldcomps = new GameObject[7];
		// The shield prefab must have at least six children, and child i-1 goes to slot i.
		obj = Instantiate(refs.prefab.shieldprefab);
		obj.name = "SHIELD";
		obj.layer = layerDefault;
		obj.transform.parent = transf;
		obj.transform.localPosition = new Vector3(0,0,0);
		obj.transform.localRotation = Quaternion.identity;
		for(int i = 1; i < 7; i ++)
		{
			shieldcomps[i] = obj.transform.GetChild(i-1).gameObject;
		}
		layerHull = LayerMask.NameToLayer("ShipHull");
		layerWall = LayerMask.NameToLayer("ShipWall");
		// The hull mesh and collider parents share layer ShipHull, and only the mesh parent gets a
		// renderer; the wall and deck separator parents use ShipWall. All these renderers take
		// hulltriplanar through sharedMaterial, so any change to that material shows on each of
		// them.
		hullparentmesh = new GameObject();
		hullparentmesh.transform.parent = transf;
		hullparentmesh.transform.localPosition = new Vector3(0,0,0);
		hullparentmesh.transform.localRotation = Quaternion.identity;
		hullparentmesh.name = "Hull Mesh";
		hullparentmesh.layer = layerHull;
		hullparentmesh.AddComponent<MeshFilter>();
		MeshRenderer hmr = hullparentmesh.AddComponent<MeshRenderer>();
		hmr.sharedMaterial = datactrl.materialdata["hulltriplanar"];
		hullparentcol = new GameObject();
		hullparentcol.transform.parent = transf;
		hullparentcol.transform.localPosition = new Vector3(0,0,0);
		hullparentcol.transform.localRotation = Quaternion.identity;
		hullparentcol.name = "HULL-0";
		hullparentcol.layer = layerHull;
		wallparent = new GameObject();
		wallparent.transform.parent = transf;
		wallparent.transform.localPosition = new Vector3(0,0,0);
		wallparent.transform.localRotation = Quaternion.identity;
		wallparent.name = "WALL-3";
		wallparent.layer = layerWall;
		wallparent.AddComponent<MeshFilter>();
		MeshRenderer wmr = wallparent.AddComponent<MeshRenderer>();
		wmr.sharedMaterial = datactrl.materialdata["hulltriplanar"];
		decksepparatorparent = new GameObject();
		decksepparatorparent.transform.parent = transf;
		decksepparatorparent.transform.localPosition = new Vector3(0,0,0);
		decksepparatorparent.transform.localRotation = Quaternion.identity;
		decksepparatorparent.name = "DECK-4";
		decksepparatorparent.layer = layerWall;
		decksepparatorparent.AddComponent<MeshFilter>();
		MeshRenderer dmr = decksepparatorparent.AddComponent<MeshRenderer>();
		dmr.sharedMaterial = datactrl.materialdata["hulltriplanar"];
	}
}
