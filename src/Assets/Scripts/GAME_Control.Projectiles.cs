/*
 * Runs projectiles, dropped items and map markers for the game controller. spawnprojectile creates
 * a Projectile record keyed by id in the shared projectiles dictionary, along with its GameObject.
 * proj_fixedupdate then steers, ray-tests and moves every projectile on each fixed tick. A ray hit
 * goes through _proj_drawray and detectedcollision, which turns the hit object's name into a hit
 * type and target id. It then reaches projectilehit, which applies damage, effects and reputation
 * loss. For projectile spawns, item spawns and item removal, a client call with request set only
 * sends a message and returns, while the server both broadcasts and acts locally.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.PostProcessing;
using System;

public partial class GAME_Control : MonoBehaviour
{
    /// <summary>
    /// Advances every live projectile by one fixed step, treated as 0.02 seconds. The steps are
    /// homing, a ray test along the coming step, the planet check, the move and the lifetime
    /// countdown.
    /// </summary>
    void proj_fixedupdate()
    {
        // Holds at most one key to delete after the loop. The dictionary cannot be changed while
        // foreach enumerates it, so removal waits until the loop ends.
        int remindex = -1;
        // If several projectiles are flagged in the same tick, only the last one seen is removed.
        // The others keep toremove set and are skipped and removed on later ticks.
        foreach (int projindex in projectiles.Keys)
        {
            // A flagged projectile's GameObject has already been destroyed by a hit or by expiry,
            // so it is not moved again.
            if (projectiles[projindex].toremove)
            {
                remindex = projindex;
                continue;
            }
            // Without a target, the projectile flies straight on its stored velocity.
            Transform currtransf = projectiles[projindex].transf;
            // Homing only happens when spawnprojectile found a target for a folowtarget projectile
            // type.
            if (projectiles[projindex].target != null)
            {
                // lookdir is the unit vector from the projectile toward the target's current
                // position.
                Vector3 lookdir = (projectiles[projindex].target.position - currtransf.position).normalized;

                // Normal missiles
                currtransf.rotation = Quaternion.RotateTowards(currtransf.rotation, Quaternion.LookRotation(lookdir), 23.99f * 0.1f);
                // The projectile turns at most 2.399 degrees per tick (23.99 times 0.1). Its
                // velocity is only bent once its nose is within about 26 degrees of the target,
                // which is where the dot product exceeds 0.9.
                if (Vector3.Dot(currtransf.forward, lookdir) > 0.9f)
                {
                    // Child 0 is the particle object that spawnprojectile attaches. It is shown
                    // only while the projectile is aligned and thrusting.
                    if (!projectiles[projindex].particles)
                    {
                        currtransf.GetChild(0).gameObject.SetActive(true);
                        projectiles[projindex].particles = true;
                    }
                    // veltonormalv rebuilds the current velocity vector from the stored unit
                    // direction and scalar speed.
                    Vector3 veltonormalv = projectiles[projindex].staticdirection * projectiles[projindex].staticspeed;
                    // shipnormal is the change needed to reach full speed straight at the target,
                    // that is, the desired velocity minus the current one.
                    Vector3 shipnormal = -veltonormalv + lookdir * projectiles[projindex].basespeed;
                    // The change is clamped to basespeed in length. For example, with velocity
                    // (0,0,10), basespeed 10 and lookdir (1,0,0), the change is (10,0,-10) with
                    // length 14.14. It is clamped to 10, so the new velocity is (7.07,0,2.93) at
                    // speed 7.65.
                    projectiles[projindex].staticdirection = veltonormalv + shipnormal.normalized * Mathf.Min(shipnormal.magnitude, projectiles[projindex].basespeed);
                    // Speed and direction are stored apart again, because the move step and the
                    // ray length read them separately.
                    projectiles[projindex].staticspeed = projectiles[projindex].staticdirection.magnitude;
                    projectiles[projindex].staticdirection = projectiles[projindex].staticdirection.normalized;
                }
                else if (projectiles[projindex].particles)
                {
                    // If the projectile drifts outside the alignment cone, the particle child is
                    // hidden and the velocity is left unchanged.
                    currtransf.GetChild(0).gameObject.SetActive(false);
                    projectiles[projindex].particles = false;
                }
            }
            // The ray test runs before the move, so it covers exactly the segment the projectile
            // is about to travel. Four is the starting number of attempts passed down to
            // detectedcollision.
            _proj_drawray(projectiles[projindex], 4);

            // Check if planet hit and expired
            if (projectiles[projindex].planetscript != null && projectiles[projindex].planetscript.checkinradious(currtransf.position) == 0)
            {
                // A result of 0 from the planet's checkinradious drives ttl negative, so the
                // countdown below destroys the projectile in this same tick.
                projectiles[projindex].ttl = -1;
            }

            // Move
            projectiles[projindex].transf.position += projectiles[projindex].staticdirection * projectiles[projindex].staticspeed * 0.02f;

            // Count down
            projectiles[projindex].ttl -= 0.02f;
            // The ttl check comes after the move, so a projectile gets its final step before it is
            // destroyed.
            projectiles[projindex].firsttime = false;
            // ttl starts at range / speed. For example, range 500 and speed 100 give 5 seconds,
            // which is 250 ticks.
            if (projectiles[projindex].ttl < 0)
            {
                Destroy(projectiles[projindex].transf.gameObject);
                projectiles[projindex].toremove = true;
                remindex = projindex;
            }
        }
        // A key of -1 means nothing was flagged this tick. Projectile ids start above zero because
        // globalprojindex is incremented before use.
        if (remindex > -1)
        {
            // This deletes the single chosen key. Entries already flagged keep their GameObject
            // destroyed but stay in the dictionary until a later tick reaches this point.
            projectiles.Remove(remindex);
        }
    }
    /// <summary>
    /// Casts a ray over this tick's travel distance (staticspeed times 0.02) using the projectile's
    /// layermask, and decides who resolves the hit.
    /// </summary>
    void _proj_drawray(Projectile proj, int attempt)
    {
        // Projectiles spawned against a player are resolved on every machine. Any hit ends the
        // projectile, but damage is applied only when the collider is the local player's own
        // object.
        if (proj.targetplayeridonly > -1) // on player spawn
        {
            // projhit is a shared RaycastHit field that this method and detectedcollision both
            // read.
            if (Physics.Raycast(proj.transf.position, proj.staticdirection, out projhit, (proj.staticspeed * 0.02f), proj.layermask))
            {
                GameObject thegameobj = projhit.collider.gameObject;
                proj.toremove = true;
                Destroy(proj.transf.gameObject);
                // Hitting anything other than the local player's object still destroys the
                // projectile, with no damage.
                if (thegameobj == plctrl.transf.gameObject)
                {
                    int proj_dmg = datactrl.itemiddata[proj.type].projectile.dmgpl;
                    plctrl.popupdamage(projhit.point, Color.magenta, false, proj_dmg);
                    plctrl.takedamage(proj_dmg);
                }
            }
        }
        else // Global client: Collisions are handled on server only
        {
            // On a client these projectiles are never hit-tested. They disappear when
            // projectilehit marks them, which is reached for a client through the server's
            // broadcast.
            if (netctrl.isserver)
            {
                Transform currtransf = proj.transf;
                if (Physics.Raycast(currtransf.position, proj.staticdirection, out projhit, (proj.staticspeed * 0.02f), proj.layermask))
                {
                    bool callcoll = true;
                    GameObject thegameobj = projhit.collider.gameObject;
                    // A collider on layer 23 may be the firing ship's own shield or a bounce
                    // surface instead of a real hit.
                    if (thegameobj.layer == 23) // layer Shield
                    {
                        // A shield is recognised as the firing ship's own when the collider's
                        // grandparent is that ship's transform. Such a hit is ignored, and the
                        // projectile flies on through the shield.
                        if (proj.passself > -1 && ships.ContainsKey(proj.passself) && thegameobj.transform.parent.parent == ships[proj.passself].transf)
                        {
                            callcoll = false;
                        }
                        else if (proj.shieldbounce)
                        {
                            // The velocity direction is mirrored about the shield's surface
                            // normal.
                            Vector3 reflectdirection = Vector3.Reflect(proj.staticdirection, projhit.normal);
                            // The projectile is placed 0.1 units out along the new direction, so
                            // the next ray does not start on the shield surface.
                            currtransf.position = projhit.point + (reflectdirection * 0.1f);
                            proj.staticdirection = reflectdirection;
                            currtransf.forward = Vector3.Reflect(currtransf.forward, projhit.normal);
                            // Bouncing is one-time: the next shield hit counts as a normal
                            // collision.
                            proj.shieldbounce = false;
                            callcoll = false;
                        }
                    }
                    if (callcoll)
                    {
                        // attempt is passed through, so a stale-component retry in
                        // detectedcollision casts again with one fewer.
                        detectedcollision(projhit, proj, attempt);
                    }

                }
            }
        }
    }

    /// <summary>
    /// Works out what was hit from the collider's GameObject name and the names of its parents. It
    /// produces a hit type code, the target id, and a component index and type, then calls
    /// projectilehit. Unknown names only log.
    /// </summary>
    void detectedcollision(RaycastHit hit, Projectile proj, int attempt)
    {
        GameObject thegameobj = hit.collider.gameObject;
        Vector3 idofhit_localpos = hit.point;
        // The compindex defaults mean: -10 for walls and decks with no component, -20 for hull,
        // which projectilehit treats as a hull hit, and -1 or more for a real block.
        int compindex = -10;
        int comptype = 0;
        int idofhit = -2;
        int hittype = 0;

        // Component colliders are named "COMP-index-type". For example, "COMP-12-60" gives
        // compindex 12 and comptype 60. Sub-objects carry "SUBCOMP-" and are walked up to their
        // COMP- ancestor.
        if (thegameobj.name.StartsWith("COMP-") || thegameobj.name.StartsWith("SUBCOMP-"))
        {
            if (thegameobj.name.StartsWith("SUBCOMP-"))
            {
                // The climb stops at the first ancestor whose name starts with "COMP-". Reaching
                // the root without one logs and drops the hit, and the projectile keeps flying.
                while (thegameobj.name.StartsWith("COMP-") == false)
                {
                    if (thegameobj.transform.parent == null)
                    {
                        Debug.LogWarning("Could not find block.");
                        return;
                    }
                    thegameobj = thegameobj.transform.parent.gameObject;
                }
            }
            hittype = 1;
            // int.Parse throws on a name part that is not a number, so these names must keep the
            // dash-separated numeric format.
            string[] compname = thegameobj.name.Split('-');
            compindex = int.Parse(compname[1]);
            comptype = int.Parse(compname[2]);
            // The ship id comes from the component's parent name, the second dash-separated field,
            // and is used directly as a key in ships.
            idofhit = int.Parse(thegameobj.transform.parent.gameObject.name.Split('-')[1]);
            // The hit point is stored in the ship's local space, so clients can place the hit on
            // the ship wherever it has moved since.
            idofhit_localpos = ships[idofhit].transf.InverseTransformPoint(idofhit_localpos);
            Run_Comp[] cubes = ships[idofhit].cubes;
            // The cube slot can be empty, unused or of a different type than the collider name
            // says. In that case the collider is hidden so it no longer blocks rays, and the ray
            // is cast again to find what lies behind it.
            if (cubes[compindex] == null || cubes[compindex].cube == null || cubes[compindex].inuse == false || cubes[compindex].type != comptype)
            {
                thegameobj.SetActive(false);
                _proj_drawray(proj, attempt - 1);
                return;
            }
            // A projectile never hits the ship it was fired from. This return skips the hit
            // without destroying the projectile.
            if (proj.passself == ships[idofhit].shipid)
                return;
        }
        else if (thegameobj.name.StartsWith("WALL-") || thegameobj.name.StartsWith("DECK-"))
        {
            // Walls and decks count as ship hits with no component index, so only the subsystem
            // roll in projectilehit can turn them into component damage.
            hittype = 1;
            compindex = -10;
            idofhit = int.Parse(thegameobj.transform.parent.gameObject.name.Split('-')[1]);
            idofhit_localpos = ships[idofhit].transf.InverseTransformPoint(idofhit_localpos);
            if (proj.passself == ships[idofhit].shipid)
                return;
        }
        else if (thegameobj.name.StartsWith("HULL-"))
        {
            // A compindex of -20 marks a hull hit. projectilehit applies hull damage on it.
            hittype = 1;
            compindex = -20;
            idofhit = int.Parse(thegameobj.transform.parent.gameObject.name.Split('-')[1]);
            idofhit_localpos = ships[idofhit].transf.InverseTransformPoint(idofhit_localpos);

            if (proj.passself == ships[idofhit].shipid)
                return;
        }
        else if (thegameobj.name.StartsWith("SHIELD-"))
        {
            // For shields, the shield index is read from the collider's own name and the ship id
            // from its grandparent's name. compindex carries the shield index into
            // takeshielddamage.
            hittype = 24;
            compindex = int.Parse(thegameobj.name.Split('-')[1]);
            idofhit = int.Parse(thegameobj.transform.parent.parent.gameObject.name.Split('-')[1]);
            idofhit_localpos = ships[idofhit].transf.InverseTransformPoint(idofhit_localpos);
            if (proj.passself == ships[idofhit].shipid)
                return;
        }
        else if (thegameobj.name.StartsWith("ASTEROIDCOMP-"))
        {
            // Static asteroid composites keep the hit point in world space. Their id comes from
            // the parent's name.
            hittype = 3;
            idofhit = int.Parse(thegameobj.transform.parent.gameObject.name.Split('-')[1]);
        }
        else if (thegameobj.name.StartsWith("ASTEROID-"))
        {
            // Moving asteroids convert the hit point to their local space, because projectilehit
            // turns it back into world space from the asteroid's current transform.
            hittype = 18;
            idofhit = int.Parse(thegameobj.name.Split('-')[1]);
            idofhit_localpos = asteroids[idofhit].transf.InverseTransformPoint(idofhit_localpos);
        }
        else if (thegameobj.name.StartsWith("PLAYER"))
        {
            // Player colliders are named "PLAYER-id". The hit point stays in world space.
            hittype = 10;
            idofhit = int.Parse(thegameobj.name.Split('-')[1]);
            // Player id 0 belongs to the host. The host's own projectiles do not damage the host's
            // own player object.
            if (idofhit == 0 && proj.playerid == datactrl.playerinfo.playerid)
            {
                Debug.Log("Projectile hits host, skipping.");
                return;
            }
        }
        else if (thegameobj.name.StartsWith("VEH-"))
        {
            hittype = 2;
            idofhit = int.Parse(thegameobj.name.Split('-')[1]);
        }
        else if (thegameobj.name.StartsWith("SUBVEH-"))
        {
            hittype = 2;
            idofhit = int.Parse(thegameobj.transform.parent.gameObject.name.Split('-')[1]);
        }

        // hittype stays 0 only when no name prefix matched.
        if (hittype != 0)
        {
            projectilehit(hittype, idofhit, proj.type, compindex, comptype, proj.faction, new Vec3(idofhit_localpos), hit.normal, proj.friendlyfire, proj.projid, proj.multydmg, proj.multychancedmg, proj.playerid);
        }
        else
        {
            Debug.Log("invalid proj's hit name:" + thegameobj.name);
        }
    }

    /// <summary>
    /// Creates a projectile locally, forwards it over the network, or both. requestedid is used
    /// only on clients, and request marks a locally originated shot.
    /// </summary>
    public void spawnprojectile(ProjData projdata, int requestedid, bool request)
    {
        // The counter is incremented on every machine, but only the server's value becomes the id.
        globalprojindex++;
        int projectileid = netctrl.isserver ? globalprojindex : requestedid;
        
        // Only locally originated shots check which planet they start in. The first planet with
        // checkinradious above -1 is recorded, so the projectile can later collide and expire
        // there.
        if(request) //Client projectiles can collide & explode with a player on a planet
            foreach(int i in planets.Keys)
            {
                if(planets[i].checkinradious(projdata.pos.getVector3()) > -1)
                {
                    projdata.planetid = planets[i].planetindex;
                    break;
                }
            }

        // When request is set and sending is possible, the server broadcasts and still spawns
        // locally. A client sends the request to the server and returns without creating anything.
        if(request && netctrl.cansend)
        {            
            Msg_26_Spawnproj spawnmsg = new Msg_26_Spawnproj();
            spawnmsg.proj = projdata;
            spawnmsg.id = projectileid;
            spawnmsg.center = getunivcoord();
            // The message also carries getunivcoord() as its center, next to the spawn position.
            if(netctrl.isserver)
            {
                netctrl.sendtoclients(spawnmsg, true);
            }
            else
            {
                netctrl.sendtoserver(spawnmsg,true);
                return;
            }
        }

        // If the item has no projectile data, this logs and returns before any dictionary entry or
        // GameObject is made.
        Data_Item_Projectile data_item_projectile = datactrl.itemiddata[projdata.type].projectile;
        if (data_item_projectile == null)
        {
            Debug.LogWarning(projdata.type.ToString() + " " + datactrl.itemiddata[projdata.type].name + "  missing spawned projectile");
            return;
        }
        // The entry is added before its GameObject exists. projectiles.Add throws if the id is
        // already present, so ids must be unique.
        Projectile adding = new Projectile();
        if (projdata.planetid > -1)
        {
            adding.planetscript = planets.ContainsKey(projdata.planetid) ? planets[projdata.planetid] : null;
        }
        // The id key here is the same one that projectilehit uses to find and destroy this
        // projectile.
        projectiles.Add(projectileid, adding);

        GameObject createdproj = new GameObject();
        if (data_item_projectile.mesh != null)
        {
            // Player-spawned shots of types flagged nomeshforplayerspawn get no mesh, renderer or
            // particle child. They still fly and collide through raycasts.
            if(!projdata.spawnedbyplayer || !data_item_projectile.nomeshforplayerspawn)
            {
                createdproj.AddComponent<MeshFilter>().mesh = datactrl.meshdata[data_item_projectile.mesh];
                createdproj.AddComponent<MeshRenderer>().sharedMaterial = datactrl.materialdata[data_item_projectile.material];
                if (data_item_projectile.particles != null)
                {
                    GameObject newgo_particles = new GameObject();
                    Transform newgotransf = newgo_particles.transform;
                    newgotransf.parent = createdproj.transform;
                    newgotransf.localPosition = new Vector3();
                    newgotransf.localRotation = Quaternion.identity;
                    // The particle child is kept inactive while the effect is added and activated
                    // afterwards. proj_fixedupdate later switches it on and off as child 0.
                    newgo_particles.SetActive(false);
                    datactrl.addparticletoobj(newgo_particles, data_item_projectile.particles);
                    newgo_particles.SetActive(true);
                }
            }
        }

        createdproj.name = "P-" + projectileid.ToString();
        adding.transf = createdproj.transform;
        // A random jitter of up to 0.01 units on x and y moves the projectile slightly off the
        // exact spawn point.
        adding.transf.position = projdata.pos.getVector3() + new Vector3(UnityEngine.Random.Range(-0.01f, 0.01f), UnityEngine.Random.Range(-0.01f, 0.01f), 0);
        adding.transf.eulerAngles = projdata.rot.getVector3();
        adding.transf.parent = gamelists[6].transform;

        // Target type codes match the hit types used elsewhere: 1 for ships, 3 for static
        // asteroids, 18 for asteroids and 21 for planets. An unknown code or a missing id leaves
        // target null, so the projectile flies straight.
        if (data_item_projectile.folowtarget)
        {
            if (projdata.targettype == 1)
            {
                if (ships.ContainsKey(projdata.targetid))
                    adding.target = ships[projdata.targetid].transf;
            }
            else if (projdata.targettype == 3)
            {
                if (staticasteroids.ContainsKey(projdata.targetid))
                    adding.target = staticasteroids[projdata.targetid].asteroid.transform;
            }
            else if (projdata.targettype == 18)
            {
                if(asteroids.ContainsKey(projdata.targetid))
                    adding.target = asteroids[projdata.targetid].transf;
            }
            else if(projdata.targettype == 21)
            {
                // The planet branch bounds targetid by the count of planets before using it as a
                // key.
                if(planets.Count > projdata.targetid)
                    adding.target = planets[projdata.targetid].transf;
            }
        }
        adding.faction = projdata.faction;
        adding.friendlyfire = projdata.friendlyfire;
        // Random.Range(0,100) yields an integer from 0 to 99. With passshieldschance 25, rolls 75
        // to 99 pass, which is 25 percent, and those projectiles use the mask that ignores
        // shields. A chance of 0 never passes.
        adding.layermask = UnityEngine.Random.Range(0, 100) >= 100 - data_item_projectile.passshieldschance? projlayernoshield : projlayer;
        adding.multychancedmg = projdata.multy2;
        adding.multydmg = projdata.multy1;
        adding.passself = projdata.passself;
        adding.playerid = projdata.playerid;
        adding.projid = projectileid;
        adding.shieldbounce = projdata.bounceshields;
        adding.type = projdata.type;
        adding.inherited = projdata.initvelo.getVector3();
        adding.basespeed = data_item_projectile.speed;
        adding.targetplayeridonly = projdata.targetplayeridonly;
        // ttl is in seconds of flight, and proj_fixedupdate takes 0.02 from it per tick.
        adding.ttl = (data_item_projectile.range / data_item_projectile.speed);

        // The start velocity adds the inherited velocity of the shooter to the nose direction at
        // basespeed. For example, (0,0,20) plus 100 along +z gives a speed of 120.
        Vector3 avelo = (adding.inherited + adding.basespeed * adding.transf.forward);
        adding.staticdirection = avelo.normalized;
        adding.staticspeed = avelo.magnitude;
    }

    /// <summary>
    /// Creates a loose item or ore as a GameObject, either under a ship's item list or in a world
    /// item chunk, and records it in items by id.
    /// </summary>
    public void spawnitem(int requestedid, Item _item, Vec3 localposition, bool isore, int parent, bool request = false)
    {
        // Items with type 0 or size 0 are refused before any id is used.
        if(_item.type == 0 || _item.size == 0)
        {
            Debug.LogWarning("Can't spawn 0 type or 0 cuant item.");
            return;
        }
        if(items == null)
        {
            items = new Dictionary<int,Active_Items>();
        }

        // The server moves past ids already in use. A client takes requestedid as given.
        globalitemindex++;
        if(netctrl.isserver)
        {
            while(items.ContainsKey(globalitemindex))
            {
                globalitemindex++;
            }
        }

        // On a client, requestedid decides the key that items.Add uses, and Add throws if that key
        // is already present.
        int itemid = netctrl.isserver? globalitemindex : requestedid;

        if(request && netctrl.cansend)
        {
            Msg_19_Spawnitem msg = new Msg_19_Spawnitem();
            msg.create = true;
            msg.p1 = _item.type;
            msg.p2 = _item.size;
            msg.p3 = _item.other;
            msg.p4 = _item.param;
            msg.p5 = _item.time;
            msg.id = itemid;
            // Positions on a ship are sent unchanged as local coordinates. World positions are
            // sent relative to getunivcoord().
            msg.pos = (parent > -1? localposition : localposition - getunivcoord()).GetOptimized();
            msg.isore = isore;
            msg.parent = parent;
            if(netctrl.isserver)
            {
                netctrl.sendtoclients(msg, true);
            }
            else
            {
                netctrl.sendtoserver(msg, true);
                return;
            }
        }
        GameObject itemobj = new GameObject("ITEM-"+itemid.ToString());
        Transform transitem = itemobj.transform;
        MeshRenderer renderitem = itemobj.AddComponent<MeshRenderer>();
        MeshFilter meshitem = itemobj.AddComponent<MeshFilter>();
        // Layer 12 is set on the item, layer 13 on its hook child, and ore replaces the item's
        // layer with 31.
        itemobj.layer = 12;
        if(parent > -1)
        {
            if(ships.ContainsKey(parent))
            {
                transitem.parent = ships[parent].itemlist;
                transitem.localPosition = localposition.getVector3();
            }
            else
            {
                Debug.LogWarning("Can't find ship " + parent.ToString() + " to spawn ite into");
            }
        }
        else
        {
            // Free items are grouped under chunk objects. A chunk is reused when its center is
            // within 2000 units, since a squared distance of 4,000,000 equals 2000 squared.
            transitem.position = localposition.getVector3();
            bool included = false;
            // The loop has no break, so when several chunks are close enough the last one in the
            // list becomes the parent.
            foreach (Transform switem in itemchuncks)
            {
                Vector3 distitem = switem.position - localposition.getVector3();
                if(distitem.sqrMagnitude < 4000000) // 2km
                {
                    included = true;
                    transitem.parent = switem;
                }
            }
            // A new chunk is centered on the item's position rounded to the nearest 1000 per axis.
            // For example, (1400, 2600, -700) gives (1000, 3000, -1000). The chunk's name number
            // is the list count before it is added.
            if(!included)
            {
                GameObject newchunck = new GameObject();
                newchunck.name = "ITEMCHUNK-" + itemchuncks.Count.ToString();
                Vector3 itempos = localposition.getVector3();
                newchunck.transform.parent = gamelists[5].transform;
                newchunck.transform.position = new Vector3(Mathf.RoundToInt(itempos.x / 1000) * 1000, Mathf.RoundToInt(itempos.y / 1000) * 1000, Mathf.RoundToInt(itempos.z / 1000) * 1000);
                itemchuncks.Add(newchunck.transform);
                transitem.parent = newchunck.transform;
            }
        }
        GameObject itemhookobj = new GameObject("HOOKITEM");
        Transform transhook = itemhookobj.transform;
        itemhookobj.layer = 13;
        transhook.parent = itemobj.transform;
        transhook.localRotation = Quaternion.identity;
        transhook.localPosition = Vector3.zero;
        // datactrl.itemiddata is indexed by item type for the mesh, material and collider
        // settings.
        Data_Item itemdata = datactrl.itemiddata[_item.type];
        if(isore == false)
        {
            meshitem.sharedMesh = datactrl.meshdata[(itemdata.equipmesh == null || itemdata.equipmesh.Length == 0)? "i_default" : itemdata.equipmesh];
            renderitem.sharedMaterial = datactrl.materialdata[(itemdata.equipmat == null || itemdata.equipmat.Length == 0)? "colors" : itemdata.equipmat];
            datactrl.addcollidertoobj(itemobj, itemdata.equipcol, -1);
            // The hook child gets its own sphere collider, radius 1 for items and 4 for ore, on a
            // separate layer from the item body.
            itemhookobj.AddComponent<SphereCollider>().radius = 1.0f;
            if(itemdata.equipmesh == "i_flare")
            {
                Renderer rendererflare = datactrl.addparticletoobj(itemobj,"flare");
                itemobj.AddComponent<LODGroup>().SetLODs(new LOD[] { new LOD(0.0001f, new Renderer[] { renderitem, rendererflare })});
            }
            else
            {
                itemobj.AddComponent<LODGroup>().SetLODs(new LOD[] { new LOD(0.01f, new Renderer[] { renderitem })});
            }
        }
        else
        {
            itemobj.AddComponent<SphereCollider>().radius = 2.5f;
            itemobj.layer = 31;
            // Ore gets a 100-mass rigidbody with very large linear and angular damping, so any
            // push dies out almost at once.
            Rigidbody rigitem = itemobj.AddComponent<Rigidbody>();
            rigitem.mass = 100;
            rigitem.linearDamping = 1000000;
            rigitem.angularDamping = 100000;
            meshitem.sharedMesh = datactrl.meshdata["i_orelarge"];
            renderitem.sharedMaterial = datactrl.materialdata["asteroidmat_ore"];
            itemobj.AddComponent<LODGroup>().SetLODs(new LOD[] { new LOD(0.005f, new Renderer[] { renderitem }) });
            itemhookobj.AddComponent<SphereCollider>().radius = 4.0f;
        }

        // p1 to p5 store the item's type, size, other, param and time, in the same order as the
        // network message.
        Active_Items addingitem = new Active_Items();
        addingitem.id = itemid;
        addingitem.isore = isore;
        addingitem.parent = parent;
        addingitem.obj = itemobj;
        addingitem.p1 = _item.type;
        addingitem.p2 = _item.size;
        addingitem.p3 = _item.other;
        addingitem.p4 = _item.param;
        addingitem.p5 = _item.time;
        items.Add(itemid, addingitem);
    }

    /// <summary>
    /// Removes an item by id. request decides whether the removal is sent to others. An unknown id
    /// only logs a warning.
    /// </summary>
    public void removeitem(int _id, bool request)
    {
        if(items.ContainsKey(_id))
        {
            // The object is hidden first, so it disappears at once even on a client that only
            // sends the request.
            items[_id].obj.SetActive(false);
            if(netctrl.cansend)
			{
				if(request)
				{
					Msg_19_Spawnitem msg = new Msg_19_Spawnitem();
					msg.create = false;
					msg.id = _id;
					if(netctrl.isserver)
					{
						netctrl.sendtoclients(msg,true);
					}
					else
					{
						// A client returns here and leaves the hidden object in items. The entry
						// is deleted only through a later removeitem call without the request
						// path.
						netctrl.sendtoserver(msg,true);
						return;
					}
				}
			}
            Destroy(items[_id].obj); // After send for parent to be not null
            items.Remove(_id);
        }
        else
        {
            Debug.LogWarning("My error:Unable to find item with id: " + _id.ToString());
        }
    }

    /// <summary>
    /// Registers a map marker and its world transform. It can also attach the marker to a named
    /// child of a ship and sync it to other machines.
    /// </summary>
    public void spawnmarker(int id, Vec3 position, string uiname, string uiimage, string action = "", long dist = 200, int followid = -1, string followname = "", bool alwaysshow = false, bool request = true) //dist 200: reach distance of a mission beacon
    {
        // A negative id picks the smallest free id from 1 upward. An explicit id that already
        // exists is refused with a warning.
        if(id < 0)
        {
            id = 1;
            while(markers.ContainsKey(id))
                id++;
        }
        else if(markers.ContainsKey(id))
        {
            Debug.LogWarning("Marker already exists " + id.ToString());
            return;
        }
        // posformpsync holds the marker position sent over the network.
        Active_Marker createdm = new Active_Marker();
        createdm.id = id;
        createdm.image = uiimage;
        createdm.name = uiname;
        createdm.transf = new GameObject().transform;
        createdm.transf.position = position.getVector3();
        createdm.transf.parent = gamelists[9].transform;
        createdm.posformpsync = position;
        createdm.action = action;
        createdm.dist = dist;
        createdm.followid = followid;
        createdm.followname = followname;
        createdm.alwaysshow = alwaysshow;
        // Unlike projectile spawns, both the server and a client keep and add the marker locally
        // after sending.
        if(request && netctrl.cansend)
        {
            // The position is made relative to getunivcoord() only for the message. It is restored
            // right after, so the stored marker keeps the absolute position.
            createdm.posformpsync -= getunivcoord();
            if(netctrl.isserver)
            {
                netctrl.sendtoclients(new Msg_43_SyncMarker(){marker = createdm, create = true}, true);
            }
            else
            {
                netctrl.sendtoserver(new Msg_43_SyncMarker(){marker = createdm, create = true}, true);
            }
            // This undoes the subtraction above, after both send paths.
            createdm.posformpsync += getunivcoord();
        }
        markers.Add(createdm.id, createdm);
        // The follow lookup needs both a ship id and a child name. If the ship or the child is not
        // found, tofollow stays unset.
        if(followid > -1 && followname.Length > 0)
        {
            if(ships.ContainsKey(followid))
            {
                // Iterating a Transform visits only its direct children, so the named object must
                // sit directly under the ship.
                foreach (Transform t in ships[followid].transf)
                {
                    if(t.gameObject.name == followname)
                    {
                        createdm.tofollow = t;
                        break;
                    }
                }
            }
        }
        // The targeting UI is refreshed so the marker list shows the change.
        canvctrl.targettingset("markers");
    }
    
    /// <summary>
    /// Deletes a marker, first clearing it as the target of any ship that uses it.
    /// </summary>
    public void removemarker(int id, bool request = true)
    {
        // Target type 20 marks a marker target. Affected ships get their marker target reset
        // through networkcommand before the marker disappears.
        foreach(SHIP_Control s in ships.Values)
        {
            if(s.targettype == 20 && s.targetid == id)
            {
                s.networkcommand("settargetmarker",-1, null, false);
            }
        }
        // The removal is broadcast with sendtoclients while the marker still exists, because the
        // message carries the marker object itself.
        if(request && netctrl.cansend && markers.ContainsKey(id))
        {
            netctrl.sendtoclients(new Msg_43_SyncMarker(){marker = markers[id], create = false}, true);
        }
        if(markers.ContainsKey(id))
        {
            markers.Remove(id);
        }
        else
        {
            Debug.LogWarning("Unable to remove marker " +  id.ToString());
        }
        canvctrl.targettingset("markers");
    }
    /// <summary>
    /// Applies a projectile hit on every machine. The server first settles which component was hit,
    /// then each machine destroys the projectile, plays effects and applies damage by hittype.
    /// localpos is ship-local or asteroid-local for hittypes 1, 24 and 18, and world space
    /// otherwise.
    /// </summary>
    public void projectilehit(int hittype, int idofhit, int type, int compindex, int comptype, int faction, Vec3 localpos, Vector3 normal, bool friendlyfire, int projid, float multydmg, float multychancedmg, int playerid)
    {        
        Data_Item_Projectile proj_dat = datactrl.itemiddata[type].projectile;
        // Only the server changes compindex and comptype. Clients receive the settled values in
        // the hit message.
        if (netctrl.isserver)
        {
            // An unknown or indestructible block type drops the component index to -1, so the hit
            // causes no block damage.
            if(hittype == 1 && compindex > -1)
            {
                if(comptype > datactrl.blockiddata.Count - 1 || !datactrl.blockiddata.ContainsKey(comptype))
                {
                    compindex = -1;
                }
                else if(datactrl.blockiddata[comptype].indestructible)
                {
                    compindex = -1;
                }
            }
            // Hits on a ship that name no damageable component can still strike a random
            // subsystem. For example, additionaldmgchance 10 with multychancedmg 1.5 sets a
            // threshold of 85, so rolls 85 to 99 succeed, which is 15 percent. Replacing -20 means
            // the hull branch below no longer triggers through the index.
            if(hittype == 1 /* For subsystem damage */ && compindex < 0 && proj_dat.additionaldmgchance > 0 && !ships[idofhit].isdisabled && UnityEngine.Random.Range(0,100) >= 100 - proj_dat.additionaldmgchance * multychancedmg)
            {
                SHIP_Control s = ships[idofhit];
                if(s.subsystblocks.Length != 0)
                {
                    // The chosen subsystem block index and its cube type replace compindex and
                    // comptype for everything that follows, including the broadcast.
                    int randomindex = s.subsystblocks[UnityEngine.Random.Range(0,s.subsystblocks.Length)];
                    comptype = s.cubes[randomindex].type;
                    compindex = randomindex;
                }
            }
        }

        // Each machine destroys its own copy of the projectile by id. The entry is only flagged,
        // and proj_fixedupdate removes it.
        if(projectiles.ContainsKey(projid))
        {
            Projectile p = projectiles[projid];
            if(p.transf != null)
            {
                Destroy(p.transf.gameObject);
            }
            p.toremove = true; //remove
        }

        // For hittypes other than 1, 24 and 18, hitlocpos keeps the world-space point it was
        // given.
        Vec3 hitlocpos = localpos;
        if(netctrl.isserver)
        {
            // The server broadcasts the settled hit before its own effects run. The position goes
            // out in the same local form it was received.
            if(netctrl.cansend)
            {
                Msg_27_Projtakedmg msg27 = new Msg_27_Projtakedmg();
                msg27.hittype = hittype;
                msg27.idofhit = idofhit;
                msg27.type = type;
                msg27.compindex = compindex;
                msg27.comptype = comptype;
                msg27.faction = faction;
                msg27.projid = projid;
                msg27.friendlyfire = friendlyfire;
                msg27.normal = new Vec3(normal);
                // For ship and asteroid hits, globalpos carries the local point, despite its name.
                msg27.globalpos = localpos;
                msg27.multy1 = multydmg;
                msg27.multy2 = multychancedmg;
                msg27.playerid = playerid;
                netctrl.sendtoclients(msg27, true);
            }
        }
        Transform hitobjtransform = null;
        // The local point is turned back into world space using the ship's current transform. If
        // the ship is gone, the method stops, and on the server the message has already been sent.
        if(hittype == 1 || hittype == 24)
        {
            if(!ships.ContainsKey(idofhit))
                return;
            hitobjtransform = ships[idofhit].transf;
            // After this line, hitlocpos is in world space for effects and damage popups, while
            // localpos stays local for takedamage.
            hitlocpos = new Vec3(hitobjtransform.TransformPoint(localpos.getVector3())); // hit pos in global space is needed

        }
        if(hittype == 18)
        {
            if(!asteroids.ContainsKey(idofhit))
                return;
            hitobjtransform = asteroids[idofhit].transf;
            hitlocpos = new Vec3(hitobjtransform.TransformPoint(localpos.getVector3()));
        }

        // Only one effect spawns, in this priority: explosion, shield flash, blood, bullet hole.
        if(proj_dat.spawnexplosion)
        {
            GameObject spawnedexplosion = Instantiate(refs.vfx.explosion, hitlocpos.getVector3(), Quaternion.identity);
            Destroy(spawnedexplosion, 1f);
            spawnedexplosion.GetComponent<AudioSource>().volume = datactrl.appsettings.a1 / 100f;
        }
        else if(hittype == 24)
        {
            GameObject spawnedshieldhit = Instantiate(refs.vfx.shieldhit, hitlocpos.getVector3(), Quaternion.FromToRotation(Vector3.forward, normal));
            if(hitobjtransform != null)
            {
                spawnedshieldhit.transform.parent = hitobjtransform;
            }
            Destroy(spawnedshieldhit, 1f);
        }
        else if(hittype == 10)
        {
            GameObject spawnedblood = Instantiate(refs.vfx.blood, hitlocpos.getVector3(), Quaternion.identity);
            if(hitobjtransform != null)
            {
                spawnedblood.transform.parent = hitobjtransform;
            }
            Destroy(spawnedblood, 1f);
        }
        else if(proj_dat.spawnbullethole)
        {
            // The bullet hole faces along the hit normal. Its audio volume is the a1 app setting
            // divided by 100.
            GameObject spawnedbullethole = Instantiate(refs.vfx.bullethole, hitlocpos.getVector3(), Quaternion.FromToRotation(Vector3.forward, normal));
            spawnedbullethole.GetComponent<AudioSource>().volume = datactrl.appsettings.a1 / 100f;
            Destroy(spawnedbullethole, 10f); // 10 sec
            // The hole is pushed a tiny random distance along its local z axis, which points along
            // the normal.
            spawnedbullethole.transform.Translate(0,0,UnityEngine.Random.Range(0.001f, 0.0001f));
            if(hitobjtransform != null)
            {
                spawnedbullethole.transform.parent = hitobjtransform;
            }
            // On ship hits the hole is parented to the hit block when that block still has a cube,
            // and otherwise to the ship. It then moves with it, and Unity destroys it along with
            // that parent.
            if(hittype == 1 && ships.ContainsKey(idofhit)) // Client Hits
            {
                SHIP_Control s = ships[idofhit];
                if(compindex > -1 && compindex < s.cubes.Length)
                {
                    GameObject comph = s.cubes[compindex].cube;
                    if(comph != null && comph.transform != null)
                    {
                        spawnedbullethole.transform.parent = comph.transform;
                    }
                    else
                    {
                        spawnedbullethole.transform.parent = s.transf;
                    }
                }
                else
                {
                    spawnedbullethole.transform.parent = s.transf;
                }
            }
        }

        // Damage applies only if friendly fire is on or the projectile's faction differs from the
        // ship's faction.
        if (hittype == 1) // Ship
        {
            if (ships.ContainsKey(idofhit) && (friendlyfire || faction != ships[idofhit].shipfaction))
            {
                SHIP_Control hitship = ships[idofhit];
                // hulldmg is dmghull scaled by multydmg and rounded. It also seeds thrdmg, whether
                // or not hull damage is applied.
                int hulldmg = Mathf.RoundToInt(proj_dat.dmghull * multydmg);
                int thrdmg = hulldmg;
                int shipoffaction = ships[idofhit].shipfaction;
                // Hull damage goes through only for hull hits (-20) or for comptypes 60, 180, 181
                // and 166. The ship's health changes only on the server, while every machine shows
                // the popup.
                if (hulldmg > 0 && (compindex == -20 || comptype == 60 || comptype == 180 || comptype == 181 || comptype == 166))
                {
                    if(netctrl.isserver)
                    {
                        hitship.takedamage(localpos.getVector3(), normal, hulldmg);
                    }
                    plctrl.popupdamage(hitlocpos.getVector3(), hulldmg > 0 ? Color.yellow : Color.green, false, hulldmg);
                }

                // disab is captured before damage, so the hit that disables a ship still counts
                // toward reputation loss.
                bool disab = hitship.isdisabled;
                Data_Block comp = datactrl.blockiddata[comptype];
                if (comp.isnpc)
                {
                    // thrdmg gains a flat 30 when the block type is flagged isnpc.
                    thrdmg += 30;
                }


                // Component damage needs a real index. Indestructible blocks are skipped unless
                // devdmgcomphull is set.
                if (compindex >= 0 && (comp.indestructible == false || proj_dat.devdmgcomphull == true))
                {
                    // dmgcomp is the default. Turrets use dmgturr and isnpc blocks use dmgalien,
                    // but devdmgcomphull forces dmgcomp back.
                    int compdmg = proj_dat.dmgcomp;
                    if (comp.isapturret)
                    {
                        compdmg = proj_dat.dmgturr;
                    }
                    else if (comp.isnpc)
                    {
                        compdmg = proj_dat.dmgalien;
                    }
                    if (proj_dat.devdmgcomphull)
                    {
                        compdmg = proj_dat.dmgcomp;
                    }
                    if (compdmg != 0) // for possible future "heal" type
                    {
                        int compdmgind = Mathf.RoundToInt(compdmg * multydmg);
                        hitship.takeblockdamage(compindex, compdmgind);
                        plctrl.popupdamage(hitlocpos.getVector3(), compdmgind >= 0 ? Color.red : Color.green, true, compdmgind);
                        thrdmg += compdmgind;
                        // Only the machine whose player fired the shot shows the hit marker.
                        if(playerid == datactrl.playerinfo.playerid)
                        {
                            plctrl.hitmark();
                        }
                    }
                }


                // The reputation loss is twice thrdmg. For example, hulldmg 20 and component
                // damage 15 give thrdmg 35, so reputationloss gets 70.
                if (!disab && thrdmg > 0)
                {
                    reputationloss(thrdmg * 2, faction, shipoffaction, false);
                }
            }
        }
        else if (hittype == 24) // Ship shields
        {
            if (ships.ContainsKey(idofhit) && (friendlyfire || faction != ships[idofhit].shipfaction))
            {
                // Shield damage is dmgshileds times multydmg, rounded. compindex here is the
                // shield index parsed from the collider name.
                int shielddmg = Mathf.RoundToInt(proj_dat.dmgshileds * multydmg);
                plctrl.popupdamage(hitlocpos.getVector3(), Color.blue, false, shielddmg);

                // disab and fact are read before takeshielddamage runs, so the outcome of the hit
                // does not change the reputation check.
                bool disab = ships[idofhit].isdisabled;
                int fact = ships[idofhit].shipfaction;
                ships[idofhit].takeshielddamage(shielddmg, compindex);
                if (!disab && shielddmg > 0)
                {
                    reputationloss(shielddmg * 2, faction, fact, false);
                }
            }
        }
        else if (hittype == 3) // Asteroid->Composite
        {
            if (staticasteroids.ContainsKey(idofhit))
            {
                // Static asteroid composites take dmgaste scaled by multydmg at the composite with
                // that id.
                plctrl.popupdamage(hitlocpos.getVector3(), Color.white, false, Mathf.RoundToInt(proj_dat.dmgaste * multydmg));
                staticasteroidtakedmg(idofhit, Mathf.RoundToInt(proj_dat.dmgaste * multydmg));
            }
        }
        else if (hittype == 18) // Asteroid
        {
            if (asteroids.ContainsKey(idofhit))
            {
                plctrl.popupdamage(hitlocpos.getVector3(), Color.white, false, Mathf.RoundToInt(proj_dat.dmgaste * multydmg));
                hitobjtransform = asteroids[idofhit].transf;
                // The world hit point is moved 0.01 units against the normal, so it falls inside
                // the asteroid, then converted to asteroid-local space.
                Vector3 hitpos_local = hitobjtransform.InverseTransformPoint( hitlocpos.getVector3() - normal * 0.01f);
                // Local coordinates are divided by 4 and rounded to a cell. For example, (10.2,
                // -3.9, 7.9) gives cell (3, -1, 2).
                asteroidtakedmg(idofhit, Mathf.RoundToInt(proj_dat.dmgaste * multydmg), Mathf.RoundToInt(hitpos_local.x / 4), Mathf.RoundToInt(hitpos_local.y / 4), Mathf.RoundToInt( hitpos_local.z / 4));
            }
        }
        else if (hittype == 10) // Player
        {

            // Player damage is multiplied by 0.33 on Android. For example, dmgpl 30 gives 10 there
            // (9.9 rounded).
            int playerdmg = Mathf.RoundToInt(proj_dat.dmgpl * multydmg * (Application.platform == RuntimePlatform.Android ? 0.33f : 1f));
            plctrl.popupdamage(hitlocpos.getVector3(), Color.magenta, false, playerdmg);

            // Health drops only on the machine that owns the hit player: the server for id 0, or a
            // client whose cached id matches, unless the local player fired the shot. Every
            // machine shows the popup.
            if ((netctrl.isserver && idofhit == 0) || ( idofhit == netctrl.cachedclientid && datactrl.playerinfo.playerid != playerid))
            {
                plctrl.takedamage(playerdmg);
            }
        }
        else if (hittype == 2) // Vehicle
        {
            if (vehicles.ContainsKey(idofhit))
            {
                // Vehicles take hull damage scaled by multydmg.
                int vehdmg = Mathf.RoundToInt(proj_dat.dmghull * multydmg);
                plctrl.popupdamage(hitlocpos.getVector3(), Color.yellow, false, vehdmg);
                vehicles[idofhit].takedamage(vehdmg);
            }
        }
    }

    /// <summary>
    /// Reads the relation value between two factions from the univ.politics 2D array. Its rows are
    /// faction1 and its columns are faction2, so the argument order matters.
    /// </summary>
    public int getreputation(int faction1, int faction2)
    {
        return univ.politics[faction1,faction2];
    }
}
