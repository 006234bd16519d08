/*
 * Buy screen for The Collector that uses shadow coins as its currency. Awake enables the buyback
 * filter, Start sets the browsing state, and the level-descending sort is reapplied each time the
 * base resets on enable.
 */
namespace BC
{

/// <summary>
/// A vendor UI for purchasing from The Collector.
/// </summary>
public class VendorUICollectorBuy : VendorUIBase<VendorUICollectorBuy>, IVendorUI
{
	public override VendorsUI.VendorType vendorType
	{
		get { return VendorsUI.VendorType.BuyCollector; }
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
		m_showBuybackFilter = true;
	}
	
	protected override void Start()
	{
		base.Start();
		state = VendorState.Browsing;
	}
	
	protected override void ResetOnEnable()
	{
		base.ResetOnEnable();
		// Set after the base reset so this sort order replaces whatever the reset applied.
		sortType = InventorySortType.LevelDescending;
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
}
}
