using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J27: items lying in space (GAME_Control.spawnitem, removeitem; Msg_19) and the map markers (spawnmarker, removemarker,
// the marker actions when a player reaches one; Msg_43).
public class J27_SpaceItemTests
{
    static Vec3 insector(TestGame g, Transform t) => new Vec3(t.position) - g.game.getunivcoord();
    static void walk(TestGame g, Vector3 by) { g.plctrl.transf.position += by; g.refs.pl.rb.position = g.plctrl.transf.position; }

    [Fact]
    public void ItemsDroppedInSpaceFloatThereUntilPickedUp()
    {
        using var g = J26_AsteroidTests.play();
        SpaceHands.spacewalk(g);
        Assert.Equal(-1, g.plctrl.dockedidship);
        int ore = g.datactrl.itemdata["ironore"].index, food = g.datactrl.itemdata["foodration"].index;
        int ores = SpaceHands.count(g, "ironore"), foods = SpaceHands.count(g, "foodration");
        SpaceHands.drop(g, "ironore");
        SpaceHands.drop(g, "foodration");
        Assert.Equal((0, 0), (SpaceHands.count(g, "ironore"), SpaceHands.count(g, "foodration")));
        Assert.Equal(new[] { (ore, ores), (food, foods) }, g.game.items.Values.Select(i => (i.p1, i.p2)));
        foreach (Active_Items i in g.game.items.Values)
        {
            Assert.Equal(-1, i.parent);
            Assert.False(i.isore);
            Assert.Equal("ITEM-" + i.id, i.obj.name);
            Assert.Equal("ITEMCHUNK-0", i.obj.transform.parent.name);//one chunk for the items within 2 km
            Assert.True((i.obj.transform.position - g.refs.pl.head.position).magnitude < 0.5f);
        }

        for (int n = 0; n < 2; n++) SpaceHands.pickup(g, g.game.items.Keys.First());//they lie together: the one the ray meets first
        Assert.Empty(g.game.items);
        Assert.Equal((ores, foods), (SpaceHands.count(g, "ironore"), SpaceHands.count(g, "foodration")));

        // what does not fit in the hands is dropped; with full hands the interact key leaves an item where it is
        g.plctrl.giveitem("ironore", 5000);
        Active_Items extra = Assert.Single(g.game.items.Values);
        Assert.Equal(ore, extra.p1);
        int held = SpaceHands.count(g, "ironore");
        SpaceHands.pickup(g, extra.id);
        Assert.True(g.game.items.ContainsKey(extra.id));
        Assert.Equal(held, SpaceHands.count(g, "ironore"));
        Assert.Empty(g.errors);
    }

    [Fact]
    public void FarItemsAreHiddenAndItemsAndMarkersAreKeptWithTheSector()
    {
        using var g = J26_AsteroidTests.play("drift");
        SpaceHands.spacewalk(g);
        SpaceHands.drop(g, "ironore");
        Active_Items item = Assert.Single(g.game.items.Values);
        Transform chunk = item.obj.transform.parent;
        Vec3 at = insector(g, item.obj.transform);

        // 6 km off the chunk is hidden, back near it shows again
        walk(g, new Vector3(6000, 0, 0));
        Assert.True(g.stepuntil(() => !chunk.gameObject.activeSelf, 60));
        walk(g, new Vector3(-6000, 0, 0));
        Assert.True(g.stepuntil(() => chunk.gameObject.activeSelf, 60));

        Active_Marker beacon = Assert.Single(g.game.markers.Values);
        string marker = beacon.name + ";" + beacon.image + ";" + beacon.action + ";" + beacon.dist + ";" + insector(g, beacon.transf).getVector3();
        g.refs.ui.escbuton3.GetComponent<Button>().onClick.Invoke();//save
        g.refs.ui.btn_esc_exitnosave.onClick.Invoke();
        g.step(2);
        g.canvctrl.togglecanvas(16);
        g.refs.menu.savetemplate.transform.parent.GetChild(1).GetChild(1).GetComponent<Button>().onClick.Invoke();
        g.canvctrl.startgame();
        g.step(5);

        Active_Items back = Assert.Single(g.game.items.Values);
        Assert.Equal((item.p1, item.p2, -1), (back.p1, back.p2, back.parent));
        Assert.True((insector(g, back.obj.transform) - at).getVector3().magnitude < 0.01f);
        beacon = Assert.Single(g.game.markers.Values);
        Assert.Equal(marker, beacon.name + ";" + beacon.image + ";" + beacon.action + ";" + beacon.dist + ";" + insector(g, beacon.transf).getVector3());
        Assert.Empty(g.errors);
    }

    [Fact]
    public void AMissionBeaconEndsItsObjectiveAndTheStationBeaconBringsItsStation()
    {
        using var g = J26_AsteroidTests.play();
        Active_Marker station = Assert.Single(g.game.markers.Values);
        Assert.StartsWith("Cyblu Station ", station.name);
        Assert.Equal("spacestation^2^" + station.name, station.action);//shipclass^faction^name of the ships it brings
        Assert.Equal(30000, station.dist);

        // a mission's beacon 1200 m off; within its 200 m the reach objective is done and the beacon goes
        g.press(KeyCode.F1);
        SpaceHands.spacewalk(g);
        g.say("/givemission m_reach");
        Active_Marker beacon = g.game.markers.Values.Single(m => m != station);
        Assert.Equal(("Signal beacon", "b_beacon", 200L), (beacon.name, beacon.image, beacon.dist));
        Assert.InRange((beacon.transf.position - g.plctrl.transf.position).magnitude, 1190f, 1210f);
        MissionActive mission = g.game.missions.Values.Single(m => m.identifier == "m_reach");
        SHIP_Control ship = g.game.ships[0];
        ship.networkcommand("settargetmarker", beacon.id);
        Assert.Equal((20, beacon.id), (ship.targettype, ship.targetid));
        walk(g, (beacon.transf.position - g.plctrl.transf.position) * 0.8f);//240 m short
        g.step(60);
        Assert.Equal(2, g.game.markers.Count);
        walk(g, (beacon.transf.position - g.plctrl.transf.position) * 0.5f);
        Assert.True(g.stepuntil(() => !g.game.markers.ContainsKey(beacon.id), 60));
        Assert.True(mission.objectives[30].finished);
        Assert.Equal((0, -1), (ship.targettype, ship.targetid));//the ship that had it as target lets go

        // a word of a marker's action takes the player there: the station comes; a word of none leaves him
        Vector3 here = g.plctrl.transf.position;
        g.say("/tp nowhere");
        Assert.Equal(here, g.plctrl.transf.position);
        Assert.Equal("Could not find spawn position.", g.chat().Last());
        int ships = g.game.ships.Count;
        g.say("/tp spacestation");
        Assert.True((g.plctrl.transf.position - station.transf.position).magnitude < 0.01f);
        Assert.True(g.stepuntil(() => g.game.markers.Count == 0, 60));
        Assert.Equal(ships + 1, g.game.ships.Count);
        SHIP_Control s = g.game.ships.Values.Last();
        Assert.Equal(("spacestation", 2, station.name), (s.shipclass, s.shipfaction, s.shipname));
        Assert.Empty(g.errors);
    }

    [Fact]
    public void TheGuestAndTheHostSeeEachOthersItemsAndTheBeacons()
    {
        using var p = new GamePair("SpacePeer");
        dynamic host = p.host, guest = p.guest;
        p.crew();
        Assert.Equal((string)host.markers, (string)guest.markers);//the station beacon, from the sector sent at the join
        host.spacewalk();
        guest.spacewalk();

        // the host's drop appears on the guest; the guest's pickup is done by the host and reaches both
        host.drop("ironore");
        p.until(() => host.items != "" && guest.items == host.items, "the host's item on the guest");
        int ores = guest.count("ironore");
        string dropped = host.items;
        guest.pickup(int.Parse(dropped.Split(':')[0]));
        p.until(() => host.items == "" && guest.items == "", "the item gone on both");
        Assert.Equal(ores + int.Parse(dropped.Split('x')[1].Split('@')[0]), (int)guest.count("ironore"));

        // the guest's drop is numbered by the host
        guest.drop("ironore");
        Assert.Equal("", (string)guest.items);
        p.until(() => host.items != "" && guest.items == host.items, "the guest's item on both");
        host.pickup(int.Parse(((string)host.items).Split(':')[0]));
        p.until(() => host.items == "" && guest.items == "", "the host's pickup on both");

        // a mission beacon of the host is the guest's too; the guest reaching it ends it on both
        host.creative();
        host.say("/givemission m_reach");
        p.until(() => ((string)guest.markers).Contains("Signal beacon"), "the beacon on the guest");
        guest.goto_("Signal beacon");
        p.until(() => !((string)host.markers).Contains("Signal beacon") && guest.markers == host.markers, "the beacon gone on both");
        Assert.Equal("", (string)host.errors + guest.errors);
    }
}
