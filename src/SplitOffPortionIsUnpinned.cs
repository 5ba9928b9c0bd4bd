/*
 * Unpins the new stack that is created when part of a pinned stack moves into an empty cell, so 4
 * taken from a pinned 10 land unpinned.
 */
using HarmonyLib;

namespace ZIM;

[HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), new[]
{ typeof(ItemDrop.ItemData), typeof(int), typeof(int), typeof(int), typeof(bool) })]
internal static class SplitOffPortionIsUnpinned
{
    [HarmonyPrefix]
    static void RememberSplitOfPinnedStack(Inventory __instance, ItemDrop.ItemData item,
        int amount, int x, int y, out bool __state)
    {
        // An occupied target means a merge, and unpinning there would unpin the stack that already
        // sits in that cell.
        __state = item != null && amount < item.m_stack
            && Pins.IsPinned(item) && __instance.GetItemAt(x, y) == null;
    }

    [HarmonyPostfix]
    static void UnpinSplitOffPortion(Inventory __instance, int x, int y, bool __result, bool __state)
    {
        if (__state && __result)
            Pins.SetPinned(__instance.GetItemAt(x, y), false);
    }
}
