/*
 * Drives a two-door airlock whose whole condition lives in one decimal-packed integer,
 * stateobj.state, with one digit each for pressure, dock, door 2, door 1, power and outside
 * atmosphere, read and written through getpos and setpos. On the server, button presses, ship
 * commands and ship button-set changes only queue a wanted change into those digits. rundaemon
 * then carries out one pending step per second, calls updatestate to drive animations, sounds and
 * button visibility, and reschedules itself until nothing is left. After a change the server sends
 * the full integer to clients, which apply it through cmd SYNCSTATE and the same daemon.
 */
using UnityEngine;
using System;


// AIRLOCK:
//
// Parts:
// 3: Door1
// 2: Door2
// 1: Dock
//
// PressState:
// 0: pressurized
// 1-4: depressurizing (animation)
// 9: depressurized
// 8-5: pressurizing (animation)




public class COMP_Airlock : IComp
{

	public int BLOCKID { get; private set; }
	public int BLOCKTYPE { get; private set; }
    private GameObject gameObject;
    private SHIP_Control shipctrl;
    private GAME_Control gamectrl;
    private NETWORK_Control netctrl;
    private Transform transf;

    /// <summary>
    /// True while a rundaemon call is scheduled; pressButton refuses input and the lock sign is
    /// shown while it is set.
    /// </summary>
    private bool daemonrunning = false;
    private Run_Comp stateobj;
    private GameObject refscreens;
    private GameObject[] refbtns = new GameObject[7];
    private GameObject[] refbars = new GameObject[3];
    private GameObject reflock;
    private GameObject refvfx;
    /// <summary>
    /// Starts at -1 so the first updatestate always animates the gas bars.
    /// </summary>
    private int cachepress = -1;

    /// <summary>
    /// Digit positions in stateobj.state, counted from the ones digit; e.g. 22300 reads power 2,
    /// door 1 OPEN, door 2 CLOSEDST, dock 0, pressure 0.
    /// </summary>
    private const int POWER = 4;
	private const int DOOR1 = 3;
	private const int DOOR2 = 2;
	private const int DOCK = 1;

	private const int PRESSTATE = 0;
	/// <summary>
	/// Sixth digit. Power, dock and outside all use 2 for yes and 1 for no.
	/// </summary>
	private const int OUTSIDEATMO = 5;

	/// <summary>
	/// Door digit values: CLOSEDST marks a door waiting to open and OPENST a door waiting to close,
	/// which rundaemon turns into OPEN and CLOSED; HALFOPEN is set only by the manual levers.
	/// </summary>
	private const int CLOSED   = 0;

	private const int OPEN     = 2;

	private const int CLOSEDST = 3;


	private const int OPENST   = 4;

	private const int HALFOPEN = 5;

    private string sounddoor = "";
    private string soundpress = "";
    private string sounddepress = "";

    private string anim1open = "";
    private string anim1close = "";
    private string anim1openhalf = "";

    private string anim2open = "";
    private string anim2close = "";
    private string anim2openhalf = "";

    /// <summary>
    /// Last door position that was animated, so updatestate replays an animation only on change;
    /// the default 0 equals CLOSED, so an initially closed door plays nothing.
    /// </summary>
    private int cachedoor1;
    private int cachedoor2;

    /// <summary>
    /// Finds child objects by fixed index, reads comma-separated sound and animation names from the
    /// block data, and defers the rest by 0.01 s to delayinit.
    /// </summary>
    public void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype)
    {
		BLOCKTYPE = blocktype;
		BLOCKID = index;
        gameObject = _gameObject;
        transf = _gameObject.transform;
        shipctrl = _shipctrl;
        gamectrl = _shipctrl.getGamectrl();
        netctrl = _shipctrl.getNetctrl();

        //references
        refscreens = transf.GetChild(3).gameObject; //horiz screens

        // Slots 0-5 map to children 0-5 and slot 6 to child 8; updatestate toggles them by slot
        // index.
        refbtns[0] = refscreens.transform.GetChild(0).gameObject; //door1 btns
        refbtns[1] = refscreens.transform.GetChild(1).gameObject;
        refbtns[2] = refscreens.transform.GetChild(2).gameObject;
        refbtns[3] = refscreens.transform.GetChild(3).gameObject;
        refbtns[4] = refscreens.transform.GetChild(4).gameObject; //press btn (0)
        refbtns[5] = refscreens.transform.GetChild(5).gameObject; //depress btn (9)
        refbtns[6] = refscreens.transform.GetChild(8).gameObject; //to outside btn

        refbars[0] = refscreens.transform.GetChild(9).gameObject; //gas bars
        refbars[1] = refscreens.transform.GetChild(10).gameObject;
        refbars[2] = refscreens.transform.GetChild(11).gameObject;

        reflock = refscreens.transform.GetChild(12).gameObject; //locked sign
        refvfx = transf.GetChild(4).gameObject; //vfx

        //sounds & animations
        Data_Block block = _shipctrl.getDatactrl().blockiddata[this.BLOCKTYPE];
        string sounds = block.sounds;
        string anims = block.animations;

        if(sounds != null)
        {
            // Sound order: door, pressurize, depressurize; missing entries stay empty strings.
            string[] sndarr = sounds.Split(',');
            if(sndarr.Length > 0)
                this.sounddoor = sndarr[0];

            if(sndarr.Length > 1)
                this.soundpress = sndarr[1];

            if(sndarr.Length > 2)
                this.sounddepress = sndarr[2];
        }

        if(anims != null)
        {
            // Animation order: door 1 open, close, half-open, then the same three for door 2.
            string[] animarr = anims.Split(',');
            if(animarr.Length > 0)
                this.anim1open = animarr[0];

            if(animarr.Length > 1)
                this.anim1close = animarr[1];

            if(animarr.Length > 2)
                this.anim1openhalf = animarr[2];
          

            if(animarr.Length > 3)
                this.anim2open = animarr[3];
            
            if(animarr.Length > 4)
                this.anim2close = animarr[4];

            if(animarr.Length > 5)
                this.anim2openhalf = animarr[5];
        }


        // The ship's entry for this block; every method reads and writes its state field directly.
        stateobj = _shipctrl.cubes[this.BLOCKID];
		gamectrl.delayrun(delayinit,0.01f);
    }
 
    /// <summary>
    /// Runs once after init: carries out any pending steps of the stored state, and on the server
    /// subscribes to ship events and evaluates button set 5 so the power, dock and outside digits
    /// match the ship. Returns false.
    /// </summary>
    private bool delayinit()
    {
        if(!daemonrunning)
            rundaemon();

		if(netctrl.isserver)
		{
			shipctrl.onButtonsChangedCommand += onbuttonschanged;
			shipctrl.onAirlockCommand += onairlockcommand;

			onbuttonschanged(5);
		} 
        return false;
    }


    /// <summary>
    /// Only the server subscribed in delayinit, so only the server unsubscribes.
    /// </summary>
    public void onDestroy(bool dropitems)
	{
		if(netctrl.isserver)
		{
			shipctrl.onButtonsChangedCommand -= onbuttonschanged;
			shipctrl.onAirlockCommand -= onairlockcommand;
		}
	}



	/// <summary>
	/// Ship-level commands on the server: 59 opens door 1 only if door 2 is closed and the chamber
	/// is pressurized, 60 opens door 2 only if door 1 is closed and it is not, 61 closes both, and
	/// 62 and 63 pressurize and depressurize with both doors closed. A failed check returns before
	/// the client sync.
	/// </summary>
	private void onairlockcommand(int cmd)
	{
		if(cmd == 59) //forcedopendoor1
		{
			if(getpos(stateobj.state,DOOR2) != CLOSED) return;
			if(!ispressurized) return;
			_stackopen1();
			if(!daemonrunning)
				rundaemon();
		}

		if(cmd == 60) //forcedopendoor2
		{
			if(getpos(stateobj.state, DOOR1) != CLOSED) return;
			if(ispressurized) return;
			_stackopen2();
			if(!daemonrunning)
				rundaemon();
		}

		if(cmd == 61) //dockok
		{
			_stackclose1();
			_stackclose2();
			if(!daemonrunning)
				rundaemon();
		}

		if(cmd == 62) //countdown launch
		{
			if(getpos(stateobj.state, DOOR1) != CLOSED) return;
			if(getpos(stateobj.state, DOOR2) != CLOSED) return;
			_press();
			if(!daemonrunning)
				rundaemon();

		}

		if(cmd == 63) //launch
		{
            if(getpos(stateobj.state, DOOR1) != CLOSED) return;
            if(getpos(stateobj.state, DOOR2) != CLOSED) return;
            _depress();
			if(!daemonrunning)
				rundaemon();
		}

        if(netctrl.cansend)
        {
			Msg_49_SyncCompState msg = new Msg_49_SyncCompState(); msg.shipid = shipctrl.shipid; msg.blockid = BLOCKID; msg.state = stateobj.state;
			netctrl.sendtoclients(msg, true);
        }

	}



	/// <summary>
	/// Reacts only to button set 5. The power digit is written first and the dock and outside
	/// digits in a second pass; each pass runs the daemon and syncs clients only if the integer
	/// changed.
	/// </summary>
	private void onbuttonschanged(int set)
	{	
		if(set != 5) return;

		int state = stateobj.state;

		// Power digit is 2 when the ship status at [5,58] is 1, else 1.
		setpos(ref state, POWER, shipctrl.systemstats[5,58] == 1 ?2 :1);//power needed

		if(state != stateobj.state)
		{
            stateobj.state = state;
            if(!daemonrunning)
            	rundaemon();

        	if(netctrl.cansend)
        	{
				Msg_49_SyncCompState msg = new Msg_49_SyncCompState(); msg.shipid = shipctrl.shipid; msg.blockid = BLOCKID; msg.state = stateobj.state;
				netctrl.sendtoclients(msg, true);
        	}
		}

		state = stateobj.state;
		// Dock digit is 2 only when the status at [5,66] is 1 and this block is the ship's dock
		// port.
		setpos(ref state, DOCK, (shipctrl.systemstats[5,66] == 1 && shipctrl.dockport == BLOCKID) ?2 :1); //powered and dockport
		setpos(ref state, OUTSIDEATMO, shipctrl.planethaso2 ?2 :1); //not outside planet atmo

		if(state != stateobj.state)
		{
			stateobj.state = state;
			if(!daemonrunning)
				rundaemon();
		
        	if(netctrl.cansend)
        	{
				Msg_49_SyncCompState msg = new Msg_49_SyncCompState(); msg.shipid = shipctrl.shipid; msg.blockid = BLOCKID; msg.state = stateobj.state;
				netctrl.sendtoclients(msg, true);
        	}
		}
	}



    /// <summary>
    /// Returns decimal digit pos of nr; e.g. getpos(22300, 3) = 22300/1000 % 10 = 2.
    /// </summary>
    private int getpos(int nr, int pos)
    {
        int div = 1;
        for(int i=0; i<pos; i++) div *= 10;
        return (nr/div)%10;
    }

    /// <summary>
    /// Replaces digit pos and keeps the higher and lower digits; e.g. nr 12345, pos 1, val 7:
    /// 123*100 + 70 + 5 = 12375. A val above 9 would spill into the next digit.
    /// </summary>
    private void setpos(ref int nr, int pos, int val)
    {
        int count = 1;
        for(int i=0; i<pos; i++) count *= 10;
        nr = (nr/count/10)*10*count + val*count+nr%count;
    }


	/// <summary>
	/// The four stack methods only mark a door as waiting (CLOSEDST to open, OPENST to close) and
	/// need power digit 2. A door already at or heading to the target is left as it is, and
	/// rundaemon performs the move.
	/// </summary>
	private void _stackopen1()
	{
		if(getpos(stateobj.state, POWER) != 2) return;
		int door1 = getpos(stateobj.state, DOOR1);
		if(door1 == OPEN || door1 == OPENST) return;
		setpos(ref stateobj.state, DOOR1, CLOSEDST);
	}

	private void _stackclose1()
	{
		if(getpos(stateobj.state, POWER) != 2) return;
		int door1 = getpos(stateobj.state, DOOR1);
		if(door1 == CLOSED || door1 == CLOSEDST) return;
		setpos(ref stateobj.state, DOOR1, OPENST);
	}

	private void _stackopen2()
	{
		if(getpos(stateobj.state, POWER) != 2) return;
		int door2 = getpos(stateobj.state, DOOR2);
		if(door2 == OPEN || door2 == OPENST) return;
		setpos(ref stateobj.state, DOOR2, CLOSEDST);
	}

	private void _stackclose2()
	{
		if(getpos(stateobj.state, POWER) != 2) return;
		int door2 = getpos(stateobj.state, DOOR2);
		if(door2 == CLOSED || door2 == CLOSEDST) return;
		setpos(ref stateobj.state, DOOR2, OPENST);
	}


	/// <summary>
	/// Manual lever, usable only when the power digit is not 2: toggles door 1 between half-open
	/// and closed, forcing door 2 closed when opening, then changes pressure at once through
	/// _updatepress with no timed steps.
	/// </summary>
	private void _lever1()
	{
		if(getpos(stateobj.state, POWER) != 2)
		{
			int door1 = getpos(stateobj.state, DOOR1);
			if(door1 != OPEN && door1 != OPENST && door1 != HALFOPEN)
			{
				setpos(ref stateobj.state, DOOR1, HALFOPEN);
				setpos(ref stateobj.state, DOOR2, CLOSED);
			}
			else
			{
				setpos(ref stateobj.state, DOOR1, CLOSED);
			}
			_updatepress();
		}
	}

	private void _lever2()
	{
		if(getpos(stateobj.state, POWER) != 2)
		{
			int door2 = getpos(stateobj.state, DOOR2);
			if(door2 != OPEN && door2 != OPENST && door2 != HALFOPEN)
			{
				setpos(ref stateobj.state, DOOR2, HALFOPEN);
				setpos(ref stateobj.state, DOOR1, CLOSED);
			}
			else
			{
				setpos(ref stateobj.state, DOOR2, CLOSED);
			}
			_updatepress();
		}
	}




	/// <summary>
	/// Instant pressure change used by the levers; door digits are folded so stacked and half-open
	/// values count as their target.
	/// </summary>
	private void _updatepress()
	{
		//new press state
		bool dockopen = (getpos(stateobj.state, DOCK) == 2 || getpos(stateobj.state, OUTSIDEATMO) == 2); //allows dremove to outside of ship atmo
		// Here every pressure digit below 5 counts as pressurized, unlike ispressurized, which
		// uses <= 1.
		bool pressurized = getpos(stateobj.state, PRESSTATE) < 5;
        int door1 = getpos(stateobj.state, DOOR1);
        if(door1 == CLOSEDST) door1 = CLOSED;
        else if(door1 == OPENST || door1 == HALFOPEN) door1 = OPEN;
        int door2 = getpos(stateobj.state, DOOR2);
        if(door2 == CLOSEDST) door2 = CLOSED;
        else if(door2 == OPENST || door2 == HALFOPEN) door2 = OPEN;

		// Outer door open while pressurized, and neither docked nor in breathable outside air:
		// vent straight to 9. Toggling the vfx object off and on replays its effect.
		if(pressurized && door2 == OPEN && !dockopen)
		{
			shipctrl.refill("add",4,-4000,false);
            gamectrl.audiomanager3d(sounddepress, 3f, 4f, transf, new Vector3(-0.5f, 0.5f, 0.5f), 5f, 1f);
			setpos(ref stateobj.state, PRESSTATE, 9);

			refvfx.SetActive(false);
			refvfx.SetActive(true);
		}

		else if(!pressurized && door2 == CLOSED && door1 == OPEN)
		{
			// Inner door open with the outer one closed while depressurized: repressurize straight
			// to 0.
			shipctrl.refill("add",4,-4000,false);
            gamectrl.audiomanager3d(soundpress, 3f, 4f, transf, new Vector3(-0.5f, 0.5f, 0.5f), 5f, 1f);
			setpos(ref stateobj.state, PRESSTATE, 0);

			refvfx.SetActive(false);
			refvfx.SetActive(true);
		}
	}

	/// <summary>
	/// Starts the timed sequence 0 to 1; rundaemon then steps 2, 3, 4 and jumps to 9, one step per
	/// second. Needs power and a fully pressurized chamber.
	/// </summary>
	private void _depress()
	{
		if(getpos(stateobj.state, POWER) != 2) return;
		if(getpos(stateobj.state, PRESSTATE) != 0) return;
		setpos(ref stateobj.state, PRESSTATE, 1); //depressurizing, wait
	}

	/// <summary>
	/// Mirror of _depress: 9 to 8, then rundaemon steps 7, 6, 5 and jumps to 0.
	/// </summary>
	private void _press()
	{
		if(getpos(stateobj.state, POWER) != 2) return;
		if(getpos(stateobj.state, PRESSTATE) != 9) return;
		setpos(ref stateobj.state, PRESSTATE, 8); //pressurizing, wait
	}

	/// <summary>
	/// Queues close door 2, pressurize and open door 1 together. rundaemon's fixed priority of
	/// pending closes, then pressure, then pending opens makes them run in that order. Skipped when
	/// the power digit is 1, docked, or in breathable outside air.
	/// </summary>
	private void _toin()
	{
		if(getpos(stateobj.state, POWER) == 1 || getpos(stateobj.state, DOCK) == 2 || getpos(stateobj.state, OUTSIDEATMO) == 2) return;
		_stackclose2();
		_press();
		_stackopen1();
	}

	/// <summary>
	/// Reverse of _toin: close door 1, depressurize, open door 2; skipped when the power digit is 1
	/// or the dock digit is 2.
	/// </summary>
	private void _toout()
	{
		if(getpos(stateobj.state, POWER) == 1 || getpos(stateobj.state, DOCK) == 2 || getpos(stateobj.state, DOCK) == 2) return;
		_stackclose1();
		_depress();
		_stackopen2();
	}





	/// <summary>
	/// Applies the current digits to the scene on every daemon call, on clients as well. Unlike
	/// _updatepress, half-open stays its own value here.
	/// </summary>
	private void updatestate()
	{
		int state = this.stateobj.state;
        int door1 = getpos(state, DOOR1);
        if(door1 == CLOSEDST || door1 == CLOSED)
        	door1 = CLOSED;
        if(door1 == OPENST)
        	door1 = OPEN;
        int door2 = getpos(state, DOOR2);
        if(door2 == CLOSEDST || door2 == CLOSED)
        	door2 = CLOSED;
        if(door2 == OPENST)
        	door2 = OPEN;
		int dock = getpos(state, DOCK);
		int outside = getpos(state, OUTSIDEATMO);
		int press = getpos(state, PRESSTATE);


		//physics
		if(door1 == CLOSED)
		{
			// Animation and door sound play only when the position differs from the cache; the
			// airtight check runs on every call for whichever position the door has.
			if(cachedoor1 != CLOSED) close1();
			shipctrl.checkairtight(true);
		}
		else if(door1 == OPEN)
		{
			if(cachedoor1 != OPEN) open1(false);
			shipctrl.checkairtight(true);
		}
		else if(door1 == HALFOPEN)
		{
			if(cachedoor1 != HALFOPEN) open1(true);
			shipctrl.checkairtight(true);
		}

		if(door2 == CLOSED)
		{
			if(cachedoor2 != CLOSED) close2();
			shipctrl.checkairtight(true);
		}
		else if(door2 == OPEN)
		{
			if(cachedoor2 != OPEN) open2(false);
			shipctrl.checkairtight(true);
		}
		else if(door2 == HALFOPEN)
		{
			if(cachedoor2 != HALFOPEN) open2(true);
			shipctrl.checkairtight(true);
		}



		//sounds & vfx
		if(press == 2)
		{
			// One sound and vfx burst per sequence: digit 2 is reached only while depressurizing
			// and 7 only while pressurizing.
			gamectrl.audiomanager3d(soundpress, 3f, 4f, transf, new Vector3(-0.5f, 0.5f, 0.5f), 5f, 1f);
			refvfx.SetActive(false);
			refvfx.SetActive(true);
		}
		else if(press == 7)
		{
			gamectrl.audiomanager3d(sounddepress, 3f, 4f, transf, new Vector3(-0.5f, 0.5f, 0.5f), 5f, 1f);
			refvfx.SetActive(false);
			refvfx.SetActive(true);
		}



		//buttons
		refbtns[0].SetActive(door1 != OPEN && door1 != HALFOPEN && press < 2);//door1 btns
		refbtns[1].SetActive((door1 != CLOSED || door1 == HALFOPEN) && (dock == 1 && outside == 1)); //door1 up/down
		refbtns[2].SetActive(door2 != OPEN && door2 != HALFOPEN && (press >= 8 || dock == 2 || outside == 2)); //door2 btns
		refbtns[3].SetActive(door2 != CLOSED || door2 == HALFOPEN); //door2 up/down
		refbtns[4].SetActive(press <= 1 && door1 == CLOSED && door2 == CLOSED && dock != 2 && !(outside == 2)); //press
		refbtns[5].SetActive(press >= 8 && door1 == CLOSED && door2 == CLOSED); //depress
		refscreens.SetActive(getpos(state, POWER) == 2);//power
		refbtns[6].SetActive((dock == 2 && shipctrl.dockport == BLOCKID));//to outside

		//gas bars
		float[] fillvalues = {1.0f,1.0f,0.75f,0.5f,0.25f,0.75f,0.5f,0.25f,0f,0f};
		if(cachepress != press)
		{
			for(int i=0; i<3; i++)
				gamectrl.addcustomanimation(ANIMTYPE.SCALETO, new Vector3(1f,0.001f + fillvalues[press],1f), 1f, refbars[i], true);

			// Airtightness is rechecked again when pressure reaches either end value.
			if(press == 0 || press == 9) //unpressurized state changed
				shipctrl.checkairtight(true);
		}
		cachepress = press;
	}




	/// <summary>
	/// Performs at most one pending step per call, in priority order: close a waiting door (door 1
	/// first), advance a pressure sequence, then open a waiting door. If a step was taken it
	/// redraws, reschedules itself after 1 s and shows the lock sign. Otherwise it redraws once and
	/// leaves daemonrunning false, ending the loop. It stops without redrawing once gameObject is
	/// null.
	/// </summary>
	private bool rundaemon()
	{

		daemonrunning = false;
		if(reflock != null) reflock.SetActive(daemonrunning);

		if(gameObject == null)
			return true;
		
		// Trace of _toout from 22000: queued as 24301, then ticks give 20301 (door 1 closed),
		// 20302, 20303, 20304, 20309, 20209 (door 2 open), and the next call finds nothing and
		// stops.
		int press = getpos(stateobj.state, PRESSTATE);

		//states stacked to close back to closed
		if(getpos(stateobj.state, DOOR1) == OPENST)
			setpos(ref stateobj.state, DOOR1, CLOSED);

		else if(getpos(stateobj.state, DOOR2) == OPENST)
			setpos(ref stateobj.state, DOOR2, CLOSED);

		//press/depress transition
		else if(press > 0 && press < 4)
			setpos(ref stateobj.state, PRESSTATE, press+1);

		else if(press == 4)
			setpos(ref stateobj.state, PRESSTATE, 9);

		else if(press < 9 && press > 5)
			setpos(ref stateobj.state, PRESSTATE, press-1);

		else if(press == 5)
			setpos(ref stateobj.state, PRESSTATE, 0);


		//closed states to open
		else if(getpos(stateobj.state, DOOR1) == CLOSEDST)
			setpos(ref stateobj.state, DOOR1, OPEN);
		
		else if(getpos(stateobj.state, DOOR2) == CLOSEDST)
			setpos(ref stateobj.state, DOOR2, OPEN);


		else{updatestate(); return true;}
		
		updatestate();
		gamectrl.delayrun(rundaemon,1f);
		daemonrunning = true;
		if(reflock != null) reflock.SetActive(daemonrunning);

		return true;
	}








	/// <summary>
	/// The four door helpers play the named animation and the door sound at the door's local offset
	/// (z -0.4 for door 1, 1.4 for door 2), then record the shown position in the cache.
	/// </summary>
	private void close1()
	{
		gamectrl.addanimation(anim1close, gameObject, false);
		gamectrl.audiomanager3d(sounddoor, 3f, 1f, transf, new Vector3(-0.5f, 1f, -0.4f), 2f, 1f);
		cachedoor1 = CLOSED;
	}

	private void open1(bool half)
	{
		gamectrl.addanimation(half?anim1openhalf:anim1open, gameObject, false);
		gamectrl.audiomanager3d(sounddoor, 3f, 1f, transf, new Vector3(-0.5f, 1f, -0.4f), 2f, 1f);
		cachedoor1 = half ?HALFOPEN:OPEN;
	}

	private void close2()
	{
		gamectrl.addanimation(anim2close, gameObject, false);
		gamectrl.audiomanager3d(sounddoor, 3f, 1f, transf, new Vector3(-0.5f, 1f, 1.4f), 2f, 1f);
		cachedoor2 = CLOSED;
	}

	private void open2(bool half)
	{
		gamectrl.addanimation(half?anim2openhalf:anim2open, gameObject, false);
		gamectrl.audiomanager3d(sounddoor, 3f, 1f, transf, new Vector3(-0.5f, 1f, 1.4f), 2f, 1f);
		cachedoor2 = half ?HALFOPEN:OPEN;
	}

	/// <summary>
	/// While the daemon runs, any press is refused, with a Busy popup for the local player. A
	/// client forwards its own press to the server as Msg_17, with the player id in the state
	/// field, and stops. Only the server changes state, then reports the press to missions and
	/// syncs clients.
	/// </summary>
	public void pressButton(int id, int type, int plid, bool request, bool bypass)
	{

        if(daemonrunning)
        {
            if(plid == shipctrl.getDatactrl().playerinfo.playerid)
                shipctrl.getPlctrl().popuptext("*Busy*");

            return;
        }

        if(!netctrl.isserver && (!request)) return; //only run from local player or network update
        if(!netctrl.isserver)
        {
			Msg_17_Sendpress msg = new Msg_17_Sendpress (); msg.shipid = shipctrl.shipid;
											msg.blockid = BLOCKID; msg.buttonid = id; msg.buttontype = type; msg.state = plid;
			netctrl.sendtoserver(msg, true);
			return;
        }	

		
		// Ids: 11-13 are door 1 open, close and lever; 21-23 are the same for door 2; 35
		// depressurize, 36 pressurize, 37 go in, 38 go out; 39 opens a ship panel.
		if(id == 11)
		{
			_stackopen1();
			if(!daemonrunning)
				rundaemon();		
		}
		

		if(id == 12)
		{
			_stackclose1();
			if(!daemonrunning)
				rundaemon();
		}

		if(id == 13)
		{
			_lever1();
			if(!daemonrunning)
				rundaemon();
		}

		if(id == 21)
		{
			_stackopen2();
			if(!daemonrunning)
				rundaemon();
			
		}

		if(id== 22)
		{
			_stackclose2();

			if(!daemonrunning)
				rundaemon();
		}

		if(id == 23)
		{
			_lever2();
			if(!daemonrunning)
				rundaemon();
		}

		if(id == 35)
		{
			_depress();
			if(!daemonrunning)
				rundaemon();	
		}

		if(id == 36)
		{
			_press();
			if(!daemonrunning)
				rundaemon();
		}

		if(id == 37)
		{
			_toin();
			if(!daemonrunning)
				rundaemon();
		}

		if(id == 38)
		{
			_toout();
			if(!daemonrunning)
				rundaemon();
		}

		if(id == 39)
		{
            shipctrl.consolectrlpanel(66); //open title scree auxpanel
            if(!daemonrunning)
                rundaemon();
		}


		// Mission key combines type and button; e.g. block type 12 and id 37 give 12037.
		gamectrl.checkmission("press",this.BLOCKTYPE*1000+id,1,"",new Vec3(transf.position));

        if(netctrl.cansend)
        {
			Msg_49_SyncCompState msg = new Msg_49_SyncCompState (); msg.shipid = shipctrl.shipid;
                                    msg.blockid = BLOCKID; msg.state = stateobj.state;
			netctrl.sendtoclients(msg, true);
        }
	}

	/// <summary>
	/// Box test in the block's local space around an offset centre with half-size 0.9 on each axis.
	/// When this block is the docked port, the centre shifts and the z half-size grows to 1.1, so
	/// the chamber reaches further out.
	/// </summary>
	public bool isPosInside(Vector3 pos)
	{
		if(getpos(stateobj.state, DOCK) == 2 && shipctrl.dockport == this.BLOCKID)
		{
			Vector3 transp = transf.InverseTransformPoint(pos)+new Vector3(0.5f,-0.5f,-0.85f);
			return (Mathf.Abs(transp.x) < 0.9f)&&(Mathf.Abs(transp.y) < 0.9f)&&(Mathf.Abs(transp.z) < 1.1f);
		}
		else
		{
			Vector3 transp = transf.InverseTransformPoint(pos)+new Vector3(0.5f,-0.5f,-0.5f);
			return (Mathf.Abs(transp.x) < 0.9f)&&(Mathf.Abs(transp.y) < 0.9f)&&(Mathf.Abs(transp.z) < 0.9f);
		}
	}

	public bool ispressurized
	{
		// True for digit 0 and also for 1, the first step of depressurizing.
		get{return getpos(stateobj.state, PRESSTATE) <= 1;}
	}


	/// <summary>
	/// SYNCSTATE overwrites the whole packed integer with the server's and lets the daemon redraw
	/// it. DOCKED queues the same three steps as _toin without its guard.
	/// </summary>
	public bool cmd(CMD cmd, int data1, int data2, bool request)
	{
		if(cmd == CMD.ISAIRTIGHT)
		{
            int state = this.stateobj.state;
            int door1 = getpos(state, DOOR1);
            if(door1 == CLOSEDST || door1 == CLOSED)
            	door1 = CLOSED;
            if(door1 == OPENST)
            	door1 = OPEN;
            int door2 = getpos(state, DOOR2);
            if(door2 == CLOSEDST || door2 == CLOSED)
            	door2 = CLOSED;
            if(door2 == OPENST)
            	door2 = OPEN;


    		// True only with dock digit 1 and both doors open or half-open; stacked digits are
    		// folded as in updatestate.
    		if((getpos(state, DOCK) == 1) && (door1 == OPEN || door1 == HALFOPEN) && (door2 == OPEN || door2 == HALFOPEN))
    			return true;
			return false;
		}

		else if(cmd == CMD.SYNCSTATE)
		{
			stateobj.state = data1;
			if(!daemonrunning)
				rundaemon();
		}
		else if(cmd == CMD.DOCKED)
		{
			_stackclose2();
			_press();
			_stackopen1();
			if(!daemonrunning)
				rundaemon();
		}

		return true;
	}
    

}
