/*
 * Drives a ship's status screen. It shows the ship's own design, name, resource grid bars, shields
 * and subsystems, and the current target's identity and condition. init first collects the named
 * display parts from the child hierarchy, then subscribes handlers to events on SHIP_Control, its
 * grids and GAME_Control. Those handlers, plus a once-per-tick refresh via Timer1s, rescale bars
 * and rewrite texts. The shared isactive flag gates every visual update except the ship-name
 * texts. startup resyncs everything whenever the screen is switched back on. onDestroy must be
 * called to detach the same handlers.
 */
using UnityEngine;

public class COMP_Screen : IComp
{
    //ovverride processes
    public int BLOCKID { get; private set; }

    public int BLOCKTYPE { get; private set; }

    //specifics
    GAME_Control gamectrl;
    SHIP_Control shipctrl;

    DATA_Control datactrl;

    SpriteRenderer shipdesign;
    SpriteRenderer targetdesign;
    GameObject screen;
    GameObject shieldparent1;
    GameObject shieldparent2;
    GameObject nonebar;
    /// <summary>
    /// Slots filled by "GR" children in processchildren, indexed by the grid number in the child's
    /// name; a null slot means that bar is absent and its grid event is not subscribed.
    /// </summary>
    Transform[] gridbars = new Transform[12];
    /// <summary>
    /// sysbars1/shbars1 belong to the own ship and sysbars2/shbars2 to the targeted ship; all are
    /// filled from "SYSS", "SHS", "SYST" and "SHT" children.
    /// </summary>
    Transform[] sysbars1 = new Transform[3];
    Transform[] sysbars2 = new Transform[3];
    Transform[] shbars1 = new Transform[6];
    Transform[] shbars2 = new Transform[6];
    Transform hpbar;

    TextMesh shipname;
    TextMesh shipclass;
    TextMesh shipsize;

    TextMesh trgtname;
    TextMesh trgtclass;
    TextMesh trgtsize;

    TextMesh shipstats;
    TextMesh shipstats2;

    TextMesh wave;

    /// <summary>
    /// Mirrors systemstats[7, 59] after onbuttonschanged; while false, most handlers return early
    /// and the screen object is hidden.
    /// </summary>
    bool isactive = true;

    /// <summary>
    /// Last-drawn values, so a bar or text is only rewritten when its value changes. Slot 1 holds
    /// the ship-stats version; 8..13 own shield levels; 15..17 own subsystems; 19..21 target
    /// subsystems; 22..27 target shield levels. Starting at -1 makes the first comparison differ
    /// for any non-negative value.
    /// </summary>
    int[] cache = new int[]{ -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };

    //init
    public void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype)
    {
        BLOCKTYPE = blocktype;
        BLOCKID = index;
        // shipctrl must be set before processchildren, which reads its sprite, name, class and
        // size. It also supplies gamectrl and datactrl.
        shipctrl = _shipctrl;
        gamectrl = shipctrl.getGamectrl();
        datactrl = shipctrl.getDatactrl();

        Transform tr = _gameObject.transform;

        // Must run before the subscriptions below, because they check which bars were found and
        // only subscribe to grids that have a bar.
        processchildren(tr);

        // The first direct child is treated as the whole screen, so hiding it hides every display
        // part.
        screen = tr.GetChild(0).gameObject;

        //asign subscriptions
        if (shipdesign != null) { shipctrl.onShipDesignChanged += onshipdesignchanged; }
        shipctrl.Timer1s += timer1s;
        shipctrl.onButtonsChangedCommand += onbuttonschanged;
        shipctrl.OnTargetChanged += ontargetchanged;
        if (gridbars[0] != null) { shipctrl.gridid[0].onChangedProc += onauxchanged; }
        if (gridbars[1] != null) { shipctrl.gridid[1].onChangedProc += onmainchanged; }
        if (gridbars[2] != null) { shipctrl.gridid[2].onChangedProc += onplchanged; }

        if (gridbars[4] != null) { shipctrl.gridid[4].onChangedProc += ono2changed; }
        if (gridbars[5] != null) { shipctrl.gridid[5].onChangedProc += onh2changed; }
        if (gridbars[3] != null) { shipctrl.gridid[3].onChangedProc += onwaterchanged; }
        if (gridbars[6] != null) { shipctrl.gridid[6].onChangedProc += onn2changed; }
        if (gridbars[11] != null) { shipctrl.gridid[11].onChangedProc += onxechanged; }

        shipctrl.onShieldsChanged += onshieldschanged;

        shipctrl.onSubSysChanged += onsubsystchanged;

        shipctrl.onSizeClassNameChanged += onsizeclassnamechanged;

        shipctrl.onShipNameChanged += onnamechanged;

        gamectrl.onShipDesignChengedCb += ontargetshipdesignchanged;

        // Fills the name, class and size texts once, since their events may not fire until
        // something changes.
        onsizeclassnamechanged();

        // Reads the power button state; if it differs from the initial true, startup already runs
        // here. The next line then runs startup again unconditionally.
        onbuttonschanged(7);

        startup();
        
    }

    //procesators
    void onauxchanged(float proc)
    {
        if (!isactive) { return; }

        Transform tr = gridbars[0];

        tr.gameObject.SetActive(proc > 0.01f);
        tr.localScale = new Vector3(1f, proc, 1f);
    }

    void onmainchanged(float proc)
    {
        if (!isactive) { return; }

        Transform tr = gridbars[1];

        tr.gameObject.SetActive(proc > 0.01f);
        tr.localScale = new Vector3(1f, proc, 1f);
    }

    void onplchanged(float proc)
    {
        if (!isactive) { return; }

        Transform tr = gridbars[2];

        tr.gameObject.SetActive(proc > 0.01f);
        tr.localScale = new Vector3(1f, proc, 1f);
    }


    void ono2changed(float proc)
    {
        if (!isactive) { return; }

        Transform tr = gridbars[4];

        tr.gameObject.SetActive(proc > 0.01f);
        tr.localScale = new Vector3(1f, proc, 1f);
    }

    void onh2changed(float proc)
    {
        if (!isactive) { return; }

        Transform tr = gridbars[5];

        tr.gameObject.SetActive(proc > 0.01f);
        tr.localScale = new Vector3(1f, proc, 1f);
    }

    void onwaterchanged(float proc)
    {
        if (!isactive) { return; }

        Transform tr = gridbars[3];

        tr.gameObject.SetActive(proc > 0.01f);
        tr.localScale = new Vector3(1f, proc, 1f);
    }

    void onn2changed(float proc)
    {
        if (!isactive) { return; }

        Transform tr = gridbars[6];

        tr.gameObject.SetActive(proc > 0.01f);
        tr.localScale = new Vector3(1f, proc, 1f);
    }

    void onxechanged(float proc)
    {
        if (!isactive) { return; }

        Transform tr = gridbars[11];

        tr.gameObject.SetActive(proc > 0.01f);
        tr.localScale = new Vector3(1f, proc, 1f);
    }

    void onnamechanged()
    {
        // Not gated by isactive, so the name stays current even while the screen is off.
        if (shipname != null)
        {
            shipname.text = shipctrl.shipname;
        }
    }

    void ontargetshipdesignchanged(int shipid)
    {
        if (!isactive) { return; }

        // Only acts when the changed design belongs to the ship currently targeted as a ship
        // (targettype 1).
        if (shipctrl.targetid == shipid && shipctrl.targettype == 1 && targetdesign != null)
        {
            targetdesign.sprite = gamectrl.ships[shipid].shipsprite;
        }
    }

    void onshipdesignchanged()
    {
        if (!isactive) { return; }

        if (shipdesign != null)
        {
            shipdesign.sprite = shipctrl.shipsprite;
        }
    }

    void onbuttonschanged(int set)
    {
        // Only button sets 6 and 7 matter here; any other set is ignored.
        if (set != 7 && set != 6) { return; }

        bool state = isactive;
        if (shipctrl.systemstats[7, 59] == 1)
        {
            isactive = true;
        }
        else
        {
            isactive = false;
        }
        // startup runs only on an actual on/off transition, so repeated presses with the same
        // state cost nothing.
        if (state != isactive) { startup(); }

        // The own-shield group is shown or hidden even while the screen is inactive.
        bool showshield = shipctrl.systemstats[6, 52] == 1;
        shieldparent1.SetActive(showshield);
    }

    //fixtime processes
    void startup()
    {
        screen.SetActive(isactive);
        timer1s();
        onshipdesignchanged();
        ontargetchanged();

        if (isactive)
        {
            // The fraction adds 1E-06 to stored and 0.001 to maxstore to avoid dividing by zero.
            // An empty grid with maxstore 0 yields 0.001, which hides the bar; stored 50 of 100
            // gives about 0.4999.
            if (gridbars[0] != null) { Grid gr = shipctrl.gridid[0]; onauxchanged((gr.stored + 1E-06f) / (gr.maxstore + 0.001f)); }

            if (gridbars[1] != null) { Grid gr = shipctrl.gridid[1]; onmainchanged((gr.stored + 1E-06f) / (gr.maxstore + 0.001f)); }

            if (gridbars[2] != null) { Grid gr = shipctrl.gridid[2]; onplchanged((gr.stored + 1E-06f) / (gr.maxstore + 0.001f)); }

            if (gridbars[4] != null) { Grid gr = shipctrl.gridid[4]; ono2changed((gr.stored + 1E-06f) / (gr.maxstore + 0.001f)); }

            if (gridbars[5] != null) { Grid gr = shipctrl.gridid[5]; onh2changed((gr.stored + 1E-06f) / (gr.maxstore + 0.001f)); }

            if (gridbars[3] != null) { Grid gr = shipctrl.gridid[3]; onwaterchanged((gr.stored + 1E-06f) / (gr.maxstore + 0.001f)); }

            if (gridbars[6] != null) { Grid gr = shipctrl.gridid[6]; onn2changed((gr.stored + 1E-06f) / (gr.maxstore + 0.001f)); }

            if (gridbars[11] != null) { Grid gr = shipctrl.gridid[11]; onxechanged((gr.stored + 1E-06f) / (gr.maxstore + 0.001f)); }

            onshieldschanged();

            onsubsystchanged();
        }
    }

    //timerprocesses
    void timer1s()
    {
        if (!isactive) { return; }

        SHIP_Control.ShipStats shipstatsref = shipctrl.shipstats;

        // The version check skips rebuilding the long stats string when nothing changed. Both
        // stats texts must exist for either to update.
        if (cache[1] != shipstatsref.version && shipstats != null && shipstats2 != null)
        {
            cache[1] = shipstatsref.version;

            shipstats.text = shipstatsref.lenx.ToString() + "x" + shipstatsref.leny.ToString() + "x" + shipstatsref.deckcount.ToString() + " decks(" + shipstatsref.volume.ToString() + " cubic m)\n"
                + shipstatsref.boost.ToString() + " m/s/s\n" + shipstatsref.boostreverse.ToString() + " m/s/s\n" + shipstatsref.boostvertical.ToString() + " m/s/s\n" +
                shipstatsref.mov.ToString() + " m/s/s";

            // rot is stored scaled by 100, so 250 prints as 2.5.
            shipstats2.text = (shipstatsref.rot / 100f).ToString() + " rot/min/s";
        }

        if (wave != null)
        {
            wave.text = "";
            Stored_Sector secref = gamectrl.univ.currentsectorref;
            // The line reads "Sector cleared" once cleared, else a countdown plus a rounded score.
            // The score is wavescore × wavedifficulty × 0.5.
            if (secref.cleared) { wave.text = "Sector cleared"; }
            else
            {
                int tl = secref.dronelefttime;
                int nextr = (tl / 60);
                // At 60 s or more the remaining seconds print as 00:MM:SS, e.g. 125 gives
                // 00:02:05. Under a minute it prints as seconds, e.g. 45 gives "45 seconds".
                string nextmin = nextr > 0 ? "00:" + ((nextr < 10) ? "0" : "") + nextr.ToString() + ":" + (((tl % 60) < 10) ? "0" : "") + ((tl % 60)).ToString() : tl.ToString() + " seconds";
                // A negative time left shows "--". Otherwise the countdown is prefixed with "Safe
                // area " when dronesafearea is set, and the score follows in brackets.
                wave.text = (tl > -1) ? ((gamectrl.dronesafearea) ? "Safe area " + nextmin : nextmin) + "[" + Mathf.Round(secref.wavescore * gamectrl.univ.wavedifficulty * 0.5f).ToString() + "]" : "--";
            }
        }
        updatarget();
    }

    /// <summary>
    /// Refreshes the target's condition bars. Called from timer1s and at the end of
    /// ontargetchanged; only the branch for the current target type does anything.
    /// </summary>
    void updatarget()
    {
        if (!isactive) { return; }

        if (shipctrl.targettype == 3 && gamectrl.staticasteroids.ContainsKey(shipctrl.targetid))
        {
            int hp = gamectrl.staticasteroids[shipctrl.targetid].hp;
            // hp is read as a percentage: 75 gives a bar at 0.75 width.
            hpbar.localScale = new Vector3((hp) * 0.01F, 1f, 1f);
        }

        if (shipctrl.targettype == 18)
        {
            if (gamectrl.asteroids.ContainsKey(shipctrl.targetid))
            {
                Active_Asteroid ctrl = gamectrl.asteroids[shipctrl.targetid];
            }
        }

        if (shipctrl.targettype == 1 && gamectrl.ships.ContainsKey(shipctrl.targetid))
        {
            SHIP_Control ctrl = gamectrl.ships[shipctrl.targetid];

            // Target subsystems 1..3 map to bars 0..2. The cache starting at slot 19 prevents
            // rescaling when the value is unchanged.
            for (int i = 1; i < 4; i++)
            {
                if (sysbars2[i - 1] != null)
                {
                    int subsys = ctrl.subsyst[i];
                    if (cache[18 + i] != subsys)
                    {
                        cache[18 + i] = subsys;
                        sysbars2[i - 1].localScale = new Vector3(subsys * 0.01F, 1f, 1f);
                    }
                }
            }

            bool showshield = ctrl.systemstats[6, 52] == 1;
            shieldparent2.SetActive(showshield);
            if (showshield)
            {
                for (int i = 1; i < 7; i++)
                {
                    if (shbars2[i - 1] != null)
                    {
                        // Integer percentage of maxshipshields1, with the divisor clamped to at
                        // least 1. For example, 37 of 80 gives 3700 / 80 = 46, so height 0.46.
                        int level = ctrl.shipshields[i] * 100 / ((ctrl.maxshipshields1 < 1) ? 1 : ctrl.maxshipshields1);

                        if (cache[21 + i] != level)
                        {
                            cache[21 + i] = level;
                            shbars2[i - 1].localScale = new Vector3(1, level * 0.01F, 1f);
                        }
                    }
                }
            }

            // Sprite and faction color are refreshed only while game time is within the first 0.99
            // s of each 5 s cycle, not on every call.
            if (Time.time % 5.0f < 0.99f)
            {
                targetdesign.sprite = ctrl.shipsprite;
                int ftp = gamectrl.univ.politics[shipctrl.shipfaction, ctrl.shipfaction];
                // Disabled ships show white, same faction blue. Otherwise the politics value
                // decides: below -200 red, -200 to 200 grey, above 200 green (201 is green, 200
                // grey).
                targetdesign.color = ctrl.isdisabled ? Color.white : ((shipctrl.shipfaction == ctrl.shipfaction) ? Color.blue : ((ftp < -200) ? Color.red : ((ftp < 201) ? Color.grey : Color.green)));
            }
        }
    }

    //classspecific
    void processchildren(Transform tr)
    {
        foreach (Transform t in tr)
        {
            processchildren(t);

            GameObject go = t.gameObject;

            if (go.name == "DESIGN")
            {
                shipdesign = go.GetComponent<SpriteRenderer>();
                // shipctrl and datactrl must already be assigned, because matched parts are given
                // their initial sprite or text immediately.
                shipdesign.sprite = shipctrl.shipsprite;
            }
            else if (go.name == "TARGET")
            {
                targetdesign = go.GetComponent<SpriteRenderer>();
                targetdesign.sprite = datactrl.imagedata["b_none"].sprite;
            }
            else if (go.name == "SHIPNAME")
            {
                shipname = go.GetComponent<TextMesh>();
                shipname.text = shipctrl.shipname;
            }
            else if (go.name == "SHIPCLASS")
            {
                shipclass = go.GetComponent<TextMesh>();
                shipclass.text = shipctrl.shipclass;
            }
            else if (go.name == "SHIPSIZE")
            {
                shipsize = go.GetComponent<TextMesh>();
                shipsize.text = shipctrl.shipsize;
            }
            else if (go.name == "TRGTNAME")
            {
                trgtname = go.GetComponent<TextMesh>();
            }
            else if (go.name == "TRGTCLASS")
            {
                trgtclass = go.GetComponent<TextMesh>();
            }
            else if (go.name == "TRGTSIZE")
            {
                trgtsize = go.GetComponent<TextMesh>();
            }
            else if (go.name == "STATS")
            {
                shipstats = go.GetComponent<TextMesh>();
            }
            else if (go.name == "STATS2")
            {
                shipstats2 = go.GetComponent<TextMesh>();
            }
            else if (go.name == "WAVE")
            {
                wave = go.GetComponent<TextMesh>();
            }
            else if (go.name.StartsWith("GR") && go.name.Length == 3)
            {
                // Subtracting 49 (the code of '1') maps "GR1".."GR7" to slots 0..6. Any other
                // digit or character falls outside the range check and is ignored.
                int grid = go.name[2] - 49;
                if (grid > -1 && grid < 7)
                {
                    gridbars[grid] = go.transform;
                }
            }
            else if (go.name == "HP")
            {
                hpbar = go.transform;
            }
            else if (go.name == "NONE")
            {
                nonebar = go;
            }
            else if (go.name.StartsWith("SYSS") && go.name.Length == 5)
            {
                // Same digit mapping: "SYSS1".."SYSS3" and "SYST1".."SYST3" map to slots 0..2;
                // "SHS1".."SHS6" and "SHT1".."SHT6" map to slots 0..5.
                int sys = go.name[4] - 49;
                if (sys > -1 && sys < 3)
                {
                    sysbars1[sys] = go.transform;
                }
            }
            else if (go.name.StartsWith("SYST") && go.name.Length == 5)
            {
                int sys = go.name[4] - 49;
                if (sys > -1 && sys < 3)
                {
                    sysbars2[sys] = go.transform;
                }
            }
            else if (go.name.StartsWith("SHS") && go.name.Length == 4)
            {
                int sh = go.name[3] - 49;
                if (sh > -1 && sh < 6)
                {
                    shbars1[sh] = go.transform;
                }
            }
            else if (go.name.StartsWith("SHT") && go.name.Length == 4)
            {
                int sh = go.name[3] - 49;
                if (sh > -1 && sh < 6)
                {
                    shbars2[sh] = go.transform;
                }
            }
            else if (go.name == "SHLD1")
            {
                shieldparent1 = go;
            }
            else if (go.name == "SHLD2")
            {
                shieldparent2 = go;
            }
        }
    }

    /// <summary>
    /// Rebuilds the target panel for the new target type. It hides the target shields (updatarget
    /// shows them again for ship targets) and toggles the HP bar, the placeholder and the target
    /// subsystem bars. It then fills name, class, size, sprite and color before refreshing the
    /// bars.
    /// </summary>
    void ontargetchanged()
    {
        if (!isactive) { return; }

        if (shieldparent2 != null) { shieldparent2.SetActive(false); }

        // The HP bar shows only for targettype 3 or 18, which this panel labels as asteroids.
        if (hpbar != null) { hpbar.gameObject.SetActive(shipctrl.targettype == 3 || shipctrl.targettype == 18); }

        if (nonebar != null)
        {
            // The placeholder shows for any type without a condition display, i.e. anything except
            // 1, 3 and 18.
            nonebar.SetActive(!(shipctrl.targettype == 1 || shipctrl.targettype == 3 || shipctrl.targettype == 18));
        }

        for (int i = 0; i < 3; i++)
        {
            if (sysbars2[i] != null) { sysbars2[i].gameObject.SetActive(shipctrl.targettype == 1); }
        }

        if (shipctrl.targettype == 0)
        {
            if (trgtname != null) { trgtname.text = ""; }
            if (trgtclass != null) { trgtclass.text = "No target"; }
            if (trgtsize != null) { trgtsize.text = ""; }
            if (targetdesign != null) { targetdesign.sprite = datactrl.imagedata["a_none"].sprite; targetdesign.color = Color.white; }
        }
        else if (shipctrl.targettype == 1)
        {
            SHIP_Control ctrl = gamectrl.ships[shipctrl.targetid];
            if (trgtname != null) { trgtname.text = ctrl.shipname; }
            if (trgtclass != null) { trgtclass.text = ctrl.shipclass; }
            if (trgtsize != null) { trgtsize.text = ctrl.shipsize; }
            targetdesign.sprite = ctrl.shipsprite;
            int ftp = gamectrl.univ.politics[shipctrl.shipfaction, ctrl.shipfaction];
            targetdesign.color = ctrl.isdisabled ? Color.white : ((shipctrl.shipfaction == ctrl.shipfaction) ? Color.blue : ((ftp < -200) ? Color.red : ((ftp < 201) ? Color.grey : Color.green)));
        }
        else if (shipctrl.targettype == 3 || shipctrl.targettype == 18)
        {
            if (trgtname != null) { trgtname.text = "Asteroid " + shipctrl.targetid.ToString(); }
            if (trgtclass != null) { trgtclass.text = ""; }
            if (trgtsize != null) { trgtsize.text = ""; }
            targetdesign.sprite = datactrl.imagedata["b_aste"].sprite;
            targetdesign.color = Color.white;
        }
        else if (shipctrl.targettype == 21)
        {
            PLANET_Control ctrl = gamectrl.planets[shipctrl.targetid];
            if (trgtname != null) { trgtname.text = ctrl.transf.gameObject.name; }
            // The square root of g_gravityheight2 is scaled by 0.01, rounded, then integer-divided
            // by 10. For example, a square root of 250000 gives 2500 and then 250.
            if (trgtclass != null) { trgtclass.text = "Gravity reach: " + (Mathf.RoundToInt(Mathf.Sqrt(ctrl.g_gravityheight2) * 0.01f)/10).ToString() + " Km"; }
            if (trgtsize != null) { trgtsize.text = "Atmosphere: " + ((ctrl.hasoxygen) ? "Yes" : "No"); }
            targetdesign.sprite = datactrl.imagedata["b_planet"].sprite;
            targetdesign.color = Color.white;
        }
        else if (shipctrl.targettype == 22)
        {
            if (trgtname != null) { trgtname.text = "Asteroid field " + shipctrl.targetid.ToString(); }
            if (trgtclass != null) { trgtclass.text = ""; }
            if (trgtsize != null) { trgtsize.text = ""; }
            targetdesign.sprite = datactrl.imagedata["b_astefield"].sprite;
            targetdesign.color = Color.white;
        }
        else if (shipctrl.targettype == 20)
        {
            // The marker supplies both the displayed name and the image key used to look up its
            // sprite.
            Active_Marker ctrl = gamectrl.markers[shipctrl.targetid];
            if (trgtname != null) { trgtname.text = ctrl.name; }
            if (trgtclass != null) { trgtclass.text = ""; }
            if (trgtsize != null) { trgtsize.text = ""; }
            targetdesign.sprite = datactrl.imagedata[ctrl.image].sprite;
            targetdesign.color = Color.white;
        }

        updatarget();
    }

    /// <summary>
    /// Recomputes each of the six own shield bars as an integer percentage of maxshipshields1, with
    /// the divisor clamped to at least 1. Only bars whose cached level changed are rescaled.
    /// </summary>
    void onshieldschanged()
    {
        if (!isactive) { return; }

        for (int i = 1; i < 7; i++)
        {
            if (shbars1[i - 1] != null)
            {
                int level = shipctrl.shipshields[i] * 100 / ((shipctrl.maxshipshields1 < 1) ? 1 : shipctrl.maxshipshields1);

                if (cache[7 + i] != level)
                {
                    cache[7 + i] = level;
                    shbars1[i - 1].localScale = new Vector3(1, level * 0.01F, 1f);
                }
            }
        }
    }

    /// <summary>
    /// Own subsystems 1..3 map to bars 0..2, scaled horizontally by value × 0.01, with cache slots
    /// 15..17 preventing redundant writes.
    /// </summary>
    void onsubsystchanged()
    {
        if (!isactive) { return; }

        for (int i = 1; i < 4; i++)
        {
            if (sysbars1[i - 1] != null)
            {
                int subsys = shipctrl.subsyst[i];
                if (cache[14 + i] != subsys)
                {
                    cache[14 + i] = subsys;
                    sysbars1[i - 1].localScale = new Vector3(subsys * 0.01F, 1f, 1f);
                }
            }
        }

    }

    /// <summary>
    /// Not gated by isactive, so the texts stay current while the screen is off.
    /// </summary>
    void onsizeclassnamechanged()
    {
        shipname.text = shipctrl.shipname;
        shipclass.text = shipctrl.shipclass;
        shipsize.text = shipctrl.shipsize;
    }

    //destroy processes
    public void onDestroy(bool dropitems)
    {
        //remove subscriptions
        if (shipdesign != null) { shipctrl.onShipDesignChanged -= onshipdesignchanged; }
        // Each removal mirrors a subscription in init and uses the same bar-presence checks. The
        // bar arrays must still match what init saw, or the wrong handlers would be detached.
        shipctrl.onButtonsChangedCommand -= onbuttonschanged;
        shipctrl.Timer1s -= timer1s;
        shipctrl.OnTargetChanged -= ontargetchanged;
        gamectrl.onShipDesignChengedCb -= ontargetshipdesignchanged;

        if (gridbars[0] != null) { shipctrl.gridid[0].onChangedProc -= onauxchanged; }
        if (gridbars[1] != null) { shipctrl.gridid[1].onChangedProc -= onmainchanged; }
        if (gridbars[2] != null) { shipctrl.gridid[2].onChangedProc -= onplchanged; }

        if (gridbars[4] != null) { shipctrl.gridid[4].onChangedProc -= ono2changed; }
        if (gridbars[5] != null) { shipctrl.gridid[5].onChangedProc -= onh2changed; }
        if (gridbars[3] != null) { shipctrl.gridid[3].onChangedProc -= onwaterchanged; }
        if (gridbars[6] != null) { shipctrl.gridid[6].onChangedProc -= onn2changed; }

        if (gridbars[11] != null) { shipctrl.gridid[11].onChangedProc -= onxechanged; }

        shipctrl.onShieldsChanged -= onshieldschanged;

        shipctrl.onSubSysChanged -= onsubsystchanged;

        shipctrl.onSizeClassNameChanged -= onsizeclassnamechanged;
    }

    //externalprocesses
    public void pressButton(int id, int type, int state, bool request, bool bypass)
    {

    }

    /// <summary>
    /// Accepts every command without acting on it and always returns true.
    /// </summary>
    public bool cmd(CMD cmd, int data1, int data2, bool request)
    {
        return true;
    }
}
