using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The game started as stubs/Player starts it, in a fresh scene and its own data folder; a test steps its frames.
public sealed class TestGame : IDisposable
{
    public readonly string data;
    readonly bool owndata;//a folder the test passes in outlives the game (a next start reads it)
    public readonly List<string> errors = new List<string>();
    public GameObject root;

    public TestGame(string data = null, bool start = true)
    {
        Engine.Reset();
        // as in a fresh process: the last game's Photon listeners (static in PhotonNetwork and the game's PhotonCallbacks) go
        PhotonNetwork.OnEventCall = null;
        foreach (var f in typeof(PhotonCallbacks).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static))
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
        owndata = data == null;
        this.data = data ?? Path.Combine(Path.GetTempPath(), "adrorium-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", this.data);
        freeports();
        Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text + "\n" + stack); };
        if (start) root = UnityPlayer.BuildScene();
    }

    // its own Photon and Steam hubs on free ports, away from any other game on this machine
    public static void freeports()
    {
        foreach (string port in new[] { "PHOTON_PORT", "STEAM_PORT" })
        {
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            Environment.SetEnvironmentVariable(port, ((System.Net.IPEndPoint)l.LocalEndpoint).Port.ToString());
            l.Stop();
        }
    }

    public T get<T>() where T : Component => root.GetComponent<T>();
    public GAME_Control game => get<GAME_Control>();
    public DATA_Control datactrl => get<DATA_Control>();
    public CANVAS_Control canvctrl => get<CANVAS_Control>();
    public PLAYER_Control plctrl => get<PLAYER_Control>();
    public NETWORK_Control netctrl => get<NETWORK_Control>();
    public REFERENCES_Control refs => get<REFERENCES_Control>();

    // frames of 0.02 s
    public void step(int frames = 1) { for (int i = 0; i < frames; i++) Engine.Step(0.02f); }
    // steps until the condition holds or the frames run out
    public bool stepuntil(Func<bool> done, int frames = 1000)
    {
        for (int i = 0; i < frames && !done(); i++) step();
        return done();
    }
    // a new single-player game through the new-game menu's setters and its start button (J6)
    public void newgame(string gametype = "survival", string seed = "42", string savename = "test")
    {
        step(20);//the player's start-up (PLAYER_Control.initAwake) takes its frames
        canvctrl.togglecanvas(1);
        canvctrl.setgametype(gametype);
        canvctrl.setseed(seed);
        canvctrl.setsavename(savename);
        canvctrl.startgame();
        step(5);
    }

    // a new multiplayer game hosted by this side, with one client (conid 1) connected that keeps what the host sends it
    public void hostgame(string gametype = "survival", string seed = "42", string savename = "test")
    {
        canvctrl.setmultisingle(2);
        newgame(gametype, seed, savename);
        typeof(NETWORK_Control).GetField("netserver", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(netctrl, client);
    }
    public readonly Client client = new Client();
    // the host's messages as a client receives them: type and JSON text
    public sealed class Client : ServerAdapter
    {
        public readonly List<(byte type, string json)> got = new List<(byte, string)>();
        public List<T> of<T>() where T : NetMsg, new()
        {
            byte type = new T().msgtype;
            return got.FindAll(m => m.type == type).ConvertAll(m => JsonUtility.FromJson<T>(m.json));
        }
        void keep(byte[] data, int len)
        {
            byte[] d = (byte[])data.Clone();
            byte type = d[0];
            d[0] = (byte)'{'; d[1] = (byte)'"';
            got.Add((type, System.Text.Encoding.UTF8.GetString(d, 0, len < 0 ? d.Length : len)));
        }
        public bool haspeers => true;
        public int peercount => 1;
        public byteArrIntIntDelegate onMsgReceived { get; set; }
        public intDelegate onPeerConnected { get; set; }
        public intStringDelegate onPeerDisconnected { get; set; }
        public bool StartServer(int port, int maxconnections, ServerListInfo serverinfo) => true;
        public void StopServer() { }
        public void Update() { }
        public void send(byte[] data, int len, bool reliable) => keep(data, len);
        public void send(NetMsg msg) { byte[] d = Utils.serializeNetMsg(msg, true); keep(d, d.Length); }
        public void sendToClient(byte[] data, int len, bool reliable, int conid) => keep(data, len);
        public void sendToClient(NetMsg msg, int conid) => send(msg);
        public void sendToClientsExceptCon(byte[] data, int len, bool reliable, int conid) { if (conid != 1) keep(data, len); }
        public void sendToClientsExceptCon(NetMsg msg, int conid) { if (conid != 1) send(msg); }
        public void confirmreceived(byte msgindex, int conid) { }
        public void disconnectplayer(int conid) { }
        public Vector2Int getnetwindowsize() => new Vector2Int();
        public string getstats() => "";
        public string getping() => "";
    }
    // a message from that client, as the host's adapter hands it on
    public void fromclient(NetMsg msg)
    {
        byte[] d = Utils.serializeNetMsg(msg, false);
        netctrl.decodemessageserver(d, d.Length, 1);
    }

    // the player stands at a point of a ship and looks at another (both in ship space), as walking and turning leave it
    public void standlook(SHIP_Control ship, Vector3 stand, Vector3 look)
    {
        refs.pl.transf.position = ship.transf.TransformPoint(stand);
        refs.pl.head.rotation = Quaternion.LookRotation(ship.transf.TransformPoint(look) - refs.pl.head.position);
        step(2);
    }

    // a key held for one frame, then let go
    public void press(KeyCode key) { Input.SetKey(key, true); step(); Input.SetKey(key, false); step(); }
    // a key held for some frames, then let go
    public void hold(KeyCode key, int frames) { Input.SetKey(key, true); step(frames); Input.SetKey(key, false); step(); }

    // the new game's start overlay clicked away: the player moves
    public void closeoverlay() => refs.ui.startupoverlay.GetComponent<UnityEngine.EventSystems.EventTrigger>().OnPointerClick(null);
    // a chat line as the player types it: the chat key opens the input, the text, the chat key sends
    public void say(string text) { press(KeyCode.Return); refs.ui.textinginput.text = text; press(KeyCode.Return); }
    // the lines printed in the chat
    public List<string> chat()
    {
        var lines = new List<string>();
        Transform area = refs.ui.texting.transform.parent;
        for (int i = 0; i < area.childCount; i++)
        {
            if (area.GetChild(i).gameObject != refs.ui.texting.gameObject) lines.Add(area.GetChild(i).GetComponent<UnityEngine.UI.Text>().text);
        }
        return lines;
    }
    // the popup texts on the screen
    public List<string> popups()
    {
        var texts = new List<string>();
        Transform area = refs.vfx.textpopup.transform.parent;
        for (int i = 0; i < area.childCount; i++)
        {
            if (area.GetChild(i).gameObject != refs.vfx.textpopup) texts.Add(area.GetChild(i).GetChild(0).GetComponent<UnityEngine.UI.Text>().text);
        }
        return texts;
    }
    // the mouse turns the player and tilts its head to look at a point (a frame each; the mouse turns 2 degrees a unit)
    public void lookat(Vector3 target)
    {
        Transform body = plctrl.transf, head = refs.pl.head;
        Vector3 d = body.InverseTransformPoint(target) - head.localPosition;
        Input.SetAxis("Axis 0", Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg / 2f);
        step();
        Input.SetAxis("Axis 0", 0f);
        d = body.InverseTransformPoint(target) - head.localPosition;
        float pitch = head.localEulerAngles.x > 180f ? head.localEulerAngles.x - 360f : head.localEulerAngles.x;
        float down = Mathf.Atan2(-d.y, new Vector2(d.x, d.z).magnitude) * Mathf.Rad2Deg;
        Input.SetAxis("Axis 1", -(down - pitch) / 2f);
        step();
        Input.SetAxis("Axis 1", 0f);
        step();
    }
    // the mouse turns to a part of a block, again while the interaction ray is not on it, 1.2 s at most (a cockpit's
    // buttons have their colliders only while a player is within 2 m, as its once-a-second check finds)
    public bool aim(Transform part)
    {
        for (int i = 0; i < 20; i++)
        {
            lookat(part.position);
            if (ison(part)) return true;
        }
        return false;
    }
    // the interaction ray on a part: a BUTTON-id or a SUBCOMP-id of the block
    public bool ison(Transform part)
    {
        Transform block = part;
        while (!block.name.StartsWith("COMP-")) block = block.parent;
        string[] name = part.name.Split('-');
        var i = plctrl.interact;
        return i.blockid == int.Parse(block.name.Split('-')[1]) && (name[0] == "BUTTON" ? i.type == 2 && i.buttonid == int.Parse(name[1]) : i.type == 1 && i.subcompid == int.Parse(name[1]));
    }
    // creative flight (on with F2, creative on) carries the player 6 cm a frame along its own axes: to a point, then on its boots again
    public void flyto(Vector3 target)
    {
        press(KeyCode.F2);
        Vector3 d = plctrl.transf.InverseTransformVector(target - plctrl.transf.position);
        hold(d.x > 0 ? KeyCode.D : KeyCode.A, Mathf.RoundToInt(Mathf.Abs(d.x) / 0.06f));
        hold(d.z > 0 ? KeyCode.W : KeyCode.S, Mathf.RoundToInt(Mathf.Abs(d.z) / 0.06f));
        hold(d.y > 0 ? KeyCode.Space : KeyCode.C, Mathf.RoundToInt(Mathf.Abs(d.y) / 0.06f));
        press(KeyCode.F2);
        step(20);
    }
    // steps until a popup starts with the text (popups follow each other at 0.3 s of real time), 5 s at most
    public bool popup(string text)
    {
        var end = DateTime.UtcNow.AddSeconds(5);
        while (!popups().Exists(p => p.StartsWith(text)) && DateTime.UtcNow < end) step();
        return popups().Exists(p => p.StartsWith(text));
    }

    public void Dispose()
    {
        Engine.Reset();
        if (owndata) try { Directory.Delete(data, true); } catch (IOException) { }
    }
}

// Two games in one test, as two processes on this machine: each the game as stubs/Player builds it, in its own load context
// (own statics, engine loop and data folder), the host (player 11, Hosty) and a guest (22, Guesty) on the hubs of free ports.
public sealed class GamePair : IDisposable
{
    sealed class Context : AssemblyLoadContext
    {
        static readonly string[] own = { "Assembly-CSharp", "UnityEngine", "Photon", "Steamworks", "Player", "Game.Tests" };
        public Context(string name) : base(name) { }
        protected override Assembly Load(AssemblyName name) =>
            Array.IndexOf(own, name.Name) >= 0 ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
    }
    public readonly dynamic host, guest;
    readonly int seconds;

    // the games are PeerGame types of this assembly: the guest's, and the host's when it differs
    public GamePair(string type, string hosttype = null, int seconds = 20)
    {
        TestGame.freeports();
        host = game("host", hosttype ?? type, 11, "Hosty");
        guest = game("guest", type, 22, "Guesty");
        this.seconds = seconds;
    }
    static dynamic game(string context, string type, int playerid, string name) =>
        Activator.CreateInstance(new Context(context).LoadFromAssemblyName(new AssemblyName("Game.Tests")).GetType(type), playerid, name);

    // steps both games until the condition holds; the host steps every hostevery frames
    public void until(Func<bool> done, string what, int hostevery = 1)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        for (int frame = 1; !done(); frame++)
        {
            if (DateTime.UtcNow > end) Assert.Fail("timed out waiting for " + what + "\nHOST:\n" + (string)host.log + "\nGUEST:\n" + (string)guest.log);
            if (frame % hostevery == 0) host.step();
            guest.step();
            Thread.Sleep(1);
        }
    }
    // the guest picks the host's line in its server list; true when it got in, false when refused
    public bool join()
    {
        until(() => ((string)guest.servers).Contains("Hosty"), "the server in the list", 10);//the list refreshes each 3 s of the menu
        guest.join("Hosty");
        Assert.Equal(2, (int)guest.stage);
        until(() => guest.stage == 5 || guest.stage == 0, "the join reply");
        return guest.stage == 5;
    }
    // the host's multiplayer game over Photon, the guest in it and both seeing each other
    public void crew()
    {
        until(() => host.online("PHOTON") && guest.online("PHOTON"), "the menus' Photon icons");
        host.hostgame();
        until(() => host.stage == 5, "the host's game");
        Assert.True(join());
        until(() => host.seen != "" && guest.seen != "", "each other");
    }
    public void Dispose() { host?.Dispose(); guest?.Dispose(); }
}

// One game of a GamePair, inside its own load context: the game as stubs/Player starts it, with its own data folder and
// player, on the hubs the pair set up; read through strings and numbers.
public class PeerGame : IDisposable
{
    public readonly TestGame g;
    readonly List<string> logs = new List<string>();

    public PeerGame(int playerid, string name)
    {
        string photon = Environment.GetEnvironmentVariable("PHOTON_PORT"), steam = Environment.GetEnvironmentVariable("STEAM_PORT");
        g = new TestGame(start: false);
        Environment.SetEnvironmentVariable("PHOTON_PORT", photon);//the hub the other game uses too
        Environment.SetEnvironmentVariable("STEAM_PORT", steam);
        Directory.CreateDirectory(Path.Combine(g.data, "Data"));
        File.WriteAllText(Path.Combine(g.data, "Data", "PlayerSettings.json"), JsonUtility.ToJson(new PlayerInfo { playerid = playerid, name = name, color = 2, headtype = 1 }));
        Application.logMessageReceived += (text, stack, type) => logs.Add(type + ": " + text);
        g.root = UnityPlayer.BuildScene();
        g.step(20);
    }

    public virtual void step() => g.step();
    public virtual string log => string.Join("\n", logs);
    public string errors => string.Join("\n", g.errors);
    public int stage => g.netctrl.gamestage;
    public bool online(string provider) => (provider == "PHOTON" ? g.refs.menu.integrationphoton : g.refs.menu.integrationsteam).color == Color.green;

    // a multiplayer new game through the new-game menu
    public void hostgame(string provider = "PHOTON", string password = "", string savename = "crew")
    {
        g.canvctrl.togglecanvas(1);
        g.canvctrl.setgametype("survival");
        g.canvctrl.setseed("42");
        g.canvctrl.setsavename(savename);
        g.canvctrl.setmultisingle(2);
        g.canvctrl.setnetprovider(provider == "PHOTON" ? NetProvider.PHOTON : NetProvider.STEAM, true);
        g.canvctrl.setpassword(password);
        g.canvctrl.settogglepass(password.Length > 0);
        g.canvctrl.startgame();
    }

    Transform serverrows => g.refs.menu.servertemplate.transform.parent;
    public string servers
    {
        get
        {
            var l = new List<string>();
            for (int i = 1; i < serverrows.childCount; i++) l.Add(serverrows.GetChild(i).GetChild(0).GetComponent<Text>().text);
            return string.Join("\n", l);
        }
    }
    public void join(string hostname)
    {
        for (int i = 1; i < serverrows.childCount; i++)
            if (serverrows.GetChild(i).GetChild(0).GetComponent<Text>().text.Contains(hostname)) { serverrows.GetChild(i).GetChild(1).GetComponent<Button>().onClick.Invoke(); return; }
    }

    // the other players' bodies here: connection:name
    public string seen
    {
        get
        {
            var l = new List<string>();
            foreach (NETWORK_Control.MPPlayer p in g.netctrl.mpplayers) if (p.inuse) l.Add(p.conid + ":" + p.name);
            return string.Join(",", l);
        }
    }
    public List<string> chat => g.chat();

    public void Dispose() => g.Dispose();
}
