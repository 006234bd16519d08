/*
 * Inventory subclass that adds save-flag and gameplay-stat side effects to item pickups, currency
 * gains and spending. Each override calls the base method first and records stats only after it.
 * Stat updates are skipped when no GameState exists.
 */
using UnityEngine;

public class PlayerInventory : Inventory {
    
	public override int AddItem(ItemInstance itemInstance, bool showToast = false, bool flagAsNew = true)
	{
		int numAdded = base.AddItem( itemInstance, showToast, flagAsNew );

		// Items that carry setFlagOnLoot act as triggers: the flag is set to 1, and skin-unlock
		// flags also bump heroSkinUnlocked. The item is then removed again right after being
		// added.
		if ( !itemInstance.record.setFlagOnLoot.Blank() )
		{
			GameState.Instance.SetFlag(itemInstance.record.setFlagOnLoot, 1);

			if (itemInstance.record.setFlagOnLoot.Contains(":skinUnlocked"))
			{
				GameState.Instance.IncreaseGameplayStat("heroSkinUnlocked", 1);
			}

			RemoveItem(itemInstance);
		}

		if ( GameState.Exists )
		{
			// Counted twice, once in the total and once under the item's record id, both by the
			// number the base add reported.
			GameState.Instance.IncreaseGameplayStat("pickupItem", numAdded);
			GameState.Instance.IncreaseGameplayStat("pickupItem", itemInstance.record.id, numAdded);
		}
		
		return numAdded;
	}

	public override bool AddCurrency(Currency currencyType, int quantity, bool showToast = true) {
		// Stats change only when the base add succeeds. The highest stat is offered the balance
		// read after the add.
		if ( base.AddCurrency(currencyType, quantity, showToast) )
		{
			if ( GameState.Exists )
			{
				switch ( currencyType )
				{
				case Currency.Gold:
					GameState.Instance.IncreaseGameplayStat("goldCollected", quantity);
					GameState.Instance.SetMaxGameplayStat("goldHighest", gold);
					break;
				case Currency.ShadowCoin:
					GameState.Instance.IncreaseGameplayStat("shadowCoinCollected", quantity);
					GameState.Instance.SetMaxGameplayStat("shadowCoinHighest", shadowCoin);
					break;
				}
			}
			return true;
		}
		return false;
	}

	public override bool AttemptSpend(Currency currencyType, int quantity) {
		// Only successful spends count, and currencies other than gold and shadow coin record
		// nothing.
		if ( base.AttemptSpend(currencyType, quantity) ) {
			if ( GameState.Exists )
			{
				switch( currencyType )
				{
				case Currency.Gold:
					GameState.Instance.IncreaseGameplayStat("goldSpent", quantity);
					break;
				case Currency.ShadowCoin:
					GameState.Instance.IncreaseGameplayStat("shadowCoinSpent", quantity);
					break;
				}
			}
			return true;
		}
		return false;
	}

};
