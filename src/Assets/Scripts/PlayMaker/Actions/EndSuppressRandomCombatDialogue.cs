/*
 * Ends suppression of random combat dialogue only when combat dialogue is switched on globally and
 * a dialogue manager exists; it finishes either way.
 */
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("End suppressing random combat banter")]
	public class EndSuppressRandomCombatDialogue : FsmStateAction
	{
		public override void OnEnter()
		{
			if (Singleton<GlobalVars>.Instance.combatDialogue && UIBehaviourSingleton<CombatDialogueManager>.Exists)
			{
				UIBehaviourSingleton<CombatDialogueManager>.Instance.EndSuppressRandomDialogue();
			}
			base.Finish();
		}
	}
}
