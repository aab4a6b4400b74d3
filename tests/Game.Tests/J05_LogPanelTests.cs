using System.IO;
using UnityEngine;
using Xunit;

// J5: Application.logMessageReceived → CANVAS_Control.HandleLog (counts, log panel text, errors.log) unless
// preventlogpanel.txt exists; F7 toggles the panel; the debug HUD (OnGUI) shows the counts.
public class J05_LogPanelTests
{
    [Fact]
    public void InGameTheLogIsCountedShownOnF7AndOnTheDebugHud()
    {
        using var g = new TestGame();
        g.newgame();
        Assert.Equal(5, g.netctrl.gamestage);
        Assert.Empty(g.errors);
        Debug.LogWarning("hull breach on deck 2");
        Debug.Log("docking complete");
        Debug.LogError("reactor offline");
        Debug.LogWarning("low oxygen");
        Assert.Equal((1, 2), (g.canvctrl.errorcount, g.canvctrl.warncount));
        Assert.EndsWith("<color=yellow>hull breach on deck 2</color>\n<color=white>docking complete</color>\n<color=red>reactor offline</color>\n<color=yellow>low oxygen</color>", g.refs.menu.logtext.text);
        Assert.Contains("Error: reactor offline", File.ReadAllText(Path.Combine(g.data, "errors.log")));
        var panel = g.refs.menu.logpanel;
        Assert.False(panel.activeSelf);
        g.press(KeyCode.F7);
        Assert.True(panel.activeSelf);
        g.press(KeyCode.F7);
        Assert.False(panel.activeSelf);
        g.press(KeyCode.F5);//the on-screen HUD
        g.press(KeyCode.F1);//its debug lines
        Assert.Contains(GUI.labels, l => l.EndsWith("errors:1   warnings:2"));
        Assert.Equal(new[] { "reactor offline" }, g.errors.ConvertAll(e => e.Split('\n')[0]));
    }

    [Fact]
    public void InTheMenuF7TogglesThePanelWhichKeepsTheLast60Lines()
    {
        using var g = new TestGame();
        g.step(5);
        for (int i = 1; i <= 70; i++) Debug.LogWarning("warning " + i);
        Assert.Equal(70, g.canvctrl.warncount);
        string[] lines = g.refs.menu.logtext.text.Split('\n');
        Assert.Equal(60, lines.Length);
        Assert.Equal("<color=yellow>warning 11</color>", lines[0]);
        g.press(KeyCode.F7);
        Assert.True(g.refs.menu.logpanel.activeSelf);
        g.press(KeyCode.F7);
        Assert.False(g.refs.menu.logpanel.activeSelf);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void PreventlogpanelTxtTurnsTheLogPanelOff()
    {
        string dir = Path.Combine(Path.GetTempPath(), "adrorium-test-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "preventlogpanel.txt"), "");
        try
        {
            using var g = new TestGame(dir);
            g.step(5);
            Debug.LogWarning("low oxygen");
            Debug.LogError("reactor offline");
            Assert.Equal((0, 0), (g.canvctrl.errorcount, g.canvctrl.warncount));
            Assert.Equal("", g.refs.menu.logtext.text);
            Assert.False(File.Exists(Path.Combine(dir, "errors.log")));
        }
        finally { Directory.Delete(dir, true); }
    }
}
