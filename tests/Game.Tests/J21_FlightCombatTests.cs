using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// A new game with the player at the controls of the starting ship (J21, J22).
static class Flight
{
    // new game, overlay clicked away, seated at the cockpit (use on the seat, then the inventory key), cockpit powered
    public static (SHIP_Control ship, IComp cockpit) drive(TestGame g, bool host = false)
    {
        if (host) g.hostgame(); else g.newgame();
        g.refs.ui.startupoverlay.GetComponent<EventTrigger>().OnPointerClick(null);
        SHIP_Control ship = g.game.ships.Values.First(s => s.shipclass == "playership");
        int cockpit = Array.FindIndex(ship.cubes, c => c.inuse && c.type == 14);
        g.plctrl.interact.entitytype = 1;
        g.plctrl.interact.entityid = ship.shipid;
        g.plctrl.interact.blockid = cockpit;
        g.plctrl.interact.blocktype = 14;
        g.plctrl.setmagboots(5);
        g.press(KeyCode.Tab);
        IComp ck = ship.scripts[14][cockpit];
        press(g, ck, 0);
        g.step(30);//the player is found in the ship twice a second
        return (ship, ck);
    }
    // a button on the cockpit's panel as the seated pilot presses it: out of the drive (the inventory key), the seat slid
    // and the head tilted to it with the mouse, the press key, back to the drive
    public static void press(TestGame g, IComp cockpit, int button)
    {
        bool driving = g.plctrl.magboots == 6;
        if (driving) g.press(KeyCode.Tab);
        SHIP_Control ship = g.game.ships.Values.First(s => s.cubes.Length > cockpit.BLOCKID && s.cubes[cockpit.BLOCKID].cubectrl == cockpit);
        Transform part = ship.cubes[cockpit.BLOCKID].cube.GetComponentsInChildren<Transform>(true).First(t => t.name == "BUTTON-" + button);
        Assert.True(g.aim(part), "BUTTON-" + button + " not in sight (the ray on " + g.plctrl.interact.buttonid + ")");
        g.press((KeyCode)g.plctrl.bindings[0, 18]);
        if (driving) g.press(KeyCode.Tab);
    }
    // holds a key for some frames
    public static void hold(TestGame g, KeyCode key, int frames) { Input.SetKey(key, true); g.step(frames); Input.SetKey(key, false); g.step(); }
    // the ship's body and its transform moved to a place
    public static void place(SHIP_Control s, Vector3 pos, Quaternion rot)
    {
        s.rb.position = s.transf.position = pos;
        s.rb.rotation = s.transf.rotation = rot;
    }
    // a hostile ship 60 m ahead of the gatling turret, on its line of fire
    public static SHIP_Control target(TestGame g, SHIP_Control ship, string shipclass, bool ai, Quaternion rot)
    {
        Vector3 muzzle = ((COMP_Turret)ship.firingdaemon.weaponlist[1][0]).rotor2.position;
        int id = g.game.spawnship(shipclass, 3, ai, true, "target", new Vec3(muzzle + ship.transf.forward * 60 - new Vector3(0, 0.5f, 0)), new Vec3(), g.game.univ.center3, false);
        SHIP_Control t = g.game.ships[id];
        place(t, t.transf.position, rot);
        return t;
    }
    // texts shown on screen: popups and titles
    public static List<string> popups(TestGame g) => texts(g.refs.vfx.textpopup.transform.parent);
    public static List<string> titles(TestGame g) => texts(g.refs.vfx.titlepopup.transform.parent);
    static List<string> texts(Transform parent)
    {
        List<string> l = new List<string>();
        foreach (Transform t in parent)
        {
            if (t.gameObject.activeSelf) l.AddRange(t.GetComponentsInChildren<UnityEngine.UI.Text>(true).Select(x => x.text));
        }
        return l;
    }
    // a private field of the game
    public static T field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
    public static long water(SHIP_Control s) => s.gridid[3].stored - s.gridid[3].tempconsume;
}

public class J21_FlightCombatTests
{
    [Fact]
    public void CockpitDriveThrustsAndTurnsOnTheShipsGrids()
    {
        using var g = new TestGame();
        var (ship, ck) = Flight.drive(g);
        Assert.Equal(6, g.plctrl.magboots);
        Assert.Equal(ship.shipid, g.plctrl.dockedidship);
        Vector3 start = ship.transf.position;
        long water = Flight.water(ship);

        //W: the RCS thrusters push forward on water
        Flight.hold(g, KeyCode.W, 50);
        Vector3 v = ship.transf.InverseTransformDirection(ship.rb.linearVelocity);
        Assert.True(v.z > 2f && Mathf.Abs(v.x) < 0.01f, "velocity " + v);
        Assert.True(ship.transf.InverseTransformPoint(start).z < -1f);
        Assert.True(Flight.water(ship) < water);

        //Q: roll to the left on the RCS (water)
        water = Flight.water(ship);
        Flight.hold(g, KeyCode.Q, 20);
        Vector3 w = ship.transf.InverseTransformDirection(ship.rb.angularVelocity);
        Assert.True(w.z > 0.1f, "angular velocity " + w);
        Assert.True(Flight.water(ship) < water);

        //gyros: powered, then engaged, turn on aux
        Assert.Equal(0, ship.spdthrrotele);
        Flight.press(g, ck, 367);
        Flight.press(g, ck, 369);
        Assert.Equal(400, ship.spdthrrotele);
        long aux = ship.gridid[0].tempconsume;
        Flight.hold(g, KeyCode.E, 10);
        Assert.True(ship.gridid[0].tempconsume > aux);

        //nav panel on, rotation and translation dampers: the ship comes to rest
        Flight.press(g, ck, 375);
        Flight.press(g, ck, 376);
        Flight.press(g, ck, 377);
        Assert.True(g.stepuntil(() => ship.rb.linearVelocity == Vector3.zero && ship.rb.angularVelocity == Vector3.zero, 300));

        //no water: the thrusters stay cold
        g.plctrl.creative_debug1();
        g.plctrl.onChatEntered("/cleargrids water");
        Assert.True(g.stepuntil(() => ship.gridid[3].stored == 0, 100));
        Flight.hold(g, KeyCode.W, 30);
        Assert.Equal(Vector3.zero, ship.rb.linearVelocity);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void NavAssistBoostersAndPlanetPull()
    {
        using var g = new TestGame();
        var (ship, ck) = Flight.drive(g);

        //nav assist follows the target the computer locked on
        SHIP_Control drone = Flight.target(g, ship, "aidrone", false, Quaternion.identity);
        Flight.press(g, ck, 375);
        Flight.press(g, ck, 394);
        Flight.press(g, ck, 770);//autotarget
        Assert.True(g.stepuntil(() => ship.targetid == drone.shipid && ship.navassist.hastarget, 120));
        Assert.True(ship.navassist.navassistonline);
        g.step(30);
        Assert.Equal((drone.transf.position - ship.transf.position).magnitude, ship.navassist.distance, 1);
        Assert.False(ship.navassist.arrived);
        Assert.Contains("Hostile lock on.", Flight.popups(g));

        //boosters: an H2 tank and a booster built in, filled, powered, fired with shift
        Assert.Equal("ok", ship.spawncube(9, 100, 2, 0, 2, 0, 0, 0, true));
        Assert.Equal("ok", ship.spawncube(13, 100, 2, 0, -2, 0, 0, 0, true));
        g.plctrl.creative_debug1();
        g.plctrl.onChatEntered("/fillgrids h2");
        Assert.True(g.stepuntil(() => ship.gridid[5].stored == 10000, 100));
        Flight.press(g, ck, 310);
        Assert.Equal(2000, ship.shipstats.boostreal);
        Flight.hold(g, KeyCode.LeftShift, 1);
        Assert.True(ship.sys_get(317));
        g.step(10);
        Vector3 v = ship.transf.InverseTransformDirection(ship.rb.linearVelocity);
        Assert.True(v.z > 200f, "velocity " + v);
        Assert.True(g.stepuntil(() => ship.gridid[5].stored < 10000, 60));
        Flight.hold(g, KeyCode.LeftShift, 1);
        Assert.False(ship.sys_get(317));
        float speed = ship.rb.linearVelocity.magnitude;
        g.step(10);
        Assert.Equal(speed, ship.rb.linearVelocity.magnitude, 1);

        //planet pull: near a planet the ship falls towards it
        PLANET_Control planet = g.game.planets.Values.First();
        Vector3 above = planet.transf.position + Vector3.up * (planet.planetdiameter * 0.5f + 2000);
        Flight.place(ship, above, Quaternion.identity);
        ship.rb.linearVelocity = Vector3.zero;
        Assert.True(g.stepuntil(() => ship.planettransform != null, 60));
        g.step(10);
        Vector3 towards = (planet.transf.position - ship.transf.position).normalized;
        Assert.True(Vector3.Dot(ship.rb.linearVelocity, towards) > 0.5f, "velocity " + ship.rb.linearVelocity);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void WeaponsHitShieldsHullSubsystemsAndAsteroids()
    {
        using var g = new TestGame();
        var (ship, ck) = Flight.drive(g);
        //a hostile ship turned towards us, its crew charges the shields and raises the fore side
        SHIP_Control enemy = Flight.target(g, ship, "playership", false, Quaternion.Euler(0, 180, 0));
        foreach (int b in new[] { 650, 651, 652, 653, 654 }) enemy.updatebutton(b);
        Assert.True(g.stepuntil(() => enemy.shipshields[1] > 0, 120));
        enemy.updatebutton(656);
        Assert.True(enemy.shieldcomps[1].activeSelf);
        Flight.press(g, ck, 770);
        Assert.True(g.stepuntil(() => ship.targetid == enemy.shipid, 120));

        //the gatlings selected but their turrets closed: nothing fires
        Flight.press(g, ck, 21);
        long ammo = ship.gridid[8].stored;
        Flight.hold(g, KeyCode.Mouse0, 30);
        Assert.Empty(g.game.projectiles);
        Assert.Equal(ammo, ship.gridid[8].stored - ship.gridid[8].tempconsume);

        //turrets open: the shots take the fore shield down, then breach the hull and hit the subsystems behind it
        Flight.press(g, ck, 250);
        Input.SetKey(KeyCode.Mouse0, true);
        Assert.True(g.stepuntil(() => enemy.systemstats[6, 56] == 0, 200));
        Assert.Equal(0, enemy.shipshields[1]);
        Assert.False(enemy.shieldcomps[1].activeSelf);
        Assert.True(g.stepuntil(() => enemy.breaches.Count > 0 && enemy.subsyst.Skip(1).Take(3).Any(s => s < 100), 600));
        Input.SetKey(KeyCode.Mouse0, false);
        Assert.True(enemy.breaches.Values.All(b => b.localpos.z > 3f));//on its fore hull
        Assert.Contains(enemy.cubes, c => c.inuse && c.hp < g.datactrl.blockiddata[c.type].maxhp);
        Assert.True(ship.gridid[8].stored - ship.gridid[8].tempconsume < ammo);

        //an asteroid in the line of fire loses rock
        Flight.place(enemy, enemy.transf.position + new Vector3(500, 0, 0), enemy.transf.rotation);
        Vector3 muzzle = ((COMP_Turret)ship.firingdaemon.weaponlist[1][0]).rotor2.position;
        g.game.spawnasteroid(-1, new Vec3(muzzle + ship.transf.forward * 80), true, null);
        Active_Asteroid asteroid = g.game.asteroids.Values.Last();
        int rock = asteroid.hp.Cast<byte>().Sum(b => b);
        Input.SetKey(KeyCode.Mouse0, true);
        Assert.True(g.stepuntil(() => asteroid.hp.Cast<byte>().Sum(b => b) < rock, 200));
        Input.SetKey(KeyCode.Mouse0, false);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void AShotBlockTakesItsDamageWhateverItsIndexInTheShip()
    {
        using var g = new TestGame();
        g.newgame();
        SHIP_Control ship = g.game.ships[0];
        int index = g.datactrl.blockiddata.Count + 10;//a ship of many blocks
        ship.loadcube(index + ",10|2,0,2,0", Enumerable.Repeat("", 8).ToArray(), false, false, false, false, false);
        g.game.projectilehit(1, ship.shipid, g.datactrl.itemdata["bullet33mm"].index, index, 10, 2, new Vec3(2, 0, 2), Vector3.up, false, -1, 1f, 0f, -1);
        Assert.True(ship.cubes[index].hp < g.datactrl.blockiddata[10].maxhp, "hp " + ship.cubes[index].hp);
    }

    [Fact]
    public void ShotDownSubsystemsDisableAndSelfDestructDestroys()
    {
        using var g = new TestGame();
        var (ship, ck) = Flight.drive(g);
        //a hostile drone with worn engines and turret
        SHIP_Control drone = Flight.target(g, ship, "aidrone", false, Quaternion.identity);
        foreach (int b in drone.subsystblocks) drone.cubes[b].hp = 10;
        Flight.press(g, ck, 250);
        Flight.press(g, ck, 21);
        Input.SetKey(KeyCode.Mouse0, true);
        Assert.True(g.stepuntil(() => drone.isdisabled, 1500));
        Input.SetKey(KeyCode.Mouse0, false);
        Assert.Equal(new[] { 0, 0, 0 }, drone.subsyst.Skip(1).Take(3));
        Assert.Contains("<color=#32CD32>Ship disabled.</color>", Flight.titles(g));

        //self-destruct: authorized only after the sequence is started, then 10 s to go
        g.plctrl.creative_debug1();
        g.plctrl.onChatEntered("/voicecmd authorization delta nine");
        Assert.Contains("No sequence to authorize.", Flight.popups(g));
        g.plctrl.onChatEntered("/voicecmd computer initiate selfdestruct sequence");
        g.plctrl.onChatEntered("/voicecmd authorization delta nine");
        g.step();
        Assert.Contains("<color=red>Selfdestruct in 10</color>", Flight.titles(g));
        g.step(400);
        Assert.True(g.game.ships.ContainsKey(ship.shipid));
        int destroyed = g.datactrl.playerscores.Ssdist;
        Assert.True(g.stepuntil(() => !g.game.ships.ContainsKey(ship.shipid), 150));
        Assert.Equal(destroyed + 1, g.datactrl.playerscores.Ssdist);
        Assert.NotEqual(6, g.plctrl.magboots);
        Assert.True(g.game.ships.ContainsKey(drone.shipid));
        Assert.Empty(g.errors);
    }
}

// J21 over the network: a guest at the cockpit of the host's ship fires (Msg_20), the host's shots breach a target (Msg_58).
public class J21_MultiplayerCombatTests
{
    [Fact]
    public void GuestAtTheCockpitFiresAndBothSeeTheBreaches()
    {
        var p = new GamePair("MPCrew", seconds: 30);
        dynamic host = p.host, guest = p.guest;
        void until(Func<bool> done, string what) => p.until(done, what);
        try
        {
            p.crew();

            //the guest powers the cockpit of the host's ship (Msg_17): the host's cockpit is on too
            guest.seat();
            until(() => host.powered && guest.powered, "the cockpit powered");
            Assert.True(guest.driving);
            int target = host.target();
            until(() => guest.hasship(target), "the target on the guest");
            guest.press(250);
            guest.press(21);
            until(() => host.sys(250), "the turrets open on the host");

            //the guest fires (Msg_20), the host's shots breach the target (Msg_58)
            guest.fire(true);
            until(() => host.breaches(target) > 0, "a breach on the host");
            guest.fire(false);
            until(() => guest.breaches(target) == host.breaches(target), "the breaches on the guest");
            Assert.Equal((string)host.breachlist(target), (string)guest.breachlist(target));

            //the target blown up on the host is gone on the guest too
            host.selfdestruct(target);
            Assert.False(host.hasship(target));
            until(() => !guest.hasship(target), "the target gone on the guest");
            Assert.Equal("", (string)host.errors + (string)guest.errors);
        }
        finally { p.Dispose(); }
    }
}

// one game of the crew, in its own load context (see PeerGame), and its ship's cockpit
public class MPCrew : PeerGame
{
    public MPCrew(int playerid, string name) : base(playerid, name) { }
    SHIP_Control ship => g.game.ships.Values.First(s => s.shipclass == "playership");
    IComp cockpit => ship.scripts[14].Values.First();
    public void seat()
    {
        g.refs.ui.startupoverlay.GetComponent<EventTrigger>().OnPointerClick(null);
        g.plctrl.interact.entitytype = 1;
        g.plctrl.interact.entityid = ship.shipid;
        g.plctrl.interact.blockid = cockpit.BLOCKID;
        g.plctrl.interact.blocktype = 14;
        g.plctrl.setmagboots(5);
        Input.SetKey(KeyCode.Tab, true); g.step(); Input.SetKey(KeyCode.Tab, false); g.step();
        Flight.press(g, cockpit, 0);
    }
    public bool powered => cockpit.cmd(CMD.ISACTIVE, 0, 0, false);
    public bool driving => g.plctrl.magboots == 6;
    public int cockpitstate => ship.cubes[cockpit.BLOCKID].state;
    public void press(int b) => Flight.press(g, cockpit, b);
    public bool sys(int b) => ship.sys_get(b);
    public void fire(bool on) => Input.SetKey(KeyCode.Mouse0, on);
    public int target() => Flight.target(g, ship, "playership", false, Quaternion.identity).shipid;
    public bool hasship(int id) => g.game.ships.ContainsKey(id);
    public int breaches(int id) => g.game.ships.ContainsKey(id) ? g.game.ships[id].breaches.Count : -1;
    public string breachlist(int id) => string.Join(",", g.game.ships[id].breaches.Values.OrderBy(b => b.id).Select(b => b.id + ":" + b.damage + "@" + b.localpos + "/" + b.direction));
    // the ship's self-destruct going off
    public void selfdestruct(int id) => g.game.ships[id].networkcommand("voice", 15, "", true);
}
