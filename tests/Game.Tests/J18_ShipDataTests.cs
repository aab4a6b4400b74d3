using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// J18: ships from a Data_Shipclass design, and SHIP_Control.saveship / loadgridssystemsblocks / spawnhull giving the same ship back.
public class J18_ShipDataTests
{
    // a hit on the ship's hull (a point in ship space), as a client reports a collision
    static void collision(TestGame g, SHIP_Control s, Vector3 local, int speed)
    {
        Vector3 p = s.transf.TransformPoint(local);
        g.fromclient(new Msg_30_Shipcmd { shipid = s.shipid, cmd = "collission", value = speed, design = Mathf.RoundToInt(p.x) + "|" + Mathf.RoundToInt(p.y) + "|" + Mathf.RoundToInt(p.z) + "|0|0" });
    }

    [Fact]
    public void ASavedShipLoadsBackWithItsBlocksGridsSystemsStoresBreachesAndHull()
    {
        var g = new TestGame();
        g.hostgame();
        g.step(5);
        SHIP_Control s = g.game.ships[0];
        //a client builds two cargo boxes, fills one, switches the energy console on and the targeting computer off; the hull takes two hits
        g.fromclient(new Msg_12_Spawnblock { shipid = 0, comp = "-1,5|2,0,-2,0", parameters = Enumerable.Repeat("", 8).ToArray() });
        g.fromclient(new Msg_12_Spawnblock { shipid = 0, comp = "-1,5|2,0,2,8", parameters = Enumerable.Repeat("", 8).ToArray() });
        int box = s.blocksbytype[5].Keys.Last();
        int plate = g.datactrl.itemdata["ironplate"].index;
        g.fromclient(new Msg_24_Upshipdinv { shipid = 0, blockid = box, cargosize = 11, doinv = true, inv = "1," + plate + ",7!4," + plate + ",30" });
        g.fromclient(new Msg_17_Sendpress { shipid = 0, blockid = 13, buttonid = 0, buttontype = 1 });//the energy console's power
        g.fromclient(new Msg_17_Sendpress { shipid = 0, blockid = 13, buttonid = 753, buttontype = 1 });
        collision(g, s, new Vector3(3.6f, 0, 1), 150);
        collision(g, s, new Vector3(-3.6f, 2, -2), 50);
        g.step(60);
        Data_Shipclass saved = s.saveship();
        string before = JsonUtility.ToJson(saved);
        g.plctrl.keyupdate("save");//the escape menu's save button

        using var g2 = new TestGame(g.data);
        g2.step(20);
        g2.canvctrl.togglecanvas(16);
        g2.canvctrl.setsave(0);
        g2.canvctrl.startgame();
        g2.step(5);
        SHIP_Control s2 = g2.game.ships[0];

        Assert.Equal(before, JsonUtility.ToJson(s2.saveship()));
        Assert.Equal(s.cubes.Count(c => c.inuse), s2.cubes.Count(c => c.inuse));
        Assert.Contains("^" + box + ",5|2,0,2,8", saved.comps);//turned half round
        Assert.Equal(180, Mathf.RoundToInt(s2.cubes[box].cube.transform.localEulerAngles.y));
        Assert.Equal(new[] { 7, 30 }, new[] { s2.storeinv[box][1].size, s2.storeinv[box][4].size });
        Assert.Equal("16|loot_cargo", saved.storeinv.Split('^')[0]);//the starting cargo keeps its loot until opened
        Assert.Equal((1, 0), (s2.cubes[13].state, s2.systemstats[7, 53]));
        Assert.Equal(s.gridid.Select(x => x.stored), s2.gridid.Select(x => x.stored));
        Assert.Equal(new[] { "150,3,(3.00, 0.00, 1.00)", "50,2,(-3.00, 2.00, -2.00)" }, s2.breaches_list.Select(b => b.damage + "," + b.direction + "," + b.localpos));
        Assert.Equal(("0|-3,-4,7,9|-3,-4,7,9", "-3,0,0,6|", "-3,-4,7,8|", 2), (s2.designtosave, s2.wallstosave, s2.floorstosave, s2.deckheighttosave));
        Assert.Equal(252, s2.shipstats.volume);
        Assert.Empty(g2.errors);
    }

    [Fact]
    public void AShipFileSpawnsWithItsOldGridNamesOneComputerCoreNoCrewAndABadBreachListLogged()
    {
        using var g = new TestGame();
        g.newgame();
        g.step(5);
        Directory.CreateDirectory(Path.Combine(g.data, "Ships"));
        var design = new Data_Shipclass
        {
            shipclass = "oldbarge", shipname = "Old barge", faction = 1, transf = new long[12],
            design = "0|-2,-2,5,5", walls = "", floors = "", deckheight = 2,
            comps = "0,42|-1,0,-1,0^1,42|1,0,-1,0^2,11|-1,0,1,0^3,9|1,0,1,0^4,62|0,0,0,0^5,10|0,0,-2,0",
            grids = "atmo:500|fuel:300|nosuch:5",
            shipsystemstates = "|||||||||",
            breaches = "0|0|150|x|0|10|3",
        };
        File.WriteAllText(Path.Combine(g.data, "Ships", "oldbarge.json"), JsonUtility.ToJson(design));
        g.press(KeyCode.F1);//creative
        g.plctrl.onChatEntered("/spawnship oldbarge nocrew");
        g.step(2);

        SHIP_Control s = g.game.ships.Values.Single(x => x.shipclass == "oldbarge");
        Assert.Equal(1, s.blockcount[42]);
        Assert.Equal(0, s.blockcount[62]);
        Assert.Equal(4, s.cubes.Count(c => c.inuse));
        Assert.Equal((500L, 300L), (s.gridid[g.datactrl.griddata["o2"].id].stored, s.gridid[g.datactrl.griddata["h2"].id].stored));
        Assert.Empty(s.breaches_list);
        Assert.Equal(50, s.shipstats.volume);
        Assert.StartsWith("Error loading breaches for Old barge(Spawned) ", Assert.Single(g.errors));
    }
}
