/*
 * Default sell screen: Awake registers the singleton and switches to sell mode with the sell
 * button label, and items that cannot be sold for the vendor's currency are filtered out.
 */
namespace BC
{

/// <summary>
/// A vendor UI for selling to a standard vendor.
/// </summary>
public class VendorUISell : VendorUIBase<VendorUISell>, IVendorUI
{
	public override VendorsUI.VendorType vendorType
	{
		get { return VendorsUI.VendorType.SellDefault; }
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

	protected override bool ShouldFilterOutItem(ItemInstance item)
	{
		return !item.CanSell(currencyType, false) || base.ShouldFilterOutItem(item);
	}

	/// <summary>
	/// Left empty, so this screen never rebuilds its item filters from the inventory.
	/// </summary>
	protected override void UpdateFiltersFromInventory()
	{
	}
}
}
