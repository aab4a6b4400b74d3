using System;

[Serializable]
public class Msg_24_Upshipdinv : NetMsg {
  public byte msgtype { get { return 24; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }

  public int shipid;
  public int blockid;
  public int cargosize;
  public bool doinv;
  public bool domiss;
  public bool dodialog;
  public string inv;
  public string[] miss;
  public string[] dialogs;
}//End of class msg.
