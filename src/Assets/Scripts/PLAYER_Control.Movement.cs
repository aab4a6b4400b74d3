/*
 * Applies one frame of player movement and camera look, choosing its behaviour from the magboots
 * mode value. It first does a planet scan every 30th frame, which refreshes atmosphere, oxygen and
 * planet fields and can force a mode change, lift the player out of the ground or flag lava. A
 * chain of checks then moves the player between modes using the ground distance and what the
 * player is looking at. One mode branch then turns key input into rigidbody force, torque or
 * direct transform changes. A lava contact found by the scan ends the frame by killing the player.
 */
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.UI;
using UnityEngine.Profiling;
using static NETWORK_Control;

public partial class PLAYER_Control : MonoBehaviour
{
    void playermove()
    {

        // Look sensitivity comes from the settings value divided by ten, so a setting of 20
        // doubles every look rotation and look torque below.
        float sensmulty = datactrl.appsettings.p2 / 10f;

        // Scales per-frame forces by frame time, taking 60 fps as the baseline: at 60 fps
        // deltaTime is about 0.0167, giving 1, and at 30 fps it gives 2. Forces that are not
        // multiplied by this value (jumps, some torques) push harder per second at higher frame
        // rates.
        float physicstime = 60 * Time.deltaTime;

        // This is local and is only set during the 30-frame scan, so the lava kill at the end of
        // the method can only happen on scan frames.
        bool pisinlava = false;

        // The planet scan runs on one frame in 30, once the game stage is past 4. The atmosphere,
        // oxygen and planet id fields written here keep their values on the frames in between.
        if(netctrl.gamestage > 4 && Time.frameCount % 30 == 0)
        {

            // The flags are cleared before the loop so that they end up true only if some planet
            // reports the player inside its radius on this pass.
            inatmosphere = false;
            inatmospherewithdrag = false;
            planethaso2 = false;

            planetid = -1;

            foreach(PLANET_Control pl in gamectrl.planets.Values)
            {
                // checkinradious returns -1 when the position is outside the planet. The other
                // values select the cases below: below 5 means drag, 3 means oxygen, 1 means lava
                // and 0 means below the ground.
                int plradch = pl.checkinradious(transf.position);

                if(plradch > -1)
                {
                    inatmosphere = true;
                    // When several planets contain the player, the last one visited sets the drag
                    // flag and planetid.
                    inatmospherewithdrag = plradch < 5;
                    planetid = pl.planetindex;
                }

                if(plradch == 3)
                {
                    planethaso2 = true;
                }

                if(plradch == 1 && magboots != 9)
                {
                    pisinlava = true;
                }

                // Entering any planet while in modes 0 to 3 switches to the gravity walking mode 8
                // and leaves the loop at once. For that planet, the below-ground repositioning
                // further down is skipped, and planets later in the loop are not checked on this
                // pass.
                if(plradch > -1 && magboots < 4 && magboots != 9)
                {
                    setmagboots(8);
                    break;
                }

                // Repositioning only happens when the player is not docked to a vehicle or ship,
                // because docked players are positioned by what they are docked to.
                if(plradch == 0 && dockedidvehicle == -1 && dockedidship == -1)
                {
                    // Both the rigidbody and the transform get the corrected position, so the rest
                    // of this frame reads the new position from either one.
                    localrb.position = pl.repositoinafterfalling(localrb.position);

                    transf.position = localrb.position;

                    float speed = localrb.linearVelocity.magnitude;

                    // Velocity is zeroed so that the fall speed does not carry the player back
                    // into the ground. The speed is read first only so it can be logged.
                    localrb.linearVelocity = Vector3.zero;

                    Debug.Log("Reposition player above ground!! speed:" + speed.ToString() + " TAKE DMG!!!");
                }

                
            }

            // After a full scan that found no planet, mode 8 drops back to mode 2, which has no
            // gravity and no walking.
            if(magboots == 8 && !inatmosphere && magboots != 9)
            {
                setmagboots(2);
            }
        }

        //magnet boots on foot
        if(magboots == 1 && downhitdist > 2.22f)
        {
            setmagboots(2);
        }

        //magnet boots spacewalk (by default attach to metal block)
        if(magboots == 2 || magboots == 3)
        {
            // Modes 2 and 3 both go back to magnetic walking (mode 1) once the ground is within
            // 2.22. Mode 1 leaves at the same threshold, so 2.22 is the single border between
            // walking and drifting.
            if(downhitdist < 2.22f)
            {
                setmagboots(1);
            }
        }

        if(magboots == 1 || magboots == 2 || magboots == 8)
        {
            if(interact.distance < 1)
            {

                // Block types 40 and 97 within a distance of 1 attach the player (mode 4). Mode 8
                // can also attach this way, but the scan can later set it back to 8.
                if(interact.blocktype == 40 || interact.blocktype == 97)
                {

                    setmagboots(4);
                }
            }
        }

        if(magboots == 4)
        {
            // The && binds tighter than ||, so this reads as (not block 40 and not block 97) or
            // distance above 1. Either losing the block type or moving away detaches the player.
            if(interact.blocktype != 40 && interact.blocktype != 97 || interact.distance > 1)
            {

                setmagboots(2);
            }
        }

        //magnetic flight
        if(magboots == 3)
        {
            // Mode 3 holds only while an entity of type 1 to 3 stays within 2 units. Otherwise the
            // player falls back to mode 2.
            if(interact.entitytype < 1 || interact.entitytype > 3 || interact.distance > 2)
            {

                setmagboots(2);
            }
        }

        if (magboots == 2)
        {
            // A close entity of type 1 to 3 switches mode 2 to mode 3, unless the target is one of
            // the attach block types, which go to mode 4 instead.
            if (interact.distance < 2 && interact.entitytype > 0 && interact.entitytype < 4 && interact.blocktype != 40 && interact.blocktype != 97)
            {
                setmagboots(3);
            }
        }



        if (magboots == 0) //spacewalk(recommended)
        {
            // movup is cleared while interacting, so a held up key cannot keep thrusting when
            // interaction ends.
            if (interact.isinteracting)
            {
                key.movup = false;
            }

            if (!interact.isinteracting)
            {
                if (key.movw || key.movd || key.movup || key.movs || key.mova || key.movdown)
                {
                    // Each axis is the sum of its two opposing keys: both pressed give 0, one
                    // pressed gives ±1. The vector is not normalized, so W+D produces magnitude √2
                    // and gives diagonal thrust of 40√2·physicstime.
                    localrb.AddForce((transf.right * ((key.movd ? 1 : 0) + (key.mova ? -1 : 0)) + transf.forward * ((key.movw ? 1 : 0) + (key.movs ? -1 : 0)) + transf.up * ((key.movup ? 1 : 0) + (key.movdown ? -1 : 0))) * 40 * physicstime);

                    gamectrl.audiomanager("jet", UnityEngine.Random.Range(0.8f, 1.2f), UnityEngine.Random.Range(0.8f, 1f));
                }
            }

            // Settings values 2 and 3 invert vertical look. The same rule is repeated in every
            // mode below, except the rover pitch passed to the vehicle.
            int mty = (datactrl.appsettings.p3 == 2 || datactrl.appsettings.p3 == 3 ? -1 : 1);
            if (key.movrotl || key.movrotr)
            {
                if (!interact.isinteracting)
                {
                    // Roll torque uses 50 per frame scaled by frame time. Rotate-left gives +1
                    // about the forward axis and rotate-right gives -1.
                    localrb.AddTorque(50 * physicstime * transf.forward * ((key.movrotl ? 1 : 0) + (key.movrotr ? -1 : 0)));

                    gamectrl.audiomanager("jet", UnityEngine.Random.Range(0.8f, 1.2f), UnityEngine.Random.Range(0.8f, 1f));
                }
            }

            if (interact.isinteracting == false)
            {
                if (Mathf.Abs(key.lookhoriz) > 0.01 || Mathf.Abs(key.lookvert) > 0.01)
                {
                    // In zero-g the mouse turns the body through torque, not direct rotation.
                    // Pitch is weighted 20 and yaw 2, and both are halved when the target field of
                    // view is under 40.
                    localrb.AddTorque((key.lookhoriz * 2 * transf.up - key.lookvert * mty * 20 * transf.right) * sensmulty * (targetfov < 40 ? 0.5f : 1));

                    gamectrl.audiomanager("jet", UnityEngine.Random.Range(0.8f, 1.2f), UnityEngine.Random.Range(0.8f, 1f));

                    animhelmetx -= key.lookvert * mty;
                    animhelmety -= key.lookhoriz;
                }
            }
        }
        else if (magboots == 1) //magnetic boots movement
        {

            // Damping is high when nearly touching the surface (under 0.4), so the player stops
            // quickly on the ground, and lower while floating a little above it.
            if (downhitdist < 0.4f)
            {
                localrb.linearDamping = 10;
            }
            else
            {
                localrb.linearDamping = 4;
            }

            if (!interact.isinteracting)
            {
                if (key.movw || key.movd || key.movs || key.mova)
                {
                    if (downhitdist < 2.5f)
                    {
                        // Walking force shrinks with height above the surface: at distance 0 it is
                        // full, at 2.5 (the upper limit here) it is half, from 1 − 2.5·0.2 = 0.5.
                        // Zooming halves it again.
                        float distq = 1 - downhitdist * 0.2f;

                        if (astatezoom)
                        {
                            distq /= 2;
                        }

                        astatewalk = true;

                        bool mrun = key.run && !iscrouching;

                        astaterun = mrun;

                        // Forward is 1, or 2.5 when running, and strafe is 0.5, or 1 when running.
                        // With sensitivity 1, physicstime 1, no crouch and distance 0, running
                        // forward gives 1250·2.5 = 3125 force.
                        localrb.AddForce(key.movesensitivity * 5 * 250 * (iscrouching ? crouchspeedmulty : 1) * physicstime * distq * (transf.forward * ((key.movw ? 1 + (mrun ? 1.5f : 0) : 0) + (key.movs ? -1 : 0)) + transf.right * ((key.movd ? (mrun ? 1 : 0.5f) : 0) + (key.mova ? (mrun ? -1 : -0.5f) : 0))));

                        //metalic sfx
                        if (mrun)
                        {
                            gamectrl.audiomanager("run", UnityEngine.Random.Range(0.8f, 1.2f), UnityEngine.Random.Range(0.8f, 1f));

                            // Setting one trigger and resetting the other keeps the animator from
                            // queuing a stale walk or run trigger after the gait changes.
                            refs.pl.anim.SetTrigger("P-Run");
                            refs.pl.anim.ResetTrigger("P-Walk");
                        }
                        else
                        {
                            gamectrl.audiomanager("walk", UnityEngine.Random.Range(0.8f, 1.2f), UnityEngine.Random.Range(0.8f, 1f));

                            refs.pl.anim.SetTrigger("P-Walk");
                            refs.pl.anim.ResetTrigger("P-Run");
                        }
                    }
                }
            }

            if (!interact.isinteracting && key.jump && !astatezoom)
            {
                // A normal jump needs the feet within 0.1 of the surface. A vault is only tried
                // when that fails and forward is held.
                bool jump = downhitdist < 0.1f;

                //vault

                bool vault = key.movw;

                if (jump)
                {
                    vault = false;
                }

                if (vault)
                {
                    // The vault fails if anything on the jump/vault layer fills a box from about
                    // 0.5 to 2.1 above the feet and 0.38 ahead, so only waist-high obstacles can
                    // be vaulted.
                    bool vaultobst = Physics.CheckBox(transf.TransformPoint(new Vector3(0, 1.3f, 0.38f)), new Vector3(0.16f, 0.8f, 0.16f), transf.rotation, jumpvaultlayer);

                    if (vaultobst)
                    {
                        vault = false;
                    }
                }

                if (vault)
                {
                    // The vault also needs something solid in a box from about −0.4 to 0.4 high
                    // just ahead of the feet, which is the ledge being vaulted onto.
                    bool vaulthelp = Physics.CheckBox(transf.TransformPoint(new Vector3(0, 0, 0.38f)), new Vector3(0.16f, 0.4f, 0.16f), transf.rotation, jumpvaultlayer);

                    if (!vaulthelp)
                    {
                        vault = false;
                    }
                }


                if (jump || vault)
                {
                    // This is a one-frame push not scaled by physicstime: 18000 up for a vault and
                    // 48000 for a jump. The forward term multiplies to zero, so the push is purely
                    // along the player's up axis.
                    localrb.AddForce(transf.up * 60 * (vault ? 300 : 800) + transf.forward * 0 * 60 * 600 * (vault ? 1 : 0));

                    gamectrl.audiomanager("jump");

                    animhelmetx -= 20;

                    if (vault)
                    {
                        popuptext("Vaulted");
                    }
                }
            }


            //on foot free-look camera controll

            if (!interact.isinteracting)
            {
                if (Mathf.Abs(key.lookvert) > 0.01f || Mathf.Abs(key.lookhoriz) > 0.01f)
                {

                    // Look speed is cut to 0.6 while zoomed and halved again when the target field
                    // of view is under 40, so at most it drops to 0.3.
                    float zoommq = (astatezoom ? 0.6f : 1) * (targetfov < 40 ? 0.5f : 1);

                    int mty = (datactrl.appsettings.p3 == 2 || datactrl.appsettings.p3 == 3 ? -1 : 1);

                    animhelmetx -= key.lookvert;
                    animhelmety -= key.lookhoriz;

                    // Pitch turns only the head, while yaw turns the whole body, so movement
                    // always follows the horizontal look direction.
                    refs.pl.head.Rotate(-key.lookvert * mty * sensmulty * zoommq, 0, 0);
                    transf.Rotate(0, key.lookhoriz * sensmulty * zoommq, 0);

                    if (!key.run || iscrouching)
                    {

                        // A fast turn (above 0.7) while standing on the surface plays a footstep,
                        // as the feet shuffle.
                        if (Mathf.Abs(key.lookhoriz) > 0.7 && downhitdist < 0.3f)
                        {

                            gamectrl.audiomanager("walk", UnityEngine.Random.Range(0.8f, 1.2f), UnityEngine.Random.Range(0.8f, 1f));
                        }
                    }
                }
            }

            // localEulerAngles.x is reported in 0–360. Values from 220 to 280 are over-pitched
            // upward and snap to 280 (−80°). Values from 70 to 150 are over-pitched downward and
            // snap to 70. For example, 250 gives Rotate(30), which lands on 280.
            float headx = refs.pl.head.localEulerAngles.x;

            if (headx < 280 && headx > 220)
            {
                refs.pl.head.Rotate(-headx + 280, 0, 0);
            }

            if (headx < 150 && headx > 70)
            {
                refs.pl.head.Rotate(-headx + 70, 0, 0);
            }

            float heady = refs.pl.head.localEulerAngles.y;
            float headz = refs.pl.head.localEulerAngles.z;

            // Head yaw and roll should stay at zero. A small negative angle reads as nearly 360 in
            // localEulerAngles, so it also triggers this reset, which keeps only the pitch.
            if (heady > 1 || heady < -1 || headz > 1 || headz < -1)
            {
                refs.pl.head.localRotation = Quaternion.Euler(refs.pl.head.localEulerAngles.x, 0, 0);
            }


            //gravity
            if (downhitdist > 0.002f)
            {
                // Gravity is stepped down with height: 1500 below 1, 1000 below 1.5, 600 below 1.8
                // and 300 below 3, with nothing beyond 3 or once within 0.002 of the surface.
                if (downhitdist < 1)
                {
                    localrb.AddForce(transf.up * -1500 * physicstime);
                }
                else
                if (downhitdist < 1.5)
                {
                    localrb.AddForce(transf.up * -1000 * physicstime);
                }
                else
                if (downhitdist < 1.8)
                {
                    localrb.AddForce(transf.up * -600 * physicstime);
                }
                else
                if (downhitdist < 3)
                {
                    localrb.AddForce(transf.up * -300 * physicstime);
                }
            }
        }
        else if (magboots == 2) //on foot(spacewalk(no-move))
        {


            // Mode 2 applies no movement force at all, only look rotation and head limits, so the
            // body keeps whatever velocity it already has.
            if (!interact.isinteracting)
            {
                if (Mathf.Abs(key.lookvert) > 0.01f || Mathf.Abs(key.lookhoriz) > 0.01f)
                {
                    int mty = (datactrl.appsettings.p3 == 2 || datactrl.appsettings.p3 == 3 ? -1 : 1);

                    float zoommq = (astatezoom ? 0.6f : 1) * (targetfov < 40 ? 0.5f : 1);

                    refs.pl.head.Rotate(-key.lookvert * mty * sensmulty * zoommq, 0, 0);
                    transf.Rotate(0, key.lookhoriz * sensmulty * zoommq, 0);

                    animhelmetx -= key.lookvert * mty;
                    animhelmety -= key.lookhoriz;
                }
            }

            float headx = refs.pl.head.localEulerAngles.x;

            if (headx < 280 && headx > 220)
            {
                refs.pl.head.Rotate(-headx + 280, 0, 0);
            }

            if (headx < 150 && headx > 70)
            {
                refs.pl.head.Rotate(-headx + 70, 0, 0);
            }

            float heady = refs.pl.head.localEulerAngles.y;
            float headz = refs.pl.head.localEulerAngles.z;

            if (heady > 1 || heady < -1 || headz > 1 || headz < -1)
            {
                refs.pl.head.localRotation = Quaternion.Euler(refs.pl.head.localEulerAngles.x, 0, 0);
            }
        }
        else if (magboots == 3) //spacewalk(nogravity)
        {
            if (interact.isinteracting)
            {
                key.movup = false;
            }

            if (!interact.isinteracting)
            {
                if (key.movw || key.movd || key.movup || key.movs || key.mova || key.movdown)
                {
                    // Thrust is 1.5 times the free spacewalk thrust, or 60·physicstime per axis,
                    // with the same unnormalized key sums.
                    localrb.AddForce(40 * 1.5f * physicstime * (transf.forward * ((key.movw ? 1 : 0) + (key.movs ? -1 : 0)) + transf.right * ((key.movd ? 1 : 0) + (key.mova ? -1 : 0)) + transf.up * ((key.movup ? 1 : 0) + (key.movdown ? -1 : 0))));
                }
            }

            if (!interact.isinteracting)
            {
                if (key.movrotl || key.movrotr)
                {
                    // Roll torque here is a flat 30 per frame with no physicstime factor.
                    localrb.AddTorque(transf.forward * ((key.movrotl ? 1 : 0) + (key.movrotr ? -1 : 0)) * 30);
                }

                if (Mathf.Abs(key.lookvert) > 0.01f || Mathf.Abs(key.lookhoriz) > 0.01f)
                {
                    int mty = (datactrl.appsettings.p3 == 2 || datactrl.appsettings.p3 == 3 ? -1 : 1);

                    // Pitch torque uses the full 30·sensmulty while yaw torque gets only a tenth
                    // of that.
                    localrb.AddTorque(sensmulty * 30 * (-key.lookvert * mty * transf.right + key.lookhoriz * 0.1f * transf.up));

                    animhelmetx -= key.lookvert * mty;
                    animhelmety -= key.lookhoriz;
                }
            }

        }
        else if (magboots == 4) //attached to interactive block
        {

            if (interact.isinteracting)
            {
                key.movup = false;
            }

            if (!interact.isinteracting)
            {
                if (key.movw || key.movd || key.movup || key.movs || key.mova || key.movdown)
                {
                    // While attached, push force is 960·physicstime per axis, with the vertical
                    // axis tripled so the player can climb along the block.
                    localrb.AddForce(16 * 60 * physicstime * (transf.forward * ((key.movw ? 1 : 0) + (key.movs ? -1 : 0)) + transf.right * ((key.movd ? 1 : 0) + (key.mova ? -1 : 0)) + transf.up * 3 * ((key.movup ? 1 : 0) + (key.movdown ? -1 : 0))));
                }
            }

            int mty = (datactrl.appsettings.p3 == 2 || datactrl.appsettings.p3 == 3 ? -1 : 1);
            if (!interact.isinteracting && Mathf.Abs(key.lookvert) > 0.01f)
            {

                refs.pl.head.Rotate(-key.lookvert * mty * sensmulty, 0, 0);
            }

            if (!interact.isinteracting && Mathf.Abs(key.lookhoriz) > 0.01f)
            {
                transf.Rotate(0, key.lookhoriz * sensmulty, 0);
            }


            float headx = refs.pl.head.localEulerAngles.x;

            if (headx < 280 && headx > 220)
            {
                refs.pl.head.Rotate(-headx + 280, 0, 0);
            }

            if (headx < 150 && headx > 70)
            {
                refs.pl.head.Rotate(-headx + 70, 0, 0);
            }

            float heady = refs.pl.head.localEulerAngles.y;
            float headz = refs.pl.head.localEulerAngles.z;

            if (heady > 1 || heady < -1 || headz > 1 || headz < -1)
            {
                refs.pl.head.localRotation = Quaternion.Euler(refs.pl.head.localEulerAngles.x, 0, 0);
            }
        }
        else if (magboots == 5) //sit in seat
        {
            // The seat receives a yaw amount of 1000·lookhoriz·sensmulty, rounded, or 0 while
            // interacting. For example, lookhoriz 0.05 with sensitivity 2 sends 100. When cmd
            // returns true the seat handles yaw and this branch only pitches the head.
            if (seatscript != null && seatscript.cmd(CMD.MOBILESEAT, interact.isinteracting ? 0 : Mathf.RoundToInt(1000 * key.lookhoriz * sensmulty), 1, true))
            {

                if (!interact.isinteracting && Mathf.Abs(key.lookvert) > 0.01f)
                {

                    float zoommq = (astatezoom ? 0.6f : 1) * (targetfov < 40 ? 0.5f : 1);

                    int mty = (datactrl.appsettings.p3 == 2 || datactrl.appsettings.p3 == 3 ? -1 : 1);

                    animhelmetx -= key.lookvert;

                    refs.pl.head.Rotate(-key.lookvert * mty * sensmulty * zoommq, 0, 0);
                }

                float headqx = refs.pl.head.localEulerAngles.x;

                // Seated pitch limits are wider upward than standing: 290 (−70°) and 80, not 280
                // and 70.
                if (headqx < 290 && headqx > 220)
                {
                    refs.pl.head.Rotate(-headqx + 290, 0, 0);
                }

                if (headqx < 150 && headqx > 80)
                {
                    refs.pl.head.Rotate(-headqx + 80, 0, 0);
                }

                float hadqy = refs.pl.head.localEulerAngles.y;
                float hadqz = refs.pl.head.localEulerAngles.z;

                if (hadqy > 1 || hadqy < -1 || hadqz > 1 || hadqz < -1)
                {
                    refs.pl.head.localRotation = Quaternion.Euler(refs.pl.head.localEulerAngles.x, 0, 0);
                }
            }
            else
            {
                //on foot free-look camera controll by default for each magboot seat if above happened to be failed

                if (!interact.isinteracting)
                {
                    if (Mathf.Abs(key.lookvert) > 0.01f || Mathf.Abs(key.lookhoriz) > 0.01f)
                    {
                        int mty = (datactrl.appsettings.p3 == 2 || datactrl.appsettings.p3 == 3 ? -1 : 1);

                        refs.pl.head.Rotate(-key.lookvert * mty * sensmulty, key.lookhoriz * sensmulty, 0);

                        animhelmetx -= key.lookvert * mty;
                        animhelmety -= key.lookhoriz;
                    }
                }

                float hdx = refs.pl.head.localEulerAngles.x;

                if (hdx < 280 && hdx > 220)
                {
                    refs.pl.head.Rotate(-hdx + 280, 0, 0);
                }

                if (hdx < 150 && hdx > 70)
                {
                    refs.pl.head.Rotate(-hdx + 70, 0, 0);
                }

                float hdy = refs.pl.head.localEulerAngles.y;

                // Yaw is clamped the same way as pitch: 180–260 snaps to 260 (−100°) and 100–170
                // snaps to 100, so the head can turn about 100° either side.
                if (hdy < 260 && hdy > 180)
                {
                    refs.pl.head.Rotate(0, -hdy + 260, 0);
                }

                if (hdy < 170 && hdy > 100)
                {
                    refs.pl.head.Rotate(0, -hdy + 100, 0);
                }

                float headz = refs.pl.head.localEulerAngles.z;
                if (headz > 0.01 || headz < -0.01)
                {
                    refs.pl.head.localRotation = Quaternion.Euler(refs.pl.head.localEulerAngles.x, refs.pl.head.localEulerAngles.y, 0);
                }
            }
        }
        else if (magboots == 6) //driving cockpit
        {
            // The newer cockpit is preferred when both references are set. If neither is set,
            // nothing moves and only a warning is logged.
            if (drivecockpit != null)
            {
                playermove_drive(physicstime);
            }
            else if (drivecockpit_old != null)
            {
                playermove_drive_old(physicstime);
            }
            else
            {
                Debug.LogWarning("Invalid drive mode!");
            }
        }
        else if (magboots == 8) //spacewalk with added gravity, can step on platforms only(spacestasions)
        {

            // The damping threshold is tighter than mode 1 (0.2, not 0.4), and damping is slightly
            // lower while above the surface.
            if (downhitdist < 0.2f)
            {
                localrb.linearDamping = 10;
            }
            else
            {
                localrb.linearDamping = 3.5f;
            }

            // Attachment is worked out here each frame, not by switching to mode 4, and it turns
            // off both walking and gravity below.
            bool attached = interact.entitytype == 0 && (interact.blocktype == 40 || interact.blocktype == 97) && interact.distance < 1;


            if (!attached && !interact.isinteracting)
            {
                if (key.movw || key.movd || key.movs || key.mova)
                {


                    if (downhitdist < 2f)
                    {
                        // Force falls off faster with height than in mode 1: distance 0 gives 1
                        // and distance 2 gives 0.5. Being docked to a ship while not zoomed
                        // multiplies it by 1.5.
                        float distq = 1 - downhitdist * 0.25f;

                        if (dockedidship > -1 && !astatezoom && !astateiszoomlow)
                        {
                            //extra effort
                            distq *= 1.5f;
                        }

                        // The walk multiplier is 8 when the docked ids sum to −2 (for example both
                        // −1, not docked) and 5 otherwise. Running doubles forward force only, and
                        // strafe is not boosted here.
                        localrb.AddForce(key.movesensitivity * (iscrouching ? crouchspeedmulty : 1) * (dockedidship + dockedidvehicle == -2 ? 8 : 5) * 250 * physicstime * distq * (transf.forward * ((key.movw ? 1 + (key.run ? 1 : 0) : 0) + (key.movs ? -1 : 0)) + transf.right * ((key.movd ? 1 : 0) + (key.mova ? -1 : 0))));

                        if (key.run)
                        {
                            gamectrl.audiomanager("run", UnityEngine.Random.Range(1, 1.4f), UnityEngine.Random.Range(0.8f, 1f));

                            refs.pl.anim.SetTrigger("P-Run");
                            refs.pl.anim.ResetTrigger("P-Walk");
                        }
                        else
                        {
                            gamectrl.audiomanager("walk", UnityEngine.Random.Range(1, 1.4f), UnityEngine.Random.Range(0.8f, 1f));

                            refs.pl.anim.SetTrigger("P-Walk");
                            refs.pl.anim.ResetTrigger("P-Run");
                        }

                        astaterun = key.run;
                        astatewalk = true;
                    }
                }
            }

            // In this mode movup is cleared whenever the player is not interacting. The attached
            // push below needs the same condition, so only the down key adds vertical force there.
            if (!interact.isinteracting)
            {
                key.movup = false;
            }

            if (attached && !interact.isinteracting)
            {
                if (key.movw || key.movd || key.movup || key.movs || key.mova || key.movdown)
                {
                    localrb.AddForce(8 * 60 * physicstime * (transf.forward * ((key.movw ? 1 : 0) + (key.movs ? -1 : 0)) + transf.right * ((key.movd ? 1 : 0) + (key.mova ? -1 : 0)) + transf.up * 3 * ((key.movup ? 1 : 0) + (key.movdown ? -1 : 0))));
                }
            }

            if (!interact.isinteracting)
            {
                if (key.jump && !astatezoom && downhitdist < 0.1f)
                {
                    // The jump is a one-frame push of 54000 along up, not scaled by frame time.
                    localrb.AddForce(transf.up * 60 * 900);

                    gamectrl.audiomanager("jump");

                    animhelmetx -= 20;
                }
            }

            if (!interact.isinteracting)
            {
                if (Mathf.Abs(key.lookvert) > 0.01f || Mathf.Abs(key.lookhoriz) > 0.01f)
                {
                    int mty = (datactrl.appsettings.p3 == 2 || datactrl.appsettings.p3 == 3 ? -1 : 1);

                    float zoomtempq = astatezoom ? 0.6f : 1;

                    refs.pl.head.Rotate(-key.lookvert * mty * sensmulty, 0, 0);
                    // Yaw is applied through the rigidbody's transform, and pitch is not reduced
                    // by zoom here, unlike yaw.
                    localrb.transform.Rotate(0, key.lookhoriz * sensmulty * zoomtempq, 0);

                    animhelmetx -= key.lookvert * mty;
                    animhelmety -= key.lookhoriz;

                    if (key.run && Mathf.Abs(key.lookhoriz) > 0.7 && downhitdist < 0.3f)
                    {

                        gamectrl.audiomanager("walk", UnityEngine.Random.Range(0.8f, 1.2f), UnityEngine.Random.Range(0.8f, 1f));
                    }
                }
            }


            float headx = refs.pl.head.localEulerAngles.x;

            if (headx < 280 && headx > 220)
            {
                refs.pl.head.Rotate(-headx + 280, 0, 0);
            }

            if (headx < 150 && headx > 70)
            {
                refs.pl.head.Rotate(-headx + 70, 0, 0);
            }

            float heady = refs.pl.head.localEulerAngles.y;
            float headz = refs.pl.head.localEulerAngles.z;

            if (heady > 1 || heady < -1 || headz > 1 || headz < -1)
            {
                refs.pl.head.localRotation = Quaternion.Euler(refs.pl.head.localEulerAngles.x, 0, 0);
            }


            //gravity
            if (downhitdist > 0.01f && !attached)
            {
                // Unattached, a constant pull of 3500·physicstime along the player's down axis
                // stands in for planet gravity.
                localrb.AddForce(transf.up * -3500 * physicstime);
            }

            // On one frame in 8, the body is turned so its up axis points away from each planet it
            // is inside. When several match, the last planet visited decides the final
            // orientation.
            if (Time.frameCount % 8 == 1)
            {

                foreach (PLANET_Control pl in gamectrl.planets.Values)
                {
                    if (pl.checkinradious(transf.position) > -1)
                    {

                        Vector3 gvect = transf.position - pl.transform.position;

                        Vector3 gvectorig = gvect.normalized;

                        // FromToRotation gives the shortest rotation from the current up to the
                        // radial direction. Applying it on the left keeps the player's heading
                        // around that axis.
                        transf.rotation = Quaternion.FromToRotation(transf.up, gvectorig) * transf.rotation;

                    }
                }
            }

        }
        else if (magboots == 9) //zeroG with no break
        {
            if (interact.isinteracting)
            {
                key.movup = false;
            }

            if (!interact.isinteracting)
            {
                if (key.movw || key.movd || key.movup || key.movs || key.mova || key.movdown)
                {
                    // The speed factor comes from two modifier keys: d7 alone gives 40, d8 alone
                    // 1000, both 400000 and neither 1, all times 0.05·physicstime. At 60 fps, d8
                    // alone moves 50 units per frame on each pressed axis.
                    float z = (key.d7 && !key.d8 ? 40 : 1) * (key.d8 && !key.d7 ? 1000 : 1) * (key.d7 && key.d8 ? 400000 : 1) * 0.05f * (physicstime);

                    // Translate moves the transform directly, so this mode ignores forces, damping
                    // and collisions from the rigidbody.
                    transf.Translate(key.movesensitivity * z * new Vector3((key.movd ? 1 : 0) + (key.mova ? -1 : 0), (key.movup ? 1 : 0) + (key.movdown ? -1 : 0), (key.movw ? 1 : 0) + (key.movs ? -1 : 0)));
                }
            }

            if (!interact.isinteracting)
            {

                int mty = (datactrl.appsettings.p3 == 2 || datactrl.appsettings.p3 == 3 ? -1 : 1);

                if (Mathf.Abs(key.lookhoriz) > 0.01 || Mathf.Abs(key.lookvert) > 0.01 || key.movrotl || key.movrotr)
                {
                    // Rotation is applied directly. Roll turns physicstime degrees per frame,
                    // about 60° per second at any frame rate.
                    transf.Rotate(-key.lookvert * mty * sensmulty * (targetfov < 40 ? 0.5f : 1), key.lookhoriz * sensmulty * (targetfov < 40 ? 0.5f : 1), physicstime * ((key.movrotl ? 1 : 0) + (key.movrotr ? -1 : 0)));
                }
            }
        }
        else if (magboots == 10) //drive rover
        {

            if(drivevehicle != null)
            {
                // Free head look is only given for vehicle type 1, using the same pitch and yaw
                // clamps as the seat fallback.
                if (drivevehicle.vehicletype == 1)
                {

                    int mty = (datactrl.appsettings.p3 == 2 || datactrl.appsettings.p3 == 3 ? -1 : 1);

                    if (!interact.isinteracting)
                    {
                        if (Mathf.Abs(key.lookvert) > 0.01f || Mathf.Abs(key.lookhoriz) > 0.01f)
                        {
                            refs.pl.head.Rotate(-key.lookvert * mty * sensmulty, key.lookhoriz * sensmulty, 0);
                        }
                    }

                    float hdx = refs.pl.head.localEulerAngles.x;

                    if (hdx < 280 && hdx > 220)
                    {
                        refs.pl.head.Rotate(-hdx + 280, 0, 0);
                    }

                    if (hdx < 150 && hdx > 70)
                    {
                        refs.pl.head.Rotate(-hdx + 70, 0, 0);
                    }

                    float hdy = refs.pl.head.localEulerAngles.y;

                    if (hdy < 260 && hdy > 180)
                    {
                        refs.pl.head.Rotate(0, -hdy + 260, 0);
                    }

                    if (hdy < 170 && hdy > 100)
                    {
                        refs.pl.head.Rotate(0, -hdy + 100, 0);
                    }

                    float headz = refs.pl.head.localEulerAngles.z;
                    if (headz > 0.01 || headz < -0.01)
                    {
                        refs.pl.head.localRotation = Quaternion.Euler(refs.pl.head.localEulerAngles.x, refs.pl.head.localEulerAngles.y, 0);
                    }
                }
            }

            if (drivevehicle != null)
            {
                // The player is placed on the vehicle seat every frame, after the head look, so
                // the body follows the vehicle while the head keeps its local rotation.
                transf.position = drivevehicle.getseatpos(seatblocktype);
                transf.rotation = drivevehicle.getseatrot(seatblocktype);
            }

            // Only seat block type 1 sends driving input to the vehicle. Other seats just ride
            // along.
            if(seatblocktype == 1)
            {
                if (drivevehicle == null)
                {
                    Debug.LogWarning("vehicle script:" + (drivevehicle == null).ToString());
                }
                else
                {
                    // move is only called when some driving input is active, so an idle frame
                    // sends nothing to the vehicle.
                    if(key.smovw || key.smovs || key.smovd || key.smova || key.rolll || key.rollr || key.smovup || key.smovdown || Mathf.Abs(key.yaw) > 0.001f || Mathf.Abs(key.pitch) > 0.001f || key.fire || key.boosters)
                    {

                        drivevehicle.move(
                            (key.smovw ? 1 : 0) + (key.smovs ? -1 : 0),
                            (key.smovd ? 1 : 0) + (key.smova ? -1 : 0),
                            (key.smovup ? 1 : 0) + (key.smovdown ? -1 : 0),
                            key.yaw,
                            key.pitch * (datactrl.appsettings.p3 == 0 ? 1 : -1),
                            (key.rolll ? 1 : 0) + (key.rollr ? -1 : 0),
                            key.boosters,
                            key.fire
                            );
                    }
                }
            }
        }


        if (pisinlava)
        {

            // The kill runs after all movement for the frame, so lava found by the scan still ends
            // the player even if a mode branch moved them.
            killplayer("proximity to lava");
        }
    }
}
