/*
 * Drives an inventory item picker with two modes. In plain selection, choosing an item reports it
 * and closes the panel. In use mode, only usable items are listed, game time is paused, and
 * choosing an item opens a row of hero slots to apply it to. A private state property is the hub:
 * its setter shows or hides the hero group, refreshes the hero slots, moves focus and clears
 * selections, and filtering, focus and click handling all branch on it. The party list is cached
 * from GameState on show and on "partyChanged" events, and it is used to grey out items and to
 * pick the targets for party-wide use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;

namespace BC
{
    public class UniversalItemSelectorUI : InventoryItemSelectorUI<UniversalItemSelectorUI>
    {
        /// <summary>
        /// Steps of the picker: SelectItem is plain mode, while SelectItemForUse and
        /// SelectHeroToUseItem are the two stages of use mode.
        /// </summary>
        private enum ItemSelectorState
        {
            SelectItem,

            SelectItemForUse,

            SelectHeroToUseItem
        }

        private ItemSelectorState m_state;

        /// <summary>
        /// The setter runs the full refresh below even when the value is unchanged, so reassigning
        /// the same state re-applies visuals and focus.
        /// </summary>
        private ItemSelectorState state
        {
            get { return m_state; }

            set
            {
                m_state = value;

                switch (state)
                {
                    // Hero slots are filled before the hero group is activated, so they appear
                    // with the current party and with the selected item's usability.
                    case ItemSelectorState.SelectHeroToUseItem:
                        UpdateHeroes();
                        break;
                }

                heroButtonGroup.gameObject.SetActive(m_state == ItemSelectorState.SelectHeroToUseItem);

                // Focus is taken after the activation change so the hero group can receive it in
                // the hero stage; TakeFocus routes focus by state.
                TakeFocus();

                // Clears any leftover highlight in whichever group now holds focus, for example
                // the hero button pressed during the last use.
                switch (state)
                {
                    case ItemSelectorState.SelectItem:
                        m_inventoryItemsGroup.DeselectButtons();
                        break;
                    case ItemSelectorState.SelectItemForUse:
                        m_inventoryItemsGroup.DeselectButtons();
                        break;
                    case ItemSelectorState.SelectHeroToUseItem:
                        heroButtonGroup.DeselectButtons();
                        break;
                }
            }
        }

        /// <summary>
        /// Highest rarity listed in plain selection mode; items above it are filtered out. The
        /// one-argument SetFilter resets it and the three-argument SetFilter sets it.
        /// </summary>
        private ItemRarity                          m_maxRarity = ItemRarity.Rarity4;
        /// <summary>
        /// When false, items that cannot be sold for gold are hidden in every state.
        /// </summary>
        private bool                                m_showUnsellable = true;
        private AirshipButtonGroup                  heroButtonGroup { get; set; }
        /// <summary>
        /// Hero slot widgets found by name in Awake, in slot-number order; slot i shows party hero
        /// i.
        /// </summary>
        private List<CharacterPageHeroSlotUI>       heroSlotUIs { get; set; }
        /// <summary>
        /// Cached party, used to grey out items and as the target list for party-wide use.
        /// </summary>
        private List<FighterStats>                  currentParty { get; set; }

        protected override void Awake()
        {
            UIBehaviourSingleton<UniversalItemSelectorUI>.RegisterSingletonInstance(this);

            base.Awake();

            UniversalItemSelectorUI instance = UIBehaviourSingleton<UniversalItemSelectorUI>.Instance;

            heroSlotUIs         = new List<CharacterPageHeroSlotUI>();

            // Collects children named "HeroSlotUI 1", "HeroSlotUI 2" and so on until a number is
            // missing. With slots 1-4 present, the search stops at 5 and leaves four slots; a gap
            // in the numbering ends the list early.
            for (int slotIndex = 1; ; ++slotIndex)
            {
                GameObject slotUIGO = MyExtensionMethods.FindChildByName(gameObject, string.Format("HeroSlotUI {0}", slotIndex), true);
                if (slotUIGO == null)
                {
                    break;
                }
                CharacterPageHeroSlotUI cpui = slotUIGO.GetComponent<CharacterPageHeroSlotUI>();
                heroSlotUIs.Add(cpui);
            }

            // The hero group is required here, because GetComponent is chained directly onto the
            // lookup.
            heroButtonGroup = MyExtensionMethods.FindChildByName(gameObject, "HeroSelectGroup", true).GetComponent<AirshipButtonGroup>();
        }

        protected override void Start()
        {
            base.Start();

            // Back while choosing a hero returns to the item list instead of closing the panel.
            heroButtonGroup.AddInputCallback(RewiredConsts.Action.Back, UIKeyState.Pressed, OnCancelSelectHero);

            // Hidden until the hero stage; from then on the state setter toggles it.
            heroButtonGroup.gameObject.SetActive(false);

            foreach (CharacterPageHeroSlotUI slot in heroSlotUIs)
            {
                // Each listener gets its own slot, so pressing slot n uses the item on the hero
                // shown in slot n.
                var capturedSlot = slot;
                slot.button.onSelected.AddListener(() => OnHeroUseItem(capturedSlot));
            }

            // Seeds the party cache before any partyChanged event arrives; the handler ignores its
            // argument, so passing null does not change the result.
            OnPartyChanged(null);

            // register for events
            SimpleEventSystem.Instance.RegisterEventListener("partyChanged", OnPartyChanged);

            // Reassigns the current state only to run the setter once, now that the hero group and
            // its listeners exist, and then starts hidden.
            state = state;
            Hide();
        }

        protected override void OnDestroy()
        {
            UIBehaviourSingleton<UniversalItemSelectorUI>.DeregisterSingletonInstance(this);

            inventory = null;
            
            SimpleEventSystem.Instance.DeregisterEventListener("partyChanged", OnPartyChanged);

            base.OnDestroy();
        }

        private void OnPartyChanged(GenericContainer data)
        {
            currentParty = GameState.Instance.GetPartyHeroes();
        }

        /// <summary>
        /// Plain mode: resets to SelectItem and refreshes the party so that greyed items match the
        /// party at opening time.
        /// </summary>
        public override void Show()
        {
            state = ItemSelectorState.SelectItem;
            currentParty = GameState.Instance.GetPartyHeroes();
            base.Show();       
        }

        /// <summary>
        /// Opens in use mode: restricts the list to consumables, enters the item stage and pauses
        /// the game, which Hide undoes.
        /// </summary>
        public void SelectItemToUse()
        {
			SetFilter(ItemFilter.Consumable);

            state = ItemSelectorState.SelectItemForUse;
            currentParty = GameState.Instance.GetPartyHeroes();

            base.Show();

            Slomo.Instance.SetPaused(true);
        }

        /// <summary>
        /// Unpausing is tied to the SelectItemForUse state, pairing with the pause set in
        /// SelectItemToUse.
        /// </summary>
        public override void Hide()
        {
            if( state == ItemSelectorState.SelectItemForUse )
            {
                Slomo.Instance.SetPaused(false);
            }

            base.Hide();
        }

        /// <summary>
        /// Takes base focus, then hands focus to the item grid or to the hero group depending on
        /// the stage.
        /// </summary>
        public override void TakeFocus()
        {

            base.TakeFocus();

            switch (state)
            {
                case ItemSelectorState.SelectItem:
                    m_inventoryItemsGroup.TakeFocus();
                    break;
                case ItemSelectorState.SelectItemForUse:
                    m_inventoryItemsGroup.TakeFocus();
                    break;
                case ItemSelectorState.SelectHeroToUseItem:
                    heroButtonGroup.TakeFocus();
                    break;
            }
        }

        /// <summary>
        /// Copies party heroes into slots by index and draws a slot disabled when the selected item
        /// cannot be used on that hero; m_selectedItem must be set. Party-wide items draw every
        /// filled slot as focused. Example: three heroes and four slots fill slots 0-2 and clear
        /// slot 3, and heroes beyond the slot count are not shown.
        /// </summary>
        private void UpdateHeroes()
        {
            List<FighterStats> partyHeroes = GameState.Instance.GetPartyHeroes();

            int i = 0;
            for (; i < partyHeroes.Count; ++i)
            {
                if (i < heroSlotUIs.Count)
                {
                    heroSlotUIs[i].heroStats = partyHeroes[i];

                    heroSlotUIs[i].button.drawAsDisabled    = !m_selectedItem.itemInstance.CanUseOnFighter(partyHeroes[i]);
                    heroSlotUIs[i].button.drawAsFocused     = m_selectedItem.itemInstance.record.useAffectsAllParty;
                }
            }
            // Continues from where the first loop stopped and empties the unused slots.
            for (; i < heroSlotUIs.Count; ++i)
            {
                heroSlotUIs[i].heroStats = null;
            }
        }

        /// <summary>
        /// Greys out items that are usable in principle but that no one in the cached party can use
        /// now; items with no use keep the base drawing.
        /// </summary>
        protected override void PopulateItemUI(ItemInventoryUI iiui, ItemInstance itemInstance)
        {
            base.PopulateItemUI(iiui, itemInstance);

            if( itemInstance != null )
            {
                iiui.drawAsDisabled = itemInstance.record.IsUsable() && !itemInstance.CanUse(currentParty);
            }
        }

        /// <summary>
        /// Shared selection handler for joypad and click input, branching on the stage.
        /// </summary>
        protected void InternalSelectItem(ItemInventoryUI item)
        {
            switch (state)
            {
                case ItemSelectorState.SelectItem:
                    {
                        // Calls the base version directly because this class's own override is
                        // empty.
                        base.OnItemSelected(item);
                        Hide();
                    }
                    break;
                case ItemSelectorState.SelectItemForUse:
                    {
                        // Only a filled, enabled entry advances to hero selection. An empty or
                        // greyed entry plays the cancel sound and is deselected so it can be
                        // pressed again.
                        if (item != null)
                        {
                            if (item.itemInstance != null && !item.drawAsDisabled)
                            {
                                state = ItemSelectorState.SelectHeroToUseItem;
                            }
                            else
                            {
                                item.button.sounds.PlayCancelSound();
                                item.selected = false;
                            }
                        }
                    }
                    break;
                case ItemSelectorState.SelectHeroToUseItem:
                    {
                        // In the hero stage, an item pick only refreshes the hero slots.
                        UpdateHeroes();
                    }
                    break;
            }
        }

        /// <summary>
        /// Left empty so that a selection is reported only through InternalSelectItem and
        /// OnCancelSelect, which call the base version directly.
        /// </summary>
        protected override void OnItemSelected(ItemInventoryUI item)
        {
        }

        protected override void OnItemJoypadSelected(ItemInventoryUI item)
        {
            InternalSelectItem(item);
        }

        /// <summary>
        /// Base click handling runs first. Clicking the item already chosen while choosing a hero
        /// backs out to the item list; any other click goes through InternalSelectItem.
        /// </summary>
        protected override void OnItemClickSelected(ItemInventoryUI item)
        {           
            base.OnItemClickSelected(item);

            if (state == ItemSelectorState.SelectHeroToUseItem && m_selectedItem == item)
            {
                state = ItemSelectorState.SelectItemForUse;
            }
            else
            {
                InternalSelectItem(item);
            }
        }

        /// <summary>
        /// Applies the selected item outside combat. Party-wide items target the whole cached party
        /// and animate every slot; other items target only the pressed slot's hero. On success the
        /// item entry and the hero slots are redrawn; otherwise the cancel sound plays.
        /// </summary>
        protected void OnHeroUseItem(CharacterPageHeroSlotUI cpui)
        {
            List<FighterStats> users = new List<FighterStats>();
            List<CharacterPageHeroSlotUI> slots = new List<CharacterPageHeroSlotUI>();

            if (m_selectedItem.itemInstance.record.useAffectsAllParty)
            {
                users.AddRange(currentParty);
                slots.AddRange(heroSlotUIs);
            }
            else
            {
                slots.Add(cpui);
                users.Add(cpui.heroStats);
            }

            if( m_selectedItem.itemInstance.CanUse(users) )
            {
                m_selectedItem.itemInstance.UseOutOfCombat(users);

                foreach (CharacterPageHeroSlotUI slot in slots)
                {
                    slot.PlayUse();
                }

                PopulateItemUI(m_selectedItem, m_selectedItem.itemInstance);

                UpdateHeroes();
            }
            else
            {
                cpui.button.sounds.PlayCancelSound();
            }

            // Deselects the pressed hero button in both outcomes so the same hero can be chosen
            // again.
            cpui.button.selected = false;
        }

        /// <summary>
        /// Cancelling the list reports a null selection and closes the panel.
        /// </summary>
        protected override void OnCancelSelect()
        {
            base.OnItemSelected( null );
            Hide();
        }

        /// <summary>
        /// Back in the hero stage passes the selected item to inventory.CleanupItem, then returns
        /// to the item stage, where the setter refocuses and deselects the item grid.
        /// </summary>
        protected void OnCancelSelectHero()
        {
            if (m_selectedItem != null)
            {
                inventory.CleanupItem(m_selectedItem.itemInstance);
            }

            state = ItemSelectorState.SelectItemForUse;
        }

		/// <summary>
		/// Any plain filter change lifts the rarity cap. The cast binds before the subtraction, so
		/// the cap becomes the enum value equal to the ItemRarity member count minus one; five
		/// members give 4.
		/// </summary>
		public override void SetFilter(ItemFilter newFilterType)
        {
			base.SetFilter(newFilterType);

            m_maxRarity = (ItemRarity)Enum.GetValues( typeof( ItemRarity ) ).Length - 1;
        }

        /// <summary>
        /// Sets the filter first, because the one-argument overload resets the cap, and then
        /// applies the given cap and the unsellable flag.
        /// </summary>
        public void SetFilter(ItemFilter newFilterType, ItemRarity maxRarity, bool showUnsellable = true)
        {
            SetFilter(newFilterType);

            m_maxRarity = maxRarity;
            m_showUnsellable = showUnsellable;
        }

        /// <summary>
        /// Unsellable items are dropped first in any stage when they are hidden. Plain mode then
        /// drops items above the rarity cap, and use mode drops items that cannot be used; the hero
        /// stage and every item that passes fall through to the base filter.
        /// </summary>
        protected override bool ShouldFilterOutItem(ItemInstance item)
        {
            if( !m_showUnsellable && !item.CanSell( Inventory.Currency.Gold, false ) )
            {
                return true;
            }

            switch( state )
            {
                case ItemSelectorState.SelectItem:
                {
                    if( item.rarity > m_maxRarity )
                    {
                        return true;
                    }
                }
                break;
                case ItemSelectorState.SelectItemForUse:
                {
                    if(!item.CanUse() )
                    {
                        return true;
                    }
                }
                break;
            }           
            return base.ShouldFilterOutItem(item);
        }

        /// <summary>
        /// On every frame this component updates, input is limited to the default and UI schemes.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            InputSchemeManager.Instance.SuppressAllSchemesExcept( InputSchemeType.Default | InputSchemeType.UI );
        }
    }
}
