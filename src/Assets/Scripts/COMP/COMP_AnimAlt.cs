using UnityEngine;

/**ALTERNATING ANIMATED COMPONENT: a press switches the block between its two states, playing the first animation and sound
 * into state 1 and the second into state 0; the state is kept in the block and synced with the press (Msg_17)**/
public class COMP_AnimAlt : IComp
{
    private SHIP_Control shipctrl;
    private GAME_Control gamectrl;
    private NETWORK_Control netctrl;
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
        netctrl = shipctrl.getNetctrl();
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
        if (shipctrl.cubes[BLOCKID].state == 1)
        {
            play(1, false);
        }
    }

    private void play(int state, bool sound)
    {
        int i = state == 1 ? 0 : 1;
        if (i < anims.Length && anims[i].Length > 0)
        {
            gamectrl.addanimation(anims[i], gameObject, true);
        }
        if (sound && i < sounds.Length && sounds[i].Length > 0)
        {
            gamectrl.audiomanager3d(sounds[i], 4, transf, 4);
        }
    }

    public bool cmd(CMD cmd, int data1, int data2, bool request)
    {
        if (cmd == CMD.SYNCSTATE && data1 != shipctrl.cubes[BLOCKID].state)
        {
            shipctrl.cubes[BLOCKID].state = data1;
            play(data1, true);
        }
        return shipctrl.cubes[BLOCKID].state == 1;
    }

    public void pressButton(int id, int type, int state, bool request, bool bypass)
    {
        if (request && netctrl.cansend)
        {
            Msg_17_Sendpress msg = new Msg_17_Sendpress() { shipid = shipctrl.shipid, blockid = BLOCKID, buttonid = id, buttontype = type, state = state };
            if (netctrl.isserver)
            {
                netctrl.sendtoclients(msg, true);
            }
            else
            {
                netctrl.sendtoserver(msg, true);
                return;
            }
        }
        int newstate = 1 - shipctrl.cubes[BLOCKID].state;
        shipctrl.cubes[BLOCKID].state = newstate;
        play(newstate, true);
        gamectrl.checkmission("press", BLOCKTYPE * 1000 + id, 1, "", new Vec3(transf.position));
    }

    public void onDestroy(bool dropitems)
    {
    }
}
