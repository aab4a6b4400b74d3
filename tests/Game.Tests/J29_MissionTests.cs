using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J29: missions offered by a station at the ship's electronics console (COMP_ConsElectronics, Msg_13), generated
// (generatemission), followed (checkmission), finished with rewards and scores (missionfinish); reputation and politics
// (reputationloss, Msg_46, the save's storedpolitics).
public class J29_MissionTests
{
    // a new game; the player goes to the sector's station (its marker spawns the ship when someone comes near) and the
    // ship's cockpit targets it; the player walks back into the ship and switches the electronics console on at its button
    static (J20, SHIP_Control) tostation(TestGame g)
    {
        var t = new J20(g);
        g.plctrl.creative_debug1();
        g.plctrl.onChatEntered("/tp spacestation");
        Assert.True(g.stepuntil(() => g.game.ships.Values.Any(s => s.shipclass == "spacestation"), 100));
        SHIP_Control station = g.game.ships.Values.First(s => s.shipclass == "spacestation");
        g.game.ships[0].networkcommand("settargetship", station.shipid);
        g.step(5);
        walkinto(g, t.ship);
        t.click(console(g).BLOCKID, 0);
        return (t, station);
    }
    static COMP_ConsElectronics console(TestGame g) => (COMP_ConsElectronics)g.game.ships[0].scripts[16].Values.First();
    // the console's mission list as its screen shows it
    static string offered(TestGame g) => console(g).transf.Find("MISS").GetComponent<TextMesh>().text;
    // the player looks at the button beside the n-th row of the console's mission list and presses the use key
    static void take(J20 t, int n) => t.click(console(t.g).BLOCKID, n);
    static MissionActive mission(TestGame g, string identifier) => g.game.missions.Values.First(m => m.identifier == identifier);
    static int count(TestGame g, string item) => g.plctrl.itemcount[g.datactrl.itemdata[item].index];
    static PlayerScores scores(TestGame g) => JsonUtility.FromJson<PlayerScores>(File.ReadAllText(Path.Combine(g.data, "Data", "PlayerScores")));
    // the PDA's mission list: each row's text (the list is built anew, the old rows go at the end of the frame)
    static string[] pda(TestGame g)
    {
        g.step();
        Transform rows = g.refs.pda.mission.transform.parent;
        return Enumerable.Range(1, rows.childCount - 1).Select(i => rows.GetChild(i).GetChild(0).GetComponent<Text>().text).ToArray();
    }
    static bool titled(TestGame g, string text)
    {
        Transform t = g.refs.vfx.titlepopup.transform.parent;
        return Enumerable.Range(0, t.childCount).Any(i => t.GetChild(i).gameObject.activeSelf && t.GetChild(i).GetComponent<Text>().text.Contains(text));
    }
    // a popup text shows (popups closer than 0.3 s of real time wait their turn)
    static bool popup(TestGame g, string text)
    {
        Transform t = g.refs.vfx.textpopup.transform.parent;
        for (int n = 0; n < 100; n++)
        {
            for (int i = 0; i < t.childCount; i++)
                if (t.GetChild(i).gameObject.activeSelf && t.GetChild(i).GetChild(0).GetComponent<Text>().text == text) return true;
            g.step();
            Thread.Sleep(10);
        }
        return false;
    }
    // the player walks into a ship (the player's timer finds the ship around the head); the universe recentres on a
    // player far out (grandparentcontrol, as /tp does)
    internal static void walkinto(TestGame g, SHIP_Control ship)
    {
        g.plctrl.transf.position = ship.transf.TransformPoint(new Vector3(-1, 0, -1));
        g.game.grandparentcontrol();
        g.plctrl.transf.position = ship.transf.TransformPoint(new Vector3(-1, 0, -1));
        g.plctrl.transf.rotation = ship.transf.rotation;
        g.refs.pl.head.position = ship.transf.TransformPoint(new Vector3(-1, 1, -1));
        g.step(30);
    }

    [Fact]
    public void StationOffersMissionsAtTheConsoleTheAcceptedOnesAreFinishedAndPaid()
    {
        using var g = new TestGame();
        (J20 t, SHIP_Control station) = tostation(g);
        Assert.Equal("Signal\nVisit\nDrone hunt\nJump\nDelivery", offered(g));

        take(t, 5);//Delivery: bring five iron ore; the player has 14
        take(t, 2);//Visit: board a space station
        g.step(5);
        Assert.Equal("Signal\nDrone hunt\nJump", offered(g));
        Assert.Equal(new[] { "m_reach", "m_disable", "m_jump" }, station.storemiss[0]);
        Assert.True(mission(g, "m_fetch").isfinished);//the ore was at hand: taken, 20 rounds paid
        Assert.Equal(9, count(g, "ironore"));
        Assert.Equal(50, count(g, "bullet33mm"));
        Assert.Equal(20, scores(g).Sscore);
        Assert.Equal(1, scores(g).Squests);
        Assert.Contains(pda(g), r => r.StartsWith("Visit") && r.Contains("Enter</color> <color=red>spacestation"));

        walkinto(g, station);
        Assert.Equal(station.shipid, g.plctrl.dockedidship);
        Assert.True(mission(g, "m_enter").isfinished);
        Assert.True(titled(g, "Finished mission Visit"));
        Assert.Equal(30, scores(g).Sscore);
        Assert.Equal(2, scores(g).Squests);
        Assert.StartsWith("First steps", Assert.Single(pda(g)));
        Assert.Empty(g.errors);
    }

    // the other offers: reach a beacon, disable a drone (taken by a client's Msg_13), jump to a sector
    [Fact]
    public void ReachDisableAndJumpObjectivesFollowTheWorld()
    {
        using var g = new TestGame();
        (J20 t, SHIP_Control station) = tostation(g);
        take(t, 1);//Signal: a beacon 1200 m from the station
        byte[] data = Utils.serializeNetMsg(new Msg_13_AquireMission(0, console(g).BLOCKID, station.shipid, 0, 1, "m_disable"), false);
        g.netctrl.decodemessageserver(data, data.Length, 1);
        g.step(5);
        Assert.Equal("Visit\nJump\nDelivery", offered(g));
        take(t, 2);//Jump: to a neighbouring sector (row 2, now that Signal and Drone hunt are taken)
        Assert.Equal("Visit\nDelivery", offered(g));

        Active_Marker beacon = g.game.markers.Values.Single(m => m.name == "Signal beacon");
        Assert.InRange(Vector3.Distance(beacon.transf.position, station.transf.position), 1200, 1210);
        g.plctrl.transf.position = beacon.transf.position + new Vector3(150, 0, 0);
        g.step(60);
        Assert.True(mission(g, "m_reach").isfinished);
        Assert.Empty(g.game.markers);

        SHIP_Control drone = g.game.ships.Values.Single(s => s.shipclass == "aidrone");
        Assert.Equal(3, drone.shipfaction);
        Assert.True(g.game.univ.politics[1, 3] < -200);//hostile
        foreach (int b in drone.subsystblocks) drone.takeblockdamage(b, 1000);
        g.step(5);
        Assert.True(drone.isdisabled);
        Assert.True(mission(g, "m_disable").isfinished);
        Assert.Equal(2, count(g, "antibiotics"));
        Assert.Equal(10 + 50 + 5, scores(g).Sscore);//the signal, the hunt, a ship disabled

        int target = mission(g, "m_jump").objectives[3].data1[0].y;
        Assert.Contains(target, g.game.galaxymap.sectors[g.game.univ.currentsector].neighbors);
        walkinto(g, t.ship);
        g.plctrl.onChatEntered("/mfmjump " + g.game.galaxymap.sectors[target].printindex);
        g.step(10);
        Assert.Equal(target, g.game.univ.currentsector);
        Assert.True(mission(g, "m_jump").isfinished);
        Assert.Equal(3, scores(g).Squests);
        Assert.Empty(g.errors);
    }

    // a mission with several objectives finishes when the last is done; finishing counts for "finish" objectives; an
    // end action hands on the next mission
    [Fact]
    public void AllObjectivesFinishAMissionFinishedMissionsCountAndHandOn()
    {
        using var g = new TestGame();
        g.newgame();
        g.plctrl.creative_debug1();
        g.plctrl.onChatEntered("/givemission m_finish");
        g.plctrl.onChatEntered("/givemission m_gear");//flashlight on, suit on, magnetic walk
        g.step(2);
        MissionActive gear = mission(g, "m_gear"), finish = mission(g, "m_finish");
        Assert.True(gear.objectives[11].finished);//the flashlight was on already
        g.plctrl.setsuit(true, false);
        Assert.True(gear.objectives[12].finished);
        Assert.False(gear.isfinished);
        string row = pda(g).Single(r => r.StartsWith("Gear up"));
        Assert.Contains("✓</color> <color=#f58231>Spacesuit</color> <color=green>Equip", row);
        Assert.Contains("§</color> <color=#b27159>Movement</color> <color=red>Use magboots", row);

        g.plctrl.setmagboots(1);
        Assert.True(gear.isfinished);
        Assert.Equal(1, finish.objectives[6].data1[0].z);
        Assert.False(finish.isfinished);

        Input.SetKey(KeyCode.Mouse0, true);//a click on the iron plate recipe: the starting mission's objective
        g.plctrl.craftrecipe("ironplate");
        Input.SetKey(KeyCode.Mouse0, false);
        g.step(10);
        Assert.True(mission(g, "m_start").isfinished);
        Assert.True(finish.isfinished);
        Assert.Equal(2 + 3, count(g, "foodration"));
        Assert.Equal("Mission finished\n\nYou crafted your first plate.", g.refs.ui.startupoverlay.transform.GetChild(1).GetComponent<Text>().text);
        Assert.False(mission(g, "m_build").isfinished);//handed on by the starting mission
        Assert.StartsWith("Builder [Selected]", Assert.Single(pda(g)));
        Assert.Equal(30, scores(g).Sscore);
        Assert.Empty(g.errors);
    }

    // what the code refuses: a client's request for a mission already taken or at a block that is no console, an
    // unknown mission, a console without a target
    [Fact]
    public void TakenUnknownAndUntargetedMissionsAreRefused()
    {
        using var g = new TestGame();
        (J20 t, SHIP_Control station) = tostation(g);
        take(t, 5);//Delivery, taken here
        foreach (int block in new[] { console(g).BLOCKID, 40 })//then asked for by a client; the second at no console
        {
            byte[] data = Utils.serializeNetMsg(new Msg_13_AquireMission(0, block, station.shipid, 0, 1, "m_fetch"), false);
            g.netctrl.decodemessageserver(data, data.Length, 1);
        }
        g.step(2);
        Assert.Single(g.game.missions.Values, m => m.identifier == "m_fetch");
        Assert.Contains("Failed to find mission:m_fetch for ship:1 block:0 current:m_reach,m_enter,m_disable,m_jump", t.warnings);
        Assert.Contains("Missing energy console block for mission, id:40", t.warnings);

        g.plctrl.onChatEntered("/givemission m_nosuch");//creative is on
        Assert.True(popup(g, "There is no mission:m_nosuch"));

        g.game.ships[0].networkcommand("settargetship", -1);
        g.step(2);
        Assert.Equal("No response", offered(g));
        Assert.Equal(0, console(g).transf.Find("MISS").childCount);//no mission button to press
        Assert.Equal(2, g.game.missions.Count);//the starting one and Delivery
        Assert.Equal(4, station.storemiss[0].Count);
        Assert.Empty(g.errors);
    }

    // reputation between two factions moves both ways, crossing war and alliance lines; the save keeps politics and
    // missions' progress
    [Fact]
    public void ReputationChangesCrossWarAndAllianceAndTheSaveKeepsPoliticsAndMissions()
    {
        using var g = new TestGame();
        g.newgame();
        int[,] politics = g.game.univ.politics;
        Assert.Equal(new[] { 300, -1000, 50 }, new[] { politics[1, 2], politics[1, 3], politics[1, 4] });//allied, hostile, neutral

        g.plctrl.creative_debug1();
        g.plctrl.onChatEntered("/diplomacy 1 4 200");
        Assert.Equal(250, g.game.univ.politics[4, 1]);
        Assert.True(titled(g, "Soburan Empire became an <color=green>ally</color>."));

        var lost = new Msg_46_LoseRep { faction1 = 1, faction2 = 4, amount = 1300 };//a client built on a Soburan ship
        byte[] data = Utils.serializeNetMsg(lost, false);
        g.netctrl.decodemessageserver(data, data.Length, 1);
        Assert.Equal(-1050, g.game.univ.politics[1, 4]);
        Assert.Equal(-1050, g.game.univ.politics[4, 1]);
        Assert.True(titled(g, "Soburan Empire declared <color=red>war</color>."));
        Assert.True(titled(g, "Soburan Empire is no longer an ally."));

        g.plctrl.onChatEntered("/givemission m_finish");
        g.plctrl.onChatEntered("/givemission m_gear");
        g.plctrl.setsuit(true, false);
        g.plctrl.setmagboots(1);//gear finished: one of two for m_finish
        g.plctrl.keyupdate("exit");//saves
        g.step(5);
        Universe saved = JsonUtility.FromJson<Universe>(File.ReadAllText(Path.Combine(g.data, "Saves", "test.asv")));
        Assert.Contains("1,4,-1050", saved.storedpolitics.Split('|'));

        g.canvctrl.togglecanvas(16);
        g.canvctrl.setsave(0);
        g.canvctrl.startgame();
        g.step(5);
        Assert.Equal(5, g.netctrl.gamestage);
        Assert.Equal(-1050, g.game.univ.politics[4, 1]);
        Assert.Equal(300, g.game.univ.politics[2, 1]);
        Assert.True(mission(g, "m_gear").isfinished);
        Assert.Equal(1, mission(g, "m_finish").objectives[6].data1[0].z);
        Assert.False(mission(g, "m_finish").isfinished);
        Assert.Empty(g.errors);
    }
}
