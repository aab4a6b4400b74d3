/*
 * Edits a ship's hull layout, which is kept as strings where '|' separates decks and each deck
 * holds comma-separated groups of four integers. updatefloors and updatewalls either add a
 * one-cell floor or wall piece on the deck under a local position, or cut that cell out of the
 * stored rectangle or wall run that contains it. offsethull shifts every stored piece. Each edit
 * rebuilds through spawnhull and returns its text if that is not "ok"; on success it sends design,
 * walls, floors, thickness and deck height in one Msg_42_UpdateHull over netctrl. netspawnhull
 * applies a received layout without sending anything.
 */
using UnityEngine;

using UnityEngine.UI;

public partial class SHIP_Control : MonoBehaviour
{
    //construction
    public string updatefloors(bool buildordestroy, Vector3 pos1)
    {
        // When buildordestroy is true a 1x1 floor cell is added at the rounded x and z of pos1;
        // otherwise the cell at pos1 is removed. The result is "ok" or the text to show. pos1 is
        // in the ship's local space, since the inside test turns it into world space with
        // transf.TransformPoint.
        if (buildordestroy)
        {
            // Deck 0 sits at an offset taken from the design's first field, negated and halved
            // with integer division truncating toward zero, so a first field of 3 gives -1.
            int _tmptop = -int.Parse(designtosave.Split('|')[0]) / 2;//size-deck/2

            if (isposinside(transf.TransformPoint(pos1)) < 1)
            {
                return "Not inside the ship.";
            }
            // The cell one unit above must also be inside the ship, so a floor is only placed
            // where there is interior space over it.
            if (isposinside(transf.TransformPoint(pos1 + new Vector3(0, 1, 0))) < 1)//if above the required floor is inside ship too
            {
                return "Not inside the ship.";
            }

            // Adding 1000 deck heights before the integer division and taking 1000 decks back off
            // makes the division floor instead of truncating toward zero for negative heights.
            // With a deck height of 3 and pos1.y = -2, 2998 / 3 - 1000 = -1, whereas -2 / 3 would
            // give 0. This holds only while pos1.y stays above -1000 deck heights.
            int deck = Mathf.RoundToInt(pos1.y + 1000 * deckheighttosave) / deckheighttosave - 1000 + _tmptop;
            if (deck < 0)
            {
                return "Can't spawn under hull.";
            }
            // A null floor string is treated as one empty deck, since splitting an empty string on
            // '|' yields one empty segment.
            if (floorstosave == null)
            {
                floorstosave = "";
            }
            string[] _dcks = floorstosave.Split('|');
            string _maketorn = "";

            // New floor entries are single cells: start x, start z, extent along x, extent along
            // z.
            string _new = Mathf.RoundToInt(pos1.x).ToString() + "," + Mathf.RoundToInt(pos1.z) + ",1,1";

            // When the target deck is the last stored one, the entry is appended to the whole
            // string, with a comma only when that deck already has content.
            if (deck == _dcks.Length - 1)
            {
                _maketorn = floorstosave + (floorstosave.EndsWith("|") || floorstosave.Length < 1 ? "" : ",") + _new;
            }
            else if (deck < _dcks.Length - 1)
            {
                // A deck before the last is extended in place and the segments are joined again.
                _dcks[deck] += (_dcks[deck].Length > 0 ? "," : "") + _new;
                _maketorn = string.Join("|", _dcks);
            }
            else
            {
                // For a deck beyond the stored ones, empty segments are padded in first: with 2
                // stored decks and deck 4, the loop adds two '|' and the final '|' puts the cell
                // in segment 4. The padding is written to floorstosave itself, not only to the
                // candidate string.
                for (int i = _dcks.Length; i < deck; i++)
                {
                    floorstosave += "|";
                }
                _maketorn = floorstosave + "|" + _new;
            }

            // The candidate layout goes to spawnhull with the current design, walls, thickness and
            // deck height; anything but "ok" is returned unchanged and nothing is sent.
            string _r = spawnhull(designtosave, wallstosave, _maketorn, "", "", thicknesstosave, deckheighttosave);
            if (_r != "ok")
            {
                return _r;
            }
            // The message reads the stored fields after spawnhull has run. The server broadcasts
            // it to clients and a client sends it to the server, both with the same true flag.
            if (netctrl.cansend)
            {
                Msg_42_UpdateHull _msg = new Msg_42_UpdateHull
                {
                    design = designtosave,
                    deckheight = deckheighttosave,
                    floors = floorstosave,
                    thickness = thicknesstosave,
                    shipid = shipid,
                    walls = wallstosave
                };
                if (netctrl.isserver)
                {
                    netctrl.sendtoclients(_msg, true);
                }
                else
                {
                    netctrl.sendtoserver(_msg, true);
                }
            }
            templatefloors = "";
            return "ok";
        }

        // Removal finds the deck the same way as building does, and a position above the last
        // stored deck is rejected.
        int _top = -int.Parse(designtosave.Split('|')[0]) / 2;//size-deck/2
        int _step = Mathf.RoundToInt(pos1.y + 1000 * deckheighttosave) / deckheighttosave - 1000 + _top;
        string[] _floors = floorstosave.Split('|');
        if (_floors.Length <= _step)
        {
            return "Missing deck for floor";
        }
        // Each group of four values is one floor rectangle: start x, start z, extent along x,
        // extent along z. Empty groups, as produced by an empty deck string, are skipped.
        string[] _dimensions = _floors[_step].Split(',');
        string _newtorn = "";

        for (int i = 0; i < _dimensions.Length; i += 4)
        {
            if (_dimensions[i].Length > 0)
            {
                int _l = int.Parse(_dimensions[i]);
                int _lz = int.Parse(_dimensions[i + 1]);
                int _lx = int.Parse(_dimensions[i + 2]);
                int _lz2 = int.Parse(_dimensions[i + 3]);

                // A rectangle holding the cell is split into up to four rectangles around it:
                // full-depth strips left and right of its column, then the parts of that column
                // below and above the cell. For 0,0,3,3 with the cell at (1,1) this gives 0,0,1,3
                // then 2,0,1,3 then 1,0,1,1 then 1,2,1,1, which cover the other eight cells.
                if (pos1.x >= _l && pos1.x < _l + _lx && pos1.z >= _lz && pos1.z < _lz + _lz2)//if point in here
                {
                    if (pos1.x > _l)
                    {
                        // pos1.x and pos1.z are written here without rounding, so they must
                        // already be whole numbers for int.Parse to read them back on the next
                        // edit.
                        _newtorn += (_newtorn.Length > 0 ? "," : "") + _l + "," + _lz + "," + (pos1.x - _l) + "," + _lz2;
                    }
                    if (pos1.x < _l + _lx - 1)
                    {
                        _newtorn += (_newtorn.Length > 0 ? "," : "") + (pos1.x + 1) + "," + _lz + "," + (_l + _lx - pos1.x - 1) + "," + _lz2;
                    }
                    if (pos1.z > _lz)
                    {
                        _newtorn += (_newtorn.Length > 0 ? "," : "") + pos1.x + "," + _lz + "," + 1 + "," + (pos1.z - _lz);
                    }
                    if (pos1.z < _lz + _lz2 - 1)
                    {
                        _newtorn += (_newtorn.Length > 0 ? "," : "") + pos1.x + "," + (pos1.z + 1) + "," + 1 + "," + (_lz + _lz2 - pos1.z - 1);
                    }
                }
                else
                {
                    _newtorn += (_newtorn.Length > 0 ? "," : "") + _l + "," + _lz + "," + _lx + "," + _lz2;
                }

            }
        }
        // An unchanged deck string means no rectangle held the cell, so the message is returned
        // and the hull is not rebuilt.
        if (_floors[_step] == _newtorn)
        {
            return "CAn't access floor from this angle.";
        }
        _floors[_step] = _newtorn;
        // The edited deck replaces its segment, and the whole floor layout is rebuilt with the
        // current walls.
        string _z = spawnhull(designtosave, wallstosave, string.Join("|", _floors), "", "", thicknesstosave, deckheighttosave);
        if (_z != "ok")
        {
            return _z;
        }
        if (netctrl.cansend)
        {
            Msg_42_UpdateHull _msg = new Msg_42_UpdateHull
            {
                design = designtosave,
                deckheight = deckheighttosave,
                floors = floorstosave,
                thickness = thicknesstosave,
                shipid = shipid,
                walls = wallstosave
            };
            if (netctrl.isserver)
            {
                netctrl.sendtoclients(_msg, true);
            }
            else
            {
                netctrl.sendtoserver(_msg, true);
            }
        }
        templatefloors = "";
        return "ok";
    }
    /// <summary>
    /// rot is taken in degrees and snapped to a quarter turn. pos2 is only used when removing,
    /// where it picks both the wall orientation and the unit to cut.
    /// </summary>
    public string updatewalls(bool buildordestroy, Vector3 pos1, int rot, Vector3 pos2)//rot=0 for x+1 pos, =1 for z+1
    {
        // Snapping turns -90 into 270 / 90 = 3 and 180 into 2. Values 2 and 3 are folded onto 0
        // and 1 by moving pos1 one unit back along z or x, so each wall edge is stored under one
        // of only two orientations.
        rot = Mathf.RoundToInt(((rot + 360) % 360) / 90f) % 4;
        if (rot == 2)
        {
            rot = 0;
            pos1.z -= 1;
        }//to switch sides
        else if (rot == 3)
        {
            rot = 1;
            pos1.x -= 1;
        }
        // Orientation 1 then moves pos1 two units along x. Combined with the step above, an input
        // of 270 ends as orientation 1, one unit further along x than it started.
        if (rot % 2 == 1)
        {
            pos1.x += 2;
        }//to span over 2 grids

        if (buildordestroy)
        {
            int _tmptop = -int.Parse(designtosave.Split('|')[0]) / 2;//size-deck/2

            // The inside test probes one unit toward +x for orientation 0 and one unit toward -x
            // for orientation 1, matching the shifts just applied.
            if (rot == 0)
            {
                if (isposinside(transf.TransformPoint(pos1 + new Vector3(1, 0, 0))) < 1)
                {
                    return "Not inside the ship.";
                }
            }
            else if (rot == 1)
            {
                if (isposinside(transf.TransformPoint(pos1 - new Vector3(1, 0, 0))) < 1)
                {
                    return "Not inside the ship.";
                }
            }

            int deck = Mathf.RoundToInt(pos1.y + 1000 * deckheighttosave) / deckheighttosave - 1000 + _tmptop;
            if (deck < 0)
            {
                return "Can't spawn under hull.";
            }
            if (wallstosave == null)
            {
                wallstosave = "";
            }
            string[] _dcks = wallstosave.Split('|');
            string _maketorn = "";

            // Wall entries are start x, start z, orientation and length, and new walls are one
            // unit long. Decks are located and padded exactly as for floors.
            string _new = Mathf.RoundToInt(pos1.x) + "," + Mathf.RoundToInt(pos1.z) + "," + rot + ",1";

            if (deck == _dcks.Length - 1)
            {
                _maketorn = wallstosave + (wallstosave.EndsWith("|") || wallstosave.Length < 1 ? "" : ",") + _new;
            }
            else if (deck < _dcks.Length - 1)
            {
                _dcks[deck] += (_dcks[deck].Length > 0 ? "," : "") + _new;
                _maketorn = string.Join("|", _dcks);
            }
            else
            {
                for (int i = _dcks.Length; i < deck; i++)
                {
                    wallstosave += "|";
                }
                _maketorn = wallstosave + "|" + _new;
            }

            // Walls are rebuilt together with the current floors.
            string _r = spawnhull(designtosave, _maketorn, floorstosave, "", "", thicknesstosave, deckheighttosave);
            if (_r != "ok")
            {
                return _r;
            }
            if (netctrl.cansend)
            {
                Msg_42_UpdateHull _msg = new Msg_42_UpdateHull
                {
                    design = designtosave,
                    deckheight = deckheighttosave,
                    floors = floorstosave,
                    thickness = thicknesstosave,
                    shipid = shipid,
                    walls = wallstosave
                };
                if (netctrl.isserver)
                {
                    netctrl.sendtoclients(_msg, true);
                }
                else
                {
                    netctrl.sendtoserver(_msg, true);
                }
            }
            templatewalls = "";
            return "ok";
        }

        //if spawned on top-bottom view draw differently
        if (Mathf.Abs(pos1.z - pos2.z) < Mathf.Abs(pos1.x - pos2.x))//for x line, z distance lower
        {
            // For removal the input rot is discarded: orientation is 1 when pos1 and pos2 differ
            // more in x than in z, else 0. The earlier folding only moved pos1 in x and z, so the
            // deck found below is unaffected.
            rot = 1;
        }
        else//for z line, x distance lower
        {
            rot = 0;
        }


        int _top = -int.Parse(designtosave.Split('|')[0]) / 2;//size-deck/2
        int _step = Mathf.RoundToInt(pos1.y + 1000 * deckheighttosave) / deckheighttosave - 1000 + _top;
        string[] _walls = wallstosave.Split('|');
        if (_walls.Length <= _step)
        {
            return "Missing deck for walls";
        }
        // Each group of four is one wall run: start x, start z, orientation, length. Runs of the
        // other orientation are copied as they are.
        string[] _dimensions = _walls[_step].Split(',');
        string _newtorn = "";

        for (int i = 0; i < _dimensions.Length; i += 4)
        {
            if (_dimensions[i].Length > 0)
            {
                int _x1 = int.Parse(_dimensions[i]);
                int _z1 = int.Parse(_dimensions[i + 1]);
                int _x2 = int.Parse(_dimensions[i + 2]);
                int _z2 = int.Parse(_dimensions[i + 3]);

                int _ptx = 0, _ptz = 0;

                if (rot != _x2)
                {
                    _newtorn += (_newtorn.Length > 0 ? "," : "") + _x1 + "," + _z1 + "," + _x2 + "," + _z2;
                }
                else if (rot == 1)
                {
                    // Orientation 1 runs extend along z. pos2 is snapped with a half-unit x shift,
                    // must match the run's x exactly and fall within its z span, and the run is
                    // then split into the parts before and after that unit. Mathf.RoundToInt sends
                    // exact halves to the even integer, which decides the column when pos2 lies on
                    // a half.
                    _ptx = Mathf.RoundToInt(pos2.x + 0.5f);
                    _ptz = Mathf.RoundToInt(pos2.z);
                    if (_ptx == _x1 && _ptz >= _z1 && _ptz < _z1 + _z2)
                    {
                        if (_ptz > _z1)
                        {
                            _newtorn += (_newtorn.Length > 0 ? "," : "") + _x1 + "," + _z1 + "," + _x2 + "," + (_ptz - _z1);
                        }
                        if (_ptz < _z1 + _z2 - 1)
                        {
                            _newtorn += (_newtorn.Length > 0 ? "," : "") + _x1 + "," + (_ptz + 1) + "," + _x2 + "," + (_z1 + _z2 - _ptz - 1);
                        }
                    }
                    else
                    {
                        _newtorn += (_newtorn.Length > 0 ? "," : "") + _x1 + "," + _z1 + "," + _x2 + "," + _z2;
                    }
                }
                else
                {
                    // Orientation 0 runs extend along x, with pos2 shifted one unit down in x and
                    // half a unit down in z. Example: run 2,5,0,4 covers x 2 to 5, and cutting x 3
                    // leaves 2,5,0,1 and 4,5,0,2.
                    _ptx = Mathf.RoundToInt(pos2.x - 1);
                    _ptz = Mathf.RoundToInt(pos2.z - 0.5f);
                    if (_ptz == _z1 && _ptx >= _x1 && _ptx < _x1 + _z2)
                    {
                        if (_ptx > _x1)
                        {
                            _newtorn += (_newtorn.Length > 0 ? "," : "") + _x1 + "," + _z1 + "," + _x2 + "," + (_ptx - _x1);
                        }
                        if (_ptx < _x1 + _z2 - 1)
                        {
                            _newtorn += (_newtorn.Length > 0 ? "," : "") + (_ptx + 1) + "," + _z1 + "," + _x2 + "," + (_x1 + _z2 - _ptx - 1);
                        }
                    }
                    else
                    {
                        _newtorn += (_newtorn.Length > 0 ? "," : "") + _x1 + "," + _z1 + "," + _x2 + "," + _z2;
                    }

                }
            }
        }
        // An unchanged string means no run matched, so nothing is rebuilt.
        if (_walls[_step] == _newtorn)
        {
            return "Can't access wall from this angle.";
        }
        _walls[_step] = _newtorn;
        string _z = spawnhull(designtosave, string.Join("|", _walls), floorstosave, "", "", thicknesstosave, deckheighttosave);
        if (_z != "ok")
        {
            return _z;
        }
        if (netctrl.cansend)
        {
            Msg_42_UpdateHull _msg = new Msg_42_UpdateHull
            {
                design = designtosave,
                deckheight = deckheighttosave,
                floors = floorstosave,
                thickness = thicknesstosave,
                shipid = shipid,
                walls = wallstosave
            };
            if (netctrl.isserver)
            {
                netctrl.sendtoclients(_msg, true);
            }
            else
            {
                netctrl.sendtoserver(_msg, true);
            }
        }
        templatewalls = "";
        return "ok";
    }
    /// <summary>
    /// Adds y to the design's first field, which moves the deck offset used by the deck index
    /// calculations. It also shifts the start x and z of every design, wall and floor piece by x
    /// and z.
    /// </summary>
    public string offsethull(int x, int y, int z)//offset hull
    {
        string[] _tmpsplitter = designtosave.Split('|');
        string _new = (int.Parse(_tmpsplitter[0]) + y).ToString() + "|";

        // Design segments after the first are rewritten quad by quad, moving only the first two
        // values of each quad. Each such segment must hold at least one quad, because an empty one
        // would hand int.Parse an empty string.
        for (int i = 1; i < _tmpsplitter.Length; i++)//designtosave size height pos pos pos
        {
            string[] _smaller = _tmpsplitter[i].Split(',');
            for (int e = 0; e < _smaller.Length; e += 4)
            {
                // A comma follows a quad only while more values remain. With 8 values, e = 0 gives
                // 3 < 7 and a comma, while e = 4 gives 7 < 7, which is false.
                _new += (int.Parse(_smaller[e]) + x).ToString() + "," + (int.Parse(_smaller[e + 1]) + z).ToString() + "," + _smaller[e + 2] + "," + _smaller[e + 3] + (e + 3 < _smaller.Length - 1 ? "," : "");
            }
            if (i < _tmpsplitter.Length - 1)
            {
                _new += "|";
            }
        }
        // The old walls and floors are kept so a failed rebuild can restore them. The new design
        // string is only passed to spawnhull, not written back here.
        string _oldwalls = wallstosave, _oldfloors = floorstosave;
        _tmpsplitter = wallstosave.Split('|');
        wallstosave = "";
        for (int i = 0; i < _tmpsplitter.Length; i++)
        {
            // Segments of two characters or fewer are treated as holding no piece and are written
            // as a bare separator.
            if (_tmpsplitter[i].Length > 2)
            {
                string[] _smaller = _tmpsplitter[i].Split(',');
                for (int e = 0; e < _smaller.Length; e += 4)
                {
                    wallstosave += (int.Parse(_smaller[e]) + x).ToString() + "," + (int.Parse(_smaller[e + 1]) + z).ToString() + "," + _smaller[e + 2] + "," + _smaller[e + 3] + (e + 3 < _smaller.Length - 1 ? "," : "");
                }
                if (i < _tmpsplitter.Length - 1)
                {
                    wallstosave += "|";
                }
            }
            else
            {
                wallstosave += "|";
            }
        }
        _tmpsplitter = floorstosave.Split('|');
        floorstosave = "";
        for (int i = 0; i < _tmpsplitter.Length; i++)
        {
            if (_tmpsplitter[i].Length > 2)
            {
                string[] _smaller = _tmpsplitter[i].Split(',');
                for (int e = 0; e < _smaller.Length; e += 4)
                {
                    floorstosave += (int.Parse(_smaller[e]) + x).ToString() + "," + (int.Parse(_smaller[e + 1]) + z).ToString() + "," + _smaller[e + 2] + "," + _smaller[e + 3] + (e + 3 < _smaller.Length - 1 ? "," : "");
                }
                if (i < _tmpsplitter.Length - 1)
                {
                    floorstosave += "|";
                }
            }
            else
            {
                floorstosave += "|";
            }
        }
        string _r = spawnhull(_new, wallstosave, floorstosave, "", "", thicknesstosave, deckheighttosave);
        if (_r != "ok")
        {
            // Only walls and floors are restored, since they are the fields rewritten in place
            // before the rebuild.
            wallstosave = _oldwalls;
            floorstosave = _oldfloors;
            return _r;
        }
        if (netctrl.cansend)
        {
            Msg_42_UpdateHull _msg = new Msg_42_UpdateHull
            {
                design = designtosave,
                deckheight = deckheighttosave,
                floors = floorstosave,
                thickness = thicknesstosave,
                shipid = shipid,
                walls = wallstosave
            };
            if (netctrl.isserver)
            {
                netctrl.sendtoclients(_msg, true);
            }
            else
            {
                netctrl.sendtoserver(_msg, true);
            }
        }
        // Unlike the wall and floor edits, a move also recombines meshes, refreshes target stats
        // and cockpit displays, and clears all three templates.
        combinemeshes(true, false);
        gamectrl.updatetargetstats(false, shipid);
        cockpitupdate("upddispstatinit");
        cockpitupdate("upddispstatpow");
        cockpitupdate("upddispstatstats");
        templatewalls = "";
        templatefloors = "";
        templatedesign = "";

        return "ok";
    }


    /// <summary>
    /// Logs a byte grid row by row from index lz - 1 down to 0, so row 0 prints at the bottom. Each
    /// row lists lx values separated by spaces, and suffix follows the final line break.
    /// </summary>
    private void printarray(byte[,] arr, int lz, int lx, string suffix)
    {
        string _printarray = "";
        for (int i = lz - 1; i >= 0; i--)
        {
            for (int o = 0; o < lx; o++)
            {
                _printarray += arr[i, o] + " ";
            }
            _printarray += "\n";
        }
        Debug.Log(_printarray + suffix);
    }

    /// <summary>
    /// Applies a hull layout received over the network and sends nothing back. A failed rebuild is
    /// reported in chat and skips every refresh below; on success the refresh matches offsethull's
    /// except the power display, and targeting is set to "ship".
    /// </summary>
    public void netspawnhull(string design, string walls, string floors, float _hullthickness, int _deckheight)
    {

        string _z = spawnhull(design, walls, floors, "", "", _hullthickness, _deckheight);
        if (_z != "ok")
        {
            plctrl.printinchat(_z);
            return;
        }
        combinemeshes(true, false);
        gamectrl.updatetargetstats(false, shipid);
        cockpitupdate("upddispstatinit");
        cockpitupdate("upddispstatstats");
        canvctrl.targettingset("ship");

        templatewalls = "";
        templatefloors = "";
        templatedesign = "";
    }
}
