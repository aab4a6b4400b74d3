using UnityEngine;

// The server side of a network provider (PhotonServer, SteamServer) as NETWORK_Control drives it.
// Connection ids of clients start at 1 (0 is the host).
internal interface ServerAdapter {
  bool haspeers { get; }
  int peercount { get; }
  byteArrIntIntDelegate onMsgReceived { get; set; }
  intDelegate onPeerConnected { get; set; }
  intStringDelegate onPeerDisconnected { get; set; }

  bool StartServer(int port, int maxconnections, ServerListInfo serverinfo);
  void StopServer();
  void Update();
  void send(byte[] data, int len, bool reliable);
  void send(NetMsg msg);
  void sendToClient(byte[] data, int len, bool reliable, int conid);
  void sendToClient(NetMsg msg, int conid);
  void sendToClientsExceptCon(byte[] data, int len, bool reliable, int conid);
  void sendToClientsExceptCon(NetMsg msg, int conid);
  void confirmreceived(byte msgindex, int conid);
  void disconnectplayer(int conid);
  Vector2Int getnetwindowsize();
  string getstats();
  string getping();
}
