using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The plugin loads once, as BepInEx loads it, over a config file that still holds an old key and
/// an unknown one; each test then gets a fresh world with the window open on the chest.
/// </summary>
public abstract class InWorld
{
    internal static readonly string ConfigDir = Path.Combine(Path.GetTempPath(), "zim-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);
    internal static readonly string ConfigAfterLoad;
    private static Host last;
    protected readonly Host host;

    static InWorld()
    {
        Directory.CreateDirectory(ConfigDir);
        File.WriteAllText(Path.Combine(ConfigDir, "zim.valheim.cfg"), "[01 - Keybindings]\nQuickStackKeybind = K\nNoSuchSetting = 1\n");
        Host.Load(ConfigDir);
        ConfigAfterLoad = File.ReadAllText(Path.Combine(ConfigDir, "zim.valheim.cfg"));
    }

    protected InWorld()
    {
        ZInput.GamepadActive = false;
        host = last = new Host(last);
        foreach (var prefab in ObjectDB.instance.m_items.Where(p => Flagged(p.name)))
            ZIM.UserConfig.GetPlayerConfig(1).ToggleItemNameTrashFlagging(prefab.GetComponent<ItemDrop>().m_itemData.m_shared);
    }

    protected Inventory Bag => host.Player.GetInventory();
    protected Inventory Chest => host.Chest.GetInventory();

    protected static string At(Inventory inventory, int x, int y)
    {
        var item = inventory.GetItemAt(x, y);
        return item == null ? null : $"{item.m_shared.m_name} x{item.m_stack}";
    }

    protected static string Held() =>
        InventoryGui.instance.m_dragItem == null ? null : $"{InventoryGui.instance.m_dragItem.m_shared.m_name} x{InventoryGui.instance.m_dragAmount}";

    /// <summary>A left click on a slot with the given keys held.</summary>
    protected void Click(bool container, int x, int y, params KeyCode[] held)
    {
        foreach (var key in held) Input.Press(key);
        host.Point(container, x, y);
        host.Tap(KeyCode.Mouse0);
        foreach (var key in held) Input.Release(key);
        host.Frame();
    }

    protected void MiddleClick(bool container, int x, int y)
    {
        host.Point(container, x, y);
        host.Tap(KeyCode.Mouse2);
    }

    protected string[] ButtonNames() => host.Buttons().Select(Host.NameOf).ToArray();

    protected bool Flagged(string name) =>
        ZIM.UserConfig.GetPlayerConfig(host.Player.GetPlayerID()).IsItemNameConsideredTrashFlagged(ObjectDB.instance.GetItemPrefab(name).GetComponent<ItemDrop>().m_itemData.m_shared);
}
