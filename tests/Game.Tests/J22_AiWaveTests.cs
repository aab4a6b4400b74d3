using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class J22_AiWaveTests
{
    static List<int> waveships(TestGame g) => Flight.field<List<int>>(g.game, "waveships");
    // the last ship of a wave shot to pieces: its subsystems destroyed
    static void disable(SHIP_Control s)
    {
        foreach (int b in s.subsystblocks.ToList()) s.takeblockdamage(b, 1000);
    }

    [Fact]
    public void HostileDroneTargetsMovesAndFires()
    {
        using var g = new TestGame();
        g.newgame();
        g.refs.ui.startupoverlay.GetComponent<EventTrigger>().OnPointerClick(null);
        SHIP_Control ship = g.game.ships.Values.First(s => s.shipclass == "playership");
        g.plctrl.creative_debug1();
        g.plctrl.onChatEntered("/spawnship aidrone 3");
        SHIP_Control drone = g.game.ships.Values.First(s => s.shipclass == "aidrone");
        Vector3 start = drone.transf.position;

        //powered up, it locks on the player's ship in sensor range, closes in and fires
        Assert.True(g.stepuntil(() => drone.targetid == ship.shipid, 100));
        Assert.True(drone.targethostile);
        g.step();
        Assert.True(drone.spdthr > 0 && !drone.rb.isKinematic);
        Assert.True(g.stepuntil(() => g.game.projectiles.Count > 0, 200));
        Assert.True(g.stepuntil(() => ship.breaches.Count > 0 || ship.cubes.Any(c => c.inuse && c.hp < g.datactrl.blockiddata[c.type].maxhp), 300));
        Assert.True(g.stepuntil(() => (drone.transf.position - start).magnitude > 5f, 300));
        Assert.True(drone.gridid[8].stored - drone.gridid[8].tempconsume < 500);//its ammo

        //disabled, it stops and lets go of the target
        disable(drone);
        Assert.True(drone.isdisabled);
        g.step(60);
        Assert.Equal(0, Flight.field<int>(drone, "ai_state"));
        Assert.Equal(-1, drone.targetid);
        Assert.Equal(Vector3.zero, drone.rb.linearVelocity);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void WavesComeByIntervalSpawnwaveAndRushwave()
    {
        using var g = new TestGame();
        g.newgame();
        g.refs.ui.startupoverlay.GetComponent<EventTrigger>().OnPointerClick(null);
        Stored_Sector sector = g.game.univ.currentsectorref;
        Assert.Equal(10, sector.wavescore);

        //not a creative player: no wave on command
        g.plctrl.onChatEntered("/spawnwave");
        Assert.Contains("Enable creative first!", Flight.popups(g));
        Assert.Empty(waveships(g));

        //the interval (30 min by default): warned 10 s ahead, then a wave (difficulty 2: score 10, one drone)
        sector.dronespawntime = 30 * 60 - 12;
        Assert.True(g.stepuntil(() => Flight.titles(g).Any(t => t.Contains("10 seconds.")), 150));
        Assert.True(g.stepuntil(() => waveships(g).Count > 0, 600));
        Assert.Equal(1, sector.wavesspawned);
        Assert.Equal(0, sector.dronespawntime);
        Assert.Equal("aidrone", g.game.ships[waveships(g)[0]].shipclass);
        Assert.Contains("<color=red>Enemy task force (1 ship) entered the system.</color>", Flight.titles(g));

        //on command: the wave score times the multiplier in drones
        g.plctrl.creative_debug1();
        g.plctrl.onChatEntered("/spawnwave 3");
        Assert.Equal(3, waveships(g).Count);
        Assert.Equal(1, sector.wavesspawned);

        //rushed: the next wave comes at the next second
        g.plctrl.onChatEntered("/rushwave");
        Assert.True(g.stepuntil(() => sector.wavesspawned == 2, 60));
        Assert.Single(waveships(g));
        Assert.Equal(5, g.game.ships.Values.Count(s => s.shipclass == "aidrone"));

        //waves off: rushing does nothing
        g.canvctrl.setwaveinterval(0);
        g.plctrl.onChatEntered("/rushwave");
        g.step(60);
        Assert.Equal(2, sector.wavesspawned);
        Assert.Equal(0, sector.dronespawntime);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void ClearedWavesAreCountedAndTheCentreEndsTheGame()
    {
        using var g = new TestGame();
        var (ship, ck) = Flight.drive(g);
        Stored_Sector sector = g.game.univ.currentsectorref;
        g.plctrl.creative_debug1();

        //a wave of two: cleared when its last ship is disabled
        g.plctrl.onChatEntered("/spawnwave 2");
        List<int> wave = waveships(g).ToList();
        Assert.Equal(2, wave.Count);
        disable(g.game.ships[wave[0]]);
        Assert.Equal(0, sector.wavescleared);
        disable(g.game.ships[wave[1]]);
        Assert.Equal(1, sector.wavescleared);
        Assert.Contains("<color=blue>Wave cleared!</color>", Flight.titles(g));
        Assert.Empty(waveships(g));

        //the centre sector: six waves cleared end the game
        SectorPosition centre = g.game.galaxymap.sectors.First(s => s.iscenter);
        g.plctrl.onChatEntered("/mfmjump " + centre.printindex);
        g.step(10);
        Assert.Equal(centre.index, g.game.univ.currentsector);
        sector = g.game.univ.currentsectorref;
        int alien = g.datactrl.itemdata["alien"].index;
        for (int w = 0; w < 6; w++)
        {
            Assert.False(sector.cleared);
            g.plctrl.onChatEntered("/spawnwave");
            foreach (int id in waveships(g).ToList()) disable(g.game.ships[id]);
            Assert.Equal(w + 1, sector.wavescleared);
        }
        Assert.True(sector.cleared);
        List<string> titles = Flight.titles(g);
        Assert.Contains("<color=blue>Sector clear!</color>", titles);
        Assert.Contains("<color=blue>You finished Adrorium! </color>", titles);
        Assert.Equal(1, g.plctrl.inv.Where(set => set != null).SelectMany(set => set).Where(i => i.type == alien).Sum(i => i.size));

        //a cleared sector sends no more waves
        g.plctrl.onChatEntered("/rushwave");
        g.step(60);
        Assert.Empty(waveships(g));
        Assert.Empty(g.errors);
    }
}
