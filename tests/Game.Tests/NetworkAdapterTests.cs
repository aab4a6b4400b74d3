using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// Two game processes in one: each side loads its own copy of the game and the stand-ins (own statics, own engine loop),
// and the two talk over the stand-ins' loopback hub as two processes would.
public class NetworkAdapterTests
{
    class GameProcess : AssemblyLoadContext
    {
        static readonly string[] own = { "Assembly-CSharp", "UnityEngine", "Photon", "Steamworks", "Game.Tests" };
        public GameProcess(string name) : base(name) { }
        protected override Assembly Load(AssemblyName name) =>
            Array.IndexOf(own, name.Name) >= 0 ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
        public dynamic peer() => Activator.CreateInstance(LoadFromAssemblyName(new AssemblyName("Game.Tests")).GetType("NetPeer"));
    }

    static void freeports()
    {
        foreach (string name in new[] { "PHOTON_PORT", "STEAM_PORT" })
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Environment.SetEnvironmentVariable(name, ((IPEndPoint)l.LocalEndpoint).Port.ToString());
            l.Stop();
        }
    }

    dynamic host, guest;

    // steps both sides' frames until the condition holds (10 s at most)
    void until(Func<bool> done, string what)
    {
        var end = DateTime.UtcNow.AddSeconds(10);
        while (!done())
        {
            Assert.True(DateTime.UtcNow < end, "timed out waiting for " + what);
            host.step(); guest.step();
            Thread.Sleep(5);
        }
    }

    [Theory]
    [InlineData("PHOTON")]
    [InlineData("STEAM")]
    public void ServerAndClientConnectPassMessagesAndSeeTheDisconnect(string provider)
    {
        freeports();
        host = new GameProcess("host").peer(); guest = new GameProcess("guest").peer();
        host.start(provider); guest.start(provider);
        until(() => host.ready && guest.ready, "the lobby");
        Assert.True(host.startserver("captain"));

        string room = null;
        until(() => (room = guest.findserver("captain")) != null, "the server in the list");
        Assert.True(guest.connect(room));
        until(() => guest.connected == 1 && host.peers == "+1", "the connection");

        guest.send("from guest"); host.send("from host", 1);
        until(() => host.received.Count == 2 && guest.received.Count == 2 && host.window == "0,0" && guest.window == "0,0", "the messages");
        Assert.Equal(new List<string> { "10:1:from guest", "20:1:20" }, host.received);
        Assert.Equal(new List<string> { "10:0:from host", "15:0:15" }, guest.received);

        guest.leave();
        until(() => host.peers == "+1-1", "the client's disconnect at the server");

        Assert.True(guest.connect(room));
        until(() => guest.connected == 2 && host.peers == "+1-1+1", "the reconnection");
        host.stop();
        until(() => guest.disconnected == 2, "the server's disconnect at the client");
    }
}

// One side, inside its own load context: drives the adapters as NETWORK_Control does.
public class NetPeer
{
    ServerAdapter server;
    ClientAdapter client;
    string provider;
    public bool ready;
    public int connected, disconnected;
    public string peers = "";
    public List<string> received = new List<string>();

    public NetPeer() { Engine.Reset(); }

    public void start(string _provider)
    {
        provider = _provider;
        if (provider == "PHOTON")
        {
            new GameObject("GAME").AddComponent<PhotonCallbacks>().init();
            PhotonCallbacks.setcallbacks(() => ready = true, () => ready = false);
        }
        else ready = Steam.isConnected;
    }

    public void step()
    {
        Engine.Step(0.02f);
        Steam.Update();
        server?.Update();
        client?.Update();
    }

    public bool startserver(string name)
    {
        var info = new ServerListInfo { hostname = name, version = "test", maxpl = 4, plcount = 1, provider = provider == "PHOTON" ? NetProvider.PHOTON : NetProvider.STEAM };
        if (provider == "PHOTON") server = new PhotonServer(c => peers += "+" + c, (c, r) => peers += "-" + c, onmsg, null);
        else server = new SteamServer(c => peers += "+" + c, (c, r) => peers += "-" + c, onmsg);
        return server.StartServer(0, 4, info);
    }

    public void stop() { server.StopServer(); server = null; }

    ServerListing listing = new ServerListing();
    public string findserver(string name)
    {
        foreach (ServerListInfo s in listing.getservers())
            if (s.hostname == name && s.provider.ToString() == provider) return s.roomid;
        return null;
    }

    public bool connect(string room)
    {
        if (client == null)
        {
            intDelegate onconnected = e => { connected++; client.send(new Msg_18_Dedicmd { text = "join" }); };
            if (provider == "PHOTON") client = new PhotonClient(onconnected, e => disconnected++, onmsg, null);
            else client = new SteamClient(onconnected, e => disconnected++, onmsg);
        }
        return client.Connect(room, 0);
    }

    public void leave() { client.Disconnect(); }

    public void send(string text, int conid = -1)
    {
        if (conid < 0) { client.send(new Msg_10_Chat { text = text }); client.send(new Msg_20_Requestfire { shipid = 20 }); }
        else { server.sendToClient(new Msg_10_Chat { text = text }, conid); server.sendToClient(new Msg_15_Pong { stamp = 15 }, conid); }
    }

    public string window
    {
        get { Vector2Int w = server != null ? server.getnetwindowsize() : client.getnetwindowsize(); return w.x + "," + w.y; }
    }

    // what NETWORK_Control's decoders do with the messages the transport itself uses
    void onmsg(byte[] data, int length, int conid)
    {
        byte action = data[(int)MSG_byte.ACTION];
        int from = server != null ? conid : data[(int)MSG_byte.CONID];
        data[(int)MSG_byte.ACTION] = 123; data[(int)MSG_byte.ACTION1] = 34; data[length - 1] = 125;
        string json = Encoding.UTF8.GetString(data, 0, length);
        if (action == (byte)MSG.CONFIRM_RECEIVED)
        {
            byte index = JsonUtility.FromJson<Msg_3_ConfirmReceived>(json).msgindex;
            if (server != null) server.confirmreceived(index, conid); else client.confirmreceived(index);
        }
        else if (action == (byte)MSG.PING) { if (JsonUtility.FromJson<Msg_14_Ping>(json).disconnectme) server.disconnectplayer(conid); }
        else if (action == (byte)MSG.CHAT) received.Add(action + ":" + from + ":" + JsonUtility.FromJson<Msg_10_Chat>(json).text);
        else if (action == (byte)MSG.FIRE_REQUEST) received.Add(action + ":" + from + ":" + JsonUtility.FromJson<Msg_20_Requestfire>(json).shipid);
        else if (action == (byte)MSG.PONG && !JsonUtility.FromJson<Msg_15_Pong>(json).disconnect) received.Add(action + ":" + from + ":" + JsonUtility.FromJson<Msg_15_Pong>(json).stamp);
    }
}
