// Stand-in for Photon PUN classic's PhotonNetwork: instead of Photon's cloud, the loopback hub (stubs/Loopback; host and
// port from PHOTON_HOST and PHOTON_PORT, 127.0.0.1:5055 by default) keeps the rooms and relays the events. Connecting
// joins the lobby at once; its room list follows the hub. What arrives is handled on the game's thread each frame by
// a hidden PhotonHandler, which raises the callbacks on every active Photon.PunBehaviour and OnEventCall.
using System;
using System.Collections.Generic;
using System.IO;
using Loopback;
using UnityEngine;

public static class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);
    public static EventCallback OnEventCall;

    static Link link;
    static bool isconnecting;
    static string room;
    // actor number to hub peer of the players in the room
    static readonly Dictionary<int, ulong> actors = new Dictionary<int, ulong>();
    static int myactor;
    static RoomInfo[] rooms = new RoomInfo[0];
    static int ping;
    // callbacks of this side's own calls, raised with the next frame's handling
    static readonly Queue<Action> local = new Queue<Action>();
    static GameObject handler;

    // a new scene (a test's engine reset) does not keep the last scene's connection: its handler is gone
    public static bool connected => link != null && link.alive && handler != null;
    public static bool connecting => isconnecting && handler != null;
    public static bool connectedAndReady => connected && !isconnecting;
    public static bool insideLobby => connectedAndReady && room == null;
    public static bool inRoom => connected && room != null;

    public static bool ConnectToRegion(CloudRegionCode region, string gameVersion)
    {
        if (connected || connecting) return false;
        if (link != null) { link.close(); leftroom(); rooms = new RoomInfo[0]; local.Clear(); }
        ensurehandler();
        isconnecting = true;
        long start = DateTime.UtcNow.Ticks;
        link = Link.open("PHOTON", 5055, 0);
        ping = (int)((DateTime.UtcNow.Ticks - start) / TimeSpan.TicksPerMillisecond);
        if (link == null)
        {
            Debug.LogWarning("Photon: no hub to connect to.");
            local.Enqueue(() => { isconnecting = false; raise(b => b.OnFailedToConnectToPhoton(DisconnectCause.ExceptionOnConnect)); });
            return true;
        }
        local.Enqueue(() => { isconnecting = false; tolobby(); });
        return true;
    }

    public static void Disconnect()
    {
        if (link == null) return;
        link.close();
        link = null;
        isconnecting = false;
        leftroom();
        local.Enqueue(() => raise(b => b.OnDisconnectedFromPhoton()));
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!connectedAndReady || room != null) return false;
        byte max = roomOptions == null ? (byte)0 : roomOptions.MaxPlayers;
        link.send(Op.CREATE, w => { w.Write(roomName ?? Guid.NewGuid().ToString()); w.Write((int)max); w.Write(0); });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (!connectedAndReady || room != null) return false;
        link.send(Op.JOIN, w => w.Write(roomName ?? ""));
        return true;
    }

    public static bool LeaveRoom(bool becomeInactive = true)
    {
        if (!inRoom) return false;
        string left = room;
        link.send(Op.LEAVE, w => w.Write(left));
        leftroom();
        local.Enqueue(tolobby);
        return true;
    }

    public static RoomInfo[] GetRoomList() => rooms;

    public static int GetPing() => ping;

    // content goes as a byte array; actors not in the room are skipped
    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        if (!inRoom) return false;
        var to = new List<ulong>();
        if (options != null && options.TargetActors != null)
        {
            foreach (int a in options.TargetActors) if (actors.TryGetValue(a, out ulong p)) to.Add(p);
        }
        else
        {
            ReceiverGroup g = options == null ? ReceiverGroup.Others : options.Receivers;
            int master = int.MaxValue;
            foreach (int a in actors.Keys) master = Math.Min(master, a);
            foreach (var kv in actors)
                if (g == ReceiverGroup.All || (g == ReceiverGroup.Others && kv.Key != myactor) || (g == ReceiverGroup.MasterClient && kv.Key == master)) to.Add(kv.Value);
        }
        byte[] content = eventContent as byte[] ?? new byte[0];
        link.send(Op.SEND, w =>
        {
            w.Write(to.Count);
            foreach (ulong p in to) w.Write(p);
            w.Write(content.Length + 1); w.Write(eventCode); w.Write(content);
        });
        return true;
    }

    // the master client removes a player from the room
    public static bool CloseConnection(PhotonPlayer kickPlayer)
    {
        if (!inRoom || kickPlayer == null || !actors.TryGetValue(kickPlayer.ID, out ulong peer)) return false;
        foreach (int a in actors.Keys) if (a < myactor) return false;
        string r = room;
        link.send(Op.KICK, w => { w.Write(r); w.Write(peer); });
        return true;
    }

    static void tolobby()
    {
        if (!connected) return;
        link.send(Op.WATCH, w => w.Write(true));
        raise(b => b.OnJoinedLobby());
    }

    static void leftroom()
    {
        room = null;
        actors.Clear();
        myactor = 0;
    }

    static void ensurehandler()
    {
        if (handler != null) return;
        handler = new GameObject("PhotonMono");
        handler.hideFlags = HideFlags.HideAndDontSave;
        handler.AddComponent<PhotonHandler>();
    }

    // each frame: what this side's calls started, then what came from the hub
    internal static void update()
    {
        while (local.Count > 0) local.Dequeue()();
        if (link == null) return;
        while (link != null && link.poll(out byte op, out BinaryReader r)) handle(op, r);
        if (link != null && !link.alive)
        {
            link = null;
            isconnecting = false;
            leftroom();
            rooms = new RoomInfo[0];
            raise(b => b.OnConnectionFail(DisconnectCause.DisconnectByServerLogic));
            raise(b => b.OnDisconnectedFromPhoton());
        }
    }

    static void handle(byte op, BinaryReader r)
    {
        switch (op)
        {
            case Op.ENTERED:
                {
                    string name = r.ReadString();
                    if (!r.ReadBoolean()) { Debug.LogWarning("Photon: could not enter room " + name); return; }
                    GroupInfo g = Wire.readgroup(r, true);
                    link.send(Op.WATCH, w => w.Write(false));
                    room = g.name;
                    actors.Clear();
                    foreach (var m in g.members) actors[m.number] = m.peer;
                    myactor = g.members[g.members.Count - 1].number;
                    raise(b => b.OnJoinedRoom());
                    break;
                }
            case Op.JOINED:
                {
                    string name = r.ReadString(); ulong peer = r.ReadUInt64(); int number = r.ReadInt32();
                    if (name != room) return;
                    actors[number] = peer;
                    raise(b => b.OnPhotonPlayerConnected(new PhotonPlayer(false, number, "")));
                    break;
                }
            case Op.LEFT:
                {
                    string name = r.ReadString(); r.ReadUInt64(); int number = r.ReadInt32();
                    if (name != room) return;
                    actors.Remove(number);
                    raise(b => b.OnPhotonPlayerDisconnected(new PhotonPlayer(false, number, "")));
                    break;
                }
            case Op.KICKED:
                if (r.ReadString() != room) return;
                leftroom();
                tolobby();
                break;
            case Op.LISTED:
                {
                    var list = new RoomInfo[r.ReadInt32()];
                    for (int i = 0; i < list.Length; i++)
                    {
                        GroupInfo g = Wire.readgroup(r, false);
                        list[i] = new RoomInfo { Name = g.name, PlayerCount = g.members.Count };
                    }
                    rooms = list;
                    break;
                }
            case Op.DATA:
                {
                    ulong from = r.ReadUInt64();
                    byte[] payload = r.ReadBytes(r.ReadInt32());
                    int sender = -1;
                    foreach (var kv in actors) if (kv.Value == from) sender = kv.Key;
                    if (sender < 0 || payload.Length < 1) return;
                    byte[] content = new byte[payload.Length - 1];
                    Array.Copy(payload, 1, content, 0, content.Length);
                    try { OnEventCall?.Invoke(payload[0], content, sender); }
                    catch (Exception ex) { Debug.LogException(ex); }
                    break;
                }
        }
    }

    static void raise(Action<Photon.PunBehaviour> callback)
    {
        foreach (Photon.PunBehaviour b in UnityEngine.Object.FindObjectsByType<Photon.PunBehaviour>(FindObjectsSortMode.None))
        {
            try { callback(b); }
            catch (Exception ex) { Debug.LogException(ex); }
        }
    }
}

// PUN's hidden object that works the connection each frame
internal class PhotonHandler : MonoBehaviour
{
    void Update() { PhotonNetwork.update(); }
}
