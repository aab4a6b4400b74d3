/*
 * Drives one cockpit panel's in-world buttons, toggles, texts, sprites and fill bars from ship,
 * game and grid state. init walks the panel's transform tree once and sorts children into typed
 * helper lists by name prefix. It then subscribes handlers to ship, game and grid events, but only
 * for the kinds of element it found; ondestroy removes those subscriptions under the same
 * conditions, so the two must be kept in step. cmd turns the panel on and off through a
 * preventupdate flag that every handler checks and that is copied into each helper. Helpers cache
 * the last value they showed, so Unity text, materials, scale and active state are written only
 * when the value changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Holds the elements parsed from one panel and the controllers they read from. init must run
/// before any other member, because every handler uses shipctrl, gamectrl or datactrl, which are
/// assigned there.
/// </summary>
class SUBCOMP_Buttons{

    //-----------------
    //|  INIT/START   |
    //-----------------
    GAME_Control gamectrl;
    DATA_Control datactrl;
    SHIP_Control shipctrl;
    NETWORK_Control netctrl;

    //-----------------
    //|   FUNCTIONS   |
    //-----------------
    bool getstate(int state, int index)
    {
        // Tests one bit of a packed mask. For example, state 5 (binary 101) gives true for index
        // 2, since 5 & 4 == 4, and false for index 1, since 5 & 2 == 0.
        return (state & (1 << index)) == (1 << index);
    }

    //-----------------
    //|     CLASSES   |
    //-----------------
    public class Btn
    {
        /// <summary>
        /// For ids of 100 and above, id / 100 is the systemstats row and id % 100 the column, so
        /// 305 reads systemstats[3,5]. Ids below 100 are custom buttons and select a bit of the
        /// custom state mask instead.
        /// </summary>
        public int id;
        public int pressed; //0==false;1==true
        /// <summary>
        /// Starts at -1, so the first refresh always differs from the cached value and paints the
        /// button's material and tag.
        /// </summary>
        public int cache = -1; //0==released;1==pressed;2==disabled shipgrid;3==disabled compgrid
        /// <summary>
        /// Resting depth captured at detection. A pressed raised button is animated to initialz -
        /// 0.003, and back to initialz on release.
        /// </summary>
        public float initialz;
        public GameObject go;
        public Transform transf;
        public MeshRenderer rend;
        /// <summary>
        /// Set only for BUTTONFLAT- objects. Flat buttons skip the press-depth animation and use
        /// material 7 where a raised button would use material 1.
        /// </summary>
        public bool flat;
        /// <summary>
        /// Null when the object has no BoxCollider; togglebuttoncolliders checks for this before
        /// switching it.
        /// </summary>
        public BoxCollider col;
    }
    /// <summary>
    /// Wraps an object whose visibility follows one state slot or bit. active is seeded from
    /// activeSelf at detection, so SetActive is called only when the wanted state really differs.
    /// </summary>
    public class Toggle
    {
        public bool active = true;
        public GameObject go;
        public int id;
        public void setactive(bool newatcive)
        {
            if (newatcive!=active)
            {
                active = newatcive;
                go.SetActive(newatcive);
            }
        }
    }
    /// <summary>
    /// Skips rewriting the TextMesh when the new string's hash equals the hash of the last string
    /// written, which avoids rebuilding the mesh every timer tick for unchanged text.
    /// </summary>
    public class Txt
    {
        public int hash = -1;
        public TextMesh text;
        public void settext(string toprint)
        {
            int newhash = toprint.GetHashCode();
            if (newhash != hash)
            {
                text.text = toprint;
                hash = newhash;
            }
        }
    }
    /// <summary>
    /// trgttype and trgtid record the target this sprite last drew. They start at -111 so the first
    /// ontargetchanged_image pass redraws it; ship design images never read them.
    /// </summary>
    public class Img
    {
        public SpriteRenderer image;
        public int trgttype = -111;
        public int trgtid = -111;
    }
    /// <summary>
    /// Vertical fill bar. scale holds the fill in thousandths, so float jitter smaller than 0.0005
    /// never rewrites localScale.
    /// </summary>
    public class GridBarStored
    {
        public Transform tr;
        public Grid grid;
        public int scale = 1000;
        public bool preventupdate;
        public void onchanged(float proc)
        {
            if (preventupdate) return;
            int newscale = Mathf.RoundToInt(proc*1000); //note this is not thread safe
            if (newscale != scale)
            {
                scale = newscale;
                // Only the Y axis carries the fill; 1000 maps to a scale of 1.
                tr.localScale = new Vector3(1, scale * 0.001F, 1);
            }
        }
        public void trigger()
        {
            // The 0.001 added to maxstore keeps the division finite when maxstore is 0. Example:
            // stored 250, maxstore 1000 gives about 0.24999975, which rounds to 250 thousandths
            // and a Y scale of 0.25.
            onchanged((float)grid.stored / (float)(grid.maxstore+0.001F));
        }
    }
    /// <summary>
    /// Horizontal bar showing how far generation covers consumption. It is drawn full whenever
    /// generation exceeds demand or there is no demand.
    /// </summary>
    public class GridBarGen
    {
        public Transform tr;
        public Grid grid;
        public int scale = 1000;
        public bool preventupdate;
        public void onchanged(long gen, long cons)
        {
            if (preventupdate) return;
            // Cases, in order: both 0 gives an empty bar; gen > cons, or cons 0, gives 1000.
            // Otherwise the bar is the ratio, for example gen 30 and cons 60 give 30 * 1000 /
            // 60.0001, about 499.999, which rounds to 500 and an X scale of 0.5.
            int newscale = (gen == 0 && cons == 0) ? 0 : (gen > cons || cons == 0) ? 1000 : Mathf.RoundToInt((float)gen * 1000 / (cons+0.0001F));
            if (newscale != scale)
            {
                scale = newscale;
                tr.localScale = new Vector3(scale * 0.001F, 1, 1);
            }
        }
        public void trigger()
        {
            onchanged(grid.gen, grid.cons);
        }
    }
    /// <summary>
    /// Mirror of GridBarGen that shows consumption against generation. It is full when demand
    /// exceeds supply or nothing is generated.
    /// </summary>
    public class GridBarCons
    {
        public Transform tr;
        public Grid grid;
        public int scale = 1000;
        public bool preventupdate;
        public void onchanged(long gen, long cons)
        {
            if (preventupdate) return;
            // Example: cons 30 and gen 120 give 30000 / 120.0001, about 249.9998, which rounds to
            // 250 and an X scale of 0.25. With both at 0 the bar is empty rather than full.
            int newscale = (gen == 0 && cons == 0) ? 0 : (cons > gen || gen==0) ? 1000 : Mathf.RoundToInt((float)cons * 1000 / (gen + 0.0001F));
            if (newscale != scale)
            {
                scale = newscale;
                tr.localScale = new Vector3(scale * 0.001F, 1, 1);
            }
        }
        public void trigger()
        {
            onchanged(grid.gen, grid.cons);
        }
    }
    /// <summary>
    /// Shows generated power. onchanged takes both values to match the grid's gen/cons event, but
    /// uses only gen, narrowed to int for the cache and the formatter.
    /// </summary>
    public class GridTxtGen
    {
        public int cache = -111;
        public TextMesh txt;
        public Grid grid;
        public bool preventupdate;
        public void onchanged(long gen, long cons)
        {
            if (preventupdate) return;
            int newgen = (int)gen;
            if (newgen != cache)
            {
                cache = newgen;
                txt.text = Utils.formatpower(newgen);
            }
        }
        public void trigger()
        {
            onchanged(grid.gen, grid.cons);
        }
    }
    /// <summary>
    /// Shows consumed power. It shares the gen/cons event signature with GridTxtGen and uses only
    /// cons, narrowed to int.
    /// </summary>
    public class GridTxtCons
    {
        public int cache = -111;
        public TextMesh txt;
        public Grid grid;
        public bool preventupdate;
        public void onchanged(long gen, long cons)
        {
            if (preventupdate) return;
            int newcons = (int)cons;
            if (newcons != cache)
            {
                cache = newcons;
                txt.text = Utils.formatpower(newcons);
            }
        }
        public void trigger()
        {
            onchanged(grid.gen, grid.cons);
        }
    }
    /// <summary>
    /// Shows the stored amount through formatvalue, using the grid's own measurement unit, and
    /// redraws only when the integer value changes.
    /// </summary>
    public class GridTxtStored
    {
        public int cache = -111;
        public TextMesh txt;
        public Grid grid;
        public bool preventupdate;
        public void onchanged(long stored, long maxstore)
        {
            if (preventupdate) return;
            int newstored = (int)stored;
            if (newstored != cache)
            {
                cache = newstored;
                txt.text = Utils.formatvalue(newstored, grid.gridinfo.measurementunit);
            }
        }
        public void trigger()
        {
            onchanged(grid.stored, grid.maxstore);
        }
    }
    /// <summary>
    /// Shows storage capacity. It subscribes to the same stored event as GridTxtStored, and its
    /// cache means a change to stored alone leaves this text untouched.
    /// </summary>
    public class GridTxtMaxstore
    {
        public int cache = -111;
        public TextMesh txt;
        public Grid grid;
        public bool preventupdate;
        public void onchanged(long stored, long maxstore)
        {
            if (preventupdate) return;
            int newmaxstore = (int)maxstore;
            if (newmaxstore != cache)
            {
                cache = newmaxstore;
                txt.text = Utils.formatpower(newmaxstore);
            }
        }
        public void trigger()
        {
            onchanged(grid.stored, grid.maxstore);
        }
    }
    /// <summary>
    /// Shows grid.filltime through formatttl. It redraws only when the integer value changes.
    /// </summary>
    public class GridTxtTtl
    {
        public int cache = -111;
        public TextMesh txt;
        public Grid grid;
        public bool preventupdate;
        public void onchanged(long ttl)
        {
            if (preventupdate) return;
            int newcache = (int)ttl;
            if (newcache != cache)
            {
                cache = newcache;
                txt.text = Utils.formatttl(newcache);
            }
        }
        public void trigger()
        {
            onchanged(grid.filltime);
        }
    }
    /// <summary>
    /// Shows storage fill as a whole percentage, rounding toward the half-full mark so that the
    /// extremes are reported only when they are exact.
    /// </summary>
    public class GridTxtProc
    {
        public int cache = -111;
        public TextMesh txt;
        public Grid grid;
        public bool preventupdate;
        public void onchanged(float proc)
        {
            if (preventupdate) return;
            // Above half capacity the value is floored, and otherwise ceiled. So 0.995 full reads
            // 99% rather than 100%, and 0.004 full reads 1% rather than 0%; 100% and 0% appear
            // only when storage is exactly full or empty.
            int newcache = grid.stored > grid.maxstore/2 ? Mathf.FloorToInt(proc * 100) : Mathf.CeilToInt(proc * 100);
            if (newcache != cache)
            {
                cache = newcache;
                txt.text = newcache.ToString() + "%";
            }
        }
        public void trigger()
        {
            // A zero capacity is reported as 0 instead of dividing by zero.
            onchanged(grid.maxstore == 0 ? 0 : (float)grid.stored / ((float)grid.maxstore));

        }
    }
    /// <summary>
    /// Shield bar for one face of this ship. The value is held in ten-thousandths, and changes are
    /// animated rather than set directly.
    /// </summary>
    public class BarShields
    {
        public int cached = -111;
        public int shieldface = 1;
        public Transform tr;
        public SHIP_Control ship;
        public GAME_Control gamectrl;
        public bool preventupdate;
        public void onchanged()
        {
            if (preventupdate) return;
            // Example: shipshields[face] 500 with maxshipshields1 1000 gives 5000000 / 1000.01,
            // about 4999.95, which rounds to 5000 and a target Y scale of 0.5. The 0.01 keeps a
            // zero maximum from dividing by zero.
            int newproc = Mathf.RoundToInt(ship.shipshields[shieldface] * 10000F / (ship.maxshipshields1 + 0.01f));
            if (newproc != cached)
            {
                cached = newproc;
                // Queues a half-second scale animation on the bar's object; the Y axis carries the
                // fill.
                gamectrl.addcustomanimation(ANIMTYPE.SCALETO, new Vector3(1,  newproc * 0.0001F, 1),0.5F,tr.gameObject,true);
            }
        }
        public void trigger()
        {
            onchanged();
        }
    }
    /// <summary>
    /// Percentage text for one face of this ship's shields, held in ten-thousandths of the maximum.
    /// </summary>
    public class TxtShields
    {
        public int cached = -111;
        public int shieldface = 1;
        public TextMesh txt;
        public SHIP_Control ship;
        public bool preventupdate;
        public void onchanged()
        {
            if (preventupdate) return;
            // A zero maximum gives 0, which is later shown as "-". Above half (5000) the value is
            // floored, and otherwise ceiled, so a nearly full shield does not read as full and a
            // nearly empty one does not read as empty.
            float tmp = ship.maxshipshields1 == 0 ? 0 : ship.shipshields[shieldface] * 10000F / ship.maxshipshields1;
            int newproc = tmp > 5000F ? Mathf.FloorToInt(tmp) : Mathf.CeilToInt(tmp);
            if (newproc != cached)
            {
                cached = newproc;
                // Below 5% two decimals are kept, for example 342 becomes "3.42%". From 5% up,
                // integer division drops the last digit first, for example 7345 becomes 734 and
                // then "73.4%".
                txt.text = newproc==0 ? "-" : (newproc < 500 ? newproc / 100F : newproc/10/10F).ToString() + "%";
            }
        }
        public void trigger()
        {
            onchanged();
        }
    }
    /// <summary>
    /// Scale bar driven by an explicit ratio size1 / size2. The pair is cached so repeated
    /// identical calls queue no animation.
    /// </summary>
    public class ImgSimple
    {
        public int cached1 = -111;
        public int cached2 = -111;
        public int shieldface = 1;
        public Transform tr;
        public GAME_Control gamectrl;
        public bool preventupdate;
        public void setsize(int size1, int size2)
        {
            if (preventupdate) return;
            if (size1 == cached1 && size2 == cached2) return;
            // Example: setsize(500, 1000) animates to a Y scale of 0.5 over half a second, and
            // setsize(0, 1) empties the bar. Callers pass a non-zero size2.
            gamectrl.addcustomanimation(ANIMTYPE.SCALETO, new Vector3(1, (float)size1/(float)size2, 1), 0.5F, tr.gameObject,true);
            cached1 = size1;
            cached2 = size2;
        }
        
    }
    /// <summary>
    /// Renderer found from a REF-&lt;number&gt; object; id is the number parsed from its name.
    /// </summary>
    public class ReferenceRenderer
    {
        public int id=-1;
        public int cache1 = -1;
        public int cache2 = -1;
        public Renderer rend;
        public Transform tr;

    }
    //-----------------
    //|     LISTS     |
    //-----------------
    List<Btn> buttons = new List<Btn>();
    /// <summary>
    /// Ship toggles (ids of 100 and above) follow systemstats slots, and comp toggles (below 100)
    /// follow bits of the state passed to onstatechanges. The _n_ lists hold NTOGGLE- objects,
    /// which show when their slot or bit is off.
    /// </summary>
    List<Toggle> toggles_ship = new List<Toggle>();
    List<Toggle> toggles_comp = new List<Toggle>();
    List<Toggle> toggles_n_ship = new List<Toggle>();
    List<Toggle> toggles_n_comp = new List<Toggle>();
    /// <summary>
    /// Target sprite, name and stats helpers, all refreshed together whenever the ship's target
    /// changes.
    /// </summary>
    List<Img> images_target = new List<Img>();
    List<Txt> texts_target_name = new List<Txt>();
    List<Txt> texts_target_stats = new List<Txt>();
    List<Img> images_ship = new List<Img>();
    /// <summary>
    /// Custom buttons with ids below 100. They are driven by the bit mask passed to
    /// oncustombuttonspressed rather than by systemstats, and their colliders are switched along
    /// with the main buttons.
    /// </summary>
    public List<Btn> otherbuttons = new List<Btn>();
    List<GridBarStored> bars_stored = new List<GridBarStored>();
    List<GridBarGen> bars_gen = new List<GridBarGen>();
    List<GridBarCons> bars_cons = new List<GridBarCons>();
    List<GridTxtGen> texts_gen = new List<GridTxtGen>();
    List<GridTxtCons> texts_cons = new List<GridTxtCons>();
    List<GridTxtStored> texts_stored = new List<GridTxtStored>();
    List<GridTxtMaxstore> texts_maxstored = new List<GridTxtMaxstore>();
    List<GridTxtTtl> texts_ttl = new List<GridTxtTtl>();
    List<GridTxtProc> texts_proc = new List<GridTxtProc>();
    /// <summary>
    /// Filled from REF- objects and exposed for other code to use.
    /// </summary>
    public List<ReferenceRenderer> ref_renderer = new List<ReferenceRenderer>();
    /// <summary>
    /// Keyed by the object's full name, including the REFERENCE- prefix.
    /// </summary>
    public Dictionary<string, GameObject> ref_by_name=new Dictionary<string, GameObject>();
    List<BarShields> img_shields = new List<BarShields>();
    List<TxtShields> txt_shields = new List<TxtShields>();
    List<ImgSimple> img_trgt_shields = new List<ImgSimple>();
    /// <summary>
    /// Holds each distinct hundreds digit of the systemstats button ids, for example 3 for button
    /// 305. onbuttonschanged(int) uses it to ignore change notices for sets this panel does not
    /// contain.
    /// </summary>
    List<int> presentbuttonsets=new List<int>(); //from 0 to 7

    //-----------------
    //|   VARIABLES   |
    //-----------------
    Transform transf;
    GameObject gameobject;
    /// <summary>
    /// Each single text stays null unless a matching object was found. init and ondestroy test for
    /// null to decide whether to subscribe its handler.
    /// </summary>
    Txt text_nav;
    Txt text_spdspd;
    Txt text_spdrot;
    Txt text_dock;
    Txt text_LISTPOWA;
    Txt text_LISTPOWB;
    Txt text_MISSION;
    Txt text_wave;
    /// <summary>
    /// While true, every handler and helper returns early, except the button refresh, which
    /// repaints buttons in their disabled state.
    /// </summary>
    bool preventupdate;
    /// <summary>
    /// Indexed by the button cache value, so it needs entries 0 to 4 and 7 for the indices used
    /// here.
    /// </summary>
    Material[] btnmat;
    /// <summary>
    /// Controllers must be stored before detectbuttons runs, because detection reads shipctrl,
    /// gamectrl and datactrl and subscribes grid helpers immediately.
    /// </summary>
    public void init(GameObject _gameObject, SHIP_Control _shipctrl)
    {
        shipctrl = _shipctrl;
        gamectrl = _shipctrl.getGamectrl();
        datactrl = _shipctrl.getDatactrl();
        netctrl = _shipctrl.getNetctrl();
        gameobject = _gameObject;
        transf = gameobject.transform;
        btnmat = shipctrl.getRefs().mat.bntmat;
        // Must come before the subscriptions below, since every condition checks the lists and
        // fields that detection fills.
        detectbuttons(transf);
       
        foreach (Btn b in buttons)
        {
            // Records each set once; buttons 305 and 310 both add only 3.
            if (!presentbuttonsets.Contains(b.id / 100)) presentbuttonsets.Add(b.id / 100);
        }
        if (buttons.Count > 0) {
            // Subscribed only when systemstats buttons exist; ondestroy removes it under the same
            // condition.
            shipctrl.onButtonsChangedCommand += onbuttonschanged;
        }
        //events subscription
        if (text_nav != null)
        {
            shipctrl.onNavAssistChanged += onnavassistchanged;
        }
        if (text_spdspd != null)
        {
            shipctrl.Timer01s += onspeedchanged;
        }
        if (text_dock != null)
        {
            shipctrl.onDockUpdate += ondockchanged;
        }
        if (text_spdrot != null)
        {
            shipctrl.Timer01s += onrotchanged;
        }
        if (text_wave != null)
        {
            shipctrl.Timer1s += onwavetimerchanged;
        }
        if (images_ship.Count > 0)
        {
            shipctrl.onShipDesignChanged += ondesignchanged;
        }
        if (images_target.Count > 0)
        {
            shipctrl.OnTargetChanged += ontargetchanged_image;
            // Receives the id of a ship that became disabled, so a target sprite showing that ship
            // can be redrawn with its disabled colour.
            gamectrl.onShipDisabled += ontargetchanged_image_id;
        }
        if (texts_target_name.Count > 0)
        {
            shipctrl.OnTargetChanged += ontargetchanged_name;
        }
        if (texts_target_stats.Count > 0)
        {
            shipctrl.OnTargetChanged += ontargetchanged_stats;
        }
        if (text_MISSION != null)
        {
            shipctrl.OnTargetChanged += ontargetchangedmissions;
        }
        if (text_LISTPOWA != null && text_LISTPOWB != null)
        {
            shipctrl.onTextChangedCommand += onpowerlevelschanged;
        }
        if (img_shields.Count + txt_shields.Count > 0)
        {
            shipctrl.onShieldsChanged += onshieldschanges;
        }
        if (img_trgt_shields.Count > 0)
        {
            shipctrl.Timer05s += check_target_shields;
        }
        // Always subscribed, because proximity also governs the colliders of custom buttons, which
        // are not counted in buttons.
        shipctrl.Timer1s += togglebuttoncolliders;
        
        // When the ship has already loaded, the panel is painted at once instead of waiting for
        // the next event. Grid helpers were already triggered during detection, and speed,
        // rotation and dock texts wait for their timers or events.
        if (shipctrl.shipwasloaded2)
        {
            if (text_nav != null) onnavassistchanged();
            if (images_ship.Count > 0) ondesignchanged();
            if (images_target.Count > 0) ontargetchanged_image();
            if (texts_target_name.Count > 0) ontargetchanged_name();
            if (texts_target_stats.Count > 0) ontargetchanged_stats();
            if (text_LISTPOWA != null && text_LISTPOWB != null) onpowerlevelschanged();
            if (text_MISSION != null) ontargetchangedmissions();
            if (img_shields.Count + txt_shields.Count > 0) onshieldschanges();
            if (text_wave != null) onwavetimerchanged();
        }
    }
    /// <summary>
    /// Reverses init. Each test matches the one used to subscribe, and grid helpers are removed one
    /// by one because each was subscribed to its own grid during detection.
    /// </summary>
    public void ondestroy()
    {
        if (buttons.Count > 0)
        {
            shipctrl.onButtonsChangedCommand -= onbuttonschanged;
        }
        //event unsubscription
        if (text_nav != null)
        {
            shipctrl.onNavAssistChanged -= onnavassistchanged;
        }
        if (text_spdspd != null)
        {
            shipctrl.Timer01s -= onspeedchanged;
        }
        if (text_spdrot != null)
        {
            shipctrl.Timer01s -= onrotchanged;
        }
        if (text_wave != null)
        {
            shipctrl.Timer1s -= onwavetimerchanged;
        }
        if (text_dock != null)
        {
            shipctrl.onDockUpdate -= ondockchanged;
        }
        if (images_ship.Count > 0)
        {
            shipctrl.onShipDesignChanged -= ondesignchanged;
        }
        if (images_target.Count > 0)
        {
            shipctrl.OnTargetChanged -= ontargetchanged_image;
            gamectrl.onShipDisabled -= ontargetchanged_image_id;
        }
        if (texts_target_name.Count > 0)
        {
            shipctrl.OnTargetChanged -= ontargetchanged_name;
        }
        if (texts_target_stats.Count > 0)
        {
            shipctrl.OnTargetChanged -= ontargetchanged_stats;
        }
        if (text_LISTPOWA != null && text_LISTPOWB != null)
        {
            shipctrl.onTextChangedCommand -= onpowerlevelschanged;
        }
        foreach (GridBarStored bar in bars_stored)
        {
            bar.grid.onChangedProc -= bar.onchanged;
        }
        foreach (GridBarGen bar in bars_gen)
        {
            bar.grid.onGenConsChanged -= bar.onchanged;
        }
        foreach (GridBarCons bar in bars_cons)
        {
            bar.grid.onGenConsChanged -= bar.onchanged;
        }
        foreach (GridTxtGen txt in texts_gen)
        {
            txt.grid.onGenConsChanged -= txt.onchanged;
        }
        foreach (GridTxtCons txt in texts_cons)
        {
            txt.grid.onGenConsChanged -= txt.onchanged;
        }
        foreach (GridTxtStored txt in texts_stored)
        {
            txt.grid.onStoredChanged -= txt.onchanged;
        }
        foreach (GridTxtMaxstore txt in texts_maxstored)
        {
            txt.grid.onStoredChanged -= txt.onchanged;
        }
        foreach (GridTxtTtl txt in texts_ttl)
        {
            txt.grid.onFillChanged -= txt.onchanged;
        }
        foreach (GridTxtProc txt in texts_proc)
        {
            txt.grid.onChangedProc -= txt.onchanged;
        }
        if (text_MISSION != null)
        {
            shipctrl.OnTargetChanged -= ontargetchangedmissions;
        }
        if (img_shields.Count + txt_shields.Count > 0)
        {
            shipctrl.onShieldsChanged -= onshieldschanges;
        }
        if (img_trgt_shields.Count > 0)
        {
            shipctrl.Timer05s -= check_target_shields;
        }
        shipctrl.Timer1s -= togglebuttoncolliders;
    }
    
    /// <summary>
    /// Last collider state applied. It starts true so that the first timer tick disables colliders
    /// when the player is far away.
    /// </summary>
    private bool __buttoncolactive = true; //test for collider on or off
    void togglebuttoncolliders()
    {
        // Buttons are clickable only while the player controller is within 2 world units of the
        // panel.
        bool newcolactive = (shipctrl.getPlctrl().transf.position - transf.position).magnitude < 2;
        // Colliders are touched only when the proximity result flips, not on every one-second
        // tick.
        if (__buttoncolactive!=newcolactive)
        {
            foreach(Btn btn in buttons)
            {
                if (btn.col != null) btn.col.enabled = newcolactive;
            }
            foreach (Btn btn in otherbuttons)
            {
                if (btn.col != null) btn.col.enabled = newcolactive;
            }
            __buttoncolactive = newcolactive;
        }
    }

    //-----------------
    //|   COMMAND     |
    //-----------------
    public void cmd(CMD cmd, int data1)
    {
        // ACTIVATE clears the flag, pushes it into every helper, and refreshes everything that was
        // frozen while the panel was off.
        if (cmd == CMD.ACTIVATE)
        {
            preventupdate = false;
            // The buttons were cached at 4 while inactive, so each one now differs and is
            // repainted with its live state.
            onbuttonschanged();
            if (text_nav != null)
            {
                onnavassistchanged();
            }
            
            if (images_ship.Count > 0)
            {
                ondesignchanged();
            }
            if (images_target.Count > 0)
            {
                ontargetchanged_image();
            }
            if (texts_target_name.Count > 0)
            {
                ontargetchanged_name();
            }
            if (texts_target_stats.Count > 0)
            {
                ontargetchanged_stats();
            }
            if (text_LISTPOWA != null && text_LISTPOWB != null)
            {
                onpowerlevelschanged();
            }
            foreach (GridBarStored bar in bars_stored)
            {
                bar.preventupdate = preventupdate;
                bar.trigger();
            }
            foreach (GridBarGen bar in bars_gen)
            {
                bar.preventupdate = preventupdate;
                bar.trigger();
            }
            foreach (GridBarCons bar in bars_cons)
            {
                bar.preventupdate = preventupdate;
                bar.trigger();
            }
            foreach (GridTxtGen txt in texts_gen)
            {
                txt.preventupdate = preventupdate;
                txt.trigger();
            }
            foreach (GridTxtCons txt in texts_cons)
            {
                txt.preventupdate = preventupdate;
                txt.trigger();
            }
            foreach (GridTxtStored txt in texts_stored)
            {
                txt.preventupdate = preventupdate;
                txt.trigger();
            }
            foreach (GridTxtMaxstore txt in texts_maxstored)
            {
                txt.preventupdate = preventupdate;
                txt.trigger();
            }
            foreach (GridTxtTtl txt in texts_ttl)
            {
                txt.preventupdate = preventupdate;
                txt.trigger();
            }
            foreach (GridTxtProc txt in texts_proc)
            {
                txt.preventupdate = preventupdate;
                txt.trigger();
            }
            foreach (BarShields bar in img_shields)
            {
                bar.preventupdate = preventupdate;
                bar.trigger();
            }
            foreach (TxtShields txt in txt_shields)
            {
                txt.preventupdate = preventupdate;
                txt.trigger();
            }
            // Target shield bars only get the flag here; the half-second timer redraws them.
            foreach (ImgSimple bar in img_trgt_shields)
            {
                bar.preventupdate = preventupdate;
            }
            if (text_MISSION != null)
            {
                ontargetchangedmissions();
            }

        }
        else if (cmd == CMD.DEACTIVATE)
        {
            // DEACTIVATE freezes the panel. The button refresh still runs, so every systemstats
            // button gets cache 4 and its disabled material.
            preventupdate = true;
            onbuttonschanged();
            foreach (GridBarStored bar in bars_stored)
            {
                bar.preventupdate = preventupdate;
            }
            foreach (GridBarGen bar in bars_gen)
            {
                bar.preventupdate = preventupdate;
            }
            foreach (GridBarCons bar in bars_cons)
            {
                bar.preventupdate = preventupdate;
            }
            foreach (GridTxtGen txt in texts_gen)
            {
                txt.preventupdate = preventupdate;
            }
            foreach (GridTxtCons txt in texts_cons)
            {
                txt.preventupdate = preventupdate;
            }
            foreach (GridTxtStored txt in texts_stored)
            {
                txt.preventupdate = preventupdate;
            }
            foreach (GridTxtMaxstore txt in texts_maxstored)
            {
                txt.preventupdate = preventupdate;
            }
            foreach (GridTxtTtl txt in texts_ttl)
            {
                txt.preventupdate = preventupdate;
            }
            foreach (GridTxtProc txt in texts_proc)
            {
                txt.preventupdate = preventupdate;
            }
            foreach (BarShields bar in img_shields)
            {
                bar.preventupdate = preventupdate;
            }
            foreach (TxtShields txt in txt_shields)
            {
                txt.preventupdate = preventupdate;
            }
            foreach (ImgSimple bar in img_trgt_shields)
            {
                bar.preventupdate = preventupdate;
            }
        }
        else if (cmd == CMD.UPDATECUSTOMBUTTONS)
        {
            // data1 is the custom button bit mask.
            oncustombuttonspressed(data1);
        }
        else if (cmd == CMD.UPDATECOMPTOGGLE)
        {
            // data1 is the bit mask that comp toggles follow.
            onstatechanges(data1);
        }
        else if (cmd == CMD.SELECTMISSION)
        {
            // data1 is the index of a line in the currently shown mission list.
            selectmission(data1);
        }
    }
    #region ONCHANGED
    /// <summary>
    /// Notices for a set with no button on this panel are dropped before the full refresh.
    /// </summary>
    void onbuttonschanged(int type)
    {
        if (!presentbuttonsets.Contains(type)) return;
        onbuttonschanged();
    }
    /// <summary>
    /// Example: state 6 (binary 110) shows TOGGLE- objects 1 and 2 and hides NTOGGLE- objects 1 and
    /// 2; id 0 does the opposite.
    /// </summary>
    void onstatechanges(int state)
    {
        foreach (Toggle tog in toggles_comp)
        {
            tog.setactive(getstate(state, tog.id));
        }
        foreach (Toggle tog in toggles_n_comp)
        {
            // Inverted, so an NTOGGLE- object shows while its bit is clear.
            tog.setactive(!getstate(state, tog.id));//false
        }
    }
    void onspeedchanged()
    {
        if (preventupdate) return;
        // Called every 0.1 s; speeds under 0.0001 are treated as stopped and print a dash.
        float spd = shipctrl.rb.linearVelocity.magnitude;
        text_spdspd.settext(spd < 0.0001f ? "- m/s" : Utils.formatspeed(spd));
    }
    void onrotchanged()
    {
        if (preventupdate) return;
        float rot = shipctrl.rb.angularVelocity.magnitude;
        // Rounds to two decimals, for example 1.2345 becomes "1.23 r/s". Values under 0.0001 print
        // a dash.
        text_spdrot.settext(rot < 0.0001f ? "- r/s" : (Mathf.Round(rot * 100) * 0.01F).ToString("0.00")+" r/s");
    }
    void onwavetimerchanged()
    {
        if (preventupdate) return;
        // Reads the current sector each second; a cleared sector shows a fixed message and skips
        // the timer.
        Stored_Sector sectorref = gamectrl.univ.currentsectorref;
        if (sectorref.cleared)
        {
            text_wave.settext("Sector cleared");
            return;
        }
        int wavetime = sectorref.dronelefttime;
        int mins = wavetime / 60;
        // Times of a minute or more render as 00:MM:SS, for example 125 gives "00:02:05". Shorter
        // times render as seconds, for example 45 gives "45 seconds".
        string timeraw = mins>0? "00:"+(mins < 10 ? "0" : "") + mins.ToString()+":"+ (wavetime % 60 < 10 ? "0" : "") + (wavetime % 60).ToString() : wavetime.ToString() + " seconds";
        // Any negative time shows "--". Otherwise the time gets a safe-area prefix when
        // dronesafearea is set, and a bracketed score of round(wavescore * wavedifficulty * 0.5);
        // score 10 at difficulty 3 gives [15].
        text_wave.settext(wavetime <= -1 ? "--" : ((gamectrl.dronesafearea ? "Safe area " + timeraw : timeraw ) + "[" + Mathf.Round(sectorref.wavescore * gamectrl.univ.wavedifficulty * 0.5f) + "]"));
    }
    /// <summary>
    /// Copies this ship's current sprite into every ship image.
    /// </summary>
    void ondesignchanged()
    {
        if (preventupdate) return;
        foreach (Img img in images_ship)
        {
            img.image.sprite = shipctrl.shipsprite;
        }
    }
    /// <summary>
    /// Builds one label for all name texts. A known ship, asteroid, beacon or planet shows its
    /// stored name; a missing id falls back to the generic type word, and no target gives an empty
    /// string.
    /// </summary>
    void ontargetchanged_name()
    {
        if (preventupdate) return;
        if (texts_target_name.Count < 0) return;
        string printname = null;
        
        //--SHIP--
        if (shipctrl.targettype == (int)CMD.ACT_TRGSETSHIPID)
        {
            if (gamectrl.ships.ContainsKey(shipctrl.targetid))
            {
                printname = gamectrl.ships[shipctrl.targetid].shipname;
            }
            else
            {
                printname = "Ship";
            }
        }
        //--ASTEROID--
        else if (shipctrl.targettype == (int)CMD.ACT_TRGSETASTEROID)
        {
            if (gamectrl.asteroids.ContainsKey(shipctrl.targetid))
            {
                printname = "Asteroid "+gamectrl.asteroids[shipctrl.targetid].resname;
            }
            else
            {
                printname = "Asteroid";
            }
        }
        //--BEACON--
        else if (shipctrl.targettype == (int)CMD.ACT_TRGSETBEACON)
        {
            if (gamectrl.markers.ContainsKey(shipctrl.targetid))
            {
                printname = gamectrl.markers[shipctrl.targetid].name;
            }
            else
            {
                printname = "Beacon";
            }
        }
        //--PLANET--
        else if (shipctrl.targettype == (int)CMD.ACT_TRGSETPLANET)
        {
            if (gamectrl.planets.ContainsKey(shipctrl.targetid))
            {
                printname = gamectrl.planets[shipctrl.targetid].name;
            }
            else
            {
                printname = "Planet";
            }
        }
        //--EMPTY--
        else if (shipctrl.targettype == (int)CMD.ACT_TRGNULL)
        {
            printname = "";
        }

        foreach(Txt txt in texts_target_name)
        {
            txt.settext(printname);
        }
    }
    /// <summary>
    /// Only ships and planets produce stats. Ships show their maximum shield value; other kinds and
    /// missing ids give an empty string.
    /// </summary>
    void ontargetchanged_stats()
    {
        if (preventupdate) return;
        if (texts_target_stats.Count < 0) return;
        string printres = null;

        //--SHIP--
        if (shipctrl.targettype == (int)CMD.ACT_TRGSETSHIPID)
        {
            if (gamectrl.ships.ContainsKey(shipctrl.targetid))
            {
                SHIP_Control shipc = gamectrl.ships[shipctrl.targetid];
                printres = "SH:"+ shipc.maxshipshields1;
            }
            else
            {
                printres = "";
            }
        }
        //--ASTEROID--
        else if (shipctrl.targettype == (int)CMD.ACT_TRGSETASTEROID)
        {
            printres = "";
        }
        //--BEACON--
        else if (shipctrl.targettype == (int)CMD.ACT_TRGSETBEACON)
        {
            printres = "";
        }
        //--PLANET--
        else if (shipctrl.targettype == (int)CMD.ACT_TRGSETPLANET)
        {
            if (gamectrl.planets.ContainsKey(shipctrl.targetid))
            {
                PLANET_Control planetc = gamectrl.planets[shipctrl.targetid];
                // Takes the square root of g_gravityheight2, then rounds hundreds and
                // integer-divides by 10. For example, 123456 becomes 1234.56, rounds to 1235, and
                // shows "123 Km". The climate line is fixed text.
                printres = ("Gravity Reach:"+(Mathf.RoundToInt(Mathf.Sqrt(planetc.g_gravityheight2) / 100F)/10) + " Km\nClimate: Temperate\nAtmosphere:") + (planetc.hasoxygen? "Oxygen rich":"Toxic");
            }
            else
            {
                printres = "";
            }
        }
        //--EMPTY--
        else if (shipctrl.targettype == (int)CMD.ACT_TRGNULL)
        {
            printres = "";
        }

        foreach (Txt txt in texts_target_stats)
        {
            txt.settext(printres);
        }
    }

    /// <summary>
    /// Marks every target sprite for redraw. The redraw runs now only if the disabled ship is the
    /// target last cached by check_target_shields; otherwise the flag waits for the next target
    /// change.
    /// </summary>
    private void ontargetchanged_image_id(int id)
    {
        __forceresetimage = true;
        if (_cachedtrgttype==(int)CMD.ACT_TRGSETSHIPID && _cachedtrgtid == id)
        {
            ontargetchanged_image();
        }
    }

    /// <summary>
    /// Makes the next ontargetchanged_image pass redraw every sprite even if type and id are
    /// unchanged.
    /// </summary>
    private bool __forceresetimage;
    /// <summary>
    /// Redraws a target sprite only when its recorded target differs from the ship's current
    /// target, or when a redraw was forced.
    /// </summary>
    void ontargetchanged_image()
    {
        if (preventupdate) return;
        foreach (Img img in images_target)
        {
            if (
                img.trgttype != shipctrl.targettype
                ||
                img.trgtid != shipctrl.targetid
                ||
                __forceresetimage
                )
            {
                //updateonly if changes
                img.trgttype = shipctrl.targettype;
                // The target is recorded before the lookup, so a ship id missing from
                // gamectrl.ships leaves the old sprite in place until the target changes or a
                // redraw is forced.
                img.trgtid = shipctrl.targetid;

                if (shipctrl.targettype == (int)CMD.ACT_TRGSETSHIPID)
                {
                    if (gamectrl.ships.ContainsKey(shipctrl.targetid))
                    {
                        SHIP_Control shipc = gamectrl.ships[shipctrl.targetid];
                        img.image.sprite = shipc.shipsprite;
                        Color targetcolor = new Color(1f, 1f, 1f, 0.4f);
                        // Colour precedence: own faction is blue, then a disabled ship is white,
                        // then the politics score between the two factions decides.
                        if (shipctrl.shipfaction == shipc.shipfaction)
                        {
                            targetcolor = new Color(0f, 0, 1f, 0.4f);
                        }
                        else if (shipc.isdisabled)
                        {
                            targetcolor = new Color(1f, 1f, 1f, 0.4f);
                        }
                        else
                        {
                            // Example: a score of -250 is below -200 and gives red, 250 gives
                            // green, and anything from -200 to 200 gives grey.
                            int polstate = gamectrl.univ.politics[shipctrl.shipfaction, shipc.shipfaction];
                            if (polstate < -200)
                            {
                                targetcolor = new Color(1f, 0f, 0f, 0.4f);
                            }
                            else if (polstate > 200)
                            {
                                targetcolor = new Color(0f, 1f, 0f, 0.4f);
                            }
                            else
                            {
                                targetcolor = new Color(0.5f, 0.5f, 0.5f, 0.4f); ;
                            }
                        }
                        img.image.color = targetcolor;
                    }
                }
                else if (shipctrl.targettype == (int)CMD.ACT_TRGSETASTEROID)
                {
                    img.image.sprite = datactrl.imagedata["b_aste"].sprite;
                    img.image.color = new Color(0.5f, 0.5f, 0.5f, 0.4f);
                }
                else if (shipctrl.targettype == (int)CMD.ACT_TRGSETBEACON)
                {
                    img.image.gameObject.SetActive(true);
                    img.image.sprite = datactrl.imagedata["b_beacon"].sprite;
                    img.image.color = new Color(1f, 0f, 1f, 0.4f);
                }
                else if (shipctrl.targettype == (int)CMD.ACT_TRGSETPLANET)
                {
                    img.image.gameObject.SetActive(true);
                    img.image.sprite = datactrl.imagedata["b_planet"].sprite;
                    img.image.color = new Color(0f, 1f, 1f, 0.4f);
                }
                else if (shipctrl.targettype == (int)CMD.ACT_TRGNULL)
                {
                    img.image.gameObject.SetActive(true);
                    img.image.sprite = datactrl.imagedata["b_none"].sprite;
                    img.image.color = new Color(0.5f, 0.5f, 0.5f, 0.4f);
                }
            }
            
        }
        // Cleared only after the loop, so every sprite in the list sees the forced redraw in the
        // same pass.
        __forceresetimage = false;//note - dont call before execution
    }
    /// <summary>
    /// Rebuilds both power summary texts from the ship's per-resource generated and consumed lists,
    /// of which there are six each.
    /// </summary>
    void onpowerlevelschanged()
    {
        if (preventupdate) return;
        string[] listname=new string[] { "AUXILIARY", "MAIN", "PLASMA","WATER","OXYGEN","HYDROGEN" };
        Dictionary<int, Data_Block> blockiddata = datactrl.blockiddata;
        // Twelve slots: slot i*2 holds resource i's consumed list and slot i*2+1 its generated
        // list. Empty slots stay "", so resources with nothing listed add nothing to the output.
        string[] powerl = new string[]{"","","","","","","","","","","",""};
        for (int i = 0; i < 6; i++)//energy generated list
        {
            string outputgen = listname[i] + " Generated\n";
            string outputcons = listname[i] + " Consumed\n";
            List<Vector3Int> powergen = shipctrl.powerstringsgen[i];
            for (int b = 0; b < powergen.Count; b++) {
                Vector3Int pwidname = powergen[b]; //powerlevel, ifinall, blockid, count
                // x is the amount, y the block id used to look up a name, and z a count shown as
                // "xN" when above 1. Resources 3 to 5 use the liquid formatter, and the others the
                // power formatter.
                outputgen += "+ "+((i>2)? Utils.formatliquid(pwidname.x): Utils.formatpower(pwidname.x))+" \t" + blockiddata[pwidname.y].name+ (pwidname.z>1? " x"+pwidname.z:"")+"\n";

            }
            if (powergen.Count > 0)
            {
                powerl[i * 2 + 1] = outputgen;
            }
            List<Vector3Int> powercons=shipctrl.powerstringscons[i];
            for (int b = 0; b < powercons.Count; b++)
            {
                Vector3Int pwidname = powercons[b]; //powerlevel, ifinall, blockid, count
                outputcons += "- "+(i > 2 ? Utils.formatliquid(pwidname.x) : Utils.formatpower(pwidname.x)) + " \t" + blockiddata[pwidname.y].name + (pwidname.z > 1 ? " x" + pwidname.z : "") + "\n";
            }
            if (powercons.Count > 0)
            {
                powerl[i * 2] = outputcons;
            }
        }
        for (int i = 0; i < powerl.Length; i++)
        {
            if (powerl[i].Length > 0)
            {
                // Adds a blank line after each non-empty section so that sections stay separated
                // once joined.
                powerl[i] += "\n";
            }
        }
        // A shows auxiliary consumption, then water and oxygen consumed and generated (slots 6 to
        // 9).
        text_LISTPOWA.settext(powerl[0]+powerl[6]+powerl[7]+powerl[8]+powerl[9]);
        // B shows main and plasma consumption, then auxiliary, main and plasma generation, then
        // hydrogen consumed and generated.
        text_LISTPOWB.settext(powerl[2] + powerl[4] + powerl[1] + powerl[3] + powerl[5]+ powerl[10] + powerl[11]);
        
    }
    /// <summary>
    /// Reused across calls to avoid rebuilding strings each time; it is cleared right after its
    /// text is taken.
    /// </summary>
    StringBuilder sb = new StringBuilder(30);
    void onnavassistchanged()
    {
        if (preventupdate) return;
        SHIP_Control.NavAssist navassist = shipctrl.navassist;
        string txt;
        // Offline and no-target states use short fixed layouts; only a target builds the
        // multi-line readout.
        if (!navassist.navassistonline)
        {
            txt = "Nav Assist OFFLINE";
        }
        else
        {
            if (!navassist.hastarget)
            {
                txt = "Acc.:"+Utils.disttostring(navassist.boost)+"/ss   △V:" + Utils.formatspeed(navassist.deltav)+" \nNo target destination";
            }
            else
            {
                sb.Append("Acc.:" + Utils.disttostring(navassist.boost) +"/ss △V:" + Utils.formatspeed(navassist.deltav)+"\n");
                sb.Append("Dist:" + Utils.disttostring(navassist.distance));
                // Exactly one status is shown, checked in this order: arrival, misalignment,
                // missing boosters, deceleration distance longer than the remaining distance, and
                // otherwise the linear ETA.
                if (navassist.arrived)
                {
                    sb.Append(" ARRIVED");
                }
                else if (!navassist.aligned)
                {
                    // The word is chosen by the angle alone: above 20 degrees reads "Misaligned"
                    // and otherwise "Aligned", shown to one decimal place.
                    sb.Append((navassist.angle>20? " Misaligned ":" Aligned ") + (Mathf.Round(navassist.angle * 10) / 10F).ToString()+ "°");
                }else if (!navassist.hasboosters)
                {
                    sb.Append(" BOOSTERS OFL");
                }
                else if (navassist.deceldist > navassist.distance)
                {
                    sb.Append(" OVERSHOOT!!");
                }
                else
                {
                    sb.Append(" ETA:"+Utils.timetostring(navassist.liniareta));
                }
                sb.Append("\n");
                // Below a speed of 0.01 the deceleration line is replaced by "Stationary".
                if (navassist.speed > 0.01F)
                {
                    sb.Append("Decel:" + Utils.timetostring(navassist.deceltime) + " | " + Utils.disttostring(navassist.deceldist)+" "+(navassist.aligned ? "Angle:" + (Mathf.Round(navassist.angle * 10) / 10F).ToString() + "°":""));
                }
                else
                {
                    sb.Append("Stationary");
                }
                sb.Append("\n");
                // The peak speed and the phase breakdown are printed only when allowprint is set;
                // the line breaks are still appended, so the text keeps the same number of lines.
                if (navassist.allowprint)
                {
                    sb.Append(" Peak:" + Utils.disttostring(navassist.peakspd) + "/s");
                }
                sb.Append("\n");
                if (navassist.allowprint)
                {
                    sb.Append("Acc. Phase: " + Utils.timetostring(navassist.timephase1) + " " + navassist.procphase1.ToString() + "%\n");
                    sb.Append("Dec. Phase: " + Utils.timetostring(navassist.timephase2) + "\n");
                    sb.Append("Total ETA: " + Utils.timetostring(navassist.timephase2 + navassist.timephase1));
                }
                txt = sb.ToString();
                sb.Clear();
            }
        }
        text_nav.settext(txt);
    }
    void ondockchanged()
    {
        if (preventupdate) return;
        float[] dxyz =new float[] { shipctrl.dockrot.x,  shipctrl.dockrot.y, shipctrl.dockrot.z,shipctrl.dockpos.x, shipctrl.dockpos.y, shipctrl.dockpos.z};
        for (int i=0;i<3;i++)//rotation
        {
            float sign = dxyz[i] > 0 ? 1f : -1f;
            dxyz[i] = Mathf.Clamp(dxyz[i], -180f, 180f);
            if (Mathf.Abs(dxyz[i]) > 20f)
            {
                dxyz[i] = sign/(2f) + ((dxyz[i] - sign * 20f) / (160f))*0.5f;
            }
            else
            {
                dxyz[i] = (dxyz[i] / 20f) *0.5f;
            }
        }
        for (int i = 3; i < 6; i++)//position
        {
            float sign = dxyz[i] > 0 ? 1f : -1f;
            dxyz[i] = Mathf.Clamp(dxyz[i], -100f, 100f);
            if (Mathf.Abs(dxyz[i]) > 5f)
            {
                dxyz[i] = sign/(2f) + ((dxyz[i] - sign * 5f) / (95f))*0.5f;
            }
            else
            {
                dxyz[i] = (dxyz[i] / 5f)*0.5f;
            }
        }
        string dockingtext = "";
        dockingtext = "";
        // The docking readout appears only while systemstats[5, ACT_DOCK] is 1; otherwise an empty
        // string clears the text.
        if (shipctrl.systemstats[5, (int)CMD.ACT_DOCK] == 1)
        {
            dockingtext = "DOCKING\n\nPOS:" + shipctrl.dockpos + "\nROT:" + shipctrl.dockrot + "\nSTATUS:" + (shipctrl.candock ? "IN RANGE" : " OUT OF RANGE");
        }
        text_dock.settext(dockingtext);
    }

    /// <summary>
    /// One ship event refreshes every shield text and bar; each helper then decides for itself
    /// whether its face changed.
    /// </summary>
    void onshieldschanges()
    {
        if (preventupdate) return;
        foreach (TxtShields txt in txt_shields)
        {
            txt.onchanged();
        }
        foreach (BarShields bar in img_shields)
        {
            bar.onchanged();
        }
    }

    /// <summary>
    /// Same flow as onbuttonschanged, but the on/off state of each custom button comes from a bit
    /// of state, selected by the button's id.
    /// </summary>
    void oncustombuttonspressed(int state)
    {
        //Part 1:Get integer2 (64bit) state and verify if any value change
        bool playmolly = false, playflashlight = false;
        Vector3 soundpos = new Vector3();
        foreach (Btn btn in otherbuttons)
        {
            // Ids above 33 are always treated as off instead of being read from the mask.
            bool state2 = btn.id > 33 ? false : getstate(state, btn.id);//gets bit
            // Off gives 1 and on gives 3. While the panel is inactive every button shows 4 except
            // the custom gravity button, which keeps its live state.
            int newcache = (preventupdate && btn.id != (int)CMD.ACTSWI_CUSTOMGRAV) ? 4 : (1 + ((state2 ? 1 : 0)) * 2); //5 no action

            if (newcache != btn.cache)
            {
                //animation
                if (btn.pressed != (state2 ? 1 : 0))
                {
                    if (!btn.flat)
                    {
                        Vector3 newpos = btn.transf.localPosition;
                        // Raised buttons move 0.003 inward when on and return to initialz when
                        // off.
                        newpos.z = btn.initialz - ((state2 ? 1 : 0)) * 0.003f;
                        gamectrl.addcustomanimation(ANIMTYPE.MOVETO, newpos, 0.1F, btn.go, true);
                        // A quick shrink to 0.9 and back to 1 adds a tap pulse on top of the move.
                        gamectrl.addcustomanimation(ANIMTYPE.SCALETO, Vector3.one * 0.9f, 0.05F, btn.go);
                        gamectrl.addcustomanimation(ANIMTYPE.SCALETO, Vector3.one * 1f, 0.05F, btn.go, false, true);
                    }
                    //Play audio
                    if ((state2 ? 1 : 0) == 1)
                    {
                        // At most one sound of each kind plays per call, placed at the last button
                        // that triggered it.
                        playmolly = true;
                        soundpos = btn.transf.localPosition;
                    }
                    if ((state2 ? 1 : 0) == 0)
                    {
                        playflashlight = true;
                        soundpos = btn.transf.localPosition;
                    }
                }
                btn.cache = newcache;
                btn.pressed = (state2 ? 1 : 0);

                // The tag is "1" for cache values above 1, which here means on or disabled.
                btn.go.tag = (btn.cache > 1) ? "1" : "0";
                if (btn.flat) //for flat buttons, states are off,on,off,disabled. grid based buttons states are off,on,disabled
                {
                    // Flat buttons swap material 1 for material 7; other values index btnmat
                    // directly.
                    btn.rend.sharedMaterial = newcache ==1 ? btnmat[7]:btnmat[newcache];
                }
                else
                {
                    btn.rend.sharedMaterial = btnmat[newcache];
                }
            }

        }
        if (playmolly)
        {
            gamectrl.audiomanager3d("buttonmolly", 1.3F, transf, soundpos, 1);
        }
        if (playflashlight)
        {
            gamectrl.audiomanager3d("flashlight", 1.3F, transf, soundpos, 1);
        }
    }
    /// <summary>
    /// Refreshes systemstats toggles and buttons. Each button's material index combines
    /// pressability and state, and the press animation and sound play only on a real state flip.
    /// </summary>
    void onbuttonschanged()
    {
        //Part 1:Get integer2 (64bit) state and verify if any value change
        bool playmolly = false, playflashlight = false;
        Vector3 soundpos = new Vector3();
        foreach (Toggle tog in toggles_ship) {
            // Example: a toggle with id 305 shows while systemstats[3,5] is 1.
            tog.setactive(shipctrl.systemstats[tog.id / 100, tog.id % 100] == 1);
        }
        //non toggles
        foreach (Toggle tog in toggles_n_ship)
        {
            tog.setactive(shipctrl.systemstats[tog.id / 100, tog.id % 100] == 0);//false
        }
        foreach (Btn btn in buttons)
        {
            // A button with id 0 has no slot and is skipped.
            if (btn.id != 0) //valid button?
            {
                //0 -> off //1 ->on
                int state2 = shipctrl.systemstats[btn.id / 100, btn.id % 100]; //gets bit
                // With pressability 0 or 1 and state 0 or 1, the index is pressable + 2 * state,
                // giving 0 to 3; an inactive panel forces 4 for every button.
                int newcache = preventupdate? 4 : shipctrl.systemstatspressable[btn.id / 100, btn.id % 100] + state2 * 2; //5 no action

                if (newcache != btn.cache)
                {
                    //animation
                    if (btn.pressed != state2)
                    {
                        if (!btn.flat)
                        {
                            Vector3 newpos = btn.transf.localPosition;
                            newpos.z = btn.initialz - ((state2 ) * 0.003F);
                            gamectrl.addcustomanimation(ANIMTYPE.MOVETO, newpos, 0.1F, btn.go, true);
                            gamectrl.addcustomanimation(ANIMTYPE.SCALETO, Vector3.one * 0.9f, 0.05F, btn.go);
                            gamectrl.addcustomanimation(ANIMTYPE.SCALETO, Vector3.one * 1f, 0.05F, btn.go, false, true);
                        }
                        //Play audio
                        if (state2 == 1)
                        {
                            playmolly = true;
                            soundpos = btn.transf.localPosition;
                        }
                        if (state2 == 0)
                        {
                            playflashlight = true;
                            soundpos = btn.transf.localPosition;
                        }
                    }
                    btn.cache = newcache;
                    btn.pressed = state2;

                    btn.go.tag = (btn.cache > 1) ? "1" : "0";
                    if (btn.flat) //for flat buttons, states are off,on,off,disabled. grid based buttons states are off,on,disabled
                    {
                        btn.rend.sharedMaterial = newcache==1 ? btnmat[7] : btnmat[newcache] ;
                    }
                    else
                    {
                        btn.rend.sharedMaterial = btnmat[newcache];
                    }
                }
            }
        }
        if (playmolly)
        {
            gamectrl.audiomanager3d("buttonmolly", 1.3F, transf, soundpos, 1);
        }
        if (playflashlight)
        {
            gamectrl.audiomanager3d("flashlight", 1.3F, transf, soundpos, 1);
        }

    }

    /// <summary>
    /// Cache of the ship whose shields the target bars read. ontargetchanged_image_id also reads it
    /// to check whether a disabled ship is the current target.
    /// </summary>
    private int _cachedtrgttype = -10;
    private int _cachedtrgtid = -2;
    private SHIP_Control _cachedtrgtshipctrl;
    void check_target_shields()
    {
        if (preventupdate) return;
        // Any target other than a ship empties the bars and invalidates the cache, so the next
        // ship target is looked up again.
        if (shipctrl.targettype != (int)CMD.ACT_TRGSETSHIPID)
        {
            foreach (ImgSimple bar in img_trgt_shields)
            {
                bar.setsize(0, 1);
            }
            _cachedtrgtid = -100;
            _cachedtrgttype = -100;
        }
        else
        {
            // The lookup in gamectrl.ships is repeated only when the target changes or the last
            // lookup found nothing.
            if(_cachedtrgtshipctrl==null || _cachedtrgtid != shipctrl.targetid || _cachedtrgttype != shipctrl.targettype)
            {
                if (gamectrl.ships.ContainsKey(shipctrl.targetid))
                {
                    _cachedtrgtshipctrl = gamectrl.ships[shipctrl.targetid];
                    _cachedtrgtid = shipctrl.targetid;
                    _cachedtrgttype = shipctrl.targettype;
                }
                else
                {
                    _cachedtrgtshipctrl = null;
                }
            }

            if (_cachedtrgtshipctrl != null)
            {
                foreach (ImgSimple bar in img_trgt_shields)
                {
                    // A face whose systemstats[6, face+55] is 0 shows empty. Otherwise the bar is
                    // shields / (max + 1); for example 500 with a maximum of 999 gives 0.5. The +1
                    // keeps a zero maximum from dividing by zero.
                    bar.setsize(_cachedtrgtshipctrl.systemstats[6,bar.shieldface+55]==0? 0 : _cachedtrgtshipctrl.shipshields[bar.shieldface], _cachedtrgtshipctrl.maxshipshields1 + 1);
                }
            }
        }
    }

    /// <summary>
    /// The order of this list matches the lines shown in text_MISSION, so a mission button index
    /// selects the same entry here.
    /// </summary>
    List<MissionData> missionlist = new List<MissionData>();
    private class MissionData
    {
        public int shipid;
        public int blockid;
        public int missionindex;
        public string identifier;
    }
    void ontargetchangedmissions()
    {
        if (preventupdate) return;
        // A fresh list each time keeps selectmission indices aligned with what is currently
        // displayed.
        missionlist = new List<MissionData>();
        if (shipctrl.targettype == (int)CMD.ACT_TRGSETSHIPID && shipctrl.targetid>-1 && gamectrl.ships.ContainsKey(shipctrl.targetid))
        {
            SHIP_Control othershipctrl = gamectrl.ships[shipctrl.targetid];
            foreach (KeyValuePair<int, List<string>> m in othershipctrl.storemiss)
            {
                for(int i = 0; i < m.Value.Count; i++)
                {
                    string s = m.Value[i];
                    // Stops adding once 8 entries exist. Because the check comes before each add,
                    // later blocks also add nothing, so at most 8 missions are listed.
                    if (missionlist.Count > 7)
                    {
                        break;
                    }
                    // Only missions flagged getviacomms are offered; the others stay in the ship's
                    // store unlisted.
                    if (datactrl.missiondata[s].getviacomms)
                    {
                        missionlist.Add(new MissionData()
                        {
                            shipid = shipctrl.targetid,
                            blockid = m.Key,
                            identifier = s,
                            missionindex = i
                        });
                    }
                }
            }
        }
        string printout = "";
        for (int i = 0; i < missionlist.Count; i++) 
        {
            MissionData md1 = missionlist[i];
            string printout2 = datactrl.missiondata[md1.identifier].title;
            // Each title is followed by a blank line, so the nth title sits on the line for button
            // n.
            printout += printout2 + "\n\n";
        }
        text_MISSION.settext(printout);
    }
    /// <summary>
    /// Takes the selected mission out of the target ship's store, starts it for the player's
    /// faction, and then points this ship at the contractor.
    /// </summary>
    void selectmission(int buttonid)
    {
        if (preventupdate) return;
        // Only the server takes missions; the result reaches clients through syncmission and the
        // inventory message below.
        if (!netctrl.isserver) return;
        // Rejects indices outside the list currently shown, including a list left empty because
        // the target has no missions.
        if (buttonid < 0 || buttonid >= missionlist.Count) return;
        MissionData md1 = missionlist[buttonid];
        if (!gamectrl.ships.ContainsKey(md1.shipid))
        {
            Debug.LogWarning("Missing ship with id:"+md1.shipid+" for mission spawning.[C7912]");
            return;
        }
        SHIP_Control othershipctrl = gamectrl.ships[md1.shipid];
        if (!othershipctrl.storemiss.ContainsKey(md1.blockid))
        {
            Debug.LogWarning("Missing block with id:" + md1.blockid + " for mission spawning.[C5743]");
            return;
        }
        List<string> sendmissions = othershipctrl.storemiss[md1.blockid];
        bool removed = false;
        // Removes only the first matching identifier, so duplicates of the same mission stay
        // available.
        for (int i = 0; i < sendmissions.Count; i++)
        {
            if (sendmissions[i] == md1.identifier)
            {
                sendmissions.RemoveAt(i);
                // templatemiss is reset whenever the store loses a mission.
                othershipctrl.templatemiss = "";
                removed= true;
                break;
            }
        }
        if (!removed)
        {
            Debug.LogWarning("Failed to find mission:"+md1.identifier + " for ship:"+othershipctrl.shipid+" block:"+md1.blockid+" current:"+string.Join(",", sendmissions));
            return;
        }
        //set mission
        MissionActive newmiss = gamectrl.generatemission(md1.identifier, -1, shipctrl.getPlctrl().playerfaction, md1.blockid, othershipctrl.shipid, gamectrl.univ.currentsector, new Vec3(transf.position));
        gamectrl.loadmission(newmiss);
        shipctrl.getPdactrl().updatemission(false);
        shipctrl.getCanvctrl().updateinventory();
        gamectrl.syncmission(newmiss);
        othershipctrl.updatenpc(md1.blockid);

        // Sends the contractor block's remaining mission list to clients when the network can
        // send.
        if (netctrl.cansend)
        {
            netctrl.sendtoclients(new Msg_24_Upshipdinv() { 
                shipid=md1.shipid,
                blockid=md1.blockid,
                domiss=true,
                miss=sendmissions.ToArray()
            },true);
        }

        //set ship target to contractor
        shipctrl.networkcommand("settargetship", othershipctrl.shipid, null, true);//self command
    }


    #endregion
    //------------------------------
    //  AUXILIARY FUNCTIONS
    //------------------------------
    void detectbuttons(Transform parent)
    {
        // Depth-first walk: each child's descendants are handled before the child itself, so a
        // container and its contents can both be elements.
        foreach (Transform child in parent)
        {
            //IF IS A CONTAINER CHECK CHILDS TOO
            if (child.childCount > 0)
            {
                detectbuttons(child);
            }

            //GET COMPONENT
            GameObject go = child.gameObject;
            string identifier = go.name;
            // The first matching prefix wins, so the order of these tests matters for names
            // sharing a start.
            if (identifier.Length >= 1)
            {
                if (identifier.StartsWith("BUTTON-"))
                {
                    //CONFIRMED BUTTON 
                    int baseid = int.Parse(identifier.Split('-')[1]);
                    // Buttons without a MeshRenderer are ignored, since their material could not
                    // be changed. The numeric part must parse, or int.Parse throws and detection
                    // stops.
                    MeshRenderer rend = go.GetComponent<MeshRenderer>();
                    if (rend != null)
                    {
                        Transform transf = go.transform;

                        Btn newbutt = new Btn()
                        {
                            cache = -1,
                            go = go,
                            col = go.GetComponent<BoxCollider>(),
                            id = baseid,
                            rend = rend,
                            transf = transf,
                            initialz = transf.localPosition.z
                        };
                        // Example: BUTTON-12 joins the custom buttons and BUTTON-305 joins the
                        // systemstats buttons.
                        if (baseid<100)
                        {
                            otherbuttons.Add(newbutt);
                        }
                        else
                        {
                            buttons.Add(newbutt);
                        }
                    }

                }
                else if (identifier.StartsWith("BUTTONFLAT-")) //Keyboard buttons or buttons that only move on the X and Z axis
                {
                    //CONFIRMED BUTTON 
                    int baseid = int.Parse(identifier.Split('-')[1]);
                    MeshRenderer rend = go.GetComponent<MeshRenderer>();
                    // Renamed before the renderer check, so every BUTTONFLAT- object reads as
                    // BUTTON- afterwards, even one that was not registered.
                    go.name = identifier.Replace("BUTTONFLAT-","BUTTON-");
                    if (rend != null)
                    {
                        Transform transf = go.transform;

                        Btn newbutt = new Btn()
                        {
                            cache = -1,
                            go = go,
                            col = go.GetComponent<BoxCollider>(),
                            id = baseid,
                            rend = rend,
                            transf = transf,
                            initialz = transf.localPosition.z,
                            flat = true
                        };
                        if (baseid < 100)
                        {
                            otherbuttons.Add(newbutt);
                        }
                        else
                        {
                            buttons.Add(newbutt);
                        }
                    }

                }
                else if (identifier.StartsWith("TOGGLE-")){ //must share number (Wrong or right)
                    // The id is split the same way as for buttons: below 100 follows a state bit,
                    // and 100 and above follows a systemstats slot.
                    int baseid = int.Parse(go.name.Split('-')[1]);
                    Transform transf = go.transform;
                    Toggle newtoggler = new Toggle()
                    {
                        active = go.activeSelf,
                        id = baseid,
                        go = go

                    };
                    // TOGGLE-4 joins the comp toggles and TOGGLE-305 the ship toggles.
                    if (baseid < 100)
                    {
                        toggles_comp.Add(newtoggler);
                    }
                    else
                    {
                        toggles_ship.Add(newtoggler);
                    }
                }
                else if (identifier.StartsWith("NTOGGLE-"))
                { //must share number (Wrong or right)
                    // Sorted by the same split as TOGGLE-, but into the inverted lists.
                    int baseid = int.Parse(go.name.Split('-')[1]);
                    Transform transf = go.transform;
                    Toggle newtoggler = new Toggle()
                    {
                        active = go.activeSelf,
                        id = baseid,
                        go = go

                    };
                    if (baseid < 100)
                    {
                        toggles_n_comp.Add(newtoggler);
                    }
                    else
                    {
                        toggles_n_ship.Add(newtoggler);
                    }
                }
                else if (identifier.StartsWith("IMG-SH-"))
                { //shield direction list:top,back,left,right,front,bot
                    // The third dash field is the shield face index, for example IMG-SH-3 reads
                    // shipshields[3].
                    img_shields.Add(new BarShields()
                    {
                        shieldface = int.Parse(identifier.Split('-')[2]),
                        ship = shipctrl,
                        tr = go.transform,
                        gamectrl = gamectrl
                    });

                }
                else if (identifier.StartsWith("TXT-SH-"))
                { //shield direction list:0,1,2,3,4,5
                    // The face index comes from the third dash field, as for the shield bars.
                    txt_shields.Add(new TxtShields()
                    {
                        shieldface =int.Parse(identifier.Split('-')[2]),
                        ship = shipctrl,
                        txt = go.GetComponent<TextMesh>()
                    });
                }
                else if (identifier.StartsWith("TXT-NAV"))
                {
                    // A later object with the same prefix replaces this helper, so only the last
                    // one found is updated.
                    text_nav = new Txt()
                    {
                        text = go.GetComponent<TextMesh>()
                    };
                }
                else if (identifier.StartsWith("TXT-SPDSPD"))
                {
                    text_spdspd = new Txt()
                    {
                        text = go.GetComponent<TextMesh>()
                    };
                }
                else if (identifier.StartsWith("TXT-SPDROT"))
                {
                    text_spdrot = new Txt()
                    {
                        text = go.GetComponent<TextMesh>()
                    };
                }
                else if (identifier.StartsWith("TXT-DOCK"))
                {
                    text_dock = new Txt()
                    {
                        text = go.GetComponent<TextMesh>()
                    };
                }
                else if (identifier.StartsWith("IMAGE-SHIP"))
                {
                    SpriteRenderer image = go.GetComponent<SpriteRenderer>();
                    images_ship.Add(new Img()
                    {
                        image = image
                    });
                    // Starting tint until a design change event assigns the sprite.
                    image.color = new Color(0f, 0f, 1f, 0.3f);
                    //get image ship
                }
                else if (identifier.StartsWith("TARGET-IMAGE"))
                {
                    SpriteRenderer image = go.GetComponent<SpriteRenderer>();
                    images_target.Add(new Img()
                    {
                        image = go.GetComponent<SpriteRenderer>()
                    });
                    // Placeholder tint and sprite until the first target change redraws the image.
                    image.color = new Color(1f, 0f, 0f, 0.3f);
                    image.sprite = shipctrl.getDatactrl().imagedata["b_aste"].sprite;
                }
                else if (identifier.StartsWith("TARGET-NAME"))
                {
                    texts_target_name.Add(new Txt() {
                        text = go.GetComponent<TextMesh>()
                    });
                }
                else if (identifier.StartsWith("TARGET-STATS"))
                {
                    texts_target_stats.Add(new Txt()
                    {
                        text = go.GetComponent<TextMesh>()
                    });
                }
                else if (identifier.StartsWith("TARGET-SH-"))
                { //shield direction list:0,1,2,3,4,5
                    // The face index is parsed from the third dash field; check_target_shields
                    // drives these bars.
                    img_trgt_shields.Add(new ImgSimple()
                    {
                        shieldface = int.Parse(identifier.Split('-')[2]),
                        tr = go.transform,
                        gamectrl=gamectrl
                    });
                }
                else if (identifier.StartsWith("TXT-LISTPOW"))
                {
                    // Both A and B must exist for the power summary handler to subscribe.
                    if (identifier.StartsWith("TXT-LISTPOWA"))
                    {
                        text_LISTPOWA = new Txt()
                        {
                            text = go.GetComponent<TextMesh>()
                        };
                    }
                    else if(identifier.StartsWith("TXT-LISTPOWB"))
                    {
                        text_LISTPOWB = new Txt()
                        {
                            text = go.GetComponent<TextMesh>()
                        };
                    }
                }
                else if(identifier.StartsWith("REF-"))
                {
                    // A malformed number here is logged and skipped rather than stopping
                    // detection.
                    try
                    {
                        //REF-number
                        ref_renderer.Add(new ReferenceRenderer() { 
                            rend=go.GetComponent<MeshRenderer>(),
                            tr=go.transform,
                            id= int.Parse(identifier.Split('-')[1])
                        });
                    }
                    catch(Exception e)
                    {
                        Debug.LogWarning("Invalid format for REF-number:" + e.Message+" "+identifier);
                    }
                }else if (identifier.StartsWith("REFERENCE-"))
                {
                    // Stored by full name for lookup by other code.
                    ref_by_name.AddOrOverwrite(identifier, go);
                }
                else if (identifier.StartsWith("GRID-")){
                    // Expected form is GRID-TXT|IMG-<kind>-<grid key>. The fourth field is looked
                    // up in griddata, and unknown keys or shorter names are skipped silently.
                    string[] idsplit = identifier.Split('-');
                    if (idsplit.Length>3 && datactrl.griddata.ContainsKey(idsplit[3])){

                        int gridid = datactrl.griddata[idsplit[3]].id;
                        // Each helper binds to the ship's grid with that id and subscribes right
                        // away; ondestroy unsubscribes each one through its stored grid.
                        Grid grid = shipctrl.gridid[gridid];
                        if(idsplit[1] == "TXT")
                        {

                            if(idsplit[2]== "GEN")
                            {
                                GridTxtGen txtout = new GridTxtGen()
                                {
                                    txt= go.GetComponent<TextMesh>(),
                                    grid=grid
                                };
                                // When the ship has already loaded, the text is filled at once
                                // instead of waiting for the grid's next change.
                                grid.onGenConsChanged += txtout.onchanged;
                                texts_gen.Add(txtout);
                                if (shipctrl.shipwasloaded2)
                                {
                                    txtout.trigger();
                                }
                            }
                            else if (idsplit[2] == "CONS")
                            {
                                GridTxtCons txtout = new GridTxtCons()
                                {
                                    txt = go.GetComponent<TextMesh>(),
                                    grid = grid
                                };
                                grid.onGenConsChanged += txtout.onchanged;
                                texts_cons.Add(txtout);
                                if (shipctrl.shipwasloaded2)
                                {
                                    txtout.trigger();
                                }
                            }
                            else if (idsplit[2] == "STORED")
                            {
                                GridTxtStored txtout = new GridTxtStored()
                                {
                                    txt = go.GetComponent<TextMesh>(),
                                    grid = grid
                                };
                                grid.onStoredChanged += txtout.onchanged;
                                texts_stored.Add(txtout);
                                if (shipctrl.shipwasloaded2)
                                {
                                    txtout.trigger();
                                }
                            }
                            else if (idsplit[2] == "MAXSTORE")
                            {
                                GridTxtMaxstore txtout = new GridTxtMaxstore()
                                {
                                    txt = go.GetComponent<TextMesh>(),
                                    grid = grid
                                };
                                grid.onStoredChanged += txtout.onchanged;
                                texts_maxstored.Add(txtout);
                                if (shipctrl.shipwasloaded2)
                                {
                                    txtout.trigger();
                                }
                            }
                            else if (idsplit[2] == "TTL")
                            {
                                GridTxtTtl txtout = new GridTxtTtl()
                                {
                                    txt = go.GetComponent<TextMesh>(),
                                    grid = grid
                                };
                                grid.onFillChanged += txtout.onchanged;
                                texts_ttl.Add(txtout);
                                if (shipctrl.shipwasloaded2)
                                {
                                    txtout.trigger();
                                }
                            }
                            else if (idsplit[2] == "PROC")
                            {
                                GridTxtProc txtout = new GridTxtProc()
                                {
                                    txt = go.GetComponent<TextMesh>(),
                                    grid = grid
                                };
                                grid.onChangedProc += txtout.onchanged;
                                texts_proc.Add(txtout);
                                if (shipctrl.shipwasloaded2)
                                {
                                    txtout.trigger();
                                }
                            }
                            else
                            {
                                Debug.LogWarning("Unknown grid TEXT info for new cockpit:" + identifier);
                            }
                        }
                        else if(idsplit[1] == "IMG")
                        {
                            if (idsplit[2] == "STORED")
                            {
                                GridBarStored imgout = new GridBarStored()
                                {
                                    tr = go.transform,
                                    grid = grid,
                                    
                                };
                                // The fill bar listens to the same percentage event as the PROC
                                // text.
                                grid.onChangedProc += imgout.onchanged;
                                if (shipctrl.shipwasloaded2)
                                {
                                    imgout.trigger();
                                }
                                bars_stored.Add(imgout);
                            }
                            else if (idsplit[2] == "GEN")
                            {
                                GridBarGen imgout = new GridBarGen()
                                {
                                    tr = go.transform,
                                    grid = grid,
                                };
                                grid.onGenConsChanged += imgout.onchanged;
                                if (shipctrl.shipwasloaded2)
                                {
                                    imgout.trigger();
                                }
                                bars_gen.Add(imgout);
                            }
                            else if (idsplit[2] == "CONS")
                            {
                                GridBarCons imgout = new GridBarCons()
                                {
                                    tr = go.transform,
                                    grid = grid,
                                };
                                grid.onGenConsChanged += imgout.onchanged;
                                if (shipctrl.shipwasloaded2)
                                {
                                    imgout.trigger();
                                }
                                bars_cons.Add(imgout);
                            }
                            else
                            {
                                Debug.LogWarning("Unknown grid IMG info for new cockpit:" + identifier);
                            }
                        }
                        else
                        {
                            Debug.LogWarning("Unknown grid info for new cockpit:" + identifier);
                        }
                    }
                }
                else if (identifier.StartsWith("TXT-MISSION"))
                {
                    // Mission titles appear only after a target change or an activation, since
                    // init subscribes ontargetchangedmissions to target changes only.
                    text_MISSION = new Txt()
                    {
                        text = go.GetComponent<TextMesh>()
                    };
                }
                else if (identifier.StartsWith("TXT-WAVE"))
                {
                    text_wave = new Txt()
                    {
                        text = go.GetComponent<TextMesh>()
                    };
                }
            }

            
        }
    }
}
