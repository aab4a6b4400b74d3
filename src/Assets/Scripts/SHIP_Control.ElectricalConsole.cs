/*
 * Stores items into a ship's cargo blocks and runs the console buttons that switch its power
 * systems. storeitems runs only on the server: it buckets each usable cargo block's slots by item
 * type, fills them in up to three passes, sends every changed block's inventory to clients and
 * returns what was moved and what is left. Button ids carry a panel kind in the hundreds and a
 * slot in the remainder, indexing the shared systemstats (on/off) and systemstatspressable
 * (enabled) grids. updatebutton sends presses to c_ele, which flips or selects the slot and then
 * calls one c_ele_* routine; that routine re-derives its subsystem's slots from group counts and
 * gridid flags, sums groupmulty and fires onButtonsChangedCommand. syncstates presses buttons
 * until the grids match a list of ids that should be on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Steamworks;

public partial class SHIP_Control : MonoBehaviour
{
    /// <summary>
    /// Returns two arrays. The first holds, per cargo item type, the summed amounts moved by each
    /// itemstack call; an entry is made for every cargo item visited, so zero sizes can appear. The
    /// second holds the input entries whose size and type are still above zero after the passes.
    /// stackonly limits storing to the first pass; presentonly skips only the third. Example:
    /// stackonly=false, presentonly=true runs passes one and two.
    /// </summary>
    public Item[][] storeitems(Item[] itemstostore, bool stackonly, bool presentonly)
    { //returns leftovers
        // Clients get null, the same result as a null or empty input array.
        if (!netctrl.isserver)
        {
            Debug.LogWarning("MP Client can't call storeitems in ship directly.");
            return null;
        }
        if (itemstostore == null)
        {
            Debug.LogWarning("Null item array at storeitems.");
            return null;
        }
        if (itemstostore.Length == 0)
        {
            return null;
        }

        // Keyed by the cargo slot's item type, read after stacking; the value is the running total
        // moved into slots of that type.
        Dictionary<int, int> changedinv = new Dictionary<int, int>(); //changed inventory items
        // Used as a set of touched block ids; the stored value is always 0 and never read.
        Dictionary<int, int> changedcargo = new Dictionary<int, int>(); //changed cargo compartments

        //find stackable cargo
        Dictionary<int, Dictionary<int,List<Item>>> validcargo = new Dictionary<int, Dictionary<int, List<Item>>>(); //blockid, <item's type,item list>
        // Blocks whose type disallows storing, or whose lock key is in lockedblocks, get no entry
        // and so take no items. Example key for ship 7, block 12: "1-7-12".
        foreach(KeyValuePair<int,Item[]> kv in storeinv) {
            if (!datactrl.blockiddata[cubes[kv.Key].type].allowsstoring || gamectrl.lockedblocks.ContainsKey("1-" + shipid.ToString() + "-" + kv.Key.ToString())) {
                continue;
            }
            // Bucket 0 is created even when the block has no empty slots, so every entry in
            // validcargo has it.
            Dictionary<int,List<Item>> thisvalidcargo = new Dictionary<int, List<Item>> { {0,new List<Item>()} }; //catches all types and 0 types
            validcargo.Add(kv.Key, thisvalidcargo);
            // Starts at 1, so slot 0 of each block's array is never bucketed or filled.
            for(int i = 1; i < kv.Value.Length; i++)
            {
                Item item = kv.Value[i];
                // Any type below 1 goes into bucket 0 with the empty slots.
                if(item.type < 1) {
                    thisvalidcargo[0].Add(item);
                } else if (thisvalidcargo.ContainsKey(item.type)) {
                    thisvalidcargo[item.type].Add(item);
                } else {
                    thisvalidcargo.Add(item.type, new List<Item>() { item });
                }
            }
        }

        //count compatible space
        foreach(Item itemtostore in itemstostore)
        {
            // Entries with size 0 or less are skipped in every pass.
            if(itemtostore.size > 0)
            {
                //stackable pass
                foreach(KeyValuePair<int,Dictionary<int,List<Item>>> kv in validcargo)
                {
                    // Only slots already holding this exact type are tried. An incoming item of
                    // type 0 matches bucket 0 here, so it reaches empty slots even in this pass.
                    if (kv.Value.ContainsKey(itemtostore.type))
                    {
                        foreach (Item item in kv.Value[itemtostore.type])
                        {
                            // The breaks below stop once itemtostore.size reaches 0, so this loop
                            // depends on itemstack lowering the incoming item's size by what it
                            // moved.
                            int stackedsize = plctrl.itemstack(itemtostore, item);
                            
                            if (changedinv.ContainsKey(item.type)) {
                                changedinv[item.type] += stackedsize;
                            } else {
                                changedinv.Add(item.type, stackedsize);
                            }
                            if (stackedsize > 0)
                            {
                                // AddOrOverwrite lets a block be marked many times without a
                                // duplicate-key error.
                                changedcargo.AddOrOverwrite(kv.Key, 0);
                            }
                            if (itemtostore.size == 0)
                            {
                                break;
                            }
                        }
                        // This breaks the block loop; the break above only left the slot loop.
                        if(itemtostore.size == 0)
                        {
                            break;
                        }
                    }
                }
            }
        }

        //non-stackable pass
        if (!stackonly) {
            foreach (Item itemtostore in itemstostore) {
                if (itemtostore.size > 0) {
                    foreach (KeyValuePair<int, Dictionary<int, List<Item>>> kv in validcargo) {
                        if (kv.Value.ContainsKey(itemtostore.type) && kv.Value.ContainsKey(0)) {
                            foreach (Item item in kv.Value[0]) {
                                int stackedsize = plctrl.itemstack(itemtostore, item);

                                if (changedinv.ContainsKey(item.type)) {
                                    changedinv[item.type] += stackedsize;
                                } else {
                                    changedinv.Add(item.type, stackedsize);
                                }
                                if (stackedsize > 0) {
                                    changedcargo.AddOrOverwrite(kv.Key, 0);
                                }
                                if (itemtostore.size == 0) {
                                    break;
                                }
                            }
                            if (itemtostore.size == 0) {
                                break;
                            }
                        }
                    }
                }
            }
        }

        //empty slot pass
        if (!presentonly && !stackonly) {
            foreach (Item itemtostore in itemstostore) {
                if (itemtostore.size > 0) {
                    foreach (KeyValuePair<int, Dictionary<int, List<Item>>> kv in validcargo) {
                        if (kv.Value.ContainsKey(0)) {
                            foreach (Item item in kv.Value[0]) {
                                int stackedsize = plctrl.itemstack(itemtostore, item);

                                if (changedinv.ContainsKey(item.type)) {
                                    changedinv[item.type] += stackedsize;
                                } else {
                                    changedinv.Add(item.type, stackedsize);
                                }
                                if (stackedsize > 0) {
                                    changedcargo.AddOrOverwrite(kv.Key, 0);
                                }
                                if (itemtostore.size == 0) {
                                    break;
                                }
                            }
                            if (itemtostore.size == 0) {
                                break;
                            }
                        }
                    }
                }
            }
        }

        //sync inventory changes
        if (netctrl.cansend)
        {
            foreach(KeyValuePair<int,int> kv in changedcargo)
            {
                Msg_24_Upshipdinv msg = new Msg_24_Upshipdinv
                {
                    shipid = shipid,
                    blockid = kv.Key,
                    cargosize = datactrl.blockiddata[cubes[kv.Key].type].inventorysize,
                    inv = PLAYER_Control.serializeitems(storeinv[kv.Key]),
                    miss = null,
                    domiss = false,
                    doinv = true,
                    dodialog = false,
                    dialogs = null,
                };
                netctrl.sendtoclients(msg, true);
            }
        }
        // Item counts and the inventory UI refresh only when the local player is docked at this
        // ship.
        if (plctrl.dockedidship == shipid)
        {
            plctrl.countshipitems();
            canvctrl.updateinventory();
        }

        //done
        List<Item> leftoverinv = new List<Item>(changedinv.Count);//0 items
        foreach (KeyValuePair<int, int> kv in changedinv)
        {
            leftoverinv.Add(new Item
            {
                type = kv.Key,
                size = kv.Value,
            });
        }
        List<Item> leftoveritems = new List<Item>();
        foreach (Item itemtostore in itemstostore)
        {
            // Entries with type 0 or below are left out even if they still have size.
            if (itemtostore.size > 0 && itemtostore.type > 0)
            {
                leftoveritems.Add(itemtostore);
            }
        }
        return new Item[][] { leftoverinv.ToArray(), leftoveritems.ToArray() };
    }
    /// <summary>
    /// Decodes the id; example 463 gives kind 4, btn 63. Disabled slots return false. Kinds 1, 4
    /// and 7 pass the full id to c_ele. Only kinds 5 and 7 return their handler's result; all other
    /// kinds return false even when the press took effect.
    /// </summary>
    public bool updatebutton(int buttonid) {
        int btn = (buttonid % 100);
        int kind = (buttonid / 100);

        if(systemstatspressable[kind, btn] == 0)
        {
            return false;
        }

        if(kind == 1) //ele
        {
            c_ele(buttonid);
        }
        else if(kind == 2) //wep
        {
            // The -1 is passed as it stands; its meaning lies in consoleweapons.
            consoleweapons(btn, -1);
        }
        else if(kind == 3) //eng
        {
            consoleengines(btn);
        }
        else if(kind == 4) //ele
        {
            c_ele(buttonid);
        }
        else if(kind == 5) //ctrl
        {
            return consolectrlpanel(btn); //requires timed depress
        }
        else if(kind == 6) //shi
        {
            consoleshields(btn);
        }
        else if(kind == 7) //maint
        {
            return c_ele(buttonid);
        }
        else if(kind == 8) //lq
        {
            consoleliquids(btn);
        }



        return false;
    }

    private void sys_toggle(int btn)
    {
        // 1 - x flips cleanly only for 0 and 1; any other stored value would become a different
        // number.
        systemstats[btn / 100,btn % 100] = 1-systemstats[btn / 100, btn % 100];
    }

    private void sys_set(int btn, int val)
    {
        systemstats[btn / 100, btn % 100] = val;
    }
    private void sys_set_pressable(int btn,int val)
    {
        systemstatspressable[btn / 100, btn % 100] = val;
    }
    /// <summary>
    /// Sets the slot's value and its enabled flag to the same number.
    /// </summary>
    private void sys_set_both(int btn,int val)
    {
        sys_set(btn,val);
        sys_set_pressable(btn,val);
    }

    public bool sys_get(int btn)
    {
        // Only an exact 1 counts as on.
        return systemstats[btn / 100, btn % 100] == 1;
    }
    public bool sys_getpressable(int btn)
    {
        return systemstatspressable[btn / 100, btn % 100] == 1;
    }

    //board command funcs ////////////////////////////////

    private void pressdepress(int buttonid)
    {
        // The coroutine is started on gamectrl, so it runs on gamectrl's MonoBehaviour and not on
        // this ship's.
        gamectrl.StartCoroutine(_pressdepress(buttonid));
    }
    /// <summary>
    /// Gives a momentary press: the slot reads 1 for 0.2 seconds and then 0. Listeners are told the
    /// kind both times.
    /// </summary>
    IEnumerator _pressdepress(int buttonid)
    {
        systemstats[buttonid / 100, buttonid % 100] = 1;
        onButtonsChangedCommand?.Invoke(buttonid/100);
        yield return new WaitForSeconds(0.2f);
        systemstats[buttonid / 100, buttonid % 100] = 0;
        onButtonsChangedCommand?.Invoke(buttonid/100);
    }

    /// <summary>
    /// vals lists the ids that should be on and must be sorted by kind. lasthit only moves forward,
    /// so an id that comes before a later kind's last match is never read. Example: with [153, 460,
    /// 175], kind 1 matches index 2 and sets lasthit to 3, so kind 4 starts past 460 and misses it.
    /// </summary>
    public void syncstates(List<int> vals)
    {
        // One buffer is reused for every kind and cleared at the start of each one.
        int[] realstats = new int[100]; //synclocal vals
        int lasthit = 0;
        // Only kinds 1 to 8 are checked.
        for (int x = 1; x < 9; x++)
        {
            for (int i = 0; i < 100; i++)
            {
                realstats[i] = 0;
            }
            for (int i = lasthit; i < vals.Count; i++)
            {
                if (vals[i] / 100 == x)
                {
                    lasthit = i + 1;
                    realstats[vals[i] % 100] = 1;
                }
            }

            // Each mismatch is fixed by a real press through updatebutton, so pressable checks and
            // knock-on changes still apply. The press can fail or leave the slot wrong; the log
            // line shows the old value, the new value and the wanted value.
            for(int y = 0; y < 100; y++)
            {
                if (systemstats[x, y] != realstats[y])
                {
                    int ogval = systemstats[x, y];
                    bool res = updatebutton(x * 100 + y);
                    plctrl.popuptext("Fixed desync " + x.ToString() + " " + y.ToString() + " " + ogval.ToString() + ">" + systemstats[x, y].ToString() + " should be:" + realstats[y].ToString() + " success:" + res.ToString());
                    Debug.Log("Fixed desync " + shipname + " " + x.ToString() + " " + y.ToString() + " " + ogval.ToString() + ">" + systemstats[x, y].ToString() + " should be:" + realstats[y].ToString() + " success:" + res.ToString());
                }
            }
        }
    }
    //elec
    private void c_ele_reactor()
    {
        // Reactor slots on kind 1: 50 master, 51 cooling, 52 second prerequisite, 53 running, 54
        // stop, 55 and 56 launch/eject, 60 to 66 output level. groupmulty[1] is rebuilt from zero
        // on every call.
        groupmulty[1] = 0;

        // With no reactors or gridid[0] off, every reactor slot from 50 to 69 is cleared and
        // disabled.
        if (groups["reactors"] < 1 || !gridid[0].on)
        {
            for (int i = 50; i < 70; i++)
            {
                systemstats[1, i] = systemstatspressable[1, i] = 0;
            }
            onButtonsChangedCommand?.Invoke(1);
            return;
        }
        systemstatspressable[1, 50] = 1;
        // Master off clears slots 51 to 69 but leaves 50 enabled, so the master can be turned back
        // on.
        if(systemstats[1, 50] == 0)
        {
            for (int i = 51; i < 70; i++)
            {
                systemstats[1, i] = systemstatspressable[1, i] = 0;
            }
            onButtonsChangedCommand?.Invoke(1);
            return;
        }
        // Sync needs both gridid[7] and gridid[3]; cooling needs gridid[3] alone.
        bool canheatsinkssync = gridid[7].on && gridid[3].on;
        bool canheatsinkscool = gridid[3].on;

        if (!canheatsinkscool) {
            systemstats[1, 51] = 0;
        }

        // 54 works as a stop: once on, it clears itself and 53. Losing sync also drops 53.
        if(systemstats[1,54] == 1 || (systemstats[1,53] == 1 && !canheatsinkssync))
        {
            systemstats[1, 54] = systemstats[1, 53] = 0;
        }

        // While running, stop is enabled and the master is locked, so the master can't be switched
        // off under a running reactor.
        systemstatspressable[1, 54] = systemstats[1, 53]; //jstatespressable
        systemstatspressable[1, 50] = 1 - systemstats[1, 53]; //jstatespressable

        // Output levels work only while running. The level that is already selected is disabled,
        // so it can't be pressed again.
        if (systemstats[1, 53] == 0) {
            for (int i = 60; i < 67; i++)
            {
                systemstats[1, i] = systemstatspressable[1, i] = 0;
            }
        }
        else
        {
            for (int i = 60; i < 67; i++)
            {
                systemstatspressable[1, i] = 1-systemstats[1, i];
            }
        }


        // 55 is enabled only with the master on, and 56 only while 55 is on. 56 is reset on every
        // call, so it never stays lit.
        systemstatspressable[1, 55] = systemstats[1, 50];
        systemstatspressable[1, 56] = systemstats[1, 55];
        systemstats[1, 56] = 0;
        // Start needs 51 and 52 both on, the reactor not yet running, and sync available.
        systemstatspressable[1, 53] = ((systemstats[1, 51] + systemstats[1, 52]) == 2 && systemstats[1,53] == 0) && canheatsinkssync ? 1 : 0;
        systemstatspressable[1, 51] = (systemstats[1, 50] == 1 && systemstats[1, 53] == 0) && canheatsinkscool ? 1 : 0;
        systemstatspressable[1, 52] = (systemstats[1, 50] == 1 && systemstats[1, 53] == 0 ) ? 1 : 0;

        // Adds the multiplier of each lit level; c_ele lights exactly one level, so normally one
        // value counts. Example: level 163 gives groupmulty[1] = 0.25.
        float[] mults = new float[]{0.01f,0.05f,0.1f,0.25f,0.5f,0.75f,1f};
        for(int i = 0; i < 7; i++)
        {
            groupmulty[1] += systemstats[1, 60 + i] == 1 ? mults[i] : 0;
        }

        onButtonsChangedCommand?.Invoke(1);
    }
    private void c_ele_turbine()
    {
        // Turbine slots on kind 1: 70 master, 71 sync, 72 cooling, 73 and 74 further
        // prerequisites, 75 running, 80 to 86 output level.
        groupmulty[2] = 0;

        if (groups["turbines"] < 1 || !gridid[0].on)
        {
            for (int i = 70; i < 90; i++)
            {
                systemstats[1, i] = systemstatspressable[1, i] = 0;
            }
            onButtonsChangedCommand?.Invoke(1);
            return;
        }
        systemstatspressable[1, 70] = 1;
        if (systemstats[1,70] == 0)
        {
            for (int i = 71; i < 90; i++)
            {
                systemstats[1, i] = systemstatspressable[1, i] = 0;
            }
            onButtonsChangedCommand?.Invoke(1);
            return;
        }

        // Sync needs gridid[2] and gridid[3]; cooling needs gridid[3]. Losing either drops its
        // slot.
        bool canbladessync = gridid[2].on && gridid[3].on;
        bool canbladescool = gridid[3].on;
        if (!canbladessync)
        {
            systemstats[1, 71] = 0;
        }
        if (!canbladescool)
        {
            systemstats[1, 72] = 0;
        }
        // Running survives only while 71 and 72 are both still on.
        if(systemstats[1, 75] + systemstats[1, 71] + systemstats[1, 72] < 3)
        {
            systemstats[1, 75] = 0;
        }

        // While running, the master, 73 and 74 are locked.
        systemstatspressable[1, 70] = 1 - systemstats[1, 75]; //jstatespressable
        systemstatspressable[1, 73] = 1 - systemstats[1, 75]; //jstatespressable
        systemstatspressable[1, 74] = 1 - systemstats[1, 75]; //jstatespressable
        systemstatspressable[1, 71] = (systemstats[1, 75] == 0 && canbladessync) ? 1 : 0;
        systemstatspressable[1, 72] = (systemstats[1, 75] == 0 && canbladescool) ? 1 : 0;
        // 75 stays enabled whenever 71 to 74 are all on, so a running turbine can still be
        // stopped.
        systemstatspressable[1, 75] = (systemstats[1,71] + systemstats[1,72] + systemstats[1,73] + systemstats[1,74]) == 4 ? 1 : 0;

        if (systemstats[1, 75] == 0)
        {
            
            for (int i = 80; i < 87; i++)
            {
                systemstats[1, i] = systemstatspressable[1, i] = 0;
            }
        }
        else
        {
            for (int i = 80; i < 87; i++)
            {
                systemstatspressable[1, i] = 1-systemstats[1, i];
            }
        }

        // Same scale as the reactor. Example: level 184 gives groupmulty[2] = 0.5.
        float[] mults = new float[] { 0.01f, 0.05f, 0.1f, 0.25f, 0.5f, 0.75f, 1f };
        for (int i = 0; i < 7; i++)
        {
            groupmulty[2] += systemstats[1, 80 + i] == 1 ? mults[i] : 0;
        }

        onButtonsChangedCommand?.Invoke(1);
    }
    
    /// <summary>
    /// Battery slots on kind 4: 51 master and 54, which is enabled only while 51 is on and is
    /// cleared when 51 is off. No groupmulty entry is set.
    /// </summary>
    private void c_ele_bat()
    {
        if(!gridid[0].on || groups["batteries"] < 1)
        {
            systemstats[4, 51] = 0;
            systemstatspressable[4, 51] = 0;
            systemstats[4, 54] = 0;
            systemstatspressable[4, 54] = 0;
            onButtonsChangedCommand?.Invoke(4);
            return;
        }

        systemstatspressable[4, 51] = 1;
        if (systemstats[4, 51] == 0) {
            systemstats[4, 54] = 0;
        }

        systemstatspressable[4, 54] = systemstats[4, 51];

        onButtonsChangedCommand?.Invoke(4);
    }
    //sh
    private void c_ele_solar()
    {
        if(!gridid[0].on || groups["solarpanels"] < 1)
        {
            for (int i = 57; i < 59; i++)
            {
                systemstatspressable[4, i] = systemstats[4, i] = 0;
            }
            onButtonsChangedCommand?.Invoke(4);
            return;
        }

        systemstatspressable[4, 57] = 1;
        if (systemstats[4, 57] == 0) {
            systemstats[4, 58] = 0;
        }

        systemstatspressable[4, 58] = systemstats[4, 57];

        onButtonsChangedCommand?.Invoke(4);
    }
    //gn
    private void c_ele_generators()
    {
        // Generator slots on kind 4: 62 master, 63 start (needs gridid[5]), 64 exhaust cooling
        // (needs gridid[4]), 65 running, 66 to 71 output level.
        groupmulty[4] = 0;

        if(!gridid[0].on || groups["generators"] < 1)
        {
            for (int i = 62; i < 72; i++)
            {
                systemstatspressable[4, i] = systemstats[4, i] = 0;
            }
            onButtonsChangedCommand?.Invoke(4);
            return;
        }

        systemstatspressable[4, 62] = 1;
        if (systemstats[4, 62] == 0)
        {
            for (int i = 63; i < 72; i++)
            {
                systemstatspressable[4, i] = systemstats[4, i] = 0;
            }
            onButtonsChangedCommand?.Invoke(4);
            return;
        }

        bool canexhaustcool = gridid[4].on;
        bool canexhauststart = gridid[5].on;
        systemstatspressable[4, 63] = canexhauststart ? 1 : 0;
        if (!canexhauststart) {
            systemstats[4, 63] = 0;
        }
        systemstatspressable[4, 64] = canexhaustcool ? 1 : 0;
        if (!canexhaustcool) {
            systemstats[4, 64] = 0;
        }
        systemstatspressable[4, 65] = (systemstats[4, 64] + systemstats[4, 63]) == 2 ? 1 : 0;
        // Running is dropped as soon as either prerequisite is lost.
        if(systemstats[4, 65] == 1 && systemstatspressable[4, 65] == 0)
        {
            systemstats[4, 65] = 0;
        }
        // While running, 62 to 64 are locked, the master included.
        if (systemstats[4, 65] == 1)
        {
            for (int i = 62; i < 65; i++)
            {
                systemstatspressable[4, i] = 0;
            }
        }


        if (systemstats[4, 65] == 0)
        {
            for (int i = 66; i < 72; i++)
            {
                systemstatspressable[4, i] = systemstats[4, i] = 0;
            }
        }
        else
        {
            for (int i = 66; i < 72; i++)
            {
                systemstatspressable[4, i] = 1 - systemstats[4, i];
            }
        }

        // Six levels start at 0.05; there is no 0.01 step here. Example: level 468 gives 0.25.
        float[] gensmults = new float[] { 0.05f, 0.1f, 0.25f, 0.5f, 0.75f, 1f };
        for (int i = 0; i < 6; i++)
        {
            groupmulty[4] += systemstats[4, 66 + i] == 1 ? gensmults[i] : 0;
        }

        onButtonsChangedCommand?.Invoke(4);
    }
    //electrolyzer
    private void c_ele_electrolyzer()
    {
        // Electrolyzer slots on kind 4: 30 master, 31 to 34 prerequisites, 35 running, 36 to 42
        // output level.
        groupmulty[7] = 0;

        if (groups["electrolyzers"] < 1 || !gridid[0].on)
        {
            for (int i = 30; i < 43; i++)
            {
                systemstats[4, i] = systemstatspressable[4, i] = 0;
            }
            onButtonsChangedCommand?.Invoke(4);
            return;
        }
        systemstatspressable[4, 30] = 1;
        if (systemstats[4, 30] == 0)
        {
            for (int i = 31; i < 43; i++)
            {
                systemstats[4, i] = systemstatspressable[4, i] = 0;
            }
            onButtonsChangedCommand?.Invoke(4);
            return;
        }

        systemstatspressable[4,31] = gridid[3].on ? 1 : 0;
        if (!gridid[3].on) {
            systemstats[4,31] = 0;
        }
        systemstatspressable[4,32] = 1;
        systemstatspressable[4,33] = 1;
        // gridid[0] was already checked on entry, so 34 is always enabled at this point.
        systemstatspressable[4,34] = gridid[0].on ? 1 : 0;
        if (!gridid[0].on) {
            systemstats[4,34] = 0;
        }

        // Unless all four prerequisites are on, the run and level slots are cleared and the
        // routine returns early.
        if ((systemstats[4, 31] + systemstats[4, 32]+ systemstats[4, 33] + systemstats[4, 34]) < 4)
        {
            for (int i = 35; i < 43; i++)
            {
                systemstats[4, i] = systemstatspressable[4, i] = 0;
            }
            onButtonsChangedCommand?.Invoke(4);
            return;
        }

        // While running, the four prerequisites are locked.
        if (systemstats[4,35] == 1)
        {
            systemstatspressable[4, 31] = systemstatspressable[4, 32] = systemstatspressable[4, 33] = systemstatspressable[4, 34] = 0;
        }

        systemstatspressable[4, 35] = 1;
        // Unlike the reactor, the selected level stays enabled; levels are cleared whenever 35 is
        // off.
        for (int i = 36; i < 43; i++)
        {
            systemstatspressable[4, i] = systemstats[4, 35];
            if (systemstats[4, 35] == 0)
            {
                systemstats[4, i] = 0;
            }
        }
        // Seven steps that top out at 1.1. Example: level 442 gives groupmulty[7] = 1.1.
        float[] ungsmult = new float[] { 0.05f, 0.1f, 0.25f, 0.5f, 0.75f, 1f, 1.1f };
        for(int i = 0; i < ungsmult.Length; i++)
        {
            groupmulty[7] += systemstats[4, 36 + i] == 1 ? ungsmult[i] : 0;
        }

        onButtonsChangedCommand?.Invoke(4);
    }
    //fuelcells
    private void c_ele_fuelcells()
    {
        // Fuel cells mirror the electrolyzer: 10 master, 11 to 14 prerequisites (12 needs
        // gridid[5], 13 needs gridid[4]), 15 running, 16 to 22 levels feeding groupmulty[6].
        groupmulty[6] = 0;

        if (groups["fuelcells"] < 1 || !gridid[0].on)
        {
            for (int i = 10; i < 23; i++)
            {
                systemstats[4, i] = systemstatspressable[4, i] = 0;
            }
            onButtonsChangedCommand?.Invoke(4);
            return;
        }
        systemstatspressable[4, 10] = 1;
        if (systemstats[4, 10] == 0)
        {
            for (int i = 11; i < 23; i++)
            {
                systemstats[4, i] = systemstatspressable[4, i] = 0;
            }
            onButtonsChangedCommand?.Invoke(4);
            return;
        }

        systemstatspressable[4, 11] = 1;
        systemstatspressable[4, 12] = gridid[5].on ? 1 : 0;
        if (!gridid[5].on) {
            systemstats[4, 12] = 0;
        }
        systemstatspressable[4, 13] = gridid[4].on ? 1 : 0;
        if (!gridid[4].on) {
            systemstats[4, 13] = 0;
        }
        systemstatspressable[4, 14] = gridid[0].on ? 1 : 0;
        if (!gridid[0].on) {
            systemstats[4, 14] = 0;
        }

        if ((systemstats[4, 11] + systemstats[4, 12] + systemstats[4, 13] + systemstats[4, 14]) < 4)
        {
            for (int i = 15; i < 23; i++)
            {
                systemstats[4, i] = systemstatspressable[4, i] = 0;
            }
            onButtonsChangedCommand?.Invoke(4);
            return;
        }

        if (systemstats[4, 15] == 1)
        {
            systemstatspressable[4, 11] = systemstatspressable[4, 12] = systemstatspressable[4, 13] = systemstatspressable[4, 14] = 0;
        }

        systemstatspressable[4, 15] = 1;
        for (int i = 16; i < 23; i++)
        {
            systemstatspressable[4, i] = systemstats[4, 15];
            if (systemstats[4, 15] == 0)
            {
                systemstats[4, i] = 0;
            }
        }
        float[] fulcmult = new float[] { 0.05f, 0.1f, 0.25f, 0.5f, 0.75f, 1f, 1.1f };
        for (int i = 0; i < fulcmult.Length; i++)
        {
            groupmulty[6] += systemstats[4, 16 + i] == 1 ? fulcmult[i] : 0;
        }

        onButtonsChangedCommand?.Invoke(4);
    }
    //transformer
    private void c_ele_transformers()
    {
        // Transformer slots on kind 4: 86 master, 87 second stage, 88 and 89 two exclusive sources
        // (gridid[0] and gridid[1]), 90 to 99 output level. Unlike the others, there is no
        // gridid[0] check on entry.
        groupmulty[8] = 0;

        if (groups["transformers"] < 1)
        {
            for (int i = 86; i < 100; i++)
            {
                systemstats[4, i] = systemstatspressable[4, i] = 0;
            }
            onButtonsChangedCommand?.Invoke(4);
            return;
        }
        systemstatspressable[4, 86] = 1;
        if (systemstats[4, 86] == 0)
        {
            for (int i = 87; i < 100; i++)
            {
                systemstats[4, i] = systemstatspressable[4, i] = 0;
            }
            onButtonsChangedCommand?.Invoke(4);
            return;
        }

        systemstatspressable[4, 87] = 1;
        if (systemstats[4, 87] == 0)
        {
            for (int i = 88; i < 100; i++)
            {
                systemstats[4, i] = systemstatspressable[4, i] = 0;
            }
            onButtonsChangedCommand?.Invoke(4);
            return;
        }

        systemstatspressable[4, 88] = gridid[0].on ? 1 : 0;
        if (!gridid[0].on) {
            systemstats[4, 88] = 0;
        }
        systemstatspressable[4, 89] = gridid[1].on ? 1 : 0;
        if (!gridid[1].on) {
            systemstats[4, 89] = 0;
        }

        // With neither source on, all levels are cleared and the routine returns early.
        if (systemstats[4,88] == 0 && systemstats[4, 89] == 0)
        {
            for (int i = 90; i < 100; i++)
            {
                systemstats[4, i] = systemstatspressable[4, i] = 0;
            }
            onButtonsChangedCommand?.Invoke(4);
            return;
        }
        // Once a source is on, 87 is locked and the other source is disabled.
        systemstatspressable[4, 87] = 0;
        if (systemstats[4, 88] == 1)
        {
            systemstatspressable[4, 89] = 0;
        }
        if(systemstats[4,89] == 1)
        {
            systemstatspressable[4, 88] = 0;
        }

        for (int i = 90; i < 100; i++)
        {
            // The sum is 1 when one source is on, which enables the levels.
            systemstatspressable[4, i] = systemstats[4, 89] + systemstats[4, 88];
            if (systemstats[4, 89] + systemstats[4, 88] < 1)
            {
                systemstats[4, i] = 0;
            }
        }
        // Ten steps from 0.005 to 1.1. Example: level 493 gives groupmulty[8] = 0.05.
        float[] tranupmult = new float[] {0.005f,0.01f, 0.02f, 0.05f, 0.1f, 0.25f, 0.5f, 0.75f, 1f, 1.1f };
        for (int i = 0; i < tranupmult.Length; i++)
        {
            groupmulty[8] += systemstats[4, 90 + i] == 1 ? tranupmult[i] : 0;
        }

        onButtonsChangedCommand?.Invoke(4);
    }
    /// <summary>
    /// Checks the enabled flag again, since callers other than updatebutton may reach it. Ids that
    /// fit none of the ranges below return false with no change.
    /// </summary>
    private bool c_ele(int btn)
    {//selected systemstatspressable[x,visible y]
        if (systemstatspressable[btn/100, btn%100] == 0)
        {
            return false;
        }
        if(btn >= 150 && btn < 170) //reactor
        {
            // Slots 150 to 159 toggle. 160 and up act as a radio group over 160 to 166: the
            // pressed one is set and the rest are cleared.
            if(btn < 160)
            {
                sys_toggle(btn);
            }
            if(btn > 159)
            {
                for(int i = 160; i < 167; i++)
                {
                    sys_set(i, i == btn ? 1 : 0);
                }
            }
            // Pressing start also selects the lowest level, 160 (0.01).
            if(btn == 153)
            {
                sys_set(160, 1);
            }
            // 155 is cleared by any other reactor press, so it stays on only until the next one.
            if(btn != 155) {
                sys_set(155, 0);//launch/dock always off
            }
            // Eject only shows a message; c_ele_reactor then clears 56.
            if(btn == 156)
            {
                c_ele_eject(); //off after
            }
            c_ele_reactor();

            // Start, stop and level changes recompute upkeep. The sound plays only for the local
            // docked player: powerdown for 154, powerup otherwise.
            if(btn == 153 || btn == 154 || btn > 159)
            {
                calculateupkeep();
                if (plctrl.dockedidship == shipid) //local only
                {
                    gamectrl.audiomanager((btn == 154) ? "powerdown" : "powerup");
                }
            }

            return true;
        }
        else if (btn >= 170 && btn < 200) //turbine
        {
            if (btn < 180)
            {
                sys_toggle(btn);
            }
            if (btn > 179)
            {
                for (int i = 180; i < 187; i++)
                {
                    sys_set(i, i == btn ? 1 : 0);
                }
            }
            // Turning the turbine on selects level 180. The check runs before c_ele_turbine, so it
            // uses the toggled value before that routine can clear it.
            if(btn == 175 && systemstats[1,75] == 1)
            {
                sys_set(180, 1); //always turned on
            }
            c_ele_turbine();
            
            // The sound follows the running state after the recompute.
            if(btn == 175 || btn > 179) //on and output
            {
                calculateupkeep();
                if (plctrl.dockedidship == shipid) //local only
                {
                    gamectrl.audiomanager((systemstats[1,75] == 0) ? "powerdown" : "powerup");
                }
            }
            return true;
        }
        else if (btn >= 410 && btn < 430) //fuelcell
        {
            // 410 to 415 toggle; 416 and up form a radio group over 416 to 423. Starting selects
            // 416.
            if (btn < 416)
            {
                sys_toggle(btn);
            }
            else
            {
                for (int i = 416; i < 424; i++)
                {
                    sys_set(i, i == btn ? 1 : 0);
                }
            }
            if (btn == 415 && systemstats[4, 15] == 1)
            {
                sys_set(416, 1);
            }
            c_ele_fuelcells();
            calculateupkeep();
            return true;
        }
        else if (btn >= 430 && btn < 450) //electrolyzer
        {
            // 430 to 435 toggle; 436 and up form a radio group. Starting selects 436.
            if (btn < 436)
            {
                sys_toggle(btn);
            }
            else
            {
                for (int i = 436; i < 444; i++)
                {
                    sys_set(i, i == btn ? 1 : 0);
                }
            }
            if (btn == 435 && systemstats[4, 35] == 1)
            {
                sys_set(436, 1);
            }
            c_ele_electrolyzer();
            calculateupkeep();
            return true;
        }
        else if (btn == 451 || btn == 454) //bat
        {
            // Battery toggles recompute their slots but not upkeep.
            if (btn == 451)
            {
                sys_toggle(451);
            }
            if (btn == 454)
            {
                sys_toggle(454);
            }
            c_ele_bat();
            return true;
        }
        else if (btn == 457 || btn == 458) //sh
        {
            // Solar toggles also rebuild the ship's meshes before upkeep is recomputed.
            sys_toggle(btn);
            c_ele_solar();
            combinemeshes(false, true);
            calculateupkeep();
            return true;
        }
        else if (btn > 461 && btn < 472) //gen
        {
            // Only 462 to 471 are handled, so 462 to 465 toggle and 466 to 471 form a radio group.
            // Starting selects 466. The sound follows the running state of 465.
            if (btn < 466)
            {
                sys_toggle(btn);
            }
            else
            {
                for(int i = 466; i < 472; i++)
                {
                    sys_set(i, i == btn ? 1 : 0);
                }
            }
            if(btn == 465 && systemstats[4,65] == 1)
            {
                sys_set(466, 1);
            }
            c_ele_generators();
            calculateupkeep();
            if (btn > 464 && plctrl.dockedidship == shipid)
            {
                gamectrl.audiomanager((systemstats[4, 65] == 1) ? "powerup" : "powerdown"); //audio
            }
            return true;
        }
        else if (btn > 485 && btn <= 499) //transform
        {
            // 486 to 489 toggle; 490 to 499 form a radio group. Turning either source on clears
            // the other and selects 490, the lowest level (0.005).
            if (btn < 490)
            {
                sys_toggle(btn);
            }
            else
            {
                for (int i = 490; i < 500; i++)
                {
                    sys_set(i, i == btn ? 1 : 0);
                }
            }
            if (btn == 488 && systemstats[4, 88] == 1)
            {
                sys_set(489, 0); //turn the other one off
                sys_set(490, 1);
            }
            if (btn == 489 && systemstats[4, 89] == 1)
            {
                sys_set(488, 0); //turn the other one off
                sys_set(490, 1);
            }
            c_ele_transformers();
            calculateupkeep();
            return true;
        }
        else if (btn >= 700 && btn < 800) //cont cockpit
        {
            // Cockpit buttons only toggle. No subsystem routine runs, so only kind 7 listeners are
            // told.
            sys_toggle(btn);
            calculateupkeep();
            onButtonsChangedCommand?.Invoke(7);
            return true;
        }
        

        return false;
    }
    
    /// <summary>
    /// Changes no state. It shows a message, and only to the local player docked at this ship.
    /// </summary>
    private void c_ele_eject()
    {
        if (plctrl.dockedidship == shipid) {plctrl.popuptext("No reactor is in meltdown.");}
    }
}
