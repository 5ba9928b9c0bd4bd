/*
 * Removes the pin from an item as it is dropped into the world, then saves the dropped object so
 * its stored data carries the change.
 */
using HarmonyLib;

namespace ZIM;

[HarmonyPatch]
internal static class DroppedItemsAreUnpinned
{
    [HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.DropItem), new[]
    { typeof(ItemDrop.ItemData), typeof(int), typeof(UnityEngine.Vector3), typeof(UnityEngine.Quaternion) })]
    [HarmonyPostfix]
    static void UnpinDroppedItem(ItemDrop __result)
    {
        if (!__result || !Pins.IsPinned(__result.m_itemData))
            return;
        Pins.SetPinned(__result.m_itemData, false);
        __result.Save();
    }
}
