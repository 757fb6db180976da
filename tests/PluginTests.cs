/*
 * Tests the plug-in through the inventory counts and the console text it writes. Run sends console
 * output to a new StringWriter, moves on one frame, runs the action and returns the text, so each
 * step's log can be asserted. Before each test every setting is reset and a game with no Knight V
 * is loaded.
 */
using System;
using System.IO;
using BelneTro.SotfCommon;
using PocketVehicles;
using PocketVehicles.Logic;
using Sons.Cutscenes;
using Sons.Gameplay;
using Sons.Localization;
using TheForest.Items.Inventory;
using TheForest.Utils;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>Harmony patches are per process: the plug-in loads once, and the tests of this one class
/// run one after another on the stand-in game, a new game each.</summary>
public class PluginTests
{
    private static readonly Plugin _plugin = new();
    private static readonly string _loadLog;

    /// <summary>
    /// Load runs once for the whole class, and its console output is kept for the load test.
    /// </summary>
    static PluginTests() => _loadLog = Run(_plugin.Load);

    /// <summary>
    /// Settings live in the one shared plug-in, so each is reset here, whatever the last test left.
    /// An empty StoredMessage makes the language's own text show.
    /// </summary>
    public PluginTests()
    {
        Plugin.Enabled.Value = true;
        Vehicles.KnightV.Storable.Value = true;
        Vehicles.KnightV.PickUpTo.Value = PickUpTarget.Backpack;
        Plugin.StoredMessage.Value = "";
        Plugin.MessageSeconds.Value = 3;
        Plugin.FullLogging.Value = false;
        LocalizationManager.CurrentLanguage = "English";
        LoadGame(0);
    }

    private static PlayerInventory Inventory => LocalPlayer.Inventory;
    private static int Id => Vehicles.KnightV.Id;
    private static int Stored => Inventory.AmountOf(Id, false, false);

    private static string Run(Action action)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        Time.frameCount++;
        action();
        return output.ToString();
    }

    private static string LoadGame(int knightVs) => Run(() =>
    {
        LocalPlayer.Inventory = new();
        // The save data gets knightVs Knight Vs, so LoadGame(1) loads a game with one in the
        // backpack.
        Inventory.Sons_Save_ISaveGameSerializer_TheForest_Items_Inventory_PlayerInventory_PlayerInventorySaveData__OnDeserialize(new() { Items = { [Id] = knightVs } });
    });

    private static string PutAwayOne()
    {
        // The count is cleared first, so each call puts a Knight V away into an empty backpack.
        Inventory.Items[Id] = 0;
        Inventory.Held = Id;
        return Run(Inventory.PutAway);
    }

    private static string TakeOut() => Run(() => Inventory.TryEquip(Id, true, false, false));

    [Fact]
    public void LoadsWithItsLineAndNoSelfCheckError()
    {
        Assert.Contains("[Info   :PocketVehicles] PocketVehicles 0.3.0 loaded.", _loadLog);
        Assert.DoesNotContain("[Error", _loadLog);
    }

    [Fact]
    public void PutAwayStoresTheKnightVAndDropsItWhenTheBackpackHasNoRoom()
    {
        PutAwayOne();
        Assert.Equal((0, 1), (Inventory.Held, Stored));
        // Here a second Knight V is in hand with one already stored. The hand empties and the
        // count stays 1, so it was dropped, not stored.
        Inventory.Held = Id;
        Run(Inventory.PutAway);
        Assert.Equal((0, 1), (Inventory.Held, Stored));
    }

    [Theory]
    [InlineData("General", "Enabled")]
    [InlineData("KnightV", "KeepInBackpack")]
    public void EitherSwitchOffDropsItAndOnAgainInPlayStoresIt(string section, string key)
    {
        // Either setting off makes the put-away drop the Knight V. Turning it back on mid-game,
        // with no load between, stores the next one.
        _plugin.Config[section, key].SetSerializedValue("false");
        PutAwayOne();
        Assert.Equal(0, Stored);
        Inventory.Held = Id;
        _plugin.Config[section, key].SetSerializedValue("true");
        Run(Inventory.PutAway);
        Assert.Equal(1, Stored);
    }

    [Fact]
    public void PickupGoesIntoTheBackpackOrHandsAndALaterTakeOutIsNotSkipped()
    {
        var pickUp = new PickUp { _itemId = Id };
        Run(pickUp.MainEffect);
        Assert.Equal((0, 1), (Inventory.Held, Stored));
        TakeOut();
        Assert.Equal((Id, 0), (Inventory.Held, Stored));
        // Picking up with one already in hand stores the new one and leaves the hand as it was,
        // giving (Id, 1).
        Run(pickUp.MainEffect);
        Assert.Equal((Id, 1), (Inventory.Held, Stored));

        LoadGame(0);
        Vehicles.KnightV.PickUpTo.Value = PickUpTarget.Hands;
        Run(pickUp.MainEffect);
        Assert.Equal((Id, 0), (Inventory.Held, Stored));
    }

    [Fact]
    public void ASaveLoadKeepsAStoredKnightVWithTheModOffAndShowsNoMessage()
    {
        Plugin.Enabled.Value = false;
        var log = LoadGame(1);
        Assert.Equal(1, Stored);
        Assert.Contains("Inventory loaded: 1 Knight V in the backpack.", log);
        Assert.DoesNotContain("put in the backpack", log);
        TakeOut();
        Run(Inventory.PutAway);
        Assert.Equal((0, 0), (Inventory.Held, Stored));
    }

    [Fact]
    public void TheBackpackSpotComesFromItsSettingsAfterALoadAndShowsOnlyAStoredKnightV()
    {
        Inventory.Held = Id;
        Run(InventoryCutscene.Play);
        var spot = Inventory.Spots[Id];
        Assert.Equal((-1.19f, 0.275f, 0.105f, 90f, 1f, true), (spot.X, spot.Y, spot.Z, spot.Tilt, spot.Scale, spot.Shown));
        // Changes made in play leave the spot as it is until the next load. After that load X is
        // 0.5, but a scale of 0 comes back as 1.
        Plugin.KnightVX.Value = 0.5f;
        Plugin.KnightVScale.Value = 0;
        Run(InventoryCutscene.Play);
        Assert.Equal(-1.19f, Inventory.Spots[Id].X);
        LoadGame(0);
        Run(InventoryCutscene.Play);
        spot = Inventory.Spots[Id];
        Assert.Equal((0.5f, 1f, false), (spot.X, spot.Scale, spot.Shown));
    }

    [Fact]
    public void TheStoredMessageIsCustomOrInTheGameLanguageNoneAtZeroSecondsAndABadTextIsLogged()
    {
        LocalizationManager.CurrentLanguage = "French";
        Assert.Contains("On screen for 3 s: Knight V rangé dans votre sac à dos.", PutAwayOne());
        Plugin.StoredMessage.Value = "Got {0}!";
        Assert.Contains("On screen for 3 s: Got Knight V!", PutAwayOne());
        // {1} has no argument, so formatting fails. The error is logged and the Knight V is still
        // stored.
        Plugin.StoredMessage.Value = "Bad {1}";
        Assert.Contains("[Error  :PocketVehicles] Stored-vehicle message failed", PutAwayOne());
        Assert.Equal(1, Stored);
        Plugin.MessageSeconds.Value = 0;
        Assert.DoesNotContain("On screen", PutAwayOne());
    }

    [Fact]
    public void ModLogChangedOnlyWithFullLoggingAndOnceOnlyOnce()
    {
        // Changed gives false while full logging is off. Once it is on, Changed is true only when
        // a key's value differs from the last one: 1, 1, 2 gives true, false, true.
        Assert.False(ModLog.Changed(-1, "test", 1));
        Assert.DoesNotContain("applied", Run(() => Plugin.Enabled.Value = false));
        Plugin.FullLogging.Value = true;
        Assert.True(ModLog.Changed(-1, "test", 1));
        Assert.False(ModLog.Changed(-1, "test", 1));
        Assert.True(ModLog.Changed(-1, "test", 2));
        Assert.Contains("MaxAmount 1 applied", Run(() => Plugin.Enabled.Value = true));
        // Once writes a given key's line only the first time.
        Assert.Equal("[Info   :PocketVehicles] once\n", Run(() =>
        {
            ModLog.Once("test", "once");
            ModLog.Once("test", "once");
        }));
    }
}
