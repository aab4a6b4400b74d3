using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

//The scene object's references, filled by the scene; wires the menu and panel controls to the controllers
public class REFERENCES_Control : MonoBehaviour
{
    [Serializable]
    public class Menu
    {
        //canvases
        public GameObject maincanvas, canvmenu, canvplayer, canvoptions, canvipping, hat, logpanel, paneldisclaimer, saveimg, buttonapply;
        public Canvas canvasfps;
        public Text fpsip, fpsping, fpsversion, fpstext, notification, modtextpanel, logtext;
        public Image integrationphoton, integrationsteam;
        public GameObject[] canvases = new GameObject[20];//menu panels, togglecanvas index
        public Button[] canvasbuttons = new Button[20];//button i toggles canvas i
        //lists
        public GameObject gametypetemplate, manualmenutemplate, manualpdatemplate, modtemplate, savetemplate, servertemplate, serverlist;
        //settings
        public Dropdown g1, g2, g3, g4, g5, g6, g7, g8, g9, g10, g11, g12, d1, d2, d3, d4, p1, p3, p4, p5, p6, p7;
        public Dropdown graphics_bloom, graphics_ambientalocclusion, graphics_starlight, preferences_shiftrun;
        public Slider d5, d6, d7, a1, a2, a3, p2;
        public Text texaud1, texaud2, texaud3, texframelimit, texmousesen, textbrightness, textdrivebrightness;
        public Button[] defaultsettings = new Button[4];//setdefaultsettings(index): low, medium, high, ultra
        public Button btn_resetsettings, btn_resetbindings, btn_quit;
        public Dropdown photonregion;
        //player
        public InputField playername;
        public Dropdown playercolor, playerhead;
        //new game
        public InputField newgame_seed, newgame_savename, newgame_password, joinpassword;
        public Toggle newgame_togglepass, newgame_buildoutside, newgame_clientcreative;
        public Slider newgame_sectorsize, newgame_planetsize, newgame_nrplayers;
        public Dropdown newgame_wavecount, newgame_waveinterval;
        public Button btn_single, btn_multi, btn_photon, btn_steam, btn_startgame;
        public GameObject multiplayeroptions;
    }

    [Serializable]
    public class Prefab
    {
        public TextAsset buildnumber;
        public GameObject cockpitghostprefab, cockpitprefab, lightprefab, mfmefectprefab, playermp, shieldprefab, skyboxprefab;
        public Mesh modelmale1, modelmalesuit1;
        public GameObject[] vehicles = new GameObject[0];
    }

    [Serializable]
    public class Pl
    {
        public Transform transf, head, hand, helmet;
        public Rigidbody rb;
        public Animator anim;
        public Camera camera1, camera2, camera3, camera4;
        public GameObject equippedbelt, pdaobj;
        public TextMesh ammoindicator;
        public ParticleSystem spacedust, velocitydust, atmoparticles;
        public PostProcessVolume postProcessVolume;
    }

    [Serializable]
    public class Ui
    {
        //hud
        public Text daytxt, timetxt, upnpstatus, itemfeed, bindinfo;
        public Image guiplayerblock, hitmarker, dragimage;
        public GameObject startupoverlay, missionpanel, targettemplate, playerlisttemplate;
        //chat
        public Text texting;
        public InputField textinginput;
        public ScrollRect textingarea;
        public GameObject textingpanel;
        //escape menu
        public GameObject escmenu, escbuton3, escbutton4;
        public Text escbutton1, escbutton2;
        public Button btn_esc_exit, btn_esc_exitnosave, btn_esc_resume;
        //inventory
        public GameObject inventorypanel, cargopanel, craftpanel, creativepanel, equipmentpanel;
        public GameObject belttemplate, backpacktemplate, suittemplate, cargotemplate, trashzone;
        public GameObject btn_inv_shipinv, btn_inv_backpack, btn_inv_equipment, btn_inv_close;
        public GameObject itemdescriptionpanel;
        public Button[] btn_sort = new Button[5];//button i sorts inventory i (1 belt, 2 backpack, 3 suit, 4 cargo)
        //crafting and creative
        public GameObject crafttabtemplate, craftrecipetemplate, craftingitemdescription, creativetemplate, designcreativetemplate, designpdatemplate;
        //ship inventory
        public Toggle itemfetching;
        public Text itemfetchingcount, txt_shipinv_freeslots, txt_shipinv_fullslots;
        public Button itemfetchstore, itemfetchstack, itemfetchstoreifpresent;
        public GameObject itemfetchstorezone, subpanel_shipinv, shipinvtemplate;
        public RectTransform img_shipinv_cargopercenteage;
    }

    [Serializable]
    public class Pda
    {
        public GameObject[] tabs = new GameObject[0];
        public Button[] tabbuttons = new Button[0];//button i shows tab i
        public GameObject map_galaxy_sector, map_sector_area, roster, bantemplate, mission, diplo_template;
        public GameObject designer_btn_save, designer_btn_saveas, designer_btn_clear, designer_btn_createnew, designer_btn_copy, designer_btn_paste, designer_btn_setasplanned, designer_btn_adddeck;
        public GameObject designer_btn_current, designer_btn_planned;//show the current ship's hull, its planned hull
        public GameObject designer_input_saveas, designer_input_createnew, designer_shipimage, designer_templatedeck, designer_templateship;
        public Text designer_text_class;
        public Toggle designer_togglemirror;
        public Transform[] designer_corners = new Transform[3];
    }

    [Serializable]
    public class Vfx
    {
        public GameObject blockexplosion, blood, bullethole, damage, damagepopup, depressurize, explosion, pickup, repair, shieldhit, teleportvfx, textpopup, titlepopup, upgrade;
    }

    [Serializable]
    public class Mat
    {
        public Material[] bntmat = new Material[8];
        public Material[] lightmaterial = new Material[1];
        public Texture2D breachicon, breachiconred, breachiconyellow, repairicon, repairiconred, repairiconyellow, guitool1, guitool2, highlightimg, sleepingoverlay;
        public PhysicsMaterial frictionmat;
        public Font textfont, textfontarial;
    }

    [Serializable]
    public class Feed
    {
        public GameObject[] keybuttons = new GameObject[104 * 3];//binding id*3+set
    }

    public Menu menu = new Menu();
    public Prefab prefab = new Prefab();
    public Pl pl = new Pl();
    public Ui ui = new Ui();
    public Pda pda = new Pda();
    public Vfx vfx = new Vfx();
    public Mat mat = new Mat();
    public Feed feed = new Feed();

    GAME_Control gamectrl;
    CANVAS_Control canvctrl;
    PLAYER_Control plctrl;
    DATA_Control datactrl;
    PDA_Control pdactrl;

    //Scene defaults: templates and in-game panels hidden
    public void init()
    {
        //the PDA designer's deck list: the deck template, the add-deck button, then the decks
        pda.designer_btn_adddeck.transform.SetParent(pda.designer_templatedeck.transform.parent, false);
        pda.designer_btn_adddeck.transform.SetSiblingIndex(1);

        //the shield's sides 1 fore, 2 starboard, 3 aft, 4 port, 5 dorsal, 6 ventral: faces of a unit box that spawnhull fits around the hull
        Vector3[] faces = new Vector3[] { Vector3.forward, Vector3.right, Vector3.back, Vector3.left, Vector3.up, Vector3.down };
        for (int i = 0; i < faces.Length; i++)
        {
            GameObject side = prefab.shieldprefab.transform.GetChild(i).gameObject;
            side.name = "SHIELD-" + (i + 1);
            side.layer = LayerMask.NameToLayer("Shield");
            BoxCollider col = side.AddComponent<BoxCollider>();
            col.center = faces[i] * 0.5f;
            col.size = Vector3.one - Vector3.Scale(faces[i], faces[i]) * 0.99f;
        }
        foreach (GameObject go in new GameObject[] { menu.gametypetemplate, menu.manualmenutemplate, menu.manualpdatemplate, menu.modtemplate, menu.savetemplate, menu.servertemplate,
            ui.targettemplate, ui.playerlisttemplate, ui.belttemplate, ui.backpacktemplate, ui.suittemplate, ui.cargotemplate, ui.crafttabtemplate, ui.craftrecipetemplate,
            ui.creativetemplate, ui.designcreativetemplate, ui.designpdatemplate, ui.shipinvtemplate, pda.roster, pda.bantemplate, pda.mission, pda.diplo_template,
            vfx.damagepopup, vfx.textpopup, vfx.titlepopup, ui.escmenu, ui.textingpanel, ui.missionpanel, ui.startupoverlay, ui.itemdescriptionpanel,
            ui.craftingitemdescription, ui.inventorypanel, menu.logpanel, menu.saveimg })
        {
            if (go != null) go.SetActive(false);
        }
        ui.texting.gameObject.SetActive(false);
        ui.dragimage.gameObject.SetActive(false);

        //the player: a body PLAYER-0 (rigidbody of 100 kg without gravity, capsule) with the head on top, cameras, hand and helmet on the head
        pl.transf.name = "PLAYER-0";
        pl.rb = pl.transf.GetComponent<Rigidbody>();
        pl.rb.mass = 100;
        pl.rb.useGravity = false;
        pl.transf.GetComponent<CapsuleCollider>();
        pl.transf.gameObject.layer = LayerMask.NameToLayer("Player");
        pl.head.SetParent(pl.transf, false);
        pl.head.localPosition = new Vector3(0, 1.2f, 0.043f);
        foreach (Component c in new Component[] { pl.hand, pl.helmet, pl.camera1, pl.camera2, pl.camera3, pl.camera4 })
        {
            c.transform.SetParent(pl.head, false);
        }

        //the vehicle prefabs by type, held out of play: 1 the rover (VEHICLE_Control), 2 the fighter and 3 the escape pod (their scripts come at spawn);
        //each has the driver seat SUBVEH-1, the canopy button VBUTTON-40 (the fighter's wings VBUTTON-42), the body with the rigidbody last
        GameObject held = new GameObject("PREFABS");
        held.SetActive(false);
        prefab.vehicles = new GameObject[] { null, new GameObject("rover"), new GameObject("fighter"), new GameObject("escapepod") };
        prefab.vehicles[1].AddComponent<VEHICLE_Control>();
        for (int i = 1; i < prefab.vehicles.Length; i++)
        {
            GameObject vehicle = prefab.vehicles[i];
            vehicle.transform.SetParent(held.transform, false);
            string[] parts = i == 1 ? new[] { "SUBVEH-1" } : i == 2 ? new[] { "SUBVEH-1", "VBUTTON-40-0-0", "VBUTTON-42-0-0" } : new[] { "SUBVEH-1", "VBUTTON-40-0-0" };
            for (int k = 0; k < parts.Length; k++)
            {
                GameObject part = new GameObject(parts[k]);
                part.layer = LayerMask.NameToLayer("Vehicle");
                part.transform.SetParent(vehicle.transform, false);
                part.transform.localPosition = new Vector3(k, 0, 0);
                part.AddComponent<SphereCollider>().radius = 0.4f;
            }
            GameObject body = new GameObject("RB");
            body.transform.SetParent(vehicle.transform, false);
            Rigidbody rb = body.AddComponent<Rigidbody>();
            rb.useGravity = false;
            if (i > 1) rb.mass = 1000000000;//fighter and pod: their planet pull (gravity 1e10) falls 10 m/s a second at the greatest mass a body takes
        }
    }

    //Wires the controls' events to the controllers
    public void setcallbacks()
    {
        gamectrl = GetComponent<GAME_Control>();
        canvctrl = GetComponent<CANVAS_Control>();
        plctrl = GetComponent<PLAYER_Control>();
        datactrl = GetComponent<DATA_Control>();
        pdactrl = GetComponent<PDA_Control>();

        //the mod list as the scene holds it: the vanilla entry (child 0) above the template (child 1), the mods below
        Transform modlist = menu.modtemplate.transform.parent;
        if (modlist.childCount < 2) Instantiate(menu.modtemplate, modlist).transform.SetAsFirstSibling();

        //menu panels
        for (int i = 0; i < menu.canvasbuttons.Length; i++)
        {
            int index = i;
            if (menu.canvasbuttons[i] != null) menu.canvasbuttons[i].onClick.AddListener(() => canvctrl.togglecanvas(index));
        }
        menu.btn_quit.onClick.AddListener(() => Application.Quit());
        menu.photonregion.onValueChanged.AddListener(PhotonCallbacks.changeregion);

        //settings
        Dropdown[] gra = { menu.g1, menu.g2, menu.g3, menu.g4, menu.g5, menu.g6, menu.g7, menu.g8, menu.g9, menu.g10, menu.g11, menu.g12 };
        UnityEngine.Events.UnityAction<int>[] setgra = { datactrl.settinggra1, datactrl.settinggra2, datactrl.settinggra3, datactrl.settinggra4, datactrl.settinggra5, datactrl.settinggra6,
            datactrl.settinggra7, datactrl.settinggra8, datactrl.settinggra9, datactrl.settinggra10, datactrl.settinggra11, datactrl.settinggra12 };
        for (int i = 0; i < gra.Length; i++) gra[i].onValueChanged.AddListener(setgra[i]);
        menu.d1.onValueChanged.AddListener(datactrl.settingdis1);
        menu.d2.onValueChanged.AddListener(datactrl.settingdis2);
        menu.d3.onValueChanged.AddListener(datactrl.settingdis3);
        menu.d4.onValueChanged.AddListener(datactrl.settingdis4);
        menu.d5.onValueChanged.AddListener(datactrl.settingdis5);
        menu.d6.onValueChanged.AddListener(datactrl.settingdis6);
        menu.d7.onValueChanged.AddListener(datactrl.settingdis7);
        menu.a1.onValueChanged.AddListener(datactrl.settingaud1);
        menu.a2.onValueChanged.AddListener(datactrl.settingaud2);
        menu.a3.onValueChanged.AddListener(datactrl.settingaud3);
        menu.p1.onValueChanged.AddListener(datactrl.settingpre1);
        menu.p2.onValueChanged.AddListener(datactrl.settingpre2);
        menu.p3.onValueChanged.AddListener(datactrl.settingpre3);
        menu.p4.onValueChanged.AddListener(datactrl.settingpre4);
        menu.p5.onValueChanged.AddListener(datactrl.settingpre5);
        menu.p6.onValueChanged.AddListener(datactrl.settingpre6);
        menu.p7.onValueChanged.AddListener(datactrl.settingpre7);
        menu.graphics_bloom.onValueChanged.AddListener(datactrl.setting_graphics_bloom);
        menu.graphics_ambientalocclusion.onValueChanged.AddListener(datactrl.setting_graphics_ambientalocclusion);
        menu.graphics_starlight.onValueChanged.AddListener(datactrl.setting_graphics_starlight);
        menu.preferences_shiftrun.onValueChanged.AddListener(datactrl.setting_preferences_shiftrun);
        menu.buttonapply.GetComponent<Button>().onClick.AddListener(() => datactrl.applysettings(false));
        menu.btn_resetsettings.onClick.AddListener(datactrl.resetesttings);
        for (int i = 0; i < menu.defaultsettings.Length; i++)
        {
            int type = i;
            if (menu.defaultsettings[i] != null) menu.defaultsettings[i].onClick.AddListener(() => datactrl.setdefaultsettings(type));
        }
        menu.btn_resetbindings.onClick.AddListener(datactrl.resetbindings);

        //player profile
        menu.playername.onEndEdit.AddListener((v) => { datactrl.playerinfo.name = v; datactrl.savesettings(false, true, false); });
        menu.playercolor.onValueChanged.AddListener((v) => { datactrl.playerinfo.color = v; datactrl.savesettings(false, true, false); });
        menu.playerhead.onValueChanged.AddListener((v) => { datactrl.playerinfo.headtype = v; datactrl.savesettings(false, true, false); });

        //new game and join
        menu.newgame_seed.onEndEdit.AddListener(canvctrl.setseed);
        menu.newgame_savename.onEndEdit.AddListener(canvctrl.setsavename);
        menu.newgame_password.onEndEdit.AddListener(canvctrl.setpassword);
        menu.newgame_togglepass.onValueChanged.AddListener(canvctrl.settogglepass);
        menu.newgame_buildoutside.onValueChanged.AddListener(canvctrl.setallowbuidoutside);
        menu.newgame_clientcreative.onValueChanged.AddListener(canvctrl.setclientcreative);
        menu.newgame_sectorsize.onValueChanged.AddListener((v) => canvctrl.setsectorsize((int)v));
        menu.newgame_planetsize.onValueChanged.AddListener((v) => canvctrl.setplanetsize((int)v));
        menu.newgame_nrplayers.onValueChanged.AddListener((v) => canvctrl.setnrplayers((int)v));
        menu.newgame_wavecount.onValueChanged.AddListener(canvctrl.setwavecount);
        menu.newgame_waveinterval.onValueChanged.AddListener(canvctrl.setwaveinterval);
        menu.btn_single.onClick.AddListener(() => canvctrl.setmultisingle(1));
        menu.btn_multi.onClick.AddListener(() => canvctrl.setmultisingle(2));
        menu.btn_photon.onClick.AddListener(() => canvctrl.setnetprovider(NetProvider.PHOTON, true));
        menu.btn_steam.onClick.AddListener(() => canvctrl.setnetprovider(NetProvider.STEAM, true));
        menu.btn_startgame.onClick.AddListener(canvctrl.startgame);
        menu.joinpassword.onValueChanged.AddListener((v) => canvctrl.localpassword = v);

        //escape menu
        ui.btn_esc_exit.onClick.AddListener(() => plctrl.keyupdate("exit"));
        ui.btn_esc_exitnosave.onClick.AddListener(() => plctrl.keyupdate("exitnosave"));
        ui.btn_esc_resume.onClick.AddListener(() => plctrl.keyupdate("resume"));
        ui.escbuton3.GetComponent<Button>().onClick.AddListener(() => plctrl.keyupdate("save"));
        canvctrl.addevent(ui.startupoverlay.AddComponent<EventTrigger>(), EventTriggerType.PointerClick, (data) => { ui.startupoverlay.SetActive(false); plctrl.mouselockcheck(); });

        //inventory
        ui.btn_inv_shipinv.GetComponent<Button>().onClick.AddListener(() => plctrl.keyupdate("startshipinv"));
        ui.btn_inv_backpack.GetComponent<Button>().onClick.AddListener(() => plctrl.keyupdate("startbackpack"));
        ui.btn_inv_equipment.GetComponent<Button>().onClick.AddListener(() => plctrl.keyupdate("startequipment"));
        ui.btn_inv_close.GetComponent<Button>().onClick.AddListener(() => plctrl.keyupdate("stopgui"));
        for (int i = 1; i < ui.btn_sort.Length; i++)
        {
            int type = i;
            if (ui.btn_sort[i] != null) ui.btn_sort[i].onClick.AddListener(() => plctrl.sort(type));
        }
        ui.itemfetching.onValueChanged.AddListener((v) => plctrl.countshipitems());
        ui.itemfetchstore.onClick.AddListener(() => plctrl.storeitems(false, false));
        ui.itemfetchstack.onClick.AddListener(() => plctrl.storeitems(true, false));
        ui.itemfetchstoreifpresent.onClick.AddListener(() => plctrl.storeitems(false, true));
        EventTrigger store = ui.itemfetchstorezone.AddComponent<EventTrigger>();
        canvctrl.addevent(store, EventTriggerType.PointerEnter, (data) => plctrl.selectedslot(-9, 0));
        canvctrl.addevent(store, EventTriggerType.PointerExit, (data) => plctrl.selectedslot(0, 0));
        EventTrigger trash = ui.trashzone.AddComponent<EventTrigger>();
        canvctrl.addevent(trash, EventTriggerType.PointerEnter, (data) => plctrl.selectedslot(-6, 0));
        canvctrl.addevent(trash, EventTriggerType.PointerExit, (data) => plctrl.selectedslot(0, 0));

        //pda
        for (int i = 0; i < pda.tabbuttons.Length; i++)
        {
            int index = i;
            if (pda.tabbuttons[i] != null) pda.tabbuttons[i].onClick.AddListener(() => { for (int j = 0; j < pda.tabs.Length; j++) pda.tabs[j].SetActive(j == index); });
        }
        pda.designer_btn_save.GetComponent<Button>().onClick.AddListener(pdactrl.designer_save);
        pda.designer_btn_saveas.GetComponent<Button>().onClick.AddListener(pdactrl.designer_saveas);
        pda.designer_btn_clear.GetComponent<Button>().onClick.AddListener(pdactrl.designer_clear);
        pda.designer_btn_createnew.GetComponent<Button>().onClick.AddListener(pdactrl.designer_createnew);
        pda.designer_btn_copy.GetComponent<Button>().onClick.AddListener(pdactrl.designer_copy);
        pda.designer_btn_paste.GetComponent<Button>().onClick.AddListener(pdactrl.designer_paste);
        pda.designer_btn_setasplanned.GetComponent<Button>().onClick.AddListener(pdactrl.designer_saveplanneddesign);
        pda.designer_btn_adddeck.GetComponent<Button>().onClick.AddListener(pdactrl.designer_adddeck);
        pda.designer_btn_current.GetComponent<Button>().onClick.AddListener(pdactrl.designer_loadcurrentship);
        pda.designer_btn_planned.GetComponent<Button>().onClick.AddListener(pdactrl.designer_loadplanned);
    }
}
