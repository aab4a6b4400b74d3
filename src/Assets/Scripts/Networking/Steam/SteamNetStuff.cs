/*
 * Carries game traffic over Steam peer-to-peer packets and uses a Steam lobby only to advertise
 * and locate the host. SteamServer opens a public lobby, publishes the server info JSON and its
 * own Steam ID as lobby data, and accepts peers into numbered slots. SteamClient joins a lobby by
 * id, reads that host ID and sends everything to it. Both sides poll incoming packets in Update:
 * message types flagged in CONSTS.reliablemsgindexes go through a ReliableStackReceive and are
 * acknowledged with Msg_3_ConfirmReceived, and all others go straight to onMsgReceived. Reliable
 * sends are queued in a ReliableStackSend, which is confirmed through confirmreceived and resends
 * through ReliableResend.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Connection ids given to callers are 1-based: slot a of serverconnections1 and serverconnections2
/// is conid a+1, and the reliable stack arrays are indexed by conid directly, which leaves index 0
/// unset.
/// </summary>
internal class SteamServer : ServerAdapter
    {
        public int peercount { get; private set; }

        /// <summary>
        /// True while at least one slot is occupied; the NetMsg overloads and the byte broadcast
        /// send return early otherwise.
        /// </summary>
        public bool haspeers { get { return peercount > 0; } }

        public byteArrIntIntDelegate onMsgReceived { get; set; }

        public intDelegate onPeerConnected { get; set; }

        public intStringDelegate onPeerDisconnected { get; set; }

        private CSteamID lobbyID;
        /// <summary>
        /// One past the highest occupied slot, and the bound for the send and receive loops; for
        /// example, slots 0 and 2 in use give 3.
        /// </summary>
        private int maxconnectionlength;

        private bool isEnabled;

        /// <summary>
        /// Sums the window sizes of every live reliable stack, with x for sending and y for
        /// receiving; returns (-1,-1) while the server is stopped and the arrays are null.
        /// </summary>
        public Vector2Int getnetwindowsize() {
            if (reliablesend == null || reliablerec == null) return new Vector2Int(-1, -1);
            int w = 0, w2 = 0;
            for (int a = 0; a < reliablesend.Length; a++) {
                if (reliablesend[a] != null) w += reliablesend[a].getnetwindowsize();
            }
            for (int a = 0; a < reliablerec.Length; a++)
            {
                if (reliablerec[a] != null) w2 += reliablerec[a].getnetwindowsize();
            }
            return new Vector2Int(w, w2);
        }

        //RELIABLE STUFF
        private ReliableStackSend[] reliablesend;
        private ReliableStackReceive[] reliablerec;

        private bool callbackscreated;
        private readonly List<object> callbackrefs = new List<object>();
        private int maxconnections;
        /// <summary>
        /// Same bound as maxconnectionlength, but recomputed from scratch on each connect; it
        /// limits which reliable senders Update ticks.
        /// </summary>
        private int servermaxconlen;

        /// <summary>
        /// One receive buffer is reused for every packet, so handlers given it through
        /// onMsgReceived see its contents only until the next read.
        /// </summary>
        byte[] recBuffer = new byte[262143];
        /// <summary>
        /// serverconnections1 marks which slots are occupied and serverconnections2 holds the Steam
        /// ID of the peer in the same slot; both stay empty until StartServer sizes them.
        /// </summary>
        private bool[] serverconnections1 = new bool[0];
        private CSteamID[] serverconnections2 = new CSteamID[0];

        SentRecStats stats = new SentRecStats();
        private string cacheserverinfo = "";

        public SteamServer(intDelegate _onConnected, intStringDelegate _onDisconnected, byteArrIntIntDelegate _onMsgReceived) {
            onMsgReceived += _onMsgReceived;
            onPeerConnected += _onConnected;
            onPeerDisconnected += _onDisconnected;
        }

        /// <summary>
        /// Broadcasts to every occupied slot below maxconnectionlength; a negative len means the
        /// whole array and is resolved per client in sendToClient.
        /// </summary>
        public void send(byte[] data, int len, bool reliable) {
            if (!haspeers) return;
            for (int a = 0; a < maxconnectionlength; a++) {
                if (serverconnections1[a]) {
                    sendToClient(data, len, reliable, a + 1);
                }
            }
        }
        public void send(NetMsg msg) {
            if (!haspeers) return;
            send(Utils.serializeNetMsg(msg, true), -1, msg.isreliable);
        }

        /// <summary>
        /// conid is 1-based. A reliable message is queued in that client's ReliableStackSend before
        /// the first send, so the stack can resend it until it is confirmed.
        /// </summary>
        public void sendToClient(byte[] data, int len, bool reliable, int conid) {
            if (len < 0) len = data.Length;
            if (reliable) reliablesend[conid].enquee(data, len);
            _sendToClient(data, len, reliable, conid);
        }
        /// <summary>
        /// Maps conid back to slot conid-1 to find the Steam ID; reliable messages use Steam's
        /// reliable send mode on top of the game's own stack.
        /// </summary>
        private void _sendToClient(byte[] data, int len, bool reliable, int conid)
        {
            if (len < 0) len = data.Length;
            SteamNetworking.SendP2PPacket(serverconnections2[conid-1], data, (uint)len, (reliable ? EP2PSend.k_EP2PSendReliable : EP2PSend.k_EP2PSendUnreliableNoDelay), 0);
            stats.sent(len);
        }

        public void sendToClient(NetMsg msg, int conid) {
            if (!haspeers) return;
            sendToClient(Utils.serializeNetMsg(msg, true), -1, msg.isreliable, conid);
        }

        /// <summary>
        /// Here any len below 1 selects the full array. The excluded conid is skipped by comparing
        /// its slot, conid-1, with each occupied slot.
        /// </summary>
        public void sendToClientsExceptCon(byte[] data, int len, bool reliable, int conid) {
            if (len < 1) len = data.Length;
            for (int a = 0; a < maxconnectionlength; a++) {
                if (serverconnections1[a]) { 
                    if (a != conid - 1)
                    {
                        sendToClient(data, len, reliable, a + 1);
                    }
                }
            }
        }

        public void sendToClientsExceptCon(NetMsg msg, int conid) {
            if (!haspeers) return;
            sendToClientsExceptCon(Utils.serializeNetMsg(msg, true), -1, msg.isreliable, conid);
        }

        /// <summary>
        /// Returns false without touching any state if Steam is not connected. OnLobbyCreated,
        /// which runs later from Steam's callback dispatch, publishes cacheserverinfo to the new
        /// lobby.
        /// </summary>
        public bool StartServer(int port, int _maxconnections, ServerListInfo serverinfo) {
            if (!Steam.isConnected) { return false; }

            peercount = 0;
            SteamNetworking.AllowP2PPacketRelay(true);

            SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, _maxconnections);
            cacheserverinfo = JsonUtility.ToJson(serverinfo);
            isEnabled = true;

            this.maxconnections = _maxconnections;
            // Arrays get maxconnections+2 entries so that both slot indexes and the 1-based conid
            // indexes used for the reliable stacks fit.
            serverconnections1 = new bool[maxconnections + 2];
            serverconnections2 = new CSteamID[maxconnections + 2];
            for (int a = 0; a < serverconnections1.Length; a++) serverconnections1[a] = false;
            reliablesend = new ReliableStackSend[maxconnections + 2];
            reliablerec = new ReliableStackReceive[maxconnections + 2];

            // Callback objects are kept in callbackrefs so they stay referenced while registered;
            // they are created once per instance, so restarting the server reuses them.
            if (!callbackscreated)
            {
                callbackrefs.Add(Callback<LobbyCreated_t>.Create(new Callback<LobbyCreated_t>.DispatchDelegate(this.OnLobbyCreated)));
                callbackrefs.Add(Callback<P2PSessionRequest_t>.Create(new Callback<P2PSessionRequest_t>.DispatchDelegate(this.OnP2PSessionRequest)));
                callbackrefs.Add(Callback<LobbyEnter_t>.Create(new Callback<LobbyEnter_t>.DispatchDelegate(this.OnLobbyEntered)));
                callbackrefs.Add(Callback<GameLobbyJoinRequested_t>.Create(new Callback<GameLobbyJoinRequested_t>.DispatchDelegate(this.onJoinRequest)));
                callbackrefs.Add(Callback<P2PSessionConnectFail_t>.Create(new Callback<P2PSessionConnectFail_t>.DispatchDelegate(this.OnP2PSessionConnectFail)));
                callbackrefs.Add(Callback<SocketStatusCallback_t>.Create(new Callback<SocketStatusCallback_t>.DispatchDelegate(this.OnSocketStatusCallback)));
                callbackscreated = true;
            }
            return true;
        }

        private void onJoinRequest(GameLobbyJoinRequested_t callback)
        {
            Debug.Log("RESULT:  Request to join Lobby");
        }

        void OnLobbyCreated(LobbyCreated_t result)
        {
            try
            {
                if (result.m_eResult == EResult.k_EResultOK)
                {
                    Debug.Log("Lobby created successfully - LobbyID=" + result.m_ulSteamIDLobby.ToString());
                }
                else
                {
                    Debug.Log("Lobby created failed - LobbyID=" + result.m_ulSteamIDLobby.ToString());
                }
                // The id and lobby data are set in both branches. hostid is this user's Steam ID
                // as a decimal string, which SteamClient.OnLobbyEntered parses to know where to
                // send.
                lobbyID = (CSteamID)result.m_ulSteamIDLobby;
                SteamMatchmaking.SetLobbyData((CSteamID)result.m_ulSteamIDLobby, "serverinfo", cacheserverinfo);
                SteamMatchmaking.SetLobbyData((CSteamID)result.m_ulSteamIDLobby, "hostid", SteamUser.GetSteamID().m_SteamID.ToString() ?? "");
            }
            catch (Exception e) { Debug.LogError(e.Message + " " + e.StackTrace); }
        }

        private void OnLobbyEntered(LobbyEnter_t result) {
            Debug.Log("Entered lobby");
        }

        /// <summary>
        /// Ignored while the server is stopped. The request is accepted into the first free slot;
        /// if no slot is free, the session is not accepted and nothing is logged beyond the first
        /// line.
        /// </summary>
        void OnP2PSessionRequest(P2PSessionRequest_t request)
        {
            if (!isEnabled) return;
            try
            {
                CSteamID steamIDRemote = request.m_steamIDRemote;
                Debug.Log("[STEAMNET]New user is connecting..." + request.m_steamIDRemote.ToString());
                for (int a = 0; a < serverconnections1.Length; a++)
                {
                    if (!serverconnections1[a])
                    {
                        serverconnections1[a] = true;
                        serverconnections2[a] = steamIDRemote;
                        peercount++;
                        SteamNetworking.AcceptP2PSessionWithUser(steamIDRemote);

                        Debug.Log("[STEAMNET]Accepted connection.");

                        // maxconnectionlength only grows here, while servermaxconlen below is
                        // recomputed; both end as one past the highest occupied slot.
                        maxconnectionlength = Mathf.Max(maxconnectionlength, a + 1);
                        if (onPeerConnected != null) onPeerConnected(a + 1);

                        reliablerec[a + 1] = new ReliableStackReceive(ReliableOnMsgReceived, ReliableDisconnectOnError, a + 1);
                        reliablesend[a + 1] = new ReliableStackSend(ReliableDisconnectOnError, ReliableResend, a + 1);
                        servermaxconlen = 0;
                        for (int b2 = 0; b2 < serverconnections1.Length; b2++)
                        {
                            if (serverconnections1[b2]) { servermaxconlen = b2 + 1; }
                        }
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// Removes every occupied slot whose Steam ID matches the failed remote; removeplayer does
        /// the bookkeeping and callbacks.
        /// </summary>
        void OnP2PSessionConnectFail(P2PSessionConnectFail_t pCallback)
        {
            if (!isEnabled) return;
            try
            {
                Debug.Log("connect fail(P2PSessionConnectFail): callbackid:" + 1203.ToString()
                    + ", steamid:" + pCallback.m_steamIDRemote.ToString()
                    + ", error:" + pCallback.m_eP2PSessionError.ToString());
                for (int a = 0; a < serverconnections1.Length; a++)
                {
                    if (serverconnections1[a])
                    {
                        Debug.Log("Checking disconnect: " + a.ToString() + " " + serverconnections2[a].ToString());
                        if (serverconnections2[a] == pCallback.m_steamIDRemote)
                        {
                            Debug.Log("Disconnecting player: " + (a + 1).ToString());
                            removeplayer(a);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message + " " + e.StackTrace);
            }
        }

        private void OnSocketStatusCallback(SocketStatusCallback_t pCallback)
        {
            Debug.Log("["
                + 1201
                + " - SocketStatusCallback] - " + pCallback.m_hSocket
                + " -- " + pCallback.m_hListenSocket
                + " -- " + pCallback.m_steamIDRemote
                + " -- " + pCallback.m_eSNetSocketState);
        }

        /// <summary>
        /// Sends the disconnect notices while peers are still connected, then counts to 150,000,000
        /// when peers exist, which blocks as a delay before sessions are closed. Afterwards the
        /// reliable arrays are null, so getnetwindowsize returns (-1,-1) and confirmreceived does
        /// nothing until StartServer runs again.
        /// </summary>
        public void StopServer()
        {
            
            send(new Msg_15_Pong() { disconnect = true });
            send(new Msg_15_Pong() { disconnect = true });
            send(new Msg_15_Pong() { disconnect = true });
            send(new Msg_53_Disconnect() { message = "Server closed." });
            int a = 0;
            if (haspeers) {
                for (int b = 0; b < 150000000; b++) a++;
            }                          
            Debug.Log("haspeers "+haspeers+" waiting a bit to close server:" + a);             
            for (int b = 0; b < maxconnectionlength; b++)
            {
                if (serverconnections1[b])
                {
                    Debug.Log("Disconnecting player on server close: " + (b + 1).ToString());
                    removeplayer(b);
                }
            }
                       
            SteamMatchmaking.LeaveLobby(lobbyID);
            Debug.Log("Exited lobby");
            
            isEnabled = false;
            peercount = 0;

            reliablesend = null;
            reliablerec = null;          
        }

        /// <summary>
        /// Does nothing without peers. Otherwise each frame runs checkdisconnects about once a
        /// second, ticks the reliable senders, then drains all waiting packets.
        /// </summary>
        public void Update()
        {
            if (peercount < 1) return;
            timer1s -= Time.deltaTime; if(timer1s < 0) { timer1s = 1; checkdisconnects(); }
            uint len;
            for (int a = 0; a < servermaxconlen; a++) {
                if (reliablesend[a + 1] != null) reliablesend[a + 1].update();
            }
            while (SteamNetworking.IsP2PPacketAvailable(out len, 0))
            {
                uint bytesread;
                CSteamID senderP2P;
                if (SteamNetworking.ReadP2PPacket(recBuffer, (uint)recBuffer.Length, out bytesread, out senderP2P, 0) == true)
                {
                    stats.rec((int)bytesread);
                    for (int FromIndex = 0; FromIndex < maxconnectionlength; FromIndex++)
                    {
                        // Packets from Steam IDs that are not in an occupied slot are dropped.
                        if (serverconnections1[FromIndex] && senderP2P == serverconnections2[FromIndex])
                        {
                            // The last byte is the message index to acknowledge, and the first
                            // byte is the message type looked up in CONSTS.reliablemsgindexes.
                            byte myindex = recBuffer[bytesread-1];
                            if (!CONSTS.reliablemsgindexes[recBuffer[0]])
                            {
                                if (onMsgReceived != null)
                                {
                                    onMsgReceived(recBuffer, (int)bytesread, FromIndex + 1);
                                }
                            }
                            else
                            {
                                reliablerec[FromIndex + 1].Received(recBuffer, (int)bytesread);
                                // The acknowledgement goes back to the same client; its own
                                // reliability is decided by Msg_3_ConfirmReceived's isreliable.
                                sendToClient(new Msg_3_ConfirmReceived() { msgindex = myindex }, FromIndex + 1);
                            }
                        }
                    }                    

                }
            }
        }

        float timer1s = 1;
        P2PSessionState_t _sesionstate;
        /// <summary>
        /// A slot whose Steam session state can no longer be read is treated as gone and removed.
        /// </summary>
        void checkdisconnects() {
            //If a player stopped ConnectionActive then disconnect him
            for (int a = 0; a < maxconnectionlength; a++) {
                if (serverconnections1[a]) {
                    if (!SteamNetworking.GetP2PSessionState(serverconnections2[a], out _sesionstate))
                    {
                        Debug.Log("Disconnecting player(event): " + (a + 1).ToString());
                        removeplayer(a);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the 0-based slot, not the conid.
        /// </summary>
        void removeplayer(int conid)
        {
            removeplayer(conid, "");
        }
        /// <summary>
        /// Freeing a slot that is already free returns at once, so repeated removals have no
        /// effect. onPeerDisconnected receives the 1-based conid before the session and reliable
        /// stacks are closed, and a failing close is only logged. Both loop bounds are then rebuilt
        /// from the remaining slots; for example, freeing slot 2 while slots 0 and 2 are used
        /// leaves 1.
        /// </summary>
        void removeplayer(int conid, string reason)
        {
            if (!serverconnections1[conid]) return;
            serverconnections1[conid] = false;
            if (onPeerDisconnected != null) onPeerDisconnected(conid + 1, reason);
            try
            {
                SteamNetworking.CloseP2PSessionWithUser(serverconnections2[conid]);
            }
            catch (Exception e)
            {
                Debug.LogWarning(e.Message);
            }
            Debug.Log("Closing P2P with:" + serverconnections2[conid]);
            reliablerec[conid + 1].close();
            reliablesend[conid + 1].close();
            reliablerec[conid + 1] = null;
            reliablesend[conid + 1] = null;
            
            peercount--;
            servermaxconlen = 0;
            for (int b2 = 0; b2 < serverconnections1.Length; b2++){
                if (serverconnections1[b2]) { servermaxconlen = b2 + 1; }
            }
            maxconnectionlength = 0;
            for (int iii = 0; iii < serverconnections1.Length; iii++)
            {
                if (serverconnections1[iii]) { maxconnectionlength = Mathf.Max(maxconnectionlength, iii + 1); }
            }
        }

        public string getstats()
        {
            return stats.getstats();
        }
        public string getping()
        {
            return ""; // no server ping display for now
        }

        //RELIABLES
        void ReliableResend(byte[] msg, int len, int conid)
        {
            // Resends bypass sendToClient so a resent message is not queued a second time.
            _sendToClient(msg, len, true, conid);
        }
        void ReliableOnMsgReceived(byte[] msg, int length, int conid)
        {
            if (onMsgReceived != null)
                onMsgReceived(msg, length, conid);
        }
        /// <summary>
        /// Called by a reliable stack with a 1-based conid; tells the client why before removing
        /// its slot with the error as the reason.
        /// </summary>
        void ReliableDisconnectOnError(string error, int conid)
        {
            Debug.Log(error + " for player " + conid);
            sendToClient(new Msg_53_Disconnect() { message = "Disconnected due to timeout on message." }, conid);
            removeplayer(conid - 1, error);
        }

        /// <summary>
        /// conid indexes the reliable sender directly; returns quietly when the server is stopped
        /// or that client has no stack.
        /// </summary>
        public void confirmreceived(byte msgindex, int conid) {
            if (reliablesend == null) return;
            if (reliablesend[conid] != null)
            {
                reliablesend[conid].confirm(msgindex);
            }
        }

        /// <summary>
        /// senderconid is 1-based and is converted to the slot for removeplayer.
        /// </summary>
        public void disconnectplayer(int senderconid)
        {
            Debug.Log("Removing peer:" + senderconid + " " + haspeers + " " + serverconnections1[senderconid - 1]);
            if (!haspeers) return;
            removeplayer(senderconid - 1);
        }
    }
    
    /// <summary>
    /// Talks only to the lobby's host: conid is always 0 in callbacks and reliable stacks. haspeers
    /// stays false from Connect until OnLobbyEntered succeeds, so every send before then is
    /// dropped.
    /// </summary>
    internal class SteamClient : ClientAdapter
    {
        CSteamID hostid;
        CSteamID lobbyID;
        public bool haspeers { get; private set; }

        public byteArrIntIntDelegate onMsgReceived { get; set; }

        public intDelegate onConnected { get; set; }

        public intDelegate onDisconnected { get; set; }

        //RELIABLE STUFF
        private bool callbackscreated = false;
        private readonly List<object> callbackrefs = new List<object>();
        private bool isconnectingorconnected;
        private ReliableStackSend reliablesend;
        private ReliableStackReceive reliablerec;
        /// <summary>
        /// Session value set by setsession and echoed in every periodic ping.
        /// </summary>
        private int session;
        /// <summary>
        /// Time of the Connect call from Utils.now, used to report playtime in pings.
        /// </summary>
        private long connectedat;
        private int _ping;

        public void setsession(int _session) { session = _session; }

        public Vector2Int getnetwindowsize() {
            return new Vector2Int(reliablesend == null ? -1 : reliablesend.getnetwindowsize(), reliablerec == null ? -1 : reliablerec.getnetwindowsize());
        }

        byte[] recBuffer = new byte[262143];

        SentRecStats stats = new SentRecStats();

        public SteamClient(intDelegate _onConnected, intDelegate _onDisconnected, byteArrIntIntDelegate _onMsgReceived)
        {
            onMsgReceived += _onMsgReceived;
            onConnected += _onConnected;
            onDisconnected += _onDisconnected;
        }

        /// <summary>
        /// The lobby id is a decimal string parsed with UInt64.Parse. Joining is asynchronous: this
        /// returns true once the join is requested and fresh reliable stacks exist, and
        /// OnLobbyEntered later reports success or failure.
        /// </summary>
        public bool Connect(string _lobbyid, int notused)
        {
            if (!Steam.isConnected) return false;
            isconnectingorconnected = true;
            SteamNetworking.AllowP2PPacketRelay(true);
            if (!callbackscreated)
            {
                callbackrefs.Add(Callback<LobbyEnter_t>.Create(new Callback<LobbyEnter_t>.DispatchDelegate(this.OnLobbyEntered)));
                callbackscreated = true;
                callbackrefs.Add(Callback<P2PSessionRequest_t>.Create(new Callback<P2PSessionRequest_t>.DispatchDelegate(this.OnP2PSessionRequest)));
                callbackrefs.Add(Callback<GameLobbyJoinRequested_t>.Create(new Callback<GameLobbyJoinRequested_t>.DispatchDelegate(this.onJoinRequest)));
                callbackrefs.Add(Callback<P2PSessionConnectFail_t>.Create(new Callback<P2PSessionConnectFail_t>.DispatchDelegate(this.OnP2PSessionConnectFail)));
                callbackrefs.Add(Callback<SocketStatusCallback_t>.Create(new Callback<SocketStatusCallback_t>.DispatchDelegate(this.OnSocketStatusCallback)));
            }
            SteamMatchmaking.JoinLobby((CSteamID)UInt64.Parse(_lobbyid));
            connectedat = Utils.now;
            reliablerec = new ReliableStackReceive(ReliableOnMsgReceived, ReliableDisconnectOnError, 0);
            reliablesend = new ReliableStackSend(ReliableDisconnectOnError, ReliableResend, 0);
            return true;
        }

        private void OnP2PSessionRequest(P2PSessionRequest_t request)
        {
            Debug.Log("[STEAMNET]OnP2PSessionRequest " + request.m_steamIDRemote.ToString());
        }

        private void onJoinRequest(GameLobbyJoinRequested_t callback)
        {
            Debug.Log("RESULT:  Request to join Lobby??");
        }

        void OnP2PSessionConnectFail(P2PSessionConnectFail_t pCallback)
        {
            Debug.Log("["
                + 1203
                + " - P2PSessionConnectFail] - " + pCallback.m_steamIDRemote
                + " -- " + pCallback.m_eP2PSessionError);
            Disconnect();
        }

        private void OnSocketStatusCallback(SocketStatusCallback_t pCallback)
        {

            Debug.Log("["
                + 1201
                + " - SocketStatusCallback] - " + pCallback.m_hSocket
                + " -- " + pCallback.m_hListenSocket
                + " -- " + pCallback.m_steamIDRemote
                + " -- " + pCallback.m_eSNetSocketState);
        }

        void ReliableResend(byte[] msg, int len, int conid)
        {
            // Goes through _send so the resend is not queued a second time.
            _send(msg, len, true);
        }
        void ReliableOnMsgReceived(byte[] msg, int length, int conid)
        {
            if (onMsgReceived != null)
                onMsgReceived(msg, length, 0);
        }
        /// <summary>
        /// Errors starting with TIMEOUT are not logged as warnings and disconnect with reason 100;
        /// any other error disconnects with reason 3.
        /// </summary>
        void ReliableDisconnectOnError(string error, int conid)
        {
            if (error != null && !error.StartsWith("TIMEOUT")) Debug.LogWarning(error);
            Disconnect(error != null && error.StartsWith("TIMEOUT") ? 100 : 3);
        }

        /// <summary>
        /// On failure the client notifies onDisconnected and stays disconnected. On success the
        /// hostid lobby data, written by SteamServer.OnLobbyCreated, becomes the P2P target, and
        /// UInt64.Parse throws if that value is not a decimal number.
        /// </summary>
        void OnLobbyEntered(LobbyEnter_t result) {
            if (result.m_EChatRoomEnterResponse != (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess) {
                Debug.Log("Failed to join lobby " + result.m_ulSteamIDLobby + " response:" + result.m_EChatRoomEnterResponse);
                isconnectingorconnected = false;
                if (onDisconnected != null) onDisconnected(0);
                return;
            }
            lobbyID = (CSteamID)result.m_ulSteamIDLobby;
            string tempSteamID = SteamMatchmaking.GetLobbyData(lobbyID, "hostid");
            hostid = (CSteamID)UInt64.Parse(tempSteamID);            
            haspeers = true;
            Debug.Log("Joined lobby "+ result.m_ulSteamIDLobby);
            if (onConnected != null) onConnected(0);
        }

        /// <summary>
        /// A negative len means the whole array. Reliable messages are queued for resend before the
        /// first send.
        /// </summary>
        public void send(byte[] data, int len, bool reliable) {
            if (!haspeers) return;
            if (len < 0) len = data.Length;
            if (reliable) reliablesend.enquee(data, len);
            _send(data, len, reliable);
        }
        void _send(byte[] data, int len, bool reliable) {
            if (!haspeers) return;
            SteamNetworking.SendP2PPacket(hostid, data, (uint)len, (reliable ? EP2PSend.k_EP2PSendReliable : EP2PSend.k_EP2PSendUnreliableNoDelay), 0);
            stats.sent(len);
        }
        public void send(NetMsg msg) {
            if (!haspeers) return;
            send(Utils.serializeNetMsg(msg, false), -1, msg.isreliable);
        }
        public void Disconnect() {
            Disconnect(0);
        }
        /// <summary>
        /// Returns unless the client is both connected and still marked connecting. The three
        /// disconnect pings are sent before haspeers is cleared, because send drops everything once
        /// it is false. The reliable stacks are dropped last, so confirmreceived then does nothing
        /// and getnetwindowsize returns (-1,-1).
        /// </summary>
        public void Disconnect(int reason) {
            if (!haspeers) return;
            if (!isconnectingorconnected) return;
            isconnectingorconnected = false;         
            send(new Msg_14_Ping() { disconnectme = true });
            send(new Msg_14_Ping() { disconnectme = true });
            send(new Msg_14_Ping() { disconnectme = true });
            if (onDisconnected != null) onDisconnected(0);
            haspeers = false;
            SteamNetworking.CloseP2PSessionWithUser(hostid);
            SteamMatchmaking.LeaveLobby(lobbyID);
            Debug.Log("Leaving lobby:" + lobbyID);
            reliablerec = null;
            reliablesend = null;
        }

        /// <summary>
        /// Session state is checked every half second, first after 0.1 s. Every 2 s a ping goes out
        /// carrying the time stamp, the last measured ping, the session and the playtime, which is
        /// the elapsed time since Connect scaled by 0.001 and rounded; it is dropped while not
        /// connected.
        /// </summary>
        public void Update() {
            timer05s -= Time.deltaTime; if (timer05s < 0) { timer05s = 0.5f; if (haspeers) {checkdisconnects(); } }
            if (haspeers) readpackets();
            timer2s -= Time.deltaTime; if (timer2s < 0f) { timer2s = 2f;
                send(new Msg_14_Ping() { stamp = Utils.now, myping=_ping, session = session, playtime = Mathf.RoundToInt(0.001f * Utils.elapsed(connectedat)) });
            }
            if (reliablesend != null) reliablesend.update();
        }

        private float timer05s = 0.1f;
        private float timer2s = 2;
        private P2PSessionState_t _sesionstate;
        /// <summary>
        /// Disconnects with reason 14 when the session state with the host cannot be read.
        /// </summary>
        void checkdisconnects() {
            if (!SteamNetworking.GetP2PSessionState(hostid, out _sesionstate)) { Disconnect(14); return; }
        }
        /// <summary>
        /// Same dispatch as on the server: the first byte picks plain or reliable handling, and the
        /// last byte is the index acknowledged back to the host. The shared recBuffer is
        /// overwritten by the next read.
        /// </summary>
        void readpackets() {
            while (SteamNetworking.IsP2PPacketAvailable(out uint messageSize, 0))
            {
                if(SteamNetworking.ReadP2PPacket(recBuffer, (uint)recBuffer.Length, out uint bytesread, out CSteamID senderP2P, 0) == true)
                {
                    stats.rec((int)bytesread);
                    byte myindex = recBuffer[bytesread - 1];
                    if (!CONSTS.reliablemsgindexes[recBuffer[0]]) {
                        if (onMsgReceived != null) onMsgReceived(recBuffer, (int)bytesread, 0);
                    }
                    else {
                        reliablerec.Received(recBuffer, (int)bytesread);
                        send(new Msg_3_ConfirmReceived() { msgindex = myindex });
                    }
                }
            }
        }

        public string getstats()
        {
            return stats.getstats();
        }
        /// <summary>
        /// Returns rich text holding the ping last given to setping.
        /// </summary>
        public string getping() {
            return "PING:<size=15>" + _ping + "</size>";
        }
        /// <summary>
        /// The stored value is shown by getping and sent back to the host as myping in the next
        /// periodic ping.
        /// </summary>
        public void setping(int ms) {
            this._ping = ms;
        }
        public void confirmreceived(byte msgindex)
        {
            if (reliablesend == null) return;
            reliablesend.confirm(msgindex);
        }
    }
