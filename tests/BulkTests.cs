/*
 * Drives the bulk actions through the keys and buttons the runner presses: quick stack, restock,
 * sort, auto sort, store all and take all. Each test starts from the world InWorld builds, with
 * the window open on the chest. It checks slots with At and the hud with LastMessage, then usually
 * changes one setting through host.Set and repeats the action to show that setting's effect.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BulkTests : InWorld
{
    /// <summary>
    /// Null until any message has been shown, because LastOrDefault returns null on an empty list.
    /// </summary>
    private string LastMessage() => MessageHud.instance.m_messages.LastOrDefault();

    [Fact]
    public void Quick_stack_key_fills_the_open_chest_skips_the_hotbar_and_trophies_follow_per_setting()
    {
        // This extra Wood lies on the hotbar row, and the assertions expect it untouched while the
        // Wood at (0,1) merges into the chest's Wood stack at (0,0).
        Host.Put(Bag, "Wood", 5, 2, 0);
        host.Tap(KeyCode.P);
        Assert.Null(At(Bag, 0, 1));
        Assert.Equal("Wood x5", At(Bag, 2, 0));
        Assert.Equal("Wood x40", At(Chest, 0, 0));
        Assert.Equal("Stone x20", At(Bag, 1, 1));
        Assert.Equal("BoarTrophy x1", At(Bag, 4, 1));
        Assert.Contains("3", LastMessage());

        // The BoarTrophy that stayed at (4,1) on the first tap is expected to move once trophies
        // stack together.
        host.Set("Stack All Trophies Together", "true");
        host.Tap(KeyCode.P);
        Assert.Null(At(Bag, 4, 1));
    }

    [Fact]
    public void Quick_stack_without_a_window_reaches_chests_in_range_only()
    {
        host.Close();
        // A range of 0 with no window open reaches no chest, so the Stone stays and the hud shows
        // the NothingMoved text.
        host.Set("Range", "0");
        host.Tap(KeyCode.P);
        Assert.Equal("Stone x20", At(Bag, 1, 1));
        Assert.Equal(ZIM.ZIMText.Get("NothingMoved"), LastMessage());

        // At range 10 both chests are reached: the nearby chest takes the bag's Stone and the main
        // chest takes the Wood, ending at 40.
        host.Set("Range", "10");
        host.Tap(KeyCode.P);
        Assert.Null(At(Bag, 1, 1));
        Assert.Equal("Stone x25", At(host.NearbyChest.GetInventory(), 0, 0));
        Assert.Equal("Wood x40", At(Chest, 0, 0));
    }

    [Fact]
    public void Holding_use_on_a_chest_quick_stacks_into_it_counting_each_stack_once_and_a_plain_use_opens_it()
    {
        host.Close();
        host.DropNear("Wood", 45);
        // Passing true means a held use, which quick stacks into this chest without opening the
        // window; the result message is expected to carry the counts 4 and 1.
        host.Use(host.Chest, true);
        Assert.False(InventoryGui.IsVisible());
        Assert.Equal("Wood x50", At(Chest, 0, 0));
        Assert.Equal("Stone x20", At(Bag, 1, 1));
        Assert.Equal(string.Format(ZIM.ZIMText.Get("QuickStackResult"), 4, 1), LastMessage());

        // A plain use opens the window, making this chest the gui's current container.
        host.Use(host.Chest, false);
        Assert.Same(host.Chest, host.Gui.m_currentContainer);
    }

    [Fact]
    public void Restock_key_tops_up_ammo_and_consumables_and_everything_when_allowed()
    {
        // With the default limit, restock tops up Arrow and Mead from the chest and leaves the
        // Wood at 30.
        host.Tap(KeyCode.L);
        Assert.Equal("Arrow x60", At(Bag, 2, 1));
        Assert.Equal("Mead x7", At(Bag, 3, 1));
        Assert.Equal("Wood x30", At(Bag, 0, 1));

        // Lifting the limit lets the same key also take the chest's Wood, bringing the bag's stack
        // from 30 to 40.
        host.Set("Only Ammo and Consumables", "false");
        host.Tap(KeyCode.L);
        Assert.Equal("Wood x40", At(Bag, 0, 1));
    }

    [Fact]
    public void Sort_key_merges_the_player_grid_below_the_hotbar_by_the_chosen_order()
    {
        host.Close();
        // The bag's Stone (20) and this 5 are expected to merge into one stack of 25 on row 3,
        // while the hotbar's Sword and Axe stay in place.
        Host.Put(Bag, "Stone", 5, 6, 2);
        host.Tap(KeyCode.O);
        Assert.Equal("Sword x1", At(Bag, 0, 0));
        Assert.Equal("Axe x1", At(Bag, 1, 0));
        var sorted = Enumerable.Range(0, 8).Select(x => At(Bag, x, 3)).Where(s => s != null).ToList();
        Assert.Equal(new[] { "Stone x25", "Wood x30", "Mead x2", "Arrow x40", "BoarTrophy x1" }, sorted);

        // Descending order reverses the row, so the trophy that came last now comes first at
        // (0,3).
        host.Set("Ascending Order", "false");
        host.Tap(KeyCode.O);
        Assert.Equal("BoarTrophy x1", At(Bag, 0, 3));
    }

    [Fact]
    public void Auto_sort_sorts_the_chest_when_it_opens()
    {
        // Together with the chest's 10 Wood at (0,0), reopening under Auto Sort merges these 5
        // into one stack of 15 on the chest's bottom row.
        Host.Put(Chest, "Wood", 5, 4, 0);
        host.Set("Auto Sort", "Both");
        host.Close();
        host.Open(host.Chest);
        Assert.Equal("Wood x15", At(Chest, 0, 3));
    }

    [Fact]
    public void Store_all_keeps_the_hotbar_and_take_all_empties_the_chest_only_while_it_is_open()
    {
        Assert.True(host.Click("Container/ZIMStoreAllButton"));
        Assert.Equal("Stone x20", At(Chest, 0, 3));
        Assert.Null(At(Bag, 0, 1));
        Assert.Equal("Axe x1", At(Bag, 1, 0));

        // Once the window is closed, T leaves the chest untouched; take all only acts while the
        // chest's window is open.
        host.Set("Take All", "T");
        host.Close();
        host.Tap(KeyCode.T);
        Assert.Equal("Stone x20", At(Chest, 0, 3));
        host.Open(host.Chest);
        host.Tap(KeyCode.T);
        Assert.Empty(Chest.m_inventory);
    }
}
