/*
 * Manages ship damage and the engineering console. spawnbreach places a hull-breach effect,
 * registers it in its lookups and, on the server, relays it to clients. takeblockdamage lowers a
 * component's hp and calls calculatesubsyst, which turns surviving hp into three subsystem
 * percentages, disables or re-enables the ship and rebuilds a colored damage summary. Console
 * presses enter consoleengines, which changes button states in row 3 of systemstats, either
 * directly or through sys_* helpers given 300 + button id. It then reruns the matching check
 * (engiupdate, c_engi_bst, c_engi_rcs) that locks or clears dependent buttons, and finally
 * calculatethrust, which turns those states into shipstats figures.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Steamworks;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

public partial class SHIP_Control : MonoBehaviour
{
    /// <summary>
    /// Creates a breach on one face of the cell at localpos. An id already present in breaches is
    /// rejected with an error log, and nothing else happens.
    /// </summary>
    public void spawnbreach(int id, int type, int dmg, Vector3 localpos, int direction)
    {
        if (breaches.ContainsKey(id))
        {
            Debug.LogError((object)("Failed to spawn breach, already exists:" + id));
        }
        else
        {
            Vector3 a = localpos;
            // The lookup key combines the face with the rounded cell. For example, localpos (2.6,
            // 0.2, -1.4) with direction 3 gives (3, 3, 0, -1). Two breaches on the same face of
            // the same cell share a key.
            Vector4Int dictkey = new Vector4Int(direction, Mathf.RoundToInt(localpos.x), Mathf.RoundToInt(localpos.y), Mathf.RoundToInt(localpos.z));
            // Direction indexes this table: 0 up, 1 down, 2 left, 3 right, 4 forward, 5 back. A
            // value outside 0..5 throws on the array index.
            Vector3 breachnormal = new Vector3[6] { Vector3.up, Vector3.down, Vector3.left, Vector3.right, Vector3.forward, Vector3.back }[direction];
            Node node = new Node();
            node.name = "EFFECT-" + id;
            node.layer = LayerMask.NameToLayer("Effect");
            node.parent = effectlist;
            Node breachnode = node;
            // The effect sits on the face, half a unit from the cell centre. Example: localpos (3,
            // 0, 5) with direction 2 has normal (-1, 0, 0), so facepos is (2.5, 0, 5). Adding the
            // side offset (0, 0.5, 0) places the node at (2.5, 0.5, 5).
            Vector3 facepos = localpos + breachnormal * 0.5f;
            // Side faces (2..5) are lifted half a unit. The up face (0) gets a full unit on top of
            // its +0.5 normal, so it ends 1.5 above localpos. The down face (1) gets no offset and
            // sits 0.5 below.
            Vector3 heightoffset = ((direction <= 1) ? ((direction != 0) ? default(Vector3) : new Vector3(0f, 1f, 0f)) : new Vector3(0f, 0.5f, 0f));
            breachnode.localpos = facepos + heightoffset;
            // Mesh size tier from damage: below 20 gives 1, 20 to 99 gives 2, and 100 or more
            // gives 3. For example, dmg 50 on a side face selects a_breach_v_2.
            int breachsize = ((dmg >= 20) ? ((dmg < 100) ? 2 : 3) : 1);
            // Side faces use the vertical mesh with a tall, thin collider. Up and down faces use
            // the horizontal mesh with a flat collider.
            if (direction > 1)
            {
                node.addmesh(datactrl.meshdata["a_breach_v_" + breachsize], datactrl.materialdata["colors"]);
                node.addboxcollider(new Vector3(1.1f, 2.1f, 0.2f), new Vector3(0f, 0f, 0.08f));
            }
            else
            {
                node.addmesh(datactrl.meshdata["a_breach_h_" + breachsize], datactrl.materialdata["colors"]);
                node.addboxcollider(new Vector3(1.1f, 0.2f, 1.1f), new Vector3(0f, -0.07f, 0f));
            }
            // Each rotation turns the mesh toward its normal. The up face is flipped 180 degrees
            // about x, while down and forward keep the identity rotation.
            if (direction == 0)
            {
                node.localeuler = new Vector3(180f, 0f, 0f);
            }
            else if (direction == 1)
            {
                node.localeuler = new Vector3(0f, 0f, 0f);
            }
            else if (direction == 2)
            {
                node.localeuler = new Vector3(0f, -90f, 0f);
            }
            else if (direction == 3)
            {
                node.localeuler = new Vector3(0f, 90f, 0f);
            }
            else if (direction == 4)
            {
                node.localeuler = new Vector3(0f, 0f, 0f);
            }
            else if (direction == 5)
            {
                node.localeuler = new Vector3(0f, 180f, 0f);
            }
            BreachData breachData = new BreachData();
            breachData.damage = dmg;
            breachData.id = id;
            breachData.localpos = localpos;
            breachData.normal = breachnormal;
            breachData.node = node;
            breachData.dictkey = dictkey;
            breachData.direction = direction;
            // maxbreachid stays one above the highest id seen, whatever order ids arrive in. After
            // spawning id 7, for example, it is at least 8.
            maxbreachid = Mathf.Max(maxbreachid, id + 1);
            // Only breachdict refuses a duplicate key. breaches and breaches_list keep this breach
            // regardless, so breachdict can hold fewer entries than they do.
            breaches_list.Add(breachData);
            breaches.Add(id, breachData);
            if (breachdict.ContainsKey(dictkey))
            {
                Debug.LogWarning((object)"Unable to register breach!!");
            }
            else
            {
                breachdict.Add(dictkey, breachData);
            }
            // Only the server broadcasts, and only while netctrl.cansend. Clients receive the
            // rounded cell of localpos and the face index, not the computed effect position.
            if (netctrl.isserver && netctrl.cansend)
            {
                netctrl.sendtoclients(new Msg_58_SpawnBreach
                {
                    shipid = shipid,
                    breachid = id,
                    x = Mathf.RoundToInt(a.x),
                    y = Mathf.RoundToInt(a.y),
                    z = Mathf.RoundToInt(a.z),
                    amount = dmg,
                    normal = direction,
                    type = type
                }, true);
            }
            // Breaches above 300 damage trigger checkairtight(true), but only once shipwasloaded2
            // is set. Smaller breaches leave airtightness unchecked here.
            if (shipwasloaded2 && breachData.damage > 300)
            {
                checkairtight(true);
            }
        }
    }

    /// <summary>
    /// Applies positive damage to the component at compindex. Zero or negative dmg, an index past
    /// the end of cubes, or an empty slot do nothing.
    /// </summary>
    public void takeblockdamage(int compindex, int dmg)
    {
        if (dmg > 0 && compindex < cubes.Length && cubes[compindex] != null)
        {
            cubes[compindex].hp -= dmg;
            Data_Block data_Block = datactrl.blockiddata[cubes[compindex].type];
            // The damage flag is recalculated from the already-reduced hp, before the clamp or
            // destruction below.
            calculatecubedamageflag(cubes[compindex], data_Block);
            // Because dmg is positive, hp can only exceed maxhp here if it already did before the
            // hit; it is then clamped down to maxhp.
            if (cubes[compindex].hp > data_Block.maxhp)
            {
                cubes[compindex].hp = data_Block.maxhp;
            }
            else if (cubes[compindex].hp < 1)
            {
                destroycube(compindex, true, true, true, true, true, false);
                templatecomps = "";
            }
            // Every accepted hit recomputes subsystem percentages, which can disable the ship, and
            // then refreshes the target stats and the cockpit display.
            calculatesubsyst(true);
            if (dmg > 0)
            {
                gamectrl.updatetargetstats(true, shipid);
                cockpitupdate("upddispstatstats");
            }
        }
    }

    /// <summary>
    /// Pulses shield button 55 + shieldid in row 6. When that button's state is 0, the coroutine
    /// ends at once. Otherwise consoleshields is called, and called again after 0.5 seconds if the
    /// button is still pressable.
    /// </summary>
    public IEnumerator temptoggleshields(int shieldid)
    {
        if (systemstats[6, 55 + shieldid] == 0)
        {
            yield break;
        }
        consoleshields(55 + shieldid);
        yield return new WaitForSeconds(0.5f);
        if (systemstatspressable[6, 55 + shieldid] == 1)
        {
            consoleshields(55 + shieldid);
        }
    }

    /// <summary>
    /// Opens a firing window for each flagged weapon slot, stored at indices 1 to 5 of
    /// firingdaemon's arrays along with the requesting player. Client requests last 0.33 seconds
    /// and local ones 0.1, so a client request at Time.time 12.0 fires until 12.33. A repeat call
    /// replaces the deadline rather than adding to it.
    /// </summary>
    public void requestfire(bool fromclient, int playerid, bool weap1, bool weap2, bool weap3, bool weap4, bool weap5)
    {
        float fireuntil = Time.time + ((!fromclient) ? 0.1f : 0.33f);
        if (weap1)
        {
            firingdaemon.fireweaponuntil[1] = fireuntil;
            firingdaemon.playerid[1] = playerid;
        }
        if (weap2)
        {
            firingdaemon.fireweaponuntil[2] = fireuntil;
            firingdaemon.playerid[2] = playerid;
        }
        if (weap3)
        {
            firingdaemon.fireweaponuntil[3] = fireuntil;
            firingdaemon.playerid[3] = playerid;
        }
        if (weap4)
        {
            firingdaemon.fireweaponuntil[4] = fireuntil;
            firingdaemon.playerid[4] = playerid;
        }
        if (weap5)
        {
            firingdaemon.fireweaponuntil[5] = fireuntil;
            firingdaemon.playerid[5] = playerid;
        }
    }

    /// <summary>
    /// Marks the ship disabled and informs gamectrl. It then credits the disable in player scores
    /// (one more disable, +5 score) and saves settings; on the server it also schedules a delayed
    /// position broadcast.
    /// </summary>
    public void disableship()
    {
        isdisabled = true;
        gamectrl.disableship(shipid);
        // The rigidbody is snapped to the transform, so physics continues from where the ship is
        // drawn.
        rb.position = transf.position;
        rb.rotation = transf.rotation;
        // The body is only stopped when blockcount[154] is positive. Velocities are written only
        // on non-kinematic bodies, because Unity does not support setting velocity on kinematic
        // ones. Sleep is called either way.
        if (blockcount[154] > 0)
        {
            if (!rb.isKinematic)
            {
                rb.linearVelocity = default(Vector3);
                rb.angularVelocity = default(Vector3);
            }
            rb.Sleep();
        }
        gamectrl.checkmission("disable", 0, 1, shipclass, new Vec3(transf.position));
        datactrl.playerscores.Ssdisa++;
        datactrl.playerscores.Sscore += 5;
        datactrl.savesettings(false, false, true);
        if (netctrl.isserver)
        {
            // The coroutine is started on gamectrl, so that MonoBehaviour owns it rather than this
            // one.
            gamectrl.StartCoroutine(delaysetposafterdisable());
        }
    }

    /// <summary>
    /// Waits 0.7 seconds, then, only if the game stage is Sandbox or later, sends clients one
    /// update of this ship's position, rotation, velocities and RCS state.
    /// </summary>
    private IEnumerator delaysetposafterdisable()
    {
        yield return new WaitForSeconds(0.7f);
        if (netctrl.gamestage < GameStage.Sandbox)
        {
            yield break;
        }
        // Position is sent relative to gamectrl's universe coordinate. moved is true when either
        // the ordered movement or the ordered rotation exceeds 0.01.
        Vec3 pos = (new Vec3(transf.position) - gamectrl.getunivcoord()).GetOptimized();
        Vec3 rot = new Vec3(transf.eulerAngles, true);
        Msg_16_Updspos msg_16_Updspos = new Msg_16_Updspos
        {
            pos = pos,
            rot = rot,
            velo = rb.linearVelocity,
            angvelo = rb.angularVelocity,
            shipid = shipid,
            moved = (playerorderedmove > 0.01f || playerorderedrot > 0.01f),
            rcs1 = rcspos.getall(),
            rcs2 = rcsrot.getall()
        };
        if (netctrl.isserver)
        {
            netctrl.sendtoclients(msg_16_Updspos, true);
        }
    }

    /// <summary>
    /// Clears the flag set by disableship and notifies gamectrl; scores and physics are left
    /// untouched.
    /// </summary>
    public void undisableship()
    {
        isdisabled = false;
        gamectrl.undisableship(shipid);
    }

    /// <summary>
    /// Recomputes subsyst[1..3] as health percentages of subsystsh, subsystengi and subsystweap, in
    /// that order. It also tallies the weapon, booster, RCS and shield group components by damage
    /// tier, disables or re-enables the ship, and rebuilds subsystblockdamagetext. printdisabled
    /// only controls the log and popup shown on disabling.
    /// </summary>
    private void calculatesubsyst(bool printdisabled)
    {
        int subsysthp = 0;
        int subsystmaxhp = 0;
        // Each tally array is indexed by damage tier: 0 intact, 1 isdamaged, 2 isdamageyellow, 3
        // isdamagedred. The most severe flag wins, so a component flagged both red and yellow
        // counts under 3.
        int[] gatlingdamage = new int[4];
        int[] rocketdamage = new int[4];
        int[] plasmadamage = new int[4];
        int[] railgundamage = new int[4];
        int[] rcsdamage = new int[4];
        int[] boosterdamage = new int[4];
        int[] shielddamage = new int[4];
        List<int>[] subsystlists = new List<int>[3]
        {
            datactrl.subsystsh,
            datactrl.subsystengi,
            datactrl.subsystweap
        };
        for (int i = 0; i < 3; i++)
        {
            subsysthp = 0;
            subsystmaxhp = 0;
            // Each block id in a list contributes every placed component of that id, found through
            // the keys of scripts[item], which index into cubes. A block id present in several
            // lists is counted once per list, in both the percentages and the tallies.
            foreach (int item in subsystlists[i])
            {
                Data_Block data_Block = datactrl.blockiddata[item];
                foreach (int key in scripts[item].Keys)
                {
                    Run_Comp run_Comp = cubes[key];
                    if (run_Comp.group == 9)
                    {
                        rcsdamage[run_Comp.isdamagedred ? 3 : (run_Comp.isdamageyellow ? 2 : (run_Comp.isdamaged ? 1 : 0))]++;
                    }
                    if (run_Comp.group == 11)
                    {
                        boosterdamage[run_Comp.isdamagedred ? 3 : (run_Comp.isdamageyellow ? 2 : (run_Comp.isdamaged ? 1 : 0))]++;
                    }
                    if (run_Comp.group == 22)
                    {
                        gatlingdamage[run_Comp.isdamagedred ? 3 : (run_Comp.isdamageyellow ? 2 : (run_Comp.isdamaged ? 1 : 0))]++;
                    }
                    if (run_Comp.group == 23)
                    {
                        rocketdamage[run_Comp.isdamagedred ? 3 : (run_Comp.isdamageyellow ? 2 : (run_Comp.isdamaged ? 1 : 0))]++;
                    }
                    if (run_Comp.group == 24)
                    {
                        railgundamage[run_Comp.isdamagedred ? 3 : (run_Comp.isdamageyellow ? 2 : (run_Comp.isdamaged ? 1 : 0))]++;
                    }
                    if (run_Comp.group == 25)
                    {
                        plasmadamage[run_Comp.isdamagedred ? 3 : (run_Comp.isdamageyellow ? 2 : (run_Comp.isdamaged ? 1 : 0))]++;
                    }
                    if (run_Comp.group == 21)
                    {
                        shielddamage[run_Comp.isdamagedred ? 3 : (run_Comp.isdamageyellow ? 2 : (run_Comp.isdamaged ? 1 : 0))]++;
                    }
                    // Blocks marked isdamage add their maxhp but never their hp, so they only pull
                    // the percentage down.
                    if (!data_Block.isdamage)
                    {
                        subsysthp += cubes[key].hp;
                    }
                    subsystmaxhp += data_Block.maxhp;
                }
            }
            // Example: hp 450 out of max 600 gives 75. With no surviving hp the value is 0, which
            // also avoids dividing by zero on an empty list. The clamp keeps every result within
            // 0..100.
            if (subsysthp > 0)
            {
                subsyst[i + 1] = Mathf.Clamp(Mathf.RoundToInt(subsysthp * 100f / subsystmaxhp), 0, 100);
            }
            else
            {
                subsyst[i + 1] = 0;
            }
        }
        onSubSysChanged?.Invoke();
        // The ship counts as disabled only when all three percentages are 0. Any recovery above
        // that re-enables a disabled ship.
        if (subsyst[1] + subsyst[2] + subsyst[3] < 1)
        {
            if (!isdisabled)
            {
                if (printdisabled)
                {
                    Debug.Log((object)(shipname + " Disabled."));
                    Vector3 toplayer = pltransf.position - transf.position;
                    // The popup only appears within 10,000 units of the player (squared distance
                    // 1E+08). It is red for faction 1, grey for faction 2 and #32CD32 otherwise.
                    if (toplayer.sqrMagnitude < 1E+08f)
                    {
                        plctrl.popuptitle("<color=" + ((shipfaction == 1) ? "red" : ((shipfaction == 2) ? "grey" : "#32CD32")) + ">Ship disabled.</color>");
                    }
                }
                disableship();
            }
        }
        else if (isdisabled)
        {
            undisableship();
            Debug.Log((object)(shipname + " UnDisabled"));
        }
        {
            // Colors follow the damage tier index. Each group with any counted component gets a
            // line with one '|' per component in each non-empty tier. For example, gatling tallies
            // {2, 0, 1, 0} produce G:<color=#32CD32>||</color><color=#808000>|</color>. The BST
            // and SH lines begin with an extra newline, which separates them from the lines above.
            string[] colors = new string[4] { "#32CD32", "yellow", "#808000", "red" };
            StringBuilder stringBuilder = new StringBuilder();

            if (gatlingdamage[0] + gatlingdamage[1] + gatlingdamage[2] + gatlingdamage[3] > 0)
            {
                stringBuilder.Append("G:");
                for (int j = 0; j < 4; j++)
                {
                    if (gatlingdamage[j] > 0)
                    {
                        stringBuilder.Append("<color=" + colors[j] + ">");
                        stringBuilder.Append(new string('|', gatlingdamage[j]));
                        stringBuilder.Append("</color>");
                    }
                }
                stringBuilder.Append("\n");
            }
            if (rocketdamage[0] + rocketdamage[1] + rocketdamage[2] + rocketdamage[3] > 0)
            {
                stringBuilder.Append("RL:");
                for (int k = 0; k < 4; k++)
                {
                    if (rocketdamage[k] > 0)
                    {
                        stringBuilder.Append("<color=" + colors[k] + ">");
                        stringBuilder.Append(new string('|', rocketdamage[k]));
                        stringBuilder.Append("</color>");
                    }
                }
                stringBuilder.Append("\n");
            }
            if (railgundamage[0] + railgundamage[1] + railgundamage[2] + railgundamage[3] > 0)
            {
                stringBuilder.Append("R:");
                for (int l = 0; l < 4; l++)
                {
                    if (railgundamage[l] > 0)
                    {
                        stringBuilder.Append("<color=" + colors[l] + ">");
                        stringBuilder.Append(new string('|', railgundamage[l]));
                        stringBuilder.Append("</color>");
                    }
                }
                stringBuilder.Append("\n");
            }
            if (plasmadamage[0] + plasmadamage[1] + plasmadamage[2] + plasmadamage[3] > 0)
            {
                stringBuilder.Append("PC:");
                for (int m = 0; m < 4; m++)
                {
                    if (plasmadamage[m] > 0)
                    {
                        stringBuilder.Append("<color=" + colors[m] + ">");
                        stringBuilder.Append(new string('|', plasmadamage[m]));
                        stringBuilder.Append("</color>");
                    }
                }
                stringBuilder.Append("\n");
            }
            if (boosterdamage[0] + boosterdamage[1] + boosterdamage[2] + boosterdamage[3] > 0)
            {
                stringBuilder.Append("\nBST:");
                for (int n = 0; n < 4; n++)
                {
                    if (boosterdamage[n] > 0)
                    {
                        stringBuilder.Append("<color=" + colors[n] + ">");
                        stringBuilder.Append(new string('|', boosterdamage[n]));
                        stringBuilder.Append("</color>");
                    }
                }
                stringBuilder.Append("\n");
            }
            if (rcsdamage[0] + rcsdamage[1] + rcsdamage[2] + rcsdamage[3] > 0)
            {
                stringBuilder.Append("RCS:");
                for (int dmglevel = 0; dmglevel < 4; dmglevel++)
                {
                    if (rcsdamage[dmglevel] > 0)
                    {
                        stringBuilder.Append("<color=" + colors[dmglevel] + ">");
                        stringBuilder.Append(new string('|', rcsdamage[dmglevel]));
                        stringBuilder.Append("</color>");
                    }
                }
                stringBuilder.Append("\n");
            }
            if (shielddamage[0] + shielddamage[1] + shielddamage[2] + shielddamage[3] > 0)
            {
                stringBuilder.Append("\nSH:");
                for (int dmglevel = 0; dmglevel < 4; dmglevel++)
                {
                    if (shielddamage[dmglevel] > 0)
                    {
                        stringBuilder.Append("<color=" + colors[dmglevel] + ">");
                        stringBuilder.Append(new string('|', shielddamage[dmglevel]));
                        stringBuilder.Append("</color>");
                    }
                }
                stringBuilder.Append("\n");
            }
            subsystblockdamagetext = stringBuilder.ToString();
        }
    }

    /// <summary>
    /// Fills subsystblocks with the cubes indices of every component whose block id is in one of
    /// the three subsystem lists and is not marked isdamage. Ids appearing in several lists yield
    /// repeated indices.
    /// </summary>
    private void gensubsystblockarray()
    {
        List<int> list = new List<int>();
        List<int>[] subsystlists = new List<int>[3]
        {
            datactrl.subsystsh,
            datactrl.subsystengi,
            datactrl.subsystweap
        };
        for (int i = 0; i < 3; i++)
        {
            foreach (int item in subsystlists[i])
            {
                if (!datactrl.blockiddata[item].isdamage)
                {
                    foreach (int key in scripts[item].Keys)
                    {
                        list.Add(key);
                    }
                }
            }
        }
        subsystblocks = list.ToArray();
    }

    private void calculatereloadtime()
    {
        reloadtime[0] = reloadtime[0];
    }

    /// <summary>
    /// Revalidates engine console buttons in row 3 of systemstats and systemstatspressable.
    /// updateallbuttons and unknown types do nothing here; check1 and check2 only log a warning.
    /// </summary>
    private void engiupdate(string type)
    {
        if (!(type == "updateallbuttons"))
        {
            // Thrust is computed once before the checks and again after them, so the final figures
            // reflect any buttons the checks switched off. Upkeep is recalculated last, from those
            // final states.
            if (type == "checkall")
            {
                calculatethrust();
                for (int i = 3; i < 6; i++)
                {
                    engiupdate("check" + i);
                }
                c_engi_bst();
                c_engi_rcs();
                calculatethrust();
                calculateupkeep();
            }
            else if (type == "check1")
            {
                Debug.LogWarning((object)"check1 does not exist");
            }
            else if (type == "check2")
            {
                Debug.LogWarning((object)"check2 does not exist");
            }
            else
            {
                if (type == "check3")
                {
                    // Buttons 59 to 66 need grid 1 on and at least one mfms group; otherwise all
                    // of them are cleared and locked. With master 59 off, 60 to 66 are cleared and
                    // only 59 stays pressable.
                    if (!gridid[1].on || groups["mfms"] < 1)
                    {
                        for (int j = 59; j < 67; j++)
                        {
                            systemstats[3, j] = 0;
                            systemstatspressable[3, j] = 0;
                        }
                    }
                    else if (systemstats[3, 59] == 0)
                    {
                        for (int i2 = 60; i2 < 67; i2++)
                        {
                            systemstats[3, i2] = 0;
                            systemstatspressable[3, i2] = 0;
                        }
                        systemstatspressable[3, 59] = 1;
                    }
                    else
                    {
                        // With 59 on, 64 is pressable exactly when 59 is on, and 66 only when 64
                        // is on. Once 66 reads 1, buttons 64 to 66 are reset to 0 but left
                        // pressable, so 66 does not stay on across a check.
                        systemstatspressable[3, 59] = 1;
                        systemstatspressable[3, 64] = systemstats[3, 59];
                        if (systemstats[3, 64] == 0)
                        {
                            systemstats[3, 66] = 0;
                        }
                        systemstatspressable[3, 66] = systemstats[3, 64];
                        if (systemstats[3, 66] == 1)
                        {
                            for (int i3 = 64; i3 < 67; i3++)
                            {
                                systemstats[3, i3] = 0;
                                systemstatspressable[3, i3] = 1;
                            }
                            systemstatspressable[3, 64] = 1;
                        }
                    }
                    onButtonsChangedCommand?.Invoke(3);
                }
                else if (type == "check4")
                {
                    // Buttons 67 to 69 need grid 1 and a gyros group. 69 is only usable with 67
                    // on, and while 69 is on, 67 becomes unpressable, so 67 cannot be switched off
                    // beneath it.
                    if (!gridid[1].on || groups["gyros"] < 1)
                    {
                        for (int k = 67; k < 70; k++)
                        {
                            systemstats[3, k] = 0;
                            systemstatspressable[3, k] = 0;
                        }
                    }
                    else
                    {
                        systemstatspressable[3, 67] = 1;
                        if (systemstats[3, 67] == 0)
                        {
                            systemstats[3, 69] = 0;
                            systemstatspressable[3, 69] = 0;
                        }
                        else
                        {
                            systemstatspressable[3, 69] = 1;
                            systemstatspressable[3, 67] = 1 - systemstats[3, 69];
                        }
                    }
                    onButtonsChangedCommand?.Invoke(3);
                }
                else if (type == "check5")
                {
                    // Button 75 gates 76 to 78 and 90 to 99. Off clears and locks them all. On
                    // unlocks 76 to 78, 90 to 94, 97 and 98, while 95 and 96 keep whatever
                    // pressable state they already had.
                    int btn;
                    int navbtn;
                    if (systemstats[3, 75] == 0)
                    {
                        for (btn = 76; btn < 79; btn++)
                        {
                            systemstats[3, btn] = (systemstatspressable[3, btn] = 0);
                        }
                        for (navbtn = 90; navbtn < 100; navbtn++)
                        {
                            systemstats[3, navbtn] = (systemstatspressable[3, navbtn] = 0);
                        }
                    }
                    else
                    {
                        for (int l = 76; l < 79; l++)
                        {
                            systemstatspressable[3, l] = 1;
                        }
                        for (int m = 90; m < 95; m++)
                        {
                            systemstatspressable[3, m] = 1;
                        }
                        systemstatspressable[3, 98] = 1;
                        systemstatspressable[3, 97] = 1;
                    }
                    // States 390, 394 and 398 then veto buttons regardless of 75. 390 off clears
                    // 91 and 92, and 394 off clears 93 and 98. 398 alone decides whether 99 is
                    // pressable, even with 75 off.
                    if (!sys_get(390))
                    {
                        for (btn = 91; btn < 93; btn++)
                        {
                            systemstats[3, btn] = (systemstatspressable[3, btn] = 0);
                        }
                    }
                    if (!sys_get(394))
                    {
                        systemstats[3, 93] = (systemstatspressable[3, 93] = 0);
                        systemstats[3, 98] = (systemstatspressable[3, 98] = 0);
                    }
                    if (!sys_get(398))
                    {
                        systemstats[3, 99] = (systemstatspressable[3, 99] = 0);
                    }
                    else
                    {
                        systemstatspressable[3, 99] = 1;
                    }
                    cockpitupdate("updbtnnavi");
                    onButtonsChangedCommand?.Invoke(3);
                }
            }
        }
    }

    /// <summary>
    /// Revalidates booster buttons 10 to 20. Unless grid 0 is on and a boosters group exists, all
    /// of them are cleared through sys_set_both(300 + n). With master 10 off, 11 to 20 are cleared.
    /// </summary>
    private void c_engi_bst()
    {
        if (!gridid[0].on || groups["boosters"] < 1)
        {
            for (int i = 10; i < 21; i++)
            {
                sys_set_both(300 + i, 0);
            }
        }
        else
        {
            systemstatspressable[3, 10] = 1;
            if (systemstats[3, 10] == 0)
            {
                for (int j = 11; j < 21; j++)
                {
                    sys_set_both(300 + j, 0);
                }
            }
            else
            {
                // Mode 11 needs grids 5 and 4, and mode 12 needs grid 2. A missing grid locks that
                // mode and turns it off.
                bool canh2boosters = gridid[5].on && gridid[4].on;
                bool canplboosters = gridid[2].on;
                systemstatspressable[3, 11] = (canh2boosters ? 1 : 0);
                if (!canh2boosters)
                {
                    systemstats[3, 11] = 0;
                }
                systemstatspressable[3, 12] = (canplboosters ? 1 : 0);
                if (!canplboosters)
                {
                    systemstats[3, 12] = 0;
                }
                // With 11 off, 13 to 20 are cleared. Otherwise each of 13 to 16 is pressable only
                // while it is off, so the active direction cannot be pressed again, and 17 and 18
                // to 20 are unlocked.
                if (systemstats[3, 11] == 0)
                {
                    for (int k = 13; k < 21; k++)
                    {
                        sys_set_both(300 + k, 0);
                    }
                }
                else
                {
                    for (int l = 13; l < 17; l++)
                    {
                        systemstatspressable[3, l] = 1 - systemstats[3, l];
                    }
                    systemstatspressable[3, 17] = 1;
                    for (int m = 18; m < 21; m++)
                    {
                        sys_set_pressable(300 + m, 1);
                    }
                }
            }
        }
        cockpitupdate("updbtnnavi");
        onButtonsChangedCommand?.Invoke(3);
    }

    /// <summary>
    /// RCS buttons need grid 0, grid 3 and an rcs group; otherwise 350 to 358 are cleared. Master
    /// 356 stays pressable. With it off the others are cleared; with it on, 350 to 355 and 358
    /// unlock, and each triple (350 to 352, 353 to 355) falls back to its first entry when none is
    /// set.
    /// </summary>
    private void c_engi_rcs()
    {
        if (!gridid[0].on || groups["rcs"] < 1 || !gridid[3].on)
        {
            for (int i = 350; i < 359; i++)
            {
                sys_set_both(i, 0);
            }
        }
        else
        {
            sys_set_pressable(356, 1);
            if (!sys_get(356))
            {
                for (int j = 350; j < 359; j++)
                {
                    if (j != 356)
                    {
                        sys_set_both(j, 0);
                    }
                }
            }
            else
            {
                sys_set_pressable(358, 1);
                sys_set_pressable(356, 1);
                for (int k = 350; k < 356; k++)
                {
                    sys_set_pressable(k, 1);
                }
                if (!sys_get(350) && !sys_get(351) && !sys_get(352))
                {
                    sys_set(350, 1);
                }
                if (!sys_get(353) && !sys_get(354) && !sys_get(355))
                {
                    sys_set(353, 1);
                }
            }
        }
        // 379 to 381 are cleared whenever 356 is off, including when the whole RCS block was
        // cleared above.
        if (!sys_get(356))
        {
            for (int l = 79; l < 82; l++)
            {
                sys_set_both(300 + l, 0);
            }
        }
        cockpitupdate("updbtnnavi");
        onButtonsChangedCommand?.Invoke(3);
    }

    /// <summary>
    /// Handles a press on engine console button id; presses on unpressable buttons are ignored.
    /// Each branch changes states, reruns the dependency check for its group, and recomputes thrust
    /// and upkeep where needed, keeping dependent buttons and derived stats in step.
    /// </summary>
    private void consoleengines(int id)
    {
        if (systemstatspressable[3, id] == 0)
        {
            return;
        }
        if (id >= 10 && id <= 20)
        {
            sys_toggle(300 + id);
            // Turning the booster master on also switches on 311, 313 and 318, and turning on 311
            // switches on 313 and 318. These defaults are set before c_engi_bst runs, which may
            // clear them again if grids are missing.
            if (id == 10 && sys_get(310))
            {
                sys_set(311, 1);
                sys_set(313, 1);
                sys_set(318, 1);
            }
            if (id == 11 && sys_get(311))
            {
                sys_set(313, 1);
                sys_set(318, 1);
            }
            // 13 to 16 are exclusive: the pressed one toggles and the other three are set to 0.
            if (id >= 13 && id <= 16)
            {
                for (int i = 13; i <= 16; i++)
                {
                    if (id != i)
                    {
                        sys_set(300 + i, 0);
                    }
                }
            }
            if (id == 10 && plctrl.dockedidship == shipid)
            {
                gamectrl.audiomanager(sys_get(310) ? "powerup" : "powerdown");
            }
            // 18 to 20 act as radio buttons. After the toggle, the pressed one is set to 1 and the
            // rest to 0, so pressing the active one leaves it on.
            if (id >= 18 && id <= 20)
            {
                for (int j = 18; j < 21; j++)
                {
                    sys_set(300 + j, (id == j) ? 1 : 0);
                }
            }
            c_engi_bst();
            calculatethrust();
            calculateupkeep();
            // stampstarteddriving is only stamped on booster presses (10 to 20).
            plctrl.stampstarteddriving = Utils.now;
            return;
        }
        // 56 and 58 toggle. Switching 56 on also selects 358 and the first entries 350 and 353.
        if (id == 56 || id == 58)
        {
            sys_toggle(300 + id);
            if (id == 56 && sys_get(356))
            {
                sys_set(358, 1);
                sys_set(350, 1);
                sys_set(353, 1);
            }
            c_engi_rcs();
            calculatethrust();
            calculateupkeep();
            if (id == 56 && plctrl.dockedidship == shipid)
            {
                gamectrl.audiomanager(sys_get(300 + id) ? "powerup" : "powerdown");
            }
        }
        else
        {
            // 50 to 52 and 53 to 55 are radio triples, set without toggling. Only thrust is
            // recomputed here, not upkeep.
            if (id >= 50 && id <= 55)
            {
                if (id <= 52)
                {
                    for (int k = 50; k < 53; k++)
                    {
                        sys_set(300 + k, (id == k) ? 1 : 0);
                    }
                }
                else
                {
                    for (int l = 53; l < 56; l++)
                    {
                        sys_set(300 + l, (id == l) ? 1 : 0);
                    }
                }
                c_engi_rcs();
                calculatethrust();
                return;
            }
            // Switching 59 on runs check3 and recalculates upkeep. Switching it off also
            // recomputes thrust.
            if (id == 59)
            {
                if (systemstats[3, id] == 0)
                {
                    systemstats[3, id] = 1;
                    engiupdate("check3");
                    calculateupkeep();
                    return;
                }
                systemstats[3, id] = 0;
                engiupdate("check3");
                calculatethrust();
                calculateupkeep();
                return;
            }
            if (id == 64)
            {
                if (systemstats[3, id] == 0)
                {
                    systemstats[3, id] = 1;
                    engiupdate("check3");
                    calculatethrust();
                    return;
                }
                systemstats[3, id] = 0;
                engiupdate("check3");
                calculatethrust();
                return;
            }
            // 66 does not change its own state here. When it reads 0 the press calls tryjump; when
            // it reads 1 the press does nothing.
            if (id == 66)
            {
                if (systemstats[3, id] == 0)
                {
                    tryjump();
                    return;
                }
            }
            else
            {
                // 67 and 69 mirror 59 and 64 for the check4 group. 69 also plays the power sound
                // when the player is docked to this ship.
                if (id == 67)
                {
                    if (systemstats[3, id] == 0)
                    {
                        systemstats[3, id] = 1;
                        engiupdate("check4");
                        calculateupkeep();
                        return;
                    }
                    systemstats[3, id] = 0;
                    engiupdate("check4");
                    calculatethrust();
                    calculateupkeep();
                    return;
                }
                if (id == 69)
                {
                    if (systemstats[3, id] == 0)
                    {
                        systemstats[3, id] = 1;
                        engiupdate("check4");
                        calculatethrust();
                        if (plctrl.dockedidship == shipid)
                        {
                            gamectrl.audiomanager("powerup");
                        }
                    }
                    else
                    {
                        systemstats[3, id] = 0;
                        engiupdate("check4");
                        calculatethrust();
                        if (plctrl.dockedidship == shipid)
                        {
                            gamectrl.audiomanager("powerdown");
                        }
                    }
                }
                else
                {
                    // 75 to 78 simply flip their state and rerun check5, which may immediately
                    // clear and lock them again.
                    if (id == 75)
                    {
                        if (systemstats[3, id] == 0)
                        {
                            systemstats[3, id] = 1;
                            engiupdate("check5");
                            return;
                        }
                        systemstats[3, id] = 0;
                        engiupdate("check5");
                        return;
                    }
                    if (id == 76)
                    {
                        if (systemstats[3, id] == 0)
                        {
                            systemstats[3, id] = 1;
                            engiupdate("check5");
                            return;
                        }
                        systemstats[3, id] = 0;
                        engiupdate("check5");
                        return;
                    }
                    if (id == 77)
                    {
                        if (systemstats[3, id] == 0)
                        {
                            systemstats[3, id] = 1;
                            engiupdate("check5");
                            return;
                        }
                        systemstats[3, id] = 0;
                        engiupdate("check5");
                        return;
                    }
                    if (id == 78)
                    {
                        if (systemstats[3, id] == 0)
                        {
                            systemstats[3, id] = 1;
                            engiupdate("check5");
                            return;
                        }
                        systemstats[3, id] = 0;
                        engiupdate("check5");
                        return;
                    }
                    // 90 to 99 toggle through sys_toggle and then rerun check5, which may clear
                    // them again. 90 on also sets 392, and 98 on also sets 399. 94 additionally
                    // recalculates nav assist and raises onNavAssistChanged.
                    if (id == 90)
                    {
                        sys_toggle(300 + id);
                        if (sys_get(300 + id))
                        {
                            sys_set(392, 1);
                        }
                        engiupdate("check5");
                        return;
                    }
                    if (id == 91)
                    {
                        sys_toggle(300 + id);
                        engiupdate("check5");
                        return;
                    }
                    if (id == 92)
                    {
                        sys_toggle(300 + id);
                        engiupdate("check5");
                        return;
                    }
                    if (id == 93)
                    {
                        sys_toggle(300 + id);
                        engiupdate("check5");
                        return;
                    }
                    if (id == 94)
                    {
                        sys_toggle(300 + id);
                        engiupdate("check5");
                        calcnavassist();
                        onNavAssistChanged?.Invoke();
                        return;
                    }
                    if (id == 95)
                    {
                        sys_toggle(300 + id);
                        engiupdate("check5");
                        return;
                    }
                    if (id == 96)
                    {
                        sys_toggle(300 + id);
                        engiupdate("check5");
                        return;
                    }
                    if (id == 97)
                    {
                        sys_toggle(300 + id);
                        engiupdate("check5");
                        return;
                    }
                    if (id == 98)
                    {
                        sys_toggle(300 + id);
                        if (sys_get(300 + id))
                        {
                            sys_set(399, 1);
                        }
                        engiupdate("check5");
                        return;
                    }
                    if (id == 99)
                    {
                        sys_toggle(300 + id);
                        engiupdate("check5");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds movement, rotation and boost figures from block counts and console states, then
    /// publishes them to shipstats. Each datactrl thrust table maps a block id to thrust per block,
    /// consumption per block, and the row-3 button index that must read 1. Only blocks that are
    /// present and have that button on contribute.
    /// </summary>
    private void calculatethrust()
    {
        spdthr = 0;
        spdthrrotele = 0;
        spdthrrotwater = 0;
        spdboost = 0;
        spdboostlimitprocentage = 1f;
        consthr = 0;
        consthrrotele = 0;
        consthrrotwater = 0;
        // Limit modes are checked in order and the first set one wins. 350 or no selection leaves
        // movement unlimited, 351 caps it at 30000 and 352 at 1000. Likewise 353 or none leaves
        // rotation unlimited, 354 caps it at 300 and 355 at 25.
        int movlimit = (sys_get(350) ? int.MaxValue : (sys_get(351) ? 30000 : (sys_get(352) ? 1000 : int.MaxValue)));
        int rotlimit = (sys_get(353) ? int.MaxValue : (sys_get(354) ? 300 : (sys_get(355) ? 25 : int.MaxValue)));
        foreach (KeyValuePair<int, Vector3Int> blockthrust in datactrl.blockthrust)
        {
            if (blockcount[blockthrust.Key] > 0 && systemstats[3, blockthrust.Value.z] == 1)
            {
                spdthr += blockcount[blockthrust.Key] * blockthrust.Value.x;
                consthr += blockcount[blockthrust.Key] * blockthrust.Value.y;
            }
        }
        // Capping scales consumption by the same ratio. For example, thrust 40000 with consumption
        // 800 under the 30000 cap becomes thrust 30000 and consumption 600.
        if (spdthr > movlimit)
        {
            consthr = Mathf.RoundToInt(consthr * 1f * movlimit / spdthr);
            spdthr = movlimit;
        }
        foreach (KeyValuePair<int, Vector3Int> blockthrustrotwater in datactrl.blockthrustrotwater)
        {
            if (blockcount[blockthrustrotwater.Key] > 0 && systemstats[3, blockthrustrotwater.Value.z] == 1)
            {
                spdthrrotwater += blockcount[blockthrustrotwater.Key] * blockthrustrotwater.Value.x;
                consthrrotwater += blockcount[blockthrustrotwater.Key] * blockthrustrotwater.Value.y;
            }
        }
        if (spdthrrotwater > rotlimit)
        {
            consthrrotwater = Mathf.RoundToInt(consthrrotwater * 1f * rotlimit / spdthrrotwater);
            spdthrrotwater = rotlimit;
        }
        foreach (KeyValuePair<int, Vector3Int> blockthrustrotele in datactrl.blockthrustrotele)
        {
            if (blockcount[blockthrustrotele.Key] > 0 && systemstats[3, blockthrustrotele.Value.z] == 1)
            {
                spdthrrotele += blockcount[blockthrustrotele.Key] * blockthrustrotele.Value.x;
                consthrrotele += blockcount[blockthrustrotele.Key] * blockthrustrotele.Value.y;
            }
        }
        int forwardboost = 0;
        int reverseboost = 0;
        int forwardacc = 0;
        int reverseacc = 0;
        // Boost cap: 319 or 316 set gives 50, otherwise 320 gives 120, otherwise 999999999.
        int boostlimit = ((sys_get(319) || sys_get(316)) ? 50 : ((!sys_get(320)) ? 999999999 : 120));
        int forwardh2 = 0;
        int reverseh2 = 0;
        // Boost is only summed while booster master 10 is on; otherwise spdboost and every boost
        // total stay 0.
        if (systemstats[3, 10] == 1)
        {
            bool boostersvertical = systemstats[3, 15] == 1 || systemstats[3, 16] == 1;
            bool boostersforward = systemstats[3, 13] == 1;
            foreach (KeyValuePair<int, List<Consume5Info>> blockboost in datactrl.blockboost)
            {
                if (blockcount[blockboost.Key] <= 0)
                {
                    continue;
                }
                int forwardcount = 0;
                // Components whose cmd reports facing forward count as forward. Every other placed
                // component, including null entries, counts as reverse.
                foreach (IComp value in scripts[blockboost.Key].Values)
                {
                    if (value != null && value.cmd(CMD.GETISFACINGFORWARD, 0, 0, false))
                    {
                        forwardcount++;
                    }
                }
                int reversecount = blockcount[blockboost.Key] - forwardcount;
                // Hydrogen use per block comes only from the first entry on grid 5.
                foreach (Consume5Info item in blockboost.Value)
                {
                    if (item.gridid == 5)
                    {
                        forwardh2 += forwardcount * item.amount;
                        reverseh2 += reversecount * item.amount;
                        break;
                    }
                }
                // Vertical modes (15 or 16) use every booster of the type, forward mode (13) the
                // forward-facing ones, and any other mode the reverse-facing ones.
                int activeboosters = (boostersvertical ? blockcount[blockboost.Key] : (boostersforward ? forwardcount : reversecount));
                foreach (Consume5Info boostinfo in blockboost.Value)
                {
                    // spdboost needs both state1 and state2 of an entry. The directional totals
                    // need only state1 and ignore the selected mode.
                    if (sys_get(boostinfo.state1) && sys_get(boostinfo.state2))
                    {
                        spdboost += activeboosters * boostinfo.acc;
                    }
                    if (sys_get(boostinfo.state1))
                    {
                        forwardboost += forwardcount * boostinfo.acc;
                        reverseboost += reversecount * boostinfo.acc;
                        forwardacc += forwardcount * boostinfo.acc;
                        reverseacc += reversecount * boostinfo.acc;
                    }
                }
            }
            // spdboostlimitprocentage records how far the boost was cut; spdboost 200 against cap
            // 50 gives 0.25. It stays 1 when the boost is under the cap.
            if (spdboost > boostlimit)
            {
                spdboostlimitprocentage = boostlimit * 1f / spdboost;
                spdboost = boostlimit;
            }
            if (forwardboost > boostlimit)
            {
                forwardboost = boostlimit;
            }
            if (reverseboost > boostlimit)
            {
                reverseboost = boostlimit;
            }
            // Reverse mode 14 flips the sign of spdboost, after capping.
            if (systemstats[3, 14] == 1)
            {
                spdboost = -spdboost;
            }
        }
        int h2rate = 0;
        // Hydrogen per 1000 units of acceleration for the active mode, using integer division;
        // forward mode with forwardh2 6 and forwardacc 120 gives 50. Reverse mode uses the reverse
        // totals, vertical uses both, and no mode gives 0. Zero acceleration gives 0 instead of a
        // division.
        h2rate = ((systemstats[3, 13] == 1) ? ((forwardacc == 0) ? 0 : (forwardh2 * 1000 / forwardacc)) : ((systemstats[3, 14] != 1) ? ((systemstats[3, 15] == 1 || systemstats[3, 16] == 1) ? ((forwardacc + reverseacc == 0) ? 0 : ((reverseh2 + forwardh2) * 1000 / (forwardacc + reverseacc))) : 0) : ((reverseacc == 0) ? 0 : (reverseh2 * 1000 / reverseacc))));
        shipstats.boost = forwardboost;
        shipstats.boostreverse = reverseboost;
        // Vertical boost adds both directions and is capped again, so 40 + 30 under cap 50 gives
        // 50.
        shipstats.boostvertical = ((reverseboost + forwardboost > boostlimit) ? boostlimit : (reverseboost + forwardboost));
        int currentboost = ((systemstats[3, 13] == 1) ? shipstats.boost : ((systemstats[3, 14] == 1) ? shipstats.boostreverse : ((systemstats[3, 15] == 1 || systemstats[3, 16] == 1) ? shipstats.boostvertical : 0)));
        shipstats.boostreal = ((currentboost > boostlimit) ? boostlimit : currentboost);
        shipstats.h2consumption = h2rate;
        shipstats.mov = spdthr;
        // Rotation combines both rotation sums, scaled by 16.7 and rounded, so a total of 30 gives
        // 501. version increments on every call.
        shipstats.rot = Mathf.RoundToInt((spdthrrotele + spdthrrotwater) * 16.7f);
        shipstats.version++;
    }
}
