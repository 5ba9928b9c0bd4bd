/*
 * Keeps a line of key hints under the player inventory panel. It is updated after every
 * InventoryGui Update. The hints depend on the configured keybinds, trash flag mode, an open
 * container and a held stack. The text component is created the first time the inventory is
 * visible. It is hidden when the inventory closes or a gamepad is in use. The string is rebuilt
 * every frame, but it is only written to the component when it differs from shownText.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZIM
{
    /// A small always-on reminder of the modifier keys, as a child of the player
    /// panel so the game hides it together with the inventory.
    [HarmonyPatch(typeof(InventoryGui))]
    internal static class HintStrip
    {
        /// <summary>
        /// Name of the created object, which sits under the player panel.
        /// </summary>
        private const string objectName = "ZIMHintStrip";
        private const string keyColor = "#FFD200";

        /// <summary>
        /// Shared by every call; null until TryCreate succeeds.
        /// </summary>
        private static TextMeshProUGUI text;

        /// What the text currently shows, to avoid a mesh rebuild on every frame:
        /// only a change in it rebuilds.
        private static string shownText;

        internal static void Refresh()
        {
            // Clearing this makes the next visible Update write the text even if the string is the
            // same, for example after a keybind changes.
            shownText = null;
        }

        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        private static void Update_Postfix(InventoryGui __instance)
        {
            // Only the live InventoryGui instance drives the strip.
            if (__instance != InventoryGui.instance)
            {
                return;
            }

            bool offScreen = !InventoryGui.IsVisible() || ZInput.IsGamepadActive();

            if (offScreen)
            {
                if (text)
                {
                    text.gameObject.SetActive(false);
                }

                return;
            }

            // When creation fails, nothing is shown and it is tried again on the next frame.
            if (!text && !TryCreate(__instance))
            {
                return;
            }

            text.gameObject.SetActive(true);
            string newText = BuildText(
                __instance.m_currentContainer != null, __instance.m_dragGo != null);

            if (newText != shownText)
            {
                text.text = newText;
                shownText = newText;
            }
        }

        /// The hints worth showing depend on what is bound, on whether a container
        /// is open and on whether something is held.
        private static string BuildText(bool containerOpen, bool holding)
        {
            var hints = new List<string>();
            var trashKeybind = ZIMConfig.TrashConfig.TrashKeybind.Value;
            // Trash hints need a bound main key and must not be ruled out by compatibility
            // support.
            bool trashFlagging = trashKeybind.MainKey != KeyCode.None &&
                                 !CompatibilitySupport.DisallowAllTrashCanFeatures();

            // In flag mode, only the flag hints are shown, and the normal hints are skipped.
            if (TrashModule.FlagModeOn)
            {
                hints.Add(Hint(ZIMText.Get("HintClick"), "HintToggleTrashFlag"));
                if (trashFlagging)
                {
                    hints.Add(Hint(ClickModifiers.Label(trashKeybind), "HintExit"));
                }

                // Hints are separated by five spaces.
                return string.Join("     ", hints);
            }

            if (containerOpen)
            {
                hints.Add(Hint(ClickModifiers.Label(ZIMConfig.ClickConfig.TransferModifierKeybind.Value),
                    "HintQuickTransfer"));
            }

            hints.Add(Hint(ClickModifiers.Label(ZIMConfig.ClickConfig.HalfModifierKeybind.Value), "HintHalfStack"));
            hints.Add(Hint(ClickModifiers.Label(ZIMConfig.ClickConfig.OneModifierKeybind.Value), "HintOneItem"));

            var pinKeybind = ZIMConfig.ClickConfig.PinReserveKeybind.Value;
            if (pinKeybind.MainKey != KeyCode.None)
            {
                // The same key reserves the slot while a stack is held, and pins a stack
                // otherwise.
                hints.Add(Hint(ClickModifiers.Label(pinKeybind), holding ? "HintReserveSlot" : "HintPinStack"));
            }

            if (!holding && trashFlagging)
            {
                hints.Add(Hint(ClickModifiers.Label(trashKeybind), "HintFlagTrash"));
            }

            return string.Join("     ", hints);
        }

        private static string Hint(string key, string action)
        {
            // The action is a text key. For example, Hint("Click", "HintToggleTrashFlag") gives
            // "<color=#FFD200>Click</color> Toggle Trash Flag".
            return "<color=" + keyColor + ">" + key + "</color> " + ZIMText.Get(action);
        }

        private static bool TryCreate(InventoryGui gui)
        {
            if (!gui.m_player)
            {
                return false;
            }

            // Inactive children count too, so a font can be borrowed even if all the panel's texts
            // are hidden.
            var panelText = gui.m_player.GetComponentInChildren<TextMeshProUGUI>(true);
            if (!panelText)
            {
                return false;
            }

            var root = new GameObject(objectName, typeof(RectTransform));
            var rootRect = (RectTransform)root.transform;
            rootRect.SetParent(gui.m_player, false);
            // Stretched along the panel's bottom edge with the pivot on top, so the 22-unit strip
            // hangs 2 units below the panel.
            rootRect.anchorMin = new Vector2(0f, 0f);
            rootRect.anchorMax = new Vector2(1f, 0f);
            rootRect.pivot = new Vector2(0.5f, 1f);
            rootRect.anchoredPosition = new Vector2(0f, -2f);
            rootRect.sizeDelta = new Vector2(0f, 22f);

            text = root.AddComponent<TextMeshProUGUI>();

            // The game's own font and material, so the strip matches everything else.
            text.font = panelText.font;
            text.fontSharedMaterial = panelText.fontSharedMaterial;
            text.fontSize = 16f;
            text.color = Color.white;
            text.alignment = TextAlignmentOptions.Bottom;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            // Not a raycast target, so it never takes clicks meant for slots below it.
            text.raycastTarget = false;
            text.richText = true;

            // A new component starts empty, so the next comparison must not match the old string.
            shownText = null;
            return true;
        }
    }
}
