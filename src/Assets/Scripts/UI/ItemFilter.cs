namespace BC
{
	/// <summary>
	/// The item categories that inventory, vendor and crafting lists filter by (one ItemFilterButtonUI each).
	/// ItemRecord.GetFilterCategoryForType maps an item type to its category; the localized name is "ItemType/&lt;name&gt;".
	/// </summary>
	public enum ItemFilter
	{
		None,
		AllItems,
		Weapon,
		Armor,
		Accessory,
		Consumable,
		Crafting,
		Quest,
		Fishing,
		Buyback
	}
}
