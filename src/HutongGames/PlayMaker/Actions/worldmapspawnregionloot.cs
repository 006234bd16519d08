/*
 * Fills the selected regions with random loot. For each region it works out how many draws remain
 * in the region's loot pool, which is the spawn chances minus the usage recorded on
 * WorldMap.current. It then makes up to maxLootPerDay weighted draws without replacement and
 * places each non-None result on a different random free node. Each draw is recorded, so the pool
 * shrinks from one run to the next.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using BC;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Populate Region Loot.")]
	public class WorldMapSpawnRegionLoot : FsmStateAction
	{
		[Tooltip("Comma-separated list of map node tags; if filled, only map nodes with all these tags will be considered")]
		public string nodeTags;
		[Tooltip("Comma-separated list of region ids; if filled, only map nodes within these regions will be considered")]
		public string regionIds;
		[Tooltip("Use this value to hard set item level (ignores Use Average Party Level).")]
		public int setItemLevel;		
		[Tooltip("Use party average level to filter item list for chests.")]
		public bool useAveragePartyLevel;
		[Tooltip("Exclude the node the player is standing on.")]
		public bool excludePlayerNode;		
		[Tooltip("How long in turns does this encounter stay on the map?")]
		public int lifespanTurns;

		public override void Reset()
		{
			nodeTags = string.Empty;
			regionIds = string.Empty;
			setItemLevel = 0;
			useAveragePartyLevel = true;
			excludePlayerNode = true;
			lifespanTurns = 1;
		}

		public override void OnEnter()
		{
			// setItemLevel wins when it is positive; otherwise the highest unlocked hero level is
			// used, or 0.
			var itemLevel = (setItemLevel > 0) ? setItemLevel : useAveragePartyLevel ? Singleton<GameState>.Instance.GetHighestUnlockedHeroLevel() : 0;

			string[] regionsArray = regionIds.Trim().Split(',');
			if (regionsArray.Length == 0 || (regionsArray.Length == 1 && string.IsNullOrEmpty(regionsArray[0])))
				regionsArray = null;

			string[] tagsArray = nodeTags.Split(',');

			foreach (var key in BC.WorldMap.current.regionNodes.Keys)
			{
				if (regionsArray != null && !regionsArray.Contains(key))
					continue;

				// Runs for each selected region key before the record lookup, even when the record
				// is missing.
				WorldMap.current.RegisterRegionLootTable(key);

				var region = BaseRecord<MapRegionRecord>.Find(key);
				if (region == null)
					continue;

				var spawnableNodes = (from node in BC.WorldMap.current.regionNodes[key]
									  where node.isActive && node.supportsRandomLoot && !node.HasLoot() && node.HasTags(tagsArray) && (!excludePlayerNode || !node.containsPlayer)
									  select node).ToList();

				var nodeNum = spawnableNodes.Count;

				if (nodeNum == 0)
					continue;

				// Example: chances of None 5, A 3 and B 2, with used counts of 1, 0 and 2, leave 7
				// draws.
				var totalLootLeft = 0;
				foreach (KeyValuePair<BCDungeon.ELootType, int> kvp in region.lootSpawnChances)
					totalLootLeft += kvp.Value;

				List<int> used = WorldMap.current.GetRegionLootUsageStats(region.id);
				for(int i = 0; i < used.Count; ++i)
					totalLootLeft -= used[i];

				List<BCDungeon.ELootType> lootTypeList = new List<BCDungeon.ELootType>();
				// Capped by the number of free nodes, since each loot needs a node of its own.
				int numLoots = Mathf.Min(region.maxLootPerDay, spawnableNodes.Count);

				int remainingChances = totalLootLeft;
				while (numLoots-- > 0)
				{
					int currentLeft = 0;
					// Roulette draw: walks the loot types in index order and adds up each type's
					// remaining count, which is its chance minus used. With remaining counts of 4,
					// 3 and 0, rolls 0 to 3 pick None and rolls 4 to 6 pick A. Entry i of used is
					// read as loot type i.
					int spawnRoll = UnityEngine.Random.Range(0, remainingChances);
					for (int i = 0; i < used.Count; ++i)
					{
						BCDungeon.ELootType lootType = (BCDungeon.ELootType)i;

						currentLeft += region.lootSpawnChances[lootType] - used[i];

						if (spawnRoll < currentLeft)
						{
							WorldMap.current.RecordRegionLootUsage(region.id, lootType, region.lootSpawnChances[lootType]);
							// Taking one draw out of the pool keeps the next roll inside the
							// smaller total; used is capped at the type's chance.
							remainingChances--;								
							used[i]++;
							used[i] = Math.Min(used[i], region.lootSpawnChances[lootType]);
							// A None draw uses up a draw and a pool slot but places nothing.
							if (lootType != BCDungeon.ELootType.None)
								lootTypeList.Add(lootType);
							break;
						}
					}
				}

				for (int i = 0; i < lootTypeList.Count; ++i)
				{
					var numLeft = spawnableNodes.Count;
					if (numLeft == 0)
						break;

					int index = UnityEngine.Random.Range(0, numLeft);
					BC.MapNode node = spawnableNodes[index];

					// Move used to back of list
					spawnableNodes[index] = spawnableNodes[numLeft - 1];
					spawnableNodes.RemoveAt(numLeft - 1);

					var lootPath = region.GetItemLootPathByType(lootTypeList[i]);
					if (string.IsNullOrEmpty(lootPath))
						continue;

					node.SpawnLoot(lootPath, lifespanTurns, itemLevel);					
				}				
			}

			Finish();
		}
	}
}
