/*
 * One node of a per-face quadtree of terrain patches on a cube-mapped sphere. A node covers a
 * square of face coordinates given by center and chunksizenorm. init sets its LOD thresholds and
 * builds its mesh. checklod, forwarded from PLANET_Control, hides back-facing nodes, splits a node
 * into four half-size children when a viewer nears its centre, and destroys them when none is
 * near. generatemesh projects a grid of face points onto the sphere, displaces them by the
 * planet's height formula, colours them by height band and, unless the patch is flat, writes them
 * into the controller's shared scratch arrays. Only leaf nodes, the smallest allowed for the
 * diameter and resolution, get colliders.
 */
using UnityEngine;

public class PlanetChunk : MonoBehaviour
{
    /// <summary>
    /// The four children while divided, in childpos order; the same array is handed to each child
    /// as its siblings.
    /// </summary>
    PlanetChunk[] childs = new PlanetChunk[4];
    private Data_Planet settings;
    private Transform scanpos;
    private Transform transf;
    private Transform controllertransf;

    private int subdivision;
    private MeshRenderer meshrenderer;
    private MeshFilter meshfilter;
    private bool divided = false;
    private Material mat;

    private int resolution = 32;
    private Vector2 center;
    private bool isleaf;
    private Vector3 rndoffset;
    private int face;
    /// <summary>
    /// Quadrant centre offsets as fractions of the parent size; a root of size 1 at (0,0) gets
    /// children centred at (±0.25, ±0.25) with size 0.5.
    /// </summary>
    static Vector2[] childpos = new Vector2[] { new Vector2(-0.25f, 0.25f), new Vector2(0.25f, 0.25f), new Vector2(-0.25f, -0.25f), new Vector2(0.25f, -0.25f) };
    /// <summary>
    /// Edge length in face coordinates, where a whole face is 1; halved at each subdivision.
    /// </summary>
    private float chunksizenorm = 1;

    private MeshCollider meshcol;



    private PLANET_Control controller;
    private PhysicsMaterial frictionmaterial;
    private float distquality = 1;
    private float maxvisibleangle = 135;

    private float diameter;
    /// <summary>
    /// Squared split distance, compared against squared distances in checklod.
    /// </summary>
    private float distancechecklod = 100;

    private int posinface;

    private PlanetChunk[] siblings;
    private PlanetChunk parentchunk;

    /// <summary>
    /// Edge settings for top, bottom, left and right used by generatemesh: above 0 straightens
    /// every second edge vertex, above 1 also every fourth.
    /// </summary>
    private int tfixtop;
    private int tfixbottom;
    private int tfixleft;
    private int tfixright;
    /// <summary>
    /// Initializes the specified subdivision.
    /// </summary>
    /// <param name="_subdivision">The subdivision.</param>
    /// <param name="_center">The center.</param>
    /// <param name="_chunksizenorm">The chunksizenorm.</param>
    /// <param name="_resolution">The resolution.</param>
    /// <param name="_distquality">The distquality.</param>
    /// <param name="_face">The face.</param>
    /// <param name="_parentchunk">The parentchunk.</param>
    /// <param name="_posinface">The posinface.</param>
    /// <param name="_siblings">The siblings.</param>
    /// <param name="_settings">The settings.</param>
    /// <param name="_mat">The mat.</param>
    /// <param name="_rndoffset">The rndoffset.</param>
    /// <param name="_controller">The controller.</param>
    /// <param name="_frictionmaterial">The frictionmaterial.</param>
    /// <param name="_diameter">The diameter.</param>
    public void init(int _subdivision, Vector2 _center, float _chunksizenorm, int _resolution, float _distquality, int _face, PlanetChunk _parentchunk, int _posinface, PlanetChunk[] _siblings, Data_Planet _settings, Material _mat, Vector3 _rndoffset, PLANET_Control _controller, PhysicsMaterial _frictionmaterial, float _diameter)
    {
        chunksizenorm = _chunksizenorm;
        diameter = _diameter;
        settings = _settings;
        center = _center;
        rndoffset = _rndoffset;
        subdivision = _subdivision;
        controller = _controller;

        // The back-face limit is wider for larger chunks: 135 degrees at the root, 112.5 at
        // subdivision 1, 105 at subdivision 2, approaching 90.
        maxvisibleangle = 90 + 45 / (float)(subdivision + 1);

        resolution = _resolution;
        mat = _mat;

        frictionmaterial = _frictionmaterial;
        // A leaf never splits and carries a collider. Example: diameter 1000, resolution 32 gives
        // a limit of 62; size 1/16 gives 43.75 and is a leaf, size 1/8 gives 87.5 and is not.
        isleaf = ((float)diameter * 0.7f * chunksizenorm) <= (_resolution * 2 - 2);
        parentchunk = _parentchunk;
        controllertransf = _controller.transform;

        face = _face;
        posinface = _posinface;
        distquality = _distquality;
        // 0.49 is 0.7 squared, so this is (0.7 × diameter × size × distquality) squared; a root of
        // a 1000-wide planet at quality 1 gives 490000, a radius of 700 units.
        distancechecklod = (chunksizenorm * chunksizenorm * diameter * diameter * 0.49f) * distquality * distquality;

        transf = this.transform;
        transf.localPosition = new Vector3();
        transf.localRotation = Quaternion.identity;
        gameObject.layer = LayerMask.NameToLayer("Planet");
        this.name = subdivision == 0 ? "Root " + face.ToString() : "Chunk " + posinface.ToString() + " Sub " + subdivision.ToString();

        // scanpos is moved to the centre vertex by generatemesh and is the point measured against
        // viewers when deciding to split.
        scanpos = new GameObject().transform;
        scanpos.parent = transf;
        scanpos.name = "Scanpos";

        meshrenderer = this.gameObject.AddComponent<MeshRenderer>();
        meshrenderer.sharedMaterial = mat;
        meshrenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        meshfilter = this.gameObject.AddComponent<MeshFilter>();
        Mesh mesh = new Mesh();
        meshfilter.sharedMesh = mesh;

        if (isleaf == true)
        {
            meshcol = this.gameObject.AddComponent<MeshCollider>();
            meshcol.sharedMesh = mesh;
            meshcol.sharedMaterial = frictionmaterial;
        }
        // generatemesh needs transf, scanpos, meshfilter and, for leaves, meshcol, so it must run
        // after they are set up.
        generatemesh();
        controller.visiblemeshes += 1;
    }

    public void changeresolution(int _resolution)
    {
        resolution = _resolution;
        bool old = isleaf;

        // Unlike init, this test uses diameter × size without the 0.7 factor; a new leaf gains a
        // collider and a former leaf loses it.
        isleaf = ((float)diameter * chunksizenorm) <= (_resolution * 2 - 2);
        if (isleaf == true && old == false)
        {
            meshcol = this.gameObject.AddComponent<MeshCollider>();
        }
        else if (isleaf == false && old == true)
        {
            Destroy(meshcol);
        }
        // Children regenerate after this chunk, reading the controller buffers that
        // PLANET_Control.changeresolution has already resized.
        generatemesh();
        if (divided == true)
        {
            for (int i = 0; i < childs.Length; i++)
            {
                childs[i].changeresolution(_resolution);
            }
        }
    }
    public void changequalitydist(float _distquality)
    {
        // Same squared distance formula as init, recomputed for the new quality and pushed through
        // the whole subtree.
        distancechecklod = (chunksizenorm * chunksizenorm * diameter * diameter * 0.49f) * _distquality * _distquality;
        distquality = _distquality;

        if (divided == true)
        {
            for (int i = 0; i < childs.Length; i++)
            {
                childs[i].changequalitydist(_distquality);
            }
        }
    }


    /// <summary>
    /// Checks the lod.
    /// </summary>
    /// <param name="checkpos">The positions.</param>
    public void checklod(Vector3[] checkpos, int count)
    {
        // Only undivided chunks draw, so only they test visibility. The angle between the first
        // viewer's direction to the chunk and the chunk's direction to the planet centre is small
        // when the chunk faces that viewer and nears 180 degrees on the far side. Only checkpos[0]
        // is used here; splitting below uses all count positions.
        if (divided == false)
        {
            float angle = Vector3.Angle(transf.position - checkpos[0], controllertransf.position - transf.position);
            bool thisvisible = angle < maxvisibleangle;
            if (thisvisible != meshrenderer.enabled)
            {
                meshrenderer.enabled = thisvisible;
                controller.visiblemeshes += thisvisible == true ? 1 : 0;
            }

        }

        // Leaves stop here, so they neither split nor recurse.
        if (isleaf == true)
        {
            return;
        }
        bool shouldbedivided = false;
        for (int i = 0; i < count; i++)
        {
            // The 1.2 factor widens the squared threshold by 20 percent, about 9.5 percent in
            // distance.
            if ((scanpos.position - checkpos[i]).sqrMagnitude < distancechecklod * 1.2f)
            {
                shouldbedivided = true;
                break;
            }
        }
        // merge
        if (divided == true && shouldbedivided == false)
        {
            // Merging re-enables this chunk's own mesh; the children's meshes are freed by their
            // OnDestroy.
            meshrenderer.enabled = true;
            controller.visiblemeshes += 1;
            for (int ia = 0; ia < childs.Length; ia++)
            {
                Destroy(childs[ia].gameObject);
            }
            divided = false;
        }
        // devide
        else if (divided == false && shouldbedivided == true)
        {
            meshrenderer.enabled = false;
            for (int ia = 0; ia < 4; ia++)
            {
                GameObject childobj = new GameObject();
                childobj.transform.parent = transf;
                childs[ia] = childobj.AddComponent<PlanetChunk>();

                // Each child centres at this centre plus the quadrant offset times this size, with
                // half the size; children inherit this chunk's parentchunk and get the childs
                // array as siblings.
                childs[ia].init(subdivision + 1, center + childpos[ia] * chunksizenorm, chunksizenorm * 0.5f, resolution, distquality,
                    face, parentchunk, ia, childs, settings, mat, rndoffset, controller, frictionmaterial, diameter);
            }
            divided = true;
        }
        // Recursion also reaches children created in this same call, so a close viewer can trigger
        // several levels of splitting at once.
        if (divided == true)
        {
            for (int i = 0; i < childs.Length; i++)
            {
                childs[i].checklod(checkpos, count);
            }
        }
    }
    /// <summary>
    /// Generates the mesh.
    /// </summary>
    public void generatemesh()
    {

        // Faces 0 to 5 map to up, down, left, right, forward and back; axisA and axisB are
        // perpendicular to localUp and span the face. For face 0, axisA is (-1,0,0) and axisB is
        // (0,0,-1).
        Vector3 localUp = (face == 0 ? Vector3.up : face == 1 ? Vector3.down : face == 2 ? Vector3.left : face == 3 ? Vector3.right : face == 4 ? Vector3.forward : Vector3.back);
        Vector3 tmpvector;
        Vector3 axisA = new Vector3(-localUp.y, -localUp.z, -localUp.x);
        Vector3 axisB = Vector3.Cross(-localUp, axisA);

        float localdiameter = diameter * 0.5f;

        // Face coordinates run from -0.5 to 0.5 and are doubled so the point spans the cube face
        // from -1 to 1 before being normalised onto the sphere.
        tmpvector = (localUp + center.x * 2f * axisA + center.y * 2f * axisB);
        Vector3 posOnPlanet = tmpvector.normalized * localdiameter * 0.95f;

        // Parenting to the planet for a moment sets the position in planet space at any depth of
        // nesting; Unity keeps the world position when the old parent is restored. Vertices below
        // are stored relative to posOnPlanet.
        Transform parenttmp = transf.parent;
        transf.parent = controllertransf;
        transf.localPosition = posOnPlanet;
        transf.parent = parenttmp;

        // A 5 by 5 probe of raw formula values, before terrainheight, decides flatness: if every
        // sample is within 0.0001 of the first, the chunk uses a 2 by 2 grid in its own small
        // arrays instead of the full resolution.
        bool islod = true;
        int samplebordersize = 4;
        float[] heights = new float[(samplebordersize + 1) * (samplebordersize + 1)];
        int hi = 0;
        for (int y = 0; y <= samplebordersize; y++)
        {
            for (int x = 0; x <= samplebordersize; x++)
            {
                float currentaxisalength = center.x + ((y * 1f / ((float)samplebordersize) - 0.5f) * chunksizenorm);
                float currentaxisblength = center.y + ((x * 1f / ((float)samplebordersize) - 0.5f) * chunksizenorm);

                tmpvector = (localUp + currentaxisalength * 2f * axisA + currentaxisblength * 2f * axisB);

                Vector3 currentpos = (tmpvector.normalized + rndoffset) * (float)settings.generateddiameter / 32000f;
                float heightreturn = (settings._formula.execute(currentpos.x, currentpos.y, currentpos.z));
                heights[hi] = heightreturn;
                hi++;
            }
        }

        for (int i = 1; i < heights.Length; i++)
        {
            if (Mathf.Abs(heights[0] - heights[i]) > 0.0001f)
            {
                islod = false;
            }
        }

        int localresolution = islod == true ? 2 : resolution;
        // Index of the first vertex in the last grid row, resolution × (resolution + 1); 1056 for
        // resolution 32.
        int localdiameterplusone = localresolution * (localresolution + 1);

        // Full-resolution meshes reuse the controller's shared arrays, so their contents belong to
        // whichever chunk generated last.
        Vector3[] locverts = islod == true ? new Vector3[(localresolution + 1) * (localresolution + 1)] : controller.g_verts;
        Vector3[] locnormals = islod == true ? new Vector3[locverts.Length] : controller.g_normals;
        int[] loctri = islod == true ? new int[6 * localresolution * localresolution] : controller.g_tris;
        Color32[] loccolors = islod == true ? new Color32[locverts.Length] : controller.g_colors;
        Vector2[] locuvs = islod == true ? new Vector2[locverts.Length] : controller.g_uvs;
        
        for (int y = 0; y <= localresolution; y++)
        {
            for (int x = 0; x <= localresolution; x++)
            {
                // y steps along axisA and x along axisB; the uv stores these face coordinates
                // directly.
                float currentaxisalength = center.x + ((y * 1f / ((float)localresolution) - 0.5f) * chunksizenorm);
                float currentaxisblength = center.y + ((x * 1f / ((float)localresolution) - 0.5f) * chunksizenorm);

                tmpvector = (localUp + currentaxisalength * 2f * axisA + currentaxisblength * 2f * axisB);
                Vector3 currentnormalized = tmpvector.normalized;

                int numericpos = (y * (localresolution + 1) + x);
                locuvs[numericpos] = new Vector2(currentaxisalength, currentaxisblength);
                Vector3 currentpos = (currentnormalized + rndoffset) * (float)settings.generateddiameter / 32000f;
                float heightreturn = (settings._formula.execute(currentpos.x, currentpos.y, currentpos.z) * settings.terrainheight);

                Color32 colordisplay = new Color32();
                colordisplay.a = 0;

                // Bands are searched in array order. Below the first band's min gives its colour;
                // between a band's min and max gives that band's colour; in the gap from the
                // previous band's max to this band's min the colours blend, e.g. pre.max 10,
                // hc.min 20, height 15 gives 0.5. Above every band the colour stays all zero,
                // alpha included.
                HeightColor[] heightcolors = settings.heightcolors;
                for (int i = 0; i < heightcolors.Length; i++)
                {
                    HeightColor hc = heightcolors[i];
                    if (heightreturn < hc.min)
                    {
                        if (i == 0)
                        {
                            colordisplay = hc.col;
                            break;
                        }
                        HeightColor pre = heightcolors[i - 1];
                        float value = (heightreturn - pre.max) / (hc.min - pre.max);
                        colordisplay = Color32.LerpUnclamped(pre.col, hc.col, value);
                        break;
                    }
                    else if (heightreturn < hc.max)
                    {
                        colordisplay = hc.col;
                        break;
                    }
                }
                loccolors[numericpos] = colordisplay;

                // The vertex sits at radius plus terrain height along its direction, relative to
                // the chunk's own position.
                locverts[numericpos] = currentnormalized * (localdiameter + heightreturn) - posOnPlanet;
            }
        }

        // resolution/2 × (resolution + 2) is row resolution/2, column resolution/2: the centre
        // vertex, e.g. 544 for resolution 32 and 4 for the flat 2 by 2 grid.
        scanpos.localPosition = locverts[localresolution / 2 * (localresolution + 2)];
        // Fix border cracks
        if (tfixtop > 1 || tfixbottom > 1 || tfixright > 1 || tfixleft > 1)
        {
            for (int i = 2; i < localresolution - 1; i += 4)
            {
                if (tfixtop > 1)
                {
                    locverts[i] = (locverts[i - 2] + locverts[i + 2]) * 0.5f;
                }
                if (tfixbottom > 1)
                {
                    locverts[i + localdiameterplusone] = (locverts[i + localdiameterplusone - 2] + locverts[i + localdiameterplusone + 2]) * 0.5f;
                }
                if (tfixleft > 1)
                {
                    locverts[i * (localresolution + 1)] = (locverts[(i - 2) * (localresolution + 1)] + locverts[(i + 2) * (localresolution + 1)]) * 0.5f;
                }
                if (tfixright > 1)
                {
                    locverts[i * (localresolution + 1) + localresolution] = (locverts[(i - 2) * (localresolution + 1) + localresolution] + locverts[(i + 2) * (localresolution + 1) + localresolution]) * 0.5f;
                }
            }
        }

        // Every odd edge vertex then moves to the midpoint of its neighbours, matching an edge
        // with half the vertices; this pass must follow the one above so it interpolates between
        // already-moved points.
        if (tfixtop > 0 || tfixbottom > 0 || tfixright > 0 || tfixleft > 0)
        {
            for (int i = 1; i < localresolution; i += 2)
            {
                if (tfixtop > 0)
                {
                    locverts[i] = (locverts[i - 1] + locverts[i + 1]) * 0.5f;
                }
                if (tfixbottom > 0)
                {
                    locverts[i + localdiameterplusone] = (locverts[i + localdiameterplusone - 1] + locverts[i + localdiameterplusone + 1]) * 0.5f;
                }
                if (tfixleft > 0)
                {
                    locverts[i * (localresolution + 1)] = (locverts[(i - 1) * (localresolution + 1)] + locverts[(i + 1) * (localresolution + 1)]) * 0.5f;
                }
                if (tfixright > 0)
                {
                    locverts[i * (localresolution + 1) + localresolution] = (locverts[(i - 1) * (localresolution + 1) + localresolution] + locverts[(i + 1) * (localresolution + 1) + localresolution]) * 0.5f;
                }
            }
        }

        // generate triangles and normals
        int ctri = 0;
        // Each cell gives two triangles, six indices, so ctri ends exactly at 6 × resolution
        // squared, the length allocated for that resolution.
        for (int y = 0; y < localresolution; y++)
        {
            for (int x = 0; x < localresolution; x++)
            {
                loctri[ctri] = (y + 1) * (localresolution + 1) + x;
                loctri[ctri + 1] = y * (localresolution + 1) + x;
                loctri[ctri + 2] = y * (localresolution + 1) + x + 1;
                loctri[ctri + 3] = (y + 1) * (localresolution + 1) + x;
                loctri[ctri + 4] = y * (localresolution + 1) + x + 1;
                loctri[ctri + 5] = (y + 1) * (localresolution + 1) + x + 1;
                ctri += 6;
            }
        }

        // The shared normals array still holds the previous chunk's sums, so it is cleared before
        // accumulating.
        System.Array.Clear(locnormals, 0, locnormals.Length);
        for (int i = 0; i < loctri.Length; i += 3)
        {
            int ia = loctri[i];
            int ib = loctri[i + 1];
            int ic = loctri[i + 2];
            tmpvector = Vector3.Cross(locverts[ib] - locverts[ia], locverts[ic] - locverts[ia]);
            // Normalising each face normal before summing weights every adjacent triangle equally
            // regardless of area; edge vertices only see triangles of this chunk.
            Vector3 nrmlsav = tmpvector.normalized;
            locnormals[ia] += nrmlsav;
            locnormals[ib] += nrmlsav;
            locnormals[ic] += nrmlsav;
        }
        //normalize normals
        for (int i = 0; i < locnormals.Length; i++)
        {
            locnormals[i] = locnormals[i].normalized;
        }

        // Vertices are assigned before triangles because Unity rejects indices beyond the current
        // vertex count.
        Mesh m = new Mesh();
        m.vertices = locverts;
        m.triangles = loctri;
        m.colors32 = loccolors;
        m.uv = locuvs;
        m.normals = locnormals;

        // The previous mesh, including the empty one made in init, is destroyed only after the
        // filter and collider point at the new one.
        Mesh oldmesh = meshfilter.sharedMesh;
        meshfilter.sharedMesh = m;
        if (isleaf == true)
        {
            meshcol.sharedMesh = m;
        }
        if (oldmesh != null)
        {
            Destroy(oldmesh);
        }
    }

    /// <summary>
    /// Frees the mesh this chunk created, since runtime-created meshes are not released with their
    /// GameObject.
    /// </summary>
    private void OnDestroy()
    {
        if (meshfilter != null)
        {
            Destroy(meshfilter.sharedMesh);
        }
    }
}
