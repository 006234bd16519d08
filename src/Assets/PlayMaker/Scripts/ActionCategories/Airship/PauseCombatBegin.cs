/*
 * Begins combat suppression on the battle manager and finishes at once; PauseCombatEnd in this
 * category calls the matching end method.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Pauses the progress of combat so fighters do not become ready and ability selection UI does not appear.")]
	public class PauseCombatBegin : FsmStateAction
	{
		public override void OnEnter()
		{
			BattleManager.Instance.BeginSuppressCombat();
			
			Finish();
		}
	}
}
