using UnityEngine;

/**AUTOMATON COMPONENT: a machine that runs by itself while the auxiliary grid is on, stepping through the block's
 * animations (and their sounds) one a second; the step is kept in the block state**/
public class COMP_Automaton : IComp
{
    private SHIP_Control shipctrl;
    private GAME_Control gamectrl;
    private GameObject gameObject;
    private Transform transf;
    private string[] anims = new string[0];
    private string[] sounds = new string[0];
    public int BLOCKID { get; private set; }
    public int BLOCKTYPE { get; private set; }

    public void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype)
    {
        BLOCKTYPE = blocktype;
        BLOCKID = index;
        shipctrl = _shipctrl;
        gamectrl = shipctrl.getGamectrl();
        gameObject = _gameObject;
        transf = gameObject.transform;
        Data_Block block = shipctrl.getDatactrl().blockiddata[BLOCKTYPE];
        if (block.animations != null && block.animations.Length > 0)
        {
            anims = block.animations.Split(',');
        }
        if (block.sounds != null && block.sounds.Length > 0)
        {
            sounds = block.sounds.Split(',');
        }
        shipctrl.Timer1s += step;
    }

    private void step()
    {
        if (anims.Length == 0 || !shipctrl.gridid[0].on)
        {
            return;
        }
        int state = (shipctrl.cubes[BLOCKID].state + 1) % anims.Length;
        shipctrl.cubes[BLOCKID].state = state;
        if (anims[state].Length > 0)
        {
            gamectrl.addanimation(anims[state], gameObject, true);
        }
        if (state < sounds.Length && sounds[state].Length > 0)
        {
            gamectrl.audiomanager3d(sounds[state], 4, transf, 4);
        }
    }

    public bool cmd(CMD cmd, int data1, int data2, bool request)
    {
        if (cmd == CMD.SYNCSTATE)
        {
            shipctrl.cubes[BLOCKID].state = data1;
        }
        return true;
    }

    public void pressButton(int id, int type, int state, bool request, bool bypass)
    {
    }

    public void onDestroy(bool dropitems)
    {
        shipctrl.Timer1s -= step;
    }
}
