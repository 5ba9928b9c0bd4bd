/*
 * Checks through the shared world fixture that loading wrote the expected sections and keys into
 * the config text, patched the game methods, and wired server sync. It also checks that the start
 * screen shows looked-up label text.
 */
using System.Linq;
using HarmonyLib;
using Xunit;
using ZIM;

public class StartTests : InWorld
{
    [Fact]
    public void Awake_binds_every_section_carries_old_keys_drops_orphans_and_patches()
    {
        Assert.Contains("[11 - Debugging]", ConfigAfterLoad);
        Assert.Contains("Quick Stack = K", ConfigAfterLoad);
        // The value K must appear under Quick Stack, while the QuickStackKeybind and NoSuchSetting
        // keys must be gone.
        Assert.DoesNotContain("QuickStackKeybind", ConfigAfterLoad);
        Assert.DoesNotContain("NoSuchSetting", ConfigAfterLoad);

        var patched = Harmony.GetAllPatchedMethods().ToList();
        Assert.Contains(typeof(InventoryGrid).GetMethod(nameof(InventoryGrid.OnLeftDown)), patched);
        Assert.Contains(typeof(Player).GetMethod(nameof(Player.AutoPickup)), patched);
        Assert.Contains(AccessTools.Method(typeof(Container), "Awake"), patched);

        // The area range must be synced, and the area toggle must be the entry that locks syncing.
        var sync = ZIMConfig.AreaConfig.AreaStackRestockServerSync;
        Assert.Contains(sync.SyncedEntries, e => e.BaseConfig == ZIMConfig.AreaConfig.AreaRange);
        Assert.Same(ZIMConfig.AreaConfig.ToggleAreaStackRestockConfigServerSync, sync.LockingEntry.BaseConfig);
    }

    [Fact]
    public void Start_screen_loads_the_texts_the_window_shows()
    {
        var label = host.Gui.m_player.Find("Trash/ac_text").GetComponent<TMPro.TextMeshProUGUI>().text;
        Assert.Equal(ZIMText.Get("TrashLabel"), label);
        // Inequality with the key name rules out the label merely echoing its lookup key.
        Assert.NotEqual("TrashLabel", label);
        Assert.NotEqual("QuickTrashConfirmation", ZIMText.Get("QuickTrashConfirmation"));
    }
}
