using UnityEngine;

/** Rover (vehicle type 1): driver seat with wheels on the ground and thrusters in space, battery (ele) and oxygen tank (atmo)
 * refilled at buttons 8/9, two suit hooks (10-13), cargo (5) and container (6) inventories. The prefab carries it. */
public class VEHICLE_Control : MonoBehaviour, IVehicle
{
    int hp = 1000;
    int faction;
    int ammo;
    Rigidbody rb;
    GAME_Control gamectrl;
    NETWORK_Control netctrl;
    DATA_Control datactrl;
    PLAYER_Control plctrl;
    GameObject[] gamelists;

    //0 driven, 1 suit on hook 1, 2 suit on hook 2
    bool[] states;
    int[] suito2 = new int[3];
    Item[][] inventories = new Item[7][];

    float gravity = 10000000000.0f;
    public int movforceextended = 800;
    float maxvelo = 30;
    int consumeele = 1; //per driven fixed step
    bool planethaso2;

    string vehiclename = "Rover";

    public Transform transf { get; private set; }
    public Transform rbtransf { get; private set; }
    public Transform planet { get; private set; }
    public GameObject gameobject { get; private set; }
    public int vehicletype { get; private set; }
    public int ele { get; private set; }
    public int maxele { get; private set; } = 1000000;
    public int atmo { get; private set; }
    public int maxatmo { get; private set; } = 1000000;
    public int vehicleid { get; private set; }
    public int dockedid { get; private set; }
    public Vec3 targetpos { get; set; }
    public Vec3 targetrot { get; set; }
    public bool updpos { get; set; } = false;
    public int drivenbyplayerid { get; private set; } = -1;

    //isposinside
    Vector3 isposinsidecenter = new Vector3(0, -0.8f, 0);
    Vector3 isposinsidesize = new Vector3(1.2f, 1.2f, 2.2f);
    const int cargosize = 21;
    const int containersize = 11;

    public void init(NETWORK_Control _netctrl, GAME_Control _gamectrl, Data_Vehicle c, DATA_Control _datactrl, PLAYER_Control _plctrl, GameObject[] _gameslist)
    {
        netctrl = _netctrl;
        gamectrl = _gamectrl;
        datactrl = _datactrl;
        plctrl = _plctrl;
        hp = c.hp;
        faction = c.faction;
        ammo = c.ammo;
        ele = Mathf.Clamp(c.ele, 0, maxele);
        atmo = Mathf.Clamp(c.atmo, 0, maxatmo);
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
        transf.position = (c.pos3 + gamectrl.getunivcoord()).getVector3();
        transf.rotation = Quaternion.Euler(c.rot3.getVector3());
        rbtransf.position = transf.position;
        rbtransf.rotation = transf.rotation;
        searchforparent();

        inventories[5] = PLAYER_Control.deserializeitems(c.inventory1, cargosize, " for rover cargo:" + vehicleid);
        inventories[6] = PLAYER_Control.deserializeitems(c.inventory2, containersize, " for rover container:" + vehicleid);

        //save/load states
        states = new bool[3];
        for (int i = 0; c.states != null && i < c.states.Length && i < states.Length; i++)
        {
            states[i] = c.states[i] == '1';
        }
        states[0] = false; //nobody drives after loading
        for (int i = 1; i < 3; i++)
        {
            suito2[i] = states[i] ? plctrl.maxsuito2 : 0;
        }
    }
    float timer2s;
    void FixedUpdate()
    {
        if ((transf.position - rbtransf.position).sqrMagnitude > 0.000001f) { transf.position = rbtransf.position; }
        if ((transf.eulerAngles - rbtransf.eulerAngles).sqrMagnitude > 0.00001f) { transf.eulerAngles = rbtransf.eulerAngles; }

        if (planet != null)
        {
            rb.AddForce((planet.position - rbtransf.position).normalized * gravity);
        }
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
    void searchforparent()
    {
        //planet
        bool foundparent = false;
        planethaso2 = false;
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
                    if (!rb.isKinematic)
                    {
                        rb.linearVelocity = new Vector3();
                    }
                    Debug.Log("Reposition rover above ground!!");
                }
                if (this.planet != planet.transform) this.planet = planet.transform;
                break;
            }
        }
        if (!foundparent && this.planet != null)
        {
            this.planet = null;
            Debug.Log("Vehicle exited planet");
        }
        //ship
        dockedid = -1;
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
        if (dockedid == -1 && rbtransf.parent != gamelists[(int)GameObj.space].transform)
        {
            transf.parent = gamelists[(int)GameObj.space].transform;
            rbtransf.parent = gamelists[(int)GameObj.space].transform;
            planet = null;
        }
    }

    public string checklevelofdetail(Vector3 playerpos)
    {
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
        if ((!netctrl.isserver && datactrl.playerinfo.playerid != drivenbyplayerid) ||
            (netctrl.isserver && datactrl.playerinfo.playerid != drivenbyplayerid && drivenbyplayerid != -1))
        {
            return null;
        }
        Vec3 pos = new Vec3(rbtransf.position) - gamectrl.getunivcoord();
        Vec3 ang = new Vec3(rbtransf.eulerAngles);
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
        c.ammo = ammo;
        c.ele = ele;
        c.atmo = atmo;
        c.inventory1 = PLAYER_Control.serializeitems(inventories[5]);
        c.inventory2 = PLAYER_Control.serializeitems(inventories[6]);
        c.pos3 = (new Vec3(rbtransf.position) - gamectrl.getunivcoord()).GetOptimized();
        c.rot3 = new Vec3(rbtransf.rotation.eulerAngles).GetOptimized();
        //save states as string
        c.states = "";
        for (int i = 0; i < states.Length; i++)
        {
            c.states += states[i] ? "1" : "0";
        }
        return c;
    }

    public void destroyvehicle(bool explosionvfx)
    {
        gamectrl.removevehicle(vehicleid);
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
        Destroy(rb.gameObject);
        Destroy(this.gameObject);
    }

    public void onvolumechange() { }

    public void takedamage(int dmg)
    {
        if (dmg <= 0) { return; }
        hp -= dmg;
        if (hp < 1 && netctrl.isserver)
        {
            gamectrl.removevehicle(vehicleid);
        }
    }

    public void setinventory(int invindex, string inv)
    {
        if (invindex != 5 && invindex != 6) { return; }
        inventories[invindex] = PLAYER_Control.deserializeitems(inv, invindex == 5 ? cargosize : containersize, " for rover:" + vehicleid);
    }
    public Item[] getinventory(int invindex)
    {
        return invindex >= 0 && invindex < inventories.Length ? inventories[invindex] : null;
    }
    public int getsuito2(int index)
    {
        return index > 0 && index < suito2.Length ? suito2[index] : 0;
    }

    //seats are the buttons SUBVEH-1 (driver), 2, 3 (turret) and 4 (engineer)
    Transform seat(int seatblocktype)
    {
        Transform s = transf.Find("SUBVEH-" + seatblocktype);
        return s != null ? s : transf;
    }
    public Vector3 getseatpos(int seatblocktype)
    {
        return seat(seatblocktype).position;
    }
    public Quaternion getseatrot(int seatblocktype)
    {
        return seat(seatblocktype).rotation;
    }
    //the driver seat takes one player, the others stay free
    public bool canseat(int seattype)
    {
        return seattype != 1 || !states[0];
    }
    public void move(int keyw, int keyd, int keysp, float keymx, float keymy, float keymz, bool keysh, bool keym0)
    {
        if (ele < consumeele) { return; }
        ele -= consumeele;
        float force = movforceextended * rb.mass * (keysh ? 2 : 1);
        if (planet != null)
        {
            //wheels: drive forward/back, steer with the side keys
            rb.AddForce(force * keyw * rbtransf.forward);
            rb.AddTorque(force * 0.5f * (keyd + keymx) * rbtransf.up);
        }
        else
        {
            //thrusters in space
            rb.AddForce(force * (rbtransf.up * keysp + rbtransf.right * keyd + rbtransf.forward * keyw));
            rb.AddTorque(force * 0.5f * (keymx * rbtransf.up - keymy * rbtransf.right + keymz * rbtransf.forward));
        }
        if (!rb.isKinematic)
        {
            rb.linearVelocity = rb.linearVelocity.normalized * Mathf.Min(maxvelo, rb.linearVelocity.magnitude);
            rb.angularVelocity = rb.angularVelocity.normalized * Mathf.Min(1, rb.angularVelocity.magnitude);
        }
    }
    public int isposinside(Vector3 pos)
    {
        if (Vector3.SqrMagnitude(transf.position - pos) > 25 * 1) return -2;
        pos = transf.InverseTransformPoint(pos) + isposinsidecenter;
        if (Mathf.Abs(pos.x) < isposinsidesize.x && Mathf.Abs(pos.y) < isposinsidesize.y && Mathf.Abs(pos.z) < isposinsidesize.z)
        {
            if (atmo > 0)
                return 100; //air from the tank
            return planethaso2 ? 100 : -1;
        }
        return -2;
    }
    public void componentsend(int button, int type, int state, int amount, bool request)
    {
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
        if (button == 1) //enter the driver seat
        {
            states[0] = true;
            drivenbyplayerid = amount;
        }
        else if (button == 14) //exit
        {
            states[0] = false;
            drivenbyplayerid = -1;
        }
        else if (button == 8) //battery refill (negative drains)
        {
            ele = Mathf.Clamp(ele + amount, 0, maxele);
        }
        else if (button == 9) //oxygen tank refill
        {
            atmo = Mathf.Clamp(atmo + amount, 0, maxatmo);
        }
        else if (button == 10 || button == 11) //take the suit from hook 1/2
        {
            states[button - 9] = false;
            suito2[button - 9] = 0;
        }
        else if (button == 12 || button == 13) //hang the suit on hook 1/2
        {
            states[button - 11] = true;
            suito2[button - 11] = amount;
        }
    }
}
