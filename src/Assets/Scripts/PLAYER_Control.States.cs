using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class PLAYER_Control : MonoBehaviour
{
    //survival rates per second
    private const float FOODRATE = 0.48f;//2600 in 90 min
    private const float WATERRATE = 0.028f;//100 in 60 min
    private const float SLEEPRATE = 0.014f;//100 in 120 min
    private const float TOILETRATE = 0.028f;//100 in 60 min
    private const float MORALERATE = 0.02f;//per need below 20%
    private const float BEDSLEEP = 0.5f;//resting in a bed
    private const float SEATMORALE = 0.02f;//sitting down

    #region inputs
    //fills key from the bindings [set, id] (DATA_Control keeps them: >0 KeyCode, <0 "Axis n", 0 unbound)
    //id: 1-4 move w/s/d/a, 5 crouch, 6 run, 7 up, 8 down, 9 jump, 10/11 roll l/r, 12/13 look v/h, 16 chat,
    //17/18 use/usedown, 19 inventory, 20 reload, 21 mags, 22 aim, 23 menu, 24 interact, 25 torch, 26-34 belt slots,
    //35 belt scroll, 36 pda, 37 map, 38-53 inventory keys, 54-59 ship move w/s/d/a/up/down, 60 boosters,
    //61 mfm/dock, 62 rot/trans, 63/64 roll r/l, 65 yaw, 66 pitch, 67 camera, 68 interact held, 70 fire,
    //71 target, 72 zoom, 73 fore, 74 closest, 75-83 weapons, 84-89 shields, 90 boost reverse, 91 autobrake,
    //92-101 creative, 102/103 action3
    void getinputs()
    {
        if (key == null || bindings == null || datactrl.bindingdefaults == null)
        {
            return;
        }
        bool live = !texting;

        //on foot
        key.movw = live && bind(1);
        key.movs = live && bind(2);
        key.movd = live && bind(3);
        key.mova = live && bind(4);
        float movesens = Mathf.Max(Mathf.Max(bindvalue(1), bindvalue(2)), Mathf.Max(bindvalue(3), bindvalue(4)));
        key.movesensitivity = movesens > 0.01f ? Mathf.Clamp01(movesens) : 1f;
        key.crouch = live && bind(5);
        bool runheld = live && bind(6);
        if (datactrl.appsettings.preferences_shiftrun == 1)
        {
            if (runheld && !_runtoggleflipflop)
            {
                runningtoggle = !runningtoggle;
            }
            _runtoggleflipflop = runheld;
            key.run = runningtoggle;
        }
        else
        {
            key.run = runheld;
        }
        key.movup = live && bind(7);
        key.movdown = live && bind(8);
        key.jump = live && bind(9);
        key.movrotl = live && bind(10);
        key.movrotr = live && bind(11);
        key.lookvert = live ? bindvalue(12) : 0f;
        key.lookhoriz = live ? bindvalue(13) : 0f;
        //the chat closes only with return while typing
        key.chat = live ? bind(16) : (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter));
        key.use = live && bind(17);
        key.usedown = live && bind(18);
        key.inventory = live && bind(19);
        key.reload = live && bind(20);
        key.mags = live && bind(21);
        key.aim = live && bind(22);
        key.menu = bind(23);
        key.interact = live && bind(24);
        key.torch = live && bind(25);
        key.slot1 = live && bind(26);
        key.slot2 = live && bind(27);
        key.slot3 = live && bind(28);
        key.slot4 = live && bind(29);
        key.slot5 = live && bind(30);
        key.slot6 = live && bind(31);
        key.slot7 = live && bind(32);
        key.slot8 = live && bind(33);
        key.slot9 = live && bind(34);
        key.beltscroll = live ? bindvalue(35) : 0f;
        key.pda = live && bind(36);
        key.map = live && bind(37);

        //inventory
        key.invq = live && bind(38);
        key.inve = live && bind(39);
        key.inv3 = live && bind(40);
        key.craftalldown = key.inv3;
        key.inv4 = live && bind(41);
        key.invuse = live && bind(42);
        key.invs6 = live && bind(43);
        key.invs7 = live && bind(44);
        key.invs8 = live && bind(45);
        key.invs9 = live && bind(46);
        key.invd10 = live && bind(47);
        key.invd11 = live && bind(48);
        key.invd10up = bind(49);
        key.invd11up = bind(50);
        key.invd12 = live && bind(51);
        key.aimhold = live && bind(52);
        key.invdel13 = live && bind(53);

        //ship and vehicle
        key.smovw = live && bind(54);
        key.smovs = live && bind(55);
        key.smovd = live && bind(56);
        key.smova = live && bind(57);
        key.smovup = live && bind(58);
        key.smovdown = live && bind(59);
        key.boosters = live && bind(60);
        key.mfmdock = live && bind(61);
        key.toggletransrot = live && bind(62);
        key.rollr = live && bind(63);
        key.rolll = live && bind(64);
        key.yaw = live ? bindvalue(65) : 0f;
        key.pitch = live ? bindvalue(66) : 0f;
        key.togglecamera = live && bind(67);
        //held interact repeats (replenish) after a moment, until released when set to 1e10
        bool interactheld = live && bind(68);
        key.interactheldtime = interactheld ? key.interactheldtime + Time.deltaTime : 0f;
        key.interactheld = interactheld && key.interactheldtime > 0.3f && key.interactheldtime < 1e9f;
        key.fire = live && bind(70);
        key.target = live && bind(71);
        key.zoom = live && bind(72);
        key.togglefore = live && bind(73);
        key.getclosest = live && bind(74);
        key.weap1 = live && bind(75);
        key.weap2 = live && bind(76);
        key.weap3 = live && bind(77);
        key.weap4 = live && bind(78);
        key.weap5 = live && bind(79);
        key.weap6 = live && bind(80);
        key.weap7 = live && bind(81);
        key.weap8 = live && bind(82);
        key.weap9 = live && bind(83);
        key.shfore = live && bind(84);
        key.shaft = live && bind(85);
        key.shstar = live && bind(86);
        key.shport = live && bind(87);
        key.shdorsal = live && bind(88);
        key.shventral = live && bind(89);
        key.boostrev = live && bind(90);
        key.toggleautobrake = live && bind(91);

        //creative
        key.d1 = live && bind(92);
        key.d2 = live && bind(93);
        key.d3 = live && bind(94);
        key.d4 = live && bind(95);
        key.d5 = live && bind(96);
        key.d6 = live && bind(97);
        key.d7 = live && bind(98);
        key.d8 = live && bind(99);
        key.d9 = bind(100);
        key.d10 = live && bind(101);

        key.action3down = live && bind(102);
        key.action3 = live && bind(103);
    }

    //analog value of a binding: keys give 1, axes their value (times inverted)
    float bindvalue(int id)
    {
        int inverted = datactrl.bindingdefaults[id].inverted;
        float value = 0f;
        for (int set = 0; set < 3; set++)
        {
            int b = bindings[set, id];
            if (b > 0)
            {
                if (Input.GetKey((KeyCode)b) && Mathf.Abs(value) < 1f)
                {
                    value = 1f;
                }
            }
            else if (b < 0)
            {
                float a = Input.GetAxis("Axis " + (-b - 1)) * inverted;
                if (Mathf.Abs(a) > Mathf.Abs(value))
                {
                    value = a;
                }
            }
        }
        return value;
    }

    //state of a binding: isdown 0 held, 1 pressed this frame, 2 released this frame (axes use tempbindings for the last state)
    bool bind(int id)
    {
        DATA_Control.BindDefault def = datactrl.bindingdefaults[id];
        bool keyon = false;
        bool axison = false;
        bool hasaxis = false;
        for (int set = 0; set < 3; set++)
        {
            int b = bindings[set, id];
            if (b > 0)
            {
                KeyCode kc = (KeyCode)b;
                keyon |= def.isdown == 1 ? Input.GetKeyDown(kc) : def.isdown == 2 ? Input.GetKeyUp(kc) : Input.GetKey(kc);
            }
            else if (b < 0)
            {
                hasaxis = true;
                axison |= Input.GetAxis("Axis " + (-b - 1)) * def.inverted > 0.3f;
            }
        }
        if (!hasaxis || def.isdown == 0)
        {
            return keyon || axison;
        }
        bool was = tempbindings[id] == 1;
        tempbindings[id] = axison ? 1 : 0;
        return keyon || (def.isdown == 1 ? axison && !was : !axison && was);
    }

    //the cursor is free while a menu, the chat or an inventory is open
    public void mouselockcheck()
    {
        bool locked = netctrl.gamestage >= GameStage.Sandbox && !gamepause && !texting && !interact.isinteracting
            && !refs.menu.logpanel.activeSelf && !refs.ui.startupoverlay.activeSelf
            && Application.platform != RuntimePlatform.Android;
        cursorlocked = locked;
        Cursor.lockState = locked ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !locked;
    }
    #endregion

    #region chat
    //chat line: "/dedi" to the server, "/" commands, else text to everyone
    public void onChatEntered(string text)
    {
        if (text == null)
        {
            return;
        }
        text = text.Trim();
        if (text.Length == 0)
        {
            return;
        }
        chattimer = 15;
        if (text.StartsWith("/dedi"))
        {
            if (netctrl.isserver)
            {
                printinchat(rundedicommand(text));
            }
            else if (netctrl.cansend)
            {
                netctrl.sendtoserver(new Msg_18_Dedicmd { text = text }, true);
            }
            return;
        }
        if (text.StartsWith("/"))
        {
            runcommand(text);
            return;
        }
        string line = datactrl.playerinfo.name + ": " + text;
        printinchat(line);
        if (netctrl.cansend)
        {
            Msg_10_Chat msg = new Msg_10_Chat { text = line, sender = datactrl.playerinfo.name };
            if (netctrl.isserver)
            {
                netctrl.sendtoclients(msg);
            }
            else
            {
                netctrl.sendtoserver(msg);
            }
        }
    }

    //voice commands (list in /voicecommands), acted on the ship the player is in
    public void onvoicerecognized(string text)
    {
        if (voicecmdlist == null)
        {
            voicecmdlist = new string[] { "red alert", "yellow alert", "no alert", "silence allarm", "fire boosters", "stop boosters",
                "forward mode", "reverse mode", "vertical mode", "fire gattlings", "fire rockets", "fire railguns", "fire cannons",
                "enable sensors", "disable sensors", "teleport ship", "teleport station", "teleport hostile", "teleport wreckage",
                "power up engines", "power up reactor", "power up weapons", "computer initiate selfdestruct sequence",
                "authorization delta nine", "cancel selfdestruct", "target hostile", "target friendly", "target neutral",
                "shields up", "shields down" };
        }
        text = text.ToLower().Trim();
        if (Array.IndexOf(voicecmdlist, text) < 0)
        {
            popuptext("Unknown voice command: " + text);
            return;
        }
        if (dockedidship < 0 || !gamectrl.ships.ContainsKey(dockedidship))
        {
            popuptext("Must be in a ship.");
            return;
        }
        SHIP_Control ship = gamectrl.ships[dockedidship];
        if (ship.shipfaction != playerfaction)
        {
            popuptext("Access denied.");
            return;
        }
        int voice = text == "shields up" ? 1 : text == "shields down" ? 2 : text == "fire boosters" ? 3 : text == "stop boosters" ? 4
            : text == "forward mode" ? 5 : text == "reverse mode" ? 6 : text == "vertical mode" ? 7 : text == "fire gattlings" ? 8
            : text == "fire rockets" ? 9 : text == "fire railguns" ? 10 : text == "fire cannons" ? 11 : text == "power up weapons" ? 12
            : text == "enable sensors" ? 13 : text == "disable sensors" ? 14 : -1;
        if (voice > 0)
        {
            ship.networkcommand("voice", voice, "", true);
        }
        else if (text == "red alert" || text == "yellow alert" || text == "no alert")
        {
            ship.networkcommand("setalarm", text == "red alert" ? 4 : text == "yellow alert" ? 3 : 2, "", true);
        }
        else if (text == "silence allarm")
        {
            ship.networkcommand("silencealarm", 0, "", true);
        }
        else if (text == "target hostile")
        {
            ship.cockpitcontrol(42);
        }
        else if (text == "computer initiate selfdestruct sequence")
        {
            selfdestructvoice = Time.time;
            cancelselfdestruct = false;
            popuptext("<color=red>Selfdestruct</color> requires authorization.");
            return;
        }
        else if (text == "authorization delta nine")
        {
            if (selfdestructvoice <= 0f || Time.time - selfdestructvoice > 30f)
            {
                popuptext("No sequence to authorize.");
                return;
            }
            selfdestructvoice = 0f;
            StartCoroutine(_selfdestruct(ship.shipid));
            return;
        }
        else if (text == "cancel selfdestruct")
        {
            cancelselfdestruct = true;
            selfdestructvoice = 0f;
            popuptext("Selfdestruct canceled.");
            return;
        }
        else
        {
            popuptext("Unable to comply.");
            return;
        }
        gamectrl.audiomanager("select");
    }

    IEnumerator _selfdestruct(int shipid)
    {
        for (int i = 10; i > 0; i--)
        {
            if (cancelselfdestruct)
            {
                yield break;
            }
            popuptitle("<color=red>Selfdestruct in " + i + "</color>");
            yield return new WaitForSeconds(1f);
        }
        if (!cancelselfdestruct && gamectrl.ships.ContainsKey(shipid))
        {
            gamectrl.ships[shipid].networkcommand("voice", 15, "", true);
        }
    }
    #endregion

    #region survival
    //survival stats over time: needs drop, seats and beds restore, lack of oxygen, food or water hurts
    void playerstatus()
    {
        float dt = Time.deltaTime;
        if (dt <= 0f)
        {
            return;
        }
        string cause = null;
        playerfood -= FOODRATE * dt;
        playerwater -= WATERRATE * dt;
        playertoilet -= TOILETRATE * dt;
        playersleep += (seatsleep > 0f ? seatsleep : -SLEEPRATE) * dt;

        int unmet = (playerfood < 520f ? 1 : 0) + (playerwater < 20f ? 1 : 0) + (playersleep < 20f ? 1 : 0) + (playertoilet < 20f ? 1 : 0);
        playermorale += (seatmorale - unmet * MORALERATE) * dt;

        //oxygen: the suit is used where the air is not breathable
        bool breathable = playershipoxygen >= maxsuito2 * 0.5f;
        if (suiton && !breathable)
        {
            playersuitoxygen -= dt;
        }
        float o2 = suiton ? playersuitoxygen : playershipoxygen;

        //damage, not in creative flight nor in the first seconds of the game
        if (magboots != 9 && Time.realtimeSinceStartup - startgamestamp > 5f)
        {
            if (o2 < maxsuito2 / 10f)
            {
                playerhealth -= (o2 > 10f ? 2f : 10f) * dt;
                cause = "suffocation";
            }
            if (playerfood <= 0f)
            {
                playerhealth -= 0.2f * dt;
                cause = cause ?? "starvation";
            }
            if (playerwater <= 0f)
            {
                playerhealth -= 0.3f * dt;
                cause = cause ?? "dehydration";
            }
        }

        playerhealth = Mathf.Clamp(playerhealth, -1f, 100f);
        playerfood = Mathf.Clamp(playerfood, 0f, 2600f);
        playerwater = Mathf.Clamp(playerwater, 0f, 100f);
        playersleep = Mathf.Clamp(playersleep, 0f, 100f);
        playertoilet = Mathf.Clamp(playertoilet, 0f, 100f);
        playermorale = Mathf.Clamp(playermorale, 0f, 100f);
        playersuitoxygen = Mathf.Clamp(playersuitoxygen, 0f, maxsuito2);

        //sync the rounded stats to the server when they change
        int h = Mathf.RoundToInt(playerhealth), f = Mathf.RoundToInt(playerfood), w = Mathf.RoundToInt(playerwater),
            s = Mathf.RoundToInt(playersleep), t = Mathf.RoundToInt(playertoilet), m = Mathf.RoundToInt(playermorale),
            o = Mathf.RoundToInt(playersuitoxygen);
        if (h != lastplayerhealth || f != lastplayerfood || w != lastplayerwater || s != lastplayersleep || t != lastplayertoilet
            || m != lastplayermorale || o != lastplayersuitoxygen)
        {
            lastplayerhealth = h;
            lastplayerfood = f;
            lastplayerwater = w;
            lastplayersleep = s;
            lastplayertoilet = t;
            lastplayermorale = m;
            lastplayersuitoxygen = o;
            networkcomands("updstats");
        }

        if (playerhealth <= 0f)
        {
            killplayer(cause ?? "injuries");
        }
    }

    public void takedamage(int dmg)
    {
        if (magboots == 9 || dmg == 0)
        {
            return;
        }
        playerhealth -= dmg;
        animhelmetx += UnityEngine.Random.Range(-dmg, dmg);
        animhelmety += UnityEngine.Random.Range(-dmg, dmg);
        if (playerhealth <= 0f)
        {
            killplayer("shot");
        }
    }

    //death: tell everyone, respawn at the closest ship of the faction (or a planet) with the stats restored
    public void killplayer(string reason)
    {
        if (magboots == 9)
        {
            playerhealth = Mathf.Max(playerhealth, 1f);
            return;
        }
        if (magboots == 5 || magboots == 6)
        {
            setmagboots(20);
        }
        else if (magboots == 10)
        {
            setmagboots(22);
        }
        if (interact.isinteracting)
        {
            selectlastraw = null;
            keyupdate("stopgui");
        }
        popuptitle("<color=red>You died</color> (" + reason + ")");
        string line = datactrl.playerinfo.name + " died (" + reason + ").";
        printinchat(line);
        if (netctrl.cansend)
        {
            Msg_10_Chat msg = new Msg_10_Chat { text = line, sender = datactrl.playerinfo.name };
            if (netctrl.isserver)
            {
                netctrl.sendtoclients(msg);
            }
            else
            {
                netctrl.sendtoserver(msg);
            }
        }

        Vector3 spawn = transf.position;
        bool found = false;
        float distmin = float.MaxValue;
        foreach (SHIP_Control ship in gamectrl.ships.Values)
        {
            if (ship.shipfaction == playerfaction)
            {
                float dist = (ship.transf.position - transf.position).sqrMagnitude;
                if (dist < distmin)
                {
                    distmin = dist;
                    spawn = ship.getplspawnpos().getVector3();
                    found = true;
                }
            }
        }
        if (!found)
        {
            foreach (PLANET_Control planet in gamectrl.planets.Values)
            {
                var list = planet.getspawnpoints(1);
                if (list.Count > 0)
                {
                    spawn = list[0];
                    break;
                }
            }
        }
        transf.position = spawn;
        gamectrl.grandparentcontrol();
        transf.position = spawn;
        if (localrb != null)
        {
            localrb.linearVelocity = Vector3.zero;
            localrb.angularVelocity = Vector3.zero;
        }
        searchforparent();

        playerhealth = 100f;
        playerfood = Mathf.Max(playerfood, 1300f);
        playerwater = Mathf.Max(playerwater, 50f);
        playersleep = Mathf.Max(playersleep, 50f);
        playertoilet = Mathf.Max(playertoilet, 50f);
        playermorale = Mathf.Max(playermorale, 50f);
        if (suiton)
        {
            playersuitoxygen = maxsuito2;
        }
        startgamestamp = Time.realtimeSinceStartup;
        setmagboots(2);
        networkcomands("updstats");
    }
    #endregion

    #region states
    //0 spacewalk, 1 magnetic walk, 2 magnetic boots floating, 3 magnetic flight, 4 ladder, 5 seat, 6 cockpit,
    //8 planet gravity, 9 creative flight, 10 rover seat; 20 leave seat/cockpit, 21 leave cockpit to seat,
    //22 leave rover, 30 leave creative flight
    public void setmagboots(int type)
    {
        int last = magboots;
        if (type == 21)
        {
            if (last == 6)
            {
                _stopdrive();
                magboots = 5;
                _setpose();
                updateequippeditem(false);
                canvctrl.targettingset("check");
                networkcomands("updmags");
                gamectrl.checkmission("magboots", magboots, 0, "", new Vec3(transf.position));
            }
            return;
        }
        if (type == 20)
        {
            type = 1;
        }
        else if (type == 22 || type == 30)
        {
            type = 2;
        }
        if (type == 6 && last != 5 && last != 6)
        {
            return;
        }
        if (last == 6 && type != 6)
        {
            _stopdrive();
        }
        if ((last == 5 || last == 6) && type != 5 && type != 6)
        {
            _leaveseat();
        }
        if (last == 10 && type != 10)
        {
            _leaverover();
        }
        if (type == 5 && last != 5 && last != 6 && !_enterseat())
        {
            return;
        }
        if (type == 6 && last != 6 && !_startdrive())
        {
            return;
        }
        if (type == 10 && last != 10 && !_enterrover())
        {
            return;
        }

        magboots = type;
        _setrigidbody(type);
        _setpose();
        if (last != type && (last == 6 || type == 6))
        {
            updateequippeditem(false);
            canvctrl.targettingset("check");
        }
        if (type == 1 && (last == 0 || last == 3 || last == 9))
        {
            rotatetoid();
        }
        if (type == 0 && last != 0 && last != 3 && transf != null)
        {
            //spacewalk turns the whole body, it takes the head's pitch
            transf.rotation = refs.pl.head.rotation;
            refs.pl.head.localRotation = Quaternion.identity;
        }
        networkcomands("updmags");
        gamectrl.checkmission("magboots", magboots, 0, "", new Vec3(transf.position));
    }

    bool _enterseat()
    {
        if (!gamectrl.ships.ContainsKey(interact.entityid))
        {
            return false;
        }
        SHIP_Control ship = gamectrl.ships[interact.entityid];
        seatshipid = ship.shipid;
        seatblockid = interact.blockid;
        seatblocktype = interact.blocktype;
        seatscript = null;
        ship.scripts[seatblocktype].TryGetValue(seatblockid, out seatscript);
        Data_Block block = datactrl.blockiddata[seatblocktype];
        seatblackscreen = block.crosshair != null && block.crosshair.Contains("c_sleep");
        seatsleep = seatblackscreen ? BEDSLEEP : 0f;
        seatmorale = SEATMORALE;
        lastplseatpos = transf.localPosition;
        lastplseatrot = transf.localEulerAngles;
        _setrigidbody(5);
        //the seat places the player (cockpits), else sit on the seat's subcomp
        if (seatscript == null || !seatscript.cmd(CMD.MOBILESEAT, 0, 1, true))
        {
            Transform seat = ship.cubes[seatblockid].cube.transform;
            foreach (Transform child in seat)
            {
                if (child.gameObject.name.StartsWith("SUBCOMP-100"))
                {
                    seat = child;
                    break;
                }
            }
            transf.position = seat.position;
            transf.rotation = seat.rotation;
        }
        refs.pl.head.localRotation = Quaternion.identity;
        gamectrl.audiomanager("select");
        return true;
    }

    void _leaveseat()
    {
        transf.localPosition = lastplseatpos;
        transf.localEulerAngles = lastplseatrot;
        refs.pl.head.localRotation = Quaternion.identity;
        seatscript = null;
        seatblocktype = 0;
        seatblockid = -1;
        seatshipid = -1;
        seatsleep = 0f;
        seatmorale = 0f;
        seatblackscreen = false;
    }

    bool _startdrive()
    {
        if (seatscript == null || !gamectrl.ships.ContainsKey(seatshipid))
        {
            return false;
        }
        if (seatscript is COMP_Cockpit_Legacy)
        {
            drivecockpit_old = (COMP_Cockpit_Legacy)seatscript;
        }
        else
        {
            drivecockpit = seatscript;
        }
        drivecockpit_ship = gamectrl.ships[seatshipid];
        drivelocked = false;
        stampstarteddriving = Utils.now;
        if (drivecockpit != null)
        {
            drivecockpit.cmd(CMD.STARTDRIVE, 0, 0, true);
        }
        targetfov = 80;
        RenderSettings.ambientIntensity = datactrl.appsettings.d7 * 0.01f;
        showdriveui = true;
        return true;
    }

    void _stopdrive()
    {
        int shipid = drivecockpit_ship != null ? drivecockpit_ship.shipid : seatshipid;
        if (drivelocked)
        {
            drivelocked = false;
            gamectrl.lockedblocks.Remove("drive-" + shipid);
            if (netctrl.cansend)
            {
                Msg_39_LockEntity msg = new Msg_39_LockEntity { lockstring = "drive" + shipid, lockvalue = datactrl.playerinfo.name, islock = false };
                if (netctrl.isserver)
                {
                    netctrl.sendtoclients(msg, true);
                }
                else
                {
                    netctrl.sendtoserver(msg, true);
                }
            }
        }
        if (drivecockpit != null && !drivecockpit.Equals(null))
        {
            drivecockpit.cmd(CMD.STOPDRIVE, 0, 0, true);
        }
        drivecockpit = null;
        drivecockpit_old = null;
        drivecockpit_ship = null;
        refs.pl.head.localPosition = new Vector3(0, 1.2f, 0.043f);
        refs.pl.head.localRotation = Quaternion.identity;
        targetfov = 60 + datactrl.appsettings.p1 * 10;
        RenderSettings.ambientIntensity = datactrl.appsettings.d6 * 0.01f;
    }

    //seatblocktype is the rover seat (1 two way, 2 four way, 3 turret, 4 bed), set by the caller
    bool _enterrover()
    {
        IVehicle v = select != null ? select.GetComponent<IVehicle>() : null;
        if (v == null && gamectrl.vehicles.ContainsKey(interact.entityid))
        {
            v = gamectrl.vehicles[interact.entityid];
        }
        if (v == null)
        {
            seatblocktype = 0;
            return false;
        }
        if (!v.canseat(seatblocktype))
        {
            popuptext("Seat is taken.");
            seatblocktype = 0;
            return false;
        }
        drivevehicle = v;
        lastplseatpos = v.transf.InverseTransformPoint(transf.position);
        v.componentsend(1, seatblocktype, 0, datactrl.playerinfo.playerid, true);
        seatblackscreen = seatblocktype == 4;
        seatsleep = seatblackscreen ? BEDSLEEP : 0f;
        seatmorale = SEATMORALE;
        _setrigidbody(10);
        return true;
    }

    void _leaverover()
    {
        if (drivevehicle != null && !drivevehicle.Equals(null))
        {
            drivevehicle.componentsend(14, seatblocktype, 0, 0, true);
            transf.position = drivevehicle.transf.TransformPoint(lastplseatpos);
            transf.rotation = drivevehicle.transf.rotation;
        }
        drivevehicle = null;
        seatblocktype = 0;
        seatsleep = 0f;
        seatmorale = 0f;
        seatblackscreen = false;
        refs.pl.head.localRotation = Quaternion.identity;
        searchforparent();
    }

    void _setrigidbody(int type)
    {
        if (localrb == null)
        {
            return;
        }
        bool placed = type == 5 || type == 6 || type == 9 || type == 10;
        bool freerot = type == 0 || type == 3;
        if (placed || !freerot)
        {
            localrb.angularVelocity = Vector3.zero;
        }
        if (placed)
        {
            localrb.linearVelocity = Vector3.zero;
        }
        localrb.isKinematic = placed;
        localrb.angularDamping = freerot ? 2f : 10f;
        localrb.linearDamping = type == 0 || type == 2 || type == 3 ? 0.5f : type == 4 ? 10f : 4f;
    }

    //the pose other players see (Msg_9)
    void _setpose()
    {
        if (magboots == 5 || magboots == 6 || magboots == 10)
        {
            poseformp = seatblackscreen ? POSE.SLEEP : POSE.SEAT;
        }
        else if (magboots == 1 || magboots == 4 || magboots == 8)
        {
            poseformp = iscrouching ? POSE.CROUCH : POSE.STAND;
        }
        else
        {
            poseformp = POSE.FLOAT;
        }
    }

    public void crouch(bool on)
    {
        if (transf == null)
        {
            iscrouching = false;
            return;
        }
        if (on && (magboots == 5 || magboots == 6 || magboots == 10))
        {
            return;
        }
        if (!on && iscrouching && Physics.CheckSphere(transf.TransformPoint(new Vector3(0, 1.1f, 0.04f)), 0.2f, layercrouch))
        {
            popuptext("Not enough room to stand up.");
            return;
        }
        iscrouching = on;
        CapsuleCollider col = transf.GetComponent<CapsuleCollider>();
        if (col != null)
        {
            col.center = on ? new Vector3(0, 0.07f, 0.04f) : new Vector3(0, 0.42f, 0.04f);
            col.height = on ? 0.95f : 1.8f;
        }
        Vector3 head = refs.pl.head.localPosition;
        refs.pl.head.localPosition = new Vector3(head.x, on ? 0.45f : 1.2f, head.z);
        _setpose();
        networkcomands("updmags");
    }

    //suit on: the suit inventory opens; off: its items go to the backpack and belt
    public void setsuit(bool on, bool instant)
    {
        suiton = on;
        refs.pl.helmet.gameObject.SetActive(on);
        if (!instant && inv != null)
        {
            if (on)
            {
                if (inv[3] == null || inv[3].Length == 0)
                {
                    inv[3] = new Item[suitinvsize + 1];
                    for (int i = 0; i < inv[3].Length; i++)
                    {
                        inv[3][i] = new Item();
                    }
                }
            }
            else if (inv[3] != null && inv[3].Length > 0)
            {
                Item[] suitinv = inv[3];
                inv[3] = new Item[0];
                for (int i = 1; i < suitinv.Length; i++)
                {
                    if (suitinv[i].type > 0)
                    {
                        giveitem(suitinv[i], false, false);
                    }
                }
            }
            countitems();
            canvctrl.updateinventory();
            updateequippeditem(false, false);
            networkcomands("updinv");
            gamectrl.audiomanager("zipperopen");
        }
        networkcomands("updsuit");
        gamectrl.checkmission("spacesuit", on ? 1 : 0, 0, "", new Vec3(transf.position));
    }

    public void setflashlight(bool on)
    {
        flashlighton = on;
        Light light = refs.pl.head.GetComponentInChildren<Light>();
        if (light != null)
        {
            light.enabled = on;
        }
        networkcomands("updlight");
        gamectrl.checkmission("flashlight", on ? 1 : 0, 0, "", new Vec3(transf.position));
    }

    //turns the player to stand on the ship or vehicle found under or around it
    void rotatetoid()
    {
        if (selectrotateto == null || transf == null)
        {
            return;
        }
        Transform target = selectrotateto.transform;
        transf.rotation = Quaternion.FromToRotation(transf.up, target.up) * transf.rotation;
    }

    //the crafting area the player stands in lists the crafters around it
    void checkcraftingarea()
    {
        List<string> found = null;
        if (dockedidship > -1 && gamectrl.ships.ContainsKey(dockedidship))
        {
            SHIP_Control ship = gamectrl.ships[dockedidship];
            for (int i = 0; i < ship.scripts.Length && found == null; i++)
            {
                foreach (IComp comp in ship.scripts[i].Values)
                {
                    if (comp is COMP_CraftingArea && comp.cmd(CMD.AMIINSIDESETCRAFTERS, 0, 0, false))
                    {
                        found = craftersinrange;
                        break;
                    }
                }
            }
        }
        List<string> crafters = found == null ? new List<string>() : new List<string>(found);
        //the crafter the player is using
        if (interact.isinteracting && interact.activecraft && interact.entitytype == 1 && datactrl.blockiddata.ContainsKey(interact.blocktype))
        {
            string identifier = datactrl.blockiddata[interact.blocktype].identifier;
            if (!crafters.Contains(identifier))
            {
                crafters.Add(identifier);
            }
        }
        craftersinrange = crafters;
        string[] cache = crafters.ToArray();
        bool changed = craftersinrangecache == null || craftersinrangecache.Length != cache.Length;
        for (int i = 0; !changed && i < cache.Length; i++)
        {
            changed = craftersinrangecache[i] != cache[i];
        }
        craftersinrangecache = cache;
        if (changed && interact.isinteracting)
        {
            canvctrl.updateinventory();
        }
    }
    #endregion

    #region animation
    //right hand states (R-Equipitem, R-Zoomweapon, R-Zoompda), other actions are triggers
    public void animator(string type)
    {
        Animator anim = refs.pl.anim;
        if (type == "equip")
        {
            astateequip = true;
            anim.SetBool("R-Equipitem", true);
        }
        else if (type == "unequip")
        {
            if (astatezoom)
            {
                animator("unzoom");
            }
            astateequip = false;
            anim.SetBool("R-Equipitem", false);
        }
        else if (type == "togglezoom")
        {
            animator(astatezoom ? "unzoom" : "zoom");
        }
        else if (type == "zoom")
        {
            astatezoom = true;
            anim.SetBool("R-Zoomweapon", true);
        }
        else if (type == "unzoom")
        {
            astatezoom = false;
            anim.SetBool("R-Zoomweapon", false);
            if (magboots != 6 && magboots != 11)
            {
                targetfov = 60 + datactrl.appsettings.p1 * 10;
            }
        }
        else if (type == "pda")
        {
            astatepda = true;
            anim.SetBool("R-Zoompda", true);
        }
        else if (type == "unpda")
        {
            astatepda = false;
            anim.SetBool("R-Zoompda", false);
        }
        else
        {
            anim.SetTrigger("R-" + type);
        }
    }

    //per frame: legs idle when not walking, camera shake
    void animonupdate()
    {
        int legs = !astatewalk ? 0 : astaterun ? 2 : 1;
        if (legs != _legsanimstate)
        {
            if (legs == 0)
            {
                refs.pl.anim.ResetTrigger("P-Walk");
                refs.pl.anim.ResetTrigger("P-Run");
            }
            _legsanimstate = legs;
        }
        astateiszoomlow = currentfov < 40;
        if (camshacke)
        {
            animhelmetx += UnityEngine.Random.Range(-4f, 4f);
            animhelmety += UnityEngine.Random.Range(-4f, 4f);
        }
    }

    //the lift moved the player
    public void elevatorshacke()
    {
        if (!camshacke)
        {
            StartCoroutine(_elevatorshacke());
        }
    }

    IEnumerator _elevatorshacke()
    {
        camshacke = true;
        yield return new WaitForSeconds(0.5f);
        camshacke = false;
    }

    //speed of the player's frame (ship, docked vehicle or itself) and the dust around it
    void spacedustupdate()
    {
        if (transf == null || spacedustparticle == null)
        {
            return;
        }
        Vector3 velo = localrb != null ? localrb.linearVelocity : Vector3.zero;
        if (dockedidship > -1 && gamectrl.ships.ContainsKey(dockedidship))
        {
            velo = gamectrl.ships[dockedidship].rb.linearVelocity;
        }
        else if (dockedidvehicle > -1 && gamectrl.vehicles.ContainsKey(dockedidvehicle))
        {
            int dockedid = gamectrl.vehicles[dockedidvehicle].dockedid;
            if (dockedid > -1 && gamectrl.ships.ContainsKey(dockedid))
            {
                velo = gamectrl.ships[dockedid].rb.linearVelocity;
            }
        }
        globalspeed2 = velo.sqrMagnitude;

        bool inspace = !inatmosphere;
        _setactive(refs.pl.spacedust.gameObject, inspace);
        _setactive(refs.pl.velocitydust.gameObject, inspace && globalspeed2 > 400f);
        _setactive(refs.pl.atmoparticles.gameObject, inatmospherewithdrag && globalspeed2 > 100f);
        if (!inspace || Time.frameCount % 10 != 0)
        {
            return;
        }
        //dust left behind comes back ahead
        Vector3 center = transf.position;
        Vector3 ahead = globalspeed2 > 1f ? velo.normalized * 100f : Vector3.zero;
        bool changed = false;
        for (int i = 0; i < spacedustparticle.Length; i++)
        {
            if ((spacedustparticle[i].position - center).sqrMagnitude > 350f * 350f)
            {
                int p1 = UnityEngine.Random.Range(1, 3) == 2 ? 1 : -1;
                int p2 = UnityEngine.Random.Range(1, 3) == 2 ? 1 : -1;
                int p3 = UnityEngine.Random.Range(1, 3) == 2 ? 1 : -1;
                Vector3 offset = new Vector3(UnityEngine.Random.Range(30f, 200f) * p1, UnityEngine.Random.Range(30f, 200f) * p2, UnityEngine.Random.Range(30f, 200f) * p3);
                spacedustparticle[i].position = center + ahead + offset;
                changed = true;
            }
        }
        if (changed)
        {
            refs.pl.spacedust.SetParticles(spacedustparticle, spacedustparticle.Length);
        }
    }

    void _setactive(GameObject go, bool active)
    {
        if (go.activeSelf != active)
        {
            go.SetActive(active);
        }
    }
    #endregion

    #region items
    //ship cargo fetch done (server direct, clients by Msg_56): action "fetch", "equip", "equipbuild;x;y;z", "craft;count;recipe"
    public void onItemFetchedResult(Item[] items, bool result, string action)
    {
        if (!result || items == null)
        {
            popuptext("Not enough items.");
            return;
        }
        string[] act = action.Split(';');
        if (act[0] == "craft" && act.Length > 2)
        {
            craftrecipe(act[2], int.Parse(act[1]), items);
            return;
        }
        int fetchedtype = 0;
        int fetchedcount = 0;
        bool onetype = true;
        foreach (Item i in items)
        {
            if (i == null || i.type <= 0 || i.size <= 0)
            {
                continue;
            }
            onetype &= fetchedtype == 0 || fetchedtype == i.type;
            fetchedtype = i.type;
            fetchedcount += i.size;
            giveitem(i, false, false);
        }
        countitems();
        if (act[0] == "equip" && fetchedtype > 0)
        {
            searchitemandequip(fetchedtype, false, false);
        }
        else if (act[0] == "equipbuild" && fetchedtype > 0 && act.Length > 3)
        {
            StartCoroutine(_reequipafterbuild(fetchedtype, int.Parse(act[1]), int.Parse(act[2]), int.Parse(act[3]), true));
        }
        else if (fetchedcount > 0)
        {
            popuptext("<color=orange>Fetched</color> " + fetchedcount + " " + (onetype ? datactrl.itemiddata[fetchedtype].name + (fetchedcount > 1 ? "(s)" : "") : "items") + ".");
        }
        gamectrl.audiomanager("select");
        networkcomands("updinv");
        canvctrl.updateinventory();
        updateequippeditem(false, false);
    }

    //F6: the ship the player is in, saved as a new design in Ships/
    void saveship()
    {
        if (dockedidship < 0 || !gamectrl.ships.ContainsKey(dockedidship))
        {
            popuptext("Must be in a ship to save it.");
            return;
        }
        Data_Shipclass ship = gamectrl.ships[dockedidship].saveship(true, false);
        string filename = datactrl.getshipfilename();
        ship.shipclass = filename;
        ship._filename = filename + ".json";
        ship.isexternalfile = true;
        datactrl.writeshipfile(ship._filename, JsonUtility.ToJson(ship));
        if (!datactrl.designdata.ContainsKey(ship.shipclass))
        {
            datactrl.designdata.Add(ship.shipclass, ship);
            datactrl.appendshiptoshiptocreativelist(ship);
        }
        popuptext("Ship saved as Ships/" + ship._filename);
    }

    //creative menu: spawn a ship design in front of the player
    public void creativeships(string shipname)
    {
        runcommand("/spawnship " + shipname);
    }

    //creative menu: "rover", "fighter", "escape pod"
    public void creativevehicle(string type)
    {
        int vehicletype = type == "rover" ? 1 : type == "fighter" ? 2 : type == "escape pod" ? 3 : -1;
        if (vehicletype < 0)
        {
            Debug.LogWarning("Unknown vehicle type:" + type);
            return;
        }
        Transform head = refs.pl.head;
        gamectrl.spawnvehicle(vehicletype, playerfaction, new Vec3(head.position + head.forward * 5), new Vec3(transf.eulerAngles), true);
        popuptext("Spawned " + type + ".");
    }
    #endregion
}
