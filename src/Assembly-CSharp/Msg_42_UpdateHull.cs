using System;

[Serializable]
public class Msg_42_UpdateHull : NetMsg {
  public byte msgtype { get { return 42; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int shipid;
  public string design;
  public string walls;
  public string floors;
  public float thickness;
  public int deckheight;
}//End of class msg.
