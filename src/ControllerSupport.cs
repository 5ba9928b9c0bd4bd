/*
 * Fixed gamepad bindings while 'Use Hardcoded Controller Support' is on and a gamepad is active:
 * the DPad trashes, flags, sorts and quick stacks (unless it moves between slots, per setting),
 * the stick buttons restock and store all, the right bumper takes all. The custom hotkeys are off
 * meanwhile, and the DPad is kept out of slot movement while it carries bindings. Each binding's
 * hint sits on its button and the trash can.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static ZIM.ZIMConfig;

namespace ZIM;

[HarmonyPatch(typeof(InventoryGrid))]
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

    // Each DPad button the grid reads for slot movement is asked for through SlotMovementButton.
    [HarmonyPatch(nameof(InventoryGrid.UpdateGamepad))]
    [HarmonyTranspiler]
    private static IEnumerable<CodeInstruction> KeepDPadOutOfSlotMovement(IEnumerable<CodeInstruction> code) =>
        code.SelectMany(i => i.opcode == OpCodes.Ldstr && ((string)i.operand).StartsWith("JoyDPad")
            ? new[] { i, CodeInstruction.Call(typeof(ControllerSupport), nameof(SlotMovementButton)) }
            : new[] { i });

    // A name no button has stands for a DPad button that carries bindings.
    private static string SlotMovementButton(string name) => DPadForKeybinds() ? "" : name;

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
    private static readonly HashSet<string> onDPad = new() { "Trash", "Flag", "Sort", "QuickStack" };
    private static readonly List<(GameObject hint, bool dpad)> hints = new();

    internal static void AddControllerTooltipToTrashCan(Button button, Transform parent)
    {
        AddHint(parent, "Trash");
        AddHint(parent, "Flag");
    }

    // The hint of a binding (Trash, Flag, Sort, QuickStack, Restock, StoreAll), its text from the
    // translations.
    internal static void AddHint(Transform parent, string binding)
    {
        var hint = new GameObject("ZIMControllerHint", typeof(RectTransform));
        hint.transform.SetParent(parent, false);
        hint.AddComponent<TextMeshProUGUI>().text = ZIMText.Get("ControllerHint" + binding);
        hints.Add((hint, onDPad.Contains(binding)));
        UpdateHints();
    }

    // A hint shows only while the fixed bindings are in use, a DPad one only while the DPad carries
    // bindings.
    internal static void UpdateHints()
    {
        hints.RemoveAll(h => !h.hint);
        foreach (var (hint, dpad) in hints) hint.SetActive(ControllerSupport.IsOn() && (!dpad || ControllerSupport.DPadForKeybinds()));
    }
}
