/*
 * Ship weapon turret block that opens and closes with the ship's weapon buttons and aims a yaw
 * rotor and a pitch rotor at a point within pitch limits. It tests whether its own ship blocks the
 * line of fire and, on the server, fires projectiles or a hook. init reads the block type's
 * sounds, animations and weapon data and subscribes to button changes; aim, resetaim and
 * checkobstruction keep the public facing flags current. A TURRETFIRE command runs fire or
 * firehook, and both play their effects through the SYNCSTATE command locally and send the same
 * state to clients in Msg_49_SyncCompState.
 */
using System;
using UnityEngine;

public class COMP_Turret : IComp
{
    public int BLOCKTYPE { get; private set; }
    public int BLOCKID { get; private set; }
    private SHIP_Control shipctrl;
    private GameObject gameObject;
    private int projtype = 1;
    private int fragmentcount = 1;
    private float dmgmulty1 = 1;
    private float dmgmulty2 = 1;
    private float dmgmulty3 = 1;
    private float dmgmulty4 = 1;
    private string animopen = "";
    private string animfire = "";
    private string animclose = "";
    private string soundopen = "";
    private string soundfire = "";
    private string soundclose = "";
    /// <summary>
    /// True while open. Button changes act only on a transition, so open and close effects are not
    /// replayed, and aim refuses to move a closed turret.
    /// </summary>
    private bool extended;
    private int layercheck = 1;
    private GAME_Control gamectrl;
    private DATA_Control datactrl;
    private NETWORK_Control netctrl;
    private PLAYER_Control plctrl;
    private Rigidbody shiprb;
    public Transform rotor1;
    public Transform rotor1doors;
    public Transform rotor2;
    private Transform transf;
    private int bouncechance;
    private bool ishook;
    private int layermaskhook = 1;
    /// <summary>
    /// Offset into the systemstats columns for this turret's buttons, taken as the weapon data's
    /// shipbuttonset modulo 100, so 150 gives 50.
    /// </summary>
    private int weaponstatebaseid = 50;
    /// <summary>
    /// Set by aim and resetaim: facingforward when the aimed button is off, facingtarget when the
    /// last aim stayed within the pitch limits, and forwardclear from the obstruction check made in
    /// resetaim.
    /// </summary>
    public bool facingforward;
    public bool facingtarget = true;
    public bool forwardclear = true;
    public int grididammo;
    public int grididammosecondary;
    public float lastfire = -5;
    public float reloadtime = 1;
    public int consummedammopershot = 1;
    public int consummedammopershotsecondary;
    public int maxrange = 99999;
    /// <summary>
    /// Muzzle offset along rotor2's forward axis; it is both the projectile spawn point and the
    /// start of the obstruction ray.
    /// </summary>
    private float projectilepositionz = 0.7f;

    public void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype)
    {
        this.BLOCKTYPE = blocktype;
        this.BLOCKID = index;
        this.shipctrl = _shipctrl;
        gameObject = _gameObject;
        transf = gameObject.transform;
        gamectrl = shipctrl.getGamectrl();
        datactrl = shipctrl.getDatactrl();
        netctrl = shipctrl.getNetctrl();
        plctrl = shipctrl.getPlctrl();
        // The prefab must follow this layout: child 0 is rotor1 (yaw) with rotor2 (pitch) as its
        // first child, and child 1 is the door part that copies rotor1's yaw.
        rotor1 = transf.GetChild(0);
        rotor2 = rotor1.GetChild(0);
        rotor1doors = transf.GetChild(1);
        shiprb = shipctrl.rb;

        Data_Block block = datactrl.blockiddata[BLOCKTYPE];
        // Sounds and animations are positional comma lists in the order open, fire, close; entries
        // that are absent stay empty strings, and the Length checks later skip them.
        string[] sounds = block.sounds.Split(',');
        if (sounds.Length > 0)
        {
            soundopen = sounds[0];
        }
        if (sounds.Length > 1)
        {
            soundfire = sounds[1];
        }
        if (sounds.Length > 2)
        {
            soundclose = sounds[2];
        }
        string[] anims = block.animations.Split(',');
        if (anims.Length > 0)
        {
            animopen = anims[0];
        }
        if (anims.Length > 1)
        {
            animfire = anims[1];
        }
        if (anims.Length > 2)
        {
            animclose = anims[2];
        }

        Data_Block_Weapdata data = block.blockweapondata;
        if (data != null)
        {
            grididammo = data._ammogrid;
            grididammosecondary = data._ammogridsecondary;
            reloadtime = data.reloadtime;
            consummedammopershot = data.ammopershot;
            consummedammopershotsecondary = data.ammopershotsecondary;
            dmgmulty1 = data.dmgmulty;
            // The damage multiplier, chance and speed become the projectile's multy1 to multy3,
            // and spread becomes the random rotation range, in degrees, that fire applies.
            dmgmulty2 = data.dmgchance;
            dmgmulty3 = data.dmgspeed;
            dmgmulty4 = data.spread;
            weaponstatebaseid = data.shipbuttonset % 100;
            ishook = data.firehook;
            maxrange = block.blockweapondata.maxrange;
            // Fragment count, shield bounce chance and projectile type keep their defaults when
            // the ammo item has no projectile data.
            if (data._ammoitem.projectile != null)
            {
                Data_Item_Projectile proj = data._ammoitem.projectile;
                fragmentcount = proj.fragments;
                bouncechance = proj.shieldbouncechange;
                projtype = data._ammoitem.index;
            }
            projectilepositionz = data.projectilepositionz;
        }
        else
        {
            Debug.LogWarning("Missing turret data for block " + block.name);
        }

        // layercheck limits the obstruction ray to ship parts and shields; layermaskhook is the
        // set of layers the hook ray can hit.
        layercheck = LayerMask.GetMask(new string[] { "ShipHull", "ShipWall", "ShipInt", "Shield" });
        layermaskhook = LayerMask.GetMask(new string[] { "HookGun", "ShipWall", "ShipHull", "Asteroid", "Shield", "VehicleRB" });

        shipctrl.onButtonsChangedCommand += onbuttonschanged;
        // When the ship has already loaded, the current button state is applied at once instead of
        // waiting for the next change event.
        if (shipctrl.shipwasloaded2)
        {
            onbuttonschanged((int)ShipWeaponControlShid.wpset);
        }
    }

    private void onbuttonschanged(int buttonset)
    {
        // Only the weapon button set concerns turrets; changes to other sets are ignored.
        if (buttonset != (int)ShipWeaponControlShid.wpset)
        {
            return;
        }
        // This turret's open button sits at column open + weaponstatebaseid of the wpset row, and
        // a value of 1 means open.
        bool activate = shipctrl.systemstats[(int)ShipWeaponControlShid.wpset, (int)WeaponControlBtn.open + weaponstatebaseid] == 1;
        if (!extended && activate)
        {
            if (soundopen.Length > 0)
            {
                gamectrl.audiomanager3d(soundopen, 7, transf, default, 3);
            }
            if (animopen.Length > 0)
            {
                gamectrl.addanimation(animopen, gameObject, true);
            }
            extended = true;
            // Opening points the turret forward and records whether that line is clear.
            resetaim();
        }
        else if (extended && !activate)
        {
            if (soundclose.Length > 0)
            {
                gamectrl.audiomanager3d(soundclose, 7, transf, default, 3);
            }
            if (animclose.Length > 0)
            {
                gamectrl.addanimation(animclose, gameObject, true);
            }
            extended = false;
        }
    }

    public bool cmd(CMD cmd, int data1, int data2, bool data3)
    {
        if (cmd == CMD.TURRETFIRE)
        {
            // Firing runs only on the server; a client that receives TURRETFIRE logs a warning and
            // returns.
            if (!netctrl.isserver)
            {
                Debug.LogWarning("Client side firing is not implemented.");
                return true;
            }
            if (ishook)
            {
                firehook();
            }
            else
            {
                fire(data2, data3);
            }
        }
        else if (cmd == CMD.SYNCSTATE)
        {
            // data1 is the hook distance sent by firehook: a positive value stretches rotor2's
            // first child along z to that length, while 0 (sent by fire) leaves its scale alone.
            if (data1 > 0)
            {
                rotor2.GetChild(0).localScale = new Vector3(1, 1, (float)data1);
            }
            if (animfire.Length > 0)
            {
                gamectrl.addanimation(animfire, gameObject, false);
            }
            if (soundfire.Length > 0)
            {
                gamectrl.audiomanager3d(soundfire, 10, transf, default, 3);
            }
        }
        return true;
    }

    public bool aim(Vector3 position)
    {
        if (!extended)
        {
            return false;
        }
        // With the aimed button off, the requested point is replaced by one 1000 units ahead of
        // the ship, so the turret faces forward.
        if (shipctrl.systemstats[(int)ShipWeaponControlShid.wpset, (int)WeaponControlBtn.aimed + weaponstatebaseid] == 0)
        {
            position = shipctrl.transf.position + shipctrl.transf.forward * 1000;
            facingforward = true;
        }
        else
        {
            facingforward = false;
        }
        // A single look rotation from rotor2's position drives every part: rotor1 keeps only its
        // yaw, the doors copy that yaw, and rotor2 takes the full rotation before its pitch is
        // checked.
        Quaternion rotation = Quaternion.LookRotation((position - rotor2.position).normalized, transf.up);
        rotor1.rotation = rotation;
        rotor1.localEulerAngles = new Vector3(0, rotor1.localEulerAngles.y, 0);
        rotor1doors.localEulerAngles = rotor1.localEulerAngles;
        rotor2.rotation = rotation;
        // Pitch is shifted so that the allowed window is one range: x below 90 gets 360 added,
        // giving 270..380, which runs from straight up to 20 degrees down. For example, 15 becomes
        // 375 and is kept, 30 becomes 390 and is clamped to 380, and 200 is clamped to 270; each
        // clamp makes aim return false.
        Vector3 euler = rotor2.localEulerAngles;
        if (euler.x < 90)
        {
            euler.x = euler.x + 360;
        }
        if (euler.x < 270 || euler.x > 380)
        {
            // On a clamp, rotor2 is left with pitch only, relative to rotor1, which already
            // carries the yaw.
            rotor2.localEulerAngles = new Vector3(Mathf.Clamp(euler.x, 270, 380), 0, 0);
            facingtarget = false;
            return false;
        }
        facingtarget = true;
        return true;
    }

    public void resetaim()
    {
        // facingtarget and facingforward are forced true afterwards, whatever aim returned.
        aim(shipctrl.transf.position + shipctrl.transf.forward * 1000);
        forwardclear = !checkobstruction();
        facingtarget = true;
        facingforward = true;
    }

    public bool checkobstruction()
    {
        // A closed turret counts as obstructed.
        if (!extended)
        {
            return true;
        }
        // Casts a 15 unit ray from the muzzle point along rotor2's forward axis.
        return checkobstruction(rotor2.position + rotor2.forward * projectilepositionz, 15);
    }

    private bool checkobstruction(Vector3 startpos, int checklength)
    {
        if (!extended)
        {
            return true;
        }
        // Returns true when the first hit in layercheck blocks the shot: a part of its own ship,
        // any non-shield object outside the known name prefixes, or another ship's shield. No hit
        // means the line is clear.
        if (Physics.Raycast(startpos, rotor2.forward, out RaycastHit hit, checklength, layercheck))
        {
            GameObject collisionobj = hit.collider.gameObject;
            if (collisionobj.name.StartsWith("SUBCOMP-"))
            {
                // Walks up the parents looking for an ancestor named SHIP-<this shipid>-. The
                // topmost transform is never tested, because the loop stops at a transform with no
                // parent. Parts of other ships return false, so only the turret's own ship
                // obstructs.
                Transform parent = collisionobj.transform;
                while (parent.parent != null)
                {
                    if (parent.gameObject.name.StartsWith("SHIP-" + shipctrl.shipid + "-"))
                    {
                        return true;
                    }
                    parent = parent.parent;
                }
                return false;
            }
            else if (collisionobj.name.StartsWith("COMP-") || collisionobj.name.StartsWith("DECK-") || collisionobj.name.StartsWith("WALL-") || collisionobj.name.StartsWith("HULL-"))
            {
                // Same ancestor walk as for SUBCOMP- objects.
                Transform parent = collisionobj.transform;
                while (parent.parent != null)
                {
                    if (parent.gameObject.name.StartsWith("SHIP-" + shipctrl.shipid + "-"))
                    {
                        return true;
                    }
                    parent = parent.parent;
                }
                return false;
            }
            else if (!collisionobj.name.StartsWith("SHIELD-"))
            {
                return true;
            }
            // A shield's ship id is the second dash-separated field of its grandparent's name, so
            // a name like X-12-Y gives 12. Another ship's shield obstructs; the turret's own
            // shield is passed through by a 3 unit recheck that starts 0.1 beyond the hit point.
            return int.Parse(collisionobj.transform.parent.parent.gameObject.name.Split('-')[1]) != shipctrl.shipid || checkobstruction(hit.point + rotor2.forward * 0.1f, 3);
        }
        return false;
    }

    private void fire(int playerid, bool passfriendly)
    {
        if (!extended)
        {
            return;
        }
        // The effects play here directly, and clients receive state 0, which plays the fire
        // animation and sound without changing the hook scale.
        cmd(CMD.SYNCSTATE, 0, 0, true);
        netctrl.sendtoclients(new Msg_49_SyncCompState() { blockid = BLOCKID, shipid = shipctrl.shipid, state = 0 });
        Quaternion rotation = rotor2.rotation;
        // rotation is not reset per fragment, so each fragment's random spread adds to the
        // previous one's; with spread 2, each axis moves up to 2 degrees either way per fragment.
        for (int index = 0; index < fragmentcount; index++)
        {
            if (dmgmulty4 > 0.01f)
            {
                rotation *= Quaternion.Euler(UnityEngine.Random.Range(-dmgmulty4, dmgmulty4), UnityEngine.Random.Range(-dmgmulty4, dmgmulty4), UnityEngine.Random.Range(-dmgmulty4, dmgmulty4));
            }
            // Integer Random.Range(0, 100) gives 0..99, so bouncechance acts as a percentage: with
            // 25, rolls from 0 to 24 bounce.
            bool shieldbounce = bouncechance > UnityEngine.Random.Range(0, 100);
            // The ship's target is passed only when this turret's locktarget button is 1; -1 means
            // no target.
            int tid = shipctrl.systemstats[(int)ShipWeaponControlShid.wpset, (int)WeaponControlBtn.locktarget + weaponstatebaseid] == 1 ? shipctrl.targetid : -1;
            int ttype = shipctrl.targettype;
            // initvelo takes the ship's velocity unless its rigidbody sleeps, and passself carries
            // this ship's id.
            ProjData data = new ProjData()
            {
                bounceshields = shieldbounce,
                faction = shipctrl.shipfaction,
                friendlyfire = true,
                initvelo = shiprb.IsSleeping() ? default : new Vec3(shiprb.linearVelocity),
                multy1 = dmgmulty1,
                multy2 = dmgmulty2,
                multy3 = dmgmulty3,
                playerid = playerid,
                pos = new Vec3(rotor2.position + rotor2.forward * projectilepositionz),
                rot = new Vec3(rotation.eulerAngles),
                passself = shipctrl.shipid,
                targetid = tid,
                targettype = ttype,
                type = projtype
            };
            gamectrl.spawnprojectile(data, -1, true);
        }
    }

    private void firehook()
    {
        // With no hit within 100 units, the hook extends its full 100.
        float distance = 100;
        int itemuid = -1;
        if (Physics.Raycast(rotor2.position, rotor2.forward, out RaycastHit hit, 100, layermaskhook))
        {
            string hitname = hit.collider.gameObject.name;
            if (hitname == "HOOKITEM")
            {
                // The item uid is the second dash-separated field of the hook item's parent's
                // name.
                itemuid = int.Parse(hit.collider.gameObject.transform.parent.name.Split('-')[1]);
            }
            else
            {
                if (hitname.StartsWith("HULL-"))
                {
                    // Hitting the hull of another known ship halves that ship's angular velocity,
                    // unless lockedblocks holds drive-<id> for it.
                    int hitid = int.Parse(hit.collider.gameObject.transform.parent.name.Split('-')[1]);
                    if (hitid != shipctrl.shipid && gamectrl.ships.ContainsKey(hitid))
                    {
                        SHIP_Control ship = gamectrl.ships[hitid];
                        if (!gamectrl.lockedblocks.ContainsKey("drive-" + hitid))
                        {
                            ship.rb.angularVelocity = ship.rb.angularVelocity * 0.5f;
                        }
                    }
                }
            }
            distance = hit.distance;
        }
        // distance is truncated to an int for the sync, so 12.7 becomes 12; anything below 1
        // becomes 0 and leaves the cable scale untouched.
        cmd(CMD.SYNCSTATE, (int)distance, 0, true);
        netctrl.sendtoclients(new Msg_49_SyncCompState() { blockid = BLOCKID, shipid = shipctrl.shipid, state = (int)distance });
        if (animfire.Length > 0)
        {
            gamectrl.addanimation(animfire, gameObject, false);
        }
        if (soundfire.Length > 0)
        {
            gamectrl.audiomanager3d(soundfire, 10, transf, default, 3);
        }
        // Only a hit on a hook item goes on to the pickup.
        if (itemuid < 0)
        {
            return;
        }
        Active_Items item = gamectrl.items[itemuid];
        int q = item.p2;
        int type = item.p1;
        // The pickup is refused whole when the ship cannot store the full quantity; the message
        // goes to the local player and to clients with onlyifinship set to this ship.
        if (shipctrl.canstoreitems(type, q, false, false) < q)
        {
            string text = "Not enough space to store item.";
            plctrl.popuptext(text);
            if (plctrl.dockedidship == shipctrl.shipid)
            {
                plctrl.popuptext(text);
            }
            if (netctrl.cansend)
            {
                netctrl.sendtoclients(new Msg_10_Chat() { text = text, popup = true, onlyifinship = shipctrl.shipid }, true);
            }
            return;
        }
        // The active item's fields p1 to p5 map to type, size, other, param and time; p2 is the
        // quantity.
        Item item2 = new Item()
        {
            type = item.p1,
            size = item.p2,
            other = item.p3,
            param = item.p4,
            time = item.p5
        };
        shipctrl.storeitems(new Item[] { item2 });
        // Builds a message such as Picked 3 <item name>(s); the suffix is added only when q is
        // above 1.
        string s = "Picked " + q + " " + datactrl.itemiddata[type].name + (q > 1 ? "(s)" : "");
        if (plctrl.dockedidship == shipctrl.shipid)
        {
            plctrl.popuptext(s);
        }
        if (netctrl.cansend)
        {
            netctrl.sendtoclients(new Msg_10_Chat() { text = s, popup = true, onlyifinship = shipctrl.shipid }, true);
        }
        // The world item is removed only after it has been stored in the ship.
        gamectrl.removeitem(itemuid, true);
    }

    public void pressButton(int id, int type, int state, bool request, bool bypass)
    {
        
    }

    public void onDestroy(bool dropitems)
    {
        // Unsubscribing stops button changes from reaching a destroyed turret.
        shipctrl.onButtonsChangedCommand -= onbuttonschanged;
    }
}
