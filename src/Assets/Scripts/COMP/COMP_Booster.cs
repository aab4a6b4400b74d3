using UnityEngine;

/**BOOSTER COMPONENT: tells the thrust calculation which way it pushes (CMD.GETISFACINGFORWARD) and shows its flame while the boosters push its way**/
public class COMP_Booster : IComp
{
    private SHIP_Control shipctrl;
    private DATA_Control datactrl;
    private Transform transf;
    private GameObject flame;
    public int BLOCKID { get; private set; }
    public int BLOCKTYPE { get; private set; }

    public void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype)
    {
        BLOCKTYPE = blocktype;
        BLOCKID = index;
        shipctrl = _shipctrl;
        datactrl = shipctrl.getDatactrl();
        transf = _gameObject.transform;
        shipctrl.onButtonsChangedCommand += onbuttonschanged;
        onbuttonschanged(3);
    }

    //pushes the ship forward when its nozzle looks back
    private bool facingforward()
    {
        return Vector3.Dot(transf.localRotation * Vector3.forward, Vector3.forward) > 0.9f;
    }

    private void onbuttonschanged(int set)
    {
        if (set != 3)
        {
            return;
        }
        bool engaged = shipctrl.systemstats[3, 10] == 1 && shipctrl.systemstats[3, 17] == 1;
        bool vertical = shipctrl.systemstats[3, 15] == 1 || shipctrl.systemstats[3, 16] == 1;
        bool forward = shipctrl.systemstats[3, 13] == 1;
        bool reverse = shipctrl.systemstats[3, 14] == 1;
        bool burning = engaged && (vertical || (forward && facingforward()) || (reverse && !facingforward()));
        if (burning && flame == null)
        {
            flame = new GameObject("BOOST-" + BLOCKID);
            flame.layer = LayerMask.NameToLayer("Effect");
            flame.transform.parent = transf;
            flame.transform.localPosition = Vector3.zero;
            flame.transform.localRotation = Quaternion.identity;
            datactrl.addparticletoobj(flame, "boost");
        }
        if (flame != null && flame.activeSelf != burning)
        {
            flame.SetActive(burning);
        }
    }

    public bool cmd(CMD cmd, int data1, int data2, bool request)
    {
        if (cmd == CMD.GETISFACINGFORWARD)
        {
            return facingforward();
        }
        return true;
    }

    public void pressButton(int id, int type, int state, bool request, bool bypass)
    {
    }

    public void onDestroy(bool dropitems)
    {
        shipctrl.onButtonsChangedCommand -= onbuttonschanged;
    }
}
