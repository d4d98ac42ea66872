/*
 * Drives each scenario through a Player that runs typed command lines against the example scene,
 * then checks found objects, components, item assets and the static main inventory. Play builds a
 * fresh Player and runs its setup lines, while Output runs further lines on an existing Player and
 * captures the console text they print. Get and TextOf look an object up by slash path and read
 * one of its components or its text. An item line gives a name, a type, a start level,
 * level:attack:heal stat triples and an optional description after two dashes, and the item's icon
 * takes its name.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine's stand-in and the scripts' statics are shared, so one test runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job of shared/JOBS.md, on the example's scene, driven by its typed commands.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Three stat levels make level 3 the top, so two level-1 swords can merge, and the level-1
    /// attack of 5 is what the popup tests expect.
    /// </summary>
    public const string Sword = "item Sword Weapon 1 1:5:0 2:8:0 3:12:0 -- Острый меч";

    public static Player Play(params string[] lines)
    {
        var player = new Player();
        foreach (string line in lines) player.Run(line);
        return player;
    }

    /// <summary>What the lines print, Debug.Log included.</summary>
    public static string Output(Player player, params string[] lines)
    {
        // The previous writer is kept so that later output goes back to it, and the capture covers
        // only these lines, not what Play ran earlier.
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        foreach (string line in lines) player.Run(line);
        Console.SetOut(console);
        return output.ToString();
    }

    /// <summary>
    /// Find is expected to throw ArgumentException when no object matches the path, which the
    /// removal checks assert.
    /// </summary>
    public static T Get<T>(Player player, string path) => player.Find(path).GetComponent<T>();

    public static string TextOf(Player player, string path) => Get<Text>(player, path).text;

    [Fact]
    public void ItemIsAnAssetWithStatsByLevel()
    {
        ItemData item = Play(Sword).items.Single();
        Assert.Equal(("Sword", "Sword", ItemType.Weapon, 1, "Острый меч", "Sword"), (item.name, item.itemName, item.itemType, item.level, item.description, item.icon.name));
        Assert.Equal(new[] { "1:5:0", "2:8:0", "3:12:0" }, item.levelStats.Select(s => $"{s.level}:{s.attack}:{s.heal}"));
    }

    [Fact]
    public void StartSpawnsRandomItemsShowingTheirData()
    {
        // With two item kinds, each of the three spawned entries must show one of them, with an
        // icon named after it and level 1.
        Player p = Play(Sword, "item Potion Potion 1 1:0:10", "play 1");
        Assert.Equal(3, p.Find("SpawnPanel").transform.childCount);
        for (int i = 0; i < 3; i++)
        {
            string name = TextOf(p, $"SpawnPanel/{i}/Name");
            Assert.Contains(name, new[] { "Sword", "Potion" });
            Assert.Equal(name, Get<Image>(p, $"SpawnPanel/{i}/Icon").sprite.name);
            Assert.Equal("1", TextOf(p, $"SpawnPanel/{i}/Level"));
        }
    }

    [Fact]
    public void RespawnAndResetRestoreLevels()
    {
        // Two drags into Slot0 merge the sword to level 2 before Respawn puts it back to 1 and
        // refills three spawn entries.
        Player p = Play(Sword, "play", "drag SpawnPanel/0 MainPanel/Slot0", "drag SpawnPanel/0 MainPanel/Slot0", "click Respawn");
        Assert.Equal(1, p.items[0].level);
        Assert.Equal(3, p.Find("SpawnPanel").transform.childCount);
        Assert.Equal("1", TextOf(p, "SpawnPanel/2/Level"));
        p.Run("drag SpawnPanel/0 MainPanel/Slot0");
        Assert.Equal(2, p.items[0].level);
        p.Run("click Reset");
        Assert.Equal(1, p.items[0].level);

        // A scene reload in the same session: a new spawner starts on the merged asset.
        p.Run("drag SpawnPanel/0 MainPanel/Slot0");
        // Cloning the spawn panel with no parent adds a second spawner, and one frame lets its
        // start run, which resets the merged level to 1.
        UnityEngine.Object.Instantiate(p.Find("SpawnPanel"), null);
        p.Run("frames 1");
        Assert.Equal(1, p.items[0].level);
    }

    [Fact]
    public void AnItemNotTakenStaysWhereReleasedOnTheCanvas()
    {
        // The dash gives no drop target, so the item is released over the canvas at the given
        // point.
        Player p = Play(Sword, "play", "drag SpawnPanel/0 - 30 40");
        GameObject item = p.Find("Item(Clone)");
        Assert.Equal("Canvas", item.transform.parent.name);
        Assert.Equal((30f, 40f), (item.transform.position.x, item.transform.position.y));
        // After release the item's group must be opaque and hit-testable again.
        Assert.Equal((1f, true), (item.GetComponent<CanvasGroup>().alpha, item.GetComponent<CanvasGroup>().blocksRaycasts));
    }

    [Fact]
    public void DropIntoAnEmptySlotAndAnOccupiedSlotRefusesAnItemThatCannotMerge()
    {
        // A Ring at level 2 with two stat entries is already at its top level, so the slot tints
        // green and a second Ring cannot merge in.
        Player p = Play("item Ring Ring 2 1:1:0 2:2:0", "play", "drag SpawnPanel/0 MainPanel/Slot0");
        Assert.Equal(("Ring", "2"), (TextOf(p, "MainPanel/Slot0/ItemName"), TextOf(p, "MainPanel/Slot0/ItemLevel")));
        // The dropped object is kept under the slot but hidden, and the slot's own texts display
        // the item.
        Assert.False(p.Find("MainPanel/Slot0/Item(Clone)").activeSelf);
        Assert.Equal(new[] { p.items[0] }, InventoryManager.mainInventoryItems);
        Assert.Equal(Color.green, Get<Image>(p, "MainPanel/Slot0").color);

        // The refused object stays active where it was released, and the held item keeps level 2.
        p.Run("drag SpawnPanel/0 MainPanel/Slot0");
        Assert.True(p.Find("Item(Clone)").activeSelf);
        Assert.Equal(2, p.items[0].level);
    }

    [Fact]
    public void TwoOfAKindMergeIntoTheNextLevel()
    {
        Player p = Play(Sword, "play", "drag SpawnPanel/0 MainPanel/Slot0");
        // The second drag merges, and Output captures the message it logs.
        string log = Output(p, "drag SpawnPanel/0 MainPanel/Slot0");
        Assert.Equal(2, p.items[0].level);
        Assert.Equal("2", TextOf(p, "MainPanel/Slot0/ItemLevel"));
        // Both merged entries leave the three spawned ones, so one remains, and no loose clone is
        // left.
        Assert.Equal(1, p.Find("SpawnPanel").transform.childCount);
        Assert.Throws<ArgumentException>(() => p.Find("Item(Clone)"));
        Assert.Single(InventoryManager.mainInventoryItems);
        Assert.Equal("Предметы объединены! Новый уровень: 2\n", log);
    }

    [Fact]
    public void SlotHighlightsAndClears()
    {
        // A sword at level 1 of 3 is not at its top, so leaving the hover returns the slot to
        // white rather than green.
        Player p = Play(Sword, "play", "drag SpawnPanel/0 MainPanel/Slot0", "hover MainPanel/Slot0 on");
        Assert.Equal(Color.yellow, Get<Image>(p, "MainPanel/Slot0").color);
        p.Run("hover MainPanel/Slot0 off");
        Assert.Equal(Color.white, Get<Image>(p, "MainPanel/Slot0").color);
        p.Run("click MainPanel/Slot0/Clear");
        Assert.Empty(InventoryManager.mainInventoryItems);
        Assert.False(Get<Text>(p, "MainPanel/Slot0/ItemName").enabled);
        // Clear removes the held object from under the slot, so four children remain.
        Assert.Equal(4, p.Find("MainPanel/Slot0").transform.childCount);
    }

    [Theory]
    [InlineData("SpawnPanel/0")]
    [InlineData("MainPanel/Slot0")]
    [InlineData("Bag/Item0")]
    public void ClickShowsThePopupAtTheMouse(string path)
    {
        // Dragging entry 1 leaves entry 0 in the spawn panel, so each path in the data has an item
        // to click, and the click lands at (400, 300).
        Player p = Play(Sword, "play", "drag SpawnPanel/1 MainPanel/Slot0", $"click {path} 400 300");
        Assert.Equal(1f, Get<CanvasGroup>(p, "Popup/Panel").alpha);
        // The panel is placed 50 units right of and above the click: 400 + 50 and 300 + 50.
        Assert.Equal((450f, 350f), (p.Find("Popup/Panel").transform.position.x, p.Find("Popup/Panel").transform.position.y));
        Assert.Equal("Sword", Get<Image>(p, "Popup/Panel/Icon").sprite.name);
        string[] texts = { "Name", "Description", "Stats", "LevelInfo" };
        // Attack 5 comes from the level-1 stats, and 1/3 comes from the three stat levels.
        Assert.Equal(new[] { "Sword", "Острый меч", "Атака: 5", "Уровень: 1/3" }, texts.Select(t => TextOf(p, "Popup/Panel/" + t)));
        p.Run("click Popup/Panel/Close");
        Assert.Equal(0f, Get<CanvasGroup>(p, "Popup/Panel").alpha);
    }

    [Fact]
    public void FightShowsCopiesOfThePlacedItemsAndBackReturns()
    {
        Player p = Play(Sword, "play", "drag SpawnPanel/0 MainPanel/Slot0", "click Inventory/Fight");
        Assert.Equal((false, true), (p.Find("MainPanel").activeSelf, p.Find("FightPanel").activeSelf));
        Assert.Equal("Sword", TextOf(p, "FightPanel/Slot0/ItemName"));
        // The copy shown in the fight slot has dragging turned off.
        Assert.False(Get<DraggableItem>(p, "FightPanel/Slot0/Item(Clone)").enabled);
        ItemData copy = p.inventory.GetFightItems().Single();
        Assert.Equal(("Sword", 1), (copy.itemName, copy.level));
        // GetFightItems hands back copies, not the assets themselves.
        Assert.NotSame(p.items[0], copy);
        p.Run("click Inventory/Back");
        Assert.Equal((true, false), (p.Find("MainPanel").activeSelf, p.Find("FightPanel").activeSelf));

        // A slot emptied since the last Fight shows no old item.
        p.Run("click MainPanel/Slot0/Clear");
        p.Run("click Inventory/Fight");
        Assert.Equal((false, false), (Get<Image>(p, "FightPanel/Slot0/ItemIcon").enabled, Get<Text>(p, "FightPanel/Slot0/ItemName").enabled));
    }

    [Fact]
    public void BagSlotTakesAnItemThenMergesOneOfTheSameTypeAndLevel()
    {
        // Axe has no stats but shares the Weapon type and level 1 with Sword, which is all the bag
        // slot merges on.
        Player p = Play(Sword, "item Axe Weapon 1", "play", "drag Bag/Item0 Bag/Slot0");
        var slot = Get<InventorySlot>(p, "Bag/Slot0");
        Assert.Same(p.items[0], slot.item);
        Assert.True(slot.icon.enabled);
        // The bag entry dropped into the slot is removed, while the Axe is still found as
        // Bag/Item1.
        Assert.Throws<ArgumentException>(() => p.Find("Bag/Item0"));
        Assert.Equal("Axe", Get<Image>(p, "Bag/Item1").sprite.name);
        p.Run("drag Bag/Item1 Bag/Slot0");
        Assert.Equal((2, "2"), (p.items[0].level, slot.levelText.text));
        Assert.Throws<ArgumentException>(() => p.Find("Bag/Item1"));
    }

    [Fact]
    public void FadeOutDeactivatesAndFadeInShows()
    {
        // Hide starts a fade, so alpha is already below 1, and five frames finish it.
        Player p = Play("play", "click Fader/Hide");
        Assert.True(Get<CanvasGroup>(p, "Target").alpha < 1);
        p.Run("frames 5");
        Assert.False(p.Find("Target").activeSelf);
        // A finished hide deactivates the target and restores its alpha to 1.
        Assert.Equal(1f, Get<CanvasGroup>(p, "Target").alpha);
        p.Run("click Fader/Show");
        Assert.True(p.Find("Target").activeSelf);
        Assert.True(Get<CanvasGroup>(p, "Target").alpha < 1);
        p.Run("frames 5");
        Assert.Equal(1f, Get<CanvasGroup>(p, "Target").alpha);

        // A show during a hide wins: the hide is stopped and does not deactivate the element.
        p.Run("click Fader/Hide");
        // Show arriving before any frame of the hide must cancel it.
        p.Run("click Fader/Show");
        p.Run("frames 10");
        Assert.Equal((true, 1f), (p.Find("Target").activeSelf, Get<CanvasGroup>(p, "Target").alpha));
    }

    [Fact]
    public void DropdownSampleShowsTheSelectedValues()
    {
        // The two selected values, 1 and 2, are printed joined by a dash under a header line.
        Player p = Play("play", "select 1 2", "click Dropdowns/OK");
        Assert.Equal("Selected values:\n1 - 2", Get<TextMeshProUGUI>(p, "Dropdowns/Text").text);
    }
}
