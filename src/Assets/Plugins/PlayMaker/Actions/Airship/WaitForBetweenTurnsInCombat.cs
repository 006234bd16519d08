/*
 * Outside combat it finishes on entry. In combat it polls each frame and finishes once no fighter
 * is performing, or once combat or the battle manager is gone. On exit it clears the
 * suppressCombatEvents flag that StartSuppressCombatEvents sets.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Wait for next pause between turns in combat.")]
	public class WaitForBetweenTurnsInCombat : FsmStateAction
	{
		public override void OnEnter()
		{
			base.OnEnter();
			
			if (GameState.instanceCurrentGameMode != GameState.CurrentGameMode.Combat) {
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();

            // If combat ends or the battle manager disappears while waiting, the wait ends as
            // well.
            if (!BehaviourSingleton<BattleManager>.Exists ||
                GameState.instanceCurrentGameMode != GameState.CurrentGameMode.Combat)
            {
                Finish();
                return;
            }

            // A null performing fighter marks the gap between turns.
            if (BehaviourSingleton<BattleManager>.Instance.GetPerformingFighter() == null)
            {
                Finish();
            }
		}

		public override void OnExit()
		{
            if (BehaviourSingleton<BattleManager>.Exists)
			{
				// This runs whenever the state exits, including after an immediate finish outside
				// combat.
				BehaviourSingleton<BattleManager>.Instance.suppressCombatEvents = false;
			}
			
			base.OnExit();
		}
	}
}
