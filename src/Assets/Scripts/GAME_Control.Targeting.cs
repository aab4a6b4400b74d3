/*
 * Handles the per-tick work of GAME_Control: networking, floating-origin recentring, sun lighting,
 * target picking and enemy wave spawning. Several timers advance by a fixed 0.02 per call, not by
 * measured time, so their periods count calls. Network senders first check netctrl.cansend, and
 * the stats and wave code run only on the server. Target pickers take a ship id and scan the
 * shared ships, planets, asteroid, field and marker collections. Each "next" picker walks its
 * collection in enumeration order after the previous id and wraps to the start. Waves use the
 * current sector's spawn timer and score, and spawndronewave turns a score into ships greedily.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public partial class GAME_Control : MonoBehaviour
{

    /// <summary>
    /// Runs only on the server from the Sandbox stage on, and sends every player's and NPC's
    /// survival stats as one flat int array. Each group in the array is seven ints: id, health,
    /// food/26, water, toilet, sleep, morale. The host's own group goes first with 0 in the id
    /// slot.
    /// </summary>
    private void netpossyncserver_playerstats()
    {
        if (netctrl.gamestage < GameStage.Sandbox || netctrl.isserver == false || netctrl.cansend == false) { return; }

        // The counter starts at 2 and drops 0.02 per call, so a send happens only on the call that
        // takes it below zero, about once per 101 calls.
        net_counter2s -= 0.02f;
        if (net_counter2s < 0)
        {
            net_counter2s = 2;
        } else
        {
            return;
        }

        Msg_6_SyncPlStats plstats = new Msg_6_SyncPlStats();
        List<int> sendarr = new List<int>();
        sendarr.Add(0);
        sendarr.Add(Mathf.RoundToInt(plctrl.playerhealth));
        // Food is divided by 26 before rounding, here and in the two loops below, so all entries
        // share one scale. For example, food 520 goes out as 20.
        sendarr.Add(Mathf.RoundToInt(plctrl.playerfood / 26f));
        sendarr.Add(Mathf.RoundToInt(plctrl.playerwater));
        sendarr.Add(Mathf.RoundToInt(plctrl.playertoilet));
        sendarr.Add(Mathf.RoundToInt(plctrl.playersleep));
        sendarr.Add(Mathf.RoundToInt(plctrl.playermorale));

        // This loop only refreshes the stats_* fields on each in-use multiplayer entry from its
        // host-side stats reference. It adds nothing to the message.
        foreach (var pl in netctrl.mpplayers)
        {
            if (pl.inuse == false) { continue; }

            pl.stats_hp = Mathf.RoundToInt(pl.playerrefhostonly.stats.health);
            pl.stats_food = Mathf.RoundToInt(pl.playerrefhostonly.stats.food / 26f);
            pl.stats_water = Mathf.RoundToInt(pl.playerrefhostonly.stats.water);
            pl.stats_toilet = Mathf.RoundToInt(pl.playerrefhostonly.stats.toilet);
            pl.stats_sleep = Mathf.RoundToInt(pl.playerrefhostonly.stats.sleep);
            pl.stats_morale = Mathf.RoundToInt(pl.playerrefhostonly.stats.morale);
        }


        foreach (var npc in players1)
        {
            // Only entries with a non-negative connid get a group, so the array length is always 7
            // times (1 + number of such entries).
            if (npc.connid < 0) { continue; }

            sendarr.Add(npc.connid);
            sendarr.Add(Mathf.RoundToInt(npc.stats.health));
            sendarr.Add(Mathf.RoundToInt(npc.stats.food / 26f));
            sendarr.Add(Mathf.RoundToInt(npc.stats.water));
            sendarr.Add(Mathf.RoundToInt(npc.stats.toilet));
            sendarr.Add(Mathf.RoundToInt(npc.stats.sleep));
            sendarr.Add(Mathf.RoundToInt(npc.stats.morale));
        }

        plstats.values = sendarr.ToArray();
        netctrl.sendtoclients(plstats, false);
    }

    /// <summary>
    /// Sends the local player's and every ship's and vehicle's position updates. A server sends to
    /// its clients and a client sends to the server.
    /// </summary>
    private void netpossyncserver()
    {
        if (netctrl.cansend == false) { return; }

        // Throttle: the threshold is 1/(g9*10+5). With g9 = 1 it is about 0.0667, so the counter
        // steps 0, 0.02, 0.04, 0.06, then reaches 0.08 and sends, giving one send per five calls.
        if (transfercounter < 1f / (datactrl.appsettings.g9 * 10 + 5))
        {
            transfercounter += (0.02f);
            return;
        } else
        {
            transfercounter = 0;
        }


        // A null result here, and a null from each ship or vehicle below, means that object has
        // nothing to send and is left out.
        int[] plmsg = plctrl.networkupdate();

        List<Msg_16_Updspos> shipmsgs = new List<Msg_16_Updspos>();
        foreach (var a in ships.Values)
        {
            if (a == null) { continue; }
            var sendms = a.networkupdate();
            if (sendms != null) { shipmsgs.Add(sendms); }
        }

        List<Msg_36_Updvpos> vehiclemsgs = new List<Msg_36_Updvpos>();
        foreach (var a in vehicles.Values)
        {
            if (a is null) { continue; }
            var sendms = a.networkupdate();
            if (sendms != null) { vehiclemsgs.Add(sendms); }
        }

        // A lone player update, a lone ship or a lone vehicle goes out as its own message type.
        // Every other non-empty mix is bundled into one Msg_33 whose arrays may be empty. When
        // nothing changed, no branch matches and nothing is sent.
        if (plmsg != null && shipmsgs.Count == 0 && vehiclemsgs.Count == 0) //only player
        {
            Msg_0_Plpos sendplayer = new Msg_0_Plpos() { p = plmsg };

            if (netctrl.isserver) { netctrl.sendtoclients(sendplayer, false); }
            else { netctrl.sendtoserver(sendplayer, false); }
        }
        else if (plmsg == null && shipmsgs.Count == 1 && vehiclemsgs.Count == 0) //only 1 ship
        {
            if (netctrl.isserver) { netctrl.sendtoclients(shipmsgs[0], false); }
            else { netctrl.sendtoserver(shipmsgs[0], false); }
        }
        else if (plmsg == null && shipmsgs.Count == 0 && vehiclemsgs.Count == 1) //only 1 vehicle
        {
            if (netctrl.isserver) { netctrl.sendtoclients(vehiclemsgs[0], false); }
            else { netctrl.sendtoserver(vehiclemsgs[0], false); }
        }
        else if (plmsg != null || shipmsgs.Count > 0 || vehiclemsgs.Count > 0) //custom update with arrays
        {
            Msg_33_Updapos allmsg = new Msg_33_Updapos()
            {
                pl = plmsg,
                s = shipmsgs.ToArray(),
                v = vehiclemsgs.ToArray()
            };

            if (netctrl.isserver) { netctrl.sendtoclients(allmsg, false); }
            else { netctrl.sendtoserver(allmsg, false); }
        }
    }


    /// <summary>
    /// Every ship consumes power on every call, even when sending is off. Only the non-null stat
    /// changes are collected and broadcast together in one message.
    /// </summary>
    private void shipsconsumepower()
    {
        List<ShStatsSerialized> syncsmsgs = new List<ShStatsSerialized>();
        foreach (var a in ships.Values)
        {
            var m = a.consumepower();
            if (m != null) { syncsmsgs.Add(m); }
        }

        if (netctrl.cansend && syncsmsgs.Count > 0)
        {
            netctrl.sendtoclients(new Msg_23_Updshipstats() { change = syncsmsgs.ToArray() });
        }
    }

    private void timecontrol()
    {
        // Playtime is counted in hundred-thousandths of a second and rounded each call. For
        // example, a deltaTime of 0.016 adds 1600.
        univ.playtime += Mathf.RoundToInt(Time.deltaTime * 100000f);
    }

    /// <summary>
    /// In multiplayer this does nothing, so time keeps running for all peers. UnpauseGame below
    /// resets the time scale no matter the mode.
    /// </summary>
    public void PauseGame()
    {
        if (!netctrl.ismultiplayer)
            Time.timeScale = 0;

    }

    public void UnpauseGame()
    {
        Time.timeScale = 1;
    }

    /// <summary>
    /// Floating origin: once the player is more than universescale from the local origin on any
    /// axis, the world is shifted back by whole multiples of universescale.
    /// </summary>
    public void grandparentcontrol() //center everything on player or client
    {

        Vector3 somepos = pltransf.position;

        if (Mathf.Abs(somepos.x) > universescale || Mathf.Abs(somepos.y) > universescale || Mathf.Abs(somepos.z) > universescale)
        {
            Vec3 offsetx = new Vec3(pltransf.position);
            // Each axis is divided by universescale and rounded to whole cells. For example, with
            // universescale 1000 a player at x = 1600 gives 1.6, which rounds to 2. Every object
            // then moves by -2000 and the player ends near x = -400.
            offsetx.x = Math.Round(offsetx.x / universescale);
            offsetx.y = Math.Round(offsetx.y / universescale);
            offsetx.z = Math.Round(offsetx.z / universescale);
            // center3 moves by the same cell offset as the objects below. That keeps getunivcoord,
            // the universe origin in local space, lined up with the shifted scene.
            univ.center3 -= offsetx;
            Vector3 offsetxf = offsetx.getVector3();

            // Only the direct children of gamelists[1] to gamelists[7] are moved, and their own
            // children follow through the transform hierarchy. Index 0 is not shifted.
            for (int i = 1; i <= 7; i++)
            {
                for (int j = 0; j < gamelists[i].transform.childCount; j++)
                {
                    gamelists[i].transform.GetChild(j).position -= (offsetxf * universescale);
                }
            }

            foreach (var am in markers.Values)
            {
                am.transf.position -= (offsetxf * universescale);
            }

            // The PDA sector position and the sun are recomputed after the shift because both
            // depend on center3.
            pdactrl.setposinsector();
            orientgloballight();


            // Remote players get the same world-unit offset so their parented positions stay in
            // step with the moved scene.
            if (netctrl.cansend)
            {
                foreach(var pl in netctrl.mpplayers)
                {
                    if (pl.inuse == false) { continue; }
                    pl.parentoffset(offsetxf * universescale);
                }
            }

        }
        
    }

    /// <summary>
    /// Converts center3 (cells) to world units in double precision.
    /// </summary>
    public Vec3 getunivcoord()
    {
        return univ.center3 * (double)(universescale);
    }

    /// <summary>
    /// Puts the global light at the universe origin, aims it at the player and sets its brightness
    /// from the player's distance.
    /// </summary>
    private void orientgloballight()
    {
        lighttransf.position = getunivcoord().getVector3();
        lighttransf.LookAt(pltransf);

        // Distance is expressed as a percentage of sectorsize, so 12 means 12% of a sector.
        float distance = Vector3.Magnitude(lighttransf.position - pltransf.position) / univ.sectorsize;
        distance *= 100f;

        float intensity = 2; //2 max
        float flareintensity = 12; //12 max

        // The bands are piecewise linear and roughly meet at their edges: 12/7 at 10, 5/5 at 15,
        // 2/3 at 20, about 1/2 at 25, about 0.4/1 at 40, and 0.4/0.1 from 50 on. Worked example at
        // distance 12: flare 5 + 7 × 0.6 = 9.2 and intensity 5 + 2 × 0.6 = 6.2, which are then
        // halved to 4.6 and 3.1.
        if (distance < 10)
        {
            flareintensity = 12;
            intensity = 7;
        }
        else if (distance < 15)
        {
            flareintensity = 5f + 7f * (3 - distance / 5);
            intensity = 5f + 2f * (3 - distance / 5);
        }
        else if (distance < 20)
        {
            flareintensity = 2f + 3f * (4 - distance / 5);
            intensity = 3f + 2f * (4 - distance / 5);
        }
        else if (distance < 25)
        {
            flareintensity = 1f + 1f * (5 - distance / 5);
            intensity = 2f + 1f * (5 - distance / 5);
        }
        else if (distance < 40)
        {
            flareintensity = 0.4f + 0.6f * (2.66f - distance / 15);
            intensity = 1f + 1f * (2.66f - distance / 15);
        }
        else if (distance < 50)
        {
            flareintensity = 0.4f;
            intensity = 0.1f + 0.9f * (5f - distance / 10);
        }
        else
        {
            flareintensity = 0.4f;
            intensity = 0.1f;
        }

        globallight.intensity = intensity / 2f;
        lensflare.brightness = flareintensity / 2f;


    }    

    /// <summary>
    /// Returns the id of the nearest ship around shipid that passes the filter, or -1 if none
    /// passes or the filter string is not recognised. shipid must be a key in ships.
    /// </summary>
    public int targetship(int shipid, int range, string enemyfriendly) //enemyfriendly: any, enemy, friendly and neutral
    {
        var targetsource = ships[shipid];
        // Squared range is compared with sqrMagnitude to avoid square roots. Space stations are
        // exempt from the range check and can be picked at any distance.
        range *= range;

        float mindist = Single.MaxValue;
        int targetid = -1;
        foreach (var tr in ships)
        {
            var shipval = tr.Value;

            float distloc = (targetsource.gameObject.transform.position - shipval.gameObject.transform.position).sqrMagnitude;
            if (distloc > range && shipval.shipclass != "spacestation") { continue; }

            if (shipid == shipval.shipid) { continue; }

            // politics is indexed [source faction, other faction]. "enemy" needs a value below
            // -199, "friendly" needs above 200 or the same faction, and "neutral" needs -200 to
            // 200 with a different faction. Only "any" and "wreckage" skip the isdisabled == false
            // test, and "wreckage" requires a disabled, unexplored ship.
            int faction = univ.politics[targetsource.shipfaction, shipval.shipfaction];
            bool friend = targetsource.shipfaction == shipval.shipfaction;


            if (enemyfriendly == "enemy")
            {
                if (shipval.isdisabled == false && faction < -199 && distloc < mindist)
                {
                    mindist = distloc;
                    targetid = shipval.shipid;
                }
            }
            else if (enemyfriendly == "friendly")
            {
                if (shipval.isdisabled == false && (faction > 200 || friend))
                    if (distloc < mindist)
                    {
                        mindist = distloc;
                        targetid = shipval.shipid;
                    }
            }
            else if (enemyfriendly == "neutral")
            {
                if (shipval.isdisabled == false && faction >= -200 && faction <= 200 && friend == false)
                    if (distloc < mindist)
                    {
                        mindist = distloc;
                        targetid = shipval.shipid;
                    }
            }
            else if (enemyfriendly == "wreckage")
            {

                if (shipval.isdisabled == true && shipval.isexplored == false && distloc < mindist)
                {
                    mindist = distloc;
                    targetid = shipval.shipid;
                }
            }
            else if (enemyfriendly == "any")
            {
                if (distloc < mindist)
                {
                    mindist = distloc;
                    targetid = shipval.shipid;
                }
                
            }
        }


        return targetid;
    }

    /// <summary>
    /// Cycles to the next ship after previd in ships enumeration order. It keeps only ships in
    /// range (stations exempt) whose relation to the source falls in the same band as previd's.
    /// With a negative previd it falls back to the nearest ship of any kind.
    /// </summary>
    public int targetnextship(int shipid, int range, int previd)
    {
        if (previd < 0) { return targetship(shipid, range, "any"); }

        var targetsource = ships[shipid];
        var pos = targetsource.gameObject.transform.position;
        // The band comes from the previous target. Enemy is below -5, friendly is above 3, and
        // neutral is -5 to 3, which are different cut-offs from targetship. For example, pol =
        // -300 makes only ships below -5 eligible. Disabled ships are not filtered out here.
        int pol = univ.politics[targetsource.shipfaction, ships[previd].shipfaction];

        range *= range;

        bool reached = false;
        foreach (var shipval in ships)
        {
            if (shipid == shipval.Key) { continue; }
            if (shipval.Key == previd) { reached = true; continue; }
            if (!reached) { continue; }

            float distloc = (pos - shipval.Value.gameObject.transform.position).sqrMagnitude;
            if (distloc > range && shipval.Value.shipclass != "spacestation") { continue; }

            int faction = univ.politics[targetsource.shipfaction, shipval.Value.shipfaction];
            
            bool fri = (pol < -5 && faction < -5); //all enemies
            bool fri2 = (pol > 3 && faction > 3); //all friendlies
            bool fri3 = (pol >= -5 && faction >= -5 && pol <= 3 && faction <= 3); //all neutrals
            if (fri || fri2 || fri3)
            {
                return shipval.Key;
            }
        }


        // Wrap-around pass: scans from the start up to previd. If nothing qualifies on either
        // side, previd itself is returned.
        foreach (var shipval in ships)
        {
            if (shipid == shipval.Key) { continue; }
            if (shipval.Key == previd) { break; }

            float distloc = (pos - shipval.Value.gameObject.transform.position).sqrMagnitude;
            if (distloc > range && shipval.Value.shipclass != "spacestation") { continue; }

            var targetship = shipval.Value;
            int faction = univ.politics[targetsource.shipfaction, targetship.shipfaction];


            bool fri = (pol < -5 && faction < -5); //all enemies
            bool fri2 = (pol > 3 && faction > 3); //all friendlies
            bool fri3 = (pol >= -5 && faction >= -5 && pol <= 3 && faction <= 3); //all neutrals
            if (fri || fri2 || fri3)
            {
                return shipval.Key;
            }
        }

        return previd;
    }

    /// <summary>
    /// Picks the planet nearest to the ship, with no range limit. Returns -1 when there are no
    /// planets.
    /// </summary>
    public int targetplanet(int shipid)
    {
        Vector3 fieldpos = ships[shipid].transf.position;

        float mindist = Single.MaxValue;
        int planetid = -1;

        //planets
        foreach (var val in planets)
        {
            float distloc = (fieldpos - val.Value.transform.position).sqrMagnitude;

            if (distloc < mindist)
            {
                mindist = distloc;
                planetid = val.Key;
            }
        }

        return planetid;
    }

    /// <summary>
    /// Steps to the planet after previd in enumeration order, matching by gameObject, with no
    /// distance filter. previd must be a key in planets.
    /// </summary>
    public int targetnextplanet(int shipid, int previd)
    {
        if (previd < 0) { return targetplanet(shipid); }


        var planetlast = planets[previd].gameObject;
        bool reached = false;

        foreach (var kvp in planets)
        {
            if (reached == false)
            {
                if (kvp.Value.gameObject == planetlast)
                {
                    reached = true;
                }
                continue;
            }

            return kvp.Key;
        }

        // Wrap: this loop returns the first planet unless that planet is the previous one, in
        // which case it breaks and previd is kept.
        foreach (var kvp in planets)
        {

            if (kvp.Value.gameObject == planetlast)
            {
                break;
            }
            return kvp.Key;
        }
        return previd;
    }

    /// <summary>
    /// Picks the nearest static asteroid within range and returns its dictionary key, or -1. The
    /// &gt;= test keeps the earlier entry on equal distances.
    /// </summary>
    public int targetstaticasteroid(int shipid, float range)
    {
        Vector3 fieldpos = ships[shipid].transf.position;
        range *= range;
        int id = -1;
        float mindist = float.MaxValue;

        foreach (var val in staticasteroids)
        {
            float distloc = (fieldpos - val.Value.asteroid.transform.position).sqrMagnitude;
            if (distloc > range) { continue; }
            if (distloc >= mindist) { continue; }
            mindist = distloc;
            id = val.Key;   
        }

        return id;
    }

    /// <summary>
    /// Same nearest-in-range search over active asteroids, returning each asteroid's own id field.
    /// </summary>
    public int targetasteroid(int shipid, float range)
    {
        Vector3 fieldpos = ships[shipid].transf.position;
        range *= range;
        int id = -1;
        float mindist = float.MaxValue;

        foreach (var val in asteroids.Values)
        {
            float distloc = (fieldpos - val.transf.position).sqrMagnitude;
            if (distloc > range) { continue; }
            if (distloc >= mindist) { continue; }
            mindist = distloc;
            id = val.id;
        }

        return id;
    }

    /// <summary>
    /// Returns Vector2Int where x = type (18 = Active_Asteroid, 3 = Active_StaticAsteroid, 0 = nothing). y = id
    /// </summary>
    /// <param name="shipid"></param>
    /// <param name="range"></param>
    /// <returns></returns>
    public Vector2Int targetasteroidcombined(int shipid, float range)
    {
        // Active asteroids are scanned first. A static one replaces the pick only when strictly
        // closer, so a tie goes to the active asteroid. With nothing in range the result is (0,
        // -1).
        Vector3 fieldpos = ships[shipid].transf.position;
        range *= range;

        int id = -1;
        int type = 0; // 0 - none, 18 - Active, 3 - Static

        float mindist = float.MaxValue;

        foreach (var val in asteroids.Values)
        {
            float distloc = (fieldpos - val.transf.position).sqrMagnitude;
            if (distloc > range) { continue; }
            if (distloc >= mindist) { continue; }
            mindist = distloc;
            id = val.id;
            type = 18;
        }

        foreach (var val in staticasteroids.Values)
        {
            float distloc = (fieldpos - val.asteroid.transform.position).sqrMagnitude;
            if (distloc > range) { continue; }
            if (distloc >= mindist) { continue; }
            mindist = distloc;
            // The static id here is index, and targetnextasteroidcombined later uses that value as
            // a staticasteroids key.
            id = val.index;
            type = 3;
        }

        Vector2Int output = new Vector2Int(type, id);
        return output;
    }
    /// <summary>
    /// Returns Vector2Int where x = type (18 = Active_Asteroid, 3 = Active_StaticAsteroid, 0 = nothing). y = id
    /// </summary>
    /// <param name="shipid"></param>
    /// <param name="range"></param>
    /// <param name="previd"></param>
    /// <param name="prevtype"></param>
    /// <returns></returns>
    public Vector2Int targetnextasteroidcombined(int shipid, float range, int previd, int prevtype)
    {
        // Order of the search: the in-range item after the previous one in its own collection,
        // then the first in-range item of the other type, then a wrap to the first in-range item
        // of the same type. With prevtype other than 3 or 18 no branch runs and the input pair is
        // returned.
        if (previd < 0) { return targetasteroidcombined(shipid, range); }

        GameObject lastast;

        // The previous asteroid is looked up by key to get its GameObject. A missing key throws.
        if (prevtype == 18)
        {
            lastast = asteroids[previd].obj;
        }
        else if (prevtype == 3)
        {
            lastast = staticasteroids[previd].asteroid;
        }
        else
        {
            lastast = null;
        }

        Vector3 fieldpos = ships[shipid].transf.position;
        range *= range;


        //NEXT

        if (prevtype == 3)
        {
            bool reachedprevious = false;
            foreach (var ast in staticasteroids.Values)
            {
                float distloc = (fieldpos - ast.asteroid.transform.position).sqrMagnitude;
                if (distloc > range) { continue; }

                // The previous asteroid counts as "reached" only if it is itself still in range.
                // If it has drifted out, this pass returns nothing and the search moves to the
                // other type.
                if (reachedprevious == false)
                {
                    if (ast.asteroid == lastast)
                    {
                        reachedprevious = true;
                    }
                    continue;
                }

                return new Vector2Int(3, ast.index);
            }
            foreach (var ast in asteroids.Values)
            {
                float distloc = (fieldpos - ast.transf.position).sqrMagnitude;
                if (distloc > range) { continue; }
                return new Vector2Int(18, ast.id);
            }

            //CYCLE
            foreach (var ast in staticasteroids.Values)
            {
                // The wrap can return the previous asteroid again when it is the only in-range one
                // of its type.
                float distloc = (fieldpos - ast.asteroid.transform.position).sqrMagnitude;
                if (distloc > range) { continue; }

                return new Vector2Int(3, ast.index);
            }
        }
        else if (prevtype == 18)
        {
            bool reachedprevious = false;
            foreach (var ast in asteroids.Values)
            {
                float distloc = (fieldpos - ast.transf.position).sqrMagnitude;
                if (distloc > range) { continue; }

                if (reachedprevious == false)
                {
                    if (ast.obj == lastast)
                    {
                        reachedprevious = true;
                    }
                    continue;
                }

                return new Vector2Int(18, ast.id);
            }

            foreach (var ast in staticasteroids.Values)
            {
                float distloc = (fieldpos - ast.asteroid.transform.position).sqrMagnitude;
                if (distloc > range) { continue; }
                return new Vector2Int(3, ast.index);
            }

            //CYCLE
            foreach (var ast in asteroids.Values)
            {
                float distloc = (fieldpos - ast.transf.position).sqrMagnitude;
                if (distloc > range) { continue; }
                return new Vector2Int(18, ast.id);
            }

        }

        //NEXT NOT FOUND - RESET TO IT

        return new Vector2Int(prevtype, previd);
    }



    /// <summary>
    /// Picks the nearest asteroid location with no range limit. The id is parsed from the text
    /// after the first '-' in its object name, for example "field-4" gives 4. A name without '-'
    /// and a number throws.
    /// </summary>
    public int targetafield(int shipid)
    {
        Vector3 fieldpos = ships[shipid].transf.position;

        float mindist = Single.MaxValue;
        int fieldid = -1;

        foreach (var val in asteroidlocations)
        {
            float distloc = (fieldpos - val.position).sqrMagnitude;

            if (distloc < mindist)
            {
                mindist = distloc;
                fieldid = int.Parse(val.gameObject.name.Split('-')[1]);
            }
        }

        return fieldid;
    }

    /// <summary>
    /// previd is used as a position in asteroidlocations while ids come from the names, so each
    /// name's number is expected to match its position.
    /// </summary>
    public int targetnextafield(int shipid, int previd)
    {
        if (previd < 0) { return targetafield(shipid); }


        var fieldlast = asteroidlocations[previd];
        bool reached = false;

        foreach (var fl in asteroidlocations)
        {
            if (reached == false)
            {
                if (fl == fieldlast)
                {
                    reached = true;
                }
                continue;
            }

            return int.Parse(fl.gameObject.name.Split('-')[1]);
        }

        // Wraps to the first location unless that one is the previous location, in which case
        // previd is kept.
        foreach (var fl in asteroidlocations)
        {

            if (fl == fieldlast)
            {
                break;
            }
            return int.Parse(fl.gameObject.name.Split('-')[1]);
        }
        return previd;
    }

    /// <summary>
    /// Picks the nearest marker, skipping markers with an empty image array, with no range limit.
    /// Returns -1 if none.
    /// </summary>
    public int targetmarker(int shipid)
    {
        Vector3 fieldpos = ships[shipid].transf.position;

        float mindist = Single.MaxValue;
        int aid = -1;
        foreach (var val in markers.Values)
        {
            if (val.image.Length <= 0) { continue; }
            float distloc = (fieldpos - val.transf.position).sqrMagnitude;

            if (distloc < mindist)
            {
                mindist = distloc;
                aid = val.id;
            }
        }

        return aid;
    }

    /// <summary>
    /// If previd is not among the markers with images, the first pass never reaches it. The second
    /// pass then returns the first marker with an image.
    /// </summary>
    public int targetnextmarker(int shipid, int previd)
    {
        if (previd < 0) { return targetmarker(shipid); }

        bool reached = false;

        foreach (var val in markers.Values)
        {
            if (val.image.Length <= 0) { continue; }
            if (reached == false)
            {
                if (val.id == previd)
                {
                    reached = true;
                }
                continue;
            }

            return val.id;
        }

        foreach (var val in markers.Values)
        {
            if (val.image.Length <= 0) { continue; }
            if (val.id == previd) { break; }
            return val.id;
        }
        return previd;
    }

    /// <summary>
    /// Unlike the other "next" pickers, the previous asteroid is matched by id whatever its range,
    /// and only later entries are range-checked.
    /// </summary>
    public int targetnextasteroid(int shipid, int previd, float range)
    {
        if (previd < 0) { return targetasteroid(shipid, range); }

        bool reached = false;


        Vector3 fieldpos = ships[shipid].transf.position;
        range *= range;

        foreach (var val in asteroids.Values)
        {
            if (reached == false)
            {
                if (val.id == previd)
                {
                    reached = true;
                }
                continue;
            }

            float nextdist = (fieldpos - val.transf.position).sqrMagnitude;
            if (nextdist > range) { continue; }

            return val.id;
        }

        // Wrap pass: the range test comes before the id test. So an out-of-range previd does not
        // stop the loop, while an in-range one returns -1 when it is the first in-range asteroid.
        foreach (var val in asteroids.Values)
        {
            float distloc = (fieldpos - val.transf.position).sqrMagnitude;
            if (distloc > range) { continue; }

            if (val.id == previd) { break; }
            return val.id;
        }

        // -1 here clears the target instead of keeping previd.
        return -1;
    }



    /// <summary>
    /// Asks each ship's cockpit, except ignoreid, to refresh the target stats display. Unless
    /// onlydmg is set, it also refreshes the target info display.
    /// </summary>
    public void updatetargetstats(bool onlydmg, int ignoreid)
    {
        foreach (var sh in ships.Values)
        {
            if (sh.shipid == ignoreid) { continue; }

            sh.cockpitupdate("upddisptrgtstats");
            if (!onlydmg)
            {
                sh.cockpitupdate("upddisptrgtinfo");
            }
        }
    }

    public void onShipDesignChenged(int shipid)
    {
        // Does nothing when no handler is subscribed.
        onShipDesignChengedCb?.Invoke(shipid);
    }



    /// <summary>
    /// Pushes the current sector's spawn timer forward by 7200 so a wave comes at once.
    /// wave_onupdate caps the timer at the interval on its next call and spawns unless the player
    /// is in a safe area. Returns false when waves are not active on this server.
    /// </summary>
    public bool rushwave()
    {
        if (netctrl.gamestage < GameStage.Sandbox || netctrl.isserver == false) { return false; }
        if (canvctrl.waveinterval == 0 || univ.wavedifficulty == 0) { return false; }
        if (univ == null || univ.currentsectorref == null) { Debug.LogWarning("Null universe/sector for wavespawner"); return false; }

        univ.currentsectorref.dronespawntime += 7200;

        return true;
    }

    /// <summary>
    /// Server-side wave timer: advances the sector's spawn time, shows countdown warnings, and
    /// spawns a wave when the interval is reached outside a safe area.
    /// </summary>
    private void wave_onupdate()
    {
        if (netctrl.gamestage < GameStage.Sandbox || netctrl.isserver == false) { return; }
        if (canvctrl.waveinterval == 0 || univ.wavedifficulty == 0) { return; }
        if (univ == null || univ.currentsectorref == null) { Debug.LogWarning("Null universe/sector for wavespawner"); return; }

        Stored_Sector sector = univ.currentsectorref;
        if (sector.cleared) { return; }

        var gdata = datactrl.gametypedata[univ.gametype];
        if (gdata._shipscores.Length == 0 || sector.wavescore < 1) { return; }

        // The timer runs ten times faster when any player-faction ship has at least one block
        // counted in blockcount[7].
        int speedm = 1;
        foreach (var val in ships.Values)
        {
            if (val.shipfaction != plctrl.playerfaction) { continue; }
            if (val.blockcount[7] < 1) { continue; }
            speedm = 10;
            break;
        }

        sector.dronespawntime += speedm;

        // Safe area means in atmosphere, globalspeed2 above 90000, or the player's head within
        // 3000 units of a space station (9000000 = 3000²). Spawning waits in a safe area, but the
        // timer keeps running up to its cap.
        dronesafearea = plctrl.inatmosphere || plctrl.globalspeed2 > 90000;

        if (!dronesafearea)
        {
            foreach (var val in ships.Values)
            {
                if (val.shipclass != "spacestation") { continue; }
                if ((refs.pl.head.position - val.transf.position).sqrMagnitude < 9000000) { dronesafearea = true; break; }
            }
        }



        canvctrl.waveinterval = Mathf.Clamp(canvctrl.waveinterval, 0, 5);
        // waveinterval 1 to 4 gives 3000, 1800, 1200 or 600 timer units. 0 never reaches here
        // because of the early return. A non-negative force_wave_interval_minutes from the game
        // type overrides this with minutes × 60.
        int intervals = new int[] { 0, 50 * 60, 30 * 60, 20 * 60, 10 * 60 }[canvctrl.waveinterval];
        if (gdata.force_wave_interval_minutes > -1) 
        {
            intervals = gdata.force_wave_interval_minutes * 60;
        }

        // The cap keeps a rushed or safe-area timer at exactly the interval, so the wave spawns on
        // the first call outside a safe area.
        if (sector.dronespawntime > intervals) { sector.dronespawntime = intervals; }



        string pretext = "<color=yellow>Enemy task force inbound in </color><color=red>";
        string edtext = (dronesafearea) ? "</color><color=blue> (Safe area)</color>" : "</color>";
        int currentpost = intervals - sector.dronespawntime;
        sector.dronelefttime = currentpost;



        // Each warning fires once, on the step that takes the remaining time from above the mark
        // to at or below it. Adding speedm keeps a 10-unit step from skipping it, for example 15
        // to 5 with speedm 10.
        if (currentpost + speedm > 10 && currentpost <= 10)
        {
            var text = pretext + "10 seconds." + edtext;
            plctrl.popuptitle(text);
            if (netctrl.cansend) { netctrl.sendtoclients(new Msg_10_Chat() { text = text, title = true }); }
        }

        if (currentpost + speedm > 60 && currentpost <= 60)
        {
            var text = pretext + "1 minute. " + edtext;
            plctrl.popuptitle(text);
            if (netctrl.cansend) { netctrl.sendtoclients(new Msg_10_Chat() { text = text, title = true }); }
        }

        if (currentpost + speedm > 300 && currentpost <= 300)
        {
            var text = pretext + "5 minutes." + edtext;
            plctrl.popuptitle(text);
            if (netctrl.cansend) { netctrl.sendtoclients(new Msg_10_Chat() { text = text, title = true }); }
        }

        if (currentpost + speedm > 600 && currentpost <= 600)
        {
            var text = pretext + "10 minutes." + edtext;
            plctrl.popuptitle(text);
            if (netctrl.cansend) { netctrl.sendtoclients(new Msg_10_Chat() { text = text, title = true }); }
        }



        // A spawn resets the timer and counts the wave. The 5th wave warns of an armada. Every
        // wave from the 6th on announces it and spawns at 1.5× strength. Strength is
        // wavedifficulty × 0.5 × boss multiplier, for example difficulty 2 gives 1.0 or 1.5.
        if (!dronesafearea && sector.dronespawntime >= intervals)
        {
            sector.dronespawntime = 0;
            sector.wavesspawned++;
            float boss_mult = (sector.wavesspawned > 5) ? 1.5f : 1f;

            if (sector.wavesspawned == 5)
            {
                string text = "<color=yellow>Ship</color>: Large armada detected\non long range sensors.";
                plctrl.printinchat(text);
                if (netctrl.cansend) { netctrl.sendtoclients(new Msg_10_Chat() { text = text }); }
            }

            if (sector.wavesspawned >= 6)
            {
                string text = "<color=yellow>Ship</color>: Large armada ARRIVED!";
                plctrl.printinchat(text);
                if (netctrl.cansend) { netctrl.sendtoclients(new Msg_10_Chat() { text = text }); }
            }

            spawndronewave(univ.wavedifficulty * 0.5f * boss_mult);
        }
    }


    /// <summary>
    /// Builds a preview of normal and boss waves for a sector at a given distance. It uses the same
    /// greedy split as spawndronewave, but starts from the game type's sector score table instead
    /// of sector.wavescore.
    /// </summary>
    public string getwavesectorinfo(float distance)
    {
        var d = datactrl.gametypedata[univ.gametype];
        var sectorrates = d._sectorscores;
        // The distance picks a table entry: (distance - 0.05) × (length - 1), clamped and rounded.
        // For example, with 11 entries a distance of 0.55 gives 5.
        int sectorscore = Mathf.RoundToInt(sectorrates[Mathf.RoundToInt(Mathf.Clamp((distance - 0.05f) * (sectorrates.Length - 1), 0, sectorrates.Length - 1))]);
        List<string> str = new List<string>();

        var temps = sectorscore;

        str.Add("Wave data(" + temps + "):");
        // Greedy split in _shipscores order: each design takes as many whole copies as fit, and
        // any remainder is dropped. For example, score 250 with costs 100 then 30 gives 2 of the
        // first (50 left), then 1 of the second (20 left over).
        foreach (var m1 in d._shipscores)
        {
            var worth = Mathf.FloorToInt(temps / m1.i);
            if (worth <= 0) { continue; }

            var name = datactrl.designdata[m1.s].shipname;

            str.Add("\n\t" + worth + "x " + name);

            temps -= worth * m1.i;
        }

        temps = Mathf.RoundToInt(sectorscore * 1.5f);
        str.Add("\nBoss wave data(" + temps + "):");
        foreach (var m1 in d._shipscores)
        {
            var worth = Mathf.FloorToInt(temps / m1.i);
            if (worth <= 0) { continue; }

            var name = datactrl.designdata[m1.s].shipname;

            str.Add("\n\t" + worth + "x " + name);

            temps -= worth * m1.i;
        }

        return String.Join("", str);
    }


    /// <summary>
    /// Turns the sector's wave score × multiplier into spawn counts with the same greedy split,
    /// then spawns them.
    /// </summary>
    public void spawndronewave(float multiplier)
    {
        if (univ == null || univ.currentsectorref == null) { Debug.LogWarning("Null universe/sector for spawndronewave"); return; }
        Stored_Sector sector = univ.currentsectorref;

        var d = datactrl.gametypedata[univ.gametype];
        if (d._shipscores.Length == 0 || sector.wavescore < 1) { return; }

        int temps = Mathf.RoundToInt(sector.wavescore * multiplier);

        List<IntString> tospawn = new List<IntString>();
        foreach (var m1 in d._shipscores)
        {
            var worth = Mathf.FloorToInt(temps / m1.i);
            if (worth <= 0) { continue; }

            tospawn.Add(new IntString() { i = worth, s = m1.s });

            temps -= worth * m1.i;
        }

        spawndronewave(tospawn);
    }

    public void spawndronewave(List<IntString> tospawn)
    {
        // The fight point is 1000 to 1999 units away on x and z and 100 to 199 on y, since the
        // integer Random.Range excludes its maximum. Each axis sign is flipped at random, and the
        // point is relative to the player.
        Vec3 fightpos = new Vec3(UnityEngine.Random.Range(1000, 2000), UnityEngine.Random.Range(100, 200), UnityEngine.Random.Range(1000, 2000));
        if (UnityEngine.Random.Range(0, 2) == 1) { fightpos.x *= -1; }
        if (UnityEngine.Random.Range(0, 2) == 1) { fightpos.y *= -1; }
        if (UnityEngine.Random.Range(0, 2) == 1) { fightpos.z *= -1; }

        Vec3 pos = new Vec3(pltransf.position) + fightpos;

        int totalspawned = 0;

        // waveships holds only the ids from the latest wave.
        waveships.Clear();

        for (int i = 0; i < tospawn.Count; i++)
        {
            var v = tospawn[i];

            int count = v.i;
            totalspawned += count;

            for (int j = 0; j < count; j++)
            {
                // Ships fan out around the fight point at (j+1, i+1, j+1) × 200, negated for even
                // j. For example i=0, j=0 gives (-200, -200, -200) and j=1 gives (400, 200, 400).
                // The name letter is 'A' to 'Y'.
                int spawnedshipid = spawnship(v.s, 3, true, true, "$shipname " + (char)UnityEngine.Random.Range(65, 90) + "$shipid", pos + new Vec3(j + 1, i + 1, j + 1) * 200 * (-1 + (j % 2) * 2), new Vec3(), univ.center3, true);
                waveships.Add(spawnedshipid);
            }
        }


        // The message is sent even for an empty list, and it then reads "0 ship".
        string text = "<color=red>Enemy task force (" + totalspawned + " ship" + (totalspawned > 1 ? "s" : "") + ") entered the system.</color>";

        plctrl.popuptitle(text);
        if (netctrl.cansend) { netctrl.sendtoclients(new Msg_10_Chat() { text = text, title = true }); }
    }

}
