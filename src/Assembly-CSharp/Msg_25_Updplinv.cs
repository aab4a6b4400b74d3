using System;

[Serializable]
public class Msg_25_Updplinv : NetMsg {
  public byte msgtype { get { return 25; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public string belt;
  public string back;
  public string suit;
}//End of class msg.
