/*
 * Spawns random dungeons on candidate nodes of the selected regions, up to
 * region.maxDungeonsPerDay per region. Candidates that already hold resources count as existing
 * and are dropped from the pool. The remaining candidates are tried in random order, each one
 * once, and each gets a region.dungeonSpawnChance percent roll.
 */
using System.Linq;
using System;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Populate Random Dungeons for Regions.")]
	public class WorldMapSpawnRegionDungeons : FsmStateAction
	{
		[Tooltip("Comma-separated list of map node tags; if filled, only map nodes with all these tags will be considered")]
		public string nodeTags;
		[Tooltip("Comma-separated list of region ids; if filled, only map nodes within these regions will be considered")]
		public string regionIds;
		[Tooltip("Exclude the node the player is standing on.")]
		public bool excludePlayerNode;

		public override void Reset()
		{
			nodeTags = string.Empty;
			regionIds = string.Empty;
			excludePlayerNode = true;
		}

		public override void OnEnter()
		{
			string[] regionsArray = regionIds.Trim().Split(',');
			if (regionsArray.Length == 0 || (regionsArray.Length == 1 && string.IsNullOrEmpty(regionsArray[0])))
				regionsArray = null;

			string[] tagsArray = nodeTags.Split(',');

			foreach (var key in BC.WorldMap.current.regionNodes.Keys)
			{
				if (regionsArray != null && !regionsArray.Contains(key))
					continue;

				var region = BaseRecord<BC.MapRegionRecord>.Find(key);
				if (region == null)
					continue;

				var spawnableNodes = (from node in BC.WorldMap.current.regionNodes[key]
									  where node.isActive && node.supportsRandomDungeons && node.HasTags(tagsArray) &&
										  (!excludePlayerNode || !node.containsPlayer)
									  select node).ToList();

				// The loop runs backwards so that RemoveAt never shifts entries that have not been
				// visited yet.
				var existingDungeonsCount = 0;
				for (int i = spawnableNodes.Count - 1; i >= 0; --i)
				{
					if (spawnableNodes[i].HasResources())
					{
						spawnableNodes.RemoveAt(i);
						existingDungeonsCount++;
					}
				}

				var nodeNum = spawnableNodes.Count;

				// Example: a cap of 2 with 1 existing allows one more successful spawn. A failed
				// roll or a failed SpawnDungeon still uses up the node, and the loop also ends
				// when no candidates are left.
				while (nodeNum > 0 && existingDungeonsCount < region.maxDungeonsPerDay)
				{
					int index = UnityEngine.Random.Range(0, nodeNum);
					BC.MapNode node = spawnableNodes[index];

					// Swap to back
					spawnableNodes[index] = spawnableNodes[nodeNum - 1];
					spawnableNodes.RemoveAt(nodeNum - 1);
					nodeNum--;

					// The int overload returns 0 to 99, so a chance of 100 always passes and a
					// chance of 0 never does.
					if (UnityEngine.Random.Range(0, 100) < region.dungeonSpawnChance)
					{
						if (node.SpawnDungeon())
							existingDungeonsCount++;
					}
				}
			}

			Finish();
		}
	}
}
