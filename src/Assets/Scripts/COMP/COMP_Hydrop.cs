/*
 * Grows plants in the PLANT child slots of a hydroponics block, keeping each slot's seed type and
 * remaining seconds in the ship's shipstore list. cmd PLANT and HARVEST change a slot and are
 * relayed over the network. A ship one-second timer calls growplant to count down and swap meshes
 * through the growth stages. Child names encode slot state as SUBCOMP-code-type, with 120+slot for
 * empty, 130+slot for growing and 140+slot for grown.
 */
using UnityEngine;
using System.Collections.Generic;



public class COMP_Hydrop : IComp
{

	public int BLOCKID { get; private set; }
	public int BLOCKTYPE { get; private set; }
    private SHIP_Control shipctrl;
    private DATA_Control datactrl;
    private NETWORK_Control netctrl;
    private GAME_Control gamectrl;
    private CANVAS_Control canvctrl;

    /// <summary>
    /// Collects PLANT children as slots in hierarchy order, then replays stored seeds through cmd
    /// PLANT without network. The stored countdown is put back afterwards because PLANT resets it,
    /// and is raised to at least 1.
    /// </summary>
    public void init(GameObject _gameObject, SHIP_Control _shipctrl, int index, int blocktype)
    {
		BLOCKTYPE = blocktype;
		BLOCKID = index;
        this.shipctrl = _shipctrl;
        datactrl = _shipctrl.getDatactrl();
        gamectrl = _shipctrl.getGamectrl();
        netctrl = _shipctrl.getNetctrl();
        canvctrl = _shipctrl.getCanvctrl();
        transf = _gameObject.transform;
        shipctrl.Timer1s += growplant;
        shipstore = shipctrl.storegrow1[this.BLOCKID];

		foreach(Transform child in _gameObject.transform)
		{
			GameObject childgo = child.gameObject;
			if(childgo.name == "PLANT")
			{
				childgo.name = "SUBCOMP-"+(120+plants.Count)+"-"+this.BLOCKTYPE;
				plants.Add(new Plant{go = childgo, tr = child, meshf = childgo.GetComponent<MeshFilter>(), col = childgo.GetComponent<SphereCollider>()});
			}
		}
			

		if(shipstore.Count > 0)
			for(int i=0; i<shipstore.Count && i<plants.Count ;i++)
	    		if(shipstore[i] != null && shipstore[i].itemtype > 0)
				{
					int tmptime = shipstore[i].time; //== resets timer
					cmd(CMD.PLANT,i,shipstore[i].itemtype,false); //==has different effects when server/client
					shipstore[i].time = tmptime;
					if(shipstore[i].time < 1)
						shipstore[i].time = 1;
				}
	}



	private List<Plant> plants = new List<Plant>();
	/// <summary>
	/// meshstage starts at -1 so the first growplant always assigns a mesh.
	/// </summary>
	private class Plant
	{
		public GameObject go;
		public Transform tr;
		public  MeshFilter meshf;
		public SphereCollider col;
		public string[] meshstages;
		public int meshstage = -1;
		public int maxtime = 1;
	}



	/// <summary>
	/// With request set, a server broadcasts and then applies the command locally, while a client
	/// only sends it to the server and returns false.
	/// </summary>
	public bool cmd(CMD cmd, int slot, int seedorplid, bool request)
	{

		if(request && netctrl.cansend)
		{
			Msg_44_Compcmd msg = new Msg_44_Compcmd ();msg.shipid = shipctrl.shipid;
											msg.cmd = cmd; msg.compid = BLOCKID; msg.data1 = slot; msg.data2 = seedorplid;
			if(netctrl.isserver) netctrl.sendtoclients(msg, true);
			else {netctrl.sendtoserver(msg, true); return false;}
		}
		

		if(cmd == CMD.PLANT)
		{
			if(slot < 0 || slot > plants.Count-1)
			{
				Debug.LogWarning("Invalid plant slot,  "+slot+" "+plants.Count);
				return true;
			}
			Plant plant = plants[slot];
			plant.go.name = "SUBCOMP-"+(130+slot)+"-"+this.BLOCKTYPE;
			if(plant.col != null) plant.col.center = new Vector3(0f,0.24f,0f);
			// seeddata is split on ';' into growth time, comma-separated stage mesh names, and an
			// optional third part of item,count pairs for the harvest.
			string[] tmp = datactrl.itemiddata[seedorplid].seeddata.Split(';');
			plant.meshstages = tmp[1].Split(',');
			int maxt = int.Parse(tmp[0]);
			plant.maxtime = maxt;
			plant.meshstage = -1;

			// Pads shipstore with nulls so slot is a valid index.
			for(int i=shipstore.Count; i<slot+1; i++)
				shipstore.Add(null);

			shipstore[slot] = new GrowData{time = maxt, itemtype = seedorplid};
			// Shows the first stage at once; growplant also counts every planted slot down by one
			// here.
			growplant();
			gamectrl.checkmission("plant",seedorplid,1,"",new Vec3(transf.position));
		}


		if(cmd == CMD.HARVEST)
		{
			if(slot < 0 || slot > plants.Count-1)
			{
				Debug.LogWarning("Invalid plant slot,  "+slot+" "+plants.Count);
				return true;
			}
			if(shipstore[slot].itemtype < 1) {shipctrl.getPlctrl().popuptext("Plant has already been harvested."); return true;}
			Plant plant = plants[slot];
			plant.go.name = "SUBCOMP-"+(120+slot)+"-"+this.BLOCKTYPE;
			if(plant.col != null) plant.col.center = new Vector3(0f,0f,0f);
			plant.meshf.mesh = datactrl.meshdata["p_plot"];

			// Only the player whose id was passed receives the harvest items; every peer clears
			// the slot.
			if(datactrl.playerinfo.playerid == seedorplid)
			{
				string[] seeded = datactrl.itemiddata[shipstore[slot].itemtype].seeddata.Split(';');

				if(seeded.Length > 2)
				{
					seeded = seeded[2].Split(',');
					for(int i=0; i<seeded.Length-1; i+=2)
					{
						shipctrl.getPlctrl().giveitem(seeded[i],int.Parse(seeded[i+1]), true, false);
					}

					shipctrl.getPlctrl().countitems();
					shipctrl.getPlctrl().networkcomands("updinv");
					canvctrl.updateinventory();
			            gamectrl.audiomanager("select");
		            	shipctrl.getPlctrl().updateequippeditem(false, true);

					gamectrl.checkmission("harvest",datactrl.itemdata[seeded[0]].index,1,"",new Vec3(transf.position));
				}
			}
				
			shipstore[slot].itemtype = -1;
		}

		return true;
	}



	private List<GrowData> shipstore;

	private Transform transf;


    /// <summary>
    /// On the server with dropitems, spawns one item of each planted slot's stored type at the
    /// block's position.
    /// </summary>
    public void onDestroy(bool dropitems)
    {
        shipctrl.Timer1s -= growplant;

        if(dropitems && netctrl.isserver)
        {
            Vec3 pos = gamectrl.getitemlocalpos(shipctrl.shipid, new Vec3(transf.position));
            for(int i=0; i<shipstore.Count ;i++)
                    if(shipstore[i] != null && shipstore[i].itemtype > 0)
                           gamectrl.spawnitem(-1,new Item{type = shipstore[i].itemtype, size = 1},pos,false,shipctrl.shipid,true);
        }
    }

	/// <summary>
	/// Stage = elapsed*(stages-1)/maxtime in integer math; e.g. maxtime 10 with 4 stages: time 10
	/// gives 0, time 5 gives 5*3/10 = 1, time 0 gives 3, the last stage, which marks the plant
	/// grown. Mesh, name and a random yaw change only when the stage changes.
	/// </summary>
	private void growplant()
	{
		for(int i=0; i<shipstore.Count; i++)
		{
			if(shipstore[i] != null && i<plants.Count && shipstore[i].itemtype > 0)
			{
				Plant plant = plants[i];
				
				if(shipstore[i].time > 0) shipstore[i].time--;

				int newmeshstage = (plant.maxtime-shipstore[i].time)*(plant.meshstages.Length-1)/plant.maxtime;

				if(newmeshstage != plant.meshstage)
				{
					if(newmeshstage >= plant.meshstages.Length-1)
					{
						plant.go.name = "SUBCOMP-"+(140+i)+"-"+this.BLOCKTYPE;
						if(plant.col != null) plant.col.center = new Vector3(0f,0.24f,0f);
						plant.meshf.mesh = datactrl.meshdata[plant.meshstages[plant.meshstages.Length-1]];
					}
					else plant.meshf.mesh = datactrl.meshdata[plant.meshstages[newmeshstage]];

					plant.tr.localEulerAngles = new Vector3(0f, Random.Range(0,360), 0f);
					plant.meshstage = newmeshstage;
				}  
			}
		}
	}

    public void pressButton(int id, int type, int state, bool request, bool bypass) {}

}
