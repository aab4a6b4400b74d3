using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Vehicles (J28): spawned from the creative menu, entered, driven, left, docked in a ship, picked up as a roverblock item.
public class J28_VehicleTests
{
    static int[] moved(TestGame g) => g.client.of<Msg_36_Updvpos>().Select(m => m.id).Concat(g.client.of<Msg_33_Updapos>().Where(m => m.v != null).SelectMany(m => m.v.Select(v => v.id))).ToArray();

    [Fact]
    public void HostDrivesThePodDocksTheFighterAndPicksBothUp()
    {
        using var g = new TestGame();
        g.hostgame();
        g.closeoverlay();
        PLAYER_Control p = g.plctrl;
        g.press(KeyCode.F1);
        g.plctrl.creativevehicle("escape pod");
        g.plctrl.creativevehicle("fighter");
        Assert.Equal(new[] { 3, 2 }, g.client.of<Msg_35_Spawnvehicle>().Select(m => m.vehi.vehicletype));
        IVehicle pod = g.game.vehicles.Values.First(v => v.vehicletype == 3), fighter = g.game.vehicles.Values.First(v => v.vehicletype == 2);
        Assert.IsType<VEHI_Escapepod>(pod);
        Assert.IsType<VEHI_Fighter>(fighter);
        //the fighter is brought into the ship: it docks there (its parent is looked for every 2 s)
        SHIP_Control ship = g.game.ships[0];
        fighter.rbtransf.position = ship.transf.position;

        //into the pod's seat, a few metres ahead, and forward with the ship keys
        Transform seat = pod.transf.Find("SUBVEH-1");
        g.flyto(seat.position - p.transf.right - p.transf.up * 1.2f);
        g.lookat(seat.position);
        Assert.True(p.interact.entitytype == 2 && p.interact.entityid == pod.vehicleid, "looking at " + p.interact.entitytype + "-" + p.interact.entityid);
        g.press(KeyCode.F);
        Assert.Equal(10, p.magboots);
        Assert.Same(pod, p.drivevehicle);
        Assert.False(pod.canseat(1));
        Assert.Contains(g.client.of<Msg_34_Sendpressveh>(), m => m.vehid == pod.vehicleid && m.buttonid == 1 && m.o2 == g.datactrl.playerinfo.playerid);
        //W held: the pod goes forward, never faster than its 20 m/s
        Vector3 start = pod.rbtransf.position, forward = pod.rbtransf.forward, last = start;
        float fastest = 0f;
        g.client.got.Clear();
        Input.SetKey(KeyCode.W, true);
        for (int i = 0; i < 100; i++)
        {
            g.step();
            fastest = Mathf.Max(fastest, (pod.rbtransf.position - last).magnitude / 0.02f);
            last = pod.rbtransf.position;
        }
        Input.SetKey(KeyCode.W, false);
        g.step();
        Assert.True(Vector3.Dot(pod.rbtransf.position - start, forward) > 0.1f, "pod at " + pod.rbtransf.position + " from " + start);
        Assert.True(fastest <= 20f, "pod at " + fastest + " m/s");
        Assert.True((p.transf.position - pod.transf.position).magnitude < 0.01f);
        Assert.Contains(pod.vehicleid, moved(g));
        g.press(KeyCode.F);
        Assert.Null(p.drivevehicle);
        Assert.True(pod.canseat(1));
        Assert.Contains(g.client.of<Msg_34_Sendpressveh>(), m => m.vehid == pod.vehicleid && m.buttonid == 14);

        //the docked fighter picked up leaves an item in the ship
        g.step(110);
        Assert.Equal(ship.shipid, fighter.dockedid);
        Assert.Same(ship.transf, fighter.transf.parent);
        p.interact.entitytype = 2;
        p.interact.entityid = fighter.vehicleid;
        p.onChatEntered("/pickupvehicle");
        Assert.False(g.game.vehicles.ContainsKey(fighter.vehicleid));
        Assert.Contains(g.client.of<Msg_62_RemoveVehicle>(), m => m.id == fighter.vehicleid);
        Assert.Equal(ship.shipid, g.game.items.Values.Last().parent);
        Assert.Equal(g.datactrl.itemdata["roverblock"].index, g.game.items.Values.Last().p1);

        //a client asks for the pod's pick up
        g.fromclient(new Msg_61_PickupVehicle() { id = pod.vehicleid });
        Assert.Empty(g.game.vehicles);
        Assert.Contains(g.client.of<Msg_62_RemoveVehicle>(), m => m.id == pod.vehicleid);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void UnknownVehicleAndMissingPickupAreRefused()
    {
        using var g = new TestGame();
        g.newgame();
        g.plctrl.creativevehicle("boat");
        Assert.Empty(g.game.vehicles);
        //picking up what is not a vehicle, then a vehicle that is gone
        g.plctrl.interact.entitytype = 1;
        g.plctrl.onChatEntered("/pickupvehicle");
        Assert.True(g.popup("Not looking at a rover."));
        g.plctrl.interact.entitytype = 2;
        g.plctrl.interact.entityid = 7;
        g.plctrl.onChatEntered("/pickupvehicle");
        Assert.True(g.popup("Can't find vehicle 7"));
        Assert.Empty(g.game.vehicles);
    }
}
