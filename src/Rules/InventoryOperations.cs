/*
 * Works out inventory actions as plans of moves, never changing the grids it is given. Click
 * routes a cursor click to Take or Drop. A held stack is only a count tied to its source slot, so
 * every move draws from that slot. Bulk actions walk BulkMovableSlots and share Distribute, which
 * fills slots in DestinationSlots' order. Where later planning depends on earlier moves, each move
 * is applied with ApplyTo to a running Inventories before the next is planned. Sort applies top-up
 * and combine moves that way and ends the plan with one Rearrange.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZIM.Rules;

/// <summary>
/// ZIM's grid rules, as plans: given inventories and what the cursor carries, what moves do.
/// </summary>
internal static class InventoryOperations
{
    // The cursor ------------------------------------------------------------

    public static MovePlan Click(Inventories inventories, HeldStack? held, SlotRef target, Quantity quantity)
    {
        // With an empty cursor every click is a pickup from the clicked slot.
        if (held == null)
            return Take(inventories, null, target, quantity);
        // Clicking the held stack's own slot with a partial quantity takes more from it. A
        // full-quantity click returns an empty cursor, and the items, which never left the slot,
        // stay where they are.
        if (held.Source == target)
            return quantity != Quantity.Full ? Take(inventories, held, target, quantity) : MovePlan.Nothing(null);
        return Drop(inventories, held, target, quantity);
    }

    /// <summary>
    /// Picks up from a slot, or adds more of that slot's stack to what the cursor already holds from it.
    /// </summary>
    public static MovePlan Take(Inventories inventories, HeldStack? held, SlotRef slot, Quantity quantity)
    {
        // An empty slot leaves the cursor as it was.
        Stack? existing = inventories.At(slot);
        if (existing == null)
            return MovePlan.Nothing(held);

        // A slot's count can exceed one full stack, so a pickup is capped at MaxStackSize: a count
        // of 150 with a maximum of 100 gives at most 100.
        int stackableHere = Math.Min(existing.Count, existing.MaxStackSize);
        // First pickup: Half of 7 is 4, One is 1, Full is 7, each capped by stackableHere.
        if (held == null)
            return MovePlan.Hold(
                new HeldStack(slot, Math.Min(stackableHere, Amount(existing.Count, quantity))),
                Array.Empty<Move>());

        // Left behind in the source slot by a quantity split - click again to take more of it.
        if (held.Source != slot)
            return MovePlan.Nothing(held);

        // Adds only what is still in the slot and not yet held. With 10 in the slot, a maximum of
        // 64 and 4 held, Half gives min(10 - 4, Amount(6, Half)) = 3, so the cursor holds 7; Full
        // would make it 10.
        int amount = Math.Min(stackableHere - held.Amount, Amount(existing.Count - held.Amount, quantity));
        return amount > 0
            ? MovePlan.Hold(new HeldStack(slot, held.Amount + amount), Array.Empty<Move>())
            : MovePlan.Nothing(held);
    }

    /// <summary>
    /// Drop moves items from held.Source, where the held stack still sits, into the target.
    /// </summary>
    public static MovePlan Drop(Inventories inventories, HeldStack held, SlotRef target, Quantity quantity)
    {
        // Dropping onto the source slot changes nothing.
        if (held.Source == target)
            return MovePlan.Nothing(held);

        // The held stack always refers to a filled slot, hence the null-forgiving read.
        Stack entering = inventories.At(held.Source)!;
        Stack? occupant = inventories.At(target);
        int toPlace = Amount(held.Amount, quantity);
        // The reservation clear is attached to the empty-slot and swap plans, not to a top-up of
        // the same kind.
        Move? freeTheSlot = ClearReservationIfOtherKind(inventories, target, entering);

        // An empty slot takes up to one full stack.
        if (occupant == null)
            return AfterMoving(held,
                new MoveItems(held.Source, target, Math.Min(toPlace, entering.MaxStackSize)),
                freeTheSlot);

        // The same kind tops up the stack already in the slot.
        if (occupant.StacksWith(entering) && occupant.MaxStackSize > 1)
        {
            // A top-up is limited by the room left in the occupant: 50 held into a stack with 14
            // free places 14 and keeps 36 on the cursor.
            int into = Math.Min(toPlace, occupant.Space);
            if (into <= 0)
                return MovePlan.Nothing(held);
            // AfterMoving keeps whatever did not fit on the cursor.
            return AfterMoving(held, new MoveItems(held.Source, target, into));
        }

        // Different kinds swap, but only when the whole stack is dropped.
        if (quantity == Quantity.Full && held.Amount == entering.Count)
            return Plan(new HeldStack(held.Source, occupant.Count), new SwapStacks(held.Source, target), freeTheSlot);

        // A partial drop onto a different kind, or onto an unstackable same kind, does nothing.
        return MovePlan.Nothing(held);
    }

    /// <summary>
    /// Moves the held stack, or the clicked slot's, into the opposite inventory where the rules
    /// allow; what found no room stays on the cursor.
    /// </summary>
    public static MovePlan Transfer(Inventories inventories, HeldStack? held, SlotRef clicked,
        Quantity quantity, ReservationMode mode = ReservationMode.Strict)
    {
        // Uses the held stack's slot if one is held, otherwise the clicked slot.
        SlotRef source = held?.Source ?? clicked;
        Stack? pickedUp = inventories.At(source);
        // Needs a container to move between, and a filled, unprotected source.
        if (!inventories.HasContainer || pickedUp == null || pickedUp.IsProtected)
            return MovePlan.Nothing(held);

        // Player and container are each other's opposite.
        InventoryId destination = Inventories.Opposite(source.Inventory);
        Grid grid = inventories[destination]!;
        List<Move> moves = new();
        // The quantity applies to the held amount when holding, else to the whole slot: holding 9
        // with Half wants 5.
        int wanted = Amount(held?.Amount ?? pickedUp.Count, quantity);
        // left is the part of wanted that found no slot.
        int left = Distribute(grid, pickedUp, wanted, mode, out List<Placement> placements);

        foreach (Placement placement in placements)
            moves.Add(new MoveItems(source, new SlotRef(destination, placement.Slot), placement.Count));

        // With nothing held, whatever did not fit simply stays in its slot.
        if (held == null)
            return new MovePlan(moves, null);
        // Holding 9, wanting 5 with 2 left over places 3, so 6 stay on the cursor.
        int remaining = held.Amount - (wanted - left);
        return new MovePlan(moves, remaining > 0 ? new HeldStack(held.Source, remaining) : null);
    }

    /// <summary>Empties <paramref name="from"/> into the opposite inventory in the slots the
    /// rules allow, as far as there is room. Protected slots are not part of it.</summary>
    public static MovePlan TransferAll(Inventories inventories, InventoryId from, bool includeHotbar = true,
        ReservationMode mode = ReservationMode.Strict)
    {
        // Without a container there is no opposite inventory.
        if (!inventories.HasContainer)
            return MovePlan.Nothing(null);

        InventoryId destination = Inventories.Opposite(from);
        List<Move> moves = new();
        // The running state matters because Distribute must see the room already used by earlier
        // stacks.
        Inventories current = inventories; // Follow each move, in case both ends are one grid.
        foreach (Slot slot in BulkMovableSlots(inventories, from, includeHotbar))
        {
            SlotRef pickedUp = new(from, slot);
            Stack stack = current.At(pickedUp)!;
            // The count of items without room is ignored; those items stay in their source slot.
            Distribute(current[destination]!, stack, stack.Count, mode, out List<Placement> placements);
            foreach (Placement placement in placements)
            {
                Move move = new MoveItems(pickedUp, new SlotRef(destination, placement.Slot), placement.Count);
                current = move.ApplyTo(current);
                moves.Add(move);
            }
        }
        // The cursor is always empty after a bulk transfer.
        return new MovePlan(moves, null);
    }

    // Sorting ---------------------------------------------------------------

    /// <summary>
    /// Plans one full arrangement of a grid. On the player grid the hotbar stays in place and is
    /// first topped up from the rows below; stragglers are combined when asked. The remaining
    /// stacks are ordered by <paramref name="order"/>, fuller stacks first, and take the slots
    /// reserved for their kind first, then unreserved slots, then any reserved slot left. The
    /// placement itself is one rearrange move.
    /// </summary>
    public static MovePlan Sort(Inventories inventories, InventoryId id, IComparer<Stack> order, SortOptions options)
    {
        // A missing grid gives an empty plan.
        Grid? grid = inventories[id];
        if (grid == null)
            return MovePlan.Nothing(null);

        List<Move> prefix = new();
        // On the player grid row Y = 0 is the hotbar; it is neither moved nor used as a
        // destination.
        bool keepsHotbar = id == InventoryId.Player;
        List<Slot> movable = BulkMovableSlots(inventories, id, includeHotbar: !keepsHotbar).ToList();
        // Destinations start as the empty, unblocked slots, leaving out the hotbar row when it is
        // kept.
        HashSet<Slot> free = new(grid.Slots.Where(slot => grid.At(slot) == null && !grid.IsBlocked(slot)
            && (!keepsHotbar || slot.Y > 0)));
        // Every movable slot also becomes a destination, since the final Rearrange moves all of
        // them.
        free.UnionWith(movable); // Their stacks are all about to move.

        if (keepsHotbar)
        {
            // The top-up moves come from the original grid and keep their own counts, so they are
            // applied here only to build the running state.
            foreach (MoveItems move in HotbarTopUpMoves(grid, id, movable))
            {
                inventories = move.ApplyTo(inventories);
                prefix.Add(move);
            }
            // Slots the top-up emptied leave the moving set but stay in free as destinations.
            grid = inventories[id];
            movable = movable.Where(slot => grid.At(slot) != null).ToList();
        }

        List<Slot> moving = movable;
        if (options.CombineStacks)
        {
            // Combining likewise empties some stacks; those slots drop out of moving.
            foreach (MoveItems move in CombineMoves(grid, id, moving))
            {
                inventories = move.ApplyTo(inventories);
                prefix.Add(move);
            }
            grid = inventories[id];
            moving = moving.Where(slot => grid.At(slot) != null).ToList();
        }

        // Ties under the comparer go fuller first: two equal stacks of 30 and 64 put the 64 first.
        List<Slot> ordered = moving.OrderBy(slot => grid.At(slot)!, order).ThenByDescending(slot => grid.At(slot)!.Count).ToList();
        Grid sortedGrid = grid;

        // destinations maps each current slot to its new slot; taken holds the slots already
        // claimed.
        Dictionary<Slot, Slot> destinations = new();
        HashSet<Slot> taken = new();
        // A stack's candidates follow its PrefersTopRows fill order, limited to the free set.
        List<Slot> FreeSlots(Slot from) => FillOrder(sortedGrid, sortedGrid.At(from)!.PrefersTopRows)
            .Where(free.Contains).ToList();
        void PutThere(Slot from, Slot to) { destinations[from] = to; taken.Add(to); }

        // Reserved slots for each kind first, then everything else.
        foreach (Slot from in ordered)
        {
            // First pass: each stack, in sorted order, claims the first unclaimed slot reserved
            // for its own kind.
            string kind = grid.At(from)!.Kind;
            foreach (Slot to in FreeSlots(from))
            {
                if (taken.Contains(to))
                    continue;
                // Stacks that find no such slot are left for the passes below.
                if (grid.Reservations.TryGetValue(to, out string? reserved) && reserved == kind)
                {
                    PutThere(from, to);
                    break;
                }
            }
        }

        // What is left takes unreserved slots, and only then slots reserved for other kinds.
        foreach (bool allowReserved in new[] { false, true })
        {
            // With allowReserved false only unreserved slots match; with true only reserved ones,
            // meaning those reserved for other kinds or for this kind but already claimed.
            foreach (Slot from in ordered)
            {
                if (destinations.ContainsKey(from))
                    continue;
                foreach (Slot to in FreeSlots(from))
                {
                    // The inequality makes each pass accept exactly one of the two groups.
                    if (taken.Contains(to) || grid.Reservations.ContainsKey(to) != allowReserved)
                        continue;
                    // A stack that finds no slot in any pass gets no entry in destinations.
                    PutThere(from, to);
                    break;
                }
            }
        }

        // The single Rearrange comes after the top-up and combine moves it depends on.
        prefix.Add(new Rearrange(id, destinations));
        return new MovePlan(prefix, null);
    }

    // Blanket quantity operations -------------------------------------------

    /// <summary>
    /// The player-grid slots a quick trash would clear: movable, flagged and not reserved for their own kind.
    /// </summary>
    public static IReadOnlyList<Slot> QuickTrashSlots(Grid player, ISet<string> trashFlaggedKinds, bool includeHotbar) =>
        BulkMovableSlots(new Inventories(player, null), InventoryId.Player, includeHotbar)
            .Where(slot => trashFlaggedKinds.Contains(player.At(slot)!.Kind))
            .Where(slot => !player.Reservations.TryGetValue(slot, out string? kind) || kind != player.At(slot)!.Kind)
            .ToList();

    /// <summary>
    /// Moves into the container every stackable kind it already holds or has slots reserved for,
    /// and anything in <paramref name="alsoAttracted"/>, as far as there is room.
    /// </summary>
    public static MovePlan QuickStack(Inventories inventories, bool includeHotbar,
        ISet<string>? alsoAttracted = null)
    {
        // Quick stacking needs a container.
        if (!inventories.HasContainer)
            return MovePlan.Nothing(null);

        Grid container = inventories.Container!;
        // The kinds the container attracts: every kind it holds now.
        HashSet<string> attracted = new(container.Slots.Select(container.At).Where(stack => stack != null).Select(stack => stack!.Kind));
        // Plus every kind it has reserved slots for, even when they are empty.
        attracted.UnionWith(container.Reservations.Values);
        if (alsoAttracted != null)
            attracted.UnionWith(alsoAttracted);

        List<Move> moves = new();
        // Hotbar slots are left out unless includeHotbar.
        foreach (Slot slot in BulkMovableSlots(inventories, InventoryId.Player, includeHotbar))
        {
            SlotRef from = new(InventoryId.Player, slot);
            Stack stack = inventories.At(from)!;
            // Unstackable items are never quick stacked, even when attracted.
            if (stack.MaxStackSize <= 1 || !attracted.Contains(stack.Kind))
                continue;
            // Each stack is distributed against the container as earlier moves left it, strictly
            // keeping other kinds' reservations.
            Distribute(inventories.Container!, stack, stack.Count, ReservationMode.Strict, out List<Placement> placements);
            foreach (Placement placement in placements)
            {
                Move move = new MoveItems(from, new SlotRef(InventoryId.Container, placement.Slot), placement.Count);
                // Applying the move makes the next stack see the room taken.
                inventories = move.ApplyTo(inventories);
                moves.Add(move);
            }
        }
        return new MovePlan(moves, null);
    }

    /// <summary>
    /// Tops up the player's slots from the container: a stack takes more of its kind, and an empty
    /// slot takes the kind reserved for it, until the slot is full.
    /// </summary>
    /// <param name="restocks">Whether a slot qualifies, judged by the stack already there, or by the
    /// incoming one when the slot is empty; without one, anything goes.</param>
    public static MovePlan Restock(Inventories inventories, Func<Stack, bool>? restocks = null)
    {
        // Restocking draws from the container, so it needs one.
        if (!inventories.HasContainer)
            return MovePlan.Nothing(null);

        Grid player = inventories.Player;
        List<Move> moves = new();
        // For each player slot, every container slot is tried in turn as a source.
        foreach (Slot slot in player.Slots)
        {
            // Blocked slots are never restocked.
            if (player.IsBlocked(slot))
                continue;

            SlotRef target = new(InventoryId.Player, slot);
            foreach (Slot source in inventories.Container!.Slots)
            {
                SlotRef from = new(InventoryId.Container, source);
                Stack? stack = inventories.At(from);
                // The target is reread on each pass, since an earlier move may have filled an
                // empty slot or raised the count.
                Stack? occupant = inventories.At(target);
                if (stack == null || stack.IsProtected)
                    continue;
                // An empty slot wants only the kind reserved for it; a filled one wants anything
                // that stacks with it.
                bool wanted = occupant == null
                    ? player.Reservations.TryGetValue(slot, out string? kind) && kind == stack.Kind
                    : occupant.StacksWith(stack);
                // The filter sees the slot's own stack, or the incoming stack if the slot is
                // empty.
                if (!wanted || (restocks != null && !restocks(occupant ?? stack)))
                    continue;

                // A slot holding 40 with a maximum of 64 has room for 24. A container stack of 10
                // moves whole, and a later one supplies the other 14.
                int room = stack.MaxStackSize - (occupant?.Count ?? 0);
                // Once the slot is full no further container stacks are tried for it.
                if (room <= 0)
                    break;

                Move move = new MoveItems(from, target, Math.Min(room, stack.Count));
                // The running state keeps the next container stack from being counted twice.
                inventories = move.ApplyTo(inventories);
                moves.Add(move);
            }
        }
        return new MovePlan(moves, null);
    }

    /// <summary>
    /// Where a pickup goes on the grid, in the order of the destination slots, and how much of it
    /// finds no room, so the caller can leave it on the ground.
    /// </summary>
    public static PickupPlan Pickup(Grid grid, Stack incoming, ReservationMode mode = ReservationMode.Strict)
    {
        // spillAmount is what Distribute found no slot for.
        int spillAmount = Distribute(grid, incoming, incoming.Count, mode, out List<Placement> placements);

        return new PickupPlan(incoming, placements, spillAmount);
    }

    /// <summary>Middle click: on a stack with an empty cursor it toggles the pin; on an empty slot
    /// it reserves the slot for the held kind, or clears the reservation when the slot already
    /// holds that kind or nothing is held.</summary>
    public static MovePlan MiddleClick(Inventories inventories, HeldStack? held, SlotRef target)
    {
        // Missing grids and blocked slots ignore a middle click.
        Grid? grid = inventories[target.Inventory];
        Stack? occupant = inventories.At(target);
        if (grid == null || grid.IsBlocked(target.Slot))
            return MovePlan.Nothing(held);

        // current stays null when the slot has no reservation.
        grid.Reservations.TryGetValue(target.Slot, out string? current);
        // Clicking a filled slot with items held does nothing; with an empty cursor it flips the
        // pin.
        if (occupant != null)
            return held != null
                ? MovePlan.Nothing(held)
                : MovePlan.Hold(null, new SetPin(target, !occupant.Pinned));
        // With nothing held, an empty slot's reservation is cleared if it has one.
        if (held == null)
            return current == null
                ? MovePlan.Nothing(null)
                : MovePlan.Hold(null, new SetReservation(target, null));

        // The held kind is read from its source slot. Reserving the same kind again clears it, and
        // the cursor keeps holding.
        string kind = inventories.At(held.Source)!.Kind;
        return MovePlan.Hold(held, new SetReservation(target, current == kind ? null : kind));
    }

    /// <summary>All empty, unblocked slots in the search's order.</summary>
    private static IEnumerable<Slot> EmptySlotsInSearchOrder(Grid grid, bool topRowsFirst) =>
        FillOrder(grid, topRowsFirst).Where(slot => grid.At(slot) == null && !grid.IsBlocked(slot));

    /// <summary>Reserved for a different kind.</summary>
    private static bool IsReservedForOtherKind(Grid grid, Slot slot, string kind) =>
        grid.Reservations.TryGetValue(slot, out string? reserved) && reserved != kind;

    /// <summary>
    /// Builds a plan holding whatever of the stack wasn't placed, or nothing at all when the move
    /// emptied the cursor.
    /// </summary>
    private static MovePlan AfterMoving(HeldStack held, MoveItems move, Move? then = null)
    {
        // Drop already capped the move at the held amount, so remaining is never negative; zero
        // empties the cursor.
        int remaining = held.Amount - move.Count;
        return Plan(remaining > 0 ? new HeldStack(held.Source, remaining) : null, move, then);
    }

    /// <summary>
    /// The optional second move, such as a reservation clear, follows the item move.
    /// </summary>
    private static MovePlan Plan(HeldStack? held, Move move, Move? then) =>
        then != null ? MovePlan.Hold(held, new[] { move, then }) : MovePlan.Hold(held, new[] { move });

    /// <summary>
    /// Trash takes a stack count or half, rounding up like every other split: what leaves is
    /// destroyed, what stays on the cursor is the rest.
    /// </summary>
    public static TrashSplit Trash(int heldAmount, Quantity quantity)
    {
        // Holding 7 with Half destroys 4 and keeps 3; One destroys 1 and keeps 6; Full destroys 7.
        int destroyed = Amount(heldAmount, quantity);
        return new TrashSplit(destroyed, heldAmount - destroyed);
    }

    /// <summary>
    /// Clears the slot's reservation when it is reserved for a kind other than the one moving in.
    /// </summary>
    private static Move? ClearReservationIfOtherKind(Inventories inventories, SlotRef slot, Stack entering)
    {
        // Only a reservation for another kind is cleared; a slot reserved for the entering kind
        // keeps it.
        Grid grid = inventories[slot.Inventory]!;
        return grid.Reservations.TryGetValue(slot.Slot, out string? kind) && kind != entering.Kind
            ? new SetReservation(slot, null)
            : null;
    }

    /// <summary>
    /// Half rounds up, so 7 gives 4 and 1 gives 1. One yields 1 whatever is available, and Full or
    /// any other value yields all.
    /// </summary>
    private static int Amount(int available, Quantity quantity) =>
        quantity switch
        {
            Quantity.Half => (available + 1) / 2,
            Quantity.One => 1,
            _ => available
        };

    // Helpers ---------------------------------------------------------------

    /// <summary>
    /// Slots the quantity rules may empty: anything nonempty except protected and blocked slots,
    /// and the player's hotbar unless <paramref name="includeHotbar"/>.
    /// </summary>
    public static IEnumerable<Slot> BulkMovableSlots(Inventories inventories, InventoryId id, bool includeHotbar)
    {
        // A missing grid yields no slots.
        Grid? grid = inventories[id];
        if (grid == null)
            yield break;

        // The Y > 0 test excludes the hotbar row only on the player grid when includeHotbar is
        // false.
        foreach (Slot slot in grid.Slots)
        {
            Stack? stack = grid.At(slot);
            if (stack != null && !stack.IsProtected && !grid.IsBlocked(slot)
                && (includeHotbar || id != InventoryId.Player || slot.Y > 0))
                yield return slot;
        }
    }

    /// <summary>
    /// Tops each stackable hotbar stack up to a full stack from stacks of its kind in the movable
    /// slots below, taking from the last of them first.
    /// </summary>
    private static IEnumerable<MoveItems> HotbarTopUpMoves(Grid grid, InventoryId id, IEnumerable<Slot> movable)
    {
        // Non-hotbar sources reversed, so the last stacks in slot order are drawn from first.
        List<Slot> rows = movable.Where(slot => slot.Y > 0).Reverse().ToList();
        // The grid is not updated while moves are yielded, so available tracks each source's count
        // after the moves planned so far.
        Dictionary<Slot, int> available = rows.ToDictionary(slot => slot, slot => grid.At(slot)!.Count);

        // Walks the hotbar row left to right; earlier hotbar slots get first claim on the sources.
        for (int x = 0; x < grid.Width; x++)
        {
            Slot slot = new(x, 0);
            Stack? stack = grid.At(slot);
            // Empty, blocked and unstackable hotbar slots are skipped.
            if (stack == null || grid.IsBlocked(slot) || stack.MaxStackSize <= 1)
                continue;
            // room is what the hotbar stack still lacks of a full stack.
            int room = stack.Space;

            foreach (Slot source in rows)
            {
                if (room == 0)
                    break;
                // Sources already drained or of another kind are passed over.
                if (available[source] == 0 || !grid.At(source)!.StacksWith(stack))
                    continue;
                // A hotbar stack missing 20, with sources holding 5 and 30, takes 5 and then 15,
                // leaving 15 in the second.
                int amount = Math.Min(room, available[source]);
                yield return new MoveItems(new SlotRef(id, source), new SlotRef(id, slot), amount);
                available[source] -= amount;
                room -= amount;
            }
        }
    }

    /// <summary>
    /// Moves everything a sort can gather together: for each kind, the last stacks drain into the
    /// first ones until those are full, so the kind fits in fewer slots.
    /// </summary>
    private static IEnumerable<MoveItems> CombineMoves(Grid grid, InventoryId id, IEnumerable<Slot> slots)
    {
        // Only stackable items combine, grouped by StackingKey.
        foreach (IGrouping<string, Slot> group in slots.Where(slot => grid.At(slot)!.MaxStackSize > 1)
            .GroupBy(slot => grid.At(slot)!.StackingKey))
        {
            // Within a group the slots keep the order they were given in.
            List<Slot> ordered = group.ToList();
            Dictionary<Slot, int> amounts = ordered.ToDictionary(slot => slot, slot => grid.At(slot)!.Count);

            // Two indices close in from either end: the front slot fills while the back slot
            // drains. With a maximum of 64 and counts 50, 30, 20, it moves 14 and then 6, ending
            // at 64, 36 and 0.
            int filling = 0;
            int draining = ordered.Count - 1;
            while (filling < draining)
            {
                // Room comes from the slot's MaxStackSize less the tracked count, not the grid's
                // unchanged count.
                int want = grid.At(ordered[filling])!.MaxStackSize - amounts[ordered[filling]];
                if (want <= 0)
                {
                    filling++;
                    continue;
                }

                // Takes as much as the front needs or the back has.
                int amount = Math.Min(want, amounts[ordered[draining]]);
                yield return new MoveItems(new SlotRef(id, ordered[draining]), new SlotRef(id, ordered[filling]), amount);
                amounts[ordered[filling]] += amount;
                amounts[ordered[draining]] -= amount;
                // An emptied back slot is dropped, and the next one in line starts draining.
                if (amounts[ordered[draining]] == 0)
                    draining--;
            }
        }
    }

    /// <summary>
    /// The slots a stack can enter, in order: stacks of its kind with room first, then the empty
    /// slots in search order - those reserved for its kind as they come, then unreserved ones.
    /// When <paramref name="mode"/> gives way, stacks in slots reserved for other kinds count too,
    /// and empty slots reserved for other kinds come last.
    /// </summary>
    private static IEnumerable<Slot> DestinationSlots(Grid grid, Stack entering, ReservationMode mode)
    {
        // First come existing stacks of the same kind with room. In strict mode those in slots
        // reserved for another kind are skipped.
        foreach (Slot slot in grid.Slots)
        {
            Stack? occupant = grid.At(slot);
            if (occupant != null && !grid.IsBlocked(slot) && occupant.StacksWith(entering)
                && occupant.Space > 0
                && (mode == ReservationMode.GiveWay || !IsReservedForOtherKind(grid, slot, entering.Kind)))
                yield return slot;
        }

        // Unreserved and other-kind slots are buffered to be yielded later.
        List<Slot> unreserved = new();
        List<Slot> reserved = new();
        // Empty slots follow the entering stack's preferred row order.
        foreach (Slot slot in EmptySlotsInSearchOrder(grid, entering.PrefersTopRows))
        {
            // Slots reserved for the entering kind are yielded at once, so all of them come before
            // any unreserved slot.
            if (!grid.Reservations.TryGetValue(slot, out string? kind))
                unreserved.Add(slot);
            else if (kind == entering.Kind)
                yield return slot;
            else
                reserved.Add(slot);
        }

        // Then the unreserved empty slots, in search order.
        foreach (Slot slot in unreserved)
            yield return slot;
        // Only GiveWay lets empty slots reserved for other kinds take items, and they come last.
        if (mode == ReservationMode.GiveWay)
            foreach (Slot slot in reserved)
                yield return slot;
    }

    /// <summary>
    /// Spreads <paramref name="count"/> of <paramref name="entering"/> over the grid's destination
    /// slots, in their order. Returns how much found no slot at all.
    /// </summary>
    private static int Distribute(Grid grid, Stack entering, int count, ReservationMode mode,
        out List<Placement> placements)
    {
        placements = new List<Placement>();
        // DestinationSlots yields each slot once, so the unchanged grid is enough to size each
        // placement.
        foreach (Slot slot in DestinationSlots(grid, entering, mode))
        {
            // Stops as soon as everything is placed; with a count of zero nothing is placed.
            if (count == 0)
                break;
            Stack? occupant = grid.At(slot);
            // An empty slot takes up to a full stack, a stack only its free space: 100 items of
            // maximum 64 over an empty slot and a stack with 10 free places 64 and then 10.
            int amount = Math.Min(count, occupant == null ? entering.MaxStackSize : occupant.Space);
            placements.Add(new Placement(slot, amount));
            count -= amount;
        }
        // Zero means everything found room.
        return count;
    }

    /// <summary>
    /// Every slot of a grid in fill order: row by row, left to right, top rows first when
    /// <paramref name="topRowsFirst"/>, bottom rows first otherwise.
    /// </summary>
    private static IEnumerable<Slot> FillOrder(Grid grid, bool topRowsFirst)
    {
        // position counts rows in visiting order.
        for (int position = 0; position < grid.Height; position++)
        {
            // With Height 4, bottom-first visits rows 3, 2, 1, 0.
            int row = topRowsFirst ? position : grid.Height - 1 - position;
            for (int column = 0; column < grid.Width; column++)
                yield return new Slot(column, row);
        }
    }
}
