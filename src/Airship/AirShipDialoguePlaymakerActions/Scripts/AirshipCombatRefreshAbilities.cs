/*
 * Rebuilds ability instances for every hero fighter in the current battle.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Refreshes the ability instances of player combat characters (if they learn a new ability mid combat)")]
	public class CombatRefreshPlayerAbilities : FsmStateAction
	{		
		public override void OnEnter()
		{
			foreach( CombatFighter fighter in BehaviourSingleton<BattleManager>.Instance.GetFighters() )
			{
				// Non-hero fighters are left untouched.
				if( fighter.record.IsHero() )
				{
					fighter.RefreshAbilityInstances();
				}
			}
			Finish();
		}
	}
}
