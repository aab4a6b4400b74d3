/*
 * Runs a teleporter block on a ship. Once a second it lists up to nine nearby ships on a menu
 * fixed to the block, and a menu press moves the local player onto one of those ships or back onto
 * this block. init caches the controllers and the menu's labels and buttons and hooks eachsecond
 * to the ship's one-second timer, which onDestroy unhooks. pressButton checks motion, that the
 * target exists, and shields, moves the player, plays effects, then calls cmd with a point packed
 * into one int. cmd sends that on to other peers on request and draws one effect on the block and
 * one at the unpacked point.
 */
using System;
using UnityEngine;

public class COMP_Teleporter : IComp
{
    PLAYER_Control plctrl;
    SHIP_Control shipctrl;
    GAME_Control gamectrl;
    DATA_Control datactrl;    
    NETWORK_Control netctrl;

    Transform transf;


    /// <summary>
    /// Slot arrays share indices 1 to 9 and index 0 is never used; a shipids entry of -1 marks an
    /// empty slot.
    /// </summary>
    GameObject[] buttons = new GameObject[10];
    TextMesh[] texts = new TextMesh[10];

    int[] shipids = new int[10];

    GameObject particletemplate;


    public int BLOCKID {get; private set;}
    public int BLOCKTYPE {get; private set;}

    public void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype)
    {
        BLOCKTYPE = blocktype;  
        BLOCKID = index;
        shipctrl = _shipctrl;
        transf = _gameObject.transform;

        plctrl = shipctrl.getPlctrl();
        datactrl = shipctrl.getDatactrl();
        netctrl = shipctrl.getNetctrl();
        gamectrl = shipctrl.getGamectrl();

        particletemplate = shipctrl.getRefs().vfx.teleportvfx;

        Transform menuobj = transf.GetChild(0);

        // Menu children 1 to 9 are the labels and children 10 to 18 are the buttons, so label n
        // pairs with button n.
        for(int n=1; n<10; n++)
            texts[n] = menuobj.GetChild(n).gameObject.GetComponent<TextMesh>();

        for(int n=1; n<10; n++)
            buttons[n] = menuobj.GetChild(n+9).gameObject;

        for(int n=1; n<10; n++)
        {
            buttons[n].SetActive(false);
            texts[n].gameObject.SetActive(false);
            shipids[n] = -1;
        }

        shipctrl.Timer1s += eachsecond;
    }

    /// <summary>
    /// otherpos is a block-local point packed as (x+500)*1000000 + (y+500)*1000 + (z+500), as built
    /// in pressButton.
    /// </summary>
    public bool cmd(CMD cmd, int otherpos, int data2, bool request)
    {
        if(request)
        {
            // On a request the packed point goes to the other peers as a state sync. A client then
            // returns false without drawing effects, so only the server, or a call with request
            // false, reaches the effects below.
            if(netctrl.cansend)
                netctrl.sendtorest(new Msg_49_SyncCompState(){shipid = shipctrl.shipid, blockid = BLOCKID, state=otherpos});

            if(!netctrl.isserver)
                return false;    //Reply to request
        }

        //Teleport this ship
        GameObject particle = UnityEngine.Object.Instantiate(particletemplate, transf);
        particle.transform.localPosition = new Vector3(0.5f,0.5f,0.5f);
        particle.transform.localEulerAngles = new Vector3();
        UnityEngine.Object.Destroy(particle, 2);


        GameObject particle2 = UnityEngine.Object.Instantiate(particletemplate, transf);
        // Integer division unpacks each axis. For example, 502501497 gives 502-500=2,
        // 502501%1000-500=1 and 497-500=-3, i.e. local (2,1,-3). Each axis must lie within
        // -500..499 to survive the packing.
        particle2.transform.localPosition = new Vector3(otherpos/1000000-500,(otherpos/1000)%1000-500, otherpos%1000-500);
        particle2.transform.localEulerAngles = new Vector3();
        UnityEngine.Object.Destroy(particle2, 2);

        return true;
    }

    public void onDestroy(bool dropitems)
    {
        shipctrl.Timer1s -= eachsecond;
    }


    void eachsecond()
    {

        //Deactivate teleporter if not working;
        if(shipctrl.systemstats[7,53] == 0 || shipctrl.sensorrange < 10)
        {
            // Only slots holding an id above zero are hidden and reset here.
            for(int n=1; n<10; n++)
            {
                //Check if target changed
                if(shipids[n] > 0)
                {
                    buttons[n].SetActive(false);
                    texts[n].gameObject.SetActive(false);
                    shipids[n] = -1;
                }
            }
            return;
        }

        // nextid is the slot being filled, and ships are taken in dictionary enumeration order. A
        // slot's label is rewritten only when it holds a different ship, so an unchanged order
        // leaves the menu untouched.
        int nextid = 1;
        foreach(SHIP_Control target in gamectrl.ships.Values)
        {
            if((target.transf.transform.position-transf.position).magnitude < 300 && 
                shipids[nextid] != target.shipid && target.shipid != shipctrl.shipid )
            {
                // Names longer than 22 characters are cut to their first 21.
                texts[nextid].text = target.shipname.Length > 22 ? target.shipname.Substring(0, 21) : target.shipname;
                texts[nextid].gameObject.SetActive(true);
                buttons[nextid].SetActive(true);
                shipids[nextid] = target.shipid;
            }

            // The slot advances only when it now holds this ship and the ship is within 300 units.
            // Ships that are too far away, and the own ship, leave the slot free for the next
            // candidate.
            if(shipids[nextid] == target.shipid && (target.transf.transform.position-transf.position).magnitude < 300)
            {      
                nextid++;
                // At most nine ships are listed, matching slots 1 to 9.
                if(nextid>9)
                    break;
            }
        }

        // Slots after the last one filled are cleared, so ships that left range or vanished drop
        // off the menu.
        for(int n=nextid; n<10; n++)
        {
            //Check if target changed
            if(shipids[n] > -1)
            {
                texts[n].gameObject.SetActive(false);
                buttons[n].SetActive(false);
                shipids[n] = -1;
            }
        }
    }


    /// <summary>
    /// id 30 returns the player to this block's pad; ids 1 to 9 teleport to the ship in that menu
    /// slot.
    /// </summary>
    public void pressButton(int id, int type, int state, bool request, bool bypass)
    {

        if(id == 30)    //Return Teleport
        {
            Transform pt = plctrl.transf;
            Transform playerparent = pt.parent;


            GameObject particle2 = UnityEngine.Object.Instantiate(particletemplate, playerparent);
            particle2.transform.position = pt.position;
            particle2.transform.rotation = pt.rotation;
            UnityEngine.Object.Destroy(particle2, 2);

            // Parenting keeps the world pose, so localPosition is now read in this block's space.
            // Setting the local pose and restoring the parent then puts the player on the pad at
            // local (0.35,0,0.58), facing -90 degrees.
            pt.parent = transf;
            // This is read before the move, so it records the departure point for cmd's second
            // effect.
            Vector3Int pos = (pt.localPosition + new Vector3(500,500,500)).RoundToInt();
            pt.localPosition = new Vector3(0.35f, 0, 0.58f);
            pt.localEulerAngles = new Vector3(0,-90,0);
            pt.parent = playerparent;

            plctrl.popuptext("Woooshhh....");
            gamectrl.audiomanager("powerup2");

            GameObject particle = UnityEngine.Object.Instantiate(particletemplate, transf);
            particle.transform.position = pt.position;
            particle.transform.rotation = pt.rotation;
            UnityEngine.Object.Destroy(particle, 2);
            
            cmd(CMD.ANY, pos.x*1000000+pos.y*1000+pos.z,0,true);

            return;
        }

        if(id > 0 && id < 10)
        {
            if(plctrl.playerblock)
                return;

            {
                Vector3 vel = shipctrl.rb.linearVelocity;

                // The assignment inside the condition runs only if the linear speed is at or below
                // 0.01, because of short-circuiting.
                if(vel.magnitude > 0.01f || (vel = shipctrl.rb.angularVelocity).magnitude > 0.01f)
                {
                    plctrl.popuptext("Can't teleport from moving ship.");

                    return;
                }
            }

            // An empty slot holds -1, which is not a ship key, so the press ends here with a
            // message.
            if(!gamectrl.ships.ContainsKey(shipids[id]))
            {
                plctrl.popuptext("Can't find ship:"+shipids[id]);

                return;
            }

            SHIP_Control otherctrl = gamectrl.ships[shipids[id]];

            {
                Vector3 vel = otherctrl.rb.linearVelocity;

                if(vel.magnitude > 0.01f || (vel = otherctrl.rb.angularVelocity).magnitude > 0.01f)
                {
                    plctrl.popuptext("Can't teleport to moving ship.");
                    return;
                }
            }
            //SHIELDS
            for(int n = 656; n<661; n++)
            {
                // Systems 656 to 660 are checked on both ships, the own ship first at each index.
                if(shipctrl.sys_get(n))
                {
                    plctrl.popuptext("Can't teleport with shields active.");

                    return;
                }
                if(otherctrl.sys_get(n))
                {
                    plctrl.popuptext("Can't teleport through shields.");

                    return;
                }
            }

            GameObject particle = UnityEngine.Object.Instantiate(particletemplate, plctrl.transf.parent);
            particle.transform.position = plctrl.transf.position;
            particle.transform.rotation = plctrl.transf.rotation;
            UnityEngine.Object.Destroy(particle, 2);

            // Any block of this same type on the target ship serves as the arrival pad, and the
            // first one is used.
            var tele = otherctrl.scripts[BLOCKTYPE];

            if(tele.Count > 0)
            {
                COMP_Teleporter tele2 = (COMP_Teleporter)tele.GetFirst();
                Transform pt = plctrl.transf;
                Transform playerparent = pt.parent;
                pt.parent = tele2.transf;
                pt.localPosition = new Vector3(0.35f, 0, 0.58f);
                pt.localEulerAngles = new Vector3(0,-90,0);
                pt.parent = playerparent;
            }
            else
            {
                Transform pt = plctrl.transf;
                Transform playerparent = pt.parent;
                pt.parent = otherctrl.transf;

                // The fallback reads the target class's design data: the first three values are
                // the position and the next three the rotation, both local to the ship. A missing
                // class or a too-short array leaves the zero vector.
                float[] plspawnpos = null;

                if(datactrl.designdata.ContainsKey(otherctrl.shipclass))
                plspawnpos = datactrl.designdata[otherctrl.shipclass].plspawnpos;

                pt.localPosition = plspawnpos != null && plspawnpos.Length > 2 ? new Vector3(plspawnpos[0], plspawnpos[1], plspawnpos[2]) : new Vector3();
                pt.localEulerAngles = plspawnpos != null && plspawnpos.Length > 5 ? new Vector3(plspawnpos[3], plspawnpos[4], plspawnpos[5]) : new Vector3();

                pt.parent = playerparent;
            }

            // blockplayer runs as a coroutine on the game controller, and the playerblock test
            // above rejects slot presses while it is set.
            gamectrl.StartCoroutine(plctrl.blockplayer(1));

            GameObject particle2 = UnityEngine.Object.Instantiate(particletemplate, otherctrl.transf);
            particle2.transform.position = plctrl.transf.position;
            particle2.transform.rotation = plctrl.transf.rotation;
            UnityEngine.Object.Destroy(particle2, 2);

            gamectrl.audiomanager("powerup2");
            plctrl.popuptext("Woooshhh....");

            // Unlike the return path, this packs the arrival point, expressed in this source
            // block's local space and rounded. For example, local (-3.4,0.6,10) packs as
            // 497501510.
            Vector3Int pos = (transf.InverseTransformPoint(plctrl.transf.position) + new Vector3(500,500,500)).RoundToInt();
            cmd(CMD.ANY, pos.x*1000000+pos.y*1000+pos.z,0,true);
        }

    }

}
