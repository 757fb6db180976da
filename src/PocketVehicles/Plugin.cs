/*
 * Load binds every setting first, fills the Knight V's Vehicle record in Vehicles, and hands
 * FullLogging to ModLog before PatchAll, so the hooks below already have settings and logging when
 * they first run. Each hook forwards one game event to Vehicles: a pickup, an equip that may be
 * refused, a successful item add, an inventory load and the backpack screen opening. The load hook
 * stores its frame number in _loadingFrame, which lets AddItem calls made during that same frame
 * be told apart from later ones. Changing Enabled or KeepInBackpack reruns Vehicles.Apply(false)
 * at once.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using PocketVehicles.Logic;

namespace PocketVehicles;

/// <summary>
/// The plugin id is the same string that Harmony uses as its id in Load.
/// </summary>
[BepInPlugin("galteno.sotf.pocketvehicles", "PocketVehicles", Version)]
public class Plugin : BasePlugin
{
    /// <summary>
    /// The BepInPlugin attribute and the load message both use it.
    /// </summary>
    internal const string Version = "0.3.0";

    internal static ManualLogSource Logger;
    internal static ConfigEntry<bool> Enabled;
    internal static ConfigEntry<float> KnightVX, KnightVY, KnightVZ, KnightVTilt, KnightVScale;
    internal static ConfigEntry<string> StoredMessage;
    internal static ConfigEntry<float> MessageSeconds;
    internal static ConfigEntry<bool> FullLogging;

    public override void Load()
    {
        // Set first so that Texts.SelfCheck and every later step can already log.
        Logger = Log;
        Texts.SelfCheck();

        Enabled = Config.Bind("General", "Enabled", true,
            "True = the Knight V can be kept in your backpack like any item (settings below). " +
            "False = the game's behaviour: carried in hand only, put down on the ground when put " +
            "away. A Knight V already in your backpack is never thrown away when a save loads; take " +
            "it out to use it. The hang glider needs no mod: the game already keeps it in the backpack.");

        // Storable must exist before its SettingChanged handler is attached further down. PickUpTo
        // gets no handler, so a change to it is only seen the next time it is read.
        Vehicles.KnightV = new Vehicles.Vehicle
        {
            Name = "Knight V",
            Storable = Config.Bind("KnightV", "KeepInBackpack", true,
                "True = the Knight V goes into your backpack instead of falling to the ground whenever " +
                "the game puts it away (put-away key, opening the backpack, swimming, ziplines...), and " +
                "comes back out from the backpack like any item; it can be put on one of the game's " +
                "quick slots like a tool (its key takes it out and puts it back). It keeps its battery " +
                "charge. It drops on the ground when your backpack has no room, as any item does. " +
                "False = the game's behaviour for the Knight V. Default true."),
            PickUpTo = Config.Bind("KnightV", "PickUpInto", PickUpTarget.Backpack,
                "Where the Knight V goes when you pick it up with the game's prompt. Backpack = " +
                "straight into your backpack (take it out from there). Hands = in your hands, as in " +
                "the game; putting it away then stores it. Default Backpack. Only when KeepInBackpack is true."),
        };
        // In this and the next four ConfigDescriptions the null means no acceptable-value range,
        // so BepInEx stores any float as typed. The "ReloadSave" string is passed as a tag.
        KnightVX = Config.Bind("KnightV", "BackpackSpotX", -1.19f,
            new ConfigDescription(
                "Where the Knight V lies in the open backpack, left (-) to right (+), in metres of the backpack " +
                "(items there are life-size: a rifle is 1 m). Default -1.19 (a free spot measured in the game's " +
                "files, among the books and the money). Takes effect after loading a game.",
                null, "ReloadSave"));
        KnightVY = Config.Bind("KnightV", "BackpackSpotHeight", 0.275f,
            new ConfigDescription(
                "Height of the Knight V above the backpack, in metres. Default 0.275 (half its width, so it " +
                "lies on the backpack when on its side). Raise it if it sinks in, lower it if it floats. " +
                "Takes effect after loading a game.",
                null, "ReloadSave"));
        KnightVZ = Config.Bind("KnightV", "BackpackSpotZ", 0.105f,
            new ConfigDescription(
                "Where the Knight V lies in the open backpack, near (-) to far (+), in metres of the backpack. " +
                "Default 0.105. Takes effect after loading a game.",
                null, "ReloadSave"));
        KnightVTilt = Config.Bind("KnightV", "BackpackTiltDegrees", 90f,
            new ConfigDescription(
                "How far the Knight V is turned onto its side in the backpack, in degrees. Default 90 (lying " +
                "on its side). 0 = standing on its wheel (then set BackpackSpotHeight to about 0.28). " +
                "Takes effect after loading a game.",
                null, "ReloadSave"));
        KnightVScale = Config.Bind("KnightV", "BackpackModelScale", 1f,
            new ConfigDescription(
                "Size of the Knight V shown in the backpack, times its real size. Default 1 (life-size, " +
                "like the other items there). Advised: 0.5 to 1.2. 0 or less = 1. Takes effect after " +
                "loading a game.",
                null, "ReloadSave"));
        StoredMessage = Config.Bind("Texts", "StoredMessage", "",
            "On-screen message when the Knight V goes into your backpack; {0} = its name in the game's " +
            "language. Empty = automatic, in the game's language.");
        MessageSeconds = Config.Bind("Texts", "MessageSeconds", 3f,
            "Seconds the on-screen message stays. Default 3 (the game's own message length). Advised: " +
            "2 to 6. 0 or less = no message.");
        FullLogging = Config.Bind("Debug", "FullLogging", false,
            "True = the BepInEx log gets every step useful to diagnose a problem (the Knight V's item " +
            "settings applied, each put-away, its backpack spot and what it shows). False = only loading, " +
            "version, errors, the Knight V's game settings once, and one line per pickup or Knight V put " +
            "in the backpack.");
        // Must come before PatchAll, because the hooks call ModLog.Trace, which reads FullLogging.
        BelneTro.SotfCommon.ModLog.Init(Logger, FullLogging);

        // Both handlers make the same call that the load and backpack hooks make.
        Enabled.SettingChanged += (_, _) => Vehicles.Apply(false);
        Vehicles.KnightV.Storable.SettingChanged += (_, _) => Vehicles.Apply(false);

        // PatchAll applies every HarmonyPatch class in this assembly, including the nested classes
        // in Patches.
        new Harmony("galteno.sotf.pocketvehicles").PatchAll();
        Logger.LogInfo($"PocketVehicles {Version} loaded.");
    }
}

internal static class Patches
{
    /// <summary>
    /// Starts at -1, a value Time.frameCount never has, so no AddItem call counts as part of a load
    /// before the first save is read.
    /// </summary>
    private static int _loadingFrame = -1;

    /// <summary>The game's pickup puts one in hand; here it is optionally put straight into
    /// the backpack instead. In a HarmonyPatch subclass of its own: Harmony takes only the
    /// first patch method in the containing class.</summary>
    [HarmonyPatch(typeof(Sons.Gameplay.PickUp), nameof(Sons.Gameplay.PickUp.MainEffect))]
    private static class Pickup
    {
        /// <summary>
        /// Runs before the game's MainEffect with the item id taken from the pickup. An exception
        /// is logged and the game's pickup still runs.
        /// </summary>
        private static void Prefix(Sons.Gameplay.PickUp __instance)
        {
            try { Vehicles.PickingUp(__instance._itemId); }
            catch (Exception e) { Plugin.Logger.LogError($"Pickup check failed (the game's pickup goes on): {e}"); }
        }
    }

    [HarmonyPatch(typeof(TheForest.Items.Inventory.PlayerInventory), nameof(TheForest.Items.Inventory.PlayerInventory.TryEquip),
        new System.Type[] { typeof(int), typeof(bool), typeof(bool), typeof(bool) })]
    private static class SkipEquip
    {
        // __0 is the item id, the first int argument. When Vehicles.IntoBackpack says no,
        // returning true lets the game equip as usual. Otherwise the original is skipped and
        // TryEquip reports false to its caller.
        private static bool Prefix(int __0, ref bool __result)
        {
            if (!Vehicles.IntoBackpack(__0)) return true;
            BelneTro.SotfCommon.ModLog.Trace($"Item {__0} stays in the backpack: taking it in hand skipped (PickUpInto = Backpack).");
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(TheForest.Items.Inventory.PlayerInventory), nameof(TheForest.Items.Inventory.PlayerInventory.AddItem))]
    private static class Add
    {
        private static void Postfix(TheForest.Items.Inventory.PlayerInventory __instance, int __0, bool __result)
        {
            // Only adds that the game reports as successful reach Vehicles.Added.
            if (!__result) return;
            // The third argument is true only when the add happens in the same frame as the latest
            // inventory load.
            try { Vehicles.Added(__instance, __0, UnityEngine.Time.frameCount == _loadingFrame); }
            catch (Exception e) { Plugin.Logger.LogError($"Stored-vehicle message failed: {e}"); }
        }
    }

    [HarmonyPatch(typeof(TheForest.Items.Inventory.PlayerInventory),
        nameof(TheForest.Items.Inventory.PlayerInventory.Sons_Save_ISaveGameSerializer_TheForest_Items_Inventory_PlayerInventory_PlayerInventorySaveData__OnDeserialize))]
    private static class Load
    {
        private static void Prefix()
        {
            // The frame is stored before Apply runs, so it is set even when Apply throws.
            _loadingFrame = UnityEngine.Time.frameCount;
            try { Vehicles.Apply(true); }
            catch (Exception e) { Plugin.Logger.LogError($"Vehicle cards not set before the load: {e}"); }
        }

        private static void Postfix(TheForest.Items.Inventory.PlayerInventory __instance)
        {
            try
            {
                // The prefix ran Apply(true) before the inventory was read. Once the read is done,
                // Apply(false) runs, the same call that the settings and the backpack opening use.
                // The count logged after it uses the game's AmountOf for the Knight V's id.
                Vehicles.Apply(false);
                var v = Vehicles.KnightV;
                Plugin.Logger.LogInfo($"Inventory loaded: {__instance.AmountOf(v.Id, false, false)} {v.Name} in the backpack.");
            }
            catch (Exception e) { Plugin.Logger.LogError($"Vehicle cards not set after the load: {e}"); }
        }
    }

    /// <summary>Right before the backpack screen opens the Knight V must have a valid placing;
    /// once it has opened, its backpack place is refreshed.</summary>
    [HarmonyPatch(typeof(Sons.Cutscenes.InventoryCutscene), nameof(Sons.Cutscenes.InventoryCutscene.Play))]
    private static class OpenBackpack
    {
        private static void Prefix()
        {
            try
            {
                // Apply runs before EnsureKnightVPlace, so the placing check sees the current
                // settings.
                Vehicles.Apply(false);
                Vehicles.EnsureKnightVPlace(TheForest.Utils.LocalPlayer.Inventory);
            }
            catch (Exception e) { Plugin.Logger.LogError($"Backpack opening check failed: {e}"); }
        }

        private static void Postfix()
        {
            // Runs after InventoryCutscene.Play has started the backpack screen.
            try { Vehicles.Sync(TheForest.Utils.LocalPlayer.Inventory); }
            catch (Exception e) { Plugin.Logger.LogError($"Knight V backpack place refresh failed: {e}"); }
        }
    }
}
