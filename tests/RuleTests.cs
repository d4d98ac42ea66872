/*
 * Checks the edge cases under the JobTests scenarios, reusing its Play, Output, Get and TextOf
 * helpers through a static import. DropBoth makes the first two spawned entries hold the first and
 * second defined items, so merge rules can be tried on chosen pairs. Other tests change public
 * fields such as maxFightItems, resetItemLevelsOnStart, scaleFactor or fadeDuration between
 * commands to reach branches the plain commands cannot.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static JobTests;

/// <summary>
/// The rules, branches and error paths that the jobs rest on.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// Plays the scene, then drops a spawned item holding the first item and one holding the
    /// second into Slot0.
    /// </summary>
    static Player DropBoth(Player p)
    {
        p.Run("play");
        // The spawned entries are random, so their data is overwritten to fix which item each one
        // holds.
        Get<DraggableItem>(p, "SpawnPanel/0").SetItemData(p.items[0]);
        Get<DraggableItem>(p, "SpawnPanel/1").SetItemData(p.items[1]);
        p.Run("drag SpawnPanel/0 MainPanel/Slot0");
        // Once the first drag takes its entry out of the panel, the entry holding the second item
        // sits at index 0, so the same path drags it.
        p.Run("drag SpawnPanel/0 MainPanel/Slot0");
        return p;
    }

    /// <summary>
    /// The cases are a different level, a different type, both at their top level of two, and no
    /// stats, so that level 1 is already the top.
    /// </summary>
    [Theory]
    [InlineData("item A Weapon 1 1:1:0 2:2:0", "item B Weapon 2 1:1:0 2:2:0 3:3:0")]
    [InlineData("item A Weapon 1 1:1:0 2:2:0", "item B Armor 1 1:1:0 2:2:0")]
    [InlineData("item A Weapon 2 1:1:0 2:2:0", "item B Weapon 2 1:1:0 2:2:0")]
    [InlineData("item A Weapon 1", "item B Weapon 1")]
    public void SlotRefusesItemsThatCannotMerge(string first, string second)
    {
        // A stays in the slot, B's clone stays active, and the main inventory holds only A.
        Player p = DropBoth(Play(first, second));
        Assert.Equal("A", TextOf(p, "MainPanel/Slot0/ItemName"));
        Assert.True(p.Find("Item(Clone)").activeSelf);
        Assert.Equal(new[] { p.items[0] }, InventoryManager.mainInventoryItems);
    }

    [Fact]
    public void MaxLevelPassesOverNullStatsAndNoListIsMax()
    {
        Player p = Play("item A Weapon 1 1:1:0 2:2:0", "item B Weapon 1 1:1:0 2:2:0");
        // A trailing null entry is skipped when finding the top level, so two levels still let
        // level 1 merge up to 2.
        p.items[0].levelStats.Add(null);
        Assert.Equal(2, DropBoth(p).items[0].level);

        p = Play("item A Weapon 1 1:1:0 2:2:0", "item B Weapon 1 1:1:0 2:2:0");
        // With no stats list, level 1 counts as the top, so the merge is refused.
        p.items[0].levelStats = null;
        Assert.Equal(1, DropBoth(p).items[0].level);
    }

    [Fact]
    public void MaxLevelSlotKeepsItsTintAndHidingThePanelUnhighlights()
    {
        // A Ring with no stats is at its top level, so Slot0 turns green on drop, while Slot1 is
        // hovered while empty.
        Player p = Play("item Ring Ring 1", "play", "drag SpawnPanel/0 MainPanel/Slot0", "hover MainPanel/Slot0 on", "hover MainPanel/Slot1 on");
        Assert.Equal(Color.yellow, Get<Image>(p, "MainPanel/Slot0").color);
        // Leaving the hover on a top-level slot returns it to green, not white.
        p.Run("hover MainPanel/Slot0 off");
        Assert.Equal(Color.green, Get<Image>(p, "MainPanel/Slot0").color);
        // Hiding the main panel for the fight clears Slot1's hover tint back to white.
        p.Run("click Inventory/Fight");
        Assert.Equal(Color.white, Get<Image>(p, "MainPanel/Slot1").color);
    }

    /// <summary>
    /// Triples are level:attack:heal, and only values above zero are listed, joined by newlines. In
    /// the last case the only stats are for level 2, so the level-1 item has none to show.
    /// </summary>
    [Theory]
    [InlineData("1:5:0", "Атака: 5")]
    [InlineData("1:0:7", "Лечение: 7")]
    [InlineData("1:5:7", "Атака: 5\nЛечение: 7")]
    [InlineData("1:0:0", "Нет статов")]
    [InlineData("2:5:7", "Нет статов")]
    public void PopupShowsOnlyStatsAboveZero(string stats, string expected)
    {
        Player p = Play($"item A Potion 1 {stats}", "play", "click Bag/Item0");
        Assert.Equal(expected, TextOf(p, "Popup/Panel/Stats"));
    }

    [Theory]
    [InlineData("item A Ring 2 1:1:0 2:2:0", "Уровень: 2/2 (Максимальный)")]
    [InlineData("item A Ring 1", "Уровень: 1/1 (Максимальный)")]
    public void PopupLevelInfoMarksTheTopLevel(string item, string expected)
    {
        // Level info marks the top level, which is 2 of 2 stat levels here, or 1 of 1 when there
        // are no stats.
        Player p = Play(item, "play", "click Bag/Item0");
        Assert.Equal(expected, TextOf(p, "Popup/Panel/LevelInfo"));
    }

    [Fact]
    public void PopupShowsNothingForAnEmptySlotOrNoItem()
    {
        Player p = Play(Sword, "play", "click MainPanel/Slot0");
        // Clicking an empty slot and asking for a popup with no item both leave it hidden with an
        // empty name.
        PopupManager.ShowItemPopup(null, Vector3.one);
        Assert.Equal(0f, Get<CanvasGroup>(p, "Popup/Panel").alpha);
        Assert.Equal("", TextOf(p, "Popup/Panel/Name"));
    }

    [Fact]
    public void FightItemsAreLimitedCopiesThatTakeNoPointer()
    {
        // Shield is Armor, so DropBoth's second drop is refused and leaves it loose as
        // Item(Clone), ready for Slot1.
        Player p = DropBoth(Play(Sword, "item Shield Armor 1 1:0:0 2:0:0"));
        p.Run("drag Item(Clone) MainPanel/Slot1");
        // With two slots filled and a limit of one, GetFightItems yields a single copy.
        p.inventory.maxFightItems = 1;
        p.Run("click Inventory/Fight");
        ItemData copy = p.inventory.GetFightItems().Single();
        // Changing the copy's level and its first stat entry leaves the asset at level 1 with
        // attack 5, so the stat entries are copied too.
        copy.level = 3;
        copy.levelStats[0].attack = 99;
        Assert.Equal((1, 5), (p.items[0].level, p.items[0].levelStats[0].attack));

        // Fight copies ignore drags and clicks, so the item stays under Slot0 and no popup opens.
        p.Run("drag FightPanel/Slot0/Item(Clone) - 10 10");
        p.Run("click FightPanel/Slot0/Item(Clone)");
        Assert.Equal("Slot0", p.Find("FightPanel/Slot0/Item(Clone)").transform.parent.name);
        Assert.Equal(0f, Get<CanvasGroup>(p, "Popup/Panel").alpha);
    }

    [Fact]
    public void MainInventorySkipsDuplicatesAndNull()
    {
        // Both drops place the same Sword asset, which the list holds once, and a null add is
        // ignored.
        Player p = Play(Sword, "play", "drag SpawnPanel/0 MainPanel/Slot0", "drag SpawnPanel/0 MainPanel/Slot1");
        InventoryManager.AddItemToMainInventory(null);
        Assert.Equal(new[] { p.items[0] }, InventoryManager.mainInventoryItems);
    }

    [Fact]
    public void RespawnKeepsMergedLevelsWithoutResetAndNoItemsSpawnNothing()
    {
        Player p = Play(Sword, "play");
        // With the reset on start turned off, Respawn keeps the merged level 2.
        Get<ItemSpawner>(p, "SpawnPanel").resetItemLevelsOnStart = false;
        p.Run("drag SpawnPanel/0 MainPanel/Slot0");
        p.Run("drag SpawnPanel/0 MainPanel/Slot0");
        p.Run("click Respawn");
        Assert.Equal(2, p.items[0].level);

        // A Player with no item lines prints nothing on play and spawns no entries.
        var empty = new Player();
        Assert.Equal("", Output(empty, "play"));
        Assert.Equal(0, empty.Find("SpawnPanel").transform.childCount);
    }

    [Fact]
    public void DragMovesByTheDeltaOverTheCanvasScale()
    {
        Player p = Play(Sword, "play");
        // The drag delta is divided by the canvas scale, so (20, 10) / 2 gives (10, 5).
        p.Find("SpawnPanel").transform.parent.GetComponent<Canvas>().scaleFactor = 2;
        p.Run("drag SpawnPanel/0 - 20 10");
        Assert.Equal((10f, 5f), (Get<RectTransform>(p, "Item(Clone)").anchoredPosition.x, Get<RectTransform>(p, "Item(Clone)").anchoredPosition.y));
    }

    [Fact]
    public void FadeOfNoDurationHidesAtOnce()
    {
        Player p = Play("play");
        // With zero duration, Hide deactivates the target and restores alpha to 1 in the same
        // call, even from 0.5, with no frames run.
        Get<Buttons>(p, "Fader").fadeDuration = 0;
        p.Find("Target").AddComponent<CanvasGroup>().alpha = 0.5f;
        p.Run("click Fader/Hide");
        Assert.False(p.Find("Target").activeSelf);
        Assert.Equal(1f, Get<CanvasGroup>(p, "Target").alpha);
    }

    [Theory]
    [InlineData("item B Armor 1")]
    [InlineData("item B Weapon 2")]
    public void BagSlotIgnoresAnotherTypeOrLevel(string other)
    {
        // The second bag item differs from Sword in type or level, so it stays active and the slot
        // keeps level 1.
        Player p = Play(Sword, other, "play", "drag Bag/Item0 Bag/Slot0", "drag Bag/Item1 Bag/Slot0");
        Assert.Equal((1, "1"), (p.items[0].level, Get<InventorySlot>(p, "Bag/Slot0").levelText.text));
        Assert.True(p.Find("Bag/Item1").activeSelf);
    }

    [Fact]
    public void DropdownSampleWantsASelection()
    {
        // A -1 in the selection makes OK print the error text instead of the values.
        Player p = Play("play", "select 1 -1", "click Dropdowns/OK");
        Assert.Equal("Error: Please make a selection", Get<TextMeshProUGUI>(p, "Dropdowns/Text").text);
    }
}
