using System;
using System.Collections.Generic;
using UnityEngine;

public class CombatSpawnGroup : MonoBehaviour
{
	[HideInInspector]
	public List<CombatSpawn> spawns = null;

	public Team.Faction faction = Team.Faction.LEFT;

	public CombatSpawnGroup() { }

	public override string ToString()
	{
		return string.Format("CombatSpawnGroup {0}", gameObject.name);
	}

	void Awake()
	{
		CombatSpawn[] spawnList = GetComponentsInChildren<CombatSpawn>();
		// Spawns are sorted by object name for a stable order. Names compare as text, so "Spawn10"
		// comes before "Spawn2".
		Array.Sort(spawnList, delegate(CombatSpawn x, CombatSpawn y)
		{
			return x.gameObject.name.CompareTo(y.gameObject.name);
		});

		spawns.AddRange(spawnList);
	}

	/// <summary>
	/// Whether the list of fighters are compatible with this group's assumptions
	/// There needs to be the same # as we have spawns
	/// And they need to match spawn types
	/// Because the order they sit in the list means something
	/// </summary>
	public bool Matches(List<FighterStats> fighters)
	{
		// The lists must first match in size and in the count of each body type.
		if (spawns.Count != fighters.Count)
		{
			return false;
		}

		int bodyTypeCount = Enum.GetNames(typeof(FighterRecord.BodyType)).Length;
		int[] expected = new int[bodyTypeCount];
		int[] actual = new int[bodyTypeCount];

		foreach (CombatSpawn spot in spawns)
		{
			expected[(int)spot.bodyType]++;
		}
		foreach (FighterStats fighter in fighters)
		{
			actual[(int)fighter.record.bodyType]++;
		}
		for (int i = 0; i < bodyTypeCount; i++)
		{
			if (expected[i] != actual[i])
			{
				return false;
			}
		}

		// we need to reorder so that the bodyTypes match the spawn order,
		// so that the random chooser will give the ones we expect in the right order
		List<FighterStats> orderedFighters = new List<FighterStats>();

		foreach (CombatSpawn spot in spawns)
		{
			foreach (FighterStats fighter in fighters)
			{
				if (fighter.record.bodyType == spot.bodyType)
				{
					orderedFighters.Add(fighter);
					fighters.Remove(fighter);
					// The break right after Remove is required, since continuing a foreach over a
					// modified list throws.
					break;
				}
			}
		}

		fighters.AddRange(orderedFighters);

		return true;
	}
}
