/*
 * Creates, stores, restores and loads player missions for GAME_Control. generatemission looks up a
 * mission definition by name, runs its start actions once (sounds, items, ship spawns, stat
 * resets, markers, a title popup) and parses each semicolon-separated objective string into a
 * fixed slot of the mission's objectives array. serializemission flattens those objectives into
 * strings inside a MissionStore, and deserializemission parses them back into a 31-slot array, so
 * slot numbers must agree between generation, storage and the checks in loadmission. loadmission
 * registers a mission in the shared missions dictionary, rebuilds its highlighted scene objects
 * through a delayed coroutine, settles objectives that depend on current player state, and starts
 * finishing when checkmissionbools passes.
 */
using System;
using System.IO.Compression;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using NAudio;
using Steamworks;
using Random = UnityEngine.Random;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using System.Linq;
using System.Collections.Concurrent;

public partial class GAME_Control : MonoBehaviour
{
    /// <summary>
    /// Returns null when the name is empty or has no entry in datactrl.missiondata. The returned
    /// mission is not put into missions here; loadmission does that. param1 to param3 are stored on
    /// the mission, and the report objective and the spawnmarker action also read them, with param2
    /// used as a ship id. spawncenter is used only by the spawnships action.
    /// </summary>
    public MissionActive generatemission(string missiontype, int id, int faction, int param1, int param2, int param3, Vec3 spawncenter)
    {
        // A negative id asks for the smallest free positive id: with ids 1, 2 and 4 already in
        // missions, the loop stops at 3.
        if (id < 0)
        {
            id = 1;
            while (missions.ContainsKey(id))
            {
                id++;
            }
        }
        // An empty name is rejected before the dictionary lookup and logged with the name in
        // brackets.
        if (missiontype.Length < 1)
        {
            Debug.LogWarning("Invalid mission name.[" + missiontype + "]");
            return null;
        }
        if (!datactrl.missiondata.ContainsKey(missiontype))
        {
            Debug.LogWarning("Mission not found.[" + missiontype + "]");
            return null;
        }
        // The definition supplies the start actions, objective strings, title and highlighted
        // objects; the call's own arguments fill faction, id and the stored parameters.
        Data_Mission dmis = datactrl.missiondata[missiontype];
        MissionActive mission = new MissionActive();
        mission.faction = faction;
        mission.identifier = missiontype;
        mission.id = id;
        mission.storeparam1 = param1;
        mission.storeparam2 = param2;
        mission.storeparam3 = param3;
        // Arrays are reference types, so the mission and its definition share the same
        // highlightedgos array rather than each holding a copy.
        mission.highlightedgos = dmis.highlightedgos;

        // Each start action is one semicolon-separated string whose first field picks the action.
        // The actions run in definition order, and they run only here, when the mission is
        // generated.
        if (dmis.startactions != null)
        {
            string[] saparts;
            for (int i = 0; i < dmis.startactions.Length; i++)
            {
                saparts = dmis.startactions[i].Split(';');
                if (saparts[0] == "sound")
                {
                    // The sound plays through audiomanager only if its name is in audiodata;
                    // otherwise a warning is logged and the remaining actions still run.
                    if (datactrl.audiodata.ContainsKey(saparts[1]))
                    {
                        audiomanager(saparts[1]);
                    }
                    else
                    {
                        Debug.LogWarning("Could not find audio " + saparts[1] + " for mission " + dmis.identifier);
                    }
                }
                else if (saparts[0] == "items")
                {
                    // Fields after the keyword come in count/name pairs: "items;2;X;1;Y" gives 2
                    // of X and then 1 of Y. Unknown item names are logged and skipped, and the
                    // other pairs are still given.
                    for (int j = 1; j < saparts.Length; j += 2)
                    {
                        if (datactrl.itemdata.ContainsKey(saparts[j + 1]))
                        {
                            plctrl.giveitem(saparts[j + 1], int.Parse(saparts[j]), false, false);
                        }
                        else
                        {
                            Debug.LogWarning("Could not find item " + saparts[j + 1] + " for mission " + dmis.identifier);
                        }
                    }
                    // The inventory is recounted, redrawn, sent to the network as "updinv" and the
                    // equipped item is refreshed once after all pairs, not after each item.
                    plctrl.countitems();
                    canvctrl.updateinventory();
                    plctrl.networkcomands("updinv");
                    plctrl.updateequippeditem();
                }
                else if (saparts[0] == "spawnships")
                {
                    // Ships are spawned only when this instance is the server; on other instances
                    // this action does nothing.
                    if (netctrl.isserver)
                    {
                        Vec3 spawnpos;
                        // Field 1 is the spread radius. Triples follow: an integer passed as
                        // spawnship's second argument, a count, and a ship name. For
                        // "spawnships;500;2;3;S", three ships named S are spawned around one point
                        // 500 units from spawncenter.
                        float radius = int.Parse(saparts[1]);
                        for (int j = 2; j < saparts.Length; j += 3)
                        {
                            // Each triple gets its own random point on a sphere of the given
                            // radius around spawncenter, and every ship of that triple starts from
                            // the same point.
                            spawnpos = spawncenter + new Vec3(Random.onUnitSphere * radius);
                            int num = int.Parse(saparts[j + 1]);
                            for (int k = 0; k < num; k++)
                            {
                                // Ships of one group are raised (j + k) * 60 units above the
                                // group's point, so they do not overlap: for the first triple (j =
                                // 2), ship 0 sits 120 up and ship 1 sits 180 up. The name string
                                // joins to the literal "(Mission) $shipname $shipid".
                                spawnship(saparts[j + 2], int.Parse(saparts[j]), true, true, "(Mission) $" + "shipname" + " $" + "shipid", spawnpos + new Vec3(0, (j + k) * 60, 0), default(Vec3), univ.center3, true);
                            }
                        }
                    }
                }
                else if (saparts[0] == "halfstats")
                {
                    // Sets every player stat to half of the full values used by maxstats: food
                    // uses 1300 against 2600, and suit oxygen is half of maxsuito2.
                    plctrl.playerhealth = 50f;
                    plctrl.playermorale = 50f;
                    plctrl.playerfood = 1300f;
                    plctrl.playersleep = 50f;
                    plctrl.playerwater = 50f;
                    plctrl.playertoilet = 50f;
                    plctrl.playersuitoxygen = plctrl.maxsuito2 / 2;
                }
                else if (saparts[0] == "maxstats")
                {
                    // Restores every player stat to its full value, with food at 2600 and suit
                    // oxygen at maxsuito2.
                    plctrl.playerhealth = 100f;
                    plctrl.playermorale = 100f;
                    plctrl.playerfood = 2600f;
                    plctrl.playersleep = 100f;
                    plctrl.playerwater = 100f;
                    plctrl.playertoilet = 100f;
                    plctrl.playersuitoxygen = plctrl.maxsuito2;
                }
                else if (saparts[0] == "spawnmarker")
                {
                    // A random horizontal direction, normalized to length 1 so that the distance
                    // below is exact.
                    UnityEngine.Vector2 randomunitcircle = UnityEngine.Random.insideUnitCircle.normalized;
                    string markerpref = "b_beacon";
                    // Field 1 is the marker name, field 2 an optional prefab (default "b_beacon")
                    // and field 3 an optional distance (default 1200).
                    if (saparts.Length > 2)
                    {
                        markerpref = saparts[2];
                    }
                    int mdistmin = 1200;
                    if (saparts.Length > 3)
                    {
                        mdistmin = int.Parse(saparts[3]);
                    }
                    // Only a warning is logged here; the marker is still spawned below with field
                    // 1.
                    if (saparts.Length < 2)
                    {
                        Debug.LogWarning("Invalid parameter count for spawnmarker, missing marker name");
                    }
                    UnityEngine.Vector3 basepos = plctrl.transf.position;
                    // When param2 is positive and is a known ship id, the marker is placed
                    // relative to that ship instead of the player.
                    if (param2 > 0 && ships.ContainsKey(param2))//Wanna spawn it close to a ship
                    {
                        basepos = ships[param2].transf.position;
                    }
                    // The offset is (x, 0.1, y) times the distance: with the default 1200, the
                    // marker lands 1200 units away horizontally and 120 units up. The id passed is
                    // -1.
                    spawnmarker(-1, new Vec3(basepos + new UnityEngine.Vector3(randomunitcircle.x, 0.1f, randomunitcircle.y) * mdistmin), saparts[1], markerpref);
                }
                else if (saparts[0] == "title")
                {
                    // The title is shown to the local player in green and, when the network can
                    // send, also goes to the other players as a title chat message.
                    string missiontextfull = "<color=#32CD32>Started mission " + dmis.title + "</color>";
                    plctrl.popuptitle(missiontextfull);
                    if (netctrl.cansend)
                    {
                        netctrl.sendtorest(new Msg_10_Chat { text = missiontextfull, title = true });
                    }
                }
            }
        }
        // A mission generated while the mission panel is hidden is marked as selected.
        if (!refs.ui.missionpanel.activeSelf)//Appear at the top
        {
            mission.isselected = true;
        }
        // Each objective keyword writes a MissionObjective into its own fixed slot of
        // mission.objectives (craft 1 through reach 30; slot 0 is never used here). A repeated
        // keyword replaces the earlier objective in that slot. In the data1 entries, y usually
        // holds the target and z holds progress, which loadmission reads for fetch and enter.
        if (dmis.objectives != null)
        {
            string[] saparts;
            for (int i = 0; i < dmis.objectives.Length; i++)
            {
                saparts = dmis.objectives[i].Split(';');
                if (saparts[0] == "craft")
                {
                    MissionObjective objtemp = new MissionObjective();
                    // Count/item pairs give (len - 1) / 2 entries: "craft;3;A;2;B" has 5 fields
                    // and so 2 entries, x being the item index and y the count.
                    mission.objectives[1] = objtemp;
                    objtemp.data1 = new Vector3Int[(saparts.Length - 1) / 2];
                    for (int j = 1; j < saparts.Length; j += 2)
                    {
                        if (datactrl.itemdata.ContainsKey(saparts[j + 1]))
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.itemdata[saparts[j + 1]].index;
                            objtemp.data1[(j - 1) / 2].y = int.Parse(saparts[j]);
                        }
                        else
                        {
                            // An unknown item is logged and its entry stays at (0, 0, 0).
                            Debug.Log("Unable to find item " + saparts[j + 1] + " for mission " + missiontype);
                        }
                    }
                }
                else if (saparts[0] == "disable")
                {
                    // Count/name pairs with no lookup: the count goes to data1[].y and the raw
                    // name to the matching data2 slot.
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[2] = objtemp;

                    objtemp.data1 = new Vector3Int[(saparts.Length - 1) / 2];
                    objtemp.data2 = new string[(saparts.Length - 1) / 2];
                    for (int j = 1; j < saparts.Length; j += 2)
                    {
                        objtemp.data1[(j - 1) / 2].y = int.Parse(saparts[j]);
                        objtemp.data2[(j - 1) / 2] = saparts[j + 1];
                    }
                }
                else if (saparts[0] == "sector")
                {
                    // Field 1 is either a jump count or "center". The target sector index ends up
                    // in data1[0].y, and x only flags that the nearest-sector fallback is needed.
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[3] = objtemp;
                    objtemp.data1 = new Vector3Int[1];
                    // For "center", neither branch sets anything, so x stays 0, the fallback below
                    // is skipped and the target stays sector 0.
                    if (saparts[1] != "center")
                    {
                        objtemp.data1[0].x = 0;
                        objtemp.data1[0].y = 0;
                        int sectorjumps = int.Parse(saparts[1]);
                        int sectoriterate = univ.currentsector;
                        int jumpsdone = 0;
                        // Tries the four neighbor directions in turn, each time walking straight
                        // from the current sector for up to sectorjumps steps. The first direction
                        // that completes all the steps wins. For example, with 2 jumps and
                        // direction 0 going from sector 5 to 8 to 11, jumpsdone reaches 2, the
                        // walk stops and the target is 11.
                        for (int j = 0; j < 4; j++)
                        {
                            // The success marker set below makes the next direction iteration stop
                            // before resetting the walk.
                            if (jumpsdone > 100000)//This is a fail
                            {
                                break;
                            }
                            // Each direction starts again from the current sector, so a partial
                            // walk in one direction never counts toward another.
                            jumpsdone = 0;
                            sectoriterate = univ.currentsector;
                            for (int k = 0; k < sectorjumps; k++)
                            {
                                int[] neig = galaxymap.sectors[sectoriterate].neighbors;
                                // A -1 neighbor ends this direction early, leaving jumpsdone below
                                // the target.
                                if (neig[j] == -1)//No sector in direction
                                {
                                    break;
                                }
                                sectoriterate = neig[j];
                                jumpsdone++;
                                if (sectorjumps == jumpsdone)
                                {
                                    // A value far above any real jump count tells both the loop
                                    // check and the check after the loop that the walk succeeded.
                                    jumpsdone = 1000000;//mark done
                                    break;
                                }
                            }
                        }
                        // On success the last sector reached is the target. Otherwise, including a
                        // jump count of 0 where the inner loop never runs, the fallback flag is
                        // set.
                        if (jumpsdone > 100000)
                        {
                            objtemp.data1[0].y = sectoriterate;
                        }
                        else
                        {
                            objtemp.data1[0].x = 1;
                        }
                    }
                    // The fallback picks the sector with the smallest dist below 10000 and stores
                    // its index; if none is below 10000, the target stays 0.
                    if (objtemp.data1[0].x == 1)
                    {
                        objtemp.data1[0].y = 0;
                        float mindist = 10000;
                        for (int j = 0; j < galaxymap.sectors.Length; j++)
                        {
                            if (galaxymap.sectors[j].dist < mindist)
                            {
                                mindist = galaxymap.sectors[j].dist;
                                objtemp.data1[0].y = galaxymap.sectors[j].index;
                            }
                        }
                    }
                }
                else if (saparts[0] == "build")
                {
                    // Same count/block pair format as craft but looked up in blockdata; an unknown
                    // block becomes x 0 with target 1 and logs nothing.
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[4] = objtemp;
                    objtemp.data1 = new Vector3Int[(saparts.Length - 1) / 2];
                    for (int j = 1; j < saparts.Length; j += 2)
                    {
                        if (datactrl.blockdata.ContainsKey(saparts[j + 1]))
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.blockdata[saparts[j + 1]].index;
                            objtemp.data1[(j - 1) / 2].y = int.Parse(saparts[j]);
                        }
                        else
                        {
                            objtemp.data1[(j - 1) / 2].x = 0;
                            objtemp.data1[(j - 1) / 2].y = 1;
                        }
                    }
                }
                else if (saparts[0] == "mine")
                {
                    // A single count stored as the target in y.
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[5] = objtemp;
                    objtemp.data1 = new Vector3Int[1];
                    objtemp.data1[0].y = int.Parse(saparts[1]);
                }
                else if (saparts[0] == "finish")
                {
                    // A single count stored as the target in y of slot 6.
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[6] = objtemp;
                    objtemp.data1 = new Vector3Int[1];
                    objtemp.data1[0].y = int.Parse(saparts[1]);
                }
                else if (saparts[0] == "fetch")
                {
                    // Field 1 is a string kept in data2[0], and count/item pairs start at field 2,
                    // giving (len - 2) / 2 entries: "fetch;L;4;A" gives one entry, with target 4
                    // for item A.
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[7] = objtemp;
                    objtemp.data1 = new Vector3Int[(saparts.Length - 2) / 2];
                    objtemp.data2 = new string[1];
                    objtemp.data2[0] = saparts[1];
                    for (int j = 2; j < saparts.Length; j += 2)
                    {
                        if (datactrl.itemdata.ContainsKey(saparts[j + 1]))
                        {
                            objtemp.data1[(j - 2) / 2].x = datactrl.itemdata[saparts[j + 1]].index;
                            objtemp.data1[(j - 2) / 2].y = int.Parse(saparts[j]);
                        }
                        else
                        {
                            // An unknown item falls back to the "invalid" item's index with target
                            // 1, so the entry still points at a real item index.
                            objtemp.data1[(j - 2) / 2].x = datactrl.itemdata["invalid"].index;
                            Debug.LogWarning("Invalid item for fetch mission:" + saparts[j + 1]);
                            objtemp.data1[(j - 2) / 2].y = 1;
                        }
                    }
                }
                else if (saparts[0] == "press")
                {
                    // Triples of two integers and a string. x packs the two integers as first *
                    // 1000 + second: "press;2;5;T" gives x 2005, y 1 and the string "T".
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[8] = objtemp;
                    objtemp.data1 = new Vector3Int[(saparts.Length - 1) / 3];
                    objtemp.data2 = new string[(saparts.Length - 1) / 3];
                    for (int j = 1; j < saparts.Length; j += 3)
                    {
                        objtemp.data1[(j - 1) / 3].x = int.Parse(saparts[j]) * 1000 + int.Parse(saparts[j + 1]);
                        objtemp.data1[(j - 1) / 3].y = 1;
                        objtemp.data2[(j - 1) / 3] = saparts[j + 2];
                    }
                }
                else if (saparts[0] == "access")
                {
                    // Every field after the keyword is one block name, giving one entry each with
                    // target 1; unknown names use the "invalid" block index.
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[9] = objtemp;
                    objtemp.data1 = new Vector3Int[saparts.Length - 1];
                    for (int j = 1; j < saparts.Length; j++)
                    {
                        if (datactrl.blockdata.ContainsKey(saparts[j]))
                        {
                            objtemp.data1[j - 1].x = datactrl.blockdata[saparts[j]].index;
                            objtemp.data1[j - 1].y = 1;
                        }
                        else
                        {
                            objtemp.data1[j - 1].x = datactrl.blockdata["invalid"].index;
                            Debug.LogWarning("Invalid block for access mission:" + saparts[j]);
                            objtemp.data1[j - 1].y = 1;
                        }
                    }
                }
                else if (saparts[0] == "consume")
                {
                    // Count/item pairs as in craft, but unknown items use the "invalid" item with
                    // target 1 and a warning.
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[10] = objtemp;
                    objtemp.data1 = new Vector3Int[(saparts.Length - 1) / 2];
                    for (int j = 1; j < saparts.Length; j += 2)
                    {
                        if (datactrl.itemdata.ContainsKey(saparts[j + 1]))
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.itemdata[saparts[j + 1]].index;
                            objtemp.data1[(j - 1) / 2].y = int.Parse(saparts[j]);
                        }
                        else
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.itemdata["invalid"].index;
                            Debug.LogWarning("Invalid item for consume mission:" + saparts[j + 1]);
                            objtemp.data1[(j - 1) / 2].y = 1;
                        }
                    }
                }
                else if (saparts[0] == "torch")
                {
                    // "on" maps to 1, "off" to 0 and anything else to 2. loadmission compares this
                    // with the flashlight as 1 or 0, so 2 never completes there.
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[11] = objtemp;
                    objtemp.data1 = new Vector3Int[1];
                    objtemp.data1[0].x = ((saparts[1] == "on") ? 1 : ((saparts[1] == "off") ? 0 : 2));
                }
                else if (saparts[0] == "suit")
                {
                    // Same on/off/other mapping as torch, compared in loadmission with whether the
                    // suit is on.
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[12] = objtemp;
                    objtemp.data1 = new Vector3Int[1];
                    objtemp.data1[0].x = ((saparts[1] == "on") ? 1 : ((saparts[1] == "off") ? 0 : 2));
                }
                else if (saparts[0] == "mags")
                {
                    // An integer that loadmission compares directly with plctrl.magboots.
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[13] = objtemp;
                    objtemp.data1 = new Vector3Int[1];
                    objtemp.data1[0].x = int.Parse(saparts[1]);
                }
                else if (saparts[0] == "plant")
                {
                    // Count/item pairs with the "invalid" fallback and a warning, in the same
                    // layout as consume.
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[14] = objtemp;
                    objtemp.data1 = new Vector3Int[(saparts.Length - 1) / 2];
                    for (int j = 1; j < saparts.Length; j += 2)
                    {
                        if (datactrl.itemdata.ContainsKey(saparts[j + 1]))
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.itemdata[saparts[j + 1]].index;
                            objtemp.data1[(j - 1) / 2].y = int.Parse(saparts[j]);
                        }
                        else
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.itemdata["invalid"].index;
                            Debug.LogWarning("Invalid item for planting mission:" + saparts[j + 1]);
                            objtemp.data1[(j - 1) / 2].y = 1;
                        }
                    }
                }
                else if (saparts[0] == "harvest")
                {
                    // Count/item pairs with the "invalid" fallback and a warning, stored in slot
                    // 15.
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[15] = objtemp;
                    objtemp.data1 = new Vector3Int[(saparts.Length - 1) / 2];
                    for (int j = 1; j < saparts.Length; j += 2)
                    {
                        if (datactrl.itemdata.ContainsKey(saparts[j + 1]))
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.itemdata[saparts[j + 1]].index;
                            objtemp.data1[(j - 1) / 2].y = int.Parse(saparts[j]);
                        }
                        else
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.itemdata["invalid"].index;
                            Debug.LogWarning("Invalid item for harvesting mission:" + saparts[j + 1]);
                            objtemp.data1[(j - 1) / 2].y = 1;
                        }
                    }
                }
                else if (saparts[0] == "replenish")
                {
                    // Count/item pairs with the "invalid" fallback and a warning, stored in slot
                    // 16.
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[16] = objtemp;
                    objtemp.data1 = new Vector3Int[(saparts.Length - 1) / 2];
                    for (int j = 1; j < saparts.Length; j += 2)
                    {
                        if (datactrl.itemdata.ContainsKey(saparts[j + 1]))
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.itemdata[saparts[j + 1]].index;
                            objtemp.data1[(j - 1) / 2].y = int.Parse(saparts[j]);
                        }
                        else
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.itemdata["invalid"].index;
                            Debug.LogWarning("Invalid item for replenish mission:" + saparts[j + 1]);
                            objtemp.data1[(j - 1) / 2].y = 1;
                        }
                    }
                }
                else if (saparts[0] == "report")
                {
                    // Created only when at least one parameter is above -1; the three parameters
                    // go into x, y and z. Otherwise slot 17 is left untouched.
                    if (param1 > -1 || param2 > -1 || param3 > -1)
                    {
                        MissionObjective objtemp = new MissionObjective();
                        mission.objectives[17] = objtemp;
                        objtemp.data1 = new Vector3Int[1];
                        objtemp.data1[0].x = param1;
                        objtemp.data1[0].y = param2;
                        objtemp.data1[0].z = param3;
                    }
                }
                else if (saparts[0] == "fire")
                {
                    // Count/item pairs with the "invalid" item fallback and target 1, but no
                    // warning is logged.
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[18] = objtemp;
                    objtemp.data1 = new Vector3Int[(saparts.Length - 1) / 2];
                    for (int j = 1; j < saparts.Length; j += 2)
                    {
                        if (datactrl.itemdata.ContainsKey(saparts[j + 1]))
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.itemdata[saparts[j + 1]].index;
                            objtemp.data1[(j - 1) / 2].y = int.Parse(saparts[j]);
                        }
                        else
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.itemdata["invalid"].index;
                            objtemp.data1[(j - 1) / 2].y = 1;
                        }
                    }
                }
                else if (saparts[0] == "tupgrade")
                {
                    // This kind and the t-prefixed kinds that follow (through trotate) use
                    // count/block pairs, falling back to the "invalid" block with target 1 and no
                    // warning.
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[19] = objtemp;
                    objtemp.data1 = new Vector3Int[(saparts.Length - 1) / 2];
                    for (int j = 1; j < saparts.Length; j += 2)
                    {
                        if (datactrl.blockdata.ContainsKey(saparts[j + 1]))
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.blockdata[saparts[j + 1]].index;
                            objtemp.data1[(j - 1) / 2].y = int.Parse(saparts[j]);
                        }
                        else
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.blockdata["invalid"].index;
                            objtemp.data1[(j - 1) / 2].y = 1;
                        }
                    }
                }
                else if (saparts[0] == "trepair")
                {
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[20] = objtemp;
                    objtemp.data1 = new Vector3Int[(saparts.Length - 1) / 2];
                    for (int j = 1; j < saparts.Length; j += 2)
                    {
                        if (datactrl.blockdata.ContainsKey(saparts[j + 1]))
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.blockdata[saparts[j + 1]].index;
                            objtemp.data1[(j - 1) / 2].y = int.Parse(saparts[j]);
                        }
                        else
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.blockdata["invalid"].index;
                            objtemp.data1[(j - 1) / 2].y = 1;
                        }
                    }
                }
                else if (saparts[0] == "tdismantle")
                {
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[21] = objtemp;
                    objtemp.data1 = new Vector3Int[(saparts.Length - 1) / 2];
                    for (int j = 1; j < saparts.Length; j += 2)
                    {
                        if (datactrl.blockdata.ContainsKey(saparts[j + 1]))
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.blockdata[saparts[j + 1]].index;
                            objtemp.data1[(j - 1) / 2].y = int.Parse(saparts[j]);
                        }
                        else
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.blockdata["invalid"].index;
                            objtemp.data1[(j - 1) / 2].y = 1;
                        }
                    }
                }
                else if (saparts[0] == "tdamage")
                {
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[22] = objtemp;
                    objtemp.data1 = new Vector3Int[(saparts.Length - 1) / 2];
                    for (int j = 1; j < saparts.Length; j += 2)
                    {
                        if (datactrl.blockdata.ContainsKey(saparts[j + 1]))
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.blockdata[saparts[j + 1]].index;
                            objtemp.data1[(j - 1) / 2].y = int.Parse(saparts[j]);
                        }
                        else
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.blockdata["invalid"].index;
                            objtemp.data1[(j - 1) / 2].y = 1;
                        }
                    }
                }
                else if (saparts[0] == "tpickup")
                {
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[23] = objtemp;
                    objtemp.data1 = new Vector3Int[(saparts.Length - 1) / 2];
                    for (int j = 1; j < saparts.Length; j += 2)
                    {
                        if (datactrl.blockdata.ContainsKey(saparts[j + 1]))
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.blockdata[saparts[j + 1]].index;
                            objtemp.data1[(j - 1) / 2].y = int.Parse(saparts[j]);
                        }
                        else
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.blockdata["invalid"].index;
                            objtemp.data1[(j - 1) / 2].y = 1;
                        }
                    }
                }
                else if (saparts[0] == "tdestroy")
                {
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[24] = objtemp;
                    objtemp.data1 = new Vector3Int[(saparts.Length - 1) / 2];
                    for (int j = 1; j < saparts.Length; j += 2)
                    {
                        if (datactrl.blockdata.ContainsKey(saparts[j + 1]))
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.blockdata[saparts[j + 1]].index;
                            objtemp.data1[(j - 1) / 2].y = int.Parse(saparts[j]);
                        }
                        else
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.blockdata["invalid"].index;
                            objtemp.data1[(j - 1) / 2].y = 1;
                        }
                    }
                }
                else if (saparts[0] == "tmove")
                {
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[25] = objtemp;
                    objtemp.data1 = new Vector3Int[(saparts.Length - 1) / 2];
                    for (int j = 1; j < saparts.Length; j += 2)
                    {
                        if (datactrl.blockdata.ContainsKey(saparts[j + 1]))
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.blockdata[saparts[j + 1]].index;
                            objtemp.data1[(j - 1) / 2].y = int.Parse(saparts[j]);
                        }
                        else
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.blockdata["invalid"].index;
                            objtemp.data1[(j - 1) / 2].y = 1;
                        }
                    }
                }
                else if (saparts[0] == "trotate")
                {
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[26] = objtemp;
                    objtemp.data1 = new Vector3Int[(saparts.Length - 1) / 2];
                    for (int j = 1; j < saparts.Length; j += 2)
                    {
                        if (datactrl.blockdata.ContainsKey(saparts[j + 1]))
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.blockdata[saparts[j + 1]].index;
                            objtemp.data1[(j - 1) / 2].y = int.Parse(saparts[j]);
                        }
                        else
                        {
                            objtemp.data1[(j - 1) / 2].x = datactrl.blockdata["invalid"].index;
                            objtemp.data1[(j - 1) / 2].y = 1;
                        }
                    }
                }
                else if (saparts[0] == "thulladd")
                {
                    // A single count stored as the target in y.
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[27] = objtemp;
                    objtemp.data1 = new Vector3Int[1];
                    objtemp.data1[0].y = int.Parse(saparts[1]);
                }
                else if (saparts[0] == "thullremove")
                {
                    // A single count stored as the target in y of slot 28.
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[28] = objtemp;
                    objtemp.data1 = new Vector3Int[1];
                    objtemp.data1[0].y = int.Parse(saparts[1]);
                }
                else if (saparts[0] == "enter")
                {
                    // Each field is a string target with y 1. loadmission compares these strings
                    // with the class of the ship the player is docked in.
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[29] = objtemp;
                    objtemp.data1 = new Vector3Int[saparts.Length - 1];
                    objtemp.data2 = new string[saparts.Length - 1];
                    for (int j = 1; j < saparts.Length; j++)
                    {
                        objtemp.data1[j - 1].y = 1;
                        objtemp.data2[j - 1] = saparts[j];
                    }
                }
                else if (saparts[0] == "reach")
                {
                    // Same string-per-field format as enter, stored in slot 30.
                    MissionObjective objtemp = new MissionObjective();
                    mission.objectives[30] = objtemp;
                    objtemp.data1 = new Vector3Int[saparts.Length - 1];
                    objtemp.data2 = new string[saparts.Length - 1];
                    for (int j = 1; j < saparts.Length; j++)
                    {
                        objtemp.data1[j - 1].y = 1;
                        objtemp.data2[j - 1] = saparts[j];
                    }
                }
                else
                { Debug.LogWarning("Unknown mission objective " + saparts[0] + " for mission " + missiontype); }
            }
        }
        return mission;
    }

    /// <summary>
    /// Flattens each non-null objective into one string: slot;data1 count or "n";data2 count or
    /// "n";"fin" or "not", then x;y;z for each data1 entry, then each data2 string. An objective in
    /// slot 13 with data1 (1,0,0) and no strings becomes "13;1;n;not;1;0;0".
    /// </summary>
    private MissionStore serializemission(MissionActive mission)
    {
        MissionStore store = new MissionStore();
        store.faction = mission.faction;
        store.id = mission.id;
        store.identifier = mission.identifier;
        store.isfinished = mission.isfinished;
        store.isselected = mission.isselected;
        store.p1 = mission.storeparam1;
        store.p2 = mission.storeparam2;
        store.p3 = mission.storeparam3;
        store.highlightedgos = mission.highlightedgos;
        List<string> tempstr = new List<string>();
        // Null slots are skipped, so the slot number written first is what lets deserializemission
        // put each objective back where it came from.
        for (int i = 0; i < mission.objectives.Length; i++)
        {
            if (mission.objectives[i] != null)
            {
                MissionObjective objtemp = mission.objectives[i];
                string data = i + ";" + ((objtemp.data1 != null) ? (objtemp.data1.Length + "") : "n") + ";" + ((objtemp.data2 != null) ? (objtemp.data2.Length + "") : "n") + ";" + (objtemp.finished ? "fin" : "not");
                if (objtemp.data1 != null)
                {
                    for (int j = 0; j < objtemp.data1.Length; j++)
                    {
                        data += ";" + objtemp.data1[j].x + ";" + objtemp.data1[j].y + ";" + objtemp.data1[j].z;
                    }
                }
                if (objtemp.data2 != null)
                {
                    for (int j = 0; j < objtemp.data2.Length; j++)
                    {
                        // Semicolons inside strings become "_" so they cannot split into extra
                        // fields; after a round trip such a string holds "_" where the ";" was.
                        data += ";" + objtemp.data2[j].Replace(";", "_");
                    }
                }
                tempstr.Add(data);
            }
        }
        store.data = tempstr.ToArray();
        return store;
    }

    /// <summary>
    /// Rebuilds a mission from the strings written by serializemission. Each string's first field
    /// is the slot index into a fresh 31-slot array (0 to 30), and slots without a stored string
    /// stay null.
    /// </summary>
    public MissionActive deserializemission(MissionStore stored)
    {
        MissionActive mission = new MissionActive();
        mission.faction = stored.faction;
        mission.id = stored.id;
        mission.identifier = stored.identifier;
        mission.isfinished = stored.isfinished;
        mission.isselected = stored.isselected;
        mission.storeparam1 = stored.p1;
        mission.storeparam2 = stored.p2;
        mission.storeparam3 = stored.p3;
        mission.objectives = new MissionObjective[31];
        mission.highlightedgos = stored.highlightedgos;
        string[] saparts;
        for (int i = 0; i < stored.data.Length; i++)
        {
            saparts = stored.data[i].Split(';');
            int idobj = int.Parse(saparts[0]);
            int ints = 0;
            int strs = 0;
            // A failed parse leaves the count at 0, so the matching array stays null exactly as it
            // was before saving.
            int.TryParse(saparts[1], out ints);//Can be "n".
            int.TryParse(saparts[2], out strs);//Can be "n".
            MissionObjective objtemp = new MissionObjective();
            mission.objectives[idobj] = objtemp;
            // Any value other than "fin" restores the objective as unfinished.
            objtemp.finished = saparts[3] == "fin";
            if (ints > 0)
            {
                objtemp.data1 = new Vector3Int[ints];
                for (int j = 0; j < ints; j++)
                {
                    // Triple j sits at fields 4 + 3j, 5 + 3j and 6 + 3j, right after the four
                    // header fields.
                    objtemp.data1[j].x = int.Parse(saparts[4 + j * 3]);
                    objtemp.data1[j].y = int.Parse(saparts[5 + j * 3]);
                    objtemp.data1[j].z = int.Parse(saparts[6 + j * 3]);
                }
            }
            if (strs > 0)
            {
                objtemp.data2 = new string[strs];
                for (int j = 0; j < strs; j++)
                {
                    // Strings start after all triples, at field 4 + ints * 3: with one triple they
                    // begin at field 7.
                    objtemp.data2[j] = saparts[4 + ints * 3 + j];
                }
            }
        }
        return mission;
    }

    /// <summary>
    /// Waits 0.1 seconds, then resolves each highlighted entry of an unfinished mission, written as
    /// "Root/Child/Grandchild^label", to a scene transform. Each one found is added to
    /// missionhighlatego. Entries that are null, empty or cannot be found add nothing.
    /// </summary>
    IEnumerator delayhighlightmissionogo(MissionActive mission)
    {
        yield return new WaitForSeconds(0.1f);
        if (!mission.isfinished && mission.highlightedgos != null)
        {
            foreach (var item in mission.highlightedgos)
            {
                if (item != null && item.Length > 0)
                {
                    // The part before the first '^' is the object path, and the part after it is
                    // the label.
                    string[] miTextSplit = item.Split('^');
                    string[] path = miTextSplit[0].Split('/');
                    // Only the first path segment is found globally; each further segment is
                    // searched under the previous object with FindInChildrenRecursive.
                    GameObject go = GameObject.Find(path[0]);
                    if (go == null)
                    {
                        Debug.LogWarning("Unable to fing GO " + miTextSplit[0] + " for mission " + mission.id);
                        continue;
                    }
                    for (int ci = 1; ci < path.Length; ci++)
                    {
                        // Once a step yields null, the remaining segments are skipped and the null
                        // check below logs and moves on.
                        if (go != null)
                        {
                            go = go.FindInChildrenRecursive(path[ci]);
                        }
                    }
                    if (go == null)
                    {
                        Debug.LogWarning("Unable to fing GO " + miTextSplit[0] + " for mission " + mission.id + ", it's null.");
                        continue;
                    }
                    // The label is empty when the entry has no '^'.
                    missionhighlatego.Add(new HighlightedMissionGo
                    {
                        tr = go.transform,
                        missionid = mission.id,
                        text = miTextSplit.Length == 1 || miTextSplit[1] == null ? "" : miTextSplit[1]
                    });
                }
            }
        }
    }

    /// <summary>
    /// Adds the mission to missions or replaces the one with the same id. It then rebuilds its
    /// highlights, completes objectives that the player's current state already meets, and starts
    /// finishing when all conditions hold.
    /// </summary>
    public void loadmission(MissionActive mission)
    {
        if (!missions.ContainsKey(mission.id))
        {
            missions.Add(mission.id, mission);
        }
        else
        {
            Debug.Log("Overwritten mission:" + mission.id);
            // When a selected mission is replaced by a finished version, the mission canvas is
            // cleared.
            if (missions[mission.id].isselected && mission.isfinished)
            {
                canvctrl.setmisscanvas("", "");
            }
            missions[mission.id] = mission;
        }
        // Walks backwards so that RemoveAt does not shift entries not yet visited. Entries of this
        // mission are dropped so the coroutine can add them again, along with entries whose
        // transform reads as null under Unity's object comparison and entries of missions that are
        // finished.
        for (int mi = missionhighlatego.Count - 1; mi >= 0; mi--)
        {
            if (missionhighlatego[mi].missionid == mission.id || !missions.ContainsKey(mission.id) || missionhighlatego[mi].tr == null ||
                (missions.ContainsKey(missionhighlatego[mi].missionid) && missions[missionhighlatego[mi].missionid].isfinished))
            {
                missionhighlatego.RemoveAt(mi);
            }
        }
        // Starts the delayed lookup after pruning, so this mission's highlights come back 0.1
        // seconds later.
        StartCoroutine(delayhighlightmissionogo(mission));
        // Set when any objective is completed here, so the PDA update and the sync happen once at
        // the end.
        bool markupdate = false;
        if (mission.objectives[11] != null && !mission.objectives[11].finished)
        {
            // Torch target 1 or 0 is met when the flashlight state matches; a target of 2 never
            // matches.
            if ((plctrl.flashlighton ? 1 : 0) == mission.objectives[11].data1[0].x)
            {
                mission.objectives[11].finished = true;
                markupdate = true;
            }
        }
        if (mission.objectives[12] != null && !mission.objectives[12].finished)
        {
            // Suit target 1 or 0 is met when the suit state matches; a target of 2 never matches.
            if ((plctrl.suiton ? 1 : 0) == mission.objectives[12].data1[0].x)
            {
                mission.objectives[12].finished = true;
                markupdate = true;
            }
        }
        // Completed when the current magboots value equals the stored integer.
        if (mission.objectives[13] != null && !mission.objectives[13].finished && plctrl.magboots == mission.objectives[13].data1[0].x)
        {
            mission.objectives[13].finished = true;
            markupdate = true;
        }
        // Completed when the player is already in the target sector stored in y.
        if (mission.objectives[3] != null && !mission.objectives[3].finished && univ.currentsector == mission.objectives[3].data1[0].y)
        {
            mission.objectives[3].finished = true;
            markupdate = true;
        }
        // z mirrors the current count of each item, read from plctrl.itemcount by item index.
        // finished is recomputed only when some count changed: it is true when every z reaches its
        // y. With y 3, a count of 2 keeps it open, and a rise to 3 finishes it.
        if (mission.objectives[7] != null && !mission.objectives[7].finished)
        {
            MissionObjective mobjec = mission.objectives[7];
            bool updobj = false;
            for (int ii = 0; ii < mobjec.data1.Length; ii++)
            {
                int itemcount = plctrl.itemcount[mobjec.data1[ii].x];
                if (mobjec.data1[ii].z != itemcount)
                {
                    updobj = true;
                    mobjec.data1[ii].z = itemcount;
                }
            }
            if (updobj)
            {
                mobjec.finished = true;
                for (int ii = 0; ii < mobjec.data1.Length; ii++)
                {
                    if (mobjec.data1[ii].z < mobjec.data1[ii].y)
                    {
                        mobjec.finished = false;
                        break;
                    }
                }
            }
        }
        // Checked only while the player is docked (dockedidship > -1). Each unmet entry whose
        // string equals the docked ship's class gets z 1; the objective's finished flag is not
        // changed here.
        if (mission.objectives[29] != null && !mission.objectives[29].finished)
        {
            MissionObjective mobjec = mission.objectives[29];
            if (plctrl.dockedidship > -1)
            {
                string shipclass = ships[plctrl.dockedidship].shipclass;
                for (int ii = 0; ii < mobjec.data2.Length; ii++)
                {
                    if (mobjec.data1[ii].z < mobjec.data1[ii].y)
                    {
                        if (mobjec.data2[ii] == shipclass)
                        {
                            mobjec.data1[ii].z = 1;
                            markupdate = true;
                        }
                    }
                }
            }
        }
        // The PDA is refreshed and the mission is synced only when something was completed above.
        if(markupdate)
        {
            pdactrl.updatemission();
            syncmission(mission);
        }
        // The mission panel is redrawn only for a selected, unfinished mission of the player's own
        // faction.
        if (mission.isselected && !mission.isfinished && mission.faction == plctrl.playerfaction)
        {
            printmissionpanel(mission, true);
        }
        // When checkmissionbools returns true for an unfinished mission, the missionfinish
        // coroutine starts with a default position.
        if (!mission.isfinished && checkmissionbools(mission))
        {
            StartCoroutine(missionfinish(mission, default(Vec3)));
        }
    }
}
