using System;

[Serializable]
public class Msg_55_InvTask : NetMsg {
  public byte msgtype { get { return 55; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int shipid;
  public string action;
  public string inv;
  public int invlength;
  public bool allowpartial;
  public string postfetchaction;
}//End of class msg.
