using System;

[Serializable]
public class Msg_40_Upvehidinv : NetMsg {
  public byte msgtype { get { return 40; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int vehiid;
  public int invid;
  public string inv;
}//End of class msg.
