/*
 * Routes left clicks on the player's and the open container's inventory grids through the rules
 * model, and keeps two gestures going frame by frame after the click. Each click, and each slot a
 * gesture reaches, is captured by TryCapture into a ClickContext built from a new
 * ValheimInventoryAdapter snapshot. The rules turn that snapshot into a MovePlan, and the adapter
 * writes the plan to the live inventories. The static fields hold one paint stroke and one repeat,
 * and each new click ends both before starting its own. ClickModifiers reads the configured
 * shortcuts that choose transfer and quantity, while the adapter handles equipment, quest items,
 * pins and reservations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BepInEx.Configuration;
using HarmonyLib;
using ZIM.Rules;

namespace ZIM;

// Routes manipulating clicks on the inventory grids through ZIM's rules, along
// with the gestures that continue them: paint strokes and hold-to-repeat.
[HarmonyPatch]
internal static class ClickHandlingPatches
{
    // The gesture in flight. Every slot a gesture reaches is judged against a
    // fresh capture of the live inventories.
    private static PaintStroke? stroke;
    /// <summary>
    /// True for a stroke begun by a transfer click, false for a pin stroke; ContinuePaint uses it
    /// to pick which input must stay held.
    /// </summary>
    private static bool strokeIsTransfer;
    /// <summary>
    /// The grid the stroke began on; only slots of this grid are painted, even when the pointer
    /// moves to the other grid.
    /// </summary>
    private static InventoryGrid? strokeGrid;
    /// <summary>
    /// The last slot the stroke has handled; ContinuePaint walks from here to the hovered slot and
    /// does nothing while the two are equal.
    /// </summary>
    private static Vector2i strokeLastPos;
    /// <summary>
    /// The repeat is tied to one grid and slot, and moving off that slot ends it.
    /// </summary>
    private static HoldToRepeat? repeat;
    private static InventoryGrid? repeatGrid;
    private static Vector2i repeatPos;

    /// <summary>
    /// Uses unscaled time, so changing Time.timeScale does not change the repeat timing.
    /// </summary>
    private static double NowMs => Time.unscaledTime * 1000d;

    // Trash flag mode takes a mouse click first. Otherwise ZIM decides whether
    // the original handler runs; gamepad clicks are always left to vanilla.
    [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.OnLeftDown))]
    [HarmonyPrefix]
    private static bool OnLeftDown(InventoryGrid __instance, UIInputHandler clickHandler)
    {
        // In flag mode a mouse click only flags the slot, and any stroke or repeat ends first so
        // it cannot carry on into flag mode.
        if (TrashModule.FlagModeOn && !ZInput.IsGamepadActive())
        {
            EndGestures();
            TrashModule.FlagModeClick(__instance,
                __instance.GetButtonPos(clickHandler.gameObject));
            return false;
        }
        // Returning false from a Harmony prefix skips the original method, so the original runs
        // only when ZIM does not take the click.
        return !TryHandleClick(__instance,
            __instance.GetButtonPos(clickHandler.gameObject));
    }

    // Middle-drag pinning by hovering: pressing the configured shortcut over a
    // slot starts it, and entering further slots pins them for as long as the
    // shortcut stays held. Hiding the window or flag mode ends every gesture.
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
    [HarmonyPostfix]
    private static void Update_Postfix(InventoryGui __instance)
    {
        if (__instance != InventoryGui.instance) return;   // only the live instance

        // Checked before any gesture starts, so no stroke begins while the window is hidden or
        // flag mode is on.
        if (!InventoryGui.IsVisible() || TrashModule.FlagModeOn)
        {
            EndGestures();
            return;
        }

        // The stroke starts before it continues; since the first slot is already applied and
        // recorded as the last position, ContinuePaint does nothing more on this frame.
        if (IsPinReservePressed()) BeginMiddlePaint(__instance);

        ContinuePaint();
        ContinueRepeat();
    }

    // The first usable grid with a hovered slot takes the press, the player's
    // grid being asked before the container's, so only one grid is painted.
    private static void BeginMiddlePaint(InventoryGui gui)
    {
        // The array order gives the player's grid first claim on the press.
        foreach (var grid in new[] { gui.m_playerGrid, gui.m_containerGrid })
        {
            if (!IsUsable(grid)) continue;
            var element = grid.GetHoveredElement();
            if (element == null) continue;
            TryHandleMiddleClick(grid, element.Position);
            return;
        }
    }

    /// <summary>
    /// Unity's bool conversion of an object is false for null and for destroyed objects, so a
    /// torn-down grid counts as unusable.
    /// </summary>
    private static bool IsUsable(InventoryGrid grid) =>
        grid && grid.gameObject.activeInHierarchy;

    // The main key pressed this frame while the whole shortcut is held. A stroke
    // begins on the press and continues while the shortcut stays held.
    private static bool IsPinReservePressed()
    {
        // GetKeyDown is true only on the frame the key goes down, so holding the shortcut starts
        // one stroke and does not restart it every frame.
        var shortcut = ZIMConfig.ClickConfig.PinReserveKeybind.Value;
        return Input.GetKeyDown(shortcut.MainKey) && ClickModifiers.IsHeld(shortcut);
    }

    /// <summary>
    /// Unlike the press check, this stays true on every frame the shortcut is held.
    /// </summary>
    private static bool IsPinReserveHeld() =>
        ClickModifiers.IsHeld(ZIMConfig.ClickConfig.PinReserveKeybind.Value);

    // —— The two continuing gestures ——

    private static void EndGestures()
    {
        EndPaint();
        EndRepeat();
    }

    private static void EndPaint()
    {
        stroke = null;
        strokeGrid = null;
    }

    private static void EndRepeat()
    {
        repeat = null;
        repeatGrid = null;
    }

    /// <summary>
    /// pos must be the slot the stroke's first operation was applied to; otherwise ContinuePaint
    /// would enter that slot a second time.
    /// </summary>
    private static void BeginPaint(
        InventoryGrid grid, Vector2i pos, PaintStroke newStroke, bool isTransfer)
    {
        stroke = newStroke;
        strokeIsTransfer = isTransfer;
        strokeGrid = grid;
        strokeLastPos = pos;
    }

    private static void ContinuePaint()
    {
        if (stroke == null) return;

        // The input held must be the one that began the stroke. Anything else and
        // the stroke ends, so releasing a button rests where it was left.
        bool held = strokeIsTransfer
            ? Input.GetMouseButton(0) && ClickModifiers.IsTransferHeld()
            : IsPinReserveHeld();
        // The grid check also ends the stroke when its grid is destroyed or deactivated
        // mid-gesture.
        if (!held || !IsUsable(strokeGrid))
        {
            EndPaint();
            return;
        }

        var element = strokeGrid!.GetHoveredElement();
        // Hovering off every slot does not end the stroke; it only waits until the pointer enters
        // a slot again.
        if (element == null || SamePos(element.Position, strokeLastPos)) return;

        // A fast sweep can skip slots between frames. Taking every slot on the
        // line in order applies the stroke exactly as the pointer crossed them.
        foreach (var pos in SlotsAfter(strokeLastPos, element.Position))
        {
            // Each slot is captured afresh, so it sees the moves made at earlier slots. Slots that
            // fail capture, such as blocked ones, are skipped without ending the stroke.
            if (TryCapture(strokeGrid!, pos, out var click) != Capture.Captured) continue;
            var entered = stroke.Enter(click.Adapter.Model, click.Held, click.Target);
            // Plans without moves are not applied, which leaves the drag display as it is.
            if (entered.HasMoves) click.Adapter.Apply(entered);
        }
        // The last position moves to the hovered slot even when every slot on the line was
        // skipped.
        strokeLastPos = element.Position;
    }

    // Hold-to-repeat on the slot that was single-clicked. It ends when the button
    // or the single modifier is released, the transfer modifier is held or the
    // pointer leaves the slot. Each due step reads the inventories live.
    private static void ContinueRepeat()
    {
        if (repeat == null) return;

        // HeldQuantity puts the single modifier ahead of the half one, so holding both still
        // counts as a single click. Holding transfer ends the repeat.
        bool held = Input.GetMouseButton(0) &&
            ClickModifiers.HeldQuantity() == Quantity.One &&
            !ClickModifiers.IsTransferHeld();
        var element = IsUsable(repeatGrid) ? repeatGrid!.GetHoveredElement() : null;
        if (!held || element == null || !SamePos(element.Position, repeatPos))
        {
            EndRepeat();
            return;
        }

        // A frame longer than the interval has several due steps; each is applied, so the pace
        // does not stop at one step a frame.
        for (int due = repeat.TakeDue(NowMs); due > 0; due--)
        {
            // When capture fails or Step has nothing to do, the repeat ends rather than waiting.
            MovePlan? plan = TryCapture(repeatGrid!, repeatPos, out var click) == Capture.Captured
                ? repeat.Step(click.Adapter.Model, click.Held) : null;
            if (plan == null) { EndRepeat(); return; }

            click.Adapter.Apply(plan);
        }
    }

    private static bool SamePos(Vector2i a, Vector2i b) => a.x == b.x && a.y == b.y;

    // Returns whether the click belongs to ZIM. When it does the caller skips
    // the original handler entirely.
    private static bool TryHandleClick(InventoryGrid grid, Vector2i pos)
    {
        // Captured falls through the switch and is handled below.
        switch (TryCapture(grid, pos, out var click))
        {
            case Capture.LeaveToVanilla: return false;
            case Capture.Swallow: return true;
        }

        // Record the press and focus the grid the way the original handler would.
        grid.m_pressedItem = grid.GetInventory().GetItemAt(pos.x, pos.y);
        InventoryGui.instance.SetActiveGroup(grid.m_uiGroup, false);

        EndGestures();   // a stroke or repeat must not survive a new click

        // When neither the single nor the half shortcut is held, the click moves the full stack.
        var quantity = ClickModifiers.HeldQuantity();

        // Transfer (the configured modifier) begins a stroke that carries on over
        // the slots the pointer enters while the button stays down.
        if (ClickModifiers.IsTransferHeld())
        {
            // Transfer wins over the quantity modifiers, and the chosen quantity is passed into
            // the stroke.
            var begun = PaintStroke.BeginTransfer(
                click.Adapter.Model, click.Held, click.Target, quantity,
                ProtectionSettings.Mode);
            // The first slot acts at once on the press; BeginPaint records it as the last position
            // so it is not entered again.
            click.Adapter.Apply(begun.First);
            BeginPaint(grid, pos, begun, isTransfer: true);
            return true;
        }

        // Only a single click continues. A half or full click is one placement,
        // however long the button stays down.
        if (quantity == Quantity.One)
        {
            // The repeat starts from the held stack and target as they were before this click's
            // plan was applied; each later step gets a new model.
            repeat = HoldToRepeat.Begin(click.Held, click.Target, NowMs);
            repeatGrid = grid;
            repeatPos = pos;
        }

        click.Adapter.Apply(InventoryOperations.Click(
            click.Adapter.Model, click.Held, click.Target, quantity));
        return true;
    }

    // A middle-click applies the pin stroke's first operation to the target slot
    // and begins a stroke that continues while the shortcut stays held.
    private static void TryHandleMiddleClick(InventoryGrid grid, Vector2i pos)
    {
        // A middle press that fails capture does nothing, because no vanilla handler sits behind
        // this path.
        if (TryCapture(grid, pos, out var click) != Capture.Captured) return;

        EndGestures();

        var begun = PaintStroke.BeginPinReserve(
            click.Adapter.Model, click.Held, click.Target);
        click.Adapter.Apply(begun.First);
        BeginPaint(grid, pos, begun, isTransfer: false);
    }

    // The guards every manipulating click passes before ZIM touches it. Touch and
    // gamepad input, grids other than the player's and the open container's,
    // drags from other inventories and blocked or out-of-range slots stay with
    // vanilla. A click while teleporting, or on a drag that has ended, is
    // swallowed.
    private static Capture TryCapture(
        InventoryGrid grid, Vector2i pos, out ClickContext click)
    {
        // The out value is set on every return, but callers read it only when the result is
        // Captured.
        click = default;
        var gui = InventoryGui.instance;
        var player = Player.m_localPlayer;
        if (gui == null || player == null || ZInput.IsTouchActive() || ZInput.IsGamepadActive())
            return Capture.LeaveToVanilla;

        if (grid != gui.m_playerGrid && grid != gui.m_containerGrid)
            return Capture.LeaveToVanilla;
        // While teleporting the click is taken from vanilla but nothing moves.
        if (player.IsTeleporting()) return Capture.Swallow;

        // A new snapshot on every call, so each judgement reflects the inventories as they are
        // now.
        var adapter = ValheimInventoryAdapter.Capture(player, gui);
        var id = adapter.IdOf(grid.GetInventory());
        // An inventory that is neither the player's nor the current container's goes to vanilla.
        if (id == null) return Capture.LeaveToVanilla;

        // ReadHeld clears a drag that has ended, and that click is then swallowed.
        switch (adapter.ReadHeld(out var held))
        {
            case ValheimInventoryAdapter.HeldState.Foreign: return Capture.LeaveToVanilla;
            case ValheimInventoryAdapter.HeldState.Ended: return Capture.Swallow;
        }

        var target = new SlotRef(id.Value, ValheimInventoryAdapter.ToSlot(pos));
        var source = adapter.Model[id.Value];
        // Slots outside the grid, or blocked ones such as the player's equip and quick slots, go
        // to vanilla.
        if (!source.Contains(target.Slot) || source.IsBlocked(target.Slot))
            return Capture.LeaveToVanilla;

        click = new ClickContext { Adapter = adapter, Held = held, Target = target };
        return Capture.Captured;
    }

    // Every slot strictly after `from`, up to and including `to`, in a straight
    // line, each coordinate rounded to the nearest slot.
    private static IEnumerable<Vector2i> SlotsAfter(Vector2i from, Vector2i to)
    {
        // The step count is the larger of the two axis distances, so diagonals are covered without
        // gaps. Equal positions give zero steps and yield nothing.
        int steps = Mathf.Max(Mathf.Abs(to.x - from.x), Mathf.Abs(to.y - from.y));
        for (int i = 1; i <= steps; i++)
        {
            float t = (float)i / steps;
            yield return new Vector2i(
                Mathf.RoundToInt(Mathf.Lerp(from.x, to.x, t)),
                Mathf.RoundToInt(Mathf.Lerp(from.y, to.y, t)));
        }
    }

    /// <summary>
    /// Captured means ZIM handles the click, LeaveToVanilla lets the original handler run, and
    /// Swallow runs neither.
    /// </summary>
    private enum Capture { Captured, LeaveToVanilla, Swallow }

    private struct ClickContext
    {
        public ValheimInventoryAdapter Adapter;
        /// <summary>
        /// Null when nothing is being dragged.
        /// </summary>
        public HeldStack? Held;
        public SlotRef Target;
    }
}

/// <summary>
/// Reads the live modifier state from the configured keyboard shortcuts.
/// </summary>
internal static class ClickModifiers
{
    /// <summary>
    /// Uses the same side-agnostic check as every other shortcut.
    /// </summary>
    internal static bool IsTransferHeld() =>
        IsHeld(ZIMConfig.ClickConfig.TransferModifierKeybind.Value);

    internal static Quantity HeldQuantity()
    {
        // The single shortcut is tested first, so it takes precedence when both are held.
        if (IsHeld(ZIMConfig.ClickConfig.OneModifierKeybind.Value)) return Quantity.One;
        if (IsHeld(ZIMConfig.ClickConfig.HalfModifierKeybind.Value)) return Quantity.Half;
        return Quantity.Full;
    }

    // The shortcut as a readable label, modifiers first, e.g. Ctrl+Shift+Middle-click.
    internal static string Label(KeyboardShortcut shortcut)
    {
        // For modifiers LeftControl and LeftShift with main key Mouse2, this gives
        // "Ctrl+Shift+Middle-click", with the modifiers in their stored order.
        string main = Label(shortcut.MainKey);
        return string.Join("+", shortcut.Modifiers.Select(Label).Concat(new[] { main }).ToArray());
    }

    // Either side of a modifier pair reads the same.
    private static string Label(KeyCode key) => key switch
    {
        KeyCode.LeftShift or KeyCode.RightShift => "Shift",
        KeyCode.LeftControl or KeyCode.RightControl => "Ctrl",
        KeyCode.LeftAlt or KeyCode.RightAlt => "Alt",
        KeyCode.Mouse2 => "Middle-click",
        _ => key.ToString(),
    };

    /// <summary>
    /// False for a shortcut with no main key, so the shortcuts that drive
    /// transfer and half clicks are never fired by a bare click.
    /// </summary>
    internal static bool IsHeld(KeyboardShortcut shortcut)
    {
        var key = shortcut.MainKey;
        if (key == KeyCode.None) return false;
        // Shortcut bindings capture one side of a pair; accept either.
        if (!(Input.GetKey(key) || Input.GetKey(OtherSide(key)))) return false;
        // Modifiers must be held on the side they were bound to, and keys outside the shortcut are
        // not checked, so holding extra keys does not prevent a match.
        return shortcut.Modifiers.All(Input.GetKey);
    }

    private static KeyCode OtherSide(KeyCode key) => key switch
    {
        KeyCode.RightShift => KeyCode.LeftShift,
        KeyCode.LeftShift => KeyCode.RightShift,
        KeyCode.RightControl => KeyCode.LeftControl,
        KeyCode.LeftControl => KeyCode.RightControl,
        KeyCode.RightAlt => KeyCode.LeftAlt,
        KeyCode.LeftAlt => KeyCode.RightAlt,
        _ => key
    };
}

/// <summary>
/// Reads the player's inventory and a container into the rules model and
/// applies move plans to the live inventories.
/// </summary>
internal sealed class ValheimInventoryAdapter
{
    /// <summary>
    /// Readable also covers no drag at all, in which case the held stack is null.
    /// </summary>
    internal enum HeldState { Readable, Foreign, Ended }

    private readonly Player player;
    private readonly InventoryGui gui;
    private readonly Inventory playerInventory;
    private readonly Container? container;
    private readonly Inventory? containerInventory;

    public Inventories Model { get; }

    /// <summary>
    /// player is null only for a lone container. gui is null for the bulk and lone-container forms,
    /// which never use the drag or effect members.
    /// </summary>
    private ValheimInventoryAdapter(
        Player player, InventoryGui? gui, Inventory? playerInventory,
        Container? container, bool blockQuickSlots)
    {
        this.player = player;
        this.gui = gui!;
        this.playerInventory = playerInventory!;
        // Unity's == treats a destroyed Container as null, so this stores a real null and the ?.
        // below then skips it.
        this.container = container != null ? container : null;
        containerInventory = this.container?.GetInventory();
        // Without a player inventory, the model's player side is a 1 by 1 Grid.
        Grid playerGrid = playerInventory is null
            ? new Grid(1, 1) : ToPlayerGrid(playerInventory, player, blockQuickSlots);
        // The model has no container side when no container inventory was found.
        Model = new Inventories(playerGrid,
            containerInventory is null ? null : ToContainerGrid(this.container!));
    }

    /// <summary>
    /// gui.m_currentContainer decides which container, if any, joins the model.
    /// </summary>
    public static ValheimInventoryAdapter Capture(Player player, InventoryGui gui) => new(
        player, gui, player.GetInventory(), gui.m_currentContainer, blockQuickSlots: true);

    // The bulk-sort action works on both inventories without the inventory
    // window; every manipulating click still goes through Capture.
    public static ValheimInventoryAdapter ForBulk(
        Player player, Container container, bool blockQuickSlots = true) =>
        new(player, null, player.GetInventory(), container, blockQuickSlots);

    // A container on its own, with no player inventory.
    public static ValheimInventoryAdapter ForLoneContainer(Container container) =>
        new(null, null, null, container, true);

    /// <summary>
    /// Matches only the two inventories captured at construction.
    /// </summary>
    public InventoryId? IdOf(Inventory? inventory)
    {
        if (inventory is null) return null;
        if (inventory == playerInventory) return InventoryId.Player;
        if (inventory == containerInventory) return InventoryId.Container;
        return null;
    }

    // A drag from any other inventory, or one whose item the model does not see
    // at its position, is the game's business. A drag whose item has left its
    // inventory has ended and is cleared.
    public HeldState ReadHeld(out HeldStack? held)
    {
        held = null;
        // No drag in progress means nothing is held, and ZIM may still handle the click.
        if (!gui.m_dragGo || gui.m_dragItem is null) return HeldState.Readable;

        var inventory = gui.m_dragInventory;
        if (inventory is null || !inventory.ContainsItem(gui.m_dragItem))
        {
            // Clears the game's drag so the stale item no longer follows the pointer.
            gui.SetupDragItem(null, null, 1);
            return HeldState.Ended;
        }

        var id = IdOf(inventory);
        var slot = ToSlot(gui.m_dragItem.m_gridPos);
        // The model must show an item at the dragged item's grid position; otherwise the game
        // keeps the drag.
        if (id == null || Model[id.Value].At(slot) is null) return HeldState.Foreign;
        held = new HeldStack(new SlotRef(id.Value, slot), HeldAmount(gui));
        return HeldState.Readable;
    }

    // The dragged amount when it is a valid part of the stack, else the whole stack.
    internal static int HeldAmount(InventoryGui gui)
    {
        int amount = gui.m_dragAmount;
        // With a stack of 20, a drag amount of 5 stays 5, while 0 or 25 become 20.
        return amount >= 1 && amount <= gui.m_dragItem.m_stack ? amount : gui.m_dragItem.m_stack;
    }

    // A plan that carries a quest item across inventories is refused whole.
    // Otherwise it is executed, and the drag shows what the plan leaves held.
    public void Apply(MovePlan plan)
    {
        // A refused plan changes nothing: there are no moves and no update to the drag display.
        if (MovesQuestItemAcrossInventories(plan)) return;

        Execute(plan);

        // The move effect and crafting refresh only when something moved.
        if (plan.HasMoves)
        {
            gui.m_moveItemEffects.Create(
                gui.transform.position, Quaternion.identity, null, 1.0f);
            gui.UpdateCraftingPanel();
        }
        // Runs even when the plan has no moves, so the drag always matches the plan's held stack.
        ShowHeld(plan.Held);
    }

    public void ApplyBulk(MovePlan plan)
    {
        // Has no quest-item check, effect, crafting refresh or drag display.
        Execute(plan);
    }

    // Validate a complete bulk run against the evolving model without applying it.
    // A rejected step leaves the live menu and both inventories untouched.
    public Inventories After(MovePlan plan) => plan.ApplyTo(Model);

    // Runs every move in order. Reservations are collected over the whole plan
    // and saved once at the end.
    private void Execute(MovePlan plan)
    {
        // Player reservations are loaded only when a move touches one. Container changes are
        // always gathered and handed to ContainerReservations.Change, even when empty.
        Dictionary<Slot, string>? playerReservations = null;
        var containerReservations = new Dictionary<Slot, string>();

        foreach (var move in plan.Moves)
        {
            switch (move)
            {
                case MoveItems items: Execute(items); break;
                case SwapStacks swap: Execute(swap); break;
                case Rearrange rearrange: Execute(rearrange); break;
                case SetPin pin:
                    // The pin is set on the item found at the slot when this step runs, after the
                    // plan's earlier moves.
                    Pins.SetPinned(ItemAt(pin.Slot), pin.Pinned);
                    InventoryOf(pin.Slot.Inventory).Changed(false, false);
                    break;
                case SetReservation reservation:
                    if (reservation.Slot.Inventory == InventoryId.Player)
                    {
                        playerReservations ??= PlayerReservations.Load(player);
                        // A null kind clears the player's reservation at that slot; any other kind
                        // replaces it.
                        if (reservation.Kind is null)
                            playerReservations.Remove(reservation.Slot.Slot);
                        else
                            playerReservations[reservation.Slot.Slot] = reservation.Kind;
                    }
                    else
                    {
                        containerReservations[reservation.Slot.Slot] =
                            reservation.Kind!;
                    }
                    break;
            }
        }

        if (playerReservations is not null)
            PlayerReservations.Save(player, playerReservations);
        // container is null when the adapter has no container.
        ContainerReservations.Change(container, containerReservations);
    }

    private void ShowHeld(HeldStack? held)
    {
        // The held stack is looked up at its source slot after the moves; if that slot is empty,
        // the drag is cleared.
        var item = held is null ? null : ItemAt(held.Source);
        if (item is null) { gui.SetupDragItem(null, null, 1); return; }
        gui.SetupDragItem(item, InventoryOf(held.Source.Inventory), held.Amount);
    }

    // True when any move or swap takes a quest item from one inventory to the other.
    private bool MovesQuestItemAcrossInventories(MovePlan plan)
    {
        // Items are read from the inventories as they stand before any move. Rearrange and the pin
        // and reservation steps stay within one inventory and are not checked.
        foreach (var move in plan.Moves)
            switch (move)
            {
                // The two case labels share the return, so either match refuses the plan.
                case MoveItems m
                    when m.From.Inventory != m.To.Inventory && IsQuestItem(m.From):
                case SwapStacks s
                    when s.A.Inventory != s.B.Inventory &&
                         (IsQuestItem(s.A) || IsQuestItem(s.B)):
                    return true;
            }
        return false;
    }

    private bool IsQuestItem(SlotRef slot) => ItemAt(slot)?.m_shared.m_questItem ?? false;

    private void Execute(MoveItems move)
    {
        var from = InventoryOf(move.From.Inventory);
        var to = InventoryOf(move.To.Inventory);
        var source = ItemAt(move.From);
        var destination = ItemAt(move.To);

        // Equipped items at either end are unequipped for the move and
        // re-equipped after it, the source's equipment following it.
        var wasEquipped = Unequip(source, destination);
        to.MoveItemToThis(from, source, move.Count, move.To.Slot.X, move.To.Slot.Y);
        // The item now at the destination is the receiver; Reequip uses it to carry the source's
        // equipment.
        Reequip(wasEquipped, ItemAt(move.To), source);
    }

    private void Execute(SwapStacks swap)
    {
        var a = InventoryOf(swap.A.Inventory);
        var b = InventoryOf(swap.B.Inventory);
        var itemA = ItemAt(swap.A);
        var itemB = ItemAt(swap.B);

        var wasEquipped = Unequip(itemA, itemB);

        // Taking itemA out first leaves its slot empty for itemB to land in.
        a.RemoveItem(itemA);
        a.MoveItemToThis(b, itemB, itemB.m_stack, swap.A.Slot.X, swap.A.Slot.Y);
        b.MoveItemToThis(a, itemA, itemA.m_stack, swap.B.Slot.X, swap.B.Slot.Y);

        // Re-equip what was equipped, at the slot it was swapped to.
        var moved = new List<ItemDrop.ItemData>();
        if (wasEquipped.Contains(itemA)) moved.Add(ItemAt(swap.B));
        if (wasEquipped.Contains(itemB)) moved.Add(ItemAt(swap.A));
        // Equip ignores items outside the player's inventory, so gear swapped into the container
        // stays unequipped.
        foreach (var item in moved) Equip(item);
    }

    // Unequips every given item and returns those that were equipped. Without a
    // player there is nothing to unequip.
    private List<ItemDrop.ItemData> Unequip(params ItemDrop.ItemData?[] items)
    {
        // RemoveEquipAction and UnequipItem run for every non-null item, equipped or not.
        var equipped = new List<ItemDrop.ItemData>();
        if (player is null) return equipped;
        foreach (var item in items)
        {
            if (item is null) continue;
            if (player.IsItemEquiped(item)) equipped.Add(item);
            player.RemoveEquipAction(item);
            player.UnequipItem(item, triggerEquipEffects: false);
        }
        return equipped;
    }

    private void Reequip(
        List<ItemDrop.ItemData> wasEquipped, ItemDrop.ItemData? receiver,
        ItemDrop.ItemData source)
    {
        foreach (var item in wasEquipped)
        {
            // A moved source hands its equipment to the receiver; the source itself is equipped
            // again only if Equip still finds it in the player's inventory, for example a
            // remainder after a partial move.
            if (item == source) Equip(receiver);
            Equip(item);
        }
    }

    // Only the player's own inventory: a stack lifted out of a chest must not
    // be cosmetically equipped.
    private void Equip(ItemDrop.ItemData? item)
    {
        if (item == null || player == null || !playerInventory.ContainsItem(item)) return;
        player.EquipItem(item, triggerEquipEffects: false);
    }

    private void Execute(Rearrange rearrange)
    {
        var inventory = InventoryOf(rearrange.Inventory);

        // Resolve every move before writing any of them. Rewriting in place
        // would let one move's source be another's destination.
        var placements = new List<KeyValuePair<ItemDrop.ItemData, Slot>>();
        // Swapping (0,0) and (1,0): reading both items first sends each to the other's slot.
        // Reading and writing in turn would find the first item again at (1,0).
        foreach (var move in rearrange.Destinations)
            placements.Add(new(inventory.GetItemAt(move.Key.X, move.Key.Y), move.Value));

        foreach (var placement in placements)
            if (placement.Key != null)
                placement.Key.m_gridPos = new Vector2i(placement.Value.X, placement.Value.Y);

        // Mark the inventory changed so the new positions are kept.
        inventory.Changed(false, false);
    }

    /// <summary>
    /// Any id other than Player is taken to mean the container.
    /// </summary>
    private Inventory InventoryOf(InventoryId id) =>
        id == InventoryId.Player ? playerInventory : containerInventory!;

    private ItemDrop.ItemData? ItemAt(SlotRef slot) =>
        InventoryOf(slot.Inventory)?.GetItemAt(slot.Slot.X, slot.Slot.Y);

    internal static Slot ToSlot(Vector2i pos) => new(pos.x, pos.y);

    // The player's grid on its own, with the player's reservations and the
    // quick slots blocked.
    internal static Grid PlayerGrid(Player player) =>
        ToPlayerGrid(player.GetInventory(), player, blockQuickSlots: true);

    private static Grid ToPlayerGrid(
        Inventory inventory, Player? owner, bool blockQuickSlots)
    {
        int width = inventory.GetWidth();
        int height = inventory.GetHeight();

        // A reservation on an equip or quick-use position is shed here, at the
        // point of reading: those zones are blocked below, and a stale entry
        // left under a block would outlast the block going away.
        var live = new Dictionary<Slot, string>();
        foreach (var reservation in PlayerReservations.Load(owner))
            if (!CompatibilitySupport.IsEquipOrQuickSlot(height, width,
                new Vector2i(reservation.Key.X, reservation.Key.Y))) live[reservation.Key] = reservation.Value;

        var grid = ToGrid(inventory, live);
        foreach (var slot in grid.Slots)
        {
            var pos = new Vector2i(slot.X, slot.Y);
            // Without quick-slot blocking, only the equip slots are blocked.
            var blocked = blockQuickSlots
                ? CompatibilitySupport.IsEquipOrQuickSlot(height, width, pos)
                : CompatibilitySupport.IsEquipSlot(height, width, pos);
            // Grid's With methods return the updated grid, so each result is assigned back.
            if (blocked) grid = grid.WithBlocked(slot);
        }
        return grid;
    }

    private static Grid ToContainerGrid(Container container) =>
        ToGrid(container.GetInventory(), ContainerReservations.Load(container));

    private static Grid ToGrid(
        Inventory inventory, IReadOnlyDictionary<Slot, string> reservations)
    {
        int width = inventory.GetWidth();
        int height = inventory.GetHeight();
        var grid = new Grid(width, height);

        // The first item at a slot wins. Items outside the grid, or with a stack below 1, are left
        // out of the model.
        foreach (var item in inventory.m_inventory)
        {
            var slot = ToSlot(item.m_gridPos);
            if (grid.Contains(slot) && grid.At(slot) is null && item.m_stack >= 1)
                grid = grid.With(slot, ToStack(item, inventory));
        }

        // Reservations that fall outside the grid are dropped.
        foreach (var reservation in reservations)
            if (grid.Contains(reservation.Key))
                grid = grid.WithReservation(reservation.Key, reservation.Value);
        return grid;
    }

    internal static Stack ToStack(ItemDrop.ItemData item, Inventory inventory)
    {
        var shared = item.m_shared;
        // The key joins the name, world level and quality, with quality counted only when the item
        // can have several; for name X at world level 2 with max quality 1, the key is "X|2|0".
        return new Stack(
            shared.m_name,
            $"{shared.m_name}|{item.m_worldLevel}|{(shared.m_maxQuality > 1 ? item.m_quality : 0)}",
            item.m_stack,
            shared.m_maxStackSize,
            Pins.IsPinned(item),
            item.m_equipped,
            inventory.TopFirst(item));
    }
}
