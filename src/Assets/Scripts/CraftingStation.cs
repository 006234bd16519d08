/*
 * Connects a crafting station placed in the scene to the crafting book UI and the shared
 * CraftingManager. Interact opens the station: it registers the station type and dungeon star
 * level as active, clears the selected recipe and opens the crafting page with the recipes from
 * GetRecipeList. While the station is open, Update asks the player to stop interacting once they
 * leave range or the crafting page closes. StopInteract and CancelInteract then set the manager's
 * active station back to None. A recipeListChanged event reruns GetRecipeList, so newly unlocked
 * recipes are promoted to Learned.
 */
using System.Collections.ObjectModel;
using UnityEngine;

namespace BC
{
    public class CraftingStation : MonoBehaviour, IInteractable
    {
        private static LocString openAlchemyStationLocString { get; set; }

        private static LocString swapFlasksLocString { get; set; }

        private static LocString cancelLocString { get; set; }

        [SerializeField] private ECraftingStationType m_craftingStationType;
        [SerializeField] private string m_craftingStationlocId;
        /// <summary>
        /// InRangeOfPlayer compares the square of this value with the squared distance, so the
        /// default 5 requires the player to be strictly closer than 5 units.
        /// </summary>
        [SerializeField] private float m_maxInteractDistance = 5f;

        /// <summary>
        /// Caches a reference to the transform
        /// </summary>
        public Transform cachedTransform { get; private set; }

        public ECraftingStationType craftingStationType { get { return m_craftingStationType; } }

        public string craftingStationNameId { get { return m_craftingStationlocId; } }

        private float maxInteractDistance { get { return m_maxInteractDistance; } }

        /// <summary>
        /// isOpen tracks whether the crafting page belongs to this station, while isInteracting
        /// tracks whether the player interaction is still live. StopInteract closes the station
        /// only when isInteracting is false.
        /// </summary>
        private bool isInteracting { get; set; }

        private bool isOpen { get; set; }

        public GameObject visual { get { return gameObject; } }

        private enum AlchemyChoice
        {
            CraftFlasks,
            SelectFlasks
        }

        void Awake()
        {
            // The loc strings are static and shared, so only the first station to wake builds
            // them.
            if (openAlchemyStationLocString == null) {
                openAlchemyStationLocString = new LocString("NPCChoicesUI/Alchemy");
            }

            if (swapFlasksLocString == null) {
                swapFlasksLocString = new LocString("NPCChoicesUI/Flasks");
            }

            if (cancelLocString == null) {
                cancelLocString = new LocString("ItemContextMenu/cancel");
            }

            isInteracting = false;
            cachedTransform = transform;

            // Paired with the deregistration in OnDestroy, so a destroyed station receives no
            // further callbacks.
            SimpleEventSystem.Instance.RegisterEventListener("recipeListChanged", processEvent);
        }

        void OnDestroy()
        {
            SimpleEventSystem.Instance.DeregisterEventListener("recipeListChanged", processEvent);
        }

        private void processEvent(GenericContainer data)
        {
            // The returned list is discarded; the call is made for its side effect of promoting
            // Unlocked recipes.
            GetRecipeList();
        }

        void Update()
        {
            if (isOpen) {
                // Clearing isInteracting first is what lets a later StopInteract call accept the
                // close and return true.
                if (!InRangeOfPlayer () || !BigBookUI.Instance.IsPageOpen (BigBookUI.Page.Crafting)) {
                    isInteracting = false;
                    DungeonPlayer.Instance.AttemptStopInteract ();
                }
            }
        }

        public bool InRangeOfPlayer()
        {
            // With no player instance the distance stays infinite, so the station counts as out of
            // range.
            float distSqr = float.PositiveInfinity;
            if (DungeonPlayer.InstanceNoCreate != null) {
                distSqr = (DungeonPlayer.Instance.cachedTransform.position - cachedTransform.position).sqrMagnitude;
            }

            return distSqr < (maxInteractDistance * maxInteractDistance);
        }

        public ReadOnlyCollection<CraftingRecipeInstance> GetRecipeList()
        {
            // Figure out what star level it should be set to
            int showStarLevel = BCDungeon.DungeonMaster.Instance.dungeonStarLevel;

            ReadOnlyCollection<CraftingRecipeInstance> recipes = CraftingManager.Instance.GetCraftingStationRecipes(craftingStationType, 0, showStarLevel);

            // Any recipe still Unlocked is promoted to Learned and tagged as new for the tutorial,
            // so opening a station teaches every Unlocked recipe it offers at this star level.
            foreach (CraftingRecipeInstance recipe in recipes) {
                if (recipe.recipeState == ERecipeState.Unlocked) {
                    TutorialManager.Instance.AddNewTag(TutorialManager.NewItemType.Recipe, recipe.recipeRecord.id);
                    recipe.recipeState = ERecipeState.Learned;
                }
            }
            return recipes;
        }

        #region IInteractable

        public bool CanAttemptInteract(DungeonFighter f, SkillInstance si)
        {
            // Interaction is allowed on distance alone; the fighter and skill are ignored.
            return InRangeOfPlayer();
        }

        public bool Interact(DungeonFighter f, SkillInstance si)
        {
            OpenCraftingStation();
            isInteracting = true;
            return true;
        }

        void OpenCraftingStation()
        {
            isOpen = true;
            
            // Figure out what star level it should be set to
            int showStarLevel = BCDungeon.DungeonMaster.Instance.dungeonStarLevel;

            CraftingManager.Instance.SetActiveCraftingStation (craftingStationType, showStarLevel, craftingStationNameId);
            CraftingManager.Instance.selectedRecipeRecord = null;
            BigBookUI.Instance.OpenCrafting ( craftingStationType, showStarLevel, GetRecipeList() );
        }

        void SelectFlasks()
        {
        }

        /// <summary>
        /// Refuses while isInteracting is true. Once it is false, it closes the station, sets the
        /// manager to no station and, if the crafting page is showing, queues an empty page.
        /// </summary>
        public bool StopInteract()
        {
            if (!isInteracting) {
                isOpen = false;
                CraftingManager.Instance.SetActiveCraftingStation (ECraftingStationType.None, 0, craftingStationNameId);
                if (BigBookUI.Instance.currentPage == BigBookUI.Page.Crafting) {
                    BigBookUI.Instance.nextPage = BigBookUI.Page.NoSelection;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike StopInteract, this closes without conditions and clears both flags.
        /// </summary>
        public virtual void CancelInteract()
        {
            isInteracting = false;
            isOpen = false;
            CraftingManager.Instance.SetActiveCraftingStation (ECraftingStationType.None, 0, craftingStationNameId);
            if (BigBookUI.Instance.currentPage == BigBookUI.Page.Crafting) {
                BigBookUI.Instance.nextPage = BigBookUI.Page.NoSelection;
            }
        }
        #endregion
    }
}
