/*
 * Rebuilds every game-content lookup table from a vanilla and a mod configuration, then validates
 * the entries, links them to each other and rebuilds the menus that list them. First it turns mod
 * asset bytes or files into Unity sprites, meshes, materials and audio clips. Next it merges
 * vanilla entries and then mod entries into fresh dictionaries, where a later entry with the same
 * key replaces an earlier one. It then gives items, blocks, grids and crafting tabs their numeric
 * indices and parses animation strings into linked AnimData chains. Later passes resolve string
 * references between items, recipes, blocks and game types into indices or object links, and
 * recreate UI rows from their templates. The method reads imagedata and meshdata before it
 * replaces them, so those tables must already hold the fallback entries from an earlier load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using NAudio.Wave;
using System.Diagnostics;
using Random = UnityEngine.Random;

public partial class DATA_Control : MonoBehaviour
{


    /// <summary>
    /// Returns only the milliseconds spent inside loadresources_blocks, measured near the end; the
    /// time spent on everything else in this method is not included in that figure.
    /// </summary>
    public int loadresourcess(ConfigData vanilla,ConfigData moddata)
    {


        // Keeps a reference to the mod configuration in a field; the rest of this method reads the
        // moddata parameter directly.
        moddataformp = moddata;
        // A new list replaces the old one, so scripts from an earlier load are dropped. The
        // disclaimer panel is shown exactly when at least one mod script is present.
        modscripts = new List<Modscript>();
        foreach (Modscript item in moddata.scripts)
        {
            modscripts.Add(item);
        }
        if (modscripts.Count > 0)
        {
            refs.menu.paneldisclaimer.SetActive(true);
        }
        else
        {
            refs.menu.paneldisclaimer.SetActive(false);
        }
        // This lookup runs before imagedata is replaced further down, so it uses the table from
        // the previous load; without "i_119_unknownitem" there it throws KeyNotFoundException. The
        // sprite is reused as the fallback for images, item icons and crafting tab icons.
        Sprite missingimage = imagedata["i_119_unknownitem"].sprite;
        // Only mod images are decoded here; vanilla images enter imagedata unchanged at the merge
        // step.
        foreach (Data_Image img in moddata.images)
        {
            // Bytes are read from disk only when none are cached and a path is given. A missing
            // file just logs a warning and leaves bytes null, so the entry gets the fallback
            // sprite below.
            if (img.bytes == null&&img._pathformp.Length>0)
            {
                if (!fileexists(img._pathformp))
                {
                    UnityEngine.Debug.LogWarning("Missing mod image file:" + img._pathformp + " for mods:" + moddata.modnames);
                }
                else
                {
                    img.bytes = readfilebytes(img._pathformp);
                }
            }
            // Anything of 10 bytes or fewer counts as no image. The 160x160 size is only a
            // starting value, since LoadImage resizes the texture to the file. With the centre
            // pivot and 100 pixels per unit, a 320x240 image becomes a sprite of 3.2 by 2.4 units.
            if (img.bytes!=null&&img.bytes.Length > 10)
            {
                Texture2D Tex2D = new Texture2D(160, 160, TextureFormat.RGB24, false);
                Tex2D.filterMode = FilterMode.Trilinear;
                Tex2D.LoadImage(img.bytes);                         // Load the imagedata into the texture (size is set automatically)
                Rect rec = new Rect(0, 0, Tex2D.width, Tex2D.height);
                Vector2 pvt = new Vector2(0.5f, 0.5f);
                img.sprite = Sprite.Create(Tex2D, rec, pvt, 100);

            }
            else
            {
                // Entries that could not be decoded still get a sprite, so item and tab code that
                // reads img.sprite never sees null here.
                img.sprite = missingimage;
            }
        }

        // Mesh data is read again when it is null or shorter than 10. This path uses readfile,
        // whereas images, materials and audio use readfilebytes or an MP3 reader.
        foreach (Modmesh mmesh in moddata.meshes)
        {
            if (mmesh.meshdata == null|| mmesh.meshdata.Length<10)
            {
                if (!fileexists(mmesh._pathformp))
                {
                    UnityEngine.Debug.LogWarning("Missing mod mesh file:" + mmesh._pathformp + " for mods:" + moddata.modnames);
                }
                else
                {
                    mmesh.meshdata = readfile(mmesh._pathformp);
                }
            }
            // Only data longer than 100 is parsed. Data between 10 and 100 long is neither read
            // again nor parsed, so unless the entry already holds a mesh it ends up with the
            // invalid mesh below.
            if ( mmesh.meshdata != null&&mmesh.meshdata.Length>100)
            {
                mmesh.mesh = loadmeshes(mmesh.meshdata, mmesh.name);
                if (mmesh.mesh == null)
                {
                    UnityEngine.Debug.LogWarning("Error while reding mesh " + mmesh.name);
                    // meshdata is still the table from the previous load at this point, since it
                    // is replaced further down, so it must contain an "invalid" entry.
                    mmesh.mesh = meshdata["invalid"];
                }
            }
            // After this check every mod mesh entry holds some Mesh, so the merge step never
            // stores null for a mod mesh.
            if (mmesh.mesh == null)
            {
                mmesh.mesh = meshdata["invalid"];
            }
        }
        // Each mod material gets a new Standard-shader Material even without a texture, so
        // material.material is set for every entry after this loop.
        for(int i = 0; i < moddata.materials.Length; i++)
        {
            Material mat = new Material(Shader.Find("Standard"));
            Modmaterial material = moddata.materials[i];
            if (material.bytes == null && material._pathformp.Length > 0)
            {
                if (!fileexists(material._pathformp))
                {
                    UnityEngine.Debug.LogWarning("Missing mod material file:" + material._pathformp + " for mods:" + moddata.modnames);
                }
                else
                {
                    material.bytes = readfilebytes(material._pathformp);
                }
            }
            if (material.bytes != null && material.bytes.Length > 100)
            {
                // The starting texture side is the rounded square root of the byte count: 40000
                // bytes give 200x200. LoadImage then sets the real size from the file.
                int matsq = Mathf.RoundToInt(Mathf.Sqrt(material.bytes.Length));
                Texture2D Texmat = new Texture2D(matsq, matsq, TextureFormat.RGB24, false);
                Texmat.filterMode = FilterMode.Trilinear;
                Texmat.LoadImage(material.bytes);
                mat.mainTexture = Texmat;
            }
            material.material = mat;
        }
        // Clears the AudioSource objects from the previous load. Object.Destroy only takes effect
        // at the end of the frame, so childCount and the child indices stay stable while this loop
        // runs.
        for (int i = 0; i < audioparent.transform.childCount; i++)
        {
            UnityEngine.Object.Destroy(audioparent.transform.GetChild(i).gameObject);
        }
        foreach (Data_Audio audio in moddata.audios)
        {
            if (audio.bytes == null && audio._pathformp.Length > 0)
            {
                if (!fileexists(audio._pathformp))
                {
                    UnityEngine.Debug.LogWarning("Missing mod audio file:" + audio._pathformp + " for mods:" + moddata.modnames);
                }
                else
                {
                    // Audio that is not cached is decoded from an MP3 file through NAudio. The
                    // file path is joined to the path field and backslashes become forward
                    // slashes. The decoded PCM bytes are cached in audio.bytes for later loads.
                    var mp3reader = new Mp3FileReader(System.IO.Path.Combine(path, audio._pathformp).Replace('\\', '/'));
                    var samplecount = (int)mp3reader.Length;
                    byte[] bts = new byte[samplecount];
                    mp3reader.Read(bts, 0, samplecount);
                    audio.bytes = bts;
                }
            }
            // Bytes are read as 16-bit little-endian samples, two bytes each, so 88200 bytes give
            // a 44100-sample clip. Channel count and frequency come from the audio entry, not from
            // the MP3.
            if (audio.bytes != null && audio.bytes.Length > 5)
            {
                audio.clip = AudioClip.Create(audio.id, (audio.bytes.Length / 2), audio.channels, audio.frequency, false);
                float[] floatbts = new float[audio.bytes.Length / 2];
                for (int i = 0; i < audio.bytes.Length / 2 - 1; i++)
                {
                    // Each Int16 is divided by 65536, so values fall in about -0.5 to 0.5: a
                    // sample of 16384 becomes 0.25.
                    floatbts[i] = BitConverter.ToInt16(audio.bytes, i * 2) / 65536f;
                }
                audio.clip.SetData(floatbts, 0);
            }
            else
            {
                // Entries without usable data get a one-sample clip, so audiodata never holds a
                // source with a null clip coming from this loop.
                audio.clip = AudioClip.Create(audio.id, 1, 1, audio.frequency, false);
            }
        }
        // Every table is replaced by a new instance rather than cleared. Any reference kept to an
        // old dictionary keeps seeing the old contents.
        itemiddata = new Dictionary<int, Data_Item>();
        itemdata = new Dictionary<string, Data_Item>();
        blockiddata = new Dictionary<int, Data_Block>();
        blockdata = new Dictionary<string, Data_Block>();
        recipedata = new Dictionary<string, Data_Recipe>();
        researchdata = new Dictionary<string, Data_Research>();
        missiondata = new Dictionary<string, Data_Mission>();
        lootdata = new Dictionary<string, Data_Loot>();
        dialogdata = new Dictionary<string, Data_Dialog>();
        manualentrydata = new Dictionary<string, Data_Manualentry>();
        planetdata = new Dictionary<string, Data_Planet>();
        gametypedata = new Dictionary<string, Data_Gametype>();
        designdata = new Dictionary<string, Data_Shipclass>();
        meshdata = new Dictionary<string, Mesh>();
        materialdata = new Dictionary<string, Material>();
        audiodata = new Dictionary<string, AudioSource>();
        animationdata = new Dictionary<string, AnimData[]>();
        imagedata = new Dictionary<string, Data_Image>();
        griddata = new Dictionary<string, Data_Grid>();
        grididdata = new List<Data_Grid>();
        craftingtabdata = new Dictionary<string, Data_Craftingtab>();
        craftingtabiddata = new List<Data_Craftingtab>();
        // Animations are merged into this temporary map first and parsed into animationdata after
        // all sources are merged, so only the winning definition for each identifier gets parsed.
        Dictionary<string, Data_Animation> animationfeed = new Dictionary<string, Data_Animation>();
        // Collects one line per replaced key, and everything collected is logged in a single
        // message once the merge ends.
        var duppedbuilder = new System.Text.StringBuilder();
        // Vanilla is merged first and the mod second, so a mod entry whose key matches a vanilla
        // entry replaces it. A true result from AddOrOverwrite is logged as a duplicate.
        foreach (ConfigData moddata1 in new ConfigData[] { vanilla, moddata})
        {
            //PROCESSING OF DATA
            foreach (Data_Item data_Item3 in moddata1.items)
            {
                if (OtherExtensions.AddOrOverwrite<string, Data_Item>(itemdata, data_Item3.identifier, data_Item3))
                {
                    duppedbuilder.Append("Dupped item " + data_Item3.identifier + "\n");
                }
            }
            foreach (Data_Recipe data_Recipe3 in moddata1.recipes)
            {
                // Recipes are merged the same way, but replacements are not added to the duplicate
                // log.
                OtherExtensions.AddOrOverwrite<string, Data_Recipe>(recipedata, data_Recipe3.identifier, data_Recipe3);
            }
            foreach (Data_Block data_Block3 in moddata1.blocks)
            {
                if (OtherExtensions.AddOrOverwrite<string, Data_Block>(blockdata, data_Block3.identifier, data_Block3))
                {
                    duppedbuilder.Append("Dupped block " + data_Block3.identifier + "\n");
                }
            }
            foreach (Data_Mission data_Mission3 in moddata1.missions)
            {
                if (OtherExtensions.AddOrOverwrite<string, Data_Mission>(missiondata, data_Mission3.identifier, data_Mission3))
                {
                    duppedbuilder.Append("Dupped mission " + data_Mission3.identifier + "\n");
                }
            }
            foreach (Data_Research data_Research3 in moddata1.researches)
            {
                if (OtherExtensions.AddOrOverwrite<string, Data_Research>(researchdata, data_Research3.identifier, data_Research3))
                {
                    duppedbuilder.Append("Dupped research " + data_Research3.identifier + "\n");
                }
            }
            foreach (Data_Loot data_Loot in moddata1.loots)
            {
                if (OtherExtensions.AddOrOverwrite<string, Data_Loot>(lootdata, data_Loot.identifier, data_Loot))
                {
                    duppedbuilder.Append("Dupped loot " + data_Loot.identifier + "\n");
                }
            }
            foreach (Data_Dialog data_Dialog in moddata1.dialogs)
            {
                if (OtherExtensions.AddOrOverwrite<string, Data_Dialog>(dialogdata, data_Dialog.identifier, data_Dialog))
                {
                    duppedbuilder.Append("Dupped dialog " + data_Dialog.identifier + "\n");
                }
            }
            foreach (Data_Gametype data_Gametype in moddata1.gametypes)
            {
                if (OtherExtensions.AddOrOverwrite<string, Data_Gametype>(gametypedata, data_Gametype.identifier, data_Gametype))
                {
                    duppedbuilder.Append("Dupped gametype " + data_Gametype.identifier + "\n");
                }
            }
            foreach (Data_Manualentry data_Manualentry in moddata1.manualentries)
            {
                if (OtherExtensions.AddOrOverwrite<string, Data_Manualentry>(manualentrydata, data_Manualentry.identifier, data_Manualentry))
                {
                    duppedbuilder.Append("Dupped manual " + data_Manualentry.identifier + "\n");
                }
            }
            foreach (Data_Planet data_Planet in moddata1.planets)
            {
                if (OtherExtensions.AddOrOverwrite<string, Data_Planet>(planetdata, data_Planet.identifier, data_Planet))
                {
                    duppedbuilder.Append("Dupped planet " + data_Planet.identifier + "\n");
                }
            }
            foreach (Data_Shipclass data_Shipclass in moddata1.designdata)
            {
                // Ship designs are keyed by shipclass, not by identifier.
                if (OtherExtensions.AddOrOverwrite<string, Data_Shipclass>(designdata, data_Shipclass.shipclass, data_Shipclass))
                {
                    duppedbuilder.Append("Dupped design " + data_Shipclass.shipclass + "\n");
                }
            }
            foreach (Modmesh mesh in moddata1.meshes)
            {
                // Meshes and materials are keyed by name. Vanilla entries go in with whatever mesh
                // or material object they already hold.
                if (OtherExtensions.AddOrOverwrite<string, Mesh>(meshdata, mesh.name, mesh.mesh))
                {
                    duppedbuilder.Append("Dupped mesh " + mesh.name + "\n");
                }
            }
            foreach (Modmaterial material in moddata1.materials)
            {
                if (OtherExtensions.AddOrOverwrite<string, Material>(materialdata, material.name, material.material))
                {
                    duppedbuilder.Append("Dupped material " + material.name + "\n");
                }
            }
            // The first time an audio id appears, it gets its own GameObject under audioparent
            // with a non-spatial AudioSource (spatialBlend 0, no Doppler). A later entry with the
            // same id only swaps the clip on that source, so each id keeps one GameObject.
            for (int i = 0; i < moddata1.audios.Length; i++)
            {
                if (!audiodata.ContainsKey(moddata1.audios[i].id))
                {
                    var newgo = new GameObject(moddata1.audios[i].id);
                    var audsrc = newgo.AddComponent<AudioSource>();
                    audsrc.clip = moddata1.audios[i].clip;
                    audsrc.dopplerLevel = 0;
                    audsrc.spatialBlend = 0;
                    newgo.transform.parent = audioparent.transform;
                    audiodata.Add(moddata1.audios[i].id, audsrc);
                }
                else
                {
                    duppedbuilder.Append("Dupped audio " + moddata1.audios[i].id + "\n");
                    audiodata[moddata1.audios[i].id].clip = moddata1.audios[i].clip;
                }
            }
            foreach (Data_Animation animation in moddata1.animations)
            {
                if (OtherExtensions.AddOrOverwrite<string, Data_Animation>(animationfeed, animation.identifier, animation))
                {
                    duppedbuilder.Append("Dupped animation " + animation.identifier + "\n");
                }
            }
            foreach (Data_Image image in moddata1.images)
            {
                if (OtherExtensions.AddOrOverwrite<string, Data_Image>(imagedata, image.identifier, image))
                {
                    duppedbuilder.Append("Dupped image " + image.identifier + "\n");
                }
            }
            // Grid ids stay stable when a grid is replaced. A new grid takes the next list
            // position as its id. A replacing grid inherits the old grid's id and takes its slot.
            // If vanilla defines A and B as ids 0 and 1, a mod B gets id 1 and overwrites slot 1,
            // so grididdata stays at length 2.
            foreach (Data_Grid data_Grid in moddata1.grids)
            {
                if (griddata.ContainsKey(data_Grid.identifier) == false)
                {
                    griddata.Add(data_Grid.identifier, data_Grid);
                    data_Grid.id = grididdata.Count;
                    grididdata.Add(data_Grid);
                }
                else
                {
                    duppedbuilder.Append("Dupped grid " + data_Grid.identifier + "\n");
                    var egrid = griddata[data_Grid.identifier];
                    data_Grid.id = egrid.id;
                    griddata[data_Grid.identifier] = data_Grid;
                    grididdata[data_Grid.id] = data_Grid;
                }
            }
            foreach (Data_Craftingtab data_Craftingtab in moddata1.craftingtabs)
            {
                if (OtherExtensions.AddOrOverwrite<string, Data_Craftingtab>(craftingtabdata, data_Craftingtab.identifier, data_Craftingtab))
                {
                    duppedbuilder.Append("Dupped crafting tab " + data_Craftingtab.identifier + "\n");
                }
            }
        }
        if (duppedbuilder.Length > 0)
        {
            UnityEngine.Debug.Log(duppedbuilder.ToString());
        }


        //////////////////////////ON ANDROID TELEPORTERS ARE CRAFTED AT THE RESEARCH DOCK
        if (Application.platform == RuntimePlatform.Android)
        {
            // Both recipes must exist or the indexer throws on Android. Their craft locations are
            // replaced by the single research dock location before the recipe pass below checks
            // craft locations.
            recipedata[recipedata["teleporter"].identifier].craftlocations = new string[] { "researchdock" };
            recipedata[recipedata["teleporterremote"].identifier].craftlocations = new string[] { "researchdock" };

        }

        // Items and blocks are numbered from 0 in the enumeration order of their dictionaries.
        // itemiddata and blockiddata map each number back to its object, and index is written onto
        // the object for the reverse lookup.
        int processedindex = 0;
        int blockindex = 0;

        //ASSIGN ID'S TO ITEMS
        foreach (Data_Item value2 in itemdata.Values)
        {
            itemiddata.Add(processedindex, value2);
            value2.index = processedindex;

            processedindex++;
        }
        //ASSIGN ID'S TO BLOCKS
        foreach (Data_Block data_Block2 in blockdata.Values)
        {
            blockiddata.Add(blockindex, data_Block2);
            data_Block2.index = blockindex;

            blockindex++;
        }

        //EXTRACT CRAFTINGTABS
        foreach (Data_Craftingtab value in craftingtabdata.Values)
        {
            craftingtabiddata.Add(value);
        }
        //ORDER TABS BY SORTORDER
        for (int i = 0; i < craftingtabiddata.Count; i++)
        {
            for (int ii = 0; ii < craftingtabiddata.Count - 1; ii++)
            {
                if (craftingtabiddata[ii].orderindex > craftingtabiddata[ii + 1].orderindex)
                {
                    var temp = craftingtabiddata[ii];
                    craftingtabiddata[ii] = craftingtabiddata[ii + 1];
                    craftingtabiddata[ii + 1] = temp;
                }
            }
        }
        //ASSIGN TAB INDEXES
        for (int i = 0; i < craftingtabiddata.Count; i++)
        {
            // tabindex is the position after sorting. The recipe pass reads it to map tab names,
            // and the tab click handler passes it to setcrafttab.
            craftingtabiddata[i].tabindex = i;
        }

        //PROCESS ANIMATIONS
        foreach (Data_Animation data_animation in animationfeed.Values)
        {
            var anims = new AnimData[data_animation.actions.Length];
            for (int i = 0; i < data_animation.actions.Length; i++)
            {
                var splt = data_animation.actions[i].Split(';');
                AnimData prevanim = null;
                for (int ii = 0; ii < splt.Length; ii++)
                {
                    splt[ii] = splt[ii].Replace(" ", "");
                    // The prefix test only picks this branch. The exact command name is matched
                    // below, and any other name starting with mo, ro or sc is warned about and
                    // skipped. The tokens after it are then read as commands one by one.
                    if (splt[ii].StartsWith("mo") || splt[ii].StartsWith("ro") || splt[ii].StartsWith("sc"))
                    {
                        // argscount includes the command token. The from-to forms take child id,
                        // time, three start values and three end values (1+8). The offset and to
                        // forms take child id, time and three start values (1+5).
                        int argscount = 9;
                        ANIMTYPE type;
                        if (splt[ii] == "mov")
                        {
                            type = ANIMTYPE.MOVEFROMTO;
                            argscount = 1 + 8;
                        }
                        else if (splt[ii] == "rot")
                        {
                            type = ANIMTYPE.ROTFROMTO;
                            argscount = 1 + 8;
                        }
                        else if (splt[ii] == "scale")
                        {
                            type = ANIMTYPE.SCALEFROMTO;
                            argscount = 1 + 8;
                        }
                        else if (splt[ii] == "movoffset")
                        {
                            type = ANIMTYPE.MOVEOFFSET;
                            argscount = 1 + 5;
                        }
                        else if (splt[ii] == "rotoffset")
                        {
                            type = ANIMTYPE.ROTOFFSET;
                            argscount = 1 + 5;
                        }
                        else if (splt[ii] == "scaleoffset")
                        {
                            type = ANIMTYPE.SCALEOFFSET;
                            argscount = 1 + 5;
                        }
                        else if (splt[ii] == "movto")
                        {
                            type = ANIMTYPE.MOVETO;
                            argscount = 1 + 5;
                        }
                        else if (splt[ii] == "rotto")
                        {
                            type = ANIMTYPE.ROTTO;
                            argscount = 1 + 5;
                        }
                        else if (splt[ii] == "scaleto")
                        {
                            type = ANIMTYPE.SCALETO;
                            argscount = 1 + 5;
                        }
                        else
                        {
                            UnityEngine.Debug.LogWarning("Unknown animaation type:" + splt[ii]);
                            continue;
                        }
                        // When too few tokens remain, the command is warned about and not skipped
                        // past, so the tokens after it are read as commands.
                        if (ii + argscount > splt.Length)
                        {
                            UnityEngine.Debug.LogWarning("Incorrect format for animation " + data_animation.identifier + " " + splt[ii]);
                        }
                        else
                        {

                            // childid and time are parsed without TryParse, so a non-numeric token
                            // throws out of this method. time uses the invariant culture, so "1.5"
                            // parses the same way on any system locale.
                            var a = new AnimData()
                            {
                                type = type,
                                childid = long.Parse(splt[ii + 1]),
                                loop = data_animation.loop,
                                time = float.Parse(splt[ii + 2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture),
                                start = parsevector3(splt[ii + 3], splt[ii + 4], splt[ii + 5], 12, ii),
                                applyto = data_animation.applytochild
                            };
                            // Only the from-to forms read an end vector from the token list. The
                            // scale offset and scale-to forms get Vector3.one as end, and the
                            // others get Vector3.zero.
                            if (type == ANIMTYPE.MOVEFROMTO | type == ANIMTYPE.ROTFROMTO | type == ANIMTYPE.SCALEFROMTO)
                            {
                                a.end = parsevector3(splt[ii + 6], splt[ii + 7], splt[ii + 8], 13, 1171);
                            }
                            else if (type == ANIMTYPE.SCALEOFFSET || type == ANIMTYPE.SCALETO)
                            {
                                a.end = Vector3.one;
                            }
                            else
                            {
                                a.end = Vector3.zero;
                            }
                            // The first parsed command becomes the chain head in anims[i], and
                            // later ones are appended to the previous node. An action with no
                            // valid command leaves anims[i] null.
                            if (prevanim == null)
                            {
                                anims[i] = a;
                            }
                            else
                            {
                                prevanim.nextanim = a;
                            }
                            prevanim = a;
                            // Together with the loop's own increment, this skips exactly argscount
                            // tokens. A "mov" at index 0 makes parsing resume at index 9.
                            ii += argscount - 1;
                        }

                    }
                    else if (splt[ii] == "wait")
                    {
                        // "wait" needs one time argument after it.
                        if (ii + 1 + 1 > splt.Length)
                        {
                            UnityEngine.Debug.LogWarning("Incorrect format for animation " + data_animation.identifier + " " + splt[ii]);
                            continue;
                        }
                        var a = new AnimData()
                        {
                            type = ANIMTYPE.WAIT,
                            loop = data_animation.loop,
                            time = float.Parse(splt[ii + 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture),
                            applyto = data_animation.applytochild
                        };
                        if (prevanim == null)
                        {
                            anims[i] = a;
                        }
                        else
                        {
                            prevanim.nextanim = a;
                        }
                        prevanim = a;
                        ii += 1;
                    }
                    else if (splt[ii].EndsWith("able"))
                    {
                        if (ii + 2 + 1 > splt.Length)
                        {
                            UnityEngine.Debug.LogWarning("Incorrect format for animation " + data_animation.identifier + " " + splt[ii]);
                            continue;
                        }
                        var a = new AnimData()
                        {
                            type = splt[ii].StartsWith("ena") ? ANIMTYPE.ENABLE : ANIMTYPE.DISABLE,
                            childid = long.Parse(splt[ii + 1]),
                            loop = data_animation.loop,
                            time = float.Parse(splt[ii + 2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture),
                            applyto = data_animation.applytochild
                        };
                        if (prevanim == null)
                        {
                            anims[i] = a;
                        }
                        else
                        {
                            prevanim.nextanim = a;
                        }
                        prevanim = a;
                        ii += 2;
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("Animation parameter '" + splt[ii] + "' not recognized for " + data_animation.identifier);
                    }
                }
            }
            // Identifiers cannot collide here, because animationfeed is keyed by them.
            animationdata.Add(data_animation.identifier, anims);
        }













        ////////////////////PROCESS ALL PLANETS
        foreach (Data_Planet value in planetdata.Values)
        {
            // A planet with an empty or null formula gets "0". A formula that FormulaSolver
            // rejects is also replaced by "0" after a warning.
            if (value.formula == null || value.formula == "")
            {
                value.formula = "0";
            }
            var result = FormulaSolver.process(value.formula, false);
            if (result.isValid == false)
            {
                UnityEngine.Debug.LogWarning("Failed to compile the planet formula: " + value.formula
                    + " for planet:" + value.identifier + " ");
                value.formula = "0"; //disable this planet in game
            }
        }
        //PROCESS ALL ITEMS
        int i1 = 0;
        // itemsorderedbytabs collects item indices and itembytabsort their sort keys, filled side
        // by side. A taborder below 1 becomes 9999999 so those items sort last. Indices 0,1,2 with
        // taborders 5,0,2 give keys 5,9999999,2, and after the Array.Sort below the order is
        // 2,0,1.
        itemsorderedbytabs = new int[itemiddata.Count];
        int[] itembytabsort = new int[itemiddata.Count];
        foreach (Data_Item value in itemdata.Values)
        {
            itemsorderedbytabs[i1] = value.index;
            itembytabsort[i1++] = value.taborder < 1 ? 9999999 : value.taborder;
            // Rarity is capped at 11 and then clamped to the colors array, so a negative rarity
            // uses colors[0].
            if (value.rarity > 11)
            {
                value.rarity = 11;
            }
            value.color = colors[Mathf.Clamp(value.rarity, 0, colors.Length - 1)];
            // Items whose image identifier is unknown get the fallback sprite and a warning.
            if (imagedata.ContainsKey(value.imageidentifier))
            {
                value.sprite1 = imagedata[value.imageidentifier].sprite;
            }
            else
            {
                value.sprite1 = missingimage;
                UnityEngine.Debug.LogWarning("Missing sprite:" + value.imageidentifier + " for item " + value.identifier);
            }

            /////////////////PURGE DATA
            if (value.type == "build")
            {
                value.weapon = null;
                value.tools = null;
                value.projectile = null;
                value.consumable = null;
            }
            else if (value.type == "item" || value.type == "pda")
            {
                value.build = null;
                value.weapon = null;
                value.tools = null;
                value.projectile = null;
                value.consumable = null;
            }
            else if (value.type == "weapon" || value.type == "melee")
            {
                value.build = null;
                value.tools = null;
                value.projectile = null;
                value.consumable = null;
            }
            else if (value.type == "tool")
            {
                value.build = null;
                value.weapon = null;
                value.projectile = null;
                value.consumable = null;
            }
            else if (value.type == "projectile")
            {
                value.build = null;
                value.weapon = null;
                value.tools = null;
                value.consumable = null;
            }
            else if (value.type == "consumable")
            {
                value.build = null;
                value.weapon = null;
                value.tools = null;
                value.projectile = null;
            }
            //////////////FIX UP RETURNITEMS
            if (value.type == "consumable")
            {
                // Unknown give-back item ids are replaced with "invalid" and a warning is logged.
                for (int i2 = 0; i2 < value.consumable.giveitems.Length; i2++)
                {
                    if (!itemdata.ContainsKey(value.consumable.giveitems[i2]))
                    {
                        UnityEngine.Debug.LogWarning("Invalid returned item:" + value.consumable.giveitems[i2] + "  when consumming:" + value.identifier);
                        value.consumable.giveitems[i2] = "invalid";
                    }
                }
            }

            /////////////CHECK SEED DATA
            if (value.seeddata != null && value.seeddata.Length > 5)
            {
                try
                {
                    var args3 = value.seeddata.Split(';');
                    var seed = value._seeddata = new SeedInfo();
                    seed.growtime = int.Parse(args3[0]);
                    seed.stagemeshes = args3[1].Split(',');
                    var args4 = args3[2].Split(',');
                    seed.output = new SimpleItem[args4.Length / 2];
                    // With an odd number of parts the last lone id is ignored: "a,2,b" gives one
                    // output of a x2.
                    for (int i = 0; i < args4.Length - 1; i += 2)
                    {
                        seed.output[i / 2] = new SimpleItem()
                        {
                            type = itemdata[args4[i]].index,
                            size = int.Parse(args4[i + 1])
                        };
                    }
                    args4 = args3[3].Split(',');
                    seed.required = new SimpleItem[args4.Length / 2];
                    for (int i = 0; i < args4.Length - 1; i += 2)
                    {
                        seed.required[i / 2] = new SimpleItem()
                        {
                            type = itemdata[args4[i]].index,
                            size = int.Parse(args4[i + 1])
                        };
                    }
                    args4 = args3[4].Split(',');
                    seed.giveback = new SimpleItem[args4.Length / 2];
                    for (int i = 0; i < args4.Length - 1; i += 2)
                    {
                        seed.giveback[i / 2] = new SimpleItem()
                        {
                            type = itemdata[args4[i]].index,
                            size = int.Parse(args4[i + 1])
                        };
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as an unknown item key, a bad number or too few ';' parts,
                    // drops all seed data and demotes the item to "item". The purge above has
                    // already run by then, so the projectile, weapon and build checks below are
                    // skipped for it.
                    UnityEngine.Debug.LogError("Invalid seeddata for " + value.seeddata + " " + ex.Message + " " + ex.StackTrace);
                    value._seeddata = null;
                    value.seeddata = null;
                    value.type = "item";
                }
            }
            //////////////////////////CHECK PROJECTILE DATA
            if (value.type == "projectile")
            {
                // A projectile without a mesh gets no material, and one with an unknown mesh loses
                // both. With a valid mesh, a missing or unknown material falls back to "colors".
                // The particles name must be one of five listed values, or it is cleared.
                Data_Item_Projectile proj = value.projectile;
                if (proj.mesh == null)
                {
                    proj.material = null;
                }
                else if (!meshdata.ContainsKey(proj.mesh))
                {
                    UnityEngine.Debug.LogWarning("Invalid mesh " + proj.mesh + " for projectile: " + value.name);
                    proj.mesh = null;
                    proj.material = null;
                }
                else if (proj.material == null)
                {
                    proj.material = "colors";
                }
                else if (!materialdata.ContainsKey(proj.material))
                {
                    UnityEngine.Debug.LogWarning("Invalid material " + proj.material + " for projectile: " + value.name);
                    proj.material = "colors";
                }
                if (proj.particles != null && proj.particles.Length > 0 && proj.particles != "pressurize" && proj.particles != "rcs" && proj.particles != "flare" && proj.particles != "boost" && proj.particles != "trail")
                {
                    UnityEngine.Debug.LogWarning("Invalid particles for " + value.name + ", valid are: pressurize,rcs,flare,boost,trail");
                    proj.particles = null;
                }
            }
            ////////////////////////CHECK WEAPON DATA
            else if (value.type == "weapon")
            {
                // An empty givebackwhenempty is turned into null first, so only a non-empty name
                // that is not an item id produces a warning.
                if (value.weapon.givebackwhenempty != null && value.weapon.givebackwhenempty == "")
                {
                    value.weapon.givebackwhenempty = null;
                }
                if (value.weapon.givebackwhenempty != null && value.weapon.givebackwhenempty.Length > 0 && !itemdata.ContainsKey(value.weapon.givebackwhenempty))
                {
                    UnityEngine.Debug.LogWarning("Invalid givebackwhenempty " + value.weapon.givebackwhenempty + " for weapon: " + value.name);
                    value.weapon.givebackwhenempty = null;
                }
            }
            ////////////////////CHECK BUILD
            else if (value.type == "build")
            {
                // A build item with no build data, or with a build block that is not a block id,
                // is demoted to "item". It therefore never reaches later code as "build" without a
                // valid block.
                if (value.build == null)
                {
                    value.type = "item";
                    UnityEngine.Debug.LogWarning("Item " + value.name + " is of type build but build data not present.");
                }
                else if (!blockdata.ContainsKey(value.build.buildblock))
                {
                    UnityEngine.Debug.LogWarning("Invalid build block " + (value.build.buildblock != null ? value.build.buildblock : "") + " for item " + value.name);
                    value.type = "item";
                    value.build = null;
                }
            }
        }
        // Sorts the keys and reorders the item indices in step with them, so itemsorderedbytabs
        // ends up in tab order.
        Array.Sort(itembytabsort, itemsorderedbytabs);

        foreach (Data_Recipe recipe in recipedata.Values)
        {
            // Null ingredient arrays become empty arrays. A length mismatch only logs a warning,
            // and a missing count later becomes 0.
            if (recipe.ingredients == null)
            {
                recipe.ingredients = new string[0];
                UnityEngine.Debug.LogWarning("Missing ingredients for " + recipe.identifier);
            }
            if (recipe.ingredientcount == null)
            {
                recipe.ingredientcount = new int[0];
                UnityEngine.Debug.LogWarning("Missing ingredient counts for " + recipe.identifier);
            }
            if (recipe.ingredientcount.Length != recipe.ingredients.Length)
            {
                UnityEngine.Debug.LogWarning("Ingredients and ingredient counts don't match for " + recipe.identifier);
            }

            // Additional output format: type;min,max,chance
            if (recipe.additionaloutput != null)
            {
                // Each entry is split on ';' only. Parts 1 and 2 become min and max when at least
                // three parts exist, and part 3 becomes chance when four exist. So "ore;1;3;50"
                // gives 1 to 3 at 50, and "ore" alone gives 1 to 1 at 100.
                recipe._additionaloutput = new Additionalingred[recipe.additionaloutput.Length];
                for (int inga = 0; inga < recipe.additionaloutput.Length; inga++)
                {
                    var args3 = recipe.additionaloutput[inga].Split(';');
                    if (!itemdata.ContainsKey(args3[0]))
                    {
                        UnityEngine.Debug.LogWarning("Invalid additional output " + args3[0] + " for " + recipe.identifier);
                        recipe.additionaloutput[inga] = "null";
                        // An unknown output item gets type 0 and its source string becomes "null".
                        // Its min, max and chance keep their default values.
                        recipe._additionaloutput[inga].type = 0;
                    }
                    else
                    {
                        recipe._additionaloutput[inga].type = itemdata[args3[0]].index;
                        if (args3.Length > 2)
                        {
                            recipe._additionaloutput[inga].min = int.Parse(args3[1]);
                            recipe._additionaloutput[inga].max = int.Parse(args3[2]);
                        }
                        else
                        {
                            recipe._additionaloutput[inga].min = 1;
                            recipe._additionaloutput[inga].max = 1;
                        }
                        if (args3.Length > 3)
                        {
                            recipe._additionaloutput[inga].chance = int.Parse(args3[3]);
                        }
                        else
                        {
                            recipe._additionaloutput[inga].chance = 100;
                        }
                    }
                }
            }
            if (recipe.craftlocations == null)
            {
                recipe.craftlocations = new string[0];
            }
            // blocks1 and blocks2 are renamed to blocksenergy and blocksplayer before the tab
            // lookup. An unknown tab is logged as an error and mapped to index 0 under the name
            // "unknown".
            if (recipe.tab == "blocks1")
            {
                recipe.tab = "blocksenergy";
            }
            if (recipe.tab == "blocks2")
            {
                recipe.tab = "blocksplayer";
            }
            if (craftingtabdata.ContainsKey(recipe.tab))
            {
                recipe.tabindex = craftingtabdata[recipe.tab].tabindex;
            }
            else
            {
                UnityEngine.Debug.LogError("Invalid tab name:" + recipe.tab + "(" + recipe.output + ")");
                recipe.tabindex = 0;
                recipe.tab = "unknown";
            }

            // The output index is resolved only for recipes with at least one craft location, and
            // the others keep their default outp. An unknown output becomes "invalid", which must
            // then be an item id for the lookup that follows.
            if (recipe.craftlocations.Length != 0)
            {
                if (!itemdata.ContainsKey(recipe.output))
                {
                    UnityEngine.Debug.LogWarning("Invalid output:" + recipe.output + " for recipe:" + recipe.identifier);
                    recipe.output = "invalid";
                }
                recipe.outp = itemdata[recipe.output].index;
                // Every craft location other than "handcraft" must be a block id, and that block
                // is marked as a crafter.
                for (int i3 = 0; i3 < recipe.craftlocations.Length; i3++)
                {
                    if (recipe.craftlocations[i3] != "handcraft")
                    {
                        if (blockdata.ContainsKey(recipe.craftlocations[i3]))
                        {
                            blockdata[recipe.craftlocations[i3]].iscrafter = true;
                        }
                        else
                        {
                            UnityEngine.Debug.LogWarning("Invalid craft location:" + recipe.craftlocations[i3] + " for recipe " + recipe.identifier);
                        }
                    }
                }
            }
            // Unknown ingredients become "invalid" before the lookup. When the count array is
            // shorter than the ingredient list, the extra ingredients get a count of 0.
            recipe.ingred = new Ingredient[recipe.ingredients.Length];
            for (int inga = 0; inga < recipe.ingredients.Length; inga++)
            {

                if (!itemdata.ContainsKey(recipe.ingredients[inga]))
                {
                    UnityEngine.Debug.LogWarning("Invalid ingredient:" + recipe.ingredients[inga] + " for recipe:" + recipe.identifier);
                    recipe.ingredients[inga] = "invalid";
                }
                recipe.ingred[inga] = new Ingredient()
                {
                    type = itemdata[recipe.ingredients[inga]].index,
                    count = inga < recipe.ingredientcount.Length ? recipe.ingredientcount[inga] : 0,
                };
            }
        }
        // Links each grid that names an associated item to the item object. Grids with no item are
        // skipped quietly, and grids naming an unknown item are skipped with a warning.
        using (var grid = griddata.Values.GetEnumerator())
        {
            while (grid.MoveNext())
            {
                var gridforeach = grid.Current;
                if (gridforeach.associateditem == null)
                {
                    continue;
                }
                if (!itemdata.ContainsKey(gridforeach.associateditem))
                {
                    UnityEngine.Debug.LogWarning("Missing item for grid " + gridforeach.printname + ":" + gridforeach.associateditem);
                    continue;
                }
                gridforeach._associateditem = itemdata[gridforeach.associateditem];
            }
        }
        // Groups come from the parallel arrays groupfeed1 (names) and groupfeed2 (ids), and both
        // maps share the same GroupData object. A repeated name or id makes Add throw.
        groupnames = new Dictionary<string, GroupData>();
        groupids = new Dictionary<int, GroupData>();
        for (int i = 0; i < groupfeed1.Length; i++)
        {
            var a = new GroupData();
            a.id = groupfeed2[i];
            a.blockids = new List<int>();
            groupnames.Add(groupfeed1[i], a);
            groupids.Add(groupfeed2[i], a);
        }
        // The two scratch lists are reused for every block and cleared after each synthesized
        // upgrade recipe. The ToArray calls copy their contents first, so clearing them does not
        // affect the built recipe.
        upgradeadjacentdata = new Dictionary<int, IntAndVector3IntArray>();
        var blockrecipe1list = new List<Ingredient>(4);
        var blockrecipe1outlist = new List<Additionalingred>(4);
        foreach (var block in blockdata.Values)
        {
            // maxblockindex only grows and is not reset here, so it holds the highest index seen
            // across this and earlier loads.
            if (maxblockindex < block.index)
            {
                maxblockindex = block.index;
            }
            // An unknown group is logged as an error and cleared to "", so the block is not added
            // to any group.
            if (block.group != null && block.group.Length > 0 && !groupnames.ContainsKey(block.group))
            {

                UnityEngine.Debug.LogError("Invalid block group:" + block.identifier + "=>" + block.group);
                block.group = "";
            }
            if (block.group != null && block.group.Length > 0)
            {
                groupnames[block.group].blockids.Add(block.index);
            }
            // Weapon data is kept only when an ammo grid is named. Otherwise the whole
            // blockweapondata is set to null. An unknown secondary grid becomes 0, an unknown ammo
            // item falls back to "bullet33mm", and the range comes from the ammo's projectile data
            // when it has any.
            if (block.blockweapondata != null && block.blockweapondata.ammogrid != null)
            {
                if (!griddata.ContainsKey(block.blockweapondata.ammogrid))
                {
                    block.blockweapondata._ammogrid = 8; //set as magazine by default
                    UnityEngine.Debug.LogWarning("Invalid ammo grid for block " + block.blockweapondata.ammogrid);
                }
                else
                {
                    block.blockweapondata._ammogrid = griddata[block.blockweapondata.ammogrid].id;
                }
                if (!griddata.ContainsKey(block.blockweapondata.ammogridsecondary))
                {
                    block.blockweapondata._ammogridsecondary = 0;
                }
                else
                {
                    block.blockweapondata._ammogridsecondary = griddata[block.blockweapondata.ammogridsecondary].id;
                }
                if (!itemdata.ContainsKey(block.blockweapondata.ammoitem))
                {
                    block.blockweapondata._ammoitem = itemdata["bullet33mm"];
                    UnityEngine.Debug.LogWarning("Invalid ammo item for block " + block.blockweapondata.ammoitem);
                }
                else
                {
                    block.blockweapondata._ammoitem = itemdata[block.blockweapondata.ammoitem];
                }
                var ammoitem = block.blockweapondata._ammoitem;
                if (ammoitem.projectile != null)
                {
                    block.blockweapondata.maxrange = ammoitem.projectile.range;
                }
            }
            else
            {
                block.blockweapondata = null;
            }
            // Converts the float array to a Vector3 and uses 0 for missing parts, so [1,2] becomes
            // (1,2,0). The array is then set to null, so the conversion runs only once for each
            // block object.
            if (block.rcsthrustpos != null)
            {
                float[] thrpos = block.rcsthrustpos;
                block._rcsthrustpos = new Vector3(thrpos.Length > 0 ? thrpos[0] : 0, thrpos.Length > 1 ? thrpos[1] : 0, thrpos.Length > 2 ? thrpos[2] : 0);
                block.rcsthrustpos = null;
            }
            // Only the first ';' part of spawnondestroy is checked, and it must be a block id.
            if (block.spawnondestroy != null && block.spawnondestroy.Length > 0 && !blockdata.ContainsKey(block.spawnondestroy.Split(';')[0]))
            {
                UnityEngine.Debug.LogError("Invalid destroyto block:" + block.identifier + "=>" + block.spawnondestroy);
                block.spawnondestroy = null;
            }
            // Position lists are flat x,y,z triples, so their length must be a multiple of 3. A
            // box has exactly six values: x, y, z, sx, sy, sz.
            if (block.outsidepos != null && block.outsidepos.Length % 3 != 0)
            {
                UnityEngine.Debug.LogWarning("Incorrect dimmension count for outside pos array for block:" + block.name);
                block.outsidepos = null;
            }
            if (block.insidepos != null && block.insidepos.Length % 3 != 0)
            {
                UnityEngine.Debug.LogWarning("Incorrect dimmension count for inside pos array for block:" + block.name);
                block.insidepos = null;
            }
            if (block.insideposbox != null && block.insideposbox.Length != 6)
            {
                UnityEngine.Debug.LogWarning("Incorrect dimmension count for inside pos box for block:" + block.name);
                block.insideposbox = null;
            }
            if (block.outsideposbox != null && block.outsideposbox.Length != 6)
            {
                UnityEngine.Debug.LogWarning("Incorrect dimmension count for outside pos box for block:" + block.name);
                block.outsideposbox = null;
            }
            // A valid inside box replaces insidepos with every cell it covers, x outermost and z
            // innermost. The box [0,0,0,2,1,1] gives insidepos [0,0,0, 1,0,0]. A size below 1 only
            // logs a warning and leaves insidepos as it was.
            if (block.insideposbox != null)
            {
                var x = block.insideposbox[0];
                var y = block.insideposbox[1];
                var z = block.insideposbox[2];
                var sx = block.insideposbox[3];
                var sy = block.insideposbox[4];
                var sz = block.insideposbox[5];
                if (sx < 1 || sy < 1 || sz < 1)
                {
                    UnityEngine.Debug.LogWarning("Can't have dimmensions for inside pos box be <1");
                }
                else
                {

                    block.insidepos = new int[sx * sy * sz * 3];
                    int ii = 0;
                    for (int ix = x; ix < x + sx; ix++)
                    {
                        for (int iy = y; iy < y + sy; iy++)
                        {
                            for (int iz = z; iz < z + sz; iz++)
                            {

                                block.insidepos[ii] = ix;
                                block.insidepos[ii + 1] = iy;
                                block.insidepos[ii + 2] = iz;
                                ii += 3;
                            }
                        }
                    }
                }
            }

            // The outside box expands into outsidepos in the same way and replaces any list given
            // directly.
            if (block.outsideposbox != null)
            {
                var x = block.outsideposbox[0];
                var y = block.outsideposbox[1];
                var z = block.outsideposbox[2];
                var sx = block.outsideposbox[3];
                var sy = block.outsideposbox[4];
                var sz = block.outsideposbox[5];
                if (sx < 1 || sy < 1 || sz < 1)
                {
                    UnityEngine.Debug.LogWarning("Can't have dimmensions for outside pos box be <1");
                }
                else
                {

                    block.outsidepos = new int[sx * sy * sz * 3];
                    int ii = 0;
                    for (int ix = x; ix < x + sx; ix++)
                    {
                        for (int iy = y; iy < y + sy; iy++)
                        {
                            for (int iz = z; iz < z + sz; iz++)
                            {

                                block.outsidepos[ii] = ix;
                                block.outsidepos[ii + 1] = iy;
                                block.outsidepos[ii + 2] = iz;
                                ii += 3;
                            }
                        }
                    }
                }
            }
            // The comma list of item ids becomes item indices. A single unknown id drops the whole
            // list, both the string and the index array.
            if (block.equipitemfriendly != null && block.equipitemfriendly.Length > 0)
            {
                var args1 = block.equipitemfriendly.Split(',');
                block._equipitemfriendly = new int[args1.Length];
                for (int i = 0; i < args1.Length; i++)
                {
                    if (itemdata.ContainsKey(args1[i]))
                    {
                        block._equipitemfriendly[i] = itemdata[args1[i]].index;
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("Invalid item for equipitemfriendly for " + block.identifier + ":" + args1[i]);
                        block._equipitemfriendly = null;
                        block.equipitemfriendly = null;
                        break;
                    }
                }
            }
            if (block.equipitemhostile != null && block.equipitemhostile.Length > 0)
            {
                var args1 = block.equipitemhostile.Split(',');
                block._equipitemhostile = new int[args1.Length];
                for (int i = 0; i < args1.Length; i++)
                {
                    if (itemdata.ContainsKey(args1[i]))
                    {
                        block._equipitemhostile[i] = itemdata[args1[i]].index;
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("Invalid item for equipitemhostile for " + block.identifier + ":" + args1[i]);
                        block._equipitemhostile = null;
                        block.equipitemhostile = null;
                        break;
                    }
                }
            }
            // An unknown pickup item is cleared with a warning.
            if (block.pickupitem != null && block.pickupitem.Length > 0)
            {
                if (!itemdata.ContainsKey(block.pickupitem))
                {
                    UnityEngine.Debug.LogWarning("Invalid pickupitem:" + block.pickupitem + " for block:" + block.name);
                    block.pickupitem = null;
                }
            }

            //=======================================================
            if (block.disassemblerecipeid != null)
            {
                // An empty id is treated as null, an unknown id is cleared with a warning, and a
                // valid one links the recipe object.
                if (block.disassemblerecipeid.Length == 0)
                {
                    block.disassemblerecipeid = null;
                }
                else
                {
                    if (!recipedata.ContainsKey(block.disassemblerecipeid))
                    {
                        UnityEngine.Debug.LogWarning("Invalid disassemblerecipeid: " + block.disassemblerecipeid + " for block " + block.identifier);
                        block.disassemblerecipeid = null;
                    }
                    else
                    {
                        block.disassemblerecipe = recipedata[block.disassemblerecipeid];
                    }
                }
            }

            if (block.upgraderecipeid != null)
            {
                if (block.upgraderecipeid.Length == 0)
                {
                    block.upgraderecipeid = null;
                }
                else if (!block.upgraderecipeid.Contains(","))
                {
                    if (!recipedata.ContainsKey(block.upgraderecipeid))
                    {
                        UnityEngine.Debug.LogWarning("Invalid upgraderecipeid: " + block.upgraderecipeid + " for block " + block.identifier);
                        block.upgraderecipeid = null;
                    }
                    else
                    {
                        block.upgraderecipe = recipedata[block.upgraderecipeid];
                    }
                }
                else
                {
                    //TWO recipe approach, A - B, recipe minus recipe
                    var received = block.upgraderecipeid.Split(',');
                    if (!recipedata.ContainsKey(received[0]))
                    {
                        UnityEngine.Debug.LogWarning("Invalid upgrade recipe differential 1: " + received[0] + " for block " + block.identifier);
                        block.upgraderecipeid = null;
                    }
                    else if (!recipedata.ContainsKey(received[1]))
                    {
                        UnityEngine.Debug.LogWarning("Invalid upgrade recipe differential 2: " + received[1] + " for block " + block.identifier);
                        block.upgraderecipeid = null;
                    }
                    else
                    {
                        var ar1 = recipedata[received[0]];
                        var ar2 = recipedata[received[1]];
                        // Each ingredient of one recipe subtracts every matching entry in the
                        // other, so a type listed twice is counted twice. Only positive remainders
                        // are kept.
                        foreach (var cra1 in ar1.ingred)
                        {
                            var count = cra1.count;
                            foreach (var cra2 in ar2.ingred)
                            {
                                if (cra1.type == cra2.type)
                                {
                                    count -= cra2.count;
                                }
                            }
                            if (count > 0)
                            {
                                blockrecipe1list.Add(new Ingredient()
                                {
                                    type = cra1.type,
                                    count = count,
                                });
                            }
                        }
                        foreach (var cra2 in ar2.ingred)
                        {
                            int count = cra2.count;
                            foreach (var cra1 in ar1.ingred)
                            {
                                if (cra2.type == cra1.type)
                                {
                                    count -= cra1.count;
                                }
                            }
                            if (count > 0)
                            {
                                blockrecipe1outlist.Add(new Additionalingred() { type = cra2.type, min = count, max = count, chance = 100 });
                            }
                        }
                        // The built recipe sets only ingred, output (A's output) and additional
                        // outputs. It is not added to recipedata.
                        block.upgraderecipe = new Data_Recipe()
                        {
                            ingred = blockrecipe1list.ToArray(),
                            output = ar1.output,
                            _additionaloutput = blockrecipe1outlist.ToArray(),
                        };
                        blockrecipe1list.Clear();
                        blockrecipe1outlist.Clear();
                    }
                }
            }


            // The block's own dismantle recipe is converted here with the same null handling as
            // recipes. Counts are read at the same index as the ingredients, and unknown items
            // leave their slot unset after an error log.
            var recipe = block.dismantlerecipe;
            if (recipe.ingredients == null)
            {
                recipe.ingredients = new string[0];
            }
            if (recipe.ingredientcount == null)
            {
                recipe.ingredientcount = new int[0];
            }
            if (recipe.ingredientcount.Length != recipe.ingredients.Length)
            {
                UnityEngine.Debug.LogWarning("Ingredients and ingredient counts don't match for " + block.name);
            }
            recipe.ingred = new Ingredient[recipe.ingredients.Length];
            for (int i = 0; i < recipe.ingredients.Length; i++)
            {
                if (itemdata.ContainsKey(recipe.ingredients[i]))
                {
                    recipe.ingred[i] = new Ingredient()
                    {
                        type = itemdata[recipe.ingredients[i]].index,
                        count = recipe.ingredientcount[i]
                    };
                    continue;
                }
                else
                {
                    UnityEngine.Debug.LogError("Invalid item in dismantle recipe for block:" + block.identifier);
                }
            }
            ///////////////=======================================

            if (block.scraprecipeid != null)
            {
                // A valid scrap recipe then replaces dismantlerecipe with the shared object from
                // recipedata, whose ingred was already built in the recipe pass.
                if (block.scraprecipeid.Length == 0)
                {
                    block.scraprecipeid = null;
                }
                else
                {
                    if (!recipedata.ContainsKey(block.scraprecipeid))
                    {
                        UnityEngine.Debug.LogWarning("Invalid scraprecipeid: " + block.scraprecipeid + " for block " + block.identifier);
                        block.scraprecipeid = null;
                    }
                    else
                    {
                        block.dismantlerecipe = recipedata[block.scraprecipeid];
                    }
                }
            }
            // Format: "target;x;y;z;x;y;z..." where each triple is a cell offset. The required
            // count is the number of offsets plus one, so three offsets give "Place 4 in a square
            // formation". Counts other than 2, 3 and 4 leave the shape word empty.
            if (block.upgradeadjacent != null && block.upgradeadjacent.Length > 0)
            {
                var args1 = block.upgradeadjacent.Split(';');
                if (!blockdata.ContainsKey(args1[0]))
                {
                    UnityEngine.Debug.LogWarning("Missing upgrade adjacent upgrade block:" + args1[0] + " for block:" + block.name);
                }
                else
                {
                    var object1 = new IntAndVector3IntArray()
                    {
                        index1 = block.index,
                        index2 = blockdata[args1[0]].index,
                        array = new Vector3Int[(args1.Length - 1) / 3]
                    };
                    for (int i = 1; i < args1.Length; i += 3)
                    {
                        object1.array[(i - 1) / 3] = new Vector3Int(int.Parse(args1[i]), int.Parse(args1[i + 1]), int.Parse(args1[i + 2]));
                    }
                    upgradeadjacentdata.Add(block.index, object1);
                    var req = object1.array.Length + 1;
                    block.upgradeadjacentprint = "Upgrade: Place " + req + " in a "
                        + (req == 4 ? "square" : (req == 3 ? "triangle" : (req == 2 ? "line" : "")))
                        + " formation to upgrade to " + blockdata[args1[0]].name;
                }
            }



        }

        foreach (var gmode in gametypedata.Values)
        {
            // Null or mismatched starting arrays are both reset to empty. Unknown item ids are
            // kept in place as "null", so later code must handle that name.
            if (gmode.startingitems == null || gmode.startingitemcount == null)
            {
                gmode.startingitems = new string[0];
                gmode.startingitemcount = new int[0];
                UnityEngine.Debug.LogWarning("Invalid starting item array for " + gmode.identifier);
            }
            if (gmode.startingitems.Length != gmode.startingitemcount.Length)
            {
                gmode.startingitems = new string[0];
                gmode.startingitemcount = new int[0];
                UnityEngine.Debug.LogWarning("Starting items arrays should have the same length for " + gmode.identifier);
            }
            for (int i = 0; i < gmode.startingitems.Length; i++)
            {
                if (itemdata.ContainsKey(gmode.startingitems[i]) == false)
                {
                    UnityEngine.Debug.LogWarning("Invalid starting item " + gmode.startingitems[i] + " for " + gmode.identifier);
                    gmode.startingitems[i] = "null";
                }
            }
            // An unknown starting mission is cleared to "".
            if (gmode.startingmission != null && gmode.startingmission.Length > 0 && !missiondata.ContainsKey(gmode.startingmission))
            {
                UnityEngine.Debug.LogWarning("Invalid starting mission " + gmode.startingmission + " for " + gmode.identifier);
                gmode.startingmission = "";
            }

            // An unknown player ship is cleared to "", and the warning appears only when the name
            // was not empty.
            if (designdata.ContainsKey(gmode.playership) == false)
            {
                if (gmode.playership.Length > 0)
                {
                    UnityEngine.Debug.LogWarning("Invalid starting ship " + gmode.playership + " for " + gmode.identifier);
                }
                gmode.playership = "";
            }
            // A single unknown entry replaces the whole list with one default class name. The
            // planet base and wreck lists below follow the same rule.
            if (gmode.stationclasses != null && gmode.stationclasses.Length > 0)
            {
                var arg1 = gmode.stationclasses.Split(',');
                for (int i = 0; i < arg1.Length; i++)
                {
                    if (!designdata.ContainsKey(arg1[i]))
                    {
                        UnityEngine.Debug.LogWarning("Invalid station class " + arg1[i] + " for " + gmode.identifier);
                        gmode.stationclasses = "spacestation";
                        break;
                    }
                }
            }

            if (gmode.planetbaseclasses != null && gmode.planetbaseclasses.Length > 0)
            {
                var arg1 = gmode.planetbaseclasses.Split(',');
                for (int i = 0; i < arg1.Length; i++)
                {
                    if (!designdata.ContainsKey(arg1[i]))
                    {
                        UnityEngine.Debug.LogWarning("Invalid planet base class " + arg1[i] + " for " + gmode.identifier);
                        gmode.planetbaseclasses = "base1";
                        break;
                    }
                }
            }
            if (gmode.wreckageclasses != null && gmode.wreckageclasses.Length > 0)
            {
                var arg1 = gmode.wreckageclasses.Split(',');
                for (int i = 0; i < arg1.Length; i++)
                {
                    if (!designdata.ContainsKey(arg1[i]))
                    {
                        UnityEngine.Debug.LogWarning("Invalid wreck class " + arg1[i] + " for " + gmode.identifier);
                        gmode.wreckageclasses = "wreckage1";
                        break;
                    }
                }
            }
            // waveshipscores has the form "class:score;class:score". Entries without exactly one
            // ':' are skipped, and a non-numeric score throws. The swap loop sorts scores from
            // highest to lowest, so "a:10;b:40" becomes b:40, then a:10.
            var shipscores = gmode.waveshipscores == null || gmode.waveshipscores.Length == 0 ? new string[0] : gmode.waveshipscores.Split(';');
            List<IntString> listforscores = new List<IntString>();
            foreach (var item in shipscores)
            {
                var splitss = item.Split(':');
                if (splitss.Length != 2)
                {
                    UnityEngine.Debug.LogWarning("Invalid ship spawn formula: " + gmode.waveshipscores);
                    continue;
                }
                listforscores.Add(new IntString() { s = splitss[0], i = int.Parse(splitss[1]) });
            }
            for (int i = 0; i < listforscores.Count; i++)
            {
                for (int ii = i + 1; ii < listforscores.Count; ii++)
                {
                    if (listforscores[i].i < listforscores[ii].i)
                    {
                        var temp = listforscores[i];
                        listforscores[i] = listforscores[ii];
                        listforscores[ii] = temp;
                    }
                }
            }

            gmode._shipscores = listforscores.ToArray();
            // wavescores is a comma list of integers. The result always has at least one element,
            // so an empty string gives [0].
            var workwaves = gmode.wavescores == null || gmode.wavescores.Length == 0 ? new string[0] : gmode.wavescores.Split(',');
            var numberscores = new int[Mathf.Max(1, workwaves.Length)];
            for (int i = 0; i < workwaves.Length; i++)
            {
                numberscores[i] = int.Parse(workwaves[i]);
            }
            gmode._sectorscores = numberscores;
        }


        //DESTROY TEMPLATE OBJECTS 
        for (int i = 1; i < refs.menu.gametypetemplate.transform.parent.childCount; i++)
        {
            UnityEngine.Object.Destroy(refs.menu.gametypetemplate.transform.parent.GetChild(i).gameObject);
        }
        // Each game type that is not hidden gets a button cloned from the template. Clicking it
        // passes the identifier to canvctrl.setgametype.
        foreach (var key in gametypedata.Values)
        {
            var gtype = key;
            if (gtype.hidden)
            {
                continue;
            }
            UnityEngine.GameObject done = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(refs.menu.gametypetemplate, refs.menu.gametypetemplate.transform.parent);
            done.SetActive(true);
            done.name = gtype.identifier;
            done.GetComponent<UnityEngine.UI.Image>().color = UnityEngine.Color.white;
            done.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
            {
                canvctrl.setgametype(gtype.identifier);
            });
            done.transform.GetChild(0).gameObject.GetComponent<UnityEngine.UI.Text>().text = gtype.name;
        }
        for (int i = 1; i < refs.menu.manualpdatemplate.transform.parent.childCount; i++)
        {
            UnityEngine.Object.Destroy(refs.menu.manualpdatemplate.transform.parent.GetChild(i).gameObject);
        }
        for (int i = 1; i < refs.menu.manualmenutemplate.transform.parent.childCount; i++)
        {
            UnityEngine.Object.Destroy(refs.menu.manualmenutemplate.transform.parent.GetChild(i).gameObject);
        }
        //ADD MANUAL ENTRIES TO PDA AND MENU
        foreach (var val in manualentrydata.Values)
        {
            var temp1 = val;
            UnityEngine.GameObject done = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(refs.menu.manualpdatemplate, refs.menu.manualpdatemplate.transform.parent);
            done.SetActive(true);
            done.transform.GetChild(0).gameObject.GetComponent<UnityEngine.UI.Text>().text = temp1.title;
            done.transform.GetChild(1).gameObject.GetComponent<UnityEngine.UI.Text>().text = temp1.text;
            GameObject done2 = UnityEngine.Object.Instantiate(refs.menu.manualmenutemplate, refs.menu.manualmenutemplate.transform.parent);
            done2.SetActive(true);
            done2.transform.GetChild(0).gameObject.GetComponent<Text>().text = temp1.title;
            done2.transform.GetChild(1).gameObject.GetComponent<Text>().text = temp1.text;
        }
        //CRAFTINGTAB CREATION
        var craftingtemp = refs.ui.crafttabtemplate;
        var craftingparent = craftingtemp.transform.parent;
        // Tabs are created in craftingtabiddata order, which is the sorted tabindex order, so the
        // on-screen order matches the indices recipes use.
        OtherExtensions.destroyChildrenExceptFirst(craftingparent);
        foreach (var tab in craftingtabiddata)
        {
            GameObject tog = UnityEngine.Object.Instantiate<GameObject>(craftingtemp, craftingparent);
            Transform gotr = tog.transform;
            tab.tabgo = tog;
            tog.SetActive(true);
            var image = tog.transform.GetChild(0).GetComponent<Image>();
            Transform imgtr = image.transform;
            // A tab colour is applied only when tabcolors has the name. An unknown image also
            // resets the tab's image id to the fallback identifier.
            if (tab.color.Length > 0 && tabcolors.ContainsKey(tab.color))
            {
                image.color = tabcolors[tab.color];
            }
            if (!imagedata.ContainsKey(tab.image))
            {
                tab.image = "i_119_unknownitem";
                tog.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = missingimage;
            }
            else
            {
                tog.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = imagedata[tab.image].sprite;
            }
            // The cloned template may already carry trigger entries, so they are cleared before
            // the three handlers are added. Hover shows the tab name 15 units below the tab and
            // scales its icon to 1.25. Exit hides the name and resets the scale, and click selects
            // the tab by tabindex.
            var trigger = tog.GetComponent<EventTrigger>();
            if (trigger == null)
            {
                trigger = tog.AddComponent<EventTrigger>();
            }
            trigger.triggers.Clear();


            var ea1 = new EventTrigger.Entry();
            ea1.eventID = EventTriggerType.PointerEnter;
            ea1.callback.AddListener((data) =>
            {
                refs.ui.craftingitemdescription.transform.position = gotr.position + new Vector3(0, -15, 0);
                refs.ui.craftingitemdescription.SetActive(true);
                refs.ui.craftingitemdescription.GetComponent<Text>().text = tab.printname;
                imgtr.localScale = new Vector3(1.25f, 1.25f, 1.25f);
            });
            trigger.triggers.Add(ea1);

            var ea2 = new EventTrigger.Entry();
            ea2.eventID = EventTriggerType.PointerExit;
            ea2.callback.AddListener((data) =>
            {
                refs.ui.craftingitemdescription.SetActive(false);
                imgtr.localScale = new Vector3(1, 1, 1);
            });
            trigger.triggers.Add(ea2);

            var ea3 = new EventTrigger.Entry();
            ea3.eventID = EventTriggerType.PointerClick;
            ea3.callback.AddListener((data) =>
            {
                canvctrl.setcrafttab(tab.tabindex);
            });
            trigger.triggers.Add(ea3);
        }

        subsystweap = new List<int>();
        subsystengi = new List<int>();
        subsystsh = new List<int>();

        // Blocks are sorted into the shield, weapon and engine lists by index. Other subsystem
        // names are ignored.
        foreach (Data_Block data_Block in blockdata.Values)
        {
            if (data_Block.subsystem != null && data_Block.subsystem.Length > 0)
            {
                if (data_Block.subsystem == "shields")
                {
                    subsystsh.Add(data_Block.index);
                }
                else if (data_Block.subsystem == "weapons")
                {
                    subsystweap.Add(data_Block.index);
                }
                else if (data_Block.subsystem == "engines")
                {
                    subsystengi.Add(data_Block.index);
                }
            }
        }

        canvctrl.updatecreative();

        // "None" is shown unless modnames is longer than one character.
        refs.menu.modtextpanel.text = moddata.modnames.Length > 1 ? moddata.modnames : "None";
        // Each mesh is renamed to its dictionary key. A Mesh object stored under several keys,
        // such as the shared invalid mesh, ends up named after whichever key is enumerated last.
        foreach (var mesh in meshdata)
        {
            mesh.Value.name = mesh.Key;
        }

        var ship = refs.ui.designcreativetemplate;
        var pda = refs.ui.designpdatemplate;
        // Entries 0 and 4 are section headers (i % 4 == 0) with their button hidden. Entries 1 to
        // 3 call creativevehicle with the lowercase label, for example "escape pod". The ships
        // header is tinted cyan and the others green.
        string[] vehcls = new string[] { "<size=28>\tVEHICLES</size>", "ROVER", "FIGHTER", "ESCAPE POD", "<size=28>\tSHIPS</size>", };
        //remove previous templates
        for (int i = 1; i < ship.transform.parent.childCount; i++)
        {
            UnityEngine.Object.Destroy(ship.transform.parent.GetChild(i).gameObject);
        }
        for (int i = 1; i < pda.transform.parent.childCount; i++)
        {
            UnityEngine.Object.Destroy(pda.transform.parent.GetChild(i).gameObject);
        }
        //separators for shpis
        for (int i = 0; i < vehcls.Length; i++)
        {
            UnityEngine.GameObject done1 = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(ship, ship.transform.parent);
            done1.SetActive(true);
            done1.name = "!GN0RE-" + vehcls[i];
            done1.GetComponent<UnityEngine.UI.Image>().color = (i == 4) ? new Color() { r = 0, g = 0.9098039f, b = 1, a = 1 } : new Color() { r = 0, g = 1, b = 0, a = 1 };
            done1.transform.GetChild(0).gameObject.GetComponent<UnityEngine.UI.Text>().text = vehcls[i];
            if (i % 4 == 0)
            {
                done1.transform.GetChild(1).gameObject.SetActive(false);
            }
            else
            {
                string tempst10 = vehcls[i].ToLower();
                done1.transform.GetChild(1).gameObject.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { plctrl.creativevehicle(tempst10); });
            }
            done1.transform.GetChild(2).gameObject.SetActive(false);
        }
        foreach (var key in designdata)
        {
            appendshiptoshiptocreativelist(key.Value);
        }

        // Ship files from the Ships folder are parsed as Data_Shipclass JSON, with a as the file
        // name and b as the text. A file is added only when its shipclass is not already taken, so
        // vanilla and mod designs win over files.
        if (directoryexists("Ships"))
        {
            var files = readshipfiles();
            foreach (var item in files)
            {
                var ship1 = JsonUtility.FromJson<Data_Shipclass>(item.b);
                ship1.isexternalfile = true;
                ship1._filename = item.a;
                if (!designdata.ContainsKey(ship1.shipclass))
                {
                    designdata.Add(ship1.shipclass, ship1);
                    appendshiptoshiptocreativelist(ship1);
                }
            }
        }
        foreach (var design in designdata.Values)
        {
            // An empty design falls back to newdesign, which is then cleared. With neither present
            // the design is set to "" and a warning is logged.
            if (design.design == null || design.design.Length == 0)
            {
                if (design.newdesign != null && design.newdesign.Length > 0)
                {
                    design.design = design.newdesign;
                    design.newdesign = null;
                }
                else
                {
                    design.design = "";
                }
            }
            if (design.design.Length == 0)
            {
                design.design = "";
                UnityEngine.Debug.LogWarning("Ship class has no rooms!!!, add some.... :" + design.shipclass);
            }
        }
        pdactrl.designer_updateshiplist();
        // Only loadresources_blocks is timed, and the result is returned to the caller.
        var sw = Stopwatch.StartNew();
        loadresources_blocks();
        sw.Stop();
        int r = (int)sw.ElapsedMilliseconds;


        // All of these material names must exist in materialdata or the lookup throws. The array
        // order sets which button material each index selects.
        refs.mat.lightmaterial[0] = materialdata["colors"];
        refs.mat.bntmat = new Material[] {
            materialdata["consbtn1"],
            materialdata["consbtn2"],
            materialdata["consbtn3"],
            materialdata["consbtn4"],
            materialdata["consbtn5"],
            materialdata["consbtncutoutblue"],
            materialdata["consbtncutoutgreen"],
            materialdata["consbtn6"],
        };
        // Starts the updatemodicons coroutine, which keeps running over later frames after this
        // method has returned.
        StartCoroutine(updatemodicons());


        return r;
    }









}
