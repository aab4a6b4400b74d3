/*
 * Handles faction reputation changes, procedural planet spawning and saving the host player's
 * state, and holds shared fields for projectiles, timers, batch settings, ore definitions and
 * cube-face mesh tables. Reputation changes update a politics matrix that is kept symmetric, can
 * be relayed over the network, and show popups when a change involving the player crosses the war
 * or ally threshold. A planet is spawned by choosing the lowest free id and deriving a seed from
 * it. The seed is passed to genplanetsettings, which reseeds Unity's global Random and builds a
 * mutated copy of a planet template. That copy goes to PLANET_Control.create, and the planet is
 * then registered in planets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public partial class GAME_Control : MonoBehaviour
{
    /// <summary>
    /// A positive amount lowers reputation and a negative one raises it. Nothing happens when
    /// amount is zero, when both factions are the same, or when otherfaction is 0 or 5. With
    /// request set and sending allowed, the server broadcasts and then applies the change locally,
    /// while a client sends to the server and returns without touching local state.
    /// </summary>
    public void reputationloss(int amount, int faction, int otherfaction, bool request = false)
    {
        if(amount != 0 && faction != otherfaction && otherfaction != 0 && otherfaction != 5)
        {
            if(request && netctrl.cansend)
            {
                var msg = new Msg_46_LoseRep();
                msg.faction1 = faction;
                msg.faction2 = otherfaction;
                msg.amount = amount;

                if (netctrl.isserver)
                {
                    netctrl.sendtoclients(msg, true);
                }
                else
                {
                    netctrl.sendtoserver(msg, true);
                    return;
                }
            }

            // Reads one orientation of the matrix and writes both, so the matrix stays symmetric.
            // For example, oldrep 150 with amount 100 gives newrep 50 in both cells.
            int oldrep = univ.politics[otherfaction, faction];

            int newrep = oldrep - amount;

            int[,] polit;
            // polit refers to the same array as univ.politics, so the chained assignment writes
            // both the [other, faction] and [faction, other] cells.
            polit = univ.politics;
            polit[otherfaction, faction] = (univ.politics[faction, otherfaction] = newrep);

            // The diplomacy view is refreshed before any early return, so it updates even for
            // changes between two factions other than the player's.
            pdactrl.updatediplomacy(false);
            
            // No popups when the relation was already at or below -1000 and stays there. Values
            // are not clamped here, so reputation can keep falling past -1000.
            if(newrep <= -1000 && oldrep <= -1000)
            {
                return;
            }

            // Only changes that involve the player's own faction produce popups or targeting
            // refreshes.
            if (plctrl.playerfaction != faction && plctrl.playerfaction != otherfaction)
            {
                return;
            }

            if (amount > 0)
            {
                plctrl.popuptext("Reputation <color=red>loss</color>.(" + amount.ToString() + ")");
            }
            else
            {
                // A negative amount is shown as a gain with the sign flipped, so -30 appears as
                // "gain.(30)".
                plctrl.popuptext("Reputation <color=green>gain</color>.(" + (-amount).ToString() + ")");
            }

            // Picks the name of whichever side is not the player's faction.
            string factionname = plctrl.playerfaction == faction ? univ.factionnames[otherfaction] : plctrl.playerfaction == otherfaction ? univ.factionnames[faction] : "";

            // The war threshold is -200, and only a crossing triggers it. Old -150 with amount 100
            // gives -250, which declares war, but old -300 going to -400 does nothing. Targeting
            // is reset and each ship's cockpit target display is refreshed so the new hostility
            // shows.
            if (oldrep >= -200 && newrep < -200)
            {
                canvctrl.targettingset("ship");
                foreach (SHIP_Control tsh in ships.Values)
                {
                    tsh.cockpitupdate("upddisptrgtinfo");
                }

                if (factionname.Length > 0)
                {
                    plctrl.popuptitle(factionname + " declared <color=red>war</color>.");
                }
            }
            else if (oldrep < -200 && newrep >= -200)
            {
                // Reverse crossing of -200: for example, -250 with amount -100 gives -150, which
                // ends the war.
                canvctrl.targettingset("ship");
                foreach (SHIP_Control tsh in ships.Values)
                {
                    tsh.cockpitupdate("upddisptrgtinfo");
                }

                if (factionname.Length > 0)
                {
                    plctrl.popuptitle(factionname + " is no longer at war with you.");
                }
            }
            
            // The ally threshold of 200 is checked independently of the war check, so one large
            // swing can fire both. Old 250 with amount 500 gives -250, which shows both the war
            // message and the lost-ally message.
            if (oldrep >= 200 && newrep < 200)
            {
                canvctrl.targettingset("ship");
                foreach (SHIP_Control tsh in ships.Values)
                {
                    tsh.cockpitupdate("upddisptrgtinfo");
                }

                if (factionname.Length > 0)
                {
                    plctrl.popuptitle(factionname + " is no longer an ally.");
                }
            }
            else if (oldrep < 200 && newrep >= 200)
            {
                // Upward crossing of 200: for example, 150 with amount -60 gives 210, and the
                // faction becomes an ally.
                canvctrl.targettingset("ship");
                foreach (SHIP_Control tsh in ships.Values)
                {
                    tsh.cockpitupdate("upddisptrgtinfo");
                }

                if (factionname.Length > 0)
                {
                    plctrl.popuptitle(factionname + " became an <color=green>ally</color>.");
                }
            }
        }
    }

    public void spawnplanet(string planettype, Vec3 pos, bool ismainsun, int basecount)
    {
        var planetobj = new GameObject();
        var pl = planetobj.AddComponent<PLANET_Control>();
        // New planets are parented under the fifth entry of gamelists.
        planetobj.transform.parent = gamelists[4].transform;

        Data_Gametype gametypedata = datactrl.gametypedata[univ.gametype];

        // Finds the lowest id not yet used in planets, starting at 1. With ids {1,2,4} present it
        // picks 3.
        int planetid = 1;
        for (; planets.ContainsKey(planetid); planetid++)
        {
        }

        // Uses integer arithmetic, so division truncates. With seedhash 123456, sector 2 and id 1:
        // 123456/1000 = 123, then 123*2*4 = 984, plus 10 gives 994. Different ids in the same
        // sector therefore get different seeds.
        int planetseed = (Mathf.Abs(univ.seedhash) / 1000) * univ.currentsector * (planetid + 3) + planetid * 10;
        // Setting g10 of 0 gives 16, 1 gives 32, and any other value gives 64.
        int uvmapid = datactrl.appsettings.g10 == 0 ? 16 : datactrl.appsettings.g10 == 1 ? 32 : 64;

        // Each step of g11 adds 0.5, so g11 = 2 gives 2.0.
        float atmosity = 1 + datactrl.appsettings.g11 * 0.5f;

        // planetid is passed through because ids 1 and 2 get fixed oxygen handling in
        // genplanetsettings.
        var gendata = genplanetsettings(planettype, univ.planetsize, planetseed, gametypedata.allowwaterplanet, gametypedata.allowlavaplanet, gametypedata.allownoatmoplanet, planetid);

        pl.create(pos, uvmapid, atmosity, gendata, datactrl, planetseed, planetid);

        // Registered only after create, so the next spawn's id search skips this id.
        planets.Add(planetid, pl);
    }

    /// <summary>
    /// Reseeds Unity's global Random, so the same seed and template always give the same planet,
    /// but only while the number and order of Random calls below stay unchanged. Adding or
    /// reordering a draw alters every later value. The global Random state is also left changed for
    /// any code that runs afterwards.
    /// </summary>
    public Data_Planet genplanetsettings(string identifier, int baseplanetsize, int planetseed, bool allowwater, bool allowlava, bool allownoatmo, int planetid)
    {
        UnityEngine.Random.InitState(planetseed);

        // The loops below mutate nested objects such as heightoperations and heightcolors, so they
        // must work on a copy for the shared template in planetdata to stay intact.
        var pdata = JsonUtility.FromJson<Data_Planet>(JsonUtility.ToJson(datactrl.planetdata[identifier])); //parse from json to clone instead of reference

        pdata._formula = FormulaSolver.process(pdata.formula, false);

        // Scales the base size by a percentage within plus or minus sizevariance. For example,
        // base 4000, variance 10 and a draw of 105 give 4000 * 1.05 = 4200.
        pdata.generateddiameter = Mathf.RoundToInt(baseplanetsize * (UnityEngine.Random.Range(100 - pdata.sizevariance, 100 + pdata.sizevariance) * 0.01f));

        foreach (var op in pdata.heightoperations)
        {
            if(op.type == OperationType.PERLIN || op.type == OperationType.PERLINABS)
            {
                // PERLIN-type operations have val1 multiplied by diameter/32000, so a 16000
                // diameter halves it and a 64000 diameter doubles it.
                op.val1 *= pdata.generateddiameter / 32000f;
            }
        }

        // Drawn before the water and lava draws, which fixes its place in the seeded sequence.
        int atmochance = UnityEngine.Random.Range(0, 100);

        // Random.Range(0, 100) with ints returns 0 to 99, so a waterchance of 30 succeeds on 30 of
        // 100 values. The draw happens even when allowwater is false, because && evaluates its
        // right side only when the left is true; that means no draw when it is false, which shifts
        // later values.
        pdata.haswater = allowwater && (pdata.waterchance > UnityEngine.Random.Range(0, 100));
        pdata.haslava = allowlava && (pdata.lavachance > UnityEngine.Random.Range(0, 100));
        // && binds tighter than ||. Id 1 always has oxygen and id 2 never does. Any other id needs
        // allownoatmo to be true and atmochance to exceed the earlier draw.
        pdata.hasoxygen = planetid == 1 || planetid != 2 && (allownoatmo && (pdata.atmochance > atmochance));
        // Rings ignore the gametype flags and depend only on ringchance.
        pdata.hasrings = pdata.ringchance > UnityEngine.Random.Range(0, 100);

        // In the template, the red channel of each height colour is a code from 1 to 9 that
        // selects how the colour is regenerated. Entries with any other red value are left
        // unchanged. Colour codes 2, 6 and 7 turn fixed orange with alpha 0 when the planet has
        // lava; every other generated colour gets alpha 127.
        foreach (var hgd in pdata.heightcolors)
        {
            if (hgd.col.r == 1)
            {
                // Code 1 depends on oxygen: with oxygen the green channel is drawn high and red
                // and blue low; without it all three channels are drawn over wide ranges.
                if (pdata.hasoxygen)
                {
                    hgd.col = new Color32((byte)UnityEngine.Random.Range(0, 70), (byte)UnityEngine.Random.Range(150, 255), (byte)UnityEngine.Random.Range(0, 70), (byte)127);
                }
                else
                {
                    hgd.col = new Color32((byte)UnityEngine.Random.Range(20, 240), (byte)UnityEngine.Random.Range(20, 250), (byte)UnityEngine.Random.Range(40, 250), (byte)127);
                }
            }
            else if (hgd.col.r == 2)
            {
                // Drawn for every code-2 entry before the branch, whether or not it is used.
                byte greycol = (byte)UnityEngine.Random.Range(180, 250);
                if (pdata.haswater)
                {
                    // With water, red and green share one value and blue is 0.
                    hgd.col = new Color32(greycol, greycol, (byte)0, (byte)127);
                }
                else if (pdata.haslava)
                {
                    hgd.col = new Color32((byte)255, (byte)165, (byte)0, (byte)0);
                }
                else
                {
                    hgd.col = new Color32((byte)UnityEngine.Random.Range(40, 130), (byte)UnityEngine.Random.Range(40, 130), (byte)UnityEngine.Random.Range(40, 130), (byte)127);
                }
            }
            else if (hgd.col.r == 3)
            {
                hgd.col = new Color32((byte)UnityEngine.Random.Range(140, 250), (byte)UnityEngine.Random.Range(0, 70), (byte)UnityEngine.Random.Range(0, 70), (byte)127);
            }
            else if (hgd.col.r == 4)
            {
                hgd.col = new Color32((byte)UnityEngine.Random.Range(10, 250), (byte)UnityEngine.Random.Range(10, 250), (byte)UnityEngine.Random.Range(10, 250), (byte)127);
            }
            else if (hgd.col.r == 5)
            {
                hgd.col = new Color32((byte)UnityEngine.Random.Range(30, 140), (byte)UnityEngine.Random.Range(30, 140), (byte)UnityEngine.Random.Range(30, 140), (byte)127);
            }
            else if (hgd.col.r == 6)
            {
                if (pdata.haslava)
                {
                    hgd.col = new Color32((byte)255, (byte)165, (byte)0, (byte)0);
                }
                else
                {
                    hgd.col = new Color32((byte)UnityEngine.Random.Range(100, 150), (byte)UnityEngine.Random.Range(0, 30), (byte)UnityEngine.Random.Range(0, 30), (byte)127);
                }
            }
            else if (hgd.col.r == 7)
            {
                if (pdata.haslava)
                {
                    hgd.col = new Color32((byte)255, (byte)165, (byte)0, (byte)0);
                }
                else
                {
                    hgd.col = new Color32((byte)UnityEngine.Random.Range(10, 70), (byte)UnityEngine.Random.Range(10, 70), (byte)UnityEngine.Random.Range(10, 70), (byte)127);
                }
            }
            else if (hgd.col.r == 8)
            {
                // Like code 1, this depends on oxygen, but it uses narrower and darker ranges.
                if (pdata.hasoxygen)
                {
                    hgd.col = new Color32((byte)UnityEngine.Random.Range(0, 35), (byte)UnityEngine.Random.Range(90, 130), (byte)UnityEngine.Random.Range(0, 35), (byte)127);
                }
                else
                {
                    hgd.col = new Color32((byte)UnityEngine.Random.Range(30, 140), (byte)UnityEngine.Random.Range(30, 140), (byte)UnityEngine.Random.Range(30, 140), (byte)127);
                }
            }
            else if (hgd.col.r == 9)
            {
                hgd.col = new Color32((byte)UnityEngine.Random.Range(150, 255), (byte)UnityEngine.Random.Range(150, 255), (byte)UnityEngine.Random.Range(150, 255), (byte)127);
            }
        }

        return pdata;
    }

    /// <summary>
    /// Copies the local player's inventories, toggles, vitals and transform into the first entry of
    /// players1 and univ.pltransform, and marks that player as admin.
    /// </summary>
    void saveplayerhostdata()
    {
        Player player0 = players1[0];
        player0.isadmin = true;
        player0.stats.invbelt = PLAYER_Control.serializeitems(plctrl.inv[1]);
        player0.stats.invback = PLAYER_Control.serializeitems(plctrl.inv[2]);
        player0.stats.invsuit = PLAYER_Control.serializeitems(plctrl.inv[3]);
        player0.stats.suiton = plctrl.suiton;
        player0.stats.light = plctrl.flashlighton;
        // Rounds to two decimals: 0.8765 * 100 = 87.65, which rounds to 88, then becomes 0.88. The
        // same applies to the six stats below.
        player0.stats.health = Mathf.Round(plctrl.playerhealth * 100) * 0.01f;
        player0.stats.food = Mathf.Round(plctrl.playerfood * 100) * 0.01f;
        player0.stats.water = Mathf.Round(plctrl.playerwater * 100) * 0.01f;
        player0.stats.sleep = Mathf.Round(plctrl.playersleep * 100) * 0.01f;
        player0.stats.toilet = Mathf.Round(plctrl.playertoilet * 100) * 0.01f;
        player0.stats.morale = Mathf.Round(plctrl.playermorale * 100) * 0.01f;
        player0.stats.oxygen = Mathf.Round(plctrl.playersuitoxygen * 100) * 0.01f;
        player0.stats.mags = plctrl.magboots;

        Vector3 thelocalpos = pltransf.localPosition;
        Vector3 thelocalrot = pltransf.localEulerAngles;
        // When dockedidship is negative and magboots equals 8, the saved position is moved 2 units
        // along the player's up vector.
        if (plctrl.dockedidship < 0 && plctrl.magboots == 8)
        {
            thelocalpos += pltransf.up * 2;
        }

        // Position is stored as integers at a scale of 100, so 1.234 becomes 123. Rotation is
        // stored as rounded Euler degrees without scaling. Array layout: 0–2 position, 3–5
        // rotation, 6 ship id, 7 vehicle id.
        thelocalpos *= 100;
        univ.pltransform = new int[] { 
            Mathf.RoundToInt( thelocalpos.x ),
            Mathf.RoundToInt( thelocalpos.y ),
            Mathf.RoundToInt( thelocalpos.z ), 
            Mathf.RoundToInt( thelocalrot.x ),
            Mathf.RoundToInt( thelocalrot.y ),
            Mathf.RoundToInt( thelocalrot.z ), 
            plctrl.dockedidship, 
            plctrl.dockedidvehicle};
    }

    string themecurrent = "";
    string themetarget = "";

    [HideInInspector] public int themestage = 100;

    [HideInInspector] public string version = "";
    [HideInInspector] public string fullversion = "";

    int globalprojindex = 1;
    
    int projlayernoshield = 1;
    int projlayer = 1;

    /// <summary>
    /// Projectiles are keyed by int id.
    /// </summary>
    public Dictionary<int, Projectile> projectiles = new Dictionary<int, Projectile>();

    int globalitemindex = 1;
    
    [HideInInspector] public int universescale = 500;

    /// <summary>
    /// Each timer starts at the number of seconds in its name.
    /// </summary>
    float net_counter2s = 2;
    float counter1s = 1;
    float counter4s = 4;
    float counter01s = 0.1f;
    float counter7s = 7;
    float counter3s = 3;
    float counter2s = 2;
    [HideInInspector] public bool allowmove = true;

    /// <summary>
    /// Integer codes used to classify sector entities, from 0 to 4.
    /// </summary>
    static class SECTORENTITYTYPE
    {
        public const int SUN = 0;
        public const int ASTEROIDFIELD = 1;
        public const int STATION = 2;
        public const int PLANET = 3;
        public const int GASPATCH = 4;
    }
    
    /// <summary>
    /// Fixed capacity of 128 positions.
    /// </summary>
    Vector3[] checkplanetpositions = new Vector3[128];

    public List<AnimAction> animations = new List<AnimAction>();

    public Batch batch = new Batch();

    List<DelayPair> delayrunlist = new List<DelayPair>();

    /// <summary>
    /// Settings group with defaults: port 2065, maxfps 6, up to 16 players, and sector and planet
    /// size codes 3 and 4.
    /// </summary>
    public class Batch
    {
        public bool enabled = false;
        public bool autoportforward = false;
        public bool allowbuildoutside = false;
        public bool allowclientcreative = false;
        public List<int> adminplayers = new List<int>();
        public List<int> blacklist = new List<int>();
        public string savename = "Dedicated Server";
        public string gametype = "spacesurvival";
        public string password = "";
        public string seed = "";
        public int sectorsize = 3;
        public int planetsize = 4;
        public int waveinterval = 2;
        public int wavecount = 2;
        public int maxplayers = 16;
        public int port = 2065;
        public int maxfps = 6;
    }

    [HideInInspector] public bool reconnectdiscord = true;
    
    /// <summary>
    /// Pairs a callback returning bool with a time value.
    /// </summary>
    private class DelayPair { public Func<bool> f; public float time; }
    
    List<int> waveships = new List<int>();
    
    public List<HighlightedMissionGo> missionhighlatego = new List<HighlightedMissionGo>();
    
    /// <summary>
    /// Links a transform to a text label and a mission id.
    /// </summary>
    public class HighlightedMissionGo
    {
        public Transform tr;
        public string text;
        public int missionid;
    }
    
    //////////////
    /// ASTEROID GENERATION
    ///

    int asteroidchunksize = 4;
    /// <summary>
    /// Asteroid ids start at 1.
    /// </summary>
    int maxasteroidid = 1;

    /// <summary>
    /// Each offset is one corner of a half-size region in UV2 space, covering the four quadrants
    /// (0,0), (0,0.5), (0.5,0.5) and (0.5,0). Each ore type below points to one of them.
    /// </summary>
    private static Vector2 __OREMATERIALCUTS = new Vector2(0, 0);
    private static Vector2 __OREMATERIALGROUND = new Vector2(0, 0.5f);
    private static Vector2 __OREMATERIALSUN = new Vector2(0.5f, 0.5f);
    private static Vector2 __OREMATERIALMAZE = new Vector2(0.5f, 0);

    /// <summary>
    /// Each entry's index equals its position in the array, so lookups by index rely on this order.
    /// Entry 0 is a placeholder with chance 0, no drops and mindist 999.
    /// </summary>
    OreType[] oretypes = new OreType[] {
        new OreType() { printname = "", item = "none", index = 0, hp = 100, chance = 0, mindist = 999, min = 0, max = 0, chancemainore = 0, color = new Color(0.6f, 0.6f, 0.6f) },
        new OreType() { printname = "<color=white>Fe</color>", item = "ironore", index = 1, hp = 100, chance = 60, mindist = 0, min = 10, max = 20, chancemainore = 100, color = new Color(0.35f, 0.3f, 0.3f), uv2offset = __OREMATERIALCUTS },
        new OreType() { printname = "<color=white>Cu</color>", item = "copperore", index = 2, hp = 100, chance = 60, mindist = 0, min = 6, max = 14, chancemainore = 100, color = new Color(0.7f, 0.2f, 0f), uv2offset = __OREMATERIALCUTS },
        new OreType() { printname = "<color=white>C</color>", item = "carbonore", index = 3, hp = 100, chance = 60, mindist = 0, min = 5, max = 10, chancemainore = 50, color = new Color(0.8f, 0.7f, 0.6f), uv2offset = __OREMATERIALGROUND },
        new OreType() { printname = "<color=white>K</color>", item = "potassiumore", index = 4, hp = 100, chance = 40, mindist = 0, min = 5, max = 10, chancemainore = 30, color = new Color(0.07f, 0.21f, 0.36f), uv2offset = __OREMATERIALGROUND },
        new OreType() { printname = "<color=white>NO3</color>", item = "nitreore", index = 5, hp = 100, chance = 40, mindist = 0, min = 5, max = 10, chancemainore = 30, color = new Color(0.07f, 0.61f, 0.36f), uv2offset = __OREMATERIALGROUND },
        new OreType() { printname = "<color=white>H2O</color>", item = "ice", index = 6, hp = 12, chance = 30, mindist = 0, min = 3, max = 8, chancemainore = 50, color = new Color(0.6f, 0.6f, 1), uv2offset = __OREMATERIALGROUND },
        new OreType() { printname = "<color=white>Si</color>", item = "siliconore", index = 7, hp = 100, chance = 25, mindist = 0, min = 8, max = 18, chancemainore = 40, color = new Color(1, 1, 1), uv2offset = __OREMATERIALSUN },
        new OreType() { printname = "<color=white>Au</color>", item = "goldore", index = 8, hp = 200, chance = 2, mindist = 0, min = 3, max = 8, chancemainore = 2, color = new Color(1, 1, 0), uv2offset = __OREMATERIALSUN },
        new OreType() { printname = "<color=white>Li</color>", item = "lithiumore", index = 9, hp = 140, chance = 30, mindist = 10, min = 3, max = 9, chancemainore = 50, color = new Color(1, 0.7f, 0.1f), uv2offset = __OREMATERIALCUTS },
        new OreType() { printname = "<color=#c96f6f>Ni</color>", item = "nickelore", index = 10, hp = 140, chance = 30, mindist = 10, min = 5, max = 14, chancemainore = 30, color = new Color(.2f, .2f, .2f), uv2offset = __OREMATERIALGROUND },
        new OreType() { printname = "<color=#c9c34f>Al</color>", item = "bauxiteore", index = 11, hp = 170, chance = 30, mindist = 20, min = 10, max = 20, chancemainore = 50, color = new Color(.3f, .4f, .5f), uv2offset = __OREMATERIALSUN },
        new OreType() { printname = "<color=#005df2>Co</color>", item = "cobaltore", index = 12, hp = 210, chance = 30, mindist = 40, min = 10, max = 20, chancemainore = 50, color = new Color(.1f, .5f, .8f), uv2offset = __OREMATERIALMAZE },
        new OreType() { printname = "<color=#b200c9>Ti</color>", item = "titaniumore", index = 13, hp = 253, chance = 15, mindist = 60, min = 10, max = 20, chancemainore = 20, color = new Color(.3f, .05f, .5f), uv2offset = __OREMATERIALMAZE },
        new OreType() { printname = "<color=#00f218>U</color>", item = "uraniumore", index = 14, hp = 253, chance = 10, mindist = 60, min = 5, max = 10, chancemainore = 7, color = new Color(0f, 1f, 0f), uv2offset = __OREMATERIALMAZE },
    };

    /// <summary>
    /// l/r sets x to 0 or 1, u/d sets y to 1 or 0, and f/b sets z to 1 or 0, giving the eight
    /// corners of a unit cube.
    /// </summary>
    private static class Corner {
        public static Vector3 luf = new Vector3(0, 1, 1);
        public static Vector3 lub = new Vector3(0, 1, 0);
        public static Vector3 ldf = new Vector3(0, 0, 1);
        public static Vector3 ldb = new Vector3(0, 0, 0);
        public static Vector3 ruf = new Vector3(1, 1, 1);
        public static Vector3 rub = new Vector3(1, 1, 0);
        public static Vector3 rdf = new Vector3(1, 0, 1);
        public static Vector3 rdb = new Vector3(1, 0, 0);
    }

    /// <summary>
    /// Subtracting 0.5 from each corner centres the unit cube on the origin. Each face lists four
    /// corners in the same order as the UV table, so for Front, ldf maps to (0,0), luf to (0,1),
    /// ruf to (1,1) and rdf to (1,0).
    /// </summary>
    private Vector3[][] __faceverts = new Vector3[][] {
        new Vector3[] { (Corner.ldf - new Vector3(0.5f, 0.5f, 0.5f)), (Corner.luf - new Vector3(0.5f, 0.5f, 0.5f)), (Corner.ruf - new Vector3(0.5f, 0.5f, 0.5f)), (Corner.rdf - new Vector3(0.5f, 0.5f, 0.5f)) }, // Front
        new Vector3[] { (Corner.rdf - new Vector3(0.5f, 0.5f, 0.5f)), (Corner.ruf - new Vector3(0.5f, 0.5f, 0.5f)), (Corner.rub - new Vector3(0.5f, 0.5f, 0.5f)), (Corner.rdb - new Vector3(0.5f, 0.5f, 0.5f)) }, // Right
        new Vector3[] { (Corner.rdb - new Vector3(0.5f, 0.5f, 0.5f)), (Corner.rub - new Vector3(0.5f, 0.5f, 0.5f)), (Corner.lub - new Vector3(0.5f, 0.5f, 0.5f)), (Corner.ldb - new Vector3(0.5f, 0.5f, 0.5f)) }, // Back
        new Vector3[] { (Corner.ldb - new Vector3(0.5f, 0.5f, 0.5f)), (Corner.lub - new Vector3(0.5f, 0.5f, 0.5f)), (Corner.luf - new Vector3(0.5f, 0.5f, 0.5f)), (Corner.ldf - new Vector3(0.5f, 0.5f, 0.5f)) }, // Left
        new Vector3[] { (Corner.luf - new Vector3(0.5f, 0.5f, 0.5f)), (Corner.lub - new Vector3(0.5f, 0.5f, 0.5f)), (Corner.rub - new Vector3(0.5f, 0.5f, 0.5f)), (Corner.ruf - new Vector3(0.5f, 0.5f, 0.5f)) }, // Top
        new Vector3[] { (Corner.ldb - new Vector3(0.5f, 0.5f, 0.5f)), (Corner.ldf - new Vector3(0.5f, 0.5f, 0.5f)), (Corner.rdf - new Vector3(0.5f, 0.5f, 0.5f)), (Corner.rdb - new Vector3(0.5f, 0.5f, 0.5f)) }  // Bottom
    };

    // done in reverse since unity is left-handed
    private int[] __facetrisorder = new int[] {
        0, 2, 1,
		0, 3, 2,
	};

    /// <summary>
    /// Index i here matches vertex i of each face quad. The triangle orders 0,2,1 and 0,3,2 index
    /// into these four entries.
    /// </summary>
    private Vector2[] __faceuvroder = new Vector2[] {
        new Vector2(0f, 0.0f),
        new Vector2(0f, 1),
        new Vector2(1, 1),
        new Vector2(1, 0)
    };
}
