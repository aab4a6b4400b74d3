using System.Linq;
using UnityEngine;
using Xunit;

// J16 using items: the belt's item used with the mouse buttons (left, right, middle: the tool's three actions),
// consumables, the pistol's reload, shot and damage, the tools on blocks, hull, walls and decks.
public class J16_ItemUseTests
{
    // the stack found in the backpack goes to the belt slot of the key, which is then selected
    static void tobelt(TestGame g, string item, KeyCode key)
    {
        g.press(KeyCode.Tab);
        Hands.hover(g, 2, Hands.slot(g, 2, item));
        g.press(key);
        g.press(KeyCode.Tab);
        g.press(key);
    }
    // the player's head at a point of the ship looking along a direction (both in the ship's space)
    static void aim(TestGame g, Vector3 head, Vector3 direction)
    {
        Transform ship = g.game.ships[0].transf;
        Hands.look(g, ship.TransformPoint(head), ship.TransformDirection(direction));
    }

    [Fact]
    public void ARationEatenFromTheBeltFeedsThePlayer()
    {
        using var g = Hands.start();
        var p = g.plctrl;
        tobelt(g, "foodration", KeyCode.Alpha1);
        g.press(KeyCode.Mouse0);
        Assert.True(Hands.popup(g, "Not hungry."));
        Assert.Equal(3, Hands.count(g, "foodration"));

        p.playerfood = 1000;
        g.press(KeyCode.Mouse0);
        Assert.True(p.playerblock);
        g.step(110);
        Assert.Equal(2, Hands.count(g, "foodration"));
        Assert.InRange(p.playerfood, 1590f, 1600f);
        Assert.False(p.playerblock);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void ConsumablesKeepTheirRulesAndGiveBackWhatTheyLeave()
    {
        using var g = Hands.start();
        var p = g.plctrl;
        tobelt(g, "waterbottle", KeyCode.Alpha1);
        p.playerwater = 50;
        g.press(KeyCode.Mouse0);
        g.step(110);
        Assert.Equal(90, p.playerwater, 0.5f);
        Assert.Equal(2, Hands.count(g, "waterbottle"));
        Assert.Equal(1, Hands.count(g, "emptybottle"));

        // oxygen is for the suit: without one it is refused
        tobelt(g, "oxygencanister", KeyCode.Alpha2);
        g.press(KeyCode.Mouse0);
        Assert.True(Hands.popup(g, "Not wearing a suit."));
        Assert.Equal(2, Hands.count(g, "oxygencanister"));
        Assert.Empty(g.errors);
    }

    [Fact]
    public void ThePistolReloadsFromTheBackpackAndItsShotDamagesAHostileBlock()
    {
        using var g = Hands.start();
        var p = g.plctrl;
        tobelt(g, "pistol", KeyCode.Alpha1);
        Item pistol = p.inv[1][1];
        g.refs.ui.itemfetchstore.onClick.Invoke();// the bullets to the ship's cargo: the magazine is empty and stays so
        g.press(KeyCode.R);
        g.press(KeyCode.Mouse0);
        Assert.Equal(0, pistol.other);
        Assert.Empty(g.game.projectiles);

        // a wreck (another faction) with a cargo box of 40 hp
        Hands.give(g, "bullet33mm", 30);
        g.press(KeyCode.F1);
        p.onChatEntered("/spawnship wreckage1 noai nocrew noloot 0");// of faction 0
        SHIP_Control wreck = g.game.ships.Values.Single(s => s.shipclass == "wreckage1");
        Assert.NotEqual(p.playerfaction, wreck.shipfaction);
        Transform box = wreck.cubes[0].cube.transform;
        Hands.lookat(g, box, 1.5f);
        Assert.Equal((1, wreck.shipid, 0), (p.interact.entitytype, p.interact.entityid, p.interact.blockid));

        g.press(KeyCode.R);
        Assert.Equal(12, pistol.other);
        Assert.Equal(18, Hands.count(g, "bullet33mm"));
        g.step(80);// the reload takes its time
        g.press(KeyCode.Mouse0);
        Assert.Equal(11, pistol.other);
        Assert.True(g.stepuntil(() => wreck.cubes[0].hp < 40, 5));
        Assert.Equal(30, wreck.cubes[0].hp);
        g.step(2);
        Assert.Empty(g.game.projectiles);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void ToolsRepairUpgradeRotateMoveAndDismantleBlocks()
    {
        using var g = Hands.start();
        var p = g.plctrl;
        var ship = g.game.ships[0];
        Hands.give(g, "plasmawelder", 1);
        Hands.give(g, "drilltool", 1);
        tobelt(g, "screwdriver", KeyCode.Alpha3);
        tobelt(g, "drilltool", KeyCode.Alpha2);
        tobelt(g, "plasmawelder", KeyCode.Alpha1);
        Run_Comp lamp = ship.cubes[20], box = ship.cubes[16];

        // the welder's left button repairs
        ship.editcube(20, "damage", 60, 0, 0, true, 0);
        Hands.lookat(g, lamp.cube.transform, 1.2f);
        Hands.hold(g, KeyCode.Mouse0, 25);
        Assert.Equal(100, lamp.hp);
        // its middle button upgrades the cargo box to a container: 3 iron plates, refused without them
        Hands.lookat(g, box.cube.transform, 1.2f);
        Hands.hold(g, KeyCode.Mouse2, 5);
        Assert.True(Hands.popup(g, "<color=red>Missing</color> ingredient:(<color=red>0/3</color>) Iron plate"));
        Hands.give(g, "ironplate", 4);
        Hands.hold(g, KeyCode.Mouse2, 30);
        Assert.Equal("container", g.datactrl.blockiddata[box.type].identifier);
        Assert.Equal(1, Hands.count(g, "ironplate"));

        // the screwdriver's middle button turns the lamp, the drill's moves it up, the drill's left button takes it apart
        Hands.lookat(g, lamp.cube.transform, 1.2f);
        g.press(KeyCode.Alpha3);
        Hands.hold(g, KeyCode.Mouse2, 70);
        Assert.Equal(90f, lamp.cube.transform.localEulerAngles.y, 0.01f);
        g.press(KeyCode.Alpha2);
        Hands.hold(g, KeyCode.Mouse2, 25);
        Assert.Equal(new Vector3(0, 3, 0), lamp.cube.transform.localPosition);
        Hands.lookat(g, lamp.cube.transform, 1.2f);
        Hands.hold(g, KeyCode.Mouse0, 25);
        Assert.False(lamp.inuse);
        Assert.Equal(2, Hands.count(g, "ironplate"));// its dismantle recipe
        Assert.Empty(g.errors);
    }

    [Fact]
    public void HullDeckAndWallToolsEditTheShipAndTheWelderFixesABreach()
    {
        using var g = Hands.start();
        var p = g.plctrl;
        var ship = g.game.ships[0];
        Hands.give(g, "hulltool", 1);
        Hands.give(g, "decktool", 1);
        Hands.give(g, "patchplates", 2);
        tobelt(g, "welder", KeyCode.Alpha3);
        tobelt(g, "decktool", KeyCode.Alpha2);
        tobelt(g, "hulltool", KeyCode.Alpha1);
        string design = ship.designtosave;

        // the hull on the right: the right button takes a piece away (its plate back), the left puts it back
        aim(g, new Vector3(2.3f, 0.5f, 1.5f), Vector3.right);
        Assert.Equal((1, 5), (p.interact.entitytype, p.interact.type));
        Hands.hold(g, KeyCode.Mouse1, 40);
        Assert.NotEqual(design, ship.designtosave);
        Assert.Equal(1, Hands.count(g, "hullplate"));
        g.step(2);
        Hands.hold(g, KeyCode.Mouse0, 40);
        Assert.Equal(design, ship.designtosave);
        Assert.Equal(0, Hands.count(g, "hullplate"));

        // the deck tool: the middle button takes a piece of wall away, the right one a piece of the deck above
        g.press(KeyCode.Alpha2);
        aim(g, new Vector3(-1f, 0.8f, -0.5f), Vector3.forward);
        Assert.Equal((1, 3), (p.interact.entitytype, p.interact.type));
        Hands.hold(g, KeyCode.Mouse2, 70);
        Assert.Equal("-3,0,0,1,-1,0,0,4|", ship.wallstosave);
        aim(g, new Vector3(-1f, 0.8f, -1.5f), Vector3.up);
        Assert.Equal((1, 4), (p.interact.entitytype, p.interact.type));
        Hands.hold(g, KeyCode.Mouse1, 40);
        Assert.Equal("-3,-4,2,8,0,-4,4,8,-1,-4,1,2,-1,-1,1,5|", ship.floorstosave);
        Assert.Equal(1, Hands.count(g, "hullplate"));
        Assert.Equal(1, Hands.count(g, "ironplate"));

        // a breach: the welder's right button patches it with two patch plates
        Assert.Equal("ok", ship.spawncube(165, -1, 1, 0, 1, 0, 0, 0, true));
        Run_Comp breach = ship.cubes.Last(c => c != null && c.inuse && c.type == 165);
        g.press(KeyCode.Alpha3);
        Hands.lookat(g, breach.cube.transform, 1.2f, -ship.transf.forward);
        Hands.hold(g, KeyCode.Mouse1, 70);
        Assert.False(breach.inuse);
        Assert.Equal(0, Hands.count(g, "patchplates"));
        Assert.Empty(g.errors);
    }
}
