using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J19: ship grids per tick (calculateupkeep, consumepower, Msg_23), console buttons (updatebutton), refill, airtightness and
// oxygen, the desync fix (Msg_5).
public class J19_PowerTests
{
    // a host with its player standing in its ship
    static SHIP_Control host(TestGame g)
    {
        g.hostgame();
        g.step(5);
        return g.game.ships[0];
    }

    // the player switches the energy console on (its power button at ship 1,0.3,-3.483)
    static void console(TestGame g, SHIP_Control s)
    {
        g.standlook(s, new Vector3(1, 0, -4.2f), new Vector3(1, 0.3f, -3.483f));
        g.press(KeyCode.Mouse0);
        g.step(10);
    }

    static long[] values(Grid x) => new[] { x.gen, x.cons, x.stored, x.maxstore };

    [Fact]
    public void GridsChangeEachSecondAndTheEnergyConsoleSwitchesTheTargetingComputer()
    {
        using var g = new TestGame();
        SHIP_Control s = host(g);
        Grid aux = s.gridid[0], o2 = s.gridid[4];
        Assert.Equal(0, g.plctrl.dockedidship);
        //generator 100 in; computer core 5 and 10 more while targeting (7,53) is on, lamps, lift, ... out; the player breathes 3
        Assert.Equal(new long[] { 100, 31, 4000, 5000 }, values(aux));
        Assert.Equal(new long[] { 0, 3, 15000, 20000 }, values(o2));

        g.step(150);
        Assert.Equal(4000 + 3 * 69, aux.stored);
        Assert.Equal(15000 - 3 * 3, o2.stored);
        Assert.Equal(new long[] { 100, 31, 4207, 5000 }, g.client.of<Msg_23_Updshipstats>().Last().change[0].values.Take(4));

        //the energy console (ship 1,0,-3, its front to -z): power button, then 753
        console(g, s);
        g.client.got.Clear();
        g.standlook(s, new Vector3(0.7f, 0, -4.2f), new Vector3(0.7f, 0.5f, -3.483f));
        Assert.Equal(753, g.plctrl.interact.buttonid);
        g.press(KeyCode.Mouse0);
        Assert.Equal(0, s.systemstats[7, 53]);
        Assert.Equal(21, aux.cons);
        Assert.Equal(753, g.client.of<Msg_17_Sendpress>().Single().buttonid);
        Assert.Equal(21, g.client.of<Msg_23_Updshipstats>().Single().change[0].values[1]);
        g.step(50);
        Assert.Equal(4207 + 79, aux.stored);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void CanistersRefillTheOxygenTankUntilItIsFullAndCreativeFillsAndVentsGridsByName()
    {
        using var g = new TestGame();
        SHIP_Control s = host(g);
        Grid water = s.gridid[3], o2 = s.gridid[4];
        g.step(10);
        g.press(KeyCode.Alpha2);//an empty belt slot
        g.plctrl.giveitem("oxygencanister", 3, true, true);
        g.standlook(s, new Vector3(-2, 0, 2), new Vector3(-3, 0, 2));//the oxygen tank
        //each second the player breathes 3 and the host sends the change
        int ticks() => g.client.of<Msg_23_Updshipstats>().Count;
        long before = o2.stored;
        g.client.got.Clear();
        g.press(KeyCode.F);
        g.step(20);
        g.press(KeyCode.F);
        Assert.Equal(1, g.plctrl.inv[1][2].size);
        g.step(50);
        Assert.Equal(before + 200 - 3 * ticks(), o2.stored);

        g.press(KeyCode.F1);//creative
        g.client.got.Clear();
        g.plctrl.onChatEntered("/fillgrids o2");
        g.plctrl.onChatEntered("/cleargrids water");
        g.plctrl.onChatEntered("/fillgrids nosuch");
        g.step(50);
        Assert.Equal(o2.maxstore - 3 * ticks(), o2.stored);
        Assert.Equal(0, water.stored);
        Text last = g.refs.ui.texting.transform.parent.GetComponentsInChildren<Text>().Last();
        Assert.Equal("<color=red>ERROR</color>: Invalid grid name nosuch", last.text);

        //no room for a whole canister
        g.press(KeyCode.F);
        g.step(50);
        Assert.Equal(1, g.plctrl.inv[1][2].size);
        Assert.Equal(o2.maxstore - 3 * ticks(), o2.stored);
        Assert.True(g.popup("<color=yellow>Already at full.</color>"));
        Assert.Empty(g.errors);
    }

    [Fact]
    public void AnOpenBreachLetsTheAirOutUntilItIsRepaired()
    {
        using var g = new TestGame();
        SHIP_Control s = host(g);
        g.standlook(s, new Vector3(-2, 2, -3), new Vector3(-2, 3, 0));//upstairs, away from where the hull will break
        g.step(30);
        Vector3 head() => g.refs.pl.head.position;
        Assert.True(s.airtight);
        Assert.Equal(1001100, s.isposinside(head()));//deck 1, full pressure
        Assert.Equal(1080, g.plctrl.playershipoxygen);

        Vector3 p = s.transf.TransformPoint(new Vector3(3.6f, 0, 1));
        g.fromclient(new Msg_30_Shipcmd { shipid = 0, cmd = "collission", value = 400, design = Mathf.RoundToInt(p.x) + "|" + Mathf.RoundToInt(p.y) + "|" + Mathf.RoundToInt(p.z) + "|0|0" });
        g.step(30);
        Assert.False(s.airtight);
        Assert.Equal(400, g.client.of<Msg_58_SpawnBreach>().Single().amount);
        Assert.Equal(0, s.gridid[4].cons);
        Assert.Equal(1001000, s.isposinside(head()));
        Assert.Equal(0, g.plctrl.playershipoxygen);

        //a client welds it shut
        g.fromclient(new Msg_57_EditBreach { shipid = 0, breachid = 0, amount = 400 });
        g.step(60);
        Assert.True(s.airtight);
        Assert.Empty(s.breaches_list);
        Assert.Equal(3, s.gridid[4].cons);
        Assert.Equal(1080, g.plctrl.playershipoxygen);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void TheHostSendsTheSwitchesEverySevenSecondsAndAClientThatDriftedIsSetRight()
    {
        using var g = new TestGame();
        SHIP_Control s = host(g);
        var logs = new List<string>();
        Application.logMessageReceived += (text, stack, type) => logs.Add(text);
        g.stepuntil(() => g.client.of<Msg_5_FixDesync>().Count > 0, 400);
        int[] on = Enumerable.Range(100, 800).Where(b => s.systemstats[b / 100, b % 100] == 1).ToArray();
        Msg_5_FixDesync msg = g.client.of<Msg_5_FixDesync>().Single();
        Assert.Equal(new[] { 0 }.Concat(on).Append(-1), msg.values);
        Assert.Contains(753, msg.values);

        //a client's copy of the ship that missed a switch: this game's ship plays it (targeting turned off after the message),
        //the message goes through the client's side of the network code (NETWORK_Control.processmsg5cl, syncstates)
        console(g, s);
        g.standlook(s, new Vector3(0.7f, 0, -4.2f), new Vector3(0.7f, 0.5f, -3.483f));
        g.press(KeyCode.Mouse0);
        Assert.Equal(0, s.systemstats[7, 53]);
        byte[] data = Utils.serializeNetMsg(msg, true);
        g.netctrl.decodemessageclient(data, data.Length, 0);
        Assert.Equal(1, s.systemstats[7, 53]);
        Assert.Equal(31, s.gridid[0].cons);
        Assert.Equal(new[] { "Fixed desync Drifter 7 53 0>1 should be:1 success:True" }, logs.Where(l => l.StartsWith("Fixed desync")));
        Assert.Empty(g.errors);
    }
}
