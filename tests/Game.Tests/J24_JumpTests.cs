using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// MFM jump (J24): the cockpit's jump button runs tryjump's checks, then mfmjump saves the sector and loads the next.
public class J24_JumpTests
{
    // MFM drive powered (359, 364) at the cockpit of the starting ship
    static (SHIP_Control, IComp) powered(TestGame g, bool host = false)
    {
        var (ship, ck) = Flight.drive(g, host);
        Flight.press(g, ck, 359);
        Flight.press(g, ck, 364);
        g.step(2);
        return (ship, ck);
    }
    // the ship turned to look at the neighbour sector on side i; that sector
    static SectorPosition align(TestGame g, SHIP_Control ship, int i)
    {
        var sectors = g.game.galaxymap.sectors;
        SectorPosition next = sectors[sectors[g.game.univ.currentsector].neighbors[i]];
        Vector3 dir = new Vector3(i == 3 ? -10000 : i == 1 ? 10000 : 0, next.pz * 6000 - 3000 - 100, i == 2 ? -10000 : i == 0 ? 10000 : 0);
        Flight.place(ship, ship.transf.position, Quaternion.LookRotation(dir));
        ship.rb.angularVelocity = Vector3.zero;
        return next;
    }
    static int side(TestGame g) => Array.FindIndex(g.game.galaxymap.sectors[g.game.univ.currentsector].neighbors, n => n != -1);

    [Fact]
    public void JumpButtonTakesTheShipToTheSectorAheadAndBack()
    {
        using var g = new TestGame();
        var (ship, ck) = powered(g, true);
        int home = g.game.univ.currentsector, i = side(g);
        g.game.univ.currentsectorref.wavescleared = 1;//a wave beaten here
        SectorPosition next = align(g, ship, i);
        long plasma = ship.gridid[2].stored;
        int systems = g.datactrl.playerscores.Ssystems;

        Flight.press(g, ck, 366);
        g.step(5);
        Assert.Equal(next.index, g.game.univ.currentsector);
        Assert.Equal(new[] { home, next.index }, g.game.univ.sectors.Select(s => s.sectorid).OrderBy(x => x == home ? 0 : 1));
        Assert.Same(ship, g.game.ships[ship.shipid]);//the jumping ship comes along
        Assert.Equal(ship.shipid, g.plctrl.dockedidship);
        Assert.Equal(systems + 1, g.datactrl.playerscores.Ssystems);
        Assert.Equal(plasma - 5000000, ship.gridid[2].stored - ship.gridid[2].tempconsume);
        Msg_29_UnivDownload sent = Assert.Single(g.client.of<Msg_29_UnivDownload>());//the clients come along
        Assert.Equal((next.index, ship.shipid), (sent.univ2.currentsector, sent.shipid));

        //back home: the stored sector is loaded, not generated again
        g.step(5);
        ship.gridid[2].stored = ship.gridid[2].tempconsume + 6000000;
        g.game.univ.currentsectorref.wavescleared = 1;
        align(g, ship, Array.IndexOf(next.neighbors, home));
        Flight.press(g, ck, 366);
        g.step(5);
        Assert.Equal(home, g.game.univ.currentsector);
        Assert.Equal(2, g.game.univ.sectors.Length);
        Assert.Equal(systems + 2, g.datactrl.playerscores.Ssystems);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void TryjumpRefusesWithoutAlignmentWaveOrPlasma()
    {
        using var g = new TestGame();
        var (ship, ck) = powered(g);
        int home = g.game.univ.currentsector;

        //looking nowhere in particular
        Flight.place(ship, ship.transf.position, Quaternion.LookRotation(Vector3.down));
        Flight.press(g, ck, 366);
        Assert.True(g.popup("No sector ahead. Allign your ship!"));

        //aligned, but no wave beaten in a sector with waves
        align(g, ship, side(g));
        Flight.press(g, ck, 366);
        Assert.True(g.popup("Just passing by? Nope, defeat at least one wave."));

        //wave beaten, plasma short
        g.game.univ.currentsectorref.wavescleared = 1;
        ship.gridid[2].stored = 4000000;
        Flight.press(g, ck, 366);
        Assert.True(g.popup("Insufficient avialable plasma(4000/5000KW)"));

        //a scenario without jumps
        ship.gridid[2].stored = 6000000;
        g.datactrl.gametypedata[g.game.univ.gametype].preventmfmjumps = true;
        Flight.press(g, ck, 366);
        Assert.True(g.popup("MFM Jumps disabled in this scenario."));

        Assert.Equal(home, g.game.univ.currentsector);
        Assert.Single(g.game.univ.sectors);
        Assert.Equal(6000000, ship.gridid[2].stored - ship.gridid[2].tempconsume);
    }

    [Fact]
    public void GalaxyMapShowsTheSectorsAndCtrlClickJumpsInCreative()
    {
        using var g = new TestGame();
        var (ship, ck) = Flight.drive(g);
        var sectors = g.game.galaxymap.sectors;
        int home = g.game.univ.currentsector;
        Transform map = g.refs.pda.map_galaxy_sector.transform.parent;
        Assert.Equal(sectors.Length + 2, map.childCount);//template, marker, a button per sector
        Assert.Equal(Color.cyan, map.GetChild(2 + home).GetComponent<Image>().color);
        Assert.Equal(sectors[home].printindex.ToString(), map.GetChild(2 + home).GetChild(0).GetComponent<Text>().text);
        Assert.True(g.refs.pda.map_sector_area.transform.parent.childCount > 2);//the sector map's star, planets, stations

        int target = sectors[home].neighbors[side(g)];
        Button b = map.GetChild(2 + target).GetComponent<Button>();
        //a plain click tells of the sector
        b.onClick.Invoke();
        Assert.True(g.popup("Dificulty:"));
        //ctrl-click outside creative: the jump command is refused
        Input.SetKey(KeyCode.LeftControl, true);
        b.onClick.Invoke();
        Assert.True(g.popup("Enable creative first!"));
        Assert.Equal(home, g.game.univ.currentsector);
        //creative on: ctrl-click jumps there
        g.plctrl.creative_debug1();
        b.onClick.Invoke();
        Input.SetKey(KeyCode.LeftControl, false);
        g.step(5);
        Assert.Equal(target, g.game.univ.currentsector);
        map = g.refs.pda.map_galaxy_sector.transform.parent;
        Assert.Equal(sectors.Length + 2, map.childCount);//drawn anew
        Assert.Equal(Color.cyan, map.GetChild(2 + target).GetComponent<Image>().color);
        Assert.Empty(g.errors);
    }
}
