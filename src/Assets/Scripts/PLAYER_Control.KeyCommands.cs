/*
 * Turns the per-frame key flags in `key` into player actions: reloading, crouching, pressing ship
 * and vehicle buttons, opening and closing inventories, inventory shortcuts, drag and drop, belt
 * selection, build rotation, menus, chat, creative toggles, magboots states and the PDA or map.
 * processkeys2 runs its checks as independent ifs in a fixed order, so one call can fire several
 * actions, and a key flag cleared by an earlier check hides that press from later ones. keyupdate
 * is a string-keyed switch that moves the player between UI modes by setting interact.entitytype
 * (23, 25, 12, 15, 13 or back to 0) together with cinvtype and cinv. It also handles pause,
 * resume, save and exit. Opening a ship or vehicle block adds an "entitytype-entityid-blockid"
 * entry to gamectrl.lockedblocks and sends a Msg_39_LockEntity lock, and unaccessblock removes
 * that entry and sends the matching unlock; most opening paths call unaccessblock first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class PLAYER_Control : MonoBehaviour {

    /// <summary>
    /// Several branches below use return, which ends the whole method, so every later key check is
    /// skipped for that call. The cockpit button press clears key.usedown after pressing, so the
    /// use-item and wave checks further down do not see the same click.
    /// </summary>
    void processkeys2()
    {
        //RELOADING
        if (key.reload && magboots != 6 && !interact.isinteracting && !texting && !gamepause && inv[1][beltselect].type > 0)
        {
            // inv[1] is the belt indexed by beltselect, so reloading needs a non-empty type in the
            // selected belt slot and magboots not equal to 6.
            reloadweapon();
        }
        //CROUCH
        if (key.crouch && !interact.isinteracting && !texting)
        {
            // Passes the negated current state, so each crouch press toggles.
            crouch(!iscrouching);
        }
        //USE
        if (key.usedown && !gamepause && !texting && magboots != 6 && magboots != 11 && !interact.isinteracting)
        {
            //IS IN COCKPIT
            if (interact.entitytype == 1 && interact.type == 2)
            {
                // The ship is looked up by interact.entityid; if it is missing, the warning is
                // logged and the return skips all remaining key handling for this call.
                if (!gamectrl.ships.ContainsKey(interact.entityid))
                {
                    Debug.LogWarning("<color=red>Unable to find the ship associated with this block.</color>");
                    return;
                }
                // The press path only runs when interact.entitytype is 1 and interact.type is 2;
                // vehicles take the else-if branch below with entitytype 2.
                SHIP_Control ship = gamectrl.ships[interact.entityid];
                //SHIP SYSTEM STATION SPECIAL CASE REQUIRING SUIT ON
                if (interact.blocktype == 84)
                {
                    // On block type 84, buttons 35 and 38 are refused unless suiton is true, and
                    // the popup is shown instead of pressing.
                    if (interact.buttonid == 35 || interact.buttonid == 38)
                    {
                        if (!suiton)
                        {
                            popuptext("<color=red>This will kill me!! I must equip the EVA suit first!</color>");
                            return;
                        }
                    }
                }
                //DONT LOCKOUT YOURSELF IN SPACESTATION
                if (interact.blocktype == 84 && interact.buttonid == 39 && ship.shipclass == "spacestation")
                {
                    // Button 39 on block type 84 is refused only when the ship's shipclass equals
                    // "spacestation"; on other ship classes the press goes through.
                    popuptext("<color=red>Don't lock yourself out!</color>");
                    return;
                }
                //MAGBOOTS SPECIAL CASE TO EXIT
                if (interact.blocktype == 30 && interact.buttonid == 40 && magboots == 5 && ship.systemstats[7, 57] == 1)
                {
                    // Health is reset to 100 before the press, only for button 40 on block type 30
                    // while magboots is 5 and ship.systemstats[7, 57] is 1.
                    playerhealth = 100;
                }
                //PRESS BUTTON
                ship.scripts[interact.blocktype][interact.blockid].pressButton(interact.buttonid, interact.buttontype, datactrl.playerinfo.playerid, true, false);
                //UPDATE ROOM
                if (datactrl.blockiddata[interact.blocktype].roomseparator != null)
                {
                    // The parent search runs only when the pressed block type's data has a
                    // non-null roomseparator; after it comes the animation trigger, the "press"
                    // network command, clearing usedown and a 0.1 second blockplayer coroutine.
                    searchforparent();
                }
                //REF ANIMATION TRIGGER
                refs.pl.anim.SetTrigger("L-button");
                //SEND NETWORK
                networkcomands("press");
                //EAT KEY TO TURN OFF HOLD BUTTON
                key.usedown = false;
                //PLAYER BLOCK
                StartCoroutine(blockplayer(0.1f));
            }
            //IS IN VEHICLE
            else if (interact.entitytype == 2 && interact.type == 2)
            {
                //PRESS BUTTON
                select.GetComponent<IVehicle>().componentsend(interact.buttonid, 0, interact.buttonstate, 0, true);
                //UPDATE PARENT
                searchforparent();
                //REF ANIMATION TRIGGER
                refs.pl.anim.SetTrigger("L-button");
                //SEND NETWORK
                networkcomands("press");
                //EAT KEY TO TURN OFF HOLD BUTTON
                key.usedown = false;
            }

        }
        //TORCH
        if (key.torch && !gamepause && !texting)
        {
            // Passing the negated flashlighton makes the key a toggle.
            setflashlight(!flashlighton);
        }
        //INVENTORY
        if (key.inventory && !texting && !gamepause)
        {
            //IN MAGBOOTS SEATED -START DRIVING VEHICLE
            if (magboots > 4 && magboots < 7 && datactrl.blockiddata.ContainsKey(seatblocktype) && datactrl.blockiddata[seatblocktype].script != null && datactrl.blockiddata[seatblocktype].script.Contains("Cockpit"))
            {
                // This branch needs magboots 5 or 6 and a seat block whose script name contains
                // "Cockpit". Clearing key.inventory also keeps the "KEY MENUS EXIT BACKPACK" check
                // further down from seeing this press.
                key.inventory = false;
                // An open PDA (12), creative (15), ship cockpit inventory (23) or equipment (25)
                // view is closed before the seat state changes.
                if (interact.entitytype == 12 || interact.entitytype == 15 || interact.entitytype == 23 || interact.entitytype == 25)
                {
                    selectlastraw = null;
                    keyupdate("stopgui");
                }
                // Magboots 5 moves to 6 and 6 moves to 21; the range test above admits only these
                // two integers.
                if (magboots == 5)
                {
                    setmagboots(6);
                }
                else if (magboots == 6)
                {
                    setmagboots(21);
                }
                else
                {
                    Debug.LogWarning("Unknown state for magboots: " + magboots);
                }
            }
            else if (seatblocktype > 0) key.inventory = false;
            //TYPE EXIT IF THERE IS ENTITY INV4 OPEN
            else if(interact.entitytype == 13 || interact.entitytype == 23 || interact.entitytype == 15 || interact.entitytype == 12 || interact.entitytype == 25)
            {
                // With one of these UI types open and no seat, the inventory key closes the GUI
                // instead of opening the backpack.
                selectlastraw = null;
                keyupdate("stopgui");
                key.inventory = false;
            }
            else
            {
                //TYPE EXIT IF THERE IS ENTITY INV5 OPEN NEXT TO SHIPS
                if (interact.isinteracting && (interact.entitytype == 1 || interact.entitytype == 2))
                {
                    // An open ship block (1) or vehicle (2) interaction is closed by the inventory
                    // key.
                    selectlastraw = null;
                    keyupdate("stopgui");
                    key.inventory = false; 
                }
                //TYPE BACKPACK WHILE MOVING IF NONE OPEN
                else if (!interact.isinteracting)
                {
                    // The backpack opens only when nothing is being interacted with; isnpc is
                    // cleared so the NPC-gated inventory checks below are not blocked.
                    keyupdate("startbackpack");
                    key.inventory = false;
                    interact.isnpc = false;
                }
            }
        }
        //TAKE / PUT ALL
        if (!interact.isnpc && interact.isinteracting && interact.activeinv && !gamepause && !texting && interact.entitytype != 12 && interact.entitytype != 15)
        {

            //INVENTORY SHORTCUTS
            if (key.invq && !key.inv3 && !key.inv4)
            {
                // invq takes from the open container and inve puts into it; inv3 picks the "same"
                // variant and inv4 the "stack" variant. With both inv3 and inv4 held, none of the
                // six branches matches and nothing happens. PDA (12) and creative (15) are
                // excluded by the gate above.
                inventoryupdate("takeall");
            }
            //SHIFT INTO INVENTORY
            if (key.invq && key.inv3 && !key.inv4)
            {
                inventoryupdate("takeallsame");
            }
            //FILL STACKS FROM BOTTOM INVENTORY
            if (key.invq && !key.inv3 && key.inv4)
            {
                inventoryupdate("takeallstack");
            }
            //SHIFT FROM INVENTORY
            if (key.inve && !key.inv3 && !key.inv4)
            {
                inventoryupdate("putall");
            }
            //SHIFT FROM INVENTORY
            if (key.inve && key.inv3 && !key.inv4)
            {
                inventoryupdate("putallsame");
            }
            //FILL STACKS FROM TOP INVENTORY
            if (key.inve && !key.inv3 && key.inv4)
            {
                inventoryupdate("putallstack");
            }
        }
        //STACK
        if (!interact.isnpc && interact.entitytype != 12 && cinvtype > 0 && !gamepause && !texting && interact.isinteracting)
        {
            // Stacking needs the cursor over a slot (cinvtype > 0) and an open inventory, crafting
            // area or one of the listed UI types.
            if (interact.activeinv || interact.activecraft || interact.entitytype == 13 || interact.entitytype == 23 || interact.entitytype == 25 || interact.entitytype == 15)
            {
                // The creative view (15) is excluded here even though the line above admits it.
                if (interact.entitytype != 15)
                {
                    // invs8 with invs6 or invs9 alone send "sendstack", and invs8 with invs7 sends
                    // "sendstacktype". The drag flags invd10 to invd12 are then cleared so the
                    // drag-drop block below does not also start a drag from the same click.
                    if (key.invs8 && key.invs6)
                    {
                        inventoryupdate("sendstack");
                        key.invd10 = false;
                        key.invd11 = false;
                        key.invd12 = false;
                    }
                    else if (key.invs8 && key.invs7)
                    {
                        inventoryupdate("sendstacktype");
                        key.invd10 = false;
                        key.invd11 = false;
                        key.invd12 = false;
                    }
                    else if (key.invs9)
                    {
                        inventoryupdate("sendstack");
                        key.invd10 = false;
                        key.invd11 = false;
                        key.invd12 = false;
                    }
                }
            }
        }
        //DRAG DROP
        if (!interact.isnpc && interact.isinteracting && !gamepause && !texting)
        {
            if (interact.activeinv || interact.activecraft || interact.entitytype == 13 || interact.entitytype == 23 || interact.entitytype == 25 || interact.entitytype == 15)
            {
                //CLEAR SLOT
                if (key.invdel13)
                {
                    // The drag flags are cleared after a slot delete so the same input cannot also
                    // start or finish a drag below.
                    inventoryupdate("hoverdelete");
                    key.invd10 = false;
                    key.invd11 = false;
                    key.invd12 = false;
                }
                // A drag only starts when the cursor is over a slot (cinvtype > 0); the branches
                // that end a drag run once isdragging is true.
                if (!isdragging)
                {
                    if (cinvtype > 0)
                    {
                        //BELT OR INV
                        if (key.invd12 && key.invd10)
                        {
                            // invd12 with invd10 is tested before invd11 and plain invd10, so the
                            // combined press gives "dragstartone" rather than "dragstart".
                            inventoryupdate("dragstartone");
                            //BLOCK POSSIBLE INVALID COMMANDS
                            key.invs6 = false;
                            key.invs6 = false;
                            key.invs8 = false;
                            key.invs9 = false;
                        }
                        //ONLY HALF IF CTRL IS PRESSED
                        else if (key.invd11)
                        {
                            inventoryupdate("dragstarthalf");
                            key.invs6 = false;
                            key.invs6 = false;
                            key.invs8 = false;
                            key.invs9 = false;
                        }
                        else if (key.invd10)
                        {
                            inventoryupdate("dragstart");
                            key.invs6 = false;
                            key.invs6 = false;
                            key.invs8 = false;
                            key.invs9 = false;
                        }
                    }
                }
                else
                {
                    //SAME START & END = SWAP
                    if ((cinvtype == dragcinvtype && cinv == dragcinv) && (key.invd10up || key.invd11up))
                    {
                        inventoryupdate("dragend");
                    }
                    //DROPPING FROM CRAFTING /REMOVE OLD
                    else if (cinvtype == -6 && (key.invd10 || key.invd11))
                    {
                        // The drop target decides the command: cinvtype -6 gives "dragdelete", -9
                        // calls inventoryupdate_storedrag, 0 gives "dragdrop", and any other slot
                        // falls through to the edit-put branches.
                        inventoryupdate("dragdelete");
                    }
                    else if (cinvtype == -9 && (key.invd10 || key.invd11))
                    {
                        inventoryupdate_storedrag();
                    } 
                    //DROPPING IN THE WORLD CANCEL
                    else if (cinvtype == 0 && (key.invd10 || key.invd11))
                    {
                        inventoryupdate("dragdrop");
                    }
                    // EDITING
                    else if (key.invd12 && key.invd10)
                    {
                        // As with drag start, invd12 with invd10 is checked first, then invd11 for
                        // "drageditputone", then plain invd10 for "drageditput".
                        inventoryupdate("drageditputhalh");
                    }
                    else if (key.invd11)
                    {
                        inventoryupdate("drageditputone");
                    }
                    else if (key.invd10)
                    {
                        inventoryupdate("drageditput");
                    }
                }
            }
        }
        //SWAP
        if (cinvtype == 2 || cinvtype == 3)
        {
            // Slot keys swap only while the cursor is over inventory type 2 or 3. The else-if
            // chain lets the lowest pressed slot number win, so holding 2 and 5 sends "swap2".
            if (interact.entitytype != 12 && !gamepause && !texting && interact.isinteracting)
            {
                if (interact.activeinv || interact.activecraft || interact.entitytype == 13 || interact.entitytype == 23 || interact.entitytype == 25 || interact.entitytype == 15)
                {
                    //AUTO INVENTORY SWAP (Same as below)
                    if (key.slot1)
                    {
                        inventoryupdate("swap1");
                    }
                    else if (key.slot2)
                    {
                        inventoryupdate("swap2");
                    }
                    else if (key.slot3)
                    {
                        inventoryupdate("swap3");
                    }
                    else if (key.slot4)
                    {
                        inventoryupdate("swap4");
                    }
                    else if (key.slot5)
                    {
                        inventoryupdate("swap5");
                    }
                    else if (key.slot6)
                    {
                        inventoryupdate("swap6");
                    }
                    else if (key.slot7)
                    {
                        inventoryupdate("swap7");
                    }
                    else if (key.slot8)
                    {
                        inventoryupdate("swap8");
                    }
                    else if (key.slot9)
                    {
                        inventoryupdate("swap9");
                    }
                }
            }

        }
        //USE ITEM
        if (!interact.isnpc && (key.invuse || key.use || key.usedown || key.aim || key.aimhold || key.action3 || key.action3down))
        {
            // Nothing is used while magboots is 6 or 11, during a drag, when paused, while
            // texting, or while the log panel is shown.
            if (magboots != 6 && magboots != 11 && !texting && !isdragging && !gamepause && !refs.menu.logpanel.activeSelf)
            {
                //USE BELT ITEM
                if (!interact.isinteracting && (key.use || key.usedown || key.aim || key.aimhold || key.action3 || key.action3down))
                {
                    // Without an open UI, any use, aim or action3 input uses the selected belt
                    // item.
                    useitem("belt");
                }
                //USE INVENTORY ITEM
                else if (interact.isinteracting && cinvtype > 0 && key.invuse)
                {
                    // With a UI open, only invuse over a slot (cinvtype > 0) uses the hovered
                    // inventory item.
                    useitem("inv");
                }
            }
        }
        //WAVE EMOTE
        if (key.usedown && magboots != 6 && magboots != 11 && netctrl.ismultiplayer && !interact.isinteracting && !texting && !isdragging && !gamepause && netctrl.cansend && !refs.menu.logpanel.activeSelf)
        {
            // Waving needs an empty hand, meaning belt slot type 0, and every other gate in the
            // condition above.
            if (inv[1][beltselect].type == 0)
            {
                bool playerannear = false;
                foreach (NETWORK_Control.MPPlayer mps in netctrl.mpplayers)
                {
                    if (mps.inuse)
                    {
                        //POSSIBILITY OF ANOTHER PLAYER CLOSE AND IN FRONT
                        if (Vector3.Dot(refs.pl.head.forward, (mps.head.position - refs.pl.head.position).normalized) > 0.94f)
                        {
                            if ((mps.head.position - refs.pl.head.position).magnitude < 10000)
                            {
                                playerannear = true;
                                break;
                            }
                        }
                    }
                }
                //WAVE EMOTE
                if (playerannear)
                {
                    Msg_38_Wave msg38 = new Msg_38_Wave();
                    // The host broadcasts the wave to clients and a client sends it to the host;
                    // the second argument is true on both paths.
                    if (netctrl.isserver)
                    {
                        netctrl.sendtoclients(msg38, true);
                    }
                    else
                    {
                        netctrl.sendtoserver(msg38, true);
                    }
                    refs.pl.anim.SetTrigger("L-Wave");
                    // After the wave trigger, blockplayer runs for one second, compared with 0.1
                    // seconds after a cockpit button press.
                    StartCoroutine(blockplayer(1));
                }
            }
        }
        //ROTATE BUILDING ITEM
        if (key.aim && buildobject != null && isbuilding && !gamepause && !texting && !interact.isinteracting && magboots != 5 && magboots != 6 && magboots != 10 && magboots != 11 && !refs.menu.logpanel.activeSelf)
        {
            // The rotation rule comes from the block data of lastbuildtype, not from buildobject.
            string rottype = datactrl.blockiddata[lastbuildtype].rottype;
            if (rottype == "norot")
            {
                // Returning here also skips the menu, chat, creative, belt, magboots, zoom, PDA
                // and map checks for this call.
                return;
            }
            gamectrl.audiomanager("rotate");
            if (rottype == "updown")
            {
                // "updown" flips x between 0 and 2 with y and z held at 0, and "frontback" does
                // the same on y.
                cbuildrotx = (cbuildrotx == 2) ? 0 : 2;
                cbuildroty = 0;
                cbuildrotz = 0;
            }
            else if (rottype == "frontback")
            {
                cbuildrotx = 0;
                cbuildroty = (cbuildroty == 2) ? 0 : 2;
                cbuildrotz = 0;
            }
            else if (rottype == "rotuponly")
            {
                cbuildrotx = 0;
                // "rotuponly" steps y through 0, 1, 2, 3 and wraps back to 0.
                cbuildroty = (cbuildroty + 1) % 4;
                cbuildrotz = 0;
            }
            //ROTATE ONLY CENTER / LOW END
            else if (rottype == "oneperface")
            {
                // z is tested before x, so starting from x 0 and z 0 the presses give x1, x2, x3,
                // then z1, then z3, then back to x0 z0: six orientations.
                cbuildroty = 0;
                if (cbuildrotz == 1)
                {
                    cbuildrotz = 3;
                    cbuildrotx = 0;
                }
                else if (cbuildrotz == 3)
                {
                    cbuildrotz = 0;
                    cbuildrotx = 0;
                }
                else if (cbuildrotx == 0)
                {
                    cbuildrotx = 1;
                    cbuildrotz = 0;
                }
                else if (cbuildrotx == 1)
                {
                    cbuildrotx = 2;
                    cbuildrotz = 0;
                }
                else if (cbuildrotx == 2)
                {
                    cbuildrotx = 3;
                    cbuildrotz = 0;
                }
                else if (cbuildrotx == 3)
                {
                    cbuildrotx = 0;
                    cbuildrotz = 1;
                }
            }
            //NORMAL ROTATE FULL ROTATION
            else
            {
                // x, y and z count like an odometer with digits 0 to 3. When z wraps, x is bumped
                // again, so (3,3,3) becomes (1,0,0), not (0,0,0).
                cbuildrotx++;
                if (cbuildrotx > 3)
                {
                    cbuildrotx = 0;
                    cbuildroty += 1;
                }
                if (cbuildroty > 3)
                {
                    cbuildroty = 0;
                    cbuildrotz += 1;
                }
                if (cbuildrotz > 3)
                {
                    cbuildrotz = 0;
                    cbuildrotx += 1;
                }
            }
        }

        //MENU USES ESCAPE NOT MAPPABLE
        if (key.menu)
        {
            //TURN OF DEBUG PANEL
            if(refs.menu.logpanel.activeSelf)
            {
                // Escape is handled by priority: first the log panel, then chat, then an open UI,
                // and only with none of these does it toggle pause.
                refs.menu.logpanel.SetActive(false);
            }
            //STOP TEXTING
            else if (texting)
            {
                stoptexting();
            }
            //CLOSEUP INVENTORIES
            else if (interact.isinteracting)
            {
                selectlastraw = null;
                keyupdate("stopgui");
            }
            //PAUSE
            else if (!gamepause)
            {
                keyupdate("pause");
            }
            //UNPAUSE
            else
            {
                keyupdate("resume");
            }
        }
        //KEY MENUS EXIT BACKPACK
        if (key.inventory || key.aim)
        {
            // Inventory or aim closes the PDA (12) or creative (15) view; an inventory press
            // cleared earlier in this call no longer counts here.
            if( interact.entitytype == 12 || interact.entitytype == 15)
            {
                selectlastraw = null;
                keyupdate("stopgui");
            }
        }
        //CHAT/START RADIO TEXT
        if ((texting && key.chat) || (!texting && key.chat))
        {
            // The condition above is true whenever key.chat is set, whatever texting is, so the
            // same key opens chat and later sends it.
            if (!gamepause && interact.entitytype != 12)
            {
                // OPEN TEXTING WINDOW
                if (!texting)
                {
                    // Opening chat resets chattimer to 15, clears the input, shows the panel with
                    // a hidden-when-unneeded scrollbar, and focuses the input field through the
                    // EventSystem.
                    texting = true;
                    chattimer = 15;
                    refs.ui.textingarea.gameObject.SetActive(true);
                    mouselockcheck();
                    refs.ui.textinginput.ActivateInputField();
                    refs.ui.textinginput.text = "";
                    refs.ui.textingpanel.SetActive(texting);
                    refs.ui.textingarea.vertical = true;
                    refs.ui.textingarea.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
                    EventSystem.current.SetSelectedGameObject(refs.ui.textinginput.gameObject, null);
                    refs.ui.textinginput.OnPointerClick(new PointerEventData(EventSystem.current));//Removes Caret Bug
                }
                //SEND CHAT MESSAGE
                else
                {
                    // A second chat press while texting sends whatever is typed, through
                    // stoptexting.
                    stoptexting();
                }
            }
        }
        //CREATIVE
        if (key.d1)
        {
            // These creative keys are not gated here; each creative_debug method applies its own
            // conditions.
            creative_debug1();
        }
        if (key.d2)
        {
            creative_debug2();
        }
        if (key.d3)
        {
            creative_debug3();
        }
        if (key.d4)
        {
            creative_debug4();
        }
        if (key.d5)
        {
            creative_debug5();
        }
        if (key.d6)
        {
            creative_debug6();
        }
        if (key.d9)
        {
            creative_debug9();
        }
        if (key.d10)
        {
            creative_debug10();
        }
        // Belt selection is blocked while a UI is open, which leaves the slot keys to the swap
        // block above, and also while playerblock is set by a running blockplayer coroutine.
        if (!gamepause && !texting && !interact.isinteracting && magboots != 6 && magboots != 11 && !playerblock)
        {
            //BELT 12345
            if (key.slot1 && beltselect != 1)
            {
                // The else-if chain ignores a slot key when that slot is already selected and lets
                // the lowest other pressed slot win.
                setbeltselect(1);
            }
            else if (key.slot2 && beltselect != 2)
            {
                setbeltselect(2);
            }
            else if (key.slot3 && beltselect != 3)
            {
                setbeltselect(3);
            }
            else if (key.slot4 && beltselect != 4)
            {
                setbeltselect(4);
            }
            else if (key.slot5 && beltselect != 5)
            {
                setbeltselect(5);
            }
            else if (key.slot6 && beltselect != 6)
            {
                setbeltselect(6);
            }
            else if (key.slot7 && beltselect != 7)
            {
                setbeltselect(7);
            }
            else if (key.slot8 && beltselect != 8)
            {
                setbeltselect(8);
            }
            else if (key.slot9 && beltselect != 9)
            {
                setbeltselect(9);
            }
            //CHANGE BELT SELECT WITH WHEEL
            else if (!interact.isinteracting)
            {
                //DOWN WHEEL
                if (key.beltscroll > 0.001f)
                {
                    // A positive wheel value beyond the 0.001 dead zone selects the previous slot
                    // and a negative one the next slot; the result can be 0 or 10 and is passed as
                    // is.
                    setbeltselect(beltselect - 1);
                }
                //UP WHEEL
                else if (key.beltscroll < -0.001f)
                {
                    setbeltselect(beltselect + 1);
                }
            }
            // selectlastraw is cleared on every call that passes the gate above, whether or not
            // the slot changed.
            selectlastraw = null;
        }
        //MAGBOOTS
        if (key.mags && !gamepause && !texting)
        {
            // The mags key acts only when not interacting: states 1 to 4 go to 0, 0 goes to 2, and
            // 9 goes to 30. Negative values reach none of these branches.
            if (magboots < 5 || magboots == 9)
            {
                if (!interact.isinteracting)
                {
                    if (magboots > 0 && magboots < 5)
                    {
                        setmagboots(0);
                    }
                    else if (magboots == 0)
                    {
                        setmagboots(2);
                    }
                    else if (magboots == 9)
                    {
                        setmagboots(30);
                    }
                }
            }
        }
        //ZOOM
        if (key.zoom)
        {
            if (magboots == 6 || magboots == 11)
            {
                // Zoom works only with magboots 6 or 11 and toggles the target FOV: above 50 it
                // becomes 15, otherwise 80.
                targetfov = targetfov > 50 ? 15 : 80;
            }
        }
        //PDA
        if (key.pda && !gamepause && !texting && magboots != 6)
        {
            // The PDA key empties the hand (beltselect 0) and closes the PDA if astatepda is set;
            // it acts without a UI open or when the PDA view (12) is the one open.
            if (!interact.isinteracting || interact.entitytype == 12)
            {
                beltselect = 0;
                selectlastraw = null;
                canvctrl.updatebeltselect();
                //EQUIP EMPTY HAND
                updateequippeditem(false);
                //CLOSE PDA UI
                if (astatepda)
                {
                    keyupdate("stopgui");
                }
            }
        }
        //MAP BUTTON
        if (key.map && !gamepause && !texting && magboots != 6 && !interact.isinteracting)
        {
            // The map key first selects the empty hand, then either opens the map through a belt
            // use with usedown forced to true, or closes the PDA UI if it is already open.
            beltselect = 0;
            selectlastraw = null;
            canvctrl.updatebeltselect();
            //EQUIP EMPTY HAND
            updateequippeditem(false);
            key.usedown = true;
            //OPEN MAP UI
            if (!astatepda)
            {
                key.usedown = true;
                useitem("belt");
            }
            //CLOSE PDA UI
            else
            {
                keyupdate("stopgui");
            }
            //ALWAYS DEFAULT TO MAP
            for (int i = 0; i < refs.pda.tabs.Length; i++)
            {
                // After opening or closing, every PDA tab is hidden except index 1.
                refs.pda.tabs[i].gameObject.SetActive(i == 1);
            }
        }
    }
    /// <summary>
    /// texting is set false and the mouse lock rechecked before the typed text goes to
    /// onChatEntered. The input is read before DeactivateInputField, and clearing key.chat stops
    /// the same press from reopening chat in processkeys2.
    /// </summary>
    public void stoptexting()
    {
        texting = false;
        key.chat = false;
        mouselockcheck();
        onChatEntered(refs.ui.textinginput.text);
        refs.ui.textinginput.DeactivateInputField();
        refs.ui.textingpanel.SetActive(false);
        refs.ui.textingarea.vertical = false;
        refs.ui.textingarea.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
    }


    /// <summary>
    /// On a client the toggle needs the host's clientcreative flag, except in the editor; otherwise
    /// showdebug is forced off. targettingset("check") runs in both cases.
    /// </summary>
    public void creative_debug1()
    {
        if (texting)
        {
            return;
        }
        if (!netctrl.isserver && !gamectrl.univ.clientcreative && !Application.isEditor)
        {
            showdebug = false;
            popuptext("Creative disabled by host.");
        }
        else
        {
            showdebug = !showdebug;
            gamectrl.univ.check = 2;
        }
        canvctrl.targettingset("check");

    }
    /// <summary>
    /// Flight (magboots 9) needs showdebug or the editor and is refused in states 5, 6, 10 and 11,
    /// while leaving flight always sets state 30.
    /// </summary>
    public void creative_debug2()
    {
        //TOGGLE FLIGHT
        if (magboots != 9)
        {
            if (showdebug || Application.isEditor)
            {
                if (magboots != 5 && magboots != 6 && magboots != 10 && magboots != 11)
                {
                    setmagboots(9);
                }
            }
        }
        else
        {
            setmagboots(30);
        }
    }
    /// <summary>
    /// The creative menu is refused without debug mode outside the editor and in magboots states 5
    /// to 7 or 11. An open container is closed first so its lock is released, and a hidden main
    /// canvas is shown before "startcreative".
    /// </summary>
    public void creative_debug3()
    {
        //DEBUG MENU
        if (!texting && !isdragging && !gamepause)
        {
            //IF ALREADY OPEN THEN CLOSE IT
            if(interact.entitytype == 15)
            {
                selectlastraw = null;
                keyupdate("stopgui");
            }
            else if (!showdebug && !Application.isEditor)
            {
                popuptext("Enable debug mode(F1) for creative menu.");
            }
            else if ((magboots > 4 && magboots < 8) || magboots == 11)
            {
                // This popup blocks the creative menu for magboots 5, 6, 7 and 11.
                popuptext("Get of the seat/bed first.");
            }
            //OPEN DEBUG INVENTORY
            else
            {
                if (interact.isinteracting)
                {
                    //OPEN STORAGE BLOCK AND CLOSE IT
                    selectlastraw = null;
                    keyupdate("stopgui");
                }
                if (!showgui)
                {
                    showgui = true;
                    refs.menu.maincanvas.SetActive(showgui);
                }
                keyupdate("startcreative");
            }
        }
    }
    /// <summary>
    /// The ship startup is requested as the chat command "/startupship", so it goes through the
    /// same handler as typed chat.
    /// </summary>
    public void creative_debug4()
    {
        if (showdebug || Application.isEditor)
        {
            onChatEntered("/startupship");
        }
    }
    /// <summary>
    /// Toggles the main canvas, and creative_debug3 turns it back on before opening the creative
    /// menu.
    /// </summary>
    public void creative_debug5()
    {
        showgui = !showgui;
        refs.menu.maincanvas.SetActive(showgui);
    }
    /// <summary>
    /// Saving the ship is skipped while texting, dragging, paused or in any UI.
    /// </summary>
    public void creative_debug6()
    {
        if (!texting && !isdragging && !gamepause && !interact.isinteracting)
        {
            saveship();
        }
    }
    /// <summary>
    /// mouselockcheck runs after the toggle because the open log panel blocks item use and waving
    /// in processkeys2.
    /// </summary>
    public void creative_debug9()
    {
        refs.menu.logpanel.SetActive(!refs.menu.logpanel.activeSelf);
        mouselockcheck();
    }
    /// <summary>
    /// Only showdebug is checked here, so in the editor with debug mode off the wave is still
    /// refused.
    /// </summary>
    public void creative_debug10()
    {
        if (showdebug)
        {
            gamectrl.spawndronewave(1);
        }
        else
        {
            popuptext("Creative required for spawning wave");

        }
    }
    public void creative_debug12()
    {
        datactrl.writescreenshotfile();
        gamectrl.audiomanager("buttonmolly");
    }
    /// <summary>
    /// Dispatches on the type string; any string not listed reaches the final warning and changes
    /// nothing.
    /// </summary>
    public void keyupdate(string type)
    {
        //START SHIP COCKPIT INVENTORY INTERACTION UPDATE
        if (type == "startshipinv")
        {
            // unaccessblock runs first so the previous block's lock is released and any drag
            // ended. The sound is "zipperopen" when nothing was open and "select" when switching
            // from another view.
            unaccessblock();
            if (!interact.isinteracting)
            {
                gamectrl.audiomanager("zipperopen");
            }
            else
            {
                gamectrl.audiomanager("select");
            }
            // Mode 23 is the ship cockpit inventory; countshipitems runs after countitems and the
            // UI refresh.
            interact.entitytype = 23;
            interact.isinteracting = true;
            key.interact = false;
            key.inventory = false;
            countitems();
            mouselockcheck();
            canvctrl.updateinventory();
            countshipitems();
            //HIDE TARGET
            interact.crosshair = "a_none";
        }
        //START EQUIPMENT / MODULE UPDATE
        else if (type == "startequipment")
        {
            unaccessblock();
            if (!interact.isinteracting)
            {
                gamectrl.audiomanager("zipperopen");
            }
            else
            {
                gamectrl.audiomanager("select");
            }
            // Mode 25 is the equipment view; unlike mode 23 it does not call countshipitems.
            interact.entitytype = 25;
            interact.isinteracting = true;
            key.interact = false;
            key.inventory = false;
            countitems();
            mouselockcheck();
            canvctrl.updateinventory();
            //HIDE TARGET
            interact.crosshair = "a_none";
        }
        //START VEHICLE COCKPIT INVENTORY INTERACTION UPDATE
        else if (type == "startcargovehicle")
        {
            // Vehicle cargo opens only from a vehicle interaction (entitytype 2); the lock string
            // has the form "2-entityid-blockid".
            if (interact.entitytype != 2)
            {
                UnityEngine.Debug.LogWarning("CANT interact with vehicle cargo, state:" + interact.entitytype);
                return;
            }
            // This local string named key hides the key field, so the input flags below are
            // reached through this.key.
            string key = interact.entitytype + "-" + interact.entityid + "-" + interact.blockid;
            interact.isinteracting = true;
            countitems();
            mouselockcheck();
            IVehicle ivh = select.GetComponent<IVehicle>();
            if (ivh == null)
            {
                UnityEngine.Debug.LogWarning("Null vehicle script");
            }
            // Block ids 5 and 6 load the vehicle's inventory into inv[4] as the open cargo, and id
            // 8 enables crafting instead.
            if (interact.blockid == 5 || interact.blockid == 6)
            {
                inv[4] = ivh.getinventory(interact.blockid);
                interact.activeinv = true;
            }
            if (interact.blockid == 8)
            {
                interact.activecraft = true;
            }
            //UPDATE ACTUAL UI
            canvctrl.updateinventory();
            gamectrl.audiomanager("interact");
            //OPEN CARGO
            cinvtype = 0;
            cinv = 1;
            gamectrl.lockedblocks.Add(key, datactrl.playerinfo.name);
            //HIDE TARGET
            interact.crosshair = "a_none";
            this.key.interact = false;
            this.key.inventory = false;
            // The lock goes from host to clients or from client to host, with islock true;
            // unaccessblock later sends the same string with islock false.
            if (netctrl.cansend)
            {
                Msg_39_LockEntity mcl = new Msg_39_LockEntity();
                mcl.lockstring = key;
                mcl.lockvalue = datactrl.playerinfo.name;
                mcl.islock = true;
                if (netctrl.isserver)
                {
                    netctrl.sendtoclients(mcl);
                }
                else
                {
                    netctrl.sendtoserver(mcl);
                }
            }
        }
        //START COCKPIT INVENTORY INTERACTION UPDATE
        else if (type == "startinteract")
        {
            //HIDE TARGET
            interact.crosshair = "a_none";
            key.interact = false;
            key.inventory = false;

            // The lock string is built before any checks, and any existing entry refuses the open,
            // whoever holds it.
            string lockentry = interact.entitytype + "-" + interact.entityid + "-" + interact.blockid;
            //IF BLOCK IS IN USE DONT OPEN
            if (gamectrl.lockedblocks.ContainsKey(lockentry))
            {
                popuptext("That is already in use.");
                return;
            }
            // Only ship blocks (entitytype 1) are opened here; for other types the method only
            // hides the crosshair and clears the keys.
            if (interact.entitytype == 1)
            {
                Data_Block block = datactrl.blockiddata[interact.blocktype];
                //ENTER IF COCKPIT SEAT
                if ((block.seatdata != null) && block.seatdata.Length > 0)
                {
                    // A block with seat data seats the player (magboots 5) instead of opening a
                    // UI, and no lock is taken on this path.
                    setmagboots(5);
                }
                else
                {
                    interact.isinteracting = true;
                    mouselockcheck();
                    SHIP_Control ship = gamectrl.ships[interact.entityid];
                    //UPDATE LOOT
                    if (block.inventorysize > 0)
                    {
                        // Loot is turned into items lazily on the first open: the generated
                        // inventory keeps the stored slot count, and removing the loot entry makes
                        // this happen once.
                        if (ship.storeinvloot.ContainsKey(interact.blockid))
                        {
                            int slots = ship.storeinv[interact.blockid].Length;
                            ship.storeinv[interact.blockid] = ship.generateinvfromloot(ship.storeinvloot[interact.blockid], slots);
                            ship.storeinvloot.Remove(interact.blockid);
                        }
                        //OPEN CARGO
                        inv[4] = ship.storeinv[interact.blockid];
                        // The flag is true when the block id is not in the ship's npcsthatdontsell
                        // list.
                        inventorynpcsthatdontsell = !ship.npcsthatdontsell.Contains(interact.blockid);
                        interact.activeinv = true;
                    }
                    //OPEN INVENTORIES
                    if (block.persistentalien)
                    {
                        // Blocks marked persistentalien open their stored dialog and mission data
                        // with the mission-dialog panel.
                        inventorydialogcargo1 = ship.storedialog[interact.blockid];
                        interact.activemissdia = true;
                        inventorymisscargo1 = ship.storemiss[interact.blockid];
                    }
                    checkcraftingarea();
                    //UPDATE ACTUAL UI
                    canvctrl.updateinventory();
                    //OPEN CARGO
                    cinvtype = 0;
                    cinv = 1;
                    gamectrl.ships[interact.entityid].triggerinteractvfx(interact.blockid, true);
                    //CHECK MISS COMPLETE FOR NPC
                    if (block.isnpc)
                    {
                        // NPC blocks report a "repoback" check with the block and ship ids; every
                        // opened block then reports an "access" check with its block index.
                        gamectrl.checkmission("repoback", interact.blockid, ship.shipid, "", new Vec3(transf.position));
                    }
                    gamectrl.checkmission("access", block.index, 1, "", new Vec3(transf.position));
                    // The lock is recorded locally for every ship block opened here but sent over
                    // the network only when the block has inventory or is persistentalien.
                    gamectrl.lockedblocks.Add(lockentry, datactrl.playerinfo.name);
                    if (netctrl.cansend && (block.inventorysize > 0 || block.persistentalien))
                    {
                        Msg_39_LockEntity mcl = new Msg_39_LockEntity();
                        mcl.lockstring = lockentry;
                        mcl.lockvalue = datactrl.playerinfo.name;
                        mcl.islock = true;
                        if (netctrl.isserver)
                        {
                            netctrl.sendtoclients(mcl);
                        }
                        else
                        {
                            netctrl.sendtoserver(mcl);
                        }
                    }
                }
            }
        }
        //START PDA UPDATE
        else if (type == "startpda")
        {
            // The PDA mode (12) skips unaccessblock and plays no sound, unlike the other modes.
            interact.entitytype = 12;
            interact.isinteracting = true;
            key.interact = false;
            key.inventory = false;
            mouselockcheck();
            countitems();
            canvctrl.updateinventory();
            //HIDE TARGET
            interact.crosshair = "a_none";
        }
        //START CREATIVE MENU INTERACTION UPDATE
        else if (type == "startcreative")
        {
            unaccessblock();
            if (!interact.isinteracting)
            {
                gamectrl.audiomanager("zipperopen");
            }
            else
            {
                gamectrl.audiomanager("select");
            }
            interact.entitytype = 15;
            interact.isinteracting = true;
            key.interact = false;
            key.inventory = false;
            countitems();
            mouselockcheck();
            canvctrl.updateinventory();
            //HIDE TARGET
            interact.crosshair = "a_none";
        }
        //START BACKPACK INTERACTION UPDATE
        else if (type == "startbackpack")
        {
            // The backpack (13) resets interact.blocktype to 0 and parks the cursor on slot 1 of
            // type 0.
            unaccessblock();
            interact.blocktype = 0;
            if (!interact.isinteracting)
            {
                gamectrl.audiomanager("zipperopen");
            }
            else
            {
                gamectrl.audiomanager("select");
            }
            interact.entitytype = 13;
            interact.isinteracting = true;
            key.interact = false;
            key.inventory = false;
            mouselockcheck();
            countitems();
            countshipitems();
            checkcraftingarea();
            //UPDATE ACTUAL UI
            canvctrl.updateinventory();
            //OPEN BACKPACK
            cinvtype = 0;
            cinv = 1;
            //HIDE TARGET
            interact.crosshair = "a_none";
        }
        //EXIT UI
        else if (type == "stopgui")
        {
            // A running drag is ended first so dragged items return to a slot before inv[4] is
            // dropped below.
            if (isdragging)
            {
                //Process Crafting Return
                inventoryupdate("dragend");
            }
            unaccessblock();
            if (interact.isinteracting)
            {
                //PLAY SOUND
                if (interact.entitytype == 1)
                {
                    gamectrl.audiomanager("zipperclose");
                    countshipitems();
                }
                else if (interact.entitytype == 2)
                {
                    gamectrl.audiomanager("zipperclose");
                }
                else if (interact.entitytype == 13)
                {
                    // Closing the backpack sends "updinv", and closing the PDA plays "unpda" and
                    // re-equips the current belt item.
                    gamectrl.audiomanager("zipperopen");
                    networkcomands("updinv");

                }
                else if (interact.entitytype == 12)
                {
                    animator("unpda");
                    updateequippeditem(false);
                }
                else if (interact.entitytype == 15)
                {
                    gamectrl.audiomanager("zipperclose");
                }
                else if (interact.entitytype == 25)
                {
                    gamectrl.audiomanager("zipperclose");
                }
                else if (interact.entitytype == 23)
                {
                    gamectrl.audiomanager("zipperclose");
                }
            }
            //CLOSE UI
            interact.entitytype = 0;
            // All interaction flags and the open container references are cleared, and inv[4] no
            // longer points at a ship or vehicle inventory.
            interact.isinteracting = false;
            interact.activeinv = false;
            interact.activemissdia = false;
            select = null;
            inventorymisscargo1 = null;
            inventorydialogcargo1 = null;
            inv[4] = null;
            countitems();
            mouselockcheck();
            canvctrl.updateinventory();
            //OPEN BELT
            cinvtype = 9;
            cinv = 0;
        }
        else if (type == "pause")
        {
            // Pausing shows the escape and options menus and calls gamectrl.PauseGame.
            gamepause = true;
            refs.ui.escmenu.SetActive(true);
            refs.menu.canvoptions.SetActive(true);
            mouselockcheck();
            gamectrl.PauseGame();

        }
        else if (type == "resume")
        {
            gamepause = false;
            mouselockcheck();
            refs.ui.escmenu.SetActive(false);
            refs.menu.canvoptions.SetActive(false);
            gamectrl.UnpauseGame();
        }
        else if (type == "exit")
        {
            // Exiting first leaves the seat states (5 or 6 go to 20, 10 goes to 22) and closes any
            // open UI, which releases its lock. It then unpauses, saves only on the host, and
            // stops the game.
            if (magboots == 6 || magboots == 5)
            {
                setmagboots(20);
            }
            if (magboots == 10)
            {
                setmagboots(22);
            }
            if (interact.isinteracting)
            {
                selectlastraw = null;
                keyupdate("stopgui");
            }
            refs.menu.notification.text = "";
            if (astateequip)
            {
                animator("unequip");
            }
            gamectrl.UnpauseGame();
            if (netctrl.isserver)
            {
                gamectrl.savegame(true, false, false);
            }
            gamectrl.Stopgame();
        }
        else if (type == "exitnosave")
        {
            // Same steps as "exit" but without the host save.
            if (magboots == 6 || magboots == 5)
            {
                setmagboots(20);
            }
            if (magboots == 10)
            {
                setmagboots(22);
            }
            if (interact.isinteracting)
            {
                selectlastraw = null;
                keyupdate("stopgui");
            }
            refs.menu.notification.text = "";
            if (astateequip)
            {
                animator("unequip");
            }
            gamectrl.UnpauseGame();
            gamectrl.Stopgame();
        }
        else if (type == "save")
        {
            // After saving, the universe's stored mission, player, politics and mod data are
            // cleared and the game resumes.
            gamectrl.savegame(true, false, false);
            gamectrl.univ.storedmissions = null;
            gamectrl.univ.storedplayers = null;
            gamectrl.univ.storedpolitics = null;
            gamectrl.univ.storedmoddata = null;
            gamepause = false;
            mouselockcheck();
            refs.ui.escmenu.SetActive(false);
            refs.menu.canvoptions.SetActive(false);
            gamectrl.UnpauseGame();
        }
        else
        {
            Debug.LogWarning("Unknown keyupdate parameter:" + type);
        }
    }


    /// <summary>
    /// Ends a running drag, then for an open ship (1) or vehicle (2) block sends its cargo state,
    /// removes the local lock and broadcasts an unlock, followed by "updinv". Other modes change
    /// nothing here.
    /// </summary>
    void unaccessblock()
    {
        //SWAP BACK CRAFTING ITEMS TO THEIR ORIGINAL PLACE
        if (isdragging)
        {
            inventoryupdate("dragend");
        }
        if (interact.isinteracting)
        {
            //SHIP BLOCK
            if (interact.entitytype == 1)
            {
                Data_Block blockdata = datactrl.blockiddata[interact.blocktype];
                if (gamectrl.ships.ContainsKey(interact.entityid))
                {
                    SHIP_Control sc = gamectrl.ships[interact.entityid];
                    // Cargo is sent back and the interact effect turned off only when the ship
                    // still exists and the cube at blockid is in use.
                    if (sc.cubes[interact.blockid].inuse)
                    {
                        //SEND OVER NETWORK BACK
                        networkcomands("updcargoblock");
                        //SHOW ANIMATION
                        sc.triggerinteractvfx(interact.blockid, false);
                    }
                }
                // The lock string matches the one built when the block was opened. The local entry
                // is removed only if present, but the unlock message is sent either way when the
                // network can send.
                string key = interact.entitytype + "-" + interact.entityid + "-" + interact.blockid;
                if (gamectrl.lockedblocks.ContainsKey(key))
                {
                    gamectrl.lockedblocks.Remove(key);
                }
                if (netctrl.cansend)
                {
                    Msg_39_LockEntity mcl = new Msg_39_LockEntity();
                    mcl.lockstring = key;
                    mcl.lockvalue = datactrl.playerinfo.name;
                    mcl.islock = false;
                    if (netctrl.isserver)
                    {
                        netctrl.sendtoclients(mcl);
                    }
                    else
                    {
                        netctrl.sendtoserver(mcl);
                    }
                }
                networkcomands("updinv");
                interact.activeinv = false;

            }
            //VEHICLE BLOCK
            else if (interact.entitytype == 2)
            {
                //SEND OVER NETWORK BACK
                networkcomands("updcargovehi");
                string key = interact.entitytype + "-" + interact.entityid + "-" + interact.blockid;
                if (gamectrl.lockedblocks.ContainsKey(key))
                {
                    gamectrl.lockedblocks.Remove(key);
                }
                if (netctrl.cansend)
                {
                    Msg_39_LockEntity mcl = new Msg_39_LockEntity();
                    mcl.lockstring = key;
                    mcl.lockvalue = datactrl.playerinfo.name;
                    mcl.islock = false;
                    if (netctrl.isserver)
                    {
                        netctrl.sendtoclients(mcl);
                    }
                    else
                    {
                        netctrl.sendtoserver(mcl);
                    }
                }
                networkcomands("updinv");
                interact.activeinv = false;
            }
        }
    }
}
