/*
 * Runs the local player: it holds the player's inventories and ship-inventory UI caches, survival
 * stats, key bindings, building and interaction state, and references to the sibling controllers
 * on the same GameObject. setreferences has to run first, because initAwake and init both
 * dereference the controllers it fetches. initAwake waits ten frames and then caches the player's
 * rigidbody and transform, seeds the space dust and builds the GUI styles. init sets layer masks
 * and builds a placeholder inventory, and load then replaces it with saved Player_Stats. Update
 * runs the per-frame input, building, status and movement pipeline once the game reaches the
 * Sandbox stage. FixedUpdate eases the camera FOV, and timer runs half-second and one-second
 * chores off Update.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using ExitGames.Client.Photon;
using NAudio.Wave;
using UnityEngine.Networking;

public partial class PLAYER_Control : MonoBehaviour
{
    [Header("References")] 
    private GAME_Control gamectrl;
    private NETWORK_Control netctrl;
    private CANVAS_Control canvctrl;
    private DATA_Control datactrl;
    private PDA_Control pdactrl;
    private REFERENCES_Control refs;
    
    /// <summary>
    /// Jagged inventory array built by initinventory with five entries, in the cinvtype order:
    /// empty crafting array, belt, back, suit (an empty array while the suit is off), and null for
    /// the ship.
    /// </summary>
    public Item[][] inv;
    
    private Item dragitem = new Item();

    /// <summary>
    /// Sized to datactrl.itemiddata.Count and indexed by item index; initinventory reallocates it,
    /// and countitems fills it before the inventory panel is built.
    /// </summary>
    [HideInInspector] public int[] itemcount;//the item count in your inventory
    [HideInInspector] public int[] shipitemcount;//the item count of all items in the ship inventory

    /// <summary>
    /// Entries stay null for items that never got a UI slot; initinventory destroys the slot and
    /// count GameObjects of each non-null entry before it allocates a fresh array.
    /// </summary>
    private CachedShipInv[] shipinvcache;//the cached ship inventory slots, one per item
    /// <summary>
    /// Six lists, created empty every time initinventory runs.
    /// </summary>
    private LinkedList<CachedShipInv>[] shipinvcachelists;
    private int shipinvemptyslots;
    private int shipinvfullslots;

    public bool accesstoshipinventory;//whether the player can see the inventory of the ship

    /// <summary>
    /// Set to -1 by initinventory after the counts are rebuilt.
    /// </summary>
    private int lastshipcountitems;//the last timestamp the inventory of the ship was counted

    [HideInInspector] public List<string> inventorymisscargo1;//the dialog lines which will be shown when the player misses a needed item to sell
    [HideInInspector] public List<string> inventorydialogcargo1;//the dialog lines which will be shown when the player has all items to sell
    [HideInInspector] public bool inventorynpcsthatdontsell;//true if an NPC shows dialog which doesnt accept the merchandise

    [HideInInspector] public int beltselect;//the equipped item in the belt
    [HideInInspector] public int lastequippedslot;
    
    private int cinv;
    private int cinvtype;//the index of the currently selected inventory (0 - crafting; 1 - belt; 2 - back; 3 - suit;4 - ship; 5 - nano 6 - last cinvtype)
    private int dragcinvtype;//the drag & drop origin inventory
    private int dragcinv;//the drag & drop origin slot
    private bool isdragging;//if drag&drop is enabled
    
    private string lastequipmat;
    private string lastequipmesh;
    public int lastequipitem;
    private float crouchspeedmulty;

    [HideInInspector] public bool showdebug;
    [HideInInspector] public bool showgui;

    public bool showdriveui;
    
    [HideInInspector] public int dockedidship;
    [HideInInspector] public int dockedidvehicle;
    [HideInInspector] public bool inatmosphere;
    [HideInInspector] public bool planethaso2;
    [HideInInspector] public bool inatmospherewithdrag;
    [HideInInspector] public int planetid;
    [HideInInspector] public int magboots;

    [HideInInspector] public int poseformp;

    private bool runningtoggle;
    private bool _runtoggleflipflop;

    [HideInInspector] public COMP_Cockpit_Legacy drivecockpit_old;
    [HideInInspector] public IComp drivecockpit;
    [HideInInspector] private IComp seatscript;
    [HideInInspector] public SHIP_Control drivecockpit_ship;
    [HideInInspector] public IVehicle drivevehicle;

    private Vector3 lastplseatpos;
    private Vector3 lastplseatrot;

    public int seatblocktype;
    public int seatblockid;
    public int seatshipid;
    private bool drivelocked;
    private float seatsleep;
    private float seatmorale;
    private bool seatblackscreen;

    private float lastcommandtofire;

    private float downhitdist;
    
    private GameObject select;
    private GameObject selectlastrawdown;

    private GameObject selectlastraw;
    private GameObject buildobject;
    private GameObject selectrotateto;

    private Collider[] hitdowncolliders = new Collider[1];

    public InteractData interact = new InteractData();

    [HideInInspector] public bool flashlighton;

    private bool gamepause;
    private bool texting;
    private bool isbuilding;
    private bool canplace;
    private string buildprint;

    private int buildshipid;

    private Vector3 tempbuildpos;

    private Rigidbody localrb;
    public Transform transf;

    private float timer1s;
    private float timer05s;
    private bool camshacke;
    private bool playerblockfire;

    public bool playerblock;

    private int chattimer;

    private int lastbuildtype;
    private int cbuildrotx;
    private int cbuildroty;
    private int cbuildrotz;

    [HideInInspector] public float playerhealth;
    [HideInInspector] public float playerfood, playerwater, playersleep, playertoilet, playermorale;
    [HideInInspector] public float playersuitoxygen, playershipoxygen;
    
    /// <summary>
    /// 1080 is also the value load gives playershipoxygen.
    /// </summary>
    public int maxsuito2 = 1080;//the scene's value (Stopgame puts it back)

    /// <summary>
    /// Integer snapshots of the float stats; load resets every one of them to -1.
    /// </summary>
    private int lastplayerhealth;
    private int lastplayerfood, lastplayerwater, lastplayersleep, lastplayertoilet, lastplayermorale;
    private int lastplayersuitoxygen;
    
    private float startgamestamp;

    [HideInInspector] public int playerfaction;

    [HideInInspector] public bool suiton;//true if the suit is equipped
    private int suitinvsize;//the size of the suit inventory
    
    private Vector3 netpos;
    private Vector3 netrot;
    private int netheadrot;

    private bool issyncinginv;//if the inventory was not loaded, this var is kept on true. when true, the player is not allowed to player. gamestage=99
    
    private int cachedmphp;

    private int layerinteract;
    private int layerinitialbuild;
    private int layerdown;
    private int layerbuild;
    private int layercrouch;
    
    private int jumpvaultlayer;
    
    [HideInInspector] public int[,] bindings; //[0 - keyboard, 1 - xbox; 2-keycode_str_bytes0; 3-keycode_str_bytes1; 4-keycode_str_bytes2;  5 - keycode_str_bytes3; 6 - keycode_str_bytes4; 7 - keycode_str_bytes5; 8 - keycode_str_bytes6; 9 - keycode_str_bytes7];
    /// <summary>
    /// Allocated with 104 entries in init; Update reads bindings column 100 for the log key.
    /// </summary>
    private int[] tempbindings;

    public Keys key;
    
    string toolaction;
    int toolid;
    private float toolstep;
    private float toolmaxstep;

    private bool astateequip;
    private bool astatezoom;
    private bool astatepda;
    private bool astateiszoomlow;
    private bool astaterun;
    private bool astatewalk;

    private float animtimehand;

    private float animhelmetx;
    private float animhelmety;

    private int currentfov;
    [HideInInspector] public int targetfov;

    [HideInInspector] public float globalspeed2;

    public ParticleSystem.Particle[] spacedustparticle;

    public bool iscrouching;

    private GUIStyle guiStyle;
    private GUIStyle guiStylemedium;
    private GUIStyle guiStylelarge;

    private bool cursorlocked;
    private string[] voicecmdlist;

    private float selfdestructvoice;
    private bool cancelselfdestruct;

    private List<Vector2> touchstartpositions;

    /// <summary>
    /// Movement speed constants, kept as compile-time ints.
    /// </summary>
    private const int RUNSPEED = 5;
    private const int PLANETSPEED = 8;

    public double stampstarteddriving;
    
    public string[] craftersinrangecache;
    public List<string> craftersinrange;//list of crafting npcs in range, used as server op assistant in PDA
    private int _legsanimstate;
    private float lastpopuptextstamp;
    private Queue<PopUpTextTask> taskpopup = new Queue<PopUpTextTask>();
    private float counterhitmarker;
    private bool hideplayernames;
    public bool shownamesonproximityonly;
    /// <summary>
    /// Every controller must sit on the same GameObject as this component; call this before
    /// initAwake or init, since both read refs, datactrl, canvctrl or netctrl.
    /// </summary>
    public void setreferences()
    {
        gamectrl = GetComponent<GAME_Control>();
        netctrl = GetComponent<NETWORK_Control>();
        canvctrl = GetComponent<CANVAS_Control>();
        datactrl = GetComponent<DATA_Control>();
        pdactrl = GetComponent<PDA_Control>();
        refs = GetComponent<REFERENCES_Control>();
    }
    /// <summary>
    /// Coroutine that yields ten end-of-frame waits before it touches refs.pl, so the setup below
    /// runs only after ten frames have completed.
    /// </summary>
    public System.Collections.IEnumerator initAwake()
    {
        WaitForEndOfFrame endofframe = new WaitForEndOfFrame();
        for (int i = 0; i < 10; i++)
        {
            yield return endofframe;
        }

        // Helmet mesh comes from datactrl.meshdata under the key "helmet"; shadow casting is off
        // on the helmet renderer.
        refs.pl.helmet.gameObject.GetComponent<MeshFilter>().sharedMesh = datactrl.meshdata["helmet"];
        refs.pl.helmet.gameObject.GetComponent<MeshRenderer>().shadowCastingMode =UnityEngine.Rendering.ShadowCastingMode.Off;

        // transf is used unguarded by Update and timer once the Sandbox stage is reached, so this
        // coroutine has to finish before then.
        localrb = refs.pl.rb;
        transf = refs.pl.transf;

        // Random.Range(1, 3) on ints returns 1 or 2, so each sign is a coin flip; each axis offset
        // is 30–200 units with that sign, e.g. (45, -120, 180), so every particle lies at least 30
        // units from the player on each axis.
        spacedustparticle = new ParticleSystem.Particle[300];
        for (int i = 0; i < 300; i++)
        {
            int p1 = Random.Range(1, 3) == 2 ? 1 : -1;
            int p2 = Random.Range(1, 3) == 2 ? 1 : -1;
            int p3 = Random.Range(1, 3) == 2 ? 1 : -1;

            Vector3 offset = new Vector3(Random.Range(30f, 200f) * p1, Random.Range(30f, 200f) * p2,
                Random.Range(30f, 200f) * p3);
            spacedustparticle[i].position = offset + transf.position;
            spacedustparticle[i].startColor = new Color(1f, 1f, 1f, 1f);
            spacedustparticle[i].startSize3D = new Vector3(0.4f, 0.4f, 0.4f);
        }
        
        // Pushes all 300 seeded particles to the spacedust system at once.
        refs.pl.spacedust.SetParticles(spacedustparticle, 300);
        
        // Three OnGUI text styles: size 20 in white, size 60 and size 30 in red.
        guiStyle = new GUIStyle
        {
            fontSize = 20
        };
        
        guiStylelarge = new GUIStyle
        {
            fontSize = 60
        };
        
        guiStylemedium = new GUIStyle
        {
            fontSize = 30
        };
        
        guiStyle.normal.textColor = Color.white;
        guiStylelarge.normal.textColor = Color.red;
        guiStylemedium.normal.textColor = Color.red;
        
    }
    public void init()
    {
        // Layer bitmasks used by the raycasts; each one ORs the named layers into one int mask.
        layerbuild = LayerMask.GetMask("Build", "ShipWall", "Player", "OtherPlayer");
        layerinteract = LayerMask.GetMask("ShipHull", "ShipInt", "ShipIntNoCol", "Button", "Effect", "Item", "Ore", "Vehicle", "ShipWall", "Asteroid");
        layerinitialbuild = LayerMask.GetMask("ShipHull", "ShipInt", "ShipWall");
        layerdown = LayerMask.GetMask("ShipHull", "ShipWall", "ShipInt", "Planet", "Vehicle");
        layercrouch = LayerMask.GetMask("ShipHull", "ShipInt", "Vehicle", "ShipWall", "Asteroid");
        
        jumpvaultlayer = LayerMask.GetMask("OtherPlayer", "Planet", "Asteroid", "ShipWall", "ShipHull", "ShipInt", "Shield", "Vehicle");

        isbuilding = false;
        canplace = false;
        texting = false;
        gamepause = false;
        // Fresh key state; crouch(false) runs right after so the player starts standing.
        key = new Keys();

        crouch(false);

        // Scratch binding buffer with 104 entries, allocated once here.
        tempbindings = new int[104];
        
        showdebug = false;
        
        canvctrl.targettingset("check");
        
        // Dummy pass: allocates the count arrays, ship caches and empty inventories, then returns
        // early. load calls initinventory again with the real items.
        initinventory(true, new Item[0],new Item[0],new Item[0]);
        
        // Craft list population runs as a coroutine on the canvas controller.
        StartCoroutine(canvctrl.populatecraftlist());
        
        // -1 matches no build type.
        lastbuildtype = -1;

        // Escape-menu labels depend on role: a host gets save-and-close and close-without-saving,
        // a client only relabels button 1 to Disconnect, and single player gets save-and-exit and
        // exit-without-saving.
        if (netctrl.ismultiplayer)
        {
            if (netctrl.isserver)
            {
                refs.ui.escbutton1.text = "(SAVE)\nClose server";
                refs.ui.escbutton2.text = "Close Server\nNO SAVING";
            }
            else
            {
                refs.ui.escbutton1.text = "Disconnect";
            }
        }
        else
        {
            refs.ui.escbutton1.text = "SAVE & EXIT";
            refs.ui.escbutton2.text = "EXIT\nNO SAVING";
        }

        // This condition reduces to single player or hosting, so clients never see buttons 3 and
        // 4.
        refs.ui.escbuton3.SetActive(!netctrl.ismultiplayer || (netctrl.ismultiplayer && netctrl.isserver));
        refs.ui.escbutton4.SetActive(!netctrl.ismultiplayer || (netctrl.ismultiplayer && netctrl.isserver));
    }
    /// <summary>
    /// Applies saved stats on top of the state built by init; the inventory sizes come from the
    /// gametype entry of the current universe.
    /// </summary>
    public void load(Player_Stats stats)
    {
        Data_Gametype gametypedata = datactrl.gametypedata[gamectrl.univ.gametype];
        // suitinvsize is set before setsuit is called with the saved flag.
        suitinvsize = gametypedata.suitsize;
        
        setsuit(stats.suiton, true);
        
        // Each inventory is deserialized to its gametype size; note the local order w3 = belt, w2
        // = back, w1 = suit, which matches the belt, back, suit parameters of initinventory.
        Item[] w3 = deserializeitems(stats.invbelt, gametypedata.beltsize,"Belt load cl");
        Item[] w2 = deserializeitems(stats.invback, gametypedata.backpacksize,"Backpack load cl");
        Item[] w1 = deserializeitems(stats.invsuit, gametypedata.suitsize,"Suit load cl");
        
        initinventory(false, w3, w2, w1);
        
        // Saved magboot modes 5, 6, 8 and 10 are loaded as mode 2; every other value passes
        // through unchanged.
        if (stats.mags == 5 || stats.mags == 6 || stats.mags == 8 || stats.mags == 10)
        {
            stats.mags = 2;
        }
        
        setmagboots(stats.mags);
        setflashlight(stats.light);


        // Float stats are copied straight from the save, with no clamping here.
        playerhealth = stats.health;
        playerfood = stats.food;
        playerwater = stats.water;
        playersleep = stats.sleep;
        playertoilet = stats.toilet;
        playermorale = stats.morale;
        playersuitoxygen = stats.oxygen;
        playerfaction = stats.faction;

        // Reset every integer snapshot to -1.
        lastplayerhealth = -1;
        lastplayerfood = -1;
        lastplayerwater = -1;
        lastplayersleep = -1;
        lastplayertoilet = -1;
        lastplayermorale = -1;
        lastplayersuitoxygen = -1;

        // Clears the chat log except for its first child and starts the 15-tick countdown that
        // timer uses to hide the chat area, about 15 seconds while not texting.
        refs.ui.texting.gameObject.transform.parent.destroyChildrenExceptFirst();
        chattimer = 15;
        // Ship oxygen always starts at 1080 on load and is not read from the save.
        playershipoxygen = 1080;
        showdriveui = true;
        startgamestamp = Time.realtimeSinceStartup;
        hideplayernames = false;
    }

    /// <summary>
    /// Rebuilds count arrays, ship slot caches and the inventory layout; when dummy is false it
    /// also places the belt item, recounts, builds the UI and resets the selection state.
    /// </summary>
    private void initinventory(bool dummy, Item[] belt, Item[] back, Item[] suit)
    {
        itemcount = new int[datactrl.itemiddata.Count];
        shipitemcount = new int[datactrl.itemiddata.Count];

        //remove all cached slots
        if (shipinvcache != null)
        {   
            // Only entries that got a slot are non-null; both the slot object and its count text
            // object are destroyed.
            for (int i = 0; i < shipinvcache.Length; i++)
            {
                if (shipinvcache[i] != null)
                {
                    Destroy(shipinvcache[i].go);
                    Destroy(shipinvcache[i].textcount);
                }
            }
        }

        shipinvcache = new CachedShipInv[datactrl.itemiddata.Count];
        shipinvcachelists = new LinkedList<CachedShipInv>[6];
        for (int i = 0; i < shipinvcachelists.Length; i++)
        {
            shipinvcachelists[i] = new LinkedList<CachedShipInv>();
        }
        
        // When the suit is off, whatever suit array was passed in is replaced by an empty one.
        inv = new[] {new Item[0], belt, back, suit, null};
        if (!suiton)
        {
            inv[3] = new Item[0];
        }

        if (dummy) //for some inital refresh methods called when loaded the inventory, doesnt wanna crash
        {
            return;
        }
        
        //give default suit
        inv[1][0] = new Item {type = 8, size = 1};

        //count items will update itemcount[] with the correct value of each item
        countitems();
        // Both counts must be filled before canvctrl.updateinventory, which may read them when
        // building slots.
        countshipitems();

        //generate inventory panel in ADD mode (slots created), it may use itemcount[] and shipitemcount[] to include number of items per slot
        canvctrl.updateinventory();
        
        // Resets the ship-count marker and turns the item-fetching toggle on.
        lastshipcountitems = -1;
        refs.ui.itemfetching.isOn = true;

        // Refreshes the equipped item for the new belt contents.
        updateequippeditem(false, false);
        
        selectlastraw = null;
        interact.entitytype = 0;
        interact.type = 0;
        selectlastraw = null;
        
        // Closes any open GUI through the regular key handler.
        keyupdate("stopgui");
    }

    /// <summary>
    /// Debug report sent only to the Unity log, in three sections. First it counts how many recipes
    /// yield each item, both as the main output and as an additional output, where the item name is
    /// the text before the first ';'. Then it prints derived prices, and last it lists items
    /// without prices.
    /// </summary>
    private void _calcitemprices()
    {
        Dictionary<string, int> itemoccurences = new Dictionary<string, int>();
        
        foreach (Data_Recipe recipe in datactrl.recipedata.Values)
        {
            if (itemoccurences.ContainsKey(recipe.output))
            {
                itemoccurences[recipe.output]++; 
            }
            else
            {
                itemoccurences[recipe.output] = 1;
            }

            if (recipe.additionaloutput != null)
            {
                for (int i = 0; i < recipe.additionaloutput.Length; i++)
                {
                    string item = recipe.additionaloutput[i].Split(';')[0];
                    if (itemoccurences.ContainsKey(item))
                    {
                        itemoccurences[item]++; 
                    }
                    else
                    {
                        itemoccurences[item] = 1;
                    }
                }
            }
        }

        Debug.Log("ITEMS WITH MULTIPLE RECIPES:");
        foreach (KeyValuePair<string,int> pair in itemoccurences)
        {
            // Only counts above 2 are printed, so an item made by exactly two recipes does not
            // appear.
            if (pair.Value > 2)
            {
                Debug.Log($"{pair.Value}   {pair.Key}");
            }
        }

        //to calculate prices from recipes
        Debug.Log("CALCULATED PRICES FROM RECIPES:");
        foreach (Data_Recipe recipe in datactrl.recipedata.Values)
        {
            bool hasagivenprice = false;
            // hasagivenprice ends up true when the output already has both prices ≥ 0, or when any
            // ingredient has a negative price. Only recipes whose output lacks a price and whose
            // ingredients are all priced get a derived price.
            if (recipe.outp != 0 && datactrl.itemiddata.ContainsKey(recipe.outp))
            {
                Data_Item outputitem = datactrl.itemdata[recipe.output];

                if(outputitem.pricebuy > -1 && outputitem.pricesell > -1) { hasagivenprice = true; }

                foreach (Ingredient ingred in recipe.ingred)
                {
                    Data_Item itmingre = datactrl.itemiddata[ingred.type];

                    if(itmingre.pricebuy < 0 || itmingre.pricesell < 0) { hasagivenprice = true; break; }
                }

                if (!hasagivenprice)
                {
                    string precipeingred = "";
                    int sellcost = 0;
                    int buycost = 0;
                    foreach (Ingredient ingred in recipe.ingred)
                    {
                        Data_Item itmingre = datactrl.itemiddata[ingred.type];

                        // Costs are ingredient price times count, summed. E.g. 2×A selling at 10
                        // plus 1×B selling at 5 gives SELL:25, printed as "SELL:25/4" if the
                        // recipe yields 4.
                        sellcost += itmingre.pricesell * ingred.count;
                        buycost += itmingre.pricebuy * ingred.count;

                        precipeingred += $"  {itmingre.identifier}(s:{itmingre.pricesell}{(ingred.count > 1 ? "x" + ingred.count : "")}  b:{itmingre.pricebuy}{(ingred.count > 1 ? "x" + ingred.count : "")})";
                    }

                    string preadditionaloutput = recipe.additionaloutput == null ? "" : " ADDITIONAL:" + string.Join(",  ",recipe.additionaloutput);
                    
                    Debug.Log($"{recipe.identifier} SELL:{sellcost}{(recipe.outputcount>1 ? "/"+recipe.outputcount : "")} BUY:{buycost}{(recipe.outputcount>1 ? "/"+recipe.outputcount : "")} {precipeingred}{preadditionaloutput}");
                }
            }
        }
        
        //item with no price
        Debug.Log("ITEMS WITH NO PRICE:");
        // Lists items whose sell and buy prices are both zero or below.
        foreach (Data_Item item in datactrl.itemdata.Values)
        {
            if (item.pricesell <= 0 && item.pricebuy <= 0)
            {
                Debug.Log($"{item.identifier}     {item.name}");
            }
        }
    }

    /// <summary>
    /// Transfers items from the ship inventory to the player. Left click takes 1, or 100000 with
    /// craft-all held; right click takes 5, or 100 with craft-all held. If both clicks land in the
    /// same frame, the right-click amount wins.
    /// </summary>
    private void onclickedshipinv(int itemindex)
    {
        int isshift = 0;
        if (Input.GetKeyDown(KeyCode.Mouse0))
        {
            isshift = key.craftalldown ? 100000 : 1;
        }
        
        if (Input.GetKeyDown(KeyCode.Mouse1))
        {
            isshift = key.craftalldown ? 100 : 5;
        }

        //limit by the total. this way can allow user to click me 10000 times per second without lag
        if (isshift > shipitemcount[itemindex])
        {
            // E.g. a right click with only 3 in the ship gives 3; if cangiveitem then allows just
            // 2, fetchitems receives 2.
            isshift = shipitemcount[itemindex];
        }

        if (isshift == 0)
        {
            return;
        }
        
        //limit by how many the player can take before inv is full
        int howmany = cangiveitem(itemindex);
        if (isshift > howmany)
        {
            isshift = howmany;
        }

        //give the item
        fetchitems(itemindex, isshift, true, "fetch");
    }

    /// <summary>
    /// Escape, the log toggle and the F10 screenshot work at any game stage; the rest of the frame
    /// only runs from Sandbox on.
    /// </summary>
    private void Update()
    {
        //disconnect
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            refs.menu.maincanvas.SetActive(true);
            showgui = true;
        }

        if (netctrl.gamestage < GameStage.Sandbox)
        {
            KeyCode keylog = KeyCode.F7;
            try
            {
                // Falls back to F7 when bindings is null or too small to have column 100, since
                // the exception is swallowed.
                keylog = (KeyCode)bindings[0, 100];
            }
            catch(Exception){}
            
            if (Input.GetKeyDown(keylog))
            {
                refs.menu.logpanel.SetActive(!refs.menu.logpanel.activeSelf);
            }
        }

        if (Input.GetKeyDown(KeyCode.F10))
        {
            datactrl.writescreenshotfile();
            gamectrl.audiomanager("buttonmolly");
        }

        if (netctrl.gamestage < GameStage.Sandbox)
        {
            return;
        }


        // Per-frame order: dust, timers, input read, raycasts, building, status, movement keys,
        // actions, animation.
        spacedustupdate();

        timer();
        
        getinputs();

        // H toggles the drive UI, but not while typing in chat.
        if (!texting && Input.GetKeyDown(KeyCode.H))
        {
            showdriveui = !showdriveui;
        }

        drawrays();

        processbuilding();

        playerstatus();
        
        //update player movement inputs
        processkeys1();
        
        //disable it to uncache the key. key is set to true on processkeys1
        key.interact = false;
        //perform actions derived from the keyinputs
        processkeys2();
        
        //play animations
        animonupdate();

        if (isdragging)
        {
            refs.ui.dragimage.transform.position = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0);
        }

        // Cleared each frame before movement, so they stay false on any frame where playermove is
        // skipped.
        astaterun = false;
        astatewalk = false;

        // When paused, texting or under the startup overlay, the player does not move, but magboot
        // forces still apply below.
        if (!gamepause && !texting && !refs.ui.startupoverlay.activeSelf)
        {
            playermove();
        }
        else
        {
            //magboots
            if (magboots == 8)
            {
                //set player direction with poin31
                //point31 = 8 in planet surface
                //box109 = 8  item
                bool linteract = interact.entitytype == 0 && (interact.blocktype == 40 || interact.blocktype == 97) &&
                                 interact.distance < 1;
                // ft scales forces to a 60 fps baseline: at 30 fps ft = 2, so the same force per
                // second is kept.
                float ft = 60 * Time.deltaTime;
                //stay stickt to the ground
                if (downhitdist > 0.01f && !linteract)
                {
                    localrb.AddForce(transf.up * (-3500) * ft);
                }

                //set player direction when on the planet
                if (Time.frameCount % 60 == 1)
                {
                    foreach (PLANET_Control p in gamectrl.planets.Values)
                    {
                        if (p.checkinradious(transf.position) > -1)
                        {
                            Vector3 gdir = (transf.position - p.gameObject.transform.position).normalized;
                            transf.rotation = Quaternion.FromToRotation(transf.up, gdir) * transf.rotation;
                        }
                    }
                }
            }
            else if (magboots == 1)
            {
                float ft = 60 * Time.deltaTime;
                //keep sticked to the ground
                if (downhitdist > 0.002f)
                {
                    if (downhitdist < 1f)
                    {
                        localrb.AddForce(transf.up * (-1500) * ft);
                    }
                    else if (downhitdist < 1.5)
                    {
                        localrb.AddForce(transf.up * (-1000) * ft);
                    }
                    else if (downhitdist < 1.8)
                    {
                        localrb.AddForce(transf.up * (-600) * ft);
                    }
                    else if (downhitdist < 3)
                    {
                        localrb.AddForce(transf.up * (-300) * ft);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs the head-bob animation after stage 4 and steps the FOV toward targetfov, applying it to
    /// all three cameras.
    /// </summary>
    private void FixedUpdate()
    {
        if (netctrl.gamestage > 4)
        {
            animboobing();
        }

        if (targetfov != currentfov)
        {
            // Steps are 6 above a gap of 20, 2 above 1, else 1, so the FOV never overshoots. E.g.
            // going from 60 to 90 takes 60→66→72 (gap 18), then steps of 2 up to 90.
            int fdif = Mathf.Abs(targetfov-currentfov);
            if (fdif > 20)
            {
                currentfov += targetfov>currentfov ? 6:-6;
            }
            else if (fdif > 1)
            {
                currentfov += targetfov>currentfov ? 2:-2;
            }
            else
            {
                currentfov += targetfov>currentfov ? 1:-1;
            }
            refs.pl.camera1.fieldOfView = currentfov;
            refs.pl.camera2.fieldOfView = currentfov;
            refs.pl.camera3.fieldOfView = currentfov;
        }
    }

    /// <summary>
    /// Called from Update and runs half-second and one-second chores. Each countdown resets to its
    /// full period without carrying over the overshoot, so the real period is slightly longer than
    /// nominal.
    /// </summary>
    private void timer()
    {
        // Keeps the chat field focused while texting, except on Android.
        if (texting && !refs.ui.textinginput.isFocused && Application.platform != RuntimePlatform.Android)
        {
            refs.ui.textinginput.ActivateInputField();
        }
        
        if (timer05s > 0f)
        {
            timer05s -= Time.deltaTime;
        }
        else
        {
            timer05s = 0.5f;//2 times per second
            // Parent search and crafting-area checks run only after stage 4.
            if (netctrl.gamestage > 4)
            {
                searchforparent();
            }

            if (netctrl.gamestage > 4)
            {
                checkcraftingarea();
            }
        }
        
        if (timer1s > 0f)
        {
            timer1s -= Time.deltaTime;
        }
        else
        {
            timer1s = 1f;//once per second
            
            //check chat hide
            if (!texting)
            {
                // The countdown is frozen while texting. The area is hidden when the count hits
                // exactly 0, and the count keeps going negative after that, so the hide fires once
                // until chattimer is set again.
                chattimer--;
                if (chattimer == 0)
                {
                    refs.ui.textingarea.gameObject.SetActive(false);
                }
            }

            mouselockcheck();

            //consistency check for transf.scale = (1,1,1)
            if (Mathf.Abs((transf.localScale-new Vector3(1, 1, 1)).magnitude) > 0.001f)
            {
                transf.localScale = new Vector3(1, 1, 1);
            }
        }
    }
}
