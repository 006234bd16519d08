/*
 * Runs the equipment page of the character screen: a column of gear slots, an inventory list
 * filtered to the chosen slot, an item details panel, a model preview and a list of hero stats
 * that shows how each stat would change. A small state machine (Unfocused, SelectGear,
 * SelectInventory) follows whether focus is on the slots or on the inventory. Changing the
 * selected slot or the hovered item refreshes the details and stats at once. Equipping,
 * unequipping and hero changes only set a flag, and the next Update rebuilds the model, stats and
 * slots. The hero always comes from CharacterPageUI, so this section holds no copy of it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BC
{

    public class CharacterSectionEquipment : InventoryUIBase<CharacterSectionEquipment>, ICharacterPageSection
    {
        [SerializeField]
        private ModelViewer m_modelViewer = null;
        [SerializeField]
        private AirshipButtonGroup m_gearButtonGroup = null;
        [SerializeField]
        private ItemDetailsUI m_itemDetailsUI = null;
        [SerializeField]
        private GameObject m_gearSelector = null;
        [SerializeField]
        private GameObject m_unequipPrompt = null;

        /// <summary>
        /// Only the state property should write this, so that dropping to Unfocused also clears the
        /// selected slot.
        /// </summary>
        private EquipmentSectionState m_state = EquipmentSectionState.Unfocused;
        /// <summary>
        /// Set by MarkCharacterDirty and used once in Update, so several changes in one frame cause
        /// only one rebuild.
        /// </summary>
        private bool m_isCharacterDirty = false;

        /// <summary>
        /// Index of the next pooled stat row GrabNextHeroStatUI will hand out; ClearHeroStats
        /// resets it to 0 before each refill.
        /// </summary>
        private int m_currentHeroStatUIIndex = 0;
        private List<HeroStatUI> m_heroStatUIs;
        private List<GearSlotUI> m_gearSlots;
        private GearSlotUI m_selectedGearSlot = null;

        private enum EquipmentSectionState
        {
            Unfocused,
            SelectGear,
            SelectInventory
        }

        /// <summary>
        /// The setter does nothing if the value is unchanged. Entering Unfocused sets
        /// selectedGearSlot to null, which also refreshes the details panel and marks the list view
        /// dirty.
        /// </summary>
        private EquipmentSectionState state
        {
            get
            {
                return this.m_state;
            }
            set
            {
                if (this.m_state != value)
                {
                    this.m_state = value;

                    if (this.m_state == EquipmentSectionState.Unfocused)
                    {
                        this.selectedGearSlot = null;
                    }
                }
            }
        }

        /// <summary>
        /// Re-sets the base sort type and shows the localized name on the sort label, looked up
        /// under a key built as "InventorySortType/" plus the enum name.
        /// </summary>
        public override InventorySortType sortType
        {
            set
            {
                base.sortType = value;

                if (this.sortLabelText != null)
                {
                    this.sortLabelText.text = Localization.Instance.Get(string.Format("InventorySortType/{0}", this.sortType.ToString()));
                }
            }
        }


        private GameObject heroStatUITemplate { get; set; }
        private GameObject gearSlotTemplate { get; set; }
        protected TMPro.TextMeshProUGUI sortLabelText { get; set; }

        public FighterStats selectedHero
        {
            get
            {
                return CharacterPageUI.Instance.selectedHero;
            }
        }

        /// <summary>
        /// The setter moves the button highlight from the old slot to the new one. It then
        /// refreshes details and stats and marks the list dirty, because ShouldFilterOutItem
        /// depends on the selected slot.
        /// </summary>
        public GearSlotUI selectedGearSlot
        {
            get
            {
                return this.m_selectedGearSlot;
            }
            private set
            {
                if (this.m_selectedGearSlot != null)
                {
                    this.m_selectedGearSlot.button.selected = false;
                }

                if (value != null)
                {
                    value.button.selected = true;
                }

                this.m_selectedGearSlot = value;

                UpdateSelection();
                MarkViewDirty();
            }
        }

        public CharacterPageUI.CharacterPageSection section
        {
            get
            {
                return CharacterPageUI.CharacterPageSection.Equipment;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            UIBehaviourSingleton<CharacterSectionEquipment>.RegisterSingletonInstance(this);

            // Stored in the inherited uiContainer, which Update uses to tell whether focus has
            // left this section.
            this.uiContainer = this.GetComponent<AirshipUIContainer>();

            this.m_heroStatUIs = new List<HeroStatUI>();
            this.m_gearSlots = new List<GearSlotUI>();

            // Find sort label
            GameObject sortLabel = this.gameObject.FindChildByName("SortLabel", true);
            if (sortLabel != null)
            {
                sortLabel = sortLabel.FindChildByName("SortLabel_Text", true);

                if (sortLabel != null)
                {
                    this.sortLabelText = sortLabel.GetComponent<TMPro.TextMeshProUGUI>();
                }
            }

            // The template row must exist here, since SetActive is called on it without a check.
            // It stays hidden and is only cloned by GrabNextHeroStatUI, never used as a row
            // itself.
            this.heroStatUITemplate = this.gameObject.FindChildByName("HeroStatUI", true);
            this.heroStatUITemplate.SetActive(false);

            this.m_modelViewer.gameObject.SetActive(false);
            this.m_gearSelector.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();

            // Both lists are cleared before they are built, so the slot list and the button group
            // stay in step, one GearSlotUI for each button.
            this.m_gearSlots.Clear();
            this.m_gearButtonGroup.Clear();

            // The order of this array sets the order of the slot buttons.
            ItemRecord.Type[] gearSlotTypes = new ItemRecord.Type[]
            {
                ItemRecord.Type.Weapon,
                ItemRecord.Type.Armor,
                ItemRecord.Type.Ring,
                ItemRecord.Type.Neck,
                ItemRecord.Type.Trinket
            };

            // gearSlotUI is declared inside the loop body, so each listener below captures its own
            // slot and not the last one made.
            for (int i = 0; i < gearSlotTypes.Length; ++i)
            {
                GameObject gearGO = this.m_gearButtonGroup.AddButtonReturnGameObject();

                if (gearGO != null)
                {
                    AirshipButton gearButton = gearGO.GetComponent<AirshipButton>();
                    GearSlotUI gearSlotUI = gearGO.GetComponent<GearSlotUI>();

                    gearSlotUI.equipSlot = gearSlotTypes[i];

                    // Focusing the slot that is already selected is ignored. Otherwise every
                    // re-focus would reset the selection and refresh the view again.
                    gearButton.onFocused.AddListener(() =>
                    {
                        if (gearSlotUI != this.selectedGearSlot)
                        {
                            this.state = EquipmentSectionState.SelectGear;
                            this.selectedGearSlot = gearSlotUI;
                        }
                    });

                    // Selecting with a joypad moves straight into the filtered inventory list.
                    gearButton.onSelectedJoypad.AddListener(() =>
                    {
                        this.state = EquipmentSectionState.SelectInventory;

                        TakeFocus();
                    });

                    // A click toggles: the first click opens inventory selection, and a second
                    // click on a slot while in SelectInventory returns to Unfocused without
                    // leaving the page.
                    gearButton.onSelectedClicked.AddListener(() =>
                    {
                        if (this.state != EquipmentSectionState.SelectInventory)
                        {
                            this.state = EquipmentSectionState.SelectInventory;
                        }
                        else
                        {
                            BackClickedFromGearSlots();
                        }
                    });

                    // Hovering a slot clears the focused inventory item, so the details fall back
                    // to the slot's equipped item.
                    gearButton.onHovering.AddListener(() =>
                    {
                        OnItemFocused(null);
                    });

                    this.m_gearSlots.Add(gearSlotUI);
                }
            }

            // Starts with the AllItems filter; ShouldFilterOutItem then narrows the list to the
            // selected slot's type.
            this.SetFilter(ItemFilter.AllItems);
            this.inventory = GameState.Instance.inventory;

            // Back works differently in the two groups. In the inventory it returns to the slots;
            // on the slots it leaves the page through CharacterPageUI.
            this.m_inventoryItemsGroup.AddInputCallback((int)RewiredConsts.Action.Back, UIKeyState.Pressed, BackFromInventorySelect);
            this.m_gearButtonGroup.AddInputCallback((int)RewiredConsts.Action.Back, UIKeyState.Pressed, BackFromGearSlots);
            this.m_gearButtonGroup.AddInputCallback((int)RewiredConsts.Action.Clear_Gear_Slot, UIKeyState.Pressed, ClearCurrentGearSlot);
            this.uiContainer.AddInputCallback((int)RewiredConsts.Action.Special_Menu_Option_2, UIKeyState.Pressed, SortOrderToggle);
            // Registered here and removed in OnDestroy under the same names and handlers.
            SimpleEventSystem.Instance.RegisterEventListener("characterUICharacterSelect", OnCharacterChanged);
            SimpleEventSystem.Instance.RegisterEventListener("onSlotUnequip", OnGearSlotUnequip);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Assigning sortType to itself runs the setter, so the sort label is refreshed each
            // time the section is shown.
            this.sortType = this.sortType;

            this.m_modelViewer.gameObject.SetActive(true);
            // Rebuilds the model and stats on the next Update, since the hero may have changed
            // while the section was hidden.
            this.MarkCharacterDirty();
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            this.m_modelViewer.gameObject.SetActive(false);
        }

        protected override void OnDestroy()
        {
            SimpleEventSystem.Instance.DeregisterEventListener("onSlotUnequip", OnGearSlotUnequip);
            SimpleEventSystem.Instance.DeregisterEventListener("characterUICharacterSelect", OnCharacterChanged);
            UIBehaviourSingleton<CharacterSectionEquipment>.DeregisterSingletonInstance(this);
            base.OnDestroy();
        }

        protected override void Update()
        {
            // Focus can move away through other UI without calling any Back handler, so each frame
            // checks and drops to Unfocused, which clears the selected slot.
            if (this.state != EquipmentSectionState.Unfocused && !this.uiContainer.ContainsCurrentFocus())
            {
                this.state = EquipmentSectionState.Unfocused;
            }

            // The unequip prompt shows only while focus is on the slot buttons and the selected
            // slot holds an item.
            this.m_unequipPrompt.SetActive(this.m_gearButtonGroup.ContainsCurrentFocus() && this.m_selectedGearSlot != null && this.m_selectedGearSlot.equippedItem != null);

            // The base inventory update runs only while a slot is selected. With no slot,
            // ShouldFilterOutItem would hide every item anyway.
            if (this.selectedGearSlot != null)
            {
                this.m_gearSelector.SetActive(true);
                base.Update();
            }
            else
            {
                this.m_gearSelector.SetActive(false);
            }

            // Done after the base update so this frame's equip or unequip changes are shown. The
            // flag is cleared only after the rebuild.
            if (this.m_isCharacterDirty)
            {
                UpdateCharacterVisual();
                this.m_isCharacterDirty = false;
            }
        }

        public override void TakeFocus()
        {
            // Coming in from Unfocused always starts on the slot buttons; an existing state is
            // kept, so focus goes back to where it was.
            if (this.state == EquipmentSectionState.Unfocused)
            {
                this.state = EquipmentSectionState.SelectGear;
            }

            switch (this.state)
            {
                case EquipmentSectionState.SelectGear:
                    this.m_gearButtonGroup.TakeFocus();
                    break;
                case EquipmentSectionState.SelectInventory:
                    this.m_inventoryItemsGroup.TakeFocus();
                    break;
            }
        }

        public void RegisterPageInputEvents(AirshipUIContainer container)
        {

        }

        public void DeegisterPageInputEvents(AirshipUIContainer container)
        {

        }

        /// <summary>
        /// Clears the focused item before leaving, so details and stats do not keep showing an item
        /// from this visit.
        /// </summary>
        private void BackFromGearSlots()
        {
            this.m_selectedItem = null;
            this.state = EquipmentSectionState.Unfocused;
            CharacterPageUI.Instance.OnBackPressed();
        }

        private void BackClickedFromGearSlots()
        {
            this.m_selectedItem = null;
            this.state = EquipmentSectionState.Unfocused;
        }

        /// <summary>
        /// Goes back to the slot buttons while keeping the selected slot, because state only clears
        /// the slot when it becomes Unfocused.
        /// </summary>
        private void BackFromInventorySelect()
        {
            this.m_selectedItem = null;
            this.state = EquipmentSectionState.SelectGear;
            this.UpdateSelection();

            this.TakeFocus();
        }

        /// <summary>
        /// Update is called directly so the model and stats rebuild now instead of next frame.
        /// OnItemFocused then re-applies the focused item against the new hero.
        /// </summary>
        private void OnCharacterChanged(GenericContainer data)
        {
            MarkCharacterDirty();
            MarkViewDirty();

            Update();
            OnItemFocused(this.m_selectedItem);
        }

        /// <summary>
        /// Acts only when the event's "slot" entry is one of this section's own slots. It selects
        /// that slot first, because ClearCurrentGearSlot works on the selected slot.
        /// </summary>
        private void OnGearSlotUnequip(GenericContainer data)
        {
            GearSlotUI gearSlotUI;

            if (data.Get("slot", out gearSlotUI) == true &&
                this.m_gearSlots.Contains(gearSlotUI) == true)
            {
                this.selectedGearSlot = gearSlotUI;
                ClearCurrentGearSlot();
            }
        }

        /// <summary>
        /// With no slot selected every item is hidden. With a slot selected, only items of that
        /// slot's type that the hero's record allows are shown.
        /// </summary>
        protected override bool ShouldFilterOutItem(ItemInstance item)
        {
            if (this.selectedGearSlot != null)
            {
                if (item.record.type != this.selectedGearSlot.equipSlot)
                {
                    return true;
                }

                // Check if the hero can't even use the item
                if (item.record.CanFighterEquip(this.selectedHero.record, 99) == false)
                {
                    return true;
                }

                return false;
            }

            return true;
        }

        protected override void PopulateItemUI(ItemInventoryUI iiui, ItemInstance itemInstance)
        {
            base.PopulateItemUI(iiui, itemInstance);

            // A null itemInstance is an empty list entry, which OnItemSelected treats as unequip.
            if (itemInstance != null)
            {
                // The item record, type IS gear but the hero can't equip it
                iiui.drawAsDisabled = (itemInstance.record.IsGear() == true && this.selectedHero != null && itemInstance.record.CanFighterEquip(this.selectedHero.record, this.selectedHero.level) == false);
            }
        }

        protected override void OnItemHovering(ItemInventoryUI item)
        {
            OnItemFocused(item);
        }

        /// <summary>
        /// Base handling records the focused item; UpdateSelection then shows it against the slot's
        /// equipped item and updates the stat changes.
        /// </summary>
        protected override void OnItemFocused(ItemInventoryUI item)
        {
            base.OnItemFocused(item);

            UpdateSelection();
        }

        /// <summary>
        /// An item entry tries to equip. An empty entry tries to unequip the selected slot's item.
        /// Either way the section then returns to the slot buttons.
        /// </summary>
        protected override void OnItemSelected(ItemInventoryUI item)
        {
            if (item.itemInstance != null)
            {
                if (EquipItem(item.itemInstance))
                {
                    item.button.PlaySound("item_equip");
                    item.button.PlaySound(item.itemInstance.record.itemSound);
                    item.button.sounds.ClearSoundForFrame();
                    MarkCharacterDirty();
                    MarkViewDirty();
                }
            }
            else
            {
                if (this.selectedGearSlot.equippedItem != null &&
                    this.selectedHero.AttemptToUnequip(this.selectedGearSlot.equippedItem))
                {
                    MarkCharacterDirty();
                    MarkViewDirty();
                    item.button.PlaySound("item_unequip");
                    item.button.sounds.ClearSoundForFrame();
                }
            }

            // Keeps the focused item only if the pointer is still over it. Otherwise details fall
            // back to the slot's equipped item.
            if(this.m_selectedItem == null || this.m_selectedItem.button.IsHovering()==false)
                this.m_selectedItem = null;

            this.m_inventoryItemsGroup.DeselectButtons();
            UpdateGearSlots();
            this.state = EquipmentSectionState.SelectGear;

            this.TakeFocus();
            UpdateSelection();
            this.m_gearButtonGroup.selectedButton.sounds.ClearSoundForFrame();
        }

        /// <summary>
        /// Three cases: a focused item is shown compared with the slot's equipped item; otherwise
        /// the slot's equipped item is shown alone; with no slot the panel is emptied. Stats are
        /// refreshed every time.
        /// </summary>
        private void UpdateSelection()
        {
            if (this.m_itemDetailsUI != null)
            {
                if (this.m_selectedItem != null &&
                    this.m_selectedItem.itemInstance != null)
                {
                    this.m_itemDetailsUI.data = this.m_selectedItem.itemInstance;

                    // Compare to the equipped item in this gear slot
                    this.m_itemDetailsUI.compareToItem = (this.selectedGearSlot != null && this.selectedGearSlot.equippedItem != null ? this.selectedGearSlot.equippedItem : null);

                    this.m_itemDetailsUI.heroCheckingItem = this.selectedHero;
                }
                else
                {
                    if (this.selectedGearSlot != null)
                    {
                        this.m_itemDetailsUI.data = (this.selectedGearSlot != null && this.selectedGearSlot.equippedItem != null ? this.selectedGearSlot.equippedItem : null);
                        this.m_itemDetailsUI.compareToItem = null;
                        this.m_itemDetailsUI.heroCheckingItem = null;
                    }
                    else
                    {
                        this.m_itemDetailsUI.data = null;
                        this.m_itemDetailsUI.data = null;
                        this.m_itemDetailsUI.compareToItem = null;
                        this.m_itemDetailsUI.heroCheckingItem = null;
                    }
                }
            }

            UpdateStats();
        }

        /// <summary>
        /// Removes the item from the inventory only after the hero accepts it. The result is true
        /// whenever the hero equipped it.
        /// </summary>
        private bool EquipItem(ItemInstance item)
        {
            FighterStats hero = CharacterPageUI.Instance.selectedHero;
            if (hero != null)
            {
                if (hero.AttemptToEquip(item))
                {
                    bool itemRemoved = this.inventory.RemoveItem(item);

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing, and plays no sound, unless a slot is selected, it holds an item and the
        /// hero agrees to unequip it.
        /// </summary>
        private void ClearCurrentGearSlot()
        {
            if (this.selectedGearSlot != null &&
                 this.selectedGearSlot.equippedItem != null &&
                 this.selectedHero.AttemptToUnequip(this.selectedGearSlot.equippedItem))
            {
                MarkCharacterDirty();
                MarkViewDirty();
                uiContainer.PlaySound("item_unequip");
            }
        }

        private void MarkCharacterDirty()
        {
            this.m_isCharacterDirty = true;
        }

        /// <summary>
        /// Runs at most once per frame from Update. The model is updated only when a hero exists
        /// and the global setting allows book player models.
        /// </summary>
        private void UpdateCharacterVisual()
        {
            // Update Model
            if (this.selectedHero != null &&
                GlobalVars.Instance.showBookUIPlayerModels == true)
            {
                this.m_modelViewer.UpdateModel(this.selectedHero);
            }

            UpdateStats();

            UpdateGearSlots();

            UpdateSelection();
        }

        /// <summary>
        /// Hides all rows, then fills them in a fixed order. Each row shows the current value and
        /// the change the focused item would make against what the hero has equipped for that
        /// item's type. With no hero, all rows stay hidden.
        /// </summary>
        private void UpdateStats()
        {
            ClearHeroStats();

            // Update Hero Stats
            if (this.selectedHero != null)
            {
                StatDelta itemDelta = null;
                ItemInstance item = (this.m_selectedItem != null ? this.m_selectedItem.itemInstance : null);
                ItemInstance equippedItem = (item != null ? this.selectedHero.GetEquipped(item.record.type) : null);
                // Figure out the delta first
                if (item != null &&
                    item.record.CanFighterEquip(this.selectedHero.record, 99))
                {
                    itemDelta = item.GetDeltaFromItem(equippedItem != null ? equippedItem : null);
                }

                // Health and mana show current/max with both rounded up, e.g. 41.2 of 80 shows as
                // "42/80".
                GrabNextHeroStatUI().Set(
                    Stats.GetStatLocString(Stats.StatType.Health),
                    string.Format("{0}/{1}",
                        Mathf.CeilToInt(this.selectedHero.health),
                        Mathf.CeilToInt(this.selectedHero.maxHealth)
                        ),
                    itemDelta != null ? itemDelta.health : 0
                    );

                GrabNextHeroStatUI().Set(
                    Stats.GetStatLocString(Stats.StatType.Mana),
                    string.Format("{0}/{1}",
                        Mathf.CeilToInt(this.selectedHero.blueMana),
                        Mathf.CeilToInt(this.selectedHero.maxBlueMana)
                        ),
                    itemDelta != null ? itemDelta.mana : 0
                    );


                // Stamina, attack and both defenses are scaled by display multipliers from
                // GlobalVars and then truncated to int; the changes are scaled the same way.
                GrabNextHeroStatUI().Set(
                    Stats.GetStatLocString(Stats.StatType.Stamina),
                    (int)(this.selectedHero.stamina * GlobalVars.Instance.stamDisplayMult),
                    itemDelta != null ? (int)(itemDelta.totalStamina * GlobalVars.Instance.stamDisplayMult) : 0);

                GrabNextHeroStatUI().Set(
                    Stats.GetStatLocString(Stats.StatType.Will),
                    (int)this.selectedHero.will,
                    itemDelta != null ? itemDelta.will : 0);


                GrabNextHeroStatUI().Set(
                    Stats.GetStatLocString(Stats.StatType.Attack),
                    (int)(this.selectedHero.attackPower * GlobalVars.Instance.apDisplayMult),
                    itemDelta != null ? (int)(itemDelta.totalAttackPower * GlobalVars.Instance.apDisplayMult) : 0);

                GrabNextHeroStatUI().Set(
                    Stats.GetStatLocString(Stats.StatType.PhysDefense),
                    (int)(this.selectedHero.physicalDefense * GlobalVars.Instance.defDisplayMult),
                    itemDelta != null ? (int)(itemDelta.totalPhysicalDefense * GlobalVars.Instance.defDisplayMult) : 0);

                GrabNextHeroStatUI().Set(
                    Stats.GetStatLocString(Stats.StatType.MagicDefense),
                    (int)(this.selectedHero.magicDefense * GlobalVars.Instance.defDisplayMult),
                    itemDelta != null ? (int)(itemDelta.totalMagicDefense * GlobalVars.Instance.defDisplayMult) : 0);


                // The crit chance is worked out for the current rating and for the rating plus the
                // item's crit, then divided by 100 into fractions. For example, 12 and 15 give
                // 0.12 with a change of 0.03.
                float critRating = this.selectedHero.CalculateCritRating();
                float totalCritRating = (itemDelta != null ? critRating + itemDelta.crit : critRating);
                float critPercent = this.selectedHero.CalculateCritPercentChance(critRating) / 100f;
                float totalCritPercent = this.selectedHero.CalculateCritPercentChance(totalCritRating) / 100f;
                float critMultDiff = totalCritPercent - critPercent;
                GrabNextHeroStatUI().SetPercent(
                    Stats.GetStatLocString(Stats.StatType.Crit),
                    critPercent,
                    critMultDiff,
                    (int)(critRating),
                    itemDelta != null ? itemDelta.crit : 0);

                float hasteRating = this.selectedHero.hasteRating;
                float totalHasteRating = (itemDelta != null ? hasteRating + itemDelta.haste : hasteRating);
                // The haste value is timeMultiplier minus 1; a multiplier of 0.9 shows as -0.1.
                // The total uses the same formula on the hero's rating plus the item's haste.
                float hasteValue = ((1f - this.selectedHero.timeMultiplier) * -1f);
                float totalHasteValue = ((1f - this.selectedHero.CalculateTimeMultiplier(totalHasteRating)) * -1f);
                float hasteValueDiff = totalHasteValue - hasteValue;
                GrabNextHeroStatUI().SetPercent(
                    Stats.GetStatLocString(Stats.StatType.Haste),
                    hasteValue,
                    hasteValueDiff,
                    (int)(this.selectedHero.hasteRating),
                    itemDelta != null ? itemDelta.haste : 0);

                float evadeRating = this.selectedHero.evadeRating;
                float totalEvadeRating = (itemDelta != null ? evadeRating + itemDelta.evade : evadeRating);
                float evadePercent = this.selectedHero.CalculateEvadePercentChance(evadeRating) / 100f;
                float totalEvadePercent = this.selectedHero.CalculateEvadePercentChance(totalEvadeRating) / 100f;
                float evadePercentDiff = totalEvadePercent - evadePercent;
                GrabNextHeroStatUI().SetPercent(
                    Stats.GetStatLocString(Stats.StatType.Evade),
                    evadePercent,
                    evadePercentDiff,
                    (int)(this.selectedHero.evadeRating),
                    itemDelta != null ? itemDelta.evade : 0);
            }
        }

        /// <summary>
        /// Pooled rows are hidden, not destroyed, and reused in order on the next fill.
        /// </summary>
        private void ClearHeroStats()
        {
            foreach (var uiObj in this.m_heroStatUIs)
            {
                uiObj.gameObject.SetActive(false);
            }

            this.m_currentHeroStatUIIndex = 0;
        }

        private HeroStatUI GrabNextHeroStatUI()
        {
            // Grows the pool with clones of the template under the same parent when the index
            // passes the end. Rows keep their order, so each stat stays in the same row across
            // refreshes.
            while (this.m_currentHeroStatUIIndex >= this.m_heroStatUIs.Count)
            {
                GameObject newUIGO = UnityEngine.Object.Instantiate<GameObject>(this.heroStatUITemplate, this.heroStatUITemplate.transform.parent, false);

                newUIGO.SetActive(true);
                var newUI = newUIGO.GetComponent<HeroStatUI>();

                this.m_heroStatUIs.Add(newUI);
            }

            var retUI = this.m_heroStatUIs[this.m_currentHeroStatUIIndex++];

            retUI.gameObject.SetActive(true);

            return retUI;
        }

        /// <summary>
        /// Hands the current hero to every slot, so each slot can show that hero's item. With no
        /// hero the slots keep their last hero.
        /// </summary>
        private void UpdateGearSlots()
        {
            if (this.selectedHero != null)
            {
                for (int i = 0; i < this.m_gearSlots.Count; ++i)
                {
                    var gearSlot = this.m_gearSlots[i];
                    gearSlot.heroStats = this.selectedHero;
                }
            }
        }

        /// <summary>
        /// Explicit interface members that pass straight through to the inherited uiContainer and
        /// visible.
        /// </summary>
        AirshipUIContainer ICharacterPageSection.uiContainer
        {
            get
            {
                return this.uiContainer;
            }
        }

        bool ICharacterPageSection.visible
        {
            get
            {
                return this.visible;
            }
            set
            {
                this.visible = value;
            }
        }
    }
}
