/*
 * Builds the base-game ConfigData from assets bundled under Resources. JSON text assets are parsed
 * with JsonUtility into wrapper objects, and their arrays are copied into one ConfigData. The
 * ship, mesh, material and audio lists are loaded from names listed in the Modinfo asset. Mesh
 * parsing is timed, and the elapsed milliseconds go back through the ref parameter. Images are
 * also indexed by identifier into the shared imagedata field, and a menu entry is filled with a
 * summary of content counts before the data is returned.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using UnityEngine.SceneManagement;
using System.Diagnostics;
using Random = UnityEngine.Random;
using NAudio;
using NAudio.Wave;

public partial class DATA_Control : MonoBehaviour
{
	/// <summary>
	/// Resources.Load returns null for an unknown path, so any missing text asset makes its .text
	/// access throw and aborts the whole load.
	/// </summary>
	public ConfigData readvanilla(ref long meshloadms)
	{
		// Modinfo is read first because its ships, meshes, materials and audio arrays drive the
		// loops below.
		var modinfo = JsonUtility.FromJson<ModInfo>(Resources.Load<TextAsset> ("Modinfo").text);
		var items = JsonUtility.FromJson<Data_Items> (Resources.Load<TextAsset> ("0Items").text);
		var recipes = JsonUtility.FromJson<Data_Recipes>(Resources.Load<TextAsset>("0Recipes").text);
		var blocks = JsonUtility.FromJson<Data_Blocks>(Resources.Load<TextAsset>("0Blocks").text);
		var missions = JsonUtility.FromJson<Data_Missions>(Resources.Load<TextAsset>("0Missions").text);
		var researches = JsonUtility.FromJson<Data_Researches>(Resources.Load<TextAsset>("0Researches").text);
		var loots = JsonUtility.FromJson<Data_Loots>(Resources.Load<TextAsset>("0Loots").text);
		var dialogs = JsonUtility.FromJson<Data_Dialogs>(Resources.Load<TextAsset>("0Dialogs").text);
		var gametypes = JsonUtility.FromJson<Data_Gametypes>(Resources.Load<TextAsset>("0Gametypes").text);
		var manual = JsonUtility.FromJson<Data_Manualentries>(Resources.Load<TextAsset>("0Manualentries").text);
		var planetdata = JsonUtility.FromJson<Data_Planets>(Resources.Load<TextAsset>("0Planettypes").text);
		var imgdata = JsonUtility.FromJson<Data_Images>(Resources.Load<TextAsset>("0Images").text);

		List<Data_Shipclass> ships = new List<Data_Shipclass> ();
		foreach (var shipfile in modinfo.ships) {
			ships.Add (JsonUtility.FromJson<Data_Shipclass> (Resources.Load<TextAsset> (shipfile).text));
		}

		// Only mesh parsing falls inside the stopwatch, so the JSON parsing above and the material
		// and audio loading below are not counted in meshloadms.
		Stopwatch watch = Stopwatch.StartNew();
		watch.Start();

		var meshes = new List<Modmesh>();
		foreach (var meshname in modinfo.meshes)
		{
			// Each mesh's text is loaded from "MESHES/" plus its name and passed with that name to
			// loadmeshes. The result is stored under the bare name.
			meshes.Add(new Modmesh{ mesh = loadmeshes(Resources.Load<TextAsset>("MESHES/"+meshname).text, meshname), name = meshname});
		}

		watch.Stop();
		meshloadms = watch.ElapsedMilliseconds;

		var materials = new List<Modmaterial>();
		foreach(string matname in modinfo.materials)
		{
			// Material names in Modinfo carry the "MATERIALS/" prefix for loading, and it is
			// stripped for the stored name. For example, "MATERIALS/hull" loads that path and is
			// stored as "hull".
			materials.Add(new Modmaterial { material = Resources.Load<Material>(matname), name = matname.Replace("MATERIALS/", "") });
		}

		var sounds = new List<Data_Audio>();
		foreach (var audioname in modinfo.audio)
		{
			sounds.Add(new Data_Audio
			{
				clip = Resources.Load<AudioClip>("AUDIO/" + audioname),
				id = audioname
			});
		}

		var grids = JsonUtility.FromJson<Data_Grids>(Resources.Load<TextAsset>("0Grids").text);

		var craftingtabs = JsonUtility.FromJson<Data_Craftingtabs>(Resources.Load<TextAsset>("0Craftingtabs").text);

		var unknownitemicon = Resources.Load<Sprite>("i_119_unknownitem");
		// imagedata is replaced on each call. Dictionary.Add throws ArgumentException if two
		// images share an identifier.
		imagedata = new Dictionary<string, Data_Image>();
		for (int i = 0; i < imgdata.images.Length; i++)
		{
			imagedata.Add(imgdata.images[i].identifier, imgdata.images[i]);
			imgdata.images[i].sprite = Resources.Load<Sprite>("IMAGES/" + imgdata.images[i].identifier);
			// An image with no sprite under "IMAGES/" falls back to the unknown-item icon, so
			// every entry ends up with a sprite.
			if (imgdata.images[i].sprite == null)
            {
				imgdata.images[i].sprite = unknownitemicon;
            }
		}


		var animationdata = JsonUtility.FromJson<Data_Animations>((Resources.Load("0Animations") as TextAsset).text);

		// Each grid's id is its array index, so the first grid gets id 0 and the third gets id 2.
		for (int i = 0; i < grids.grids.Length; i++)
        {
			grids.grids[i].id = i;
        }

		foreach (var ship in ships)
        {
			// Flags every ship design loaded here as base-game content.
			ship.isvanila = true;
        }

		var data = new ConfigData();
		data.items = items.items;
		data.recipes = recipes.recipes;
		data.blocks = blocks.blockinfo;
		data.missions = missions.missions;
		data.researches = researches.researches;
		data.loots = loots.lootvalues;
		data.dialogs = dialogs.dialogs;
		data.gametypes = gametypes.gametypes;
		data.manualentries = manual.entries;
		data.planets = planetdata.planettypes;
		data.designdata = ships.ToArray();
		data.meshes = meshes.ToArray();
		data.materials = materials.ToArray();
		data.audios = sounds.ToArray();
		data.animations = animationdata.animations;
		data.images = imgdata.images;
		data.grids = grids.grids;
		data.craftingtabs = craftingtabs.tabs;

		// Categories with an empty array are left out of the summary. For example, 12 items and 0
		// recipes add "[items:12] " and nothing for recipes.
		var counts = "";

		if (data.items.Length != 0)
			counts += "[items:" + data.items.Length + "] ";
		if (data.recipes.Length != 0)
			counts += "[recipes:" + data.recipes.Length + "] ";
		if (data.blocks.Length != 0)
			counts += "[blocks:" + data.blocks.Length + "] ";
		if (data.missions.Length != 0)
			counts += "[missions:" + data.missions.Length + "] ";
		if (data.researches.Length != 0)
			counts += "[R&D:" + data.researches.Length + "] ";
		if (data.loots.Length != 0)
			counts += "[loots:" + data.loots.Length + "] ";
		if (data.dialogs.Length != 0)
			counts += "[dialogs:" + data.dialogs.Length + "] ";
		if (data.gametypes.Length != 0)
			counts += "[gametypes:" + data.gametypes.Length + "] ";
		if (data.manualentries.Length != 0)
			counts += "[manual:" + data.manualentries.Length + "] ";
		if (data.planets.Length != 0)
			counts += "[planets:" + data.planets.Length + "] ";
		if (data.designdata.Length != 0)
			counts += "[ships:" + data.designdata.Length + "] ";

		counts += "[scripts:10] ";

		if (data.meshes.Length != 0)
			counts += "[meshes:" + data.meshes.Length + "] ";
		if (data.materials.Length != 0)
			counts += "[materials:" + data.materials.Length + "] ";
		if (data.audios.Length != 0)
			counts += "[audio:" + data.audios.Length + "] ";
		if (data.animations.Length != 0)
			counts += "[animations:" + data.animations.Length + "] ";
		if (data.images.Length != 0)
			counts += "[images:" + data.images.Length + "] ";
		if (data.grids.Length != 0)
			counts += "[grids:" + data.grids.Length + "] ";
		if (data.craftingtabs.Length != 0)
			counts += "[craftingtabs:" + data.craftingtabs.Length + "] ";


		// The base-game entry is taken as the first child of the mod template's parent. Its child
		// indices 1, 3, 4 and 0 address the title, the info text, the description and the
		// background image.
		var ModList = refs.menu.modtemplate.transform.parent.GetChild(0);
		ModList.GetChild(1).GetChild(0).GetComponent<Text>().text = "Vanilla mod";
		ModList.GetChild(3).GetComponent<Text>().text = "Author: Stardust Works\nVersion: " + gamectrl.version + "\nDate: 0.11.1 release date\nCompatibility: " + gamectrl.version;
		ModList.GetChild(4).GetChild(0).GetChild(0).GetComponent<Text>().text = counts + "\n" + "----------------------- <b>Description</b> -----------------------" + "\n" +
			"Content pack for the base game.";
		// The green background marks this entry in the mod list.
		ModList.GetChild(0).GetComponent<Image>().color = Color.green;

		// The menu text is set as a side effect, and the assembled data goes to the caller.
		return data;
	}
}
