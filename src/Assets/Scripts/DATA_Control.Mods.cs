/*
 * Builds the mod list and the merged mod content from the Mods and Data folders, and redraws the
 * mod panel in the menu. It works out each mod's on/off state from the mod folders and
 * Data/Loaded.json, applies an optional toggle, and writes the result back to Loaded.json. Every
 * mod folder with a Modinfo.json is then read and counted for its panel entry, but only enabled
 * mods with a matching or accepted compatibility string add content. Content goes into one
 * dictionary per kind, keyed by identifier or file name, so a later mod replaces an earlier one on
 * the same key. The dictionaries end up as arrays in the returned ConfigData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NAudio.Wave;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public partial class DATA_Control : MonoBehaviour
{ 
    /// <summary>
    /// Pass an empty string to only reload, or a mod folder name to flip that mod's enabled flag
    /// first. The same call persists the flags, rebuilds the menu panel and returns the merged
    /// content of all enabled, compatible mods.
    /// </summary>
    public ConfigData readmods(string togglemodname)
    {
        // Key is the mod's folder name, value is whether it is enabled. Every mod starts disabled
        // here and only Loaded.json, the Teleporter default or the toggle can switch it on.
        Dictionary<string, bool> activemods = new Dictionary<string, bool>();
        foreach (string modinfo in getdirectories("Mods"))
        {
            // Takes the last path segment as the mod name after normalising separators, e.g.
            // "C:\Game\Mods\MyMod" becomes "MyMod".
            string[] split = modinfo.Replace('\\','/').Split('/');
            string mods = split[split.Length - 1];
            // A folder without Modinfo.json is only logged and never becomes a mod, so it gets no
            // panel entry and no content.
            if (fileexists("Mods", mods, "Modinfo.json"))
            {
                activemods.Add(mods,false);
            }
            else
            {
                Debug.LogWarning("Missing Modinfo.json file for mod in folder:" + mods );
            }
        }
        // Saved states are applied only to folders found above. Names in Loaded.json that no
        // longer have a folder are dropped, because the file is rewritten from this dictionary
        // further down.
        if (fileexists("Data", "Loaded.json"))
        {
            Print_ActiveMods prntmods = new Print_ActiveMods();
            // Overwrites the fields of a fresh object, so a file without a mods array leaves mods
            // null, which the next check handles.
            JsonUtility.FromJsonOverwrite(readfile("Data", "Loaded.json"), prntmods);
            if (prntmods.mods != null)
            {

                for (int i = 0; i < prntmods.mods.Length; i++)
                {
                    if (activemods.ContainsKey(prntmods.mods[i].mod))
                    {
                        activemods[prntmods.mods[i].mod] = prntmods.mods[i].active;
                    }
                }
            }
        }
        else if (activemods.ContainsKey("Teleporter"))
        {
            // Reached only when Loaded.json does not exist yet, so the Teleporter mod is enabled
            // by default on the very first run if its folder is present.
            activemods["Teleporter"] = true;
        }
        //Manage switch active mods
        if (togglemodname.Length > 0)
        {
            // A name that matches no mod folder is ignored, and the state is still written back
            // below.
            if (activemods.ContainsKey(togglemodname))
            {
                // The toggle comes after the saved states are applied, so it flips the persisted
                // value, e.g. saved true with "MyMod" toggled gives false.
                activemods[togglemodname] = !activemods[togglemodname];
            }
        }
        //CREATE THE CHANGED LOADED.JSON
        Print_ActiveMods activemodsprint = new Print_ActiveMods();
        // The array is filled in the dictionary's enumeration order, one entry per mod folder
        // found above.
        activemodsprint.mods = new Print_ActiveMod[activemods.Count];
        int ctr = 0;
        foreach (KeyValuePair<string, bool> keyValuePair in activemods)
        {
            activemodsprint.mods[ctr] = new Print_ActiveMod();
            activemodsprint.mods[ctr].mod = keyValuePair.Key;
            activemodsprint.mods[ctr].active = keyValuePair.Value;
            ctr++;
        }
        // Writing back every time keeps the toggle across restarts and adds newly found mods as
        // disabled entries.
        writedatafile("Loaded.json",JsonUtility.ToJson(activemodsprint));
        // One dictionary per content kind. A key collision between mods ends in the later value
        // winning, and the collision is logged.
        Dictionary<string, Data_Item> modsitems = new Dictionary<string, Data_Item>();
        Dictionary<string, Data_Recipe> modsrecipes = new Dictionary<string, Data_Recipe>();
        Dictionary<string, Data_Block> modsblocks = new Dictionary<string, Data_Block>();
        Dictionary<string, Data_Mission> modsmissions = new Dictionary<string, Data_Mission>();
        Dictionary<string, Data_Research> modsresearch = new Dictionary<string, Data_Research>();
        Dictionary<string, Data_Loot> modsloots = new Dictionary<string, Data_Loot>();
        Dictionary<string, Data_Dialog> modsdialogs = new Dictionary<string, Data_Dialog>();
        Dictionary<string, Data_Gametype> modsgametypes = new Dictionary<string, Data_Gametype>();
        Dictionary<string, Data_Manualentry> modsmanualentries = new Dictionary<string, Data_Manualentry>();
        Dictionary<string, Data_Planet> modsplanets = new Dictionary<string, Data_Planet>();
        Dictionary<string, Data_Shipclass> modsshipdata = new Dictionary<string, Data_Shipclass>();
        // Scripts go into a list with no key, so two mods with a .dll of the same name both stay
        // in it.
        List<Modscript> modsdlls = new List<Modscript>();
        Dictionary<string,Modmesh> modsmeshes = new Dictionary<string, Modmesh>();
        Dictionary<string,Modmaterial> modsmaterials = new Dictionary<string, Modmaterial>();
        Dictionary<string,Data_Audio> modsaudios = new Dictionary<string, Data_Audio>();
        Dictionary<string,Data_Animation> modsanimations = new Dictionary<string, Data_Animation>();
        Dictionary<string,Data_Image> modsimages = new Dictionary<string, Data_Image>();
        Dictionary<string,Data_Grid> modsgrids = new Dictionary<string, Data_Grid>();
        Dictionary<string,Data_Craftingtab> modscrafttabs = new Dictionary<string, Data_Craftingtab>();


        //create text in the menu
        for (int i = 2; i < refs.menu.modtemplate.transform.parent.childCount; i++)
        {
            // Object.Destroy is deferred to the end of the frame, so childCount does not shrink
            // while this loop runs and every child from index 2 up is removed. The first two
            // children are kept.
            UnityEngine.Object.Destroy(refs.menu.modtemplate.transform.parent.GetChild(i).gameObject);
        }
        //create filenames - searching for needed files 
        foreach (KeyValuePair<string, bool> modstring in activemods)
        {
            // Repeats the Modinfo.json check from the folder scan, so only folders that passed it
            // get a panel entry.
            if (fileexists("Mods", modstring.Key, "Modinfo.json"))//mods have Modinfo.json, this is the proof.
            {


                // The template is cloned under its own parent and switched on, so each mod gets
                // one visible copy after the two kept children.
                GameObject spawned = Instantiate(refs.menu.modtemplate, refs.menu.modtemplate.transform.parent);
                spawned.SetActive(true);
                spawned.name = modstring.Key;

                // FromJsonOverwrite fills only the fields present in the file. Fields missing from
                // the file keep ModInfo's own defaults.
                ModInfo modinfo = new ModInfo();
                JsonUtility.FromJsonOverwrite(readfile("Mods", modstring.Key, "Modinfo.json"), modinfo);

                // A mod counts as compatible when its compatibility string equals the game version
                // or is a key in acceptedmodversion. This same rule is repeated below for the
                // panel's button text, listener and colour.
                bool goodversion = modinfo.compatibility == gamectrl.version;
                if (!goodversion)
                {
                    if (acceptedmodversion.ContainsKey(modinfo.compatibility))
                    {
                        goodversion = true;
                    }
                }

                // Collects the "[kind:count] " tags shown under Contents. Counts are gathered even
                // for disabled or incompatible mods, so the panel still lists what they contain.
                string extrastatus = "";

                // The position of each name is the index used below. Entries 0 to 9 are read
                // before ships, scripts and assets, and entries 10 to 13 after them, so any new
                // file must be appended and read through its own index.
                string[] filenamestoread = new string[] { "0Items.json", "0Recipes.json", "0Blocks.json", "0Missions.json", "0Researches.json", "0Loots.json", "0Dialogs.json", "0Gametypes.json", "0Manualentries.json", "0Planettypes.json", "0Animations.json" ,"0Images.json","0Grids.json","0Craftingtabs.json"};
                string[] filenamesdata = new string[filenamestoread.Length];
                for (int i = 0; i < filenamestoread.Length; i++)
                {
                    // Reads all fourteen files up front. The Length checks below treat any text
                    // shorter than two characters as no file.
                    filenamesdata[i] = tryreadfile("Mods", modstring.Key, filenamestoread[i]);
                }
                // Each content block below follows the same pattern: parse the file, count its
                // entries for the panel, then merge them only when the mod is enabled and
                // compatible.
                if (filenamesdata[0].Length > 1)
                {

                    // Assumes the JSON has an items array. The count is taken from the parsed
                    // array before the enabled check.
                    Data_Item[] newitems = JsonUtility.FromJson<Data_Items>(filenamesdata[0]).items;
                    if (newitems.Length > 0)
                    {
                        extrastatus += "[items:" + newitems.Length.ToString() + "] ";
                    }
                    // A disabled or incompatible mod stops here, so its entries never reach the
                    // dictionaries or the returned ConfigData.
                    if (modstring.Value && goodversion)
                    {
                        foreach (Data_Item newitem in newitems)
                        {
                            // A true result is treated as a collision with a mod read earlier and
                            // logged, and the later mod's item is the one kept.
                            if (modsitems.AddOrOverwrite(newitem.identifier, newitem))
                            {
                                Debug.LogWarning("Mods overwrote each other!!:items:" + newitem.identifier);
                            }
                        }
                    }
                }
                if (filenamesdata[1].Length > 1)
                {

                    Data_Recipe[] newrecipes = JsonUtility.FromJson<Data_Recipes>(filenamesdata[1]).recipes;
                    if (newrecipes.Length > 0)
                    {
                        extrastatus += "[recipes:" + newrecipes.Length.ToString() + "] ";
                    }

                    if (modstring.Value && goodversion)
                    {
                        foreach (Data_Recipe newitem in newrecipes)
                        {
                            if (modsrecipes.AddOrOverwrite(newitem.identifier, newitem))
                            {
                                Debug.LogWarning("Mods overwrote each other!!:recipes:" + newitem.identifier);
                            }
                        }
                    }
                }
                if (filenamesdata[2].Length > 1)
                {

                    // The variable name is reused from the recipes block, but here it holds blocks
                    // read from 0Blocks.json through the blockinfo field.
                    Data_Block[] newrecipes = JsonUtility.FromJson<Data_Blocks>(filenamesdata[2]).blockinfo;
                    if (newrecipes.Length > 0)
                    {
                        extrastatus += "[blocks:" + newrecipes.Length.ToString() + "] ";
                    }

                    if (modstring.Value && goodversion)
                    {
                        foreach (Data_Block newitem in newrecipes)
                        {
                            if (modsblocks.AddOrOverwrite(newitem.identifier, newitem))
                            {
                                Debug.LogWarning("Mods overwrote each other!!:blocks:" + newitem.identifier);
                            }
                        }
                    }
                }
                if (filenamesdata[3].Length > 1)
                {

                    Data_Mission[] newrecipes = JsonUtility.FromJson<Data_Missions>(filenamesdata[3]).missions;
                    if (newrecipes.Length > 0)
                    {
                        extrastatus += "[missions:" + newrecipes.Length.ToString() + "] ";
                    }

                    if (modstring.Value && goodversion)
                    {
                        foreach (Data_Mission newitem in newrecipes)
                        {
                            if (modsmissions.AddOrOverwrite(newitem.identifier, newitem))
                            {
                                Debug.LogWarning("Mods overwrote each other!!:missions:" + newitem.identifier);
                            }
                        }
                    }
                }
                if (filenamesdata[4].Length > 1)
                {

                    // Counts show as "R&D" in the panel, while the collision warning says
                    // "research".
                    Data_Research[] newrecipes = JsonUtility.FromJson<Data_Researches>(filenamesdata[4]).researches;
                    if (newrecipes.Length > 0)
                    {
                        extrastatus += "[R&D:" + newrecipes.Length.ToString() + "] ";
                    }

                    if (modstring.Value && goodversion)
                    {
                        foreach (Data_Research newitem in newrecipes)
                        {
                            if (modsresearch.AddOrOverwrite(newitem.identifier, newitem))
                            {
                                Debug.LogWarning("Mods overwrote each other!!:research:" + newitem.identifier);
                            }
                        }
                    }
                }
                if (filenamesdata[5].Length > 1)
                {

                    Data_Loot[] newrecipes = JsonUtility.FromJson<Data_Loots>(filenamesdata[5]).lootvalues;
                    if (newrecipes.Length > 0)
                    {
                        extrastatus += "[loots:" + newrecipes.Length.ToString() + "] ";
                    }

                    if (modstring.Value && goodversion)
                    {
                        foreach (Data_Loot newitem in newrecipes)
                        {
                            if (modsloots.AddOrOverwrite(newitem.identifier,newitem))
                            {
                                Debug.LogWarning("Mods overwrote each other!!:loots:" + newitem.identifier);
                            }
                        }
                    }
                }
                if (filenamesdata[6].Length > 1)
                {

                    Data_Dialog[] newrecipes = JsonUtility.FromJson<Data_Dialogs>(filenamesdata[6]).dialogs;
                    if (newrecipes.Length > 0)
                    {
                        extrastatus += "[dialogs:" + newrecipes.Length.ToString() + "] ";
                    }

                    if (modstring.Value && goodversion)
                    {
                        foreach (Data_Dialog newitem in newrecipes)
                        {
                            if (modsdialogs.AddOrOverwrite(newitem.identifier, newitem))
                            {
                                Debug.LogWarning("Mods overwrote each other!!:dialogs:" + newitem.identifier);
                            }
                        }
                    }
                }
                if (filenamesdata[7].Length > 1)
                {

                    Data_Gametype[] newrecipes = JsonUtility.FromJson<Data_Gametypes>(filenamesdata[7]).gametypes;
                    if (newrecipes.Length > 0)
                    {
                        extrastatus += "[gametypes:" + newrecipes.Length.ToString() + "] ";
                    }

                    if (modstring.Value && goodversion)
                    {
                        foreach (Data_Gametype newitem in newrecipes)
                        {
                            if (modsgametypes.AddOrOverwrite(newitem.identifier, newitem))
                            {
                                Debug.LogWarning("Mods overwrote each other!!:gametypes:" + newitem.identifier);
                            }
                        }
                    }
                }
                if (filenamesdata[8].Length > 1)
                {

                    Data_Manualentry[] newrecipes = JsonUtility.FromJson<Data_Manualentries>(filenamesdata[8]).entries;
                    if (newrecipes.Length > 0)
                    {
                        extrastatus += "[manual:" + newrecipes.Length.ToString() + "] ";
                    }
                    if (modstring.Value && goodversion)
                    {
                        foreach (Data_Manualentry newitem in newrecipes)
                        {
                            if (modsmanualentries.AddOrOverwrite(newitem.identifier,newitem))
                            {
                                Debug.LogWarning("Mods overwrote each other!!:manualentries:" + newitem.identifier);
                            }
                        }
                    }
                }
                if (filenamesdata[9].Length > 1)
                {

                    Data_Planet[] newrecipes = JsonUtility.FromJson<Data_Planets>(filenamesdata[9]).planettypes;
                    if (newrecipes.Length > 0)
                    {
                        extrastatus += "[planets:" + newrecipes.Length.ToString() + "] ";
                    }

                    if (modstring.Value && goodversion)
                    {
                        foreach (Data_Planet newitem in newrecipes)
                        {
                            if (modsplanets.AddOrOverwrite(newitem.identifier,newitem))
                            {
                                Debug.LogWarning("Mods overwrote each other!!:planettypes:" + newitem.identifier);
                            }
                        }
                    }
                }

                // Ships come from Modinfo.json rather than a fixed file, as a list of file names
                // inside the mod folder.
                if (modinfo.ships != null)
                {
                    if (modinfo.ships.Length > 0)//ships are singular
                    {
                        extrastatus += "[ships:" + modinfo.ships.Length.ToString() + "] ";
                    }
                    if (modstring.Value && goodversion)
                    {
                        for (int i = 0; i < modinfo.ships.Length; i++)//each ship design is loaded from its own file
                        {
                            // Only used for the log message, e.g. "Hauler.json" gives "Hauler".
                            // The dictionary key is the shipclass read from the file itself.
                            string shipname = modinfo.ships[i].Split('.')[0];
                            if (fileexists("Mods", modstring.Key, modinfo.ships[i]))
                            {
                                Data_Shipclass spaceship = JsonUtility.FromJson<Data_Shipclass>(readfile("Mods", modstring.Key, modinfo.ships[i]));
                                // Two files with the same shipclass, in one mod or in different
                                // mods, collide, and the last one read wins.
                                if (modsshipdata.ContainsKey(spaceship.shipclass))
                                {
                                    modsshipdata[spaceship.shipclass] = spaceship;
                                    Debug.LogWarning("Mods overwrote each other!!:ships:" + shipname);
                                }
                                else
                                {
                                    modsshipdata.Add(spaceship.shipclass, spaceship);
                                }
                            }
                            else
                            {
                                Debug.LogWarning("Missing shipdesign:" + modinfo.ships[i]);
                            }
                        }
                    }
                }
                // The Contents tag is added only for a .dll, so another extension shows no script
                // count. When the mod is enabled, it gets the warning further down instead.
                if (modinfo.script.Length > 0)//dll
                {
                    if (modinfo.script.EndsWith(".dll"))
                    {
                        extrastatus += "[scripts:1] ";
                    }
                    if (modstring.Value && goodversion)
                    {
                        if (modinfo.script.EndsWith(".dll"))
                        {
                            if (fileexists("Mods", modstring.Key, modinfo.script))
                            {
                                Modscript newscript = new Modscript();
                                // The raw file bytes are stored as read. The name is the part
                                // before the first dot, e.g. "MyScript.dll" gives "MyScript".
                                newscript.bytes = readfilebytes("Mods", modstring.Key, modinfo.script);
                                newscript.name = modinfo.script.Split('.')[0];
                                // _pathformp is set for scripts, meshes, materials, audio and
                                // images, as a path relative to the game folder built by
                                // combinepathsrelative.
                                newscript._pathformp = combinepathsrelative("Mods", modstring.Key, modinfo.script);
                                modsdlls.Add(newscript);
                            }
                            else
                            {
                                Debug.LogWarning("Missing dll:" + modinfo.script);
                            }

                        }
                        else
                        {
                            Debug.LogWarning("Script from mod must be a .dll!!!!");
                        }
                    }
                }
                if (modinfo.meshes != null)
                {
                    if (modinfo.meshes.Length > 0)
                    {
                        extrastatus += "[meshes:" + modinfo.meshes.Length.ToString() + "] ";
                    }
                    if (modstring.Value && goodversion)
                    {
                        for (int i = 0; i < modinfo.meshes.Length; i++)
                        {
                            // Meshes are keyed by file name before the first dot, so "hull.obj"
                            // and "hull.fbx" from different mods share the key "hull".
                            string meshname = modinfo.meshes[i].Split('.')[0];
                            if (fileexists("Mods", modstring.Key, modinfo.meshes[i]))
                            {
                                string newsource = readfile("Mods", modstring.Key, modinfo.meshes[i]);
                                // On a collision the existing Modmesh is changed in place: its
                                // source text and path are replaced and its name stays the same.
                                if (modsmeshes.ContainsKey(meshname))
                                {
                                    // meshdata holds the file as text, while materials further
                                    // down are read as bytes.
                                    modsmeshes[meshname].meshdata = newsource;
                                    modsmeshes[meshname]._pathformp = combinepathsrelative("Mods", modstring.Key, modinfo.meshes[i]);
                                    Debug.LogWarning("Mods overwrote each other!!:mesh:" + meshname);
                                }
                                else
                                {
                                    modsmeshes.Add(meshname, new Modmesh() {meshdata = newsource, name = meshname,_pathformp= combinepathsrelative("Mods", modstring.Key, modinfo.meshes[i]) });
                                }
                            }
                            else
                            {
                                Debug.LogWarning("Missing mesh:" + modinfo.meshes[i]);
                            }
                        }
                    }
                }

                if (modinfo.materials != null)
                {
                    if (modinfo.materials.Length > 0)
                    {
                        extrastatus += "[materials:" + modinfo.materials.Length.ToString() + "] ";
                    }
                    if (modstring.Value && goodversion)
                    {
                        for (int i = 0; i < modinfo.materials.Length; i++)
                        {
                            // Same keying as meshes: the file name before the first dot, with the
                            // existing Modmaterial's bytes and path replaced on a collision.
                            string meshname = modinfo.materials[i].Split('.')[0];
                            if (fileexists("Mods", modstring.Key, modinfo.materials[i]))
                            {
                                byte[] newsource = readfilebytes("Mods", modstring.Key, modinfo.materials[i]);
                                if (modsmaterials.ContainsKey(meshname))
                                {
                                    modsmaterials[meshname].bytes = newsource;
                                    Debug.LogWarning("Mods overwrote each other!!:material:" + meshname);
                                    modsmaterials[meshname]._pathformp = combinepathsrelative("Mods", modstring.Key, modinfo.materials[i]);
                                }
                                else
                                {
                                    modsmaterials.Add(meshname, new Modmaterial() {bytes = newsource, name = meshname,_pathformp= combinepathsrelative("Mods", modstring.Key, modinfo.materials[i]) });
                                }
                            }
                            else
                            {
                                Debug.LogWarning("Missing material:" + modinfo.materials[i]);
                            }
                        }
                    }
                }
                if (modinfo.audio != null)
                {
                    if (modinfo.audio.Length > 0)
                    {
                        extrastatus += "[audio:" + modinfo.audio.Length.ToString() + "] ";
                    }
                    if (modstring.Value && goodversion)
                    {
                        for (int i = 0; i < modinfo.audio.Length; i++)
                        {
                            string meshname = modinfo.audio[i].Split('.')[0];
                            // Only names ending in ".mp3" go on. Anything else is logged and
                            // skipped without checking whether the file exists.
                            if (!modinfo.audio[i].EndsWith(".mp3"))
                            {
                                Debug.LogWarning("Unsuported format:"+modinfo.audio[i].Split('.')[1] + " for " + modinfo.audio[i] + ", only MP3.");
                                continue;
                            }
                            if (fileexists("Mods", modstring.Key, modinfo.audio[i]))
                            {
                                // MP3 decoding through NAudio runs only in the Windows player and
                                // the Windows editor.
                                if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
                                {
                                    try
                                    {
                                        // Opens the file by its full path under path/Mods/<mod>,
                                        // not through the relative helpers used for the other
                                        // files.
                                        Mp3FileReader reader = new Mp3FileReader(Path.Combine(path, "Mods", modstring.Key, modinfo.audio[i]).Replace('\\','/'));//audio to array, so it can be loaded by binary reader
                                        // Mp3FileReader.Length is the size of the decoded PCM
                                        // data, not of the MP3 file, so the buffer holds raw
                                        // samples. The cast to int limits it to about 2 GB.
                                        int length = (int)reader.Length;
                                        Byte[] sampleBuffer = new Byte[length];
                                        // Decodes the whole track in one Read call. The sample
                                        // rate and channel count saved with it come from the MP3
                                        // frame format.
                                        reader.Read(sampleBuffer, 0, length);
                                        // A key collision replaces bytes, frequency, channels and
                                        // path on the existing Data_Audio, and keeps its id.
                                        if (modsaudios.ContainsKey(meshname))
                                        {
                                            modsaudios[meshname].bytes = sampleBuffer;
                                            modsaudios[meshname].frequency = reader.Mp3WaveFormat.SampleRate;
                                            modsaudios[meshname].channels = reader.Mp3WaveFormat.Channels;
                                            Debug.LogWarning("Mods overwrote each other!!:audio:" + meshname);
                                            modsaudios[meshname]._pathformp = combinepathsrelative("Mods", modstring.Key, modinfo.audio[i]);
                                        }
                                        else
                                        {
                                            modsaudios.Add(meshname, new Data_Audio() {bytes = sampleBuffer, id = meshname, frequency = reader.Mp3WaveFormat.SampleRate, channels = reader.Mp3WaveFormat.Channels,_pathformp= combinepathsrelative("Mods", modstring.Key, modinfo.audio[i]) });
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // A decode failure logs only the message. That file then
                                        // adds nothing to the dictionary, and the remaining files
                                        // and mods still load.
                                        Debug.LogError(e.Message);
                                    }
                                }
                                else
                                {
                                    // On other platforms the key is still filled, with a fixed
                                    // six-byte array and no frequency or channels. The indexer
                                    // assignment also replaces any entry an earlier mod made under
                                    // that name.
                                    modsaudios[meshname] = new Data_Audio() {bytes = new byte[]{12,12,12,12,12,12}, id = meshname};
                                    Debug.LogWarning(Application.platform.ToString()+" does not suport audio modding, "+meshname+" not loaded.");
                                }
                            }
                            else
                            {
                                Debug.LogWarning("Missing audio:" + modinfo.audio[i]);
                            }
                        }
                    }
                }
                if (filenamesdata[10].Length > 1)
                {

                    Data_Animation[] newrecipes = JsonUtility.FromJson<Data_Animations>(filenamesdata[10]).animations;
                    if (newrecipes.Length > 0)
                    {
                        extrastatus += "[animations:" + newrecipes.Length.ToString() + "] ";
                    }

                    if (modstring.Value && goodversion)
                    {
                        foreach (Data_Animation newitem in newrecipes)
                        {
                            if (modsanimations.AddOrOverwrite(newitem.identifier, newitem))
                            {
                                Debug.LogWarning("Mods overwrote each other!!:animations:" + newitem.identifier);
                            }
                        }
                    }
                }

                if (filenamesdata[11].Length > 1)
                {
                    // Images are read from a JSON list whose entries name their own path. The file
                    // bytes are then attached to each parsed entry.
                    Data_Images struc = JsonUtility.FromJson<Data_Images>(filenamesdata[11]);
                    if (struc.images.Length > 0)
                    {
                        extrastatus += "[images:" + struc.images.Length.ToString() + "] ";
                    }

                    if (modstring.Value && goodversion)
                    {
                        for (int i = 0; i < struc.images.Length; i++)
                        {
                            Data_Image myitem = struc.images[i];
                            // The path is relative to the mod folder. A missing file is logged,
                            // but the entry is still added below with no bytes.
                            if (fileexists("Mods", modstring.Key, myitem.path))//check if file is right
                            {
                                myitem.bytes = readfilebytes("Mods", modstring.Key, myitem.path);
                                myitem._pathformp = combinepathsrelative("Mods", modstring.Key, myitem.path);
                            }
                            else
                            {
                                Debug.LogWarning("Missing image:" + myitem.path);
                            }
                            // Keyed by the identifier from the JSON, not by file name, so two mods
                            // can use the same image file name without colliding.
                            if (modsimages.ContainsKey(myitem.identifier))
                            {
                                modsimages[myitem.identifier] = myitem;
                                Debug.LogWarning("Mods overwrote each other!!:image:" + myitem.identifier);
                            }
                            else
                            {
                                modsimages.Add(myitem.identifier, myitem);
                            }
                        }
                    }
                }


                if (filenamesdata[12].Length > 1)
                {

                    Data_Grid[] newrecipes = JsonUtility.FromJson<Data_Grids>(filenamesdata[12]).grids;
                    if (newrecipes.Length > 0)
                    {
                        extrastatus += "[grids:" + newrecipes.Length.ToString() + "] ";
                    }

                    if (modstring.Value && goodversion)
                    {
                        foreach (Data_Grid newitem in newrecipes)
                        {
                            if (modsgrids.AddOrOverwrite(newitem.identifier, newitem))
                            {
                                Debug.LogWarning("Mods overwrote each other!!:grids:" + newitem.identifier);
                            }
                        }
                    }
                }
                if (filenamesdata[13].Length > 1)
                {

                    Data_Craftingtab[] newrecipes = JsonUtility.FromJson<Data_Craftingtabs>(filenamesdata[13]).tabs;
                    if (newrecipes.Length > 0)
                    {
                        extrastatus += "[craftingtabs:" + newrecipes.Length.ToString() + "] ";
                    }

                    if (modstring.Value && goodversion)
                    {
                        foreach (Data_Craftingtab newitem in newrecipes)
                        {
                            if (modscrafttabs.AddOrOverwrite(newitem.identifier, newitem))
                            {
                                Debug.LogWarning("Mods overwrote each other!!:crafttabs:" + newitem.identifier);
                            }
                        }
                    }
                }
                //WRITE THIS MOD INTO THE PANEL
                spawned.transform.GetChild(1).GetChild(0).GetComponent<Text>().text = modinfo.name;
                // The icon field needs more than one character and the file must exist, or the
                // template's own image is left in place.
                if (modinfo.icon.Length > 1 && fileexists("Mods", modstring.Key, modinfo.icon))
                {
                    // LoadImage resizes the texture to the decoded image, so the 60x60 size only
                    // holds until then. The sprite below uses the real width and height.
                    Texture2D _mytexture = new Texture2D(60,60, TextureFormat.RGB24,false);
                    _mytexture.filterMode = FilterMode.Trilinear;
                    ImageConversion.LoadImage(_mytexture, readfilebytes("Mods", modstring.Key, modinfo.icon));
                    spawned.transform.GetChild(2).GetComponent<Image>().sprite = Sprite.Create(_mytexture, new Rect(0.0f, 0.0f, _mytexture.width, _mytexture.height), new Vector2(0.5f, 0.5f), 100.0f);
                }
                // Child indices are fixed to the template's layout: 0 background, 1 name, 2 icon,
                // 3 author block, 4 contents scroll text, 5 button.
                spawned.transform.GetChild(3).GetComponent<Text>().text = "Author: " + modinfo.author + "\nVersion: " + modinfo.version + "\nDate: " + modinfo.date + "\nCompatibility: " + modinfo.compatibility;
                spawned.transform.GetChild(4).GetChild(0).GetChild(0).GetComponent<Text>().text = "------------------------- <b>Contents</b> -----------------------\n" + extrastatus +"\n----------------------- <b>Description</b> -----------------------\n"+ modinfo.description;
                spawned.transform.GetChild(4).GetChild(0).GetChild(0).GetComponent<Text>().text += " ";
                // Nested choice: a compatible mod shows "Disable" when enabled and "Enable" when
                // not, and any other mod shows "Incompatible".
                spawned.transform.GetChild(5).GetChild(0).GetComponent<Text>().text = modinfo.compatibility == gamectrl.version || acceptedmodversion.ContainsKey(modinfo.compatibility) ? modstring.Value ? "Disable" : "Enable" : "Incompatible";
                // Incompatible mods get no click listener. A listener calls togglemod, which runs
                // this method again and rebuilds the whole panel.
                if (modinfo.compatibility == gamectrl.version || acceptedmodversion.ContainsKey(modinfo.compatibility))
                {
                    spawned.transform.GetChild(5).GetComponent<Button>().onClick.AddListener(delegate { togglemod(modstring.Key); });
                }

                Color textback = Color.green;
                // Green marks a mod that is both enabled and compatible. A disabled mod is grey,
                // and so is an enabled but incompatible one.
                if (!modstring.Value || (modinfo.compatibility != gamectrl.version&& !acceptedmodversion.ContainsKey(modinfo.compatibility)))//Incompatible or inactive
                {
                    textback = Color.gray;
                }

                spawned.transform.GetChild(0).GetComponent<Image>().color = textback;
            }


        }


        ConfigData newdata = new ConfigData();
        // Lists enabled mods whether or not they are compatible, e.g. enabled "A" and "B" give
        // "[A] [B] ".
        StringBuilder modnamesgyures = new StringBuilder();
        foreach (KeyValuePair<string, bool> modstring in activemods)
        {
            if (modstring.Value)
            {
                modnamesgyures.Append("[");
                modnamesgyures.Append(modstring.Key);
                modnamesgyures.Append("] ");
            }
        }
        newdata.modnames = modnamesgyures.ToString();
        // Each dictionary is turned into an array of its values. Keys are not carried over, only
        // the entries that won any collisions.
        newdata.items = modsitems.ToValueArray();
        newdata.recipes = modsrecipes.ToValueArray();
        newdata.blocks = modsblocks.ToValueArray();
        newdata.missions = modsmissions.ToValueArray();
        newdata.researches = modsresearch.ToValueArray();
        newdata.loots = modsloots.ToValueArray();
        newdata.dialogs = modsdialogs.ToValueArray();
        newdata.gametypes = modsgametypes.ToValueArray();
        newdata.manualentries = modsmanualentries.ToValueArray();
        newdata.planets = modsplanets.ToValueArray();
        newdata.designdata= modsshipdata.ToValueArray();
        // Scripts keep the list order, which is the order in which mods were read.
        newdata.scripts = modsdlls.ToArray();
        newdata.meshes = modsmeshes.ToValueArray();
        newdata.materials = modsmaterials.ToValueArray();
        newdata.audios = modsaudios.ToValueArray();
        newdata.animations = modsanimations.ToValueArray();
        newdata.images = modsimages.ToValueArray();
        newdata.grids = modsgrids.ToValueArray();
        newdata.craftingtabs = modscrafttabs.ToValueArray();
        return newdata;
    }
}
