using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// J15 crafting: a press on a recipe of the backpack's crafting panel makes 1 (left button), 5 (right) or all (with shift),
// from what the player carries and what the ship's cargo holds, where the recipe's crafter is in reach.
public class J15_CraftingTests
{
    static Transform recipe(TestGame g, string identifier) => g.refs.ui.craftrecipetemplate.transform.parent.Find(identifier);

    [Fact]
    public void HandcraftingMakesOneFiveOrAllAndIsRefusedWithoutIngredients()
    {
        using var g = Hands.start();
        g.press(KeyCode.Tab);
        Assert.True(g.refs.ui.craftpanel.activeSelf);
        Transform plate = recipe(g, "ironplate");// 2 iron ore each
        Assert.Equal(14, Hands.count(g, "ironore"));

        Hands.click(g, plate, KeyCode.Mouse0);
        Assert.Equal((12, 1), (Hands.count(g, "ironore"), Hands.count(g, "ironplate")));
        Assert.True(Hands.popup(g, "<color=#32CD32>+ 1</color> Iron plate."));
        Hands.click(g, plate, KeyCode.Mouse1);
        Assert.Equal((2, 6), (Hands.count(g, "ironore"), Hands.count(g, "ironplate")));
        Hands.click(g, plate, KeyCode.Mouse0, shift: true);
        Assert.Equal((0, 7), (Hands.count(g, "ironore"), Hands.count(g, "ironplate")));

        Hands.click(g, plate, KeyCode.Mouse0);
        Assert.True(Hands.popup(g, "Not enough ingredients!"));
        Assert.Equal((0, 7), (Hands.count(g, "ironore"), Hands.count(g, "ironplate")));
        Assert.Empty(g.errors);
    }

    [Fact]
    public void AWorkbenchRecipeIsMadeOnlyInTheCraftingAreaWithItsChanceOfAdditionalOutput()
    {
        using var g = Hands.start();
        var p = g.plctrl;
        Hands.give(g, "copperore", 5);// copper wire: 1 ore makes 2, and at the workbench only; 50% chance of 1 carbon ore per wire made
        g.press(KeyCode.Tab);
        Hands.click(g, recipe(g, "copperwire"), KeyCode.Mouse0);
        Assert.True(Hands.popup(g, "Craft it at: workbench."));
        Assert.Equal((5, 0), (Hands.count(g, "copperore"), Hands.count(g, "copperwire")));
        g.press(KeyCode.Tab);

        // into the crafting area beside the workbench
        Transform area = g.game.ships[0].cubes[18].cube.transform;
        p.transf.position = area.position - area.up * 0.5f;
        Assert.True(g.stepuntil(() => p.craftersinrange.Contains("workbench"), 60));
        g.press(KeyCode.Tab);
        Random.InitState(1);// the chance roll comes out at 74: none
        Hands.click(g, recipe(g, "copperwire"), KeyCode.Mouse0);
        Assert.Equal((4, 2, 0), (Hands.count(g, "copperore"), Hands.count(g, "copperwire"), Hands.count(g, "carbonore")));
        Random.InitState(4);// at 40: one for each of the 4 made
        Hands.click(g, recipe(g, "copperwire"), KeyCode.Mouse1);
        Assert.Equal((0, 10, 4), (Hands.count(g, "copperore"), Hands.count(g, "copperwire"), Hands.count(g, "carbonore")));
        Assert.Empty(g.errors);
    }

    [Fact]
    public void CraftingTakesWhatTheBackpackLacksFromTheShipCargo()
    {
        using var g = Hands.start();
        var p = g.plctrl;
        var cargo = g.game.ships[0].storeinv[16];
        g.refs.ui.itemfetchstore.onClick.Invoke();// the 14 iron ore go to the cargo
        Hands.give(g, "ironore", 4);
        Assert.Equal(14, Hands.count(cargo, g, "ironore"));

        g.press(KeyCode.Tab);
        Hands.click(g, recipe(g, "ironplate"), KeyCode.Mouse1);// 5 plates: 4 ore carried, 6 fetched
        Assert.Equal((0, 8, 5), (Hands.count(g, "ironore"), Hands.count(cargo, g, "ironore"), Hands.count(g, "ironplate")));

        // the cargo out of reach: what it holds does not count
        g.refs.ui.itemfetching.isOn = false;
        Hands.click(g, recipe(g, "ironplate"), KeyCode.Mouse0, shift: true);
        Assert.True(Hands.popup(g, "Not enough ingredients!"));
        Assert.Equal((8, 5), (Hands.count(cargo, g, "ironore"), Hands.count(g, "ironplate")));
        g.refs.ui.itemfetching.isOn = true;
        Hands.click(g, recipe(g, "ironplate"), KeyCode.Mouse0, shift: true);
        Assert.Equal((0, 0, 9), (Hands.count(g, "ironore"), Hands.count(cargo, g, "ironore"), Hands.count(g, "ironplate")));
        Assert.Empty(g.errors);
    }
}
