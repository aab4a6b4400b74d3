using Steamworks;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

[Serializable]
public class Msg_13_AquireMission : NetMsg {
  public byte msgtype { get { return 13; } }
  public static bool reliable = true;
  public bool isreliable { get { return reliable; } }
  public Msg_13_AquireMission(int _consoleshipid, int _consoleblockid, int _missionshipid, int _missionblockid, int _playerfaction, string _missionidentifier) {
    consoleshipid = _consoleshipid; consoleblockid = _consoleblockid; missionshipid = _missionshipid; missionblockid = _missionblockid; playerfaction = _playerfaction; missionidentifier = _missionidentifier;
  }

  public string missionidentifier;
  public int consoleshipid;
  public int consoleblockid;
  public int missionshipid;
  public int missionblockid;
  public int playerfaction;
}//End of class msg.
