/*
 * Refreshes mod icons in the menu, adds and removes ship-design rows in the creative list, and
 * rebuilds all per-block runtime data. loadresources_blocks resets every lookup table and replaces
 * both hidden prefab parents, so each call discards the previous results. For each block it builds
 * a prefab instance with an LOD group, a ghost preview with blue and red children, parsed
 * extra-collider descriptions and entries parsed from its property string. It reads grididdata,
 * blockdata, griddata, groupnames, meshdata and materialdata, so those need to be filled before it
 * runs. The creative-list add and remove methods find rows by object name, which is set to the
 * ship class.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;
using System.Collections;
using UnityEngine.Events;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.EventSystems;

public partial class DATA_Control:MonoBehaviour{

/// <summary>
/// Coroutine that waits 0.05 seconds, then sets the icon of the menu row for each mod folder whose
/// Modinfo.json names an icon found in imagedata. Folder index i maps to sibling i+2 under the
/// template's parent, so rows must be in the same order that getdirectories returns. Folders
/// without Modinfo.json are skipped but still advance i.
/// </summary>
IEnumerator updatemodicons(){
	yield return new WaitForSeconds(0.05f);
	string[]modfolders=getdirectories("Mods");
	for(int i=0;i<modfolders.Length;i++){
		string modfolder=modfolders[i];
		if(fileexists("Mods",modfolder,"Modinfo.json")){
			ModInfo minfo=JsonUtility.FromJson<ModInfo>(readfile("Mods",modfolder,"Modinfo.json"));
						if(imagedata.ContainsKey(minfo.icon)){
							refs.menu.modtemplate.transform.parent.GetChild(i+2).GetChild(2).GetComponent<Image>().sprite=imagedata[minfo.icon].sprite;
						}
		}
	}
}
/// <summary>
/// Clones the template row under the same parent. The row's name is the ship class, which
/// removeshipfromshipcreativelist matches on.
/// </summary>
public void appendshiptoshiptocreativelist(Data_Shipclass ship){
		        GameObject global = refs.ui.designcreativetemplate;
				string shipname=ship.shipclass;
		        GameObject eq = Instantiate(global, global.transform.parent);
		        eq.SetActive(true);
		        eq.name = shipname;
				eq.GetComponent<Image>().color=ship.isvanila?new Color(0f,0.90980392f,1f,1f):new Color(0f,0.6431373f,1f,1f);//#00E8FF - #00A4FF
		        eq.transform.GetChild(0).gameObject.GetComponent<Text>().text = shipname;
		        // The lambda captures the local shipname string, so the button spawns the class
		        // named when the row was built.
		        eq.transform.GetChild(1).gameObject.GetComponent<Button>().onClick.AddListener(() => {
		            plctrl.creativeships(shipname);
		        });
				// Only non-vanilla designs show the delete button, which passes the ship object
				// itself to the designer.
				eq.transform.GetChild(2).gameObject.SetActive(!ship.isvanila);
				eq.transform.GetChild(2).gameObject.GetComponent<Button>().onClick.AddListener(() => {
		            pdactrl.designer_deletedesign(ship);
		        });
    }
/// <summary>
/// Destroys the first row whose name equals the ship class. The loop starts at child 1, so child 0
/// is never checked, and a missing name does nothing.
/// </summary>
public void removeshipfromshipcreativelist(Data_Shipclass ship){
	Transform traf=refs.ui.designcreativetemplate.transform.parent;
	for(int i=1;i<traf.childCount;i++){
		GameObject obj=traf.GetChild(i).gameObject;
		if(obj.name==ship.shipclass){
			Destroy(obj);
			return;
		}
	}
}
void loadresources_blocks(){
	// Every table is replaced with a new empty one, so entries from an earlier load never carry
	// over.
	blockstore=new Dictionary<int, List<Vector2Int>>();
	blockgen=new Dictionary<int, List<Vector2Int>>();
	blockcons=new Dictionary<int, List<Vector2Int>>();
		blockgenstate=new Dictionary<int, List<Vector3Int>>();
	blockconsstate=new Dictionary<int, List<Vector3Int>>();
		blockgenshipstate=new Dictionary<int, List<Vector4Int>>();
	blockconsshipstate=new Dictionary<int, List<Vector4Int>>();
	blockgenshipstategroup=new Dictionary<int, List<Consume4Info>>();
	blockconsshipstategroup=new Dictionary<int, List<Consume4Info>>();
	blockshields=new List<Vector2Int>();//blockid,shieldlvl
	blockswithextcol=new List<int>();
	crafterblocks=new List<int>();
	crafterblocksnames=new List<string>();
	automatonblocks=new List<int>();
	// Each grid id gets an empty list up front so the property parser can index these tables by
	// grid id without a key check. A duplicate grid id would throw in Add.
	foreach(Data_Grid data in grididdata){
		blockstore.Add(data.id,new List<Vector2Int>());
		blockgen.Add(data.id,new List<Vector2Int>());
		blockcons.Add(data.id,new List<Vector2Int>());
		blockgenstate.Add(data.id,new List<Vector3Int>());
		blockconsstate.Add(data.id,new List<Vector3Int>());
		blockgenshipstate.Add(data.id,new List<Vector4Int>());
		blockconsshipstate.Add(data.id,new List<Vector4Int>());
		blockgenshipstategroup.Add(data.id,new List<Consume4Info>());
		blockconsshipstategroup.Add(data.id,new List<Consume4Info>());
	}
	// Boost lists are created per block only when a boost property appears.
	blockboost=new Dictionary<int, List<Consume5Info>>();//blockid,consumevalue
	// These map one value per block, so a block declaring the same property twice throws in Add.
	blockthrust=new Dictionary<int, Vector3Int>();
	blockthrustrotele=new Dictionary<int, Vector3Int>();
	blockthrustrotwater=new Dictionary<int, Vector3Int>();
	blocksensorrangeshipstate=new Dictionary<int, Vector3Int>();
	blocksensorrange=new Dictionary<int, int>();
	//destroy old instances
	if(blockprefabparent!=null){
	Destroy(blockprefabparent);
	}
	blockprefabparent=new GameObject();
	blockprefabparent.SetActive(false);
	blockprefabparent.name="LIST PREFABS";
	if(ghostblockprefabparent!=null){
	Destroy(ghostblockprefabparent);
	}
	ghostblockprefabparent=new GameObject();
	ghostblockprefabparent.SetActive(false);
	ghostblockprefabparent.name="LIST GHOST PREFABS";
	foreach(Data_Block block in blockdata.Values){
		int blockid=block.index;
		if(block.script=="COMP_Automaton"){
			automatonblocks.Add(blockid);
		}
		if(block.iscrafter){
			crafterblocks.Add(block.index);
			crafterblocksnames.Add(block.identifier);
		}
		//create extra collider
		if(block.extcollider!=null&&block.extcollider.Length>0){
			List<Data_Block_Colliderdata>tempa=new List<Data_Block_Colliderdata>();
			foreach(string extra in block.extcollider.Split('^')){
				string[]extrad=extra.Split(';');
				Data_Block_Colliderdata tempb=new Data_Block_Colliderdata();
				tempa.Add(tempb);
				tempb.issphere=extrad[0]!="box";
				tempb.size=extrad.Length>1?float.Parse(extrad[1],CultureInfo.InvariantCulture):1f;
				if(extrad.Length>4){
					tempb.haspos=true;
					tempb.position=parsevector3(extrad[2],extrad[3],extrad[4],0,blockid);
				}
			}
			block.extcolliders=tempa.ToArray();
			blockswithextcol.Add(blockid);
		}
		//create main instance
		if(block.index==14){//cockpit
			block.instance=Instantiate(refs.prefab.cockpitprefab);
		}else{
			// Blocks other than the cockpit start from an empty object on layer 21.
			block.instance=new GameObject("COMP-"+blockid);
			block.instance.layer=21;
		}
		//create lod group
		//adding chunks
		block.instance.transform.parent=blockprefabparent.transform;
		if(block.components!=null&&block.components.Length!=0){
			// An existing LODGroup is reused, since an instantiated prefab may already carry one.
			LODGroup lodGroup=block.instance.GetComponent<LODGroup>();
			if(lodGroup==null){
				lodGroup=block.instance.AddComponent<LODGroup>();
			}
			List<Renderer>lod0=new List<Renderer>();
			List<Renderer>lod1=new List<Renderer>();
			List<Renderer>lod2=new List<Renderer>();
			Transform blockinstancetransformlod=block.instance.transform;
			//DefineBlock
			Data_Block_Comp1[] c1comp=block.components;
			GameObject[]rootobjectarray=new GameObject[c1comp.Length];
			// Root components get the block instance in rootobjectarray. Each part is handed the
			// shared array and the three renderer lists.
			for(int i=0;i<rootobjectarray.Length;i++){
				if(block.components[i].isroot){
					rootobjectarray[i]=block.instance;
				}
				_createblockpart(c1comp[i],1,block,i,rootobjectarray,blockinstancetransformlod,lod0,lod1,lod2);
			}
			// The number of LOD levels follows which lists received renderers. If lod1 is empty,
			// only one level is set, even when lod2 has renderers.
			if(lod1.Count>0){
				if(lod2.Count>0){
					lodGroup.SetLODs(new LOD[]{new LOD(block.lod0dist,lod0.ToArray()),new LOD(block.lod1dist,lod1.ToArray()),new LOD(block.lod2dist,lod2.ToArray())});
				}else{
					lodGroup.SetLODs(new LOD[]{new LOD(block.lod0dist,lod0.ToArray()),new LOD(block.lod1dist,lod1.ToArray())});
				}
			}else{
				lodGroup.SetLODs(new LOD[]{new LOD(block.lod0dist,lod0.ToArray())});
			}
			// Bounds are recalculated after SetLODs so they cover the renderers just assigned.
			lodGroup.RecalculateBounds();
		}
		if(block.index==14){//cockpit
			// The cockpit ghost comes from its own prefab. The loop that adds ghost meshes below
			// still uses child 0 and child 1 of this instance.
			block.ghostinstance=Instantiate(refs.prefab.cockpitghostprefab);
			block.ghostinstance.transform.parent=ghostblockprefabparent.transform;
			block.ghostinstance.name="GHOST-"+blockid;
			block.ghostinstance.layer=5;	
		}else{
			//create ghost instance
			block.ghostinstance=new GameObject();
			block.ghostinstance.transform.parent=ghostblockprefabparent.transform;
			block.ghostinstance.name="GHOST-"+blockid;
			block.ghostinstance.layer=5;
			//find any component that is the size of the object and add a collider
			//adding ghost components
			GameObject ghostbluecolor=new GameObject();
			GameObject ghostredcolor;
			if(block.components!=null){
				for(int i=0;i<block.components.Length;i++){
					if(block.components[i].layer==14){
						addcollidertoobj(block.ghostinstance,block.components[i].collider,block.index);
						break;
					}
				}
			}
			// The red child is copied from the still-empty blue object. Parenting blue first makes
			// it child 0 and red child 1, which the ghost mesh loop depends on.
			ghostredcolor=Instantiate(ghostbluecolor);
			ghostbluecolor.transform.parent=block.ghostinstance.transform;
			ghostredcolor.transform.parent=block.ghostinstance.transform;
			ghostbluecolor.transform.localPosition=new Vector3(0f,0f,0f);
			ghostredcolor.transform.localPosition=new Vector3(0f,0f,0f);
			ghostredcolor.layer=26;
			ghostbluecolor.layer=26;
			ghostredcolor.name="red";
			ghostbluecolor.name="blue";
		
		}
		//add ghost block to the red / blue part
		if(block.ghostblock.Length!=0){
			for(int i=0;i<block.ghostblock.Length;i++){
				for(int j=0;j<2;j++){
					GameObject blockc=new GameObject();
					Transform trans=blockc.transform;
					trans.parent=block.ghostinstance.transform.GetChild(j);
					blockc.AddComponent<MeshRenderer>().material=materialdata[j==0?"buildblue":"buildred"];
					string[]temp=block.ghostblock[i].Split(';');
					string x=temp[0];
					// An unknown mesh falls back to the "invalid" key, which therefore has to
					// exist in meshdata.
					if(!meshdata.ContainsKey(x)){
						Debug.LogWarning("Missing mesh:"+x+" for ghost component "+i+" from block "+block.identifier);
						x="invalid";
					}
					blockc.AddComponent<MeshFilter>().sharedMesh=meshdata[x];
					// Missing groups default to a zero position, zero rotation and unit scale.
					trans.localPosition=temp.Length>3?parsevector3(temp[1],temp[2],temp[3],9,blockid):new Vector3(0,0f,0);
					trans.localEulerAngles=temp.Length>6?parsevector3(temp[4],temp[5],temp[6],10,blockid):new Vector3(0, 0f, 0);
					trans.localScale=temp.Length>9?parsevector3(temp[7],temp[8],temp[9],11,blockid):new Vector3(1,1f,1);
				}
			}
		}
		//Assign stuff
		if(block.properties!=null&&block.properties.Length>0){
			foreach(string prop in block.properties.Split(';')){
				string[]temptempa=prop.Split('=');
				int grididtemp=0;
				if(temptempa[0].StartsWith("gen")||temptempa[0].StartsWith("cons")||temptempa[0]=="store"||temptempa[0]=="boost"||temptempa[0]=="weapgrid"){
					if(!griddata.ContainsKey(temptempa[1])){
						Debug.LogWarning("Invalid grid ("+temptempa[1]+") for block "+block.identifier);
						continue;
					}
					grididtemp=griddata[temptempa[1]].id;
				}
				if(temptempa[0]=="store"){
					blockstore[grididtemp].Add(new Vector2Int(blockid,int.Parse(temptempa[2])));
					block.triggerpowercalc=true;
				}else if(temptempa[0]=="consstate"){
					blockconsstate[grididtemp].Add(new Vector3Int(blockid,int.Parse(temptempa[2]),int.Parse(temptempa[3])));
					block.triggerpowercalc=true;
				}else if(temptempa[0]=="genstate"){
					blockgenstate[grididtemp].Add(new Vector3Int(blockid,int.Parse(temptempa[2]),int.Parse(temptempa[3])));
					block.triggerpowercalc=true;
				}else if(temptempa[0]=="gen"){
					blockgen[grididtemp].Add(new Vector2Int(blockid,int.Parse(temptempa[2])));
					block.triggerpowercalc=true;
				}else if(temptempa[0]=="cons"){
					blockcons[grididtemp].Add(new Vector2Int(blockid,int.Parse(temptempa[2])));
					block.triggerpowercalc=true;
				}else if(temptempa[0]=="genshipstate"){
					Vector4Int v=new Vector4Int(blockid,int.Parse(temptempa[2]),int.Parse(temptempa[3]),int.Parse(temptempa[4]));
					blockgenshipstate[grididtemp].Add(v);
					block.triggerpowercalc=true;
				}else if(temptempa[0]=="consshipstate"){
					Vector4Int v=new Vector4Int(blockid,int.Parse(temptempa[2]),int.Parse(temptempa[3]),int.Parse(temptempa[4]));
					blockconsshipstate[grididtemp].Add(v);
					block.triggerpowercalc=true;
				}else if(temptempa[0]=="genshipstategroup"){
					// Group variants also need field 4 to be a known group name. Field 2 and field
					// 3 are stored as integers along with the group id.
					if(!groupnames.ContainsKey(temptempa[4])){
						Debug.LogWarning("Invalid grid ("+temptempa[1]+") for block "+block.identifier);
						continue;
					}
					Consume4Info v=new Consume4Info(blockid,int.Parse(temptempa[2]),int.Parse(temptempa[3]),groupnames[temptempa[4]].id);
					blockgenshipstategroup[grididtemp].Add(v);
					block.triggerpowercalc=true;
				}else if(temptempa[0]=="consshipstategroup"){
					if(!groupnames.ContainsKey(temptempa[4])){
						Debug.LogWarning("Invalid grid ("+temptempa[1]+") for block "+block.identifier);
						continue;
					}
					Consume4Info v=new Consume4Info(blockid,int.Parse(temptempa[2]),int.Parse(temptempa[3]),groupnames[temptempa[4]].id);
					blockconsshipstategroup[grididtemp].Add(v);
					block.triggerpowercalc=true;
				}else if(temptempa[0]=="thrust"){
					// The thrust, sensor and shield keys carry numbers directly from field 1
					// onward, with no grid lookup.
					blockthrust.Add(blockid,new Vector3Int(int.Parse(temptempa[1]),int.Parse(temptempa[2]),int.Parse(temptempa[3])));
					block.triggerpowercalc=true;
				}else if(temptempa[0]=="thrustrotele"){
					blockthrustrotele.Add(blockid,new Vector3Int(int.Parse(temptempa[1]),int.Parse(temptempa[2]),int.Parse(temptempa[3])));
					block.triggerpowercalc=true;
						}else if(temptempa[0]=="thrustrotwater"){
					blockthrustrotwater.Add(blockid,new Vector3Int(int.Parse(temptempa[1]),int.Parse(temptempa[2]),int.Parse(temptempa[3])));
					block.triggerpowercalc=true;
				}else if(temptempa[0]=="boost"){
					// Boost fields are grid, amount, acc, state1 and state2, and several boost
					// entries on one block accumulate in its list.
					Consume5Info v=new Consume5Info{gridid=grididtemp,amount=int.Parse(temptempa[2]),acc=int.Parse(temptempa[3]),state1=int.Parse(temptempa[4]),state2=int.Parse(temptempa[5])};
					if(!blockboost.ContainsKey(blockid)){
						blockboost.Add(blockid, new List<Consume5Info>{v});
					}else{
						blockboost[blockid].Add(v);
					}
					block.triggerpowercalc=true;
				}else if(temptempa[0]=="sensorrangeshipstate"){
					blocksensorrangeshipstate.Add(blockid,new Vector3Int(int.Parse(temptempa[1]),int.Parse(temptempa[2]),int.Parse(temptempa[3])));
					block.triggerpowercalc=true;
				}else if(temptempa[0]=="sensorrange"){
					blocksensorrange.Add(blockid,int.Parse(temptempa[1]));
					block.triggerpowercalc=true;
				}else if(temptempa[0]=="shield"){
					// A shield entry sets the max-shield recalculation flag rather than the power
					// one.
					blockshields.Add(new Vector2Int(blockid,int.Parse(temptempa[1])));
					block.triggermaxshieldcalc=true;
				}else{
					// Unrecognised keys are logged and skipped, so loading continues with the next
					// entry.
					Debug.LogWarning("Unknown block property:"+temptempa[0]+" ("+block.name+")");
				}
			}
		}
	}
}
}
