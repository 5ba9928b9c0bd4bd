/*
 * Holds the immutable inventory state. A stack records one run of a single item and its pin, worn
 * and row-preference flags. A grid keeps a flat array of stacks plus reservation and blocked-slot
 * sets, and every change returns a new grid. Inventories pairs the player grid with an optional
 * container grid and routes slot references to the right one. Callers can therefore build a
 * candidate state step by step without touching the state they started from.
 */
using System;
using System.Collections.Generic;

namespace ZIM.Rules
{
    /// <summary>
    /// One slot's contents: a run of the same item. <c>MaxStackSize</c> is the item's own limit.
    /// </summary>
    internal sealed class Stack
    {
        /// <summary>What flavour of item this is.</summary>
        public string Kind { get; }

        /// <summary>
        /// Stacks with equal keys stack with each other. Compared with ==, never shown raw.
        /// </summary>
        public string StackingKey { get; }

        /// <summary>
        /// Always at least 1, because the constructor rejects smaller counts.
        /// </summary>
        public int Count { get; }

        public int MaxStackSize { get; }

        public bool Pinned { get; }

        /// <summary>
        /// Worn gear: protected exactly like a pin.
        /// </summary>
        public bool Equipped { get; }

        public bool PrefersTopRows { get; }

        /// <param name="kind">What flavour of item this is.</param>
        public Stack(string kind, string stackingKey, int count, int maxStackSize,
                     bool pinned = false, bool equipped = false, bool prefersTopRows = false)
        {
            // An empty slot is represented by a null stack, never by a zero count, so WithCount(0)
            // and SplitOff(0) throw here.
            if (count < 1) throw new System.ArgumentOutOfRangeException(nameof(count), count, "A stack holds at least one item; an empty slot has no stack.");

            Kind = kind ?? throw new System.ArgumentNullException(nameof(kind));
            StackingKey = stackingKey ?? throw new System.ArgumentNullException(nameof(stackingKey));
            Count = count;
            // A limit of 0 or less becomes 1. Count is not checked against the limit, so a stack
            // above it reports zero Space rather than a negative value.
            MaxStackSize = System.Math.Max(1, maxStackSize);
            Pinned = pinned;
            Equipped = equipped;
            PrefersTopRows = prefersTopRows;
        }

        /// <summary>Pinned and worn stacks are the same thing to the rules.</summary>
        public bool IsProtected => Pinned || Equipped;

        public int Space => System.Math.Max(0, MaxStackSize - Count);

        /// <summary>
        /// Only the stacking key decides. Kind, counts and flags are ignored, and a null other
        /// gives false.
        /// </summary>
        public bool StacksWith(Stack other) => other != null && other.StackingKey == StackingKey;

        /// <summary>
        /// Every field except the count is copied, so pins and worn state survive a count change.
        /// </summary>
        public Stack WithCount(int count) => new Stack(Kind, StackingKey, count, MaxStackSize, Pinned, Equipped, PrefersTopRows);

        public Stack WithPinned(bool pinned) => new Stack(Kind, StackingKey, Count, MaxStackSize, pinned, Equipped, PrefersTopRows);

        /// <summary>
        /// The piece a partial split peels off this stack: unpinned and unequipped.
        /// </summary>
        public Stack SplitOff(int count) => new Stack(Kind, StackingKey, count, MaxStackSize, pinned: false, equipped: false, prefersTopRows: PrefersTopRows);

        public override string ToString() => $"{Kind} x{Count}";
    }

    /// <summary>
    /// A rectangular grid of slots, each holding a <see cref="Stack"/> or nothing. Immutable:
    /// every mutation returns a new grid.
    /// </summary>
    internal sealed class Grid
    {
        /// <summary>
        /// Row-major storage of Width times Height entries; a null entry is an empty slot.
        /// </summary>
        private readonly Stack[] stacks;
        /// <summary>
        /// Slot to item kind. Grids made by With and WithBlocked share this dictionary, which works
        /// because no method edits it in place: WithReservation copies it first.
        /// </summary>
        private readonly Dictionary<Slot, string> reservations;
        private readonly HashSet<Slot> blocked;

        public int Width { get; }
        public int Height { get; }

        public IReadOnlyDictionary<Slot, string> Reservations => reservations;

        /// <summary>
        /// The chained constructor runs first, so the array is allocated before the size check
        /// below.
        /// </summary>
        public Grid(int width, int height) : this(width, height, new Stack[width * height], new Dictionary<Slot, string>(), new HashSet<Slot>())
        {
            if (width < 1 || height < 1) throw new System.ArgumentOutOfRangeException(nameof(width), "A grid has at least one slot.");
        }

        private Grid(int width, int height, Stack[] stacks, Dictionary<Slot, string> reservations, HashSet<Slot> blocked)
        {
            Width = width;
            Height = height;
            this.stacks = stacks;
            this.reservations = reservations;
            this.blocked = blocked;
        }

        public bool Contains(Slot slot) => slot.X >= 0 && slot.Y >= 0 && slot.X < Width && slot.Y < Height;

        /// <summary>The stack in a slot, or null if the slot is empty (or outside the grid).</summary>
        public Stack At(Slot slot) => Contains(slot) ? stacks[Index(slot)] : null;

        public Grid With(Slot slot, Stack stack)
        {
            if (!Contains(slot)) throw new System.ArgumentOutOfRangeException(nameof(slot), slot, "Slot is outside the grid.");

            // The array is cloned so that the grid this was called on keeps its contents.
            var copy = (Stack[])stacks.Clone();
            copy[Index(slot)] = stack;

            return new Grid(Width, Height, copy, reservations, blocked);
        }

        /// <summary>
        /// Marks a slot as reserved for an item kind. Pass null to clear the reservation.
        /// </summary>
        public Grid WithReservation(Slot slot, string kind)
        {
            var copy = new Dictionary<Slot, string>(reservations);

            // Removing an unreserved slot does nothing. The slot is not checked against the grid's
            // bounds.
            if (kind == null) copy.Remove(slot); else copy[slot] = kind;

            return new Grid(Width, Height, stacks, copy, blocked);
        }

        /// <summary>
        /// Marks a slot as unusable for this plan.
        /// </summary>
        public Grid WithBlocked(Slot slot) => new Grid(Width, Height, stacks, reservations, new HashSet<Slot>(blocked) { slot });

        public bool IsBlocked(Slot slot) => blocked.Contains(slot);

        /// <summary>
        /// Example: in a grid 4 wide, slot (1,2) maps to 2 * 4 + 1 = 9.
        /// </summary>
        private int Index(Slot slot) => slot.Y * Width + slot.X;

        public IEnumerable<Slot> Slots
        {
            get
            {
                // Row 0 first, each row from x = 0 upward, which matches the storage order of
                // Index.
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                        yield return new Slot(x, y);
            }
        }
    }

    /// <summary>
    /// Every grid the rules can see at once — the player's inventory and the open container.
    /// </summary>
    internal sealed class Inventories
    {
        public Grid Player { get; }

        /// <summary>Null when no container is open.</summary>
        public Grid Container { get; }

        public Inventories(Grid player, Grid container)
        {
            Player = player ?? throw new System.ArgumentNullException(nameof(player));
            // Null is allowed here and means no container is open.
            Container = container;
        }

        public bool HasContainer => Container != null;

        /// <summary>
        /// The grid for an id; null when that inventory is absent (<see cref="InventoryId.Container"/>
        /// with no container open).
        /// </summary>
        public Grid this[InventoryId id] => id == InventoryId.Player ? Player : Container;

        /// <summary>
        /// With no container, any container slot reads as empty instead of throwing.
        /// </summary>
        public Stack At(SlotRef slot) => this[slot.Inventory]?.At(slot.Slot);

        /// <summary>
        /// Only the named grid is replaced. A null player grid is rejected by the constructor; a
        /// null container grid closes the container.
        /// </summary>
        public Inventories With(InventoryId id, Grid grid) => id == InventoryId.Player
            ? new Inventories(grid, Container)
            : new Inventories(Player, grid);

        /// <summary>
        /// The slot's grid must exist. A container slot with no container open dereferences null
        /// here.
        /// </summary>
        public Inventories With(SlotRef slot, Stack stack) => With(slot.Inventory, this[slot.Inventory].With(slot.Slot, stack));

        public static InventoryId Opposite(InventoryId id) => id == InventoryId.Player ? InventoryId.Container : InventoryId.Player;
    }
}
