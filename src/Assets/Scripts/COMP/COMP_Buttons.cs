/*
 * Handles a ship button press: when asked to, it relays the press over the network, then updates
 * the ship's button state and plays a positional click sound.
 */
using UnityEngine;


/// <summary>
/// universal button component.
/// </summary>
public class COMP_Buttons : IComp
{
    //database
    Transform transf;
    SHIP_Control shipctrl;
    NETWORK_Control netctrl;
    GAME_Control gamectrl;

    public int BLOCKID { get; private set; }
    public int BLOCKTYPE { get; private set; }

    public void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype)
    {
        this.BLOCKTYPE = blocktype;
        this.BLOCKID = index;
        this.shipctrl = _shipctrl;
        this.transf = _gameObject.transform;
        netctrl = shipctrl.getNetctrl();
        gamectrl = shipctrl.getGamectrl();
    }


    public void pressButton(int id, int type, int state, bool request, bool bypass)
    {
        if (request && netctrl.cansend)
        {
            netctrl.sendtorest(new Msg_17_Sendpress
            {
                shipid = shipctrl.shipid,
                blockid = this.BLOCKID,
                buttonid = id,
                buttontype = type,
                state = state

            });
            // A non-server instance stops after sending, so the update and sound below run only on
            // the server, or when the press is not a request or sending is unavailable.
            if (netctrl.isserver == false) return;
        }

        shipctrl.updatebutton(id);


        gamectrl.audiomanager3d("buttonmolly", 2f, transf, Vector3.zero, 2);
    }

    public bool cmd(CMD cmd, int data1, int data2, bool request)
    {
        // No commands are handled; every command reports true.
        return true;
    }


    public void onDestroy(bool dropitems)
    {
    }
}
