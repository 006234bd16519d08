/*
 * Default buy screen that builds its filter bar from the item categories found in the vendor
 * inventory, plus a buyback filter.
 */
using System.Collections.Generic;

namespace BC
{

/// <summary>
/// A vendor UI for purchasing from a standard, non-Collector vendor.
/// </summary>
public class VendorUIGeneral : VendorUIBase<VendorUIGeneral>, IVendorUI
{
	public override VendorsUI.VendorType vendorType
	{
		get { return VendorsUI.VendorType.BuyDefault; }
	}

	string IVendorUI.vendorId
	{
		get { return vendorId; }
		set { vendorId = value; }
	}

	bool IVendorUI.visible
	{
		get { return visible; }
		set { visible = value; }
	}

	
	protected override void Awake()
	{
		base.Awake();
		RegisterSingletonInstance(this);	
		m_showBuybackFilter = true;
	}
	
	protected override void Start()
	{
		base.Start();
		state = VendorState.Browsing;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
	}

	protected override void OnDestroy()
	{
		DeregisterSingletonInstance(this);
		base.OnDestroy();
	}

	protected override void ResetOnEnable()
	{
		base.ResetOnEnable();
		sortType = InventorySortType.LevelDescending;
	}
	
	protected override void UpdateFiltersFromInventory()
	{
		// Nothing is rebuilt until both the filter UI and an inventory exist.
		if (m_itemFiltersUI != null && inventory != null)
		{
			List<ItemFilter> filterList = new List<ItemFilter>();

			// Categorize all the items
			foreach (ItemInstance item in inventory.items)
			{
				// Buyback entries add no category; they are reached through the separate buyback
				// filter.
				if (item.vendorEntry != "buyback")
				{
					ItemFilter itemFilter = ItemRecord.GetFilterCategoryForType(item.record.type);
					if (!filterList.Contains(itemFilter))
						filterList.Add(itemFilter);
				}
			}

			// Only show the "all categories" filter if there are 2+ categories
			if (filterList.Count > 1 && !filterList.Contains(ItemFilter.AllItems))
				filterList.Add(ItemFilter.AllItems);

			// Add in special filters
			if (m_showBuybackFilter)
				filterList.Add(ItemFilter.Buyback);

			// Example: items in two categories give those two filters, then all-items, then
			// buyback. A single category gives that one plus buyback. An empty inventory leaves
			// only buyback, because Awake sets the buyback flag.
			m_itemFiltersUI.OnlyShowTheseFilters(filterList, m_resetSelectedFilter);
		}
	}
}
}
