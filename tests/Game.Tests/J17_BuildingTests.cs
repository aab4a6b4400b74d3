using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// J17: building blocks with the ghost (PLAYER_Control.processbuilding), SHIP_Control.spawncube/loadcube/destroycube and their sync.
public class J17_BuildingTests
{
    static T field<T>(object o, string name) => (T)typeof(PLAYER_Control).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);

    // a host with its player in the ship, holding build items in an empty belt slot
    static SHIP_Control hostholding(TestGame g, string item, int count)
    {
        g.hostgame();
        g.step(5);
        g.press(KeyCode.Alpha2);
        g.plctrl.giveitem(item, count, true, true);
        return g.game.ships[0];
    }

    [Fact]
    public void APlayerBuildsBlocksWhereTheGhostStandsAndClientsAreTold()
    {
        using var g = new TestGame();
        SHIP_Control s = hostholding(g, "b_battery", 2);
        int batteries = s.blockcount[10];

        foreach (int x in new[] { 0, 1 })
        {
            g.standlook(s, new Vector3(x, 0, 2.5f), new Vector3(x, -0.5f, 1));//down at the deck, a step ahead
            if (x == 1) g.press(KeyCode.Mouse1);//turn the ghost a quarter round x
            Assert.True(field<bool>(g.plctrl, "canplace"));
            Assert.Equal(new Vector3(x, 0, 1), field<GameObject>(g.plctrl, "buildobject").transform.localPosition);
            g.press(KeyCode.Mouse0);
        }

        Assert.Equal(batteries + 2, s.blockcount[10]);
        Assert.Equal(new[] { new Vector3(0, 0, 1), new Vector3(1, 0, 1) }, s.blocksbytype[10].Keys.Skip(batteries).Select(i => s.cubes[i].cube.transform.localPosition));
        Assert.Equal(0, g.plctrl.inv[1][2].type);
        Assert.Equal(15000, s.gridid[0].maxstore);//each battery stores 5000 aux
        Assert.Equal(90, Mathf.RoundToInt(s.cubes[s.blocksbytype[10].Keys.Last()].cube.transform.localEulerAngles.x));
        Assert.Equal(new[] { "-1,10|0,0,1,0", "-1,10|1,0,1,1" }, g.client.of<Msg_12_Spawnblock>().Select(m => m.comp));
        Assert.Equal(15000, g.client.of<Msg_23_Updshipstats>().Last().change[0].values[3]);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void ASecondSingleInstanceBlockAndABlockOutsideTheShipAreRefused()
    {
        using var g = new TestGame();
        SHIP_Control s = hostholding(g, "b_computercore", 1);
        Assert.Equal(1, s.blockcount[42]);

        //inside, but the ship has its computer core already
        g.standlook(s, new Vector3(0, 0, 2.5f), new Vector3(0, -0.5f, 1));
        Assert.True(field<bool>(g.plctrl, "canplace"));
        g.press(KeyCode.Mouse0);
        Assert.Equal(1, s.blockcount[42]);
        Assert.True(g.popup("<color=red>Only one instance of this block.</color>"));

        //outside: under the ship, looking up at its hull (the ghost's last try, by the head, stays clear of the body)
        g.standlook(s, new Vector3(0, -3.65f, 0), new Vector3(0, -0.5f, 1));
        Assert.False(field<bool>(g.plctrl, "canplace"));
        Assert.Equal("<color=red>Can't build outside</color> the ship.", field<string>(g.plctrl, "buildprint"));
        g.press(KeyCode.Mouse0);

        Assert.Equal(1, s.blockcount[42]);
        Assert.Equal(g.datactrl.itemdata["b_computercore"].index, g.plctrl.inv[1][2].type);
        Assert.Empty(g.client.of<Msg_12_Spawnblock>());
        Assert.Empty(g.errors);
    }

    [Fact]
    public void AClientsBlockAndItsDismantlingReachTheHostAndAreHandedOnOnce()
    {
        using var g = new TestGame();
        g.hostgame();
        g.step(5);
        SHIP_Control s = g.game.ships[0];
        var warnings = new List<string>();
        Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Warning) warnings.Add(text); };
        int boxes = s.blockcount[5];

        g.fromclient(new Msg_12_Spawnblock { shipid = 0, comp = "-1,5|2,0,-2,0", parameters = new string[8] });
        g.fromclient(new Msg_12_Spawnblock { shipid = 0, comp = "-1,5|2,0,2,1", parameters = new string[8] });
        Assert.Equal(boxes + 2, s.blockcount[5]);
        int index = s.blocksbytype[5].Keys.Last();
        Assert.Equal(new Vector3(2, 0, 2), s.cubes[index].cube.transform.localPosition);
        Assert.Equal(11, s.storeinv[index].Length - 1);//a cargo box's slots
        Assert.Equal(new[] { "-1,5|2,0,-2,0", "-1,5|2,0,2,1" }, g.client.of<Msg_12_Spawnblock>().Select(m => m.comp));

        var dismantle = new Msg_37_Editcube { shipid = 0, foundindex = index, type = "dismantle", faction = 1 };
        g.fromclient(dismantle);
        Assert.Equal(boxes + 1, s.blockcount[5]);
        Assert.False(s.cubes[index].inuse);
        Assert.False(s.storeinv.ContainsKey(index));

        //the same request again finds nothing to dismantle
        g.fromclient(dismantle);
        Assert.Equal(boxes + 1, s.blockcount[5]);
        Assert.Contains("Invalid block2 id:" + index, warnings);
        Assert.Equal(2, g.client.of<Msg_37_Editcube>().Count);
        Assert.Empty(g.errors);
    }
}
