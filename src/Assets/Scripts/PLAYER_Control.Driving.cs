using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Steamworks;

public partial class PLAYER_Control : MonoBehaviour
{
    //helper for interactions - make sure its
#if false //InteractData is the class in PLAYER_Control.NestedTypes.cs
    public struct InteractData
    {
        public int entityid;
        public EntityType entitytype;
        public int blockid; //if its a blocktype of target
        public int blocktype; //if its a blocktype of target
        public Transform transform;
        public Collider coll;

        public enum EntityType
        {
            Nothing, //item interact , also used for first selection click
            Ship, Vehicle, Planet,Player, //main entities
            Item, Building, //block on entity
        }

        public void interactdone()
        {
            entityid = -1;
            blockid = -1;
            blocktype = -1;
            transform = null;
            coll = null;
            entitytype = EntityType.Nothing;
        }
    }
#endif

    void playermove_drive_old(float normtime)
    {
        if (drivecockpit_old == null || drivecockpit_old.Equals(null))
        {
            setmagboots(20);
            return;
        }
        //activate drive
        SHIP_Control shipctrl = drivecockpit_old.shipctrl;
        int state = shipctrl.cubes[drivecockpit_old.BLOCKID].state;
        int camtype = drivecockpit_old.thirdpersontype;

        bool candrive = ((state & 2) == 2) && camtype != 7; // console is powered and no weapon camera was selected
        if (candrive && drivelocked == false)//start locking drive
        {
            drivelocked = true;
            if (gamectrl.lockedblocks.ContainsKey("drive-" + shipctrl.shipid) == false)
            {
                gamectrl.lockedblocks.Add("drive-" + shipctrl.shipid, datactrl.playerinfo.name);
            }
            if (netctrl.cansend)
            {
                Msg_39_LockEntity msg = new Msg_39_LockEntity { lockstring = "drive" + shipctrl.shipid, lockvalue = datactrl.playerinfo.name, islock = true };
                if(netctrl.isserver)
                {
                    netctrl.sendtoclients(msg, true);
                } else
                {
                    netctrl.sendtoserver(msg, true);
                }
               
            }
        }
        else if (candrive == false && drivelocked)
        {
            //freeup drive
            if (gamectrl.lockedblocks.ContainsKey("drive-" + shipctrl.shipid))
            {
                gamectrl.lockedblocks.Remove("drive-" + shipctrl.shipid);
            }
            if (netctrl.cansend)
            {
                Msg_39_LockEntity msg = new Msg_39_LockEntity { lockstring = "drive" + shipctrl.shipid, lockvalue = datactrl.playerinfo.name, islock = false };
                if (netctrl.isserver)
                {
                    netctrl.sendtoclients(msg, true);
                }
                else
                {
                    netctrl.sendtoserver(msg, true);
                }
            }
        }

        bool isairlock = (state & 512) == 512; // console is of airlock door type

        if (state > 0)
        {
            int playerid = datactrl.playerinfo.playerid;
            //BUTTONS
            if (key.fire)
            {
                if (camtype != 9)
                {
                    COMP_Cockpit_Legacy cock = drivecockpit_old;
                    if (netctrl.isserver)
                    {
                        shipctrl.requestfire(false, playerid,
                           cock.weaponenabled(0), cock.weaponenabled(1), cock.weaponenabled(2), cock.weaponenabled(3), cock.weaponenabled(4)
                           );
                    }
                    else
                    {
                        if ((Time.realtimeSinceStartup - lastcommandtofire) > 0.33f) //only 3 times a second to prevent dow
                        {
                            lastcommandtofire = Time.realtimeSinceStartup;
                            netctrl.sendtoserver(new Msg_20_Requestfire
                            {
                                shipid = shipctrl.shipid,
                                playerid = playerid,
                                w1 = cock.weaponenabled(0) ? 1 : 0,
                                w2 = cock.weaponenabled(1) ? 1 : 0,
                                w3 = cock.weaponenabled(2) ? 1 : 0,
                                w4 = cock.weaponenabled(3) ? 1 : 0,
                                w5 = cock.weaponenabled(4) ? 1 : 0,
                            });
                        } 
                    }
                }
            }
            if (key.mfmdock )//multi function
            {
                if (camtype != 7) drivecockpit_old.pressButton(81, 0, playerid,true,false);
            }
            if (key.boosters)//boost
            {
                if (camtype != 7) drivecockpit_old.pressButton(80, 0, playerid,true,false);
            }
            if (key.togglefore)//toggle forw aft cam in third person view
            {
                drivecockpit_old.pressButton(13, 0, datactrl.playerinfo.playerid, true,false);
            }
            if (key.weap1)
            {
                drivecockpit_old.pressButton(26, 0, playerid,true,false);
            }
            if (key.weap2)
            {
                drivecockpit_old.pressButton(38, 0, playerid,true,false);
            }
            if (key.weap3)
            {
                drivecockpit_old.pressButton(28, 0, playerid,true,false);
            }
            if (key.weap4)
            {
                drivecockpit_old.pressButton(33, 0, playerid,true,false);
            }
            if (key.weap5)
            {
                drivecockpit_old.pressButton(35, 0, playerid,true,false);
            }
            if (key.weap6)
            {
                drivecockpit_old.pressButton(27, 0, playerid,true,false);
            }
            if (key.weap7)
            {
                drivecockpit_old.pressButton(27, 0, playerid,true,false);
            }
            if (key.weap8)
            {
                drivecockpit_old.pressButton(27, 0, playerid,true,false);
            }
            if (key.weap9)
            {
                drivecockpit_old.pressButton(27, 0, playerid,true,false);
            }
            if (key.shfore)
            {
                drivecockpit_old.pressButton(70, 0, playerid,true, false);
            }
            if (key.shaft)
            {
                drivecockpit_old.pressButton(71, 0, playerid, true, false);
            }
            if (key.shport)
            {
                drivecockpit_old.pressButton(72, 0, playerid, true, false);
            }
            if (key.shstar)
            {
                drivecockpit_old.pressButton(73, 0, playerid, true, false);
            }
            if (key.shdorsal)
            {
                drivecockpit_old.pressButton(74, 0, playerid, true, false);
            }
            if (key.shventral)
            {
                drivecockpit_old.pressButton(75, 0, playerid, true, false);
            }
            if (key.boostrev)
            {
                int buttonid = shipctrl.planettransform == null ?
                (shipctrl.systemstats[3, 14] == 1 ? 69 : 20)
                :
                (shipctrl.systemstats[3, 16] == 1 ? 24 : 25);
                drivecockpit_old.pressButton(buttonid, 0, playerid, true, false);
            }
            if (key.toggletransrot)
            {

                drivecockpit_old.pressButton(64, 0, playerid, true, false);

            }

            //CHANGE CAMERA
            int aftertype = camtype;
            if (key.togglecamera)
            {
                camtype++;
                StartCoroutine(drivecockpit_old.animdysplay());
            }
            if (camtype == 3 && (state & 4) == 0)
            {
                camtype++;
            }
            if (camtype == 4 && (state & 8) == 0)
            {
                camtype++;
            }
            if (camtype == 5 && (state & 16) == 0)
            {
                camtype++;
            }
            if (camtype == 6 && (state & 32) == 0)
            {
                camtype++;
            }
            if (camtype == 7)
            {
                if ((state & 64) == 0 || drivecockpit_old.activeanyweapons==false)
                {
                    camtype++;
                }
            }
            if (camtype == 8)
            {
                if (shipctrl.targettr == null || (state & 128) == 0)
                {
                    camtype++;
                }
            }
            if (camtype == 9)
            {
                if (shipctrl.dockport < 0 || shipctrl.systemstats[5, 65] == 0 || (state & 256) == 0)
                {
                    camtype++;
                }
            }
            if (camtype > 9)
            {
                camtype = 3;
            }
            // second try - to prevent infinite loops repeat validity check if camera is valid
            if (camtype == 3 && (state & 4) == 0)
            {
                camtype++;
            }
            if (camtype == 4 && (state & 8) == 0)
            {
                camtype++;
            }
            if (camtype == 5 && (state & 16) == 0)
            {
                camtype++;
            }
            if (camtype == 6 && (state & 32) == 0)
            {
                camtype++;
            }
            if (camtype == 7)
            {
                if ((state & 64) == 0 || drivecockpit_old.activeanyweapons == false)
                {
                    camtype++;
                }
            }
            if (camtype == 8)
            {
                if (shipctrl.targettr == null || (state & 128) == 0)
                {
                    camtype++;
                }
            }
            if (camtype == 9)
            {
                if (shipctrl.dockport < 0 || shipctrl.systemstats[5, 65] == 0 || (state & 256) == 0)
                {
                    camtype++;
                }
            }
            if (camtype > 9)
            {
                camtype = 3;
            }
            if (aftertype != camtype)
            {
                drivecockpit_old.thirdpersontype = camtype;
                drivecockpit_old.cmd(CMD.UPDMAINPANEL, 0, 0);
                StartCoroutine(drivecockpit_old.animdysplay());
                if (camtype > 2 && camtype < 6)
                {
                    drivecockpit_old.pressButton(-12, 0, playerid, true,false);
                }
            }
            //SETUP TP CAMERA

            Transform seat = drivecockpit_old.screensroot;
            Transform target = refs.pl.head;

            if (camtype == 3)
            {
                target.localPosition = new Vector3(0, 1.2f, 0.043f);
                target.localRotation = Quaternion.identity;
            }
            else if (camtype == 4)//flu
            {
                Transform xz = shipctrl.rdpersplace;
                xz.parent.localEulerAngles = Vector3.zero;
                xz.localPosition = new Vector3(0, 6f, -25f);
                xz.localEulerAngles = Vector3.zero;
                target.position = xz.position;
                target.rotation = xz.rotation;
            }
            else if (camtype == 5 || camtype == 6 || camtype == 8)//true flu
            {
                Transform xz = shipctrl.rdpersplace;
                if (camtype == 5 || camtype == 6)
                {
                    if (!isairlock)
                    {
                        Vector3 tpan = xz.parent.localEulerAngles + new Vector3(-key.pitch, key.yaw, 0) * 2;
                        if (tpan.x > 180)
                        {
                            tpan.x -= 360;
                        }
                        tpan.x = Mathf.Clamp(tpan.x, -80, 80);
                        tpan.z = 0;
                        xz.parent.localEulerAngles = tpan;
                        drivecockpit_old.thirdpersonrotation = xz.parent.eulerAngles;

                    }
                    else
                    {

                        Vector3 tpan = drivecockpit_old.thirdpersonrotation + new Vector3(-key.pitch, key.yaw, 0) * 2;
                        if (tpan.x > 180)
                        {
                            tpan.x -= 360;
                        }
                        tpan.x = Mathf.Clamp(tpan.x, -80, 80);
                        tpan.z = 0;
                        xz.parent.eulerAngles = tpan;
                        drivecockpit_old.thirdpersonrotation = tpan;
                    }
                }
                else if (camtype == 8)
                {
                    xz.parent.LookAt(shipctrl.targettr, shipctrl.transf.up);
                }
                //zoom control
                if (Input.GetKey(KeyCode.DownArrow) || key.beltscroll < -0.01f)
                {
                    Vector3 pos = xz.localPosition - new Vector3(0, 0, 0.2f * normtime - key.beltscroll * 30);
                    if (pos.z < -70)
                    {
                        pos.z = -70;
                    }
                    xz.localPosition = pos;

                }
                else if (Input.GetKey(KeyCode.UpArrow) || key.beltscroll > 0.01f)
                {
                    Vector3 pos = xz.localPosition + new Vector3(0, 0, 0.2f * normtime + key.beltscroll * 30);
                    if (pos.z > -10)
                    {
                        pos.z = -10;
                    }
                    xz.localPosition = pos;

                }
                if (Input.GetKey(KeyCode.LeftArrow))
                {
                    Vector3 pos = xz.localPosition + new Vector3(0, 0.1f * normtime, 0);
                    if (pos.y > 10)
                    {
                        pos.y = 10;
                    }
                    xz.localPosition = pos;
                }
                else if (Input.GetKey(KeyCode.RightArrow))
                {
                    Vector3 pos = xz.localPosition + new Vector3(0, -0.1f * normtime, 0);
                    if (pos.y < -2)
                    {
                        pos.y = -2;
                    }
                    xz.localPosition = pos;
                }
                if ((state & 2048) != 2048)
                {

                    key.yaw = ((key.smova ? -1 : 0) + (key.smovd ? 1 : 0)) * normtime;
                    key.pitch = ((key.smovs ? -1 : 0) + (key.smovw ? 1 : 0)) * normtime;
                    key.smova = false;
                    key.smovd = false;
                    key.smovs = false;
                    key.smovw = false;
                }
                else
                {
                    key.yaw = 0;
                    key.pitch = 0;
                }
                target.position = xz.position + shipctrl.transf.up * 1.15f;
                target.rotation = xz.rotation;
                if (camtype == 6 || camtype == 8)
                {
                    shipctrl.aimturrets(shipctrl.transf.InverseTransformPoint(target.position + target.forward * 400), false, drivecockpit_old.activeweapons, true);
                }

            }
            else if (camtype == 7)
            {
                if (key.boosters)
                {
                    drivecockpit_old.cmd(CMD.COCKPITNEWTYPE, 0, 0, true);
                }
                if (key.mfmdock)
                {
                    drivecockpit_old.cmd(CMD.COCKPITNEWTURRET, 0, 0, true);
                }
                COMP_Turret turrcomp = drivecockpit_old.turretscript;
                if (turrcomp == null || turrcomp.rotor2 == null)
                {
                    drivecockpit_old.cmd(CMD.COCKPITNEWTYPE, 0, 0, true);
                    turrcomp = drivecockpit_old.turretscript;
                }
                if (turrcomp == null || turrcomp.rotor2 == null)
                {
                    target.localPosition = new Vector3(0, 1.2f, 0.043f);
                    target.localRotation = Quaternion.identity;
                }
                else
                {
                    //aim turret with pitch yaw
                    drivecockpit_old.cmd(CMD.COCKPITAIM, Mathf.RoundToInt(key.pitch * -10000), Mathf.RoundToInt(key.yaw * 10000), isairlock);

                    target.position = turrcomp.rotor2.position + turrcomp.rotor2.up * 0.35f;
                    target.rotation = turrcomp.rotor2.rotation;
                }
            }
            else if (camtype == 9)
            {
                Transform port = shipctrl.cubes[shipctrl.dockport].cube.transform;//use position in world -cached port to allow vehicle movement
                target.position = port.position + port.forward * 1.5f + port.up * 0.5f + port.right * -0.5f;
                target.rotation = port.rotation;
            }
            seat.position = target.position;
            seat.rotation = target.rotation;

            //mouse look - if not airvehicle

            if (candrive)
            {

                if (key.smovw || key.smovs || key.smovd || key.smova || key.rolll || key.rollr || key.smovup || key.smovdown || Mathf.Abs(key.yaw) > 0.001f || Mathf.Abs(key.pitch) > 0.001f)
                {
                    shipctrl.shipmove(key);
                }
            }

            if (key.getclosest)
            {
                shipctrl.cockpitcontrol(42);
            }

            //POINTER CENTER IF CLICK SPECIAL MODE
            if (key.target)
            {
                shipctrl.shipmoveaim(); ;
            }
        }

    }

    void playermove_drive(float normtime)
    {
        if (drivecockpit == null || drivecockpit.Equals(null))
        {
            setmagboots(20);
            return;
        }


        bool cantdrive = drivecockpit.cmd(CMD.ISACTIVE);
        if (!cantdrive)
            return;
        bool candrive = drivecockpit.cmd(CMD.CANDRIVE);

        if (candrive && drivelocked == false)//start locking drive
        {
            drivelocked = true;
            if (gamectrl.lockedblocks.ContainsKey("drive-" + drivecockpit_ship.shipid) == false)
            {
                gamectrl.lockedblocks.Add("drive-" + drivecockpit_ship.shipid, datactrl.playerinfo.name);
            }
            if (netctrl.cansend)
            {
                Msg_39_LockEntity msg = new Msg_39_LockEntity { lockstring = "drive" + drivecockpit_ship.shipid, lockvalue = datactrl.playerinfo.name, islock = true };
                if (netctrl.isserver)
                {
                    netctrl.sendtoclients(msg, true);
                }
                else
                {
                    netctrl.sendtoserver(msg, true);
                }
            }
        }
        else if (candrive == false && drivelocked)
        {
            //freeup drive
            if (gamectrl.lockedblocks.ContainsKey("drive-" + drivecockpit_ship.shipid))
            {
                gamectrl.lockedblocks.Remove("drive-" + drivecockpit_ship.shipid);
            }
            if (netctrl.cansend)
            {
                Msg_39_LockEntity msg = new Msg_39_LockEntity { lockstring = "drive" + drivecockpit_ship.shipid, lockvalue = datactrl.playerinfo.name, islock = false };
                if (netctrl.isserver)
                {
                    netctrl.sendtoclients(msg, true);
                }
                else
                {
                    netctrl.sendtoserver(msg, true);
                }
            }
        }
        int playerid = datactrl.playerinfo.playerid;

        //throw key
        drivecockpit.cmd(CMD.DRIVE, 0, playerid);

    }










    public void searchforparent()
    {
        int ship = dockedidship;
        dockedidvehicle = -1; //position in vehicles
        dockedidship = -1; //position in ships

        playershipoxygen = planethaso2 ? 999999 : 0;
        Vector3 toncisearch = magboots == 6 ? refs.pl.transf.position : refs.pl.head.position;
        foreach (IVehicle vehi2 in gamectrl.vehicles.Values)
        {
            int ii = vehi2.isposinside(toncisearch);
            if (ii == -1)
            {
                selectrotateto = vehi2.gameobject;
                dockedidvehicle = vehi2.vehicleid;
                playershipoxygen = 0;
                if(transf.parent != vehi2.transf)
                {
                    if (magboots != 9 && magboots != 0) //gravity
                    {
                        rotatetoid();
                    }
                    transf.parent = vehi2.transf;

                }
                break;
            }
            else if (ii > -1)
            {
                if(vehi2.vehicletype == 1)
                {
                    playershipoxygen = maxsuito2;
                }
                dockedidvehicle = vehi2.vehicleid;
                selectrotateto = vehi2.gameobject;
                if(transf.parent != vehi2.transf)
                {
                    transf.parent = vehi2.transf;
                    if (magboots != 9 && magboots != 0) //gravity
                    {
                        rotatetoid();
                    }
                }
                break;
            }
        }
        if (dockedidvehicle == -1)
        {
            foreach (SHIP_Control ca in gamectrl.ships.Values)
            {
                int ii = ca.isposinside(toncisearch);
                if (ii > -1)
                {
                    playershipoxygen = (ii % 1000 / 100f) * maxsuito2;
                    if (transf.parent != ca.gameObject.transform)
                    {
                        transf.parent = ca.gameObject.transform;
                        selectrotateto = ca.gameObject;
                        //USE GRAVITY FOR COOL ROTATION - function rotates all players to face correctly
                        if (magboots != 9 && magboots != 0) //gravity
                        {
                            rotatetoid();
                        }
                    }
                    dockedidship = ca.shipid;
                    break;
                }
            }
        }
        if (dockedidship == -1 && dockedidvehicle == -1)
        {
            if (transf.parent != gamectrl.gamelists[2].transform)
            {
                transf.parent = gamectrl.gamelists[2].transform;
            }
        }
        if (ship != dockedidship) //new external command clear target
        {
            countshipitems();
            canvctrl.updateinventory();
            //disconnected cleanly from ship by disconnecting
            if (dockedidship == -1 && gamectrl.ships.ContainsKey(ship) == true)
            {
                SHIP_Control sca = gamectrl.ships[ship];
                if (sca.rb.linearVelocity.magnitude > 25)
                {
                    transf.position = sca.transf.position;
                    popuptext("Good thing you just imagined you fell from the ship.");
                    searchforparent();
                }
            }
        }

        if (ship != dockedidship && dockedidship > -1) // isnewship
        {
            SHIP_Control sca = gamectrl.ships[dockedidship];
            gamectrl.checkmission("enter", 0, 1, sca.shipclass, new Vec3(transf.position));

            if (sca.isexplored == false)
            {
                sca.networkcommand("explore", 1, "", true);
            }
        }
        //GIVE SHIP MOVEMENT TO PLAYER
        if (ship != dockedidship && dockedidship == -1 && dockedidvehicle == -1 && gamectrl.ships.ContainsKey(ship))
        {
            localrb.linearVelocity += gamectrl.ships[ship].rb.linearVelocity;
        }
    }




    // Animations -- shared for other players
    void animboobing()
    {
        animtimehand += Time.fixedDeltaTime * (astatewalk ? 2 : 0.1f) * (astaterun ? 2.5f : 1);
        if (animtimehand > 2) animtimehand -= 2;
        float t = animtimehand % 2;
        float m = animtimehand % 1;
        float a = astatepda ? 0 : astatezoom ? 0.04f : 1;

        if (t > 1) t = 2 - t;
        if (m > 0.5f) m = 1 - m;
        t -= 0.5f; m -= 0.25f;
        refs.pl.hand.localPosition = new Vector3(t * 0.03f * a, m * 0.008f * a, 0);
        bool s = false;
        if (animhelmetx > 0.001f)
        {
            if (animhelmetx > 30) animhelmetx *= 0.8f;
            animhelmetx *= 0.8f;
            s = true;
        }
        else if (animhelmetx < -0.001f)
        {
            if (animhelmetx < -30) animhelmetx *= 0.8f;
            animhelmetx *= 0.8f;
            s = true;
        }
        if (animhelmety > 0.001f)
        {
            if (animhelmety > 30) animhelmety *= 0.8f;
            animhelmety *= 0.8f;
            s = true;
        }
        else if (animhelmety < -0.001f)
        {
            if (animhelmety < -30) animhelmety *= 0.8f;
            animhelmety *= 0.8f;
            s = true;
        }
        if (s)
        {
            refs.pl.helmet.localRotation = Quaternion.Euler(-animhelmetx, animhelmety, 0);
            refs.pl.hand.localRotation = Quaternion.Euler(-animhelmetx / 2, animhelmety / 2, 0);
        }
    }


    //NETWORKING
    public int[] networkupdate(bool bypass = false)
    {
        if (netctrl.gamestage < GameStage.Sandbox)
        {
            return null;
        }
        Vector3 pos = transf.localPosition;
        Vector3 rot = transf.localEulerAngles;
        float aan = refs.pl.head.localEulerAngles.x;
        if (aan > 180) aan -= 360;
        int headrot = Mathf.Clamp(Mathf.RoundToInt(aan) + 90, 70, 130);
        if (bypass || pos.isDifferent(netpos, 0.01f) || rot.isDifferent(netrot, 0.1f) || headrot != netheadrot || cachedmphp != (100 - (int)playerhealth))
        {
            netpos = pos;
            netrot = rot;
            cachedmphp = (100 - (int)playerhealth);
            netheadrot = headrot;
            bool notexterior = dockedidship > -1 || dockedidvehicle > -1;
            Vec3 ct = gamectrl.univ.center3;
            pos *= 100;
            return new int[] { Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y), Mathf.RoundToInt(pos.z), //localpos
                Mathf.RoundToInt(rot.x),Mathf.RoundToInt(rot.y), Mathf.RoundToInt(rot.z), //rotation[3] 
                notexterior ? 0 : (int)ct.x, notexterior ? 0 : (int)ct.y, notexterior ? 0 : (int)ct.z, 
                headrot, //headrotation
                dockedidship, //dockedidship -1 if not
                dockedidvehicle, //--id of vehicle -1 if not
                cachedmphp //--Hp of player
            };
        }
        else
        {
            return null;
        }

    }


    public void networkcomands(string type)
    {
        if ((netctrl.ismultiplayer && netctrl.cansend == false) || netctrl.gamestage < GameStage.Sandbox) return;
        if (type == "updinv")
        {
            if (netctrl.isserver == false && netctrl.cansend)
            {
                Msg_25_Updplinv msg = new Msg_25_Updplinv();
                msg.back = serializeitems(inv[2]);
                msg.belt = serializeitems(inv[1]);
                msg.suit = serializeitems(inv[3]);
                netctrl.sendtoserver(msg, true);
                issyncinginv = false;
            }
        }
        else if (type == "updcargoblock")
        {
            countshipitems();
            if (netctrl.cansend)
            {
                Msg_24_Upshipdinv msg = new Msg_24_Upshipdinv();
                msg.shipid = interact.entityid;
                msg.blockid = interact.blockid;
                msg.cargosize = datactrl.blockiddata[interact.blocktype].inventorysize;
                msg.dodialog = (inventorydialogcargo1 != null);
                msg.doinv = inv[4] != null;
                msg.domiss = (inventorymisscargo1 != null);
                msg.inv = inv[4] == null ? null : serializeitems(inv[4]);
                msg.miss = inventorymisscargo1 == null ? null : inventorymisscargo1.ToArray();
                msg.dialogs = inventorydialogcargo1 == null ? null : inventorydialogcargo1.ToArray();

                if(netctrl.isserver)
                {
                    netctrl.sendtoclients(msg, true);
                }
                else
                {
                    netctrl.sendtoserver(msg, true);
                }
            }
            //clear for download
            gamectrl.ships[interact.entityid].templatemiss = "";
            gamectrl.ships[interact.entityid].templatedialog = "";
        }
        else if (type == "updcargovehi")
        {
            if (netctrl.cansend)
            {
                Msg_40_Upvehidinv msg = new Msg_40_Upvehidinv();
                msg.vehiid = interact.entityid;
                msg.inv = inv[4] == null ? null : serializeitems(inv[4]);
                msg.invid = interact.blockid;
                if (netctrl.isserver)
                {
                    netctrl.sendtoclients(msg, true);
                }
                else
                {
                    netctrl.sendtoserver(msg, true);
                }
            }
        }
        else if (type == "updsuit" || type == "updmags" || type == "updbelt" || type == "updlight" || type == "use" || type == "press")
        {
            if (netctrl.cansend)
            {
                Msg_9_Updplayerstats msg = new Msg_9_Updplayerstats();
                msg.suit = suiton;
                msg.mags = poseformp;
                msg.light = flashlighton;
                msg.helditemid = (type == "updbelt" || type == "use") ? lastequipitem : -1;
                msg.trigger = type == "press" ? 2 : (type == "use" ? 1 : -1);
                if (netctrl.isserver)
                {
                    netctrl.sendtoclients(msg, true);
                }
                else
                {
                    netctrl.sendtoserver(msg, true);
                }
            }
        }
        else if (type == "fire")
        {
            if (netctrl.cansend)
            {
                Msg_9_Updplayerstats msg = new Msg_9_Updplayerstats();
                msg.suit = suiton;
                msg.light = flashlighton;
                msg.trigger = 4;
                if (netctrl.isserver)
                {
                    netctrl.sendtoclients(msg, true);
                }
                else
                {
                    netctrl.sendtoserver(msg, true);
                }
            }
        }
        else if (type == "updstats")
        {
            if (netctrl.isserver == false && netctrl.cansend)
            {
                Msg_28_Updplstats msg = new Msg_28_Updplstats
                {
                    p = new int[] { Mathf.RoundToInt(playerfood), Mathf.RoundToInt(playerhealth), Mathf.RoundToInt(playerwater), Mathf.RoundToInt(playertoilet), Mathf.RoundToInt(playermorale), Mathf.RoundToInt(playersleep), Mathf.RoundToInt(playersuitoxygen) }
                };
                netctrl.sendtoserver(msg, true);
            }
        }
    }




    IEnumerator delaysaveinventory()
    {
        issyncinginv = true;
        yield return new WaitForSeconds(2f);
        if (issyncinginv)
        {
            if (netctrl.gamestage == GameStage.Sandbox)
            {
                networkcomands("updinv");
            }
            issyncinginv = false;
        }
    }
}
