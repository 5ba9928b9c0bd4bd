/*
 * Describes how one incoming stack is spread over a single grid. Each placement names a slot and a
 * count, and the plan records how many items found no place. ApplyTo replays the placements in
 * order on an immutable grid, merging into occupied slots and creating stacks in empty ones.
 * TrashSplit separately records how a trash action divides the items between destroyed and still
 * held.
 */
using System;
using System.Collections.Generic;

namespace ZIM.Rules
{
    /// <summary>
    /// One step of filling an inventory with an incoming stack: put <see cref="Count"/> of it into
    /// <see cref="Slot"/>, whether or not the slot is empty.
    /// </summary>
    internal readonly struct Placement
    {
        public readonly Slot Slot;
        public readonly int Count;

        public Placement(Slot slot, int count)
        {
            Slot = slot;
            Count = count;
        }

        public override string ToString() => $"{Count} into {Slot}";
    }

    /// <summary>
    /// How many items a trash action destroys and how many stay held.
    /// </summary>
    internal readonly struct TrashSplit
    {
        /// <summary>Items that ceased to exist.</summary>
        public readonly int Destroyed;

        /// <summary>Items still held afterwards.</summary>
        public readonly int StillHeld;

        public TrashSplit(int destroyed, int stillHeld)
        {
            Destroyed = destroyed;
            StillHeld = stillHeld;
        }

        public override string ToString() => $"destroy {Destroyed}, still holding {StillHeld}";
    }

    /// <summary>
    /// Where the items of one incoming stack go, and how many of them found no slot.
    /// </summary>
    internal sealed class PickupPlan
    {
        public Stack Incoming { get; }

        public IReadOnlyList<Placement> Placements { get; }

        /// <summary>Items no placement took.</summary>
        public int Unplaced { get; }

        public PickupPlan(Stack incoming, IReadOnlyList<Placement> placements, int unplaced)
        {
            Incoming = incoming ?? throw new ArgumentNullException(nameof(incoming));
            Placements = placements ?? throw new ArgumentNullException(nameof(placements));
            Unplaced = unplaced;
        }

        /// <summary>
        /// True only when Unplaced is exactly zero.
        /// </summary>
        public bool PlacesEverything => Unplaced == 0;

        public Grid ApplyTo(Grid grid)
        {
            foreach (var placement in Placements)
            {
                var existing = grid.At(placement.Slot);

                // The count is added to whatever stack occupies the slot, and that stack keeps its
                // own identity and flags. Neither the stacking key nor the free space is checked
                // here.
                if (existing != null)
                {
                    grid = grid.With(placement.Slot, existing.WithCount(existing.Count + placement.Count));
                }
                else
                {
                    // A placement that takes the whole incoming count places the incoming stack
                    // itself, flags included. A smaller one places an unpinned, unworn piece: 10
                    // of an incoming 30 becomes a new stack of 10. A count below 1 throws through
                    // the Stack constructor.
                    grid = grid.With(placement.Slot, placement.Count == Incoming.Count ? Incoming : Incoming.SplitOff(placement.Count));
                }
            }

            return grid;
        }
    }
}
