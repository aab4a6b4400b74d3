/*
 * Anti-personnel turret block that, on each ship apTurretTick, looks for the player's head within
 * 15 units, turns its yaw and pitch rotors toward it within pitch limits, and on two ticks in
 * three fires the projectile item keyed bullet33mmslow from one of two alternating barrels when a
 * raycast reaches the player. init caches the rotor and barrel children and resolves the
 * projectile type, hit mask and fire sound, then subscribes fire to the tick. onDestroy removes
 * that subscription.
 */
using System;
using UnityEngine;

public class COMP_APTurret : IComp
{
    public int BLOCKTYPE { get; private set; }
    public int BLOCKID { get; private set; }
    /// <summary>
    /// Picks the barrel for the next attempt; it flips on every raycast attempt, so attempts
    /// alternate between pos1 and pos2.
    /// </summary>
    private bool leftselected = true;
    private SHIP_Control shipctrl;
    private DATA_Control datactrl;
    private GAME_Control gamectrl;
    private int layerhit = 1;
    private int fragcount = 1;
    private Transform rotor1;
    private Transform rotor2;
    private Transform player;
    private Transform transf;
    private Transform pos1;
    private Transform pos2;
    private int projtype = 1;
    private RaycastHit hit;
    private Rigidbody shiprb;
    private string firesound = "";

    public void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype)
    {
        this.BLOCKTYPE = blocktype;
        this.BLOCKID = index;
        transf = _gameObject.transform;
        shipctrl = _shipctrl;
        datactrl = _shipctrl.getDatactrl();
        gamectrl = shipctrl.getGamectrl();
        // The prefab must nest its parts in this order: rotor1 (yaw) is child 0 of the block,
        // rotor2 (pitch) is child 0 of rotor1, and the two barrel points are rotor2's first two
        // children.
        rotor1 = transf.GetChild(0);
        rotor2 = rotor1.GetChild(0);
        pos1 = rotor2.GetChild(0);
        pos2 = rotor2.GetChild(1);
        player = shipctrl.getRefs().pl.head;
        shiprb = shipctrl.rb;

        Data_Item item = shipctrl.getDatactrl().itemdata["bullet33mmslow"];
        projtype = item.index;
        layerhit = LayerMask.GetMask(new string[] { "Player", "ShipInt", "ShipWall", "ShipHull", "VehicleRB" });
        // Only the first comma-separated entry of the block's sounds is used as the fire sound.
        firesound = shipctrl.getDatactrl().blockiddata[BLOCKTYPE].sounds.Split(',')[0];
        shipctrl.apTurretTick += fire;
    }

    private void fire()
    {
        int range = 15;
        // Compares squared length with range squared (15 gives 225) to avoid a square root; the
        // range test measures from the block, while aiming below measures from rotor2.
        Vector3 playerdir = ((player.position) - transf.position);
        if (playerdir.sqrMagnitude < range * range)
        {
            playerdir = (player.position) - rotor2.position;
            Vector3 playerdirnorm = playerdir.normalized;
            // Looks straight at the player first, then splits the result: the pitch goes to rotor2
            // and rotor1 keeps only its yaw.
            rotor1.rotation = Quaternion.LookRotation(playerdirnorm, transf.up);
            // localEulerAngles.x lies in 0..360; values between 28 and 180 pitch down and are
            // capped at 28, and values between 180 and 270 are capped at 270 (straight up), so 40
            // becomes 28 and 200 becomes 270.
            float vertangle = rotor1.localEulerAngles.x;
            if (vertangle < 180 && vertangle > 28)
            {
                vertangle = 28;
            }
            if (vertangle > 180 && vertangle < 270)
            {
                vertangle = 270;
            }
            rotor2.localEulerAngles = new Vector3(vertangle, 0, 0);
            rotor1.localEulerAngles = new Vector3(0, rotor1.localEulerAngles.y, 0);

            // Integer Random.Range excludes the max, so it yields 1, 2 or 3, and one tick in three
            // aims without firing.
            if (UnityEngine.Random.Range(1, 4) == 1)
            {
                return;
            }
            bool hitcheck = false;
            // If the first barrel's ray is blocked before it reaches the player, the other barrel
            // gets a try in the same tick; hitcheck stops the loop after the first shot.
            for (int index = 0; index < 2; index++)
            {
                if (!hitcheck)
                {
                    Vector3 origin = leftselected ? pos1.position : pos2.position;
                    leftselected = !leftselected;
                    playerdir = (player.position) - origin;
                    playerdirnorm = playerdir.normalized;
                    // Fires only when the first collider hit within range is a PLAYER- object, so
                    // a wall or hull in between stops the shot.
                    if (Physics.Raycast(origin, playerdirnorm, out hit, range, layerhit))
                    {
                        if (hit.collider.gameObject.name.StartsWith("PLAYER-"))
                        {
                            hitcheck = true;
                            gamectrl.audiomanager3d(firesound, 10, transf, default, 2);
                            for (int index2 = 0; index2 < fragcount; index2++)
                            {
                                // initvelo stays default while the ship's rigidbody sleeps;
                                // otherwise the projectile takes the ship's velocity.
                                // targetplayeridonly is set to the local player id.
                                ProjData data = new ProjData()
                                {
                                    faction = shipctrl.shipfaction,
                                    initvelo = shiprb.IsSleeping() ? default : new Vec3(shiprb.linearVelocity),
                                    pos = new Vec3(origin),
                                    type = projtype,
                                    rot = new Vec3(Quaternion.LookRotation(playerdirnorm, transf.up).eulerAngles),
                                    targetplayeridonly = datactrl.playerinfo.playerid
                                };
                                gamectrl.spawnprojectile(data, -1, true);
                                // leftselected was already flipped, so this picks the barrel that
                                // just fired: if it started true, the origin was pos1, the flag is
                                // now false, and the animation goes to pos1.
                                gamectrl.addanimation("b_157_fire", (leftselected ? pos2 : pos1).gameObject, true);
                            }
                        }
                    }
                }
            }
        }
    }

    public bool cmd(CMD cmd, int data1, int data2, bool request)
    {
        return true;
    }

    public void pressButton(int id, int type, int state, bool request, bool bypass)
    {
        
    }

    public void onDestroy(bool dropitems)
    {
        // Unsubscribing stops the ship tick from calling fire on a destroyed block.
        shipctrl.apTurretTick -= fire;
    }
}
