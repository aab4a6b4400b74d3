/*
 * Shows a block's stored text on a child TextMesh, turning literal backslash-n sequences into line
 * breaks. The string comes from the ship's per-block store, keyed by block id. The cmd call
 * re-reads the store, broadcasts it when asked, and refreshes the display.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class COMP_EditText : IComp
{
    SHIP_Control shipctrl;
    NETWORK_Control netctrl;
    TextMesh text;


    public int BLOCKID {get; private set;}
    public int BLOCKTYPE {get; private set;}



    public void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype)
    {
        BLOCKTYPE = blocktype;  
        BLOCKID = index;
        shipctrl = _shipctrl;
        netctrl = shipctrl.getNetctrl();

        // Stops at the first child whose name begins with TEXT. If no TextMesh is found, text
        // stays null and display updates are skipped.
        foreach(Transform child in _gameObject.transform)
        {
            GameObject ob = child.gameObject;

            if(ob.name.StartsWith("TEXT"))
            {
                try
                {
                    text = ob.GetComponent<TextMesh>();
                    break;

                }
                catch(Exception e)
                {
                    Debug.LogError(e.Message + " "+e.StackTrace);
                }
            }
        }

        if(text != null)
        {
            text.text = gettext().Replace("\\n", "\n");
        }

    }


    string gettext()
    {

        // Seeds a placeholder for a block with no entry, so later lookups by id cannot miss. An
        // empty stored string is swapped for a different placeholder, which is not saved back.
        if(!shipctrl.storestring.ContainsKey(BLOCKID))
            shipctrl.storestring.Add(BLOCKID, "/edittext [content]");

        string str = shipctrl.storestring[BLOCKID];

        if(str.Length == 0)
            str = "/edittext [text]";


        return str;
    }



    public bool cmd(CMD cmd, int data1, int data2, bool request)
    {

        string str = gettext().Replace("\\n", "\n");

        if(request && netctrl.cansend)
        {
            netctrl.sendtorest(new Msg_60_SyncBlockText(){shipid=shipctrl.shipid, blockid=BLOCKID,text=str});

            if(!netctrl.isserver)
                return true;    //Reply to request
        }

        if(text != null)
        {
            text.text = str;
        }

        return true;
    }

    public void onDestroy(bool dropitems)
    {
    
    }

    public void pressButton(int id, int type, int state, bool request, bool bypass)
    {
        Debug.LogWarning("PRESS SHOULD NOT BE ACCESSD "+BLOCKTYPE);
    }
}
