/*
 * Runs the in-game PDA panels: galaxy and sector maps, the crew roster with kick and ban, the ban
 * list, missions, diplomacy and a grid-based ship designer. Most panels are rebuilt the same way:
 * clones left under a template's parent are destroyed, then the template is cloned once per entry,
 * and button listeners capture per-iteration copies of the data. setreferences must run before
 * init and Update, because every collaborator field is filled from sibling components. The
 * designer keeps one byte grid per deck in shipdesign. It parses the grid from a
 * "height|x,y,w,h,..." string, edits it by mouse painting in Update, redraws it to a texture after
 * each change, and exports it back to the same string format for saving or for sending as a
 * planned design.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Needs DATA_Control, GAME_Control, REFERENCES_Control, PLAYER_Control and NETWORK_Control on the
/// same GameObject, because setreferences looks them up with GetComponent and nothing else assigns
/// them.
/// </summary>
public class PDA_Control : MonoBehaviour
{
    private DATA_Control datactrl;
    private GAME_Control gamectrl;
    private PLAYER_Control plctrl;
    private NETWORK_Control netctrl;
    private REFERENCES_Control refs;

    /// <summary>
    /// Until this runs, all five fields are null, and Update, init and every panel method would
    /// throw on their first dereference.
    /// </summary>
    public void setreferences(){
        this.datactrl = base.GetComponent<DATA_Control>();
        this.gamectrl = base.GetComponent<GAME_Control>();
        this.refs = base.GetComponent<REFERENCES_Control>();
        this.plctrl = base.GetComponent<PLAYER_Control>();
        this.netctrl = base.GetComponent<NETWORK_Control>();
    }

    /// <summary>
    /// drawsector is given a null list, which is only valid because justclear returns before the
    /// list is enumerated; the three calls leave both maps empty and the designer in its blank
    /// state.
    /// </summary>
    public void init(){
        this.drawsector(null, true);
        this.cleargalaxy();
        this.designer_init();
    }

    /// <summary>
    /// Countdown in seconds for the slower designer polling. It only advances while the PDA is
    /// open, because Update skips everything otherwise.
    /// </summary>
    private float timer1s = 1f;

    public void Update(){
        // Nothing here runs before the network game stage passes 4 or while the PDA object is
        // hidden, so neither painting nor polling happens in menus or with the PDA closed.
        if(this.netctrl.gamestage>4 && this.refs.pl.pdaobj.activeSelf){//player in game
            // Called every frame, not on the timer, so a held mouse button paints cells
            // continuously as the cursor moves.
            designer_checkpress();
            timer1s-=Time.deltaTime;
            if(timer1s<0)
            {
                // Reset to a full second rather than adding to the remainder; any overshoot is
                // dropped, so a reload below happens at most about once per second.
                timer1s = 1f;
                // Only the designer mode that is showing gets polled, so a designer showing a
                // file-based design never reloads itself from the ship.
                if(designer_designtype == DESIGNTYPE.CURENTSHIP)
                {
                    designer_checkcurrentship();
                }
                if(designer_designtype == DESIGNTYPE.PLANNED)
                {
                    designer_checkplanned();
                }
            }
        }
    }

    /// <summary>
    /// Scale from sector-relative coordinates to UI pixels. For example, an entity at pos.x 0.5
    /// lands 300 px right of the map origin; z is negated so larger z appears higher on screen.
    /// </summary>
    private float mapsize = 600f;
    /// <summary>
    /// Rebuilds the galaxy map with one clickable square per map.sectors entry. The centre sector
    /// is red, unknown sectors are black and the current known sector is cyan; others keep the
    /// template colour.
    /// </summary>
    public void drawgalaxy(GalaxyMap map)
    {
        this.cleargalaxy();
        float scalex = 640f;
        float scaley = -650f;
        // Container four levels above the template's parent. It is switched on for the duration of
        // the build and switched back off at the end only if it started inactive.
        GameObject gameObject = this.refs.pda.map_galaxy_sector.transform.parent.parent.parent.parent.gameObject;
        bool activeSelf = gameObject.activeSelf;
        if (!activeSelf)
        {
            gameObject.SetActive(true);
        }
        int currentsector = this.gamectrl.univ.currentsector;

        // Used as a set of the sector ids the universe has stored. Dictionary.Add throws if two
        // stored sectors share a sectorid.
        Dictionary<int, bool> knownsectors = new Dictionary<int, bool>();//galaxy sectors that are known
        Stored_Sector[] sectors = this.gamectrl.univ.sectors;
        for (int i = 0; i < sectors.Length; i++)
        {
            knownsectors.Add(sectors[i].sectorid, true);
        }

        for (int j = 0; j < map.sectors.Length; j++)
        {
            SectorPosition sectordata = map.sectors[j];
            GameObject sectorbutton = UnityEngine.Object.Instantiate<GameObject>(this.refs.pda.map_galaxy_sector, this.refs.pda.map_galaxy_sector.transform.parent);
            sectorbutton.SetActive(true);
            // The centre check comes first, so the centre sector stays red even when it is unknown
            // or is the current sector.
            if (sectordata.iscenter)
            {
                sectorbutton.GetComponent<Image>().color = Color.red;
            }
            else
            {
                if (!knownsectors.ContainsKey(sectordata.index))//mark unknown sectors by black
                {
                    sectorbutton.GetComponent<Image>().color = Color.black;
                }
                else if (sectordata.index == currentsector)
                {
                    sectorbutton.GetComponent<Image>().color = Color.cyan;
                }
            }
            // The sector's px and py are scaled and offset; for example px 0.5 and py 0.2 give
            // (327, -153), with y negated because UI y grows upward.
            sectorbutton.GetComponent<RectTransform>().anchoredPosition = new Vector2(sectordata.px * scalex + 7f, sectordata.py * scaley - 23f);
            sectorbutton.transform.GetChild(0).GetComponent<Text>().text = sectordata.printindex.ToString();
            // sectordata is declared inside the loop body, so each button's listener sees its own
            // sector and not the last one drawn.
            sectorbutton.GetComponent<Button>().onClick.AddListener(delegate
            {
                if (Input.GetKey(KeyCode.LeftControl))//holding left control to activate jump teleport
                {
                    this.plctrl.onChatEntered("/mfmjump " + sectordata.printindex.ToString());//execute command directly instead of message
                }
                else
                {
                    // Difficulty falls linearly with dist. For example, dist 0.35 gives 65, shown
                    // as "65%", and is passed to the wave info as 0.65.
                    int difficulty = Mathf.RoundToInt(100f - sectordata.dist * 100f);
                    this.plctrl.popuptext("Dificulty:" + difficulty.ToString() + "%\nOres:" + this.gamectrl.getsectorores(difficulty) + "\n" + this.gamectrl.getwavesectorinfo(difficulty * 0.01f));
                }
            });
        }
        if (!activeSelf)
        {
            gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Starts at index 2 to keep the template at child 0 and the position marker moved by
    /// setposingalaxy at child 1. Destroy is deferred to the end of the frame, so childCount does
    /// not shrink while the loop runs.
    /// </summary>
    private void cleargalaxy()
    {
        for (int i = 2; i < this.refs.pda.map_galaxy_sector.transform.parent.childCount; i++)
        {
            UnityEngine.Object.Destroy(this.refs.pda.map_galaxy_sector.transform.parent.GetChild(i).gameObject);
        }
    }
    /// <summary>
    /// sectorid is used directly as an index into galaxymap.sectors. The marker uses the same 640
    /// and -650 scaling and offsets as the squares in drawgalaxy, so it sits on the matching
    /// square.
    /// </summary>
    public void setposingalaxy(int sectorid)
    {
        Transform child = this.refs.pda.map_galaxy_sector.transform.parent.GetChild(1);
        float sectorx = this.gamectrl.galaxymap.sectors[sectorid].px;
        float sectory = this.gamectrl.galaxymap.sectors[sectorid].py;
        child.GetComponent<RectTransform>().anchoredPosition = new Vector2(sectorx * 640f + 7f, sectory * -650f - 23f);
    }
    /// <summary>
    /// Rebuilds the sector map from the entity list. Types 0 to 3 map to star, asteroid field,
    /// station and planet sprites; any other type keeps the "a_none" sprite and the template's
    /// name.
    /// </summary>
    public void drawsector(List<SectorEntity> map, bool justclear = false)
    {
        // Keeps child 0 (the template) and child 1 (the player marker moved by setposinsector);
        // every other child is a clone from an earlier draw.
        for (int i = 2; i < this.refs.pda.map_sector_area.transform.parent.childCount; i++)
        {
            UnityEngine.Object.Destroy(this.refs.pda.map_sector_area.transform.parent.GetChild(i).gameObject);
        }

        if (justclear)
        {
            return;
        }
        // The container is activated temporarily, as in drawgalaxy, and restored at the end only
        // if it was inactive before.
        GameObject gameObject = this.refs.pda.map_sector_area.transform.parent.parent.parent.parent.gameObject;
        bool activeSelf = gameObject.activeSelf;
        if (!activeSelf)
        {
            gameObject.SetActive(true);//temporaryly activate if previously innactive
        }
        foreach (SectorEntity sectorEntity in map)
        {
            GameObject entityicon = UnityEngine.Object.Instantiate<GameObject>(this.refs.pda.map_sector_area, this.refs.pda.map_sector_area.transform.parent);
            string spritename = "a_none";
            if (sectorEntity.type == 0)
            {
                spritename = "pda_map_star";
                entityicon.name = "Star";
            }
            else if (sectorEntity.type == 1)
            {
                spritename = "pda_map_asteroidfield";
                entityicon.name = "A. Field";
            }
            else if (sectorEntity.type == 2)
            {
                spritename = "pda_map_station";
                entityicon.name = "Station";
            }
            else if (sectorEntity.type == 3)
            {
                spritename = "pda_map_planet";
                entityicon.name = "Planet";
            }
            // Planets also get an orbit ring anchored at the map origin, with a diameter sized so
            // the ring passes through the planet's position.
            if (sectorEntity.type == 3)
            {
                GameObject orbit = UnityEngine.Object.Instantiate<GameObject>(this.refs.pda.map_sector_area, this.refs.pda.map_sector_area.transform.parent);
                orbit.SetActive(true);
                orbit.GetComponent<Image>().sprite = this.datactrl.imagedata["pda_map_orbit"].sprite;
                RectTransform rectTransform = orbit.GetComponent<Image>().rectTransform;
                Vector2 unitsize = new Vector2(1f, 1f);
                Vector2 planetpos = new Vector2((float)sectorEntity.pos.x * this.mapsize, (float)sectorEntity.pos.z * -this.mapsize);
                // Diameter is twice the planet's pixel distance from the origin, plus 1%. For
                // example, pos (0.3, _, 0.4) maps to (180, -240), so the distance is 300 and the
                // ring is 606 px across.
                rectTransform.sizeDelta = unitsize * planetpos.magnitude * 2f * 1.01f;
                orbit.GetComponent<RectTransform>().anchoredPosition = default(Vector2);
                orbit.name = "Orbit";
                orbit.transform.GetChild(0).GetComponent<Text>().text = "";
            }
            entityicon.SetActive(true);
            // imagedata is indexed directly, so every sprite name used here, including "a_none",
            // must exist in it or the indexer throws.
            entityicon.GetComponent<Image>().sprite = this.datactrl.imagedata[spritename].sprite;
            entityicon.GetComponent<Image>().rectTransform.sizeDelta = ((sectorEntity.type == 3) ? new Vector2(30f, 30f) : ((sectorEntity.type == 0) ? new Vector2(30f, 30f) : new Vector2(30f, 30f)));
            // Same mapping as the orbit ring: x times mapsize and z times negative mapsize, so the
            // planet icon sits on its ring.
            Vector2 anchoredPosition = new Vector2((float)sectorEntity.pos.x * this.mapsize, (float)sectorEntity.pos.z * -this.mapsize);
            entityicon.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;
            entityicon.transform.GetChild(0).GetComponent<Text>().text = "";
        }
        if (!activeSelf)
        {
            gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Moves the player marker (child 1 of the sector map). The universe coordinate is divided by
    /// the negated sector size before scaling; for example, coord (1000, _, 500) with sectorsize
    /// 2000 gives (-0.5, _, -0.25) and then (-300, 150) px.
    /// </summary>
    public void setposinsector()
    {
        Transform child = this.refs.pda.map_sector_area.transform.parent.GetChild(1);
        Vec3 univcoord = this.gamectrl.getunivcoord() / (double)(-this.gamectrl.univ.sectorsize);
        Vector2 anchoredPosition = new Vector2((float)univcoord.x * this.mapsize, (float)univcoord.z * -this.mapsize);
        child.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;
    }

    /// <summary>
    /// Rebuilds the crew list, keeping only the template at child 0; passing clear leaves it empty.
    /// The local player is always entry 1, marked captain when this instance is the server.
    /// </summary>
    public void updateroster(bool clear)
    {
        Transform parent = this.refs.pda.roster.transform.parent;
        for (int i = 1; i < parent.childCount; i++)
        {
            UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
        }
        // Running entry number, incremented as each line is built, so the numbering stays
        // continuous when mpplayers slots are skipped as not in use.
        int entryno = 1;
        if (!clear)
        {
            GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.refs.pda.roster, parent);
            gameObject.SetActive(true);
            gameObject.transform.GetChild(0).gameObject.GetComponent<Text>().text = string.Concat(new string[]
            {
                (entryno++).ToString(),
                ") <color=",
                this.netctrl.isserver ? "red>[Cpt.]" : "yellow>[Lt]",
                "</color> ",
                this.datactrl.playerinfo.name
            });
            // Remote players are listed only when the network layer can send; otherwise the roster
            // shows the local player alone.
            if (this.netctrl.cansend)
            {
                for (int i = 0; i < this.netctrl.mpplayers.Length; i++)
                {
                    // Per-iteration copies, so each entry's button listeners keep their own player
                    // slot.
                    int pli = i;
                    NETWORK_Control.MPPlayer pl = this.netctrl.mpplayers[pli];
                    if (pl.inuse)
                    {
                        GameObject playerentry = UnityEngine.Object.Instantiate<GameObject>(this.refs.pda.roster, parent);
                        playerentry.SetActive(true);
                        Transform child = playerentry.transform;
                        child.GetChild(0).gameObject.GetComponent<Text>().text = string.Concat(new string[]
                        {
                            (entryno++).ToString(),
                            ") <color=",
                            (i == 0) ? "red>[Cpt.]" : "yellow>[Lt.]",
                            "</color> ",
                            pl.name,
                            "(",
                            pl.conid.ToString(),
                            " ",
                            this.netctrl.isserver ? ((!(pl.playerrefhostonly.connid.ToString() == null) ) ? pl.playerrefhostonly.connid.ToString() : "") : "-",
                            ")"
                        });
                        
                        // Kick and ban are offered only on the host and never for slot 0, the
                        // captain's own slot.
                        if (this.netctrl.isserver && i != 0)
                        {
                            GameObject kickbutton = child.GetChild(1).gameObject;
                            kickbutton.SetActive(true);
                            kickbutton.GetComponent<Button>().onClick.AddListener(delegate ()
                            {
                                // The listener reads conid, the player id and the name when
                                // clicked, not when the roster was built.
                                this.press_roster_kick(pl.conid, pl.playerrefhostonly.details.playerid, pl.name);
                            });
                        
                            GameObject banbutton = child.GetChild(2).gameObject;
                            banbutton.SetActive(true);
                            banbutton.GetComponent<Button>().onClick.AddListener(delegate ()
                            {
                                this.press_roster_ban(pl.conid, pl.playerrefhostonly.details.playerid, pl.name);
                            });
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Sends a "kick" command to that one connection and reports it locally; no local lists change,
    /// so the roster keeps the entry until it is rebuilt.
    /// </summary>
    public void press_roster_kick(int connid, int playerid, string playername)
    {
        this.netctrl.sendtoclient(new Msg_7_Command { command = "kick", comment = "You have been kicked." }, true, connid);
        this.plctrl.popuptext("Kicked " + playername);
        Debug.Log("Kicked player:" + playername);
    }
    /// <summary>
    /// Sends a "ban" command to the connection, then appends the player id and name to the
    /// universe's parallel banned and bannednames arrays so matching indexes stay paired. Both
    /// arrays are rebuilt through lists because arrays cannot grow.
    /// </summary>
    public void press_roster_ban(int connid, int playerid, string playername)
    {
        this.netctrl.sendtoclient(new Msg_7_Command { command = "ban", comment = "You have been banned." }, true, connid);
        List<int> list = new List<int>(this.gamectrl.univ.banned);
        list.Add(playerid);
        this.gamectrl.univ.banned = list.ToArray();
        List<string> namelist = new List<string>(this.gamectrl.univ.bannednames);
        namelist.Add(playername);
        this.gamectrl.univ.bannednames = namelist.ToArray();
        Debug.Log("Banned player:" + playername);
        this.plctrl.popuptext("Banned " + playername + ", unban from PDA");
        // Refreshes the ban list so the new entry appears with its unban button.
        this.updatebanlist(false);
    }
    /// <summary>
    /// Linear search for the first matching id. The name is shown before removal, and the same
    /// index is removed from both parallel arrays to keep them aligned. If an id appears more than
    /// once, only the first match is removed per call.
    /// </summary>
    public void press_roster_unban(int playerid)
    {
        for (int i = 0; i < this.gamectrl.univ.banned.Length; i++)
        {
            if (this.gamectrl.univ.banned[i] == playerid)
            {
                this.plctrl.popuptext("Un-banned " + this.gamectrl.univ.bannednames[i]);
                List<string> list = new List<string>(this.gamectrl.univ.bannednames);
                list.RemoveAt(i);
                this.gamectrl.univ.bannednames = list.ToArray();
                List<int> idlist = new List<int>(this.gamectrl.univ.banned);
                idlist.RemoveAt(i);
                this.gamectrl.univ.banned = idlist.ToArray();
                this.updatebanlist(false);
                return;
            }
        }
        this.plctrl.popuptext("Could not find player to unban!");
    }
    /// <summary>
    /// Rebuilds the unban list, keeping the template at child 0. Entries are shown only on the
    /// server and only when clear is false; clients always see just the template.
    /// </summary>
    public void updatebanlist(bool clear)
    {
        Transform parent = this.refs.pda.bantemplate.transform.parent;
        for (int i = 1; i < parent.childCount; i++)
        {
            UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
        }
        if (this.netctrl.isserver && !clear)
        {
            for (int i = 0; i < this.gamectrl.univ.banned.Length; i++)
            {
                // The index is captured, not the id. The button reads banned[icopy] at click time,
                // and every unban rebuilds this list, so indexes line up with the arrays again.
                int icopy = i;
                GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.refs.pda.bantemplate, parent);
                gameObject.SetActive(true);
                Transform child = gameObject.transform;
                child.GetChild(0).gameObject.GetComponent<Text>().text = this.gamectrl.univ.bannednames[icopy];
                child.GetChild(1).GetComponent<Button>().onClick.AddListener(delegate ()
                {
                    this.press_roster_unban(this.gamectrl.univ.banned[icopy]);
                });
            }
        }
    }
    /// <summary>
    /// Rebuilds the mission list with one row per unfinished mission, keeping the template at child
    /// 0. Finished missions are skipped entirely.
    /// </summary>
    public void updatemission(bool clear = false)
    {
        for (int i = 1; i < this.refs.pda.mission.transform.parent.childCount; i++)
        {
            UnityEngine.Object.Destroy(this.refs.pda.mission.transform.parent.GetChild(i).gameObject);
        }
        if (!clear)
        {
            foreach (MissionActive missionActive in this.gamectrl.missions.Values)
            {
                if (!missionActive.isfinished)
                {
                    GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.refs.pda.mission, this.refs.pda.mission.transform.parent);
                    gameObject.SetActive(true);
                    string missiontitle;
                    // An identifier with no mission data still gets a row, with an error title, so
                    // a broken mission stays visible and can be abandoned.
                    if (this.datactrl.missiondata.ContainsKey(missionActive.identifier))
                    {
                        missiontitle = this.datactrl.missiondata[missionActive.identifier].title;
                    }
                    else
                    {
                        missiontitle = "INVLID MISSION!!!!!:" + missionActive.identifier;
                    }
                    gameObject.transform.GetChild(0).GetComponent<Text>().text = missiontitle + (missionActive.isselected ? " [Selected]" : "") + "\n\n" + this.gamectrl.printmissionpanel(missionActive, false);
                    MissionActive missioncopy = missionActive;
                    // The selected mission has its select button hidden; every other row gets a
                    // listener that makes it the selected one.
                    if (missionActive.isselected)
                    {
                        gameObject.transform.GetChild(1).gameObject.SetActive(false);
                    }
                    else
                    {
                        gameObject.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(delegate ()
                        {
                            this.press_selectedmission(missioncopy);
                        });
                    }
                    gameObject.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(delegate ()
                    {
                        this.press_abandonmission(missioncopy);
                    });
                }
            }
        }
    }
    /// <summary>
    /// Makes the clicked mission the only selected one by reference comparison over all active
    /// missions, refreshes the mission panel with it, then rebuilds the list so the "[Selected]"
    /// tag and button visibility update.
    /// </summary>
    public void press_selectedmission(MissionActive miss)
    {
        Debug.Log("Pressed selected mission " + this.datactrl.missiondata[miss.identifier].title);
        foreach (MissionActive missionActive in this.gamectrl.missions.Values)
        {
            missionActive.isselected = (miss == missionActive);
        }
        this.gamectrl.printmissionpanel(miss, true);
        this.updatemission(false);
    }
    /// <summary>
    /// Only the server may abandon. Clients get a popup and nothing changes; the server hands the
    /// mission id to gamectrl.abandonmission.
    /// </summary>
    public void press_abandonmission(MissionActive miss)
    {
        Debug.Log("Abandoned mission " + this.datactrl.missiondata[miss.identifier].title);
        if(!this.netctrl.isserver)
        {
            this.plctrl.popuptext("Only captain can resign missions.");
            return;
        }
        this.gamectrl.abandonmission(miss.id, true);
    }

    /// <summary>
    /// With regenerate, rebuilds one row per faction name, named by its index. The colour and
    /// button pass then runs when the panel is visible or has just been rebuilt, so hidden panels
    /// are not refreshed on every call.
    /// </summary>
    public void updatediplomacy(bool regenerate)
    {
        GameObject diplo_template = this.refs.pda.diplo_template;
        if(regenerate)
        {
            for (int i = 1; i < diplo_template.transform.parent.childCount; i++)
            {
                UnityEngine.Object.Destroy(diplo_template.transform.parent.GetChild(i).gameObject);
            }
            int factioncount = this.gamectrl.univ.factionnames.Length;
            for (int index = 0; index < factioncount; index++)
            {
                GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(diplo_template, diplo_template.transform.parent);
                // The row name holds the faction index so the refresh pass can read it back with
                // int.Parse.
                gameObject.name = index.ToString() ?? "";
                gameObject.SetActive(true);
                // The player's own faction is blue; factions 0 and 5 are white. The refresh pass
                // skips all three, so their war and alliance buttons stay hidden.
                if (index==this.plctrl.playerfaction)
                {
                    gameObject.transform.GetChild(0).GetComponent<Text>().color = Color.blue;
                }
                else
                {
                    if(index==0 || index == 5)
                    {
                        gameObject.transform.GetChild(0).GetComponent<Text>().color = Color.white;
                    }
                }
                gameObject.transform.GetChild(0).GetComponent<Text>().text = "[" + index.ToString() + "] " + this.gamectrl.univ.factionnames[index];
                // Per-iteration copy so each row's war and alliance buttons target their own
                // faction.
                int factionclosure = index;
                gameObject.transform.GetChild(1).GetComponent<Text>().text = "";
                gameObject.transform.GetChild(2).gameObject.SetActive(false);
                gameObject.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(delegate ()
                {
                    this.declarewar(factionclosure);
                });
                gameObject.transform.GetChild(3).gameObject.SetActive(false);
                gameObject.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(delegate ()
                {
                    this.breakalliance(factionclosure);
                });
            }
        }
        if (diplo_template.transform.parent.gameObject.activeInHierarchy || regenerate)
        {
            for (int i = 1; i < diplo_template.transform.parent.childCount; i++)
            {
                Transform child = diplo_template.transform.parent.GetChild(i);
                // Relies on the row names set during regeneration; every child after the template
                // must have a numeric name or int.Parse throws.
                int faction2 = int.Parse(child.name);
                if(faction2!=this.plctrl.playerfaction && faction2 != 0 && faction2 != 5)
                {
                    // Standing of the player's faction toward this one. Below -200 is hostile
                    // (red), above 200 is allied (green), and anything else is neutral (grey).
                    int rep = this.gamectrl.univ.politics[this.plctrl.playerfaction, faction2];
                    Color relcolor = rep < -200 ? Color.red : ((rep > 200) ? Color.green : Color.grey);
                    child.transform.GetChild(0).GetComponent<Text>().color = relcolor;
                    Text component = child.transform.GetChild(1).GetComponent<Text>();
                    component.color = relcolor;
                    component.text = ((rep < -200) ? "HOSTILE" : ((rep > 200) ? "ALLIED" : "NEUTRAL")) + " (" + rep.ToString() + ")";
                    // The war button shows strictly between -200 and 200, and break-alliance shows
                    // at 200 or more. For example, rep -150 shows "NEUTRAL (-150)" with the war
                    // button; at exactly 200 the label still says NEUTRAL but only break-alliance
                    // is shown.
                    child.transform.GetChild(2).gameObject.SetActive(rep > -200 && rep < 200);
                    child.transform.GetChild(3).gameObject.SetActive(rep >= 200);
                }
            }
        }
    }

    /// <summary>
    /// Captain only. The amount passed is 1000 + rep, the distance from the current standing down
    /// to -1000; for example, rep 150 gives 1150. Standing already at -1000 or below is left alone.
    /// </summary>
    public void declarewar(int faction2)
    {
        if(!this.netctrl.isserver)
        {
            this.plctrl.popuptext("Only the captain can do that.");
            return;
        }
        int rep = this.gamectrl.univ.politics[this.plctrl.playerfaction, faction2];
        if (rep > -1000)
        {
            this.gamectrl.reputationloss(1000 + rep, this.plctrl.playerfaction, faction2, true);
        }
    }
    /// <summary>
    /// Captain only, and only when the standing is 200 or more. The amount passed equals rep, the
    /// distance down to 0; for example, rep 350 gives 350.
    /// </summary>
    public void breakalliance(int faction2)
    {
        if (!this.netctrl.isserver)
        {
            this.plctrl.popuptext("Only the captain can do that.");
            return;
        }
        int rep = this.gamectrl.univ.politics[this.plctrl.playerfaction, faction2];
        if (rep >= 200)
        {
            this.gamectrl.reputationloss(rep, this.plctrl.playerfaction, faction2, true);
        }
    }

    /// <summary>
    /// Physics layer mask used by designer_checkpress so the mouse ray only hits the designer
    /// canvas on the "SecondCamera" layer.
    /// </summary>
    private int designer_layermask;
    /// <summary>
    /// Grid size in cells. After loading, both are odd so the centre cell at size/2 is the origin
    /// for plate offsets; growing the grid adds cells in pairs, so both stay odd.
    /// </summary>
    private int shipdesignsizex = 5;
    private int shipdesignsizey = 5;

    /// <summary>
    /// Index into shipdesign of the deck being painted and drawn.
    /// </summary>
    private int designer_selecteddeck = 0;
    /// <summary>
    /// One array per deck, row-major with index = y * shipdesignsizex + x. A cell is 1 for hull and
    /// 0 for empty; 11 appears only during export. The outer array can hold more entries than
    /// designer_deckcount, and inner arrays can be longer than the grid.
    /// </summary>
    private byte[][] shipdesign = new byte[0][];
    /// <summary>
    /// Value written while dragging. It is chosen on mouse-down as the opposite of the pressed
    /// cell, so a drag that starts on empty fills cells and one that starts on hull erases them.
    /// </summary>
    private byte designer_lastclickaction = 0;

    /// <summary>
    /// Last cell painted, so a held button does not rewrite the same cell every frame.
    /// </summary>
    private int designer_lastclickx = -1;
    private int designer_lastclicky = -1;

    /// <summary>
    /// Number of decks actually in use. Entries of shipdesign past this count are spare storage
    /// reused by designer_adddeck.
    /// </summary>
    private int designer_deckcount = 1;

    /// <summary>
    /// True for vanilla, current-ship and empty designs. It blocks every deck edit, clear and
    /// overwrite.
    /// </summary>
    private bool designer_readonly;
    private float designer_setpivotx = 0.5f;
    private float designer_setpivoty = 0.5f;
    /// <summary>
    /// Where the loaded design came from. CURENTSHIP and PLANNED are re-polled each second from the
    /// docked ship in Update.
    /// </summary>
    private enum DESIGNTYPE { NONE, EXTERNAL, VANILLA, CURENTSHIP, PLANNED }
    private DESIGNTYPE designer_designtype;
    private string designer_filename = "";
    private string designer_classname = "";
    /// <summary>
    /// First field of the design string. Deck i is the origin deck when i * 2 equals its negation;
    /// for example, -4 marks deck index 2, labelled "&gt;Deck 3&lt;".
    /// </summary>
    private int designer_firstdeckheight;
    /// <summary>
    /// The string that was last loaded. Save compares against it to detect changes, and
    /// current-ship polling compares it against the ship's design.
    /// </summary>
    private string designer_designstring = "";
    /// <summary>
    /// The ship's planned design value when it was last loaded or sent, so polling reloads only on
    /// a change made elsewhere.
    /// </summary>
    private string designer_cachedplanneddesign = "";

    /// <summary>
    /// Resets the designer to its empty state: no image, no class label, and only the create-new
    /// controls visible. The add-deck button (child 1 of the deck list) is hidden. Grid data and
    /// deck count are left as they were.
    /// </summary>
    private void designer_init()
    {
        this.designer_layermask = LayerMask.GetMask(new string[]
        {
            "SecondCamera"
        });
        this.refs.pda.designer_shipimage.SetActive(false);
        this.designer_designtype = DESIGNTYPE.NONE;
        this.refs.pda.designer_text_class.text = "";
        this.refs.pda.designer_btn_save.SetActive(false);
        this.refs.pda.designer_btn_saveas.SetActive(false);
        this.refs.pda.designer_input_saveas.SetActive(false);
        this.refs.pda.designer_btn_clear.SetActive(false);
        this.refs.pda.designer_btn_createnew.SetActive(true);
        this.refs.pda.designer_input_createnew.SetActive(true);
        this.refs.pda.designer_btn_copy.SetActive(false);
        this.refs.pda.designer_btn_paste.SetActive(false);
        this.refs.pda.designer_templatedeck.transform.parent.GetChild(1).gameObject.SetActive(false);
        this.refs.pda.designer_btn_setasplanned.SetActive(false);
    }
    /// <summary>
    /// Rebuilds the ship list from every entry in designdata, keeping the template row.
    /// </summary>
    public void designer_updateshiplist()
    {
        GameObject designer_templateship = this.refs.pda.designer_templateship;
        Transform parent = designer_templateship.transform.parent;
        parent.destroyChildrenExceptFirst();
        foreach (KeyValuePair<string, Data_Shipclass> designentry in this.datactrl.designdata)
        {
            appendshiptoshiplist(designer_templateship, parent, designentry.Value, designentry.Key);
        }
    }
    /// <summary>
    /// The row is named by the class key so removefromshiplist can find it later; the load button
    /// captures shipclass.
    /// </summary>
    private void appendshiptoshiplist(GameObject template, Transform parent, Data_Shipclass ship, string shipclass)//add to the left ship list
    {
        GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(template, parent);
        gameObject.SetActive(true);
        gameObject.name = shipclass;
        gameObject.transform.GetChild(0).GetComponent<Text>().text = ship.shipname + "\n" + shipclass;
        gameObject.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(delegate ()
        {
            this.designer_loaddesign(shipclass);
        });
        // Only ships from external files get a working delete button; vanilla rows are tinted and
        // their delete button hidden.
        if (!ship.isvanila)//editable ships, have delete option (not current not planned
        {
            gameObject.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(delegate ()
            {
                designer_deletedesign(ship);
            });
        }
        else
        {
            gameObject.GetComponent<Image>().color = new Color(0f, 1.0f, 0.5719717f);//mark vanilla ships differently
            gameObject.transform.GetChild(2).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Removes the first row whose name matches, skipping the template at child 0; an unknown class
    /// changes nothing.
    /// </summary>
    public void removefromshiplist(string shipclass)
    {
        Transform parent = this.refs.pda.designer_templateship.transform.parent;
        for (int i = 1; i < parent.childCount; i++)
        {
            GameObject gameObject = parent.GetChild(i).gameObject;
            if (gameObject.name == shipclass)
            {
                GameObject.Destroy(gameObject);//destroy ui element
                return;
            }
        }
    }

    /// <summary>
    /// Rebuilds the deck rows from the top deck down. Child 0 is the template and child 1 the
    /// add-deck button, which is shown only for editable designs. Deck index i is labelled "Deck
    /// i+1", which designer_loaddeck relies on for highlighting.
    /// </summary>
    private void designer_updatedecklist()
    {
        int deckcount = this.designer_deckcount;
        GameObject designer_templatedeck = this.refs.pda.designer_templatedeck;
        Transform parent = designer_templatedeck.transform.parent;
        parent.destroyChildrenExceptFirstTwo();
        parent.GetChild(1).gameObject.SetActive(!this.designer_readonly);
        for (int i = deckcount - 1; i >= 0; i--)
        {
            int icopy = i;
            GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(designer_templatedeck, parent);
            gameObject.SetActive(true);
            string deckname = "Deck " + (icopy + 1).ToString();
            // Origin test against designer_firstdeckheight; for example, a height of -2 makes
            // index 1 ("Deck 2") the origin, shown as ">Deck 2<".
            bool isorigin = i*2 == -this.designer_firstdeckheight;
            gameObject.name = deckname;
            gameObject.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = (isorigin ? (">" + deckname + "<") : deckname);
            gameObject.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(delegate ()
            {
                this.designer_loaddeck(icopy);
            });
            // Move, remove and set-origin controls exist only for editable designs with more than
            // one deck. The top deck hides move-up, the bottom deck hides move-down, and the
            // origin deck hides set-origin.
            if (!this.designer_readonly && deckcount > 1)
            {
                if (icopy == deckcount - 1)
                {
                    gameObject.transform.GetChild(1).gameObject.SetActive(false);
                }
                else
                {
                    gameObject.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(delegate ()
                    {
                        this.designer_movedeckup(icopy);
                    });
                }
                if (icopy == 0)
                {
                    gameObject.transform.GetChild(2).gameObject.SetActive(false);
                }
                else
                {
                    gameObject.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(delegate ()
                    {
                        this.designer_movedeckdown(icopy);
                    });
                }
                gameObject.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(delegate ()
                {
                    this.designer_removedeck(icopy);
                });
                if (isorigin)
                {
                    gameObject.transform.GetChild(4).gameObject.SetActive(false);
                }
                else
                {
                    gameObject.transform.GetChild(4).GetComponent<Button>().onClick.AddListener(delegate ()
                    {
                        this.designe_setdeckasorigin(icopy);
                    });
                }
            }
            else
            {
                gameObject.transform.GetChild(1).gameObject.SetActive(false);
                gameObject.transform.GetChild(2).gameObject.SetActive(false);
                gameObject.transform.GetChild(3).gameObject.SetActive(false);
                gameObject.transform.GetChild(4).gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Stores the origin as the negated doubled index, for example index 3 gives -6; the grid
    /// itself is unchanged and only the deck labels are rebuilt.
    /// </summary>
    private void designe_setdeckasorigin(int deckindex)
    {
        this.designer_firstdeckheight = -deckindex*2;
        this.designer_updatedecklist();
    }
    /// <summary>
    /// Shifts later decks down one slot and puts a fresh zeroed array of deck 0's length in the
    /// freed last slot. For example, [A, B, C] with index 0 removed becomes [B, C, empty] with a
    /// count of 2. The selection is pulled back if it pointed past the new last deck.
    /// </summary>
    private void designer_removedeck(int deckindex)
    {
        if (this.designer_readonly)
        {
            this.plctrl.popuptext("Can't delete vanila/current/mod deck, only player created ships (from Ships folder).");
            return;
        }
        if (this.designer_deckcount < 2)
        {
            this.plctrl.popuptext("Can't delete last deck.");
            return;
        }
        for (int i = deckindex; i < this.designer_deckcount - 1; i++)
        {
            this.shipdesign[i] = this.shipdesign[i + 1];
        }
        this.shipdesign[this.designer_deckcount - 1] = new byte[this.shipdesign[0].Length];
        this.designer_deckcount--;
        if (this.designer_selecteddeck > this.designer_deckcount - 1)
        {
            this.designer_selecteddeck--;
        }
        this.designer_updatedecklist();
        this.designer_loaddeck(this.designer_selecteddeck);
        this.plctrl.popuptext("Deleted deck.");
    }
    /// <summary>
    /// Swaps the deck with the one above it. If the moved deck was selected, the selection follows
    /// it. Labels stay valid because rows are named by position.
    /// </summary>
    private void designer_movedeckup(int deckindex)
    {
        if (this.designer_readonly)
        {
            this.plctrl.popuptext("Can't move vanila/current/mod ship deck, only player created ships (from Ships folder).");
            return;
        }
        if (this.designer_deckcount < 2 || deckindex >= designer_deckcount - 1)
        {
            this.plctrl.popuptext("Can't move up last deck.");
            return;
        }
        byte[] moveddeck = this.shipdesign[deckindex];
        this.shipdesign[deckindex] = this.shipdesign[deckindex + 1];
        this.shipdesign[deckindex + 1] = moveddeck;
        if (this.designer_selecteddeck == deckindex)
        {
            this.designer_selecteddeck++;
        }
        this.designer_loaddeck(this.designer_selecteddeck);
        this.plctrl.popuptext("Moved deck above.");
    }
    /// <summary>
    /// Mirror of designer_movedeckup: swaps with the deck below and moves the selection down if the
    /// moved deck was selected.
    /// </summary>
    private void designer_movedeckdown(int deckindex)
    {
        if (this.designer_readonly)
        {
            this.plctrl.popuptext("Can't move vanila/current/mod ship deck, only player created ships (from Ships folder).");
            return;
        }
        if (this.designer_deckcount < 2 || deckindex==0)
        {
            this.plctrl.popuptext("Can't move down last deck.");
            return;
        }
        byte[] moveddeck = this.shipdesign[deckindex];
        this.shipdesign[deckindex] = this.shipdesign[deckindex - 1];
        this.shipdesign[deckindex - 1] = moveddeck;
        if (this.designer_selecteddeck == deckindex)
        {
            this.designer_selecteddeck--;
        }
        this.designer_loaddeck(this.designer_selecteddeck);
        this.plctrl.popuptext("Moved deck below.");
    }
    /// <summary>
    /// Adds an empty deck on top, at the highest index. The outer array grows by one only when
    /// there is no spare slot; a spare slot is reallocated if its length differs from deck 0,
    /// otherwise it is zeroed.
    /// </summary>
    public void designer_adddeck()
    {
        if (this.designer_readonly)
        {
            this.plctrl.popuptext("Can't add deck to vanila/current/mod ship, only player created ships (from Ships folder).");
            return;
        }
        this.designer_deckcount++;
        if (this.designer_deckcount > this.shipdesign.Length)
        {
            // The new array copies the existing deck references, not their cells, so current decks
            // keep their data and only the new top deck is created empty.
            byte[][] newdecks = new byte[this.shipdesign.Length + 1][];
            for (int i = 0; i < this.shipdesign.Length; i++)
            {
                newdecks[i] = this.shipdesign[i];
            }
            newdecks[newdecks.Length - 1] = new byte[this.shipdesign[0].Length];
            this.shipdesign = newdecks;
        }
        else
        {
            if (this.shipdesign[this.designer_deckcount - 1].Length != this.shipdesign[0].Length)
            {
                this.shipdesign[this.designer_deckcount - 1] = new byte[this.shipdesign[0].Length];
            }
            else
            {
                byte[] lastdeck = this.shipdesign[this.designer_deckcount - 1];
                for (int i = 0; i < lastdeck.Length; i++)
                {
                    lastdeck[i] = 0;
                }
            }
        }
        this.designer_updatedecklist();
        this.designer_loaddeck(this.designer_selecteddeck);
        this.plctrl.popuptext("Deck added.");
    }
    /// <summary>
    /// Removes every deck row while keeping the template and the add-deck button.
    /// </summary>
    private void designer_cleardecks()
    {
        this.refs.pda.designer_templatedeck.transform.parent.destroyChildrenExceptFirstTwo();
    }
    /// <summary>
    /// Highlights by matching the row name "Deck n" to deckindex + 1, so only that row turns cyan;
    /// then redraws the grid for the newly selected deck.
    /// </summary>
    private void designer_loaddeck(int deckindex)
    {
        this.designer_selecteddeck = deckindex;
        Transform parent = this.refs.pda.designer_templatedeck.transform.parent;
        for (int i = 1; i < parent.childCount; i++)
        {
            GameObject gameObject = parent.GetChild(i).gameObject;
            parent.GetChild(i).GetChild(0).GetComponent<Image>().color = (gameObject.name == "Deck " + (deckindex + 1).ToString()) ? Color.cyan : Color.white;
        }
        this.designer_cretedesignimage();
    }

    /// <summary>
    /// Looks up a saved class and loads it as EXTERNAL when it came from a file, otherwise as
    /// VANILLA (read-only).
    /// </summary>
    private void designer_loaddesign(string name)
    {
        if (!this.datactrl.designdata.ContainsKey(name))
        {
            this.plctrl.popuptext("Ship design not found:" + name);
            Debug.Log("Ship design not found.");
            return;
        }
        Data_Shipclass ship = this.datactrl.designdata[name];

        if (ship.design == null)
        {
            this.plctrl.popuptext("Missing hull");
            Debug.Log("Null hull.");
            return;
        }
        designer_loaddesignfromparameters(ship.shipclass,ship.isexternalfile?DESIGNTYPE.EXTERNAL : DESIGNTYPE.VANILLA, ship._filename, ship.design);
    }
    /// <summary>
    /// Parses "height|deck|deck..." into the grid. Each deck is a comma list of four-integer
    /// plates: x and y offset from the centre cell, then width and height. The grid is sized to the
    /// widest extent plus a margin, then every plate's cells are set to 1. The first deck is then
    /// selected and drawn.
    /// </summary>
    private void designer_loaddesignfromparameters(string shipclass, DESIGNTYPE designtype, string filename, string design)
    {
        string[] designparts = design.Split('|', StringSplitOptions.None);
        // Needs at least the height and one deck, so a string without '|' is rejected before any
        // designer state changes.
        if (designparts.Length < 2)//0 arguments are not ok
        {
            this.plctrl.popuptext("Missing initial deck height");
            return;
        }

        this.designer_designtype = designtype;
        this.designer_filename = filename;
        this.designer_designstring = design;
        this.designer_classname = shipclass;
        // Only EXTERNAL and PLANNED designs are editable.
        this.designer_readonly = designtype == DESIGNTYPE.CURENTSHIP || designtype == DESIGNTYPE.VANILLA || designtype == DESIGNTYPE.NONE;

        this.refs.pda.designer_text_class.text = shipclass;

        this.refs.pda.designer_btn_saveas.SetActive(designtype != DESIGNTYPE.PLANNED);
        this.refs.pda.designer_input_saveas.SetActive(designtype != DESIGNTYPE.PLANNED);
        this.refs.pda.designer_btn_copy.SetActive(false);
        this.refs.pda.designer_btn_createnew.SetActive(true);
        this.refs.pda.designer_input_createnew.SetActive(true);
        this.refs.pda.designer_btn_setasplanned.SetActive(designtype != DESIGNTYPE.PLANNED);

        this.refs.pda.designer_btn_clear.SetActive(!designer_readonly);
        this.refs.pda.designer_btn_save.SetActive(!designer_readonly);
        this.refs.pda.designer_btn_paste.SetActive(false);

        // The deck count comes from the number of '|' sections.
        this.designer_deckcount = designparts.Length - 1;
        List<Vector4Int>[] alldecklist = new List<Vector4Int>[designparts.Length - 1];
        int minblockx = int.MaxValue;
        int maxblockx = int.MinValue;
        int minblocky = int.MaxValue;
        int maxblocky = int.MinValue;
        designer_firstdeckheight = int.Parse(designparts[0]);
        for (int deck = 1; deck < designparts.Length; deck++)
        {
            string deckdata = designparts[deck];
            string[] deckvalues = deckdata.Split(',', StringSplitOptions.None);
            // Each deck must hold a positive multiple of four values; an empty deck section splits
            // to a single element and is rejected.
            if (deckvalues.Length < 4 || deckvalues.Length % 4 != 0)
            {
                this.plctrl.popuptext("Invalid data for deck " + deck.ToString());
                return;
            }
            List<Vector4Int> list = new List<Vector4Int>();
            alldecklist[deck - 1] = list;
            try
            {
                for (int i = 0; i < deckvalues.Length; i += 4)
                {
                    Vector4Int parsedint = new Vector4Int(
                        int.Parse(deckvalues[i]),
                        int.Parse(deckvalues[i + 1]),
                        int.Parse(deckvalues[i + 2]),
                        int.Parse(deckvalues[i + 3]));
                    // Inclusive extents: a plate at x -1 with width 3 covers -1 to 1, so maxblockx
                    // takes x + width - 1.
                    minblockx = Mathf.Min(minblockx, parsedint.x);
                    maxblockx = Mathf.Max(maxblockx, parsedint.x + parsedint.z - 1);
                    minblocky = Mathf.Min(minblocky, parsedint.y);
                    maxblocky = Mathf.Max(maxblocky, parsedint.y + parsedint.w - 1);
                    list.Add(parsedint);
                }
            }
            catch (Exception)
            {
                this.plctrl.popuptext("Could not parse deck data.");
                return;
            }
        }
        this.designer_updatedecklist();
        //find middle , calculate exact size with that middle
        shipdesignsizex = 2 * Mathf.Max(Mathf.Abs(maxblockx), Mathf.Abs(minblockx)) + 8;
        shipdesignsizey = 2 * Mathf.Max(Mathf.Abs(maxblocky), Mathf.Abs(minblocky)) + 8;
        if(shipdesignsizex%2==0)//set odd number
        {
            shipdesignsizex ++;
        }
        if (shipdesignsizey % 2 == 0)//set odd number
        {
            shipdesignsizey++;
        }

        // Existing arrays are reused when large enough and fully zeroed, so leftover cells from a
        // previous, larger design cannot show through.
        if (this.shipdesign.GetLength(0) < alldecklist.Length)
        {
            this.shipdesign = new byte[alldecklist.Length][];
        }
        for (int j = 0; j < alldecklist.Length; j++)//set plate design data array. Initialize with zeroes
        {
            if (this.shipdesign[j] == null || this.shipdesign[j].Length < shipdesignsizex * shipdesignsizey)
            {
                this.shipdesign[j] = new byte[shipdesignsizex * shipdesignsizey];
            }
            else
            {
                for (int k = 0; k < this.shipdesign[j].Length; k++)
                {
                    this.shipdesign[j][k] = 0;
                }
            }
        }
        //position of the first plate in the grid
        int gridfirstplatex = shipdesignsizex / 2;
        int gridfirstplatey = shipdesignsizey / 2;
        for (int l = 0; l < alldecklist.Length; l++)//for all decks
        {
            foreach (Vector4Int fullplate in alldecklist[l])//for all plates in deck
            {
                int startx = fullplate.x + gridfirstplatex;
                int starty = fullplate.y + gridfirstplatey;
                int endx = startx + fullplate.z;
                int endy = starty + fullplate.w;
                for (int pcx = startx; pcx < endx; pcx++)
                {
                    for (int pcy = starty; pcy < endy; pcy++)
                    {
                        // Row-major write; the same layout is used by painting, drawing and
                        // export.
                        this.shipdesign[l][pcy * shipdesignsizex + pcx] = 1;
                    }
                }
            }
        }

        // Pivot reset to the centre before the image is rebuilt.
        designer_setpivotx = 0.5f;
        designer_setpivoty = 0.5f;
        // The image is activated before the first draw; designer_checkpress also uses its active
        // state to decide whether painting is possible.
        this.refs.pda.designer_shipimage.SetActive(true);//cachewise used
        this.designer_loaddeck(0);
    }

    /// <summary>
    /// Paints cells with the mouse. A ray from camera4 must hit the designer canvas, the hit is
    /// converted to a grid cell, and that cell (and its mirror when the toggle is on) is set.
    /// Filling near an edge grows the grid; the image is redrawn after any change.
    /// </summary>
    private void designer_checkpress()
    {
        if (!this.refs.pda.designer_shipimage.activeSelf)
        {
            return;
        }
        if (!Input.GetKey(KeyCode.Mouse0))//notpressing
        {
            return;
        }

        RaycastHit raycastHit;
        // The ray is limited to 0.6 units and to the designer layer, so clicks on other geometry
        // or from far away are ignored.
        if (!Physics.Raycast(this.refs.pl.camera4.ScreenPointToRay(Input.mousePosition), out raycastHit, 0.6f, this.designer_layermask))//not aiming into canvas
        {
            return;
        }

        // Read-only sources show the popup only on the frame the button goes down, so holding the
        // button does not repeat the message.
        if(this.designer_designtype == DESIGNTYPE.VANILLA)
        {
            if(Input.GetKeyDown(KeyCode.Mouse0))
            {
                this.plctrl.popuptext("Can't edit vanilla ships.");
            }
            return;
        }
        if(this.designer_designtype == DESIGNTYPE.CURENTSHIP)
        {
            if (Input.GetKeyDown(KeyCode.Mouse0))
            {
                this.plctrl.popuptext("Can't edit current ship via pda, use Planner mode.");
            }
            return;
        }

        // Finds the hit position on the canvas from its distances to three corner transforms:
        // corners 0→1 span the width and 1→2 the height.
        Transform[] designer_corners = this.refs.pda.designer_corners;
        float a = (raycastHit.point - designer_corners[0].position).magnitude;
        float b = (raycastHit.point - designer_corners[1].position).magnitude;
        float c = (raycastHit.point - designer_corners[2].position).magnitude;
        float canvaswidth = (designer_corners[1].position - designer_corners[0].position).magnitude;
        float canvasheight = (designer_corners[1].position - designer_corners[2].position).magnitude;
        // From the two distances: x = (a² - b² + w²) / 2w, the distance along the 0→1 edge
        // measured from corner 0. For example, with w = 1, a hit a quarter of the way along gives
        // a = 0.25 and b = 0.75, so x = 0.25.
        float projx = ((a * a - b * b) / canvaswidth + canvaswidth) / 2f;
        if (projx > canvaswidth || projx < 0f)//overflow x
        {
            return;
        }
        float normx = projx / canvaswidth;
        if (normx > 1f || normx < 0f)//normalized x
        {
            return;
        }
        float projy = ((b * b - c * c) / canvasheight + canvasheight) / 2f;
        if (projy > canvasheight || projy < 0f)//overflow y
        {
            return;
        }
        // projy is measured from corner 1 toward corner 2, so it is flipped to count from the
        // corner-2 side, which is where grid row 0 lies.
        float normy = (canvasheight - projy) / canvasheight;
        if (normy > 1f || normy < 0f)//normalized y
        {
            return;
        }

        // The normalised position is scaled to a cell; for example, with sizex 11 and normx 0.5,
        // the cell is 5.
        int xblock = Mathf.FloorToInt(this.shipdesignsizex * normx);
        int yblock = Mathf.FloorToInt(this.shipdesignsizey * normy);

        // While the button stays held, the same cell is skipped; a fresh press always goes through
        // so it can choose the paint value.
        if (!Input.GetKeyDown(KeyCode.Mouse0) && xblock == this.designer_lastclickx && yblock == this.designer_lastclicky)
        {
            return;
        }
        // Once the grid is wider than 220 cells, the 3 cells at each edge refuse clicks. Growth
        // triggers within 2 cells of an edge, so this stops further widening.
        if(this.shipdesignsizex > 220)
        {
            if (xblock < 3 || this.shipdesignsizex - xblock < 3)//limit the map
            {
                if (Input.GetKeyDown(KeyCode.Mouse0))
                {
                    this.plctrl.popuptext("Reached horizontal limit.");
                }
                return;
            }
        }
        if (this.shipdesignsizey > 220)
        {
            if (yblock < 3 || this.shipdesignsizey - yblock < 3)//limit the map
            {
                if (Input.GetKeyDown(KeyCode.Mouse0))
                {
                    this.plctrl.popuptext("Reached vertical limit.");
                }
                return;
            }
        }
        
        this.designer_lastclickx = xblock;
        this.designer_lastclicky = yblock;
        
        // Row-major cell index on the selected deck.
        int index = xblock + yblock * this.shipdesignsizex;
        byte prevstate = this.shipdesign[this.designer_selecteddeck][index];
        // A press sets the paint value to the opposite of the cell; during a drag, cells that
        // already hold that value are left alone, so nothing is redrawn.
        if (Input.GetKeyDown(KeyCode.Mouse0))
        {
            this.designer_lastclickaction = ((prevstate == 1) ? (byte)0 : (byte)1);
        }
        else if (prevstate == this.designer_lastclickaction)
        {
            return;
        }
        this.shipdesign[this.designer_selecteddeck][index] = this.designer_lastclickaction;
        if (this.refs.pda.designer_togglemirror.isOn)
        {
            // Mirrors across the vertical centre line: x becomes sizex - 1 - x. For example, with
            // sizex 11, x 2 is mirrored to 8.
            this.shipdesign[this.designer_selecteddeck][this.shipdesignsizex - 1 - xblock + yblock * this.shipdesignsizex] = this.designer_lastclickaction;
        }
        // Only filling a cell can grow the grid. A cell on the last or first row or column grows
        // that axis by 2 per side, and a cell on the second row or column grows it by 1 per side.
        // Growth is symmetric, so the centre cell stays the origin.
        if (this.shipdesign[this.designer_selecteddeck][index] == 1)
        {
            if (yblock == this.shipdesignsizey - 1 || yblock == this.shipdesignsizey - 2)
            {
                this.designer_extendtopbottom(yblock - this.shipdesignsizey + 3);
            }
            if (yblock < 2)
            {
                this.designer_extendtopbottom(2 - yblock);
            }
            if (xblock == this.shipdesignsizex - 1 || xblock == this.shipdesignsizex - 2)
            {
                this.designer_extendleftright(xblock + 3 - this.shipdesignsizex);
            }
            if (xblock < 2)
            {
                this.designer_extendleftright(2 - xblock);
            }
        }
        this.designer_cretedesignimage();
    }

    /// <summary>
    /// Reloads the docked ship's current design whenever its designtosave string differs from what
    /// is shown. Nothing happens when the player is not docked, the ship is unknown or it belongs
    /// to another faction.
    /// </summary>
    private void designer_checkcurrentship()
    {
        if (this.plctrl.dockedidship < 0 || !this.gamectrl.ships.ContainsKey(this.plctrl.dockedidship))
        {
            return;
        }
        SHIP_Control ship = this.gamectrl.ships[this.plctrl.dockedidship];
        if(ship.shipfaction != this.plctrl.playerfaction)
        {
            return;
        }
        if (this.designer_designstring != ship.designtosave)
        {
            this.designer_loadcurrentship();
        }
    }

    /// <summary>
    /// With no planned design on the ship, it reloads whenever the shown string differs from the
    /// ship's current design. Otherwise it reloads only when the ship's planned design differs from
    /// the cached copy, so the player's unsaved edits are not replaced every second.
    /// </summary>
    private void designer_checkplanned()
    {
        if (this.plctrl.dockedidship < 0 || !this.gamectrl.ships.ContainsKey(this.plctrl.dockedidship))
        {
            return;
        }
        SHIP_Control ship = this.gamectrl.ships[this.plctrl.dockedidship];
        if (ship.shipfaction != this.plctrl.playerfaction)
        {
            return;
        }
        if (ship.planneddesign == "" && this.designer_designstring != ship.designtosave)
        {
            this.designer_loadplanned();
            return;
        }
        if (this.designer_cachedplanneddesign != ship.planneddesign)
        {
            this.designer_loadplanned();
        }
    }

    /// <summary>
    /// Adds extendindex empty rows at the top and at the bottom of every deck. Each deck's cells
    /// move up by extendindex rows (toward higher indices), and the array is reallocated first if
    /// it is too small. For example, an 11×15 grid extended by 2 needs 11 × 19 cells, and each cell
    /// moves 22 indices.
    /// </summary>
    private void designer_extendtopbottom(int extendindex)
    {
        for (int i = 0; i < this.designer_deckcount; i++)
        {
            if (this.shipdesign[i].Length < this.shipdesignsizex * (this.shipdesignsizey + 2 * extendindex))
            {
                byte[] resized = new byte[this.shipdesignsizex * (this.shipdesignsizey + 2 * extendindex)];
                Array.Copy(this.shipdesign[i], resized, this.shipdesignsizex * this.shipdesignsizey);
                this.shipdesign[i] = resized;
            }
            // Copied from the end backwards because destination indexes are higher than source
            // indexes; a forward copy would overwrite cells before they were moved.
            for (int j = this.shipdesign[i].Length - 1; j >= extendindex * this.shipdesignsizex; j--)
            {
                this.shipdesign[i][j] = this.shipdesign[i][j - extendindex * this.shipdesignsizex];
            }
        }
        this.shipdesignsizey += 2 * extendindex;
        this.designer_lastclicky += extendindex * 2;
        for (int k = 0; k < this.designer_deckcount; k++)
        {
            // The first extendindex rows still hold stale copies after the shift and are zeroed.
            for (int j = 0; j < extendindex * this.shipdesignsizex; j++)
            {
                this.shipdesign[k][j] = 0;
            }
            for (int j =  this.shipdesignsizex*this.shipdesignsizey; j< this.shipdesignsizex * this.shipdesignsizey- extendindex*this.shipdesignsizex; j++)
            {
                this.shipdesign[k][j] = 0;
            }
        }
    }
    /// <summary>
    /// Adds extendindex empty columns on both sides of every deck. A new index j in row r = j /
    /// newwidth takes old index j - extend - 2·extend·r, which is the old cell one extend to the
    /// left in the same row. For example, widening from 11 to 13 by 1 gives new index 14 (row 1,
    /// column 1) the old index 11 (row 1, column 0).
    /// </summary>
    private void designer_extendleftright(int extendindex)
    {
        for (int i = 0; i < this.designer_deckcount; i++)
        {
            if (this.shipdesign[i].Length < (this.shipdesignsizex + 2 * extendindex) * this.shipdesignsizey)
            {
                byte[] resized = new byte[(this.shipdesignsizex + 2 * extendindex) * this.shipdesignsizey];
                Array.Copy(this.shipdesign[i], resized, this.shipdesignsizex * this.shipdesignsizey);
                this.shipdesign[i] = resized;
            }
            // Copied from the end backwards because every destination is at or after its source.
            // An out-of-range source index is logged and that cell is skipped instead of aborting
            // the resize.
            for (int j = this.shipdesign[i].Length - 1; j >= extendindex; j--)
            {
                try
                {
                    this.shipdesign[i][j] = this.shipdesign[i][j - extendindex - extendindex * (2 * (j / (this.shipdesignsizex + 2 * extendindex)))];
                }
                catch (Exception)
                {
                    Debug.LogWarning(j.ToString() + " " + this.shipdesignsizex.ToString() + " " + extendindex.ToString());
                }
            }
        }
        this.shipdesignsizex += extendindex * 2;
        this.designer_lastclickx += extendindex * 2;
        // After the shift, the outer columns hold data that wrapped in from the neighbouring row,
        // so column 0 and the last column are zeroed, plus columns 1 and second-to-last when
        // extending by 2.
        for (int k = 0; k < this.designer_deckcount; k++)
        {
            for (int j = 0; j < this.shipdesignsizey; j++)
            {
                this.shipdesign[k][this.shipdesignsizex * j] = 0;
            }
            if (extendindex == 2)
            {
                for (int j = 0; j < this.shipdesignsizey; j++)
                {
                    this.shipdesign[k][this.shipdesignsizex * j +1] = 0;
                }
            }
            for (int j = 1; j <= this.shipdesignsizey; j++)
            {
                this.shipdesign[k][this.shipdesignsizex * j - 1] = 0;
            }
            if (extendindex == 2)
            {
                for (int j = 1; j <= this.shipdesignsizey; j++)
                {
                    this.shipdesign[k][this.shipdesignsizex * j - 2] = 0;
                }
            }
        }
    }
    /// <summary>
    /// Draws the selected deck into a new texture at 10 px per cell. A filled cell copies a 10×10
    /// tile from "d_designertiles", chosen by its neighbours. Empty cells are transparent, except
    /// the outermost pixel ring, which is red to mark the grid edge.
    /// </summary>
    private void designer_cretedesignimage()
    {
        Texture2D designertiles = this.datactrl.imagedata["d_designertiles"].sprite.texture;
        int sizex = this.shipdesignsizex;
        int sizey = this.shipdesignsizey;
        Color[] pixels = new Color[sizex * sizey * 100];
        Color clear = Color.clear;
        Image shipimage = this.refs.pda.designer_shipimage.GetComponent<Image>();
        RectTransform component = this.refs.pda.designer_shipimage.GetComponent<RectTransform>();
        this.SetPivotWithoutMoving(component, new Vector2(this.designer_setpivotx, this.designer_setpivoty));
        component.sizeDelta = new Vector2(10 * sizex, 10 * sizey);
        // The previous sprite and its texture were created at runtime and are destroyed
        // explicitly, since Unity does not free them through garbage collection.
        if (shipimage.sprite != null)
        {
            UnityEngine.Object.Destroy(shipimage.sprite.texture);
            UnityEngine.Object.Destroy(shipimage.sprite);
        }
        Texture2D texture2D = new Texture2D(sizex * 10, sizey * 10, TextureFormat.ARGB32, false);
        texture2D.filterMode = FilterMode.Point;
        for (int i = 0; i < sizey; i++)
        {
            for (int j = 0; j < sizex; j++)
            {
                byte b = this.shipdesign[this.designer_selecteddeck][i * sizex + j];
                // Tile column offset: 10 × (right neighbour + 2 × left neighbour), and the row
                // offset below uses the cells above and below the same way. This picks one of 16
                // tiles from a 40×40 px atlas. For example, a cell with only a right neighbour and
                // the row above it empty uses offsets (tilex from rows, 10).
                int tiley = 10 * (((j < sizex - 1) ? this.shipdesign[this.designer_selecteddeck][i * sizex + j + 1] : 0) + ((j > 0) ? this.shipdesign[this.designer_selecteddeck][i * sizex + j - 1] : 0) * 2);
                int tilex = 10 * (((i < sizey - 1) ? this.shipdesign[this.designer_selecteddeck][(i + 1) * sizex + j] : 0) + ((i > 0) ? this.shipdesign[this.designer_selecteddeck][(i - 1) * sizex + j] : 0) * 2);
                for (int k = i * 10; k < i * 10 + 10; k++)
                {
                    for (int l = j * 10; l < j * 10 + 10; l++)
                    {
                        // Texture row k counts up from the bottom, as SetPixels fills rows
                        // bottom-up, so grid row 0 is drawn at the bottom of the image.
                        int pixel = k * (sizex * 10) + l;
                        clear = Color.clear;
                        if (b>0)
                        {
                            clear = designertiles.GetPixel(tilex + l % 10, tiley + k % 10);
                        }
                        else if (k == 0 || l == 0 || l == sizex * 10 - 1 || k == sizey * 10 - 1)
                        {
                            clear = Color.red;
                        }

                        pixels[pixel] = clear;
                    }
                }
            }
        }
        texture2D.SetPixels(pixels);
        texture2D.Apply();
        // Pixels per unit equals the larger pixel side, so the sprite's longest edge is one world
        // unit, with a centred pivot.
        shipimage.sprite = Sprite.Create(texture2D, new Rect(0f, 0f, (float)texture2D.width, (float)texture2D.height), new Vector2(0.5f, 0.5f), (float)Mathf.Max(sizex * 10, sizey * 10), 0u, SpriteMeshType.FullRect);
    }
    /// <summary>
    /// Changes the pivot while keeping the rect in place by shifting localPosition by (old pivot -
    /// new pivot) × size. For example, with size 100×50, moving the pivot from 0.5 to 0 on x moves
    /// localPosition.x by -50.
    /// </summary>
    private void SetPivotWithoutMoving(RectTransform rectTransform, Vector2 pivot)
    {
        if (rectTransform == null)
        {
            return;
        }
        Vector2 size = rectTransform.rect.size;
        Vector2 b = rectTransform.pivot - pivot;
        Vector3 b2 = new Vector3(b.x * size.x, b.y * size.y);
        rectTransform.pivot = pivot;
        rectTransform.localPosition =rectTransform.localPosition - b2;
    }

    /// <summary>
    /// Turns each deck back into rectangles. It scans rows, then columns, inside a 2-cell border.
    /// At each unclaimed filled cell it grows a span right while cells are 1, then grows down while
    /// every cell in the span is non-zero. It marks the covered cells 11 and appends x and y
    /// offsets from the centre plus width and height. The 11 marks are reset to 1 once all decks
    /// are written.
    /// </summary>
    private string designer_exportdesignstring()
    {
        StringBuilder currentdesign = new StringBuilder();
        currentdesign.Append(this.designer_firstdeckheight.ToString() ?? "");
        for (int deck = 0; deck < designer_deckcount; deck++)
        {
            currentdesign.Append("|");
            bool first = true;
            // Despite its name, xplateinzero walks rows (y) and yplateinzero walks columns (x);
            // cells in the outer 2-cell border are never exported.
            for (int xplateinzero = 2; xplateinzero < shipdesignsizey - 2; xplateinzero++)
            {
                for (int yplateinzero = 2; yplateinzero < shipdesignsizex - 2; yplateinzero++)
                {
                    if (shipdesign[deck][xplateinzero * shipdesignsizex + yplateinzero] == 1)
                    {
                        int minx = yplateinzero;
                        int miny = xplateinzero;
                        int maxx = yplateinzero;
                        int maxy = xplateinzero;
                        for (int x = yplateinzero; x < shipdesignsizex - 2; x++)
                        {
                            if (shipdesign[deck][xplateinzero * shipdesignsizex + x] != 1)
                            {
                                break;
                            }
                            maxx = x;
                        }
                        // The downward check stops only on 0, so a row that includes cells already
                        // claimed as 11 by an earlier rectangle still extends this one.
                        for (int y = xplateinzero + 1; y < shipdesignsizey - 2; y++)
                        {
                            for (int x = yplateinzero; x <= maxx; x++)
                            {
                                if (this.shipdesign[deck][y * shipdesignsizex + x] == 0)
                                {
                                    // Setting y past any grid size ends the outer row loop after
                                    // the inner break, acting as a two-level break.
                                    y = 99999999;
                                    break;
                                }
                                if (x == maxx)
                                {
                                    maxy++;
                                }
                            }
                        }
                        for (int y = xplateinzero; y <= maxy; y++)
                        {
                            for (int x = yplateinzero; x <= maxx; x++)
                            {
                                shipdesign[deck][y * shipdesignsizex + x] = 11;
                            }
                        }
                        // Offsets are relative to the centre cell. For the 11×15 grid from
                        // "0|-1,-3,3,5", the scan finds cell (4, 4), grows to columns 4..6 and
                        // rows 4..8, and writes "-1,-3,3,5" again.
                        currentdesign.Append(((first) ? "" : ",") + ((yplateinzero) - (shipdesignsizex / 2)).ToString() + "," + ((xplateinzero) - (shipdesignsizey / 2)).ToString() + "," + ((maxx - minx) + 1).ToString() + "," + ((maxy - miny) + 1).ToString());
                        first = false;
                    }
                }
            }
        }
        // Every 11 lies inside the 2-cell border, because rectangles start and grow only there, so
        // this loop restores all of them.
        for (int deckflip = 0; deckflip < designer_deckcount; deckflip++)
        {
            for (int xplateinzeroflip = 2; xplateinzeroflip < shipdesignsizex - 2; xplateinzeroflip++)
            {
                for (int yplateinzeroflip = 2; yplateinzeroflip < shipdesignsizey - 2; yplateinzeroflip++)
                {
                    if (this.shipdesign[deckflip][yplateinzeroflip * shipdesignsizex + xplateinzeroflip] == 11)
                    {
                        this.shipdesign[deckflip][yplateinzeroflip * shipdesignsizex + xplateinzeroflip] = 1;
                    }
                }
            }
        }
        return currentdesign.ToString();
    }
    /// <summary>
    /// Planner mode saves to the ship instead. Otherwise the class must still exist, be editable
    /// and come from an external file, and the exported string must differ from the one loaded. The
    /// shared Data_Shipclass in designdata is updated in place and written to its file as JSON.
    /// </summary>
    public void designer_save()
    {
        if (this.designer_designtype == DESIGNTYPE.PLANNED)
        {
            this.designer_saveplanneddesign();
            return;
        }
        if (!this.datactrl.designdata.ContainsKey(this.designer_classname))//deisgn for some reason does not exist
        {
            this.plctrl.popuptext("Could not find ship of class " + this.designer_classname);
            return;
        }
        Data_Shipclass ship= this.datactrl.designdata[this.designer_classname];
        if (this.designer_readonly || !ship.isexternalfile)
        {
            this.plctrl.popuptext("Can't overwrite vanila/current/mod ships, only player created ships (from Ships folder).");
            return;
        }
        string newdesign = designer_exportdesignstring();
        if (this.designer_designstring == newdesign)
        {
            this.plctrl.popuptext("No changes to save.");
            return;
        }

        ship.design = newdesign;

        this.datactrl.writeshipfile(designer_filename, JsonUtility.ToJson(ship));
        this.plctrl.popuptext("Saved!");
    }
    /// <summary>
    /// Only for a docked ship of the player's faction. The exported design is sent to the other
    /// peers, applied to the local ship and cached, so designer_checkplanned does not reload what
    /// was just saved.
    /// </summary>
    public void designer_saveplanneddesign()
    {
        if (this.plctrl.dockedidship < 0)
        {
            this.plctrl.popuptext("Not in a ship.");
            return;
        }
        if (!this.gamectrl.ships.ContainsKey(this.plctrl.dockedidship))
        {
            this.plctrl.popuptext("Ship does not exist.");
            return;
        }
        SHIP_Control ship = this.gamectrl.ships[this.plctrl.dockedidship];
        if (ship.shipfaction != this.plctrl.playerfaction)
        {
            this.plctrl.popuptext("Ship does not belong to the player.");
            return;
        }

        string planneddesign = designer_exportdesignstring();
        this.netctrl.sendtorest(new Msg_54_UpdatePlannedDesign { planneddesign = planneddesign, shipid = ship.shipid });
        ship.setplanneddesign(planneddesign);
        designer_cachedplanneddesign = planneddesign;
        this.plctrl.popuptext("Planned design updated.");
    }

    /// <summary>
    /// Copies the loaded class under a new name. The name must be non-empty and contain only ASCII
    /// letters, digits, spaces or underscores, and must match neither an existing file in Ships nor
    /// an existing designdata key. The copy is then added to the design data, the ship list and the
    /// creative list, and opened.
    /// </summary>
    public void designer_saveas()
    {
        if (this.designer_designtype == DESIGNTYPE.PLANNED)
        {
            this.plctrl.popuptext("Can't save planned design as a ship yet.");
            return;
        }
        if (!this.datactrl.designdata.ContainsKey(this.designer_classname))//orignal deisgn does not exist
        {
            this.plctrl.popuptext("Ship of class " + this.designer_classname + " doesn't exist.");
            return;
        }
        string filename = this.refs.pda.designer_input_saveas.GetComponent<InputField>().text;
        if (filename == null || filename.Length < 1)
        {
            this.plctrl.popuptext("Invalid filename length.");
            return;
        }
        for (int i = 0; i < filename.Length; i++)
        {
            char c = filename[i];
            if ((c < 'a' || c > 'z') && (c < 'A' || c > 'Z') && (c < '0' || c > '9') && c != ' ' && c != '_')
            {
                this.plctrl.popuptext("Invalid filename (" + c.ToString() +")");
                return;
            }
        }
        if (this.datactrl.fileexists("Ships", filename + ".json"))
        {
            this.plctrl.popuptext("Ship with that name arelady exists.");
            return;
        }
        if (this.datactrl.designdata.ContainsKey(filename))
        {
            this.plctrl.popuptext("This ship already exists in the  game.");
            return;
        }
        string newdesign = designer_exportdesignstring();

        // A JSON round trip gives an independent copy, so changing the new ship does not touch the
        // source class.
        Data_Shipclass ship= JsonUtility.FromJson<Data_Shipclass>(JsonUtility.ToJson(this.datactrl.designdata[this.designer_classname]));
        ship.design = newdesign;
        ship._filename = filename + ".json";
        ship.isexternalfile = true;
        // For example, "big hauler" becomes class "big_hauler", display name "Big hauler" and file
        // "big hauler.json".
        ship.shipclass= filename.Replace(" ", "_");
        ship.shipname= filename.Substring(0, 1).ToUpper() + filename.Substring(1, filename.Length - 1);
        this.datactrl.writeshipfile(filename + ".json", JsonUtility.ToJson(ship));
        this.plctrl.popuptext("Saved!");
        
        this.datactrl.designdata.Add(ship.shipclass, ship);
        GameObject designer_templateship = this.refs.pda.designer_templateship;
        Transform parent = designer_templateship.transform.parent;
        appendshiptoshiplist(designer_templateship, parent, ship, ship.shipclass);

        this.datactrl.appendshiptoshiptocreativelist(ship);

        designer_loaddesign(ship.shipclass);//after save go to it's design. No need to update creative list, since the new ship will not be shuffled in it's own cache.
    }
    /// <summary>
    /// Zeroes only the selected deck's cells within the current grid size; other decks and the deck
    /// count are unchanged.
    /// </summary>
    public void designer_clear()
    {
        if (this.designer_readonly )
        {
            this.plctrl.popuptext("Can't delete deck of vanila/current/mod ships, only player created ships (from Ships folder).");
            return;
        }
        for (int i = 0; i < shipdesignsizex; i++)
        {
            for (int j = 0; j < shipdesignsizey; j++)
            {
                this.shipdesign[this.designer_selecteddeck][j * shipdesignsizex + i] = 0;
            }
        }
        this.plctrl.popuptext("Deck cleared.");
        this.designer_cretedesignimage();
    }
    /// <summary>
    /// Same name checks as designer_saveas, but it starts from a default one-deck design with
    /// origin height 0 and a single 3×5 plate centred near the origin. All other class fields keep
    /// the Data_Shipclass defaults.
    /// </summary>
    public void designer_createnew()
    {
        string filename = this.refs.pda.designer_input_createnew.GetComponent<InputField>().text;
        if (filename == null || filename.Length < 1)
        {
            this.plctrl.popuptext("Invalid filename length.");
            return;
        }
        for (int i = 0; i < filename.Length; i++)
        {
            char c = filename[i];
            if ((c < 'a' || c > 'z') && (c < 'A' || c > 'Z') && (c < '0' || c > '9') && c != ' ' && c != '_')
            {
                this.plctrl.popuptext("Invalid filename (" + c.ToString() + ")");
                return;
            }
        }
        if (this.datactrl.fileexists("Ships", filename + ".json"))
        {
            this.plctrl.popuptext("Ship with that name arelady exists.");
            return;
        }
        if (this.datactrl.designdata.ContainsKey(filename))
        {
            this.plctrl.popuptext("This ship already exists in the  game.");
            return;
        }

        string newdesign = "0|-1,-3,3,5";

        Data_Shipclass ship = new Data_Shipclass();
        ship.design = newdesign;
        ship._filename = filename + ".json";
        ship.isexternalfile = true;
        ship.shipclass = filename.Replace(" ", "_");
        ship.shipname = filename.Substring(0, 1).ToUpper() + filename.Substring(1, filename.Length - 1);
        this.datactrl.writeshipfile(filename + ".json", JsonUtility.ToJson(ship));
        this.plctrl.popuptext("New design created!");

        this.datactrl.designdata.Add(ship.shipclass, ship);
        GameObject designer_templateship = this.refs.pda.designer_templateship;
        Transform parent = designer_templateship.transform.parent;
        appendshiptoshiplist(designer_templateship, parent, ship, ship.shipclass);

        this.datactrl.appendshiptoshiptocreativelist(ship);

        designer_loaddesign(ship.shipclass);//after save go to it's design
    }

    /// <summary>
    /// Only ships from external files can be deleted. A missing file just logs a warning, and the
    /// class is still removed from the design data, the ship list and the creative list. The
    /// designer resets only if its class label shows the deleted class.
    /// </summary>
    public void designer_deletedesign(Data_Shipclass ship)
    {
        if(!ship.isexternalfile)//embedded file, can't remove anyway
        {
            this.plctrl.popuptext("Can't delete vanilla/mod ship.");
            return;
        }
        if(this.datactrl.fileexists("Ships", ship._filename))//to avoid the warning
        {
            this.datactrl.deleteshipfile(ship._filename);
        }
        else
        {
            Debug.LogWarning("Missing file:" + ship._filename);
        }
        
        this.datactrl.designdata.Remove(ship.shipclass);
        this.removefromshiplist(ship.shipclass);
        this.datactrl.removeshipfromshipcreativelist(ship);

        if (this.refs.pda.designer_text_class.text == ship.shipclass)
        {
            this.designer_init();
            this.designer_cleardecks();
        }

        this.plctrl.popuptext("Ship deleted");
    }

    public void designer_copy()
    {
    }
    public void designer_paste()
    {
    }

    /// <summary>
    /// Loads the docked ship's current design as read-only CURENTSHIP with no filename, so save,
    /// clear and deck edits are refused for it.
    /// </summary>
    public void designer_loadcurrentship()//pda current indicates player ship hull, loads the current ship designs
    {
        if (this.plctrl.dockedidship < 0)
        {
            this.plctrl.popuptext("Not in a ship.");
            return;
        }
        if (!this.gamectrl.ships.ContainsKey(this.plctrl.dockedidship))
        {
            this.plctrl.popuptext("Ship does not exist.");
            return;
        }
        SHIP_Control ship = this.gamectrl.ships[this.plctrl.dockedidship];
        if (ship.shipfaction != this.plctrl.playerfaction)
        {
            this.plctrl.popuptext("Ship does not belong to the player.");
            return;
        }
        designer_loaddesignfromparameters(ship.shipclass, DESIGNTYPE.CURENTSHIP, "", ship.designtosave);
        this.plctrl.popuptext("Loaded design for " + ship.shipname);
    }
    /// <summary>
    /// Loads the ship's planned design, or its current design when none is planned, as an editable
    /// PLANNED design. The raw planned value, even if empty, is cached first so
    /// designer_checkplanned compares against it.
    /// </summary>
    public void designer_loadplanned()//pda current indicates player ship hull, loads the current ship designs
    {
        if (this.plctrl.dockedidship < 0)
        {
            this.plctrl.popuptext("Not in a ship.");
            return;
        }
        if (!this.gamectrl.ships.ContainsKey(this.plctrl.dockedidship))
        {
            this.plctrl.popuptext("Ship does not exist.");
            return;
        }
        SHIP_Control ship = this.gamectrl.ships[this.plctrl.dockedidship];
        if (ship.shipfaction != this.plctrl.playerfaction)
        {
            this.plctrl.popuptext("Ship does not belong to the player.");
            return;
        }
        designer_cachedplanneddesign = ship.planneddesign;
        designer_loaddesignfromparameters("Planner mode", DESIGNTYPE.PLANNED, "", ship.planneddesign == null || ship.planneddesign == "" ? ship.designtosave : ship.planneddesign);
        this.plctrl.popuptext("Planner mode");
    }
    /// <summary>
    /// Does nothing unless planner mode is showing, so an update arriving from another player never
    /// switches the designer away from a different design.
    /// </summary>
    public void designer_loadplanned_frommp()//pda current indicates player ship hull, when updates at multiplayer. I want to cache it. 
    {
        if (this.designer_designtype != DESIGNTYPE.PLANNED)
        {
            return;
        }
        designer_loadplanned();
    }
}
