/*
 * Runs the crafting screen. It lists known recipes in a grid of pooled icons that can be filtered
 * and sorted, and shows the selected recipe's result, station and ingredients. The player sets
 * ingredient amounts and can pick a special item, then holds a button to craft through
 * CraftingManager and sees the result panel. Changes are not applied at once: dirty flags are set,
 * Update rebuilds the recipe grid, and LateUpdate redoes the selected recipe and success chance,
 * so several changes in one frame cause one rebuild. Crafting moves through three states:
 * m_isCrafting while the button is held, m_waitingForContinue while the result shows, and
 * m_justClearedResults until the dismissing Select press is released.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Tilde;

namespace BC
{
    /// <summary>
    /// A single registered instance is used for the whole screen. The static console command below
    /// reaches it through UIBehaviourSingleton&lt;CraftingUI&gt;.Instance.
    /// </summary>
    public class CraftingUI : UIBehaviourSingleton<CraftingUI>
    {
        /// <summary>
        /// SortOrderToggle steps through these values in declared order and wraps at the end. Level
        /// sorts use type as the tie-breaker, and type sorts use level, always in the same
        /// direction as the main key.
        /// </summary>
        public enum CraftingSortType
        {
            LevelDescending,
            LevelAscending,
            TypeDescending,
            TypeAscending
        }

        /// <summary>
        /// Seconds the craft input must be held for recipes whose record has canOverloadRecipe set.
        /// </summary>
        const float TimeSlowHoldToCraft = 5.0f;
        /// <summary>
        /// Seconds the craft input must be held for all other recipes.
        /// </summary>
        const float TimeFastHoldToCraft = 1.5f;
        /// <summary>
        /// This offset is subtracted from the Select held time after a recipe is picked by joypad,
        /// so the same press does not count as a craft hold. Update also uses it as the hold needed
        /// to start crafting from a focused ingredient.
        /// </summary>
        const float TimeDelayCraftOnSelect = 0.2f;
        /// <summary>
        /// While the result panel is open, holding Select longer than this also dismisses it, not
        /// only a fresh button press.
        /// </summary>
        const float TimeDelayCraftAfterCraft = 1.2f;

        /// <summary>
        /// These static strings are created once in the first Awake and shared by any later
        /// instance.
        /// </summary>
        static LocString StationNameLoc;
        static LocString ownedLocStr;
        static LocString createsLocStr;
        static LocString createsRangeLocStr;

        /// <summary>
        /// InitLoads fills this once. Every ItemRecord.Type has a key, but only Armor and Weapon
        /// get a sprite; the others map to null.
        /// </summary>
        public static Dictionary<ItemRecord.Type, ResourceRef<Sprite>> ItemCategoryIcons { get; private set; }

        [HideInInspector]
        public UnityEvent onVisibilityChanged;

        [SerializeField] AirshipButtonGroup m_recipeButtonGroup = null;
        [SerializeField] AirshipButtonGroup m_ingredientsButtonGroup = null;
        [SerializeField] ItemDetailsUI m_itemDetailsUI = null;
        [SerializeField] HeroStatCompareGrid m_heroStatCompare = null;
        [SerializeField] GameObject m_noRecipesObject = null;

        /// <summary>
        /// Null means no recipe is selected. Detail, ingredient and crafting code checks for this
        /// before reading recipeRecord.
        /// </summary>
        CraftingRecipeInstance m_selectedRecipe = null;
        /// <summary>
        /// Set by filter, sort, inventory and recipe-list changes. Update consumes it by rebuilding
        /// the grid.
        /// </summary>
        bool m_recipesDirty = false;
        /// <summary>
        /// Set by RefreshCraftingProgress and consumed in LateUpdate, so any number of ingredient
        /// changes in one frame cause a single recalculation.
        /// </summary>
        bool m_craftingProgressDirty = false;
        /// <summary>
        /// Set by RefreshSelectedRecipe and consumed in LateUpdate, unless an immediate refresh
        /// clears it first.
        /// </summary>
        bool m_selectedRecipeDirty = false;
        /// <summary>
        /// The grid always keeps at least m_recipesMinRows × m_recipesRowSize slots. The row size
        /// is measured from the grid layout in Awake.
        /// </summary>
        int m_recipesMinRows = 0;
        int m_recipesRowSize = 0;

        /// <summary>
        /// RefreshAllRecipes does nothing until Start has set this, because the input player and
        /// the pooled slots are not ready before then.
        /// </summary>
        bool m_started = false;

        bool m_showExtendedStats = false;
        /// <summary>
        /// True while the crafted result panel is shown. Update suppresses UI input and waits for a
        /// press or a long hold to dismiss it.
        /// </summary>
        bool m_waitingForContinue = false;
        /// <summary>
        /// True while a craft hold is in progress. Update drives the fill animation and fires
        /// OnCraftAttempt when the hold reaches its time.
        /// </summary>
        bool m_isCrafting = false;
        /// <summary>
        /// Subtracted from the Select held time in GetTimeCraftButtonHeld. It is set to
        /// TimeDelayCraftOnSelect when a recipe is chosen by joypad, and back to zero by
        /// ClearCrafting.
        /// </summary>
        float m_waitToActivateCraftingTime = 0f;
        /// <summary>
        /// Both times use Time.unscaledTime, so hold timing ignores time scaling. The later of the
        /// two is the reference point for the held time.
        /// </summary>
        float m_startCraftingTime;
        float m_endCraftingTime;

        /// <summary>
        /// The integer part is compared against the ItemRarity values to pick the preview tier and
        /// bar colours. The fractional part is the progress bar fill.
        /// </summary>
        float m_craftingSuccessPercent;
        /// <summary>
        /// Once m_craftingSuccessPercent reaches this value, the ingredient slots are marked maxed
        /// and will not take more ingredients.
        /// </summary>
        float m_maxPercent;

        /// <summary>
        /// Set when Select dismisses the result, so that the same held press does not start a new
        /// craft on the ingredients that just got focus.
        /// </summary>
        bool m_justClearedResults = false;

        CraftingSortType m_sortType = CraftingSortType.TypeAscending;

        /// <summary>
        /// The item the player chose for the special slot. It is passed to CraftRecipe and to the
        /// chance calculation, and UpdateSelectedRecipe resets it to null on every recipe refresh.
        /// </summary>
        ItemInstance m_specialItemIngredient = null;

        /// <summary>
        /// The last-focused ingredient slot. Up and down axis input caught by OnCaughtUIInputBlock
        /// changes this slot's quantity.
        /// </summary>
        RecipeIngredientUI m_selectedIngredientUI = null;

        GameObject ownedContainer { get; set; }
        TextMeshProUGUI ownedLabel { get; set; }

        GameObject createsContainer { get; set; }
        TextMeshProUGUI createsLabel { get; set; }

        /// <summary>
        /// This is the first button added to the ingredients group, ahead of the four regular
        /// slots.
        /// </summary>
        RecipeIngredientUI specialItemIngredientUI { get; set; }
        Image craftingStationImage { get; set; }
        TextMeshProUGUI craftingStationName { get; set; }

        AirshipButton craftButton { get; set; }
        Animator craftHoldAnimator { get; set; }
        TextMeshProUGUI craftProgressText { get; set; }
        ProgressBar craftProgressBar { get; set; }
        Image craftProgressBacking { get; set; }

        GameObject successChanceVisual { get; set; }

        ItemFiltersUI itemFiltersUI { get; set; }
        AirshipButton haveMaterialsButton { get; set; }
        TextMeshProUGUI sortLabelText { get; set; }
        GameObject sortLabelContainer { get; set; }

        /// <summary>
        /// Pool of recipe grid slots. PrePopulateItemSlots only adds to it; unused slots are hidden
        /// rather than removed.
        /// </summary>
        List<RecipeIconUI> recipeIconUIs { get; set; }

        /// <summary>
        /// The regular ingredient slots. Slot i shows itemRecordIngredients[i], and
        /// GetIngredientsUsed reads the quantities back by the same index.
        /// </summary>
        List<RecipeIngredientUI> recipeIngredientUIs { get; set; }
        GameObject heroItemUITemplate { get; set; }

        /// <summary>
        /// One entry is cloned from smallStatDeltaUITemplate per hero in the game. Unlocked heroes
        /// are assigned in order and the rest get null.
        /// </summary>
        List<SmallHeroStatDelta> smallStatDeltaUIs { get; set; }
        GameObject smallStatDeltaUITemplate { get; set; }

        CraftingItemSelectorUI itemSelectorUI { get; set; }

        Animator heroStatTransition { get; set; }
        GameObject extendedHeroStats { get; set; }

        Animator craftedItemDetailsAnimator { get; set; }
        ItemDetailsUI craftedItemDetails { get; set; }
        GameObject craftedItemQuantityContainer { get; set; }
        TextMeshProUGUI craftedItemsQuantity { get; set; }
        Image craftedItemRim { get; set; }
        GameObject itemSelectorDimmer { get; set; }
        GameObject resultDimmer { get; set; }

        ItemFilter filterType { get; set; }
        bool showOnlyHaveMaterials { get; set; }

        /// <summary>
        /// Null until SetRecipeList is called. While it is null, RefreshAllRecipes and
        /// UpdateFiltersFromRecipes do nothing.
        /// </summary>
        ReadOnlyCollection<CraftingRecipeInstance> recipeList { get; set; }

        TextMeshProUGUI filterLabel { get; set; }

        /// <summary>
        /// The setter invokes onVisibilityChanged on every assignment, even when the active state
        /// does not change.
        /// </summary>
        public bool visible
        {
            get { return gameObject.activeSelf; }
            set
            {
                gameObject.SetActive(value);
                onVisibilityChanged.Invoke();
            }
        }

        Player playerInput { get; set; }

        /// <summary>
        /// Gives focus to the whole screen and clears any selected recipe button, so no recipe
        /// appears chosen.
        /// </summary>
        public void TakeFocus()
        {
            uiContainer.TakeFocus();
            m_recipeButtonGroup.DeselectButtons();
        }

        AirshipUIContainer uiContainer { get; set; }

        /// <summary>
        /// The back label reads "close book" when the screen is opened with no crafting station
        /// (viewing recipes from the book), and "back" when a station is open. The same callback is
        /// used in both cases.
        /// </summary>
        public void PopulateBookLabels(UnityAction backCallback)
        {
            UIBehaviourSingleton<BigBookUI>.Instance.ClearBookLabels();

            if (Singleton<CraftingManager>.Instance.currentCraftingStationOpen == ECraftingStationType.None)
            {
                UIBehaviourSingleton<BigBookUI>.Instance.AddBookLabel(RewiredConsts.Action.Back, "BookUI/CloseBook", backCallback, false);
            }
            else
            {
                UIBehaviourSingleton<BigBookUI>.Instance.AddBookLabel(RewiredConsts.Action.Back, "BookUI/Back", backCallback, false);
            }
        }

        /// <summary>
        /// Registers the singleton and loads the shared icons before base.Awake. It then caches
        /// every child component by name, wires button listeners, and builds the fixed ingredient
        /// slots. The child names must exist under this object.
        /// </summary>
        protected override void Awake()
        {
            UIBehaviourSingleton<CraftingUI>.RegisterSingletonInstance(this);
            InitLoads();

            if (StationNameLoc == null) { StationNameLoc = new LocString("CraftingUI/StationName"); }
            if (ownedLocStr == null) { ownedLocStr = new LocString("CraftingUI/owned"); }
            if (createsLocStr == null) { createsLocStr = new LocString("CraftingUI/creates"); }
            if (createsRangeLocStr == null) { createsRangeLocStr = new LocString("CraftingUI/createsRange"); }

            base.Awake();
            
            uiContainer = GetComponent<AirshipUIContainer>();

            craftingStationImage = gameObject.FindChildByName("CraftingStationImage", true).GetComponent<Image>();

            craftingStationName = gameObject.FindChildByName("StationName", true).GetComponent<TextMeshProUGUI>();

            heroStatTransition = gameObject.FindChildByName("HeroStatTransition", true).GetComponent<Animator>();
            extendedHeroStats = gameObject.FindChildByName("HeroStatGroupLarge", true);

            filterLabel = gameObject.FindChildByName("FilterLabel", true).GetComponent<TextMeshProUGUI>();

            craftButton = gameObject.FindChildByName("CraftButton", true).GetComponent<AirshipButton>();
            // A mouse press on the craft button starts a hold directly. Update then measures how
            // long it stays pressed.
            craftButton.onMouseDown.AddListener(BeginCrafting);
            craftHoldAnimator = craftButton.gameObject.FindChildByName("HoldFill", true).GetComponent<Animator>();
            // Playing at normalized time 0 shows the circular fill as empty.
            craftHoldAnimator.Play("CircularFillAnimation", 0, 0f);

            itemFiltersUI = gameObject.FindChildByName("ItemFilters", true).GetComponent<ItemFiltersUI>();
            itemFiltersUI.onSelect.AddListener(OnFilterChanged);

            haveMaterialsButton = gameObject.FindChildByName("HaveMaterialsButton", true).GetComponent<AirshipButton>();
            haveMaterialsButton.onSelectUpdate.AddListener(OnHaveMaterialsToggled);

            craftProgressBar = gameObject.FindChildByName("SuccessBar", true).GetComponent<ProgressBar>();
            craftProgressBacking = gameObject.FindChildByName("SuccessBacking", true).GetComponent<Image>();
            craftProgressText = gameObject.FindChildByName("Text_SuccessChanceValue", true).GetComponent<TextMeshProUGUI>();
            successChanceVisual = gameObject.FindChildByName("SuccessChanceVisual", true);

            itemSelectorUI = gameObject.FindChildByName("CraftingItemSelectorUI", true).GetComponent<CraftingItemSelectorUI>();
            // The item selector, its dimmer and the result dimmer start hidden. OpenItemSelector
            // and OnCraftAttempt show them.
            itemSelectorUI.Hide();

            itemSelectorDimmer = gameObject.FindChildByName("ItemSelectorDimmer", true);
            itemSelectorDimmer.SetActive(false);

            resultDimmer = gameObject.FindChildByName("CraftResultDimmer", true);
            resultDimmer.SetActive(false);

            craftedItemDetailsAnimator = gameObject.FindChildByName("CraftedItemDetailsContainer", true).GetComponent<Animator>();
            craftedItemDetails = craftedItemDetailsAnimator.gameObject.FindChildByName("ItemDetailsUI", true).GetComponent<ItemDetailsUI>();
            // The crafted-result container stays active. Its appearance is driven by the
            // animator's "open" and "failure" bools.
            craftedItemDetailsAnimator.gameObject.SetActive(true);

            craftedItemQuantityContainer = craftedItemDetailsAnimator.gameObject.FindChildByName("QuantityLabel", true);
            craftedItemsQuantity = craftedItemQuantityContainer.FindChildByName("TextMeshPro_quantity", true).GetComponent<TextMeshProUGUI>();

            craftedItemRim = gameObject.FindChildByName("CraftedItemBGRimTint", true).GetComponent<Image>();

            // Both groups are emptied before slots are added, so the pools hold only buttons
            // created here.
            recipeIconUIs = new List<RecipeIconUI>();
            m_ingredientsButtonGroup.Clear();
            m_recipeButtonGroup.Clear();
            recipeIconUIs.Clear();

            // The grid is 14 rows deep at minimum. Row size stays 1 if the group has no
            // GridLayoutGroup.
            m_recipesMinRows = 14;
            m_recipesRowSize = 1;
            var layoutGroup = m_recipeButtonGroup.GetComponent<GridLayoutGroup>();
            if (layoutGroup != null)
            {
                // Counts how many cells fit in one row: (width + spacing) / (cell + spacing),
                // truncated. For example, width 400, spacing 10 and cell width 120 give 410 / 130
                // = 3.15, so 3 columns.
                m_recipesRowSize = (int)((m_recipeButtonGroup.GetComponent<RectTransform>().rect.width + layoutGroup.spacing.x) / (layoutGroup.cellSize.x + layoutGroup.spacing.x));
            }

            ownedContainer = gameObject.FindChildByName("OwnedContainer", true);
            if (ownedContainer != null)
            {
                ownedLabel = ownedContainer.FindChildByName("OwnedLabel", true).GetComponent<TextMeshProUGUI>();
            }

            createsContainer = gameObject.FindChildByName("CreatesContainer", true);
            if (createsContainer != null)
            {
                createsLabel = createsContainer.FindChildByName("CreatesLabel", true).GetComponent<TextMeshProUGUI>();
            }

            // Added first, so the special-item slot comes before the regular ingredient slots in
            // the group's button order.
            var specialItemContainer = m_ingredientsButtonGroup.AddButtonReturnGameObject();
            specialItemIngredientUI = specialItemContainer.GetComponent<RecipeIngredientUI>();
            // Focusing the slot makes it the target of axis quantity changes, although it has no
            // quantity of its own.
            specialItemIngredientUI.button.onFocused.AddListener(delegate ()
            {
                m_selectedIngredientUI = specialItemIngredientUI;
            });
            specialItemIngredientUI.button.onSelectedJoypad.AddListener(HandleJoypadSelectSpecialItemIngredient);
            // A click deselects the button and opens the item selector for the recipe's required
            // item.
            specialItemIngredientUI.button.onSelectedClicked.AddListener(delegate ()
            {
                specialItemIngredientUI.button.selected = false;
                OnTrySelectSpecialItemIngredient();
            });
            // Special_Menu_Option_2 on this slot opens the selector. The same action on the
            // container toggles sorting, but SortOrderToggle acts only while the recipe grid has
            // focus.
            specialItemIngredientUI.button.AddInputCallback((int)RewiredConsts.Action.Special_Menu_Option_2, UIKeyState.Pressed, OnTrySelectSpecialItemIngredient);
            // The special slot hides its bag count, while the regular slots show theirs.
            specialItemIngredientUI.showBagCount = false;

            recipeIngredientUIs = new List<RecipeIngredientUI>();
            // Exactly four regular slots are built, indexed 0 to 3 in recipeIngredientUIs.
            for (int i = 1; i <= 4; i++)
            {
                var itemContainer = m_ingredientsButtonGroup.AddButtonReturnGameObject();
                RecipeIngredientUI ingUI = itemContainer.GetComponent<RecipeIngredientUI>();
                ingUI.button.onFocused.AddListener(delegate ()
                {
                    m_selectedIngredientUI = ingUI;
                });
                // Joypad select on an ingredient starts the craft hold. A mouse click below only
                // deselects, because mouse crafting goes through the craft button.
                ingUI.button.onSelectedJoypad.AddListener(delegate ()
                {
                    ingUI.button.selected = false;
                    BeginCrafting();
                });
                ingUI.button.onSelectedClicked.AddListener(delegate ()
                {
                    ingUI.button.selected = false;
                });
                // The up and down arrows first focus their own slot, so m_selectedIngredientUI
                // follows, and then change its quantity by one.
                ingUI.upButton.onSelectedClicked.AddListener(delegate ()
                {
                    ingUI.button.TakeFocus();
                    IncreaseSelectedIngredient(ingUI);
                });
                ingUI.downButton.onSelectedClicked.AddListener(delegate ()
                {
                    ingUI.button.TakeFocus();
                    DecreaseSelectedIngredient(ingUI);
                });
                ingUI.showBagCount = true;

                recipeIngredientUIs.Add(ingUI);
            }

            smallStatDeltaUIs = new List<SmallHeroStatDelta>();
            // The template stays hidden. UpdateSelectedRecipe clones it under the same parent as
            // heroes are needed.
            smallStatDeltaUITemplate = gameObject.FindChildByName("SmallHeroItemDeltaUI", true);
            if (smallStatDeltaUITemplate != null)
            {
                smallStatDeltaUITemplate.SetActive(false);
            }

            sortLabelContainer = gameObject.FindChildByName("SortLabel", true);
            if (sortLabelContainer != null)
            {
                var sortLabel = sortLabelContainer.FindChildByName("SortLabel_Text", true);

                if (sortLabel != null)
                {
                    sortLabelText = sortLabel.GetComponent<TextMeshProUGUI>();
                }
            }
        }

        /// <summary>
        /// Marks the screen as started before the first RefreshAllRecipes so the refresh actually
        /// runs. It then clears the dirty flag because that refresh already happened, and registers
        /// the screen's input actions.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            m_recipeButtonGroup.Clear();
            // Update reads Select, Back and any-button state from this Rewired player.
            playerInput = ReInput.players.GetPlayer(Singleton<GlobalVars>.Instance.currentPlayerId);

            m_started = true;

            itemFiltersUI.selectedFilter = filterType;
            // Shows the filter's localized name in upper case, the same way OnFilterChanged does.
            filterLabel.SetText(ItemFiltersUI.GetLocalizedNameForFilterType(filterType).ToUpper());

            RefreshAllRecipes(true);
            SetRecipeSelected(null);
            m_recipesDirty = false;

            // Back while the ingredients have focus returns focus to the recipe grid and clears
            // its selection.
            m_ingredientsButtonGroup.AddInputCallback((int)RewiredConsts.Action.Back, UIKeyState.Pressed, OnBackFromIngredients);
            uiContainer.AddInputCallback((int)RewiredConsts.Action.Special_Menu_Option, UIKeyState.Pressed, OnToggleStats);
            uiContainer.AddInputCallback((int)RewiredConsts.Action.Special_Menu_Option_2, UIKeyState.Pressed, SortOrderToggle);
            uiContainer.AddInputCallback((int)RewiredConsts.Action.Inventory_OpenResults, UIKeyState.Pressed, OnSelectHaveMaterials);
            uiContainer.AddInputCallback((int)RewiredConsts.Action.Inventory_Filter_Left, UIKeyState.Pressed, OnFilterLeft);
            uiContainer.AddInputCallback((int)RewiredConsts.Action.Inventory_Filter_Right, UIKeyState.Pressed, OnFilterRight);
        }

        /// <summary>
        /// Removes the event listeners here as well as in OnDisable, so a destroyed screen receives
        /// no inventory or input-block events.
        /// </summary>
        protected override void OnDestroy()
        {
            UIBehaviourSingleton<CraftingUI>.DeregisterSingletonInstance(this);

            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("itemAddedToInventory", OnInventoryChanged);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("caughtUIInputBlock", OnCaughtUIInputBlock);

            base.OnDestroy();
        }

        /// <summary>
        /// Each time the screen opens, it re-reads the materials toggle, reapplies the sort, resets
        /// the filter and selection, collapses the extended stats and subscribes to events. It then
        /// runs Update once so the rebuilt grid is in place on the first frame.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            showOnlyHaveMaterials = haveMaterialsButton.selected;
            // Assigning the property to itself runs its setter, which refreshes the sort label
            // text and marks the recipes dirty.
            sortType = sortType;

            // With no station open, the screen shows every known recipe. When a station is open,
            // the list comes from a SetRecipeList call.
            if (Singleton<CraftingManager>.Instance.currentCraftingStationOpen == ECraftingStationType.None)
            {
                SetRecipeList(Singleton<CraftingManager>.Instance.GetAllKnownRecipes());
            }

            ResetOnEnable();
            SetExtendedStatsVisible(false);

            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("itemAddedToInventory", OnInventoryChanged);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("caughtUIInputBlock", OnCaughtUIInputBlock);

            Update();
        }

        /// <summary>
        /// Drops any craft hold in progress and stops listening, so inventory changes while hidden
        /// do not mark the grid dirty.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();

            m_recipeButtonGroup.DeselectButtons();
            m_isCrafting = false;

            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("itemAddedToInventory", OnInventoryChanged);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("caughtUIInputBlock", OnCaughtUIInputBlock);
        }

        /// <summary>
        /// Handles one frame in this order: rebuild the grid if dirty, handle dismissal of the
        /// result panel, swallow a leftover Select press, then either advance the craft hold or
        /// start one from the ingredients. The return at the swallow step skips the crafting logic
        /// for that frame.
        /// </summary>
        void Update()
        {
            // The sort label shows only while the recipe grid has focus, which is the only time
            // SortOrderToggle works.
            sortLabelContainer.gameObject.SetActive(m_recipeButtonGroup.ContainsCurrentFocus());

            if (m_recipesDirty)
            {
                RefreshAllRecipes(true);
                // Passing false only marks the selected recipe dirty, so its ingredients and
                // chance are redone in LateUpdate after the grid rebuild.
                RefreshSelectedRecipe(false);
                m_recipesDirty = false;
            }

            // While the result is shown, UI input is suppressed every frame. Any new button press,
            // or holding Select past TimeDelayCraftAfterCraft, closes the panel.
            if (m_waitingForContinue)
            {
                Singleton<AirshipUIManager>.Instance.SuppressUIInput((int)AirshipUIManager.AirShipUILayers.CraftingUI);
                float timePushed = GetTimeCraftButtonHeld();
                if (playerInput.GetAnyButtonDown() || timePushed > TimeDelayCraftAfterCraft)
                {
                    ClearCraftingResult();

                    if (playerInput.GetButtonDown((int)RewiredConsts.Action.Select))
                    {
                        m_justClearedResults = true;
                    }
                }
            }
          
            // Until Select is released after dismissing a result, every frame resets any craft
            // hold and returns, so the held Select cannot start a new craft.
            if (m_justClearedResults)
            {
                if (playerInput.GetButtonUp((int)RewiredConsts.Action.Select))
                {
                    m_justClearedResults = false;
                }
                else
                {
                    ClearCrafting();
                    return;
                }
            }

            // The hold is cancelled if Select and the craft button are both released (held time
            // 0), or if Back is released. Otherwise the fill is the held time divided by the
            // required time: 0.75 s on a non-overload recipe plays the fill at 0.5. Reaching the
            // full time calls OnCraftAttempt, which clears m_isCrafting.
            if (m_isCrafting)
            {
                Singleton<AirshipUIManager>.Instance.SuppressUIInput((int)AirshipUIManager.AirShipUILayers.CraftingUI);

                float secsHolding = GetTimeCraftButtonHeld();
                if ((secsHolding == 0.0f && !craftButton.IsPressed()) || playerInput.GetButtonUp((int)RewiredConsts.Action.Back))
                {
                    ClearCrafting();
                }
                else
                {
                    float timeToHold = m_selectedRecipe.recipeRecord.canOverloadRecipe ? TimeSlowHoldToCraft : TimeFastHoldToCraft;
                    craftHoldAnimator.Play("CircularFillAnimation", 0, secsHolding / timeToHold);

                    if (secsHolding >= timeToHold)
                    {
                        OnCraftAttempt();
                    }
                }
            }
            else
            {
                // Holding Select over a focused ingredient slot for more than
                // TimeDelayCraftOnSelect starts crafting, but only when the chance is at least the
                // Rarity1 tier.
                if (m_ingredientsButtonGroup.ContainsCurrentFocus())
                {
                    float secsHolding = GetTimeCraftButtonHeld();
                    if (secsHolding > TimeDelayCraftOnSelect && m_craftingSuccessPercent >= (int)ItemRarity.Rarity1)
                    {
                        BeginCrafting();
                    }
                }
            }

        }

        /// <summary>
        /// Progress is handled before the selected recipe here. UpdateSelectedRecipe ends by
        /// marking progress dirty again, so after a recipe change the chance and bar update in the
        /// next frame's LateUpdate.
        /// </summary>
        private void LateUpdate()
        {
            if (m_craftingProgressDirty)
            {
                m_craftingProgressDirty = false;
                UpdateCraftingProgress();
            }

            if (m_selectedRecipeDirty)
            {
                m_selectedRecipeDirty = false;
                UpdateSelectedRecipe();
            }
        }

        /// <summary>
        /// Loads the static category icons only while ItemCategoryIcons is null, so later instances
        /// reuse them. Each loaded sprite gets an AddRef.
        /// </summary>
        public void InitLoads()
        {
            CraftingManager cmgr = Singleton<CraftingManager>.Instance;

            RecipeIngredientUI.InitLoads();

            if (ItemCategoryIcons == null)
            {
                ItemCategoryIcons = new Dictionary<ItemRecord.Type, ResourceRef<Sprite>>();
                // Every enum value gets a null entry first, so indexing by any item type finds a
                // key.
                foreach (ItemRecord.Type itemType in Enum.GetValues(typeof(ItemRecord.Type)))
                {
                    ItemCategoryIcons.Add(itemType, null);
                }

                ItemCategoryIcons[ItemRecord.Type.Armor] = Singleton<ResourceSystem>.Instance.Load<Sprite>("ui_crafting|UI_Crafting_Enchant_ArmorCategory");
                ItemCategoryIcons[ItemRecord.Type.Armor].AddRef();
                ItemCategoryIcons[ItemRecord.Type.Weapon] = Singleton<ResourceSystem>.Instance.Load<Sprite>("ui_crafting|UI_Crafting_Enchant_WeaponCategory");
                ItemCategoryIcons[ItemRecord.Type.Weapon].AddRef();
            }
        }

        /// <summary>
        /// Resets the filter to the filter UI's default, or to AllItems if there is no filter UI.
        /// It then marks the grid for rebuild and clears the selected recipe.
        /// </summary>
        protected virtual void ResetOnEnable()
        {
            if (itemFiltersUI != null)
            {
                SetFilter(itemFiltersUI.GetDefaultFilter());
            }
            else
            {
                SetFilter(ItemFilter.AllItems);
            }

            m_recipesDirty = true;
            SetRecipeSelected(null);
        }

        /// <summary>
        /// Moves the filter by one step to the left or right and plays the shift sound. The filter
        /// UI reports any resulting change through its onSelect listener.
        /// </summary>
        void OnFilterLeft()
        {
            itemFiltersUI.SelectFilterByDelta(-1);
            
            uiContainer.PlaySound("button_sub");
        }

        void OnFilterRight()
        {
            itemFiltersUI.SelectFilterByDelta(1);
            
            uiContainer.PlaySound("button_sub");
        }

        /// <summary>
        /// OnFilterChanged ignores a filter equal to the current one, so setting the same filter
        /// does not rebuild the grid.
        /// </summary>
        public void SetFilter(ItemFilter newFilterType)
        {
            OnFilterChanged(newFilterType);
            if (itemFiltersUI != null)
            {
                itemFiltersUI.selectedFilter = newFilterType;
            }
        }

        void OnFilterChanged(ItemFilter newFilterType)
        {
            if (newFilterType != filterType)
            {
                filterType = newFilterType;
                filterLabel.SetText(ItemFiltersUI.GetLocalizedNameForFilterType(filterType).ToUpper());
                m_recipesDirty = true;
            }
        }

        /// <summary>
        /// The setter marks the grid dirty even when the value is unchanged. The label key is
        /// "InventorySortType/" plus the enum name, for example "InventorySortType/LevelAscending".
        /// </summary>
        public CraftingSortType sortType
        {
            get { return m_sortType; }
            set 
            {
                m_sortType = value;
                if (sortLabelText != null)
                {
                    sortLabelText.text = Singleton<Localization>.Instance.Get(string.Format("InventorySortType/{0}", sortType.ToString()));
                }
                m_recipesDirty = true;
            }
        }

        /// <summary>
        /// Returns 0 when the craft input is not held past m_waitToActivateCraftingTime. Otherwise
        /// it returns the seconds since the later of the hold start and the last hold end, at least
        /// 0.01. On the frame Select goes down, or while the craft button is pressed, the raw value
        /// is 0.01, so a 0.2 s wait offset makes that press read as 0. Example: start 10.0, end
        /// 8.0, now 10.6 gives 0.6.
        /// </summary>
        float GetTimeCraftButtonHeld()
        {
            float input = playerInput.GetButtonDown((int)RewiredConsts.Action.Select) || craftButton.IsPressed() ? 0.01f : playerInput.GetButtonTimePressed((int)RewiredConsts.Action.Select);
            input -= m_waitToActivateCraftingTime;
            if (input > 0f)
            {
                if(m_startCraftingTime > m_endCraftingTime)
                    return Mathf.Max(0.01f, Time.unscaledTime - m_startCraftingTime);

                return Mathf.Max(0.01f, Time.unscaledTime - m_endCraftingTime);
            }
            else
            {
                return 0f;
            }
        }

        /// <summary>
        /// Flips the toggle button. The listener on its onSelectUpdate copies the new state into
        /// the have-materials filter.
        /// </summary>
        void OnSelectHaveMaterials()
        {
            haveMaterialsButton.selected = !haveMaterialsButton.selected;
        }

        /// <summary>
        /// Reads the toggle's state into the filter and marks the grid for rebuild.
        /// </summary>
        void OnHaveMaterialsToggled()
        {
            showOnlyHaveMaterials = haveMaterialsButton.selected;
            m_recipesDirty = true;
        }

        /// <summary>
        /// Joypad selection of a recipe moves to the ingredients only when the recipe can be
        /// attempted. It also sets the wait offset so that the press does not count as a craft
        /// hold.
        /// </summary>
        void OnSelectRecipeCraftItem()
        {
            if (m_selectedRecipe != null && m_selectedRecipe.CanTryToCraft())
            {
                m_waitToActivateCraftingTime = TimeDelayCraftOnSelect;
                m_ingredientsButtonGroup.TakeFocus();
            }
        }

        void OnBackFromIngredients()
        {
            m_recipeButtonGroup.TakeFocus();
            m_recipeButtonGroup.DeselectButtons();
        }

        /// <summary>
        /// Any item added to the inventory can change HasMaterials and CanTryToCraft, so the grid
        /// is rebuilt.
        /// </summary>
        private void OnInventoryChanged(GenericContainer data)
        {
            m_recipesDirty = true;
        }

        /// <summary>
        /// Stores the state and drives the animator's "open" bool.
        /// </summary>
        void SetExtendedStatsVisible(bool show)
        {
            m_showExtendedStats = show;
            heroStatTransition.SetBool("open", show);
        }

        /// <summary>
        /// The toggle works only while the animator's "show" bool is set. UpdateSelectedRecipe sets
        /// it only for recipes that produce gear.
        /// </summary>
        void OnToggleStats()
        {
            if (heroStatTransition.GetBool("show"))
            {
                SetExtendedStatsVisible(!m_showExtendedStats);
            }
        }

        /// <summary>
        /// If a special item is already chosen, joypad select starts crafting; otherwise it opens
        /// the item selector.
        /// </summary>
        void HandleJoypadSelectSpecialItemIngredient()
        {
            specialItemIngredientUI.button.selected = false;
            
            if (m_specialItemIngredient != null)
            {
                BeginCrafting();
            }
            else
            {
                OnTrySelectSpecialItemIngredient();
            }
        }

        /// <summary>
        /// Expects a selected recipe. The selector is limited to the exact required item id when
        /// the recipe names one, and otherwise to the filter category of the required item type.
        /// </summary>
        void OnTrySelectSpecialItemIngredient()
        {
            specialItemIngredientUI.button.selected = false;
            if (m_selectedRecipe.recipeRecord.requiredItemRecord != null)
            {
                itemSelectorUI.FilterById(m_selectedRecipe.recipeRecord.requiredItemRecord.id);
                
                OpenItemSelector();
            }
            else
            {
                itemSelectorUI.SetFilter(ItemRecord.GetFilterCategoryForType(m_selectedRecipe.recipeRecord.requiredItemType));
                OpenItemSelector();
            }
        }

        /// <summary>
        /// A listener is added each time the selector opens, and OnItemIngredientSelected removes
        /// it, so at most one subscription exists per open.
        /// </summary>
        private void OpenItemSelector()
        {
            itemSelectorUI.Show();
            itemSelectorUI.onItemSelected.AddListener(OnItemIngredientSelected);
            itemSelectorDimmer.SetActive(true);
        }

        /// <summary>
        /// A null item leaves no special item chosen, and the slot goes back to showing the
        /// required record or type. A chosen item becomes the comparison target: as an item for
        /// item recipes, or through its enchantment for enchantment recipes. The chance is then
        /// recomputed and focus returns to the ingredients.
        /// </summary>
        void OnItemIngredientSelected(ItemInstance item)
        {
            itemSelectorUI.onItemSelected.RemoveListener(OnItemIngredientSelected);

            itemSelectorUI.Hide();
            itemSelectorDimmer.SetActive(false);
            m_specialItemIngredient = item;
            if (item != null)
            {
                specialItemIngredientUI.data = item;
                if (m_selectedRecipe.recipeRecord.resultingItemRecord != null)
                {
                    m_itemDetailsUI.compareToItem = item;
                }
                else if (m_selectedRecipe.recipeRecord.resultingEnchantmentRecord != null)
                {
                    m_itemDetailsUI.compareToEnchant = item.enchantment;
                }
            }
            else if (m_selectedRecipe.recipeRecord.requiredItemRecord != null)
            {
                specialItemIngredientUI.data = m_selectedRecipe.recipeRecord.requiredItemRecord;
            }
            else if (m_selectedRecipe.recipeRecord.requiredItemType != ItemRecord.Type.None)
            {
                specialItemIngredientUI.data = m_selectedRecipe.recipeRecord.requiredItemType;
            }
            RefreshCraftingProgress();
            m_ingredientsButtonGroup.TakeFocus();
        }


        /// <summary>
        /// Does nothing unless the craft button is UI-enabled and a recipe is selected.
        /// UpdateCraftingProgress enables the button only when an attempt is possible and the
        /// chance is not zero. The station type picks the meter sound, with a general fallback for
        /// any other station.
        /// </summary>
        void BeginCrafting()
        {
            if (craftButton.IsUIEnabled() && m_selectedRecipe != null)
            {
                craftButton.selected = true;
                m_isCrafting = true;
                craftHoldAnimator.Play("CircularFillAnimation", 0, 0f);
                m_startCraftingTime = Time.unscaledTime;
                Singleton<AirshipUIManager>.Instance.SuppressUIInput((int)AirshipUIManager.AirShipUILayers.CraftingUI);
                switch (Singleton<CraftingManager>.Instance.currentCraftingStationOpen)
                {
                    case ECraftingStationType.Storms:
                    case ECraftingStationType.Enchanter:
                    case ECraftingStationType.Life:
                    case ECraftingStationType.Forge:
                    case ECraftingStationType.Life2:
                    case ECraftingStationType.Life3:
                        uiContainer.PlaySound("craft_meter_enchanting");
                        break;
                    case ECraftingStationType.Alchemy:
                        uiContainer.PlaySound("craft_meter_alchemy");
                        break;
                    default:
                        uiContainer.PlaySound("craft_meter");
                        break;
                }
            }
        }

        /// <summary>
        /// Records the end time, which GetTimeCraftButtonHeld uses as its new reference after this.
        /// It also drops the joypad wait offset.
        /// </summary>
        void ClearCrafting()
        {
            m_endCraftingTime = Time.unscaledTime;
            craftButton.selected = false;
            craftButton.ClearClick();
            m_isCrafting = false;
            craftHoldAnimator.Play("CircularFillAnimation", 0, 0f);
            uiContainer.PlaySound("craft_meter_stop");
            m_waitToActivateCraftingTime = 0f;
        }

        /// <summary>
        /// Stops the hold first, then crafts with the current quantities and special item. A null
        /// result is a failure. Both outcomes refresh the recipe, open the result panel with its
        /// own sound, set m_waitingForContinue, and reduce the book labels to a single confirm.
        /// </summary>
        public void OnCraftAttempt()
        {
            ClearCrafting();

            ItemInstance newItem = Singleton<CraftingManager>.Instance.CraftRecipe(m_selectedRecipe.recipeRecord, GetIngredientsUsed(), m_specialItemIngredient);
            if (newItem != null)
            {
                // Enchantment recipes take their rarity from the new item's enchantment. At
                // Rarity3 or higher the rare success sound plays.
                ItemRarity rarity = m_selectedRecipe.recipeRecord.resultingItemRecord != null ? newItem.rarity : newItem.enchantment.rarity;
                if (rarity >= ItemRarity.Rarity3)
                {
                    uiContainer.PlaySound("craft_success_rare");
                }
                else
                {
                    uiContainer.PlaySound("craft_success");
                }
                
                craftButton.GetComponent<Animator>().SetTrigger("confirm");
                RefreshSelectedRecipe(false);

                craftedItemDetailsAnimator.SetBool("failure", false);

                craftedItemDetails.data = newItem;
                // The quantity label shows only when more than one item was made, for example
                // "x3".
                craftedItemQuantityContainer.SetActive(newItem.quantity > 1);
                craftedItemsQuantity.text = "x" + newItem.quantity.ToString();
                if (m_selectedRecipe.recipeRecord.resultingEnchantmentRecord != null)
                {
                    craftedItemRim.color = newItem.enchantment.GetRarityLevelColor();
                }
                else
                {
                    craftedItemRim.color = newItem.GetRarityLevelColor();
                }

                // refresh hero stat panel that has this item equipped
                FighterStats equippedFighter = Singleton<GameState>.Instance.ItemInHeroEquipment(newItem);
                if (equippedFighter != null)
                {
                    equippedFighter.OnEquipmentChanged();
                }
            }
            else
            {
                uiContainer.PlaySound("craft_fail");
                RefreshSelectedRecipe(false);
                craftedItemQuantityContainer.SetActive(false);
                craftedItemDetailsAnimator.SetBool("failure", true);
            }
            // Shown on both success and failure, and hidden again by ClearCraftingResult.
            resultDimmer.SetActive(true);

            craftedItemDetailsAnimator.SetBool("open", true);
            m_waitingForContinue = true;
            Singleton<AirshipUIManager>.Instance.SuppressUIInput((int)AirshipUIManager.AirShipUILayers.CraftingUI);
            UIBehaviourSingleton<BigBookUI>.Instance.ClearBookLabels();
            // Three empty labels come first, so the confirm prompt takes the fourth label
            // position.
            UIBehaviourSingleton<BigBookUI>.Instance.AddBookLabel(BigBookUI.InputFlags.Invalid, string.Empty, null, false);
            UIBehaviourSingleton<BigBookUI>.Instance.AddBookLabel(BigBookUI.InputFlags.Invalid, string.Empty, null, false);
            UIBehaviourSingleton<BigBookUI>.Instance.AddBookLabel(BigBookUI.InputFlags.Invalid, string.Empty, null, false);
            UIBehaviourSingleton<BigBookUI>.Instance.AddBookLabel(RewiredConsts.Action.Select, "Menus/Confirm", null, false);

            
        }

        /// <summary>
        /// Closes the result panel, returns focus to the ingredients and clears the book labels.
        /// </summary>
        void ClearCraftingResult()
        {
            m_waitingForContinue = false;
            craftedItemDetailsAnimator.SetBool("open", false);
            resultDimmer.SetActive(false);
            m_ingredientsButtonGroup.TakeFocus();
            UIBehaviourSingleton<BigBookUI>.Instance.ClearBookLabels();
        }

        #region Items UI
        /// <summary>
        /// Makes sure the pool has enough slots. If minNumber exceeds the minimum grid, it is
        /// rounded up to a full row; otherwise the minimum grid size is used. With 3 columns the
        /// minimum is 42, so 50 recipes give 51 slots and 40 recipes give 42. Slots are only ever
        /// added.
        /// </summary>
        void PrePopulateItemSlots(int minNumber)
        {
            if (m_recipesMinRows * m_recipesRowSize < minNumber)
            {
                while (minNumber % m_recipesRowSize != 0)
                {
                    minNumber++;
                }
            }
           
            else
            {
                minNumber = m_recipesMinRows * m_recipesRowSize;
            }

            for (int i = recipeIconUIs.Count; i < minNumber; i++)
            {
                var newSlot = m_recipeButtonGroup.AddButtonReturnGameObject();
                if (newSlot != null)
                {
                    RecipeIconUI rui = newSlot.GetComponent<RecipeIconUI>();
                    AirshipButton btn = newSlot.GetComponent<AirshipButton>();
                    rui.valid = false;
                    rui.recipeInstance = null;
                    // Focusing a slot marks it selected and selects its recipe, so moving through
                    // the grid updates the details panel. Blank slots select null.
                    btn.onFocused.AddListener(delegate ()
                    {
                        btn.selected = true;
                        SetRecipeSelected(rui.recipeInstance);
                    });
                    // Joypad select moves to the ingredients only for recipes that can be
                    // attempted, as checked in OnSelectRecipeCraftItem.
                    btn.onSelectedJoypad.AddListener(delegate ()
                    {
                        OnSelectRecipeCraftItem();
                    });
                    recipeIconUIs.Add(rui);
                }
            }
        }
        #endregion
        /// <summary>
        /// Works only while the recipe grid has focus. It advances to the next value and wraps, so
        /// TypeAscending goes to LevelDescending. This relies on the enum values being 0 to 3,
        /// which holds for the default numbering.
        /// </summary>
        protected void SortOrderToggle()
        {
            if (m_recipeButtonGroup.ContainsCurrentFocus())
            {
                int sortTypeNum = (int)sortType;
                var values = Enum.GetValues(typeof(CraftingSortType));
                
                sortTypeNum = (sortTypeNum + 1) % values.Length;
                this.sortType = (CraftingUI.CraftingSortType)sortTypeNum;
            }
        }

        /// <summary>
        /// Comparison used by List.Sort in RefreshAllRecipes. The main key is chosen by the current
        /// sort, and a tie falls back to the other key in the same direction.
        /// </summary>
        public int SortByCraftingSortType(CraftingRecipeInstance a, CraftingRecipeInstance b)
        {
            int result = 0;

            switch (sortType)
            {
                case CraftingUI.CraftingSortType.LevelDescending:
                    result = RecipeRecord.CompareByLevel(a.recipeRecord, b.recipeRecord, true);
                    if (result == 0)
                    {
                        result = RecipeRecord.CompareByType(a.recipeRecord, b.recipeRecord, true);
                    }
                    break;

                case CraftingUI.CraftingSortType.LevelAscending:
                    result = RecipeRecord.CompareByLevel(a.recipeRecord, b.recipeRecord, false);
                    if (result == 0)
                    {
                        result = RecipeRecord.CompareByType(a.recipeRecord, b.recipeRecord, false);
                    }
                    break;

                case CraftingUI.CraftingSortType.TypeDescending:
                    result = RecipeRecord.CompareByType(a.recipeRecord, b.recipeRecord, true);
                    if (result == 0)
                    {
                        result = RecipeRecord.CompareByLevel(a.recipeRecord, b.recipeRecord, true);
                    }
                    break;

                case CraftingUI.CraftingSortType.TypeAscending:
                    result = RecipeRecord.CompareByType(a.recipeRecord, b.recipeRecord, false);
                    if (result == 0)
                    {
                        result = RecipeRecord.CompareByLevel(a.recipeRecord, b.recipeRecord, false);
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Keeps a recipe if its result category matches the filter (AllItems keeps all) and, when
        /// the toggle is on, if it has materials. It then sorts the kept recipes and fills slots in
        /// order. The pool holds at least recipeList.Count slots, so the kept subset always fits.
        /// </summary>
        void RefreshAllRecipes(bool resetFocus = false)
        {
            if (m_started && recipeList != null)
            {
                PrePopulateItemSlots(recipeList.Count);
                List<CraftingRecipeInstance> filteredItems = new List<CraftingRecipeInstance>();
                foreach (CraftingRecipeInstance recipe in recipeList)
                {
                    if (filterType != ItemFilter.AllItems)
                    {
                        // A recipe with neither a result item nor an enchantment keeps
                        // ItemFilter.None, so only AllItems shows it.
                        ItemFilter recipeFilter = ItemFilter.None;
                        if (recipe.recipeRecord.resultingItemRecord != null)
                        {
                            recipeFilter = ItemRecord.GetFilterCategoryForType(recipe.recipeRecord.resultingItemRecord.type);
                        }
                        else if (recipe.recipeRecord.resultingEnchantmentRecord != null)
                        {
                            recipeFilter = EnchantmentRecord.GetFilterCategoryForType(recipe.recipeRecord.resultingEnchantmentRecord.type);
                        }

                        if (recipeFilter != filterType)
                        {
                            continue;
                        }
                    }

                    if (showOnlyHaveMaterials && !recipe.HasMaterials())
                    {
                        continue;
                    }

                    filteredItems.Add(recipe);
                }

                filteredItems.Sort(SortByCraftingSortType);
                int index = 0;
                foreach (CraftingRecipeInstance recipe in filteredItems)
                {
                    RecipeIconUI recipeIconUI = recipeIconUIs[index++];
                    // Slots whose recipe cannot be attempted stay visible but are marked invalid.
                    recipeIconUI.valid = recipe.CanTryToCraft();
                    recipeIconUI.recipeInstance = recipe;
                    recipeIconUI.gameObject.SetActive(true);
                }

                m_noRecipesObject.gameObject.SetActive(index == 0);
                // With no matching recipes, the no-recipes object shows and one blank slot stays
                // active, holding no recipe.
                if (index == 0)
                {
                    var recipeIconUI = recipeIconUIs[index++];
                    recipeIconUI.gameObject.SetActive(true);
                    recipeIconUI.recipeInstance = null;
                    recipeIconUI.valid = false;
                }

                for (; index < recipeIconUIs.Count; index++)
                {
                    RecipeIconUI recipeIconUI = recipeIconUIs[index];
                    recipeIconUI.gameObject.SetActive(false);
                }
                // On a forced reset, or when the grid already had focus, focus is rebuilt from
                // scratch and given back to the grid.
                if (resetFocus || m_recipeButtonGroup.ContainsCurrentFocus())
                {
                    Singleton<AirshipUIManager>.Instance.ResetFocus(false);
                    m_recipeButtonGroup.TakeFocus();
                }
            }
        }
        /// <summary>
        /// Updates the details panel at once and marks the rest of the recipe view for LateUpdate.
        /// For hero-specific gear, it compares against the current equipment of the first unlocked
        /// hero who can equip it. With no such hero, no comparison is shown. The flag is always set
        /// before the check at the end, so only immediateRefresh decides whether
        /// UpdateSelectedRecipe runs now.
        /// </summary>
        void RefreshSelectedRecipe(bool immediateRefresh = false)
        {
            m_selectedRecipeDirty = true;
            if (m_selectedRecipe != null && m_selectedRecipe.recipeRecord.resultingItemRecord != null)
            {
                bool foundPreference = false;
                m_itemDetailsUI.data = m_selectedRecipe.recipeRecord.resultingItemRecord;
                m_itemDetailsUI.itemPowerLevelPreview = m_selectedRecipe.recipeRecord.resultingItemRecord.minItemPowerLevel;
                if (m_selectedRecipe.recipeRecord.resultingItemRecord.IsHeroSpecificGear())
                {
                    foreach (FighterStats stats in Singleton<GameState>.Instance.GetUnlockedHeroes())
                    {
                        if (m_selectedRecipe.recipeRecord.resultingItemRecord.CanFighterEquip(stats.record))
                        {
                            foundPreference = true;
                            m_itemDetailsUI.heroCheckingItem = stats;
                            m_itemDetailsUI.compareToItem = stats.GetEquipped(m_selectedRecipe.recipeRecord.resultingItemRecord.type);
                            break;
                        }
                    }
                }

                if (!foundPreference)
                {
                    m_itemDetailsUI.heroCheckingItem = null;
                    m_itemDetailsUI.compareToItem = null;
                }
            }
            else if (m_selectedRecipe != null && m_selectedRecipe.recipeRecord.resultingEnchantmentRecord != null)
            {
                m_itemDetailsUI.data = m_selectedRecipe.recipeRecord.resultingEnchantmentRecord;
                // Enchantment recipes preview at the enchantment's minimum power level with no
                // hero comparison.
                m_itemDetailsUI.itemPowerLevelPreview = m_selectedRecipe.recipeRecord.resultingEnchantmentRecord.minPowerLevel;
                m_itemDetailsUI.heroCheckingItem = null;
            }
            else
            {
                m_itemDetailsUI.data = null;
                m_itemDetailsUI.heroCheckingItem = null;
            }
            if (m_selectedRecipeDirty && immediateRefresh)
            {
                m_selectedRecipeDirty = false;
                UpdateSelectedRecipe();
            }
        }

        /// <summary>
        /// Clears the chosen special item, then rebuilds the recipe view: owned and creates labels,
        /// stat panel visibility, station image, craft controls, ingredient slots and hero stat
        /// deltas. It ends by marking the chance for recalculation. With no recipe, it returns
        /// after hiding the regular slots.
        /// </summary>
        void UpdateSelectedRecipe()
        {
            m_specialItemIngredient = null;
            specialItemIngredientUI.data = null;

            if (ownedContainer != null)
            {
                ownedContainer.SetActive(false);
            }
            if (createsContainer != null)
            {
                createsContainer.SetActive(false);
            }

            var unlockedHeroes = Singleton<GameState>.Instance.GetUnlockedHeroes();

            if (m_selectedRecipe != null && m_selectedRecipe.recipeRecord.resultingItemRecord != null)
            {
                // Only gear results allow the stat panel, and any other result collapses the
                // extended stats.
                bool showAdvancedStats = m_selectedRecipe.recipeRecord.resultingItemRecord.IsGear();
                heroStatTransition.SetBool("show", showAdvancedStats);
                if (!showAdvancedStats)
                {
                    SetExtendedStatsVisible(false);
                }
                if (createsContainer != null && m_selectedRecipe.recipeRecord.CreatesMultiple())
                {
                    createsContainer.SetActive(true);
                    // Two entries in resultingItemNum are shown as a range, for example 2 to 4;
                    // otherwise only the first count is shown.
                    if (m_selectedRecipe.recipeRecord.resultingItemNum.Count > 1)
                    {
                        createsLabel.text = createsRangeLocStr.Format(m_selectedRecipe.recipeRecord.resultingItemNum[0], m_selectedRecipe.recipeRecord.resultingItemNum[1]);
                    }
                    else
                    {
                        createsLabel.text = createsLocStr.Format(m_selectedRecipe.recipeRecord.resultingItemNum[0]);
                    }
                }
                if (ownedContainer != null)
                {
                    int ownedCount = Singleton<GameState>.Instance.FindNumInEquipmentAndInventory(m_selectedRecipe.recipeRecord.resultingItemRecord);
                    ownedContainer.SetActive(true);
                    ownedLabel.text = ownedLocStr.Format(ownedCount);
                }
            }
            else if (m_selectedRecipe != null && m_selectedRecipe.recipeRecord.resultingEnchantmentRecord != null )
            {
                heroStatTransition.SetBool("show", false);
                SetExtendedStatsVisible(false);
            }  else
            {
                SetExtendedStatsVisible(false);
                heroStatTransition.SetBool("show", false);
            }

            // With no recipe, the station image and name are hidden. If the current station can
            // craft the recipe, the enabled sprite of that station is used. Otherwise the disabled
            // sprite of the current station is used if the recipe lists it, or else of the first
            // listed station. The name always shows the currently open station.
            if (m_selectedRecipe == null)
            {
                craftingStationImage.gameObject.SetActive(false);
                craftingStationName.gameObject.SetActive(false);
            }
            else if (Singleton<CraftingManager>.Instance.CanRecipeBeCraftedByCurrentStation(m_selectedRecipe.recipeRecord))
            {
                craftingStationImage.gameObject.SetActive(true);
                craftingStationName.gameObject.SetActive(true);
                craftingStationImage.sprite = CraftingManager.EnabledCraftingStationSprites[Singleton<CraftingManager>.Instance.currentCraftingStationOpen];
                int currentStationIndex = m_selectedRecipe.recipeRecord.requiredCraftingStations.FindIndex(delegate (ECraftingStationType s) { return s == Singleton<CraftingManager>.Instance.currentCraftingStationOpen; });
                craftingStationName.text = Singleton<CraftingManager>.Instance.currentCraftingStationOpenName;
            }
            else
            {
                craftingStationName.gameObject.SetActive(true); 
                craftingStationImage.gameObject.SetActive(true);
                int stationIndex = m_selectedRecipe.recipeRecord.requiredCraftingStations.FindIndex(delegate (ECraftingStationType s) { return s == Singleton<CraftingManager>.Instance.currentCraftingStationOpen; });
                if (stationIndex == -1)
                {
                    stationIndex = 0;
                }
                craftingStationImage.sprite = CraftingManager.DisabledCraftingStationSprites[m_selectedRecipe.recipeRecord.requiredCraftingStations[stationIndex]];                
                craftingStationName.text = Singleton<CraftingManager>.Instance.currentCraftingStationOpenName;
            }

            // The chance display and craft button appear only at a station with a recipe selected,
            // so recipes opened from the book can be viewed but not crafted.
            successChanceVisual.SetActive(
                Singleton<CraftingManager>.Instance.currentCraftingStationOpen != ECraftingStationType.None
                && m_selectedRecipe != null);

            craftButton.gameObject.SetActive(
                Singleton<CraftingManager>.Instance.currentCraftingStationOpen != ECraftingStationType.None
                 && m_selectedRecipe != null);

            if (m_selectedRecipe == null)
            {
                for (int i = 0; i < recipeIngredientUIs.Count; i++)
                {
                    RecipeIngredientUI ingUI = recipeIngredientUIs[i];
                    ingUI.gameObject.SetActive(false);
                }
                return;
            }

            bool canCraft = m_selectedRecipe.CanTryToCraft();
            // The special slot shows the exact required item if there is one, or else the required
            // item type, and needs one. A recipe with neither hides the slot.
            if (m_selectedRecipe.recipeRecord.requiredItemRecord != null)
            {
                specialItemIngredientUI.gameObject.SetActive(true);
                specialItemIngredientUI.canCraft = canCraft;
                specialItemIngredientUI.data = m_selectedRecipe.recipeRecord.requiredItemRecord;
                specialItemIngredientUI.needsQty = 1;
            }
            else if (m_selectedRecipe.recipeRecord.requiredItemType != ItemRecord.Type.None)
            {
                specialItemIngredientUI.gameObject.SetActive(true);
                specialItemIngredientUI.canCraft = canCraft;
                specialItemIngredientUI.data = m_selectedRecipe.recipeRecord.requiredItemType;
                specialItemIngredientUI.needsQty = 1;
            }
            else
            {
                specialItemIngredientUI.gameObject.SetActive(false);
            }


            // Each recipe ingredient fills the slot at the same index, and extra slots are hidden
            // and cleared. The amount used starts at what the player has, up to the amount needed:
            // has 3 and needs 5 gives 3.
            for (int i = 0; i < recipeIngredientUIs.Count; i++)
            {
                RecipeIngredientUI ingUI = recipeIngredientUIs[i];
                if (i < m_selectedRecipe.recipeRecord.itemRecordIngredients.Count)
                {
                    ingUI.gameObject.SetActive(true);
                    ingUI.data = m_selectedRecipe.recipeRecord.itemRecordIngredients[i];
                    ingUI.needsQty = m_selectedRecipe.recipeRecord.ingredientQuantities[i];
                    ingUI.canCraft = canCraft;
                    ingUI.usedQty = Mathf.Min(ingUI.hasQty, ingUI.needsQty);
                    ingUI.Refresh();
                }
                else
                {
                    ingUI.gameObject.SetActive(false);
                    ingUI.data = null;
                }
            }

            // The stat-delta pool grows to the total hero count and never shrinks. Unlocked heroes
            // fill it in list order and the rest are set to null.
            while (smallStatDeltaUIs.Count < Singleton<GameState>.Instance.GetTotalHeroesCount())
            {
                var blankGO = Instantiate(smallStatDeltaUITemplate, smallStatDeltaUITemplate.transform.parent, false);
                blankGO.SetActive(true);
                SmallHeroStatDelta script = blankGO.GetComponent<SmallHeroStatDelta>();
                smallStatDeltaUIs.Add(script);
            }
            for (int i = 0; i < smallStatDeltaUIs.Count; i++)
            {
                var smallStatDelta = smallStatDeltaUIs[i];
                if (i < unlockedHeroes.Count)
                {
                    smallStatDelta.heroStats = unlockedHeroes[i];
                }
                else
                {
                    smallStatDelta.heroStats = null;
                }
            }

            RefreshCraftingProgress();
        }

        /// <summary>
        /// Returns one quantity per recipe ingredient, read from the matching slot's usedQty, in
        /// the order CraftRecipe and GetPercentChanceOfCrafting receive them. Returns null when no
        /// recipe is selected.
        /// </summary>
        int[] GetIngredientsUsed()
        {
            if (m_selectedRecipe != null)
            {
                int ingsUsed = m_selectedRecipe.recipeRecord.itemRecordIngredients.Count;
                int[] quantities = new int[ingsUsed];
                for (int i = 0; i < ingsUsed; i++)
                {
                    quantities[i] = recipeIngredientUIs[i].usedQty;
                }
                return quantities;
            }
            return null;
        }

        /// <summary>
        /// Only sets the flag. LateUpdate does the work once, however many changes came in the same
        /// frame.
        /// </summary>
        void RefreshCraftingProgress()
        {
            m_craftingProgressDirty = true;
        }

        /// <summary>
        /// Asks CraftingManager for the chance and the maximum, then picks the preview rarity and
        /// bar colours from the chance tier. It sets the power preview for the details panel, stat
        /// grid and hero deltas, and writes the bar fill and percent text. Finally it enables the
        /// craft button and marks the ingredient slots maxed or not.
        /// </summary>
        void UpdateCraftingProgress()
        {
            bool hasOnlyDupes = false;
            if (m_selectedRecipe != null)
            {
                
                // Starts as whether an attempt is possible; a zero chance turns it off. It alone
                // decides whether the craft button is enabled.
                hasOnlyDupes = m_selectedRecipe.CanTryToCraft();

                RecipeRecord recipe = m_selectedRecipe.recipeRecord;
                int[] chosenIngredients = GetIngredientsUsed();
                m_craftingSuccessPercent = Singleton<CraftingManager>.Instance.GetPercentChanceOfCrafting(recipe, chosenIngredients, m_specialItemIngredient);
                m_maxPercent = Singleton<CraftingManager>.Instance.GetMaxPercentForRecipe(recipe);
                
                if(m_craftingSuccessPercent == 0f)
                {
                    hasOnlyDupes = false;
                }

                ItemRarity statPreviewRarity = ItemRarity.Rarity0;
                // In each tier the bar takes the next rarity's colour and the backing the current
                // one. Below Rarity1 the backing uses DefaultCraftingBarBackground. Below Rarity2,
                // overloadable recipes preview as Rarity1 and others at their default rarity.
                if(m_craftingSuccessPercent < (int)ItemRarity.Rarity1)
                {
                    //Potential is invalid
                    statPreviewRarity = recipe.canOverloadRecipe ? ItemRarity.Rarity1 : recipe.defaultRarity;
                    //Should always be white/r1
                    craftProgressBar.color = BehaviourSingleton<ColorManager>.Instance.GetRarityLevelColor(ItemRarity.Rarity1);
                    craftProgressBacking.color = DefaultCraftingBarBackground;
                }
                else if(m_craftingSuccessPercent < (int)ItemRarity.Rarity2)
                {
                    //Potential is at least r1
                    statPreviewRarity = recipe.canOverloadRecipe ? ItemRarity.Rarity1 : recipe.defaultRarity;
                    //Should be r2/green
                    craftProgressBar.color = BehaviourSingleton<ColorManager>.Instance.GetRarityLevelColor(ItemRarity.Rarity2);
                    craftProgressBacking.color = BehaviourSingleton<ColorManager>.Instance.GetRarityLevelColor(ItemRarity.Rarity1);
                }
                else if(m_craftingSuccessPercent < (int)ItemRarity.Rarity3)
                {
                    //Should be at least r2
                    statPreviewRarity = ItemRarity.Rarity2;
                    //Should be r3/blue
                    craftProgressBar.color = BehaviourSingleton<ColorManager>.Instance.GetRarityLevelColor(ItemRarity.Rarity3);
                    craftProgressBacking.color = BehaviourSingleton<ColorManager>.Instance.GetRarityLevelColor(ItemRarity.Rarity2);
                }
                else if(Singleton<GameState>.Instance.IsNewGamePlus() == false && m_craftingSuccessPercent == (int)ItemRarity.Rarity3)
                {
                    //Should be r3
                    statPreviewRarity = ItemRarity.Rarity3;
                    //Should be r3/blue
                    craftProgressBar.color = BehaviourSingleton<ColorManager>.Instance.GetRarityLevelColor(ItemRarity.Rarity3);
                    craftProgressBacking.color = BehaviourSingleton<ColorManager>.Instance.GetRarityLevelColor(ItemRarity.Rarity3);
                }
                else if (m_craftingSuccessPercent < (int)ItemRarity.Rarity4)
                {
                    //Should be r3
                    statPreviewRarity = ItemRarity.Rarity3;
                    //Should be r4/gold
                    craftProgressBar.color = BehaviourSingleton<ColorManager>.Instance.GetRarityLevelColor(ItemRarity.Rarity4);
                    craftProgressBacking.color = BehaviourSingleton<ColorManager>.Instance.GetRarityLevelColor(ItemRarity.Rarity3);
                }

                if (m_craftingSuccessPercent == (int)ItemRarity.Rarity4)
                {
                    //Should be r4
                    statPreviewRarity = ItemRarity.Rarity4;
                    //Should be r4/gold
                    craftProgressBar.color = BehaviourSingleton<ColorManager>.Instance.GetRarityLevelColor(ItemRarity.Rarity4);
                    craftProgressBacking.color = BehaviourSingleton<ColorManager>.Instance.GetRarityLevelColor(ItemRarity.Rarity4);
                }

                ItemRecord resultingItem = recipe.resultingItemRecord;
                // Enchantment recipes have no resulting item, so their preview starts at 0 before
                // the rarity modifier is added.
                float itemPowerLevelPreview = resultingItem != null ? resultingItem.minItemPowerLevel : 0f;
                itemPowerLevelPreview += ItemInstance.GetRarityLevelModifier(statPreviewRarity);
                m_itemDetailsUI.itemRarityPreview = statPreviewRarity;
                m_heroStatCompare.Populate(resultingItem, itemPowerLevelPreview);
                for (int i = 0; i < smallStatDeltaUIs.Count; i++)
                {
                    smallStatDeltaUIs[i].itemRecord = resultingItem;
                    smallStatDeltaUIs[i].itemPowerLevelPreview = itemPowerLevelPreview;
                }

                // The fractional part drives the bar and the whole value is shown as a truncated
                // percent: 1.5 gives a half-full bar and "150%".
                float perPercent = m_craftingSuccessPercent % 1f;
                craftProgressBar.value = perPercent;
                int percentage = (int)(m_craftingSuccessPercent * 100);
                craftProgressText.text = string.Format("{0}%", percentage);
            }
            // With no recipe selected the flag stays false, so the button is disabled.
            craftButton.SetUIEnabled(hasOnlyDupes);

            // Marks every slot as maxed once the chance reaches the recipe's maximum.
            // IncreaseSelectedIngredient checks this to refuse more.
            bool maxedRecipe = m_craftingSuccessPercent >= m_maxPercent;

            foreach (var igUI in recipeIngredientUIs)
            {
                igUI.maxedRecipe = maxedRecipe;
            }
        }

        /// <summary>
        /// Adds one unit only while the player has more of the ingredient and the recipe is not
        /// maxed; otherwise it plays the error sound. A successful change marks the chance for
        /// recalculation.
        /// </summary>
        void IncreaseSelectedIngredient(RecipeIngredientUI ingUI)
        {
            if (ingUI != null)
            {
                if (ingUI.usedQty < ingUI.hasQty && !ingUI.maxedRecipe)
                {
                    ingUI.button.sounds.PlayFocusedSound();
                    ingUI.usedQty++;
                    RefreshCraftingProgress();
                }
                else
                {
                    ingUI.button.PlaySound("error");
                }
            }
        }

        /// <summary>
        /// Removes one unit down to zero, and plays the error sound when already at zero.
        /// </summary>
        void DecreaseSelectedIngredient(RecipeIngredientUI ingUI)
        {
            if (ingUI != null)
            {
                if (ingUI.usedQty > 0 )
                {
                    ingUI.button.sounds.PlayFocusedSound();
                    ingUI.usedQty--;
                    RefreshCraftingProgress();
                }
                else
                {
                    ingUI.button.PlaySound("error");
                }
            }
        }

        /// <summary>
        /// Backing colour for the bar while the chance is below the Rarity1 tier.
        /// </summary>
        static Color DefaultCraftingBarBackground = "21312EFF".ToColor();

        /// <summary>
        /// Handles directional input that arrived while UI input was blocked. It acts only when the
        /// event carries an action id, an axis and a component path, and the path is the
        /// ingredients group. Up adds to and down takes from the last-focused ingredient slot.
        /// </summary>
        void OnCaughtUIInputBlock(GenericContainer data)
        {
            int actionId;
            UIAxisDirection direction;
            string componentPath;

            if(data.Get<int>("actionId", out actionId) 
                && data.Get<UIAxisDirection>("axis", out direction) 
                && data.Get<string>("componentPath", out componentPath)
                && componentPath == m_ingredientsButtonGroup.gameObject.GetPath())
            {
                if (AirshipUIManager.IsUp(actionId, direction))
                {
                    IncreaseSelectedIngredient(m_selectedIngredientUI);
                }
                else if (AirshipUIManager.IsDown(actionId, direction))
                {
                    DecreaseSelectedIngredient(m_selectedIngredientUI);
                }
            }
        }

        /// <summary>
        /// Shows only the filters that match the result categories in the recipe list. AllItems is
        /// added unless exactly one category was found: only weapons gives the weapon filter alone,
        /// two categories give both plus AllItems, and an empty list gives AllItems only.
        /// </summary>
        protected virtual void UpdateFiltersFromRecipes()
        {
            if (itemFiltersUI != null && recipeList != null)
            {
                List<ItemFilter> foundFilters = new List<ItemFilter>();
                ItemFilter recipeFilter = ItemFilter.AllItems;
                foreach (CraftingRecipeInstance recipe in recipeList)
                {
                    if (recipe.recipeRecord.resultingItemRecord != null)
                    {
                        recipeFilter = ItemRecord.GetFilterCategoryForType(recipe.recipeRecord.resultingItemRecord.type);
                    }
                    else if (recipe.recipeRecord.resultingEnchantmentRecord != null)
                    {
                        recipeFilter = EnchantmentRecord.GetFilterCategoryForType(recipe.recipeRecord.resultingEnchantmentRecord.type);
                    }

                    if (!foundFilters.Contains(recipeFilter))
                    {
                        foundFilters.Add(recipeFilter);
                    }
                }

                if (foundFilters.Count != 1)
                {
                    foundFilters.Add(ItemFilter.AllItems);
                }

                itemFiltersUI.OnlyShowTheseFilters(foundFilters, false);
            }
        }

        /// <summary>
        /// Stores the list, limits the filter buttons to its categories, and marks the grid dirty.
        /// The rebuild happens in the next Update.
        /// </summary>
        public void SetRecipeList(ReadOnlyCollection<CraftingRecipeInstance> recipeList)
        {
            this.recipeList = recipeList;
            UpdateFiltersFromRecipes();
            m_recipesDirty = true;
        }

        /// <summary>
        /// Refreshes with immediateRefresh set, so the ingredient slots and station view change
        /// now, while the chance follows in LateUpdate.
        /// </summary>
        public void SetRecipeSelected(CraftingRecipeInstance recipeInstance)
        {
            m_selectedRecipe = recipeInstance;
            RefreshSelectedRecipe(true);
        }

        /// <summary>
        /// Debug console command. It acts only while the crafting screen is active in the hierarchy
        /// with a recipe selected, and creates each ingredient in the inventory in the quantity the
        /// recipe needs.
        /// </summary>
        [Tilde.ConsoleCommand("give_all_ingredients", "Give the player all the required ingredients for the selected recipe in Crafting UI")]
        public static void Command_GiveAllIngredients(string[] vals)
        {
            if (UIBehaviourSingleton<CraftingUI>.Instance.gameObject.activeInHierarchy && UIBehaviourSingleton<CraftingUI>.Instance.m_selectedRecipe != null)
            {
                RecipeRecord recipeRecord = UIBehaviourSingleton<CraftingUI>.Instance.m_selectedRecipe.recipeRecord;

                for (int i = 0; i < recipeRecord.itemRecordIngredients.Count; i++)
                {
                    Singleton<GameState>.Instance.inventory.CreateItem(recipeRecord.itemRecordIngredients[i], recipeRecord.ingredientQuantities[i], false, true);
                }
            }
        }
    }
}
