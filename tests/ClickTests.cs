/*
 * Drives mouse clicks, held clicks and drags over the bag and the chest, and checks moves, splits,
 * pins, reservations and what the redraw shows. Click from InWorld holds the given modifier keys
 * around a single tap, and its container flag picks the chest grid instead of the bag.
 * Reservations are read back from the chest's ZDO string "ZIM.Reservations", written as "x,y=Kind"
 * lines joined by newlines.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ClickTests : InWorld
{
    [Fact]
    public void Half_modifier_takes_half_and_drops_it_in_an_empty_slot()
    {
        // The control modifier takes half, so 30 becomes 15 held and 15 left; a click on an empty
        // slot then sets down all that is held.
        Click(false, 0, 1, KeyCode.LeftControl);
        Assert.Equal("Wood x15", Held());
        Click(false, 5, 2);
        Assert.Equal("Wood x15", At(Bag, 0, 1));
        Assert.Equal("Wood x15", At(Bag, 5, 2));
        Assert.Null(Held());
    }

    [Fact]
    public void Single_item_onto_a_different_kind_does_nothing_but_a_whole_stack_swaps()
    {
        // A single Wood held over the Stone changes nothing. The next clicks on the source leave
        // the whole Wood stack held, and setting it on the Stone swaps the two.
        Click(false, 0, 1, KeyCode.LeftAlt);
        Click(false, 1, 1);
        Assert.Equal("Wood x30", At(Bag, 0, 1));
        Assert.Equal("Stone x20", At(Bag, 1, 1));
        Click(false, 0, 1);
        Click(false, 0, 1);
        Click(false, 1, 1);
        Assert.Equal("Wood x30", At(Bag, 1, 1));
        Assert.Equal("Stone x20", At(Bag, 0, 1));
    }

    [Fact]
    public void Equipped_item_moved_stays_equipped_and_a_quest_item_stays_in_the_player_inventory()
    {
        // Moving the equipped item from (0,0) to (6,0) keeps it marked as equipped.
        Click(false, 0, 0);
        Click(false, 6, 0);
        Assert.True(Bag.GetItemAt(6, 0).m_equipped);

        // A click sending the Key toward chest slot (5,3) is expected to leave that slot empty,
        // with the Key back at (7,2) in the bag.
        Host.Put(Bag, "Key", 1, 7, 2);
        Click(false, 7, 2);
        Click(true, 5, 3);
        Assert.Null(At(Chest, 5, 3));
        Assert.Equal("Key x1", At(Bag, 7, 2));
    }

    [Fact]
    public void Holding_a_single_click_repeats_faster_until_release()
    {
        // Holding the alt click takes one Wood at once and another by 0.3 s, then speeds up: 6 to
        // 9 after one second and 24 to 30 after two. After release the amount stays fixed for
        // another second.
        Input.Press(KeyCode.LeftAlt);
        host.Point(false, 0, 1);
        host.Press(KeyCode.Mouse0);
        Assert.Equal("Wood x1", Held());
        host.Wait(0.3f);
        Assert.Equal("Wood x2", Held());
        host.Wait(0.7f);
        Assert.InRange(InventoryGui.instance.m_dragAmount, 6, 9);
        // From the 75 ms interval on, a 100 ms frame has more than one step due, and each is taken.
        host.Wait(1f);
        int afterTwoSeconds = InventoryGui.instance.m_dragAmount;
        Assert.InRange(afterTwoSeconds, 24, 30);
        host.Release(KeyCode.Mouse0);
        Input.Release(KeyCode.LeftAlt);
        host.Wait(1f);
        Assert.Equal(afterTwoSeconds, InventoryGui.instance.m_dragAmount);
    }

    [Fact]
    public void Leaving_the_slot_ends_the_repeat()
    {
        Input.Press(KeyCode.LeftAlt);
        host.Point(false, 0, 1);
        host.Press(KeyCode.Mouse0);
        // Moving the pointer off the pressed slot stops the repeat, so only the first single Wood
        // remains held.
        host.Point(false, 5, 2);
        host.Wait(1f);
        host.Release(KeyCode.Mouse0);
        Input.Release(KeyCode.LeftAlt);
        Assert.Equal("Wood x1", Held());
    }

    [Fact]
    public void Transfer_click_then_drag_moves_each_crossed_stack_to_the_container()
    {
        // A shift press followed by a drag transfers every stack the pointer crosses. The Wood
        // merges onto the chest's 10 and the Arrow onto its stack at (1,0). The Stone has no
        // matching chest stack, so the test checks only that it arrived somewhere.
        Input.Press(KeyCode.LeftShift);
        host.Point(false, 0, 1);
        host.Press(KeyCode.Mouse0);
        host.Point(false, 2, 1);
        host.Frame();
        host.Release(KeyCode.Mouse0);
        Input.Release(KeyCode.LeftShift);
        Assert.Null(At(Bag, 0, 1));
        Assert.Null(At(Bag, 1, 1));
        Assert.Null(At(Bag, 2, 1));
        Assert.Equal("Wood x40", At(Chest, 0, 0));
        Assert.Equal("Arrow x60", At(Chest, 1, 0));
        Assert.Contains(Chest.m_inventory, i => i.m_shared.m_name == "Stone" && i.m_stack == 20);
    }

    [Fact]
    public void Pin_stroke_pins_each_slot_and_a_held_stack_reserves_an_empty_container_slot()
    {
        // A middle-button drag pins each slot it crosses, and a single middle click on a pinned
        // slot unpins it again.
        host.Point(false, 2, 1);
        host.Press(KeyCode.Mouse2);
        host.Point(false, 3, 1);
        host.Frame();
        host.Release(KeyCode.Mouse2);
        Assert.True(ZIM.Pins.IsPinned(Bag.GetItemAt(2, 1)));
        Assert.True(ZIM.Pins.IsPinned(Bag.GetItemAt(3, 1)));
        MiddleClick(false, 2, 1);
        Assert.False(ZIM.Pins.IsPinned(Bag.GetItemAt(2, 1)));

        // While the chest item from (2,0) is held, a middle click on the empty chest slot (5,3)
        // reserves that slot for its kind, Mead.
        Click(true, 2, 0);
        MiddleClick(true, 5, 3);
        Assert.Equal("5,3=Mead", host.Chest.m_nview.GetZDO().GetString("ZIM.Reservations"));
    }

    [Fact]
    public void A_reservation_made_on_a_container_another_client_owns_reaches_the_owner_by_rpc()
    {
        // After these steps host.Chest is a view that does not own the shared ZDO, while ownerCopy
        // owns it and already holds one reservation. InvokeRPC delivers only to owning views of
        // the same ZDO, so the new reservation reaches ownerCopy's handler and is appended after
        // the existing line.
        var ownerCopy = host.NewChest(new Vector3(1, 0, 0));
        ownerCopy.m_nview.m_zdo = host.Chest.m_nview.m_zdo;
        host.Chest.m_nview.m_owner = false;
        host.Chest.m_nview.m_zdo = new ZDO();
        ownerCopy.m_nview.m_zdo.Set("ZIM.Reservations", "0,3=Wood");
        host.Chest.m_nview.m_zdo = ownerCopy.m_nview.m_zdo;

        Click(true, 2, 0);
        MiddleClick(true, 5, 3);
        Assert.Equal("0,3=Wood\n5,3=Mead", ownerCopy.m_nview.GetZDO().GetString("ZIM.Reservations"));
    }

    [Fact]
    public void Pickup_fills_a_reserved_slot_first_and_follows_the_fill_order()
    {
        // The chest item from (3,0) is held while bag slot (6,3) is reserved, and is then put
        // back. A dropped DeerTrophy is expected to go to that reserved slot rather than the first
        // free one.
        Click(true, 3, 0);
        MiddleClick(false, 6, 3);
        Click(true, 3, 0);
        host.DropNear("DeerTrophy", 1);
        Assert.Equal("DeerTrophy x1", At(Bag, 6, 3));

        // With the TopDown fill order, Resin is expected at (2,0).
        host.Set("Everything Else", "TopDown");
        host.DropNear("Resin", 5);
        Assert.Equal("Resin x5", At(Bag, 2, 0));
    }

    [Fact]
    public void Strict_reservations_keep_other_items_out_and_give_way_lets_them_in()
    {
        // Every empty bag slot except (7,3) is filled with Keys, which leaves the slot about to be
        // reserved as the only free space.
        for (int y = 0; y < 4; y++)
            for (int x = 0; x < 8; x++)
                if (Bag.GetItemAt(x, y) == null && !(x == 7 && y == 3)) Host.Put(Bag, "Key", 1, x, y);
        Click(false, 3, 1);
        MiddleClick(false, 7, 3);
        Click(false, 3, 1);
        host.DropNear("Resin", 5);
        Assert.Null(At(Bag, 7, 3));

        // The drop that was refused stays on the ground, so calling AutoPickup directly after
        // turning off blocking puts it into the reserved slot.
        host.Set("Reservations Block Other Items", "false");
        host.Player.AutoPickup(0.1f);
        Assert.Equal("Resin x5", At(Bag, 7, 3));
    }

    [Fact]
    public void A_dropped_pinned_item_and_the_split_off_part_are_unpinned()
    {
        // Pinned Wood at (0,1) is halved into (5,2), 15 and 15, and then halved again: 8 are held
        // and dropped, and 7 stay. The original slot keeps its pin, while the split at (5,2) and
        // the dropped 8 are unpinned.
        MiddleClick(false, 0, 1);
        Click(false, 0, 1, KeyCode.LeftControl);
        Click(false, 5, 2);
        Click(false, 0, 1, KeyCode.LeftControl);
        host.Drop();
        Assert.True(ZIM.Pins.IsPinned(Bag.GetItemAt(0, 1)));
        Assert.False(ZIM.Pins.IsPinned(Bag.GetItemAt(5, 2)));
        Assert.Contains("ground:\n  Wood x8\n", host.State() + "\n");
    }

    [Fact]
    public void Redraw_shows_borders_markers_the_count_left_the_hint_strip_and_the_flag_tooltip()
    {
        // A pin, a half split that leaves 15 of the stack's 50, and a reservation at (6,3) made
        // while holding Wood.
        MiddleClick(false, 2, 1);
        Click(false, 0, 1, KeyCode.LeftControl);
        MiddleClick(false, 6, 3);
        Transform Slot(int x, int y) => host.Gui.m_playerGrid.m_elements.Single(e => e.Position.x == x && e.Position.y == y).m_go.transform;
        Assert.True(Slot(2, 1).Find("queued/ZIMBorderImage").GetComponent<Image>().enabled);
        Assert.True(Slot(6, 3).Find("ZIMReservationGhost").GetComponent<Image>().enabled);
        Assert.Equal("15/50", Slot(0, 1).Find("amount").GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.Contains("Half Stack", host.Gui.m_player.Find("ZIMHintStrip").GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text);

        // Flagging the Stone's kind as trash adds the flagged text to its tooltip.
        ZIM.UserConfig.GetPlayerConfig(1).ToggleItemNameTrashFlagging(Bag.GetItemAt(1, 1).m_shared);
        var stone = Bag.GetItemAt(1, 1);
        Assert.Contains(ZIM.ZIMText.Get("TrashFlaggedItemTooltip"), ItemDrop.ItemData.GetTooltip(stone, 1, false, 0));
    }
}
