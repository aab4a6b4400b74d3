/*
 * Five ship block components share one pattern: each gets its GameObject and ship controller
 * through init, reads shared ship state from SHIP_Control and reacts to local presses in
 * pressButton or to peer commands in cmd. That ship state includes the per-block
 * cubes[BLOCKID].state, the systemstats power flags and the per-block storestring, storegrow1 and
 * storemiss dictionaries. The lift, cargo door, suit dock and console share a network rule: a
 * request that can be sent is forwarded to the server by a client, which then returns without
 * acting locally, while the server broadcasts it and applies it itself. The lift, cargo door and
 * console subscribe to ship events in init and unsubscribe in onDestroy.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

#region Blocks

public class COMP_Elevator : IComp
{
	public int BLOCKID { get; private set; }
	public int BLOCKTYPE { get; private set; }

    /// <summary>
    /// Time of the last accepted move. Both zones share it, so any move blocks moves in either
    /// direction for 0.5 s; for example, a trigger at 10.2 after a stamp of 10.0 gives 0.2 &lt; 0.5
    /// and is ignored.
    /// </summary>
    float laststamp = 0f;

    GameObject gameObject;
    GAME_Control gamectrl;
SHIP_Control shipctrl;
NETWORK_Control netctrl;

    Transform transf;

    SphereCollider detectzone1;
    SphereCollider detectzone2;

    int layerdetectplayer;


	public void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype)
	{
        BLOCKTYPE = blocktype;
        BLOCKID = index;
        gameObject = _gameObject;
        transf = _gameObject.transform;
        shipctrl = _shipctrl;
        gamectrl = _shipctrl.getGamectrl();
        netctrl = _shipctrl.getNetctrl();

        // Only colliders on these two layers count when checking whether the far stop is occupied.
        layerdetectplayer = LayerMask.GetMask("OtherPlayer", "Player");

        // Children are matched by exact name. If a named child has no SphereCollider, its zone
        // stays null, and the obstruction check for the opposite direction is then skipped.
        Transform roottransf = _gameObject.transform;
        for (int i = 0; i < roottransf.childCount; i++)
        {
            GameObject childObj = roottransf.GetChild(i).gameObject;
            if (childObj.name == "SUBCOMP-1-39")
            {
                SphereCollider detectzone1 = childObj.GetComponent<SphereCollider>();
                if (detectzone1 != null)
                {
                    detectzone1.isTrigger = true;
                    // The trigger helper calls back with the collider and whether it was an enter
                    // or an exit event.
                    childObj.AddComponent<OnCollission>().init(entered1);
                    this.detectzone1 = detectzone1;
                }
            }

            if (childObj.name == "SUBCOMP-2-39")
            {
                SphereCollider detectzone2 = childObj.GetComponent<SphereCollider>();
                if (detectzone2 != null)
                {
                    detectzone2.isTrigger = true;
                    childObj.AddComponent<OnCollission>().init(entered2);
                    this.detectzone2 = detectzone2;
                }
            }
        }
	}

    /// <summary>
    /// Handles the lower zone and moves the platform up. A null collision means the call is a
    /// replay from cmd: no popups are shown and nothing is sent back out.
    /// </summary>
    void entered1(Collider collision, bool isenter)
    {
        if (!isenter)
        {
            return;
        }

        if (Time.realtimeSinceStartup - laststamp < 0.5f)
        {
            return;
        }

        // systemstats[5, 40] is the power flag shared with the lift screens, and 0 means
        // unpowered. A replay from the network is dropped silently here as well.
        if (shipctrl.systemstats[5, 40] == 0)
        {
            if (collision != null)
            {
                shipctrl.getPlctrl().popuptext("Elevator has no power. Start from cockpit.");
            }
            return;
        }

        // Moving up is refused while a player stands in the upper zone. The check only runs for
        // local triggers on a machine that can send.
        if (collision != null && detectzone2 != null && netctrl.cansend &&
            Physics.CheckSphere(((Component)detectzone2).gameObject.transform.position, detectzone2.radius, layerdetectplayer))
        {
            shipctrl.getPlctrl().popuptext("Elevator is obstructed");
            return;
        }

        gamectrl.addanimation("b_39_up", gameObject, true);
        gamectrl.audiomanager3d("elevator", 6f, transf, new Vector3(0, 1.5f, 0), 5f);

        // The stamp is set only after a move really starts, so a refused attempt does not start
        // the debounce.
        laststamp = Time.realtimeSinceStartup;

        // Only locally triggered moves are broadcast. Replays arrive through cmd with a null
        // collider, so they are never echoed back.
        if (collision != null)
        {
            send(CMD.OPEN);
        }
    }

    /// <summary>
    /// Mirror of entered1 for the upper zone: it moves the platform down and checks the lower zone
    /// for obstruction.
    /// </summary>
    void entered2(Collider collision, bool isenter)
    {
        if (!isenter)
        {
            return;
        }

        if (Time.realtimeSinceStartup - laststamp < 0.5f)
        {
            return;
        }

        if (shipctrl.systemstats[5, 40] == 0)
        {
            if (collision != null)
            {
                shipctrl.getPlctrl().popuptext("Elevator has no power. Start from cockpit.");
            }
            return;
        }


        if (collision != null && detectzone1 != null && netctrl.cansend &&
            Physics.CheckSphere(((Component)detectzone1).gameObject.transform.position, detectzone1.radius, layerdetectplayer))
        {
            shipctrl.getPlctrl().popuptext("Elevator is obstructed.");
            return;
        }

        gamectrl.addanimation("b_39_down", gameObject, true);
        gamectrl.audiomanager3d("elevator", 6f, transf, new Vector3(0, 1.5f, 0), 5f);

        laststamp = Time.realtimeSinceStartup;

        if (collision != null)
        {
            send(CMD.CLOSE);
        }
    }

    /// <summary>
    /// Sends to every other peer through sendtorest, without the server and client split the other
    /// blocks use.
    /// </summary>
    void send(CMD cmd)
	{
		if (netctrl.cansend)
		{
            Msg_44_Compcmd msg = new Msg_44_Compcmd
			{
                shipid = shipctrl.shipid,
                cmd = cmd,
                compid = BLOCKID
			};

			netctrl.sendtorest(msg);
		}
	}

    /// <summary>
    /// OPEN replays an up move and CLOSE a down move; other commands are ignored. Replays still go
    /// through the debounce and power checks, and the method always returns true.
    /// </summary>
    public bool cmd(CMD cmd, int data1, int data2, bool request)
    {
        if (cmd == CMD.OPEN)
        {
            entered1(null, true);
        }
        else if (cmd == CMD.CLOSE)
        {
            entered2(null, true);
        }

        return true;
    }

    public void onDestroy(bool dropitems)
    {

    }

    public void pressButton(int id, int type, int state, bool request, bool bypass)
    {

    }
}

public class COMP_Lift : IComp
{
    GAME_Control gamectrl;
    SHIP_Control shipctrl;
    NETWORK_Control netctrl;

    /// <summary>
    /// Starts at -1 so the first power event always updates the screens. pressButton's power check
    /// only blocks when this is exactly 0.
    /// </summary>
    int cachedpowerstate = -1;

    GameObject gameobject;
    Transform transf;
    GameObject screens;
    TextMesh locationtext;
    GameObject playerobjreference;
    /// <summary>
    /// The local player's id, compared with the id of the presser so that only the presser gets
    /// popups.
    /// </summary>
    int playerid;

    GameObject[] buttons;

	public int BLOCKID { get; private set; }
	public int BLOCKTYPE { get; private set; }

	/// <summary>
	/// A cube state of 1 marks this lift as the one currently at its stop, so its doors start open.
	/// </summary>
	public void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype)
	{
        BLOCKTYPE = blocktype;

        BLOCKID = index;
        gameobject = _gameObject;
        transf = gameobject.transform;
        shipctrl = _shipctrl;
        gamectrl = shipctrl.getGamectrl();
        netctrl = shipctrl.getNetctrl();

        playerid = shipctrl.getDatactrl().playerinfo.playerid;
        playerobjreference = shipctrl.getRefs().pl.transf.gameObject;

        if (shipctrl.cubes[BLOCKID].state == 1)
		{
            gamectrl.addanimation("b_94_open", gameobject, true);
		}

        detectbuttons();
        shipctrl.onButtonsChangedCommand += onbuttonschanged;
		shipctrl.onLiftUpdated += updatedestinations;

        // On an already loaded ship the power state is applied right away instead of waiting for
        // the next set-5 event.
        if (shipctrl.shipwasloaded2)
        {
            onbuttonschanged(5);
        }

	}
    /// <summary>
    /// Rebuilds the panel: it shows this lift's own label, hides all five buttons, then fills them
    /// in order with the other lifts of the same block type. For example, with lifts 3, 7 and 12
    /// and this lift being 7, button 0 becomes BUTTON-3 and button 1 becomes BUTTON-12, so each
    /// name carries the target block id.
    /// </summary>
    void updatedestinations()
    {
        if (locationtext != null && shipctrl.storestring.ContainsKey(BLOCKID) && shipctrl.storestring[BLOCKID].Length > 0)
        {
            locationtext.text = shipctrl.storestring[BLOCKID];
		}
		else
		{
            locationtext.text = "/renamelift [name]";
		}

        int wentindex = 0;
        for (int j = 0; j < buttons.Length; j++)
        {
            buttons[j].SetActive(false);
        }

        foreach (var otherscr in shipctrl.scripts[BLOCKTYPE].Values)
        {
            if (otherscr.BLOCKID != BLOCKID)
            {
                GameObject buttonel = buttons[wentindex];
                buttonel.SetActive(true);
                buttonel.name = "BUTTON-" + otherscr.BLOCKID;
                TextMesh buttonText = buttonel.transform.GetChild(0).GetComponent<TextMesh>();
                if (shipctrl.storestring.ContainsKey(otherscr.BLOCKID) && shipctrl.storestring[otherscr.BLOCKID].Length > 0)
                {
                    buttonText.text = shipctrl.storestring[otherscr.BLOCKID];
				}
				else
				{
                    buttonText.text = "Destination-" + otherscr.BLOCKID;
				}

                wentindex++;

                // Stops at five because the panel has exactly five button objects.
                if (wentindex == 5)
                {
                    break;
				}
			}
        }
	}

    /// <summary>
    /// Depends on a fixed child layout: child 3 is the screen panel, its children 0 to 4 are the
    /// destination buttons and child 5 is the location label.
    /// </summary>
    void detectbuttons()
	{
        screens = transf.GetChild(3).gameObject;
		locationtext = screens.transform.GetChild(5).gameObject.GetComponent<TextMesh>();
		Transform transfscreen = screens.transform;

		buttons = new GameObject[] {transfscreen.GetChild(0).gameObject, transfscreen.GetChild(1).gameObject, transfscreen.GetChild(2).gameObject
			, transfscreen.GetChild(3).gameObject, transfscreen.GetChild(4).gameObject};

        screens.SetActive(shipctrl.systemstats[5, 40] == 1);
	}

	/// <summary>
	/// Only button set 5 matters. The cache skips toggling when the power flag has not changed.
	/// </summary>
	void onbuttonschanged(int set)
	{
		if (set != 5)
		{
            return;
		}

        if (cachedpowerstate == shipctrl.systemstats[5, 40])
        {
            return;
		}

        cachedpowerstate = shipctrl.systemstats[5, 40];
        screens.SetActive(cachedpowerstate == 1);
	}

    /// <summary>
    /// The state argument carries the presser's player id. Button id 0 calls this lift to its stop,
    /// and a positive id sends the lift to the block with that id. Unless bypass is set, presses
    /// are ignored while grid 0 is off.
    /// </summary>
    public void pressButton(int id, int type, int state, bool request, bool bypass)
    {
        if (!shipctrl.gridid[0].on && !bypass)
		{
            return;
		}

        if (request && netctrl.cansend)
		{
            Msg_17_Sendpress msg = new Msg_17_Sendpress
			{
                shipid = shipctrl.shipid,
                blockid = BLOCKID,
                buttonid = id,
                buttontype = type,
                state = state
			};

            // The server broadcasts and then applies the press itself. A client waits for the
            // server's echo, which arrives with request false.
            if (netctrl.isserver)
            {
                netctrl.sendtoclients(msg, true);
			}
			else
			{
                netctrl.sendtoserver(msg, true);
                return;
			}
		}

        if (cachedpowerstate == 0 && !bypass)
		{
            if (state == playerid)
            {
                shipctrl.getPlctrl().popuptext("No power, start from cockpit.");
			}

            return;
		}

        if (id == 0) //self call
        {
            // The call only happens when this lift is not already here (state 0).
            if (shipctrl.cubes[BLOCKID].state == 0)
            {
                bring();

                if (state == playerid)
				{
                    shipctrl.getPlctrl().popuptext("Something's comming!");
				}

                gamectrl.audiomanager3d("buttonpress2", 5, transf, new Vector3(0.44f, 1.133f, 0.394f), 3f);
			}

            return;
        }
        else if (id > 0)
        {
            if (shipctrl.scripts[BLOCKTYPE].ContainsKey(id))
            {
                IComp scrp = shipctrl.scripts[BLOCKTYPE][id];
                if (scrp.BLOCKID != BLOCKID)
                {
                    // The target lift runs bring, which closes whichever lift is present and moves
                    // its occupants to the target.
                    scrp.cmd(CMD.BRING, 0, 0, false);
                    gamectrl.audiomanager3d("buttonpress2", 5, transf, new Vector3(0.4443f, 1.1854f, -0.1186f), 3f);

                    return;
                }
            }
            else
            {
                Debug.LogWarning("Could not send lift to id:" + id + " (probably destroyed and list not updated).");
			}
        }
    }

    /// <summary>
    /// Marks this lift as present, then closes every other lift of this type that has state 1 and
    /// teleports its contents here. For example, if A has state 1 and B is brought, B becomes 1, A
    /// gets ANIM and becomes 0, and teleport(A) moves what is inside A into B.
    /// </summary>
    void bring()
    {
        gamectrl.addanimation("b_94_open", gameobject, true);
        gamectrl.audiomanager3d("lift", 5, transf, new Vector3(0, 1, 0), 3f);

        shipctrl.cubes[BLOCKID].state = 1;

        foreach (var scr in shipctrl.scripts[BLOCKTYPE].Values)
        {
            if (scr.BLOCKID != BLOCKID)
            {
                if (shipctrl.cubes[scr.BLOCKID].state == 1)
                {
                    scr.cmd(CMD.ANIM, 0, 0, false);
                    shipctrl.cubes[scr.BLOCKID].state = 0;
                    teleport(scr);
                }
            }
        }
    }

    /// <summary>
    /// The 400 ms delay lets the departing door close first. Afterwards the call is abandoned if
    /// this object was destroyed or the source cube is no longer an in-use type 94 block.
    /// </summary>
    async void teleport(IComp comp)
	{
        await Task.Delay(400);

        if (gameobject == null || comp == null || !shipctrl.cubes[comp.BLOCKID].inuse || shipctrl.cubes[comp.BLOCKID].type != 94)
		{
            return;
		}

        Transform newlift = shipctrl.cubes[comp.BLOCKID].cube.transform;
        // The half-extents of 0.4 × 0.88 × 0.36 cover the cabin volume of the source lift,
        // oriented with its rotation.
        Collider[] tptemps = Physics.OverlapBox(newlift.position, new Vector3(0.4f, 0.88f, 0.36f), newlift.rotation);
        foreach (var obj in tptemps)
        {
            GameObject gameObject = obj.transform.gameObject;

            if (gameObject.name.StartsWith("PLAYER") || gameObject.name.StartsWith("ITEM") || gameObject.name.StartsWith("VEH"))
            {
                Transform gamet = gameObject.transform;

                // Reparenting to the source lift reads the object's pose relative to it. Applying
                // that same local pose under this lift places the object at the matching spot
                // here, and the original parent is then restored.
                Transform gameparent = gamet.parent;
                gamet.parent = newlift;
                Vector3 objlocalpos = gamet.localPosition;
                Quaternion objlocalrot = gamet.localRotation;
                gamet.parent = transf;
                gamet.localPosition = objlocalpos;
                gamet.localRotation = objlocalrot;
                gamet.parent = gameparent;

                if (gameObject == playerobjreference)
                {
                    shipctrl.getPlctrl().elevatorshacke();
				}
            }
        }
    }
	/// <summary>
	/// ANIM closes the doors of a lift that another lift's bring has made depart, and BRING makes
	/// this lift the arriving one. The method always returns true.
	/// </summary>
	public bool cmd(CMD cmd, int data1, int data2, bool request)
	{
        if (cmd == CMD.ANIM)
        {
            gamectrl.addanimation("b_94_close", gameobject, true);
            gamectrl.audiomanager3d("lift", 5, transf, new Vector3(0, 1, 0), 3f);
        }
        else if (cmd == CMD.BRING)
        {
            bring();
        }

        return true;
    }

    /// <summary>
    /// Unsubscribes both handlers that init added, so a removed lift stops receiving panel updates.
    /// </summary>
    public void onDestroy(bool dropitems)
	{
        shipctrl.onButtonsChangedCommand -= onbuttonschanged;
        shipctrl.onLiftUpdated -= updatedestinations;
	}
}




public class COMP_Cargodoor : IComp
{
    GAME_Control gamectrl;
    SHIP_Control shipctrl;
    NETWORK_Control netctrl;

    GameObject gameobject;
    Transform transf;

    /// <summary>
    /// Cached cargo door power flag, starting at -1 so the first event always applies.
    /// </summary>
    int cachestate = -1;
    int cachedplayerid;

    GameObject screen;

	public int BLOCKID { get; private set; }
	public int BLOCKTYPE { get; private set; }

	/// <summary>
	/// The screen is the first child named SCREEN, or null if there is none. The initial state is
	/// applied after a 0.01 s delay through delayrun.
	/// </summary>
	public void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype)
	{
        BLOCKTYPE = blocktype;

        BLOCKID = index;
        gameobject = _gameObject;
        shipctrl = _shipctrl;
        gamectrl = shipctrl.getGamectrl();
        netctrl = shipctrl.getNetctrl();

        transf = gameobject.transform;
        cachedplayerid = shipctrl.getDatactrl().playerinfo.playerid;

		for (int i = 0; i < transf.childCount; i++)
		{
            GameObject childObj = transf.GetChild(i).gameObject;
            if (childObj.name == "SCREEN")
			{
                screen = childObj;
                break;
			}
		}

        shipctrl.onButtonsChangedCommand += onbuttonschanged;
        gamectrl.delayrun(delayedrun, 0.01f);
	}


    /// <summary>
    /// Restores the visual state on load: a stored state of 1 plays the open animation and the
    /// opening sound.
    /// </summary>
    bool delayedrun()
    {
        if (shipctrl.shipwasloaded2)
		{
            onbuttonschanged(5);
		}

        int structurestate = shipctrl.cubes[BLOCKID].state;
        if (structurestate == 1)
		{
            gamectrl.addanimation("b_166_open", gameobject, true);
		}

        if (structurestate == 1)
        {
            gamectrl.audiomanager3d("dooropencargo", 4, transf, new Vector3(0f, 1.4f, 0.5f), 4f);
        }

        return true;
    }


    void onbuttonschanged(int set)
    {
        if (set != 5)
        {
            return;
        }

        // systemstats[5, 47] is the cargo door power flag, which is separate from the lift flag
        // [5, 40].
        int currentstate = shipctrl.systemstats[5, 47];

        if (currentstate != cachestate && screen != null)
        {
            screen.SetActive(currentstate == 1);
        }

        // The cache is updated even without a screen, so pressButton's power check still works.
        cachestate = currentstate;
    }

    /// <summary>
    /// The cargo door has no commands; presses travel through pressButton instead.
    /// </summary>
    public bool cmd(CMD cmd, int btn, int data2, bool request)
    {
        return true;
    }

    /// <summary>
    /// On a request or bypass the new state toggles the stored one (1 - 0 gives 1, open). Otherwise
    /// newstate is taken from the caller, for example the buttontype of a relayed message.
    /// </summary>
    public void pressButton(int id, int newstate, int playerid, bool request, bool bypass)
	{
        if (request || bypass)
		{
            newstate = 1 - shipctrl.cubes[BLOCKID].state;
		}

        // The power and pressure checks only apply when the local player pressed. A press relayed
        // from another player is not blocked by them on this machine.
        if (cachestate == 0 && !bypass && playerid == cachedplayerid)
        {
            shipctrl.getPlctrl().popuptext("Cargodoors  are offline.\nStart them from cockpit.");
            return;
        }

        //open
        if (!bypass && !shipctrl.planethaso2 && newstate != 0 && playerid == cachedplayerid)
        {
            shipctrl.getPlctrl().popuptext("Pressure difference too high! Override from cockpit.");
            return;
        }

        if (request && netctrl.cansend)
		{
            Msg_17_Sendpress msg = new Msg_17_Sendpress
			{
                shipid = shipctrl.shipid,
                blockid = BLOCKID,
                buttonid = id,
                buttontype = newstate,
                state = playerid
			};

            if (netctrl.isserver)
            {
                netctrl.sendtoclients(msg, true);
            }
			else
			{
                netctrl.sendtoserver(msg, true);
                return;
			}
		}

		gamectrl.addanimation((newstate == 0) ? "b_166_close" : "b_166_open", gameobject, true);
        gamectrl.audiomanager3d((newstate == 0) ? "doorclosecargo" : "dooropencargo", 4, transf, new Vector3(0f, 1.4f, 0.5f), 4f);

        // The state is stored before the airtightness check runs, because opening or closing
        // changes whether the hull is sealed.
        shipctrl.cubes[BLOCKID].state = newstate;

        shipctrl.checkairtight(true);
    }

    public void onDestroy(bool dropitems)
	{
        shipctrl.onButtonsChangedCommand -= onbuttonschanged;
    }
}



public class COMP_Suitdock : IComp
{
    GameObject gameobject;
    GameObject[] suits;
    GameObject[] bars;
    /// <summary>
    /// Per-slot suit oxygen, kept in GrowData.time inside the ship's storegrow1 entry for this
    /// block, so it persists with the ship.
    /// </summary>
    List<GrowData> storedo2;
    Transform transf;

    SHIP_Control shipctrl;
    GAME_Control gamectrl;
    NETWORK_Control netctrl;
    PLAYER_Control plctrl;
    int playerid;

    /// <summary>
    /// This default is replaced in init by the player controller's value.
    /// </summary>
    int maxsuito2 = 2700; //same as player suit
    /// <summary>
    /// The server adds up to 54 units to each docked suit every 3 seconds.
    /// </summary>
    int replenishamount = 54;
    int replenishfrequency = 3;

	public int BLOCKID { get; private set; }
	public int BLOCKTYPE { get; private set; }

	public void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype)
	{
        BLOCKTYPE = blocktype;

        BLOCKID = index;
        gameobject = _gameObject;
        transf = _gameObject.transform;
        shipctrl = _shipctrl;
        plctrl = _shipctrl.getPlctrl();
        netctrl = _shipctrl.getNetctrl();
        gamectrl = shipctrl.getGamectrl();
        playerid = _shipctrl.getDatactrl().playerinfo.playerid;

        maxsuito2 = plctrl.maxsuito2;

        suits = new GameObject[2];
        suits[0] = transf.GetChild(0).gameObject;
        suits[1] = transf.GetChild(1).gameObject;

        bars = new GameObject[2];
        bars[0] = suits[0].transform.GetChild(0).gameObject;
        bars[1] = suits[1].transform.GetChild(0).gameObject;

        if (!shipctrl.storegrow1.ContainsKey(BLOCKID))
		{
            shipctrl.storegrow1.Add(BLOCKID, new List<GrowData>());
		}

        storedo2 = shipctrl.storegrow1[BLOCKID]; //reuses grow1, o2 material
        // The three identical checks pad the list to at least two entries, each starting at 20. On
        // an empty list the first two add entries and the third does nothing.
        if (storedo2.Count < suits.Length)
        {
            storedo2.Add(new GrowData { time = 20 });
        }
        if (storedo2.Count < suits.Length)
        {
            storedo2.Add(new GrowData { time = 20 });
        }

        if (storedo2.Count < suits.Length)
        {
            storedo2.Add(new GrowData { time = 20 });
        }

        int structurestate = shipctrl.cubes[BLOCKID].state; //0=empty,1=suit1,2=suit2,3=both


        suits[0].SetActive(structurestate == 1 || structurestate == 3);
        suits[1].SetActive(structurestate == 2 || structurestate == 3);

        updatebars(true);

        // Only the server runs the refill loop, and clients receive the results through UPDVAL.
        if (netctrl.isserver)
        {
            gamectrl.delayrun(updateo2, replenishfrequency);
        }
    }

    /// <summary>
    /// Reschedules itself before anything else, so the early returns only skip one tick. The loop
    /// ends only once the block's GameObject is destroyed.
    /// </summary>
    bool updateo2()
    {
        if (gameobject == null)
        {
            return false;
        }

        if (netctrl.isserver)
        {
            gamectrl.delayrun(updateo2, replenishfrequency);
        }

        // Grid 4's stored amount is the ship's oxygen pool. An empty pool, or a 0 power flag at
        // [5, 43], pauses refilling.
        long fullstored = shipctrl.gridid[4].stored;
        if (fullstored < 1)
        {
            return true;
        }

        if (shipctrl.systemstats[5, 43] == 0)
        {
            return true;
        }

        int filter = shipctrl.cubes[BLOCKID].state;

        for (int i = 0; i < 2; i++)
        {
            // Since + binds tighter than &, this tests bit 1 for slot 0 and bit 2 for slot 1.
            if ((filter & i + 1) == i + 1)
            {
                int onsuito2 = storedo2[i].time;

                if (onsuito2 < maxsuito2)
                {
                    // The amount is the smallest of 54, the remaining pool and the suit's
                    // headroom. For example, with a pool of 30 and a suit at 2690 of 2700, it goes
                    // from 30 to 10, leaving 20 in the pool for the next slot.
                    int amount = (fullstored > replenishamount) ? replenishamount : (int)fullstored;
                    if (maxsuito2 - onsuito2 < amount)
                    {
                        amount = maxsuito2 - onsuito2;
                    }

                    fullstored -= amount;
                    shipctrl.refill("add", 4, -amount, false);

                    int newo2 = onsuito2 + amount;
                    Msg_44_Compcmd msgsuitupdo2 = new Msg_44_Compcmd
                    {
                        shipid = shipctrl.shipid,
                        cmd = CMD.UPDVAL,
                        compid = BLOCKID,
                        data1 = newo2,
                        data2 = i
                    };

                    // The update is applied locally through cmd and then sent to clients as the
                    // same UPDVAL command.
                    cmd(CMD.UPDVAL, newo2, i, false);
                    netctrl.sendtoclients(msgsuitupdo2, true);
                }
			}
        }

        return true;
    }

    /// <summary>
    /// For UPDVAL, data1 is the new oxygen and the third argument is the slot index, not a player.
    /// It is applied directly and never relayed.
    /// </summary>
    public bool cmd(CMD cmd, int data1, int _playerid, bool request)
	{
        if (cmd == CMD.UPDVAL)
		{
            if (!validsuit(_playerid))
            {
                return false;
            }

            storedo2[_playerid].time = data1;
            updatebars(false);

            return true;
        }

        // For the suit commands, data1 packs oxygen × 10 + slot; for example, 27001 gives slot 1
        // with 2700 oxygen.
        if ((cmd == CMD.STORESUIT || cmd == CMD.BUILDSUIT || cmd == CMD.TAKESUIT) && !validsuit(data1 % 10))
        {
            return false;
        }

        // Same relay rule as the other blocks: a client sends to the server and returns false, and
        // the server broadcasts and continues.
        if (request && netctrl.cansend)
		{
            Msg_44_Compcmd msg = new Msg_44_Compcmd
			{
                shipid = shipctrl.shipid,
                cmd = cmd,
                compid = BLOCKID,
                data1 = data1,
                data2 = _playerid
			};

            if (netctrl.isserver)
            {
                netctrl.sendtoclients(msg, true);
            }
			else
			{
                netctrl.sendtoserver(msg, true);
                return false;
			}
		}

        if (cmd == CMD.STORESUIT)
        {
            int suitid = data1 % 10;
            int onsuito2 = data1 / 10;

            suits[suitid].SetActive(true);

            int currentstate = shipctrl.cubes[BLOCKID].state;
            // Sets the slot's bit; for example, state 1 with slot 1 stored becomes 1 | 2 = 3.
            shipctrl.cubes[BLOCKID].state = currentstate | suitid + 1;

            // Only the depositing player's own machine strips the suit and empties the worn
            // oxygen.
            if (_playerid == playerid)
            {
                plctrl.setsuit(false, false);
                plctrl.playersuitoxygen = 0;
            }

            storedo2[suitid].time = onsuito2;

            updatebars(true);
        }
        else if (cmd == CMD.BUILDSUIT)
        {
            int suitid = data1 % 10;
            int onsuito2 = data1 / 10;

            suits[suitid].SetActive(true);

            int currentstate = shipctrl.cubes[BLOCKID].state;
            shipctrl.cubes[BLOCKID].state = currentstate | suitid + 1;

            storedo2[suitid].time = onsuito2;

            updatebars(true);
        }
        else if (cmd == CMD.TAKESUIT)
		{
            int suitid = data1 % 10;

            suits[suitid].SetActive(false);

            int currentstate = shipctrl.cubes[BLOCKID].state;
            // Clears the slot's bit without touching the other one; for example, 3 - (3 & 1) = 2.
            // If the bit is not set, nothing is subtracted.
            shipctrl.cubes[BLOCKID].state = currentstate - (currentstate & suitid + 1);

            if (_playerid == playerid)
            {
                plctrl.setsuit(true, false);
                // The taker's worn suit receives the stored oxygen before the slot is emptied.
                plctrl.playersuitoxygen = storedo2[suitid].time;
            }

            storedo2[suitid].time = 0;
        }


        return true;
	}


    /// <summary>
    /// Guards against slot indexes from the network that fall outside both arrays.
    /// </summary>
    private bool validsuit(int suitid)
    {
        return suitid >= 0 && suitid < suits.Length && suitid < storedo2.Count;
    }

    void updatebars(bool instant)
    {
        for (int i = 0; i < 2; i++)
        {
            // Bar height is the fill ratio; for example, 1350 / 2700 gives 0.5. Non-instant
            // updates take 2.97 s, which nearly matches the 3 s refill cycle.
            gamectrl.addcustomanimation(ANIMTYPE.SCALETO, new Vector3(1, (float)(storedo2[i].time) / (float)(maxsuito2), 1), (instant == true) ? 0.05f : ((float)replenishfrequency * 0.99f), bars[i], true);
        }
    }


    public void onDestroy(bool dropitems)
    {
        // Only the server drops items. It spawns one suitmk1 per occupied slot, carrying that
        // slot's oxygen, one unit along the block's up direction.
        if (dropitems && netctrl.isserver)
        {
            int stateorig = shipctrl.cubes[BLOCKID].state;
            Vec3 itempos = gamectrl.getitemlocalpos(shipctrl.shipid, new Vec3(transf.position + transf.up));

            for (int i = 0; i < 2; i++)
            {
                if ((stateorig & i + 1) == i + 1)
                {
                    gamectrl.spawnitem(-1, new Item
                    {
                        type = shipctrl.getDatactrl().itemdata["suitmk1"].index,
                        size = 1,
                        time = storedo2[i].time
                    }, itempos, false, shipctrl.shipid, true);
                }
            }
        }
    }

    public void pressButton(int id, int type, int state, bool request, bool bypass)
    {
        // The dock is driven only through cmd, so a press is just logged.
        Debug.LogWarning("PRESS SHOULD NOT BE ACCESSD " + BLOCKTYPE);
    }
}

/// <summary>
/// Extends the energy console with a mission board that lists the targeted ship's missions offered
/// over comms. misslist, btnselecttemplate and datactrl come from the base class.
/// </summary>
public class COMP_ConsElectronics : COMP_ConsEnergy
{
    TextMesh misstxt;
    List<IntIntIntIntIntString> missbuttons;

    PDA_Control pdactrl;
    CANVAS_Control canvctrl;
    PLAYER_Control plctrl;

    public override void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype)
	{
        base.init(_gameObject, _shipctrl, index, blocktype);
        shipctrl.OnTargetChanged += ontargetchanged;

        pdactrl = shipctrl.getPdactrl();
        canvctrl = shipctrl.getCanvctrl();
        plctrl = shipctrl.getPlctrl();

        if (misslist != null)
		{
            misstxt = misslist.GetComponent<TextMesh>();
		}
	}

    public override void onDestroy(bool dropitems)
	{
        base.onDestroy(dropitems);
        shipctrl.OnTargetChanged -= ontargetchanged;
    }

    /// <summary>
    /// Id 0 and ids above 99 go to the base console. Ids 1 to 98 are mission buttons, matched
    /// against the btnid values recorded by ontargetchanged.
    /// </summary>
    public override void pressButton(int id, int type, int playerid, bool request, bool bypass)
    {
        if (id == 0 || id > 99)
        {
            base.pressButton(id, type, playerid, request, bypass);
        }

        if (id > 0 && id < 99 && missbuttons != null)
		{
            foreach (var t in missbuttons)
			{
                if (t.type == 1 && t.btnid == id) //42-1, mission
                {
                    if (netctrl.isserver)
					{
                        // The server claims the mission directly; a client asks the server with
                        // the same data.
                        getmission(t.id, t.comp, t.identifier, plctrl.playerfaction);
					}
					else
					{
                        netctrl.sendtoserver(new Msg_13_AquireMission(shipctrl.shipid, BLOCKID, t.id, t.comp, plctrl.playerfaction, t.identifier), true);
					}

                    return;
                }
            }
		}
    }

    /// <summary>
    /// Runs on the server. It removes the first entry matching the identifier from the given
    /// block's mission list, clears the ship's templatemiss, creates the mission for the player's
    /// faction at this console's position, refreshes the UI and the NPC, rebuilds the board and
    /// broadcasts the remaining list to clients.
    /// </summary>
    public void getmission(int shipid, int blockid, string missionidentifier, int playerfaction)
	{
		if (!gamectrl.ships.ContainsKey(shipid))
		{
            Debug.LogWarning("Missing ship with id:" + shipid + " for mission spawning.[C5743]");
            return;
		}

        SHIP_Control shipctrlother = gamectrl.ships[shipid];

		if (!shipctrlother.storemiss.ContainsKey(blockid))
		{
            Debug.LogWarning("Missing block with id:" + blockid + " for mission spawning.[C5743]");
            return;
		}

        List<string> missions = shipctrlother.storemiss[blockid];

        bool found = false;
        for (int i = 0; i < missions.Count; i++)
        {
            if (missions[i] == missionidentifier)
            {
                missions.RemoveAt(i);
                shipctrlother.templatemiss = "";
                found = true;
                break;
            }
        }

        // An unknown identifier ends the call before any mission is created, so a mission already
        // claimed by someone else cannot be claimed twice.
        if (!found)
        {
            Debug.LogWarning("Failed to find mission:" + missionidentifier + " for ship:" + shipid + " block:" + blockid + " current:" + string.Join(",", missions));
            return;
        }

        MissionActive mission = gamectrl.generatemission(missionidentifier, -1, playerfaction, blockid, shipid, gamectrl.univ.currentsector, new Vec3(transf.position));
        gamectrl.loadmission(mission);

        pdactrl.updatemission(false);
        canvctrl.updateinventory();
        gamectrl.syncmission(mission);


        shipctrlother.updatenpc(blockid);

        ontargetchanged();

        if (netctrl.cansend)
        {
            netctrl.sendtoclients(new Msg_24_Upshipdinv
            {
                shipid = shipid,
                blockid = blockid,
                domiss = true,
                miss = missions.ToArray()
            }, true);
        }
    }

	/// <summary>
	/// A ship target (targettype 1) that still exists rebuilds the board; anything else clears it
	/// and shows No response. Old buttons are destroyed from the last child backwards, since
	/// destroying children shifts their indexes.
	/// </summary>
	void ontargetchanged()
	{
        if (misslist == null)
		{
            return;
		}

		if (shipctrl.targettype == 1 && shipctrl.targetid > -1 && gamectrl.ships.ContainsKey(shipctrl.targetid))
		{
            SHIP_Control shipctrlother = gamectrl.ships[shipctrl.targetid];

            List<string> vals = new List<string>();

            missbuttons = new List<IntIntIntIntIntString>();

            for (int i = misslist.childCount - 1; i >= 0; i--)
            {
                shipctrl.DestroyWrapper(misslist.GetChild(i).gameObject);
            }

            int totalitembuttons = 0;

            foreach (var t in shipctrlother.storemiss)
            {
                List<string> inventory = t.Value;

                for (int i = 0; i < inventory.Count; i++)
                {
                    string mission = inventory[i];

                    // Caps the board at 12 entries; once full, each remaining inner loop breaks
                    // immediately.
                    if (vals.Count > 11)
                    {
                        break;
                    }

                    Data_Mission missionfull = datactrl.missiondata[mission];
                    // Only missions flagged as available via comms get a button.
                    if (missionfull.getviacomms)
                    {
                        // Falls back to a plain cube when no button template is set.
                        GameObject missionel = (btnselecttemplate != null) ? Object.Instantiate(btnselecttemplate) : GameObject.CreatePrimitive(PrimitiveType.Cube);

                        Transform missiontransf = missionel.transform;
                        missionel.SetActive(true);
                        missiontransf.parent = misslist;

                        missiontransf.localRotation = Quaternion.Euler(0, 180f, 0);
                        // Buttons stack downward 2.53 apart; for example, the third button (n = 2)
                        // sits at y = -1.88 - 5.06 = -6.94.
                        missiontransf.localPosition = new Vector3(-3f, -1.88f + (totalitembuttons) * -2.53f, 0);

                        vals.Add(missionfull.title);
                        // btnid is the 1-based count after adding, which matches the BUTTON-n name
                        // that pressButton looks up.
                        missbuttons.Add(new IntIntIntIntIntString { type = 1, id = shipctrl.targetid, comp = t.Key, identifier = mission, index = i, btnid = vals.Count });

                        missionel.name = "BUTTON-" + vals.Count;
                        missionel.layer = 11;

                        totalitembuttons++;
                    }
                }
            }

            if (vals.Count > 0)
            {
                misstxt.text = string.Join("\n", vals);
            }
            else
            {
                misstxt.text = "No missions";
            }
        }
        else
        {
            missbuttons = new List<IntIntIntIntIntString>();

            for (int i = misslist.childCount - 1; i >= 0; i--)
            {
                shipctrl.DestroyWrapper(misslist.GetChild(i).gameObject);
            }
            misstxt.text = "No response";
        }
    }
}

#endregion
