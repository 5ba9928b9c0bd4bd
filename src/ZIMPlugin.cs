/*
 * The plugin's start: binds the settings, sets the placeholder sprites and patches every
 * [HarmonyPatch] class of the assembly.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace ZIM;

[BepInPlugin(GUID, "ZIM", "0.3.0")]
public class ZIMPlugin : BaseUnityPlugin
{
    public const string GUID = "zim.valheim";

    protected void Awake()
    {
        Helper.Logger = Logger;
        ZIMConfig.LoadConfig(this);
        TrashModule.trashSprite = BlankSprite();
        TrashModule.bgSprite = BlankSprite();
        BorderRenderer.border = BlankSprite();
        new Harmony(GUID).PatchAll();
    }

    // Blank placeholder art made in code.
    private static Sprite BlankSprite() => Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
}
