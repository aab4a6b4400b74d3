/*
 * Client side of a Photon-based transport: it joins a room whose host acts as server, and it
 * exchanges byte-array events with the master client only. Connect subscribes to Photon events and
 * builds one reliable send stack and one receive stack under connection id 0. Reliable outgoing
 * messages are queued in the send stack and also sent at once. Incoming ones whose first byte
 * marks a reliable type pass through the receive stack and are acknowledged. Update must be called
 * each frame to drive statistics, a ping every two seconds and reliable resends.
 */
using UnityEngine;

internal class PhotonClient : ClientAdapter {
    
    private bool isEnabled = false;
    /// <summary>
    /// Set only once the room is joined; every send is dropped until then.
    /// </summary>
    public bool haspeers { get; private set; }
  
    private ReliableStackSend reliablesend;
    private ReliableStackReceive reliablerec;
    private SentRecStats stats = new SentRecStats();

    private int session;
    private long connectedat;
    private int ping;
    public byteArrIntIntDelegate onMsgReceived { get; set; }
    public intDelegate onConnected { get; set; }
    public intDelegate onDisconnected { get; set; }
  


    public void setsession(int _session) {
        session = _session;
    }
    private float timer1s = 1;
    private float timer2s = 2;
   
    public Vector2Int getnetwindowsize() {
        // Each component is -1 while its stack is null, that is before Connect and after
        // Disconnect.
        return new Vector2Int(reliablesend == null ? -1 : reliablesend.getnetwindowsize(), reliablerec == null ? -1 : reliablerec.getnetwindowsize());
    }

    public PhotonClient(intDelegate _onConnected, intDelegate _onDisconnected, byteArrIntIntDelegate _onMsgReceived, GameObject gameObject) {                
        onMsgReceived = _onMsgReceived;
        onConnected = _onConnected;
        onDisconnected = _onDisconnected;
        PhotonCallbacks.setcallbacks(_OnPhotonPlayerConnected, _OnPhotonPlayerDisconnected, _OnConnectedToMaster, _OnJoinedRoom);
    }

    void _OnPhotonPlayerConnected(int conid) {
    }

    /// <summary>
    /// Only the host leaving ends this client's session; other players leaving are ignored.
    /// </summary>
    void _OnPhotonPlayerDisconnected(int photonid, bool ismaster) {
        if (!isEnabled) {
            return;
        }
        if (ismaster) {
            Disconnect();
        }
    }

    void _OnJoinedRoom() {
        if (!isEnabled) {
            return;
        }
        haspeers = true;
        onConnected?.Invoke(0);
    }

    void _OnConnectedToMaster() {
    }

    /// <summary>
    /// The ip argument is used as the Photon room name and port is unused. It needs a ready Photon
    /// connection, and onConnected fires later, from _OnJoinedRoom, not here.
    /// </summary>
    public bool Connect(string ip, int port) {
        if (!PhotonNetwork.connectedAndReady) {
            Debug.LogWarning("Not Connected");
            return false;
        }

        //set local variables
        isEnabled = true;

        PhotonNetwork.OnEventCall += _onmsg;
        PhotonNetwork.JoinRoom(ip);

        reliablerec = new ReliableStackReceive(ReliableOnMsgReceived, ReliableDisconnectOnError, 0);
        reliablesend = new ReliableStackSend(ReliableDisconnectOnError, ReliableResend, 0);

        connectedat = Utils.now;
        
        return true;
    }

    void ReliableResend(byte[] msg, int len, int conid) {
        if (!isEnabled) {
            return;
        }
        _send(msg, len, true);
    }

    void ReliableOnMsgReceived(byte[] msg, int length, int conid) {
        onMsgReceived?.Invoke(msg, length, 0);
    }

    void ReliableDisconnectOnError(string error, int conid) {
        Debug.LogWarning(error);
        // Error code 3 marks reliable-layer failures, apart from the 13 used by the parameterless
        // Disconnect.
        Disconnect(3);
    }

    public void Disconnect() {
        Disconnect(13);
    }
    //Called From: From our side or by disconnected user or by server stun timed out
    public void Disconnect(int errorcode) {
        // The isEnabled guard means repeated calls, such as the host leaving after a reliable
        // error, run the teardown and onDisconnected only once.
        if (!isEnabled) {
            return; 
        }

        isEnabled = false;
        Debug.Log("Leaving room");
        if (PhotonNetwork.inRoom) {
            PhotonNetwork.LeaveRoom(true);
        }

        PhotonNetwork.OnEventCall -= _onmsg;

        haspeers = false;        
        onDisconnected?.Invoke(errorcode);
                
        reliablerec = null;
        reliablesend = null;
    }


    /// <summary>
    /// Sends The Message To The Server(Photon + Consideration(if reliable))
    /// </summary>
    /// <param name="data">data to send</param>
    /// <param name="len">If the length is smaller than the data length will TRIM the DATE to that length!</param>
    /// <param name="reliable">Should push the message to ReliableStackSend</param>
    public void send(byte[] data, int len, bool reliable) {
        if (!isEnabled) {            
            return;
        }

        if (!haspeers) {            
            return;
        }

        // Array.Resize truncates or zero-pads a copy: a 10-byte array with len 6 sends its first 6
        // bytes. With len 0 neither branch runs, so the whole array goes out while 0 is recorded.
        if (len > 0 && data.Length != len) {
            System.Array.Resize(ref data, len);
        }

        if (len < 0) {
            len = data.Length;
        }

        // Queued for resending until confirmreceived reports its index, and still sent immediately
        // below.
        if (reliable) {
            reliablesend.enquee(data, len);
        }
        _send(data, len, reliable);
    }

    private void _send(byte[] data, int len, bool reliable) {
        
            if (!haspeers) {
                return;
            }

        if (!isEnabled) {
            return;
        }

        if (len > 0 && data.Length != len) {
            System.Array.Resize(ref data, len);
        }
        // Event code 0 is sent only to the master client, which is the server side of this
        // transport.
        PhotonNetwork.RaiseEvent(0, data, reliable, new RaiseEventOptions {                    Receivers = ReceiverGroup.MasterClient                });
        stats.sent(len);
    }

    /// <summary>
    /// Sends The Message To The Server(Photon + Consideration(if reliable))
    /// </summary>
    /// <param name="msg">type of message NetMsg</param>
    public void send(NetMsg msg) {
        if (!isEnabled) {
            return;
        }

        if (!haspeers) {
            return;
        }

        send(Utils.serializeNetMsg(msg, false),-1,msg.isreliable);
    }

 
    void _onmsg(byte eventCode, object content, int senderId) {
        byte[] bytes = (content as byte[]);
        stats.rec(bytes.Length);
        // The last byte carries the reliable message index. The first byte is the message type,
        // looked up in CONSTS.reliablemsgindexes to pick the plain or reliable path.
        byte msgindex = bytes[bytes.Length - 1];
        if (!CONSTS.reliablemsgindexes[bytes[0]]) {
            onMsgReceived?.Invoke(bytes, bytes.Length, 0);
            return;            
        }
        reliablerec.Received(bytes, bytes.Length);
        // The acknowledgement goes through send, so it is dropped while the client is disabled or
        // has no peers.
        send(new Msg_3_ConfirmReceived() { msgindex = msgindex });        
    }

    public void Update() {

        //for updating bandwidth test
        timer1s -= Time.deltaTime;
        if (timer1s < 0) {
            timer1s = 1;
            stats.calleachsecond();
        }

        timer2s -= Time.deltaTime;
        if (timer2s < 0) {
            timer2s = 2;            
            // playtime is elapsed(connectedat) scaled by 0.001 and rounded, so 61400 gives 61;
            // ping is the value last passed to setping.
            send(new Msg_14_Ping() { stamp = Utils.now, myping = ping, session = session, playtime = Mathf.RoundToInt(0.001f * Utils.elapsed(connectedat)) });
        }
        // Drives reliable resends; the stack is null before Connect and after Disconnect.
        if (reliablesend != null) {
            reliablesend.update();
        }
    }

    public string getstats() {
        return stats.getstats();
    }

    public string getping() {
        return "PING:<size=15>"+(ping.ToString())+"</size>" ;
    }

    public void setping(int ms) {
        ping = ms;
    }

    public void confirmreceived(byte msgindex) {
        if (!isEnabled) {
            return;
        }

        if (reliablesend == null) {
            return;
        }
        reliablesend.confirm(msgindex);
    }
}
