/*
 * Starts suppressing random combat dialogue for this FSM's owner, but only when combat dialogue is
 * enabled globally and a combat dialogue manager exists. It finishes in every case.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Begin suppressing random combat banter")]
	public class StartSuppressRandomCombatDialogue : FsmStateAction
	{
		public override void OnEnter()
		{
			if (Singleton<BC.GlobalVars>.Instance.combatDialogue && BC.CombatDialogueManager.Exists)
			{
				BC.CombatDialogueManager.Instance.StartSuppressRandomDialogue(this.Fsm.Owner);
			}
			
			Finish();
		}
	}
}
