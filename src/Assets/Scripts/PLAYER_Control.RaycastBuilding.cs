/*
 * Works out, each time it is called, what the player is looking at and whether a held build item
 * can be placed. drawrays casts a short ray from the head and reads the hit object's
 * hyphen-separated name to fill the shared interact state: kind, ids, block type and crosshair. It
 * keeps the last hit in selectlastraw so the name is parsed only when the target changes. Under
 * some magboots states it also probes below the player and calls rotatetoid when the object
 * underfoot changes. processbuilding moves a ghost block onto the ship being aimed at, uses
 * _buildcheckpos to set canplace and the buildprint text, and resets through _stopbuild whenever
 * building does not apply.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public partial class PLAYER_Control : MonoBehaviour
{

    /// <summary>
    /// Updates the interact fields and the crosshair from a forward ray, then tracks the object
    /// under the player's feet when magboots is 1 to 3 or 8.
    /// </summary>
    private void drawrays()
    {

        // Saved so the end of the method can tell whether the aimed block type changed during this
        // call.
        int lastt = interact.blocktype;
        // Reach is 7 units when zoomed on Android and 3 units otherwise.
        int raylen = astatezoom && Application.platform == RuntimePlatform.Android ? 7 : 3;
        // With magboots 6 or 11, or while interacting, no ray is cast and the interact fields keep
        // their earlier values.
        if (magboots != 6 && magboots != 11 && !interact.isinteracting)
        {
            RaycastHit hitinfo;
            if (Physics.Raycast(refs.pl.head.position, refs.pl.head.TransformDirection(Vector3.forward), out hitinfo, raylen, layerinteract))
            {
                // Distance is refreshed on every hit, even when the rest of the parse is skipped
                // because the target is unchanged.
                interact.distance = hitinfo.distance;
                GameObject _hitobject = hitinfo.collider.gameObject;
                // The name is parsed only when the hit object differs from the cached one; the
                // same object on later calls leaves the earlier results in place.
                if (_hitobject != selectlastraw)
                {
                    // Clears every field first, so a branch that sets only a few of them never
                    // carries over values from the previous target.
                    select = null;
                    interact.entitytype = 0;
                    interact.type = 0;
                    interact.entityid = -1;
                    interact.blockid = -1;
                    interact.blocktype = -1;
                    interact.buttonid = -1;
                    interact.buttontype = -1;
                    interact.activecraft = false;
                    interact.buttonstate = -1;
                    interact.subcompid = -1;
                    interact.crosshair = "c_default";
                    interact.isnpc = false;
                    // Names follow the pattern PREFIX-id-type; name[0] picks the branch below, and
                    // the later parts are read with int.Parse, which throws on text that is not a
                    // number.
                    string[] name = _hitobject.name.Split('-');
                    if (name[0] == "COMP" || name[0] == "SUBCOMP")
                    {
                        interact.entitytype = 1;
                        interact.type = 1;
                        // For a SUBCOMP the second part is its subcomponent id; a COMP hit counts
                        // as subcomponent 0.
                        interact.subcompid = name[0] == "SUBCOMP" ? int.Parse(name[1]) : 0;
                        if (name[0] == "SUBCOMP")
                        {
                            // Climbs from the parent toward the root until it reaches the first
                            // ancestor whose name starts with "COMP-".
                            select = _hitobject.transform.parent.gameObject;
                            while (!select.name.StartsWith("COMP-"))
                            {
                                // Reaching the root without such an ancestor clears the target;
                                // select becomes null, so the block fields below are skipped.
                                if (select.transform.parent == null)
                                {
                                    Debug.LogWarning("Could not find block.");
                                    interact.entitytype = 0;
                                    interact.entityid = 0;
                                    interact.crosshair = "c_default";
                                    interact.blockid = -1;
                                    interact.distance = 100;
                                    selectlastraw = null;
                                    select = null;
                                    break;
                                }
                                select = select.transform.parent.gameObject;
                            }
                            if (select != null)
                            {
                                // name now holds the parts of the COMP ancestor, so name[1] and
                                // name[2] below are its block id and block type.
                                name = select.name.Split('-');
                            }
                        }
                        else
                        {
                            select = _hitobject;
                        }

                        if (select != null)
                        {
                            interact.blockid = int.Parse(name[1]);
                            interact.blocktype = int.Parse(name[2]);

                            // Block data is looked up by block type, which must be a valid index
                            // into blockiddata.
                            Data_Block bdata = datactrl.blockiddata[interact.blocktype];
                            interact.activecraft = bdata.iscrafter;
                            // entityid is the second part of the name of the block's parent
                            // object.
                            interact.entityid = int.Parse(select.transform.parent.gameObject.name.Split('-')[1]);
                            interact.isnpc = bdata.isnpc;

                            // An empty or null crosshair string keeps c_default, but the subcompid
                            // 120 and 140 rules below still run.
                            string str = bdata.crosshair;
                            if (str != null && str.Length > 0)
                            {
                                // A string without a comma is used as the crosshair as is.
                                if (!str.Contains(","))
                                {
                                    interact.crosshair = str;
                                }
                                else
                                {
                                    // Otherwise the string is a '|'-separated list of entries, and
                                    // the first entry that matches wins.
                                    foreach (String s in str.Split('|'))
                                    {
                                        string[] sarray = s.Split(',');
                                        // An entry with no comma sets the crosshair to the whole
                                        // string, not just to that entry.
                                        if (sarray.Length == 1)
                                        {
                                            interact.crosshair = str;
                                            break;
                                        }
                                        else if (sarray.Length == 2)
                                        {
                                            // A two-part entry "crosshair,subcompid" applies only
                                            // when the aimed subcomponent id equals its second
                                            // part.
                                            if (int.Parse(sarray[1]) != interact.subcompid)
                                            {
                                                continue;
                                            }
                                            interact.crosshair = sarray[0];
                                            break;
                                        }
                                        else if (sarray.Length == 3)
                                        {
                                            // A three-part entry also needs the held belt item's
                                            // replenishgrid to contain the third part; for
                                            // example, "c_x,3,A" with subcompid 3 and
                                            // replenishgrid "AB" gives c_x.
                                            if (int.Parse(sarray[1]) == interact.subcompid)
                                            {
                                                string s2 = datactrl.itemiddata[inv[1][beltselect].type].replenishgrid;
                                                if (s2.Length > 0)
                                                {
                                                    if (s2.Contains(sarray[2]))
                                                    {
                                                        interact.crosshair = sarray[0];
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Beyond 1 unit, block types 40 and 97 fall back to the default
                                // crosshair.
                                if (interact.distance > 1)
                                {
                                    if (interact.blocktype == 40 || interact.blocktype == 97)
                                    {
                                        interact.crosshair = "c_default";
                                    }
                                }

                                // c_plant is kept only while the held item has type 43.
                                if (inv[1][beltselect].type != 43 && interact.crosshair == "c_plant")
                                {
                                    interact.crosshair = "c_default";
                                }


                            }
                            // Runs after the type 43 check, so subcompid 120 shows c_plant for any
                            // held item that has non-empty seeddata.
                            if (interact.subcompid == 120)
                            {
                                if (inv[1][beltselect].type > 0)
                                {
                                    string seeddata = datactrl.itemiddata[inv[1][beltselect].type].seeddata;
                                    if (seeddata != null && seeddata.Length > 0)
                                    {
                                        interact.crosshair = "c_plant";
                                    }
                                }
                            }
                            // Subcomponent 140 always shows c_pick, overriding the rules above.
                            if (interact.subcompid == 140)
                            {
                                interact.crosshair = "c_pick";
                            }
                        }


                    }
                    else if (name[0] == "BUTTON")
                    {
                        // A button counts as in reach only within 1.2 units; a farther one clears
                        // the target as if nothing were hit.
                        if (interact.distance > 1.2f)
                        {
                            interact.entitytype = 0;
                            interact.entityid = 0;
                            interact.crosshair = "c_default";
                            interact.blockid = -1;
                            interact.distance = 100;
                            selectlastraw = null;
                            select = null;
                        }
                        else
                        {
                            interact.entitytype = 1;
                            interact.type = 2;
                            interact.buttonid = int.Parse(name[1]);
                            // buttontype defaults to 1 when the name has only two parts;
                            // int.TryParse leaves buttonstate at 0 when the fourth part is not a
                            // number.
                            interact.buttontype = name.Length > 2 ? int.Parse(name[2]) : 1;
                            if (name.Length > 3)
                            {
                                int.TryParse(name[3], out interact.buttonstate);
                            }

                            // Climbs to the enclosing "COMP-" object, so the button reports the
                            // block and entity it belongs to.
                            select = _hitobject.transform.parent.gameObject;
                            bool found = true;
                            while (!select.name.StartsWith("COMP-"))
                            {
                                if (select.transform.parent == null)
                                {
                                    Debug.LogWarning("Could not find button.");
                                    interact.entitytype = 0;
                                    interact.entityid = 0;
                                    interact.crosshair = "c_default";
                                    interact.blockid = -1;
                                    interact.distance = 100;
                                    selectlastraw = null;
                                    select = null;
                                    found = false;
                                    break;
                                }
                                select = select.transform.parent.gameObject;
                            }
                            if (found)
                            {
                                // Block id and type come from the COMP ancestor's name, in the
                                // same way as for blocks.
                                name = select.name.Split('-');
                                interact.blocktype = int.Parse(name[2]);
                                interact.blockid = int.Parse(name[1]);
                                interact.entityid = int.Parse(select.transform.parent.gameObject.name.Split('-')[1]);
                                interact.crosshair = "c_button";
                            }
                        }

                    }
                    else if (name[0] == "WALL")
                    {
                        interact.entitytype = 1;
                        interact.type = 3;
                        select = _hitobject.transform.parent.gameObject;
                        interact.entityid = int.Parse(select.name.Split('-')[1]);
                        Transform selecttransf = select.transform;
                        // hullhit1 lies 0.48 behind the surface and hullhit2 0.02 in front of it,
                        // both in the local space of the hit object's parent.
                        Vector3 hullhit1 = selecttransf.InverseTransformPoint(hitinfo.point - hitinfo.normal * 0.48f);
                        Vector3 hullhit2 = selecttransf.InverseTransformPoint(hitinfo.point + hitinfo.normal * 0.02f);

                        // Rounds y and then drops odd values to the even number below: 3.4 gives 3
                        // and then 2, 4 stays 4, and -3 becomes -4 because |-3 % 2| is 1.
                        int a1 = Mathf.RoundToInt(hullhit1.y);
                        hullhit1.y = a1 - Mathf.Abs(a1 % 2);

                        int a2 = Mathf.RoundToInt(hullhit2.y);
                        hullhit2.y = a2 - Mathf.Abs(a2 % 2);

                        interact.hullhit1 = hullhit1;
                        interact.hullhit2 = hullhit2;
                    }
                    else if (name[0] == "DECK")
                    {
                        interact.entitytype = 1;
                        interact.type = 4;
                        select = _hitobject.transform.parent.gameObject;
                        interact.entityid = int.Parse(select.name.Split('-')[1]);
                        Transform selecttransf = select.transform;
                        // Deck hits keep the raw local float points, with no rounding or y
                        // snapping.
                        Vector3 hullhit1 = selecttransf.InverseTransformPoint(hitinfo.point - hitinfo.normal * 0.48f);
                        Vector3 hullhit2 = selecttransf.InverseTransformPoint(hitinfo.point + hitinfo.normal * 0.02f);
                        interact.hullhit1 = hullhit1;
                        interact.hullhit2 = hullhit2;
                    }
                    else if (name[0] == "HULL")
                    {
                        interact.entitytype = 1;
                        interact.type = 5;
                        select = _hitobject.transform.parent.gameObject;
                        interact.entityid = int.Parse(select.name.Split('-')[1]);
                        Transform selecttransf = select.transform;
                        // Unlike walls, both points are 0.48 from the surface, one on each side,
                        // and are turned into integer cells.
                        Vector3Int hullhit1 = selecttransf.InverseTransformPoint(hitinfo.point - hitinfo.normal * 0.48f).RoundToInt();
                        Vector3Int hullhit2 = selecttransf.InverseTransformPoint(hitinfo.point + hitinfo.normal * 0.48f).RoundToInt();

                        // Same even-y snapping as for walls; both cells end with an even y.
                        int a1 = Mathf.RoundToInt(hullhit1.y);
                        hullhit1.y = a1 - Mathf.Abs(a1 % 2);

                        int a2 = Mathf.RoundToInt(hullhit2.y);
                        hullhit2.y = a2 - Mathf.Abs(a2 % 2);

                        // When isinside_localpos reports hullhit2 inside but not hullhit1, the two
                        // are swapped so that hullhit1 holds the inside cell.
                        if (gamectrl.ships.ContainsKey(interact.entityid))
                        {
                            SHIP_Control shipscript = gamectrl.ships[interact.entityid];
                            bool inside1 = shipscript.isinside_localpos(hullhit1);
                            bool inside2 = shipscript.isinside_localpos(hullhit2);
                            if (!inside1 && inside2)
                            {
                                Vector3Int temphullhit1 = hullhit1;
                                hullhit1 = hullhit2;
                                hullhit2 = temphullhit1;
                            }
                        }

                        interact.hullhit1 = hullhit1;
                        interact.hullhit2 = hullhit2;
                    }
                    else if (name[0] == "SHIELD")
                    {
                        interact.entitytype = 1;
                        interact.type = 6;
                        interact.blockid = int.Parse(name[1]);
                        // A shield's entity is its grandparent, and the second part of that
                        // object's name is the entity id.
                        select = _hitobject.transform.parent.parent.gameObject;
                        interact.entityid = int.Parse(select.name.Split('-')[1]);
                    }
                    else if (name[0] == "SUBVEH")
                    {
                        // Sub-vehicle parts use entitytype 2; blockid picks the crosshair, and ids
                        // outside 1 to 13 keep c_default.
                        interact.entitytype = 2;
                        interact.type = 1;
                        interact.blockid = int.Parse(name[1]);
                        select = _hitobject.transform.parent.gameObject;
                        interact.entityid = int.Parse(select.name.Split('-')[1]);
                        if (interact.blockid == 1)
                        {
                            interact.crosshair = "c_drive";
                        }
                        else if (interact.blockid == 2)
                        {
                            interact.crosshair = "c_seat";
                        }
                        else if (interact.blockid == 3)
                        {
                            interact.crosshair = "c_seat";
                        }
                        else if (interact.blockid == 4)
                        {
                            interact.crosshair = "c_sleep";
                        }
                        else if (interact.blockid == 5)
                        {
                            interact.crosshair = "c_cargo";
                        }
                        else if (interact.blockid == 6)
                        {
                            interact.crosshair = "c_cargo";
                        }
                        else if (interact.blockid == 7)
                        {
                            interact.crosshair = "c_toilet";
                        }
                        else if (interact.blockid == 8)
                        {
                            interact.crosshair = "c_replliq";
                        }
                        else if (interact.blockid == 9)
                        {
                            interact.crosshair = "c_replliq";
                        }
                        else if (interact.blockid == 10)
                        {
                            interact.crosshair = "c_suit";
                        }
                        else if (interact.blockid == 11)
                        {
                            interact.crosshair = "c_suit";
                        }
                        else if (interact.blockid == 12)
                        {
                            interact.crosshair = "c_suit";
                        }
                        else if (interact.blockid == 13)
                        {
                            interact.crosshair = "c_suit";
                        }
                    }
                    else if (name[0] == "VBUTTON")
                    {
                        // Vehicle buttons need at least four name parts; unlike BUTTON they have
                        // no distance limit and set no block id.
                        interact.entitytype = 2;
                        interact.type = 2;
                        interact.buttonid = int.Parse(name[1]);
                        interact.buttontype = int.Parse(name[2]);
                        int.TryParse(name[3], out interact.buttonstate);

                        select = _hitobject.transform.parent.gameObject;
                        bool found = true;
                        // Climbs to the enclosing object whose name starts with "VEH-"; reaching
                        // the root clears the target.
                        while (!select.name.StartsWith("VEH-"))
                        {
                            if (select.transform.parent == null)
                            {
                                Debug.LogWarning("Could not find button.");
                                interact.entitytype = 0;
                                interact.entityid = 0;
                                interact.crosshair = "c_default";
                                interact.blockid = -1;
                                interact.distance = 100;
                                selectlastraw = null;
                                select = null;
                                found = false;
                                break;
                            }
                            select = select.transform.parent.gameObject;
                        }
                        if (found)
                        {
                            interact.crosshair = "c_button";
                        }
                    }
                    else if (name[0] == "SASTEROID")
                    {
                        interact.entitytype = 3;
                        interact.type = 1;
                        select = _hitobject;
                        interact.entityid = int.Parse(name[1]);
                        interact.crosshair = "c_mine";
                    }
                    else if (name[0] == "ASTEROIDCOMP")
                    { //asteroid component
                        interact.entitytype = 3;
                        interact.type = 1;
                        // An asteroid component reports the id taken from its parent's name, so
                        // all of its pieces share one entity.
                        select = _hitobject.transform.parent.gameObject;
                        name = select.name.Split('-');
                        interact.entityid = int.Parse(name[1]);
                        interact.crosshair = "c_mine";

                    }
                    else if (name[0] == "ASTEROID")
                    { //planetoid
                        // Planetoids use entitytype 18, while SASTEROID and ASTEROIDCOMP use 3.
                        interact.entitytype = 18;
                        interact.type = 1;
                        select = _hitobject;
                        interact.entityid = int.Parse(name[1]);
                        interact.crosshair = "c_mine";
                    }
                    else if (name[0] == "ITEM")
                    {
                        interact.entitytype = 4;
                        interact.type = 1;
                        interact.entityid = int.Parse(name[1]);
                        interact.crosshair = "c_pick";
                        select = _hitobject;
                    }
                    else if (name[0] == "TREE")
                    {
                        interact.entitytype = 5;
                        interact.type = 1;
                        interact.entityid = int.Parse(name[1]);
                        select = _hitobject;
                        interact.crosshair = "c_chop";
                    }
                    else if (name[0] == "PLANT")
                    {
                        interact.entitytype = 6;
                        interact.type = 1;
                        interact.entityid = int.Parse(name[1]);
                        select = _hitobject;
                        interact.crosshair = "c_pick";
                    }
                    else if (name[0] == "MODULE")
                    {
                        interact.entitytype = 7;
                        interact.type = 1;
                        interact.entityid = int.Parse(name[1]);
                        select = _hitobject;
                        interact.crosshair = "c_pick";
                    }
                    else if (name[0] == "ORE")
                    {
                        interact.entitytype = 8;
                        interact.type = 1;
                        interact.entityid = int.Parse(name[1]);
                        select = _hitobject;
                        interact.crosshair = "c_mine";
                    }
                    else if (name[0] == "NPC")
                    {
                        interact.entitytype = 9;
                        interact.type = 1;
                        interact.entityid = int.Parse(name[1]);
                        select = _hitobject;
                        interact.crosshair = "c_talk";
                    }
                    else if (name[0] == "PLAYER")
                    {
                        interact.entitytype = 10;
                        interact.type = 1;
                        interact.entityid = int.Parse(name[1]);
                        select = _hitobject;
                    }
                    else if (name[0] == "Console")
                    { //Can't talk to consoles/prototypes/parts
                        // A hit with no interaction: entitytype 0, and distance 100 keeps it out
                        // of reach.
                        interact.entitytype = 0;
                        interact.type = 1;
                        interact.distance = 100;
                    }
                    else if (name[0] == "IGNORE")
                    {
                        interact.entitytype = 0;
                        interact.type = 1;
                        interact.distance = 100;
                    }
                    else if (name[0] == "EFFECT")
                    {
                        interact.entitytype = 1;
                        interact.type = 10;
                        interact.blockid = int.Parse(name[1]);
                        select = _hitobject.transform.parent.parent.gameObject;
                        interact.entityid = int.Parse(select.name.Split('-')[1]);
                    }
                    else
                    {
                        // Unknown prefixes keep the values from the reset above, with default
                        // crosshair and no entity.
                        Debug.LogWarning("UNRECOGNIZED INTERACTING ENTITY: " + _hitobject.name);
                    }
                    // Cached even for unrecognized, out-of-reach or failed targets, so the same
                    // object is not parsed again until the ray hits something else.
                    selectlastraw = _hitobject;
                }
            }
            else
            {
                // A miss clears the cache so the next hit is always parsed. type, buttonid and the
                // other button fields keep their old values here.
                interact.entitytype = 0;
                interact.entityid = 0;
                interact.crosshair = "c_default";
                interact.blockid = -1;
                interact.distance = 100;
                selectlastraw = null;
                select = null;
                interact.isnpc = false;
            }
        }
        // A change in the aimed block type drops the selected index for the held item's replenish
        // action.
        if (interact.blocktype != lastt)
        {
            interact.replenishfhelditemindex = -1;
        }
        // While zoomed the crosshair is hidden except on buttons (type 2). Interacting and
        // magboots 6 hide it as well.
        if (astatezoom && interact.type != 2)
        {
            interact.crosshair = "a_none";
        }
        if (interact.isinteracting)
        {
            interact.crosshair = "a_none";
        }
        if (magboots == 6)
        {
            interact.crosshair = "a_none";
        }
        // The ground probe runs for magboots 1 to 3 and 8, even when the forward ray was skipped.
        if ((magboots > 0 && magboots < 4) || magboots == 8)
        {

            GameObject hitobject = null;
            // A small sphere just below the body counts as direct contact and gives distance 0.
            if (Physics.OverlapSphereNonAlloc(transf.position - transf.up * 0.35f, 0.165f, hitdowncolliders, layerdown) > 0)
            {
                downhitdist = 0;
                hitobject = hitdowncolliders[0].gameObject;
            }
            else
        if (Physics.Raycast(transf.position - transf.up * 0.48f, -transf.up, out RaycastHit hitinfo, 2.72f, layerdown))
            {
                downhitdist = hitinfo.distance - 0.01f;
                hitobject = hitinfo.collider.gameObject;
            }
            else
            {
                // Nothing below: distance 100, and all three caches are cleared so both probes
                // parse their next hit from scratch.
                downhitdist = 100;
                selectlastraw = null;
                selectlastrawdown = null;
                selectrotateto = null;
            }
            if (hitobject != null)
            {
                string objectname = hitobject.name;
                GameObject _selectrotatetolast = selectrotateto;
                // The target is recomputed only when the object underfoot changes.
                if (hitobject != selectlastrawdown)
                {
                    if (objectname.StartsWith("COMP"))
                    {
                        // COMP, SUBVEH, WALL, DECK and HULL objects point to their parent; SUBCOMP
                        // points one level higher.
                        selectrotateto = hitobject.transform.parent.transform.gameObject;
                    }
                    else if (objectname.StartsWith("SUBCOMP"))
                    {
                        selectrotateto = hitobject.transform.parent.parent.transform.gameObject;
                    }
                    else if (objectname.StartsWith("SUBVEH") || objectname.StartsWith("WALL") || objectname.StartsWith("DECK") || objectname.StartsWith("HULL"))
                    {
                        selectrotateto = hitobject.transform.parent.transform.gameObject;
                    }
                    else
                    {
                        selectrotateto = null;
                    }

                    selectlastrawdown = hitobject;
                    // rotatetoid is called only when the resolved target differs from the previous
                    // one, not each time the raw collider changes.
                    if (selectrotateto != _selectrotatetolast)
                    {
                        rotatetoid();
                    }

                }
            }
        }
    }

    /// <summary>
    /// Places and updates a ghost block on the ship being aimed at; every path returns 0.
    /// </summary>
    private int processbuilding()
    {
        // Building is off in magboots states 5, 6 and 11, while interacting, or with an empty belt
        // slot (type 0).
        if (magboots == 5 || magboots == 6 || magboots == 11 || interact.isinteracting || inv[1][beltselect].type == 0)
        {
            return _stopbuild();
        }
        Data_Item iteminfo = datactrl.itemiddata[inv[1][beltselect].type];
        if (iteminfo.type != "build")
        {
            return _stopbuild();
        }
        // The item must name a build block that exists in blockdata.
        if (iteminfo.build == null || !datactrl.blockdata.ContainsKey(iteminfo.build.buildblock))
        {
            return _stopbuild();
        }

        SHIP_Control buildscript = null;
        Transform buildparent = null;
        // Reach for building is 5.5 units, on layerinitialbuild.
        if (Physics.Raycast(refs.pl.head.position, refs.pl.head.TransformDirection(Vector3.forward), out RaycastHit hitinfo, 5.5f, layerinitialbuild))
        {
            GameObject _hitobject = hitinfo.collider.gameObject;
            string name = _hitobject.name.Split('-')[0];
            // A subcomponent hit climbs to its COMP object so that the ship is read from the same
            // level as for other parts.
            if (name == "SUBCOMP")
            {
                while (!_hitobject.name.StartsWith("COMP-"))
                {
                    if (_hitobject.transform.parent == null)
                    {
                        return _stopbuild();
                    }
                    _hitobject = _hitobject.transform.parent.gameObject;
                }
                name = _hitobject.name.Split('-')[0];
            }
            if (name == "WALL" || name == "DECK" || name == "HULL" || name == "COMP")
            {
                // The ship id is the second part of the name of the hit object's parent.
                int shipid = int.Parse(_hitobject.transform.parent.gameObject.name.Split('-')[1]);
                buildshipid = shipid;
                buildscript = gamectrl.ships[shipid];
                if (buildscript == null)
                {
                    return _stopbuild();
                }
                buildparent = buildscript.transf;
            }
            else
            {
                return _stopbuild();
            }
        }
        else
        {
            return _stopbuild();
        }

        isbuilding = true;

        Data_Block blockdata = datactrl.blockdata[iteminfo.build.buildblock];
        // Switching to a different block type destroys the old ghost and resets the rotation to
        // zero quarter turns.
        if (lastbuildtype != blockdata.index)
        {
            lastbuildtype = blockdata.index;
            Destroy(buildobject);
            cbuildrotx = 0;
            cbuildroty = 0;
            cbuildrotz = 0;
        }

        // The hit point is pushed 0.01 along the normal, into the free side, and taken into
        // ship-local space.
        Vector3 hitposition = buildparent.InverseTransformPoint(hitinfo.point + hitinfo.normal * 0.01f);

        bool makenew = false;
        if (buildobject == null)
        {
            buildobject = Instantiate(datactrl.blockiddata[lastbuildtype].ghostinstance);
            makenew = true;
        }
        Transform buildtransf = buildobject.transform;

        buildtransf.parent = buildparent;
        // Each rotation counter is a number of 90° turns about its own axis.
        buildtransf.localRotation = Quaternion.Euler(cbuildrotx * 90f, cbuildroty * 90f, cbuildrotz * 90f);
        // Scaled slightly above 1, to 1.005.
        buildtransf.localScale = new Vector3(1.005f, 1.005f, 1.005f);
        canplace = true;

        Vector3 playerpos = buildparent.InverseTransformPoint(refs.pl.head.position);
        // A value no rounded sample can take, so the first sample is never treated as a repeat.
        Vector3Int lastbuildpos = new Vector3Int(-10000, -10000, -100000);

        // Tries 22 samples from the hit point toward the head: i/21 for i from 0 to 20, for
        // example i=7 is a third of the way. i=21 returns to the hit point, so a ghost that fits
        // nowhere is left checked at the hit cell.
        for (int i = 0; i < 22; i++)
        {
            Vector3 trypos = Vector3.Lerp(hitposition, playerpos, i == 21 ? 0 : i / 21f);
            // The 0.001 bias turns exact halves upward: 2.5 becomes 2.501 and rounds to 3 instead
            // of to the even 2.
            Vector3Int trypos2 = new Vector3Int(Mathf.RoundToInt(trypos.x + 0.001f), Mathf.RoundToInt(trypos.y + 0.001f), Mathf.RoundToInt(trypos.z + 0.001f));
            // A sample that rounds to the same cell as the one before is skipped and marked
            // unplaceable, so the same cell is not tested twice.
            if (trypos2 == lastbuildpos)
            {
                canplace = false;
                continue;
            }
            lastbuildpos = trypos2;
            buildtransf.localPosition = trypos2;
            canplace = true;

            // Sets canplace to false, with a reason in buildprint, when the cell is blocked.
            _buildcheckpos(blockdata, buildtransf, buildscript);

            if (canplace)
            {
                break;
            }
        }

        // A new ghost starts its smoothed position at its placed cell, so it does not slide in
        // from elsewhere.
        if (makenew)
        {
            tempbuildpos = buildtransf.localPosition;
        }

        // Moves the smoothed position toward the placed cell by 18·deltaTime of the gap; at 60 fps
        // that is 0.3 of the gap per frame.
        tempbuildpos = Vector3.Lerp(tempbuildpos, buildtransf.localPosition, 18 * Time.deltaTime);

        for (int i = 0; i < 2; i++)
        {
            // Children 0 and 1 are shifted by 0.94 times the offset of the smoothed position, in
            // the ghost's own space, so the visible ghost trails the snapped cell.
            buildtransf.GetChild(i).localPosition = buildtransf.InverseTransformPoint(buildparent.TransformPoint(tempbuildpos)) * 0.94f;
        }

        if (canplace)
        {
            int shipfaction = buildscript.shipfaction;
            // The warning shows when the ship's faction is not the player's, not 0 and not 5, and
            // their politics value is above -999.
            bool rwarning = shipfaction != playerfaction && shipfaction != 5 && shipfaction != 0 && gamectrl.univ.politics[playerfaction, shipfaction] > -999;
            buildprint = (rwarning ? "<color=red>Building will cause reputation loss!!!!</color>\n" : "") + "[LMB]Build <color=blue>" + blockdata.name + "</color>\n[RMB]Change rotation.";
        }

        // Child 0 is the placeable look and child 1 the blocked look; exactly one of them is
        // shown.
        if (canplace)
        {
            buildtransf.GetChild(0).gameObject.SetActive(true);
            buildtransf.GetChild(1).gameObject.SetActive(false);
        }
        else
        {
            buildtransf.GetChild(1).gameObject.SetActive(true);
            buildtransf.GetChild(0).gameObject.SetActive(false);
        }


        return 0;
    }

    /// <summary>
    /// Clears canplace when the ghost at its current cell overlaps something or breaks the rules
    /// for building inside or outside the ship.
    /// </summary>
    private void _buildcheckpos(Data_Block blockdata, Transform buildtransf, SHIP_Control shipscript)
    {
        // Overlap tests run only for blocks with components or for block index 14; other blocks go
        // straight to the inside/outside rules.
        if (blockdata.components != null || blockdata.index == 14)
        {
            // Only colliders on the ghost's root object are tested; the first overlap stops the
            // box loop and skips the sphere loop.
            BoxCollider[] _box = buildobject.GetComponents<BoxCollider>();
            for (int i = 0; i < _box.Length; i++)
            {
                if (canplace)
                {
                    // Each box is shrunk by 0.02 per axis, but never below 0.001, so a face that
                    // only touches a neighbour does not count as an overlap.
                    Vector3 size = Vector3.Max(_box[i].size - new Vector3(0.02f, 0.02f, 0.02f), new Vector3(0.001f, 0.001f, 0.001f));
                    Collider[] hitcolliders = Physics.OverlapBox(buildtransf.TransformPoint(_box[i].center), size * 0.5f, buildtransf.rotation, layerbuild);
                    if (hitcolliders.Length > 0)
                    {
                        // The message describes only the first collider found; names matching none
                        // of the prefixes leave buildprint empty.
                        buildprint = "";
                        string hitname = hitcolliders[0].gameObject.name;
                        if (hitname.StartsWith("PLAYER"))
                        {
                            buildprint += "<color=red>Overlap</color> with Player\n";
                        }
                        else if (hitname.StartsWith("build"))
                        {
                            // For a "build" collider, the third part of its parent's name is the
                            // block type whose name is shown.
                            string[] splitarray = hitcolliders[0].gameObject.transform.parent.gameObject.name.Split('-');
                            buildprint += "<color=red>Overlap</color> with " + (splitarray.Length > 2 ? datactrl.blockiddata[int.Parse(splitarray[2])].name : hitname) + "\n";
                        }
                        else if (hitname.StartsWith("WALL") || hitname.StartsWith("DECK"))
                        {
                            // The wall message also lists the hit count, box size and world
                            // center.
                            buildprint += "<color=red>Overlap</color> with Wall (" + hitname + ") " + hitcolliders.Length + " " + size + " " + buildtransf.TransformPoint(_box[i].center) + " \n";
                        }
                        canplace = false;
                        break;
                    }
                }
            }

            SphereCollider[] _sphere = buildobject.GetComponents<SphereCollider>();
            for (int i = 0; i < _sphere.Length; i++)
            {
                if (canplace)
                {
                    // Spheres shrink their radius by 0.02, but never below 0.01.
                    Collider[] hitcolliders = Physics.OverlapSphere(buildtransf.TransformPoint(_sphere[i].center), Mathf.Max(_sphere[i].radius - 0.02f, 0.01f), layerbuild);
                    if (hitcolliders.Length > 0)
                    {

                        buildprint = "";
                        string hitname = hitcolliders[0].gameObject.name;
                        if (hitname.StartsWith("PLAYER"))
                        {
                            buildprint += "<color=red>Overlap</color> with Player\n";
                        }
                        else if (hitname.StartsWith("build"))
                        {
                            string[] splitarray = hitcolliders[0].gameObject.transform.parent.gameObject.name.Split('-');
                            buildprint += "<color=red>Overlap</color> with " + (splitarray.Length > 2 ? datactrl.blockiddata[int.Parse(splitarray[2])].name : hitname) + "\n";
                        }
                        else if (hitname.StartsWith("WALL") || hitname.StartsWith("DECK"))
                        {
                            buildprint += "<color=red>Overlap</color> with Wall(" + hitname + ")\n";
                        }

                        canplace = false;
                        break;
                    }
                }
            }

        }

        // Inside/outside rules apply only when the universe forbids outside building and the block
        // does not allow it.
        if (canplace && !gamectrl.univ.canbuildoutside && !blockdata.allowoutsidebuild)
        {
            if (canplace)
            {
                // isposinside below 1 counts as outside the ship.
                if (shipscript.isposinside(buildtransf.position) < 1)
                {
                    canplace = false;
                    buildprint = "<color=red>Can't build outside</color> the ship.";
                }
            }

            if (canplace)
            {
                // outsidepos is a flat list of x,y,z triples in the block's local space, and every
                // listed point must be outside the ship.
                int[] posarray = blockdata.outsidepos;
                if (posarray != null && posarray.Length > 2)
                {
                    for (int i = 0; i < posarray.Length; i += 3)
                    {
                        if (shipscript.isposinside(buildtransf.TransformPoint(new Vector3(posarray[i], posarray[i + 1], posarray[i + 2]))) >= 1)
                        {
                            canplace = false;
                            buildprint = "A part of the block <color=red>is not outside</color> the ship.";
                            break;
                        }
                    }
                }
            }
            if (canplace)
            {
                // insidepos triples must all be inside; the first point that is not ends the
                // check.
                int[] posarray = blockdata.insidepos;
                if (posarray != null && posarray.Length > 2)
                {
                    for (int i = 0; i < posarray.Length; i += 3)
                    {
                        if (shipscript.isposinside(buildtransf.TransformPoint(new Vector3(posarray[i], posarray[i + 1], posarray[i + 2]))) < 1)
                        {
                            canplace = false;
                            buildprint = "A part of the block <color=red>is not inside</color> the ship.";
                            return;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Drops the ghost and resets the build state; returns 0 so callers can write return
    /// _stopbuild().
    /// </summary>
    private int _stopbuild()
    {
        if (buildobject != null)
        {
            Destroy(buildobject);
        }
        isbuilding = false;
        canplace = false;
        // -1 marks no block, so the next build treats any block as a new type and resets the
        // rotation.
        lastbuildtype = -1;
        buildshipid = 0;
        return 0;
    }

    #region voicecommands
    /// <summary>
    /// Returns true.
    /// </summary>
    public bool enablevoice()
    {
        return true;
    }

    public void disablevoice()
    {

    }
    #endregion
}
