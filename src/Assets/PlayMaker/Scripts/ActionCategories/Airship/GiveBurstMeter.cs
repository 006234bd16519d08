/*
 * Raises the game state's hero limit pool, either filling it to its maximum or adding a set
 * amount, but only once the progression record reports at least one burst level unlocked.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Add to player's burst meter")]
	public class GiveBurstMeter : FsmStateAction
	{

		public FsmFloat m_burstAmountToGive;
		/// <summary>
		/// Defaults to true, so the amount field is ignored unless this is turned off.
		/// </summary>
		public bool		m_giveMaxBurst = true;
		
		public override void Reset()
		{
			m_burstAmountToGive = 0f;
		}	
		
		public override void OnEnter()
		{
			// With zero burst levels unlocked, the pool is left untouched.
			if (BC.ProgressionRecord.GetBurstLevelsUnlocked() > 0)
			{
				if ( m_giveMaxBurst )
				{
					GameState.Instance.heroLimitPool = GameState.Instance.maxHeroLimitPool;
				}
				else if ( m_burstAmountToGive != null)
				{
					GameState.Instance.heroLimitPool += m_burstAmountToGive.Value;
				}
			}
			Finish();
		}
	}
}
