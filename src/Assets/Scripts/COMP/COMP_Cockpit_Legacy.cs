using System.Collections;
using UnityEngine;

/**LEGACY COCKPIT (block 14): the player drives it through PLAYER_Control.playermove_drive_old.
 * State bits: 0 power, 1 drive, 2-8 cameras 3-9 allowed, 9 airlock console, 11 keys turn the camera, 21-25 weapon groups.**/
public class COMP_Cockpit_Legacy : IComp
{
    public SHIP_Control shipctrl;
    private NETWORK_Control netctrl;
    private GAME_Control gamectrl;
    private DATA_Control datactrl;
    private PLAYER_Control plctrl;
    private GameObject gameobject;
    private Run_Comp _blockstate;
    private SUBCOMP_Buttons buttonctrl;
    public int BLOCKID { get; private set; }
    public int BLOCKTYPE { get; private set; }
    private static class STATE
    {
        public static int POWER = 0;
        public static int DRIVE = 1;
        public static int FIRSTCAM = 2; //camera type 3
        public static int MODEROTATE = 11;
        public static int GAT = 21;
    }
    //legacy keys: weapon groups 1-5, all weapon groups
    private static readonly int[] weaponbuttons = new int[] { 26, 38, 28, 33, 35 };
    private const int allweaponsbutton = 27;
    //legacy keys 70-75 (fore, aft, port, starboard, dorsal, ventral) -> shield focus buttons of the shield console
    private static readonly int[] shieldbuttons = new int[] { 662, 664, 665, 663, 666, 667 };

    public int thirdpersontype = 3;
    public Vector3 thirdpersonrotation;
    public bool[] activeweapons = new bool[5];
    public bool activeanyweapons = false;
    public Transform screensroot;
    public COMP_Turret turretscript;
    private int turretid = -1;
    private int turretgroup = 0;

    private bool getstate(int index) { return (_blockstate.state & (1 << index)) == (1 << index); }
    private int setflaginvalue(int state, int index, bool value)
    {
        if (value)
        {
            state |= (1 << index);
        }
        else
        {
            state &= ~(1 << index);
        }
        return state;
    }

    public void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype)
    {
        BLOCKTYPE = blocktype;
        BLOCKID = index;
        shipctrl = _shipctrl;
        gameobject = _gameObject;
        gamectrl = shipctrl.getGamectrl();
        netctrl = shipctrl.getNetctrl();
        datactrl = shipctrl.getDatactrl();
        plctrl = shipctrl.getPlctrl();
        _blockstate = shipctrl.cubes[BLOCKID];
        buttonctrl = new SUBCOMP_Buttons();
        buttonctrl.init(gameobject, shipctrl);
        GameObject screen;
        screensroot = buttonctrl.ref_by_name.TryGetValue("REFERENCE-SCREEN", out screen) ? screen.transform : gameobject.transform;
        if (netctrl.isserver)
        {
            shipctrl.gridid[0].onToggled += onauxtoggled;
        }
        gamectrl.delayrun(delayrun, 0.01f);
    }

    private bool delayrun()
    {
        syncstate(_blockstate.state, true, false);
        return true;
    }

    private void onauxtoggled(bool ison)
    {
        if (getstate(STATE.POWER) && !ison)
        {
            syncstate(setflaginvalue(_blockstate.state, STATE.POWER, false), true, true);
        }
    }

    public bool weaponenabled(int group)
    {
        return group >= 0 && group < activeweapons.Length && activeweapons[group];
    }

    private void updateactiveweaponscache()
    {
        activeanyweapons = false;
        for (int i = 0; i < activeweapons.Length; i++)
        {
            activeweapons[i] = getstate(STATE.GAT + i) && shipctrl.sys_get(250 + i * 10);
            if (activeweapons[i]) { activeanyweapons = true; }
        }
    }

    /** Server: sets a state bit of this cockpit (-3 gives the drive up) and syncs it */
    public void sendcockpit(int id, int plid, int value)
    {
        int newstate = id == -3 ? setflaginvalue(_blockstate.state, STATE.DRIVE, false) : setflaginvalue(_blockstate.state, id, value != 0);
        syncstate(newstate, false, true);
    }

    private void syncstate(int newstate, bool forceupdate, bool syncwithothers)
    {
        int oldstate = _blockstate.state;
        bool oldpower = getstate(STATE.POWER);
        _blockstate.state = newstate;
        bool newpower = getstate(STATE.POWER);
        if (forceupdate || oldpower != newpower)
        {
            buttonctrl.cmd(newpower ? CMD.ENABLESCREEN : CMD.DISABLESCREEN, 0);
            shipctrl.calculateupkeep();
        }
        buttonctrl.cmd(CMD.UPDATECUSTOMBUTTONS, newstate);
        buttonctrl.cmd(CMD.UPDATECOMPTOGGLE, newstate);
        updateactiveweaponscache();
        if (syncwithothers && netctrl.isserver && netctrl.cansend && oldstate != newstate)
        {
            netctrl.sendtoclients(new Msg_49_SyncCompState() { shipid = shipctrl.shipid, blockid = BLOCKID, state = newstate, state2 = forceupdate ? 1 : 0 }, true);
        }
    }

    /** Flashes the screens in when the camera changes */
    public IEnumerator animdysplay()
    {
        for (int i = 1; i <= 8; i++)
        {
            if (screensroot == null) { yield break; }
            screensroot.localScale = Vector3.one * (0.6f + 0.05f * i);
            yield return null;
        }
    }

    public bool cmd(CMD cmd, int data1 = 0, int data2 = 0, bool parentrotation = false)
    {
        if (cmd == CMD.ISACTIVE) { return getstate(STATE.POWER); }
        if (cmd == CMD.ISTHEDRIVINGCOCKPIT) { return getstate(STATE.DRIVE); }
        if (cmd == CMD.CANDRIVE) { return getstate(STATE.DRIVE) && thirdpersontype != 7; }
        if (cmd == CMD.ISCAMERA3RDPERSON) { return thirdpersontype != 3; }
        if (cmd == CMD.ISTURRETMODE) { return thirdpersontype == 7; }
        if (cmd == CMD.SYNCSTATE)
        {
            syncstate(data1, data2 == 1, false);
            return true;
        }
        if (cmd == CMD.UPDMAINPANEL)
        {
            buttonctrl.cmd(CMD.UPDATECUSTOMBUTTONS, _blockstate.state);
            return true;
        }
        if (cmd == CMD.STARTDRIVE || cmd == CMD.STOPDRIVE)
        {
            shipctrl.aimturrets(new Vector3(), true, new bool[] { true, true, true, true, true }, true);
            updateactiveweaponscache();
            return true;
        }
        if (cmd == CMD.COCKPITNEWTYPE)
        {
            int saved = turretgroup;
            bool found = false;
            for (int i = 0; i < 5; i++)
            {
                turretgroup = (turretgroup + 1) % 5;
                if (activeweapons[turretgroup] && shipctrl.firingdaemon.weaponlist[turretgroup + 1].Count > 0)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                turretid = -1;
                turretscript = null;
            }
            else if (saved != turretgroup || turretid < 0)
            {
                turretid = -1;
                turretscript = null;
                this.cmd(CMD.COCKPITNEWTURRET, 0, 0, true);
            }
            return true;
        }
        if (cmd == CMD.COCKPITNEWTURRET)
        {
            var componentlist = shipctrl.firingdaemon.weaponlist[turretgroup + 1];
            if (!activeweapons[turretgroup] || componentlist.Count < 1)
            {
                return false;
            }
            int next = 0;
            for (int i = 0; i < componentlist.Count; i++)
            {
                if (componentlist[i].BLOCKID == turretid)
                {
                    next = (i + 1) % componentlist.Count;
                    break;
                }
            }
            turretscript = componentlist[next] as COMP_Turret;
            turretid = turretscript != null ? turretscript.BLOCKID : -1;
            return true;
        }
        if (cmd == CMD.COCKPITAIM)
        {
            if (turretscript == null || turretscript.rotor2 == null) { return false; }
            if (parentrotation) { turretscript.aim(turretscript.rotor2.position + thirdpersonrotation * 1000f); }
            turretscript.rotor1.localEulerAngles += new Vector3(0f, data2 * 0.0002f, 0f);
            turretscript.rotor1doors.localEulerAngles = turretscript.rotor1.localEulerAngles;
            Transform rotor2 = turretscript.rotor2;
            Vector3 newrot = rotor2.localEulerAngles + new Vector3(data1 * 0.0002f, 0f, 0f);
            if (newrot.x < 90) { newrot.x += 360; }
            newrot.x = Mathf.Clamp(newrot.x, 360 - 87, 360 + 20);
            rotor2.localEulerAngles = new Vector3(newrot.x, 0f, 0f);
            if (parentrotation) { thirdpersonrotation = rotor2.forward; }
            shipctrl.aimturrets(shipctrl.transf.InverseTransformPoint(rotor2.position + rotor2.forward * 400f), false, activeweapons, true);
            return true;
        }
        return true;
    }

    public void pressButton(int id, int type = 0, int plid = 0, bool request = false, bool bypass = false)
    {
        if (request && netctrl.cansend)
        {
            NetMsg mess = new Msg_17_Sendpress() { shipid = shipctrl.shipid, blockid = BLOCKID, buttonid = id, buttontype = type, state = plid };
            if (netctrl.isserver)
            {
                netctrl.sendtoclients(mess, true);
            }
            else
            {
                netctrl.sendtoserver(mess, true);
                return;
            }
        }
        if (id == -12)
        {
            shipctrl.aimturrets(new Vector3(), true, new bool[] { true, true, true, true, true }, true);
            return;
        }
        gamectrl.checkmission("press", BLOCKTYPE * 1000 + id, 1, "", new Vec3(gameobject.transform.position));
        //ship controls, run on every peer
        if (id == 13 || id == 20 || id == 24 || id == 25 || id == 69 || id == 80 || id == 81)
        {
            if (getstate(STATE.POWER)) { shipctrl.cockpitcontrol(id); }
            return;
        }
        if (id >= 70 && id <= 75)
        {
            int btn = shieldbuttons[id - 70];
            if (getstate(STATE.POWER) && shipctrl.sys_getpressable(btn)) { shipctrl.updatebutton(btn); }
            return;
        }
        if (id >= 100)
        {
            if (getstate(STATE.POWER) && shipctrl.sys_getpressable(id)) { shipctrl.updatebutton(id); }
            return;
        }
        //cockpit state, the server decides and syncs
        if (!netctrl.isserver) { return; }
        int newstate = _blockstate.state;
        if (id == -15 || id == -3)
        {
            newstate = setflaginvalue(newstate, STATE.DRIVE, false);
        }
        else if (id == 0)
        {
            if (getstate(STATE.POWER))
            {
                newstate = setflaginvalue(newstate, STATE.POWER, false);
            }
            else if (shipctrl.gridid[0].on)
            {
                newstate = setflaginvalue(newstate, STATE.POWER, true);
                if (_blockstate.state == 0)//first power up: all cameras, drive unless another cockpit drives
                {
                    for (int i = 0; i < 7; i++) { newstate = setflaginvalue(newstate, STATE.FIRSTCAM + i, true); }
                    bool lastdrive = true;
                    foreach (IComp com in shipctrl.scripts[BLOCKTYPE].Values)
                    {
                        if (com.BLOCKID != BLOCKID && (shipctrl.cubes[com.BLOCKID].state & 2) == 2) { lastdrive = false; break; }
                    }
                    newstate = setflaginvalue(newstate, STATE.DRIVE, lastdrive);
                }
            }
            else
            {
                if (plid == datactrl.playerinfo.playerid) { plctrl.popuptext("No auxiliary power."); }
                return;
            }
        }
        else if (!getstate(STATE.POWER))
        {
            if (plid == datactrl.playerinfo.playerid) { plctrl.popuptext("Power up the cockpit first."); }
            return;
        }
        else if (id == 64)
        {
            newstate = setflaginvalue(newstate, STATE.MODEROTATE, !getstate(STATE.MODEROTATE));
        }
        else if (id == allweaponsbutton)
        {
            bool anyon = false;
            for (int i = 0; i < 5; i++) { anyon |= getstate(STATE.GAT + i); }
            for (int i = 0; i < 5; i++) { newstate = setflaginvalue(newstate, STATE.GAT + i, !anyon); }
        }
        else if (System.Array.IndexOf(weaponbuttons, id) > -1)
        {
            int group = System.Array.IndexOf(weaponbuttons, id);
            newstate = setflaginvalue(newstate, STATE.GAT + group, !getstate(STATE.GAT + group));
        }
        else if (id > 0 && id < 12)
        {
            newstate = setflaginvalue(newstate, id, !getstate(id));
            if (id == STATE.DRIVE && getflag(newstate, STATE.DRIVE))//take the drive from the other cockpits
            {
                foreach (IComp script in shipctrl.scripts[BLOCKTYPE].Values)
                {
                    COMP_Cockpit_Legacy other = script as COMP_Cockpit_Legacy;
                    if (other != null && other.BLOCKID != BLOCKID && (shipctrl.cubes[other.BLOCKID].state & 2) == 2)
                    {
                        other.sendcockpit(-3, plid, 0);
                    }
                }
            }
        }
        else
        {
            Debug.LogWarning("Button " + id + " NYI");
            return;
        }
        syncstate(newstate, false, true);
    }

    private static bool getflag(int state, int index) { return (state & (1 << index)) == (1 << index); }

    public void onDestroy(bool dropitems)
    {
        if (netctrl.isserver) { shipctrl.gridid[0].onToggled -= onauxtoggled; }
        buttonctrl.ondestroy();
    }
}
