/*
 * Makes the Knight V item storable in the backpack and steers its pickups there, under config
 * switches. Vehicle finds the game's item card on first use and records the card's own MaxAmount,
 * which Apply either raises to at least 1 or restores. PickingUp stamps the frame of a Knight V
 * pickup, so IntoBackpack, asked later in that same frame, can route it to the backpack instead of
 * the hands. EnsureKnightVPlace must create the backpack spot before Sync runs, since Sync indexes
 * the spot directly.
 */
using System;
using BelneTro.SotfCommon;
using BepInEx.Configuration;
using Sons.Items.Core;
using Sons.Localization;
using TheForest.Items.Inventory;

namespace PocketVehicles.Logic;

internal enum PickUpTarget { Backpack, Hands }

internal static class Vehicles
{
    /// <summary>
    /// Must be set before any method here runs, as every one of them dereferences it.
    /// </summary>
    internal static Vehicle KnightV;

    /// <summary>The frame of the last Knight V pickup: its TryEquip comes in the same frame.</summary>
    private static int _pickUpFrame = -1;

    internal class Vehicle
    {
        internal string Name;
        internal ConfigEntry<bool> Storable;
        internal ConfigEntry<PickUpTarget> PickUpTo;
        internal int GameMaxAmount { get; private set; }
        private ItemData _card;

        internal int Id => Card().Id;

        /// <summary>Found on first use, when the game's item cards are there; the card's own MaxAmount
        /// is kept before it is ever changed.</summary>
        internal ItemData Card()
        {
            if (_card != null) return _card;
            // Name must match a card's name exactly; the result is cached, so this lookup runs
            // once.
            _card = ItemDatabaseManager.Items.Find(i => i.Name == Name);
            GameMaxAmount = _card.MaxAmount;
            ModLog.Once(Name, $"{Name}: item {_card.Id}, the game's MaxAmount {GameMaxAmount} (0 = carried in hand only).");
            return _card;
        }
    }

    /// <summary>While a save loads, a Knight V already in the backpack is kept whatever the switches say.</summary>
    internal static void Apply(bool loading)
    {
        var card = KnightV.Card();
        // && binds before ||, so loading alone is enough to keep the item.
        var keep = loading || Plugin.Enabled.Value && KnightV.Storable.Value;
        // With the game's MaxAmount 0, keeping gives Max(1, 0) = 1 and not keeping gives back 0; a
        // game value of 3 stays 3 either way.
        card.MaxAmount = keep ? Math.Max(1, KnightV.GameMaxAmount) : KnightV.GameMaxAmount;
        if (ModLog.Changed(card.Id, "MaxAmount", card.MaxAmount))
            ModLog.Trace($"{KnightV.Name}: MaxAmount {card.MaxAmount} applied ({(keep ? "kept in the backpack" : "the game's value")}).");
    }

    internal static void PickingUp(int itemId)
    {
        if (itemId != KnightV.Id) return;
        _pickUpFrame = UnityEngine.Time.frameCount;
        Plugin.Logger.LogInfo($"{KnightV.Name} picked up (PickUpInto = {KnightV.PickUpTo.Value}).");
    }

    /// <summary>
    /// A pickup stamped in an earlier frame no longer counts.
    /// </summary>
    internal static bool IntoBackpack(int itemId) =>
        itemId == KnightV.Id && _pickUpFrame == UnityEngine.Time.frameCount && Plugin.Enabled.Value
        && KnightV.Storable.Value && KnightV.PickUpTo.Value == PickUpTarget.Backpack;

    internal static void Added(PlayerInventory inventory, int itemId, bool loading)
    {
        // Items restored from a save raise neither the log line nor the message.
        if (loading || itemId != KnightV.Id) return;
        Plugin.Logger.LogInfo($"{KnightV.Name} put in the backpack ({inventory.AmountOf(itemId, false, false)} there).");
        var seconds = Plugin.MessageSeconds.Value;
        // Zero or fewer seconds turns off only the on-screen message, not the log line above.
        if (seconds <= 0) return;
        var text = Plugin.StoredMessage.Value;
        // The text is a format string whose {0} receives the item's name.
        if (string.IsNullOrEmpty(text)) text = Texts.Stored(LocalizationManager.CurrentLanguage);
        SonsTools.ShowMessage(string.Format(text, LocalizationManager.ItemName(itemId)), seconds);
    }

    /// <summary>Read only when the inventory has no spot yet, so the settings hold from the next load.</summary>
    internal static void EnsureKnightVPlace(PlayerInventory inventory)
    {
        if (inventory.Spots.ContainsKey(KnightV.Id)) return;
        var scale = Plugin.KnightVScale.Value;
        // A scale of 0 or less would hide the model, so it becomes 1.
        inventory.Spots[KnightV.Id] = new()
        {
            X = Plugin.KnightVX.Value, Y = Plugin.KnightVY.Value, Z = Plugin.KnightVZ.Value,
            Tilt = Plugin.KnightVTilt.Value, Scale = scale > 0 ? scale : 1,
        };
    }

    internal static void Sync(PlayerInventory inventory)
    {
        var spot = inventory.Spots[KnightV.Id];
        spot.Shown = inventory.AmountOf(KnightV.Id, false, false) > 0;
        // The position, tilt, scale and visibility are folded into one hash, so a change to any of
        // them counts as a change.
        if (ModLog.Changed(KnightV.Id, "Spot", HashCode.Combine(spot.X, spot.Y, spot.Z, spot.Tilt, spot.Scale, spot.Shown)))
            Plugin.Logger.LogInfo($"{KnightV.Name} backpack spot {spot.X} {spot.Y} {spot.Z}, tilt {spot.Tilt}, " +
                $"scale {spot.Scale}: {(spot.Shown ? "shown" : "hidden")}.");
    }
}
