using System;
using System.Collections.Generic;

namespace BC
{
    public class RecipeRecord : BaseRecord<RecipeRecord>
    {
        public const int MAX_INGREDIENT_ENCHANTS = 3;

        public LocString name;

        public ERecipeState defaultRecipeState;

        public ItemRarity defaultRarity;

        public int numModifierSlots;

        public ItemRecord resultingItemRecord;

        public EnchantmentRecord resultingEnchantmentRecord;

        /// <summary>
        /// After OnCreationComplete this list always holds at least one entry; [1] is used when the
        /// data gave none.
        /// </summary>
        public List<int> resultingItemNum = new List<int>();

        public bool canOverloadRecipe;

        public bool requireAllToCraft = false;

        public List<ECraftingStationType> requiredCraftingStations = new List<ECraftingStationType>();

        /// <summary>
        /// Parallel to requiredCraftingStations: the level at index i applies to the station at
        /// index i.
        /// </summary>
        public List<int> requiredCraftingStationLevels = new List<int>();

        public List<string> requiredCraftingTags = new List<string>();

        public ItemRecord.Type requiredItemType;

        public ItemRecord requiredItemRecord;

        public List<ItemRecord > itemRecordIngredients = new List<ItemRecord>();

        public List<string> keyUnlockIngredients = new List<string>();

        public List<int> ingredientQuantities = new List<int>();

        public override void OnCreationComplete()
        {
            name = CreateLocString("name");
            
            if(resultingItemNum.Count == 0)
                resultingItemNum.Add(1);
        }

        public bool CanBeCraftedByStation(ECraftingStationType station, int level=99)
        {
            // Only the first matching station entry is considered. The default level of 99 passes
            // any requirement up to 99.
            int reqStation = requiredCraftingStations.FindIndex(x=>x==station);
            if(reqStation >= 0)
            {
                // For example, with a required level of 2, a level 3 station passes and a level 1
                // station fails.
                return level >= requiredCraftingStationLevels[reqStation]; //player checking in with equal or greater level station
            }
            return false;
        }

        public bool CreatesMultiple()
        {
            // True for lists like [1,2] or [3]. Relies on OnCreationComplete having guaranteed
            // that index 0 exists.
            return resultingItemNum.Count > 1 || resultingItemNum[0] > 1;
        }

        /// <summary>
        /// Compare two RecipeRecords by the ItemRecord.Type of their resulting item, if they both have one, assumes descending order
        /// 
        /// if either record doesn't create an item its automatically considered lower priority than an item-type record
        /// 
        /// if both items are the same category (TwoHandedWeapon, Armor, Food) then the item's Tag is compared
        /// 
        /// all else fails, compare the heroes of the items - any itemRecords compared should either be 'all' or for a single hero, other configurations
        /// will not yield correct results
        /// </summary>
        /// <param name="descending">Should the items be sorted in Descending order?</param>
        /// <returns></returns>
        public static int CompareByType(RecipeRecord a, RecipeRecord b, bool descending=true)
        {
            int result = 0;
            int a_val = 0, b_val = 0;
            if(a.resultingItemRecord != null && b.resultingItemRecord != null)
            {
                a_val = a.resultingItemRecord.GetItemTypeSortPriority();
                b_val = b.resultingItemRecord.GetItemTypeSortPriority();
                // Ties fall through type priority, then tag priority, then hero priority.
                if(a_val == b_val)
                {
                    a_val = a.resultingItemRecord.GetItemTagSortPriority();
                    b_val = b.resultingItemRecord.GetItemTagSortPriority();
                }
                if(a_val == b_val)
                {
                    //move "all" up in terms of priority
                    a_val = a.resultingItemRecord.GetHeroSortPriority();
                    b_val = b.resultingItemRecord.GetHeroSortPriority();
                }
            }
            else if(a.resultingEnchantmentRecord != null && b.resultingEnchantmentRecord != null)
            {
                // Failure enchantments score 0 and all others 1, so in descending order
                // non-failures come first.
                a_val = a.resultingEnchantmentRecord.type == EnchantmentRecord.EEnchantmentType.Failure ? 0 : 1;
                b_val = b.resultingEnchantmentRecord.type == EnchantmentRecord.EEnchantmentType.Failure ? 0 : 1;
            }
            else
            {
                // Two recipes without an item both score 1 here and compare as equal, even if only
                // one has an enchantment.
                a_val = a.resultingItemRecord != null ? -1 : 1;
                b_val = b.resultingItemRecord != null ? -1 : 1;
            }

            // In descending mode a larger value returns -1 and sorts first. For example, 5 against
            // 3 gives -1.
            if(a_val < b_val)
                result = descending ? 1 : -1;
            else if(a_val > b_val)
                result = descending ? -1 : 1;

            return result;
        }

        /// <summary>
        /// Compare two RecipeRecords by the level of their resulting item. If one of the records doesn't generate an item, it counts as 0.
        /// 
        /// Assumes descending order by default
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static int CompareByLevel(RecipeRecord a, RecipeRecord b, bool descending=true)
        {
            int result = 0;
            int a_lvl = 0, b_lvl = 0;
            if(a.resultingItemRecord != null)
            {
                ItemRecord item = a.resultingItemRecord;
                // The int cast truncates the power level, for example 4.9 becomes 4.
                a_lvl = item.IsGear() ? item.minEquipLevel : (int)item.minItemPowerLevel; //use equip level for gear, power lvl otherwise
            }
            else if(a.resultingEnchantmentRecord != null)
            {
                a_lvl = (int)a.resultingEnchantmentRecord.minPowerLevel;
            }
            else
            {
                a_lvl = 0;
            }

            if(b.resultingItemRecord != null)
            {
                ItemRecord item = b.resultingItemRecord;
                b_lvl = item.IsGear() ? item.minEquipLevel : (int)item.minItemPowerLevel; //use equip level for gear, power lvl otherwise
            }
            else if(b.resultingEnchantmentRecord != null)
            {
                b_lvl = (int)b.resultingEnchantmentRecord.minPowerLevel;
            }
            else
            {
                b_lvl = 0;
            }

            //if levels are equal check the tiers
            if(a_lvl == b_lvl && a.resultingItemRecord != null && b.resultingItemRecord != null)
            {
                a_lvl = a.resultingItemRecord.GetTierLevel();
                b_lvl = b.resultingItemRecord.GetTierLevel();
            }
            
            //still equal? the check rarities
            if(a_lvl == b_lvl)
            {
                // Rarities compare by their enum numeric values.
                a_lvl = (int)a.defaultRarity;
                b_lvl = (int)b.defaultRarity;
            }

            if(a_lvl < b_lvl)
                result = descending ? 1 : -1;
            else if(a_lvl > b_lvl)
                result = descending ? -1 : 1;

            return result;
        }
    }   
}
