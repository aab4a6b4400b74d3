using System;

[Serializable]
public class Msg_44_Compcmd : NetMsg {
  public byte msgtype { get { return 44; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int shipid;
  public int compid;
  public CMD cmd;
  public int data1;
  public int data2;
}//End of class msg.
