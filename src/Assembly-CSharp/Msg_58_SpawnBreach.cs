using System;

[Serializable]
public class Msg_58_SpawnBreach : NetMsg {
  public byte msgtype { get { return 58; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int shipid;
  public int breachid;
  public int type;
  public int amount;
  public int x;
  public int y;
  public int z;
  public int normal;
}//End of class msg.
