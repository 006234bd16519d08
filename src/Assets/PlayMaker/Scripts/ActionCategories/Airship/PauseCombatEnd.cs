/*
 * Ends combat suppression on the battle manager, the counterpart of PauseCombatBegin, and finishes
 * in the same frame.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Continues the progress of combat when paused")]
	public class PauseCombatEnd : FsmStateAction
	{
		public override void OnEnter()
		{
			BattleManager.Instance.EndSuppressCombat();
			
			Finish();
		}
	}
}
