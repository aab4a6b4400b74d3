using System.Linq;
using UnityEngine;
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
}
