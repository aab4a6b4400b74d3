// Stand-in for Steamworks.NET's SteamAPI, SteamUser, SteamMatchmaking and SteamNetworking: no Steam client; the loopback
// hub (stubs/Loopback; host and port from STEAM_HOST and STEAM_PORT, 127.0.0.1:27015 by default) keeps the lobbies and
// carries the P2P packets between the Steam ids of game processes. Init succeeds with an id of this process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Loopback;

namespace Steamworks
{
    public static class SteamAPI
    {
        public static bool Init()
        {
            if (Steam.link != null && Steam.link.alive) return true;
            Steam.link = Link.open("STEAM", 27015, Steam.processid());
            if (Steam.link == null) return false;
            Steam.me = new CSteamID(Steam.link.id);
            return true;
        }

        public static void RunCallbacks()
        {
            Steam.pump();
            while (Steam.callbacks.Count > 0) Steam.callbacks.Dequeue()();
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => Steam.me;
    }

    public static class SteamMatchmaking
    {
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            if (!Steam.send(Op.CREATE, w => { w.Write(""); w.Write(cMaxMembers); w.Write(0); })) return default;
            Steam.entering.Enqueue(true);
            return new SteamAPICall_t { m_SteamAPICall = 1 };
        }

        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            if (!Steam.send(Op.JOIN, w => w.Write(Steam.groupname(steamIDLobby)))) return default;
            Steam.entering.Enqueue(false);
            return new SteamAPICall_t { m_SteamAPICall = 1 };
        }

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            Steam.send(Op.LEAVE, w => w.Write(Steam.groupname(steamIDLobby)));
            Steam.mine.Remove(steamIDLobby.m_SteamID);
        }

        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            if (!Steam.mine.TryGetValue(steamIDLobby.m_SteamID, out GroupInfo g)) return false;
            g.data[pchKey] = pchValue;
            return Steam.send(Op.SETDATA, w => { w.Write(g.name); w.Write(pchKey); w.Write(pchValue ?? ""); });
        }

        // from the lobby this side is in, else from the last lobby list
        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            GroupInfo g = Steam.lobby(steamIDLobby);
            return g != null && g.data.TryGetValue(pchKey, out string v) ? v : "";
        }

        public static int GetNumLobbyMembers(CSteamID steamIDLobby)
        {
            GroupInfo g = Steam.lobby(steamIDLobby);
            return g == null ? 0 : g.members.Count;
        }

        public static bool RequestLobbyData(CSteamID steamIDLobby) => Steam.lobby(steamIDLobby) != null;

        public static SteamAPICall_t RequestLobbyList()
        {
            if (!Steam.send(Op.LIST, null)) return default;
            return new SteamAPICall_t { m_SteamAPICall = 1 };
        }

        public static void AddRequestLobbyListResultCountFilter(int cMaxResults) { Steam.listmax = cMaxResults; }

        public static CSteamID GetLobbyByIndex(int iLobby) =>
            iLobby >= 0 && iLobby < Steam.list.Count ? Steam.lobbyid(Steam.list[iLobby].name) : default;
    }

    public static class SteamNetworking
    {
        public static bool AllowP2PPacketRelay(bool bAllow) => true;

        // opens the session with the user; the user's side gets a session request with the first packet
        public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel = 0)
        {
            if (Steam.link == null || !Steam.link.alive) return false;
            // sending opens the session, unless the user closed it on us (until it talks again or we enter a lobby)
            if (!Steam.remoteclosed.Contains(steamIDRemote.m_SteamID)) Steam.session(steamIDRemote.m_SteamID).accepted = true;
            Steam.send(Op.SEND, w =>
            {
                w.Write(1); w.Write(steamIDRemote.m_SteamID);
                w.Write((int)cubData + 2); w.Write((byte)0); w.Write((byte)nChannel); w.Write(pubData, 0, (int)cubData);
            });
            return true;
        }

        public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel = 0)
        {
            Steam.pump();
            foreach (var p in Steam.packets)
                if (p.channel == nChannel) { pcubMsgSize = (uint)p.data.Length; return true; }
            pcubMsgSize = 0;
            return false;
        }

        public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel = 0)
        {
            var p = Steam.packets.Find(x => x.channel == nChannel);
            if (p.data == null) { pcubMsgSize = 0; psteamIDRemote = default; return false; }
            Steam.packets.Remove(p);
            pcubMsgSize = (uint)Math.Min(p.data.Length, (int)cubDest);
            Array.Copy(p.data, pubDest, pcubMsgSize);
            psteamIDRemote = new CSteamID(p.from);
            return true;
        }

        public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote)
        {
            if (!Steam.sessions.TryGetValue(steamIDRemote.m_SteamID, out Steam.Session s)) return false;
            s.accepted = true;
            Steam.packets.AddRange(s.held);
            s.held.Clear();
            if (s.closed) Steam.sessions.Remove(steamIDRemote.m_SteamID);
            return true;
        }

        // ends the session and drops its waiting packets; the user's side loses its session too
        public static bool CloseP2PSessionWithUser(CSteamID steamIDRemote)
        {
            ulong id = steamIDRemote.m_SteamID;
            if (!Steam.drop(id)) return false;
            Steam.send(Op.SEND, w => { w.Write(1); w.Write(id); w.Write(1); w.Write((byte)1); });
            return true;
        }

        // false when there is no session with the user
        public static bool GetP2PSessionState(CSteamID steamIDRemote, out P2PSessionState_t pConnectionState)
        {
            Steam.pump();
            bool open = Steam.sessions.ContainsKey(steamIDRemote.m_SteamID);
            pConnectionState = new P2PSessionState_t { m_bConnectionActive = (byte)(open ? 1 : 0) };
            return open;
        }
    }

    // the state of this process's Steam: the hub link, lobbies, P2P sessions and packets, results waiting for RunCallbacks
    internal static class Steam
    {
        public class Session { public bool accepted, closed; public List<(ulong from, int channel, byte[] data)> held = new List<(ulong, int, byte[])>(); }
        const ulong LOBBYBASE = 0x0186000000000000UL;

        public static Link link;
        public static CSteamID me;
        public static readonly Queue<Action> callbacks = new Queue<Action>();
        // users that closed their session with us
        public static readonly HashSet<ulong> remoteclosed = new HashSet<ulong>();
        public static readonly Queue<bool> entering = new Queue<bool>();    // a create (true) or join (false) waits for its answer
        public static readonly Dictionary<ulong, GroupInfo> mine = new Dictionary<ulong, GroupInfo>();
        public static List<GroupInfo> list = new List<GroupInfo>();
        public static int listmax = 50;
        public static readonly Dictionary<ulong, Session> sessions = new Dictionary<ulong, Session>();
        public static readonly List<(ulong from, int channel, byte[] data)> packets = new List<(ulong, int, byte[])>();

        // an individual account id: this process's id, and which Steam of the process it is (a test may load several)
        public static ulong processid()
        {
            int n;
            lock (AppDomain.CurrentDomain) { n = (AppDomain.CurrentDomain.GetData("steam.instances") as int? ?? 0) + 1; AppDomain.CurrentDomain.SetData("steam.instances", n); }
            return 0x0110000100000000UL + ((ulong)(n - 1) << 32) + (ulong)Process.GetCurrentProcess().Id;
        }

        public static CSteamID lobbyid(string name) => new CSteamID(LOBBYBASE + ulong.Parse(name));
        public static string groupname(CSteamID lobby) => (lobby.m_SteamID - LOBBYBASE).ToString();
        public static GroupInfo lobby(CSteamID id) =>
            mine.TryGetValue(id.m_SteamID, out GroupInfo g) ? g : list.Find(l => lobbyid(l.name) == id);

        public static bool send(byte op, Action<BinaryWriter> body)
        {
            if (link == null || !link.alive) return false;
            link.send(op, body);
            return true;
        }

        public static Session session(ulong id)
        {
            if (!sessions.TryGetValue(id, out Session s)) sessions[id] = s = new Session();
            return s;
        }

        public static bool drop(ulong id)
        {
            packets.RemoveAll(p => p.from == id);
            return sessions.Remove(id);
        }

        public static void pump()
        {
            if (link == null) return;
            while (link.poll(out byte op, out BinaryReader r)) handle(op, r);
        }

        static void handle(byte op, BinaryReader r)
        {
            switch (op)
            {
                case Op.ENTERED:
                    {
                        string name = r.ReadString();
                        bool ok = r.ReadBoolean();
                        bool created = entering.Count > 0 && entering.Dequeue();
                        GroupInfo g = ok ? Wire.readgroup(r, true) : null;
                        ulong id = ok ? lobbyid(name).m_SteamID : 0;
                        if (ok) { mine[id] = g; remoteclosed.Clear(); }
                        if (created) callbacks.Enqueue(() => Callback<LobbyCreated_t>.raise(new LobbyCreated_t { m_eResult = ok ? EResult.k_EResultOK : EResult.k_EResultFail, m_ulSteamIDLobby = id }));
                        if (ok || !created) callbacks.Enqueue(() => Callback<LobbyEnter_t>.raise(new LobbyEnter_t
                        {
                            m_ulSteamIDLobby = ok ? id : lobbyid(name).m_SteamID,
                            m_EChatRoomEnterResponse = (uint)(ok ? EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess : EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist)
                        }));
                        break;
                    }
                case Op.JOINED:
                case Op.LEFT:
                    {
                        string name = r.ReadString(); ulong peer = r.ReadUInt64(); int number = r.ReadInt32();
                        if (!mine.TryGetValue(lobbyid(name).m_SteamID, out GroupInfo g)) return;
                        if (op == Op.JOINED) g.members.Add((peer, number)); else g.members.RemoveAll(m => m.peer == peer);
                        break;
                    }
                case Op.LISTED:
                    {
                        var l = new List<GroupInfo>();
                        for (int n = r.ReadInt32(); n > 0; n--) l.Add(Wire.readgroup(r, false));
                        if (l.Count > listmax) l.RemoveRange(listmax, l.Count - listmax);
                        callbacks.Enqueue(() => { list = l; Callback<LobbyMatchList_t>.raise(new LobbyMatchList_t { m_nLobbiesMatching = (uint)l.Count }); });
                        break;
                    }
                case Op.DATA:
                    {
                        ulong from = r.ReadUInt64();
                        byte[] payload = r.ReadBytes(r.ReadInt32());
                        if (payload[0] == 1)    // the user closed the session; what it sent before is still read, once accepted
                        {
                            if (sessions.TryGetValue(from, out Session c) && !c.accepted && c.held.Count > 0) c.closed = true;
                            else sessions.Remove(from);
                            remoteclosed.Add(from);
                            return;
                        }
                        remoteclosed.Remove(from);
                        var p = (from, (int)payload[1], payload[2..]);
                        Session s = session(from);
                        if (s.accepted) { packets.Add(p); return; }
                        s.held.Add(p);
                        if (s.held.Count == 1) callbacks.Enqueue(() =>
                        {
                            if (sessions.TryGetValue(from, out Session now) && now == s && !s.accepted)
                                Callback<P2PSessionRequest_t>.raise(new P2PSessionRequest_t { m_steamIDRemote = new CSteamID(from) });
                        });
                        break;
                    }
                case Op.GONE:
                    {
                        ulong peer = r.ReadUInt64();
                        if (drop(peer)) callbacks.Enqueue(() => Callback<P2PSessionConnectFail_t>.raise(new P2PSessionConnectFail_t { m_steamIDRemote = new CSteamID(peer), m_eP2PSessionError = (byte)EP2PSessionError.k_EP2PSessionErrorTimeout }));
                        break;
                    }
            }
        }
    }
}
