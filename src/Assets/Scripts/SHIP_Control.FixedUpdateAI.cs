/*
 * Runs each ship's physics-step behaviour: weapon firing, AI, periodic checks, collision reporting
 * and level-of-detail switching. FixedUpdate drives most of it through countdown counters that
 * fire at different rates, and it calls ai_fixedupdate, which in turn calls ai_move. Decisions
 * that change shared state, such as damage, targeting, oxygen upkeep and AI state, are made only
 * when netctrl.isserver is true and are sent on through networkcommand. Clients still run the
 * visual, sound and control-ownership parts. The level-of-detail and inside-volume queries at the
 * end are not called from this code and keep their results in levelofdetail or return encoded
 * values.
 */
using System;
using System.Diagnostics;
using UnityEngine;
public partial class SHIP_Control : MonoBehaviour
{
    void FixedUpdate()
    {
        // Nothing below runs, not even the timer countdowns, until shipwasloaded2 is set, so every
        // periodic counter starts from its first decrement after loading.
        if (!shipwasloaded2)
        {
            return;
        }
        if (netctrl.isserver)
        {
            float time = Time.time;
            // The shared lastfire stamp throttles the firing pass to at most one run per 0.05 s of
            // game time, however often FixedUpdate runs.
            if (time - firingdaemon.lastfire > 0.05f)//cooldown between targetting
            {
                firingdaemon.lastfire = time;
                // Weapon slots 1 through 5 are each tried once per pass; slot 0 is never passed to
                // fireweapon here.
                for (int i = 1; i < 6; i++)
                {
                    fireweapon(i);
                }
            }
        }
        // The AI step runs on every client as well as the server; ai_fixedupdate itself leaves
        // after setting kinematic state when not on the server.
        if (blockcount[154] > 0)
            ai_fixedupdate();
        shipmovefixedupdate();

        // These three countdowns drop by the physics step each call and are never clamped, so they
        // keep going negative once they run out.
        playerorderedmove -= Time.deltaTime;
        playerorderedrot -= Time.deltaTime;
        playerorderedrotlimit -= Time.deltaTime;
        rcspos.fixedupdate(false);
        rcsrot.fixedupdate(true);
        // Each counter below fires when it reaches zero and is then reset to N, so the block runs
        // once every N+1 physics steps; timer004s reset to 1 runs every 2nd step.
        if (timer004s > 0)
        {
            timer004s--;
        }
        else
        {
            timer004s = 1;
            if (systemstats[5, 65] == 1)//command center
            {
                c_ctrl_dock_telemetry();
            }
        }
        if (timer01s > 0)
        {
            timer01s--;
        }
        else
        {
            // Reset to 4, so the scripts, navigation display and alert sounds run every 5th
            // physics step.
            timer01s = 4;
            //scripts run
            if (Timer01s != null)
                Timer01s();
            //hud navigation trace
            if (ismoving)
            {
                cockpitupdate("upddispnavi");
            }
            //alert lights handler
            if (systemstats[5, 75] == 1 && blockcount[21] > 0 && gridid[0].on)//alert lights
            {
                if (systemstats[5, 72] == 1)//yellow alert
                {
                    // The alert plays only if the local player is docked on this ship, or docked
                    // on the ship this one is docked to while systemstats[5,67] is set.
                    if (plctrl.dockedidship == shipid || (plctrl.dockedidship == dockship && dockship > -1 && systemstats[5, 67] == 1))//control at plyer ship or bay
                    {
                        gamectrl.audiomanager("yellowalert", true);
                    }
                }
                else if (systemstats[5, 73] == 1)//red alert
                {
                    if (plctrl.dockedidship == shipid || (plctrl.dockedidship == dockship && dockship > -1 && systemstats[5, 67] == 1))//control at plyer ship or bay
                    {
                        gamectrl.audiomanager("redalert", true);
                    }
                }
            }
        }
        if (timer032s > 0)//0.32 sekunda
        {
            timer032s--;
        }
        else
        {
            // Reset to 16, so this block runs every 17th physics step.
            timer032s = 16;
            if (groups["apturrets"] > 0 && systemstats[7, 56] == 1 && plctrl.playerfaction != shipfaction)//civilian floating bomb detection system
            {
                // Faction 0 counts as hostile outright; any other faction must have a politics
                // value below -200 toward the player's faction.
                if (shipfaction == 0 || gamectrl.univ.politics[shipfaction, plctrl.playerfaction] < -200)
                {
                    //enemy faction
                    if ((transf.position - refs.pl.transf.position).sqrMagnitude < 90000)//300 meters
                    {
                        if (apTurretTick != null)
                            apTurretTick();
                    }
                }
            }
            // This runs whatever the detection check above decided. Random.Range(1, 4) on ints
            // yields 1, 2 or 3, so each component gets a 1 about a third of the time and a 0
            // otherwise.
            foreach (IComp cmdr in scripts[157].Values)
            {
                cmdr.cmd(CMD.APTURRETFIRE, UnityEngine.Random.Range(1, 4) == 1 ? 1 : 0, 0, false);
            }
            // Single player always controls its own ship. In multiplayer, the lock entry
            // "drive-<shipid>" decides: a lock held under the local player's name means self, any
            // other name means a client, and no lock means neither.
            if (!netctrl.ismultiplayer)
            {
                iscontrolledbyself = true;
                iscontrolledbyclient = false;
            }
            else
            {
                iscontrolledbyself = false;
                iscontrolledbyclient = false;
                string lockname = "";
                if (gamectrl.lockedblocks.TryGetValue(("drive-" + shipid.ToString()), out lockname))
                {
                    iscontrolledbyself = (lockname == datactrl.playerinfo.name);
                    iscontrolledbyclient = !iscontrolledbyself;
                }
                else
                {
                    iscontrolledbyclient = false;
                }
            }
        }
        if (timer05s > 0)
        {
            timer05s--;
        }
        else
        {
            // Reset to 25, so nav assist and the Timer05s scripts run every 26th physics step.
            timer05s = 25;
            calcnavassist();
            if (Timer05s != null)
                Timer05s();

        }
        if (timer1s > 0)
        {
            timer1s--;
            // Every step except the one that resets timer1s returns here, so everything below runs
            // only once every 51 physics steps.
            return;
        }
        timer1s = 50;
        ///TIMER 1s
        if (Timer1s != null)
            Timer1s();
        if (netctrl.isserver && systemstats[5, 93] == 1)//tactical control
        {
            // Shield slots 1 to 6 are scanned for their lowest and highest values; slot 0 is not
            // included.
            int lowlev = int.MaxValue;
            int highlev = int.MinValue;
            for (int q = 1; q < 7; q++)//heat redirection
            {
                if (shipshields[q] > highlev)
                {
                    highlev = shipshields[q];
                }
                if (shipshields[q] < lowlev)
                {
                    lowlev = shipshields[q];
                }
            }
            // Redistribution starts only when the spread exceeds 2: highs of 10 with a low of 7
            // trigger it, but a low of 8 does not.
            if (lowlev < highlev - 2)
            {
                c_tact_redistribute();
            }
        }
        if (targettype == 1)
        {
            if (gamectrl.ships.ContainsKey(targetid))
            {
                SHIP_Control targsh = gamectrl.ships[targetid];
                // Politics is indexed here as [target faction, own faction]; a disabled target
                // never counts as hostile.
                targethostile = !targsh.isdisabled && gamectrl.univ.politics[targsh.shipfaction, shipfaction] <= -200;
            }
        }

        if (blockcount[154] > 0)
        {
            // Only ships with blockcount[154] set are frozen, and only when their body is not
            // kinematic.
            if (isdisabled || !gamectrl.allowmove)
            {
                if (!rb.isKinematic)
                {
                    rb.linearVelocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                }
            }
        }
        foreach (IComp lampc in scripts[41].Values)
        {
            lampc.cmd(CMD.LIGHTCHECK, 0, 0, false);
        }
        foreach(IComp lampc in scripts[146].Values)
        {
            lampc.cmd(CMD.LIGHTCHECK, 0, 0, false);
        }
        // Reset before counting so that a ship with sensorrange of 100 or less reports zero
        // missiles and a distance of float.MaxValue.
        incomingmissiles = 0;
        incomingmissilesdist = float.MaxValue;
        if (sensorrange > 100)
        {
            foreach (Projectile proj in gamectrl.projectiles.Values)
            {
                if (!proj.toremove && proj.transf != null)
                {
                    if (proj.target == transf)
                    {
                        incomingmissiles++;
                        // The nearest missile is tracked by squared distance and square-rooted
                        // once after the loop. With no missiles the result is the root of
                        // float.MaxValue, not zero.
                        incomingmissilesdist = Mathf.Min(incomingmissilesdist, (proj.transf.position - transf.position).sqrMagnitude);
                    }
                }
            }
            incomingmissilesdist = Mathf.Sqrt(incomingmissilesdist);
        }
        // The first planet whose checkinradious result is above -1 wins, and the loop breaks
        // there. If none matches, the defaults set below remain: distances -1, no oxygen, orbit
        // values 1.
        planettransform = null;
        {
            bool lasto2l = planethaso2;
            planethaso2 = false;
            disttoground = -1;
            disttospace = -1;
            disttoatmosphere = -1;
            orbitspeed = 1;
            orbittime = 1;
            foreach (PLANET_Control plctrl0 in gamectrl.planets.Values)
            {
                int level = plctrl0.checkinradious(transf.position);
                if (level > -1)
                {
                    Vector3 altitude = plctrl0.getaltitudeofpoint(transf.position);
                    disttoground = altitude.x;
                    disttospace = altitude.y;
                    // From the branches here, level 5 or more sets the atmosphere flag, level 3
                    // alone means breathable air, and level 0 means the ship has reached the
                    // ground.
                    disttoatmosphere = (level >= 5) ? 1 : -1;
                    planethaso2 = (level == 3);//has o2
                    // Orbit speed is the rounded root of 50 times the altitude's z component: z =
                    // 2 gives sqrt(100) = 10, and a planet of diameter 1000 then gives an orbit
                    // time of round(3141.59 / 10) = 314.
                    orbitspeed = Mathf.RoundToInt(Mathf.Sqrt(altitude.z * 50));
                    orbittime = Mathf.RoundToInt(plctrl0.planetdiameter * 3.1415927f / orbitspeed);
                    if (level == 0)//high speed touches ground
                    {
                        // On ground contact the planet supplies a corrected position, the velocity
                        // is dropped, and the pre-stop speed is kept so impact sound and damage
                        // can scale with it.
                        rb.position = plctrl0.repositoinafterfalling(rb.position);//rstabilize ship pos
                        float speed = rb.linearVelocity.magnitude;
                        if (!rb.isKinematic)
                        {
                            rb.linearVelocity = Vector3.zero;
                        }
                        UnityEngine.Debug.Log("Reposition ship above ground!! speed:" + speed + " TAKE DMG!!!");
                        Vector3 crashpos = transf.position;
                        if (plctrl.dockedidship == shipid || planettransform != null)
                        {
                            gamectrl.audiomanager3d("collission2", 70, 0.4f + Mathf.Clamp(speed / 100f, 0, 1f) * 0.6f, transf, transf.InverseTransformPoint(crashpos), 2f, UnityEngine.Random.Range(0.7f, 1.3f));
                        }
                        if (netctrl.isserver)
                        {
                            if (speed > 10)
                            {
                                int affshtype = 0;
                                int affshid = 0;
                                // The collision payload is "x|y|z|type|id" with rounded
                                // coordinates. Ground hits send type 0 and id 0, and only speeds
                                // above 10 are reported.
                                networkcommand("collission", Mathf.RoundToInt(speed), Mathf.RoundToInt(crashpos.x).ToString() + "|" + Mathf.RoundToInt(crashpos.y).ToString() + "|" + Mathf.RoundToInt(crashpos.z).ToString() + "|" + affshtype.ToString() + "|" + affshid.ToString());
                            }
                        }
                    }
                    planettransform = plctrl0.transform;
                    break;//tak na razie
                }
            }
            // Only a change in breathable-air state triggers these handlers. Losing air sends
            // airlock command 61 before door buttons are refreshed with command 5; gaining air
            // only refreshes the buttons.
            if (planethaso2 != lasto2l)
            {
                if (!planethaso2)
                {
                    if (onAirlockCommand != null)
                        onAirlockCommand(61);//depressurize all
                }
                if (onButtonsChangedCommand != null)
                    onButtonsChangedCommand(5);//door controls
            }
            if (netctrl.isserver)
            {
                //consume o2===========================================
                int numplayersinside = 0;
                // Each occupant without a helmet or suit on an airtight ship adds 3. For example,
                // two such multiplayer players give 6, and a non-airtight ship always counts 0.
                if (airtight)
                {
                    if (!plctrl.suiton && plctrl.dockedidship == shipid)//singleplayer
                    {
                        numplayersinside += 3;
                    }
                    for (int i = 0; i < netctrl.mpplayers.Length; i++)
                    {
                        if (netctrl.mpplayers[i].inuse && !netctrl.mpplayers[i].hashelmet && netctrl.mpplayers[i].dockedshipid == shipid)//multiplayer
                        {
                            numplayersinside += 3;
                        }
                    }
                }
                // The cached count makes calculateupkeep run only when occupancy changes, not once
                // per second.
                if (cacheplayercountconso2 != numplayersinside)
                {
                    cacheplayercountconso2 = numplayersinside;
                    calculateupkeep();
                }
            }
            if (!airtight)
            {
                if (planethaso2 && netctrl.isserver)
                {
                    // A non-airtight ship in breathable air has its gridid[4] tempconsume lowered
                    // by 1000 on each one-second pass, server only.
                    gridid[4].tempconsume -= 1000;
                }
            }
            if (planettransform != null)//autorotate on planet
            {
                // The ship rights itself when its down axis points more than 100 degrees away from
                // the planet centre. The sqrMagnitude limit of 3 means a speed under about 1.73
                // m/s.
                if (Vector3.Angle((planettransform.position - transf.position).normalized, -transf.up) > 100)//rotate 180
                {
                    if (rb.linearVelocity.sqrMagnitude < 3)//below 3m/s
                    {
                        // FromToRotation turns the current up axis onto the direction from the
                        // planet centre to the ship, applied on top of the existing rotation so
                        // heading is kept.
                        rb.rotation = Quaternion.FromToRotation((transf.up), (transf.position - planettransform.position).normalized) * transf.rotation;
                        rb.position += transf.up * 2;//rise a little higher
                        if (!rb.isKinematic)
                        {
                            rb.angularVelocity = Vector3.zero;
                        }
                        UnityEngine.Debug.Log("Autorotated ship to planet!!");
                    }
                }
            }
            // Target-lock upkeep runs on the server or in single player. Several checks can each
            // send "settargetship" -1 in the same pass.
            if (netctrl.isserver || !netctrl.ismultiplayer)
            {
                if (targettype != 0)//something is being targetted
                {
                    if (systemstats[7, 53] == 0)//target computer not operational
                    {
                        // The popup and the lock drop both depend on blockcount[154] being zero,
                        // so ships with those blocks keep their target even when the target
                        // computer is down.
                        if (blockcount[154] == 0)
                        {
                            if (plctrl.playerfaction == shipfaction && plctrl.dockedidship == shipid)
                            {
                                plctrl.popuptext("Lost target lock.");
                            }
                        }
                        if (blockcount[154] == 0)
                        {
                            networkcommand("settargetship", -1);
                        }
                    }
                    if (targettr == null)
                    {
                        networkcommand("settargetship", -1);
                        if (plctrl.dockedidship == shipid)
                        {
                            plctrl.popuptext("Lost target lock.");
                        }
                    }
                    else if (targettype == 3 || targettype == 18)//is outside?asteroid
                    {
                        // Types 3 and 18 are dropped once farther than sensor range, compared
                        // squared: range 500 drops a target at 501 m.
                        if ((transf.position - targettr.position).sqrMagnitude > sensorrange * sensorrange)//towo0 far away?
                        {
                            if (blockcount[154] == 0)
                            {
                                if (plctrl.playerfaction == shipfaction && plctrl.dockedidship == shipid)
                                {
                                    plctrl.popuptext("Lost target lock.");
                                }
                            }
                            networkcommand("settargetship", -1);
                        }
                    }
                    else if (targettype == 1)//ship
                    {
                        if ((transf.position - targettr.position).sqrMagnitude > sensorrange * sensorrange)//towo0 far away?
                        {
                            // Ships whose shipclass is "spacestation" stay locked at any distance.
                            if (gamectrl.ships[targetid].shipclass != "spacestation")//not for stations
                            {
                                if (blockcount[154] == 0)
                                {
                                    if (plctrl.playerfaction == shipfaction && plctrl.dockedidship == shipid)
                                    {
                                        plctrl.popuptext("Lost target lock.");
                                    }
                                }
                                networkcommand("settargetship", -1);
                            }
                        }
                    }
                }
                if (systemstats[7, 70] == 1)//target computer - autotarget
                {
                    bool autotargok = true;
                    // Autotarget keeps the current target only while it is a ship of a faction
                    // below -200 in politics[own, target] and not disabled. Otherwise it picks
                    // whatever gamectrl.targetship returns, where -1 means none and nothing
                    // changes.
                    if (targettype == 1 && gamectrl.ships.ContainsKey(targetid))
                    {
                        SHIP_Control targsh = gamectrl.ships[targetid];
                        if (gamectrl.univ.politics[shipfaction, targsh.shipfaction] < -200 && !targsh.isdisabled)
                        {
                            autotargok = false;
                        }
                    }
                    if (autotargok)
                    {
                        //target perfect enemy ship (like running)
                        int tr = gamectrl.targetship(shipid, sensorrange, "enemy");//types: all,station,enemy
                        if (tr > -1)
                        {
                            networkcommand("settargetship", tr);
                            if (plctrl.dockedidship == shipid)
                            {
                                gamectrl.audiomanager("targetselect");
                                plctrl.popuptext("Hostile lock on.");
                            }
                        }
                    }
                }
            }
        }
    }
    public void OnCollision(Collision collision)
    {
        // Hits within 0.2 s of real time after the last accepted one are ignored. The stamp is set
        // before the layer check, so a layer-31 hit also opens that window.
        if (lastcollision + 0.2f > Time.realtimeSinceStartup)
        {
            return;
        }
        lastcollision = Time.realtimeSinceStartup;
        if (collision.gameObject.layer == 31) return;//not to collide with bullets
        float crashtolerance = 10;
        float speed = collision.relativeVelocity.magnitude;
        Vector3 crashpos = collision.contacts[0].point;
        // The sound uses a volume of 0.4 plus up to 0.6 scaled by speed over 100: a 50 m/s hit
        // plays at 0.7, and anything from 100 m/s up plays at 1.0.
        string objname = collision.collider.transform.parent.gameObject.name;
        string ownname = collision.collider.gameObject.name;
        if (plctrl.dockedidship == shipid || planettransform != null)
        {
            gamectrl.audiomanager3d("collission2", 70, 0.4f + Mathf.Clamp(speed / 100f, 0, 1f) * 0.6f, transf, transf.InverseTransformPoint(crashpos), 2f, UnityEngine.Random.Range(0.7f, 1.3f));
        }
        if (netctrl.isserver)
        {
            // Damage is reported only above crashtolerance of 10. The other body is identified by
            // name prefix, and the number after the first dash is parsed as its id: "RB-42" gives
            // type 1, id 42.
            if (speed > crashtolerance)
            {
                int affshtype = 0;
                int affshid = 0;
                if (objname.StartsWith("RB-"))
                {
                    affshtype = 1;
                    affshid = int.Parse(objname.Split('-')[1]);
                }
                else if (objname.StartsWith("SASTEROID-"))
                {
                    affshtype = 3;
                    affshid = int.Parse(objname.Split('-')[1]);
                }
                else if (ownname.StartsWith("ASTEROID-"))
                {
                    affshtype = 18;
                    affshid = int.Parse(ownname.Split('-')[1]);
                }
                networkcommand("collission", Mathf.RoundToInt(speed), Mathf.RoundToInt(crashpos.x).ToString() + "|" + Mathf.RoundToInt(crashpos.y).ToString() + "|" + Mathf.RoundToInt(crashpos.z).ToString() + "|" + affshtype.ToString() + "|" + affshid.ToString());
            }
        }
        if (netctrl.isserver)
        {
            // The autostop command is sent on every accepted server-side hit while system 397 is
            // on, whatever the impact speed.
            if (sys_get(397))//autostop on collision
            {
                networkcommand("stoponcollision");
            }
        }
    }
    /// <summary>
    /// Runs each physics step for AI ships. It sets kinematic state everywhere, then on the server
    /// moves the ship, and once every 51 steps re-evaluates target and ai_state and signals combat
    /// start or end.
    /// </summary>
    void ai_fixedupdate()
    {
        // Kinematic state follows spdthr: below 1 the body is kinematic, so ai_move and the freeze
        // code skip their velocity writes.
        if (spdthr < 1)//must be stopped
        {
            if (!rb.isKinematic)
            {
                rb.isKinematic = true;
            }
        }
        else
        {
            if (rb.isKinematic)
            {
                rb.isKinematic = false;
            }
        }
        if (!netctrl.isserver)
        {
            return;
        }
        ai_move();
        if (ai_timer05s > 0)
        {
            ai_timer05s--;
        }
        else
        {
            // The int overload of Random.Range returns 20 to 39, so each ship's cycle length
            // varies.
            ai_timer05s = UnityEngine.Random.Range(20, 40);//not to make lag spike
        }
        if (ai_timer5s > 0)
        {
            ai_timer5s--;
        }
        else
        {
            // Every 251 steps the alignment flag is latched from the temp flag, which is then
            // cleared. ai_turretsalligned therefore reflects whether the temp flag was set during
            // the last window.
            ai_timer5s = 250;
            ai_turretsalligned = ai_turretsalligned_temp;
            ai_turretsalligned_temp = false;
        }
        ///TIMER 1s
        if (ai_timer1s > 0)
        {
            ai_timer1s--;
            return;
        }
        else
        {
            ai_timer1s = 50;
        }
        ///TIMER 1s END
        if (!ai_hasbeeninitiated)
        {
            // The "aipowerup" command is sent once per ship, on the first one-second pass that
            // reaches here.
            networkcommand("aipowerup", 0, "");
            ai_hasbeeninitiated = true;
        }
        //ai organ allow move:
        ai_canmove = (spdthr > 0) && blockcount[14] == 0;
        //ai targetting:
        int newtarget = isdisabled ? -1 : gamectrl.targetship(shipid, sensorrange, "enemy");//types: all,station,enemy
        if (newtarget != targetid)
        {
            networkcommand("settargetship", newtarget, "");
        }
        if (targettr != null)
        {
            ai_inrange = (transf.position - targettr.position).sqrMagnitude < ai_maxrange * ai_maxrange;
        }
        int savestate = ai_state;

        // State decision: 0 disabled; no target gives 1 if able to move, otherwise 2; with a
        // target, 4 if unable to move, 7 without turrets, 3 out of range, and 5 or 6 for in range
        // with turrets aligned or not. Example: a target, movement allowed, turrets, in range but
        // not aligned gives 6.
        ai_state = isdisabled ? 0 : ((newtarget < 0) ? ((ai_canmove) ? 1 : 2) : (ai_canmove ? (ai_hasturrets ? (ai_inrange ? (ai_turretsalligned ? 5 : 6) : 3) : 7) : 4));
        if (!gamectrl.allowmove)
        {
            ai_state = 2;//stop ships and save computing power
        }
        // States above 2 count as combat, so only a crossing of that boundary sends a message: 1
        // to 6 sends "aicombatstart", 5 to 2 sends "aicombatend", and 0 to 2 sends nothing.
        if (savestate < 3)//ai not in fight now or not online
        {
            if (ai_state > 2)//start fight
            {
                networkcommand("aicombatstart", 0, "");
            }
        }
        else//in combat
        {
            if (ai_state < 3)//end fight
            {
                networkcommand("aicombatend", 0, "");
            }
        }
    }
    /// <summary>
    /// Leads the shot by flight time t = dist / bulletspeed: the target point moves back by own
    /// velocity times t and forward by the target ship's velocity times t. For example, dist 600 at
    /// speed 300 gives t = 2, so an own velocity of (10,0,0) shifts the aim by -20 on x. Requires
    /// targettr to be set.
    /// </summary>
    bool aimturret(float bulletspeed, COMP_Turret weap, float dist, bool checkobstruction)
    {
        bool turretaligned = false;
        Vector3 shot_pos = targettr.position - (rb.linearVelocity) * dist / bulletspeed;
        if (targettype == 1)
        {
            if (gamectrl.ships.ContainsKey(targetid))//add target speed
            {
                SHIP_Control targetship = gamectrl.ships[targetid];
                shot_pos += targetship.rb.linearVelocity * dist / bulletspeed;
            }
        }
        weap.aim(shot_pos);
        // The obstruction test runs only when the turret already faces the target, and a blocked
        // line clears facingtarget so the result reports not aligned.
        if (checkobstruction && weap.facingtarget)
        {
            bool isobstructed = weap.checkobstruction();
            weap.facingtarget = !isobstructed;
        }
        if (weap.facingtarget)
        {
            turretaligned = true;
        }
        return turretaligned;
    }
    void ai_move()
    {
        // The flip-flop toggles first, so movement runs every second physics step, and only on the
        // steps where it turns false.
        ai_flipflop = !ai_flipflop;//op every 2nd fixedupdate
        if (ai_flipflop == true)
        {
            return;
        }
        if (blockcount[14] > 0)//jammer
        {
            return;
        }
        if (ai_state == 0)
        {
            return;//disabled
        }
        if (ai_state == 2)
        {
            return;//cant move
        }
        if (ai_state == 4)
        {
            return;//cant move
        }
        // ai_checkpoint is kept relative to the ship, so each step subtracts the distance moved
        // since the last step. A jump of more than about 141 units (squared 20000) resets
        // ai_lastpos, so a teleport does not shift the checkpoint.
        Vector3 m_tr = transf.position;
        if ((m_tr - ai_lastpos).sqrMagnitude > 20000)
        {
            ai_lastpos = m_tr;
        }
        ai_checkpoint = ai_checkpoint - m_tr + ai_lastpos;
        ai_lastpos = m_tr;
        // A new checkpoint is chosen only once the current one is within 20 units (squared 400).
        if (ai_checkpoint.sqrMagnitude < 400)
        {
            if (targettype == 0)
            {
                // With no target, the ship heads for a random horizontal point up to 200 units
                // away, plus 20 units ahead.
                Vector2 ra = UnityEngine.Random.insideUnitCircle * 200;
                Vector3 checkplus = new Vector3(ra.x, 0, ra.y);
                ai_checkpoint = checkplus + transf.forward * 20;
            }
            else
            {
                Vector3 targsh_tr = targettr.position;
                Vector3 vectorto = targsh_tr - transf.position;
                // The ship aims past the midpoint toward the target, offset sideways by the
                // distance clamped to 100–300. A target 400 away gives a point 200 ahead and 300
                // to the side, with ai_onleft choosing the side.
                float traveldist = Mathf.Clamp(vectorto.magnitude, 100, 300);
                Vector3 orto = Vector3.Cross(vectorto, Vector3.up);
                Vector3 orto_norm = orto.normalized;
                Vector3 checkplus = orto_norm * traveldist * ((ai_onleft) ? 1 : -1);
                ai_checkpoint = (transf.position + targsh_tr) * 0.5f + checkplus - transf.position;
                Vector3 nextcheck_norm = ai_checkpoint.normalized;
                // The ray starts 15 units out along the new heading so it does not hit the ship
                // itself. If it hits something on ai_layeraicheck, the other side is used, without
                // a second check.
                if (Physics.Raycast(transf.position + nextcheck_norm * 15, nextcheck_norm, vectorto.magnitude - 15, ai_layeraicheck))
                {
                    ai_onleft = !ai_onleft;
                    checkplus = orto_norm * traveldist * ((ai_onleft) ? 1 : -1);
                    ai_checkpoint = (transf.position + targsh_tr) * 0.5f + checkplus - transf.position;
                }
                // Height is matched to the target's height rather than the offset point's.
                ai_checkpoint.y = targsh_tr.y - transf.position.y;
            }
        }
        if (targettype != 0)
        {
            float distto = (transf.position - targettr.position).sqrMagnitude;
            if (distto < 100 * 100)
            {
                // Each branch is exponential smoothing that settles at 20 times the added value:
                // 0.25 gives 5, 1 gives 20, 2.5 gives 50, 5 gives 100, and 50 gives 1000.
                ai_speed = ai_speed * 0.95f + 0.25f;
            }
            else if (distto < 500 * 500)
            {
                ai_speed = ai_speed * 0.95f + 1.0f;
            }
            else if (distto < 1000 * 1000)
            {
                ai_speed = ai_speed * 0.95f + 2.5f;
            }
            else if (distto < 2000 * 2000)
            {
                ai_speed = ai_speed * 0.95f + 5.0f;
            }
            else
            {
                ai_speed = ai_speed * 0.95f + 50f;
            }
        }
        else
        {
            ai_speed = ai_speed * 0.95f + 1.0f;
        }
        // Motion is applied only within 50000 units of the local player and for non-kinematic
        // bodies. The turn rate per call is 3 degrees below speed 21, 30 below 101 and 200 above,
        // which matches the 20 and 100 settle points.
        if ((transf.position - plctrl.transf.position).magnitude < 50000 && !rb.isKinematic)
        {
            Quaternion rtmp = Quaternion.RotateTowards(transf.rotation, Quaternion.LookRotation(ai_checkpoint.normalized), (ai_speed < 21) ? 3 : ((ai_speed < 101) ? 30 : 200));
            rb.MoveRotation(rtmp);
            rb.linearVelocity = transf.forward * ai_speed;
            rb.angularVelocity = Vector3.zero;
        }
    }
    /// <summary>
    /// Uses the squared distance to the nearest of the local player and every active multiplayer
    /// head. Each branch runs only when the level actually changes and returns a timing log line;
    /// otherwise it returns an empty string. A distance exactly on 2000, 11000 or 50000 matches no
    /// branch and keeps the current level.
    /// </summary>
    public string checklevelofdetail(Vector3 playerpos)//update scene culling with distance to player
    {
        float distancetoplayer = (transf.position - playerpos).sqrMagnitude;
        foreach (NETWORK_Control.MPPlayer mppl in netctrl.mpplayers)
        {
            if (mppl.inuse)
            {
                distancetoplayer = Mathf.Min(distancetoplayer, (transf.position - mppl.head.position).sqrMagnitude);
            }
        }
        if (levelofdetail != 0 && distancetoplayer < 2000 * 2000)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            for (int i = 0; i < cubes.Length; i++)
            {
                if (cubes[i].inuse) cubes[i].cube.SetActive(true);
            }
            gameObject.SetActive(true);
            hullparentmesh.SetActive(true);
            wallparent.SetActive(true);
            decksepparatorparent.SetActive(true);
            hullparentcol.SetActive(true);
            lodmesh.SetActive(false);
            levelofdetail = 0;
            stopwatch.Stop();
            return "  Set LOD for  " + shipname + " to 0(no lod) " + stopwatch.ElapsedMilliseconds + " ms\n";
        }
        else if (levelofdetail != 1 && distancetoplayer > 2000 * 2000 && distancetoplayer < 11000 * 11000)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            for (int i = 0; i < cubes.Length; i++)
            {
                if (cubes[i].inuse) cubes[i].cube.SetActive(true);
            }
            gameObject.SetActive(true);
            hullparentmesh.SetActive(false);
            wallparent.SetActive(false);
            decksepparatorparent.SetActive(false);
            hullparentcol.SetActive(true);
            lodmesh.SetActive(true);
            levelofdetail = 1;
            stopwatch.Stop();
            return "  Set LOD for  " + shipname + " to 1(lod for hull) " + stopwatch.ElapsedMilliseconds + " ms\n";
        }
        else if (levelofdetail != 2 && distancetoplayer > 11000 * 11000 && distancetoplayer < 50000f * 50000f)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            for (int i = 0; i < cubes.Length; i++)
            {
                if (cubes[i].inuse) cubes[i].cube.SetActive(false);
            }
            gameObject.SetActive(true);
            hullparentmesh.SetActive(false);
            wallparent.SetActive(false);
            decksepparatorparent.SetActive(false);
            hullparentcol.SetActive(false);
            lodmesh.SetActive(true);
            levelofdetail = 2;
            stopwatch.Stop();
            return "  Set LOD for  " + shipname + " to 2(no blocks) " + stopwatch.ElapsedMilliseconds + " ms\n";
        }
        else if (levelofdetail != 3 && distancetoplayer > 50000f * 50000f)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            for (int i = 0; i < cubes.Length; i++)
            {
                if (cubes[i].inuse) cubes[i].cube.SetActive(false);
            }
            // Level 3 deactivates the whole ship object, and the sub-objects are switched off as
            // well, so reactivation starts from a known state.
            gameObject.SetActive(false);
            hullparentmesh.SetActive(false);
            wallparent.SetActive(false);
            decksepparatorparent.SetActive(false);
            hullparentcol.SetActive(false);
            lodmesh.SetActive(false);
            levelofdetail = 3;
            stopwatch.Stop();
            return "  Set LOD for  " + shipname + " to 3(culled) " + stopwatch.ElapsedMilliseconds + " ms\n";
        }
        return "";
    }
    /// <summary>
    /// While the ship is culled at level 3 and its body is awake, the body's position and rotation
    /// are copied onto the transform; at other levels nothing happens.
    /// </summary>
    public void moveifdisabled()
    {
        if (levelofdetail == 3)//is culled
        {
            if (!rb.IsSleeping())//is moving
            {
                transf.position = rb.position;
                transf.rotation = rb.rotation;
            }
        }
    }
    public Vec3 getplspawnpos()
    {
        // Each axis is rounded to the nearest whole unit before widening to double, so 12.6
        // becomes 13.
        return new Vec3((double)Mathf.RoundToInt(transf.position.x), (double)Mathf.RoundToInt(transf.position.y), (double)Mathf.RoundToInt(transf.position.z));
    }
    /// <summary>
    /// Returns -1 for outside, otherwise a code: 3,000,000 plus pressure for an airlock, 4,000,000
    /// plus pressure for a battle bridge, 1,000,000 plus deck times 1000 plus pressure for a hull
    /// box. Airlocks are checked first, then bridges, then hull boxes.
    /// </summary>
    public int isposinside(Vector3 pos)/// from hullinside checks
    {
        // A quick sphere test of ship length plus 10 rejects far points before any per-volume
        // checks.
        if (Vector3.SqrMagnitude(transf.position - pos) > (shiplength + 10) * (shiplength + 10) + 0f)
        {
            return -1;
        }
        int pressure0 = (planethaso2) ? (100) : 0;
        // An airtight ship's pressure is a tenth of gridid[4].stored capped at 100: 640 stored
        // gives 64. Otherwise it is 100 in breathable planet air, else 0.
        int pressure = (airtight) ? (Mathf.Min(100, Mathf.RoundToInt(gridid[4].stored * 0.1f))) : pressure0;
        foreach (COMP_Airlock airlock in scripts[84].Values)
        {
            if (airlock.isPosInside(pos))
            {
                return 3000000 + ((airlock.ispressurized) ? pressure : pressure0);
            }
        }
        foreach (COMP_BattleBridge bb in scripts[121].Values)
        {
            // Only bridges whose block state is 0 or below are tested, and they report
            // stored-based pressure even on a non-airtight ship.
            if (cubes[bb.BLOCKID].state <= 0)
            {
                if (bb.isPosInside(pos))
                {
                    return 4000000 + Mathf.Min(100, Mathf.RoundToInt(gridid[4].stored * 0.1f));
                }
            }
        }
        for (var i = 0; i < isinsidecenter.Length; i++)
        {
            Vector3 tlinvpos = transf.InverseTransformPoint(pos);
            if (tlinvpos.x > isinsidecenter[i].x && tlinvpos.y > isinsidecenter[i].y && tlinvpos.z > isinsidecenter[i].z &&
            tlinvpos.x < isinsidesize[i].x + isinsidecenter[i].x && tlinvpos.y < isinsidesize[i].y + isinsidecenter[i].y && tlinvpos.z < isinsidesize[i].z + isinsidecenter[i].z)
            {
                // Example: deck 2 with pressure 64 returns 1002064. Box bounds are exclusive on
                // both ends, measured in ship-local space from isinsidecenter by isinsidesize.
                return 1000000 + isinsidedeck[i] * 1000 + pressure;
            }
        }
        return -1;
    }
    /// <summary>
    /// Performs the same exclusive box test as the hull step of isposinside, but on a point already
    /// in ship-local space, with no deck or pressure information.
    /// </summary>
    public bool isinside_localpos(Vector3 localPos)/// from hullinside checks
    {
        for (var i = 0; i < isinsidecenter.Length; i++)
        {
            if (localPos.x > isinsidecenter[i].x && localPos.y > isinsidecenter[i].y && localPos.z > isinsidecenter[i].z &&
            localPos.x < isinsidesize[i].x + isinsidecenter[i].x && localPos.y < isinsidesize[i].y + isinsidecenter[i].y && localPos.z < isinsidesize[i].z + isinsidecenter[i].z)
            {
                return true;
            }
        }
        return false;
    }
    public bool isinsideplanned_globalpos(Vector3 globalpos)/// from constuctionvolume checks
    {
        return isinsideplanned_localpos(transf.InverseTransformPoint(globalpos));
    }
    /// <summary>
    /// The local point is rounded to whole cells first, then tested against each planned volume
    /// with inclusive lower and exclusive upper bounds: x 0 with lx 4 covers cells 0 through 3. An
    /// empty planneddesignvolume always returns false.
    /// </summary>
    public bool isinsideplanned_localpos(Vector3 localpos)/// from constuctionvolume checks
    {
        foreach(Vector6Int pvol in planneddesignvolume)
        {
            Vector3Int lp = localpos.RoundToInt();
            if(lp.x >= pvol.x && lp.x < pvol.x+pvol.lx
                && lp.y >= pvol.y && lp.y < pvol.y+pvol.ly
                && lp.z >= pvol.z && lp.z < pvol.z+pvol.lz
                )
            {
                return true;
            }
        }
        return false;
    }
}
