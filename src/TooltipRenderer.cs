/*
 * Adds a line, in the trash border color, to item tooltips outside crafting when the tooltip hint
 * setting is on, a local player exists and that player's config flags the item.
 */
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace ZIM
{
    [HarmonyPatch(typeof(ItemDrop.ItemData))]
    internal static class TooltipRenderer
    {
        /// <summary>
        /// The parameter types pick which GetTooltip overload gets the postfix.
        /// </summary>
        [HarmonyPatch("GetTooltip", new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
        [HarmonyPostfix]
        public static void GetTooltip(ItemDrop.ItemData item, bool crafting, ref string __result)
        {
            if (crafting || !ZIMConfig.TrashConfig.DisplayTooltipHint.Value || !Player.m_localPlayer)
            {
                return;
            }

            if (UserConfig.GetPlayerConfig(Player.m_localPlayer.GetPlayerID()).IsItemNameConsideredTrashFlagged(
                    item.m_shared))
            {
                // Converted to a hex string without alpha for the rich-text color tag.
                string hexColor = ColorUtility.ToHtmlStringRGB(ZIMConfig.TrashConfig.BorderColorTrashFlaggedItem.Value);
                __result += $"\n<color=#{hexColor}>{ZIMText.Get("TrashFlaggedItemTooltip")}</color>";
            }
        }
    }
}
