using System;

[Serializable]
public class Msg_2_Joinreply : NetMsg {
  public byte msgtype { get { return 2; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public bool result;
  public string reason = "";
  public bool wasbefore;
  public int clientconidfromhost;
  public int myidfromhost;
  public int clientcount;
  public int session;
  public Universe univ;
  public string[] lockblock;
  public string[] lockblockpl;
  public string[] players;
  public string host;
  public bool isdedi;
  public int dockedship = -1;
  public int dockedvehi = -1;
  public Player_Stats stats;
  public Vec3 pos3;
  public Vec3 rot3;
}//End of class msg.
