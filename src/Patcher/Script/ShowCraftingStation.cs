/*
 * Opens the big book's crafting page for one station type and level, and keeps the action running
 * until the book closes. OnEnter registers the station as active, marks newly unlocked recipes,
 * then opens the page. OnUpdate clears the active station when it detects the close.
 */
using UnityEngine;


namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Open a crafting station of a particular level.")]
    public class ShowCraftingStation : FsmStateAction
    {
        [Tooltip("What type of crafting station to open.")]
        public BC.ECraftingStationType craftingStationType;
        [Tooltip("What level of crafting station to open.")]
        public int craftingStationLevel;
        [Tooltip("What is the loc id for the name of the crafting station.")]
        public string craftingStationNameId;

        [Tooltip("The GameObject to send FSM events to.")]
        public FsmOwnerDefault gameObject;

        public override void Reset()
        {
            craftingStationType = BC.ECraftingStationType.None;
            craftingStationLevel = 0;
            gameObject = null;
        }

        public override void OnEnter()
        {
            BC.CraftingManager.Instance.SetActiveCraftingStation(craftingStationType, craftingStationLevel, craftingStationNameId);

            var recipes = BC.CraftingManager.Instance.GetCraftingStationRecipes(craftingStationType, 0, craftingStationLevel);

            // Each Unlocked recipe gets a new-item tag and is moved to Learned, so it is tagged
            // only the first time a station shows it.
            foreach (var recipe in recipes)
            {
                if (recipe.recipeState == BC.ERecipeState.Unlocked)
                {
                    BC.TutorialManager.Instance.AddNewTag(BC.TutorialManager.NewItemType.Recipe, recipe.recipeRecord.id);
                    recipe.recipeState = BC.ERecipeState.Learned;
                }
            }

            BigBookUI.Instance.OpenCrafting(craftingStationType, craftingStationLevel, recipes);
        }

        public override void OnUpdate()
        {
            // Also requires nextPage not to be Crafting, so a closed book that is about to reopen
            // on the crafting page does not end the action.
            if (BigBookUI.Instance.currentPage == BigBookUI.Page.Closed && BigBookUI.Instance.nextPage != BigBookUI.Page.Crafting)
            {
                BC.CraftingManager.Instance.SetActiveCraftingStation(BC.ECraftingStationType.None, 0, string.Empty);
                Finish();
            }
        }
    }
}
