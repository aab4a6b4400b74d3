/*
 * Runs the player's tool actions on ship blocks, hull and breaches, reloads the selected weapon,
 * swaps and selects inventory slots, and requests missing recipe ingredients. usetool scans the
 * given tools and moves one timed action forward on each call, adding Time.deltaTime-based
 * progress. The running action is held across calls in the shared fields toolaction, toolid,
 * toolstep and toolmaxstep. An action starts only on a key press-down, continues while the key is
 * held on the same target, and on completion those four fields are reset. Actions that consume
 * items call ensurehaveenoughingredients when they start and again when progress first reaches its
 * cap, then tryremoveitems or checkcancraft before finishing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class PLAYER_Control : MonoBehaviour {

    /// <summary>
    /// Acts only when the interaction target is entitytype 1, whose entityid indexes
    /// gamectrl.ships. Tools are tried in array order: a branch that handles the target ends the
    /// scan with break, while continue, or no matching branch, moves on to the next tool.
    /// </summary>
    void usetool(Data_Item_Tool[] tools) {
        if (interact.entitytype != 1 || tools == null) return;
        // variables
        SHIP_Control thisship = gamectrl.ships[interact.entityid];
        bool friendlyship = thisship.shipfaction == playerfaction;
        // Morale gives a speed multiplier: above 95 gives 2, above 90 gives 1.5, otherwise 1. For
        // example, morale 92 gives 1.5 and morale exactly 95 also gives 1.5.
        float moralebonus = playermorale > 95f ? 2f : playermorale > 90f ? 1.5f : 1f;

        // search for tool
        for (int i = 0; i < tools.Length; i++) {
            Data_Item_Tool thistool = tools[i];
            // find if wanted action is pressed
            if (thistool.slot == 0 && !key.use) continue;
            if (thistool.slot == 1 && !key.aimhold) continue;
            if (thistool.slot == 2 && !key.action3) continue;

            // is action on progress (just started or continueing)
            bool isactionon = false;
            // isactionon is true only on the press-down edge of the slot's key, and only then can
            // a new action start. On later held calls the action continues only if toolaction and
            // toolid already match this target.
            if (thistool.slot == 0 && key.usedown) isactionon = true;
            else if (thistool.slot == 1 && key.aim) isactionon = true;
            else if (thistool.slot == 2 && key.action3down) isactionon = true;

            // variables
            Run_Comp thiscube = null;
            Data_Block thisdata = null;
            bool isbreachrelated = false;
            // interact.type 1 is a block target, and only then are thiscube and thisdata set. The
            // block branches below therefore also test type 1 before reading them. Breach blocks,
            // index 175 and persistent alien blocks count as breach-related and are excluded from
            // dismantle and destroy.
            if (interact.type == 1) {
                thiscube = thisship.cubes[interact.blockid];
                thisdata = datactrl.blockiddata[thiscube.type];
                isbreachrelated = thisdata.isbreach || thisdata.index == 175 || thisdata.persistentalien;
            }

            // An out-of-range tool is skipped so that a later tool in the array can still act.
            if (interact.distance > thistool.range) continue;
            string _action = thistool.action;

            // actions ---
            if (_action == "fixbreach") {
                // Fix Breach
                if (interact.type == 1) {
                    // If the block is not a breach block or checkcancraft fails, this if-else
                    // chain ends without break and the next tool is tried.
                    if (thisdata.isbreach && checkcancraft("fixbreachblock", isactionon, isactionon)) {
                        if (isactionon) {
                            // Pointing at a different block, or a different action being stored,
                            // restarts progress from 0 on the new target.
                            if (toolaction != _action || interact.blockid != toolid) {
                                // start action
                                ensurehaveenoughingredients("fixbreachblock");
                                toolaction = _action;
                                toolstep = 0f;
                                toolmaxstep = thisdata.maxhp;
                                toolid = interact.blockid;
                            }
                        }
                        // The key is held but no action was started on this block, for example
                        // because the press began elsewhere, so the scan stops without progress.
                        if (toolaction != _action || interact.blockid != toolid) break;
                        // Records whether progress was already capped before this call.
                        // ensurehaveenoughingredients then runs only once, when the cap is first
                        // reached, and not on every call while waiting for items.
                        bool waswaitingresources = toolstep >= thisdata.maxhp;
                        // Progress rate is deltaTime × tool amount × 2 on the player's own faction
                        // ship × morale bonus. For example, dt 0.02, amount 10, friendly, morale
                        // 96 gives 0.02·10·2·2 = 0.8 per call, so maxhp 100 takes 125 calls.
                        toolstep += Time.deltaTime * thistool.amount * (friendlyship ? 2 : 1) * moralebonus;
                        // Progress is clamped to the cap so it waits there while tryremoveitems
                        // keeps failing.
                        if (toolstep > thisdata.maxhp) toolstep = thisdata.maxhp;
                        if (thistool.audio.Length > 0) gamectrl.audiomanager(thistool.audio, true);
                        animator("repair");
                        if (!waswaitingresources && toolstep >= thisdata.maxhp) ensurehaveenoughingredients("fixbreachblock");
                        // The action finishes only once the ingredients are actually removed;
                        // until then it stays at the cap.
                        if (toolstep >= thisdata.maxhp && tryremoveitems("fixbreachblock")) {
                            gamectrl.checkmission("tfixbreach", thiscube.type, 1, "", new Vec3(transf.position));
                            // cancel action
                            thisship.editcube(interact.blockid, "dismantle", 0, 0, 0, true, playerfaction);
                            // Items changed, so counts are refreshed, the inventory is sent over
                            // the network and the UI is redrawn.
                            countitems();
                            countshipitems();
                            networkcomands("updinv");
                            canvctrl.updateinventory();
                            // Setting "" / -1 / 0 / -1 marks that no tool action is running.
                            toolaction = "";
                            toolid = -1;
                            toolstep = 0f;
                            toolmaxstep = -1f;
                            break;
                        }
                        break;
                    }
                }
                // Fix Breach Effect
                else if (interact.type == 10) {
                    // interact.type 10 targets a breach effect, which blockid indexes in
                    // thisship.breaches. The material count uses integer division by 50: damage
                    // 170 gives 3. Below 100 damage it is 0 or 1, and the checkcancraft gate is
                    // skipped.
                    BreachData thisbreach = thisship.breaches[interact.blockid];
                    int mats6 = thisbreach.damage / 50;
                    if (mats6 > 1 && !checkcancraft("fixbreacheffect", isactionon, isactionon, mats6)) continue;
                    if (isactionon) {
                        if (toolaction != _action || interact.blockid != toolid) {
                            // start action
                            ensurehaveenoughingredients("fixbreacheffect", mats6);
                            toolaction = _action;
                            toolstep = 0f;
                            // The target for this action is the breach damage, not a block's
                            // maxhp.
                            toolmaxstep = thisbreach.damage;
                            toolid = interact.blockid;
                        }
                    }
                    if (toolaction != _action || interact.blockid != toolid) break;
                    bool waswaitingresources = toolstep >= thisbreach.damage;
                    toolstep += Time.deltaTime * thistool.amount * (friendlyship ? 2 : 1) * moralebonus;
                    if (toolstep > thisbreach.damage) toolstep = thisbreach.damage;
                    if (thistool.audio.Length > 0) gamectrl.audiomanager(thistool.audio, true);
                    animator("repair");
                    if (!waswaitingresources && toolstep >= thisbreach.damage) ensurehaveenoughingredients("fixbreacheffect", mats6);
                    if (toolstep >= thisbreach.damage && tryremoveitems("fixbreacheffect", mats6)) {
                        gamectrl.checkmission("tfixbreach", 0, 1, "", new Vec3(transf.position));
                        // cancel action
                        thisship.editbreach(interact.blockid, thisbreach.damage, true);
                        countitems();
                        countshipitems();
                        networkcomands("updinv");
                        canvctrl.updateinventory();
                        toolaction = "";
                        toolid = -1;
                        toolstep = 0f;
                        toolmaxstep = -1f;
                        break;
                    }
                    break;
                }
            }
            // Repair
            else if (_action == "repair" && interact.type == 1 && thiscube.hp < thisdata.maxhp) {
                if (isactionon) {
                    if (toolaction != "repair" || interact.blockid != toolid) {
                        // start action
                        toolaction = "repair";
                        // Progress starts at the block's current hp, so a lightly damaged block
                        // finishes sooner. For example, hp 60 of 100 at 0.2 per call needs 200
                        // calls.
                        toolstep = thiscube.hp;
                        toolmaxstep = thisdata.maxhp;
                        toolid = interact.blockid;
                    }
                }
                if (toolaction != "repair" || interact.blockid != toolid) break;
                toolstep += Time.deltaTime * thistool.amount * (friendlyship ? 2 : 1) * moralebonus;
                if (toolstep > thisdata.maxhp) toolstep = thisdata.maxhp;
                if (thistool.audio.Length > 0) gamectrl.audiomanager(thistool.audio, true);
                animator("repair");
                if (toolstep >= thisdata.maxhp) {
                    // cancel action
                    thisship.editcube(interact.blockid, "repair", thisdata.maxhp - thiscube.hp + 1, 0, 0, true, playerfaction);
                    gamectrl.checkmission("trepair", thisship.cubes[interact.blockid].type, 1, "", new Vec3(transf.position));
                    toolaction = "";
                    toolid = -1;
                    toolstep = 0f;
                    toolmaxstep = -1f;
                    break;
                }
                break;
            }
            // Upgrade
            else if (_action == "upgrade" && interact.type == 1 && thiscube.hp >= thisdata.maxhp && thisdata.upgraderecipe != null && checkcancraft(thisdata.upgraderecipe, isactionon, isactionon)) {
                if (isactionon) {
                    if (toolaction != "upgrade" || interact.blockid != toolid) {
                        // start action
                        ensurehaveenoughingredients(thisdata.upgraderecipe);
                        toolaction = _action;
                        toolstep = 0f;
                        toolmaxstep = thisdata.maxhp;
                        toolid = interact.blockid;
                    }
                }
                if (toolaction != _action || interact.blockid != toolid) break;
                bool waswaitingresources = toolstep >= thisdata.maxhp;
                toolstep += Time.deltaTime * thistool.amount * (friendlyship ? 2 : 1) * moralebonus;
                if (toolstep > thisdata.maxhp) toolstep = thisdata.maxhp;
                if (thistool.audio.Length > 0) gamectrl.audiomanager(thistool.audio, true);
                animator("repair");
                if (!waswaitingresources && toolstep >= thisdata.maxhp) ensurehaveenoughingredients(thisdata.upgraderecipe);
                if (toolstep >= thisdata.maxhp && tryremoveitems(thisdata.upgraderecipe)) {
                    // additional upgradeoutput ingrediens?
                    if (thisdata.upgraderecipe._additionaloutput != null) {
                        // Each additional output with a positive type is granted with its percent
                        // chance. Random.Range(0, 100) yields 0–99, so chance 30 passes 30 of 100
                        // values, and chance 100 skips the roll.
                        foreach (Additionalingred ing in thisdata.upgraderecipe._additionaloutput) {
                            if (ing.type <= 0) continue;
                            if (ing.chance == 100 || UnityEngine.Random.Range(0, 100) < ing.chance) giveitem(ing.type, UnityEngine.Random.Range(ing.min, ing.max), false, false);
                        }
                    }
                    gamectrl.checkmission("tupgrade", thiscube.type, 1, "", new Vec3(transf.position));
                    // cancel action
                    thisship.editcube(interact.blockid, "upgrade", 0, 0, 0, true, playerfaction);
                    countitems();
                    countshipitems();
                    networkcomands("updinv");
                    canvctrl.updateinventory();
                    // The equipped item is refreshed because the inventory changed.
                    updateequippeditem(false, false);
                    toolaction = "";
                    toolid = -1;
                    toolstep = 0f;
                    toolmaxstep = -1f;
                    break;
                }
                break;
            }
            // Add Deck
            else if (_action == "adddeck" && interact.type == 1 && thisdata.index == 175) {
                if (isactionon) {
                    if (toolaction != "adddeck" || interact.blockid != toolid) {
                        // start action
                        ensurehaveenoughingredients("adddeck");
                        toolaction = "adddeck";
                        toolstep = 0f;
                        toolmaxstep = 100f;
                        toolid = interact.blockid;
                    }
                }
                if (toolaction != "adddeck" || interact.blockid != toolid) break;
                bool waswaitingresources = toolstep >= thisdata.maxhp;
                toolstep += Time.deltaTime * thistool.amount * (friendlyship ? 2 : 1) * moralebonus;
                if (toolstep > thisdata.maxhp) toolstep = thisdata.maxhp;
                if (thistool.audio.Length > 0) gamectrl.audiomanager(thistool.audio, true);
                animator("repair");
                if (!waswaitingresources && toolstep >= thisdata.maxhp) ensurehaveenoughingredients("adddeck");
                if (toolstep >= thisdata.maxhp && tryremoveitems("adddeck")) {
                    // cancel action
                    thisship.editcube(interact.blockid, "dismantle", 0, 0, 0, true, playerfaction);
                    countitems();
                    countshipitems();
                    networkcomands("updinv");
                    canvctrl.updateinventory();
                    toolaction = "";
                    toolid = -1;
                    toolstep = 0f;
                    toolmaxstep = -1f;
                    break;
                }
                break;
            }
            // Pick
            else if (_action == "pickup" && interact.type == 1 && friendlyship && !thisdata.isbreach && thisdata.index != 175 && (!thisdata.persistentalien || showdebug) && thisdata.pickupitem != null && datactrl.itemdata.ContainsKey(thisdata.pickupitem)) {
                if (isactionon) {
                    if (toolaction != "pickup" || interact.blockid != toolid) {
                        // start action
                        toolaction = _action;
                        toolstep = 0f;
                        toolmaxstep = thisdata.maxhp;
                        toolid = interact.blockid;
                    }
                }
                if (toolaction != _action || interact.blockid != toolid) break;
                toolstep += Time.deltaTime * thistool.amount * (friendlyship ? 2 : 1) * moralebonus;
                if (toolstep > thisdata.maxhp) toolstep = thisdata.maxhp;
                if (thistool.audio.Length > 0) gamectrl.audiomanager(thistool.audio, true);
                animator("repair");
                if (toolstep >= thisdata.maxhp) {
                    // The item name is taken before the block is edited away, and one unit is
                    // given afterwards.
                    string itemtype = thisdata.pickupitem;
                    gamectrl.checkmission("tpickup", thiscube.type, 1, "", new Vec3(transf.position));
                    // cancel action
                    thisship.editcube(interact.blockid, "dismantle", 0, 0, 0, true, playerfaction);
                    giveitem(itemtype, 1, true, false);
                    updateequippeditem(false, false);
                    countitems();
                    networkcomands("updinv");
                    canvctrl.updateinventory();
                    toolaction = "";
                    toolid = -1;
                    toolstep = 0f;
                    toolmaxstep = -1f;
                    break;
                }
                break;
            }
            // Dismantle
            else if (_action == "dismantle" && interact.type == 1 && !isbreachrelated && (thisdata.identifier != "turret" || showdebug)) {
                // On the player's own faction ship the action is stored as "disassemble". This
                // changes both the toolaction key and the recipe that is refunded.
                if (thisship.shipfaction == playerfaction) _action = "disassemble";
                if (isactionon) {
                    if (toolaction != _action || interact.blockid != toolid) {
                        // start action
                        toolaction = _action;
                        toolstep = 0f;
                        toolmaxstep = thisdata.maxhp;
                        toolid = interact.blockid;
                    }
                }
                if (toolaction != _action || interact.blockid != toolid) break;
                toolstep += Time.deltaTime * thistool.amount * (friendlyship ? 2 : 1) * moralebonus;
                if (toolstep > thisdata.maxhp) toolstep = thisdata.maxhp;
                if (thistool.audio.Length > 0) gamectrl.audiomanager(thistool.audio, true);
                animator("repair");
                if (toolstep >= thisdata.maxhp) {
                    gamectrl.checkmission("tdismantle", thiscube.type, 1, "", new Vec3(transf.position));
                    // cancel action
                    thisship.editcube(interact.blockid, "dismantle", 0, 0, 0, true, playerfaction);
                    // Disassembly refunds disassemblerecipe when present; otherwise
                    // dismantlerecipe is used, and with neither, nothing is given.
                    Data_Recipe recipe = _action == "disassemble" && thisdata.disassemblerecipe != null ? thisdata.disassemblerecipe : thisdata.dismantlerecipe;
                    if (recipe != null) {
                        giveingredientsforrecipe(recipe);
                        countitems();
                        networkcomands("updinv");
                        canvctrl.updateinventory();
                    }
                    toolaction = "";
                    toolid = -1;
                    toolstep = 0f;
                    toolmaxstep = -1f;
                    break;
                }
                break;
            }
            // Destroy
            else if (_action == "destroy" && interact.type == 1 && !isbreachrelated) {
                if (isactionon) {
                    if (toolaction != "destroy" || interact.blockid != toolid) {
                        // start action
                        toolaction = _action;
                        toolstep = 0f;
                        toolmaxstep = thisdata.maxhp;
                        toolid = interact.blockid;
                    }
                }
                if (toolaction != _action || interact.blockid != toolid) break;
                toolstep += Time.deltaTime * thistool.amount * (friendlyship ? 2 : 1) * moralebonus;
                if (toolstep > thisdata.maxhp) toolstep = thisdata.maxhp;
                if (thistool.audio.Length > 0) gamectrl.audiomanager(thistool.audio, true);
                animator("repair");
                if (toolstep >= thisdata.maxhp) {
                    gamectrl.checkmission("tdestroy", thiscube.type, 1, "", new Vec3(transf.position));
                    // cancel action
                    thisship.editcube(interact.blockid, "dismantle", 0, 0, 0, true, playerfaction);
                    toolaction = "";
                    toolid = -1;
                    toolstep = 0f;
                    toolmaxstep = -1f;
                    break;
                }
                break;
            }
            // Move / Rotate
            else if ((_action.StartsWith("move") || _action.StartsWith("rotate")) && interact.type == 1) {
                if (isactionon) {
                    if (toolaction != _action || interact.blockid != toolid) {
                        // start action
                        toolaction = _action;
                        toolstep = 0f;
                        toolmaxstep = thisdata.maxhp;
                        toolid = interact.blockid;
                    }
                }
                if (toolaction != _action || interact.blockid != toolid) break;
                toolstep += Time.deltaTime * thistool.amount * (friendlyship ? 2 : 1) * moralebonus;
                if (toolstep > thisdata.maxhp) toolstep = thisdata.maxhp;
                if (thistool.audio.Length > 0) gamectrl.audiomanager(thistool.audio, true);
                animator("repair");
                if (toolstep >= thisdata.maxhp) {
                    if (_action.StartsWith("move")) {
                        // For example, "move+x" gives (1,0,0) and "move-z" gives (0,0,-1); an
                        // unrecognised suffix gives (0,0,0).
                        int moveX = _action == "move+x" ? 1 : _action == "move-x" ? -1 : 0;
                        int moveY = _action == "move+y" ? 1 : _action == "move-y" ? -1 : 0;
                        int moveZ = _action == "move+z" ? 1 : _action == "move-z" ? -1 : 0;
                        gamectrl.checkmission("tmove", thisship.cubes[interact.blockid].type, 1, "", new Vec3(transf.position));
                        thisship.editcube(interact.blockid, "move", moveX, moveY, moveZ, true, playerfaction);
                    }
                    else if (_action.StartsWith("rotate")) {
                        // For example, "rotate-y" gives (0,-90,0) degrees.
                        int rotateX = _action == "rotate-x" ? -90 : _action == "rotate+x" ? 90 : 0;
                        int rotateY = _action == "rotate-y" ? -90 : _action == "rotate+y" ? 90 : 0;
                        int rotateZ = _action == "rotate-z" ? -90 : _action == "rotate+z" ? 90 : 0;
                        gamectrl.checkmission("trotate", thisship.cubes[interact.blockid].type, 1, "", new Vec3(transf.position));
                        thisship.editcube(interact.blockid, "rotate", rotateX, rotateY, rotateZ, true, playerfaction);
                    }
                    toolaction = "";
                    toolid = -1;
                    toolstep = 0f;
                    toolmaxstep = -1f;
                    break;
                }
                break;
            }
            // Remove Wall
            else if (_action == "removewall" && interact.type == 3) {
                // generate id for hull corner
                Vector3 ppos = (Vector3Extensions.Round(interact.hullhit1) + Vector3Extensions.Round(interact.hullhit2)) * 0.5f;
                // The ID packs the doubled, rounded midpoint of the two hit points into decimal
                // fields plus 100000. For example, hits (3,4,5) and (4,4,5) give midpoint
                // (3.5,4,5) → 7·10000+8·100+10+100000 = 170810. The fields stay separate only
                // while doubled y and z lie in 0–99.
                int id = Mathf.RoundToInt(ppos.x * 2) * 10000 + Mathf.RoundToInt(ppos.y * 2) * 100 + Mathf.RoundToInt(ppos.z * 2) + 100000;
                if (isactionon) {
                    if (toolaction != "removewall" || id != toolid) {
                        // start action
                        toolaction = "removewall";
                        toolstep = 0f;
                        toolmaxstep = 100f;
                        toolid = id;
                    }
                }
                if (toolaction != "removewall" || id != toolid) break;
                toolstep += Time.deltaTime * thistool.amount * (friendlyship ? 2 : 1) * moralebonus;
                if (toolstep > 100f) toolstep = 100f;
                if (thistool.audio.Length > 0) gamectrl.audiomanager(thistool.audio, true);
                animator("repair");
                if (toolstep >= 100f) {
                    // A result of "ok" or "nohull", which is renamed "Ship dismantled", counts as
                    // success. Any other string is shown to the player, and the action is reset
                    // either way.
                    String wallcheck = thisship.updatewalls(false, interact.hullhit1, 0, interact.hullhit2);
                    wallcheck = wallcheck.Replace("nohull", "Ship dismantled");
                    if (wallcheck != "ok" && wallcheck != "Ship dismantled") popuptext(wallcheck);
                    else {
                        // A successful removal costs 500 reputation with the ship's faction and
                        // refunds the "removewall" recipe.
                        gamectrl.reputationloss(500, playerfaction, thisship.shipfaction, true);
                        gamectrl.checkmission("thullremove", 0, 1, "", new Vec3(transf.position));
                        giveingredientsforrecipe("removewall");
                        countitems();
                        networkcomands("updinv");
                        canvctrl.updateinventory();
                    }
                    toolaction = "";
                    toolid = -1;
                    toolstep = 0f;
                    toolmaxstep = -1f;
                    break;
                }
                break;
            }
            // Remove Floor
            else if (_action == "removedeck" && interact.type == 4) {
                // generate id for hull corner
                Vector3 ppos = (Vector3Extensions.Round(interact.hullhit1) + Vector3Extensions.Round(interact.hullhit2)) * 0.5f;
                int id = Mathf.RoundToInt(ppos.x * 2) * 10000 + Mathf.RoundToInt(ppos.y * 2) * 100 + Mathf.RoundToInt(ppos.z * 2) + 100000;
                if (isactionon) {
                    if (toolaction != "removedeck" || id != toolid) {
                        // start action
                        toolaction = "removedeck";
                        toolstep = 0f;
                        toolmaxstep = 100f;
                        toolid = id;
                    }
                }
                if (toolaction != "removedeck" || id != toolid) break;
                // Deck removal uses a 4× friendly multiplier instead of 2×.
                toolstep += Time.deltaTime * thistool.amount * (friendlyship ? 4 : 1) * moralebonus;
                if (toolstep > 100f) toolstep = 100f;
                if (thistool.audio.Length > 0) gamectrl.audiomanager(thistool.audio, true);
                animator("repair");
                if (toolstep >= 100f) {
                    Vector3 destpos = Vector3Extensions.Round(interact.hullhit1);
                    Vector3 destpos2 = Vector3Extensions.Round(interact.hullhit2);
                    // Orders the two rounded hits by height so destpos is the lower one; only
                    // destpos is passed to updatefloors.
                    if (destpos.y > destpos2.y) { // swap
                        Vector3 sp = destpos;
                        destpos = destpos2;
                        destpos2 = sp;
                    }
                    String hullcheck = thisship.updatefloors(false, destpos);
                    hullcheck = hullcheck.Replace("nohull", "Ship dismantled");
                    if (hullcheck != "ok" && hullcheck != "Ship dismantled") popuptext(hullcheck);
                    else {
                        gamectrl.reputationloss(500, playerfaction, thisship.shipfaction, true);
                        gamectrl.checkmission("thullremove", 0, 1, "", new Vec3(transf.position));
                        // A different refund recipe is used on the player's own faction ship.
                        giveingredientsforrecipe(friendlyship ? "removedeckfriendly" : "removedeck");
                        countitems();
                        networkcomands("updinv");
                        canvctrl.updateinventory();
                    }
                    toolaction = "";
                    toolid = -1;
                    toolstep = 0f;
                    toolmaxstep = -1f;
                    break;
                }
                break;
            }
            // Add Hull
            else if (_action == "addhull" && interact.type == 5 && checkcancraft("addhull", isactionon, isactionon)) {
                // generate id for break corner
                Vector3 ppos = Vector3Extensions.Round(interact.hullhit2);
                int id = Mathf.RoundToInt(ppos.x * 2) * 10000 + Mathf.RoundToInt(ppos.y * 2) * 100 + Mathf.RoundToInt(ppos.z * 2) + 100000;
                if (isactionon) {
                    if (toolaction != "addhull" || id != toolid) {
                        // The start is refused, with the reason shown, unless isvoxelfree returns
                        // "OK" in upper case, unlike the lower-case "ok" from updatehull.
                        String hullcheck = thisship.isvoxelfree(Vector3Extensions.Round(interact.hullhit2), true);
                        if (hullcheck == "OK") {
                            // start action
                            ensurehaveenoughingredients("addhull");
                            toolaction = "addhull";
                            toolstep = 0f;
                            toolmaxstep = 100f;
                            toolid = id;
                        }
                        else popuptext(hullcheck);
                    }
                }
                // Here continue, not break, lets the next tool act when no addhull action is
                // running for this point.
                if (toolaction != "addhull" || id != toolid) continue;
                bool waswaitingresources = toolstep >= 100f;
                toolstep += Time.deltaTime * thistool.amount * (friendlyship ? 4 : 1) * moralebonus;
                // The cap is 100.1 and completion needs more than 100, so finishing waits for
                // progress past 100 and a passing checkcancraft on each later call.
                if (toolstep > 100.1f) toolstep = 100.1f;
                if (thistool.audio.Length > 0) gamectrl.audiomanager(thistool.audio, true);
                animator("repair");
                if (!waswaitingresources && toolstep >= 100f) ensurehaveenoughingredients("addhull");
                if (toolstep > 100f && checkcancraft("addhull", true, true)) {
                    String hullcheck = thisship.updatehull(true, Vector3Extensions.RoundToInt(interact.hullhit2));
                    if (hullcheck != "ok") popuptext(hullcheck);
                    else {
                        gamectrl.reputationloss(400, playerfaction, thisship.shipfaction, true);
                        gamectrl.checkmission("thulladd", 0, 1, "", new Vec3(transf.position));
                        // Ingredients are removed only after updatehull reports "ok"; the result
                        // of tryremoveitems is not checked.
                        tryremoveitems("addhull");
                        countitems();
                        countshipitems();
                        networkcomands("updinv");
                        canvctrl.updateinventory();
                    }
                    // This branch has no break, so after progress or completion the scan goes on
                    // to the remaining tools.
                    toolaction = "";
                    toolid = -1;
                    toolstep = 0f;
                    toolmaxstep = -1f;
                }
            }
            // Remove Hull
            else if (_action == "removehull" && interact.type == 5) {
                // generate id for break corner
                Vector3 ppos = Vector3Extensions.Round(interact.hullhit1);
                int id = Mathf.RoundToInt(ppos.x * 2) * 10000 + Mathf.RoundToInt(ppos.y * 2) * 100 + Mathf.RoundToInt(ppos.z * 2) + 100000;
                if (isactionon) {
                    if (toolaction != "removehull" || id != toolid) {
                        // Removing hull checks the first hit point with isvoxelfree before
                        // starting.
                        String hullcheck = thisship.isvoxelfree(Vector3Extensions.Round(interact.hullhit1), true);
                        if (hullcheck == "OK") {
                            // start action
                            toolaction = "removehull";
                            toolstep = 0f;
                            toolmaxstep = 100f;
                            toolid = id;
                        }
                        else popuptext(hullcheck);
                    }
                }
                if (toolaction != "removehull" || id != toolid) continue;
                toolstep += Time.deltaTime * thistool.amount * (friendlyship ? 4 : 1) * moralebonus;
                if (toolstep > 100.1f) toolstep = 100.1f;
                if (thistool.audio.Length > 0) gamectrl.audiomanager(thistool.audio, true);
                animator("repair");
                // toolmaxstep is 100 here and progress is capped at 100.1, so completion happens
                // once progress passes 100.
                if (toolstep > toolmaxstep) {
                    String hullcheck = thisship.updatehull(false, Vector3Extensions.RoundToInt(interact.hullhit1));
                    hullcheck = hullcheck.Replace("nohull", "Ship dismantled");
                    if (hullcheck != "ok" && hullcheck != "Ship dismantled") popuptext(hullcheck);
                    else {
                        gamectrl.reputationloss(500, playerfaction, thisship.shipfaction, true);
                        gamectrl.checkmission("thullremove", 0, 1, "", new Vec3(transf.position));
                        giveingredientsforrecipe(friendlyship ? "removehullfriendly" : "removehull");
                        countitems();
                        networkcomands("updinv");
                        canvctrl.updateinventory();
                    }
                    toolaction = "";
                    toolid = -1;
                    toolstep = 0f;
                    toolmaxstep = -1f;
                }
            }
            // Breach
            else if (_action == "breach" && interact.type == 5) {
                // A client cannot breach its own faction's ship; the refusal popup appears only on
                // the press-down. The server, or any ship of another faction, continues.
                if (!netctrl.isserver && thisship.shipfaction == playerfaction) {
                    if (isactionon) {
                        popuptext("Only captain can breach the hull.");
                    }
                }
                else {
                    // generate id for break corner
                    Vector3 ppos = (Vector3Extensions.Round(interact.hullhit1) + Vector3Extensions.Round(interact.hullhit2)) * 0.5f;
                    int id = Mathf.RoundToInt(ppos.x * 2) * 10000 + Mathf.RoundToInt(ppos.y * 2) * 100 + Mathf.RoundToInt(ppos.z * 2) + 100000;
                    if (isactionon) {
                        if (toolaction != "breach" || id != toolid) {
                            // start action
                            toolaction = "breach";
                            toolstep = 0f;
                            // Breaching needs 2000 progress, and progress is not capped here.
                            toolmaxstep = 2000f;
                            toolid = id;
                        }
                    }
                    if (toolaction != "breach" || id != toolid) continue;
                    toolstep += Time.deltaTime * thistool.amount * (friendlyship ? 4 : 1) * moralebonus;
                    animator("repair");
                    if (thistool.audio.Length > 0) gamectrl.audiomanager(thistool.audio, true);
                    if (toolstep > toolmaxstep) {
                        // The action is reset before the side is checked, so refusals below also
                        // end it.
                        toolaction = "";
                        toolid = -1;
                        toolstep = 0f;
                        toolmaxstep = -1f;

                        //check where the wall is (bottom or side wall)

                        int side = 0;
                        // h1 must be the hit point inside the ship: the points are swapped if
                        // needed, and if neither is inside, the spot counts as a corner (-3).
                        Vector3 h1 = Vector3Extensions.Round(interact.hullhit1);
                        Vector3 h2 = Vector3Extensions.Round(interact.hullhit2);
                        if (!thisship.isinside_localpos(h1)) {
                            Vector3 sh = h1;
                            h1 = h2;
                            h2 = sh;
                            if (!thisship.isinside_localpos(h1)) side = -3;
                        }
                        if (side != -3) {
                            // A vertical difference means bottom (-1) or top (-2) hull. X and Z
                            // differences give wall sides 3, 1, 2 or 0, and the 0.1 margin ignores
                            // tiny rounding gaps. If nothing differs, side stays 0.
                            if (h1.y - 0.1f > h2.y) {
                                side = -1;
                            }
                            else if (h2.y - 0.1f > h1.y) {
                                side = -2;
                            }
                            else if (h1.x - 0.1f > h2.x) {
                                side = 3;
                            }
                            else if (h2.x - 0.1f > h1.x) {
                                side = 1;
                            }
                            else if (h1.z - 0.1f > h2.z) {
                                side = 2;
                            }
                            else if (h2.z - 0.1f > h1.z) {
                                side = 0;
                            }
                        }

                        if (side > -1) {
                            int breachtype = 165;
                            // Block type 165 is spawned at h1 with y rounded to an even value by
                            // integer division, so y 5 becomes 4 and -3 becomes -2. The rotation
                            // is side·90 degrees, so side 3 gives 270.
                            thisship.spawncube(breachtype, -1, (int)h1.x, (int)h1.y / 2 * 2, (int)h1.z, 0, side * 90, 0, true);
                            gamectrl.reputationloss(400, playerfaction, thisship.shipfaction, true);
                        }
                        else if (side == -1) {
                            popuptext("Can't breach bottom hull part...yet.");
                        }
                        else if (side == -2) {
                            popuptext("Can't breach top hull part...yet.");
                        }
                        else if (side == -3) {
                            popuptext("Can't breach corners.");
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reloads the belt slot weapon, whose other field holds the loaded rounds. It does nothing
    /// while the player is blocked, when the item is not a weapon, when it needs no ammo, or when
    /// the magazine is already full.
    /// </summary>
    void reloadweapon() {
        if (playerblock) return;
        Item thisweapon = inv[1][beltselect];
        Data_Item thisweapon2 = datactrl.itemiddata[thisweapon.type];
        if (thisweapon2.type != "weapon") return;
        if (thisweapon2.weapon.requiresammo == false) return;
        if (thisweapon.other >= thisweapon2.weapon.magazine) return;
        // A partly loaded weapon flagged onlyreloadwhenempty is refused with a message.
        if (thisweapon.other > 0 && thisweapon2.weapon.onlyreloadwhenempty) {
            popuptext("Empty the mag first.");
            return;
        }
        // The ammo item is looked up by name, and its index keys itemcount and removeitem.
        int ammomagtype = datactrl.itemdata[thisweapon2.weapon.ammo].index;

        // check ammo
        if (itemcount[ammomagtype] < 1) {
            gamectrl.audiomanager("noammo");
            return;
        }

        // giveback magazine if already loaded
        if (thisweapon2.weapon.requiresammo == true && thisweapon.other > 0 && thisweapon2.weapon.givebackwhenempty != null) giveitem(thisweapon2.weapon.givebackwhenempty, 1, false, false);

        // A full-magazine reload consumes one ammo item and sets rounds straight to the magazine
        // size.
        if (thisweapon2.weapon.onereloadsfullmagazine) {
            thisweapon.other = thisweapon2.weapon.magazine;
            removeitem(ammomagtype, 1, true);
        }
        else {
            // Otherwise it adds as many rounds as are missing or available, whichever is smaller.
            // For example, magazine 30, loaded 12 and 10 in inventory adds and removes 10.
            int addammoamount = Mathf.Min(thisweapon2.weapon.magazine - thisweapon.other, itemcount[ammomagtype]);
            thisweapon.other += addammoamount;
            removeitem(ammomagtype, addammoamount, true);
        }

        // The player is blocked for the weapon's reload time, and any zoom field of view is reset
        // from the p1 setting.
        StartCoroutine(blockplayer(thisweapon2.weapon.reloadtime, true));
        if (astatezoom) targetfov = 60 + datactrl.appsettings.p1 * 10;
        animator("change");
        gamectrl.audiomanager("reloadfull");
        countitems();
        networkcomands("updinv");
        canvctrl.updateinventory();
        updateequippeditem(false, false);
    }

    /// <summary>
    /// Exchanges the five field values of two Item objects in place. Whatever slots hold these
    /// objects keep the same references but show each other's contents.
    /// </summary>
    void swap(Item x, Item y) {
        int temptype = x.type;
        int tempsize = x.size;
        int tempother = x.other;
        int tempparam = x.param;
        int temptime = x.time;
        x.type = y.type;
        x.size = y.size;
        x.other = y.other;
        x.param = y.param;
        x.time = y.time;
        y.type = temptype;
        y.size = tempsize;
        y.other = tempother;
        y.param = tempparam;
        y.time = temptime;
    }

    /// <summary>
    /// A type of -1 clears the selection to slot 0 of type 0 and cancels any drag. Any other type
    /// sets the selection and leaves the drag state unchanged.
    /// </summary>
    public void selectedslot(int _cinvtype, int _cinvslot) {
        if (_cinvtype == -1) {
            cinv = 0;
            cinvtype = 0;
            dragcinv = -1;
            dragcinvtype = -1;
            return;
        }
        cinvtype = _cinvtype;
        cinv = _cinvslot;
    }

    /// <summary>
    /// The name overloads resolve through datactrl.recipedata, and an unknown name only logs a
    /// warning. All overloads end in the Data_Recipe-and-count version, with a default count of 1.
    /// </summary>
    void ensurehaveenoughingredients(string recipename) {
        ensurehaveenoughingredients(recipename, 1);
    }
    void ensurehaveenoughingredients(string recipename, int count) {
        if (datactrl.recipedata.ContainsKey(recipename)) {
            ensurehaveenoughingredients(datactrl.recipedata[recipename], count);
        }
        else Debug.LogWarning("Missing recipe: " + recipename);
    }
    void ensurehaveenoughingredients(Data_Recipe recipe) {
        ensurehaveenoughingredients(recipe, 1);
    }
    /// <summary>
    /// Fetches only the shortfall and removes nothing; usetool removes the items later through
    /// tryremoveitems.
    /// </summary>
    void ensurehaveenoughingredients(Data_Recipe recipe, int count) {
        // check for missing ingredients
        List<SimpleItem> missingingreds = new List<SimpleItem>();
        foreach (Ingredient ingred in recipe.ingred) {
            // The shortfall is the required amount times count minus the owned amount. For
            // example, 2 per craft, count 3 and 4 owned gives a shortfall of 2.
            if (itemcount[ingred.type] < ingred.count * count) missingingreds.Add(new SimpleItem { type = ingred.type, size = ingred.count * count - itemcount[ingred.type] });
        }
        // fetch items
        if (missingingreds.Count > 0) {
            // fetchitems is called only when at least one ingredient is short.
            fetchitems(missingingreds.ToArray(), false, "fetch");
        }
    }
}
