using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class GAME_Control : MonoBehaviour
{
    //////////////
    /// ITEMS DROPPED INSIDE SHIPS
    ///

    //ship an item dropped by a player belongs to, -1 for space
    public int getitemdockedid(int dockedidship, int dockedidvehicle)
    {
        if (dockedidship > -1 && ships.ContainsKey(dockedidship))
        {
            return dockedidship;
        }
        if (dockedidvehicle > -1 && vehicles.ContainsKey(dockedidvehicle) && ships.ContainsKey(vehicles[dockedidvehicle].dockedid))
        {
            return vehicles[dockedidvehicle].dockedid;
        }
        return -1;
    }

    //position for spawnitem: local to the ship's item list, or the world position in space
    public Vec3 getitemlocalpos(int dockedid, Vec3 globalpos)
    {
        if (dockedid > -1 && ships.ContainsKey(dockedid))
        {
            return new Vec3(ships[dockedid].itemlist.InverseTransformPoint(globalpos.getVector3()));
        }
        return globalpos;
    }

    //////////////
    /// ASTEROID EDITING
    ///

    //sets the hp map from full or empty plus the changes (i,j,k,hp quadruples), then redraws
    public void editasteroid(int id, bool initwithfullhp, int[] changes)
    {
        if (!asteroids.ContainsKey(id))
        {
            Debug.LogWarning("Unable to edit asteroid " + id);
            return;
        }
        Active_Asteroid a = asteroids[id];
        byte[,,] hp = a.hp;
        byte[,,] maxhp = a.maxhp;
        int l0 = hp.GetLength(0);
        int l1 = hp.GetLength(1);
        int l2 = hp.GetLength(2);
        if (maxhp[l0 / 2, l1 / 2, l2 / 2] == 0)
        {
            //first edit, straight after spawnasteroid seeded Random for this asteroid
            _generateasteroid(a);
        }
        for (int i = 0; i < l0; i++)
        {
            for (int j = 0; j < l1; j++)
            {
                for (int k = 0; k < l2; k++)
                {
                    hp[i, j, k] = initwithfullhp ? maxhp[i, j, k] : (byte)0;
                }
            }
        }
        if (changes != null)
        {
            for (int n = 0; n + 3 < changes.Length; n += 4)
            {
                int i = changes[n];
                int j = changes[n + 1];
                int k = changes[n + 2];
                if (i < 1 || j < 1 || k < 1 || i > l0 - 2 || j > l1 - 2 || k > l2 - 2)
                {
                    continue;//outer wall stays empty
                }
                hp[i, j, k] = (byte)Mathf.Clamp(changes[n + 3], 0, 255);
            }
        }
        a.preferinitwithfull = initwithfullhp;
        a.changes.Clear();
        if (changes != null)
        {
            a.changes.AddRange(changes);
        }
        updateasteroidhull(a);
    }

    //shape and ores of a new asteroid: a noisy ellipsoid, ore veins as the sector's difficulty allows
    private void _generateasteroid(Active_Asteroid a)
    {
        byte[,,] maxhp = a.maxhp;
        byte[,,] ores = a.ores;
        int s0 = maxhp.GetLength(0) - 2;
        int s1 = maxhp.GetLength(1) - 2;
        int s2 = maxhp.GetLength(2) - 2;

        //difficulty as the galaxy map prints it, ores need mindist <= difficulty
        int difficulty = Mathf.RoundToInt(100f - galaxymap.sectors[univ.currentsector].dist * 100f);
        List<OreType> available = new List<OreType>();
        int mainsum = 0;
        foreach (OreType ore in oretypes)
        {
            if (ore.index > 0 && ore.mindist <= difficulty)
            {
                available.Add(ore);
                mainsum += ore.chancemainore;
            }
        }
        OreType mainore = available[0];
        int pick = Random.Range(0, mainsum);
        foreach (OreType ore in available)
        {
            if (pick < ore.chancemainore)
            {
                mainore = ore;
                break;
            }
            pick -= ore.chancemainore;
        }

        float ox = Random.Range(0f, 100f);
        float oy = Random.Range(0f, 100f);
        float oz = Random.Range(0f, 100f);
        for (int i = 1; i <= s0; i++)
        {
            for (int j = 1; j <= s1; j++)
            {
                for (int k = 1; k <= s2; k++)
                {
                    float dx = (i - (s0 + 1) * 0.5f) / (s0 * 0.5f);
                    float dy = (j - (s1 + 1) * 0.5f) / (s1 * 0.5f);
                    float dz = (k - (s2 + 1) * 0.5f) / (s2 * 0.5f);
                    float noise = (Mathf.PerlinNoise(ox + i * 0.3f, oy + j * 0.3f) + Mathf.PerlinNoise(oy + j * 0.3f, oz + k * 0.3f) + Mathf.PerlinNoise(oz + k * 0.3f, ox + i * 0.3f)) / 3f;
                    if (dx * dx + dy * dy + dz * dz > 0.45f + 0.55f * noise)
                    {
                        continue;//outside, the centre is always inside
                    }
                    OreType ore = oretypes[0];
                    int roll = Random.Range(0, 100);
                    if (roll < mainore.chance / 4)
                    {
                        ore = mainore;
                    }
                    else if (roll < 25)
                    {
                        OreType other = available[Random.Range(0, available.Count)];
                        if (Random.Range(0, 100) < other.chance)
                        {
                            ore = other;
                        }
                    }
                    ores[i, j, k] = (byte)ore.index;
                    maxhp[i, j, k] = (byte)ore.hp;
                }
            }
        }
    }

    //damage to the cell at local grid position x,y,z (local position / asteroidchunksize); a mined ore drops its item
    public void asteroidtakedmg(int id, int dmg, int x, int y, int z)
    {
        if (dmg <= 0 || !asteroids.ContainsKey(id))
        {
            return;
        }
        Active_Asteroid a = asteroids[id];
        byte[,,] hp = a.hp;
        int max0 = hp.GetLength(0) - 2;
        int max1 = hp.GetLength(1) - 2;
        int max2 = hp.GetLength(2) - 2;
        //grid position to cell index, as updateasteroidhull places the cells
        int i = x + 1 + max0 / 2;
        int j = y + 1 + max1 / 2;
        int k = z + 1 + max2 / 2;
        if (i < 1 || j < 1 || k < 1 || i > max0 || j > max1 || k > max2 || hp[i, j, k] == 0)
        {
            //hit in the cut part of a slanted cell: take a solid neighbour
            bool found = false;
            for (int n = 0; n < 27 && !found; n++)
            {
                int ni = i + n % 3 - 1;
                int nj = j + n / 3 % 3 - 1;
                int nk = k + n / 9 - 1;
                if (ni >= 1 && nj >= 1 && nk >= 1 && ni <= max0 && nj <= max1 && nk <= max2 && hp[ni, nj, nk] > 0)
                {
                    i = ni;
                    j = nj;
                    k = nk;
                    found = true;
                }
            }
            if (!found)
            {
                return;
            }
        }
        if (hp[i, j, k] > dmg)
        {
            hp[i, j, k] = (byte)(hp[i, j, k] - dmg);
        }
        else
        {
            hp[i, j, k] = 0;
            byte ore = a.ores[i, j, k];
            if (netctrl.isserver && ore > 0)
            {
                OreType t = oretypes[ore];
                Vec3 pos = new Vec3(a.transf.TransformPoint(new Vector3(i - 1 - max0 / 2, j - 1 - max1 / 2, k - 1 - max2 / 2) * asteroidchunksize));
                spawnitem(-1, new Item() { type = datactrl.itemdata[t.item].index, size = Random.Range(t.min, t.max + 1) }, pos, true, -1, true);
                checkmission("asteroid", 0, 1, "", pos);
            }
        }
        updateasteroidhull(a);
    }

    public void asteroidtakedmg_globalpos(int id, int dmg, Vector3 globalpos)
    {
        if (!asteroids.ContainsKey(id))
        {
            return;
        }
        Vector3 localpos = asteroids[id].transf.InverseTransformPoint(globalpos);
        asteroidtakedmg(id, dmg, Mathf.RoundToInt(localpos.x / asteroidchunksize), Mathf.RoundToInt(localpos.y / asteroidchunksize), Mathf.RoundToInt(localpos.z / asteroidchunksize));
    }

    public void destroyasteroid(int id, bool request)
    {
        if (!asteroids.ContainsKey(id))
        {
            return;
        }
        if (request && netctrl.cansend)
        {
            netctrl.sendtorest(new Msg_31_ChangeAsteroid { id = id, operation = "destroy" });
        }
        foreach (SHIP_Control s in ships.Values)
        {
            if (s.targettype == 18 && s.targetid == id)
            {
                s.networkcommand("settargetasteroid", -1, null, false);
            }
        }
        Destroy(asteroids[id].obj);
        asteroids.Remove(id);
        canvctrl.targettingset("other");
    }

    //////////////
    /// ASTEROID MESH (updateasteroidhull): cell i,j,k built from unit-cube corners (Corner.*)
    ///

    //one cube face n (__faceverts order), hidden ones skipped when checkvisible
    private void _addface(bool checkvisible, int n, byte oretype, int i, int j, int k, int sortsize, float dhp, ref int tmpi, Vector3 midpos, Color matcol, List<int> tmps, List<Vector3> tmpv, List<Vector2> tmpu, List<Vector2> tmpu2, List<Color> tmpc, byte[,,] arr)
    {
        if (checkvisible && !_checkfaceshouldbevisible(arr, i, j, k, n))
        {
            return;
        }
        for (int m = 0; m < __facetrisorder.Length; m++)
        {
            tmps.Add(tmpi + __facetrisorder[m]);
        }
        for (int m = 0; m < 4; m++)
        {
            _addasteroidvert(__faceverts[n][m] + new Vector3(0.5f, 0.5f, 0.5f), __faceuvroder[m], n, oretype, i, j, k, dhp, midpos, matcol, tmpv, tmpu, tmpu2, tmpc);
        }
        tmpi += 4;
    }

    //cell open on three sides: the tetrahedron at the solid corner apex, slope a,b,c (outward winding)
    private void _addcorner(int face, Vector3 a, Vector3 b, Vector3 c, Vector3 apex, byte oretype, int i, int j, int k, int sortsize, float dhp, ref int tmpi, Vector3 midpos, Color matcol, List<int> tmps, List<Vector3> tmpv, List<Vector2> tmpu, List<Vector2> tmpu2, List<Color> tmpc, byte[,,] arr)
    {
        _addasteroidtri(a, b, c, face, oretype, i, j, k, dhp, ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc);
        _addasteroidcap(apex, a, b, oretype, i, j, k, dhp, ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
        _addasteroidcap(apex, b, c, oretype, i, j, k, dhp, ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
        _addasteroidcap(apex, c, a, oretype, i, j, k, dhp, ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
    }

    //cell open on two sides: the wedge under slope a,b,c,d (outward winding), e below a-b, f below c-d
    private void _addslant(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 e, Vector3 f, byte oretype, int i, int j, int k, int sortsize, float dhp, ref int tmpi, Vector3 midpos, Color matcol, List<int> tmps, List<Vector3> tmpv, List<Vector2> tmpu, List<Vector2> tmpu2, List<Color> tmpc, byte[,,] arr)
    {
        int face = _asteroidface(Vector3.Cross(b - a, c - a));
        _addasteroidtri(a, b, c, face, oretype, i, j, k, dhp, ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc);
        _addasteroidtri(a, c, d, face, oretype, i, j, k, dhp, ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc);
        //triangular ends
        _addasteroidcap(a, b, e, oretype, i, j, k, dhp, ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
        _addasteroidcap(c, d, f, oretype, i, j, k, dhp, ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
        //sides toward the solid neighbours
        _addasteroidcap(b, c, f, oretype, i, j, k, dhp, ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
        _addasteroidcap(b, f, e, oretype, i, j, k, dhp, ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
        _addasteroidcap(a, e, f, oretype, i, j, k, dhp, ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
        _addasteroidcap(a, f, d, oretype, i, j, k, dhp, ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc, arr);
    }

    //triangle lying on a cube face: turned outward, skipped when that face is hidden
    private void _addasteroidcap(Vector3 a, Vector3 b, Vector3 c, byte oretype, int i, int j, int k, float dhp, ref int tmpi, Vector3 midpos, Color matcol, List<int> tmps, List<Vector3> tmpv, List<Vector2> tmpu, List<Vector2> tmpu2, List<Color> tmpc, byte[,,] arr)
    {
        Vector3 n = Vector3.Cross(b - a, c - a);
        if (Vector3.Dot(n, a + b + c - new Vector3(1.5f, 1.5f, 1.5f)) < 0)
        {
            Vector3 t = b;
            b = c;
            c = t;
            n = -n;
        }
        if (!_checkfaceshouldbevisible(arr, i, j, k, new Vector3Int(Mathf.RoundToInt(n.x), Mathf.RoundToInt(n.y), Mathf.RoundToInt(n.z))))
        {
            return;
        }
        _addasteroidtri(a, b, c, _asteroidface(n), oretype, i, j, k, dhp, ref tmpi, midpos, matcol, tmps, tmpv, tmpu, tmpu2, tmpc);
    }

    private void _addasteroidtri(Vector3 a, Vector3 b, Vector3 c, int face, byte oretype, int i, int j, int k, float dhp, ref int tmpi, Vector3 midpos, Color matcol, List<int> tmps, List<Vector3> tmpv, List<Vector2> tmpu, List<Vector2> tmpu2, List<Color> tmpc)
    {
        tmps.Add(tmpi);
        tmps.Add(tmpi + 1);
        tmps.Add(tmpi + 2);
        _addasteroidvert(a, _asteroidproj(a, face), face, oretype, i, j, k, dhp, midpos, matcol, tmpv, tmpu, tmpu2, tmpc);
        _addasteroidvert(b, _asteroidproj(b, face), face, oretype, i, j, k, dhp, midpos, matcol, tmpv, tmpu, tmpu2, tmpc);
        _addasteroidvert(c, _asteroidproj(c, face), face, oretype, i, j, k, dhp, midpos, matcol, tmpv, tmpu, tmpu2, tmpc);
        tmpi += 3;
    }

    //uv: the whole asteroid over the texture as on the LOD cube (dhp = 1/sortsize), uv2: the ore's quadrant of the material
    private void _addasteroidvert(Vector3 corner, Vector2 faceuv, int face, byte oretype, int i, int j, int k, float dhp, Vector3 midpos, Color matcol, List<Vector3> tmpv, List<Vector2> tmpu, List<Vector2> tmpu2, List<Color> tmpc)
    {
        tmpv.Add(midpos + (corner - new Vector3(0.5f, 0.5f, 0.5f)) * asteroidchunksize);
        tmpu.Add(_asteroidproj(new Vector3(i - 1, j - 1, k - 1) + corner, face) * dhp);
        tmpu2.Add(oretypes[oretype].uv2offset + faceuv * 0.5f);
        tmpc.Add(matcol);
    }

    //planar projection on the plane of face n (__faceverts order)
    private static Vector2 _asteroidproj(Vector3 p, int face)
    {
        if (face == 1 || face == 3)
        {
            return new Vector2(p.z, p.y);
        }
        if (face > 3)
        {
            return new Vector2(p.x, p.z);
        }
        return new Vector2(p.x, p.y);
    }

    //face index (__faceverts order) of the axis a normal mostly points along
    private static int _asteroidface(Vector3 n)
    {
        float ax = Mathf.Abs(n.x);
        float ay = Mathf.Abs(n.y);
        float az = Mathf.Abs(n.z);
        if (ax >= ay && ax >= az)
        {
            return n.x > 0 ? 1 : 3;
        }
        if (ay >= az)
        {
            return n.y > 0 ? 4 : 5;
        }
        return n.z > 0 ? 0 : 2;
    }
}
