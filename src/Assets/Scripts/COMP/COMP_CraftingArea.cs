/*
 * Keeps a list of crafter names whose blocks sit on the floor around a box-shaped area, and gives
 * that list to the player when their head is inside the box. init caches the area's BoxCollider
 * bounds and subscribes to the ship's block built and destroyed events. Each relevant event
 * rebuilds availablecrafters from the ship's blocks of each crafter type. cmd answers the
 * inside-area query, and onDestroy removes the event handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class COMP_CraftingArea : IComp
{
    private DATA_Control datactrl;
    private SHIP_Control shipctrl;
    private PLAYER_Control plctr;
    private Transform plhead;
    private List<int> crafterids;
    private List<string> crafternames;
    public int BLOCKID { get; private set; }
    public int BLOCKTYPE { get; private set; }
    private Transform transf;
    public List<String> availablecrafters = new List<string>();
    private Vector3 center;
    private Vector3 size;
    public void init(GameObject _gameObject,SHIP_Control _shipctrl, int index, int blocktype)
    {
        BLOCKTYPE = blocktype;
        BLOCKID = index;
        shipctrl = _shipctrl;
        datactrl = _shipctrl.getDatactrl();
        transf = _gameObject.transform;
        plctr = _shipctrl.getPlctrl();
        plhead = _shipctrl.getRefs().pl.head;
        crafterids = datactrl.crafterblocks;
        crafternames = datactrl.crafterblocksnames;
        BoxCollider box = _gameObject.GetComponent<BoxCollider>();
        center = box.center;
        size = box.size;
        shipctrl.onBlockBuilt += onblockbuiltdestroyed;
        shipctrl.onBlockDestroyed += onblockbuiltdestroyed;
        // When shipwasloaded2 is set, passing -1 forces one full rebuild.
        if (shipctrl.shipwasloaded2)
        {
            onblockbuiltdestroyed(-1);
        }
    }
    private void onblockbuiltdestroyed(int blocktype)
    {
        // -1 rebuilds unconditionally; any other type rebuilds only if it is listed in crafterids.
        if (blocktype > -1)
        {
            bool found = false;
            for (int i = 0; i < crafterids.Count; i++)
            {
                if (crafterids[i]==blocktype)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
                return;
        }
        // A new list is assigned rather than cleared, so a list already given to the player keeps
        // its old contents.
        availablecrafters = new List<string>();
        for (int i = 0; i < crafterids.Count; i++)
        {

            foreach (int index in shipctrl.blocksbytype[crafterids[i]].Values)
            {
                Vector3 localpos = transf.InverseTransformPoint(shipctrl.cubes[index].cube.transform.position);
                Vector3 newvec = localpos - center;
                // Horizontal test allows one unit beyond the box, e.g. size.x 4 gives |dx| < 3;
                // height uses localpos, not newvec, so the block must be within 0.2 of the area's
                // origin plane.
                if (Mathf.Abs(newvec.x) < size.x / 2 + 1 && Mathf.Abs(newvec.z) < size.z / 2 + 1 && Mathf.Abs(localpos.y) < 0.2f)
                {
                    availablecrafters.Add(crafternames[i]);
                    // Stops after the first match, so each crafter name is added at most once.
                    break;
                }
            }
        }
    }
    
    public bool cmd(CMD cmd, int btn, int data2, bool request)
    {
        if (cmd == CMD.AMIINSIDESETCRAFTERS)
        {
            Vector3 localpos = transf.InverseTransformPoint(plhead.position);
            Vector3 newvec = localpos - center;
           
            // Unlike the crafter test, there is no margin: the head must be strictly inside the
            // footprint and between 0 and 1.5 above the origin.
            if (Mathf.Abs(newvec.x) < size.x/2 && Mathf.Abs(newvec.z) < size.z / 2 && localpos.y<1.5f && localpos.y>0f)
            {
                plctr.craftersinrange = availablecrafters;
                return true;
            }
            else
            {
                return false;
            }
        }
        return false;
    }

    public void pressButton(int id, int newstate, int playerid, bool request, bool bypass)
    {
        
    }
    public void onDestroy(bool dropitems)
    {
        shipctrl.onBlockBuilt -= onblockbuiltdestroyed;
        shipctrl.onBlockDestroyed -= onblockbuiltdestroyed;
    }
}
