/*
 * Fixed gamepad bindings while 'Use Hardcoded Controller Support' is on and a gamepad is active:
 * the DPad trashes, flags, sorts and quick stacks (unless it moves between slots, per setting),
 * the stick buttons restock and store all, the right bumper takes all. The custom hotkeys are off
 * meanwhile. The hints sit on the trash can.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static ZIM.ZIMConfig;

namespace ZIM;

internal static class ControllerSupport
{
    internal static bool IsOn() => ZInput.IsGamepadActive() && ControllerConfig.UseHardcodedControllerSupport.Value;

    // With InventorySlotMovement the DPad moves between slots and carries no bindings.
    internal static bool DPadForKeybinds() => ControllerConfig.ControllerDPadUsageInInventoryGrid.Value switch
    {
        DPadUsage.Keybinds => true,
        DPadUsage.KeybindsWhileHoldingModifierKey => ClickModifiers.IsHeld(ControllerConfig.ControllerDPadUsageModifierKeybind.Value),
        _ => false,
    };

    internal static void Update()
    {
        if (!InventoryGui.IsVisible()) return;
        var open = InventoryGui.instance.m_currentContainer;
        if (DPadForKeybinds())
        {
            if (ZInput.GetButtonDown("JoyDPadDown")) TrashModule.OnControllerTrash();
            if (ZInput.GetButtonDown("JoyDPadLeft")) TrashModule.OnControllerToggleFlag();
            if (ZInput.GetButtonDown("JoyDPadUp")) BulkActions.SortKey();
            if (ZInput.GetButtonDown("JoyDPadRight")) BulkActions.QuickStack(open, QuickStackConfig.QuickStackHotkeyBehaviorWhenContainerOpen.Value == QuickStackBehavior.QuickStackToBoth);
        }
        if (ZInput.GetButtonDown("JoyLStick")) BulkActions.Restock(open, RestockConfig.RestockHotkeyBehaviorWhenContainerOpen.Value == RestockBehavior.RestockFromBoth);
        if (ZInput.GetButtonDown("JoyRStick")) BulkActions.StoreAll();
        if (ZInput.GetButtonDown("JoyRBumper")) BulkActions.TakeAll();
    }
}

internal static class ControllerButtonHintHelper
{
    private static readonly List<GameObject> hints = new();

    // The hint shows only while the fixed bindings are in use.
    internal static void AddControllerTooltipToTrashCan(Button button, Transform parent)
    {
        var hint = new GameObject("ZIMControllerHint", typeof(RectTransform));
        hint.transform.SetParent(parent, false);
        hint.AddComponent<TextMeshProUGUI>().text = "DPad Down: Trash / DPad Left: Flag";
        hint.SetActive(ControllerSupport.IsOn());
        hints.Add(hint);
    }

    internal static void UpdateHints()
    {
        hints.RemoveAll(h => !h);
        foreach (var hint in hints) hint.SetActive(ControllerSupport.IsOn() && ControllerSupport.DPadForKeybinds());
    }
}
