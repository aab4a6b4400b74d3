/*
 * Converts a ship to and from a Data_Shipclass record made mostly of delimited strings, and
 * supports hull editing. saveship flattens transform, blocks and their per-block stores, system
 * switches, grid levels, breaches and shields into that record. loadgridssystemsblocks parses a
 * record back: it expands template names, rebuilds the cubes array through loadcube, and then runs
 * the recalculation calls. A saved target is resolved later by the trygettarget coroutine, and the
 * tryload fields carry it until then. The template* fields link the two directions: a load stores
 * a design name there, and a save writes that name back in place of the expanded data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class SHIP_Control : MonoBehaviour
{
    /// <summary>
    /// designonly leaves out transform, inventories, growth, dialog, missions and system switch
    /// states, and renumbers blocks densely. formp adds the per-grid multiplayer values in mpgrids.
    /// </summary>
    public Data_Shipclass saveship(bool designonly = false, bool formp = false)
    {
        Data_Shipclass contents = new Data_Shipclass();

        if (!designonly)
        {
            
            // Values are scaled and stored as longs. Position and velocity keep three decimals;
            // angles and angular velocity keep two. For example, x = 12.3456 becomes 12345.6, and
            // Convert.ToInt64 rounds that to 12346.
            var p = transf.position * 1000; //enough precision..
            var r = transf.eulerAngles * 100;
            var v = rb.linearVelocity * 1000;
            var av = rb.angularVelocity * 100;
            contents.transf = new long[]
            {
                Convert.ToInt64(p.x),
                Convert.ToInt64(p.y),
                Convert.ToInt64(p.z),
                Convert.ToInt64(r.x),
                Convert.ToInt64(r.y),
                Convert.ToInt64(r.z),
                Convert.ToInt64(v.x),
                Convert.ToInt64(v.y),
                Convert.ToInt64(v.z),
                Convert.ToInt64(av.x),
                Convert.ToInt64(av.y),
                Convert.ToInt64(av.z),
            };
        }

        // Each force flag is true when saving a design or when no template name was recorded for
        // that section. In that case the live data is written; otherwise the template name is
        // written instead.
        bool forcecomp = designonly || templatecomps.Length == 0; //true implies component sections in the string will take precedence over template
        bool forcewalls = designonly || templatewalls.Length == 0;
        bool forcedesign = designonly || templatedesign.Length == 0;
        bool forcemiss = designonly || templatemiss.Length == 0;
        bool forcedialog = designonly || templatedialog.Length == 0;
        bool forcefloors = designonly || templatefloors.Length == 0;

        contents.shipname = shipname;
        contents.shipclass = shipclass;
        contents.faction = shipfaction;
        contents.isexplored = isexplored;
        contents.id = shipid;
        contents.comps = "";
        contents.npcnosell = string.Join("^", npcsthatdontsell);
        contents.design = forcedesign ? designtosave : templatedesign;
        contents.planneddesign = planneddesign;
        contents.walls = forcewalls ? wallstosave : templatewalls;
        contents.floors = forcefloors ? floorstosave : templatefloors;
        contents.hullthickness = thicknesstosave;
        contents.deckheight = deckheighttosave;
        contents.dockship = dockship;
        contents.dockport = dockport;
        contents.despawnable = despawnable;
        contents.isdockee = isdockee;
        // -10 is the marker for no pending target. While trygettarget is still searching, the
        // pending target is saved, so a save made right after a load does not lose it.
        if (tryloadtargetid != -10 || tryloadtargettype != -10)
        {
            contents.targettype = tryloadtargettype;
            contents.targetid = tryloadtargetid;
        }
        else
        {
            contents.targettype = targettype;
            contents.targetid = targetid;
        }

        //---
        int compindex = 0;
        // Each segment entry is "key|data". Entries in a segment are joined with '^', and segment
        // order matches the list in the next comment.
        var compseglist = new List<string>[8];
        //comps,state,inv,grow,dialog,miss,text,service
        for (int i = 0; i < compseglist.Length; i++)
        {
            compseglist[i] = new List<string>();
        }
        for (int i = 0; i < cubes.Length; i++)
        {
            if (cubes[i].inuse)
            {
                var c = cubes[i];

                var prop = c.index;
                if (designonly)
                {
                    // In design mode, keys are a dense 0-based count of in-use blocks, so gaps in
                    // cubes are closed up. For example, in-use slots 0, 3 and 7 become keys 0, 1
                    // and 2.
                    prop = compindex;
                }

                var cct = datactrl.blockiddata[c.type];

                if (cubes[c.index].state > 0)
                {
                    compseglist[1].Add(prop + "|" + cubes[c.index].state);
                }

                if (!designonly && cct.inventorysize > 0)
                {
                    var invql = "";

                    if (storeinvloot.ContainsKey(c.index))
                    {
                        invql = prop + "|" + storeinvloot[c.index];
                    } else
                    {
                        // Storage that holds an unrolled loot string keeps that raw string;
                        // otherwise the live item list is serialized.
                        invql = prop + "|" + PLAYER_Control.serializeitems(storeinv[c.index]);
                    }
                    
                    // Entries of four characters or fewer are dropped, which removes keys whose
                    // item string is empty or very short.
                    if (invql.Length > 4)
                    {
                        compseglist[2].Add(invql);
                    }
                }

                if (!designonly && cct.growcount > 0)
                {
                    var ql = storegrow1[c.index];
                    string invql = prop + "|";
                    for (int j = 0; j < ql.Count; j++)
                    {
                        // Each grow slot is written as "time,itemtype", and an empty slot as
                        // "0,0", with commas between slots. For example, key 5 with an empty slot
                        // and then (30,7) gives "5|0,0,30,7".
                        invql = invql + (ql[j] == null ? "0,0" : ql[j].time + "," + ql[j].itemtype) + (j == ql.Count - 1 ? "" : ",");
                    }
                    if (invql.Length > 5)
                    {
                        compseglist[3].Add(invql);
                    }
                }

                if (cct.persistentalien)
                {
                    if (storeservice[c.index])
                    {
                        compseglist[7].Add(prop + "|1");
                    }
                    // Dialog and missions are written per block only when no template name is kept
                    // for them; otherwise the template name is stored at the section level.
                    if (!designonly & forcedialog)
                    {
                        string ql = string.Join(",", storedialog[c.index]);
                        if (ql.Length > 0)
                        {
                            compseglist[4].Add(prop + "|" + ql);
                        }
                    }
                    if (!designonly & forcemiss)
                    {
                        string ql = string.Join(",", storemiss[c.index]);
                        if (ql.Length > 0)
                        {
                            compseglist[5].Add(prop + "|" + ql);
                        }
                    }
                }

                if (cct.persistenttext)
                {
                    if (storestring[c.index].Length > 0)
                    {
                        // '|' and '^' are the key and entry delimiters, so they are replaced with
                        // spaces to keep the text parsable.
                        compseglist[6].Add(prop + "|" + storestring[c.index].Replace('|', ' ').Replace('^', ' '));
                    }
                }

                if (forcecomp)
                {
                    Vector3 cp = c.cube.transform.localPosition;
                    // Format is "key,type[,hp]|x,y,z,rot". hp is omitted when it equals the
                    // block's max hp, and the local position is truncated to integers.
                    compseglist[0].Add(prop + "," + c.type + (c.hp == cct.maxhp ? "" : "," + c.hp) + "|" + (int)cp.x + "," + (int)cp.y + "," + (int)cp.z + "," + getrot(c.cube));
                }

                compindex++;
            }
        }

        // A segment with no entries stays null rather than becoming an empty string.
        string[] compstr = new string[8];
        for (int i = 0; i < compstr.Length; i++)
        {
            if (compseglist[i].Count > 0)
            {
                compstr[i] = string.Join("^", compseglist[i]);
            }
        }

        contents.comps = forcecomp ? compstr[0] : templatecomps;
        contents.storestate = compstr[1];
        contents.storeinv = compstr[2];
        contents.storegrow = compstr[3];
        contents.storedialog = forcedialog ? compstr[4] : templatedialog;
        contents.storemiss = forcemiss ? compstr[5] : templatemiss;
        contents.storestring = compstr[6];
        contents.storeservice = compstr[7];

        //---
        contents.shipsystemstates = "|";
        // Writes a leading '|' and then one section per system 1–8, each ending in '|'. Each
        // section lists the switch indices 0–100 that are set, as ",j". With designonly the result
        // is "|||||||||". Section 0 is always empty, and the loader reads sections 1–7 only.
        for (int i = 1; i < 9; i++) //skip main(0)
        {
            if (!designonly)
            {
                for (int j = 0; j <= 100; j++)
                {
                    if (systemstats[i, j] == 1)
                    {
                        contents.shipsystemstates = contents.shipsystemstates + "," + j;
                    }
                }
            }

            contents.shipsystemstates += "|";
        }

        //---
        contents.grids = "";
        bool gpp = true;
        // Only grids with stored > 0 are written, as "identifier:stored" joined by '|'. The field
        // is null when none qualify.
        foreach (Data_Grid q in datactrl.grididdata)
        {
            if (gridid[q.id].stored > 0)
            {
                contents.grids = contents.grids + (gpp ? "" : "|") + q.identifier + ":" + gridid[q.id].stored;
                gpp = false;
            }
        }
        if (contents.grids == "")
        {
            contents.grids = null;
        }

        //---
        if (formp)
        {
            contents.mpgrids = "";
            // Writes five values per grid, each followed by '|'. Splitting the result gives 5 ×
            // grid count + 1 parts, which the loader checks.
            foreach (Data_Grid q in datactrl.grididdata)
            {
                Grid gr = gridid[q.id];
                contents.mpgrids = contents.mpgrids + gr.gen + "|" + gr.cons + "|" + gr.stored + "|" + gr.maxstore + "|" + gr.filltime + "|";
            }
        }

        //breaches 
        //id,type,damage,posx, posy, posz, direction
        List<string> breachesr = new List<string>();
        // Seven '|'-separated fields per breach, all flattened into one string. Position is
        // multiplied by 10 and rounded, for example 1.25 becomes 13. With no breaches the field
        // stays null.
        foreach (BreachData b in breaches_list)
        {
            var bp = b.localpos;
            breachesr.Add(b.id + "|" + b.type + "|" + b.damage + "|" + Mathf.RoundToInt(bp.x * 10) + "|" + Mathf.RoundToInt(bp.y * 10) + "|" + Mathf.RoundToInt(bp.z * 10) + "|" + b.direction);
            contents.breaches = string.Join("|", breachesr);
        }

        //shields
        if (shipshields != null && shipshields.Length == 7)
        {
            // A copy is stored only when there are exactly seven shield values.
            contents.shields = (int[])shipshields.Clone();
        }

        return contents;
    }

    /// <summary>
    /// Restores identity, targets, grids, system switches and blocks from a record. The allow flags
    /// are passed on to loadcube. This method writes expanded template data back into c.
    /// </summary>
    void loadgridssystemsblocks(Data_Shipclass c, bool allowloot, bool allowai, bool allowcrew)
    {
        if (c == null)
        {
            Debug.LogError("null ship");
            return;
        }

        shipname = c.shipname;
        shipclass = c.shipclass;
        shipfaction = c.faction;
        isexplored = c.isexplored;
        shipid = c.id;
        dockship = c.dockship;
        dockport = c.dockport;
        isdockee = c.isdockee;

        npcsthatdontsell = new List<int>();
        if (c.npcnosell != null && c.npcnosell.Length > 0)
        {
            foreach (string s in c.npcnosell.Split('^'))
            {
                // int.Parse throws on any entry that is not an integer.
                npcsthatdontsell.Add(int.Parse(s));
            }
        }

        if (c.targettype > -1 && c.targetid > -1) 
        {
            // A non-negative target is stored as pending first, then looked up by a coroutine on
            // gamectrl. This gives the target object time to exist.
            tryloadtargetid = c.targetid;
            tryloadtargettype = c.targettype;
            gamectrl.StartCoroutine(trygettarget(c.targettype, c.targetid));
        }

        //grids
        if (c.grids != null)
        {

            var grids = c.grids.Split('|');
            for (int i = 0; i < grids.Length; i++)
            {
                if (grids[i].Length > 0)
                {
                    var pp = grids[i].Split(':');
                    if (pp.Length >= 2)
                    {
                        // The identifiers atmo and fuel are mapped to o2 and h2 before the lookup.
                        // Unknown identifiers are skipped.
                        if (pp[0] == "atmo") pp[0] = "o2";
                        if (pp[0] == "fuel") pp[0] = "h2";
                        if (datactrl.griddata.TryGetValue(pp[0], out var code))
                        {
                            gridid[code.id].stored = long.Parse(pp[1]);
                            // A grid is switched on only when something is stored in it.
                            gridid[code.id].on = gridid[code.id].stored > 0;
                        }
                        
                    }
                }
            }
        }

        //
        if (c.mpgrids.Length > 10)
        {
            var li = c.mpgrids.Split('|');
            int ii = 0;
            // Each grid needs five values plus the empty part after the trailing '|'. For example,
            // 3 grids need 16 parts. On a mismatch, nothing is applied.
            if (datactrl.grididdata.Count * 5 + 1 != li.Length )
            {
                Debug.LogError("There are " + datactrl.griddata.Count + " grids but received " + (li.Length - 1f) / 5 + " grids!");
            }
            else
            {
                foreach (Data_Grid q in datactrl.grididdata)
                {
                    Grid gr = gridid[q.id];
                    gr.gen = long.Parse(li[ii]);
                    gr.cons = long.Parse(li[ii + 1]);
                    gr.stored = long.Parse(li[ii + 2]);
                    gr.maxstore = long.Parse(li[ii + 3]);
                    gr.filltime = long.Parse(li[ii + 4]);
                    long rem = gr.stored - gr.cons + gr.gen;
                    // A grid is on when the net result is positive, or zero while it still
                    // generates. For example, stored 0, cons 5 and gen 5 gives rem 0 with gen > 0,
                    // so the grid is on.
                    gr.on = rem > 0 || (rem == 0 && gr.gen > 0);
                    ii += 5;
                }
            }

        }
        

        //------
        //set systems
        if (c.shields != null && c.shields.Length > 6)
        {
            shipshields = (int[])c.shields.Clone();
        }

        if (c.shipsystemstates == null)
        {
            // These checks only log and do not stop the method; the parsing below still runs.
            Debug.LogError("null systemstats");
        }
        if (c.shipsystemstates.Length <7)
        {
            Debug.LogError("INVALID shipsystemstats");
        }
        if (systemstats == null)
        {
            Debug.LogError("null SHIP   systemstats");
        }
        if (systemstatspressable == null)
        {
            Debug.LogError("null SHIP  systemstats");
        }

        var islist = c.shipsystemstates.Split('|');
        // Reads sections 1–7 into a fresh 8×100 table. Section 8, index 100, and non-numeric or
        // out-of-range entries are ignored.
        int[,] tempss = new int[8,100];
        for (int i = 1; i < Mathf.Min(8,islist.Length); i++)
        {
            var g = islist[i].Split(',');
            for (int j = 0; j < g.Length; j++)
            {
                int cc = -1;
                if (int.TryParse(g[j], out cc) && cc >= 0 && cc < tempss.GetLength(1))
                {
                    tempss[i, cc] = 1;

                }
            }
        }
        //enforcment
        {
            // If none of the switches 69–73 in system 5 is set, switch 69 is turned on. This
            // ensures at least one is active.
            bool noscan = true;
            for (int i = 69; i < 74; i++) //only 1 scanner can be used at a time
            {
                if (tempss[5, i] == 1)
                {
                    noscan = false;
                    break;
                }
            }
            if (noscan == true)
            {
                tempss[5, 69] = 1;
            }
        }

        // Rows 1–7 are copied into systemstats. Row 0 and any higher rows keep their current
        // values.
        for (int i = 1; i < 8; i++)
        {
            for (int j = 0; j < 100; j++)
            {
                systemstats[i,j] = tempss[i,j];
            }
        }

        //open all pressable switches
        systemstatspressable[3, 75] = 1; //cargo jettison
        // Sets switches 79, 80 and 81 of system 3 as pressable.
        for (int i = 0; i < 3; i++) //hab rot rest altit
        {
            systemstatspressable[3, 75 + 4 + i] = 1;
        }

        //convert order to contents
        if (c.comps != null && c.comps.Length > 0 && !c.comps.Contains(",") && datactrl.designdata.ContainsKey(c.comps))
        {
            // A section with no comma that matches a designdata key is a template name. The name
            // is kept in the matching template field so saveship writes it back, and the section
            // is replaced by the template's data. The same applies to each block below.
            templatecomps = c.comps;
            c.comps = datactrl.designdata[c.comps].comps; //can be an order
        }

        if (c.design.Length > 0 && !c.design.Contains(",") && datactrl.designdata.ContainsKey(c.design))
        {
            templatedesign = c.design;
            c.design = datactrl.designdata[c.design].design; //can be an order
        }

        if (c.walls.Length > 0 && !c.walls.Contains(",") && datactrl.designdata.ContainsKey(c.walls))
        {
            templatewalls = c.walls;
            c.walls = datactrl.designdata[c.walls].walls; //can be an order
        }

        if (c.floors.Length > 0 && !c.floors.Contains(",") && datactrl.designdata.ContainsKey(c.floors))
        {
            templatefloors = c.floors;
            c.floors = datactrl.designdata[c.floors].floors; //can be an order
        }

        if (c.storemiss != null && c.storemiss.Length > 0 && !c.storemiss.Contains(",") && datactrl.designdata.ContainsKey(c.storemiss))
        {
            templatemiss = c.storemiss;
            c.storemiss = datactrl.designdata[c.storemiss].storemiss; //can be an order
        }

        if (c.storedialog != null && c.storedialog.Length > 0 && !c.storedialog.Contains(",") && datactrl.designdata.ContainsKey(c.storedialog))
        {
            templatedialog = c.storedialog;
            c.storedialog = datactrl.designdata[c.storedialog].storedialog; //can be an order
        }


        //----
        //load other stuff

        string[] ss_shared = new string[] { c.comps == null ? "" : c.comps, c.storestate, c.storeinv, c.storegrow, c.storedialog, c.storemiss, c.storestring, c.storeservice };

        string[] ss = new string[1];
        // bag[i] maps (segment, block key) to the text after the first '|' of each entry. A
        // duplicate key in one segment makes Dictionary.Add throw. Slot 0 stays null because
        // components are read separately.
        Dictionary<Vector2Int, string>[] bag = new Dictionary<Vector2Int, string>[8];
        for (int i = 1; i < 8; i++) //walls, ..., services
        {
            bag[i] = new Dictionary<Vector2Int, string>();
            if (ss_shared[i] != null )
            {
                ss = ss_shared[i].Split('^');
                for (int j = 0; j < ss.Length; j++)
                {
                    if (ss[j].Length > 0)
                    {
                        var gg = ss[j].Split('|');
                        if (gg.Length >= 2)
                        {
                            bag[i].Add(new Vector2Int(i, int.Parse(gg[0])), gg[1]);
                        }
                    }
                }
            }
        }

        //---
        ss = ss_shared[0].Split('^');

        //expand array if needed
        if (cubes.Length < ss.Length + 20)
        {
            // Grows cubes to the component count plus 20 spare slots. Existing entries are kept
            // and the new slots are marked unused.
            var ncube = new Run_Comp[ss.Length + 20];
            for(int i = 0; i < cubes.Length; i++)
            {
                ncube[i] = cubes[i];
            }
            for(int i = cubes.Length; i < ncube.Length; i++)
            {
                ncube[i] = new Run_Comp();
                ncube[i].inuse = false;
            }
            cubes = ncube;
        }

        string[] extras  = new string[] { "", "", "", "", "", "", "", "" };
        //------------

        for (int i = 0; i < ss.Length; i++)
        {
            // Entries of three characters or fewer are skipped. The block key is the first comma
            // field, and it is used to gather each segment's data for that block.
            if (ss[i].Length > 3)
            {
                var ind = int.Parse(ss[i].Split(',')[0]);
                for (int j = 1; j < 8; j++)
                {
                    // On a failed lookup, TryGetValue sets the out value to null, so it is reset
                    // to "" here. extras[0] is always "".
                    if (!bag[j].TryGetValue(new Vector2Int(j, ind), out extras[j]))
                    {
                        extras[j] = "";
                    }
                }
                loadcube(ss[i], extras, allowloot, allowai, allowcrew, false, false);
            }
        }

        //breaches
        try
        {
            if (c.breaches != null && c.breaches.Length > 13)
            {
                var brlist = c.breaches.Split('|');
                // Reads groups of seven fields; an incomplete trailing group is ignored. Any parse
                // error is caught below and logged, and the rest of the load continues.
                for (int i = 0; i < brlist.Length - 6; i += 7)
                {
                    Vector3 bp = new Vector3(int.Parse(brlist[i + 3]), int.Parse(brlist[i + 4]), int.Parse(brlist[i + 5])) * 0.1f; //divide by 10
                    spawnbreach(int.Parse(brlist[i]), int.Parse(brlist[i + 1]), int.Parse(brlist[i + 2]), bp, int.Parse(brlist[i + 6]));
                }
            }
        } catch (Exception e)
        {
            Debug.LogError("Error loading breaches for " + shipname + ":" + e.Message + " " + c.breaches);
        }

        // shipwasloaded1 marks that blocks are in place. shipwasloaded2 is set only after the
        // dependent recalculations below have run.
        shipwasloaded1 = true;

        //secondary
        recalculatemaxshields();
        c_ele_reactor();
        c_ele_turbine();
        c_ele_bat();
        c_ele_solar();
        c_ele_generators();
        c_ele_electrolyzer();
        c_ele_fuelcells();
        c_ele_transformers();
        c_ctrl_fusion();
        c_ctrl_singularity();
        weapupdate("checkall");
        engiupdate("checkall");
        c_tact_shield();
        c_ctrl_dock_check();
        shipwasloaded2 = true;
    }

    /// <summary>
    /// Polls every 0.05 s, up to 20 times (about one second), for the target object. Type codes
    /// are: 1 ship, 3 static asteroid, 18 interactable asteroid, 21 planet, 20 marker, and 22 an
    /// index into asteroidlocations. On success it fills the target fields, clears the pending ids
    /// and raises OnTargetChanged.
    /// </summary>
    IEnumerator trygettarget(int type, int id)
    {
        var wait = new WaitForSeconds(0.05f);
        int cnt = 0;
        while (cnt < 20)
        {
            yield return wait;
            if (type == 1 && gamectrl.ships.ContainsKey(id)) //ship
            {
                var ta = gamectrl.ships[id];
                targettype = type;
                targetid = id;
                targettr = ta.transf;
                // A ship is hostile when it is not disabled and the faction politics value is -200
                // or lower.
                targethostile = !ta.isdisabled && !(gamectrl.univ.politics[ta.shipfaction, shipfaction] > -200);
                cockpitupdate("upddisptrgtinfo");
                cockpitupdate("upddisptrgtstats");
                tryloadtargetid = -10;
                tryloadtargettype = -10;
                OnTargetChanged?.Invoke();
                break;
            }
            else if (type == 3 && gamectrl.staticasteroids.ContainsKey(id)) //static asteroid
            {
                targettype = type;
                targetid = id;
                targettr = gamectrl.staticasteroids[id].asteroid.transform;
                targethostile = false;
                cockpitupdate("upddisptrgtinfo");
                cockpitupdate("upddisptrgtstats");
                tryloadtargetid = -10;
                tryloadtargettype = -10;
                OnTargetChanged?.Invoke();
                break;
            }

            else if (type == 18 && gamectrl.asteroids.ContainsKey(id)) //interactable asteroid
            {
                targettype = type;
                targetid = id;
                targettr = gamectrl.asteroids[id].transf;
                targethostile = false;
                cockpitupdate("upddisptrgtinfo");
                cockpitupdate("upddisptrgtstats");
                tryloadtargetid = -10;
                tryloadtargettype = -10;
                OnTargetChanged?.Invoke();
                break;
            }
            else if (type == 21 && gamectrl.planets.ContainsKey(id)) //planet
            {
                targettype = type;
                targetid = id;
                targettr = gamectrl.planets[id].transf;
                targethostile = false;
                cockpitupdate("upddisptrgtinfo");
                cockpitupdate("upddisptrgtstats");
                tryloadtargetid = -10;
                tryloadtargettype = -10;
                OnTargetChanged?.Invoke();
                break;

            }
            else if (type == 22 && gamectrl.asteroidlocations.Count > id)
            {
                targettype = type;
                targetid = id;
                targettr = gamectrl.asteroidlocations[id];
                targethostile = false;
                cockpitupdate("upddisptrgtinfo");
                cockpitupdate("upddisptrgtstats");
                tryloadtargetid = -10;
                tryloadtargettype = -10;
                OnTargetChanged?.Invoke();
                break;

            }
            else if(type == 20 && gamectrl.markers.ContainsKey(id))
            {
                targettype = type;
                targetid = id;
                targettr = gamectrl.markers[id].transf;
                targethostile = false;
                cockpitupdate("upddisptrgtinfo");
                cockpitupdate("upddisptrgtstats");
                tryloadtargetid = -10;
                tryloadtargettype = -10;
                OnTargetChanged?.Invoke();
                break;
            }
            else if (cnt == 19)
            {
                Debug.LogWarning("Unable to set target: type:" + type + " id:" + id + " for ship:" + shipname);
                tryloadtargetid = -10;
                tryloadtargettype = -10;
                OnTargetChanged?.Invoke();
            }
            cnt++;
        }
    }

    /// <summary>
    /// Any mfms, rcs, booster or gyro marks the structure as a ship; otherwise it uses the station
    /// tables. It picks the first class whose volume threshold exceeds shipvolume, and defaults to
    /// the last class. For example, thresholds [100, 500] and volume 300 give the second class.
    /// </summary>
    private void calculatevolume()
    {
        if (groups["mfms"] + groups["rcs"] + groups["boosters"] + groups["gyros"] > 0)
        {
            shipsize = datactrl.shipsizes[datactrl.shipsizes.Length - 1];
            for (int i = 0; i < datactrl.shipsizes.Length; i++)
            {
                if (shipvolume < datactrl.shipsizevolumes[i])
                {
                    shipsize = datactrl.shipsizes[i];
                    break;
                }
            }
            onSizeClassNameChanged?.Invoke();
        }
        else
        {
            shipsize = datactrl.stationsizes[datactrl.stationsizes.Length - 1];
            for (int i = 0; i < datactrl.stationsizevolumes.Length; i++)
            {
                if (shipvolume < datactrl.stationsizevolumes[i])
                {
                    shipsize = datactrl.stationsizes[i];
                    break;
                }
            }
            onSizeClassNameChanged?.Invoke();
        }
    }

    /// <summary>
    /// Returns "OK", or a message naming what blocks the cell at local testposition, plus the cell
    /// above it when checkoneabove is set.
    /// </summary>
    public string isvoxelfree(Vector3 testposition, bool checkoneabove)
    {
        Vector3[] testblockers = checkoneabove ? new Vector3[] { new Vector3(0, 0, 0), new Vector3(0, 1, 0) } : new Vector3[] { new Vector3(0, 0, 0) };

        //check if test position is occupied by breaches
        var tp = Vector3Extensions.RoundToInt(testposition);

        // Rejects the cell if any breach, in any of the six directions, sits on it.
        for (int d = 0; d < 6; d++)
        {
            if (breachdict.ContainsKey(new Vector4Int(d, tp)))
            {
                return "Breach in the way.";
            }
        }

        //check if entrenched in breach. very costly, but the only way to versatile way to work on all breach sizes
        //this is here instead of posneighhbor because it has to be checked againt both testblockers and positions coming from posneighbors
        if (breachdict.ContainsKey(new Vector4Int(1, tp + _breach_directions[0])))
        {
            return "Top breach in the way.";
        }
        if (breachdict.ContainsKey(new Vector4Int(0, tp + _breach_directions[1])))
        {
            return "Bottom breach in the way.";
        }
        if (breachdict.ContainsKey(new Vector4Int(2, tp + _breach_directions[3])))
        {
            return "Right breach in the way.";
        }
        if (breachdict.ContainsKey(new Vector4Int(3, tp + _breach_directions[2])))
        {
            return "Left breach in the way.";
        }
        if (breachdict.ContainsKey(new Vector4Int(4, tp + _breach_directions[5])))
        {
            return "Back breach in the way.";
        }
        if (breachdict.ContainsKey(new Vector4Int(5, tp + _breach_directions[4])))
        {
            return "Forward breach in the way.";
        }

        //check for world colliders
        foreach (Vector3 outeroffset in testblockers)
        {
            // The sphere of radius 0.47 stays just inside one unit cell. Only the first collider
            // found decides the message.
            var cols = Physics.OverlapSphere(transf.TransformPoint(testposition + outeroffset), 0.47f, layertestbuild);
            if (cols.Length != 0)
            {
                var a = cols[0];
                var g = a.name;
                if (g.EndsWith("player"))
                {
                    return "Player is in the way.";
                }
                else if (g.StartsWith("COMP-"))
                {
                    try
                    {
                        // A "COMP-" name's third '-' field is parsed as a block id. If that fails,
                        // the generic message is returned.
                        return datactrl.blockiddata[int.Parse(g.Split('-')[2])].name + " is in the way.";
                    }
                    catch (Exception)
                    {

                    }
                    return "Block is in the way.";
                }
                else if (g.StartsWith("build") || g.StartsWith("SUBCOMP"))
                {
                    // Build and sub-component colliders are named after their parent object.
                    var h = a.transform.parent.name;
                    if(h.StartsWith("COMP-"))
                    {
                        try
                        {
                            return datactrl.blockiddata[int.Parse(h.Split('-')[2])].name + " is in the way.";
                        }
                        catch (Exception)
                        {

                        }
                    }
                    return "Block is in the way.";
                }
                else
                {
                    return g + " is in the way.";
                }
            }
        }
        return "OK";
    }

    public string updatehull(bool isaddorremove, Vector3 pos)
    {
        // Continues only when isinside_localpos differs from the flag: adding needs a point not
        // inside, and removing needs a point inside.
        bool origin = isinside_localpos(pos);
        if (origin == isaddorremove)
        {
            return ("Not aiming at the inside. Try avoiding the edges.");
        }

        Vector3 worldpos = pos;
        Vector3 roundedpos = new Vector3(Mathf.RoundToInt(worldpos.x), Mathf.RoundToInt(worldpos.y), Mathf.RoundToInt(worldpos.z));
        var test = isvoxelfree(roundedpos, true);
        if (test != "OK")
        {
            return test;
        }

        string hullspot = "";
        string hullclear = "";

        if (isaddorremove)
        {
            // Builds a 1×1×1 box "x,y,z,1,1,1" with y taken as ceil(y + 2). For example, y = 3.2
            // gives 6. It goes to hullspot when adding and hullclear when removing.
            hullspot = Mathf.RoundToInt(worldpos.x) + "," + Mathf.CeilToInt(worldpos.y + 2) + "," + Mathf.RoundToInt(worldpos.z) + ",1,1,1";
        }
        else
        {
            hullclear = Mathf.RoundToInt(worldpos.x) + "," + Mathf.CeilToInt(worldpos.y + 2) + "," + Mathf.RoundToInt(worldpos.z) + ",1,1,1";
        }
        // Any result other than "ok" is returned to the caller. "nohull" also destroys the ship.
        var e = spawnhull(designtosave, wallstosave, floorstosave, hullspot, hullclear, thicknesstosave, deckheighttosave);
        if (e != "ok")
        {
            if (e == "nohull")
            {
                gamectrl.destroyship(shipid, false, false);
            }
            return e;
        }
        //MP
        if (netctrl.cansend)
        {
            // The full hull strings are sent: a server sends to clients, and a client sends to the
            // server.
            Msg_42_UpdateHull p = new Msg_42_UpdateHull()
            {
                design = designtosave,
                deckheight = deckheighttosave,
                thickness = thicknesstosave,
                shipid = shipid,
                walls = wallstosave,
                floors = floorstosave,
            };
            if (netctrl.isserver)
            {
                netctrl.sendtoclients(p, true);
            }
            else
            {
                netctrl.sendtoserver(p, true);
            }
        }

        combinemeshes(true, false);
        gamectrl.updatetargetstats(false, shipid);
        cockpitupdate("upddispstatinit");
        cockpitupdate("upddispstatstats");
        canvctrl.targettingset("ship");

        // Clearing the template name makes forcedesign true, so later saves write the edited
        // designtosave.
        templatedesign = "";

        return "ok";
    }

}
