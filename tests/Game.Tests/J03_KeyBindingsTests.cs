using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J3: a key binding button (DATA_Control.setbind) waits for a key through the Input stand-in; Delete clears,
// Esc cancels; Data/bindings.json saved and read at start; reset; PLAYER_Control.getinputs follows the bindings.
public class J03_KeyBindingsTests
{
    // the menu button of binding id in set (0 first key, 1 and 2 the others)
    static GameObject button(TestGame g, int id, int set) => g.refs.feed.keybuttons[id * 3 + set];
    static string text(TestGame g, int id, int set) => button(g, id, set).transform.GetChild(0).GetComponent<Text>().text;
    static void bind(TestGame g, int id, int set, KeyCode key)
    {
        button(g, id, set).GetComponent<Button>().onClick.Invoke();
        Assert.Equal("....", text(g, id, set));
        Input.SetKey(key, true); g.step(2); Input.SetKey(key, false); g.step();
    }
    static string file(TestGame g) => File.ReadAllText(Path.Combine(g.data, "Data", "bindings.json"));

    [Fact]
    public void AReboundKeyMovesThePlayerAndIsReadAtTheNextStart()
    {
        string dir = Path.Combine(Path.GetTempPath(), "adrorium-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            using (var g = new TestGame(dir))
            {
                g.newgame();
                Assert.Equal(5, g.netctrl.gamestage);
                Assert.Equal("W", text(g, 1, 0));
                bind(g, 1, 0, KeyCode.I);//move forward
                Assert.Equal((int)KeyCode.I, g.plctrl.bindings[0, 1]);
                Assert.Equal("I", text(g, 1, 0));
                Assert.Contains("1=0=" + (int)KeyCode.I + "\n", file(g));
                Input.SetKey(KeyCode.I, true); g.step();
                Assert.True(g.plctrl.key.movw);
                Input.SetKey(KeyCode.I, false); Input.SetKey(KeyCode.W, true); g.step();
                Assert.False(g.plctrl.key.movw);
                Input.SetKey(KeyCode.W, false);
                Assert.Empty(g.errors);
            }
            using (var g = new TestGame(dir))
            {
                g.step(5);
                Assert.Equal((int)KeyCode.I, g.plctrl.bindings[0, 1]);
                Assert.Equal("I", text(g, 1, 0));
                Assert.Equal((int)KeyCode.S, g.plctrl.bindings[0, 2]);
                Assert.Empty(g.errors);
            }
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void DeleteClearsEscCancelsAndResetRestoresTheDefaults()
    {
        using var g = new TestGame();
        g.step(5);
        bind(g, 2, 1, KeyCode.Delete);//move back, second key (an axis by default)
        Assert.Equal(0, g.plctrl.bindings[1, 2]);
        Assert.Equal("", text(g, 2, 1));
        Assert.Contains("2=1=0\n", file(g));
        bind(g, 3, 0, KeyCode.Escape);//move right
        Assert.Equal((int)KeyCode.D, g.plctrl.bindings[0, 3]);
        Assert.Equal("D", text(g, 3, 0));
        bind(g, 22, 0, KeyCode.K);//aim, copied to aim held (52)
        Assert.Equal((int)KeyCode.K, g.plctrl.bindings[0, 52]);
        g.refs.menu.btn_resetbindings.onClick.Invoke();
        Assert.Equal(-5, g.plctrl.bindings[1, 2]);
        Assert.Equal((int)KeyCode.Mouse1, g.plctrl.bindings[0, 22]);
        Assert.Equal((int)KeyCode.Mouse1, g.plctrl.bindings[0, 52]);
        Assert.Equal("Mouse1", text(g, 22, 0));
        Assert.Contains("2=1=-5\n", file(g));
        Assert.Empty(g.errors);
    }

    [Fact]
    public void AnInvalidLineInTheBindingsFileIsSkipped()
    {
        string dir = Path.Combine(Path.GetTempPath(), "adrorium-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "Data"));
        File.WriteAllText(Path.Combine(dir, "Data", "bindings.json"), "1=0=" + (int)KeyCode.UpArrow + "\nthis is no binding\n17=0=" + (int)KeyCode.F + "\n");
        try
        {
            using var g = new TestGame(dir, start: false);
            var logs = new System.Collections.Generic.List<string>();
            Application.logMessageReceived += (t, s, ty) => logs.Add(t);
            g.root = UnityPlayer.BuildScene();
            g.step(5);
            Assert.Contains("Found invalid binding data:this is no binding", logs);
            Assert.Equal((int)KeyCode.UpArrow, g.plctrl.bindings[0, 1]);
            Assert.Equal((int)KeyCode.F, g.plctrl.bindings[0, 18]);//use, copied to use down
            Assert.Equal((int)KeyCode.S, g.plctrl.bindings[0, 2]);//default
            Assert.Empty(g.errors);
        }
        finally { Directory.Delete(dir, true); }
    }
}
