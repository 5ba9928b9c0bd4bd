/*
 * Binds every user setting of the add-on to the plugin's BepInEx config file and exposes the
 * resulting entries through static holder classes grouped by section. LoadConfig is the single
 * entry point: it turns off per-change saving, runs BindAll, then moves values stored under
 * retired keys onto their current keys before one final save. BindAll sets the shared section
 * field before each group, and each Key call inside it records an old-to-new key mapping that
 * CarryOverOldValues later consults. The area stacking entries are bound through ServerSync so a
 * host can enforce them, and several entries hook SettingChanged to refresh hints or buttons.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using ServerSync;

namespace ZIM;

/// <summary>
/// Has no instance members; all of its state is static and is filled by LoadConfig, so every entry
/// field below stays null until that has run.
/// </summary>
internal class ZIMConfig
{
    /// <summary>
    /// The plugin's own config file, taken over in LoadConfig; the Bind calls, CarryOverOldValues
    /// and the final Save all go through it.
    /// </summary>
    public static ConfigFile Config = null!;
    /// <summary>
    /// Section name that the next Key and Bind calls use. BindAll reassigns it before each group,
    /// so a Key call placed above its group's assignment would record its mapping under the
    /// previous section.
    /// </summary>
    private static string section = null!;

    // Every key a setting has ever had, with the key whose value it was moved to.
    private static readonly Dictionary<string, ConfigDefinition> oldKeys = new();


    /// <summary>
    /// Must run before any entry is read, since the holder fields are null until BindAll assigns
    /// them. The order of steps matters: binding first leaves the file's unmatched keys in
    /// OrphanedEntries, carrying values needs the new entries to exist, and saving last writes the
    /// file once with only current keys.
    /// </summary>
    internal static void LoadConfig(BepInEx.BaseUnityPlugin plugin)
    {
        Config = plugin.Config;
        // BepInEx saves the file on each new binding and on every setting change while this is
        // true, so turning it off here avoids dozens of writes and keeps the file from being
        // rewritten before the orphans are handled.
        Config.SaveOnConfigSet = false;

        // Fills oldKeys through its Key calls, which must happen before CarryOverOldValues reads
        // the mapping.
        BindAll(plugin);

        // BindAll() re-binds the settings that still exist under their old names
        // and leaves the others orphaned, so carry the values over to their new
        // name first, then clear the orphans. They only sit in the config file
        // until the first Save(), and would otherwise show up as unused in the Configuration Manager UI.
        var orphans = AccessTools.Property(typeof(ConfigFile), "OrphanedEntries")?.GetValue(Config) as Dictionary<ConfigDefinition, string>;
        // OrphanedEntries is not public in BepInEx, so it is read by reflection; if the property
        // is absent or has another type, the null-conditional call or the cast yields null and
        // only the warning is logged.
        if (orphans == null)
        {
            // Loading still continues in this case and the Save below still runs, so the add-on
            // works with default or newly saved values.
            Helper.LogAlways("Could not find the config file's orphaned entries, so old settings stay in the file and keep no values.", DebugLevel.Warning);
        }
        else
        {
            // Must come before Clear, because the orphaned strings are the only copy of values
            // saved under old keys once the file is rewritten.
            CarryOverOldValues(orphans);
            // Emptying the dictionary in place is what keeps Save from writing old keys back out,
            // including orphans that matched no entry in oldKeys.
            orphans.Clear();
        }

        // One write with the merged values; any setting bound for the first time is added to the
        // file with its default here.
        Config.Save();
        // Restored so that later changes from the Configuration Manager, the server or code are
        // saved as they happen.
        Config.SaveOnConfigSet = true;
    }


    //Lets one line that moves the displayed name keep the old one as its key too.
    private static string Key(string oldKey, string name)
    {
        // Maps the old key alone, without its section, to the current section and name, so an
        // orphan matches whatever section it was saved in; a repeated oldKey would replace the
        // earlier mapping. For example, Key("AreaRange", "Range") while section is "03 - Area
        // Quick Stacking and Restocking" makes an orphan saved as AreaRange carry over to Range in
        // that section.
        oldKeys[oldKey] = new ConfigDefinition(section, name);

        // Returning the name lets the call sit inline as the key argument of Bind.
        return name;
    }


    /// <summary>
    /// Copies each orphan's raw text onto the entry its old key now maps to, letting that entry
    /// parse the text into its own type. Orphans whose key was never passed to Key, or whose target
    /// is not bound, are skipped here and later cleared with the rest.
    /// </summary>
    private static void CarryOverOldValues(Dictionary<ConfigDefinition, string> orphans)
    {
        // The loop only reads the orphans and writes to other entries, so the dictionary is not
        // changed while it is enumerated.
        foreach (KeyValuePair<ConfigDefinition, string> orphan in orphans)
        {
            // ContainsKey is checked first because the ConfigFile indexer throws for a definition
            // that was never bound.
            if (oldKeys.TryGetValue(orphan.Key.Key, out ConfigDefinition newDefinition) && Config.ContainsKey(newDefinition))
            {
                // This replaces any value the new key already had in the file, so the old key wins
                // when both are present. Text that does not parse for the entry's type is caught
                // and logged by BepInEx and the value stays as it was. Because it goes through the
                // entry's setter, a changed value can also raise the SettingChanged handlers
                // attached in BindAll.
                Config[newDefinition].SetSerializedValue(orphan.Value);
            }
        }
    }


    /// <summary>
    /// Binds every setting one section at a time, in the order they are listed; the plugin
    /// parameter is only used by the SettingChanged handlers that call ButtonRenderer.
    /// </summary>
    private static void BindAll(BaseUnityPlugin plugin)
    {
        // These four strings are reused across sections, so editing one changes every description
        // that appends it.
        const string configDescriptionHintForms = "Left and right versions of Shift, Ctrl and Alt both count.";
        const string configDescriptionHintPinnedStacks = "Pinned stacks are never moved, whatever this says.";
        const string configDescriptionHintButtonsShown = "Which of the two buttons to display. Selecting BothButDependingOnContext will hide the mini button while a container is open. The hotkey works independently.";
        const string configDescriptionHintHotkeyBehaviorWhenContainerOpen = "What to do when the hotkey is pressed while you have a container open.";

        // The numeric prefixes keep the sections in this order wherever they are sorted by name.
        // Renaming a section orphans values saved under the current names, and only keys passed to
        // Key as oldKey are carried over, because oldKeys matches on the key text.
        const string sectionKeybindings = "01 - Keybindings";
        // Set before the Bind call because Key reads it while that call's arguments are evaluated.
        section = sectionKeybindings;

        // The Ordered numbers run from 100 down to 90 through this section, higher for entries
        // bound earlier.
        ClickConfig.HalfModifierKeybind = Config.Bind(
            section,
            Key("HalfModifierKeybind", "Half Stack Modifier"),
            new KeyboardShortcut(KeyCode.LeftControl),
            ConfigurationManagerAttributes.Ordered(
                100,
                "Hold while left clicking to take, drop or (with 'Transfer Modifier') transfer half a stack, rounded up. " + configDescriptionHintForms
            )
        );

        // Only the three modifiers, Pin and Reserve, and Trash Held Item call HintStrip.Refresh
        // when rebound; the other hotkeys in this section have no handler.
        ClickConfig.HalfModifierKeybind.SettingChanged += (_, _) => HintStrip.Refresh();


        ClickConfig.OneModifierKeybind = Config.Bind(
            section,
            Key("OneModifierKeybind", "Single Item Modifier"),
            new KeyboardShortcut(KeyCode.LeftAlt),
            ConfigurationManagerAttributes.Ordered(
                99,
                "Hold while left clicking to take, drop or (with 'Transfer Modifier') transfer a single item. Keep holding the left button to repeat at an accelerating rate. " + configDescriptionHintForms
            )
        );

        ClickConfig.OneModifierKeybind.SettingChanged += (_, _) => HintStrip.Refresh();


        ClickConfig.TransferModifierKeybind = Config.Bind(
            section,
            Key("TransferModifierKeybind", "Transfer Modifier"),
            new KeyboardShortcut(KeyCode.LeftShift),
            ConfigurationManagerAttributes.Ordered(
                98,
                "Hold while left clicking a stack to move it straight into the opposite inventory while a container is open. " + configDescriptionHintForms
            )
        );

        ClickConfig.TransferModifierKeybind.SettingChanged += (_, _) => HintStrip.Refresh();


        ClickConfig.PinReserveKeybind = Config.Bind(
            section,
            Key("PinReserveKeybind", "Pin and Reserve"),
            new KeyboardShortcut(KeyCode.Mouse2),
            ConfigurationManagerAttributes.Ordered(
                97,
                "Press while hovering a slot to pin or unpin a stack, or, while holding a stack, to reserve an empty slot for it (an empty hand clears a reservation). Separate from the game's own Remove binding."
            )
        );

        ClickConfig.PinReserveKeybind.SettingChanged += (_, _) => HintStrip.Refresh();


        QuickStackConfig.QuickStackKeybind = Config.Bind(
            section,
            Key("QuickStackKeybind", "Quick Stack"),
            new KeyboardShortcut(KeyCode.P),
            ConfigurationManagerAttributes.Ordered(
                96,
                "The hotkey to start quick stacking to the current or nearby containers (depending on 'Hotkey With Container Open' in Quick Stacking)."
            )
        );


        RestockConfig.RestockKeybind = Config.Bind(
            section,
            Key("RestockKeybind", "Restock"),
            new KeyboardShortcut(KeyCode.L),
            ConfigurationManagerAttributes.Ordered(
                95,
                "The hotkey to start restocking from the current or nearby containers (depending on 'Hotkey With Container Open' in Restocking)."
            )
        );


        SortConfig.SortKeybind = Config.Bind(
            section,
            Key("SortKeybind", "Sort"),
            new KeyboardShortcut(KeyCode.O),
            ConfigurationManagerAttributes.Ordered(
                94,
                "The hotkey to sort the inventory or the current container or both (depending on 'Hotkey With Container Open' in Sorting). Sorting the player inventory never moves hotbar stacks, but tops them up from the rows below."
            )
        );


        // KeyCode.None makes the shortcut start unbound, as also for Take All, Quick Trash and the
        // controller DPad modifier.
        StoreTakeAllConfig.StoreAllKeybind = Config.Bind(
            section,
            Key("StoreAllKeybind", "Store All"),
            new KeyboardShortcut(KeyCode.None),
            ConfigurationManagerAttributes.Ordered(
                93,
                "The hotkey to use 'Store All' on the currently opened container."
            )
        );


        StoreTakeAllConfig.TakeAllKeybind = Config.Bind(
            section,
            Key("TakeAllKeybind", "Take All"),
            new KeyboardShortcut(KeyCode.None),
            ConfigurationManagerAttributes.Ordered(
                92,
                "The hotkey to use 'Take All' on the currently opened container."
            )
        );


        // Uses the same HiddenTrashingDisplay wrapper as the trashing section, nested inside
        // Ordered, as does Trash Held Item below.
        TrashConfig.QuickTrashKeybind = Config.Bind(
            section,
            Key("QuickTrashKeybind", "Quick Trash"),
            new KeyboardShortcut(KeyCode.None),
            ConfigurationManagerAttributes.Ordered(
                91,
                ConfigurationManagerAttributes.HiddenTrashingDisplay(
                    "The hotkey to perform a quick trash on the player inventory, deleting all trash flagged items."
                )
            )
        );


        TrashConfig.TrashKeybind = Config.Bind(
            section,
            Key("TrashKeybind", "Trash Held Item"),
            new KeyboardShortcut(KeyCode.Delete),
            ConfigurationManagerAttributes.Ordered(
                90,
                ConfigurationManagerAttributes.HiddenTrashingDisplay(
                    "The hotkey to trash the held stack, like clicking the trash can: all of it, one item with 'Single Item Modifier' (Alt) or half with 'Half Stack Modifier' (Ctrl). With an empty hand it turns Flag mode on: click stacks in your inventory to trash flag their kind for Quick Trash, then press it again, right-click or close the inventory to stop. On a controller, DPad left toggles the held stack's flag."
                )
            )
        );

        TrashConfig.TrashKeybind.SettingChanged += (_, _) => HintStrip.Refresh();


        const string sectionPinsReservations = "02 - Pins and Reservations";
        section = sectionPinsReservations;

        // Unity's three-argument Color sets alpha to 1, so this default and the other colors bound
        // with three arguments are opaque.
        ProtectionConfig.PinBorderColor = Config.Bind(
            section,
            Key("PinBorderColor", "Pin Border Color"),
            new Color(0.2f, 0.6f, 1f),
            "Color of the border around pinned stacks."
        );


        ProtectionConfig.ReservationsBlockOtherItems = Config.Bind(
            section,
            Key("ReservationsBlockOtherItems", "Reservations Block Other Items"),
            true,
            "Whether slots reserved for one item stay closed to everything else, so the inventory counts as full once only they are left. When off, pickups, Transfer and Transfer All use them as a last resort. Dropping a stack there by hand always works."
        );


        // AcceptableValueRange makes BepInEx clamp the value, so 0 read from the file becomes 0.05
        // and 2 becomes 1.
        ProtectionConfig.ReservationGhostOpacity = Config.Bind(
            section,
            Key("ReservationGhostOpacity", "Reserved Slot Icon Opacity"),
            0.4f,
            new ConfigDescription(
                "Opacity of the item icon shown in an empty reserved slot.",
                new AcceptableValueRange<float>(0.05f, 1f)
            )
        );


        const string sectionAreaQuickstackingAndRestocking = "03 - Area Quick Stacking and Restocking";
        section = sectionAreaQuickstackingAndRestocking;

        // Created before the BindSynced calls below, each of which takes it, so the entries of
        // this section share one sync identity. ModRequired false lets peers without the add-on
        // connect, while the two version strings are what ServerSync compares between peers that
        // have it.
        AreaConfig.AreaStackRestockServerSync = new ConfigSync("zim.valheim")
        {
            DisplayName = "ZIM for Valheim",
            CurrentVersion = "0.3.0",
            MinimumRequiredVersion = "0.3.0",
            ModRequired = false,
        };


        // Bound through ServerSyncWrapper instead of Config.Bind, as is every entry in this
        // section; no entry in another section is synced.
        AreaConfig.AllowAreaStackingInMultiplayer = ServerSyncWrapper.BindSynced(
            Config,
            AreaConfig.AreaStackRestockServerSync,
            section,
            Key("AllowAreaStackingInMultiplayer", "Allow in Multiplayer"),
            true,
            ConfigurationManagerAttributes.MUCSettingDisplay(
                "Whether nearby Quick Stack and nearby Restock work in multiplayer while 'Multi User Chest' is not installed. Without it, another player using the same container at the same moment can lose or duplicate items in it; 'Multi User Chest' removes this risk. Containers someone has open and ship containers are always skipped. Singleplayer is never affected."
            )
        );

        // Multiplayer permission and range both affect the nearby buttons, so a change to either
        // notifies ButtonRenderer.
        AreaConfig.AllowAreaStackingInMultiplayer.SettingChanged += (_, _) => ButtonRenderer.OnButtonRelevantSettingChanged(plugin);


        AreaConfig.AllowAreaStackingToNonPhysicalContainers = ServerSyncWrapper.BindSynced(
            Config,
            AreaConfig.AreaStackRestockServerSync,
            section,
            Key("AllowAreaStackingToNonPhysicalContainers", "Include Non-Physical Containers"), 
            true, 
            "Allow stacking to or restocking from containers without a physical piece object in the world, like backpacks."
        );


        // The only inclusion setting of this section that starts off.
        AreaConfig.AllowAreaStackingToPhysicalNonPlayerBuiltContainers = ServerSyncWrapper.BindSynced(
            Config,
            AreaConfig.AreaStackRestockServerSync,
            section,
            Key("AllowAreaStackingToPhysicalNonPlayerBuiltContainers", "Include Non-Player-Built Containers"),
            false,
            "Allow stacking to or restocking from containers like dungeon chests or probably some modded containers."
        );


        // No acceptable range is attached, so any float is stored as given, negatives included.
        AreaConfig.AreaRange = ServerSyncWrapper.BindSynced(
            Config,
            AreaConfig.AreaStackRestockServerSync,
            section,
            Key("AreaRange", "Range"),
            10f,
            "How close containers have to be for nearby Quick Stack and nearby Restock. Zero or less turns both off."
        );

        AreaConfig.AreaRange.SettingChanged += (_, _) => ButtonRenderer.OnButtonRelevantSettingChanged(plugin);


        // Bound with BindSyncLocker rather than BindSynced: this is ServerSync's locking entry,
        // which decides whether the synced values above are enforced.
        AreaConfig.ToggleAreaStackRestockConfigServerSync = ServerSyncWrapper.BindSyncLocker(
            Config,
            AreaConfig.AreaStackRestockServerSync,
            section,
            Key("ToggleAreaStackRestockConfigServerSync", "Use Server Settings"),
            true,
            "Whether the host's or server's settings in this section get applied to all other users using this mod. Does nothing if the host or server does not have this mod installed."
        );


        const string sectionQuickstacking = "04 - Quick Stacking";
        section = sectionQuickstacking;

        // Default button display differs by section: BothButDependingOnContext here and for
        // restocking, Both for sorting.
        QuickStackConfig.DisplayQuickStackButtons = Config.Bind(
            section,
            Key("DisplayQuickStackButtons", "Buttons Shown"),
            ShowTwoButtons.BothButDependingOnContext,
            configDescriptionHintButtonsShown
        );

        QuickStackConfig.DisplayQuickStackButtons.SettingChanged += (_, _) => ButtonRenderer.OnButtonRelevantSettingChanged(plugin);


        // The lambda itself is handed over rather than its result, so the force-enable check runs
        // whenever the helper calls it instead of once during binding.
        QuickStackConfig.HideBaseGamePlaceStacksButton = Config.Bind(
            section,
            Key("HideBaseGamePlaceStacksButton", "Hide Base Game Place Stacks Button"),
            true,
            ConfigurationManagerAttributes.ForceEnabledDisplay(
                () => CompatibilitySupport.HasRandyPlugin() == CompatibilitySupport.RandyStatus.EnabledWithQuickSlots,
                "Whether to hide the 'Place Stacks' button that uses the base game quick stacking logic. Modded buttons are moved automatically based on this setting. Force enabled when using 'Randy's Equipment and Quick Slot' mod."
            )
        );

        QuickStackConfig.HideBaseGamePlaceStacksButton.SettingChanged += (_, _) => ButtonRenderer.OnButtonRelevantSettingChanged(plugin);


        QuickStackConfig.QuickStackHotkeyBehaviorWhenContainerOpen = Config.Bind(
            section,
            Key("QuickStackHotkeyBehaviorWhenContainerOpen", "Hotkey With Container Open"),
            QuickStackBehavior.QuickStackOnlyToCurrentContainer,
            configDescriptionHintHotkeyBehaviorWhenContainerOpen
        );


        QuickStackConfig.ShowQuickStackResultMessage = Config.Bind(
            section,
            Key("ShowQuickStackResultMessage", "Show Result Message"),
            true,
            "Whether to show the central screen report message after quick stacking."
        );


        QuickStackConfig.QuickStackSkipsHotbar = Config.Bind(
            section,
            Key("QuickStackSkipsHotbar", "Skip Hotbar"),
            true,
            "Whether Quick Stack (the buttons, the hotkey, holding use on a container and nearby Quick Stack) leaves items in the hotbar (the top row of the player inventory) where they are. " + configDescriptionHintPinnedStacks
        );


        QuickStackConfig.QuickStackTrophiesIntoSameContainer = Config.Bind(
            section,
            Key("QuickStackTrophiesIntoSameContainer", "Stack All Trophies Together"),
            false,
            "Whether to put all types of trophies in the container if any trophy is found in that container."
        );


        const string sectionRestocking = "05 - Restocking";
        section = sectionRestocking;

        RestockConfig.DisplayRestockButtons = Config.Bind(
            section,
            Key("DisplayRestockButtons", "Buttons Shown"),
            ShowTwoButtons.BothButDependingOnContext,
            configDescriptionHintButtonsShown
        );

        RestockConfig.DisplayRestockButtons.SettingChanged += (_, _) => ButtonRenderer.OnButtonRelevantSettingChanged(plugin);


        RestockConfig.RestockHotkeyBehaviorWhenContainerOpen = Config.Bind(
            section,
            Key("RestockHotkeyBehaviorWhenContainerOpen", "Hotkey With Container Open"),
            RestockBehavior.RestockOnlyFromCurrentContainer,
            configDescriptionHintHotkeyBehaviorWhenContainerOpen
        );


        RestockConfig.RestockOnlyAmmoAndConsumables = Config.Bind(
            section,
            Key("RestockOnlyAmmoAndConsumables", "Only Ammo and Consumables"),
            true,
            "Whether restocking should only restock ammo and consumables or every stackable item (like materials)."
        );


        RestockConfig.ShowRestockResultMessage = Config.Bind(
            section,
            Key("ShowRestockResultMessage", "Show Result Message"),
            true,
            "Whether to show the central screen report message after restocking."
        );


        const string sectionStoreTakeAll = "06 - Store and Take All";
        section = sectionStoreTakeAll;

        // A method group is passed for the same reason as the lambda for the Place Stacks button:
        // the check is deferred to the helper.
        StoreTakeAllConfig.NeverMoveTakeAllButton = Config.Bind(
            section,
            Key("NeverMoveTakeAllButton", "Never Move Take All Button"),
            false,
            ConfigurationManagerAttributes.ForceEnabledDisplay(
                CompatibilitySupport.ShouldBlockChangesToTakeAllButtonDueToPlugin,
                "Disallows my mod from moving the 'Take All' button. Enable for compatibility with other mods (when certain mods are detected, this setting is force enabled). If it was already moved, then you need to log out and back in (since I don't even allow to reset the position, since I don't know if that position is valid with your installed mods)."
            )
        );


        StoreTakeAllConfig.DisplayStoreAllButton = Config.Bind(
            section,
            Key("DisplayStoreAllButton", "Show Store All Button"),
            true,
            "Whether to display the 'Store All' button in containers."
        );

        StoreTakeAllConfig.DisplayStoreAllButton.SettingChanged += (_, _) => ButtonRenderer.OnButtonRelevantSettingChanged(plugin);


        StoreTakeAllConfig.StoreAllSkipsHotbar = Config.Bind(
            section,
            Key("StoreAllSkipsHotbar", "Store All Skips Hotbar"),
            true,
            "Whether Store All leaves items in the hotbar (the top row of the player inventory) where they are. " + configDescriptionHintPinnedStacks
        );


        const string sectionFillOrder = "07 - Fill Order";
        section = sectionFillOrder;

        const string fillOrderNote = "Applies game-wide: pickups, Take All, crafting output and ZIM's Sort. Slots reserved for an item still get that item first.";

        // The defaults split the categories: BottomUp for everything else and TopDown for weapons
        // and tools, which PrefersTopRows turns into false and true.
        FillOrderConfig.FillOrderEverythingElse = Config.Bind(
            section,
            Key("FillOrderEverythingElse", "Everything Else"),
            FillOrder.BottomUp,
            "Where every item that isn't a weapon or tool looks for an empty slot: from the top row down, or from the bottom row up (the base game's choice). " + fillOrderNote
        );


        FillOrderConfig.FillOrderWeaponsAndTools = Config.Bind(
            section,
            Key("FillOrderWeaponsAndTools", "Weapons and Tools"),
            FillOrder.TopDown,
            "Where weapons and tools look for an empty slot: from the top row down, towards the hotbar (the base game's choice), or from the bottom row up. Weapons and tools are what the base game counts as such: one-handed and two-handed weapons, bows, torches, tools, shields, utility items, trinkets and misc items. " + fillOrderNote
        );


        const string sectionSorting = "08 - Sorting";
        section = sectionSorting;

        SortConfig.SortInAscendingOrder = Config.Bind(
            section,
            Key("SortInAscendingOrder", "Ascending Order"),
            true,
            "Whether the current first sort criteria should be used in ascending or descending order."
        );


        SortConfig.AutoSort = Config.Bind(
            section,
            Key("AutoSort", "Auto Sort"),
            AutoSortBehavior.Never,
            "Automatically let the mod sort the player inventory every time you open it, as well as every container you open. This respects your other sorting config options."
        );


        SortConfig.DisplaySortButtons = Config.Bind(
            section,
            Key("DisplaySortButtons", "Buttons Shown"),
            ShowTwoButtons.Both,
            configDescriptionHintButtonsShown
        );

        SortConfig.DisplaySortButtons.SettingChanged += (_, _) => ButtonRenderer.OnButtonRelevantSettingChanged(plugin);


        SortConfig.SortHotkeyBehaviorWhenContainerOpen = Config.Bind(
            section,
            Key("SortHotkeyBehaviorWhenContainerOpen", "Hotkey With Container Open"),
            SortBehavior.OnlySortContainer,
            configDescriptionHintHotkeyBehaviorWhenContainerOpen
        );


        SortConfig.SortMergesStacks = Config.Bind(
            section,
            Key("SortMergesStacks", "Merge Stacks"),
            true,
            "Whether to merge stacks after sorting or keep them as separate non full stacks."
        );


        SortConfig.SortCriteria = Config.Bind(
            section,
            Key("SortCriteria", "Sort By"),
            SortCriteriaEnum.Type,
            "The sort criteria the sort button uses. Ties are broken by internal name, quality and stack size."
        );


        const string sectionTrashing = "09 - Trashing";
        section = sectionTrashing;

        TrashConfig.ShowConfirmDialogForQuickTrash = Config.Bind(
            section,
            Key("ShowConfirmDialogForQuickTrash", "Confirm Quick Trash"),
            true,
            ConfigurationManagerAttributes.HiddenTrashingDisplay(
                "Whether to show a confirmation dialog while doing a quick trash."
            )
        );
        

        TrashConfig.ShowConfirmDialogForNormalItem = Config.Bind(
            section,
            Key("ShowConfirmDialogForNormalItem", "Confirm Trashing"),
            ShowConfirmDialogOption.WhenNotTrashFlagged,
            ConfigurationManagerAttributes.HiddenTrashingDisplay(
                "When to show a confirmation dialog while doing a non quick trash."
            )
        );


        TrashConfig.EnableQuickTrash = Config.Bind(
            section,
            Key("EnableQuickTrash", "Enable Quick Trash"),
            true,
            ConfigurationManagerAttributes.HiddenTrashingDisplay(
                "Whether quick trashing can be called with the hotkey or be clicking on the trash can while not holding anything."
            )
        );


        TrashConfig.PreventAutoPickupOfTrashFlaggedItems = Config.Bind(
            section,
            Key("PreventAutoPickupOfTrashFlaggedItems", "No Auto Pickup of Trash Flagged Items"),
            false,
            ConfigurationManagerAttributes.HiddenTrashingDisplay(
                "Whether a trash flagged item should additionally no longer be automatically picked up in the world by walking near it. It can still be manually picked up by using the interact button."
            )
        );


        TrashConfig.PreventTrashForHotbar = Config.Bind(
            section,
            Key("PreventTrashForHotbar", "Protect Hotbar"),
            true,
            ConfigurationManagerAttributes.HiddenTrashingDisplay(
                "Whether Quick Trash skips the hotbar (the top row of the player inventory). A stack you pick up from the hotbar can always be trashed on purpose."
            )
        );


        TrashConfig.DisplayTooltipHint = Config.Bind(
            section,
            Key("DisplayTooltipHint", "Show Tooltip Hint"),
            true,
            ConfigurationManagerAttributes.HiddenTrashingDisplay(
                "Whether to add a line to the item tooltip of a trash flagged item."
            )
        );


        // The only trashing entry wrapped in TrashingCategoryHideNotificationDisplay instead of
        // HiddenTrashingDisplay.
        TrashConfig.DisplayTrashCanUI = Config.Bind(
            section,
            Key("DisplayTrashCanUI", "Show Trash Can"),
            true,
            ConfigurationManagerAttributes.TrashingCategoryHideNotificationDisplay(
                "Whether to display the trash can UI element. Hotkeys work independently."
            )
        );

        // Passes true as an extra argument, unlike every other ButtonRenderer handler bound here.
        TrashConfig.DisplayTrashCanUI.SettingChanged += (_, _) => ButtonRenderer.OnButtonRelevantSettingChanged(plugin, true);


        TrashConfig.BorderColorTrashFlaggedItem = Config.Bind(
            section,
            Key("BorderColorTrashFlaggedItem", "Trash Flag Border Color"),
            new Color(0.5f, 0f, 0f),
            ConfigurationManagerAttributes.HiddenTrashingDisplay(
                "Color of the border for slots containing trash flagged items."
            )
        );


        TrashConfig.TrashLabelColor = Config.Bind(
            section,
            Key("TrashLabelColor", "Trash Label Color"),
            new Color(1, 0.8482759f, 0),
            ConfigurationManagerAttributes.HiddenTrashingDisplay(
                "The color of the text below the trash can in the player inventory."
            )
        );


        const string sectionController = "10 - Controller";
        section = sectionController;

        // Interpolating the enum member prints its name, so the description names the option
        // exactly as it appears in the setting's value list; the debug description does the same.
        ControllerConfig.ControllerDPadUsageModifierKeybind = Config.Bind(
            section,
            Key("ControllerDPadUsageModifierKeybind", "Controller DPad Modifier"),
            new KeyboardShortcut(KeyCode.None),
            $"When 'DPad Usage in Inventory Grid' is set to {DPadUsage.KeybindsWhileHoldingModifierKey}, then holding this prevents slot movement in the inventory grid with the DPad."
        );


        ControllerConfig.ControllerDPadUsageInInventoryGrid = Config.Bind(
            section,
            Key("ControllerDPadUsageInInventoryGrid", "DPad Usage in Inventory Grid"),
            DPadUsage.Keybinds,
            "In the base game the DPad and the left stick are both used for slot movement inside the inventory grid. This allows you to exclude the DPad from this to get more keys for keybinds."
        );


        ControllerConfig.RemoveControllerButtonHintFromTakeAllButton = Config.Bind(
            section,
            Key("RemoveControllerButtonHintFromTakeAllButton", "Hide Take All Button Hint"),
            false,
            "Remove the button hint from the 'Take All' button while using a controller for consistency. Especially useful when using the 'Take All' keybind."
        );

        ControllerConfig.RemoveControllerButtonHintFromTakeAllButton.SettingChanged += (_, _) => ButtonRenderer.OnButtonRelevantSettingChanged(plugin);


        ControllerConfig.UseHardcodedControllerSupport = Config.Bind(
            section,
            Key("UseHardcodedControllerSupport", "Use Hardcoded Controller Support"),
            true,
            "Whether to enable the hardcoded controller bindings including UI hints while a controller is used. This disables custom hotkeys."
        );

        ControllerConfig.UseHardcodedControllerSupport.SettingChanged += (_, _) => ButtonRenderer.OnButtonRelevantSettingChanged(plugin);


        const string sectionDebugging = "11 - Debugging";
        section = sectionDebugging;

        // Starts at Off, the first member of DebugLogLevel.
        DebugConfig.DebugLogs = Config.Bind(
            section,
            Key("DebugLogs", "Debug Logs"),
            DebugLogLevel.Off,
            $"Debug logs in the console. {DebugLogLevel.Normal} logs what ZIM does; {DebugLogLevel.Verbose} adds speed tests and everything else, for testing. Some important messages are always logged."
        );
    }

    // Whether items of this kind look for an empty slot from the top row down.
    internal static bool PrefersTopRows(bool isWeaponOrTool) => (isWeaponOrTool ? FillOrderConfig.FillOrderWeaponsAndTools : FillOrderConfig.FillOrderEverythingElse).Value == FillOrder.TopDown;

    #region ConfigClasses

    #region Label/Section: Keybindings
    /// <summary>
    /// Filled in the Keybindings section; four of its shortcuts hook HintStrip.Refresh there.
    /// </summary>
    internal class ClickConfig
    {
        public static ConfigEntry<KeyboardShortcut> HalfModifierKeybind = null!;
        public static ConfigEntry<KeyboardShortcut> OneModifierKeybind = null!;
        public static ConfigEntry<KeyboardShortcut> PinReserveKeybind = null!;
        public static ConfigEntry<KeyboardShortcut> TransferModifierKeybind = null!;
    }
    #endregion

    #region Label/Section: Pins and Reservations
    internal class ProtectionConfig
    {
        public static ConfigEntry<Color> PinBorderColor = null!;
        public static ConfigEntry<float> ReservationGhostOpacity = null!;
        public static ConfigEntry<bool> ReservationsBlockOtherItems = null!;
    }
    #endregion

    #region Label/Section: Area Quick Stacking and Restocking
    /// <summary>
    /// Unlike the other holders, it also owns the ConfigSync instance, and all five of its entries
    /// are bound through ServerSyncWrapper against it.
    /// </summary>
    internal class AreaConfig
    {
        public static ConfigSync AreaStackRestockServerSync = null!;

        public static ConfigEntry<bool> AllowAreaStackingInMultiplayer = null!;
        public static ConfigEntry<bool> AllowAreaStackingToNonPhysicalContainers = null!;
        public static ConfigEntry<bool> AllowAreaStackingToPhysicalNonPlayerBuiltContainers = null!;
        public static ConfigEntry<float> AreaRange = null!;
        public static ConfigEntry<bool> ToggleAreaStackRestockConfigServerSync = null!;
    }
    #endregion

    #region Label/Section: Quick Stacking
    internal class QuickStackConfig
    {
        public static ConfigEntry<ShowTwoButtons> DisplayQuickStackButtons = null!;
        public static ConfigEntry<bool> HideBaseGamePlaceStacksButton = null!;
        public static ConfigEntry<QuickStackBehavior> QuickStackHotkeyBehaviorWhenContainerOpen = null!;
        public static ConfigEntry<KeyboardShortcut> QuickStackKeybind = null!;
        public static ConfigEntry<bool> QuickStackSkipsHotbar = null!;
        public static ConfigEntry<bool> QuickStackTrophiesIntoSameContainer = null!;
        public static ConfigEntry<bool> ShowQuickStackResultMessage = null!;
    }
    #endregion

    #region Label/Section: Restocking
    internal class RestockConfig
    {
        public static ConfigEntry<ShowTwoButtons> DisplayRestockButtons = null!;
        public static ConfigEntry<RestockBehavior> RestockHotkeyBehaviorWhenContainerOpen = null!;
        public static ConfigEntry<KeyboardShortcut> RestockKeybind = null!;
        public static ConfigEntry<bool> RestockOnlyAmmoAndConsumables = null!;
        public static ConfigEntry<bool> ShowRestockResultMessage = null!;
    }
    #endregion

    #region Label/Section: Store and Take All
    internal class StoreTakeAllConfig
    {
        public static ConfigEntry<bool> DisplayStoreAllButton = null!;
        public static ConfigEntry<bool> NeverMoveTakeAllButton = null!;
        public static ConfigEntry<KeyboardShortcut> StoreAllKeybind = null!;
        public static ConfigEntry<bool> StoreAllSkipsHotbar = null!;
        public static ConfigEntry<KeyboardShortcut> TakeAllKeybind = null!;
    }
    #endregion

    #region Label/Section: Fill Order
    internal class FillOrderConfig
    {
        public static ConfigEntry<FillOrder> FillOrderEverythingElse = null!;
        public static ConfigEntry<FillOrder> FillOrderWeaponsAndTools = null!;
    }
    #endregion

    #region Label/Section: Sorting
    internal class SortConfig
    {
        public static ConfigEntry<AutoSortBehavior> AutoSort = null!;
        public static ConfigEntry<ShowTwoButtons> DisplaySortButtons = null!;
        public static ConfigEntry<SortCriteriaEnum> SortCriteria = null!;
        public static ConfigEntry<SortBehavior> SortHotkeyBehaviorWhenContainerOpen = null!;
        public static ConfigEntry<bool> SortInAscendingOrder = null!;
        public static ConfigEntry<KeyboardShortcut> SortKeybind = null!;
        public static ConfigEntry<bool> SortMergesStacks = null!;
    }
    #endregion

    #region Label/Section: Trashing
    /// <summary>
    /// Its two shortcuts are bound in the Keybindings section, while the rest come from the
    /// Trashing section.
    /// </summary>
    internal class TrashConfig
    {
        public static ConfigEntry<Color> BorderColorTrashFlaggedItem = null!;
        public static ConfigEntry<bool> DisplayTooltipHint = null!;
        public static ConfigEntry<bool> DisplayTrashCanUI = null!;
        public static ConfigEntry<bool> EnableQuickTrash = null!;
        public static ConfigEntry<bool> PreventAutoPickupOfTrashFlaggedItems = null!;
        public static ConfigEntry<bool> PreventTrashForHotbar = null!;
        public static ConfigEntry<KeyboardShortcut> QuickTrashKeybind = null!;
        public static ConfigEntry<ShowConfirmDialogOption> ShowConfirmDialogForNormalItem = null!;
        public static ConfigEntry<bool> ShowConfirmDialogForQuickTrash = null!;
        public static ConfigEntry<KeyboardShortcut> TrashKeybind = null!;
        public static ConfigEntry<Color> TrashLabelColor = null!;

    }
    #endregion

    #region Label/Section: Controller
    internal class ControllerConfig
    {
        public static ConfigEntry<DPadUsage> ControllerDPadUsageInInventoryGrid = null!;
        public static ConfigEntry<KeyboardShortcut> ControllerDPadUsageModifierKeybind = null!;
        public static ConfigEntry<bool> RemoveControllerButtonHintFromTakeAllButton = null!;
        public static ConfigEntry<bool> UseHardcodedControllerSupport = null!;
    }
    #endregion

    #region Label/Section: Debugging
    internal class DebugConfig
    {
        public static ConfigEntry<DebugLogLevel> DebugLogs = null!;
    }
    #endregion

    #endregion

    #region Enums
    /// <summary>
    /// BepInEx stores enum settings by member name, like every enum setting here, so renaming a
    /// member makes saved choices fail to parse and fall back to the default, while reordering
    /// members does not affect them.
    /// </summary>
    internal enum DPadUsage
    {
        InventorySlotMovement,
        Keybinds,
        KeybindsWhileHoldingModifierKey,
    }

    public enum FillOrder
    {
        TopDown,
        BottomUp,
    }

    /// <summary>
    /// Shared by the quick stack, restock and sort button settings.
    /// </summary>
    public enum ShowTwoButtons
    {
        Both,
        OnlyInventoryButton,
        OnlyContainerButton,
        BothButDependingOnContext,
        Disabled
    }

    public enum QuickStackBehavior
    {
        QuickStackOnlyToCurrentContainer,
        QuickStackToBoth
    }

    public enum RestockBehavior
    {
        RestockOnlyFromCurrentContainer,
        RestockFromBoth
    }

    public enum SortBehavior
    {
        OnlySortContainer,
        SortBoth,
    }

    public enum AutoSortBehavior
    {
        Never,
        SortContainerOnOpen,
        SortPlayerInventoryOnOpen,
        Both
    }

    public enum SortCriteriaEnum
    {
        InternalName,
        TranslatedName,
        Value,
        Weight,
        Type,
    }

    /// <summary>
    /// The setting's choice of console logging, separate from DebugLevel below.
    /// </summary>
    internal enum DebugLogLevel
    {
        Off,
        Normal,
        Verbose,
    }

    /// <summary>
    /// Not a setting; the call shown here passes Warning to Helper.LogAlways. Its values start at 1,
    /// so default(DebugLevel) is 0 and matches no member.
    /// </summary>
    internal enum DebugLevel
    {
        Log = 1,
        Warning = 2,
    }

    public enum ShowConfirmDialogOption
    {
        Never,
        WhenNotTrashFlagged,
        Always
    }
    #endregion
}
