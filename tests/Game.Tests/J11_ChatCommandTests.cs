using System;
using System.Collections.Generic;
using System.Linq;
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
        using var p = new GamePair("ChatPeerGame");
        dynamic host = p.host, guest = p.guest;
        p.crew();

        guest.press((int)KeyCode.F1);
        Assert.False(guest.creative);
        p.until(() => guest.popup("Creative disabled by host."), "the host's refusal");

        host.press((int)KeyCode.F1);
        host.say("/enablecreative");
        p.until(() => host.popup("Enabled creative for other players.") && guest.popup("Creative enabled."), "creative on for the guest");
        guest.press((int)KeyCode.F1);
        Assert.True(guest.creative);
        int welders = guest.welders;
        guest.say("/giveitem welder 1");
        Assert.Equal(welders + 1, guest.welders);

        host.say("/disablecreative");
        p.until(() => guest.popup("Creative disabled."), "creative off for the guest");
        Assert.False(guest.creative);

        host.say("/kick Guesty");
        Assert.Contains("Kicked Guesty", (List<string>)host.chat);
        p.until(() => guest.stage == 0, "the kick");
        Assert.Equal("", host.errors + guest.errors);
    }
}

// A game of a GamePair (J11, J13): its player's keys, chat, creative mode and stats.
public class ChatPeerGame : PeerGame
{
    public ChatPeerGame(int playerid, string name) : base(playerid, name) { }

    // the player's keys (a KeyCode's number) and chat
    public void press(int key) => g.press((KeyCode)key);
    public void say(string text) => g.say(text);
    public bool popup(string text) => g.popups().Contains(text);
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
}
