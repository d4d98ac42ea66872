/*
 * Drives the inventory scripts from typed commands in place of an engine and a user: "item" lines
 * collect ItemData assets, "play" builds the whole canvas hierarchy from them and runs its first
 * frame, and later commands send pointer events, set dropdown values, step frames or print the
 * hierarchy. The items list outlives every play. The canvas, inventory and dropdown fields are
 * replaced by each Build, so Find, Show and select need a play first. After each command Run steps
 * one frame, unless the command stepped its own frames.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part for the scripts: builds the inventory scene as a scene file would hold
/// it, runs its frames and sends the pointer events, one typed command at a time.
/// </summary>
public class Player
{
    /// <summary>
    /// Seconds per frame that Run passes to Engine.RunFrame after most commands, and the default
    /// step of "frames".
    /// </summary>
    const float FrameTime = 0.1f;

    /// <summary>
    /// Every "item" command appends here, and each Build copies the list into the spawner and makes
    /// one bag object per entry, so an item added after play reaches the scene only at the next
    /// play.
    /// </summary>
    public readonly List<ItemData> items = new List<ItemData>();
    public InventoryManager inventory;
    /// <summary>
    /// Set by Build; Find starts each path here and throws until the first play.
    /// </summary>
    Transform canvas;
    TMP_Dropdown dropdownA, dropdownB;

    /// <summary>
    /// Runs one command (text after # is a comment); a frame ends after it. A mistake is printed
    /// and the run goes on.
    /// </summary>
    public void Run(string line)
    {
        // Example: "drag Slot0 - 5 0 # note" gives words [drag, Slot0, -, 5, 0]; the uncut command
        // text is passed on too, so NewItem can take a description with its spaces.
        string command = line.Split('#')[0];
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        try
        {
            // A true result skips the trailing frame; after an exception the message is printed
            // and the frame still runs, so deferred Destroys still happen.
            if (Command(words, command)) return;
        }
        catch (Exception e)
        {
            Console.WriteLine($"error: {e.Message}");
        }
        Engine.RunFrame(FrameTime);
    }

    /// <summary>Returns true when the command ran its own frames.</summary>
    bool Command(string[] w, string line)
    {
        switch (w[0])
        {
            case "item":
                items.Add(NewItem(w, line));
                return false;
            case "play":
                // The optional seed is set before Build, so Random.Range calls in building and in
                // the first frame draw from a repeatable sequence.
                if (w.Length > 1) UnityEngine.Random.InitState(int.Parse(w[1]));
                Build();
                return true;
            case "drag":
                // drag SOURCE TARGET [DX DY]: "-" drops over nothing; the delta is used only when
                // both numbers are given, else the pointer does not move.
                EventSystem.Drag(Find(w[1]), w[2] == "-" ? null : Find(w[2]), w.Length > 4 ? new Vector2(Number(w[3]), Number(w[4])) : Vector2.zero);
                return false;
            case "click":
                // click PATH [X Y]: without both coordinates the click lands at the origin.
                EventSystem.Click(Find(w[1]), w.Length > 3 ? new Vector2(Number(w[2]), Number(w[3])) : Vector2.zero);
                return false;
            case "hover":
                // An event trigger on the slot, wired to HighlightSlot and UnhighlightSlot.
                GameObject slot = Find(w[1]);
                // The six fight slots have no DropZone, so hovering them throws here; an inactive
                // main slot is ignored without an error.
                DropZone zone = slot.GetComponent<DropZone>() ?? throw new ArgumentException($"{w[1]} is no slot");
                if (!slot.activeInHierarchy) return false;
                if (w[2] == "on") zone.HighlightSlot();
                else zone.UnhighlightSlot();
                return false;
            case "select":
                // Both indices are written straight to the fields with no event, so the scripts
                // see them only when they read value, e.g. after the OK button.
                dropdownA.value = int.Parse(w[1]);
                dropdownB.value = int.Parse(w[2]);
                return false;
            case "frames":
                // frames N [SECONDS]: zero or a negative N runs no frame, and the true result
                // keeps Run from adding one.
                for (int i = int.Parse(w[1]); i > 0; i--)
                {
                    Engine.RunFrame(w.Length > 2 ? Number(w[2]) : FrameTime);
                }
                return true;
            case "show":
                Show();
                return false;
            default:
                throw new ArgumentException($"unknown command {w[0]}");
        }
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses the same under any system locale.
    /// </summary>
    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// item NAME TYPE LEVEL [L:ATTACK:HEAL ...] [-- DESCRIPTION]: a new ItemData asset, named and
    /// filled in.
    /// </summary>
    static ItemData NewItem(string[] w, string line)
    {
        var item = ScriptableObject.CreateInstance<ItemData>();
        // The asset name and itemName both come from one word, so an item name can't hold a space.
        item.name = item.itemName = w[1];
        // Parsed ignoring case, so the type word may be written in any case.
        item.itemType = Enum.Parse<ItemType>(w[2], true);
        item.level = int.Parse(w[3]);
        item.icon = new Sprite { name = w[1] }; // a blank placeholder
        // Each word after LEVEL up to "--" is a triple, e.g. "2:10:0" gives ItemLevelStats(2, 10,
        // 0); a triple with fewer than three numbers throws, and Run prints it without adding the
        // item.
        foreach (string stat in w.Skip(4).TakeWhile(s => s != "--"))
        {
            int[] v = stat.Split(':').Select(int.Parse).ToArray();
            item.levelStats.Add(new ItemLevelStats(v[0], v[1], v[2]));
        }
        // Example: "item Sword Weapon 1 -- A sharp blade" gives the description "A sharp blade";
        // with no " -- " in the line the description is empty.
        int dashes = line.IndexOf(" -- ");
        item.description = dashes < 0 ? "" : line.Substring(dashes + 4).Trim();
        return item;
    }

    static GameObject New(string name, Transform parent)
    {
        var go = new GameObject(name);
        // false keeps the new object at zero relative to its parent rather than keeping its world
        // position.
        go.transform.SetParent(parent, false);
        return go;
    }

    static T Add<T>(string name, Transform parent) where T : Component, new() => New(name, parent).AddComponent<T>();

    static void AddButton(string name, Transform parent, Action call) => Add<Button>(name, parent).onClick.AddListener(call);

    /// <summary>
    /// Builds the scene from the items so far and runs its first frame. Entering play mode anew
    /// ends the last session and reloads the scripts, so their statics start empty.
    /// </summary>
    void Build()
    {
        Engine.Reset();
        InventoryManager.mainInventoryItems = new List<ItemData>();
        // Written by reflection because the field is private; if ItemSpawner has no static field
        // of this name, GetField gives null and the play fails here.
        typeof(ItemSpawner).GetField("originalLevels", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new Dictionary<ItemData, int>());
        GameObject canvasObject = New("Canvas", null);
        canvasObject.AddComponent<Canvas>();
        canvas = canvasObject.transform;

        // The item prefab: an asset outside the canvas.
        GameObject prefab = New("Item", null);
        prefab.AddComponent<Image>();
        prefab.AddComponent<CanvasGroup>();
        var draggable = prefab.AddComponent<DraggableItem>();
        draggable.itemIcon = Add<Image>("Icon", prefab.transform);
        draggable.itemNameText = Add<Text>("Name", prefab.transform);
        draggable.itemLevelText = Add<Text>("Level", prefab.transform);

        var spawner = Add<ItemSpawner>("SpawnPanel", canvas);
        var main = New("MainPanel", canvas);
        var fight = New("FightPanel", canvas);
        // A copy, so later item commands don't change this play's spawner.
        spawner.availableItems = items.ToList();
        spawner.itemPrefab = prefab;
        // The spawner's own object serves as its spawn panel.
        spawner.spawnPanel = spawner.transform;
        spawner.inventoryPanel = main.transform;
        AddButton("Respawn", canvas, spawner.RespawnItems);
        AddButton("Reset", canvas, spawner.ManuallyResetItemLevels);

        // Four main slots with their own Clear buttons; the six fight slots below carry only icon
        // and texts.
        for (int i = 0; i < 4; i++)
        {
            var zone = Add<DropZone>($"Slot{i}", main.transform);
            zone.slotBackground = zone.gameObject.AddComponent<Image>();
            zone.itemIcon = Add<Image>("ItemIcon", zone.transform);
            zone.itemNameText = Add<Text>("ItemName", zone.transform);
            zone.itemLevelText = Add<Text>("ItemLevel", zone.transform);
            AddButton("Clear", zone.transform, zone.ClearSlot);
        }
        for (int i = 0; i < 6; i++)
        {
            var slot = New($"Slot{i}", fight.transform);
            Add<Image>("ItemIcon", slot.transform);
            Add<Text>("ItemName", slot.transform);
            Add<Text>("ItemLevel", slot.transform);
        }
        inventory = Add<InventoryManager>("Inventory", canvas);
        inventory.mainInventoryPanel = main;
        inventory.fightInventoryPanel = fight;
        inventory.spawnPanel = spawner.gameObject;
        inventory.itemPrefab = prefab;
        inventory.fightButton = Add<Button>("Fight", inventory.transform);
        inventory.backButton = Add<Button>("Back", inventory.transform);

        var popup = Add<PopupManager>("Popup", canvas);
        popup.itemPopup = New("Panel", popup.transform);
        popup.popupIcon = Add<Image>("Icon", popup.itemPopup.transform);
        popup.popupName = Add<Text>("Name", popup.itemPopup.transform);
        popup.popupDescription = Add<Text>("Description", popup.itemPopup.transform);
        popup.popupStats = Add<Text>("Stats", popup.itemPopup.transform);
        popup.popupLevelInfo = Add<Text>("LevelInfo", popup.itemPopup.transform);
        AddButton("Close", popup.itemPopup.transform, popup.ClosePopup);

        var fader = Add<Buttons>("Fader", canvas);
        fader.targetUIElement = New("Target", canvas);
        AddButton("Hide", fader.transform, fader.HideWithFade);
        AddButton("Show", fader.transform, fader.LookWithFade);

        var bag = New("Bag", canvas);
        for (int i = 0; i < 2; i++)
        {
            var slot = Add<InventorySlot>($"Slot{i}", bag.transform);
            slot.icon = Add<Image>("Icon", slot.transform);
            slot.icon.enabled = false;
            slot.levelText = Add<Text>("Level", slot.transform);
        }
        // Select is lazy; ToList makes the bag objects now, before the first frame, so their
        // scripts awake with the rest.
        var bagItems = items.Select((item, i) =>
        {
            var go = New($"Item{i}", bag.transform);
            go.AddComponent<Image>();
            go.AddComponent<CanvasGroup>();
            go.AddComponent<ItemClickHandler>().SetItemData(item);
            return go.AddComponent<ItemUI>();
        }).ToList();

        var sample = Add<DropdownSample>("Dropdowns", canvas);
        // A name that matches no private field of the sample makes GetField give null and this
        // line throw.
        SetField(sample, "text", Add<TextMeshProUGUI>("Text", sample.transform));
        SetField(sample, "dropdownWithoutPlaceholder", dropdownA = Add<TMP_Dropdown>("DropdownA", sample.transform));
        SetField(sample, "dropdownWithPlaceholder", dropdownB = Add<TMP_Dropdown>("DropdownB", sample.transform));
        // DropdownB starts at -1 while DropdownA keeps 0.
        dropdownB.value = -1;
        AddButton("OK", sample.transform, sample.OnButtonClick);

        // The first frame awakes and starts every behaviour built above, with all fields already
        // assigned.
        Engine.RunFrame(FrameTime);
        // ItemUI takes its image in Awake, so its item is set after the first frame.
        for (int i = 0; i < bagItems.Count; i++)
        {
            // Index i matches because bagItems was built from items in the same order.
            bagItems[i].SetItem(items[i]);
        }
    }

    static void SetField(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>
    /// An object by its path from the canvas down: each step a child's name or its index.
    /// </summary>
    public GameObject Find(string path)
    {
        Transform t = canvas ?? throw new InvalidOperationException("no scene: type play first");
        foreach (string step in path.Split('/'))
        {
            // A step that parses as a number is always taken as an index, e.g. "MainPanel/2/Clear"
            // is the third slot's Clear button; a child whose name is only digits can't be reached
            // by name, and an index out of range ends in the error below.
            t = int.TryParse(step, out int index) ? (index < t.childCount ? t.GetChild(index) : null) : t.Find(step);
            if (t == null) throw new ArgumentException($"unknown path {path}");
        }
        return t.gameObject;
    }

    void Show()
    {
        for (int i = 0; i < canvas.childCount; i++) Show(canvas, i, "");
        // Each item prints as its name and level, e.g. "Sword 2".
        Console.WriteLine("main inventory: " + string.Join(", ", InventoryManager.mainInventoryItems.Select(Describe)));
        Console.WriteLine("fight items: " + string.Join(", ", inventory.GetFightItems().Select(Describe)));
    }

    static string Describe(ItemData item) => $"{item.itemName} {item.level}";

    static void Show(Transform parent, int index, string prefix)
    {
        Transform t = parent.GetChild(index);
        // A name shared by siblings prints as the index with the name in parentheses, e.g. two
        // children named Item(Clone) print as "0 (Item(Clone))" and "1 (Item(Clone))", so each
        // printed path can be typed back to Find.
        bool unique = Enumerable.Range(0, parent.childCount).Count(i => parent.GetChild(i).name == t.name) == 1;
        string path = prefix + (unique ? t.name : index.ToString());
        var line = new StringBuilder(path);
        if (!unique) line.Append($" ({t.name})");
        if (!t.gameObject.activeSelf) line.Append(" inactive");
        foreach (Component c in t.gameObject.GetComponents<Component>())
        {
            // " off" is appended only to Text; an Image shows on or off inside its tuple, and TMP
            // text and CanvasGroup show no flag.
            string on = c is Behaviour b && !b.enabled ? " off" : "";
            switch (c)
            {
                case Text text: line.Append($" text=\"{text.text?.Replace("\n", "\\n")}\"{on}"); break;
                case TextMeshProUGUI text: line.Append($" text=\"{text.text?.Replace("\n", "\\n")}\""); break;
                case Image image: line.Append($" image=({image.sprite?.name ?? "-"}, {image.color}, {(on == "" ? "on" : "off")})"); break;
                case CanvasGroup group: line.Append(FormattableString.Invariant($" alpha={group.alpha:0.##}")); break;
            }
        }
        Console.WriteLine(line.Append($" pos={(Vector2)t.position}"));
        // Children print depth first under their parent's path, so a line's path is its parent's
        // plus "/".
        for (int i = 0; i < t.childCount; i++) Show(t, i, path + "/");
    }
}
