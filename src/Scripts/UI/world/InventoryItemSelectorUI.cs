using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BC
{
    /// <summary>
    /// Base of the screens that let the player pick one item of the party inventory (UniversalItemSelectorUI,
    /// CraftingItemSelectorUI): Show opens it on the inventory with the filter set before (SetFilter, or FilterById
    /// for one item record), selecting an item fires onItemSelected with it, cancelling fires it with null.
    /// </summary>
    public class InventoryItemSelectorUI<T> : InventoryUIBase<T> where T : UIBehaviour
    {
        public class ItemSelectedEvent : UnityEvent<ItemInstance> { }

        [HideInInspector]
        public ItemSelectedEvent onItemSelected = new ItemSelectedEvent();

        private string m_filterItemId;

        protected override void Start()
        {
            base.Start();

            if (uiContainer != null)
            {
                uiContainer.AddInputCallback(RewiredConsts.Action.Back, UIKeyState.Pressed, OnCancelSelect);
            }
        }

        public virtual void Show()
        {
            inventory = GameState.Instance.inventory;

            gameObject.SetActive(true);

            MarkInventoryDirty();
            TakeFocus();
        }

        public virtual void Hide()
        {
            if (m_contextMenuShown && m_contextMenu != null)
            {
                m_contextMenu.Reset();
                m_contextMenuShown = false;
            }

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Only items of this item record are offered.
        /// </summary>
        public void FilterById(string itemId)
        {
            SetFilter(ItemFilter.AllItems);

            m_filterItemId = itemId;
            MarkViewDirty();
        }

        public override void SetFilter(ItemFilter newFilterType)
        {
            m_filterItemId = null;

            base.SetFilter(newFilterType);
            MarkViewDirty();
        }

        protected override void ResetOnEnable()
        {
            // the filter is chosen by the caller before Show, so opening keeps it
            MarkViewDirty();
        }

        protected override bool ShouldFilterOutItem(ItemInstance item)
        {
            if (!string.IsNullOrEmpty(m_filterItemId))
            {
                return item.record.id != m_filterItemId;
            }

            return base.ShouldFilterOutItem(item);
        }

        protected override void OnItemSelected(ItemInventoryUI item)
        {
            onItemSelected.Invoke(item != null ? item.itemInstance : null);
        }

        protected virtual void OnCancelSelect()
        {
            onItemSelected.Invoke(null);
        }
    }
}
