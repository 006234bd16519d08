/*
 * Fills each selected world-map region with random encounters whose point values share a budget,
 * taken from the region record or from inspector overrides. For each region it picks an encounter
 * count and splits the budget into per-encounter targets. For each slot it chooses one of the
 * least-dense candidate nodes, finds a prefab of that node's encounter type near the target value,
 * and spawns it. After each spawn, nearby nodes without encounters gain encounterDensity, so later
 * picks drift away from clusters. Densities are zeroed on every map node at the start of OnEnter
 * and carry across regions.
 */
using System.Linq;
using BC;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Populate Region Encounters.")]
	public class WorldMapSpawnRegionEncounters : FsmStateAction
	{
		private const int DistanceToDiscourageSpawning = 3;

		[Tooltip("Comma-separated list of map node tags; if filled, only map nodes with all these tags will be considered")]
		public string nodeTags;
		[Tooltip("Comma-separated list of region ids; if filled, only map nodes within these regions will be considered")]
		public string regionIds;
		[Tooltip("Override record value: For each Map Region, spawn only encounters with combined difficulty value not exceeding this amount.")]
		public int overrideRegionEncounterBudget;
		[Tooltip("Override record value: If set, for each Map Region, only create this many encounters.")]
		public int maxEncounterNum;
		[Tooltip("Override record value: If set, for each Map Region, create at least this many encounters.")]
		public int minEncounterNum;
		[Tooltip("Override record value: If set, Vary points per encounter by this amount.")]
		public int encounterPointVariance;
		[Tooltip("Use this value to hard set enemy level (ignores Use Average Party Level).")]
		public int setEnemyLevel;
		[Tooltip("Use party average level to set enemy level (excepting minimum level requirements).")]
		public bool useAveragePartyLevel;
		[Tooltip("Exclude the node the player is standing on.")]
		public bool excludePlayerNode;
		[Tooltip("This tag is used to track the encounter we spawn.")]
		public string applyTag;
		[Tooltip("How long in turns does this encounter stay on the map?")]
		public int lifespanTurns;

		public override void Reset()
		{
			nodeTags = string.Empty;
			regionIds = string.Empty;
			useAveragePartyLevel = true;
			setEnemyLevel = 0;
			overrideRegionEncounterBudget = 0;
			maxEncounterNum = 0;
			minEncounterNum = 0;
			encounterPointVariance = 30;
			excludePlayerNode = true;
			applyTag = string.Empty;
			lifespanTurns = 0;
		}

		/// <summary>
		/// Orders nodes by encounterDensity ascending, so the least crowded nodes come first after
		/// sorting.
		/// </summary>
		private int SortByDensity(MapNode a, MapNode b)
		{
			if (a.encounterDensity < b.encounterDensity)
				return -1;
			else if (a.encounterDensity > b.encounterDensity)
				return 1;
			return 0;
		}

		private void AddNodeDensityPoint(MapNode node)
		{
			node.encounterDensity += 1;
		}

		public override void OnEnter()
		{
			// Uses the highest unlocked hero level, or 0 when the party level is not used; 0 is
			// later clamped up to the region's minimum level.
			var highestLevel = useAveragePartyLevel ? Singleton<GameState>.Instance.GetHighestUnlockedHeroLevel() : 0;

			// An empty regionIds splits to a single empty entry, which becomes null and stands for
			// every region.
			string[] regionsArray = regionIds.Trim().Split(',');
			if (regionsArray.Length == 0 || (regionsArray.Length == 1 && string.IsNullOrEmpty(regionsArray[0])))
				regionsArray = null;

			string[] tagsArray = nodeTags.Split(',');


			// Zeroing every node here means densities from an earlier run never bias this one.
			foreach (MapNode n in WorldMap.current.mapNodes)
				n.encounterDensity = 0;

			foreach (var key in BC.WorldMap.current.regionNodes.Keys)
			{
				if (regionsArray != null && !regionsArray.Contains(key))
					continue;

				var region = BaseRecord<MapRegionRecord>.Find(key);
				if (region == null)
					continue;

				var spawnableNodes = (from node in BC.WorldMap.current.regionNodes[key]
									  where node.supportsEncounters && node.HasTags(tagsArray) && (!excludePlayerNode || !node.containsPlayer)
									  select node).ToList();

				var nodeNum = spawnableNodes.Count;

				if (nodeNum == 0)
					continue;

				// Example: setEnemyLevel 0, highest level 12 and a region range of 5 to 10 give
				// level 10.
				var level = (setEnemyLevel > 0) ? setEnemyLevel : Mathf.Clamp(highestLevel, region.minEncounterLevel, region.maxEncounterLevel);

				var levelBracketFilteredEncounterList = region.encounterPrefabs.Cast<EncounterSpawnParams>().ToList();

				if (levelBracketFilteredEncounterList.Count == 0)
					continue;

				// An override of 0 or less falls back to the record value; the next two lines
				// follow the same rule.
				var encounterPointValueBudget = (overrideRegionEncounterBudget > 0) ? overrideRegionEncounterBudget : region.maxEncounterPointValueTotal;
				var maxEncounterNumToSpawn = (maxEncounterNum > 0) ? maxEncounterNum : region.maxEncounterNum;
				var minEncounterNumToSpawn = (minEncounterNum > 0) ? minEncounterNum : region.minEncounterNum;
				// The int overload excludes its upper bound, so min 2 and max 5 yield 2, 3 or 4. A
				// result of 0 skips the region.
				var numEncounters = UnityEngine.Random.Range(minEncounterNumToSpawn, maxEncounterNumToSpawn);
				if (numEncounters == 0)
					continue;

				var variance = (encounterPointVariance > 0) ? encounterPointVariance : region.encounterPointVariance;
				// Integer division: a budget of 100 over 3 encounters gives a mean of 33, and
				// variance 30 gives targets drawn from 3 up to 62.
				var meanPointsPerEncounter = encounterPointValueBudget / numEncounters;
				var pointsPerEncounterMin = meanPointsPerEncounter - variance;
				var pointsPerEncounterMax = meanPointsPerEncounter + variance;

				var pointsLeft = encounterPointValueBudget;

				// Example: 25 candidate nodes give 2, which widens the density spread in larger
				// regions.
				var nodeDensityUnitDistance = nodeNum / 10;

				var numFails = 0;

				// The loop stops once the budget is spent, so fewer than numEncounters encounters
				// may spawn.
				for (int i = 0; (i < numEncounters) && (pointsLeft > 0); i++) // Spawn multiple encounters
				{
					spawnableNodes.Sort(SortByDensity);

					// After sorting, this counts the nodes that tie for the lowest density, and
					// the pick is uniform among those only. Example: densities 0, 0, 1, 2 give
					// numLeastDense 2.
					var numLeastDense = 1;
					var targetDensity = spawnableNodes[0].encounterDensity;
					for (; numLeastDense < nodeNum; numLeastDense++)
					{
						if (spawnableNodes[numLeastDense].encounterDensity > targetDensity)
							break;
					}

					var nodeIndex = UnityEngine.Random.Range(0, numLeastDense);
					MapNode node = spawnableNodes[nodeIndex];

					var newPoints = pointsLeft;
					// The last slot takes whatever budget remains.
					if (i != numEncounters - 1)  // Not last encounter, select points we spend is small range
						newPoints = UnityEngine.Random.Range(pointsPerEncounterMin, pointsPerEncounterMax);

					EncounterSpawnParams encounterPrefab = RequestEncounterPrefab(levelBracketFilteredEncounterList, node.encounterType, newPoints, node);

					// FindInEncounterList returns null only for an empty list, so a failure means
					// no prefab fits this node's encounter type and region tags. Decrementing i
					// repeats the slot, and the retry may land on another node. numFails is kept
					// per region and is not reset after a success, so 1000 failures in total reach
					// the halt.
					if (encounterPrefab == null)
					{   // Can not find            
						// Try again if under threshold
						if (numFails < 1000)
						{
							numFails += 1;
							i -= 1;
							continue;
						}

						var list = node.regionTags.Select(x => x.ToString());
						FatalError.Halt(string.Format("Failed spawning encounters for {0} 1000 times. Check your encounter tags! Last failed searching for region tags {1} in node {2}", region.id, string.Join(", ", list.ToArray()), node.name));
					}
                    
					// The prefab and its path share an index, so encounterPrefabs and
					// encounterPrefabPaths must stay in the same order.
					var prefabIndex = region.encounterPrefabs.FindIndex((ScriptableObject x) => { return x == encounterPrefab; });
					// The chosen prefab's own value is charged here, and it can differ from
					// newPoints when no exact match exists.
					pointsLeft -= encounterPrefab.encounterPointValue;

					node.SpawnEncounter(applyTag, region.encounterPrefabPaths[prefabIndex], level, lifespanTurns, useRegionTags: true);

					// A node with one encounter gets density 0, four give 1, and seven give 2.
					node.encounterDensity = Mathf.Max(0, Mathf.RoundToInt(node.encounters.Count - 1) / 3);

					// Collects nodes reachable through each link, with a limit that grows with
					// this node's encounter count plus nodeDensityUnitDistance; each collected
					// node without encounters gains one density point.
					List<MapNode> adj = new List<MapNode>();
					foreach (MapNodeInfo info in node.nodeLinks)
					{
						MapNode.TraverseCollectNodes(ref adj, info.node, 0, node.encounters.Count + nodeDensityUnitDistance);
					}

					foreach (MapNode n in adj)
					{
						if (!n.HasEncounters())
							AddNodeDensityPoint(n);
					}
				}
			}

			Finish();
		}

		/// <summary>
		/// Binary search over a list sorted ascending by encounterPointValue. It returns the exact
		/// match when there is one, and otherwise the element where the search stops, which lies
		/// near the target. Example with values 10, 20, 30: target 25 returns 20, 5 returns 10, and
		/// 35 returns 30. An empty list leaves result at 0, which fails the bound check and yields
		/// null.
		/// </summary>
		private EncounterSpawnParams FindInEncounterList(List<EncounterSpawnParams> list, int pointValue)
		{
			/* Binary search */
			int result = 0;
			int last = list.Count - 1;
			int first = 0;

			result = (last + first) / 2;

			while (first <= last)
			{
				int listPointValue = list[result].encounterPointValue;
				if (listPointValue == pointValue)
				{
					break;
				}
				else if (pointValue < listPointValue)
				{
					last = result - 1;
				}
				else
				{
					first = result + 1;
				}
				result = (last + first) / 2;
			}

			if (result >= list.Count)
				return null;

			return list[result];
		}

		/// <summary>
		/// Keeps only the encounters that match the node's encounter type and can be fulfilled with
		/// its region tags. It then sorts them by point value, as the search needs, and searches.
		/// </summary>
		private EncounterSpawnParams RequestEncounterPrefab(List<EncounterSpawnParams> encounterList, BCDungeon.EEncounterType type, int pointValue, MapNode node)
		{
			var levelBracketFilteredEncounterList = encounterList.Where(enc => enc.encounterType == type && enc.IsFulfillable(node.regionTags)).ToList();
			levelBracketFilteredEncounterList.Sort(CompareEncounters);
			return FindInEncounterList(levelBracketFilteredEncounterList, pointValue);
		}

		/// <summary>
		/// Sorts ascending by encounterPointValue, the order FindInEncounterList depends on.
		/// </summary>
		private int CompareEncounters(EncounterSpawnParams e1, EncounterSpawnParams e2)
		{
			if (e1.encounterPointValue > e2.encounterPointValue)
				return 1;

			if (e1.encounterPointValue < e2.encounterPointValue)
				return -1;

			return 0;
		}
	}
}
