// Stand-in for the game (Unity and the game's own code), which cannot be had here: one Knight V card
// and the plain inventory steps PocketVehicles patches or calls, no more.
using System;
using System.Collections.Generic;
using Sons.Items.Core;
using TheForest.Items.Inventory;
using TheForest.Utils;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Stepped by the host, one a command.</summary>
        public static int frameCount;
    }
}

namespace Sons.Items.Core
{
    public class ItemData
    {
        public int Id;
        public string Name;
        /// <summary>How many the backpack holds; 0 = carried in hand only.</summary>
        public int MaxAmount;
    }

    public static class ItemDatabaseManager
    {
        public static List<ItemData> Items = new() { new() { Id = 630, Name = "Knight V", MaxAmount = 0 } };

        public static ItemData ItemById(int id) => Items.Find(i => i.Id == id);
    }
}

namespace Sons.Localization
{
    public static class LocalizationManager
    {
        public static string CurrentLanguage = "English";

        /// <summary>The stand-in has only the card's own name, whatever the language.</summary>
        public static string ItemName(int itemId) => ItemDatabaseManager.ItemById(itemId).Name;
    }
}

public static class SonsTools
{
    public static void ShowMessage(string text, float seconds) => Console.WriteLine($"On screen for {seconds} s: {text}");
}

namespace TheForest.Utils
{
    public static class LocalPlayer
    {
        public static PlayerInventory Inventory;
    }
}

namespace TheForest.Items.Inventory
{
    public class BackpackSpot
    {
        public float X, Y, Z, Tilt, Scale;
        public bool Shown;
    }

    public class PlayerInventory
    {
        public Dictionary<int, int> Items = new();
        /// <summary>The item id in hand, 0 = none.</summary>
        public int Held;
        public Dictionary<int, BackpackSpot> Spots = new();

        public bool AddItem(int itemId, int amount = 1)
        {
            var count = AmountOf(itemId, false, false) + amount;
            if (count > ItemDatabaseManager.ItemById(itemId).MaxAmount) return false;
            Items[itemId] = count;
            return true;
        }

        public bool TryEquip(int itemId, bool fromBackpack, bool b2, bool b3)
        {
            if (fromBackpack && AmountOf(itemId, false, false) == 0) return false;
            PutAway();
            if (fromBackpack) Items[itemId]--;
            Held = itemId;
            return true;
        }

        public int AmountOf(int itemId, bool b1, bool b2) => Items.GetValueOrDefault(itemId);

        /// <summary>The put-away key, swimming, ziplines...: what does not fit drops.</summary>
        public void PutAway()
        {
            if (Held == 0) return;
            if (!AddItem(Held)) Console.WriteLine($"Item {Held} dropped on the ground.");
            Held = 0;
        }

        public class PlayerInventorySaveData
        {
            public Dictionary<int, int> Items = new();
        }

        /// <summary>Reads the save through AddItem: items whose card does not hold them are lost.</summary>
        public void Sons_Save_ISaveGameSerializer_TheForest_Items_Inventory_PlayerInventory_PlayerInventorySaveData__OnDeserialize(PlayerInventorySaveData data)
        {
            foreach (var (id, count) in data.Items) AddItem(id, count);
        }
    }
}

namespace Sons.Gameplay
{
    public class PickUp
    {
        public int _itemId;

        public void MainEffect()
        {
            var inventory = LocalPlayer.Inventory;
            if (!inventory.TryEquip(_itemId, false, false, false) && !inventory.AddItem(_itemId))
                Console.WriteLine($"Item {_itemId} stays on the ground.");
        }
    }
}

namespace Sons.Cutscenes
{
    public static class InventoryCutscene
    {
        /// <summary>Opens the backpack; the game cannot lay out an item it never placed.</summary>
        public static void Play()
        {
            var inventory = LocalPlayer.Inventory;
            inventory.PutAway();
            foreach (var (id, count) in inventory.Items)
                if (count > 0 && !inventory.Spots.ContainsKey(id))
                    throw new InvalidOperationException($"Item {id} has no backpack spot.");
        }
    }
}
