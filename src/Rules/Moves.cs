/*
 * Defines the steps that a plan replays against an immutable Inventories. Each step checks its
 * preconditions against the state it receives and returns a new state, or throws
 * InvalidOperationException. Item moves split, merge or relocate stacks. Pin and reservation
 * writes change flags without moving anything. A rearrange relocates many stacks of one grid in a
 * single step. Because no step edits its input, a throw partway through a sequence leaves the
 * caller's earlier state intact.
 */
using System;
using System.Collections.Generic;

namespace ZIM.Rules
{
    /// <summary>
    /// One instruction for playing a sequence back: a move of items or a state write such as a
    /// pin or a reservation.
    /// </summary>
    internal abstract class Move
    {
        /// <summary>The result of performing this move on the given inventories. Throws <see cref="InvalidOperationException"/> if the move is not legal for those inventories.</summary>
        internal abstract Inventories ApplyTo(Inventories inventories);
    }

    /// <summary>
    /// Moves <see cref="Count"/> items from one slot to another: into an empty slot, or onto a
    /// stack of the same kind that has room for them.
    /// </summary>
    internal sealed class MoveItems : Move
    {
        public SlotRef From { get; }
        public SlotRef To { get; }
        public int Count { get; }

        public MoveItems(SlotRef from, SlotRef to, int count)
        {
            if (count < 1) throw new ArgumentOutOfRangeException(nameof(count), count, "A move moves at least one item.");
            // With one slot as both ends, the second write in ApplyTo would overwrite the first,
            // so that case is refused up front.
            if (from == to) throw new ArgumentException("A move needs two different slots.", nameof(to));

            From = from;
            To = to;
            Count = count;
        }

        internal override Inventories ApplyTo(Inventories inventories)
        {
            var source = inventories.At(From);
            var destination = inventories.At(To);

            // A container slot with no container open reads as null and is rejected here as well.
            if (source == null || source.Count < Count)
            {
                throw new InvalidOperationException($"Can't move {Count} from {From}: it holds {(source?.Count ?? 0)}.");
            }

            Stack incoming;

            if (destination == null)
            {
                // Moving a whole stack carries it as is, flags included. Moving part of it peels
                // off an unpinned, unworn piece: 5 of a pinned 8 lands as an unpinned 5.
                incoming = source.Count == Count ? source : source.SplitOff(Count);
            }
            else if (destination.StacksWith(source) && destination.Space >= Count)
            {
                // The merged stack keeps the destination's flags. Example: a destination holding
                // 15 with a limit of 20 has Space 5, so 5 fit and 6 throw.
                incoming = destination.WithCount(destination.Count + Count);
            }
            else
            {
                throw new InvalidOperationException($"Can't move {Count} {source.Kind} onto {destination} at {To}.");
            }

            // The part left behind keeps the source's flags; moving the whole count empties the
            // slot.
            var remaining = source.Count == Count ? null : source.WithCount(source.Count - Count);

            // The order of the writes does not matter, because the constructor ensures From and To
            // differ.
            return inventories.With(From, remaining).With(To, incoming);
        }

        public override string ToString() => $"move {Count} {From} -> {To}";
    }

    /// <summary>
    /// An exchange: two populated slots swap contents, wherever they are.
    /// </summary>
    internal sealed class SwapStacks : Move
    {
        public SlotRef A { get; }
        public SlotRef B { get; }

        public SwapStacks(SlotRef a, SlotRef b)
        {
            A = a;
            B = b;
        }

        internal override Inventories ApplyTo(Inventories inventories)
        {
            var stackA = inventories.At(A);
            var stackB = inventories.At(B);

            // Swapping with an empty slot is refused; such a change is made with MoveItems
            // instead.
            if (stackA == null || stackB == null)
            {
                throw new InvalidOperationException($"Can't swap {A} and {B}: both must hold a stack.");
            }

            // Flags travel with their stacks, and neither slot is checked for pins, worn gear or
            // kind.
            return inventories.With(A, stackB).With(B, stackA);
        }

        public override string ToString() => $"swap {A} <-> {B}";
    }

    /// <summary>
    /// A pin change on a non-empty slot. Not a move: stack contents and positions never change.
    /// </summary>
    internal sealed class SetPin : Move
    {
        public SlotRef Slot { get; }
        public bool Pinned { get; }

        public SetPin(SlotRef slot, bool pinned)
        {
            Slot = slot;
            Pinned = pinned;
        }

        internal override Inventories ApplyTo(Inventories inventories)
        {
            // Only the Pinned flag is written. Worn state, count and position are kept.
            var stack = inventories.At(Slot) ?? throw new InvalidOperationException($"Can't pin the empty slot {Slot}.");

            return inventories.With(Slot, stack.WithPinned(Pinned));
        }

        public override string ToString() => $"{(Pinned ? "pin" : "unpin")} {Slot}";
    }

    /// <summary>
    /// A reservation change. Not a move: contents and positions never change.
    /// </summary>
    internal sealed class SetReservation : Move
    {
        public SlotRef Slot { get; }

        /// <summary>The item kind this slot is reserved for; null clears the reservation.</summary>
        public string Kind { get; }

        public SetReservation(SlotRef slot, string kind)
        {
            Slot = slot;
            Kind = kind;
        }

        /// <summary>
        /// No check that the slot is empty or in bounds. With no container open, a container
        /// reservation dereferences a null grid.
        /// </summary>
        internal override Inventories ApplyTo(Inventories inventories) => inventories.With(Slot.Inventory, inventories[Slot.Inventory].WithReservation(Slot.Slot, Kind));

        public override string ToString() => Kind != null ? $"reserve {Slot} for {Kind}" : $"clear reservation {Slot}";
    }

    /// <summary>
    /// A whole-grid reshuffle: every listed stack moves to its assigned slot and nothing else
    /// moves. A destination must be free once all listed sources have been emptied.
    /// </summary>
    internal sealed class Rearrange : Move
    {
        public InventoryId Inventory { get; }

        /// <summary>Key: the slot a stack sits in now; value: the slot it should end up in.</summary>
        public IReadOnlyDictionary<Slot, Slot> Destinations { get; }

        public Rearrange(InventoryId inventory, IReadOnlyDictionary<Slot, Slot> destinations)
        {
            Inventory = inventory;
            Destinations = destinations ?? throw new ArgumentNullException(nameof(destinations));
        }

        internal override Inventories ApplyTo(Inventories inventories)
        {
            var grid = inventories[Inventory];
            // Every stack is captured before any slot is cleared, so a destination can be another
            // listed source. Example: (0,0)->(1,0) with (1,0)->(0,0) swaps the two stacks.
            var moving = new Dictionary<Slot, Stack>();

            foreach (var assignment in Destinations)
            {
                var stack = grid.At(assignment.Key)
                    ?? throw new InvalidOperationException($"Can't rearrange the empty slot {assignment.Key}.");

                moving[assignment.Key] = stack;
            }

            // Clearing all sources before placing any is what allows chains and cycles of
            // destinations.
            foreach (var source in Destinations.Keys)
            {
                grid = grid.With(source, null);
            }

            foreach (var assignment in Destinations)
            {
                // This catches a stack that was not listed, and also two listed stacks given the
                // same destination: the second one finds the first already there.
                if (grid.At(assignment.Value) != null)
                {
                    throw new InvalidOperationException($"Can't rearrange onto {assignment.Value}: it holds a stack that stays.");
                }

                grid = grid.With(assignment.Value, moving[assignment.Key]);
            }

            // Grid.With throws for a destination outside the grid. Because grids are immutable,
            // any throw leaves the input unchanged.
            return inventories.With(Inventory, grid);
        }

        public override string ToString() => $"rearrange {Destinations.Count} stacks in {Inventory}";
    }
}
