using System;

[Serializable]
public class Msg_1_Joinrequest : NetMsg {
  public byte msgtype { get { return 1; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public PlayerInfo playerinfo;
  public string password = "";
  public bool iseditor;
  public string clientversion = "";
}//End of class msg.
