/*
 * Repaints overlays on the grid cells after the grid's UI update, but only for the player's
 * inventory and the open container's inventory. Each pass first hides every overlay. It then
 * colors a border on pinned items or, in the player's inventory, on trash-flagged items. Last it
 * shows reservations: a small corner marker when the reserved cell is occupied, or a faded icon of
 * the reserved item when the cell is empty. Overlay images are created on first need as named
 * child objects, and later passes find them again by those names instead of creating new ones.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using ZIM.Rules;
using static ZIM.ZIMConfig;

namespace ZIM;

[HarmonyPatch(typeof(InventoryGrid))]
internal static class BorderRenderer
{
    /// <summary>
    /// This sprite is assigned to each border image when the image is created, and a later change
    /// does not reach images already made.
    /// </summary>
    public static Sprite border;
    /// <summary>
    /// These are the child object names by which existing overlays are found on later redraws.
    /// </summary>
    public const string borderImageKey = "ZIMBorderImage";
    public const string reservationGhostKey = "ZIMReservationGhost";
    public const string reservationMarkerKey = "ZIMReservationMarker";

    [HarmonyPatch(nameof(InventoryGrid.UpdateGui))]
    [HarmonyPostfix]
    internal static void UpdateGui(
        Player player,
        Inventory ___m_inventory,
        List<InventoryElement> ___m_elements)
    {
        // Falls back to the local player when no player is passed.
        player = player ? player : Player.m_localPlayer;
        if (player == null || ___m_inventory == null)
        {
            return;
        }
        var isPlayerInventory = player.m_inventory == ___m_inventory;
        var container = InventoryGui.instance ? InventoryGui.instance.m_currentContainer : null;
        // Grids that show any other inventory are left untouched.
        if (!isPlayerInventory && (!container || container.GetInventory() != ___m_inventory))
        {
            return;
        }
        var width = ___m_inventory.GetWidth();
        var height = ___m_inventory.GetHeight();
        var playerConfig = UserConfig.GetPlayerConfig(player.GetPlayerID());
        // Cells are addressed as y * width + x in the element list, so a list shorter than the
        // grid would index out of range.
        if (___m_elements.Count < width * height)
        {
            return;
        }

        // Reset overlays before repainting, or stale markers survive item/config changes.
        for (int i = 0; i < width * height; i++)
        {
            var element = ___m_elements[i];
            SetEnabled(BorderImageOf(element), false);
            SetEnabled(GhostImageOf(element), false);
            SetEnabled(MarkerImageOf(element), false);
        }

        foreach (var item in ___m_inventory.m_inventory)
        {
            // Items outside the grid bounds have no cell and get no border.
            if (item.m_gridPos.x < 0 || item.m_gridPos.y < 0
                || item.m_gridPos.x >= width || item.m_gridPos.y >= height)
            {
                continue;
            }
            var border = BorderImageOf(___m_elements[item.GridVectorToGridIndex(width)]);
            if (border == null)
            {
                continue;
            }
            // Equip and quick slots in the player's inventory get no pin border, but they can
            // still get the trash border.
            var equipOrQuickSlot = isPlayerInventory
                && CompatibilitySupport.IsEquipOrQuickSlot(height, width, item.m_gridPos);
            // A pin takes priority over the trash flag when both apply.
            if (Pins.IsPinned(item) && !equipOrQuickSlot)
            {
                border.color = ProtectionConfig.PinBorderColor.Value;
                border.enabled = true;
            }
            else if (isPlayerInventory && playerConfig.IsItemNameConsideredTrashFlagged(item.m_shared))
            {
                border.color = TrashConfig.BorderColorTrashFlaggedItem.Value;
                border.enabled = true;
            }
        }
        var reservations = isPlayerInventory
            ? PlayerReservations.Load(player)
            : ContainerReservations.Load(container);
        foreach (var reservation in reservations)
        {
            if (reservation.Key.X < 0 || reservation.Key.Y < 0
                || reservation.Key.X >= width || reservation.Key.Y >= height)
            {
                continue;
            }
            // Reservations on the player's equip and quick slots are not drawn.
            if (isPlayerInventory
                && CompatibilitySupport.IsEquipOrQuickSlot(height, width,
                    new Vector2i(reservation.Key.X, reservation.Key.Y)))
            {
                continue;
            }

            var element = ___m_elements[reservation.Key.Y * width + reservation.Key.X];
            // When the reserved cell is occupied, only the corner marker is shown, whatever item
            // is there.
            if (___m_inventory.GetItemAt(reservation.Key.X, reservation.Key.Y) != null)
            {
                SetEnabled(MarkerImageOf(element), true);
                continue;
            }

            // A name that ItemKinds.Find cannot resolve shows nothing.
            var item = ItemKinds.Find(reservation.Value);
            var ghost = GhostImageOf(element);
            if (item == null || ghost == null)
                continue;
            ghost.sprite = item.GetIcon();
            // Only the alpha comes from config, so the icon keeps its own colors and is only
            // faded.
            ghost.color = new Color(1f, 1f, 1f, ProtectionConfig.ReservationGhostOpacity.Value);
            ghost.enabled = true;
        }
    }

    static void SetEnabled(Image image, bool enabled)
    {
        if (image != null)
            image.enabled = enabled;
    }

    /// <summary>
    /// The border lives as a child of the queued image and is created the first time it is needed.
    /// </summary>
    static Image BorderImageOf(InventoryElement element) =>
        element.m_queued.transform.Find(borderImageKey)?.GetComponent<Image>()
        ?? CreateBorderImage(element.m_queued);

    static Image GhostImageOf(InventoryElement element)
    {
        var parent = element.m_icon.transform.parent;
        var existing = parent.Find(reservationGhostKey);
        if (existing)
            return existing.GetComponent<Image>();

        // The ghost is a copy of the icon with the copy's children removed. It is placed right
        // after the icon so it draws above it, ignores raycasts so clicks reach the cell, and
        // starts hidden.
        var ghost = Object.Instantiate(element.m_icon, parent);
        foreach (Transform child in ghost.transform)
            Object.Destroy(child.gameObject);
        ghost.name = reservationGhostKey;
        ghost.transform.SetSiblingIndex(element.m_icon.transform.GetSiblingIndex() + 1);
        ghost.raycastTarget = false;
        ghost.enabled = false;
        return ghost;
    }

    static Image MarkerImageOf(InventoryElement element)
    {
        var parent = element.m_icon.transform.parent;
        var existing = parent.Find(reservationMarkerKey);
        if (existing)
            return existing.GetComponent<Image>();

        var marker = new GameObject(reservationMarkerKey,
            typeof(RectTransform), typeof(Image));
        marker.transform.SetParent(parent, false);
        var rect = (RectTransform)marker.transform;
        // Pivot and anchors at the top-right corner put the 7x7 square 3 units in from that
        // corner.
        rect.pivot = rect.anchorMax = rect.anchorMin = new Vector2(1f, 1f);
        rect.anchoredPosition = new Vector2(-3f, -3f);
        rect.sizeDelta = new Vector2(7f, 7f);
        var image = marker.GetComponent<Image>();
        image.color = new Color(1f, 1f, 1f, 0.8f);
        image.raycastTarget = false;
        image.enabled = false;
        return image;
    }

    static Image CreateBorderImage(Image baseImg)
    {
        // The queued image is cloned, stripped of its child objects and moved under the queued
        // image, where BorderImageOf finds it by name.
        var newBorderImg = Object.Instantiate(baseImg, baseImg.transform.parent);
        foreach (Transform transform in newBorderImg.transform)
        {
            Object.Destroy(transform.gameObject);
        }
        newBorderImg.name = borderImageKey;
        newBorderImg.transform.SetParent(baseImg.transform);
        newBorderImg.sprite = border;
        return newBorderImg;
    }
}
