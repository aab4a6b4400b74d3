using UnityEngine;

// A block slot of a ship (SHIP_Control.cubes): its object, component script and state.
public class Run_Comp {
  public bool inuse;
  public int index;
  public int type; // Data_Block.index
  public int hp;
  public int state;
  public int group;
  public int direction; // DIRECTION.rottodir of its rotation
  public bool isdamaged;
  public bool isdamageyellow;
  public bool isdamagedred;
  public GameObject cube;
  public Transform cubetr;
  public IComp cubectrl;
}
