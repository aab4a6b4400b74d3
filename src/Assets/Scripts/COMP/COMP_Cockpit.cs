/*
 * Runs one ship cockpit block. Its power, drive, mode, weapon-selection and camera-permission
 * flags are bits in the integer state of this block's cube record on the ship. init connects the
 * block to the ship's controllers and finds optional named reference objects on the model. It also
 * subscribes handlers to ship timers and events, which onDestroy removes in matching pairs. On the
 * server, button presses go through pressButton, which edits bits and passes every write through
 * syncstate; syncstate updates the screen, upkeep, the UI and the clients. drive handles per-frame
 * pilot input (button shortcuts, the camera-mode cycle, camera placement and steering), while the
 * ship map, target-shield indicator and docking panel refresh from timers or dock events while the
 * power bit is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class COMP_Cockpit : IComp {
	private SHIP_Control shipctrl;
	private NETWORK_Control netctrl;
	private GAME_Control gamectrl;
	private DATA_Control datactrl;
	private PLAYER_Control plctrl;
	private REFERENCES_Control refctrl;
	private GameObject gameobject;
	/// <summary>
	/// This block's cube entry on the ship. Its state int is the bit set that getstate reads and
	/// syncstate writes, so other blocks can read this cockpit's flags through shipctrl.cubes, as
	/// pressButton does for sibling cockpits.
	/// </summary>
	private Run_Comp _blockstate;
	private SUBCOMP_Buttons buttonctrl;
	public int BLOCKID { get; private set; }
	public int BLOCKTYPE { get; private set; }
	/// <summary>
	/// Bit indices into the state int, not values. Camera bits 9–20 are also the values
	/// thirdpersontype takes, so the current camera mode number is the index of the flag that
	/// enables it. Weapon bits 21–25 map to activeweapons[0..4]. Bits 1, 5, 7 and 8 have no name
	/// here; bit 7 is set at full power-up and bit 1 is read on blocks in scripts[14].
	/// </summary>
	private static class STATE {
		public static int POWER = 0;
		public static int DRIVE = 2;
		public static int MODEPARENT = 3;
		public static int MODEPARENTPLANET = 4;
		public static int MODEROTATE = 6;
		public static int GAT = 21;
		public static int RL = 22;
		public static int RAIL = 23;
		public static int PLC = 24;
		public static int HOOK = 25;

		public static int CAMFLYBYWIRE = 9;
		public static int CAMCOCKPIT = 10;
		public static int CAMTRGT = 11;
		public static int CAMCAM = 12;
		public static int CAMDOCK = 13;
		public static int CAMTPVFIXED = 14;
		public static int CAMTPVORBIT = 15;
		public static int CAMTPVTARGET = 16;
		public static int CAMTURRETONE = 17;
		public static int CAMTURRETTYPE = 18;
		public static int CAMTURRETSIZE = 19;
		public static int CAMTURRETGROUP = 20;
	}
	/// <summary>
	/// True only when the bit at index is set in the live state; the state itself is not changed.
	/// </summary>
	private bool getstate(int index) { return (_blockstate.state & (1 << index)) == (1 << index); }
	private int getstate() { return _blockstate.state; }
	/// <summary>
	/// Changes a bit in a passed copy, so several bits can be edited before one syncstate call.
	/// Example: state 1 with index 2 set true gives 5 (binary 101).
	/// </summary>
	private int setflaginvalue(int state, int index, bool value) {
		if(value) {
			state |= (1 << index);
		} else {
			state &= ~(1 << index);
		}
		return state;
	}
	private bool getflaginvalue(int state, int index) { return (state & (1 << index)) == (1 << index); }
	/// <summary>
	/// Same bit edit as setflaginvalue, but it starts from the live state and leaves it unchanged
	/// until the result is handed to syncstate.
	/// </summary>
	private int getupdatedstate(int index, bool value) {
		int newstate = _blockstate.state;
		if(value) {
			newstate |= (1 << index);
		} else {
			newstate &= ~(1 << index);
		}
		return newstate;
	}
	/// <summary>
	/// _blockstate and buttonctrl are assigned before the aux-grid handler can run, because
	/// onauxtoggled calls syncstate, which reads the state and sends commands to buttonctrl.
	/// </summary>
	public void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype) {
		BLOCKTYPE = blocktype;
		BLOCKID = index;
		shipctrl = _shipctrl;
		gameobject = _gameObject;
		var commandquads = gameobject.transform;
		gamectrl = shipctrl.getGamectrl();
		netctrl = shipctrl.getNetctrl();
		datactrl = shipctrl.getDatactrl();
		plctrl = shipctrl.getPlctrl();
		refctrl = shipctrl.getRefs();
		playerhead = shipctrl.getRefs().pl.head;
		playertrasnf = shipctrl.getRefs().pl.transf;
		_blockstate = shipctrl.cubes[BLOCKID];
		buttonctrl = new SUBCOMP_Buttons();
		buttonctrl.init(gameobject, shipctrl);
		// Defers the first syncstate and the weapon cache refresh by 0.01 seconds, so the screen
		// and icons match the stored state once setup is done.
		gamectrl.delayrun(delayrun, 0.01f);
		// Only the server follows aux grid 0. If the ship was loaded, the current grid state is
		// applied at once, so a powered cockpit on an unpowered grid is switched off right away.
		if(netctrl.isserver) {
			shipctrl.gridid[0].onToggled += onauxtoggled;
			if(shipctrl.shipwasloaded2) { onauxtoggled(shipctrl.gridid[0].on); }
		}
		GameObject screen;
		// Every named reference is optional. When one is missing its feature is off: the screen is
		// never moved, no ship-map timers start, no shield indicator is shown and no dock panel
		// updates.
		if(buttonctrl.ref_by_name.TryGetValue("REFERENCE-SCREEN", out screen)) { screenref = screen.transform; }
		if(!buttonctrl.ref_by_name.TryGetValue("REFERENCE-SHIPMAPICON", out shiplistref)) { shiplistref = null; }
		if(!buttonctrl.ref_by_name.TryGetValue("REFERENCE-targetshields", out targetshieldref)) { targetshieldref = null; }
		//dock information
		GameObject dock1, dock2, dock3, dock4, dock5, refdoc;
		// ondockupdated is subscribed only when the dock text exists, and onDestroy unsubscribes
		// under the same condition.
		if(buttonctrl.ref_by_name.TryGetValue("REFERENCE-DOCK", out refdoc)) {
			text_dock = refdoc.GetComponent<TextMesh>();
			this.shipctrl.onDockUpdate += ondockupdated;
		}
		if(buttonctrl.ref_by_name.TryGetValue("REFERENCE-dock1", out dock1)) {
			dock_bg_img = dock1.GetComponent<SpriteRenderer>();
			this.dock_bg_img.sortingOrder = -1;
		}
		if(buttonctrl.ref_by_name.TryGetValue("REFERENCE-dock2", out dock2)) {
			dock_pos_tr = dock2.transform;
			dock_pos_img = dock2.GetComponent<SpriteRenderer>();
		}
		if(buttonctrl.ref_by_name.TryGetValue("REFERENCE-dock3", out dock3)) {
			dock_rot_tr = dock3.transform;
			dock_rot_img = dock3.GetComponent<SpriteRenderer>();
		}
		if(buttonctrl.ref_by_name.TryGetValue("REFERENCE-dock4", out dock4)) {
			dock_i1_tr = dock4.transform;
			dock_i1_img = dock4.GetComponent<SpriteRenderer>();
		}
		if(buttonctrl.ref_by_name.TryGetValue("REFERENCE-dock5", out dock5)) {
			dock_i2_tr = dock5.transform.parent;
			dock_i2_img = dock5.GetComponent<SpriteRenderer>();
		}
		if(this.targetshieldref != null) {
			this.shipctrl.Timer01s += updtrgtshld;
		}
		//seat
		foreach(Transform tr in commandquads) {
			if(tr.gameObject.name.StartsWith("SUBCOMP-100")) {
				seattr = tr;
				break;
			}
		}
		// If any lookup throws, the exception is logged and the icon meshes after it stay
		// unassigned.
		try {
			mapiconblue = datactrl.meshdata["b_57_shipmapicon_blue"];
			mapicongreen = datactrl.meshdata["b_57_shipmapicon_green"];
			mapicongrey = datactrl.meshdata["b_57_shipmapicon_grey"];
			mapiconred = datactrl.meshdata["b_57_shipmapicon_red"];
			mapiconwreck = datactrl.meshdata["b_57_shipmapicon_wreck"];
		} catch(Exception e) {
			Debug.LogWarning("Error getting materials for cockpit:" + e.Message);
		}
		//start clocks
		if(shiplistref != null) {
			this.shipctrl.Timer05s += checkships;
			this.shipctrl.Timer01s += updatemappos;
		}
		// Command-button set 2 changes weapon availability, so onbuttonschanged refreshes
		// activeweapons for that set only.
		shipctrl.onButtonsChangedCommand += onbuttonschanged;
	}
	private void ondockupdated() {
		// Does nothing while the cockpit is unpowered or the panel has no text, so dock updates
		// cost nothing when the panel is off.
		if(!this.getstate(STATE.POWER) || this.text_dock == null) { return; }
		Vector3 rot = new Vector3(this.shipctrl.dockrot.x, this.shipctrl.dockrot.y, this.shipctrl.dockrot.z);
		Vector3 pos = new Vector3(this.shipctrl.dockpos.x, this.shipctrl.dockpos.y, this.shipctrl.dockpos.z);
		float[] checks = new float[] {
			//1-3 = do alignment of rotation. 4-6 = do alignment for position.
			rot.x, rot.y, rot.z, pos.x, pos.y, pos.z,
		};
		//can be used for alignment
		for(int i = 0; i < 3; i++) {
			//rotation
			float signed = Mathf.Sign(checks[i]);
			// Rotation error is mapped piecewise: ±20 degrees covers ±0.5 linearly and the rest up
			// to 180 covers the outer half. Example: 10 gives 0.25; 100 gives 0.5 + 80/160*0.5 =
			// 0.75.
			checks[i] = Mathf.Clamp(checks[i], -180f, 180f);
			if(Mathf.Abs(checks[i]) > 20f) {
				checks[i] = signed / 2f + (checks[i] - signed * 20f) / (180f - 20f) * 0.5f;
			} else {
				checks[i] = checks[i] / 20f * 0.5f;
			}
		}
		for(int i = 3; i < 6; i++) {
			//position
			float signed = Mathf.Sign(checks[i]);
			// Position uses the same two-slope mapping with a 5 unit knee and a 100 unit limit.
			// Example: 2.5 gives 0.25; 52.5 gives 0.5 + 47.5/95*0.5 = 0.75.
			checks[i] = Mathf.Clamp(checks[i], -100f, 100f);
			if(Mathf.Abs(checks[i]) > 5f) {
				checks[i] = signed / 2f + (checks[i] - signed * 5f) / (100f - 5f) * 0.5f;
			} else {
				checks[i] = checks[i] / 5f * 0.5f;
			}
		}
		//update text
		pos = this.shipctrl.dockpos;
		rot = this.shipctrl.dockrot;
		// Each value is formatted with at most two decimals, padded to 5 characters and cut to 5,
		// and every dot then becomes an underscore. Example: 3.14159 becomes "3.14", then "3.14_",
		// then "3_14_". The status line says IN RANGE when candock is set, Align POSITION once all
		// three rotation axes pass, and Align ROTATION otherwise.
		string text
			= (pos.x.ToString("0.##").PadRight(5, '_').Substring(0, 5) + "__"
			+ pos.y.ToString("0.##").PadRight(5, '_').Substring(0, 5) + "__"
			+ pos.z.ToString("0.##").PadRight(5, ' ').Substring(0, 5) + "\n\n"
			+ rot.x.ToString("0.##").PadRight(5, '_').Substring(0, 5) + "__"
			+ rot.y.ToString("0.##").PadRight(5, '_').Substring(0, 5) + "__"
			+ rot.z.ToString("0.##").PadRight(5, ' ').Substring(0, 5)
			+ "\n\n" + (this.shipctrl.candock ? "IN RANGE" : (
				(this.shipctrl.candockrx && this.shipctrl.candockry && this.shipctrl.candockrz)
				? "Align POSITION" : "Align ROTATION")))
			.Replace(".", "_")
			;
		// The string hash is compared with the last one written, and the TextMesh is set only when
		// it differs. The cache starts at -1.
		int cache_text_dock = text.GetHashCode();
		if(this._cache_dock_text != cache_text_dock) {
			this.text_dock.text = text;
			this._cache_dock_text = cache_text_dock;
		}
		//update pointy thingies
		pos.x = pos.x / 10f;
		pos.y = pos.y / 10f;
		pos.z = Mathf.Sign(pos.z) * Mathf.Sqrt(Mathf.Abs(pos.z));
		pos.z = Mathf.Clamp(0.061f + pos.z / 100f, 0.0093f, 0.1127f);
		rot.x = rot.x / 20f;
		rot.y = rot.y / 20f;
		this.dock_pos_tr.localPosition = Vector3.ClampMagnitude(new Vector3(pos.x, pos.y, 0f) * 0.12f, 0.12f);
		this.dock_i1_tr.localPosition = new Vector3(0.0648f, pos.z, 0f);
		// The rotation marker plots yaw error on the horizontal axis and pitch on the vertical,
		// each divided by 20. The roll error turns both this marker and the parent of the dock5
		// sprite.
		this.dock_rot_tr.localPosition = Vector3.ClampMagnitude(new Vector3(-rot.y, rot.x, 0f) * 0.12f, 0.12f);
		this.dock_rot_tr.localEulerAngles = new Vector3(0f, 0f, -rot.z);
		this.dock_i2_tr.localEulerAngles = new Vector3(0f, 0f, -rot.z);
		// Blue means that axis already passes its dock check and green means it still needs
		// aligning. The background turns blue only when docking is possible.
		this.dock_pos_img.color = (this.shipctrl.candockpx && this.shipctrl.candockpy ? Color.blue : Color.green);
		this.dock_i1_img.color = (this.shipctrl.candockpz ? Color.blue : Color.green);
		this.dock_rot_img.color = (this.shipctrl.candockrx && this.shipctrl.candockry ? Color.blue : Color.green);
		this.dock_i2_img.color = (this.shipctrl.candockrz ? Color.blue : Color.green);
		this.dock_bg_img.color = (this.shipctrl.candock ? Color.blue : new Color(0.654902f, 0.831372549f, 1f));
	}
	private void onbuttonschanged(int set) {
		if(set != 2) { return; }
		updateactiveweaponscache();
	}
	/// <summary>
	/// Clears every blip when the cockpit is unpowered, system [7,53] is off or sensor range is
	/// below 10. The same guard in updatemappos stops movement without clearing.
	/// </summary>
	private void checkships() {
		if(!this.getstate(STATE.POWER)
		   //dont need a sensor to find the beacon
		   || shipctrl.systemstats[7, 53] == 0
		   || shipctrl.sensorrange < 10) {
			foreach(KeyValuePair<int, ShipMapElement> data in this.shipsonmap) { GameObject.Destroy(data.Value.go); }
			this.shipsonmap.Clear();
			return;
		}
		Vector3 pos = shipctrl.transf.position;
		// Compares squared distances, which avoids square roots. A sensor range of 500 gives
		// 250000.
		int sq = shipctrl.sensorrange * shipctrl.sensorrange;
		// Removals are collected in a reused list and applied after the loops, because a
		// Dictionary cannot be changed while it is being enumerated.
		this._toremove.Clear();
		bool didadd = false;
		foreach(SHIP_Control ship in gamectrl.ships.Values) {
			if(ship.shipid != shipctrl.shipid) {
				if(Vector3.SqrMagnitude(ship.transf.position - pos) < sq) {
					//add
					if(!this.shipsonmap.ContainsKey(ship.shipid)) {
						// New blips are clones of the hidden template under the same parent. They
						// start at a random spot until updatemappos places them.
						GameObject go = GameObject.Instantiate(shiplistref, this.shiplistref.transform.parent);
						go.SetActive(true);
						go.transform.localPosition = new Vector3(
							UnityEngine.Random.Range(-0.06f, 0.06f), UnityEngine.Random.Range(0.78f, 0.74f), 0.3115f
						);
						MeshFilter mf = go.GetComponent<MeshFilter>();
						int type = 0;
						// Icon precedence is disabled wreck first, then same faction, then
						// reputation above 200 (green) or below -200 (red), then grey. meshtype
						// records the choice for later comparison.
						if(ship.isdisabled) {
							mf.sharedMesh = mapiconwreck;
							type = 0;
						} else if(ship.shipfaction == shipctrl.shipfaction) {
							mf.sharedMesh = mapiconblue;
							type = 1;
						} else if(gamectrl.getreputation(ship.shipfaction, shipctrl.shipfaction) > 200) {
							mf.sharedMesh = mapicongreen;
							type = 2;
						} else if(gamectrl.getreputation(ship.shipfaction, shipctrl.shipfaction) < -200) {
							mf.sharedMesh = mapiconred;
							type = 3;
						} else {
							mf.sharedMesh = mapicongrey;
							type = 4;
						}
						ShipMapElement se = new ShipMapElement() {
							id = ship.shipid, shipctrl = ship, go = go,
							shiptr = ship.transf, gotr = go.transform, mfilter = mf,
							meshtype = type, randoffset = UnityEngine.Random.Range(-0.001f, 0.001f),
						};
						this.shipsonmap.Add(ship.shipid, se);
						didadd = true;
					}
				} else {
					//is it on the map?
					if(this.shipsonmap.ContainsKey(ship.shipid)) { this._toremove.Add(ship.shipid); }
				}
			}
		}
		//remove from blips
		//is there any null refs? remove them.
		foreach(var kvp in this.shipsonmap) {
			if(kvp.Value.shipctrl == null) { this._toremove.Add(kvp.Key); continue; }
			if(!this.gamectrl.ships.ContainsKey(kvp.Key)) { this._toremove.Add(kvp.Key); continue; }
			if(Vector3.SqrMagnitude(kvp.Value.shipctrl.transf.position - pos) >= sq) { this._toremove.Add(kvp.Key); continue; }
		}
		// An id can be queued twice, once in each loop; the ContainsKey check makes the second
		// removal a no-op.
		foreach(int id in this._toremove) {
			if(this.shipsonmap.ContainsKey(id)) { GameObject.Destroy(this.shipsonmap.GetAndRemove(id).go); }
		}
		// New blips are positioned at once instead of waiting for the next Timer01s tick.
		if(didadd) { this.updatemappos(); }
	}
	private void updatemappos() {
		if(!this.getstate(STATE.POWER)
		   //dont need a sensor to find the beacon
		   || shipctrl.systemstats[7, 53] == 0
		   || shipctrl.sensorrange < 10) { return; }
		Transform tr = shipctrl.transf;
		foreach(ShipMapElement se in this.shipsonmap.Values) {
			if(se.shiptr == null || se.gotr == null) { continue; }
			//
			Vector3 t = tr.InverseTransformPoint(se.shiptr.position);
			// Three square roots give the eighth root of the range fraction, which spreads nearby
			// ships out. Example: fraction 0.01 gives about 0.56 and fraction 0.5 gives about
			// 0.92. Ships past range go beyond 1 until checkships removes them.
			float dist = Mathf.Sqrt(Mathf.Sqrt(Mathf.Sqrt(t.magnitude / shipctrl.sensorrange)));
			Vector2 pos3d = new Vector2(t.x, t.z).normalized;
			// The map centre is at (0, 0.76, 0.3115). The local x/z direction is scaled 0.06
			// sideways and 0.02 vertically, then multiplied by the distance factor.
			se.gotr.localPosition = (
				new Vector3(0, 0.76f, 0.3115f)
				+ new Vector3(pos3d.x * 0.06f, pos3d.y * 0.02f, 0) * dist
			)
			+ new Vector3(0f, 0f, se.randoffset);
			//
			MeshFilter mf = se.mfilter;
			// Faction, reputation and disabled state can change, so the icon class is checked
			// again each tick. The mesh is swapped only when meshtype differs.
			if(se.shipctrl.isdisabled) {
				if(se.meshtype != 0) {
					mf.sharedMesh = mapiconwreck;
					se.meshtype = 0;
				}
			} else if(se.shipctrl.shipfaction == shipctrl.shipfaction) {
				if(se.meshtype != 1) {
					mf.sharedMesh = mapiconblue;
					se.meshtype = 1;
				}
			} else {
				int reput = gamectrl.getreputation(se.shipctrl.shipfaction, shipctrl.shipfaction);
				if(reput > 200) {
					if(se.meshtype != 2) {
						mf.sharedMesh = mapicongreen;
						se.meshtype = 2;
					}
				} else if(reput < -200) {
					if(se.meshtype != 3) {
						mf.sharedMesh = mapiconred;
						se.meshtype = 3;
					}
				} else {
					if(se.meshtype != 4) {
						mf.sharedMesh = mapicongrey;
						se.meshtype = 4;
					}
				}
			}
		}
	}
	/// <summary>
	/// The indicator shows only when the target is of type 1, is found in gamectrl.ships and has
	/// system 652 on. SetActive is called only when the visibility changes.
	/// </summary>
	private void updtrgtshld() {
		if(this.targetshieldref == null) { return; }
		bool currently_on = targetshieldref.activeSelf;
		//update
		bool has_shields_active = shipctrl.targettype == 1 && gamectrl.ships.ContainsKey(shipctrl.targetid)
			? gamectrl.ships[shipctrl.targetid].sys_get(652) : false;
		//
		if(currently_on != has_shields_active) {
			this.targetshieldref.SetActive(has_shields_active);
		}
	}
	/// <summary>
	/// Removes each subscription made in init, under the same conditions, so handlers do not
	/// outlive the block.
	/// </summary>
	public void onDestroy(bool dropitems) {
		shipctrl.onButtonsChangedCommand -= onbuttonschanged;
		if(netctrl.isserver) { shipctrl.gridid[0].onToggled -= onauxtoggled; }
		if(shiplistref != null) {
			this.shipctrl.Timer05s -= checkships;
			this.shipctrl.Timer01s -= updatemappos;
		}
		buttonctrl.ondestroy();
		if(this.targetshieldref != null) {
			this.shipctrl.Timer01s -= updtrgtshld;
		}
		if(this.text_dock != null) {
			this.shipctrl.onDockUpdate -= ondockupdated;
		}
	}
	/// <summary>
	/// First sync after init. With forceupdate true, the screen and upkeep match the power bit even
	/// when it has not changed, and no network message is sent.
	/// </summary>
	private bool delayrun() {
		syncstate(_blockstate.state, true, false);
		updateactiveweaponscache();
		return true;
	}
	/// <summary>
	/// Acts only when the grid turns off while the cockpit is powered. It clears the power bit,
	/// syncs to clients and empties the custom buttons. A grid turning on does nothing; power
	/// button 0 must be pressed.
	/// </summary>
	private void onauxtoggled(bool ison) {
		if(this.getstate(STATE.POWER) && !ison) {
			syncstate(getupdatedstate(STATE.POWER, ison), true, true);
			//clear
			buttonctrl.cmd(CMD.UPDATECUSTOMBUTTONS, 0);
		}
	}
	/// <summary>
	/// Current camera mode, always one of the camera bit indices. It starts at 10, the cockpit
	/// view, which ISCAMERA3RDPERSON treats as first person.
	/// </summary>
	private int thirdpersontype = 10;
	/// <summary>
	/// Entry i is true when selection bit 21+i and system 250+10*i are both on. Its turrets are in
	/// firingdaemon.weaponlist[i+1].
	/// </summary>
	public bool[] activeweapons = new bool[5];
	public bool activeanyweapons = false;
	private Transform playerhead;
	private Transform playertrasnf;
	private Transform seattr;
	private Transform screenref;
	private GameObject shiplistref;
	private GameObject targetshieldref;
	//other unility objects
	public COMP_Turret turretscript;
	/// <summary>
	/// The turret shown in turret view, kept by block id and type; -1 means none is chosen.
	/// turretgroup is the 0–4 weapon group being cycled.
	/// </summary>
	private int turretid = -1;
	private int turretblcoktype = -1;
	private int turretgroup = 0;
	/// <summary>
	/// Seat swivel value, kept within -280..280 by updateseatpos.
	/// </summary>
	private float seatrotation = 0f;
	private float camoffset = 0f;
	/// <summary>
	/// Real time of the last fire request, used to limit clients to one request every 0.25 seconds.
	/// </summary>
	private float lastcommandtofire = 0;
	//map
	private Dictionary<int, ShipMapElement> shipsonmap = new Dictionary<int, ShipMapElement>();
	private List<int> _toremove = new List<int>();
	private Mesh mapiconblue, mapicongreen, mapicongrey, mapiconred, mapiconwreck;
	//dock
	private SpriteRenderer dock_bg_img, dock_pos_img, dock_rot_img, dock_i1_img, dock_i2_img;
	private Transform dock_pos_tr, dock_rot_tr, dock_i1_tr, dock_i2_tr;
	private TextMesh text_dock;
	private int _cache_dock_text = -1;
	/// <summary>
	/// meshtype codes: 0 wreck, 1 same faction, 2 friendly, 3 hostile, 4 neutral.
	/// </summary>
	private class ShipMapElement {
		public int id, meshtype;
		public GameObject go;
		public SHIP_Control shipctrl;
		public Transform shiptr, gotr;
		public MeshFilter mfilter;
		public float randoffset;
	}
	//
	public bool cmd(CMD cmd, int data1, int data2, bool parentrotation) {
		if(cmd == CMD.ISACTIVE) { return getstate(STATE.POWER); }
		if(cmd == CMD.ISCAMERA3RDPERSON) { return thirdpersontype != STATE.CAMCOCKPIT; }
		if(cmd == CMD.CANDRIVE) {
			// Driving needs the drive bit, and no turret camera (17–20) may be active.
			return getstate(STATE.DRIVE) && (thirdpersontype < STATE.CAMTURRETONE || thirdpersontype > STATE.CAMTURRETGROUP);
		}
		if(cmd == CMD.ISTHEDRIVINGCOCKPIT) { return getstate(STATE.DRIVE); }
		if(cmd == CMD.DRIVE) {
			drive();
			return true;
		}
		if(cmd == CMD.MOBILESEAT) {
			if(seattr == null) { return false; }
			// data1 is a swivel change scaled by 0.0015, so 1000 turns the seat by 1.5 units. The
			// player is then snapped onto the seat.
			this.updateseatpos(this.seatrotation + data1 * 0.001f * 1.5f, true);
			this.playertrasnf.rotation = seattr.rotation;
			this.playertrasnf.position = seattr.position;
			return true;
		}
		if(cmd == CMD.RESETSEAT) {
			// -3.7 falls in the straight-centre band of updateseatpos.
			this.updateseatpos(-3.7f, true);
			this.playertrasnf.rotation = seattr.rotation;
			this.playertrasnf.position = seattr.position;
			return true;
		}
		if(cmd == CMD.ISTURRETMODE) {
			// True for camera values 17 to 20, the four turret views.
			return thirdpersontype > STATE.CAMTPVTARGET && thirdpersontype <= STATE.CAMTURRETGROUP;
		}
		if(cmd == CMD.COCKPITAIM) {
			// Tries the next turret in the current group first, then the next group.
			if(this.turretscript == null) { this.cmd(CMD.COCKPITNEWTURRET, 0, 0, false); }
			if(this.turretscript == null) { this.cmd(CMD.COCKPITNEWTYPE, 0, 0, false); }
			if(this.turretscript.rotor2 == null) { return false; }
			if(parentrotation) { this.turretscript.aim(this.turretscript.rotor2.position + (this.thirdpersonrotation * 1000f)); }
			// data2 is yaw times 0.0002. drive passes yaw*10000, so the net gain is 2.
			this.turretscript.rotor1.localEulerAngles += new Vector3(0f, data2 * 0.0002f, 0f);
			this.turretscript.rotor1doors.localEulerAngles = this.turretscript.rotor1.localEulerAngles;
			Transform rotor2 = this.turretscript.rotor2;
			Vector3 newrot = rotor2.localEulerAngles + new Vector3(data1 * 0.0002f, 0f, 0f);
			// Euler x below 90 is moved up by 360 so pitch is continuous. The clamp to 273..380
			// keeps pitch between -87 and +20 degrees around local x.
			if(newrot.x < 90) { newrot.x += 360; }
			newrot.x = Mathf.Clamp(newrot.x, 360 - 87, 360 + 20);
			rotor2.localEulerAngles = new Vector3(newrot.x, 0f, 0f);
			//
			if(parentrotation) { this.thirdpersonrotation = this.turretscript.rotor2.forward; }
			// All active weapon groups aim at a point 400 units along rotor2's forward, converted
			// into ship-local coordinates.
			shipctrl.aimturrets(shipctrl.transf.InverseTransformPoint(rotor2.position + rotor2.forward * 400f), false, this.activeweapons, true);
			return true;
		}
		if(cmd == CMD.COCKPITNEWTYPE) {
			bool turreton = true;
			int saved = turretgroup;
			List<IComp>[] weaplist = shipctrl.firingdaemon.weaponlist;
			// Checks at most the four groups after the current one and stops at the first active
			// group that has weapons. Example: from group 4 with group 1 ready, it goes 0, then 1.
			// If none qualifies by the fourth step, the turret is cleared.
			for(int i = 0; i < 4; i++) {
				turretgroup = (turretgroup + 1) % 5;
				if(activeweapons[turretgroup]) {
					if(weaplist[turretgroup + 1].Count > 0) {
						break;
					}
				}
				if(i == 3) {
					turretid = -1;
					turretblcoktype = -1;
					turretscript = null;
					turreton = false;
				}
			}
			// A new turret is chosen only when the group changed or none was selected. It starts
			// from the group's first turret.
			if(turreton && (saved != turretgroup || turretid < 0)) {
				turretid = -1;
				turretblcoktype = -1;
				turretscript = null;
				this.cmd(CMD.COCKPITNEWTURRET, 0, 0, true);
			}
			return true;
		}
		if(cmd == CMD.COCKPITNEWTURRET) {
			List<IComp> componentlist = shipctrl.firingdaemon.weaponlist[turretgroup + 1];
			if(!activeweapons[turretgroup] || componentlist.Count < 1) {
				return false;
			}
			// With one turret, or none chosen yet, the first entry is taken. Otherwise the current
			// turret is found by block id and the next one is taken, wrapping: in [5, 9, 12],
			// turret 12 moves to 5.
			if(componentlist.Count == 1 || turretid < 1 || turretblcoktype < 1) {
				this.turretscript = (COMP_Turret)componentlist[0];
				turretid = this.turretscript.BLOCKID;
				turretblcoktype = this.turretscript.BLOCKTYPE;
				return true;
			}
			for(int i = 0; i < componentlist.Count; i++) {
				if(componentlist[i].BLOCKID == turretid) {
					this.turretscript = (COMP_Turret)componentlist[(i + 1) % componentlist.Count];
					turretid = this.turretscript.BLOCKID;
					turretblcoktype = this.turretscript.BLOCKTYPE;
					return true;
				}
			}
			return true;
		}
		if(cmd == CMD.SYNCSTATE) {
			// data2 values 0–9 are state syncs whose forceupdate flag comes from syncstate's
			// state2. Values beyond ±10 are seat swivels tagged with a player id; this player's
			// own messages are skipped, and others are applied with animation and not resent.
			if(data2 < 10 && data2 > -1) {
				syncstate(data1, data2 == 1, false);
			}
			if((data2 < -10 || data2 > 10) && data2 != datactrl.playerinfo.playerid) {
				this.updateseatpos(data1, false);
			}
			return true;
		}
		if(cmd == CMD.STARTDRIVE) {
			// Entering drive recentres the seat, straightens turrets, disables the LODGroup and
			// refreshes the weapon and camera icons. STOPDRIVE reverses the LODGroup change.
			this.updateseatpos(-3.7f, true);
			shipctrl.aimturrets(new Vector3(), true, new bool[] { true, true, true, true, true }, true);
			gameobject.GetComponent<LODGroup>().enabled = false;
			//update weapons
			this.updateactiveweaponscache();
			this.updatecameramodeiconsonui();
			//
			return true;
		}
		if(cmd == CMD.STOPDRIVE) {
			this.updateseatpos(-3.7f, true);
			shipctrl.aimturrets(new Vector3(), true, new bool[] { true, true, true, true, true }, true);
			gameobject.GetComponent<LODGroup>().enabled = true;
			//update weapons
			this.updateactiveweaponscache();
			this.updatecameramodeiconsonui();
			//
			if(this.screenref != null) {
				this.screenref.localPosition = new Vector3();
				this.screenref.localRotation = Quaternion.identity;
			}
			//
			return true;
		}
		return true;
	}
	private void updateseatpos(float newrotation, bool syncwithpeers) {
		if(this.seattr == null) { return; }
		this.seatrotation = newrotation;
		// Wraps past ±280 to the other end: 290 becomes -270 and -290 becomes 270.
		if(this.seatrotation > 280f) {
			this.seatrotation = -280f + (this.seatrotation - 280f);
		}
		if(this.seatrotation < -280f) {
			this.seatrotation = 280f + (280f + this.seatrotation);
		}
		float abswrp = Mathf.Abs(this.seatrotation);
		// Below 20 the seat slides sideways without turning. Example: 0 gives x = -0.11 + 0.27*0.5
		// = 0.025.
		if(abswrp < 20f) {
			//straight center
			_updseatrotpos(
				new Vector3(-0.11f + 0.27f * ((20f + this.seatrotation) / 40f), -0.24f, -0.04f),
				new Vector3(0, 0f, 0),
				syncwithpeers
			);
		} else if(abswrp < 90f) {
			//1-90 towards left/towards right
			float rot90 = (this.seatrotation - Mathf.Sign(this.seatrotation) * 20f) * 90f / (90f - 20f);
			_updseatrotpos(
				new Vector3(this.seatrotation < 0f ? -0.11f : 0.17f, -0.24f, -0.04f),
				new Vector3(0f, rot90, 0),
				syncwithpeers
			);
		} else if(abswrp < 190f) {
			//1 left, towards back, back at pi, towards 2nd right.
			float rot90 = Mathf.Clamp(Mathf.Abs(this.seatrotation), 90f, 190);
			Vector3 movedt =
				new Vector3(this.seatrotation < 0f ? -0.11f : 0.17f, -0.24f, -0.04f)
				+ (1f - (190f - rot90) * 0.01f) * new Vector3(0f, 0f, -0.387f);
			_updseatrotpos(
				movedt,
				new Vector3(0, (this.seatrotation < 0f ? -90f : 90f), 0f),
				syncwithpeers
			);
		} else if(abswrp < 270f) {
			//center again on back
			_updseatrotpos(
				new Vector3(this.seatrotation < 0f ? -0.11f : 0.17f, -0.24f, -0.427f),
				new Vector3(0, this.seatrotation + (this.seatrotation < 0 ? 100 : -100), 0f),
				syncwithpeers
			);
		} else if(abswrp < 280f) {
			//centering towards 0.
			float lowerwrt = Mathf.Sign(this.seatrotation) * (280f - abswrp) / (280f - 270f);
			_updseatrotpos(
				new Vector3(0.03f + 0.13f * lowerwrt, -0.24f, -0.427f),
				new Vector3(0, this.seatrotation + (this.seatrotation < 0 ? 100 : -100), 0f),
				syncwithpeers
			);
		}
		if(syncwithpeers) {
			//
			if(netctrl.cansend) {
				// Sends the rounded, unwrapped input only when it moved more than 5 from the last
				// value sent. The 999999 start makes the first send happen. state2 carries the
				// player id, so receivers can tell seat messages from state syncs.
				int roundR = Mathf.RoundToInt(newrotation);
				if(Mathf.Abs(roundR - lastsyncedrotation) > 5) {
					this.lastsyncedrotation = roundR;
					NetMsg mm = new Msg_49_SyncCompState() {
						shipid = shipctrl.shipid, blockid = BLOCKID, state = roundR,
						state2 = datactrl.playerinfo.playerid,
					};
					if(netctrl.isserver) {
						netctrl.sendtoclients(mm, true);
					} else {
						netctrl.sendtoserver(mm, true);
					}
				}
			}
		}
	}
	/// <summary>
	/// Local changes pass true and snap at once; values from peers pass false and animate over 0.2
	/// seconds.
	/// </summary>
	private void _updseatrotpos(Vector3 pos, Vector3 rot, bool skipanim) {
		if(skipanim) {
			this.seattr.localEulerAngles = rot;
			this.seattr.localPosition = pos;
		} else {
			gamectrl.addcustomanimation(ANIMTYPE.ROTTO, rot, 0.2f, this.seattr.gameObject, true);
			gamectrl.addcustomanimation(ANIMTYPE.MOVETO, pos, 0.2f, this.seattr.gameObject, false);
		}
	}
	//
	public void pressButton(int id, int type, int plid, bool request, bool bypass) {
		// Refuses to switch on system 566 when it can be pressed but docking is not in range.
		if(request && id == 566 && !shipctrl.sys_get(id) && shipctrl.sys_getpressable(id) && !shipctrl.candock) {
			this.plctrl.popuptext("Not in range.");
			return;
		}
		//
		if(id == -10) {
			// Fire goes straight to the ship on the server. A client sends its five
			// weapon-selection bits in a request, and nothing else is done here for fire.
			if(netctrl.isserver) {
				shipctrl.requestfire(false, plid,
					this.getstate(STATE.GAT),
					this.getstate(STATE.RL),
					this.getstate(STATE.RAIL),
					this.getstate(STATE.PLC),
					this.getstate(STATE.HOOK)
				);
			} else {
				netctrl.sendtoserver(new Msg_20_Requestfire() {
					shipid = shipctrl.shipid, playerid = plid,
					w1 = this.getstate(STATE.GAT) ? 1 : 0,
					w2 = this.getstate(STATE.RL) ? 1 : 0,
					w3 = this.getstate(STATE.RAIL) ? 1 : 0,
					w4 = this.getstate(STATE.PLC) ? 1 : 0,
					w5 = this.getstate(STATE.HOOK) ? 1 : 0
				});
			}
			return;
		}
		// On a forwarded press, the server broadcasts it to clients and goes on to apply it, while
		// a client sends it to the server and stops.
		bool cansend = netctrl.isserver;
		if(request && netctrl.cansend) {
			//sending plid in case I need to get that variable in mission
			NetMsg mess = new Msg_17_Sendpress() { shipid = shipctrl.shipid, blockid = BLOCKID, buttonid = id, buttontype = type, state = plid};
			if(cansend) {
				netctrl.sendtoclients(mess, true);
			} else {
				netctrl.sendtoserver(mess, true);
				return;
			}
		}
		//send request to drive to the server
		if(id == -15) {
			// Clears only the drive bit, with no network sync. This is the handoff path another
			// cockpit triggers when it takes drive.
			if(this.getstate(STATE.DRIVE)) {
				this.syncstate(this.setflaginvalue(this.getstate(), STATE.DRIVE, false), false, false);
			}
			return;
		}
		//
		gamectrl.checkmission("press", BLOCKTYPE * 1000 + id, 1, "", new Vec3(this.seattr.position));
		if(id == -12) { shipctrl.aimturrets(new Vector3(), true, new bool[] { true, true, true, true, true }, true); return; }
		if(id < 100) { // buttons only (sys is 100 - 999)
			// Only the server changes block state for button ids below 100.
			if(!cansend) { return; }
			// Power off clears only the power bit and keeps the other flags. Power on needs aux
			// grid 0: a nonzero state restores the saved flags, while state 0 gets the default
			// camera, mode and bit 7 flags.
			if(id == 0) {
				if(this.getstate(STATE.POWER)) {
					syncstate(this.getupdatedstate(0, false), false, true);
				} else if(shipctrl.gridid[0].on) {
					if(this.getstate() != 0) {
						//power up without resetting stuff
						syncstate(this.getupdatedstate(0, true), false, true);
					} else {
						//full init powerup
						int newstate = this.getstate();
						//
						newstate = this.setflaginvalue(newstate, STATE.POWER, true);
						newstate = this.setflaginvalue(newstate, STATE.CAMCOCKPIT, true);
						newstate = this.setflaginvalue(newstate, STATE.CAMDOCK, true);
						newstate = this.setflaginvalue(newstate, STATE.CAMTPVORBIT, true);
						newstate = this.setflaginvalue(newstate, STATE.MODEPARENT, true);
						newstate = this.setflaginvalue(newstate, 7, true); //mode tunrret crosshair auto + mfm dock
						//
						bool lastdrive = true;
						// Drive is granted at first power-up only when no block in scripts[14] has
						// bit 1 set and no other cockpit of this type holds drive.
						foreach(IComp com in shipctrl.scripts[14].Values) {
							if(this.getflaginvalue(shipctrl.cubes[com.BLOCKID].state, 1)) { lastdrive = false; break; }
						}
						if(lastdrive) {
							foreach(IComp com in shipctrl.scripts[BLOCKTYPE].Values) {
								if(com.BLOCKID != BLOCKID && this.getflaginvalue(shipctrl.cubes[com.BLOCKID].state, STATE.DRIVE)) {
									lastdrive = false;
									break;
								}
							}
						}
						if(lastdrive) { newstate = this.setflaginvalue(newstate, STATE.DRIVE, true); }
						//
						syncstate(newstate, true, true);
					}
				}
			} else if(id < 32) {
				//if power is on, act as toggle
				if(this.getstate(STATE.POWER)) {
					// Ids 3–5 form a radio group, so exactly the pressed bit ends up set. Example:
					// id 4 clears 3 and 5 and sets 4.
					if(id > 2 && id < 6) {
						int newstate = this.getstate();
						for(int i = 3; i < 6; i++) {
							newstate = this.setflaginvalue(newstate, i, id == i);
						}
						syncstate(newstate, false, true);
					} else if(id == 6 || id == 7) {
						//if not modetarget or modecrosshair
						int newstate = this.getstate();
						bool auto = this.getstate(id);
						newstate = this.setflaginvalue(newstate, id, !auto);
						newstate = this.setflaginvalue(newstate, (7 - (id - 6)), auto);
						syncstate(newstate, false, true);
					} else {
						syncstate(this.getupdatedstate(id, !this.getstate(id)), false, true);
					}
					// Taking drive pulls it from elsewhere: the first scripts[14] block with bit 1
					// is sent -3, and the first other cockpit with drive gets a networked -15
					// press.
					if(id == STATE.DRIVE && this.getstate(id)) {
						foreach(IComp script in shipctrl.scripts[14].Values) {
							if((shipctrl.cubes[script.BLOCKID].state & (2)) == 2) {
								((COMP_Cockpit_Legacy)script).sendcockpit(-3, plid, 0);
								break;
							}
						}
						foreach(IComp script in shipctrl.scripts[BLOCKTYPE].Values) {
							if(script.BLOCKID != BLOCKID) {
								int state = shipctrl.cubes[script.BLOCKID].state;
								if(this.getflaginvalue(state, STATE.DRIVE)) {
									//turn off
									script.pressButton(-15, 0, plid, true, true);
									break;
								}
							}
						}
					}
					// Weapon bits 21 and up change weapon availability, so the activeweapons cache
					// is refreshed.
					if(id >= STATE.GAT) {
						//weapon
						this.updateactiveweaponscache();
					}
				} else {
					// Only the player who pressed sees the message. State does not change without
					// power.
					if(plid == datactrl.playerinfo.playerid) {
						this.plctrl.popuptext("Power up the cockpit first.");
					}
					return; //dont flip unless theres power
				}
			} else if(id >= 51 && id <= 57) {
				//capt id
				if(buttonctrl != null) {
					buttonctrl.cmd(CMD.SELECTMISSION, id - 51);
				}
			} else {
				Debug.LogWarning("Button " + id + " NYI");
			}
		} else {
			//systems
			if(getstate(STATE.POWER) && shipctrl.systemstatspressable[id / 100, id % 100] == 1) {
				shipctrl.updatebutton(id);
			}
		}
	}
	//
	private int lastsyncedrotation = 999999;
	/// <summary>
	/// Every state write goes through here. Screen enable/disable and upkeep run only on a power
	/// change or when forced, while button refreshes run every time. The server broadcasts only
	/// when syncing is asked for and the state actually changed; state2 tells receivers whether to
	/// force.
	/// </summary>
	private void syncstate(int newstate, bool forceupdate, bool syncwithothers) {
		int oldstate = _blockstate.state;
		bool oldstate_power = getstate(STATE.POWER);
		_blockstate.state = newstate;
		bool newstate_power = getstate(STATE.POWER);
		if(forceupdate || oldstate_power != newstate_power) {
			buttonctrl.cmd(newstate_power ? CMD.ENABLESCREEN : CMD.DISABLESCREEN, 0);
			shipctrl.calculateupkeep();
		}
		buttonctrl.cmd(CMD.UPDATECUSTOMBUTTONS, newstate);
		buttonctrl.cmd(CMD.UPDATECOMPTOGGLE, newstate);
		//sync state
		if(syncwithothers && netctrl.isserver && netctrl.cansend && oldstate != newstate) {
			NetMsg mm = new Msg_49_SyncCompState() {
				shipid = shipctrl.shipid, blockid = BLOCKID, state = newstate, state2 = forceupdate ? 1 : 0
			};
			netctrl.sendtoclients(mm, true);
		}
		//update ui
		this.updatecameramodeiconsonui();
	}
	/// <summary>
	/// Each reference renderer's id is a state bit. Its icon is shown when the bit is set and uses
	/// material 5 when it is the current camera mode, 6 otherwise. cache1 and cache2 skip repeated
	/// SetActive and material calls.
	/// </summary>
	private void updatecameramodeiconsonui() {
		bool buildarange = false;
		foreach(SUBCOMP_Buttons.ReferenceRenderer rr in buttonctrl.ref_renderer) {
			int cache_state = getstate(rr.id) ? 1 : 0;
			if(cache_state != rr.cache1) {
				rr.rend.gameObject.SetActive(cache_state == 1);
				rr.cache1 = cache_state;
				buildarange = true;
			}
			if(cache_state == 1) {
				bool cache_selected = this.thirdpersontype == rr.id;
				if(((int)(cache_selected ? 1 : 0)) != rr.cache2) {
					rr.cache2 = cache_selected ? 1 : 0;
					rr.rend.sharedMaterial = cache_selected ? refctrl.mat.bntmat[5] : refctrl.mat.bntmat[6];
					buildarange = true;
				}
			}
		}
		// After any change, visible icons are recentred in a row 0.03 apart. Three icons start at
		// -0.045 + 0.015 = -0.03, giving -0.03, 0 and 0.03.
		if(buildarange) {
			int count = 0;
			foreach(SUBCOMP_Buttons.ReferenceRenderer rr in buttonctrl.ref_renderer) {
				if(rr.cache1 == 1) { count++; }
			}
			float from = -0.03f * count / 2f + 0.015f;
			count = 0;
			foreach(SUBCOMP_Buttons.ReferenceRenderer rr in buttonctrl.ref_renderer) {
				if(rr.cache1 == 1) {
					rr.tr.localPosition = new Vector3(from + count * 0.03f, 1.19f, 0.31f);
					count++;
				}
			}
		}
	}
	private void updateactiveweaponscache() {
		activeanyweapons = false;
		for(int i = 0; i < this.activeweapons.Length; i++) {
			// System ids go up in tens per weapon: 250, 260, 270, 280, 290.
			activeweapons[i] = this.getstate(21 + i) && shipctrl.sys_get(250 + i * 10);
			if(activeweapons[i]) { activeanyweapons = true; }
		}
	}
	private void drive() {
		// Per-drive-command input handling; nothing happens while the cockpit is unpowered. Keys
		// are sent as requested presses, so they take the same network path as clicked buttons.
		if(!this.getstate(STATE.POWER)) { return; }
		//
		Keys key = plctrl.key;
		//weapons
		int plid = datactrl.playerinfo.playerid;
		if(key.weap1) { pressButton(STATE.GAT, 0, plid, true, false); }
		if(key.weap2) { pressButton(STATE.RL, 0, plid, true, false); }
		if(key.weap3) { pressButton(STATE.RAIL, 0, plid, true, false); }
		if(key.weap4) { pressButton(STATE.PLC, 0, plid, true, false); }
		if(key.weap5) { pressButton(STATE.HOOK, 0, plid, true, false); }
		//shields
		if(key.shfore) { pressButton(662, 0, plid, true, false); }
		if(key.shstar) { pressButton(663, 0, plid, true, false); }
		if(key.shaft) { pressButton(664, 0, plid, true, false); }
		if(key.shport) { pressButton(665, 0, plid, true, false); }
		if(key.shdorsal) { pressButton(666, 0, plid, true, false); }
		if(key.shventral) { pressButton(667, 0, plid, true, false); }
		if(key.fire) {
			// A client can send a fire request at most once every 0.25 seconds of real time; the
			// server is not limited.
			if(this.netctrl.isserver || (Time.realtimeSinceStartup - this.lastcommandtofire) > 0.25f) {
				this.lastcommandtofire = Time.realtimeSinceStartup;
				pressButton(-10, 0, plid, true, false);
			}
		}
		if(key.boosters && !this.cmd(CMD.ISTURRETMODE, 0, 0, false)) {
			//locked in space
			pressButton(317, 0, plid, true, false);
		}
		if(key.mfmdock && !this.cmd(CMD.ISTURRETMODE, 0, 0, false)) {
			//mfm cancel, dock engine has overlap with mfm.
			if(shipctrl.sys_get(565)) {
				pressButton(566, 0, plid, true, false);
			} else {
				pressButton(366, 0, plid, true, false);
			}
		}
		if(key.togglefore) pressButton(656, 0, plid, true, false); //shield fore
		if(key.boostrev) {
			//reverse boost engines
			int id = shipctrl.planettransform == null
				? (shipctrl.sys_get(313) ? 314 : (314 - 1))
				: (shipctrl.sys_get(315) ? 316 : (316 - 1))
				;
			pressButton(id, 0, plid, true, false);
		}
		if(key.toggleautobrake) pressButton(376, 0, plid, true, false);
		if(key.toggletransrot) pressButton(STATE.MODEROTATE, 0, plid, true, false);
		//
		float zoomx60fps = 60 * Time.deltaTime;
		//
		int lastthirdpersontype = thirdpersontype;
		// The toggle moves up one mode, then the chain skips each mode in ascending order whose
		// flag, target, dock or weapons are unavailable. CAMCAM is always skipped.
		if(key.togglecamera) thirdpersontype++;
		//
		if(thirdpersontype == STATE.CAMFLYBYWIRE
		   && !getstate(STATE.CAMFLYBYWIRE)) {
			thirdpersontype++;
		}
		if(thirdpersontype == STATE.CAMCOCKPIT
		   && !getstate(STATE.CAMCOCKPIT)) {
			thirdpersontype++;
		}
		if(thirdpersontype == STATE.CAMTRGT) {
			if(!getstate(STATE.CAMTRGT) || shipctrl.targettr == null) {
				thirdpersontype++;
			}
		}
		if(thirdpersontype == STATE.CAMCAM) {
			thirdpersontype++;
		}
		if(thirdpersontype == STATE.CAMDOCK) {
			if(!getstate(STATE.CAMDOCK) || shipctrl.dockport < 0 || shipctrl.systemstats[5, 65] == 0) {
				thirdpersontype++;
			}
		}
		if(thirdpersontype == STATE.CAMTPVFIXED
		   && !getstate(STATE.CAMTPVFIXED)) {
			thirdpersontype++;
		}
		if(thirdpersontype == STATE.CAMTPVORBIT
		   && !getstate(STATE.CAMTPVORBIT)) {
			thirdpersontype++;
		}
		if(thirdpersontype == STATE.CAMTPVTARGET) {
			if(!getstate(STATE.CAMTPVTARGET) || shipctrl.targettr == null) {
				thirdpersontype++;
			}
		}
		if(thirdpersontype == STATE.CAMTURRETONE
		   && (!getstate(STATE.CAMTURRETONE) || !activeanyweapons)) {
			thirdpersontype++;
		}
		if(thirdpersontype == STATE.CAMTURRETTYPE
		   && (!getstate(STATE.CAMTURRETTYPE) || !activeanyweapons)) {
			thirdpersontype++;
		}
		if(thirdpersontype == STATE.CAMTURRETSIZE
		   && (!getstate(STATE.CAMTURRETSIZE) || !activeanyweapons)) {
			thirdpersontype++;
		}
		if(thirdpersontype == STATE.CAMTURRETGROUP
		   && (!getstate(STATE.CAMTURRETGROUP) || !activeanyweapons)) {
			thirdpersontype++;
		}
		// Past the last turret mode it wraps to fly-by-wire, and the chain runs once more so the
		// wrap lands on the first available mode. Example: at 16 with no weapons, 17–20 are
		// skipped, then 21 wraps to 9.
		if(thirdpersontype > STATE.CAMTURRETGROUP) { thirdpersontype = STATE.CAMFLYBYWIRE; }
		//loopback if issues
		if(thirdpersontype == STATE.CAMFLYBYWIRE
		   && !getstate(STATE.CAMFLYBYWIRE)) {
			thirdpersontype++;
		}
		if(thirdpersontype == STATE.CAMCOCKPIT
		   && !getstate(STATE.CAMCOCKPIT)) {
			thirdpersontype++;
		}
		if(thirdpersontype == STATE.CAMTRGT) {
			if(!getstate(STATE.CAMTRGT) || shipctrl.targettr == null) {
				thirdpersontype++;
			}
		}
		if(thirdpersontype == STATE.CAMCAM) {
			thirdpersontype++;
		}
		if(thirdpersontype == STATE.CAMDOCK) {
			if(!getstate(STATE.CAMDOCK) || shipctrl.dockport < 0 || shipctrl.systemstats[5, 65] == 0) {
				thirdpersontype++;
			}
		}
		if(thirdpersontype == STATE.CAMTPVFIXED
		   && !getstate(STATE.CAMTPVFIXED)) {
			thirdpersontype++;
		}
		if(thirdpersontype == STATE.CAMTPVORBIT
		   && !getstate(STATE.CAMTPVORBIT)) {
			thirdpersontype++;
		}
		if(thirdpersontype == STATE.CAMTPVTARGET) {
			if(!getstate(STATE.CAMTPVTARGET) || shipctrl.targettr == null) {
				thirdpersontype++;
			}
		}
		if(thirdpersontype == STATE.CAMTURRETONE
		   && (!getstate(STATE.CAMTURRETONE) || !activeanyweapons)) {
			thirdpersontype++;
		}
		if(thirdpersontype == STATE.CAMTURRETTYPE
		   && (!getstate(STATE.CAMTURRETTYPE) || !activeanyweapons)) {
			thirdpersontype++;
		}
		if(thirdpersontype == STATE.CAMTURRETSIZE
		   && (!getstate(STATE.CAMTURRETSIZE) || !activeanyweapons)) {
			thirdpersontype++;
		}
		if(thirdpersontype == STATE.CAMTURRETGROUP
		   && (!getstate(STATE.CAMTURRETGROUP) || !activeanyweapons)) {
			thirdpersontype++;
		}
		//
		if(lastthirdpersontype != thirdpersontype) {
			//turret updating, update the auto buttons
			this.updatecameramodeiconsonui();
			//break steering axis
			Transform ta = shipctrl.transf;
			shipctrl.aimturrets(shipctrl.transf.InverseTransformPoint(ta.position + ta.forward * 10000f), true, new bool[] { true, true, true, true, true }, true);
			if(thirdpersontype == STATE.CAMFLYBYWIRE) {
				//reset rdpersplace
				shipctrl.rdpersplace.localRotation = Quaternion.identity;
				shipctrl.rdpersplace.parent.localRotation = Quaternion.identity;
				this.thirdpersonrotation = shipctrl.rdpersplace.parent.eulerAngles;
			}
		}
		// Set by views that allow steering; turret view leaves it false.
		bool updateplayerheadpos = false;
		if(thirdpersontype == STATE.CAMCOCKPIT) { //cockpit view
			//
			playerhead.localPosition = new Vector3(0f, 1.20f, 0.043f);
			playerhead.localRotation = Quaternion.identity;
			updateplayerheadpos = true;
		} else if(thirdpersontype == STATE.CAMTRGT) { //target 3rd person
			Transform target = shipctrl.targettr;
			Transform ship = shipctrl.transf;
			Vector3 direction = (target.position - ship.position).normalized;
			// The camera sits on the ship-to-target line at the distance minus 60, held between 6
			// and min(1000, sensor range + 10). Example: at 200 away mag is 140 and camoffset may
			// range -110..30.
			float mag = Mathf.Clamp(
				Vector3.Distance(target.position, ship.position)
				- 60f
				, 6f
				, (float)Mathf.Min(1000, shipctrl.sensorrange + 10)
			);
			//
			if(Input.GetKey(KeyCode.DownArrow) || key.beltscroll > 0.01f) {
				this.camoffset += zoomx60fps * 5;
			}
			if(Input.GetKey(KeyCode.UpArrow) || key.beltscroll < -0.01f) {
				this.camoffset -= zoomx60fps * 5;
			}
			this.camoffset = Mathf.Clamp(this.camoffset, -(mag - 30), 30);
			playerhead.position = ship.position + (direction * (mag + this.camoffset));
			playerhead.LookAt(target.position);
			updateplayerheadpos = true;
		} else if(
			(thirdpersontype >= STATE.CAMTPVFIXED && thirdpersontype <= STATE.CAMTPVTARGET)
			|| (thirdpersontype == STATE.CAMFLYBYWIRE)
		) { //fixed front third person view
			Transform cont = shipctrl.rdpersplace;
			// Orbit view has three rigs. MODEPARENT turns in ship space, with pitch limited to ±80
			// and a slower speed when FOV is below 50. MODEPARENTPLANET keeps the rig's up
			// pointing away from the planet. Otherwise the rig turns in world space from the
			// stored angles.
			if(thirdpersontype == STATE.CAMTPVORBIT) { //orbit third person:
				//steer with mouse
				if(getstate(STATE.MODEPARENT)) {
					//moderotationlocal, steer rdpersplace, with limits
					float speedmulti = plctrl.targetfov < 50 ? 0.5f : 2f;
					Vector3 newrot = cont.parent.localEulerAngles + new Vector3(-key.pitch, key.yaw, 0f) * speedmulti;
					// Euler x above 180 becomes negative so the ±80 clamp works: 350 becomes -10.
					if(newrot.x > 180f) { newrot.x -= 360f; }
					newrot.x = Mathf.Clamp(newrot.x, -80, 80);
					newrot.z = 0f;
					cont.parent.localEulerAngles = newrot;
					this.thirdpersonrotation = cont.parent.eulerAngles;
				} else if(getstate(STATE.MODEPARENTPLANET) && shipctrl.planettransform != null) {
					//move towards planet
					Transform rotat = cont.parent;
					Transform target = shipctrl.planettransform;
					Vector3 direction = (rotat.position - target.position).normalized;
					rotat.rotation = Quaternion.FromToRotation(rotat.up, direction) * rotat.rotation;
					//
					rotat.Rotate(Vector3.up, key.yaw * 2);
				} else {
					//moderoationworld, steer rdpersplace, no limits in space
					Vector3 newrot = this.thirdpersonrotation + new Vector3(-key.pitch, key.yaw, 0f) * 2;
					if(newrot.x > 180f) { newrot.x -= 360f; }
					newrot.x = Mathf.Clamp(newrot.x, -80, 80);
					newrot.z = 0f;
					cont.parent.eulerAngles = newrot;
					this.thirdpersonrotation = newrot;
				}
				//
				key.pitch = 0;
				key.yaw = 0;
			} else if(thirdpersontype == STATE.CAMTPVTARGET) { //fixed camera on target
				cont.parent.LookAt(shipctrl.targettr, shipctrl.transf.up);
			} else if(thirdpersontype == STATE.CAMTPVFIXED) { //
				cont.parent.localEulerAngles = new Vector3();
				cont.localEulerAngles = new Vector3();
			} else if(thirdpersontype == STATE.CAMFLYBYWIRE) { //fly by wire steering
				//aim camera by hand, reset ship rotation, and aim to camera direction
				cont.parent.eulerAngles = this.thirdpersonrotation;
				float speedmulti = plctrl.targetfov < 50 ? 0.5f : 2f;
				cont.parent.Rotate(-key.pitch * speedmulti, key.yaw * speedmulti, (key.rollr ? -1f : 0f) + (key.rolll ? 1f : 0f));
				this.thirdpersonrotation = cont.parent.eulerAngles;
				key.pitch = 0; key.yaw = 0; key.rollr = false; key.rolll = false;
				if(shipctrl.rb.linearVelocity.magnitude > 0.1f) {
					//break mouselook steering
					shipctrl.shipmove_rotatetocam();
				}
			}
			//zoomcam
			if(Input.GetKey(KeyCode.RightArrow) || key.beltscroll < -0.01f) {
				// Zoom keeps the rig's local z between -70 and -10. Scroll adds 30 times its
				// amount on top of the frame step.
				Vector3 newpos = cont.localPosition - new Vector3(0f, 0f, 0.2f * zoomx60fps - key.beltscroll * 30);
				if(newpos.z < -70f) {
					newpos.z = -70f;
				}
				cont.localPosition = newpos;
			} else if(Input.GetKey(KeyCode.LeftArrow) || key.beltscroll > 0.01f) {
				Vector3 newpos = cont.localPosition + new Vector3(0f, 0f, 0.2f * zoomx60fps + key.beltscroll * 30);
				if(newpos.z > -10f) {
					newpos.z = -10f;
				}
				cont.localPosition = newpos;
			}
			//verticalpositionincrement
			if(Input.GetKey(KeyCode.UpArrow)) {
				// Vertical offset is kept between -2 and 10.
				Vector3 newpos = cont.localPosition + new Vector3(0f, 0.1f * zoomx60fps, 0f);
				if(newpos.y > 10f) {
					newpos.y = 10f;
				}
				cont.localPosition = newpos;
			} else if(Input.GetKey(KeyCode.DownArrow)) {
				Vector3 newpos = cont.localPosition + new Vector3(0f, -0.1f * zoomx60fps, 0f);
				if(newpos.y < -2f) {
					newpos.y = -2f;
				}
				cont.localPosition = newpos;
			}
			// In rotate mode the WASD keys become yaw and pitch, and the translation flags are
			// cleared, so shipmove rotates instead of sliding.
			if(getstate(STATE.MODEROTATE)) {
				key.yaw = ((key.smova ? -1 : 0) + (key.smovd ? 1 : 0)) * zoomx60fps;
				key.pitch = ((key.smovs ? -1 : 0) + (key.smovw ? 1 : 0)) * zoomx60fps;
				key.smova = false;
				key.smovd = false;
				key.smovs = false;
				key.smovw = false;
			}
			// The head rides 1.15 above the rig along ship up. Turrets aim at the point 400 ahead
			// of that view.
			playerhead.position = cont.position + (shipctrl.transf.up * 1.15f);
			playerhead.rotation = cont.rotation;
			//aim turrets
			shipctrl.aimturrets(shipctrl.transf.InverseTransformPoint(playerhead.position + playerhead.forward * 400f), false, activeweapons, true);
			updateplayerheadpos = true;
		} else if(thirdpersontype >= STATE.CAMTURRETONE && thirdpersontype <= STATE.CAMTURRETGROUP) { //turretview
			//break views
			if(key.boosters) {
				cmd(CMD.COCKPITNEWTYPE, 0, 0, true);
			}
			if(key.mfmdock) {
				cmd(CMD.COCKPITNEWTURRET, 0, 0, true);
			}
			if(!activeweapons[turretgroup]) {
				cmd(CMD.COCKPITNEWTYPE, 0, 0, true);
			}
			if(this.turretscript == null || this.turretscript.rotor2 == null) {
				cmd(CMD.COCKPITNEWTYPE, 0, 0, true);
			}
			if(this.turretscript == null || this.turretscript.rotor2 == null) {
				//aim failed
				//aim to middle
				playerhead.localPosition = new Vector3(0f, 1.20f, 0.043f);
				playerhead.localRotation = Quaternion.identity;
			} else {
				//turret set
				//look forward from rotor2
				if(this.turretscript != null) {
					if(this.turretscript.rotor2 != null) {
						// In this view thirdpersonrotation holds a forward direction and aim uses
						// it as one, while the orbit and fly-by-wire views store Euler angles in
						// it.
						this.turretscript.aim(this.turretscript.rotor2.position + (this.thirdpersonrotation * 1000f));
					}
				}
				// Pitch and yaw are multiplied by 10000 and rounded to pass as ints. Parent
				// rotation applies only when MODEPARENT is off.
				cmd(CMD.COCKPITAIM,
					Mathf.RoundToInt(-key.pitch * 10000f),
					Mathf.RoundToInt(key.yaw * 10000f),
					!getstate(STATE.MODEPARENT)
				);
				playerhead.position = this.turretscript.rotor2.position + (this.turretscript.rotor2.up * 0.35f);
				playerhead.rotation = this.turretscript.rotor2.rotation;
				this.thirdpersonrotation = playerhead.rotation * Vector3.forward;
			}
		} else if(thirdpersontype == STATE.CAMDOCK) { //dock
			// The camera sits 1.5 ahead, 0.5 up and 0.5 left of the dock port cube. The mode cycle
			// reaches this view only when dockport is not negative.
			Transform docktr = shipctrl.cubes[shipctrl.dockport].cube.transform;
			playerhead.position = docktr.position + (docktr.forward * 1.5f) + (docktr.up * 0.5f) + (docktr.right * -0.5f);
			playerhead.rotation = docktr.rotation;
			updateplayerheadpos = true;
		}
		//move buttons
		if(this.screenref != null) {
			// The button screen follows the head, 0.96 below it.
			screenref.position = playerhead.position + playerhead.transform.up * -0.96f;
			screenref.rotation = playerhead.rotation;
		}
		//drive the ship if its at fixed ref time and is driving mode
		if(updateplayerheadpos && cmd(CMD.CANDRIVE, 1, 1, true)) {
			//buttons and steering
			//translation
			if(key.smovw || key.smovs || key.smovd || key.smova || key.rolll || key.rollr || key.smovup || key.smovdown || Mathf.Abs(key.yaw) > 0.001 || Mathf.Abs(key.pitch) > 0.001) {
				shipctrl.shipmove(key);
			}
		}
		// close to
		if(key.getclosest) {
			// The closest-target key and the aim key hand off to ship-level helpers.
			shipctrl.cockpitcontrol(42);
		}
		// aim thingy
		if(key.target) {
			shipctrl.shipmoveaim();
		}
	}
	//
	private Vector3 thirdpersonrotation;
}
