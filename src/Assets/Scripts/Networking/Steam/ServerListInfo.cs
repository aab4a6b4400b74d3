using System;

// A server as the server list shows it: the host publishes it as its Photon room's name or its Steam lobby's
// "serverinfo" data (JSON); ServerListing adds the player count, the provider and the room or lobby id to join.
[Serializable]
public class ServerListInfo {
  public string hostname;
  public string savename;
  public string gametype;
  public string version;
  public int plcount;
  public int maxpl;
  public int playtime;
  public bool haspassword;
  public bool ismodded;
  public bool dedi;
  public NetProvider provider;
  public string roomid;
}
