/*
 * Lets the config override the game's top-first choice, and maps a grid position to a row-major
 * cell index.
 */
using HarmonyLib;

namespace ZIM;

[HarmonyPatch(typeof(Inventory))]
class PatchInventory
{
     [HarmonyPatch(nameof(Inventory.TopFirst))]
     [HarmonyPostfix]
     public static void TopFirstPatch(ref bool __result)
     {
        __result = ZIMConfig.PrefersTopRows(__result);
     }
}

public static class ItemDataExtension
{
     public static int GridVectorToGridIndex(this ItemDrop.ItemData item, int width)
     {
        // With width 8, position (3,2) gives 2 * 8 + 3 = 19.
        return item.m_gridPos.y * width + item.m_gridPos.x;
     }
}
