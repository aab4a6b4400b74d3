using System;
using System.Collections.Generic;
using System.Threading;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J9 and J10: two game processes in one test, each the game as stubs/Player builds it in its own load context (own statics,
// engine loop and data folder); one hosts a multiplayer new game through the menu, the other finds it in the menu's server
// list and joins, over the Photon or the Steamworks stand-in's loopback hub.
public class J09_MultiplayerTests : IDisposable
{
    GamePair p;
    dynamic host, guest;

    // both games up on fresh hub ports; the host runs a multiplayer new game
    void start(string provider, string password = "")
    {
        p = new GamePair("MPGame");
        host = p.host;
        guest = p.guest;
        p.until(() => host.online(provider) && guest.online(provider), "the menus' " + provider + " icons");
        host.hostgame(provider, password);
        p.until(() => host.stage == 5, "the host's game");
    }

    // the guest picks the host's line in the server list; true when it got in, false when refused
    bool join(string password = "")
    {
        guest.joinpassword(password);
        return p.join();
    }

    public void Dispose() => p?.Dispose();

    [Theory]
    [InlineData("PHOTON")]
    [InlineData("STEAM")]
    public void GuestJoinsFromTheListBothSeeEachOtherChatAndLeaveCleanly(string provider)
    {
        start(provider);
        Assert.True(join());
        Assert.Contains(provider, guest.servers);
        Assert.Equal("1:Guesty", host.seen);
        Assert.Equal("0:Hosty", guest.seen);
        Assert.Contains("Guesty has joined your crew.", host.chat);
        Assert.Contains("Joined the crew.", guest.chat);
        Assert.Equal(host.ships, guest.ships);

        guest.move(1.5f, 0, 0);
        host.move(0, 0, -2f);
        p.until(() => host.sees("Guesty") == guest.position && guest.sees("Hosty") == host.position, "the positions");

        guest.say("hello crew");
        host.say("welcome aboard");
        p.until(() => host.chat.Contains("Guesty: hello crew") && guest.chat.Contains("Hosty: welcome aboard"), "the chat");

        guest.exit();
        p.until(() => host.chat.Contains("Guesty has left for shore leave."), "the host to see the guest leave");
        Assert.DoesNotContain("Guesty timed out.", host.chat);
        Assert.Equal(0, guest.stage);
        Assert.Equal("", guest.seen);
        Assert.Equal("", host.seen);
        Assert.Equal("Hosty:-1,Guesty:-1", host.records);
        Assert.Equal("", host.errors + guest.errors);
    }

    // a Steam lobby is listed before its host's next frame sets its "serverinfo"
    [Fact]
    public void SteamServerListDropsAGoneServerWhileTheNewLobbyHasNoInfoYet()
    {
        start("STEAM");
        p.until(() => guest.servers.Contains("<b>crew</b>"), "the server in the list", 10);
        host.exit();
        host.hostgame("STEAM", "", "crew2");
        for (int i = 0; i < 400; i++) { guest.step(); Thread.Sleep(1); }//two refreshes of the list while the host waits
        Assert.Equal("", guest.servers);
        p.until(() => guest.servers.Contains("<b>crew2</b>"), "the new server in the list", 10);
        Assert.DoesNotContain("<b>crew</b>", guest.servers);
        Assert.Equal("", host.errors + guest.errors);
    }

    [Fact]
    public void AdmissionRefusesWrongPasswordTakenNameOtherVersionAndBannedPlayer()
    {
        start("PHOTON", "secret");
        Assert.False(join("wrong"));
        Assert.Contains("password", guest.servers);
        Assert.Equal("Unable to join\nInvalid password", guest.notification);

        guest.rename("Hosty");
        Assert.False(join("secret"));
        Assert.Equal("Unable to join\nThe name 'Hosty' is already taken", guest.notification);
        guest.rename("Guesty");

        guest.version = "Pre-Alpha v0.10.9";
        Assert.False(join("secret"));
        Assert.Equal("Unable to join\nDifferent version(you:Pre-Alpha v0.10.9, server:Pre-Alpha v0.11.1)", guest.notification);
        guest.version = host.version;
        Assert.Equal(0, guest.stage);
        Assert.Equal("", host.seen);
        Assert.Equal("Hosty:-1", host.records);

        Assert.True(join("secret"));
        host.roster("Guesty", 2);//the roster's ban button
        p.until(() => guest.stage == 0 && host.seen == "", "the ban");
        Assert.Equal("You have been banned.", guest.notification);
        Assert.False(join("secret"));
        Assert.Equal("Unable to join\nYou are banned. :/", guest.notification);
        Assert.Equal("", host.errors + guest.errors);
    }

    [Theory]
    [InlineData("PHOTON")]
    [InlineData("STEAM")]
    public void KickedGuestIsBackAtTheMenuAndReturnsToItsOwnRecord(string provider)
    {
        start(provider);
        Assert.True(join());
        host.roster("Guesty", 1);//the roster's kick button
        p.until(() => guest.stage == 0 && host.seen == "", "the kick");
        Assert.Contains("Guesty has left for shore leave.", host.chat);
        Assert.Equal("You have been kicked.", guest.notification);
        Assert.Equal("", guest.seen);
        Assert.Equal("Hosty:-1,Guesty:-1", host.records);

        Assert.True(join());
        Assert.Contains("Guesty returned from shore leave.", host.chat);
        Assert.Equal("Hosty:-1,Guesty:1", host.records);
        Assert.Equal("1:Guesty", host.seen);

        host.exit();
        p.until(() => guest.stage == 0, "the guest to see the host leave");
        Assert.Equal("", guest.seen);
        Assert.Equal("", host.errors + guest.errors);
    }

    [Theory]
    [InlineData("PHOTON")]
    [InlineData("STEAM")]
    public void LostReliableMessageIsResentAndArrivesOnce(string provider)
    {
        start(provider);
        Assert.True(join());
        p.until(() => host.window == "0,0" && guest.window == "0,0", "the joins' confirmations");

        guest.losing = true;
        host.say("welcome aboard");
        for (int i = 0; i < 10; i++) { host.step(); guest.step(); Thread.Sleep(5); }
        guest.losing = false;
        Assert.DoesNotContain("Hosty: welcome aboard", guest.chat);
        Assert.NotEqual("0,0", host.window);//the host waits for the guest's confirmation

        p.until(() => guest.chat.Contains("Hosty: welcome aboard"), "the resent chat");
        Assert.Contains("RESENDING:", host.log);
        p.until(() => host.window == "0,0", "the confirmation");
        for (int i = 0; i < 20; i++) { host.step(); guest.step(); Thread.Sleep(2); }
        Assert.Single(guest.chat, (Predicate<string>)(l => l == "Hosty: welcome aboard"));
        Assert.Equal("", host.errors + guest.errors);
    }
}

// One game of J09's pair (see PeerGame): its menu, roster, players and chat, and a network that can lose what reaches it.
public class MPGame : PeerGame
{
    public bool losing;//the network loses what reaches this game

    public MPGame(int playerid, string name) : base(playerid, name) { }

    static PhotonNetwork.EventCallback heldevents;
    static readonly byte[] lost = new byte[262143];
    public override void step()
    {
        if (losing && heldevents == null) { heldevents = PhotonNetwork.OnEventCall; PhotonNetwork.OnEventCall = null; }
        if (!losing && heldevents != null) { PhotonNetwork.OnEventCall = heldevents; heldevents = null; }
        if (losing) while (SteamNetworking.IsP2PPacketAvailable(out uint _)) SteamNetworking.ReadP2PPacket(lost, (uint)lost.Length, out uint _, out CSteamID _);
        g.step();
    }

    public string version { get => g.game.version; set => g.game.version = value; }
    public string notification => g.refs.menu.notification.text;
    public string window { get { Vector2Int w = g.netctrl.getnetwindowsize(); return w.x + "," + w.y; } }

    // the menu's profile name and join password fields
    public void rename(string name) { g.refs.menu.playername.text = name; g.refs.menu.playername.onEndEdit.Invoke(name); }
    public void joinpassword(string password) { g.refs.menu.joinpassword.text = password; }

    // a button (1 kick, 2 ban) on the PDA roster's line of a player
    public void roster(string name, int button)
    {
        Transform rows = g.refs.pda.roster.transform.parent;
        for (int i = 1; i < rows.childCount; i++)
            if (rows.GetChild(i).GetChild(0).GetComponent<Text>().text.Contains(name)) { rows.GetChild(i).GetChild(button).GetComponent<Button>().onClick.Invoke(); return; }
    }

    // the ships here: id:class:deck height of the hull built
    public string ships
    {
        get
        {
            var l = new List<string>();
            foreach (SHIP_Control s in g.game.ships.Values) l.Add(s.shipid + ":" + s.shipclass + ":" + s.deckheighttosave);
            l.Sort();
            return string.Join(",", l);
        }
    }
    // the host's records of the players: name:connection
    public string records => string.Join(",", g.game.players1.ConvertAll(p => p.details.name + ":" + p.connid));

    static string format(Transform t) => t.localPosition.x.ToString("0.0") + "," + t.localPosition.y.ToString("0.0") + "," + t.localPosition.z.ToString("0.0") + "@" + (t.parent == null ? "" : t.parent.name);
    public string position => format(g.plctrl.transf);
    public string sees(string name)
    {
        foreach (NETWORK_Control.MPPlayer p in g.netctrl.mpplayers) if (p.inuse && p.name == name) return format(p.transf);
        return null;
    }
    public void move(float x, float y, float z) { g.plctrl.transf.localPosition += new Vector3(x, y, z); }

    public void say(string text) { g.plctrl.onChatEntered(text); }
    public void exit() { g.plctrl.keyupdate("exit"); }
}
