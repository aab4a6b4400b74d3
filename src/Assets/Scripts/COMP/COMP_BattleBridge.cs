/*
 * Drives a two-state ship block whose on/off value lives in the ship's cube entry. Switching the
 * block plays its configured animation and 3D sound and recolours its button meshes. Setup reads
 * the sound and animation names from the block-type data, then forces the visuals to match the
 * stored state. A client forwards a button press to the server as a request, and the server
 * applies the toggle and broadcasts the result, which other peers apply through cmd.
 */
using System;
using UnityEngine;

public class COMP_BattleBridge : IComp
{
    SHIP_Control shipctrl;
    GameObject gameObject;
    Transform transf;
    GAME_Control gamectrl;
    NETWORK_Control netctrl;



    public int BLOCKID {get; private set;}
    public int BLOCKTYPE {get; private set;}

    string animon;
    string animoff;

    string soundon;
    string soundoff;

    MeshRenderer btn1;
    MeshRenderer btn2;
    Material[] btnmat;

    public void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype)
    {
        BLOCKTYPE = blocktype;  
        BLOCKID = index;
        shipctrl = _shipctrl;
        gamectrl = shipctrl.getGamectrl();
        netctrl = shipctrl.getNetctrl();

        gameObject = _gameObject;
        transf = _gameObject.transform;
        btnmat = shipctrl.getRefs().mat.bntmat;

        // Only direct children named BUTTON-1 or BUTTON-2 are picked up. Either may be absent,
        // which leaves its renderer null so setstate skips it.
        foreach(Transform child in gameObject.transform)
        {
            GameObject ob = child.gameObject;

            if(ob.name == "BUTTON-1")
            {
                btn1 = ob.GetComponent<MeshRenderer>();
            }
            if(ob.name == "BUTTON-2")
            {
                btn2 = ob.GetComponent<MeshRenderer>();
            }
        }

        Data_Block dat = shipctrl.getDatactrl().blockiddata[BLOCKTYPE];

        if(dat.animations != null && dat.animations.Length> 0)
        {
            // The comma list gives the on name first and the off name second. A single entry
            // leaves the off name null, so switching off plays nothing.
            string[] arr = dat.animations.Split(',');
            animon=arr[0];

            if(arr.Length > 1)
                animoff=arr[1];
        }

        if(dat.sounds != null && dat.sounds.Length > 0)
        {
            string[] arr = dat.sounds.Split(',');
            soundon=arr[0];

            if(arr.Length > 1)
                soundoff=arr[1];
        }


        // Force is needed here because the stored state already equals the target value. Without
        // it, the visuals would keep their prefab defaults.
        setstate(shipctrl.cubes[BLOCKID].state, true);
    }


    public void pressButton(int id, int type, int state, bool request, bool bypass)
    {
        // The toggle target comes from the stored value, so the state argument is only passed
        // along in the client request.
        int desiredstate = 1 - shipctrl.cubes[BLOCKID].state;


        if(!netctrl.isserver)
        {
            if(request)
                netctrl.sendtorest(new Msg_17_Sendpress(){shipid = shipctrl.shipid, blockid = BLOCKID, buttonid = id, buttontype = type, state = state});

            return;
        }

        setstate(desiredstate, false);

        if(netctrl.isserver && netctrl.cansend)
           netctrl.sendtorest(new Msg_49_SyncCompState(){shipid = shipctrl.shipid, blockid = BLOCKID,state=desiredstate});
        
    }
    public bool cmd(CMD cmd, int desiredstate, int playerid, bool request)
    {        
        setstate(desiredstate, false);
        return true;
    }


    void setstate(int newstate, bool force)
    {
        if(shipctrl.cubes[BLOCKID].state != newstate || force)
        {
            if(newstate == 1)
            {
                if(animon != null)
                    gamectrl.addanimation(animon, gameObject, true);
                if(soundon!=null)
                    gamectrl.audiomanager3d(soundon, 4, transf, 4);
                
                // Slot 3 of the shared button materials marks on, and slot 1 marks off.
                if(btn1 != null)
                    btn1.sharedMaterial = btnmat[3];
                if(btn2 != null)
                    btn2.sharedMaterial = btnmat[3];
            }
            else
            {
                if(animoff != null)
                    gamectrl.addanimation(animoff, gameObject, true);
                if(soundoff!=null)
                    gamectrl.audiomanager3d(soundoff, 4, transf, 4);
                
                if(btn1 != null)
                    btn1.sharedMaterial = btnmat[1];
                if(btn2 != null)
                    btn2.sharedMaterial = btnmat[1];
            }
            shipctrl.cubes[BLOCKID].state = newstate;
        }
    }


    public bool isPosInside(Vector3 pos)
    {
        // Shifts the local point by a fixed offset, then tests a box with half-sizes 1.05, 1.3 and
        // 1.2. For example, local (-0.5, 1.3, 0.36) maps to the origin and counts as inside.
        Vector3 lpos = transf.InverseTransformPoint(pos) + new Vector3(0.5f,-1.3f,-0.36f);
        return Mathf.Abs(lpos.x)<1.05f && Mathf.Abs(lpos.y)<1.3f && Mathf.Abs(lpos.z)<1.2f;
    }

    public void onDestroy(bool dropitems)
    {

    }
}
