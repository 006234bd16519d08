/*
 * Rolls an entry from a weighted table where each entry's weight is a budget used up by
 * DungeonDirector's usage counts, so results are drawn without replacement across rolls. The entry
 * pick is not random: it takes the first entry with weight left. An entry with an item id returns
 * it directly. Otherwise its tags, plus at most one modifier tag drawn by remaining modifier
 * weight, select matching records, and one is picked among results not yet used for that tag set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using BCDungeon;

namespace BC
{
	//--------------------------------------------------------------------------------------------------
	public class SelectionTableSequential<RecordType> : RecordSelectionTable<RecordType> where RecordType :BaseRecord<RecordType>
	//--------------------------------------------------------------------------------------------------
	{
		public override string RollSelection(object optionalParams = null )
		{
			DungeonDirector.Instance.RegisterItemLootTable<RecordType>(this);

			int sum = 0;
			foreach (ItemEntry item in itemEntries)
			{
				sum += item.probability.weight;
			}

			// Usage stats are read per table and indexed in parallel with itemEntries.
			ReadOnlyCollection<DungeonDirector.TableUsage> usage = DungeonDirector.Instance.GetUsageStats<RecordType>(this);
			DungeonDirector.TableUsage usageRec = null;

			int index = 0;
			// Remaining budget is total weight minus all usage so far; zero or less means the
			// table is exhausted and the roll returns null.
			for (int i = 0; i < usage.Count; ++i)
			{
				sum -= usage[i].usageCount;
			}

			if (sum > 0)
			{
				selectedEntry = null;
				// With maxPick fixed at sum - 1, the first entry with remaining weight above zero
				// drops currentEnd to sum - 1 or below and wins. Example: weights 2 and 1 with
				// usage 2 and 0 give sum 1; entry 0 removes nothing, and entry 1 brings currentEnd
				// to 0 and is chosen.
				int maxPick = sum - 1;
				int currentEnd = sum;
				for (int i = 0; i < itemEntries.Length; ++i)
				{
					ItemEntry rec = itemEntries[i];
					currentEnd -= (rec.probability.weight - usage[i].usageCount);
					if (maxPick >= currentEnd)
					{
						index = i;
						usageRec = usage[i];
						
						selectedEntry = rec;
						// Entries with chance modifiers have their usage recorded below, together
						// with the modifier index.
						if (selectedEntry.probability.chanceModifiers.Length <= 0)
						{
							DungeonDirector.Instance.RecordLootTableUsage<RecordType>(this, i, -1);
						}

						break;
					}
				}

				if (selectedEntry.itemId == null || MyExtensionMethods.Blank(selectedEntry.itemId))
				{
					List<string> tags = new List<string>();

					foreach (string tag in selectedEntry.tags)
					{
						tags.Add (tag);
					}

					ChanceModifierEntry[] chanceModifiers = selectedEntry.probability.chanceModifiers;
					int modifierCount = chanceModifiers.Length;
					if (modifierCount > 0)
					{
						int modifierSum = 0;
						foreach(ChanceModifierEntry modifier in chanceModifiers)
						{
							modifierSum += modifier.weight;
						}

						if (usageRec.modifierUsageCounts != null)
						{
							for ( int i=0; i < usageRec.modifierUsageCounts.Length; ++i)
							{
								modifierSum -= usageRec.modifierUsageCounts[i];
							}
						}

						if (modifierSum > 0)
						{
							string tagToApply = null;
							// Example: remaining modifier weights 3 and 1 give modifierSum 4; the
							// first threshold is 1, so draws 1 to 3 pick modifier 0, and a draw of
							// 0 falls to modifier 1 at threshold 0.
							int modifierRandom = UnityEngine.Random.Range(0, modifierSum);
							int modifierMaxPick = modifierSum;
							ChanceModifierEntry modifier;
							for ( int i=0; i < modifierCount; ++i)
							{
								modifier = chanceModifiers[i];
								modifierMaxPick -= modifier.weight - usageRec.modifierUsageCounts[i];
								if (modifierRandom >= modifierMaxPick )
								{
									tagToApply = modifier.tagToApply;

									DungeonDirector.Instance.RecordLootTableUsage<RecordType>(this, index, i);
									break;
								}
							}

							if (tagToApply != null && MyExtensionMethods.Blank(tagToApply) == false )
								tags.Add (tagToApply);
						}
					}

					if (tags.Count <= 0)
						return null;

					List<RecordType> itemsWithMatchingTags = RecordUtil.ProcessTags<RecordType> (tags.ToArray());

					//Filter items by parameters if required
					if (itemsWithMatchingTags != null)
						itemsWithMatchingTags = FilterByOptionalParams (itemsWithMatchingTags, optionalParams);

					if (itemsWithMatchingTags != null && itemsWithMatchingTags.Count > 0)
					{
						// With optional parameters the pick is uniform among matches, and no
						// result usage is recorded.
						if (optionalParams != null) 
						{
							return itemsWithMatchingTags [UnityEngine.Random.Range(0, itemsWithMatchingTags.Count)].id;
						}
						else
						{
							ReadOnlyCollection<bool> recordTagsResultUsage = DungeonDirector.Instance.GetRecordTagsResultUsage(tags);

							int options = itemsWithMatchingTags.Count;
							if (recordTagsResultUsage != null)
							{
								for (int i = 0; i < recordTagsResultUsage.Count; ++i)
								{
									// Each result already returned for this tag set lowers the
									// option count, and the walk below counts down only past
									// unused results, so rn selects among those.
									options -= recordTagsResultUsage[i] ? 1 : 0;
								}
							}

							int opi = options;
							int rn = UnityEngine.Random.Range(0, opi);
							for (int i = 0; i < itemsWithMatchingTags.Count; ++i)
							{
								opi -= 1 - (recordTagsResultUsage != null ? recordTagsResultUsage[i] ? 1 : 0 : 0);
								if (rn >= opi)
								{
									DungeonDirector.Instance.RecordTagsResultUsage(tags, itemsWithMatchingTags.Count, i);
									return itemsWithMatchingTags[i].id;
								}
							}
						}
					}
					else
					{
						string errorString = "Record selection table: " + this.gameObject.name + " with selection of tags: ";
						foreach (string tag in tags) 
						{
							errorString += tag + ", ";
						}
						errorString += " results in null record entry. Please fix.";
						FatalError.Halt( errorString );
					}
				}
				else
				{
					return selectedEntry.itemId;
				}
			}
			return null;
		}
	}

}
