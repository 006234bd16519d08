/*
 * Serializable data for weighted loot modifiers. Each group has its own weight and an array of tag
 * entries, and each entry is weighted against the other entries.
 */
using System;

namespace BC
{
	[System.Serializable]
	public class ChanceModifierEntry
	{
		[UnityEngine.Tooltip("Tag to additionally apply if selected.")]
		public string tagToApply;
		[UnityEngine.Tooltip("Probabilistic weight relative to other modifiers.")]
		public int weight = 1;
	}

	[System.Serializable]
	public class LootChanceModifiers
	{
		[UnityEngine.Tooltip("Weight for entry.")]
		public int weight = 1;
		public ChanceModifierEntry[] chanceModifiers = new ChanceModifierEntry[0];
	}
}
