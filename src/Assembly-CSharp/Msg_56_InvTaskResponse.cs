using System;

[Serializable]
public class Msg_56_InvTaskResponse : NetMsg {
  public byte msgtype { get { return 56; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public string action;
  public string stored;
  public int storedlen;
  public string remaining;
  public int reminianglen;
  public string inv;
  public int invlength;
  public bool result;
  public string postfetchaction;
}//End of class msg.
