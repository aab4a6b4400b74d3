using UnityEngine;

// The client side of a network provider (PhotonClient, SteamClient) as NETWORK_Control drives it; the server is connection 0.
internal interface ClientAdapter {
  bool haspeers { get; }
  byteArrIntIntDelegate onMsgReceived { get; set; }
  intDelegate onConnected { get; set; }
  intDelegate onDisconnected { get; set; }

  bool Connect(string ip, int port);
  void Disconnect();
  void Update();
  void send(byte[] data, int len, bool reliable);
  void send(NetMsg msg);
  void confirmreceived(byte msgindex);
  void setsession(int session);
  void setping(int ms);
  Vector2Int getnetwindowsize();
  string getstats();
  string getping();
}
