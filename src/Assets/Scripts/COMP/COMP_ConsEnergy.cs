/*
 * Runs an energy console block on a ship. On init it walks the block's model hierarchy and finds
 * buttons, list text, shield bars, per-grid readouts and screens by their object names, then
 * subscribes update handlers to ship and grid events. Whether the block can run depends on the
 * auxiliary grid (grid 0) and on the block's saved cube state, which delayload applies shortly
 * after init. poweron and poweroff animate the main switch (button 0), and poweron shows the
 * screens again one second later. Button presses are relayed over the network before they take
 * effect, and onbuttonschanged redraws buttons from the ship's system tables; onDestroy removes
 * the subscriptions init made, under the same conditions.
 */
using System.Collections.Generic;
using UnityEngine;

public class COMP_ConsEnergy : IComp
{
    protected SHIP_Control shipctrl;
    protected GAME_Control gamectrl;
    protected DATA_Control datactrl;
    private REFERENCES_Control refs;
    protected NETWORK_Control netctrl;

    private GameObject gameObject;
    /// <summary>
    /// Index of this block in shipctrl.cubes; poweron, poweroff and delayload read and write the
    /// block's state through it.
    /// </summary>
    public int BLOCKID { get; private set; }
    public int BLOCKTYPE { get; private set; }

    /// <summary>
    /// This default is replaced in init, which keeps the height 0.15 but takes x from the first
    /// child and uses a fixed z.
    /// </summary>
    private Vector3 soundposition= new Vector3(0, 0.15f, 0);

    public Transform transf;

    /// <summary>
    /// Mirrors whether the auxiliary grid (gridid[0]) is on; poweron does nothing unless it is
    /// true.
    /// </summary>
    private bool haspower;
    /// <summary>
    /// True while the block is switched on; it guards poweron and poweroff so that each runs its
    /// animation and sound only once per change.
    /// </summary>
    private bool ison;

    private TextMesh in0list1;
    private TextMesh in0list2;
    /// <summary>
    /// Set in init only when both list text meshes were found; it decides whether the text-changed
    /// event is subscribed and unsubscribed.
    /// </summary>
    private bool doblocklist;

    /// <summary>
    /// Indexed 0 to 2 in ontextchanged, in the same order as shipctrl.powerstringsgen and
    /// powerstringscons.
    /// </summary>
    private string[] gridnames = { "AUXILIARY", "MAIN", "PLASMA" };

    protected Material[] btnmat;
    private string animon;
    private string animoff;
    private string soundon;
    private string soundoff;

    /// <summary>
    /// Sized to the number of grid definitions and indexed by grid id; a slot stays null unless the
    /// model has a readout for that grid.
    /// </summary>
    private CompGrid[] grids;
    /// <summary>
    /// Created only when the model has a shield part; slots 1 to 6 are used and slot 0 stays empty.
    /// </summary>
    private CompShield[] shields;

    private List<Btn> buttons = new List<Btn>();
    private List<ScreenData> screens = new List<ScreenData>();
    /// <summary>
    /// Distinct button-set numbers (button id / 100) found in the model; onbuttonschanged ignores
    /// sets not listed here.
    /// </summary>
    private List<int> presentbuttonsets = new List<int>();

    protected Transform misslist;
    protected GameObject btnselecttemplate;

    /// <summary>
    /// The order matters: both detection passes must finish before the grids register, because
    /// register only subscribes events for readouts that were found, and doblocklist and the button
    /// subscription also depend on what detection found.
    /// </summary>
    public virtual void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype)
    {
        BLOCKTYPE = blocktype;
        BLOCKID = index;
        shipctrl = _shipctrl;
        gamectrl = shipctrl.getGamectrl();
        datactrl = shipctrl.getDatactrl();
        refs = shipctrl.getRefs();
        netctrl = shipctrl.getNetctrl();
        gameObject = _gameObject;

        transf = gameObject.transform;
        // Allocated before detection because detectbuttons1 stores CompGrid objects straight into
        // this array by grid id.
        grids = new CompGrid[datactrl.grididdata.Count];

        // detectbuttons1 must come first, since detectbuttons2 attaches related objects to buttons
        // that are already in the list.
        detectbuttons1(transf);
        detectbuttons2(transf);
        foreach (CompGrid c in grids)
        {
            if (c != null)
                c.register();
        }
        // Shield displays are subscribed and filled at once so they show current values before any
        // shield change event arrives.
        if (shields != null)
        {
            shipctrl.onShieldsChanged += onshieldschanged;
            onshieldschanged();
        }
        btnmat = refs.mat.bntmat;

        // The animation and sound fields are comma-separated; the first entry is used for
        // switching on and the optional second for switching off.
        var blockinfo = shipctrl.getDatactrl().blockiddata[BLOCKTYPE];
        if(blockinfo.animations != null && blockinfo.animations.Length > 0)
        {
            string[] anims= blockinfo.animations.Split(',');
            animon = anims[0];
            if (anims.Length > 1)
                animoff = anims[1];
        }
        
        if (blockinfo.sounds != null && blockinfo.sounds.Length > 0)
        {
            string[] sounds = blockinfo.sounds.Split(',');
            soundon = sounds[0];
            if (sounds.Length > 1)
                soundoff = sounds[1];
        }

        soundposition = new Vector3(transf.GetChild(0).localPosition.x, 0.15f, -0.487f);
        // The block list is only redrawn when both halves (LISTA and LISTB) exist in the model.
        doblocklist = in0list1 != null && in0list2 != null;
        haspower = shipctrl.gridid[0].on;
        // The saved on/off state is applied after a 0.15 s delay rather than here.
        gamectrl.delayrun(delayload, 0.15f);
        if(doblocklist)
            shipctrl.onTextChangedCommand += ontextchanged;
        if(buttons.Count > 0)
            shipctrl.onButtonsChangedCommand += onbuttonschanged;
        // Subscribed for every block, with no condition, so onDestroy always removes it.
        shipctrl.gridid[0].onToggled += onauxtoggled;
    }
    
    /// <summary>
    /// Recurses depth-first, visiting children before the object itself, and sorts objects by name
    /// prefix. Button objects on layer 11 named like "B-205" get id 205 and button set 2; "LISTA"
    /// and "LISTB" are the two halves of the text list; "SHB3" and "SHT3" are the bar and percent
    /// text of shield 3; names starting with "IN" plus a type letter, a part letter and a grid key
    /// are grid readouts; and "SCREEN-305" becomes a screen with subsystem 3, system 5.
    /// </summary>
    private void detectbuttons1(Transform parent)
    {
        foreach (Transform child in parent)
        {
            if (child.childCount > 0)
                detectbuttons1(child);

            GameObject bGameObject = child.gameObject;
            
            // Only objects that also have a MeshRenderer become buttons; they start with tag "0"
            // and cache -1, so the first onbuttonschanged always redraws them.
            if (bGameObject.layer == 11 && bGameObject.name.Length > 0 && bGameObject.name[0] == 'B')
            {
                MeshRenderer smr = bGameObject.GetComponent<MeshRenderer>();
                if (smr != null)
                {
                    // The id is the text after the first '-' and must be a valid integer,
                    // otherwise int.Parse throws.
                    int btnid = int.Parse((bGameObject.name.Split('-'))[1]);

                    Transform transf = bGameObject.transform;
                    buttons.Add(new Btn { cache = -1, go= bGameObject, id=btnid, rend=smr, transf= transf, initialz= transf.localPosition.z });
                    bGameObject.tag = "0";
                    if (!presentbuttonsets.Contains(btnid / 100))
                        presentbuttonsets.Add(btnid / 100);
                }
            }
            else if (bGameObject.name.Length == 5 && bGameObject.name.StartsWith("LIST") )
            {
                // The fifth character picks the half: 'A' holds the auxiliary consumption list and
                // 'B' holds the rest, as ontextchanged lays them out.
                if (bGameObject.name[4] == 'A')
                    in0list1 = bGameObject.GetComponent<TextMesh>();
                else if (bGameObject.name[4] == 'B')
                    in0list2 = bGameObject.GetComponent<TextMesh>();
            }
            else if (bGameObject.name.StartsWith("SH") && bGameObject.name.Length == 4)
            {
                if (bGameObject.name[2] == 'B')
                {
                    // The digit after "SHB" is the shield number; any out-of-range character is
                    // clamped to 1 to 6, so "SHB9" writes to shield 6.
                    int shieldindex = Mathf.Clamp(bGameObject.name[3] - '0', 1, 6);
                    if (shields == null)
                        shields = new CompShield[7];
                    if (shields[shieldindex] == null)
                        shields[shieldindex] = new CompShield();
                    shields[shieldindex].bartransf = bGameObject.transform;
                }
                else if (bGameObject.name[2] == 'T')
                {
                    int shieldindex = Mathf.Clamp(bGameObject.name[3] - '0',1,6);
                    if (shields == null)
                        shields = new CompShield[7];
                    if (shields[shieldindex] == null)
                        shields[shieldindex] = new CompShield();
                    shields[shieldindex].proctxt = bGameObject.GetComponent<TextMesh>();
                }
            }
            else if (bGameObject.name.Length > 4 && bGameObject.name.StartsWith("IN"))
            {
                // 'T' parts are text readouts: S stored, M maximum stored, G generated, C
                // consumed, F fill or depletion time; the rest of the name after four characters
                // is the key into datactrl.griddata.
                if (bGameObject.name[2] == 'T')
                {
                    if (bGameObject.name[3] == 'S')
                    {
                        // Several parts of the same grid share one CompGrid, created by whichever
                        // part is found first; unknown grid keys are only logged.
                        if (datactrl.griddata.TryGetValue(bGameObject.name.Substring(4), out tempgrid))
                        {
                            if (grids[tempgrid.id] == null)
                                grids[tempgrid.id] = new CompGrid(shipctrl.gridid[tempgrid.id]);
                            grids[tempgrid.id].txtstore = bGameObject.GetComponent<TextMesh>();
                        }
                        else Debug.LogWarning("Unable to parse block part:" + bGameObject.name);
                    }
                    else if (bGameObject.name[3] == 'M')
                    {
                        if (datactrl.griddata.TryGetValue(bGameObject.name.Substring(4), out tempgrid))
                        {
                            if (grids[tempgrid.id] == null)
                                grids[tempgrid.id] = new CompGrid(shipctrl.gridid[tempgrid.id]);
                            grids[tempgrid.id].txtstoremax = bGameObject.GetComponent<TextMesh>();
                        }
                        else Debug.LogWarning("Unable to parse block part:" + bGameObject.name);
                    }
                    else if (bGameObject.name[3] == 'G')
                    {
                        if (datactrl.griddata.TryGetValue(bGameObject.name.Substring(4), out tempgrid))
                        {
                            if (grids[tempgrid.id] == null)
                                grids[tempgrid.id] = new CompGrid(shipctrl.gridid[tempgrid.id]);
                            grids[tempgrid.id].txtgen = bGameObject.GetComponent<TextMesh>();
                        }
                        else Debug.LogWarning("Unable to parse block part:" + bGameObject.name);
                    }
                    else if (bGameObject.name[3] == 'C')
                    {
                        if (datactrl.griddata.TryGetValue(bGameObject.name.Substring(4), out tempgrid))
                        {
                            if (grids[tempgrid.id] == null)
                                grids[tempgrid.id] = new CompGrid(shipctrl.gridid[tempgrid.id]);
                            grids[tempgrid.id].txtcons = bGameObject.GetComponent<TextMesh>();
                        }
                        else Debug.LogWarning("Unable to parse block part:" + bGameObject.name);
                    }
                    else if (bGameObject.name[3] == 'F')
                    {
                        if (datactrl.griddata.TryGetValue(bGameObject.name.Substring(4), out tempgrid))
                        {
                            if (grids[tempgrid.id] == null)
                                grids[tempgrid.id] = new CompGrid(shipctrl.gridid[tempgrid.id]);
                            grids[tempgrid.id].txtfill = bGameObject.GetComponent<TextMesh>();
                        }
                        else Debug.LogWarning("Unable to parse block part:" + bGameObject.name);
                    }
                }
                else if(bGameObject.name[2] == 'B')
                {
                    // 'B' parts are bar transforms whose scale shows stored, generated or consumed
                    // amounts.
                    if (bGameObject.name[3] == 'S')
                    {
                        if (datactrl.griddata.TryGetValue(bGameObject.name.Substring(4), out tempgrid))
                        {
                            if (grids[tempgrid.id] == null)
                                grids[tempgrid.id] = new CompGrid(shipctrl.gridid[tempgrid.id]);
                            grids[tempgrid.id].transfstored = bGameObject.transform;
                        }
                        else Debug.LogWarning("Unable to parse block part:" + bGameObject.name);
                    }
                    else if (bGameObject.name[3] == 'G')
                    {
                        if (datactrl.griddata.TryGetValue(bGameObject.name.Substring(4), out tempgrid))
                        { 
                            if (grids[tempgrid.id] == null)
                                grids[tempgrid.id] = new CompGrid(shipctrl.gridid[tempgrid.id]);
                            grids[tempgrid.id].transfgen = bGameObject.transform;
                        }
                        else Debug.LogWarning("Unable to parse block part:" + bGameObject.name);
                    }
                    else if (bGameObject.name[3] == 'C')
                    {
                        if (datactrl.griddata.TryGetValue(bGameObject.name.Substring(4), out tempgrid))
                        {
                            if (grids[tempgrid.id] == null)
                                grids[tempgrid.id] = new CompGrid(shipctrl.gridid[tempgrid.id]);
                            grids[tempgrid.id].transfcons = bGameObject.transform;
                        }
                        else Debug.LogWarning("Unable to parse block part:" + bGameObject.name);
                    }
                }
            } else if(bGameObject.name.StartsWith("SCREEN"))
            {
                // Example: "SCREEN-305" gives subsyst 3 and systid 5; subsyst 0 marks a screen
                // that is not tied to any system.
                int screenid = int.Parse(bGameObject.name.Split('-')[1]);
                screens.Add(new ScreenData { go = bGameObject, subsyst =screenid/100, systid= screenid%100 });
            }else if (bGameObject.name.StartsWith("MISS"))
            {
                misslist = bGameObject.transform;
            }else if (bGameObject.name.StartsWith("TMPBTNMISS"))
            {
                btnselecttemplate = bGameObject;
            }
        }
    }

    /// <summary>
    /// Links objects named like "IN8-205" to the button with the same id, so onbuttonschanged can
    /// show them while that system is on; an id with no matching button is ignored.
    /// </summary>
    private void detectbuttons2(Transform parent)
    {
        foreach (Transform child in parent)
        {
            if (child.childCount > 0)
                detectbuttons2(child);

            GameObject bGameObject = child.gameObject;

            if(bGameObject.name.Length > 4 && bGameObject.name.StartsWith("IN") && bGameObject.name[2] == '8')
            {
                int btnid = int.Parse((bGameObject.name.Split('-'))[1]);
                for(int i=0; i < buttons.Count; i++)
                {
                    if (btnid == buttons[i].id)
                    {
                        buttons[i].relatedgo = bGameObject;
                        break;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Applies the block's saved cube state (1 means on) and then pushes current values into every
    /// grid readout.
    /// </summary>
    private bool delayload()
    {
        haspower = shipctrl.gridid[0].on; 
        // Calling poweroff here when already off only hides the screens, since its animation part
        // needs ison.
        if (shipctrl.cubes[BLOCKID].state == 1)
            poweron();
        else
            poweroff();

        foreach(CompGrid c in grids)
        {
            if (c != null)
                c.updatevalues();
        }
        return false;
    }

    /// <summary>
    /// Losing auxiliary power switches a running block off, while regaining it only updates the
    /// flag, so the block stays off until it is turned on again.
    /// </summary>
    private void onauxtoggled(bool _haspower)
    {
        haspower = _haspower;
        if (ison && !_haspower)
            poweroff();
    }
    /// <summary>
    /// The whole switch-on part needs auxiliary power and the block being off; delaypoweron is
    /// scheduled either way, so screens are refreshed one second after any call.
    /// </summary>
    private void poweron()
    {
        if (haspower && !ison)
        {
            gamectrl.addanimation(animon, gameObject, true);
            if (soundon != null)
                gamectrl.audiomanager3d(soundon, 1.5f,transf, soundposition, 2);

            ison = true;
            foreach (CompGrid c in grids)
            {
                if (c != null)
                    c.ison = true;
            }
            shipctrl.cubes[BLOCKID].state = 1;
            // Upkeep and startup run only once the ship has finished loading, so during load the
            // block just records its state.
            if (shipctrl.shipwasloaded2)
                shipctrl.calculateupkeep();
            if(shipctrl.shipwasloaded2)
                startup();

            // Screens are hidden at switch-on and shown again by delaypoweron after the one-second
            // delay.
            foreach (ScreenData s in screens)
                s.go.SetActive(false);

            if (buttons != null)
            {
                for (int i = 0; i < buttons.Count; i++)
                {
                    // Button 0 is the power switch: it is pressed in to z = -0.489 and gets
                    // material 3, the same index as a pressable active system button.
                    if (buttons[i].id == 0)
                    {
                        Vector3 pos = buttons[i].go.transform.localPosition;
                        pos.z = -0.489f;
                        gamectrl.addcustomanimation(ANIMTYPE.MOVETO, pos, 0.1f, buttons[i].go, true);
                        buttons[i].rend.sharedMaterial = btnmat[3];
                        break;
                    }
                }
            }
        }
        gamectrl.delayrun(delaypoweron, 1f);
    }
    /// <summary>
    /// Unlike poweron, upkeep is recalculated without checking whether the ship has finished
    /// loading.
    /// </summary>
    private void poweroff()
    {
        if (ison)
        {
            gamectrl.addanimation(animoff,gameObject, true);
            if (soundoff !=null)
                gamectrl.audiomanager3d(soundoff, 1.5f, transf, soundposition, 2);

            ison = false;
            foreach (CompGrid c in grids)
            {
                if (c != null)
                    c.ison = false;
            }
            // Writing 0 back to the cube state makes delayload restore the block as off.
            shipctrl.cubes[BLOCKID].state = 0;
            shipctrl.calculateupkeep();

            if (buttons != null)
            {
                for (int i = 0; i < buttons.Count; i++)
                {
                    if (buttons[i].id == 0)
                    {
                        Vector3 pos = buttons[i].go.transform.localPosition;
                        pos.z = -0.483f;
                        gamectrl.addcustomanimation(ANIMTYPE.MOVETO, pos, 0.1f, buttons[i].go, true);
                        buttons[i].rend.sharedMaterial = btnmat[1];
                        break;
                    }
                }
            }
        }
        
        // Screens are hidden on every call, even when the block was already off.
        foreach (ScreenData s in screens)
            s.go.SetActive(false);
    }

    
    /// <summary>
    /// The null check stops work once the block's GameObject has been destroyed during the delay.
    /// </summary>
    private bool delaypoweron()
    {
        if (gameObject == null)
            return false;
        foreach (ScreenData s in screens)
            s.go.SetActive(ison && haspower &&(s.subsyst ==0|| shipctrl.systemstats[s.subsyst,s.systid]==1));
        return false;
    }

    /// <summary>
    /// Builds six text blocks, consumed at even indices and generated at odd indices, for the
    /// auxiliary, main and plasma grids. Each entry is a Vector3Int whose x is power in watts, y is
    /// the block type id and z is the count; for example (1500, 7, 3) shows "+ 1.5 KW" followed by
    /// block 7's name and " x3".
    /// </summary>
    private void ontextchanged()
    {
        if (!ison || in0list1 ==null || in0list2 == null)
            return;
        Dictionary<int, Data_Block> blockiddata = datactrl.blockiddata;

        string[] strings = { "", "","","","","" };

        for (int j = 0; j < 3; j++)
        {
            string str = gridnames[j]+" Generated\n";
            string str2 = gridnames[j] + " Consumed\n";
            for (int i = 0; i < shipctrl.powerstringsgen[j].Count; i++)
            {
                Vector3Int vec = shipctrl.powerstringsgen[j][i];
                // Block type ids in the list must exist in blockiddata, otherwise the dictionary
                // lookup throws.
                str += "+ " + formatpower1(vec.x) + " \t" + blockiddata[vec.y].name + ((vec.z > 1) ? " x" + vec.z.ToString() : "") + "\n";
            }
            strings[j * 2+1] = str;
            for (int i = 0; i < shipctrl.powerstringscons[j].Count; i++)
            {
                Vector3Int vec = shipctrl.powerstringscons[j][i];
                str2 += "- " + formatpower1(vec.x) + " \t" + blockiddata[vec.y].name + ((vec.z > 1) ? " x" + vec.z.ToString() : "") + "\n";
            }
            strings[j * 2] = str2;
        }
        // LISTA shows only auxiliary consumption; LISTB shows main and plasma consumption and then
        // generation for all three grids.
        in0list1.text = strings[0];
        in0list2.text = strings[2] + "\n" + strings[4] + "\n" +
                        strings[1] + "\n" + strings[3] + "\n" + strings[5];
    }

    /// <summary>
    /// Values are scaled with integer division and then divided by 100.0f, which keeps two
    /// decimals. Example: 12345 gives 1234 / 100 = 12.34 KW, and 2500000 gives 250 / 100 = 2.5 MW;
    /// 999 stays "999 W".
    /// </summary>
    private string formatpower1(int value)
    {
        if (value < 1000)
            return value.ToString() + " W";
        else if (value < 100000)
            return (value / 10 / 100.0f).ToString() + " KW";
        else
            return (value / 10000 / 100.0f).ToString() + " MW";
    }

    /// <summary>
    /// Only shields that the model has parts for are updated. Example: shield 450 with a maximum of
    /// 900 gives 45000 / 900 = 50, so the bar scales to 0.5 on y and the text reads "50%".
    /// </summary>
    private void onshieldschanged()
    {
        for (int i = 1; i < 7; i++)
        {
            CompShield c = shields[i];
            if (c != null)
            {
                // A maximum below 1 is treated as 1 so the division cannot fail; the result is an
                // integer percent and can be above 100 if a shield is over its maximum.
                int a = (shipctrl.shipshields[i]*100) / (shipctrl.maxshipshields1<1?1:shipctrl.maxshipshields1);
                if (c.cache != a)
                {
                    c.cache = a;
                    if (c.bartransf != null)
                        c.bartransf.localScale = new Vector3(1, c.cache * 0.01f, 1);
                    if (c.proctxt != null)
                        c.proctxt.text = c.cache.ToString()+"%";
                }
            } 
        }
    }

    /// <summary>
    /// Button state: pressed is the last system value drawn and cache is the last material index,
    /// -1 until the first redraw.
    /// </summary>
    private class Btn
    {
        public int id;
        public int pressed;
        public int cache = -1;
        public float initialz;
        public GameObject go;
        public GameObject relatedgo;
        public Transform transf;
        public MeshRenderer rend;
    }

    /// <summary>
    /// With request set, a client only sends the press to the server and returns, so the press is
    /// applied later when it comes back; the server sends it to clients and then applies it
    /// locally. Without request, or when nothing can be sent, the press is applied straight away.
    /// </summary>
    public virtual void pressButton(int id, int type, int state, bool request, bool bypass)
    {
        // Button 566 may not be switched on from off while the ship is out of docking range; the
        // player gets a popup and nothing is sent.
        if (request && id== 566 && !shipctrl.sys_get(id) && shipctrl.sys_getpressable(id) && !shipctrl.candock)
        {
            shipctrl.getPlctrl().popuptext("Not in range.");
            return;
        }

        if (request && netctrl.cansend)
        {
            Msg_17_Sendpress msg = new Msg_17_Sendpress
            {
                shipid = shipctrl.shipid,
                blockid = BLOCKID,
                buttonid = id,
                buttontype = type,
                state = state
            };

            if (netctrl.isserver)
                netctrl.sendtoclients(msg, true);
            else
            {
                netctrl.sendtoserver(msg, true);
                return;
            }
        }
        // Button 0 toggles power; mission checks get a key of BLOCKTYPE * 1000 + id, so block type
        // 12 with button 205 reports 12205.
        if(id==0)
        {
            if (ison)
                poweroff();
            else if (!ison && haspower)
                poweron();
            gamectrl.checkmission("press", BLOCKTYPE * 1000 + id, 1, "", new Vec3(transf.position));
        }else if (ison && id > 99 && shipctrl.systemstatspressable[id/100, id % 100] == 1)
        {
            // System buttons (id of 100 or more) act only while the block is on and the system is
            // marked pressable; the ship then handles the change itself.
            gamectrl.checkmission("press", BLOCKTYPE * 1000 + id, 1, "", new Vec3(transf.position));
            shipctrl.updatebutton(id);
        }   
    }
    /// <summary>
    /// Runs after switch-on once the ship has loaded: it refreshes the list, rechecks auxiliary
    /// power and redraws the buttons of the first button set found.
    /// </summary>
    private void startup()
    {
        if (doblocklist)
            ontextchanged();
        Grid g = shipctrl.gridid[0];
        onauxtoggled(g.on);
        // Only the first set is passed, but onbuttonschanged redraws every button of the block
        // once the set passes its check.
        if(presentbuttonsets.Count>0)
            onbuttonschanged(presentbuttonsets[0]);
    }

    /// <summary>
    /// Mirrors the conditions used in init so that each handler is removed exactly when it was
    /// added.
    /// </summary>
    public virtual void onDestroy(bool dropitems)
    {
        foreach (CompGrid c in grids)
        {
            if (c != null)
                c.unregister();
        }
        if (shields != null)
            shipctrl.onShieldsChanged -= onshieldschanged;
        if (doblocklist)
            shipctrl.onTextChangedCommand -= ontextchanged;
        if (buttons.Count > 0)
            shipctrl.onButtonsChangedCommand -= onbuttonschanged;
        shipctrl.gridid[0].onToggled -= onauxtoggled;
    }

    /// <summary>
    /// type is a button set number; events for sets this block has no buttons in are ignored.
    /// </summary>
    private void onbuttonschanged(int type)
    {
        if (!presentbuttonsets.Contains(type))
            return;

        // Screens tied to a system follow its state at once here, without the one-second delay of
        // delaypoweron.
        foreach (ScreenData s in screens)
        {
            if (s.subsyst > 0)
                s.go.SetActive(ison && haspower && shipctrl.systemstats[s.subsyst,s.systid] == 1);
        }
        bool playMolly = false;
        bool playflashlight = false;
        foreach (Btn b in buttons)
        {
            if (b.id != 0)
            {
                int value = shipctrl.systemstats[b.id / 100, b.id % 100];
                // Material index combines both flags: pressable (0 or 1) plus twice the on value.
                // Example: pressable 1 and on 1 give 3; pressable 1 and off give 1.
                int sum = shipctrl.systemstatspressable[b.id / 100, b.id % 100]+ value*2;
                
                if (sum != b.cache)
                {
                    // The button is only animated when the on value changes: on pushes it 0.003
                    // deeper than its starting z, and off returns it to the start.
                    if (b.pressed != value)
                    {
                        Vector3 pos = b.transf.localPosition;
                        pos.z = b.initialz - value * 0.003f;
                        if (value==1)
                            playMolly = true;
                        if (value == 0)
                            playflashlight = true;
                        gamectrl.addcustomanimation(ANIMTYPE.MOVETO, pos, 0.1f, b.go, true);
                    }
                    if (b.relatedgo != null && b.relatedgo.activeSelf != (value== 1))
                        b.relatedgo.SetActive(value == 1);

                    b.cache = sum;
                    b.pressed = value;
                    // The tag is "1" exactly when the system is on, because sum is above 1 only
                    // when value is 1.
                    b.go.tag = (b.cache > 1) ? "1" :
                        "0";
                    b.rend.sharedMaterial = btnmat[sum];
                    
                }
            }
        }
        // Each sound plays at most once per call, however many buttons changed.
        if(playMolly)
            gamectrl.audiomanager3d("buttonmolly", 1.3f, transf, soundposition, 1);
        if(playflashlight)
            gamectrl.audiomanager3d("flashlight", 1.3f, transf, soundposition, 1);
    }

    private class ScreenData
    {
        public GameObject go;
        public int subsyst;
        public int systid;
    }

    /// <summary>
    /// Takes no action for any command and always reports true.
    /// </summary>
    public bool cmd(CMD cmd, int data1, int data2, bool request)
    {
        return true;
    }

    /// <summary>
    /// Scratch target for the TryGetValue calls in detectbuttons1; it holds no lasting state.
    /// </summary>
    private Data_Grid tempgrid;

    /// <summary>
    /// Display state for one grid: the text and bar parts found in the model, plus caches of the
    /// last drawn values so unchanged values are not redrawn. Caches start at -1 so the first
    /// update always draws.
    /// </summary>
    private class CompGrid
    {
        public TextMesh txtgen;
        public TextMesh txtcons;
        public TextMesh txtstore;
        public TextMesh txtstoremax;
        public TextMesh txtfill;

        public Transform transfgen;
        public Transform transfcons;
        public Transform transfstored;

        private Data_Grid gridinfo;

        private long cachegen = -1;
        private long cachecons = -1;
        private long cachedstored = -1;
        private long cachedmasxtored = -1;
        private long cacheddepleate = -1;

        /// <summary>
        /// Set by poweron and poweroff of the block; while false the handlers return early, so
        /// readouts keep their last values and caches.
        /// </summary>
        public bool ison = true;

        private Grid shipgrid;
        public CompGrid(Grid _shipgrid)
        {
            shipgrid = _shipgrid;
            gridinfo = shipgrid.gridinfo;
        }
        /// <summary>
        /// Pushes the grid's current values through the same handlers that register subscribes,
        /// which is how delayload fills readouts before the first event.
        /// </summary>
        public void updatevalues()
        {
            if (txtstore != null || txtstoremax != null || transfstored != null)
                onstoredchanged(shipgrid.stored, shipgrid.maxstore);
            if (txtgen != null || txtcons != null || transfgen != null || transfcons)
                ongenconschanged(shipgrid.gen, shipgrid.cons);
            if (txtfill != null)
                onfillchanged(shipgrid.filltime);
        }
        /// <summary>
        /// Each event is subscribed only when a matching part exists; unregister must test the same
        /// conditions.
        /// </summary>
        public void register()
        {
            if (txtstore != null || txtstoremax != null || transfstored != null)
                shipgrid.onStoredChanged += onstoredchanged;
            if (txtgen != null || txtcons != null || transfgen != null || transfcons)
                shipgrid.onGenConsChanged += ongenconschanged;
            if (txtfill != null)
                shipgrid.onFillChanged += onfillchanged;
        }
        public void unregister()
        {
            if (txtstore != null || txtstoremax != null || transfstored != null)
                shipgrid.onStoredChanged -= onstoredchanged;
            if (txtgen != null || txtcons != null || transfgen != null || transfcons)
                shipgrid.onGenConsChanged -= ongenconschanged;
            if (txtfill != null)
                shipgrid.onFillChanged -= onfillchanged;
        }

        /// <summary>
        /// The bar is rescaled before the caches are updated, because it compares against the old
        /// cached values. Example: 500 of 1000 scales the bar to about 0.5; the small added
        /// constant keeps a zero maximum from dividing by zero.
        /// </summary>
        private void onstoredchanged(long value, long max)
        {
            if (!ison)
                return;
            if (transfstored !=null)
            {
                if(value != cachedstored || max != cachedmasxtored)
                transfstored.localScale = new Vector3(1,value/(max+0.0001f),1);
            }
            if (value != cachedstored)
            {
                if (txtstore != null)
                    txtstore.text = Utils.formatvalue(value, gridinfo.measurementunit);
                cachedstored = value;
            }
            if (max != cachedmasxtored)
            {
                if (txtstoremax != null)
                    txtstoremax.text = Utils.formatvalue(max, gridinfo.measurementunit);
                cachedmasxtored = max;
            } 
        }
        /// <summary>
        /// The larger of generation and consumption fills its bar and the other is scaled relative
        /// to it. Example: gen 300 and cons 100 give bars 1 and about 0.33; when both are equal,
        /// including both 0, each bar shrinks to 0.0001.
        /// </summary>
        private void ongenconschanged(long gen, long cons)
        {
            if (!ison)
                return;
            if (gen != cachegen || cons != cachecons)
            {
                if (gen != cachegen && txtgen != null)
                    txtgen.text = gridinfo.printname2 + ":" + Utils.formatvalue(gen, gridinfo.measurementunit);
                if (cons != cachecons && txtcons != null)
                    txtcons.text = "Cons.:" + Utils.formatvalue(cons, gridinfo.measurementunit);
                cachegen = gen;
                cachecons = cons;
                float genval=0.0001f;
                float consval= 0.0001f;
                if (gen > cons)
                {
                    genval = 1;
                    consval = (cons*1.0f)/(gen+0.001f);
                   
                } else if (gen < cons)
                {
                    genval = (gen * 1.0f) / (cons + 0.001f);
                    consval =  1;
                   
                }
                if (transfgen != null)
                    transfgen.localScale = new Vector3(genval, 1, 1);
                if (transfcons != null)
                    transfcons.localScale = new Vector3(consval, 1, 1);
            }
        }
        /// <summary>
        /// A positive time is shown as time to fill, a negative time as time to deplete using its
        /// absolute value, and zero as a dash.
        /// </summary>
        private void onfillchanged(long time)
        {
            if (!ison)
                return;
            if (txtfill != null && time != cacheddepleate)
            {
                if (time == 0)
                    txtfill.text = "     -";
                else if (time < 0)
                {
                    txtfill.text = "     Depleate in:\n  "+Utils.formattime(-time);
                }
                else
                {
                    txtfill.text = "     Fill in:\n"+Utils.formattime(time);
                }
                    
                cacheddepleate = time;
            }
        }
    }

    /// <summary>
    /// Parts of one shield readout; cache holds the last percent drawn and starts at -1 so the
    /// first update always draws.
    /// </summary>
    private class CompShield{
        public Transform bartransf;
        public TextMesh proctxt;
        public int cache = -1;
    }
}
