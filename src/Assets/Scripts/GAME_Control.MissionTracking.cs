/*
 * Tracks the local player's mission progress and spawns, destroys and disables ships. checkmission
 * is the entry point for game events: it maps an event type to a fixed objective slot and updates
 * that slot's data1 entries (x = target id, y = goal, z = progress). It then refreshes the panel
 * text from printmissionpanel and the PDA, and syncs the mission over the network. When
 * checkmissionbools reports every present objective done, it starts the missionfinish coroutine,
 * which runs the template's end actions and feeds "finishmission" back into checkmission. The ship
 * methods keep the ships dictionary, wave list and targeting in step and notify peers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public partial class GAME_Control : MonoBehaviour
{
    //PRINT ACTIVE MISSION TO MISSION PANEL 
    public string printmissionpanel(MissionActive mission, bool updateguitext)
    {
        //ONLY DO IF MISSION IS ACTIVE FOR PLAYER
        if (mission.faction != plctrl.playerfaction)
        {
            // Missions of other factions produce an empty string, so callers show nothing and the
            // canvas is left untouched.
            return "";
        }
        // Each index of mission.objectives is a fixed objective kind, and a null slot means the
        // mission lacks that kind, so its block is skipped; data1 entries are read as x = target
        // id, y = goal count, z = progress.
        var stext = new StringBuilder();
        MissionObjective[] objs = mission.objectives;
        // A mission whose identifier has no template is logged and rendered as empty rather than
        // throwing on the lookup below.
        if (!datactrl.missiondata.ContainsKey(mission.identifier))
        {
            Debug.LogError("Could not find mission " + mission.identifier + ", invalid config or mod.");
            return "";
        }
        Data_Mission template = datactrl.missiondata[mission.identifier];

        // Every checklist line starts with one of these two rich-text marks, chosen from the
        // objective's finished flag or from z reaching y.
        string checkmark = "<color=green>✓</color> ";
        string xmark = "<color=red>§</color> ";
        // Slot n always uses texts[n - 1] as its verb, e.g. slot 4 uses texts[3] "Build" and slot
        // 17 uses texts[16] "Report", so the order here must follow the slot numbering.
        string[] texts =
        {
            "<color=magenta>Craft</color>",
            "<color=white>Disable</color>",
            "<color=cyan>Jump to sector</color>",
            "<color=blue>Build</color>",
            "<color=grey>Mine</color>",
            "<color=teal>Finish</color>",
            "<color=brown>Find</color>",
            "<color=#733939>Press</color>",
            "<color=#aaffc3>Interact w/</color>",
            "<color=#4363d8>Consume</color>",
            "<color=#911eb4>Flashlight</color>",
            "<color=#f58231>Spacesuit</color>",
            "<color=#b27159>Movement</color>",
            "<color=#fabebe>Plant</color>",
            "<color=#808000>Harvest</color>",
            "<color=#b8cc66>Replenish</color>",
            "<color=yellow>Report</color>",
            "<color=#195527>Use</color>",
            "<color=#007EFF>Upgrade</color>",
            "<color=#B9FF00>Repair</color>",
            "<color=#B000FF>Dismantle</color>",
            "<color=#FF8500>Damage</color>",
            "<color=#DBB800>Pickup</color>",
            "<color=#909090>Destroy</color>",
            "<color=#029C77>Move</color>",
            "<color=#5A9C02>Rotate</color>",
            "<color=#fab0be>Build Hull</color>",
            "<color=#fab0be>Remove Hull</color>",
            "<color=#fabbbe>Enter</color>",
            "<color=#f0b0be>Reach</color>"
        };

        //SEKTOR
        if (objs[3] != null)
        {
            // Slot 3 keeps the target sector index in data1[0].y; the text shows that sector's
            // printindex from the galaxy map, not the raw index.
            int currentprint = galaxymap.sectors[objs[3].data1[0].y].printindex;
            bool finish3 = objs[3].finished;
            stext.Append("\n" + (finish3 ? checkmark : xmark) + texts[2] + " <color=" + (finish3 ? "green" : "red") + ">Sector " + currentprint + "</color>");
        }

        if (objs[11] != null)
        {
            // A stored 1 shows "On" and 0 shows "Off"; any other value leaves only "Toggle", which
            // matches checkmission treating 2 as accepting either state.
            int flashstate = objs[11].data1[0].x;
            bool finish11 = objs[11].finished;
            //0-1 1-0
            stext.Append("\n" + (finish11 ? checkmark : xmark) + texts[10] + " <color=" + (finish11 ? "green" : "red") + ">Toggle " + ((flashstate == 1) ? "On" : ((flashstate == 0) ? "Off" : "")) + "</color>");
        }

        if (objs[12] != null)
        {
            int glovestate = objs[12].data1[0].x;
            bool finish12 = objs[12].finished;
            // Values other than 1 and 0 show "Toggle", the same wildcard case as the flashlight
            // slot.
            stext.Append("\n" + (finish12 ? checkmark : xmark) + texts[11] + " <color=" + (finish12 ? "green" : "red") + ">" + ((glovestate == 1) ? "Equip" : ((glovestate == 0) ? "Unequip" : "Toggle")) + "</color>");
        }

        if (objs[13] != null)
        {
            // The ten labels are indexed by data1[0].x after clamping it into 0..9, so bad values
            // still pick a label, e.g. -3 becomes 0 "Use Jetpack" and 15 becomes 9.
            var gravitystate = new string[] { "Use Jetpack", "Use magboots", "No magboots", "Hand only", "Use ladder", "Seat down", "Drive", "Lay down", "Reach Planet", "Use God mode" };
            int gravity = objs[13].data1[0].x;
            if (gravity <= 0) gravity = 0;
            if (gravity > 9) gravity = 9;
            bool finish13 = objs[13].finished;
            stext.Append("\n" + (finish13 ? checkmark : xmark) + texts[12] + " <color=" + (finish13 ? "green" : "red") + ">" + gravitystate[gravity] + "</color>");
        }

        //BUILD, MINE, FIND, PRESS, INTERACT, USE, UPGRADE, REPAIR, DISMANTLE, DAMAGE, PICKUP, DESTROY, MOVE, ROTATE, BUILD HULL, DESTROY HULL
        for (int i = 19; i < 27; i++)
        {
            // Slots 19 to 26 list one line per data1 entry as z/y plus the block name looked up by
            // x; here z is printed as stored, and the mark turns green once z reaches y.
            if (objs[i] != null)
            {
                for (int j = 0; j < objs[i].data1.Length; j++)
                {
                    int pts = objs[i].data1[j].z;
                    int ggs = objs[i].data1[j].y;
                    bool ffs = pts >= ggs;
                    stext.Append("\n" + (ffs ? checkmark : xmark) + texts[i - 1] + " <color=" + (ffs ? "green" : "red") + ">" + pts + "/" + ggs + " " + datactrl.blockiddata[objs[i].data1[j].x].name + "(s)</color>");
                }
            }
        }

        //CRAFT, DISABLE, COUNT MINED, MCOUNT, MISSIONS, PERSON, ITEM, FIND(ITEM), USETOOLS, PLANT, HARVEST, REPLENISH, USEAWPN, ENTER, REACH
        foreach (int i in new int[] { 1, 2, 4, 5, 6, 7, 8, 9, 10, 14, 15, 16, 18, 27, 28, 29, 30 })
        {
            if (objs[i] != null)
            {
                // Each entry of a present slot gets its own line, so an objective with three
                // targets prints three lines.
                for (int j = 0; j < objs[i].data1.Length; j++)
                {
                    int pts = objs[i].data1[j].z;
                    int ggs = objs[i].data1[j].y;
                    // Progress is capped for display only, e.g. z 7 with y 5 prints 5/5; the
                    // stored value is not changed.
                    if (pts > ggs)
                        pts = ggs;
                    bool ffs = pts >= ggs;
                    // Everything after the colored verb depends on the slot, and each branch below
                    // closes the color tag itself.
                    stext.Append("\n" + (ffs ? checkmark : xmark) + texts[i - 1] + " <color=" + (ffs ? "green" : "red") + ">");
                    // Slots 1, 7, 10 and 16 name an item from itemiddata, slot 2 uses the text in
                    // data2, slots 8, 29 and 30 show only data2 without counts, slots 4 and 9 use
                    // blockiddata, 5, 6, 14 and 15 use fixed nouns, slot 18 shows an item name
                    // only, and 27 and 28 show bare counts; "(s)" is added only when the goal is
                    // above 1.
                    if (i == 1 || i == 7 || i == 10 || i == 16)
                        stext.Append(pts + "/" + ggs + " " + datactrl.itemiddata[objs[i].data1[j].x].name + ((ggs > 1) ? "(s)" : "") + "</color>");
                    else if (i == 2)
                        stext.Append(pts + "/" + ggs + " " + objs[i].data2[j] + ((ggs > 1) ? "(s)" : "") + "</color>");
                    else if (i == 8 || i == 29 || i == 30)
                        stext.Append(objs[i].data2[j] + "</color>");
                    else if (i == 4)
                        stext.Append(pts + "/" + ggs + " " + datactrl.blockiddata[objs[i].data1[j].x].name + ((ggs > 1) ? "(s)" : "") + "</color>");
                    else if (i == 5)
                        stext.Append(pts + "/" + ggs + " Asteroid ores</color>");
                    else if (i == 6)
                        stext.Append(pts + "/" + ggs + " Missions</color>");
                    else if (i == 9)
                        stext.Append(datactrl.blockiddata[objs[i].data1[j].x].name + "</color>");
                    else if (i == 14)
                        stext.Append(pts + "/" + ggs + " Seeds</color>");
                    else if (i == 15)
                        stext.Append(pts + "/" + ggs + " Plants</color>");
                    else if (i == 18)
                        stext.Append(datactrl.itemiddata[objs[i].data1[j].x].name + "</color>");
                    else if (i == 27 || i == 28)
                        stext.Append(pts + "/" + ggs + "</color>");
                }
            }
        }

        //REPORT BACK
        if (objs[17] != null)
        {
            // The report slot's mark follows only its finished flag; checkmission's "repoback"
            // branch sets it back to false, so this line stays red until the mission is finished.
            bool finish17 = objs[17].finished;
            stext.Append("\n" + (finish17 ? checkmark : xmark) + texts[16] + " <color=" + (finish17 ? "green" : "red") + ">Back when ready</color>");
        }

        // The same text is used for the canvas and the return value, so callers that pass false
        // still get the full description plus checklist.
        string panelpost = stext.ToString();

        // Only a caller asking for a GUI update overwrites the mission canvas with the template
        // title and text.
        if (updateguitext)
            canvctrl.setmisscanvas(template.title, template.description + "\n-------------------------------" + panelpost, true, false);

        return template.description + "\n-------------------------------" + panelpost;
    }

    //CANCEL ACTIVE MISSION
    public void abandonmission(int id, bool request)
    {
        // With request set, the cancel is first broadcast by id; a client returns right after
        // sending without touching local state, while the server goes on to apply the cancel
        // itself.
        if (request)
        {
            netctrl.sendtorest(new Msg_32_Updmission { isdestroy = true, destroyid = id });
            if (!netctrl.isserver)
            {
                return;
            }
        }
        // An unknown id is ignored silently, so a repeated or late cancel message does nothing.
        if (!missions.ContainsKey(id))
        {
            return;
        }
        MissionActive mission = missions[id];
        // Setting isfinished makes every checkmission branch skip this mission from now on, since
        // each one requires an unfinished mission.
        mission.isfinished = true;
        mission.isselected = false;
        // The canvas is cleared and the PDA list refreshed so the cancelled mission disappears
        // from both views.
        canvctrl.setmisscanvas("", "", false, true);
        plctrl.popuptitle("<color=red>Canceled mission</color>");
        canvctrl.setmisscanvas("", "", false, true);
        pdactrl.updatemission(false);

        // The highlight list is walked from the end so RemoveAt does not shift entries that have
        // yet to be checked; entries of this mission and entries whose transform has been
        // destroyed are dropped.
        for (int i = missionhighlatego.Count - 1; i >= 0; i--)
        {
            if ((missionhighlatego[i].missionid == mission.id) || (!missions.ContainsKey(mission.id)) || (missionhighlatego[i].tr == null))
            {
                missionhighlatego.RemoveAt(i);
            }
        }
    }

    //UPDATE CURRENTLY HELD MISSIONS
    public void checkmission(string type, int param1, int param2, string param3, Vec3 eventposition)
    {
        // missionops and missionints are parallel arrays, so an event name at position k targets
        // slot missionints[k], e.g. "build" at position 1 targets slot 4 and "tdestroy" at
        // position 16 targets slot 24; both arrays must keep the same length and order.
        string[] missionops = new[] { "craft", "build", "asteroid", "finishmission", "press", "access", "consume", "plant", "harvest", "replenish", "usetoolweapon", "tupgrade", "trepair", "tdismantle", "tdamage", "tpickup", "tdestroy", "tmove", "trotate", "thulladd", "thullremove" };
        int[] missionints = new[] { 1, 4, 5, 6, 8, 9, 10, 14, 15, 16, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28 };

        int index = System.Array.IndexOf(missionops, type);
        if (index > -1)
        {
            index = missionints[index];
            //check crafting missions
            foreach (MissionActive mission in missions.Values)
            {
                // Only the player's own unfinished missions that have this objective still open
                // are updated, so finished objectives stop counting.
                if (mission.faction == plctrl.playerfaction && !mission.isfinished && mission.objectives[index] != null && !mission.objectives[index].finished)
                {
                    bool update = false;
                    bool check = false;
                    MissionObjective obj = mission.objectives[index];
                    // Every entry whose target id equals param1 advances, so two entries with the
                    // same id both grow from one event.
                    for (int i = 0; i < obj.data1.Length; i++)
                    {
                        if (obj.data1[i].x == param1)
                        {
                            if (obj.data1[i].z < obj.data1[i].y)
                            {
                                // param2 is the step size, e.g. y 5, z 3 and param2 4 give 7,
                                // which is capped back to 5 and plays the objective sound.
                                obj.data1[i].z += param2;
                                update = true;
                                if (obj.data1[i].z > obj.data1[i].y)
                                    obj.data1[i].z = obj.data1[i].y;
                                if (obj.data1[i].z == obj.data1[i].y)
                                    audiomanager("objectivedone", true);

                            }
                        }
                    }
                    // The objective counts as finished only when every entry has reached its goal,
                    // and check mirrors that so mission completion is tested only right after an
                    // objective closes.
                    if (update)
                    {
                        obj.finished = true;
                        check = true;
                        for (int i = 0; i < obj.data1.Length; i++)
                        {
                            if (obj.data1[i].z < obj.data1[i].y)
                            {
                                obj.finished = false;
                                check = false;
                                break;
                            }
                        }
                    }

                    // The panel text is rebuilt only for the selected mission, while the PDA
                    // refresh and network sync run for any change.
                    if (update && mission.isselected)
                    {
                        printmissionpanel(mission, true);
                    }
                    if (update)
                    {
                        pdactrl.updatemission(false);
                    }
                    if (update)
                    {
                        syncmission(mission);
                    }
                    // The mission ends only when every other present objective is finished too;
                    // the finish runs as a coroutine so its delays don't block this loop.
                    if (check && checkmissionbools(mission))
                    {
                        StartCoroutine(missionfinish(mission, eventposition));
                    }
                }
            }
        }
        else
        {
            //CHECK WEAR SPACESUIT, SWITCH LIGHT, SWITCH GLOVES
            index = System.Array.IndexOf(new[] { "flashlight", "spacesuit", "magboots" }, type);
            if (index > -1)
            {
                // "flashlight", "spacesuit" and "magboots" sit at positions 0 to 2, so adding 11
                // gives slots 11, 12 and 13.
                index += 11;
                foreach (MissionActive mission in missions.Values)
                {
                    if (mission.faction == plctrl.playerfaction && !mission.isfinished && mission.objectives[index] != null && !mission.objectives[index].finished)
                    {
                        bool update = false;
                        bool check = false;
                        MissionObjective obj = mission.objectives[index];
                        // param1 must equal the stored state, except that for slots 11 and 12 a
                        // stored 2 accepts any state; slot 13 always needs an exact match.
                        if (obj.data1[0].x == param1 || (index < 13 && obj.data1[0].x == 2))
                        {
                            check = true;
                            audiomanager("objectivedone");
                            obj.finished = true;
                            update = true;
                        }
                        if (update && mission.isselected)
                        {
                            printmissionpanel(mission, true);
                        }
                        if (update)
                        {
                            pdactrl.updatemission(false);
                        }
                        if (update)
                        {
                            syncmission(mission);
                        }
                        if (check && checkmissionbools(mission))
                        {
                            StartCoroutine(missionfinish(mission, eventposition));
                        }
                    }
                }
            }
            else
            {
                //CHECK DISABLE SHIP

                index = System.Array.IndexOf(new[] { "disable", "enter", "reach" }, type);
                if (index > -1)
                {
                    // "disable" maps to slot 2, while "enter" and "reach" map to 28 + 1 = 29 and
                    // 28 + 2 = 30.
                    index = index == 0 ? 2 : 28 + index;
                    foreach (MissionActive mission in missions.Values)
                    {
                        if (mission.faction == plctrl.playerfaction && !mission.isfinished && mission.objectives[index] != null && !mission.objectives[index].finished)
                        {
                            bool update = false;
                            bool check = false;
                            MissionObjective obj = mission.objectives[index];
                            for (int i = 0; i < obj.data1.Length; i++)
                            {
                                // These entries are matched by the text in data2 against param3
                                // rather than by id, and each match advances by exactly 1 whatever
                                // param2 holds.
                                if (obj.data2[i] == param3 && (obj.data1[i].z < obj.data1[i].y))
                                {
                                    obj.data1[i].z += 1;
                                    update = true;
                                    if (obj.data1[i].z > obj.data1[i].y)
                                        obj.data1[i].z = obj.data1[i].y;
                                    if (obj.data1[i].z == obj.data1[i].y)
                                        audiomanager("objectivedone", true);

                                }
                            }
                            // Completion is tested the same way as for the counted objectives: all
                            // entries of the slot must have reached their goals.
                            if (update)
                            {
                                obj.finished = true;
                                check = true;
                                for (int i = 0; i < obj.data1.Length; i++)
                                {
                                    if (obj.data1[i].z < obj.data1[i].y)
                                    {
                                        obj.finished = false;
                                        check = false;
                                        break;
                                    }
                                }
                            }

                            if (update && mission.isselected)
                            {
                                printmissionpanel(mission, true);
                            }
                            if (update)
                            {
                                pdactrl.updatemission(false);
                            }
                            if (update)
                            {
                                syncmission(mission);
                            }
                            if (check && checkmissionbools(mission))
                            {
                                StartCoroutine(missionfinish(mission, eventposition));
                            }
                        }
                    }
                }
                else
                {
                    // "mfmj" closes slot 3 when param1 equals data1[0].y, the value
                    // printmissionpanel reads as the target sector index.
                    if (type == "mfmj")
                    {
                        //CHECK MATERIALS REQ
                        foreach (MissionActive mission in missions.Values)
                        {
                            if (mission.faction == plctrl.playerfaction && !mission.isfinished && mission.objectives[3] != null && !mission.objectives[3].finished)
                            {
                                bool update = false;
                                bool check = false;
                                MissionObjective obj = mission.objectives[3];
                                // Only the first entry of slot 3 is compared, so a jump objective
                                // has a single target sector.
                                if (obj.data1[0].y == param1)
                                {
                                    check = true;
                                    audiomanager("objectivedone");
                                    obj.finished = true;
                                    update = true;
                                }
                                if (update && mission.isselected)
                                {
                                    printmissionpanel(mission, true);
                                }
                                if (update)
                                {
                                    pdactrl.updatemission(false);
                                }
                                if (update)
                                {
                                    syncmission(mission);
                                }
                                if (check && checkmissionbools(mission))
                                {
                                    StartCoroutine(missionfinish(mission, eventposition));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Slot 7 is checked even when already finished, because its progress
                        // mirrors the current inventory and can fall below the goal again.
                        if (type == "getitem")
                        {
                            //UPDATE HAND ITEM
                            foreach (MissionActive mission in missions.Values)
                            {
                                if (mission.faction == plctrl.playerfaction && !mission.isfinished && mission.objectives[7] != null)
                                {
                                    bool update = false;
                                    bool check = false;
                                    MissionObjective obj = mission.objectives[7];
                                    for (int i = 0; i < obj.data1.Length; i++)
                                    {
                                        // plctrl.itemcount is indexed by the entry's item id x,
                                        // and that count replaces z outright instead of being
                                        // added.
                                        int itcount = plctrl.itemcount[obj.data1[i].x];
                                        if (obj.data1[i].z != itcount)
                                        {
                                            update = true;
                                            if (obj.data1[i].z >= itcount)
                                                audiomanager("objectivedone");
                                            // Copying the live count means dropping items lowers
                                            // progress and can reopen the objective on the next
                                            // recount.
                                            obj.data1[i].z = itcount;
                                        }
                                    }
                                    // As with the other branches, the objective closes only if
                                    // every tracked item count is at or above its goal.
                                    if (update)
                                    {
                                        obj.finished = true;
                                        check = true;
                                        for (int i = 0; i < obj.data1.Length; i++)
                                        {
                                            if (obj.data1[i].z < obj.data1[i].y)
                                            {
                                                obj.finished = false;
                                                check = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (update && mission.isselected)
                                    {
                                        printmissionpanel(mission, true);
                                    }

                                    if (update)
                                    {
                                        pdactrl.updatemission(false);
                                    }

                                    if (update)
                                    {
                                        syncmission(mission);
                                    }

                                    if (check && checkmissionbools(mission))
                                    {
                                        StartCoroutine(missionfinish(mission, eventposition));
                                    }
                                }
                            }
                        }
                        else if (type == "repoback")
                        {
                            //SECTOR REVISIT CHECK
                            foreach (MissionActive mission in missions.Values)
                            {
                                // Slot 17 is handled without syncing or PDA updates because its
                                // flag is only set for the duration of the completion test.
                                if (mission.faction == plctrl.playerfaction && !mission.isfinished && mission.objectives[17] != null && !mission.objectives[17].finished)
                                {
                                    bool check = false;
                                    MissionObjective obj = mission.objectives[17];
                                    // The report counts only if x and y equal param1 and param2
                                    // and z is the sector the player is in now.
                                    if (obj.data1[0].x == param1 && obj.data1[0].y == param2 && obj.data1[0].z == univ.currentsector)
                                    {
                                        // The flag is raised for the moment so checkmissionbools
                                        // can see whether everything else is done.
                                        obj.finished = true;
                                        check = true;
                                    }
                                    if (check && checkmissionbools(mission))
                                    {
                                        StartCoroutine(missionfinish(mission, eventposition));
                                    }
                                    // The reset means a report that doesn't complete the mission
                                    // leaves no lasting mark; when it does complete, missionfinish
                                    // has already set isfinished before its first yield, so later
                                    // checks skip the mission.
                                    obj.finished = false;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    //FINISH ACTIVE MISSION
    IEnumerator missionfinish(MissionActive mission, Vec3 missioncenter)
    {
        //RUN IF PLAYER DONE
        if (mission.faction != plctrl.playerfaction)
        {
            // Only the player's own faction runs the finish; other missions end the coroutine at
            // once.
            yield break;
        }

        Data_Mission template = datactrl.missiondata[mission.identifier];

        // The mission is marked finished before any yield, so events arriving during later delays
        // cannot start a second finish for it.
        mission.isfinished = true;
        mission.isselected = false;
        // The mission canvas is cleared and the selection dropped before any end action runs.
        canvctrl.setmisscanvas("", "", false, true);

        //HIGHLIGHTER CHECK
        for (int i = missionhighlatego.Count - 1; i >= 0; i--)
        {
            // Highlighters of the finished mission and those whose transform is gone are removed,
            // walking backward so RemoveAt is safe.
            if ((missionhighlatego[i].missionid == mission.id) || (!missions.ContainsKey(mission.id)) || (missionhighlatego[i].tr == null))
            {
                missionhighlatego.RemoveAt(i);
            }
        }

        //ITEM REMOVE
        if (mission.objectives[7] != null)
            if (mission.objectives[7].data2[0] != "keep")
            {
                // Unless data2[0] is "keep", the goal amount y of each target item x is taken from
                // the player, not the current count z.
                for (int i = 0; i < mission.objectives[7].data1.Length; i++)
                {
                    plctrl.removeitem(mission.objectives[7].data1[i].x, mission.objectives[7].data1[i].y, true);
                }
            }

        //PROCESS MISSION EVENTS
        if (template.endactions != null)
        {
            for (int i = 0; i < template.endactions.Length; i++)
            {
                // Each end action is a ';'-separated string whose first field picks the action and
                // whose other fields are its arguments; actions run in order.
                string[] lines = template.endactions[i].Split(';');
                //WAIT
                if (lines[0] == "delay")
                {
                    // The argument is milliseconds, e.g. "delay;1500" waits 1.5 seconds before the
                    // next action.
                    yield return new WaitForSeconds(int.Parse(lines[1]) / 1000f);
                }
                //PLAY SOUND
                else if (lines[0] == "sound")
                {
                    if (datactrl.audiodata.ContainsKey(lines[1]))
                    {
                        audiomanager(lines[1]);
                    }
                    else
                        Debug.LogWarning("Missing audio " + lines[1] + " for mission " + template.identifier);
                }
                //SHOW REWARD INFO SCREEN
                else if (lines[0] == "print")
                {
                    // An open interaction GUI is closed first, except in the magboots states 6 and
                    // 7, and the mouse lock is rechecked so the overlay can be used.
                    if (plctrl.interact.isinteracting && plctrl.magboots != 6 && plctrl.magboots != 7)
                        plctrl.keyupdate("stopgui");
                    refs.ui.startupoverlay.gameObject.SetActive(true);
                    plctrl.mouselockcheck();
                    // The reward text goes into the Text component on the overlay's second child,
                    // after a fixed heading.
                    refs.ui.startupoverlay.transform.GetChild(1).gameObject.GetComponent<Text>().text = "Mission finished" + "\n\n" + lines[1];
                }
                //REFILL STATS 50%
                else if (lines[0] == "halfstats")
                {
                    // Food uses a larger scale than the other stats: halfstats sets 65 * 20 = 1300
                    // and maxstats 65 * 40 = 2600, and suit oxygen is half of the maximum.
                    plctrl.playerhealth = 50;
                    plctrl.playermorale = 50;
                    plctrl.playerfood = 65 * 20;
                    plctrl.playersleep = 50;
                    plctrl.playerwater = 50;
                    plctrl.playertoilet = 50;
                    plctrl.playersuitoxygen = plctrl.maxsuito2 / 2;
                }
                //REFILL STATS 100%
                else if (lines[0] == "maxstats")
                {
                    plctrl.playerhealth = 100;
                    plctrl.playermorale = 100;
                    plctrl.playerfood = 65 * 40;
                    plctrl.playersleep = 100;
                    plctrl.playerwater = 100;
                    plctrl.playertoilet = 100;
                    plctrl.playersuitoxygen = plctrl.maxsuito2;
                }
                //GIVE ITEM
                else if (lines[0] == "items")
                {
                    // Arguments come in count and name pairs, e.g. "items;2;X;5;Y" gives 2 of X
                    // and then 5 of Y; unknown names are logged and skipped.
                    for (int j = 1; j < lines.Length; j += 2)
                    {
                        if (datactrl.itemdata.ContainsKey(lines[j + 1]))
                        {
                            plctrl.giveitem(lines[j + 1], int.Parse(lines[j]), false, false);
                        }
                        else
                            Debug.LogWarning("Missing item " + lines[j + 1] + " for mission " + template.identifier);
                    }
                    // The inventory is recounted, redrawn and synced once, after all pairs are
                    // given, not after each item.
                    plctrl.countitems();
                    canvctrl.updateinventory();
                    plctrl.networkcomands("updinv");
                    plctrl.updateequippeditem(false, false);
                }
                //GIVE NEW MISSION
                else if (lines[0] == "missions")
                {
                    // Only the server creates follow-up missions, waiting 0.1 seconds before each
                    // one.
                    var wait = new WaitForSeconds(0.1f);
                    if (netctrl.isserver)
                        for (int j = 1; j < lines.Length; j++)
                        {
                            yield return wait;
                            // An unfinished mission with the same identifier blocks a duplicate,
                            // which keeps two peers from both creating it.
                            bool exists = false;
                            foreach (var m in missions.Values)
                            {
                                if (m.identifier == lines[j] && !m.isfinished)
                                {
                                    exists = true;
                                    break;
                                }
                            }
                            if (exists)
                            {
                                Debug.Log("Not getting mission since it already exists(MP desync).");
                                continue;
                            }
                            // New missions inherit the finished mission's faction, store
                            // parameters and center position.
                            var mis = generatemission(lines[j], -1, mission.faction, mission.storeparam1, mission.storeparam2, mission.storeparam3, missioncenter);
                            loadmission(mis);
                            syncmission(mis);
                        }
                }
                //GIVE SCORE INCREASE
                else if (lines[0] == "score")
                {
                    // A score action adds one completed quest plus the given points, saves the
                    // settings and starts the score upload.
                    datactrl.playerscores.Squests += 1;
                    datactrl.playerscores.Sscore += int.Parse(lines[1]);
                    datactrl.savesettings(false, false, true);
                    StartCoroutine(canvctrl.uploadscore());
                }
                //GIVE POPUP MSG
                else if (lines[0] == "title")
                {
                    plctrl.popuptitle("<color=#32CD32>Finished mission " + template.title + "</color>");
                }
                //GIVE POPUP MSG CUSTOM
                else if (lines[0] == "customtitle")
                {
                    // A custom title without a second field shows nothing.
                    if (lines.Length > 1)
                        plctrl.popuptitle("<color=#32CD32>Finished mission " + lines[1] + "</color>");
                }
                else
                {
                    // Unknown actions are logged and skipped, so later actions still run.
                    Debug.LogWarning("Unknown end action " + lines[0] + " for mission " + template.title);
                }
            }
        }

        // The final sync after all actions lets peers see the finished state. The "finishmission"
        // event then maps to slot 6 with id 0 and step 1, so each finished mission adds one to
        // every open slot-6 entry with x of 0; this may in turn finish those missions.
        syncmission(mission);

        // CHECK FINISHMISION TRIGGERS
        checkmission("finishmission", 0, 1, "", missioncenter);

        //UPDATE PANEL
        pdactrl.updatemission(false);
    }

    public void syncmission(MissionActive mission)
    {
        // Before the Sandbox stage nothing is sent, so a client that is still starting does not
        // push mission state.
        if (netctrl.gamestage < GameStage.Sandbox)
            return; // PREVENT CLIENT FROM SENDING EVENTS WHILE STARTING CLIENT

        if (netctrl.cansend)
        {
            // The whole mission is serialized into one message; the server sends it to all
            // clients, and a client sends it to the server.
            Msg_32_Updmission sendmsg = new Msg_32_Updmission()
            {
                mission = serializemission(mission)
            };
            if (netctrl.isserver)
            {
                netctrl.sendtoclients(sendmsg, true);
            }
            else
            {
                netctrl.sendtoserver(sendmsg, true);
            }
        }
    }

    //CHECK IF COMPLETED
    bool checkmissionbools(MissionActive mission)
    {
        // Null slots are ignored, so a mission with no objectives at all counts as complete.
        for (int i = 0; i < mission.objectives.Length; i++)
        {
            if (mission.objectives[i] != null)
            {
                if (!mission.objectives[i].finished)
                {
                    return false;
                }
            }
        }
        return true;
    }

    //LOAD SHIP
    public int loadship(Data_Shipclass c, bool allowloot, bool allowai, bool allowcrew, bool despawnable, Vec3 center)
    {

        // The faction is clamped to the rows of the politics table, e.g. with 5 rows faction 9
        // becomes 4 and -1 becomes 0, so the lookups below stay in range.
        c.faction = Mathf.Clamp(c.faction, 0, univ.politics.GetLength(0) - 1);
        // The ship component gets a new GameObject and is registered under its id before init.
        SHIP_Control s1 = new GameObject().AddComponent<SHIP_Control>();
        ships.Add(c.id, s1);
        s1.init(this, netctrl, canvctrl, plctrl, datactrl, refs, pdactrl, c, allowloot, allowai, allowcrew, despawnable, univ.currentsector, center, c.spawnaskinematic);
        //check if something was trying to attack ship being spawned
        Vector3 shipcenter = s1.transf.position;
        // Every ship hostile to the new ship's faction, with any of system stats 69 to 71 in group
        // 5 set, gets panel command 72 if the new ship is within its sensor range.
        foreach (SHIP_Control s2 in ships.Values)
        {
            if (univ.politics[c.faction, s2.shipfaction] < 0)
            {
                if (s2.systemstats[5, 69] == 1 || s2.systemstats[5, 70] == 1 || s2.systemstats[5, 71] == 1)
                {
                    // Squared distances are compared to avoid a square root, e.g. range 100 gives
                    // 10000, and a ship 90 away gives 8100, which is inside.
                    if ((s2.transf.position - shipcenter).sqrMagnitude < s2.sensorrange * s2.sensorrange)
                    {
                        s2.consolectrlpanel(72);
                    }
                }
            }
        }
        // The ship targeting list is rebuilt so the new ship can be picked.
        canvctrl.targettingset("ship");

        // Only a server that can send broadcasts the spawn, with the saved ship, current universe
        // center and spawn flags.
        if (netctrl.isserver && netctrl.cansend == true)
        {
            var sendmsg = new Msg_21_Spawnship()
            {
                ship = ships[c.id].saveship(false, true),
                center = univ.center3,
                loot = allowloot,
                crew = allowcrew,
                ai = allowai,
                despawnable = despawnable
            };
            netctrl.sendtoclients(sendmsg, true);
        }

        return c.id;
    }

    public IEnumerator spawnshipwithdelay(string shipclass, int faction, bool allowai, bool allowcrew, string shipname, Vec3 pos, Vec3 rot, Vec3 center, bool allowloot, bool despawnable,float delay)
    {
        // The delay is counted in whole seconds, e.g. 2.5 runs the loop for i = 0, 1, 2 and waits
        // 3 seconds; 0 spawns at once.
        for (int i = 0; i < delay; i++)
        {
            yield return new WaitForSeconds(1f);
            // The stage is checked after each second, so leaving the game during the wait cancels
            // the spawn.
            if (netctrl.gamestage < 4)
            {
                yield break;
            }
        }
        spawnship(shipclass, faction, allowai, allowcrew, shipname, pos, rot, center, allowloot, despawnable);
    }

    public int spawnship(string shipclass, int faction, bool allowai, bool allowcrew, string shipname, Vec3 pos, Vec3 rot, Vec3 center, bool allowloot, bool despawnable = false)
    {
        // A client only asks the server to spawn and returns -1, since it assigns no id itself.
        if (!netctrl.isserver)
        {
            Msg_50_SpawnShipReq sendmsg = new Msg_50_SpawnShipReq()
            {
                shipclass = shipclass,
                faction = faction,
                ai = allowai,
                crew = allowcrew,
                name = shipname,
                pos = pos,
                rot = rot,
                center = center,
                loot = allowloot,
                despawnable = despawnable
            };
            netctrl.sendtoserver(sendmsg, true);
            return -1;
        }


        //LOAD FROM JSON
        Data_Shipclass c = null;
        if (datactrl.designdata.ContainsKey(shipclass))
        {
            //SHALLOW COPY
            c = JsonUtility.FromJson<Data_Shipclass>(JsonUtility.ToJson(datactrl.designdata[shipclass]));
            // For vanilla designs, each non-empty path field is replaced by the class name itself.
            if (datactrl.designdata[shipclass].isvanila)
            {
                //REAPLY VANILA PATH if has path
                if (c.comps != null && c.comps.Length > 0)
                    c.comps = shipclass;
                if (c.storedialog != null && c.storedialog.Length > 0)
                    c.storedialog = shipclass;
                if (c.storemiss != null && c.storemiss.Length > 0)
                    c.storemiss = shipclass;
                if (c.walls != null && c.walls.Length > 0)
                    c.walls = shipclass;
                if (c.design != null && c.design.Length > 0)
                    c.design = shipclass;
            }
        }
        else
        {
            // Classes missing from designdata are loaded from the Ships folder; if the file is
            // missing too, -1 is returned and nothing spawns.
            if (!datactrl.fileexists("Ships", shipclass + ".json"))
            {
                Debug.LogWarning("Missing ship design:" + shipclass);
                return -1;
            }
            c = JsonUtility.FromJson<Data_Shipclass>(datactrl.readshipfile(shipclass + ".json"));
        }

        //configure
        c.id = 0;
        // The id is the lowest free key, e.g. with ships 0, 1 and 3 present the new ship gets 2.
        while (ships.ContainsKey(c.id))
        {
            c.id++;
        }
        c.shipclass = shipclass;
        c.faction = faction;
        // Placeholders are replaced only in names longer than five characters; "$shipname" takes
        // the design's own name, e.g. "$shipname-$shipid" with name "Alpha" and id 2 gives
        // "Alpha-2".
        if (shipname != null && shipname.Length > 5)
        {
            shipname = shipname.Replace("$shipname", c.shipname);
            shipname = shipname.Replace("$shipid", c.id.ToString());
        }

        // Without a name, the class name is used; either way the first letter is made upper case,
        // e.g. "scout" becomes "Scout".
        if (shipname == null || shipname.Length == 0)
        {
            c.shipname = shipclass.Substring(0, 1).ToUpper() + shipclass.Substring(1, shipclass.Length - 1);
        }
        else
        {
            c.shipname = shipname.Substring(0, 1).ToUpper() + shipname.Substring(1, shipname.Length - 1);
        }
        // Position and rotation are stored as scaled longs, e.g. pos.x 2.5 becomes 2500 and rot.y
        // 90 becomes 9000; the remaining six values start at zero.
        pos *= 1000;
        rot *= 100;
        c.transf = new long[] { System.Convert.ToInt64(pos.x), System.Convert.ToInt64(pos.y), System.Convert.ToInt64(pos.z), System.Convert.ToInt64(rot.x), System.Convert.ToInt64(rot.y), System.Convert.ToInt64(rot.z), 0, 0, 0, 0, 0, 0 };

        //create
        int index = loadship(c, allowloot, allowai, allowcrew, despawnable, center);

        // Subscribers get the new ship's id after it has been loaded.
        onShipSpawned?.Invoke(index);

        return index;
    }

    //DESTROY SHIP AND CHECK ITEMS
    public void destroyship(int index, bool explosionstats, bool request)
    {
        // With request set, the destroy is forwarded (server to clients, client to server), and
        // unlike abandonmission both sides then destroy the ship locally.
        if (request)
        {
            Msg_45_Destroyship sendmsg = new Msg_45_Destroyship()
            {
                index = index,
                explosion = explosionstats
            };
            if (netctrl.isserver)
            {
                netctrl.sendtoclients(sendmsg, true);
            }
            else
            {
                netctrl.sendtoserver(sendmsg, true);
            }
        }
        SHIP_Control ship = ships[index];
        // The ship's own destroy handling runs first, while its objects and children still exist.
        ship.onshipdestroyed();

        if (explosionstats)
        {
            // A visible explosion is spawned at the ship, scaled up sevenfold and removed after
            // two seconds, and the destroyed-ship score is saved.
            GameObject explosion = Instantiate(refs.vfx.explosion, ship.transf.position, Quaternion.identity);
            explosion.transform.localScale = new Vector3(7f, 7f, 7f);
            Destroy(explosion, 2f);
            datactrl.playerscores.Ssdist += 1;
            datactrl.savesettings(false, false, true);
        }

        // A player seated in this ship (magboots state 5 or 6) is switched to state 20 before the
        // ship goes away.
        if (plctrl.magboots == 5 || plctrl.magboots == 6)
        {
            if (plctrl.seatshipid == index)
            {
                plctrl.setmagboots(20);
            }
        }
        //IF DOCKED TO ANY SHIP
        bool dockedcheck = false;
        // Docking is cleared now and recorded, so the player can be killed after cleanup if the
        // ship explodes.
        if (plctrl.dockedidship == ship.shipid)
        {
            plctrl.dockedidship = -1;
            dockedcheck = true;
        }

        //move gameobjects from destroyed ship to world
        for (int i = 0; i < ship.itemlist.childCount; i--, i++)
        {
            // Reparenting removes the child from itemlist, so i-- followed by i++ keeps i at 0 and
            // the loop moves children until the list is empty.
            ship.itemlist.GetChild(i).parent = gamelists[5].transform;
        }
        // Moved children leave the ship transform, so i is stepped back to read the child that
        // shifted into the same index; any other child stays and i moves on.
        for (int i = 0; i < ship.transf.childCount; i++)
        {
            GameObject childgo = ship.transf.GetChild(i).gameObject;
            if (childgo.name.StartsWith("PLAYER"))
            {
                childgo.transform.parent = gamelists[2].transform;
                i--;
            }
            else if (childgo.name.StartsWith("VEH"))
            {
                childgo.transform.parent = gamelists[7].transform;
                i--;
            }
            else if (childgo.name.StartsWith("RB-v"))
            {
                childgo.transform.parent = gamelists[7].transform;
                i--;
            }
            else if (childgo.name.StartsWith("ITEM"))
            {
                childgo.transform.parent = gamelists[5].transform;
                i--;
            }
        }

        // An open GUI on this ship (entity type 1 with this id) is closed so it doesn't refer to a
        // removed ship.
        if (plctrl.interact.isinteracting && plctrl.interact.entitytype == 1 && plctrl.interact.entityid == index)
            plctrl.keyupdate("stopgui");

        //RESET TARGTITTING
        foreach (SHIP_Control s in ships.Values)
        {
            // Every ship targeting this one has its target cleared and its cockpit target display
            // refreshed.
            if (s.targettype == 1 && index == s.targetid)
            {
                //SET TARGET
                s.networkcommand("settargetship", -1, null, true);
                s.cockpitupdate("upddisptrgtinfo");
                s.cockpitupdate("upddisptrgtstats");
            }
        }

        //DESTROY
        Destroy(ships[index].shiprb.gameObject);
        // The rigidbody object and the ship object are destroyed separately, and the id is removed
        // from both ships and waveships.
        Destroy(ships[index].gameObject);
        ships.Remove(index);
        waveships.Remove(index);
        updatetargetstats(false, -1);
        canvctrl.targettingset("ship");

        // A docked player is killed only when the ship explodes; a silent removal just undocks
        // them.
        if (dockedcheck & explosionstats)
        {
            plctrl.killplayer("exploding ship");
        }
    }

    //DISABLE SHIP PLUS UPDATE PDA TEXT
    public void disableship(int index)
    {
        // Every cockpit's target info is refreshed so the disabled state shows.
        foreach (SHIP_Control s in ships.Values)
        {
            s.cockpitupdate("upddisptrgtinfo");
        }
        //CHECK FOR ENEMY WAVE
        if (netctrl.isserver)
        {
            // On the server, a wave counts as cleared only when this ship is the last one left in
            // waveships.
            if (waveships.Count == 1)
                if (waveships[0] == index)
                {
                    Stored_Sector cursec = univ.currentsectorref;
                    cursec.wavescleared += 1;
                    // After six cleared waves the sector is marked cleared, and the message is
                    // shown locally and sent to clients as chat.
                    if (cursec.wavescleared >= 6)
                    {
                        cursec.cleared = true;
                        string tekstm = "<color=yellow>Ship</color>: Long range sensors indicate" + "\n" + "no more drones in this sector.";
                        plctrl.printinchat(tekstm);
                        if (netctrl.cansend)
                        {
                            var sendmsg = new Msg_10_Chat
                            {
                                text = tekstm
                            };
                            netctrl.sendtoclients(sendmsg, true);
                        }
                    }
                    string tekst = "<color=blue>Wave cleared!</color>";
                    plctrl.popuptitle(tekst);
                    if (netctrl.cansend)
                    {
                        var sendmsg = new Msg_10_Chat
                        {
                            text = tekst,
                            title = true
                        };
                        netctrl.sendtoclients(sendmsg, true);
                    }
                    // The sector-clear popup shows whenever a wave ends in an already cleared
                    // sector, not just the first time.
                    if (univ.currentsectorref.cleared)
                    {
                        string tekst2 = "<color=blue>Sector clear!</color>";
                        plctrl.popuptitle(tekst2);
                        if (netctrl.cansend)
                        {
                            var sendmsg = new Msg_10_Chat
                            {
                                text = tekst2,
                                title = true
                            };
                            netctrl.sendtoclients(sendmsg, true);
                        }
                        foreach (SectorPosition s in galaxymap.sectors)
                        {
                            // Clearing the galaxy's center sector is the win: a popup is shown and
                            // sent, and one "alien" item is given.
                            if (s.iscenter && s.index == univ.currentsector)
                            {
                                // The score upload needs univ.check to equal this value derived
                                // from seedhash; otherwise the values are only logged.
                                bool uploadscoreflag = univ.check == ((univ.seedhash % 2543) + 7);
                                tekst2 = "<color=blue>You finished Adrorium! " + ((uploadscoreflag) ? "Uploading score." : "") + "</color>";
                                plctrl.popuptitle(tekst2);
                                if (netctrl.cansend)
                                {
                                    var sendmsg = new Msg_10_Chat
                                    {
                                        text = tekst2,
                                        title = true
                                    };
                                    netctrl.sendtoclients(sendmsg, true);
                                }
                                plctrl.giveitem("alien", 1, false, true);
                                if (uploadscoreflag)
                                {
                                    // Play time is divided by 100000 and truncated before it is
                                    // uploaded.
                                    canvctrl.uploadtime((int)(univ.playtime / 100000));
                                }
                                else
                                    Debug.Log("Unable to upload score. " + univ.check + " " + univ.seedhash + " " + (int)(univ.playtime / 100000));
                                break;
                            }
                        }
                    }
                }
        }
        // The ship leaves the wave list on every peer, not only on the server.
        waveships.Remove(index);

        //RESET TARGTITTING
        updatetargetstats(false, index);
        canvctrl.targettingset("ship");

        onShipDisabled?.Invoke(index);
    }

    public void undisableship(int index)
    {

        // Cockpit displays and targeting are refreshed the same way as in disableship, and the
        // same onShipDisabled event is raised, so subscribers get this index for both disabling
        // and re-enabling.
        foreach (SHIP_Control s in ships.Values)
        {
            s.cockpitupdate("upddisptrgtinfo");
        }

        //RESET TARGTITTING
        updatetargetstats(false, index);
        canvctrl.targettingset("ship");

        onShipDisabled?.Invoke(index);
    }
}
