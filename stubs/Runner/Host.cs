/*
 * Stand-in for the host's part, used by the runner and the tests: does what BepInEx and the game do
 * around the plugin. It loads the plugin once (its Awake), runs the start screen's Awake, and for
 * each new world puts an item database, a player with a few stacks, the inventory window and two
 * player-built chests (one beside the player, one a few metres off) into the stand-in world; then it
 * steps frames, dispatches clicks to the slot under the pointer and reads back the grids. Not the game.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using ZIM;

public class Host
{
    private static ZIMPlugin plugin;
    private readonly List<GameObject> world = new List<GameObject>();
    public readonly Player Player;
    public readonly InventoryGui Gui;
    public readonly Container Chest;
    public readonly Container NearbyChest;

    public static ZIMPlugin Plugin => plugin;

    /// <summary>Loads the plugin under BepInEx's stand-in, once per process, with its config in configDir.</summary>
    public static void Load(string configDir)
    {
        if (plugin) return;
        Paths.ConfigPath = configDir;
        plugin = new GameObject("BepInEx_Manager").AddComponent<ZIMPlugin>();
        new GameObject("FejdStartup").AddComponent<FejdStartup>();
        new GameObject("MessageHud").AddComponent<MessageHud>();
        var db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
        void Prefab(string name, ItemDrop.ItemData.ItemType type, int maxStack, int value, float weight, bool quest = false)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<ItemDrop>().m_itemData.m_shared = new ItemDrop.ItemData.SharedData
            {
                m_name = name, m_itemType = type, m_maxStackSize = maxStack, m_value = value, m_weight = weight, m_questItem = quest,
            };
            db.m_items.Add(go);
        }
        Prefab("Wood", ItemDrop.ItemData.ItemType.Material, 50, 1, 2f);
        Prefab("Stone", ItemDrop.ItemData.ItemType.Material, 50, 1, 2f);
        Prefab("Resin", ItemDrop.ItemData.ItemType.Material, 50, 2, 0.3f);
        Prefab("Arrow", ItemDrop.ItemData.ItemType.Ammo, 100, 1, 0.1f);
        Prefab("Mead", ItemDrop.ItemData.ItemType.Consumable, 10, 10, 1f);
        Prefab("Sword", ItemDrop.ItemData.ItemType.OneHandedWeapon, 1, 50, 1.5f);
        Prefab("Axe", ItemDrop.ItemData.ItemType.Tool, 1, 20, 2f);
        Prefab("BoarTrophy", ItemDrop.ItemData.ItemType.Trophy, 20, 5, 2f);
        Prefab("DeerTrophy", ItemDrop.ItemData.ItemType.Trophy, 20, 5, 2f);
        Prefab("Key", ItemDrop.ItemData.ItemType.Misc, 1, 0, 0.1f, true);
    }

    /// <summary>A fresh world, with default settings unless it keeps those the plugin loaded; the previous one is taken down first.</summary>
    public Host(Host previous = null, bool keepSettings = false)
    {
        previous?.TearDown();
        if (!keepSettings)
            foreach (var entry in plugin.Config.Entries) entry.BoxedValue = entry.DefaultValue;
        Player = Spawn<Player>("Player", Vector3.zero);
        Player.m_localPlayer = Player;
        Put(Player.GetInventory(), "Sword", 1, 0, 0);
        Put(Player.GetInventory(), "Axe", 1, 1, 0);
        Put(Player.GetInventory(), "Wood", 30, 0, 1);
        Put(Player.GetInventory(), "Stone", 20, 1, 1);
        Put(Player.GetInventory(), "Arrow", 40, 2, 1);
        Put(Player.GetInventory(), "Mead", 2, 3, 1);
        Put(Player.GetInventory(), "BoarTrophy", 1, 4, 1);
        Player.EquipItem(Player.GetInventory().GetItemAt(0, 0));
        Gui = Spawn<InventoryGui>("InventoryGui", Vector3.zero);
        Chest = NewChest(new Vector3(1, 0, 0));
        Put(Chest.GetInventory(), "Wood", 10, 0, 0);
        Put(Chest.GetInventory(), "Arrow", 20, 1, 0);
        Put(Chest.GetInventory(), "Mead", 5, 2, 0);
        Put(Chest.GetInventory(), "DeerTrophy", 1, 3, 0);
        NearbyChest = NewChest(new Vector3(5, 0, 0));
        Put(NearbyChest.GetInventory(), "Stone", 5, 0, 0);
        Gui.Show(Chest);
        Frame();
    }

    private T Spawn<T>(string name, Vector3 position) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.position = position;
        world.Add(go);
        return go.AddComponent<T>();
    }

    /// <summary>A chest as the game builds it: network view, the piece that the player placed, then the container.</summary>
    public Container NewChest(Vector3 position)
    {
        var chest = Spawn<ZNetView>("piece_chest_wood", position).gameObject;
        chest.AddComponent<Piece>().m_creator = Player.GetPlayerID();
        return chest.AddComponent<Container>();
    }

    private void TearDown()
    {
        if (InventoryGui.IsVisible()) Gui.Hide();
        foreach (var drop in ItemDrop.s_instances.Where(d => d && d.gameObject.activeSelf).ToList()) Object.Destroy(drop.gameObject);
        ItemDrop.s_instances.RemoveAll(d => !d || d.gameObject.activeSelf);
        foreach (var go in world) Object.Destroy(go);
        MessageHud.instance.m_messages.Clear();
    }

    /// <summary>A new item of the database's kind, not yet in any inventory.</summary>
    public static ItemDrop.ItemData Item(string name, int stack)
    {
        var item = ObjectDB.instance.GetItemPrefab(name).GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_stack = stack;
        return item;
    }

    public static void Put(Inventory inventory, string name, int stack, int x, int y) => inventory.AddItem(Item(name, stack), stack, x, y);

    /// <summary>One frame of the game loop: time moves on, every behaviour updates, then this frame's presses end.</summary>
    public void Frame(int count = 1)
    {
        for (int i = 0; i < count; i++)
        {
            Time.Advance(0.1f);
            MonoBehaviour.RunFrame();
            Input.EndFrame();
            ZInput.EndFrame();
        }
    }

    public void Wait(float seconds) => Frame(Mathf.Max(1, Mathf.RoundToInt(seconds / 0.1f)));

    /// <summary>The pointer moves over slot x,y of the player's or the container's grid.</summary>
    public void Point(bool container, int x, int y)
    {
        var grid = container ? Gui.m_containerGrid : Gui.m_playerGrid;
        Input.mousePosition = grid.transform.position + new Vector3(x * InventoryGrid.ElementSpace, -y * InventoryGrid.ElementSpace, 0);
    }

    /// <summary>A key or mouse button goes down; a left or right mouse press reaches the slot under the pointer, as the event system does.</summary>
    public void Press(KeyCode key)
    {
        Input.Press(key);
        if ((key == KeyCode.Mouse0 || key == KeyCode.Mouse1) && InventoryGui.IsVisible())
            foreach (var grid in new[] { Gui.m_playerGrid, Gui.m_containerGrid }.Where(g => g.gameObject.activeInHierarchy))
                grid.GetHoveredElement()?.m_go.GetComponent<UIInputHandler>().OnPointerDown(key == KeyCode.Mouse0 ? 0 : 1);
        Frame();
    }

    public void Release(KeyCode key)
    {
        Input.Release(key);
        Frame();
    }

    public void Tap(KeyCode key)
    {
        Press(key);
        Release(key);
    }

    /// <summary>Sets a setting as the configuration manager does; the key may be "Section prefix/Key".</summary>
    public void Set(string key, string value)
    {
        var parts = key.Split('/');
        var entry = plugin.Config.Entries.Single(e => parts.Length == 1
            ? e.Definition.Key == key
            : e.Definition.Section.StartsWith(parts[0]) && e.Definition.Key == parts[1]);
        entry.SetSerializedValue(value);
    }

    /// <summary>The active buttons of the window.</summary>
    public List<Button> Buttons() => Gui.GetComponentsInChildren<Button>().ToList();

    /// <summary>"Panel/Button", the trash can's button by its can's name: Player/Trash, Container/TakeAll, win_bkg/Button_ok.</summary>
    public static string NameOf(Button button)
    {
        var named = PlaceOf(button);
        return named.parent.name + "/" + named.name;
    }

    /// <summary>Where the button (the trash can for its button) stands in its panel.</summary>
    public static RectTransform PlaceOf(Button button) =>
        (RectTransform)(button.name == "ButtonCanvas" ? button.transform.parent : button.transform);

    /// <summary>The hints the button shows: the add-on's, and the game's own while a gamepad is active.</summary>
    public static string[] HintsOf(Button button) => PlaceOf(button).GetComponentsInChildren<Transform>()
        .Where(t => t.name == "ZIMControllerHint" || t.name == "gamepad_hint" && ZInput.IsGamepadActive())
        .Select(t => t.GetComponent<TMPro.TextMeshProUGUI>()?.text ?? t.name).ToArray();

    public bool Click(string name)
    {
        var button = Buttons().FirstOrDefault(b => NameOf(b) == name);
        if (button == null) return false;
        button.onClick.Invoke();
        Frame();
        return true;
    }

    public void Open(Container container)
    {
        if (InventoryGui.IsVisible()) Gui.Hide();
        Gui.Show(container);
        Frame();
    }

    /// <summary>The player uses the container, pressing the use key or holding it.</summary>
    public void Use(Container container, bool hold)
    {
        container.Interact(Player, hold, false);
        Frame();
    }

    public void Close()
    {
        Gui.Hide();
        Frame();
    }

    /// <summary>An item dropped near the player, then the game's auto pickup.</summary>
    public ItemDrop DropNear(string name, int stack)
    {
        var drop = ItemDrop.DropItem(Item(name, stack), stack, Player.transform.position + new Vector3(1, 0, 0), Quaternion.identity);
        Player.AutoPickup(0.1f);
        Frame();
        return drop;
    }

    /// <summary>A click outside the window with a stack held: the game drops the held amount in front of the player.</summary>
    public void Drop()
    {
        if (Gui.m_dragItem == null) return;
        Player.DropItem(Gui.m_dragInventory, Gui.m_dragItem, Gui.m_dragAmount);
        Gui.SetupDragItem(null, null, 1);
        Frame();
    }

    private static string Pinned(ItemDrop.ItemData item) => item.m_customData.ContainsKey("ZIM.Pinned") ? " pinned" : "";

    /// <summary>Each slot's item, count and ZIM's marks: pinned, reserved for a kind, trash flagged.</summary>
    public string Describe(Inventory inventory, string reservations)
    {
        var reserved = (reservations ?? "").Split('\n').Where(l => l.Contains('=')).ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
        var flagPath = Path.Combine(Paths.ConfigPath, $"ZIM_player_{Player.GetPlayerID()}.txt");
        var flagged = File.Exists(flagPath) ? File.ReadAllLines(flagPath) : new string[0];
        var lines = new List<string>();
        for (int y = 0; y < inventory.GetHeight(); y++)
            for (int x = 0; x < inventory.GetWidth(); x++)
            {
                var item = inventory.GetItemAt(x, y);
                reserved.TryGetValue($"{x},{y}", out var kind);
                if (item == null && kind == null) continue;
                var text = $"  ({x},{y}) " + (item == null ? "empty" : $"{item.m_shared.m_name} x{item.m_stack}");
                if (item != null && item.m_equipped) text += " equipped";
                if (item != null) text += Pinned(item);
                if (kind != null) text += " reserved:" + kind;
                if (item != null && flagged.Contains(item.m_shared.m_name)) text += " flagged";
                lines.Add(text);
            }
        return string.Join("\n", lines);
    }

    public string State()
    {
        Player.m_customData.TryGetValue("ZIM.Reservations", out var playerReservations);
        var text = "player:\n" + Describe(Player.GetInventory(), playerReservations);
        if (InventoryGui.IsVisible() && Gui.m_currentContainer)
        {
            var chest = Gui.m_currentContainer;
            text += $"\ncontainer {(chest == Chest ? "chest" : "nearby")}:\n" + Describe(chest.GetInventory(), chest.m_nview.GetZDO().GetString("ZIM.Reservations"));
        }
        if (Gui.m_dragItem != null) text += $"\nheld: {Gui.m_dragItem.m_shared.m_name} x{Gui.m_dragAmount}";
        if (ZInput.IsGamepadActive() && InventoryGui.IsVisible())
            text += $"\nselected: {(Gui.ActiveGrid() == Gui.m_playerGrid ? "player" : "chest")} {Gui.ActiveGrid().m_selected}";
        var ground = ItemDrop.s_instances.Where(d => d && d.gameObject.activeSelf).Select(d =>
            $"\n  {d.m_itemData.m_shared.m_name} x{d.m_itemData.m_stack}" + Pinned(d.m_itemData)).ToList();
        if (ground.Count > 0) text += "\nground:" + string.Concat(ground);
        return text;
    }
}
