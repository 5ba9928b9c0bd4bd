/*
 * After each grid redraw, rewrites the count on the slot that a drag started from.
 */
using System.Collections.Generic;
using HarmonyLib;

namespace ZIM
{
    /// Shows the part of a dragged stack that stays in its slot over the stack size,
    /// in InventoryGrid's own stack text.
    [HarmonyPatch(typeof(InventoryGrid))]
    internal static class HeldCountRenderer
    {
        [HarmonyPatch("UpdateGui")]
        [HarmonyPostfix]
        internal static void UpdateGui(ItemDrop.ItemData dragItem, Inventory ___m_inventory,
            List<InventoryElement> ___m_elements)
        {
            var gui = InventoryGui.instance;
            // The redraw must be for the grid whose inventory is the drag source and that still
            // holds the dragged item; otherwise the game's text is left alone.
            if (dragItem == null || gui == null || gui.m_dragInventory != ___m_inventory ||
                !___m_inventory.ContainsItem(dragItem))
            {
                return;
            }

            // For example, a stack of 20 with 5 dragged leaves 15, shown as "15/50" when the
            // maximum stack size is 50.
            int remainder = dragItem.m_stack - gui.m_dragAmount;
            if (dragItem.m_shared.m_maxStackSize <= 1 || remainder < 0)
            {
                return;
            }

            // Slots are numbered row by row, so grid position (2,1) in an 8-wide inventory is
            // element 10.
            int index = dragItem.m_gridPos.y * ___m_inventory.GetWidth() + dragItem.m_gridPos.x;
            if (index < 0 || index >= ___m_elements.Count)
            {
                return;
            }

            ___m_elements[index].m_amount.text =
                $"{remainder}/{dragItem.m_shared.m_maxStackSize}";
        }
    }
}
