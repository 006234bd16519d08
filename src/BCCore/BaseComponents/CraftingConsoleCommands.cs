/*
 * Console commands, registered through the Tilde.ConsoleCommand attribute, that let a developer
 * inspect and change crafting state while the game runs. Each command is a static method that
 * works through the CraftingManager singleton or looks up a RecipeRecord by id. One command logs
 * the recipes the current inventory can cover. One crafts a recipe outside the manager's own
 * instances. Three set recipe states to Learned or Locked, either for one recipe by id or for
 * every recipe at once.
 */
using UnityEngine;
using System.Collections.Generic;
using BC;

namespace BC
{
    public class CraftingConsoleCommands
    {
        //---------------------------------------------------------------------

        public CraftingConsoleCommands()
        {
        }

        //---------------------------------------------------------------------

        [Tilde.ConsoleCommand("show_craftable", "Show recipes that can be crafted based on current inventory.")]
        public static void PrintCraftableRecipes() 
        {
            // Print out a classic craftable series
            List<ItemInstance> items = Singleton<GameState>.Instance.inventory.items;
            List<string> itemIds = new List<string>();
            foreach (ItemInstance currItem in items)
            {
                itemIds.Add(currItem.record.getId);
            }

            // GetCraftableRecipes keeps only recipes in the Learned state whose every ingredient
            // is held in at least the required quantity. The logged line keeps a trailing comma
            // after the last id.
            var craftable = Singleton<CraftingManager>.Instance.GetCraftableRecipes();
            if (craftable != null)
            {
                string s = "Craftable Recipes: ";
                foreach (CraftingRecipeInstance recipe in craftable)
                {
                    s += recipe.recipeRecord.getId;
                    s += ", ";
                }

                Debug.Log(s);
            }
        }
     
        [Tilde.ConsoleCommand("craft_item", "Create item if possible and add to player inventory.")]
        public static void CraftRecipe(string[] args) 
        {
            // args[0] is the recipe id. An id with no matching record and a craft that returns
            // null both end at the single failure message below.
            var r = BaseRecord<RecipeRecord>.Find(args[0]);
            if (r != null)
            {
                // A fresh instance is built and forced to Learned, so crafting works whatever
                // state the manager's own instance for this record holds, and that stored state is
                // left unchanged. Null quantities and a null special item are passed straight to
                // CraftItem.
                CraftingRecipeInstance cm = new CraftingRecipeInstance(r);

                cm.recipeState = ERecipeState.Learned;
                if (cm.CraftItem(null,null) != null)
                {
                    Debug.Log("Item crafted successfully: " + r.id);
                    return;
                }
            }

            Debug.Log("Failed to craft item.");
        }

        //---------------------------------------------------------------------
        
        [Tilde.ConsoleCommand("learn_all_recipes", "Learn all possible recipes")]
        public static void Command_LearnAllRecipes(string[] vals)
        {
            // The returned list is new, but its entries are the manager's own instances, so
            // setting their state below changes the live recipes.
            var current = Singleton<CraftingManager>.Instance.DebugGetAllExistingRecipes();
            if (current != null)
            {
                foreach (CraftingRecipeInstance instance in current)
                {
                    instance.recipeState = ERecipeState.Learned;
                }
            }
            else
            {
                Debug.LogErrorFormat("No recipies available.");
            }
        }

        [Tilde.ConsoleCommand("learn_recipe", "Learn a recipe")]
        public static void Command_LearnRecipe(string[] vals)
        {
            
            var r = BaseRecord<RecipeRecord>.Find(vals[0]);
            if (r == null)
            {
                Debug.LogErrorFormat("Can't find RecipeRecord with id '{0}'", vals[0]);
                return;
            }

            // GetRecipeInstance searches the manager's list for the instance that holds this same
            // record object. The state change then applies to that shared instance.
            CraftingRecipeInstance recipe = Singleton<CraftingManager>.Instance.GetRecipeInstance(r);
            if (recipe != null)
            {
                if (recipe.recipeState != ERecipeState.Learned)
                {
                    recipe.recipeState = ERecipeState.Learned;
                    Debug.LogErrorFormat("Learned recipe '{0}'!", vals[0]);
                }
                else
                {
                    Debug.LogErrorFormat("Recipe '{0}' already known!", vals[0]);
                }
            }
            else
            {
                Debug.LogErrorFormat("No instance exists for Recipe '{0}'", vals[0]);
            }
        }
        
        [Tilde.ConsoleCommand("lock_recipe", "Lock a recipe")]
        public static void Command_LockRecipe(string[] vals)
        {
            
            var r = BaseRecord<RecipeRecord>.Find(vals[0]);
            if (r == null)
            {
                Debug.LogErrorFormat("Can't find RecipeRecord with id '{0}'", vals[0]);
                return;
            }

            // This uses the same lookup as learn_recipe. Only the target state differs, and a
            // recipe that is already Locked is reported rather than set again.
            CraftingRecipeInstance recipe = Singleton<CraftingManager>.Instance.GetRecipeInstance(r);
            if (recipe != null)
            {
                if (recipe.recipeState != ERecipeState.Locked)
                {
                    recipe.recipeState = ERecipeState.Locked;
                    Debug.LogErrorFormat("Recipe '{0}' locked!", vals[0]);
                }
                else
                {
                    Debug.LogErrorFormat("Recipe '{0}' already locked!", vals[0]);
                }
            }
            else
            {
                Debug.LogErrorFormat("No instance exists for Recipe '{0}'", vals[0]);
            }
        }

        //---------------------------------------------------------------------
    }
}
