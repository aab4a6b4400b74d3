using UnityEngine;

/**LIGHT COMPONENT (lamps 41, 146): the block's lights shine while the auxiliary grid is on; the ship checks it each second (CMD.LIGHTCHECK)**/
public class COMP_Light : IComp
{
    private SHIP_Control shipctrl;
    private Light[] lights;
    private bool lit = true;
    public int BLOCKID { get; private set; }
    public int BLOCKTYPE { get; private set; }

    public void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype)
    {
        BLOCKTYPE = blocktype;
        BLOCKID = index;
        shipctrl = _shipctrl;
        lights = _gameObject.GetComponentsInChildren<Light>(true);
        shipctrl.gridid[0].onToggled += onauxtoggled;
        onauxtoggled(shipctrl.gridid[0].on);
    }

    private void onauxtoggled(bool ison)
    {
        if (lit == ison)
        {
            return;
        }
        lit = ison;
        foreach (Light l in lights)
        {
            if (l != null)
            {
                l.enabled = ison;
            }
        }
    }

    public bool cmd(CMD cmd, int data1, int data2, bool request)
    {
        if (cmd == CMD.LIGHTCHECK)
        {
            onauxtoggled(shipctrl.gridid[0].on);
        }
        return lit;
    }

    public void pressButton(int id, int type, int state, bool request, bool bypass)
    {
    }

    public void onDestroy(bool dropitems)
    {
        shipctrl.gridid[0].onToggled -= onauxtoggled;
    }
}
