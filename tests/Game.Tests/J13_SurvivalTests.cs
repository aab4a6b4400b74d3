using System;
using System.Linq;
using UnityEngine;
using Xunit;

// J13: the player's survival stats over time (PLAYER_Control.playerstatus), what restores them, death and respawn
public class J13_SurvivalTests
{
    static TestGame play()
    {
        var g = new TestGame();
        g.step(5);
        g.refs.menu.playername.onEndEdit.Invoke("Ann");
        g.newgame();
        g.closeoverlay();
        g.step(5);
        return g;
    }

    [Fact]
    public void NeedsDropWithTime()
    {
        using var g = play();
        PLAYER_Control p = g.plctrl;
        float food = p.playerfood, water = p.playerwater, sleep = p.playersleep, toilet = p.playertoilet;

        g.step(250);

        Assert.InRange(food - p.playerfood, 2.3f, 2.5f);
        Assert.InRange(water - p.playerwater, 0.13f, 0.15f);
        Assert.InRange(sleep - p.playersleep, 0.06f, 0.08f);
        Assert.InRange(toilet - p.playertoilet, 0.13f, 0.15f);
        Assert.Equal(100f, p.playerhealth);
        Assert.Equal(100f, p.playermorale);
        Assert.Empty(g.errors);
    }

    static int count(TestGame g, string item)
    {
        int type = g.datactrl.itemdata[item].index, n = 0;
        foreach (Item[] set in g.plctrl.inv) if (set != null) foreach (Item i in set) if (i.type == type) n += i.size;
        return n;
    }

    // the pointer on the backpack's slot that holds the item
    static void hover(TestGame g, string item)
    {
        int slot = System.Array.FindIndex(g.plctrl.inv[2], i => i.type == g.datactrl.itemdata[item].index);
        g.refs.ui.backpacktemplate.transform.parent.GetChild(slot).GetComponent<UnityEngine.EventSystems.EventTrigger>().OnPointerEnter(null);
    }

    [Fact]
    public void FoodAndWaterRestoreTheirNeedsOnceEatenButNotWhenFull()
    {
        using var g = play();
        PLAYER_Control p = g.plctrl;
        g.press(KeyCode.Tab);
        Assert.True(p.interact.isinteracting);
        int rations = count(g, "foodration");

        hover(g, "foodration");
        g.press(KeyCode.Mouse2);
        Assert.True(g.popup("Not hungry."));
        Assert.Equal(rations, count(g, "foodration"));

        g.press(KeyCode.F1);
        g.say("/halfstats");
        Assert.True(p.interact.isinteracting);
        hover(g, "foodration");
        g.press(KeyCode.Mouse2);
        g.step(110);
        Assert.Equal(rations - 1, count(g, "foodration"));
        Assert.InRange(p.playerfood, 1890f, 1900f);
        Assert.InRange(p.playermorale, 51.9f, 52f);

        hover(g, "waterbottle");
        g.press(KeyCode.Mouse2);
        g.step(110);
        Assert.InRange(p.playerwater, 89.5f, 90f);
        Assert.Equal(1, count(g, "emptybottle"));
        Assert.Empty(g.errors);
    }

    // a part of the first block of a type on the player's ship
    static Transform part(TestGame g, int blocktype, string name)
    {
        SHIP_Control ship = g.game.ships[0];
        foreach (var c in ship.cubes) if (c != null && c.cube != null && c.cube.name.EndsWith("-" + blocktype)) return c.cube.GetComponentsInChildren<Transform>(true).First(t => t.name == name);
        return null;
    }

    [Fact]
    public void TheToiletEmptiesTheNeedOnlyWhenThereIsOne()
    {
        using var g = play();
        PLAYER_Control p = g.plctrl;
        g.press(KeyCode.F1);
        g.flyto(g.game.ships[0].transf.TransformPoint(new Vector3(-2f, 0f, -1.8f)));
        g.lookat(part(g, 71, "SUBCOMP-160").position);
        Assert.True(p.interact.subcompid == 160, "at " + p.transf.localPosition + " on " + p.interact.blocktype + "/" + p.interact.subcompid);

        g.press(KeyCode.F);
        Assert.True(g.popup("I don't feel like it right now."));
        g.say("/halfstats");
        g.press(KeyCode.F);
        Assert.InRange(p.playertoilet, 99.9f, 100f);
        Assert.True(g.popup("<color=#32CD32>That felt good</color>"));
        Assert.Empty(g.errors);
    }

    [Fact]
    public void TheBedRestoresSleepWhileThePlayerLiesInIt()
    {
        using var g = play();
        PLAYER_Control p = g.plctrl;
        g.press(KeyCode.F1);
        g.say("/halfstats");
        g.flyto(g.game.ships[0].transf.TransformPoint(new Vector3(-2f, 2f, -1.8f)));
        g.lookat(part(g, 30, "SUBCOMP-100").position);
        Assert.True(p.interact.subcompid == 100, "at " + p.transf.localPosition + " on " + p.interact.blocktype + "/" + p.interact.subcompid);
        g.press(KeyCode.F);
        Assert.Equal(5, p.magboots);
        Assert.Equal(30, p.seatblocktype);
        //lying on it
        Assert.True(Vector3.Angle(p.transf.up, g.game.ships[0].transf.up) > 80f);
        float sleep = p.playersleep, morale = p.playermorale;

        g.step(100);
        Assert.Equal(0, p.dockedidship);
        Assert.InRange(p.playersleep - sleep, 0.95f, 1.05f);
        Assert.InRange(p.playermorale - morale, 0.03f, 0.05f);
        //no driving from a bed
        g.press(KeyCode.Tab);
        Assert.Equal(5, p.magboots);
        Assert.False(p.interact.isinteracting);
        g.press(KeyCode.F);
        Assert.Equal(1, p.magboots);
        sleep = p.playersleep;
        g.step(100);
        Assert.True(p.playersleep < sleep);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void WithoutAirThePlayerSuffocatesDiesAndComesBackAtTheShip()
    {
        using var g = play();
        PLAYER_Control p = g.plctrl;
        SHIP_Control ship = g.game.ships[0];
        g.press(KeyCode.F1);
        g.say("/halfstats");
        g.say("/cleargrids o2");
        Assert.True(g.stepuntil(() => p.playershipoxygen == 0, 100));
        //in creative flight nothing hurts
        g.press(KeyCode.F2);
        g.step(60);
        Assert.Equal(50f, p.playerhealth);
        g.press(KeyCode.F2);

        Assert.True(g.stepuntil(() => g.chat().Contains("Ann died (suffocation)."), 3000), "health " + p.playerhealth + " o2 " + p.playershipoxygen + " mags " + p.magboots + " chat " + string.Join("|", g.chat()));
        Assert.Equal(100f, p.playerhealth);
        Assert.True(p.playerfood >= 1300f && p.playerwater >= 50f && p.playersleep >= 50f && p.playertoilet >= 50f && p.playermorale >= 50f);
        Assert.True((p.transf.position - ship.getplspawnpos().getVector3()).magnitude < 0.1f);
        Assert.Equal(0, p.dockedidship);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void TheSuitDockAssemblesAndRefillsTheSuitThatKeepsThePlayerBreathing()
    {
        using var g = play();
        PLAYER_Control p = g.plctrl;
        g.press(KeyCode.F1);
        g.flyto(g.game.ships[0].transf.TransformPoint(new Vector3(-2.9f, 0f, 0.2f)));
        Transform store = part(g, 22, "SUBCOMP-190"), take = part(g, 22, "SUBCOMP-200");
        g.lookat(store.position);
        Assert.True(p.interact.subcompid == 190, "at " + p.transf.localPosition + " on " + p.interact.blocktype + "/" + p.interact.subcompid);
        g.press(KeyCode.F);
        Assert.True(g.popup("<color=#32CD32>Space Suit</color> assembled"));
        Assert.Equal(0, count(g, "suitmk1"));
        Assert.False(p.suiton);
        //the dock fills the suit from the ship's oxygen every 3 s
        g.step(160);
        g.lookat(take.position);
        Assert.True(p.interact.subcompid == 200, "at " + p.transf.localPosition + " on " + p.interact.blocktype + "/" + p.interact.subcompid);
        g.press(KeyCode.F);
        Assert.True(p.suiton);
        Assert.True(p.playersuitoxygen >= 54f, "suit o2 " + p.playersuitoxygen);
        //in the ship's air the suit's own is kept
        float o2 = p.playersuitoxygen;
        g.step(50);
        Assert.Equal(o2, p.playersuitoxygen);

        //no air in the ship: the suit's is breathed; a canister fills it up
        g.say("/cleargrids o2");
        Assert.True(g.stepuntil(() => p.playershipoxygen == 0, 100));
        g.press(KeyCode.Tab);
        hover(g, "oxygencanister");
        g.press(KeyCode.Mouse2);
        g.step(110);
        Assert.True(p.playersuitoxygen > 900f, "suit o2 " + p.playersuitoxygen);
        o2 = p.playersuitoxygen;
        float health = p.playerhealth;
        g.step(100);
        Assert.InRange(o2 - p.playersuitoxygen, 1.9f, 2.1f);
        Assert.Equal(health, p.playerhealth);

        //back on the dock
        g.press(KeyCode.Tab);
        g.lookat(store.position);
        g.press(KeyCode.F);
        Assert.False(p.suiton);
        Assert.Equal(0f, p.playersuitoxygen);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void UnmetNeedsLowerMoraleHungerAndThirstHurtUntilDeath()
    {
        using var g = play();
        PLAYER_Control p = g.plctrl;
        //long without food and water
        p.playerfood = 0;
        p.playerwater = 0;
        float health = p.playerhealth, morale = p.playermorale;
        Assert.True(g.stepuntil(() => p.playerhealth < health, 3000));//hurt once the start's 5 s of grace are over
        health = p.playerhealth;
        morale = p.playermorale;
        g.step(100);
        Assert.InRange(health - p.playerhealth, 0.99f, 1.01f);
        Assert.InRange(morale - p.playermorale, 0.079f, 0.081f);

        p.playerhealth = 0.5f;
        g.step(60);
        Assert.Contains("Ann died (starvation).", g.chat());
        Assert.Equal(100f, p.playerhealth);
        Assert.InRange(p.playerfood, 1299f, 1300f);
        Assert.InRange(p.playerwater, 49.9f, 50f);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void AGuestsStatsReachTheHostWhenTheirRoundedValuesChange()
    {
        using var p = new GamePair("ChatPeerGame");
        dynamic host = p.host, guest = p.guest;
        p.crew();
        p.until(() => ((string)guest.stats).StartsWith("2599,"), "the guest's stats");
        p.until(() => host.record("Guesty") == guest.stats, "the stats on the host");
        Assert.StartsWith("2599,100,100,", (string)host.record("Guesty"));
        Assert.Equal("", host.errors + guest.errors);
    }
}
