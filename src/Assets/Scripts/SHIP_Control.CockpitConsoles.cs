/*
 * Turns cockpit and console button presses into ship state changes. The 2D arrays systemstats and
 * systemstatspressable are indexed [row, button]: row 5 holds control-panel buttons, row 6 shield
 * buttons and row 3 is read for engine buttons. consolectrlpanel drives toggles, one-of-many
 * groups, doors, airlocks, docking and mainframe locks. c_tact_shield rebuilds the row-6 button
 * states from the power grids, then updates shipshields (sides 1–6) and the shield masks. Either
 * c_tact_redistribute overload, server only, moves shield points between sides and pushes them to
 * clients through syncshieldsmp. cockpitcontrol maps cockpit input codes onto these handlers,
 * refill changes grid storage through network commands, and aimturrets throttles turret-aim sync
 * before aiming the local turrets.
 */
using UnityEngine;
using Object = UnityEngine.Object;


public partial class SHIP_Control : MonoBehaviour
{
    /// <summary>
    /// Handles one row-5 button. It returns true only from branches that return explicitly. Every
    /// other handled case, including the 7–22 group and the single toggles 40–58, falls through to
    /// the final false, just like an unknown index.
    /// </summary>
    public bool consolectrlpanel(int a)
    {
        // A button whose pressable flag is 0 is ignored completely, so no state changes and no
        // sounds are played.
        if (systemstatspressable[5, a] == 0)
        {
            return false;
        }
        // Fusion group. Buttons 7–13 toggle their own system (507–513), while 14–22 act as a
        // one-of-many selector over systems 514–523.
        if (a > 6 && a < 23)
        {
            if (a < 14)
            {
                sys_toggle((500 + a));
            }
            if (a > 13)
            {
                // Sets only the entry equal to a+500 and clears the rest. For example, a=16 gives
                // 516=1 and 514, 515 and 517–523 all 0. Because a stops at 22, entry 523 is always
                // cleared here.
                for (int i = 514; i < (514 + 10); ++i)
                {
                    sys_set(i, (i == a + 500) ? 1 : 0);
                }
            }
            // Button 12 toggles 512 (above) and then also sets 514 on without touching 515–523.
            if (a == 12)
            {
                sys_set(514, 1);
            }
            // Runs after the toggles so that the fusion handler sees the new states.
            c_ctrl_fusion();
            // Buttons 12–22 change power use. The sound plays only when the local player is docked
            // to this ship: "powerdown" for button 13, "powerup" for every other button in this
            // range.
            if (a > 11)
            {
                calculateupkeep();
                if (plctrl.dockedidship == shipid)
                {
                    gamectrl.audiomanager((a == 13) ? "powerdown" : "powerup");
                }
            }

        }
        else if (a > 24 && a < 39)
        {
            // Singularity group: 25–28 toggle systems 525–528, and 29–38 select one of 529–538 in
            // the same way as the fusion selector.
            if (a < 29)
            {
                sys_toggle((500 + a));
            }
            if (a > 28)
            {
                for (int i = 529; i < (529 + 10); ++i)
                {
                    sys_set(i, (i == a + 500) ? 1 : 0);
                }
            }
            // When button 28 leaves [5,28] at 1, option 529 is selected too. When it leaves it at
            // 0, the selector is not changed.
            if (a == 28)
            {
                if (systemstats[5, 28] == 1)
                {
                    sys_set(529, 1);
                }
            }
            c_ctrl_singularity();
            if (a > 27)
            {
                calculateupkeep();
                if (plctrl.dockedidship == shipid)
                {
                    // Unlike the fusion group, the sound here follows the resulting state of
                    // [5,28], not the button pressed.
                    gamectrl.audiomanager((systemstats[5, 28] == 0) ? "powerdown" : "powerup");
                }
            }

            return true;
        }
        else if (a == 40)
        {
            // 1 - x flips a 0/1 value. Buttons 40 and 43 only recompute upkeep, while 45, 47, 49
            // and 58 below also run their own c_ctrl_ handler before the row-5 refresh event.
            systemstats[5, a] = 1 - systemstats[5, a];
            calculateupkeep();
            onButtonsChangedCommand?.Invoke(5);
        }
        else if (a == 43)
        {
            systemstats[5, a] = 1 - systemstats[5, a];
            calculateupkeep();
            onButtonsChangedCommand?.Invoke(5);
        }
        else if (a == 45)
        {
            systemstats[5, a] = 1 - systemstats[5, a];
            calculateupkeep();
            c_ctrl_lpads();
            onButtonsChangedCommand?.Invoke(5);
        }
        else if (a == 47)
        {
            systemstats[5, a] = 1 - systemstats[5, a];
            calculateupkeep();
            c_ctrl_cargodoors();
            onButtonsChangedCommand?.Invoke(5);
        }
        else if (a == 49)
        {
            systemstats[5, a] = 1 - systemstats[5, a];
            calculateupkeep();
            c_ctrl_doors();
            onButtonsChangedCommand?.Invoke(5);
        }
        else if (a == 58)
        {
            systemstats[5, a] = 1 - systemstats[5, a];
            calculateupkeep();
            c_ctrl_airlocks();
            onButtonsChangedCommand?.Invoke(5);
        }
        else if (a == 50)
        {
            // Door buttons 50–53 press the matching system and raise onDoorCommand with codes 3,
            // 2, 4 and 2 in that order.
            pressdepress((550));//main hangar
            onDoorCommand?.Invoke(3);
        }
        else if (a == 51)
        {
            pressdepress((551));//main
            onDoorCommand?.Invoke(2);
        }
        else if (a == 52)
        {
            pressdepress((552));//cargo
            onDoorCommand?.Invoke(4);
        }
        else if (a == 53)
        {
            pressdepress((553));//cargo
            onDoorCommand?.Invoke(2);
        }
        else if (a == 54)
        {
            pressdepress((554));//all doors open
            // Opens only the components in scripts[166] whose cube state is 0, so doors that are
            // already open are not pressed again.
            foreach (IComp script in scripts[166].Values)
            {
                if ((cubes[script.BLOCKID].state == 0))
                {
                    script.pressButton(1, 1, 0, false, false);
                }
            }
        }
        else if (a == 55)
        {
            pressdepress((555));//all doors close
            // Mirror of button 54: only components whose cube state is 1 receive the close press.
            foreach (IComp script in scripts[166].Values)
            {
                if ((cubes[script.BLOCKID].state == 1))
                {
                    script.pressButton(1, 0, 0, false, false);
                }
            }

        }
        else if (a >= 59 && a <= 63)
        {
            // Airlock buttons 59–63 do nothing while system 566 reads true, yet still return true.
            if (!sys_get((566)))
            {
                pressdepress((500 + a));
                onAirlockCommand?.Invoke(a);
            }
            return true;
        }
        else if (a == 64)
        {
            systemstats[5, a] = 1 - systemstats[5, a];
            // Button 64 is gated through cockpit code 12. After the toggle the combined meshes are
            // rebuilt.
            combinemeshes(false, true);
            onButtonsChangedCommand?.Invoke(5);
            return true;

        }
        else if (a == 65)
        {
            // Buttons 65, 66 and 68 all need the airlocks (button 58) on. Otherwise the docked
            // player only gets a popup.
            if (systemstats[5, 58] == 0)
            {
                if (plctrl.dockedidship == shipid)
                {
                    plctrl.popuptext("Airlocks offline.");
                }
            }
            else
            {
                // If 65 is off, c_ctrl_dock_init decides its new state. Turning it off clears
                // candock, dockship and dockport to -1, then asks every cockpit component to
                // recheck docking.
                if (systemstats[5, a] == 0)
                {
                    c_ctrl_dock_init();//runs scan for a free docking port and changes the status of the button based on that
                    onButtonsChangedCommand?.Invoke(5);
                }
                else
                {
                    systemstats[5, a] = 0;
                    candock = false;
                    dockship = -1;
                    dockport = -1;
                    foreach (IComp script in scripts[14].Values)//CockpitTemplate
                    {
                        script.cmd(CMD.CHECKDOCK, 0, 0, false);
                    }
                    onButtonsChangedCommand?.Invoke(5);
                    return true;
                }
            }
        }
        else if (a == 66)
        {//undock(syncdock/syncundock)
            if (systemstats[5, 58] == 0)//if doors off
            {
                if (plctrl.dockedidship == shipid)
                {
                    plctrl.popuptext("Airlocks offline.");
                }
            }
            else//if doors on
            {
                if (systemstats[5, a] == 0)
                {//if not docked
                    // Docking needs dockship to be a key in gamectrl.ships. Only the server issues
                    // the dock command, so a client returns true here without changing anything.
                    if (gamectrl.ships.ContainsKey(dockship))
                    { 
                        if (netctrl.isserver)
                        {//serverside docking
                            networkcommand("debugdock", 1, null, true);
                        }
                        return true;
                    }
                    else
                    {//if error trying to dock, display popups
                        if (plctrl.dockedidship == shipid)
                        {
                            plctrl.popuptext("Not in range for docking.");
                        }
                        if (plctrl.dockedidship == shipid)
                        {
                            gamectrl.audiomanager("redalert");
                        }
                        return true;
                    }
                }
                else
                {//if docked
                    // Undocking is likewise issued only on the server.
                    if (netctrl.isserver)
                    {//undocking
                        networkcommand("debugundock", 1, null, true);//server side undocking
                    }
                    return true;
                }
            }
        }
        else if (a == 68)
        {//connect-disconnect power lines
            if (systemstats[5, 58] == 0)//if doors off
            {
                if (plctrl.dockedidship == shipid)
                {
                    plctrl.popuptext("Airlocks offline.");
                }
            }
            else
            {
                // Power lines are linked on both ships. This ship and the ship at dockship both
                // get [5,68] set to the same value and run their dock check.
                if (systemstats[5, a] == 0)
                {
                    systemstats[5, a] = 1;//connect power
                    c_ctrl_dock_check();
                    gamectrl.ships[dockship].systemstats[5, 68] = 1;//other ship same
                    gamectrl.ships[dockship].c_ctrl_dock_check();
                    onButtonsChangedCommand?.Invoke(5);
                    return true;
                }
                else
                {
                    systemstats[5, a] = 0;
                    c_ctrl_dock_check();
                    gamectrl.ships[dockship].systemstats[5, 68] = 0;
                    gamectrl.ships[dockship].c_ctrl_dock_check();
                    onButtonsChangedCommand?.Invoke(5);
                    return true;
                }
            }
        }
        else if (a >= 69 && a <= 73)
        {
            // Buttons 69–73 form a one-of-many group. Pressing the button that is already on
            // changes nothing and returns false.
            if (systemstats[5, a] == 0)//if not pressed
            {
                for (int i = 69; i < 74; ++i)
                {//make sure all the buttons turn off
                    systemstats[5, i] = (i == a) ? 1 : 0;
                }

                // With grid 0 on and button 56 on, c_ele is called for weapon-row entries 64 and
                // 59 if they are off, then the row-7 display is refreshed.
                if (gridid[0].on)
                {
                    if ((systemstats[5, 56] == 1) && systemstats[7, 64] == 0)
                    {
                        c_ele(764);
                    }
                    if ((systemstats[5, 56] == 1) && systemstats[7, 59] == 0)
                    {
                        c_ele(759);
                    }
                    onButtonsChangedCommand?.Invoke(7);//send cmd to refresh the guns display during other display updates
                }
                // Choosing 72 or 73 while button 74 is on and grid 0 is powered sets button 75.
                // Cockpit code 11 clears it with the "Alarm silenced." popup.
                if (a == 72 || a == 73)
                {
                    if (systemstats[5, 74] == 1 && gridid[0].on)
                    {
                        systemstats[5, 75] = 1;
                    }
                }
                onButtonsChangedCommand?.Invoke(5);
                return true;
            }
        }
        else if (a == 74)
        {
            // Buttons 74, 75 and 56 toggle through systems 574, 575 and 556 and then refresh row
            // 5.
            sys_toggle((574));
            onButtonsChangedCommand?.Invoke(5);
            return true;
        }
        else if (a == 75)
        {
            sys_toggle((575));
            onButtonsChangedCommand?.Invoke(5);
            return true;
        }
        else if (a == 56)
        {
            sys_toggle((556));
            onButtonsChangedCommand?.Invoke(5);
            return true;
        }
        else if (a >= 80 && a <= 95)
        {
            // Buttons 80–95 are plain toggles. Rails 85–88 pair with 89–92 (offset 4), so pressing
            // one clears its partner. For example, a=86 clears 90 whether 86 ended up on or off.
            systemstats[5, a] = 1 - systemstats[5, a];
            if (a >= 85 && a <= 88)
            {
                for (int i = 85; i <= 88; ++i)
                {//rails can't be engaged at the same time(lock clamps)
                    if (a == i)
                    {
                        systemstats[5, (i + 4)] = 0;
                    }
                }
            }
            else if (a >= 89 && a <= 92)
            {
                for (int i = 89; i <= 92; ++i)
                {//rails can't be engaged at the same time(lock clamps)
                    if (a == i)
                    {
                        systemstats[5, (i - 4)] = 0;
                    }
                }
            }
            // The mainframe handler runs for every button in 80–95. Only button 80 also recomputes
            // upkeep.
            c_ctrl_mframe();
            if (a == 80)
            {
                calculateupkeep();
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Evens shield points out across sides 1–6, on the server only. It drains every side above 1
    /// into a pool, tops sides at 0 up to 1, adds floor(pool/6) to each side with the overflow
    /// above maxshipshields1 returned to the pool, then hands out single points. Example with max
    /// 10 and sides 5,0,3,1,1,1: the pool becomes 6, side 2 takes 1, 5/6 is 0, and the single
    /// points give 2,2,2,2,2,1, keeping the total of 11.
    /// </summary>
    void c_tact_redistribute()
    {
        if (!netctrl.isserver)
        {
            return;
        }

        //1.drain all
        int shield_surplus = 0;
        // Every side ends at most 1 after this loop, so the later steps start from a flat base.
        for (int i = 1; i < 7; ++i)
        {
            if (shipshields[i] > 1)
            {
                shield_surplus += (shipshields[i] - 1);
                shipshields[i] = 1;
            }
        }
        //2.add 1 to everyone
        for (int i = 1; i < 7; ++i)
        {
            if (shield_surplus > 0)
            {
                if (shipshields[i] < 1)
                {
                    shipshields[i]++;
                    shield_surplus--;
                }
            }
        }
        if (shield_surplus > 0)
        {
            // Integer division, so a pool smaller than 6 skips this step and is left to the
            // single-point passes.
            int shieldblockpack = (int)(shield_surplus / 6);
            if (shieldblockpack > 0)
            {
                for (int i = 1; i < 7; ++i)
                {
                    shipshields[i] += shieldblockpack;
                    shield_surplus -= shieldblockpack;
                    if (shipshields[i] > maxshipshields1)
                    {
                        shield_surplus += shipshields[i] - maxshipshields1;
                        shipshields[i] = maxshipshields1;
                    }
                }
            }
        }
        // At most five passes of +1 per side below the cap, so this step places at most 30 points.
        // Anything still left is only logged.
        for (int stacker = 0; stacker < 5; ++stacker)
        {
            if (shield_surplus > 0)
            {
                for (int i = 1; i < 7; ++i)
                {
                    if (shipshields[i] < maxshipshields1)
                    {
                        if (shield_surplus > 0)
                        {
                            shipshields[i]++;
                            shield_surplus--;
                        }
                    }
                }
            }
        }
        if (shield_surplus > 0)
        {
            Debug.LogWarning("Can't redistribute the rest of the shield value:" + shield_surplus);
        }

        // Listeners and clients are told after every run, even if no side changed.
        onShieldsChanged?.Invoke();
        syncshieldsmp();
    }

    /// <summary>
    /// Same drain as the even overload, but it favours side 1–6. That side gets the first point if
    /// it is at 0, and the other sides are raised to 1. The whole pool then goes to the favoured
    /// side up to maxshipshields1, and any overflow is spread over the other five. Example with max
    /// 10 and sides 4,4,4,4,2,2 favouring 1: the pool is 14, side 1 reaches 15 and is capped to 10,
    /// and the 5 extra give 1 each, resulting in 10,2,2,2,2,2.
    /// </summary>
    void c_tact_redistribute(int side)
    {

        if (!netctrl.isserver)
        {
            return;
        }
        //1.drain all
        int shield_surplus = 0;
        for (int i = 1; i < 7; ++i)
        {
            if (shipshields[i] > 1)
            {
                shield_surplus += (shipshields[i] - 1);
                shipshields[i] = 1;
            }
        }
        //1.2 most important side gets all additionals(fill it up, leaves out the backside)
        if (shield_surplus > 0)
        {
            if (shipshields[side] == 0)
            {
                shipshields[side]++;
                shield_surplus--;
            }
        }
        //2.add 1 to everyone
        for (int i = 1; i < 7; ++i)
        {
            if (i != side)
            {
                if (shield_surplus > 0)
                {
                    if (shipshields[i] < 1)
                    {
                        shipshields[i]++;
                        shield_surplus--;
                    }
                }
            }
        }
        //fill the cup of the important area
        shipshields[side] += shield_surplus;
        // The pool is emptied into the favoured side. From here it holds only what exceeded the
        // cap.
        shield_surplus = 0;
        if (shipshields[side] > maxshipshields1)
        {
            shield_surplus += shipshields[side] - maxshipshields1;
            shipshields[side] = maxshipshields1;
        }
        //fill the other areas
        if (shield_surplus > 0)
        {
            // Divides by 5 because the favoured side is excluded from the spread.
            int extrashields = (int)(shield_surplus / 5);
            if (extrashields > 0)
            {
                for (int i = 1; i < 7; ++i)
                {
                    if (i != side)
                    {
                        shipshields[i] += extrashields;
                        shield_surplus -= extrashields;
                        if (shipshields[i] > maxshipshields1)
                        {
                            shield_surplus += shipshields[i] - maxshipshields1;
                            shipshields[i] = maxshipshields1;
                        }
                    }
                }
            }
        }
        for (int stacker = 0; stacker < 5; ++stacker)
        {//if any surplus, just stack them up the other faces 1 by 1
            if (shield_surplus > 0)
            {
                for (int i = 1; i < 7; ++i)
                {
                    if (i != side)
                    {
                        if (shipshields[i] < maxshipshields1)
                        {
                            if (shield_surplus > 0)
                            {
                                shipshields[i]++;
                                shield_surplus--;
                            }
                        }
                    }
                }
            }
        }
        if (shield_surplus > 0)
        {
            Debug.LogWarning("Can't redistribute the rest of the shield value:" + shield_surplus);
        }

        onShieldsChanged?.Invoke();
        syncshieldsmp();
    }

    /// <summary>
    /// Rebuilds the row-6 shield buttons from power and the shield counts, then syncs the masks.
    /// Button 50 is always pressable. If grid 1 is off, the ship has no "shields" group, or 50 is
    /// off, buttons 51–68 are cleared and made unpressable. Only a missing group also zeroes every
    /// side.
    /// </summary>
    public void c_tact_shield()
    {
        systemstatspressable[6, 50] = 1;
        bool shieldchanged = false;
        if (!gridid[1].on || groups["shields"] < 1 || systemstats[6, 50] == 0)
        {
            for (int i = 51; i < 69; ++i)
            {
                systemstats[6, i] = 0;
                systemstatspressable[6, i] = 0;
            }
            if (groups["shields"] < 1)
            {
                for (int i = 1; i < 7; ++i)
                {
                    if (shipshields[i] > 0)
                    {
                        shieldchanged = true;
                    }
                    shipshields[i] = 0;
                }
            }
        }
        else
        {
            // The rules in this branch: 52 is pressable only when 51 is on, 53 follows grid 2, and
            // 62–68 follow 52.
            systemstatspressable[6, 51] = 1;
            systemstatspressable[6, 52] = systemstats[6, 51];
            if (systemstats[6, 51] == 0)
            {
                systemstats[6, 52] = 0;
            }

            systemstatspressable[6, 53] = gridid[2].on ? 1 : 0;
            if (!gridid[2].on)
            {
                systemstats[6, 53] = 0;
            }
            for (int i = 1; i < 8; ++i)//base displayed states
            {
                systemstatspressable[6, (i + 61)] = systemstats[6, 52];
            }
            if (systemstats[6, 52] == 0)
            {
                for (int i = 1; i < 7; ++i)
                {
                    systemstats[6, (i + 55)] = 0;
                    systemstatspressable[6, (i + 55)] = 0;
                }
            }
            else
            {
                for (int i = 1; i < 7; ++i)
                {
                    // Side i maps to button 55+i. A side below 1 is set to 0 and its button
                    // locked, and it marks a change even if it was already 0.
                    if (shipshields[i] < 1)
                    {
                        shipshields[i] = 0;
                        systemstats[6, (i + 55)] = 0;
                        systemstatspressable[6, (i + 55)] = 0;
                        shieldchanged = true;
                    }
                    else
                    {
                        systemstatspressable[6, (i + 55)] = 1;
                    }
                }
            }
            bool directionsactive = false;
            for (int i = 56; i < 62; ++i)
            {
                if (systemstats[6, i] == 1)
                {
                    directionsactive = true;
                    break;
                }
            }
            // Button 54 is pressable only with 53 and 52 on and no side button (56–61) on.
            // Otherwise it is also forced off.
            systemstatspressable[6, 54] = (systemstats[6, 53] == 1 && !directionsactive && systemstats[6, 52] == 1) ? 1 : 0;
            if ((systemstats[6, 53] == 0) || directionsactive || (systemstats[6, 52] == 0))
            {
                systemstats[6, 54] = 0;
            }
            // Buttons 62–67 and 68 act as one-shot triggers. They are reset to 0 here and start a
            // redistribution favouring side i-61, or an even one for 68. On clients the reset
            // still happens, but the redistribution returns at once.
            for (int i = 62; i < 68; ++i)
            {
                if (systemstats[6, i] == 1)
                {//autobalance sides
                    systemstats[6, i] = 0;
                    c_tact_redistribute(i - 61);
                }
            }
            if ((systemstats[6, 68] == 1))
            {//autobalance sides
                systemstats[6, 68] = 0;
                c_tact_redistribute();
            }
        }

        // Clamps every side to the current maximum, which matters after recalculatemaxshields
        // lowers it.
        for (int i = 1; i < 7; ++i)
        {
            if (shipshields[i] > maxshipshields1)
            {
                shipshields[i] = maxshipshields1;
                shieldchanged = true;
            }
        }

        for (int i = 1; i < 7; ++i)
        {
            // Each shield mask object is switched only when its active state differs from its side
            // button.
            if (shieldcomps[i].activeSelf != (systemstats[6, (i + 55)] == 1))
            {
                shieldcomps[i].SetActive((systemstats[6, (i + 55)] == 1));//change masks

                shieldchanged = true;
            }
        }
        if (shieldchanged)
        {
            gamectrl.updatetargetstats(true, shipid);
            onShieldsChanged?.Invoke();
        }
        // Upkeep and the row-6 refresh run on every call, whether or not shields changed.
        calculateupkeep();
        onButtonsChangedCommand?.Invoke(6);
    }

    /// <summary>
    /// Toggles a pressable row-6 button and re-runs c_tact_shield so the dependent buttons follow.
    /// For 51 and 54 it calls calculateupkeep once more after that.
    /// </summary>
    void consoleshields(int a)
    {
        if (systemstatspressable[6, a] == 0)
        {
            return;
        }
        systemstats[6, a] = 1 - systemstats[6, a];
        c_tact_shield();
        if (a == 51 || a == 54)
        {
            calculateupkeep();
        }
    }

    void syncshieldsmp()
    {
        if (!netctrl.cansend)
        {
            return;
        }
        // Sends the whole shipshields array to clients, and only when the network layer reports it
        // can send.
        netctrl.sendtoclients(new Msg_4_SyncShields { values = shipshields, shipid = shipid }, true);
    }

    /// <summary>
    /// Recomputes maxshipshields1 from the shield block types. Each entry's x indexes blockcount
    /// and y is its base value, scaled by how many of that block exist.
    /// </summary>
    void recalculatemaxshields()
    {
        int shieldbackup = maxshipshields1;
        maxshipshields1 = 0;
        // Multiplier by block count: 1 gives 1, 2 gives 1.5, up to 2 for 6 or more (the clamp
        // below). For example, 3 blocks with y=40 add round(1.7*40)=68.
        float[] shieldblockmodifier = new float[] { 1f, 1.5f, 1.7f, 1.8f, 1.9f, 2f };

        foreach (Vector2Int vec in datactrl.blockshields)
        {
            if (blockcount[vec.x] > 0)
            {
                maxshipshields1 += Mathf.RoundToInt(shieldblockmodifier[(Mathf.Clamp((blockcount[vec.x] - 1), 0, shieldblockmodifier.Length - 1))] * vec.y);
            }
        }
        // c_tact_shield re-runs only when the maximum changed, so sides get clamped to a lowered
        // cap.
        if (shieldbackup != maxshipshields1)
        {
            c_tact_shield();
        }
        gamectrl.updatetargetstats(true, shipid);
        onShieldsChanged?.Invoke();
    }

    /// <summary>
    /// Changes a grid's stored amount. "vent" works on the server only, setting tempconsume to
    /// stored before upkeep, and returns 1. "fill" requests the gap maxstore-stored. "add" clamps
    /// its amount and requests it. An unknown type returns 0.
    /// </summary>
    public long refill(string type, int gr, long amount = 0, bool preventoverdraw = false)
    {
        if (type == "vent")
        {
            if (netctrl.isserver)
            {
                gridid[gr].tempconsume = gridid[gr].stored;
                calculateupkeep();
            }
            return 1;
        }
        else if (type == "fill")
        {
            networkcommand("refill_" + datactrl.grididdata[gr].identifier, (gridid[gr].maxstore - gridid[gr].stored), null, true);
            return 1;
        }
        else if (type == "add")
        {
            Grid g = gridid[gr];
            long oldAmount = amount;
            if (amount > 0)
            {
                // The room counts tempconsume as free. For example, maxstore 100, stored 90 and
                // tempconsume 5 give room 15, so adding 20 requests 15.
                if ((amount > g.maxstore - (g.stored) + g.tempconsume))
                {
                    amount = (g.maxstore - g.stored + g.tempconsume);
                }
                // With preventoverdraw, a clamped request is dropped and 0 is returned instead of
                // a partial amount.
                if (preventoverdraw && oldAmount != amount)
                {
                    return 0;
                }
                if (amount != 0)
                {
                    networkcommand("refill_" + datactrl.grididdata[gr].identifier, amount, null, true);
                }
                return amount;
            }
            else
            {
                // Zero and negative amounts come here, limited to what is stored minus what is
                // already being consumed.
                if (-amount > g.stored - g.tempconsume)
                {
                    amount = -(g.stored - g.tempconsume);
                };

                if (preventoverdraw && oldAmount != amount)
                {
                    return 0;
                }
                if (amount != 0)
                {
                    networkcommand("refill_" + datactrl.grididdata[gr].identifier, amount, null, true);
                }
                return amount;
            }
        }
        else
        {
            Debug.LogWarning("Invalid refill command:" + type);
            return 0;
        }
    }

    /// <summary>
    /// Vent buttons 50–53 map to grids 4, 3, 5 and 6. Any other index does nothing.
    /// </summary>
    void consoleliquids(int a)
    {
        if (a == 50)
        {//tank1
            refill("vent", 4, 0, false);
            return;
        }
        else if (a == 51)
        {//tank2
            refill("vent", 3, 0, false);
            return;
        }
        else if (a == 52)
        {
            refill("vent", 5, 0, false);
            return;
        }
        else if (a == 53)
        {
            refill("vent", 6, 0, false);
            return;
        }
    }


    /// <summary>
    /// Maps a display-update string to one CMD and sends it to every component in scripts[14]. An
    /// unknown string does nothing.
    /// </summary>
    public void cockpitupdate(string type)
    {
        if (type == "upddispall")
        {
            foreach (IComp script in scripts[14].Values)//CockpitTemplate
            {
                script.cmd(CMD.UPDALL, 0, 0, false);
            }
        }
        else if (type == "upddispweap")
        {
            foreach (IComp script in scripts[14].Values)//CockpitTemplate
            {
                script.cmd(CMD.UPDBTNWE, 0, 0, false);
            }
        }
        else if (type == "upddispnavi")
        {
            foreach (IComp script in scripts[14].Values)//CockpitTemplate
            {
                script.cmd(CMD.UPDNAVI, 0, 0, false);
            }
        }
        else if (type == "upddisptrgtinfo")
        {
            foreach (IComp script in scripts[14].Values)//CockpitTemplate
            {
                script.cmd(CMD.UPDSCTRGTINFO, 0, 0, false);
            }
        }
        else if (type == "upddisptrgtstats")
        {
            foreach (IComp script in scripts[14].Values)//CockpitTemplate
            {
                script.cmd(CMD.UPDSCTRGTSTATS, 0, 0, false);
            }
        }
        else if (type == "upddispstatinit")
        {
            foreach (IComp script in scripts[14].Values)//CockpitTemplate
            {
                script.cmd(CMD.UPDSTATSINIT, 0, 0, false);
            }
        }
        else if (type == "upddispstatstats")
        {
            foreach (IComp script in scripts[14].Values)//CockpitTemplate
            {
                script.cmd(CMD.UPDBTNSTATS1, 0, 0, false);
            }
        }
        else if (type == "upddispstatpow")
        {
            foreach (IComp script in scripts[14].Values)//CockpitTemplate
            {
                script.cmd(CMD.UPDBTNSTATS2, 0, 0, false);
            }
        }
        else if (type == "updbtnnavi")
        {
            foreach (IComp script in scripts[14].Values)//CockpitTemplate
            {
                script.cmd(CMD.UPDBTNNAVI, 0, 0, false);
            }
        }
    }


    /// <summary>
    /// Maps cockpit input codes onto the panel, shield, engine and weapon handlers. Several codes
    /// share a target, and some check pressable flags first so they can show a popup instead.
    /// </summary>
    public void cockpitcontrol(int a)
    {
        if (a == 11)
        {
            // Code 11 acts only while button 75 is on, and turns it off through consolectrlpanel.
            if (systemstats[5, 75] == 1)
            {
                consolectrlpanel(75);//peace for our time
                if (plctrl.dockedidship == shipid)
                {
                    plctrl.popuptext("Alarm silenced.");
                }
            }
        }
        else if (a == 12)
        {//toggle augmentation

            if (systemstatspressable[5, 64] == 0)
            {
                plctrl.popuptext("LNDG GEAR offline.");
            }
            else
            {
                consolectrlpanel(64);
            }
        }
        else if (a == 13)
        {
            // Code 13 moves every pressable side button 56–61 to one state, the opposite of the
            // first pressable side. Only sides that differ are toggled, so for 56 on and 57 off
            // both end off. Each toggle re-runs c_tact_shield.
            int targetval = -1;
            for (int i = 56; i < 62; ++i)
            {//has to be updated simultaneously
                if (systemstatspressable[6, i] == 1)
                {
                    if (targetval == -1)
                    {
                        targetval = 1 - systemstats[6, i];
                    }
                    if (targetval != systemstats[6, i])
                    {
                        consoleshields(i);
                    }
                }
            }
            cockpitupdate("upddispstatstats");
        }
        else if (a == 14)
        {
            // Codes 14–17 check the row-3 pressable flag before calling. The engine codes after
            // them call consoleengines directly.
            if (systemstatspressable[3, 75] == 1)
            {
                consoleengines(75);//lineup
            }
        }
        else if (a == 15)
        {
            if (systemstatspressable[3, 76] == 1)
            {
                consoleengines(76);//roll
            }
        }
        else if (a == 16)
        {
            if (systemstatspressable[3, 77] == 1)
            {
                consoleengines(77);//ascent
            }
        }
        else if (a == 17)
        {
            if (systemstatspressable[3, 90] == 1)
            {
                consoleengines(90);//dockalign
            }
        }
        else if (a == 18)
        {
            consoleengines(17);//rails
        }
        else if (a == 19)
        {
            consoleengines(12);//bank
        }
        else if (a == 69)
        {
            consoleengines(13);//aa
        }
        else if (a == 20)
        {
            consoleengines(14);//phys
        }
        else if (a == 21)
        {
            consoleengines(50);//undock
        }
        else if (a == 22)
        {
            consoleengines(51);//nav
        }
        else if (a == 23)
        {
            consoleengines(52);//dock
        }
        else if (a == 24)
        {
            consoleengines(15);//atc
        }
        else if (a == 25)
        {
            consoleengines(16);//forw
        }
        else if (a == 40)
        {
            consoleengines(93);//autodock
        }
        else if (a == 41)
        {
            consoleengines(94);//parking break
        }
        else if (a == 51 || a == 54 || a == 57 || a == 60 || a == 62)
        {
            consoleweapons(10, -1);//guns
        }
        else if (a == 42)
        {
            consoleweapons(11, -1);//guns
        }
        else if (a == 43)
        {
            consoleweapons(12, -1);//guns
        }
        else if (a == 44)
        {
            consoleweapons(13, -1);//guns
        }
        else if (a == 45)
        {
            consoleweapons(14, -1);//guns
        }
        else if (a == 46)
        {
            consoleweapons(15, -1);//guns
        }
        else if (a == 47)
        {
            consoleweapons(16, -1);//guns
        }
        else if (a == 65)
        {
            consoleweapons(17, -1);//meson stream
        }
        else if (a == 58 || a == 61 || a == 63 || a == 52 || a == 55)
        {
            consoleweapons(18, -1);//all guns
        }
        else if (a == 48)
        {
            consolectrlpanel(65);//hatch
        }
        else if (a == 49)
        {
            // Undock is reached only while the hatch (65) or dock (66) button is on. Otherwise the
            // docked player gets a prompt.
            if (systemstats[5, 65] == 1 || systemstats[5, 66] == 1)
            {
                consolectrlpanel(66);//undock init
            }
            else if (plctrl.dockedidship == shipid)
            {
                plctrl.popuptext("Initiate docking first");
            }
        }
        else if (a == 67)
        {
            consoleengines(97);//adjust slider
        }
        else if (a == 68)
        {
            consoleengines(98);//force help
        }
        else if (a == 70)
        {
            consoleengines(53);//no inertia
        }
        else if (a == 71)
        {
            consoleengines(54);//gold mode
        }
        else if (a == 72)
        {
            consoleengines(55);//ass kicking mode
        }
        else if (a == 73)
        {
            consoleengines(18);//electra
        }
        else if (a == 74)
        {
            consoleengines(19);//arch
        }
        else if (a == 75)
        {
            consoleengines(20);//effic
        }
        else if (a == 80)
        {
            // When boosters cannot be pressed, the popup tells apart a ship with no "boosters"
            // group from one whose boosters are offline.
            if (systemstatspressable[3, 17] == 1)
            {
                consoleengines(17);//spool up boosters
            }
            else if (plctrl.dockedidship == shipid)
            {
                if (groups["boosters"] < 1)
                {
                    plctrl.popuptext("Ship has no boosters.");
                }
                else
                {
                    plctrl.popuptext("Boosters are offline, start them first.");
                }
            }
        }
        else if (a == 81)
        {
            if (systemstatspressable[3, 66] == 1)
            {
                consoleengines(66);//drop collapse info
            }
        }

    }



    /// <summary>
    /// Syncs and applies turret aim. The active[i] flag selects weapon group i+1 in
    /// firingdaemon.weaponlist, and button 81+i of row 5 locks that group in place.
    /// </summary>
    public void aimturrets(Vector3 localdirection, bool isreset, bool[] active, bool request)
    {
        if (request && netctrl.cansend)
        {
            // Sends at most once a second if the aim holds still. While it moves by more than
            // 0.001, it sends every 0.03 s or so, which limits the message rate.
            if (((Time.realtimeSinceStartup - _lastaimturretssync) > 1f) || (((Time.realtimeSinceStartup - _lastaimturretssync) > 0.03f) && ((_lastaimturretdir - localdirection).magnitude > 0.001f)))
            {//syncbuffer to avoid turret insertions(desync)
                Msg_48_AimTurret msg = new Msg_48_AimTurret { shipid = shipid, direction = new Vec3(localdirection), active = active, isreset = isreset  };
                if (netctrl.isserver)
                {
                    netctrl.sendtoclients(msg, true);
                }
                else
                {
                    netctrl.sendtoserver(msg, true);
                }
                // Timestamps move only when a message is sent. The local aiming below runs on
                // every call either way.
                _lastaimturretssync = Time.realtimeSinceStartup;
                _lastaimturretdir = localdirection;
            }
        }

        // The local direction is turned into world space with TransformPoint on the ship's
        // transform before being given to the turrets.
        Vector3 direction = transf.TransformPoint(localdirection);
        for (int i = 0; i < active.Length; ++i)
        {
            if (active[i])
            {
                foreach (IComp script in firingdaemon.weaponlist[i+1] )//loops through a set of functions by indexing thru the whole script
                {
                    if (isreset)
                    {
                        ((COMP_Turret)script).resetaim();
                    }
                    else
                    {
                        // A group whose lock button is on keeps its current aim, but a reset still
                        // applies to it.
                        if (systemstats[5, (81 + i)] == 0)
                        { //freeze at current position when locked
                            ((COMP_Turret)script).aim(direction);
                        }
                    }
                }
            }
        }
    }

}
