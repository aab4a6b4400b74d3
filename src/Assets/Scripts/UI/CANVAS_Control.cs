using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//Menu, new game setup, server list and the in-game panels (inventory, crafting, creative, targets, log)
public class CANVAS_Control : MonoBehaviour
{
    GAME_Control gamectrl;
    NETWORK_Control netctrl;
    PLAYER_Control plctrl;
    DATA_Control datactrl;
    PDA_Control pdactrl;
    REFERENCES_Control refs;

    [HideInInspector] public int errorcount;
    [HideInInspector] public int warncount;
    [HideInInspector] public float fps;
    [HideInInspector] public string localpassword = "";//password sent when joining a server
    [HideInInspector] public int waveinterval = 2;//index: off, 50, 30, 20, 10 min

    //new game settings
    int opencanvas = -1;//1 new game, 16 load game
    string gametype = "spacesurvival";
    string savename = "New game";
    string seed = "";
    string password = "";
    bool usepassword;
    bool allowbuildoutside;
    bool clientcreative;
    int sectorsize = 3;
    int planetsize = 4;
    int wavecount = 2;
    int nrplayers = 16;
    int multisingle = 1;//1 single, 2 multiplayer
    NetProvider netprovider = NetProvider.PHOTON;
    int selectedsave = -1;
    static readonly int[] sectorsizes = { 50000, 100000, 150000, 200000, 300000, 400000 };//index -> meters
    static readonly int[] planetsizes = { 2000, 4000, 8000, 16000, 32000, 64000 };//index -> diameter, 32000 the reference planet

    //server list
    ServerListing serverlisting = new ServerListing();
    float servertimer;

    //log panel
    Queue<string> loglines = new Queue<string>();
    float fpstimer;

    //inventory slots per inventory (1 belt, 2 backpack, 3 suit, 4 cargo)
    class SlotUI { public GameObject go; public Image img; public Text txt; public int type = -1, size = -1; }
    List<SlotUI>[] slots = { null, new List<SlotUI>(), new List<SlotUI>(), new List<SlotUI>(), new List<SlotUI>() };

    //gained and lost items feed
    Dictionary<int, int> feed = new Dictionary<int, int>();
    float feedtimer;

    //crafting
    class CraftUI { public Data_Recipe recipe; public Image img; }
    List<CraftUI> craftlist = new List<CraftUI>();
    int crafttab;

    //targets on the hud
    class TargetUI { public string kind; public Transform target; public GameObject go; public Text txt; public string label; }
    List<TargetUI> targets = new List<TargetUI>();
    bool showtargets;

    public void setreferences()
    {
        gamectrl = GetComponent<GAME_Control>();
        netctrl = GetComponent<NETWORK_Control>();
        plctrl = GetComponent<PLAYER_Control>();
        datactrl = GetComponent<DATA_Control>();
        pdactrl = GetComponent<PDA_Control>();
        refs = GetComponent<REFERENCES_Control>();
    }

    //Shows the main menu with the default new game settings
    public void init()
    {
        refs.menu.canvplayer.SetActive(false);
        refs.menu.canvmenu.SetActive(true);
        refs.menu.canvoptions.SetActive(true);
        refs.menu.canvipping.SetActive(false);
        togglecanvas(-1);
        setgametype(gametype);
        setsavename(savename);
        setsectorsize(sectorsize);
        setplanetsize(planetsize);
        setwavecount(wavecount);
        setwaveinterval(waveinterval);
        setnrplayers(nrplayers);
        setmultisingle(multisingle);
        setnetprovider(netprovider, false);
        setplayercanvas();
        updateplayerlist(true);
    }

    void Update()
    {
        float dt = Time.deltaTime;
        if (dt > 0)
        {
            fps = fps <= 0 ? 1f / dt : Mathf.Lerp(fps, 1f / dt, 0.1f);
        }
        fpstimer -= dt;
        if (fpstimer <= 0)
        {
            fpstimer = 0.5f;
            refs.menu.fpstext.text = fps.ToString("0.") + " FPS";
        }
        if (feedtimer > 0)
        {
            feedtimer -= dt;
            if (feedtimer <= 0)
            {
                feed.Clear();
                refs.ui.itemfeed.text = "";
            }
        }
        if (netctrl.gamestage == GameStage.Menu && refs.menu.serverlist.activeInHierarchy)
        {
            servertimer -= dt;
            if (servertimer <= 0)
            {
                servertimer = 3f;
                updateservers();
            }
        }
    }

    void LateUpdate()
    {
        if (!showtargets || netctrl.gamestage < GameStage.Sandbox)
        {
            return;
        }
        Camera cam = refs.pl.camera2;
        Vector3 from = refs.pl.head.position;
        foreach (TargetUI t in targets)
        {
            if (t.target == null)
            {
                t.go.SetActive(false);
                continue;
            }
            Vector3 p = cam.WorldToScreenPoint(t.target.position);
            t.go.SetActive(p.z > 0);
            if (p.z > 0)
            {
                t.go.transform.position = new Vector3(p.x, p.y, 0);
                t.txt.text = t.label + "\n" + Utils.disttostring((t.target.position - from).magnitude);
            }
        }
    }

    #region menu
    //Opens menu panel index (closes it if open), -1 closes all
    public void togglecanvas(int index)
    {
        opencanvas = index == opencanvas ? -1 : index;
        for (int i = 0; i < refs.menu.canvases.Length; i++)
        {
            if (refs.menu.canvases[i] != null)
            {
                refs.menu.canvases[i].SetActive(i == opencanvas);
            }
        }
        if (opencanvas == 1 || opencanvas == 16)
        {
            selectedsave = -1;
        }
        if (opencanvas == 16)
        {
            datactrl.printsavelist();
        }
    }

    public void setgametype(string identifier)
    {
        gametype = identifier;
        Transform parent = refs.menu.gametypetemplate.transform.parent;
        for (int i = 1; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            child.GetComponent<Image>().color = child.name == identifier ? Color.green : Color.white;
        }
    }

    public void setsectorsize(int index)
    {
        sectorsize = Mathf.Clamp(index, 0, sectorsizes.Length - 1);
        refs.menu.newgame_sectorsize.value = sectorsize;
    }

    public void setplanetsize(int index)
    {
        planetsize = Mathf.Clamp(index, 0, planetsizes.Length - 1);
        refs.menu.newgame_planetsize.value = planetsize;
    }

    public void setwavecount(int count)
    {
        wavecount = Mathf.Max(0, count);
        refs.menu.newgame_wavecount.value = wavecount;
    }

    public void setwaveinterval(int index)
    {
        waveinterval = Mathf.Clamp(index, 0, 4);
        refs.menu.newgame_waveinterval.value = waveinterval;
    }

    public void setsavename(string name)
    {
        savename = name.Trim();
        refs.menu.newgame_savename.text = savename;
    }

    //Selects the save to load (index in datactrl.saves), -1 none
    public void setsave(int index)
    {
        selectedsave = index;
        Transform parent = refs.menu.savetemplate.transform.parent;
        for (int i = 1; i < parent.childCount; i++)
        {
            parent.GetChild(i).GetComponent<Image>().color = i == index + 1 ? Color.green : Color.white;
        }
    }

    public void setseed(string text)
    {
        seed = text.Trim();
        refs.menu.newgame_seed.text = seed;
    }

    public void setpassword(string text)
    {
        password = text;
        refs.menu.newgame_password.text = password;
    }

    public void settogglepass(bool on)
    {
        usepassword = on;
        refs.menu.newgame_togglepass.isOn = on;
    }

    public void setallowbuidoutside(bool on)
    {
        allowbuildoutside = on;
        refs.menu.newgame_buildoutside.isOn = on;
    }

    public void setclientcreative(bool on)
    {
        clientcreative = on;
        refs.menu.newgame_clientcreative.isOn = on;
    }

    public void setmultisingle(int mode)
    {
        multisingle = mode;
        refs.menu.multiplayeroptions.SetActive(mode == 2);
    }

    public void setnrplayers(int count)
    {
        nrplayers = Mathf.Max(1, count);
        refs.menu.newgame_nrplayers.value = nrplayers;
    }

    public void setnetprovider(NetProvider provider, bool fromui)
    {
        netprovider = provider;
        refs.menu.btn_photon.GetComponent<Image>().color = provider == NetProvider.PHOTON ? Color.green : Color.white;
        refs.menu.btn_steam.GetComponent<Image>().color = provider == NetProvider.STEAM ? Color.green : Color.white;
        if (fromui)
        {
            gamectrl.audiomanager("menuclick");
            if (provider == NetProvider.STEAM && !Steam.isConnected)
            {
                refs.menu.notification.text = "Steam is not running.";
            }
        }
    }

    //Starts the new game, or loads the selected save when the load panel is open
    public void startgame()
    {
        if (netctrl.gamestage != GameStage.Menu)
        {
            return;
        }
        bool load = opencanvas == 16;
        if (load && (selectedsave < 0 || selectedsave >= datactrl.saves.Length))
        {
            refuse("Select a save to load.");
            return;
        }
        if (!load)
        {
            if (!datactrl.gametypedata.ContainsKey(gametype))
            {
                refuse("Select a game type.");
                return;
            }
            if (!validname(savename))
            {
                refuse("Invalid save name.");
                return;
            }
            if (datactrl.fileexists("Saves", savename + ".asv"))
            {
                refuse("A save with that name already exists.");
                return;
            }
        }
        if (multisingle == 2 && netprovider == NetProvider.STEAM && !Steam.isConnected)
        {
            refuse("Steam is not running.");
            return;
        }
        Universe univ;
        if (load)
        {
            univ = datactrl.saves[selectedsave];
        }
        else
        {
            string useseed = seed.Length > 0 ? seed : ((uint)DateTime.Now.Ticks % 1000000000u).ToString();
            univ = new Universe
            {
                gametype = gametype,
                savename = savename,
                seed = useseed,
                seedhash = hashseed(useseed),
                sectorsize = sectorsizes[sectorsize],
                planetsize = planetsizes[planetsize],
                canbuildoutside = allowbuildoutside,
                clientcreative = clientcreative,
                banned = new int[0],
                bannednames = new string[0]
            };
        }
        univ.password = usepassword ? password : "";
        univ.maxplayers = multisingle == 2 ? nrplayers : 1;
        netctrl.ismultiplayer = multisingle == 2;
        refs.menu.notification.text = "";
        togglecanvas(-1);
        netctrl.isserver = true;//who starts the game hosts it: the sector loads as the server
        gamectrl.StartGameServer(!load, univ, gamectrl.batch.port, gamectrl.batch.autoportforward, netprovider, wavecount);
    }

    void refuse(string reason)
    {
        refs.menu.notification.text = reason;
        Debug.LogWarning("Game not started: " + reason);
    }

    static bool validname(string name)
    {
        if (name.Length == 0)
        {
            return false;
        }
        foreach (char c in name)
        {
            if (!char.IsLetterOrDigit(c) && c != ' ' && c != '_' && c != '-')
            {
                return false;
            }
        }
        return true;
    }

    //Same seed, same hash on every run; spread over the whole range (the galaxy uses seedhash / 10000)
    static int hashseed(string text)
    {
        uint h = 2166136261;
        foreach (char c in text)
        {
            h = unchecked((h ^ c) * 16777619);
        }
        return (int)(h & int.MaxValue);
    }

    //Fills the player profile controls
    public void setplayercanvas()
    {
        refs.menu.playername.text = datactrl.playerinfo.name;
        refs.menu.playercolor.value = datactrl.playerinfo.color;
        refs.menu.playerhead.value = datactrl.playerinfo.headtype;
    }

    //Key hints on the hud
    public void updbindinfo()
    {
        int[] ids = { 19, 24, 16, 92, 100 };
        string[] names = { "Inventory", "Interact", "Chat", "Creative", "Log" };
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < ids.Length; i++)
        {
            sb.Append("[" + datactrl.getkeyname(plctrl.bindings[0, ids[i]]) + "] " + names[i] + "  ");
        }
        refs.ui.bindinfo.text = sb.ToString();
    }

    void updateservers()
    {
        ServerListInfo[] servers = serverlisting.getservers();
        GameObject template = refs.menu.servertemplate;
        Transform parent = template.transform.parent;
        for (int i = 1; i < parent.childCount; i++)
        {
            Destroy(parent.GetChild(i).gameObject);
        }
        foreach (ServerListInfo s in servers)
        {
            GameObject go = Instantiate(template, parent);
            go.SetActive(true);
            go.transform.GetChild(0).GetComponent<Text>().text = "<b>" + s.savename + "</b> [" + s.gametype + "] " + s.hostname + (s.dedi ? " (dedicated)" : "")
                + "\n" + s.plcount + "/" + s.maxpl + " players" + (s.haspassword ? ", password" : "") + (s.ismodded ? ", modded" : "") + ", " + s.provider
                + " " + (s.version == gamectrl.version ? s.version : "<color=red>" + s.version + "</color>");
            ServerListInfo info = s;
            go.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() => joinserver(info));
        }
    }

    void joinserver(ServerListInfo info)
    {
        if (netctrl.gamestage != GameStage.Menu)
        {
            return;
        }
        refs.menu.notification.text = "";
        netctrl.StartClient(info.roomid, gamectrl.batch.port, info.provider);
    }
    #endregion

    #region log
    public void HandleLog(string logString, string stackTrace, LogType type)
    {
        string color = "white";
        if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
        {
            errorcount++;
            color = "red";
            try
            {
                datactrl.writeerrorfile(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " " + type + ": " + logString + "\n" + stackTrace + "\n");
            }
            catch (Exception) { }//a log callback must not throw
        }
        else if (type == LogType.Warning)
        {
            warncount++;
            color = "yellow";
        }
        loglines.Enqueue("<color=" + color + ">" + logString + "</color>");
        while (loglines.Count > 60)
        {
            loglines.Dequeue();
        }
        refs.menu.logtext.text = string.Join("\n", loglines);
    }
    #endregion

    #region scores
    public IEnumerator uploadscore()
    {
        yield return null;
        Debug.Log("Score " + datactrl.playerscores.Sscore + " not uploaded: no score server.");
    }

    public void uploadtime(int seconds)
    {
        Debug.Log("Finished in " + (seconds / 3600) + "h" + (seconds / 60 % 60) + "m, not uploaded: no score server.");
    }
    #endregion

    #region in-game panels
    public void addevent(EventTrigger trigger, EventTriggerType type, UnityAction<BaseEventData> action)
    {
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = type;
        entry.callback.AddListener(action);
        trigger.triggers.Add(entry);
    }

    //Player list of the hud
    public void updateplayerlist(bool clear)
    {
        GameObject template = refs.ui.playerlisttemplate;
        Transform parent = template.transform.parent;
        for (int i = 1; i < parent.childCount; i++)
        {
            Destroy(parent.GetChild(i).gameObject);
        }
        if (clear)
        {
            return;
        }
        addplayerline(datactrl.playerinfo.name + (netctrl.isserver ? " [Host]" : ""));
        if (netctrl.ismultiplayer)
        {
            foreach (NETWORK_Control.MPPlayer p in netctrl.mpplayers)
            {
                if (p.inuse)
                {
                    addplayerline(p.name + " (" + p.stats_hp + " hp)");
                }
            }
        }
    }

    void addplayerline(string text)
    {
        GameObject go = Instantiate(refs.ui.playerlisttemplate, refs.ui.playerlisttemplate.transform.parent);
        go.SetActive(true);
        go.GetComponent<Text>().text = text;
    }

    //Mission panel: show sets and shows, hide hides
    public void setmisscanvas(string title, string text, bool show = false, bool hide = true)
    {
        Transform panel = refs.ui.missionpanel.transform;
        panel.GetChild(0).GetComponent<Text>().text = title;
        panel.GetChild(1).GetComponent<Text>().text = text;
        if (show)
        {
            refs.ui.missionpanel.SetActive(true);
        }
        if (hide)
        {
            refs.ui.missionpanel.SetActive(false);
        }
    }

    //Target markers on the hud: "ship", "other" (planets, asteroid fields), "markers"; "check" shows them in the cockpit or creative
    public void targettingset(string type)
    {
        if (type == "check")
        {
            showtargets = plctrl.showdebug || plctrl.magboots == 6;
            refs.ui.targettemplate.transform.parent.gameObject.SetActive(showtargets);
            return;
        }
        for (int i = targets.Count - 1; i >= 0; i--)
        {
            if (targets[i].kind == type)
            {
                Destroy(targets[i].go);
                targets.RemoveAt(i);
            }
        }
        if (type == "ship")
        {
            foreach (SHIP_Control ship in gamectrl.ships.Values)
            {
                if (ship.shipid != plctrl.dockedidship)
                {
                    addtarget(type, ship.transf, ship.isexplored ? ship.shipname : "Unknown ship", ship.shipfaction == plctrl.playerfaction ? Color.green : Color.white, null);
                }
            }
        }
        else if (type == "other")
        {
            foreach (PLANET_Control planet in gamectrl.planets.Values)
            {
                addtarget(type, planet.transf, "Planet " + planet.planetindex, Color.cyan, null);
            }
            foreach (Transform field in gamectrl.asteroidlocations)
            {
                addtarget(type, field, "Asteroid field", Color.gray, null);
            }
        }
        else if (type == "markers")
        {
            foreach (Active_Marker marker in gamectrl.markers.Values)
            {
                if (marker.name.Length > 0 || marker.image.Length > 0)
                {
                    addtarget(type, marker.transf, marker.name, Color.magenta, datactrl.imagedata.ContainsKey(marker.image) ? datactrl.imagedata[marker.image].sprite : null);
                }
            }
        }
    }

    void addtarget(string kind, Transform target, string label, Color color, Sprite sprite)
    {
        GameObject go = Instantiate(refs.ui.targettemplate, refs.ui.targettemplate.transform.parent);
        go.SetActive(false);
        Image img = go.transform.GetChild(0).GetComponent<Image>();
        img.color = color;
        if (sprite != null)
        {
            img.sprite = sprite;
        }
        targets.Add(new TargetUI { kind = kind, target = target, go = go, txt = go.transform.GetChild(1).GetComponent<Text>(), label = label });
    }

    //Slots of belt, backpack, suit and cargo, and the panels of the current interaction
    public void updateinventory()
    {
        if (plctrl.inv == null)
        {
            return;
        }
        var it = plctrl.interact;
        int et = it.entitytype;
        bool open = it.isinteracting;
        bool invopen = open && (et == 13 || et == 23 || et == 25 || et == 15 || it.activeinv || it.activecraft);
        refs.ui.inventorypanel.SetActive(invopen);
        refs.ui.cargopanel.SetActive(invopen && plctrl.inv[4] != null);
        refs.ui.craftpanel.SetActive(open && (et == 13 || it.activecraft));
        refs.ui.creativepanel.SetActive(open && et == 15);
        refs.ui.equipmentpanel.SetActive(open && et == 25);
        refs.ui.subpanel_shipinv.SetActive(open && et == 23);
        for (int t = 1; t <= 4; t++)
        {
            updateslots(t);
        }
        updatebeltselect();
        if (refs.ui.craftpanel.activeSelf)
        {
            updatecraftavailability();
        }
    }

    void updateslots(int invtype)
    {
        Item[] items = plctrl.inv[invtype];
        List<SlotUI> list = slots[invtype];
        GameObject template = invtype == 1 ? refs.ui.belttemplate : invtype == 2 ? refs.ui.backpacktemplate : invtype == 3 ? refs.ui.suittemplate : refs.ui.cargotemplate;
        int count = items == null || items.Length == 0 ? 0 : items.Length - 1;//slot 0 is not shown
        while (list.Count > count)
        {
            Destroy(list[list.Count - 1].go);
            list.RemoveAt(list.Count - 1);
        }
        while (list.Count < count)
        {
            GameObject go = Instantiate(template, template.transform.parent);
            go.SetActive(true);
            int slot = list.Count + 1;
            EventTrigger trigger = go.AddComponent<EventTrigger>();
            addevent(trigger, EventTriggerType.PointerEnter, (data) => hoverslot(invtype, slot));
            addevent(trigger, EventTriggerType.PointerExit, (data) =>
            {
                plctrl.selectedslot(0, 0);
                refs.ui.itemdescriptionpanel.SetActive(false);
            });
            list.Add(new SlotUI { go = go, img = go.transform.GetChild(0).GetComponent<Image>(), txt = go.transform.GetChild(1).GetComponent<Text>() });
        }
        for (int i = 0; i < count; i++)
        {
            SlotUI s = list[i];
            Item item = items[i + 1];
            if (s.type == item.type && s.size == item.size)
            {
                continue;
            }
            s.type = item.type;
            s.size = item.size;
            bool has = item.type > 0 && datactrl.itemiddata.ContainsKey(item.type);
            s.img.enabled = has;
            if (has)
            {
                s.img.sprite = datactrl.itemiddata[item.type].sprite1;
            }
            s.txt.text = has && item.size > 1 ? item.size.ToString() : "";
        }
    }

    void hoverslot(int invtype, int slot)
    {
        plctrl.selectedslot(invtype, slot);
        Item[] items = plctrl.inv[invtype];
        if (items != null && slot < items.Length && items[slot].type > 0)
        {
            onhoverrecipe(items[slot].type, 2);
        }
    }

    public void updatebeltselect()
    {
        List<SlotUI> belt = slots[1];
        for (int i = 0; i < belt.Count; i++)
        {
            belt[i].go.transform.localScale = i + 1 == plctrl.beltselect ? new Vector3(1.2f, 1.2f, 1.2f) : Vector3.one;
        }
    }

    //The dragged item under the mouse
    public void updatedrag(int type, int size)
    {
        bool has = type > 0 && datactrl.itemiddata.ContainsKey(type);
        refs.ui.dragimage.gameObject.SetActive(has);
        if (has)
        {
            refs.ui.dragimage.sprite = datactrl.itemiddata[type].sprite1;
            refs.ui.dragimage.transform.GetChild(0).GetComponent<Text>().text = size > 1 ? size.ToString() : "";
        }
    }

    //Items gained (+) or lost (-) by the player, shown for a few seconds
    public void additem(int type, int size)
    {
        if (type <= 0 || size == 0 || !datactrl.itemiddata.ContainsKey(type))
        {
            return;
        }
        int total = (feed.ContainsKey(type) ? feed[type] : 0) + size;
        if (total == 0)
        {
            feed.Remove(type);
        }
        else
        {
            feed[type] = total;
        }
        feedtimer = 4f;
        StringBuilder sb = new StringBuilder();
        foreach (KeyValuePair<int, int> pair in feed)
        {
            sb.Append(pair.Value > 0 ? "<color=#32CD32>+" : "<color=red>").Append(pair.Value).Append("</color> ").Append(datactrl.itemiddata[pair.Key].name).Append("\n");
        }
        refs.ui.itemfeed.text = sb.ToString();
    }

    //Item description: mode 0 the recipes of the crafting list, 1 ship inventory, 2 own inventory
    public void onhoverrecipe(int itemtype, int mode)
    {
        if (!datactrl.itemiddata.ContainsKey(itemtype))
        {
            return;
        }
        StringBuilder sb = new StringBuilder();
        if (mode == 0)
        {
            foreach (CraftUI c in craftlist)
            {
                if (c.recipe.outp != itemtype)
                {
                    continue;
                }
                sb.Append("Makes " + c.recipe.outputcount + ":\n");
                foreach (Ingredient ing in c.recipe.ingred)
                {
                    int have = havecount(ing.type);
                    sb.Append("<color=" + (have >= ing.count ? "white" : "red") + ">" + datactrl.itemiddata[ing.type].name + " " + have + "/" + ing.count + "</color>\n");
                }
            }
        }
        else if (mode == 1)
        {
            sb.Append("In ship: " + plctrl.shipitemcount[itemtype]);
        }
        else
        {
            sb.Append("Carried: " + plctrl.itemcount[itemtype]);
        }
        Transform panel = refs.ui.itemdescriptionpanel.transform;
        panel.GetChild(0).GetComponent<Text>().text = datactrl.itemiddata[itemtype].name;
        panel.GetChild(1).GetComponent<Text>().text = sb.ToString();
        refs.ui.itemdescriptionpanel.SetActive(true);
    }

    int havecount(int type)
    {
        return plctrl.itemcount[type] + (plctrl.accesstoshipinventory ? plctrl.shipitemcount[type] : 0);
    }

    public void setcrafttab(int tab)
    {
        crafttab = tab;
        foreach (Data_Craftingtab t in datactrl.craftingtabiddata)
        {
            t.tabgo.GetComponent<Image>().color = t.tabindex == tab ? Color.white : Color.gray;
        }
        StartCoroutine(populatecraftlist());
    }

    //Recipes of the selected tab; a press crafts
    public IEnumerator populatecraftlist()
    {
        yield return null;
        GameObject template = refs.ui.craftrecipetemplate;
        Transform parent = template.transform.parent;
        for (int i = 1; i < parent.childCount; i++)
        {
            Destroy(parent.GetChild(i).gameObject);
        }
        craftlist.Clear();
        foreach (Data_Recipe recipe in datactrl.recipedata.Values)
        {
            if (recipe.tabindex != crafttab || recipe.outp <= 0 || !datactrl.itemiddata.ContainsKey(recipe.outp))
            {
                continue;
            }
            Data_Item item = datactrl.itemiddata[recipe.outp];
            GameObject go = Instantiate(template, parent);
            go.SetActive(true);
            go.name = recipe.identifier;
            CraftUI c = new CraftUI { recipe = recipe, img = go.transform.GetChild(0).GetComponent<Image>() };
            c.img.sprite = item.sprite1;
            go.transform.GetChild(1).GetComponent<Text>().text = item.name + (recipe.outputcount > 1 ? " x" + recipe.outputcount : "");
            EventTrigger trigger = go.AddComponent<EventTrigger>();
            int outp = recipe.outp;
            string identifier = recipe.identifier;
            addevent(trigger, EventTriggerType.PointerEnter, (data) => onhoverrecipe(outp, 0));
            addevent(trigger, EventTriggerType.PointerExit, (data) => refs.ui.itemdescriptionpanel.SetActive(false));
            addevent(trigger, EventTriggerType.PointerDown, (data) => craft(c.recipe));
            craftlist.Add(c);
        }
        updatecraftavailability();
    }

    //Dims the recipes that cannot be crafted here or now
    void updatecraftavailability()
    {
        if (plctrl.itemcount == null)
        {
            return;
        }
        foreach (CraftUI c in craftlist)
        {
            bool can = atlocation(c.recipe);
            foreach (Ingredient ing in c.recipe.ingred)
            {
                can &= havecount(ing.type) >= ing.count;
            }
            c.img.color = can ? Color.white : new Color(1f, 1f, 1f, 0.3f);
        }
    }

    //By hand, or at one of its crafters in range (a crafting area or the crafter in use)
    bool atlocation(Data_Recipe recipe)
    {
        bool can = false;
        foreach (string location in recipe.craftlocations)
        {
            can |= location == "handcraft" || (plctrl.craftersinrange != null && plctrl.craftersinrange.Contains(location));
        }
        return can;
    }

    //A press on a recipe crafts it where it can be made
    void craft(Data_Recipe recipe)
    {
        if (!atlocation(recipe))
        {
            plctrl.popuptext("Craft it at: " + string.Join(", ", recipe.craftlocations) + ".");
            return;
        }
        plctrl.craftrecipe(recipe.identifier);
    }

    //Creative item list; a press gives the item (a stack with the craft-all key)
    public void updatecreative()
    {
        GameObject template = refs.ui.creativetemplate;
        Transform parent = template.transform.parent;
        for (int i = 1; i < parent.childCount; i++)
        {
            Destroy(parent.GetChild(i).gameObject);
        }
        foreach (int index in datactrl.itemsorderedbytabs)
        {
            if (index <= 0 || !datactrl.itemiddata.ContainsKey(index))
            {
                continue;
            }
            Data_Item item = datactrl.itemiddata[index];
            GameObject go = Instantiate(template, parent);
            go.SetActive(true);
            go.name = item.identifier;
            go.GetComponent<Image>().color = item.color;
            go.transform.GetChild(0).GetComponent<Image>().sprite = item.sprite1;
            EventTrigger trigger = go.AddComponent<EventTrigger>();
            int type = index;
            addevent(trigger, EventTriggerType.PointerEnter, (data) => onhoverrecipe(type, 2));
            addevent(trigger, EventTriggerType.PointerExit, (data) => refs.ui.itemdescriptionpanel.SetActive(false));
            addevent(trigger, EventTriggerType.PointerDown, (data) => givecreative(type));
        }
    }

    void givecreative(int type)
    {
        if (!plctrl.showdebug)
        {
            plctrl.popuptext("Enable debug mode(F1) for creative menu.");
            return;
        }
        plctrl.giveitem(type, plctrl.key.craftalldown ? datactrl.itemiddata[type].stack : 1, false, true);
        plctrl.countitems();
        plctrl.networkcomands("updinv");
        updateinventory();
    }
    #endregion
}
