/*
 * Drives this ship's movement. Per-frame player input turns into angular and linear velocity on
 * the Rigidbody, and a camera-follow mode steers the hull toward a view direction. A physics-step
 * routine adds planet pull and boosters, damps translation and rotation, detects arrival and puts
 * the body to sleep. A look-direction picker sends a target-selection network command, and
 * server-side checks gate a jump to a neighbouring sector. Thruster use adds to each grid's
 * tempconsume counter. On clients, shipmove sends refill commands in fixed chunks once a counter
 * passes its threshold. The input methods set the playerorderedrot, playerorderedrotlimit and
 * playerorderedmove timers, and shipmovefixedupdate reads them to decide when to damp.
 */
using UnityEngine;
using System;
using System.Linq;

public partial class SHIP_Control : MonoBehaviour
{
    /// <summary>
    /// Applies one frame of pilot input. Boolean key pairs become -1/0/+1 axes, and analog pitch
    /// and yaw are bounded by frame time. Rotation is applied first, then translation, then the
    /// speed cap, and finally any accumulated consumption is flushed.
    /// </summary>
    public void shipmove(Keys key)
    {
        // Opposite keys cancel, so pressing smovw and smovs together gives 1 + -1 = 0, and no
        // translation is requested on that axis.
        int smovwt = (key.smovw ? 1 : 0) + (key.smovs ? -1 : 0);
        int smovdt = (key.smovd ? 1 : 0) + (key.smova ? -1 : 0);
        int rollt = (key.rolll ? 1 : 0) + (key.rollr ? -1 : 0);
        int smovupt = (key.smovup ? 1 : 0) + (key.smovdown ? -1 : 0);
        // Pitch is inverted when the app setting p3 is 1 or 3.
        float pitch = key.pitch * ((datactrl.appsettings.p3 == 1 || datactrl.appsettings.p3 == 3) ? -1 : 1);

        // x scales per-frame amounts to a 60 fps baseline. At 60 fps x is about 1, and at 120 fps
        // it is about 0.5.
        float x = Time.deltaTime * 60;

        // Clamping mouse/joystick input to prevent extreme ship rotation on fast PCs
        key.yaw = Mathf.Clamp(key.yaw, -x, x);
        // At 144 fps the bound is about 0.42, so a large mouse delta in one frame cannot give a
        // bigger turn than the frame time allows.
        pitch = Mathf.Clamp(pitch, -x, x);

        /////////////////// Calculations of torque (rotation)
        if (rollt != 0 || Mathf.Abs(key.yaw) > 0.001f || Mathf.Abs(pitch) > 0.001f)
        {
            // Nothing rotates when both rotational thruster speeds are zero, even when input is
            // present.
            if (spdthrrotele + spdthrrotwater > 0)
            {
                // usepower adds the speed of each thruster pool whose grid still has stored more
                // than its pending tempconsume and whose consumption rate is positive. If neither
                // pool qualifies, usepower stays 0. Velocity is then unchanged, but the RCS
                // visuals, sound and playerorderedrot below still run.
                int usepower = 0;
                if (gridid[3].stored > gridid[3].tempconsume && consthrrotwater > 0)
                {
                    usepower += spdthrrotwater;
                    // Grid 3 is charged only every fourth frame, while grid 0 is charged every
                    // frame. Max(1, ...) charges at least 1 unit even when the scaled rate rounds
                    // to 0.
                    if (Time.frameCount % 4 == 0)
                    {
                        gridid[3].tempconsume += Mathf.Max(1, Mathf.RoundToInt(consthrrotwater * 0.001f * Time.deltaTime));
                    }
                }
                if (gridid[0].stored > gridid[0].tempconsume && consthrrotele > 0)
                {
                    usepower += spdthrrotele;
                    gridid[0].tempconsume += Mathf.Max(1, Mathf.RoundToInt(consthrrotele * 0.01f * Time.deltaTime));
                }

                // A sleeping body is woken first so the velocity change below takes effect.
                if (rb.IsSleeping())
                {
                    rb.WakeUp();
                }

                if (!rb.isKinematic)
                {
                    // Pitch turns about the ship's right axis (negated), yaw about up and roll
                    // about forward. Pitch and yaw were already bounded by x, and roll is
                    // multiplied by 0.5 * x, so all three shrink with shorter frames.
                    rb.angularVelocity += 0.00027555999f * usepower * (transf.right * -pitch + transf.up * key.yaw + transf.forward * rollt * 0.5f * x);
                }

                // rcsrot indices 0–5 stand for pitch +/-, roll +/- and yaw +/-. The analog axes
                // need more than 0.01 to fire an indicator.
                if (pitch > 0.01f) { rcsrot.activate(0); }
                if (pitch < -0.01f) { rcsrot.activate(1); }
                if (rollt > 0) { rcsrot.activate(2); }
                if (rollt < 0) { rcsrot.activate(3); }
                if (key.yaw > 0.01f) { rcsrot.activate(4); }
                if (key.yaw < -0.01f) { rcsrot.activate(5); }

                // The thruster sound plays only when the local player is docked in this ship.
                if (plctrl.dockedidship == shipid) { gamectrl.audiomanager("thrusters", true); }
                // A positive playerorderedrot marks recent rotation input. shipmovefixedupdate
                // damps rotation only once this value is below 0 or playerorderedrotlimit is
                // positive.
                playerorderedrot = 0.2f;
            }
        }

        /////////////////// Calculations of moving
        if (smovwt != 0 || smovdt != 0 || smovupt != 0)
        {
            /////// Moving speed power calculations
            if (spdthr > 0)
            {
                // Translation checks only grid 3's capacity. Grid 0 is not consulted here.
                if (gridid[3].stored > gridid[3].tempconsume)
                {
                    if (rb.IsSleeping())
                    {
                        rb.WakeUp();
                    }

                    /////// Speed dampening if max speed reached
                    Vector3 v = rb.linearVelocity;
                    Vector3 n = v.normalized;
                    // addvec is the velocity added this frame. For example, spdthr 1000, deltaTime
                    // 0.016 and forward input alone give 1000 * 0.001 * 0.016 = 0.016 along
                    // transf.forward.
                    Vector3 addvec = spdthr * 0.001f * Time.deltaTime * (transf.forward * smovwt + transf.up * smovupt + transf.right * smovdt);
                    if (smovwt > 0) { rcspos.activate(1); }
                    if (smovwt < 0) { rcspos.activate(0); }
                    if (smovdt > 0) { rcspos.activate(3); }
                    if (smovdt < 0) { rcspos.activate(2); }
                    if (smovupt > 0) { rcspos.activate(5); }
                    if (smovupt < 0) { rcspos.activate(4); }
                    // With the limiter flag on, a push that would take speed past 25 has its
                    // component along the current velocity removed, if that component is positive.
                    // Squared magnitudes avoid a square root. Sideways and braking input still
                    // apply. For example, v = (0,0,25) and addvec = (0.1,0,0.1) give comp 0.1 and
                    // a new addvec of (0.1,0,0).
                    if (systemstats[3, 78] == 1)
                    {
                        if ((v + addvec).sqrMagnitude > 25 * 25)
                        {
                            float comp = Vector3.Dot(addvec, n);
                            if (comp > 0)
                            {
                                addvec -= n * comp;
                            }
                        }
                    }
                    rb.linearVelocity += addvec;

                    if (plctrl.dockedidship == shipid) { gamectrl.audiomanager("thrusters", true); }
                    // Like playerorderedrot, this marks recent translation input. The
                    // stopping-translation branch in shipmovefixedupdate runs only when it is
                    // negative.
                    playerorderedmove = 0.1f;

                    if (Time.frameCount % 4 == 0)
                    {
                        gridid[3].tempconsume += Mathf.Max(1, Mathf.RoundToInt(consthr * 0.1f * Time.deltaTime * 0.04f));
                    }
                }
            }
        }

        // Speed limiter: slow the ship down while above the speed cap
        float f = rb.linearVelocity.magnitude;
        // This cap runs every frame whether or not there is input. Speed drops by deltaTime *
        // diffusers, where diffusers sums the rotational thruster speeds whose grids have
        // capacity. For example, f 30, deltaTime 0.02 and diffusers 100 give 28. With no capacity,
        // diffusers is 0 and speed is kept.
        if (systemstats[3, 78] == 1 && f > 25f)
        {
            float diffusers = 0;
            if (gridid[3].stored > gridid[3].tempconsume && consthrrotwater > 0)
            {
                diffusers += spdthrrotwater;
                gridid[3].tempconsume += Mathf.Max(1, Mathf.RoundToInt(consthrrotwater * 0.01f * Time.deltaTime));
            }
            if (gridid[0].stored > gridid[0].tempconsume && consthrrotele > 0)
            {
                diffusers += spdthrrotele;
                gridid[0].tempconsume += Mathf.Max(1, Mathf.RoundToInt(consthrrotele * 1f * Time.deltaTime));
            }
            // Max(0, ...) keeps the reduction from flipping the velocity direction.
            rb.linearVelocity = rb.linearVelocity.normalized * Mathf.Max(0, f - Time.deltaTime * diffusers);
        }

        if (Input.GetKeyDown(KeyCode.Tab))
        {
            Cursor.lockState = CursorLockMode.Locked;
        }

        // Refill moving grids if consumed fuel
        if (!netctrl.isserver)
        {
            // On clients, consumption over each threshold is reported as a negative refill of one
            // chunk, and that chunk is taken off the counter. The remainder carries over, so 1250
            // sends -1000 and leaves 250. At most one chunk per grid is sent each frame.
            if (gridid[3].tempconsume > 1000)
            {
                networkcommand("refill_water", -1000, null, true);
                gridid[3].tempconsume -= 1000;
            }
            if (gridid[0].tempconsume > 100)
            {
                networkcommand("refill_aux", -100, null, true);
                gridid[0].tempconsume -= 100;
            }
            if (gridid[5].tempconsume > 1000)
            {
                networkcommand("refill_h2", -1000, null, true);
                gridid[5].tempconsume -= 1000;
            }
            if (gridid[2].tempconsume > 1000)
            {
                networkcommand("refill_pl", -1000, null, true);
                gridid[2].tempconsume -= 1000;
            }
        }
    }

    /// <summary>
    /// Picks a target in the camera's view. A direct raycast hit on an asteroid or another ship
    /// wins first. Otherwise the candidate closest to the camera's forward direction is chosen from
    /// planets, asteroid locations, markers, in-range asteroids and ships.
    /// </summary>
    public void shipmoveaim()
    {
        // Targeting is refused while systemstats[7,53] is 0 or sensorrange is below 10.
        if (systemstats[7, 53] == 0 || sensorrange < 10)
        {
            plctrl.popuptext("Sensors offline. Power up the antenna first.");
            return;
        }

        RaycastHit hit;        
        GameObject wtt = null;
        Transform cam = refs.pl.head;
        // The ray starts 10 units in front of the head, reaches up to 4000 units, and hits only
        // the listed layers.
        if (Physics.Raycast(cam.position + cam.forward * 10f, cam.forward, out hit, 4000f, LayerMask.GetMask("ShipHull", "ShipInt", "ShipIntNoCol", "Asteroid", "Shield")))
        {
            wtt = hit.transform.gameObject;
        }
        int ltype = 0;
        int lid = -1;
        // maxangle is a dot-product threshold. A candidate must have cosine above 0.995, about 5.7
        // degrees off the view axis, to be picked.
        float maxangle = 0.995f;
        if (wtt != null)
        {
            if(wtt.name.StartsWith("ASTEROIDCOMP"))
            {
                // The asteroid id is parsed from the parent's name after its first '-'.
                networkcommand("settargetstaticasteroid", int.Parse(wtt.transform.parent.name.Split('-')[1]), null, true);
                return;
            }
            if (wtt.name.StartsWith("ASTEROID-"))
            {
                networkcommand("settargetasteroid", int.Parse(wtt.name.Split('-')[1]), null, true);
                return;
            }
            // From a SUBCOMP hit, the code climbs parents, at most 100 levels, until it reaches an
            // object whose name starts with COMP.
            if(wtt.name.StartsWith("SUBCOMP"))
            {
                wtt = wtt.transform.parent.gameObject;
                for (int i = 0; i < 100; i++)
                {
                    if (wtt.name.StartsWith("COMP"))
                    {
                        break;
                    }
                    wtt = wtt.transform.parent.gameObject;
                }
            } 
            // Each of the following checks climbs a fixed number of levels by name prefix: COMP,
            // WALL, DECK and HULL go up one level, and SHIELD goes up two. A hit on any of these
            // parts can therefore end at a SHIP-named root.
            if (wtt.name.StartsWith("COMP"))
            {
                wtt = wtt.transform.parent.gameObject;
            }
            if (wtt.name.StartsWith("SHIELD")) 
            {
                wtt = wtt.transform.parent.parent.gameObject;
            }
            if (wtt.name.StartsWith("WALL") || wtt.name.StartsWith("DECK"))
            {
                wtt = wtt.transform.parent.gameObject;
            }
            if (wtt.name.StartsWith("HULL"))
            {
                wtt = wtt.transform.parent.gameObject;
            } 
            // Only a ship other than this one (by object name) is targeted directly. A hit on the
            // own ship falls through to the direction search.
            if (wtt.name.StartsWith("SHIP") && wtt.name != name)
            {
                networkcommand("settargetship", wtt.GetComponent<SHIP_Control>().shipid, null, true);
                return;
            }
        }

        // maxangle carries across all five loops, so a later category replaces the current pick
        // only when it is strictly more aligned. Ties go to the earlier category.
        foreach (PLANET_Control pla in gamectrl.planets.Values) // Simplified 'piloting' to auto-select just the planet you looking at
        {
            float angle = Vector3.Dot(cam.forward, (pla.transf.position - cam.position).normalized);
            if (angle > maxangle)
            {
                ltype = 21;
                lid = pla.planetindex;
                maxangle = angle;
            }
        }

        foreach (Transform asteroidloc in gamectrl.asteroidlocations) // Simplified 'piloting'
        {
            float angle = Vector3.Dot(cam.forward, (asteroidloc.position - cam.position).normalized);
            if (angle > maxangle)
            {
                ltype = 22;
                lid = int.Parse(asteroidloc.name.Split('-')[1]);
                maxangle = angle;
            }
        }

        foreach (Active_Marker mark in gamectrl.markers.Values)
        {
            // Markers with an empty image are never candidates.
            if (mark.image.Length > 0)
            {
                float angle = Vector3.Dot(cam.forward, (mark.transf.position - cam.position).normalized);
                if (angle > maxangle)
                {
                    ltype = 20;
                    lid = mark.id;
                    maxangle = angle;
                }
            }
        }
        foreach (Active_Asteroid ast in gamectrl.asteroids.Values) // Simplified 'piloting'
        {
            // Asteroids and ships must be within sensorrange, compared as squared distances. Space
            // stations skip the range check.
            if ((ast.transf.position - cam.position).sqrMagnitude < sensorrange * sensorrange)
            {
                float angle = Vector3.Dot(cam.forward, (ast.transf.position - cam.position).normalized);
                if (angle > maxangle)
                {
                    ltype = 18;
                    lid = ast.id;
                    maxangle = angle;
                }
            }            
        }
        foreach (SHIP_Control ship in gamectrl.ships.Values) // Simplified 'piloting'
        {
            if (ship.shipid != shipid)
            {
                if ((ship.transf.position - cam.position).sqrMagnitude < sensorrange * sensorrange || ship.shipclass == "spacestation")
                {
                    float angle = Vector3.Dot(cam.forward, (ship.transf.position - cam.position).normalized);
                    if (angle > maxangle)
                    {
                        ltype = 1;
                        lid = ship.shipid;
                        maxangle = angle;
                    }
                }
            }
        }

        // ltype 0 means no candidate was within the cone, and settargetship is then sent with lid
        // -1. The other codes are 1 ship, 18 asteroid, 20 marker, 21 planet and 22 asteroid
        // location.
        if (ltype == 0)
        {
            networkcommand("settargetship", lid, null, true);
        }
        if (ltype == 1)
        {
            networkcommand("settargetship", lid, null, true);
        }
        if (ltype == 18)
        {
            networkcommand("settargetasteroid", lid, null, true);
        }
        if (ltype == 21)
        {
            networkcommand("settargetplanet", lid, null, true);
        }
        if (ltype == 22)
        {
            networkcommand("settargetafield", lid, null, true);
        }
        if (ltype == 20)
        {
            networkcommand("settargetmarker", lid, null, true);
        }
    }

    /// <summary>
    /// Rotates ship towards a player-controlled camera direction.
    /// Calculates the angular difference between the ship's current orientation and the camera's forward/up vectors,
    /// then applies appropriate angular velocity to smoothly align the fuselage direction with the camera view.
    /// Uses thruster power to maintain rotation, preventing excessive angular speed and controlling visual alignment.
    /// Also manages resource consumption and RCS thruster activation.
    /// </summary>
    public void shipmove_rotatetocam()
    {
        // rdpersplace gives the view orientation the hull should match.
        Transform cam = rdpersplace;

        // This value is later divided by 60, so the applied step equals Time.deltaTime.
        float deltatime = 60f * Time.deltaTime;
        
        // Each cross product is zero when its two axes line up. Their sum gives the turn axis, and
        // its magnitude measures how far the hull is from the view orientation.
        Vector3 vectdiffright = Vector3.Cross(-cam.forward, transf.forward);
        Vector3 vectdiffup = Vector3.Cross(-cam.up, transf.up);
        Vector3 vectdiff = vectdiffright + vectdiffup;
        float difference = vectdiff.magnitude;

        Vector3 currspeed = rb.angularVelocity;
        float currspeedmag = currspeed.magnitude;
        // genforce is the rotational speed of the pools whose grids have capacity, capped at 150.
        int genforce = Mathf.Min(150, ((gridid[0].stored > gridid[0].tempconsume && consthrrotele > 0 ? spdthrrotele : 0) + (gridid[3].stored > gridid[3].tempconsume && consthrrotwater > 0 ? spdthrrotwater : 0)));
        // alignfactor averages the forward and up dot products: 1 means fully aligned and -1 means
        // opposite. _alignfactor keeps the previous call's value, so a positive alignfactordiff
        // means the hull is getting closer.
        float alignfactor = (Vector3.Dot(cam.forward, transf.forward) + Vector3.Dot(cam.up, transf.up)) / 2f;
        float alignfactordiff = alignfactor - _alignfactor;
        _alignfactor = alignfactor;

        // Below a misalignment of 0.001 nothing is applied, and the rotation timers are left as
        // they are. Otherwise the step is multiplied by 0.1 when angular speed exceeds 0.8. It is
        // multiplied by -0.9, which brakes, when closing in past alignment 0.95 faster than 0.3.
        // It is multiplied by 0.1 again past alignment 0.99 above speed 0.1.
        if (difference > 0.001)
        {
            // A full step is used above misalignment 0.006 and a tenth of it below. For example,
            // genforce 150, deltaTime 0.016 and u 1 add 150 / 50 * 0.016 = 0.048 to angular
            // velocity along the turn axis.
            float u = difference > 0.006f ? 1f : 0.1f;

            // Angular velocity plus torque towards the camera direction, scaled down near alignment and at high angular speed
            Vector3 ang = currspeed + vectdiff.normalized * genforce / 50f * (deltatime / 60) * u * (currspeedmag > 0.8f ? 0.1f : 1)
                            * (alignfactordiff > 0 && alignfactor > 0.95f && currspeedmag > 0.3f ? -0.9f : 1) * (alignfactor > 0.99f && currspeedmag > 0.1f ? 0.1f : 1);

            if (!rb.isKinematic)
            {
                rb.angularVelocity = ang;
            }

            // Charging follows the same rates as manual rotation: grid 3 every fourth frame and
            // grid 0 every frame.
            if (gridid[3].stored > gridid[3].tempconsume && consthrrotwater > 0)
            {
                if (Time.frameCount % 4 == 0)
                {
                    gridid[3].tempconsume += Mathf.Max(1, Mathf.RoundToInt(consthrrotwater * 0.001f * Time.deltaTime));
                }
            }
            if (gridid[0].stored > gridid[0].tempconsume && consthrrotele > 0)
            {
                gridid[0].tempconsume += Mathf.Max(1, Mathf.RoundToInt(consthrrotele * 0.01f * Time.deltaTime));
            }
            if (rb.IsSleeping())
            {
                rb.WakeUp();
            }

            // The indicators follow the world-space components of the new angular velocity.
            if (ang.y > 0.01f) { rcsrot.activate(0); }
            if (ang.y < -0.01f) { rcsrot.activate(1); }
            if (ang.z > 0) { rcsrot.activate(2); }
            if (ang.z < 0) { rcsrot.activate(3); }
            if (ang.x > 0.01f) { rcsrot.activate(4); }
            if (ang.x < -0.01f) { rcsrot.activate(5); }

            if (plctrl.dockedidship == shipid) { gamectrl.audiomanager("thrusters", true); }
            playerorderedrot = 0.2f;
            // A positive playerorderedrotlimit lets the fixed-step damping run while this mode is
            // active, with its force capped at 150.
            playerorderedrotlimit = 0.2f;
        }
    }

    /// <summary>
    /// Handles ship movement and rotation during fixed time steps, including gravity/planet attraction, boosters, thrusters, RCS, and angular damping.
    /// Manages player control states and synchronizes visual and coordinate transforms when moving.
    /// Applies forces and torques to the ship's Rigidbody based on current system statuses and boosts.
    /// </summary>
    private void shipmovefixedupdate()
    {
        // ismoving follows the Rigidbody's awake state. On a change either way, the transform is
        // resynced from the body and the navigation display is refreshed.
        bool ismovingbackup = ismoving;
        ismoving = !rb.IsSleeping();

        // Transfer transform of the ship's coordinates from the Rigidbody when it wakes up or falls asleep
        if (ismoving != ismovingbackup)
        {
            transf.position = rb.position;
            transf.rotation = rb.rotation;
            cockpitupdate("upddispnavi");
        }

        // Planet Attraction
        float maxspeed = 3.4028235e+37f;
        if (planettransform != null)
        {
            // The planet pull is -0.1 per step at squared speed under 2 and -1 otherwise. It is
            // added along the planet-to-ship direction, so its negative sign pulls toward the
            // planet. Inside the atmosphere (disttoatmosphere < 0) and above speed 340, velocity
            // is also scaled by 0.996 each step.
            float speedsc = rb.linearVelocity.sqrMagnitude;
            float planetattr = -0.02f * (speedsc < 2 ? 5 : 50);
            Vector3 v = rb.linearVelocity + (transf.position - planettransform.position).normalized * planetattr;
            if (disttoatmosphere < 0 && speedsc > 340 * 340)
            {
                v *= 0.996f;
            }
            if (!rb.isKinematic)
            {
                rb.linearVelocity = v;
            }
        }

        float t = Time.fixedDeltaTime;
        
        // Boosters
        if (systemstats[3, 17] == 1 && Mathf.Abs(spdboost) > 0)
        {
            // Boosters push along transf.up when systemstats[3,15] or [3,16] is set, and otherwise
            // along forward. For example, spdboost 100 and fixed step 0.02 add 2 per step.
            Vector3 addvec = (systemstats[3, 15] == 1 || systemstats[3, 16] == 1 ? transf.up : transf.forward) 
                        * Mathf.Min(spdboost, maxspeed * 50) * t;

            if (rb.IsSleeping())
            {
                rb.WakeUp();
            }
            rb.linearVelocity += addvec;
        }

        // Engines
        if (ismoving)
        {
            /////// Stop sounds if no boosters/pl boosters
            if (plctrl.dockedidship == shipid)
            {
                // Booster sounds are chosen only for the docked local player. The
                // systemstats[3,12] sound has priority over the [3,11] one.
                if (systemstats[3, 17] == 1)
                {
                    if (systemstats[3, 12] == 1)
                    {
                        gamectrl.audiomanager("plboosters", true, 2f);
                    }
                    else if (systemstats[3, 11] == 1)
                    {
                        gamectrl.audiomanager("boosters", true, 2f);
                    }
                }
                else
                {
                    // Small chance to disable boosters sound
                    if (UnityEngine.Random.Range(0, 5) == 1)
                    {
                        // Random.Range(0, 5) returns 0–4, so the booster sounds stop with a 1-in-5
                        // chance each fixed step while boosters are off.
                        gamectrl.audiomanagerstop("boosters");                        
                        gamectrl.audiomanagerstop("plboosters");
                    }
                }
            }

            /////// Stopping translation mode
            float v = rb.linearVelocity.magnitude;

            // Automatic braking needs boosters off, no recent translation input, the
            // systemstats[3,76] flag set and positive spdthr. For example, spdthr 1000 and step
            // 0.02 take 0.02 off speed each step.
            if (systemstats[3, 17] == 0 && playerorderedmove < 0 && systemstats[3, 76] == 1 && spdthr > 0)
            {
                v = rb.linearVelocity.magnitude;
                float reduce = t * spdthr * 0.001f;

                if (!rb.isKinematic)
                {
                    // If difference smaller than diffusers power, reset to 0
                    if (v < reduce)
                    {
                        rb.linearVelocity = new Vector3(0.0f, 0.0f, 0.0f);
                    }
                    // Otherwise do linear speed reduction to make it visible
                    else
                    {
                        rb.linearVelocity = rb.linearVelocity.normalized * Mathf.Max(0, v - reduce);
                    }
                }

                // ShipHUD helpers
                Vector3 loc = transf.InverseTransformDirection(rb.linearVelocity);
                // Indices here are the reverse of those for input in shipmove. Forward drift (z >
                // 0) fires 0, while forward input fires 1, so the indicators show thrusters
                // opposing the current motion.
                if (loc.x > 0.01f) { rcspos.activate(2); }
                if (loc.x < -0.01f) { rcspos.activate(3); }
                if (loc.y > 0.01f) { rcspos.activate(4); }
                if (loc.y < -0.01f) { rcspos.activate(5); }
                if (loc.z > 0.01f) { rcspos.activate(0); }
                if (loc.z < -0.01f) { rcspos.activate(1); }
            }

            /////// Stopping rotation mode
            if (playerorderedrot < 0 || playerorderedrotlimit > 0)
            {
                // Rotation damping also needs the systemstats[3,77] flag set.
                if (systemstats[3, 77] == 1)
                {
                    if (spdthrrotele + spdthrrotwater > 0)
                    {
                        float angv = rb.angularVelocity.magnitude;
                        // While the camera-follow timer is positive, the force is capped at 150 to
                        // match that mode. For example, force 200 and step 0.02 give a reduction
                        // of 0.02 per step.
                        int generatedforce = playerorderedrotlimit > 0 ? Mathf.Min(150, (spdthrrotele + spdthrrotwater)) 
                                                : spdthrrotele + spdthrrotwater;
                        float reduce = t * 0.005f * generatedforce;

                        if (!rb.isKinematic)
                        {
                            // If difference smaller than diffusers power, reset to 0
                            if (angv < reduce)
                            {
                                rb.angularVelocity = new Vector3(0.0f, 0.0f, 0.0f);
                            }
                            // Otherwise do linear speed reduction to make it visible
                            else
                            {
                                rb.angularVelocity = rb.angularVelocity.normalized * Mathf.Max(0, angv - reduce);
                            }
                        }

                        // ShipHUD helpers
                        Vector3 loc = transf.InverseTransformDirection(rb.angularVelocity);
                        // As with translation, these indices show thrusters opposing the current
                        // spin.
                        if (loc.x > 0.01f) { rcsrot.activate(0); }
                        if (loc.x < -0.01f) { rcsrot.activate(1); }
                        if (loc.y > 0.01f) { rcsrot.activate(5); }
                        if (loc.y < -0.01f) { rcsrot.activate(4); }
                        if (loc.z > 0.01f) { rcsrot.activate(3); }
                        if (loc.z < -0.01f) { rcsrot.activate(2); }
                    }
                }
            }

            /////// Stop on arrival (only if client is offline or it is a multiplayer server and player or npc is still controlling it)
            // Detector of a dampened velocity of ship behaviour
            if (!netctrl.ismultiplayer || (netctrl.ismultiplayer && netctrl.isserver && !iscontrolledbyclient) || (!netctrl.isserver && iscontrolledbyself))
            {
                // lastspeed1–4 hold the speeds of the last four moving steps, with 1 the newest.
                // The command fires when speed fell 4→3→2 and then rose 2→1→now, for example 5, 4,
                // 3, 3.5 and then 4. It also needs sys_get(390) and more than 1000000 Utils.now
                // units since driving started. The argument is 0 or 10 plus 0 or 1, from flags 391
                // and 392.
                if ((lastspeed4 > lastspeed3) && (lastspeed3 > lastspeed2) && (lastspeed1 > lastspeed2) && (v > lastspeed1) && sys_get(390) && (Utils.now - plctrl.stampstarteddriving > 1000000))
                {
                    networkcommand("stoponarrival1", (sys_get(391) ? 0 : 10) + (sys_get(392) ? 1 : 0), "", true);
                }
            }
            // The history shifts on every moving step regardless of the gate above, so it stays
            // current on every peer.
            lastspeed4 = lastspeed3;
            lastspeed3 = lastspeed2;
            lastspeed2 = lastspeed1;
            lastspeed1 = v;

            /////// Stopping ship with small velocities to reduce drift & sleeping rigidbody micro ajustements
            bool isstopmoving = false;
            // Squared speed under 1e-9, that is speed under about 3.2e-5, is zeroed. When angular
            // speed is also below the limit, the body is put to sleep. On the next step ismoving
            // flips and the transform resyncs.
            if (rb.linearVelocity.sqrMagnitude < 1e-09f)
            {
                if (!rb.isKinematic)
                {
                    rb.linearVelocity = new Vector3(0.0f, 0.0f, 0.0f);
                }
                isstopmoving = true;
            }
            if (rb.angularVelocity.sqrMagnitude < 1e-09f)
            {
                if (!rb.isKinematic)
                {
                    rb.angularVelocity = new Vector3(0.0f, 0.0f, 0.0f);
                }
                if (isstopmoving)
                {
                    rb.Sleep();
                }
            }

            /////// Transfer transform of ship coordinates from the moving Rigidbody
            transf.position = shiprb.position;
            transf.rotation = shiprb.rotation;
        }
    }

    /// <summary>
    /// Server-only. Shows the popup locally and, when sending is possible, broadcasts it to clients
    /// as a chat popup.
    /// </summary>
    private void popuptextforall(string text)
    {
        if (!netctrl.isserver) { Debug.Log("Call popuptextforall server side only"); return; }

        plctrl.popuptext(text);
        if (netctrl.cansend)
        {
            netctrl.sendtoclients(new Msg_10_Chat { popup = true, text = text });
        }
    }

    /// <summary>
    /// Server-only jump gate. Each failed check shows a popup to everyone, plays an alert for the
    /// docked local player, and returns before any cost is charged.
    /// </summary>
    private void tryjump()
    {
        if (!netctrl.isserver) { return; }

        // The scenario flag blocks jumps. The message is also sent with sendtorest, limited to
        // players in this ship.
        if (datactrl.gametypedata[gamectrl.univ.gametype].preventmfmjumps)
        {
            popuptextforall("MFM Jumps disabled in this scenario.");
            if (netctrl.cansend)
            {
                netctrl.sendtorest(new Msg_10_Chat { text = "MFM Jumps disabled in this scenario.", onlyifinship = shipid, popup = true });
            }
            return;
        }


        // Neighbour slot i sits 10000 units away: 0 toward +z, 1 toward +x, 2 toward -z and 3
        // toward -x. Its height is pz * 6000 - 3100, so pz 1 puts it 2900 up. The nose must be
        // within 3 degrees of that point. The loop does not break, so a later match overwrites
        // nextsector.
        SectorPosition[] secpos = gamectrl.galaxymap.sectors;
        int sectorid = gamectrl.univ.currentsector;
        int nextsector = -1;

        for (int i = 0; i < secpos[sectorid].neighbors.Length; i++)
        {
            if (secpos[sectorid].neighbors[i] != -1)
            {
                SectorPosition nextsect = secpos[secpos[sectorid].neighbors[i]];
                Vector3 b = transf.position + new Vector3(i == 3 ? -10000 : i == 1 ? 10000 : 0, nextsect.pz * 6000 - 3000 - 100, i == 2 ? -10000 : i == 0 ? 10000 : 0);
                if (Vector3.Angle(transf.forward, b - transf.position) < 3)
                {

                    // When the current sector has no cleared wave and wavescore is above 1, the
                    // destination must be a known sector with at least one cleared wave. Otherwise
                    // the jump is refused. With wavescore 1 or below, the jump passes.
                    if (gamectrl.univ.currentsectorref.wavescleared < 1)
                    {
                        Stored_Sector[] sect1 = gamectrl.univ.sectors;
                        bool flag = false;
                        for (int i2 = 0; i2 < sect1.Length; i2++)
                        {
                            if (sect1[i2].sectorid == nextsect.index)
                            {
                                if (sect1[i2].wavescleared < 1 && gamectrl.univ.currentsectorref.wavescore > 1)
                                {
                                    popuptextforall("Just passing by? Nope, defeat at least one wave.");
                                    if (plctrl.dockedidship == shipid)
                                    {
                                        gamectrl.audiomanager("redalert");
                                    }
                                    return;
                                }
                                flag = true;
                                break;
                            }
                        }
                        if (!flag && gamectrl.univ.currentsectorref.wavescore > 1)
                        {
                            popuptextforall("Just passing by? Nope, defeat at least one wave.");
                            if (plctrl.dockedidship == shipid)
                            {
                                gamectrl.audiomanager("redalert");
                            }
                            return;
                        }
                    }
                    nextsector = nextsect.index;
                }
            }
        }

        if (nextsector < 0)
        {
            popuptextforall("No sector ahead. Allign your ship!");
            if (plctrl.dockedidship == shipid)
            {
                gamectrl.audiomanager("redalert");
            }
            return;
        }

        // Jumping needs 5,000,000 stored in grid 2. The message shows stored / 1000 against 5000.
        if (gridid[2].stored < 5000000)
        {
            popuptextforall("Insufficient avialable plasma(" + (gridid[2].stored / 1000).ToString() + "/5000KW), build a plasma buffer to store more.");
            if (plctrl.dockedidship == shipid)
            {
                gamectrl.audiomanager("redalert");
            }
            return;
        }

        // Every in-use multiplayer player must be docked in this ship or in a vehicle docked to
        // it. Players docked nowhere (both ids -1) pass.
        foreach (NETWORK_Control.MPPlayer mpplayer in netctrl.mpplayers)
        {
            if (mpplayer.inuse)
            {
                if ((mpplayer.dockedshipid > -1 && mpplayer.dockedshipid != shipid) || (mpplayer.dockedvehiid > -1 && gamectrl.vehicles[mpplayer.dockedvehiid].dockedid != shipid))
                {
                    popuptextforall("I will not leave anyone behind!");
                    if (plctrl.dockedidship == shipid)
                    {
                        gamectrl.audiomanager("redalert");
                    }
                    return;
                }
            }
        }        
        // The same rule is applied to the local player.
        if ((plctrl.dockedidship > -1 && plctrl.dockedidship != shipid) || (plctrl.dockedidvehicle > -1 && gamectrl.vehicles[plctrl.dockedidvehicle].dockedid != shipid))
        {
            popuptextforall("Everyone must be inside the ship.");
            if (plctrl.dockedidship == shipid)
            {
                gamectrl.audiomanager("redalert");
            }
            return;
        }

        engiupdate("check3");

        // The 5,000,000 cost is added to grid 2's pending consumption, upkeep is recalculated, and
        // then the jump to nextsector in the current galaxy starts.
        gridid[2].tempconsume += 5000000;
        calculateupkeep();
        gamectrl.mfmjump(shipid, nextsector, gamectrl.univ.currentgalaxy);
        return;
    }

    /// <summary>
    /// Uses the same alignment geometry as tryjump, with no side effects. It returns the first
    /// aligned neighbour's sector index, -10 when the wave rule blocks, and -1 when no neighbour is
    /// within 3 degrees. Unlike tryjump, wavescore is not consulted.
    /// </summary>
    private int checkcanjump()
    {
        SectorPosition[] secpos = gamectrl.galaxymap.sectors;
        int sectorid = gamectrl.univ.currentsector;

        for (int i = 0; i < secpos[sectorid].neighbors.Length; i++)
        {
            if (secpos[sectorid].neighbors[i] != -1)
            {
                SectorPosition nextsect = secpos[secpos[sectorid].neighbors[i]];
                Vector3 b = transf.position + new Vector3(i == 3 ? -10000 : i == 1 ? 10000 : 0, nextsect.pz * 6000 - 3000 - 100, i == 2 ? -10000 : i == 0 ? 10000 : 0);
                if (Vector3.Angle(transf.forward, b - transf.position) < 3)
                {
                    if (gamectrl.univ.currentsectorref.wavescleared < 1)
                    {
                        Stored_Sector[] sect1 = gamectrl.univ.sectors;
                        bool flag = false;
                        for (int i2 = 0; i2 < sect1.Length; i2++)
                        {
                            if (sect1[i2].sectorid == nextsect.index)
                            {
                                if (sect1[i2].wavescleared < 1)
                                {
                                    return -10;
                                }
                                flag = true;
                                break;
                            }
                        }
                        if (!flag)
                        {
                            return -10;
                        }
                    }
                    return nextsect.index;
                }
            }
        }
        return -1;
    }
}
