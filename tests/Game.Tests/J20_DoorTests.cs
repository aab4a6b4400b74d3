using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

// J20: blocks that open, switch and move players: sign rotor, battle bridge, manual board, hatch, cargo door, airlock,
// elevator, lifts.
public class J20_DoorTests
{
    [Fact]
    public void PressedBlocksSwitchTheirStateAndShareIt()
    {
        using var g = new TestGame();
        var t = new J20(g);
        var w = t.connect();
        int sign = t.spawn(19, -2, 0, -1), bridge = t.spawn(121, -1, 0, -1), board = t.spawn(23, 0, 0, -1), hatch = t.spawn(34, 1, 0, -1);

        // sign rotor: each press flips it, the press goes to the others (Msg_17)
        t.click(sign, 1);
        Assert.Equal(1, t.state(sign));
        Assert.True(g.game.hasanim(t.go(sign)));
        t.click(sign, 1);
        Assert.Equal(0, t.state(sign));
        Assert.Equal(new[] { sign, sign }, w.of<Msg_17_Sendpress>().Select(m => m.blockid));

        // battle bridge: the host switches it and sends the new state (Msg_49); lit buttons while up
        t.click(bridge, 1);
        Assert.Equal(1, t.state(bridge));
        Assert.Same(g.refs.mat.bntmat[3], t.child(bridge, "BUTTON-2").GetComponent<MeshRenderer>().sharedMaterial);
        t.click(bridge, 2);
        Assert.Equal(0, t.state(bridge));
        Assert.Equal(new[] { 1, 0 }, w.of<Msg_49_SyncCompState>().Where(m => m.blockid == bridge).Select(m => m.state));

        // manual board: next and previous page, round the ends of the manual (manual_1, manual_2)
        var image = t.child(board, "REF-IMAGE").GetComponent<SpriteRenderer>();
        Assert.Equal(1, t.state(board));
        t.click(board, 1);
        Assert.Equal(2, t.state(board));
        Assert.Same(g.datactrl.imagedata["manual_2"].sprite, image.sprite);
        t.click(board, 1);
        Assert.Equal(1, t.state(board));
        t.click(board, 2);
        Assert.Equal(2, t.state(board));
        Assert.Equal(new[] { 2, 1, 2 }, w.of<Msg_49_SyncCompState>().Where(m => m.blockid == board).Select(m => m.state));

        // hatch: opened by the player's use on its lid, busy while it moves, closed again after (Msg_44)
        t.use(hatch, "SUBCOMP-188");
        Assert.Equal(1, t.state(hatch));
        t.use(hatch, "SUBCOMP-188");
        Assert.Equal(1, t.state(hatch));
        Assert.Contains("Busy.", t.popups());
        g.stepuntil(() => !g.game.hasanim(t.go(hatch)), 200);
        t.use(hatch, "SUBCOMP-188");
        Assert.Equal(0, t.state(hatch));
        Assert.Equal(new[] { 1, 0 }, w.of<Msg_44_Compcmd>().Where(m => m.compid == hatch).Select(m => m.data1));
        Assert.Empty(g.errors);
    }

    [Fact]
    public void CargoDoorOpensOnlyWithAirOutsideOrFromItsConsoleAndNotWhileOffline()
    {
        using var g = new TestGame();
        var t = new J20(g);
        var w = t.connect();
        int cargo = t.spawn(166, -1, 0, -1), panel = t.spawn(24, 1, 0, -1);
        Assert.True(t.child(cargo, "SCREEN").activeSelf);
        // air outside, as the ship's once-a-second look for planets would find it: set just after that look
        void air()
        {
            t.ship.planethaso2 = true;
            g.stepuntil(() => !t.ship.planethaso2, 60);
            t.ship.planethaso2 = true;
        }

        // in space: the pressure difference stops the player
        t.click(cargo, 1);
        Assert.Equal(0, t.state(cargo));
        Assert.Contains("Pressure difference too high! Override from cockpit.", t.popups());
        Assert.Empty(w.of<Msg_17_Sendpress>());

        // the button panel's "all cargo doors open/close" overrides it
        t.click(panel, 554);
        Assert.Equal(1, t.state(cargo));
        t.click(panel, 555);
        Assert.Equal(0, t.state(cargo));

        // on a planet with air the player opens and closes it; the others get the press with the new state
        air();
        t.click(cargo, 1);
        Assert.Equal(1, t.state(cargo));
        t.click(cargo, 1);
        Assert.Equal(0, t.state(cargo));
        Assert.Equal(new[] { 1, 0 }, w.of<Msg_17_Sendpress>().Where(m => m.blockid == cargo).Select(m => m.buttontype));

        // cargo doors switched off at their console (547): screen dark, the press is refused; on again, it opens
        t.click(panel, 547);
        Assert.False(t.child(cargo, "SCREEN").activeSelf);
        t.click(cargo, 1);
        Assert.Equal(0, t.state(cargo));
        Assert.Contains("Cargodoors  are offline.\nStart them from cockpit.", t.popups());
        t.click(panel, 547);
        Assert.True(t.child(cargo, "SCREEN").activeSelf);
        air();
        t.click(cargo, 1);
        Assert.Equal(1, t.state(cargo));
        Assert.Empty(g.errors);
    }

    // the airlock's state digits: outside atmosphere, power, door 1, door 2, dock, pressure
    static int digit(int state, int pos) { for (int i = 0; i < pos; i++) state /= 10; return state % 10; }

    [Fact]
    public void AirlockPumpsOutStepBySecondOpensToSpaceAndIsBusyMeanwhile()
    {
        using var g = new TestGame();
        var t = new J20(g);
        var w = t.connect();
        int airlock = t.ship.blocksbytype[84].Keys.Single();
        GameObject lockedsign = t.child(airlock, "LOCK");
        Assert.Equal(120010, t.state(airlock)); // powered, both doors closed, pressurized
        t.click(airlock, 35);
        Assert.Contains("<color=red>This will kill me!! I must equip the EVA suit first!</color>", t.popups());
        Assert.Equal(120010, t.state(airlock));
        g.plctrl.setsuit(true, false);

        // pump out: four one-second steps to no pressure, the others get the new state
        t.click(airlock, 35);
        Assert.Equal(2, digit(t.state(airlock), 0));
        Assert.True(lockedsign.activeSelf);
        Assert.Equal(120012, w.of<Msg_49_SyncCompState>().Last().state);
        t.click(airlock, 13);
        Assert.Contains("*Busy*", t.popups());
        Assert.True(g.stepuntil(() => !lockedsign.activeSelf, 300));
        Assert.Equal(120019, t.state(airlock));

        // the outer door opens only now
        t.click(airlock, 21);
        Assert.True(g.stepuntil(() => !lockedsign.activeSelf, 100));
        Assert.Equal(120219, t.state(airlock));
        Assert.True(t.child(airlock, "BUTTON-22").activeSelf);

        // airlocks switched off: screens dark, the manual lever of door 1 lets the ship's air in (door 2 shuts)
        int elec = t.ship.blocksbytype[16].Keys.Single();
        t.click(elec, 0);
        t.click(elec, 558);
        Assert.Equal(110219, t.state(airlock));
        Assert.False(t.child(airlock, "SCREENS").activeSelf);
        long o2 = t.ship.gridid[4].stored;
        t.click(airlock, 13);
        Assert.Equal(115010, t.state(airlock));
        Assert.True(g.stepuntil(() => t.ship.gridid[4].stored < o2 - 3900, 60)); // drawn at the grids' next tick
        Assert.Empty(g.errors);
    }

    [Fact]
    public void ElevatorGoesUpUnderAPlayerWhilePowered()
    {
        using var g = new TestGame();
        var t = new J20(g);
        var w = t.connect();
        int elevator = t.spawn(39, -2, 0, 0), elec = t.ship.blocksbytype[16].Keys.Single();
        Transform pl = g.plctrl.transf;
        (Vector3 start, Quaternion facing) = (pl.position, pl.rotation);

        // switched off at the electronics console: the elevator refuses when the player walks (left, from the deck's middle)
        // onto its lower pad
        t.click(elec, 0);
        t.click(elec, 540);
        (pl.position, pl.rotation) = (start, facing);
        g.closeoverlay();
        g.hold(KeyCode.A, 110);
        Assert.Contains("Elevator has no power. Start from cockpit.", t.popups());
        Assert.False(g.game.hasanim(t.go(elevator)));

        // on again: the elevator goes up when the player steps on its lower pad, and tells the others (Msg_44 OPEN)
        t.click(elec, 540);
        (pl.position, pl.rotation) = (start, facing);
        Thread.Sleep(600);
        g.hold(KeyCode.A, 110);
        Assert.True(g.game.hasanim(t.go(elevator)));
        var m = w.of<Msg_44_Compcmd>().Single();
        Assert.Equal((elevator, CMD.OPEN), (m.compid, m.cmd));
        // someone still on the lower pad keeps it from coming down: the player flies up into the upper pad's zone
        Thread.Sleep(600);
        g.press(KeyCode.F1);
        g.flyto(g.plctrl.transf.position + g.plctrl.transf.up * 1.1f);
        Assert.Contains("Elevator is obstructed.", t.popups());
        Assert.Single(w.of<Msg_44_Compcmd>());
        Assert.Empty(g.errors);
    }

    [Fact]
    public void LiftsCarryPlayersBetweenDecksWhilePowered()
    {
        using var g = new TestGame();
        var t = new J20(g);
        var w = t.connect();
        int lift1 = t.spawn(94, 0, 0, 2, 180), lift2 = t.spawn(94, 0, 2, 2, 180);//ahead of the player, one above the other, doors towards it

        // lifts name each other on their screens
        Assert.Equal("Destination-" + lift2, t.child(lift1, "BUTTON-" + lift2).GetComponentInChildren<TextMesh>().text);
        Assert.Equal("BUTTON-" + lift1, t.go(lift2).GetComponentsInChildren<Transform>(true).First(x => x.name.StartsWith("BUTTON") && x.gameObject.activeSelf).name);

        // the player walks up to the lower lift and calls it (the cabin comes), steps in, turns to its screen and sends it up: the lift carries the player
        PLAYER_Control p = g.plctrl;
        Transform cabin1 = t.go(lift1).transform, cabin2 = t.go(lift2).transform;
        int lamp = t.ship.blocksbytype[41].Keys.Single();//before the upper lift
        KeyCode button = (KeyCode)p.bindings[0, 18];
        g.closeoverlay();
        g.hold(KeyCode.W, 40);
        g.lookat(t.child(lift1, "BUTTON-0").transform.position);
        g.press(button);
        Assert.Equal((1, 0), (t.state(lift1), t.state(lift2)));
        Assert.Contains("Something's comming!", t.popups());
        g.lookat(cabin1.position + cabin1.up * 1.2f);
        Input.SetKey(KeyCode.W, true);
        Assert.True(g.stepuntil(() => cabin1.InverseTransformPoint(p.transf.position).z < 0.1f, 200));
        Input.SetKey(KeyCode.W, false);
        g.step(20);
        g.lookat(t.child(lift1, "BUTTON-" + lift2).transform.position);
        Assert.Equal((2, lift1, lift2), (p.interact.type, p.interact.blockid, p.interact.buttonid));
        Vector3 inside = cabin1.InverseTransformPoint(p.transf.position);
        g.press(button);
        Assert.Equal((0, 1), (t.state(lift1), t.state(lift2)));
        Thread.Sleep(600); // the lift moves what stands in it 0.4 s later, in the next frame
        g.step(5);
        Assert.True((cabin2.InverseTransformPoint(p.transf.position) - inside).magnitude < 0.05f, "at " + p.transf.localPosition);
        Assert.Equal(1, p.magboots); // standing on the upper deck
        Assert.Equal(new[] { 0, lift2 }, w.of<Msg_17_Sendpress>().Select(x => x.buttonid));

        // a lift deck renamed by the player looking at it (from inside, at its call button): its own screen and the other lift's button show the name
        g.lookat(t.child(lift2, "BUTTON-0").transform.position);
        Assert.Equal((lift2, 0), (p.interact.blockid, p.interact.buttonid));
        g.plctrl.onChatEntered("/renamelift Bridge");
        g.step();
        Assert.Equal("Bridge", t.child(lift2, "LOCATION").GetComponent<TextMesh>().text);
        Assert.Equal("Bridge", t.child(lift1, "BUTTON-" + lift2).GetComponentInChildren<TextMesh>().text);
        g.lookat(t.go(lamp).transform.position);
        Assert.Equal(41, p.interact.blocktype);
        g.plctrl.onChatEntered("/renamelift Cargo");
        Assert.Contains("Not looking at a Lift block!", t.popups());

        // switched off at the electronics console: the lift refuses
        int elec = t.ship.blocksbytype[16].Keys.Single();
        t.click(elec, 0);
        t.click(elec, 540);
        Assert.False(t.child(lift1, "SCREENS").activeSelf);
        t.click(lift2, 0);
        Assert.Equal((0, 1), (t.state(lift1), t.state(lift2)));
        Assert.Contains("No power, start from cockpit.", t.popups());
        Assert.Empty(g.errors);
    }
}
