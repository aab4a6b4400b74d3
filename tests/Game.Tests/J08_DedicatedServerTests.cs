using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J8: the dedicated server started from the command line (the built Player as a child process, its own data folder,
// the test's hub ports), and its admin's "/dedi" commands sent from a game that joined it.
public class J08_DedicatedServerTests
{
    sealed class Server : IDisposable
    {
        public readonly Process process;
        public readonly string data;
        readonly List<string> output = new List<string>();

        public Server(string data, params string[] args)
        {
            this.data = data;
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
            foreach (string a in args) psi.ArgumentList.Add(a);
            psi.Environment["UNITY_PERSISTENT_DATA_PATH"] = data;
            process = Process.Start(psi);
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }
        public string log { get { lock (output) return string.Join("\n", output); } }
        public void Dispose()
        {
            if (!process.HasExited) process.Kill(true);
            process.WaitForExit();
        }
    }

    // steps the game's frames in real time until the condition holds (20 s at most)
    static void until(TestGame g, Func<bool> done, string what, Server server)
    {
        var end = DateTime.UtcNow.AddSeconds(20);
        while (!done())
        {
            Assert.True(DateTime.UtcNow < end, "timed out waiting for " + what + "\nserver:\n" + server.log);
            g.step();
            Thread.Sleep(5);
        }
    }

    // a chat line sent as the player types it; the server's answer as it shows in the chat
    static string dedi(TestGame g, Server server, string command)
    {
        Transform chat = g.refs.ui.texting.transform.parent;
        int lines = chat.childCount;
        g.plctrl.onChatEntered(command);
        until(g, () => chat.childCount > lines, "the answer to " + command, server);
        return chat.GetChild(lines).GetComponent<Text>().text;
    }

    [Fact]
    public void TheCommandLineSetsUpTheServerAndItsAdminRunsDediCommands()
    {
        using var g = new TestGame();
        g.step(20);
        int me = g.datactrl.playerinfo.playerid;
        using var server = new Server(g.data + "-server", "-batchmode", "-savename=dedi", "-gametype=survival", "-seed=77", "-maxplayers=4", "-password=pw",
            "-adminplayers=5," + me, "-sectorsize=1", "-planetsize=2", "-wavecount=3", "-allowbuildoutside=true", "-allowclientcreative=true", "-maxfps=300");
        try
        {
            // the server list shows it; join it with its password
            Transform list = g.refs.menu.servertemplate.transform.parent;
            until(g, () => list.childCount > 1, "the server in the list", server);
            string row = list.GetChild(1).GetChild(0).GetComponent<Text>().text;
            Assert.StartsWith("<b>dedi</b> [survival] Server (dedicated)\n1/4 players, password, PHOTON", row);
            g.refs.menu.joinpassword.text = "pw";
            list.GetChild(1).GetChild(1).GetComponent<Button>().onClick.Invoke();
            until(g, () => g.netctrl.gamestage == 5, "the join", server);

            Assert.Matches(@"^<color=yellow>\(Server\)\[\d+:Server:OFL\]\[" + me + @":.*:ONL\]</color>$", dedi(g, server, "/dedi listplayers"));
            Assert.Equal("<color=yellow>(Server)Incorrect playerid.</color>", dedi(g, server, "/dedi kick abc"));
            Assert.Equal("<color=yellow>(Server)Server:</color>Saved!", dedi(g, server, "/dedi save"));

            // the save holds the command line's game settings; the frame limit is in the settings file
            Universe saved = JsonUtility.FromJson<Universe>(File.ReadAllText(Path.Combine(server.data, "Saves", "dedi.asv")));
            Assert.Equal(("dedi", "survival", "77", 4, "pw"), (saved.savename, saved.gametype, saved.seed, saved.maxplayers, saved.password));
            Assert.Equal((100000, 8000, 3, true, true), (saved.sectorsize, saved.planetsize, saved.wavedifficulty, saved.canbuildoutside, saved.clientcreative));
            Assert.Contains("\"d5\":30,", File.ReadAllText(Path.Combine(server.data, "Data", "GameSettings.json")));

            // no longer an admin: refused, the server keeps running
            Assert.Equal("<color=yellow>(Server)Removed admin:" + me + "</color>", dedi(g, server, "/dedi removeadmin " + me));
            Assert.Equal("(Server)You don't have the permission to run this command.", dedi(g, server, "/dedi exit"));
            g.step(10);
            Assert.False(server.process.HasExited);
            Assert.Empty(g.errors);
        }
        finally
        {
            server.Dispose();
            Directory.Delete(server.data, true);
        }
    }

    [Fact]
    public void ASaveOfTheNameIsLoadedInsteadOfANewGame()
    {
        // a save of seed 42 made by a game here, in the server's folder
        using var g = new TestGame();
        g.newgame("survival", "42", "kept");
        g.refs.ui.escbuton3.GetComponent<Button>().onClick.Invoke();
        string sector = "(id:" + g.game.univ.currentsector + ")";
        string data = g.data + "-server";
        Directory.CreateDirectory(Path.Combine(data, "Saves"));
        File.Copy(Path.Combine(g.data, "Saves", "kept.asv"), Path.Combine(data, "Saves", "kept.asv"));
        try
        {
            // seed 77 would start in another sector
            using var server = new Server(data, "-batchmode", "-savename=kept", "-gametype=survival", "-seed=77");
            var end = DateTime.UtcNow.AddSeconds(20);
            while (!server.log.Contains("SERVER STARTED") && DateTime.UtcNow < end) Thread.Sleep(50);
            Assert.Contains("Load sector ", server.log);
            Assert.Contains(sector, server.log);
            Assert.Contains("SERVER STARTED", server.log);
        }
        finally
        {
            Directory.Delete(data, true);
        }
    }

    [Theory]
    [InlineData("-maxplayers=abc", "Invalid format for maxplayers:-maxplayers=abc")]
    [InlineData("-adminplayers=5,x", "Invalid format for adminplayers:-adminplayers=5,x")]
    [InlineData("-savename", "Invalid format for batch, -param=\"value\" but have:-savename")]
    public void AMalformedOptionLogsTheErrorAndQuits(string option, string error)
    {
        using var g = new TestGame(start: false);
        using var server = new Server(g.data, "-batchmode", "-gametype=survival", option);
        Assert.True(server.process.WaitForExit(15000), "the server did not quit\n" + server.log);
        server.process.WaitForExit();//the output read to its end
        Assert.Contains(error, server.log);
        Assert.DoesNotContain("SERVER STARTED", server.log);
        Assert.Contains(error, File.ReadAllText(Path.Combine(g.data, "errors.log")));
    }
}
