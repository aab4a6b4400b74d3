/*
 * Core controller state and lifecycle. Awake adds and wires the sibling controllers, creates list
 * container objects, the light and the skybox, and reads command-line options into batch. Update
 * drives animations and delayed calls every frame, plus staggered timers of 0.1, 1, 2, 3, 4 and 7
 * seconds. These timers handle planet LOD, asteroid despawn and spawn, planet bases, wreckage,
 * ship despawn, desync messages, autosave, music choice, markers and culling. Spawning and
 * despawning only run on a server or in single player.
 */
using System.Collections.Generic;
using UnityEngine;
using Steamworks;
using UnityEngine.SceneManagement;

public partial class GAME_Control : MonoBehaviour
{

  NETWORK_Control netctrl;
  CANVAS_Control canvctrl;
  PLAYER_Control plctrl;
  DATA_Control datactrl;
  PDA_Control pdactrl;
  REFERENCES_Control refs;
  Transform pltransf;

  //universe
  [HideInInspector]
  public GameObject[] gamelists;//A list of all instigated objects in game space.
  Transform skybox;
  AudioSource themeobject;
  /// <summary>
  /// Registries of live objects keyed by integer id and shared by all parts of this class. Code
  /// that removes entries during a pass first copies the values, collects the ids, or stops
  /// iterating.
  /// </summary>
  public Dictionary<int, PLANET_Control> planets;
  public Dictionary<int, SHIP_Control> ships;
  public Dictionary<int, IVehicle> vehicles;
  public Dictionary<int, Active_StaticAsteroid> staticasteroids;
  public Dictionary<int, Active_Asteroid> asteroids;
  public Dictionary<int, Active_Items> items;
  public Dictionary<int, Active_Marker> markers;
  [HideInInspector]
  public bool dronesafearea;

  //performance
  //dynamics
  [HideInInspector]
  public List<Transform> asteroidlocations;
  [HideInInspector]
  public List<GameObject> asteroidlocationslod;
  [HideInInspector]
  public List<Transform> itemchuncks;
  [HideInInspector]
  public List<Player> players1;


  //missions
  public Dictionary<int, MissionActive> missions;
  [HideInInspector]
  public Universe univ; //The actual time sector data fragment. Note: Frequently stored to persistand database format.
  [HideInInspector]
  public GalaxyMap galaxymap; //The big list of all sector data
  [HideInInspector]
  List<SectorEntity> sectormap; //the template map for prefab designated sectors.


  // Projectile properties
  RaycastHit projhit;

  //control variables
  float transfercounter;


  //server
  float autosavetimer;
  public Dictionary<string, string> lockedblocks;


  //global lighting
  Transform lighttransf;
  [HideInInspector]
  public Light globallight;
  LensFlare lensflare;


  //callbacks
  public delegate void intDelegate(int shipid);
  public intDelegate onShipDisabled;
  public intDelegate onShipSpawned;
  public intDelegate onShipDesignChengedCb;

  bool _asteredrawcoroutingrunning;

  /// <summary>
  /// Adds the five controllers, then calls setreferences on every one before any init call, so each
  /// init can rely on the others' references already being set.
  /// </summary>
  private void Awake()
  {

    netctrl = gameObject.AddComponent<NETWORK_Control>();
    canvctrl = gameObject.AddComponent<CANVAS_Control>();
    plctrl = gameObject.AddComponent<PLAYER_Control>();
    datactrl = gameObject.AddComponent<DATA_Control>();
    pdactrl = gameObject.AddComponent<PDA_Control>();

    refs = GetComponent<REFERENCES_Control>();


    netctrl.setreferences();
    canvctrl.setreferences();
    plctrl.setreferences();
    datactrl.setreferences();
    pdactrl.setreferences();
    refs.setcallbacks();

    int playermonth = System.DateTime.Now.Month;
    int playerdate = System.DateTime.Now.Day;
    // The menu hat appears only in a window spanning the turn of the year: late in month 12 or
    // early in month 1, going by the local system date.
    if (playermonth == 12 && playerdate > 18 || playermonth == 1 && playerdate < 7)
    {
      refs.menu.hat.SetActive(true);
    }
    else
    {
      refs.menu.hat.SetActive(false);
    }

    //create a gameobject as the spotlight
    GameObject subobject = Instantiate(refs.prefab.lightprefab);
    subobject.name = "@-SPOTLIGHT";
    lighttransf = subobject.transform; //keep only the transform

    //set areference to spotlight
    globallight = subobject.GetComponent<Light>();
    lensflare = subobject.GetComponent<LensFlare>();


    //special optimization settings
    QualitySettings.maxQueuedFrames = 2;
    QualitySettings.maximumLODLevel = 0;


    version = "Pre-Alpha v0.11.1";

    // User logs
    if (!datactrl.fileexists("preventlogpanel.txt"))
    {
      //Intro - Load logs
      Application.logMessageReceived += new Application.LogCallback(canvctrl.HandleLog);
    }

    int buildnr = 0;
    // A build number that fails to parse leaves buildnr at 0, which is shown as "(b0)".
    _ = int.TryParse(refs.prefab.buildnumber.text, out buildnr);

    fullversion = version + "(b" + buildnr.ToString() + ")";
    refs.menu.fpsversion.text = version + "(b" + buildnr.ToString() + ")";

    // List of lists
    string[] gamelistnames = { "", "Ships", "Players", "Asteroids", "Planets", "Items", "Projectiles", "Vehicles", "Gas Patches", "Markers" };
    // One container object per name. Index 0 gets no object, so gamelists[i] lines up with its
    // name and gamelists[2] holds the players.
    gamelists = new GameObject[gamelistnames.Length];
    // Create list objects
    for (int i = 1; i < gamelistnames.Length; i++)//index 0 reserved
    {
      gamelists[i] = new GameObject("LIST" + i.ToString() + "-" + gamelistnames[i]);
    }

    // Store script storage player transform, parent it to the players
    pltransf = refs.pl.transf;
    pltransf.rotation = Quaternion.identity;
    pltransf.parent = gamelists[2].transform;

    //These need to be loaded
    datactrl.init();
    canvctrl.init();
    netctrl.init();
    refs.init();
    // Player setup starts as a coroutine, so it can continue over later frames after Awake
    // returns.
    StartCoroutine(plctrl.initAwake());

    // Projectile properties
    projlayernoshield = LayerMask.GetMask("ShipHull", "ShipInt", "Asteroid", "Player", "OtherPlayer", "Vehicle", "ShipWall");
    // This mask adds the Shield layer to the seven layers in projlayernoshield.
    projlayer = LayerMask.GetMask("ShipHull", "ShipInt", "Asteroid", "Player", "OtherPlayer", "Vehicle", "ShipWall", "Shield");

    // Make skybox a world object
    GameObject skyobj = Instantiate(refs.prefab.skyboxprefab);
    skyobj.name = "@-SKYBOX";
    skybox = skyobj.transform;
    skybox.SetAsLastSibling();

    //batchmode goes last
    initbatch();

    // The music source is 2D and looping; themeupdate sets its clip and volume.
    themeobject = gameObject.AddComponent<AudioSource>();
    themeobject.spatialBlend = 0;
    themeobject.loop = true;
    themeobject.playOnAwake = true;

    if (batch.enabled)
    {
      themeobject.volume = 0;//batch is diabling...
    }

  }

  //reads the dedicated server options from the command line
  private void initbatch()
  {
    // Only arguments starting with '-' are read. Quotes are removed, '@' becomes a space so values
    // can contain spaces, and the text is split on '='. Example: -savename="My@World" yields the
    // parts -savename and My World. Options are matched by prefix on the raw argument, and boolean
    // options are true only for the exact text "true".
    string[] args = System.Environment.GetCommandLineArgs();
    for (int i = 1; i < args.Length; i++)//index 0 is the executable
    {
      string arg = args[i];
      if (!arg.StartsWith("-"))
      {
        continue;
      }
      string[] parts = arg.Trim().Replace("\"", "").Replace("@", " ").Split('=');
      int value;
      if (arg.StartsWith("-batchmode"))
      {
        // A later -testui value overwrites this flag, so -testui=false after -batchmode turns
        // batch mode off.
        batch.enabled = true;
      }
      else if (arg.StartsWith("-testui"))
      {
        if (batchhasvalue(arg, parts))
        {
          batch.enabled = parts[1] == "true";
        }
      }
      else if (arg.StartsWith("-adminplayers"))
      {
        batchparselist(arg, parts, "adminplayers", batch.adminplayers);
      }
      else if (arg.StartsWith("-blacklist"))
      {
        batchparselist(arg, parts, "blacklist", batch.blacklist);
      }
      else if (arg.StartsWith("-savename"))
      {
        if (batchhasvalue(arg, parts))
        {
          batch.savename = parts[1].Trim();
        }
      }
      else if (arg.StartsWith("-gametype"))
      {
        if (batchhasvalue(arg, parts))
        {
          batch.gametype = parts[1];
        }
      }
      else if (arg.StartsWith("-port"))
      {
        if (batchparseint(arg, parts, "port", out value))
        {
          batch.port = value;
        }
      }
      else if (arg.StartsWith("-password"))
      {
        if (batchhasvalue(arg, parts))
        {
          batch.password = parts[1];
        }
      }
      else if (arg.StartsWith("-autoportforward"))
      {
        if (batchhasvalue(arg, parts))
        {
          batch.autoportforward = parts[1] == "true";
        }
      }
      else if (arg.StartsWith("-sectorsize"))
      {
        if (batchparseint(arg, parts, "sectorsize", out value))
        {
          batch.sectorsize = value;
        }
      }
      else if (arg.StartsWith("-planetsize"))
      {
        if (batchparseint(arg, parts, "planetsize", out value))
        {
          batch.planetsize = value;
        }
      }
      else if (arg.StartsWith("-waveinterval"))
      {
        if (batchparseint(arg, parts, "waveinterval", out value))
        {
          batch.waveinterval = value;
        }
      }
      else if (arg.StartsWith("-wavecount"))
      {
        if (batchparseint(arg, parts, "wavecount", out value))
        {
          batch.wavecount = value;
        }
      }
      else if (arg.StartsWith("-maxplayers"))
      {
        if (batchparseint(arg, parts, "maxplayers", out value))
        {
          batch.maxplayers = value;
        }
      }
      else if (arg.StartsWith("-allowbuildoutside"))
      {
        if (batchhasvalue(arg, parts))
        {
          batch.allowbuildoutside = parts[1] == "true";
        }
      }
      else if (arg.StartsWith("-allowclientcreative"))
      {
        if (batchhasvalue(arg, parts))
        {
          batch.allowclientcreative = parts[1] == "true";
        }
      }
      else if (arg.StartsWith("-seed"))
      {
        if (batchhasvalue(arg, parts))
        {
          batch.seed = parts[1];
        }
      }
      else if (arg.StartsWith("-maxfps"))
      {
        if (batchparseint(arg, parts, "maxfps", out value))
        {
          // Integer division by 10: -maxfps=144 stores 14.
          batch.maxfps = value / 10;
        }
      }
    }
    // The batch start is deferred 2 seconds through delayrun, so it runs from Update after the
    // rest of startup.
    if (batch.enabled)
    {
      delayrun(new System.Func<bool>(batchstartgame), 2f);
    }
  }

  /// <summary>
  /// Values must be written as -param=value. Without one, this logs an error, asks the application
  /// to quit and returns false so the option is skipped. Application.Quit does not stop execution
  /// at once and is ignored in the editor, so parsing goes on.
  /// </summary>
  private bool batchhasvalue(string arg, string[] parts)
  {
    if (parts.Length < 2)
    {
      Debug.LogError("Invalid format for batch, -param=\"value\" but have:" + arg);
      Application.Quit();
      return false;
    }
    return true;
  }

  /// <summary>
  /// Parses parts[1] as an int. A malformed number logs an error, requests quit and leaves value at
  /// 0 with a false result.
  /// </summary>
  private bool batchparseint(string arg, string[] parts, string param, out int value)
  {
    value = 0;
    if (!batchhasvalue(arg, parts))
    {
      return false;
    }
    try
    {
      value = int.Parse(parts[1]);
      return true;
    }
    catch (System.Exception e)
    {
      Debug.LogError("Invalid format for " + param + ":" + arg + e.Message);
      Application.Quit();
      return false;
    }
  }

  /// <summary>
  /// Appends each comma-separated int to target. An empty value adds nothing, and if an entry is
  /// bad, the entries parsed before it stay in the list.
  /// </summary>
  private void batchparselist(string arg, string[] parts, string param, List<int> target)
  {
    if (!batchhasvalue(arg, parts))
    {
      return;
    }
    try
    {
      if (parts[1].Length > 0)
      {
        string[] values = parts[1].Split(',');
        for (int i = 0; i < values.Length; i++)
        {
          target.Add(int.Parse(values[i]));
        }
      }
    }
    catch (System.Exception e)
    {
      Debug.LogError("Invalid format for " + param + ":" + arg + e.Message);
      Application.Quit();
    }
  }

  //starts the dedicated server game with the command line options
  private bool batchstartgame()
  {
    // Fills in the menu through canvctrl the way a player would, then starts a multiplayer game;
    // playerid is raised by 100.
    datactrl.playerinfo.name = "Server";
    datactrl.playerinfo.playerid += 100;
    if (batch.maxfps > 0)
    {
      datactrl.settingdis5(batch.maxfps);
      datactrl.applysettings(false);
    }
    canvctrl.togglecanvas(1);
    canvctrl.setgametype(batch.gametype);
    canvctrl.setplanetsize(batch.planetsize);
    canvctrl.setsectorsize(batch.sectorsize);
    canvctrl.setwavecount(batch.wavecount);
    canvctrl.setwaveinterval(batch.waveinterval);
    canvctrl.setsavename(batch.savename);
    int saveindex = -1;
    // A save whose name matches savename exactly is selected through canvas 16. Otherwise index -1
    // is passed and a new game starts with the given settings.
    for (int i = 0; i < datactrl.saves.Length; i++)
    {
      if (datactrl.saves[i].savename == batch.savename)
      {
        canvctrl.togglecanvas(16);
        saveindex = i;
        break;
      }
    }
    canvctrl.setsave(saveindex);
    if (batch.seed.Length > 0)
    {
      canvctrl.setseed(batch.seed);
    }
    if (batch.password.Length > 0)
    {
      canvctrl.setpassword(batch.password);
      canvctrl.settogglepass(true);
    }
    canvctrl.setallowbuidoutside(batch.allowbuildoutside);
    canvctrl.setclientcreative(batch.allowclientcreative);
    canvctrl.setmultisingle(2);
    canvctrl.setnrplayers(batch.maxplayers);
    canvctrl.setnetprovider(NetProvider.PHOTON, false);
    canvctrl.startgame();
    // delayrun ignores this result.
    return true;
  }

  // Update is called once per frame

  private void Update()
  {

    // Rotate skybox
    skybox.Rotate(new Vector3(0, Time.deltaTime * (netctrl.gamestage == GameStage.Menu ? 0.1f : 0.5f), 0));




    animupdate();

    // Due callbacks run and are removed in the same pass, with i-- revisiting the shifted index. A
    // callback that queues another delay appends it to the end, where this loop reaches it and
    // already subtracts this frame's deltaTime.
    if (delayrunlist.Count > 0)
    {
      for (int i = 0; i < delayrunlist.Count; i++)
      {
        delayrunlist[i].time -= Time.deltaTime;
        if (delayrunlist[i].time < 0)
        {
          if (delayrunlist[i].f != null)
          {
            delayrunlist[i].f.Invoke();
          }

          delayrunlist.RemoveAt(i);
          i--;
        }
      }
    }
    //make a 2 stage update
    if (netctrl.gamestage >= GameStage.Sandbox)
    {
      timecontrol();//extended heavy visuals and audios on/off, automatic calls of the slower updates
    }

    //0.1s

    if (counter01s > 0)
    {
      counter01s -= Time.deltaTime;
    }
    else
    {
      // The 0.1 s tick shortens to 0.02 s above a globalspeed2 of 40000. Above 1000000 the counter
      // is set to -1, so the tick runs every frame.
      counter01s = 0.1f;
      if (netctrl.gamestage >= GameStage.Sandbox)
      {
        if (plctrl.globalspeed2 > 40000f)
        {
          counter01s = 0.02f;
        }
        if (plctrl.globalspeed2 > 1000000)
        {//100km/s
          counter01s = -1;
        }
        //planet handler 0.1< update
        int playernrs = 1;
        // Slot 0 is the local player, followed by non-kinematic ships with a planet transform and
        // undocked vehicles on a planet. Every planet receives the same array along with the count
        // of used slots.
        checkplanetpositions[0] = pltransf.position;
        foreach (SHIP_Control thisship in ships.Values)
        {
          if (!thisship.rb.isKinematic)
          {
            if (thisship.planettransform != null)
            {
              checkplanetpositions[playernrs] = thisship.transf.position;
              playernrs++;
            }
          }
        }
        foreach (IVehicle pdav in vehicles.Values)
        {
          if (pdav.dockedid < 0)
          {
            if (pdav.planet != null)
            {
              checkplanetpositions[playernrs] = pdav.transf.position;
              playernrs++;
            }
          }
        }
        foreach (PLANET_Control planet in planets.Values)
        {
          planet.checklod(checkplanetpositions, playernrs);
          planet.spinatmo();
        }
      }
    }
    //2s

    if (counter2s > 0)
    {
      counter2s -= Time.deltaTime;
    }
    else
    {
      counter2s = 2f;

      if (netctrl.gamestage >= GameStage.Sandbox)
      {



        if (netctrl.gamestage >= GameStage.Sandbox)
        {
          if (netctrl.isserver || !netctrl.ismultiplayer)
          {
            // 2.56E+08 is 16000 squared and 9000000 is 3000 squared. An asteroid is removed only
            // if it is at least 16000 from the local head and from every in-use player, and no
            // ship is within 3000 of it. Ids are collected first because destroying inside the
            // foreach would change the dictionary being enumerated.
            Vector3 headpos = refs.pl.head.position;
            List<int> asteroidtodelete = null;
            Vector3 pos;
            Vector3 v;
            foreach (Active_Asteroid thisast in asteroids.Values)
            {
              pos = thisast.transf.position;
              v = pos - headpos;
              if (v.sqrMagnitude >= 2.56E+08f)
              {
                bool foundplayer = false;
                foreach (NETWORK_Control.MPPlayer val in netctrl.mpplayers)
                {
                  if (val.inuse)
                  {
                    v = val.transf.position - pos;
                    if (v.sqrMagnitude < 2.56E+08f)
                    {
                      foundplayer = true;
                      break;
                    }
                  }
                }
                if (!foundplayer)
                {
                  bool shipinrange4 = true;
                  foreach (SHIP_Control thisship in ships.Values)
                  {
                    v = thisship.transf.position - pos;
                    if (v.sqrMagnitude < 9000000)
                    {
                      shipinrange4 = false;
                      break;
                    }
                  }
                  if (shipinrange4)
                  {
                    if (asteroidtodelete == null)
                    {
                      asteroidtodelete = new List<int>();
                    }
                    asteroidtodelete.Add(thisast.id);
                  }
                }
              }
            }
            if (asteroidtodelete != null)
            {
              foreach (int item in asteroidtodelete)
              {
                destroyasteroid(item, true);
              }
            }
          }
        }
        if (netctrl.gamestage >= GameStage.Sandbox)
        {
          if (netctrl.isserver || !netctrl.ismultiplayer)
          {
            // The local player triggers an asteroid attempt outside an atmosphere when
            // globalspeed2 is between 400 and 1E+08.
            if (!plctrl.inatmosphere && plctrl.globalspeed2 > 400f && plctrl.globalspeed2 < 1E+08f)
            {
              _tryspawnasteroid(refs.pl.head.position, plctrl.dockedidship, plctrl.dockedidvehicle, refs.pl.rb.linearVelocity);
            }
            foreach (NETWORK_Control.MPPlayer val in netctrl.mpplayers)
            {
              // Another player counts only when more than 20000 from the local player and docked
              // in a known ship whose squared speed is between 1600 and 1E+08, that is 40 to 10000
              // units per second. Because a docked ship id is passed, the direction comes from
              // that ship's velocity and the forward vector passed here is not used.
              if (val.inuse && val.transf != plctrl.transf)
              {
                if (val.dockedshipid > -1)
                {
                  Vector3 v = val.transf.position - plctrl.transf.position;
                  if (v.magnitude > 20000f)
                  {
                    if (ships.ContainsKey(val.dockedshipid))
                    {
                      v = ships[val.dockedshipid].rb.linearVelocity;
                      float speed2 = v.sqrMagnitude;
                      if (speed2 > 1600f && speed2 < 1E+08f)
                      {
                        _tryspawnasteroid(val.transf.position, val.dockedshipid, -1, val.transf.forward);
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
    }

    //3.0s

    if (counter3s > 0)
    {
      counter3s -= Time.deltaTime;
    }
    else
    {
      counter3s = 3f;
      if (netctrl.gamestage >= GameStage.Sandbox)
      {
        if (netctrl.isserver || !netctrl.ismultiplayer)
        {
          // Planet bases are tried around the local player when in an atmosphere. For each other
          // player more than 20000 units away, they are tried against every planet whose
          // checkinradious result is not -1.
          if (plctrl.inatmosphere && planets.ContainsKey(plctrl.planetid))
          {
            _tryspawnplanetbase(planets[plctrl.planetid], refs.pl.transf.position);
          }
          foreach (NETWORK_Control.MPPlayer val in netctrl.mpplayers)
          {
            if (val.inuse && val.transf != plctrl.transf)
            {
              Vector3 v = val.transf.position - plctrl.transf.position;
              if (v.magnitude > 20000f)
              {
                foreach (PLANET_Control thisplanet in planets.Values)
                {
                  if (thisplanet.checkinradious(val.transf.position) > -1)
                  {
                    _tryspawnplanetbase(thisplanet, val.transf.position);
                  }
                }
              }
            }
          }
        }
      }
    }

    //7.0s

    if (counter7s > 0)
    {
      counter7s -= Time.deltaTime;
    }
    else
    {
      counter7s = 7f;
      // Runs every 7 s tick in any stage, because updateuitime does its own stage check.
      updateuitime();
      if (netctrl.gamestage >= GameStage.Sandbox)
      {
        if (netctrl.isserver || !netctrl.ismultiplayer)
        {
          string wrclasses = datactrl.gametypedata[univ.gametype].wreckageclasses;
          if (wrclasses.Length > 0)
          {
            // Tried for the local player only when the game type lists wreckage classes and the
            // squared speed is between 1600 and 1000000, that is 40 to 1000 units per second.
            if (plctrl.globalspeed2 > 1600f && plctrl.globalspeed2 < 1000000)//short range + speed
            {//1400m/s

              _tryspawnwreckage(refs.pl.head.position, plctrl.dockedidship, plctrl.dockedidvehicle, refs.pl.rb.linearVelocity, wrclasses);
            }
          }
          foreach (NETWORK_Control.MPPlayer val in netctrl.mpplayers)
          {
            if (val.inuse && val.transf != plctrl.transf)
            {
              if (val.dockedshipid > -1)
              {
                Vector3 v = val.transf.position - plctrl.transf.position;
                if (v.magnitude > 20000f)
                {
                  if (ships.ContainsKey(val.dockedshipid))
                  {
                    v = ships[val.dockedshipid].rb.linearVelocity;
                    float speed2 = v.sqrMagnitude;
                    if (speed2 > 1600f && speed2 < 1000000)//ultra long range + speed, 
                    {//1400m/s
                      _tryspawnwreckage(val.transf.position, val.dockedshipid, -1, val.transf.forward, wrclasses);
                    }
                  }
                }
              }
            }
          }
        }
      }
      if (netctrl.gamestage >= GameStage.Sandbox)
      {
        if (netctrl.isserver || !netctrl.ismultiplayer)
        {

          // The values are copied because destroyship removes entries from ships during the loop.
          List<SHIP_Control> tempshiplist1 = new List<SHIP_Control>(ships.Values);
          foreach (SHIP_Control thisship in tempshiplist1)
          {
            if (thisship.despawnable)
            {
              // 4E+08 is 20000 squared, and the factor 16 for ships without template components
              // makes the radius 80000. A despawnable ship stays while the local player or any
              // in-use player is inside that radius.
              float despawnrange2 = 4E+08f * (thisship.templatecomps.Length > 0 ? 1f : 16f);//admin ship
              bool outofrange = true;
              Vector3 v = plctrl.transf.position - thisship.transf.position;
              if (v.sqrMagnitude < despawnrange2)
              {
                outofrange = false;
              }
              else
              {
                foreach (NETWORK_Control.MPPlayer val in netctrl.mpplayers)
                {
                  if (val.inuse)
                  {
                    v = val.transf.position - thisship.transf.position;
                    if (v.sqrMagnitude < despawnrange2)
                    {
                      outofrange = false;
                      break;
                    }
                  }
                }
              }
              if (outofrange)
              {
                Debug.Log("Removed " + thisship.shipclass + ". dist:" + Vector3.Distance(plctrl.transf.position, thisship.transf.position));
                destroyship(thisship.shipid, false, true);
              }
            }
          }
        }
      }
      if (netctrl.gamestage >= GameStage.Sandbox)
      {
        if (netctrl.isserver && netctrl.cansend)
        {
          // Builds one flat int array for clients. For each ship it holds the shipid, then i*100 +
          // i2 for every positive systemstats[i, i2] with i from 1 to 8 and i2 from 0 to 99, then
          // -1 as a separator. Example: ship 12 with only systemstats[3, 5] above zero gives 12,
          // 305, -1.
          List<int> fsd = new List<int>();
          foreach (SHIP_Control ship in ships.Values)
          {
            fsd.Add(ship.shipid);
            for (int i = 1; i < 9; i++)
            {
              for (int i2 = 0; i2 < 100; i2++)
              {
                if (ship.systemstats[i, i2] > 0)
                {
                  fsd.Add((i * 100) + i2);
                }
              }

            }
            fsd.Add(-1);
          }
          netctrl.sendtoclients(new Msg_5_FixDesync()
          {
            values = fsd.ToArray()
          });
        }
      }
    }
    //4s

    if (counter4s > 0)
    {
      counter4s -= Time.deltaTime;
    }
    else
    {
      counter4s = 4f;
      // The timer grows by 4 s per tick in any stage and is reset outside Sandbox.
      autosavetimer += 4f;


      if (netctrl.gamestage >= GameStage.Sandbox)
      {
        // Setting p7 maps 0 to never (int.MaxValue) and 1 to 6 onto 60, 300, 600, 1200, 1800 and
        // 3600 seconds; any other value is used as seconds directly. Because the timer moves in 4
        // s steps, a 60 s interval saves at 64 s.
        int autosaveinterval = datactrl.appsettings.p7;
        if (autosaveinterval == 0)
        {
          autosaveinterval = int.MaxValue;
        }
        else if (autosaveinterval == 1)
        {
          autosaveinterval = 60;
        }
        else if (autosaveinterval == 2)
        {
          autosaveinterval = 300;
        }
        else if (autosaveinterval == 3)
        {
          autosaveinterval = 600;
        }
        else if (autosaveinterval == 4)
        {
          autosaveinterval = 1200;
        }
        else if (autosaveinterval == 5)
        {
          autosaveinterval = 1800;
        }
        else if (autosaveinterval == 6)
        {
          autosaveinterval = 3600;
        }
        if (autosavetimer > autosaveinterval)
        {
          // A multiplayer server or a single-player game saves; a multiplayer client never does.
          if (netctrl.isserver && netctrl.ismultiplayer || !netctrl.ismultiplayer)
          {
            autosavetimer = 0;

            savegame(true, false, false);
            univ.storedmissions = null;
            univ.storedplayers = null;
            univ.storedpolitics = null;
            univ.storedmoddata = null;
            Debug.Log("Autosaved");
          }
        }
      }
      else
      {
        autosavetimer = 0;
      }

    }

    //1s

    if (counter1s > 0)
    {
      counter1s -= Time.deltaTime;
    }
    else
    {
      counter1s = 1f;

      themecheck();//handled with 1s update, checks which song should play now
      discordcommand("checkstate");//handle discord information update.

      wave_onupdate();


      if (netctrl.gamestage >= GameStage.Sandbox)
      {
        if (netctrl.ismultiplayer && netctrl.isserver && netctrl.cansend)
        {
          // Every second, a multiplayer server sends clients the current sector's drone timer, the
          // wave difficulty, the safe-area flag and the cleared flag.
          Stored_Sector ss = univ.currentsectorref;

          Msg_41_Syncwaveinterval msg5 = new Msg_41_Syncwaveinterval()
          {
            time = ss.dronelefttime,
            wavedifficulty = univ.wavedifficulty,
            safearea = dronesafearea, sectorclear = ss.cleared
          };

          netctrl.sendtoclients(msg5, true);
        }
        foreach (SHIP_Control thisship in ships.Values)
        {
          thisship.moveifdisabled();//cannotmove if disabled
        }
        if (netctrl.isserver || !netctrl.ismultiplayer)
        {
          int markertoremove = -1;
          foreach (Active_Marker thismarker in markers.Values)
          {
            // Markers with a dist of 0 or less never trigger. dist is squared as a long (300
            // becomes 90000) and compared with the squared distance to the local player and to
            // each in-use player.
            if (thismarker.dist > 0)
            {
              long distancesqr = thismarker.dist * thismarker.dist;
              Vector3 v;
              v = plctrl.transf.position - thismarker.transf.position;

              if (v.sqrMagnitude < distancesqr)
              {
                markertoremove = thismarker.id;
              }
              else
              {
                foreach (NETWORK_Control.MPPlayer val in netctrl.mpplayers)
                {
                  if (val.inuse)
                  {
                    v = val.transf.position - thismarker.transf.position;
                    if (v.sqrMagnitude < distancesqr)
                    {
                      markertoremove = thismarker.id;
                      break;
                    }
                  }
                }
              }
              if (markertoremove > -1)
              {
                // action holds class^faction^name triples. The first ship spawns on the marker and
                // each later one at a random offset of up to 50 units in the X-Z plane. Inside a
                // planet's radius, the ships are turned toward that planet with the same 90-degree
                // X turn used for planet bases.
                string[] actions = thismarker.action.Split('^');
                if (actions.Length > 2)
                {
                  for (int i = 0; i < actions.Length; i += 3)
                  {
                    Vector2 circle;
                    if (i == 0)
                    {
                      circle = Vector2.zero;
                    }
                    else
                    {
                      circle = UnityEngine.Random.insideUnitCircle * 50f;
                    }
                    Vec3 v2 = new Vec3(0f, 0f, 0f);
                    foreach (PLANET_Control item in planets.Values)
                    {
                      if (item.checkinradious(thismarker.transf.position) > -1)
                      {
                        Vector3 forward = item.transf.position - thismarker.transf.position;
                        v2 = new Vec3((Quaternion.LookRotation(forward) * Quaternion.Euler(90f, 0f, 0f)).eulerAngles);
                        break;
                      }
                    }
                    spawnship(actions[i], int.Parse(actions[i + 1]), true, true, actions[i + 2], new Vec3(thismarker.transf.position) + new Vec3(circle.x, 0.0, circle.y), v2, univ.center3, true, false);
                  }
                }
                // After its spawns, the marker reports a "reach" mission event, is removed, and
                // the marker targeting list is refreshed. The break ends the enumeration after the
                // removal, so at most one marker triggers per second.
                checkmission("reach", 1, 1, thismarker.name, new Vec3(thismarker.transf.position));
                removemarker(markertoremove);
                canvctrl.targettingset("markers");
                break;
              }
            }
          }
        }
        if (netctrl.isserver)
        {
          shipsconsumepower();//temporary distanced from update

        }
        // Level-of-detail checks gather their report lines into text, which is logged once when
        // non-empty.
        string text = "";
        foreach (SHIP_Control thisship in ships.Values)
        {
          text += thisship.checklevelofdetail(refs.pl.transf.position);
        }
        foreach (IVehicle pdav in vehicles.Values)
        {
          text += pdav.checklevelofdetail(refs.pl.transf.position);
        }
        foreach (Transform item in itemchuncks)
        {
          // An item chunk stays active within 5000 units of the local player or of any in-use
          // player's head, and is only toggled when its state has to change.
          float chunkdist = Vector3.Distance(pltransf.position, item.position);
          foreach (NETWORK_Control.MPPlayer val in netctrl.mpplayers)
          {
            if (val.inuse)
            {
              chunkdist = Mathf.Min(chunkdist, Vector3.Distance(item.position, val.head.position));
            }
          }
          if (chunkdist > 5000f)
          {
            if (item.gameObject.activeSelf)
            {
              item.gameObject.SetActive(value: false);
              text = text + "  Culled " + item.name + "\n";
            }
          }
          else if (!item.gameObject.activeSelf)
          {
            item.gameObject.SetActive(value: true);
            text = text + "  Loaded " + item.name + "\n";
          }
        }
        //asteroid>field LOD

        for (int i = 0; i < asteroidlocationslod.Count; i++)
        {
          GameObject gameObject = asteroidlocationslod[i];
          float fielddist = Vector3.Distance(pltransf.position, gameObject.transform.position);
          // asteroidlocations[i] pairs with asteroidlocationslod[i]. lodstate 0 means the full
          // field is active, 1 means only the LOD object is, and 2 means neither. The full field
          // shows under 100000 units, the LOD object from 100000 to 500000, and both are hidden
          // beyond that. A distance of exactly 100000 or 500000 changes nothing, and only the
          // local player's position counts.
          int lodstate = ((!asteroidlocations[i].gameObject.activeSelf) ? (gameObject.activeSelf ? 1 : 2) : 0);

          if (fielddist < 100000f && lodstate != 0)
          {
            gameObject.SetActive(value: false);
            asteroidlocations[i].gameObject.SetActive(value: true);
            text = text + "  Asteroid field " + i.ToString() + " to LOD 0(no lod).\n";
          }
          else if (fielddist > 100000f && fielddist < 500000f && lodstate != 1)
          {
            gameObject.SetActive(value: true);
            asteroidlocations[i].gameObject.SetActive(value: false);
            text = text + "  Asteroid field " + i.ToString() + " to LOD 1.\n";
          }
          else if (fielddist > 500000f && lodstate != 2)
          {
            gameObject.SetActive(value: false);
            asteroidlocations[i].gameObject.SetActive(value: false);
            text = text + "  Asteroid field " + i.ToString() + " to LOD 2(culled).\n";
          }
        }
        if (text.Length > 0)
        {

          string tottext = text.Trim();
          Debug.Log(tottext);
        }
      }
    }

    if (Application.platform != RuntimePlatform.Android)
    {
      //discord
      discordonupdate();

      //steam
      Steam.Update();
    }


  }
}
