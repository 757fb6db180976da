// The host's part: does what BepInEx does (creates the plug-in, calls Load), then plays the player,
// one command a line, each one frame.
using System;
using System.Linq;
using PocketVehicles;
using Sons.Cutscenes;
using Sons.Gameplay;
using Sons.Items.Core;
using Sons.Localization;
using TheForest.Items.Inventory;
using TheForest.Utils;

// Runs the plug-in as a text game on standard input. A first load of an empty save starts a new
// game, and each line then acts on LocalPlayer.Inventory. After every known command, the hand and
// each backpack item with a count above zero are printed. The save command keeps the current
// items, and a later load or the start of a new game replaces the whole inventory with them.
const int knightV = 630;
var plugin = new Plugin();
plugin.Load();
var save = new PlayerInventory.PlayerInventorySaveData();
LoadGame();

string line;
while ((line = Console.ReadLine()) != null)
{
    UnityEngine.Time.frameCount++;
    var words = line.Trim().Split(' ', 2);
    var inventory = LocalPlayer.Inventory;
    switch (words[0])
    {
        case "set" when words.Length == 2:
            var setting = words[1].Split(' ', 2);
            var key = setting[0].Split('.', 2);
            // With no dot, as in "set Enabled true", key[0] and key[^1] are both "Enabled", so the
            // section and key are the same word; a missing value is passed as an empty string.
            plugin.Config[key[0], key[^1]].SetSerializedValue(setting.Length == 2 ? setting[1] : "");
            break;
        case "pickup": new PickUp { _itemId = knightV }.MainEffect(); break;
        case "putaway": inventory.PutAway(); break;
        case "equip": inventory.TryEquip(knightV, true, false, false); break;
        case "open":
            InventoryCutscene.Play();
            foreach (var (id, s) in inventory.Spots)
                Console.WriteLine($"Backpack spot: {Name(id)} at {s.X} {s.Y} {s.Z}, tilt {s.Tilt}, scale {s.Scale}, {(s.Shown ? "shown" : "hidden")}");
            break;
        case "save": save = new() { Items = new(inventory.Items) }; break;
        case "load": LoadGame(); break;
        case "language" when words.Length == 2: LocalizationManager.CurrentLanguage = words[1]; break;
        default:
            Console.WriteLine("Commands: set Section.Key value, pickup, putaway, equip, open, save, load, language NAME");
            // Unknown commands, and set or language with nothing after them, print the help and
            // skip the status line below.
            continue;
    }
    // Read again because load puts a new inventory in LocalPlayer.Inventory.
    inventory = LocalPlayer.Inventory;
    var items = inventory.Items.Where(i => i.Value > 0).Select(i => $"{i.Value} {Name(i.Key)}");
    Console.WriteLine($"In hand: {(inventory.Held == 0 ? "nothing" : Name(inventory.Held))}; backpack: {string.Join(", ", items.DefaultIfEmpty("empty"))}");
}

static string Name(int id) => ItemDatabaseManager.ItemById(id).Name;

// A new game goes through the same load, with an empty save.
void LoadGame()
{
    LocalPlayer.Inventory = new();
    LocalPlayer.Inventory.Sons_Save_ISaveGameSerializer_TheForest_Items_Inventory_PlayerInventory_PlayerInventorySaveData__OnDeserialize(save);
}
