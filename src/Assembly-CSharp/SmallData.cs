using System;
using System.Collections.Generic;
using UnityEngine;

// Small holders of ships, blocks and content.

// A planted slot of a hydroponics block: grow time left and seed item type (<1 harvested).
[Serializable]
public class GrowData {
  public int time;
  public int itemtype;
}

// A block group (rcs, shields, ...) and its block types.
public class GroupData {
  public int id;
  public List<int> blockids = new List<int>();
}

// Generation or consumption of a block in a group: amount while ship button state (set*100+id) is on.
public class Consume4Info {
  public int blockid;
  public int amount;
  public int state;
  public int groupid;
  public Consume4Info(int _blockid, int _amount, int _state, int _groupid) {
    blockid = _blockid; amount = _amount; state = _state; groupid = _groupid;
  }
}

// Booster consumption of a block: grid, amount, acceleration, two ship button states.
public class Consume5Info {
  public int gridid;
  public int amount;
  public int acc;
  public int state1;
  public int state2;
}

[Serializable]
public class IntString {
  public int i;
  public string s;
}

// A file name and its text.
public class Vector2String {
  public string a;
  public string b;
  public Vector2String(string _a, string _b) { a = _a; b = _b; }
}

[Serializable]
public partial struct Vector4Int {
  public int x;
  public int y;
  public int z;
  public int w;
  public Vector4Int(int _x, int _y, int _z, int _w) { x = _x; y = _y; z = _z; w = _w; }
}

// A box: corner and size.
public struct Vector6Int {
  public int x;
  public int y;
  public int z;
  public int lx;
  public int ly;
  public int lz;
}

// A hull breach of a ship.
public class BreachData {
  public int id;
  public int type;
  public int damage;
  public int direction; // 0 up, 1 down, 2 left, 3 right, 4 forward, 5 back
  public Vector3 localpos;
  public Vector3 normal;
  public Vector4Int dictkey;
  public Node node;
}
