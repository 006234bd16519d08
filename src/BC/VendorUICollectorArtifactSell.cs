/*
 * Sell screen that lists only artifacts that can be sold for shadow coins, built on the shared
 * vendor base. Awake registers the singleton and switches the action button and mode to selling.
 * OnDestroy deregisters before the base teardown runs.
 */
using System.Collections.Generic;

namespace BC
{

/// <summary>
/// A vendor UI for selling artifacts to The Collector.
/// </summary>
public class VendorUICollectorArtifactSell : VendorUIBase<VendorUICollectorArtifactSell>, IVendorUI
{
	public override VendorsUI.VendorType vendorType
	{
		get { return VendorsUI.VendorType.CollectorArtifactSell; }
	}

	public override Inventory.Currency currencyType
	{
		get { return Inventory.Currency.ShadowCoin; }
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
		buttonActionLocStr = ButtonSellLocStr;
		vendorMode = VendorMode.Sell;
	}

	protected override void OnDestroy()
	{
		DeregisterSingletonInstance(this);
		base.OnDestroy();
	}

	protected override bool CanSellItem(VendorItemEntryUI item)
	{
		// False for a null entry or an entry without an item instance; otherwise the item itself
		// decides, with the currency fixed to shadow coins.
		return item != null && item.itemInstance != null ? item.itemInstance.CanSell(currencyType, true) : false;
	}

	protected override bool ShouldFilterOutItem(ItemInstance item)
	{
		// Short-circuits, so the base filter only runs for artifacts that can be sold for shadow
		// coins.
		return !item.record.IsArtifact() || !item.CanSell(currencyType, true) || base.ShouldFilterOutItem(item);
	}

	protected override void UpdateFiltersFromInventory()
	{
		// Update ItemFilters
		if (m_itemFiltersUI != null)
		{
			// Only the all-items filter is offered, whatever the inventory holds.
			List<ItemFilter> filterList = new List<ItemFilter>();
			filterList.Add(ItemFilter.AllItems);

			m_itemFiltersUI.OnlyShowTheseFilters(filterList, m_resetSelectedFilter);
		}
	}
}
}
