using System;
using System.Collections.Generic;
using UnityEngine;

public partial class SHIP_Control : MonoBehaviour
{
	public delegate void voidDelegate();
	public delegate void intDelegate(int i);

	//------------------------------IDENTITY------------------------------
	[HideInInspector] public int shipid;
	[HideInInspector] public string shipname = "";
	[HideInInspector] public string shipclass = "";
	[HideInInspector] public string shipsize = "";
	[HideInInspector] public List<int> npcsthatdontsell = new List<int>();

	//------------------------------BLOCKS------------------------------
	/// block scripts by block type, then by block index (cubes[])
	public Dictionary<int, IComp>[] scripts;
	/// block indexes by block type
	public Dictionary<int, int>[] blocksbytype;
	/// block count by group name (datactrl.groupfeed1)
	public Dictionary<string, int> groups = new Dictionary<string, int>();
	/// power multiplier by group id (GroupData.id)
	public float[] groupmulty = new float[64];
	/// room separating blocks: block index -> block type
	public Dictionary<int, int> separatordata = new Dictionary<int, int>();
	[HideInInspector] public int[] subsystblocks = new int[0];
	[HideInInspector] public string subsystblockdamagetext = "";
	public List<Vector3Int>[] powerstringsgen = new List<Vector3Int>[6];
	public List<Vector3Int>[] powerstringscons = new List<Vector3Int>[6];
	[HideInInspector] public int powerstringversion;

	//------------------------------TEMPLATES------------------------------
	/// name of the design order the part came from, "" once the part was changed
	[HideInInspector] public string templatecomps = "";
	[HideInInspector] public string templatedesign = "";
	[HideInInspector] public string templatewalls = "";
	[HideInInspector] public string templatefloors = "";
	[HideInInspector] public string templatemiss = "";
	[HideInInspector] public string templatedialog = "";
	[HideInInspector] public string planneddesign = "";
	List<Vector6Int> planneddesignvolume = new List<Vector6Int>();

	//------------------------------HULL------------------------------
	[HideInInspector] public float thicknesstosave = 0.2f;
	[HideInInspector] public int deckheighttosave = 2;
	/// inside volumes: lower corner, size and deck, in ship space
	Vector3[] isinsidecenter = new Vector3[0];
	Vector3[] isinsidesize = new Vector3[0];
	int[] isinsidedeck = new int[0];
	[HideInInspector] public float shiplength;
	[HideInInspector] public bool airtight;
	List<BoxCollider> hullcols = new List<BoxCollider>();
	List<BoxCollider> wallcols = new List<BoxCollider>();
	List<BoxCollider> deckcols = new List<BoxCollider>();

	//------------------------------BREACHES------------------------------
	public Dictionary<int, BreachData> breaches = new Dictionary<int, BreachData>();
	public List<BreachData> breaches_list = new List<BreachData>();
	Dictionary<Vector4Int, BreachData> breachdict = new Dictionary<Vector4Int, BreachData>();
	int maxbreachid;
	/// neighbour offsets in the order of the breach directions: up, down, left, right, forward, back
	static readonly Vector3Int[] _breach_directions = new Vector3Int[] { new Vector3Int(0, 1, 0), new Vector3Int(0, -1, 0), new Vector3Int(-1, 0, 0), new Vector3Int(1, 0, 0), new Vector3Int(0, 0, 1), new Vector3Int(0, 0, -1) };

	//------------------------------DOCK/TARGET------------------------------
	[HideInInspector] public int dockship = -1;
	[HideInInspector] public int dockport = -1;
	[HideInInspector] public int targetid = -1;
	int tryloadtargetid = -10;
	int tryloadtargettype = -10;

	//------------------------------MOVEMENT------------------------------
	[HideInInspector] public bool ismoving;
	[HideInInspector] public float playerorderedmove;
	[HideInInspector] public float playerorderedrot;
	[HideInInspector] public float playerorderedrotlimit;
	[HideInInspector] public float spdboostlimitprocentage = 1f;
	[HideInInspector] public float disttoground = -1;
	[HideInInspector] public float disttospace = -1;
	[HideInInspector] public float disttoatmosphere = -1;
	[HideInInspector] public int orbitspeed = 1;
	[HideInInspector] public int orbittime = 1;
	[HideInInspector] public int levelofdetail;
	public ShipStats shipstats = new ShipStats();
	public NavAssist navassist = new NavAssist();
	public RCS rcspos = new RCS();
	public RCS rcsrot = new RCS();

	//------------------------------WEAPONS/AI------------------------------
	public FiringDaemon firingdaemon = new FiringDaemon();
	bool ai_onleft;
	bool ai_flipflop;
	bool ai_canmove;
	bool ai_inrange;
	bool ai_hasturrets;
	float ai_maxrange;
	bool ai_turretsalligned;
	bool ai_turretsalligned_temp;
	Vector3 _lastaimturretdir;
	static readonly string[] weapongroups = new string[] { "", "gatlings", "rocketlaunchers", "railguns", "plasmaguns", "hookguns" };

	public class ShipStats
	{
		public int lenx;
		public int leny;
		public int deckcount;
		public int volume;
		public int boost;
		public int boostreverse;
		public int boostvertical;
		public int boostreal;
		public int h2consumption;
		public int mov;
		public int rot;
		public int version;
	}

	public class NavAssist
	{
		public bool navassistonline;
		public bool hastarget;
		public int boost;
		public long deltav;
		public float distance;
		public float angle;
		public float speed;
		public int deceldist;
		public int deceltime;
		public int liniareta;
		public int timephase1;
		public int procphase1;
		public int timephase2;
		public int peakspd;
		public bool arrived;
		public bool aligned;
		public bool hasboosters;
		public bool allowprint;
	}

	/** Weapon groups 1-5 (gatlings, rocket launchers, railguns, plasma guns, hook guns) fired by the server */
	public class FiringDaemon
	{
		public float lastfire;
		public float[] fireweaponuntil = new float[6];
		public int[] playerid = new int[6];
		public List<IComp>[] weaponlist = new List<IComp>[] { new List<IComp>(), new List<IComp>(), new List<IComp>(), new List<IComp>(), new List<IComp>(), new List<IComp>() };
	}

	/** RCS thruster puffs: 6 directions, each a list of thruster positions in ship space (calcrcspositions) */
	public class RCS
	{
		public List<Vector3>[] pos = new List<Vector3>[6];
		public List<Quaternion>[] rot = new List<Quaternion>[6];
		public List<float>[] scale = new List<float>[6];
		Transform transf;
		DATA_Control datactrl;
		float[] lastactive = new float[] { -1, -1, -1, -1, -1, -1 };
		bool[] shown = new bool[6];
		List<GameObject>[] puffs = new List<GameObject>[6];
		List<Vector3>[] builtfor = new List<Vector3>[6];
		//exhaust direction of translation thrusters by direction index
		static readonly Quaternion[] exhaust = new Quaternion[] { Quaternion.LookRotation(Vector3.forward), Quaternion.LookRotation(Vector3.back), Quaternion.LookRotation(Vector3.right), Quaternion.LookRotation(Vector3.left), Quaternion.LookRotation(Vector3.up, Vector3.back), Quaternion.LookRotation(Vector3.down, Vector3.forward) };

		public void init(Transform _transf, DATA_Control _datactrl)
		{
			transf = _transf;
			datactrl = _datactrl;
			for (int i = 0; i < 6; i++)
			{
				pos[i] = new List<Vector3>();
				rot[i] = new List<Quaternion>();
				scale[i] = new List<float>();
				puffs[i] = new List<GameObject>();
			}
		}
		public void activate(int direction)
		{
			lastactive[direction] = Time.time;
		}
		/// directions firing now as bits (Msg_16 rcs1/rcs2)
		public int getall()
		{
			int bits = 0;
			for (int i = 0; i < 6; i++)
			{
				if (shown[i]) { bits |= 1 << i; }
			}
			return bits;
		}
		public void setall(int bits)
		{
			for (int i = 0; i < 6; i++)
			{
				if ((bits & (1 << i)) != 0) { activate(i); }
			}
		}
		public void fixedupdate(bool isrot)
		{
			if (transf == null) { return; }
			float time = Time.time;
			for (int i = 0; i < 6; i++)
			{
				if (builtfor[i] != pos[i])//positions recalculated, respawn the puffs
				{
					foreach (GameObject go in puffs[i]) { UnityEngine.Object.Destroy(go); }
					puffs[i].Clear();
					builtfor[i] = pos[i];
					shown[i] = false;
				}
				bool on = lastactive[i] >= 0 && time - lastactive[i] < 0.1f;
				if (on == shown[i]) { continue; }
				shown[i] = on;
				if (on && puffs[i].Count == 0 && pos[i] != null)
				{
					for (int j = 0; j < pos[i].Count; j++)
					{
						GameObject go = new GameObject("RCS-" + i);
						go.layer = LayerMask.NameToLayer("Effect");
						go.transform.parent = transf;
						go.transform.localPosition = pos[i][j];
						go.transform.localRotation = isrot && j < rot[i].Count ? rot[i][j] : exhaust[i];
						go.transform.localScale = Vector3.one * (j < scale[i].Count ? scale[i][j] : 1f);
						datactrl.addparticletoobj(go, "rcs");
						puffs[i].Add(go);
					}
				}
				foreach (GameObject go in puffs[i])
				{
					if (go != null) { go.SetActive(on); }
				}
			}
		}
	}

	//------------------------------HULL------------------------------

	static int floordiv(int a, int b)
	{
		return a >= 0 ? a / b : -((-a + b - 1) / b);
	}

	/** Builds the hull from the design (decks of x,z,lx,lz rectangles over the base height), the walls (x,z,rot,length per deck)
	 * and the floors (x,z,lx,lz per deck, between a deck and the next), adds the hullspot box and cuts the hullclear box (x,y,z,lx,ly,lz).
	 * Makes the hull, wall and deck meshes and colliders, the inside volumes, the ship stats and sprite. Returns "ok", "nohull" or the error. */
	public string spawnhull(string design, string walls, string floors, string hullspot, string hullclear, float hullthickness, int deckheight)
	{
		if (design == null || design.Length < 1) { return "Missing hull design."; }
		if (deckheight < 1) { return "Invalid deck height:" + deckheight; }
		if (hullthickness <= 0) { hullthickness = 0.01f; }
		walls = walls ?? "";
		floors = floors ?? "";
		hullspot = hullspot ?? "";
		hullclear = hullclear ?? "";

		//parse design
		string[] decks = design.Split('|');
		int basey;
		if (!int.TryParse(decks[0], out basey)) { return "Invalid hull design base:" + decks[0]; }
		List<List<int[]>> deckrects = new List<List<int[]>>();
		for (int l = 1; l < decks.Length; l++)
		{
			List<int[]> rects = parserects(decks[l]);
			if (rects == null) { return "Invalid hull design at deck " + l + "."; }
			deckrects.Add(rects);
		}
		List<string> walldecks = new List<string>(walls.Split('|'));
		List<string> floordecks = new List<string>(floors.Split('|'));

		//grid bounds, grown by the edited boxes
		int[] spot = parsebox(hullspot);
		int[] clear = parsebox(hullclear);
		if (hullspot.Length > 0 && spot == null) { return "Invalid hull spot:" + hullspot; }
		if (hullclear.Length > 0 && clear == null) { return "Invalid hull clear:" + hullclear; }
		int minx = int.MaxValue, maxx = int.MinValue, minz = int.MaxValue, maxz = int.MinValue;
		foreach (List<int[]> rects in deckrects)
		{
			foreach (int[] r in rects)
			{
				minx = Mathf.Min(minx, r[0]); maxx = Mathf.Max(maxx, r[0] + r[2] - 1);
				minz = Mathf.Min(minz, r[1]); maxz = Mathf.Max(maxz, r[1] + r[3] - 1);
			}
		}
		if (spot != null)
		{
			minx = Mathf.Min(minx, spot[0]); maxx = Mathf.Max(maxx, spot[0] + spot[3] - 1);
			minz = Mathf.Min(minz, spot[2]); maxz = Mathf.Max(maxz, spot[2] + spot[5] - 1);
			//spot y is given one deck above its base (deck number in the design string)
			int first = floordiv(spot[1] - basey, deckheight) - 1;
			int last = first + spot[4] - 1;
			while (first < 0)
			{
				deckrects.Insert(0, new List<int[]>());
				walldecks.Insert(0, "");
				floordecks.Insert(0, "");
				basey -= deckheight;
				first++;
				last++;
			}
			while (deckrects.Count <= last) { deckrects.Add(new List<int[]>()); }
		}
		if (minx > maxx) { return "nohull"; }
		int nx = maxx - minx + 3, nz = maxz - minz + 3, nd = deckrects.Count;
		int ox = minx - 1, oz = minz - 1;
		bool[,,] occ = new bool[nd, nx, nz];
		for (int d = 0; d < nd; d++)
		{
			foreach (int[] r in deckrects[d])
			{
				for (int x = r[0]; x < r[0] + r[2]; x++)
				{
					for (int z = r[1]; z < r[1] + r[3]; z++) { occ[d, x - ox, z - oz] = true; }
				}
			}
		}
		bool edited = false;
		int[][] boxes = new int[][] { spot, clear };
		for (int b = 0; b < 2; b++)
		{
			int[] box = boxes[b];
			if (box == null) { continue; }
			int first = floordiv(box[1] - basey, deckheight) - 1;
			for (int d = first; d < first + box[4]; d++)
			{
				if (d < 0 || d >= nd) { continue; }
				for (int x = box[0]; x < box[0] + box[3]; x++)
				{
					for (int z = box[2]; z < box[2] + box[5]; z++)
					{
						if (x - ox < 0 || x - ox >= nx || z - oz < 0 || z - oz >= nz) { continue; }
						occ[d, x - ox, z - oz] = b == 0;
						edited = true;
					}
				}
			}
		}

		//drop empty decks at the bottom and the top
		int lowest = -1, highest = -1;
		for (int d = 0; d < nd; d++)
		{
			bool any = false;
			for (int x = 0; x < nx && !any; x++)
			{
				for (int z = 0; z < nz && !any; z++) { any = occ[d, x, z]; }
			}
			if (any) { if (lowest < 0) { lowest = d; } highest = d; }
		}
		if (lowest < 0) { return "nohull"; }
		if (lowest > 0 || highest < nd - 1)
		{
			int newnd = highest - lowest + 1;
			bool[,,] trimmed = new bool[newnd, nx, nz];
			for (int d = 0; d < newnd; d++)
			{
				for (int x = 0; x < nx; x++)
				{
					for (int z = 0; z < nz; z++) { trimmed[d, x, z] = occ[d + lowest, x, z]; }
				}
			}
			occ = trimmed;
			for (int i = 0; i < lowest; i++)
			{
				if (walldecks.Count > 0) { walldecks.RemoveAt(0); }
				if (floordecks.Count > 0) { floordecks.RemoveAt(0); }
			}
			basey += lowest * deckheight;
			nd = newnd;
			edited = true;
		}

		//decks as merged rectangles: design string and inside volumes
		List<int[]>[] merged = new List<int[]>[nd];
		List<Vector3> volcorner = new List<Vector3>();
		List<Vector3> volsize = new List<Vector3>();
		List<int> voldeck = new List<int>();
		int volume = 0;
		for (int d = 0; d < nd; d++)
		{
			bool[,] mask = new bool[nx, nz];
			for (int x = 0; x < nx; x++)
			{
				for (int z = 0; z < nz; z++) { mask[x, z] = occ[d, x, z]; }
			}
			merged[d] = mergerects(mask, nx, nz);
			foreach (int[] r in merged[d])
			{
				volcorner.Add(new Vector3(r[0] + ox - 0.5f, basey + d * deckheight - 0.5f, r[1] + oz - 0.5f));
				volsize.Add(new Vector3(r[2], deckheight, r[3]));
				voldeck.Add(d);
				volume += r[2] * r[3] * deckheight;
			}
		}
		if (edited)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(basey);
			for (int d = 0; d < nd; d++)
			{
				sb.Append('|');
				for (int i = 0; i < merged[d].Count; i++)
				{
					int[] r = merged[d][i];
					sb.Append((i > 0 ? "," : "") + (r[0] + ox) + "," + (r[1] + oz) + "," + r[2] + "," + r[3]);
				}
			}
			design = sb.ToString();
			walls = string.Join("|", walldecks);
			floors = string.Join("|", floordecks);
		}

		//room separators open the walls and floors they stand in
		List<Vector3Int> sepwall = new List<Vector3Int>();
		List<Vector3Int> sepfloor = new List<Vector3Int>();
		List<Vector3Int> sepdir = new List<Vector3Int>();
		foreach (int index in separatordata.Keys)
		{
			if (index < 0 || index >= cubes.Length || !cubes[index].inuse || cubes[index].cube == null) { continue; }
			Transform t = cubes[index].cube.transform;
			Vector3 fwd = t.localRotation * Vector3.forward;
			Vector3Int p = t.localPosition.RoundToInt();
			if (Mathf.Abs(fwd.y) > 0.7f) { sepfloor.Add(p); }
			else
			{
				sepwall.Add(p);
				sepdir.Add(Mathf.Abs(fwd.x) > Mathf.Abs(fwd.z) ? new Vector3Int(1, 0, 0) : new Vector3Int(0, 0, 1));
			}
		}

		float t2 = hullthickness;
		List<Vector3> hullmin = new List<Vector3>();
		List<Vector3> hullmax = new List<Vector3>();
		hullslabs(occ, ox, oz, basey, deckheight, t2, hullmin, hullmax);

		//walls: rot 0 along x on the +z side of cells x+1..x+len, rot 1 along z on the -x side of cells z..z+len-1
		List<Vector3> wallmin = new List<Vector3>();
		List<Vector3> wallmax = new List<Vector3>();
		for (int d = 0; d < walldecks.Count && d < nd; d++)
		{
			string[] w = walldecks[d].Split(',');
			float y0 = basey + d * deckheight - 0.5f;
			for (int i = 0; i + 3 < w.Length; i += 4)
			{
				int x1, z1, rot, len;
				if (!int.TryParse(w[i], out x1) || !int.TryParse(w[i + 1], out z1) || !int.TryParse(w[i + 2], out rot) || !int.TryParse(w[i + 3], out len))
				{
					return "Invalid walls at deck " + d + ".";
				}
				int runstart = 0;
				for (int u = 0; u <= len; u++)
				{
					bool cut = u == len;
					if (!cut)
					{
						for (int s = 0; s < sepwall.Count && !cut; s++)
						{
							Vector3Int p = sepwall[s];
							if (p.y < basey + d * deckheight || p.y >= basey + (d + 1) * deckheight) { continue; }
							if (rot == 0) { cut = sepdir[s].z == 1 && p.x == x1 + 1 + u && (p.z == z1 || p.z == z1 + 1); }
							else { cut = sepdir[s].x == 1 && p.z == z1 + u && (p.x == x1 || p.x == x1 - 1); }
						}
					}
					if (!cut) { continue; }
					if (u > runstart)
					{
						if (rot == 0)
						{
							wallmin.Add(new Vector3(x1 + runstart + 0.5f, y0, z1 + 0.5f - t2 * 0.5f));
							wallmax.Add(new Vector3(x1 + u + 0.5f, y0 + deckheight, z1 + 0.5f + t2 * 0.5f));
						}
						else
						{
							wallmin.Add(new Vector3(x1 - 0.5f - t2 * 0.5f, y0, z1 + runstart - 0.5f));
							wallmax.Add(new Vector3(x1 - 0.5f + t2 * 0.5f, y0 + deckheight, z1 + u - 0.5f));
						}
					}
					runstart = u + 1;
				}
			}
		}

		//floors: plates between deck d and the next, centred on the boundary as the walls are
		List<Vector3> floormin = new List<Vector3>();
		List<Vector3> floormax = new List<Vector3>();
		for (int d = 0; d < floordecks.Count && d < nd; d++)
		{
			List<int[]> rects = parserects(floordecks[d]);
			if (rects == null) { return "Invalid floors at deck " + d + "."; }
			if (rects.Count == 0) { continue; }
			int fminx = int.MaxValue, fmaxx = int.MinValue, fminz = int.MaxValue, fmaxz = int.MinValue;
			foreach (int[] r in rects)
			{
				fminx = Mathf.Min(fminx, r[0]); fmaxx = Mathf.Max(fmaxx, r[0] + r[2] - 1);
				fminz = Mathf.Min(fminz, r[1]); fmaxz = Mathf.Max(fmaxz, r[1] + r[3] - 1);
			}
			int fx = fmaxx - fminx + 1, fz = fmaxz - fminz + 1;
			bool[,] mask = new bool[fx, fz];
			foreach (int[] r in rects)
			{
				for (int x = r[0]; x < r[0] + r[2]; x++)
				{
					for (int z = r[1]; z < r[1] + r[3]; z++) { mask[x - fminx, z - fminz] = true; }
				}
			}
			int top = basey + (d + 1) * deckheight;
			foreach (Vector3Int p in sepfloor)
			{
				if ((p.y == top - 1 || p.y == top) && p.x >= fminx && p.x <= fmaxx && p.z >= fminz && p.z <= fmaxz) { mask[p.x - fminx, p.z - fminz] = false; }
			}
			foreach (int[] r in mergerects(mask, fx, fz))
			{
				floormin.Add(new Vector3(r[0] + fminx - 0.5f, top - 0.5f - t2 * 0.5f, r[1] + fminz - 0.5f));
				floormax.Add(new Vector3(r[0] + fminx + r[2] - 0.5f, top - 0.5f + t2 * 0.5f, r[1] + fminz + r[3] - 0.5f));
			}
		}

		//apply
		designtosave = design;
		wallstosave = walls;
		floorstosave = floors;
		thicknesstosave = hullthickness;
		deckheighttosave = deckheight;
		isinsidecenter = volcorner.ToArray();
		isinsidesize = volsize.ToArray();
		isinsidedeck = voldeck.ToArray();
		setboxes(hullparentmesh, hullparentcol, hullcols, hullmin, hullmax, "hull-" + shipid);
		setboxes(wallparent, wallparent, wallcols, wallmin, wallmax, "walls-" + shipid);
		setboxes(decksepparatorparent, decksepparatorparent, deckcols, floormin, floormax, "decks-" + shipid);
		MeshFilter lodfilter = lodmesh.GetComponent<MeshFilter>();
		if (lodfilter != null) { lodfilter.sharedMesh = hullparentmesh.GetComponent<MeshFilter>().sharedMesh; }

		//stats
		float maxdist = 0;
		for (int i = 0; i < volcorner.Count; i++)
		{
			for (int c = 0; c < 8; c++)
			{
				Vector3 corner = volcorner[i] + new Vector3((c & 1) * volsize[i].x, ((c >> 1) & 1) * volsize[i].y, ((c >> 2) & 1) * volsize[i].z);
				maxdist = Mathf.Max(maxdist, corner.magnitude);
			}
		}
		shiplength = maxdist + hullthickness;
		//the shield around the hull, 2 clear of it on each side
		if (shieldcomps != null && shieldcomps[1] != null && volcorner.Count > 0)
		{
			Vector3 lo = volcorner[0], hi = volcorner[0] + volsize[0];
			for (int i = 1; i < volcorner.Count; i++)
			{
				lo = Vector3.Min(lo, volcorner[i]);
				hi = Vector3.Max(hi, volcorner[i] + volsize[i]);
			}
			Transform shield = shieldcomps[1].transform.parent;
			shield.localPosition = (lo + hi) * 0.5f;
			shield.localScale = hi - lo + Vector3.one * (2 * hullthickness + 4);
		}
		int lowx = int.MaxValue, highx = int.MinValue, lowz = int.MaxValue, highz = int.MinValue;
		for (int d = 0; d < nd; d++)
		{
			foreach (int[] r in merged[d])
			{
				lowx = Mathf.Min(lowx, r[0]); highx = Mathf.Max(highx, r[0] + r[2]);
				lowz = Mathf.Min(lowz, r[1]); highz = Mathf.Max(highz, r[1] + r[3]);
			}
		}
		shipstats.lenx = highx - lowx;
		shipstats.leny = highz - lowz;
		shipstats.deckcount = nd;
		shipstats.volume = volume;
		shipstats.version++;
		shipvolume = volume;
		makeshipsprite(occ, nd, nx, nz);
		if (shipwasloaded2)
		{
			calculatevolume();
			checkairtight(true);
		}
		onShipDesignChanged?.Invoke();
		return "ok";
	}

	/// hull: faces between inside and outside cells, merged per plane, as slabs of thickness t2 outside the volume
	static void hullslabs(bool[,,] occ, int ox, int oz, int basey, int deckheight, float t2, List<Vector3> min, List<Vector3> max)
	{
		int nd = occ.GetLength(0), nx = occ.GetLength(1), nz = occ.GetLength(2);
		int[] dims = new int[] { nx, nd, nz };
		for (int axis = 0; axis < 3; axis++)
		{
			int ua = axis == 0 ? 1 : 0;
			int va = axis == 2 ? 1 : 2;
			for (int sign = -1; sign <= 1; sign += 2)
			{
				for (int k = 0; k < dims[axis]; k++)
				{
					bool[,] mask = new bool[dims[ua], dims[va]];
					bool any = false;
					for (int u = 0; u < dims[ua]; u++)
					{
						for (int v = 0; v < dims[va]; v++)
						{
							int[] c = new int[3];
							c[axis] = k; c[ua] = u; c[va] = v;
							if (!occat(occ, c[0], c[1], c[2])) { continue; }
							c[axis] += sign;
							if (occat(occ, c[0], c[1], c[2])) { continue; }
							mask[u, v] = true;
							any = true;
						}
					}
					if (!any) { continue; }
					foreach (int[] r in mergerects(mask, dims[ua], dims[va]))
					{
						int[] lo = new int[3];
						int[] hi = new int[3];
						lo[axis] = k; hi[axis] = k;
						lo[ua] = r[0]; hi[ua] = r[0] + r[2] - 1;
						lo[va] = r[1]; hi[va] = r[1] + r[3] - 1;
						Vector3 bmin = cellmin(lo, ox, oz, basey, deckheight);
						Vector3 bmax = cellmax(hi, ox, oz, basey, deckheight);
						//slab outside the plane
						float plane = sign > 0 ? bmax[axis] : bmin[axis];
						bmin[axis] = sign > 0 ? plane : plane - t2;
						bmax[axis] = sign > 0 ? plane + t2 : plane;
						//close the outer edges: grow where the cells beyond the edge are outside too
						int[] tang = new int[] { ua, va };
						for (int ti = 0; ti < 2; ti++)
						{
							int ta = tang[ti];
							for (int end = -1; end <= 1; end += 2)
							{
								bool free = true;
								int oa = tang[1 - ti];
								for (int o = lo[oa]; o <= hi[oa] && free; o++)
								{
									int[] c = new int[3];
									c[axis] = k + sign;
									c[ta] = end < 0 ? lo[ta] - 1 : hi[ta] + 1;
									c[oa] = o;
									free = !occat(occ, c[0], c[1], c[2]);
								}
								if (!free) { continue; }
								if (end < 0) { bmin[ta] -= t2; } else { bmax[ta] += t2; }
							}
						}
						min.Add(bmin);
						max.Add(bmax);
					}
				}
			}
		}
	}

	static bool occat(bool[,,] occ, int x, int d, int z)
	{
		if (d < 0 || x < 0 || z < 0 || d >= occ.GetLength(0) || x >= occ.GetLength(1) || z >= occ.GetLength(2)) { return false; }
		return occ[d, x, z];
	}

	/// ship space bounds of a cell given as {x index, deck, z index}
	static Vector3 cellmin(int[] c, int ox, int oz, int basey, int deckheight)
	{
		return new Vector3(c[0] + ox - 0.5f, basey + c[1] * deckheight - 0.5f, c[2] + oz - 0.5f);
	}
	static Vector3 cellmax(int[] c, int ox, int oz, int basey, int deckheight)
	{
		return new Vector3(c[0] + ox + 0.5f, basey + (c[1] + 1) * deckheight - 0.5f, c[2] + oz + 0.5f);
	}

	/// "x,z,lx,lz,..." -> rectangles, null if malformed
	static List<int[]> parserects(string s)
	{
		List<int[]> rects = new List<int[]>();
		if (s == null || s.Trim().Length == 0) { return rects; }
		string[] p = s.Split(',');
		if (p.Length % 4 != 0) { return null; }
		for (int i = 0; i < p.Length; i += 4)
		{
			int[] r = new int[4];
			for (int j = 0; j < 4; j++)
			{
				if (!int.TryParse(p[i + j], out r[j])) { return null; }
			}
			if (r[2] > 0 && r[3] > 0) { rects.Add(r); }
		}
		return rects;
	}

	/// "x,y,z,lx,ly,lz" -> box, null if empty or malformed
	static int[] parsebox(string s)
	{
		if (s == null || s.Length == 0) { return null; }
		string[] p = s.Split(',');
		if (p.Length < 6) { return null; }
		int[] box = new int[6];
		for (int i = 0; i < 6; i++)
		{
			if (!int.TryParse(p[i], out box[i])) { return null; }
		}
		return box;
	}

	/// greedy cover of a mask with rectangles {u, v, lu, lv}
	static List<int[]> mergerects(bool[,] mask, int nu, int nv)
	{
		List<int[]> rects = new List<int[]>();
		bool[,] used = new bool[nu, nv];
		for (int v = 0; v < nv; v++)
		{
			for (int u = 0; u < nu; u++)
			{
				if (!mask[u, v] || used[u, v]) { continue; }
				int lu = 1;
				while (u + lu < nu && mask[u + lu, v] && !used[u + lu, v]) { lu++; }
				int lv = 1;
				bool grow = true;
				while (grow && v + lv < nv)
				{
					for (int i = u; i < u + lu; i++)
					{
						if (!mask[i, v + lv] || used[i, v + lv]) { grow = false; break; }
					}
					if (grow) { lv++; }
				}
				for (int i = u; i < u + lu; i++)
				{
					for (int j = v; j < v + lv; j++) { used[i, j] = true; }
				}
				rects.Add(new int[] { u, v, lu, lv });
			}
		}
		return rects;
	}

	/// one mesh of boxes on the mesh object, one box collider each on the collider object
	void setboxes(GameObject meshobj, GameObject colobj, List<BoxCollider> cols, List<Vector3> min, List<Vector3> max, string meshname)
	{
		Vector3[] vertices = new Vector3[min.Count * 24];
		Vector3[] normals = new Vector3[min.Count * 24];
		int[] triangles = new int[min.Count * 36];
		Vector3[] facenormal = new Vector3[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
		for (int b = 0; b < min.Count; b++)
		{
			Vector3 lo = min[b], hi = max[b];
			for (int f = 0; f < 6; f++)
			{
				Vector3 n = facenormal[f];
				int axis = f / 2;
				int ua = (axis + 1) % 3, va = (axis + 2) % 3;
				for (int c = 0; c < 4; c++)
				{
					Vector3 p = new Vector3();
					p[axis] = f % 2 == 0 ? hi[axis] : lo[axis];
					bool uhi = c == 1 || c == 2;
					bool vhi = f % 2 == 0 ? c >= 2 : c < 2; //keep the winding facing outwards
					p[ua] = uhi ? hi[ua] : lo[ua];
					p[va] = vhi ? hi[va] : lo[va];
					vertices[b * 24 + f * 4 + c] = p;
					normals[b * 24 + f * 4 + c] = n;
				}
				int vi = b * 24 + f * 4, ti = b * 36 + f * 6;
				triangles[ti] = vi; triangles[ti + 1] = vi + 1; triangles[ti + 2] = vi + 2;
				triangles[ti + 3] = vi; triangles[ti + 4] = vi + 2; triangles[ti + 5] = vi + 3;
			}
		}
		Mesh mesh = new Mesh();
		mesh.name = meshname;
		mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.triangles = triangles;
		mesh.RecalculateBounds();
		MeshFilter filter = meshobj.GetComponent<MeshFilter>();
		if (filter != null) { filter.sharedMesh = mesh; }
		for (int x = 0, len = min.Count - cols.Count; x < len; x++)
		{
			BoxCollider col = colobj.AddComponent<BoxCollider>();
			col.material = refs.mat.frictionmat;
			cols.Add(col);
		}
		for (int x = 0; x < cols.Count; x++)
		{
			cols[x].enabled = x < min.Count;
			if (x < min.Count)
			{
				cols[x].center = (min[x] + max[x]) * 0.5f;
				cols[x].size = max[x] - min[x];
			}
		}
	}

	/// top view of the decks, brighter where more decks stand over each other
	void makeshipsprite(bool[,,] occ, int nd, int nx, int nz)
	{
		Texture2D texture2D = new Texture2D(nx, nz, TextureFormat.ARGB32, false);
		texture2D.filterMode = FilterMode.Point;
		Color[] pixels = new Color[nx * nz];
		for (int x = 0; x < nx; x++)
		{
			for (int z = 0; z < nz; z++)
			{
				int count = 0;
				for (int d = 0; d < nd; d++) { if (occ[d, x, z]) { count++; } }
				float shade = count == 0 ? 0 : 0.4f + 0.6f * count / nd;
				pixels[z * nx + x] = count == 0 ? new Color(0, 0, 0, 0) : new Color(shade, shade, shade, 1);
			}
		}
		texture2D.SetPixels(pixels);
		texture2D.Apply();
		shipsprite = Sprite.Create(texture2D, new Rect(0f, 0f, nx, nz), new Vector2(0.5f, 0.5f), Mathf.Max(nx, nz), 0u, SpriteMeshType.FullRect);
	}

	//------------------------------DAMAGE------------------------------

	int hullbasey()
	{
		int basey = 0;
		if (designtosave != null) { int.TryParse(designtosave.Split('|')[0], out basey); }
		return basey;
	}

	/** A hit on the hull at a point in ship space (projectile or collision, server): opens a breach on the inside
	 * of the hull there, or widens the breach already there. */
	public void takedamage(Vector3 localpos, Vector3 normal, int dmg)
	{
		if (dmg <= 0 || !netctrl.isserver) { return; }
		Vector3 n = transf.InverseTransformDirection(normal);
		if (n.sqrMagnitude < 0.0001f)//collision, no normal: away from the nearest inside volume
		{
			float best = float.MaxValue;
			Vector3 nearest = Vector3.zero;
			for (int i = 0; i < isinsidecenter.Length; i++)
			{
				Vector3 c = Vector3.Max(isinsidecenter[i], Vector3.Min(localpos, isinsidecenter[i] + isinsidesize[i]));
				float dist = (localpos - c).sqrMagnitude;
				if (dist < best) { best = dist; nearest = c; }
			}
			n = localpos - nearest;
			if (n.sqrMagnitude < 0.0001f) { n = localpos; }
		}
		float ax = Mathf.Abs(n.x), ay = Mathf.Abs(n.y), az = Mathf.Abs(n.z);
		int direction = (ay >= ax && ay >= az) ? (n.y > 0 ? 0 : 1) : (ax >= az ? (n.x > 0 ? 3 : 2) : (n.z > 0 ? 4 : 5));
		Vector3 outward = _breach_directions[direction];
		//the inside cell under the hull
		Vector3 inside = localpos - outward * (thicknesstosave + 0.5f);
		int basey = hullbasey();
		int deck = floordiv(Mathf.RoundToInt(inside.y) - basey, deckheighttosave);
		Vector3 cell = new Vector3(Mathf.RoundToInt(inside.x), basey + deck * deckheighttosave, Mathf.RoundToInt(inside.z));
		if (!isinside_localpos(cell)) { return; }
		if (isinside_localpos(cell + outward * (direction < 2 ? deckheighttosave : 1))) { return; }//no hull on that side
		Vector4Int key = new Vector4Int(direction, Mathf.RoundToInt(cell.x), Mathf.RoundToInt(cell.y), Mathf.RoundToInt(cell.z));
		BreachData existing;
		if (breachdict.TryGetValue(key, out existing))
		{
			editbreach(existing.id, -dmg, false);
		}
		else
		{
			spawnbreach(maxbreachid, 0, dmg, cell, direction);
		}
	}

	/** Repairs (amount > 0) or widens (amount < 0) a breach; closed at 0 damage */
	public void editbreach(int breachid, int amount, bool request)
	{
		BreachData b;
		if (!breaches.TryGetValue(breachid, out b))
		{
			Debug.LogWarning("Missing breach " + breachid + " on " + shipname);
			return;
		}
		if (request && netctrl.cansend && !netctrl.isserver)
		{
			netctrl.sendtoserver(new Msg_57_EditBreach { shipid = shipid, breachid = breachid, amount = amount }, true);
			return;
		}
		if (netctrl.isserver && netctrl.cansend)
		{
			netctrl.sendtoclients(new Msg_57_EditBreach { shipid = shipid, breachid = breachid, amount = amount }, true);
		}
		bool wasopen = b.damage > 300;
		int oldsize = b.damage >= 20 ? (b.damage < 100 ? 2 : 3) : 1;
		b.damage -= amount;
		if (b.damage <= 0)
		{
			if (b.node != null) { b.node.destroy(); }
			breaches.Remove(breachid);
			breaches_list.Remove(b);
			if (breachdict.ContainsKey(b.dictkey) && breachdict[b.dictkey] == b) { breachdict.Remove(b.dictkey); }
		}
		else
		{
			int size = b.damage >= 20 ? (b.damage < 100 ? 2 : 3) : 1;
			if (size != oldsize && b.node != null)
			{
				b.node.swapmesh(datactrl.meshdata[(b.direction > 1 ? "a_breach_v_" : "a_breach_h_") + size]);
			}
		}
		if (shipwasloaded2 && wasopen != (b.damage > 300))
		{
			checkairtight(true);
		}
	}

	/** A hit on a shield side (1-6) */
	public void takeshielddamage(int dmg, int side)
	{
		if (side < 1 || side > 6 || dmg == 0) { return; }
		shipshields[side] = Mathf.Clamp(shipshields[side] - dmg, 0, maxshipshields1);
		if (shipshields[side] < 1)
		{
			c_tact_shield();//the side goes down
		}
		onShieldsChanged?.Invoke();
		gamectrl.updatetargetstats(true, shipid);
		cockpitupdate("upddispstatstats");
		if (netctrl.isserver) { syncshieldsmp(); }
	}

	//------------------------------WEAPONS------------------------------
	/// weapons console (systemstats[2,...]): group g (1-5) uses buttons 40+10g .. 49+10g:
	/// +0 open (turrets out), +1 aimed, +2 lock target, +3..+6 group settings, +7 fire (pressable = ready)

	bool weapongrouphasammo(int group)
	{
		foreach (IComp comp in firingdaemon.weaponlist[group])
		{
			COMP_Turret turret = comp as COMP_Turret;
			if (turret != null && turrethasammo(turret)) { return true; }
		}
		return false;
	}

	bool turrethasammo(COMP_Turret turret)
	{
		Grid ammo = gridid[turret.grididammo];
		if (ammo.stored - ammo.tempconsume < turret.consummedammopershot) { return false; }
		if (turret.consummedammopershotsecondary > 0)
		{
			Grid ammo2 = gridid[turret.grididammosecondary];
			if (ammo2.stored - ammo2.tempconsume < turret.consummedammopershotsecondary) { return false; }
		}
		return true;
	}

	void weapupdate(string type)
	{
		if (type == "checkall")
		{
			for (int i = 1; i < 6; i++)
			{
				weapupdate("check" + i);
			}
			calculateupkeep();
			return;
		}
		int group;
		if (!type.StartsWith("check") || !int.TryParse(type.Substring(5), out group) || group < 1 || group > 5)
		{
			Debug.LogWarning("Unknown weapon update:" + type);
			return;
		}
		int b = 40 + group * 10;
		int count;
		groups.TryGetValue(weapongroups[group], out count);
		bool powered = gridid[0].on && count > 0;
		if (group == 3 || group == 4)//railguns and plasma guns run on main
		{
			powered = powered && gridid[1].on;
		}
		if (!powered)
		{
			for (int i = 0; i < 10; i++)
			{
				systemstats[2, b + i] = 0;
				systemstatspressable[2, b + i] = 0;
			}
		}
		else
		{
			systemstatspressable[2, b] = 1;
			bool open = systemstats[2, b] == 1;
			for (int i = 1; i < 7; i++)
			{
				systemstatspressable[2, b + i] = open ? 1 : 0;
				if (!open) { systemstats[2, b + i] = 0; }
			}
			systemstatspressable[2, b + 7] = open && weapongrouphasammo(group) ? 1 : 0;
		}
		//ai: any combat turret and its reach
		ai_hasturrets = false;
		ai_maxrange = 0;
		for (int g = 1; g < 5; g++)
		{
			foreach (IComp comp in firingdaemon.weaponlist[g])
			{
				COMP_Turret turret = comp as COMP_Turret;
				if (turret == null) { continue; }
				ai_hasturrets = true;
				ai_maxrange = Mathf.Max(ai_maxrange, turret.maxrange);
			}
		}
		onButtonsChangedCommand?.Invoke(2);
		cockpitupdate("upddispweap");
	}

	void consoleweapons(int id, int playerid)
	{
		if (id < 0 || id > 99 || systemstatspressable[2, id] == 0)
		{
			return;
		}
		if (id >= 50)
		{
			int group = id / 10 - 4;
			int offset = id % 10;
			if (offset == 7)//fire the group once
			{
				if (netctrl.isserver)
				{
					firingdaemon.fireweaponuntil[group] = Time.time + 0.1f;
					firingdaemon.playerid[group] = playerid;
				}
				pressdepress(200 + id);
				return;
			}
			sys_toggle(200 + id);
			if (offset == 0 && plctrl.dockedidship == shipid)
			{
				gamectrl.audiomanager(sys_get(200 + id) ? "powerup" : "powerdown");
			}
			weapupdate("check" + group);
			calculateupkeep();
			return;
		}
		sys_toggle(200 + id);
		onButtonsChangedCommand?.Invoke(2);
	}

	/** Server: fires the turrets of a weapon group that are reloaded and have ammo, at the player's order or,
	 * for an AI ship in combat, at its target once aimed */
	void fireweapon(int group)
	{
		List<IComp> list = firingdaemon.weaponlist[group];
		int b = 40 + group * 10;
		if (list.Count == 0 || systemstats[2, b] == 0)
		{
			weaponreloaded[group] = false;
			return;
		}
		float time = Time.time;
		bool ordered = time < firingdaemon.fireweaponuntil[group];
		bool aifire = blockcount[154] > 0 && !isdisabled && targettype != 0 && targettr != null && targethostile && (ai_state == 5 || ai_state == 6);
		float dist = targettr != null ? (targettr.position - transf.position).magnitude : 0;
		bool anyready = false;
		bool anyammo = false;
		foreach (IComp comp in list)
		{
			COMP_Turret turret = comp as COMP_Turret;
			if (turret == null) { continue; }
			bool hasammo = turrethasammo(turret);
			bool reloaded = time - turret.lastfire >= turret.reloadtime;
			anyammo |= hasammo;
			anyready |= hasammo && reloaded;
			if (aifire)
			{
				if (dist > turret.maxrange) { continue; }
				if (!aimturret(projectilespeed(turret), turret, dist, true)) { continue; }
				ai_turretsalligned_temp = true;
			}
			else if (!ordered || !turret.facingtarget)
			{
				continue;
			}
			if (!hasammo || !reloaded) { continue; }
			turret.lastfire = time;
			gridid[turret.grididammo].tempconsume += turret.consummedammopershot;
			if (turret.consummedammopershotsecondary > 0) { gridid[turret.grididammosecondary].tempconsume += turret.consummedammopershotsecondary; }
			turret.cmd(CMD.TURRETFIRE, 0, ordered ? firingdaemon.playerid[group] : -1, false);
		}
		weaponreloaded[group] = anyready;
		int ready = anyammo ? 1 : 0;
		if (systemstatspressable[2, b + 7] != ready)
		{
			systemstatspressable[2, b + 7] = ready;
			onButtonsChangedCommand?.Invoke(2);
		}
	}

	float projectilespeed(COMP_Turret turret)
	{
		Data_Block_Weapdata data = datactrl.blockiddata[turret.BLOCKTYPE].blockweapondata;
		if (data == null || data._ammoitem == null || data._ammoitem.projectile == null || data._ammoitem.projectile.speed <= 0) { return 100f; }
		return data._ammoitem.projectile.speed;
	}
}
