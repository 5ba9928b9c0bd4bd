/*
 * Records what a drag is holding: the slot the items came from and how many. Instances compare and
 * hash by those two values, so two held stacks with the same source and amount are equal.
 */
using System;

namespace ZIM.Rules
{
    /// <summary>
    /// What one drag has taken: a count of items from a source slot, still to be placed.
    /// </summary>
    internal sealed class HeldStack : IEquatable<HeldStack>
    {
        /// <summary>The slot the held items came from.</summary>
        public SlotRef Source { get; }

        public int Amount { get; }

        public HeldStack(SlotRef source, int amount)
        {
            if (amount < 1) throw new ArgumentOutOfRangeException(nameof(amount), amount, "A held stack holds at least one item.");

            Source = source;
            Amount = amount;
        }

        /// <summary>
        /// Value equality: a different instance with the same source and amount is equal, and null
        /// is never equal.
        /// </summary>
        public bool Equals(HeldStack other) => other != null && other.Source == Source && other.Amount == Amount;

        public override bool Equals(object obj) => Equals(obj as HeldStack);

        public override int GetHashCode() => Source.GetHashCode() ^ Amount;

        public override string ToString() => $"holding {Amount} from {Source}";
    }
}
