using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J11: chat lines and the / commands typed in the chat (PLAYER_Control.onChatEntered, runcommand)
public class J11_ChatCommandTests
{
    static int count(TestGame g, string item)
    {
        int type = g.datactrl.itemdata[item].index, n = 0;
        foreach (Item[] set in g.plctrl.inv) if (set != null) foreach (Item i in set) if (i.type == type) n += i.size;
        return n;
    }

    [Fact]
    public void ChatTextIsShownWithTheNameAndHelpListsTheCommands()
    {
        using var g = new TestGame();
        g.step(5);
        g.refs.menu.playername.onEndEdit.Invoke("Ann");
        g.newgame();

        g.say("hello there");
        g.say("/help");

        Assert.Equal("Ann: hello there", g.chat()[0]);
        Assert.StartsWith("Commands: help, helpdetailed, spawnship", g.chat()[1]);
        Assert.Equal(2, g.chat().Count);
        Assert.False(g.refs.ui.textingpanel.activeSelf);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void CreativeCommandsAreRefusedUntilCreativeIsSwitchedOn()
    {
        using var g = new TestGame();
        g.newgame();
        PLAYER_Control p = g.plctrl;
        int ships = g.game.ships.Count, welders = count(g, "welder");
        p.playerfood = 1000;

        g.say("/giveitem welder 2");
        Assert.True(g.popup("Enable creative first!"));
        g.say("/maxstats");
        g.say("/spawnship aidrone");
        Assert.Equal(welders, count(g, "welder"));
        Assert.True(p.playerfood < 1000);
        Assert.Equal(ships, g.game.ships.Count);
        //the commands of everyone run without it
        g.say("/toggleplayernames");
        Assert.True(g.popup("Toggled player names on UI => Hidden"));

        g.press(KeyCode.F1);
        Assert.True(p.showdebug);
        g.say("/giveitem welder 2");
        g.say("/giveitem nosuchthing");
        g.say("/halfstats");
        Assert.Equal(welders + 2, count(g, "welder"));
        Assert.Contains("<color=red>ERROR</color>:No such item 'nosuchthing'.", g.chat());
        Assert.Equal(50f, p.playerhealth);
        Assert.True(p.playerfood < 1300.1f && p.playerfood > 1299f);
        g.say("/maxstats");
        Assert.Equal(100f, p.playerhealth);
        Assert.True(p.playerfood > 2599f);

        g.press(KeyCode.F1);
        Assert.False(p.showdebug);
        g.say("/giveitem welder 2");
        Assert.Equal(welders + 2, count(g, "welder"));
        Assert.Empty(g.errors);
    }

    [Fact]
    public void CreativeCommandsSpawnShipsAsteroidsWavesAndMissions()
    {
        using var g = new TestGame();
        g.newgame();
        g.press(KeyCode.F1);
        int ships = g.game.ships.Count, asteroids = g.game.asteroids.Count, missions = g.game.missions.Count;

        g.say("/spawnship aidrone noai 2");
        SHIP_Control spawned = g.game.ships.Values.Last();
        Assert.Equal(ships + 1, g.game.ships.Count);
        Assert.Equal("aidrone", spawned.shipclass);
        Assert.Equal(2, spawned.shipfaction);
        Assert.Equal("Drone(Spawned) " + spawned.shipid, spawned.shipname);
        Assert.InRange((spawned.transf.position - g.refs.pl.head.position).magnitude, 55f, 65f);

        g.say("/spawnasteroid");
        Assert.Equal(asteroids + 1, g.game.asteroids.Count);
        g.say("/givemission m_reach");
        Assert.Equal(missions + 1, g.game.missions.Count);
        g.say("/spawnwave 1");
        Assert.True(g.game.ships.Count > ships + 1);

        g.say("/spawnship");
        Assert.Contains("<color=red>ERROR</color>: Invalid sawnship command, missing class name.", g.chat());
        g.say("/givemission nosuchmission");
        Assert.True(g.popup("There is no mission:nosuchmission"));
        g.say("/kick bob");
        Assert.Contains("Could not find player to kick.", g.chat());
        g.say("/frob");
        Assert.Equal("Console:Command unrecognised.", g.chat().Last());
        Assert.Equal(missions + 1, g.game.missions.Count);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void ShipCommandsActOnTheShipThePlayerIsInAndTeleportMovesThePlayer()
    {
        using var g = new TestGame();
        g.newgame();
        g.press(KeyCode.F1);
        PLAYER_Control p = g.plctrl;
        SHIP_Control ship = g.game.ships[0];
        Grid o2 = ship.gridid[g.datactrl.griddata["o2"].id];
        string printed = null;
        Application.logMessageReceived += (text, stack, type) => { if (text.StartsWith("{")) printed = text; };
        Assert.Equal(0, p.dockedidship);

        //the ship's grids change at its next power tick, the air the player breathes at the next look around
        g.say("/cleargrids o2");
        Assert.True(g.stepuntil(() => o2.stored == 0 && p.playershipoxygen == 0, 100));
        g.say("/fillgrids o2");
        Assert.True(g.stepuntil(() => o2.stored > o2.maxstore * 0.9f && p.playershipoxygen == p.maxsuito2, 100));
        g.say("/fillgrids bogus");
        Assert.Contains("<color=red>ERROR</color>: Invalid grid name bogus", g.chat());
        g.say("/printship");
        Assert.Contains("\"shipclass\":\"playership\"", printed);

        g.say("/tp planet");
        g.step(2);
        Assert.Equal(-1, p.dockedidship);
        Assert.Contains(g.game.planets.Values, pl => pl.checkinradious(p.transf.position) > -1);
        g.say("/fillgrids");
        Assert.True(g.popup("Not in a ship."));
        g.say("/tp 1");
        g.step(2);
        Assert.Equal(0, p.dockedidship);
        g.say("/tp nowhere");
        Assert.Equal("Could not find spawn position.", g.chat().Last());
        Assert.Empty(g.errors);
    }

    [Fact]
    public void TheHostSwitchesCreativeOnAndOffForItsGuestsAndKicksThem()
    {
        var (host, guest) = PeerGame.pair();
        try
        {
            guest.press((int)KeyCode.F1);
            Assert.False(guest.creative);
            PeerGame.both(host, guest, (Func<bool>)(() => guest.popup("Creative disabled by host.")));

            host.press((int)KeyCode.F1);
            host.say("/enablecreative");
            PeerGame.both(host, guest, (Func<bool>)(() => host.popup("Enabled creative for other players.") && guest.popup("Creative enabled.")));
            guest.press((int)KeyCode.F1);
            Assert.True(guest.creative);
            int welders = guest.welders;
            guest.say("/giveitem welder 1");
            Assert.Equal(welders + 1, guest.welders);

            host.say("/disablecreative");
            PeerGame.both(host, guest, (Func<bool>)(() => guest.popup("Creative disabled.")));
            Assert.False(guest.creative);

            host.say("/kick Guesty");
            Assert.Contains("Kicked Guesty", (List<string>)host.chat);
            PeerGame.both(host, guest, (Func<bool>)(() => guest.stage == 0));
            Assert.Equal("", host.errors + guest.errors);
        }
        finally { host.Dispose(); guest.Dispose(); }
    }
}

// A second game process (J11, J13): one game in its own load context, as stubs/Player starts it with its own data folder,
// player and statics, on the Photon hub the test set up; hosts a multiplayer new game or joins one from the server list.
public class PeerGame : IDisposable
{
    class Context : AssemblyLoadContext
    {
        static readonly string[] own = { "Assembly-CSharp", "UnityEngine", "Photon", "Steamworks", "Player", "Game.Tests" };
        public Context(string name) : base(name) { }
        protected override Assembly Load(AssemblyName name) =>
            Array.IndexOf(own, name.Name) >= 0 ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
    }
    // the host and a guest on fresh hub ports, the host's game running
    public static (dynamic host, dynamic guest) pair()
    {
        foreach (string port in new[] { "PHOTON_PORT", "STEAM_PORT" })
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Environment.SetEnvironmentVariable(port, ((IPEndPoint)l.LocalEndpoint).Port.ToString());
            l.Stop();
        }
        dynamic host = start("host", 11, "Hosty"), guest = start("guest", 22, "Guesty");
        both(host, guest, (Func<bool>)(() => host.online && guest.online));
        host.hostgame();
        both(host, guest, (Func<bool>)(() => host.stage == 5));
        both(host, guest, (Func<bool>)(() => guest.listed("Hosty")));
        guest.join("Hosty");
        both(host, guest, (Func<bool>)(() => guest.stage == 5));
        return (host, guest);
    }
    static dynamic start(string context, int playerid, string name) =>
        Activator.CreateInstance(new Context(context).LoadFromAssemblyName(new AssemblyName("Game.Tests")).GetType("PeerGame"), playerid, name);
    // both games step until the condition holds (20 s at most)
    public static void both(dynamic a, dynamic b, Func<bool> done)
    {
        var end = DateTime.UtcNow.AddSeconds(20);
        while (!done())
        {
            Assert.True(DateTime.UtcNow < end, "timed out; host:\n" + (string)a.log + "\nguest:\n" + (string)b.log);
            a.step();
            b.step();
            Thread.Sleep(1);
        }
    }

    readonly TestGame g;
    readonly List<string> logs = new List<string>();

    public PeerGame(int playerid, string name)
    {
        string photon = Environment.GetEnvironmentVariable("PHOTON_PORT"), steam = Environment.GetEnvironmentVariable("STEAM_PORT");
        g = new TestGame(start: false);
        Environment.SetEnvironmentVariable("PHOTON_PORT", photon);
        Environment.SetEnvironmentVariable("STEAM_PORT", steam);
        Directory.CreateDirectory(Path.Combine(g.data, "Data"));
        File.WriteAllText(Path.Combine(g.data, "Data", "PlayerSettings.json"), JsonUtility.ToJson(new PlayerInfo { playerid = playerid, name = name }));
        Application.logMessageReceived += (text, stack, type) => logs.Add(type + ": " + text);
        g.root = UnityPlayer.BuildScene();
        g.step(20);
    }

    public void step() => g.step();
    public string log => string.Join("\n", logs);
    public string errors => string.Join("\n", g.errors);
    public int stage => g.netctrl.gamestage;
    public bool online => g.refs.menu.integrationphoton.color == Color.green;
    public void hostgame()
    {
        g.canvctrl.togglecanvas(1);
        g.canvctrl.setgametype("survival");
        g.canvctrl.setseed("42");
        g.canvctrl.setsavename("crew");
        g.canvctrl.setmultisingle(2);
        g.canvctrl.setnetprovider(NetProvider.PHOTON, true);
        g.canvctrl.startgame();
    }
    Transform serverrows => g.refs.menu.servertemplate.transform.parent;
    public bool listed(string hostname)
    {
        g.refs.menu.serverlist.SetActive(true);
        for (int i = 1; i < serverrows.childCount; i++) if (serverrows.GetChild(i).GetChild(0).GetComponent<Text>().text.Contains(hostname)) return true;
        return false;
    }
    public void join(string hostname)
    {
        for (int i = 1; i < serverrows.childCount; i++)
            if (serverrows.GetChild(i).GetChild(0).GetComponent<Text>().text.Contains(hostname)) serverrows.GetChild(i).GetChild(1).GetComponent<Button>().onClick.Invoke();
    }

    // the player's keys (a KeyCode's number) and chat
    public void press(int key) => g.press((KeyCode)key);
    public void say(string text) => g.say(text);
    public bool popup(string text) => g.popups().Contains(text);
    public List<string> chat => g.chat();
    public bool creative => g.plctrl.showdebug;
    public int welders { get { int n = 0, type = g.datactrl.itemdata["welder"].index; foreach (Item[] set in g.plctrl.inv) if (set != null) foreach (Item i in set) if (i.type == type) n += i.size; return n; } }
    // the player's stats rounded as Msg_28 carries them: food, health, water, toilet, morale, sleep, suit oxygen
    public string stats
    {
        get
        {
            PLAYER_Control p = g.plctrl;
            return string.Join(",", new[] { p.playerfood, p.playerhealth, p.playerwater, p.playertoilet, p.playermorale, p.playersleep, p.playersuitoxygen }.Select(v => Mathf.RoundToInt(v)));
        }
    }
    // the host's record of a player's stats, in the same order
    public string record(string name)
    {
        Player pl = g.game.players1.Find(x => x.details.name == name);
        Player_Stats s = pl.stats;
        return string.Join(",", new[] { s.food, s.health, s.water, s.toilet, s.morale, s.sleep, s.oxygen }.Select(v => Mathf.RoundToInt(v)));
    }
    public void Dispose() => g.Dispose();
}
