/*
 * Server side of the Photon transport: the host creates a room and treats each Photon actor that
 * joins as a connection. A joining actor takes the first free slot, and the connection id given to
 * callers is the slot index plus one. The per-connection reliable send and receive stacks are
 * indexed by that id. Incoming events are mapped back to a connection id through the reverse
 * table, and reliable ones pass through the receive stack and are acknowledged. Outgoing reliable
 * messages are queued per recipient and sent at once. StartServer must run before the other
 * members, and Update drives reliable resends.
 */
using System.Collections.Generic;
using UnityEngine;
internal class PhotonServer : ServerAdapter {

    private bool isEnabled = false;    
    private int maxconnections;
    /// <summary>
    /// One past the highest occupied slot, recomputed on each connect and disconnect so Update
    /// walks only slots that can hold a stack.
    /// </summary>
    private int servermaxconlen;
    
    public bool haspeers {
        get { return peercount > 0; }
    }
   

    public int peercount {
        get;
        private set;
    }

    private ReliableStackSend[] reliablesend;
    private ReliableStackReceive[] reliablerec;
    private SentRecStats stats = new SentRecStats();


    public byteArrIntIntDelegate onMsgReceived { get; set; }
    public intDelegate onPeerConnected { get; set; }
    public intStringDelegate onPeerDisconnected { get; set; }
    

    /// <summary>
    /// Sums the window sizes of every live stack in each direction, or returns -1,-1 while the
    /// stack arrays are null.
    /// </summary>
    public Vector2Int getnetwindowsize() {
        if (reliablesend == null || reliablerec == null) {
            return new Vector2Int(-1,-1);
        }
        int sentsize = 0;
        int recsize = 0;

        for (int i = 0; i < reliablesend.Length; i++) {
            if (reliablesend[i] != null) {
                sentsize += reliablesend[i].getnetwindowsize();
            }
         }

        for (int i = 0; i < reliablerec.Length; i++) {
            if (reliablerec[i] != null) {
                recsize += reliablerec[i].getnetwindowsize();
            }
        }

        return new Vector2Int(sentsize, recsize);
    }

    /// <summary>
    /// Connection ids[Server] have a session or playerid value, to avoid lookup and converting and save performance we store an array of ids, where the
    /// SESSION INDEX is the INDEX and the PHOTONID is the VALUE (reverseserverconnections holds the opposite mapping)
    /// </summary>
    private int[] serverconnections = new int[0];
    private int[] reverseserverconnections = new int[0];
    private float timer1s = 1;
    private int coniddiconnected = -1;

    public PhotonServer(intDelegate _onConnected, intStringDelegate _onDisconnected, byteArrIntIntDelegate _onMsgReceived, GameObject gameObject) {
        onMsgReceived = _onMsgReceived;
        onPeerConnected = _onConnected;
        onPeerDisconnected = _onDisconnected;
        PhotonCallbacks.setcallbacks(_OnPhotonPlayerConnected, _OnPhotonPlayerDisconnected, _OnConnectedToMaster, _OnJoinedRoom);
    }

    public void _OnConnectedToMaster() {
    }

    public void _OnJoinedRoom() {
    }


    void _OnPhotonPlayerConnected(int photonid) {
        if (!isEnabled) {
            return;
        }        
        // With maxconnections 4 and slots [5,-1,-1,-1], actor 8 takes slot 1, its reverse entry
        // becomes 1 and its connection id is 2.
        for (int i = 0; i < maxconnections; i++) {
            if (serverconnections[i] < 0) {
                serverconnections[i] = photonid;
                reverseserverconnections[photonid] = i;
                break;
            }
        }
        peercount++;
        int conid = reverseserverconnections[photonid] + 1;        
        onPeerConnected?.Invoke(conid);
        reliablerec[conid] = new ReliableStackReceive(ReliableOnMsgReceived, ReliableDisconnectOnError, conid);
        reliablesend[conid] = new ReliableStackSend(ReliableDisconnectOnError, ReliableResend, conid);
        // Rescans all slots because the slot just filled may lie below the highest one; with slots
        // 0 and 2 filled the result is 3.
        servermaxconlen = 0;
        for (int i =0;i< serverconnections.Length;i++) {
            if (serverconnections[i]>=0) {
                servermaxconlen = i + 1;
            }
        }        
    }
    private void _OnPhotonPlayerDisconnected(int photonid, bool ismaster) {
        if (!isEnabled) {
            return;
        }

        // The slot is read through the reverse entry before that entry is cleared, so these three
        // lines must keep this order.
        serverconnections[reverseserverconnections[photonid]] = -1;
        int sessionidindex = reverseserverconnections[photonid]; 
        reverseserverconnections[photonid] = -1;
        
        peercount--;
        // The reason is "TIMEOUT" only when the slot index equals the value
        // ReliableDisconnectOnError stored, and that value is cleared after every disconnect.
        onPeerDisconnected?.Invoke(sessionidindex + 1, ((sessionidindex == coniddiconnected) ? "TIMEOUT" : ""));
        coniddiconnected = -1;        
        // Closing and nulling both stacks makes Update and confirmreceived skip this id.
        reliablerec[sessionidindex + 1].close();
        reliablesend[sessionidindex + 1].close();
        reliablerec[sessionidindex + 1] = null;
        reliablesend[sessionidindex + 1] = null;
        // With slots 0 and 2 filled, slot 2 leaving lowers servermaxconlen from 3 to 1.
        servermaxconlen = 0;
        for (int i = 0; i < serverconnections.Length; i++) {
            if (serverconnections[i] >= 0) {
                servermaxconlen = i + 1;
            }
        }
    }

    /// <summary>
    /// Sends a message to all clients
    /// </summary>
    /// <param name="data">The data that we want to send~</param>
    /// <param name="len">-1 if we dont know the length</param>
    /// <param name="reliable">should it be a reliable message</param>
    public void send(byte[] data, int len, bool reliable) {
        // A positive len that differs from the array resizes a copy; a negative len takes the
        // array length.
        if (len > 0 && data.Length != len) {
            System.Array.Resize(ref data, len);
        }

        if (len < 0) {
            len = data.Length;
        }
        byte eventreceived = 0;
        // Reliable data goes out as one targeted event per occupied slot, so each recipient's
        // stack tracks its own copy. Unreliable data is a single event with default
        // RaiseEventOptions. Stats count len once per call whatever the number of recipients.
        if (reliable) {
            for (int i=0; i< maxconnections;i++) {
                if (serverconnections[i]>-1) {
                    reliablesend[i + 1].enquee(data, len);
                    PhotonNetwork.RaiseEvent(eventreceived, data, reliable, new RaiseEventOptions() { TargetActors = new int[] { serverconnections[i] } });
                }
            }
        } else {
            PhotonNetwork.RaiseEvent(eventreceived, data, reliable, new RaiseEventOptions());
        }
        stats.sent(len);
    }

    public void send(NetMsg msg) {
        if (!haspeers) {            
            return;
        }
        send(Utils.serializeNetMsg(msg, true),-1, msg.isreliable);
    }
    

    /// <summary>
    /// conid must be a live connection id: it indexes the stack array directly and
    /// serverconnections at conid - 1.
    /// </summary>
    public void sendToClient(byte[] data, int len, bool reliable, int conid) {
        if (len>0 && data.Length != len) {
            System.Array.Resize(ref data,len);
        }

        if (len<0) {
            len = data.Length;
        }

        if (reliable) {            
            reliablesend[conid].enquee(data, len);
        }
        _sendToClient(data, len, reliable, conid);
    }

    public void sendToClient(NetMsg msg,int conid) {
        if (!haspeers) {            
            return;
        }
        sendToClient(Utils.serializeNetMsg(msg,true),-1,msg.isreliable,conid);
    }


    private void _sendToClient(byte[] data, int len, bool reliable, int conid) {
        byte eventreceived = 0;
        
        PhotonNetwork.RaiseEvent(eventreceived, data, reliable, new RaiseEventOptions() { TargetActors = new int[] { serverconnections[conid - 1] } });
        stats.sent(len);
    }

    public void sendToClientsExceptCon(byte[] data, int len, bool reliable, int conid) {        
        if (len > 0 && data.Length != len) {
            System.Array.Resize(ref data, len);
        }

        if (len < 0) {
            len = data.Length;
        }

        byte eventreceived = 0;
        if (reliable) {
            for (int i = 0; i < maxconnections; i++) {                
                // The sender's slot, conid - 1, is skipped. The reliable branch returns before
                // stats.sent. The unreliable branch sends one event to all remaining actors, or
                // none when the list is empty.
                if ((i != conid - 1) && serverconnections[i] > -1) {
                    reliablesend[i + 1].enquee(data, len);
                    PhotonNetwork.RaiseEvent(eventreceived, data, reliable, new RaiseEventOptions() { TargetActors = new int[] { serverconnections[i] } });
                }
            }
            return;
        } else {
            List<int> clientidstosend = new List<int>();
            for (int i = 0; i < maxconnections; i++) {
                if ((i != conid - 1) && serverconnections[i] > -1) {
                    clientidstosend.Add(serverconnections[i]);
                }
            }
            if (clientidstosend.Count>0) {
                PhotonNetwork.RaiseEvent(eventreceived, data, reliable, new RaiseEventOptions() { TargetActors = clientidstosend.ToArray() });
            }
        }
        stats.sent(len);
    }

    public void sendToClientsExceptCon(NetMsg msg, int conid) {        
        if (!haspeers) {
            return;
        }
        sendToClientsExceptCon(Utils.serializeNetMsg(msg, true), -1, msg.isreliable, conid);
    }
    public bool StartServer(int port, int _maxconnections, ServerListInfo serverinfo) {
        if (!PhotonNetwork.connectedAndReady) {
            return false;
        }
        // Capped at 19 slots. The reverse table is indexed by Photon actor ID, so it has 3000
        // entries regardless of the slot count.
        maxconnections = Mathf.Min(_maxconnections, 19);
        peercount = 0;
        isEnabled = true;
        PhotonNetwork.OnEventCall += _onmsg;
        serverconnections = new int[maxconnections];
        reverseserverconnections = new int[3000];
        for (int i=0;i< serverconnections.Length;i++) {
            serverconnections[i] = -1;
            reverseserverconnections[i] = -1;
        }

        // The room name is the JSON of serverinfo, so the listing data travels in the room name.
        PhotonNetwork.CreateRoom(JsonUtility.ToJson(serverinfo), new RoomOptions() { IsVisible = true, MaxPlayers = (byte)maxconnections },TypedLobby.Default);        
        
        // Two extra entries leave index 0 unused and let connection ids run from 1 to
        // maxconnections.
        reliablesend = new ReliableStackSend[maxconnections + 2];
        reliablerec = new ReliableStackReceive[maxconnections + 2];
        return true;
    }

    

    void _onmsg(byte eventCode, object content, int senderId) {
        //Recognice where is it from
        byte[] bytes = (content as byte[]);
        stats.rec(bytes.Length);
        // The sender's actor ID becomes a connection id through the reverse table; the last byte
        // holds the reliable index and the first byte the type.
        int conid = reverseserverconnections[senderId]+1;
        //Recognice if its a NORMAL MESSAGE OR RELIABLE.
        byte msgindex = bytes[bytes.Length - 1];
        if (!CONSTS.reliablemsgindexes[bytes[0]]) {
            onMsgReceived?.Invoke(bytes, bytes.Length, conid);
            return;            
        }

        //its a reliable message
        reliablerec[conid].Received(bytes, bytes.Length);
        // The acknowledgement goes only to the sender and carries the index read from the last
        // byte.
        sendToClient(new Msg_3_ConfirmReceived() {msgindex = msgindex }, conid);
    }

    /// <summary>
    /// The slot tables are left as they are; StartServer rebuilds them.
    /// </summary>
    public void StopServer() {
        PhotonNetwork.LeaveRoom(true);
        PhotonNetwork.OnEventCall -= _onmsg;
        reliablerec = null;
        reliablesend = null;
        isEnabled = false;
    }


    public void Update() {
        timer1s -= Time.deltaTime;

        if (timer1s<0) {
            timer1s = 1;
            stats.calleachsecond();
        }
        // Stacks are stored by connection id, hence index i + 1.
        for (int i = 0; i < servermaxconlen; i++) {
            if (reliablesend[i + 1] != null) {
                reliablesend[i + 1].update();
            }
        }
    }

    public string getstats() {
        return stats.getstats();
    }

    public string getping() {
        // Unlike the client, reports Photon's own round-trip time rather than a stored value.
        return "PING:<size=15>"+(PhotonNetwork.GetPing().ToString())+"</size>";
    }


    void ReliableResend(byte[] msg, int len, int conid) {
        _sendToClient(msg, len, true, conid);
    }

    void ReliableOnMsgReceived(byte[] msg, int length, int conid) {
        onMsgReceived?.Invoke(msg, length, conid);
    }

    void ReliableDisconnectOnError(string error, int conid) {
        // Logs a warning except for errors ending in ":7" or starting with "TIMEOUT", and stores
        // the id of a timeout for the coming disconnect. The player is kicked through
        // CloseConnection on its actor ID; slot and stack cleanup is left to
        // _OnPhotonPlayerDisconnected.
        if (!error.EndsWith(":7") && !error.StartsWith("TIMEOUT")){
            Debug.LogWarning(error);
        }        
        if (error.StartsWith("TIMEOUT")) {
            coniddiconnected = conid;
        }
        Debug.Log("Disconnecting player due to error: " + error);
        PhotonNetwork.CloseConnection(new PhotonPlayer(false, serverconnections[conid - 1],""));
    }

    public void confirmreceived(byte msgindex, int conid) {
        if (!isEnabled) {
            return;
        }
        if (reliablesend == null) {
            return;
        }
        // Acknowledgements for a connection whose stack is already closed are ignored.
        if (reliablesend[conid] != null) {
            reliablesend[conid].confirm(msgindex);
        }
    }

    public void disconnectplayer(int senderconid) {
        // Only logs; it does not remove the player or touch any slot.
        Debug.Log("Disconnect player(Photon) not needed.");
    }
}
