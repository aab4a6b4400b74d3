/*
 * Central game-controller helpers: proximity-gated spawning of asteroids, wreckage and planet
 * bases around players, the fixed and late update hooks, a frame-driven animation runner, sound
 * and music playback, and a fading save indicator. Animations arrive either as AnimData chains
 * from datactrl.animationdata or as single custom steps. They become AnimAction objects bound to a
 * Transform, are normalised by initanimdata into FROMTO form when they start, and are stepped by
 * animupdate through the shared animations list. Music runs in two halves: themecheck picks
 * themetarget once a second, and themeupdate crossfades toward it on every fixed step through
 * themestage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class GAME_Control : MonoBehaviour
{
    /// <summary>
    /// Adds at most one asteroid ahead of a moving point, and only when the area is quiet: fewer
    /// than two ships within 5000 units, and no planet whose threshold below is met. The travel
    /// direction comes from the docked ship's velocity, then from the host ship of a docked
    /// vehicle, then from the passed velocity.
    /// </summary>
    private void _tryspawnasteroid(Vector3 playerpos, int dockedship, int dockedidvehicle, Vector3 velocity)
    {
        // The loop stops once a second nearby ship is seen, so this only tells apart 0, 1, and 2
        // or more; squared distances are compared with 5000 squared.
        int detectedentities = 0;
        foreach (SHIP_Control script in ships.Values)
        {
            if((script.transf.position - playerpos).sqrMagnitude < 5000f * 5000f)
            {
                detectedentities++;
            }
            if(detectedentities > 1)
            {
                break;
            }
        }
        if(detectedentities < 2)
        {
            foreach (PLANET_Control script in planets.Values)
            {
                // g_gravityheight2 times 4 is compared with a squared distance; a hit pushes the
                // count past the limit so nothing spawns near that planet.
                if ((script.transf.position - playerpos).sqrMagnitude < script.g_gravityheight2 * 4f)
                {
                    detectedentities = 10;
                    break;
                }
            }
        }
        if (detectedentities < 2)
        {
            Vector3 shipvel = new Vector3();
            // A vehicle uses the velocity of the ship it is docked in; a vehicle that is not
            // docked leaves the direction at zero.
            if (dockedship > -1)
            {
                shipvel = ships[dockedship].rb.linearVelocity.normalized;
            }
            else if (dockedidvehicle > -1)
            {
                int dockedid = vehicles[dockedidvehicle].dockedid;
                if (dockedid > -1)
                {
                    shipvel = ships[dockedid].rb.linearVelocity.normalized;
                }
            }
            else
            {
                shipvel = velocity.normalized;
            }
            // Two placement tries; the first candidate at least 3500 units from every existing
            // asteroid is spawned and the loop stops.
            for (int i = 0; i < 2; i++)
            {
                Vector2 randomcircle = UnityEngine.Random.insideUnitCircle.normalized;
                // A random unit vector lying mostly in the XY plane, with z jittered by up to 0.2
                // before normalising; crossing it with the travel direction gives a sideways
                // offset perpendicular to travel.
                Vector3 randomdiploc = (new Vector3(
                    randomcircle.x,
                    randomcircle.y,
                    UnityEngine.Random.Range(-0.2f, 0.2f)).normalized);
                // Integer Random.Range excludes its upper bound, so the side offset is 2700 to
                // 3699 times the cross product's length and the forward distance is 12000 to
                // 14999. Example: travel (0,0,1) and random (1,0,0) give a cross of (0,1,0),
                // placing the spawn roughly 13000 ahead and 3000 up.
                Vector3 sidemove = Vector3.Cross(shipvel, randomdiploc) * UnityEngine.Random.Range(2700, 3700);
                Vector3 finalspawn = playerpos + shipvel * UnityEngine.Random.Range(12000, 15000) + sidemove;
                bool valid = true;
                // Every asteroid is checked even after one is found too close; valid only records
                // whether any was.
                foreach (Active_Asteroid script in asteroids.Values)
                {
                    if ((script.transf.position - finalspawn).magnitude < 3500f)
                    {
                        valid = false;
                    }
                }
                if (valid)
                {
                    spawnasteroid(-1, new Vec3(finalspawn), true, null, true);
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Places one wreck 12000 units ahead of a moving point and 2000 units to a random side, using
    /// the same quiet-area test as asteroids but with a 40000-unit ship radius. The class is drawn
    /// uniformly from the comma-separated wreckageclasses list and spawned with faction 0 and the
    /// name "$shipname".
    /// </summary>
    private void _tryspawnwreckage(Vector3 plpos, int dockedidship, int dockedidvehicle, Vector3 velocity, String wreckageclasses)
    {
        int detectedentities = 0;
        foreach (SHIP_Control script in ships.Values)
        {
            if ((script.transf.position - plpos).sqrMagnitude < 40000f * 40000f)
            {
                detectedentities++;
            }
            if (detectedentities > 1)
            {
                break;
            }
        }
        if (detectedentities < 2)
        {
            foreach (PLANET_Control script in planets.Values)
            {
                if ((script.transf.position - plpos).sqrMagnitude < script.g_gravityheight2 * 4f)
                {
                    detectedentities = 10;
                    break;
                }
            }
        }
        if (detectedentities < 2)
        {
            Vector3 spawnroot = plpos;
            Vector3 spawnfront = new Vector3();
            if (dockedidship > -1)
            {
                spawnfront = ships[dockedidship].rb.linearVelocity.normalized * 12000f;
            }
            else if (dockedidvehicle > -1)
            {
                int dockedid = vehicles[dockedidvehicle].dockedid;
                if (dockedid > -1)
                {
                    spawnfront = ships[dockedid].rb.linearVelocity.normalized * 12000f;
                }
            }
            else
            {
                spawnfront = velocity.normalized * 12000f;
            }
            // Crossing with world up gives a horizontal perpendicular, and Random.Range(0, 2)
            // returns 0 or 1 to pick a side. A zero or vertical forward vector makes the cross
            // zero, and normalized keeps it zero, so no side offset is added.
            Vector3 spawnside = Vector3.Cross(spawnfront, Vector3.up).normalized * 2000f * (UnityEngine.Random.Range(0, 2) == 0 ? 1f : -1f);
            string[] options = wreckageclasses.Split(',');
            string chosenclass = options[UnityEngine.Random.Range(0, options.Length)];
            spawnship(chosenclass, 0, true, true, "$shipname", new Vec3(spawnroot + spawnfront + spawnside), new Vec3(), univ.center3, true, true);
            Debug.Log("Spawned wreckage " + chosenclass + "."+(spawnfront + spawnside).magnitude);
        }
    }
    /// <summary>
    /// Asks the planet for candidate points near the player and spawns one base at the first point
    /// with no ship within 4200 units. If the planet returns no points, or every point is blocked,
    /// nothing spawns on this call.
    /// </summary>
    private void _tryspawnplanetbase(PLANET_Control script, Vector3 plpos)
    {
        List<Vector3> points = script.getbasespawnpointaroundplayer(plpos);
        if(points.Count > 0)
        {
            foreach(Vector3 spawnpos in points)
            {
                bool iscollide = false;
                foreach(SHIP_Control craft in ships.Values)
                {
                    if ((craft.transf.position - spawnpos).sqrMagnitude < 4200f * 4200f)
                    {
                        iscollide = true;
                        break;
                    }
                }
                if (!iscollide)
                {
                    // The rotation looks from the spawn point toward the planet centre and then
                    // turns 90 degrees about X, aligning the base with the radial direction at
                    // that point.
                    Vector3 points2 = (script.transf.position - spawnpos);
                    Vector3 rot = (Quaternion.LookRotation(points2) * Quaternion.Euler(90f,0f,0f)).eulerAngles;
                    Vec3 rotfixed = new Vec3(rot);
                    string[] options = datactrl.gametypedata[univ.gametype].planetbaseclasses.Split(',');
                    string chosenclass = options[UnityEngine.Random.Range(0, options.Length)];
                    string basename = datactrl.basenames[UnityEngine.Random.Range(0, datactrl.basenames.Length)];
                    // Random.Range(1, 5) yields 1 to 4, so one roll in four (the value 2) gives
                    // faction 0 and the rest give faction 3.
                    int faction = UnityEngine.Random.Range(1, 5) == 2 ? 0: 3;
                    spawnship(chosenclass, faction, true, true, basename, new Vec3(spawnpos), rotfixed, univ.center3, true, true);
                    Debug.Log("Spawned planet base " + chosenclass + " " + basename);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Writes the in-game day and clock plus the real local time to the UI, but only once gamestage
    /// is above 4.
    /// </summary>
    private void updateuitime()
    {
        if (netctrl.gamestage > 4)
        {
            // playtime is reduced to a whole count of in-game minutes, then split into days of
            // 1440 minutes, hours and minutes, each zero-padded. Example: a quotient of 1500 gives
            // Day 2 (1 + 1500/1440) with 60 minutes left over, shown as 01:00.
            int time = (int)(univ.playtime / 10000 / 60 / 10);
            int day = 1 + (time) / (60 * 24);
            time %= 60 * 24;
            int hr = time / 60;
            time %= 60;
            refs.ui.daytxt.text = "Day " + day + " " + (hr < 10 ? "0" : "") + hr + ":" + (time < 10 ? "0" : "") + time;
            DateTime now = DateTime.Now;
            hr = now.Hour;
            time = now.Minute;
            refs.ui.timetxt.text = (hr < 10 ? "0" : "") + hr + ":" + (time < 10 ? "0" : "") + time;
        }
    }
    /// <summary>
    /// The theme fade and the network fixed step run in every stage, so menu music still fades.
    /// Position sync, player-stat sync, projectiles and grandparentcontrol run only from Sandbox
    /// onward, in that order.
    /// </summary>
    private void FixedUpdate()
    {
        themeupdate();
        netctrl.onFixedUpdate();
        if (netctrl.gamestage < GameStage.Sandbox)
        {
            return;
        }
        netpossyncserver();
        netpossyncserver_playerstats();
        proj_fixedupdate();
        grandparentcontrol();
    }

    private void LateUpdate()
    {
        if (netctrl.gamestage < GameStage.Sandbox)
        {
            return;
        }
        // Above a globalspeed2 of 2000, grandparentcontrol also runs after each frame's Update, in
        // addition to its FixedUpdate call.
        if(plctrl.globalspeed2 > 2000f)
        {
            grandparentcontrol();
        }
    }

    public REFERENCES_Control getrefsctrl()
    {
        return refs;
    }

    /// <summary>
    /// Queues f to run once after time seconds. Update counts the entry down by deltaTime, invokes
    /// f when it drops below zero and then removes the entry; the bool that f returns is ignored.
    /// </summary>
    public void delayrun(Func<bool> f, float time)
    {
        delayrunlist.Add(new DelayPair
        {
            f = f,
            time = time
        });
    }

    /// <summary>
    /// Editor context-menu helper that logs the number of MonoBehaviour instances and the number of
    /// Transforms under the player, the player's own included.
    /// </summary>
    [ContextMenu("COUNT GOs")]
    public void countgos()
    {
        int playergos = GetComponent<REFERENCES_Control>().pl.transf.GetComponentsInChildren<Transform>().Length;
        Debug.Log(FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None).Length.ToString() +
            "  GameObjects  out of which player has: " + playergos);
    }

    [ContextMenu("REREFERENCE")]
    public void rereference ()
    {
    }

    /// <summary>
    /// Advances every queued AnimAction by deltaTime times inversetime, so time runs from 0 to 1
    /// over the step's duration. Once time passes 1, the exact end value is applied and the entry
    /// is either removed or replaced in its slot by its resolved nextanim, which starts moving on
    /// the next frame. While the target is inactive in the hierarchy, time still advances but no
    /// in-between value is written.
    /// </summary>
    private void animupdate()
    {
        if(animations.Count > 0)
        {
            for(int i =0;i< animations.Count; i++)
            {
                AnimAction script = animations[i];
                if (script.elem != null)
                {
                    if (script.type == ANIMTYPE.MOVEFROMTO)
                    {
                        // Example: a 0.5 s step has inversetime 2, so at 60 frames per second time
                        // grows by about 0.033 per frame and the move ends after about 30 frames.
                        script.time += Time.deltaTime * script.inversetime;
                        if (script.time > 1f)
                        {
                            script.elem.localPosition = script.end;
                            if(script.nextanim == null)
                            {
                                // The post-decrement makes the next pass revisit this index, which
                                // now holds the entry that followed the removed one.
                                animations.RemoveAt(i--);
                            }
                            else
                            {
                                // initanimdata resolves the next step against the element's pose
                                // at this moment, so an offset step continues from where this one
                                // ended.
                                animations[i] = (initanimdata(script.nextanim));
                            }
                            continue;
                        }
                        else if (script.go.activeInHierarchy)
                        {
                            script.elem.localPosition = (script.start * (1f - script.time) + script.time * script.end);
                        }
                    }
                    else if (script.type == ANIMTYPE.ROTFROMTO)
                    {
                        script.time += Time.deltaTime * script.inversetime;
                        if (script.time > 1f)
                        {
                            script.elem.localEulerAngles = (script.end);
                            if (script.nextanim == null)
                            {
                                animations.RemoveAt(i--);
                            }
                            else
                            {
                                animations[i] = (initanimdata(script.nextanim));
                            }
                            continue;
                        }
                        else if (script.go.activeInHierarchy)
                        {
                            script.elem.localEulerAngles = (script.start * (1f - script.time) + script.time * script.end);
                            // Quaternion.Lerp between the precomputed startrot and endrot is
                            // written last, so it sets the final rotation for the frame.
                            script.elem.localRotation = Quaternion.Lerp(script.startrot, script.endrot, script.time);
                        }
                    }
                    else if (script.type == ANIMTYPE.SCALEFROMTO)
                    {
                        script.time += Time.deltaTime * script.inversetime;
                        if (script.time > 1f)
                        {
                            script.elem.localScale = (script.end);
                            if (script.nextanim == null)
                            {
                                animations.RemoveAt(i--);
                            }
                            else
                            {
                                animations[i] = (initanimdata(script.nextanim));
                            }
                            continue;
                        }
                        else if (script.go.activeInHierarchy)
                        {
                            script.elem.localScale = (script.start * (1f - script.time) + script.time * script.end);
                        }
                    }
                    else if (script.type == ANIMTYPE.WAIT)
                    {
                        // WAIT only lets time pass; it changes nothing on the element before
                        // handing over to its next step.
                        script.time += Time.deltaTime * script.inversetime;
                        if (script.time > 1f)
                        {
                            if (script.nextanim == null)
                            {
                                animations.RemoveAt(i--);
                            }
                            else
                            {
                                animations[i] = (initanimdata(script.nextanim));
                            }
                            continue;

                        }
                    }
                    else if (script.type == ANIMTYPE.ENABLE)
                    {
                        script.time += Time.deltaTime * script.inversetime;
                        // ENABLE and DISABLE act once, when their duration runs out, not when they
                        // start.
                        if (script.time > 1f)
                        {
                            script.elem.gameObject.SetActive(true);
                            if (script.nextanim == null)
                            {
                                animations.RemoveAt(i--);
                            }
                            else
                            {
                                animations[i] = (initanimdata(script.nextanim));
                            }
                            continue;
                        }
                    }
                    else if (script.type == ANIMTYPE.DISABLE)
                    {
                        script.time += Time.deltaTime * script.inversetime;
                        if (script.time > 1f)
                        {
                            script.elem.gameObject.SetActive(false);
                            if (script.nextanim == null)
                            {
                                animations.RemoveAt(i--);
                            }
                            else
                            {
                                animations[i] = (initanimdata(script.nextanim));
                            }
                            continue;

                        }
                    }
                }
                else
                {
                    // Unity's overloaded null check also catches a destroyed Transform, so
                    // animations on removed objects are dropped here.
                    animations.RemoveAt(i--);
                    continue;
                }
            }
        }
    }
    /// <summary>
    /// Same as the full overload with enquee false, so the animation starts at once as a new entry.
    /// </summary>
    public void addanimation(String identifier, GameObject parent, bool removeexistent)
    {
        addanimation(identifier, parent, removeexistent, false);
    }
    /// <summary>
    /// Builds AnimAction chains from the AnimData chains stored under identifier. It either starts
    /// them or, with enquee, appends them to the end of the chain already running for parent.
    /// data[0].applyto first moves parent down the hierarchy, and removeexistent then cancels
    /// whatever runs on that node. If the last AnimData of a chain has loop set, the last
    /// AnimAction links back to its head, so the chain repeats indefinitely.
    /// </summary>
    public void addanimation(String identifier, GameObject parent, bool removeexistent, bool enquee)
    {
        if (identifier == null || identifier == "")
        {
            return;
        }
        if (parent == null)
        {
            return;
        }
        if (!datactrl.animationdata.ContainsKey(identifier))
        {
            Debug.LogWarning("Unable to find animation " + identifier);
            return;
        }
        AnimData [] data = datactrl.animationdata[identifier];
        //enquee
        AnimAction lastanim = null;
        // Enqueueing needs an existing chain for parent. The code walks from that entry to its
        // tail and gives up with a warning if the walk comes back to the entry or the tail points
        // to itself, because a looping chain has no end to append to. When no chain is found, the
        // animation simply starts as a new entry.
        if (enquee)
        {
            foreach (AnimAction script in animations)
            {
                if (script.parent == parent)
                {
                    //getlast
                    AnimAction trav = script;
                    while (trav.nextanim != null)
                    {
                        trav = trav.nextanim;
                        if (trav.nextanim == script)
                        {
                            Debug.LogWarning("Can't stack an animation after a looped set of animationss.");
                            return;
                        }
                    }
                    lastanim = trav;
                    break;
                }
            }
            if (lastanim == null)
            {
                enquee = false;
            }
            else if(lastanim.nextanim == lastanim)
            {
                Debug.LogWarning("Can't stack an animation after a looped one.");
                return;
            }
        }
        //act
        long applyto = data.Length == 0 ? 0 : data[0].applyto;
        // applyto packs a path of 1-based child numbers, two decimal digits per level, with the
        // outermost level first. The first loop reverses the digit pairs so the second can peel
        // them off with % 100 in path order. Example: 302 reverses to 203, which selects child 3
        // (index 2) and then that child's child 2 (index 1).
        long reversedapplyto = 0;
        while (applyto > 0)
        {
            reversedapplyto = reversedapplyto * 100 + (applyto % 100);
            applyto /= 100;
        }
        applyto = reversedapplyto;
        while (applyto > 0)
        {
            int gotochild = (int)(applyto % 100) - 1;
            applyto /= 100;
            // A child number at or beyond childCount logs a warning and leaves parent at the level
            // reached so far.
            if (gotochild < parent.transform.childCount)
            {
                parent = parent.transform.GetChild(gotochild).gameObject;
            }
            else
            {
                Debug.LogWarning("Unable to get child node " + gotochild + " of " + parent.name + " for anim " + identifier);
            }
        }
        // Cancelling acts on the node reached through applyto, which is also the parent recorded
        // on the new actions.
        if (removeexistent)
        {
            cancelanim(parent);
        }
        for (int i = 0; i < data.Length; i++)
        {
            AnimData script = data[i];
            // Only the head is resolved by initanimdata now; later steps are resolved by
            // animupdate when they become current.
            AnimAction anim = initanimchild(parent, script, null);
            AnimAction headanim = anim;
            if (enquee)
            {
                lastanim.nextanim = anim;
            }
            else
            {
                animations.Add(initanimdata(anim));
            }
            long childid = script.childid;
            Transform lastchild = anim.elem;
            while (script.nextanim != null)
            {
                script = script.nextanim;
                // Steps on the same childid, and WAIT steps, reuse the Transform already found
                // instead of walking the path again. A step on a different child resolves a fresh
                // Transform, which then becomes the cached one.
                if (script.childid == childid || script.type == ANIMTYPE.WAIT)
                {
                    anim.nextanim = (initanimchild(parent, script, lastchild));
                }
                else
                {
                    anim.nextanim = (initanimchild(parent, script, null));
                    childid = script.childid;
                    lastchild = anim.nextanim.elem;
                }
                anim = anim.nextanim;
            }
            if (script.loop)
            {
                anim.nextanim = (headanim);
            }
        }
    }
    /// <summary>
    /// Turns one AnimData into an AnimAction bound to a Transform. It reuses cachechild when one is
    /// given; otherwise it walks childid using the same two-digit, 1-based path encoding as
    /// applyto, and a childid of 0 targets parent itself. inversetime is 1 divided by data.time, so
    /// a time of 0 gives an infinite rate and the step ends on its first update.
    /// </summary>
    private AnimAction initanimchild(GameObject parent, AnimData data, Transform cachechild)
    {
        Transform child;
        if (cachechild != null)
        {
            child = cachechild;
        }
        else
        {
            long childid = data.childid;
            child = parent.transform;
            long reversedchildid = 0;
            while (childid > 0)
            {
                reversedchildid = reversedchildid * 100 + (childid % 100);
                childid /= 100;
            }
            childid = reversedchildid;
            while (childid > 0)
            {
                int gotochild = (int)(childid % 100);
                if (gotochild > child.childCount)
                {
                    Debug.LogWarning("Unable to play animation " + data.type + " for " + child.gameObject.name + " child:" + gotochild + " childcount:" + child.childCount);
                }
                else
                {
                    child = child.GetChild(gotochild - 1);
                }
                childid /= 100;
            }
        }
        AnimAction anim = new AnimAction
        {
            type = data.type,
            elem = child,
            start = data.start,
            end = data.end,
            inversetime = 1f / data.time,
            parent = parent,
            go = child.gameObject,
        };
        return anim;
    }
    /// <summary>
    /// Converts relative and target step types into FROMTO form from the element's current local
    /// position, rotation or scale, so it must run when the step becomes active, not when it is
    /// queued. For the OFFSET types, start holds the offset; for the TO types, start holds the
    /// target value.
    /// </summary>
    private AnimAction initanimdata(AnimAction anim)
    {
        // A step whose time is above 0.5 is being replayed, as when a looped chain returns to its
        // head. It only has its time reset and keeps the start and end resolved on its first run.
        if (anim.time > 0.5f)//legacy fix
        {
            anim.time = 0f;
            return anim;
        }
        Transform child = anim.elem;
        if (anim.type == ANIMTYPE.MOVEOFFSET)
        {
            anim.end = child.localPosition + anim.start;
            anim.start = child.localPosition;
            anim.type = ANIMTYPE.MOVEFROMTO;
        }
        else if (anim.type == ANIMTYPE.ROTOFFSET)
        {
            // localEulerAngles returns 0 to 360, and each axis is shifted into -180..180 so
            // offsets and interpolation take the short way. Example: 350 becomes -10, and an
            // offset of +20 then ends at 10 instead of 370.
            Vector3 rot = child.localEulerAngles;
            if (rot.x > 180)
            {
                rot.x -= 360f;
            }
            if (rot.y > 180)
            {
                rot.y -= 360f;
            }
            if (rot.z > 180)
            {
                rot.z -= 360f;
            }
            anim.end = rot + anim.start;
            anim.start = rot;
            anim.type = ANIMTYPE.ROTFROMTO;
        }
        else if (anim.type == ANIMTYPE.SCALEOFFSET)
        {
            anim.end = child.localScale + anim.start;
            anim.start = child.localScale;
            anim.type = ANIMTYPE.SCALEFROMTO;
        }
        else if (anim.type == ANIMTYPE.MOVETO)
        {
            anim.end = (anim.start);
            anim.start = (child.localPosition);
            anim.type = ANIMTYPE.MOVEFROMTO;
        }
        else if (anim.type == ANIMTYPE.ROTTO)
        {
            Vector3 rot = child.localEulerAngles;
            if (rot.x > 180)
            {
                rot.x -= 360f;
            }
            if (rot.y > 180)
            {
                rot.y -= 360f;
            }
            if (rot.z > 180)
            {
                rot.z -= 360f;
            }
            anim.end = anim.start;
            anim.start = rot;
            anim.type = ANIMTYPE.ROTFROMTO;
        }
        else if (anim.type == ANIMTYPE.SCALETO)
        {
            anim.end = anim.start;
            anim.start = (child.localScale);
            anim.type = ANIMTYPE.SCALEFROMTO;
        }
        // Rotation steps also keep quaternion forms of start and end, which animupdate
        // interpolates between.
        if (anim.type == ANIMTYPE.ROTFROMTO)
        {
            anim.startrot = Quaternion.Euler(anim.start);
            anim.endrot = Quaternion.Euler(anim.end);
        }
        return anim;
    }
    /// <summary>
    /// Removes every top-level entry aimed at parent. Steps queued behind an entry go with it,
    /// since they can only be reached through that entry.
    /// </summary>
    public void cancelanim(GameObject parent)
    {
        for (int i = 0; i < animations.Count; i++)
        {
            if (animations[i].parent == parent)
            {
                animations.RemoveAt(i--);
            }
        }
    }
    /// <summary>
    /// Types are compared after initanimdata has converted them. A running step started as
    /// MOVEOFFSET or MOVETO, for example, is stored as MOVEFROMTO and only matches that type.
    /// </summary>
    public void cancelanimoftype(GameObject parent, ANIMTYPE animtype)
    {
        for (int i = 0; i < animations.Count; i++)
        {
            if (animations[i].parent == parent && animations[i].type == animtype)
            {
                animations.RemoveAt(i--);
            }
        }
    }
    /// <summary>
    /// True when any top-level entry targets parent; hasanim below gives the same answer.
    /// </summary>
    public bool hasanimation(GameObject parent)
    {
        foreach (AnimAction script in animations)
        {
            if (script.parent == parent)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// The FROMTO types need both a start and an end, so they are rejected here. For the other
    /// types, the single vector is passed on in the start slot, which initanimdata reads as the
    /// offset or target.
    /// </summary>
    public void addcustomanimation(ANIMTYPE type, Vector3 end, float time, GameObject parent, bool removeexistent = false)
    {
        if(type == ANIMTYPE.MOVEFROMTO || type == ANIMTYPE.ROTFROMTO || type == ANIMTYPE.SCALEFROMTO)
        {
            Debug.LogWarning("Can't create this type of anim with only one vec3:"+type + " use overload with 2 vec3");
            return;
        }
        addcustomanimation(type, end, new Vector3(), time, parent, removeexistent);
    }
    public void addcustomanimation(ANIMTYPE type, Vector3 start, float time, GameObject parent, bool removeexistent, bool enquee)
    {
        if (type == ANIMTYPE.MOVEFROMTO || type == ANIMTYPE.ROTFROMTO || type == ANIMTYPE.SCALEFROMTO)
        {
            Debug.LogWarning("Can't create this type of anim with only one vec3:" + type + " use overload with 2 vec3");
            return;
        }
        addcustomanimation(type, start, new Vector3(), time, parent, removeexistent, enquee);
    }
    public void addcustomanimation(ANIMTYPE type, Vector3 start, Vector3 end, float time, GameObject parent, bool removeexistent)
    {
        addcustomanimation(type, start, end, time, parent, removeexistent, false);
    }
    /// <summary>
    /// Animates parent's own transform with a single step. Cancelling runs before the tail lookup,
    /// so removeexistent combined with enquee finds no chain and starts the step at once as a new
    /// entry.
    /// </summary>
    public void addcustomanimation(ANIMTYPE type, Vector3 start, Vector3 end, float time, GameObject parent, bool removeexistent, bool enquee)
    {
        if (removeexistent)
        {
            cancelanim(parent);
        }
        AnimAction lastanim = enquee? getlastanimforgo(parent):null;
        if (lastanim == null)
        {
            enquee = false;
        }
        Transform child = parent.transform;
        AnimAction anim = new AnimAction
        {
            type = type,
            elem = child,
            start = start,
            end = end,
            inversetime = 1f / time,
            parent = parent,
            go = parent,
        };
        // An appended step is resolved later, when animupdate reaches it; a new entry is resolved
        // now against the current pose.
        if (enquee)
        {
            lastanim.nextanim = (anim);
        }
        else
        {
            animations.Add(initanimdata(anim));
        }
    }

    /// <summary>
    /// Returns the last step of the first chain found for parent, or null when there is none or its
    /// head loops to itself. The walk is capped at 1000 links, so a chain that cycles back to an
    /// earlier step still returns.
    /// </summary>
    private AnimAction getlastanimforgo(GameObject parent)
    {
        for(int i=0;i<animations.Count; i++)
        {
            if(animations[i].parent == parent)
            {
                if(animations[i].nextanim == animations[i])
                {
                    Debug.LogWarning("Unable to stack animations for loops since they don't end.");
                    return null;
                }
                AnimAction trav = animations[i];
                for(int g = 0; g < 1000; g++)
                {
                    if(trav.nextanim == null)
                    {
                        break;
                    }
                    trav = trav.nextanim;
                }
                return trav;
            }
        }
        return null;
    }

    public bool hasanim(GameObject parent)
    {
        for (int i = 0; i < animations.Count; i++)
        {
            if (animations[i].parent == parent)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Plays a shared AudioSource from datactrl.audiodata at the a1 volume setting, read as a
    /// percentage. This overload plays even while the source is already playing, which restarts it.
    /// It does nothing in batch mode or before data has loaded.
    /// </summary>
    public void audiomanager(String id)
    {
        if (batch.enabled)
        {
            return;
        }
        if (!datactrl.dataloaded)
        {
            return;
        }
        if(!datactrl.audiodata.TryGetValue(id, out var adata))
        {
            Debug.LogWarning("Missing audio " + id);
            return;
        }
        adata.volume = datactrl.appsettings.a1 / 100f;
        adata.Play();
    }
    /// <summary>
    /// Unlike the overload above, a source that is still playing is left alone, so the sound
    /// neither overlaps nor restarts.
    /// </summary>
    public void audiomanager(String id, bool nonoverwrite)
    {
        if (batch.enabled)
        {
            return;
        }
        if (!datactrl.audiodata.TryGetValue(id, out var adata))
        {
            Debug.LogWarning("Missing audio " + id);
            return;
        }
        if (adata.isPlaying)
        {
            return;
        }
        adata.volume = datactrl.appsettings.a1 / 100f;
        adata.Play();
    }
    public void audiomanager(String id, bool nonoverwrite, float volume)
    {
        if (batch.enabled)
        {
            return;
        }
        if (!datactrl.audiodata.TryGetValue(id, out var adata))
        {
            Debug.LogWarning("Missing audio " + id);
            return;
        }
        if (adata.isPlaying)
        {
            return;
        }
        // volume multiplies the setting: an a1 of 80 with a volume of 0.5 gives 0.4.
        adata.volume = datactrl.appsettings.a1 / 100f * volume;
        adata.Play();
    }
    public void audiomanager(String id, float pitch, float volume)
    {
        if (batch.enabled)
        {
            return;
        }
        if (!datactrl.audiodata.TryGetValue(id, out var adata))
        {
            Debug.LogWarning("Missing audio " + id);
            return;
        }
        if (adata.isPlaying)
        {
            return;
        }
        // With the suit on, pitch drops by 0.3, so a requested 1.0 plays at 0.7. The pitch stays
        // on the shared source afterwards, because the other overloads never set it.
        float suitoffset = plctrl.suiton ? 0.3f : 0f;
        adata.volume = datactrl.appsettings.a1 / 100f * volume;
        adata.pitch = pitch - suitoffset;
        adata.Play();
    }
    /// <summary>
    /// Plays a positional one-shot whose volume falls linearly with distance from the player's
    /// head. For a maxdist of 1000 and a distance of 250, the volume is 0.75; sounds beyond maxdist
    /// are not played.
    /// </summary>
    public void audiomanager3d(String id, float maxdist, Transform parent, Vector3 localpos, float time)
    {
        if (batch.enabled)
        {
            return;
        }
        if (id == null || id.Length == 0)
        {
            return;
        }
        float dist = (parent.TransformPoint(localpos) - refs.pl.head.position).magnitude;
        if (dist > maxdist)
        {
            return;
        }
        audiomanager3d(id, maxdist, (maxdist - dist) / maxdist, parent, localpos, time, 1f);
    }
    /// <summary>
    /// Creates a temporary child GameObject at localpos under parent so the sound moves with it,
    /// and copies the clip onto a new fully 3D AudioSource. The object is destroyed after time
    /// seconds whether or not the clip has finished. The huge maxDistance with linear rolloff
    /// leaves Unity's own attenuation close to none, so the passed volume sets loudness; doppler is
    /// off.
    /// </summary>
    public void audiomanager3d(String id, float maxdist, float volume, Transform parent, Vector3 localpos, float time, float pitch)
    {
        if (id == null || id == "")
        {
            return;
        }
        if (batch.enabled)
        {
            return;
        }
        float dist = (parent.TransformPoint(localpos) - refs.pl.head.position).magnitude;
        if (dist > maxdist)
        {
            return;
        }
        if (!datactrl.audiodata.TryGetValue(id, out var adata))
        {
            Debug.LogWarning("Missing audio " + id);
            return;
        }
        GameObject at = new GameObject(".");
        at.transform.parent = parent;
        at.transform.localPosition = localpos;
        AudioSource source = at.AddComponent<AudioSource>();
        source.clip = adata.clip;
        source.spatialBlend = 1f;
        source.pitch = pitch;
        source.maxDistance = 10000000000000000000f;
        source.volume = volume * datactrl.appsettings.a1 / 100f;
        source.dopplerLevel = 0f;
        source.rolloffMode = AudioRolloffMode.Linear;
        source.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
        source.Play();
        if (at != null && !at.Equals(null))
        {
            Destroy(at, time);
        }
    }
    /// <summary>
    /// Convenience form that plays the sound at parent's origin.
    /// </summary>
    public void audiomanager3d(String id, float maxdist, Transform parent, float time)
    {
        if (batch.enabled)
        {
            return;
        }
        if (id == null || id.Length == 0)
        {
            return;
        }
        audiomanager3d(id, maxdist, parent, new Vector3(0f, 0f, 0f), time);
    }
    /// <summary>
    /// Stops the named shared source if it is playing; an unknown id only logs a warning.
    /// </summary>
    public void audiomanagerstop(String id)
    {
        if (batch.enabled)
        {
            return;
        }
        if (!datactrl.audiodata.TryGetValue(id, out var adata))
        {
            Debug.LogWarning("Missing audio " + id);
            return;
        }
        if (adata.isPlaying)
        {
            adata.Stop();
        }
    }

    /// <summary>
    /// Picks themetarget once per second, and themeupdate performs the actual switch. Outside
    /// Sandbox the menu theme is chosen. Combat music wins when a ship is within 2000 units of the
    /// player, has a nonzero target type, is not disabled and belongs to a faction the player rates
    /// below 100.
    /// </summary>
    private void themecheck()
    {
        if (batch.enabled)
        {
            return;
        }
        if (netctrl.gamestage < GameStage.Sandbox)
        {
            themetarget = "thememenu";
            return;
        }
        bool combatmusic = false;
        foreach (SHIP_Control script in ships.Values)
        {
            if (script.targettype != 0 && univ.politics[plctrl.playerfaction, script.shipfaction] < 100 && !script.isdisabled)
            {
                if ((pltransf.position - script.transf.position).sqrMagnitude < 2000f * 2000f)
                {
                    combatmusic = true;
                    themetarget = "themecombat";
                    break;
                }
            }
        }
        if (!combatmusic)
        {
            // When not docked in a ship, the theme is planet if magboots is 8 and space for any
            // other value.
            if (plctrl.dockedidship == -1)
            {
                themetarget = plctrl.magboots == 8 ? "themeplanet" : "themespace";
            }
            else
            {
                SHIP_Control script = ships[plctrl.dockedidship];
                int reputation = univ.politics[plctrl.playerfaction, script.shipfaction];
                if (reputation < 100)
                {
                    themetarget = "themehostile";
                }
                else if (script.isdisabled)
                {
                    themetarget = "themewreckage";
                }
                // Ships whose class starts with "spacestation" get the station theme. Other docked
                // ships choose by reputation, with 10 or below giving the wreckage theme.
                if (script.shipclass.StartsWith("spacestation"))
                {
                    themetarget = "themestation";
                }
                else
                {
                    themetarget = reputation > 10 ? "themeship" : "themewreckage";
                }
            }
        }
    }
    
    /// <summary>
    /// Crossfades the music through themestage, which advances once per fixed update. From 0 to 50
    /// the current theme fades out, at 50 the clip is swapped, from 50 to 100 the new theme fades
    /// in, and at 100 it idles until the target changes. Volume is the a2 setting as a percentage,
    /// times 0.2, times |themestage - 50| / 50; for an a2 of 100 at stage 75 that is 0.1.
    /// </summary>
    private void themeupdate()
    {
        if (batch.enabled)
        {
            return;
        }
        if (themestage < 100)
        {
            if (themestage < 50)
            {
                // If the target reverts to the playing theme during the fade-out, the stage is
                // mirrored around 50 so the music fades back in from the same volume: stage 30 (40
                // percent) becomes 70 (also 40 percent).
                if (themetarget == themecurrent)
                {
                    themestage = 100 - themestage;
                }
            }
            else if (themestage == 50)
            {
                themecurrent = themetarget;
                if (themeobject.isPlaying)
                {
                    themeobject.Stop();
                }
                themeobject.clip = datactrl.audiodata[themecurrent].clip;
                themeobject.Play();
            }
            else
            {
                // A target change during the fade-in mirrors the stage the other way, fading out
                // from the current volume toward the next swap.
                if (themetarget != themecurrent)
                {
                    themestage = 100 - themestage;
                }
            }
            themestage++;
            themeobject.volume = (datactrl.appsettings.a2 / 100f) * 0.2f * Mathf.Abs(themestage - 50) / 50f;
        }
        else
        {
            if(themecurrent != themetarget)
            {
                themestage = 0;
            }
        }
    }
    private void discordonupdate()
    {
    }
    private void discordcommand(String type, String message1 = "", String message2 = "")
    {
    }
    public void discordtryanyway()
    {
        discordcommand("init", "Starting a game soon.", "Navigating the menu.");
    }
    /// <summary>
    /// Coroutine for the save indicator. It shows the image, waits one second, then lowers alpha
    /// from 0.5 to 0.01 over 50 fixed updates, and finally hides the image with alpha reset to 1 so
    /// the next showing starts opaque.
    /// </summary>
    private IEnumerator animsave()
    {
        WaitForFixedUpdate wait = new WaitForFixedUpdate();
        refs.menu.saveimg.SetActive(true);
        yield return new WaitForSeconds(1f);
        Image img = refs.menu.saveimg.GetComponent<Image>();
        for (int i = 50; i > 0; i-=1)
        {
            img.color = new Color(1f, 1f, 1f, (float)i / 100f);
            yield return wait;
        }
        img.color = new Color(1f, 1f, 1f, 1f);
        refs.menu.saveimg.SetActive(false);
    }
}
