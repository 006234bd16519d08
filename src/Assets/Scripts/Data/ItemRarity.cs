/// <summary>
/// Rarity of an item: Rarity0 (common) to Rarity4 (legendary). The value is the rarity level: it indexes the
/// rarity colours and backings, is saved as an int, is rolled as an int and is the crafting quality threshold
/// (a crafting percent of 1.0 reaches Rarity1, 4.0 reaches Rarity4).
/// </summary>
public enum ItemRarity
{
	Rarity0,
	Rarity1,
	Rarity2,
	Rarity3,
	Rarity4,

	Normal = Rarity0,	///< Common: no rarity backing or outline
	None = -1,			///< Below every rarity: an item whose default rarity is None never rolls a higher one
	Default = None,
}
