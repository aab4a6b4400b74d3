/*
 * Runs a fighter whose visible transform follows a detached rigidbody object. init splits off the
 * last child as the physics body, and FixedUpdate mirrors that body's pose, pulls it toward the
 * current planet and refreshes planet and host-ship parenting every couple of seconds through
 * searchforparent. move turns pilot input into capped force and torque, and componentsend relays
 * button presses over the network before toggling three flags: occupied, canopy open and wings
 * out. The flags are loaded from and saved to Data_Vehicle as a '1'/'0' string, and the canopy
 * flag together with planethaso2 decides what isposinside reports.
 */
using UnityEngine;

public class VEHI_Fighter : MonoBehaviour, IVehicle
{
    int hp = 1000;
    int faction;
    Rigidbody rb;
    GAME_Control gamectrl;
    NETWORK_Control netctrl;
    DATA_Control datactrl;
    GameObject[] gamelists;

    bool[] states;

    float gravity = 10000000000.0f;
    float moveforce = 100000000f;
    float maxvelo = 100;
    bool planethaso2;

    string vehiclename = "Fighter";

    public Transform transf { get; private set; }
    public Transform rbtransf { get; private set; }
    public Transform planet { get; private set; }
    public GameObject gameobject { get; private set; }
    public int vehicletype { get; private set; }
    public int ele { get; private set; }
    public int maxele { get; private set; }
    public int atmo { get; private set; }
    public int maxatmo { get; private set; }
    public int vehicleid { get; private set; }
    public int dockedid { get; private set; }
    public Vec3 targetpos { get; set; }
    public Vec3 targetrot { get; set; }
    public bool updpos { get; set; } = false;
    public int drivenbyplayerid { get; } = -1;

    //isposinside
    Vector3 isposinsidecenter = new Vector3(0, -0.5f, 0);
    /// <summary>
    /// Half-extents of the cockpit box used by isposinside, applied after the local point is offset
    /// by isposinsidecenter.
    /// </summary>
    Vector3 isposinsidesize = new Vector3(0.5f, 1f, 0.5f);

    public void init(NETWORK_Control _netctrl, GAME_Control _gamectrl, Data_Vehicle c, DATA_Control _datactrl, PLAYER_Control _plctrl, GameObject[] _gameslist)
    {
        netctrl = _netctrl;
        gamectrl = _gamectrl;
        datactrl = _datactrl;
        hp = c.hp;
        faction = c.faction;
        transf = transform;
        gameobject = this.gameObject;
        vehicleid = c.id;
        dockedid = -1;
        vehicletype = c.vehicletype;
        gamelists = _gameslist;
        planet = null;
        // create rigidbody
        rbtransf = transf.GetChild(transf.childCount - 1);
        rbtransf.parent = transf.parent;
        rb = rbtransf.gameObject.GetComponent<Rigidbody>();
        // Saved coordinates exclude the universe coordinate, so it is added here; savevehicle
        // removes it again.
        transf.position = (c.pos3 + gamectrl.getunivcoord()).getVector3();
        transf.rotation = Quaternion.Euler(c.rot3.getVector3());
        rbtransf.position = transf.position;
        rbtransf.rotation = transf.rotation;
        // Parenting, planet and air are settled before the flags load, so isposinside has valid
        // data right away.
        searchforparent();

        //save/load states
        states = new bool[3];
        // Three flags are read from the string; for example "101" means occupied, canopy closed
        // and wings out, while a two-character string leaves the wings retracted.
        for (int i = 0; i < c.states.Length && i < states.Length; i++)
        {
            states[i] = c.states[i] == '1';
        }
        if (states[1])
        {
            gamectrl.addanimation("v_fig_open", gameobject, true);
        }
        // Replays the wing animation so that a fighter saved with its wings out loads that way.
        if (states[2])
        {
            gamectrl.addanimation("v_fig_wingson", gameobject, true);
        }
    }

    float timer2s;
    void FixedUpdate()
    {
        // These thresholds are tighter than a plain copy check: a position gap of about 0.001
        // units (0.000001 squared) already triggers a snap.
        if ((transf.position - rbtransf.position).sqrMagnitude > 0.000001f) { transf.position = rbtransf.position; }
        if ((transf.eulerAngles - rbtransf.eulerAngles).sqrMagnitude > 0.00001f) { transf.eulerAngles = rbtransf.eulerAngles; }

        if (planet != null)
        {
            rb.AddForce((planet.position - rbtransf.position).normalized * gravity);
        }
        // Starting from 0, the timer triggers a search on the second step, then counts 2 down by
        // 0.02 per step, which is about a hundred fixed steps between searches.
        if (timer2s < 0)
        {
            searchforparent();
            timer2s = 2;
        }
        else
        {
            timer2s -= 0.02f;
        }
    }
    public Vector3 getseatpos(int seatblocktype)
    {
        return transf.position;
    }
    public Quaternion getseatrot(int seatblocktype)
    {
        return transf.rotation;
    }
    public bool canseat(int seattype)
    {
        return !states[0];
    }

    void searchforparent()
    {
        //planet
        bool foundparent = false;
        planethaso2 = false;
        // The first planet whose check gives zero or more wins; 0 moves the body back above ground
        // and zeroes non-kinematic velocity, and 3 sets planethaso2.
        foreach (var planet in gamectrl.planets.Values)
        {
            int checkresult = planet.checkinradious(rbtransf.position);
            if (checkresult > -1)
            {
                foundparent = true;
                planethaso2 = checkresult == 3; // have atmosphere
                if (checkresult == 0) // under ground
                {
                    rb.position = planet.repositoinafterfalling(rb.position);
                    float speed = rb.linearVelocity.magnitude;
                    if (!rb.isKinematic)
                    {
                        rb.linearVelocity = new Vector3();
                    }
                    Debug.Log("Reposition vehicle above ground!! speed:" + speed + " TAKE DMG!!!");
                }
                if (this.planet != planet.transform) this.planet = planet.transform;
                break;
            }
        }
        // planet is dropped only when no planet claimed the position, which ends the gravity pull
        // in FixedUpdate.
        if (!foundparent && this.planet != null)
        {
            this.planet = null;
            Debug.Log("Vehicle exited planet");
        }
        //ship
        dockedid = -1;
        // Docking is recomputed from scratch on each pass; the first ship containing the point
        // becomes the parent of both the visible transform and the rigidbody object.
        foreach (var ship in gamectrl.ships.Values)
        {
            if (ship.isposinside(rbtransf.position) > -1)
            {
                dockedid = ship.shipid;
                if (rbtransf.parent != ship.transf)
                {
                    transf.parent = ship.transf;
                    rbtransf.parent = ship.transf;
                }
                break;
            }
        }
        // Outside every ship, both objects return to the space list and planet is cleared, so
        // gravity stops until the next search sets it again.
        if (dockedid == -1 && rbtransf.parent != gamelists[(int)GameObj.space].transform)
        {
            transf.parent = gamelists[(int)GameObj.space].transform;
            rbtransf.parent = gamelists[(int)GameObj.space].transform;
            planet = null;
        }
    }

    public string checklevelofdetail(Vector3 playerpos)
    {
        // The squared distance is compared with 5000 squared; a vehicle exactly at that distance
        // keeps its current state, and "" is returned when nothing toggles.
        float dist = Vector3.SqrMagnitude(rbtransf.position - playerpos);
        if (dist > 5000 * 5000 && this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(false);
            return "  Culled " + vehiclename + " " + vehicleid + "\n";
        }
        else if (dist < 5000 * 5000 && !this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(true);
            return "  Activated " + vehiclename + " " + vehicleid + "\n";
        }
        return "";
    }

    Vec3 lastpos;
    Vec3 lastrot;
    public Msg_36_Updvpos networkupdate()
    {
        // Gates sending to the driving player, or to the server when drivenbyplayerid is -1.
        if ((!netctrl.isserver && datactrl.playerinfo.playerid != drivenbyplayerid) ||
            (netctrl.isserver && datactrl.playerinfo.playerid != drivenbyplayerid && drivenbyplayerid != -1))
        {
            return null;
        }
        Vec3 pos = new Vec3(rbtransf.position) - gamectrl.getunivcoord();
        Vec3 ang = new Vec3(rbtransf.eulerAngles);
        // Nothing is sent while the body sleeps or moves by 0.001 or less; the last sent pose is
        // only updated together with a returned message.
        if (!rb.IsSleeping())
        {
            if (Vec3.isDifferent(pos, lastpos, 0.001) || Vec3.isDifferent(ang, lastrot, 0.001))
            {
                lastpos = pos;
                lastrot = ang;
                return new Msg_36_Updvpos() { pos = pos.GetOptimized(), rot = ang.GetOptimized(), id = vehicleid };
            }
        }
        return null;
    }

    public Data_Vehicle savevehicle()
    {
        Data_Vehicle c = new Data_Vehicle();
        c.faction = faction;
        c.hp = hp;
        c.id = vehicleid;
        c.vehicletype = vehicletype;
        // Universe-relative, the inverse of what init applies.
        c.pos3 = (new Vec3(rbtransf.position) - gamectrl.getunivcoord()).GetOptimized();
        c.rot3 = new Vec3(rbtransf.rotation.eulerAngles).GetOptimized();
        //save states as string
        c.states = "";
        // Encodes each flag as one character, so canopy open with wings out and empty seat gives
        // "011".
        for (int i = 0; i < states.Length; i++)
        {
            c.states += states[i] ? "1" : "0";
        }
        return c;
    }

    public void destroyvehicle(bool explosionvfx)
    {
        gamectrl.removevehicle(vehicleid);
        // Reverse order is needed because reparenting shrinks the child list; players and items
        // are rescued to their lists, and all other children go with the vehicle.
        for (int i = transf.childCount - 1; i >= 0; i--)
        {
            GameObject child = transf.GetChild(i).gameObject;
            if (child.name.StartsWith("PLAYER"))
            {
                child.transform.parent = gamelists[(int)GameObj.entity].transform;
            }
            else if (child.name.StartsWith("ITEM"))
            {
                child.transform.parent = gamelists[(int)GameObj.items].transform;
            }
        }
        // Destroyed separately because init moved the rigidbody object out from under this
        // transform.
        Destroy(rb.gameObject);
        Destroy(this.gameObject);
    }

    //unused
    public void onvolumechange() { }
    public void takedamage(int type) { }
    public void setinventory(int invindex, string inv) { }
    public Item[] getinventory(int invindex) { return null; }
    public int getsuito2(int index) { return 0; }

    public void move(int keyw, int keyd, int keysp, float keymx, float keymy, float keymz, bool keysh, bool keym0)
    {
        // Inputs scale force and torque directly along the body's axes, and forward input counts
        // three times.
        rb.AddForce(moveforce * (rbtransf.up * keysp + rbtransf.right * keyd + rbtransf.forward * keyw * 3));
        rb.AddTorque(moveforce * (keymx * rbtransf.up - keymy * rbtransf.right + keymz * rbtransf.forward));
        if (!rb.isKinematic)
        {
            // Caps linear speed at maxvelo (100) and angular speed at 1 without changing
            // direction; for example, a speed of 150 becomes 100.
            rb.linearVelocity = rb.linearVelocity.normalized * Mathf.Min(maxvelo, rb.linearVelocity.magnitude);
            rb.angularVelocity = rb.angularVelocity.normalized * Mathf.Min(1, rb.angularVelocity.magnitude);
        }
    }
    public int isposinside(Vector3 pos)
    {
        // A quick squared-distance cutoff of 5 units skips the local-space test for far points.
        if (Vector3.SqrMagnitude(transf.position - pos) > 25 * 1) return -2;
        // The point is moved into local space and lowered by 0.5, then tested against half-extents
        // of 0.5, 1 and 0.5.
        pos = transf.InverseTransformPoint(pos) + isposinsidecenter;
        if (Mathf.Abs(pos.x) < isposinsidesize.x && Mathf.Abs(pos.y) < isposinsidesize.y && Mathf.Abs(pos.z) < isposinsidesize.z)
        {
            //open
            if (states[1])
            {
                // Open canopy: -1 when the planet has no air, else 100; closed canopy: always 100.
                if (!planethaso2)
                    return -1; //no air
                return 100; //have air
            }
            //closed
            return 100;
        }
        return -2;
    }
    public void componentsend(int button, int type, int state, int amount, bool request)
    {
        // A server requester sends to the clients and still applies the change; a client requester
        // only sends to the server and returns.
        if (request)
        {
            Msg_34_Sendpressveh m = new Msg_34_Sendpressveh() { vehid = vehicleid, buttonid = button, o2 = amount, type = type, state = state };
            if (netctrl.isserver)
                netctrl.sendtoclients(m);
            else
            {
                netctrl.sendtoserver(m);
                return;
            }
        }
        // Toggles the canopy flag and plays the open or close animation to match.
        if (button == 40 || button == 41) //FP_VEHIC_BUT_ExitSeat_02
        {
            states[1] = !states[1];
            gamectrl.addanimation(states[1] ? "v_fig_open" : "v_fig_close", gameobject, true);
        }
        else if (button == 42) //FP_VEHIC_BUT_Bool_01
        {
            // Deploying is refused if either sphere of radius 0.8 at local (-1.9, 0.8, 0.5) or
            // (1.9, 0.8, 0.5) overlaps a collider; retracting is always allowed.
            bool can = true;
            if (!states[2])
            {
                bool lefthit = Physics.CheckSphere(transf.TransformPoint(new Vector3(-1.9f, 0.8f, 0.5f)), 0.8f);
                bool righthit = Physics.CheckSphere(transf.TransformPoint(new Vector3(1.9f, 0.8f, 0.5f)), 0.8f);
                can = !lefthit && !righthit;
            }
            // A refused press changes no flag and plays no animation.
            if (can)
            {
                states[2] = !states[2];
                gamectrl.addanimation(states[2] ? "v_fig_wingson" : "v_fig_wingsoff", gameobject, true);
            }
        }
        else if (button == 1) //enter
        {
            // Sets the flag that canseat reads, so a second pilot is refused until button 14
            // clears it.
            states[0] = true;
        }
        else if (button == 14) //exit
        {
            states[0] = false;
        }
    }
}
