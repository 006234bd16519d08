/*
 * Runs a singleton perks panel that shows each party hero's perk points, learned perk categories
 * and perks, and lets the player switch perks on or off. Picking a hero, changing edit permission
 * or toggling a perk only sets dirty flags. Update then rebuilds the points header, the category
 * buttons and the perk buttons, in that order. The category rebuild selects a category and marks
 * perks dirty again, so the perk list is refreshed in the same frame. Rows and buttons are created
 * only when more are needed; later rebuilds reuse them and hide the extras rather than destroying
 * them.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BC
{
    public class PerksUI : UIBehaviourSingleton<PerksUI>
    {
        private AirshipUIComponent uiContainer { get; set; }
        private TextMeshProUGUI currHeroNameText { get; set; }
        private TextMeshProUGUI currHeroPointsText { get; set; }
        private TextMeshProUGUI currHeroPointsRemainingText { get; set; }

        private TextMeshProUGUI currPerkDetailName { get; set; }
        private TextMeshProUGUI currPerkDetailDesc { get; set; }

        /// <summary>
        /// Backing field for selectedHero; the other code changes it only through that setter.
        /// </summary>
        private FighterStats m_selectedHero;

        public bool visible
        {
            get { return gameObject.activeSelf; }
            set { gameObject.SetActive(value); }
        }

        [SerializeField]
        private AirshipButtonGroup m_characterButtonGroup = null;
        [SerializeField]
        private AirshipButtonGroup m_categoriesButtonGroup = null;
        [SerializeField]
        private AirshipButtonGroup m_perksButtonGroup = null;
        [SerializeField]
        private GameObject m_bonusPerksTemplate = null;

        public FighterStats selectedHero
        {
            get { return m_selectedHero; }
            // Clears the perk detail text on every assignment, even when the same hero is assigned
            // again. Only a different hero highlights its slot, marks points and categories dirty
            // and raises the "perksUICharacterSelect" event. Perks are not marked here because the
            // category rebuild marks them.
            set
            {
                OnPerkFocused(null);

                if (m_selectedHero != value)
                {
                    m_selectedHero = value;
                    var slot = GetSlotForHero(value);
                    if (slot)
                    {
                        slot.button.selected = true;
                    }
                    MarkPointsDirty();
                    MarkCategoriesDirty();
                    Singleton<SimpleEventSystem>.Instance.NotifyEvent("perksUICharacterSelect");
                }
            }
        }

        /// <summary>
        /// These three read selectedHero directly, so they need a hero to be selected before they
        /// are used.
        /// </summary>
        public int currentUsedPoints { get { return selectedHero.usedPerkPoints; } }
        public int currentTotalPoints { get { return selectedHero.totalPerkPoints; } }
        public int currentRemainingPoints { get { return selectedHero.remainingPerkPoints; } }

        bool m_canEdit;
        public bool canEdit
        {
            // Editability decides which perk buttons are interactable and whether unused perk
            // slots are shown, so all three sections are marked for rebuild.
            set
            {
                m_canEdit = value;
                notEditableWarning.SetActive(!canEdit);
                MarkPointsDirty();
                MarkCategoriesDirty();
                MarkPerksDirty();
            }
            get { return m_canEdit; }
        }

        private GameObject notEditableWarning { get; set; }

        /// <summary>
        /// Static, but rebuilt on every Awake.
        /// </summary>
        private static LocString pointsRemainingLoc;

        /// <summary>
        /// Shared by all instances and filled only once, on the first Awake, with one sprite per
        /// value of the category enum. Each sprite gets AddRef and is never released here.
        /// </summary>
        public static Dictionary<PerkRecord.PerkCategory, ResourceRef<Sprite>> perkCategorySprites;

        /// <summary>
        /// Set by the Mark methods and cleared by Update after the matching rebuild runs.
        /// </summary>
        private bool m_isPointsDirty;
        private bool m_isCategoriesDirty;
        private bool m_isPerksDirty;

        /// <summary>
        /// These lists are pools: each entry is created once and reused on later rebuilds, and
        /// entries past the current count are hidden.
        /// </summary>
        private List<CharacterPageHeroSlotUI> m_heroSlots;
        private List<GameObject> m_heroPassiveTraits;

        private List<PerksBonusUI> m_bonusPerkUIs;
        private List<PerkCategoryUI> m_categoryUIs;
        private List<PerkSingleUI> m_perkUIs;

        /// <summary>
        /// Holds the enum's default value until OnCategorySelected first runs.
        /// </summary>
        private PerkRecord.PerkCategory m_currentCategory;
        private PerkInstance m_currentPerk;

        /// <summary>
        /// Looks up the header and detail text fields by child name. A missing child leaves its
        /// field null.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            PerksUI.RegisterSingletonInstance(this);
            if (perkCategorySprites == null)
            {
                perkCategorySprites = new Dictionary<PerkRecord.PerkCategory, ResourceRef<Sprite>>();
                foreach (PerkRecord.PerkCategory cat in (PerkRecord.PerkCategory[])System.Enum.GetValues(typeof(PerkRecord.PerkCategory)))
                {
                    // The resource path is built from the enum value's name.
                    perkCategorySprites.Add(cat, Singleton<ResourceSystem>.Instance.Load<Sprite>($"ui_icons|UI_Perks_Category_{cat.ToString()}"));
                    perkCategorySprites[cat].AddRef();
                }
            }

            pointsRemainingLoc = new LocString("BookUI/PerksUI/PointsRemaining");
            
            m_heroSlots = new List<CharacterPageHeroSlotUI>();
            m_heroPassiveTraits = new List<GameObject>();

            m_categoryUIs = new List<PerkCategoryUI>(); 
            m_perkUIs = new List<PerkSingleUI>();
            m_bonusPerkUIs = new List<PerksBonusUI>();

            uiContainer = GetComponent<AirshipUIComponent>();

            notEditableWarning = gameObject.FindChildByName("Notification_PerksOnlyTavern", true);

            GameObject go = null;
            go = gameObject.FindChildByName("PBonusHeader_HeroName", true);
            if (go != null)
            {
                currHeroNameText = go.GetComponent<TextMeshProUGUI>();
            }

            go = gameObject.FindChildByName("PBonusHeader_PointValue", true);
            if (go != null)
            {
                currHeroPointsText = go.GetComponent<TextMeshProUGUI>();
            }
            go = gameObject.FindChildByName("PBonusHeader_RemainingValue", true);
            if (go != null)
            {
                currHeroPointsRemainingText = go.GetComponent<TextMeshProUGUI>();
            }

            go = gameObject.FindChildByName("PerkDescription_Name", true);
            if (go != null)
            {
                currPerkDetailName = go.GetComponent<TextMeshProUGUI>();
            }

            go = gameObject.FindChildByName("PerkDescription_Body", true);
            if (go != null)
            {
                currPerkDetailDesc = go.GetComponent<TextMeshProUGUI>();
            }

            // The template stays hidden, so only its clones made in UpdatePointsVisual appear.
            m_bonusPerksTemplate.SetActive(false);

            // Has to run after notEditableWarning is found, because the setter toggles it. It also
            // marks every section dirty for the first Update.
            canEdit = true;
        }

        protected override void Start()
        {
            base.Start();

            // Input codes 59 and 60 step the category selection one button left or right.
            uiContainer.AddInputCallback(59, UIKeyState.Pressed, new UnityAction(OnSwapCategoryLeft));
            uiContainer.AddInputCallback(60, UIKeyState.Pressed, new UnityAction(OnSwapCategoryRight));
            // Input code 3 on the perks group raises "onBackPerks", which the listener below
            // handles by returning focus to the hero buttons.
            m_perksButtonGroup.AddInputEvent(3, UIKeyState.Pressed, "onBackPerks");
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("onBackPerks", new UnityAction<GenericContainer>(OnBackOnPerks));
        }

        /// <summary>
        /// Refills the hero slots and marks every section dirty each time the panel opens, so it
        /// shows the current party.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            RepopulateHeroSlots();
            MarkPointsDirty();
            MarkCategoriesDirty();
            MarkPerksDirty();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            PerksUI.DeregisterSingletonInstance(this);
            base.OnDestroy();
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("onBackPerks", new UnityAction<GenericContainer>(OnBackOnPerks));
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("onBackCategories", new UnityAction<GenericContainer>(OnBackOnCategory));
        }

        public void TakeFocus()
        {
            m_characterButtonGroup.TakeFocus();
        }

        /// <summary>
        /// Creates three hero slots the first time it runs and keeps them for later calls. It then
        /// fills them with the party heroes in order and clears the rest. For example, a party of
        /// two leaves the third slot with null stats. It ends by selecting the first hero, so the
        /// party must not be empty.
        /// </summary>
        void RepopulateHeroSlots()
        {
            //Rebuild the hero slots
            if (m_heroSlots.Count == 0)
            {
                //We want to instantiate, but keep hold of them
                m_characterButtonGroup.Clear();
                for (int i = 0; i < 3; ++i)
                {
                    var newButton = m_characterButtonGroup.AddButtonReturnGameObject(null);
                    if (newButton != null)
                    {
                        var newSlot = newButton.GetComponent<CharacterPageHeroSlotUI>();
                        newSlot.heroStats = null;
                        // newSlot is declared inside the loop, so each lambda captures its own
                        // slot.
                        newSlot.button.onFocused.AddListener(() => { OnCharacterSlotSelected(newSlot); });
                        // Selecting a slot with the joypad moves focus on to the perk buttons,
                        // while focusing a slot only switches the hero.
                        newSlot.button.onSelectedJoypad.AddListener(() => { OnCharacterSlotSelectedViaJoypad(newSlot); });
                        m_heroSlots.Add(newSlot);
                    }
                }
            }

            //repopulate our data
            List<FighterStats> heroes = Singleton<GameState>.Instance.GetPartyHeroes();

            for (int i = 0; i < m_heroSlots.Count; ++i)
            {
                CharacterPageHeroSlotUI heroUI = m_heroSlots[i];
                if (i < heroes.Count)
                    heroUI.heroStats = heroes[i];
                else
                    heroUI.heroStats = null;
            }

            selectedHero = heroes[0];
        }

        /// <summary>
        /// Matches slots by record id, not by reference. List.Find returns null when no slot
        /// matches, and the selectedHero setter checks for that.
        /// </summary>
        private CharacterPageHeroSlotUI GetSlotForHero(FighterStats hero)
        {
            return m_heroSlots.Find(x => x.heroStats.record.id == hero.record.id);
        }

        void OnCharacterSlotSelected(CharacterPageHeroSlotUI heroSlot)
        {
            selectedHero = heroSlot.heroStats;
        }

        void OnCharacterSlotSelectedViaJoypad(CharacterPageHeroSlotUI heroSlot)
        {
            m_perksButtonGroup.TakeFocus();
        }

        void MarkPointsDirty() { m_isPointsDirty = true; }
        void MarkCategoriesDirty() { m_isCategoriesDirty = true; }
        void MarkPerksDirty() { m_isPerksDirty = true; }

        /// <summary>
        /// Writes the header as "used/total", so 3 of 5 points shows "3/5". The remaining-points
        /// line is shown only when more than zero remain. It then shows one bonus row per learned
        /// category. With two categories and four pooled rows, rows 0 and 1 are filled and shown,
        /// and rows 2 and 3 are hidden.
        /// </summary>
        void UpdatePointsVisual()
        {
            currHeroNameText.text = selectedHero.record.name;
            currHeroPointsText.text = string.Format("{0}/{1}", currentUsedPoints, currentTotalPoints);

            if (currentRemainingPoints > 0)
            {
                currHeroPointsRemainingText.gameObject.SetActive(true);
                currHeroPointsRemainingText.text = string.Format(pointsRemainingLoc, currentRemainingPoints);
            }
            else
            {
                currHeroPointsRemainingText.gameObject.SetActive(false);
            }

            var currCategories = selectedHero.GetLearnedPerkCategories();

            //Make sure we have enough UIs
            while (m_bonusPerkUIs.Count < currCategories.Count)
            {
                // Clones go under the template's own parent. Passing false makes them keep their
                // local layout instead of their world position.
                var newGO = GameObject.Instantiate(m_bonusPerksTemplate, m_bonusPerksTemplate.transform.parent, false);
                newGO.SetActive(false);

                var newUI = newGO.GetComponent<PerksBonusUI>();
                m_bonusPerkUIs.Add(newUI);
            }

            int i = 0;
            for (; i < currCategories.Count; ++i)
            {
                m_bonusPerkUIs[i].Populate(selectedHero, currCategories[i]);
                m_bonusPerkUIs[i].gameObject.SetActive(true);
            }
            for (; i < m_bonusPerkUIs.Count; ++i)
                m_bonusPerkUIs[i].gameObject.SetActive(false);
        }

        void OnSwapCategoryLeft()
        {
            // Clamped at 0, so stepping left from the first category leaves it selected.
            m_categoriesButtonGroup.SelectButtonByIndex(Mathf.Max(0, m_categoriesButtonGroup.selectedIndex - 1));
        }

        void OnSwapCategoryRight()
        {
            // Clamped to the last child index, so stepping right from the last category does
            // nothing.
            m_categoriesButtonGroup.SelectButtonByIndex(Mathf.Min(m_categoriesButtonGroup.GetChildCount() - 1, m_categoriesButtonGroup.selectedIndex + 1));
        }

        /// <summary>
        /// Clears the perk details every time. The perk list is marked dirty only when the category
        /// really changes. The loop then highlights the first category button whose category
        /// matches.
        /// </summary>
        void OnCategorySelected(PerkRecord.PerkCategory category)
        {
            OnPerkFocused(null);

            if (m_currentCategory != category)
            {
                m_currentCategory = category;
                MarkPerksDirty();
            }

            //Highlight the correct category
            foreach (var ui in m_categoryUIs)
            {
                if (ui.category == m_currentCategory)
                {
                    ui.button.selected = true;
                    break;
                }
            }
        }

        void OnBackOnCategory(GenericContainer data)
        {            
            m_characterButtonGroup.TakeFocus();
        }

        /// <summary>
        /// Adds category buttons until there is one per learned category, fills and shows them in
        /// order, and hides the rest. It then selects the first category, or Wanderer when none are
        /// learned.
        /// </summary>
        void UpdateCategoriesVisual()
        {
            var currCategories = selectedHero.GetLearnedPerkCategories();

            //Make sure we have enough UIs
            while (m_categoryUIs.Count < currCategories.Count)
            {
                var newGO = m_categoriesButtonGroup.AddButtonReturnGameObject(null);
                var newUI = newGO.GetComponent<PerkCategoryUI>();                
                // The listener reads newUI.category when it fires, not when it is added, so a
                // reused button reports whatever SetCategory last gave it.
                newUI.button.onSelected.AddListener(() => { OnCategorySelected(newUI.category); });
                m_categoryUIs.Add(newUI);
            }

            int i = 0;
            for (; i < currCategories.Count; ++i)
            {
                m_categoryUIs[i].SetCategory(currCategories[i]);
                m_categoryUIs[i].gameObject.SetActive(true);
            }
            for (; i < m_categoryUIs.Count; ++i)
                m_categoryUIs[i].gameObject.SetActive(false);

            if (currCategories.Count > 0)
            {
                OnCategorySelected(m_categoryUIs[0].category);
            }
            else
            {
                OnCategorySelected(PerkRecord.PerkCategory.Wanderer);
            }

            //Now we must rebuild the perks category as well
            MarkPerksDirty();
        }

        /// <summary>
        /// A null argument clears both detail texts. This is how a change of hero or category
        /// empties the detail pane.
        /// </summary>
        void OnPerkFocused(PerkSingleUI perkUI)
        {
            PerkInstance pi = perkUI != null ? perkUI.perkInstance : null;
            m_currentPerk = pi;

            if(m_currentPerk != null)
            {
                currPerkDetailName.text = m_currentPerk.record.name;
                currPerkDetailDesc.text = m_currentPerk.record.description;
            }
            else
            {
                currPerkDetailName.text = string.Empty;
                currPerkDetailDesc.text = string.Empty;
            }
        }

        /// <summary>
        /// Runs after the button's selected state has already flipped. If ActivatePerk refuses, for
        /// example because the hero lacks points, the button is set back to unselected and nothing
        /// is rebuilt. Deactivation is not checked and always triggers a rebuild.
        /// </summary>
        void OnPerkToggled(PerkSingleUI perkUI)
        {
            if (perkUI.selected)
            {
                if (selectedHero.ActivatePerk(perkUI.perkInstance.record))
                {
                    MarkPerksDirty();
                    MarkPointsDirty();
                }
                else
                {
                    perkUI.selected = false;
                }
            }
            else
            {
                selectedHero.DeactivatePerk(perkUI.perkInstance.record);
                MarkPerksDirty();
                MarkPointsDirty();
            }
        }

        void OnBackOnPerks(GenericContainer data)
        {
            m_characterButtonGroup.TakeFocus();
        }

        /// <summary>
        /// The pool is sized to every selectable perk in the category, but only learned perks are
        /// filled in. A learned perk is interactable only while editing is allowed and the perk is
        /// already active or its cost fits the remaining points. With 2 points left, an inactive
        /// perk costing 3 is locked, while an active one stays clickable so it can be turned off.
        /// </summary>
        void UpdatePerksVisual()
        {
            var perks = selectedHero.GetLearnedPerkInstances(m_currentCategory, PerkRecord.PerkType.Selectable);
            var totalPerkTier = selectedHero.GetAllPerkInstances(m_currentCategory, PerkRecord.PerkType.Selectable).Count;

            //Make sure we have enough UIs
            while (m_perkUIs.Count < totalPerkTier)
            {
                var newGO = m_perksButtonGroup.AddButtonReturnGameObject(null);
                var newUI = newGO.GetComponent<PerkSingleUI>();
                newUI.onSelectUpdate.AddListener(() => { OnPerkToggled(newUI); });
                newUI.button.onFocused.AddListener(() => { OnPerkFocused(newUI); });
                newUI.button.onHovering.AddListener(() => { OnPerkFocused(newUI); });
                m_perkUIs.Add(newUI);
            }
            int i = 0;
            for (; i < perks.Count; ++i)
            {
                m_perkUIs[i].SetPerk(perks[i], canEdit && (perks[i].active || perks[i].record.selectPointCost <= currentRemainingPoints));
                m_perkUIs[i].gameObject.SetActive(true);
            }
            for (; i < m_perkUIs.Count; ++i)
            {
                // Unfilled slots are shown as empty placeholders only while editing is allowed.
                m_perkUIs[i].gameObject.SetActive(canEdit);
                m_perkUIs[i].SetPerk(null, false);
            }

            //Slight check to see if focus is a disabled perk
            if (m_perksButtonGroup.ContainsCurrentFocus())
            {
                m_perksButtonGroup.DeselectButtons();
                Singleton<AirshipUIManager>.Instance.ResetFocus(false);
                m_perksButtonGroup.TakeFocus();
            }
        }

        /// <summary>
        /// The order matters: the category rebuild marks perks dirty, so perks have to be processed
        /// after categories to be rebuilt in the same frame.
        /// </summary>
        private void Update()
        {
            if (m_isPointsDirty)
            {
                UpdatePointsVisual();
                m_isPointsDirty = false;
            }

            if (m_isCategoriesDirty)
            {
                UpdateCategoriesVisual();
                m_isCategoriesDirty = false;
            }

            if (m_isPerksDirty)
            {
                UpdatePerksVisual();
                m_isPerksDirty = false;
            }
        }
    }
}
