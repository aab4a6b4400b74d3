using System;

[Serializable]
public class Msg_28_Updplstats : NetMsg {
  public byte msgtype { get { return 28; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int[] p;
}//End of class msg.
