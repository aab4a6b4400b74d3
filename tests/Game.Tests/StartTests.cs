using System.IO;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartReachesTheMainMenuWithTheVanillaContent()
    {
        using var g = new TestGame();
        g.step(10);
        Assert.Empty(g.errors);
        Assert.True(g.datactrl.dataloaded);
        Assert.True(g.datactrl.itemdata.ContainsKey("invalid") && g.datactrl.itemdata.ContainsKey("bullet33mm"));
        Assert.Equal("COMP_Cockpit", g.datactrl.blockiddata[14].script);
        Assert.NotEmpty(g.datactrl.gametypedata);
        Assert.Equal(0, g.netctrl.gamestage);
        Assert.True(g.refs.menu.canvmenu.activeSelf);
        Assert.False(g.refs.menu.canvplayer.activeSelf);
        Assert.StartsWith("Pre-Alpha v0.11.1(b", g.refs.menu.fpsversion.text);
        Assert.Equal((int)UnityEngine.KeyCode.W, g.plctrl.bindings[0, 1]);//bindings read (defaults)
        Assert.Equal("Vanilla mod", g.refs.menu.modtemplate.transform.parent.GetChild(0).GetChild(1).GetChild(0).GetComponent<UnityEngine.UI.Text>().text);//mods listed
        Assert.True(File.Exists(Path.Combine(g.data, "Data", "GameSettings.json")));
    }
}
