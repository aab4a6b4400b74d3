/*
 * Builds, restores and stores the sectors of a galaxy for the game controller. loadsector clears
 * the per-sector collections and regenerates the seeded sector map. It then spawns planets, stored
 * ships, the player ship, asteroids, markers, items and vehicles from the matching Stored_Sector.
 * savesector reverses this, packing asteroids and markers into delimited strings that loadsector
 * parses back. savegame and savegameforclient wrap savesector for a save file or a network
 * snapshot, and mfmjump and mfmjumpclient chain save, teardown and load to move between sectors.
 * Several steps reseed UnityEngine.Random so layouts repeat for the same universe seed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public partial class GAME_Control : MonoBehaviour
{
  /// <summary>
  /// The two id parameters name ships that are not loaded from the stored ship list. mfmjump passes
  /// -2 for both, and mfmjumpclient passes the ids it received. When frommfmjump is set, the items,
  /// ships and vehicles dictionaries are kept instead of recreated.
  /// </summary>
  public void loadsector(int destsector, int destgalaxy, bool frommfmjump, int playershipidalreadypresent, int playershipidalreadypresent2)
  {
    var gtd = datactrl.gametypedata[univ.gametype];

    pdactrl.setposingalaxy(destsector);
    long totaltime = 0;
    var centpos = getunivcoord();
    univ.currentsector = destsector;
    univ.currentgalaxy = destgalaxy;
    Stored_Sector currsect = null;
    for (int i = 0; i < univ.sectors.Length; i++)
    {
      if (univ.sectors[i].sectorid == destsector)
      {
        currsect = univ.sectors[i];
        break;
      }
    }
    if (currsect == null)
    {
      Debug.LogError("Null sector!!");
      return;
    }
    univ.currentsectorref = currsect;
    // Every per-sector lookup starts empty, so nothing from the previous sector stays registered
    // here.
    staticasteroids = new Dictionary<int, Active_StaticAsteroid>();
    asteroids = new Dictionary<int, Active_Asteroid>();
    asteroidlocations = new List<Transform>();
    asteroidlocationslod = new List<GameObject>();
    itemchuncks = new List<Transform>();
    planets = new Dictionary<int, PLANET_Control>();
    // Kept on a jump so that entries already registered stay; the ContainsKey check in the item
    // loop below relies on this to skip them.
    if (!frommfmjump)
    {
      items = new Dictionary<int, Active_Items>();
    }
    markers = new Dictionary<int, Active_Marker>();
    if (!frommfmjump) ships = new Dictionary<int, SHIP_Control>();
    if (!frommfmjump) vehicles = new Dictionary<int, IVehicle>();
    var mysw = System.Diagnostics.Stopwatch.StartNew();
    string ltime = "Loadtime(ms): ";
    generatesectormap(destsector, destgalaxy);
    pdactrl.drawsector(sectormap);
    mysw.Stop();
    ltime += "Map:" + mysw.ElapsedMilliseconds + " ";
    totaltime = totaltime + mysw.ElapsedMilliseconds;

    Vec3 playerspawnpos = new Vec3(0.5, 0.5, 0.5) * univ.sectorsize;
    // dist lies in [0, 0.99], so inner sectors give a larger se and a higher score index. For
    // example, dist 0.35 gives se 0.6, and with 11 scores that picks index 6.
    float se = Mathf.Clamp01(1f - galaxymap.sectors[univ.currentsector].dist - 0.05f);
    currsect.wavescore = Mathf.RoundToInt(gtd._sectorscores[Mathf.RoundToInt(se * (gtd._sectorscores.Length - 1))]);
    mysw = System.Diagnostics.Stopwatch.StartNew();
    // True only on the first load of this sector and only on the authoritative side (server or
    // single player). It gates planet bases here and station markers further down.
    bool isinfaction = (!currsect.loaded) && (netctrl.isserver || (!netctrl.ismultiplayer));
    var prefpn = new List<string>();
    var probab = new List<int>();
    var rareplanets = new List<string>();
    int probsum = 0;
    // Builds a cumulative table. Spawn chances 5, 3 and 2 give probab 5, 8, 10 and probsum 10, so
    // a roll of 6 falls under 8 and picks the second planet type.
    foreach (var dp in datactrl.planetdata.Values)
    {
      prefpn.Add(dp.identifier);
      probsum += dp.spawnchance;
      probab.Add(probsum);
    }
    // The seed mixes the universe seed hash, sector id and galaxy, so the same sector always draws
    // the same planet types.
    UnityEngine.Random.InitState(univ.seedhash % 10000001 + (1001 * currsect.sectorid) + 12234 + (univ.currentgalaxy * 3));
    // Types are drawn in a pass of their own before any spawnplanet call, so the roll sequence
    // depends only on the seed and the number of planet entries.
    foreach (var dd in sectormap)
    {
      if (dd.type == (int)SectEntType.planet)
      {
        int ra = UnityEngine.Random.Range(0, probsum);
        for(int i = 0; i < probab.Count; i++)
        {
          if (ra < probab[i])
          {
            rareplanets.Add(prefpn[i]);
            break;
          }
        }
      }
    }
    // rr walks rareplanets in the same order as the planet entries of sectormap, so the n-th
    // planet entry gets the n-th drawn type.
    int rr = 0;
    foreach (var dd in sectormap)
    {
      if (dd.type == (int)SectEntType.planet)
      {
        // Sector map positions are fractions of the sector, so they are scaled by sectorsize and
        // offset by the universe centre.
        spawnplanet(rareplanets[rr], centpos + dd.pos * univ.sectorsize, false, (isinfaction)?gtd.basesperplanet:0);
        rr++;
      }
    }
    mysw.Stop();
    ltime += "Planets:" + mysw.ElapsedMilliseconds + " ";
    totaltime = totaltime + mysw.ElapsedMilliseconds;
    mysw = System.Diagnostics.Stopwatch.StartNew();
    for (int i = 0; i < currsect.ships.Length; i++)
    {
      if (currsect.ships[i].id != playershipidalreadypresent && currsect.ships[i].id != playershipidalreadypresent2)
      {
        loadship(currsect.ships[i], true, true, true, currsect.ships[i].despawnable, univ.center3);
      }
    }
    // The flag is copied because it is cleared once the player ship is placed, while the starting
    // asteroids further down still need it.
    bool ifspawnplworm = currsect.spawnplayership;
    if (currsect.spawnplayership)
    {
      // Uses the first station entry only. The point is pushed by (500,500,500) and then 80 units
      // in a random horizontal direction, because the normalized unit-circle sample has length 1.
      if (gtd.spawnnearstation)
      {
        foreach (var dd in sectormap)
        {
          if (dd.type == (int)SectEntType.station)
          {
            playerspawnpos = dd.pos * univ.sectorsize + new Vec3(500, 500, 500) + centpos;
            var sppnc = UnityEngine.Random.insideUnitCircle;
            var sppad = sppnc.normalized * 80;
            playerspawnpos = playerspawnpos + new Vec3(sppad.x, 0, sppad.y);
            break;
          }
        }
      } else
      {
        // With no station rule, the spawn lies somewhere in the horizontal square of the sector,
        // plus the same 80-unit ring offset.
        playerspawnpos = new Vec3(UnityEngine.Random.Range(-0.5f, 0.5f), 0, UnityEngine.Random.Range(-0.5f, 0.5f)) * univ.sectorsize + new Vec3(500, 500, 500) + centpos;
        var sppnc = UnityEngine.Random.insideUnitCircle;
        var sppad = sppnc.normalized * 80;
        playerspawnpos = playerspawnpos + new Vec3(sppad.x, 0, sppad.y);
      }
      Transform targettransf = null;
      // Any planet rule overrides the spawn point. diwo2 picks whether the planet must have
      // oxygen, and dioo picks orbit distance: 1.3 times the radius (a diameter of 1000 gives 650)
      // instead of 5.
      if (gtd.spawnnearplanetwithouto2 || gtd.spawnnearplanetwitho2 || gtd.spawnnearplanetorbitwitho2 || gtd.spawnnearplanetorbitwithouto2)
      {
        bool diwo2 = gtd.spawnnearplanetwitho2 || gtd.spawnnearplanetorbitwitho2;
        bool dioo = gtd.spawnnearplanetorbitwitho2 || gtd.spawnnearplanetorbitwithouto2;
        bool spp = false;
        foreach (var pl in planets.Values)
        {
          if (pl.hasoxygen == diwo2)
          {
            var vv = pl.getspawnpoints(1, (dioo)? pl.settings.generateddiameter * 0.5f * 1.3f : 5);
            playerspawnpos = new Vec3(vv[0]);
            spp = true;
            targettransf = pl.transf;
            break;
          }
        }
        // If no planet matches the oxygen rule, the first planet of any kind is used. With no
        // planets at all, the earlier station or random point stays.
        if (!spp)
        {
          foreach(var pl in planets.Values)
          {
            var vv = pl.getspawnpoints(1, (dioo) ? pl.settings.generateddiameter * 0.5f * 1.3f : 5);
            playerspawnpos = new Vec3(vv[0]);
            targettransf = pl.transf;
            Debug.LogWarning("Could not find planet to spawn, trying other types.");
            break;
          }
        }

      }
      if (gtd.playership.Length > 0)
      {

        if (datactrl.designdata.ContainsKey(gtd.playership))
        {
          // spawnship returns the new ship id. pltransform stores it at index 6 and sets the first
          // three entries, which are read later as a local offset, to zero.
          int cccc = spawnship(gtd.playership, gtd.playershipfaction, false, false, "$shipname", playerspawnpos, new Vec3(), univ.center3, true, false);
          univ.pltransform = new int[] { 0, 0, 0, 0, 0, 0, cccc, -1 };
          if (targettransf != null)
          {
            // Rotates the ship so that its up axis points away from the planet centre.
            var tts = (ships[cccc].rb).transform;
            var st_dir = tts.position - targettransf.position;
            var spos = st_dir.normalized;
            tts.rotation = Quaternion.FromToRotation(tts.up, spos) * tts.rotation;
          }
        }
        else
        {
          Debug.LogWarning("Missing player ship design:" + gtd.playership);
        }
      }
      // Cleared so that later loads of this sector never spawn another player ship.
      currsect.spawnplayership = false;
    }
    mysw.Stop();
    ltime += "Ships:" + mysw.ElapsedMilliseconds + " ";
    totaltime = totaltime + mysw.ElapsedMilliseconds;
    mysw = System.Diagnostics.Stopwatch.StartNew();
    if (ifspawnplworm)
    {
      if (gtd.spawnasteroidsatstartmax > 0)
      {
        // The integer Random.Range excludes its maximum, so min 3 and max 6 give 3 to 5 asteroids.
        // Max forces at least one.
        int astcnt = Mathf.Max(1, UnityEngine.Random.Range(gtd.spawnasteroidsatstartmin, gtd.spawnasteroidsatstartmax));
        // The first three pltransform entries are scaled by 0.01 and taken in the ship's local
        // space. Right after the ship is spawned above they are zero, so pvec is the ship's own
        // position.
        Vector3 vvec = new Vector3(univ.pltransform[0], univ.pltransform[1], univ.pltransform[2
          ]) * 0.01f;
        Vector3 pvec = (ships.ContainsKey(univ.pltransform[6])) ? ships[univ.pltransform[6]].transf.TransformPoint(vvec) : vvec;
        for(int j = 0; j < astcnt; j++)
        {
          // Reseeded for each asteroid from its index and the sector, so the offsets repeat. For
          // example, j=2 in sector 3 gives seed 14798. The generator stays in this state for the
          // station class picks below.
          UnityEngine.Random.InitState(j * 49 + univ.currentsector * 4900);
          var rst = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(gtd.spawnasteroiddistancemin, gtd.spawnasteroiddistancemax);
          spawnasteroid(-1, new Vec3(pvec + rst), true, null, true);
        }
      }
    }
    // Entries are split on '|' and fields on ','. Each entry holds an id, x, y, z, a "1" full
    // flag, and then any number of change values. Strings shorter than 6 characters count as
    // empty. For example, "7,10,-20,30,1,4,5" spawns asteroid 7 at (10,-20,30) plus the centre,
    // full, with changes [4,5].
    var newastsplit = (currsect.newasteroids == null || currsect.newasteroids.Length < 6)?new string[0]:currsect.newasteroids.Split('|');
    foreach (var dd in newastsplit)
    {
      var acc = dd.Split(',');
      if(acc.Length < 5)
      {
        Debug.LogWarning("Invalid asteroid data:" + dd);
        continue;
      }
      var ckt = new int[acc.Length - 5];
      for(int i = 5; i < acc.Length; i++)
      {
        ckt[i - 5] = int.Parse(acc[i]);
      }
      spawnasteroid(int.Parse(acc[0]), new Vec3(double.Parse(acc[1]), double.Parse(acc[2]), double.Parse(acc[3])) + centpos, acc[4] == "1", ckt, false);
    }
    mysw.Stop();
    ltime += "Aste:" + mysw.ElapsedMilliseconds + " ";
    totaltime = totaltime + mysw.ElapsedMilliseconds;
    Vec3 centerasvec = getunivcoord();
    // Each marker takes 11 ';'-separated fields in the order savesector writes them. The trailing
    // ';' adds one empty piece, which the i + 10 bound ignores, so one marker splits into 12
    // pieces and runs the loop once.
    if (currsect.markers.Length > 5)
    {
      string[] cac = currsect.markers.Split(';');
      for(int i = 0; i + 10 < cac.Length; i += 11)
      {
        spawnmarker(int.Parse(cac[i]), centerasvec + new Vec3(long.Parse(cac[i + 1]), long.Parse(cac[i + 2]), long.Parse(cac[i + 3])), cac[i + 4], 
          cac[i + 5], cac[i + 6], int.Parse(cac[i + 7]), int.Parse(cac[i + 8]), cac[i+9], cac[i + 10] == "1", false);
      }
    }
    // Station beacons are created once, by the authoritative side. The number is
    // sectoridtoprint*10 plus the station ordinal, so the third station of print id 4 gets 42. The
    // action string is a random class from the comma list, then "^2^" and the name.
    if (!currsect.loaded) {
      if(netctrl.isserver || !netctrl.ismultiplayer)
      {
        string[] ccacc = gtd.stationclasses.Split(',');
        int ccl = 0;
        foreach (var dd in sectormap)
        {
          if (dd.type == (int)SectEntType.station)
          {
            var pos = dd.pos * univ.sectorsize + new Vec3(500, 500, 500) + centpos;
            spawnmarker(-1, pos, "Cyblu Station " + (currsect.sectoridtoprint * 10 + ccl), "b_beaconstation", ccacc[UnityEngine.Random.Range(0, ccacc.Length)] + "^2^Cyblu Station " + (currsect.sectoridtoprint * 10 + ccl), 30000, -1, "", false, false);
            ccl++;
          }
        }
      }
    }
    mysw = System.Diagnostics.Stopwatch.StartNew();
    // Items already present (kept through a jump) are skipped. Parented items store a local
    // position, and all others are stored relative to the sector centre, which is added back here.
    for (int i = 0; i < currsect.items.Length; i++)
    {
      var ict = currsect.items[i];
      if (!items.ContainsKey(ict.id))
        spawnitem(ict.id, new Item() { type = ict.p1, size = ict.p2, other = ict.p3, param = ict.p4, time = ict.p5 }, ict.parent > -1 ? ict.pos3 : ict.pos3 + centerasvec, ict.isore, ict.parent);
    }
    mysw.Stop();
    ltime += "Items:" + mysw.ElapsedMilliseconds + " ";
    totaltime = totaltime + mysw.ElapsedMilliseconds;
    mysw = System.Diagnostics.Stopwatch.StartNew();
    for (int i = 0; i < currsect.vehicles.Length; i++)
    {
      loadvehicle(currsect.vehicles[i].id, currsect.vehicles[i], false);
    }
    mysw.Stop();
    ltime += "Vehi:" + mysw.ElapsedMilliseconds + " ";
    totaltime = totaltime + mysw.ElapsedMilliseconds;
    // The hash flag in the log compares univ.check against seedhash % 2543 + 7.
    Debug.Log("Load sector " + galaxymap.sectors[destsector].printindex + " (id:" + destsector + ") " + ltime + " Total:" + totaltime + " hash:" + (univ.check == ((univ.seedhash % 2543) + 7)).ToString());
    orientgloballight();
    // Once loaded is set, later loads of this sector skip planet bases and station markers, and
    // the spawn rolls that feed them.
    currsect.loaded = true;
    pdactrl.drawgalaxy(galaxymap);
    canvctrl.targettingset("other");
    canvctrl.targettingset("markers");
    orientgloballight();
    grandparentcontrol();
    pdactrl.setposinsector();
    // A new list is built from the stored array, so changes to waveships during play do not write
    // into the stored sector.
    if (currsect.waveships == null)
        waveships = new List<int>();
    else
        waveships = new List<int>(currsect.waveships);
  }

  /// <summary>
  /// Writes the live objects back into the current Stored_Sector. Because &amp;&amp; binds tighter
  /// than ||, a ship or vehicle is skipped only when it matches one of the two ids and exceptid is
  /// not -1. Passing -1 as exceptid saves everything. formp is passed through to saveship.
  /// </summary>
  public void savesector(int exceptid, int exceptid2, bool formp)
  {
    Stored_Sector currsect = null;
    for(int i = 0; i < univ.sectors.Length; i++)
    {
      if(univ.sectors[i].sectorid == univ.currentsector)
      {
        currsect = univ.sectors[i];
        break;
      }
    }
    if (currsect == null) { Debug.LogWarning("Unable to save sector!!!"); return; }
    Vec3 centerasvec = getunivcoord();
    List<string> nasts = new List<string>();
    foreach(var dd in asteroids.Values)
    {
      // Asteroids whose object or transform is gone are logged and left out of the saved string.
      if(dd.obj == null || dd.transf == null)
      {
        Debug.Log("Could not save asteroid, null obj/transf: " + dd.id + " " + dd.resname);
        continue;
      }
      List<long> acttyp = new List<long>();
      acttyp.Add(dd.id);
      // Positions are stored relative to the universe centre as integer components, in the order
      // loadsector reads back: id, x, y, z, full flag, then changes.
      var cstpos = new Vec3(dd.transf.position) - centerasvec;
      cstpos = cstpos.GetOptimized();
      Vector3Int excinh = cstpos.getVector3Int();
      acttyp.Add(excinh.x);
      acttyp.Add(excinh.y);
      acttyp.Add(excinh.z);
      acttyp.Add((dd.preferinitwithfull) ? 1 : 0);
      if(dd.changes != null)
      {
        for(int i = 0; i < dd.changes.Count; i++)
        {
          acttyp.Add(dd.changes[i]);
        }
      }
      nasts.Add(String.Join(",", acttyp));
    }
    var nits = new List<Stored_Item>();
    foreach (var dd in items.Values)
    {
      if (dd.obj == null || dd.obj.transform == null)
      {
        Debug.Log("Could not save item, null obj/transf: " + dd.id + " " + dd.p1 + " " + dd.p2 + " " + dd.p3 + " " + dd.isore);
        continue;
      }
      var tpnp = dd.obj.transform.position;
      // Same rule as loading: a parented item keeps its local position, and any other item keeps
      // its position minus the centre.
      nits.Add(new Stored_Item() { id = dd.id, isore = dd.isore, p1 = dd.p1, p2 = dd.p2, p3 = dd.p3, p4 = dd.p4, p5 = dd.p5, pos3 = ((dd.parent > -1)? new Vec3(dd.obj.transform.localPosition) : new Vec3(dd.obj.transform.position) - centerasvec).GetOptimized(), parent = dd.parent });
    }
    var nsrs = new List<Data_Shipclass>();
    foreach (var dd in ships.Values)
    {
      if(dd.shipid != exceptid && dd.shipid != exceptid2 || (exceptid == -1))
        nsrs.Add(dd.saveship(false, formp));
    }
    var nhcs = new List<Data_Vehicle>();
    foreach (var dd in vehicles.Values)
    {
      if(dd.dockedid != exceptid && dd.dockedid != exceptid2 || (exceptid == -1))
        nhcs.Add(dd.savevehicle());
    }
    // The marker string is rebuilt from scratch. Each marker writes 11 fields, each followed by
    // ';', with coordinates converted to whole numbers and alwaysshow written as 1 or 0.
    currsect.markers = "";
    foreach (var dd in markers.Values)
    {
      if (dd.transf == null)
      {
        Debug.Log("Could not save marker, null transf: " + dd.id + " " + dd.name);
        continue;
      }
      var cstpos = new Vec3(dd.transf.position) - centerasvec;
      currsect.markers += dd.id + ";" + Convert.ToInt64(cstpos.x) + ";" + Convert.ToInt64(cstpos.y) + ";" + Convert.ToInt64(cstpos.z) + ";" + dd.name + 
        ";" + dd.image + ";" + dd.action + ";" + dd.dist + ";" + dd.followid + ";" + dd.followname + ";" + ((dd.alwaysshow)?1:0) + ";";
    }
    // The collected lists replace the stored arrays outright, so objects not collected above are
    // gone from the sector.
    currsect.newasteroids = string.Join("|", nasts);
    currsect.items = nits.ToArray();
    currsect.ships = nsrs.ToArray();
    currsect.vehicles = nhcs.ToArray();
  }

  /// <summary>
  /// Saves the sector with no exclusions, then stamps the version and the current DateTime ticks.
  /// It flattens the politics matrix, collects missions, adds host player data unless forclient is
  /// set, and writes JSON to savename + ".asv" only when savefile is set.
  /// </summary>
  public void savegame(bool savefile, bool irrelevant, bool forclient)
  {
    StartCoroutine(animsave());
    savesector(-1, -1, forclient);
    univ.saveversion = version;
    univ.timestamp = DateTime.Now.Ticks;
    univ.storedpolitics = "";

    // Only the upper triangle is written, because loading mirrors each pair. Three factions give
    // "0,1,a|0,2,b|1,2,c" once the trailing '|' is cut.
    int sz = univ.politics.GetLength(0);
    for (int i = 0; i < sz; i++)
    {
      for (int j = i + 1; j < sz; j++)
      {
        univ.storedpolitics += i + "," + j + "," + univ.politics[i, j] + "|";
      }
    }
    univ.storedpolitics = univ.storedpolitics.Substring(0, univ.storedpolitics.Length - 1);
    univ.storedmoddata = datactrl.moddataformp;
    var mstl = new List<MissionStore>();
    foreach(var dd in missions.Values)
    {
      mstl.Add(serializemission(dd));
    }
    univ.storedmissions = mstl.ToArray();
    if (!forclient)
    {
      saveplayerhostdata();
      univ.storedplayers = players1.ToArray();
    }
    if (savefile)
      datactrl.writesavefile(univ.savename + ".asv", JsonUtility.ToJson(univ));
  }

  /// <summary>
  /// Builds a reduced Universe for clients. It copies the shared settings, holds no players, and
  /// keeps only the current sector in a one-element array. When mfm is false, both exclusion ids
  /// become -1.
  /// </summary>
  public Universe savegameforclient(bool mfm, int exceptid, int exceptid2)
  {
    if (!mfm)
    {
      exceptid = -1;
      exceptid2 = -1;
    }
    savesector(exceptid, exceptid2, true);
    savegame(false, false, true);
    Universe nvu = new Universe()
    {
      center3 = univ.center3,
      currentgalaxy = univ.currentgalaxy,
      currentsector = univ.currentsector,
      factionnames = univ.factionnames,
      storedmissions = univ.storedmissions,
      storedmoddata = univ.storedmoddata,
      gametype = univ.gametype,
      sectorsize = univ.sectorsize,
      planetsize = univ.planetsize,
      playtime = univ.playtime,
      loseshipinvondeath = univ.loseshipinvondeath,
      canbuildoutside = univ.canbuildoutside,
      clientcreative = univ.clientcreative,
      seed = univ.seed,
      seedhash = univ.seedhash,
      storedplayers = new Player[0],
      storedpolitics = univ.storedpolitics
    };
    nvu.sectors = new Stored_Sector[1];
    for (int i = 0; i < univ.sectors.Length; i++)
    {
      if (univ.sectors[i].sectorid == univ.currentsector)
      {
        nvu.sectors[0] = univ.sectors[i];
      }
    }
    // If the current sector is not in univ.sectors, the client universe is still returned with a
    // null sector entry.
    if (nvu.sectors[0] == null)
    {
      Debug.LogWarning("Could not find current sector to send to client.");
    }
    return nvu;
  }

  /// <summary>
  /// Lays sectors on an 18x18 grid clipped to a disc. A cell is kept when its squared distance from
  /// 9.0 is under 81 × 0.82 = 66.42: (9,9) is kept, (0,9) at 81 is not. Kept cells are numbered row
  /// by row, and that number is also their position in sectlist.
  /// </summary>
  private void generategalaxymap(int destgalaxy, int seedhash)
  {
    UnityEngine.Random.InitState(seedhash / 10000 + (destgalaxy + 1) * 11);
    int maxsize = 18;
    int circlesize = (maxsize * maxsize) / 4;
    float circlemiddle = maxsize / 2.0f;
    int[,] arr = new int[maxsize, maxsize];
    int index = 0;
    for (int i = 0; i < maxsize; i++)
    {
      for (int j = 0; j < maxsize; j++)
      {
        if ((i - circlemiddle) * (i - circlemiddle) + (j - circlemiddle) * (j - circlemiddle) < circlesize * 0.82f)
        {
          arr[i, j] = index;
          index++;
        }
        else
          arr[i, j] = -1;
      }
    }
    var sectlist = new List<SectorPosition>();
    for (int i = 0; i < maxsize; i++)
    {
      for (int j = 0; j < maxsize; j++)
      {
        if (arr[i, j] >= 0)
        {
          // Neighbours are ordered j-1, i+1, j+1, i-1, with -1 for a cell outside the disc or the
          // grid.
          var neis = new int[] { -1, -1, -1, -1 };
          if (j > 0 && arr[i, j - 1] >= 0) neis[0] = arr[i, j - 1];
          if (i < maxsize - 1 && arr[i + 1, j] >= 0) neis[1] = arr[i + 1, j];
          if (j < maxsize - 1 && arr[i, j + 1] >= 0) neis[2] = arr[i, j + 1];
          if (i > 0 && arr[i - 1, j] >= 0) neis[3] = arr[i - 1, j];
          // Distance is normalised by the radius 9, then scaled by 1.1 and capped at 0.99. Cell
          // (9,3) gives sqrt(36/81) ≈ 0.667 and then ≈ 0.733.
          float dist = Mathf.Sqrt((i - circlemiddle) * (i - circlemiddle) * 1.0f / circlesize + (j - circlemiddle) * (j - circlemiddle) * 1.0f / circlesize);
          dist = Mathf.Min(0.99f, dist * 1.1f);
          // x and y get up to ±0.3 cell of jitter before division by 18. Only cell (9,9) is marked
          // as the centre.
          sectlist.Add(new SectorPosition() { px = (i + UnityEngine.Random.Range(0f, 0.6f) - 0.3f) / maxsize, py = (j + UnityEngine.Random.Range(0f, 0.6f) - 0.3f) / maxsize, dist = dist, pz = UnityEngine.Random.Range(-1f, 1f), index = sectlist.Count, neighbors = neis, iscenter = (i == maxsize / 2) && (j == maxsize / 2) });
        }
      }
    }
    // Define print order
    var sectors = new List<int>();
    // Picking and removing random entries from the list 0..index-1 gives each sector a distinct
    // print index, which is a random permutation.
    for(int i = 0; i < index; i++)
    {
      sectors.Add(i);
    }
    for (int i = 0; i < sectlist.Count; i++)
    {
      int pickelem = UnityEngine.Random.Range(0, sectors.Count);
      sectlist[i].printindex = sectors[pickelem];
      sectors.RemoveAt(pickelem);
    }
    galaxymap = new GalaxyMap() { sectors = sectlist.ToArray() };
  }

    /// <summary>
    /// Reseeded from the seed hash, sector and galaxy so the same sector always gets the same
    /// layout. The centre entry comes first at the origin, then planets, belts and stations.
    /// </summary>
    private void generatesectormap(int sectorid, int galaxyid)
  {
    sectormap = new List<SectorEntity>();
    UnityEngine.Random.InitState(univ.seedhash/10 + (sectorid + 1) + ((galaxyid + 1) * 1000));
    /*
     * cent
     * aster
     * stations
     * planets
     */
    int[] counts = new int[5];
    var gtd = datactrl.gametypedata[univ.gametype];
    counts[(int)SectEntType.asteroidbelt] = 0;
    // The integer Random.Range excludes its maximum, so +1 makes stationcountmax and
    // planetcountmax reachable.
    counts[(int)SectEntType.station] = UnityEngine.Random.Range(gtd.stationcountmin, gtd.stationcountmax+1);
    counts[(int)SectEntType.planet] = UnityEngine.Random.Range(gtd.planetcountmin, gtd.planetcountmax + 1);
    counts[(int)SectEntType.unknown] = 0;
    sectormap.Add(new SectorEntity() { type = (int)SectEntType.center, pos = new Vec3() } );
    // At least 10 slots, and always two more than planets plus belts, so the jj counter stays
    // inside the array for every planet.
    int totalsum = Mathf.Max(10, counts[(int)SectEntType.planet] + counts[(int)SectEntType.asteroidbelt] + 2);
    int[] random = new int[totalsum];
    int jj = 0;
    for(int i = 0; i < random.Length; i++)
    {
      random[i] = i+1;
    }
    // 100 swaps, each pairing slot i % length with a random slot, shuffle the values 1..totalsum
    // used as radius factors.
    for(int i = 0; i < 100; i++)
    {
      int aa = i % random.Length;
      int bb = UnityEngine.Random.Range(0, random.Length);
      int temp = random[aa];
      random[aa] = random[bb];
      random[bb] = temp;
    }
    var planetsasa = new List<Vec3>();
    for (int i = 0; i < counts[(int)SectEntType.planet]; i++)
    {
      // The orbit radius is 0.5·(0.4 + 0.7·r/length). With length 10 and r 5, that gives 0.375.
      // Planets are placed in the horizontal plane.
      var rc = UnityEngine.Random.insideUnitCircle.normalized * 0.5f * (0.4f + (0.7f * random[jj]/random.Length));
      jj++;
      // The integer Random.Range(-1, 1) returns only -1 or 0, so each jitter component is -0.03 or
      // 0.
      var rs = new Vec3(UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1, 1)) * 0.03f;
      var rsf = (new Vec3(rc.x, 0, rc.y) + rs).GetOptimized();
      sectormap.Add(new SectorEntity() { type = (int)SectEntType.planet, pos = rsf });
      planetsasa.Add(rsf);
    }
    for (int i = 0; i < counts[(int)SectEntType.asteroidbelt]; i++)
    {
      var rc = UnityEngine.Random.insideUnitCircle.normalized * 0.5f * (0.2f + (0.8f * random[jj] / random.Length));
      jj++;
      var rs = new Vec3(UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1, 1)) * 0.03f;
      var rsf = (new Vec3(rc.x, 0, rc.y) + rs).GetOptimized();
      sectormap.Add(new SectorEntity() { type = (int)SectEntType.asteroidbelt, pos = rsf });
    }
    for (int i = 0; i < counts[(int)SectEntType.station]; i++)
    {
      Vec3 locaplanet;
      // With no planets, the sign of x follows i % 4 > 1 and the sign of z follows i being even.
      // So i=0..3 land in quadrants (-,+), (-,-), (+,+), (+,-).
      if (counts[(int)SectEntType.planet] <= 0)
      {
        locaplanet = new Vec3(UnityEngine.Random.Range(0.2f, 0.9f) * ((i % 4 > 1) ? 1 : -1), 0.0f, UnityEngine.Random.Range(0.2f, 0.9f) * ((i % 2 == 0) ? 1 : -1));
      } else
        locaplanet = planetsasa[i % planetsasa.Count];
      // The offset ring radius is 1/(totalsum·1.4), about 0.071 for totalsum 10, and the station
      // sits 0.005 below its anchor.
      var rc = UnityEngine.Random.insideUnitCircle.normalized / (totalsum *1.4f);
      var rsf = (locaplanet + new Vec3(rc.x, -0.005f, rc.y)).GetOptimized();
      sectormap.Add(new SectorEntity() { type = (int)SectEntType.station, pos = rsf });
    }
  }

  /// <summary>
  /// Moves the host to another sector. It stores the current sector without the jumping ship and
  /// its dock ship, calls destroyall with the same ids, and generates the target sector if it is
  /// not stored yet. It then loads the target and sends clients a snapshot.
  /// </summary>
  public void mfmjump(int shipid, int sectorid, int galaxyid)
  {
    if(datactrl.gametypedata[univ.gametype].preventmfmjumps)
    {
      return;
    }
    // -10 matches no ship id, so only shipid is excluded when the ship is unknown.
    int stayaside = -10;

    if(ships.ContainsKey(shipid))
    {
      var shipc = ships[shipid];
      StartCoroutine(_addmfmeffect(shipc.transf));
      stayaside = shipc.dockship;
    }
    savesector(shipid, stayaside, false);
    destroyall(true, shipid, stayaside);

    univ.currentsector = sectorid;
    bool issectorstored = false;
    for (int i = 0; i < univ.sectors.Length; i++)
    {
      if (univ.sectors[i].sectorid == sectorid)
      {
        issectorstored = true;
        break;
      }
    }
    //Generate sector first!
    if (!issectorstored)
    {
      generatesector(sectorid, galaxyid);
      Debug.Log("Generating Sector " + galaxymap.sectors[sectorid].printindex + " (id:" + sectorid + ").");
    }
    loadsector(sectorid, galaxyid, true, -2, -2); //Pass invalid shipid , so during mfmjump there can't appear anything that would have the same id
    if (netctrl.cansend)
    {
      Msg_29_UnivDownload m1 = new Msg_29_UnivDownload() { univ2 = savegameforclient(true, shipid, stayaside), shipid = shipid, shipid2 = stayaside, shippos = new Vec3() };
      var m6 = m1;
      netctrl.sendtoclients(m6);
    }
    // The system and score counters are raised by one and saved on each completed jump.
    datactrl.playerscores.Ssystems++;
    datactrl.playerscores.Sscore++;
    datactrl.savesettings(false, false, true);
    pdactrl.setposinsector();
    
    canvctrl.targettingset("ship");
    canvctrl.targettingset("other");
    canvctrl.targettingset("markers");
    checkmission("mfmj", univ.currentsector, 0, "", default);
  }

  /// <summary>
  /// Applies a host jump snapshot. It calls destroyall with the received ids, replaces univ,
  /// rebuilds the politics matrix from the stored string, and then loads the sector, keeping both
  /// received ships.
  /// </summary>
  public void mfmjumpclient(Msg_29_UnivDownload msg)
  {
    destroyall(true, msg.shipid, msg.shipid2);
    univ = msg.univ2;
    bool reassignship = false;
    string[] spit = univ.storedpolitics.Split('|');
    int maxsize = 5;
    univ.politics = new int[maxsize + 1, maxsize + 1];
    for (int i = 0; i < spit.Length; i++)
    {
      string[] dspl = spit[i].Split(',');
      int s1, s2, s3;
      if (dspl.Length < 3 || !int.TryParse(dspl[0], out s1) || !int.TryParse(dspl[1], out s2) || !int.TryParse(dspl[2], out s3))
      {
        Debug.LogWarning("Invalid politics data:" + spit[i]);
        continue;
      }
      // Indices must pass the pair-count bound, which caps how large maxsize can grow.
      if (s1 < 0 || s2 < 0 || !ispoliticsindexinrange(s1, spit.Length) || !ispoliticsindexinrange(s2, spit.Length))
      {
        Debug.LogWarning("Invalid politics data:" + spit[i]);
        continue;
      }
      // When an index exceeds the matrix, maxsize doubles and i = -1 restarts parsing into a
      // fresh, larger matrix. An entry "7,2,50" moves from 6x6 to 11x11.
      if (s1 > maxsize || s2 > maxsize)
      {
        maxsize *= 2;
        i = -1;
        univ.politics = new int[maxsize + 1, maxsize + 1];
      }
      else
      {
        univ.politics[s1, s2] = s3;
        univ.politics[s2, s1] = s3;
      }
    }
    // Every faction's relation with itself is set to 1000.
    for (int i = 0; i <= maxsize; i++)
    {
      univ.politics[i, i] = 1000;
    }
    loadsector(univ.currentsector, univ.currentgalaxy, true, msg.shipid, msg.shipid2);
    if (ships.ContainsKey(msg.shipid))
    {
      StartCoroutine(_addmfmeffect(ships[msg.shipid].transf));
    }
    orientgloballight();
    // The player is parented to the jumping ship before any reposition.
    pltransf.parent = ships[msg.shipid].transf;
    reassignship = false;
    // The player is moved to the ship's spawn point when docked on neither received ship, or when
    // the docked vehicle is not docked on the jumping ship. If shipid2 is negative, only shipid
    // counts.
    if (plctrl.dockedidship != msg.shipid)
    {
      if (msg.shipid2 < 0)
        reassignship = true;
      else if (msg.shipid2 >= 0)
      {
        if (plctrl.dockedidship != msg.shipid2)
          reassignship = true;
      }
    }
    if (plctrl.dockedidvehicle > -1)
    {
      if (vehicles[plctrl.dockedidvehicle].dockedid != msg.shipid)
        reassignship = true;
    }
    if (reassignship)
    {
      pltransf.position = ships[msg.shipid].getplspawnpos().getVector3();
    }
    pdactrl.updatemission(false);
    pdactrl.setposinsector();
    datactrl.playerscores.Ssystems++;
    datactrl.playerscores.Sscore++;
    datactrl.savesettings(false, false, true);
    canvctrl.targettingset("ship");
    canvctrl.targettingset("other");
    canvctrl.targettingset("markers");
    checkmission("mfmj", univ.currentsector, 0, "", default);
  }

  // A complete pair listing for n factions has n*(n-1)/2 entries, so every index i satisfies i*(i+1)/2 <= entry count.
  private static bool ispoliticsindexinrange(int index, int entrycount)
  {
    // Six factions give 15 pairs: index 5 passes (15 ≤ 15), and index 6 fails (21 > 15).
    return (long)index * (index + 1L) / 2 <= entrycount;
  }

  /// <summary>
  /// Attaches the jump effect to the ship. For up to 5 seconds it plays the jump sound each frame
  /// and slides the effect's second child back along local z at 2 units per second, then destroys
  /// the effect.
  /// </summary>
  IEnumerator _addmfmeffect(Transform transf)
  {
    if (transf == null)
      yield break;
    float ttime = 5;
    var mfmeffect = Instantiate(refs.prefab.mfmefectprefab);
    mfmeffect.transform.parent = transf;
    mfmeffect.transform.localPosition = new Vector3();
    mfmeffect.transform.localRotation = Quaternion.identity;
    var mfmsphere = mfmeffect.transform.GetChild(1);
    var wait = new WaitForEndOfFrame();
    if (mfmsphere == null)
      yield break;
    while (ttime > 0)
    {
      ttime -= Time.deltaTime;
      audiomanager("mfm", true);
      mfmsphere.localPosition -= new Vector3(0, 0, Time.deltaTime * 2);
      yield return wait;
      // If the game stage drops below Sandbox, the coroutine stops at once and skips the Destroy
      // below.
      if (netctrl.gamestage < GameStage.Sandbox)
        yield break;
    }
    Destroy(mfmeffect);
  }
}
