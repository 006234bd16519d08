using System.Collections.Generic;

namespace BC
{
    public class ItemLootOptionalParams
	{
		public int itemLevel;
	}

	/// <summary>
	/// "I'm the keeper of keys" -- Table class for ItemLoot.
	/// </summary>
	public class ItemLootTable : RecordSelectionTable<ItemRecord>
	{
		/// <summary>
		/// With an item level above zero, this returns a new filtered list. Otherwise locked gear
		/// is removed from the caller's list in place.
		/// </summary>
		protected override List<ItemRecord> FilterByOptionalParams(List<ItemRecord> list, object optionalParams)
		{
			if (optionalParams != null)
			{
				ItemLootOptionalParams parsedParams = optionalParams as ItemLootOptionalParams;
				// Params of another type, or an itemLevel of zero or less, skip level filtering.
				int iLvl = parsedParams != null ? parsedParams.itemLevel : 0;

				// Filter by item level if applicable
				if (iLvl > 0)
				{
					list = list.FindAll(record => record.IsInItemLevelRange(iLvl));
				}
			}

			// Remove any locked gear from the selection
			for (int i=list.Count-1; i >= 0; i--)
			{
				// The loop walks backwards so RemoveAt never shifts unvisited entries. Restricted
				// gear stays if any one listed hero is unlocked.
				if (list[i].IsGear() && list[i].equipRestrictions.Count > 0)
				{
					bool restricted = true;
					foreach (FighterRecord f in list[i].equipRestrictions)
					{
						if (Singleton<GameState>.Instance.IsHeroUnlocked(f.id))
						{
							restricted = false;
							break;
						}
					}

					if (restricted)
					{
						list.RemoveAt(i);
					}
				}
			}

			return list;
		}
	}
}
