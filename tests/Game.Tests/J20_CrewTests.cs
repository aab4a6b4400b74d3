using System.Linq;
using UnityEngine;
using Xunit;

// J20: blocks the crew uses: teleporter, suit dock, med station, hydroponics, crafting area.
public class J20_CrewTests
{
    [Fact]
    public void TeleporterListsShipsInRangeAndSendsThePlayerOverAndBack()
    {
        using var g = new TestGame();
        var t = new J20(g);
        var w = t.connect();
        int tele = t.spawn(93, -1, 0, -1);
        int wreck = g.game.spawnship("wreckage1", 0, false, false, "Wreck", new Vec3(t.ship.transf.position + new Vector3(60, 0, 0)), new Vec3(), g.game.univ.center3, false);
        g.step(55); // it looks around once a second
        Assert.Equal("Wreck", t.child(tele, "T1").GetComponent<TextMesh>().text);
        Assert.True(t.child(tele, "BUTTON-1").activeSelf);
        Assert.False(t.child(tele, "BUTTON-2").activeSelf);
        Transform pl = g.plctrl.transf;

        // not while the ship moves
        t.ship.rb.linearVelocity = new Vector3(1, 0, 0);
        t.click(tele, 1);
        t.ship.rb.linearVelocity = Vector3.zero;
        Assert.Contains("Can't teleport from moving ship.", t.popups());
        Assert.True((pl.position - g.game.ships[wreck].transf.position).magnitude > 30);//not sent

        // over to the wreck (it has no teleporter: its design's spawn point); at the teleporter again, its return button
        // sets the player on its pad
        t.click(tele, 1);
        Assert.True((pl.position - g.game.ships[wreck].transf.position).magnitude < 5);
        Assert.Contains("Woooshhh....", t.popups());
        t.click(tele, 30);
        Assert.True((pl.position - t.go(tele).transform.TransformPoint(0.35f, 0, 0.58f)).magnitude < 0.2f);//the body moves on in the frames after
        Assert.Equal(2, w.of<Msg_49_SyncCompState>().Count(m => m.blockid == tele));

        // teleporters switched off: the list empties
        int energy = t.ship.blocksbytype[15].Keys.Single();
        t.click(energy, 0);
        t.click(energy, 753);
        g.step(55);
        Assert.False(t.child(tele, "BUTTON-1").activeSelf);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void SuitDockTakesTheSuitRechargesItFromTheShipAndHandsItBack()
    {
        using var g = new TestGame();
        var t = new J20(g);
        var w = t.connect();
        int dock = t.ship.blocksbytype[22].Keys.Single();
        int me = g.datactrl.playerinfo.playerid;
        Assert.Equal(0, t.state(dock));
        Assert.False(g.plctrl.suiton);
        Assert.Equal(1, g.plctrl.getitemcount("suitmk1"));

        // the player hangs the suit from the backpack in the first place
        t.use(dock, "SUBCOMP-190");
        Assert.Equal(1, t.state(dock));
        Assert.True(t.child(dock, "SUIT1").activeSelf);
        Assert.Equal(0, g.plctrl.getitemcount("suitmk1"));
        var built = w.of<Msg_44_Compcmd>().Single();
        Assert.Equal((CMD.BUILDSUIT, 0), (built.cmd, built.data1 % 10));

        // every 3 s it tops the suit up from the ship's oxygen
        int o2 = t.ship.storegrow1[dock][0].time;
        g.step(155);
        Assert.Equal(o2 + 54, t.ship.storegrow1[dock][0].time);
        var upd = w.of<Msg_44_Compcmd>().Last();
        Assert.Equal((CMD.UPDVAL, o2 + 54, 0), (upd.cmd, upd.data1, upd.data2));

        // the player puts it on
        t.use(dock, "SUBCOMP-200");
        Assert.True(g.plctrl.suiton);
        Assert.Equal(o2 + 54, g.plctrl.playersuitoxygen);
        Assert.Equal(0, t.state(dock));
        Assert.False(t.child(dock, "SUIT1").activeSelf);

        // and hangs the worn suit in the second place; suit docks switched off: no more oxygen
        t.use(dock, "SUBCOMP-191");
        Assert.False(g.plctrl.suiton);
        Assert.Equal(2, t.state(dock));
        int elec = t.ship.blocksbytype[16].Keys.Single();
        t.click(elec, 0);
        t.click(elec, 543);
        int kept = t.ship.storegrow1[dock][1].time;
        g.step(155);
        Assert.Equal(kept, t.ship.storegrow1[dock][1].time);

        // a take for a place the dock doesn't have changes nothing
        t.receive(new Msg_44_Compcmd { shipid = 0, compid = dock, cmd = CMD.TAKESUIT, data1 = 5, data2 = me }, true);
        Assert.Equal(2, t.state(dock));
        Assert.False(g.plctrl.suiton);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void MedStationHealsThePlayerStandingInItUpToItsLimit()
    {
        using var g = new TestGame();
        var t = new J20(g);
        int heal = t.spawn(29, 0, 0, -1);
        Assert.False(t.child(heal, "SCREEN").activeSelf); // med stations (757) are off

        // the player steps back from the deck's middle into it, the head at its spot: nothing while off
        g.plctrl.playerhealth = 76;
        g.closeoverlay();
        g.hold(KeyCode.S, 24);
        g.step(30);
        Assert.Equal(76, g.plctrl.playerhealth);

        // switched on at the electronics console, the player back on that spot: 1.5 every half second, up to 80
        Transform pl = g.plctrl.transf;
        (Vector3 spot, Quaternion facing) = (pl.position, pl.rotation);
        int elec = t.ship.blocksbytype[16].Keys.Single();
        t.click(elec, 0);
        t.click(elec, 757);
        Assert.True(t.child(heal, "SCREEN").activeSelf);
        (pl.position, pl.rotation) = (spot, facing);
        g.step(30);
        Assert.InRange(g.plctrl.playerhealth, 77, 79.9f);
        g.step(60);
        Assert.Equal(80, g.plctrl.playerhealth);

        // not through the suit
        g.plctrl.playerhealth = 70;
        g.plctrl.setsuit(true, false);
        g.step(30);
        Assert.Equal(70, g.plctrl.playerhealth);
        Assert.Contains("Can't heal through suit.", t.popups());

        // stepped out, the suit taken off
        g.hold(KeyCode.W, 70);
        g.plctrl.setsuit(false, false);
        g.step(60);
        Assert.Equal(70, g.plctrl.playerhealth);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void HydroponicsGrowsAPlantedSeedToHarvest()
    {
        using var g = new TestGame();
        var t = new J20(g);
        var w = t.connect();
        int hydro = t.ship.blocksbytype[18].Keys.Single();
        int seed = g.datactrl.itemdata["potatoseed"].index;
        var plctrl = g.plctrl;

        // the player moves a seed from the backpack to the belt, holds it and plants it in the first plot
        // (a water bottle goes with it)
        Item stack = plctrl.inv[2].First(i => i.type == seed);
        stack.size--;
        plctrl.inv[1][1] = new Item { type = seed, size = 1 };
        plctrl.beltselect = 1;
        plctrl.countitems();
        int seeds = plctrl.getitemcount("potatoseed"), water = plctrl.getitemcount("waterbottle");
        t.use(hydro, "SUBCOMP-120-18");
        Assert.Equal("SUBCOMP-130-18", t.go(hydro).transform.GetChild(1).name); // growing
        Assert.Equal((seeds - 1, water - 1, 1), (plctrl.getitemcount("potatoseed"), plctrl.getitemcount("waterbottle"), plctrl.getitemcount("emptybottle")));
        var planted = w.of<Msg_44_Compcmd>().Single();
        Assert.Equal((CMD.PLANT, 0, seed), (planted.cmd, planted.data1, planted.data2));

        // a second a second, 60 for a potato: 59 s later it is ripe at the next tick
        Assert.Equal(59, t.ship.storegrow1[hydro][0].time);
        t.ship.storegrow1[hydro][0].time = 1;
        g.step(55);
        Assert.Equal("SUBCOMP-140-18", t.go(hydro).transform.GetChild(1).name);

        // harvest: three potatoes, the plot is empty again
        t.use(hydro, "SUBCOMP-140-18");
        Assert.Equal(3, plctrl.getitemcount("potato"));
        Assert.Equal("SUBCOMP-120-18", t.go(hydro).transform.GetChild(1).name);
        Assert.Equal(CMD.HARVEST, w.of<Msg_44_Compcmd>().Last().cmd);

        // a late second harvest of the same plot (another player's) gives nothing
        t.receive(new Msg_44_Compcmd { shipid = 0, compid = hydro, cmd = CMD.HARVEST, data1 = 0, data2 = g.datactrl.playerinfo.playerid }, true);
        Assert.Contains("Plant has already been harvested.", t.popups());
        Assert.Equal(3, plctrl.getitemcount("potato"));
        Assert.Empty(g.errors);
    }

    [Fact]
    public void CraftingAreaTellsThePlayerInItWhichCraftersAreAround()
    {
        using var g = new TestGame();
        var t = new J20(g);
        int area = t.ship.blocksbytype[28].Keys.Single(), bench = t.ship.blocksbytype[36].Keys.Single();
        Transform a = t.go(area).transform;
        Assert.Equal(new[] { "workbench" }, ((COMP_CraftingArea)t.comp(area)).availablecrafters);

        // the player walks in: twice a second the game asks the area
        g.refs.pl.head.position = a.TransformPoint(1, 1, -1);
        g.step(30);
        Assert.Equal(0, g.plctrl.dockedidship);
        Assert.Equal(new[] { "workbench" }, g.plctrl.craftersinrange);

        // a research dock built in the area joins, the workbench taken down leaves
        t.spawn(37, 1, 2, 1);
        t.ship.destroycube(bench, false, false, false, false, true, false);
        g.step(30);
        Assert.Equal(new[] { "researchdock" }, g.plctrl.craftersinrange);

        // outside the area (still in the ship): none
        g.refs.pl.head.position = a.TransformPoint(0, 1, -4);
        g.step(30);
        Assert.Equal(0, g.plctrl.dockedidship);
        Assert.Empty(g.plctrl.craftersinrange);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void ShowerRunsWhenThePlayerStepsInAndTheOthersSeeIt()
    {
        using var g = new TestGame();
        var t = new J20(g);
        var w = t.connect();
        int shower = t.spawn(25, -2, 0, 0);

        // the player walks (left, from the deck's middle) into it: it runs, and the others are told
        g.closeoverlay();
        g.hold(KeyCode.A, 110);
        Assert.Equal(new[] { 1 }, w.of<Msg_49_SyncCompState>().Where(m => m.blockid == shower).Select(m => m.state));
        Assert.Empty(g.errors);
    }
}
