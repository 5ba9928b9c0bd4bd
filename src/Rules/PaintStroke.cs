/*
 * Tracks one drag across the slots of a single inventory. The starting slot gets a plan computed
 * when the stroke begins, and a per-slot action is fixed at the same time. Each later call to
 * Enter runs that action once for every new slot in the starting inventory, against the state and
 * held stack passed in at that moment. Slots in the other inventory, and repeated slots, yield
 * empty plans.
 */
using System;
using System.Collections.Generic;

namespace ZIM.Rules
{
    /// <summary>
    /// A drag across inventory slots: the slot the stroke starts on gets its own plan, and every
    /// further slot of the same inventory, entered for the first time, gets the stroke's
    /// per-slot action.
    /// </summary>
    internal sealed class PaintStroke
    {
        /// <summary>
        /// The plan for the slot the stroke started on.
        /// </summary>
        public MovePlan First { get; }

        /// <summary>The slots entered so far.</summary>
        private readonly HashSet<SlotRef> visited = new HashSet<SlotRef>();

        private readonly InventoryId inventory;
        private readonly Func<Inventories, HeldStack, SlotRef, MovePlan> action;

        private PaintStroke(SlotRef first, MovePlan firstPlan, Func<Inventories, HeldStack, SlotRef, MovePlan> action)
        {
            inventory = first.Inventory;
            // The starting slot is marked visited, so dragging back onto it never runs the action.
            visited.Add(first);
            First = firstPlan;
            this.action = action;
        }

        /// <summary>
        /// A transfer stroke: the first slot transfers, and every further slot transfers only
        /// while nothing is held.
        /// </summary>
        public static PaintStroke BeginTransfer(Inventories inventories, HeldStack held, SlotRef first, Quantity quantity, ReservationMode mode = ReservationMode.Strict)
            => new PaintStroke(first, InventoryOperations.Transfer(inventories, held, first, quantity, mode),
                (state, h, slot) => h == null ? InventoryOperations.Transfer(state, null, slot, quantity, mode) : MovePlan.Nothing(h));

        /// <summary>
        /// A middle-click stroke: every further slot repeats the pin or reservation the first
        /// click wrote; when the first click wrote neither, further slots do nothing.
        /// </summary>
        public static PaintStroke BeginPinReserve(Inventories inventories, HeldStack held, SlotRef first)
        {
            var firstPlan = InventoryOperations.MiddleClick(inventories, held, first);

            var action = new Func<Inventories, HeldStack, SlotRef, MovePlan>((state, h, slot) => MovePlan.Nothing(h));

            // Each matching move replaces the action, so the last pin or reservation move in the
            // first plan decides what the stroke repeats. A plan with neither keeps the do-nothing
            // action.
            foreach (var move in firstPlan.Moves)
            {
                if (move is SetPin pin)
                {
                    action = (state, h, slot) => SetPinOnStack(state, h, slot, pin.Pinned);
                }
                else if (move is SetReservation reservation)
                {
                    // Only empty slots accept a reservation.
                    action = (state, h, slot) => SetReservationOnEmptySlot(state, h, slot, reservation.Kind);
                }
            }

            return new PaintStroke(first, firstPlan, action);
        }

        /// <summary>
        /// Feeds the stroke one more slot. A slot in another inventory, or one already visited,
        /// does nothing.
        /// </summary>
        public MovePlan Enter(Inventories inventories, HeldStack held, SlotRef slot)
        {
            // Add returns false for a slot already in the set. A slot counts as visited even when
            // its action did nothing, so re-entering it later never retries it.
            if (slot.Inventory != inventory || !visited.Add(slot))
            {
                return MovePlan.Nothing(held);
            }

            return action(inventories, held, slot);
        }

        private static MovePlan SetPinOnStack(Inventories inventories, HeldStack held, SlotRef slot, bool pinned)
        {
            var stack = inventories.At(slot);
            // Empty and blocked slots are skipped. A slot already in the target pin state is also
            // skipped, so the plan writes only real changes; worn state is not consulted.
            if (stack == null || inventories[slot.Inventory].IsBlocked(slot.Slot) || stack.Pinned == pinned)
            {
                return MovePlan.Nothing(held);
            }

            return MovePlan.Hold(held, new SetPin(slot, pinned));
        }

        private static MovePlan SetReservationOnEmptySlot(Inventories inventories, HeldStack held, SlotRef slot, string kind)
        {
            var grid = inventories[slot.Inventory];
            // TryGetValue leaves existing null for an unreserved slot. Clearing, with a null kind,
            // therefore does nothing there, and a slot already reserved for the same kind is
            // skipped as well.
            grid.Reservations.TryGetValue(slot.Slot, out var existing);
            if (grid.At(slot.Slot) != null || grid.IsBlocked(slot.Slot) || existing == kind)
            {
                return MovePlan.Nothing(held);
            }

            return MovePlan.Hold(held, new SetReservation(slot, kind));
        }
    }
}
