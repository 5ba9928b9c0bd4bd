/*
 * Bundles an ordered list of moves with the held stack expected afterwards. Applying the plan
 * folds each move over the inventories in order, and each move sees the result of the one before
 * it. An empty list is a valid plan that returns its input unchanged.
 */
using System;
using System.Collections.Generic;

namespace ZIM.Rules
{
    /// <summary>
    /// Moves in order, ending with what (if anything) is held. Empty <see cref="Moves"/> is a
    /// real plan: nothing is touched.
    /// </summary>
    internal sealed class MovePlan
    {
        public IReadOnlyList<Move> Moves { get; }

        /// <summary>
        /// The held stack as it stands after the moves. Null if the cursor ended empty.
        /// </summary>
        public HeldStack Held { get; }

        public MovePlan(IReadOnlyList<Move> moves, HeldStack held)
        {
            Moves = moves ?? throw new ArgumentNullException(nameof(moves));
            Held = held;
        }

        public bool HasMoves => Moves.Count > 0;

        /// <summary>Nothing touched; the held stack stays as it was.</summary>
        public static MovePlan Nothing(HeldStack held) => new MovePlan(Array.Empty<Move>(), held);

        /// <summary>
        /// The params array becomes the move list directly, so calling this with no moves gives an
        /// empty plan.
        /// </summary>
        public static MovePlan Hold(HeldStack held, params Move[] moves) => new MovePlan(moves, held);

        /// <summary>
        /// The first illegal move throws and ends the loop. Since moves never edit their input, the
        /// inventories passed in remain as they were.
        /// </summary>
        public Inventories ApplyTo(Inventories inventories)
        {
            foreach (var move in Moves)
            {
                inventories = move.ApplyTo(inventories);
            }

            return inventories;
        }
    }
}
