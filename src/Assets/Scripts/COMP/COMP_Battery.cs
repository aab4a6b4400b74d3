using UnityEngine;

/// <summary>
/// 
/// Universal Slider component for displaying how full a grid resource is
/// 
/// This class is only for display. grid data is handled in the SHIP_CONTROL class.
/// 
/// 
/// </summary>
public class COMP_Battery : IComp
{


    //control
    GameObject bar;
    GAME_Control gamectrl;
    Grid grid;

    public int BLOCKID { get; private set; }
    public int BLOCKTYPE { get; private set; }

    public void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype)
    {
        this.gamectrl = _shipctrl.getGamectrl();
        this.bar = _gameObject.transform.GetChild(0).gameObject;
        // Starts the bar almost flat before the first scale animation.
        bar.transform.localScale = new Vector3(1, 0.01f, 1);

        grid = _shipctrl.gridid[0];
        grid.onChangedProc += onauxchangedproc;
        // The small offset keeps the division defined when maxstore is zero; an empty zero-size
        // grid reads 0.0001/0.0001 = 1, a full bar.
        onauxchangedproc((grid.stored + 0.0001f) / (grid.maxstore + 0.0001f));
    }

    void onauxchangedproc(float proc)
    {

        gamectrl.addcustomanimation(ANIMTYPE.SCALETO, new Vector3(1, proc, 1), 0.97f, bar, true);


    }

    public void onDestroy(bool dropitems)
    {
        // Unsubscribe so the grid stops calling into this removed component.
        grid.onChangedProc -= onauxchangedproc;
    }

    public void pressButton(int id, int type, int state, bool request, bool bypass)
    {
        /// we dont process any state changes thru here

    }


    public bool cmd(CMD cmd, int data1, int data2, bool request)
    {
        /// dont process request
        return true;
    }
}
