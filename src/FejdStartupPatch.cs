/*
 * Loads the mod's translations when the start screen's Awake runs, through a Harmony postfix.
 */
using HarmonyLib;
using UnityEngine;

namespace ZIM
{
    [HarmonyPatch(typeof(FejdStartup))]
    internal class FejdStartupPatch
    {
        [HarmonyPatch("Awake")]
        [HarmonyPostfix]
        private static void FejdStartupAwakePatch()
        {
            LocalizationLoader.SetupTranslations();
        }
    }
}
