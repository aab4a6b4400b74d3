/*
 * Two-state ship block, with state 0 or 1 kept in shipctrl.cubes, that plays an on or off
 * animation and sound when it switches. init reads the block's comma-separated animation and sound
 * lists (first entry for on, second for off) and replays the on effects when the saved state is
 * already 1. cmd resolves a toggle and forwards requests over the network. On the side that
 * applies the change, it plays the effects, stores the state and calls checkairtight.
 */
using System;
using UnityEngine;

public class COMP_AnimInteract : IComp
{
    public int BLOCKTYPE { get; private set; }
    public int BLOCKID { get; private set; }
    private SHIP_Control shipctrl;
    private GameObject gameObject;
    private Transform transf;
    private GAME_Control gamectrl;
    private NETWORK_Control netctrl;
    /// <summary>
    /// These stay null when the block lists no such entry, and open and close then skip that
    /// effect.
    /// </summary>
    private string animon;
    private string animoff;
    private string soundon;
    private string soundoff;

    public void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype)
    {
        this.BLOCKTYPE = blocktype;
        this.BLOCKID = index;
        this.shipctrl = _shipctrl;
        gamectrl = shipctrl.getGamectrl();
        netctrl = shipctrl.getNetctrl();
        gameObject = _gameObject;
        transf = gameObject.transform;
        Data_Block block = shipctrl.getDatactrl().blockiddata[BLOCKTYPE];
        if (block.animations != null && block.animations.Length > 0)
        {
            string[] anims = block.animations.Split(',');
            animon = anims[0];
            if (anims.Length > 1)
            {
                animoff = anims[1];
            }
        }
        if (block.sounds != null && block.sounds.Length > 0)
        {
            string[] sounds = block.sounds.Split(',');
            soundon = sounds[0];
            if (sounds.Length > 1)
            {
                soundoff = sounds[1];
            }
        }

        if (shipctrl.cubes[BLOCKID].state == 1)
        {
            open();
        }
    }

    public bool cmd(CMD cmd, int desiredstate, int playerid, bool request)
    {
        int currentstate = shipctrl.cubes[BLOCKID].state;

        // -1 means toggle: 1 - 0 gives 1 and 1 - 1 gives 0.
        if (desiredstate == -1)
        {
            desiredstate = 1 - currentstate;
        }

        // A local request is refused while this object is still animating. Otherwise it is
        // broadcast, and only the server goes on to apply it; a client returns false without
        // changing anything here.
        if (request)
        {
            if (gamectrl.hasanim(gameObject))
            {
                return false;
            }
            netctrl.sendtorest(new Msg_44_Compcmd() { shipid = shipctrl.shipid, compid = BLOCKID, cmd = cmd, data1 = desiredstate, data2 = playerid });
            if (!netctrl.isserver)
            {
                return false;
            }
        }
        // A request that would not change the state returns false and plays nothing.
        if (desiredstate == currentstate)
        {
            return false;
        }
        if (desiredstate == 1)
        {
            open();
        }
        else
        {
            close();
        }

        // The state is stored before checkairtight(true) is called, so that call runs with the new
        // value in cubes.
        shipctrl.cubes[BLOCKID].state = desiredstate;
        shipctrl.checkairtight(true);
        return true;
    }

    private void open()
    {
        if (animon != null)
        {
            gamectrl.addanimation(animon, gameObject, true);
        }

        if (soundon != null)
        {
            gamectrl.audiomanager3d(soundon, 4, transf, 4);
        }
    }

    private void close()
    {
        if (animoff != null)
        {
            gamectrl.addanimation(animoff, gameObject, true);
        }

        if (soundoff != null)
        {
            gamectrl.audiomanager3d(soundoff, 4, transf, 4);
        }
    }

    public void onDestroy(bool dropitems)
    {
   
    }

    public void pressButton(int id, int type, int state, bool request, bool bypass)
    {
       
    }
}
