using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BC
{
    /// <summary>
    /// The inventory page of the big book: the party inventory with its item filters. GoBrowsing returns it to plain
    /// browsing (after it was opened to pick or show the gear for a slot of the character page).
    /// </summary>
    public class InventoryUI : InventoryUIBase<InventoryUI>
    {
        protected override void Awake()
        {
            base.Awake();

            RegisterSingletonInstance(this);
        }

        protected override void OnDestroy()
        {
            DeregisterSingletonInstance(this);

            base.OnDestroy();
        }

        protected override void OnEnable()
        {
            inventory = GameState.Instance.inventory;

            base.OnEnable();
        }

        /// <summary>
        /// Back to browsing the whole inventory: closes the item context menu, clears the selection and shows the
        /// default filter again.
        /// </summary>
        public void GoBrowsing()
        {
            if (m_contextMenuShown && m_contextMenu != null)
            {
                m_contextMenu.Reset();
                m_contextMenuShown = false;
            }

            m_selectedItem = null;
            if (m_inventoryItemsGroup != null)
            {
                m_inventoryItemsGroup.DeselectButtons();
            }

            if (m_itemFiltersUI != null)
            {
                m_resetSelectedFilter = true;
                SetFilter(m_itemFiltersUI.GetDefaultFilter());
            }
            else
            {
                SetFilter(ItemFilter.AllItems);
            }

            MarkInventoryDirty();
        }

        public void PopulateBookLabels(UnityAction backCallback)
        {
            BigBookUI bigBook = UIBehaviourSingleton<BigBookUI>.Instance;

            bigBook.ClearBookLabels();
            bigBook.AddBookLabel(RewiredConsts.Action.Back, "BookUI/CloseBook", backCallback, false);
            bigBook.AddBookLabel(RewiredConsts.Action.Select, "BookUI/Select", null, false);
        }
    }
}
