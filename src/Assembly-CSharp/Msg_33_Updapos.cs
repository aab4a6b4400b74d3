using System;

[Serializable]
public class Msg_33_Updapos : NetMsg {
  public byte msgtype { get { return 33; } }
  public static bool reliable = false;
  public bool isreliable { get { return reliable; } }

  public int[] pl;
  public Msg_16_Updspos[] s;
  public Msg_36_Updvpos[] v;
}//End of class msg.
