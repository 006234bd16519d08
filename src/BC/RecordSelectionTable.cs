/*
 * Rolls record ids from a weighted table using a marbles-in-a-bag scheme. Every pick is recorded
 * with the DungeonDirector, and recorded uses are subtracted from the weights, so used choices
 * grow less likely and a drained table returns null. An entry gives either a fixed id or a tag
 * set, optionally extended by one weighted modifier tag. Tag sets are resolved to records and,
 * without optional parameters, records already returned for the same tags are skipped.
 * CollectAllUniqueSelections lists every record the table could produce.
 */
namespace BC
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using UnityEngine;
	using BCDungeon;

	/// <summary>
	/// One table row. In RollSelection a non-blank itemId is returned before tags are looked at;
	/// otherwise the tags, plus an optional modifier tag, choose the record.
	/// </summary>
	[System.Serializable]
	public class ItemEntry
	{
		[Tooltip("Directly specify the item by name. Will override tags if specified.")]
		public string itemId;

		[Tooltip("Select item randomly from tags. Will override name entry if tags are specified.")]
		public string[] tags;

		public LootChanceModifiers probability = new LootChanceModifiers();
	}

	public class RecordSelectionTable<RecordType> : MonoBehaviour, ISelectionTable where RecordType : BaseRecord<RecordType>
	{
		[HideInInspector]
		public ItemEntry[] m_itemEntries;

		[SerializeField]
		[Tooltip("Number of times 'marbles in bag' can reset. Value < 0 denotes infinite.")]
		private int m_maximumTableResets = -1;

		// backing record if table represents an item record
		public RecordType record { get; set; }

		public ItemEntry[] itemEntries { get { return m_itemEntries; } }

		public ItemEntry selectedEntry { get; protected set; }

		public int maxTableResets { get { return m_maximumTableResets; } }

		/// <summary>
		/// Releases the backing record's resources when the table is destroyed; nothing is released
		/// when no record was set.
		/// </summary>
		protected virtual void OnDestroy()
		{
			if (record != null)
			{
				record.ReleaseResources();
			}
		}

		public virtual string RollSelection(object optionalParams = null)
		{
			// The table is registered first, and its usage stats are then read back from the same
			// director.
			Singleton<DungeonDirector>.Instance.RegisterItemLootTable(this);

			// Available weight is the sum of entry weights minus every recorded use. Example:
			// weights 3 and 2 with one recorded use of entry 0 leave 4.
			int totalWeight = 0;
			foreach (ItemEntry entry in itemEntries)
			{
				totalWeight += entry.probability.weight;
			}

			ReadOnlyCollection<DungeonDirector.TableUsage> usageStats = Singleton<DungeonDirector>.Instance.GetUsageStats(this);
			DungeonDirector.TableUsage currTableUsage = null;

			int selectionIndex = 0;
			for (int index = 0; index < usageStats.Count; ++index)
			{
				totalWeight -= usageStats[index].usageCount;
			}

			// When all weight is used up, everything below is skipped and the method returns null.
			if (totalWeight > 0)
			{
				selectedEntry = null;
				// The int overload of Random.Range excludes its upper bound, so the roll lies in
				// [0, totalWeight).
				int selectedProbability = Random.Range(0, totalWeight);

				// track where the selection falls within the probabilities
				int remainingProbability = totalWeight;
				// Subtracts each entry's remaining weight in turn, and the first entry whose lower
				// bound is at or below the roll wins, so high rolls map to early entries. Example:
				// weights 3 and 2 with no usage give a total of 5; rolls 2 to 4 pick entry 0, and
				// rolls 0 and 1 pick entry 1.
				for (int entryIndex = 0; entryIndex < itemEntries.Length; ++entryIndex)
				{
					ItemEntry entry = itemEntries[entryIndex];
					// usageStats is read at the same index as itemEntries.
					remainingProbability -= entry.probability.weight - usageStats[entryIndex].usageCount;
					if (selectedProbability >= remainingProbability)
					{
						selectionIndex = entryIndex;
						currTableUsage = usageStats[entryIndex];
						selectedEntry = entry;
						// Entries without modifiers record their use now, with modifier index -1.
						// Entries with modifiers record it later, when a modifier is picked.
						if (selectedEntry.probability.chanceModifiers.Length <= 0)
						{
							Singleton<DungeonDirector>.Instance.RecordLootTableUsage(this, entryIndex, -1);
						}
						break;
					}
				}

				// if the entry has an id, this takes presidence over tags
				if (selectedEntry.itemId != null && !selectedEntry.itemId.Blank())
				{
					return selectedEntry.itemId;
				}

				// copy over the static tags
				List<string> tagsToApply = new List<string>();
				foreach (string tag in selectedEntry.tags)
				{
					tagsToApply.Add(tag);
				}

				// select any optional tags
				ChanceModifierEntry[] modifiers = selectedEntry.probability.chanceModifiers;
				if (modifiers.Length > 0)
				{
					// Modifiers use the same scheme: their summed weight minus the recorded uses
					// of each modifier.
					int modifierWeight = 0;
					foreach (ChanceModifierEntry modifier in modifiers)
					{
						modifierWeight += modifier.weight;
					}
					// When modifierUsageCounts is null, every modifier counts as unused.
					if (currTableUsage.modifierUsageCounts != null)
					{
						for (int index = 0; index < currTableUsage.modifierUsageCounts.Length; ++index)
						{
							modifierWeight -= currTableUsage.modifierUsageCounts[index];
						}
					}

					// If all modifier weight is used up, no modifier tag is added and this use is
					// not recorded, but the static tags still apply.
					if (modifierWeight > 0)
					{
						string selectedModifier = null;
						int selectedModifierIndex = Random.Range(0, modifierWeight);

						int remainingModifier = modifierWeight;
						for (int modifierIndex = 0; modifierIndex < modifiers.Length; ++modifierIndex)
						{
							ChanceModifierEntry modifier = modifiers[modifierIndex];
							remainingModifier -= modifier.weight - (currTableUsage.modifierUsageCounts != null ? currTableUsage.modifierUsageCounts[modifierIndex] : 0);
							if (selectedModifierIndex >= remainingModifier)
							{
								selectedModifier = modifier.tagToApply;
								Singleton<DungeonDirector>.Instance.RecordLootTableUsage(this, selectionIndex, modifierIndex);
								break;
							}
						}

						if (selectedModifier != null && !selectedModifier.Blank())
						{
							tagsToApply.Add(selectedModifier);
						}
					}
				}

				// tally up all tags applied to this table entry
				if (tagsToApply.Count <= 0)
				{
					// An entry with no static tags and no chosen modifier yields null.
					return null;
				}

				List<RecordType> records = RecordUtil.ProcessTags<RecordType>(tagsToApply.ToArray());
				if (records != null)
				{
					// Lets subclasses narrow the tag matches before the pick.
					records = FilterByOptionalParams(records, optionalParams);
				}
				if (records != null && records.Count > 0)
				{
					// if we don't center around optional parameters, try to check for usage bias
					if (optionalParams == null)
					{
						// select from usage bias
						ReadOnlyCollection<bool> recordUsage = Singleton<DungeonDirector>.Instance.GetRecordTagsResultUsage(tagsToApply);
						// Starts from all matched records and removes those already marked as used
						// for this tag set.
						int totalRollPotential = records.Count;

						// check if this is a valid record
						if (recordUsage != null)
						{
							// A usage list whose length differs from the current record count is
							// cleared and ignored, so every record becomes eligible again.
							if (recordUsage.Count != records.Count)
							{
								Singleton<DungeonDirector>.Instance.ClearTagsResultUsage(tagsToApply);
								recordUsage = null;
							}
							else
							{
								for (int index = 0; index < recordUsage.Count; ++index)
								{
									totalRollPotential -= recordUsage[index] ? 1 : 0;
								}
							}
						}

						int remainingRollPotential = totalRollPotential;
						int selectedRollIndex = Random.Range(0, remainingRollPotential);

						// Used records subtract zero and so never meet the test. Example: three
						// records with the first used give a potential of 2; roll 1 picks record
						// 1, and roll 0 falls through to record 2.
						for (int rollIndex = 0; rollIndex < records.Count; ++rollIndex)
						{
							remainingRollPotential -= 1 - (recordUsage != null ? recordUsage[rollIndex] ? 1 : 0 : 0);
							if (selectedRollIndex >= remainingRollPotential)
							{
								// Stores the record count with the pick, which the length check
								// above compares against.
								Singleton<DungeonDirector>.Instance.RecordTagsResultUsage(tagsToApply, records.Count, rollIndex);
								return records[rollIndex].id;
							}
						}
					}
					else
					{
						// if we don't have any other requirements, return a simple random pick
						return records[Random.Range(0, records.Count)].id;
					}
				}
				else
				{
					string errorReport = "Record selection table: " + gameObject.name + " with selection of tags: ";
					foreach (string tag in tagsToApply)
					{
						errorReport += tag + ", ";
					}
					errorReport += " results in null record entry. Please fix.";

					// Reached when no record matches the tags or the filter removed them all; the
					// game halts with the tags listed.
					FatalError.Halt(errorReport);
				}
			}

			return null;
		}

		/// <summary>
		/// Ignores weights and usage. Gathers every record any entry could give into the
		/// List&lt;RecordType&gt; passed in selections, adding each record only once.
		/// </summary>
		public void CollectAllUniqueSelections(ref object selections)
		{
			List<RecordType> recordSelections = selections as List<RecordType>;

			foreach (ItemEntry entry in m_itemEntries)
			{
				// first check for static id entries
				if (!string.IsNullOrEmpty(entry.itemId))
				{
					RecordType itemRecord = BaseRecord<RecordType>.Find(entry.itemId);
					if (itemRecord != null)
					{
						if (!recordSelections.Contains(itemRecord))
						{
							recordSelections.Add(itemRecord);
						}
					}
				}
				else
				{
					// With modifiers, each modifier tag is joined to the entry's static tags in
					// turn, matching the tag sets RollSelection can build; without modifiers only
					// the static tags are used.
					ChanceModifierEntry[] modifiers = entry.probability.chanceModifiers;
					if (modifiers.Length > 0)
					{
						List<string> tips = new List<string>();
						foreach (ChanceModifierEntry modifier in modifiers)
						{
							tips.Clear();
							tips.AddRange(entry.tags);
							tips.Add(modifier.tagToApply);
							List<RecordType> records = RecordUtil.ProcessTags<RecordType>(tips.ToArray());
							foreach (RecordType record in records)
							{
								if (record != null)
								{
									if (!recordSelections.Contains(record))
									{
										recordSelections.Add(record);
									}
								}
							}
						}
					}
					else
					{
						List<RecordType> records = RecordUtil.ProcessTags<RecordType>(entry.tags);
						foreach (RecordType record in records)
						{
							if (record != null)
							{
								if (!recordSelections.Contains(record))
								{
									recordSelections.Add(record);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Subclasses can override this to narrow the matches using optionalParams; the base
		/// returns the list unchanged.
		/// </summary>
		protected virtual List<RecordType> FilterByOptionalParams(List<RecordType> list, object optionalParams)
		{
			return list;
		}

		public virtual void Select() {}
	}
}
