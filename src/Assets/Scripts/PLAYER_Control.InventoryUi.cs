/*
 * Carries out every inventory action the UI can ask for on the sectioned inventory inv. In inv,
 * inv[1] to inv[4] are slot arrays whose slot 0 the bulk loops skip, and inv[3] and inv[4] may be
 * null. inventoryupdate picks a branch by command string, and most branches move stacks between
 * sections through itemstack, which applies per-type stack limits and splits the other and param
 * values in proportion. Moves into or out of inv[4], and deletions, are also reported to
 * canvctrl.additem as signed counts. Dragging uses shared state: dragitem, isdragging and the
 * dragcinv/dragcinvtype origin. A dragstart command lifts items, a drageditput command places
 * them, and dragend returns or drops whatever is still held.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class PLAYER_Control : MonoBehaviour
{
    /// <summary>
    /// Each branch below is a separate if on the command string, and the strings are distinct, so
    /// one branch runs per call. The last branch matches any string that starts with "swap".
    /// Branches that act on one slot read the object's current cinvtype/cinv fields rather than a
    /// parameter.
    /// </summary>
    public void inventoryupdate(string type) //inv (type:belt/backpack/storage), cinv
    {
        //movebetween
        if (type == "takeall") //take all from storage
        {
            // Every take/put branch needs inv[4]. Without it they return silently, with no
            // "unable" sound.
            if (inv[4] == null) { return; }
            // Target sections in priority order: inv[2], then inv[1], then inv[3] if it exists.
            // Earlier sections fill first.
            int[] fromTo = inv[3] == null ? new int[] { 2, 1 } : new int[] { 2, 1, 3 };
            int movedTot = 0;
            for (int i = 1; i < inv[4].Length; i++)//belt
            {
                // For each occupied inv[4] slot, the first pass tops up existing stacks of the
                // same type across all targets, and the second pass uses empty slots. Example with
                // stack limit 20: 30 items and one target stack at 15 give 5 to that stack, then
                // 20 and 5 to two empty slots.
                if (inv[4][i].type > 0)
                {
                    for (int a = 0; a < fromTo.Length; a++)
                    {
                        // The size condition stops scanning targets as soon as the source slot has
                        // been drained.
                        for (int t = 1; t < inv[fromTo[a]].Length && inv[4][i].size > 0; t++)
                        {
                            if (inv[fromTo[a]][t].type == inv[4][i].type)
                            {
                                int itemsmoved = itemstack(inv[4][i], inv[fromTo[a]][t]);
                                movedTot += itemsmoved;
                                // The count is positive because the items leave inv[4] for the
                                // player's sections. The put branches pass the negated count.
                                canvctrl.additem(inv[fromTo[a]][t].type, itemsmoved);
                            }
                        }
                    }
                    for (int a = 0; a < fromTo.Length; a++) //add empty slots
                    {
                        for (int t = 1; t < inv[fromTo[a]].Length && inv[4][i].size > 0; t++)
                        {
                            if (inv[fromTo[a]][t].type == 0)
                            {
                                int itemsmoved = itemstack(inv[4][i], inv[fromTo[a]][t]);
                                movedTot += itemsmoved;
                                canvctrl.additem(inv[fromTo[a]][t].type, itemsmoved);
                            }
                        }
                    }
                }
            }
            // movedTot picks between a full refresh with the "select" sound and just the "unable"
            // sound when nothing could move.
            if (movedTot > 0)
            {
                // The same closing sequence is used throughout: recount, send the inventory and
                // cargo state over the network, redraw the UI, and refresh the equipped item.
                countitems();
                networkcomands("updinv");
                networkcomands("updcargo");
                canvctrl.updateinventory();
                updateequippeditem(false, true);
                gamectrl.audiomanager("select");
            }
            else
            {
                gamectrl.audiomanager("unable");
            }
        }
        // Same two-pass move as takeall, but only for inv[4] stacks whose type already appears
        // somewhere in the target sections.
        if (type == "takeallsame") //take all from storage same as in belt,backpack
        {
            if (inv[4] == null) { return; }
            int[] fromTo = inv[3] == null ? new int[] { 2, 1 } : new int[] { 2, 1, 3 };
            int movedTot = 0;
            // Used as a set of item types. The bool value is never read.
            Dictionary<int, bool> typeDict = new Dictionary<int, bool> { };
            for (int a = 0; a < fromTo.Length; a++)
            {
                for (int i = 1; i < inv[fromTo[a]].Length; i++)//belt
                {
                    if (inv[fromTo[a]][i].type > 0 && !typeDict.ContainsKey(inv[fromTo[a]][i].type))
                    {
                        typeDict.Add(inv[fromTo[a]][i].type, true);
                    }
                }
            }
            for (int i = 1; i < inv[4].Length; i++)//belt
            {
                if (inv[4][i].type > 0 && typeDict.ContainsKey(inv[4][i].type))
                {
                    for (int a = 0; a < fromTo.Length; a++)
                    {
                        for (int t = 1; t < inv[fromTo[a]].Length && inv[4][i].type > 0; t++)
                        {
                            if (inv[fromTo[a]][t].type == inv[4][i].type)
                            {
                                int itemsmoved = itemstack(inv[4][i], inv[fromTo[a]][t]);
                                movedTot += itemsmoved;
                                canvctrl.additem(inv[fromTo[a]][t].type, itemsmoved);
                            }
                        }
                    }
                    for (int a = 0; a < fromTo.Length; a++) //add empty slots
                    {
                        for (int t = 1; t < inv[fromTo[a]].Length && inv[4][i].type > 0; t++)
                        {
                            if (inv[fromTo[a]][t].type == 0)
                            {
                                int itemsmoved = itemstack(inv[4][i], inv[fromTo[a]][t]);
                                movedTot += itemsmoved;
                                canvctrl.additem(inv[fromTo[a]][t].type, itemsmoved);
                            }
                        }
                    }
                }
            }
            if (movedTot > 0)
            {
                countitems();
                networkcomands("updinv");
                networkcomands("updcargo");
                canvctrl.updateinventory();
                updateequippeditem(false, true);
                gamectrl.audiomanager("select");
            }
            else
            {
                gamectrl.audiomanager("unable");
            }
        }
        // Type-filtered like takeallsame, but with no empty-slot pass. Items only top up stacks
        // that already exist, and whatever does not fit stays in inv[4].
        if (type == "takeallstack") //takes all from storage but just if it's it the other inventory
        {
            if (inv[4] == null) { return; }
            int[] fromTo = inv[3] == null ? new int[] { 2, 1 } : new int[] { 2, 1, 3 };
            int movedTot = 0;
            Dictionary<int, bool> typeDict = new Dictionary<int, bool> { };
            for (int a = 0; a < fromTo.Length; a++)
            {
                for (int i = 1; i < inv[fromTo[a]].Length; i++)//belt
                {
                    if (inv[fromTo[a]][i].type > 0 && !typeDict.ContainsKey(inv[fromTo[a]][i].type))
                    {
                        typeDict.Add(inv[fromTo[a]][i].type, true);
                    }
                }
            }
            for (int i = 1; i < inv[4].Length; i++)//belt
            {
                if (inv[4][i].type > 0 && typeDict.ContainsKey(inv[4][i].type))
                {
                    for (int a = 0; a < fromTo.Length; a++)
                    {
                        for (int t = 1; t < inv[fromTo[a]].Length && inv[4][i].type > 0; t++)
                        {
                            if (inv[fromTo[a]][t].type == inv[4][i].type)
                            {
                                int itemsmoved = itemstack(inv[4][i], inv[fromTo[a]][t]);
                                movedTot += itemsmoved;
                                canvctrl.additem(inv[fromTo[a]][t].type, itemsmoved);
                            }
                        }
                    }
                }
            }
            if (movedTot > 0)
            {
                countitems();
                networkcomands("updinv");
                networkcomands("updcargo");
                canvctrl.updateinventory();
                updateequippeditem(false, true);
                gamectrl.audiomanager("select");
            }
            else
            {
                gamectrl.audiomanager("unable");
            }
        }
        // Reverse direction: stacks from the player's sections go into inv[4], first onto matching
        // stacks, then into empty slots.
        if (type == "putall") //put all in storage
        {
            if (inv[4] == null) { return; }
            // Sources are inv[2] and inv[3] if present. inv[1] is never emptied by the put
            // branches.
            int[] fromTo = inv[3] == null ? new int[] { 2 } : new int[] { 2, 3 };
            int movedTot = 0;
            for (int a = 0; a < fromTo.Length; a++)
            {
                for (int i = 1; i < inv[fromTo[a]].Length; i++)//cinv
                {
                    if (inv[fromTo[a]][i].type > 0)
                    {
                        for (int t = 1; t < inv[4].Length && inv[fromTo[a]][i].type > 0; t++)
                        {
                            if (inv[fromTo[a]][i].type == inv[4][t].type)
                            {
                                int itemsmoved = itemstack(inv[fromTo[a]][i], inv[4][t]);
                                movedTot += itemsmoved;
                                // Negative because these items enter inv[4].
                                canvctrl.additem(inv[4][t].type, -itemsmoved);
                            }
                        }
                        for (int t = 1; t < inv[4].Length && inv[fromTo[a]][i].type > 0; t++) //add empty slots
                        {
                            if (inv[4][t].type == 0)
                            {
                                int itemsmoved = itemstack(inv[fromTo[a]][i], inv[4][t]);
                                movedTot += itemsmoved;
                                canvctrl.additem(inv[4][t].type, -itemsmoved);
                            }
                        }
                    }
                }
            }
            if (movedTot > 0)
            {
                countitems();
                networkcomands("updinv");
                networkcomands("updcargo");
                canvctrl.updateinventory();
                updateequippeditem(false, true);
                gamectrl.audiomanager("select");
            }
            else
            {
                gamectrl.audiomanager("unable");
            }
        }
        // The type set here comes from inv[4]. Only player stacks of a type that inv[4] already
        // holds are moved, and they can still take empty inv[4] slots.
        if (type == "putallsame") //put all in storage that already exist in it
        {
            if (inv[4] == null) { return; }
            int[] fromTo = inv[3] == null ? new int[] { 2 } : new int[] { 2, 3 };
            int movedTot = 0;
            Dictionary<int, bool> typeDict = new Dictionary<int, bool> { };
            // Collect every type present in inv[4] before any items move, so the filter does not
            // grow as slots fill.
            for (int i = 1; i < inv[4].Length; i++)//belt
            {
                if (inv[4][i].type > 0 && !typeDict.ContainsKey(inv[4][i].type))
                {
                    typeDict.Add(inv[4][i].type, true);
                }
            }
            for (int a = 0; a < fromTo.Length; a++)
            {
                for (int i = 1; i < inv[fromTo[a]].Length; i++)//cinv
                {
                    if (inv[fromTo[a]][i].type > 0 && typeDict.ContainsKey(inv[fromTo[a]][i].type))
                    {
                        for (int t = 1; t < inv[4].Length && inv[fromTo[a]][i].type > 0; t++)
                        {
                            if (inv[fromTo[a]][i].type == inv[4][t].type)
                            {
                                int itemsmoved = itemstack(inv[fromTo[a]][i], inv[4][t]);
                                movedTot += itemsmoved;
                                canvctrl.additem(inv[4][t].type, -itemsmoved);

                            }
                        }
                        for (int t = 1; t < inv[4].Length && inv[fromTo[a]][i].type > 0; t++) //add empty slots
                        {
                            if (inv[4][t].type == 0)
                            {
                                int itemsmoved = itemstack(inv[fromTo[a]][i], inv[4][t]);
                                movedTot += itemsmoved;
                                canvctrl.additem(inv[4][t].type, -itemsmoved);
                            }
                        }
                    }
                }
            }
            if (movedTot > 0)
            {
                countitems();
                networkcomands("updinv");
                networkcomands("updcargo");
                canvctrl.updateinventory();
                updateequippeditem(false, true);
                gamectrl.audiomanager("select");
            }
            else
            {
                gamectrl.audiomanager("unable");
            }
        }
        // Type-filtered like putallsame, but with no empty-slot pass. Items only join existing
        // inv[4] stacks of their type.
        if (type == "putallstack") //put all in storage of the already existing type
        {
            if (inv[4] == null) { return; }
            int[] fromTo = inv[3] == null ? new int[] { 2 } : new int[] { 2, 3 };
            int movedTot = 0;
            Dictionary<int, bool> typeDict = new Dictionary<int, bool> { };
            for (int i = 1; i < inv[4].Length; i++)//belt
            {
                if (inv[4][i].type > 0 && !typeDict.ContainsKey(inv[4][i].type))
                {
                    typeDict.Add(inv[4][i].type, true);
                }
            }
            for (int a = 0; a < fromTo.Length; a++)
            {
                for (int i = 1; i < inv[fromTo[a]].Length; i++)//cinv
                {
                    if (inv[fromTo[a]][i].type > 0 && typeDict.ContainsKey(inv[fromTo[a]][i].type))
                    {
                        for (int t = 1; t < inv[4].Length && inv[fromTo[a]][i].type > 0; t++)
                        {
                            if (inv[fromTo[a]][i].type == inv[4][t].type)
                            {
                                int itemsmoved = itemstack(inv[fromTo[a]][i], inv[4][t]);
                                movedTot += itemsmoved;
                                canvctrl.additem(inv[4][t].type, -itemsmoved);

                            }
                        }
                    }
                }
            }
            if (movedTot > 0)
            {
                countitems();
                networkcomands("updinv");
                networkcomands("updcargo");
                canvctrl.updateinventory();
                updateequippeditem(false, true);
                gamectrl.audiomanager("select");
            }
            else
            {
                gamectrl.audiomanager("unable");
            }
        }
        // Sends the single stack at cinvtype/cinv to the other sections.
        if (type == "sendstack")
        {
            // Only sections 1 to 4 are valid here. Other values, such as the -9 used by
            // inventoryupdate_storedrag, log a warning and return.
            if (cinvtype < 1 || cinvtype > 4)
            {
                Debug.LogWarning("Invalid cinvtype/cinv:" + cinvtype.ToString() + "/" + cinv.ToString());
                return;
            }
            if (cinvtype == 4 && inv[4] == null)
            {
                Debug.LogWarning("Unable to acces null cargo reference.");
                return;
            }
            //stop checks
            if (inv[cinvtype][cinv].type == 0 || inv[cinvtype][cinv].size == 0) { return; }
            // If the currently equipped belt slot is being moved while zoomed, zoom is toggled off
            // first.
            if (cinvtype == 1 && beltselect == cinv && astatezoom) { animator("togglezoom"); }
            //stop work around
            int[] fromTo = new int[0];
            // Targets never include the source section. When inv[4] exists it comes first, so the
            // stack goes there before the player's own sections.
            if (inv[3] != null) //3 backpack
            {
                if (cinvtype == 1)
                { //belt
                    fromTo = inv[4] == null ? new[] { 2, 3 } : new[] { 4, 2, 3 }; //storage, backpack
                }
                else if (cinvtype == 2)
                { //backpack
                    fromTo = inv[4] == null ? new[] { 1, 3 } : new[] { 4, 1, 3 }; //storage, backpack
                }
                else if (cinvtype == 3)
                { //storage
                    fromTo = inv[4] == null ? new[] { 2, 1 } : new[] { 4, 2, 1 }; //storage, backpack
                }
                else if (cinvtype == 4)
                { //storage
                    fromTo = new[] { 2, 1, 3 }; //storage, backpack
                }
            }
            else
            {
                if (cinvtype == 1) //from belt
                {
                    fromTo = inv[4] == null ? new[] { 2 } : new[] { 4, 2 }; //storage, backpack
                }
                else if (cinvtype == 2) //from backpack
                {
                    fromTo = inv[4] == null ? new[] { 1 } : new[] { 4, 1 }; //storage, backpack
                }
                else if (cinvtype == 3) //from storage
                {
                    fromTo = inv[4] == null ? new[] { 2, 1 } : new[] { 4, 2, 1 }; //storage, backpack
                }
                else if (cinvtype == 4) //from cargo
                {
                    fromTo = new[] { 2, 1 }; //storage, backpack
                }
            }
            // The whole stack is lifted into a temporary Item, which leaves the source slot empty.
            // Whatever cannot be placed goes back to that same slot afterwards.
            Item toAdd = new Item();
            itemstack(inv[cinvtype][cinv], toAdd);
            // oldCount is the full size that was lifted. It is compared later with what ends up
            // back in the source slot.
            int oldCount = toAdd.size;
            // Matching stacks are filled before empty slots, as in the bulk branches. These loops
            // keep running after toAdd is empty, but itemstack returns 0 once toAdd.type is 0.
            for (int a = 0; a < fromTo.Length; a++) //add full stacks first
            {
                for (int i = 1; i < inv[fromTo[a]].Length; i++)//fadds full stacks first, if present
                {
                    if (inv[fromTo[a]][i].type == toAdd.type)
                    {
                        int itemsmoved = itemstack(toAdd, inv[fromTo[a]][i]);
                        // When the source is inv[4], items leaving it count as positive. When a
                        // target is inv[4], items entering it count as negative.
                        if (cinvtype == 4)
                        { canvctrl.additem(inv[fromTo[a]][i].type, itemsmoved); } //add to inv ui
                                                                                       //take from storage if we are adding to it
                        else if (fromTo[a] == 4)
                        { canvctrl.additem(inv[fromTo[a]][i].type, -itemsmoved); }

                    }
                }
            }
            for (int a = 0; a < fromTo.Length; a++) //next empty slots
            {
                for (int i = 1; i < inv[fromTo[a]].Length; i++)//adds only in empty slots
                {
                    if (inv[fromTo[a]][i].type == 0)
                    {
                        int itemsmoved = itemstack(toAdd, inv[fromTo[a]][i]);
                        if (cinvtype == 4)
                        { canvctrl.additem(inv[fromTo[a]][i].type, itemsmoved); } //add to inv ui
                        else if (fromTo[a] == 4)
                        { canvctrl.additem(inv[fromTo[a]][i].type, -itemsmoved); }
                    }
                }
            }
            // The leftover returns to the now-empty source slot.
            if (toAdd.type > 0) { itemstack(toAdd, inv[cinvtype][cinv]); }
            // If the whole stack came back, the sizes match and nothing is refreshed or played. If
            // everything moved, the slot is 0, which differs from oldCount.
            if (inv[cinvtype][cinv].size != oldCount)
            {
                countitems();
                canvctrl.updateinventory();
                networkcomands("updinv");
                // Cargo state is only sent while interact.activeinv is set.
                if (interact.activeinv) { networkcomands("updcargo"); }
                updateequippeditem(false, true);
                gamectrl.audiomanager("select");
            }

        }
        // Moves every stack of the clicked item's type, not just the clicked one.
        if (type == "sendstacktype")
        {
            if (cinvtype < 1 || cinvtype > 4)
            {
                Debug.LogWarning("Invalid cinvtype/cinv:" + cinvtype.ToString() + "/" + cinv.ToString());
                return;
            }
            if (cinvtype == 4 && inv[4] == null)
            {
                Debug.LogWarning("Unable to acces null cargo reference.");
                return;
            }
            //stop checks
            if (inv[cinvtype][cinv].type == 0 || inv[cinvtype][cinv].size == 0) { return; }
            // The type is saved now because the moves below can clear the clicked slot.
            int itemtype = inv[cinvtype][cinv].type;
            int[] fromTo = new int[0];
            int itemsmoved = 0;
            // Without inv[4], all stacks of the type in the source section are moved into the
            // listed other sections. No additem calls are made, because inv[4] is not involved.
            if (inv[4] == null)
            {
                //work around for the add same type
                if (cinvtype == 1)
                { //belt
                    fromTo = inv[3] == null ? new[] { 2 } : new[] { 2, 3 }; //backpack, storage
                }
                else if (cinvtype == 2)
                { //backpack
                    fromTo = inv[3] == null ? new[] { 1 } : new[] { 1, 3 }; //backpack, storage
                }
                else if (cinvtype == 3)
                { //storage
                    fromTo = new[] { 2, 1 }; //backpack, belt
                }
                // This loop includes the clicked slot itself, so it moves along with every other
                // matching stack in the section.
                for (int a = 1; a < inv[cinvtype].Length; a++) //OTHER STACKS OF THIS ITEM, START_1 TO SKIP EQUIPPED BELT
                {
                    if (inv[cinvtype][a].type == itemtype)
                    {
                        for (int c = 0; c < fromTo.Length; c++) // BACKPACK, BELT
                        {
                            for (int i = 1; i < inv[fromTo[c]].Length && inv[cinvtype][a].type > 0; i++) // ALL THE INV SLOTS TO ADD
                            {
                                if (inv[fromTo[c]][i].type == inv[cinvtype][a].type)
                                {
                                    itemsmoved += itemstack(inv[cinvtype][a], inv[fromTo[c]][i]);
                                }
                            }
                        }
                        for (int c = 0; c < fromTo.Length; c++) // BACKPACK, BELT
                        {
                            for (int i = 1; i < inv[fromTo[c]].Length && inv[cinvtype][a].type > 0; i++) // ALL THE INV SLOTS TO ADD
                            {
                                if (inv[fromTo[c]][i].type == 0)
                                {
                                    itemsmoved += itemstack(inv[cinvtype][a], inv[fromTo[c]][i]);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                //default
                fromTo = inv[3] == null ? new[] { 2, 1 } : new[] { 2, 1, 3 }; //storage, backpack
                // With inv[4] present, a click in inv[4] pulls every stack of that type from
                // inv[4] into the player's sections. A click in any player section pushes every
                // stack of that type from all player sections into inv[4].
                if (cinvtype == 4) //cargo
                {
                    for (int i = 1; i < inv[4].Length; i++)
                    {
                        // Each matching inv[4] stack goes first onto matching stacks and then into
                        // empty slots, across all player sections.
                        if (inv[4][i].type == itemtype) //other full stacks
                        {
                            for (int c = 0; c < fromTo.Length; c++)
                            {
                                for (int t = 1; t < inv[fromTo[c]].Length && inv[4][i].type > 0; t++) //full stacks of cargo all inv
                                {
                                    if (inv[fromTo[c]][t].type == inv[4][i].type)
                                    {
                                        int smoved = itemstack(inv[4][i], inv[fromTo[c]][t]);
                                        itemsmoved += smoved;
                                        canvctrl.additem(itemtype, smoved);
                                    }
                                }
                            }
                            for (int c = 0; c < fromTo.Length; c++)
                            {
                                for (int t = 1; t < inv[fromTo[c]].Length && inv[4][i].type > 0; t++) //empty slots of cargo all inv
                                {
                                    if (inv[fromTo[c]][t].type == 0)
                                    {
                                        int smoved = itemstack(inv[4][i], inv[fromTo[c]][t]);
                                        itemsmoved += smoved;
                                        canvctrl.additem(itemtype, smoved);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The clicked section does not matter in this branch. All of inv[2], inv[1]
                    // and inv[3] if present are scanned for the type.
                    for (int c = 0; c < fromTo.Length; c++) //skip belt?
                    {
                        for (int i = 1; i < inv[fromTo[c]].Length; i++) //start at 1 to skip belt
                        {
                            if (inv[fromTo[c]][i].type == itemtype) //other full stacks
                            {
                                for (int t = 1; t < inv[4].Length && inv[fromTo[c]][i].type > 0; t++) //otyher belt
                                {
                                    if (inv[4][t].type == inv[fromTo[c]][i].type)
                                    {
                                        int smoved = itemstack(inv[fromTo[c]][i], inv[4][t]);
                                        itemsmoved += smoved;
                                        canvctrl.additem(itemtype, -smoved);
                                    }
                                }
                                for (int t = 1; t < inv[4].Length && inv[fromTo[c]][i].type > 0; t++) //otyher belt
                                {
                                    if (inv[4][t].type == 0)
                                    {
                                        int smoved = itemstack(inv[fromTo[c]][i], inv[4][t]);
                                        itemsmoved += smoved;
                                        canvctrl.additem(itemtype, -smoved);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            //end of checks
            if (itemsmoved > 0)
            {
                // Unlike sendstack, cargo state is sent whenever inv[4] exists.
                countitems();
                canvctrl.updateinventory();
                networkcomands("updinv");
                if (inv[4] != null) { networkcomands("updcargo"); }
                updateequippeditem(false, true);
                gamectrl.audiomanager("select");
            }
            else
            {
                gamectrl.audiomanager("unable");
            }
        }
        // Drops what is being dragged into the world.
        if (type == "dragdrop")
        {
            // With aim held one item is dropped, otherwise the whole dragged stack.
            int dropNumber = key.aim ? 1 : dragitem.size;

            // The item name comes from datactrl.itemiddata by type, and "(s)" is added when more
            // than one item is dropped.
            popuptext("<color=yellow>Dropped</color> " + dropNumber.ToString() + " " + datactrl.itemiddata[dragitem.type].name + (dropNumber > 1 ? "(s)" : "") + ".");
            Item dropit = new Item();
            // The amount overload caps the move at the dragged size, so the fresh Item gets
            // exactly dropNumber items, which are then passed to dropitem.
            itemstack(dragitem, dropit, dropNumber);
            dropitem(dropit);
            // The drag display is redrawn with whatever is still held. For example, dropping one
            // from a dragged stack of 5 leaves 4 in the hand.
            canvctrl.updatedrag(dragitem.type, dragitem.size);
            // Dragging only ends once the held stack is used up.
            if (dragitem.size < 1)
            {
                isdragging = false;
            }
            gamectrl.audiomanager("select");
            // The input flags used by this action are cleared here.
            key.usedown = false;
            key.use = false;
            key.aim = false;
            countitems();
            canvctrl.updateinventory();
            networkcomands("updinv");
        }
        if (type == "dragdelete")
        {
            // Only the host may delete. Other players get a message and nothing changes.
            if (!netctrl.isserver) { popuptext("Only host can delete items."); return; }
            int deleteNumber = key.aim ? 1 : dragitem.size;
            popuptext("<color=red>Destroyed</color> " + deleteNumber.ToString() + " " + datactrl.itemiddata[dragitem.type].name + (deleteNumber > 1 ? "(s)" : "") + ".");
            // The tally is reduced before the items are removed from dragitem.
            canvctrl.additem(dragitem.type, -deleteNumber);
            // The deleted items are moved into a new Item that is not kept anywhere, so they are
            // gone.
            itemstack(dragitem, new Item(), deleteNumber);
            canvctrl.updatedrag(dragitem.type, dragitem.size);
            if (dragitem.type < 1)
            {
                isdragging = false;
            }
            gamectrl.audiomanager("select");
            key.usedown = false;
            key.use = false;
            key.aim = false;
            countitems();
            canvctrl.updateinventory();
            networkcomands("updinv");
        }
        if (type == "dragstartone" || type == "dragstarthalf" || type == "dragstart")
        {

            // Because && binds tighter than ||, the last check rejects only the case of source
            // inv[4] with inv[4] null. A drag also cannot start while dragitem already holds
            // something.
            if (cinvtype < 1 || cinvtype > 4 || dragitem.type != 0 || cinvtype == 4 && inv[4] == null)
            {
                return;
            }

            if (inv[cinvtype][cinv].type == 0)
            {
                return; //guard against empty slots
            }
            if (cinvtype == 1 && beltselect == cinv && astatezoom) { animator("togglezoom"); }
            // The command string maps to an itemstack mode: "one" lifts one item, "half" lifts
            // half rounded up (7 gives 4), and an empty mode lifts the whole stack.
            itemstack(inv[cinvtype][cinv], dragitem, type == "dragstartone" ? "one" : type == "dragstarthalf" ? "half" : "");
            canvctrl.updatedrag(dragitem.type, dragitem.size);
            isdragging = true;
            // The origin slot is recorded so dragend can try to put leftovers back where they came
            // from.
            dragcinv = cinv;
            dragcinvtype = cinvtype;
            if (dragcinvtype == 4) //excesive cargo inv
            {
                // Items lifted out of inv[4] count as positive in the tally, just as moves out of
                // inv[4] do in the other branches.
                canvctrl.additem(dragitem.type, dragitem.size); //to avoid taking from server
            }
            countitems();
            canvctrl.updateinventory();
            // Lifting from the belt refreshes the equipped item without the second flag the other
            // branches pass.
            if (cinvtype == 1) //avoid belt not active after editing sometimes
            {
                updateequippeditem(false, false);
            }
        }
        // Places the dragged item into the hovered slot. The three command strings map to the same
        // itemstack modes as the dragstart branch.
        if (type == "drageditputone" || type == "drageditputhalh" || type == "drageditput") //cinv is belt, backpack or storage
        {
            // Requires an active drag and a valid slot. Slot 0 is refused because cinv must be at
            // least 1.
            if (!isdragging || cinvtype < 1 || cinvtype > 4 || cinv < 1) { return; }//dragging is null
            if (cinvtype == 4 && inv[4] == null) { return; }
            // If the target holds a different item, the hand and the slot swap contents, and the
            // drag continues with the old slot contents.
            if (inv[cinvtype][cinv].type != dragitem.type && inv[cinvtype][cinv].type != 0) //slot has diferent item
            {
                isdragging = true;
                if (cinvtype == 4) //if going in excessive storage
                {
                    // When inv[4] is the target of a swap, the dragged stack leaves the tally and
                    // the stack taken out of inv[4] enters it.
                    canvctrl.additem(dragitem.type, -dragitem.size);
                    canvctrl.additem(inv[cinvtype][cinv].type, inv[cinvtype][cinv].size);
                }
                swap(dragitem, inv[cinvtype][cinv]);
            }
            else
            {
                // Otherwise the item is stacked onto an empty or same-type slot. Only the amount
                // actually placed counts, for example 3 when the slot has room for 3 of 10.
                int added = itemstack(dragitem, inv[cinvtype][cinv], type == "drageditputone" ? "one" : type == "drageditputhalh" ? "half" : "");
                if (cinvtype == 4)  //if going in excessive storage
                {
                    canvctrl.additem(inv[cinvtype][cinv].type, -added);
                }
            }

            key.usedown = false;
            key.use = false;
            key.aim = false;
            // The drag continues only while something is still held.
            isdragging = dragitem.type > 0;
            if (dragitem.type == 0)
            {
                clearitem(dragitem);
            }
            canvctrl.updatedrag(dragitem.type, dragitem.size);
            countitems();
            canvctrl.updateinventory();
            networkcomands("updinv");
            if (interact.activeinv)
            {
                networkcomands("updcargo");
            }
            if (cinvtype == 1)
            {
                updateequippeditem(false, true);
            }
        }
        // Ends a drag by returning what is held: first to the origin slot, then to matching
        // stacks, then to empty slots. Anything left is dropped into the world.
        if (type == "dragend")
        {
            int[] fromTo = inv[3] == null ? new[] { 2, 1 } : new[] { 2, 1, 3 };
            //first check if dragging we know the reference, if so go back
            if (dragcinvtype > 0 && dragcinv > 0)
            {
                // The origin is used only if it is empty or still holds the same type.
                if (inv[dragcinvtype][dragcinv].type == 0 || inv[dragcinvtype][dragcinv].type == dragitem.type)
                {
                    int added = itemstack(dragitem, inv[dragcinvtype][dragcinv]);
                    if (dragcinvtype == 4)
                    {
                        canvctrl.additem(inv[dragcinvtype][dragcinv].type, -added);
                    }
                }
            }
            // Matching stacks come first, in section order inv[2], inv[1], inv[3].
            for (int a = 0; a < fromTo.Length; a++)
            {
                for (int i = 1; i < inv[fromTo[a]].Length && dragitem.type > 0; i++)
                {
                    if (inv[fromTo[a]][i].type == dragitem.type)
                    {
                        int added = itemstack(dragitem, inv[fromTo[a]][i]);
                        // Index a == 2 is inv[3], which is only reached when inv[3] exists and
                        // fromTo has three entries.
                        if (a == 2 && added != 0) //3,2 is storage so add a check
                        {
                            canvctrl.additem(inv[fromTo[a]][i].type, -added);
                        }
                    }
                }
            }
            for (int a = 0; a < fromTo.Length; a++)
            {
                for (int i = 1; i < inv[fromTo[a]].Length && dragitem.type > 0; i++)
                {
                    if (inv[fromTo[a]][i].type == 0)
                    {
                        int added = itemstack(dragitem, inv[fromTo[a]][i]);
                        if (a == 2 && added != 0) //3,2 is storage so add a check
                        {
                            canvctrl.additem(inv[fromTo[a]][i].type, -added);
                        }
                    }
                }
            }
            isdragging = false;
            // Whatever found no room is dropped into the world, and a message is shown.
            if (dragitem.type > 0)
            {
                dropitem(dragitem);
                popuptext("Inventory full, dropped a item.");
            }
            // The hand is cleared whether or not anything was dropped.
            clearitem(dragitem);
            canvctrl.updatedrag(dragitem.type, dragitem.size);
            countitems();
            canvctrl.updateinventory();
            networkcomands("updinv");
            if (interact.activeinv)
            {
                networkcomands("updcargo");
            }
            if (cinvtype == 1)
            {
                updateequippeditem(false, true);
            }
        }
        // Deletes the whole stack under the cursor. Only the host may do this.
        if (type == "hoverdelete")
        {
            if (!netctrl.isserver) { popuptext("Only host can delete items."); return; }
            if (cinvtype < 1 || cinvtype > 4)
            { //skip suitinv
                return;
            }
            if (cinvtype == 4 && inv[4] == null)
            {
                Debug.LogWarning("Unable to acces null cargo reference.");
                return;
            }
            if (inv[cinvtype][cinv].type == 0 || inv[cinvtype][cinv].size == 0) { return; }
            // The tally is reduced by the full stack size before the slot is cleared.
            canvctrl.additem(inv[cinvtype][cinv].type, -inv[cinvtype][cinv].size); //delete items from ui
            //get data
            Data_Item itemdata = datactrl.itemiddata[inv[cinvtype][cinv].type];
            //return ammo to inv
            if (itemdata.type == "weapon")
            {
                // For weapons, the slot's other value, which itemstack tracks as ammo or
                // durability, is handed back as that many of the weapon's ammo item.
                giveitem(itemdata.weapon.ammo, inv[cinvtype][cinv].other, false, false);
            }
            //delete the item
            itemstack(inv[cinvtype][cinv], new Item());
            countitems();
            canvctrl.updateinventory();
            networkcomands("updinv");
            gamectrl.audiomanager("select");
            if (interact.activeinv)
            {
                networkcomands("updcargo");
            }
            if (cinvtype == 1)
            {
                updateequippeditem(false, true);
            }
        }
        // A command such as "swap3" swaps belt slot 3 with the current cinvtype/cinv slot.
        if (type.StartsWith("swap"))
        {
            // Only the last character is parsed, so "swap12" uses 2. The value is clamped to the
            // belt range, so "swap9" on a 4-slot belt uses 3.
            int swapslot = Mathf.Clamp(int.Parse(type.Substring(type.Length - 1)), 0, inv[1].Length - 1);
            if (astatezoom) { animator("togglezoom"); }
            swap(inv[1][swapslot], inv[cinvtype][cinv]);
            updateequippeditem(false, true);
            countitems();
            canvctrl.updateinventory();
            networkcomands("updinv");
        }
    }

    /// <summary>
    /// Stores the dragged item on the ship the player is docked at.
    /// </summary>
    private void inventoryupdate_storedrag() //constion cinv==-1
    {
        // Only acts when cinvtype is -9.
        if (cinvtype != -9) { return; }
        // Nothing happens if no docked ship is registered under dockedidship, or if the ship
        // belongs to another faction.
        if (dockedidship < 0 || !gamectrl.ships.ContainsKey(dockedidship)) { return; } //abandoned ship
        SHIP_Control shctrl = gamectrl.ships[dockedidship];
        if (shctrl.shipfaction != playerfaction) { return; }
        // canstoreitems returns how many of the requested count (1 with aim, otherwise the whole
        // drag) the ship can accept. Zero or less only shows a message.
        int freespace = shctrl.canstoreitems(dragitem.type, key.aim ? 1 : dragitem.size, false, false);
        if (freespace < 1) { popuptext("<color=orange>Ship inventory full!</color>"); return; }
        // The accepted amount is moved into a one-element array, because storeitems takes an
        // array.
        Item[] tostore = new Item[] { new Item() }; //store it here temporarily
        itemstack(dragitem, tostore[0], freespace);
        // If the hand is now empty, drag state and input flags are reset. Otherwise only the drag
        // display shrinks.
        if (dragitem.type == 0 || dragitem.size == 0)
        {
            canvctrl.updatedrag(0, 0);
            clearitem(dragitem);
            key.usedown = false;
            key.use = false;
            key.aim = false;
            isdragging = false;
        }
        else
        {
            canvctrl.updatedrag(dragitem.type, dragitem.size);
        }
        storeitems(tostore);
        gamectrl.audiomanager("select");
    }

    /// <summary>
    /// The requested index is clamped to the belt range, so 7 on a 3-slot belt becomes 2. Selecting
    /// the slot that is already selected does nothing.
    /// </summary>
    public void setbeltselect(int newvalue)
    { //player, but called from gun/beltselect
        if (Mathf.Clamp(newvalue, 0, inv[1].Length - 1) == beltselect) { return; }
        beltselect = Mathf.Clamp(newvalue, 0, inv[1].Length - 1);
        if (astatezoom) { animator("togglezoom"); }
        // selectlastraw is reset so the next equip starts fresh.
        selectlastraw = null;
        canvctrl.updatebeltselect(); //update UI
        updateequippeditem(false, true);
    }

    /// <summary>
    /// Moves as much of a as fits onto b. The return value is the number of items moved.
    /// </summary>
    public int itemstack(Item a, Item b) //a to b
    {
        return itemstack(a, b, "");
    }

    /// <summary>
    /// Moves items from a onto b in mode "" (all that fit), "one", or "half" (half of a rounded
    /// up). Returns the count moved and clears a if it ends empty.
    /// </summary>
    public int itemstack(Item a, Item b, string type) //a stacked on b 
    {
        int slotstacksize = -1;
        // The stack limit comes from the item data. If a is empty or its type is unknown, the
        // limit stays -1 and the move is refused.
        if (a.type > 0 && datactrl.itemiddata.ContainsKey(a.type)) { slotstacksize = datactrl.itemiddata[a.type].stack; }
        // Returns 0 when b holds a different type, a is empty, b is already at or over the limit,
        // or the type is unknown.
        if (b.type != a.type && b.type != 0 || a.type == 0 || b.type != 0 && b.size >= slotstacksize || slotstacksize == -1)
        {
            return 0;
        }
        b.type = a.type;
        int stackSpace = 0;
        if (type == "")
        {
            // Example with limit 10, b.size 7 and a.size 5: mode "" moves min(3, 5) = 3, mode
            // "one" moves 1, and mode "half" moves min(3, 3) = 3.
            stackSpace = Mathf.Min(slotstacksize - b.size, a.size);
        }
        else if (type == "one")
        {
            stackSpace = Mathf.Min(slotstacksize - b.size, 1);
        }
        else if (type == "half")
        {
            stackSpace = Mathf.Min(slotstacksize - b.size, Mathf.CeilToInt((float)a.size / 2f));
        }
        if (stackSpace == 0) { return 0; }
        // per is the fraction of a being moved. With 3 of 5 moved and a.other 50, ceil(30) = 30
        // goes to b and 20 stays with a.
        float per = (float)stackSpace / (float)a.size;
        b.other += Mathf.CeilToInt((float)a.other * per); //other on the slot keeps track of ammo or dura
        a.other -= Mathf.CeilToInt((float)a.other * per);
        // b.param becomes the size-weighted average of both stacks' param values. For example,
        // b.param 1 at 7 items plus a.param 0.5 at 3 items gives 8.5 / 10.
        b.param = (b.param * b.size + a.param * stackSpace) / (stackSpace + b.size);  //param on the slot keeps track of charge of items
        // b takes a's time value.
        b.time = a.time;
        a.size -= stackSpace;
        b.size += stackSpace;
        // A source that empties is cleared through clearitem, which is why callers test type > 0
        // to see whether anything is left.
        if (a.size <= 0) { clearitem(a); }
        return stackSpace;
    }

    /// <summary>
    /// Same refusal rules and proportional other/param split as the mode overload, but capped by an
    /// explicit amount. Unlike that overload, it leaves b.time unchanged.
    /// </summary>
    public int itemstack(Item a, Item b, int amount) //a to be, max amount
    {
        // A zero or negative amount moves nothing.
        if (amount <= 0) { return 0; }
        int slotstacksize = -1;
        if (a.type > 0 && datactrl.itemiddata.ContainsKey(a.type)) { slotstacksize = datactrl.itemiddata[a.type].stack; }
        if (b.type != a.type && b.type != 0 || a.type == 0 || b.type != 0 && b.size >= slotstacksize || slotstacksize == -1)
        {
            return 0;
        }
        b.type = a.type;
        // Example with amount 8, a.size 5, b.size 7 and limit 10: the amount is first cut to 5
        // (all of a), then to 3 (room left in b).
        if (amount > a.size)
        {
            amount = a.size;
        }
        if (b.size + amount > slotstacksize)
        {
            amount = slotstacksize - b.size;
        }
        float per = (float)amount / (float)a.size;
        b.other += Mathf.CeilToInt((float)a.other * per); //other on the slot keeps track of ammo or dura
        a.other -= Mathf.CeilToInt((float)a.other * per);
        b.param = (b.param * b.size + a.param * amount) / (amount + b.size);  //param on the slot keeps track of charge of items
        a.size -= amount;
        b.size += amount;
        if (a.size <= 0) { clearitem(a); }
        return amount;
    }

    /// <summary>
    /// Tidies one section in four passes: split oversized stacks, merge partial stacks toward the
    /// front, order by type, then order by size within each type.
    /// </summary>
    public void sort(int type)
    {
        // Sorting inv[4] needs it to exist.
        if (type == 4 && inv[4] == null)
        {
            Debug.Log("Can't sort null cargo inventory.");
            return;
        }
        for (int i = 1; i < inv[type].Length; i++) //stack first and split
        {
            if (inv[type][i].type > 0)
            {
                // castsize is the type's stack limit. A stack above it gets split.
                int castsize = datactrl.itemiddata[inv[type][i].type].stack;
                if (inv[type][i].size > castsize)
                { //split into two small stacks
                    // The excess is spread into empty or same-type slots until the stack is within
                    // the limit. Pairing a slot with itself moves nothing, because it is already
                    // full.
                    for (int a = 1; a < inv[type].Length && inv[type][i].size > castsize; a++)
                    {
                        if (inv[type][a].type == 0 || inv[type][i].type == inv[type][a].type)
                        {
                            itemstack(inv[type][i], inv[type][a]);
                        }
                    }
                }
            }
        }
        // Walking from the back, each stack is merged into earlier stacks of the same type that
        // still have room, so partial stacks collect toward the front.
        for (int i = inv[type].Length - 1; i >= 0; i--) //stack first and split
        {
            for (int a = 1; a < i; a++)
            {
                if (inv[type][i].type == inv[type][a].type && inv[type][a].size < datactrl.itemiddata[inv[type][a].type].stack && inv[type][i].type > 0)
                {
                    itemstack(inv[type][i], inv[type][a]);
                }
            }
        }
        // Selection sort by ascending type id, with empty slots treated as largest so they end up
        // at the back.
        for (int j = 1; j < inv[type].Length; j++) //sorts type first
        {
            //select minimum item
            int minI = 10000; //go high number but not that high
            int minS = 0;
            if (inv[type][j].type != 0) { minI = inv[type][j].type; }
            for (int a = j + 1; a < inv[type].Length; a++)
            {
                if (inv[type][a].type < minI && inv[type][a].type != 0)
                {
                    minI = inv[type][a].type;
                    minS = a;
                }
            }
            if (minS != 0)
            {
                swap(inv[type][j], inv[type][minS]);
            }
        }
        // Within each run of one type, the largest stacks are moved to the front. For example,
        // sizes 3, 10, 7 become 10, 7, 3.
        for (int j = 1; j < inv[type].Length; j++) //sorts size next
        {
            //select minimum item
            int minI = inv[type][j].size;
            int minS = 0;
            for (int a = j + 1; a < inv[type].Length; a++)
            {
                // The scan stops at the first slot of a different type, so only the current run is
                // compared.
                if (inv[type][a].type != inv[type][j].type) { break; }
                if (inv[type][a].size > minI)
                {
                    minS = a; minI = inv[type][a].size;
                }
            }
            if (minS != 0)
            {
                swap(inv[type][j], inv[type][minS]);
            }
        }
        // The sorted section is recounted, redrawn and sent over the network.
        countitems(); canvctrl.updateinventory(); networkcomands("updinv");
    }

    /// <summary>
    /// Removes the worn suit and gives it back as a suitmk1 item.
    /// </summary>
    public void destroysuit(bool popupandaudio)
    {
        setsuit(false, false);
        if (popupandaudio) { gamectrl.audiomanager("build"); }
        if (popupandaudio) { popuptext("Suit removed, rebuild at suitdock."); }
        selectlastraw = null;
        keyupdate("stopgui");
        // The current oxygen is stored as the item's other value before it is reset to 0, so this
        // order matters.
        giveitem("suitmk1", 1, (int)playersuitoxygen, true, false);
        playersuitoxygen = 0;
        countitems();
        canvctrl.updateinventory();
        updateequippeditem(false, false);
    }

    /// <summary>
    /// Coroutine that blocks the player for time seconds. If a block is already running, the call
    /// ends at once without waiting.
    /// </summary>
    public IEnumerator blockplayer(float time, bool useimage = false)
    {
        if (!playerblock)
        {
            playerblock = true;
            float initime = 0;
            if (!useimage)
            {
                yield return new WaitForSeconds(time);
            }
            else
            {
                // With the image, fill rises with elapsed time over time, for example 0.25 after
                // 0.5 s of a 2 s block, and resets to 0 when the block ends.
                refs.ui.guiplayerblock.fillAmount = 1; //use filled
                WaitForEndOfFrame wait = new WaitForEndOfFrame();
                while (initime < time)
                {
                    initime += Time.deltaTime;
                    refs.ui.guiplayerblock.fillAmount = initime / time;
                    yield return wait;
                }
                refs.ui.guiplayerblock.fillAmount = 0;
            }
            playerblock = false;
        }
    }

    /// <summary>
    /// Sets playerblockfire for time seconds. A call made while the flag is already set does
    /// nothing.
    /// </summary>
    private IEnumerator blockplayerfire(float time) //ANTI CHEAT for weaponpickup
    {
        if (!playerblockfire)
        {
            playerblockfire = true;
            yield return new WaitForSeconds(time); //0.7, must be long enough to allow for picking up the gun
            playerblockfire = false;
        }
    }

    /// <summary>
    /// Looks up the item's index by name and returns the itemcount entry at that index. Unknown
    /// names log a warning and return 0.
    /// </summary>
    public int getitemcount(string itemname)
    {
        if (!datactrl.itemdata.ContainsKey(itemname)) { Debug.LogWarning("Item " + itemname + " does not exist."); return 0; }
        return itemcount[datactrl.itemdata[itemname].index];
    }

    /// <summary>
    /// Resolves the name to its index and forwards to the index overload of removeitem. Unknown
    /// names log a warning and remove nothing.
    /// </summary>
    public void removeitem(string itemname, int itemsize, bool tryhandfirst)
    {
        if (!datactrl.itemdata.ContainsKey(itemname)) { Debug.LogWarning("Item " + itemname + " does not exist."); return; }
        removeitem(datactrl.itemdata[itemname].index, itemsize, tryhandfirst);
    }
}
