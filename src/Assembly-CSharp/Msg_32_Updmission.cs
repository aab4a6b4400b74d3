using System;

[Serializable]
public class Msg_32_Updmission : NetMsg {
  public byte msgtype { get { return 32; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public bool isdestroy;
  public int destroyid;
  public MissionStore mission;
}//End of class msg.
