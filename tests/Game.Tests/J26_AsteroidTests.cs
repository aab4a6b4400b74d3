using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J26: asteroids (GAME_Control.spawnasteroid, editasteroid, updateasteroidhull, asteroidtakedmg, destroyasteroid): spawned by
// the start of a sector, the creative command and fast flight, despawned far from everyone, drawn as a voxel hull, mined by
// projectiles into ore items, kept with the sector and synced to the guests (Msg_31).
public class J26_AsteroidTests
{
    internal static TestGame play(string save = "test")
    {
        var g = new TestGame();
        g.newgame("survival", "42", save);
        g.closeoverlay();
        g.step(5);
        return g;
    }
    static int solid(Active_Asteroid a) { int n = 0; foreach (byte b in a.hp) if (b > 0) n++; return n; }
    static string cells(Active_Asteroid a) => string.Join("", a.hp.Cast<byte>().Select(b => (char)('A' + b % 26)));
    // the hull redraws at most each 0.3 s of real time: waits for the redraw
    static void redraw(TestGame g) { Thread.Sleep(400); g.step(2); }
    static Mesh hull(Active_Asteroid a) => a.obj.GetComponent<MeshFilter>().sharedMesh;
    // the hull's triangles facing out of a solid cell into an empty one, and the ones facing from an empty cell into a solid one
    static (int outward, int inward) facing(Active_Asteroid a)
    {
        Mesh m = hull(a);
        Vector3[] v = m.vertices;
        int[] t = m.triangles;
        int n0 = a.hp.GetLength(0) - 2, n1 = a.hp.GetLength(1) - 2, n2 = a.hp.GetLength(2) - 2;
        bool solidat(Vector3 p)
        {
            int i = Mathf.RoundToInt(p.x / 4) + 1 + n0 / 2, j = Mathf.RoundToInt(p.y / 4) + 1 + n1 / 2, k = Mathf.RoundToInt(p.z / 4) + 1 + n2 / 2;
            return a.hp[i, j, k] > 0;
        }
        int outward = 0, inward = 0;
        for (int i = 0; i < t.Length; i += 3)
        {
            Vector3 c = (v[t[i]] + v[t[i + 1]] + v[t[i + 2]]) / 3f, n = Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]).normalized;
            bool back = solidat(c - n * 0.05f), front = solidat(c + n * 0.05f);
            if (back && !front) outward++;
            if (!back && front) inward++;
        }
        return (outward, inward);
    }

    // the first ores of GAME_Control.oretypes: the item a mined cell gives, and how many
    static readonly (string item, int min, int max)[] ores = { ("none", 0, 0), ("ironore", 10, 20), ("copperore", 6, 14), ("carbonore", 5, 10),
        ("potassiumore", 5, 10), ("nitreore", 5, 10), ("ice", 3, 8), ("siliconore", 8, 18), ("goldore", 3, 8) };

    [Fact]
    public void ACreativeAsteroidIsMinedByRocketsIntoOreThePlayerPicksUp()
    {
        using var g = play();
        int before = g.game.asteroids.Count;
        g.say("/spawnasteroid");
        Assert.Equal(before, g.game.asteroids.Count);//creative first
        g.press(KeyCode.F1);
        g.say("/spawnasteroid");
        Active_Asteroid a = g.game.asteroids.Values.Last();
        Assert.Equal(before + 1, g.game.asteroids.Count);
        Assert.True((a.transf.position - (g.refs.pl.head.position + g.refs.pl.head.forward * 100)).magnitude < 1f);
        Assert.Equal("ASTEROID-" + a.id, a.obj.name);
        Assert.Same(hull(a), a.obj.GetComponent<MeshCollider>().sharedMesh);
        Assert.StartsWith("<color=white>", a.resname);
        Assert.Contains("Veins:", a.resname);
        int cells0 = solid(a), tris0 = hull(a).triangles.Length;

        // two rockets (60 each) take the front ore cell's 100 hp; the ore comes out as its item
        var c = AsteroidShots.frontcell(a);
        byte ore = a.ores[c.i, c.j, c.k];
        Assert.True(ore > 0);
        Vector3 at = AsteroidShots.cellpos(a, c.i, c.j, c.k);
        AsteroidShots.fire(g, at);
        g.step(15);
        Assert.Equal(40, a.hp[c.i, c.j, c.k]);
        Assert.Empty(g.game.items);
        AsteroidShots.fire(g, at);
        g.step(15);
        Assert.Equal(0, a.hp[c.i, c.j, c.k]);
        Assert.Equal(cells0 - 1, solid(a));
        Active_Items item = Assert.Single(g.game.items.Values);
        Assert.True(item.isore);
        Assert.Equal(31, item.obj.layer);
        Assert.True((item.obj.transform.position - at).magnitude < 0.01f);
        Data_Item oreitem = g.datactrl.itemiddata[item.p1];
        Assert.Equal(ores[ore].item, oreitem.identifier);
        Assert.InRange(item.p2, ores[ore].min, ores[ore].max);
        redraw(g);
        Assert.NotEqual(tris0, hull(a).triangles.Length);

        // a third rocket at the emptied cell strikes the solid cell beside it
        int hpsum = a.hp.Cast<byte>().Sum(b => b);
        AsteroidShots.fire(g, at);
        g.step(15);
        Assert.Equal(hpsum - 60, a.hp.Cast<byte>().Sum(b => b));
        Assert.Single(g.game.items);

        int had = SpaceHands.count(g, oreitem.identifier);
        SpaceHands.pickup(g, item.id);
        Assert.Empty(g.game.items);
        Assert.Equal(had + item.p2, SpaceHands.count(g, oreitem.identifier));
        Assert.Empty(g.errors);
    }

    [Fact]
    public void TheHullFacesOutOfTheSolidCellsAndFollowsTheirMining()
    {
        using var g = play();
        foreach (Active_Asteroid a in g.game.asteroids.Values)
        {
            Mesh m = hull(a);
            Assert.True(m.triangles.Length > 0 && m.triangles.Length % 3 == 0);
            Assert.Equal(m.vertices.Length, m.uv.Length);
            Assert.Equal(m.vertices.Length, m.uv2.Length);
            // inside the cell grid, every triangle on a surface turned out of the rock
            Vector3 half = new Vector3(a.hp.GetLength(0) - 2, a.hp.GetLength(1) - 2, a.hp.GetLength(2) - 2) * 2;
            Assert.All(m.vertices, v => Assert.True(Mathf.Abs(v.x) <= half.x && Mathf.Abs(v.y) <= half.y && Mathf.Abs(v.z) <= half.z, v + " out of " + half));
            var (outward, inward) = facing(a);
            Assert.True(outward > 100, outward + " outward");
            Assert.Equal(0, inward);
            // the far LOD: the cube scaled to the grid, shown far off
            Transform lod = a.transf.Find("Asteroid-LOD");
            Assert.Equal(half * 2, lod.localScale);
            Assert.NotNull(a.obj.GetComponent<LODGroup>());
        }
        // a mined cell opens the cells behind it: their faces turn up
        Active_Asteroid first = g.game.asteroids.Values.First();
        var c = AsteroidShots.frontcell(first, false);
        int before = facing(first).outward;
        for (int shot = 0; shot < 2; shot++) { AsteroidShots.fire(g, AsteroidShots.cellpos(first, c.i, c.j, c.k)); g.step(15); }
        Assert.Equal(0, first.hp[c.i, c.j, c.k]);
        redraw(g);
        Assert.Equal(0, facing(first).inward);
        Assert.NotEqual(before, facing(first).outward);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void MinedCellsAreKeptWithTheSectorAndComeBackOnLoad()
    {
        using var g = play("rocks");
        Active_Asteroid a = g.game.asteroids.Values.First();
        AsteroidShots.mine(g, a);
        redraw(g);
        Assert.Equal(4, a.changes.Count);//the one cell that differs from the full rock: i,j,k,hp
        Assert.True(a.preferinitwithfull);
        string before = string.Join(" ", g.game.asteroids.Values.Select(x => x.id + ":" + cells(x)));

        g.refs.ui.escbuton3.GetComponent<Button>().onClick.Invoke();//save
        g.refs.ui.btn_esc_exitnosave.onClick.Invoke();
        g.step(2);
        g.canvctrl.togglecanvas(16);
        g.refs.menu.savetemplate.transform.parent.GetChild(1).GetChild(1).GetComponent<Button>().onClick.Invoke();
        g.canvctrl.startgame();
        g.step(5);
        Assert.Equal(before, string.Join(" ", g.game.asteroids.Values.Select(x => x.id + ":" + cells(x))));
        Assert.Empty(g.errors);
    }

    [Fact]
    public void FlyingFastBringsAnAsteroidAheadAndOnesFarFromEveryoneGo()
    {
        using var g = play();
        SHIP_Control ship = g.game.ships[g.plctrl.dockedidship];
        var ids = g.game.asteroids.Keys.ToList();
        // 100 m/s ahead: in the next 2 s tick one asteroid appears 12-15 km ahead, 2.7-3.7 km to the side
        Vector3 from = ship.transf.position;
        for (int i = 0; i < 110 && g.game.asteroids.Count == ids.Count; i++) { ship.rb.linearVelocity = Vector3.forward * 100; g.step(); }
        ship.rb.linearVelocity = Vector3.zero;
        Active_Asteroid ahead = Assert.Single(g.game.asteroids.Values, x => !ids.Contains(x.id));
        Vector3 off = ahead.transf.position - from;
        Assert.InRange(off.z, 11000, 15500);
        Assert.InRange(new Vector2(off.x, off.y).magnitude, 2600, 3800);

        // turned back 5 km: the start's asteroids stay by the ship, the new one, past 16 km and 3 km from any ship, goes at the
        // next tick, and the ship that had it as target loses it
        ship.networkcommand("settargetasteroid", ahead.id);
        Assert.Equal((18, ahead.id), (ship.targettype, ship.targetid));
        ship.rb.position = ship.transf.position - Vector3.forward * 5000;
        g.step(110);
        Assert.Equal(ids, g.game.asteroids.Keys.ToList());
        Assert.Equal((0, -1), (ship.targettype, ship.targetid));
        Assert.Empty(g.errors);
    }

    [Fact]
    public void TheGuestSeesTheAsteroidsSpawnedMinedAndGoneOnTheHost()
    {
        using var p = new GamePair("SpacePeer");
        dynamic host = p.host, guest = p.guest;
        p.crew();
        Assert.Equal((string)host.asteroids, (string)guest.asteroids);//from the sector in the universe sent at the join
        string start = host.asteroids;

        // the host floats 20 km off and spawns one there
        host.creative();
        host.spacewalk();
        host.walk(20000f);
        host.say("/spawnasteroid");
        int id = host.lastasteroid;
        p.until(() => guest.asteroids == host.asteroids, "the spawned asteroid on the guest");//Msg_31 spawn, then edit
        Assert.EndsWith(":40,0", (string)host.mine(id));
        p.until(() => guest.asteroids == host.asteroids, "the mined cell on the guest");

        // a guest's spawn goes through the host, which numbers it
        host.say("/enablecreative");
        p.until(() => guest.g.game.univ.clientcreative, "creative for the guest");
        guest.creative();
        guest.say("/spawnasteroid");
        p.until(() => host.lastasteroid == id + 1 && guest.asteroids == host.asteroids, "the guest's asteroid on both");

        // the host back: its asteroid is 20 km from both players and far from the ship; it goes on both
        host.walk(-20000f);
        p.until(() => !((string)host.asteroids).Contains(id + "@") && guest.asteroids == host.asteroids, "the far asteroid gone on both");
        Assert.StartsWith(start + " ", (string)host.asteroids);
        Assert.Equal("", (string)host.errors + guest.errors);
    }
}

// One game of a GamePair (J26, J27): its asteroids, items and markers, read through strings and numbers.
public class SpacePeer : PeerGame
{
    public SpacePeer(int playerid, string name) : base(playerid, name) { }
    public void say(string text) => g.say(text);
    public void creative() => g.press(KeyCode.F1);

    // the asteroids: id@position in the sector:solid cells:sum of their hp
    public string asteroids => string.Join(" ", g.game.asteroids.Values.OrderBy(a => a.id).Select(a =>
    {
        Vec3 p = new Vec3(a.transf.position) - g.game.getunivcoord();
        int solid = 0, sum = 0;
        foreach (byte b in a.hp) { if (b > 0) solid++; sum += b; }
        return a.id + "@" + Math.Round(p.x) + "," + Math.Round(p.y) + "," + Math.Round(p.z) + ":" + solid + ":" + sum;
    }));
    public int lastasteroid => g.game.asteroids.Keys.Max();
    // the player floating in space moves along x
    public void walk(float x) { g.plctrl.transf.position += new Vector3(x, 0, 0); g.refs.pl.rb.position = g.plctrl.transf.position; g.step(2); }
    // rockets fired at the asteroid's nearest ore cell on its -z side until it is mined out; the cell's hp after each
    public string mine(int id) => AsteroidShots.mine(g, g.game.asteroids[id]);

    // the items: id:identifier x size@ship id or "space"
    public string items => string.Join(" ", g.game.items.Values.OrderBy(i => i.id).Select(i => i.id + ":" + g.datactrl.itemiddata[i.p1].identifier + "x" + i.p2 + "@" + (i.parent > -1 ? i.parent.ToString() : "space")));
    public int count(string item) => SpaceHands.count(g, item);
    // out of the ship: the player floats 30 m above it
    public void spacewalk() => SpaceHands.spacewalk(g);
    public void drop(string item) => SpaceHands.drop(g, item);
    public void pickup(int id) => SpaceHands.pickup(g, id);
    public string markers => string.Join(" ", g.game.markers.Values.OrderBy(m => m.id).Select(m => m.id + ":" + m.name));
    // the player floating in space goes to the marker
    public void goto_(string marker) { Vector3 at = g.game.markers.Values.First(m => m.name == marker).transf.position; g.plctrl.transf.position = at; g.refs.pl.rb.position = at; g.step(2); }
}

// What the player does with the hands and the inventory panel.
public static class SpaceHands
{
    public static int count(TestGame g, string item) => new[] { 1, 2, 3 }.Sum(s => g.plctrl.inv[s].Skip(1).Where(i => i.type == g.datactrl.itemdata[item].index).Sum(i => i.size));
    public static void spacewalk(TestGame g)
    {
        Vector3 at = g.game.ships[0].transf.position + g.game.ships[0].transf.up * 30;
        g.plctrl.transf.position = at;
        g.refs.pl.rb.position = at;
        g.stepuntil(() => g.plctrl.dockedidship == -1, 100);
    }
    // the backpack's stack of the item dragged out of the open inventory panel and let go
    public static void drop(TestGame g, string item)
    {
        g.press(KeyCode.Tab);
        int slot = Array.FindIndex(g.plctrl.inv[2], i => i.type == g.datactrl.itemdata[item].index);
        var tile = g.refs.ui.backpacktemplate.transform.parent.GetChild(slot).GetComponent<UnityEngine.EventSystems.EventTrigger>();
        tile.OnPointerEnter(null);
        Input.SetKey(KeyCode.Mouse0, true); g.step();
        tile.OnPointerExit(null);
        Input.SetKey(KeyCode.Mouse0, false); g.step();
        g.press(KeyCode.Mouse0);
        g.press(KeyCode.Tab);
    }
    // the player looks at the item from 2 m (4 m for an ore's wide collider) and presses the interact key
    public static void pickup(TestGame g, int id)
    {
        Active_Items it = g.game.items[id];
        Vector3 at = it.obj.transform.position;
        Vector3 head = at + Vector3.back * (it.isore ? 4 : 2);
        g.plctrl.transf.rotation = Quaternion.identity;
        g.refs.pl.head.localRotation = Quaternion.identity;
        g.plctrl.transf.position += head - g.refs.pl.head.position;
        g.refs.pl.rb.position = g.plctrl.transf.position;
        g.step(2);
        g.press(KeyCode.F);
    }
}

// Rockets at an asteroid, as a ship's launcher fires them: spawnprojectile with the rocket's data, from 40 m off.
public static class AsteroidShots
{
    // the solid cell that faces -z first (its column open to -z), an ore one if any: i,j,k
    public static (int i, int j, int k) frontcell(Active_Asteroid a, bool ore = true)
    {
        var best = (i: -1, j: -1, k: int.MaxValue);
        int n0 = a.hp.GetLength(0), n1 = a.hp.GetLength(1), n2 = a.hp.GetLength(2);
        int kmin = int.MaxValue;
        for (int i = 0; i < n0; i++) for (int j = 0; j < n1; j++) for (int k = 0; k < n2; k++) if (a.hp[i, j, k] > 0) kmin = Math.Min(kmin, k);
        for (int i = 0; i < n0; i++) for (int j = 0; j < n1; j++)
                if (a.hp[i, j, kmin] > 0 && (best.i < 0 || ore && a.ores[i, j, kmin] > 0 && a.ores[best.i, best.j, kmin] == 0)) best = (i, j, kmin);
        return best;
    }
    public static Vector3 cellpos(Active_Asteroid a, int i, int j, int k) =>
        a.transf.TransformPoint(new Vector3(i - 1 - (a.hp.GetLength(0) - 2) / 2, j - 1 - (a.hp.GetLength(1) - 2) / 2, k - 1 - (a.hp.GetLength(2) - 2) / 2) * 4);
    public static void fire(TestGame g, Vector3 at, string ammo = "rocket")
    {
        Vector3 from = at + Vector3.back * 40;
        g.game.spawnprojectile(new ProjData { type = g.datactrl.itemdata[ammo].index, faction = 1, playerid = g.datactrl.playerinfo.playerid, pos = new Vec3(from), rot = new Vec3(Vector3.zero), initvelo = new Vec3(0, 0, 0) }, -1, true);
    }
    public static string mine(TestGame g, Active_Asteroid a)
    {
        var c = frontcell(a);
        var hps = new List<int>();
        for (int shot = 0; shot < 4 && a.hp[c.i, c.j, c.k] > 0; shot++)
        {
            fire(g, cellpos(a, c.i, c.j, c.k));
            g.step(15);
            hps.Add(a.hp[c.i, c.j, c.k]);
        }
        return c.i + "," + c.j + "," + c.k + ":" + string.Join(",", hps);
    }
}
