/// <summary>
/// A kind of crafting station. Loaded with the other records from records|CraftingStationTypeRecords;
/// the game reads only its id and tags.
/// </summary>
public class CraftingStationTypeRecord : BaseRecord<CraftingStationTypeRecord>
{
	public CraftingStationTypeRecord()
	{}
}
