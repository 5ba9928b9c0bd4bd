/*
 * Paces and performs repeated one-item moves for a held button. Begin fixes the direction from the
 * hand before the click. TakeDue, given the current time, returns how many steps have come due.
 * Step builds one single-item plan per call, or null once the hold has ended. After the first
 * null, Step keeps returning null.
 */
using System;
using System.Collections.Generic;

namespace ZIM.Rules
{
    /// A hold shifts one item until the button is let go, starting with a pause so
    /// that a steady hand moves a single item, which the click has already done.
    ///
    /// The interval shortens over the first seconds and then stays fast:
    /// 300, 250, 200, 150, 100, 75 and the last one, 50 ms, repeating until the
    /// button is let go.
    internal sealed class HoldToRepeat
    {
        public static readonly IReadOnlyList<int> IntervalsMs = new[] { 300, 250, 200, 150, 100, 75, 50 };

        private readonly SlotRef target;
        private readonly bool dropping;
        private double nextMs;
        /// <summary>
        /// Steps counted so far; this picks the next interval.
        /// </summary>
        private int fired;
        private bool finished;

        private HoldToRepeat(SlotRef target, bool dropping, double startMs)
        {
            this.target = target;
            this.dropping = dropping;
            // The first repeat comes only after the initial 300 ms pause.
            nextMs = startMs + IntervalsMs[0];
        }

        /// What the hold does is worked out from the held stack before the click:
        /// a stack held from another slot drops single items into the target,
        /// anything else takes them from it.
        public static HoldToRepeat Begin(HeldStack heldBeforeClick, SlotRef target, double startMs)
        {
            // An empty hand, or a stack lifted from the target itself, means taking.
            bool dropping = heldBeforeClick != null && heldBeforeClick.Source != target;
            return new HoldToRepeat(target, dropping, startMs);
        }

        public int TakeDue(double nowMs)
        {
            int due = 0;
            // Catches up on missed ticks. Starting at 0, a call at 600 ms counts steps at 300 and
            // 550 and returns 2, with the next step due at 750.
            while (nowMs >= nextMs)
            {
                due++;
                fired++;
                // The index stops at the last entry, so from the seventh step on every interval is
                // 50 ms.
                nextMs += IntervalsMs[Math.Min(fired, IntervalsMs.Count - 1)];
            }

            return due;
        }

        /// The plan moves one item; nothing comes back once the hand is empty, when
        /// it has been filled elsewhere, or when there is nowhere left to put it.
        public MovePlan Step(Inventories inventories, HeldStack held)
        {
            // A dropping hold ends when the hand comes from the target. A taking hold ends when
            // the hand comes from anywhere else.
            if (finished || held == null || (held.Source == target) == dropping)
            {
                finished = true;
                return null;
            }

            var plan = dropping
                ? InventoryOperations.Drop(inventories, held, target, Quantity.One)
                : InventoryOperations.Take(inventories, held, target, Quantity.One);

            // No moves and an unchanged hand mean nothing could move, so the hold ends.
            if (!plan.HasMoves && Equals(plan.Held, held))
            {
                finished = true;
                return null;
            }

            return plan;
        }
    }
}
