/*
 * Registers debug console commands, through the Tilde ConsoleCommand attribute, that add, remove,
 * enchant, clear and list items in the inventory held by the GameState singleton. Each command
 * resolves ids through record lookups and logs its outcome with Debug.LogFormat.
 */
using UnityEngine;
using System;

class InventoryConsoleCommands
{
    [Tilde.ConsoleCommand ("add_item", "Usage: add_item [id] [OPTIONAL: number] - Add number of item with id to inventory.")]
    public static void Command_AddItemToInventory (string[] vals)
    {
        var itemRecord = ItemRecord.Find (vals[0]);
        if (itemRecord != null)
        {
            // The count defaults to 1; CreateItem runs with no toast, and because flagAsNew
            // defaults to true, a new stack can get a new tag.
            var qty = vals.Length > 1 ? Convert.ToInt32 (vals[1]) : 1;
            Singleton<GameState>.Instance.inventory.CreateItem(itemRecord, qty, false);
            
            Debug.LogFormat ("Added {0} of item {1}", qty, itemRecord.id);
        }
        else
        {
            Debug.LogFormat ("Item {0} not found in Item Record!", vals[0]);
        }
    }

    [Tilde.ConsoleCommand ("remove_item", "Remove an item from inventory")]
    public static void Command_RemoveItemFromInventory (string[] vals)
    {
        var itemRecord = ItemRecord.Find (vals[0]);
        if (itemRecord != null)
        {
            // Removes a single unit through the id-based RemoveItem, which removes nothing when
            // the item is not held.
            Singleton<GameState>.Instance.inventory.RemoveItem(itemRecord.id, 1);
        }
        else
        {
            Debug.LogFormat ("Item {0} not found in Item Record!", vals[0]);
        }
    }

    [Tilde.ConsoleCommand ("add_enchanted_item", "Usage: add_enchanted_item [id] [enchantIdd] - Add item with id enchanted with enchantId to inventory.")]
    public static void Command_AddEnchantedItemToInventory (string[] vals)
    {
        if (vals.Length >= 2)
        {
            var itemRecord = ItemRecord.Find (vals[0]);
            if (itemRecord != null)
            {
                var enchantRecord = BC.EnchantmentRecord.Find (vals[1]);
                if (enchantRecord != null)
                {
                    var itemInstance = Singleton<GameState>.Instance.inventory.CreateItem(itemRecord, 1, false);
                    // The enchantment goes on the instance CreateItem returned, at that instance's
                    // current rarity.
                    itemInstance.Enchant (enchantRecord, -1, itemInstance.rarity);

                    Debug.LogFormat ("Added {0} with enchantment {1}", itemRecord.id, enchantRecord.id);
                }
                else
                {
                    Debug.LogFormat ("Enchantment {0} not found!", vals[1]);
                }
            }
            else
            {
                Debug.LogFormat ("Item {0} not found!", vals[0]);
            }
        }
        else
        {
            Debug.LogFormat ("Incorrect number of args for add_enchanted_item!");
        }
    }

    [Tilde.ConsoleCommand ("clear_inventory", "Remove all from inventory")]
    public static void Command_ClearInventory (string[] vals)
    {
        // Zeroes both currencies and clears items and fish.
        Singleton<GameState>.Instance.inventory.Reset();
    }

    [Tilde.ConsoleCommand ("inv", "List inventory")]
    public static void Command_Inv(string[] vals)
    {
        // Lists gold and item stacks only; shadow coins and fish are not shown.
        Debug.LogFormat("{0} gold", Singleton<GameState>.Instance.inventory.gold);
        foreach (ItemInstance item in Singleton<GameState>.Instance.inventory.items)
        {
            Debug.LogFormat("{0}x {1} ({2})", item.quantity, item.record.name, item.record.id);
        }
    }
}
