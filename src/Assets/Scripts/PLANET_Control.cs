/*
 * Builds one procedurally shaped planet and answers spatial queries about it. create seeds Unity's
 * random generator from the planet seed and adds optional ring, atmosphere, water and lava shells.
 * It then precomputes squared shell radii, allocates vertex and index scratch buffers sized to the
 * mesh resolution, and spawns six PlanetChunk roots, one per cube face, which build terrain meshes
 * into those shared buffers. checklod, changeresolution and changequalitydist forward to the
 * roots. getheight is the terrain sampler that checkinradious, getaltitudeofpoint and the
 * spawn-point methods all measure the surface through.
 */
using System.Collections.Generic;
using UnityEngine;

public class PLANET_Control : MonoBehaviour
{
    [UnityEngine.HideInInspector]
    public Transform atmotransf;
    [UnityEngine.HideInInspector]
    public Transform watertransf;
    [UnityEngine.HideInInspector]
    public Transform transf;

    [UnityEngine.HideInInspector]
    public int visiblemeshes = 0;

    [UnityEngine.HideInInspector]
    public Vector3[] g_verts;

    [UnityEngine.HideInInspector]
    public Vector3[] g_normals;

    [UnityEngine.HideInInspector]
    public int[] g_tris;

    [UnityEngine.HideInInspector]
    public Color32[] g_colors;

    [UnityEngine.HideInInspector]
    public Vector2[] g_uvs;

    public bool hasoxygen;

    public Data_Planet settings;
    /// <summary>
    /// One root chunk per cube face, indexed by face number 0 to 5; each root also receives this
    /// array as its sibling set.
    /// </summary>
    PlanetChunk[] roots = new PlanetChunk[6];

    /// <summary>
    /// Random shift added to every unit direction before noise sampling, so planets sharing one
    /// height formula still get different terrain; fixed once in create from the seeded generator.
    /// </summary>
    Vector3 rndoffset;

    [UnityEngine.HideInInspector]
    public float planetdiameter;

    [UnityEngine.HideInInspector]
    public int planetindex;

    /// <summary>
    /// Resolution passed to create, reused by the regen context-menu action to rebuild every chunk
    /// at that same resolution.
    /// </summary>
    int cachedresolution;

    /// <summary>
    /// Inspector field that only carries the "regen" context-menu entry; its value is not read.
    /// </summary>
    [UnityEngine.ContextMenuItem("regen", "regenmesh")]
    [SerializeField]
    float
    regen;
    private void regenmesh()
    {
        changeresolution(cachedresolution);
    }

    public void create(Vec3 planetpos, int resolution, float distquality, Data_Planet _settings, DATA_Control datactrl, int planetseed, int _planetindex)
    {
        this.transform.position = planetpos.getVector3();

        settings = _settings;
        planetindex = _planetindex;

        // Reseeding Unity's global generator makes rndoffset repeatable for the same seed; it also
        // resets the shared generator state that later Random calls read.
        UnityEngine.Random.InitState(planetseed);
        rndoffset = new Vector3(UnityEngine.Random.Range(0.2f, 3f), UnityEngine.Random.Range(3f, 6.6f), UnityEngine.Random.Range(6.8f, 10f));
        hasoxygen = settings.hasoxygen;
        int planetlayer = LayerMask.NameToLayer("Planet");
        gameObject.layer = planetlayer;
        planetdiameter = settings.generateddiameter;
        transf = transform;
        cachedresolution = resolution;

        if (settings.hasrings)
        {
            GameObject planetrings = new GameObject("Rings");
            planetrings.layer = planetlayer;
            planetrings.transform.parent = transform;
            planetrings.transform.localScale = new Vector3(1, 1, 1) * (planetdiameter * 0.25f);
            planetrings.transform.localPosition = new Vector3();
            // Rotated 90 degrees about X so the flat sprite lies in the planet's local XZ plane.
            planetrings.transform.localEulerAngles = new Vector3(90, 0, 0);
            SpriteRenderer spr = planetrings.AddComponent<SpriteRenderer>();
            spr.receiveShadows = false;
            spr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            spr.sprite = datactrl.imagedata["a_planetrings"].sprite;
            spr.color = new Color(0.8f, 0.8f, 0.8f);
        }
        if (settings.hasoxygen == true)
        {
            GameObject atmo = new GameObject("Atmosphere");
            atmo.layer = planetlayer;
            atmotransf = atmo.transform;
            atmo.transform.parent = transform;
            atmo.transform.localPosition = new Vector3();
            atmo.AddComponent<MeshFilter>().sharedMesh = datactrl.meshdata["sphere"];
            MeshRenderer r = atmo.AddComponent<MeshRenderer>();
            r.sharedMaterial = datactrl.materialdata[settings.atmomaterial];
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            // The scale adds atmoheight on each side of the diameter.
            atmo.transform.localScale = new Vector3(1, 1, 1) * (planetdiameter + settings.atmoheight * 2);
        }
        // This squared radius is computed even when the planet has no atmosphere shell, so
        // checkinradious still reports atmosphere zones out to radius plus atmoheight; e.g.
        // diameter 1000, atmoheight 100 gives (500 + 100)^2 = 360000.
        g_atmoheight2 = planetdiameter * 0.5f + settings.atmoheight;
        g_atmoheight2 *= g_atmoheight2;
        if (settings.haswater == true)
        {
            GameObject water = new GameObject("Water");
            water.layer = planetlayer;
            water.transform.parent = transform;
            watertransf = water.transform;
            water.transform.localPosition = new Vector3();
            water.AddComponent<MeshFilter>().sharedMesh = datactrl.meshdata["sphere"];
            MeshRenderer r = water.AddComponent<MeshRenderer>();
            r.sharedMaterial = datactrl.materialdata[settings.watermaterial];
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            water.transform.localScale = new Vector3(1, 1, 1) * (planetdiameter + settings.waterheight * 2);
            // The query radii for water and lava sit 28 and 29 units below the drawn shell radius.
            // When a shell is absent its squared radius keeps the field initializer value of 1, so
            // that check only passes within one unit of the centre.
            g_waterheight2 = planetdiameter * 0.5f + settings.waterheight - 28;
            g_waterheight2 *= g_waterheight2;
        }

        if (settings.haslava == true)
        {
            GameObject lava = new GameObject("Lava");
            lava.layer = planetlayer;
            lava.transform.parent = transform;
            lava.transform.localPosition = new Vector3();
            lava.AddComponent<MeshFilter>().sharedMesh = datactrl.meshdata["sphere"];
            MeshRenderer r = lava.AddComponent<MeshRenderer>();
            r.sharedMaterial = datactrl.materialdata[settings.lavamaterial];
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            lava.transform.localScale = new Vector3(1, 1, 1) * (planetdiameter + settings.lavaheight * 2);
            g_lavaheight2 = planetdiameter * 0.5f + settings.lavaheight - 29;
            g_lavaheight2 *= g_lavaheight2;
        }
        // The query range is the largest shell radius or sqrt(0.75) times the diameter, whichever
        // is bigger, kept squared; e.g. diameter 1000 with no larger shell gives 750000, a range
        // of about 866 units.
        g_gravityheight2 = Mathf.Max(g_lavaheight2, g_waterheight2, g_atmoheight2, planetdiameter * planetdiameter * 0.75f);
        this.name = "PLANET-" + planetindex.ToString();
        // Scratch buffers for a (resolution+1) squared vertex grid with two triangles per cell;
        // resolution 32 gives 1089 vertices and 6144 indices. Every chunk that builds a
        // full-resolution mesh writes into these same arrays, so their sizes must match the
        // resolution the chunks use.
        g_verts = new Vector3[(resolution + 1) * (resolution + 1)];
        g_normals = new Vector3[g_verts.Length];
        g_tris = new int[6 * resolution * resolution];
        g_colors = new Color32[g_verts.Length];
        g_uvs = new Vector2[g_verts.Length];

        // One friction material shared by every leaf collider: no bounce, full friction, and the
        // Maximum combine mode keeps contact friction at least this high.
        PhysicsMaterial frictionmaterial = new PhysicsMaterial();
        frictionmaterial.bounciness = 0;
        frictionmaterial.dynamicFriction = 1;
        frictionmaterial.staticFriction = 1;
        frictionmaterial.frictionCombine = PhysicsMaterialCombine.Maximum;

        for (int i = 0; i < 6; i++)
        {
            GameObject go = new GameObject();
            go.transform.parent = transform;
            roots[i] = go.AddComponent<PlanetChunk>();

            // Each root covers a whole face: subdivision 0, centre (0,0) in face coordinates,
            // normalized size 1, and itself as parent chunk.
            roots[i].init(0, new Vector2(), 1, resolution, distquality, i, roots[i], i, roots, settings, datactrl.materialdata[settings.material], rndoffset, this, frictionmaterial, planetdiameter);
        }
    }

    /// <summary>
    /// pos holds viewer positions, count the number in use; each root decides visibility, splitting
    /// and merging in its own quadtree.
    /// </summary>
    public void checklod(Vector3[] pos, int count)
    {
        for (int i = 0; i < roots.Length; i++)
        {
            roots[i].checklod(pos, count);
        }
    }

    public void spinatmo()
    {
        if (atmotransf != null)
        {
            // Rotates by Time.deltaTime degrees per call, one degree per second when called every
            // frame.
            atmotransf.Rotate(0, Time.deltaTime, 0);
        }
        if (watertransf != null)
        {
            watertransf.Rotate(0, Time.deltaTime, 0);
        }
    }

    public void changeresolution(int resolution)
    {
        // Buffers are reallocated before the roots regenerate, because the chunks fill them to the
        // new resolution's sizes.
        g_verts = new Vector3[(resolution + 1) * (resolution + 1)];
        g_normals = new Vector3[g_verts.Length];

        g_tris = new int[6 * resolution * resolution];
        g_colors = new Color32[g_verts.Length];
        g_uvs = new Vector2[g_verts.Length];
        for (int i = 0; i < roots.Length; i++)
        {
            roots[i].changeresolution(resolution);
        }
    }

    public void changequalitydist(float distcheck)
    {
        for (int i = 0; i < roots.Length; i++)
        {
            roots[i].changequalitydist(distcheck);
        }
    }

    [SerializeField]private float g_atmoheight2 = 1;
    [SerializeField]private float g_lavaheight2 = 1;
    [SerializeField]private float g_waterheight2 = 1;

    public float g_gravityheight2 = 1;

    /// <summary>
    /// Classifies pos by squared distance from the planet centre, checked innermost first: -1
    /// outside the query range, 0 at or below 5 units under the terrain, 1 in lava, 2 in water, 3
    /// or 4 in atmosphere with or without oxygen, 5 in range above all shells. Example: radius 500,
    /// terrain height 20 there, distance 510 gives 260100 &lt; 515^2 = 265225, so 0.
    /// </summary>
    public int checkinradious(Vector3 pos)
    {
        float relativeposlength2 = Vector3.SqrMagnitude(pos - transf.position);
        if (relativeposlength2 > g_gravityheight2)
        {
            return -1;
        }
        // Terrain height is sampled along pos's direction in planet-local space, so the planet's
        // rotation is taken into account.
        float relativehillheight = getheight(transf.InverseTransformPoint(pos).normalized);
        float minplanetheight = (planetdiameter * 0.5f + relativehillheight - 5);
        if (relativeposlength2 < (minplanetheight) * (minplanetheight))
        {
            return 0;
        }
        if (relativeposlength2 < g_lavaheight2)
        {
            return 1;
        }
        if (relativeposlength2 < g_waterheight2)
        {
            return 2;
        }
        if(relativeposlength2 < g_atmoheight2)
        {
            if (hasoxygen == false)
            {
                return 4;
            }
            else
            {
                return 3;
            }
        }
        return 5;
    }

    /// <summary>
    /// Returns (height above terrain, distance left to the edge of the query range, distance from
    /// the centre), or the zero vector outside that range. Example: radius 500, terrain 20, range
    /// 866, point 600 from centre gives (80, 266, 600).
    /// </summary>
    public Vector3 getaltitudeofpoint(Vector3 pos)
    {
        float relativeposlength2 = Vector3.SqrMagnitude(pos - transf.position);
        if (relativeposlength2 > g_gravityheight2)
        {
            return new Vector3();
        }
        float planetheight = (planetdiameter * 0.5f);
        Vector3 tfpos = transf.InverseTransformPoint(pos);
        float relativHillheight = planetheight + getheight(tfpos.normalized);
        float floatrelativeposlength = Mathf.Sqrt(relativeposlength2);
        return new Vector3(floatrelativeposlength - relativHillheight, Mathf.Sqrt(g_gravityheight2)-floatrelativeposlength,floatrelativeposlength);
    }

    public void deleteplanet()
    {
        Destroy(gameObject);
    }


    public List<Vector3> getspawnpoints(int basecount)
    {
        return getspawnpoints(basecount, 4);
    }

    /// <summary>
    /// Tries up to 2000 random directions and keeps those whose terrain height lies strictly
    /// between minbaseheight1 and maxbaseheight1, placing each point height units above the
    /// terrain. It stops after basecount hits and may return fewer; a basecount of zero or less
    /// still yields one point, since the count is checked after adding.
    /// </summary>
    public List<Vector3> getspawnpoints(int basecount, float height)
    {
        Vector3 basepos = this.transform.position;
        List<Vector3> res = new List<Vector3>();
        for (int i = 0; i < 2000; i++)
        {
            Vector3 normal = UnityEngine.Random.onUnitSphere;
            float heightret = getheight(normal);
            if (heightret > settings.minbaseheight1 && heightret < settings.maxbaseheight1)
            {
                basecount--;
                res.Add(basepos + normal * (planetdiameter * 0.5f + height + heightret));
                if (basecount < 1)
                {
                    break;
                }
            }
        }
        return res;
    }

    /// <summary>
    /// pos should be a unit direction in planet-local space; it is shifted by rndoffset and scaled
    /// by generateddiameter/32000 so noise features grow with planet size, and the result is
    /// multiplied by terrainheight. PlanetChunk.generatemesh samples the same way, so heights match
    /// the drawn vertices.
    /// </summary>
    public float getheight(Vector3 pos)
    {
        Vector3 currentpos = (pos + rndoffset) * (float)settings.generateddiameter / 32000f;
        float heightreturn = (settings._formula.execute(currentpos.x, currentpos.y, currentpos.z) * settings.terrainheight);
        return heightreturn;
    }

    /// <summary>
    /// Makes 30 attempts at a point 7000 units from pos in a random direction, projects it onto the
    /// surface along its planet-local direction, and keeps it if its height is in the base range
    /// and it lies between 4500 and 7000 units from pos; the list may be empty.
    /// </summary>
    public List<Vector3> getbasespawnpointaroundplayer(Vector3 pos)
    {
        Vector3 basepos = this.transform.position;
        List<Vector3> res = new List<Vector3>();
        for (int j = 0; j < 30; j++)
        {


            Vector3 normal = transf.InverseTransformPoint(pos + UnityEngine.Random.onUnitSphere * 7000f).normalized;
            float getheight = this.getheight(normal);
            if (getheight > settings.minbaseheight1 && getheight < settings.maxbaseheight1)
            {
                Vector3 pos2 = basepos + normal * (planetdiameter * 0.5f + 4 + getheight);

                float distance = (pos - pos2).sqrMagnitude;
                if (distance > (4500f * 4500f) && distance < (7000f * 7000f))
                {
                    res.Add(basepos + normal * (planetdiameter * 0.5f + 4 + getheight));
                }
            }
        }
        return res;
    }
    /// <summary>
    /// Returns the point 5 units above the terrain along globalpos's direction from the planet
    /// centre.
    /// </summary>
    public Vector3 repositoinafterfalling(Vector3 globalpos)
    {
        Vector3 pos = transf.InverseTransformPoint(globalpos).normalized;
        float height = getheight(pos);
        height += 5;
        return this.transform.position + pos * (planetdiameter * 0.5f + height);
    }
}
