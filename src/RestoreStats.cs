/*
 * Optionally cleanses the dungeon player, then sets health and blue mana to their maxima for every
 * party hero, each step switched by its own flag.
 */
using BC;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Restore attributes of hero stats")]
	public class RestoreStats : FsmStateAction
	{
		public FsmBool m_restoreHealth = true;
		public FsmBool m_restoreMana = true;
		public FsmBool m_clearDebuffs = true;

		public override void OnEnter()
		{
			if (m_clearDebuffs.Value)
			{
				if (DungeonPlayer.Instance != null)
				{
					// The cleanse runs only when a DungeonPlayer instance exists; the stat restore
					// below does not need one.
					DungeonPlayer.Instance.ApplyCleanse(99, false);
				}
			}

			foreach (FighterStats stats in GameState.Instance.GetPartyHeroes())
			{
				if (m_restoreHealth.Value)
				{
					stats.health = stats.maxHealth;
				}
				
				if (m_restoreMana.Value)
				{
					stats.blueMana = stats.maxBlueMana;
				}
			}

			Finish();
		}
	}
}
