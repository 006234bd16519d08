/*
 * Generates container loot. RecordSelections combines fixed item ids, rolls against configured
 * loot table prefabs and an optional gold roll into a stack-merged item list and a gold amount,
 * which TakeAll moves into an inventory. LootTableEntry and GoldEntry hold the inspector settings
 * for those rolls, with probabilities given as percentages. CollectAllUniqueSelections asks each
 * table for every record it could produce and adds the fixed ids.
 */
namespace BC
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	[System.Serializable]
	public class LootTableEntry
	{
		[SerializeField]
		public GameObject m_lootTablePrefab;

		[Tooltip("Percentage probability [0.0% ... 100.0%] of rolling from selected table.")]
		public float m_probabilityPerRoll;

		[Tooltip("Number of times loot table is applied each time entry is selected.")]
		public int m_minNumberOfItemsFromTable = 1;

		[Tooltip("Number of times loot table is applied each time entry is selected.")]
		public int m_maxNumberOfItemsFromTable = 1;

		/// <summary>
		/// Number of independent percentage checks made against the table each time loot is
		/// generated.
		/// </summary>
		public int	m_numberOfRolls = 1;
	}

	[Serializable]
	public class GoldEntry
	{
		public int m_min;
		public int m_max;

		[Tooltip("Percentage probability [0.0% ... 100.0%] of rolling from selected table.")]
		public float m_probability;		
	}

	public class RecordSelections<LootTableType> : MonoBehaviour where LootTableType : ISelectionTable
	{
		[SerializeField]
		private GoldEntry m_gold;

		[SerializeField]
		private List<LootTableEntry> m_lootTableEntries = new List<LootTableEntry>();

		[SerializeField]
		private List<string> m_lootIDs = new List<string>();

		private List<ItemInstance> m_items = new List<ItemInstance>();

		private GoldEntry goldEntry
		{
			get { return m_gold; }
		}

		private List<LootTableEntry> lootTableEntries
		{
			get { return m_lootTableEntries; }
		}

		private List<string> lootByIds
		{
			get { return m_lootIDs; }
		}

		public List<ItemInstance> items
		{
			get { return m_items; }
		}

		public int gold
		{
			get;
			private set;
		}

		public virtual void GenerateLoot(object optionalParams = null)
		{
			List<string> catalogIds = new List<string>();
			int lootTableCount = lootTableEntries.Count;

			// track ids specified directly
			foreach (string id in lootByIds)
			{
				catalogIds.Add(id);
			}

			for (int index = 0; index < lootTableCount; ++index)
			{
				int totalRolls = lootTableEntries[index].m_numberOfRolls;
				// Drawn once per entry and reused for every successful roll. The +1 is needed
				// because the int Random.Range excludes its maximum: min 1 and max 3 give 1 to 3
				// items.
				int selectionSize = UnityEngine.Random.Range(lootTableEntries[index].m_minNumberOfItemsFromTable, lootTableEntries[index].m_maxNumberOfItemsFromTable + 1);
				for (int roll = 0; roll < totalRolls; ++roll)
				{
					// Percent chance check; an m_probabilityPerRoll of 25 passes about one roll in
					// four.
					if (UnityEngine.Random.Range(0f, 100f) <= lootTableEntries[index].m_probabilityPerRoll)
					{
						ISelectionTable tableEntry = lootTableEntries[index].m_lootTablePrefab.GetComponent<ISelectionTable>();
						for (int id = 0; id < selectionSize; ++id)
						{
							string selectedItemId = tableEntry.RollSelection(optionalParams);
							// Blank results are logged as warnings and not added.
							if (!selectedItemId.Blank())
							{
								catalogIds.Add(selectedItemId);
							}
							else
							{
								Debug.LogWarning("Loot table: " + this.gameObject.name + " has an entry that results in a null item. Please fix.");
							}
						}
					}
				}
			}

			// Gold is reset on every call. When the percentage check passes, it is drawn from
			// m_min up to, but not including, m_max.
			gold = 0;
			if (UnityEngine.Random.Range(0f, 100f) <= goldEntry.m_probability)
			{
				gold = UnityEngine.Random.Range(goldEntry.m_min, goldEntry.m_max);
			}

			// Rebuilds items from scratch and merges repeated ids into one instance: ids a, a, b
			// give a with quantity 2 and b with quantity 1.
			items.Clear();
			for (int id = 0; id < catalogIds.Count; ++id)
			{
				bool itemExists = false;
				ItemRecord catalogRecord = BaseRecord<ItemRecord>.Find(catalogIds[id]);
				foreach (ItemInstance entry in items)
				{
					if (entry.record == catalogRecord)
					{
						entry.quantity += 1;
						itemExists = true;
						break;
					}
				}
				if (!itemExists)
				{
					ItemInstance newItem = new ItemInstance(catalogRecord, 1, -1);
					items.Add(newItem);
				}
			}
		}

		public void AddGold(int quantity)
		{
			gold += quantity;
		}

		public void CollectAllUniqueSelections(ref object selections)
		{
			try
			{
				foreach (LootTableEntry entry in lootTableEntries)
				{
					// Each loot table prefab is expected to carry a LootTableType component.
					entry.m_lootTablePrefab.GetComponent<LootTableType>().CollectAllUniqueSelections(ref selections);
				}

				// track ids specified directly
				if (lootByIds != null && lootByIds.Count > 0)
				{
					// Fixed ids are added as ItemRecords, each only once.
					List<ItemRecord> recordSelections = selections as List<ItemRecord>;

					foreach (string id in lootByIds)
					{
						ItemRecord catalogRecord = BaseRecord<ItemRecord>.Find(id);
						if (catalogRecord != null)
						{
							if (!recordSelections.Contains(catalogRecord))
							{
								recordSelections.Add(catalogRecord);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception is logged as a warning with its stack trace; whatever was
				// collected before it stays in selections.
				Debug.LogWarning("Error in CollectAllUniqueSelections for " + this.gameObject.name + ": " + ex.Message + "- " + ex.StackTrace);
			}
		}

		public void TakeAll( Inventory inventoryToTakeItems )
		{			
			// Does nothing without a target inventory, or when there are no items and no positive
			// gold.
			if( inventoryToTakeItems == null || ( items.Count <= 0 && gold <= 0 ))
			{
				return;
			}

			bool	itemTransfer = false;
			
			// process items
			foreach( ItemInstance item in items )
			{
				itemTransfer = true;
													
				inventoryToTakeItems.AddItem( item, true, true );
			}
			
			// process currency
			if( gold > 0 )
			{
				itemTransfer = true;
				
				inventoryToTakeItems.AddGold( gold, true );				
			}
			
			if( itemTransfer )
			{
				// Posts the take_all event through the Wwise sound engine on this object.
				AkSoundEngine.PostEvent( "take_all", gameObject );//SFX
			}
		}
	}
}
