/*
 * Defines the value types that name places in the inventories: a column-and-row coordinate, the id
 * of the player's grid or the open container, and a pair of the two that other rules use to
 * address one slot anywhere. Both coordinate types compare by value, so they work as dictionary
 * and set keys. A small options class carries the flag that sorting reads.
 */
namespace ZIM.Rules
{
    /// <summary>
    /// A coordinate in a grid. Column first, then row.
    /// </summary>
    internal readonly struct Slot : System.IEquatable<Slot>
    {
        public readonly int X;
        public readonly int Y;

        public Slot(int x, int y)
        {
            X = x;
            Y = y;
        }

        public bool Equals(Slot other) => X == other.X && Y == other.Y;

        public override bool Equals(object obj) => obj is Slot slot && Equals(slot);

        /// <summary>
        /// The multiplier spreads X apart from Y, so (1,0) hashes to 397 and (0,1) hashes to 1
        /// instead of colliding.
        /// </summary>
        public override int GetHashCode() => (X * 397) ^ Y;

        public static bool operator ==(Slot a, Slot b) => a.Equals(b);
        public static bool operator !=(Slot a, Slot b) => !a.Equals(b);

        public override string ToString() => $"({X},{Y})";
    }

    /// <summary>
    /// Which inventory a slot belongs to. The player's inventory is one grid; the open container
    /// is the other.
    /// </summary>
    internal enum InventoryId
    {
        Player,
        Container,
    }

    /// <summary>
    /// One slot of one named inventory.
    /// </summary>
    internal readonly struct SlotRef : System.IEquatable<SlotRef>
    {
        public readonly InventoryId Inventory;
        public readonly Slot Slot;

        public SlotRef(InventoryId inventory, Slot slot)
        {
            Inventory = inventory;
            Slot = slot;
        }

        public bool Equals(SlotRef other) => Inventory == other.Inventory && Slot == other.Slot;

        public override bool Equals(object obj) => obj is SlotRef slot && Equals(slot);

        /// <summary>
        /// Player is 0, so a player slot hashes the same as its bare Slot; a container slot XORs
        /// 7919 into that hash.
        /// </summary>
        public override int GetHashCode() => ((int)Inventory * 7919) ^ Slot.GetHashCode();

        public static bool operator ==(SlotRef a, SlotRef b) => a.Equals(b);
        public static bool operator !=(SlotRef a, SlotRef b) => !a.Equals(b);

        public override string ToString() => $"{Inventory}{Slot}";
    }

    /// <summary>
    /// The knobs a sort or tidy reads.
    /// </summary>
    internal sealed class SortOptions
    {
        /// <summary>
        /// Merge stacks of the same item into full stacks. True by default.
        /// </summary>
        public bool CombineStacks { get; set; } = true;
    }
}
