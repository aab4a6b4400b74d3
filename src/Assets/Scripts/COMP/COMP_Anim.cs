using UnityEngine;

/**ANIMATED COMPONENT: plays the block's first animation (and sound) while the auxiliary grid is on, the second one when it goes off**/
public class COMP_Anim : IComp
{
    private SHIP_Control shipctrl;
    private GAME_Control gamectrl;
    private GameObject gameObject;
    private Transform transf;
    private string animon;
    private string animoff;
    private string soundon;
    private string soundoff;
    private bool running;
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
            string[] anims = block.animations.Split(',');
            animon = anims[0];
            if (anims.Length > 1)
            {
                animoff = anims[1];
            }
        }
        if (block.sounds != null && block.sounds.Length > 0)
        {
            string[] sounds = block.sounds.Split(',');
            soundon = sounds[0];
            if (sounds.Length > 1)
            {
                soundoff = sounds[1];
            }
        }
        shipctrl.gridid[0].onToggled += onauxtoggled;
        onauxtoggled(shipctrl.gridid[0].on);
    }

    private void onauxtoggled(bool ison)
    {
        if (running == ison)
        {
            return;
        }
        running = ison;
        string anim = ison ? animon : animoff;
        string sound = ison ? soundon : soundoff;
        if (anim != null && anim.Length > 0)
        {
            gamectrl.addanimation(anim, gameObject, true);
        }
        if (sound != null && sound.Length > 0 && shipctrl.shipwasloaded2)
        {
            gamectrl.audiomanager3d(sound, 4, transf, 4);
        }
    }

    public bool cmd(CMD cmd, int data1, int data2, bool request)
    {
        return running;
    }

    public void pressButton(int id, int type, int state, bool request, bool bypass)
    {
    }

    public void onDestroy(bool dropitems)
    {
        shipctrl.gridid[0].onToggled -= onauxtoggled;
    }
}
