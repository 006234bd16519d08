/*
 * Turns a recipe record into a player-facing recipe that can be learned, crafted and used to
 * enchant items, using the shared game inventory. UpdateSeen moves a Locked recipe to Learned once
 * its key items, crafting tags and a required station have all been seen. CraftItem and
 * EnchantItem then need the recipe Learned and CanTryToCraft true. Each consumes the ingredients,
 * rolls a success chance from CraftingManager and, on success, picks a rarity from how far that
 * chance exceeds 1. Both report through SimpleEventSystem and GameState gameplay stats, and the
 * comparison members order and match instances by recipe id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace BC
{
    /// <summary>
    /// Represents a specific instance of a CraftingRecipe
    /// </summary>
    public class CraftingRecipeInstance : IComparable<CraftingRecipeInstance>, IComparable<string>, IEquatable<string>
    {
        /// <summary>
        /// Create a new CraftingRecipeInstance
        /// </summary>
        public CraftingRecipeInstance(RecipeRecord record)
        {
            // The toast text lives in a static property shared by every instance, so only the
            // first instance constructed builds it.
            if (learnedRecipeLocStr == null) {
                learnedRecipeLocStr = new LocString("Toast/RecipeLearned");
            }

            recipeRecord = record;
            // Each instance starts from the record's default state; UpdateSeen and
            // CraftingStation.GetRecipeList can later move it forward.
            recipeState = record.defaultRecipeState;
            // Sorts the record's key list in place, which changes the shared record itself.
            // UpdateSeen depends on this order because it looks keys up with List.BinarySearch,
            // and BinarySearch only gives correct answers on a sorted list.
            recipeRecord.keyUnlockIngredients.Sort();
        }
        
        #region Public Properties

        private static LocString learnedRecipeLocStr { get; set; }
        /// <summary>
        /// Gets or sets the state of the recipe instance
        /// </summary>
        public ERecipeState recipeState { get; set; }
        /// <summary>
        /// Get a reference to the underlying recipe record
        /// </summary>
        public RecipeRecord recipeRecord { get; private set; }

        #endregion

        #region Public Methods
        /// <summary>
        /// Crafts the item represented by the internal RecipeRecord, with the number of ingredients items consumed value
        /// </summary>
        /// <param name="ingredientCountsUsed">The number of ingredients items used.  When using the default value (null), uses the RecipeRecord value</param>
        public ItemInstance CraftItem(int[] ingredientCountsUsed = null, ItemInstance specialItem = null)
        {
            // Crafting needs the recipe Learned, the current station allowed, at least one
            // ingredient on hand (CanTryToCraft, not the stricter HasMaterials) and an item to
            // produce. Otherwise nothing is consumed and null is returned.
            if (recipeState == ERecipeState.Learned && CanTryToCraft() && recipeRecord.resultingItemRecord != null)
            {
                Inventory inventory = GameState.Instance.inventory;

                // ingredientQuantities and itemRecordIngredients are parallel lists read by the
                // same index. A caller-supplied ingredientCountsUsed needs at least as many
                // entries, or the indexing throws.
                for (int i = 0; i < recipeRecord.ingredientQuantities.Count; i++)
                {
                    int numIngredientUsed = ingredientCountsUsed != null ? ingredientCountsUsed[i] : recipeRecord.ingredientQuantities[i];
                    ItemRecord ingredient = recipeRecord.itemRecordIngredients[i];
                    // Ingredients are removed before the success roll, so a failed craft still
                    // uses them up.
                    inventory.RemoveItem(ingredient.getId, numIngredientUsed);
                }

                // The chance is worked out from the counts actually removed. When no counts are
                // supplied, the record's quantities are turned into an array so the manager sees
                // the same numbers.
                float percentCraftingSuccess = CraftingManager.Instance.GetPercentChanceOfCrafting(recipeRecord, ingredientCountsUsed ?? recipeRecord.ingredientQuantities.ToArray(), specialItem);

                // A chance of 1 or more always passes. Below 1, the craft succeeds when the draw
                // in [0, 1] does not exceed the chance, so 0.7 succeeds about 70% of the time.
                if (percentCraftingSuccess < 1.0f && percentCraftingSuccess < UnityEngine.Random.Range(0.0f, 1.0f))
                {
                    return null;
                }
                
                // The special item is removed only after the roll succeeds, so a failed craft
                // keeps it.
                if (specialItem != null) {
                    GameState.Instance.RemoveFromEquipmentAndInventory(specialItem);
                }
                
                // A single entry gives a fixed yield. Otherwise the first two entries bound a
                // random yield from Unity's integer Random.Range, whose upper bound is exclusive,
                // so [2, 5] gives 2, 3 or 4.
                int craftedQuantity = recipeRecord.resultingItemNum.Count == 1 ? recipeRecord.resultingItemNum[0] : Random.Range(recipeRecord.resultingItemNum[0], recipeRecord.resultingItemNum[1]);
                ItemInstance craftedItem = new ItemInstance(recipeRecord.resultingItemRecord, craftedQuantity);
                // Apply defaultRarity
                if (recipeRecord.canOverloadRecipe)
                {
                    // Overload chances above 1 buy higher rarity. The bands are tried from the
                    // top, and a chance inside a band wins it with a probability equal to how far
                    // it sits through that band; a loss drops to the next band. For 2.4, the
                    // Rarity4 test is skipped, Rarity3 wins about 40% of the time, and otherwise
                    // 2.4 always beats a draw in [1, 2], giving Rarity2. Rarity1 comes only from
                    // chances at or below 1, or from a chance in (1, 2] that loses its draw.
                    if (percentCraftingSuccess > 3f && percentCraftingSuccess > UnityEngine.Random.Range(3.0f, 4.0f))
                    {
                        craftedItem.rarity = ItemRarity.Rarity4;
                    }
                    else if (percentCraftingSuccess > 2f && percentCraftingSuccess > UnityEngine.Random.Range(2.0f, 3.0f))
                    {
                        craftedItem.rarity = ItemRarity.Rarity3;
                    }
                    else if (percentCraftingSuccess > 1f && percentCraftingSuccess > UnityEngine.Random.Range(1.0f, 2.0f))
                    {
                        craftedItem.rarity = ItemRarity.Rarity2;
                    }
                    else
                    {
                        craftedItem.rarity = ItemRarity.Rarity1;
                    }
                }
                else
                {
                    // Without overloading, the record's fixed rarity applies whatever the chance.
                    craftedItem.rarity = recipeRecord.defaultRarity;
                }
                
                inventory.AddItem(craftedItem);

                // Listeners to itemCrafted receive the item id and the raw chance, which can
                // exceed 1 for overloaded recipes.
                GenericContainer notificationData = new GenericContainer();
                notificationData.Set("craftedItem", craftedItem.record.id);
                notificationData.Set("craftingChance", percentCraftingSuccess);

                SimpleEventSystem.Instance.NotifyEvent("itemCrafted", notificationData);
                
                GameState.Instance.IncreaseGameplayStat("craftedItem", craftedItem.record.id, 1);
                GameState.Instance.IncreaseGameplayStat("craftedItem", craftedItem.rarity.ToString(), 1);
                GameState.Instance.IncreaseGameplayStat("craftedItem", 1);
                // Keeps the lowest chance ever crafted at, stored as a truncated whole percent:
                // 0.734 becomes 73, and an overloaded 2.5 becomes 250.
                GameState.Instance.SetMinGameplayStat("craftItemMinChance", (int)(percentCraftingSuccess * 100));

                // The per-dungeon count is keyed by the current major dungeon's id and is recorded
                // only while inside one.
                if (BCDungeon.DungeonMaster.Instance.isInMajorDungeon) {
                    string dungeonId = BCDungeon.DungeonMaster.Instance.currentDungeon.dungeonId;
                    GameState.Instance.IncreaseGameplayStat("craftedItemDungeon", dungeonId, 1);
                }

                return craftedItem;
            }
            // Callers get null both here and from a failed roll, so null alone does not show
            // whether ingredients were spent.
            return null;
        }
        
        /// <summary>
        /// Follows the same flow as CraftItem, but applies the recipe's enchantment to targetItem
        /// and returns that same instance. targetItem is passed to GetPercentChanceOfCrafting in
        /// place of a special item and is never removed from inventory.
        /// </summary>
        public ItemInstance EnchantItem(int[] ingredientCountsUsed, ItemInstance targetItem)
        {

            if (recipeState == ERecipeState.Learned && CanTryToCraft() && recipeRecord.resultingEnchantmentRecord != null)
            {
                Inventory inventory = GameState.Instance.inventory;

                for (int i = 0; i < recipeRecord.ingredientQuantities.Count; i++)
                {
                    int numIngredientUsed = ingredientCountsUsed != null ? ingredientCountsUsed[i] : recipeRecord.ingredientQuantities[i];
                    ItemRecord ingredient = recipeRecord.itemRecordIngredients[i];
                    inventory.RemoveItem(ingredient.getId, numIngredientUsed);
                }

                float percentCraftingSuccess = CraftingManager.Instance.GetPercentChanceOfCrafting(recipeRecord, ingredientCountsUsed, targetItem);

                if (percentCraftingSuccess < 1.0f && percentCraftingSuccess < UnityEngine.Random.Range(0.0f, 1.0f))
                {
                    return null;
                }
                
                // The enchantment is applied before rarity is chosen, and the rarity is written to
                // targetItem.enchantment, so Enchant must leave that property non-null.
                targetItem.Enchant(recipeRecord.resultingEnchantmentRecord);

                // Enchantments always use the same banded roll as CraftItem's overload path; there
                // is no default-rarity branch.
                if (percentCraftingSuccess > 3f && percentCraftingSuccess > UnityEngine.Random.Range(3.0f, 4.0f))
                {
                    targetItem.enchantment.rarity = ItemRarity.Rarity4;
                }
                else if (percentCraftingSuccess > 2f && percentCraftingSuccess > UnityEngine.Random.Range(2.0f, 3.0f))
                {
                    targetItem.enchantment.rarity = ItemRarity.Rarity3;
                }
                else if (percentCraftingSuccess > 1f && percentCraftingSuccess > UnityEngine.Random.Range(1.0f, 2.0f))
                {
                    targetItem.enchantment.rarity = ItemRarity.Rarity2;
                }
                else
                {
                    targetItem.enchantment.rarity = ItemRarity.Rarity1;
                }
                
                GenericContainer notificationData = new GenericContainer();
                notificationData.Set("enchantmentId", recipeRecord.resultingEnchantmentRecord.id);
                notificationData.Set("enchantChance", percentCraftingSuccess);

                SimpleEventSystem.Instance.NotifyEvent("itemEnchanted", notificationData);
                
                GameState.Instance.IncreaseGameplayStat("enchantedItem", recipeRecord.resultingEnchantmentRecord.id, 1);
                GameState.Instance.IncreaseGameplayStat("enchantedItem", targetItem.enchantment.rarity.ToString(), 1);
                GameState.Instance.IncreaseGameplayStat("enchantedItem", 1);
                // Uses the same truncated whole-percent minimum tracking as crafting, under its
                // own stat key.
                GameState.Instance.SetMinGameplayStat("enchantItemMinChance", (int)(percentCraftingSuccess * 100));

                if (BCDungeon.DungeonMaster.Instance.isInMajorDungeon) {
                    string dungeonId = BCDungeon.DungeonMaster.Instance.currentDungeon.dungeonId;
                    GameState.Instance.IncreaseGameplayStat("enchantedItemDungeon", dungeonId, 1);
                }

                // Returns the modified target itself, not a new instance.
                return targetItem;
            }
            return null;
        }

        /// <summary>
        /// True if the player has the required items to craft this recipe
        /// </summary>
        public bool HasMaterials()
        {
            var inventory = GameState.Instance.inventory;
            // Every ingredient must be held at its full record quantity. A recipe with no
            // ingredients counts as having its materials.
            for (int i = 0; i < recipeRecord.ingredientQuantities.Count; i++)
            {
                int numIngredientUsed = recipeRecord.ingredientQuantities[i];
                ItemRecord ingredient = recipeRecord.itemRecordIngredients[i];

                if (!inventory.ContainsItem(ingredient.getId, numIngredientUsed))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True if the player has the required materials to craft this recipe and the crafting station is appropriate
        /// </summary>
        public bool CanCraft()
        {
            // Unlike the gate in CraftItem, this needs the full quantity of every ingredient as
            // well as the right station.
            if (!CraftingManager.Instance.CanRecipeBeCraftedByCurrentStation(recipeRecord))
            {
                return false;
            }

            if (!HasMaterials())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True if as long as one ingredient exists, don't need them all to actually be in inventory.
        /// </summary>
        public bool CanTryToCraft()
        {
            var inventory = GameState.Instance.inventory;
            if (!CraftingManager.Instance.CanRecipeBeCraftedByCurrentStation(recipeRecord))
            {
                return false;
            }

            // Returns true at the first ingredient held with at least one unit, so a partial stack
            // is enough to allow an attempt. A recipe with no ingredients returns false here,
            // although HasMaterials returns true for it.
            for (int i = 0; i < recipeRecord.ingredientQuantities.Count; i++)
            {
                ItemRecord ingredient = recipeRecord.itemRecordIngredients[i];
                
                if (inventory.ContainsItem(ingredient.getId, 1))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only Locked recipes are checked. A recipe becomes Learned only when all key items have
        /// been seen, all required tags are unlocked and at least one required station has been
        /// seen at its paired level. Each failed check returns early and leaves the state
        /// unchanged.
        /// </summary>
        public void UpdateSeen(bool showToastIfUnlocked = false)
        {
            if (recipeState == ERecipeState.Locked)
            {
                // Get the keys required to unlock this recipe that have not been collected yet
                int numIngredientsCollected = 0;
                List<string> requiredIngredientKeys = recipeRecord.keyUnlockIngredients;
                HashSet<string> seenItems = CraftingManager.Instance.GetSeenItems();

                // Counts each seen id found in the sorted key list. The check passes once that
                // count reaches the number of keys, so an empty key list passes at once.
                foreach (string seenItemId in seenItems)
                {
                    if (requiredIngredientKeys.BinarySearch(seenItemId) >= 0)
                    {
                        numIngredientsCollected++;
                    }
                }

                if (numIngredientsCollected < requiredIngredientKeys.Count)
                {
                    return;
                }

                // Check to ensure all crafting tags are unlocked
                for (int i = 0; i < recipeRecord.requiredCraftingTags.Count; i++)
                {
                    if (!CraftingManager.Instance.IsCraftingTagUnlocked(recipeRecord.requiredCraftingTags[i]))
                    {
                        return;
                    }
                }

                // Check to ensure crafting station is available
                bool reqStationFound = false;
                // requiredCraftingStations and requiredCraftingStationLevels are paired by index,
                // and any one matching station is enough. An empty station list leaves
                // reqStationFound false, so the recipe stays Locked.
                for (int i = 0; i < recipeRecord.requiredCraftingStations.Count; i++)
                {
                    if (CraftingManager.Instance.HasSeenCraftingStation(recipeRecord.requiredCraftingStations[i], recipeRecord.requiredCraftingStationLevels[i]))
                    {
                        reqStationFound = true;
                        break;
                    }
                }

                if (!reqStationFound)
                {
                    return;
                }

                // All checks passed, so the recipe is learned
                recipeState = ERecipeState.Learned;

                // The toast is optional and needs a ToastManager. Item recipes show the item icon.
                // Enchantment recipes also need CraftingUI for the category icon, and only the
                // armor and weapon enchantment types produce a toast.
                if (showToastIfUnlocked && UIBehaviourSingleton<ToastManager>.Exists)
                {
                    if (recipeRecord.resultingItemRecord != null)
                    {
                        UIBehaviourSingleton<ToastManager>.Instance.AddEntry((Sprite)recipeRecord.resultingItemRecord.icon, learnedRecipeLocStr.Format(recipeRecord.resultingItemRecord.name), "loot_get_book");
                    }
                    else if (recipeRecord.resultingEnchantmentRecord != null && UIBehaviourSingleton<CraftingUI>.Exists)
                    {
                        switch (recipeRecord.resultingEnchantmentRecord.type)
                        {
                            case EnchantmentRecord.EEnchantmentType.ArmorEnchantment:
                                UIBehaviourSingleton<ToastManager>.Instance.AddEntry((Sprite)CraftingUI.ItemCategoryIcons[ItemRecord.Type.Armor], (Sprite)recipeRecord.resultingEnchantmentRecord.icon, learnedRecipeLocStr.Format(recipeRecord.resultingEnchantmentRecord.name), "loot_get_book");
                                break;
                            case EnchantmentRecord.EEnchantmentType.WeaponEnchantment:
                                UIBehaviourSingleton<ToastManager>.Instance.AddEntry((Sprite)CraftingUI.ItemCategoryIcons[ItemRecord.Type.Weapon], (Sprite)recipeRecord.resultingEnchantmentRecord.icon, learnedRecipeLocStr.Format(recipeRecord.resultingEnchantmentRecord.name), "loot_get_book");
                                break;
                        }
                    }
                }

                // These run whenever the recipe becomes Learned, with or without a toast.
                // recipeListChanged makes each registered CraftingStation refresh its recipe list.
                UIBehaviourSingleton<TutorialManager>.Instance.AddNewTag(TutorialManager.NewItemType.Recipe, recipeRecord.id);
                SimpleEventSystem.Instance.NotifyEvent("recipeListChanged");
            }
        }

        /// <summary>
        /// Orders by the record's id using string.CompareTo, which is culture-sensitive; a null
        /// other sorts before this instance.
        /// </summary>
        public int CompareTo(CraftingRecipeInstance other)
        {
            if (other == null)
                return 1;

            return recipeRecord.id.CompareTo(other.recipeRecord.id);
        }

        /// <summary>
        /// A null id, or one rejected by Blank(), also sorts before this instance, matching the
        /// null case above.
        /// </summary>
        public int CompareTo(string id)
        {
            if (id == null || id.Blank())
                return 1;

            return recipeRecord.id.CompareTo(id);
        }

        /// <summary>
        /// Equality is an exact string match through the record's getId, unlike the
        /// culture-sensitive ordering used by CompareTo.
        /// </summary>
        public bool Equals(string recipeId)
        {
            return recipeRecord.getId.Equals(recipeId);
        }

        #endregion
    }
}
