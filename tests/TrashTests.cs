/*
 * Drives the trash button, the Delete key and flag mode through simulated clicks, key taps and
 * config changes. It then reads stack texts at bag grid positions to check what was destroyed,
 * kept or picked up.
 */
using System.IO;
using UnityEngine;
using Xunit;
using ZIM;

public class TrashTests : InWorld
{
    /// <summary>
    /// Delete turns flag mode on, clicking column 1, row 1 flags Stone, and a second Delete lets
    /// the following clicks pick stacks up again.
    /// </summary>
    private void FlagStone()
    {
        host.Tap(KeyCode.Delete);
        Click(false, 1, 1);
        host.Tap(KeyCode.Delete);
    }

    [Fact]
    public void Trash_can_with_the_single_modifier_destroys_one_of_the_held_stack_after_confirming()
    {
        // With LeftAlt held while clicking the trash button, only one Wood goes, and the count
        // stays at 30 until OK confirms.
        Click(false, 0, 1);
        Input.Press(KeyCode.LeftAlt);
        Assert.True(host.Click("Player/Trash"));
        Input.Release(KeyCode.LeftAlt);
        Assert.Equal("Wood x30", At(Bag, 0, 1));
        Assert.True(host.Click("win_bkg/Button_ok"));
        Assert.Equal("Wood x29", At(Bag, 0, 1));
    }

    [Fact]
    public void Cancelling_the_trash_key_dialog_keeps_the_stack_and_a_flagged_stack_goes_without_asking()
    {
        Click(false, 0, 1);
        host.Tap(KeyCode.Delete);
        Assert.True(host.Click("win_bkg/Button_cancel"));
        Assert.Equal("Wood x30", At(Bag, 0, 1));

        Click(false, 0, 1);
        FlagStone();
        Click(false, 1, 1);
        host.Tap(KeyCode.Delete);
        // Without an OK button, the flagged Stone stack is destroyed at once.
        Assert.DoesNotContain("win_bkg/Button_ok", ButtonNames());
        Assert.Null(At(Bag, 1, 1));
    }

    [Fact]
    public void Quick_trash_removes_flagged_stacks_but_not_from_the_protected_hotbar()
    {
        // Row 0 holds the protected hotbar, so the flagged Stone there survives while the one at
        // (1,1) goes.
        Host.Put(Bag, "Stone", 5, 2, 0);
        FlagStone();
        Assert.True(host.Click("Player/Trash"));
        Assert.True(host.Click("win_bkg/Button_ok"));
        Assert.Null(At(Bag, 1, 1));
        Assert.Equal("Stone x5", At(Bag, 2, 0));

        // With quick trash disabled, the button removes nothing even though protection and
        // confirmation are off.
        host.Set("Enable Quick Trash", "false");
        host.Set("Protect Hotbar", "false");
        host.Set("Confirm Quick Trash", "false");
        host.Click("Player/Trash");
        Assert.Equal("Stone x5", At(Bag, 2, 0));
    }

    [Fact]
    public void Flag_mode_toggles_kinds_kept_in_a_file_and_flagged_items_are_not_auto_picked_up()
    {
        host.Tap(KeyCode.Delete);
        Assert.True(TrashModule.FlagModeOn);
        Click(false, 1, 1);
        // Two clicks on Wood flag it and then unflag it, so only Stone ends up flagged.
        Click(false, 0, 1);
        Click(false, 0, 1);
        Assert.True(Flagged("Stone"));
        Assert.False(Flagged("Wood"));
        Assert.Null(Held());
        // Flagged kinds are written to ZIM_player_1.txt in the config directory.
        Assert.Contains("Stone", File.ReadAllLines(Path.Combine(ConfigDir, "ZIM_player_1.txt")));
        // A right-click over a slot leaves flag mode.
        host.Point(false, 4, 3);
        host.Tap(KeyCode.Mouse1);
        Assert.False(TrashModule.FlagModeOn);

        host.Set("No Auto Pickup of Trash Flagged Items", "true");
        host.DropNear("Stone", 4);
        host.DropNear("Wood", 4);
        // Flagged Stone stays on the ground, while Wood is picked up: 30 + 4 = 34.
        Assert.Equal("Stone x20", At(Bag, 1, 1));
        Assert.Equal("Wood x34", At(Bag, 0, 1));
    }
}
