/*
 * The bulk actions and their hotkeys: quick stack, restock, sort, store all and take all, with the
 * open container or with nearby ones, quick stack by holding use on a container, auto sort on
 * open, and the trash keys. Each action captures the inventories, plans with InventoryOperations,
 * checks the whole plan and then writes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using ZIM.Rules;
using static ZIM.ZIMConfig;

namespace ZIM;

[HarmonyPatch(typeof(InventoryGui))]
internal static class BulkActions
{
    // Keys are read each frame while the player plays with keyboard and mouse; the gamepad has
    // its own fixed bindings.
    [HarmonyPatch(nameof(InventoryGui.Update))]
    [HarmonyPostfix]
    private static void Update_Postfix(InventoryGui __instance)
    {
        if (__instance != InventoryGui.instance || !Player.m_localPlayer) return;
        if (ControllerSupport.IsOn())
        {
            ControllerSupport.Update();
            return;
        }
        if (Pressed(QuickStackConfig.QuickStackKeybind)) QuickStack(OpenContainer(), QuickStackConfig.QuickStackHotkeyBehaviorWhenContainerOpen.Value == QuickStackBehavior.QuickStackToBoth);
        if (Pressed(RestockConfig.RestockKeybind)) Restock(OpenContainer(), RestockConfig.RestockHotkeyBehaviorWhenContainerOpen.Value == RestockBehavior.RestockFromBoth);
        if (Pressed(SortConfig.SortKeybind)) SortKey();
        if (Pressed(StoreTakeAllConfig.StoreAllKeybind)) StoreAll();
        if (Pressed(StoreTakeAllConfig.TakeAllKeybind)) TakeAll();
        if (!InventoryGui.IsVisible()) return;
        if (Pressed(TrashConfig.TrashKeybind)) TrashModule.OnTrashKeyPressed();
        if (Pressed(TrashConfig.QuickTrashKeybind)) TrashModule.AttemptQuickTrash();
    }

    [HarmonyPatch(nameof(InventoryGui.Show))]
    [HarmonyPostfix]
    private static void Show_Postfix(InventoryGui __instance)
    {
        var auto = SortConfig.AutoSort.Value;
        if (auto is AutoSortBehavior.SortPlayerInventoryOnOpen or AutoSortBehavior.Both) Sort(null);
        if (auto is AutoSortBehavior.SortContainerOnOpen or AutoSortBehavior.Both && OpenContainer() is Container container) Sort(container);
    }

    private static bool Pressed(ConfigEntry<KeyboardShortcut> entry) =>
        entry.Value.MainKey != KeyCode.None && Input.GetKeyDown(entry.Value.MainKey) && ClickModifiers.IsHeld(entry.Value);

    private static Container? OpenContainer() =>
        InventoryGui.IsVisible() && InventoryGui.instance.m_currentContainer ? InventoryGui.instance.m_currentContainer : null;

    // With no container open, or when asked, nearby containers take part too.
    internal static void QuickStack(Container? open, bool withNearby)
    {
        int moved = 0, containers = 0;
        foreach (var container in Targets(open, withNearby))
        {
            var adapter = ValheimInventoryAdapter.ForBulk(Player.m_localPlayer, container);
            var plan = InventoryOperations.QuickStack(adapter.Model, !QuickStackConfig.QuickStackSkipsHotbar.Value, TrophiesAttracted(adapter.Model));
            if (Write(adapter, plan)) { moved += StacksMoved(plan); containers++; }
        }
        if (QuickStackConfig.ShowQuickStackResultMessage.Value) Result("QuickStackResult", moved, containers);
    }

    // Holding use on a container quick stacks into it, as its container button does.
    [HarmonyPatch(typeof(Container), nameof(Container.Interact))]
    [HarmonyPostfix]
    private static void Interact_Postfix(Container __instance, bool hold)
    {
        if (hold) QuickStack(__instance, false);
    }

    // A stack split over several slots moved once.
    private static int StacksMoved(MovePlan plan) => plan.Moves.OfType<MoveItems>().Select(m => m.From).Distinct().Count();

    internal static void Restock(Container? open, bool withNearby)
    {
        int moved = 0, containers = 0;
        Func<Stack, bool>? filter = RestockConfig.RestockOnlyAmmoAndConsumables.Value
            ? stack => TypeOf(stack) is ItemDrop.ItemData.ItemType.Ammo or ItemDrop.ItemData.ItemType.Consumable
            : null;
        foreach (var container in Targets(open, withNearby))
        {
            var adapter = ValheimInventoryAdapter.ForBulk(Player.m_localPlayer, container);
            var plan = InventoryOperations.Restock(adapter.Model, filter);
            if (Write(adapter, plan)) { moved += StacksMoved(plan); containers++; }
        }
        if (RestockConfig.ShowRestockResultMessage.Value) Result("RestockResult", moved, containers);
    }

    // Sorts the container when one is open (and the player inventory too, per setting), else the
    // player inventory.
    internal static void SortKey()
    {
        var open = OpenContainer();
        if (open) Sort(open);
        if (!open || SortConfig.SortHotkeyBehaviorWhenContainerOpen.Value == SortBehavior.SortBoth) Sort(null);
    }

    // Without a container, the player inventory is sorted.
    internal static void Sort(Container? container)
    {
        var adapter = container ? ValheimInventoryAdapter.ForLoneContainer(container!) : ValheimInventoryAdapter.ForBulk(Player.m_localPlayer, null!);
        var plan = InventoryOperations.Sort(adapter.Model, container ? InventoryId.Container : InventoryId.Player,
            SortOrder(), new SortOptions { CombineStacks = SortConfig.SortMergesStacks.Value });
        Write(adapter, plan);
    }

    internal static void StoreAll() => Transfer(InventoryId.Player, !StoreTakeAllConfig.StoreAllSkipsHotbar.Value);

    internal static void TakeAll() => Transfer(InventoryId.Container, true);

    private static void Transfer(InventoryId from, bool includeHotbar)
    {
        if (OpenContainer() is not Container open) return;
        var adapter = ValheimInventoryAdapter.ForBulk(Player.m_localPlayer, open);
        Write(adapter, InventoryOperations.TransferAll(adapter.Model, from, includeHotbar, ProtectionSettings.Mode));
    }

    // The whole plan is checked against the model before anything is written.
    private static bool Write(ValheimInventoryAdapter adapter, MovePlan plan)
    {
        if (!plan.HasMoves) return false;
        try
        {
            adapter.After(plan);
        }
        catch (Exception e)
        {
            Helper.Log($"Bulk plan refused: {e.Message}", DebugLogLevel.Normal);
            return false;
        }
        adapter.ApplyBulk(plan);
        return true;
    }

    private static void Result(string key, int moved, int containers) =>
        MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center,
            moved > 0 ? string.Format(ZIMText.Get(key), moved, containers) : ZIMText.Get("NothingMoved"));

    private static IEnumerable<Container> Targets(Container? open, bool withNearby)
    {
        if (open) yield return open!;
        if (open && !withNearby) yield break;
        foreach (var container in Nearby(open)) yield return container;
    }

    /// <summary>
    /// Containers within Range of the player that no one has open, not on a ship, and allowed by
    /// the Area settings.
    /// </summary>
    internal static IEnumerable<Container> Nearby(Container? except)
    {
        var range = AreaConfig.AreaRange.Value;
        if (!NearbyAllowed()) return Enumerable.Empty<Container>();
        var playerPosition = Player.m_localPlayer.transform.position;
        return UnityEngine.Object.FindObjectsOfType<Container>().Where(c => c != except && !c.IsInUse()
            && !c.GetComponentInParent<Ship>() && Vector3.Distance(c.transform.position, playerPosition) <= range
            && (c.m_piece
                ? c.m_piece.IsPlacedByPlayer() || AreaConfig.AllowAreaStackingToPhysicalNonPlayerBuiltContainers.Value
                : AreaConfig.AllowAreaStackingToNonPhysicalContainers.Value));
    }

    internal static bool NearbyAllowed() => AreaConfig.AreaRange.Value > 0 && (ZNet.IsSinglePlayer
        || AreaConfig.AllowAreaStackingInMultiplayer.Value || CompatibilitySupport.HasPlugin(CompatibilitySupport.MultiUserChest));

    // Where the container holds a trophy, every trophy kind the player carries is attracted.
    private static ISet<string>? TrophiesAttracted(Inventories model)
    {
        if (!QuickStackConfig.QuickStackTrophiesIntoSameContainer.Value) return null;
        bool IsTrophy(Stack? s) => s != null && TypeOf(s) == ItemDrop.ItemData.ItemType.Trophy;
        var container = model.Container!;
        if (!container.Slots.Any(slot => IsTrophy(container.At(slot)))) return null;
        return new HashSet<string>(model.Player.Slots.Select(model.Player.At).Where(IsTrophy).Select(s => s!.Kind));
    }

    private static ItemDrop.ItemData.ItemType? TypeOf(Stack stack) => ItemKinds.Find(stack.Kind)?.m_shared.m_itemType;

    // Sort By in the chosen direction; ties by internal name, quality and stack size.
    private static IComparer<Stack> SortOrder() => Comparer<Stack>.Create((a, b) =>
    {
        int order = Criterion(a).CompareTo(Criterion(b));
        if (!SortConfig.SortInAscendingOrder.Value) order = -order;
        if (order == 0) order = string.CompareOrdinal(a.Kind, b.Kind);
        if (order == 0) order = string.CompareOrdinal(a.StackingKey, b.StackingKey);
        return order != 0 ? order : b.Count.CompareTo(a.Count);
    });

    private static IComparable Criterion(Stack stack)
    {
        var shared = ItemKinds.Find(stack.Kind)?.m_shared;
        return SortConfig.SortCriteria.Value switch
        {
            SortCriteriaEnum.TranslatedName => Localization.instance.Localize(stack.Kind),
            SortCriteriaEnum.Value => shared?.m_value ?? 0,
            SortCriteriaEnum.Weight => shared?.m_weight ?? 0f,
            SortCriteriaEnum.Type => (int)(shared?.m_itemType ?? 0),
            _ => stack.Kind,
        };
    }
}
