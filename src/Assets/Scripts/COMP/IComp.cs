using UnityEngine;

/**Every ship block script (COMP_*) that SHIP_Control.loadcube creates by name.
 * BLOCKID = index in SHIP_Control.cubes, BLOCKTYPE = Data_Block id.**/
public interface IComp
{
    int BLOCKID { get; }
    int BLOCKTYPE { get; }

    void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype);
    //commands from ship, network and player; returns an answer for the query commands (CMD.ISACTIVE, CMD.ISAIRTIGHT, ...);
    //without the request flag a command is the local player's (e.g. /edittext) and goes on to the others
    bool cmd(CMD cmd, int data1 = 0, int data2 = 0, bool request = true);
    void pressButton(int id, int type = 0, int state = 0, bool request = false, bool bypass = false);
    void onDestroy(bool dropitems);
}
