using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// J14 inventory: the belt, backpack, suit and cargo slots worked with the mouse and keys, picking up and dropping,
// sorting, equipping, and the ship's cargo (stored and fetched on the host, from a client by Msg_55/56).
public class J14_InventoryTests
{
    [Fact]
    public void DragAndDropMovesAStackToTheBeltWhereItsKeyEquipsIt()
    {
        using var g = Hands.start();
        var p = g.plctrl;
        g.press(KeyCode.Tab);
        Assert.True(g.refs.ui.inventorypanel.activeSelf);
        int bullets = Hands.slot(g, 2, "bullet33mm");

        Hands.hover(g, 2, 13); // an empty backpack slot: nothing to pick up
        g.press(KeyCode.Mouse0);
        Assert.Equal(0, Hands.dragged(g).type);

        Hands.drag(g, 2, bullets, 1, 2);
        Assert.Equal(0, p.inv[2][bullets].type);
        Assert.Equal((Hands.id(g, "bullet33mm"), 30), (p.inv[1][2].type, p.inv[1][2].size));
        Assert.Equal("30", Hands.slotui(g, 1, 2).GetChild(1).GetComponent<Text>().text);

        g.press(KeyCode.Tab);
        g.press(KeyCode.Alpha2);
        Assert.Equal(2, p.beltselect);
        Assert.Equal(Hands.id(g, "bullet33mm"), p.lastequipitem);
        Assert.True(g.refs.pl.equippedbelt.activeSelf);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void GivenItemsFillBackpackBeltAndSuitThenDropTheRestWhichAFullInventoryCannotPickUp()
    {
        using var g = Hands.start();
        var p = g.plctrl;
        int ore = Hands.id(g, "ironore");
        // the suit from the suit dock opens the suit's slots
        Transform dock = g.game.ships[0].cubes[14].cube.transform;
        Hands.lookat(g, Hands.part(dock, "SUBCOMP-190"), 0.8f);
        g.press(KeyCode.F);
        Hands.lookat(g, Hands.part(dock, "SUBCOMP-200"), 0.8f);
        g.press(KeyCode.F);
        Assert.True(p.suiton);
        Assert.Equal(11, p.inv[3].Length);
        Assert.Equal(0, Hands.count(g, "suitmk1"));

        Hands.give(g, "ironore", 2800);
        g.step();
        Assert.All(p.inv[1].Skip(1).Concat(p.inv[2].Skip(1)).Where(i => i.type == 0), i => Assert.Fail("a free slot is left"));
        Assert.Equal((ore, 100), (p.inv[1][1].type, p.inv[1][1].size));
        Assert.Equal((ore, 100), (p.inv[3][10].type, p.inv[3][10].size));
        Assert.Equal(2800, Hands.count(g, "ironore"));
        Active_Items dropped = Assert.Single(g.game.items.Values);
        Assert.Equal((ore, 14), (dropped.p1, dropped.p2));
        Assert.True(Hands.popup(g, "No space in backpack. Dropped something."));

        // full: looking at the dropped ore and pressing the interact key leaves it there
        Hands.lookat(g, GameObject.Find("ITEM-" + g.game.items.Keys.First()).transform, 0.35f, g.game.ships[0].transf.up);
        Assert.Equal(4, p.interact.entitytype);
        g.press(KeyCode.F);
        Assert.Single(g.game.items);
        Assert.True(Hands.popup(g, "No space in inventory!!!!"));

        // the suit back on the dock: its slots close and what they held has nowhere to go but out
        Hands.lookat(g, Hands.part(dock, "SUBCOMP-190"), 0.8f);
        g.press(KeyCode.F);
        Assert.False(p.suiton);
        Assert.Empty(p.inv[3]);
        Assert.Equal(1800, Hands.count(g, "ironore"));
        Assert.Equal(11, g.game.items.Count);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void ADraggedStackDropsOutOfThePanelAndIsPickedUpAgain()
    {
        using var g = Hands.start();
        var p = g.plctrl;
        g.press(KeyCode.Tab);
        int ore = Hands.slot(g, 2, "ironore");
        Hands.hover(g, 2, ore);
        Input.SetKey(KeyCode.Mouse0, true); g.step();
        Hands.leave(g, 2, ore);
        Input.SetKey(KeyCode.Mouse0, false); g.step();
        g.press(KeyCode.Mouse0);
        Assert.Equal(0, Hands.count(g, "ironore"));
        Active_Items dropped = Assert.Single(g.game.items.Values);
        Assert.Equal((Hands.id(g, "ironore"), 14), (dropped.p1, dropped.p2));
        Assert.True(Hands.popup(g, "<color=yellow>Dropped</color> 14 Iron ore(s)."));

        g.press(KeyCode.Tab);
        Hands.lookat(g, GameObject.Find("ITEM-" + g.game.items.Keys.First()).transform, 0.35f, g.game.ships[0].transf.up);
        Assert.Equal(4, p.interact.entitytype);
        g.press(KeyCode.F);
        Assert.Empty(g.game.items);
        Assert.Equal(14, Hands.count(g, "ironore"));
        Assert.Empty(g.errors);
    }

    [Fact]
    public void SortMergesSplitStacksAndOrdersByTypeThenSize()
    {
        using var g = Hands.start();
        var p = g.plctrl;
        g.press(KeyCode.Tab);
        // half of the 30 bullets (right button) put down on the last slot
        int bullets = Hands.slot(g, 2, "bullet33mm");
        Hands.hover(g, 2, bullets);
        Input.SetKey(KeyCode.Mouse1, true); g.step();
        Hands.hover(g, 2, 20);
        Input.SetKey(KeyCode.Mouse1, false); g.step();
        g.press(KeyCode.Mouse0);
        Assert.Equal((15, 15), (p.inv[2][bullets].size, p.inv[2][20].size));

        g.refs.ui.btn_sort[2].onClick.Invoke();
        var order = p.inv[2].Skip(1).Where(i => i.type > 0).Select(i => i.type).ToList();
        Assert.Equal(order.OrderBy(t => t).ToList(), order);
        Assert.Equal(30, p.inv[2].Single(i => i.type == Hands.id(g, "bullet33mm")).size);
        Assert.Equal(12, order.Count);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void ACargoBoxTakesAllAndGivesAllBackAndIsRefusedWhileInUse()
    {
        using var g = Hands.start();
        var p = g.plctrl;
        var ship = g.game.ships[0];
        Transform box = ship.cubes[16].cube.transform;
        g.game.lockedblocks.Add("1-0-16", "Someone");
        Hands.lookat(g, box, 1.1f);
        g.press(KeyCode.F);
        Assert.False(p.interact.isinteracting);
        Assert.True(Hands.popup(g, "That is already in use."));
        g.game.lockedblocks.Remove("1-0-16");

        g.press(KeyCode.F);
        Assert.True(p.interact.activeinv);
        Assert.Same(ship.storeinv[16], p.inv[4]);
        g.press(KeyCode.Q);// the loot found in it
        Assert.Equal(0, Hands.total(p.inv[4]));
        int stacks = p.inv[2].Count(i => i.type > 0);
        int all = Hands.total(p.inv[2]);
        g.press(KeyCode.E);
        Assert.Equal(11, p.inv[4].Count(i => i.type > 0));
        Assert.Equal(stacks - 11, p.inv[2].Count(i => i.type > 0));
        Assert.Equal(all, Hands.total(p.inv[4]) + Hands.total(p.inv[2]));
        g.press(KeyCode.Q);
        Assert.Equal(0, Hands.total(p.inv[4]));
        Assert.Equal(all, Hands.total(p.inv[2]));
        g.press(KeyCode.F);
        Assert.False(p.interact.isinteracting);
        Assert.Null(p.inv[4]);
        Assert.Empty(g.game.lockedblocks);
        Assert.Empty(g.errors);
    }

    [Fact]
    public void ShipCargoStoresAndFetchesOnTheHost()
    {
        using var g = Hands.start();
        var p = g.plctrl;
        var cargo = g.game.ships[0].storeinv[16];
        // store: stacks only of what the cargo holds, then everything
        Hands.give(g, "ironore", 30);
        g.refs.ui.itemfetchstack.onClick.Invoke();
        Assert.Equal(0, Hands.total(cargo));
        g.refs.ui.itemfetchstore.onClick.Invoke();
        Assert.Equal(44, Hands.count(cargo, g, "ironore"));
        Assert.Equal(0, Hands.count(g, "ironore"));
        Assert.Equal(11, cargo.Skip(1).Count(i => i.type > 0));
        Assert.Equal(2, Hands.count(g, "oxygencanister"));// no room left for these
        Assert.Equal(44, p.shipitemcount[Hands.id(g, "ironore")]);

        // fetch from the ship's inventory panel: 1 with the left button, 5 with the right, all with shift
        g.press(KeyCode.Tab);
        g.refs.ui.btn_inv_shipinv.GetComponent<Button>().onClick.Invoke();
        Transform tile = Hands.shiptile(g, "ironore");
        Assert.Equal("44", tile.GetChild(1).GetComponent<Text>().text);
        Hands.click(g, tile, KeyCode.Mouse0);
        Assert.Equal(1, Hands.count(g, "ironore"));
        Hands.click(g, tile, KeyCode.Mouse1);
        Assert.Equal(6, Hands.count(g, "ironore"));
        Assert.Equal("38", tile.GetChild(1).GetComponent<Text>().text);
        Hands.click(g, tile, KeyCode.Mouse0, true);
        Assert.Equal(44, Hands.count(g, "ironore"));
        Assert.Equal(0, Hands.count(cargo, g, "ironore"));
        Assert.False(tile.gameObject.activeSelf);

        // with item fetching switched off the ship's cargo is out of reach
        g.refs.ui.itemfetching.isOn = false;
        Assert.False(p.accesstoshipinventory);
        Assert.Equal("Fetchable items:\nDisabled", g.refs.ui.itemfetchingcount.text);
        Assert.False(g.refs.ui.itemfetchstore.gameObject.activeSelf);
        Assert.Empty(g.errors);
    }
}

// J14/J15 from a client: the guest's store, fetch and craft go to the host as Msg_55 and come back as Msg_56; two game
// processes, each in its own load context, over the Photon stand-in's hub.
public class J14_CargoFromAClientTests
{
    [Fact]
    public void AGuestStoresFetchesAndCraftsFromTheHostsCargo()
    {
        using var p = new GamePair("CrewGame");
        dynamic host = p.host, guest = p.guest;
        p.crew();
        p.until(() => guest.docked == 0, "the guest aboard");

        // store: the guest drags its ore onto the ship's store zone (Msg_55 store, Msg_56 with what was stored)
        guest.give("ironore", 10);
        int ore = guest.count("ironore");
        guest.dragtoship("ironore");
        p.until(() => host.cargo("ironore") == ore && guest.shipcount("ironore") == ore, "the stored ore on both sides");
        Assert.Equal(0, guest.count("ironore"));
        p.until(() => guest.popped("<color=orange>Stored</color> " + ore + " Iron ore(s)."), "the guest's note");

        // fetch 5 from the ship inventory panel (Msg_55 fetch, Msg_56 with the items)
        guest.fetch("ironore");
        p.until(() => guest.count("ironore") == 5, "the fetched ore");
        Assert.Equal(ore - 5, host.cargo("ironore"));

        // craft plates from the 5 carried and the rest in the cargo (fetched for the craft)
        guest.craft("ironplate");
        p.until(() => guest.count("ironplate") == ore / 2, "the plates");
        Assert.Equal((0, 0), (host.cargo("ironore"), guest.count("ironore")));

        // the host takes 5 of its 14 ore in the cargo while the guest's request for all 14 is on its way: refused, nothing used
        host.store();
        p.until(() => guest.shipcount("ironore") == 14, "the host's ore seen by the guest");
        guest.craft("ironplate");
        host.fetch("ironore");
        p.until(() => guest.popped("Not enough items."), "the refusal");
        Assert.Equal((ore / 2, 9, 5), (guest.count("ironplate"), host.cargo("ironore"), host.count("ironore")));
        Assert.Equal("", host.errors + guest.errors);
    }
}

// One game of the crew (see PeerGame), with the hands that work its inventory
public class CrewGame : PeerGame
{
    public CrewGame(int playerid, string name) : base(playerid, name)
    {
        g.refs.pl.head.SetParent(g.refs.pl.transf, false);//TEMP until the scene has it
    }
    public override string log => state + "\n" + base.log;
    public int docked => g.plctrl.dockedidship;
    public string state => "stage " + g.netctrl.gamestage + " docked " + g.plctrl.dockedidship + " faction " + g.plctrl.playerfaction + " ships " + string.Join(",", g.game.ships.Values.Select(s => s.shipid + ":" + s.shipfaction)) + " at " + g.plctrl.transf.position + " head " + g.refs.pl.head.position + " parent " + g.plctrl.transf.parent?.name + " fetch " + g.refs.ui.itemfetching.isOn + " " + g.refs.ui.itemfetchingcount.text + " ore " + count("ironore") + "/" + cargo("ironore") + "/" + shipcount("ironore") + " cargo " + string.Join(",", g.game.ships[0].storeinv[16].Select(i => i.type + "x" + i.size)) + " popups " + string.Join("|", Hands.popups(g));
    public int count(string item) => Hands.count(g, item);
    public int shipcount(string item) => g.plctrl.shipitemcount[Hands.id(g, item)];
    public int cargo(string item) => Hands.count(g.game.ships[0].storeinv[16], g, item);
    public void give(string item, int n) => Hands.give(g, item, n);
    public void store() => g.refs.ui.itemfetchstore.onClick.Invoke();
    public bool popped(string text) => Hands.popups(g).Contains(text);
    void button(GameObject b) => b.GetComponent<Button>().onClick.Invoke();
    // the right button on the item's tile in the ship inventory panel fetches 5
    public void fetch(string item)
    {
        button(g.refs.ui.btn_inv_shipinv);
        Hands.click(g, Hands.shiptile(g, item), KeyCode.Mouse1);
        button(g.refs.ui.btn_inv_close);
    }
    // all the recipe makes (shift and the left button)
    public void craft(string recipe)
    {
        button(g.refs.ui.btn_inv_backpack);
        Hands.click(g, g.refs.ui.craftrecipetemplate.transform.parent.Find(recipe), KeyCode.Mouse0, true);
        button(g.refs.ui.btn_inv_close);
    }
    // the item's stack dragged from the backpack onto the ship's store zone
    public void dragtoship(string item)
    {
        button(g.refs.ui.btn_inv_backpack);
        Hands.hover(g, 2, Hands.slot(g, 2, item));
        Input.SetKey(KeyCode.Mouse0, true); g.step();
        EventTrigger zone = g.refs.ui.itemfetchstorezone.GetComponent<EventTrigger>();
        zone.OnPointerEnter(null);
        Input.SetKey(KeyCode.Mouse0, false); g.step();
        g.press(KeyCode.Mouse0);
        zone.OnPointerExit(null);
        button(g.refs.ui.btn_inv_close);
    }
}

// What the player's hands do in these tests: the mouse over the slots, keys, looking at things.
static class Hands
{
    // a new game with the player in the ship
    public static TestGame start()
    {
        var g = new TestGame();
        g.refs.pl.head.SetParent(g.refs.pl.transf, false);//TEMP until the scene has it
        g.newgame();
        g.step(30);
        return g;
    }
    // items given as the creative menu gives them (counted)
    public static void give(TestGame g, string item, int count) { g.plctrl.giveitem(item, count); g.plctrl.countitems(); }
    public static int id(TestGame g, string item) => g.datactrl.itemdata[item].index;
    public static int total(Item[] set) => set.Skip(1).Sum(i => i.type > 0 ? i.size : 0);
    public static int count(Item[] set, TestGame g, string item) => set.Skip(1).Where(i => i.type == id(g, item)).Sum(i => i.size);
    // what the player carries on the belt, in the backpack and in the suit
    public static int count(TestGame g, string item) => new[] { 1, 2, 3 }.Sum(s => count(g.plctrl.inv[s], g, item));
    public static int slot(TestGame g, int set, string item) => System.Array.FindIndex(g.plctrl.inv[set], i => i.type == id(g, item));
    public static Item dragged(TestGame g) => (Item)typeof(PLAYER_Control).GetField("dragitem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(g.plctrl);

    // a part of a block, however deep
    public static Transform part(Transform block, string name) => block.GetComponentsInChildren<Transform>(true).First(t => t.name == name);
    public static Transform slotui(TestGame g, int set, int slot)
    {
        GameObject t = set == 1 ? g.refs.ui.belttemplate : set == 2 ? g.refs.ui.backpacktemplate : set == 3 ? g.refs.ui.suittemplate : g.refs.ui.cargotemplate;
        return t.transform.parent.GetChild(slot);
    }
    public static void hover(TestGame g, int set, int slot) => slotui(g, set, slot).GetComponent<EventTrigger>().OnPointerEnter(null);
    public static void leave(TestGame g, int set, int slot) => slotui(g, set, slot).GetComponent<EventTrigger>().OnPointerExit(null);
    // the left button pressed on one slot, let go on the other, and clicked there to put the stack down
    public static void drag(TestGame g, int set, int slot, int toset, int toslot)
    {
        hover(g, set, slot);
        Input.SetKey(KeyCode.Mouse0, true); g.step();
        hover(g, toset, toslot);
        Input.SetKey(KeyCode.Mouse0, false); g.step();
        g.press(KeyCode.Mouse0);
    }
    // a button pressed while the pointer is on a tile (with shift: all)
    public static void click(TestGame g, Transform tile, KeyCode button, bool shift = false)
    {
        if (shift) { Input.SetKey(KeyCode.LeftShift, true); g.step(); }
        Input.SetKey(button, true);
        tile.GetComponent<EventTrigger>().OnPointerDown(null);
        g.step();
        Input.SetKey(button, false);
        Input.SetKey(KeyCode.LeftShift, false);
        g.step();
    }
    // the tile of an item in the ship's inventory panel, found by its description
    public static Transform shiptile(TestGame g, string item)
    {
        Transform tiles = g.refs.ui.shipinvtemplate.transform.parent;
        for (int i = 1; i < tiles.childCount; i++)
        {
            Transform t = tiles.GetChild(i);
            t.GetComponent<EventTrigger>().OnPointerEnter(null);
            if (t.gameObject.activeSelf && g.refs.ui.itemdescriptionpanel.transform.GetChild(0).GetComponent<Text>().text == g.datactrl.itemdata[item].name) return t;
        }
        return null;
    }
    // the player stands before the thing (on its forward side, or the side given) and looks at it: the body upright
    // in the ship, the head turned
    public static void lookat(TestGame g, Transform target, float distance, Vector3? fromside = null)
    {
        Vector3 side = fromside ?? target.forward;
        look(g, target.position + side * distance, -side);
    }
    public static void look(TestGame g, Vector3 from, Vector3 direction)
    {
        Transform body = g.plctrl.transf, ship = g.game.ships[0].transf;
        Vector3 level = Vector3.ProjectOnPlane(direction, ship.up);
        body.rotation = Quaternion.LookRotation(level.sqrMagnitude > 0.01f ? level : ship.forward, ship.up);
        g.refs.pl.head.localRotation = Quaternion.Inverse(body.rotation) * Quaternion.LookRotation(direction, level.sqrMagnitude > 0.01f ? ship.up : -ship.forward);
        body.position += from - g.refs.pl.head.position;
        g.step(2);
    }
    // a key held for some frames
    public static void hold(TestGame g, KeyCode key, int frames)
    {
        Input.SetKey(key, true);
        g.step(frames);
        Input.SetKey(key, false);
        g.step();
    }
    // a text pops up (those close after another wait their turn, in real time)
    public static bool popup(TestGame g, string text) => g.popup(text);
    // the texts that popped up and are still shown
    public static List<string> popups(TestGame g)
    {
        Transform shown = g.refs.vfx.textpopup.transform.parent;
        var l = new List<string>();
        for (int i = 1; i < shown.childCount; i++) l.Add(shown.GetChild(i).GetChild(0).GetComponent<Text>().text);
        return l;
    }
}
