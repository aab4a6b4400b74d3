using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J7: save from the escape menu and by autosave, the save list, load back, delete.
public class J07_SaveTests
{
    static string inventory(TestGame g) => string.Join(" | ", g.plctrl.inv.Where(a => a != null).Select(a => string.Join(" ", a.Select(i => i.type + "x" + i.size))));
    static string ships(TestGame g) => string.Join(" ", g.game.ships.Values.Select(s => s.shipid + ":" + s.shipclass + ":" + s.shipname));
    static Transform savelist(TestGame g) => g.refs.menu.savetemplate.transform.parent;
    static string savefile(TestGame g, string name) => Path.Combine(g.data, "Saves", name + ".asv");

    [Fact]
    public void SaveFromTheEscapeMenuThenLoadRestoresPlayerInventoryShipsAndPosition()
    {
        using var g = new TestGame();
        g.newgame("survival", "42", "voyage");
        g.step(5);
        g.plctrl.inv[2][15] = new Item { type = g.datactrl.itemdata["copperore"].index, size = 7 };
        g.plctrl.playerhealth = 55;
        g.plctrl.transf.position += new Vector3(3, 4, 5);
        Vector3 pos = g.plctrl.transf.position, local = g.plctrl.transf.localPosition;//in the ship, the save keeps the position on it
        string inv = inventory(g), shipsbefore = ships(g);
        Vector3 shippos = g.game.ships[0].transf.position;
        int asteroids = g.game.asteroids.Count;

        g.refs.ui.escbuton3.GetComponent<Button>().onClick.Invoke();
        Universe saved = JsonUtility.FromJson<Universe>(File.ReadAllText(savefile(g, "voyage")));
        Assert.Equal(("voyage", g.game.version, "42"), (saved.savename, saved.saveversion, saved.seed));
        Assert.Equal(55f, saved.storedplayers[0].stats.health);
        Assert.Equal(new[] { Mathf.RoundToInt(local.x * 100), Mathf.RoundToInt(local.y * 100), Mathf.RoundToInt(local.z * 100) }, saved.pltransform.Take(3));

        g.refs.ui.btn_esc_exitnosave.onClick.Invoke();
        g.step(2);
        Assert.Equal(0, g.netctrl.gamestage);
        Assert.Null(g.game.univ);

        g.canvctrl.togglecanvas(16);
        Assert.Equal(2, savelist(g).childCount);
        Transform row = savelist(g).GetChild(1);
        Assert.Contains("<b>voyage</b></color> [survival]", row.GetChild(0).GetComponent<Text>().text);
        row.GetChild(1).GetComponent<Button>().onClick.Invoke();
        g.canvctrl.startgame();
        g.step(5);

        Assert.Empty(g.errors);
        Assert.Equal(5, g.netctrl.gamestage);
        Assert.Equal(inv, inventory(g));
        Assert.Equal(55f, g.plctrl.playerhealth);
        Assert.True((g.plctrl.transf.position - pos).magnitude < 0.02f, "position " + g.plctrl.transf.position + " saved at " + pos);
        Assert.Equal(shipsbefore, ships(g));
        Assert.True((g.game.ships[0].transf.position - shippos).magnitude < 0.02f);//kept to the centimetre
        Assert.True(g.game.ships[0].isposinside(g.game.ships[0].transf.TransformPoint(new Vector3(0, 1.2f, 0))) > -1);//its hull and decks are back
        Assert.Equal(asteroids, g.game.asteroids.Count);
        Assert.Equal("m_start", Assert.Single(g.game.missions.Values).identifier);
    }

    [Fact]
    public void TheListShowsNewestFirstRefusesOtherVersionsAndDeletes()
    {
        using var g = new TestGame();
        g.newgame("survival", "42", "older");
        g.refs.ui.btn_esc_exit.onClick.Invoke();//save and exit
        g.step(2);
        // two more saves made from it: a newer one, and a newest one of another version; and a broken file
        Universe u = JsonUtility.FromJson<Universe>(File.ReadAllText(savefile(g, "older")));
        u.savename = "newer"; u.timestamp += 1000;
        File.WriteAllText(savefile(g, "newer"), JsonUtility.ToJson(u));
        u.savename = "ancient"; u.timestamp += 1000; u.saveversion = "Pre-Alpha v0.9.0";
        File.WriteAllText(savefile(g, "ancient"), JsonUtility.ToJson(u));
        File.WriteAllText(savefile(g, "broken"), "{\"savename\":");

        g.canvctrl.togglecanvas(16);
        g.step();
        Assert.Equal(new[] { "ancient", "newer", "older" }, g.datactrl.saves.Select(s => s.savename));
        Transform list = savelist(g);
        Assert.Equal(4, list.childCount);
        Assert.Contains("Incompatible version:Pre-Alpha v0.9.0", list.GetChild(1).GetChild(0).GetComponent<Text>().text);
        Assert.False(list.GetChild(1).GetChild(1).gameObject.activeSelf);//no load button
        Assert.True(list.GetChild(2).GetChild(1).gameObject.activeSelf);

        // nothing selected: refused
        g.canvctrl.startgame();
        Assert.Equal("Select a save to load.", g.refs.menu.notification.text);
        Assert.Equal(0, g.netctrl.gamestage);

        // the delete button of "newer"
        list.GetChild(2).GetChild(3).GetComponent<Button>().onClick.Invoke();
        g.step();
        Assert.False(File.Exists(savefile(g, "newer")));
        Assert.True(File.Exists(savefile(g, "older")));
        Assert.Equal(new[] { "ancient", "older" }, g.datactrl.saves.Select(s => s.savename));
        Assert.Equal(3, list.childCount);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void AutosaveWritesTheSaveAtTheIntervalOfTheSettings()
    {
        using var g = new TestGame();
        g.newgame("survival", "42", "auto");
        g.datactrl.settingpre7(1);//every minute
        g.datactrl.applysettings(false);
        // frames of a second: the 4-second timer ticks every fifth frame; 14 ticks (56 s) are short of the minute, 16 are past it
        Time.fixedDeltaTime = 1f;
        for (int i = 0; i < 70; i++) Engine.Step(1f);
        Assert.False(File.Exists(savefile(g, "auto")));
        for (int i = 0; i < 10; i++) Engine.Step(1f);
        Universe saved = JsonUtility.FromJson<Universe>(File.ReadAllText(savefile(g, "auto")));
        Assert.Equal("auto", saved.savename);
        Assert.True(saved.playtime > 60 * 100000);
        Assert.Empty(g.errors);
    }
}
