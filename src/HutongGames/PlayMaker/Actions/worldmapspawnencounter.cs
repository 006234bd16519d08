/*
 * Spawns the prefab at encounterPrefabPath, with the given level, lifespan and tracking tag, on
 * every world-map node that passes the tag filter, the player-node exclusion and a per-node
 * percent roll.
 */
using System;
using System.Linq;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Spawn encounter on a node on the world map.")]
	public class WorldMapSpawnEncounter : FsmStateAction
	{
		[Tooltip("Comma-separated list of map node tags.")]
		public string nodeTags;
		[Tooltip("For each MapNode that matches our criteria, percent chance we spawn encounter there.")]
		public float percentChance;
		[Tooltip("Exclude the node the player is standing on.")]
		public bool excludePlayerNode;
		[Tooltip("This tag is used to track the encounter we spawn.")]
		public string applyTag;
		[Tooltip("Path to EncounterSpawnParams Prefab")]
		public string encounterPrefabPath;
		[Tooltip("Level of the encounter")]
		public int level;		
		[Tooltip("How long in turns does this encounter stay on the map?")]
		public int lifespanTurns;

		public override void Reset()
		{
			nodeTags = string.Empty;
			percentChance = 100.0f;
			excludePlayerNode = true;
			applyTag = string.Empty;
			encounterPrefabPath = string.Empty;
			lifespanTurns = 0;
		}

		public override void OnEnter()
		{
			// A blank path logs an error and finishes without spawning anything.
			if (encounterPrefabPath.Blank())
			{
				LogError("encounterPrefabPath is blank");
				Finish();
				return;
			}

			// When nodeTags is blank, only nodes with supportsEncounters qualify; when tags are
			// given, that flag is not checked. The roll runs lazily during the foreach and only
			// for nodes that passed the earlier tests, so 50 gives each about even odds.
			var nodes = (from node in WorldMap.current.mapNodes
						 where (!nodeTags.Blank() || node.supportsEncounters) && node.HasTags(nodeTags.Split(',')) &&
							 (!excludePlayerNode || !node.containsPlayer) && UnityEngine.Random.Range(0f, 100f) < percentChance
						select node);

			foreach (var node in nodes)
				node.SpawnEncounter(applyTag, encounterPrefabPath, level, lifespanTurns);

			Finish();
		}
	}
}
