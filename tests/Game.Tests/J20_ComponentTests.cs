using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// J20: the ship components react to their buttons, commands and timers, and their state reaches the other players.
// Shared path: a new game, the player's own ship (ship 0), blocks added through SHIP_Control.spawncube; presses as the
// player's interact makes them; the other players are a wire in place of the server adapter that keeps what the host sends.
public class J20
{
    // stands in for the connected clients: keeps every message the host sends them
    public sealed class Wire : ServerAdapter
    {
        public readonly List<NetMsg> sent = new List<NetMsg>();
        public readonly List<byte[]> passed = new List<byte[]>();
        public bool haspeers => true;
        public int peercount => 1;
        public byteArrIntIntDelegate onMsgReceived { get; set; }
        public intDelegate onPeerConnected { get; set; }
        public intStringDelegate onPeerDisconnected { get; set; }
        public bool StartServer(int port, int maxconnections, ServerListInfo serverinfo) => true;
        public void StopServer() { }
        public void Update() { }
        public void send(byte[] data, int len, bool reliable) => passed.Add(data.Take(len).ToArray());
        public void send(NetMsg msg) => sent.Add(msg);
        public void sendToClient(byte[] data, int len, bool reliable, int conid) => send(data, len, reliable);
        public void sendToClient(NetMsg msg, int conid) => send(msg);
        public void sendToClientsExceptCon(byte[] data, int len, bool reliable, int conid) => send(data, len, reliable);
        public void sendToClientsExceptCon(NetMsg msg, int conid) => send(msg);
        public void confirmreceived(byte msgindex, int conid) { }
        public void disconnectplayer(int conid) { }
        public Vector2Int getnetwindowsize() => new Vector2Int(0, 0);
        public string getstats() => "";
        public string getping() => "";
        public List<T> of<T>() where T : NetMsg => sent.OfType<T>().ToList();
    }

    public readonly TestGame g;
    public readonly SHIP_Control ship;
    public Wire wire;
    public readonly List<string> warnings = new List<string>();

    public J20(TestGame game)
    {
        g = game;
        g.newgame();
        g.step(20);
        ship = g.game.ships[0];
        g.closeoverlay();
        Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Warning) warnings.Add(text); };
    }

    // a client connects: from now on the host sends what it shares
    public Wire connect()
    {
        wire = new Wire();
        typeof(NETWORK_Control).GetField("netserver", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(g.netctrl, wire);
        g.netctrl.ismultiplayer = true;
        return wire;
    }

    // a block built into the player's ship as the build tool does it; its index
    public int spawn(int type, int x, int y, int z, int roty = 0)
    {
        var before = ship.blocksbytype[type].Keys.ToList();
        Assert.Equal("ok", ship.spawncube(type, -1, x, y, z, 0, roty, 0, true));
        g.step(2);
        return ship.blocksbytype[type].Keys.Except(before).Single();
    }

    public IComp comp(int index) => ship.cubes[index].cubectrl;
    public int state(int index) => ship.cubes[index].state;
    public GameObject go(int index) => ship.cubes[index].cube;
    public GameObject child(int index, string name) => go(index).GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;

    // the player presses a button of a block: looks at its BUTTON-id part and presses the use key
    public void click(int index, int button)
    {
        look(child(index, "BUTTON-" + button));
        Assert.Equal((2, index, button), (g.plctrl.interact.type, g.plctrl.interact.blockid, g.plctrl.interact.buttonid));
        g.press((KeyCode)g.plctrl.bindings[0, 18]);
        g.step(4); // the player is held for 0.1 s after a press
    }

    // the player uses a part of a block (SUBCOMP-id) with the interact key
    public void use(int index, string part)
    {
        look(child(index, part));
        Assert.Equal((1, index), (g.plctrl.interact.type, g.plctrl.interact.blockid));
        g.press((KeyCode)g.plctrl.bindings[0, 24]);
        g.step(4);
    }

    // the player stands on the deck before the face of a block that a part of it sits on (its front, or its back for a part
    // behind the middle), across from the part, and turns to it with the mouse (the interaction ray of PLAYER_Control.drawrays)
    public void look(GameObject part)
    {
        Transform block = part.transform;
        while (!block.name.StartsWith("COMP-")) block = block.parent;
        Vector3 local = block.InverseTransformPoint(part.transform.position);
        Vector3 f = new Vector3(0, 0, local.z < -0.01f ? -1 : 1);
        Vector3 stand = new Vector3(local.x, 2 * (float)System.Math.Floor(local.y / 2), f.z * 0.95f);//on the deck the part is on (decks 2 apart)
        Transform body = g.plctrl.transf;
        (body.position, body.rotation) = (block.TransformPoint(stand), Quaternion.LookRotation(-block.TransformDirection(f), ship.transf.up));
        g.refs.pl.head.localPosition = new Vector3(0, 1.2f, 0.043f);//a standing player's head (REFERENCES_Control)
        g.refs.pl.head.localRotation = Quaternion.identity;
        g.aim(part.transform);
    }

    // what the player was told (the popups shown and queued)
    public List<string> popups()
    {
        Transform parent = g.refs.vfx.textpopup.transform.parent;
        var shown = parent.GetComponentsInChildren<UnityEngine.UI.Text>(true).Select(t => t.text);
        var queue = (System.Collections.IEnumerable)typeof(PLAYER_Control).GetField("taskpopup", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(g.plctrl);
        var queued = queue.Cast<object>().Select(t => (string)t.GetType().GetField("text").GetValue(t));
        return shown.Concat(queued).ToList();
    }

    // a message as it arrives over the network: from the host at a client, or from a client (connection 1) at the host
    public void receive(NetMsg msg, bool fromclient = false)
    {
        byte[] data = Utils.serializeNetMsg(msg, !fromclient);
        if (fromclient) g.netctrl.decodemessageserver(data, data.Length, 1);
        else g.netctrl.decodemessageclient(data, data.Length, 0);
        g.step();
    }
}

public class J20_ComponentTests
{
    [Fact]
    public void TheShipsDoorOpensClosesAndRunsAutomaticOnItsButtonsAndTellsTheOthers()
    {
        using var g = new TestGame();
        var t = new J20(g);
        var w = t.connect();
        int door = t.ship.blocksbytype[35].Keys.Single();
        Assert.Equal(2, t.state(door)); // powered, closed

        t.click(door, 1);
        Assert.Equal(3, t.state(door));
        Assert.True(g.game.hasanim(t.go(door)));
        Assert.True(t.child(door, "BUTTON-2").activeSelf);
        Assert.False(t.child(door, "BUTTON-1").activeSelf);
        var m = w.of<Msg_49_SyncCompState>().Single();
        Assert.Equal((0, door, 3), (m.shipid, m.blockid, m.state));
        t.click(door, 2);
        Assert.Equal(2, t.state(door));

        // automatic: opens while a player stands at it (the one that switched it), closes when the player walks off and
        // opens again when the player walks back
        t.click(door, 3);
        Assert.Equal(5, t.state(door));
        g.closeoverlay();
        g.hold(KeyCode.S, 80);
        Assert.Equal(4, t.state(door));
        g.hold(KeyCode.W, 80);
        Assert.Equal(5, t.state(door));
        g.hold(KeyCode.S, 80);
        Assert.Equal(4, t.state(door));

        // a client's press that doesn't fit the state (open while automatic; the button is hidden here) changes nothing
        t.receive(new Msg_17_Sendpress { shipid = 0, blockid = door, buttonid = 1, buttontype = 1 }, true);
        Assert.Equal(4, t.state(door));

        // doors switched off at the console: closed, only the maintenance lever opens them halfway
        int elec = t.ship.blocksbytype[16].Keys.Single();
        t.click(elec, 0);
        t.click(elec, 549);
        Assert.Equal(0, t.state(door));
        Assert.True(t.child(door, "BUTTON-0").activeSelf);
        t.click(door, 0);
        Assert.Equal(1, t.state(door));
        Assert.Equal(new[] { 3, 2, 4, 5, 4, 5, 4 }, w.of<Msg_49_SyncCompState>().Select(x => x.state).Where(x => x > 1));
        Assert.Empty(g.errors);
    }

    [Fact]
    public void TheOtherPlayersPressesAndStatesArriveAndThePressesArePassedOn()
    {
        using var g = new TestGame();
        var t = new J20(g);
        var w = t.connect();
        int door = t.ship.blocksbytype[35].Keys.Single();
        int sign = t.spawn(19, 6, 0, 0), hatch = t.spawn(34, 7, 0, 0), text = t.spawn(32, 8, 0, 0);
        w.passed.Clear();

        // the host's door state (Msg_49) at a client
        t.receive(new Msg_49_SyncCompState { shipid = 0, blockid = door, state = 3 });
        Assert.Equal(3, t.state(door));
        Assert.True(t.child(door, "BUTTON-2").activeSelf);

        // a client's press (Msg_17), command (Msg_44) and text (Msg_60) at the host, passed on to all clients
        t.receive(new Msg_17_Sendpress { shipid = 0, blockid = sign, buttonid = 1, buttontype = 1, state = 7 }, true);
        Assert.Equal(1, t.state(sign));
        t.receive(new Msg_44_Compcmd { shipid = 0, compid = hatch, cmd = CMD.ANY, data1 = 1, data2 = 7 }, true);
        Assert.Equal(1, t.state(hatch));
        t.receive(new Msg_60_SyncBlockText { shipid = 0, blockid = text, text = "Deck 2" }, true);
        Assert.Equal("Deck 2", t.ship.storestring[text]);
        Assert.Equal("Deck 2", t.child(text, "TEXT").GetComponent<TextMesh>().text);
        Assert.Equal(new byte[] { 17, 44, 60 }, w.passed.Select(d => d[0]));
        Assert.Empty(g.errors);

        // a press for a ship that isn't here, a command for a block past the ship's end: refused, nothing else changes
        t.receive(new Msg_17_Sendpress { shipid = 99, blockid = sign, buttonid = 1 }, true);
        Assert.Contains(t.warnings, x => x.StartsWith("Error: buttonpress command received:missing ship:99"));
        t.receive(new Msg_44_Compcmd { shipid = 0, compid = t.ship.cubes.Length, cmd = CMD.ANY, data1 = 0 }, true);
        Assert.Equal(new[] { "Missing block, id:" + t.ship.cubes.Length + " [N712]" }, g.errors.Select(e => e.Split('\n')[0]));
        Assert.Equal(1, t.state(sign));
        Assert.Equal(1, t.state(hatch));
    }

    [Fact]
    public void TheTextPanelShowsWhatThePlayerWritesAtItAndSharesIt()
    {
        using var g = new TestGame();
        var t = new J20(g);
        var w = t.connect();
        int text = t.spawn(32, 6, 0, 0);
        Assert.Equal("/edittext [text]", t.child(text, "TEXT").GetComponent<TextMesh>().text);

        // the player looks at the panel (as the interaction ray sets it) and types the command
        var look = g.plctrl.interact;
        look.entitytype = 1; look.entityid = 0; look.blockid = text; look.blocktype = 32;
        g.plctrl.onChatEntered("/edittext Cargo\\nbay");
        g.step();
        Assert.Equal("Cargo\nbay", t.child(text, "TEXT").GetComponent<TextMesh>().text);
        var m = w.of<Msg_60_SyncBlockText>().Single();
        Assert.Equal((0, text, "Cargo\nbay"), (m.shipid, m.blockid, m.text));

        // looking at nothing
        look.entitytype = 0;
        g.plctrl.onChatEntered("/edittext Other");
        g.step();
        Assert.Contains("Not looking at a block!", t.popups());
        Assert.Equal("Cargo\nbay", t.child(text, "TEXT").GetComponent<TextMesh>().text);
        Assert.Single(w.of<Msg_60_SyncBlockText>());
        Assert.Empty(g.errors);
    }
}
