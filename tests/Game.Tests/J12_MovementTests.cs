using System.Linq;
using UnityEngine;
using Xunit;

// J12: the player's movement modes (PLAYER_Control.magboots) through the bound keys, and the ray that targets what the player looks at
public class J12_MovementTests
{
    // a new game with the player standing on the deck of its ship, facing the ladder at the bow
    static TestGame play()
    {
        var g = new TestGame();
        g.newgame();
        g.closeoverlay();
        g.step(5);
        return g;
    }

    // the mouse moved for some frames (Axis 0 turns, Axis 1 looks up and down)
    static void mouse(TestGame g, string axis, float value, int frames)
    {
        Input.SetAxis(axis, value);
        g.step(frames);
        Input.SetAxis(axis, 0f);
        g.step();
    }

    [Fact]
    public void TheMoveKeysWalkThePlayerOnTheDeckAndTheRayFindsTheLadderAhead()
    {
        using var g = play();
        PLAYER_Control p = g.plctrl;
        Assert.Equal(1, p.magboots);
        Assert.Equal(0, p.dockedidship);
        Vector3 start = p.transf.localPosition;

        g.hold(KeyCode.W, 50);
        g.step(20);

        Vector3 moved = p.transf.localPosition - start;
        Assert.InRange(moved.z, 0.4f, 1.5f);
        Assert.InRange(moved.x, -0.05f, 0.05f);
        Assert.True(g.refs.pl.rb.linearVelocity.magnitude < 0.1f);
        Assert.Equal(1, p.magboots);
        Assert.Equal(1, p.interact.entitytype);
        Assert.Equal(40, p.interact.blocktype);
        Assert.InRange(p.interact.distance, 1f, 3f);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void RunningIsFasterAndCrouchingLowersTheHead()
    {
        using var g = play();
        PLAYER_Control p = g.plctrl;
        Vector3 start = p.transf.localPosition;
        g.hold(KeyCode.W, 40);
        float walked = (p.transf.localPosition - start).magnitude;
        g.step(30);
        start = p.transf.localPosition;
        Input.SetKey(KeyCode.LeftShift, true);
        g.hold(KeyCode.W, 40);
        Input.SetKey(KeyCode.LeftShift, false);
        float ran = (p.transf.localPosition - start).magnitude;
        Assert.True(ran > walked * 1.8f, "walked " + walked + " ran " + ran);

        g.press(KeyCode.LeftControl);
        Assert.True(p.iscrouching);
        Assert.Equal(0.45f, g.refs.pl.head.localPosition.y, 3);
        Assert.Equal(0.95f, p.transf.GetComponent<CapsuleCollider>().height, 3);
        g.press(KeyCode.LeftControl);
        Assert.False(p.iscrouching);
        Assert.Equal(1.2f, g.refs.pl.head.localPosition.y, 3);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void TheMagsKeySwitchesBetweenJetpackAndMagneticBootsButNotWhileInTheInventory()
    {
        using var g = play();
        PLAYER_Control p = g.plctrl;
        Rigidbody rb = g.refs.pl.rb;

        g.press(KeyCode.G);
        Assert.Equal(0, p.magboots);
        float y = p.transf.localPosition.y;
        g.hold(KeyCode.Space, 20);
        Assert.True(p.transf.localPosition.y > y + 0.02f && rb.linearVelocity.y > 0.1f);
        Quaternion before = p.transf.localRotation;
        g.hold(KeyCode.E, 10);
        //E rolls the whole body around the way it looks
        Vector3 forward = p.transf.localRotation * Vector3.forward;
        Assert.True(Quaternion.Angle(before, p.transf.localRotation) > 0.5f && Vector3.Angle(forward, before * Vector3.forward) < 0.5f);

        //boots on: floating, then standing again on the deck below
        g.press(KeyCode.G);
        Assert.True(p.magboots == 2 || p.magboots == 1);
        Assert.True(g.stepuntil(() => p.magboots == 1, 20));

        //the backpack open: the key does nothing
        g.press(KeyCode.Tab);
        Assert.True(p.interact.isinteracting);
        g.press(KeyCode.G);
        Assert.Equal(1, p.magboots);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void FloatingOutsideTheBootsFlyAlongTheHullWithinTwoMetres()
    {
        using var g = play();
        PLAYER_Control p = g.plctrl;
        SHIP_Control ship = g.game.ships[0];
        g.press(KeyCode.F1);
        g.flyto(ship.transf.TransformPoint(new Vector3(0f, 0f, 6f)));
        Assert.Equal(2, p.magboots);
        //floating, the mouse turns the body: round to the bow's hull
        mouse(g, "Axis 0", 1f, 90);
        Assert.True(g.stepuntil(() => p.magboots == 3, 20));
        Assert.Equal(5, p.interact.type);
        Assert.True(p.interact.distance < 2f);

        float z = p.transf.localPosition.z;
        g.hold(KeyCode.W, 30);
        Assert.True(p.transf.localPosition.z < z - 0.03f, "from " + z + " to " + p.transf.localPosition.z);
        //away from it, floating again
        Input.SetKey(KeyCode.S, true);
        Assert.True(g.stepuntil(() => p.magboots == 2, 300));
        Input.SetKey(KeyCode.S, false);
        Assert.True(p.interact.distance > 2f);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void AtTheLadderThePlayerHoldsOnAndClimbsWithTheUpKey()
    {
        using var g = play();
        PLAYER_Control p = g.plctrl;

        Input.SetKey(KeyCode.W, true);
        Assert.True(g.stepuntil(() => p.magboots == 4, 300));
        Input.SetKey(KeyCode.W, false);
        Assert.Equal(40, p.interact.blocktype);
        Assert.True(p.interact.distance < 1f);
        float y = p.transf.localPosition.y;

        g.hold(KeyCode.Space, 25);
        Assert.True(p.transf.localPosition.y > y + 0.5f, "climbed to " + p.transf.localPosition);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void TheSeatOfTheCockpitTakesThePlayerAndTheInventoryKeyDrivesFromIt()
    {
        using var g = play();
        PLAYER_Control p = g.plctrl;
        //turn around to the cockpit at the stern, walk up to it
        mouse(g, "Axis 0", 1f, 90);
        g.hold(KeyCode.W, 80);
        g.step(20);
        Vector3 stand = p.transf.localPosition;
        //the ray on the console's body: interacting does not seat
        mouse(g, "Axis 1", -1f, 25);
        Assert.Equal(14, p.interact.blocktype);
        Assert.True(p.interact.subcompid == 0, "at " + p.transf.localPosition + " looking " + g.refs.pl.head.localEulerAngles + " on " + p.interact.subcompid + " " + p.interact.distance);
        g.press(KeyCode.F);
        Assert.Equal(1, p.magboots);

        //the ray on the seat
        mouse(g, "Axis 1", 1f, 10);
        Assert.Equal(14, p.interact.blocktype);
        Assert.Equal(100, p.interact.subcompid);
        g.press(KeyCode.F);
        Assert.Equal(5, p.magboots);
        Assert.Equal(14, p.seatblocktype);
        Assert.True(g.refs.pl.rb.isKinematic);
        Transform seat = g.game.ships[0].cubes[p.seatblockid].cube.transform.Find("SUBCOMP-100");
        Assert.True((p.transf.position - seat.position).magnitude < 0.01f);

        g.press(KeyCode.Tab);
        Assert.Equal(6, p.magboots);
        Assert.NotNull(p.drivecockpit);
        Assert.Equal(80, p.targetfov);
        g.press(KeyCode.Tab);
        Assert.Equal(5, p.magboots);
        Assert.Null(p.drivecockpit);

        //up from the seat: back where the player stood
        g.press(KeyCode.F);
        Assert.Equal(1, p.magboots);
        Assert.False(g.refs.pl.rb.isKinematic);
        Assert.True((p.transf.localPosition - stand).magnitude < 0.01f);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void NearAPlanetItsGravityHoldsThePlayerUprightOnTheSurface()
    {
        using var g = play();
        PLAYER_Control p = g.plctrl;
        g.press(KeyCode.F1);
        g.say("/tp planet");
        Assert.True(g.stepuntil(() => p.magboots == 8, 60));
        Assert.True(p.inatmosphere);
        g.step(10);
        PLANET_Control planet = null;
        foreach (PLANET_Control pl in g.game.planets.Values) if (pl.checkinradious(p.transf.position) > -1) planet = pl;
        Vector3 up = (p.transf.position - planet.transform.position).normalized;
        Assert.True(Vector3.Angle(p.transf.up, up) < 1f, "up " + p.transf.up + " radial " + up);

        float r = (p.transf.position - planet.transform.position).magnitude;
        Vector3 start = p.transf.position;
        g.hold(KeyCode.W, 30);
        g.step(20);
        Assert.True((p.transf.position - start).magnitude > 0.3f);
        Assert.InRange((p.transf.position - planet.transform.position).magnitude, r - 0.3f, r + 0.3f);
        Assert.Equal(8, p.magboots);

        //back at the ship, out of the atmosphere: the planet lets go
        g.say("/tp 1");
        Assert.True(g.stepuntil(() => !p.inatmosphere && p.magboots != 8, 60));
        Assert.Empty(g.errors);
    }

    [Fact]
    public void CreativeFlightFliesThroughAnythingOnlyWithCreativeOn()
    {
        using var g = play();
        PLAYER_Control p = g.plctrl;
        g.press(KeyCode.F2);
        Assert.Equal(1, p.magboots);

        g.press(KeyCode.F1);
        g.press(KeyCode.F2);
        Assert.Equal(9, p.magboots);
        Vector3 start = p.transf.position, forward = p.transf.forward;
        g.hold(KeyCode.W, 10);
        Assert.InRange(Vector3.Dot(p.transf.position - start, forward), 0.5f, 0.8f);
        //with the creative speed key held, 40 times as fast: out through the hull
        Input.SetKey(KeyCode.LeftShift, true);
        g.hold(KeyCode.W, 10);
        Input.SetKey(KeyCode.LeftShift, false);
        g.step(30);
        Assert.InRange(Vector3.Dot(p.transf.position - start, forward), 20f, 30f);
        Assert.Equal(-1, p.dockedidship);

        g.press(KeyCode.F2);
        Assert.Equal(2, p.magboots);
        g.say("/godmode");
        Assert.Equal(9, p.magboots);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void TheRoverFromTheCreativeMenuSeatsTheDriverAndMovesWithTheShipKeys()
    {
        using var g = play();
        PLAYER_Control p = g.plctrl;
        g.press(KeyCode.F1);
        g.press(KeyCode.F3);
        Transform list = g.refs.ui.designcreativetemplate.transform.parent;
        list.Find("!GN0RE-ROVER").GetChild(1).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        g.press(KeyCode.F3);
        IVehicle rover = Assert.Single(g.game.vehicles.Values);
        Assert.Equal(1, rover.vehicletype);

        //out of the ship to the rover's side, 5 m ahead of where the player looked
        Transform seat = rover.transf.Find("SUBVEH-1");
        g.flyto(seat.position - p.transf.right - p.transf.up * 1.2f);
        g.lookat(seat.position);
        Assert.True(p.interact.entitytype == 2, "at " + p.transf.position + " seat " + seat.position + " on " + p.interact.entitytype + "/" + p.interact.type + " " + p.interact.distance);
        Assert.Equal(1, p.interact.blockid);
        g.press(KeyCode.F);
        Assert.Equal(10, p.magboots);
        Assert.Same(rover, p.drivevehicle);
        Assert.False(rover.canseat(1));

        Vector3 start = rover.rbtransf.position, forward = rover.rbtransf.forward;
        g.hold(KeyCode.W, 10);
        Assert.True(Vector3.Dot(rover.rbtransf.position - start, forward) > 1f, "rover at " + rover.rbtransf.position + " from " + start);
        Assert.True((p.transf.position - seat.position).magnitude < 0.01f);

        g.press(KeyCode.F);
        Assert.Equal(2, p.magboots);
        Assert.Null(p.drivevehicle);
        Assert.True(rover.canseat(1));
        Assert.Empty(g.errors);
    }
}
