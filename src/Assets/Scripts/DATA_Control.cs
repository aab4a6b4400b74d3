/*
 * Holds the shared data of the game: references to sibling controllers, the data folder path,
 * settings and presets, the loaded content tables, block lookup tables and fixed name and size
 * tables. setreferences must run first, because it fills the controller references and path that
 * init and the mod reader use. init creates the folders, loads settings and bindings, then reads
 * the vanilla content and the mods and hands both to loadresourcess before listing the saves.
 * togglemod runs the same mod read and load again with one mod flipped, which also rebuilds the
 * mod panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class DATA_Control : MonoBehaviour
{
    //references
    GAME_Control gamectrl;
    NETWORK_Control netctrl;
    CANVAS_Control canvctrl;
    PLAYER_Control plctrl;
    PDA_Control pdactrl;
    REFERENCES_Control refs;

    //the game's data folder
    [HideInInspector]
    public string path;
    //settings in use, settings being edited in the menu, presets (low, medium, high, ultra)
    [HideInInspector]
    public AppSettings appsettings = new AppSettings();
    [HideInInspector]
    public AppSettings tempappsettings = new AppSettings();
    /// <summary>
    /// Four presets, from index 0 (lowest) to index 3 (highest), each a full set of graphics
    /// fields. Index 0 turns bloom, ambient occlusion and starlight off, and index 2 and above turn
    /// all three on.
    /// </summary>
    [HideInInspector]
    public AppSettings[] defaultappsettings = new AppSettings[] {
        new AppSettings() { g1 = 0, g2 = 0, g3 = 0, g4 = 0, g5 = 0, g6 = 0, g7 = 0, g8 = 0, g9 = 1, g10 = 0, g11 = 0, g12 = 0, p5 = 0, graphics_bloom = 0, graphics_ambientalocclusion = 0, graphics_starlight = 0 },
        new AppSettings() { g1 = 0, g2 = 1, g3 = 1, g4 = 1, g5 = 1, g6 = 1, g7 = 1, g8 = 1, g9 = 1, g10 = 1, g11 = 1, g12 = 2, p5 = 0, graphics_bloom = 1, graphics_ambientalocclusion = 0, graphics_starlight = 1 },
        new AppSettings() { g1 = 0, g2 = 2, g3 = 2, g4 = 2, g5 = 2, g6 = 2, g7 = 2, g8 = 2, g9 = 2, g10 = 2, g11 = 2, g12 = 3, p5 = 1, graphics_bloom = 1, graphics_ambientalocclusion = 1, graphics_starlight = 1 },
        new AppSettings() { g1 = 0, g2 = 3, g3 = 2, g4 = 3, g5 = 3, g6 = 3, g7 = 3, g8 = 3, g9 = 3, g10 = 2, g11 = 3, g12 = 5, p5 = 1, graphics_bloom = 1, graphics_ambientalocclusion = 1, graphics_starlight = 1 },
    };
    [HideInInspector]
    public PlayerInfo playerinfo = new PlayerInfo();
    [HideInInspector]
    public PlayerScores playerscores = new PlayerScores();
    /// <summary>
    /// Six 16:9 resolutions in ascending order, from 1280x720 to 3840x2160.
    /// </summary>
    [HideInInspector]
    public Vector2Int[] resolutions = new Vector2Int[] { new Vector2Int(1280, 720), new Vector2Int(1366, 768), new Vector2Int(1600, 900), new Vector2Int(1920, 1080), new Vector2Int(2560, 1440), new Vector2Int(3840, 2160) };
    //item colors by rarity
    [HideInInspector]
    public Color[] colors = new Color[] { Color.white, new Color(0.75f, 0.75f, 0.75f, 1f), Color.green, new Color(0f, 0.6f, 0f, 1f), Color.cyan, Color.blue, new Color(0.6f, 0f, 1f, 1f), Color.magenta, Color.yellow, new Color(1f, 0.5f, 0f, 1f), Color.red, new Color(0.5f, 0f, 0f, 1f) };
    [HideInInspector]
    public Universe[] saves = new Universe[0];
    [HideInInspector]
    public bool dataloaded;
    bool issetingkey;

    //content
    [HideInInspector]
    public ConfigData vanilladata;
    [HideInInspector]
    public ConfigData moddataformp;
    [HideInInspector]
    public List<Modscript> modscripts = new List<Modscript>();
    [HideInInspector]
    public Dictionary<string, Data_Item> itemdata;
    [HideInInspector]
    public Dictionary<int, Data_Item> itemiddata;
    [HideInInspector]
    public Dictionary<string, Data_Block> blockdata;
    [HideInInspector]
    public Dictionary<int, Data_Block> blockiddata;
    [HideInInspector]
    public Dictionary<string, Data_Recipe> recipedata;
    [HideInInspector]
    public Dictionary<string, Data_Research> researchdata;
    [HideInInspector]
    public Dictionary<string, Data_Mission> missiondata;
    [HideInInspector]
    public Dictionary<string, Data_Loot> lootdata;
    [HideInInspector]
    public Dictionary<string, Data_Dialog> dialogdata;
    [HideInInspector]
    public Dictionary<string, Data_Manualentry> manualentrydata;
    [HideInInspector]
    public Dictionary<string, Data_Planet> planetdata;
    [HideInInspector]
    public Dictionary<string, Data_Gametype> gametypedata;
    [HideInInspector]
    public Dictionary<string, Data_Shipclass> designdata;
    [HideInInspector]
    public Dictionary<string, Mesh> meshdata;
    [HideInInspector]
    public Dictionary<string, Material> materialdata;
    [HideInInspector]
    public Dictionary<string, AudioSource> audiodata;
    [HideInInspector]
    public Dictionary<string, AnimData[]> animationdata;
    [HideInInspector]
    public Dictionary<string, Data_Image> imagedata;
    [HideInInspector]
    public Dictionary<string, Data_Grid> griddata;
    [HideInInspector]
    public List<Data_Grid> grididdata;
    [HideInInspector]
    public Dictionary<string, Data_Craftingtab> craftingtabdata;
    [HideInInspector]
    public List<Data_Craftingtab> craftingtabiddata;
    [HideInInspector]
    public GameObject audioparent;

    //power, thrust and block tables (loadresources_blocks)
    [HideInInspector]
    public Dictionary<int, List<Vector2Int>> blockstore, blockgen, blockcons;
    [HideInInspector]
    public Dictionary<int, List<Vector3Int>> blockgenstate, blockconsstate;
    [HideInInspector]
    public Dictionary<int, List<Vector4Int>> blockgenshipstate, blockconsshipstate;
    [HideInInspector]
    public Dictionary<int, List<Consume4Info>> blockgenshipstategroup, blockconsshipstategroup;
    [HideInInspector]
    public Dictionary<int, List<Consume5Info>> blockboost;
    [HideInInspector]
    public Dictionary<int, Vector3Int> blockthrust, blockthrustrotele, blockthrustrotwater, blocksensorrangeshipstate;
    [HideInInspector]
    public Dictionary<int, int> blocksensorrange;
    [HideInInspector]
    public List<Vector2Int> blockshields;
    [HideInInspector]
    public List<int> blockswithextcol, crafterblocks, automatonblocks;
    [HideInInspector]
    public List<string> crafterblocksnames;
    [HideInInspector]
    public GameObject blockprefabparent, ghostblockprefabparent;
    [HideInInspector]
    public Dictionary<int, IntAndVector3IntArray> upgradeadjacentdata;
    [HideInInspector]
    public int maxblockindex;
    [HideInInspector]
    public List<int> subsystweap, subsystengi, subsystsh;
    //block groups: names and ids
    [HideInInspector]
    public readonly string[] groupfeed1 = new string[] { "reactors", "turbines", "generators", "solarpanels", "fuelcells", "fusion", "singularity", "batteries", "transformers", "electrolyzers", "shields", "mfms", "rcs", "boosters", "gyros", "apturrets", "cpns", "aicore", "antennas", "lifts", "gatlings", "rocketlaunchers", "railguns", "plasmaguns", "hookguns" };
    /// <summary>
    /// Paired by index with groupfeed1, and both arrays have 25 entries. Indices 0 to 19 map to ids
    /// 1 to 20, then "gatlings" maps to 22, and no name maps to 21.
    /// </summary>
    [HideInInspector]
    public readonly int[] groupfeed2 = new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 22, 23, 24, 25, 26 };

    //ship size classes by volume
    [HideInInspector]
    public string[] shipsizes = new string[] { "Shuttle", "Corvette", "Frigate", "Destroyer", "Cruiser", "Battleship", "Dreadnought" };
    /// <summary>
    /// Six values for the seven names in shipsizes, one fewer than the names. They rise from 200 to
    /// 18000.
    /// </summary>
    [HideInInspector]
    public int[] shipsizevolumes = new int[] { 200, 600, 1500, 3500, 8000, 18000 };
    /// <summary>
    /// stationsizevolumes below has three values for these four names, from 1000 to 20000.
    /// </summary>
    [HideInInspector]
    public string[] stationsizes = new string[] { "Outpost", "Station", "Starbase", "Citadel" };
    [HideInInspector]
    public int[] stationsizevolumes = new int[] { 1000, 5000, 20000 };
    //names for planet bases
    [HideInInspector]
    public string[] basenames = new string[] { "Outpost Alpha", "Base Beta", "Camp Gamma", "Station Delta", "Haven Epsilon", "Post Zeta", "Colony Eta", "Depot Theta" };

    /// <summary>
    /// Every controller is taken from the same GameObject. path becomes Unity's persistent data
    /// folder, under which Data, Saves, Ships and Mods are created.
    /// </summary>
    public void setreferences()
    {
        gamectrl = GetComponent<GAME_Control>();
        netctrl = GetComponent<NETWORK_Control>();
        canvctrl = GetComponent<CANVAS_Control>();
        plctrl = GetComponent<PLAYER_Control>();
        pdactrl = GetComponent<PDA_Control>();
        refs = GetComponent<REFERENCES_Control>();
        path = Application.persistentDataPath;
    }

    //start-up reading: folders, settings, bindings, scores, vanilla content, mods, saves
    public void init()
    {
        // Creates the four folders before anything is read, since settings, Loaded.json, saves and
        // mods all live in them.
        foreach (string folder in new string[] { "Data", "Saves", "Ships", "Mods" })
        {
            createdirectory(folder);
        }
        audioparent = new GameObject("LIST AUDIO");
        // initialload is true only while this start-up sequence runs and is cleared once the saves
        // are listed.
        initialload = true;
        loadsettings();
        //each installation gets its own player id
        if (playerinfo.playerid == 0)
        {
            // Runs when the loaded settings hold no id. Random.Next(1, int.MaxValue) never returns
            // 0, so the id is saved once and the branch never runs again.
            playerinfo.playerid = new System.Random().Next(1, int.MaxValue);
            savesettings(false, true, false);
        }
        readbindings();
        long meshloadms = 0;
        // Vanilla content is read once and kept in vanilladata, so a mod toggle later reuses it
        // instead of reading it again. meshloadms is not used after this call.
        vanilladata = readvanilla(ref meshloadms);
        // The empty string asks readmods for no toggle. It still rewrites Loaded.json and builds
        // the mod panel.
        loadresourcess(vanilladata, readmods(""));
        printsavelist();
        dataloaded = true;
        initialload = false;
    }

    //switches a mod on or off (Data/Loaded.json) and reloads the content
    public void togglemod(string modname)
    {
        // Recombines the stored vanilla data with a fresh mod read that flips this mod, then plays
        // the menu click sound.
        loadresourcess(vanilladata, readmods(modname));
        gamectrl.audiomanager("menuclick");
    }
}
