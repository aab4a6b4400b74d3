/*
 * Reads commands typed into chat and runs them against the game controller, the network controller
 * and the player's own state. It also handles a separate set of dedicated-server commands that
 * hand their reply back as a string. runcommand splits the line on spaces and picks a branch from
 * the first token in one long if/else chain. A handful of commands are open to everyone, and the
 * rest run only when showdebug is set or the game runs inside the Unity editor. Many ship effects
 * go through the ship's networkcommand rather than being changed here. Replies appear as a popup
 * or through printinchat, which clones a template line into the chat scroll area, trims old lines
 * and scrolls to the bottom after the frame ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Random = UnityEngine.Random;
using Text = UnityEngine.UI.Text;
using static GAME_Control;
using UnityEngine.Audio;
using static PLANET_Control;
using static CANVAS_Control;
using System.Linq;

public partial class PLAYER_Control : MonoBehaviour
{
    /// <summary>
    /// The branch order matters: commands tested before the showdebug/editor gate work for every
    /// player, while those in the final else block need creative or the editor.
    /// </summary>
    private void runcommand(string text)
    {
        // Splits on single spaces, so two spaces in a row give an empty token. An empty line still
        // yields one empty entry, so reading strs[0] is always possible; strs[0] keeps the leading
        // slash.
        string[] strs = text.Split(' ');
        if (strs[0] == "/help")
        {
            // Short list of command names; /helpdetailed below gives the argument forms.
            printinchat("Commands: help, helpdetailed, spawnship, maxstats, halfstats, giveitem, givemission, tp/teleport, godmode, mfmjump, dock, fillgrids, cleargrids, fillgridshalf, rushwave, spawnwave, accelerate, title, unexploreships, exploreships, diplomacy, resetlocked, voicecommands, rechargeshields, enablecreative, disablecreative, renameship, bring, renamelift, setvehicleacceleration, spawnasteroid, printshipdesign, pickupvehicle, reactivatecolliders, deactivatecolliders, toggleplayernames");

        }
        else if (strs[0] == "/helpdetailed")
        {
            printinchat("Commands:/spawnship {shipclass|file in Ships} [noai] [nocrew] [noloot] [faction index], /giveitem {itemname} [itemcount], mfmjump [sectorid],tp/teleport [1/2/3/'planet'/'pl'/player], /title {test} /fillgrids,fillgridshalf,cleargirds [grid], /acccelerate [amount], /spawnwave [shipcount [shipclass]], /diplomacy faction1 faction2 amount, /givemission {mission identifier}, /bring [nameofplayer], /renamelift [name of lift deck], /setvehicleacceleration {force(800)}, /pickupvehicle {vehicleid}");
        }
        else if (strs[0] == "/voicecommands")
        {
            printinchat("Voice Commands:red alert, yellow alert, no alert, silence allarm, fire boosters, stop boosters, forward mode, reverse mode, vertical mode, fire gattlings, fire rockets, fire railguns, fire cannons, enable sensors, disable sensors, teleport ship, teleport station, teleport hostile, teleport wreckage, power up engines, power up reactor, power up weapons, computer initiate selfdestruct sequence, authorization delta nine, cancel selfdestruct, target hostile, target friendly, target neutralshields up, shields down");
        }
        else if (strs[0] == "/aioufchaiuc")
        {
            // Sets univ.clientcreative directly, with no host or network check.
            gamectrl.univ.clientcreative = true;
        }
        else if (strs[0] == "/renameship")
        {
            
            // Needs a docked ship and a non-empty second token. The new name is the whole text
            // with the command word removed and trimmed, so it may contain spaces; it is sent to
            // the ship as a network command.
            if (dockedidship > -1 && strs.Length > 1 && strs[1].Length > 0)
            {
                gamectrl.ships[dockedidship].networkcommand("renameship", 0, text.Replace("/renameship", "").Trim());
                
            }
        }
        else if (strs[0] == "/renamelift")
        {
            // Checks run in order and stop at the first failure: the player must be looking at a
            // block (entitytype 1), then at a Lift block (blocktype 94), then a deck name must
            // follow the command.
            if (interact.entitytype != 1) { popuptext("Not looking at a block!"); return; }
            if (interact.blocktype != 94) { popuptext("Not looking at a Lift block!"); return; }
            if (strs.Length < 2) { popuptext("do /renamelift [name of deck]"); return; }
            SHIP_Control ship = gamectrl.ships[interact.entityid];
            // The block id of the viewed lift tells the ship which lift gets the name; as with
            // /renameship, the rest of the line, spaces included, is the name.
            ship.networkcommand("renamelift", interact.blockid, text.Replace("/renamelift","").Trim());
            popuptext("Done!");
        }
        else if (strs[0] == "/edittext")
        {
            // Everything after the command word, trimmed, becomes the block's text; it may be
            // empty.
            string comm = text.Replace("/edittext", "").Trim();
            if (interact.entitytype != 1) { popuptext("Not looking at a block!"); return; }
            if (!gamectrl.ships.ContainsKey(interact.entityid)) { popuptext("Could not find ship " + interact.entityid); return; }
            if (interact.entityid < 0) { popuptext("Not looking at a block!"); return; }
            SHIP_Control ship = this.gamectrl.ships[interact.entityid];
            try
            {
                // Any exception from the cube lookup, storing the string or sending the update is
                // caught below and reported as one popup.
                IComp comp = ship.cubes[interact.blockid].cubectrl;
                if (comp == null) { popuptext("This block doesn't have a text slot."); return; }
                
                // The text is kept per block id in ship.storestring, replacing any earlier entry,
                // and only then is the component sent CMD.UPDATE_TXT.
                ship.storestring.AddOrOverwrite(interact.blockid, comm);
                comp.cmd(CMD.UPDATE_TXT);
            }catch(Exception)
            {
                popuptext("Could not update text.");
            }
        }
        else if (strs[0] == "/pickupvehicle")
        {
            // Entity type 2 is what this command treats as a rover; the id must be zero or more
            // before gamectrl.pickupvehicle is called with it.
            if (interact.entitytype != 2) { popuptext("Not looking at a rover."); return; }
            if (interact.entityid < 0) { popuptext("Not looking at a rover"); return; }
            gamectrl.pickupvehicle(interact.entityid, true);
        }
        else if (strs[0] == "/toggleplayernames")
        {
            // Flips the flag and reports the new state, so running the command twice restores the
            // original setting.
            hideplayernames = !hideplayernames;
            popuptext("Toggled player names on UI => " + (hideplayernames ? "Hidden" : "VIsible"));
        }
        else if (!showdebug && !Application.isEditor)
        {

            // Any command not matched above reaches this gate; without showdebug and outside the
            // editor it gets only this popup, including text that is no command at all.
            popuptext("Enable creative first!");
            
        }
        else
        {
            if (strs[0] == "/enablecreative")
            {
                // Only a host that can send broadcasts the creative switch to clients; it also
                // sets univ.check to 3. A client, or a host that cannot send, gets no reply.
                if (this.netctrl.isserver && this.netctrl.cansend)
                {
                    this.netctrl.sendtoclients(new Msg_51_Togglecreative() { enable = true });
                    popuptext("Enabled creative for other players.");
                    gamectrl.univ.check = 3;
                }
            }
            else if (strs[0] == "/disablecreative")
            {
                if (this.netctrl.isserver && this.netctrl.cansend)
                {
                    this.netctrl.sendtoclients(new Msg_51_Togglecreative() { enable = false });
                    popuptext("Disabled creative for other players.");
                    gamectrl.univ.check = 3;
                }
            }
            else if (strs[0] == "/spawnship")
            {
                
                
                bool ai = true; //if ship needs ai
                bool yn = true;//if ship gets crew
                bool loot = true;//drops loot
                int number = 1;//number of ships
                // A class name or design file name is required as the second token.
                if (strs.Length < 2) {
                    printinchat("<color=red>ERROR</color>: Invalid sawnship command, missing class name.");
                    return;  
                }
                // A trailing ".json" is removed, so "/spawnship Frigate.json" and "/spawnship
                // Frigate" both look for Ships/Frigate.json and the design key "Frigate".
                if (strs[1].EndsWith(".json"))
                {
                    strs[1] = strs[1].Substring(0, strs[1].Length - 5);
                }
                bool shipexists = this.datactrl.fileexists("Ships", strs[1] + ".json");

                // A design can come from a file in the Ships folder or from designdata. The file
                // is checked first, so a file still works when the design library is null.
                if (this.datactrl.designdata == null && !shipexists) { this.printinchat("<color=red>ERROR</color>: Null design library or missing design"); return; }
                if (!shipexists && !this.datactrl.designdata.ContainsKey(strs[1])) { Debug.LogWarning("There is no ship named " + strs[1] +", spaces are not allowed in names");  return; }
                // Extra tokens may come in any order. noai, noloot and nocrew clear their flags,
                // and any token that parses as an integer sets the ship count, the last one
                // winning; other words are ignored. Example: "/spawnship Frigate 3 noai" spawns
                // three ships with ai false.
                for (int i = 2; i < strs.Length; i++)
                {
                    if (strs[i] == "noai") { ai = false; continue; }
                    else if (strs[i] == "noloot") { loot = false;  continue; }
                    else if(strs[i] == "nocrew") { yn = false;  continue; }
                    else
                    {
                        int temp = 1;
                        if (int.TryParse(strs[i], out temp))
                        {
                            number = temp;
                        }
                        continue;
                    }
                }
                // Spawns 60 units in front of the player's head with a zero Vec3 as the second
                // vector. The name template string is passed through unchanged to
                // gamectrl.spawnship.
                this.gamectrl.spawnship(strs[1], number, ai, yn, "$shipname(Spawned) $shipid", new Vec3(refs.pl.head.position + refs.pl.head.forward * 60), new Vec3(),gamectrl.univ.center3,loot);
                
            }
            else if (strs[0] == "/maxstats")
            {
                // Refills every need to its full value; food uses a scale of 2600 while the others
                // use 100, and suit oxygen goes to maxsuito2.
                this.playerhealth = 100f;
                this.playermorale = 100f;
                this.playerfood = 2600f;
                this.playersleep = 100f;
                this.playerwater = 100f;
                this.playertoilet = 100f;
                this.playersuitoxygen = this.maxsuito2;
               
            }
            else if (strs[0] == "/halfstats")
            {
                
                // Sets each stat to half of the /maxstats value: 50, food 1300, and half of
                // maxsuito2.
                this.playerhealth = 50f;
                this.playermorale = 50f;
                this.playerfood = 1300f;
                this.playersleep = 50f;
                this.playerwater = 50f;
                this.playertoilet = 50f;
                this.playersuitoxygen = this.maxsuito2 / 2;
                
            }
            else if (strs[0] == "/kick") {
                // Host only; the player name is the single token after the command, and whatever
                // kickplayer returns is printed in chat.
                if (strs.Length > 1 && netctrl.isserver)
                {
                    printinchat(netctrl.kickplayer(strs[1]));
                }
            }
            else if (strs[0] == "/giveitem")
            {
                // itemname stays empty unless strs[1] is a key in itemdata, and that empty name
                // produces the error below. The count defaults to 1 and otherwise comes from
                // strs[2]; for example, "/giveitem Medkit 5" gives five.
                int itemcount = 0;
                string itemname = "";
                
                if (strs.Length < 2) { return; }
                if (strs.Length > 1 && datactrl.itemdata.ContainsKey(strs[1]))
                {
                    itemname = strs[1];
                }
                
                if (strs.Length < 3)
                {
                    itemcount = 1;
                }
                else
                {
                    itemcount = Int32.Parse(strs[2]);
                }
                if (itemname.Length > 0)
                {
                    giveitem(itemname, itemcount);
                }
                else { printinchat("<color=red>ERROR</color>:No such item '" + strs[1] + "'."); }
            }else if (strs[0] == "/godmode")
            {
                // Toggles between setmagboots(30) and setmagboots(9): only a current value of
                // exactly 9 switches to 30, and any other value switches to 9.
                if (magboots == 9)
                {
                   this.setmagboots(30);
                }
                else
                {
                    this.setmagboots(9);
                }
            }else if (strs[0] == "/startupship")
            {
                // Needs the player docked in a ship that is still in gamectrl.ships before the
                // startup command is sent.
                if (dockedidship == -1)
                {
                    popuptext("Must be in a ship to start it up!"); return;
                }
                if (!gamectrl.ships.ContainsKey(dockedidship))
                {
                    printinchat("Could not find ship with id " + dockedidship);
                    return;
                }
                this.gamectrl.ships[dockedidship].networkcommand("startupship", 0);
                popuptext("Enabled all avialable basic systems for ship:" + gamectrl.ships[dockedidship].shipname);
            }
            else if (strs[0] == "/mfmjump")
            {
                
                if (dockedidship == -1)
                {
                    popuptext("Must be in a ship to jump!");
                    return;
                }
                if (!gamectrl.ships.ContainsKey(dockedidship))
                {
                    Debug.LogWarning("Could not find ship with id " + dockedidship);
                    return;
                }
                // There are two ways to pick a target, and both can fire in one call. A numeric
                // argument is matched against each sector's printindex, the number shown to
                // players, and the jump uses that sector's real index. Then the neighbours of the
                // current sector are checked to see whether the player is looking at one of them.
                SectorPosition[] sectors = this.gamectrl.galaxymap.sectors;
                int current = gamectrl.univ.currentsector;
                Vector3 val;
                bool found = false;
                int id = -1;
                if(strs.Length > 1 && int.TryParse(strs[1], out id) && sectors.Length > id)
                {
                    for(int i =0; i < sectors.Length; i++)
                    {
                        if (sectors[i].printindex == id)
                        {
                            this.gamectrl.ships[dockedidship].networkcommand("mfmjump", sectors[i].index);
                            found = true;
                        }
                        
                    }
                }
                // Neighbour slot i sets where the marker point sits around the player: 0 at +100
                // z, 1 at +100 x, 2 at -100 z, 3 at -100 x, with height pz*60-30 (pz 1 gives +30).
                // A neighbour counts as viewed if it projects in front of the camera and lies
                // within 20 pixels of the screen centre on both axes. Entries of -1 mean no
                // neighbour.
                for (int i = 0; i < sectors[current].neighbors.Length; i++)
                {
                    if (sectors[current].neighbors[i] != -1)
                    {
                        SectorPosition sect = sectors[sectors[current].neighbors[i]];
                        val = this.refs.pl.camera2.WorldToScreenPoint(this.transf.position + new Vector3((i == 3) ? (-100) : ((i == 1) ? 100 : 0), sect.pz * 60 - 30, (i == 2) ? (-100) : ((i == 0) ? 100 : 0)));
                        if (val.z > 0f && Mathf.Abs(val.x - Screen.width / 2) < 20 && Mathf.Abs(val.y - Screen.height / 2) < 20)
                        {
                            this.gamectrl.ships[dockedidship].networkcommand("mfmjump", sect.index);
                            found = true;
                        }
                    }
                }
                // found is still false only when neither the argument nor the view sent a jump
                // command.
                if (!found)
                    {
                        printinchat("You must look at a sector in order to select it or give a parameter as the destination sector.");
                        return;
                   }
                
            }
            else if (strs[0] == "/teleport" || strs[0] == "/tp")
            {
                
                // With no argument, a multiplayer client aims at the first entry in mpplayers, and
                // everyone else uses "1", which is then read as faction 1 below.
                string where = "";
                if (strs.Length <= 1)
                {
                   if(netctrl.ismultiplayer && !netctrl.isserver && netctrl.mpplayers.Length > 0)
                    {
                        where = netctrl.mpplayers[0].name;
                    }
                    if(where == "")
                    {
                        where = "1";   
                    }
                }
                else
                {
                    where = strs[1];
                }
                bool found = false;
                // Player names are compared with spaces removed and case ignored, so "/tp
                // redleader" matches a player called "Red Leader"; only entries marked inuse
                // count.
                if (netctrl.cansend)
                {
                    foreach(NETWORK_Control.MPPlayer mp in netctrl.mpplayers)
                    {
                        if (mp.inuse && mp.name.Replace(" ","").ToLower() == where.ToLower())
                        {
                            // Position is written both before and after
                            // gamectrl.grandparentcontrol, so the player ends at the target
                            // whatever that call does to the transform, and only then does
                            // searchforparent run.
                            this.transf.position = mp.transf.position;
                            gamectrl.grandparentcontrol();
                            this.transf.position = mp.transf.position;
                            this.searchforparent();
                            found = true;
                            break;
                        }
                    }
                }
                if (!found)
                {
                    if (where == "planet" || where == "pl")
                    {
                        // Uses only the first planet in gamectrl.planets and its first spawn
                        // point. found is set even when no spawn point exists, so only the planet
                        // popup appears, not the chat error below.
                        foreach(PLANET_Control planet in this.gamectrl.planets.Values)
                        {
                            var list = planet.getspawnpoints(1);
                            if(list.Count > 0)
                            {
                                this.transf.position = list[0];
                                this.searchforparent();
                            }
                            else
                            {
                                this.popuptext("Could not find position for spawn on planet.");
                            }
                            found = true;
                            break;
                        }
                    }
                    else
                    {
                        // A numeric target matches ships by faction. When the target is not a
                        // number, team stays -3 and ships match by class or name.
                        int team = -3;
                        if (!int.TryParse(where, out team)) team = -3;
                        int id2 = -1,id1= -1;
                        // Starting minimum for the squared distance; anything farther than this is
                        // never chosen.
                        float distancemin = 10000000000000000;
                        foreach (SHIP_Control ship in this.gamectrl.ships.Values)
                        {
                            if (ship.shipfaction == team || ship.shipclass == where || ship.shipname == where)
                            {
                                // Squared distances are compared, which gives the same nearest
                                // target as real distances without a square root.
                                float dist = (ship.transf.position - this.transf.position).sqrMagnitude;
                                if (dist < distancemin)
                                {
                                    id2 = ship.shipid;
                                    id1 = -1;
                                    distancemin = dist;
                                }
                            }
                        }

                        // A marker's action is wrapped in ^ so that only whole ^-separated tokens
                        // match: "dock^trade" becomes "^dock^trade^", which contains "^trade^" but
                        // not "^tra^". A closer marker clears the chosen ship, and a closer ship
                        // clears the marker, so at most one of id1 and id2 stays set.
                        foreach (Active_Marker mrk in this.gamectrl.markers.Values)
                        {
                            if (("^" + mrk.action +"^").Contains("^"+where+"^"))
                            {
                                float dist = (mrk.transf.position - this.transf.position).sqrMagnitude;
                                if (dist < distancemin)
                                {
                                    id2 = -1;
                                    id1 = mrk.id;
                                    distancemin = dist;
                                }
                            }
                        }

                        if (id2 > -1) {
                            // The ship's GameObject is activated before its spawn position is read
                            // and the player is moved there, using the same write,
                            // grandparentcontrol, write order as above.
                            this.gamectrl.ships[id2].gameObject.SetActive(true);
                            transf.position = this.gamectrl.ships[id2].getplspawnpos().getVector3();
                            gamectrl.grandparentcontrol();
                            transf.position = this.gamectrl.ships[id2].getplspawnpos().getVector3();
                            this.searchforparent();
                            found = true;
                        }
                        if (id1 > -1)
                        {
                            transf.position = this.gamectrl.markers[id1].transf.position;
                            gamectrl.grandparentcontrol();
                            transf.position = this.gamectrl.markers[id1].transf.position;
                            this.searchforparent();
                            found = true;
                        }
                    }
                }
                if (!found)
                {
                    printinchat("Could not find spawn position.");
                    return;
                }
            }
            else if (strs[0] == "/dock")
            {
                // Needs a docked ship that already has a docking target (dockship zero or more);
                // it then sends debugdock with 1.
                if (dockedidship < 0)
                {
                    popuptext("Not in a ship.");
                    return;
                }
                SHIP_Control ship = this.gamectrl.ships[dockedidship];
                if (ship.dockship < 0)
                {
                    printinchat("Ship is not in docking mode.");
                    return;
                }
                ship.networkcommand("debugdock", 1);

            }
            else if (strs[0] == "/fillgrids" || strs[0] == "/fillgridshalf" || strs[0] == "/cleargrids")
            {
                if (dockedidship < 0)
                {
                    popuptext("Not in a ship.");
                    return;
                }
                // With a grid name, only that grid from griddata is changed; without one, each
                // grid in grididdata is changed. vent, fill and add are passed to ship.refill.
                if (strs.Length > 1)
                {
                    if (datactrl.griddata.TryGetValue(strs[1], out var griddata))
                    {
                        SHIP_Control ship = this.gamectrl.ships[dockedidship];
                        if (strs[0] == "/cleargrids")
                        {
                            ship.refill("vent", griddata.id);
                        }
                        else if (strs[0] == "/fillgrids")
                        {
                            ship.refill("fill", griddata.id);
                        }
                        else
                        {
                            // The half-fill amount is maxstore/2 minus stored, so it is negative
                            // when the grid is above half. For example, stored 800 and maxstore
                            // 1000 give -300, which brings the grid to 500.
                            long amnt = (-ship.gridid[griddata.id].stored + ship.gridid[griddata.id].maxstore / 2);
                            ship.refill("add", griddata.id,amnt);
                        }
                    }
                    else
                    {
                        printinchat("<color=red>ERROR</color>: Invalid grid name " + strs[1]);
                    }
                }
                else
                {
                    foreach (Data_Grid data in this.datactrl.grididdata)
                    {
                        SHIP_Control ship = this.gamectrl.ships[dockedidship];
                        if (strs[0] == "/cleargrids")
                        {
                            ship.refill("vent", data.id);
                        }
                        else if (strs[0] == "/fillgrids")
                        {
                            ship.refill("fill", data.id);
                        }
                        else
                        {
                            long amnt = (-ship.gridid[data.id].stored + ship.gridid[data.id].maxstore / 2);
                            ship.refill("add", data.id, amnt);
                        }
                    }
                }

            }
            else if (strs[0] == "/accelerate")
            {
                if (dockedidship < 0)
                {
                    popuptext("Not in a ship.");
                    return;
                }
                // The default boost is 4000, and an argument is read only when exactly one follows
                // the command. Speed is raised along the current direction, so 50 becomes 4050.
                // Ships slower than 0.1 (squared 0.01) are left alone, since they have no clear
                // direction to normalize.
                int amnt = 4000;
                if (strs.Length == 2)
                {
                    amnt = Int32.Parse(strs[1]);
                }
                SHIP_Control ship = this.gamectrl.ships[dockedidship];
                if (ship.rb.linearVelocity.sqrMagnitude > 0.01f)
                {
                    ship.rb.linearVelocity = ship.rb.linearVelocity.normalized * (ship.rb.linearVelocity.magnitude + amnt);
                }
            }
            else if (strs[0] == "/spawnwave")
            {
                float number = 1;
                if (strs.Length > 1)
                {
                    // Invariant culture means "1.5" parses the same under any locale. On a failed
                    // parse TryParse writes 0, so the wave size becomes 0 rather than 1.
                    float.TryParse(strs[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number);
                }
               
                gamectrl.spawndronewave(number);
                
            }
            else if (strs[0] == "/title")
            {
                string titlu = "";
                // Each token gets a leading space, so "/title Hello World" becomes " Hello World".
                // It is shown locally and then sent as a chat message flagged as a title, from
                // host to clients or from client to server.
                for (int i = 1; i < strs.Length; i++)
                {
                    titlu = titlu +" "+ strs[i];
                }
                popuptitle(titlu);
                Msg_10_Chat msg = new Msg_10_Chat() { text = titlu, sender = this.datactrl.playerinfo.name, title = true };
                if (netctrl.isserver) { netctrl.sendtoclients(msg); }
                else { netctrl.sendtoserver(msg); }
            }
            else if (strs[0] == "/unexploreships")
            {
                // Sends explore with 0 to every loaded ship; /exploreships below sends 1.
                foreach (SHIP_Control ship in gamectrl.ships.Values)
                {
                    ship.networkcommand("explore", 0, "");
                }
            }
            else if (strs[0] == "/exploreships")
            {
                foreach (SHIP_Control ship in gamectrl.ships.Values)
                {
                    ship.networkcommand("explore", 1, "");
                }
            }
            else if (strs[0] == "/diplomacy")
            {
                if (strs.Length < 4)
                {
                    printinchat("<color=red>ERROR</color>: Invalid format: /diplomacy faction1 faction2 amount");
                    return;
                }
                // The amount is negated before reaching reputationloss, with faction1 and faction2
                // as the next two arguments; all three must be integers.
                this.gamectrl.reputationloss(-Int32.Parse(strs[3]), Int32.Parse(strs[1]), Int32.Parse(strs[2]));
            }else if (strs[0] == "/resetlocked")
            {
                // Clears every locked block and the drive lock flag.
                gamectrl.lockedblocks.Clear();
                drivelocked = false;
            }
            else if (strs[0] == "/givemission")
            {
                // Takes exactly one argument, which must be a mission key. The mission is
                // generated for the player's faction at the player's position, loaded, and the PDA
                // mission view is refreshed.
                if (strs.Length != 2) { popuptext("Invalid parameters: /givemission {mission identifier}"); return; }
                if (!datactrl.missiondata.ContainsKey(strs[1])) { popuptext("There is no mission:" + strs[1]); return; }
                this.gamectrl.loadmission(this.gamectrl.generatemission(strs[1],-1,playerfaction,0,0,0,new Vec3(transf.position)));
                pdactrl.updatemission(false);
            }
            else if (strs[0] == "/printship")
            {
                if (dockedidship > -1)
                {
                    // Writes the docked ship's save data as JSON to the Unity log.
                    Debug.Log(JsonUtility.ToJson(this.gamectrl.ships[dockedidship].saveship()));
                }
            }
            else if (strs[0] == "/voicecmd")
            {
                // Cutting off 10 characters removes "/voicecmd " (nine characters plus the space),
                // so "/voicecmd red alert" passes "red alert" to the voice handler.
                if (text.Length > 11)
                {
                    onvoicerecognized(text.Substring(10, text.Length - 10));
                }
            } else if (strs[0] == "/rechargeshields")
            {
                if (dockedidship > -1)
                {
                    gamectrl.ships[dockedidship].networkcommand("rechargeshields", 0);
                }

            }else if (strs[0] == "/bring")
            {
                if (netctrl.cansend && netctrl.isserver)
                {
                    // Host only. With no argument, an empty name is sent; otherwise the rest of
                    // the line, spaces included, is the name sent to clients.
                    netctrl.sendtoclients(new Msg_52_Bring() { name = strs.Length == 1?"":text.Replace("/bring","").Trim() });
                }
            }else if (strs[0] == "/setvehicleacceleration")
            {
                if (strs.Length < 2)
                {
                    popuptext("Incorrect format, example: /movforceextended 800");
                    return;
                }
                // The force is parsed before any vehicle check, so a bad number is reported even
                // when the player is not in a rover.
                int force = 800;
                try
                {
                    force = int.Parse(strs[1]);
                }
                catch (Exception ex)
                {
                    popuptext("Error:" + ex.Message);
                    return;
                }
                if (dockedidvehicle < 0)
                {
                    popuptext("Not inside a rover.");
                    return;
                }
                if (!gamectrl.vehicles.ContainsKey(dockedidvehicle))
                {
                    popuptext("Could not find rover.");
                    return;
                }
                IVehicle vh = gamectrl.vehicles[dockedidvehicle];
                // Only vehicle type 1 is treated as a rover, and the cast to VEHICLE_Control sits
                // inside a try that reports any error as a popup.
                if (vh.vehicletype != 1)
                {
                    popuptext("Vehicle not a rover.");
                    return;
                }
                
                try
                {
                    ((VEHICLE_Control)vh).movforceextended = force;
                    
                }
                catch (Exception ex)
                {
                    popuptext("Error:" +ex.Message);
                    return;
                }
            }
            else if (strs[0] == "/spawnasteroid")
            {
                // Spawns an asteroid 100 units in front of the player's head, passing -1 and true
                // to gamectrl.spawnasteroid.
                gamectrl.spawnasteroid(-1,new Vec3(refs.pl.head.position + refs.pl.head.forward*100),true,null);
            }
            else if (strs[0] == "/printshipdesign")
            {
                if (!gamectrl.ships.ContainsKey(dockedidship)) {
                    popuptext("Must be in ship.");
                    return;
                }
                SHIP_Control ship = gamectrl.ships[dockedidship];
                // Each log line is written as a JSON field: a leading comma, then the quoted key,
                // then the quoted value.
                Debug.Log(",\"comps\":\"" + ship.saveship(true).comps +'"');
                Debug.Log(",\"design\":\"" + ship.designtosave +'"');
                Debug.Log(",\"walls\":\"" + ship.wallstosave + '"');
                Debug.Log(",\"floors\":\"" + ship.floorstosave + '"');
            }
            else if (strs[0] == "/rushwave")
            {
                gamectrl.rushwave();
            }
            else if (strs[0] == "/deactivatecolliders")
            {
                // Counts and disables every enabled collider on active GameObjects, skipping
                // objects whose name starts with "RB-" and the one named exactly "HULL-0". The
                // reported number counts only colliders that changed state.
                GameObject[] gs = GameObject.FindObjectsByType<GameObject>(FindObjectsSortMode.None);
                int dd = 0;
                for (int i = 0; i < gs.Length; i++)
                {
                    if (!gs[i].name.StartsWith("RB-") && gs[i].name != "HULL-0")
                    {
                        foreach (Collider c in gs[i].GetComponents<Collider>())
                        {
                            if (c.enabled) { dd++; c.enabled = false; }
                        }
                    }
                }
                printinchat("Deactivated "+dd+" colliders");
            }else if (strs[0] == "/reactivatecolliders")
            {
                // Mirrors /deactivatecolliders with the same name exclusions, enabling only
                // colliders that are currently disabled.
                GameObject[] gs = GameObject.FindObjectsByType<GameObject>(FindObjectsSortMode.None);
                int dd = 0;
                for (int i = 0; i < gs.Length; i++)
                {
                    if (!gs[i].name.StartsWith("RB-") && gs[i].name != "HULL-0")
                    {
                        foreach (Collider c in gs[i].GetComponents<Collider>())
                        {
                            if (!c.enabled) { dd++; c.enabled = true; }
                        }
                    }
                }
                printinchat("Reactivated " + dd + " colliders");
            }
            else
            {
                printinchat("Console:Command unrecognised.");
            }
        }
    }
    /// <summary>
    /// Returns the reply instead of printing it, and every message is wrapped in a yellow color
    /// tag. It works only when gamectrl.batch is enabled. Commands are matched by prefix in this
    /// order, and arguments are read from the third space-separated token.
    /// </summary>
    public string rundedicommand(string text)
    {
        if (!gamectrl.batch.enabled)
        {
            return "<color=yellow>(Server)/dedi commands only work in dedicated erver mode.</color>";
        }
        if (text.StartsWith("/dedi exit"))
        {
            // Asks Unity to quit and returns an empty reply.
            Application.Quit();
            return "";
        }else if (text.StartsWith("/dedi kick")){
            string[] strs = text.Split(' ');
            if (strs.Length < 3)
            {
                return "<color=yellow>(Server)Missing name/playerid.</color>";
            }
            int pid = 0;
            foreach(Player p in gamectrl.players1)
            {
                p.details.name.StartsWith(strs[2]);
            }
            try
            {
                // The kick target must be a numeric player id; a name or any other text returns
                // the error message.
                pid = int.Parse(strs[2]);
            }catch
            {
                return "<color=yellow>(Server)Incorrect playerid.</color>";
            }
            if (strs.Length > 1 && netctrl.isserver)
            {
                return netctrl.kickplayer(pid);
            }
        }
        else if (text.StartsWith("/dedi addadmin"))
        {
            string[] strs = text.Split(' ');
            if (strs.Length < 3)
            {
                return "<color=yellow>(Server)Missing playerid.</color>";
            }
            int pid = 0;
            try
            {
                pid = int.Parse(strs[2]);
            }
            catch
            {
                return "<color=yellow>(Server)Incorrect playerid.</color>";
            }
            // Admin and ban lists hold numeric player ids from the third token; removing an id
            // that is not listed still reports success.
            gamectrl.batch.adminplayers.Add(pid);
            return "<color=yellow>(Server)Added admin:" + pid + "</color>";
        }
        else if (text.StartsWith("/dedi removeadmin"))
        {
            string[] strs = text.Split(' ');
            if (strs.Length < 3)
            {
                return "<color=yellow>(Server)Missing playerid.</color>";
            }
            int pid = 0;
            try
            {
                pid = int.Parse(strs[2]);
            }
            catch
            {
                return "<color=yellow>(Server)Incorrect playerid.</color>";
            }
            gamectrl.batch.adminplayers.Remove(pid);
            return "<color=yellow>(Server)Removed admin:" + pid + "</color>";
        }
        else if (text.StartsWith("/dedi ban"))
        {
            string[] strs = text.Split(' ');
            if (strs.Length < 3)
            {
                return "<color=yellow>(Server)Missing playerid.</color>";
            }
            int pid = 0;
            try
            {
                pid = int.Parse(strs[2]);
            }
            catch
            {
                return "<color=yellow>(Server)Incorrect playerid.</color>";
            }
            // The id is added to the blacklist before the kick, and the reply starts with "Banned
            // & " followed by whatever kickplayer returns.
            gamectrl.batch.blacklist.Add(pid);
            if (strs.Length > 1 && netctrl.isserver)
            {
                return "Banned & "+netctrl.kickplayer(pid);
            }
        }
        else if (text.StartsWith("/dedi unban"))
        {
            string[] strs = text.Split(' ');
            if (strs.Length < 3)
            {
                return "<color=yellow>(Server)Missing playerid.</color>";
            }
            int pid = 0;
            try
            {
                pid = int.Parse(strs[2]);
            }
            catch
            {
                return "<color=yellow>(Server)Incorrect playerid.</color>";
            }
            gamectrl.batch.blacklist.Remove(pid);
            return "<color=yellow>(Server)Unbanned:" + pid + "</color>";
        }
        else if (text.StartsWith("/dedi fps"))
        {
            // The "0." format rounds the frame rate to a whole number.
            return "<color=yellow>(Server)Server FPS:" + canvctrl.fps.ToString("0.")+"</color>";
        }else if (text.StartsWith("/dedi save"))
        {
            if (!netctrl.isserver)
            {
                return "<color=yellow>(Server)Server:</color>Only host can save.";
            }
            // Only the host can save; after saving, the stored universe fields are set to null, as
            // the comment below notes.
            gamectrl.savegame(true,false, false);
            //remove from server memory since the players will be able to access the files anyway
            gamectrl.univ.storedmissions = null;
            gamectrl.univ.storedplayers = null;
            gamectrl.univ.storedpolitics = null;
            gamectrl.univ.storedmoddata = null;
            return "<color=yellow>(Server)Server:</color>Saved!";
        }else if (text.StartsWith("/dedi listplayers"))
        {
            string ss = "";
            foreach(Player p in gamectrl.players1)
            {
                // Each player shows as [id:name:ONL] or [id:name:OFL], for example
                // "[3:Pilot:ONL]"; ONL means connid is above -1.
                ss = ss + "[" +p.details.playerid + ":" + p.details.name +":"+(p.connid>-1?"ONL":"OFL")+"]";
            }
            return "<color=yellow>("+"Server)"+ss+"</color>";
        }
        return "<color=yellow>(Server)Unknown command:"+text+"</color>";
    }
    /// <summary>
    /// Resets chattimer to 15 and shows the chat area, then clones the template line under the same
    /// parent and sets its text. When the parent holds more than 50 children, the child at index 1
    /// is destroyed, so the child at index 0 is never removed by this trim.
    /// </summary>
    public void printinchat(string notif)
    {
        chattimer = 15;
        refs.ui.textingarea.gameObject.SetActive(true);
        GameObject g = refs.ui.texting.gameObject;
        Transform parent = g.transform.parent;
        GameObject notitifi = Instantiate(g,parent);
        notitifi.SetActive(true);
        notitifi.GetComponent<Text>().text = notif;
       
        if(parent.childCount > 50)
        {
            Destroy(parent.GetChild(1).gameObject);
        }
        StartCoroutine(scrolltobottom(refs.ui.textingarea));
        
    }
    /// <summary>
    /// Waits until the end of the frame, after the new line has been added, then sets both scroll
    /// positions to zero, the bottom of a ScrollRect.
    /// </summary>
    IEnumerator scrolltobottom(ScrollRect scroll)
    {
        yield return new WaitForEndOfFrame();
        scroll.normalizedPosition=new Vector2(0, 0);
        scroll.verticalNormalizedPosition = 0;
    }
}
