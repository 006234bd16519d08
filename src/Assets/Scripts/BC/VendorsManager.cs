using System;
using System.Collections.Generic;
using UnityEngine;

namespace BC {
    /// <summary>
    /// This manages everything related to vendors and the inventory they carry.
    ///
    /// Since a lot of the logic is determining which items a vendor should have, based on the records, vendor tags, dungeon levels, etc...
    /// I expect the code to be a bit more complicated than is usual.
    /// </summary>
    public class VendorsManager : Singleton<VendorsManager>, ISaveState {
        /// <summary>
        /// Marks items the player sold to a vendor. Buying one back costs its sell value, not a
        /// marked-up price.
        /// </summary>
        public const string BUYBACK_ID = "buyback";

        private List<string> m_vendorTags;

        //
        // Construction / Destruction
        //
        public VendorsManager()
        {
            inventories = new Dictionary<string, VendorInventory>();
            m_vendorTags = new List<string>();
            // The listener is registered here and removed only in the finalizer.
            SimpleEventSystem.Instance.RegisterEventListener("GametimeDayChange", OnDayPassed);
        }

        ~VendorsManager()
        {
            SimpleEventSystem.Instance.DeregisterEventListener("GametimeDayChange", OnDayPassed);
        }

        Dictionary<string, VendorInventory> inventories { get; set; }

        //
        // Vendor Tags - used to figure out if certain Monster/LootDrops should be in the vendor's inventory
        //
        public void AddVendorTag(string tag)
        {
            // Tags are kept unique, so a single Remove fully deactivates a tag.
            if (!m_vendorTags.Contains(tag)) {
                m_vendorTags.Add(tag);
            }
        }

        public void RemoveVendorTag(string tag)
        {
            m_vendorTags.Remove(tag);
        }

        public bool IsVendorTagActive(string tag)
        {
            return m_vendorTags.Contains(tag);
        }

        public bool HasSale(string vendorId)
        {
            // The lookup creates and stocks the vendor's inventory on first use, so even this
            // query can spawn items.
            VendorInventory inv = GetInventoryForVendor(vendorId) as VendorInventory;
            return (inv != null && inv.HasSale());
        }

        public bool IsOnSale(string vendorId, string itemId, string entryId)
        {
            VendorInventory inv = GetInventoryForVendor(vendorId) as VendorInventory;
            return (inv != null && inv.IsOnSale(itemId, entryId));
        }

        private bool AreEntryTagsActive(VendorEntryRecord entry)
        {
            // Assumed that all vendor tags are required to be active.
            foreach (string tag in entry.tags) {
                if (!IsVendorTagActive(tag)) {
                    return false;
                }
            }

            return true;
        }

        private bool IsEntryWithinLevelRange(int level, VendorEntryRecord entry)
        {
            // Entries without a level ignore the level
            if (entry.level.Count > 1) {
                // Two values give an inclusive range: [5, 10] accepts levels 5 to 10. Any values
                // past the second are ignored.
                return (level >= entry.level[0] && level <= entry.level[1]);
            }
            else if (entry.level.Count == 1) {
                // A single value accepts within 3 either side: [8] accepts levels 5 to 11.
                return (Mathf.Abs(level - entry.level[0]) <= 3);
            }
            return true;

        }

        /// <summary>
        /// Returns how many days to recharge the vendor inventory based on the enum
        /// </summary>
        /// <returns>The number of days to recharge inventory, if the enum is NONE or the value is outside the
        /// range then a 0 is returned.</returns>
        /// <param name="interval">Interval.</param>
        private int NumDaysForInterval(RefreshInventoryInterval interval)
        {
            switch (interval) {
            case RefreshInventoryInterval.DAILY:
                return 1;
            case RefreshInventoryInterval.EVERY_OTHER_DAY:
                return 2;
            case RefreshInventoryInterval.EVERY_THIRD_DAY:
                return 3;
            }
            return 0;
        }

        //
        // A few convenience functions to bring simplicity to the main functions
        //

        private bool ShouldBeActive(VendorEntryRecord entry)
        {
            // Entry is valid when all the Tags are active and the level range is correct...
            bool isTagActive = AreEntryTagsActive(entry);
            // Level gating uses the highest unlocked hero level, not the current dungeon level.
            bool isLevelRangeValid = IsEntryWithinLevelRange(Singleton<GameState>.Instance.GetHighestUnlockedHeroLevel(), entry);
            return (isTagActive && isLevelRangeValid);
        }

        private bool DoesVendorEntryNeedRefresh(int numDaysPassed, VendorInventory inv, VendorEntryRecord entry)
        {
            //
            // We need a reset if our days past exceeds how long entries should cycle or the tags aren't the same as they used to be
            bool entryShouldBeActive = ShouldBeActive(entry);
            bool entryIsActive = inv.IsEntryActive(entry.id);

            // A change in activity always forces a refresh, even for entries with interval NONE.
            if (entryShouldBeActive != entryIsActive) {
                return true;
            }

            if (entry.intervalToRefresh == RefreshInventoryInterval.NONE) {
                return false;
            }
            // An entry that stays inactive always refreshes, which clears it and spawns nothing.
            // For example, with EVERY_OTHER_DAY, age 1 and 1 day passed, 1 + 1 >= 2 triggers a
            // restock.
            return (!entryIsActive || numDaysPassed + inv.GetEntryAge(entry.id) >= NumDaysForInterval(entry.intervalToRefresh));
        }

        private bool RollChanceToSpawn(VendorEntryRecord entry, int stage)
        {
            // Random.Range(0, 100) returns 0 to 99. A chance of 100 always passes, and a chance of
            // 0 still passes 1 time in 100.
            return (entry.itemSpawnChance[stage] >= UnityEngine.Random.Range(0, 100));
        }

        private bool RollChanceToGoOnSale(VendorEntryRecord entry, int stage)
        {
            return (entry.salePriceChance[stage] >= UnityEngine.Random.Range(0, 100));
        }

        private int RollNumToSpawn(VendorEntryRecord entry)
        {
            if (entry.itemSpawnNumRange != null) {
                if (entry.itemSpawnNumRange.Count > 1) {
                    // The integer Range excludes the upper bound, so [1, 4] yields 1 to 3. With no
                    // range, the result is -1.
                    return UnityEngine.Random.Range(entry.itemSpawnNumRange[0], entry.itemSpawnNumRange[1]);
                }
                else if (entry.itemSpawnNumRange.Count == 1) {
                    return entry.itemSpawnNumRange[0];
                }
            }
            return -1;
        }

        private ItemInstance SpawnRandomItemForEntry(List<ItemRecord> unspawnedItems, VendorInventory inv, VendorEntryRecord entry)
        {
            int num = RollNumToSpawn(entry);
            // The caller's loop condition guarantees that unspawnedItems is not empty here.
            ItemRecord rec = unspawnedItems[UnityEngine.Random.Range(0, unspawnedItems.Count)];
            ItemInstance item = inv.CreateItem(rec, num, false, true);

            item.vendorEntry = entry.id;
            item.rarity = entry.sellAtRarity;

            return item;
        }

        private void SpawnIndividualInventoryEntry(VendorInventory inv, VendorEntryRecord entry)
        {
            if (ShouldBeActive(entry)) {
                // Mark the entry as active with a fresh age
                inv.IncreaseEntryAge(entry.id, 0);

                //
                // Check each spawn stage to see if we should spawn something and if we should, select it from all valid records
                if (entry.itemSpawnChance.Count >= 1) {
                    List<ItemRecord> unspawnedItems = new List<ItemRecord>();
                    unspawnedItems.AddRange(entry.itemList);

                    // Remove anything that has a setFlagOnLoot that's already set, so we don't spawn those + make it easy to detect when list is empty below.
                    unspawnedItems.RemoveAll(delegate(ItemRecord item) {
                            bool hasFlagOnLoot = !item.setFlagOnLoot.Blank();
                            return (hasFlagOnLoot && (Singleton<GameState>.Instance.GetFlag(item.setFlagOnLoot) != 0));
                        });


                    int stage = 0;
                    // Each stage rolls once and spawns at most one item. Spawned records are
                    // removed so no record spawns twice. For example, chances [100, 50] give one
                    // guaranteed item and a second with 51% odds.
                    while (unspawnedItems.Count > 0 && stage < entry.itemSpawnChance.Count) {
                        // roll the dice for this stage
                        if (RollChanceToSpawn(entry, stage++)) {
                            // roll a random item from the valid ones + send back the number to spawn forit
                            ItemInstance item = SpawnRandomItemForEntry(unspawnedItems, inv, entry);
                            // keep track of what we've already created to avoid creating in a stage
                            unspawnedItems.Remove(item.record);
                        }
                    }
                }
                //
                // If there's no stage numbers then we instead spawn all the items if they don't violate flag rules
                else {
                    foreach (var item in entry.itemList) {
                        bool hasFlagOnLoot = !item.setFlagOnLoot.Blank();
                        if (!hasFlagOnLoot || Singleton<GameState>.Instance.GetFlag(item.setFlagOnLoot) == 0) {
                            int num = RollNumToSpawn(entry);
                            ItemInstance itemInst = inv.CreateItem(item, num, false, true);
                            itemInst.vendorEntry = entry.id;
                            itemInst.rarity = entry.sellAtRarity;
                        }
                    }

                }
            }
        }

        private void DetermineSalesForEntry(VendorInventory inv, VendorEntryRecord entry)
        {
            // Only items that came from this entry are candidates for a sale.
            var entryItems = inv.items.FindAll(x => x.vendorEntry == entry.id);
            if (entryItems.Count > 0 && entry.salePriceChance.Count > 0) {
                // Check each sale stage for the chance to put the item on sale
                int stage = 0;
                // Each sale stage puts at most one distinct item on sale, and stops early once
                // every entry item is on sale.
                while (entryItems.Count > 0 && stage < entry.salePriceChance.Count) {
                    // roll the dice for this sale stage
                    if (RollChanceToGoOnSale(entry, stage++)) {
                        // roll a random item from the ones that come from this vendor
                        ItemInstance item = entryItems[UnityEngine.Random.Range(0, entryItems.Count)];
                        inv.PutOnSale(item.record.id, entry.id);
                        // Remove it from our list
                        entryItems.Remove(item);
                    }
                }
            }
        }

        private void SpawnInventoryForVendor(string vendorId)
        {
            // First create the vendor inventory object so we can create our items and place them straight into it
            VendorInventory inv = new VendorInventory();
            inv.m_vendorId = vendorId;
            // Assign our dictionary entry for that vendor
            inventories[vendorId] = inv;

            // Entries are stateful to the vendor inventory and provide the rules for which items spawn and recharge
            List<VendorEntryRecord> entries = VendorEntryRecord.FindAllForVendorId(vendorId);

            // Go through each of the entries and create + spawn items if the level+tags are valid
            foreach (VendorEntryRecord entry in entries) {
                SpawnIndividualInventoryEntry(inv, entry);
                DetermineSalesForEntry(inv, entry);
            }
        }

        private void ClearIndividualInventoryEntry(VendorInventory inv, VendorEntryRecord entry)
        {
            // Clear age, keep the record, clear all items of that age
            inv.RemoveEntryAge(entry.id);
            // Sales go with the items, so a refreshed entry starts with no sales until they are
            // rerolled.
            inv.ClearSalesForEntry(entry.id);

            var entryItems = inv.items.FindAll(x => x.vendorEntry == entry.id);
            foreach (var item in entryItems) {
                inv.RemoveItem(item);
            }
        }

        /// <returns>The vendor inventory for vendor.</returns>
        /// <param name="vendorId">Vendor identifier.</param>
        public Inventory GetInventoryForVendor(string vendorId)
        {
            if (!inventories.ContainsKey(vendorId)) {
                SpawnInventoryForVendor(vendorId);
            }
            return inventories[vendorId];
        }

        private VendorInventory GetVendorInventoryForVendor(string vendorId)
        {
            if (vendorId == null) {
                return null;
            }

            if (!inventories.ContainsKey(vendorId)) {
                SpawnInventoryForVendor(vendorId);
            }
            return inventories[vendorId];
        }

        /// <summary>
        /// Determine the inventory based on what expiry state the items we have are in, what dungeon level we're at
        /// and what vendor tags are active.
        ///
        /// For stock vendors this recharges the vendor.
        /// For the buy back this recharges nothing.
        /// </summary>
        private void UpdateVendorInventory(int daysPassed, string vendorId)
        {
            // generate the new inventory
            VendorInventory inv = GetVendorInventoryForVendor(vendorId);
            if (inv != null) {
                // Entries are stateful to the vendor inventory and provide the rules for which items spawn and recharge
                List<VendorEntryRecord> entries = VendorEntryRecord.FindAllForVendorId(vendorId);
                // Go through each of the entries and create + spawn items if the level+tags are valid
                foreach (VendorEntryRecord entry in entries) {
                    // Recharge them if that entry's policy states we do w/ days etc...
                    if (DoesVendorEntryNeedRefresh(daysPassed, inv, entry)) {
                        // The order matters: clear first, so spawning starts from an empty entry,
                        // then roll sales on the new items.
                        ClearIndividualInventoryEntry(inv, entry);

                        SpawnIndividualInventoryEntry(inv, entry);
                        DetermineSalesForEntry(inv, entry);
                    }
                    else {
                        // Restocking doesn't happen, but we need to check if it was added/removed from active due to the player's
                        // progress in the game.
                        if (inv.IsEntryActive(entry.id)) {
                            // When daysPassed is 0, the age stays the same and existing sales are
                            // kept.
                            inv.IncreaseEntryAge(entry.id, daysPassed);

                            // Age the sales if there are any
                            if (daysPassed > 0) {
                                // Sales are rerolled from scratch for each update that advances
                                // time.
                                inv.ClearSalesForEntry(entry.id);
                                DetermineSalesForEntry(inv, entry);
                            }
                        }
                    }
                }
            }
        }

        public void UpdateVendorInventory(string vendorId, int daysPassed)
        {
            UpdateVendorInventory(daysPassed, vendorId);
        }

        public void UpdateAllVendorInventories(int daysPassed)
        {
            // Only vendors that have already been looked up are updated. Others are stocked fresh
            // on their first lookup.
            foreach (string vendorId in inventories.Keys) {
                UpdateVendorInventory(daysPassed, vendorId);
            }
        }

        //
        // Event Handlers
        //

        void OnDayPassed(GenericContainer data)
        {
            // Each day-change event advances every vendor by exactly one day.
            UpdateAllVendorInventories(1);
        }

        public void DebugClearVendorInventories()
        {
            inventories.Clear();
        }

        //
        // Buying and Selling
        //

        private int GetItemPurchaseValue(VendorInventory inv, ItemInstance item, int quantity, Inventory.Currency currency = Inventory.Currency.Gold, bool ignoreSale = false)
        {
            if (item == null) {
                return 0;
            }

            float priceAdjust = 0.0f;
            float baseValue = 0.0f;
            // The rarity modifier applies only to gold prices. Shadow coin prices ignore rarity.
            float rarityMod = currency == Inventory.Currency.Gold ? item.GetRarityModifier() : 1.0f;
            // Find value of the item
            // If it's a buyback item then the purchase value is the same as it would be if it were on sale
            switch (currency) {
            case Inventory.Currency.Gold:
                baseValue = item.value;
                break;
            case Inventory.Currency.ShadowCoin:
                baseValue = item.shadowCoinValue;
                break;
            }

            if (!String.IsNullOrEmpty(item.vendorEntry)) {
                if (item.vendorEntry == BUYBACK_ID) {
                    // A bought-back item costs exactly what the player was paid for it.
                    return GetItemSellValue(inv, item, quantity, currency);
                }
                var entry = VendorEntryRecord.Find(item.vendorEntry);
                // If the entry record is not found, priceAdjust stays 0 and the minimum of 1 per
                // unit applies.
                if (entry != null) {
                    if (!ignoreSale && inv.IsOnSale(item.record.id, item.vendorEntry)) {
                        priceAdjust = entry.salePriceAdjust * baseValue;
                    }
                    else {
                        priceAdjust = entry.purchasePriceAdjust * baseValue;
                    }
                }
            }
            else {
                priceAdjust = baseValue;
            }

            // Example: value 10, purchasePriceAdjust 1.5 and rarity 1 give 15 each, so 45 for
            // quantity 3. Any unit price below 1 is raised to 1.
            return Mathf.Max(Mathf.FloorToInt(priceAdjust * rarityMod), 1) * quantity;
        }

        private int GetItemSellValue(VendorInventory inv, ItemInstance item, int quantity, Inventory.Currency currency)
        {
            if (item == null) {
                return 0;
            }

            Inventory heroInventory = Singleton<GameState>.Instance.inventory;

            float multiplier = 0.0f;
            float rarityMod = currency == Inventory.Currency.Gold ? item.GetRarityModifier() : 1.0f;
            // Find value of the item
            switch (currency) {
            case Inventory.Currency.Gold:
                // Example: value 100 with vendorSellMultiplier 0.25 and rarity 1 pays 25 per unit.
                multiplier = item.value * Singleton<GlobalVars>.Instance.vendorSellMultiplier;
                break;
            case Inventory.Currency.ShadowCoin:
                multiplier = item.shadowCoinValue;
                break;
            }

            return Mathf.Max(Mathf.FloorToInt(multiplier * rarityMod), 1) * quantity;
        }

        public int GetItemPurchaseValue(string vendorId, ItemInstance item, int quantity, Inventory.Currency currency = Inventory.Currency.Gold, bool ignoreSale = false)
        {
            VendorInventory inv = GetVendorInventoryForVendor(vendorId);
            if (inv != null) {
                return GetItemPurchaseValue(inv, item, quantity, currency, ignoreSale);
            }
            return 0;
        }

        public int GetItemSellValue(string vendorId, ItemInstance item, int quantity, Inventory.Currency currency = Inventory.Currency.Gold)
        {
            VendorInventory inv = GetVendorInventoryForVendor(vendorId);
            if (inv != null) {
                return GetItemSellValue(inv, item, quantity, currency);
            }
            return 0;
        }

        // Purchase item from a vendor (i.e. player side).
        public bool Purchase(string vendorId, ItemInstance item, int quantity, Inventory.Currency currency = Inventory.Currency.Gold)
        {
            if (item == null) {
                return false;
            }

            Inventory heroInventory = Singleton<GameState>.Instance.inventory;
            VendorInventory inv = GetVendorInventoryForVendor(vendorId);

            // Copy item before passing it to the vendor's inventory
            if (inv != null && inv.ContainsItem(item)) {
                int totalPrice = GetItemPurchaseValue(inv, item, quantity, currency);
                // If we can pay for it, then try to give the item
                // We can continue to buy items until we don't have any more gold
                if (heroInventory.AttemptSpend(currency, totalPrice)) {
                    // Copy the item so that the vendor has fresh stock
                    ItemInstance itemCopy = item.Clone();
                    itemCopy.quantity = quantity;
                    // Clearing the vendor entry means the player's copy is priced at base value,
                    // with no vendor adjustment.
                    itemCopy.vendorEntry = String.Empty;
                    // Currency is spent before the item is removed, and refunded if the removal
                    // fails.
                    if (inv.RemoveItem(item, quantity)) {
                        heroInventory.AddItem(itemCopy, true, true);
                        return true;
                    }
                    else {
                        // Refund the gold if we couldn't complete the purchase
                        heroInventory.AddCurrency(currency, totalPrice, false);
                    }
                }
            }
            return false;
        }

        // Sell item to a vendor (i.e. player side)
        public bool SellTo(string vendorId, ItemInstance item, int quantity, Inventory.Currency currency)
        {
            if (item == null) {
                return false;
            }

            Inventory heroInventory = Singleton<GameState>.Instance.inventory;
            VendorInventory inv = GetVendorInventoryForVendor(vendorId);

            if (inv != null) {
                // Copy item so quantity carries over to the new stack in the stock vendor
                ItemInstance itemCopy = item.Clone();
                itemCopy.quantity = quantity;
                // Tagging the copy as buyback prices it at sell value if the player buys it back.
                itemCopy.vendorEntry = BUYBACK_ID;
                if (heroInventory.RemoveItem(item, quantity)) {
                    // Pay is computed from the copy, after the player's stack has been reduced.
                    int pay = GetItemSellValue(inv, itemCopy, quantity, currency);
                    heroInventory.AddCurrency(currency, pay, true);
                    // Artifacts still pay out but are never restocked for buyback.
                    if (!item.record.IsArtifact()) {
                        // Artifacts shouldn't show up in inventory once they're sold, since you can't buy them
                        inv.AddItem(itemCopy, false, true);
                    }
                    return true;
                }
            }
            return false;
        }

        //
        // ISaveState Data
        //
        public void Write(SaveFileWriter sfw)
        {
            // The write order here must match Read: tags, count, then an id and an inventory for
            // each vendor.
            sfw.WriteListStrings(m_vendorTags);

            sfw.WriteInt(inventories.Count);
            foreach (var pair in inventories) {
                sfw.WriteString(pair.Key);
                pair.Value.Write(sfw);
            }
        }

        public void Read(SaveFileReader sfr)
        {
            m_vendorTags = sfr.ReadListStrings();

            // A fresh dictionary replaces any inventories that were in memory before loading.
            inventories = new Dictionary<string, VendorInventory>();
            int count = sfr.ReadInt();
            for (int i = 0; i < count; ++i) {
                string vendorId = sfr.ReadString();
                VendorInventory inv = new VendorInventory();
                inv.Read(sfr);
                inventories.Add(vendorId, inv);
            }
        }

        public void Reset()
        {
            inventories.Clear();
            m_vendorTags.Clear();
        }
    }

    //
    // Console Commands
    //
    internal class VendorsConsoleCommands
    {
        [Tilde.ConsoleCommand("update_vendors", "Update vendors by a certain number of days")]
        public static void Command_UpdateVendorInventories(string[] vals)
        {
            // Only exactly one argument is accepted. Convert.ToInt32 throws on non-numeric text.
            if (vals.Length == 1) {
                VendorsManager.Instance.UpdateAllVendorInventories(System.Convert.ToInt32(vals[0]));
            }
        }

        [Tilde.ConsoleCommand("reset_vendor_inventories", "Clear all vendors so they repopulate properly based on your tags and levels")]
        public static void Command_ResetVendorInventories(string[] vals)
        {
            // Vendors are restocked lazily on their next lookup, using the current tags and level.
            VendorsManager.Instance.DebugClearVendorInventories();
        }

    }
}
