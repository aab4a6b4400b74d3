/*
 * Per-block behaviours for ship blocks, each implementing IComp through init, cmd, pressButton and
 * onDestroy and keeping its block's index in BLOCKID and its type in BLOCKTYPE. Most components
 * cache children of the block's GameObject by fixed child index, so the block's prefab child order
 * must match. Components that subscribe in init to SHIP_Control or grid events remove those
 * handlers in onDestroy. The door and bath watch for players through OnCollission trigger
 * callbacks and broadcast state changes as Msg_49_SyncCompState, going to clients on the server
 * and to the server otherwise. The holder, reactor, heal and tank blocks only mirror ship
 * inventory, system stats or grid values in their visuals.
 */
using UnityEngine;


/**DOOR COMPONENT**/
public class COMP_Door : IComp
{
    /// <summary>
    /// Physics.CheckSphere tests against both player layers, so the local player and remote players
    /// can each trigger the door.
    /// </summary>
    private int layermaskpl = LayerMask.GetMask("Player", "OtherPlayer");
    /// <summary>
    /// Used as is when the block has no SphereCollider; init replaces it with the collider radius.
    /// </summary>
    private float detectradious=0.5f;

    private SHIP_Control shipctrl;
    private GAME_Control gamectrl;
    private NETWORK_Control netctrl;

    private GameObject gameObject;
    private Transform transf;
    /// <summary>
    /// Index 0 is the button shown in states 0 and 1 and is never hidden by init; indices 1 to 4
    /// map to the buttons that pressButton handles with the same id.
    /// </summary>
    private GameObject[] buttons = new GameObject[5];
    private GameObject screen;
    public int BLOCKID
    {
        get;
        private set;
    }

    public int BLOCKTYPE {get;private set;}

    private string animopen;
    private string animclose;
    private string animopenhalf;
    private string audioopen;
    private string audioclose;
    private string audioopenhalf;

    private Vector3 detectposition;
    /// <summary>
    /// Children 2 to 7 must exist in this order: the screen, then the five buttons. The other
    /// buttons and the screen are hidden until delayload sets the first real state.
    /// </summary>
    public void init(GameObject _gameObject, SHIP_Control _shipctrl,int index,int blocktype)
    {
        BLOCKTYPE = blocktype;
        BLOCKID = index;
        shipctrl = _shipctrl;
        gamectrl = shipctrl.getGamectrl();
        netctrl = shipctrl.getNetctrl();

        gameObject = _gameObject;
        transf = gameObject.transform;

        screen = transf.GetChild(2).gameObject;
        buttons[0] = transf.GetChild(3).gameObject;
        buttons[1] = transf.GetChild(4).gameObject;
        buttons[2] = transf.GetChild(5).gameObject;
        buttons[3] = transf.GetChild(6).gameObject;
        buttons[4] = transf.GetChild(7).gameObject;

        for(int i = 1;i<5;i++)
        {
            buttons[i].SetActive(false);
        }
        screen.SetActive(false);

        shipctrl.onDoorCommand+=OnDoorCommand;
        shipctrl.onButtonsChangedCommand+=onbuttonschanges;

       Data_Block datablock = shipctrl.getDatactrl().blockiddata[BLOCKTYPE];
       // The animations string is read only when it is longer than one character. Entries are
       // comma separated in the order open, close, half open, and any missing entry stays null.
       if(datablock.animations!=null&&datablock.animations.Length>1)
       {
           string[] animdata = datablock.animations.Split(',');
           animopen = animdata[0];
           if(animdata.Length>1)
           {
               animclose = animdata[1];
           }
           if(animdata.Length>2)
           {
               animopenhalf = animdata[2];
           }
       }

        if (datablock.sounds != null && datablock.sounds.Length > 1)
        {
            string[] sounds = datablock.sounds.Split(',');
            audioopen = sounds[0];
            if(sounds.Length>1)
            {
                audioclose=sounds[1];
            }
            if(sounds.Length>2)
            {
                audioopenhalf = sounds[2];
            }
        }
        // The sphere's centre and radius become the area checked by checkauto. Setting isTrigger
        // lets players walk through the sphere while still firing OnCollission.
        SphereCollider collider = gameObject.GetComponent<SphereCollider>();
        if(collider!=null)
        {
        detectradious = collider.radius;
        detectposition = collider.center;
        collider.isTrigger=true;
        }

        gameObject.AddComponent<OnCollission>().init(checkauto);

        // Setting the initial state waits for delayload, because ship grids, cubes and system
        // stats may not be ready during init.
        gamectrl.delayrun(delayload,0.1f);





    }

    bool delayload()
    {
        if(netctrl.gamestage<GameStage.Sandbox||buttons[0]==null)//waiting for ship to load
            return false;

        bool on = shipctrl.gridid[0].on;

        int state = shipctrl.cubes[BLOCKID].state;

        // Forcing the stored state to -1 makes setstate see a change even when the saved state
        // equals the target, so buttons, screen and animation are always refreshed. Because no
        // state moves from -1 in the audio table, this first call plays no sound.
        shipctrl.cubes[BLOCKID].state = -1;

        if(shipctrl.systemstats[5,49]==0)
        {
            on=false;
        }

        // The saved state is clamped to the power situation. For example, a saved state 3 with
        // grid 0 off becomes 0, and a saved state 1 with power becomes 2. States 2 to 5 are kept
        // while powered, and states 0 and 1 are kept while unpowered.
        if(on&&state<2)
        {
            state=2;
        }
        else if(!on&&state>1)
        {
            state=0;
        }

        setstate(state,false);

        onbuttonschanges(7);
        return true;
        
    }

    /// <summary>
    /// The collider argument and enter/exit flag are ignored. Each trigger event re-tests the whole
    /// detection sphere, so one player leaving while another stays does not close the door.
    /// </summary>
    void checkauto(Collider collision,bool isenter)
    {
        int state = shipctrl.cubes[BLOCKID].state;

        // Only states 4 and 5 react to players; the manual and unpowered states 0 to 3 are left to
        // buttons and commands.
        if(state<4)
        {
            return;
        }

        bool checkforplayers = Physics.CheckSphere(transf.TransformPoint(detectposition),detectradious,layermaskpl);

        if(!checkforplayers&&state==5)
        {
            setstate(4,true);
        }
        else if(checkforplayers&&state==4)
        {
            setstate(5,true);
        }
    }

    /// <summary>
    /// The central transition routine. When request is true, it first broadcasts the new state,
    /// even if nothing changes locally. It then updates the visuals, plays any sound, stores the
    /// state, and finally re-checks players when entering states 4 or 5.
    /// </summary>
    void setstate(int state,bool request)
    {
        int previousstate = shipctrl.cubes[BLOCKID].state;

        // The message is sent before the equality check, so a requested state is always
        // propagated. Peers apply it through cmd with request false, which does not send again.
        if(request&&netctrl.cansend)
        {
            Msg_49_SyncCompState synstate = new Msg_49_SyncCompState(){shipid=shipctrl.shipid,blockid=BLOCKID,state=state};
            if(netctrl.isserver)
            {
                netctrl.sendtoclients(synstate,true);
            }
            else
            {
                netctrl.sendtoserver(synstate,true);
            }
        }

        if(previousstate==state)//prevents sound spam
        {
            return;
        }

        // Button visibility per state: button 0 in states 0 and 1, button 1 in state 2, button 2
        // in state 3, button 3 in states 2 and 3, button 4 in states 4 and 5. The screen shows for
        // states 2 to 5.
        buttons[0].SetActive(state<2);
        buttons[1].SetActive(state==2);
        buttons[2].SetActive(state==3);
        buttons[3].SetActive(state>1&&state<4);
        buttons[4].SetActive(state>3);
        screen.SetActive(state>1);
        // States 3 and 5 play the open animation, state 1 plays the half-open animation, and
        // states 0, 2 and 4 play the close animation. Any other value plays nothing.
        if(state==3||state==5)
        {
            gamectrl.addanimation(animopen,gameObject,true);
        }
        else if (state==1)
        {
            gamectrl.addanimation(animopenhalf,gameObject,true);
        }
        else if(state==0||state==2||state==4)
        {
            gamectrl.addanimation(animclose,gameObject,true);
        }

        // Sounds play only for these listed transitions. A jump such as 3 to 0 changes the
        // animation silently.
        if((previousstate==2&&state==3)||(previousstate==4&&state==5))
        {
            gamectrl.audiomanager3d(audioopen,1.5f,0.2f,transf.transform,new Vector3(0.0f, 1.0f, 0.5f),1.5f,1);

        }
        else if((previousstate==1&&state==2)||(previousstate==3&&state==2)||(previousstate==5&&state==4))
        {
            gamectrl.audiomanager3d(audioclose,1.5f,0.2f,transf.transform,new Vector3(0.0f, 1.0f, 0.5f),1.5f,1);
        }
        else if(previousstate==0&&state==1)
        {
            gamectrl.audiomanager3d(audioopenhalf,1.5f,0.2f,transf.transform,new Vector3(0.0f, 1.0f, 0.5f),1.5f,1);
        }

        // The state must be stored before the checkauto call below, because checkauto reads it
        // from cubes to decide between 4 and 5.
        shipctrl.cubes[BLOCKID].state = state;

        // On entering states 4 or 5 from states 0 to 3, the door immediately reconciles with
        // players already inside the sphere. Otherwise it would wait for the next trigger event.
        if(state>3&&previousstate<4)
        {
            checkauto(null,false);
        }

    }

    /// <summary>
    /// Only system set 5 affects the door. The door may be powered only when systemstats[5,49] is 1
    /// and grid 0 is on; otherwise any state above 1 falls back to 0.
    /// </summary>
    private void onbuttonschanges(int set)
    {
        if(set!=5)
        {
            return;
        }

        bool canopen = shipctrl.systemstats[5,49]==1;

        int state = shipctrl.cubes[BLOCKID].state;

        if(!shipctrl.gridid[0].on)
        {
            canopen=false;
        }

        if(canopen&&state<2)
        {
            state=2;
        }
        else if(!canopen&&state>1)
        {
            state=0;
        }

        // This uses request false, because every peer runs the same check from its own ship stats.
        setstate(state,false);
        
    }

    void OnDoorCommand(int state)
    {
        // Commands are ignored without power. Only states 2 to 5 are accepted, so a command cannot
        // put the door into states 0 or 1, and nothing is sent over the network.
        if(!shipctrl.gridid[0].on||shipctrl.systemstats[5,49]==0)
        {
            return;
        }

        if(state==2)
        {
           setstate(2,false); 
        }
        else if(state==3)
        {
            setstate(3,false);
        }
        else if(state==4)
        {
            setstate(4,false);
        }
        else if(state==5)
        {
            setstate(5,false);
        }
    }

    /// <summary>
    /// Applies a synced state locally with request false, so a received message is not sent again.
    /// All other command types are accepted and ignored.
    /// </summary>
    public bool cmd(CMD cmd,int state,int data2,bool request)
    {
        if(cmd==CMD.SYNCSTATE)
        {
            setstate(state,false);
        }
        return true;
    }

    /// <summary>
    /// Each button acts only from specific states: 0 moves state 0 to 1, 1 moves 2 to 3, 2 moves 3
    /// to 2, 3 moves 2 or 3 to 4, and 4 moves 4 or 5 back to 2. Valid presses are broadcast through
    /// setstate.
    /// </summary>
    public void pressButton(int id,int type,int state,bool request,bool bypass)
    {
        int previousstate = shipctrl.cubes[BLOCKID].state;

        if(id ==0) //maintenance mode
        {
            if(previousstate==0)
            {
                setstate(1,true);
            }
        }
        else if(id==1)
        {
            if(previousstate==2)
            {
                setstate(3,true);
            }
        }
        else if(id==2)
        {
            if(previousstate==3)
            {
                setstate(2,true);
            }
        }
        else if(id==3)
        {
            if(previousstate==2||previousstate==3)
            {
                setstate(4,true);
            }
        }
        else if(id==4)
        {
            if(previousstate>3)
            {
                setstate(2,true);
            }
        } 

        // The mission event is reported on every press, even when the press changed nothing. The
        // key packs block type and button, so block type 12 and button 3 give 12003.
        gamectrl.checkmission("press",BLOCKTYPE*1000+id,1,"",new Vec3(transf.position));
        
    }

    /// <summary>
    /// Unsubscribing stops the ship's events from calling into a destroyed door.
    /// </summary>
    public void onDestroy(bool dropitems)
    {
        shipctrl.onDoorCommand-=OnDoorCommand;
        shipctrl.onButtonsChangedCommand-=onbuttonschanges;
    }
}

/**HOLDER COMPONENT **/
public class COMP_Holder : IComp
{
    private SHIP_Control shipctrl;
    private DATA_Control datactrl;

    private int invcount=1;
    /// <summary>
    /// Holds the mesh name currently shown on each child. Entry i-1 matches store slot i, and the
    /// final extra entry is not used.
    /// </summary>
    private string[] loaded;

    private Transform transf;
    public int BLOCKID {get;private set;}
    public int BLOCKTYPE {get;private set;}

    private bool rotatemesh = false;

    public void init(GameObject _gameObject, SHIP_Control _shipctrl,int index,int blocktype)
    {
        BLOCKTYPE= blocktype;
        BLOCKID = index;
        transf = _gameObject.transform;
        shipctrl = _shipctrl;
        datactrl = shipctrl.getDatactrl();
        // Each child of the block is one mount point, so the number of mounts equals the child
        // count.
        invcount = transf.childCount;
        loaded = new string[invcount+1];

        if(BLOCKTYPE==58||BLOCKTYPE==59)
        {
            rotatemesh=true;
        }

        updatemeshes();


    }

    public bool cmd(CMD cmd,int data1,int data2,bool request)
    {
        updatemeshes();
        return true;
    }

    /// <summary>
    /// Store slot 0 is skipped, and slot i is shown on child i-1. A mount's first grandchild is
    /// replaced when its slot is empty or holds an item whose mesh differs from the loaded name. A
    /// mount without a mesh gets a new holder object when its slot has an item.
    /// </summary>
    private void updatemeshes()
    {
        Item[] store = shipctrl.storeinv[BLOCKID];


        for(int i =1;i<invcount+1;i++)//first is no equip
        {
            bool hasequip = transf.GetChild(i-1).childCount>0;

            // Comparison uses meshname, which applies the same i_default fallback. For example, an
            // item with no equipmesh is stored as i_default and therefore is not rebuilt on every
            // update.
            if(hasequip&&(store[i].type==0||loaded[i-1]!=meshname(store[i].type)))
            {
                MonoBehaviour.Destroy(transf.GetChild(i-1).GetChild(0).gameObject);
                loaded[i-1]="";
                // Object.Destroy is deferred, so the old child still counts until the end of the
                // frame. Clearing hasequip here lets the replacement be built in the same pass.
                hasequip=false;
            }
            if(!hasequip&&store[i].type>0)
            {
                loaded[i-1] = datactrl.itemiddata[store[i].type].equipmesh;
                if(loaded[i-1]==null||loaded[i-1].Length==0)
                {
                    loaded[i-1]="i_default";
                }
                GameObject meshhold = new GameObject();
                meshhold.transform.parent=transf.GetChild(i-1);
                meshhold.transform.localPosition=new Vector3();
                // Block types 58 and 59 rotate the held mesh; all other holders keep it unrotated.
                meshhold.transform.localEulerAngles=rotatemesh?new Vector3(90f,90f,0):new Vector3();
                meshhold.AddComponent<MeshFilter>().sharedMesh=datactrl.meshdata[loaded[i-1]];
                string mat = datactrl.itemiddata[store[i].type].equipmat;
                if(mat==null||mat.Length==0)
                {
                    // Items without an equip material fall back to the shared colors material from
                    // materialdata.
                    mat="colors";
                }
                meshhold.AddComponent<MeshRenderer>().sharedMaterial=datactrl.materialdata[mat];

            }
        }
    }

    /// <summary>
    /// Returns the mesh name updatemeshes would load for an item type, so the two stay comparable.
    /// </summary>
    private string meshname(int type)
    {
        string mesh = datactrl.itemiddata[type].equipmesh;
        return (mesh==null||mesh.Length==0)?"i_default":mesh;
    }

    public void onDestroy(bool dropitems)
    {

    }

    public void pressButton(int id,int type,int state,bool request,bool bypass)
    {

    }
}
/**BATH COMPONENT**/
public class COMP_Bath: IComp
{
    private GAME_Control gamectrl;
    private NETWORK_Control netctrl;
    private Transform transf;
    private GameObject gameObject;
    private int layermaskpl = LayerMask.GetMask("Player", "OtherPlayer");

    /// <summary>
    /// If the block has fewer than two SphereColliders, the unfilled entries keep a zero centre and
    /// radius 1.
    /// </summary>
    private Vector3[] colpos = new Vector3[2];
    private float[] colradius = new float[]{1f,1f};

    private bool isopen;
    private string audioopen = "";
    private string audioclose="";
    private string animopen = "";
    private string animclose = "";
    private int shipid;
    public int BLOCKID {get;private set;}
    public int BLOCKTYPE {get;private set;}

    public void init(GameObject _gameObject, SHIP_Control _shipctrl,int index,int blocktype)
    {
        BLOCKTYPE = blocktype;
        BLOCKID = index;
        gameObject = _gameObject;
        transf = _gameObject.transform;
        gamectrl = _shipctrl.getGamectrl();
        netctrl = _shipctrl.getNetctrl();
        shipid = _shipctrl.shipid;

        Data_Block datablock = _shipctrl.getDatactrl().blockiddata[BLOCKTYPE];
            // The sounds and animations strings are comma separated as open, close; a missing
            // close entry stays empty and is skipped in cmd.
            string[] sounds = datablock.sounds.Split(',');
            audioopen = sounds[0];
            if(sounds.Length>1)
            {
                audioclose=sounds[1];
            }
        string[] animations = datablock.animations.Split(',');
        animopen = animations[0];
        if(animations.Length>1)
        {
            animclose = animations[1];
        }

        SphereCollider[] colliders = _gameObject.GetComponents<SphereCollider>();
        for(int i = 0;i<Mathf.Min(2,colliders.Length);i++)
        {
            colliders[i].isTrigger=true;
            colpos[i]=colliders[i].center;
            colradius[i]=colliders[i].radius;
        }
        _gameObject.AddComponent<OnCollission>().init(ontriggerenterexit);
    }

    void ontriggerenterexit(Collider collision,bool isenter)
    {
        // Both spheres are re-tested on every trigger event, so leaving one sphere while standing
        // in the other keeps the bath open.
        bool collisionhappening =Physics.CheckSphere(transf.TransformPoint(colpos[0]),colradius[0],layermaskpl)||Physics.CheckSphere(transf.TransformPoint(colpos[1]),colradius[1],layermaskpl);

        if(!collisionhappening&&isopen)
        {
          // isopen changes only after cmd has run, and the request is true so the change is
          // broadcast.
          cmd(CMD.ANY,2,0,true);
          isopen = false;
        }
        else if(collisionhappening&&!isopen)
        {
            cmd(CMD.ANY,1,0,true);
            isopen = true;
        }
    }

    /// <summary>
    /// A data1 value of 1 opens and any other value closes. Empty sound or animation names are
    /// skipped. The state is not stored here, so isopen is changed only by the local trigger logic.
    /// </summary>
    public bool cmd(CMD cmd,int data1,int data2,bool request)
    {
        if(request&&netctrl.cansend)
        {
            Msg_49_SyncCompState synstate = new Msg_49_SyncCompState(){shipid=shipid,blockid=BLOCKID,state=data1};
             if(netctrl.isserver)
            {
                netctrl.sendtoclients(synstate,true);
            }
            else
            {
                netctrl.sendtoserver(synstate,true);
            }
        }

        if(data1==1)
        {
            if(audioopen.Length>0)
            {
                gamectrl.audiomanager3d(audioopen,2.5f,transf,new Vector3(0.0f, 1.2f, -1f),2f);
            }
            if(animopen.Length>0)
            {
            gamectrl.addanimation(animopen,gameObject,true);
            }
        }
        else
        {
            if(audioclose.Length>0)
            {
                gamectrl.audiomanager3d(audioclose,2.5f,transf,new Vector3(0.0f, 1.2f, -1f),2f);
            }
            if(animclose.Length>0)
            {        
            gamectrl.addanimation(animclose,gameObject,true);
            }
        }

        return true;

    }

    public void onDestroy(bool dropitems)
    {

    }

    public void pressButton(int id,int type,int state,bool request,bool bypass)
    {
        Debug.LogWarning("PRESS SHOULD NOT BE ACCESSD "+BLOCKTYPE);
    }
}
public class COMP_Reactor : IComp
{
    private SHIP_Control shipctrl;
    private NETWORK_Control netctrl;
    public int BLOCKID {get;private set;}
    public int BLOCKTYPE {get;private set;}

    /// <summary>
    /// The first child is shown only while systemstats[1,53] equals 1.
    /// </summary>
    private GameObject child0;

    public void init(GameObject _gameObject, SHIP_Control _shipctrl,int index,int blocktype)
    {
        BLOCKTYPE = blocktype;
        BLOCKID = index;
        shipctrl = _shipctrl;
        netctrl = shipctrl.getNetctrl();
        child0 = _gameObject.transform.GetChild(0).gameObject;

        shipctrl.onButtonsChangedCommand+=onButtonsChanged;

        shipctrl.getGamectrl().delayrun(startup,0.01f);
    }
    /// <summary>
    /// Waits until the game reaches the Sandbox stage before reading system stats for the first
    /// time.
    /// </summary>
    bool startup()
    {
        if(netctrl.gamestage<GameStage.Sandbox)
        {
            return false;
        }
        onButtonsChanged(1);
        return false;
    }
    /// <summary>
    /// Only system set 1 is relevant to the reactor; other sets are ignored.
    /// </summary>
    private void onButtonsChanged(int system)
    {
        if(system==1)
        {
            child0.SetActive(shipctrl.systemstats[1,53]==1);
        }
    }

    public void onDestroy(bool dropitems)
    {
        shipctrl.onButtonsChangedCommand-=onButtonsChanged;
    }

    public bool cmd(CMD cmd,int data1,int data2,bool request)
    {
        return true;
    }
    public void pressButton(int id,int type,int state,bool request,bool bypass)
    {
    }
}

public class COMP_Holiday : IComp
{
 public int BLOCKID {get;private set;}
    public int BLOCKTYPE {get;private set;}

    /// <summary>
    /// Uses the local clock's month and day at spawn time to choose one of five children. The first
    /// matching calendar window wins, and child 4 is shown when no window matches. The choice is
    /// not updated while the block exists.
    /// </summary>
    public void init(GameObject _gameObject, SHIP_Control _shipctrl,int index,int blocktype)
    {
        BLOCKTYPE = blocktype;
        BLOCKID = index;
        int holiday =4;

        int month = System.DateTime.Now.Month;
        int day = System.DateTime.Now.Day;

        if((month==10&&day>28)||(month==11&&day<3))
        {
            holiday=0;
        }
        else if((month==12&&day>18)||(month==1&&day<7))
        {
            holiday=1;
        }
        else if((month==3&&day>22)||(month==4&&day<25))
        {
            holiday=2;
        }
        else if(month==2&&day==3)
        {
            holiday=3;
        }

        _gameObject.transform.GetChild(0).gameObject.SetActive(holiday==0);
        _gameObject.transform.GetChild(1).gameObject.SetActive(holiday==1);
        _gameObject.transform.GetChild(2).gameObject.SetActive(holiday==2);
        _gameObject.transform.GetChild(3).gameObject.SetActive(holiday==3);
        _gameObject.transform.GetChild(4).gameObject.SetActive(holiday==4);

    }

    public bool cmd(CMD cmd,int data1,int data2,bool request)
    {
        return true;
    }

    public void onDestroy(bool dropitems)
    {
    }

    /// <summary>
    /// Pressing opens an external web page through Application.OpenURL; the block keeps no state.
    /// </summary>
    public void pressButton(int id,int type,int state,bool request,bool bypass)
    {
        Application.OpenURL("https://store.steampowered.com/app/1285690/Adrorium");
    }
}

public class COMP_Heal:IComp
{
    private bool gridenabled;
    private bool buttonenabled;
    /// <summary>
    /// Set to gridenabled and buttonenabled combined: healing and the screen are active only when
    /// grid 0 is on and systemstats[7,57] is 1.
    /// </summary>
    private bool enabled;
    private GameObject screen;
    private GameObject hp;
    private Transform hptransf;
    private SHIP_Control shipctrl;
    private GAME_Control gamectrl;
    private Vector3 detectposition;
    private bool playerdetected;
    private Transform transf;
    private PLAYER_Control plctrl;
    private Transform pltransf;
    private GameObject heal;
    public int BLOCKID {get;private set;}
    public int BLOCKTYPE {get;private set;}
    /// <summary>
    /// Health added per heal tick, overridden by scriptparams[1]. Ticks run every 0.5 seconds.
    /// </summary>
    private float healamount = 1.5f;
    /// <summary>
    /// Health at which healing stops, overridden by scriptparams[0].
    /// </summary>
    private float maxheal = 80;
    public void init(GameObject _gameObject, SHIP_Control _shipctrl,int index,int blocktype)
    {
        BLOCKTYPE = blocktype;
        BLOCKID = index;
        shipctrl = _shipctrl;
        gamectrl = _shipctrl.getGamectrl();
        transf = _gameObject.transform;
        plctrl = shipctrl.getPlctrl();
        // Distance is measured from the local player's head, so only the local player is healed by
        // this block.
        pltransf = shipctrl.getRefs().pl.head;

        screen = _gameObject.transform.GetChild(0).gameObject;
        heal =_gameObject.transform.GetChild(1).gameObject;
        hp =_gameObject.transform.GetChild(2).gameObject;
        screen.SetActive(false);
        hp.SetActive(false);
        hptransf = hp.transform;

        shipctrl.gridid[0].onToggled+=onAuxToggled;
        shipctrl.onButtonsChangedCommand+=onButtonsChanged;

        shipctrl.getGamectrl().delayrun(startup,0.0001f);

        SphereCollider collider = _gameObject.GetComponent<SphereCollider>();
        if(collider!=null)
        {
            detectposition = collider.center;
            collider.isTrigger = true;

            _gameObject.AddComponent<OnCollission>().init(checkauto);
        }

        Data_Block datablock = shipctrl.getDatactrl().blockiddata[BLOCKTYPE];
        if(datablock.scriptparams!=null)
        {
            if(datablock.scriptparams.Length>0)
            {
                maxheal = datablock.scriptparams[0];
            }
            if(datablock.scriptparams.Length>1)
            {
                healamount= datablock.scriptparams[1];
            }
        }
    }
    /// <summary>
    /// Seeds both flags from current ship state, because the event handlers only fire on later
    /// changes.
    /// </summary>
    private bool startup()
    {
        onButtonsChanged(7);
        onAuxToggled(shipctrl.gridid[0].on);
        return false;


    }

    private void onAuxToggled(bool type)
    {
        gridenabled = type;

        setstate(gridenabled&&buttonenabled);
    }

    private void onButtonsChanged(int type)
    {
        if(type!=7)
        {
            return;
        }

        buttonenabled = shipctrl.systemstats[7,57]==1;

        setstate(gridenabled&&buttonenabled);
    }

    /// <summary>
    /// Enabling resets the health bar to near zero, then re-runs detection so a player already in
    /// range is handled.
    /// </summary>
    private void setstate(bool newstate)
    {
        enabled = newstate;

        screen.SetActive(enabled);
        hp.SetActive(enabled);
        if(newstate)
        {
            hptransf.localScale = new Vector3(1,0.0001f,1);
            checkauto(null,false);
        }
    }

    void checkauto(Collider collision,bool isenter)
    {
        // Compares squared distance to avoid a square root. 0.048 corresponds to roughly 0.22
        // units from the collider centre.
        bool playerisindrange = (pltransf.position-transf.TransformPoint(detectposition)).sqrMagnitude <0.048f;


        if(!playerdetected&&playerisindrange)
        {
            if(enabled)
            {
                // The bar height is health / 100 plus a small offset, so health 80 gives a scale
                // of 0.801.
                hptransf.localScale= new Vector3(1,plctrl.playerhealth*0.01f+0.001f,1);
            }
            // Entering range starts the heal loop; checkheal reschedules itself every 0.5 seconds
            // while playerdetected stays true.
            gamectrl.delayrun(checkheal,0.5f);
        }
        else if(playerdetected&&!playerisindrange)
        {
            hptransf.localScale = new Vector3(1,0.0001f,1);
        }
        playerdetected = playerisindrange;

    }
    private int notifflipflot = 1;
    private bool resetheal = false;
    /// <summary>
    /// Schedules the next tick before doing any work, so the loop continues through the suit check.
    /// It stops on the first tick after the player leaves or onDestroy clears playerdetected.
    /// </summary>
    bool checkheal()
    {
        if(hptransf==null)
        {
          return false;
        }

        if(playerdetected)//recall if player is still detected
        {
            gamectrl.delayrun(checkheal,0.5f);
        }
        else
        {
            return true;
        }

        if(plctrl.suiton&&enabled&&plctrl.playerhealth<maxheal)
        {
            // The counter starts at 1, so the popup appears on ticks 1, 6, 11 and so on, about
            // once every 2.5 seconds while blocked.
            if(notifflipflot % 5 == 1)
            {
            plctrl.popuptext("Can't heal through suit.");
            }
            notifflipflot+=1;
            return false;
        }
        


        if(enabled&&plctrl.playerhealth<maxheal)
        {
            // Adds at most healamount minus 0.01 and never passes maxheal. With the defaults,
            // health 79.5 gains 0.5 to reach 80, and health 50 gains 1.49.
            plctrl.playerhealth+=Mathf.Clamp(maxheal-plctrl.playerhealth,0,healamount-0.01f);
            gamectrl.addcustomanimation(ANIMTYPE.SCALETO,new Vector3(1,plctrl.playerhealth*0.01f+0.001f,1),0.5f,hptransf.gameObject,true);
            gamectrl.audiomanager3d("buttonmolly",2.5f,transf,0.7f);
            Vector3 healheight = heal.transform.localPosition;
            healheight.y=Random.Range(0.7f,1.4f);
            gamectrl.addcustomanimation(ANIMTYPE.MOVETO,healheight,0.3f,heal,true);
            resetheal=true;
        }
        else if(resetheal)
        {
            Vector3 healheight = heal.transform.localPosition;
            healheight.y=1.4f;
            gamectrl.addcustomanimation(ANIMTYPE.MOVETO,healheight,0.1f,heal,true);
            resetheal=false;
        }

        return true;
    }

    public void onDestroy(bool dropitems)
    {
        shipctrl.gridid[0].onToggled-=onAuxToggled;
        shipctrl.onButtonsChangedCommand-=onButtonsChanged;
        // Clearing these lets a pending checkheal stop its loop instead of rescheduling.
        playerdetected = false;
        enabled = false;
    }

    public bool cmd(CMD cmd,int data1,int data2,bool request)
    {
        return true;
    }
    public void pressButton(int id,int type,int state,bool request,bool bypass)
    {
        Debug.LogWarning("PRESS SHOULD NOT BE ACCESSD "+BLOCKTYPE);
    }
}

/**TANK COMPONENT **/
public class COMP_Tank : IComp
{
    private GAME_Control gamectrl;
    GameObject bar;
    private Grid grid;
    public int BLOCKID {get;private set;}
    public int BLOCKTYPE {get;private set;}

    /// <summary>
    /// Binds the tank to the first child named INBS followed by a known grid key. Unknown keys are
    /// logged and skipped, and the loop stops at the first match. If nothing matches, grid stays
    /// null and no handler is added.
    /// </summary>
    public void init(GameObject _gameObject, SHIP_Control _shipctrl,int index,int blocktype)
    {
        BLOCKTYPE = blocktype;
        BLOCKID = index;
        Transform transf = _gameObject.transform;
        DATA_Control datactrl = _shipctrl.getDatactrl();
        gamectrl = _shipctrl.getGamectrl();
        Data_Grid griddata;
        /**Check all childs**/
        foreach(Transform child in transf)
        {
            GameObject child2 =child.gameObject;
            if(child2.name.StartsWith("INBS")&&child2.name.Length>4)
            {
                if(datactrl.griddata.TryGetValue(child2.name.Substring(4),out griddata))
                {
                grid = _shipctrl.gridid[griddata.id];

                grid.onChangedProc+=onvaluechaged;

                bar = child.gameObject;
                bar.transform.localScale=new Vector3(1,0.01f,1);
                // The small offsets avoid division by zero. An empty grid with maxstore 0 shows a
                // full bar, and stored 50 of 100 gives about 0.5.
                onvaluechaged((grid.stored+0.0001f)/(grid.maxstore+0.0001f));
                break;
                }
                else
                {
                    Debug.LogWarning("Unable to parse block part:"+child2.name);
                }
            }
        }//foreach child

    }

    public void onDestroy(bool dropitems)
    {
        if(grid!=null)
        {
        grid.onChangedProc-=onvaluechaged;
        }
    }

    /// <summary>
    /// The grid reports its fill as a fraction, and the bar's height animates to it over 0.97
    /// seconds.
    /// </summary>
    void onvaluechaged(float proc)
    {
 gamectrl.addcustomanimation(ANIMTYPE.SCALETO,new Vector3(1,proc,1),0.97f,bar,true);
    }
    public void pressButton(int id,int type,int state,bool request,bool bypass)
    {
    }

    public bool cmd(CMD cmd,int data1,int data2,bool request)
    {
        return true;
    }
}
