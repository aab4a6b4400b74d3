using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J4: mods in Mods/<name>/ (Modinfo.json and content) are listed, toggled (Data/Loaded.json), merged over the
// vanilla content (DATA_Control.readmods, loadresourcess); a mod's script DLL gets Start_Server (runmodscripts).
public class J04_ModsTests
{
    const string version = "Pre-Alpha v0.11.1";

    // a mod folder: Modinfo.json with the given fields, then the named files
    static void mod(string data, string name, string info, params (string file, string text)[] files)
    {
        string dir = Path.Combine(data, "Mods", name);
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "Modinfo.json"), "{\"name\":\"" + name + " mod\",\"author\":\"tester\",\"version\":\"1\"," + info + "}");
        foreach (var f in files) File.WriteAllText(Path.Combine(dir, f.file), f.text);
    }
    static string item(string id, string name) => "{\"identifier\":\"" + id + "\",\"name\":\"" + name + "\",\"type\":\"item\",\"imageidentifier\":\"i_119_unknownitem\",\"stack\":5}";

    // a mod script assembly: class <name>.<name> whose methods log "<name> Start_<side>"
    static byte[] script(string name, params string[] sides)
    {
        var ab = new PersistedAssemblyBuilder(new AssemblyName(name), typeof(object).Assembly);
        var tb = ab.DefineDynamicModule(name).DefineType(name + "." + name, TypeAttributes.Public | TypeAttributes.Class);
        tb.DefineDefaultConstructor(MethodAttributes.Public);
        foreach (string side in sides)
        {
            var il = tb.DefineMethod("Start_" + side, MethodAttributes.Public, typeof(void), Type.EmptyTypes).GetILGenerator();
            il.Emit(OpCodes.Ldstr, name + " Start_" + side);
            il.Emit(OpCodes.Call, typeof(Debug).GetMethod("Log", new[] { typeof(object) }));
            il.Emit(OpCodes.Ret);
        }
        tb.CreateType();
        var ms = new MemoryStream();
        ab.Save(ms);
        return ms.ToArray();
    }

    // starts the game on a data folder, keeping what it logs
    static TestGame start(string dir, List<string> logs)
    {
        var g = new TestGame(dir, start: false);
        Application.logMessageReceived += (t, s, ty) => logs.Add(ty + ": " + t);
        g.root = UnityPlayer.BuildScene();
        g.step(5);
        return g;
    }
    static Transform row(TestGame g, string name) => g.refs.menu.modtemplate.transform.parent.Find(name);
    static string rowbutton(TestGame g, string name) => row(g, name).GetChild(5).GetChild(0).GetComponent<Text>().text;
    static string newfolder() => Path.Combine(Path.GetTempPath(), "adrorium-test-" + Guid.NewGuid().ToString("N"));

    [Fact]
    public void AnEnabledModMergesItsContentAndRunsItsScript()
    {
        string dir = newfolder();
        string ship = Resources.Load<TextAsset>("SHIPS/aidrone").text.Replace("\"aidrone\"", "\"modcutter\"");
        mod(dir, "Cutters", "\"compatibility\":\"" + version + "\",\"script\":\"Cutters.dll\",\"ships\":[\"modcutter.json\"]",
            ("0Items.json", "{\"items\":[" + item("cutterpart", "Cutter part") + "," + item("welder", "Cutter welder") + "]}"),
            ("0Blocks.json", "{\"blockinfo\":[{\"identifier\":\"cutterhull\",\"name\":\"Cutter hull\",\"maxhp\":50,\"replacewith\":-1,\"ghostblock\":[\"cube\"],\"components\":[{\"name\":\"SUBCOMP-0\",\"mesh\":\"cube\",\"layer\":14,\"collider\":\"box;1;1;1;0;0;0\",\"childof\":-1}]}]}"),
            ("modcutter.json", ship));
        File.WriteAllBytes(Path.Combine(dir, "Mods", "Cutters", "Cutters.dll"), script("Cutters", "Server", "Client"));
        var logs = new List<string>();
        try
        {
            using (var g = start(dir, logs))
            {
                var d = g.datactrl;
                Assert.Equal("Vanilla mod", g.refs.menu.modtemplate.transform.parent.GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text);
                Assert.Equal("Cutters mod", row(g, "Cutters").GetChild(1).GetChild(0).GetComponent<Text>().text);
                Assert.Contains("[items:2] [blocks:1] [ships:1] [scripts:1]", row(g, "Cutters").GetChild(4).GetChild(0).GetChild(0).GetComponent<Text>().text);
                Assert.Equal("Enable", rowbutton(g, "Cutters"));
                Assert.False(d.itemdata.ContainsKey("cutterpart"));

                row(g, "Cutters").GetChild(5).GetComponent<Button>().onClick.Invoke();
                g.step();
                Assert.Contains("{\"mod\":\"Cutters\",\"active\":true}", File.ReadAllText(Path.Combine(dir, "Data", "Loaded.json")));
                Assert.Equal("Disable", rowbutton(g, "Cutters"));
                Assert.Equal(3, g.refs.menu.modtemplate.transform.parent.childCount);//vanilla, template, the mod once
                Assert.Equal("Cutter part", d.itemdata["cutterpart"].name);
                Assert.Equal("Cutter welder", d.itemdata["welder"].name);
                Assert.True(d.itemdata.ContainsKey("bullet33mm"));
                Assert.Equal("Cutter hull", d.blockiddata[d.blockdata["cutterhull"].index].name);
                Assert.Equal("modcutter", d.designdata["modcutter"].shipclass);
                Assert.Contains(logs, l => l.Contains("Dupped item welder"));
                Assert.True(g.refs.menu.paneldisclaimer.activeSelf);

                g.newgame();
                Assert.Equal(5, g.netctrl.gamestage);
                Assert.Contains("Log: Cutters Start_Server", logs);
                Assert.DoesNotContain("Log: Cutters Start_Client", logs);
                Assert.Empty(g.errors);
            }
            using (var g = start(dir, logs))//the next start keeps it on
            {
                Assert.Equal("Cutter welder", g.datactrl.itemdata["welder"].name);
                row(g, "Cutters").GetChild(5).GetComponent<Button>().onClick.Invoke();
                Assert.Equal("Welder", g.datactrl.itemdata["welder"].name);
                Assert.False(g.datactrl.itemdata.ContainsKey("cutterpart"));
                Assert.Contains("{\"mod\":\"Cutters\",\"active\":false}", File.ReadAllText(Path.Combine(dir, "Data", "Loaded.json")));
                Assert.Empty(g.errors);
            }
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void AModForAnotherVersionOrWithoutModinfoStaysOut()
    {
        string dir = newfolder();
        mod(dir, "Oldies", "\"compatibility\":\"Pre-Alpha v0.10\"", ("0Items.json", "{\"items\":[" + item("oldpart", "Old part") + "]}"));
        Directory.CreateDirectory(Path.Combine(dir, "Mods", "Loose"));
        Directory.CreateDirectory(Path.Combine(dir, "Data"));
        File.WriteAllText(Path.Combine(dir, "Data", "Loaded.json"), "{\"mods\":[{\"mod\":\"Oldies\",\"active\":true}]}");
        var logs = new List<string>();
        try
        {
            using var g = start(dir, logs);
            Assert.Equal(3, g.refs.menu.modtemplate.transform.parent.childCount);//vanilla, template, Oldies: no row for Loose
            Assert.Equal("Incompatible", rowbutton(g, "Oldies"));
            row(g, "Oldies").GetChild(5).GetComponent<Button>().onClick.Invoke();
            Assert.Equal("Incompatible", rowbutton(g, "Oldies"));
            Assert.False(g.datactrl.itemdata.ContainsKey("oldpart"));
            Assert.Contains("Warning: Missing Modinfo.json file for mod in folder:Loose", logs);
            Assert.Empty(g.errors);
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void AScriptWithoutTheStartMethodOnlyWarns()
    {
        string dir = newfolder();
        mod(dir, "Quiet", "\"compatibility\":\"" + version + "\",\"script\":\"Quiet.dll\"");
        File.WriteAllBytes(Path.Combine(dir, "Mods", "Quiet", "Quiet.dll"), script("Quiet", "Client"));
        mod(dir, "Lost", "\"compatibility\":\"" + version + "\",\"script\":\"Lost.dll\"");
        Directory.CreateDirectory(Path.Combine(dir, "Data"));
        File.WriteAllText(Path.Combine(dir, "Data", "Loaded.json"), "{\"mods\":[{\"mod\":\"Quiet\",\"active\":true},{\"mod\":\"Lost\",\"active\":true}]}");
        var logs = new List<string>();
        try
        {
            using var g = start(dir, logs);
            Assert.Contains("Warning: Missing dll:Lost.dll", logs);
            Assert.Single(g.datactrl.modscripts);
            g.newgame();
            Assert.Equal(5, g.netctrl.gamestage);
            Assert.Contains("Warning: Mod method  Start_Client/Server() doesn't exist!!", logs);
            Assert.DoesNotContain("Log: Quiet Start_Client", logs);
            Assert.Empty(g.errors);
        }
        finally { Directory.Delete(dir, true); }
    }
}
