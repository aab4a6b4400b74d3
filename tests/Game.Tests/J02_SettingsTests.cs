using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J2: the settings menu's controls (DATA_Control setting* callbacks), apply, reset and the presets;
// Data/GameSettings.json written and read at the next start.
public class J02_SettingsTests
{
    static string newfolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "adrorium-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
    static void apply(TestGame g) => g.refs.menu.buttonapply.GetComponent<Button>().onClick.Invoke();

    [Fact]
    public void ChangedSettingsAreAppliedSavedAndReadAtTheNextStart()
    {
        string dir = newfolder();
        try
        {
            using (var g = new TestGame(dir))
            {
                g.step(10);
                var m = g.refs.menu;
                Assert.False(m.buttonapply.activeSelf);
                m.g2.value = 2;//anti-aliasing
                m.d5.value = 12;//frame limit 120
                m.a2.value = 30;//music volume
                m.p4.value = 1;//fps counter off
                Assert.True(m.buttonapply.activeSelf);
                Assert.Equal("120", m.texframelimit.text);
                Assert.Equal(0, g.datactrl.appsettings.g2);//not yet applied
                apply(g);
                Assert.False(m.buttonapply.activeSelf);
                Assert.Equal(4, QualitySettings.antiAliasing);
                Assert.Equal(120, Application.targetFrameRate);
                Assert.Equal(95, g.game.themestage);
                Assert.False(m.canvasfps.gameObject.activeSelf);
                string file = File.ReadAllText(Path.Combine(dir, "Data", "GameSettings.json"));
                Assert.Contains("\"g2\":2,", file);
                Assert.Contains("\"d5\":12,", file);
                Assert.Contains("\"a2\":30,", file);
                Assert.Contains("\"p4\":1,", file);
                Assert.Empty(g.errors);
            }
            QualitySettings.antiAliasing = 0;
            Application.targetFrameRate = -1;
            using (var g = new TestGame(dir))
            {
                g.step(5);
                var s = g.datactrl.appsettings;
                Assert.Equal((2, 12, 30, 1), (s.g2, s.d5, s.a2, s.p4));
                Assert.Equal(2, g.refs.menu.g2.value);
                Assert.Equal(30f, g.refs.menu.a2.value);
                Assert.Equal(4, QualitySettings.antiAliasing);
                Assert.Equal(120, Application.targetFrameRate);
                Assert.False(g.refs.menu.canvasfps.gameObject.activeSelf);
                Assert.Empty(g.errors);
            }
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void ResetPutsTheMenuBackToTheAppliedSettings()
    {
        using var g = new TestGame();
        g.step(5);
        var m = g.refs.menu;
        m.g3.value = 2;//soft shadows
        m.a1.value = 80;
        m.btn_resetsettings.onClick.Invoke();
        Assert.Equal(0, m.g3.value);
        Assert.Equal(50f, m.a1.value);
        Assert.Equal((0, 50), (g.datactrl.tempappsettings.g3, g.datactrl.tempappsettings.a1));
        Assert.False(m.buttonapply.activeSelf);
    }

    [Fact]
    public void APresetSetsTheGraphicsSettingsToApply()
    {
        using var g = new TestGame();
        g.step(5);
        var m = g.refs.menu;
        m.defaultsettings[3].onClick.Invoke();//ultra
        Assert.True(m.buttonapply.activeSelf);
        Assert.Equal(3, m.g2.value);
        Assert.Equal(5, m.g12.value);
        apply(g);
        var s = g.datactrl.appsettings;
        Assert.Equal((3, 2, 3, 5, 1), (s.g2, s.g3, s.g5, s.g12, s.p5));
        Assert.Equal(8, QualitySettings.antiAliasing);
        Assert.Equal(70f, QualitySettings.shadowDistance);
        Assert.Equal(8, QualitySettings.pixelLightCount);
        Assert.Equal(50, s.a1);//not part of a preset
        Assert.Contains("\"g12\":5,", File.ReadAllText(Path.Combine(g.data, "Data", "GameSettings.json")));
        Assert.Empty(g.errors);
    }

    [Fact]
    public void SliderValuesOutOfRangeAreClamped()
    {
        using var g = new TestGame();
        g.step(5);
        var m = g.refs.menu;
        m.d5.value = 500;
        m.d6.value = -20;
        Assert.Equal((70, 0), (g.datactrl.tempappsettings.d5, g.datactrl.tempappsettings.d6));
        Assert.Equal("NO", m.texframelimit.text);
        Assert.Equal("0", m.textbrightness.text);
        apply(g);
        Assert.Equal(-1, Application.targetFrameRate);//no frame limit
        Assert.Equal(0f, RenderSettings.ambientIntensity);
        Assert.Empty(g.errors);
    }
}
