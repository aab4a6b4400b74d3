using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class PLAYER_Control : MonoBehaviour
{
    //survival rates per second
    private const float FOODRATE = 0.48f;//2600 in 90 min
    private const float WATERRATE = 0.028f;//100 in 60 min
    private const float SLEEPRATE = 0.014f;//100 in 120 min
    private const float TOILETRATE = 0.028f;//100 in 60 min
    private const float MORALERATE = 0.02f;//per need below 20%
    private const float BEDSLEEP = 0.5f;//resting in a bed
    private const float SEATMORALE = 0.02f;//sitting down

    #region inputs
    //fills key from the bindings [set, id] (DATA_Control keeps them: >0 KeyCode, <0 "Axis n", 0 unbound)
    //id: 1-4 move w/s/d/a, 5 crouch, 6 run, 7 up, 8 down, 9 jump, 10/11 roll l/r, 12/13 look v/h, 16 chat,
    //17/18 use/usedown, 19 inventory, 20 reload, 21 mags, 22 aim, 23 menu, 24 interact, 25 torch, 26-34 belt slots,
    //35 belt scroll, 36 pda, 37 map, 38-53 inventory keys, 54-59 ship move w/s/d/a/up/down, 60 boosters,
    //61 mfm/dock, 62 rot/trans, 63/64 roll r/l, 65 yaw, 66 pitch, 67 camera, 68 interact held, 70 fire,
    //71 target, 72 zoom, 73 fore, 74 closest, 75-83 weapons, 84-89 shields, 90 boost reverse, 91 autobrake,
    //92-101 creative, 102/103 action3
    void getinputs()
    {
        if (key == null || bindings == null || datactrl.bindingdefaults == null)
        {
            return;
        }
        bool live = !texting;

        //on foot
        key.movw = live && bind(1);
        key.movs = live && bind(2);
        key.movd = live && bind(3);
        key.mova = live && bind(4);
        float movesens = Mathf.Max(Mathf.Max(bindvalue(1), bindvalue(2)), Mathf.Max(bindvalue(3), bindvalue(4)));
        key.movesensitivity = movesens > 0.01f ? Mathf.Clamp01(movesens) : 1f;
        key.crouch = live && bind(5);
        bool runheld = live && bind(6);
        if (datactrl.appsettings.preferences_shiftrun == 1)
        {
            if (runheld && !_runtoggleflipflop)
            {
                runningtoggle = !runningtoggle;
            }
            _runtoggleflipflop = runheld;
            key.run = runningtoggle;
        }
        else
        {
            key.run = runheld;
        }
        key.movup = live && bind(7);
        key.movdown = live && bind(8);
        key.jump = live && bind(9);
        key.movrotl = live && bind(10);
        key.movrotr = live && bind(11);
        key.lookvert = live ? bindvalue(12) : 0f;
        key.lookhoriz = live ? bindvalue(13) : 0f;
        //the chat closes only with return while typing
        key.chat = live ? bind(16) : (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter));
        key.use = live && bind(17);
        key.usedown = live && bind(18);
        key.inventory = live && bind(19);
        key.reload = live && bind(20);
        key.mags = live && bind(21);
        key.aim = live && bind(22);
        key.menu = bind(23);
        key.interact = live && bind(24);
        key.torch = live && bind(25);
        key.slot1 = live && bind(26);
        key.slot2 = live && bind(27);
        key.slot3 = live && bind(28);
        key.slot4 = live && bind(29);
        key.slot5 = live && bind(30);
        key.slot6 = live && bind(31);
        key.slot7 = live && bind(32);
        key.slot8 = live && bind(33);
        key.slot9 = live && bind(34);
        key.beltscroll = live ? bindvalue(35) : 0f;
        key.pda = live && bind(36);
        key.map = live && bind(37);

        //inventory
        key.invq = live && bind(38);
        key.inve = live && bind(39);
        key.inv3 = live && bind(40);
        key.craftalldown = key.inv3;
        key.inv4 = live && bind(41);
        key.invuse = live && bind(42);
        key.invs6 = live && bind(43);
        key.invs7 = live && bind(44);
        key.invs8 = live && bind(45);
        key.invs9 = live && bind(46);
        key.invd10 = live && bind(47);
        key.invd11 = live && bind(48);
        key.invd10up = bind(49);
        key.invd11up = bind(50);
        key.invd12 = live && bind(51);
        key.aimhold = live && bind(52);
        key.invdel13 = live && bind(53);

        //ship and vehicle
        key.smovw = live && bind(54);
        key.smovs = live && bind(55);
        key.smovd = live && bind(56);
        key.smova = live && bind(57);
        key.smovup = live && bind(58);
        key.smovdown = live && bind(59);
        key.boosters = live && bind(60);
        key.mfmdock = live && bind(61);
        key.toggletransrot = live && bind(62);
        key.rollr = live && bind(63);
        key.rolll = live && bind(64);
        key.yaw = live ? bindvalue(65) : 0f;
        key.pitch = live ? bindvalue(66) : 0f;
        key.togglecamera = live && bind(67);
        //held interact repeats (replenish) after a moment, until released when set to 1e10
        bool interactheld = live && bind(68);
        key.interactheldtime = interactheld ? key.interactheldtime + Time.deltaTime : 0f;
        key.interactheld = interactheld && key.interactheldtime > 0.3f && key.interactheldtime < 1e9f;
        key.fire = live && bind(70);
        key.target = live && bind(71);
        key.zoom = live && bind(72);
        key.togglefore = live && bind(73);
        key.getclosest = live && bind(74);
        key.weap1 = live && bind(75);
        key.weap2 = live && bind(76);
        key.weap3 = live && bind(77);
        key.weap4 = live && bind(78);
        key.weap5 = live && bind(79);
        key.weap6 = live && bind(80);
        key.weap7 = live && bind(81);
        key.weap8 = live && bind(82);
        key.weap9 = live && bind(83);
        key.shfore = live && bind(84);
        key.shaft = live && bind(85);
        key.shstar = live && bind(86);
        key.shport = live && bind(87);
        key.shdorsal = live && bind(88);
        key.shventral = live && bind(89);
        key.boostrev = live && bind(90);
        key.toggleautobrake = live && bind(91);

        //creative
        key.d1 = live && bind(92);
        key.d2 = live && bind(93);
        key.d3 = live && bind(94);
        key.d4 = live && bind(95);
        key.d5 = live && bind(96);
        key.d6 = live && bind(97);
        key.d7 = live && bind(98);
        key.d8 = live && bind(99);
        key.d9 = bind(100);
        key.d10 = live && bind(101);

        key.action3down = live && bind(102);
        key.action3 = live && bind(103);
    }

    //analog value of a binding: keys give 1, axes their value (times inverted)
    float bindvalue(int id)
    {
        int inverted = datactrl.bindingdefaults[id].inverted;
        float value = 0f;
        for (int set = 0; set < 3; set++)
        {
            int b = bindings[set, id];
            if (b > 0)
            {
                if (Input.GetKey((KeyCode)b) && Mathf.Abs(value) < 1f)
                {
                    value = 1f;
                }
            }
            else if (b < 0)
            {
                float a = Input.GetAxis("Axis " + (-b - 1)) * inverted;
                if (Mathf.Abs(a) > Mathf.Abs(value))
                {
                    value = a;
                }
            }
        }
        return value;
    }

    //state of a binding: isdown 0 held, 1 pressed this frame, 2 released this frame (axes use tempbindings for the last state)
    bool bind(int id)
    {
        DATA_Control.BindDefault def = datactrl.bindingdefaults[id];
        bool keyon = false;
        bool axison = false;
        bool hasaxis = false;
        for (int set = 0; set < 3; set++)
        {
            int b = bindings[set, id];
            if (b > 0)
            {
                KeyCode kc = (KeyCode)b;
                keyon |= def.isdown == 1 ? Input.GetKeyDown(kc) : def.isdown == 2 ? Input.GetKeyUp(kc) : Input.GetKey(kc);
            }
            else if (b < 0)
            {
                hasaxis = true;
                axison |= Input.GetAxis("Axis " + (-b - 1)) * def.inverted > 0.3f;
            }
        }
        if (!hasaxis || def.isdown == 0)
        {
            return keyon || axison;
        }
        bool was = tempbindings[id] == 1;
        tempbindings[id] = axison ? 1 : 0;
        return keyon || (def.isdown == 1 ? axison && !was : !axison && was);
    }

    //the cursor is free while a menu, the chat or an inventory is open
    public void mouselockcheck()
    {
        bool locked = netctrl.gamestage >= 5 && !gamepause && !texting && !interact.isinteracting
            && !refs.menu.logpanel.activeSelf && !refs.ui.startupoverlay.activeSelf
            && Application.platform != RuntimePlatform.Android;
        cursorlocked = locked;
        Cursor.lockState = locked ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !locked;
    }
    #endregion

    #region chat
    //chat line: "/dedi" to the server, "/" commands, else text to everyone
    public void onChatEntered(string text)
    {
        if (text == null)
        {
            return;
        }
        text = text.Trim();
        if (text.Length == 0)
        {
            return;
        }
        chattimer = 15;
        if (text.StartsWith("/dedi"))
        {
            if (netctrl.isserver)
            {
                printinchat(rundedicommand(text));
            }
            else if (netctrl.cansend)
            {
                netctrl.sendtoserver(new Msg_18_Dedicmd { text = text }, true);
            }
            return;
        }
        if (text.StartsWith("/"))
        {
            runcommand(text);
            return;
        }
        string line = datactrl.playerinfo.name + ": " + text;
        printinchat(line);
        if (netctrl.cansend)
        {
            Msg_10_Chat msg = new Msg_10_Chat { text = line, sender = datactrl.playerinfo.name };
            if (netctrl.isserver)
            {
                netctrl.sendtoclients(msg);
            }
            else
            {
                netctrl.sendtoserver(msg);
            }
        }
    }

    //voice commands (list in /voicecommands), acted on the ship the player is in
    public void onvoicerecognized(string text)
    {
        if (voicecmdlist == null)
        {
            voicecmdlist = new string[] { "red alert", "yellow alert", "no alert", "silence allarm", "fire boosters", "stop boosters",
                "forward mode", "reverse mode", "vertical mode", "fire gattlings", "fire rockets", "fire railguns", "fire cannons",
                "enable sensors", "disable sensors", "teleport ship", "teleport station", "teleport hostile", "teleport wreckage",
                "power up engines", "power up reactor", "power up weapons", "computer initiate selfdestruct sequence",
                "authorization delta nine", "cancel selfdestruct", "target hostile", "target friendly", "target neutral",
                "shields up", "shields down" };
        }
        text = text.ToLower().Trim();
        if (Array.IndexOf(voicecmdlist, text) < 0)
        {
            popuptext("Unknown voice command: " + text);
            return;
        }
        if (dockedidship < 0 || !gamectrl.ships.ContainsKey(dockedidship))
        {
            popuptext("Must be in a ship.");
            return;
        }
        SHIP_Control ship = gamectrl.ships[dockedidship];
        if (ship.shipfaction != playerfaction)
        {
            popuptext("Access denied.");
            return;
        }
        int voice = text == "shields up" ? 1 : text == "shields down" ? 2 : text == "fire boosters" ? 3 : text == "stop boosters" ? 4
            : text == "forward mode" ? 5 : text == "reverse mode" ? 6 : text == "vertical mode" ? 7 : text == "fire gattlings" ? 8
            : text == "fire rockets" ? 9 : text == "fire railguns" ? 10 : text == "fire cannons" ? 11 : text == "power up weapons" ? 12
            : text == "enable sensors" ? 13 : text == "disable sensors" ? 14 : -1;
        if (voice > 0)
        {
            ship.networkcommand("voice", voice, "", true);
        }
        else if (text == "red alert" || text == "yellow alert" || text == "no alert")
        {
            ship.networkcommand("setalarm", text == "red alert" ? 4 : text == "yellow alert" ? 3 : 2, "", true);
        }
        else if (text == "silence allarm")
        {
            ship.networkcommand("silencealarm", 0, "", true);
        }
        else if (text == "target hostile")
        {
            ship.cockpitcontrol(42);
        }
        else if (text == "computer initiate selfdestruct sequence")
        {
            selfdestructvoice = Time.time;
            cancelselfdestruct = false;
            popuptext("<color=red>Selfdestruct</color> requires authorization.");
            return;
        }
        else if (text == "authorization delta nine")
        {
            if (selfdestructvoice <= 0f || Time.time - selfdestructvoice > 30f)
            {
                popuptext("No sequence to authorize.");
                return;
            }
            selfdestructvoice = 0f;
            StartCoroutine(_selfdestruct(ship.shipid));
            return;
        }
        else if (text == "cancel selfdestruct")
        {
            cancelselfdestruct = true;
            selfdestructvoice = 0f;
            popuptext("Selfdestruct canceled.");
            return;
        }
        else
        {
            popuptext("Unable to comply.");
            return;
        }
        gamectrl.audiomanager("select");
    }

    IEnumerator _selfdestruct(int shipid)
    {
        for (int i = 10; i > 0; i--)
        {
            if (cancelselfdestruct)
            {
                yield break;
            }
            popuptitle("<color=red>Selfdestruct in " + i + "</color>");
            yield return new WaitForSeconds(1f);
        }
        if (!cancelselfdestruct && gamectrl.ships.ContainsKey(shipid))
        {
            gamectrl.ships[shipid].networkcommand("voice", 15, "", true);
        }
    }
    #endregion
}
