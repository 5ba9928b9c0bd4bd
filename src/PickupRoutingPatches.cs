/*
 * Takes over both adding an item to the local player's inventory and the check for whether it can
 * be added. TryPlan turns the item and count into a plan from the rule engine, using the player
 * grid and the current reservation mode. When no plan is made, the prefix returns true and the
 * game's own method runs instead. AddItem carries out each placement through Place, while
 * CanAddItem only reports whether the plan fits everything.
 */
using HarmonyLib;
using ZIM.Rules;

namespace ZIM;

[HarmonyPatch(typeof(Inventory))]
internal static class PickupRoutingPatches
{
    [HarmonyPatch(nameof(Inventory.AddItem), new[] { typeof(ItemDrop.ItemData) })]
    [HarmonyPrefix]
    static bool AddItem(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
    {
        if (!TryPlan(__instance, item, item?.m_stack ?? 0, out var plan))
            return true;

        Place(__instance, item, plan);
        // If the plan places only part of the item, the rest stays in item.m_stack and false is
        // returned.
        __result = plan.PlacesEverything;
        return false;
    }

    [HarmonyPatch(nameof(Inventory.CanAddItem), new[] { typeof(ItemDrop.ItemData), typeof(int) })]
    [HarmonyPrefix]
    static bool CanAddItem(Inventory __instance, ItemDrop.ItemData item, int stack, ref bool __result)
    {
        // A stack of 0 or less means the item's whole stack, so stack 0 with an m_stack of 20
        // plans for 20.
        if (!TryPlan(__instance, item, stack > 0 ? stack : (item?.m_stack ?? 0), out var plan))
            return true;

        __result = plan.PlacesEverything;
        return false;
    }

    static bool TryPlan(Inventory inventory, ItemDrop.ItemData item, int count, out PickupPlan plan)
    {
        plan = null;
        var player = Player.m_localPlayer;
        // Only the local player's own inventory is routed, so containers and other inventories
        // fall through to the original method.
        if (item == null || count < 1 || !player || inventory != player.GetInventory())
            return false;

        var stack = ValheimInventoryAdapter.ToStack(item, inventory).WithCount(count);
        plan = InventoryOperations.Pickup(ValheimInventoryAdapter.PlayerGrid(player), stack, ProtectionSettings.Mode);
        return true;
    }

    static void Place(Inventory inventory, ItemDrop.ItemData item, PickupPlan plan)
    {
        foreach (var placement in plan.Placements)
        {
            var existing = inventory.GetItemAt(placement.Slot.X, placement.Slot.Y);
            var gridPos = new Vector2i(placement.Slot.X, placement.Slot.Y);
            // Merging into an occupied slot moves the placed count across and carries the cheated
            // flag onto the target stack.
            if (existing != null)
            {
                existing.m_stack += placement.Count;
                existing.m_cheated |= item.m_cheated;
                item.m_stack -= placement.Count;
            }
            else if (placement.Count >= item.m_stack)
            {
                item.m_gridPos = gridPos;
                inventory.m_inventory.Add(item);
            }
            else
            {
                // A partial placement adds a clone that holds just that portion, and the clone is
                // unpinned so a split portion never inherits the pin.
                var clone = item.Clone();
                clone.m_stack = placement.Count;
                clone.m_gridPos = gridPos;
                Pins.SetPinned(clone, false);
                inventory.m_inventory.Add(clone);
                item.m_stack -= placement.Count;
            }
        }
        inventory.Changed(false, false);
    }
}
