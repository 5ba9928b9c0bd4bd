/*
 * Adds the add-on's buttons to the inventory window when it shows, made from the window's own
 * Take All button: quick stack, restock and sort for the player inventory and for the container
 * per Buttons Shown, and Store All, each at its own place. It hides the Place Stacks button per
 * setting and rebuilds everything when a button setting changes while playing.
 */
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static ZIM.ZIMConfig;

namespace ZIM;

[HarmonyPatch(typeof(InventoryGui))]
internal static class ButtonRenderer
{
    /// <summary>
    /// Holds every button Add has made. Render destroys them all before building new ones, so
    /// opening the window again or changing a setting never leaves duplicate buttons behind.
    /// </summary>
    private static readonly List<GameObject> buttons = new();
    /// <summary>
    /// This is Take All's own position, saved the first time PlaceTakeAll runs, before anything has
    /// moved it. It stays set for the rest of the session, so Take All can go back there whenever
    /// Place Stacks shows again.
    /// </summary>
    private static Vector2? takeAllHome;

    /// <summary>
    /// The buttons are rebuilt each time the window shows, because whether a container is open
    /// decides which of them appear.
    /// </summary>
    [HarmonyPatch(nameof(InventoryGui.Show))]
    [HarmonyPostfix]
    private static void Show_Postfix(InventoryGui __instance) => Render(__instance);

    /// <summary>
    /// Hints are refreshed every frame, because a gamepad can become active, or the DPad modifier
    /// can be pressed, at any moment.
    /// </summary>
    [HarmonyPatch(nameof(InventoryGui.Update))]
    [HarmonyPostfix]
    private static void Update_Postfix() => ControllerButtonHintHelper.UpdateHints();

    internal static void OnButtonRelevantSettingChanged(BaseUnityPlugin plugin, bool includeTrashCan = false)
    {
        var gui = InventoryGui.instance;
        if (!gui) return;
        // The trash can is destroyed and its reference cleared, so UpdateTrashCanUI builds it
        // afresh from the new settings.
        if (includeTrashCan)
        {
            if (TrashModule.trashRoot) Object.Destroy(TrashModule.trashRoot.gameObject);
            TrashModule.trashRoot = null;
            TrashModule.TrashItemsPatches.UpdateTrashCanUI(gui);
        }
        // While the window is hidden there is nothing to redraw; the next Show renders with the
        // new values.
        if (InventoryGui.IsVisible()) Render(gui);
    }

    private static void Render(InventoryGui gui)
    {
        foreach (var button in buttons) Object.Destroy(button);
        buttons.Clear();
        // Unity's null check turns a destroyed container into null here.
        var open = gui.m_currentContainer ? gui.m_currentContainer : null;

        // Quick stack and restock from the player side have no container of their own and reach
        // only nearby ones, so they are offered only while area stacking is allowed.
        if (ShowsInventoryButton(QuickStackConfig.DisplayQuickStackButtons.Value, open) && BulkActions.NearbyAllowed())
            Add(gui.m_player, "QuickStackButton", () => BulkActions.QuickStack(null, true));
        if (ShowsInventoryButton(RestockConfig.DisplayRestockButtons.Value, open) && BulkActions.NearbyAllowed())
            Add(gui.m_player, "RestockButton", () => BulkActions.Restock(null, true));
        if (ShowsInventoryButton(SortConfig.DisplaySortButtons.Value, open))
            Add(gui.m_player, "SortButton", () => BulkActions.Sort(null));
        // The container buttons act on the open container alone, with nearby ones left out.
        if (open)
        {
            if (ShowsContainerButton(QuickStackConfig.DisplayQuickStackButtons.Value))
                Add(gui.m_container, "QuickStackButton", () => BulkActions.QuickStack(open, false));
            if (ShowsContainerButton(RestockConfig.DisplayRestockButtons.Value))
                Add(gui.m_container, "RestockButton", () => BulkActions.Restock(open, false));
            if (ShowsContainerButton(SortConfig.DisplaySortButtons.Value))
                Add(gui.m_container, "SortButton", () => BulkActions.Sort(open));
            if (StoreTakeAllConfig.DisplayStoreAllButton.Value)
                Add(gui.m_container, "StoreAllButton", BulkActions.StoreAll);
        }

        // HasRandyPlugin reports quick slots whenever that add-on is loaded, so Place Stacks is
        // also hidden in that case.
        bool hidePlaceStacks = QuickStackConfig.HideBaseGamePlaceStacksButton.Value
            || CompatibilitySupport.HasRandyPlugin() == CompatibilitySupport.RandyStatus.EnabledWithQuickSlots;
        gui.m_stackAllButton.gameObject.SetActive(!hidePlaceStacks);
        PlaceTakeAll(gui, hidePlaceStacks);
        Lay(gui);
    }

    // The container's buttons follow Take All (and Place Stacks while it shows) in a row; the
    // player inventory's stand in a column beside the player grid, below the armor display and the
    // trash can's place (78 below it).
    private static void Lay(InventoryGui gui)
    {
        var takeAll = (RectTransform)gui.m_takeAllButton.transform;
        // A gap of 10 is added to the button's size on each axis; a 100×30 button gives a step of
        // (110, 40).
        var step = takeAll.sizeDelta + new Vector2(10, 10);
        var row = takeAll.anchoredPosition;
        // The row starts at whichever of Take All and Place Stacks lies further right.
        if (gui.m_stackAllButton.gameObject.activeSelf) row.x = Mathf.Max(row.x, ((RectTransform)gui.m_stackAllButton.transform).anchoredPosition.x);
        // The column starts 2 × 78 = 156 below the armor display.
        var column = ((RectTransform)gui.m_player.Find("Armor")).anchoredPosition - new Vector2(0, 2 * 78);
        foreach (var button in buttons)
        {
            var rect = (RectTransform)button.transform;
            // The row is advanced before it is assigned, so the first container button sits one
            // step right of the row start. A player button takes the current column spot and then
            // moves the column down by one step.
            if (rect.parent == gui.m_container) rect.anchoredPosition = row += new Vector2(step.x, 0);
            else (rect.anchoredPosition, column) = (column, column - new Vector2(0, step.y));
        }
    }

    // The Take All button takes the hidden Place Stacks button's place unless told to stay.
    private static void PlaceTakeAll(InventoryGui gui, bool hidePlaceStacks)
    {
        // With that add-on loaded, Take All is left wholly alone: its position and its hint
        // children alike.
        if (CompatibilitySupport.ShouldBlockChangesToTakeAllButtonDueToPlugin()) return;
        var takeAll = (RectTransform)gui.m_takeAllButton.transform;
        takeAllHome ??= takeAll.anchoredPosition;
        takeAll.anchoredPosition = hidePlaceStacks && !StoreTakeAllConfig.NeverMoveTakeAllButton.Value
            ? ((RectTransform)gui.m_stackAllButton.transform).anchoredPosition : takeAllHome.Value;
        // Each child other than the label is Take All's hint graphic. It gets one TakeAllHintFixer
        // and shows unless the setting removes it.
        foreach (Transform child in takeAll)
        {
            if (!child.GetComponent<TextMeshProUGUI>() && !child.GetComponent<TakeAllHintFixer>()) child.gameObject.AddComponent<TakeAllHintFixer>();
            if (!child.GetComponent<TextMeshProUGUI>()) child.gameObject.SetActive(!ControllerConfig.RemoveControllerButtonHintFromTakeAllButton.Value);
        }
    }

    /// <summary>
    /// With BothButDependingOnContext, the inventory button shows only while no container is open.
    /// The container button is checked only when one is open, so it then always shows.
    /// </summary>
    private static bool ShowsInventoryButton(ShowTwoButtons shown, Container? open) =>
        shown is ShowTwoButtons.Both or ShowTwoButtons.OnlyInventoryButton || (shown == ShowTwoButtons.BothButDependingOnContext && !open);

    private static bool ShowsContainerButton(ShowTwoButtons shown) =>
        shown is ShowTwoButtons.Both or ShowTwoButtons.OnlyContainerButton or ShowTwoButtons.BothButDependingOnContext;

    private static void Add(Transform parent, string textKey, UnityAction action)
    {
        // A clone of Take All gives the new button the same look. Its runtime click listeners are
        // then replaced with this action.
        var button = Object.Instantiate(InventoryGui.instance.m_takeAllButton, parent);
        button.name = "ZIM" + textKey;
        button.GetComponentInChildren<TextMeshProUGUI>().text = ZIMText.Get(textKey);
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(action);
        // Take All's own hint children are removed and replaced with this binding's hint. For
        // example, "QuickStackButton" becomes the binding "QuickStack".
        foreach (Transform child in button.transform)
            if (!child.GetComponent<TextMeshProUGUI>()) Object.Destroy(child.gameObject);
        ControllerButtonHintHelper.AddHint(button.transform, textKey.Replace("Button", ""));
        buttons.Add(button.gameObject);
    }
}
