/*
 * Sets the battle manager's suppressCombatEvents flag and finishes. The flag stays set until
 * something clears it, as WaitForBetweenTurnsInCombat does on exit.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Begins suppressing combat FSMs.")]
	public class StartSuppressCombatEvents : FsmStateAction
	{
		public override void OnEnter()
		{
			BehaviourSingleton<BattleManager>.Instance.suppressCombatEvents = true;
			
			Finish();
		}
	}
}
