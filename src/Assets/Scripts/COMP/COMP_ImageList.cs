/*
 * Cycles a block through a numbered set of images that share the manual_ prefix, keeping the
 * current number in the ship's cube state. Buttons 1 and 2 step forward and back with wrap-around.
 * Every change goes through cmd, which swaps the sprite and can broadcast the new state.
 */
using System;
using UnityEngine;

public class COMP_ImageList : IComp
{
    string prefix = "manual_";

    DATA_Control datactrl;
    SHIP_Control shipctrl;
    NETWORK_Control netctrl;

    SpriteRenderer imageref;


    public int BLOCKID {get; private set;}
    public int BLOCKTYPE {get; private set;}


    public void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype)
    {
        BLOCKTYPE = blocktype;  
        BLOCKID = index;
        shipctrl = _shipctrl;

        datactrl =  _shipctrl.getDatactrl();
        netctrl =  _shipctrl.getNetctrl();



        foreach(Transform child in _gameObject.transform)
        {
            GameObject ob = child.gameObject;
            if(ob.name == "REF-IMAGE")
            {
                try
                {
                    imageref = ob.GetComponent<SpriteRenderer>();
                    break;
                }
                catch(Exception e)
                {
                    Debug.LogError(e.Message + " "+e.StackTrace);
                }
            }
        }

        // State 0 is treated as unset and becomes 1, so numbering starts at manual_1.
        if(_shipctrl.cubes[BLOCKID].state == 0)
        {
            _shipctrl.cubes[BLOCKID].state = 1;
        }

        updateimage();
    }



    public bool cmd(CMD cmd, int newstate, int data2, bool request)
    {

        int oldstate = shipctrl.cubes[BLOCKID].state;
        shipctrl.cubes[BLOCKID].state = newstate;

        if(oldstate != newstate)
            updateimage();

        if(request)
        {
            if(netctrl.cansend)
                netctrl.sendtorest(new Msg_49_SyncCompState(){blockid=BLOCKID, shipid = shipctrl.shipid, state = newstate});
        }

        return true;
    }


    void updateimage()
    {
        if(imageref == null)
            return;

        int state = shipctrl.cubes[BLOCKID].state;
        
        if(datactrl.imagedata.ContainsKey(prefix+state.ToString()))
        {   
            Data_Image img = datactrl.imagedata[prefix+state.ToString()];
            imageref.sprite = img.sprite;
            // Scales inversely to the sprite's pixel width so every image shows at the same size.
            // A 256-wide sprite gets 0.211, and a 512-wide one gets 0.1055.
            imageref.gameObject.transform.localScale = Vector3.one*0.211f*(256/img.sprite.rect.width);
        }  
    }


    public void pressButton(int id, int type, int state, bool request, bool bypass)
    {   
        if(id == 1)
        {
            int desiredstate = shipctrl.cubes[BLOCKID].state+1;

            // Stepping past the last existing image wraps back to 1.
            if(!datactrl.imagedata.ContainsKey(prefix+desiredstate.ToString()))
            {
                desiredstate = 1;
            }

            cmd(CMD.SYNCSTATE, desiredstate,0, true);
        }

        if(id == 2)
        {
            int desiredstate = shipctrl.cubes[BLOCKID].state - 1;

            if(desiredstate < 1)
            {
                // Wrapping below 1 searches upward from 2 for the first missing image, stopping at
                // 1000. With manual_1 to manual_5 the scan stops at 6 and the result is 5; with
                // only manual_1 it stops at 2 and the result is 1.
                desiredstate = 2;

                //Get first invalid state and substract 1
                for(; desiredstate<1000; desiredstate++)
                {
                    if(!datactrl.imagedata.ContainsKey(prefix+desiredstate.ToString()))
                        break;
                }

                desiredstate--;
            }

            cmd(CMD.SYNCSTATE, desiredstate,0, true);
        }
    }


    public void onDestroy(bool dropitems)
    {
    
    }
}
