/*
 * Tracks which item filter is selected among child buttons named "ItemFilterButtonUI 1",
 * "ItemFilterButtonUI 2", and so on. Awake collects the active ones and routes each button's
 * selection through OnButtonToggle. OnButtonToggle raises onSelect only when the filter actually
 * changes. A selection requested before Awake is queued and applied at the end of Awake.
 * OnlyShowTheseFilters narrows the selectable buttons and falls back to the first one when the
 * current filter drops out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using BC;

/// <summary>
/// Shows the currently-selected item filter button, and controls which
/// filter buttons are available for selection.
/// </summary>
public class ItemFiltersUI : UIBehaviour
{
    [Serializable]
    public class SelectEvent : UnityEvent<ItemFilter> { }

    /// <summary>
    /// Both lookups share the "ItemType/" key prefix followed by the enum member's name.
    /// </summary>
    public static string GetLocalizedNameForItemType(ItemRecord.Type itemType)
    {
        return Localization.Instance.Get(string.Format("ItemType/{0}", itemType.ToString()));
    }

    public static string GetLocalizedNameForFilterType(ItemFilter filterType)
    {
        return Localization.Instance.Get(string.Format("ItemType/{0}", filterType.ToString()));
    }

    public SelectEvent onSelect = new SelectEvent();

    /// <summary>
    /// -1 means no queued selection; any other value is an index applied once the buttons exist.
    /// </summary>
    private int m_queuedSelectedIndex = -1;

    protected override void Awake()
    {
        base.Awake();

        allFilterButtons = new List<ItemFilterButtonUI>();
        activeFilterButtons = new List<ItemFilterButtonUI>();
        int buttonNumber = 1;
        while (true)
        {
            // Numbering stops at the first missing name. Inactive buttons are skipped but still
            // consume a number.
            GameObject go = gameObject.FindChildByName(string.Format("ItemFilterButtonUI {0}", buttonNumber++));
            if (go == null)
            {
                break;
            }
            if (go.activeSelf)
            {
                ItemFilterButtonUI filterButton = go.GetComponent<ItemFilterButtonUI>();
                filterButton.Init();
                allFilterButtons.Add(filterButton);
                activeFilterButtons.Add(filterButton);
                filterButton.button.onSelected.AddListener(() =>
                {
                    OnButtonToggle(filterButton);
                });
            }
        }

        if (m_queuedSelectedIndex >= 0)
        {
            SelectFilterByIndex(m_queuedSelectedIndex);
            m_queuedSelectedIndex = -1;
        }
    }

    private List<ItemFilterButtonUI> allFilterButtons;
    private List<ItemFilterButtonUI> activeFilterButtons;

    private ItemFilter m_selectedFilter = default(ItemFilter);
    public ItemFilter selectedFilter
    {
        get
        {
            return m_selectedFilter;
        }
        set
        {
            // The field is assigned before the button is selected, so an OnButtonToggle that
            // follows for the same filter sees no change and does not raise onSelect.
            m_selectedFilter = value;
            if (activeFilterButtons != null)
            {
                ItemFilterButtonUI filterButton = activeFilterButtons.Find((ItemFilterButtonUI btn) => { return btn.filterType == value; });
                if (filterButton != null)
                {
                    filterButton.selected = true;
                }
            }
        }
    }

    private void OnButtonToggle(ItemFilterButtonUI filterUI)
    {
        if (m_selectedFilter != filterUI.filterType)
        {
            m_selectedFilter = filterUI.filterType;
            onSelect.Invoke(this.selectedFilter);
        }
    }

    public void DefaultFilter()
    {
        SelectFilterByIndex(0);
    }

    public ItemFilter GetDefaultFilter()
    {
        if (activeFilterButtons != null)
        {
            // Returns the first active button's filter, or AllItems when Awake has not run yet.
            return activeFilterButtons[0].filterType;
        }
        else
        {
            return ItemFilter.AllItems;
        }
    }

    public void SelectFilterByIndex(int index)
    {
        if (activeFilterButtons != null)
        {
            // The toggle runs first, so onSelect fires if the filter changed, and then the button
            // is marked selected.
            OnButtonToggle(activeFilterButtons[index]);
            activeFilterButtons[index].selected = true;
        }
        else
        {
            m_queuedSelectedIndex = index;
        }
    }

    private int GetSelectedFilterIndex()
    {
        return activeFilterButtons.FindIndex((ItemFilterButtonUI btn) => { return btn.filterType == m_selectedFilter; });
    }

    public void DeselectButtons()
    {
        foreach (ItemFilterButtonUI btn in activeFilterButtons)
        {
            btn.selected = false;
        }
    }

    public void OnlyShowTheseFilters(List<ItemFilter> filters, bool resetSelected = false)
    {
        // Rebuilds the active list in the original button order, keeping the first-button default
        // consistent.
        activeFilterButtons.Clear();
        bool isSelectedStillActive = false;
        for (int i = 0; i < allFilterButtons.Count; i++)
        {
            bool active = filters.Contains(allFilterButtons[i].filterType);
            allFilterButtons[i].gameObject.SetActive(active);
            if (active)
            {
                if (allFilterButtons[i].filterType == selectedFilter)
                {
                    isSelectedStillActive = true;
                }
                activeFilterButtons.Add(allFilterButtons[i]);
            }
        }

        // Falls back to the first shown filter when the current one was hidden or a reset is
        // requested.
        if (!isSelectedStillActive || resetSelected)
        {
            this.DeselectButtons();
            this.DefaultFilter();
        }
    }

    public void SelectFilterByDelta(int delta)
    {
        int currentIndex = GetSelectedFilterIndex();
        // C#'s % keeps the sign, so the loop wraps negatives. With 4 buttons, index 0 and delta -1
        // give -1, which becomes 3. If no button matches, the index is -1 and delta +1 lands on 0.
        // Only the button is selected here; any onSelect comes through its listener.
        int desiredFilterIndex = (currentIndex + delta) % activeFilterButtons.Count;
        while (desiredFilterIndex < 0)
        {
            desiredFilterIndex += activeFilterButtons.Count;
        }
        activeFilterButtons[desiredFilterIndex].selected = true;
    }
}
