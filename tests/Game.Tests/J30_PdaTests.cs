using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J30: the PDA (PDA_Control, its buttons wired by REFERENCES_Control.setcallbacks): the ship designer (design list,
// decks, save, save as, create and delete of Ships/*.json, the planned design and Msg_54), mission select and abandon,
// diplomacy, the roster's unban.
public class J30_PdaTests
{
    static void click(GameObject button) => button.GetComponent<Button>().onClick.Invoke();
    static void type(GameObject input, string text) => input.GetComponent<InputField>().text = text;
    // the designer's ship list: row per design (0 text, 1 load, 2 delete)
    static Transform shiprow(TestGame g, string shipclass)
    {
        g.step();//a rebuilt list drops its old rows at the end of the frame
        Transform rows = g.refs.pda.designer_templateship.transform.parent;
        return Enumerable.Range(1, rows.childCount - 1).Select(i => rows.GetChild(i)).FirstOrDefault(r => r.name == shipclass);
    }
    // the deck list: the template, the add button, then the decks from the top (0 select, 1 up, 2 down, 3 remove, 4 origin)
    static string[] decks(TestGame g)
    {
        g.step();
        Transform rows = g.refs.pda.designer_templatedeck.transform.parent;
        return Enumerable.Range(2, rows.childCount - 2).Select(i => rows.GetChild(i).GetChild(0).GetChild(0).GetComponent<Text>().text).ToArray();
    }
    // a row of a PDA list by its first text
    static Transform row(TestGame g, GameObject template, string start)
    {
        g.step();
        Transform rows = template.transform.parent;
        return Enumerable.Range(1, rows.childCount - 1).Select(i => rows.GetChild(i)).FirstOrDefault(r => r.GetChild(0).GetComponent<Text>().text.StartsWith(start));
    }
    static bool titled(TestGame g, string text)
    {
        Transform t = g.refs.vfx.titlepopup.transform.parent;
        return Enumerable.Range(0, t.childCount).Any(i => t.GetChild(i).gameObject.activeSelf && t.GetChild(i).GetComponent<Text>().text.Contains(text));
    }
    static Transform deckrow(TestGame g, string name) => g.refs.pda.designer_templatedeck.transform.parent.Find(name);
    static string file(TestGame g, string name) => Path.Combine(g.data, "Ships", name + ".json");
    static Data_Shipclass read(TestGame g, string name) => JsonUtility.FromJson<Data_Shipclass>(File.ReadAllText(file(g, name)));
    // a popup text shows (popups closer than 0.3 s of real time wait their turn)
    internal static bool popup(TestGame g, string text)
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

    [Fact]
    public void DesignerSavesAsCreatesEditsDecksSavesAndDeletesShipFiles()
    {
        using var g = new TestGame(start: false);
        Directory.CreateDirectory(Path.Combine(g.data, "Ships"));
        File.WriteAllText(file(g, "cutter"), JsonUtility.ToJson(new Data_Shipclass { shipclass = "cutter", shipname = "Cutter", design = "0|-1,-2,3,4" }));
        g.root = UnityPlayer.BuildScene();
        g.newgame();

        foreach (string vanilla in new[] { "playership", "aidrone", "spacestation", "wreckage1" })
            Assert.False(shiprow(g, vanilla).GetChild(2).gameObject.activeSelf);//no delete
        Assert.True(shiprow(g, "cutter").GetChild(2).gameObject.activeSelf);

        click(shiprow(g, "playership").GetChild(1).gameObject);
        Assert.Equal("playership", g.refs.pda.designer_text_class.text);
        Assert.False(g.refs.pda.designer_btn_save.activeSelf);//vanilla: read only
        Assert.False(g.refs.pda.designer_btn_adddeck.activeSelf);
        Assert.Equal(new[] { "Deck 2", ">Deck 1<" }, decks(g));
        type(g.refs.pda.designer_input_saveas, "my ship");
        click(g.refs.pda.designer_btn_saveas);
        Data_Shipclass mine = read(g, "my ship");
        Assert.Equal(("my_ship", "My ship", "0|-3,-4,7,9|-3,-4,7,9"), (mine.shipclass, mine.shipname, mine.design));
        Assert.Equal("my_ship", g.refs.pda.designer_text_class.text);
        Assert.True(g.refs.pda.designer_btn_save.activeSelf);
        Assert.True(g.refs.pda.designer_btn_adddeck.activeSelf);
        Assert.NotNull(shiprow(g, "my_ship"));

        click(deckrow(g, "Deck 2").GetChild(3).gameObject);//remove the upper deck
        Assert.Equal(new[] { ">Deck 1<" }, decks(g));
        click(g.refs.pda.designer_btn_save);
        Assert.Equal("0|-3,-4,7,9", read(g, "my ship").design);
        click(g.refs.pda.designer_btn_adddeck);
        click(deckrow(g, "Deck 2").GetChild(4).gameObject);//the new deck as the origin
        Assert.Equal(new[] { ">Deck 2<", "Deck 1" }, decks(g));

        type(g.refs.pda.designer_input_createnew, "scout");
        click(g.refs.pda.designer_btn_createnew);
        Assert.Equal("0|-1,-3,3,5", read(g, "scout").design);
        Assert.Equal("scout", g.refs.pda.designer_text_class.text);
        click(shiprow(g, "scout").GetChild(2).gameObject);//delete
        Assert.False(File.Exists(file(g, "scout")));
        Assert.Null(shiprow(g, "scout"));
        Assert.False(g.datactrl.designdata.ContainsKey("scout"));
        Assert.Equal("", g.refs.pda.designer_text_class.text);
        Assert.True(File.Exists(file(g, "my ship")));
        Assert.Empty(g.errors);
    }

    // what the designer refuses: a name with other characters, a name taken by a file or a design; the last deck stays
    [Fact]
    public void DesignerRefusesBadAndTakenNamesAndKeepsTheLastDeck()
    {
        using var g = new TestGame();
        g.newgame();
        type(g.refs.pda.designer_input_createnew, "bad/name");
        click(g.refs.pda.designer_btn_createnew);
        Assert.True(popup(g, "Invalid filename (/)"));
        type(g.refs.pda.designer_input_createnew, "scout");
        click(g.refs.pda.designer_btn_createnew);
        click(g.refs.pda.designer_btn_createnew);
        Assert.True(popup(g, "Ship with that name arelady exists."));
        type(g.refs.pda.designer_input_saveas, "aidrone");
        click(g.refs.pda.designer_btn_saveas);
        Assert.True(popup(g, "This ship already exists in the  game."));
        Assert.Equal(new[] { "scout.json" }, Directory.GetFiles(Path.Combine(g.data, "Ships")).Select(Path.GetFileName));

        Assert.Equal(new[] { ">Deck 1<" }, decks(g));//scout's one deck cannot go
        Assert.False(deckrow(g, "Deck 1").GetChild(3).gameObject.activeSelf);
        Assert.Empty(g.errors);
    }

    // the planner shows the ship's hull as the planned one; saving it or setting another design as planned gives the ship
    // its planned design, as does a client's Msg_54; outside a ship there is none
    [Fact]
    public void PlannedDesignIsSetFromThePlannerADesignOrMsg54()
    {
        using var g = new TestGame();
        g.newgame();
        SHIP_Control ship = g.game.ships[0];
        J29_MissionTests.walkinto(g, ship);
        Assert.Equal(ship.shipid, g.plctrl.dockedidship);
        click(g.refs.pda.designer_btn_current);
        Assert.Equal("playership", g.refs.pda.designer_text_class.text);
        Assert.False(g.refs.pda.designer_btn_save.activeSelf);//the hull is built, not edited here

        click(g.refs.pda.designer_btn_planned);
        Assert.Equal("Planner mode", g.refs.pda.designer_text_class.text);
        Assert.Equal(new[] { "Deck 2", ">Deck 1<" }, decks(g));//no plan yet: the hull
        click(deckrow(g, "Deck 2").GetChild(3).gameObject);
        click(g.refs.pda.designer_btn_save);
        Assert.Equal("0|-3,-4,7,9", ship.planneddesign);
        Assert.True(popup(g, "Planned design updated."));

        click(shiprow(g, "aidrone").GetChild(1).gameObject);
        click(g.refs.pda.designer_btn_setasplanned);
        Assert.Equal("0|-1,-1,3,3", ship.planneddesign);

        click(g.refs.pda.designer_btn_planned);
        byte[] data = Utils.serializeNetMsg(new Msg_54_UpdatePlannedDesign { shipid = ship.shipid, planneddesign = "0|-2,-2,5,5|-1,-1,3,3" }, false);
        g.netctrl.decodemessageserver(data, data.Length, 1);
        Assert.Equal("0|-2,-2,5,5|-1,-1,3,3", ship.planneddesign);
        Assert.Equal(new[] { "Deck 2", ">Deck 1<" }, decks(g));//the planner follows

        g.plctrl.transf.position += new Vector3(0, 500, 0);//out of the ship
        g.refs.pl.head.position += new Vector3(0, 500, 0);
        g.step(30);
        Assert.Equal(-1, g.plctrl.dockedidship);
        click(g.refs.pda.designer_btn_setasplanned);
        Assert.True(popup(g, "Not in a ship."));
        Assert.Equal("0|-2,-2,5,5|-1,-1,3,3", ship.planneddesign);
        Assert.Empty(g.errors);
    }

    // the mission list: select shows a mission in the mission panel, abandon ends it unpaid
    [Fact]
    public void MissionListSelectsAndAbandons()
    {
        using var g = new TestGame();
        g.newgame();
        g.plctrl.creative_debug1();
        g.plctrl.onChatEntered("/givemission m_mine");
        g.plctrl.onChatEntered("/givemission m_consume");
        click(row(g, g.refs.pda.mission, "Lunch").GetChild(1).gameObject);//select
        Assert.Equal("m_consume", g.game.missions.Values.Single(m => m.isselected).identifier);
        Assert.True(g.refs.ui.missionpanel.activeSelf);
        Assert.Equal("Lunch", g.refs.ui.missionpanel.transform.GetChild(0).GetComponent<Text>().text);
        Assert.NotNull(row(g, g.refs.pda.mission, "Lunch [Selected]"));
        Assert.False(row(g, g.refs.pda.mission, "Lunch").GetChild(1).gameObject.activeSelf);

        click(row(g, g.refs.pda.mission, "Miner").GetChild(2).gameObject);//abandon
        Assert.True(g.game.missions.Values.Single(m => m.identifier == "m_mine").isfinished);
        Assert.Null(row(g, g.refs.pda.mission, "Miner"));
        Assert.True(titled(g, "Canceled mission"));
        Assert.Equal(0, g.datactrl.playerscores.Squests);
        Assert.NotNull(row(g, g.refs.pda.mission, "First steps"));
        Assert.Empty(g.errors);
    }

    // diplomacy: each faction's standing; war on a neutral one, an ally's alliance broken
    [Fact]
    public void DiplomacyDeclaresWarAndBreaksAlliances()
    {
        using var g = new TestGame();
        g.newgame();
        GameObject t = g.refs.pda.diplo_template;
        Assert.Equal("ALLIED (300)", row(g, t, "[2]").GetChild(1).GetComponent<Text>().text);
        Assert.Equal("HOSTILE (-1000)", row(g, t, "[3]").GetChild(1).GetComponent<Text>().text);
        Assert.Equal("NEUTRAL (50)", row(g, t, "[4]").GetChild(1).GetComponent<Text>().text);
        Assert.Equal(new[] { false, true }, new[] { 2, 3 }.Select(i => row(g, t, "[2]").GetChild(i).gameObject.activeSelf));
        Assert.Equal(new[] { false, false }, new[] { 2, 3 }.Select(i => row(g, t, "[3]").GetChild(i).gameObject.activeSelf));
        Assert.Equal(new[] { true, false }, new[] { 2, 3 }.Select(i => row(g, t, "[4]").GetChild(i).gameObject.activeSelf));

        click(row(g, t, "[4]").GetChild(2).gameObject);//war
        Assert.Equal(-1000, g.game.univ.politics[4, 1]);
        Assert.True(titled(g, "Soburan Empire declared <color=red>war</color>."));
        Assert.Equal("HOSTILE (-1000)", row(g, t, "[4]").GetChild(1).GetComponent<Text>().text);
        Assert.False(row(g, t, "[4]").GetChild(2).gameObject.activeSelf);

        click(row(g, t, "[2]").GetChild(3).gameObject);//break the alliance
        Assert.Equal(0, g.game.univ.politics[1, 2]);
        Assert.True(titled(g, "Trading Union is no longer an ally."));
        Assert.Equal("NEUTRAL (0)", row(g, t, "[2]").GetChild(1).GetComponent<Text>().text);
        Assert.Equal(new[] { true, false }, new[] { 2, 3 }.Select(i => row(g, t, "[2]").GetChild(i).gameObject.activeSelf));
        Assert.Empty(g.errors);
    }

    // the roster's ban puts a player on the ban list; unban there lets the player in again (kick and ban: J09)
    [Fact]
    public void RosterBanListUnbansAPlayer()
    {
        using var p = new GamePair("PeerGame", "PdaHost");
        dynamic host = p.host, guest = p.guest;
        p.crew();
        host.roster("Guesty", 2);//ban
        p.until(() => guest.stage == 0, "the ban");
        Assert.Equal("Guesty", host.bans);
        Assert.Equal("22", host.banned);
        Assert.False(p.join());

        host.unban("Guesty");
        Assert.Equal("", host.banned);
        Assert.True(host.popup("Un-banned Guesty"));
        Assert.Equal("", host.bans);
        Assert.True(p.join());
        Assert.Contains("2) <color=yellow>[Lt.]</color> Guesty", (string)host.rosterlines);
        Assert.Equal("", (string)host.errors + guest.errors);
    }
}

// The hosting game of a GamePair (see PeerGame): its PDA's roster and ban list.
public class PdaHost : PeerGame
{
    public PdaHost(int playerid, string name) : base(playerid, name) { }
    Transform[] rows(GameObject template)
    {
        g.step();//a rebuilt list drops its old rows at the end of the frame
        Transform list = template.transform.parent;
        return Enumerable.Range(1, list.childCount - 1).Select(i => list.GetChild(i)).ToArray();
    }
    static string text(Transform row) => row.GetChild(0).GetComponent<Text>().text;
    public string rosterlines => string.Join("\n", rows(g.refs.pda.roster).Select(text));
    // a button (1 kick, 2 ban) on the roster's line of a player
    public void roster(string name, int button) => rows(g.refs.pda.roster).First(r => text(r).Contains(name)).GetChild(button).GetComponent<Button>().onClick.Invoke();
    public string bans => string.Join(",", rows(g.refs.pda.bantemplate).Select(text));
    public void unban(string name) => rows(g.refs.pda.bantemplate).First(r => text(r) == name).GetChild(1).GetComponent<Button>().onClick.Invoke();
    public string banned => string.Join(",", g.game.univ.banned);
    public bool popup(string text) => J30_PdaTests.popup(g, text);
}
