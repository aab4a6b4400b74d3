/*
 * Handles ship commands that travel over the network, plus airtightness checks, position sync,
 * planned-design parsing and block spawning. networkcommand is the hub. On the server it runs a
 * command and, for most commands, rebroadcasts it to clients as a Msg_30_Shipcmd. On a client it
 * either forwards the command to the server or, when request is false, applies it locally. The
 * private _net_* helpers do the work, mostly by calling the console* and c_ele toggles only when
 * the matching systemstats entry is not already in the wanted state. networkupdate is polled for a
 * movement message, and checkairtight compares block positions against the hull interior through
 * isposinside.
 */
using System;
using UnityEngine;

public partial class SHIP_Control : MonoBehaviour {

    /// <summary>
    /// Stores the raw string, then rebuilds planneddesignvolume from it. The first '|' field is the
    /// base y, and each later field is one deck of comma-separated quadruples x,z,lx,lz. For
    /// example, "2|0,0,3,4" with deckheighttosave = 3 gives one volume at x=0, y=2, z=0 with size
    /// 3,3,4.
    /// </summary>
    public void setplanneddesign(string newdesign) {
        planneddesign = newdesign;
        // planneddesign keeps the new string even when it is rejected here, while the volume list
        // is emptied.
        if (newdesign == null || newdesign.Length < 2 || !newdesign.Contains("|") || !newdesign.Contains(",")) { planneddesignvolume.Clear(); return; }
        string[] s0 = newdesign.Split('|');
        if (s0.Length < 2) { planneddesignvolume.Clear(); return; }
        // If parsing throws, the error is logged and any volumes added before the bad field stay
        // in the list.
        planneddesignvolume.Clear();
        try {
            int basey = int.Parse(s0[0]);
            for (int l=1; l<s0.Length; l++) {
                string[] s1 = s0[l].Split(',');
                // j < Length-3 ensures four fields remain, so a trailing group of fewer than four
                // values, or an empty deck, is skipped.
                for (int j=0; j<s1.Length-3; j+=4) {
                    // Decks stack upward. Deck l starts at basey + (l-1)*deckheighttosave, so the
                    // second deck field in the example above would start at y = 5.
                    planneddesignvolume.Add(new Vector6Int{x = int.Parse(s1[j]), y = basey+(l-1)*deckheighttosave, z = int.Parse(s1[j+1]), lx = int.Parse(s1[j+2]), ly = deckheighttosave, lz = int.Parse(s1[j+3])});
                }
            }
        } catch(Exception e) { Debug.LogError(e); }
    }

    /// <summary>
    /// Recomputes airtight by assuming true and running a chain of checks, each of which runs only
    /// while no leak has been found. A block leaks when isposinside differs between a point and the
    /// point one unit along its forward axis, meaning it spans the hull boundary. The pressure
    /// effects run only on a state change.
    /// </summary>
    public void                  checkairtight(bool moveplayer) {
        bool wasairtight = airtight; airtight = true; Transform tmptr = null;
        // Single-column check for scripts[165] blocks. tmptr records the first leaking transform.
        if (airtight) foreach (int key in scripts[165].Keys) { Transform t = cubes[key].cube.transform; if (isposinside(t.position) != isposinside(t.position+t.forward)) { airtight = false; tmptr = cubes[key].cube.transform; break; } }
        // Blocks in scripts[167] are checked at two columns: the centre and one unit to the left
        // (-right).
        if (airtight) foreach (int key in scripts[167].Keys) { Transform t = cubes[key].cube.transform; if (isposinside(t.position)            != isposinside(t.position+t.forward)) { airtight = false; tmptr = cubes[key].cube.transform; break; }
                                                                                                   if (isposinside(t.position-t.right) != isposinside(t.position+t.forward-t.right)) { airtight = false; tmptr = cubes[key].cube.transform; break; } }
        // Blocks in scripts[169] are checked at three columns: centre, left and right.
        if (airtight) foreach (int key in scripts[169].Keys) { Transform t = cubes[key].cube.transform; if (isposinside(t.position)             != isposinside(t.position+t.forward)) { airtight = false; tmptr = cubes[key].cube.transform; break; }
                                                                                                   if (isposinside(t.position-t.right)  != isposinside(t.position+t.forward-t.right)) { airtight = false; tmptr = cubes[key].cube.transform; break; }
                                                                                                   if (isposinside(t.position+t.right)  != isposinside(t.position+t.forward+t.right)) { airtight = false; tmptr = cubes[key].cube.transform; break; } }
        // Blocks in scripts[166] count only when their state is 1, and are then checked at centre,
        // right and left.
        if (airtight) foreach (int key in scripts[166].Keys) { if (cubes[key].state == 1) { Transform t = cubes[key].cube.transform; if (isposinside(t.position)            != isposinside(t.position+t.forward))          { airtight = false; tmptr = cubes[key].cube.transform; break; }
                                                                                                                                                 if (isposinside(t.position+t.right) != isposinside(t.position+t.forward+t.right))  { airtight = false; tmptr = cubes[key].cube.transform; break; }
                                                                                                                                                 if (isposinside(t.position-t.right) != isposinside(t.position+t.forward-t.right))  { airtight = false; tmptr = cubes[key].cube.transform; break; } } }
        // Same state-1 rule for scripts[34], checked at the centre and right columns.
        if (airtight) foreach (int key in scripts[34 ].Keys) { if (cubes[key].state == 1) { Transform t = cubes[key].cube.transform; if (isposinside(t.position)            != isposinside(t.position+t.forward))          { airtight = false; tmptr = cubes[key].cube.transform; break; }
                                                                                                                                                 if (isposinside(t.position+t.right) != isposinside(t.position+t.forward+t.right))  { airtight = false; tmptr = cubes[key].cube.transform; break; } } }
        // Blocks in scripts[84] report leaks themselves, and a true reply from CMD.ISAIRTIGHT
        // counts as a leak.
        if (airtight) foreach (int key in scripts[84 ].Keys) { if (cubes[key].cubectrl.cmd(CMD.ISAIRTIGHT, 0, 0, true)) { airtight = false; tmptr = cubes[key].cube.transform; break; } }
        // Any breach with damage above 300 breaks airtightness, at the breach node's position.
        if (airtight) foreach (BreachData bd in breaches_list) { if (bd.damage > 300) { airtight = false; tmptr = bd.node.go.transform; break; } }
        // tmptr is always set when airtight is false, because every path that clears airtight also
        // assigns it. The depressurize effect needs a true-to-false transition, gridid[4].stored
        // above 1 and planethaso2 false.
        if (wasairtight && !airtight && gridid[4].stored > 1 && !planethaso2) {
            // The effect is parented to the ship at the leak and destroyed after 2.5 seconds.
            Transform tmptr1 = tmptr; UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate(refs.vfx.depressurize, tmptr1.position, tmptr1.rotation, transf), 2.5f);
            // Only the player aboard this ship hears the sound. The player is pulled only within 6
            // units (sqrMagnitude < 36) and when magboots is below 5 or equals 8, with velocity
            // aimed 3 units in front of the leak: speed 20 when magboots is 1, otherwise 4.
            if (moveplayer && plctrl.dockedidship == shipid) { gamectrl.audiomanager("depressurize"); if ((refs.pl.transf.position-tmptr1.position).sqrMagnitude < 36 && (plctrl.magboots < 5 || plctrl.magboots == 8)) { refs.pl.rb.linearVelocity = (tmptr1.position + tmptr1.forward*3 - refs.pl.transf.position).normalized * (plctrl.magboots == 1 ? 20 : 4); } }
        } else if (!wasairtight && airtight && gridid[4].stored > 1) {
            // The reverse transition plays the pressurize sound, without the planethaso2
            // condition.
            if (moveplayer && plctrl.dockedidship == shipid) { gamectrl.audiomanager("pressurize"); }
        }
    }
    /// <summary>
    /// Returns a position update or null. With blockcount[154] equal to 1 only the server sends;
    /// otherwise only a moving ship controlled by this peer sends. Position is made relative to
    /// gamectrl.getunivcoord().
    /// </summary>
    public Msg_16_Updspos networkupdate() {
        if (blockcount[154] == 1) { if (!netctrl.isserver) { return null; } } else { if (!ismoving || !iscontrolledbyself) { return null; } }
        Vec3 p = (new Vec3(transf.position) - gamectrl.getunivcoord()).GetOptimized();
        Vec3 r = new Vec3(transf.eulerAngles, true);
        // lastpos and lastrot change only when a message is built, so slow drift accumulates
        // against the last sent values until it passes the 0.001 or 0.1 tolerance.
        if (Vec3.isDifferent(lastpos, p, 0.001) || Vec3.isDifferent(lastrot, r, 0.1)) {
            lastpos = p; lastrot = r;
            // moved is true when the player's ordered move or rotation exceeds 0.01.
            return new Msg_16_Updspos{pos = p, rot = r, velo = rb.linearVelocity, angvelo = rb.angularVelocity, shipid = shipid, moved = (playerorderedmove > 0.01f || playerorderedrot > 0.01f), rcs1 = rcspos.getall(), rcs2 = rcsrot.getall()};
        }
        return null;
    }
    /// <summary>
    /// Dispatches a string command on this ship. value and design carry command-specific arguments:
    /// design holds a name or a '|' list, and value holds an id or code. request separates a local
    /// request from a replayed command.
    /// </summary>
    public void                  networkcommand(string cmd, long value = 0, string design = "", bool request = true) {
        // The server executes every command itself; unknown names only log a warning and are still
        // rebroadcast.
        if (netctrl.isserver) {
            // Cleared for refill_ and mfmjump. For setalarm the flag follows request. sell and the
            // other commands keep it true.
            bool netbroadcastneeded = true;
                 // The text after "refill_" is a block name looked up in datactrl.griddata to find
                 // the grid. Its tempconsume drops by value, and the upkeep is recalculated
                 // without a broadcast.
                 if (cmd.StartsWith("refill_"))  { string block = cmd.Replace("refill_", ""); gridid[datactrl.griddata[block].id].tempconsume -= value; calculateupkeep(); netbroadcastneeded = false; }
            else if (cmd == "sell")              { for (int k=68; k>65; k--) { if (systemstats[5, k] == 1) { consolectrlpanel(k); } } gamectrl.destroyship(shipid, false, false); netbroadcastneeded = true; }
            else if (cmd == "aipowerup")         { _net_aipowerup();           }
            else if (cmd == "aicombatstart")     { _net_aicombatstart();       }
            else if (cmd == "aicombatend")       { _net_aicombatend();         }
            else if (cmd == "setalarm")          { consolectrlpanel(69 + (int)value); netbroadcastneeded = request; }
            else if (cmd == "silencealarm")      { if (systemstats[5, 75] == 1) { consolectrlpanel(75); } }
            else if (cmd == "collission")        { _net_collission(value, design); }
            else if (cmd == "debugdock")         { _net_debugdock();   }
            else if (cmd == "debugundock")       { _net_debugundock();       }
            else if (cmd == "startupship")       { _net_startupship();       }
            else if (cmd == "mfmjump")           { if (netctrl.isserver) { gamectrl.mfmjump(shipid, (int)value, gamectrl.univ.currentgalaxy); } netbroadcastneeded = false; }
            else if (cmd.StartsWith("settarget")){ _net_settarget(cmd, value); }
            else if (cmd == "stopmoving")        { if (sys_get(317)) { consoleengines(17); } if (ismoving) { rb.Sleep(); } }
            else if (cmd == "explore")           { isexplored = value == 1; canvctrl.targettingset("ship");        }
            else if (cmd == "voice")             { _net_voice(value); }
            else if (cmd == "rechargeshields")   { _net_rechargeshields();   }
            else if (cmd == "renameship")        { _net_rename(design);      }
            else if (cmd == "renamelift")        { _net_renamelift(design, (int)value);      }
            else if (cmd == "stoponarrival1")    { _net_stoponarrival1((int)value);  }
            else if (cmd == "stoponarrival2")    { _net_stoponarrival2((int)value); }
            else if (cmd == "reversemidway")     { _net_reversemidway((int)value);        }
            else if (cmd == "stoponcollision")   { _net_stoponcollision(); }
            else { Debug.LogWarning("UNKNOWN COMMAND:"+cmd);  }
            // The broadcast copies cmd, value and design unchanged and also needs netctrl.cansend.
            if (netbroadcastneeded && netctrl.cansend) { netctrl.sendtoclients(new Msg_30_Shipcmd{cmd = cmd, shipid = shipid, value = value, design = design}, true); }
        } else {
            // The three AI commands always run locally and are never forwarded. Any other command
            // with request true is only sent to the server, not applied here. With request false
            // it is applied locally; mfmjump then does nothing on a client.
            if (cmd == "aipowerup")         { _net_aipowerup();       }
            else if (cmd == "aicombatstart"){ _net_aicombatstart();     }
            else if (cmd == "aicombatend")  { _net_aicombatend(); }
            else if (request) { netctrl.sendtoserver(new Msg_30_Shipcmd{cmd = cmd, shipid = shipid, value = value, design = design}, true); }
            else if (cmd == "sell")                { for (int k=68; k>65; k--) { if (systemstats[5, k] == 1) { consolectrlpanel(k); } } gamectrl.destroyship(shipid, false, false); }
            else if (cmd == "setalarm")            { consolectrlpanel(69 + (int)value); }
            else if (cmd == "silencealarm")        { if (systemstats[5, 75] == 1) { consolectrlpanel(75); } }
            else if (cmd == "collission")          { _net_collission(value, design); }
            else if (cmd == "debugdock")           { _net_debugdock();                    }
            else if (cmd == "debugundock")         { _net_debugundock();                  }
            else if (cmd == "startupship")         { _net_startupship();                  }
            else if (cmd == "mfmjump") {}
            else if (cmd.StartsWith("settarget"))  { _net_settarget(cmd, value); }
            else if (cmd == "stopmoving")          { if (sys_get(317)) { consoleengines(17); } if (ismoving) { rb.Sleep(); } }
            else if (cmd == "explore")             { isexplored = value == 1; canvctrl.targettingset("ship"); }
            else if (cmd == "voice")               { _net_voice(value); }
            else if (cmd == "rechargeshields")     { _net_rechargeshields(); }
            else if (cmd == "renameship")          { _net_rename(design); }
            else if (cmd == "renamelift")          { _net_renamelift(design, (int)value); }
            else if (cmd == "stoponarrival1")      { _net_stoponarrival1((int)value); }
            else if (cmd == "stoponarrival2")      { _net_stoponarrival2((int)value); }
            else if (cmd == "reversemidway")       { _net_reversemidway((int)value); }
            else if (cmd == "stoponcollision")     { _net_stoponcollision(); }
            else { Debug.LogWarning("UNKNOWN COMMAND:"+cmd); }
        }
    }
    /// <summary>
    /// Each toggle runs only when its entry is 0, so entries already at 1 are left alone. The c_ele
    /// argument is row*100+column of the checked entry, e.g. 753 for [7,53].
    /// </summary>
    private void _net_aipowerup() {
        if (systemstats[7, 53] == 0) { c_ele(753); }
        if (systemstats[7, 56] == 0) { c_ele(756); }
        if (systemstats[3, 10] == 0) { consoleengines(10);}
        if (systemstats[3, 11] == 0) { consoleengines(11); }
        if (systemstats[3, 56] == 0) { consoleengines(56);}
        if (systemstats[3, 58] == 0) { consoleengines(58);}
        // Control-panel entries 80 to 84.
        for (int i=80; i<85; i++) { if (systemstats[5, i] == 0) { consolectrlpanel(i); } }
    }
    /// <summary>
    /// Base indices 50 to 56 skip 55 through i%10 != 5, and each base also covers +10, +20 and +30.
    /// Row 2 entries 50–54, 56, 60–64, 66 and so on up to 86 are checked.
    /// </summary>
    private void _net_aicombatstart() {
        for (int i = 50; i <= 56; i++) {
            if (i%10 != 5) {
                if (systemstats[2, i   ] == 0) { consoleweapons(i,    -1); }
                if (systemstats[2, i+10] == 0) { consoleweapons(i+10, -1); }
                if (systemstats[2, i+20] == 0) { consoleweapons(i+20, -1); }
                if (systemstats[2, i+30] == 0) { consoleweapons(i+30, -1); }
            }
        }
        // Shield entries 50 to 61 are switched on where they are 0.
        for (int i = 50; i < 62; i++) { if (systemstats[6, i] == 0) { consoleshields(i); } }
        for (int i = 80; i < 85; i++) { if (systemstats[5, i] == 0) { consolectrlpanel(i); } }
        int[] tocheck = new int[] {580, 581, 582, 583, 584, 589, 590, 591, 592};
        // Only ids for which sys_get is false get updatebutton.
        foreach (int t in tocheck) { if (!sys_get(t)) { updatebutton(t); } }
    }
    /// <summary>
    /// Switches off, where currently 1, weapon entries 50, 60, 71 and 80, shields 56 to 61, and
    /// button 580.
    /// </summary>
    private void _net_aicombatend() {
        if (systemstats[2, 50] == 1) { consoleweapons(50, -1); }
        if (systemstats[2, 60] == 1) { consoleweapons(60, -1); }
        if (systemstats[2, 71] == 1) { consoleweapons(71, -1); }
        if (systemstats[2, 80] == 1) { consoleweapons(80, -1); }
        for (int i = 56; i < 62; i++) { if (systemstats[6, i] == 1) { consoleshields(i); } }
        if (sys_get(580)) { updatebutton(580); }
    }
    /// <summary>
    /// Snaps this ship onto the dock port of the ship in dockship, then joins the two rigidbodies.
    /// Both the ship transform and the rigidbody's transform get the same rotation and translation.
    /// The method always returns true.
    /// </summary>
    private bool _net_debugdock() {
        SHIP_Control otherctrl = gamectrl.ships[dockship];
        Transform dtr = cubes[dockport].cube.transform;
        Transform ttr = otherctrl.cubes[otherctrl.dockport].cube.transform;
        transf.rotation = ttr.parent.rotation;
        rb.transform.rotation = ttr.parent.rotation;
        // Port yaws are rounded to multiples of 90. The +3600 keeps the value positive before
        // %360, and r1 gets an extra 180 so the ports face each other. For example, yaw 90 and 0
        // give r0=90 and r1=180, so the ship turns by 90.
        int r0 = (Mathf.RoundToInt(dtr.localEulerAngles.y / 90f) * 90);
        int r1 = (Mathf.RoundToInt(ttr.localEulerAngles.y / 90f) * 90);
        r0 = (r0+3600)%360; r1 = (r1+3600+180)%360;
        transf   .RotateAround(transf   .position, transf   .up, -r0 + r1);
        rb.transform.RotateAround(rb.transform.position, rb.transform.up, -r0 + r1);
        // Computed after rotating, so the offset uses the final port position. The target point is
        // 3.8 units in front of the other port and one unit to its left.
        Vector3 dif = dtr.position - (ttr.position + ttr.forward*3.8f - ttr.right);
        transf   .position -= dif;
        rb.transform.position -= dif;
        candock = true;
        // Any existing joint is destroyed first, so the ship holds only the new FixedJoint.
        if (rbjoint != null) { UnityEngine.Object.Destroy(rbjoint); }
        rbjoint = rb.gameObject.AddComponent<FixedJoint>();
        rbjoint.connectedBody = gamectrl.ships[dockship].rb;
        isdockee = true;
        // Dock state is updated on both ships, with dock before check on each.
        c_ctrl_dock_dock(); c_ctrl_dock_check();
        gamectrl.ships[dockship].c_ctrl_dock_dock(); gamectrl.ships[dockship].c_ctrl_dock_check();
        if (plctrl.dockedidship == shipid) { plctrl.popuptext("<color=#32CD32>DOCKED!</color>"); }
        return true;
    }
    /// <summary>
    /// The other ship is touched only if it still exists in gamectrl.ships. This ship's joint and
    /// flags are cleared either way, and button group 5 is refreshed last.
    /// </summary>
    private void _net_debugundock() {
        if (gamectrl.ships.ContainsKey(dockship)) {
            SHIP_Control otherctrl = gamectrl.ships[dockship];
            otherctrl.c_ctrl_dock_undock(); otherctrl.c_ctrl_dock_check();
            if (otherctrl.rbjoint != null) { UnityEngine.Object.Destroy(otherctrl.rbjoint); }
            otherctrl.isdockee = false;
        }
        if (rbjoint != null) { UnityEngine.Object.Destroy(rbjoint); }
        isdockee = false;
        if (plctrl.dockedidship == shipid) { plctrl.popuptext("<color=#32CD32>Undocked!</color>"); }
        c_ctrl_dock_undock(); c_ctrl_dock_check();
        onButtonsChangedCommand?.Invoke(5);
    }
    /// <summary>
    /// Brings ship systems online, toggling each guarded entry only when it is 0. The c_ele codes
    /// again follow row*100+column.
    /// </summary>
    private void _net_startupship() {
        if (systemstats[4, 51] == 0) { c_ele(400+51);  }
        if (systemstats[4, 52] == 0) { c_ele(400+52);  }
        for (int i = 50; i < 54; i++) { if (systemstats[1, i] == 0) { c_ele(100+i);  } }
        for (int i = 70; i < 76; i++) { if (systemstats[1, i] == 0) { c_ele(100+i);  } }
        // These two c_ele calls have no systemstats guard, so they run on every startup.
        c_ele(166);
        c_ele(186);
        if (systemstats[3, 10] == 0) { consoleengines(10);}
        if (systemstats[3, 11] == 0) { consoleengines(11);}
        // Engine entries 56 to 69 except 57, 65 and 66.
        for (int i = 56; i <= 69; i++) { if (i != 65 && i != 66 && i != 57 && systemstats[3, i] == 0) { consoleengines(i); } }
        // Unlike combat start, this loop includes base 55 and covers only +10 and +20.
        for (int i = 50; i <= 56; i++) { if (systemstats[2,   i] == 0) { consoleweapons(i,    -1); }
                                         if (systemstats[2, i+10] == 0) { consoleweapons(i+10, -1); }
                                         if (systemstats[2, i+20] == 0) { consoleweapons(i+20, -1); } }
        if (systemstats[2, 90] == 0) { consoleweapons(90, -1); }
        if (systemstats[2, 91] == 0) { consoleweapons(91, -1); }
        if (systemstats[5, 49] == 0) { consolectrlpanel(49); }
        if (systemstats[5, 58] == 0) { consolectrlpanel(58); }
        if (systemstats[5, 52] == 0) { consolectrlpanel(52); }
        if (systemstats[5, 40] == 0) { consolectrlpanel(40); }
        if (systemstats[5, 43] == 0) { consolectrlpanel(43); }
        if (systemstats[7, 53] == 0) { c_ele(753); }
        if (systemstats[7, 59] == 0) { c_ele(759); }
    }
    /// <summary>
    /// Maps a voice code from 1 to 15 to one action; other values do nothing. Codes 5 to 12 toggle
    /// without a state check. Code 15 destroys the ship with true as the second argument, where
    /// sell passes false.
    /// </summary>
    private void _net_voice(long value) {
        if (value == 1) { //shield on full
            for (int i = 56; i < 62; i++) { if (systemstats[6, i] == 0) { consoleshields(i); } }
        } else if (value == 2) {
            for (int i = 56; i < 62; i++) { if (systemstats[6, i] == 1) { consoleshields(i); } }
        } else if (value == 3) {
            if (!sys_get(317)) { consoleengines(17); }
        } else if (value == 4) {
            if (sys_get(317))  { consoleengines(17); }
        } else if (value == 5) {
            consoleengines(13);
        } else if (value == 6) {
            consoleengines(14);
        } else if (value == 7) {
            consoleengines(15);
        } else if (value == 8) {
            consoleweapons(57, -1);
        } else if (value == 9) {
            consoleweapons(67, -1);
        } else if (value == 10) {
            consoleweapons(77, -1);
        } else if (value == 11) {
            consoleweapons(87, -1);
        } else if (value == 12) {
            consoleweapons(57, -1); consoleweapons(67, -1); consoleweapons(77, -1); consoleweapons(87, -1);
        } else if (value == 13) {
            if (systemstats[7, 53] == 0) { c_ele(753); }
        } else if (value == 14) {
            if (systemstats[7, 53] == 1) { c_ele(753); }
        } else if (value == 15) {
            gamectrl.destroyship(shipid, true, false);
        }
    }
    /// <summary>
    /// A value of -1 clears the target. Otherwise targetid is set before the lookup, so when the
    /// lookup fails only targetid changes and the type and transform keep their previous values.
    /// </summary>
    private void _net_settarget(string cmd, long value) {
        if (value == -1) { targettype = 0; targetid = -1; targettr = null; targethostile = false; }
        else {
            targetid = (int)value;
                 // A ship target is hostile when it is not disabled and politics[its faction, our
                 // faction] is -200 or lower.
                 if (cmd == "settargetship")       { if (gamectrl.ships.ContainsKey((int)value))         { targettype = 1;  SHIP_Control shipctrl = gamectrl.ships[(int)value]; targettr = shipctrl.transf;    targethostile = (!shipctrl.isdisabled && !(gamectrl.univ.politics[shipctrl.shipfaction, shipfaction] > -200)); } else { Debug.LogWarning("Unable to set target."); } }
            else if (cmd == "settargetstaticasteroid") { if (gamectrl.staticasteroids.ContainsKey((int)value)) { targettype = 3;  targettr = gamectrl.staticasteroids[(int)value].asteroid.transform;  targethostile = false; } else { Debug.LogWarning("Unable to set target."); } }
            else if (cmd == "settargetasteroid")       { if (gamectrl.asteroids.ContainsKey((int)value))       { targettype = 18; targettr = gamectrl.asteroids[(int)value].transf;                        targethostile = false; } else { Debug.LogWarning("Unable to set target."); } }
            else if (cmd == "settargetplanet")         { if (gamectrl.planets.ContainsKey((int)value))         { targettype = 21; targettr = gamectrl.planets[(int)value].transf;                          targethostile = false; } else { Debug.LogWarning("Unable to set target."); } }
            else if (cmd == "settargetafield")         { if (gamectrl.asteroidlocations.Count > (int)value)    { targettype = 22; targettr = gamectrl.asteroidlocations[(int)value];                       targethostile = false; } else { Debug.LogWarning("Unable to set target."); } }
            else if (cmd == "settargetmarker")         { if (gamectrl.markers.ContainsKey((int)value))         { targettype = 20; targettr = gamectrl.markers[(int)value].transf;                          targethostile = false; } else { Debug.LogWarning("Unable to set target."); } }
        }
        // The event and both cockpit refreshes run in every case, including a failed lookup.
        OnTargetChanged?.Invoke();
        cockpitupdate("upddisptrgtinfo"); cockpitupdate("upddisptrgtstats");
    }
    /// <summary>
    /// design is "x|y|z|kind|id" with integer coordinates. Damage goes to the ship in local space.
    /// Kinds 3 and 18, the same numbers settarget uses for static asteroids and asteroids, also
    /// damage the asteroid with that id.
    /// </summary>
    private void _net_collission(long value, string design) {
        string[] bpos = design.Split('|');
        Vector3 collissionpoint = new Vector3(int.Parse(bpos[0]), int.Parse(bpos[1]), int.Parse(bpos[2]));
        takedamage(transf.InverseTransformPoint(collissionpoint), new Vector3(), (int)value);
        plctrl.popupdamage(collissionpoint, Color.yellow, false, (int)value);
        // Kind is compared as text, so "3" matches but "03" does not. Field 4 is read only for
        // these two kinds.
        if (bpos[3] == 3.ToString())   {   plctrl.popupdamage(collissionpoint+new Vector3(1,1,1), Color.white, false, (int)value);
                                                                         gamectrl.staticasteroidtakedmg(int.Parse(bpos[4]), (int)value); }
        if (bpos[3] == 18.ToString())  {   plctrl.popupdamage(collissionpoint+new Vector3(1,1,1), Color.white, false, (int)value);
                                                                            gamectrl.asteroidtakedmg_globalpos(int.Parse(bpos[4]), (int)value, collissionpoint); }
    }
    /// <summary>
    /// Restores shields 1 to 6 to maxshipshields1, but only those above 0, switched on in
    /// systemstats[6, 55+i] and with an active component. A depleted shield stays at 0.
    /// </summary>
    private void _net_rechargeshields() {
        for (int i = 1; i < 7; i++) { if (shipshields[i] > 0) { if (systemstats[6, 55+i] == 1) { if (shieldcomps[i].activeSelf) {
            shipshields[i] = maxshipshields1; } } } }
        onShieldsChanged?.Invoke();
        gamectrl.updatetargetstats(true, shipid);
        cockpitupdate("upddispstatstats");
        plctrl.popuptext("Active shields recharged to 100%.");
    }
    /// <summary>
    /// Sets the ship name, fires the change event and refreshes targetting.
    /// </summary>
    private void _net_rename(string name) {
        shipname = name;
        onShipNameChanged?.Invoke();
        canvctrl.targettingset("ship");
    }
    /// <summary>
    /// '^' arrives in place of spaces and is turned back into them. The name is added or
    /// overwritten under the block id.
    /// </summary>
    private void _net_renamelift(string newname, int blockid) {
        newname = newname.Replace("^", " ");
        if (storestring.ContainsKey(blockid)) { storestring[blockid] = newname; } else { storestring.Add(blockid, newname); }
        onLiftUpdated?.Invoke();
    }
    /// <summary>
    /// The argument packs two flags as digits. The tens digit controls consoleengines(90) and the
    /// ones digit controls consoleengines(76). For example, 11 runs both checks, 10 only the first
    /// and 1 only the second.
    /// </summary>
    private void _net_stoponarrival1(int unsetandautopilot) {
        if (sys_get(317)) { consoleengines(17); if (plctrl.dockedidship == shipid) { plctrl.popuptext("Deactivated boosters."); } }
        if (unsetandautopilot/10 == 1 && sys_get(390))   { consoleengines(90); }
        if (unsetandautopilot%10 == 1 && !sys_get(376))  { consoleengines(76); }
    }
    /// <summary>
    /// Booster 17 is switched off if on, 76 is called only when autobreak is 1 and 399 is set, and
    /// 98 is switched off if on.
    /// </summary>
    private void _net_stoponarrival2(int autobreak) {
        if (sys_get(317))    { consoleengines(17); }
        if (autobreak == 1 && sys_get(399)) { consoleengines(76); }
        if (sys_get(398))   { consoleengines(98); }
    }
    /// <summary>
    /// Does nothing while 315 or 316 is set or while 317 is off. State 1 selects 14, any other
    /// state selects 13, each only if not already set.
    /// </summary>
    private void _net_reversemidway(int state) {
        if (sys_get(315) || sys_get(316)) { return; }
        if (sys_get(317)) {
            if (state == 1) { if (!sys_get(314)) { consoleengines(14); if (plctrl.dockedidship == shipid) { plctrl.popuptext("Auto reversed."); } } }
            else            { if (!sys_get(313)) { consoleengines(13); if (plctrl.dockedidship == shipid) { plctrl.popuptext("Auto reversed."); } } }
        }
    }
    /// <summary>
    /// Switches off 317 through consoleengines(17) when it is on.
    /// </summary>
    private void _net_stoponcollision() {
        if (sys_get(317))    { consoleengines(17); }
    }
    /// <summary>
    /// Places a block at local integer coordinates and returns "ok" or a red-tagged error message.
    /// Types 173 and 47 go to the wall and floor builders, and 174 spawns a vehicle instead of a
    /// block.
    /// </summary>
    public string                 spawncube(int type, int hp, int posx, int posy, int posz, int rotx, int roty, int rotz, bool request) {
        if (type == 173) { return updatewalls(true, new Vector3(posx-1, posy, posz), roty, new Vector3()); }
        if (type == 47)  { return updatefloors(true, new Vector3(posx, posy, posz)); }
        // A temporary child object supplies the rotated axes for the spawn offset and is destroyed
        // after the vehicle spawns.
        if (type == 174) { GameObject newgo = new GameObject(); newgo.transform.parent = transf; newgo.transform.localPosition = new Vector3(posx, posy, posz); newgo.transform.localEulerAngles = new Vector3(rotx, roty, rotz);
                           Vector3 spawnpos = newgo.transform.localPosition - newgo.transform.up*0.31f - newgo.transform.right*0.5f + newgo.transform.forward*0.03f; gamectrl.spawnvehicle(1, shipfaction, new Vec3(transf.TransformPoint(spawnpos)), new Vec3(newgo.transform.eulerAngles), true);
                           UnityEngine.Object.Destroy(newgo); return "ok"; }
        // Single-instance blocks are refused once blockcount is above 0, and group-limited blocks
        // once their group count is above 0.
        Data_Block data = datactrl.blockiddata[type]; if (data.singleinstance && blockcount[type] > 0) { return "<color=red>Only one instance of this block.</color>"; }
                                                       if (data.singleinstancegroup && data.group != null && data.group.Length > 0 && groups[data.group] > 0) { return "<color=red>Only one instance of this block from group.</color>"; }
        // Angles become quarter turns, with +100 keeping the value positive before %4. For
        // example, -90 gives -1+100=99, which is 3.
        int cuberotx = (Mathf.RoundToInt(rotx/90f)+100) % 4;
        int cuberoty = (Mathf.RoundToInt(roty/90f)+100) % 4;
        int cuberotz = (Mathf.RoundToInt(rotz/90f)+100) % 4;
        // Rotation is packed as x + 4*y + 16*z, so quarter turns 1,3,0 give 13. The string is
        // "-1,type|x,y,z,rotation".
        loadcube("-1," + type.ToString() + "|" + posx.ToString() + "," + posy.ToString() + "," + posz.ToString() + "," + (cuberotx + 4*cuberoty + 16*cuberotz).ToString(), null, true, true, true, request, true);
        templatecomps = ""; return "ok";
    }
}
