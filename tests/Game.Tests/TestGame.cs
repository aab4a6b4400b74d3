using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// The game started as stubs/Player starts it, in a fresh scene and its own data folder; a test steps its frames.
public sealed class TestGame : IDisposable
{
    public readonly string data;
    readonly bool owndata;//a folder the test passes in outlives the game (a next start reads it)
    public readonly List<string> errors = new List<string>();
    public GameObject root;

    public TestGame(string data = null, bool start = true)
    {
        Engine.Reset();
        owndata = data == null;
        this.data = data ?? Path.Combine(Path.GetTempPath(), "adrorium-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", this.data);
        // its own Photon and Steam hubs, away from any other game on this machine
        foreach (string port in new[] { "PHOTON_PORT", "STEAM_PORT" })
        {
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            Environment.SetEnvironmentVariable(port, ((System.Net.IPEndPoint)l.LocalEndpoint).Port.ToString());
            l.Stop();
        }
        Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text + "\n" + stack); };
        if (start) root = UnityPlayer.BuildScene();
    }

    public T get<T>() where T : Component => root.GetComponent<T>();
    public GAME_Control game => get<GAME_Control>();
    public DATA_Control datactrl => get<DATA_Control>();
    public CANVAS_Control canvctrl => get<CANVAS_Control>();
    public PLAYER_Control plctrl => get<PLAYER_Control>();
    public NETWORK_Control netctrl => get<NETWORK_Control>();
    public REFERENCES_Control refs => get<REFERENCES_Control>();

    // frames of 0.02 s
    public void step(int frames = 1) { for (int i = 0; i < frames; i++) Engine.Step(0.02f); }
    // steps until the condition holds or the frames run out
    public bool stepuntil(Func<bool> done, int frames = 1000)
    {
        for (int i = 0; i < frames && !done(); i++) step();
        return done();
    }
    // a new single-player game through the new-game menu's setters and its start button (J6)
    public void newgame(string gametype = "survival", string seed = "42", string savename = "test")
    {
        step(20);//the player's start-up (PLAYER_Control.initAwake) takes its frames
        canvctrl.togglecanvas(1);
        canvctrl.setgametype(gametype);
        canvctrl.setseed(seed);
        canvctrl.setsavename(savename);
        canvctrl.startgame();
        step(5);
    }

    // a key held for one frame, then let go
    public void press(KeyCode key) { Input.SetKey(key, true); step(); Input.SetKey(key, false); step(); }
    // a key held for some frames, then let go
    public void hold(KeyCode key, int frames) { Input.SetKey(key, true); step(frames); Input.SetKey(key, false); step(); }

    // the new game's start overlay clicked away: the player moves
    public void closeoverlay() => refs.ui.startupoverlay.GetComponent<UnityEngine.EventSystems.EventTrigger>().OnPointerClick(null);
    // a chat line as the player types it: the chat key opens the input, the text, the chat key sends
    public void say(string text) { press(KeyCode.Return); refs.ui.textinginput.text = text; press(KeyCode.Return); }
    // the lines printed in the chat
    public List<string> chat()
    {
        var lines = new List<string>();
        Transform area = refs.ui.texting.transform.parent;
        for (int i = 0; i < area.childCount; i++)
        {
            if (area.GetChild(i).gameObject != refs.ui.texting.gameObject) lines.Add(area.GetChild(i).GetComponent<UnityEngine.UI.Text>().text);
        }
        return lines;
    }
    // the popup texts on the screen
    public List<string> popups()
    {
        var texts = new List<string>();
        Transform area = refs.vfx.textpopup.transform.parent;
        for (int i = 0; i < area.childCount; i++)
        {
            if (area.GetChild(i).gameObject != refs.vfx.textpopup) texts.Add(area.GetChild(i).GetChild(0).GetComponent<UnityEngine.UI.Text>().text);
        }
        return texts;
    }
    // the mouse turns the player and tilts its head to look at a point (a frame each; the mouse turns 2 degrees a unit)
    public void lookat(Vector3 target)
    {
        Transform body = plctrl.transf, head = refs.pl.head;
        Vector3 d = body.InverseTransformPoint(target) - head.localPosition;
        Input.SetAxis("Axis 0", Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg / 2f);
        step();
        Input.SetAxis("Axis 0", 0f);
        d = body.InverseTransformPoint(target) - head.localPosition;
        float pitch = head.localEulerAngles.x > 180f ? head.localEulerAngles.x - 360f : head.localEulerAngles.x;
        float down = Mathf.Atan2(-d.y, new Vector2(d.x, d.z).magnitude) * Mathf.Rad2Deg;
        Input.SetAxis("Axis 1", -(down - pitch) / 2f);
        step();
        Input.SetAxis("Axis 1", 0f);
        step();
    }
    // creative flight (on with F2, creative on) carries the player 6 cm a frame along its own axes: to a point, then on its boots again
    public void flyto(Vector3 target)
    {
        press(KeyCode.F2);
        Vector3 d = plctrl.transf.InverseTransformVector(target - plctrl.transf.position);
        hold(d.x > 0 ? KeyCode.D : KeyCode.A, Mathf.RoundToInt(Mathf.Abs(d.x) / 0.06f));
        hold(d.z > 0 ? KeyCode.W : KeyCode.S, Mathf.RoundToInt(Mathf.Abs(d.z) / 0.06f));
        hold(d.y > 0 ? KeyCode.Space : KeyCode.C, Mathf.RoundToInt(Mathf.Abs(d.y) / 0.06f));
        press(KeyCode.F2);
        step(20);
    }
    // steps until a popup shows the text (popups follow each other at 0.3 s of real time), 5 s at most
    public bool popup(string text)
    {
        var end = DateTime.UtcNow.AddSeconds(5);
        while (!popups().Contains(text) && DateTime.UtcNow < end) step();
        return popups().Contains(text);
    }

    public void Dispose()
    {
        Engine.Reset();
        if (owndata) try { Directory.Delete(data, true); } catch (IOException) { }
    }
}
