/*
 * Adds a trash can to the inventory screen by cloning the armor display and laying an invisible
 * button over it. Clicks, controller actions and the trash key do not act at once: they set
 * `pending`, and the `UpdateItemDrag` postfix resolves it on a later drag update, but only once no
 * confirm dialog is open. Trashing the held item splits the held amount through the rules module,
 * can ask first through a dialog cloned from the split dialog, and checks the drag again before
 * removing anything. Quick trash removes the slots that the rules module picks from flagged names
 * in the player grid. Flag Mode shows a trash cursor while `FlagModeClick` toggles flags, and a
 * transpiler sends auto-pickup through a check that refuses flagged items for the local player.
 */
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ZIM;

internal class TrashModule
{
  private enum PendingAction
  { // A request raised in an OnClick-style event, carried to UpdateItemDrag_Postfix.
    None, Trash, QuickTrash,
  }

  //Variables
  private static PendingAction pending = PendingAction.None;
  /// <summary>
  /// Read only when the pending action is `Trash`; `RequestTrash` sets it together with `pending`.
  /// </summary>
  private static ZIM.Rules.Quantity pendingQuantity = ZIM.Rules.Quantity.Full;

  /// <summary>
  /// Only `OnTrashKeyPressed` sets this and only `ExitFlagMode` clears it; the private setter
  /// leaves other classes able only to read it.
  /// </summary>
  internal static bool FlagModeOn { get; private set; }
  /// <summary>
  /// `UpdateFlagCursor` creates this once under the inventory root and reuses it; exiting Flag Mode
  /// hides it rather than destroying it.
  /// </summary>
  private static RectTransform flagCursor;
  /// <summary>
  /// Compared with `Time.frameCount`, which is never negative, so -1 matches no frame.
  /// </summary>
  private static int flagModeRightClickExitFrame = -1; // A right-click that just exited flag mode must not also open the item's context menu

  /// <summary>
  /// Used for the trash can icon, as the dialog icon when no item icon is given, and for the Flag
  /// Mode cursor.
  /// </summary>
  public static Sprite trashSprite;
  public static Sprite bgSprite;
  /// <summary>
  /// The open confirm dialog, or null; while it is set, new requests are refused and pending
  /// actions wait.
  /// </summary>
  public static GameObject dialog;
  /// <summary>
  /// The cloned armor display; while it is non-null, `UpdateTrashCanUI` creates nothing.
  /// </summary>
  public static Transform trashRoot;
  public static TrashButton trashButton;


  //Custom Button
  public class TrashButton : MonoBehaviour
  {
    protected RectTransform rectTransform;
    protected GameObject buttonGo;

    /// <summary>
    /// Runs when `AddComponent` attaches this to the cloned armor display: it moves the clone down,
    /// relabels the cloned text and icon, lays a transparent button over it and adds a background
    /// copied from the player panel.
    /// </summary>
    protected void Awake()
    {
      RectTransform rt;

      // Without an inventory GUI there is no player panel to copy the background from, so the
      // clone stays unchanged.
      if (!InventoryGui.instance) return;
      Transform playerCanvas = InventoryGui.instance.m_player.transform;
      rt = gameObject.GetComponent<RectTransform>();
      // The clone starts at the armor display's position; 78 units down places it below that
      // display.
      rt.anchoredPosition -= new Vector2(0, 78);

      Transform acTextObj = transform.Find("ac_text");
      Transform armorIconObj = transform.Find("armor_icon");

      // If either child is missing the clone lacks the expected layout, so setup stops before
      // changing anything.
      if (!acTextObj || !armorIconObj)
      {
        if (!acTextObj) Helper.LogAlways("ac_text not found!", ZIMConfig.DebugLevel.Warning);
        if (!armorIconObj) Helper.LogAlways("armor_icon not found!", ZIMConfig.DebugLevel.Warning);
        Helper.LogAlways("If you are using Better UI Reforged, this happens the moment you edit the config to reenable the trash can UI while already ingame. A simple log out to main menu and log back in will fix this, don't worry about it. If not, please report this on the mod page or on github.", ZIMConfig.DebugLevel.Warning);
        return;
      }

      acTextObj.GetComponent<TextMeshProUGUI>().text = ZIMText.Get("TrashLabel");
      acTextObj.GetComponent<TextMeshProUGUI>().color = ZIMConfig.TrashConfig.TrashLabelColor.Value;
      acTextObj.GetComponent<RectTransform>().sizeDelta -= new Vector2(9, 0);
      armorIconObj.GetComponent<Image>().sprite = trashSprite;
      gameObject.name = "Trash";

      //Set up client Button Canvas
      buttonGo = new GameObject("ButtonCanvas");
      rectTransform = buttonGo.AddComponent<RectTransform>();
      rectTransform.SetParent(transform, true);
      rectTransform.anchoredPosition = Vector2.zero;
      rectTransform.sizeDelta = new Vector2(70, 74);

      Button b = buttonGo.AddComponent<Button>();
      b.onClick.AddListener(delegate
      {
        OnTrashCanClicked();
      });
      ControllerButtonHintHelper.AddControllerTooltipToTrashCan(b, armorIconObj);

      //Set up client Image
      Image image = buttonGo.AddComponent<Image>();
      // Alpha 0 hides the image, but it still serves as the `Button`'s raycast target.
      image.color = new Color(0, 0, 0, 0);

      //Background
      GameObject bg = Instantiate(playerCanvas.Find("selected_frame").GetChild(0).gameObject, transform);
      bg.GetComponent<Image>().sprite = bgSprite;
      bg.transform.SetAsFirstSibling();
      bg.GetComponent<RectTransform>().sizeDelta = new Vector2(-8, 22);
      bg.GetComponent<RectTransform>().anchoredPosition = new Vector2(6, 7.5f);

      gameObject.AddComponent<TrashFrameHandler>().frame = bg;
    }
  }

  //Patches
  [HarmonyPatch(typeof(InventoryGui))]
  internal static class TrashItemsPatches
  {
    /// <summary>
    /// Set by the first `Show`; until then `UpdateTrashCanUI` returns at once, so calls made before
    /// the panel was ever shown create nothing.
    /// </summary>
    internal static bool hasOpenedInventoryOnce = false;

    /// <summary>
    /// `Priority.LowerThanNormal` makes this postfix run after the normal-priority postfixes on
    /// `Show`.
    /// </summary>
    [HarmonyPriority(Priority.LowerThanNormal)]
    [HarmonyPatch(nameof(InventoryGui.Show))]
    [HarmonyPostfix]
    static void Show_Postfix(InventoryGui __instance)
    {
      hasOpenedInventoryOnce = true;
      UpdateTrashCanUI(__instance);
    }

    /// <summary>
    /// Creates the trash can at most once while `trashRoot` is set. The clone is parented to the
    /// same player panel as `Armor` and placed right after it in sibling order.
    /// </summary>
    internal static void UpdateTrashCanUI(InventoryGui gui)
    {
      if (!hasOpenedInventoryOnce) return;
      if (gui != InventoryGui.instance) return;
      if (TrashModule.trashRoot !=
          null) // The trash can already exists
        return;
      if (CompatibilitySupport.DisallowAllTrashCanFeatures()) return;
      if (CompatibilitySupport.HasPlugin("someone.mods.auga")) return;
      if (!ZIMConfig.TrashConfig.DisplayTrashCanUI.Value) return;

      Transform playerCanvas = gui.m_player.transform;
      Transform armorTransform = playerCanvas.Find("Armor");
      TrashModule.trashRoot = UnityEngine.Object.Instantiate(armorTransform, playerCanvas);
      TrashModule.trashRoot.SetSiblingIndex(armorTransform.GetSiblingIndex() + 1);
      TrashModule.trashButton = TrashModule.trashRoot.gameObject.AddComponent<TrashButton>();
    }

    [HarmonyPatch(nameof(InventoryGui.Hide))]
    [HarmonyPostfix]
    static void Hide_Postfix()
    {
      // Drops an unresolved request and destroys any open dialog, so nothing fires after the
      // inventory closes.
      pending = PendingAction.None;
      OnChoice();
      ExitFlagMode();
    }

    // Drives the flag cursor and exits Flag Mode from a right-click anywhere on the inventory screen.
    [HarmonyPatch(nameof(InventoryGui.Update))]
    [HarmonyPostfix]
    static void Update_Postfix(InventoryGui __instance)
    {
      if (__instance != InventoryGui.instance || !FlagModeOn) return;
      if (!InventoryGui.IsVisible() || CompatibilitySupport.DisallowAllTrashCanFeatures())
      {
        ExitFlagMode();
        return;
      }

      // Mouse only. The frame is recorded so that `OnRightDown_Prefix` also swallows this click if
      // a grid receives it on the same frame.
      if (!ZInput.IsGamepadActive() && Input.GetMouseButtonDown(1))
      {
        flagModeRightClickExitFrame = Time.frameCount;
        ExitFlagMode();
        return;
      }

      UpdateFlagCursor(__instance);
    }

    /// <summary>
    /// Takes the pending action and clears it before acting, so each request runs at most once.
    /// Quick trash runs only when nothing is dragged; a `Trash` needs the dragged item to still be
    /// in its inventory.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateItemDrag))]
    [HarmonyPostfix]
    static void UpdateItemDrag_Postfix(InventoryGui __instance, ItemDrop.ItemData ___m_dragItem, Inventory ___m_dragInventory, int ___m_dragAmount)
    {
      if (dialog != null || pending == PendingAction.None) return; // The dialog is up; the pending action waits until it is resolved
      PendingAction action = pending;
      // Cleared before any early return, so a `Trash` that fails its checks is dropped, not
      // retried.
      pending = PendingAction.None;

      if (action == PendingAction.QuickTrash)
      {
        if (___m_dragItem == null) DoQuickTrash();
      }
      else
      {
        if (___m_dragItem == null || ___m_dragInventory == null || !___m_dragInventory.ContainsItem(___m_dragItem)) return;

        // The rules module splits the held amount by the requested quantity into `Destroyed` and
        // `StillHeld`.
        int held = ValheimInventoryAdapter.HeldAmount(__instance);
        ZIM.Rules.TrashSplit split = ZIM.Rules.InventoryOperations.Trash(held, pendingQuantity);
        UserConfig playerConfig = UserConfig.GetPlayerConfig(Player.m_localPlayer.GetPlayerID());

        ZIMConfig.ShowConfirmDialogOption option = ZIMConfig.TrashConfig.ShowConfirmDialogForNormalItem.Value;
        // `Always` asks every time, and `WhenNotTrashFlagged` asks only for unflagged items; any
        // other option trashes at once.
        if (option == ZIMConfig.ShowConfirmDialogOption.Always
            || (option == ZIMConfig.ShowConfirmDialogOption.WhenNotTrashFlagged
                && !playerConfig.IsItemNameConsideredTrashFlagged(___m_dragItem.m_shared)))
        {
          // The delegate captures `held` and `split`, so `TrashItem` can compare them with the
          // drag as it is when OK is pressed.
          ShowConfirmDialog(___m_dragItem, split.Destroyed, delegate { TrashItem(__instance, ___m_dragInventory, ___m_dragItem, held, split); });
        }
        else
        {
          TrashItem(__instance, ___m_dragInventory, ___m_dragItem, held, split);
        }
      }
    }

  }

  // While Flag Mode is on, a right-click on a grid exits it instead of acting on the item; the right-click that
  // just exited Flag Mode is swallowed as well.
  [HarmonyPatch(typeof(InventoryGrid))]
  internal static class FlagModeGridPatches
  {
    [HarmonyPatch(nameof(InventoryGrid.OnRightDown))]
    [HarmonyPrefix]
    static bool OnRightDown_Prefix()
    {
      // Returning false skips the game's own `OnRightDown`.
      if (FlagModeOn)
      {
        flagModeRightClickExitFrame = Time.frameCount;
        ExitFlagMode();
        return false;
      }

      // Also skips it when `Update_Postfix` already exited Flag Mode on this frame; comparing
      // frame counts limits the swallowing to that one frame.
      return flagModeRightClickExitFrame != Time.frameCount;
    }
  }

  // Stops auto-pickup of trash-flagged items lying on the ground
  [HarmonyPatch(typeof(Player))]
  internal static class TrashItemPlayerPatches
  {
    /// <summary>
    /// Finds the first load of `ItemDrop.m_autoPickup`. A `Dup` before it keeps the `ItemDrop` on
    /// the stack beneath the loaded bool. The code then pushes argument 0 (the `Player`) and calls
    /// `ShouldAutoPickup(ItemDrop, bool, Player)`, whose result replaces the bool the game goes on
    /// to test.
    /// </summary>
    [HarmonyPatch(nameof(Player.AutoPickup))]
    [HarmonyTranspiler]
    static IEnumerable<CodeInstruction> AutoPickupTranspiler(IEnumerable<CodeInstruction> instructions)
    {
      FieldInfo autoPickupField = AccessTools.DeclaredField(typeof(ItemDrop), nameof(ItemDrop.m_autoPickup));
      MethodInfo shouldAutoPickupMethod = AccessTools.DeclaredMethod(typeof(TrashItemPlayerPatches), nameof(ShouldAutoPickup));
      return new CodeMatcher(instructions)
        .MatchStartForward(
          new CodeMatch(i => i.LoadsField(autoPickupField)))
        .InsertAndAdvance(
          new CodeInstruction(OpCodes.Dup))
        .Advance(1)
        .InsertAndAdvance(
          new CodeInstruction(OpCodes.Ldarg_0),
          new CodeInstruction(OpCodes.Call, shouldAutoPickupMethod))
        .Instructions();
    }

    /// <summary>
    /// Returns the game's value unchanged for incomplete item data, other players, a disabled
    /// setting or items that are already not auto-pickupable. Otherwise it returns false for
    /// trash-flagged items, so this can only turn auto-pickup off.
    /// </summary>
    public static bool ShouldAutoPickup(ItemDrop itemDrop, bool isAutoPickupable, Player player)
    {
      if (!itemDrop || itemDrop.m_itemData == null || itemDrop.m_itemData.m_shared == null) return isAutoPickupable;
      if (player == null || player != Player.m_localPlayer || !ZIMConfig.TrashConfig.PreventAutoPickupOfTrashFlaggedItems.Value) return isAutoPickupable;
      if (!isAutoPickupable) return isAutoPickupable;
      UserConfig playerConfig = UserConfig.GetPlayerConfig(player.GetPlayerID());
      return !playerConfig.IsItemNameConsideredTrashFlagged(itemDrop.m_itemData.m_shared);
    }
  }

  //Static Methods

  private static void DoQuickTrash()
  {
    if (ZIMConfig.TrashConfig.ShowConfirmDialogForQuickTrash.Value)
    {
      // No icon is passed, so the dialog falls back to `trashSprite`, and the amount text is left
      // blank.
      ShowBaseConfirmDialog(null, ZIMText.Get("QuickTrashConfirmation"), string.Empty, QuickTrash);
      return;
    }

    QuickTrash();
  }

  private static void QuickTrash() // Removes the trash-flagged items from the player inventory
  {
    Player player = Player.m_localPlayer;
    UserConfig playerConfig = UserConfig.GetPlayerConfig(player.GetPlayerID());

    // Collects the names of flagged items present in the inventory. The rules module turns these,
    // the grid and the inverted `PreventTrashForHotbar` setting into slots, and each slot's item
    // is then looked up by position.
    bool includeHotbar = !ZIMConfig.TrashConfig.PreventTrashForHotbar.Value;
    var flaggedNames = new HashSet<string>();
    foreach (ItemDrop.ItemData item in player.m_inventory.m_inventory)
    {
      if (playerConfig.IsItemNameConsideredTrashFlagged(item.m_shared)) flaggedNames.Add(item.m_shared.m_name);
    }
    IReadOnlyList<ZIM.Rules.Slot> slots = ZIM.Rules.InventoryOperations.QuickTrashSlots(ValheimInventoryAdapter.PlayerGrid(player), flaggedNames, includeHotbar);

    int removed = 0;
    foreach (ZIM.Rules.Slot slot in slots)
    {
      ItemDrop.ItemData item = player.m_inventory.GetItemAt(slot.X, slot.Y);
      // An empty position is skipped and not counted, so `removed` counts only the items actually
      // removed.
      if (item != null) { removed++; player.m_inventory.RemoveItem(item); }
    }

    // Clears the drag, refreshes crafting, and raises `Changed` once after all removals rather
    // than once per item.
    InventoryGui.instance.SetupDragItem(null, null, 0);
    InventoryGui.instance.UpdateCraftingPanel(false);
    Helper.Log($"Quick trashed {removed} item/s from player inventory", ZIMConfig.DebugLogLevel.Normal);
    player.m_inventory.Changed(false, false);
  }

  private static void TrashItem(InventoryGui gui, Inventory inventory, ItemDrop.ItemData item, int held,
                               ZIM.Rules.TrashSplit split)
  {
    if (gui.m_dragItem != item || gui.m_dragInventory != inventory
        || !inventory.ContainsItem(item) || ValheimInventoryAdapter.HeldAmount(gui) != held
        || split.Destroyed > item.m_stack) return; // The drag moved on while the dialog was up; nothing left to act on

    // Whole stack: the item's equip actions are dropped and it is unequipped before it leaves the
    // inventory, then the cursor is cleared.
    if (split.Destroyed == item.m_stack)
    {
      Player.m_localPlayer.RemoveEquipAction(item);
      Player.m_localPlayer.UnequipItem(item, false);
      inventory.RemoveItem(item);
      gui.SetupDragItem(null, null, 1);
    }
    else
    {
      // Part of the stack: for example, with `Destroyed` 20 of a 50 stack, 20 are removed and the
      // cursor then holds `StillHeld` of the remainder, or nothing when `StillHeld` is 0.
      inventory.RemoveItem(item, split.Destroyed);
      if (split.StillHeld > 0)
      {
        gui.SetupDragItem(item, inventory, split.StillHeld);
      }
      else
      {
        gui.SetupDragItem(null, null, 1);
      }
    }

    gui.UpdateCraftingPanel(false);
  }

  // Trashes the held item, or quick trashes when nothing is held
  private static void TrashHeldOrQuickTrash(ZIM.Rules.Quantity quantity)
  {
    if (InventoryGui.instance == null) return;
    // A non-null `m_dragGo` means something is on the cursor.
    if (InventoryGui.instance.m_dragGo != null)
    {
      RequestTrash(quantity);
    }
    else
    {
      AttemptQuickTrash();
    }
  }

  // Records a trash request, to be resolved in UpdateItemDrag_Postfix
  private static void RequestTrash(ZIM.Rules.Quantity quantity) {
    // One request at a time: this is ignored while another action is pending or a dialog is open.
    if (pending != PendingAction.None || dialog != null) return;
    Helper.Log($"Trash held item called ({quantity})", ZIMConfig.DebugLogLevel.Normal);
    pending = PendingAction.Trash;
    pendingQuantity = quantity;
  }

  private static void ShowConfirmDialog(ItemDrop.ItemData item, int itemAmount, UnityAction onConfirm)
  {
    // The amount reads as destroyed over max stack; destroying 20 of an item whose max stack is 50
    // shows "20/50".
    ShowBaseConfirmDialog(item.GetIcon(), Localization.instance.Localize(item.m_shared.m_name),
      $"{itemAmount}/{item.m_shared.m_maxStackSize}", onConfirm);
  }

  /// <summary>
  /// Clones the game's split dialog and rewires it: OK closes and then confirms, while Cancel only
  /// closes. It does nothing while a dialog is already open.
  /// </summary>
  private static void ShowBaseConfirmDialog(Sprite potentialIcon, string name, string amountText, UnityAction onConfirm) {
    if (InventoryGui.instance == null || dialog != null) return;

    dialog = UnityEngine.Object.Instantiate(InventoryGui.instance.m_splitDialog.gameObject, InventoryGui.instance.transform);

    Button okayButton = dialog.transform.Find("win_bkg/Button_ok").GetComponent<Button>();
    // `RemoveAllListeners` clears the listeners added at runtime, so the clone no longer runs
    // split behaviour.
    okayButton.onClick.RemoveAllListeners();
    // `OnChoice` is added first, so `dialog` is already null when `onConfirm` runs.
    okayButton.onClick.AddListener(OnChoice);
    okayButton.onClick.AddListener(onConfirm);
    okayButton.GetComponentInChildren<TextMeshProUGUI>().text = ZIMText.Get("TrashConfirmationOkayButton");
    okayButton.GetComponentInChildren<TextMeshProUGUI>().color = new Color(1f, 0.2f, 0.1f); // sorta red

    Button cancelButton = dialog.transform.Find("win_bkg/Button_cancel").GetComponent<Button>();
    cancelButton.onClick.RemoveAllListeners();
    cancelButton.onClick.AddListener(OnChoice);

    // The slider is hidden because the amount is fixed when the dialog opens.
    dialog.transform.Find("win_bkg/Slider").gameObject.SetActive(false);
    dialog.transform.Find("win_bkg/Text").GetComponent<TextMeshProUGUI>().text = name;

    Image itemIcon = dialog.transform.Find("win_bkg/Icon_bkg/Icon").GetComponent<Image>();
    if (potentialIcon)
    {
      itemIcon.sprite = potentialIcon;
    }
    else
    {
      itemIcon.sprite = trashSprite;
    }

    var stackSizeText = dialog.transform.Find("win_bkg/amount").GetComponent<TextMeshProUGUI>();

    dialog.gameObject.SetActive(true);
    stackSizeText.text = amountText;
  }

  /// <summary>
  /// Does nothing when no dialog is open; `Hide_Postfix` also uses it to close a dialog left open.
  /// </summary>
  private static void OnChoice()
  {
    if (dialog != null)
    {
      UnityEngine.Object.Destroy(dialog);
      dialog = null;
    }
  }

  //Invoke Methods
  public static void OnTrashCanClicked()
  {
    if (CompatibilitySupport.DisallowAllTrashCanFeatures()) return;
    if (FlagModeOn)
    {
      ExitFlagMode();
      return;
    }
    // With a gamepad the full amount is always trashed; with a mouse, the held modifier keys pick
    // the quantity.
    TrashHeldOrQuickTrash(ZInput.IsGamepadActive() ? ZIM.Rules.Quantity.Full : ClickModifiers.HeldQuantity());
  }

  public static void OnControllerTrash()
  {
    if (CompatibilitySupport.DisallowAllTrashCanFeatures()) return;
    TrashHeldOrQuickTrash(ZIM.Rules.Quantity.Full);
  }

  /// <summary>
  /// Checked in order: exit Flag Mode, otherwise trash what is held, otherwise enter Flag Mode.
  /// With a gamepad and nothing held, the key does nothing.
  /// </summary>
  public static void OnTrashKeyPressed()
  {
    if (CompatibilitySupport.DisallowAllTrashCanFeatures() || InventoryGui.instance == null || dialog != null) return;
    if (FlagModeOn)
    {
      ExitFlagMode(); // The trash key press exits Flag Mode rather than trashing the hovered stack
      return;
    }
    if (InventoryGui.instance.m_dragGo != null) // Holding an item: trash key trashes held item
    {
      RequestTrash(ClickModifiers.HeldQuantity());
      return;
    }
    if (!ZInput.IsGamepadActive()) // Flag Mode is keyboard / mouse only
    {
      FlagModeOn = true;
      HintStrip.Refresh();
    }
  }

  /// <summary>
  /// Toggles the flag of the dragged item from the gamepad, where Flag Mode is unavailable. It
  /// needs a live drag whose item is still in its inventory.
  /// </summary>
  public static void OnControllerToggleFlag()
  {
    InventoryGui gui = InventoryGui.instance;
    if (CompatibilitySupport.DisallowAllTrashCanFeatures() || gui == null || dialog != null || gui.m_dragGo == null) return;
    ItemDrop.ItemData item = gui.m_dragItem;
    if (item == null || gui.m_dragInventory == null || !gui.m_dragInventory.ContainsItem(item)) return;
    UserConfig.GetPlayerConfig(Player.m_localPlayer.GetPlayerID()).ToggleItemNameTrashFlagging(item.m_shared);
  }

  public static void AttemptQuickTrash()
  {
    if (CompatibilitySupport.DisallowAllTrashCanFeatures()) return;
    Helper.Log("Quick Trash Item called!", ZIMConfig.DebugLogLevel.Normal);
    if (pending != PendingAction.None || dialog != null || InventoryGui.instance == null || InventoryGui.instance.m_dragGo != null) return;

    // Only queues the request; `UpdateItemDrag_Postfix` later calls `DoQuickTrash`, which may
    // still ask for confirmation.
    if (ZIMConfig.TrashConfig.EnableQuickTrash.Value) pending = PendingAction.QuickTrash;
  }

  // ---- Flag Mode -----------------------------------------------------------------------------------------------------
  // Turned on by the trash key while holding nothing (keyboard / mouse only). While on, a click on a player inventory
  // row flags or unflags that item; a right-click, the trash key, a click on the trash can or a closed inventory
  // turn it off.
  internal static void FlagModeClick(InventoryGrid grid, Vector2i pos) // Flag the clicked stack in the player grid
  {
    InventoryGui gui = InventoryGui.instance;
    Player player = Player.m_localPlayer;
    // Only the player's own grid counts; clicks on container grids are ignored.
    if (!gui || !player || grid != gui.m_playerGrid || grid.GetInventory() != player.m_inventory) return;
    ItemDrop.ItemData item = grid.GetInventory().GetItemAt(pos.x, pos.y);
    if (item == null) return;
    UserConfig.GetPlayerConfig(player.GetPlayerID()).ToggleItemNameTrashFlagging(item.m_shared);
  }

  /// <summary>
  /// When Flag Mode is already off, this only hides the cursor; `HintStrip` is refreshed only on an
  /// actual change.
  /// </summary>
  private static void ExitFlagMode()
  {
    if (FlagModeOn)
    {
      FlagModeOn = false;
      HintStrip.Refresh();
    }
    if (flagCursor) flagCursor.gameObject.SetActive(false);
  }

  private static void UpdateFlagCursor(InventoryGui gui)
  {
    if (!gui.m_inventoryRoot || !trashSprite) return;
    if (!flagCursor)
    {
      GameObject go = new GameObject("ZIMFlagModeCursor", typeof(RectTransform));
      flagCursor = go.transform as RectTransform;
      flagCursor.SetParent(gui.m_inventoryRoot, false);
      // A top-left pivot puts the icon's corner at the computed point.
      flagCursor.pivot = new Vector2(0, 1);
      flagCursor.sizeDelta = new Vector2(32, 32);
      Image img = go.AddComponent<Image>();
      img.sprite = trashSprite;
      img.preserveAspect = true;
      // Without this the icon would sit under the pointer and catch clicks meant for slots.
      img.raycastTarget = false;
    }

    // Hidden while the gamepad is active, but Flag Mode stays on.
    bool show = !ZInput.IsGamepadActive();
    flagCursor.gameObject.SetActive(show);
    if (!show) return;

    // Last sibling so the icon draws above the other inventory elements.
    flagCursor.SetAsLastSibling();
    var parentRt = flagCursor.parent as RectTransform;
    var canvas = flagCursor.GetComponentInParent<Canvas>();
    // `ScreenPointToLocalPointInRectangle` needs a null camera for overlay canvases; other
    // canvases use their world camera.
    Camera cam = canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
    if (RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRt, Input.mousePosition, cam, out Vector2 local))
    {
      flagCursor.localPosition = local + new Vector2(14, -14); // offset from the mouse pointer
    }
  }

}
