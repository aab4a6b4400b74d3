/*
 * Builds one block part as a GameObject from its template and attaches it either to the given
 * parent or to an earlier sibling. Depending on which template field is set first, it adds a mesh,
 * a text label, a textured button, a flat button quad, a particle renderer, a spot light or a
 * sprite. Each renderer it creates goes into one or more of the three LOD renderer lists the
 * caller passes down. Meshes, materials and images are looked up in the shared meshdata,
 * materialdata and imagedata dictionaries. The method then recurses into child templates down to
 * depth 5, and each child level gets a fresh sibling array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class DATA_Control : MonoBehaviour
{
    /// <summary>
    /// compdata is a Data_Block_Comp1 at depth 1, a Comp2 at depth 2, and so on, and the child
    /// handling at the end casts it on that basis, so depth must match the real type. golist holds
    /// the objects already built at this level, and goindex is this part's slot in it. renderers,
    /// rendererslod1 and rendererslod2 collect renderers for LOD levels 0, 1 and 2.
    /// </summary>
    void _createblockpart(Data_Block_Comp_Template compdata, int depth, Data_Block block, int goindex, GameObject[] golist, Transform parent, List<Renderer> renderers, List<Renderer> rendererslod1, List<Renderer> rendererslod2)
    {
        // An object already in the slot is reused as is. Otherwise a new one is created and
        // stored, so later siblings can find it through childof.
        if (golist[goindex] == null)
        {
            golist[goindex] = new GameObject(compdata.name == null || compdata.name.Length == 0 ? "" : compdata.name);
        }
        GameObject go = golist[goindex];

        Transform t = go.transform;
        // childof is an index into golist at this same level. For example, a part in slot 2 with
        // childof 0 is placed under the part in slot 0.
        int newdepth = compdata.childof;
        // Slots after the current one have not been built yet, so an index past goindex falls back
        // to the supplied parent.
        if (newdepth > goindex)
        {
            newdepth = -1;
            Debug.LogWarning("Can't parent a block part to a further down the hierarchy line block part.");
        }
        if (newdepth > -1)
        {
            t.parent = golist[newdepth].transform;
        }
        else
        {
            t.parent = parent;
        }
        // Position is written as "x;y;z". A string with fewer than three fields makes the indexing
        // below throw.
        if (compdata.pos != null && compdata.pos.Length > 0)
        {
            string[] pos = compdata.pos.Split(';');
            t.localPosition = parsevector3(pos[0], pos[1], pos[2], 1, block.index);
        }
        else
        {
            t.localPosition = Vector3.zero;
        }

        // Rotation uses the same "x;y;z" form, in Euler degrees, and resets to identity when
        // absent.
        if (compdata.rot != null && compdata.rot.Length > 0)
        {
            string[] n = compdata.rot.Split(';');
            t.localEulerAngles = parsevector3(n[0], n[1], n[2], 2, block.index);
        }
        else
        {
            t.localRotation = Quaternion.identity;
        }
        // Unlike position and rotation, scale has no else branch, so a reused object keeps
        // whatever scale it already had.
        if (compdata.scale != null && compdata.scale.Length > 0)
        {
            string[] n = compdata.scale.Split(';');
            t.localScale = parsevector3(n[0], n[1], n[2], 2, block.index);
        }

        go.layer = compdata.layer;

        // Mesh part. A missing mesh falls back to "cube", and a missing or empty material falls
        // back to "colors". Both fallbacks are written back into the template itself.
        if (compdata.mesh != null && compdata.mesh.Length > 0)
        {
            MeshFilter meshFilter = go.AddComponent<MeshFilter>();

            if (!meshdata.ContainsKey(compdata.mesh))
            {
                Debug.LogWarning("Missing mesh:" + compdata.mesh + " for component " + go.name + " from block " + block.identifier);
                compdata.mesh = "cube";
            }
            if (compdata.material != null && compdata.material.Length > 0)
            {
                if (!materialdata.ContainsKey(compdata.material))
                {
                    Debug.LogWarning("Missing material:" + compdata.material + " for component " + go.name + " from block " + block.identifier);
                    compdata.material = "colors";
                }
            }
            else
            {
                compdata.material = "colors";
            }

            meshFilter.mesh = meshdata[compdata.mesh];

            MeshRenderer meshRenderer = go.AddComponent<MeshRenderer>();

            meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            meshRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;

            // lod picks the main list: 0, 1 or 2 selects that list, and a negative value selects
            // both LOD0 and LOD1 but not LOD2. secondlod adds one more list. For example, lod 1
            // with secondlod 2 puts the renderer in rendererslod1 and rendererslod2. The same rule
            // repeats in every branch below.
            int lod_ = compdata.lod;
            if (lod_ == 0 || lod_ < 0 || compdata.secondlod == 0)
            {
                renderers.Add(meshRenderer);
            }
            if (lod_ == 1 || lod_ < 0 || compdata.secondlod == 1)
            {
                rendererslod1.Add(meshRenderer);
            }
            if (lod_ == 2 || compdata.secondlod == 2)
            {
                rendererslod2.Add(meshRenderer);
            }

            meshRenderer.material = materialdata[compdata.material];
        }
        else if (compdata.text != null && compdata.text.Length > 0)
        {
            // Text part. It has no shadows or probes, and its material and font come from the text
            // fields rather than from compdata.material.
            MeshRenderer meshRenderer = go.AddComponent<MeshRenderer>();

            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            meshRenderer.receiveShadows = false;
            meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            meshRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;

            // Fields separated by '^' are: text, font size, colour code, horizontal anchor,
            // vertical anchor, alignment. Only the first is required. Colour "b" and "w" pick
            // their materials, and anything else or a missing field gives the green material.
            string[] n = compdata.text.Split('^');
            if (n.Length > 2 && n[2] == "b")
            {
                meshRenderer.material = materialdata["textmat"];
            }
            else if (n.Length > 2 && n[2] == "w")
            {
                meshRenderer.material = materialdata["textmatarial"];
            }
            else
            {
                meshRenderer.material = materialdata["textmatgreen"];
            }

            int lod_ = compdata.lod;
            if (lod_ == 0 || lod_ < 0 || compdata.secondlod == 0)
            {
                renderers.Add(meshRenderer);
            }
            if (lod_ == 1 || lod_ < 0 || compdata.secondlod == 1)
            {
                rendererslod1.Add(meshRenderer);
            }
            if (lod_ == 2 || compdata.secondlod == 2)
            {
                rendererslod2.Add(meshRenderer);
            }

            TextMesh tm = go.AddComponent<TextMesh>();
            // Without an explicit scale, text is shrunk to 0.003 so that font-sized glyphs fit
            // block dimensions.
            if (compdata.scale == null || compdata.scale.Length == 0)
            {
                go.transform.localScale = new Vector3(0.003f, 0.003f, 0.003f);
            }
            tm.text = n[0];
            if (n.Length > 1)
            {
                // The size must be an integer, or int.Parse throws. When the field is absent the
                // size defaults to 30.
                tm.fontSize = int.Parse(n[1]);
            }
            else
            {
                tm.fontSize = 30;
            }
            // The anchor is built arithmetically from Unity's TextAnchor order, with Upper row
            // 0–2, Middle row 3–5 and Lower row 6–8. h gives the column and v adds 3 or 6 for the
            // row. For example, "right" and "bottom" give 2 + 6 = 8, which is LowerRight.
            TextAnchor h = n.Length > 3 ? n[3] == "center" ? TextAnchor.UpperCenter : n[3] == "right" ? TextAnchor.UpperRight : TextAnchor.UpperLeft : TextAnchor.UpperLeft;
            int v = n.Length > 4 ? (n[4] == "center" ? 3 : (n[4] == "bottom" ? 6 : 0)) : 0;
            // The vertical field is only read when a horizontal field is also present. With three
            // or fewer fields the anchor stays UpperLeft.
            if (n.Length > 3)
            {
                tm.anchor = (TextAnchor)((int)h + v);
            }
            else
            {
                tm.anchor = TextAnchor.UpperLeft;
            }
            tm.lineSpacing = 0.7f;
            // Colour "w" pairs its material with the second font; every other case uses the
            // default font.
            tm.font = n.Length > 2 && n[2] == "w" ? refs.mat.textfontarial : refs.mat.textfont;
            // Alignment affects multi-line text only, and is left at its default when the sixth
            // field is absent.
            if (n.Length > 5)
            {
                tm.alignment = n[5] == "center" ? TextAlignment.Center : n[5] == "right" ? TextAlignment.Right : TextAlignment.Left;
            }
        }
        else if (compdata.btn != null && compdata.btn.Length > 0)
        {
            // Button format is "type,x,y,width,height[,scale]". The type is 1–3 and picks mesh
            // "btn1" to "btn3", and the rest are pixel coordinates in a 2048-pixel atlas. A
            // malformed entry only logs a warning and gets no renderer or collider.
            string[] n = compdata.btn.Split(',');
            if (n.Length < 5)
            {
                Debug.LogWarning("Invalid length for btn '" + compdata.btn + "' for comp " + block.identifier + ", should be 4(ex:2,1200,300,30,40).");
            }
            else if (n[0].Length != 1 || n[0][0] < '1' || n[0][0] > '3')
            {
                Debug.LogWarning("Invalid button type " + n[0] + " for comp " + block.identifier + ", should be 1, 2 or 3.");
            }
            else
            {
                Mesh bm = meshdata["btn" + n[0]];
                // A new Mesh is built per button because each one carries its own UVs. Reading
                // bm.vertices and bm.uv returns arrays that can be changed without touching the
                // template mesh.
                Mesh m = new Mesh();
                Vector3[] vertices = bm.vertices;
                float scale = 1;
                // The optional sixth field scales the whole button uniformly. It is parsed with
                // invariant culture, so the decimal separator is always '.'.
                if (n.Length > 5)
                {
                    scale = float.Parse(n[5], NumberStyles.Float, CultureInfo.InvariantCulture);
                    for (int i = 0; i < vertices.Length; i++)
                    {
                        vertices[i] *= scale;
                    }
                }
                m.vertices = vertices;
                m.triangles = bm.triangles;
                m.normals = bm.normals;
                Vector2[] uv = bm.uv;

                // x, y, width and height are parsed with int.Parse, so a non-integer value throws.
                int x = int.Parse(n[1]);
                int y = int.Parse(n[2]);
                int sx = int.Parse(n[3]);
                int sy = int.Parse(n[4]);
                // Only vertices 8–11 get the atlas rectangle, so the template mesh must have at
                // least 12 UVs. Y is flipped because atlas pixels count from the top. For example,
                // x=1200, y=300, w=30, h=40 gives uv[9] ≈ (0.586, 0.854) and uv[11] ≈ (0.601,
                // 0.834).
                uv[8] = new Vector2(x + sx, 2048 - y) / 2048f;
                uv[9] = new Vector2(x, 2048 - y) / 2048f;
                uv[10] = new Vector2(x, 2048 - y - sy) / 2048f;
                uv[11] = new Vector2(x + sx, 2048 - y - sy) / 2048f;

                // Collider width grows with the button type: 0.01 for type 1, 0.015 for type 2 and
                // 0.02 for type 3, all multiplied by the scale.
                go.AddComponent<BoxCollider>().size = new Vector3(0.01f + (n[0][0] - '1') * 0.005f, 0.01f, 0.003f) * scale;

                m.uv = uv;
                go.AddComponent<MeshFilter>().sharedMesh = m;
                MeshRenderer meshRenderer = go.AddComponent<MeshRenderer>();
                meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                meshRenderer.receiveShadows = false;
                meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                meshRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
                // The material falls back exactly as in the mesh branch, and the fallback is again
                // written back into the template.
                if (compdata.material != null && compdata.material.Length > 0)
                {
                    if (!materialdata.ContainsKey(compdata.material))
                    {
                        Debug.LogWarning("Missing material:" + compdata.material + " for component " + go.name + " from block " + block.identifier);
                        compdata.material = "colors";
                    }
                }
                else
                {
                    compdata.material = "colors";
                }
                meshRenderer.material = materialdata[compdata.material];

                int lod_ = compdata.lod;
                if (lod_ == 0 || lod_ < 0 || compdata.secondlod == 0)
                {
                    renderers.Add(meshRenderer);
                }
                if (lod_ == 1 || lod_ < 0 || compdata.secondlod == 1)
                {
                    rendererslod1.Add(meshRenderer);
                }
                if (lod_ == 2 || compdata.secondlod == 2)
                {
                    rendererslod2.Add(meshRenderer);
                }
            }
        }
        else if (compdata.btnflat != null && compdata.btnflat.Length > 0)
        {
            // Flat buttons use the same field layout as btn, but build a single quad sized from
            // the pixel rectangle instead of copying a template mesh.
            string[] n = compdata.btnflat.Split(',');
            if (n.Length < 5)
            {
                Debug.LogWarning("Invalid length for btnflat '" + compdata.btnflat + "' for comp " + block.identifier + ", should be 4(ex:2,1200,300,30,40).");
            }
            else if (n[0].Length != 1 || n[0][0] < '1' || n[0][0] > '3')
            {
                Debug.LogWarning("Invalid button type " + n[0] + " for comp " + block.identifier + ", should be 1, 2 or 3.");
            }
            else
            {
                Mesh m = new Mesh();

                int x = int.Parse(n[1]);
                int y = int.Parse(n[2]);
                int sx = int.Parse(n[3]);
                int sy = int.Parse(n[4]);

                // 100 pixels equals 0.01 units. For example, width 30 and height 40 give a quad
                // 0.003 wide and 0.004 tall before the optional scale.
                float xscale = sx / 100f;
                float yscale = sy / 100f;

                Vector3[] vertices = new Vector3[4]
                {
                    new Vector3(-0.005f * xscale, 0.005f * yscale, 0),
                    new Vector3(0.005f * xscale, 0.005f * yscale, 0),
                    new Vector3(0.005f * xscale, -0.005f * yscale, 0),
                    new Vector3(-0.005f * xscale, -0.005f * yscale, 0)
                };
                float scale = 1;
                if (n.Length > 5)
                {
                    scale = float.Parse(n[5], NumberStyles.Float, CultureInfo.InvariantCulture);
                    for (int i = 0; i < vertices.Length; i++)
                    {
                        vertices[i] *= scale;
                    }
                }
                m.vertices = vertices;

                // Two triangles cover the quad, with corner order 0 top-left, 1 top-right, 2
                // bottom-right, 3 bottom-left.
                int[] triangles = new int[]
                {
                    0,2,1,
                    0,3,2
                };
                m.triangles = triangles;

                // UV i belongs to vertex i, using the same pixel-to-atlas mapping and Y flip as
                // the btn branch.
                Vector2[] uv = new Vector2[4]
                {
                    new Vector2(x + sx, 2048 - y) / 2048f,
                    new Vector2(x, 2048 - y) / 2048f,
                    new Vector2(x, 2048 - y - sy) / 2048f,
                    new Vector2(x + sx, 2048 - y - sy) / 2048f
                };

                // A seventh field of "nocol" skips the box collider. Its depth is 0.001, thinner
                // than the textured button's.
                if (n.Length <= 6 || n[6] != "nocol")
                {
                    go.AddComponent<BoxCollider>().size = new Vector3(0.01f * xscale, 0.01f * yscale, 0.001f) * scale;
                }

                m.uv = uv;
                go.AddComponent<MeshFilter>().sharedMesh = m;
                MeshRenderer meshRenderer = go.AddComponent<MeshRenderer>();
                meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                meshRenderer.receiveShadows = false;
                meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                meshRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
                if (compdata.material != null && compdata.material.Length > 0)
                {
                    if (!materialdata.ContainsKey(compdata.material))
                    {
                        Debug.LogWarning("Missing material:" + compdata.material + " for component " + go.name + " from block " + block.identifier);
                        compdata.material = "colors";
                    }
                }
                else
                {
                    compdata.material = "colors";
                }
                meshRenderer.material = materialdata[compdata.material];

                int lod_ = compdata.lod;
                if (lod_ == 0 || lod_ < 0 || compdata.secondlod == 0)
                {
                    renderers.Add(meshRenderer);
                }
                if (lod_ == 1 || lod_ < 0 || compdata.secondlod == 1)
                {
                    rendererslod1.Add(meshRenderer);
                }
                if (lod_ == 2 || compdata.secondlod == 2)
                {
                    rendererslod2.Add(meshRenderer);
                }
            }
        }
        else if (compdata.particle != null && compdata.particle.Length > 0)
        {
            // addparticletoobj builds the particle system and returns its renderer, which is then
            // sorted into the LOD lists like the other renderers.
            Renderer smr = addparticletoobj(go, compdata.particle);
            int lod_ = compdata.lod;
            if (lod_ == 0 || lod_ < 0 || compdata.secondlod == 0)
            {
                renderers.Add(smr);
            }
            if (lod_ == 1 || lod_ < 0 || compdata.secondlod == 1)
            {
                rendererslod1.Add(smr);
            }
            if (lod_ == 2 || compdata.secondlod == 2)
            {
                rendererslod2.Add(smr);
            }
        }
        else if (compdata.light != null && compdata.light.Length > 0)
        {
            // Light part. Light format is "range;angle;intensity;r;g;b", where missing fields
            // default to 40, 50 and 10. Colour is used only when all three components are present,
            // otherwise the light is white. Each component is cast to byte, so values are expected
            // in 0–255.
            Light l = go.AddComponent<Light>();
            l.type = LightType.Spot;
            string[] data = compdata.light.Length > 0 ? compdata.light.Split(';') : new string[0];
            l.range = data.Length > 0 ? float.Parse(data[0], NumberStyles.Float, CultureInfo.InvariantCulture) : 40f;
            l.spotAngle = data.Length > 1 ? float.Parse(data[1], NumberStyles.Float, CultureInfo.InvariantCulture) : 50f;
            l.intensity = data.Length > 2 ? float.Parse(data[2], NumberStyles.Float, CultureInfo.InvariantCulture) : 10f;
            l.color = data.Length > 5 ? new Color32((byte)int.Parse(data[3]), (byte)int.Parse(data[4]), (byte)int.Parse(data[5]), 255) : Color.white;
            l.bounceIntensity = 0;
            l.shadows = LightShadows.None;
            l.renderMode = LightRenderMode.Auto;
            // The light is limited to the layerlight culling mask, and it is not added to any LOD
            // list.
            l.cullingMask = layerlight;
        }
        else if (compdata.img != null && compdata.img.Length > 0)
        {
            // Sprite part. If the image is missing, a warning is logged and the sprite is left
            // empty, but the renderer is still registered for LOD.
            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            if (compdata.img.Length > 0)
            {
                if (imagedata.ContainsKey(compdata.img))
                {
                    sr.sprite = imagedata[compdata.img].sprite;
                }
                else
                {
                    Debug.LogWarning("Image " + compdata.img + " not found for block " + block.identifier);
                }
            }

            int lod_ = compdata.lod;
            if (lod_ == 0 || lod_ < 0 || compdata.secondlod == 0)
            {
                renderers.Add(sr);
            }
            if (lod_ == 1 || lod_ < 0 || compdata.secondlod == 1)
            {
                rendererslod1.Add(sr);
            }
            if (lod_ == 2 || compdata.secondlod == 2)
            {
                rendererslod2.Add(sr);
            }
        }

        // An extra collider from the collider field is added after whichever branch ran, so a
        // button can end up with both its own box and this one.
        if (compdata.collider != null && compdata.collider.Length > 0)
        {
            addcollidertoobj(go, compdata.collider, block.index);
        }

        // The part is deactivated before its children are built. The children are still created
        // and attached beneath the inactive object.
        if (compdata.disabled) go.SetActive(false);

        // Each depth unwraps the next template type. Children get their own sibling array so their
        // childof indexes refer only to each other, and by default they are parented to this
        // part's transform. Depth-5 parts are built without looking for children.
        if (depth == 1)
        {
            Data_Block_Comp2[] children = ((Data_Block_Comp1)compdata).children;
            if (children != null)
            {
                GameObject[] nextchildren = new GameObject[children.Length];

                for (int i = 0; i < children.Length; i++)
                {
                    _createblockpart(children[i], 2, block, i, nextchildren, t, renderers, rendererslod1, rendererslod2);
                }
            }
        }
        else if (depth == 2)
        {
            Data_Block_Comp3[] children = ((Data_Block_Comp2)compdata).children;
            if (children != null)
            {
                GameObject[] nextchildren = new GameObject[children.Length];

                for (int i = 0; i < children.Length; i++)
                {
                    _createblockpart(children[i], 3, block, i, nextchildren, t, renderers, rendererslod1, rendererslod2);
                }
            }
        }
        else if (depth == 3)
        {
            Data_Block_Comp4[] children = ((Data_Block_Comp3)compdata).children;
            if (children != null)
            {
                GameObject[] nextchildren = new GameObject[children.Length];

                for (int i = 0; i < children.Length; i++)
                {
                    _createblockpart(children[i], 4, block, i, nextchildren, t, renderers, rendererslod1, rendererslod2);
                }
            }
        }
        else if (depth == 4)
        {
            Data_Block_Comp5[] children = ((Data_Block_Comp4)compdata).children;
            if (children != null)
            {
                GameObject[] nextchildren = new GameObject[children.Length];

                for (int i = 0; i < children.Length; i++)
                {
                    _createblockpart(children[i], 5, block, i, nextchildren, t, renderers, rendererslod1, rendererslod2);
                }
            }
        }
    }
}
