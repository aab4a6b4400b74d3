using System;

[Serializable]
public class Msg_41_Syncwaveinterval : NetMsg {
  public byte msgtype { get { return 41; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int time;
  public int wavedifficulty;
  public bool safearea;
  public bool sectorclear;
}//End of class msg.
