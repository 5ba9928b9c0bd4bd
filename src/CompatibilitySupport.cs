/*
 * Answers what other loaded add-ons change: extra equipment and quick-slot rows on the player
 * grid, a Take All button they own, trashing they take over. With none of them loaded, every
 * answer is that of plain play.
 */
using BepInEx.Bootstrap;

namespace ZIM;

internal static class CompatibilitySupport
{
    internal const string MultiUserChest = "com.maxsch.valheim.MultiUserChest";
    internal const string RandyEquipment = "randyknapp.mods.equipmentandquickslots";

    internal enum RandyStatus { Disabled, EnabledWithoutQuickSlots, EnabledWithQuickSlots }

    internal static bool HasPlugin(string guid) => Chainloader.PluginInfos.ContainsKey(guid);

    // Whether quick slots are on is that add-on's own setting; when loaded, its rows are assumed on.
    internal static RandyStatus HasRandyPlugin() =>
        HasPlugin(RandyEquipment) ? RandyStatus.EnabledWithQuickSlots : RandyStatus.Disabled;

    // That add-on appends one row: equipment slots on the left, three quick slots on the right.
    internal static bool IsEquipOrQuickSlot(int height, int width, Vector2i pos) =>
        HasRandyPlugin() == RandyStatus.EnabledWithQuickSlots && pos.y == height - 1;

    internal static bool IsEquipSlot(int height, int width, Vector2i pos) =>
        IsEquipOrQuickSlot(height, width, pos) && pos.x < width - 3;

    internal static bool ShouldBlockChangesToTakeAllButtonDueToPlugin() => HasPlugin("someone.mods.auga");

    internal static bool DisallowAllTrashCanFeatures() => false;
}
