/*
 * Runs the ZIM.Rules operations on plain Grid values, with no game objects. Each operation's
 * result is applied with ApplyTo to an Inventories pair, which yields the new player and container
 * grids to check.
 */
using System.Collections.Generic;
using Xunit;
using ZIM.Rules;

/// <summary>The rules' branches that the bulk actions and the trash rest on, on plain grids.</summary>
public class RulesTests
{
    /// <summary>
    /// The stack's kind doubles as its name, with a default maximum of 50 and no pin.
    /// </summary>
    private static Stack S(string kind, int count, int max = 50, bool pinned = false) => new Stack(kind, kind, count, max, pinned);

    private static string At(Grid grid, int x, int y) => grid.At(new Slot(x, y))?.ToString();

    [Fact]
    public void Quick_stack_follows_reservations_and_never_moves_unstackable_items()
    {
        // Stone goes to its reserved chest slot, and the Sword, with a maximum of 1, never moves.
        // The Wood stays because its reserved slot is taken by the chest's Sword.
        var player = new Grid(3, 2).With(new Slot(0, 1), S("Stone", 10)).With(new Slot(1, 1), S("Sword", 1, max: 1)).With(new Slot(2, 1), S("Wood", 5));
        var chest = new Grid(2, 1).WithReservation(new Slot(0, 0), "Stone").WithReservation(new Slot(1, 0), "Wood").With(new Slot(1, 0), S("Sword", 1, max: 1));
        var after = InventoryOperations.QuickStack(new Inventories(player, chest), false).ApplyTo(new Inventories(player, chest));
        Assert.Equal("Stone x10", At(after.Container, 0, 0));
        Assert.Equal("Sword x1", At(after.Player, 1, 1));
        Assert.Equal("Wood x5", At(after.Player, 2, 1));
    }

    [Fact]
    public void Restock_fills_reserved_empty_slots_from_unpinned_stacks_only()
    {
        // The pinned 20 Arrow stays, the unpinned 30 fill the reserved empty slot, and the
        // unreserved slot (1,1) stays empty.
        var player = new Grid(2, 2).WithReservation(new Slot(0, 1), "Arrow");
        var chest = new Grid(2, 1).With(new Slot(0, 0), S("Arrow", 20, pinned: true)).With(new Slot(1, 0), S("Arrow", 30));
        var after = InventoryOperations.Restock(new Inventories(player, chest)).ApplyTo(new Inventories(player, chest));
        Assert.Equal("Arrow x30", At(after.Player, 0, 1));
        Assert.Equal("Arrow x20", At(after.Container, 0, 0));
        Assert.Null(At(after.Player, 1, 1));
    }

    [Fact]
    public void Sort_merges_up_to_the_maximum_and_gives_reserved_slots_to_their_kind()
    {
        // Under ordinal order Axe sorts before Wood. The 60 Wood merge into a full 50, which takes
        // the reserved slot (2,0), and the remaining 10 fill (1,0).
        var chest = new Grid(3, 1).With(new Slot(0, 0), S("Wood", 30)).With(new Slot(1, 0), S("Wood", 30)).With(new Slot(2, 0), S("Axe", 1, max: 1))
            .WithReservation(new Slot(2, 0), "Wood");
        var order = Comparer<Stack>.Create((a, b) => string.CompareOrdinal(a.Kind, b.Kind));
        var after = InventoryOperations.Sort(new Inventories(new Grid(1, 1), chest), InventoryId.Container, order, new SortOptions())
            .ApplyTo(new Inventories(new Grid(1, 1), chest));
        Assert.Equal("Wood x50", At(after.Container, 2, 0));
        Assert.Equal("Axe x1", At(after.Container, 0, 0));
        Assert.Equal("Wood x10", At(after.Container, 1, 0));
    }

    [Fact]
    public void Trashing_half_rounds_up_and_one_leaves_the_rest_held()
    {
        // Halving 7 destroys 4 (rounded up) and leaves 3 held; One destroys a single item and
        // leaves 6, and Full destroys all 7.
        Assert.Equal((4, 3), (InventoryOperations.Trash(7, Quantity.Half).Destroyed, InventoryOperations.Trash(7, Quantity.Half).StillHeld));
        Assert.Equal(6, InventoryOperations.Trash(7, Quantity.One).StillHeld);
        Assert.Equal(7, InventoryOperations.Trash(7, Quantity.Full).Destroyed);
    }
}
