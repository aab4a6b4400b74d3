/*
 * Builds the save-game menu list and manages key bindings. Bindings are read from a text file of
 * id=set=key lines, with bindingdefaults as the fallback. The player rebinds one entry at a time
 * through a coroutine that polls keys and axes each frame, and the result is written back to the
 * file. Bindings live in plctrl.bindings, a 3 by 104 table indexed [set, id]: set 0 gets each
 * default's b1, set 1 gets b2, and set 2 starts at zero. readbindings is the one method here that
 * attaches click listeners to the key buttons, so it has to run before any rebinding.
 * resetbindings and the rebind coroutine only refresh button text, save and update the info panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public partial class DATA_Control : MonoBehaviour {
    //Get or create a save directory
    bool directoryexists(string filename) {
        // True when the named folder exists under this.path; the name is combined with the base
        // path, not used on its own.
        return Directory.Exists(Path.Combine(this.path, filename));
    }

    public void createdirectory(string filename) {
        string path = Path.Combine(this.path, filename);
        // Creating only when missing makes repeated calls harmless.
        if (!Directory.Exists(path)) {
            Directory.CreateDirectory(path);
        }
    }

    string[] getdirectories(string filename) {
        // Backslashes in the base path become forward slashes before combining, so the returned
        // paths use '/' from the base part.
        return Directory.GetDirectories(Path.Combine(this.path.Replace('\\', '/'), filename));
    }
    //Fill save data on a button prefab and add it to the list
    public void printsavelist() {
        // The template is kept as the first child of its parent; every clone is added to the same
        // parent after it.
        GameObject template = refs.menu.savetemplate;
        saves = readsavefiles();
        // Starts at 1 so the template itself survives. Unity defers Destroy to the end of the
        // frame, so childCount stays the same during this loop and every old clone is reached.
        for (int i = 1; i < template.transform.parent.childCount; i++)
            Destroy(template.transform.parent.GetChild(i).gameObject);
        // Compares s2 to s1, which sorts descending by timestamp so the newest save is listed
        // first.
        Array.Sort(this.saves, delegate(Universe s1, Universe s2) { return s2.timestamp.CompareTo(s1.timestamp); });
        for (int sid = 0; sid < this.saves.Length; sid++) {
            GameObject newButton = Instantiate(template, template.transform.parent);
            newButton.SetActive(true);
            // timestamp is read as DateTime ticks; it is formatted as yyyy/MM/dd HH:mm at the end
            // of the label.
            DateTime creation = new DateTime(this.saves[sid].timestamp);
            // Opens the colour tag that the label text closes at its end; a matching version gets
            // no extra line.
            string version = "<color=black>";
            // The for variable sid is shared by all iterations, so the click delegates capture
            // this per-iteration copy; with sid they would all see the final value.
            int sid2 = sid;
            if (this.saves[sid].saveversion == this.gamectrl.version) {
                newButton.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(delegate { this.canvctrl.setsave(sid2); });
            } else if (this.acceptedsaveversion.ContainsKey(this.saves[sid].saveversion)) {
                version = "<color=brown>Old but accepted version:" + this.saves[sid].saveversion + "\n";
                newButton.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(delegate { this.canvctrl.setsave(sid2); });
            } else {
                version = "<color=red>Incompatible version:" + this.saves[sid].saveversion + "\n";
                // An incompatible save keeps its entry and delete button, but its load button
                // (child 1) is hidden.
                newButton.transform.GetChild(1).gameObject.SetActive(false);
            }
            //Delete button
            newButton.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(delegate {
                // Deletes only if the .asv file is still in Saves, then rebuilds the whole list,
                // which destroys this button too.
                if (this.fileexists("Saves", this.saves[sid2].savename + ".asv")) {
                    this.deletesavefile(this.saves[sid2].savename + ".asv");
                    this.printsavelist();
                    gamectrl.audiomanager("menuclick");
                }
            });
            // Divides by 100000 and then by 60 to get minutes. For example, 720000000 gives 7200
            // and then 120, so playhours is 2, the remainder is 0 and the label shows "2h0m";
            // under an hour it shows "N min".
            long playtime = this.saves[sid].playtime / 100000 / 60;
            long playhours = playtime / 60;
            playtime %= 60;
            newButton.transform.GetChild(0).gameObject.GetComponent<Text>().text = version + "<color=blue><b>" + this.saves[sid].savename + "</b></color> [" + this.saves[sid].gametype + "]\nPlaytime: " + (playhours > 0 ? playhours + "h" + playtime + "m" : playtime + " min") + "\n" + creation.ToString("yyyy/MM/dd HH:mm") + "</color>";
        }
    }
	//Assign the keys or the fallback default value if it is missing from the file
	void readbindings () {

		// Row 2 receives no defaults, so it stays 0 (unbound) unless the file sets it. Column 0 is
		// never filled, because all loops start at id 1.
		plctrl.bindings = new int[3, 104];//registered keys in order, fallback 1, fallback 2

		//Set to default
		for (int i = 1; i < 104; i++) {
			plctrl.bindings [0, i] = this.bindingdefaults [i].b1;
			plctrl.bindings [1, i] = this.bindingdefaults [i].b2;
		}
		//Read file
		if (this.fileexists ("Data", "bindings.json")) {
			// Trim drops the trailing newline that savekeybindings writes, so the last line is not
			// an empty entry.
			string[] file = this.readfile ("Data", "bindings.json").Trim ().Split ('\n');
			foreach (string str in file) {
				string[] line = str.Split ('=');
				// Only the field count is checked. A part that is not an integer makes int.Parse
				// throw, and a set outside 0 to 2 or an id outside 0 to 103 throws on the array
				// index.
				if (line.Length != 3) {
					Debug.Log ("Found invalid binding data:" + str);
					continue;
				}
				// The line order is id=set=key, while the array index is [set, id]. For example,
				// "17=1=330" puts 330 into set 1 of id 17.
				plctrl.bindings [int.Parse (line [1]), int.Parse (line [0])] = int.Parse (line [2]);
			}
		}
		//Copy simmilar bindings
		for (int i = 0; i < 3; i++) {
			// Mirror ids are copied after the file is read, so any file value for 18, 52, 49, 50,
			// 68 or 103 is replaced by its source id's value.
			plctrl.bindings [i, 18] = plctrl.bindings [i, 17];
			plctrl.bindings [i, 52] = plctrl.bindings [i, 22];
			plctrl.bindings [i, 49] = plctrl.bindings [i, 47];
			plctrl.bindings [i, 50] = plctrl.bindings [i, 48];
			plctrl.bindings [i, 68] = plctrl.bindings [i, 24];
			plctrl.bindings [i, 103] = plctrl.bindings [i, 102];
		}
		//Set the text of all bindings
		this.setbindingbuttons ();
		//Set the callback for all key bind buttons
		this.setbindingbuttonscallback ();
		// The listeners added by setbindingbuttonscallback stay on the buttons, so the other paths
		// refresh text without adding them again.
		this.canvctrl.updbindinfo ();
	}

	/// <summary>
	/// Rebuilds the table from defaults only, ignoring the file, then overwrites the file with
	/// those defaults.
	/// </summary>
	public void resetbindings () {
		plctrl.bindings = new int[3, 104];

		//Set to default
		for (int i = 1; i < 104; i++) {
			plctrl.bindings [0, i] = this.bindingdefaults [i].b1;
			plctrl.bindings [1, i] = this.bindingdefaults [i].b2;
		}
		// Same mirror copy as in readbindings. Without it, the mirror ids would keep their own
		// defaults instead of following their source ids.
		for (int i = 0; i < 3; i++) {
			plctrl.bindings [i, 18] = plctrl.bindings [i, 17];
			plctrl.bindings [i, 52] = plctrl.bindings [i, 22];
			plctrl.bindings [i, 49] = plctrl.bindings [i, 47];
			plctrl.bindings [i, 50] = plctrl.bindings [i, 48];
			plctrl.bindings [i, 68] = plctrl.bindings [i, 24];
			plctrl.bindings [i, 103] = plctrl.bindings [i, 102];
		}
		this.setbindingbuttons ();
		this.savekeybindings();
		this.canvctrl.updbindinfo ();
	}
	//Save the keys to a file
	void savekeybindings () {
		// The text uses the same id=set=key lines that readbindings parses, with 3 × 103 = 309
		// lines in all, including row 2.
		string newkeys = "";
		for (int i = 0; i < 3; i++) {
			for (int j = 1; j < 104; j++) {
                newkeys += j + "=" + i + "=" + this.plctrl.bindings[i, j] + "\n";
			}
		}
		this.writedatafile("bindings.json", newkeys);
	}
	//Enable button waiting mode and change the text to dots
	public void setbind (int id, int set, GameObject text) {
		// While a rebind is waiting, further clicks are ignored, so only one coroutine polls input
		// at a time.
		if (this.issetingkey)
			return;
		text.transform.GetChild (0).GetComponent<Text> ().text = "....";
		// StartCoroutine runs delaysetkey up to its first yield right away, so issetingkey is
		// already true when this returns.
		StartCoroutine (delaysetkey (id, set));
	}
	//Checks if a key is pressed or axis has changed until a button is pressed or the waiting is disabled
	IEnumerator delaysetkey (int id, int set) {
		// One wait object is reused for every frame instead of allocating a new one each loop.
		WaitForEndOfFrame wait = new WaitForEndOfFrame ();
		this.issetingkey = true;
		Debug.Log ("Waiting key bind for id:" + id + " set:" + set);
		while (this.issetingkey) {
			// Escape and Delete are tested before the general key scan, so neither can be stored
			// as a binding through this loop.
			if (Input.GetKey(KeyCode.Escape)) {//Cancel
				Debug.Log ("Canceled bind for id:" + id + " set:" + set);
				this.issetingkey = false;//clear
			} else if (Input.GetKey(KeyCode.Delete)) {//Remove
				Debug.Log ("Deleted key  id:" + id + " set:" + set);
				// 0 is the unbound value, which getkeyname shows as an empty string.
				this.plctrl.bindings [set, id] = 0;
				this.issetingkey = false;//clear
			} else {
				foreach (KeyCode keyCode in Enum.GetValues(typeof(KeyCode))) {
					// The flag check makes the first pressed KeyCode in enum order win; later
					// pressed keys in the same frame are skipped.
					if (Input.GetKey(keyCode) && this.issetingkey) {
						Debug.Log ("Bound key:" + keyCode + " to id:" + id + " set:" + set);
						this.plctrl.bindings [set, id] = (int)keyCode;
						this.issetingkey = false;//clear
					}
				}
			}
			// Axes are only checked when no key was taken this frame. A deflection above 0.01 on
			// "Axis 0" to "Axis 9" is stored as the negative value -i-1, for example "Axis 4"
			// stores -5.
			for (int i = 0; i < 10; i++) {
				if (this.issetingkey && Mathf.Abs (Input.GetAxis ("Axis " + i)) > 0.01f) {
					Debug.Log ("Set Axis " + (i + 1) + " as key id:" + id + " set:" + set);
					this.plctrl.bindings [set, id] = -i - 1;
					this.issetingkey = false;//clear
				}
			}
			yield return wait;
		}
		// Copying the mirrors after every rebind means a change to a source id (e.g. 17) also
		// moves its mirror (18). A direct rebind of a mirror is replaced by its source's value.
		for (int i = 0; i < 3; i++) {
			plctrl.bindings [i, 18] = plctrl.bindings [i, 17];
			plctrl.bindings [i, 52] = plctrl.bindings [i, 22];
			plctrl.bindings [i, 49] = plctrl.bindings [i, 47];
			plctrl.bindings [i, 50] = plctrl.bindings [i, 48];
			plctrl.bindings [i, 68] = plctrl.bindings [i, 24];
			plctrl.bindings [i, 103] = plctrl.bindings [i, 102];
		}
		// This also replaces the "...." placeholder, including on cancel, where the binding did
		// not change.
		this.setbindingbuttons ();
		this.savekeybindings ();
		this.canvctrl.updbindinfo ();
	}
	//Set text to buttons
	void setbindingbuttons () {
		for (int i = 0; i < 3; i++) {
			for (int j = 1; j < 104; j++) {
                // keybuttons is a flat array with slot id*3+set, so it needs at least 312 entries;
                // null slots are ids or sets with no button.
                if(this.refs.feed.keybuttons[(j*3)+i]!=null) {
                    int iii = i, jjj = j;
                    this.refs.feed.keybuttons[(jjj*3)+iii].transform.GetChild(0).GetComponent<Text>().text = this.getkeyname(this.plctrl.bindings[iii, jjj]);
                }
			}
		}
	}
	//Set the buttons calling bind when clicked on in the menu
	void setbindingbuttonscallback () {
		for (int i = 0; i < 3; i++) {
			for (int j = 1; j < 104; j++) {
                if(this.refs.feed.keybuttons[(j*3)+i]!=null) {
                    int iii = i, jjj = j;
                    // The loop indexes are copied so each listener keeps its own id, set and slot
                    // instead of the final loop values.
                    int obj = jjj*3;
                    this.refs.feed.keybuttons[obj+iii].GetComponent<Button>().onClick.AddListener(delegate {
                        this.setbind(jjj, iii, this.refs.feed.keybuttons[obj+iii]);
                    });
                }
			}
		}
	}
	//Return the name of an axis or a key on the keyboard
	public string getkeyname (int id) {
		// 0 means unbound; positive values are KeyCode names, for example (int)KeyCode.W gives
		// "W".
		if (id == 0)
			return "";
		if (id > 0)
			return ((KeyCode)id).ToString ();
		// A negative value is shown as "Axis " plus -id+1, so -5 is shown as "Axis 6".
		return "Axis " + (-id + 1);
	}

	[HideInInspector]
	//Sorting id
	public int sortid = 1;
	[HideInInspector]
	//If this is the initial data loading
	public bool initialload = true;
	//ordering number of playeritemdata as an arry where the player can have many different items
	[HideInInspector]
	public int[] itemsorderedbytabs = new int[0];
    //A list of acceptable previous version for SaveData
    Dictionary<string,bool> acceptedsaveversion=new Dictionary<string,bool>();
    //A list of acceptable previous version for modifications
    Dictionary<string,bool> acceptedmodversion=new Dictionary<string,bool>();
    
	//Values for ship rotation
	[HideInInspector]
	public float maxshiprotation = 2f;
	/// <summary>
	/// Maps colour names to Unity colours; "darkgrey" is the one custom entry, an opaque grey at
	/// 0.283 per channel.
	/// </summary>
	Dictionary<string, Color> tabcolors = new Dictionary<string, Color> { { "black", Color.black }, { "blue", Color.blue }, { "clear", Color.clear }, { "cyan", Color.cyan }, { "grey", Color.grey}, { "green", Color.green },{"darkgrey", new Color(0.283f,0.283f,0.283f,1f)}, { "magenta", Color.magenta }, { "red", Color.red }, { "white", Color.white }, { "yellow", Color.yellow } };

	//Item order in inventory
	[HideInInspector]
	public int[] invorder = new int[3]{ 2, 1, 3 };
    
	/// <summary>
	/// 132 × 30 × 132 bytes, about 522,720 bytes, allocated with the component.
	/// </summary>
	[HideInInspector]
	public byte[,,] temparray = new byte[132,30,132];
	[HideInInspector]
	public short[] temparray2 = new short[12000];
	/// <summary>
	/// Shape 2 by 2000 by 4.
	/// </summary>
	public short[,,] temparray3 = new short[2,2000,4];
	/// <summary>
	/// Keyed by int, while groupnames holds GroupData keyed by name.
	/// </summary>
	Dictionary<int,GroupData> groupids = new Dictionary<int,GroupData>();

	public Dictionary<string,GroupData> groupnames=new Dictionary<string, GroupData> (); 
	
	//count for each family
	[HideInInspector]
	public int bulletmeshcount = 9;
	[HideInInspector]
	public int raritycount = 11;//rarity count
	/// <summary>
	/// Not shown on the inspector, since the field is private.
	/// </summary>
	int layerlight = 1;//light layer

	//Data for each key. Depending on the input set the bindings have default values.
	[HideInInspector]
	public readonly BindDefault[] bindingdefaults = new BindDefault[104]{
		new BindDefault(){inverted=1,isdown=0},
		new BindDefault(){inverted=1,isdown=0,b1=(int)KeyCode.W,b2=-5},
		new BindDefault(){inverted=-1,isdown=0,b1=(int)KeyCode.S,b2=-5},
		new BindDefault(){inverted=1,isdown=0,b1=(int)KeyCode.D,b2=-9},
		new BindDefault(){inverted=-1,isdown=0,b1=(int)KeyCode.A,b2=-9},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.LeftControl},
		new BindDefault(){inverted=1,isdown=0,b1=(int)KeyCode.LeftShift,b2=(int)KeyCode.JoystickButton7},
		new BindDefault(){inverted=1,isdown=0,b1=(int)KeyCode.Space,b2=-6},
		new BindDefault(){inverted=-1,isdown=0,b1=(int)KeyCode.C,b2=0},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Space,b2=0},
		new BindDefault(){inverted=-1,isdown=0,b1=(int)KeyCode.Q,b2=0},
		new BindDefault(){inverted=1,isdown=0,b1=(int)KeyCode.E,b2=(int)KeyCode.JoystickButton6},
		new BindDefault(){inverted=1,isdown=0,b1=-2,b2=-10},
		new BindDefault(){inverted=1,isdown=0,b1=-1,b2=-4},
		new BindDefault(){inverted=1,isdown=0},//no default binding
		new BindDefault(){inverted=1,isdown=0},//no default binding
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Return,b2=(int)KeyCode.T},
		new BindDefault(){inverted=1,isdown=0,b1=(int)KeyCode.Mouse0,b2=(int)KeyCode.JoystickButton0},
		new BindDefault(){inverted=1,isdown=1},//no default binding
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Tab,b2=(int)KeyCode.JoystickButton11},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.R},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.G,b2=(int)KeyCode.JoystickButton4},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Mouse1,b2=(int)KeyCode.JoystickButton2},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Escape,b2=(int)KeyCode.JoystickButton10},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.F,b2=(int)KeyCode.JoystickButton1},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.L,b2=(int)KeyCode.JoystickButton9},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Alpha1},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Alpha2},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Alpha3},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Alpha4},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Alpha5},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Alpha6},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Alpha7},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Alpha8},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Alpha9},
		new BindDefault(){inverted=1,isdown=0,b1=-3,b2=(int)KeyCode.JoystickButton5},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.BackQuote},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.M},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Q},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.E},
		new BindDefault(){inverted=1,isdown=0,b1=(int)KeyCode.LeftShift},
		new BindDefault(){inverted=1,isdown=0,b1=(int)KeyCode.LeftControl},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Mouse2},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Mouse0},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Mouse1},
		new BindDefault(){inverted=1,isdown=0,b1=(int)KeyCode.LeftShift},
		new BindDefault(){inverted=1,isdown=0,b1=(int)KeyCode.Space},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Mouse0},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Mouse1},
		new BindDefault(){inverted=1,isdown=2},
		new BindDefault(){inverted=1,isdown=2},
		new BindDefault(){inverted=1,isdown=0,b1=(int)KeyCode.LeftControl},
		new BindDefault(){inverted=1,isdown=0},
		new BindDefault(){inverted=1,isdown=0,b1=(int)KeyCode.Delete},
		new BindDefault(){inverted=1,isdown=0,b1=(int)KeyCode.W,b2=-10},
		new BindDefault(){inverted=-1,isdown=0,b1=(int)KeyCode.S,b2=-10},
		new BindDefault(){inverted=1,isdown=0,b1=(int)KeyCode.D,b2=-9},
		new BindDefault(){inverted=-1,isdown=0,b1=(int)KeyCode.A,b2=-9},
		new BindDefault(){inverted=1,isdown=0,b1=(int)KeyCode.Space,b2=-6},
		new BindDefault(){inverted=-1,isdown=0,b1=(int)KeyCode.C,b2=-6},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.LeftShift,b2=(int)KeyCode.JoystickButton6},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.LeftControl},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.V,b2=(int)KeyCode.JoystickButton8},
		new BindDefault(){inverted=1,isdown=0,b1=(int)KeyCode.E,b2=-7},
		new BindDefault(){inverted=-1,isdown=0,b1=(int)KeyCode.Q,b2=-7},
		new BindDefault(){inverted=1,isdown=0,b1=-1,b2=-4},
		new BindDefault(){inverted=1,isdown=0,b1=-2,b2=-5},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.LeftAlt,b2=(int)KeyCode.JoystickButton7},
		new BindDefault(){inverted=1,isdown=0},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Tab,b2=(int)KeyCode.JoystickButton9},
		new BindDefault(){inverted=1,isdown=0,b1=(int)KeyCode.Mouse0,b2=(int)KeyCode.JoystickButton0},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Mouse1,b2=(int)KeyCode.JoystickButton4},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Mouse2,b2=(int)KeyCode.JoystickButton2},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Z},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.X,b2=(int)KeyCode.JoystickButton5},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Alpha1,b2=(int)KeyCode.JoystickButton3},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Alpha2,b2=(int)KeyCode.JoystickButton3},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Alpha3,b2=(int)KeyCode.JoystickButton3},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Alpha4,b2=(int)KeyCode.JoystickButton3},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Alpha5,b2=(int)KeyCode.JoystickButton3},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Alpha6,b2=(int)KeyCode.JoystickButton3},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Alpha7,b2=(int)KeyCode.JoystickButton3},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Alpha8,b2=(int)KeyCode.JoystickButton3},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Alpha9,b2=(int)KeyCode.JoystickButton3},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Keypad8},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Keypad2},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Keypad6},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Keypad4},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Keypad9},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Keypad3},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.R,b2=(int)KeyCode.JoystickButton9},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.B},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.F1},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.F2},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.F3},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.F4},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.F5},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.F6},
		new BindDefault(){inverted=1,isdown=0,b1=(int)KeyCode.LeftShift},
		new BindDefault(){inverted=1,isdown=0,b1=(int)KeyCode.LeftControl},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.F7},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.F8},
		new BindDefault(){inverted=1,isdown=1,b1=(int)KeyCode.Mouse2},
		new BindDefault(){inverted=1,isdown=0,b1=(int)KeyCode.Mouse2},
	};
	/// <summary>
	/// Entry 0 is a placeholder, since every binding loop starts at id 1, and the array length must
	/// match the 104 columns of plctrl.bindings. readonly fixes only the array reference, not its
	/// entries. b1 and b2 follow the same encoding as the table: positive for a KeyCode, negative
	/// for an axis, and 0 for none.
	/// </summary>
	[HideInInspector]
	public class BindDefault{
		/// <summary>
		/// KeyCode.None is 0, so an unset default reads as unbound and shows as an empty name.
		/// </summary>
		public int b1=(int)KeyCode.None;
		public int b2=(int)KeyCode.None;
		/// <summary>
		/// Not read or written by the binding code here.
		/// </summary>
		public int[] binds;
		public int inverted=1;
		/// <summary>
		/// Defaults to 1 when an entry does not set it; the entries use 0, 1 or 2.
		/// </summary>
		public int isdown=1;
	}
}
