/*
 * Spawns the loot prefab at itemLootPrefabPath, at item level 0 with the given lifespan, on each
 * node that matches nodeTags, supports random loot, passes the player-node exclusion and wins a
 * percentChance roll.
 */
using System;
using System.Linq;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Spawn loot on a node on the world map.")]
	public class WorldMapSpawnLoot : FsmStateAction
	{
		[Tooltip("Comma-separated list of map node tags.")]
		public string nodeTags;
		[Tooltip("For each MapNode that matches our criteria, percent chance we spawn loot there.")]
		public float percentChance;
		[Tooltip("Exclude the node the player is standing on.")]
		public bool excludePlayerNode;
		[Tooltip("This tag is used to track the loot we spawn.")]
		public string applyTag;
		[Tooltip("Path (under Resources/) to Loot prefab object with ItemLoot component.")]
		public string itemLootPrefabPath;
		[Tooltip("How long in turns does this loot last?")]
		public int lifespanTurns;

		public override void Reset()
		{
			nodeTags = string.Empty;
			percentChance = 100.0f;
			excludePlayerNode = true;
			itemLootPrefabPath = string.Empty;
			lifespanTurns = 0;
		}

		public override void OnEnter()
		{
			// A blank path logs an error and finishes without spawning anything.
			if (itemLootPrefabPath.Blank())
			{
				LogError("itemLootPrefab is blank");
				Finish();
				return;
			}

			// The roll is made per node, lazily during the foreach, and only once the other tests
			// pass, so percentChance 25 spawns loot on roughly a quarter of the qualifying nodes.
			var nodes = (from node in WorldMap.current.mapNodes
						 where node.HasTags(nodeTags.Split(',')) && node.supportsRandomLoot &&
							 (!excludePlayerNode || !node.containsPlayer) && UnityEngine.Random.Range(0f, 100f) < percentChance
						 select node);

			foreach (var node in nodes)
				node.SpawnLoot(itemLootPrefabPath, lifespanTurns, itemLevel: 0);

			Finish();
		}
	}
}
