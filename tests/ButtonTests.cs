/*
 * Checks the window's buttons: which ones exist under the current settings and context, that none
 * overlap within a panel, and what controller hints and gamepad actions they carry. Buttons are
 * named as "Panel/Name" paths through Host.NameOf. Gamepad input goes through ZInput, whose state
 * the tests set directly.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ButtonTests : InWorld
{
    /// <summary>
    /// Single throws unless exactly one button has this name, so a missing or doubled button fails
    /// the test here.
    /// </summary>
    private string[] Hints(string button) => Host.HintsOf(host.Buttons().Single(b => Host.NameOf(b) == button));

    private static string Text(string binding) => ZIM.ZIMText.Get("ControllerHint" + binding);

    private Vector2i Selected() => host.Gui.m_playerGrid.m_selected;

    /// <summary>
    /// Press adds the name to both held and down, and Release removes it only from held. During the
    /// frame that follows, GetButtonDown is therefore true for the name and GetButton is false.
    /// </summary>
    private void GamepadTap(string button)
    {
        ZInput.Press(button);
        ZInput.Release(button);
        host.Frame();
    }

    // No two buttons of one panel overlap (places are lower left corners).
    private void AssertEachHasItsOwnPlace()
    {
        var placed = host.Buttons().Select(b => (name: Host.NameOf(b), rect: Host.PlaceOf(b))).ToList();
        // Two rectangles overlap when each one's left edge lies left of the other's right edge and
        // the same holds for bottom and top. Buttons are compared only with others whose path
        // starts with the same panel, the part before the first '/'. The comparisons are strict,
        // so edges that merely touch pass: a button at x 0 with width 10 and one at x 10 give 10 <
        // 10, which is false.
        foreach (var (a, ra) in placed)
            foreach (var (b, rb) in placed.Where(p => p.name != a && p.name.Split('/')[0] == a.Split('/')[0]))
                Assert.False(ra.anchoredPosition.x < rb.anchoredPosition.x + rb.sizeDelta.x && rb.anchoredPosition.x < ra.anchoredPosition.x + ra.sizeDelta.x
                    && ra.anchoredPosition.y < rb.anchoredPosition.y + rb.sizeDelta.y && rb.anchoredPosition.y < ra.anchoredPosition.y + ra.sizeDelta.y, a + " covers " + b);
    }

    [Fact]
    public void Changing_button_settings_rebuilds_the_buttons_each_at_its_own_place_and_a_change_while_closed_holds()
    {
        AssertEachHasItsOwnPlace();
        host.Set("Hide Base Game Place Stacks Button", "false");
        AssertEachHasItsOwnPlace();
        // Two of these changes are made with the window open; the trash change comes while it is
        // closed. After reopening, the expected list lacks quick stack, store all and the trash,
        // with the player panel's sort button first.
        host.Set("04 - Quick Stack/Buttons Shown", "Disabled");
        host.Set("Show Store All Button", "false");
        host.Close();
        host.Set("Show Trash Can", "false");
        host.Open(host.Chest);
        Assert.Equal(new[] { "Player/ZIMSortButton", "Container/TakeAll", "Container/StackAll", "Container/ZIMRestockButton", "Container/ZIMSortButton" }, ButtonNames());

        // A change made while the window is open rebuilds the buttons at once, and the rebuilt
        // sort button still works: the chest's 10 Wood moves to (0,3).
        host.Set("Show Trash Can", "true");
        Assert.Contains("Player/Trash", ButtonNames());
        Assert.True(host.Click("Container/ZIMSortButton"));
        Assert.Equal("Wood x10", At(Chest, 0, 3));
    }

    [Fact]
    public void Inventory_buttons_that_depend_on_context_show_without_a_container()
    {
        // While the chest is open the player panel has no quick stack button. Opening the window
        // with no container adds quick stack and restock, and the quick stack then reaches the
        // nearby chest, whose Stone goes from 5 to 25.
        Assert.DoesNotContain("Player/ZIMQuickStackButton", ButtonNames());
        host.Close();
        host.Open(null);
        Assert.Contains("Player/ZIMQuickStackButton", ButtonNames());
        Assert.Contains("Player/ZIMRestockButton", ButtonNames());
        Assert.True(host.Click("Player/ZIMQuickStackButton"));
        Assert.Equal("Stone x25", At(host.NearbyChest.GetInventory(), 0, 0));
    }

    [Fact]
    public void Gamepad_bindings_replace_the_hotkeys_show_their_hints_and_flag_and_trash_the_held_stack()
    {
        // With the gamepad active, one frame attaches the hints. The trash can carries two of
        // them, and the base game's TakeAll keeps its own "gamepad_hint".
        host.Set("Use Hardcoded Controller Support", "true");
        ZInput.GamepadActive = true;
        host.Frame();
        Assert.Equal(new[] { Text("Trash"), Text("Flag") }, Hints("Player/Trash"));
        Assert.Equal(new[] { Text("Sort") }, Hints("Container/ZIMSortButton"));
        Assert.Equal(new[] { Text("StoreAll") }, Hints("Container/ZIMStoreAllButton"));
        Assert.Equal(new[] { "gamepad_hint" }, Hints("Container/TakeAll"));

        // With gamepad bindings in force, the P hotkey is expected to move nothing. The dpad up
        // then sorts the chest, and the right bumper brings the chest's Wood onto the bag's 30.
        host.Tap(KeyCode.P);
        Assert.Equal("Wood x10", At(Chest, 0, 0));
        GamepadTap("JoyDPadUp");
        Assert.Equal("Wood x10", At(Chest, 0, 3));
        GamepadTap("JoyRBumper");
        Assert.Equal("Wood x40", At(Bag, 0, 1));

        // After the click holds the Stone, dpad left flags its kind and dpad down trashes the held
        // stack. The selection stays on row 0 because the dpad is bound to actions; only the left
        // stick moves it, to row 1.
        Click(false, 1, 1);
        GamepadTap("JoyDPadLeft");
        Assert.True(Flagged("Stone"));
        GamepadTap("JoyDPadDown");
        host.Frame();
        Assert.Null(Held());
        Assert.Null(At(Bag, 1, 1));
        Assert.Equal(0, Selected().y);
        GamepadTap("JoyLStickDown");
        Assert.Equal(1, Selected().y);
    }

    [Fact]
    public void With_slot_movement_the_dpad_moves_the_selection_and_carries_no_bindings_and_no_hint()
    {
        host.Set("Use Hardcoded Controller Support", "true");
        // With slot movement chosen, the trash and sort buttons carry no hints and restock keeps
        // its own. Dpad up no longer sorts, and dpad down moves the selection while the Stone
        // stays held.
        host.Set("DPad Usage in Inventory Grid", "InventorySlotMovement");
        ZInput.GamepadActive = true;
        host.Frame();
        Assert.Empty(Hints("Player/Trash"));
        Assert.Empty(Hints("Container/ZIMSortButton"));
        Assert.Equal(new[] { Text("Restock") }, Hints("Container/ZIMRestockButton"));
        GamepadTap("JoyDPadUp");
        Assert.Equal("Wood x10", At(Chest, 0, 0));
        Click(false, 1, 1);
        GamepadTap("JoyDPadDown");
        Assert.Equal(1, Selected().y);
        Assert.Equal("Stone x20", Held());
        Assert.DoesNotContain("win_bkg/Button_ok", ButtonNames());
        host.Tap(KeyCode.Mouse0);
        GamepadTap("JoyRStick");
        Assert.Equal("Stone x20", At(Chest, 0, 3));
    }
}
