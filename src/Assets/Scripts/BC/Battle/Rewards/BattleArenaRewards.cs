/*
 * Holds an arena's reward settings as an asset: experience and gold per point, plus reward
 * entries.
 */
using System;
using UnityEngine;

namespace BC
{
	[Serializable]
	public class BattleArenaRewards : ScriptableObject
	{
		public string m_uniqueId;

		public int m_expPerPoint = 5;

		public int m_goldPerPoint = 5;

		public BattleArenaRewardEntry[] m_entries = new BattleArenaRewardEntry[0];
	}
}
