/*
 * Shows an inventory as a grid of reusable item buttons, filtered by item category and sorted by a
 * chosen order, and is meant to be subclassed per screen. Changes are not applied at once.
 * Inventory changes (through the inventory's onChanged event), filter changes and sort changes
 * only set dirty flags, and Update applies them once per frame. The inventory flag rebuilds the
 * set of filters offered, and the view flag rebuilds the filtered list and then refills the
 * buttons. Per-item context menus take their choices from subclasses, and a cancel listener stays
 * registered while a menu is open.
 */
using BC;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BC
{
    public class InventoryUIBase<T> : UIBehaviourSingleton<T> where T : UIBehaviour
    {
        /// <summary>
        /// SortOrderToggle steps through these values in declaration order and wraps around, so
        /// reordering them changes that cycle.
        /// </summary>
        public enum InventorySortType
        {
            Recent,
            LevelDescending,
            LevelAscending,
            TypeDescending,
            TypeAscending,
        }

        [SerializeField]
        protected AirshipButtonGroup m_inventoryItemsGroup;
        [SerializeField]
        protected ItemFiltersUI m_itemFiltersUI;
        [SerializeField]
        protected TMPro.TextMeshProUGUI m_filterLabel;
        [SerializeField]
        protected ContextMenuUI m_contextMenu;
        /// <summary>
        /// The product of min rows and row size is the number of slots kept visible even when few
        /// items match. Row size is also the step that larger slot counts are rounded up to.
        /// </summary>
        [SerializeField]
        protected int m_inventoryMinRows = 7;
        [SerializeField]
        protected int m_inventoryRowSize = 1;

        protected bool m_contextMenuShown;
        protected bool m_initialized;
        /// <summary>
        /// Set when the inventory contents change. Update rebuilds the offered filter categories
        /// and then clears it.
        /// </summary>
        protected bool m_isInventoryDirty;
        /// <summary>
        /// Passed to the filter UI on the next filter rebuild, then cleared by Update, so a reset
        /// request applies to one rebuild only.
        /// </summary>
        protected bool m_resetSelectedFilter;
        /// <summary>
        /// Any number of filter, sort or inventory changes in one frame lead to a single rebuild in
        /// Update.
        /// </summary>
        protected bool m_isListViewDirty;

        protected ItemInventoryUI m_selectedItem;

        protected ItemFilter m_filterType = ItemFilter.Weapon;
        protected bool m_showBuybackFilter = false;

        /// <summary>
        /// Items that pass the current filter, in display order. Entry i is shown in
        /// itemInventoryUIs[i].
        /// </summary>
        protected List<ItemInstance> filteredItemList;
        /// <summary>
        /// Pool of button slots. Slots are only ever added, never removed, and unused ones are
        /// blanked or hidden.
        /// </summary>
        protected List<ItemInventoryUI> itemInventoryUIs;

        protected InventorySortType m_sortType;
        private Inventory m_inventory;

        public bool contextMenuShown
        {
            get { return this.m_contextMenuShown; }
        }

        public AirshipUIContainer uiContainer { get; protected set; }

        /// <summary>
        /// Setting the sort order only marks the view dirty, so the new order appears on the next
        /// Update.
        /// </summary>
        public virtual InventorySortType sortType
        {
            get { return m_sortType; }
            set
            {
                this.m_sortType = value;
                this.MarkViewDirty();
            }
        }

        public virtual Inventory inventory
        {
            get { return this.m_inventory; }
            // Moves the onChanged listener from the old inventory to the new one, so the old
            // inventory can no longer mark this panel dirty. Setting null, as OnDestroy does, only
            // unsubscribes. The dirty mark is harmless when null, because the rebuild methods
            // return early without an inventory.
            protected set
            {
                if (this.m_inventory != null)
                {
                    this.m_inventory.onChanged.RemoveListener(this.MarkInventoryDirty);
                }

                this.m_inventory = value;

                if (this.m_inventory != null)
                {
                    this.m_inventory.onChanged.AddListener(this.MarkInventoryDirty);
                }

                this.MarkInventoryDirty();
            }
        }

        public bool visible
        {
            get { return gameObject.activeSelf; }
            set { gameObject.SetActive(value); }
        }

        /// <summary>
        /// The lists and container are created here because Unity runs Awake before OnEnable and
        /// Start, both of which can reach Update.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            filteredItemList = new List<ItemInstance>();
            itemInventoryUIs = new List<ItemInventoryUI>();

            uiContainer = GetComponent<AirshipUIContainer>();
        }

        /// <summary>
        /// Filter wiring and the input callbacks are set up only when a filters UI is assigned.
        /// m_initialized is set last so that OnEnable forces an immediate Update only on later
        /// enables.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            if (m_itemFiltersUI != null)
            {
                m_itemFiltersUI.onSelect.AddListener(OnFilterChanged);
                uiContainer.AddInputCallback(59, UIKeyState.Pressed, FilterMoveLeft);
                uiContainer.AddInputCallback(60, UIKeyState.Pressed, FilterMoveRight);
            }

            m_initialized = true;
        }

        /// <summary>
        /// On a re-enable, Update is called directly so that the list is rebuilt before the panel
        /// is drawn, rather than one frame late. On the first enable Start has not yet run, so this
        /// is skipped.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            ResetOnEnable();

            if (m_initialized)
            {
                Update();
            }
        }

        /// <summary>
        /// Each time the panel opens, the filter returns to the filter UI's default, or to all
        /// items, and a rebuild is forced even if the filter is unchanged. The reset request takes
        /// effect the next time the inventory flag is processed.
        /// </summary>
        protected virtual void ResetOnEnable()
        {
            if (m_itemFiltersUI != null)
            {
                m_resetSelectedFilter = true;
                SetFilter(m_itemFiltersUI.GetDefaultFilter());
            }
            else
            {
                SetFilter(ItemFilter.AllItems);
            }

            MarkViewDirty();
        }

        /// <summary>
        /// Removing the cancel listener here stops a cancel event from being handled while the
        /// panel is hidden.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();

            SimpleEventSystem.Instance.DeregisterEventListener("contextMenuCancel", OnCancelContextMenu);

            if (m_contextMenuShown)
                m_contextMenu.Reset();
        }

        protected override void OnDestroy()
        {
            // Clearing through the property unsubscribes from the inventory's onChanged before the
            // object is destroyed.
            this.inventory = null;

            base.OnDestroy();
        }

        /// <summary>
        /// A change in inventory contents always implies a list rebuild as well.
        /// </summary>
        public void MarkInventoryDirty()
        {
            this.m_isInventoryDirty = true;
            this.MarkViewDirty();
        }

        public void MarkViewDirty()
        {
            this.m_isListViewDirty = true;
        }

        /// <summary>
        /// Goes through the same path as a selection made in the filter UI, then mirrors the value
        /// back so the UI shows it.
        /// </summary>
        public virtual void SetFilter(ItemFilter newFilterType)
        {
            OnFilterChanged(newFilterType);

            if (m_itemFiltersUI != null)
                m_itemFiltersUI.selectedFilter = newFilterType;
        }

        /// <summary>
        /// A repeated selection of the current filter causes no rebuild.
        /// </summary>
        protected virtual void OnFilterChanged(ItemFilter newFilterType)
        {
            if (newFilterType != m_filterType)
            {
                m_filterType = newFilterType;
                MarkViewDirty();
            }
        }

        /// <summary>
        /// The base version only drops the cancel listener, because a choice ends the menu. A
        /// cancel also arrives here, with null data.
        /// </summary>
        protected virtual void OnContextMenuChoice(object data = null)
        {
            SimpleEventSystem.Instance.DeregisterEventListener("contextMenuCancel", OnCancelContextMenu);
        }

        /// <summary>
        /// Cancel closes the menu, reports a null choice and returns input focus to the item grid.
        /// </summary>
        protected virtual void OnCancelContextMenu(GenericContainer data)
        {
            SimpleEventSystem.Instance.DeregisterEventListener("contextMenuCancel", OnCancelContextMenu);

            m_contextMenu.Reset();
            m_contextMenuShown = false;

            OnContextMenuChoice(null);
            m_inventoryItemsGroup.TakeFocus();
        }

        /// <summary>
        /// Returning null means the base class never opens a menu; choices come from subclass
        /// overrides.
        /// </summary>
        protected virtual List<ContextMenuChoice> GetChoicesForContextMenu(ItemInventoryUI iiui)
        {
            return null;
        }

        protected virtual void PositionContextMenuOnItem(ItemInventoryUI iiui)
        {
            m_contextMenu.Show(iiui.gameObject, OnContextMenuChoice, true);
        }

        /// <summary>
        /// The item is recorded as selected even when no menu opens. A menu opens only for a slot
        /// that holds an item and only when the choices are non-null. The cancel listener is
        /// registered before the menu is shown.
        /// </summary>
        protected void OpenContextMenuForItem(ItemInventoryUI iiui)
        {
            m_selectedItem = iiui;

            ItemInstance itemInstance = iiui.itemInstance;

            if (itemInstance != null)
            {
                List<ContextMenuChoice> choices = GetChoicesForContextMenu(iiui);

                if (choices != null)
                {
                    SimpleEventSystem.Instance.RegisterEventListener("contextMenuCancel", OnCancelContextMenu);
                    m_contextMenu.Reset();

                    foreach (ContextMenuChoice choice in choices)
                    {
                        m_contextMenu.AddChoice(choice.m_text, choice.m_data);
                    }

                    PositionContextMenuOnItem(iiui);
                    m_contextMenuShown = true;
                }
            }
        }

        protected virtual void OnItemFocused(ItemInventoryUI item)
        {
            m_selectedItem = item;
        }

        protected virtual void OnItemHovering(ItemInventoryUI item)
        {
        }

        protected virtual void OnItemSelected(ItemInventoryUI item)
        {
        }

        protected virtual void OnItemClickSelected(ItemInventoryUI item)
        {
        }

        protected virtual void OnItemJoypadSelected(ItemInventoryUI item)
        {
        }

        protected virtual void OnItemRightClicked(ItemInventoryUI item)
        {
        }

        /// <summary>
        /// Runs once per new slot. Each lambda captures its own iiui, so every button reports its
        /// own slot to the item hooks. A slot stays invalid until it is populated.
        /// </summary>
        protected virtual void CreateItemInventoryUI(ItemInventoryUI iiui)
        {
            AirshipButton itemButton = iiui.gameObject.GetComponent<AirshipButton>();

            iiui.valid = false;

            itemButton.onHovering.AddListener(() => { OnItemHovering(iiui); });
            itemButton.onFocused.AddListener(() => { OnItemFocused(iiui); });
            itemButton.onSelected.AddListener(() => { OnItemSelected(iiui); });
            itemButton.onSelectedClicked.AddListener(() => { OnItemClickSelected(iiui); });
            itemButton.onSelectedJoypad.AddListener(() => { OnItemJoypadSelected(iiui); });
            itemButton.onRightClick.AddListener(() => { OnItemRightClicked(iiui); });
        }

        /// <summary>
        /// Example: with 2 min rows of 4, the minimum is 8. A request for 10 exceeds it and rounds
        /// up to the next multiple of 4, which is 12. A request for 5 uses 8. Slots are only added,
        /// never trimmed.
        /// </summary>
        private void PrePopulateItemSlots(int minNumber)
        {
            if(m_inventoryMinRows * m_inventoryRowSize < minNumber)
            {
                while (minNumber % m_inventoryRowSize != 0)
                    minNumber++;
            }
            else
            {
                minNumber = m_inventoryMinRows * m_inventoryRowSize;
            }

            while (itemInventoryUIs.Count < minNumber)
            {
                GameObject itemButtonGO = m_inventoryItemsGroup.AddButtonReturnGameObject(null);

                if (itemButtonGO != null)
                {
                    ItemInventoryUI iiui = itemButtonGO.GetComponent<ItemInventoryUI>();
                    CreateItemInventoryUI(iiui);
                    itemInventoryUIs.Add(iiui);
                }
            }
        }

        /// <summary>
        /// Example: LevelDescending (1) becomes 2, LevelAscending. TypeAscending (4) wraps to 0,
        /// Recent.
        /// </summary>
        protected virtual void SortOrderToggle()
        {
            int sortTypeInt = (int)sortType;
            System.Array allSortTypes = System.Enum.GetValues(typeof(InventorySortType));
            sortTypeInt = (sortTypeInt + 1) % allSortTypes.Length;
            this.sortType = (InventorySortType)sortTypeInt;
        }

        /// <summary>
        /// Registered in Start as an input callback. It steps the filter UI one entry back and
        /// plays a sound.
        /// </summary>
        protected virtual void FilterMoveLeft()
        {
            if (m_itemFiltersUI != null)
            {
                m_itemFiltersUI.SelectFilterByDelta(-1);
                uiContainer.PlaySound("button_sub");
            }
        }

        protected virtual void FilterMoveRight()
        {
            if (m_itemFiltersUI != null)
            {
                m_itemFiltersUI.SelectFilterByDelta(1);
                uiContainer.PlaySound("button_sub");
            }
        }

        /// <summary>
        /// AllItems lets every item through. For any other filter, the category of the item
        /// record's type must match exactly.
        /// </summary>
        protected virtual bool ShouldFilterOutItem(ItemInstance item)
        {
            if (m_filterType != ItemFilter.AllItems)
            {
                ItemFilter itemCategory = ItemRecord.GetFilterCategoryForType(item.record.type);
                return itemCategory != m_filterType;
            }
            return false;
        }

        /// <summary>
        /// Comparer for List.Sort. The chosen key decides the order first, and the other key breaks
        /// ties in the same direction. Recent is never sorted because UpdateFilteredList reverses
        /// the list instead.
        /// </summary>
        protected virtual int SortFilteredItems(ItemInstance a, ItemInstance b)
        {
            int diff = 0;

            switch (sortType)
            {
                case InventorySortType.LevelDescending:
                    diff = ItemInstance.CompareByLevel(a, b, true);
                    if (diff == 0)
                    {
                        diff = ItemRecord.CompareByType(a.record, b.record, true);
                    }
                    break;

                case InventorySortType.LevelAscending:
                    diff = ItemInstance.CompareByLevel(a, b, false);
                    if (diff == 0)
                    {
                        diff = ItemRecord.CompareByType(a.record, b.record, false);
                    }
                    break;

                case InventorySortType.TypeDescending:
                    diff = ItemRecord.CompareByType(a.record, b.record, true);
                    if (diff == 0)
                    {
                        diff = ItemInstance.CompareByLevel(a, b, true);
                    }
                    break;

                case InventorySortType.TypeAscending:
                    diff = ItemRecord.CompareByType(a.record, b.record, false);
                    if (diff == 0)
                    {
                        diff = ItemInstance.CompareByLevel(a, b, false);
                    }
                    break;

                case InventorySortType.Recent:
                    diff = -1;
                    break;
            }

            return diff;
        }

        /// <summary>
        /// Offers only the categories actually present in the inventory. AllItems is added only
        /// when more than one category exists, so an inventory with one category shows just that
        /// category. Buyback is appended when enabled.
        /// </summary>
        protected virtual void UpdateFiltersFromInventory()
        {
            if (m_itemFiltersUI != null && inventory != null)
            {
                List<ItemFilter> uniqueCategories = new List<ItemFilter>();

                ItemFilter itemCategory;

                foreach (ItemInstance item in inventory.items)
                {
                    itemCategory = ItemRecord.GetFilterCategoryForType(item.record.type);

                    if (!uniqueCategories.Contains(itemCategory))
                    {
                        uniqueCategories.Add(itemCategory);
                    }
                }

                if (uniqueCategories.Count > 1 && !uniqueCategories.Contains(ItemFilter.AllItems))
                {
                    uniqueCategories.Add(ItemFilter.AllItems);
                }

                if (m_showBuybackFilter)
                {
                    uniqueCategories.Add(ItemFilter.Buyback);
                }

                m_itemFiltersUI.OnlyShowTheseFilters(uniqueCategories, m_resetSelectedFilter);
            }
        }

        /// <summary>
        /// Filtering keeps the inventory's order, which only matters for Recent. List.Sort is not
        /// stable, so items that compare equal may appear in either order.
        /// </summary>
        protected virtual void UpdateFilteredList()
        {
            if (inventory == null) return;

            this.filteredItemList.Clear();

            foreach (ItemInstance item in inventory.items)
            {
                if (ShouldFilterOutItem(item))
                {
                    continue;
                }

                this.filteredItemList.Add(item);
            }

            if (sortType == InventorySortType.Recent)
            {
                this.filteredItemList.Reverse(); // Recently acquired items are stored at the end of the array.
            }
            else
            {
                this.filteredItemList.Sort(SortFilteredItems);
            }
        }

        /// <summary>
        /// A slot counts as valid only when it holds an item. UpdateInventoryVisual makes one
        /// exception for the empty-list entry.
        /// </summary>
        protected virtual void PopulateItemUI(ItemInventoryUI iiui, ItemInstance itemInstance)
        {
            iiui.itemInstance = itemInstance;
            iiui.valid = itemInstance != null;
        }

        /// <summary>
        /// Example with a 7x1 grid and 3 matches: slots 0 to 2 show items, slots 3 to 6 are shown
        /// empty, and any pooled slots beyond 7 are hidden. Mathf.Max with 1 guarantees that slot 0
        /// exists for the empty-list entry.
        /// </summary>
        protected virtual void UpdateInventoryVisual()
        {
            if (inventory == null) return;

            if (m_filterLabel != null)
            {
                m_filterLabel.SetText(ItemFiltersUI.GetLocalizedNameForFilterType(m_filterType).ToUpper());
            }

            PrePopulateItemSlots(Mathf.Max(filteredItemList.Count, 1));

            int numItemsForMinGridRows = m_inventoryMinRows * m_inventoryRowSize;

            int itemIndex = 0;

            for (; itemIndex < filteredItemList.Count; itemIndex++)
            {
                ItemInstance item = filteredItemList[itemIndex];
                ItemInventoryUI itemButton = itemInventoryUIs[itemIndex];

                PopulateItemUI(itemButton, item);
                itemButton.gameObject.SetActive(true);
            }

            if (itemIndex == 0)
            {
                ItemInventoryUI iiui = itemInventoryUIs[itemIndex++]; //Display a "no items found" button.
                iiui.itemInstance = null;
                iiui.valid = true;
            }

            for (; itemIndex < itemInventoryUIs.Count; itemIndex++)
            {
                ItemInventoryUI itemButton = itemInventoryUIs[itemIndex];
                PopulateItemUI(itemButton, null);
                // Hiding slots past the minimum grid lets the grid shrink after a shorter list,
                // but never below the minimum number of rows.
                itemButton.gameObject.SetActive(itemIndex < numItemsForMinGridRows);
            }

            m_inventoryItemsGroup.ScrollImmediately();
        }

        /// <summary>
        /// The inventory flag is handled first so that the offered filters match the current
        /// contents before the list is rebuilt. The focus hook runs again because the focused slot
        /// may now hold a different item.
        /// </summary>
        protected virtual void Update()
        {
            if (m_isInventoryDirty)
            {
                UpdateFiltersFromInventory();
                m_isInventoryDirty = false;
                m_resetSelectedFilter = false;
            }

            if (m_isListViewDirty)
            {
                UpdateFilteredList();
                UpdateInventoryVisual();

                if (m_selectedItem != null && m_selectedItem.button.IsFocused())
                    OnItemFocused(m_selectedItem);

                m_isListViewDirty = false;
            }
        }

        public virtual void TakeFocus()
        {
            uiContainer.TakeFocus();
        }
    }

}
