/*
 * Part of the ship controller that turns ship state into console data. calcrcspositions sorts RCS
 * thruster positions into six translation slots and six rotation slots. calcnavassist derives
 * travel figures toward the current target, raising onNavAssistChanged only when a value moves
 * past its tolerance. The c_ctrl_* methods keep row 5 of systemstats (button on/off) and
 * systemstatspressable (button enabled) consistent, cascading from master buttons, and most raise
 * onButtonsChangedCommand(5). Docking runs init, then repeated telemetry, then dock or undock,
 * with both ships linked through dockship and dockport.
 */
using UnityEngine;

public partial class SHIP_Control : MonoBehaviour
{

    /// <summary>
    /// Rebuilds the thruster lists from scratch on every call. Each placed instance of an "rcs"
    /// group block adds its ship-local thrust point to slots chosen by the instance's facing
    /// direction. The method always returns true.
    /// </summary>
    bool calcrcspositions()
    {

       
        // New lists replace the old ones, so calling this again after the ship changes does not
        // leave stale or duplicate entries behind.
        for (int i1 = 0; i1<6; i1++)
        {
            rcspos.pos[i1] = new System.Collections.Generic.List<Vector3>();
            rcsrot.pos[i1] = new System.Collections.Generic.List<Vector3>();
            rcsrot.rot[i1] = new System.Collections.Generic.List<Quaternion>();

            rcspos.scale[i1] = new System.Collections.Generic.List<float>();
            rcsrot.scale[i1] = new System.Collections.Generic.List<float>();
         }

        foreach (int blockid in datactrl.groupnames["rcs"].blockids)
        {
            Data_Block block = datactrl.blockiddata[blockid];
            float scale = block.rcsthrustscale;
            // Blocks with a thrust scale below 0.1 are skipped and contribute to no slot.
            if (scale < 0.1f)
            {
                continue;
            }
            Vector3 basepos = block._rcsthrustpos;

            // Keys of scripts[blockid] are indices into cubes, one per placed instance of this
            // block type.
            foreach (int objindex in scripts[blockid].Keys)
            {
                int direction = cubes[objindex].direction;
                Transform tr = cubes[objindex].cube.transform;

                // basepos is an offset along the cube's own axes. It is turned into a world point
                // and then into transf's local space, so a basepos of (0, 0.5, 0) lands half a
                // unit along the cube's up axis.
                Vector3 pos = transf.InverseTransformPoint(tr.position + tr.right * basepos.x + tr.up * basepos.y + tr.forward *  basepos.z);


                // Facing 0/1 feeds translation slots 2–5, 2/3 feeds 0, 1, 4 and 5, and 4/5 feeds
                // 0–3, so a thruster never joins the pair of slots along its own facing. Within
                // each rotation pair the comparison is mirrored. For pos.z = -2, slot 0 gets UProt
                // and slot 1 gets DOWNrot. A coordinate of exactly 0 counts as the <= 0 side.
                if (direction == 0 || direction == 1) {

                    rcspos.pos[3].Add(pos);
                    rcspos.scale[3].Add(scale);
                    rcspos.pos[2].Add(pos);
                    rcspos.scale[2].Add(scale);

                    rcspos.pos[4].Add(pos);
                    rcspos.scale[4].Add(scale);
                    rcspos.pos[5].Add(pos);
                    rcspos.scale[5].Add(scale);

                    //z
                    rcsrot.pos[0].Add(pos);
                    rcsrot.scale[0].Add(scale);
                    rcsrot.rot[0].Add(pos.z <=0 ? DIRECTION.UProt : DIRECTION.DOWNrot);

                    rcsrot.pos[1].Add(pos);
                    rcsrot.scale[1].Add(scale);
                    rcsrot.rot[1].Add(pos.z >0 ? DIRECTION.UProt : DIRECTION.DOWNrot);

                    //x
                    rcsrot.pos[2].Add(pos);
                    rcsrot.scale[2].Add(scale);
                    rcsrot.rot[2].Add(pos.x <= 0 ? DIRECTION.UProt : DIRECTION.DOWNrot);

                    rcsrot.pos[3].Add(pos);
                    rcsrot.scale[3].Add(scale);
                    rcsrot.rot[3].Add(pos.x > 0 ? DIRECTION.UProt : DIRECTION.DOWNrot);

                    //y
                    rcsrot.pos[2].Add(pos);
                    rcsrot.scale[2].Add(scale);
                    rcsrot.rot[2].Add(pos.y > 0 ? DIRECTION.RIGHTrot : DIRECTION.LEFTrot);

                    rcsrot.pos[3].Add(pos);
                    rcsrot.scale[3].Add(scale);
                    rcsrot.rot[3].Add(pos.y <= 0  ? DIRECTION.RIGHTrot : DIRECTION.LEFTrot);

                    //yaw
                    rcsrot.pos[4].Add(pos);
                    rcsrot.scale[4].Add(scale);
                    rcsrot.rot[4].Add(pos.z <= 0 ? DIRECTION.RIGHTrot : DIRECTION.LEFTrot);

                    rcsrot.pos[5].Add(pos);
                    rcsrot.scale[5].Add(scale);
                    rcsrot.rot[5].Add(pos.z > 0 ? DIRECTION.RIGHTrot : DIRECTION.LEFTrot);

                } else if (direction == 3 || direction == 2) {

                    rcspos.pos[0].Add(pos);
                    rcspos.scale[0].Add(scale);
                    rcspos.pos[1].Add(pos);
                    rcspos.scale[1].Add(scale);

                    rcspos.pos[4].Add(pos);
                    rcspos.scale[4].Add(scale);
                    rcspos.pos[5].Add(pos);
                    rcspos.scale[5].Add(scale);



                    //z
                    rcsrot.pos[0].Add(pos);
                    rcsrot.scale[0].Add(scale);
                    rcsrot.rot[0].Add(pos.z <= 0 ? DIRECTION.UProt : DIRECTION.DOWNrot);

                    rcsrot.pos[1].Add(pos);
                    rcsrot.scale[1].Add(scale);
                    rcsrot.rot[1].Add(pos.z > 0 ? DIRECTION.UProt : DIRECTION.DOWNrot);


                    //y
                    rcsrot.pos[0].Add(pos);
                    rcsrot.scale[0].Add(scale);
                    rcsrot.rot[0].Add(pos.y > 0 ? DIRECTION.FORWARDrot : DIRECTION.BACKrot);

                    rcsrot.pos[1].Add(pos);
                    rcsrot.scale[1].Add(scale);
                    rcsrot.rot[1].Add(pos.y <= 0  ? DIRECTION.FORWARDrot : DIRECTION.BACKrot);


                    //x
                    rcsrot.pos[2].Add(pos);
                    rcsrot.scale[2].Add(scale);
                    rcsrot.rot[2].Add(pos.x <=0  ? DIRECTION.UProt : DIRECTION.DOWNrot);

                    rcsrot.pos[3].Add(pos);
                    rcsrot.scale[3].Add(scale);
                    rcsrot.rot[3].Add(pos.x >0  ? DIRECTION.UProt : DIRECTION.DOWNrot);

                    //yaw
                    rcsrot.pos[4].Add(pos);
                    rcsrot.scale[4].Add(scale);
                    rcsrot.rot[4].Add(pos.x >0  ? DIRECTION.FORWARDrot : DIRECTION.BACKrot);

                    rcsrot.pos[5].Add(pos);
                    rcsrot.scale[5].Add(scale);
                    rcsrot.rot[5].Add(pos.x <= 0  ? DIRECTION.FORWARDrot : DIRECTION.BACKrot);
                }
                else if (direction == 4 || direction == 5) {

                    rcspos.pos[0].Add(pos);
                    rcspos.scale[0].Add(scale);
                    rcspos.pos[1].Add(pos);
                    rcspos.scale[1].Add(scale);

                    rcspos.pos[3].Add(pos);
                    rcspos.scale[3].Add(scale);
                    rcspos.pos[2].Add(pos);
                    rcspos.scale[2].Add(scale);


                    //y
                    rcsrot.pos[0].Add(pos);
                    rcsrot.scale[0].Add(scale);
                    rcsrot.rot[0].Add(pos.y > 0 ? DIRECTION.FORWARDrot : DIRECTION.BACKrot);

                    rcsrot.pos[1].Add(pos);
                    rcsrot.scale[1].Add(scale);
                    rcsrot.rot[1].Add(pos.y <= 0  ? DIRECTION.FORWARDrot : DIRECTION.BACKrot);


                    //x
                    rcsrot.pos[2].Add(pos);
                    rcsrot.scale[2].Add(scale);
                    rcsrot.rot[2].Add(pos.y > 0 ? DIRECTION.RIGHTrot : DIRECTION.LEFTrot);

                    rcsrot.pos[3].Add(pos);
                    rcsrot.scale[3].Add(scale);
                    rcsrot.rot[3].Add(pos.y <=0  ? DIRECTION.RIGHTrot : DIRECTION.LEFTrot);


                    //yaw
                    rcsrot.pos[4].Add(pos);
                    rcsrot.scale[4].Add(scale);
                    rcsrot.rot[4].Add(pos.x <= 0  ? DIRECTION.BACKrot : DIRECTION.FORWARDrot);

                    rcsrot.pos[5].Add(pos);
                    rcsrot.scale[5].Add(scale);
                    rcsrot.rot[5].Add(pos.x > 0  ? DIRECTION.BACKrot : DIRECTION.FORWARDrot);


                    // For facing 4/5, slots 4 and 5 receive a second entry, decided by pos.z,
                    // after the one decided by pos.x.
                    rcsrot.pos[4].Add(pos);
                    rcsrot.scale[4].Add(scale);
                    rcsrot.rot[4].Add(pos.z > 0  ? DIRECTION.RIGHTrot : DIRECTION.LEFTrot);

                    rcsrot.pos[5].Add(pos);
                    rcsrot.scale[5].Add(scale);
                    rcsrot.rot[5].Add(pos.z <= 0 ? DIRECTION.RIGHTrot : DIRECTION.LEFTrot);
                }


                
            }
        }
        
        return true;
    }
    /// <summary>
    /// Compares freshly computed values with the navassist snapshot and stores them only when
    /// something changed. With nav assist off (systemstats[3,94] != 1) or no target, only boost,
    /// deltav, the online flag and hastarget are updated.
    /// </summary>
    void calcnavassist()
    {

        bool isdirty = false;
        int boost = Mathf.Abs(shipstats.boostreal);
        // Done in long arithmetic so the multiply by 1000 cannot overflow int. Zero consumption
        // gives 0 instead of dividing by zero. Stored 500 with consumption 20 gives 25000.
        long deltav = shipstats.h2consumption == 0 ? 0 : (gridid[5].stored * 1000L) / shipstats.h2consumption;

        // boost is an int, so the 0.5 tolerance means any change of at least 1 marks the state
        // dirty.
        if (Mathf.Abs(boost - navassist.boost) > 0.5f) {isdirty = true; navassist.boost = boost;}
        if (navassist.deltav != deltav) {isdirty = true; navassist.deltav = deltav;}
        if (navassist.navassistonline != (systemstats[3,94] == 1)) {isdirty = true; navassist.navassistonline = systemstats[3,94] == 1;}
        
        if (!(navassist.navassistonline)) {
            if (isdirty) {onNavAssistChanged?.Invoke();}
            
            return;
        }
        // A target counts only when targettr is set and targettype is nonzero.
        if (navassist.hastarget != (targettr != null && targettype !=0)) {isdirty = true; navassist.hastarget = (targettr != null && targettype !=0);}
        
        if (!(navassist.hastarget)) {
            if (isdirty) {onNavAssistChanged?.Invoke();}
           
            return;
        }



        float distance = (transf.position - targettr.transform.position).magnitude; if (targettype == 21) {distance -= 280000;}
        Vector3 currvel = rb.linearVelocity;
        float cspeed = currvel.magnitude;
        // The 0.01 floor keeps the no-booster divisions below from dividing by zero.
        float targetspd = Mathf.Max(spdthr *0.01f, 0.01f);
        float angle = Vector3.Angle(currvel, targettr.transform.position - transf.position);
        // aligned is fixed here from the velocity angle. The replacement angle on the next line,
        // used when nearly stationary, only changes the reported angle.
        bool aligned = angle < 35;
        if (cspeed < 0.001f) {angle = Vector3.Angle(transf.forward, targettr.transform.position - transf.position);}
        // The arrival radius is 50 when moving toward the target and 300 otherwise.
        bool arrived = distance < (aligned ? 50 : 300);
        bool standingby = cspeed < 0.01f;

        bool hasboosters = boost > 0.09f; 

        // Deceleration uses boost as the acceleration, or targetspd without boosters: time = v/a,
        // distance = v²/2a. With cspeed 100 and boost 10 this gives deceltime 10 and deceldist
        // 500.
        int deceltime = Mathf.RoundToInt(hasboosters ? Mathf.Min(cspeed / boost, 100000000) : Mathf.Min(cspeed / targetspd,100000000));
        int deceldist = Mathf.RoundToInt(hasboosters ? cspeed * cspeed / 2 / boost : cspeed * cspeed /2 / targetspd);
        // At zero speed the division gives infinity, which the clamp turns into 1000000.
        int liniareta = Mathf.RoundToInt(Mathf.Clamp(distance / cspeed,0,1000000));

        // d2 is the distance left after braking. Accelerating over half of it gives peak² = v² +
        // 2·a·(d2/2), with d2/2 in integer division. With distance 1500, deceldist 500, v 100 and
        // boost 10: d2 = 1000, peak = sqrt(20000) ≈ 141.
        int d2 = Mathf.RoundToInt(distance) - deceldist;
        int peakspd = Mathf.RoundToInt(Mathf.Sqrt((cspeed) * (cspeed) + ((d2 / 2) * 2 * boost)));


        // Time to reach peak speed. In the example above (141 - 100) / 10 rounds to 4. Without
        // boosters a fixed 1000000 is used.
        int timephase1 = hasboosters ? Mathf.RoundToInt((peakspd - cspeed) / boost) : 1000000;

        // Share of the trip already past the acceleration phase, in percent. In the example 100 -
        // 400 / 15 = 74, using integer division. The +1 keeps the divisor above zero.
        int procphase1 = hasboosters ? Mathf.Clamp(100 - (timephase1 * 100) / (timephase1 + deceltime + 1),0,100) : 0;




        // peakspd and boost are both ints here, so this is integer division: 141 / 10 gives 14.
        int timephase2 = hasboosters ? Mathf.RoundToInt(peakspd / boost) : 1000000;



        bool allowprint = aligned && !arrived && !standingby && hasboosters;


        // Every stored value is compared with its own tolerance. Only when something moved are the
        // network prints considered, the snapshot refreshed and the event raised.
        if (  isdirty ||
        Mathf.Abs(distance - navassist.distance) > 0.05f ||  
        Mathf.Abs(angle - navassist.angle) > 0.1f || 
        deceldist != navassist.deceldist ||
        deceltime != navassist.deceltime ||
        liniareta != navassist.liniareta ||
        Mathf.Abs(cspeed - navassist.speed) > 0.01f ||
        Mathf.Abs(boost - navassist.boost) > 0.5f ||
        timephase1 != navassist.timephase1 ||
        procphase1 != navassist.procphase1 ||
        timephase2 != navassist.timephase2 ||
        peakspd != navassist.peakspd || 
        arrived != navassist.arrived || 
        aligned != navassist.aligned ||
        hasboosters != navassist.hasboosters ||
        allowprint != navassist.allowprint  || !navassist.hastarget) {

            //reverse midway print
            if (netctrl.isserver && systemstats[3,93] == 1) {
                // On the server with systemstats[3,93] on, fires when under a second of
                // acceleration remains, the ship is aligned and option 317 is set.
                if (timephase1 < 1 && aligned && sys_get(317)) {

                    if (sys_get(313) || sys_get(314)) {
                        // Angle between the nose and the target. With option 314 it is flipped, so
                        // the check tests whether the tail points at the target. The command sends
                        // 1 when 313 is set, else 2.
                        float angle180 = Vector3.Angle(transf.forward, targettr.transform.position - transf.position);
                        if (sys_get(314)) {angle180 = 180-angle180;}
                        
                        if (angle180 < 90) {
                            networkcommand("reversemidway", sys_get(313) ? 1 : 2,null, true);
                        }
                    }
                }
            }

            //stoponarrival2 print
            if (arrived && lastspeed2<lastspeed1 && netctrl.isserver && sys_get(398)) {
                // Sent on the server once arrived while lastspeed2 is below lastspeed1 and option
                // 398 is set. The argument is 1 when 399 is set, else 0.
                networkcommand("stoponarrival2", sys_get(399) ? 1 : 0, null, true);
            }

            // This snapshot is what the next call compares against.
            navassist.distance = distance;
            navassist.angle = angle;
            navassist.deceldist = deceldist;
            navassist.deceltime = deceltime;
            navassist.liniareta = liniareta;
            navassist.speed = cspeed;
            navassist.boost = boost;
            navassist.timephase1 = timephase1;
            navassist.procphase1 = procphase1;
            navassist.timephase2 = timephase2;
            navassist.peakspd = peakspd;
            navassist.arrived = arrived;
            navassist.aligned = aligned;
            navassist.hasboosters = hasboosters;
            navassist.allowprint = allowprint;

            navassist.hastarget = true;
            onNavAssistChanged?.Invoke();
        }

    }
    /// <summary>
    /// Drives fusion buttons 7–23 in row 5, with 7 as master, and sums the pressed power steps into
    /// groupmulty[28]. The reset to 0 happens first, so every early return leaves the multiplier at
    /// 0.
    /// </summary>
    void c_ctrl_fusion()
    {
        groupmulty[28] = 0;

        // With no fusion blocks or grid 0 off, every fusion button is switched off and disabled,
        // including the master.
        if (groups["fusion"] < 1 || !gridid[0].on) {

            for (int a1 = 7;a1<24;a1++) {
                systemstatspressable[5,a1] = (systemstats[5,a1] = 0);
            }
            onButtonsChangedCommand?.Invoke(5);
            return;
        } 
        systemstatspressable[5,7] = 1;
        // Master off: everything below it is cleared and disabled, but 7 stays pressable.
        if (systemstats[5,7] == 0) {
            for (int a1 = 8;a1<24;a1++) {
                systemstatspressable[5,a1] = (systemstats[5,a1] = 0);
            }
            onButtonsChangedCommand?.Invoke(5);
            return;
        }

        
        



        // Button 8 needs grid 1 and button 9 needs grid 3. Either one is forced off when its grid
        // is down.
        bool outputon = gridid[1].on;
        bool fuelon = gridid[3].on;
        
        if (!outputon) {
            systemstats[5,8] = 0;
        }

        systemstatspressable[5,8] = outputon ? 1 : 0;
        if (!fuelon) {systemstats[5,9] = 0;}
        systemstatspressable[5,9] = fuelon ? 1 : 0;
        systemstatspressable[5,10] = 1;

        // Button 11 is enabled only while 8 is on and is forced off when 8 is off.
        systemstatspressable[5,11] = systemstats[5,8]; if (systemstats[5,8] == 0) {
            systemstats[5,11] = 0;
        }
        // Button 13 acts as a momentary switch: if it was pressed, it turns 12 off, then 13 is
        // reset.
        if (systemstats[5,13] == 1) {
            systemstats[5,12] = 0;
        }
        systemstats[5,13] = 0;
       

        // Button 12 can be pressed only with 11 and 9 both on while 12 is still off. Losing 11 or
        // 9 forces it off.
        if (systemstats[5,11] == 1 && systemstats[5,9] == 1 && systemstats[5,12] == 0) {
            systemstatspressable[5,12] = 1;
        } else {
            systemstatspressable[5,12] = 0;
        }
        if (systemstats[5,11]==0 || systemstats[5,9] == 0) {
            systemstats[5,12] = 0;
        }

        systemstatspressable[5,13] = systemstats[5,12];

        // While 12 is on, the master 7 and buttons 8–11 are locked so the chain cannot be broken
        // underneath it.
        systemstatspressable[5,7] = 1 - systemstats[5,12];

       

        systemstats[5,13] = 0;
        if (systemstats[5,12] == 1) {
            for (int a1=8;a1<12;a1++) {
                systemstatspressable[5,a1] = 0;
            }
            
        } 
        
        
        
        
        // With 12 off, power steps 14–23 are cleared. Otherwise each step is enabled only while it
        // is unpressed, so a pressed step cannot be toggled back from here.
        if (systemstats[5,12] == 0)
        {
            for (int a1 = 14;a1<24;a1++)
            {

                systemstatspressable[5,a1] = (systemstats[5,a1] = 0);
            }

        } else {
            for (int a1 = 14;a1<24;a1++)
            {

                systemstatspressable[5,a1] = 1-systemstats[5,a1];
            }
        }
        

        // Each pressed step adds its factor: step 14+i uses multyfront[i]. With 14 and 22 pressed,
        // groupmulty[28] = 0.005 + 1.0 = 1.005.
        float[] multyfront = {0.005f,0.01f, 0.02f,0.05f,0.1f,0.25f,0.5f,0.75f,1.0f,1.1f};
        for (int i = 0;i<multyfront.Length;i++)
        {
            groupmulty[28] += systemstats[5, (14+i)] == 1 ? multyfront[i] : 0;
        }
        onButtonsChangedCommand?.Invoke(5);
    }
    /// <summary>
    /// Drives singularity buttons 25–38 the same way as fusion: 25 is master, 26 needs grid 3, 27
    /// is always enabled, and 28 needs both 26 and 27. Pressed steps 29–38 sum into groupmulty[29].
    /// </summary>
    void c_ctrl_singularity()
    {

        groupmulty[29] = 0;

        if (groups["singularity"] < 1 || !gridid[0].on) {

            for (int a1 = 25;a1<39;a1++) {
                systemstatspressable[5,a1] = (systemstats[5,a1] = 0);
            }
            onButtonsChangedCommand?.Invoke(5);
            return;
        } 
        systemstatspressable[5,25] = 1;
        if (systemstats[5,25] == 0) {
            for (int a1 = 26;a1<39;a1++) {
                systemstatspressable[5,a1] = (systemstats[5,a1] = 0);
            }
            onButtonsChangedCommand?.Invoke(5);
            return;
        }

        
        
     





        bool activeon = gridid[3].on;
        
        if (!activeon) {
            systemstats[5,26] = 0;
        }

        systemstatspressable[5,26] = activeon ? 1 : 0;
        
         
        



        systemstatspressable[5,27] = 1;

        


       

        if (systemstats[5,26] == 1 && systemstats[5,27] == 1) {
            systemstatspressable[5,28] = 1;
        } else {
            systemstatspressable[5,28] = (systemstats[5,28] = 0);
        }

        if (systemstats[5,28] == 1) {
           
             // While 28 is on, the master and its two prerequisites are locked.
             systemstatspressable[5,26] = (systemstatspressable[5,27] = (systemstatspressable[5,25] = 0));
        }

        if (systemstats[5,28] == 0)
        {
            for (int a1 = 29;a1<39;a1++)
            {

                systemstatspressable[5,a1] = (systemstats[5,a1] = 0);
            }

        } else {
            for (int a1 = 29;a1<39;a1++)
            {

                systemstatspressable[5,a1] = 1-systemstats[5,a1];
            }
        }
        

        float[] multyfront = {0.005f,0.01f, 0.02f,0.05f,0.1f,0.25f,0.5f,0.75f,1.0f,1.1f};
        for (int i = 0;i<multyfront.Length;i++)
        {
            groupmulty[29] += systemstats[5, (29+i)] == 1 ? multyfront[i] : 0;
        }
        onButtonsChangedCommand?.Invoke(5);
    }
    /// <summary>
    /// Button 80 is enabled only with grid 0 on and at least one cpns or aicore block. Buttons
    /// 81–95 follow 80's state and are cleared when it is off.
    /// </summary>
    void c_ctrl_mframe() {
        systemstatspressable[5,80] = gridid[0].on && (groups["cpns"] > 0 || groups["aicore"] > 0)? 1 : 0;
        if (systemstatspressable[5,80] == 0) {
            systemstats[5,80] = 0;
        }
        for (int a=81;a<=95;a++)
        {
            systemstatspressable[5,a] = systemstats[5,80];
            if (systemstats[5,80] == 0) {
                systemstats[5,a] = 0;
            }
        }
        onButtonsChangedCommand?.Invoke(5);
    }
    /// <summary>
    /// Door buttons 50–53 are enabled only while 49 is on. This method raises no button event.
    /// </summary>
    void c_ctrl_doors() {
        for (int i=50;i<54;i++) {
            systemstatspressable[5,i] = systemstats[5,49];
        }
    }
    /// <summary>
    /// Button 64 follows button 45 and is also switched off whenever it becomes disabled.
    /// </summary>
    void c_ctrl_lpads() {
        systemstatspressable[5,64] = systemstats[5,45];
        if (systemstatspressable[5,64] == 0) {
            systemstats[5,64]=0;
        }
    }
    /// <summary>
    /// Cargo door buttons 54–55 follow button 47.
    /// </summary>
    void c_ctrl_cargodoors() {
        for (int i=54;i<56;i++) {
            systemstatspressable[5,i] = systemstats[5,47];
        }
    }
    /// <summary>
    /// Airlock buttons 59–63 follow button 58.
    /// </summary>
    void c_ctrl_airlocks() {
        for (int i=59;i<64;i++) {
            systemstatspressable[5,i] = systemstats[5,58];
        }
    }
    /// <summary>
    /// Completes a dock: 66 on, 65 off, and 67/68 enabled. It notifies scripts[14] components with
    /// CHECKDOCK and tells this ship's port it is docked. dockport must already be a key of
    /// scripts[84].
    /// </summary>
    void c_ctrl_dock_dock() {
        systemstats[5,66] = 1;
        systemstats[5,65] = 0;
        systemstatspressable[5,67] = 1;
        systemstatspressable[5,68] = 1;
        onButtonsChangedCommand?.Invoke(5);

        foreach (IComp obj in scripts[14].Values)
        {
       
            obj.cmd(CMD.CHECKDOCK,0,0);
        }


        // Plays only for the ship the player is on, or for its docking partner when button 67 is
        // on.
        if (plctrl.dockedidship == shipid || (plctrl.dockedidship == dockship && dockship > -1 && systemstats[5,67] == 1) ) {gamectrl.audiomanager("dockstart");}
    
        scripts[84][dockport].cmd(CMD.DOCKED,0,0);






         onDockUpdate?.Invoke();
    }
    /// <summary>
    /// The audio check uses dockship before it is reset to -1, so the order matters. The CHECKDOCK
    /// pass runs last so components see the cleared link. Only 65 (start docking) is left enabled.
    /// </summary>
    void c_ctrl_dock_undock() {
       
        for (int a=65;a<69;a++) {
            systemstatspressable[5,a] = systemstats[5,a] = 0;
        }
        systemstatspressable[5,65] = 1;
       
        scripts[84][dockport].pressButton(22,0,0);

        onButtonsChangedCommand?.Invoke(5);

        if (plctrl.dockedidship == shipid || (plctrl.dockedidship == dockship && dockship > -1) ) {gamectrl.audiomanager("dockend");}
        dockship = -1;
        dockport = -1;
        candock = false;
        foreach (IComp obj in scripts[14].Values)
        {
       
            obj.cmd(CMD.CHECKDOCK,0,0);
        }
       
    }
    /// <summary>
    /// Keeps dock buttons 65–68 consistent with the link. With no partner or port, all are cleared
    /// and only 65 stays enabled. When docked (66), 65 is locked and 66–68 are enabled. While
    /// docking (65) is in progress, only 66 is enabled.
    /// </summary>
    void c_ctrl_dock_check() {
       
        if (dockship<0 || dockport < 0) {
            for (int a=65;a<69;a++) {
                systemstats[5,a] = 0;
                systemstatspressable[5,a] = 0;
            }
            systemstatspressable[5,65] = 1;
            candock = false;
            dockport = -1;
            dockship = -1;
            onButtonsChangedCommand?.Invoke(5);
            return;
        }
        if (systemstats[5,66] == 1) {
            systemstats[5,65] = 0;
            systemstatspressable[5,65] = 0;
            systemstatspressable[5,67] = 1;
            systemstatspressable[5,68] = 1;
            systemstatspressable[5,66] = 1;
            onButtonsChangedCommand?.Invoke(5);
        } else {
            if (systemstats[5,65] == 1) {
                for (int a=66;a<69;a++) {
                    systemstats[5,a] = 0;
                    systemstatspressable[5,a] = 0;
                }
                systemstatspressable[5,66] = 1;
                onButtonsChangedCommand?.Invoke(5);
            }
        }     
    }
    /// <summary>
    /// Each check that fails shows a popup only when the player is aboard this ship, then returns
    /// without changing any state. The checks run in order: load finished, airlocks on, not already
    /// docked, ship target, target resolvable, ports on both ships, target not docked.
    /// </summary>
    void c_ctrl_dock_init()
    {
        if (!shipwasloaded2) {
            if (plctrl.dockedidship == shipid) {plctrl.popuptext("Error, wait for the game to load.");} return;
        }
        if (systemstats[5,58] == 0) {
            if (plctrl.dockedidship == shipid) {plctrl.popuptext("Airlocks offline.");} return;
         }
        if (systemstats[5,66] == 1) {
            if (plctrl.dockedidship == shipid) {plctrl.popuptext("Already Docked.");} return;
        }
        if (targettype == 0) {
            if (plctrl.dockedidship == shipid) {plctrl.popuptext("Target required for docking.");} return;
        }
        if (targettype != 1) {
            if (plctrl.dockedidship == shipid) {plctrl.popuptext("Can't dock with non-ship target.");} return;
        }
        SHIP_Control ship = gamectrl.ships[targetid];
        if (ship == null) {
            if (plctrl.dockedidship == shipid) {plctrl.popuptext("Unable to obtain docking telemetry.");} return;
        }
        if (ship.blockcount[84] < 1) {
            if (plctrl.dockedidship == shipid) {plctrl.popuptext("Target has no docking capability. (no dock ports)");} return;
        }
        if (blockcount[84] < 1) {
            if (plctrl.dockedidship == shipid) {plctrl.popuptext("Unable to dock. (no dock ports)");} return;
        }
        if (ship.systemstats[5,66] == 1) {
            if (plctrl.dockedidship == shipid) {plctrl.popuptext("Unable to dock. (Remote ship is already docked)");} return;
        }
        // This ship takes the first port key enumerated, while the remote loop has no break and
        // keeps the last key enumerated.
        foreach (int obj in scripts[84].Keys)
        {
        dockport = obj;
        break;
        }
        foreach (int obj in ship.scripts[84].Keys)
        {
            ship.dockport = obj;
        }
        // Both ships point at each other, so telemetry and undock on either side can find the
        // partner.
        ship.dockship = shipid;
        dockship = ship.shipid;
        systemstats[5,65] = 1;
        systemstatspressable[5,66] = 1;
        onButtonsChangedCommand?.Invoke(5);
        if (plctrl.dockedidship == shipid) {plctrl.popuptext("Docking started.");}
        foreach (IComp obj in scripts[14].Values)
        {
            obj.cmd(CMD.CHECKDOCK,0,0);
        }
        if (plctrl.dockedidship == shipid) {gamectrl.audiomanager("dockinit");}
    }
    /// <summary>
    /// Runs only while docking is in progress (65 on, 66 off) and the partner still exists. If the
    /// partner's port is gone, option 565 triggers consolectrlpanel(65).
    /// </summary>
    void c_ctrl_dock_telemetry() {
        if (systemstats[5,65] == 0) {return;}
        if (systemstats[5,66] == 1) {return;}
        if (!gamectrl.ships.ContainsKey(dockship)) {return;}

        if (!gamectrl.ships[dockship].scripts[84].ContainsKey(gamectrl.ships[dockship].dockport)) {
        if (sys_get(565)) {
            consolectrlpanel(65);
            }
            return;
        }
        if (!scripts[84].ContainsKey(dockport))
        {
            Debug.LogWarning("Missing dockport " + dockport);
            return;
        }
        SHIP_Control ship = gamectrl.ships[dockship];
        Transform t1 = cubes[dockport].cube.transform;
        Transform t2 = ship.cubes[ship.dockport].cube.transform;

        
        // Rounds the own port's local yaw to quarter turns 0–3. For 265°: 265 / 90 = 2.94, which
        // rounds to 3, giving -t2.right. For 350°: 3.89 rounds to 4, and % 4 gives 0.
        int heading = Mathf.RoundToInt((t1.localEulerAngles.y + 360) % 360 / 90) % 4;
        Vector3 rawdirection = new Vector3();

        if (heading == 1) {rawdirection = t2.right;}
        else if (heading == 2) {rawdirection = t2.forward;}
        else if (heading == 3) {rawdirection = -t2.right;}
        else if (heading == 0) {rawdirection = -t2.forward;}



        Vector3 direction = transf.InverseTransformDirection(rawdirection);

        // A direction pointing backward loses its z part and is renormalized, so the error
        // saturates sideways instead of flipping.
        if (direction.z < 0) {direction.z = 0;direction = direction.normalized;}

        
        // A unit sideways component maps to 90 degrees. A direction of (0.1, 0, 0.99) gives
        // dockrot.y = -9.
        dockrot.x = (direction.y)*90;
        dockrot.y = -(direction.x)*90;
        
        Vector3 rawup = transf.InverseTransformDirection(t2.up);
        Vector3 up = rawup.normalized - Vector3.up;
        
        // Roll error from the partner's up axis. For rawup (1, 0, 0), up = (1, -1, 0), giving 1 ·
        // 1 · 90 = 90.
        dockrot.z = Mathf.Abs(up.y) * Mathf.Sign(up.x) * 90;

        if (dockrot.x > 180 ) { dockrot.x = dockrot.x - 360; } if (dockrot.x < -180 ) { dockrot.x = dockrot.x + 360; }
        if (dockrot.y > 180 ) { dockrot.y = dockrot.y - 360; } if (dockrot.y < -180 ) { dockrot.y = dockrot.y + 360; }
        if (dockrot.z > 180 ) { dockrot.z = dockrot.z - 360; } if (dockrot.z < -180 ) { dockrot.z = dockrot.z + 360; }

        // Offset of this port from the partner port's mating point, taken 3.8 along its forward
        // and one unit against its right, in ship-local space.
        dockpos = t1.localPosition - transf.InverseTransformPoint(t2.position + t2.forward *3.8f - t2.right);


        // Docking is allowed only within 0.05 on every position axis and 0.5 degrees on every
        // rotation axis.
        candockpx = Mathf.Abs(dockpos.x) < 0.05f;
        candockpy = Mathf.Abs(dockpos.y) < 0.05f;
        candockpz = Mathf.Abs(dockpos.z) < 0.05f;
        candockrx = Mathf.Abs(dockrot.x) < 0.5f;
        candockry = Mathf.Abs(dockrot.y) < 0.5f;
        candockrz = Mathf.Abs(dockrot.z) < 0.5f;
        candock = candockpx && candockpy && candockpz && candockrx && candockry && candockrz;
        foreach (IComp obj in scripts[14].Values)
        {
       
            obj.cmd(CMD.UPDDOCK,0,0);
        }

        onDockUpdate?.Invoke();
        if (pltransf.parent == transf && plctrl.magboots == 6) {
            // Beeps only when the player is parented to this ship with magboots state 6. The
            // second argument is 6 when docking is possible, else 3 - clamp(|dockpos| / 3, 0, 2):
            // 3 units away gives 2, and 6 or more gives 1.
            gamectrl.audiomanager("dockbeep", candock ? 6 : (3 - Mathf.Clamp(Vector3.Magnitude(dockpos)/3.0f,0,2)) , 0.4f);
        }
    }
}
