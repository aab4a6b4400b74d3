using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// J25: the planets of a sector (GAME_Control.spawnplanet, PLANET_Control.create): the terrain of the planet type's formula on
// six root chunks, split into finer chunks near the players and merged when they leave (PlanetChunk.checklod); the levels
// of checkinradious (ground, lava, water, air, gravity), the altitude, the spawn points, what lands on the ground.
public class J25_PlanetTests
{
    // a new game of seed 7 (two planets in the first sector), planets of the size (1: 4 km, 4: 32 km), started with the
    // vanilla content and, given a planet type, a mod that replaces the rocky planets by it
    static TestGame play(int size = 1, string planettype = null)
    {
        var g = new TestGame(start: false);
        if (planettype != null)
        {
            string mod = Path.Combine(g.data, "Mods", "Worlds");
            Directory.CreateDirectory(mod);
            File.WriteAllText(Path.Combine(mod, "Modinfo.json"), "{\"name\":\"Worlds\",\"author\":\"tester\",\"version\":\"1\",\"compatibility\":\"Pre-Alpha v0.11.1\"}");
            File.WriteAllText(Path.Combine(mod, "0Planettypes.json"), "{\"planettypes\":[" + planettype + "]}");
            Directory.CreateDirectory(Path.Combine(g.data, "Data"));
            File.WriteAllText(Path.Combine(g.data, "Data", "Loaded.json"), "{\"mods\":[{\"mod\":\"Worlds\",\"active\":true}]}");
        }
        g.root = UnityPlayer.BuildScene();
        g.step(20);
        g.canvctrl.togglecanvas(1);
        g.canvctrl.setgametype("survival");
        g.canvctrl.setseed("7");
        g.canvctrl.setsavename("worlds");
        g.canvctrl.setplanetsize(size);
        g.canvctrl.startgame();
        g.step(5);
        g.closeoverlay();
        g.step(5);
        return g;
    }
    static IEnumerable<PlanetChunk> chunks(PLANET_Control p) => p.GetComponentsInChildren<PlanetChunk>();
    static float groundheight(PLANET_Control p, Vector3 pos) => (pos - p.transform.position).magnitude - p.planetdiameter * 0.5f - p.getheight(p.transform.InverseTransformPoint(pos).normalized);
    // the rocky type of the vanilla content with valleys 120 m lower, water, lava and air on every planet, and no hills high
    // enough for a base or a spawn point (1-2 km)
    const string wet = "{\"identifier\":\"rocky\",\"spawnchance\":100,\"formula\":\"h=Perlin(4);h*h*2+PerlinAbs(9)*0.3-0.4\",\"terrainheight\":300,\"sizevariance\":20," +
        "\"material\":\"planetrock\",\"atmochance\":100,\"atmoheight\":400,\"atmomaterial\":\"planetatmo\",\"waterchance\":100,\"waterheight\":80,\"watermaterial\":\"planetwater\"," +
        "\"lavachance\":100,\"lavaheight\":60,\"lavamaterial\":\"planetlava\",\"ringchance\":0,\"minbaseheight1\":1000,\"maxbaseheight1\":2000," +
        "\"heightcolors\":[{\"min\":-1000,\"max\":60,\"col\":{\"r\":2,\"g\":0,\"b\":0,\"a\":127}},{\"min\":80,\"max\":1000,\"col\":{\"r\":9,\"g\":0,\"b\":0,\"a\":127}}],\"heightoperations\":[]}";

    [Fact]
    public void TheTeleportPutsThePlayerOnAPlanetWhoseChunksSplitAroundHimAndMergeWhenHeLeaves()
    {
        using var g = play();
        Assert.Equal(new[] { 1, 2 }, g.game.planets.Keys);
        PLANET_Control p = g.game.planets[1];
        Data_Planet type = g.datactrl.planetdata["rocky"];
        Assert.Equal("PLANET-1", p.name);
        Assert.True(p.hasoxygen);//the first planet breathes, the second never
        Assert.False(g.game.planets[2].hasoxygen);
        Assert.InRange(p.planetdiameter, 4000 * 0.8f, 4000 * 1.2f);//the new game's planet size and the type's size variance
        Assert.NotNull(p.transform.Find("Atmosphere"));
        Assert.Equal(6, chunks(p).Count());

        // the roots: a 33 x 33 grid on each face, every vertex at the formula's height over the sphere
        foreach (PlanetChunk root in chunks(p))
        {
            Mesh m = root.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal(33 * 33, m.vertices.Length);
            Assert.Null(root.GetComponent<MeshCollider>());
            foreach (Vector3 v in m.vertices.Where((_, i) => i % 37 == 0))
            {
                Vector3 local = p.transform.InverseTransformPoint(root.transform.TransformPoint(v));
                Assert.InRange(local.magnitude - (p.planetdiameter * 0.5f + p.getheight(local.normalized)), -0.05f, 0.05f);
            }
        }

        g.press(KeyCode.F1);
        g.say("/tp planet");
        Vector3 at = g.plctrl.transf.position;
        Vector3 up = (at - p.transform.position).normalized;
        Assert.InRange(groundheight(p, at), 3.9f, 4.1f);
        Assert.InRange(p.getheight(p.transform.InverseTransformDirection(up)), type.minbaseheight1, type.maxbaseheight1);//a spawn point's hill height
        g.step(40);
        Assert.True(g.plctrl.inatmosphere);
        Assert.True(g.plctrl.planethaso2);
        Assert.Equal(1, g.plctrl.planetid);
        Assert.Equal(8, g.plctrl.magboots);//walking on the planet

        // split down to the finest chunks under the player: they have colliders, the far side stays coarse
        int split = chunks(p).Count();
        Assert.True(split > 100, split + " chunks");
        PlanetChunk under = chunks(p).Where(c => c.GetComponentsInChildren<PlanetChunk>().Length == 1).OrderBy(c => (c.transform.Find("Scanpos").position - g.plctrl.transf.position).sqrMagnitude).First();
        Assert.NotNull(under.GetComponent<MeshCollider>());
        Assert.Same(under.GetComponent<MeshFilter>().sharedMesh, under.GetComponent<MeshCollider>().sharedMesh);
        Assert.True((under.transform.Find("Scanpos").position - g.plctrl.transf.position).magnitude < 500f);
        Assert.DoesNotContain("Sub 1", p.transform.Find("Root 1").GetComponentsInChildren<PlanetChunk>().Select(c => c.name));//the opposite face

        // pushed 20 m into the ground, the player is set back 5 m over it
        Vector3 down = (p.transform.position - g.plctrl.transf.position).normalized * 20;
        g.plctrl.transf.position += down;
        g.refs.pl.rb.position = g.plctrl.transf.position;
        Assert.True(g.stepuntil(() => groundheight(p, g.plctrl.transf.position) > 0, 40));
        Assert.InRange(groundheight(p, g.plctrl.transf.position), 4.9f, 5.1f);
        Assert.True(g.refs.pl.rb.linearVelocity.magnitude < 1f);//its fall stopped

        // back to the ship: out of the air; then 150 km off the planet the chunks merge to the six roots
        g.say("/tp 1");
        Assert.True(g.stepuntil(() => g.plctrl.dockedidship == 0, 40));
        g.step(40);
        Assert.False(g.plctrl.inatmosphere);
        Assert.Equal(-1, g.plctrl.planetid);
        Vector3 away = (g.plctrl.transf.position - p.transform.position).normalized * 150000;
        g.plctrl.transf.position = p.transform.position + away;
        g.refs.pl.rb.position = g.plctrl.transf.position;
        Assert.True(g.stepuntil(() => chunks(p).Count() == 6, 100), chunks(p).Count() + " chunks");
        Assert.True(under == null);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void CheckinradiousTellsGroundLavaWaterAirAndSpaceAndTheAltitudeAboveTheGround()
    {
        using var g = play(4, wet);
        foreach (PLANET_Control p in g.game.planets.Values)
        {
            float r = p.planetdiameter * 0.5f;
            // the lowest valley of a few hundred directions
            Vector3 dir = Enumerable.Range(0, 400).Select(i =>
            {
                float y = 1 - (i + 0.5f) * 2 / 400f, a = i * 2.39996f;
                return new Vector3(Mathf.Cos(a) * Mathf.Sqrt(1 - y * y), y, Mathf.Sin(a) * Mathf.Sqrt(1 - y * y));
            }).OrderBy(d => p.getheight(d)).First();
            float hill = p.getheight(dir);
            Assert.InRange(hill, -1000f, 20f);
            Vector3 point(float h) => p.transform.TransformPoint(dir * (r + h));
            Assert.Equal(0, p.checkinradious(point(hill - 6)));//under the ground
            Assert.Equal(1, p.checkinradious(point(25)));//lava to 60 - 29 m
            Assert.Equal(2, p.checkinradious(point(45)));//water to 80 - 28 m
            Assert.Equal(p.planetindex == 1 ? 3 : 4, p.checkinradious(point(300)));//air to 400 m, breathable on the first planet
            Assert.Equal(5, p.checkinradious(point(1000)));//space, still in its pull
            Assert.Equal(-1, p.checkinradious(point(r * 0.75f)));//out of its pull, 0.866 of the diameter from the centre
            Vector3 alt = p.getaltitudeofpoint(point(1000));
            Assert.Equal(1000 - hill, alt.x, 0.1f);//over the ground
            Assert.Equal(r + 1000, alt.z, 0.1f);//from the centre
            Assert.Equal(p.planetdiameter * Mathf.Sqrt(0.75f) - (r + 1000), alt.y, 1f);//to the edge of the pull
            Assert.Equal(Vector3.zero, p.getaltitudeofpoint(point(r)));
            Assert.NotNull(p.transform.Find("Water"));
            Assert.NotNull(p.transform.Find("Lava"));
        }

        // no spot to stand on: the teleport says so and leaves the player
        g.press(KeyCode.F1);
        Vector3 at = g.plctrl.transf.position;
        g.say("/tp planet");
        Assert.Equal(at, g.plctrl.transf.position);
        Assert.True(g.popup("Could not find position for spawn on planet."));
        Assert.Empty(g.errors);
    }

    [Fact]
    public void TheTerrainSettingRemeshesTheChunksAndAShipFallingToTheGroundIsSetBackOnIt()
    {
        using var g = play();
        PLANET_Control p = g.game.planets[1];
        SHIP_Control ship = g.game.ships[0];
        // the terrain quality setting: every chunk meshed again on 65 x 65 (16 x 16 for the lowest)
        g.refs.menu.g10.value = 2;
        g.refs.menu.buttonapply.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.Equal(65 * 65, p.transform.Find("Root 1").GetComponent<MeshFilter>().sharedMesh.vertices.Length);
        g.refs.menu.g10.value = 0;
        g.refs.menu.buttonapply.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.Equal(17 * 17, p.transform.Find("Root 1").GetComponent<MeshFilter>().sharedMesh.vertices.Length);

        // 60 m over a hill, still: the planet pulls it down until it is under the ground, then it is put 5 m over it
        Vector3 up = Vector3.up;
        Vector3 start = p.transform.position + up * (p.planetdiameter * 0.5f + p.getheight(up) + 60);
        ship.rb.position = start;
        ship.rb.rotation = Quaternion.identity;
        g.step(2);
        float lowest = float.MaxValue;
        bool reset = false;
        for (int i = 0; i < 300 && !reset; i++)
        {
            g.step();
            float h = groundheight(p, ship.transf.position);
            reset = h > lowest + 5;
            lowest = Mathf.Min(lowest, h);
        }
        Assert.True(reset, "lowest " + lowest);
        Assert.True(lowest < -5f);//5 m under the ground at a check of the ship's
        Assert.InRange(groundheight(p, ship.transf.position), 4.5f, 5.5f);
        Assert.Same(p.transform, ship.planettransform);
        Assert.True(ship.disttoground < 10f);
        Assert.Empty(g.errors);
    }
}
