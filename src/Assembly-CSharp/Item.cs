using System;

// An inventory slot: item type (Data_Item.index), stack size and the item's own values (ammo, parameter, time).
[Serializable]
public class Item {
  public int type;
  public int size;
  public int other;
  public int param;
  public int time;
}

// An item type and count; temp and tempstack are scratch values of a store or fetch task.
[Serializable]
public class SimpleItem {
  public int type;
  public int size;
  public int temp;
  public int tempstack;
}
