using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// J20: blocks that run the ship: button panel, energy and electronics consoles, cockpits, turrets, displays
// (screen, tank, battery, reactor, holder, holiday), and what runs on auxiliary power (lamps, fan, automaton, boosters).
public class J20_ShipTests
{
    [Fact]
    public void ButtonPanelAndConsolesSwitchTheShipsSystemsWhilePowered()
    {
        using var g = new TestGame();
        var t = new J20(g);
        var w = t.connect();
        int panel = t.spawn(24, -1, 0, -1);
        int energy = t.ship.blocksbytype[15].Keys.Single(), elec = t.ship.blocksbytype[16].Keys.Single(), door = t.ship.blocksbytype[35].Keys.Single();

        // the button panel works without power of its own: doors off and on again
        t.click(panel, 549);
        Assert.Equal(0, t.ship.systemstats[5, 49]);
        Assert.Equal(0, t.state(door));
        t.click(panel, 549);
        Assert.Equal(1, t.ship.systemstats[5, 49]);
        Assert.Equal(new[] { 549, 549 }, w.of<Msg_17_Sendpress>().Select(m => m.buttonid));

        // a console that is off ignores its buttons
        Assert.Equal(0, t.state(energy));
        t.click(energy, 753);
        Assert.Equal(1, t.ship.systemstats[7, 53]);

        // powered up: the screen of a system that is on lights after a second, the list shows the consumers
        t.click(energy, 0);
        Assert.Equal(1, t.state(energy));
        Assert.True(g.stepuntil(() => t.child(energy, "SCREEN-753").activeSelf, 60));
        Assert.Contains("Lamp", t.child(energy, "LISTA").GetComponent<TextMesh>().text);
        t.click(energy, 753);
        Assert.Equal(0, t.ship.systemstats[7, 53]);
        Assert.False(t.child(energy, "SCREEN-753").activeSelf);
        Assert.Equal(new[] { 753, 0, 753 }, w.of<Msg_17_Sendpress>().Where(m => m.blockid == energy).Select(m => m.buttonid));

        // the electronics console: its button only after its power button
        t.click(elec, 549);
        Assert.Equal(1, t.ship.systemstats[5, 49]);
        t.click(elec, 0);
        t.click(elec, 549);
        Assert.Equal(0, t.ship.systemstats[5, 49]);
        Assert.Empty(g.errors);
    }

    // the new cockpit's state bits
    const int POWER = 1, DRIVE = 4, GAT = 1 << 21;

    [Fact]
    public void CockpitsPowerUpHandTheDriveOverAndShareTheirState()
    {
        using var g = new TestGame();
        var t = new J20(g);
        var w = t.connect();
        int c1 = t.ship.blocksbytype[14].Keys.Single();
        int c2 = t.spawn(14, -2, 0, -1), old = t.spawn(20, 0, 0, -1);

        t.click(c1, 2);
        Assert.Equal(0, t.state(c1));
        Assert.Contains("Power up the cockpit first.", t.popups());

        // first power up: cameras, modes and the drive; the others get the new state (Msg_49)
        t.click(c1, 0);
        Assert.Equal(POWER | DRIVE, t.state(c1) & (POWER | DRIVE));
        var m = w.of<Msg_49_SyncCompState>().Single();
        Assert.Equal((c1, t.state(c1), 1), (m.blockid, m.state, m.state2));

        // a second cockpit powers up without the drive, and takes it over when asked
        t.click(c2, 0);
        Assert.Equal(POWER, t.state(c2) & (POWER | DRIVE));
        t.click(c2, 2);
        Assert.Equal(DRIVE, t.state(c2) & DRIVE);
        Assert.Equal(0, t.state(c1) & DRIVE);
        Assert.Contains(w.of<Msg_17_Sendpress>(), x => x.blockid == c1 && x.buttonid == -15);

        // weapon groups toggle
        t.click(c2, 21);
        Assert.Equal(GAT, t.state(c2) & GAT);

        // the legacy cockpit: power, cameras and drive at once; a client's unknown button does nothing
        t.click(old, 26);
        Assert.Equal(0, t.state(old));
        t.click(old, 0);
        Assert.Equal(0b111111111, t.state(old));
        int state = t.state(old);
        t.receive(new Msg_17_Sendpress { shipid = 0, blockid = old, buttonid = 99 }, true);
        Assert.Equal(state, t.state(old));
        Assert.Contains("Button 99 NYI", t.warnings);
        Assert.Equal(state, w.of<Msg_49_SyncCompState>().Last(x => x.blockid == old).state);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void TurretsOpenWithTheirWeaponGroupAndFireAndAnAPTurretShootsPlayersNearby()
    {
        using var g = new TestGame();
        var t = new J20(g);
        var w = t.connect();
        int cockpit = t.ship.blocksbytype[14].Keys.Single(), turret = t.ship.blocksbytype[12].Keys.Single();
        // seated at the cockpit: its power and the gatlings group on its panel, then the drive (inventory key)
        t.use(cockpit, "SUBCOMP-100");
        Flight.press(g, t.comp(cockpit), 0);
        Flight.press(g, t.comp(cockpit), 21);
        g.press(KeyCode.Tab);

        // closed: the trigger (fire key) fires nothing
        g.press(KeyCode.Mouse0);
        g.step(5);
        Assert.Empty(w.of<Msg_26_Spawnproj>());

        // gatlings opened from the cockpit: the turret opens and fires a 33 mm bullet (the others see the shot, Msg_49)
        Flight.press(g, t.comp(cockpit), 250);
        Assert.Equal(1, t.ship.systemstats[2, 50]);
        Assert.True(g.game.hasanim(t.go(turret)));
        g.press(KeyCode.Mouse0);
        g.step(5);
        var shot = w.of<Msg_26_Spawnproj>().Single();
        Assert.Equal((g.datactrl.itemdata["bullet33mm"].index, 0), (shot.proj.type, shot.proj.passself));
        Assert.Contains(w.of<Msg_49_SyncCompState>(), x => x.blockid == turret);

        // an anti-personnel turret on a hostile ship shoots at the player within 15 m: the player, out of the drive and up from
        // the seat (the use key), flies over (creative flight), round to 20 m before it, then on to 5 m
        g.press(KeyCode.Tab);
        g.press((KeyCode)g.plctrl.bindings[0, 24]);
        Assert.Equal(1, g.plctrl.magboots);
        int other = g.game.spawnship("wreckage1", 0, false, false, "Wreck", new Vec3(t.ship.transf.position + new Vector3(60, 0, 0)), new Vec3(), g.game.univ.center3, false);
        SHIP_Control wreck = g.game.ships[other];
        wreck.spawncube(157, -1, 0, 3, 0, 0, 0, 0, true);
        wreck.updatebutton(756); // its intruder defence
        Transform ap = wreck.cubes[wreck.blocksbytype[157].Keys.Single()].cubetr;
        PLAYER_Control p = g.plctrl;
        Vector3 front = ap.position + ap.forward * 20;
        g.closeoverlay();
        g.press(KeyCode.F1);
        g.flyto(new Vector3(p.transf.position.x, front.y, front.z));
        g.flyto(front);
        g.step(100);
        Assert.Single(w.of<Msg_26_Spawnproj>());
        g.flyto(ap.position + ap.forward * 5);
        int shots = w.of<Msg_26_Spawnproj>().Count;
        g.step(100); // it looks three times a second, and lets one in three go
        var aimed = w.of<Msg_26_Spawnproj>().Skip(1).ToList();
        Assert.True(w.of<Msg_26_Spawnproj>().Count > shots);
        Assert.All(aimed, x => Assert.Equal((g.datactrl.itemdata["bullet33mmslow"].index, g.datactrl.playerinfo.playerid), (x.proj.type, x.proj.targetplayeridonly)));
        // those while the player keeps still go at its head
        Assert.All(aimed.Skip(shots - 1), x => Assert.True(Vector3.Angle(Quaternion.Euler(x.proj.rot.getVector3()) * Vector3.forward, g.refs.pl.head.position - x.proj.pos.getVector3()) < 1f));
        Assert.Empty(g.errors);
    }

    [Fact]
    public void DisplaysFollowTheShipsGridsAndSystems()
    {
        using var g = new TestGame();
        var t = new J20(g);
        int tank = t.ship.blocksbytype[11].Keys.Single(), battery = t.ship.blocksbytype[10].Keys.Single();
        int screen = t.spawn(17, 6, 0, 0), reactor = t.spawn(26, 7, 0, 0), holder = t.spawn(58, 0, 0, -1), holiday = t.spawn(27, 1, 0, -1);
        int energy = t.ship.blocksbytype[15].Keys.Single(), elec = t.ship.blocksbytype[16].Keys.Single();
        g.step(50);

        // tank and battery bars show how full their grid is
        Grid o2 = t.ship.gridid[4], aux = t.ship.gridid[0];
        Assert.InRange(t.child(tank, "INBSo2").transform.localScale.y, (float)o2.stored / o2.maxstore - 0.05f, (float)o2.stored / o2.maxstore + 0.05f);
        Assert.InRange(t.child(battery, "BAR").transform.localScale.y, (float)aux.stored / aux.maxstore - 0.05f, (float)aux.stored / aux.maxstore + 0.05f);

        // the screen: the ship's name and size; dark while screens (759, electronics console) are off
        Assert.Equal("Drifter", t.child(screen, "SHIPNAME").GetComponent<TextMesh>().text);
        Assert.StartsWith("7x9x2 decks", t.child(screen, "STATS").GetComponent<TextMesh>().text);
        t.click(elec, 0);
        t.click(elec, 759);
        Assert.False(t.child(screen, "SCREEN").activeSelf);
        t.click(elec, 759);
        Assert.True(t.child(screen, "SCREEN").activeSelf);

        // the reactor glows only while it runs (153)
        Assert.Equal(0, t.ship.systemstats[1, 53]);
        Assert.False(t.child(reactor, "GLOW").activeSelf);
        g.press(KeyCode.F1);
        g.say("/fillgrids");//its fuel store among them, at the next power tick
        Assert.True(g.stepuntil(() => t.ship.gridid[7].on, 100));
        long main = t.ship.gridid[1].gen;
        t.click(energy, 0);
        foreach (int button in new[] { 150, 151, 152, 153 }) t.click(energy, button);//on, heatsinks cooled and synced by the fuel, run
        Assert.Equal(1, t.ship.systemstats[1, 53]);
        Assert.True(t.child(reactor, "GLOW").activeSelf);
        Assert.True(g.stepuntil(() => t.ship.gridid[1].gen == main + 500, 100), "main " + main + " -> " + t.ship.gridid[1].gen);

        // the holder shows the tool the player puts in its first slot (from the belt), and no more once it's taken back
        var plctrl = g.plctrl;
        int welder = g.datactrl.itemdata["welder"].index;
        plctrl.inv[2].First(i => i.type == welder).type = 0;
        plctrl.inv[1][1] = new Item { type = welder, size = 1 };
        plctrl.beltselect = 1;
        t.use(holder, "SUBCOMP-101");
        Assert.Equal(welder, t.ship.storeinv[holder][1].type);
        Assert.Equal(0, plctrl.inv[1][1].type);
        Assert.Equal(1, t.child(holder, "SUBCOMP-101").transform.childCount);
        t.use(holder, "SUBCOMP-101");
        g.step();
        Assert.Equal(0, t.ship.storeinv[holder][1].type);
        Assert.Equal(welder, plctrl.inv[1][1].type);
        Assert.Equal(0, t.child(holder, "SUBCOMP-101").transform.childCount);

        // the holiday decoration shows one of its five looks; its button opens the game's store page
        Assert.Single(Enumerable.Range(0, 5), i => t.child(holiday, "H" + i).activeSelf);
        var logs = new List<string>();
        Application.logMessageReceived += (text, stack, type) => logs.Add(text);
        t.click(holiday, 0);
        Assert.Contains("OpenURL: https://store.steampowered.com/app/1285690/Adrorium", logs);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void LampsFansAndAutomatonsRunOnAuxiliaryPowerAndBoostersBurnTheWayTheyPush()
    {
        using var g = new TestGame();
        var t = new J20(g);
        int fan = t.spawn(31, 6, 0, 0), automaton = t.spawn(33, 7, 0, 0), flood = t.spawn(146, 8, 0, 0);
        int ahead = t.spawn(13, 9, 0, 0), back = t.spawn(13, 9, 0, 2, 180);
        int lamp = t.ship.blocksbytype[41].Keys.Single();
        Light[] lights = new[] { lamp, flood }.SelectMany(i => t.go(i).GetComponentsInChildren<Light>(true)).ToArray();
        Assert.Equal(2, lights.Length);
        Assert.All(lights, l => Assert.True(l.enabled));
        Assert.True(t.comp(fan).cmd(CMD.ISACTIVE, 0, 0, false));

        // the automaton steps through its animations once a second
        int step = t.state(automaton);
        g.step(50);
        Assert.Equal((step + 1) % 3, t.state(automaton));

        // boosters (with hydrogen): forward mode burns the one that looks back, reverse the other
        t.spawn(9, 10, 0, 0);
        t.ship.refill("add", 5, 5000);
        g.step(50);
        int cockpit = t.ship.blocksbytype[14].Keys.Single();
        t.use(cockpit, "SUBCOMP-100");//seated at the cockpit: its power and the boosters on its panel, then the drive
        Flight.press(g, t.comp(cockpit), 0);
        Flight.press(g, t.comp(cockpit), 310);
        g.press(KeyCode.Tab);
        Flight.hold(g, KeyCode.LeftShift, 1);//fired
        Assert.Equal((true, false), (flame(t, ahead), flame(t, back)));
        t.connect();//reverse mode from a client's panel, while the ship speeds on
        t.receive(new Msg_17_Sendpress { shipid = 0, blockid = cockpit, buttonid = 314, state = 2 }, true);
        Assert.Equal((false, true), (flame(t, ahead), flame(t, back)));
        Flight.hold(g, KeyCode.LeftShift, 1);
        Assert.Equal((false, false), (flame(t, ahead), flame(t, back)));

        // the generator gone and the batteries drained: dark, still, the automaton stops
        t.ship.destroycube(t.ship.blocksbytype[1].Keys.Single(), false, false, false, false, true, false);
        t.ship.refill("add", 0, -t.ship.gridid[0].stored);
        Assert.True(g.stepuntil(() => !t.ship.gridid[0].on, 60));
        g.step();
        Assert.All(lights, l => Assert.False(l.enabled));
        Assert.False(t.comp(fan).cmd(CMD.ISACTIVE, 0, 0, false));
        step = t.state(automaton);
        g.step(50);
        Assert.Equal(step, t.state(automaton));

        // power back
        t.ship.refill("add", 0, 3000);
        Assert.True(g.stepuntil(() => t.ship.gridid[0].on, 60));
        g.step();
        Assert.All(lights, l => Assert.True(l.enabled));
        Assert.True(t.comp(fan).cmd(CMD.ISACTIVE, 0, 0, false));
        Assert.Empty(g.errors);
    }

    static bool flame(J20 t, int booster)
    {
        Transform f = t.go(booster).GetComponentsInChildren<Transform>(true).FirstOrDefault(x => x.name.StartsWith("BOOST-"));
        return f != null && f.gameObject.activeSelf;
    }
}
