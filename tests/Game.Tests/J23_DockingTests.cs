using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Docking (J23): the control panel's buttons 565 (dock init and telemetry), 566 (dock/undock), 568 (power line).
public class J23_DockingTests
{
    // at the starting ship's cockpit, a station spawned beside it (creative /spawnship) and targeted
    static (SHIP_Control, IComp, SHIP_Control) beside(TestGame g)
    {
        var (ship, ck) = Flight.drive(g);
        g.plctrl.creative_debug1();
        g.plctrl.onChatEntered("/spawnship spacestation noai");
        g.step(5);
        SHIP_Control st = g.game.ships.Values.First(s => s.shipclass == "spacestation");
        ship.networkcommand("settargetship", st.shipid);
        return (ship, ck, st);
    }
    // the ship flown onto the station's port: facing into it, 3.8 m out (what the telemetry asks for)
    static void approach(TestGame g, SHIP_Control ship, SHIP_Control st)
    {
        Transform dtr = ship.cubes[ship.dockport].cube.transform, ttr = st.cubes[st.dockport].cube.transform;
        ship.transf.rotation = Quaternion.LookRotation(-ttr.forward, ttr.up);
        ship.transf.position -= dtr.position - (ttr.position + ttr.forward * 3.8f - ttr.right);
        Flight.place(ship, ship.transf.position, ship.transf.rotation);
        ship.rb.linearVelocity = ship.rb.angularVelocity = Vector3.zero;
        g.step(5);
    }
    static FixedJoint joint(SHIP_Control s) => Flight.field<FixedJoint>(s, "rbjoint");

    [Fact]
    public void ShipDocksToAStationPowersTheLineAndUndocks()
    {
        using var g = new TestGame();
        var (ship, ck, st) = beside(g);

        Flight.press(g, ck, 565);
        Assert.True(g.popup("Docking started."));
        Assert.Equal(st.shipid, ship.dockship);
        Assert.Equal(ship.shipid, st.dockship);
        approach(g, ship, st);
        Assert.True(ship.candock);
        Assert.True(ship.dockrot.magnitude < 0.5f && ship.dockpos.magnitude < 0.05f);

        Flight.press(g, ck, 566);
        Assert.True(g.popup("<color=#32CD32>DOCKED!</color>"));
        Assert.True(ship.sys_get(566) && st.sys_get(566));
        Assert.Same(st.rb, joint(ship).connectedBody);

        Flight.press(g, ck, 568);
        Assert.True(ship.sys_get(568) && st.sys_get(568));
        Flight.press(g, ck, 568);
        Assert.False(ship.sys_get(568) || st.sys_get(568));

        Flight.press(g, ck, 566);
        Assert.True(g.popup("<color=#32CD32>Undocked!</color>"));
        g.step();
        Assert.False(ship.sys_get(566) || st.sys_get(566));
        Assert.Null(ship.rb.GetComponent<FixedJoint>());
        Assert.Empty(g.errors);
    }

    [Fact]
    public void DockingRefusesWithoutTargetAlignmentOrAirlocks()
    {
        using var g = new TestGame();
        var (ship, ck) = Flight.drive(g);
        //no target
        Flight.press(g, ck, 565);
        Assert.True(g.popup("Target required for docking."));
        Assert.Equal(-1, ship.dockship);

        g.plctrl.creative_debug1();
        g.plctrl.onChatEntered("/spawnship spacestation noai");
        g.step(5);
        SHIP_Control st = g.game.ships.Values.First(s => s.shipclass == "spacestation");
        ship.networkcommand("settargetship", st.shipid);
        Flight.press(g, ck, 565);
        g.step(5);
        //telemetry: out of line, the station far off
        Assert.False(ship.candock);
        Assert.True(ship.dockpos.magnitude > 1);
        Flight.press(g, ck, 566);
        Assert.True(g.popup("Not in range."));
        Assert.False(ship.sys_get(566));
        Assert.Null(joint(ship));

        //airlocks off: the dock button is refused
        approach(g, ship, st);
        Flight.press(g, ck, 558);
        Flight.press(g, ck, 566);
        Assert.True(g.popup("Airlocks offline."));
        Assert.False(ship.sys_get(566));
        Assert.Null(joint(ship));
    }
}
