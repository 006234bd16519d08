/*
 * Tracks the player's crafting knowledge and answers crafting queries: which recipes exist, which
 * ones a station at a given level offers, which ones match a set of ingredients or the current
 * inventory, and how likely a craft is to succeed. On construction and on Reset it builds one
 * instance per RecipeRecord, sorts them for a binary search by id, and indexes them by station and
 * level and by ingredient id. The station that is open is recorded by SetActiveCraftingStation and
 * gates CraftRecipe. Seen stations, unlocked tags, seen items and each recipe's state are written
 * and read in one fixed order, with RecipeSaveData carrying a single recipe's id and state.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using BC;
using UnityEngine.Events;

namespace BC
{
    /// <summary>
    /// Holds one recipe's persisted state. The id is written and read before the enum, so Write and
    /// Read must stay in step.
    /// </summary>
    [Serializable]
    public class RecipeSaveData : ISaveState
    {
        public string recipeId;
        public ERecipeState state;

        /// <summary>
        /// Read needs this parameterless form. It starts at an empty id and None, and Read then
        /// overwrites both.
        /// </summary>
        public RecipeSaveData()
        {
            Reset();
        }

        public RecipeSaveData(CraftingRecipeInstance recipeInstance)
        {
            recipeId = recipeInstance.recipeRecord.getId;
            state = recipeInstance.recipeState;
        }

        public void Write(SaveFileWriter sfw)
        {
            sfw.WriteString(recipeId);
            sfw.WriteEnum(state);
        }

        public void Read(SaveFileReader sfr)
        {
            recipeId = sfr.ReadString();
            state = sfr.ReadEnum<ERecipeState>();
        }

        public void Reset()
        {
            recipeId = string.Empty;
            state = ERecipeState.None;
        }
    }

    /// <summary>
    /// Owns every recipe instance. Because it implements ISaveState, its Write and Read must handle
    /// the same sequence of counts and values.
    /// </summary>
    public class CraftingManager : Singleton<CraftingManager>, ISaveState
    {
        //---------------------------------------------------------------------

        public static Dictionary<ECraftingStationType,
                                 ResourceRef<Sprite>> EnabledCraftingStationSprites;

        /// <summary>
        /// The static sprite and colour tables are shared by every CraftingManager and are filled
        /// only by the first constructor that finds them null. The sprite tables hold one entry per
        /// station type, with null for None.
        /// </summary>
        public static Dictionary<ECraftingStationType,
                                 ResourceRef<Sprite>> DisabledCraftingStationSprites;         
        /// <summary>
        /// Only the nine station types listed in the constructor get a colour. None has no entry,
        /// so indexing with it throws.
        /// </summary>
        public static Dictionary<ECraftingStationType, Color> StationColors;

        //---------------------------------------------------------------------
        #region Data
        //---------------------------------------------------------------------

        public ECraftingStationType currentCraftingStationOpen { get; private set; }
        /// <summary>
        /// SetActiveCraftingStation sets these together. Type and level decide which recipes
        /// CraftRecipe accepts, and the name holds the localized text rather than the id that was
        /// passed in.
        /// </summary>
        public int currentCraftingStationOpenLevel { get; private set; }
        public string currentCraftingStationOpenName { get; private set; }

        private RecipeRecord m_selectedRecipe;
        /// <summary>
        /// Every assignment, including one that repeats the current value, raises
        /// selectedCraftingRecipeChanged with the record's id under recipeId, or with an empty
        /// string when the value is cleared to null.
        /// </summary>
        public RecipeRecord selectedRecipeRecord
        {
            get { return m_selectedRecipe; }
            set
            {
                m_selectedRecipe = value;
                GenericContainer data = new GenericContainer();
                string recipeID = m_selectedRecipe == null ?
                                  string.Empty :
                                  m_selectedRecipe.id;
                
                data.Set("recipeId", recipeID);
                Singleton<SimpleEventSystem>.Instance.NotifyEvent("selectedCraftingRecipeChanged", data);
            }
        }

        //-------------------------
        // Save
        //-------------------------
        private Dictionary<ECraftingStationType, int> seenCraftingStations { get { return m_seenCraftingStations; } }
        /// <summary>
        /// Maps each station type to the highest level seen there. Reset and Read put the three
        /// starting stations in at level 1.
        /// </summary>
        private Dictionary<ECraftingStationType, int> m_seenCraftingStations = new Dictionary<ECraftingStationType, int>();

        public HashSet<string> seenItems { get { return m_seenItems; } }
        /// <summary>
        /// Ids of items that have ever reached the inventory. It is a HashSet so that
        /// OnItemAddedToInventory can detect a first sighting from the return value of Add.
        /// </summary>
        private HashSet<string> m_seenItems = new HashSet<string>();

        public List<string> craftingTags { get { return m_craftingTags; } }
        /// <summary>
        /// Unlocked crafting tags. The unlock methods check Contains before adding, so the list
        /// holds no duplicates.
        /// </summary>
        private List<string> m_craftingTags = new List<string>();
        //-------------------------

        public List<CraftingRecipeInstance> recipeList { get { return m_recipeList; } }
        /// <summary>
        /// All recipe instances, sorted by loadRecipeData. The other indexes and the save data
        /// refer to the instances in this list.
        /// </summary>
        private List<CraftingRecipeInstance> m_recipeList = new List<CraftingRecipeInstance>();

        /// <summary>
        /// A copy of recipeList taken after sorting and searched by
        /// GetCraftingRecipeInstanceByIdStr. Only loadRecipeData rebuilds it.
        /// </summary>
        private CraftingRecipeInstance[] recipeArray { get; set; }

        private Dictionary<ECraftingStationType, Dictionary<int, List<CraftingRecipeInstance>>> recipeDB
        {
            get { return m_recipeDB; }
        }
        /// <summary>
        /// Maps station type, then required station level, to the recipes that need that pair. A
        /// recipe that lists several stations appears under each one.
        /// </summary>
        private Dictionary<ECraftingStationType, Dictionary<int, List<CraftingRecipeInstance>>> m_recipeDB = new Dictionary<ECraftingStationType, Dictionary<int, List<CraftingRecipeInstance>>>();

        private Dictionary<string, HashSet<CraftingRecipeInstance>> recipesByIngredient { get { return m_recipesByIngredient; } }
        /// <summary>
        /// Maps an ingredient item id to every recipe that uses it, so ingredient and inventory
        /// queries can skip recipes that share no ingredient.
        /// </summary>
        private Dictionary<string, HashSet<CraftingRecipeInstance>> m_recipesByIngredient = new Dictionary<string, HashSet<CraftingRecipeInstance>>();

        /// <summary>
        /// GetPercentChanceOfCrafting applies this ceiling when at least one ingredient is used in
        /// zero quantity.
        /// </summary>
        private const float IncompleteRecipePercentCap = 0.5f;

        #endregion

        //---------------------------------------------------------------------
        #region Functions
        //---------------------------------------------------------------------

        public CraftingManager()
        {
            // Recipe data is rebuilt on every construction, while the static tables below are
            // filled only once.
            loadRecipeData();

            if (EnabledCraftingStationSprites == null)
            {
                EnabledCraftingStationSprites = new Dictionary<ECraftingStationType, ResourceRef<Sprite>>();
                DisabledCraftingStationSprites = new Dictionary<ECraftingStationType, ResourceRef<Sprite>>();

                // Each enum value gets one enabled and one disabled sprite, and AddRef is called
                // on each non-null reference. None never gets one, because LoadStationSprite
                // returns null for it.
                foreach (ECraftingStationType type in Enum.GetValues((typeof(ECraftingStationType))))
                {
                    EnabledCraftingStationSprites.Add(type, LoadStationSprite(type, true));
                    if (EnabledCraftingStationSprites[type] != null)
                    {
                        EnabledCraftingStationSprites[type].AddRef();
                    }

                    DisabledCraftingStationSprites.Add(type, LoadStationSprite(type, false));
                    if (DisabledCraftingStationSprites[type] != null)
                    {
                        DisabledCraftingStationSprites[type].AddRef();
                    }
                }
            }

            if (StationColors == null)
            {
                StationColors = new Dictionary<ECraftingStationType, Color>();
                StationColors.Add(ECraftingStationType.Alchemy, "E8871EFF".ToColor());
                StationColors.Add(ECraftingStationType.Enchanter, "17A60CFF".ToColor());
                StationColors.Add(ECraftingStationType.Forge, "E8871EFF".ToColor());
                StationColors.Add(ECraftingStationType.Life, "E8871EFF".ToColor());
                StationColors.Add(ECraftingStationType.Maker, "E8871EFF".ToColor());
                StationColors.Add(ECraftingStationType.NPC_Blacksmith, "E8871EFF".ToColor());
                StationColors.Add(ECraftingStationType.Storms, "E8871EFF".ToColor());
                StationColors.Add(ECraftingStationType.Life2, "E8871EFF".ToColor());
                StationColors.Add(ECraftingStationType.Life3, "E8871EFF".ToColor());
            }

            // From here on, every item that reaches the inventory for the first time refreshes the
            // seen state of all recipes.
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("itemAddedToInventory", OnItemAddedToInventory);
        }

        ~CraftingManager()
        {
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("itemAddedToInventory", OnItemAddedToInventory);
        }


        //---------------------------------------------------------------------

        private ResourceRef<Sprite> LoadStationSprite(ECraftingStationType type, bool enabled)
        {
            // None has no icon, so its entries in both sprite tables are null.
            if (type == ECraftingStationType.None)
            {
                return null;
            }

            string path;
            if (enabled)
            {
                // The enum's name is placed into the asset path, so Forge yields a path ending in
                // StationIcon_Forge_available, and the branch below yields one ending in
                // StationIcon_Forge_unavailable.
                path = string.Format("ui_crafting|UI_Crafting_StationIcon_{0}_available", type.ToString());
            }
            else
            {
                path = string.Format("ui_crafting|UI_Crafting_StationIcon_{0}_unavailable", type.ToString());
            }

            ResourceRef<Sprite> refSprite = Singleton<ResourceSystem>.Instance.Load<Sprite>(path);
           
            return refSprite;
        }

        //---------------------------------------------------------------------

        // Should only set the station once for the everything part
        // But the actual stats change when leveled
        public void SetActiveCraftingStation(ECraftingStationType stationType, int stationLevel, string nameId)
        {
            // The open station is recorded even for None, so later station checks run against None
            // and the given level.
            currentCraftingStationOpen = stationType;
            currentCraftingStationOpenLevel = stationLevel;
            currentCraftingStationOpenName = Singleton<Localization>.Instance.Get(nameId);

            if (stationType == ECraftingStationType.None)
            {
                return;
            }

            // A first visit unlocks the Crafting book page, stores the level and refreshes every
            // recipe's seen state with false. Later visits only ever raise the stored level: a
            // stored 2 becomes 3 on a level-3 visit but stays 2 on a level-1 visit.
            if (!seenCraftingStations.ContainsKey(stationType))
            {
                ProgressionRecord.UnlockBookPage(BigBookUI.Page.Crafting);
                seenCraftingStations.Add(stationType, stationLevel);

                foreach (CraftingRecipeInstance recipeInstance in recipeList)
                {
                    recipeInstance.UpdateSeen(false);
                }
            }
            else if (seenCraftingStations[stationType] < stationLevel)
            {
                seenCraftingStations[stationType] = stationLevel;
            }
        }

        /// <summary>
        /// Returns true when the station has been visited at this level or higher. With level 2
        /// stored, asking for 1 or 2 gives true and asking for 3 gives false.
        /// </summary>
        public bool HasSeenCraftingStation(ECraftingStationType stationType, int stationLevel)
        {
            if (!seenCraftingStations.ContainsKey(stationType))
            {
                return false;
            }

            if (stationLevel > seenCraftingStations[stationType])
            {
                return false;
            }

            return true;
        }

        // Well the only way to not maintain the static station thing would be to pass it in
        public bool CanRecipeBeCraftedByCurrentStation(RecipeRecord recipe)
        {
            // The record makes the decision. This method only supplies the open station's type and
            // level.
            return recipe.CanBeCraftedByStation(currentCraftingStationOpen, currentCraftingStationOpenLevel);
        }

        //---------------------------------------------------------------------

        public ItemInstance CraftRecipe(RecipeRecord recipeRecord, 
                                        int[] ingredientsUsedQuantities, 
                                        ItemInstance specialItem)
        {
            // Returns null when there is no record, when the open station can't craft it, when no
            // instance has its id, or when the record names neither a resulting item nor an
            // enchantment. When both are set, the item result takes precedence over the
            // enchantment.
            if (recipeRecord != null &&
                CanRecipeBeCraftedByCurrentStation(recipeRecord))
            {
                CraftingRecipeInstance recipeInstance = GetCraftingRecipeInstanceByIdStr(recipeRecord.id);
                if (recipeInstance != null)
                {
                    if (recipeRecord.resultingItemRecord != null)
                    {
                        ItemInstance item = recipeInstance.CraftItem(ingredientsUsedQuantities, specialItem);
                        if (item != null)
                        {
                            return item;
                        }
                    }
                    else if (recipeRecord.resultingEnchantmentRecord != null)
                    {
                        ItemInstance item = recipeInstance.EnchantItem(ingredientsUsedQuantities, specialItem);
                        if (item != null)
                        {
                            return item;
                        }
                    }
                }
            }

            return null;
        }

        public float GetMaxPercentForRecipe(RecipeRecord recipeRecord)
        {
            // Overloadable recipes may go past 100%, with a cap of 3.0, or 4.0 in New Game Plus.
            // Every other recipe caps at 1.0.
            return recipeRecord.canOverloadRecipe ? Singleton<GameState>.Instance.IsNewGamePlus() ? 4.0f : 3.0f : 1.0f;
        }

        /// <summary>
        /// ingredientsUsedQuantities must line up, index for index, with itemRecordIngredients and
        /// ingredientQuantities. Each of the N ingredients earns at most 0.5/N at its required
        /// amount and more in the tiers beyond it. A flat 0.5 is added only when no ingredient is
        /// short.
        /// </summary>
        public float GetPercentChanceOfCrafting(RecipeRecord recipeRecord, 
                                                int[] ingredientsUsedQuantities, 
                                                ItemInstance specialItem)
        {
            float percent = 0.0f;
            bool hasEnough = false;
            bool anyZero = true;
            int ingredientCount = recipeRecord.itemRecordIngredients.Count;
            float percentOfIndividual = 1.0f / ingredientCount;

            // A required special item, whether a specific record or an item type, must be supplied
            // and must match. Otherwise the chance is zero before any ingredient is counted.
            if (recipeRecord.requiredItemRecord != null)
            {
                if (specialItem == null || specialItem.record != recipeRecord.requiredItemRecord)
                {
                    return 0.0f;
                }
            }

            if (recipeRecord.requiredItemType != ItemRecord.Type.None)
            {
                if (specialItem == null || specialItem.record.type != recipeRecord.requiredItemType)
                {
                    return 0.0f;
                }
            }

            // For an ingredient with required amount R, each unit up to R is worth 1/(R*N) at half
            // weight, so meeting R exactly earns 0.5/N. Units beyond R, up to the level-2 amount
            // L2, are worth 1/(L2*N) each at full weight. Units beyond R+L2 are worth 1/(L3*N)
            // each.
            for (int i = 0; i < recipeRecord.itemRecordIngredients.Count; i++)
            {
                int usedAmt = ingredientsUsedQuantities[i];
                int reqAmt = recipeRecord.ingredientQuantities[i];

                // L2 and L3 are R scaled by the global multipliers and truncated to whole units.
                int lvl2Amt = (int)(reqAmt * Singleton<GlobalVars>.Instance.craftingIngredientMultiplierForLevel2);
                int lvl3Amt = (int)(reqAmt * Singleton<GlobalVars>.Instance.craftingIngredientMultiplierForLevel3);

                float percentPerItem = (1.0f / (float)reqAmt);
                float percentPerItemExtra1 = (1.0f / (float)lvl2Amt);
                float percentPerItemExtra2 = (1.0f / (float)lvl3Amt);

                percentPerItem *= percentOfIndividual;
                percentPerItemExtra1 *= percentOfIndividual;
                percentPerItemExtra2 *= percentOfIndividual;

                // Take N = 2, R = 2 and L2 = 4. Using 4 units lands in tier 2, which gives 0.125 ×
                // 2 for the overflow plus a 0.25 base, or 0.5 for this ingredient.
                if (usedAmt > lvl2Amt + reqAmt)
                {
                    int overflowamt = usedAmt - lvl2Amt - reqAmt;
                    percent += (percentPerItemExtra2 * overflowamt);
                    percent += (percentPerItemExtra1 * lvl2Amt);
                    // Extra bonus for hitting tier 3
                    percent += (percentPerItem * reqAmt * 0.5f);
                }
                else if (usedAmt > reqAmt)
                {
                    int overflowamt = usedAmt - reqAmt;
                    percent += (percentPerItemExtra1 * overflowamt);
                    // Extra bonus for hitting tier 2
                    percent += (percentPerItem * reqAmt * 0.5f);
                }
                else
                {
                    // Here hasEnough is set when the ingredient is short, and anyZero is cleared
                    // when none of the ingredient is used. The steps below read both flags with
                    // those meanings.
                    percent += (percentPerItem * usedAmt * 0.5f);
                    if(usedAmt < reqAmt)
                    {
                        hasEnough = true;
                    }

                    if (usedAmt == 0)
                    {
                        anyZero = false;
                    }
                }
            }

            // Cap at 50%
            if (!anyZero)
            {
                // If any ingredient was left out entirely, the total is held to at most 0.5. With
                // N = 2, R = 2 and quantities of 0 and 2, the total is 0.25 and stays 0.25.
                percent = Mathf.Min(percent, IncompleteRecipePercentCap);
            }

            // Extra bonus for hitting the required amount of every ingredient
            if (!hasEnough)
            {
                // This bonus applies only when no ingredient is short. With N = 2, R = 2 and both
                // quantities at 2, the 0.25 + 0.25 becomes 1.0.
                percent += (0.5f);
            }

            // Hard cap for no variance
            if (recipeRecord.requireAllToCraft && hasEnough)
            {
                // Recipes marked requireAllToCraft drop to zero when any ingredient is short.
                // Quantities of 1 and 2 would otherwise give 0.375.
                percent = 0;
            }

            float maxPercent = GetMaxPercentForRecipe(recipeRecord);
            // The final clamp to the recipe's ceiling means an ordinary recipe never exceeds 1.0.
            percent = Mathf.Clamp(percent, 0.0f, maxPercent);

            return percent;
        }

        //---------------------------------------------------------------------

        public CraftingRecipeInstance GetCraftingRecipeInstanceByIdStr(string recipeId)
        {
            // Binary search over recipeArray, which loadRecipeData sorts before copying. An
            // instance's CompareTo against an id must agree with that sort order, or matches are
            // missed. A positive result means the probe sorts after the id, so the search moves
            // left. An id that is not present returns null.
            int minIndex = 0;
            int maxIndex = recipeArray.Length - 1;
            // No need to worry about rounding because it should be inclusive
            int centerIndex = (minIndex + maxIndex) / 2;

            while (minIndex <= maxIndex)
            {
                int init = recipeArray[centerIndex].CompareTo(recipeId);
                if (init == 0)
                {
                    return recipeArray[centerIndex];
                }
                else
                {
                    if (init > 0)
                    {
                        maxIndex = centerIndex - 1;
                    }
                    else
                    {
                        minIndex = centerIndex + 1;
                    }
                }

                centerIndex = (minIndex + maxIndex) / 2;
            }

            return null;
        }

        public ReadOnlyCollection<CraftingRecipeInstance> GetCraftingStationRecipes(ECraftingStationType craftingStationType, 
                                                                                    int minStationLevel, 
                                                                                    int maxStationLevel)
        {
            // Collects recipes from every level in the inclusive range, keeping those whose state
            // is at or past Evolved in the enum's order. The local list shadows the recipeList
            // property. A station with no recipes gives an empty collection, not null.
            List<CraftingRecipeInstance> recipeList = new List<CraftingRecipeInstance>();

            if (recipeDB.ContainsKey(craftingStationType))
            {
                Dictionary<int, List<CraftingRecipeInstance>> stationLevelsList = recipeDB[craftingStationType];

                for (int i = minStationLevel; i <= maxStationLevel; i++)
                {
                    if (stationLevelsList.ContainsKey(i))
                    {
                        List<CraftingRecipeInstance> recipes = stationLevelsList[i];

                        foreach (CraftingRecipeInstance recipe in recipes)
                        {
                            if (recipe.recipeState >= ERecipeState.Evolved)
                            {
                                recipeList.Add(recipe);
                            }
                        }
                    }
                }
            }

            return new ReadOnlyCollection<CraftingRecipeInstance>(recipeList);
        }

        public ReadOnlyCollection<CraftingRecipeInstance> GetCraftingRecipesWithIngredients(List<string> ingredientIds)
        {
            // Null or empty input gives null. So does any id that no recipe uses, because the set
            // count then falls short of the input count.
            if (ingredientIds == null || ingredientIds.Count <= 0)
            {
                return null;
            }

            // Collects one index set per requested id and remembers the position of the smallest
            // set. Intersecting from the smallest set keeps the outer loop short.
            List<HashSet<CraftingRecipeInstance>> recipeSetsContainingIndex = new List<HashSet<CraftingRecipeInstance>>();
            int minIndex = 0;
            int minContents = int.MaxValue;
            int count = ingredientIds.Count;
            int goodCount = 0;
            foreach (string ingredientId in ingredientIds)
            {
                if (recipesByIngredient.ContainsKey(ingredientId))
                {
                    HashSet<CraftingRecipeInstance> recipeset = recipesByIngredient[ingredientId];
                    if (recipeset.Count < minContents)
                    {
                        minContents = recipeset.Count;
                        minIndex = goodCount;
                    }

                    recipeSetsContainingIndex.Add(recipeset);
                    goodCount++;
                }
            }

            if (recipeSetsContainingIndex.Count == count)
            {
                List<CraftingRecipeInstance> list = new List<CraftingRecipeInstance>();
                // Each recipe in the smallest set is tested against the other sets, stopping at
                // the first set that lacks it, and is kept only if every set has it. For example,
                // sets of sizes 3, 10 and 5 start from the size-3 set and need two more hits per
                // recipe. A repeated id adds a copy of the same set, which still contains the
                // recipe, so repeats exclude nothing.
                HashSet<CraftingRecipeInstance> start = recipeSetsContainingIndex[minIndex];
                recipeSetsContainingIndex.RemoveAt(minIndex);
                foreach (CraftingRecipeInstance record in start)
                {
                    int setsContaining = 1;
                    foreach (HashSet<CraftingRecipeInstance> recipeSet in recipeSetsContainingIndex)
                    {
                        if (recipeSet.Contains(record))
                        {
                            setsContaining++;
                        }
                        else
                        {
                            break;
                        }
                    }

                    if (setsContaining == count)
                    {
                        list.Add(record);
                    }
                }

                return new ReadOnlyCollection<CraftingRecipeInstance>(list);
            }

            return null;
        }

        public ReadOnlyCollection<CraftingRecipeInstance> GetCraftableRecipes()
        {
            List<ItemInstance> items = Singleton<GameState>.Instance.inventory.items;
            List<CraftingRecipeInstance> list = new List<CraftingRecipeInstance>();
            // An empty inventory returns an empty collection right away.
            if (items.Count <= 0)
            {
                return new ReadOnlyCollection<CraftingRecipeInstance>(list);
            }
            
            // First pass: collect every recipe that uses any held item as an ingredient, and note
            // that item's quantity. When one id appears in several inventory entries, only the
            // first entry's quantity is recorded.
            HashSet<CraftingRecipeInstance> relevantRecipes = new HashSet<CraftingRecipeInstance>();
            Dictionary<string, int> amountOfIngredients = new Dictionary<string, int>();
            foreach (ItemInstance item in items)
            {
                string itemID = item.record.getId;
                if (recipesByIngredient.ContainsKey(itemID))
                {
                    foreach (CraftingRecipeInstance key in recipesByIngredient[itemID])
                    {
                        relevantRecipes.Add(key);
                    }

                    if (!amountOfIngredients.ContainsKey(itemID))
                    {
                        amountOfIngredients.Add(itemID, item.quantity);
                    }
                }
            }
            
            // Second pass: return only Learned recipes whose every ingredient is held in at least
            // the quantity at the same position in ingredientQuantities. For example, a recipe
            // that needs 3 of an item held as 2 is rejected.
            foreach (CraftingRecipeInstance recipe in relevantRecipes)
            {
                List<ItemRecord> itemIngredients = recipe.recipeRecord.itemRecordIngredients;
                List<int> itemQuantities = recipe.recipeRecord.ingredientQuantities;
                bool valid = recipe.recipeState == ERecipeState.Learned;
                if (!valid)
                {
                    continue;
                }

                int curQuantityIndex = 0;
                foreach (ItemRecord ingredient in itemIngredients)
                {
                    int amount = 0;
                    if (!amountOfIngredients.TryGetValue(ingredient.getId, out amount) ||
                        amount < itemQuantities[curQuantityIndex])
                    {
                        valid = false;
                        break;
                    }

                    ++curQuantityIndex;
                }

                if (valid)
                {
                    list.Add(recipe);
                }
            }
            return new ReadOnlyCollection<CraftingRecipeInstance>(list);
        }

        public CraftingRecipeInstance GetRecipeInstance(RecipeRecord record)
        {
            // Performs a linear scan that matches by record reference. Returns null when no
            // instance holds this record.
            return recipeList.Find(recipe => recipe.recipeRecord == record);
        }

        // Only for console commands
        public List<CraftingRecipeInstance> DebugGetAllExistingRecipes()
        {
            // Returns a new list, so callers can't reorder recipeList, although the instances in
            // it are shared.
            List<CraftingRecipeInstance> list = new List<CraftingRecipeInstance>();
            foreach (CraftingRecipeInstance recipe in recipeList)
            {
                list.Add(recipe);
            }

            return list;
        }

        //---------------------------------------------------------------------

        public ReadOnlyCollection<CraftingRecipeInstance> GetAllKnownRecipes()
        {
            // Only Learned counts as known here. Evolved and other states are left out, unlike in
            // GetCraftingStationRecipes.
            List<CraftingRecipeInstance> list = new List<CraftingRecipeInstance>();

            foreach (CraftingRecipeInstance recipe in recipeList)
            {
                if (recipe.recipeState == ERecipeState.Learned)
                {
                    list.Add(recipe);
                }
            }

            return new ReadOnlyCollection<CraftingRecipeInstance>(list);
        }

        //-------------------------------------------

        public HashSet<string> GetSeenItems()
        {
            // Returns the live set rather than a copy, so a caller's changes alter the data that
            // gets saved.
            return seenItems;
        }

        private void OnItemAddedToInventory(GenericContainer data)
        {
            string itemId;
            // HashSet.Add returns false for an id already seen, so recipes are refreshed only on
            // an item's first appearance. Data with no itemId entry does nothing.
            if (data.Get("itemId", out itemId) && seenItems.Add(itemId))
            {
                foreach (CraftingRecipeInstance recipe in recipeList)
                {
                    recipe.UpdateSeen(true);
                }
            }
        }

        //---------------------------------------------------------------------


        public void UnlockCraftingTags(string[] tags)
        {
            // Tags that are already unlocked are skipped, including repeats within the same array,
            // because the list grows as the loop runs. The book page unlock and the per-recipe
            // refresh happen once, and only if something new was added.
            bool anyAdded = false;

            foreach (string tag in tags)
            {
                if (!IsCraftingTagUnlocked(tag))
                {
                    craftingTags.Add(tag);
                    anyAdded = true;
                }
            }

            if (anyAdded)
            {
                ProgressionRecord.UnlockBookPage(BigBookUI.Page.Crafting);
                foreach (CraftingRecipeInstance recipe in recipeList)
                {
                    recipe.UpdateSeen(true);
                }
            }
        }

        public void UnlockCraftingTag(string tag)
        {
            // This is the single-tag form of the method above, with the same unlock and refresh
            // when the tag is new.
            if (!IsCraftingTagUnlocked(tag))
            {
                ProgressionRecord.UnlockBookPage(BigBookUI.Page.Crafting);
                craftingTags.Add(tag);

                foreach (CraftingRecipeInstance recipe in recipeList)
                {
                    recipe.UpdateSeen(true);
                }
            }
        }

        public bool IsCraftingTagUnlocked(string tag)
        {
            return craftingTags.Contains(tag);
        }

        //---------------------------------------------------------------------

        private void loadRecipeData()
        {
            // Everything is rebuilt from RecipeRecord.All, so instances created before this call,
            // along with their states, are dropped.
            recipeList.Clear();
            recipeDB.Clear();
            recipesByIngredient.Clear();

            List<RecipeRecord> recipes = RecipeRecord.All;

            foreach (RecipeRecord recordLoad in recipes)
            {
                recipeList.Add(new CraftingRecipeInstance(recordLoad));
            }

            // The sort must run before the array copy, because the id lookup depends on that
            // order.
            recipeList.Sort();
            recipeArray = recipeList.ToArray();

            foreach (CraftingRecipeInstance recipe in recipeList)
            {
                // requiredCraftingStations and requiredCraftingStationLevels are parallel lists
                // read at the same index, so the levels list must be at least as long.
                for (int i = 0; i < recipe.recipeRecord.requiredCraftingStations.Count; i++)
                {
                    ECraftingStationType stationType = recipe.recipeRecord.requiredCraftingStations[i];
                    int stationLevel = recipe.recipeRecord.requiredCraftingStationLevels[i];

                    if (!recipeDB.ContainsKey(stationType))
                    {
                        recipeDB.Add(stationType, new Dictionary<int, List<CraftingRecipeInstance>>());
                    }

                    Dictionary<int, List<CraftingRecipeInstance>> tableByLevel = recipeDB[stationType];
                    if (!tableByLevel.ContainsKey(stationLevel))
                    {
                        tableByLevel.Add(stationLevel, new List<CraftingRecipeInstance>());
                    }

                    List<CraftingRecipeInstance> list = tableByLevel[stationLevel];
                    list.Add(recipe);
                }
            }

            // An ingredient listed twice in one recipe adds that recipe only once, because the
            // index uses sets.
            foreach (CraftingRecipeInstance recipeInstance in recipeList)
            {
                List<ItemRecord> ingredients = recipeInstance.recipeRecord.itemRecordIngredients;
                foreach (ItemRecord ingredient in ingredients)
                {
                    string ingredientId = ingredient.getId;
                    if (!recipesByIngredient.ContainsKey(ingredientId))
                    {
                        recipesByIngredient.Add(ingredientId, new HashSet<CraftingRecipeInstance>());
                    }

                    HashSet<CraftingRecipeInstance> containingRecipes = recipesByIngredient[ingredientId];
                    containingRecipes.Add(recipeInstance);
                }
            }
        }

        /// <summary>
        /// Reads in the exact order that Write emits: seen stations, tags, seen items, then recipe
        /// states. Each section is a count followed by its entries.
        /// </summary>
        public void Read(SaveFileReader sfr)
        {
            //---------------------------------
            // Seen Crafting Stations
            //---------------------------------
            m_seenCraftingStations.Clear();
            int seenCraftingStationsCount = sfr.ReadInt();
            for (int i = 0; i < seenCraftingStationsCount; i++)
            {
                ECraftingStationType stationType = sfr.ReadEnum<ECraftingStationType>();
                int stationLevel = sfr.ReadInt();

                m_seenCraftingStations.Add(stationType, stationLevel);
            }

            // Add in the default stations to the seen crafting stations table
            if (!m_seenCraftingStations.ContainsKey(ECraftingStationType.Alchemy))
            {
                // The three starting stations are guaranteed at level 1 even when the save omits
                // them. A higher saved level is kept.
                m_seenCraftingStations.Add(ECraftingStationType.Alchemy, 1);
            }

            if (!m_seenCraftingStations.ContainsKey(ECraftingStationType.Maker))
            {
                m_seenCraftingStations.Add(ECraftingStationType.Maker, 1);
            }

            if (!m_seenCraftingStations.ContainsKey(ECraftingStationType.Enchanter))
            {
                m_seenCraftingStations.Add(ECraftingStationType.Enchanter, 1);
            }

            //---------------------------------
            // Crafting Tags
            //---------------------------------
            int craftingTagCount = sfr.ReadInt();

            m_craftingTags.Clear();
            for (int i = 0; i < craftingTagCount; i++)
            {
                string craftingTag = sfr.ReadString();
                m_craftingTags.Add(craftingTag);
            }

            //---------------------------------
            // Seen Items
            //---------------------------------
            int seenItemsCount = sfr.ReadInt();
            m_seenItems.Clear();
            for (int i = 0; i < seenItemsCount; i++)
            {
                string seenItem = sfr.ReadString();
                m_seenItems.Add(seenItem);
            }

            //---------------------------------
            // Crafting Recipe States
            //---------------------------------
            int savedRecipesCount = sfr.ReadInt();
            // Recipe states are applied by id, and ids with no instance are skipped. Recipes
            // absent from the save keep whatever state they already had, because nothing here
            // resets them.
            for (int i = 0; i < savedRecipesCount; i++)
            {
                RecipeSaveData recipeSave = new RecipeSaveData();
                recipeSave.Read(sfr);

                CraftingRecipeInstance recipe = GetCraftingRecipeInstanceByIdStr(recipeSave.recipeId);
                if (recipe != null)
                {
                    recipe.recipeState = recipeSave.state;
                }
            }
        }

        public void Write(SaveFileWriter sfw)
        {
            //---------------------------------
            // Seen Crafting Stations
            //---------------------------------
            sfw.WriteInt(m_seenCraftingStations.Count);
            foreach (KeyValuePair<ECraftingStationType, int> seenCraftingStation in m_seenCraftingStations)
            {
                sfw.WriteEnum(seenCraftingStation.Key);
                sfw.WriteInt(seenCraftingStation.Value);
            }

            //---------------------------------
            // Crafting Tags
            //---------------------------------
            sfw.WriteInt(m_craftingTags.Count);
            foreach (string craftingTag in m_craftingTags)
            {
                sfw.WriteString(craftingTag);
            }

            //---------------------------------
            // Seen Items
            //---------------------------------
            sfw.WriteInt(m_seenItems.Count);
            foreach (string seenItem in m_seenItems)
            {
                sfw.WriteString(seenItem);
            }

            //---------------------------------
            // Crafting Recipe States
            //---------------------------------
            sfw.WriteInt(recipeList.Count);
            // Every recipe's state is written, not only the ones that changed, in the layout that
            // Read expects.
            foreach (CraftingRecipeInstance recipe in recipeList)
            {
                RecipeSaveData recipeSave = new RecipeSaveData(recipe);
                recipeSave.Write(sfw);
            }
        }

        public void Reset()
        {
            // Returns to a new-game state: starting stations at level 1, no tags or seen items,
            // and recipe instances rebuilt by loadRecipeData.
            m_seenCraftingStations.Clear();
            m_seenCraftingStations.Add(ECraftingStationType.Alchemy, 1);
            m_seenCraftingStations.Add(ECraftingStationType.Maker, 1);
            m_seenCraftingStations.Add(ECraftingStationType.Enchanter, 1);

            m_craftingTags.Clear();
            m_seenItems.Clear();

            loadRecipeData();
        }

        #endregion
    }
}
