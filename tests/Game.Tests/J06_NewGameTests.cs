using System.IO;
using System.Linq;
using Xunit;

// J6: a new single-player game from the new-game menu's setters and its start button.
public class J06_NewGameTests
{
    static string backpack(TestGame g) => string.Join(" ", g.plctrl.inv[2].Skip(1).Where(i => i.type > 0).Select(i => g.datactrl.itemiddata[i.type].identifier + "x" + i.size));

    [Fact]
    public void NewGameBuildsTheSectorThePlayerShipAndTheStartingItemsThenRuns()
    {
        using var g = new TestGame();
        g.canvctrl.setsectorsize(2);
        g.canvctrl.setplanetsize(1);
        g.canvctrl.setwavecount(3);
        g.newgame("survival", "42", "alpha");

        Assert.Empty(g.errors);
        Assert.Equal(5, g.netctrl.gamestage);
        Assert.False(g.netctrl.ismultiplayer);
        Universe u = g.game.univ;
        Assert.Equal(("alpha", "survival", "42", 150000, 4000, 3), (u.savename, u.gametype, u.seed, u.sectorsize, u.planetsize, u.wavedifficulty));

        // the galaxy map, and the first sector on its rim, stored and loaded
        Assert.True(g.game.galaxymap.sectors.Length > 100);
        Assert.True(g.game.galaxymap.sectors[u.currentsector].dist > 0.85f);
        Stored_Sector sector = Assert.Single(u.sectors);
        Assert.Equal(u.currentsector, sector.sectorid);
        Assert.True(sector.loaded && !sector.spawnplayership);

        // the survival game type: 1-2 planets, 2-3 asteroids at the start, a station marker, the player ship of faction 1
        Data_Gametype gt = g.datactrl.gametypedata["survival"];
        Assert.InRange(g.game.planets.Count, gt.planetcountmin, gt.planetcountmax);
        Assert.InRange(g.game.asteroids.Count, gt.spawnasteroidsatstartmin, gt.spawnasteroidsatstartmax);
        Assert.StartsWith("Cyblu Station", Assert.Single(g.game.markers.Values).name);
        SHIP_Control ship = Assert.Single(g.game.ships.Values);
        Assert.Equal(("playership", 1), (ship.shipclass, ship.shipfaction));

        // the starting items in the backpack, in order (4 more iron ore from the starting mission m_start)
        Assert.Equal("pdax1 welderx1 screwdriverx1 pistolx1 bullet33mmx30 foodrationx3 waterbottlex3 ironorex14 suitmk1x1 potatoseedx2 b_cargoboxx2 oxygencanisterx2", backpack(g));
        Assert.Equal("m_start", Assert.Single(g.game.missions.Values).identifier);

        // the world runs: play time, the wave timer
        long playtime = u.playtime;
        g.step(60);
        Assert.Empty(g.errors);
        Assert.True(u.playtime > playtime);
        Assert.True(sector.dronespawntime > 0);
    }

    // the galaxy map, the starting sector and what it holds, as numbers
    static string galaxy(string seed)
    {
        using var g = new TestGame();
        g.newgame(seed: seed);
        Assert.Empty(g.errors);
        return string.Join(";", g.game.galaxymap.sectors.Select(s => s.px + "," + s.py + "," + s.printindex)) + "|" + g.game.univ.currentsector + "|"
            + string.Join(";", g.game.planets.Values.Select(p => p.transf.position + "," + p.planetdiameter)) + "|"
            + string.Join(";", g.game.asteroids.Values.Select(a => a.transf.position));
    }

    [Fact]
    public void TheSameSeedGivesTheSameGalaxyAnotherSeedAnother()
    {
        string first = galaxy("42");
        Assert.Equal(first, galaxy("42"));
        string other = galaxy("77");
        Assert.NotEqual(first.Split('|')[0], other.Split('|')[0]);
    }

    [Theory]
    [InlineData("nosuchtype", "fine", "Select a game type.")]
    [InlineData("survival", "bad/name", "Invalid save name.")]
    [InlineData("survival", "taken", "A save with that name already exists.")]
    public void StartIsRefusedForABadSetup(string gametype, string savename, string reason)
    {
        using var g = new TestGame();
        Directory.CreateDirectory(Path.Combine(g.data, "Saves"));
        File.WriteAllText(Path.Combine(g.data, "Saves", "taken.asv"), "{}");
        g.newgame(gametype, "42", savename);

        Assert.Equal(reason, g.refs.menu.notification.text);
        Assert.Equal(0, g.netctrl.gamestage);
        Assert.Null(g.game.univ);
        Assert.True(g.refs.menu.canvmenu.activeSelf);
        Assert.Empty(g.errors);
    }
}
