using System;

[Serializable]
public class Msg_37_Editcube : NetMsg {
  public byte msgtype { get { return 37; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int shipid;
  public int foundindex;
  public string type;
  public int x;
  public int y;
  public int z;
  public int faction;
}//End of class msg.
