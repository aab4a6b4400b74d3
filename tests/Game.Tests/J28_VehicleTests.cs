using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Vehicles (J28): spawned from the creative menu, picked up as a roverblock item.
public class J28_VehicleTests
{

    [Fact]
    public void CreativeSpawnsPodAndFighterAndPickupTurnsThePodIntoAnItem()
    {
        using var g = new TestGame();
        g.newgame();
        g.plctrl.creativevehicle("escape pod");
        g.plctrl.creativevehicle("fighter");
        g.step(5);
        Assert.Equal(new[] { 2, 3 }, g.game.vehicles.Values.Select(v => v.vehicletype).OrderBy(t => t));
        IVehicle pod = g.game.vehicles.Values.First(v => v.vehicletype == 3);
        Assert.IsType<VEHI_Escapepod>(pod);
        Assert.IsType<VEHI_Fighter>(g.game.vehicles.Values.First(v => v.vehicletype == 2));
        Assert.Equal(g.refs.pl.head.position + g.refs.pl.head.forward * 5, pod.transf.position);
        int items = g.game.items.Count;

        g.plctrl.interact.entitytype = 2;
        g.plctrl.interact.entityid = pod.vehicleid;
        g.plctrl.onChatEntered("/pickupvehicle");
        g.step(2);
        Assert.False(g.game.vehicles.ContainsKey(pod.vehicleid));
        Assert.Single(g.game.vehicles);
        Assert.Equal(items + 1, g.game.items.Count);
        Assert.Equal(g.datactrl.itemdata["roverblock"].index, g.game.items.Values.Last().p1);
        Assert.True(pod.gameobject == null);//destroyed at the frame's end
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
